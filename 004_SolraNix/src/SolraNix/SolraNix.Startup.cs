/*
 * Writes a series of startup log entries, creates a text file only when none exists, and assembles
 * a database connection string from the service's fields. LogStartupInfo reads shared fields such
 * as paths, folder lists, flags and counters. It sends each formatted message through the same
 * logging helper, with the level, event type and a boolean flag each read from embedded data.
 * CreateTextFile reports its outcome through its return value and an error text passed by
 * reference. GetDBConnString chooses a layout from connectionMode, a file attribute check and
 * whether the master database is requested.
 */
using System; using System.IO; using System.Diagnostics; using System.Collections.Generic; using System.ServiceProcess; using System.Reflection; using MySql.Data.MySqlClient; using PelvoNo; using PelvoNo.Logging; using MomentumIPC;
namespace SolraNix {
  public partial class SolraNix : ServiceBase {
    /// <summary>
    /// The basePath and ackPath messages are logged on every call; everything after them runs only
    /// when bStartedWithConfigValues is true. Every log call passes strMessage twice and the same
    /// source string, with its level, event type and flag taken from distinct embedded-data
    /// offsets.
    /// </summary>
    public void LogStartupInfo(bool bStartedWithConfigValues) {
      string strMessage = Helpers.InstanceHolder114.Invoke(Helpers.EmbeddedStrings.ReadString(1152), basePath);
      Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(584), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(588), Helpers.EmbeddedData.ReadInt32(592) != 0, Helpers.EventCategory.Value);
      strMessage = Helpers.InstanceHolder114.Invoke(Helpers.EmbeddedStrings.ReadString(1181), ackPath);
      Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(596), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(600), Helpers.EmbeddedData.ReadInt32(604) != 0, Helpers.EventCategory.Value);
      if (bStartedWithConfigValues) {
        strMessage = Helpers.InstanceHolder114.Invoke(Helpers.EmbeddedStrings.ReadString(2889), configValues);
        Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(608), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(612), Helpers.EmbeddedData.ReadInt32(616) != 0, Helpers.EventCategory.Value);
        // One entry is logged per inbound folder, so an empty collection logs nothing here.
        foreach (string s in inboundFolders) {
          strMessage = Helpers.InstanceHolder114.Invoke(Helpers.EmbeddedStrings.ReadString(2936), s);
          Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(624), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(628), Helpers.EmbeddedData.ReadInt32(632) != 0, Helpers.EventCategory.Value);
        }
        // Each deferred setting name gets its own entry in the same way; an empty collection adds
        // none.
        foreach (string t in deferredSettingNames) {
          strMessage = Helpers.InstanceHolder114.Invoke(Helpers.EmbeddedStrings.ReadString(2973), t);
          Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(644), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(648), Helpers.EmbeddedData.ReadInt32(652) != 0, Helpers.EventCategory.Value);
        }
        // With logFileIndex at zero or below, this whole block is skipped, including the
        // extra-settings entries and the isRunning entry.
        if (!Helpers.StringChecker.Invoke(lastError) && logFileIndex > 0) {
          // wiggle becomes a prefix built from lastError, a fixed separator and logFileIndex as
          // text, and it is reused in every extra-settings message below.
          string wiggle = Helpers.InstanceHolder116.Invoke(lastError, Helpers.EmbeddedStrings.ReadString(3014), Helpers.IntToString.Invoke(ref logFileIndex));
          // A negative ackPort leaves the prefix unchanged, while zero or any positive port is
          // appended to it.
          if (ackPort >= 0) {
            wiggle = Helpers.InstanceHolder116.Invoke(wiggle, Helpers.EmbeddedStrings.ReadString(3017), Helpers.IntToString.Invoke(ref ackPort));
          }
          foreach (KeyValuePair<string, string> kvp in extraSettings) {
            // The copy is needed because a foreach iteration variable is read-only in C# and
            // cannot be passed by ref to the two reader helpers.
            KeyValuePair<string, string> entry = kvp;
            // The message is joined from six filled slots: fixed text, the wiggle prefix, fixed
            // text, a value read from the entry, fixed text, and a second value read from the
            // entry.
            string[] vStr = Helpers.StringArrayFactory.CreateStringArray(15);
            vStr[0] = Helpers.EmbeddedStrings.ReadString(3020);
            vStr[1] = wiggle;
            vStr[2] = Helpers.EmbeddedStrings.ReadString(3043);
            vStr[3] = Helpers.InstanceHolder029.Invoke(ref entry);
            vStr[4] = Helpers.EmbeddedStrings.ReadString(3062);
            vStr[5] = Helpers.PairValueReader.Invoke(ref entry);
            strMessage = Helpers.InstanceHolder066.Invoke(vStr);
            Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(696), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(700), Helpers.EmbeddedData.ReadInt32(704) != 0, Helpers.EventCategory.Value);
          }
          // This entry is added only after the extra-settings entries, and only while isRunning is
          // set.
          if (isRunning) {
            strMessage = Helpers.EmbeddedStrings.ReadString(3085);
            Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(708), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(712), Helpers.EmbeddedData.ReadInt32(716) != 0, Helpers.EventCategory.Value);
          }
        }
        // There are three outcomes. With archiveEnabled true and isHl7Stopped false, one message
        // is logged. Whenever isHl7Stopped is true, the else branch runs, even if archiveEnabled
        // is also true. When neither holds, nothing is logged.
        if (archiveEnabled && !isHl7Stopped) {
          strMessage = Helpers.EmbeddedStrings.ReadString(3239);
          Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(720), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(724), Helpers.EmbeddedData.ReadInt32(728) != 0, Helpers.EventCategory.Value);
        } else if (isHl7Stopped) {
          strMessage = Helpers.EmbeddedStrings.ReadString(3443);
          Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(732), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(736), Helpers.EmbeddedData.ReadInt32(740) != 0, Helpers.EventCategory.Value);
          // Each of the following three flags adds its own entry independently, so zero to three
          // extra entries can follow the stopped message.
          if (hasConfig) {
            strMessage = Helpers.EmbeddedStrings.ReadString(3593);
            Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(744), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(748), Helpers.EmbeddedData.ReadInt32(752) != 0, Helpers.EventCategory.Value);
          }
          if (isFeatureTwoEnabled) {
            strMessage = Helpers.EmbeddedStrings.ReadString(3755);
            Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(756), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(760), Helpers.EmbeddedData.ReadInt32(764) != 0, Helpers.EventCategory.Value);
          }
          if (ackRequired) {
            strMessage = Helpers.EmbeddedStrings.ReadString(3921);
            Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(768), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(772), Helpers.EmbeddedData.ReadInt32(776) != 0, Helpers.EventCategory.Value);
          }
        }
        // failureCount appears only when it is positive, placed between two fixed strings; zero or
        // negative counts are not logged.
        if (failureCount > 0) {
          strMessage = Helpers.InstanceHolder116.Invoke(Helpers.EmbeddedStrings.ReadString(4083), Helpers.IntToString.Invoke(ref failureCount), Helpers.EmbeddedStrings.ReadString(4255));
          Helpers.InstanceHolder062.Invoke(this, (PelvoNo.Logging.LogLevel)Helpers.EmbeddedData.ReadInt32(784), strMessage, strMessage, Helpers.EmbeddedStrings.ReadString(2864), (MomentumIPC.HL7ServiceEventType)Helpers.EmbeddedData.ReadInt32(788), Helpers.EmbeddedData.ReadInt32(792) != 0, Helpers.EventCategory.Value);
        }
      }
    }
    /// <summary>
    /// The method returns true only when the file did not exist and creating and writing it raised
    /// no exception. An existing file yields false and leaves strFileException untouched. An
    /// exception yields false and puts the text produced from that exception into strFileException.
    /// </summary>
    public bool CreateTextFile(string strContents, string strFullPath, ref string strFileException) {
      StreamWriter objSW = null;
      bool bStatus = true;
      try {
        // The existence check means an existing file is never overwritten by this method.
        if (!System.IO.File.Exists(strFullPath)) {
          objSW = System.IO.File.CreateText(strFullPath);
          objSW.WriteLine(strContents);
        } else {
          bStatus = false;
        }
      } catch (Exception exc) {
        bStatus = false;
        strFileException = Helpers.InstanceHolder107.Call(exc);
      }
      // This runs after the try/catch whether or not the write failed. If CreateText itself threw,
      // objSW is still null and the helper is not called.
      if (objSW != null) {
        Helpers.InstanceHolder010.Call(objSW);
      }
      return bStatus;
    }
    /// <summary>
    /// bMaster selects a fixed database string in place of dbName, except in the non-zero-mode
    /// master branch, where no database name slot is filled at all.
    /// </summary>
    public string GetDBConnString(bool bMaster) {
      string strDBConnStr;
      // A connectionMode of zero builds the string from a format template. Any other value joins
      // an array of pieces instead.
      if (connectionMode == 0) {
        // The attribute read from configPath is compared with an embedded number. A match selects
        // one template suffix, and any other result selects a second suffix. Both branches share
        // the same prefix string and fill the same four arguments.
        if (Helpers.FileAttributeReader.Call(Helpers.InstanceHolder037.Call(configPath), Helpers.EmbeddedStrings.ReadString(4282)) == Helpers.EmbeddedData.ReadInt32(808)) {
          string strFormat = Helpers.InstanceHolder114.Invoke(Helpers.EmbeddedStrings.ReadString(4297), Helpers.EmbeddedStrings.ReadString(4322));
          object[] argsLocal = Helpers.ObjectArrayFactory.CreateObjectArray(Helpers.EmbeddedData.ReadInt32(812));
          // Argument positions come from embedded data, so the template's placeholders must match
          // those indices for each value to land in the right place.
          argsLocal[Helpers.EmbeddedData.ReadInt32(816)] = archivePath;
          argsLocal[Helpers.EmbeddedData.ReadInt32(820)] = databaseName;
          // For a master request, the fixed string fills the slot that would otherwise hold
          // dbName.
          argsLocal[Helpers.EmbeddedData.ReadInt32(824)] = bMaster ? Helpers.EmbeddedStrings.ReadString(4506) : dbName;
          argsLocal[Helpers.EmbeddedData.ReadInt32(828)] = configPath;
          strDBConnStr = Helpers.FormattedStringBuilder.Invoke(strFormat, argsLocal);
        } else {
          string strFormat = Helpers.InstanceHolder114.Invoke(Helpers.EmbeddedStrings.ReadString(4297), Helpers.EmbeddedStrings.ReadString(4519));
          object[] argsLocal = Helpers.ObjectArrayFactory.CreateObjectArray(Helpers.EmbeddedData.ReadInt32(832));
          argsLocal[Helpers.EmbeddedData.ReadInt32(836)] = archivePath;
          argsLocal[Helpers.EmbeddedData.ReadInt32(840)] = databaseName;
          argsLocal[Helpers.EmbeddedData.ReadInt32(844)] = bMaster ? Helpers.EmbeddedStrings.ReadString(4506) : dbName;
          argsLocal[Helpers.EmbeddedData.ReadInt32(848)] = configPath;
          strDBConnStr = Helpers.FormattedStringBuilder.Invoke(strFormat, argsLocal);
        }
      } else if (bMaster) {
        // Slot positions and array size come from embedded data, so assignment order need not
        // match the order of pieces in the joined result.
        string[] vStr = Helpers.StringArrayFactory.CreateStringArray(Helpers.EmbeddedData.ReadInt32(852));
        vStr[Helpers.EmbeddedData.ReadInt32(856)] = Helpers.EmbeddedStrings.ReadString(4653);
        vStr[Helpers.EmbeddedData.ReadInt32(860)] = dbServer;
        vStr[Helpers.EmbeddedData.ReadInt32(864)] = Helpers.EmbeddedStrings.ReadString(4668);
        vStr[Helpers.EmbeddedData.ReadInt32(868)] = connectionState;
        vStr[Helpers.EmbeddedData.ReadInt32(872)] = Helpers.EmbeddedStrings.ReadString(4681);
        vStr[Helpers.EmbeddedData.ReadInt32(876)] = archivePath;
        vStr[Helpers.EmbeddedData.ReadInt32(880)] = Helpers.EmbeddedStrings.ReadString(4692);
        vStr[Helpers.EmbeddedData.ReadInt32(884)] = databaseName;
        vStr[Helpers.EmbeddedData.ReadInt32(888)] = Helpers.EmbeddedStrings.ReadString(4713);
        strDBConnStr = Helpers.InstanceHolder066.Invoke(vStr);
      } else {
        string[] vStr = Helpers.StringArrayFactory.CreateStringArray(Helpers.EmbeddedData.ReadInt32(892));
        vStr[Helpers.EmbeddedData.ReadInt32(896)] = Helpers.EmbeddedStrings.ReadString(4653);
        vStr[Helpers.EmbeddedData.ReadInt32(900)] = dbServer;
        vStr[Helpers.EmbeddedData.ReadInt32(904)] = Helpers.EmbeddedStrings.ReadString(4668);
        vStr[Helpers.EmbeddedData.ReadInt32(908)] = connectionState;
        vStr[Helpers.EmbeddedData.ReadInt32(912)] = Helpers.EmbeddedStrings.ReadString(4716);
        vStr[Helpers.EmbeddedData.ReadInt32(916)] = dbName;
        vStr[Helpers.EmbeddedData.ReadInt32(920)] = Helpers.EmbeddedStrings.ReadString(4681);
        vStr[Helpers.EmbeddedData.ReadInt32(924)] = archivePath;
        vStr[Helpers.EmbeddedData.ReadInt32(928)] = Helpers.EmbeddedStrings.ReadString(4692);
        vStr[Helpers.EmbeddedData.ReadInt32(932)] = databaseName;
        vStr[Helpers.EmbeddedData.ReadInt32(936)] = Helpers.EmbeddedStrings.ReadString(4713);
        strDBConnStr = Helpers.InstanceHolder066.Invoke(vStr);
      }
      // The assembled string is returned as built, and this method does not check it further.
      return strDBConnStr;
    }
  }
}
