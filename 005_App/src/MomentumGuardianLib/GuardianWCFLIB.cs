/*
 * Declares a WCF service contract whose operations read, write and delete registry keys and
 * values, check, install, uninstall, start and stop Windows services, read or change service
 * properties on a named host, and touch, move, copy and write files. StreamToFileData carries a
 * file's content into WriteStreamToNewFile. The struct turns its stream into a byte array just
 * before serialization and back into a MemoryStream after deserialization, so the sender sets
 * DataStream before the call and the receiver reads DataStream only once deserialization is done.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using Microsoft.Win32;
using System.IO;
using System.Management;
using static MomentumGuardianLib.ShellCommand;

namespace MomentumGuardianLib
{
    [System.ServiceModel.ServiceContract]
    public interface IGuardianWCFService
    {
        [OperationContract]
        bool RegKeyExists(string strRegHive, string strRegKey);

        [OperationContract]
        bool RegValueExists(string strRegHive, string strRegKey, string strRegValName);

        [OperationContract]
        bool RegCreateSubKey(string strRegHive, string strRegKey);

        [OperationContract]
        void RegDeleteSubKey(string strRegHive, string strRegKey);

        [OperationContract]
        void RegDeleteValue(string strRegHive, string strRegKey, string strRegValName);

        /// <summary>
        /// Optional parameter defaults are bound at the C# call site, so they apply only to callers
        /// compiled against this interface.
        /// </summary>
        [OperationContract]
        string GetRegStringValue(string strRegHive, string strRegKey, string strRegValName, string strDefault = "", bool bDefaultIfEmpty = true);

        [OperationContract]
        string[] GetRegMultiStringValue(string strRegHive, string strRegKey, string strRegValName);

        [OperationContract]
        int GetRegIntValue(string strRegHive, string strRegKey, string strRegValName, int iDefaultVal = -1);

        [OperationContract]
        long GetRegLongValue(string strRegHive, string strRegKey, string strRegValName, long lDefaultVal = -1);

        [OperationContract]
        bool GetRegBoolValue(string strRegHive, string strRegKey, string strRegValName, bool bDefaultToTrue = false);

        [OperationContract]
        void SetRegStringValue(string strRegHive, string strRegKey, string strRegValName, string strInput);

        [OperationContract]
        void SetRegIntValue(string strRegHive, string strRegKey, string strRegValName, int iInput);

        [OperationContract]
        void SetRegLongValue(string strRegHive, string strRegKey, string strRegValName, long lInput);

        [OperationContract]
        void SetRegBoolValue(string strRegHive, string strRegKey, string strRegValName, bool bInput);

        [OperationContract]
        bool IsServiceInstalled(string serviceName);

        [OperationContract]
        bool IsServiceRunning(string serviceName);

        [OperationContract]
        string InstallOldDICOMService(string strServiceExe);

        [OperationContract]
        string UninstallService(string strServiceName);

        [OperationContract]
        string InstallDotNet40Service(string strServiceExe, bool bUninstall = false);
        
        [OperationContract]
        void StartService(string serviceName, int timeoutMilliseconds);

        [OperationContract]
        void StopService(string serviceName, int timeoutMilliseconds);

        [OperationContract]
        string GetServiceProperty(string hostname, string serviceName, string propName);

        [OperationContract]
        int ChangeServiceProperty(string hostname, string serviceName, string strMethodName, string propName, string propValue);

        [OperationContract]
        bool TouchFile(string strFile);

        [OperationContract]
        bool MoveFile(string sourceFile, string destFile);

        [OperationContract]
        bool CopyFile(string sourceFile, string destFile, bool bOverwrite = true);
        
        [OperationContract]
        bool WriteStreamToNewFile(StreamToFileData streamData);  

    }
    
    /// <summary>
    /// A Stream can't be serialized, so the stream's bytes travel in its place and arrive as a
    /// MemoryStream.
    /// </summary>
    [Serializable]
    public struct StreamToFileData
    {
        /// <summary>
        /// Left out of the formatter's field copy; ReadDataStream and MakeDataStream move its
        /// content through Data instead.
        /// </summary>
        [NonSerialized]
        public Stream DataStream;
        
        public String FileName;

        /// <summary>
        /// Private yet still serialized, because [Serializable] includes every field not marked
        /// NonSerialized; null means no stream was attached.
        /// </summary>
        private byte[] Data;

        /// <summary>
        /// Drops the references only; the stream is not closed or disposed here, so its owner must
        /// still do that.
        /// </summary>
        public void Clear()
        {
            DataStream = null;
            FileName = null;
            Data = null;
        }

        /// <summary>
        /// Runs just before the formatter writes the fields, so Data is a snapshot of the stream at
        /// that moment and later writes to the stream are not sent.
        /// </summary>
        [System.Runtime.Serialization.OnSerializing]
        private void ReadDataStream(System.Runtime.Serialization.StreamingContext context)
        {
            if (DataStream == null) { Data = null; return; }
            var buffer = new MemoryStream();
            // Rewinds so the whole stream is copied whatever its current position; the stream must
            // support seeking, and it is left positioned at its end after the copy.
            DataStream.Seek(0, SeekOrigin.Begin);
            DataStream.CopyTo(buffer);
            Data = buffer.ToArray();
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void MakeDataStream(System.Runtime.Serialization.StreamingContext context)
        {
            // A null Data gives a null stream, while an empty array gives an empty MemoryStream,
            // so a zero-length file arrives as an empty stream rather than null.
            DataStream = Data == null ? null : new MemoryStream(Data);
        }
    }
}
