/*
 * Program entry point. It runs a debugger check, derives a flag from a command-line argument and,
 * when that flag is false, does process setup that includes optional DPI awareness. It then checks
 * settings and, for three known failures, shows a message over a temporary form that is released
 * afterwards. Finally it sets the application title and, on one branch, guards the run with a
 * named mutex, returning early when that mutex was not newly created.
 */
using Singletons;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singletons
{
	internal static class Launcher
	{
		[DllImport("user32.dll")]
		private static extern bool SetProcessDPIAware();

		[STAThread]
		private static void Main(string[] args)
		{
			DebuggerDetector.ThrowIfDebugged();
			var flag = (byte)EmbeddedData.ReadInt(29308) != 0;
			// The flag keeps its embedded default unless enough arguments are given. In that case
			// Holder101 decides it from one argument and a string table entry.
			if (args != null)
				if (args.Count() >= EmbeddedData.ReadInt(29312))
					flag = Holder101.Invoke(args[EmbeddedData.ReadInt(29316)], StringTable.ReadString(91137));
			if(!flag)
			{
				// SetProcessDPIAware is called only when the number from NumberConverter reaches
				// the embedded threshold.
				if (NumberConverter.Apply(InstanceHolder05.Apply(Holder0202.Invoke())) >= EmbeddedData.ReadInt(29320))
					SetProcessDPIAware();
				Holder1412.Invoke();
				Holder1142.Invoke(EmbeddedData.ReadInt(29324) != 0);
			}
			// Only the three results tested below show a message. Any other non-success result
			// creates and releases the form without showing anything.
			var checkSettingsResult = SingletonHolder1443.Invoke();
			if (checkSettingsResult != MomentumViewer.Utils.CheckSettingsResult.Success)
			{
				var form = SingletonHolder1254.Invoke();
				SingletonHolder0212.Apply(form, EmbeddedData.ReadInt(29328) != 0);
				SingletonHolder0533.Apply(form, (System.Windows.Forms.FormWindowState)EmbeddedData.ReadInt(29332));
				SingletonHolder1333.Apply(form, (System.Windows.Forms.FormStartPosition)EmbeddedData.ReadInt(29336));
				var form2 = form;
				try
				{
					if (checkSettingsResult == MomentumViewer.Utils.CheckSettingsResult.CheckSettings_MissingLicense)
					{
						MessageDialog.Invoke(form2, StringTable.ReadString(78563), StringTable.ReadString(78805), (System.Windows.Forms.MessageBoxButtons)EmbeddedData.ReadInt(29344), (System.Windows.Forms.MessageBoxIcon)EmbeddedData.ReadInt(29348));
					}
					else if (checkSettingsResult == MomentumViewer.Utils.CheckSettingsResult.CheckSettings_MissingDatabaseSettings)
					{
						MessageDialog.Invoke(form2, StringTable.ReadString(78870), StringTable.ReadString(79120), (System.Windows.Forms.MessageBoxButtons)EmbeddedData.ReadInt(29356), (System.Windows.Forms.MessageBoxIcon)EmbeddedData.ReadInt(29360));
					}
					else if (checkSettingsResult == MomentumViewer.Utils.CheckSettingsResult.CheckSettings_InvalidArguments)
					{
						MessageDialog.Invoke(form2, StringTable.ReadString(79163), StringTable.ReadString(79391), (System.Windows.Forms.MessageBoxButtons)EmbeddedData.ReadInt(29368), (System.Windows.Forms.MessageBoxIcon)EmbeddedData.ReadInt(29372));
					}
				}
				finally
				{
					// Runs even if a dialog throws, so form2 always reaches Holder102.
					if (form2 != null)
						Holder102.Apply(form2);
				}
			}
            ApplicationTitleSetter.Invoke(StringTable.ReadString(91148));
			if (!SharedInstanceHolder133.Apply(SingletonHolder1342.Invoke()))
			{
				var createdNew = false;
				// createdNew reports whether this call created the named mutex. When it comes back
				// false, Main returns at once, and the finally still hands the mutex to Holder102.
				var mutex = Holder080.Invoke(EmbeddedData.ReadInt(29376) != 0, StringTable.ReadString(91181), ref createdNew);
				try
				{
					if (!createdNew)
						return;
					InstanceHolder106.Invoke(Holder133.Invoke());
					SingletonHolder1244.Invoke(mutex);
				}
				finally
				{
					if (mutex != null)
						Holder102.Apply(mutex);
				}
			}
			else
			{
				// This branch uses no mutex. SingletonHolder1375 is applied to the same object
				// that was tested above, and then the run call follows.
				SingletonHolder1375.Apply(SingletonHolder1342.Invoke(), EmbeddedData.ReadInt(29380) != 0);
				InstanceHolder106.Invoke(Holder133.Invoke());
			}
		}
	}
}
