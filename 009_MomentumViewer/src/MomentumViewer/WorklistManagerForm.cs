/*
 * Shows the worklist from a MySQL database in a grid and writes changes to the table back to it
 * when the form closes. The constructor fills a DataSet through an adapter, and the closing
 * handler reuses that adapter and table.
 */
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

using System.IO;

using PelvoNo;
using PelvoNo.Database;
using MomentumViewer;

namespace MomentumViewer
{
    public partial class WorklistManagerForm : Form
    {
        private DBUtils _DBUtils;
        private MySqlConnection _Conn;
        private MySqlDataAdapter _adapter;
        private DataSet _ds;

        public WorklistManagerForm(DBUtils inp_DBUtils)
        {
            InitializeComponent();

            // Set the form's icon:
            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(MomentumUtils.MELMERIA_48);
            if (iconStream != null)
            {
                Icon icon = new Icon(iconStream);
                this.Icon = icon;
            }

            _DBUtils = inp_DBUtils;

            _Conn = _DBUtils.GetMySqlConnection(true);
            // Without a connection the adapter stays null, so the grid remains unbound and closing
            // writes nothing.
            if(_Conn == null) { return; }

            _ds = new DataSet();
            _adapter = new MySqlDataAdapter(MomentumUtils.SELECT_WORKLIST, _Conn);
            _adapter.Fill(_ds);

            // The builder derives insert, delete and update statements from the select query,
            // which the closing Update relies on.
            MySqlCommandBuilder cb = new MySqlCommandBuilder(_adapter);
            _adapter.InsertCommand = cb.GetInsertCommand();
            _adapter.DeleteCommand = cb.GetDeleteCommand();
            _adapter.UpdateCommand = cb.GetUpdateCommand();

            WorklistDataGridView.DataSource = _ds.Tables[0];
        }

        private void WorklistManagerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_adapter == null) { return; }
            // Sends each added, changed or deleted row back through the built commands.
            _adapter.Update(_ds.Tables[0]);
            
        }
    }
}
