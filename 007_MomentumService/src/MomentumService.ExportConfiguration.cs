/*
 * Loads service settings and export-tool settings from a config file into fields of this service
 * and of momentumTools, one section at a time. Local helpers look up each key, default and flag by
 * numeric id in embedded tables and hand them to typed config accessors, which write through ref
 * into the target field. Three further sections are read only inside the main section's block,
 * each under its own existence check. The last section is checked on its own, and its absence is
 * logged. Several values are copied or mirrored right after being read, so the order of reads
 * matters.
 */
using System;
using System.Security;
using System.ServiceProcess;
using Holders;
using MomentumIPC;
using PelvoNo.Logging;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Takes no arguments and returns nothing; every result lands in a field or a static. The
        /// local helpers capture configFile and section, so each call reads from whichever section
        /// was assigned most recently.
        /// </summary>
        private void ApplyExportConfiguration()
        {
            // Both start empty and are assigned at the top of the try block, before any helper
            // runs; the helpers read them at call time, not when the helpers are declared.
            string configFile = string.Empty;
            string section = string.Empty;

            // Text and Number fetch entries by id; Flag counts any nonzero stored integer as true,
            // so a stored 1 or 5 gives true and 0 gives false.
            string Text(int id) => EmbeddedStrings.ReadInternedString(id);
            int Number(int id) => EmbeddedBlob.ReadInt32(id);
            bool Flag(int id) => EmbeddedBlob.ReadInt32(id) != 0;

            // Every key name is fetched by id. ReadBool and ReadText take ids for their defaults
            // or flags, while ReadInt takes an already resolved integer, which is why its callers
            // wrap the default in Number().
            void ReadBool(int keyId, ref bool value, int defaultId) =>
                BoolConfigAccessor.Invoke(configFile, section, Text(keyId), ref value, Flag(defaultId));
            void ReadInt(int keyId, ref int value, int defaultValue) =>
                IntConfigAccessor.Invoke(configFile, section, Text(keyId), ref value, defaultValue);
            // The third argument is the id of a flag passed to the accessor. The default text is
            // empty unless a caller supplies one.
            void ReadText(int keyId, ref string value, int flagId, string defaultValue = "") =>
                StringConfigAccessor.Invoke(configFile, section, Text(keyId), ref value, defaultValue, Flag(flagId));
            void ReadTicks(int keyId, ref long value, int defaultId) =>
                DateTimeConfigAccessor.Invoke(configFile, section, Text(keyId), ref value, Number(defaultId));
            // The comparison is strict, so a value equal to the threshold, or below it, gives
            // DateTime.MinValue instead of a converted date.
            DateTime ToDate(long value, int thresholdId) =>
                value > Number(thresholdId) ? SingletonHolder025.Invoke(value) : DateTime.MinValue;

            // Wraps the text in a SecureString through SingletonHolder085 and converts it back
            // with SecureStringConverter. The finally block disposes the SecureString even when
            // the conversion throws, and skips the dispose when SingletonHolder085 returned null.
            string Reveal(string value)
            {
                SecureString secure = SingletonHolder085.Invoke(value);
                try
                {
                    return SecureStringConverter.Invoke(secure);
                }
                finally
                {
                    if (secure != null)
                    {
                        CommandDisposer.Invoke(secure);
                    }
                }
            }

            // Staging locals for values that are combined, checked or converted before being
            // stored. ticks is reused for four date reads; each read is converted by ToDate before
            // the next read replaces it.
            bool pollFlagA = false;
            bool pollFlagB = false;
            string mailPassword = null;
            string adminAddresses = null;
            long heartbeatTicks = 0;
            int retainCount = 0;
            int retainDays = 0;
            long ticks = 0;
            int fileCount = 0;
            int maxEmbeddedSize = 0;

            try
            {
                // Each later group reassigns section before its reads, so a read always goes to
                // the group it sits in.
                configFile = Text(10928);
                section = Text(10937);
                // When this section is absent, every read down to the final section check is
                // skipped, including the nested section checks, and those fields keep whatever
                // values they already held.
                if (ConfigSectionChecker.Invoke(configFile, section))
                {
                    ReadBool(11022, ref IsSchedulerRunning, 6072);
                    ReadBool(11041, ref IsStopRequested, 6076);
                    ReadText(11060, ref ConnectionString, 6080);
                    ReadText(11081, ref SessionToken, 6084);
                    // SessionToken is passed through SingletonHolder124 and compared with a stored
                    // text by SingletonHolder071; when that returns true, the token is replaced by
                    // a different stored text.
                    if (SingletonHolder071.Invoke(SingletonHolder124.Invoke(SessionToken), Text(11112)))
                    {
                        SessionToken = Text(11119);
                    }

                    ReadText(11126, ref ExportedFilesFieldDelimiter, 6088);
                    ReadText(11173, ref ExportedFilesPersonNameDelimiter, 6092);
                    // An empty delimiter is replaced by a default. When both are empty, both are
                    // filled in, and the equality check below then resolves them.
                    if (InstanceHolder26.Invoke(ExportedFilesFieldDelimiter))
                    {
                        ExportedFilesFieldDelimiter = Text(7033);
                    }
                    if (InstanceHolder26.Invoke(ExportedFilesPersonNameDelimiter))
                    {
                        ExportedFilesPersonNameDelimiter = Text(7033);
                    }

                    // Only one delimiter can be replaced here: the person-name delimiter is tested
                    // only when the field delimiter's test fails.
                    if (InstanceHolder69.Invoke(ExportedFilesFieldDelimiter, Text(11238)))
                    {
                        ExportedFilesFieldDelimiter = Text(11241);
                    }
                    else if (InstanceHolder69.Invoke(ExportedFilesPersonNameDelimiter, Text(11238)))
                    {
                        ExportedFilesPersonNameDelimiter = Text(4781);
                    }

                    // Runs after every replacement above, so any path that leaves the two values
                    // equal ends with the same fixed pair that the earlier branches use.
                    if (ValuesEqualChecker.Invoke(ExportedFilesFieldDelimiter, ExportedFilesPersonNameDelimiter))
                    {
                        ExportedFilesFieldDelimiter = Text(11241);
                        ExportedFilesPersonNameDelimiter = Text(4781);
                    }
                    // These values are copied into momentumTools here, after validation. Later
                    // changes to ExportedFilesFieldDelimiter or ExportedFilesPersonNameDelimiter do not reach the export tool unless they are
                    // copied again.
                    momentumTools.m_ExportedFilesFieldDelimiter = ExportedFilesFieldDelimiter;
                    momentumTools.m_ExportedFilesPersonNameDelimiter = ExportedFilesPersonNameDelimiter;

                    // Each value is read into a service field and then copied at once into a
                    // momentumTools field with a different name. The tool keeps the value as of
                    // this call, and a later change to the service field is not copied over.
                    ReadText(11244, ref FtpPassword, 6096);
                    momentumTools.m_ExportDateFormat = FtpPassword;
                    ReadText(11277, ref SftpHost, 6100);
                    momentumTools.m_ExportTimeFormat = SftpHost;
                    ReadText(11310, ref SftpUser, 6104);
                    momentumTools.m_ExportDescFields = SftpUser;
                    ReadText(11343, ref PathToArchive, 6108);
                    ReadText(11366, ref DbServer, 6112);
                    ReadBool(11399, ref IsRecursiveScan, 6116);

                    // Read straight into momentumTools through ref, with no service-side copy.
                    ReadText(11438, ref momentumTools.m_CloudAccessKey, 6120);
                    ReadText(11467, ref momentumTools.m_CloudSecretKey, 6124);
                    ReadText(11496, ref momentumTools.m_CloudRegionName, 6128);
                    ReadText(11527, ref momentumTools.m_CloudBucketName, 6132);
                    ReadText(11558, ref momentumTools.m_CloudClinicSubDir, 6136);

                    // A second key is read into the same local only when SingletonHolder107
                    // returns true for the first result. BasePath is assigned once, after both
                    // reads, so it never holds the intermediate value.
                    string basePath = string.Empty;
                    ReadText(11593, ref basePath, 6140);
                    if (SingletonHolder107.Invoke(basePath))
                    {
                        ReadText(11620, ref basePath, 6144);
                    }
                    BasePath = basePath;

                    // After the read, exactly one branch of the chain can apply: a special value
                    // is replaced, a value above the upper limit is capped, or a value below the
                    // lower limit is raised. The result is then multiplied by a stored factor, so
                    // BatchSize ends up holding the scaled figure, not the configured one.
                    ReadInt(11645, ref BatchSize, Number(6148));
                    if (BatchSize == Number(6152))
                    {
                        BatchSize = Number(6156);
                    }
                    else if (BatchSize > Number(6160))
                    {
                        BatchSize = Number(6164);
                    }
                    else if (BatchSize < Number(6168))
                    {
                        BatchSize = Number(6172);
                    }
                    BatchSize *= Number(6176);

                    ReadInt(11672, ref TimeoutSeconds, Number(6180));
                    // Only a lower limit applies; large values are kept as configured.
                    if (TimeoutSeconds < Number(6184))
                    {
                        TimeoutSeconds = Number(6188);
                    }

                    ReadInt(11701, ref MaxFileSize, Number(6192));
                    // Both comparisons are strict, so a value exactly at either limit passes
                    // unchanged.
                    if (MaxFileSize < Number(6196))
                    {
                        MaxFileSize = Number(6200);
                    }
                    else if (MaxFileSize > Number(6204))
                    {
                        MaxFileSize = Number(6208);
                    }

                    ReadInt(11758, ref MaxConcurrentJobs, Number(6212));
                    // A special value is replaced first; otherwise a value below the minimum is
                    // raised. No upper limit applies.
                    if (MaxConcurrentJobs == Number(6216))
                    {
                        MaxConcurrentJobs = Number(6220);
                    }
                    else if (MaxConcurrentJobs < Number(6224))
                    {
                        MaxConcurrentJobs = Number(6228);
                    }

                    ReadBool(11803, ref IsHeartbeatEnabled, 6232);
                    ReadBool(11840, ref IsNotificationSent, 6236);
                    ReadBool(11893, ref IsFileLocked, 6240);
                    ReadBool(11934, ref IsEmailAlertEnabled, 6244);
                    ReadBool(11965, ref IsCompressionEnabled, 6248);
                    ReadBool(11998, ref IsEncryptionEnabled, 6252);
                    ReadBool(12041, ref IsChecksumVerified, 6256);
                    ReadBool(12084, ref IsOverwriteAllowed, 6260);
                    ReadBool(12117, ref IsDryRun, 6264);
                    ReadBool(12166, ref IsMaintenanceMode, 6268);
                    // Each mirror is a one-time copy taken right after the read; a later change to
                    // the first field does not update the mirror.
                    IsBackupEnabled = IsMaintenanceMode;
                    momentumTools.m_IgnoreExportedFlag = IsMaintenanceMode;
                    ReadBool(12203, ref IsReportingEnabled, 6272);
                    IsAuditEnabled = IsReportingEnabled;
                    ReadBool(12248, ref IsTraceEnabled, 6276);
                    IsServiceInitialized = IsTraceEnabled;
                    ReadBool(12285, ref IsPaused, 6280);
                    IsPendingRestart = IsPaused;
                    ReadBool(12332, ref IsLoggingVerbose, 6284);
                    IsSchedulerDisabled = IsLoggingVerbose;
                    ReadBool(12379, ref IsDatabaseReady, 6288);
                    IsFtpSecure = IsDatabaseReady;
                    ReadBool(12418, ref IsSftpKeyAuth, 6292);
                    IsFileHashing = IsSftpKeyAuth;
                    ReadBool(12457, ref IsWorkerBusy, 6296);
                    momentumTools.m_ExportYearAndMonthFolders = IsWorkerBusy;
                    ReadBool(12508, ref IsQueueEmpty, 6300);
                    ReadBool(12555, ref IsFileValid, 6304);
                    ReadBool(12576, ref momentumTools.m_CineMpeg4, 6308);
                    ReadBool(12595, ref momentumTools.m_CineAnonPreconvert, 6312);
                    ReadBool(12632, ref momentumTools.m_CineImageExports, 6316);
                    ReadBool(12665, ref IsRetryPending, 6320);
                    ReadBool(12706, ref IsConnected, 6324);
                    ReadBool(12749, ref IsAuthenticated, 6328);
                    ReadBool(12792, ref IsTransferActive, 6332);
                    // IsTransferActive must be read before this test. When both flags are true,
                    // IsAuthenticated is replaced by a stored flag, so the two can end up
                    // differing from their configured values.
                    if (IsAuthenticated && IsTransferActive)
                    {
                        IsAuthenticated = Flag(6336);
                    }
                    ReadBool(12849, ref IsCleanupRequired, 6340);
                    ReadBool(12894, ref pollFlagA, 6344);
                    ReadBool(12947, ref pollFlagB, 6348);
                    // Both keys are already read, so the non-short-circuit OR only combines them:
                    // either key being true makes IsPolling true.
                    IsPolling = pollFlagA | pollFlagB;
                    ReadBool(12998, ref IsHealthy, 6352);

                    // The host and port keys are read again further down, against the same section
                    // and into the same fields but with other defaults, so whatever that later
                    // read leaves is what remains.
                    ReadText(13039, ref momentumTools.m_Mail_Login, 6356);
                    ReadText(13058, ref momentumTools.m_Mail_Pass, 6360);
                    ReadText(13075, ref momentumTools.m_SMTP_ServerHost, 6364);
                    ReadBool(13092, ref momentumTools.m_SMTP_TLS, 6368);
                    ReadInt(13107, ref momentumTools.m_SMTP_Port, Number(6372));
                    ReadInt(13124, ref momentumTools.m_ThumbWidth, Number(6376));
                    ReadInt(13145, ref momentumTools.m_ThumbHeight, Number(6380));
                    ReadInt(13168, ref momentumTools.m_PaperSize, Number(6384));
                    ReadInt(13193, ref momentumTools.m_ImagesPerPage, Number(6388));
                    ReadBool(13226, ref momentumTools.m_ReportWorksheetsOnSinglePage, 6392);
                    ReadBool(13283, ref momentumTools.m_UseClownPDF, 6396);
                    ReadBool(13306, ref momentumTools.m_UseFoDicom, 6400);
                    ReadBool(13327, ref momentumTools.m_NextGenGEFormat, 6404);
                    ReadBool(13358, ref momentumTools.m_ShowCineConversionProgress, 6408);
                    ReadInt(13411, ref momentumTools.m_CompressionLevel, Number(6412));
                    // This read passes an explicit default text in place of the empty one.
                    ReadText(13444, ref momentumTools.m_TiffCompression, 6416, Text(13475));
                    ReadBool(13482, ref IsMailSent, 6420);
                    momentumTools.m_SFTPEnabled = IsMailSent;
                    ReadBool(13511, ref IsCertificateValid, 6424);
                    ReadBool(13556, ref IsProxyEnabled, 6428);
                    ReadBool(13589, ref IsGlobalLockHeld, 6432);
                    // Writes a static global, so the value reaches code outside this class.
                    PelvoNo.Constants.Globals.bHidePatientInfo = IsGlobalLockHeld;
                    ReadBool(13620, ref momentumTools.m_UseDicomUuids, 6436);
                    ReadInt(13647, ref ThreadCount, Number(6440));
                    ReadBool(13676, ref momentumTools.m_BGRFlip, 6444);
                    ReadBool(13691, ref momentumTools.m_CropClinicalCine, 6448);

                    // The keys from here down to the temp-folder fallback are read again in the
                    // HL7 section, into other fields, while section names that block.
                    ReadText(13724, ref ArchiveFolder, 6452);
                    ReadInt(13741, ref RetryCount, Number(6456));
                    ReadText(13758, ref ErrorFolder, 6460);
                    ReadText(13775, ref LogFolder, 6464);
                    // The same shape appears three times: when SingletonHolder107 returns true for
                    // the first value, the second field is read from its own key; otherwise a flag
                    // is set from the table and the second field is derived from the first through
                    // Reveal.
                    if (SingletonHolder107.Invoke(LogFolder))
                    {
                        ReadText(13792, ref ProcessedFolder, 6468);
                    }
                    else
                    {
                        IsRetryOnFailure = Flag(6472);
                        ProcessedFolder = Reveal(LogFolder);
                    }
                    ReadText(13827, ref ImportFolder, 6476);
                    ReadText(13864, ref ExportFolder, 6480);
                    ReadText(13889, ref TempFolder, 6484);
                    // Falls back to a stored text when SingletonHolder107 returns true for the
                    // configured value.
                    if (SingletonHolder107.Invoke(TempFolder))
                    {
                        TempFolder = Text(13930);
                    }
                    ReadInt(13945, ref PollIntervalSeconds, Number(6488));
                    ReadInt(13972, ref RemainingFiles, Number(6492));
                    ReadBool(14033, ref IsHeartbeatRunning, 6496);
                    // Writes a static member of the licensing tools, so the value reaches code
                    // outside this class.
                    ReadText(14066, ref PelvoNo.Licensing.CryptoLicenseTools.ProxyServer, 6500);
                    ReadText(14095, ref momentumTools.m_InstitutionName, 6504);

                    ReadText(13075, ref momentumTools.m_SMTP_ServerHost, 6508);
                    ReadInt(13107, ref momentumTools.m_SMTP_Port, Number(6512));
                    ReadBool(14126, ref momentumTools.m_SMTP_TLS, 6516);
                    ReadText(14147, ref momentumTools.m_Mail_Login, 6520);
                    ReadText(14164, ref mailPassword, 6524);
                    // Runs only when SingletonHolder107 returns false for the password. The text
                    // goes through SecureStringBuilder and InstanceHolder30 into m_Mail_Pass, and
                    // the SecureString is disposed in finally. Otherwise m_Mail_Pass keeps the
                    // value read earlier.
                    if (!SingletonHolder107.Invoke(mailPassword))
                    {
                        SecureString securePassword = SecureStringBuilder.Invoke(mailPassword);
                        try
                        {
                            momentumTools.m_Mail_Pass = InstanceHolder30.Invoke(securePassword);
                        }
                        finally
                        {
                            if (securePassword != null)
                            {
                                CommandDisposer.Invoke(securePassword);
                            }
                        }
                    }

                    ReadText(14181, ref adminAddresses, 6528);
                    // Stored only when both tests pass; in every other case the field is reset to
                    // empty, so a value from an earlier call never survives.
                    if (!SingletonHolder107.Invoke(adminAddresses) && InstanceHolder69.Invoke(adminAddresses, Text(14222)))
                    {
                        momentumTools.m_AdminErrorLogAddrs = adminAddresses;
                    }
                    else
                    {
                        momentumTools.m_AdminErrorLogAddrs = string.Empty;
                    }

                    section = Text(14225);
                    // IsHeartbeatRunning is read from the main section above, so this block
                    // depends on that read coming first, as well as on its own section existing.
                    if (ConfigSectionChecker.Invoke(configFile, section) && IsHeartbeatRunning)
                    {
                        // Each value lands in a service field and is then copied into a
                        // momentumTools field with a different name.
                        ReadText(14330, ref StatusFilePath, 6532);
                        momentumTools.m_ObmelorMDPAgentBaseUrl = StatusFilePath;
                        ReadText(14355, ref LockFilePath, 6536);
                        momentumTools.m_ObmelorMDPAgentToken = LockFilePath;
                        ReadTicks(14376, ref heartbeatTicks, 6540);
                        LastHeartbeatTime = ToDate(heartbeatTicks, 6544);
                        ReadText(14417, ref ConnectionStatus, 6548);
                        momentumTools.m_ObmelorMDPPracticeId = ConnectionStatus;
                        ReadText(14438, ref LastCommand, 6552);
                        momentumTools.m_ObmelorMDPDepartmentId = LastCommand;
                        // Whether the practice and department above override the ones the agent
                        // returns (off: the agent's are taken).
                        BoolConfigAccessor.Invoke(configFile, section, "ObmelorMDPOverrideIDs", ref IsCommandPending, false);
                        ReadBool(14463, ref momentumTools.m_ObmelorMDPAllowOrderMatchingByPatientIDAlone, 6556);
                        ReadBool(14532, ref momentumTools.m_ObmelorMDPAllowBlankImageTypeID, 6560);
                        ReadInt(14575, ref CommandTimeoutSeconds, Number(6564));
                        ReadText(14610, ref ProxyHost, 6568);
                        // The value 0 and every value other than 1 and 2 give the same stored
                        // text; 1 gives another text; 2 copies ProxyHost, which is read just
                        // before. For example, 7 behaves like 0.
                        switch (CommandTimeoutSeconds)
                        {
                            case 0:
                                ProxyUser = Text(14645);
                                break;
                            case 1:
                                ProxyUser = Text(14658);
                                break;
                            case 2:
                                ProxyUser = ProxyHost;
                                break;
                            default:
                                ProxyUser = Text(14645);
                                break;
                        }
                        ReadInt(14671, ref FailedItems, Number(6572));
                    }

                    section = Text(14712);
                    // The scheduled backup (IsSyncRequired) runs when its section is configured.
                    IsSyncRequired = ConfigSectionChecker.Invoke(configFile, section);
                    if (IsSyncRequired)
                    {
                        ReadText(14825, ref LastMessage, 6576);
                        // If the configured folder is empty or missing, the default under
                        // StartupPath is used. Creation is attempted and any error is swallowed,
                        // so the path is kept even when it could not be created.
                        if (SingletonHolder107.Invoke(LastMessage) || !DirectoryExists.Invoke(LastMessage))
                        {
                            LastMessage = Concat.Invoke(StartupPath, Text(14846));
                            if (!DirectoryExists.Invoke(LastMessage))
                            {
                                try
                                {
                                    InstanceHolder25.Invoke(LastMessage);
                                }
                                catch
                                {
                                }
                            }
                        }
                        // The int locals sit between the int accessor and UIntConverter; each
                        // default is built from a stored number cast to uint and passed through
                        // UIntConstants.
                        ReadInt(14875, ref ActiveWorkers, Number(6580));
                        ReadInt(14912, ref QueuedItems, Number(6584));
                        ReadInt(14943, ref SkippedItems, Number(6588));
                        ReadInt(14970, ref retainCount, UIntConstants.Invoke((uint)Number(6592)));
                        BackupRetainCount = UIntConverter.Invoke(retainCount);
                        ReadInt(14991, ref retainDays, UIntConstants.Invoke((uint)Number(6596)));
                        BackupRetainDays = UIntConverter.Invoke(retainDays);
                        ReadTicks(15022, ref ticks, 6600);
                        LastRunTime2 = ToDate(ticks, 6604);
                        ReadTicks(15063, ref ticks, 6608);
                        LastUploadTime = ToDate(ticks, 6612);
                        ReadTicks(15108, ref ticks, 6616);
                        LastDownloadTime = ToDate(ticks, 6620);
                        ReadTicks(15153, ref ticks, 6624);
                        LastCleanupTime = ToDate(ticks, 6628);
                        ReadInt(15192, ref fileCount, Number(6632));
                        // A count above the stored threshold is converted through UIntConverter
                        // and cast via int to uint; a count at or below it is replaced by a stored
                        // number.
                        FileCount = (uint)(fileCount > Number(6636) ? (int)UIntConverter.Invoke(fileCount) : Number(6640));
                        ReadBool(15243, ref IsDirty, 6644);
                    }

                    // These paths are set even when the section above is absent, because they
                    // depend only on StartupPath.
                    momentumTools.m_HL7QueueDir = Concat.Invoke(StartupPath, Text(15302));
                    momentumTools.m_ProviderMapFile = Concat.Invoke(StartupPath, Text(15321));

                    // This section is checked only inside the main section's block.
                    section = Text(15366);
                    if (ConfigSectionChecker.Invoke(configFile, section))
                    {
                        ReadBool(15459, ref momentumTools.m_DebugHL7, 6648);
                        ReadBool(15476, ref momentumTools.m_DebugSplitHL7Exports, 6652);
                        ReadText(15511, ref momentumTools.m_DiagnosticServiceSectionIDValue, 6656);
                        ReadText(15580, ref momentumTools.m_DiagnosticServiceSectionIDField, 6660);
                        ReadText(15649, ref momentumTools.m_ResultStatusValue, 6664);
                        ReadText(15690, ref momentumTools.m_USIField, 6668);
                        ReadText(15737, ref momentumTools.m_USIValue, 6672);
                        ReadText(15784, ref momentumTools.m_OPField, 6676);
                        ReadText(15827, ref momentumTools.m_OPValue, 6680);
                        ReadText(15870, ref momentumTools.m_APLField, 6684);
                        ReadText(15927, ref momentumTools.m_APLValue, 6688);
                        ReadText(15984, ref momentumTools.m_PlacerOrderField, 6692);
                        ReadText(16017, ref momentumTools.m_FillerOrderField, 6696);
                        ReadBool(16050, ref momentumTools.m_GenerateFillerOrderNumberIfEmpty, 6700);
                        ReadBool(16115, ref momentumTools.m_GenerateOrderNumbersIfEmpty, 6704);
                        ReadText(16170, ref momentumTools.m_ORCOBRSeqNoPrefix, 6708);
                        ReadText(16205, ref momentumTools.m_ORCOBRFixedSeqNo, 6712);
                        ReadBool(16238, ref momentumTools.m_HL7Allscripts, 6716);
                        ReadBool(16265, ref momentumTools.m_HL7Obmelor, 6720);
                        ReadBool(16284, ref momentumTools.m_HL7Logician, 6724);
                        ReadBool(16307, ref momentumTools.m_HL7NextGen, 6728);
                        ReadBool(16328, ref momentumTools.m_HL7EPIC, 6732);
                        ReadBool(16343, ref momentumTools.m_HL7eClinical, 6736);
                        ReadBool(16368, ref momentumTools.m_HL7Misys, 6740);
                        ReadBool(16385, ref momentumTools.m_HL7Cerner, 6744);
                        ReadText(16404, ref momentumTools.m_HL7Extension, 6748);
                        ReadBool(16429, ref momentumTools.m_HL7Embedded, 6752);
                        ReadBool(16458, ref momentumTools.m_HL7EmbeddedAlso, 6756);
                        ReadBool(16495, ref momentumTools.m_HL7EmbeddedZEF, 6760);

                        // Runs only when InstanceHolder90 returns false for this key. If none of
                        // the three flags is set, m_HL7ResultMsgMDM is left unchanged. Otherwise
                        // the field, and the value handed to InstanceHolder53 with the same file,
                        // section and key, both come from m_HL7Embedded, each compared with its
                        // own stored number.
                        if (!InstanceHolder90.Invoke(configFile, section, Text(16530)))
                        {
                            if (momentumTools.m_HL7NextGen || momentumTools.m_HL7EPIC || momentumTools.m_HL7Logician)
                            {
                                momentumTools.m_HL7ResultMsgMDM = (momentumTools.m_HL7Embedded ? 1 : 0) == Number(6764);
                                InstanceHolder53.Invoke(configFile, section, Text(16530), (momentumTools.m_HL7Embedded ? 1 : 0) == Number(6768));
                            }
                        }
                        else
                        {
                            // When InstanceHolder90 returns true for the key, the flag is read
                            // normally.
                            ReadBool(16530, ref momentumTools.m_HL7ResultMsgMDM, 6772);
                        }

                        ReadBool(16555, ref momentumTools.m_HL7PatientIDSSN, 6776);
                        ReadBool(16584, ref momentumTools.m_HL7GloballyUniqueMessageFilenames, 6780);
                        ReadBool(16645, ref momentumTools.m_HL7AllowDuplicateAccessionNum, 6784);
                        ReadBool(16704, ref momentumTools.m_HL7eClinicalOBR, 6788);
                        ReadBool(16735, ref momentumTools.m_HL7eClinicalOBX, 6792);
                        ReadText(16766, ref momentumTools.m_HL7MsgDir, 6796);
                        ReadText(16779, ref momentumTools.m_HL7ExportUNCPath, 6800);
                        ReadText(16806, ref momentumTools.m_HL7AppTitle, 6804);
                        ReadText(16823, ref momentumTools.m_HL7SendingFacility, 6808);
                        ReadText(16840, ref momentumTools.m_HL7ReceivingAppTitle, 6812);
                        ReadText(16875, ref momentumTools.m_HL7ReceivingFacility, 6816);
                        ReadBool(16910, ref momentumTools.m_ProviderMapPullFirstField, 6820);
                        ReadBool(16973, ref momentumTools.m_HL7OrderingProviderFirstLastFormat, 6824);
                        ReadBool(17036, ref momentumTools.m_HL7StudyDateFallback, 6828);
                        ReadBool(17071, ref momentumTools.m_HL7AllowOutOfRangeStudyDate, 6832);
                        ReadBool(17120, ref momentumTools.m_HL7IncludeTXA, 6836);
                        ReadBool(17141, ref momentumTools.m_HL7AssumeFemale, 6840);
                        ReadBool(17166, ref momentumTools.m_HL7RequirePatientSex, 6844);
                        ReadBool(17201, ref momentumTools.m_HL7RequireReferringPhysician, 6848);
                        ReadBool(17240, ref momentumTools.m_HL7RequirePerformingPhysician, 6852);
                        ReadBool(17281, ref momentumTools.m_HL7RequireAccessionNum, 6856);
                        ReadBool(17320, ref momentumTools.m_HL7RequireStudyDesc, 6860);
                        ReadBool(17353, ref momentumTools.m_bValidateDataFields, 6864);
                        ReadText(17390, ref momentumTools.m_URLRoot, 6868);
                        ReadText(17405, ref momentumTools.m_ExportImageLabel, 6872);
                        ReadText(17426, ref momentumTools.m_ExportReportLabel, 6876);

                        ReadInt(17449, ref maxEmbeddedSize, Number(6880));
                        // For Obmelor, a size equal to the special value or zero is replaced by a
                        // fixed size. Other systems keep the value as configured.
                        if (momentumTools.m_HL7Obmelor && (maxEmbeddedSize == Number(6884) || maxEmbeddedSize == 0))
                        {
                            maxEmbeddedSize = Number(6888);
                        }
                        // Assigned in every case; only the replacement above depends on the flag.
                        momentumTools.m_HL7MaxEmbeddedSize = maxEmbeddedSize;

                        ReadBool(17462, ref IsLicenseValid, 6892);
                        // When true, the three fields get fixed stored values. Otherwise they are
                        // read with the same keys as the archive, retry and error settings of the
                        // main section, but from this section.
                        if (IsLicenseValid)
                        {
                            CurrentUserName = Text(17499);
                            FailureCount = Number(6896);
                            ServerVersion = Text(17542);
                        }
                        else
                        {
                            ReadText(13724, ref CurrentUserName, 6900);
                            ReadInt(13741, ref FailureCount, Number(6904));
                            ReadText(13758, ref ServerVersion, 6908);
                        }

                        ReadText(13775, ref ClientVersion, 6912);
                        // Same shape as the log-folder pair above: ProductCode is read from its
                        // own key, or derived through Reveal while a flag is set from the table.
                        if (SingletonHolder107.Invoke(ClientVersion))
                        {
                            ReadText(13792, ref ProductCode, 6916);
                        }
                        else
                        {
                            IsStartupComplete = Flag(6920);
                            ProductCode = Reveal(ClientVersion);
                        }
                        ReadText(13827, ref ServiceVersion, 6924);
                        ReadText(13864, ref MachineName, 6928);
                        ReadText(13889, ref DomainName, 6932);
                        if (SingletonHolder107.Invoke(DomainName))
                        {
                            DomainName = Text(13930);
                        }

                        ReadBool(17555, ref IsInitialized, 6936);
                        // The true branch copies fields set just above, so it must stay after
                        // them; CurrentFileName is left untouched in that branch. The false branch
                        // reads every field from its own key.
                        if (IsInitialized)
                        {
                            LastStatus = CurrentUserName;
                            ErrorCount = FailureCount;
                            CurrentJobId = ServerVersion;
                            TargetPath = ProductCode;
                            SourcePath = ServiceVersion;
                        }
                        else
                        {
                            ReadText(17614, ref LastStatus, 6940);
                            ReadInt(17647, ref ErrorCount, Number(6944));
                            ReadText(17680, ref CurrentJobId, 6948);
                            ReadText(17713, ref CurrentFileName, 6952);
                            // Same shape again: TargetPath is read from its own key, or derived
                            // from CurrentFileName through Reveal while IsShutdownRequested is set
                            // from the table.
                            if (SingletonHolder107.Invoke(CurrentFileName))
                            {
                                ReadText(17746, ref TargetPath, 6956);
                            }
                            else
                            {
                                IsShutdownRequested = Flag(6960);
                                TargetPath = Reveal(CurrentFileName);
                            }
                            ReadText(17797, ref SourcePath, 6964);
                        }

                        ReadText(17850, ref BackupPath, 6968);
                        ReadText(17901, ref ReportPath, 6972);
                        ReadText(17958, ref ConfigPath, 6976);
                        ReadText(18009, ref StatePath, 6980);
                        // The least time between two SFTP downloads, in seconds (0: every tick).
                        IntConfigAccessor.Invoke(configFile, section, "SFTPDownloadIntervalSeconds", ref PendingCount, 0);
                    }
                }

                // Checked whether or not the main section existed, because this code sits outside
                // that block.
                section = Text(18076);
                if (ConfigSectionChecker.Invoke(configFile, section))
                {
                    ReadText(18131, ref LocalUser, 6984);
                    // Two reads here pass explicit default texts.
                    ReadText(18148, ref DataSourceSetting, 6988, Text(18161));
                    ReadText(18180, ref ApiKey, 6992);
                    ReadText(18193, ref dbUser, 6996);
                    ReadText(18206, ref dbPassword, 7000);
                    ReadText(18219, ref BackupFolder, 7004, Text(888));
                }
                else
                {
                    // When the section is missing, the message is a stored prefix followed by the
                    // section name; level, event type and flag all come from the table, and
                    // ErrorHolder.LastError is passed along.
                    string message = Concat.Invoke(Text(18232), section);
                    WriteLog((LogLevel)Number(7008), message, message, Text(18291), (MomentumServiceEventType)Number(7012), Flag(7016), ErrorHolder.LastError);
                }
            }
            catch (Exception ex)
            {
                string message = Concat.Invoke(Text(18324), ExceptionFormatter.Invoke(ex));
                WriteLog((LogLevel)Number(7020), message, message, Text(18291), (MomentumServiceEventType)Number(7024), Flag(7028), ErrorHolder.LastError);
            }
        }
    }
}
