/*
 * Brings stored study and patient rows in line with an incoming PatientStudyData record through an
 * Entity Framework context. MatchStudyRecord opens the context, finds the study by IntStuID and
 * passes it to ValidateStudy, which copies changed values onto the tracked entity; changes are
 * saved before the patient, found by IntPatID, goes through ValidateAndCopyPatient and is saved
 * the same way. The patient step runs only after the study step succeeds. Failures come back as a
 * false result and are written to the log instead of being thrown, and currentStep records how far
 * processing got so error logs can show it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Security.Permissions;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using MomentumIPC;

using PelvoNo;
using PelvoNo.Model;
using PelvoNo.Logging;
using System.Data.Entity;
using System.Collections;
using System.Data;

namespace MomentumService
{
    //
    // Class defines all the various functions that the service supports, as well as the
    //	iterations of the various objects used throughout the service itself.
    //
    public partial class MomentumService : ServiceBase
    {
        /// <summary>
        /// Copies fields from the incoming data onto the stored study, but only where the incoming
        /// value is non-empty and differs from the stored one, so an empty or null incoming value
        /// never clears stored data. For example, stored Modality "CT" with incoming "" stays "CT"
        /// and leaves the flag false, while incoming "MR" replaces it and sets the flag. The out
        /// flag is set when any of the seven fields is copied, not only Modality.
        /// </summary>
        private bool ValidateStudy(PatientStudyData output, ref study existingStudyRecord, out bool existingStudyNeedsModalityUpdated)
        {
            bool success = true;
            // An out parameter must be assigned on every path, so it starts as false before
            // anything can throw.
            existingStudyNeedsModalityUpdated = false;
            string logBeginning = Resources.Strings_misc.MethodEntry_logMessageBeginning;
            try
            {
                // String inequality here is ordinal and case-sensitive, so "ct" against "CT"
                // counts as a change and is copied.
                if (existingStudyRecord.Modality != output.Modality)
                {
                    if (!string.IsNullOrEmpty(output.Modality))
                    {
                        existingStudyNeedsModalityUpdated = true;
                        existingStudyRecord.Modality = output.Modality;
                    }
                }
                if (existingStudyRecord.RefPhysician != output.ReferringPhysician)
                {
                    if (!string.IsNullOrEmpty(output.ReferringPhysician))
                    {
                        existingStudyNeedsModalityUpdated = true;
                        existingStudyRecord.RefPhysician = output.ReferringPhysician;
                    }
                }
                if (existingStudyRecord.PerfPhysician != output.PerformingPhysician)
                {
                    if (!string.IsNullOrEmpty(output.PerformingPhysician))
                    {
                        existingStudyNeedsModalityUpdated = true;
                        existingStudyRecord.PerfPhysician = output.PerformingPhysician;
                    }
                }
                if (existingStudyRecord.StuDesc != output.StudyDesc)
                {
                    if (!string.IsNullOrEmpty(output.StudyDesc))
                    {
                        existingStudyNeedsModalityUpdated = true;
                        existingStudyRecord.StuDesc = output.StudyDesc;
                    }
                }
                // The same non-empty and changed rule applies to each remaining field, and every
                // one of them sets the same shared flag.
                if (existingStudyRecord.StuID != output.StudyID)
                {
                    if (!string.IsNullOrEmpty(output.StudyID))
                    {
                        existingStudyNeedsModalityUpdated = true;
                        existingStudyRecord.StuID = output.StudyID;
                    }
                }
                if (existingStudyRecord.DeptName != output.DepartmentName)
                {
                    if (!string.IsNullOrEmpty(output.DepartmentName))
                    {
                        existingStudyNeedsModalityUpdated = true;
                        existingStudyRecord.DeptName = output.DepartmentName;
                    }
                }
                if (existingStudyRecord.AccessionNum != output.AccessionNumber)
                {
                    if (!string.IsNullOrEmpty(output.AccessionNumber))
                    {
                        existingStudyNeedsModalityUpdated = true;
                        existingStudyRecord.AccessionNum = output.AccessionNumber;
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Fields copied before the exception stay changed on the entity and the flag may
                // already be true, but the caller saves only when success is also true.
                success = false;
                string exceptionMessage = util.ObjectToString(exc);
                if (exc.InnerException != null)
                {
                    // The inner exception text is appended after a blank line, so both messages
                    // end up in one log entry.
                    exceptionMessage = util.appendToString(exceptionMessage, Environment.NewLine + Environment.NewLine, util.ObjectToString(exc.InnerException));
                }
                string logMessageBody1Line = util.concatenateWith4_allTrimmed(logBeginning, output.ToString(), Resources.Strings_misc.MethodEntry_StudyUpdateGeneralError, exceptionMessage);
                WriteLog(LogLevel.Warning, logMessageBody1Line, logMessageBody1Line, Resources.Strings_misc.Log_METHODSTRING, MomentumServiceEventType.DatabaseInfo, true, exc);
            }
            return success;
        }


        /// <summary>
        /// Find the study and patient records in the database and update them if they need it
        /// </summary>
        private bool MatchStudyRecord(PatientStudyData output, out bool updatePatient, out bool updateStudy)
        {
            bool success = true;
            updatePatient = false;
            updateStudy = false;
            string logBeginning = Resources.Strings_misc.MethodEntry_logMessageBeginning;
            // Updated before each stage so that either catch block can report where the failure
            // happened.
            string currentStep = string.Empty;
            try
            {
                currentStep = Resources.Strings_misc.MethodEntry_processingFunction;

                string connectionString = BuildConnectionString();
                // An empty connection string makes the method fail at once, and nothing is logged
                // here.
                if (string.IsNullOrEmpty(connectionString))
                {
                    return false;
                }
                // The context is disposed in the finally block below, whether the lookups succeed
                // or throw.
                dicomimagesEntities context = new dicomimagesEntities(connectionString);
                try
                {
                    currentStep = Resources.Strings_misc.MethodEntry_SpecificFindRecordByID_uiCheck;

                    DbSet<study> query_studies = context.studies;
                    // FirstOrDefault gives null when no study has this IntStuID; if several match,
                    // only the first returned is used.
                    study record_study = query_studies.Where(record => record.IntStuID == output.IntStuID).FirstOrDefault();
                    if (record_study != null)
                    {
                        success = ValidateStudy(output, ref record_study, out updateStudy);
                        // The non-short-circuit & evaluates both operands, which gives the same
                        // result as && here. SaveChanges runs only when validation succeeded and
                        // at least one field was copied.
                        if (success & updateStudy)
                        {
                            currentStep = Resources.Strings_misc.MethodEntry_attemptingToSaveChanges;

                            context.SaveChanges();
                        }
                    }
                    else
                    {
                        // A missing study counts as failure and is logged at Info level, and the
                        // patient stage is then skipped.
                        success = false;
                        string logMessageBody1Line = util.concatenateWith4_allTrimmed(logBeginning, output.ToString(), Resources.Strings_misc.MethodEntry_StudyIDEntryNotFound, output.IntStuID.ToString());
                        WriteLog(LogLevel.Info, logMessageBody1Line, logMessageBody1Line, Resources.Strings_misc.Log_METHODSTRING, MomentumServiceEventType.DatabaseInfo, true, null);
                    }
                    // By this point the study changes have already been saved, so a later failure
                    // on the patient does not undo them.
                    if (success) // we want to proceed with processing the patient record
                    {
                        currentStep = Resources.Strings_misc.MethodEntry_processingFunction;

                        DbSet<patient> query_patients = context.patients;
                        // The patient is looked up by IntPatID from the incoming data, not through
                        // the study record that was just found.
                        patient record_patient = query_patients.Where(record => record.IntPatID == output.IntPatID).FirstOrDefault();
                        if (record_patient != null)
                        {
                            success = ValidateAndCopyPatient(output, ref record_patient, out updatePatient);
                            // Only a successful validation that reports a changed patient leads to
                            // a second SaveChanges on the same context.
                            if (success & updatePatient)
                            {
                                currentStep = Resources.Strings_misc.MethodEntry_attemptingToSaveChanges;

                                context.SaveChanges();
                            }
                        }
                        else
                        {
                            // A missing patient is logged at Warning level, one level higher than
                            // a missing study.
                            success = false;
                            string logMessageBody1Line = util.concatenateWith4_allTrimmed(logBeginning, output.ToString(), Resources.Strings_misc.MethodEntry_PatientIDEntryNotFound, output.IntPatID.ToString());
                            WriteLog(LogLevel.Warning, logMessageBody1Line, logMessageBody1Line, Resources.Strings_misc.Log_METHODSTRING, MomentumServiceEventType.DatabaseInfo, true, null);
                        }
                    }

                }
                finally
                {
                    // Runs before control reaches either catch block, so the context is already
                    // disposed when an exception is logged.
                    if (context != null)
                    {
                        context.Dispose();
                    }
                }

            } // IF A TRY Statement fails
            catch (System.Data.Entity.Validation.DbEntityValidationException dbExc)
            {
                // SaveChanges raises this when entity validation fails. One Error entry is logged
                // for each failing entity, giving its type name and tracking state, followed by
                // one entry for each field error under it.
                success = false;
                using (IEnumerator<System.Data.Entity.Validation.DbEntityValidationResult> propertyIndex = dbExc.EntityValidationErrors.GetEnumerator())
                {
                    while (propertyIndex.MoveNext())
                    {
                        System.Data.Entity.Validation.DbEntityValidationResult currentPropertyIndex = propertyIndex.Current;
                        string logMessageBody1Line = util.concatenateWith4_allTrimmed(logBeginning, currentStep, Environment.NewLine + Environment.NewLine, string.Format(Resources.Strings_misc.Entity_entityValidationFailTable, currentPropertyIndex.Entry.Entity.GetType().Name, currentPropertyIndex.Entry.State.ToString()));
                        WriteLog(LogLevel.Error, logMessageBody1Line, logMessageBody1Line, Resources.Strings_misc.Log_METHODSTRING, MomentumServiceEventType.DatabaseError, true, null);
                        using (IEnumerator<System.Data.Entity.Validation.DbValidationError> fieldValidationIndex = currentPropertyIndex.ValidationErrors.GetEnumerator())
                        {
                            while (fieldValidationIndex.MoveNext())
                            {
                                System.Data.Entity.Validation.DbValidationError fieldError = fieldValidationIndex.Current;
                                logMessageBody1Line = string.Format(Resources.Strings_misc.Entity_entityValidationFailField, fieldError.PropertyName, fieldError.ErrorMessage);
                                // Only the field-level entries pass the exception object to
                                // WriteLog; the entity-level line above passes null.
                                WriteLog(LogLevel.Error, logMessageBody1Line, logMessageBody1Line, Resources.Strings_misc.Log_METHODSTRING, MomentumServiceEventType.DatabaseError, true, dbExc);
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Any other failure, including one thrown from the lookups or from SaveChanges,
                // ends here and the method returns false.
                success = false;
                string exceptionMessage = util.ObjectToString(exc);
                if (exc.InnerException != null)
                {
                    exceptionMessage = util.appendToString(exceptionMessage, Environment.NewLine + Environment.NewLine, util.ObjectToString(exc.InnerException));
                }
                // Unlike the entity-level line in the validation branch, this message includes the
                // incoming record text as well as the current step.
                string[] logMessageBody1Line_Components = { logBeginning, output.ToString(), currentStep, Resources.Strings_misc.MethodEntry_StudyUpdateGeneralError, exceptionMessage };
                string logMessageBody1Line = util.concatenateWith9_allTrimmed(logMessageBody1Line_Components);
                WriteLog(LogLevel.Warning, logMessageBody1Line, logMessageBody1Line, Resources.Strings_misc.Log_METHODSTRING, MomentumServiceEventType.DatabaseInfo, true, exc);
            }
            // True only if the connection string was built, the study was found and validated, the
            // patient was found and validated, and every needed save succeeded.
            return success;
        }
    }
}
