using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.NetworkInformation;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Accord.Video.FFMPEG;
using Accord.Video;
using System.Collections.Concurrent;
using System.Management;
using System.ServiceModel;
using PelvoNo.Database;
using DICOMSharp.Logging;
using PelvoNo.Structures;
using MomentumIPC;
using EnterpriseServiceWrapper;
using PelvoNo.Logging;
using LogLevel = PelvoNo.Logging.LogLevel;

namespace PelvoNo
{
    /// <summary>Class containing tools for manipulating client files: conversion, transfer, etc.</summary>
    public partial class MomentumTools
    {
        
        
        private struct DirectoryCopyTask
        {
            public string m_Hostname;
            public string m_Port;
            // CopyDirectory keeps the folder it reads in the first and the one it writes in the second.
            public string Source => m_Hostname;
            public string Target => m_Port;

            public DirectoryCopyTask(string Hostname, string Port)
            {
                m_Hostname = Hostname;
                m_Port = Port;
            }
        }


        /// <summary>Data from new client update file to determine if it can run this data.</summary>
        [DataContract] internal class MomentumNewVersionInfo
        {
            [DataMember] internal int MajorVer;
            [DataMember] internal int MinorVer;
            [DataMember] internal int BuildNum;
            [DataMember] internal int RequiredMajorVer;
            [DataMember] internal int RequiredMinorVer;
            [DataMember] internal int RequiredBuildNum;
            [DataMember] internal string NoteworthyReleaseNotes;
        }


        /// <summary>Does this study have any unconverted cine or Media?</summary>
        /// <param name="StuNum">The StuNum for the study.</param>
        /// <param name="NumUnconverted">The number of unconverted cine files found across the study.</param>
        /// <param name="bViewingArchive">Flag to indicate whether archive or database tables should be used for src data.</param>
        /// <returns>Just that. If it has at least one unconverted cine or Media.</returns>
        public bool StudyHasUnconvertedCine(string StuNum, out int NumUnconverted, bool bViewingArchive = false)
        {
            bool bHasUnconvertedCine = false;
            NumUnconverted = 0;

            string fileList = Utils.Utils.GetCoreFilePaths(m_DBUtils, StuNum, bViewingArchive);
            // Empty entries are dropped, so an empty file list gives no iterations, and the method
            // returns false with a count of zero.
            string[] studies = fileList.Split(new char[] {Constants.Constants.DELIM}, StringSplitOptions.RemoveEmptyEntries);

            for (int j = 0; j < studies.Length; j++)
            {
                string serNum = studies[j];
                string[] serDet;

                serDet = Utils.Utils.GetCoreSerDetails(m_DBUtils, serNum, bViewingArchive);

                // A series with no details is skipped rather than treated as unconverted.
                if (serDet != null)
                {
                    foreach (string imgDet in serDet)
                    {
                        string imgType
                            = MomentumStrings.GetDetailsTblCol(ScriptSqlVarchar.ftclntDetCol_ImgTy, imgDet);
                        string textOverlayFile
                            = MomentumStrings.GetDetailsTblCol(ScriptSqlVarchar.ftclntDetCol_OverlayFileName, imgDet);

                        // Only cine CT and MPEG images are counted. Every other image type in the
                        // series is passed over.
                        if (Constants.Constants.IMG_TYPE_CINE_CT != imgType
                            && Constants.Constants.IMG_TYPE_MPEG != imgType)
                        {
                            continue;
                        }

                        // A cine or MPEG counts as unconverted only when neither an MP4 nor a WMV
                        // path is found for its overlay file name. Either converted form is enough
                        // to skip it.
                        if (Utils.Utils.GetCineMp4FilePath(textOverlayFile).IsEmptyOrBlank()
                            && Utils.Utils.GetCineWmvFilePath(textOverlayFile).IsEmptyOrBlank())
                        {
                            bHasUnconvertedCine = true;
                            NumUnconverted += 1;
                        }
                    }
                }
            }

            return bHasUnconvertedCine;
        }

        /// <summary>Returns a PelvoNo.Logging.LogLevel for a MomentumIPC.IPCEventType.</summary>
        /// <param name="et">MomentumIPC.IPCEventType.</param>
        /// <returns>The appropriate logging level.</returns>
        public static LogLevel GetLogLevelForEventType(IPCEventType et)
        {
            // Only these two event types rise above Debug. Any other value, including types added
            // later, logs at Debug.
            if (et == IPCEventType.Info)
            {
                return LogLevel.Info;
            }
            else if (et == IPCEventType.ExceptionEvent)
            {
                return LogLevel.Error;
            }
            else
            {
                return LogLevel.Debug;
            }
        }

        // Determine the image path the given service will log to
        public static string GetImagePath(string svcName)
        {
            // The service name is appended with no separator added in between.
            string imgDir = Constants.Constants.REGKEY_RAD_SERVICES_LOG_DIR + svcName;

            GetRegStringValue("HKEY_LOCAL_MACHINE", imgDir,
                Constants.Constants.REGKEY_OFWLOGDIRIMGPATH, out string imgPath, "", true);

            if (imgPath.IsEmptyOrBlank())
            {
                return string.Empty;
            }

            imgPath = imgPath.Trim();

            // Check if a path has been specified
            if (imgPath.IsEmptyOrBlank())
            {
                return string.Empty;
            }

            // Check for multiple paths. Only need to use the first in the list for our purposes
            if (imgPath.IndexOf(Constants.Constants.PATH_SEPARATOR) != -1)
            {
                imgPath = imgPath.Substring(0, imgPath.IndexOf(Constants.Constants.PATH_SEPARATOR));
            }

            return imgPath;
        }

        /// <summary>Replaces environment variables (%ProgramFiles%, etc.) in the input path with the actual path.</summary>
        /// <param name="path">The path to replace the envvars in.</param>
        /// <returns>The path with expanded envvars.</returns>
        public static string ExpandEnvironmentVariables(string path)
        {
            // Names that are not set are left in the path unchanged.
            return Environment.ExpandEnvironmentVariables(path);
        }

        /// <summary>Create a DICOM instance UID from the system time (with some folding) and the mac address.</summary>
        /// <param name="forceOrgId">Do not use UUIDs for this instance uid, force using orgid.</param>
        /// <returns>The instance uid.</returns>
        public string CreateDicomInstanceUid(bool forceOrgId = false)
        {
            string instanceUid = "";
            
            // forceOrgId overrides the UUID setting. UUIDs are used only when both allow it.
            if (m_UseDicomUuids && !forceOrgId)
            {
                instanceUid = CreateNewDicomUuid().ToString();
            }
            else
            {
                string datetime = DICOMSharp.Util.FileUtil.GenerateUid(DateTime.Now);
                PhysicalAddress mac = Utils.HardwareIdTools.GetMacAddr();

                if (mac != null)
                {
                    ulong macAsInt = Utils.HardwareIdTools.MacAddrStrToUint(mac.ToString());
                    string macAsStr = macAsInt.ToString();

                    // DICOM UIDs may hold only digits and dots, so any '-' in the MAC text becomes
                    // a component separator.
                    if (macAsStr.IndexOf('-') >= 0)
                    {
                        macAsStr = macAsStr.Replace('-', '.');
                    }

                    instanceUid = Constants.Constants.STR_WORKSTATION_RADIOLOGY_UID_PREFIX + macAsStr + "." + datetime;
                }
                else
                {
                    // With no MAC address the prefix is joined directly to the time part, so the
                    // UID has one component fewer.
                    instanceUid = Constants.Constants.STR_WORKSTATION_RADIOLOGY_UID_PREFIX + datetime;
                }

                // The organisation id is always the last component on this path, whether or not a
                // MAC address was found.
                int organisationId = StudyCheck.ExtractOrganisationIdFromORgId(GlobalCacheValue.OrganisationIdString);
                instanceUid = instanceUid + "." + organisationId.ToString();

                // Only UIDs built on the organisation-id path are logged.
                System.Diagnostics.Trace.WriteLine(Constants.Constants.MTH_CREATE_DICOM_INSTANCE_UID + " '" + instanceUid + Constants.Constants.T_QUOTE);
            }
            
            return instanceUid;
        }
    }
}
