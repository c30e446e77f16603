/*
 * Loads a DICOM file with DICOMSharp, finds elements by tag with a depth-first walk that descends
 * into sequence items, and turns selected values into "label, delimiter, value" lines in one of
 * two flat-file layouts; those lines can then be placed on a spreadsheet according to a text
 * config. LoadDICOMFile must succeed first, because the search and demographics methods return
 * nothing until both the file path and the parsed data are set. The search methods share private
 * fields (target tag, address bound, nesting level, found element). SearchForElement resets them
 * before each walk and ProcessElement reads and writes them, so one instance cannot run two
 * searches at once. ExportToExcel does nothing until LoadExcelConfig has supplied a non-empty
 * config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DICOMSharp.Data;
using DICOMSharp.Data.Tags;
using DICOMSharp.Data.Elements;
using PelvoNo.Constants;
using MomentumGuardianLib;
using GemBox.Spreadsheet;

namespace PelvoNo.Utils
{
    public partial class DICOMSR
    {
        /// <summary>
        /// The viewer's mappings of report fields, kept with the report it reads.
        /// </summary>
        public string[] SRMappings;

        #region Enumerations
        /// <summary>
        /// Chooses the output layout in GetDICOMDemographics: Momentum uses the registered tag list
        /// with per-tag formatting, and GE uses a fixed list of group/element pairs written as
        /// read. Each layout also takes a different entry of the delimiter table.
        /// </summary>
        public enum SRFlatFileFormat { Momentum, GE };
        #endregion

        #region Private Variables
        // DICOM file
        private DICOMSharp.Data.DICOMData     m_currDICOMData   = null;
        /// <summary>
        /// Together with m_currDICOMData this marks the loaded state; a failed load clears both,
        /// and the search and demographics methods check both before doing any work.
        /// </summary>
        private string                        m_DICOMFilePath   = String.Empty;

        // element search
        private uint                          m_end_code_seq;
        /// <summary>
        /// Full 32-bit tag to match in ProcessElement. It is nonzero only for a full-tag search,
        /// and then m_group and m_element are zero.
        /// </summary>
        private ushort                        m_group;
        /// <summary>
        /// A zero here tells ProcessElement that the search is not by group/element, so a
        /// group/element search for element number 0 falls through to the other modes.
        /// </summary>
        private ushort                        m_element;
        /// <summary>
        /// Consulted only when neither tag target is set. Once a walk passes this address,
        /// ProcessElement stops descending, because it treats larger addresses as lying beyond the
        /// target.
        /// </summary>
        private long                          m_prevSQAddress;
        /// <summary>
        /// When nonzero, a tag match counts only if its address is greater than this value.
        /// GetNextElementInSQ uses this bound to skip past an occurrence already found.
        /// </summary>
        private long                          m_currSQAddress;
        /// <summary>
        /// Sequence depth of the current walk. On a hit the decrement in ProcessElement is skipped,
        /// so the field keeps the depth of the found element; GetLevelElement reports it.
        /// </summary>
        private int                           m_currLevel;
        /// <summary>
        /// Result slot for the recursive walk: each level of ProcessElement returns as soon as this
        /// is non-null.
        /// </summary>
        private DICOMElement                  m_foundElement;
        /// <summary>
        /// Last sequence element entered during the walk.
        /// </summary>
        private DICOMElement                  m_ptrSQElement;
        /// <summary>
        /// Element returned by the most recent search.
        /// </summary>
        private DICOMElement                  m_ptrElement;

        // caching
        private String[]                      m_inputExcelConfig;
        /// <summary>
        /// Label-to-text map filled by GetDICOMTags at load time. It captures only tags that are
        /// already in m_DICOMDemographicTags at that moment.
        /// </summary>
        private Dictionary<string, string>    m_DICOMSRFields = new Dictionary<string, string>();
        /// <summary>
        /// Tag code to output label for the Momentum layout. GetDICOMDemographics fills it once,
        /// and it is also passed to GetDICOMTags during a load.
        /// </summary>
        private Dictionary<uint, string>      m_DICOMDemographicTags = new Dictionary<uint, string>();
        /// <summary>
        /// Set after the Momentum tags are registered. Dictionary.Add throws on a duplicate key, so
        /// a second registration pass would fail.
        /// </summary>
        private bool                          m_bConfigDemographic = false;
        private bool                          m_bCScalarBefore = false;
        #endregion

        #region Public Methods
        /// <summary>
        /// All state comes from the field initialisers; the config and the file are supplied by
        /// separate calls.
        /// </summary>
        public DICOMSR ()
        {
        }

        /// <summary>
        /// Keeps a private copy of the config lines, so later changes to the caller's array do not
        /// affect ExportToExcel. A null argument throws inside Count().
        /// </summary>
        public void LoadExcelConfig (String[] inputExcelConfig)
        {
            this.m_inputExcelConfig = new String[inputExcelConfig.Count ()];
            Array.Copy (inputExcelConfig, this.m_inputExcelConfig, this.m_inputExcelConfig.Length);
        }

        public bool LoadDICOMFile (string strDICOMFile)
        {
            bool     bOk = true;
            // Only a path that MomentumFileLib.IsValid accepts is parsed. Otherwise the method
            // returns false and records the title and message in Globals.
            if (MomentumFileLib.IsValid (strDICOMFile) == true)
            {
                try
                {
                    // A fresh DICOMData for each load keeps elements of an earlier file from
                    // mixing into the new one's element table.
                    this.m_currDICOMData = new DICOMSharp.Data.DICOMData ();
                    this.m_DICOMFilePath = strDICOMFile;

                    // get all fields
                    GetDICOMTags (this.m_currDICOMData, this.m_DICOMFilePath, this.m_DICOMSRFields, this.m_bCScalarBefore, this.m_DICOMDemographicTags);
                }
                catch (Exception ex)
                {
                    // Clearing both the data and the path makes every search and
                    // GetDICOMDemographics treat the instance as unloaded.
                    this.m_currDICOMData = null;
                    this.m_DICOMFilePath = String.Empty;
                    Globals.strLastErrorTitle = "Load DICOM file error";
                    Globals.strLastErrorMessage = String.Format ("Unable to load DICOM file {0}: {1}", strDICOMFile, ex);
                }
            }
            else
            {
                bOk = false;
                Globals.strLastErrorTitle = "Load DICOM file error";
                Globals.strLastErrorMessage = String.Format ("Unable to find DICOM file {0}", strDICOMFile);
            }
            return (bOk);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs one depth-first search over the whole parsed file and returns the first element
        /// that matches in walk order, or null if nothing matches or no file is loaded. A nonzero
        /// code_seq selects a full-tag search and zeroes the group/element targets; otherwise
        /// group/element is used. For example, GetDICOMValue(0, 0, DICOMTags.PatientName) sets
        /// m_end_code_seq and makes ProcessElement compare whole tags.
        /// </summary>
        private DICOMElement SearchForElement (ushort group, ushort element, uint code_seq_data = 0x0)
        {
            DICOMElement    foundElement = null;
            if (String.IsNullOrEmpty (this.m_DICOMFilePath) == false && this.m_currDICOMData != null)
            {
                if (code_seq_data > (uint) 0x0)
                {
                    this.m_end_code_seq = code_seq_data;
                    this.m_group = 0x0;
                    this.m_element = 0x0;
                }
                else
                {
                    this.m_end_code_seq = 0x0;
                    this.m_group = group;
                    this.m_element = element;
                }
                // Resetting the address bounds, level and result means nothing from an earlier
                // search limits this one; an address bound of 0 accepts a match at any address.
                this.m_prevSQAddress = 0;
                this.m_currSQAddress = 0;
                this.m_foundElement = null;
                this.m_ptrSQElement = null;
                this.m_currLevel = 0;

                // iterate through all element
                foreach (DICOMElement elem in this.m_currDICOMData.DICOMElements.Values)
                {
                    this.ProcessElement (elem);
                    if (this.m_foundElement != null)
                    {
                        break;
                    }
                }

                this.m_ptrElement = this.m_foundElement;
                foundElement = this.m_foundElement;
            }
            return (foundElement);
        }

        /// <summary>
        /// Finds the next occurrence of the tag targeted by the last SearchForElement call, which
        /// leaves m_group, m_element and m_end_code_seq untouched for this method. It sets the
        /// address bound to ptrElem.Address, so ProcessElement accepts only matches further on. It
        /// returns null when ptrElem is null or no later match exists.
        /// </summary>
        private DICOMElement GetNextElementInSQ (DICOMElement ptrElem)
        {
            DICOMElement    nextElement = null;
            if (ptrElem != null)
            {
                this.m_prevSQAddress = 0;
                this.m_currSQAddress = ptrElem.Address;
                this.m_currLevel = 0;

                // search for the next element with SQ address greater than this element
                foreach (DICOMElement elem in this.m_currDICOMData.DICOMElements.Values)
                {
                    this.ProcessElement (elem);
                    if (this.m_foundElement != null)
                    {
                        // A hit at the starting element's own address is discarded and the scan
                        // continues, so the same element is not returned again.
                        if (this.m_foundElement.Address != ptrElem.Address)
                        {
                            break;
                        }
                        else
                        {
                            this.m_foundElement = null;
                        }
                    }
                }

                this.m_ptrElement = this.m_foundElement;
                nextElement = this.m_foundElement;
            }
            return (nextElement);
        }

        /// <summary>
        /// Works in two steps. Without an item, it stores the element's owning item in ptrSQItem
        /// and returns null. With an item, it returns that item's parent sequence element and
        /// leaves the item unchanged.
        /// </summary>
        private DICOMElement GetPrevElementInSQ (DICOMElement ptrElem, ref SQItem ptrSQItem)
        {
            DICOMElement    prevElement = null;
            if (ptrSQItem != null)
            {
                prevElement = ptrSQItem.Parent;
            }
            else
            {
                ptrSQItem = ptrElem.OwnedItem;
            }
            return (prevElement);
        }

        /// <summary>
        /// Moves forward one step in one of two modes. In item mode it advances ptrSQItem to the
        /// next item of the same parent sequence and returns null; on the last item ptrSQItem stays
        /// as it is. In element mode it returns the element after ptrElem inside its owning item,
        /// matched by address. It returns null for the last element or for a top-level element with
        /// no owning item.
        /// </summary>
        private DICOMElement GetNextElement (DICOMElement ptrElem, ref SQItem ptrSQItem, bool bSQItem)
        {
            DICOMElement    nextElement = null;
            if (bSQItem == true && ptrSQItem != null)
            {
                if (ptrSQItem.Parent != null)
                {
                    bool bNext = false;
                    // The cast relies on a sequence's Data holding a List<SQItem>.
                    foreach (SQItem item in (List<SQItem>) ptrSQItem.Parent.Data)
                    {
                        if (bNext == true)
                        {
                            ptrSQItem = item;
                            break;
                        }
                        if (item == ptrSQItem)
                        {
                            bNext = true;
                        }
                    }
                }
            }
            else if (ptrElem != null)
            {
                if (ptrElem.OwnedItem != null)
                {
                    bool bNext = false;
                    foreach (DICOMElement subElem in ptrElem.OwnedItem.DICOMElements)
                    {
                        if (bNext == true)
                        {
                            nextElement = subElem;
                            break;
                        }
                        if (subElem.Address == ptrElem.Address)
                        {
                            bNext = true;
                        }
                    }
                }
            }
            return (nextElement);
        }

        /// <summary>
        /// Mirrors GetNextElement and moves one step back. In item mode, given items [A, B, C],
        /// passing B sets sqItem to A, and passing A sets it to null, because no item comes before
        /// it. In element mode it returns the element before elem in its owning item, or null for
        /// the first element or a top-level element.
        /// </summary>
        public DICOMElement GetPrevElement (DICOMElement elem, ref SQItem sqItem, bool bSQItem)
        {
            DICOMElement    prevElement = null;
            if (bSQItem == true && sqItem != null)
            {
                if (sqItem.Parent != null)
                {
                    SQItem head = null;
                    foreach (SQItem item in (List<SQItem>) sqItem.Parent.Data)
                    {
                        if (item == sqItem)
                        {
                            sqItem = head;
                            break;
                        }
                        head = item;
                    }
                }
            }
            else if (elem != null)
            {
                if (elem.OwnedItem != null)
                {
                    // head trails one element behind the loop, so it holds the predecessor when
                    // the address match is reached.
                    DICOMElement head = null;
                    foreach (DICOMElement subElem in elem.OwnedItem.DICOMElements)
                    {
                        if (subElem.Address == elem.Address)
                        {
                            prevElement = head;
                            break;
                        }
                        head = subElem;
                    }
                }
            }
            return (prevElement);
        }

        /// <summary>
        /// Does not inspect elem. It reports the depth recorded by the last walk, for example 1 for
        /// a match inside one sequence and 0 for a top-level match, and returns 0 for a null
        /// element.
        /// </summary>
        public int GetLevelElement (DICOMElement elem)
        {
            int     level = 0;
            if (elem != null)
            {
                level = this.m_currLevel;
            }
            return (level);
        }

        /// <summary>
        /// In item mode it returns the item's first element; First() throws on an empty item. In
        /// element mode, for a sequence, it sets sqItem to the first item and returns null, so the
        /// caller calls again in item mode to reach an element. items[0] throws on a sequence with
        /// no items.
        /// </summary>
        public DICOMElement GetChildElement (DICOMElement elem, ref SQItem sqItem, bool bSQItem)
        {
            DICOMElement    childElement = null;
            if (bSQItem == true && sqItem != null)
            {
                childElement = sqItem.DICOMElements.First ();
            }
            else if (elem != null)
            {
                if (elem.VR == "SQ")
                {
                    List<SQItem> items = (List<SQItem>) elem.Data;
                    sqItem = items[0];
                }
            }
            return (childElement);
        }

        /// <summary>
        /// Depth-first walk that stops once m_foundElement is set. The checks run in priority
        /// order: group/element, then full tag, then m_prevSQAddress.
        /// </summary>
        /// <summary>
        /// Reads the file into the data (pixel data left out; a file that can't be read throws),
        /// and notes the text of each demographic tag that the file holds under the tag's label.
        /// Reading takes no account of where the scalars stand.
        /// </summary>
        private static void GetDICOMTags (DICOMData data, string strDICOMFile, Dictionary<string, string> fields, bool bCScalarBefore, Dictionary<uint, string> demographicTags)
        {
            if (!data.ParseFile (strDICOMFile, false, null))
            {
                throw new System.IO.InvalidDataException ("Not a readable DICOM file: " + strDICOMFile);
            }
            // Only registered tags that the file actually holds produce an entry; missing tags
            // leave the map unchanged.
            foreach (KeyValuePair<uint, string> tag in demographicTags)
            {
                if (data.DICOMElements.ContainsKey (tag.Key))
                {
                    // The indexer overwrites instead of adding, so loading another file replaces
                    // earlier text without throwing on an existing label.
                    fields[tag.Value] = data.DICOMElements[tag.Key].Data.ToString ();
                }
            }
        }

        private void ProcessElement(DICOMElement elem)
        {
            if(elem == null)
            {
                return;
            }

            // Exactly one matching mode is active, set by the search that started the walk; the
            // checks below follow that order.
            if (this.m_element != 0x0)
            {
                if (elem.Group == this.m_group && elem.Elem == this.m_element)
                {
                    // With a bound set, a match at or before the bound address is ignored, and the
                    // walk still descends into it if it is a sequence.
                    if (this.m_currSQAddress != 0)
                    {
                        if (elem.Address > this.m_currSQAddress)
                        {
                            this.m_foundElement = elem;
                            return;
                        }
                    }
                    else
                    {
                        this.m_foundElement = elem;
                        return;
                    }
                }
            }
            else if (this.m_end_code_seq != (uint) 0x0)
            {
                if (elem.Tag == this.m_end_code_seq)
                {
                    if (this.m_currSQAddress != 0)
                    {
                        if (elem.Address > this.m_currSQAddress)
                        {
                            this.m_foundElement = elem;
                            return;
                        }
                    }
                    else
                    {
                        this.m_foundElement = elem;
                        return;
                    }
                }
            }
            else if (this.m_prevSQAddress != 0)
            {
                // Relies on addresses growing in walk order: an exact address is the target, and
                // any larger address means the target was passed, so this element is not descended
                // into.
                if (elem.Address == this.m_prevSQAddress)
                {
                    this.m_foundElement = elem;
                    return;
                }
                else if (elem.Address > this.m_prevSQAddress)
                {
                    return;
                }
            }

            // Only sequences recurse; the loop visits every item and every element in it in order.
            if (elem.VR == "SQ")
            {
                this.m_currLevel += 1;
                this.m_ptrSQElement = elem;
                foreach (SQItem item in (List<SQItem>) elem.Data)
                {
                    foreach (DICOMElement subElem in item.DICOMElements)
                    {
                        this.ProcessElement (subElem);
                        // Propagates a hit upward at once. Returning here skips the level
                        // decrement, so m_currLevel keeps the depth at which the match was found.
                        if (this.m_foundElement != null)
                        {
                            return;
                        }
                    }
                }
                this.m_currLevel -= 1;
            }
        }

        /// <summary>
        /// Always hands back a new list, which stays empty when no file is loaded. Each line is a
        /// label, the delimiter and the value. Momentum registers its tag list once and formats
        /// some tags specially. GE emits 18 fixed group/element lookups, always in the same order
        /// and with their own labels, writing an empty value where a tag is absent.
        /// </summary>
        public void GetDICOMDemographics (SRFlatFileFormat outputFormat, out List<String> outputList)
        {
            outputList = new List<String>();

            if (String.IsNullOrEmpty (this.m_DICOMFilePath))
            {
                return;
            }
            if (this.m_currDICOMData == null)
            {
                return;
            }

            // Momentum lines use entry 3 of MomentumRecordLib.delimiter and GE lines use entry 2.
            string strDelimiter = MomentumRecordLib.delimiter[3];
            if (outputFormat == SRFlatFileFormat.GE)
            {
                strDelimiter = MomentumRecordLib.delimiter[2];
            }

            if (outputFormat == SRFlatFileFormat.Momentum)
            {
                if (this.m_bConfigDemographic == false)
                {
                    this.m_DICOMDemographicTags.Add (DICOMTags.StudyDate, "StudyDate");
                    this.m_DICOMDemographicTags.Add (DICOMTags.StudyTime, "StudyTime");
                    this.m_DICOMDemographicTags.Add (DICOMTags.InstitutionName, "InstitutionName");
                    this.m_DICOMDemographicTags.Add (DICOMTags.OperatorsName, "OperatorsName");
                    this.m_DICOMDemographicTags.Add (DICOMTags.ReferringPhysicianName, "ReferringPhysicianName");
                    this.m_DICOMDemographicTags.Add (DICOMTags.PerformingPhysicianName, "PerformingPhysicianName");
                    this.m_DICOMDemographicTags.Add (DICOMTags.PatientName, "PatientName");
                    this.m_DICOMDemographicTags.Add (DICOMTags.PatientID, "PatientID");
                    this.m_DICOMDemographicTags.Add (DICOMTags.PatientBirthDate, "DateOfBirth");
                    this.m_DICOMDemographicTags.Add (DICOMTags.PatientSex, "Gender");
                    this.m_DICOMDemographicTags.Add (DICOMTags.PatientAge, "Age");
                    this.m_DICOMDemographicTags.Add (DICOMTags.AccessionNumber, "PackageInstance");
                    this.m_DICOMDemographicTags.Add (DICOMTags.IndicationLabel, "IndicationLabel");
                    this.m_DICOMDemographicTags.Add (DICOMTags.StudyDescription, "StudyDescription");
                    this.m_DICOMDemographicTags.Add (DICOMTags.StudyComments, "StudyComments");
                    this.m_bConfigDemographic = true;
                }

                // Every lookup below is a full-tag search, so group and element are passed as
                // zero.
                foreach (UInt32 tagCode in this.m_DICOMDemographicTags.Keys)
                {
                    string     tagName = this.m_DICOMDemographicTags[tagCode];
                    string     value = GetDICOMValue ((ushort) 0x0000, (ushort) 0x0000, tagCode);
                    if (tagCode == DICOMTags.StudyDate)
                    {
                        DateTime dt;
                        // Text that DateTime.TryParse accepts under the current culture is
                        // rewritten as month/day/four-digit year; anything else is written as
                        // read.
                        if (DateTime.TryParse (value, out dt))
                        {
                            outputList.Add (String.Concat (tagName, strDelimiter, dt.ToString ("MM/dd/yyyy")));
                        }
                        else
                        {
                            outputList.Add (String.Concat (tagName, strDelimiter, value));
                        }
                    }
                    else if (tagCode == DICOMTags.StudyTime)
                    {
                        tagName = this.m_DICOMDemographicTags[tagCode];
                        value = GetDICOMValue ((ushort) 0x0000, (ushort) 0x0000, tagCode);
                        DateTime dt;
                        if (DateTime.TryParse (value, out dt))
                        {
                            // A parsed time is written on a 12-hour clock with seconds and an
                            // AM/PM marker; unparsed text passes through.
                            outputList.Add (String.Concat (tagName, strDelimiter, dt.ToString ("hh:mm:ss tt")));
                        }
                        else
                        {
                            outputList.Add (String.Concat (tagName, strDelimiter, value));
                        }

                    }
                    else if (tagCode == DICOMTags.PatientSex)
                    {
                        tagName = this.m_DICOMDemographicTags[tagCode];
                        value = GetDICOMValue ((ushort) 0x0000, (ushort) 0x0000, tagCode);
                        // Only the first letter counts, case-insensitively: "m" becomes Male,
                        // "F..." becomes Female, any other letter becomes Other, and an empty
                        // value stays empty.
                        if (String.IsNullOrEmpty (value) == false)
                        {
                            if (value.ToUpper ().Substring (0, 1) == "M")
                            {
                                value = "Male";
                            }
                            else if (value.ToUpper ().Substring (0, 1) == "F")
                            {
                                value = "Female";
                            }
                            else
                            {
                                value = "Other";
                            }
                        }
                        outputList.Add (String.Concat (tagName, strDelimiter, value));
                    }
                    else if (tagCode == DICOMTags.PatientAge)
                    {
                        // Age is computed from the birth-date tag, not read from the age tag. The
                        // cast truncates TotalDays before the integer division, so 3652.9 days
                        // gives 3652 / 365 = 10. An unparseable birth date leaves the age at 0.
                        string     bday = GetDICOMValue ((ushort) 0x0000, (ushort) 0x0000, DICOMTags.PatientBirthDate);
                        int        age = 0;
                        DateTime   adate;
                        // calculate age from bday
                        if (DateTime.TryParse (bday, out adate))
                        {
                            // get current date
                            DateTime now = DateTime.Now;
                            TimeSpan span = now.Subtract (adate);
                            age = (int) span.TotalDays / 365;
                        }
                        tagName = this.m_DICOMDemographicTags[tagCode];
                        value = age.ToString ();
                        outputList.Add (String.Concat (tagName, strDelimiter, value));
                    }
                    else
                    {
                        tagName = this.m_DICOMDemographicTags[tagCode];
                        value = GetDICOMValue ((ushort) 0x0000, (ushort) 0x0000, tagCode);
                        if (String.IsNullOrEmpty (value) == false)
                        {
                            // Every character 0x5E in the value is replaced with character 0x20
                            // before it is written.
                            value = value.Replace ((char) 0x5E, (char) 0x20);
                        }
                        double dValue;
                        // Numeric text is written bare. Anything else, and PatientID or
                        // AccessionNumber even when numeric, is wrapped in entry 2 of the
                        // delimiter table on both sides; for example PatientID "12345" gets the
                        // wrapper.
                        if (String.IsNullOrEmpty (value) == false && double.TryParse (value, out dValue) && tagCode != DICOMTags.PatientID && tagCode != DICOMTags.AccessionNumber && tagCode != DICOMTags.PatientAge)
                        {
                            outputList.Add (String.Concat (tagName, strDelimiter, value));
                        }
                        else
                        {
                            outputList.Add (String.Concat (new String[] { tagName, strDelimiter, MomentumRecordLib.delimiter[2], value, MomentumRecordLib.delimiter[2] }));
                        }
                    }
                }
            }
            else
            {
                string value;
                // GE lookups search by group/element with code_seq 0, so each returns the first
                // match anywhere in the nested walk.
                value = GetDICOMValue ((ushort) 0x0008, (ushort) 0x0080, (uint) 0x0);
                outputList.Add (String.Concat ("Hospital", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0008, (ushort) 0x1070, (uint) 0x0);
                outputList.Add (String.Concat ("Technologist_ID", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0008, (ushort) 0x009D, (uint) 0x0);
                outputList.Add (String.Concat ("Recording_MD_Name", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0008, (ushort) 0x0094, (uint) 0x0);
                outputList.Add (String.Concat ("Referring_MD_Name", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0008, (ushort) 0x0090, (uint) 0x0);
                outputList.Add (String.Concat ("Interpreting_MD_Name", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0008, (ushort) 0x1050, (uint) 0x0);
                outputList.Add (String.Concat ("Results_MD_Name", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0010, (ushort) 0x0010, (uint) 0x0);
                outputList.Add (String.Concat ("Patient_Name", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0010, (ushort) 0x0020, (uint) 0x0);
                outputList.Add (String.Concat ("Patient_ID", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0010, (ushort) 0x0030, (uint) 0x0);
                outputList.Add (String.Concat ("Birthday", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0010, (ushort) 0x0040, (uint) 0x0);
                outputList.Add (String.Concat ("Sex", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0020, (ushort) 0x0010, (uint) 0x0);
                outputList.Add (String.Concat ("Study_ID", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0008, (ushort) 0x0050, (uint) 0x0);
                outputList.Add (String.Concat ("Accession_Number", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0032, (ushort) 0x1032, (uint) 0x0);
                outputList.Add (String.Concat ("Requesting_MD_Name", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0032, (ushort) 0x1060, (uint) 0x0);
                outputList.Add (String.Concat ("Requested_Procedure", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0032, (ushort) 0x4000, (uint) 0x0);
                outputList.Add (String.Concat ("Study_Comments", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0040, (ushort) 0x0244, (uint) 0x0);
                outputList.Add (String.Concat ("Exam_Date", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0040, (ushort) 0x0245, (uint) 0x0);
                outputList.Add (String.Concat ("Exam_Time", strDelimiter, value));
                value = GetDICOMValue ((ushort) 0x0040, (ushort) 0x0253, (uint) 0x0);
                outputList.Add (String.Concat ("Performed_Procedure_ID", strDelimiter, value));
            }
        }

        /// <summary>
        /// Returns the found element's text with surrounding whitespace trimmed, or an empty string
        /// when the element is absent or no file is loaded.
        /// </summary>
        private string GetDICOMValue (ushort group, ushort element, uint code_seq = 0x0)
        {
            string      value;
            DICOMElement elem = SearchForElement (group, element, code_seq);
            if (elem != null)
            {
                value = elem.Data.ToString ().Trim ();
            }
            else
            {
                value = String.Empty;
            }
            return (value);
        }

        /// <summary>
        /// Lays selected lines of SRData onto a "Demographics" worksheet, driven by the config from
        /// LoadExcelConfig. Each config line gives a token, a row number and a field name. Each
        /// SRData line is a name and a value split at the first character 0x3D. A config entry
        /// whose token equals a line's name writes the field name, value, condition, index path and
        /// note into columns 0 to 4 of its row.
        /// </summary>
        public void ExportToExcel (string strOutputExcelFile, List<String>SRData)
        {
            if (this.m_inputExcelConfig == null || this.m_inputExcelConfig.Count () == 0)
            {
                return;
            }

            ExcelFile                ef = new ExcelFile ();
            ExcelWorksheet           ws = ef.Worksheets.Add ("Demographics");
            int                      row = 0;
            string                   value;
            int                      pos;
            List<string>             tokenField = new List<string> ();

            // Collects each line's name in the same order as SRData, so an index here also indexes
            // SRData. A line without character 0x3D makes Substring throw.
            foreach (string line in SRData)
            {
                pos = line.IndexOf ((char) 0x3D);
                value = line.Substring (0, pos);
                tokenField.Add (value);
            }
            foreach (string meta in this.m_inputExcelConfig)
            {
                string               fieldName;
                string               strRow;
                int                  sep;
                // The token is the text before the first character 0x5C. After it, the text before
                // the first character 0x3A is the row number and the rest is the field name;
                // missing separators make Substring throw.
                pos = meta.IndexOf ((char) 0x5C);
                value = meta.Substring (0, pos);
                strRow = meta.Substring (pos + 1, meta.Length - pos - 1);
                sep = strRow.IndexOf ((char) 0x3A);
                fieldName = strRow.Substring (sep + 1, strRow.Length - sep - 1);
                strRow = strRow.Substring (0, sep);

                // When several lines share a name, only the first one is used.
                int TokenFieldIndex = tokenField.IndexOf (value);
                if (TokenFieldIndex >= 0)
                {
                    string           fieldValue;
                    string           demographicCond;
                    string           indexPath;
                    string           strNote = String.Empty;
                    string[]         arr;
                    fieldValue = SRData[TokenFieldIndex];
                    pos = fieldValue.IndexOf ((char) 0x3D);
                    fieldValue = fieldValue.Substring (pos + 1, fieldValue.Length - pos - 1);
                    string strFieldValue = fieldValue;
                    char[] delimiterChars = { (char) 0x5E };
                    // The value splits at character 0x5E. With parts [v, c=n, p=m, x], fieldValue
                    // is v, demographicCond is c, indexPath is p and the note is m, because the
                    // index path's note replaces the condition's. The condition is read only with
                    // three or more parts and the index path only with four or more, so a two-part
                    // value yields just v.
                    arr = strFieldValue.Split (delimiterChars);
                    int arrLen = arr.Count ();
                    if (arrLen > 1)
                    {
                        fieldValue = arr[0];
                    }
                    if (arrLen > 2)
                    {
                        demographicCond = arr[1];
                        pos = demographicCond.IndexOf ("=");
                        if (pos >= 0)
                        {
                            strNote = demographicCond.Substring (pos + 1, demographicCond.Length - pos - 1);
                            demographicCond = demographicCond.Substring (0, pos);
                        }
                    }
                    else
                    {
                        demographicCond = String.Empty;
                    }
                    if (arrLen > 3)
                    {
                        indexPath = arr[2];
                        pos = indexPath.IndexOf ("=");
                        if (pos >= 0)
                        {
                            strNote = indexPath.Substring (pos + 1, indexPath.Length - pos - 1);
                            indexPath = indexPath.Substring (0, pos);
                        }
                    }
                    else
                    {
                        indexPath = String.Empty;
                    }

                    // Config row 35 lands on sheet row 26; row 12 gives 3, which is raised to the
                    // floor of 20. Non-numeric row text throws in Convert.ToInt32.
                    row = Convert.ToInt32 (strRow) - 9;
                    if (row < 20)
                    {
                        row = 20;
                    }
                    // The first entry to reach a row wins and later ones are skipped, including
                    // every entry clamped to row 20 after the first.
                    if (ws.Cells[row, 0].Value == null)
                    {
                        ws.Cells[row, 0].Value = fieldName;
                        ws.Cells[row, 1].Value = fieldValue;
                        ws.Cells[row, 2].Value = demographicCond;
                        // Column 3 falls back to the condition when no index path is given.
                        if (indexPath.Length > 0)
                        {
                            ws.Cells[row, 3].Value = indexPath;
                        }
                        else
                        {
                            ws.Cells[row, 3].Value = demographicCond;
                        }
                        if (strNote.Length > 0)
                        {
                            ws.Cells[row, 4].Value = strNote;
                        }
                    }
                }
                // The save sits inside the config loop, so the output file is written again after
                // each config entry; it is never written when the config is empty.
                ef.Save (strOutputExcelFile);
            }
        }
        #endregion
    }
}
