/*
 * Chooses at startup between running the main form and handing the arguments to ArgumentHandler.
 * The choice rests on a startup check and on BufferAnchor and ChannelSlot, which share
 * licenseState by reference. A failed guardian test shows a message box and exits instead.
 */
using Helpers;
using MomentumControlPanel;
using System;
using System.Windows.Forms;
using PelvoNo;
using PelvoNo.Constants;
namespace Helpers
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Bootstrapper.Initialize();
			bool licenseState = ResourceData.ReadInt32(8972) != 0;
			bool startupOk = StartupCheck.Invoke();
			bool flag = BufferAnchor.Invoke(ResourceStrings.ReadString(6051), ref licenseState);
			bool flag2 = ResourceData.ReadInt32(8976) != 0;
			if (flag)
			{
				flag2 = ChannelSlot.Invoke(ResourceStrings.ReadString(6051), ref licenseState);
			}
			// flag2 becomes 0 or 1 and is compared with a stored integer; a match together with a
			// passed startup check ends Main without showing the form.
			if ((flag2 ? 1 : 0) == ResourceData.ReadInt32(8980) && startupOk)
			{
				ArgumentHandler.Invoke(args);
				return;
			}
			if (!flag && !licenseState)
			{
				string strLicenseKey = ZetaHolder.Invoke(MessageFormatter.Invoke(AppFolderGetter.Invoke(), ResourceStrings.ReadString(17293)), ResourceData.ReadInt32(8984) != 0);
				flag = BufferAnchor.Invoke(ResourceStrings.ReadString(6051), ref licenseState);
			}
			if (startupOk && flag && flag2)
			{
				string guardianArgument = ResourceStrings.ReadString(25544);
				MomentumTools.GuardianTestResult guardianResult = CacheMarker.Invoke(ResourceStrings.ReadString(211), guardianArgument);
				// Any guardian result other than the stored value at 8988 selects one of two
				// messages. The last error text is filled in, the dialog is shown, and the
				// arguments are handed on instead of opening the form.
				if (guardianResult != (MomentumTools.GuardianTestResult)ResourceData.ReadInt32(8988))
				{
					string text;
					if (guardianResult == (MomentumTools.GuardianTestResult)ResourceData.ReadInt32(8992))
					{
						text = ResourceStrings.ReadString(25597);
					}
					else
					{
						text = ResourceStrings.ReadString(25877);
					}
					text = RequestSentinel.Invoke(text, ConfigKey.Invoke(), ConfigKey.Invoke(), Globals.strLastErrorMessage);
					DialogResult dialogResult = MessageBoxProxy.Invoke(text, ResourceStrings.ReadString(26015), (MessageBoxButtons)ResourceData.ReadInt32(8996), (MessageBoxIcon)ResourceData.ReadInt32(9000));
					ArgumentHandler.Invoke(args);
					return;
				}
			}
			RequestPlaceholder.Invoke();
			TextRenderingSetter.Invoke(ResourceData.ReadInt32(9004) != 0);
			FormRunner.Invoke(ResponseStub.Invoke());
		}
	}
}
