/*
 * Works through a queue of patient studies fetched from MySQL and runs series processing on each
 * one whose timing checks allow it. ProcessStudyQueue2 opens one connection and loads the
 * candidate rows into a DataSet. For each row, it decides bNeedBending from the row's date and
 * time columns, from a patient data fill and from a second per-study query. Only studies that pass
 * all three checks reach momentumTools.ProcessDICOMSeries, after which a per-study command is
 * executed. Failures along the way are logged through WriteLog and change the flags that gate the
 * later steps, rather than being thrown to the caller.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Remoting;
using System.ServiceProcess;

using LogicNP.CryptoLicensing;
using log4net;
using log4net.Appender;
using log4net.Filter;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using MySql.Data.MySqlClient;

using PelvoNo;
using PelvoNo.Logging;
using MomentumIPC;
using PelvoNo.Constants;
using Holders;

namespace MomentumService
{
	public partial class MomentumService : System.ServiceProcess.ServiceBase
	{

		/// <summary>
		/// Runs one pass over the queue. Every failure is caught and logged here, so the caller
		/// only sees the method return. All per-row decisions run through the local flags bDoCadAi,
		/// which gates the outer loop, and bNeedBending, which gates each later step for the
		/// current row.
		/// </summary>
		private void ProcessStudyQueue2()
		{

			// Shared across all rows and filled by reference. It is only refilled when a row
			// reaches FillPatientStudyData, so later log lines for a row that never got that far
			// print whatever it last held.
			PatientStudyData pFoundPatientStudyData;
			DateTime oCadAiActionTimeLow;
			DateTime oCadAiActionTimeHigh;
			ProcessDICOMSeriesRet pProcessSeriesRet;
			// Per-row gate, reassigned for each row by the timestamp checks below. Once it is set
			// so that the `!bNeedBending` tests fail, the row skips the patient fill, the second
			// query and the series processing.
			Boolean bNeedBending;

			// Used as the prefix of every log message built in this method, so log lines can be
			// traced back to this pass.
			const String strMethodName = "CheckPatientStudiesForCadAi()";
			String strLogMessage;

			String strSelectCadAiCandidates = EmbeddedStrings.ReadInternedString(10583);
			// The using block disposes the connection, and the adapters and commands created
			// inside it, when the pass ends.
			using (MySqlConnection oMySqlConnection = dbUtils.GetMySqlConnection(EmbeddedBlob.ReadInt32(5244) != 0))
			{

				// If no connection comes back, nothing is queried; the only effect is a possible
				// log entry in the else branch.
				if (oMySqlConnection != null)
				{

					DataSet dsCadAiCandidates;
					// Reused for every row's second query; it is cleared before each fill.
					DataSet dsCurreantCadAiCandidate;
					Boolean bDoCadAi;
					Boolean bSkip;

					dsCadAiCandidates = new DataSet();
					dsCurreantCadAiCandidate = new DataSet();

					pFoundPatientStudyData = new PatientStudyData(EmbeddedBlob.ReadInt32(5260) != 0);

					// Starts from a stored flag; the fill failure below and the row-count check
					// can both change it before the loop tests it.
					bDoCadAi = EmbeddedBlob.ReadInt32(5264) != 0;
					bNeedBending = EmbeddedBlob.ReadInt32(5268) != 0;
					bSkip = false;
					pProcessSeriesRet = new ProcessDICOMSeriesRet(EmbeddedBlob.ReadInt32(5272) != 0);

					try
					{

						// Fill runs the candidate select once; the loop below walks this in-memory
						// snapshot and never re-reads the table.
						using (MySqlDataAdapter oMySqlDataAdapter = new MySqlDataAdapter(strSelectCadAiCandidates, oMySqlConnection))
						{
							oMySqlDataAdapter.Fill(dsCadAiCandidates);
						}

					}
					catch (Exception ex)
					{

						// On a failed select, the flag reset here decides whether the count check
						// and the loop still run against an empty DataSet.
						bDoCadAi = EmbeddedBlob.ReadInt32(5276) != 0;

						strLogMessage = String.Concat(strMethodName
							, EmbeddedStrings.ReadInternedString(6930)
							, strSelectCadAiCandidates
							, EmbeddedStrings.ReadInternedString(270)
							, ex.ToString());

						// The log call receives the full exception text inside strLogMessage,
						// along with the select string, so the failing SQL appears in the log.
						WriteLog((LogLevel)EmbeddedBlob.ReadInt32(5304)
							, strLogMessage, strLogMessage
							, EmbeddedStrings.ReadInternedString(2684)
							, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(5308)
							, EmbeddedBlob.ReadInt32(5312) != 0, ErrorHolder.LastError);

					}

					if (bDoCadAi)
					{
						// Guards against a fill that produced no table, so the Tables index on the
						// next line cannot fail.
						if (dsCadAiCandidates.Tables.Count > EmbeddedBlob.ReadInt32(5316))
						{
							bDoCadAi = dsCadAiCandidates.Tables[EmbeddedBlob.ReadInt32(5320)].Rows.Count > EmbeddedBlob.ReadInt32(5324);
							// IsDeleteAfterUpload mirrors the outcome of the row-count check, so
							// it is only updated when the fill returned a table.
							IsDeleteAfterUpload = bDoCadAi;
						}
					}

					if (bDoCadAi)
					{
						// The loop condition re-tests bDoCadAi on every pass, so a failure of the
						// per-study command near the end of the body can stop the walk early. The
						// non-short-circuit & evaluates both sides, which is harmless here because
						// both are plain bools.
						for (int iCadAiCandidatesToInspect = EmbeddedBlob.ReadInt32(5328);
							iCadAiCandidatesToInspect < dsCadAiCandidates.Tables[EmbeddedBlob.ReadInt32(6068)].Rows.Count & bDoCadAi;
							iCadAiCandidatesToInspect += EmbeddedBlob.ReadInt32(6064))
						{
							DataRow dataRow = dsCadAiCandidates.Tables[EmbeddedBlob.ReadInt32(5332)].Rows[iCadAiCandidatesToInspect];

							String strLastProcessAttemptTimestamp;
							// Both ids are read through ToSafeString, so a DBNull column yields a
							// string instead of throwing. strStudyId later feeds the escaped
							// queries and ProcessDICOMSeries.
							string strPatientId = Utilities.ToSafeString(dataRow[EmbeddedStrings.ReadInternedString(7036)], EmbeddedBlob.ReadInt32(5336) != 0);
							string strStudyId = Utilities.ToSafeString(dataRow[EmbeddedStrings.ReadInternedString(7053)], EmbeddedBlob.ReadInt32(5340) != 0);

							String strTimeStamp = Utilities.ToSafeString(dataRow[EmbeddedStrings.ReadInternedString(6985)], EmbeddedBlob.ReadInt32(5344) != 0);

							String strDateTimeCompareValue;
							// Only a timestamp of one exact length is sliced into three parts
							// joined by a separator to form a date string. Any other length leaves
							// strDateTimeCompareValue empty, which sends the row to the else
							// branch that sets bNeedBending.
							if (strTimeStamp.Length == EmbeddedBlob.ReadInt32(5348))
							{
								strDateTimeCompareValue = String.Concat(strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5360), EmbeddedBlob.ReadInt32(5364))
									, EmbeddedStrings.ReadInternedString(7006)
									, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5376), EmbeddedBlob.ReadInt32(5380))
									, EmbeddedStrings.ReadInternedString(7006)
									, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5392), EmbeddedBlob.ReadInt32(5396)));
							}
							else
							{
								strDateTimeCompareValue = String.Empty;
							}

							// The time column is read before the date check but is only
							// reformatted when the date turns out to be today.
							String strTimeValue = Utilities.ToSafeString(dataRow[EmbeddedStrings.ReadInternedString(7009)], EmbeddedBlob.ReadInt32(5400) != 0);

							// The check short-circuits, so TryParse never sees an empty string. A
							// date that fails to parse takes the same else branch as a
							// wrong-length timestamp.
							if (!String.IsNullOrEmpty(strDateTimeCompareValue)
								&& DateTime.TryParse(strDateTimeCompareValue, out oCadAiActionTimeLow))
							{

								// The comparison is exact, so it only matches a parsed value with
								// a midnight time. A date string with no time part parses that
								// way, so rows dated on any other day go to the else branch.
								if (oCadAiActionTimeLow == DateTime.Today)
								{

									// strTimeStamp is reused to hold the raw time text. The two
									// accepted lengths are each cut into three pieces joined by
									// the same separator, and any other length leaves the time
									// empty.
									strTimeStamp = strTimeValue;
									if (strTimeStamp.Length == EmbeddedBlob.ReadInt32(5404))
									{
										strTimeValue = String.Concat(strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5416), EmbeddedBlob.ReadInt32(5420))
											, EmbeddedStrings.ReadInternedString(7030)
											, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5432), EmbeddedBlob.ReadInt32(5436))
											, EmbeddedStrings.ReadInternedString(7030)
											, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5448), EmbeddedBlob.ReadInt32(5452)));
									}
									else if (strTimeStamp.Length == EmbeddedBlob.ReadInt32(5456))
									{
										strTimeValue = String.Concat(strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5468), EmbeddedBlob.ReadInt32(5472))
											, EmbeddedStrings.ReadInternedString(7030)
											, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5484), EmbeddedBlob.ReadInt32(5488))
											, EmbeddedStrings.ReadInternedString(7030)
											, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5500), EmbeddedBlob.ReadInt32(5504)));
									}
									else
									{
										strTimeValue = String.Empty;
									}

									// The date and time are joined with a separator and parsed as
									// one value. If parsing fails, bNeedBending is set from a
									// stored flag instead of by elapsed time.
									if (DateTime.TryParse(String.Concat(strDateTimeCompareValue, EmbeddedStrings.ReadInternedString(7033), strTimeValue), out oCadAiActionTimeHigh))
									{
										// Elapsed time is measured against local DateTime.Now. For
										// example, with TimeoutSeconds at 300 and a combined stamp
										// ten minutes old, TotalSeconds is 600, which meets the
										// limit and takes the first branch.
										TimeSpan oElapsed = DateTime.Now - oCadAiActionTimeHigh;
										if (oElapsed.TotalSeconds >= TimeoutSeconds)
										{
											bNeedBending = EmbeddedBlob.ReadInt32(5508) != 0;
										}
										else
										{
											bNeedBending = EmbeddedBlob.ReadInt32(5512) != 0;
										}
									}
									else
									{
										bNeedBending = EmbeddedBlob.ReadInt32(5516) != 0;
									}
								}
								else
								{
									bNeedBending = EmbeddedBlob.ReadInt32(5520) != 0;
								}
							}
							else
							{
								bNeedBending = EmbeddedBlob.ReadInt32(5524) != 0;
							}

							// The patient fill only runs when the timing checks left bNeedBending
							// false. A failed fill sets bNeedBending, which blocks both the second
							// query and the processing for this row.
							if (!bNeedBending)
							{
								if (!momentumTools.FillPatientStudyData(ref pFoundPatientStudyData, strPatientId, out bSkip, EmbeddedBlob.ReadInt32(5528) != 0))
								{

									bNeedBending = EmbeddedBlob.ReadInt32(5532) != 0;

									strLogMessage = String.Concat(strMethodName, EmbeddedStrings.ReadInternedString(10670), strStudyId);
									// bSkip is an out value set by FillPatientStudyData; when it
									// is true, an extra phrase is added to the log text.
									if (bSkip)
									{
										strLogMessage = String.Concat(strLogMessage, EmbeddedStrings.ReadInternedString(7141));
									}

									WriteLog((LogLevel)EmbeddedBlob.ReadInt32(5536)
										, strLogMessage, strLogMessage
										, EmbeddedStrings.ReadInternedString(1599)
										, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(5540)
										, EmbeddedBlob.ReadInt32(5544) != 0, ErrorHolder.LastError);

									// After the warning is written, the error log is dumped with
									// the current LogHolder.Log.
									this.DumpErrorLog(EmbeddedBlob.ReadInt32(5548) != 0, EmbeddedBlob.ReadInt32(5552) != 0, EmbeddedBlob.ReadInt32(5556) != 0
										, LogHolder.Log);

								}
							}

							if (!bNeedBending)
							{

								// The study id is escaped with MySqlHelper.EscapeString before it
								// is concatenated into the per-study select.
								String strCadAiTimeQuery = String.Concat(EmbeddedStrings.ReadInternedString(7222), MySqlHelper.EscapeString(strStudyId), EmbeddedStrings.ReadInternedString(7362));

								// Clearing is needed because the same DataSet is filled for every
								// row; without it, rows from earlier studies would join this
								// study's rows and be inspected again.
								dsCurreantCadAiCandidate.Clear();

								try
								{

									using (MySqlDataAdapter oMySqlDataAdapter = new MySqlDataAdapter(strCadAiTimeQuery, oMySqlConnection))
									{
										oMySqlDataAdapter.Fill(dsCurreantCadAiCandidate);
									}

								}
								catch (Exception ex)
								{

									// A failed per-study select sets bNeedBending from a stored
									// flag, and the `!bNeedBending` checks that follow decide
									// whether this row still goes on.
									bNeedBending = EmbeddedBlob.ReadInt32(5560) != 0;

									strLogMessage = String.Concat(strMethodName
										, pFoundPatientStudyData.ToString()
										, EmbeddedStrings.ReadInternedString(6930)
										, strCadAiTimeQuery
										, EmbeddedStrings.ReadInternedString(270)
										, ex.ToString());

									// Log the error.
									WriteLog((LogLevel)EmbeddedBlob.ReadInt32(5592)
										, strLogMessage, strLogMessage
										, EmbeddedStrings.ReadInternedString(1599)
										, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(5596)
										, EmbeddedBlob.ReadInt32(5600) != 0, ErrorHolder.LastError);

								}

								// Having no table, or a table with no rows, also sets
								// bNeedBending; these cases are handled in the two else branches
								// at the end of this block.
								if (!bNeedBending)
								{
									if (dsCurreantCadAiCandidate.Tables.Count > EmbeddedBlob.ReadInt32(5604))
									{
										if (dsCurreantCadAiCandidate.Tables[EmbeddedBlob.ReadInt32(5608)].Rows.Count > EmbeddedBlob.ReadInt32(5612))
										{
											// The loop ends at the first row that sets
											// bNeedBending so that `!bNeedBending` fails.
											// Otherwise it continues, and the last row inspected
											// decides the outcome.
											for (int iRow = EmbeddedBlob.ReadInt32(5616);
												iRow < dsCurreantCadAiCandidate.Tables[EmbeddedBlob.ReadInt32(5964)].Rows.Count && !bNeedBending;
												iRow += EmbeddedBlob.ReadInt32(5960))
											{

												DataRow dataRow2 = dsCurreantCadAiCandidate.Tables[EmbeddedBlob.ReadInt32(5620)].Rows[iRow];
												// Read only so it can be quoted in the "still within
												// timeout" log message below.
												strLastProcessAttemptTimestamp = Utilities.ToSafeString(dataRow2[EmbeddedStrings.ReadInternedString(7409)], EmbeddedBlob.ReadInt32(5624) != 0);
												strTimeStamp = Utilities.ToSafeString(dataRow2[EmbeddedStrings.ReadInternedString(6985)], EmbeddedBlob.ReadInt32(5628) != 0);

												// The date and time are rebuilt with the same
												// slicing as for the candidate row, but from this
												// study's own row.
												if (strTimeStamp.Length == EmbeddedBlob.ReadInt32(5632))
												{
													strDateTimeCompareValue = String.Concat(strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5644), EmbeddedBlob.ReadInt32(5648))
														, EmbeddedStrings.ReadInternedString(7006)
														, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5660), EmbeddedBlob.ReadInt32(5664))
														, EmbeddedStrings.ReadInternedString(7006)
														, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5676), EmbeddedBlob.ReadInt32(5680)));
												}
												else
												{
													strDateTimeCompareValue = String.Empty;
												}

												if (!String.IsNullOrEmpty(strDateTimeCompareValue)
													&& DateTime.TryParse(strDateTimeCompareValue, out oCadAiActionTimeLow))
												{
													// If the date is not today, bNeedBending is set from
													// a stored flag without any elapsed-time check.
													if (oCadAiActionTimeLow == DateTime.Today)
													{

														strTimeStamp = Utilities.ToSafeString(dataRow2[EmbeddedStrings.ReadInternedString(7009)], EmbeddedBlob.ReadInt32(5684) != 0);
														if (strTimeStamp.Length == EmbeddedBlob.ReadInt32(5688))
														{
															strTimeValue = String.Concat(strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5700), EmbeddedBlob.ReadInt32(5704))
																, EmbeddedStrings.ReadInternedString(7030)
																, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5716), EmbeddedBlob.ReadInt32(5720))
																, EmbeddedStrings.ReadInternedString(7030)
																, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5732), EmbeddedBlob.ReadInt32(5736)));
														}
														else if (strTimeStamp.Length == EmbeddedBlob.ReadInt32(5740))
														{
															strTimeValue = String.Concat(strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5752), EmbeddedBlob.ReadInt32(5756))
																, EmbeddedStrings.ReadInternedString(7030)
																, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5768), EmbeddedBlob.ReadInt32(5772))
																, EmbeddedStrings.ReadInternedString(7030)
																, strTimeStamp.Substring(EmbeddedBlob.ReadInt32(5784), EmbeddedBlob.ReadInt32(5788)));
														}
														else
														{
															strTimeValue = String.Empty;
														}

														// Unlike the candidate-row check, the combined
														// string is trimmed before parsing, so leading or
														// trailing whitespace around the date or time does
														// not make TryParse fail.
														if (DateTime.TryParse(String.Concat(strDateTimeCompareValue, EmbeddedStrings.ReadInternedString(7033), strTimeValue).Trim(), out oCadAiActionTimeHigh))
														{
															DateTime oNow = DateTime.Now;
															TimeSpan oElapsed = oNow - oCadAiActionTimeHigh;
															// oNow is captured once so that the elapsed check
															// and the log line use the same instant.
															if (oElapsed.TotalSeconds >= TimeoutSeconds)
															{
																bNeedBending = EmbeddedBlob.ReadInt32(5792) != 0;
															}
															else
															{
																bNeedBending = EmbeddedBlob.ReadInt32(5796) != 0;
																// The detail logs in this loop are only written
																// while IsSchedulerRunning is true; the flag changes
																// happen either way.
																if (IsSchedulerRunning)
																{
																	strLogMessage = String.Concat(new String[]
																	{
																		strMethodName,
																		pFoundPatientStudyData.ToString(),
																		EmbeddedStrings.ReadInternedString(7426),
																		strLastProcessAttemptTimestamp,
																		EmbeddedStrings.ReadInternedString(7447),
																		oNow.ToString(),
																		EmbeddedStrings.ReadInternedString(7498),
																		oCadAiActionTimeHigh.ToString(),
																		EmbeddedStrings.ReadInternedString(7533)
																	});

																	WriteLog((LogLevel)EmbeddedBlob.ReadInt32(5840)
																		, strLogMessage, strLogMessage
																		, EmbeddedStrings.ReadInternedString(2684)
																		, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(5844)
																		, EmbeddedBlob.ReadInt32(5848) != 0, ErrorHolder.LastError);
																}
															}
														}
														else
														{
															// A date that was today but a time that would not
															// parse is logged together with the date, the time
															// and the raw time text.
															bNeedBending = EmbeddedBlob.ReadInt32(5852) != 0;
															if (IsSchedulerRunning)
															{
																strLogMessage = String.Concat(new String[]
																{
																	strMethodName,
																	pFoundPatientStudyData.ToString(),
																	EmbeddedStrings.ReadInternedString(7536),
																	strDateTimeCompareValue,
																	EmbeddedStrings.ReadInternedString(7033),
																	strTimeValue,
																	EmbeddedStrings.ReadInternedString(551),
																	strTimeStamp,
																	EmbeddedStrings.ReadInternedString(556)
																});

																WriteLog((LogLevel)EmbeddedBlob.ReadInt32(5896)
																	, strLogMessage, strLogMessage
																	, EmbeddedStrings.ReadInternedString(2684)
																	, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(5900)
																	, EmbeddedBlob.ReadInt32(5904) != 0, ErrorHolder.LastError);
															}
														}
													}
													else
													{
														bNeedBending = EmbeddedBlob.ReadInt32(5908) != 0;
													}
												}
												else
												{
													// A row whose date is malformed or unparsable lands
													// here and is logged with the raw timestamp, again
													// only while the scheduler runs.
													bNeedBending = EmbeddedBlob.ReadInt32(5912) != 0;
													if (IsSchedulerRunning)
													{
														strLogMessage = String.Concat(new String[]
														{
															strMethodName,
															pFoundPatientStudyData.ToString(),
															EmbeddedStrings.ReadInternedString(7593),
															strDateTimeCompareValue,
															EmbeddedStrings.ReadInternedString(551),
															strTimeStamp,
															EmbeddedStrings.ReadInternedString(556)
														});

														WriteLog((LogLevel)EmbeddedBlob.ReadInt32(5948)
															, strLogMessage, strLogMessage
															, EmbeddedStrings.ReadInternedString(2684)
															, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(5952)
															, EmbeddedBlob.ReadInt32(5956) != 0, ErrorHolder.LastError);
													}
												}
											}
										}
										else
										{
											bNeedBending = EmbeddedBlob.ReadInt32(5968) != 0;
										}
									}
									else
									{
										bNeedBending = EmbeddedBlob.ReadInt32(5972) != 0;
									}
								}
							}

							// This is reached only when every earlier check kept bNeedBending
							// false for the row.
							if (!bNeedBending)
							{

								try
								{

									// The series is processed with an empty string and null for
									// two of its arguments. An exception is caught so that the
									// loop carries on with the next row.
									pProcessSeriesRet = momentumTools.ProcessDICOMSeries(strStudyId
										, (ImageProcessMode)EmbeddedBlob.ReadInt32(5976), String.Empty, null
										, EmbeddedBlob.ReadInt32(5980) != 0, EmbeddedBlob.ReadInt32(5984) != 0, EmbeddedBlob.ReadInt32(5988));

								}
								catch (Exception ex)
								{

									// On an exception, Success is set from a stored flag. This log
									// call passes the exception itself rather than
									// ErrorHolder.LastError.
									pProcessSeriesRet.Success = EmbeddedBlob.ReadInt32(5992) != 0;

									strLogMessage = String.Concat(strMethodName
										, pFoundPatientStudyData.ToString()
										, EmbeddedStrings.ReadInternedString(7735)
										, ex.ToString());

									// Log the error.
									WriteLog((LogLevel)EmbeddedBlob.ReadInt32(5996)
										, strLogMessage, strLogMessage
										, EmbeddedStrings.ReadInternedString(2684)
										, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(6000)
										, EmbeddedBlob.ReadInt32(6004) != 0, ex);

								}

								// The completion line is written whether or not ProcessDICOMSeries
								// threw.
								strLogMessage = String.Concat(strMethodName
									, pFoundPatientStudyData.ToString()
									, EmbeddedStrings.ReadInternedString(9530)
									, strStudyId);

								WriteLog((LogLevel)EmbeddedBlob.ReadInt32(6008)
									, strLogMessage, strLogMessage
									, EmbeddedStrings.ReadInternedString(10727)
									, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(6012)
									, EmbeddedBlob.ReadInt32(6016) != 0, ErrorHolder.LastError);

								try
								{

									// strSelectCadAiCandidates is overwritten with a per-study
									// command built from the escaped study id. This does not
									// change the loop, which reads the DataSet that was already
									// filled.
									strSelectCadAiCandidates = String.Concat(EmbeddedStrings.ReadInternedString(10760), MySqlHelper.EscapeString(strStudyId));
									using (MySqlCommand oMySqlCommand = new MySqlCommand(strSelectCadAiCandidates, oMySqlConnection))
									{
										oMySqlCommand.ExecuteNonQuery();
									}

								}
								catch (Exception ex)
								{

									// A failed command resets bDoCadAi, and the outer loop
									// condition reads it before the next row.
									bDoCadAi = EmbeddedBlob.ReadInt32(6020) != 0;

									strLogMessage = String.Concat(new String[]
									{
										strMethodName,
										pFoundPatientStudyData.ToString(),
										EmbeddedStrings.ReadInternedString(10859),
										strSelectCadAiCandidates,
										EmbeddedStrings.ReadInternedString(270),
										ex.ToString()
									});

									// Log the error.
									WriteLog((LogLevel)EmbeddedBlob.ReadInt32(6052)
										, strLogMessage, strLogMessage
										, EmbeddedStrings.ReadInternedString(2684)
										, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(6056)
										, EmbeddedBlob.ReadInt32(6060) != 0, ErrorHolder.LastError);

								}
							}
						}
					}

				}
				else
				{

					// A missing connection is only logged when BackupEnabled is set; otherwise the
					// pass ends silently. The message includes Globals.strLastErrorMessage.
					if (BackupEnabled)
					{

						strLogMessage = String.Concat(strMethodName
							, EmbeddedStrings.ReadInternedString(6794)
							, Globals.strLastErrorMessage);

						// Log the error.
						WriteLog((LogLevel)EmbeddedBlob.ReadInt32(5248)
							, strLogMessage, strLogMessage
							, EmbeddedStrings.ReadInternedString(1599)
							, (MomentumServiceEventType)EmbeddedBlob.ReadInt32(5252)
							, EmbeddedBlob.ReadInt32(5256) != 0, ErrorHolder.LastError);

					}

				}
			}

			return;

		}

	}

}
