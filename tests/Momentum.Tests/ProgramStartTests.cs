using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Momentum.Tests
{
	/// <summary>
	/// Each program started from its own Main, as built, under Mono: each reads a hidden constant at
	/// or before its construction, and stops there (README, "Where a job stops at a hidden constant").
	/// A service's Main is what mono-service runs; mono-service itself reports the failure only to
	/// syslog, so the program is started by mono here, where its error is seen.
	/// </summary>
	public class ProgramStartTests
	{
		static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

		/// <summary>
		/// Runs the program and returns its exit code and what it wrote to the error stream.
		/// </summary>
		static (int, string) Start(string exe)
		{
			var info = new ProcessStartInfo("mono", exe)
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true,
				WorkingDirectory = Path.GetDirectoryName(exe)
			};
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var process = Process.Start(info))
			{
				process.StandardOutput.ReadToEndAsync();
				string error = process.StandardError.ReadToEnd();
				Assert.True(process.WaitForExit(60000), exe + " did not end");
				return (process.ExitCode, error);
			}
		}

		[Fact]
		public void DICOMServiceStopsAtTheHiddenReadsOfItsStaticFields()
		{
			var (code, error) = Start(Path.Combine(Root, "001_MomentumDICOMService/bin/Debug/MomentumDICOMService.exe"));
			Assert.NotEqual(0, code);
			Assert.Contains("The type initializer for 'MomentumDICOMService.MomentumDICOMService' threw an exception", error);
			Assert.Contains("The type initializer for 'CodeHelpers.ResourceData' threw an exception", error);
			Assert.Contains("The encoded resource of MomentumDICOMService is not part of this source.", error);
			Assert.Contains("at MomentumDICOMService.Program.Main ()", error);
		}

		[Fact]
		public void ControlPanelStopsAtTheFirstHiddenReadOfItsMain()
		{
			var (code, error) = Start(Path.Combine(Root, "003_Helpers/bin/Debug/MomentumControlPanel.exe"));
			Assert.NotEqual(0, code);
			Assert.Contains("The type initializer for 'Helpers.ResourceData' threw an exception", error);
			Assert.Contains("The encoded resource of MomentumControlPanel is not part of this source.", error);
			Assert.Contains("at Helpers.Program.Main (System.String[] args)", error);
		}

		[Fact]
		public void SolraNixStopsAtTheHiddenReadOfItsFieldInitialisers()
		{
			var (code, error) = Start(Path.Combine(Root, "004_SolraNix/bin/Debug/SolraNix.exe"));
			Assert.NotEqual(0, code);
			Assert.Contains("The type initializer for 'Helpers.EmbeddedData' threw an exception", error);
			Assert.Contains("The encoded resource of SolraNix is not part of this source.", error);
			Assert.Contains("at SolraNix.SolraNix..ctor ()", error);
		}

		[Fact]
		public void BackgroundServiceStopsAtTheFirstHiddenReadOfItsMain()
		{
			var (code, error) = Start(Path.Combine(Root, "007_MomentumService/bin/Debug/MomentumService.exe"));
			Assert.NotEqual(0, code);
			Assert.Contains("The type initializer for 'Holders.EmbeddedBlob' threw an exception", error);
			Assert.Contains("The encoded resource of MomentumService is not part of this source.", error);
			Assert.Contains("at Holders.ServiceBootstrap.Main ()", error);
		}
	
		[Fact]
		public void ViewerStopsAtTheFirstHiddenReadOfItsMain()
		{
			var (code, error) = Start(Path.Combine(Root, "009_MomentumViewer/bin/Debug/MomentumViewer.exe"));
			Assert.NotEqual(0, code);
			Assert.Contains("The type initializer for 'Singletons.EmbeddedData' threw an exception", error);
			Assert.Contains("The encoded resource of MomentumViewer is not part of this source.", error);
			Assert.Contains("at Singletons.Launcher.Main (System.String[] args)", error);
		}
	}
}
