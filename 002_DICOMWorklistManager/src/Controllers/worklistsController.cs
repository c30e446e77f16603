/*
 * Serves the web pages for listing, searching, creating, editing and deleting worklist orders, and
 * keeps a patient table in step with those orders through an Entity Framework context. The
 * constructor loads a name/value settings table once per controller instance, and those values
 * supply page-size and form defaults. Create and Edit posts share one pipeline: check required
 * patient fields, fill derived fields, store the order, then add or update the matching patient
 * row by ID. Each form render rebuilds the dropdown lists from lookup tables. The current value is
 * added to a list when the table lacks it, so an existing choice is never lost.
 */
using DICOMWorklistManager.Controllers;
using PagedList;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;


namespace DICOMWorklistManager.Controllers
{
    public class worklistsController : Controller
    {
        /// <summary>
        /// Setting name to value, filled once from the configuration table by the constructor and
        /// read only through GetConfigVal.
        /// </summary>
        Dictionary<string, string> settingsDict;
        /// <summary>
        /// One context per controller instance, shared by every query and save below and released
        /// in Dispose.
        /// </summary>
        private worklistEntities db = new worklistEntities();

        /// <summary>
        /// Settings are read here, so any page that builds this controller queries the
        /// configuration table first. A duplicate SettingName row makes construction throw.
        /// </summary>
        public worklistsController()
        {
            settingsDict = GetWLManagerSettingsList();
        }

        #region Public Methods
        
        /// <summary>
        /// Overwrites strVal only when the setting exists and is non-empty; otherwise the caller's
        /// preset default stays. A missing key raises KeyNotFoundException, which the empty catch
        /// swallows.
        /// </summary>
        public void GetConfigVal(string strName, ref string strVal)
        {          
            string strResponse = string.Empty;

            try
            {
                strResponse = settingsDict[strName];
                if (!string.IsNullOrEmpty(strResponse))
                {
                    strVal = strResponse;
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Converts a free-typed name into caret-separated form by replacing each space with '^'.
        /// "John Smith" becomes "John^Smith", and "A  B" becomes "A^^B". Null, empty, or
        /// already-caret names come back unchanged.
        /// </summary>
        public string FormatPatientOrProviderName(string strName)
        {
            string strFormattedName = strName;

            if (string.IsNullOrEmpty(strName))
            {
                return strName;
            }

            // A name that already holds a caret is taken as formatted, so no space inside it is
            // converted.
            if (strName.Contains("^") == true)
            {
                return strName;
            }

            strFormattedName = string.Empty;
            char[] arrName = strName.ToCharArray();
            foreach (char item in arrName)
            {
                if (item == ' ')
                {
                    strFormattedName += '^';
                }
                else
                {
                    strFormattedName += item;
                }
            }
            return strFormattedName;
        }
        #endregion Public Methods



        #region Protected Methods
        /// <summary>
        /// The context is released only on managed disposal, before the base controller cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Protected Methods


        #region ActionResult(s)

        // Operations pertaining to the Work-list records


        //  *******  Action Result - Index  *******
        //  action result for creating a table of work-list items (HTML Web-Page)

        public ViewResult Index(string Command, string Sorting_Order, string Search_Data,
                                            string Filter_Value, int? Page_No, int? Results_Per_Page)
        {
            // The view receives the active order. The three sort keys are offered only while no
            // order is active. After one sort is chosen, every key becomes "" and the next header
            // click returns to the default order in SortWorkorders.
            ViewBag.CurrentSortOrder = Sorting_Order;

            ViewBag.SortingModality = string.IsNullOrEmpty(Sorting_Order) ? "Order_Modality" : "";
            ViewBag.SortingPatientName = string.IsNullOrEmpty(Sorting_Order) ? "Order_PatientName" : "";
            ViewBag.SortingProcedureDate = string.IsNullOrEmpty(Sorting_Order) ? "Order_ProcedureDate" : "";

            // "Search" with new Search_Data restarts at page 1. A search without new text keeps
            // the previous filter from Filter_Value, so the filter survives paging. Any other
            // command clears the search and drops the posted value from ModelState, so the box
            // renders empty.
            if (Command == "Search")
            {
                if (Search_Data != null)
                    Page_No = 1;
                else
                    Search_Data = Filter_Value;
            }
            else
            {
                Search_Data = string.Empty;
                Filter_Value = Search_Data;
                // Without this removal, the HTML helpers would show the posted text again, because
                // ModelState values win over model values.
                ModelState.Remove("Search_Data");
            }

            // Workorders
            ViewBag.FilterValue = Search_Data;

            IQueryable<worklist> workorders;

            if (!string.IsNullOrEmpty(Search_Data))
            {
                // Text that parses as a date matches birth dates exactly. Other text matches by
                // substring on patient ID or name. For example, "1/2/1980" finds birth dates only,
                // and "Smi" finds "Smith" in either field.
                DateTime dtSearchParam = DateTime.MinValue;
                if (DateTime.TryParse(Search_Data, out dtSearchParam) == true)
                {
                    workorders = (from w in db.worklists
                                 where (w.PATIENT_BIRTH_DATE == dtSearchParam)
                                 select w);
                }
                else
                {
                    workorders = (from w in db.worklists
                                 where (w.PATIENT_ID.Contains(Search_Data) || w.PATIENT_NAME.Contains(Search_Data))
                                 select w);
                }

            }
            else
            {
                workorders = (from w in db.worklists
                             select w);
            }

            // An ordering is always applied, including the default, so the pages cut from this
            // query follow a stable sequence.
            SortWorkorders(ref workorders, Sorting_Order);


            // Page size is resolved in layers: built-in 5, then the DefaultResultsPerPage setting,
            // then the Results_Per_Page argument. A setting of "10" with no argument gives 10. A
            // non-numeric setting makes Convert throw, and the catch keeps 5.
            string strResultsPerPage = "5";
            GetConfigVal("DefaultResultsPerPage", ref strResultsPerPage);

            int nResultsPerPage = 5;
            try
            {
                nResultsPerPage = Convert.ToInt32(strResultsPerPage);
            }
            catch
            {
               
            }

            if (Results_Per_Page != null)
            {
                nResultsPerPage = (int)Results_Per_Page;
            }

            // Zero means "All", approximated by a page of 9999 rows. More rows than that would
            // still spill onto a second page.
            if (nResultsPerPage == 0)
            {
                // All
                nResultsPerPage = 9999;
            }


            int startIndex = 1;
            // Page_No defaults to the first page when absent. PagedList runs the count and page
            // queries against the database.
            var queryResult = new PagedList.PagedList<worklist>
                                    (workorders, Page_No ?? startIndex, nResultsPerPage);

            return View(queryResult);
        }


        //  *******  Action Result - Details  *******
        //  action result for choosing a table entry and showing its details (HTML Web-Page)
        public ViewResult Details(int id)
        {
            // Single throws when no row, or more than one row, has this ID, so a bad id fails the
            // request instead of showing an empty page.
            worklist worklist = db.worklists.Single(x => x.WorkOrderID == id);
            return View(worklist);
        }



        //  *******  Action Result - Create - Get  *******
        //  action result to go to Create page (HTML Web-Page)
        public ActionResult Create()
        {
            // Built-in defaults; each is replaced by its setting only when that setting exists and
            // is non-empty, per GetConfigVal.
            string strEmptyString = string.Empty;
            string strPatSex = "F";
            string strModality = "US";
            string strInstName = "SAMPLE CLINIC";
            string strReqProcPriority = "ROUTINE";
            string strReasonForTheRequestedProc = "Default";
            string strSchedStationAETitle = strEmptyString;
            string strSchedProcedureStepLocation = strEmptyString;
            string strSchedProcedureStepDescription = strEmptyString;
            string strReferringPhysicianName = strEmptyString;
            string strRequestingPhysician = strEmptyString;
            string strSchedPerformingPhysicianName = strEmptyString;


            GetConfigVal("DefaultPatientSex", ref strPatSex);
            GetConfigVal("DefaultModality", ref strModality);
            GetConfigVal("InstitutionName", ref strInstName);
            GetConfigVal("DefaultRequestedProcedurePriority", ref strReqProcPriority);
            GetConfigVal("DefaultReasonForTheRequestedProcedure", ref strReasonForTheRequestedProc);
            GetConfigVal("DefaultScheduledStationAETitle", ref strSchedStationAETitle);
            GetConfigVal("DefaultScheduledProcedureStepLocation", ref strSchedProcedureStepLocation);
            GetConfigVal("DefaultScheduledProcedureStepDescription", ref strSchedProcedureStepDescription);
            GetConfigVal("DefaultReferringPhysician", ref strReferringPhysicianName);
            GetConfigVal("DefaultRequestingPhysician", ref strRequestingPhysician);
            GetConfigVal("DefaultPerformingPhysician", ref strSchedPerformingPhysicianName);


            // A new order gets a fresh study UID and the current date and time for both the
            // scheduled start date and the scheduled start time.
            var worklist = new worklist
            {
                STUDY_INSTANCE_UID = Utils.CreateDICOMUID(),

                // Patient Section
                PATIENT_SEX = strPatSex,

                // Radiology Procedure Section
                MODALITY = strModality,
                INSTITUTION_NAME = strInstName,
                REQUESTED_PROCEDURE_PRIORITY = strReqProcPriority,
                REASON_FOR_THE_REQUESTED_PROCEDURE = strReasonForTheRequestedProc,

                SCHEDULED_STATION_AE_TITLE = strSchedStationAETitle,
                SCHEDULED_PROCEDURE_STEP_LOCATION = strSchedProcedureStepLocation,
                SCHEDULED_PROCEDURE_STEP_DESCRIPTION = strSchedProcedureStepDescription,
                REFERRING_PHYSICIAN_NAME = strReferringPhysicianName,
                REQUESTING_PHYSICIAN = strRequestingPhysician,
                SCHEDULED_PERFORMING_PHYSICIAN_NAME = strSchedPerformingPhysicianName,


                SCHEDULED_PROCEDURE_STEP_START_DATE = DateTime.Now,
                SCHEDULED_PROCEDURE_STEP_START_TIME = DateTime.Now,
            };


            // The dropdowns are built from the defaults just set, so a default missing from its
            // lookup table is still offered and selected.
            LoadDropDownsForWorkOrder(ref worklist);

            return View(worklist);
        }


        //  *******  Action Result - Create - Post  *******
        //  action result to save the incomming data (HTML Web-Page)


        [HttpPost]
        public ActionResult Create(worklist worklist, string Command)
        {
            // An invalid model skips both branches and falls through to re-render the form with
            // its errors.
            if (ModelState.IsValid == true)
            {
                if (Command == "Lookup")
                {
                    // Lookup uses substring matching on ID, then on name, and takes the first hit.
                    // A partial ID can therefore pull in another patient's details.
                    wlpatient patient = SearchExistingPatient(worklist);
                    if (patient != null)
                    {
                        // The found values go into ModelState rather than the model, because the
                        // re-rendered helpers read ModelState first. Without this step, the posted
                        // values would show instead.
                        UpdateModelStateFromPatient(ref patient);
                        TempData["ErrorMessage"] = null;
                    }
                    else
                    {
                        TempData["ErrorMessage"] = "Lookup: Nothing found matching specified Patient ID/Name";
                    }
                }
                else
                {
                    string strErrorMsg = string.Empty;
                    // Validation runs before auto-fill, so the checks see the values exactly as
                    // posted.
                    if (ValidateWorkOrder(ref worklist, out strErrorMsg) == true)
                    {
                        AutoFillModelFields(ref worklist);

                        TempData["ErrorMessage"] = null;

                        // Workorder
                        db.worklists.Add(worklist);

                        // Auto Add (or Update) the Patient record.
                        CreateOrUpdatePatient(worklist);

                        // Save Everything
                        db.SaveChanges();
                        // The order and the patient add/update are committed by the single
                        // SaveChanges above, then the browser is sent to the list.
                        return RedirectToAction("Index");
                    }
                    else
                    {
                        TempData["ErrorMessage"] = strErrorMsg;
                    }

                }
            }

            // The posted model carries no lookup lists, so they are rebuilt on every path that
            // re-renders the form.
            LoadDropDownsForWorkOrder(ref worklist);
            return View(worklist); 
        }




        //  *******  Action Result - Edit Get  *******
        //  action result to go to Edit page (HTML Web-Page)
        public ActionResult Edit(int id)
        {
            // Single throws if the ID is not found, before any dropdowns are built.
            worklist worklist = db.worklists.Single(x => x.WorkOrderID == id);

            LoadDropDownsForWorkOrder(ref worklist);

            return View(worklist);
        }



        //  *******  Action Result - Edit - Post  *******
        //  action result to save the incomming data (HTML Web-Page)

        [HttpPost]
        public ActionResult Edit(worklist worklist)
        {
            // Follows the same validate and auto-fill steps as Create, but updates an existing row
            // instead of adding one.
            if (ModelState.IsValid == true)
            {
                string strErrorMsg = string.Empty;
                // A validation failure sets TempData and falls through to re-render. Nothing is
                // saved.
                if (ValidateWorkOrder(ref worklist, out strErrorMsg) == true)
                {
                    // Derived fields are filled before Attach, so they are part of the update.
                    AutoFillModelFields(ref worklist);

                    // WorkOrder
                    db.worklists.Attach(worklist);
                    ((System.Data.Entity.Infrastructure.IObjectContextAdapter)db).ObjectContext.ObjectStateManager.ChangeObjectState(worklist, System.Data.Entity.EntityState.Modified);
                    // Attach plus the Modified state makes the save write every column of the
                    // posted order. This first save commits the order before the patient row is
                    // touched.
                    db.SaveChanges();

                    // Auto Add (or Update) the Patient record.
                    CreateOrUpdatePatient(worklist);

                    // Save Everything
                    db.SaveChanges();

                    // The patient add or update was committed by the second SaveChanges,
                    // separately from the order's save.
                    return RedirectToAction("Index");
                }
                else
                {
                    TempData["ErrorMessage"] = strErrorMsg;
                }
            }

            LoadDropDownsForWorkOrder(ref worklist);
            return View(worklist);
        }


        //  *******  Action Result - Delete  *******
        //  action result to go to Dealete page (HTML Web-Page)
        public ActionResult Delete(int id)
        {
            // GET only shows the confirmation page. Removal happens in the POST below.
            worklist worklist = db.worklists.Single(x => x.WorkOrderID == id);
            return View(worklist);
        }


        //  *******  Action Result - Delete - Comfirm  *******
        //  action result to delete the incomming data record (HTML Web-Page)
        
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            // Single throws if the row is already gone, for example after a double submit.
            worklist worklist = db.worklists.Single(x => x.WorkOrderID == id);
            db.worklists.Remove(worklist);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        #endregion ActionResult(s)


        #region Private Methods

        /// <summary>
        /// Copies every configuration row into a dictionary. Dictionary.Add throws on a repeated
        /// SettingName, so names must be unique in the table.
        /// </summary>
        private Dictionary<string, string> GetWLManagerSettingsList()
        {
            Dictionary<string, string> dictSettings = new Dictionary<string, string>();
            IQueryable<wlmanagerconfig> settings = db.wlmanagerconfigs;
            if (settings.Count() > 0)
            {
                foreach (wlmanagerconfig setting in settings)
                {
                    dictSettings.Add(setting.SettingName, setting.SettingValue);
                }
            }
            return dictSettings;
        }

        /// <summary>
        /// Fills the nine table-backed dropdowns on the model, plus the fixed sex and priority
        /// lists. Each list preselects the model's current value for that field.
        /// </summary>
        private void LoadDropDownsForWorkOrder(ref worklist worklist)
        {
            // Populate the dropdowns

            List<string> listDropdownNames = new List<string>();
            // Each name here must have a matching branch in both if-chains below. A name with no
            // branch makes the loop throw "Invalid DropDown Name".
            listDropdownNames.Add("AETitles");
            listDropdownNames.Add("Modalities");
            listDropdownNames.Add("ProcedureLocations");
            listDropdownNames.Add("ProcedureIDs");
            listDropdownNames.Add("ProcedureDescriptions");
            listDropdownNames.Add("ProcedureReasons");
            listDropdownNames.Add("ReferringPhysicians");
            listDropdownNames.Add("RequestingPhysicians");
            listDropdownNames.Add("PerformingPhysicians");


            IEnumerable<SelectListItem> thisSelectListItems;
            SelectList thisSelectList;
            string strDefaultVal;



            foreach (string ddName in listDropdownNames)
            {
                // Beware: This section must be updated when adding new dropdown strings above.
                if (ddName == "AETitles")
                {
                    // For each dropdown, the first chain picks the model field holding the current
                    // value and the lookup query that supplies the options.
                    strDefaultVal = worklist.SCHEDULED_STATION_AE_TITLE;
                    thisSelectListItems = GetAETitles(strDefaultVal);
                }
                else if (ddName == "Modalities")
                {
                    strDefaultVal = worklist.MODALITY;
                    thisSelectListItems = GetModalities(strDefaultVal);
                }
                else if (ddName == "ProcedureLocations")
                {
                    strDefaultVal = worklist.SCHEDULED_PROCEDURE_STEP_LOCATION;
                    thisSelectListItems = GetProcedureLocations(strDefaultVal);
                }
                else if (ddName == "ProcedureIDs")
                {
                    strDefaultVal = worklist.SCHEDULED_PROCEDURE_STEP_ID;
                    thisSelectListItems = GetProcedureIDs(strDefaultVal);
                }
                else if (ddName == "ProcedureDescriptions")
                {
                    strDefaultVal = worklist.SCHEDULED_PROCEDURE_STEP_DESCRIPTION;
                    thisSelectListItems = GetProcedureDescriptions(strDefaultVal);
                }
                else if (ddName == "ProcedureReasons")
                {
                    strDefaultVal = worklist.REASON_FOR_THE_REQUESTED_PROCEDURE;
                    thisSelectListItems = GetProcedureReasons(strDefaultVal);
                }
                else if (ddName == "ReferringPhysicians")
                {
                    strDefaultVal = worklist.REFERRING_PHYSICIAN_NAME;
                    thisSelectListItems = GetReferringPhysicians(strDefaultVal);
                }
                else if (ddName == "RequestingPhysicians")
                {
                    strDefaultVal = worklist.REQUESTING_PHYSICIAN;
                    thisSelectListItems = GetRequestingPhysicians(strDefaultVal);
                }
                else if (ddName == "PerformingPhysicians")
                {
                    strDefaultVal = worklist.SCHEDULED_PERFORMING_PHYSICIAN_NAME;
                    thisSelectListItems = GetPerformingPhysicians(strDefaultVal);
                }
                else
                {
                    throw new Exception("Invalid DropDown Name");
                }

                // If the current value (if any): If the current value does not exist in the dropdownlist, add it.
                if (!string.IsNullOrEmpty(strDefaultVal) && !thisSelectListItems.Any(d => d.Value == strDefaultVal))
                {
                    // Add it.
                    List<SelectListItem> listSelectListItems = thisSelectListItems.ToList();
                    // ToList runs the deferred query. The Any check above has already run it once.
                    listSelectListItems.Insert(0, new SelectListItem { Text = strDefaultVal, Value = strDefaultVal, Selected = true });
                    thisSelectList = new SelectList(listSelectListItems, "Value", "Text", strDefaultVal);
                }
                else
                {
                    // It already exists: just make a select list for it.
                    thisSelectList = new SelectList(thisSelectListItems, "Value", "Text", strDefaultVal);
                }


                // Beware: This section must be updated when adding new dropdown strings above.
                if (ddName == "AETitles")
                {
                    // The second chain stores the finished list on the model property the view
                    // binds for this dropdown.
                    worklist.AETitles = thisSelectList;
                }
                else if (ddName == "Modalities")
                {
                    worklist.Modalities = thisSelectList;
                }
                else if (ddName == "ProcedureLocations")
                {
                    worklist.ProcedureLocations = thisSelectList;
                }
                else if (ddName == "ProcedureIDs")
                {
                    worklist.ProcedureIDs = thisSelectList;
                }
                else if (ddName == "ProcedureDescriptions")
                {
                    worklist.ProcedureDescriptions = thisSelectList;
                }
                else if (ddName == "ProcedureReasons")
                {
                    worklist.ProcedureReasons = thisSelectList;
                }
                else if (ddName == "ReferringPhysicians")
                {
                    worklist.ReferringPhysicians = thisSelectList;
                }
                else if (ddName == "RequestingPhysicians")
                {
                    worklist.RequestingPhysicians = thisSelectList;
                }
                else if (ddName == "PerformingPhysicians")
                {
                    worklist.PerformingPhysicians = thisSelectList;
                }
                else
                {
                    throw new Exception("Invalid DropDown Name");
                }


            }


            // Some of the dropdown lists can be populated/resolved from within this class. (Below.)

            var listPatientSex = new List<SelectListItem>
                {
                    new SelectListItem{Text="Female", Value="F", Selected=true },
                    new SelectListItem{Text="Male", Value="M", Selected=false},
                    new SelectListItem{Text="Other", Value="O", Selected=false},
                };
            // The selected value passed here is always "F", whatever the order's PATIENT_SEX.
            worklist.PatientSexValues = new SelectList(listPatientSex, "Value", "Text", "F");



            var listProcPrority = new List<SelectListItem>
                {
                    new SelectListItem{Text="ROUTINE", Value="ROUTINE", Selected=true },
                    new SelectListItem{Text="CRITICAL", Value="CRITICAL", Selected=false},
                };
            // The selected value passed here is always "ROUTINE", whatever the order's priority.
            worklist.ProcedurePriorities = new SelectList(listProcPrority, "Value", "Text", "ROUTINE");
        }

        /// <summary>
        /// Each lookup method below returns a deferred query projecting table names into option
        /// items. It marks the item equal to the current value as selected. A null or empty current
        /// value is normalized to "", so no item matches it.
        /// </summary>
        private IEnumerable<SelectListItem> GetAETitles(string strDefaultVal)
        {
            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            // Text and Value are both the stored name, so the posted value is the name itself
            // rather than a row key.
            var listItems = from thisVal in db.wlaetitles
                            select new SelectListItem
                            {
                                Text = thisVal.AETitleName,
                                Value = thisVal.AETitleName,
                                Selected = (thisVal.AETitleName == strDefaultVal)
                            };

            return listItems;
        }
        private IEnumerable<SelectListItem> GetModalities(string strDefaultVal)
        {
            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            var listItems = from thisVal in db.wlmodalities
                            select new SelectListItem
                            {
                                Text = thisVal.ModalityCode,
                                Value = thisVal.ModalityCode,
                                Selected = (thisVal.ModalityCode == strDefaultVal)
                            };

            return listItems;
        }

        private IEnumerable<SelectListItem> GetProcedureLocations(string strDefaultVal)
        {
            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            var listItems = from thisVal in db.wlprocedurelocations
                            select new SelectListItem
                            {
                                Text = thisVal.ProcedureLocationName,
                                Value = thisVal.ProcedureLocationName,
                                Selected = (thisVal.ProcedureLocationName == strDefaultVal)
                            };

            return listItems;
        }
        /// <summary>
        /// Builds the step-ID options from the procedure description table. It projects each
        /// description and then strips it to the part before the first '^'. "CT01^Head" yields
        /// "CT01", and a description without '^' yields an empty option.
        /// </summary>
        private IEnumerable<SelectListItem> GetProcedureIDs(string strDefaultVal)
        {
            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            var listItemsIncludingID = from thisVal in db.wlproceduredescriptions
                                       select new SelectListItem
                                       {
                                           Text = thisVal.ProcedureDescriptionName,
                                           Value = thisVal.ProcedureDescriptionName,
                                           Selected = (thisVal.ProcedureDescriptionName == strDefaultVal)
                                       };

            List<SelectListItem> listItems = new List<SelectListItem>();

            // Enumerating here runs the query once, which makes this list concrete, unlike the
            // deferred queries of the other lookups.
            foreach (var item in listItemsIncludingID)
            {
                string strProcDescNoID = GetProcedureIdFromDesc(item.Value);
                listItems.Add(new SelectListItem
                    {
                        Text = strProcDescNoID,
                        Value = strProcDescNoID,
                        Selected = item.Selected
                    });

            }


            return listItems;
        }
        /// <summary>
        /// The options are the full stored descriptions. AutoFillModelFields later derives the step
        /// ID and modality from the chosen text.
        /// </summary>
        private IEnumerable<SelectListItem> GetProcedureDescriptions(string strDefaultVal)
        {
            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            var listItems = from thisVal in db.wlproceduredescriptions
                            select new SelectListItem
                            {
                                Text = thisVal.ProcedureDescriptionName,
                                Value = thisVal.ProcedureDescriptionName,
                                Selected = (thisVal.ProcedureDescriptionName == strDefaultVal)
                            };

            return listItems;
        }
        private IEnumerable<SelectListItem> GetProcedureReasons(string strDefaultVal)
        {
            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            var listItems = from thisVal in db.wlprocedurereasons
                            select new SelectListItem
                            {
                                Text = thisVal.ProcedureReasonName,
                                Value = thisVal.ProcedureReasonName,
                                Selected = (thisVal.ProcedureReasonName == strDefaultVal)
                            };

            return listItems;
        }
        /// <summary>
        /// Same pattern as the other lookups, over the referring physician table.
        /// </summary>
        private IEnumerable<SelectListItem> GetReferringPhysicians(string strDefaultVal)
        {

            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            var listItems = from thisVal in db.wlreferringphysicians
                            select new SelectListItem
                            {
                                Text = thisVal.ReferringPhysicianName,
                                Value = thisVal.ReferringPhysicianName,
                                Selected = (thisVal.ReferringPhysicianName == strDefaultVal)
                            };

            return listItems;
        }
        private IEnumerable<SelectListItem> GetRequestingPhysicians(string strDefaultVal)
        {
            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            var listItems = from thisVal in db.wlrequestingphysicians
                            select new SelectListItem
                            {
                                Text = thisVal.RequestingPhysicianName,
                                Value = thisVal.RequestingPhysicianName,
                                Selected = (thisVal.RequestingPhysicianName == strDefaultVal)
                            };

            return listItems;
        }
        private IEnumerable<SelectListItem> GetPerformingPhysicians(string strDefaultVal)
        {
            if (string.IsNullOrEmpty(strDefaultVal))
            {
                strDefaultVal = string.Empty;
            }

            var listItems = from thisVal in db.wlperformingphysicians
                            select new SelectListItem
                            {
                                Text = thisVal.PerformingPhysicianName,
                                Value = thisVal.PerformingPhysicianName,
                                Selected = (thisVal.PerformingPhysicianName == strDefaultVal)
                            };

            return listItems;
        }
        /// <summary>
        /// Exact-match lookup: tries the ID first, and tries the name only when no ID matches.
        /// Either query returns the first hit or null.
        /// </summary>
        private wlpatient FindExistingPatient(worklist worklist)
        {
            wlpatient patient = FindPatientByID(worklist.PATIENT_ID);
            if (patient == null)
            {
                patient = FindPatientByName(worklist.PATIENT_NAME);
            }

            return patient;
        }
        private wlpatient FindPatientByID(string strPatID)
        {
            // Equality match. Two rows with the same PatID would make this return whichever the
            // database yields first.
            wlpatient patient = db.wlpatients.Where(pat => pat.PatID == strPatID)
                .FirstOrDefault();
            return patient;
        }

        private wlpatient FindPatientByName(string strPatName)
        {
            wlpatient patient = db.wlpatients.Where(pat => pat.PatName == strPatName)
                .FirstOrDefault();
            return patient;
        }
        /// <summary>
        /// Substring counterpart of FindExistingPatient, used by the form's Lookup command. For
        /// example, ID "12" matches "0123". Without an ORDER BY, the row chosen among several
        /// matches is up to the database.
        /// </summary>
        private wlpatient SearchExistingPatient(worklist worklist)
        {
            wlpatient patient = SearchPatientByID(worklist.PATIENT_ID);
            if (patient == null)
            {
                patient = SearchPatientByName(worklist.PATIENT_NAME);
            }

            return patient;
        }
        private wlpatient SearchPatientByID(string strPatID)
        {
            wlpatient patient = db.wlpatients.Where(pat => pat.PatID.Contains(strPatID))
                .FirstOrDefault();
            return patient;
        }

        private wlpatient SearchPatientByName(string strPatName)
        {
            wlpatient patient = db.wlpatients.Where(pat => pat.PatName.Contains(strPatName))
                .FirstOrDefault();
            return patient;
        }
        
        /// <summary>
        /// Reports whether the code exists in the modality table. The query is never null, so the
        /// result depends only on the count.
        /// </summary>
        private bool FindModality(string strModalityCode)
        {
            bool bFound = false;
            var records = db.wlmodalities.Where(m => m.ModalityCode == strModalityCode);
            if (records != null)
            {
                if (records.Count() > 0)
                {
                    bFound = true;
                }
            }

            return bFound;
        }


        // Creates or Updates the given patient in the patient table.
        // Lookup is performed by ID only, so a patient who shares another's name gets a record of their own.
        private void CreateOrUpdatePatient(worklist worklist)
        {
            // Neither branch saves. The caller's SaveChanges commits the new row, or the change to
            // the row the context already tracks.
            wlpatient patient = FindPatientByID(worklist.PATIENT_ID);
            if (patient == null)
            {
                // Create a new Patient
                wlpatient patientNew = new wlpatient();
                UpdatePatientFromWorklist(ref patientNew, ref worklist);
                db.wlpatients.Add(patientNew);
            }
            else
            {
                // Update the found Patient record
                UpdatePatientFromWorklist(ref patient, ref worklist);
            }
        }

        /// <summary>
        /// Copies the five patient fields from the order onto the patient row, overwriting whatever
        /// the row held. Taking the latest order as the source keeps the patient table in step with
        /// it.
        /// </summary>
        private void UpdatePatientFromWorklist(ref wlpatient Patient, ref worklist worklist)
        {
            Patient.PatID = worklist.PATIENT_ID;
            Patient.PatName = worklist.PATIENT_NAME;
            Patient.PatBirthDate = worklist.PATIENT_BIRTH_DATE;
            Patient.PatSex = worklist.PATIENT_SEX;
            Patient.PatWeight = worklist.PATIENT_WEIGHT;
        }
        /// <summary>
        /// Pushes a patient's values into ModelState so the re-rendered form shows them. Birth date
        /// is written as M/d/yyyy, for example 3/7/1985. The "0" format prints weight without
        /// decimals, so 72.6 shows as 73.
        /// </summary>
        private void UpdateModelStateFromPatient(ref wlpatient Patient)
        {
            ModelState.SetModelValue("PATIENT_ID", new ValueProviderResult(Patient.PatID, string.Empty, CultureInfo.InvariantCulture));
            ModelState.SetModelValue("PATIENT_NAME", new ValueProviderResult(Patient.PatName, string.Empty, CultureInfo.InvariantCulture));
            ModelState.SetModelValue("PATIENT_BIRTH_DATE", new ValueProviderResult(string.Format("{0:M/d/yyyy}", Patient.PatBirthDate), string.Empty, CultureInfo.InvariantCulture));
            ModelState.SetModelValue("PATIENT_SEX", new ValueProviderResult(Patient.PatSex, string.Empty, CultureInfo.InvariantCulture));
            ModelState.SetModelValue("PATIENT_WEIGHT", new ValueProviderResult(string.Format("{0:0}", Patient.PatWeight), string.Empty, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns the text before the first '^', but only when the string has at least one caret.
        /// "US123^Abdomen" gives "US123". Both "Abdomen" and null give "". "^Abdomen" gives "".
        /// </summary>
        private string GetProcedureIdFromDesc(string strDesc)
        {
            string strProcID = string.Empty;
            if (!string.IsNullOrEmpty(strDesc))
            {
                string[] arrProcDescList = strDesc.Split('^');
                if (arrProcDescList.Count() > 1)
                {
                    strProcID = arrProcDescList[0];
                }
            }
            return strProcID;
        }

        // This function returns true if the work order is OK to to be saved, otherwise returns false with a given error message.
        private bool ValidateWorkOrder(ref worklist worklist, out string strErrorMsg)
        {
            // Checks run in a fixed order: patient ID, then name, then birth date. Only the first
            // failure is reported, and later checks are skipped.
            strErrorMsg = string.Empty;
            bool bRetStatus = true;
            
            // An empty ID counts as missing, like null.
            bRetStatus = (String.IsNullOrEmpty(worklist.PATIENT_ID) != true);
            if (bRetStatus == false)
            {
                strErrorMsg = "Create: Missing Patient ID";
            }

            if (bRetStatus == true)
            {
                bRetStatus = (String.IsNullOrEmpty(worklist.PATIENT_NAME) != true);
                if (bRetStatus == false)
                {
                    strErrorMsg = "Create: Missing Patient Name";
                }
            }

            if (bRetStatus == true)
            {
                // Birth date is nullable, so only its presence is checked, not its range.
                bRetStatus = (worklist.PATIENT_BIRTH_DATE.HasValue);
                if (bRetStatus == false)
                {
                    strErrorMsg = "Create: Missing Patient DoB";
                }
            }

            return bRetStatus;

        }

        /// <summary>
        /// Mutates the order in place before saving. Missing fields are derived from the procedure
        /// description and patient ID, and person names are normalized to caret form.
        /// </summary>
        private void AutoFillModelFields(ref worklist worklist)
        {
            // Fill in blank fields which modality may be inferred from procedure description and/or ID
            string strProcDesc = worklist.SCHEDULED_PROCEDURE_STEP_DESCRIPTION;
            // For "CT01^Head Scan", the ID is "CT01" and the candidate modality is "CT". With no
            // caret in the description, the ID is empty and the whole block is skipped.
            string strProcID = GetProcedureIdFromDesc(strProcDesc);
            if (string.IsNullOrEmpty(strProcID) != true)
            {
                if (strProcID.Length >= 2)
                {
                    // The first two characters are upper-cased, so "ct01" also gives "CT". This
                    // replaces any chosen MODALITY whenever the code exists in the modality table.
                    string strModality = strProcID.Substring(0, 2).ToUpper();
                    if (FindModality(strModality) == true)
                    {
                        worklist.MODALITY = strModality;
                    }
                }

                // The ID and the requested description fill only blank fields, so values the user
                // entered are kept.
                if (string.IsNullOrEmpty(worklist.SCHEDULED_PROCEDURE_STEP_ID))
                {
                    worklist.SCHEDULED_PROCEDURE_STEP_ID = strProcID;
                }
                if (string.IsNullOrEmpty(worklist.REQUESTED_PROCEDURE_ID))
                {
                    worklist.REQUESTED_PROCEDURE_ID = strProcID;
                }
                if (string.IsNullOrEmpty(worklist.REQUESTED_PROCEDURE_DESCRIPTION))
                {
                    worklist.REQUESTED_PROCEDURE_DESCRIPTION = strProcDesc;
                }
            }

            // If a Patient ID is present, and an Admission ID for this workorder has not been provided: 
            // Assume that it is the same.
            string strPatientID = worklist.PATIENT_ID;
            // A blank admission ID takes the patient ID's value.
            if (string.IsNullOrEmpty(strPatientID) != true)
            {
                if (string.IsNullOrEmpty(worklist.ADMISSION_ID))
                {
                    worklist.ADMISSION_ID = strPatientID;
                }
            }

            // Ensure the following fields are fomatted correctly before saving.
            string strPatName = worklist.PATIENT_NAME;
            if (string.IsNullOrEmpty(strPatName) != true)
            {
                // Every name field below goes through the same space-to-caret rule. Names already
                // holding a caret are left as typed.
                worklist.PATIENT_NAME = FormatPatientOrProviderName(strPatName);
            }

            string strReferringPhysicianName = worklist.REFERRING_PHYSICIAN_NAME;
            if (string.IsNullOrEmpty(strReferringPhysicianName) != true)
            {
                worklist.REFERRING_PHYSICIAN_NAME = FormatPatientOrProviderName(strReferringPhysicianName);
            }

            string strRequestingPhysician = worklist.REQUESTING_PHYSICIAN;
            if (string.IsNullOrEmpty(strRequestingPhysician) != true)
            {
                worklist.REQUESTING_PHYSICIAN = FormatPatientOrProviderName(strRequestingPhysician);
            }

            string strSchedPerformingPhysicianName = worklist.SCHEDULED_PERFORMING_PHYSICIAN_NAME;
            if (string.IsNullOrEmpty(strSchedPerformingPhysicianName) != true)
            {
                worklist.SCHEDULED_PERFORMING_PHYSICIAN_NAME = FormatPatientOrProviderName(strSchedPerformingPhysicianName);
            }



        }

        

        /// <summary>
        /// Every order sorts descending, including the default by WorkOrderID. An unknown or empty
        /// key falls to the default case, so the query always carries an ordering.
        /// </summary>
        private void SortWorkorders(ref IQueryable<worklist> workorders, string Sorting_Order)
        {
            switch (Sorting_Order)
            {
                case "Order_Modality":
                    workorders = workorders.OrderByDescending(w => w.MODALITY);
                    break;
                case "Order_PatientName":
                    workorders = workorders.OrderByDescending(w => w.PATIENT_NAME);
                    break;
                case "Order_ProcedureDate":
                    workorders = workorders.OrderByDescending(w => w.SCHEDULED_PROCEDURE_STEP_START_DATE);
                    break;

                default:
                    workorders = workorders.OrderByDescending(w => w.WorkOrderID);
                    break;
            }
        }
        
        #endregion Private Methods


    }
}
