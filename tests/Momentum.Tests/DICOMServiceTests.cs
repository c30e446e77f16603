/*
 * Checks two things the DICOM service depends on. The first is its settings, written and read back
 * through a throwaway config file beside the test binaries. The second is its tables, loaded from
 * the service's SQL script into a scratch MariaDB database, where a user row is inserted, updated
 * and read back through DBUserInfo. Each test creates and removes its own file or database, so the
 * tests share no state.
 */
using System;
using System.IO;
using MomentumDICOMService;
using MySql.Data.MySqlClient;
using PelvoNo;
using Xunit;

namespace Momentum.Tests
{
	/// <summary>
	/// What the DICOM service's jobs rest on and runs without its service object (which stops at its
	/// static fields): its settings file, through PelvoNo's MomentumTools.Util as LoadOptions and
	/// SaveOptions use it, and its tables, on the MariaDB server of test.sh.
	/// </summary>
	public class DICOMServiceTests
	{
		[Fact]
		public void ServiceSettingsAreWrittenAndReadBackAndMissingOnesGiveTheirDefaults()
		{
			// A new name on every run keeps runs from sharing one file. The Util calls get only
			// this bare name, and the XML check at the end loads the file from the base directory,
			// which shows that the saves land there.
			string file = "settings-" + Guid.NewGuid().ToString("N") + ".config";
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
			// The file starts as an empty configuration element so that the save calls have an
			// existing root to write into.
			File.WriteAllText(path, "<configuration />");
			try
			{
				MomentumTools.Util.SaveStringValueToConfig("MomentumDICOMService", file, "DBAddress", " 127.0.0.1 ");
				MomentumTools.Util.SaveIntegerValueToConfig("MomentumDICOMService", file, "EnableListening", 0);
				string address = null;
				// The address was saved with a space on each side and is expected back without
				// them.
				MomentumTools.Util.ReadStringValueFromConfig("MomentumDICOMService", file, "DBAddress", ref address, "", true);
				Assert.Equal("127.0.0.1", address);
				bool listening = true;
				// EnableListening was saved as the integer 0 and is read as a boolean, so 0 must
				// read as false even though the default passed is true.
				MomentumTools.Util.ReadBooleanValueFromConfig("MomentumDICOMService", file, "EnableListening", ref listening, true);
				Assert.False(listening);
				int port = 0;
				// Port was never written, so the read falls back to the default given, 105.
				MomentumTools.Util.ReadIntegerValueFromConfig("MomentumDICOMService", file, "Port", ref port, 105);
				Assert.Equal(105, port);

				// Saving a key that already exists replaces its value. The XML check below proves
				// that only one add element with that key remains, not a duplicate.
				MomentumTools.Util.SaveStringValueToConfig("MomentumDICOMService", file, "DBAddress", "db2");
				MomentumTools.Util.ReadStringValueFromConfig("MomentumDICOMService", file, "DBAddress", ref address, "", true);
				Assert.Equal("db2", address);
				Assert.Single(System.Xml.Linq.XDocument.Load(path).Descendants("add"), a => (string)a.Attribute("key") == "DBAddress");
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void TheServiceTablesLoadOnMariaDBAndAUserRowReadsAsTheServiceWritesIt()
		{
			// The relative path climbs four folders from the test output folder to the folder
			// holding the service's SQL script.
			string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../001_MomentumDICOMService/MomentumDICOMService.sql"));
			using (var conn = new MySqlConnection("server=127.0.0.1;port=3307;uid=momentum;pwd=momentum"))
			{
				conn.Open();
				// Dropping first lets a run start clean even when an earlier run failed before
				// reaching its own drop at the end.
				new MySqlCommand("DROP DATABASE IF EXISTS dicom_test; CREATE DATABASE dicom_test; USE dicom_test;", conn).ExecuteNonQuery();
				// MySqlScript is used because the file holds many statements rather than one
				// command.
				new MySqlScript(conn, script).Execute();
				new MySqlCommand("INSERT INTO dicom_targets (title, address, port, target) VALUES ('US1', '127.0.0.1', 104, 'Ultrasound')", conn).ExecuteNonQuery();
				new MySqlCommand("INSERT INTO dicom_users (login, password, roles, access) VALUES ('service_account', 'x', 'Service', 2)", conn).ExecuteNonQuery();
				// MySQL returns COUNT(*) as a 64-bit integer, so the expected value is the long 1.
				Assert.Equal(1L, new MySqlCommand("SELECT COUNT(*) FROM dicom_targets WHERE address = '127.0.0.1'", conn).ExecuteScalar());

				// A user as the admin service's UserInsert writes it, read back as its GetUser reads it;
				// then with the last address and action that UserUpdate writes.
				using (var reader = new MySqlCommand("SELECT * FROM dicom_users WHERE `login`='service_account'", conn).ExecuteReader())
				{
					Assert.True(reader.Read());
					// A new row has no last address or action, so they read as null and
					// DateTime.MinValue. The roles column is read into realname.
					DBUserInfo user = DBUserInfo.CreateFromData(reader);
					Assert.Equal(("service_account", "x", "Service", 2, (string)null, DateTime.MinValue), (user.username, user.password, user.realname, user.access, user.lastIP, user.lastAction));
				}
				new MySqlCommand("UPDATE dicom_users SET last_ip = '127.0.0.1', last_action = '2026-12-14 08:30:00' WHERE login = 'service_account'", conn).ExecuteNonQuery();
				using (var reader = new MySqlCommand("SELECT * FROM dicom_users", conn).ExecuteReader())
				{
					Assert.True(reader.Read());
					DBUserInfo user = DBUserInfo.CreateFromData(reader);
					// After the update, the stored DATETIME must come back as an equal DateTime,
					// down to the second.
					Assert.Equal(("127.0.0.1", new DateTime(2026, 12, 14, 8, 30, 0)), (user.lastIP, user.lastAction));
				}
				// The drop runs only when every assertion before it has passed; otherwise the DROP
				// IF EXISTS of the next run clears the database.
				new MySqlCommand("DROP DATABASE dicom_test", conn).ExecuteNonQuery();
			}
		}
	}
}
