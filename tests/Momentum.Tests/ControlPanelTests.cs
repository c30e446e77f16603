using System.Net.Security;
using MomentumControlPanel;
using Xunit;

namespace Momentum.Tests
{
	/// <summary>
	/// The control panel's own rules that run without its main form (whose constructor stops at a
	/// hidden read).
	/// </summary>
	public class ControlPanelTests
	{
		[Fact]
		public void AServerCertificateIsAcceptedWithoutPolicyErrorsAndRefusedWithOneWhileThePromptIsOff()
		{
			bool prompt = PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled;
			try
			{
				PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled = false;
				Assert.True(ControlPanelMainForm.ValidateServerCertificate(null, null, null, SslPolicyErrors.None));
				Assert.False(ControlPanelMainForm.ValidateServerCertificate(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
				Assert.False(ControlPanelMainForm.ValidateServerCertificate(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
			}
			finally
			{
				PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled = prompt;
			}
		}
	}
}
