/*
 * Writes the service's startup configuration to the log as a fixed sequence of entries, choosing
 * which ones to write from the service's boolean feature flags. Every entry goes through
 * LogSetting, which reads the entry's log level, event type and a flag from consecutive integers
 * in EmbeddedBlob, while message text comes from EmbeddedStrings through Text. JoinParts builds
 * the messages that have several parts, and it also reads its array size and part positions from
 * the blob. Some branches also assign MaxRetries and momentumTools.m_HL7MaxEmbeddedSize, so
 * calling LogConfiguration changes state beyond the log.
 */
using System.ServiceProcess;
using Holders;
using MomentumIPC;
using PelvoNo.Logging;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        #region Initialization

        private void LogConfiguration()
        {
            string strMsg = Concat.Invoke(Text(18617), StartupPath);
            LogSetting(7140, strMsg);
            strMsg = Concat.Invoke(Text(18671), LocalPath);
            LogSetting(7152, strMsg);

            // The two path entries are written even when a stop has been requested, but nothing
            // after this check runs, including the MaxRetries assignments.
            if (stopRequested)
            {
                return;
            }

            // Retention count and days are logged only when LastMessage fails the
            // SingletonHolder107 test and DirectoryExists accepts it.
            if (IsSyncRequired && !SingletonHolder107.Invoke(LastMessage) && DirectoryExists.Invoke(LastMessage))
            {
                strMsg = JoinParts(7164, Text(18694), LastMessage, Text(18779), SingletonHolder058.Invoke(ref BackupRetainCount), Text(18810), SingletonHolder058.Invoke(ref BackupRetainDays));
                LogSetting(7192, strMsg);
            }

            // Any one of these four flags is enough to log ConnectionString together with
            // SessionToken as passed through SingletonHolder153.
            if (IsChecksumVerified || IsEncryptionEnabled || IsEmailAlertEnabled || IsCompressionEnabled)
            {
                strMsg = ErrorMessageBuilder.Invoke(Text(18851), ConnectionString, Text(18890), SingletonHolder153.Apply(SessionToken));
                LogSetting(7204, strMsg);
            }

            if (IsOverwriteAllowed)
            {
                strMsg = Concat.Invoke(Text(18929), PathToArchive);
                LogSetting(7216, strMsg);
            }

            if (IsPolling)
            {
                strMsg = JoinParts(7228, Text(18968), BasePath, Text(19027), IntToStringConverter.Invoke(ref MaxConcurrentJobs), Text(19094));
                LogSetting(7252, strMsg);
            }

            if (IsArchiveQueued)
            {
                if (IsHeartbeatRunning)
                {
                    if (IsCommandPending && !SingletonHolder107.Invoke(ConnectionStatus) && !SingletonHolder107.Invoke(LastCommand))
                    {
                        strMsg = JoinParts(7264, Text(19113), ConnectionStatus, Text(19214), LastCommand, Text(19255));
                    }
                    else
                    {
                        strMsg = Text(19320);
                    }
                    LogSetting(7288, strMsg);
                    strMsg = Text(19363);
                    LogSetting(7300, strMsg);

                    // This branch overwrites m_HL7MaxEmbeddedSize with a blob value, discarding
                    // any earlier setting. MaxRetries is then that size minus a blob offset,
                    // divided by one stored double and multiplied by another, rounded by
                    // NumberRounder and cast to int.
                    momentumTools.m_HL7MaxEmbeddedSize = Slot(7312);
                    double size = momentumTools.m_HL7MaxEmbeddedSize - Slot(7316);
                    MaxRetries = (int)NumberRounder.Invoke(size / EmbeddedBlob.ReadDouble(7320) * EmbeddedBlob.ReadDouble(7328));
                    strMsg = SingletonHolder093.Invoke(Text(19470), IntToStringConverter.Invoke(ref MaxRetries), Text(19624));
                    LogSetting(7336, strMsg);
                }
                else if (IsFileValid)
                {
                    if (IsMailSent)
                    {
                        string strMachine = string.Empty;
                        // strMachine starts empty and gets the Text(19637) prefix only if
                        // MachineName fails the SingletonHolder107 test and the SingletonHolder019
                        // comparison differs from its blob value. For names longer than the
                        // Slot(7348) length, the InstanceHolder57 slice must also match that text.
                        if (!SingletonHolder107.Invoke(MachineName))
                        {
                            if (StringLength.Apply(MachineName) > Slot(7348))
                            {
                                if (SingletonHolder019.Apply(MachineName, Slot(7352)) != Slot(7356)
                                    && InstanceHolder87.Invoke(InstanceHolder57.Apply(MachineName, Slot(7360), Slot(7364)), Text(19637)))
                                {
                                    strMachine = Text(19637);
                                }
                            }
                            else if (SingletonHolder019.Apply(MachineName, Slot(7368)) != Slot(7372))
                            {
                                strMachine = Text(19637);
                            }
                        }
                        // When no prefix was chosen, strMachine is just MachineName.
                        strMachine = Concat.Invoke(strMachine, MachineName);

                        // The licensed case logs only the machine. Otherwise the user name and
                        // FailureCount come first.
                        if (IsLicenseValid)
                        {
                            strMsg = Concat.Invoke(Text(19642), strMachine);
                        }
                        else
                        {
                            strMsg = JoinParts(7376, Text(19800), CurrentUserName, Text(7030), IntToStringConverter.Invoke(ref FailureCount), strMachine);
                        }
                        LogSetting(7400, strMsg);

                        if (!SingletonHolder107.Invoke(DomainName))
                        {
                            strMsg = Concat.Invoke(Text(19889), DomainName);
                            LogSetting(7412, strMsg);
                        }
                    }
                    else
                    {
                        strMsg = Concat.Invoke(Text(19960), momentumTools.m_HL7MsgDir);
                        LogSetting(7424, strMsg);
                    }

                    // This path keeps the configured m_HL7MaxEmbeddedSize and recomputes
                    // MaxRetries with the same formula only when embedding is on and the size
                    // exceeds the threshold. Otherwise MaxRetries keeps its previous value.
                    if (momentumTools.m_HL7Embedded && momentumTools.m_HL7MaxEmbeddedSize > Slot(7436))
                    {
                        strMsg = SingletonHolder093.Invoke(Text(20035), IntToStringConverter.Invoke(ref momentumTools.m_HL7MaxEmbeddedSize), Text(19624));
                        LogSetting(7440, strMsg);
                        double size = momentumTools.m_HL7MaxEmbeddedSize - Slot(7452);
                        MaxRetries = (int)NumberRounder.Invoke(size / EmbeddedBlob.ReadDouble(7456) * EmbeddedBlob.ReadDouble(7464));
                        strMsg = SingletonHolder093.Invoke(Text(20152), IntToStringConverter.Invoke(ref MaxRetries), Text(19624));
                        LogSetting(7472, strMsg);
                    }
                }
                else if (ThreadCount > Slot(7484))
                {
                    strMsg = SingletonHolder093.Invoke(Text(20290), IntToStringConverter.Invoke(ref ThreadCount), Text(19624));
                    LogSetting(7488, strMsg);
                    MaxRetries = ThreadCount;
                }

                if (IsCertificateValid && !SingletonHolder107.Invoke(LastStatus) && !SingletonHolder107.Invoke(ConfigPath))
                {
                    // The Text(7006) piece is put in front of ReportPath only when
                    // SingletonHolder054 returns false for that pair.
                    string strReport = !SingletonHolder054.Apply(ReportPath, Text(7006)) ? Text(7006) : string.Empty;
                    strReport = Concat.Invoke(strReport, ReportPath);
                    strMsg = JoinParts(7500, Text(20337), LastStatus, Text(7030), IntToStringConverter.Invoke(ref ErrorCount), strReport, Text(20452), ConfigPath);
                    // StatePath is added as an extra segment only if it passes both checks, so the
                    // entry otherwise ends at ConfigPath.
                    if (!SingletonHolder107.Invoke(StatePath) && DirectoryExists.Invoke(StatePath))
                    {
                        strMsg = SingletonHolder093.Invoke(strMsg, Text(20489), StatePath);
                    }
                    LogSetting(7532, strMsg);
                }
            }
            else if (ThreadCount > Slot(7544))
            {
                strMsg = SingletonHolder093.Invoke(Text(20290), IntToStringConverter.Invoke(ref ThreadCount), Text(19624));
                LogSetting(7548, strMsg);
                MaxRetries = ThreadCount;
            }

            if (IsRecursiveScan)
            {
                strMsg = JoinParts(7560, Text(20556), momentumTools.m_CloudRegionName, Text(20623), momentumTools.m_CloudBucketName, Text(20642), momentumTools.m_CloudClinicSubDir);
                LogSetting(7588, strMsg);
            }
        }

        /// <summary>
        /// Each call uses three 4-byte integers: the level at slot, the event type at slot+4, and
        /// slot+8, where any nonzero value becomes true. For example, 7140 reads 7140, 7144 and
        /// 7148, which is why LogConfiguration's next id is 7152.
        /// </summary>
        private void LogSetting(int slot, string message)
        {
            WriteLog((LogLevel)Slot(slot), message, message, Text(18646), (MomentumServiceEventType)Slot(slot + 4), Slot(slot + 8) != 0, ErrorHolder.LastError);
        }

        /// <summary>
        /// Slot(slot) gives the array length, and the integer at slot+4*(i+1) gives the index for
        /// part i, so parts can be placed out of argument order. With five parts at 7264, indices
        /// are read from 7268 to 7284, so the next id is 7288. An index at or beyond the length
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static string JoinParts(int slot, params string[] parts)
        {
            string[] message = StringArrayFactory.Create(Slot(slot));
            for (int i = 0; i < parts.Length; i++)
            {
                message[Slot(slot + 4 * (i + 1))] = parts[i];
            }
            return ArrayJoiner.Invoke(message);
        }

        private static string Text(int id)
        {
            return EmbeddedStrings.ReadInternedString(id);
        }

        /// <summary>
        /// Offsets are byte positions: integers here step by 4 and the doubles read through
        /// EmbeddedBlob.ReadDouble step by 8.
        /// </summary>
        private static int Slot(int offset)
        {
            return EmbeddedBlob.ReadInt32(offset);
        }
        #endregion //Initialization
    }
}
