// Stand-in for Tulpep.NotificationWindow's PopupNotifier, written from the calls of MomentumViewer: a
// small borderless window with an image, a title and a text, shown at the bottom right of the screen
// (stacked upwards by position) and closed after Delay milliseconds or when clicked.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tulpep.NotificationWindow
{
	public class PopupNotifier : IDisposable
	{
		Form _Window;

		public string TitleText { get; set; } = string.Empty;
		public string ContentText { get; set; } = string.Empty;
		public Image Image { get; set; }
		/// <summary>
		/// How long the window stays, in milliseconds.
		/// </summary>
		public int Delay { get; set; } = 3000;
		public event EventHandler Click;

		/// <summary>
		/// Shows the window; position counts windows already shown, each one above the last.
		/// </summary>
		public void Popup(int position)
		{
			Hide();
			var window = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, TopMost = true, StartPosition = FormStartPosition.Manual, Size = new Size(320, 100) };
			var picture = new PictureBox { Image = Image, Location = new Point(8, 8), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom };
			var title = new Label { Text = TitleText, Location = new Point(64, 8), AutoSize = true, Font = new Font(window.Font, FontStyle.Bold) };
			var content = new Label { Text = ContentText, Location = new Point(64, 30), Size = new Size(248, 62) };
			window.Controls.AddRange(new Control[] { picture, title, content });
			foreach (Control control in window.Controls)
				control.Click += OnClick;
			window.Click += OnClick;
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			window.Location = new Point(area.Right - window.Width - 8, area.Bottom - (window.Height + 8) * (position + 1));
			var timer = new Timer { Interval = Math.Max(1, Delay) };
			timer.Tick += (sender, e) => { timer.Dispose(); if (_Window == window) Hide(); };
			_Window = window;
			window.Show();
			timer.Start();
		}

		public void Hide()
		{
			if (_Window != null)
			{
				_Window.Close();
				_Window = null;
			}
		}

		void OnClick(object sender, EventArgs e)
		{
			Click?.Invoke(this, e);
		}

		public void Dispose()
		{
			Hide();
		}
	}
}
