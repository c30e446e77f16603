/*
 * Static helpers for a Windows Forms viewer that guard the user settings file, restart the process
 * with administrator rights, patch the per-user configuration with membership, role and service
 * client sections, and take the user through cloud customer and clinic activation with dialogs.
 * Settings.Default is the shared state. SavePrefsFile copies the per-user config to a backup path
 * before saving. CheckSettings builds the same path to restore that copy when the config no longer
 * parses; failing that, it deletes the config and resets the settings to defaults.
 * RestartElevatedIfNeedBe saves a restarting flag through SavePrefsFile before it launches the
 * elevated copy, and ApplyAppConfigChangesIfNeeded ends the current process after saving any
 * change it makes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Text;
using System.Web.Configuration;
using System.Web.Security;
using System.Windows.Forms;
using PelvoNo;
using PelvoNo.Cloud;
using PelvoNo.Constants;
using PelvoNo.Logging;
using PelvoNo.Licensing;
using MomentumViewer.Properties;

namespace MomentumViewer
{
	public static class Utils
	{
		public static Icon			videoIcon;

		public static Bitmap		greenCheckImageBrightest;
		public static Bitmap		greenCheckImageBrighter7;
		public static Bitmap		greenCheckImageBrighter6;
		public static Bitmap		greenCheckImageBrighter5;
		public static Bitmap		greenCheckImageBrighter4;
		public static Bitmap		greenCheckImageBrighter3;
		public static Bitmap		greenCheckImageBrighter2;
		public static Bitmap		greenCheckImageBrighter1;
		public static Bitmap		greenCheckImageDarkest;
		public static Bitmap[]		greenCheckImages;
	
		public static Bitmap		redCrossImageBrightest;
		public static Bitmap		redCrossImageBrighter7;
		public static Bitmap		redCrossImageBrighter6;
		public static Bitmap		redCrossImageBrighter5;
		public static Bitmap		redCrossImageBrighter4;
		public static Bitmap		redCrossImageBrighter3;
		public static Bitmap		redCrossImageBrighter2;
		public static Bitmap		redCrossImageBrighter1;
		public static Bitmap		redCrossImageDarkest;
		public static Bitmap[]		redCrossImages;
		
		/// <summary>
		/// Values returned by CheckSettings. The last three members have no explicit value, so they
		/// take 4, 5 and 6 after ResetToDefault = 3; CheckSettings itself only yields Success,
		/// Failure, RestoredFromBackup or ResetToDefault.
		/// </summary>
		public enum CheckSettingsResult
		{
			Success = 0,
			Failure = 1,
			RestoredFromBackup = 2,
			ResetToDefault = 3,
			CheckSettings_MissingLicense,
			CheckSettings_MissingDatabaseSettings,
			CheckSettings_InvalidArguments
		}

		/// <summary>
		/// Holds the combined delegate of every handler added through FloatingHeartBeat;
		/// CryptoLicenseTools receives this whole delegate rather than single handlers.
		/// </summary>
		static LogicNP.CryptoLicensing.FloatingHeartBeatHandler floatingHeartBeat;

		/// <summary>
		/// The floating licence's heartbeat: its handlers are kept, and 006's CryptoLicenseTools
		/// hands them to the licence once InitTools has made it (AttachFloatingHeartBeat).
		/// </summary>
		public static event LogicNP.CryptoLicensing.FloatingHeartBeatHandler FloatingHeartBeat
		{
			// Attaching after each add means the delegate handed over includes every handler added
			// so far; with two subscribers, the second add passes both.
			add { floatingHeartBeat += value; AttachFloatingHeartBeat(); }
			remove { floatingHeartBeat -= value; }
		}

		/// <summary>
		/// Sends the combined delegate as it stands at call time; it is null while no handler has
		/// been added.
		/// </summary>
		public static void AttachFloatingHeartBeat()
		{
			CryptoLicenseTools.SetStandardFloatingHeartBeatHandler(floatingHeartBeat);
		}

		public static void SaveSettings()
		{
			// Saves the settings straight away, without the backup copy that SavePrefsFile makes
			// first.
			Settings.Default.Save();
		}

		/// <summary>
		/// Adds a dated line to the viewer's log file (appSettings LogPath, else the temporary
		/// folder).
		/// </summary>
		public static void WriteLogFile(string text)
		{
			// An empty or missing LogPath setting falls back to the user's temporary folder, so
			// logging works without any configuration.
			string folder = APPSettings.Get("LogPath");
			if (string.IsNullOrEmpty(folder))
				folder = Path.GetTempPath();
			// CreateDirectory does nothing when the folder exists, and AppendAllText creates
			// MomentumViewer.log on first use. Each call opens and closes the file and writes one
			// line stamped with local time in year-month-day hour:minute:second form.
			Directory.CreateDirectory(folder);
			File.AppendAllText(Path.Combine(folder, "MomentumViewer.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
		}

		[DllImport("kernel32.dll")]
		private static extern uint GetSystemDirectory([Out] StringBuilder sb, uint uSize);

		[DllImport("shell32.dll")]
		private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner,
														  [Out] StringBuilder lpszPath,
														  int nFolder,
														  bool fCreate);

		/// <summary>
		/// Folder of the running executable; TestUserPrefsFile copies a checked preferences file
		/// into it.
		/// </summary>
		public static string AppPath()
		{
			return Application.StartupPath;
		}

		/// <summary>
		/// Starts a second copy of this executable through the shell and reports true as soon as
		/// the process has started, without waiting for it; false when the shell refuses.
		/// </summary>
		private static bool TryRestartElevatedHelper(string[] args = null)
		{
			bool bResult = false;

			//Create a process info object
			ProcessStartInfo info = new ProcessStartInfo();

			//this does the trick of launching this app elevated
			info.UseShellExecute = true;
			info.WorkingDirectory = Environment.CurrentDirectory;
			info.FileName = Application.ExecutablePath;
			// The runas verb is only honoured through the shell, which is why UseShellExecute is
			// set above; Windows then shows its elevation prompt.
			info.Verb = "runas";

			// Arguments are joined with single spaces, so {"a", "b"} becomes "a b"; null args
			// starts the copy with no arguments.
			if (args != null)
			{
				//create arguments out of incoming args
				info.Arguments = string.Join(Constants.SPACE.ToString(), args);
			}

			try
			{
				//run a new elevated process of this exe
				Process proc = Process.Start(info);
				bResult = true;
			}
			//can be thrown if User Account Control is disabled or if user declines elevation to run as administrator
			catch (System.ComponentModel.Win32Exception exWin32)
			{
				bResult = false;

				// A declined elevation prompt ends here silently with false; other Win32 errors
				// are shown to the user and also give false.
				if (!exWin32.Message.ToLower().Contains("the operation was canceled by the user"))
				{
					DialogResult dlgResult = MessageBox.Show("Error Starting App: " + exWin32.Message);
				}
			}

			return bResult;
		}

		/// <summary>
		/// Guards against restart loops. The elevated copy always receives NO_RESTART_ELEVATED_ARG,
		/// and a process that already carries it warns and returns false instead of starting yet
		/// another copy.
		/// </summary>
		public static bool TryRestartElevated(string[] args = null)
		{
			bool bResult;

			if (args != null)
			{
				//if we are in a vs debug env and aren't restarting elevated
				if (args.Contains(Constants.NO_RESTART_ELEVATED_ARG))
				{
					DialogResult dlgResult = MessageBox.Show(string.Format(Constants.RUNNING_IN_VS_ELEVATED_FAIL_TO_RESTART_ELEVATED_MSG, Process.GetCurrentProcess().ProcessName), Constants.WARNING_MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					bResult = false;
					return bResult;
				}
				else
				{
					// Copies the incoming arguments and adds the marker at the end, e.g. {"x",
					// "y"} becomes {"x", "y", marker}.
					string[] modifiedArgs = new string[args.Length + 1];
					Array.Copy(args, modifiedArgs, args.Length);
					modifiedArgs[args.Length] = Constants.NO_RESTART_ELEVATED_ARG;

					bResult = TryRestartElevatedHelper(modifiedArgs);
				}

			}
			else
			{
				// With no arguments, the new copy receives only the marker.
				bResult = TryRestartElevatedHelper(new string[] { Constants.NO_RESTART_ELEVATED_ARG });
			}

			return bResult;
		}

		/// <summary>
		/// Does nothing for a process already running as administrator. Otherwise, unless the user
		/// cancels the prompt, it records the restart in settings and starts the elevated copy with
		/// the given or current command-line arguments. It exits this application when that start
		/// succeeded and bExitApp is true.
		/// </summary>
		public static bool RestartElevatedIfNeedBe(bool bPrompt = true, bool bExitApp = true, string[] args = null)
		{
			bool bResult = false;

			if (WindowsAccountUtils.IsAdministrator())
			{
				bResult = false;
			}
			else
			{
				bool bRestart = true;
				// Check if we need to prompt before attempting to restart elevated 
				if (bPrompt)
				{
					// Button2 makes Cancel the default, so pressing Enter declines elevation.
					DialogResult result = MessageBox.Show(null, "This application requires you to have Administrator access.  Would you like to give this application Administrator access?", "Elevation required", MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
					bRestart = (result == DialogResult.OK);
				}

				if (bRestart)
				{
					// Set and saved before the new process starts, so that the elevated copy can
					// read RestartingElevated from the saved settings.
					Settings.Default.RestartingElevated = true;
					SavePrefsFile();

					if (args == null)
					{
						args = Environment.GetCommandLineArgs();
					}

					//shut down app if required  
					if (TryRestartElevated(args) && bExitApp)
					{
						// Application.Exit ends the message loop and returns to the caller; it
						// does not stop the process at once.
						Application.Exit();
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Accepts a preferences file only if it exists, has at least one line that is not blank or
		/// whitespace, and can be copied over any same-named file in the executable's folder; any
		/// other outcome returns false.
		/// </summary>
		public static bool TestUserPrefsFile(string prefsFile)
		{
			bool bResult = File.Exists(prefsFile);

			if (bResult)
			{
				bool bFileEmpty = true;
				StreamReader file = new StreamReader(prefsFile);

				try
				{
					// Reading stops at the first non-blank line, so a large file is not read to
					// its end once content is found.
					while (!file.EndOfStream && bFileEmpty)
					{
						if (!string.IsNullOrWhiteSpace(file.ReadLine()))
						{
							bFileEmpty = false;
						}
					}
				}

				finally
				{
					if (file != null)
					{
						file.Close();
					}
				}

				if (!bFileEmpty) //everything seems good with the file so copy it over
				{
					try
					{
						// Overwrite is true, so an existing copy in the application folder is
						// replaced; any copy error becomes false.
						File.Copy(prefsFile, Path.Combine(AppPath(), Path.GetFileName(prefsFile)), true);
					}
					catch
					{
						bResult = false;
					}
				}
				else
				{
					bResult = false;
				}
			}

			return bResult;
		}

		public static void SavePrefsFile()
		{
			// Path of the per-user configuration file that Settings.Default writes to.
			Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
			// CheckSettings builds the backup path with this same expression, so the two must stay
			// in step for a restore to find the copy.
			string backup = Path.GetDirectoryName(config.FilePath) + Constants.BACKUP_EXT;

			if (File.Exists(config.FilePath))
			{
				// The last good file is copied aside before saving, so a save that leaves no file
				// behind can be undone below.
				File.Copy(config.FilePath, backup, true);
			}

			Settings.Default.Save();

			if (!File.Exists(config.FilePath))
			{
				// restore the last good copy if there is one
				if (File.Exists(backup))
				{
					File.Copy(backup, config.FilePath, true);
					return;
				}

				FileInfo fi = new FileInfo(config.FilePath);
				FileSystemWatcher watcher = new FileSystemWatcher(fi.Directory.FullName, fi.Name);
				File.Delete(config.FilePath);
				if (File.Exists(config.FilePath))
				{
					watcher.WaitForChanged(WatcherChangeTypes.Deleted);
				}
			}
		}

		public static bool IsStringEmpty(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		public static void ShowPelvoNoError()
		{
			// Shows the last error text and title held in Globals; they are read, not cleared.
			DialogResult dlgResult = MessageBox.Show(null, Globals.strLastErrorMessage, Globals.strLastErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Shows a modal InputBoxForm, and bPasswordPrompt is handed to the form. The text is
		/// returned only on OK; any other result gives an empty string. bCancelPressed is true only
		/// for Cancel itself, so a dialog closed another way returns empty with bCancelPressed
		/// false.
		/// </summary>
		public static string InputBox(string strQuestion, string strTitle, string strDefaultText, out bool bCancelPressed, bool bPasswordPrompt = false)
		{
			InputBoxForm frm = new InputBoxForm();
			frm.Data(strQuestion, strTitle, strDefaultText, bPasswordPrompt);
			DialogResult mbResult = frm.ShowDialog(); 
			string strResult = ((mbResult == DialogResult.OK) ? frm.Value : string.Empty);
			bCancelPressed = (mbResult == DialogResult.Cancel);
			
			return strResult;
		}

		public static string GetSpecialFolderPath(Environment.SpecialFolder specialFolder)
		{
			string s = Environment.GetFolderPath(specialFolder);

			return s;
		}

		/// <summary>
		/// Calls the Win32 API with a 260-character buffer, the classic MAX_PATH, and returns the
		/// text written into it.
		/// </summary>
		public static string WindowsSystemDirectory()
		{
			StringBuilder path = new StringBuilder(260);
			uint res = GetSystemDirectory(path, 260);
			return path.ToString();
		}

		public static void SetCertificateValidationCallback()
		{
			//Enable self generated certificates:
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
		}

		public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			string sLogMsg = "SSL certificate is not valid";
			LogUtils.Instance.Write(LogLevel.Error, sLogMsg);

			if (Globals.InvalidCertificatePromptEnabled)
			{
				if (MessageBox.Show("An SSL certificate is not valid." + Environment.NewLine + "Continue?", "SSL Error", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
				{
					return true;
				}
				return false;
			}
				
			return false;
		}

		/// <summary>
		/// Makes sure the per-user configuration holds membership and role sections plus a WCF
		/// client binding and endpoint. If anything had to change, the file is saved, a new
		/// instance of the executable is started and the current process is killed. A true return
		/// therefore only happens when that restart fails. Configuration errors are shown in a
		/// message box, and the flag reached so far is returned.
		/// </summary>
		public static bool ApplyAppConfigChangesIfNeeded()
		{
			bool bUpdateConfigFile = false;

			try
			{
				// Reading Membership.Provider loads the membership configuration; a null provider,
				// a provider with another name, or any exception while reading it all mark the
				// file for update.
				MembershipProvider local_MembershipProvider = Membership.Provider;
				if (local_MembershipProvider != null)
				{
					if (local_MembershipProvider.Name != ConfigMembershipConsts.CONFIG_DEFAULT_MEMERSHIPSECTION)
					{
						bUpdateConfigFile = true;
					}
				}
				else
				{
					bUpdateConfigFile = true;
				}
			}
			catch
			{
				bUpdateConfigFile = true;
			}

			try
			{
				Configuration localConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
				ServiceModelSectionGroup serviceModel;
				BindingsSection local_bindingsSection;

				if (bUpdateConfigFile)
				{
					ConfigurationSectionGroup system_ServiceModel_SectionGroup = localConfig.SectionGroups[ConfigConsts.CONFIG_SERVICEMODEL_SECTION_GROUP_TAG];
					if (system_ServiceModel_SectionGroup == null)
					{
						system_ServiceModel_SectionGroup = new ConfigurationSectionGroup();
						localConfig.SectionGroups.Add(ConfigConsts.CONFIG_SERVICEMODEL_SECTION_GROUP_TAG, system_ServiceModel_SectionGroup);
					}
			
					MembershipSection local_MemberShipSection = localConfig.GetSection(ConfigConsts.MEMBERSHIP_SECTION_NAME) as MembershipSection;
					if (local_MemberShipSection == null)
					{
						local_MemberShipSection = new MembershipSection();
						system_ServiceModel_SectionGroup.Sections.Add(ConfigConsts.CONFIG_MEMBERSHIP_TAG_SUFFIX, local_MemberShipSection);
					}

					// The default provider is set each time this branch runs, whether the section
					// was found or created.
					local_MemberShipSection.DefaultProvider = ConfigMembershipConsts.CONFIG_DEFAULT_MEMERSHIPSECTION;
					ProviderSettings local_ProviderSettings = local_MemberShipSection.Providers[local_MemberShipSection.DefaultProvider];
					if (local_ProviderSettings == null)
					{
						local_ProviderSettings = new ProviderSettings();
						local_ProviderSettings.Name = ConfigMembershipConsts.CONFIG_DEFAULT_MEMERSHIPSECTION;
						local_ProviderSettings.Type = ConfigConsts.PROVIDER_SYSTEM_WEB_PROVIDERS_MEMBER;

						local_MemberShipSection.Providers.Add(local_ProviderSettings);
					}

					RoleManagerSection local_RoleManagerSection = localConfig.GetSection(ConfigConsts.ROLE_MANAGER_SECTION_NAME) as RoleManagerSection;
					if (local_RoleManagerSection == null)
					{
						local_RoleManagerSection = new RoleManagerSection();
						localConfig.Sections.Add(ConfigConsts.CONFIG_ROLEMANAGER_TAG, local_RoleManagerSection);

					}
            
					// Role management is switched on and pointed at the default role provider. A
					// provider entry is added only when none exists under that name, and a new
					// entry gets the application name parameter.
					local_RoleManagerSection.DefaultProvider = ConfigConsts.PROVIDER_DEFAULT_ROLE;
					local_RoleManagerSection.Enabled = true;

					ProviderSettings local_RoleManagerProviderSettings = local_RoleManagerSection.Providers[local_RoleManagerSection.DefaultProvider];
					if (local_RoleManagerProviderSettings == null)
					{
						local_RoleManagerProviderSettings = new ProviderSettings();
						local_RoleManagerProviderSettings.Name = ConfigConsts.PROVIDER_DEFAULT_ROLE;
						local_RoleManagerProviderSettings.Type = ConfigConsts.PROVIDER_SYSTEM_WEB_PROVIDERS_ROLE;
						local_RoleManagerProviderSettings.Parameters[ConfigRoleManagerConsts.SETTING_APPLICATIONNAME] = Constants.MOMENTUM;

						local_RoleManagerSection.Providers.Add(local_RoleManagerProviderSettings);
					}
				}

				// The service model checks run even when membership was fine; each missing piece
				// sets the update flag.
				serviceModel = ServiceModelSectionGroup.GetSectionGroup(localConfig);
				if (serviceModel == null)
				{
					serviceModel = new ServiceModelSectionGroup();
					localConfig.SectionGroups.Add(ConfigConsts.SYSTEM_SECTIONGROUPH_TYPE_SERVICEMODEL, serviceModel);
					bUpdateConfigFile = true;
				}

				local_bindingsSection = serviceModel.Bindings;
				if (local_bindingsSection == null)
				{
					local_bindingsSection = new BindingsSection();
					serviceModel.Sections.Add(ConfigConsts.SYSTEM_SECTIONN_TYPE_BINDINGS, local_bindingsSection);
					bUpdateConfigFile = true;
				}

				// Only an empty BasicHttpBinding list gets the default binding; any existing
				// binding, whatever its name, is left alone.
				if (local_bindingsSection.BasicHttpBinding.Bindings.Count == 0)
				{
					BasicHttpBindingElement local_BasicHttpBindingElem = new BasicHttpBindingElement();
					local_BasicHttpBindingElem.Name = ConfigBasicHttpBindingConsts.BSICHTTP_BINDINGS_NAME;
					// 2147483647 is int.MaxValue, so received messages of up to about 2 GB are
					// accepted, and transfer is streamed rather than buffered.
					local_BasicHttpBindingElem.MaxReceivedMessageSize = 2147483647;
					local_BasicHttpBindingElem.TransferMode = TransferMode.Streamed;
					local_BasicHttpBindingElem.MessageEncoding = WSMessageEncoding.Text;
					local_BasicHttpBindingElem.AllowCookies = true;
					// Transport security means the endpoint address must use https.
					local_BasicHttpBindingElem.Security.Mode = BasicHttpSecurityMode.Transport;
					local_BasicHttpBindingElem.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;

					local_bindingsSection.BasicHttpBinding.Bindings.Add(local_BasicHttpBindingElem);
					bUpdateConfigFile = true;
				}

				if (serviceModel.Client == null)
				{
					ClientSection local_ClientSection = new ClientSection();
					serviceModel.Sections.Add(ConfigConsts.CONFIG_CLIENT_SECTION_SERVICEMODEL, local_ClientSection);
					bUpdateConfigFile = true;
				}

				// Serves both an existing Client section and the one just added above.
				if (serviceModel.Client.Endpoints.Count == 0)
				{
					ChannelEndpointElementCollection local_ChannelEndPointElemColl = serviceModel.Client.Endpoints;
					ChannelEndpointElement local_ChannelEndpointElem = new ChannelEndpointElement();
					local_ChannelEndpointElem.Name = ConfigBasicHttpBindingConsts.BSICHTTP_BINDINGS_NAME;
					local_ChannelEndpointElem.Binding = ConfigBasicHttpBindingConsts.CONFIG_BINDINGS_NAMESPACE_BASICHTTP;
					local_ChannelEndpointElem.Contract = ConfigConsts.CONFIG_CONTRACT;
					// BindingConfiguration names the binding element added above, so the endpoint
					// uses its size, transfer and security settings.
					local_ChannelEndpointElem.BindingConfiguration = ConfigBasicHttpBindingConsts.BSICHTTP_BINDINGS_NAME;

					local_ChannelEndPointElemColl.Add(local_ChannelEndpointElem);
					bUpdateConfigFile = true;
				}

				if (bUpdateConfigFile)
				{
					// Modified mode writes only the settings that changed.
					localConfig.Save(ConfigurationSaveMode.Modified);
					try
					{
						// The new process reads the saved file at start-up, and killing this one
						// ends the method without a return. If starting or killing fails, the
						// empty catch lets the method return true.
						Process proc = Process.Start(Application.ExecutablePath);
						Process.GetCurrentProcess().Kill();
					}
					catch
					{
					}
				}
			}
			catch (Exception ex)
			{
				DialogResult bRes = MessageBox.Show("Initialisation Error - Exception is: " + ex.Message);
			}

			return bUpdateConfigFile;
		}

		/// <summary>
		/// Makes sure Settings.Default holds a valid cloud customer ID and clinic ID. It checks
		/// each stored ID with the service, asks the user for names through dialogs when needed,
		/// and creates customer or clinic records when none is found. Returns false when a service
		/// call fails or the user cancels, and true once both IDs are settled; changes stay in
		/// Settings.Default in memory and are not saved here.
		/// </summary>
		public static bool CreateCloudCustomerAndClinicIfNeedBe(CloudUtils myCloudUtils)
		{
			bool bCancel;

			// Primary : Check that our customer ID is still known - if not then recreate the customer
			//
			if (Settings.Default.MyCustomerID != Guid.Empty)
			{
				string primaryCustomerDescription;
				bool bPrimaryCustomerExists;
				// RequestAssignment returning false is a service failure and aborts; returning
				// true with the customer absent leads to recreating it under the stored name.
				if (myCloudUtils.RequestAssignment(Settings.Default.MyCustomerID, out primaryCustomerDescription, out bPrimaryCustomerExists))
				{
					if (!bPrimaryCustomerExists)
					{
						Guid guidReturnedCustomerID;
						if (myCloudUtils.CreateCustomer(Settings.Default.MyCustomerName, out guidReturnedCustomerID))
						{
							Settings.Default.MyCustomerID = guidReturnedCustomerID;
						}
						else
						{
							DialogResult mbDRes = MessageBox.Show(Constants.CUSTOMER_LICENS_ASSIGN_FAILED + ": " + Globals.strLastErrorMessage);
							return false;
						}
					}
					else if (string.IsNullOrEmpty(primaryCustomerDescription) || (primaryCustomerDescription.ToLower() == Constants.REVOKED_CODE_MSG))
					{
						// An empty description or the revoked code clears the ID, so the next
						// block asks the service for a fresh one.
						Settings.Default.MyCustomerID = Guid.Empty;
					}
				}
				else
				{
					MessageBox.Show(Constants.CUSTOMER_LICENS_ASSIGN_FAILED + ": " + Globals.strLastErrorMessage);
					return false;
				}
			}

			// Secondary : Check if we have a customer ID - if not then get one for the customer name
			//
			if ((Settings.Default.MyCustomerID == Guid.Empty) ||
				(Settings.Default.MyCustomerName.ToLower() == Constants.REVOKED_CODE_MSG))
			{
				// When the stored name is the revoked code, the user must type a replacement in a
				// masked input box; cancelling stops activation.
				if (Settings.Default.MyCustomerName.ToLower() == Constants.REVOKED_CODE_MSG)
				{
					string CustomerDescriptionUser;
					CustomerDescriptionUser = InputBox(
														Constants.REQUEST_CUSTOMER_ID + ":",
														"Customer Activation",
														string.Empty,
														out bCancel,
														true);
					if (bCancel)
					{
						return false;
					}

					Settings.Default.MyCustomerName = CustomerDescriptionUser;
				}

				Guid guidReturnedCustomerIDSecondary;
				// Looks up the customer ID for the name, whether it was stored or just typed.
				if (myCloudUtils.RequestCustomerAssignment(Settings.Default.MyCustomerName, out guidReturnedCustomerIDSecondary))
				{
					Settings.Default.MyCustomerID = guidReturnedCustomerIDSecondary;
				}
				else
				{
					DialogResult mbDRes = MessageBox.Show(Constants.CUSTOMER_LICENS_ASSIGN_FAILED + ": " + Globals.strLastErrorMessage);
					return false;
				}
			}

			// Primary - Check that our clinic ID is still known - if not then notify and forget it
			//
			if (Settings.Default.MyClinicID != Guid.Empty)
			{
				string ClinicDescription;
				bool bClinicExists;
				// Unlike the customer check, a failed clinic request is not an error here; the
				// stored ID is kept and the method moves on.
				if (myCloudUtils.RequestClinicAssignment(Settings.Default.MyClinicID, out ClinicDescription, out bClinicExists))
				{
					if (!bClinicExists)
					{
						string[] sDefClinicMessageBoxItems = {
																Constants.REQUEST_CLINIC_ID_CLINIC_DOES_NOT_EXIST_1,
																Settings.Default.MyClinicName,
																Constants.REQUEST_CLINIC_ID_CLINIC_DOES_NOT_EXIST_2,
																Settings.Default.MyClinicID.ToString(),
																Constants.REQUEST_CLINIC_ID_CLINIC_DOES_NOT_EXIST_3
															  };
						MessageBox.Show(string.Concat(sDefClinicMessageBoxItems));
						// The clinic name is kept, so the search below can look for it again.
						Settings.Default.MyClinicID = Guid.Empty;
					}
					else if (string.IsNullOrEmpty(ClinicDescription) || (ClinicDescription.ToLower() == Constants.REVOKED_FIXBASE64))
					{
						Settings.Default.MyClinicID = Guid.Empty;
					}
				}
			}

			// Secondary : Check if we have a clinic ID - if not then find or create one for the clinic name
			//
			if ((Settings.Default.MyClinicID == Guid.Empty) ||
				(Settings.Default.MyClinicName.ToLower() == Constants.REVOKED_FIXBASE64)
			   ) 
			{
				// Repeats until a clinic is confirmed, the search finds nothing or fails, or the
				// user cancels. After the user answers No, bPromptForClinicName makes the next
				// pass ask for a new name instead of reusing the stored one.
				bool bSearchAgain = true;
				bool bPromptForClinicName = false;
				string ClinicDescriptionUser;
				List<KeyValuePair<Guid, string>> clinics;

				do
				{
					if ((Settings.Default.MyClinicName.ToLower() == Constants.REVOKED_FIXBASE64) | bPromptForClinicName)
					{
						ClinicDescriptionUser = InputBox(
															Constants.REQUEST_CLINIC_ID + ":",
															"Clinic Activation",
															string.Empty,
															out bCancel,
															true);
						// Blank or whitespace input is treated like Cancel.
						if (bCancel || string.IsNullOrEmpty(ClinicDescriptionUser.Trim()))
						{
							return false;
						}
					}
					else
					{
						ClinicDescriptionUser = Settings.Default.MyClinicName;
					}

					// No matches and a failed search both end the loop with the ID still empty,
					// which leads to creating a clinic under the last name used.
					if (myCloudUtils.FindClinicsByName(ClinicDescriptionUser, out clinics))
					{
						if (clinics.Any())
						{
							int iSelectedClinic = -1;
							if (clinics.Count > 1)
							{
								// With several matches the user picks one; closing the picker
								// without OK abandons activation.
								ListBoxPickerForm frmPicker = new ListBoxPickerForm();
								frmPicker.Data("Select Clinic", "More than one clinic matches the name '" + ClinicDescriptionUser + "'. Please select the clinic to use.");
								frmPicker.SetItems(clinics);
								if (frmPicker.ShowDialog() == DialogResult.OK)
								{
									iSelectedClinic = frmPicker.SelectedIndex;
								}
								else
								{
									return false;
								}
							}
							else if (clinics.Count == 1)
							{
								iSelectedClinic = 0;
							}

							// An index of -1, as when the picker reports no selection, ends the
							// loop, and a new clinic is created with this name.
							if (iSelectedClinic != -1)
							{
								// Yes stores the clinic, No searches again with a new name, and
								// Cancel or closing the box abandons activation.
								DialogResult res = MessageBox.Show(null, "The following clinic was found. Is this the clinic you want to use?" + Environment.NewLine + Environment.NewLine + clinics[iSelectedClinic].Value, "Confirm Clinic", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
								if (res == DialogResult.Yes)
								{
									bSearchAgain = false;
									Settings.Default.MyClinicID = clinics[iSelectedClinic].Key;
									Settings.Default.MyClinicName = clinics[iSelectedClinic].Value;
								}
								else if (res == DialogResult.No)
								{
									bPromptForClinicName = true;
								}
								else
								{
									return false;
								}
							}
							else
							{
								bSearchAgain = false;
							}
						}
						else
						{
							bSearchAgain = false;
						}
					}
					else
					{
						bSearchAgain = false;
					}
				} while (bSearchAgain);

				// Reached after the loop when no existing clinic was chosen; the clinic is created
				// under the customer ID settled above.
				if (Settings.Default.MyClinicID == Guid.Empty)
				{
					Guid guidReturnedClinicID;
					if (myCloudUtils.CreateClinic(Settings.Default.MyCustomerID, ClinicDescriptionUser, out guidReturnedClinicID))
					{
						Settings.Default.MyClinicID = guidReturnedClinicID;
						Settings.Default.MyClinicName = ClinicDescriptionUser;
					}
					else
					{
						MessageBox.Show(Constants.CLINIC_LICENS_ASSIGN_FAILED + ": " + Globals.strLastErrorMessage);
						return false;
					}
				}
			}
			
			// that's the lot
			return true;
		}

		/// <summary>
		/// Strong means 8 to 16 characters inclusive, with at least one upper-case letter, one
		/// lower-case letter and one numeric character; other characters are allowed but not
		/// required. "Abcdefg1" passes, and "abcdefg1" fails for lack of upper case. Null, empty or
		/// 17-character input fails.
		/// </summary>
		public static bool IsPasswordStrong(string strPassword)
		{
			bool bResult = false;

			if (!string.IsNullOrEmpty(strPassword))
			{
				bResult = true;
			}

			if (bResult)
			{
				// Length is checked first; out-of-range input skips the scan and leaves all three
				// flags false.
				bool bLengthOK = (((strPassword.Length >= 8) && (strPassword.Length <= 16)) ? true : false);
				bool bUpperCaseFound = false;
				bool bLowerCaseFound = false;
				bool bNumberFound = false;

				if (bLengthOK)
				{
					char[] chArray = strPassword.ToCharArray();
					for (int i = 0; i < strPassword.Length; i++)
					{
						char ch = chArray[i];
						// The else-if chain counts each character once, in the first category it
						// matches; char.IsNumber also accepts non-ASCII digits and other numeric
						// characters such as fractions.
						if (char.IsUpper(ch))
						{
							bUpperCaseFound = true;
						}
						else if (char.IsLower(ch))
										 {
											 bLowerCaseFound = true;
										 }
										 else if (char.IsNumber(ch))
													{
														bNumberFound = true;
													}
				  }
				}
				bResult = (bLengthOK && bUpperCaseFound && bLowerCaseFound && bNumberFound);
			}

			return bResult;
		}

		/// <summary>
		/// Builds a code of random letters from a through i, at least four characters long:
		/// iMinRequiredCodeLength 2 gives four letters, and 6 gives six.
		/// </summary>
		public static string GeneratePinCode(int iMinRequiredCodeLength = 4)
		{
			string[] strCharArray = { "a", "b", "c", "d", "e", "f", "g", "h", "i" };
			string strCode = string.Empty;

			int iCodeLength = (iMinRequiredCodeLength < 4) ? 4 : iMinRequiredCodeLength;
			using (RandomNumberGenerator rndGenerator = RandomNumberGenerator.Create())
			{
				byte[] randomBytes = new byte[4];
				for (int i = 0; i < iCodeLength; i++)
				{
					rndGenerator.GetBytes(randomBytes);
					// Each character reads four fresh bytes from the cryptographic generator as a
					// UInt32 and reduces it modulo 9; a value of 23 gives index 23 % 9 = 5, the
					// letter "f".
					strCode += strCharArray[BitConverter.ToUInt32(randomBytes, 0) % (uint)strCharArray.Length];
				}
			}
			return strCode;
		}

		/// <summary>
		/// Opens the per-user configuration to see whether it parses. If it does not, the file
		/// named in the error is repaired, first from the backup that SavePrefsFile keeps,
		/// otherwise by deleting it and resetting Settings.Default. When no file name is known or
		/// the file is gone, nothing is changed and Success is returned.
		/// </summary>
		public static CheckSettingsResult CheckSettings()
		{
			CheckSettingsResult result = CheckSettingsResult.Success;

			try
			{
				Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
			}
			catch (ConfigurationErrorsException ex)
			{
				string settingsFile = string.Empty;
				if (!string.IsNullOrEmpty(ex.Filename))
				{
					settingsFile = ex.Filename;
				}
				else
				{
					// The file name may be given only on an inner ConfigurationErrorsException;
					// just one level is searched.
					ConfigurationErrorsException innerEx = ex.InnerException as ConfigurationErrorsException;
					if (innerEx != null)
					{
						if (!string.IsNullOrEmpty(innerEx.Filename))
						{
							settingsFile = innerEx.Filename;
						}
					}
				}

				if (!string.IsNullOrEmpty(settingsFile) && File.Exists(settingsFile))
				{
					string backup = Path.GetDirectoryName(settingsFile) + Constants.BACKUP_EXT;
					if (File.Exists(backup))
					{
						// try the last good copy first
						try
						{
							File.Copy(backup, settingsFile, true);
							Settings.Default.Reload();
							result = CheckSettingsResult.RestoredFromBackup;
						}
						catch
						{
							result = CheckSettingsResult.Failure;
						}

						// A backup that failed to restore is deleted before the settings file
						// itself.
						if (result != CheckSettingsResult.RestoredFromBackup)
						{
							FileInfo fiBackup = new FileInfo(backup);
							FileSystemWatcher backupWatcher = new FileSystemWatcher(fiBackup.Directory.FullName, fiBackup.Name);
							File.Delete(backup);
							// Deletion can stay pending while another handle has the file open.
							// The watcher, created before the delete so no event is missed, blocks
							// until the deletion is reported.
							if (File.Exists(backup))
							{
								backupWatcher.WaitForChanged(WatcherChangeTypes.Deleted);
							}
						}
					}

					if (result != CheckSettingsResult.RestoredFromBackup)
					{
						FileInfo fi = new FileInfo(settingsFile);
						FileSystemWatcher watcher = new FileSystemWatcher(fi.Directory.FullName, fi.Name);
						File.Delete(settingsFile);
						if (File.Exists(settingsFile))
						{
							watcher.WaitForChanged(WatcherChangeTypes.Deleted);
						}

						try
						{
							// Reset returns the settings to their default values, and Reload then
							// rereads them; an exception in either step gives Failure.
							Settings.Default.Reset();
							result = CheckSettingsResult.ResetToDefault;
						}
						catch
						{
							result = CheckSettingsResult.Failure;
						}

						if (result == CheckSettingsResult.ResetToDefault)
						{
							try
							{
								Settings.Default.Reload();
							}
							catch
							{
								result = CheckSettingsResult.Failure;
							}
						}
					}
				}
			}

			return result;
		}

	}
}
