/*
 * Hosts a Guardian service inside the test process and calls it through the WCF client wrapper on
 * the ServicePipe endpoint. The tests check registry values under a new key in the current user's
 * hive, and touch, copy, move and stream writes in a new temporary folder. xUnit makes a new
 * instance for every test, so the constructor starts the service before each test and Dispose
 * stops it, then deletes that test's key and folder.
 */
using System;
using System.IO;
using System.ServiceModel;
using EnterpriseServiceWrapper;
using EnterpriseServiceWrapper.Core;
using MomentumGuardian;
using MomentumGuardianLib;
using Xunit;

namespace Momentum.Tests
{
	public class GuardianTests : IDisposable
	{
		/// <summary>
		/// Exposes the protected OnStart and OnStop so the tests can start and stop the service
		/// directly.
		/// </summary>
		class Guardian : MomentumGuardianService
		{
			public void Start() => OnStart(new string[0]);
			public void Halt() => OnStop();
		}

		const string Hive = "HKEY_CURRENT_USER";
		/// <summary>
		/// A random subkey for each test keeps runs apart and lets Dispose delete exactly what that
		/// test wrote.
		/// </summary>
		readonly string key = @"Software\MomentumTests\" + Guid.NewGuid().ToString("N");
		readonly string dir = Path.Combine(Path.GetTempPath(), "guardian-" + Guid.NewGuid().ToString("N"));
		readonly Guardian guardian = new Guardian();
		// As 006 reaches the Guardian: the "ServicePipe" endpoint of the program's configuration.
		readonly ServiceWrapper<IGuardianWCFService> service =
			new ServiceWrapper<IGuardianWCFService>(new ChannelFactoryProvider<IGuardianWCFService>("ServicePipe"));

		public GuardianTests()
		{
			Directory.CreateDirectory(dir);
			guardian.Start();
		}

		public void Dispose()
		{
			// The service stops before the cleanup. Passing false to DeleteSubKeyTree means no
			// exception is thrown when a test never created the key.
			guardian.Halt();
			Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key, false);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void RegistryValuesAndFilesAreHandledThroughTheService()
		{
			service.Call(s => s.SetRegStringValue(Hive, key, "Name", "Momentum"));
			service.Call(s => s.SetRegIntValue(Hive, key, "Port", 104));
			service.Call(s => s.SetRegBoolValue(Hive, key, "Enabled", true));
			Assert.True(service.Call(s => s.RegKeyExists(Hive, key)));
			Assert.True(service.Call(s => s.RegValueExists(Hive, key, "Name")));
			Assert.Equal("Momentum", service.Call(s => s.GetRegStringValue(Hive, key, "Name", "", true)));
			Assert.Equal(104, service.Call(s => s.GetRegIntValue(Hive, key, "Port", -1)));
			Assert.True(service.Call(s => s.GetRegBoolValue(Hive, key, "Enabled", false)));
			// Deleting one value leaves the key and its other values in place.
			service.Call(s => s.RegDeleteValue(Hive, key, "Name"));
			Assert.False(service.Call(s => s.RegValueExists(Hive, key, "Name")));

			string file = Path.Combine(dir, "a.txt"), copy = Path.Combine(dir, "b.txt");
			Assert.True(service.Call(s => s.TouchFile(file)));
			Assert.True(File.Exists(file));
			Assert.True(service.Call(s => s.CopyFile(file, copy, true)));
			Assert.True(File.Exists(copy));

			// The stream's bytes travel with the call and are written at the far end.
			var data = new StreamToFileData { DataStream = new MemoryStream(new byte[] { 1, 2, 3 }), FileName = Path.Combine(dir, "c.bin") };
			Assert.True(service.Call(s => s.WriteStreamToNewFile(data)));
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(data.FileName));
		}

		[Fact]
		public void MissingValuesFailedCopiesAndBadHivesAreReported()
		{
			// Missing values give back the default the caller passed, rather than failing.
			Assert.Equal("fallback", service.Call(s => s.GetRegStringValue(Hive, key, "Missing", "fallback", true)));
			Assert.Equal(7, service.Call(s => s.GetRegIntValue(Hive, key, "Missing", 7)));
			service.Call(s => s.SetRegStringValue(Hive, key, "Empty", ""));
			// An empty string counts as missing when the last argument is true, so the default
			// comes back; when it is false, the empty string is returned as it is.
			Assert.Equal("fallback", service.Call(s => s.GetRegStringValue(Hive, key, "Empty", "fallback", true)));
			Assert.Equal("", service.Call(s => s.GetRegStringValue(Hive, key, "Empty", "fallback", false)));

			string file = Path.Combine(dir, "a.txt"), copy = Path.Combine(dir, "b.txt");
			File.WriteAllText(file, "new");
			File.WriteAllText(copy, "old");
			// Copying onto an existing file without overwrite returns false and leaves the
			// target's old text intact.
			Assert.False(service.Call(s => s.CopyFile(file, copy, false)));
			Assert.Equal("old", File.ReadAllText(copy));
			// Moving a file that does not exist returns false instead of throwing.
			Assert.False(service.Call(s => s.MoveFile(Path.Combine(dir, "none.txt"), copy)));

			// An unknown hive name does not become a false result; it reaches the client as a WCF
			// fault.
			Assert.ThrowsAny<FaultException>(() => service.Call(s => s.RegKeyExists("HKEY_NOWHERE", key)));
		}
	}
}
