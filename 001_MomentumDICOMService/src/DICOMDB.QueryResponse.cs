/*
 * Answers a query/retrieve request by building one SELECT statement from the request's tag lists
 * and search terms. It runs that statement under the dbHelper lock and adds one response row per
 * result row to the QRResponseData that request.GenerateResponse created. The requestType only
 * chooses the event types and title used in log entries. The query model picks one of two paths.
 * One path uses secondaryTagHandlers and nests the sequence tags as a single item under
 * ScheduledProcedureStepSequence. The other uses primaryTagHandlers, drops columns by query level,
 * and returns either parsed files or string rows. Any exception is logged together with the query
 * text, and the response is returned with the rows already added.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using CodeHelpers;
using DICOMSharp.Data;
using DICOMSharp.Data.Elements;
using DICOMSharp.Data.Tags;
using DICOMSharp.Network.QueryRetrieve;
using MomentumIPC;
using PelvoNo.Logging;

namespace MomentumDICOMService
{
	public partial class DICOMDB
	{
		/// <summary>
		/// When files is true, the primaryTagHandlers path returns parsed DICOMData for each stored
		/// path instead of column rows. The other path ignores files.
		/// </summary>
		public QRResponseData GetQRResponse(QRRequestData request, bool files, DICOMEventType requestType)
		{
			QRResponseData qrresponseData = request.GenerateResponse();
			string query = string.Empty;
			string message;
			// These defaults are always replaced, because every arm of the requestType chain
			// below, including the final else, assigns all three values.
			DICOMEventType eventType = (DICOMEventType)ResourceData.ReadInt32(3492);
			DICOMEventType processEventType = (DICOMEventType)ResourceData.ReadInt32(3496);
			string entryTitle = StringResources.ReadString(5791);
			// requestType is compared in turn with codes read from ResourceData. The first match
			// wins, and an unmatched type falls through to the else arm.
			if ((int)requestType == ResourceData.ReadInt32(3500))
			{
				eventType = (DICOMEventType)ResourceData.ReadInt32(3504);
				processEventType = (DICOMEventType)ResourceData.ReadInt32(3508);
				entryTitle = StringResources.ReadString(14775);
			}
			else if ((int)requestType == ResourceData.ReadInt32(3512))
			{
				eventType = (DICOMEventType)ResourceData.ReadInt32(3516);
				processEventType = (DICOMEventType)ResourceData.ReadInt32(3520);
				entryTitle = StringResources.ReadString(14842);
			}
			else if ((int)requestType == ResourceData.ReadInt32(3524))
			{
				eventType = (DICOMEventType)ResourceData.ReadInt32(3528);
				processEventType = (DICOMEventType)ResourceData.ReadInt32(3532);
				entryTitle = StringResources.ReadString(14901);
			}
			else if ((int)requestType == ResourceData.ReadInt32(3536))
			{
				eventType = (DICOMEventType)ResourceData.ReadInt32(3540);
				processEventType = (DICOMEventType)ResourceData.ReadInt32(3544);
				entryTitle = StringResources.ReadString(14958);
			}
			else
			{
				eventType = (DICOMEventType)ResourceData.ReadInt32(3548);
				processEventType = (DICOMEventType)ResourceData.ReadInt32(3552);
				entryTitle = StringResources.ReadString(14842);
			}
			try
			{
				if ((int)request.QueryModel == ResourceData.ReadInt32(3556))
				{
					query = StringResources.ReadString(15017);
					// The fifteen main tags are always selected, whether or not the request asked
					// for them.
					List<string> selectColumns = new List<string>();
					List<uint> mainTags = new List<uint>();
					mainTags.Add(DICOMTags.RequestedProcedureID);
					mainTags.Add(DICOMTags.RequestedProcedureDescription);
					mainTags.Add(DICOMTags.StudyInstanceUID);
					mainTags.Add(DICOMTags.RequestedProcedurePriority);
					mainTags.Add(DICOMTags.ReasonForTheRequestedProcedure);
					mainTags.Add(DICOMTags.AccessionNumber);
					mainTags.Add(DICOMTags.RequestingPhysician);
					mainTags.Add(DICOMTags.ReferringPhysicianName);
					mainTags.Add(DICOMTags.AdmissionID);
					mainTags.Add(DICOMTags.InstitutionName);
					mainTags.Add(DICOMTags.PatientName);
					mainTags.Add(DICOMTags.PatientID);
					mainTags.Add(DICOMTags.PatientBirthDate);
					mainTags.Add(DICOMTags.PatientSex);
					mainTags.Add(DICOMTags.PatientWeight);
					// Requested tags come first, then any main tags not already present. A request
					// for PatientName alone gives fifteen entries, because PatientName is not
					// added a second time.
					List<uint> responseTags = new List<uint>();
					responseTags.AddRange(qrresponseData.TagsToFill);
					foreach (uint tag in mainTags)
					{
						if (!responseTags.Contains(tag))
						{
							responseTags.Add(tag);
						}
					}
					List<uint> sequenceTags;
					// When the request lists no sequence tags, these eight scheduled-step tags are
					// filled instead.
					if (qrresponseData.SequenceTagsToFill.Count == 0)
					{
						List<uint> defaultSequenceTags = new List<uint>();
						defaultSequenceTags.Add(DICOMTags.ScheduledStationAETitle);
						defaultSequenceTags.Add(DICOMTags.ScheduledProcedureStepStartDate);
						defaultSequenceTags.Add(DICOMTags.ScheduledProcedureStepStartTime);
						defaultSequenceTags.Add(DICOMTags.Modality);
						defaultSequenceTags.Add(DICOMTags.ScheduledPerformingPhysicianName);
						defaultSequenceTags.Add(DICOMTags.ScheduledProcedureStepDescription);
						defaultSequenceTags.Add(DICOMTags.ScheduledProcedureStepLocation);
						defaultSequenceTags.Add(DICOMTags.ScheduledProcedureStepID);
						sequenceTags = defaultSequenceTags;
					}
					else
					{
						sequenceTags = new List<uint>();
						sequenceTags.AddRange(qrresponseData.SequenceTagsToFill);
					}
					// Each tag with a secondaryTagHandlers entry adds one select item. The item is
					// record.Name, a fixed text, and record.Name with a fixed substring removed.
					// That third part is the name the read loop later looks up on the reader. The
					// Contains check stops tags shared by the response and sequence lists from
					// adding the same column twice.
					foreach (uint tag in responseTags.Distinct().ToList())
					{
						if (secondaryTagHandlers.ContainsKey(tag))
						{
							ElementRecord record = secondaryTagHandlers[tag];
							string column = record.Name + StringResources.ReadString(15032) + record.Name.Replace(StringResources.ReadString(5722), string.Empty);
							if (!selectColumns.Contains(column))
							{
								selectColumns.Add(column);
							}
						}
					}
					foreach (uint tag in sequenceTags.Distinct().ToList())
					{
						if (secondaryTagHandlers.ContainsKey(tag))
						{
							ElementRecord record = secondaryTagHandlers[tag];
							string column = record.Name + StringResources.ReadString(15032) + record.Name.Replace(StringResources.ReadString(5722), string.Empty);
							if (!selectColumns.Contains(column))
							{
								selectColumns.Add(column);
							}
						}
					}
					// The items are joined with a separator text and followed by a fixed tail, and
					// search conditions are appended after that.
					query = query + string.Join(StringResources.ReadString(14707), selectColumns.ToArray());
					query = query + StringResources.ReadString(15041);
					List<string> conditions = new List<string>();
					// Only search terms that have a handler and a non-empty value produce a
					// condition. All values go through dbHelper.EscapeString before they are
					// placed in the text.
					foreach (uint tag in request.SearchTerms.Keys)
					{
						if (secondaryTagHandlers.ContainsKey(tag))
						{
							ElementRecord record = secondaryTagHandlers[tag];
							string value = request.SearchTerms[tag].ToString();
							if (!string.IsNullOrEmpty(value))
							{
								// For mandatory records, a value containing a given character is
								// split on it and treated as two parts. Which parts are empty
								// decides whether a one-sided condition, a two-part condition or
								// none is added.
								if (record.IsMandatory)
								{
									if (value.Contains((char)ResourceData.ReadInt32(3560)))
									{
										char[] separators = new char[ResourceData.ReadInt32(3564)];
										separators[ResourceData.ReadInt32(3568)] = (char)ResourceData.ReadInt32(3572);
										string[] range = value.Split(separators);
										// One part is empty and the other is not, so only the
										// filled part appears in a one-sided condition.
										if (string.IsNullOrEmpty(range[ResourceData.ReadInt32(3576)]) && !string.IsNullOrEmpty(range[ResourceData.ReadInt32(3580)]))
										{
											conditions.Add(record.Name + StringResources.ReadString(15070) + dbHelper.EscapeString(range[ResourceData.ReadInt32(3584)]) + StringResources.ReadString(2944));
											continue;
										}
										if (!string.IsNullOrEmpty(range[ResourceData.ReadInt32(3588)]))
										{
											if (string.IsNullOrEmpty(range[ResourceData.ReadInt32(3592)]))
											{
												conditions.Add(record.Name + StringResources.ReadString(15081) + dbHelper.EscapeString(range[ResourceData.ReadInt32(3596)]) + StringResources.ReadString(2944));
												continue;
											}
										}
										// If either part is still empty here, the term adds no
										// condition.
										if (string.IsNullOrEmpty(range[ResourceData.ReadInt32(3600)]))
										{
											continue;
										}
										if (string.IsNullOrEmpty(range[ResourceData.ReadInt32(3604)]))
										{
											continue;
										}
										// Both parts are filled, so the condition joins the name,
										// two operator texts and both escaped parts into six
										// pieces.
										string[] condition = new string[ResourceData.ReadInt32(3608)];
										condition[ResourceData.ReadInt32(3612)] = record.Name;
										condition[ResourceData.ReadInt32(3616)] = StringResources.ReadString(15092);
										condition[ResourceData.ReadInt32(3620)] = dbHelper.EscapeString(range[ResourceData.ReadInt32(3624)]);
										condition[ResourceData.ReadInt32(3628)] = StringResources.ReadString(15113);
										condition[ResourceData.ReadInt32(3632)] = dbHelper.EscapeString(range[ResourceData.ReadInt32(3636)]);
										condition[ResourceData.ReadInt32(3640)] = StringResources.ReadString(2944);
										conditions.Add(string.Concat(condition));
										continue;
									}
								}
								// A value without the split, or on a non-mandatory record, uses
								// one of two comparisons. If the value contains a given character,
								// that character is replaced by another and a different operator
								// text is used. Otherwise the plain comparison text is used.
								if (value.Contains((char)ResourceData.ReadInt32(3644)))
								{
									conditions.Add(record.Name + StringResources.ReadString(15128) + dbHelper.EscapeString(value.Replace((char)ResourceData.ReadInt32(3648), (char)ResourceData.ReadInt32(3652))) + StringResources.ReadString(2944));
								}
								else
								{
									conditions.Add(record.Name + StringResources.ReadString(15143) + dbHelper.EscapeString(value) + StringResources.ReadString(2944));
								}
							}
						}
					}
					// Without order data, conditions are appended only when there are more than
					// the threshold count. Otherwise a fixed clause on the
					// RequestedProcedureDescription column is always added, and each condition
					// follows it with the same joiner. A missing handler for that tag throws
					// KeyNotFoundException, which goes to the outer catch.
					if (OrderDataIsNotPresent)
					{
						if (conditions.Count > ResourceData.ReadInt32(3656))
						{
							query = query + StringResources.ReadString(15152) + string.Join(StringResources.ReadString(15167), conditions.ToArray());
						}
					}
					else
					{
						ElementRecord descriptionRecord = secondaryTagHandlers[DICOMTags.RequestedProcedureDescription];
						string[] queryParts = new string[ResourceData.ReadInt32(3660)];
						queryParts[ResourceData.ReadInt32(3664)] = query;
						queryParts[ResourceData.ReadInt32(3668)] = StringResources.ReadString(15152);
						queryParts[ResourceData.ReadInt32(3672)] = descriptionRecord.Name;
						queryParts[ResourceData.ReadInt32(3676)] = StringResources.ReadString(15178);
						queryParts[ResourceData.ReadInt32(3680)] = descriptionRecord.Name;
						queryParts[ResourceData.ReadInt32(3684)] = StringResources.ReadString(15213);
						query = string.Concat(queryParts);
						if (conditions.Count > ResourceData.ReadInt32(3688))
						{
							query = query + StringResources.ReadString(15167) + string.Join(StringResources.ReadString(15167), conditions.ToArray());
						}
					}
					// The lock covers both running the command and reading every row, so no other
					// dbHelper user can run a command until the reader is closed below.
					lock (dbHelper)
					{
						DbDataReader reader = dbHelper.CreateCommand(query).ExecuteReader();
						while (reader.Read())
						{
							string patientId = string.Empty;
							string accessionNumber = string.Empty;
							// Verbose logging writes one entry per row here and one per element
							// below.
							if (VerboseLogging)
							{
								message = StringResources.ReadString(15226);
								DGlobals.service.DLog((LogLevel)ResourceData.ReadInt32(3696), message, message, StringResources.ReadString(15271), (DICOMEventType)ResourceData.ReadInt32(3700), ResourceData.ReadInt32(3704) != 0, null);
							}
							// row maps each tag to the data of the element built for it. The
							// sequence list is added to it after both loops.
							Dictionary<uint, object> row = new Dictionary<uint, object>();
							object fieldValue = string.Empty;
							foreach (uint tag in responseTags.Distinct().ToList())
							{
								DICOMElement element = DICOMElement.CreateFromTag(tag);
								string columnName = string.Empty;
								if (secondaryTagHandlers.ContainsKey(tag))
								{
									ElementRecord record;
									// ScheduledProcedureStepDescription is read from the
									// RequestedProcedureDescription column. ReferringPhysicianName
									// is read from the RequestingPhysician column while
									// WorklistReferringPhysicianEnabled is false.
									if (tag == DICOMTags.ScheduledProcedureStepDescription)
									{
										record = secondaryTagHandlers[DICOMTags.RequestedProcedureDescription];
									}
									else if (tag == DICOMTags.ReferringPhysicianName && !WorklistReferringPhysicianEnabled)
									{
										record = secondaryTagHandlers[DICOMTags.RequestingPhysician];
										if (VerboseLogging)
										{
											message = StringResources.ReadString(15328);
											DGlobals.service.DLog((LogLevel)ResourceData.ReadInt32(3708), message, message, StringResources.ReadString(15271), (DICOMEventType)ResourceData.ReadInt32(3712), ResourceData.ReadInt32(3716) != 0, null);
										}
									}
									else
									{
										record = secondaryTagHandlers[tag];
									}
									columnName = record.Name;
									// The column is looked up by the same trimmed name used as the
									// select item's last part. A database NULL arrives as DBNull,
									// whose ToString is empty text.
									fieldValue = reader[record.Name.Replace(StringResources.ReadString(5722), string.Empty)];
									// The stored StudyInstanceUID text is replaced by
									// TransformTagValue's result before it is set on the element.
									if (tag == DICOMTags.StudyInstanceUID)
									{
										fieldValue = TransformTagValue(fieldValue.ToString());
									}
									// The accession number and patient ID are kept only for the
									// per-row log entry below.
									if (tag == DICOMTags.AccessionNumber)
									{
										accessionNumber = fieldValue.ToString();
									}
									else if (tag == DICOMTags.PatientID)
									{
										patientId = fieldValue.ToString();
									}
								}
								else
								{
									// A tag with no handler still gets an element, set from empty
									// text.
									fieldValue = string.Empty;
								}
								SetElementValue(element, fieldValue);
								if (VerboseLogging)
								{
									string elementValue = string.Empty;
									if (element.Data != null)
									{
										elementValue = element.Data.ToString();
									}
									string[] entry = new string[ResourceData.ReadInt32(3720)];
									entry[ResourceData.ReadInt32(3724)] = StringResources.ReadString(15592);
									entry[ResourceData.ReadInt32(3728)] = tag.ToString(StringResources.ReadString(15637));
									entry[ResourceData.ReadInt32(3732)] = StringResources.ReadString(15642);
									entry[ResourceData.ReadInt32(3736)] = element.VR;
									entry[ResourceData.ReadInt32(3740)] = StringResources.ReadString(15653);
									entry[ResourceData.ReadInt32(3744)] = columnName;
									string logMessage = string.Concat(entry);
									string logDetails = logMessage;
									logMessage = logMessage + StringResources.ReadString(15672) + elementValue;
									DGlobals.service.DLog((LogLevel)ResourceData.ReadInt32(3748), logMessage, logDetails, StringResources.ReadString(15689), eventType, ResourceData.ReadInt32(3752) != 0, null);
								}
								try
								{
									// If SetElementValue left Data null, a fallback is set from
									// the VR. Two VR groups get numeric values read from
									// ResourceData, as ushort and ulong, and every other VR gets
									// empty text. If this step throws, the tag is logged and left
									// out of the row, and the rest of the row continues.
									if (element.Data == null)
									{
										if (element.VR == StringResources.ReadString(14725) || element.VR == StringResources.ReadString(14740))
										{
											element.Data = (ushort)ResourceData.ReadInt32(3756);
										}
										else if (element.VR == StringResources.ReadString(14730) || element.VR == StringResources.ReadString(14735))
										{
											element.Data = (ulong)ResourceData.ReadInt32(3760);
										}
										else
										{
											element.Data = string.Empty;
										}
									}
									row[tag] = element.Data;
								}
								catch (Exception ex)
								{
									message = StringResources.ReadString(15722) + ex.Message;
									DGlobals.service.DLog((LogLevel)ResourceData.ReadInt32(3764), message, message, StringResources.ReadString(5791), processEventType, ResourceData.ReadInt32(3768) != 0, ex);
								}
							}
							// All sequence elements of a row go into one SQItem. The list holding
							// that single item becomes the value of
							// ScheduledProcedureStepSequence.
							SQItem sequenceItem = new SQItem(null);
							List<SQItem> sequenceItems = new List<SQItem>();
							sequenceItems.Add(sequenceItem);
							// These are the same steps as the response tags, except that no
							// columns are substituted and no IDs are captured.
							foreach (uint tag in sequenceTags.Distinct().ToList())
							{
								DICOMElement element = DICOMElement.CreateFromTag(tag);
								string columnName = string.Empty;
								if (secondaryTagHandlers.ContainsKey(tag))
								{
									ElementRecord record = secondaryTagHandlers[tag];
									columnName = record.Name;
									fieldValue = reader[record.Name.Replace(StringResources.ReadString(5722), string.Empty)];
									if (tag == DICOMTags.StudyInstanceUID)
									{
										fieldValue = TransformTagValue(fieldValue.ToString());
									}
								}
								else
								{
									fieldValue = string.Empty;
								}
								SetElementValue(element, fieldValue);
								if (VerboseLogging)
								{
									string elementValue = string.Empty;
									if (element.Data != null)
									{
										elementValue = element.Data.ToString();
									}
									string[] entry = new string[ResourceData.ReadInt32(3772)];
									entry[ResourceData.ReadInt32(3776)] = StringResources.ReadString(15811);
									entry[ResourceData.ReadInt32(3780)] = DICOMTags.ScheduledProcedureStepSequence.ToString(StringResources.ReadString(15637));
									entry[ResourceData.ReadInt32(3784)] = StringResources.ReadString(15858);
									entry[ResourceData.ReadInt32(3788)] = tag.ToString(StringResources.ReadString(15637));
									entry[ResourceData.ReadInt32(3792)] = StringResources.ReadString(15642);
									entry[ResourceData.ReadInt32(3796)] = element.VR;
									entry[ResourceData.ReadInt32(3800)] = StringResources.ReadString(15653);
									entry[ResourceData.ReadInt32(3804)] = columnName;
									string logMessage = string.Concat(entry);
									string logDetails = logMessage;
									logMessage = logMessage + StringResources.ReadString(15672) + elementValue;
									DGlobals.service.DLog((LogLevel)ResourceData.ReadInt32(3808), logMessage, logDetails, StringResources.ReadString(15689), eventType, ResourceData.ReadInt32(3812) != 0, null);
								}
								try
								{
									if (element.Data == null)
									{
										if (element.VR == StringResources.ReadString(14725) || element.VR == StringResources.ReadString(14740))
										{
											element.Data = (ushort)ResourceData.ReadInt32(3816);
										}
										else if (element.VR == StringResources.ReadString(14730) || element.VR == StringResources.ReadString(14735))
										{
											element.Data = (ulong)ResourceData.ReadInt32(3820);
										}
										else
										{
											element.Data = string.Empty;
										}
									}
									sequenceItems[ResourceData.ReadInt32(3824)].Elements.Add(element);
								}
								catch (Exception ex)
								{
									message = StringResources.ReadString(15875) + ex.Message;
									DGlobals.service.DLog((LogLevel)ResourceData.ReadInt32(3828), message, message, entryTitle, (DICOMEventType)ResourceData.ReadInt32(3832), ResourceData.ReadInt32(3836) != 0, ex);
								}
							}
							// One summary entry is logged per row. patientId and accessionNumber
							// stay empty when those tags had no handler.
							message = StringResources.ReadString(15976) + patientId + StringResources.ReadString(16059) + accessionNumber;
							DGlobals.service.DLog((LogLevel)ResourceData.ReadInt32(3840), message, message, StringResources.ReadString(15271), (DICOMEventType)ResourceData.ReadInt32(3844), ResourceData.ReadInt32(3848) != 0, null);
							// Unlike the indexer assignments above, Add throws ArgumentException
							// if the row already has this key. That exception goes to the outer
							// catch and ends the read.
							row.Add(DICOMTags.ScheduledProcedureStepSequence, sequenceItems);
							qrresponseData.AddResponseRow(row);
						}
						reader.Close();
					}
				}
				else
				{
					// This path serves every query model other than the one tested above.
					query = StringResources.ReadString(15017);
					List<string> selectColumns = new List<string>();
					// With files, an extra column is selected first. The read loop takes the file
					// path from it.
					if (files)
					{
						selectColumns.Add(StringResources.ReadString(16096));
					}
					List<uint> selectedTags = new List<uint>();
					// A tag is dropped when the part of record.Name before a separator matches a
					// name prefix excluded at the request's level. One level excludes one prefix,
					// another excludes two, and Patient excludes three.
					foreach (uint tag in qrresponseData.TagsToFill)
					{
						if (primaryTagHandlers.ContainsKey(tag))
						{
							ElementRecord record = primaryTagHandlers[tag];
							if ((int)request.QueryLevel == ResourceData.ReadInt32(3852))
							{
								char[] separators = new char[ResourceData.ReadInt32(3856)];
								separators[ResourceData.ReadInt32(3860)] = (char)ResourceData.ReadInt32(3864);
								if (record.Name.Split(separators)[ResourceData.ReadInt32(3868)] == StringResources.ReadString(5954))
								{
									continue;
								}
							}
							if ((int)request.QueryLevel == ResourceData.ReadInt32(3872))
							{
								char[] firstSeparators = new char[ResourceData.ReadInt32(3876)];
								firstSeparators[ResourceData.ReadInt32(3880)] = (char)ResourceData.ReadInt32(3884);
								if (record.Name.Split(firstSeparators)[ResourceData.ReadInt32(3888)] == StringResources.ReadString(5922))
								{
									continue;
								}
								char[] secondSeparators = new char[ResourceData.ReadInt32(3892)];
								secondSeparators[ResourceData.ReadInt32(3896)] = (char)ResourceData.ReadInt32(3900);
								if (record.Name.Split(secondSeparators)[ResourceData.ReadInt32(3904)] == StringResources.ReadString(5954))
								{
									continue;
								}
							}
							if (request.QueryLevel == QRLevelType.Patient)
							{
								char[] firstSeparators = new char[ResourceData.ReadInt32(3908)];
								firstSeparators[ResourceData.ReadInt32(3912)] = (char)ResourceData.ReadInt32(3916);
								if (record.Name.Split(firstSeparators)[ResourceData.ReadInt32(3920)] == StringResources.ReadString(5886))
								{
									continue;
								}
								char[] secondSeparators = new char[ResourceData.ReadInt32(3924)];
								secondSeparators[ResourceData.ReadInt32(3928)] = (char)ResourceData.ReadInt32(3932);
								if (record.Name.Split(secondSeparators)[ResourceData.ReadInt32(3936)] == StringResources.ReadString(5922))
								{
									continue;
								}
								char[] thirdSeparators = new char[ResourceData.ReadInt32(3940)];
								thirdSeparators[ResourceData.ReadInt32(3944)] = (char)ResourceData.ReadInt32(3948);
								if (record.Name.Split(thirdSeparators)[ResourceData.ReadInt32(3952)] == StringResources.ReadString(5954))
								{
									continue;
								}
							}
							// selectedTags matches selectColumns, so the read loop only reads the
							// columns that were actually selected.
							selectedTags.Add(tag);
							selectColumns.Add(record.Name + StringResources.ReadString(15032) + record.Name.Replace(StringResources.ReadString(5722), ""));
						}
					}
					// Sequence tags are added without the level filtering.
					foreach (uint tag in qrresponseData.SequenceTagsToFill)
					{
						if (primaryTagHandlers.ContainsKey(tag))
						{
							ElementRecord record = primaryTagHandlers[tag];
							selectedTags.Add(tag);
							selectColumns.Add(record.Name + StringResources.ReadString(15032) + record.Name.Replace(StringResources.ReadString(5722), ""));
						}
					}
					query = query + string.Join(StringResources.ReadString(14707), selectColumns.ToArray());
					// The tail appended here depends on files or the query level. files uses the
					// same tail as one level, whatever level was asked. A level matching none of
					// the tests appends nothing.
					if (files || (int)request.QueryLevel == ResourceData.ReadInt32(3956))
					{
						query = query + StringResources.ReadString(16147);
					}
					else if (request.QueryLevel == QRLevelType.Patient)
					{
						query = query + StringResources.ReadString(16517);
					}
					else if ((int)request.QueryLevel == ResourceData.ReadInt32(3960))
					{
						query = query + StringResources.ReadString(16546);
					}
					else if ((int)request.QueryLevel == ResourceData.ReadInt32(3964))
					{
						query = query + StringResources.ReadString(16694);
					}
					List<string> conditions = new List<string>();
					// Conditions are built as in the other path, except that empty values are not
					// skipped. An empty term on a non-mandatory record therefore produces a plain
					// comparison against empty text.
					foreach (uint tag in request.SearchTerms.Keys)
					{
						if (primaryTagHandlers.ContainsKey(tag))
						{
							ElementRecord record = primaryTagHandlers[tag];
							string value = request.SearchTerms[tag].ToString();
							if (record.IsMandatory)
							{
								if (value.Contains((char)ResourceData.ReadInt32(3968)))
								{
									char[] separators = new char[ResourceData.ReadInt32(3972)];
									separators[ResourceData.ReadInt32(3976)] = (char)ResourceData.ReadInt32(3980);
									string[] range = value.Split(separators);
									if (range[ResourceData.ReadInt32(3984)] == "")
									{
										if (range[ResourceData.ReadInt32(3988)] != "")
										{
											conditions.Add(record.Name + StringResources.ReadString(15070) + dbHelper.EscapeString(range[ResourceData.ReadInt32(3992)]) + StringResources.ReadString(2944));
											continue;
										}
									}
									if (range[ResourceData.ReadInt32(3996)] != "")
									{
										if (range[ResourceData.ReadInt32(4000)] == "")
										{
											conditions.Add(record.Name + StringResources.ReadString(15081) + dbHelper.EscapeString(range[ResourceData.ReadInt32(4004)]) + StringResources.ReadString(2944));
											continue;
										}
									}
									if (!(range[ResourceData.ReadInt32(4008)] != ""))
									{
										continue;
									}
									if (!(range[ResourceData.ReadInt32(4012)] != ""))
									{
										continue;
									}
									string[] condition = new string[ResourceData.ReadInt32(4016)];
									condition[ResourceData.ReadInt32(4020)] = record.Name;
									condition[ResourceData.ReadInt32(4024)] = StringResources.ReadString(15092);
									condition[ResourceData.ReadInt32(4028)] = dbHelper.EscapeString(range[ResourceData.ReadInt32(4032)]);
									condition[ResourceData.ReadInt32(4036)] = StringResources.ReadString(15113);
									condition[ResourceData.ReadInt32(4040)] = dbHelper.EscapeString(range[ResourceData.ReadInt32(4044)]);
									condition[ResourceData.ReadInt32(4048)] = StringResources.ReadString(2944);
									conditions.Add(string.Concat(condition));
									continue;
								}
							}
							if (value.Contains((char)ResourceData.ReadInt32(4052)))
							{
								conditions.Add(record.Name + StringResources.ReadString(15128) + dbHelper.EscapeString(value.Replace((char)ResourceData.ReadInt32(4056), (char)ResourceData.ReadInt32(4060))) + StringResources.ReadString(2944));
							}
							else
							{
								conditions.Add(record.Name + StringResources.ReadString(15143) + dbHelper.EscapeString(value) + StringResources.ReadString(2944));
							}
						}
					}
					// Conditions are appended only when their count is above the threshold read
					// from ResourceData.
					if (conditions.Count > ResourceData.ReadInt32(4064))
					{
						query = query + StringResources.ReadString(15152) + string.Join(StringResources.ReadString(15167), conditions.ToArray());
					}
					lock (dbHelper)
					{
						DbDataReader reader = dbHelper.CreateCommand(query).ExecuteReader();
						while (reader.Read())
						{
							// Each row's path column is cast to string and parsed. A file that
							// ParseFile rejects adds no response row, and a DBNull path throws
							// InvalidCastException into the outer catch.
							if (files)
							{
								string filePath = (string)reader[StringResources.ReadString(16954)];
								DICOMData dicomData = new DICOMData();
								if (dicomData.ParseFile(filePath, ResourceData.ReadInt32(4072) != 0, logger))
								{
									qrresponseData.AddResponseRow(dicomData);
								}
							}
							else
							{
								// Every selected value is stored as text, and a database NULL
								// becomes empty text.
								Dictionary<uint, object> row = new Dictionary<uint, object>();
								foreach (uint tag in selectedTags)
								{
									ElementRecord record = primaryTagHandlers[tag];
									row[tag] = reader[record.Name.Replace(StringResources.ReadString(5722), "")].ToString();
								}
								qrresponseData.AddResponseRow(row);
							}
						}
						reader.Close();
					}
				}
			}
			catch (Exception ex)
			{
				// The message joins the exception text with its inner exception's message. The
				// full entry adds two line breaks, a label and the query text, while the details
				// argument keeps the message without the query.
				string errorText = ex.Message;
				if (ex.InnerException != null)
				{
					errorText = errorText + StringResources.ReadString(1207) + ex.InnerException.Message;
				}
				message = StringResources.ReadString(16975) + errorText;
				string details = message;
				string[] entry = new string[ResourceData.ReadInt32(4076)];
				entry[ResourceData.ReadInt32(4080)] = message;
				entry[ResourceData.ReadInt32(4084)] = Environment.NewLine;
				entry[ResourceData.ReadInt32(4088)] = Environment.NewLine;
				entry[ResourceData.ReadInt32(4092)] = StringResources.ReadString(17028);
				entry[ResourceData.ReadInt32(4096)] = query;
				message = string.Concat(entry);
				DGlobals.service.DLog((LogLevel)ResourceData.ReadInt32(4100), message, details, entryTitle, processEventType, ResourceData.ReadInt32(4104) != 0, ex);
			}
			// After a failure, the response still carries every row added before the exception.
			return qrresponseData;
		}
	}
}
