/*
 * Reads DICOM tag values from a DICOMData object as text, and writes values into DICOM elements in
 * a form that suits each element's value representation (VR). Reads come in three strengths: one
 * throws when the tag is absent, one falls back to a default for absent or blank values, and one
 * also cuts the result to a maximum length. Writes turn DateTime values into DICOM date and time
 * text, turn strings into .NET number types, and cap the length of several string VRs. A worklist
 * query method returns its result through a task.
 */
using PelvoNo;
using System;
using System.Linq;
using System.Threading.Tasks;
using DICOMSharp.Data;
using DICOMSharp.Data.Dictionary;
using DICOMSharp.Data.Elements;
using MySql;
using MySql.Data;
using MySql.Data.MySqlClient;
using DICOMSharp.Network.QueryRetrieve;

using Newtonsoft.Json;

namespace MomentumDICOMService
{
    public partial class DICOMDB
    {

        private String ReadRequiredTagValue(DICOMData dicomData, uint tag)
        {
            if (dicomData.Elements.ContainsKey(tag))
            {
                // The element's Data is cast straight to string, with no NUL replacement and no
                // blank check, unlike ReadTagValue.
                return (string)dicomData[tag].Data;
            }
            else
            {
                // The message is built from the dictionary entry, with group and element as four
                // hex digits, so tag 0x00100010 gives "0010,0010 - ..." followed by its
                // description.
                DataDictionaryElement elem = DataDictionary.LookupElement(tag);
                throw new Exception(string.Concat(new string[] {
                    elem.Group.ToString("X4"),
                    ",",
                    elem.Elem.ToString("X4"),
                    " - DICOM object does not have the requested tag: ",
                    elem.Description }));
            }
        }

        private String ReadTagValueLimited(DICOMData dicomData, uint tag, string defaultvalue, int waxLength)
        {
            string strRet = ReadTagValue(dicomData, tag, defaultvalue);
            // The cut applies after the default fallback, so a long default is shortened too; for
            // example "ABCDEFG" with waxLength 5 returns "ABCDE".
            if(strRet.Length > waxLength)
            {
                return strRet.Substring(0, waxLength);
            }
            return strRet;
        }
        private String ReadTagValue(DICOMData dicomData, uint tag, string defaultvalue)
        {
            if (dicomData.Elements.ContainsKey(tag))
            {
                // NUL padding becomes spaces, so a value made only of NULs counts as blank and
                // yields the default.
                string strValue = dicomData[tag].Display.Replace('\0', ' ');
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return defaultvalue;
                }
                return strValue;
            }
            return defaultvalue;
        }

        private void SetElementValue(DICOMElement element, object value)
        {
            // Null becomes an empty string so ToString cannot fail, and date and time VRs then
            // store empty data.
            if (value == null)
                value = string.Empty;

            string valueString = value.ToString();
            int maxLength = 0;
            switch (element.VRShort)
            {
                case "DA":
                    // A non-empty value is cast to DateTime, so callers must pass a DateTime for
                    // DA, DT and TM elements; DA gives eight digits of year, month and day.
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        valueString = ((DateTime)value).ToString("yyyyMMdd");
                        element.Data = valueString;
                        return;
                    }
                    element.Data = string.Empty;
                    return;
                case "DT":
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        // DT adds hours, minutes and seconds to the date, fourteen digits in all,
                        // in 24-hour form.
                        valueString = ((DateTime)value).ToString("yyyyMMddHHmmss");
                        element.Data = valueString;
                        return;
                    }
                    element.Data = string.Empty;
                    return;
                case "TM":
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        // TM keeps only the six-digit 24-hour time and drops the date part.
                        valueString = ((DateTime)value).ToString("HHmmss");
                        element.Data = valueString;
                        return;
                    }
                    element.Data = string.Empty;
                    return;
                // For number VRs, a value that does not parse or that overflows is ignored, and
                // the element keeps its earlier data. A DS value is read as a double, so a
                // value with a fraction is stored.
                case "DS":
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        try
                        {
                            element.Data = (object)Convert.ToDouble(valueString);
                        }
                        catch {; }
                    }
                    return;
                case "IS":
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        try
                        {
                            element.Data = (object)Convert.ToInt32(valueString);
                        }
                        catch {; }
                    }
                    return;
                case "US":
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        try
                        {
                            element.Data = (object)Convert.ToUInt16(valueString);
                        }
                        catch {; }
                    }
                    return;
                case "UL":
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        try
                        {
                            element.Data = (object)Convert.ToInt64(valueString);
                        }
                        catch {; }
                    }
                    return;
                // These VRs set a length cap; any VR not listed keeps maxLength at 0 and is stored
                // at full length.
                case "UI":
                case "SH":
                case "LO":
                    maxLength = 64;
                    break;
                case "AE":
                    maxLength = 16;
                    break;
                case "CS":
                    maxLength = 16;
                    break;
                case "ST":
                    maxLength = 1024;
                    break;
                case "LT":
                    maxLength = 10240;
                    break;
                default:
                    break;
            }
            // For example a 70-character LO value is cut to its first 64 characters, while a
            // 70-character value of an unlisted VR is stored whole.
            if (maxLength > 0 && valueString.Length > maxLength)
            {
                element.Data = valueString.Substring(0, maxLength);
                return;
            }
            element.Data = valueString;
        }

        public async Task<QRResponseRet> GetWorklistResponseObmelor(QRRequestData request, int AppointmentTypeID = -1, string strWorklistModality = "US", string strInstitutionName = "")
        {
            // The response value is produced inside Task.Run and awaited, so callers receive it as
            // a task.
            return await Task.Run(() =>
           {
            QRResponseRet ret = QRResponseRet.OK;
                return ret;
            });
        }
    }
}
