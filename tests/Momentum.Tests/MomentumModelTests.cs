/*
 * Drives the Entity Framework model dicomimagesEntities against a scratch database, model_test,
 * that is rebuilt for every test. The constructor drops it, then DBUtils creates it, builds the
 * full schema and loads the model's tables on top. Entities are saved through one context and read
 * back through a new one, so every read comes from the database and not from the first context's
 * cache. The last test writes settings rows through MomentumService.Defines.UpdateData and reads
 * the table back.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using PelvoNo.Constants;
using PelvoNo.Database;
using PelvoNo.Model;
using Xunit;

namespace Momentum.Tests
{
	/// <summary>
	/// The model dicomimagesEntities (PelvoNo.Model) on a database of the MariaDB server of test.sh,
	/// made as the programs make theirs: PelvoNo's schema scripts, then the model's Momentum.sql (DBUtils.Tool_LoadHL7Config).
	/// </summary>
	public class MomentumModelTests
	{
		const string Name = "model_test";
		static readonly string Provider = "server=127.0.0.1;port=3307;database=" + Name + ";uid=momentum;pwd=momentum";

		readonly DBUtils db = new DBUtils(Path.GetTempPath(), Path.GetTempPath());

		public MomentumModelTests()
		{
			using (var conn = new MySqlConnection("server=127.0.0.1;port=3307;uid=momentum;pwd=momentum"))
			{
				conn.Open();
				// This connection names no database, so the drop works whether or not model_test
				// exists. xUnit builds a new instance for every test, so each test starts from an
				// empty database.
				new MySqlCommand("DROP DATABASE IF EXISTS " + Name, conn).ExecuteNonQuery();
			}
			db.SetConnectInfo("127.0.0.1", Name, "momentum", "momentum", "3307");
			Assert.True(db.EnsureDatabaseExists(Name));
			Assert.True(db.ConnectDBHelper());
			Assert.True(db.CreateDBSchema(Name, out bool created, DBUtils.CreateDBSchemaMode.Full));
			// The created flag comes out of CreateDBSchema and is passed on by reference to the
			// model load.
			Assert.True(db.Tool_LoadHL7Config(Name, ref created, false));
		}

		static dicomimagesEntities Context()
		{
			// EntityConnectionStringBuilder wraps the plain MySQL string together with the model's
			// metadata and the provider name, which is the form an EF context's connection string
			// needs.
			var builder = new EntityConnectionStringBuilder { Metadata = Globals.MomentumModelMetadata, Provider = "MySql.Data.MySqlClient", ProviderConnectionString = Provider };
			return Globals.GetMomentumContext(builder.ToString());
		}

		[Fact]
		public void StudiesPatientsWorklistOrdersAndUploadLogRowsAreWrittenAndReadBack()
		{
			using (var db = Context())
			{
				// The patient is saved first so that the database assigns IntPatID, which the
				// study row and the upload log row then use.
				var patient = db.patients.Add(new patient { PatID = "P1", PatName = "DOE^JANE", PatBirthDate = 19800101, LastModified = DateTime.Now });
				db.SaveChanges();
				db.studies.Add(new study { IntPatID = patient.IntPatID, PatID = "P1", StuInstID = "1.2.3", StuDate = 20240115, StuTime = 101500, AccessionNum = "A1", RefPhysician = "SMITH" });
				db.worklists.Add(new worklist { PATIENT_ID = "P1", PATIENT_NAME = "DOE^JANE", SCHEDULED_PROCEDURE_STEP_START_DATE = new DateTime(2024, 1, 15), ACCESSION_NUMBER = "A1" });
				db.sftpuploadlogs.Add(new sftpuploadlog { IntPatID = patient.IntPatID, HL7File = "/tmp/a.hl7", Uploaded = false, InsertDate = new DateTime(2024, 1, 15, 10, 0, 0), StudyWatchID = 7 });
				db.SaveChanges();
			}
			// A second context reads what the first one wrote, so nothing comes from a change
			// tracker.
			using (var db = Context())
			{
				var study = db.studies.Single();
				// StuTime is compared as a double, while StuDate is compared as an int, matching
				// the types the model gives these columns.
				Assert.Equal((20240115, 101500d, "A1", "SMITH"), (study.StuDate, study.StuTime, study.AccessionNum, study.RefPhysician));
				Assert.Equal("DOE^JANE", db.patients.Single(p => p.IntPatID == study.IntPatID).PatName);
				Assert.Equal(19800101, db.patients.Single().PatBirthDate);
				Assert.Equal("A1", db.worklists.Single(w => w.PATIENT_ID == "P1").ACCESSION_NUMBER);
				var log = db.sftpuploadlogs.Single(l => l.Uploaded == false);
				Assert.Equal(("/tmp/a.hl7", 7), (log.HL7File, log.StudyWatchID));
			}
		}

		[Fact]
		public void AServiceSettingRowIsWrittenOnceAndThenUpdated()
		{
			// Writing LastBackup as 100 and then as 200 leaves a single row holding 200, so
			// UpdateData's statement inserts a missing row and replaces the value of an existing
			// one.
			Assert.True(db.ExecuteSql(MomentumService.Defines.UpdateData(MomentumService.Defines.STR_MOMENTUM_CONFIG, MomentumService.Defines.STR_LAST_BACKUP, 100)));
			Assert.True(db.ExecuteSql(MomentumService.Defines.UpdateData(MomentumService.Defines.STR_MOMENTUM_CONFIG, MomentumService.Defines.STR_LAST_BACKUP, 200)));
			Assert.True(db.ExecuteSql(MomentumService.Defines.UpdateData(MomentumService.Defines.STR_MOMENTUM_CONFIG, MomentumService.Defines.STR_LAST_RESTORE, 300)));
			db.GetSelectTableFromDB("SELECT SettingName, SettingValue FROM wlmanagerconfig ORDER BY SettingName", out var settings);
			// The rows are ordered by SettingName, so LastBackup comes before LastRestore.
			Assert.Equal(new[] { "LastBackup=200", "LastRestore=300" }, settings.Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r[0] + "=" + r[1]));
		}
	}
}
