/*
 * Saves the control panel's settings by writing values from this form's controls, and fields of
 * advancedForm and hl7AdvancedForm, into several key/value groups under one section, using
 * StringValueWriter, BoolValueWriter and IntValueWriter. SaveControlPanelSettings drives the work.
 * It reads each group name from ResourceStrings, checks the group with KeyValueChecker, and passes
 * it to CacheKey when absent before writing. IsExportExtension and SaveEmrFlags serve the last
 * group, where the first matching branch picks which block of resource integers becomes the eight
 * flags named by EmrFlagKeys. Any exception is logged and becomes the return value instead of
 * propagating.
 */
using System;
using System.Security;

using System.Windows.Forms;
using Helpers;

namespace MomentumControlPanel
{
	public partial class ControlPanelMainForm : System.Windows.Forms.Form	{

		/// <summary>
		/// Resource string ids of the eight value names written by SaveEmrFlags. Position i pairs
		/// with the resource integer at firstValueId + 4 * i, so reordering entries changes which
		/// flag value lands under which name. The last entry, 3541, is out of numeric order, and
		/// that position matters.
		/// </summary>
		private static readonly int[] EmrFlagKeys = { 3399, 3447, 3479, 3573, 3627, 3651, 3679, 3541 };

		/// <summary>
		/// True only when two conditions hold. The value EpsilonHolder gives for
		/// exportExtensionComboBox must equal what ProfileHandle returns for that combo's
		/// SchemaStub and the resource string nameId. That value must also differ from the resource
		/// integer excludedId. Both halves read the combo at call time, so the result follows its
		/// current state.
		/// </summary>
		private bool IsExportExtension(int nameId, int excludedId) {
			return EpsilonHolder.Get(exportExtensionComboBox) == ProfileHandle.Get(SchemaStub.Get(exportExtensionComboBox), ResourceStrings.ReadString(nameId))
				&& EpsilonHolder.Get(exportExtensionComboBox) != ResourceData.ReadInt32(excludedId);
		}

		/// <summary>
		/// Writes one boolean per entry of EmrFlagKeys into the given group, each true when its
		/// resource integer is nonzero. The integers are read with a stride of 4. For firstValueId
		/// 1028, i = 0 reads 1028 and i = 7 reads 1028 + 28 = 1056, ending just before 1060, the
		/// excludedId tested by the next branch.
		/// </summary>
		private void SaveEmrFlags(string sRegSection, string sRegGroup, int firstValueId) {
			for (int i = 0; i < EmrFlagKeys.Length; i++) {
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(EmrFlagKeys[i]), ResourceData.ReadInt32(firstValueId + 4 * i) != 0);
			}
		}

		/// <summary>
		/// Has three possible results. It returns the value seeded from resource integer 1016 when
		/// every write completes. It returns resource integer 1020 when the first group can neither
		/// be found nor created, and resource integer 1344 after any exception. Groups are handled
		/// in a fixed order and share the section read from resource string 211. Values already
		/// written stay in place when a later write throws.
		/// </summary>
		private bool SaveControlPanelSettings() {
			bool bSuccess = ResourceData.ReadInt32(1016) != 0;
			try {
				string sRegSection;
				string sRegGroup;
				bool bExists;

				sRegSection = ResourceStrings.ReadString(211);
				sRegGroup = ResourceStrings.ReadString(314);
				// The first group must exist before anything is written. KeyValueChecker is asked
				// first, and CacheKey is tried only when it reports absence. A second false ends
				// the method early, without logging.
				bExists = KeyValueChecker.Invoke(sRegSection, sRegGroup);
				if (!bExists)
					bExists = CacheKey.Invoke(sRegSection, sRegGroup);
				if (!bExists)
					return ResourceData.ReadInt32(1020) != 0;

				// String values are taken from text boxes and combos through RegistryMarker, and
				// boolean values from check boxes through BoolBoxer. Each value is stored under
				// the name read from its resource string id.
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(815), RegistryMarker.Get(folderPathTextBox));
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(836), RegistryMarker.Get(imagesPerPageComboBox));
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(874), RegistryMarker.Get(exportUncPathTextBox));
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(897), RegistryMarker.Get(backupPathTextBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(949), BoolBoxer.Get(ecwOptionCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(986), BoolBoxer.Get(stitchedExportCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1029), BoolBoxer.Get(cernerOptionCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1086), BoolBoxer.Get(cineExportCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1131), BoolBoxer.Get(epicAlsoCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1174), BoolBoxer.Get(hl7CernerCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1205), BoolBoxer.Get(hl7EpicCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1238), BoolBoxer.Get(hl7AllscriptsCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1281), BoolBoxer.Get(obmelorMdpCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1324), BoolBoxer.Get(exportEmbeddedCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1357), BoolBoxer.Get(exportAllExceptReportCheckBox));
				// Unlike the JPEG setting, which stores the EpsilonHolder value directly, the TIFF
				// compression value goes through two steps before being stored as an integer. It
				// is first passed to SignalKey with the combo's SchemaStub, then to CacheTag.
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1461), CacheTag.Invoke(SignalKey.Get(SchemaStub.Get(tiffCompressionComboBox), EpsilonHolder.Get(tiffCompressionComboBox))));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1494), BoolBoxer.Get(misysOptionCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1527), BoolBoxer.Get(nextGenOptionCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1568), BoolBoxer.Get(epicEmbeddedCheckBox));
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1625), EpsilonHolder.Get(jpegCompressionComboBox));
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1650), EpsilonHolder.Get(hl7AppTitleComboBox));
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1683), RegistryMarker.Get(pdfPaperSizeComboBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1714), BoolBoxer.Get(hl7EnabledCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1735), BoolBoxer.Get(sftpUseUploadSettingsCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1764), BoolBoxer.Get(subfoldersCheckBox));
				// This value comes from a field of hl7AdvancedForm rather than a control on this
				// form. It is written into the first group alongside the control values.
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1904), hl7AdvancedForm.m_AlwaysCreateMessages);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1809), BoolBoxer.Get(pdfForwardingCheckBox));
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1842), BoolBoxer.Get(centricityOptionCheckBox));
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1873), RegistryMarker.Get(obmelorMaxLengthTextBox));
				// From here the first group stores fields held by advancedForm rather than
				// controls. They save whatever that form last placed in those fields.
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1978), advancedForm.m_ExportDelayInMinutes);
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2007), advancedForm.m_AutoLogoutThresholdInMinutes);
				// Value name 1951 is used twice: here for m_TimerInterval and in the next group
				// for m_GuardianInterval. The two stay separate because they are written to
				// different groups.
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1951), advancedForm.m_TimerInterval);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2064), advancedForm.m_ExportYearMonthFolders);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2115), advancedForm.m_OverwriteExistingExports);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2164), advancedForm.m_ThumbCreation);
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2205), advancedForm.m_ThumbWidth);
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2226), advancedForm.m_ThumbHeight);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2249), advancedForm.m_IgnoreArchivedFlag);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2286), advancedForm.m_IgnoreExportedFlag);
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2323), advancedForm.m_ExportDateFormat);
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5817), advancedForm.m_ExportTimeFormat);
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2387), advancedForm.m_ExportedFilesFieldDelimiter);
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2434), advancedForm.m_ExportedFilesPersonNameDelimiter);
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2499), advancedForm.m_ExportDescFields);
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2532), advancedForm.m_ExportNamingPreset);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2569), advancedForm.m_UseClownPDF);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2592), advancedForm.m_CropClinicalCine);
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2625), advancedForm.m_ActivityLogPath);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2656), advancedForm.m_EnforcePasswordPolicy);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2699), advancedForm.m_HidePatientInfo);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2730), advancedForm.m_DebugMode);
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2749), advancedForm.m_PDFMaxFileSize);
				StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2778), advancedForm.m_WebProxyServer);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2807), advancedForm.m_BGRFlip);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2822), advancedForm.m_UseFoDicom);
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2843), advancedForm.m_CineFrameBatchSize);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(2880), advancedForm.m_ShowCineConversionProgress);

				// Second group: the section is kept and only the group name changes. Here the
				// result of CacheKey is not stored, and the three writes below are made without
				// checking it.
				sRegGroup = ResourceStrings.ReadString(2933);
				bExists = KeyValueChecker.Invoke(sRegSection, sRegGroup);
				if (!bExists)
					CacheKey.Invoke(sRegSection, sRegGroup);
				IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(1951), advancedForm.m_GuardianInterval);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3004), advancedForm.m_WatchdogEnabled);
				BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3021), BoolBoxer.Get(obmelorEnabledCheckBox));

				sRegGroup = ResourceStrings.ReadString(3054);
				bExists = KeyValueChecker.Invoke(sRegSection, sRegGroup);
				if (!bExists)
					bExists = CacheKey.Invoke(sRegSection, sRegGroup);
				// The third group is written only when it exists and isValidating is set. The
				// department and practice IDs also require isBusy, while modality and appointment
				// type are written either way inside this branch. lastArchivePath and
				// activityLogText come from fields, not controls.
				if (bExists && isValidating) {
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3159), lastArchivePath);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3180), activityLogText);
					if (isBusy) {
						StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3201), RegistryMarker.Get(obmelorDepartmentIdTextBox));
						StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3222), RegistryMarker.Get(obmelorPracticeIdTextBox));
					}
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3247), RegistryMarker.Get(obmelorModalityTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5850), RegistryMarker.Get(obmelorAppointmentTypeTextBox));
				}

				// This group is only made to exist, and no value is written to it. Its bExists
				// result is overwritten by the check for the next group.
				sRegGroup = ResourceStrings.ReadString(5883);
				bExists = KeyValueChecker.Invoke(sRegSection, sRegGroup);
				if (!bExists)
					bExists = CacheKey.Invoke(sRegSection, sRegGroup);

				// Last group: everything below is skipped when the group can neither be found nor
				// created. No error is logged in that case, and the seeded result is still
				// returned.
				sRegGroup = ResourceStrings.ReadString(3299);
				bExists = KeyValueChecker.Invoke(sRegSection, sRegGroup);
				if (!bExists)
					bExists = CacheKey.Invoke(sRegSection, sRegGroup);
				if (bExists) {
					// The branches are tested in order, and the first whose IsExportExtension
					// holds picks the flag block. For example, if 3426 fails and 3466 matches,
					// SaveEmrFlags reads 1064 through 1092. When none match, the block starting at
					// 1312 is used, so every run reaching this chain writes one set of eight
					// flags.
					if (IsExportExtension(3426, 1024))
						SaveEmrFlags(sRegSection, sRegGroup, 1028);
					else if (IsExportExtension(3466, 1060))
						SaveEmrFlags(sRegSection, sRegGroup, 1064);
					else if (IsExportExtension(3502, 1096))
						SaveEmrFlags(sRegSection, sRegGroup, 1100);
					else if (IsExportExtension(3560, 1132))
						SaveEmrFlags(sRegSection, sRegGroup, 1136);
					else if (IsExportExtension(3598, 1168))
						SaveEmrFlags(sRegSection, sRegGroup, 1172);
					else if (IsExportExtension(3642, 1204))
						SaveEmrFlags(sRegSection, sRegGroup, 1208);
					else if (IsExportExtension(3668, 1240))
						SaveEmrFlags(sRegSection, sRegGroup, 1244);
					else if (IsExportExtension(3700, 1276))
						SaveEmrFlags(sRegSection, sRegGroup, 1280);
					else
						SaveEmrFlags(sRegSection, sRegGroup, 1312);

					// The remaining values of this group follow the flags. They mix control values
					// with fields of hl7AdvancedForm.
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3715), RegistryMarker.Get(emrSystemComboBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3846), RegistryMarker.Get(activityLogPathTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3863), RegistryMarker.Get(pdfReportPathTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3880), RegistryMarker.Get(archivePathTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3915), RegistryMarker.Get(exportPathTextBox2));
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3950), BoolBoxer.Get(enableRecordCheckBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3987), RegistryMarker.Get(sftpDestinationTextBox));
					// The port up-down value becomes the stored integer through ValueAccessor and
					// then ValueEncoder. The images-per-page up-down further down is stored the
					// same way.
					IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4004), ValueEncoder.Invoke(ValueAccessor.Get(sftpPortUpDown)));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4021), RegistryMarker.Get(sftpPortTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4038), RegistryMarker.Get(sftpPasswordTextBox));
					// The password text is stored as typed under one name. ChannelSentinel then
					// turns it into a SecureString, and the result of RequestToken for that
					// SecureString is stored under another name. The finally block passes the
					// SecureString to ProfileSentinel even when the write throws, and skips that
					// step when ChannelSentinel returned null.
					SecureString sftpSecret = ChannelSentinel.Invoke(RegistryMarker.Get(sftpPasswordTextBox));
					try {
						StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4055), RequestToken.Invoke(sftpSecret));
					} finally {
						if (sftpSecret != null)
							ProfileSentinel.Get(sftpSecret);
					}
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4090), RegistryMarker.Get(fileTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4127), RegistryMarker.Get(hl7ExtensionTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4152), RegistryMarker.Get(institutionNameTextBox));
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4208), BoolBoxer.Get(limitCheckBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4267), RegistryMarker.Get(ageTextBox));
					IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4300), ValueEncoder.Invoke(ValueAccessor.Get(imagesPerPageUpDown)));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4333), RegistryMarker.Get(unitTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4366), RegistryMarker.Get(sizeTextBox));
					// Same two-step pattern as the password. The sizeTextBox text is stored
					// directly, then stored again via SecureString and RequestToken under a second
					// name, with ProfileSentinel called in the finally.
					SecureString sizeSecret = ChannelSentinel.Invoke(RegistryMarker.Get(sizeTextBox));
					try {
						StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4399), RequestToken.Invoke(sizeSecret));
					} finally {
						if (sizeSecret != null)
							ProfileSentinel.Get(sizeSecret);
					}
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4450), RegistryMarker.Get(reportNameTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4503), RegistryMarker.Get(webUrlTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4560), RegistryMarker.Get(pathTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4611), RegistryMarker.Get(reportTemplateComboBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3806), RegistryMarker.Get(configPathTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3819), RegistryMarker.Get(exportPathTextBox));
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4193), RegistryMarker.Get(sftpUserTextBox));
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3740), BoolBoxer.Get(exportEmbeddedCheckBox2));
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(3769), BoolBoxer.Get(hl7SftpGlobalCheckBox));
					// The values from here to the end of the group come from hl7AdvancedForm
					// fields. They reflect what that form last stored, not controls on this form.
					IntValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4662), hl7AdvancedForm.m_HL7MaxLen);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4675), hl7AdvancedForm.m_PatientIDAsSSN);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4704), hl7AdvancedForm.m_GloballyUniqueMessageFileNames);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4765), hl7AdvancedForm.m_UniversalServiceIDField);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4812), hl7AdvancedForm.m_UniversalServiceIDValue);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4859), hl7AdvancedForm.m_OrderingProviderField);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4902), hl7AdvancedForm.m_OrderingProviderValue);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(4945), hl7AdvancedForm.m_AssignedPatientLocationField);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5002), hl7AdvancedForm.m_AssignedPatientLocationValue);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5059), hl7AdvancedForm.m_PlacerOrderField);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5092), hl7AdvancedForm.m_FillerOrderField);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5125), hl7AdvancedForm.m_GenerateFillerOrder);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5190), hl7AdvancedForm.m_GenerateOrderNumbers);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5245), hl7AdvancedForm.m_ORCOBRFixedSeqNo);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5278), hl7AdvancedForm.m_ORCOBRSeqNoPrefix);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5313), hl7AdvancedForm.m_ImageLabel);
					StringValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5334), hl7AdvancedForm.m_ReportLabel);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5357), hl7AdvancedForm.m_DebugHL7);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5374), hl7AdvancedForm.m_DebugSplitExports);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5409), hl7AdvancedForm.m_EMReClinicalOBR);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5440), hl7AdvancedForm.m_EMReClinicalOBX);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5471), hl7AdvancedForm.m_ExportEmbeddedZEF);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5506), hl7AdvancedForm.m_ResultMsgMDM);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5531), hl7AdvancedForm.m_IncludeTXA);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5552), hl7AdvancedForm.m_ValidateDataFields);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5589), hl7AdvancedForm.m_AssumeFemale);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5614), hl7AdvancedForm.m_RequirePatientSex);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5649), hl7AdvancedForm.m_RequireRefPhysician);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5688), hl7AdvancedForm.m_RequireAccessionNum);
					BoolValueWriter.Invoke(sRegSection, sRegGroup, ResourceStrings.ReadString(5727), hl7AdvancedForm.m_RequireStudyDesc);
				}
			} catch (System.Exception e) {
				// Any exception from a name lookup or a write lands here, and all later writes are
				// skipped. The result is replaced by resource integer 1344. MessageFormatter
				// builds a message from resource string 5996 and the text from ExceptionDescriber,
				// and that message is passed to ErrorLogger.
				bSuccess = ResourceData.ReadInt32(1344) != 0; ErrorLogger.Invoke(MessageFormatter.Invoke(ResourceStrings.ReadString(5996), ExceptionDescriber.Get(e)));
			}
			// Returns the seeded value from resource integer 1016 unless the catch replaced it.
			// The early exit for a missing first group returns earlier and never reaches this
			// line.
			return (bSuccess);
		}
	}
}
