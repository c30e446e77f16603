/*
 * Imports a batch of files into the sftpuploadlogs table through one database context, skipping
 * files that are missing or already logged. For each remaining file it extracts demographics,
 * resolves a patient number from up to three IDs and then the full name, and resolves a study
 * watch ID from a date-based match key or from the patient number. For watch IDs above 24500 it
 * loads study data to get a drive letter, or logs and presents an error if that fails. Records are
 * added per file and saved together at the end. Validation and other exceptions are caught and
 * logged, not rethrown.
 */
using System;
using System.Data.Entity.Validation;
using System.ServiceProcess;
using System.Linq;
using PelvoNo;
using PelvoNo.Model;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using PelvoNo.Logging;
using MomentumIPC;
using LogicNP.CryptoLicensing;
using System.Data;
using Holders;

namespace MomentumService
{
    public partial class MomentumService : ServiceBase
    {

        #region Callback Methods

        private void ImportFiles(string[] paths)
        {
            string strFunc = EmbeddedStrings.ReadInternedString(22628);
            string strDrive = string.Empty;
            string strStudyName = string.Empty;
            bool bStudyFlag = false;

            try
            {
                strStudyName = EmbeddedStrings.ReadInternedString(22701);

                // An empty connection string ends the call with nothing logged or recorded.
                string strConn = BuildConnectionString();

                if (string.IsNullOrEmpty(strConn))
                    return;

                // Records added in the loop are saved by the single SaveChanges at the end, so an
                // exception before it loses every record from this call.
                using (dicomimagesEntities context = new dicomimagesEntities(strConn))
                {
                    for (int i = 0; i < paths.Length; i++)
                    {
                        string strHL7File = paths[i];
                        // Reset for each file so the general catch reports only the current file's
                        // drive.
                        strDrive = string.Empty;
                        if (!File.Exists(strHL7File))
                            continue;
                        // The query runs against the database, so it matches records saved by
                        // earlier calls but not records added earlier in this loop.
                        if (context.sftpuploadlogs.Where(c => c.HL7File == strHL7File).FirstOrDefault() != null)
                            continue;


                        // A file whose demographics cannot be extracted gets no record, so a later
                        // call will try it again.
                        if (!FileExtractor.ExtractDemographics(strHL7File, out string strPID, out string strPID2, out string strPID3, out string strPatientLastName, out string strPatientFirstName, out string strDOB, out string strStudyDateTime))
                            continue;

                        string strFacilityUID = string.Empty;
                        int nStudyID = 0;
                        int nStudyWatchID = 0;
                        string strMessage = string.Empty;
                        string strFacility = string.Empty;
                        string strStudyWatchID = string.Empty;

						// The first ID that resolves to a patient number wins, and strFacility
						// takes that ID for the match-key lookup below.
						if (!string.IsNullOrEmpty(strPID))
						{
							strFacilityUID = momentumTools.m_DBUtils.GetPatNumForPatId(strPID, EmbeddedBlob.ReadInt32(7960) != 0);
                            if (!string.IsNullOrEmpty(strFacilityUID))
                            {
								strFacility = strPID;
							}
						}

						if (string.IsNullOrEmpty(strFacilityUID))
						{
							if (!string.IsNullOrEmpty(strPID2))
							{
								strFacilityUID = momentumTools.m_DBUtils.GetPatNumForPatId(strPID2, EmbeddedBlob.ReadInt32(7964) != 0);
								if (!string.IsNullOrEmpty(strFacilityUID))
								{
									strFacility = strPID2;
								}
							}

							if (string.IsNullOrEmpty(strFacilityUID))
							{
								if (!string.IsNullOrEmpty(strPID3))
								{
									strFacilityUID = momentumTools.m_DBUtils.GetPatNumForPatId(strPID3, EmbeddedBlob.ReadInt32(7968) != 0);
									if (!string.IsNullOrEmpty(strFacilityUID))
									{
										strFacility = strPID3;
									}
								}
							}
						}

						// Name fallback: strFacility is then derived back from the found patient
						// number.
						if (string.IsNullOrEmpty(strFacilityUID))
						{
							strFacilityUID = momentumTools.m_DBUtils.GetFacilityIDFromFullName(strPatientLastName, strPatientFirstName, EmbeddedBlob.ReadInt32(7972) != 0);
							if (!string.IsNullOrEmpty(strFacilityUID))
							{
								strFacility = momentumTools.m_DBUtils.GetPatIdForPatNum(strFacilityUID, EmbeddedBlob.ReadInt32(7976) != 0);
							}
						}

						if (!string.IsNullOrEmpty(strFacilityUID))
						{
							// nStudyID is recorded even if no study watch ID is found.
							nStudyID = strFacilityUID.StringToInt();

							// If strStudyDateTime is shorter than the start plus the length read
							// from the blob, no match key is built and the fallback below is used.
							int nKeyStart = EmbeddedBlob.ReadInt32(7980);
							int nKeyLength = EmbeddedBlob.ReadInt32(7984);
							// For example, with a start of 2 and a length of 6, a 12-character
							// value gives characters 2 through 7 as the key.
							string strMatchKey = (strStudyDateTime != null && strStudyDateTime.Length >= nKeyStart + nKeyLength) ? strStudyDateTime.Substring(nKeyStart, nKeyLength) : string.Empty;
							strStudyWatchID = string.IsNullOrEmpty(strMatchKey) ? string.Empty : momentumTools.m_DBUtils.GetStudyWatchIDFromMatchKey(strMatchKey, strFacility, EmbeddedBlob.ReadInt32(7988) != 0);
							if (!string.IsNullOrEmpty(strStudyWatchID))
							{
								nStudyWatchID = strStudyWatchID.StringToInt();
							}
							else
							{
								// Fallback lookup by patient number, used when there is no key or
								// the key matches nothing.
								strStudyWatchID = momentumTools.m_DBUtils.GetStudyWatchIDFromPID2(strFacilityUID, EmbeddedBlob.ReadInt32(7992) != 0);
								if (!string.IsNullOrEmpty(strStudyWatchID))
								{
									nStudyWatchID = strStudyWatchID.StringToInt();
								}
							}
						}

						// An unresolved watch ID stays 0, so this branch is skipped; a failed
						// study load here does not stop the file from being recorded.
						if (nStudyWatchID > 24500)
						{
							PatientStudyData study = new PatientStudyData();
							study = new PatientStudyData(false);
							// bStudyFlag is set by this call and only adds extra text to the error
							// message.
							if (momentumTools.FillPatientStudyData(ref study, strStudyWatchID, out bStudyFlag, EmbeddedBlob.ReadInt32(8004) != 0))
							{
								strDrive = study.DriveLetter();
							}
							else
							{
								strMessage = string.Concat(strFunc, EmbeddedStrings.ReadInternedString(21858), strStudyWatchID);
								if (bStudyFlag)
									strMessage = strMessage + EmbeddedStrings.ReadInternedString(7141);
								strMessage = strMessage + EmbeddedStrings.ReadInternedString(22734);
								WriteLog(LogLevel.Error, strMessage, strMessage, EmbeddedStrings.ReadInternedString(3733), MomentumServiceEventType.CheckForUploadHL7HttpsFiles, false, ErrorHolder.LastError);
								DialogPresenter.Present(this, EmbeddedBlob.ReadInt32(8020) != 0, EmbeddedBlob.ReadInt32(8024) != 0, EmbeddedBlob.ReadInt32(8028) != 0, LogHolder.Log);
							}
						}

						// strStudyName marks progress so the catch messages show which step was
						// reached.
						strStudyName = EmbeddedStrings.ReadInternedString(22769);

						// Every file that reaches here is recorded, even with both IDs 0, so it
						// will not be imported again.
						sftpuploadlog s = new sftpuploadlog();
						s.IntStuID = nStudyID;
						s.StudyWatchID = nStudyWatchID;
						s.HL7File = strHL7File;
						s.IsIIS = false;
						s.InsertDate = DateTime.Now;
						sftpuploadlog newRecord = context.sftpuploadlogs.Add(s);
					}
					strStudyName = EmbeddedStrings.ReadInternedString(22806);

					// Saves all queued records at once; a validation failure here is handled by
					// the first catch.
					context.SaveChanges();
				}
			}
			catch (DbEntityValidationException exVal)
			{
				// Logs one entry per failing entity with its type and state, then one per property
				// error.
				foreach (DbEntityValidationResult validationError in exVal.EntityValidationErrors)
				{
					string strErrVal = string.Concat(strFunc, strStudyName, EmbeddedStrings.ReadInternedString(270), string.Format(EmbeddedStrings.ReadInternedString(22835), validationError.Entry.Entity.GetType().Name, validationError.Entry.State.ToString()));
					WriteLog(LogLevel.Error, strErrVal, strErrVal, EmbeddedStrings.ReadInternedString(1599), MomentumServiceEventType.CheckForUploadHL7HttpsFiles, false, ErrorHolder.LastError);

					foreach (DbValidationError err in validationError.ValidationErrors)
					{
						strErrVal = string.Format(EmbeddedStrings.ReadInternedString(22944), err.PropertyName, err.ErrorMessage);

						WriteLog(LogLevel.Error, strErrVal, strErrVal, EmbeddedStrings.ReadInternedString(1599), MomentumServiceEventType.CheckForUploadHL7HttpsFiles, false, exVal);
					}
				}
			}
			catch (Exception exc)
			{
				// strErr includes the drive letter while the description leaves it out.
				string strErr = string.Concat(new string[] { strFunc, strDrive, strStudyName, EmbeddedStrings.ReadInternedString(524), exc.Message });
				string strErrorDescription = string.Concat(strFunc, strStudyName, EmbeddedStrings.ReadInternedString(524), exc.Message);
				WriteLog(LogLevel.Error, strErr, strErrorDescription, EmbeddedStrings.ReadInternedString(1599), MomentumServiceEventType.CheckForUploadHL7HttpsFiles, false, exc);
			}
		}

        #endregion
    }
}
