/*
 * Each test drives one viewer part directly. One manager saves the common configuration and
 * another loads it, and the certificate callback is called with and without a policy error. An 8 ×
 * 8 frame with a dark and a bright half is drawn through the pane into a bitmap. The worklist form
 * opens on a table seeded with one row. The splash screen is shown and closed, first on the test
 * thread and then on a thread of its own.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dicom;
using DICOMSharp.Data;
using MomentumViewer;
using MySql.Data.MySqlClient;
using PelvoNo.Database;
using Xunit;

namespace Momentum.Tests
{
	/// <summary>
	/// The viewer's parts that run without its main form (which stops at its first hidden read):
	/// the shared configuration file, the image pane, and the worklist editor on the worklist
	/// database of test.sh's MariaDB.
	/// </summary>
	public class ViewerTests
	{
		[Fact]
		public void TheCommonConfigurationIsSavedAndReadBack()
		{
			var manager = new CommonConfigManager();
			manager.Config.DBHost = "127.0.0.1";
			manager.Config.DBPort = "3307";
			manager.Config.ClinicID = Guid.NewGuid();
			manager.SaveConfig();

			// A second manager only sees these values if they went through the saved file. The
			// fresh Guid makes sure the clinic ID read back comes from this save and not an older
			// one.
			var loaded = new CommonConfigManager();
			loaded.LoadConfig();
			Assert.Equal(("127.0.0.1", "3307", manager.Config.ClinicID), (loaded.Config.DBHost, loaded.Config.DBPort, loaded.Config.ClinicID));
		}

		[Fact]
		public void AServerCertificateWithAPolicyErrorIsRefusedWhileThePromptIsOff()
		{
			// The flag is global, so its value is kept here and restored in finally for whatever
			// runs next.
			bool prompt = PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled;
			try
			{
				PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled = false;
				Assert.True(Utils.ValidateServerCertificate(null, null, null, System.Net.Security.SslPolicyErrors.None));
				Assert.False(Utils.ValidateServerCertificate(null, null, null, System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors));
			}
			finally
			{
				PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled = prompt;
			}
		}

		[Fact]
		public void TheImagePaneRendersTheFrameOfADicomFile()
		{
			string path = Path.Combine(Path.GetTempPath(), "pane-" + Guid.NewGuid().ToString("N") + ".dcm");
			var ds = new DicomDataset();
			ds.AddOrUpdate(DicomTag.SOPClassUID, "1.2.840.10008.5.1.4.1.1.7");
			ds.AddOrUpdate(DicomTag.SOPInstanceUID, "1.2.3.4");
			ds.AddOrUpdate(DicomTag.Rows, (ushort)8);
			ds.AddOrUpdate(DicomTag.Columns, (ushort)8);
			ds.AddOrUpdate(DicomTag.SamplesPerPixel, (ushort)1);
			ds.AddOrUpdate(DicomTag.PhotometricInterpretation, "MONOCHROME2");
			ds.AddOrUpdate(DicomTag.BitsAllocated, (ushort)8);
			ds.AddOrUpdate(DicomTag.BitsStored, (ushort)8);
			ds.AddOrUpdate(DicomTag.PixelRepresentation, (ushort)0);
			var pixels = new byte[64];
			// i % 8 is the column, so columns 0–3 are 0 and columns 4–7 are 255 in every row.
			for (int i = 0; i < 64; i++)
				pixels[i] = (byte)(i % 8 < 4 ? 0 : 255);
			ds.AddOrUpdate(DicomTag.PixelData, new[] { pixels });
			new DicomFile(ds).Save(path);

			var data = new DICOMData();
			Assert.True(DICOMSharp.IO.DICOMReader.readDICOMFile(data, path, true, null));
			using (var pane = new MomentumViewerPane { Size = new Size(100, 100), showOverlay = false })
			using (var bitmap = new Bitmap(100, 100))
			{
				pane.AddImage(data);
				pane.DrawToBitmap(bitmap, new Rectangle(0, 0, 100, 100));
				// The frame is drawn at (10, 10), fitted into the pane: dark on the left, bright on the right.
				Assert.True(bitmap.GetPixel(20, 50).R < 50);
				Assert.True(bitmap.GetPixel(90, 50).R > 200);
			}
			File.Delete(path);
		}

		[Fact]
		public void TheWorklistEditorShowsTheWorklistTable()
		{
			using (var conn = new MySqlConnection("server=127.0.0.1;port=3307;database=worklist;uid=worklist;pwd=worklist"))
			{
				conn.Open();
				// Clearing the table first and inserting one row lets Assert.Single below hold
				// however many runs came before.
				new MySqlCommand("DELETE FROM worklist; INSERT INTO worklist (PATIENT_ID, PATIENT_NAME) VALUES ('P7', 'DOE^JOHN')", conn).ExecuteNonQuery();
			}
			var db = new DBUtils(Path.GetTempPath(), Path.GetTempPath());
			db.SetConnectInfo("127.0.0.1", "worklist", "worklist", "worklist", "3307");
			using (var form = new WorklistManagerForm(db))
			{
				// Find also searches nested controls. The grid is expected to be bound to a
				// DataTable already when the constructor returns.
				var grid = (DataGridView)form.Controls.Find("WorklistDataGridView", true)[0];
				var table = (DataTable)grid.DataSource;
				Assert.Equal("DOE^JOHN", Assert.Single(table.Rows.Cast<DataRow>())["PATIENT_NAME"]);
			}
		}
	
		[Fact]
		public void TheSplashScreenShowsAndCloses()
		{
			SplashScreenThreaded.SplashScreen.ShowSplashScreen();
			Assert.True(SplashScreenThreaded.SplashScreen.IsShowing());
			SplashScreenThreaded.SplashScreen.CloseSplashScreen();
			Assert.False(SplashScreenThreaded.SplashScreen.IsShowing());

			// On its own thread, as the viewer shows it, it takes text and closes from another.
			var splashThread = new System.Threading.Thread(SplashScreenThreaded.SplashScreen.ShowSplashScreenThreaded);
			splashThread.Start();
			// Polls up to 100 times at 100 ms each, about 10 seconds, for the other thread to show
			// the form.
			for (int i = 0; i < 100 && !SplashScreenThreaded.SplashScreen.IsShowing(); i++)
				System.Threading.Thread.Sleep(100);
			Assert.True(SplashScreenThreaded.SplashScreen.IsShowing());
			SplashScreenThreaded.SplashScreen.UpdateStatusText("Loading");
			// The close comes from a pool thread, and both waits are capped at 10 seconds. This
			// shows that closing from another thread ends the splash thread and clears the form.
			Assert.True(System.Threading.Tasks.Task.Run(() => SplashScreenThreaded.SplashScreen.CloseSplashScreen()).Wait(10000));
			Assert.True(splashThread.Join(10000));
			Assert.Null(SplashScreenThreaded.SplashScreen.GetForm());
		}
	}
}
