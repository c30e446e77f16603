/*
 * Startup for the web application. Application_Start wires view engines, Web API, filters, routes
 * and bundles, then seeds the worklist database. initWLManagerConfig reads the name/value rows of
 * the configuration table and inserts defaults for the eight setting names it lacks. initDropDowns
 * gives the modality, AE title and procedure location tables one starting row when empty. Both
 * open their own worklistEntities context, so the database must be reachable at start.
 */
namespace DICOMWorklistManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.Http;
    using System.Web.Mvc;
    using System.Web.Routing;

    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            // Clearing the engines and adding back only Razor means views are resolved by Razor
            // alone, without the Web Forms engine's search locations.
            System.Web.Mvc.ViewEngines.Engines.Clear();
            System.Web.Mvc.ViewEngines.Engines.Add(new RazorViewEngine());
            AreaRegistration.RegisterAllAreas();

            // Web API routes go into the route table before the MVC routes, so api/... URLs match
            // DefaultApi first.
            WebApiConfig.Register(GlobalConfiguration.Configuration);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            BundleConfig.RegisterBundles(System.Web.Optimization.BundleTable.Bundles);
            AuthConfig.RegisterAuth();
            // Seeding runs after framework setup; an exception thrown here stops the application
            // from starting.
            initWLManagerConfig();
            initDropDowns();
        }
        private void initWLManagerConfig()
        {
            worklistEntities dc = new worklistEntities();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            IQueryable<wlmanagerconfig> wlmanagerconfigRows = dc.wlmanagerconfigs as IQueryable<wlmanagerconfig>;
            if (wlmanagerconfigRows.Count() > 0)
            {
                foreach (wlmanagerconfig conf in wlmanagerconfigRows)
                {
                    // Dictionary.Add throws ArgumentException when two rows share a SettingName,
                    // which would abort startup.
                    dict.Add(conf.SettingName, conf.SettingValue);
                }
            }

            Dictionary<string, string> defaultSetting = new Dictionary<string, string>();
            defaultSetting.Add("DefaultPatientSex", "F");
            defaultSetting.Add("DefaultModality", "US");
            defaultSetting.Add("InstitutionName", "EXAMPLE IMAGING, INC.");
            defaultSetting.Add("DefaultRequestedProcedurePriority", "ROUTINE");
            defaultSetting.Add("DefaultReasonForTheRequestedProcedure", "Default");
            defaultSetting.Add("DefaultScheduledStationAETitle", "AETITLE");
            defaultSetting.Add("DefaultScheduledProcedureStepLocation", "Location");
            defaultSetting.Add("DefaultResultsPerPage", "5");
            Boolean savechanges = false;
            foreach (KeyValuePair<string, string> kv in defaultSetting)
            {
                // Existing values are never overwritten, so edits made in the table survive
                // restarts. For example, if only DefaultModality is stored, the other seven rows
                // are added.
                if (!(dict.ContainsKey(kv.Key)))
                {
                    dc.wlmanagerconfigs.Add(new wlmanagerconfig { SettingName = kv.Key, SettingValue = kv.Value });
                    savechanges = true;
                }
            }
            // One SaveChanges commits all added rows together; nothing is written when every
            // setting already exists.
            if (savechanges)
            {
                dc.SaveChanges();
            }

        }
        private void initDropDowns()
        {
            worklistEntities dc = new worklistEntities();
            // A table is seeded only when it is completely empty: one existing row, even a
            // different code, means "US" is not added. Each table is saved separately, so a
            // failure on a later table keeps the earlier inserts.
            if (dc.wlmodalities.Count() == 0)
            {
                dc.wlmodalities.Add(new wlmodality { ModalityCode = "US"  });
                dc.SaveChanges();
            }
            if (dc.wlaetitles.Count() == 0)
            {
                dc.wlaetitles.Add(new wlaetitle { AETitleName = "AETITLE" });
                dc.SaveChanges();
            }
            if (dc.wlprocedurelocations.Count() == 0)
            {
                dc.wlprocedurelocations.Add(new wlprocedurelocation { ProcedureLocationName = "Location" });
                dc.SaveChanges();
            }
        }
    }
}
