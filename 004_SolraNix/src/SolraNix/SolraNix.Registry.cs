/*
 * Loads the service's configuration from a subkey of HKEY_LOCAL_MACHINE into fields of this
 * partial class. Every key name, fallback value and comparison constant comes from EmbeddedStrings
 * and EmbeddedData lookups. If the subkey cannot be opened, a fixed set of fields is seeded and
 * the method returns early. Otherwise each value is read in a fixed order, and several later
 * defaults depend on fields assigned earlier. Any exception stops the remaining reads and is only
 * logged, so settingsRead reports success only if the whole sequence finished.
 */
using Helpers;
using Microsoft.Win32;
using PelvoNo.Constants;
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace SolraNix
{
    public partial class SolraNix : ServiceBase
    {
        /// <summary>
        /// Reads the service settings from the registry. Every value that is missing
        /// falls back to its default; without a registry key all defaults are used.
        /// </summary>
        private void ReadRegistrySettings(out bool settingsRead)
        {
            // Assigned before the try block so that the out parameter has a value on every exit.
            // If anything throws, the caller gets this initial value, because the success value is
            // assigned only after the last registry read.
            settingsRead = EmbeddedData.ReadInt32(172) != 0;
            try
            {
                object keyValue;
                // The second argument decides whether the key opens writable. The one-shot trigger
                // further down calls SetValue, which throws on a read-only key; that exception
                // lands in the catch block and skips every read that follows it.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(EmbeddedStrings.ReadString(904), EmbeddedData.ReadInt32(176) != 0);
                // A new dictionary on every call, so entries parsed on an earlier call are
                // dropped, not merged.
                extraSettings = new Dictionary<string, string>();
                // These four fields are reset before the branch. In the registry path they are
                // overwritten only when their value exists, because they have no else branch, so a
                // missing value leaves these reset values in place.
                isRunning = EmbeddedData.ReadInt32(180) != 0;
                lastError = string.Empty;
                logFileIndex = EmbeddedData.ReadInt32(184);
                ackPort = EmbeddedData.ReadInt32(188);
                // The early-return path assigns only the fields listed here. ipcPort, retryLimit,
                // maxBatchSize, failureCount, archiveEnabled, isHl7Stopped, hasConfig,
                // isFeatureTwoEnabled, ackRequired, timestampFormat and the two flags read at the
                // end keep whatever they held before. settingsRead also keeps its initial value.
                if (regKey == null)
                {
                    /// If the registry key doesn't exist then we default to the
                    /// hard-coded values presented here.
                    connectionMode = EmbeddedData.ReadInt32(192);
                    dbServer = EmbeddedStrings.ReadString(967);
                    // This path seeds connectionState from a different embedded string than the
                    // one the registry path uses when that value is missing.
                    connectionState = EmbeddedStrings.ReadString(125);
                    configPath = EmbeddedStrings.ReadString(986);
                    dbName = EmbeddedStrings.ReadString(1015);
                    // In this path archivePath and databaseName always get the first of their two
                    // defaults. The registry path picks between two defaults based on
                    // connectionMode.
                    archivePath = EmbeddedStrings.ReadString(1032);
                    databaseName = EmbeddedStrings.ReadString(1037);
                    pendingPath = EmbeddedStrings.ReadString(1046);
                    // Each array's size and the index written into it are separate embedded
                    // values. An index outside the size throws IndexOutOfRangeException, which
                    // ends in the catch block.
                    inboundFolders = new string[EmbeddedData.ReadInt32(196)];
                    inboundFolders[EmbeddedData.ReadInt32(200)] = EmbeddedStrings.ReadString(1059);
                    deferredSettingNames = new string[EmbeddedData.ReadInt32(204)];
                    deferredSettingNames[EmbeddedData.ReadInt32(208)] = EmbeddedStrings.ReadString(1072);
                    archiveFolders = new string[EmbeddedData.ReadInt32(212)];
                    archiveFolders[EmbeddedData.ReadInt32(216)] = EmbeddedStrings.ReadString(1079);
                    errorFolders = new string[EmbeddedData.ReadInt32(220)];
                    errorFolders[EmbeddedData.ReadInt32(224)] = EmbeddedStrings.ReadString(1084);
                    // ackFolders is the only array seeded with three entries, at three separately
                    // stored indices.
                    ackFolders = new string[EmbeddedData.ReadInt32(228)];
                    ackFolders[EmbeddedData.ReadInt32(232)] = EmbeddedStrings.ReadString(1091);
                    ackFolders[EmbeddedData.ReadInt32(236)] = EmbeddedStrings.ReadString(1100);
                    ackFolders[EmbeddedData.ReadInt32(240)] = EmbeddedStrings.ReadString(1107);
                    pendingFolders = new string[EmbeddedData.ReadInt32(244)];
                    pendingFolders[EmbeddedData.ReadInt32(248)] = EmbeddedStrings.ReadString(1114);
                    isPaused = EmbeddedData.ReadInt32(252) != 0;
                    debugMode = EmbeddedData.ReadInt32(256) != 0;
                    verbose = EmbeddedData.ReadInt32(260) != 0;
                    sendAcks = EmbeddedData.ReadInt32(264) != 0;
                    logToEvents = EmbeddedData.ReadInt32(268) != 0;
                    enableHeartbeat = EmbeddedData.ReadInt32(272) != 0;
                    skipValidation = EmbeddedData.ReadInt32(276) != 0;
                    minimumAge = EmbeddedData.ReadInt32(280);
                    heartbeatMs = EmbeddedData.ReadInt32(284);
                    initialized = EmbeddedData.ReadInt32(288) != 0;
                    // basePath must already be set before this method runs. ackPath becomes the
                    // same string, and configValues is basePath with an embedded suffix appended.
                    ackPath = basePath;
                    configValues = basePath + EmbeddedStrings.ReadString(1121);
                    outputEnabled = EmbeddedData.ReadInt32(292) != 0;
                    logger.Info(EmbeddedStrings.ReadString(1152) + basePath);
                    logger.Info(EmbeddedStrings.ReadString(1181) + ackPath);
                    return;
                }
                // For flags stored as numbers, the flag is true only when the value equals one
                // exact embedded constant. Any other number gives false. Convert.ToInt32 throws on
                // a string that is not numeric, and that aborts the rest of the read.
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1206));
                if (keyValue != null)
                {
                    outputEnabled = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(296);
                }
                else
                {
                    outputEnabled = EmbeddedData.ReadInt32(300) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1231));
                if (keyValue != null)
                {
                    // The stored number is clamped against an upper and a lower bound.
                    // Out-of-range values are replaced by their own embedded constants, which need
                    // not equal the bounds. The result is then multiplied by an embedded factor.
                    // The multiplication runs unchecked by default, so a large product wraps
                    // instead of throwing.
                    int port = Convert.ToInt32(keyValue);
                    if (port > EmbeddedData.ReadInt32(304))
                    {
                        port = EmbeddedData.ReadInt32(308);
                    }
                    else if (port < EmbeddedData.ReadInt32(312))
                    {
                        port = EmbeddedData.ReadInt32(316);
                    }
                    ipcPort = port * EmbeddedData.ReadInt32(320);
                }
                else
                {
                    // When the value is missing, ipcPort takes its default directly, without the
                    // clamp and multiplication.
                    ipcPort = EmbeddedData.ReadInt32(324);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1256));
                if (keyValue != null)
                {
                    connectionMode = Convert.ToInt32(keyValue);
                }
                else
                {
                    // The fallback depends on outputEnabled, so the output value must be read
                    // before this one.
                    connectionMode = outputEnabled ? EmbeddedData.ReadInt32(332) : EmbeddedData.ReadInt32(328);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1269));
                if (keyValue != null)
                {
                    dbServer = Convert.ToString(keyValue);
                }
                else
                {
                    dbServer = EmbeddedStrings.ReadString(967);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1282));
                if (keyValue != null)
                {
                    connectionState = Convert.ToString(keyValue);
                }
                else
                {
                    connectionState = EmbeddedStrings.ReadString(116);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1295));
                if (keyValue != null)
                {
                    configPath = Convert.ToString(keyValue);
                }
                else
                {
                    configPath = EmbeddedStrings.ReadString(986);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1324));
                if (keyValue != null)
                {
                    dbName = Convert.ToString(keyValue);
                }
                else
                {
                    dbName = EmbeddedStrings.ReadString(1015);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1337));
                if (keyValue != null)
                {
                    archivePath = Convert.ToString(keyValue);
                }
                else
                {
                    // The fallback depends on connectionMode, read just above: zero selects one
                    // embedded string and any other mode selects the other. The same pattern holds
                    // for databaseName.
                    archivePath = connectionMode == 0 ? EmbeddedStrings.ReadString(1032) : EmbeddedStrings.ReadString(1350);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1359));
                if (keyValue != null)
                {
                    databaseName = Convert.ToString(keyValue);
                }
                else
                {
                    databaseName = connectionMode == 0 ? EmbeddedStrings.ReadString(1037) : EmbeddedStrings.ReadString(1372);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1383));
                if (keyValue != null)
                {
                    ackPath = Convert.ToString(keyValue);
                }
                else
                {
                    // A missing value makes ackPath equal basePath, the same as in the
                    // early-return path.
                    ackPath = basePath;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1398));
                if (keyValue != null)
                {
                    pendingPath = Convert.ToString(keyValue);
                }
                else
                {
                    pendingPath = EmbeddedStrings.ReadString(1046);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1429));
                if (keyValue != null)
                {
                    // The cast requires a multi-string registry value. A value of any other type
                    // throws InvalidCastException, which skips every setting after this point. An
                    // empty multi-string yields an empty array, not the default.
                    inboundFolders = (string[])keyValue;
                }
                else
                {
                    inboundFolders = new string[EmbeddedData.ReadInt32(336)];
                    inboundFolders[EmbeddedData.ReadInt32(340)] = EmbeddedStrings.ReadString(1059);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1460));
                if (keyValue != null)
                {
                    deferredSettingNames = (string[])keyValue;
                }
                else
                {
                    deferredSettingNames = new string[EmbeddedData.ReadInt32(344)];
                    deferredSettingNames[EmbeddedData.ReadInt32(348)] = EmbeddedStrings.ReadString(1072);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1495));
                if (keyValue != null)
                {
                    archiveFolders = (string[])keyValue;
                }
                else
                {
                    archiveFolders = new string[EmbeddedData.ReadInt32(352)];
                    archiveFolders[EmbeddedData.ReadInt32(356)] = EmbeddedStrings.ReadString(1079);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1526));
                if (keyValue != null)
                {
                    errorFolders = (string[])keyValue;
                }
                else
                {
                    errorFolders = new string[EmbeddedData.ReadInt32(360)];
                    errorFolders[EmbeddedData.ReadInt32(364)] = EmbeddedStrings.ReadString(1084);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1553));
                if (keyValue != null)
                {
                    ackFolders = (string[])keyValue;
                }
                else
                {
                    ackFolders = new string[EmbeddedData.ReadInt32(368)];
                    ackFolders[EmbeddedData.ReadInt32(372)] = EmbeddedStrings.ReadString(1091);
                    ackFolders[EmbeddedData.ReadInt32(376)] = EmbeddedStrings.ReadString(1100);
                    ackFolders[EmbeddedData.ReadInt32(380)] = EmbeddedStrings.ReadString(1107);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1576));
                if (keyValue != null)
                {
                    pendingFolders = (string[])keyValue;
                }
                else
                {
                    pendingFolders = new string[EmbeddedData.ReadInt32(384)];
                    pendingFolders[EmbeddedData.ReadInt32(388)] = EmbeddedStrings.ReadString(1114);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1603));
                if (keyValue != null)
                {
                    // isPaused is only set from the registry here. Nothing later in this method
                    // overrides it.
                    isPaused = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(392);
                }
                else
                {
                    isPaused = EmbeddedData.ReadInt32(396) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1632));
                if (keyValue != null)
                {
                    configValues = Convert.ToString(keyValue);
                }
                else
                {
                    // Built from basePath the same way as in the early-return path.
                    configValues = basePath + EmbeddedStrings.ReadString(1121);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1673));
                if (keyValue != null)
                {
                    debugMode = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(400);
                }
                else
                {
                    debugMode = EmbeddedData.ReadInt32(404) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1726));
                if (keyValue != null)
                {
                    verbose = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(408);
                }
                else
                {
                    verbose = EmbeddedData.ReadInt32(412) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1775));
                if (keyValue != null)
                {
                    sendAcks = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(416);
                }
                else
                {
                    sendAcks = EmbeddedData.ReadInt32(420) != 0;
                }
                // The value is looked up under a second name when the first is absent. If both
                // exist, the first name wins.
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1806));
                if (keyValue == null)
                {
                    keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1831));
                }
                if (keyValue != null)
                {
                    enableHeartbeat = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(424);
                }
                else
                {
                    enableHeartbeat = EmbeddedData.ReadInt32(428) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1872));
                if (keyValue != null)
                {
                    skipValidation = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(432);
                }
                else
                {
                    skipValidation = EmbeddedData.ReadInt32(436) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1909));
                if (keyValue != null)
                {
                    logToEvents = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(440);
                }
                else
                {
                    logToEvents = EmbeddedData.ReadInt32(444) != 0;
                }
                // No else branch: a missing value keeps the value reset before the null-key check,
                // not a separate default.
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1960));
                if (keyValue != null)
                {
                    isRunning = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(448);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(1989));
                if (keyValue != null)
                {
                    lastError = Convert.ToString(keyValue);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2024));
                if (keyValue != null)
                {
                    logFileIndex = Convert.ToInt32(keyValue);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2055));
                if (keyValue != null)
                {
                    ackPort = Convert.ToInt32(keyValue);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2092));
                if (keyValue != null)
                {
                    // retryLimit and maxBatchSize take the raw number with no range check, unlike
                    // the port value.
                    retryLimit = Convert.ToInt32(keyValue);
                }
                else
                {
                    retryLimit = EmbeddedData.ReadInt32(452);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2121));
                if (keyValue != null)
                {
                    maxBatchSize = Convert.ToInt32(keyValue);
                }
                else
                {
                    maxBatchSize = EmbeddedData.ReadInt32(456);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2154));
                if (keyValue != null)
                {
                    string title;
                    string value;
                    int equalPos;
                    string[] entries = (string[])keyValue;
                    // Each entry is split at the first occurrence of an embedded separator
                    // character. IndexOf returns -1 when the separator is absent, so the position
                    // test skips entries that lack it or fall below the embedded threshold. The
                    // start index and the step of the loop are embedded values too.
                    for (int p = EmbeddedData.ReadInt32(460); p < entries.Length; p += EmbeddedData.ReadInt32(484))
                    {
                        string regEntry = entries[p];
                        equalPos = regEntry.IndexOf((char)EmbeddedData.ReadInt32(464));
                        if (equalPos > EmbeddedData.ReadInt32(468))
                        {
                            title = regEntry.Substring(EmbeddedData.ReadInt32(472), equalPos);
                            // The value's start offset and length are computed from separate
                            // embedded constants. If they don't match, Substring throws
                            // ArgumentOutOfRangeException and the rest of the settings go unread.
                            value = regEntry.Substring(equalPos + EmbeddedData.ReadInt32(476), regEntry.Length - equalPos - EmbeddedData.ReadInt32(480));
                            // The first entry for a given title wins. Later duplicates are
                            // ignored, not allowed to overwrite it.
                            if (!extraSettings.ContainsKey(title))
                            {
                                extraSettings[title] = value;
                            }
                        }
                    }
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2181));
                if (keyValue != null)
                {
                    minimumAge = Convert.ToInt32(keyValue);
                }
                else
                {
                    minimumAge = EmbeddedData.ReadInt32(488);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2206));
                if (keyValue != null)
                {
                    heartbeatMs = Convert.ToInt32(keyValue);
                }
                else
                {
                    heartbeatMs = EmbeddedData.ReadInt32(492);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2245));
                if (keyValue != null)
                {
                    // Acts as a one-shot trigger. The stored value is rewritten before
                    // RunDatabaseSync runs, so the trigger is cleared even if the sync throws, and
                    // the sync does not repeat on the next read.
                    if (Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(496))
                    {
                        regKey.SetValue(EmbeddedStrings.ReadString(2245), EmbeddedData.ReadInt32(500));
                        RunDatabaseSync();
                    }
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2274));
                if (keyValue != null)
                {
                    // failureCount has no fallback and keeps its previous value when the entry is
                    // missing.
                    failureCount = Convert.ToInt32(keyValue);
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2341));
                if (keyValue != null)
                {
                    // archiveEnabled must be read before the next entry, because that entry can
                    // override it.
                    archiveEnabled = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(504);
                }
                else
                {
                    archiveEnabled = EmbeddedData.ReadInt32(508) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2358));
                if (keyValue != null)
                {
                    isHl7Stopped = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(512);
                    // When isHl7Stopped is true it forces archiveEnabled to an embedded constant.
                    // This replaces whatever the registry said, and the forced value then drives
                    // the branch below.
                    if (isHl7Stopped)
                    {
                        archiveEnabled = EmbeddedData.ReadInt32(516) != 0;
                    }
                }
                else
                {
                    isHl7Stopped = EmbeddedData.ReadInt32(520) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2373));
                // hasConfig, isFeatureTwoEnabled and ackRequired each accept either of two names,
                // with the first name taking priority.
                if (keyValue == null)
                {
                    keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2410));
                }
                if (keyValue != null)
                {
                    hasConfig = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(524);
                }
                else
                {
                    hasConfig = EmbeddedData.ReadInt32(528) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2439));
                if (keyValue == null)
                {
                    keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2482));
                }
                if (keyValue != null)
                {
                    isFeatureTwoEnabled = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(532);
                }
                else
                {
                    isFeatureTwoEnabled = EmbeddedData.ReadInt32(536) != 0;
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2513));
                if (keyValue == null)
                {
                    keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2558));
                }
                if (keyValue != null)
                {
                    ackRequired = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(540);
                }
                else
                {
                    ackRequired = EmbeddedData.ReadInt32(544) != 0;
                }
                // When archiveEnabled is set, these four fields are forced to embedded constants.
                // That discards the registry values already read for sendAcks, logToEvents and
                // debugMode. In that case the registry value for initialized is never read.
                if (archiveEnabled)
                {
                    initialized = EmbeddedData.ReadInt32(548) != 0;
                    sendAcks = EmbeddedData.ReadInt32(552) != 0;
                    logToEvents = EmbeddedData.ReadInt32(556) != 0;
                    debugMode = EmbeddedData.ReadInt32(560) != 0;
                }
                else
                {
                    keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2591));
                    if (keyValue != null)
                    {
                        initialized = Convert.ToInt32(keyValue) == EmbeddedData.ReadInt32(564);
                    }
                    else
                    {
                        initialized = EmbeddedData.ReadInt32(568) != 0;
                    }
                }
                keyValue = regKey.GetValue(EmbeddedStrings.ReadString(2624));
                // The fallback reuses the embedded string that seeds the default archiveFolders
                // entry.
                timestampFormat = keyValue != null ? Convert.ToString(keyValue) : EmbeddedStrings.ReadString(1079);
                // Reached only after every read above has succeeded. This is the only place
                // settingsRead gets its success value.
                settingsRead = EmbeddedData.ReadInt32(572) != 0;
                regKey.Close();
                // These two flags are read by a separate helper with its own key arguments, not
                // through regKey, which is already closed. maskPhi is passed by ref, and its value
                // after the call is copied into the global, so the copy must follow the call.
                InstanceHolder065.ReadRegistryFlag(EmbeddedStrings.ReadString(2655), EmbeddedStrings.ReadString(2664), EmbeddedStrings.ReadString(2749), ref maskPhi, EmbeddedData.ReadInt32(576) != 0);
                Globals.bHidePatientInfo = maskPhi;
                InstanceHolder065.ReadRegistryFlag(EmbeddedStrings.ReadString(2655), EmbeddedStrings.ReadString(2664), EmbeddedStrings.ReadString(2780), ref momentumTools.m_UseDicomUuids, EmbeddedData.ReadInt32(580) != 0);
            }
            catch (System.Exception ex)
            {
                // Only the exception message is logged. Fields assigned before the failure keep
                // their new values, and the later fields keep their earlier ones.
                logger.Error(EmbeddedStrings.ReadString(2807) + ex.Message);
            }
        }
    }
}
