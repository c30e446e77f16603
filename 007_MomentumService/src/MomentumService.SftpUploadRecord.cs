/*
 * Records one SFTP upload by inserting a row into the sftpuploadlogs set of an Entity Framework
 * context and saving it. The step label changes before each phase, so a logged error names both
 * the method and the phase that failed. Validation failures are logged once per failing entity and
 * once per property error. Any other exception sets the result and is logged with its message.
 */
using System;
using System.Data.Entity.Validation;
using System.ServiceProcess;
using MomentumIPC;
using PelvoNo.Logging;
using PelvoNo.Model;

namespace MomentumService
{
    /// <summary>
    /// Momentum windows service
    /// </summary>
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// The result comes from stored flags: one is read at the start, one is returned for an
        /// empty connection string, and one is set in the general catch.
        /// </summary>
        private bool RecordSftpUpload(int serviceId, int sessionId, string fileName)
        {
            bool result = Holders.EmbeddedBlob.ReadInt32(8100) != 0;
            string methodName = Holders.EmbeddedStrings.ReadInternedString(22999);
            string step = string.Empty;
            try
            {
                step = Holders.EmbeddedStrings.ReadInternedString(22701);
                string connectionString = BuildConnectionString();
                // With a null or empty connection string the method returns at once, opening no
                // context and writing no log.
                if (String.IsNullOrEmpty(connectionString))
                {
                    return Holders.EmbeddedBlob.ReadInt32(8104) != 0;
                }
                // The using block disposes the context after saving, or when an exception leaves
                // the block.
                using (var context = new dicomimagesEntities(connectionString))
                {
                    step = Holders.EmbeddedStrings.ReadInternedString(22769);
                    var row = new sftpuploadlog();
                    // The callers pass the patient's and the study's ids, which the upload reads.
                    row.IntPatID = serviceId;
                    row.IntStuID = sessionId;
                    row.HL7File = fileName;
                    row.Uploaded = Holders.EmbeddedBlob.ReadInt32(8108) != 0;
                    // The insert time is recorded in UTC.
                    row.InsertDate = DateTime.UtcNow;
                    sftpuploadlog sftpuploadlog = row;
                    // Adding only tracks the row. Nothing reaches the database until SaveChanges
                    // below.
                    context.sftpuploadlogs.Add(sftpuploadlog);
                    step = Holders.EmbeddedStrings.ReadInternedString(22806);
                    // Entity validation runs here, so a validation failure reaches the first catch
                    // rather than the general one.
                    context.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEntityValidationException)
            {
                foreach (var validationResult in dbEntityValidationException.EntityValidationErrors)
                {
                    var message = string.Concat(methodName, step, Holders.EmbeddedStrings.ReadInternedString(270), string.Format(Holders.EmbeddedStrings.ReadInternedString(22835), validationResult.Entry.Entity.GetType().Name, validationResult.Entry.State.ToString()));
                    // Entity-level entries carry Holders.ErrorHolder.LastError, while the
                    // property-level entries below carry the validation exception itself.
                    WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(8112), message, message, Holders.EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(8116), Holders.EmbeddedBlob.ReadInt32(8120) != 0, Holders.ErrorHolder.LastError);
                    foreach (var error in validationResult.ValidationErrors)
                    {
                        message = string.Format(Holders.EmbeddedStrings.ReadInternedString(22944), error.PropertyName, error.ErrorMessage);
                        WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(8124), message, message, Holders.EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(8128), Holders.EmbeddedBlob.ReadInt32(8132) != 0, dbEntityValidationException);
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches anything else, including failures while building the connection string
                // or saving.
                result = Holders.EmbeddedBlob.ReadInt32(8136) != 0;
                var message = string.Concat(methodName, step, Holders.EmbeddedStrings.ReadInternedString(524), exception.Message);
                WriteLog((LogLevel)Holders.EmbeddedBlob.ReadInt32(8140), message, message, Holders.EmbeddedStrings.ReadInternedString(1599), (MomentumServiceEventType)Holders.EmbeddedBlob.ReadInt32(8144), Holders.EmbeddedBlob.ReadInt32(8148) != 0, exception);
            }
            return result;
        }
    }
}
