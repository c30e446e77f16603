/*
 * Answers questions about the running Windows version, process bitness and elevation, and
 * relaunches the program with new start settings. Each version test reads the OperatingSystem from
 * ChannelStub and compares parts of its Version with thresholds read from ResourceData.
 * MustRestartElevated combines UacCheck and AdminCheck, and TryRestartElevated uses a marker
 * argument to stop a repeat.
 */
using Helpers;
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;

namespace MomentumControlPanel
{
	public static class Utils
	{
		public static bool IsOnXP
		{
			get
			{
				return MajorAccessor.Call(VersionAccessor.Call(ChannelStub.Invoke())) == ResourceData.ReadInt32(9008);
			}
		}

		public static bool IsOnVista
		{
			get
			{
				// The comparison becomes 0 or 1 and is matched against a stored integer, so the
				// stored value decides whether "below the threshold" means true or false.
				return (MajorAccessor.Call(VersionAccessor.Call(ChannelStub.Invoke())) < ResourceData.ReadInt32(9012) ? 1 : 0) == ResourceData.ReadInt32(9016);
			}
		}

		public static bool IsOnWindows7
		{
			get
			{
				// There are three outcomes. A major version above the 9020 threshold returns the
				// 9040 flag, and one equal to the 9024 value is decided by the SignalHandle part.
				// Any other lower version returns the 9036 flag.
				if (MajorAccessor.Call(VersionAccessor.Call(ChannelStub.Invoke())) <= ResourceData.ReadInt32(9020))
				{
					if (MajorAccessor.Call(VersionAccessor.Call(ChannelStub.Invoke())) == ResourceData.ReadInt32(9024))
					{
						return (SignalHandle.Call(VersionAccessor.Call(ChannelStub.Invoke())) < ResourceData.ReadInt32(9028) ? 1 : 0) == ResourceData.ReadInt32(9032);
					}
					return ResourceData.ReadInt32(9036) != 0;
				}
				return ResourceData.ReadInt32(9040) != 0;
			}
		}

		public static bool IsOnWindows2003
		{
			get
			{
				if (MajorAccessor.Call(VersionAccessor.Call(ChannelStub.Invoke())) == ResourceData.ReadInt32(9044))
				{
					return SignalHandle.Call(VersionAccessor.Call(ChannelStub.Invoke())) == ResourceData.ReadInt32(9048);
				}
				return ResourceData.ReadInt32(9052) != 0;
			}
		}

		public static bool IsOnWindows2000
		{
			get
			{
				if (MajorAccessor.Call(VersionAccessor.Call(ChannelStub.Invoke())) == ResourceData.ReadInt32(9056))
				{
					return SignalHandle.Call(VersionAccessor.Call(ChannelStub.Invoke())) == ResourceData.ReadInt32(9060);
				}
				return ResourceData.ReadInt32(9064) != 0;
			}
		}

		public static bool IsOnVistaOrLater
		{
			get
			{
				OperatingSystem operatingSystem = ChannelStub.Invoke();
				// A mismatch with the stored integer returns the 9080 flag without looking at the
				// version.
				if ((int)ProfileAnchor.Call(operatingSystem) == ResourceData.ReadInt32(9068))
				{
					return (MajorAccessor.Call(VersionAccessor.Call(operatingSystem)) < ResourceData.ReadInt32(9072) ? 1 : 0) == ResourceData.ReadInt32(9076);
				}
				return ResourceData.ReadInt32(9080) != 0;
			}
		}

		public static bool Is64Process()
		{
			return ConfigMarker.Invoke() == ResourceData.ReadInt32(9084);
		}

		public static bool NeedUAC()
		{
			OperatingSystem operatingSystem = ChannelStub.Invoke();
			if ((int)ProfileAnchor.Call(operatingSystem) == ResourceData.ReadInt32(9088) && MajorAccessor.Call(VersionAccessor.Call(operatingSystem)) >= ResourceData.ReadInt32(9092))
			{
				return ResourceData.ReadInt32(9096) != 0;
			}
			return ResourceData.ReadInt32(9100) != 0;
		}

		public static bool IsAdmin()
		{
			return VaultStub.Call(PrincipalFactory.Invoke(SessionTag.Invoke()), (WindowsBuiltInRole)ResourceData.ReadInt32(9104));
		}

		public static bool MustRestartElevated()
		{
			if (UacCheck.Invoke())
			{
				return (AdminCheck.Invoke() ? 1 : 0) == ResourceData.ReadInt32(9108);
			}
			return ResourceData.ReadInt32(9112) != 0;
		}

		public static void RestartElevated(string[] args)
		{
			ProcessStartInfo processStartInfo = SessionMarker.Invoke();
			ShellExecuteSetter.Call(processStartInfo, ResourceData.ReadInt32(9116) != 0);
			ProfileMarker.Call(processStartInfo, CurrentDirectoryGetter.Invoke());
			FileNameSetter.Call(processStartInfo, ExecutablePathGetter.Invoke());
			SignalTag.Call(processStartInfo, ResourceStrings.ReadString(26030));
			ArgumentsSetter.Call(processStartInfo, BufferToken.Invoke(ResourceStrings.ReadString(17387), args));
			ProcessStartInfo value = processStartInfo;
			// Any exception from ProcessStarter is caught and dropped, so the method returns
			// normally whether or not the new process started.
			try
			{
				ProcessStarter.Invoke(value);
			}
			catch
			{
			}
		}

		public static void TryRestartElevated(string[] args)
		{
			string[] array = args;
			// The start index and step both come from ResourceData, and a TextComparer result of 0
			// counts as a match with the marker string.
			for (int i = ResourceData.ReadInt32(9120); i < (int)StringArrayLength.GetStringCount(array); i += ResourceData.ReadInt32(9132))
			{
				string value = array[i];
				if (TextComparer.Invoke(ResourceStrings.ReadString(26041), value) == 0)
				{
					MessageBoxProxy.Invoke(FormatProxy.Invoke(ResourceStrings.ReadString(26074), ProcessNameAccessor.Call(CurrentProcessGetter.Invoke())), ResourceStrings.ReadString(26015), (MessageBoxButtons)ResourceData.ReadInt32(9124), (MessageBoxIcon)ResourceData.ReadInt32(9128));
					return;
				}
			}
			// The new array holds all original arguments followed by the marker; with two
			// arguments, for example, the marker lands at index 2. If these arguments reach this
			// method again, the loop above finds the marker and shows the message instead.
			string[] array2 = StringArrayFactory.CreateStringArray((int)StringArrayLength.GetStringCount(args) + ResourceData.ReadInt32(9136));
			SessionToken.Invoke(args, array2, (int)StringArrayLength.GetStringCount(args));
			array2[(int)StringArrayLength.GetStringCount(args)] = ResourceStrings.ReadString(26041);
			RequestStub.Invoke(array2);
		}
	}
}
