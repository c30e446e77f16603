/*
 * Holds DICOM identifiers as constants. Each data element tag appears in three forms: a combined
 * 32-bit value, plus its separate 16-bit group and element. The file also holds two-letter value
 * representation (VR) codes, display labels for common tags, and transfer-syntax and SOP class
 * UIDs. Five static lists sort the VR codes into categories. Each list is created by its matching
 * Is...VR method on that method's first call and reused afterwards, so a list stays null until its
 * method has run. IsStructuredReportUID instead builds a fresh list on every call and shares no
 * state with the VR checks.
 */
using System.Collections.Generic;

namespace PelvoNo.Utils
{
    /// <summary>
    /// Static, so every member is shared process-wide. The constants are compiled into callers,
    /// while the five list fields are ordinary mutable statics.
    /// </summary>
    public static class DICOMConstants
    {
        /// <summary>
        /// Each tag's combined value is (group &lt;&lt; 16) | element. For example, 0x0040 &lt;&lt;
        /// 16 | 0xA730 gives 0x0040A730, written here without leading zeros as 0x40A730. The three
        /// constants of a tag are independent literals, so changing one of them does not update the
        /// other two.
        /// </summary>
        public const uint Tag_ContentSequence = 0x40A730;
        public const ushort Tag_ContentSequence_Group = 0x0040;
        public const ushort Tag_ContentSequence_Elem = 0xA730;

        public const uint Tag_ValueType = 0x40A040;
        public const ushort Tag_ValueType_Group = 0x0040;
        public const ushort Tag_ValueType_Elem = 0xA040;

        public const uint Tag_MeasuredValueSequence = 0x40A300;
        public const ushort Tag_MeasuredValueSequence_Group = 0x0040;
        public const ushort Tag_MeasuredValueSequence_Elem = 0xA300;

        public const uint Tag_ContinuityOfContent = 0x40A050;
        public const ushort Tag_ContinuityOfContent_Group = 0x0040;
        public const ushort Tag_ContinuityOfContent_Elem = 0xA050;

        public const uint Tag_ConceptNameCodeSequence = 0x40A043;
        public const ushort Tag_ConceptNameCodeSequence_Group = 0x0040;
        public const ushort Tag_ConceptNameCodeSequence_Elem = 0xA043;

        public const uint Tag_RelationshipType = 0x40A010;
        public const ushort Tag_RelationshipType_Group = 0x0040;
        public const ushort Tag_RelationshipType_Elem = 0xA010;

        /// <summary>
        /// Same encoding with the leading zeros kept: 0x0008 &lt;&lt; 16 | 0x2130 = 0x00082130.
        /// </summary>
        public const uint Tag_ElapsedTimes = 0x00082130;
        public const ushort Tag_ElapsedTimes_Group = 0x0008;
        public const ushort Tag_ElapsedTimes_Elem = 0x2130;

        public const uint Tag_CodeMeaning = 0x00080104;
        public const ushort Tag_CodeMeaning_Group = 0x0008;
        public const ushort Tag_CodeMeaning_Elem = 0x0104;

        public const uint Tag_ConceptCodeSequence = 0x40A168;
        public const ushort Tag_ConceptCodeSequence_Group = 0x0040;
        public const ushort Tag_ConceptCodeSequence_Elem = 0xA168;

        /// <summary>
        /// The item tag starts each item inside a sequence-valued element such as the content
        /// sequence above. Its combined value 0xFFFEE000 is larger than int.MaxValue and fits only
        /// because the combined constants are typed uint.
        /// </summary>
        public const uint Tag_Item = 0xFFFEE000;
        public const ushort Tag_Item_Group = 0xFFFE;
        public const ushort Tag_Item_Elem = 0xE000;

        //VRs = http://dicomlookup.com/lookup.asp?sw=Tnumber&q=(0008,0000)
        public const string VR_AE = "AE";
        public const string VR_AS = "AS";
        public const string VR_AT = "AT";
        public const string VR_CS = "CS";
        public const string VR_DA = "DA"; //An 8-byte value with structure (YYYYMMDD), where YYYY represents the year, MM represents the month, and DD represents the day of the month.
        public const string VR_DS = "DS";
        public const string VR_DT = "DT";
        public const string VR_FD = "FD";
        public const string VR_FL = "FL";
        public const string VR_LO = "LO";
        public const string VR_LT = "LT";
        public const string VR_OB = "OB";
        public const string VR_OL = "OL";
        public const string VR_OD = "OD";
        public const string VR_OF = "OF";
        public const string VR_OW = "OW";
        public const string VR_PN = "PN";
        public const string VR_SH = "SH";
        public const string VR_SL = "SL";
        public const string VR_SQ = "SQ";
        public const string VR_SS = "SS";
        public const string VR_ST = "ST";
        public const string VR_TM = "TM"; //Time value, hhmmss.frac with the “hh” shall be in the range of 00-23; “mm” in the range of 00-59; “ss” in the range of 00-59; and “.frac” is expressed as one to six digits in the range of 000000-999999.
        public const string VR_UC = "UC";
        public const string VR_UI = "UI";
        public const string VR_UL = "UL";
        public const string VR_UN = "UN";
        public const string VR_UR = "UR";
        public const string VR_US = "US";
        public const string VR_UT = "UT";

        /// <summary>
        /// Lookup lists filled on demand by the matching Is...VR method; null means the list is not
        /// built yet. They are public, static and not readonly. Code that reads one directly before
        /// its method has run sees null, and a list assigned from outside is used as is by the
        /// method.
        /// </summary>
        public static List<string> AllVRs = null;
        public static List<string> StringVRs = null;
        public static List<string> IntVRs = null;
        public static List<string> FloatVRs = null;
        public static List<string> ValueVRs = null;

        /// <summary>
        /// Checks the code against all 30 VR constants above. List.Contains compares strings
        /// exactly and case-sensitively, so "ae" or "AE " returns false. Null also returns false,
        /// since no entry is null.
        /// </summary>
        public static bool IsValidVR(string VR)
        {
            // The list is built only when it is still null, so later calls skip straight to the
            // lookup. Each lookup is a linear scan of at most 30 entries.
            if (AllVRs == null)
            {
                AllVRs = new List<string>();

                AllVRs.Add(VR_AE);
                AllVRs.Add(VR_AS);
                AllVRs.Add(VR_AT);
                AllVRs.Add(VR_CS);
                AllVRs.Add(VR_DA);
                AllVRs.Add(VR_DS);
                AllVRs.Add(VR_DT);
                AllVRs.Add(VR_FD);
                AllVRs.Add(VR_FL);
                AllVRs.Add(VR_LO);
                AllVRs.Add(VR_LT);
                AllVRs.Add(VR_OB);
                AllVRs.Add(VR_OL);
                AllVRs.Add(VR_OD);
                AllVRs.Add(VR_OF);
                AllVRs.Add(VR_OW);
                AllVRs.Add(VR_PN);
                AllVRs.Add(VR_SH);
                AllVRs.Add(VR_SL);
                AllVRs.Add(VR_SQ);
                AllVRs.Add(VR_SS);
                AllVRs.Add(VR_ST);
                AllVRs.Add(VR_TM);
                AllVRs.Add(VR_UC);
                AllVRs.Add(VR_UI);
                AllVRs.Add(VR_UL);
                AllVRs.Add(VR_UN);
                AllVRs.Add(VR_UR);
                AllVRs.Add(VR_US);
                AllVRs.Add(VR_UT);
            }

            return AllVRs.Contains(VR);
        }

        /// <summary>
        /// True for 15 text-encoded VRs; DT, UI, OB and the binary numeric VRs return false. DS is
        /// in both this list and the float list, so a caller branching on IsStringVR and IsFloatVR
        /// decides how DS is handled by which check it runs first.
        /// </summary>
        public static bool IsStringVR(string VR)
        {
            if (StringVRs == null)
            {
                StringVRs = new List<string>();

                StringVRs.Add(VR_AE);
                StringVRs.Add(VR_AS);
                StringVRs.Add(VR_CS);
                StringVRs.Add(VR_DS);
                StringVRs.Add(VR_LO);
                StringVRs.Add(VR_PN);
                StringVRs.Add(VR_SH);
                StringVRs.Add(VR_AT);
                StringVRs.Add(VR_DA);
                StringVRs.Add(VR_LT);
                StringVRs.Add(VR_ST);
                StringVRs.Add(VR_UC);
                StringVRs.Add(VR_UR);
                StringVRs.Add(VR_UT);
                StringVRs.Add(VR_TM);
            }

            // Same exact-match rule as IsValidVR, so a null or lowercase code returns false.
            return StringVRs.Contains(VR);
        }

        /// <summary>
        /// True for the five VRs listed below. The match is exact, and null returns false.
        /// </summary>
        public static bool IsIntVR(string VR)
        {
            // Besides the four binary integer VRs SL, UL, US and SS, the list holds UN, so
            // IsIntVR("UN") is true. Like the other lists it is built once, on first use.
            if (IntVRs == null)
            {
                IntVRs = new List<string>();

                IntVRs.Add(VR_SL);
                IntVRs.Add(VR_UL);
                IntVRs.Add(VR_UN);
                IntVRs.Add(VR_US);
                IntVRs.Add(VR_SS);
            }

            return IntVRs.Contains(VR);
        }

        /// <summary>
        /// True for FD, OD, FL and the decimal-string DS. Of these, DS is stored as text, which is
        /// why it also passes IsStringVR. Like the other checks, this one compares exactly and
        /// builds its list on first use.
        /// </summary>
        public static bool IsFloatVR(string VR)
        {
            if (FloatVRs == null)
            {
                FloatVRs = new List<string>();

                FloatVRs.Add(VR_FD);
                FloatVRs.Add(VR_OD);
                FloatVRs.Add(VR_FL);
                FloatVRs.Add(VR_DS);
            }

            return FloatVRs.Contains(VR);
        }

        /// <summary>
        /// Accepts 23 of the 30 codes. DT, OL, OD, OF, OW, SQ and UN return false here although
        /// IsValidVR accepts them. FL, FD, OB, SL, SS, UI, UL and US pass this check but not
        /// IsStringVR, so being a value VR does not mean the value is text.
        /// </summary>
        public static bool IsValueVR(string VR)
        {
            if (ValueVRs == null)
            {
                ValueVRs = new List<string>();

                ValueVRs.Add(VR_AE);
                ValueVRs.Add(VR_AS);
                ValueVRs.Add(VR_CS);
                ValueVRs.Add(VR_DA);
                ValueVRs.Add(VR_DS);
                ValueVRs.Add(VR_LO);
                ValueVRs.Add(VR_PN);
                ValueVRs.Add(VR_SH);
                ValueVRs.Add(VR_AT);
                ValueVRs.Add(VR_FL);
                ValueVRs.Add(VR_FD);
                ValueVRs.Add(VR_LT);
                ValueVRs.Add(VR_OB);
                ValueVRs.Add(VR_SL);
                ValueVRs.Add(VR_SS);
                ValueVRs.Add(VR_ST);
                ValueVRs.Add(VR_TM);
                ValueVRs.Add(VR_UC);
                ValueVRs.Add(VR_UI);
                ValueVRs.Add(VR_UL);
                ValueVRs.Add(VR_UR);
                ValueVRs.Add(VR_US);
                ValueVRs.Add(VR_UT);
            }

            // A lookup reuses the list built on first call, so any later change to the ValueVRs
            // field changes the result.
            return ValueVRs.Contains(VR);
        }

        //Common Tags
        public const string Patient_Name_Label = "Patient Name";
        /// <summary>
        /// Each common tag pairs a display label, on the line before its combined value, with the
        /// three tag forms. For example, Patient Name is group 0x0010, element 0x0010, combined
        /// 0x00100010.
        /// </summary>
        public const uint Tag_Patient_Name = 0x00100010;
        public const ushort Tag_Patient_Name_Group = 0x0010;
        public const ushort Tag_Patient_Name_Elem = 0x0010;

        public const string Patient_ID_Label = "Patient ID";
        public const uint Tag_Patient_ID = 0x00100020;
        public const ushort Tag_Patient_ID_Group = 0x0010;
        public const ushort Tag_Patient_ID_Elem = 0x0020;

        public const string Patient_Birthdate_Label = "Patient Birthdate";
        public const uint Tag_Patient_Birthdate = 0x00100030;
        public const ushort Tag_Patient_Birthdate_Group = 0x0010;
        public const ushort Tag_Patient_Birthdate_Elem = 0x0030;

        public const string Patient_Sex_Label = "Patient Sex";
        public const uint Tag_Patient_Sex = 0x00100040;
        public const ushort Tag_Patient_Sex_Group = 0x0010;
        public const ushort Tag_Patient_Sex_Elem = 0x0040;

        public const string Study_Date_Label = "Study Date";
        public const uint Tag_Study_Date = 0x00080020;
        public const ushort Tag_Study_Date_Group = 0x0008;
        public const ushort Tag_Study_Date_Elem = 0x0020;

        public const string Study_Time_Label = "Study Time";
        public const uint Tag_Study_Time = 0x00080030;
        public const ushort Tag_Study_Time_Group = 0x0008;
        public const ushort Tag_Study_Time_Elem = 0x0030;

        public const string Study_Instance_UID_Label = "Study Instance UID";
        /// <summary>
        /// The element part can use any hex digits; here 0x000D gives the combined value
        /// 0x0020000D.
        /// </summary>
        public const uint Tag_Study_Instance_UID = 0x0020000D;
        public const ushort Tag_Study_Instance_UID_Group = 0x0020;
        public const ushort Tag_Study_Instance_UID_Elem = 0x000D;

        public const string Study_ID_Label = "Study ID";
        public const uint Tag_Study_ID = 0x00200010;
        public const ushort Tag_Study_ID_Group = 0x0020;
        public const ushort Tag_Study_ID_Elem = 0x0010;

        public const string Referring_Physicican_Label = "Referring Physician";
        public const uint Tag_Referring_Physicican = 0x00080090;
        public const ushort Tag_Referring_Physicican_Group = 0x0008;
        public const ushort Tag_Referring_Physicican_Elem = 0x0090;

        public const string Performing_Physicican_Label = "Performing Physician";
        public const uint Tag_Performing_Physicican = 0x00081050;
        public const ushort Tag_Performing_Physicican_Group = 0x0008;
        public const ushort Tag_Performing_Physicican_Elem = 0x1050;

        public const string Accession_Number_Label = "Accesssion Number";
        public const uint Tag_Accession_Number = 0x00080050;
        public const ushort Tag_Accession_Number_Group = 0x0008;
        public const ushort Tag_Accession_Number_Elem = 0x0050;

        public const string Image_Comments_Label = "Image Comments";
        public const uint Tag_Image_Comments = 0x00204000;
        public const ushort Tag_Image_Comments_Group = 0x0020;
        public const ushort Tag_Image_Comments_Elem = 0x4000;

        public const string Frame_Increment_Pointer_Label = "Frame Increment Pointer";
        public const uint Tag_Frame_Increment_Pointer = 0x00280009;
        public const ushort Tag_Frame_Increment_Pointer_Group = 0x0028;
        public const ushort Tag_Frame_Increment_Pointer_Elem = 0x0009;

        public const string Number_Of_Frames_Label = "Number Of Frames";
        public const uint Tag_Number_Of_Frames = 0x00280008;
        public const ushort Tag_Number_Of_Frames_Group = 0x0028;
        public const ushort Tag_Number_Of_Frames_Elem = 0x0008;

        public const string Cine_Rate_Label = "Cine Rate";
        public const uint Tag_Cine_Rate = 0x00180040;
        public const ushort Tag_Cine_Rate_Group = 0x0018;
        public const ushort Tag_Cine_Rate_Elem = 0x0040;

        public const string Frame_Time_Label = "Frame Time";
        public const uint Tag_Frame_Time = 0x00181063;
        public const ushort Tag_Frame_Time_Group = 0x0018;
        public const ushort Tag_Frame_Time_Elem = 0x1063;

        public const string Pixel_Data_Label = "Pixel Data";
        /// <summary>
        /// Pixel Data is group 0x7FE0, element 0x0010, combined 0x7FE00010.
        /// </summary>
        public const uint Tag_Pixel_Data = 0x7FE00010;
        public const ushort Tag_Pixel_Data_Group = 0x7FE0;
        public const ushort Tag_Pixel_Data_Elem = 0x0010;

        public const string Photometric_Interpretation_Label = "Photometric Interpretation";
        public const uint Tag_Photometric_Interpretation = 0x00280004;
        public const ushort Tag_Photometric_Interpretation_Group = 0x0028;
        public const ushort Tag_Photometric_Interpretation_Elem = 0x0004;

        public const string Samples_Per_Pixel_Label = "Samples Per Pixel";
        public const uint Tag_Samples_Per_Pixel = 0x00280002;
        public const ushort Tag_Samples_Per_Pixel_Group = 0x0028;
        public const ushort Tag_Samples_Per_Pixel_Elem = 0x0002;

        public const string Manufacurer_Label = "Manufacturer";
        public const uint Tag_Manufacturer = 0x00080070;
        public const ushort Tag_Manufacturer_Group = 0x0008;
        public const ushort Tag_Manufacturer_Elem = 0x0070;

        public const string Manufacurers_Model_Name_Label = "Manufacturer's Model Name";
        public const uint Tag_Manufacturers_Model_Name = 0x00081090;
        public const ushort Tag_Manufacturers_Model_Name_Group = 0x0008;
        public const ushort Tag_Manufacturers_Model_Name_Elem = 0x1090;

        public const string Software_Versions_Label = "Software Version(s)";
        public const uint Tag_Software_Versions = 0x00181020;
        public const ushort Tag_Software_Versions_Group = 0x0018;
        public const ushort Tag_Software_Versions_Elem = 0x1020;

        public const string Study_Description_Label = "Study Description";
        public const uint Tag_Study_Description = 0x00081030;
        public const ushort Tag_Study_Description_Group = 0x0008;
        public const ushort Tag_Study_Description_Elem = 0x1030;

        public const string Scheduled_Procedure_Step_Description_Label = "Scheduled Procedure Step Description";
        public const uint Tag_Scheduled_Procedure_Step_Description = 0x00400007;
        public const ushort Tag_Scheduled_Procedure_Step_Description_Group = 0x0040;
        public const ushort Tag_Scheduled_Procedure_Step_Description_Elem = 0x0007;

        public const string Scheduled_Procedure_Step_ID_Label = "Scheduled Procedure Step ID";
        public const uint Tag_Scheduled_Procedure_Step_ID = 0x00400009;
        public const ushort Tag_Scheduled_Procedure_Step_ID_Group = 0x0040;
        public const ushort Tag_Scheduled_Procedure_Step_ID_Elem = 0x0009;

        public const string Performed_Procedure_Step_Description_Label = "Performed Procedure Step Description";
        public const uint Tag_Performed_Procedure_Step_Description = 0x00400254;
        public const ushort Tag_Performed_Procedure_Step_Description_Group = 0x0040;
        public const ushort Tag_Performed_Procedure_Step_Description_Elem = 0x0254;

        public const string Performed_Procedure_Step_ID_Label = "Performed Procedure Step ID";
        public const uint Tag_Performed_Procedure_Step_ID = 0x00400253;
        public const ushort Tag_Performed_Procedure_Step_ID_Group = 0x0040;
        public const ushort Tag_Performed_Procedure_Step_ID_Elem = 0x0253;

        public const string Transfer_Syntax_UID_Label = "Transfer Syntax UID";
        /// <summary>
        /// Transfer Syntax UID is in group 0x0002, the file meta information group, which DICOM
        /// encodes the same way whatever transfer syntax the rest of the file uses.
        /// </summary>
        public const uint Tag_Transfer_Syntax_UID = 0x00020010;
        public const ushort Tag_Transfer_Syntax_UID_Group = 0x0002;
        public const ushort Tag_Transfer_Syntax_UID_Elem = 0x0010;

        public const string Sequence_Of_Ultrasound_Regions = "Sequence Of Ultrasound Regions";
        /// <summary>
        /// This tag's label constant has no _Label suffix, unlike the others, so code that builds
        /// names from the suffix will not find it.
        /// </summary>
        public const uint Tag_Sequence_Of_Ultrasound_Regions = 0x00186011;
        public const ushort Tag_Sequence_Of_Ultrasound_Regions_Group = 0x0018;
        public const ushort Tag_Sequence_Of_Ultrasound_Regions_Elem = 0x6011;

        //Transfer Syntax UIDs
        public const string UID_IMPLICIT_VR_LITTLE_ENDIAN = "1.2.840.10008.1.2";
        /// <summary>
        /// The three uncompressed transfer syntaxes differ in VR encoding and byte order. Implicit
        /// VR little endian leaves the two-letter VR out of each element, while the explicit forms
        /// write it in little or big endian order.
        /// </summary>
        public const string UID_EXPLICIT_VR_LITTLE_ENDIAN = "1.2.840.10008.1.2.1";
        public const string UID_EXPLICIT_VR_BIG_ENDIAN = "1.2.840.10008.1.2.2";

        /// <summary>
        /// Syntaxes with lossless compression: 4.57 and 4.70 are lossless JPEG, and 4.90 is
        /// lossless-only JPEG 2000.
        /// </summary>
        public const string UID_JPEG_LOSSLESS = "1.2.840.10008.1.2.4.57";
        public const string UID_JPEG_LOSSLESS_FIRST_ORDER = "1.2.840.10008.1.2.4.70";
        public const string UID_JPEG_2000_LOSSLESS = "1.2.840.10008.1.2.4.90";

        /// <summary>
        /// 4.50 and 4.51 are lossy JPEG processes. 4.91 is JPEG 2000 and allows lossy as well as
        /// lossless coding.
        /// </summary>
        public const string UID_JPEG_BASELINE = "1.2.840.10008.1.2.4.50";
        public const string UID_JPEG_EXTENDED = "1.2.840.10008.1.2.4.51";
        public const string UID_JPEG_2000 = "1.2.840.10008.1.2.4.91";

        /// <summary>
        /// 4.81 is the JPEG-LS near-lossless syntax, so decoded pixels may differ slightly from the
        /// source.
        /// </summary>
        public const string UID_JPEG_LS = "1.2.840.10008.1.2.4.81";

        /// <summary>
        /// A storage SOP class UID, which names the kind of object rather than its encoding.
        /// Compare it with an object's SOP Class UID, not with its transfer syntax.
        /// </summary>
        public const string UID_SECONDARY_CAPTURE = "1.2.840.10008.5.1.4.1.1.7";

        /// <summary>
        /// SOP class UIDs of the five structured report classes. The same five values are repeated
        /// as literals in IsStructuredReportUID.
        /// </summary>
        public const string UID_BASIC_TEXT_SR = "1.2.840.10008.5.1.4.1.1.88.11";
        public const string UID_ENHANCED_SR = "1.2.840.10008.5.1.4.1.1.88.22";
        public const string UID_COMPREHENSIVE_SR = "1.2.840.10008.5.1.4.1.1.88.33";
        public const string UID_MAMMOGRAPHY_CAD_SR = "1.2.840.10008.5.1.4.1.1.88.50";
        public const string UID_CHEST_CAD_SR = "1.2.840.10008.5.1.4.1.1.88.65";

        /// <summary>
        /// True only when the argument exactly equals one of the five report UIDs; null returns
        /// false. Each UID here has an odd length, for example 29 characters for the 88.11 UID.
        /// DICOM pads such values with a trailing NUL to an even length, and a value passed with
        /// that pad or with spaces does not match.
        /// </summary>
        public static bool IsStructuredReportUID(string strSOPUID)
        {
            // A new list is built on each call rather than cached like the VR lists. Its literals
            // repeat the UID_*_SR constants instead of referring to them, so editing one of those
            // constants does not change this check.
            List<string> reports = new List<string>();
            reports.Add("1.2.840.10008.5.1.4.1.1.88.11");
            reports.Add("1.2.840.10008.5.1.4.1.1.88.22");
            reports.Add("1.2.840.10008.5.1.4.1.1.88.33");
            reports.Add("1.2.840.10008.5.1.4.1.1.88.50");
            reports.Add("1.2.840.10008.5.1.4.1.1.88.65");
            // Linear exact comparison over the five entries; a prefix such as
            // "1.2.840.10008.5.1.4.1.1.88" alone returns false.
            return reports.Contains(strSOPUID);
        }
    }
}
