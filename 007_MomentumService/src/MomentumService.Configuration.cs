using System;
using System.ServiceProcess;
using Holders;
using MomentumIPC;
using PelvoNo;
using PelvoNo.Logging;

namespace MomentumService
{
	public partial class MomentumService : ServiceBase
	{
		/// <summary>
		/// Pushes each pending flag's setting to the registry, then clears the flag so it is
		/// written once. Two independent try blocks, so a failure in the first still lets the
		/// IsConfigLoaded write run.
		/// </summary>
		private void ApplyConfiguration()
		{
			try
			{
				// Any pending flag enters; flags whose key group fails the check stay set and are
				// retried on a later call.
				if (IsBackupEnabled ||
					IsSchedulerDisabled || IsServiceInitialized || IsPendingRestart || IsFtpSecure || IsFileHashing || IsDeleteAfterDownload ||
					IsAuditEnabled || IsRetryOnFailure || IsStartupComplete || IsShutdownRequested)
				{
					string text = EmbeddedStrings.ReadInternedString(10928);
					string text2 = EmbeddedStrings.ReadInternedString(10937);
					// The per-flag writes below run only if this key group passes the check.
					if (ConfigSectionChecker.Check(text, text2))
					{
						if (IsBackupEnabled)
						{
							InstanceHolder53.SetValue(text, text2, EmbeddedStrings.ReadInternedString(12166), EmbeddedBlob.ReadInt32(7032) != 0);
							IsBackupEnabled = EmbeddedBlob.ReadInt32(7036) != 0;
							momentumTools.m_IgnoreExportedFlag = EmbeddedBlob.ReadInt32(7040) != 0;
						}

						if (IsServiceInitialized)
						{
							InstanceHolder53.SetValue(text, text2, EmbeddedStrings.ReadInternedString(12248), EmbeddedBlob.ReadInt32(7044) != 0);
							IsServiceInitialized = EmbeddedBlob.ReadInt32(7048) != 0;
						}

						if (IsPendingRestart)
						{
							InstanceHolder53.SetValue(text, text2, EmbeddedStrings.ReadInternedString(12285), EmbeddedBlob.ReadInt32(7052) != 0);
							IsPendingRestart = EmbeddedBlob.ReadInt32(7056) != 0;
						}

						if (IsSchedulerDisabled)
						{
							InstanceHolder53.SetValue(text, text2, EmbeddedStrings.ReadInternedString(12332), EmbeddedBlob.ReadInt32(7060) != 0);
							IsSchedulerDisabled = EmbeddedBlob.ReadInt32(7064) != 0;
						}

						if (IsFtpSecure)
						{
							InstanceHolder53.SetValue(text, text2, EmbeddedStrings.ReadInternedString(12379), EmbeddedBlob.ReadInt32(7068) != 0);
							IsFtpSecure = EmbeddedBlob.ReadInt32(7072) != 0;
						}

						if (IsFileHashing)
						{
							InstanceHolder53.SetValue(text, text2, EmbeddedStrings.ReadInternedString(12418), EmbeddedBlob.ReadInt32(7076) != 0);
							IsFileHashing = EmbeddedBlob.ReadInt32(7080) != 0;
						}

						// Skipped while IsDeleteAfterUpload is set; the flag then stays pending
						// rather than being cleared.
						if (IsDeleteAfterDownload && !IsDeleteAfterUpload)
						{
							InstanceHolder53.SetValue(text, text2, EmbeddedStrings.ReadInternedString(18381), EmbeddedBlob.ReadInt32(7084) != 0);
							IsDeleteAfterDownload = EmbeddedBlob.ReadInt32(7088) != 0;
						}

						if (IsAuditEnabled)
						{
							InstanceHolder53.SetValue(text, text2, EmbeddedStrings.ReadInternedString(12203), EmbeddedBlob.ReadInt32(7092) != 0);
							IsAuditEnabled = EmbeddedBlob.ReadInt32(7096) != 0;
						}

						if (IsRetryOnFailure)
						{
							// The first value is written before the second, and the flag is reset
							// only after both writes succeed. An exception between them leaves the
							// flag set, so both are rewritten next time.
							RegistryWriter.SetValue(text, text2, EmbeddedStrings.ReadInternedString(13775), string.Empty);
							RegistryWriter.SetValue(text, text2, EmbeddedStrings.ReadInternedString(13792), ProcessedFolder);
							IsRetryOnFailure = EmbeddedBlob.ReadInt32(7100) != 0;
						}
					}

					if (IsStartupComplete)
					{
						// Reassigns text2 to a different key group; text is reused unchanged.
						text2 = EmbeddedStrings.ReadInternedString(15366);
						if (ConfigSectionChecker.Check(text, text2))
						{
							RegistryWriter.SetValue(text, text2, EmbeddedStrings.ReadInternedString(13775), string.Empty);
							RegistryWriter.SetValue(text, text2, EmbeddedStrings.ReadInternedString(13792), ProductCode);
							IsStartupComplete = EmbeddedBlob.ReadInt32(7104) != 0;
						}
					}

					if (IsShutdownRequested)
					{
						// Same key group as the startup block, checked again so either block can
						// run alone.
						text2 = EmbeddedStrings.ReadInternedString(15366);
						if (ConfigSectionChecker.Check(text, text2))
						{
							RegistryWriter.SetValue(text, text2, EmbeddedStrings.ReadInternedString(17713), string.Empty);
							RegistryWriter.SetValue(text, text2, EmbeddedStrings.ReadInternedString(17746), TargetPath);
							IsShutdownRequested = EmbeddedBlob.ReadInt32(7108) != 0;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception here abandons the remaining writes; flags already reset stay
				// reset, the rest stay pending.
				string text3 = Concat.Join(EmbeddedStrings.ReadInternedString(18410), ExceptionFormatter.Format(ex));
				WriteLog((LogLevel)EmbeddedBlob.ReadInt32(7112), text3, text3, EmbeddedStrings.ReadInternedString(18503), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(7116), EmbeddedBlob.ReadInt32(7120) != 0, ErrorHolder.LastError);
			}

			try
			{
				if (IsConfigLoaded)
				{
					string text = EmbeddedStrings.ReadInternedString(10928);
					string text2 = EmbeddedStrings.ReadInternedString(18076);
					if (ConfigSectionChecker.Check(text, text2))
					{
						RegistryWriter.SetValue(text, text2, EmbeddedStrings.ReadInternedString(18219), BackupFolder);
					}
					// Unlike the flags above, this one is reset even when the key check fails, so
					// the write is not retried.
					IsConfigLoaded = EmbeddedBlob.ReadInt32(7124) != 0;
				}
			}
			catch (Exception ex2)
			{
				string text4 = Concat.Join(EmbeddedStrings.ReadInternedString(18534), ExceptionFormatter.Format(ex2));
				WriteLog((LogLevel)EmbeddedBlob.ReadInt32(7128), text4, text4, EmbeddedStrings.ReadInternedString(18503), (MomentumServiceEventType)EmbeddedBlob.ReadInt32(7132), EmbeddedBlob.ReadInt32(7136) != 0, ErrorHolder.LastError);
			}
		}
	}
}
