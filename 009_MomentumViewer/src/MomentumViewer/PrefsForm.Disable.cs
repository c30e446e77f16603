/*
 * Part of the preferences form that sets controls and flags from EmbeddedData values, builds a
 * MySQL connection string from form fields and tests that connection. The text-change handlers
 * copy a text box into a backing field and set autoSave, which DBPrefsChanged exposes, but only
 * while isLoaded is false. Those fields feed BuildConnectionString, so the handlers decide what
 * TestConnection uses. bStructReportsEnabled reads the confirmOnExit value
 * DisableStructuredReporting writes, and bCineEnabled reads the Enabled state DisableCine sets.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Data.SqlClient;

using MySql;
using MySql.Data;
using MySql.Data.MySqlClient;

using Singletons;

namespace MomentumViewer
{
	/// <summary>
	/// Summary description for PrefsForm.
	/// </summary>
	public partial class PrefsForm : System.Windows.Forms.Form
	{
        // public members

        // indicates whether the user has changed the database settings
        public bool DBPrefsChanged
        {
            set
            {
                autoSave = value;
            }
            get
            {
                return autoSave;
            }
        }

		/// <summary>
		/// Backed by smoothScaling, so setting this property overwrites that field directly.
		/// </summary>
		public bool ThumbPrefsChanged
		{
			set
			{
				smoothScaling = value;
			}
			get
			{
				return smoothScaling;
			}
		}

		public void DisableStructuredReporting()
		{
			this.confirmOnExit = EmbeddedData.ReadInt(25784) != 0;
		}

		public void DisableEmail()
		{
			// Each control's Enabled state comes from its own EmbeddedData entry; any nonzero
			// value leaves the control usable.
			this.emailSenderTextBox.Enabled = EmbeddedData.ReadInt(25788) != 0;
			this.emailRecipientTextBox.Enabled = EmbeddedData.ReadInt(25792) != 0;
			this.emailSubjectTextBox.Enabled = EmbeddedData.ReadInt(25796) != 0;
			this.emailBodyTextBox.Enabled = EmbeddedData.ReadInt(25800) != 0;
			this.emailTimeoutUpDown.Enabled = EmbeddedData.ReadInt(25804) != 0;
			this.autoUpdateCheckBox.Enabled = EmbeddedData.ReadInt(25808) != 0;
			this.emailHostTextBox.Enabled = EmbeddedData.ReadInt(25812) != 0;
			this.cacheEnabledCheck.Enabled = EmbeddedData.ReadInt(25816) != 0;
		}

        // Whether structured reports and cine were left enabled for the user.
        public bool bStructReportsEnabled => confirmOnExit;
        public bool bCineEnabled => cineEnabledCheckBox.Enabled;

        public void DisableCine()
        {
            this.cineEnabledCheckBox.Enabled = EmbeddedData.ReadInt(25820) != 0;
            this.cineAltCheckBox.Enabled = EmbeddedData.ReadInt(25824) != 0;
        }

		private void LoadIcon()
		{
			// The resource name comes from StringTable; if no such resource is embedded the stream
			// is null and the form keeps its current icon.
			Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream(
				StringTable.ReadString(850));

			if (st != null)
			{
				Icon icon = new Icon(st);
				this.Icon = icon;
			}
		}

		string BuildConnectionString()
		{
			// The array length and every slot index come from EmbeddedData, so fixed text pieces
			// and field values land where those entries point; string.Concat treats any slot left
			// null as empty.
			string[] connSettings = new string[EmbeddedData.ReadInt(25828)];

			connSettings[EmbeddedData.ReadInt(25832)] = StringTable.ReadString(82379);
			connSettings[EmbeddedData.ReadInt(25836)] = this.cachePath;

			connSettings[EmbeddedData.ReadInt(25840)] = StringTable.ReadString(82394);
			connSettings[EmbeddedData.ReadInt(25844)] = this.formattedValue;

			connSettings[EmbeddedData.ReadInt(25848)] = StringTable.ReadString(82407);
			connSettings[EmbeddedData.ReadInt(25852)] = this.databaseName;

			connSettings[EmbeddedData.ReadInt(25856)] = StringTable.ReadString(82428);
			connSettings[EmbeddedData.ReadInt(25860)] = this.languageCode;

			connSettings[EmbeddedData.ReadInt(25864)] = StringTable.ReadString(82439);
			connSettings[EmbeddedData.ReadInt(25868)] = this.exportFormat;

			connSettings[EmbeddedData.ReadInt(25872)] = StringTable.ReadString(82460);

			return string.Concat(connSettings);
		}

		bool TestConnection()
		{
			// Starts from one EmbeddedData value and is replaced by another only if connecting,
			// creating the adapter or filling the DataSet throws.
			bool success = EmbeddedData.ReadInt(25876) != 0;

			string connString = BuildConnectionString();

			string mySqlString = StringTable.ReadString(82463);

			try
			{
				MySqlConnection myConn = new MySqlConnection(connString);
				DataSet dataset;

				using (MySqlDataAdapter mySqlAdapter = new MySqlDataAdapter(mySqlString, myConn))
				{
					dataset = new DataSet();
					mySqlAdapter.Fill(dataset);
				}

				dataset.Dispose();
				myConn.Close();
			}
			catch (Exception)
			{
				success = EmbeddedData.ReadInt(25880) != 0;
			}

			return success;
		}

		private void OnServerChanged(object sender, EventArgs e)
		{
			// Ignored while isLoaded is true, so only edits made while it is false reach cachePath
			// and autoSave.
			if (!isLoaded)
			{
				cachePath = offsetYTextBox.Text;
				autoSave = EmbeddedData.ReadInt(25884) != 0;
			}
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			if (!isLoaded)
			{
				databaseName = databaseTextBox.Text;
				autoSave = EmbeddedData.ReadInt(25888) != 0;
			}
		}

		private void OnUserChanged(object sender, EventArgs e)
		{
			if (!isLoaded)
			{
				languageCode = heightTextBox.Text;
				autoSave = EmbeddedData.ReadInt(25892) != 0;
			}
		}

		private void OnPasswordChanged(object sender, EventArgs e)
		{
			if (!isLoaded)
			{
				exportFormat = passwordTextBox.Text;
				autoSave = EmbeddedData.ReadInt(25896) != 0;
			}
		}
    }
}
