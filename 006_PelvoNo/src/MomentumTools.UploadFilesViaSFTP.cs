using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml.Serialization;
using DICOMSharp;
using LogicNP.CryptoLicensing;
using MomentumGuardianLib;
using MomentumIPC;
using PelvoNo.Constants;
using PelvoNo.Logging;
using Newtonsoft.Json;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using Support;

namespace PelvoNo
{
	public partial class MomentumTools
	{
		/// <summary>
		/// Uploads each file in strFiles and appends a status suffix to its entry in place, so the
		/// caller reads per-file results from the same array. Errors build up in strErrorMessage,
		/// each ending with a line break. A null or empty list returns before any connection is
		/// made.
		/// </summary>
		public static void UploadFilesViaSFTP(SFTP_Params Params, string[] strFiles, out string strErrorMessage, out int iFailCount, string strDestPath = "", string strIntermediaryPath = "", bool bSendingHL7Messages = false, bool bOverwrite = false, DoWorkEventArgs e = null)
		{
			// Initialize the output.
			strErrorMessage = string.Empty;
			iFailCount = 0;

			// Create some variables.
			string strGeneralError = "There was a problem uploading one or more of the selected files.";
			string strValidDestPath = string.Empty;
			string strMoveFromPath = string.Empty;
			string strMoveToPath = string.Empty;

			// Make sure the number of files to upload is valid.
			if (strFiles == null)
			{
				return;
			}
			if (strFiles.Length == 0)
			{
				return;
			}

			// Create the authentication to use.
			ConnectionInfo info;
			// A key file, when given, replaces the password. Only one authentication method is
			// ever offered.
			if (Params.PrivateKey == null)
			{
				SecureString password = MomentumTools.ConvertToSecureString(Params.Pass);
				using (password)
				{
					PasswordAuthenticationMethod pam = new PasswordAuthenticationMethod(Params.User, MomentumTools.ConvertToUnsecureString(password));
					info = new ConnectionInfo(Params.Host, Params.Port, Params.User, new AuthenticationMethod[]
					{
						pam
					});
				}
			}
			else
			{
				PrivateKeyFile pkf = new PrivateKeyFile(Params.PrivateKey);
				PrivateKeyAuthenticationMethod key = new PrivateKeyAuthenticationMethod(Params.User, new PrivateKeyFile[] { pkf });
				info = new ConnectionInfo(Params.Host, Params.Port, Params.User, new AuthenticationMethod[] { key });
			}

			// Initialize the SFTP client.
			SftpClient sftp = new SftpClient(info);
			using (sftp)
			{
				// Setup SFTP client events.
				sftp.ErrorOccurred += LogSftpError;

				// Create the timeout that will be used when performing write operations.
				TimeSpan timeout = TimeSpan.FromSeconds(EmbeddedData.ReadDouble(7492));
				// This bounds each single SFTP request. Stalled transfers are detected separately
				// by the progress loop.
				sftp.OperationTimeout = timeout;

				// Ensure we are able to make a successful connection to the SFTP server.
				if (!MomentumTools.CanConnectSftp(sftp, Params, out strErrorMessage, strDestPath, strIntermediaryPath))
				{
					// The connection check updates the strErrorMessage value, there is no need to modify it again here.
					return;
				}

				// Setup each file to upload.
				int iFileCount = strFiles.Length;
				string strWriteAwayPath = string.Empty;
				// Declared outside the loop so the outer finally can close whichever file was open
				// when an exception escapes.
				FileStream file1 = null;
				try
				{
					for (int iIndex = 0; iIndex < iFileCount; iIndex++)
					{
						// Checking for cancellation.
						if ((e != null) && (e.Cancel))
						{
							// Cancellation is only checked between files. A file already uploading
							// runs until it ends or stalls.
							break;
						}

						// Setup the current file.
						string strFileToUpload = strFiles[iIndex];
						bool bContinue = File.Exists(strFileToUpload);
						bool bExists;

						// If this is an HL7 outbound, make sure it has the correct file name.
						if (bContinue)
						{
							if (bSendingHL7Messages)
							{
								string strDICOMName = string.Empty;
								string strHL7Name = string.Empty;
								string strVerificationName = string.Empty;
								string strDICOMFilePath = string.Empty;
								string strHL7FilePath = string.Empty;
								string strVerificationFilePath = string.Empty;
								string strErrors = string.Empty;
								// A bad HL7 name only marks the entry. bContinue stays true, so
								// the file is still uploaded and may later get the success suffix
								// as well.
								if (!MomentumTools.GetHL7FileNames(strFileToUpload, out strDICOMName, out strHL7Name, out strVerificationName, out strDICOMFilePath, out strHL7FilePath, out strVerificationFilePath, out strErrors))
								{
									// There was something wrong with the name of the file.
									strFiles[iIndex] = strFiles[iIndex] + StringResources.ReadString(10630);
								}
							}
						}
						else
						{
							// The file to upload doesn't exist.
							strFiles[iIndex] = strFiles[iIndex] + StringResources.ReadString(10649);
						}

						// Open the local file.
						if (bContinue)
						{
							try
							{
								// FileShare.ReadWrite lets the file open even while another
								// process still has it open for writing.
								file1 = new FileStream(strFileToUpload, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
							}
							catch (Exception ex0)
							{
								bContinue = false;
								strErrorMessage = string.Concat(
									new string[]
									{
										strErrorMessage,
										strGeneralError,
										"Unable to read local file '",
										strFileToUpload,
										StringResources.ReadString(821),
										MomentumTools.GetAllExceptionMessages(ex0),
										PF.vbCrLf()
									});
							}
						}

						// Upload the current file if it is available.
						if (bContinue)
						{
							// Create the path to upload the file to using the name of the file.
							strValidDestPath = Path.GetFileName(strFileToUpload);

							// Determine which destination path to use.
							if (!string.IsNullOrEmpty(strIntermediaryPath))
							{
								// With an intermediary path, the upload is written under the bare
								// file name and later moved. For example, "C:\out\a.hl7" with
								// strDestPath "/in" is written as "a.hl7" and moved to
								// "/in/a.hl7". strMoveFromPath is only set on this branch.
								strMoveFromPath = strValidDestPath;
								strMoveToPath = strDestPath + "/" + strValidDestPath;
								strWriteAwayPath = strValidDestPath;
							}
							else
							{
								strMoveToPath = strValidDestPath;
								strWriteAwayPath = strValidDestPath;
							}

							// Determine if a file already exists with the same name.
							bExists = sftp.Exists(strWriteAwayPath);
							if (bExists)
							{
								// File already exists.
								if (bOverwrite)
								{
									// Delete the file to allow for over-writing.
									try
									{
										sftp.DeleteFile(strWriteAwayPath);
									}
									catch (Exception ex)
									{
										bContinue = false;
										if (string.IsNullOrEmpty(strErrorMessage))
										{
											strErrorMessage = strGeneralError;
										}
										strErrorMessage = string.Concat(new string[] { strErrorMessage, "Error deleting file '", strWriteAwayPath, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex), PF.vbCrLf() });
									}
								}
								else if (bSendingHL7Messages)
								{
									// If we're sending a HL7 file, then we want to find a new name for it and not overwrite.
									int iDotIndex = strValidDestPath.IndexOf('.');
									while ((bExists) && (sftp.IsConnected))
									{
										// Create a new file name to try.
										if (iDotIndex >= 0)
										{
											strWriteAwayPath = strValidDestPath.Substring(0, iDotIndex) + Guid.NewGuid().ToString() + StringResources.ReadString(2044) + Path.GetExtension(strValidDestPath);
										}
										else
										{
											// With no dot there is no extension, so
											// Path.GetExtension adds an empty string.
											strWriteAwayPath = string.Concat(new string[] { Path.GetFileNameWithoutExtension(strValidDestPath), StringResources.ReadString(970), Guid.NewGuid().ToString(), StringResources.ReadString(2044), Path.GetExtension(strValidDestPath) });
										}

										// Update the file paths to use once a free name is found.
										bExists = sftp.Exists(strWriteAwayPath);
										if (!bExists)
										{
											if (!string.IsNullOrEmpty(strIntermediaryPath))
											{
												strMoveFromPath = strWriteAwayPath;
												strMoveToPath = strDestPath + "/" + strWriteAwayPath;
											}
											else
											{
												strMoveToPath = strWriteAwayPath;
											}
										}
									}
								}
								else
								{
									// Make sure the Error Message is up to date.
									bContinue = false;
									if (string.IsNullOrEmpty(strErrorMessage))
									{
										strErrorMessage = strGeneralError;
									}
									strErrorMessage = string.Concat(new string[] { strErrorMessage, "File already exists on SFTP server, skipping '", strWriteAwayPath, "'.", PF.vbCrLf() });
								}
							}

							if (bContinue)
							{
								// Start the asynchronous upload of the file over the SFTP connection.
								SftpUploadAsyncResult result = null;
								try
								{
									try
									{
										result = (SftpUploadAsyncResult)sftp.BeginUploadFile(file1, strWriteAwayPath);

										// Confirm it is still sending data.
										ulong lOldWritten = 0UL;
										// Each pass waits up to the configured interval. If the
										// uploaded byte count is unchanged between two passes
										// after more than 1024 bytes, the upload counts as
										// stalled. For example, 4096 bytes at both checks stops
										// it, while 512 bytes at both checks never does, so a
										// stall within the first 1 KB is not caught here.
										while (bContinue && sftp.IsConnected && !result.IsCompleted && !result.IsUploadCanceled && !result.CompletedSynchronously)
										{
											// Wait briefly for the upload to finish.
											if (result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(EmbeddedData.ReadDouble(7656))) && (result.IsCompleted || result.IsUploadCanceled))
											{
												break;
											}

											// Check to see if we are keeping pace to the progress report.
											if (!result.IsCompleted)
											{
												if ((result.UploadedBytes > 1024UL) && (lOldWritten > 1024UL) && (result.UploadedBytes == lOldWritten))
												{
													// The transmission has likely stalled.
													bContinue = false;

													// Cancel the upload, if needed.
													if (sftp.IsConnected)
													{
														result.IsUploadCanceled = true;
													}

													// Update the error message.
													if (string.IsNullOrEmpty(strErrorMessage))
													{
														strErrorMessage = strGeneralError;
													}
													strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(10892), strFileToUpload, PF.vbCrLf());
													// continue re-tests the loop condition, which now
													// fails because bContinue is false, so lOldWritten
													// is not updated.
													continue;
												}
											}

											// Update the byte count to monitor progress on the next loop cycle.
											lOldWritten = result.UploadedBytes;
										}
										// If a reconnect succeeds but the upload had neither
										// completed nor been cancelled, the remote copy is partial
										// and is deleted. Delete failures are ignored.
										if (!sftp.IsConnected)
										{
											// The SFTP connection has been lost, reconnect to the SFTP server.
											if (!MomentumTools.CanConnectSftp(sftp, Params, out strErrorMessage, strDestPath, strIntermediaryPath))
											{
												// Could not reconnect.
												bContinue = false;
												if (string.IsNullOrEmpty(strErrorMessage))
												{
													strErrorMessage = strGeneralError;
												}
												strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(10925), strFileToUpload, PF.vbCrLf());
											}
											else if ((!result.IsCompleted) && (!result.IsUploadCanceled))
											{
												// Could not confirm the upload was completed.
												bContinue = false;
												if (string.IsNullOrEmpty(strErrorMessage))
												{
													strErrorMessage = strGeneralError;
												}
												strErrorMessage = string.Concat(new string[] { strErrorMessage, StringResources.ReadString(10992), strWriteAwayPath, StringResources.ReadString(9725), strFileToUpload, StringResources.ReadString(11043), PF.vbCrLf() });

												// Try to delete the partially uploaded file.
												try
												{
													sftp.DeleteFile(strWriteAwayPath);
												}
												catch
												{
													// Likely failed or partially failed to delete the file.
												}
											}
										}
									}
									catch (Exception ex1)
									{
										bContinue = false;
										if (string.IsNullOrEmpty(strErrorMessage))
										{
											strErrorMessage = strGeneralError;
										}
										if ((!string.IsNullOrEmpty(strValidDestPath)) && (!string.IsNullOrEmpty(strWriteAwayPath)))
										{
											strErrorMessage = string.Concat(new string[] { strErrorMessage, StringResources.ReadString(11048), strValidDestPath, StringResources.ReadString(6366), strWriteAwayPath, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex1), PF.vbCrLf() });
										}
										else
										{
											strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(11117), MomentumTools.GetAllExceptionMessages(ex1), PF.vbCrLf());
										}
										if (ex1.InnerException != null)
										{
											strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex1.InnerException));
										}
									}
								}
								finally
								{
									// Waiting for completed upload.
									if (result != null)
									{
										try
										{
											sftp.EndUploadFile(result);
										}
										catch (Exception exEnd)
										{
											bContinue = false;
											if (string.IsNullOrEmpty(strErrorMessage))
											{
												strErrorMessage = strGeneralError;
											}
											strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(11117), MomentumTools.GetAllExceptionMessages(exEnd), PF.vbCrLf());
										}
									}
								}

								// Flush and close the local file.
								try
								{
									if (file1 != null)
									{
										file1.Flush();
										file1.Close();
										// Cleared so the outer finally does not flush and close
										// the same stream again.
										file1 = null;
									}
								}
								catch (Exception ex2)
								{
									if (string.IsNullOrEmpty(strErrorMessage))
									{
										strErrorMessage = strGeneralError;
									}
									strErrorMessage = string.Concat(new string[] { strErrorMessage, "Error closing file '", strFileToUpload, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex2), PF.vbCrLf() });
								}

								// Determine if there were any errors.
								if (!bContinue)
								{
									iFailCount++;
									// Write any logged error messages to the output.
									foreach (MomLogLine line in Globals.ErrorLog.Lines)
									{
										strErrorMessage = strErrorMessage + line.TextNoPHI;
										if (line.Ex != null)
										{
											strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(11237), MomentumTools.GetAllExceptionMessages(line.Ex));
											if (line.Ex.InnerException != null)
											{
												strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(11264), MomentumTools.GetAllExceptionMessages(line.Ex.InnerException));
											}
										}
										strErrorMessage = strErrorMessage + PF.vbCrLf();
									}
									Globals.ErrorLog.Clear();
									HandleIO.ClearObjectPool();

									// A lost connection blocks further operations.
									if (!sftp.IsConnected)
									{
										// Once the connection is lost, no cleanup of the remote
										// file is attempted and no further files are processed.
										break;
									}

									// Attempt to remove the partially written file.
									bool bFileExistsFlag = false;
									try
									{
										bFileExistsFlag = sftp.Exists(strWriteAwayPath);
										if (bFileExistsFlag)
										{
											sftp.DeleteFile(strWriteAwayPath);
										}
										continue;
									}
									catch (Exception ex)
									{
										if (string.IsNullOrEmpty(strErrorMessage))
										{
											strErrorMessage = strGeneralError;
										}
										if (bFileExistsFlag)
										{
											strErrorMessage = string.Concat(new string[] { strErrorMessage, "Incomplete file wasn't deleted: '", strWriteAwayPath, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex), PF.vbCrLf() });
										}
										else
										{
											strErrorMessage = string.Concat(new string[] { strErrorMessage, StringResources.ReadString(11378), strWriteAwayPath, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex), PF.vbCrLf() });
										}
										continue;
									}
								}

								// Move the file from the intermediary path to the destination path.
								if (!string.IsNullOrEmpty(strIntermediaryPath))
								{
									// For HL7, a clash at the destination picks a fresh name with
									// the same scheme as the upload step. Otherwise a clash only
									// blocks the move when bOverwrite is false. bContinue is then
									// taken from the connection state, so a drop during the name
									// search skips the move.
									bExists = sftp.Exists(strMoveToPath);
									if (bSendingHL7Messages)
									{
										// If we're sending a HL7 file, then we want to find a new name for it and not overwrite.
										int iDotIndex = strValidDestPath.IndexOf('.');
										while ((bExists) && (sftp.IsConnected))
										{
											// Create a new file name to try.
											if (iDotIndex >= 0)
											{
												strMoveToPath = string.Concat(new string[] { strDestPath, "/", strValidDestPath.Substring(0, iDotIndex), Guid.NewGuid().ToString(), StringResources.ReadString(2044), Path.GetExtension(strValidDestPath) });
											}
											else
											{
												strMoveToPath = string.Concat(new string[] { strDestPath, "/", Path.GetFileNameWithoutExtension(strValidDestPath), StringResources.ReadString(970), Guid.NewGuid().ToString(), StringResources.ReadString(2044), Path.GetExtension(strValidDestPath) });
											}

											// Recheck for existence.
											bExists = sftp.Exists(strMoveToPath);
										}
										bContinue = sftp.IsConnected;
									}
									else if ((bExists) && (!bOverwrite))
									{
										// Update the Error Message.
										bContinue = false;
										if (string.IsNullOrEmpty(strErrorMessage))
										{
											strErrorMessage = strGeneralError;
										}
										strErrorMessage = string.Concat(new string[] { strErrorMessage, "File already exists on SFTP server, skipping '", strMoveToPath, "'.", PF.vbCrLf() });
									}
									else if (bExists)
									{
										// Delete the existing target to allow for over-writing.
										try
										{
											sftp.DeleteFile(strMoveToPath);
										}
										catch (Exception ex)
										{
											bContinue = false;
											if (string.IsNullOrEmpty(strErrorMessage))
											{
												strErrorMessage = strGeneralError;
											}
											strErrorMessage = string.Concat(new string[] { strErrorMessage, "Error deleting file '", strMoveToPath, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex), PF.vbCrLf() });
										}
									}

									if (bContinue)
									{
										try
										{
											// If the move fails, the uploaded file stays in the
											// intermediary location and the entry gets no success
											// suffix.
											sftp.Get(strMoveFromPath).MoveTo(strMoveToPath);
										}
										catch (Exception ex)
										{
											bContinue = false;
											if (string.IsNullOrEmpty(strErrorMessage))
											{
												strErrorMessage = strGeneralError;
											}
											strErrorMessage = string.Concat(new string[] { strErrorMessage, StringResources.ReadString(9022), strMoveFromPath, StringResources.ReadString(11463), strMoveToPath, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex), PF.vbCrLf() });
										}
									}
								}

								// Mark the file as uploaded.
								if (bContinue)
								{
									// The success suffix is added only after the upload and any
									// move both succeeded.
									strFiles[iIndex] = strFiles[iIndex] + StringResources.ReadString(11498);
								}
							}
							else if (file1 != null)
							{
								// Release the local file that will not be uploaded.
								file1.Close();
								// Closes a file that was opened but then skipped because of a name
								// clash or a failed delete.
								file1 = null;
							}
						}
						if (!bContinue)
						{
							iFailCount++;
						}
					}
				}
				catch (Exception ex3)
				{
					// Files after the one that raised here get no suffix.
					iFailCount++;
					if (string.IsNullOrEmpty(strErrorMessage))
					{
						strErrorMessage = strGeneralError;
					}
					if ((!string.IsNullOrEmpty(strValidDestPath)) && (!string.IsNullOrEmpty(strWriteAwayPath)))
					{
						strErrorMessage = string.Concat(new string[] { strErrorMessage, StringResources.ReadString(11517), strValidDestPath, StringResources.ReadString(6366), strWriteAwayPath, StringResources.ReadString(821), MomentumTools.GetAllExceptionMessages(ex3), PF.vbCrLf() });
					}
					else
					{
						strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(11586), MomentumTools.GetAllExceptionMessages(ex3), PF.vbCrLf());
					}
				}
				finally
				{
					// Flush and close the local file.
					if (file1 != null)
					{
						file1.Flush();
						file1.Close();
					}
				}

				// Try to disconnect from the SFTP server.
				if (sftp.IsConnected)
				{
					try
					{
						sftp.Disconnect();
						// Both branches return. If the client is already disconnected, the using
						// block disposes it without an explicit disconnect.
						return;
					}
					catch (Exception ex)
					{
						// Unable to disconnect, log and ignore otherwise.
						if (string.IsNullOrEmpty(strErrorMessage))
						{
							strErrorMessage = strGeneralError;
						}
						strErrorMessage = string.Concat(strErrorMessage, StringResources.ReadString(11657), MomentumTools.GetAllExceptionMessages(ex), PF.vbCrLf());
						return;
					}
				}
			}
		}
	}
}
