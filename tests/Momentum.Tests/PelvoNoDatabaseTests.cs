using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MomentumIPC;
using MySql.Data.MySqlClient;
using PelvoNo.Database;
using Xunit;
using Globals = PelvoNo.Constants.Globals;

namespace Momentum.Tests
{
	/// <summary>
	/// 006's database jobs on the MariaDB server that test.sh starts: each test runs on a new
	/// momentum_test database that DBUtils creates with its own schema scripts.
	/// </summary>
	public class PelvoNoDatabaseTests
	{
		const string Host = "127.0.0.1", Name = "momentum_test", User = "momentum", Password = "momentum", Port = "3307";
		readonly DBUtils db;

		public PelvoNoDatabaseTests()
		{
			Sql("DROP DATABASE IF EXISTS " + Name, false);
			db = new DBUtils(Path.GetTempPath(), Path.GetTempPath());
			db.SetConnectInfo(Host, Name, User, Password, Port);
			Assert.True(db.EnsureDatabaseExists(Name));
			Assert.True(db.ConnectDBHelper());
			Assert.True(db.CreateDBSchema(Name, out bool created, DBUtils.CreateDBSchemaMode.Full));
			Assert.True(created);
		}

		static void Sql(string statement, bool inDatabase = true)
		{
			using (var conn = new MySqlConnection($"server={Host};port={Port};uid={User};pwd={Password}" + (inDatabase ? ";database=" + Name : "")))
			{
				conn.Open();
				new MySqlCommand(statement, conn).ExecuteNonQuery();
			}
		}

		[Fact]
		public void ConnectionIsTestedAndAWrongPasswordOrAStoppedServerFails()
		{
			Assert.True(db.TestDBConn());
			var wrong = new DBUtils(Path.GetTempPath(), Path.GetTempPath());
			wrong.SetConnectInfo(Host, Name, User, "not-the-password", Port);
			Assert.False(wrong.TestDBConn());
			var down = new DBUtils(Path.GetTempPath(), Path.GetTempPath());
			down.SetConnectInfo(Host, Name, User, Password, "3399");
			Globals.strLastErrorMessage = string.Empty;
			Assert.Equal(string.Empty, down.GetStudyUIDForStudyNum("1"));
			Assert.NotEqual(string.Empty, Globals.strLastErrorMessage);
		}

		[Fact]
		public void SchemaHoldsEveryGroupAndTheRootAccountIsAddedOnce()
		{
			Assert.Equal(2, DBUtils.GetNumAppTables(db));
			Assert.Equal(8, DBUtils.GetNumAppTables(db, 8));
			Assert.Equal(1, DBUtils.GetNumAppTables(db, 1));
			Assert.Equal(1, db.HasColumn("user_accounts", "PASSWORD"));
			Assert.Equal(0, db.HasColumn("user_accounts", "NO_SUCH_COLUMN"));
			Assert.True(db.HasTable("user_accounts") > 0);
			Assert.Equal(0, db.HasTable("no_such_table"));
			// A template trigger with MySQL's definer prefix runs as a plain CREATE TRIGGER in this database.
			Sql(db.ReplaceCreateSchema("CREATE DEFINER=`root`@`localhost` TRIGGER MOMENTUM.level_kept BEFORE INSERT ON MOMENTUM.user_accounts FOR EACH ROW SET NEW.USER_LEVEL = NEW.USER_LEVEL"));
			Assert.True(db.CreateRootUserIfNeeded());
			db.CreateRootUserIfNeeded();
			db.GetSelectTableFromDB("SELECT LOGIN_NAME, USER_LEVEL FROM user_accounts", out var accounts);
			Assert.Equal("root", Assert.Single(accounts.Tables[0].Rows.Cast<System.Data.DataRow>())[0]);
			Assert.True(db.EnsureDatabaseExists(Name));
		}

		[Fact]
		public void PatientStudyAndSeriesAreFoundUpdatedAndMissingOnesGiveNothing()
		{
			Sql("INSERT INTO patients (patNum, patId, patName, patBirthday) VALUES (1, 'P1', 'DOE^JANE', '19800101')");
			Sql("INSERT INTO studies (stuNum, patNum, stuInstId, stuDate, stuTime, accessionNum) VALUES (1, 1, '1.2.3', '20240115', '101500', 'A1'), (2, 1, '1.2.4', '20240220', '090000', 'A2')");
			Sql("INSERT INTO series (serNum, stuNum, serInstId) VALUES (1, 1, '1.2.3.4'), (2, 2, '1.2.4.1')");
			Assert.Equal("1.2.3", db.GetStudyUIDForStudyNum("1"));
			Assert.Equal("1.2.4.1", db.GetSeriesUIDForSerNum("2"));
			Assert.Equal("2", db.GetStuNumForSerNum("2"));
			Assert.Equal("P1", db.GetPatIdForPatNum(db.GetPatNumForStuNum("2")));
			Assert.Equal("2", db.GetSerNumForSerInstId("1.2.4.1"));
			Assert.Equal("2", db.GetNewestStuNumForPatId("P1"));
			Assert.Equal("1", db.GetPatNumForPatNameAndDoB("DOE^JANE", "19800101"));
			Assert.True(db.PastStudyHasThisAccessionNum("P1", "1", "1", "A1", out DateTime found));
			Assert.Equal(new DateTime(2024, 1, 15, 10, 15, 0), found);
			Assert.False(db.PastStudyHasThisAccessionNum("P1", "1", "1", "A9", out found));
			Assert.True(db.SetEmailAddrAndPhoneForPatientByID("P1", "jane@example.org", "555"));
			db.GetEmailAddrAndPhoneForPatient("P1", out string email, out string phone);
			Assert.Equal(("jane@example.org", "555"), (email, phone));
			// The cloud upload sets them by the patient's number and reads them by its ID.
			Assert.True(db.UpdateEmailAddrForPatient("1", "doe@example.org") && db.UpdatePhoneNumForPatient("1", "556"));
			db.GetEmailAddrAndPhoneForPatient("P1", out email, out phone);
			Assert.Equal(("doe@example.org", "556"), (email, phone));
			Assert.Equal(string.Empty, db.GetStudyUIDForStudyNum("9"));
			Assert.Equal(string.Empty, db.GetPatNumForPatId("P9"));
		}

		[Fact]
		public void AnEncounterBecomesTheAccessionNumberOfThePatientsStudyOfItsDayAndTheOldestStudyDatesTheStoreCleanup()
		{
			Sql("INSERT INTO patients (patNum, patId, patName) VALUES (1, 'P1', 'DOE^JANE')");
			Sql("INSERT INTO studies (stuNum, patNum, stuInstId, stuDate) VALUES (1, 1, '1.2.3', '20240115'), (2, 1, '1.2.4', '20240220')");
			Assert.True(db.SetNewAccessionNumber("P1", "E7", "2024-02-20"));
			Assert.False(db.SetNewAccessionNumber("P1", "E8", "2024-02-20"));
			Assert.False(db.SetNewAccessionNumber("P9", "E9", string.Empty));
			db.GetSelectTableFromDB("SELECT accessionNum FROM studies ORDER BY stuNum", out var studies);
			Assert.Equal(new[] { "", "E7" }, studies.Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
			Assert.Equal(new DateTime(2024, 1, 15), db.deleteFilesOlderThanDate());
			Sql("DELETE FROM studies");
			Assert.Equal(DateTime.MinValue, db.deleteFilesOlderThanDate());
		}

		[Fact]
		public void TheBackgroundServiceFindsFacilityStudyOrderAndSeriesFilesAndNothingForUnknownKeys()
		{
			Sql("INSERT INTO patients (patNum, patId, patName) VALUES (1, 'P1', 'DOE^JANE'), (2, 'P2', 'ROE, RICHARD')");
			Sql("INSERT INTO studies (stuNum, patNum, stuInstId, stuDate, accessionNum) VALUES (1, 1, '1.2.3', '20240115', 'A1'), (2, 1, '1.2.4', '20240220', 'A2')");
			Sql("INSERT INTO images (ImgNum, serNum, ImgPath) VALUES (2, 5, '/img/b.dcm'), (1, 5, '/img/a.dcm'), (3, 6, '/img/c.dcm')");
			Assert.Equal("1", db.GetPatNumForPatId("P1"));
			Assert.Equal("1", db.GetFacilityIDFromFullName("DOE", "JANE"));
			Assert.Equal("2", db.GetFacilityIDFromFullName("ROE", "RICHARD"));
			Assert.Equal("P2", db.GetPatIdForPatNum("2"));
			Assert.Equal("1", db.GetStudyWatchIDFromMatchKey("20240115", "P1"));
			Assert.Equal("2", db.GetStudyWatchIDFromPID2("1"));
			Assert.Equal("A2", db.GetOrderNumber("2"));
			Assert.Equal(new[] { "/img/a.dcm", "/img/b.dcm" }, db.GetSeriesFiles("5"));
			Assert.Equal(("", "", "", ""), (db.GetPatNumForPatId("P9"), db.GetStudyWatchIDFromMatchKey("20240116", "P1"), db.GetOrderNumber("9"), db.GetPatIdForPatNum("x' OR '1'='1")));
			Assert.Empty(db.GetSeriesFiles("9"));
			Assert.True(db.IsDatabaseInitialized());
			Assert.False(db.IsJobDatabaseLocked());
		}

		[Fact]
		public void TheModelTablesAreCreatedOnceAndAPreparedCommandRuns()
		{
			bool created = false;
			Assert.True(db.Tool_LoadHL7Config(Name, ref created, false));
			Assert.True(created);
			Assert.True(db.Tool_LoadHL7Config(Name, ref created, false));
			Assert.False(created);
			Sql("INSERT INTO wlmanagerconfig (SettingName, SettingValue) VALUES ('LastBackup', '0')");
			var cmd = new MySqlCommand("UPDATE wlmanagerconfig SET SettingValue = @value WHERE SettingName = @name");
			cmd.Parameters.AddWithValue("@value", "1700000000");
			cmd.Parameters.AddWithValue("@name", "LastBackup");
			Assert.True(db.ExecuteSql(cmd));
			db.GetSelectTableFromDB("SELECT SettingValue FROM wlmanagerconfig", out var rows);
			Assert.Equal("1700000000", rows.Tables[0].Rows[0][0]);
			Assert.False(db.ExecuteSql(new MySqlCommand("UPDATE no_such_table SET x = 1")));
		}

		[Fact]
		public void LoginNeedsTheStoredPassword()
		{
			// The stored form of "secret" (DBUtils' MD5 of the password's characters).
			Sql("INSERT INTO user_accounts (LOGIN_NAME, PASSWORD, USER_LEVEL) VALUES ('tech', '5ebe2294ecd0e0f08eab7690d2a6ee69', 2)");
			Assert.True(db.CheckLogin("tech", "secret", out int level));
			Assert.Equal(2, level);
			Assert.False(db.CheckLogin("tech", "Secret", out level));
			Assert.False(db.CheckLogin("tech", "sxcxex", out level));
			Assert.False(db.CheckLogin("nobody", "secret", out level));
			Assert.Equal(-1, level);
		}

		[Fact]
		public void ServiceEventsAreBufferedAndReadBack()
		{
			Assert.True(db.InitLogBufferTables(out bool dicom, out bool service, out bool hl7));
			Assert.True(service);
			Assert.True(db.PushToServiceLogBuffer(new DateTime(2024, 1, 15, 10, 0, 0), IPCEventType.ExceptionEvent, MomentumServiceEventType.Exported, "export failed", "export of DOE^JANE failed", "export failed", "IOException"));
			var line = Assert.Single(db.GetRecentServiceLog(PelvoNo.Logging.SvcLogType.SvcMon, 10, false).Lines);
			Assert.Equal(("export of DOE^JANE failed", "IOException", PelvoNo.Logging.LogLevel.Error), (line.Text, line.Title, line.Level));
			// The default, without PHI, reads the same row.
			Assert.Equal("export of DOE^JANE failed", Assert.Single(db.GetRecentServiceLog(PelvoNo.Logging.SvcLogType.SvcMon, 10).Lines).Text);
			Assert.Equal(1, db.GetTableRowCount("service_log_buffer"));
			// With more rows than the limit, the newest rows are the ones kept.
			Assert.True(db.PushToServiceLogBuffer(new DateTime(2024, 1, 15, 11, 0, 0), IPCEventType.ExceptionEvent, MomentumServiceEventType.Exported, "export failed", "second export failed", "export failed", "IOException"));
			Assert.Equal("second export failed", Assert.Single(db.GetRecentServiceLog(PelvoNo.Logging.SvcLogType.SvcMon, 1).Lines).Text);
		}

		[Fact]
		public void MariaDbErrorLogLinesAreTypedAndDated()
		{
			var lines = new List<string>
			{
				"2024-01-15 10:23:40 0 [Note] Starting MariaDB 10.11.6-MariaDB",
				"2024-01-15 10:23:45 0 [ERROR] InnoDB: Table is corrupted",
				"2024-01-15 10:23:46 0 [Warning] Aborted connection 12"
			};
			DBUtils.ParseMySqlLogLines(lines, true, true, out var parsed);
			Assert.Equal(new[] { IPCEventType.DBEvent, IPCEventType.Error, IPCEventType.Warning }, parsed.Select(p => p.Item2).ToArray());
			Assert.Equal(new DateTime(2024, 1, 15, 10, 23, 45), parsed[1].Item1);
			// A short continuation line joins the entry before it.
			DBUtils.ParseMySqlLogLines(new List<string> { lines[1], "  at page 7" }, true, true, out var continued);
			Assert.Equal(parsed[1].Item3 + "\r\n  at page 7", Assert.Single(continued).Item3);
			// A start or stop line has no date of its own and takes the time of the line before it.
			DBUtils.ParseMySqlLogLines(new List<string> { lines[1], "-mysql- server started", "--- server stopped" }, true, true, out var startStop);
			Assert.Equal(new[] { IPCEventType.Error, IPCEventType.StartEvent, IPCEventType.StopEvent }, startStop.Select(p => p.Item2).ToArray());
			Assert.Equal(parsed[1].Item1, startStop[2].Item1);
			string logFile = Path.Combine(Path.GetTempPath(), "momentum_test.err");
			File.WriteAllLines(logFile, lines);
			// Read from the newest line back to the newest one already buffered (10:23:40).
			Assert.True(db.ReverseReadMySqlLogFile(ref logFile, false, true, new DateTime(2024, 1, 15, 10, 23, 40), out var recent, out var errors));
			Assert.Equal(new[] { lines[2], lines[1] }, errors.ToArray());
			DBUtils.IsMariaDbLogCorruptionEvent("Note   InnoDB: Table '.\\DICOM\\Images' is corrupted: Can't find record in 'Images'", out bool images, out bool system);
			Assert.True(images);
			Assert.False(system);
		}

		[Fact]
		public void ArchiveSeriesFillsTheVaultOnce()
		{
			Sql("INSERT INTO dsimg_datasets VALUES (42, 7, '{\"series\":7}', '{\"job\":42}', 3, 'k3')");
			Sql("INSERT INTO images (serNum, instUID, ImgPath) VALUES (7, '1.2.3.1', '/images/a.dcm'), (7, '1.2.3.2', '/images/b.dcm')");
			db.PathToImages = "/images";
			Assert.True(db.ArchiveSeries("7", "/archive"));
			Assert.True(db.ArchiveSeries("7", "/archive"));
			db.GetSelectTableFromDB("SELECT ImgPath FROM vault_val_images ORDER BY ImgPath", out var links);
			Assert.Equal(new[] { "/archive/a.dcm", "/archive/b.dcm" }, links.Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
			Assert.Equal(1, db.GetTableRowCount("vault_labels"));
		}
	}
}
