namespace MomentumViewer
{
    partial class WorklistManagerForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.WorklistDataGridView = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.WorklistDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // WorklistDataGridView
            // 
            this.WorklistDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.WorklistDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WorklistDataGridView.Location = new System.Drawing.Point(0, 0);
            this.WorklistDataGridView.Name = "WorklistDataGridView";
            this.WorklistDataGridView.ReadOnly = true;
            this.WorklistDataGridView.Size = new System.Drawing.Size(1917, 3332);
            this.WorklistDataGridView.TabIndex = 0;
            // 
            // WorklistManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1917, 3332);
            this.Controls.Add(this.WorklistDataGridView);
            this.Name = "WorklistManagerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Worklist Manager";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WorklistManagerForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.WorklistDataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView WorklistDataGridView;
    }
}
