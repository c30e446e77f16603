/*
 * Runs the worklist site's controllers directly against the worklist database. The constructor
 * empties all eleven tables before each test, and StartApplication replays the site start-up by
 * reflection. Order builds a complete order, and Save posts it through Create, counting a redirect
 * as success. The tests read results back through fresh worklistEntities contexts to check
 * seeding, TempData validation messages, name formatting, patient records, lookup, search, sort,
 * paging, edit, delete and one lookup list. The orderer in front places this collection after all
 * the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using DICOMWorklistManager;
using DICOMWorklistManager.Controllers;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Momentum.Tests.WorklistTestsLast", "Momentum.Tests")]

namespace Momentum.Tests
{
	/// <summary>
	/// Application_Start (AreaRegistration) hands Mono's configuration over to System.Web for the
	/// rest of the process, so the tests that read App.config themselves run before the worklist's.
	/// </summary>
	public class WorklistTestsLast : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
		{
			// OrderBy on a bool puts false before true and is stable. So every other collection
			// keeps its order, and any whose display name contains WorklistTests moves to the end.
			return collections.OrderBy(c => c.DisplayName.Contains(nameof(WorklistTests)));
		}
	}

	/// <summary>
	/// The worklist web app's controllers as MVC calls them, on the worklist database of the MariaDB
	/// server that test.sh starts (schema from 002's worklist.sql); every test starts on empty tables.
	/// </summary>
	public class WorklistTests
	{
		static readonly string[] Tables = { "wlaetitle", "wlmanagerconfig", "wlmodality", "wlpatient", "wlperformingphysician",
			"wlproceduredescription", "wlprocedurelocation", "wlprocedurereason", "wlreferringphysician", "wlrequestingphysician", "worklist" };

		public WorklistTests()
		{
			// xUnit builds a new instance for each test, so this clearing runs before every test.
			// The table names are fixed constants pasted into the SQL.
			using (var db = new worklistEntities())
				foreach (string table in Tables)
					db.Database.ExecuteSqlCommand("DELETE FROM `" + table + "`");
		}

		/// <summary>
		/// The flag is process-wide, so it relies on tests running one at a time, which the
		/// assembly attribute in ServiceWrapperTests sets.
		/// </summary>
		static bool started;

		/// <summary>
		/// Application_Start, as the site's first request runs it; its routes are registered once a
		/// process, so later starts run only its two seeding steps.
		/// </summary>
		static void StartApplication()
		{
			// The first call runs all of Application_Start, route registration included, and later
			// calls run only the two seeding methods. Each is looked up by name as a non-public
			// instance method. A renamed method makes GetMethod return null and Invoke throw.
			var steps = started ? new[] { "initWLManagerConfig", "initDropDowns" } : new[] { "Application_Start" };
			started = true;
			foreach (string step in steps)
				typeof(MvcApplication).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new MvcApplication(), null);
		}

		/// <summary>
		/// A complete, valid order. Its MODALITY of MR is not what gets saved; see the US assertion
		/// in the create test.
		/// </summary>
		static worklist Order(string id, string name, DateTime birth, string procedure = "USABD^US Abdomen") => new worklist
		{
			PATIENT_ID = id, PATIENT_NAME = name, PATIENT_BIRTH_DATE = birth, PATIENT_SEX = "M", PATIENT_WEIGHT = 80,
			MODALITY = "MR", SCHEDULED_PROCEDURE_STEP_DESCRIPTION = procedure, REFERRING_PHYSICIAN_NAME = "Jane Doe",
			SCHEDULED_PROCEDURE_STEP_START_DATE = new DateTime(2026, 12, 14), SCHEDULED_PROCEDURE_STEP_START_TIME = new DateTime(2026, 12, 14, 14, 45, 0), STUDY_INSTANCE_UID = "1.2.3"
		};

		static void Save(params worklist[] orders)
		{
			foreach (var order in orders)
				Assert.IsType<RedirectToRouteResult>(new worklistsController().Create(order, "Create"));
		}

		[Fact]
		public void HomeRedirectsToTheWorklistAndShowsAboutAndContact()
		{
			var home = new HomeController();
			var index = Assert.IsType<RedirectToRouteResult>(home.Index());
			Assert.Equal("worklists", index.RouteValues["controller"]);
			Assert.Equal("Index", index.RouteValues["action"]);
			Assert.Equal("Your app description page.", ((ViewResult)home.About()).ViewBag.Message);
			Assert.Equal("Your contact page.", ((ViewResult)home.Contact()).ViewBag.Message);
		}

		[Fact]
		public void ApplicationStartSeedsWhatIsMissingOnly()
		{
			using (var db = new worklistEntities())
			{
				db.wlmanagerconfigs.Add(new wlmanagerconfig { SettingName = "DefaultModality", SettingValue = "CT" });
				db.SaveChanges();
			}
			StartApplication();
			StartApplication();
			using (var db = new worklistEntities())
			{
				// Two runs over one preset row end with eight settings and the preset CT kept.
				// Single on the modality, AE title and location tables shows the second run added
				// no duplicates.
				Assert.Equal(8, db.wlmanagerconfigs.Count());
				Assert.Equal("CT", db.wlmanagerconfigs.Single(c => c.SettingName == "DefaultModality").SettingValue);
				Assert.Equal("US", db.wlmodalities.Single().ModalityCode);
				Assert.Equal("AETITLE", db.wlaetitles.Single().AETitleName);
				Assert.Equal("Location", db.wlprocedurelocations.Single().ProcedureLocationName);
			}
		}

		[Fact]
		public void CreateOrderStartsFromTheSettingsValidatesAndSavesOrderAndPatient()
		{
			StartApplication();
			new ModalitiesController().Create(new wlmodality { ModalityCode = "US" });
			var form = (worklist)((ViewResult)new worklistsController().Create()).Model;
			Assert.Equal("EXAMPLE IMAGING, INC.", form.INSTITUTION_NAME);
			Assert.Equal("AETITLE", form.SCHEDULED_STATION_AE_TITLE);
			Assert.StartsWith("1.2.826.0.1.3680043.2.321.10", form.STUDY_INSTANCE_UID);
			Assert.Contains(form.AETitles, i => i.Value == "AETITLE");
			Assert.NotNull(form.ProcedurePriorities);

			var controller = new worklistsController();
			var invalid = Order("P1", "", new DateTime(1970, 3, 4));
			Assert.IsType<ViewResult>(controller.Create(invalid, "Create"));
			Assert.Equal("Create: Missing Patient Name", controller.TempData["ErrorMessage"]);
			invalid = Order("P1", "John Smith", new DateTime(1970, 3, 4));
			invalid.PATIENT_BIRTH_DATE = null;
			controller.Create(invalid, "Create");
			Assert.Equal("Create: Missing Patient DoB", controller.TempData["ErrorMessage"]);

			Save(Order("P1", "John Smith", new DateTime(1970, 3, 4)));
			using (var db = new worklistEntities())
			{
				var saved = db.worklists.Single();
				// Saving turns spaces in names into carets, for the patient and the referring
				// physician alike. It takes the procedure ID from the text before the caret in
				// USABD^US Abdomen.
				Assert.Equal("John^Smith", saved.PATIENT_NAME);
				Assert.Equal("Jane^Doe", saved.REFERRING_PHYSICIAN_NAME);
				Assert.Equal("US", saved.MODALITY); // from the procedure's ID, a known modality
				Assert.Equal("USABD", saved.REQUESTED_PROCEDURE_ID);
				Assert.Equal("USABD", saved.SCHEDULED_PROCEDURE_STEP_ID);
				// The admission ID is filled with the patient ID. A wlpatient row is created with
				// the name, the birth date and a weight of 80 as a decimal.
				Assert.Equal("P1", saved.ADMISSION_ID);
				var patient = db.wlpatients.Single();
				Assert.Equal("John^Smith", patient.PatName);
				Assert.Equal(new DateTime(1970, 3, 4), patient.PatBirthDate);
				Assert.Equal(80m, patient.PatWeight);
			}
			// Another patient of the same name gets a record of their own.
			Save(Order("P2", "John Smith", new DateTime(1981, 5, 6)));
			using (var db = new worklistEntities())
				Assert.Equal(new[] { "P1", "P2" }, db.wlpatients.OrderBy(p => p.PatID).Select(p => p.PatID).ToArray());
		}

		[Fact]
		public void LookupFillsThePatientOrSaysNothingWasFound()
		{
			Save(Order("P100", "John Smith", new DateTime(1970, 3, 4)));
			var controller = new worklistsController();
			Assert.IsType<ViewResult>(controller.Create(new worklist { PATIENT_ID = "P10" }, "Lookup"));
			Assert.Null(controller.TempData["ErrorMessage"]);
			// P10 is only part of P100, yet the lookup fills the form from that order through
			// ModelState raw values. The birth date comes back as month/day/year without leading
			// zeros.
			Assert.Equal("P100", controller.ModelState["PATIENT_ID"].Value.RawValue);
			Assert.Equal("John^Smith", controller.ModelState["PATIENT_NAME"].Value.RawValue);
			Assert.Equal("3/4/1970", controller.ModelState["PATIENT_BIRTH_DATE"].Value.RawValue);

			controller = new worklistsController();
			controller.Create(new worklist { PATIENT_ID = "nobody", PATIENT_NAME = "Nobody" }, "Lookup");
			Assert.Equal("Lookup: Nothing found matching specified Patient ID/Name", controller.TempData["ErrorMessage"]);
		}

		[Fact]
		public void IndexSearchesSortsAndPages()
		{
			Save(Order("A1", "Anna Adams", new DateTime(1980, 1, 1)), Order("B2", "Bert Brown", new DateTime(1990, 2, 2)),
				Order("C3", "Carl Clark", new DateTime(2000, 3, 3)));
			PagedList.PagedList<worklist> Index(string command, string sort, string search, int? page, int? perPage) =>
				(PagedList.PagedList<worklist>)new worklistsController().Index(command, sort, search, null, page, perPage).Model;

			// The default order is the reverse of the save order: C3, B2, A1.
			Assert.Equal(new[] { "C3", "B2", "A1" }, Index(null, null, null, null, null).Select(w => w.PATIENT_ID));
			// The search text is the birth date formatted by the current culture, and only B2's
			// date matches it.
			Assert.Equal("B2", Index("Search", null, new DateTime(1990, 2, 2).ToString(), null, null).Single().PATIENT_ID);
			Assert.Equal("A1", Index("Search", null, "Adam", null, null).Single().PATIENT_ID);
			// The names are stored as Carl^Clark, Bert^Brown and Anna^Adams, so Order_PatientName
			// sorts them descending.
			Assert.Equal(new[] { "C3", "B2", "A1" }, Index(null, "Order_PatientName", null, null, null).Select(w => w.PATIENT_ID));
			// Page 2 at 2 per page holds only the third row, A1, and 3 rows at 2 per page make 2
			// pages.
			var page = Index(null, null, null, 2, 2);
			Assert.Equal("A1", page.Single().PATIENT_ID);
			// The list shows an order's time on a 24-hour clock.
			Assert.Equal("14:45:00", MyMvcRazorHelpers.HtmlHelperExtensions.OnlyTimeFormat(null, page.Single().SCHEDULED_PROCEDURE_STEP_START_TIME.Value).ToString());
			Assert.Equal(2, page.PageCount);

			// Without Results_Per_Page the DefaultResultsPerPage setting decides.
			using (var db = new worklistEntities())
			{
				db.wlmanagerconfigs.Add(new wlmanagerconfig { SettingName = "DefaultResultsPerPage", SettingValue = "1" });
				db.SaveChanges();
			}
			// With one result per page, the same three orders span 3 pages.
			Assert.Equal(3, Index(null, null, null, null, null).PageCount);
		}

		[Fact]
		public void AnEmptyWorklistOrSearchGivesNoRows()
		{
			var list = (PagedList.PagedList<worklist>)new worklistsController().Index(null, null, null, null, null, null).Model;
			Assert.Empty(list);
			Save(Order("A1", "Anna Adams", new DateTime(1980, 1, 1)));
			list = (PagedList.PagedList<worklist>)new worklistsController().Index("Search", null, "nobody", null, null, null).Model;
			Assert.Empty(list);
		}

		[Fact]
		public void OrdersAreShownEditedAndDeleted()
		{
			Save(Order("P1", "John Smith", new DateTime(1970, 3, 4)));
			int id;
			using (var db = new worklistEntities())
				id = db.worklists.Single().WorkOrderID;
			var order = (worklist)new worklistsController().Details(id).Model;
			Assert.Equal("P1", order.PATIENT_ID);

			var edit = (worklist)((ViewResult)new worklistsController().Edit(id)).Model;
			Assert.NotNull(edit.Modalities);
			edit.PATIENT_NAME = "John Smith Jr";
			edit.HL7_MESSAGE = "MSH|^~\\&|";
			Assert.IsType<RedirectToRouteResult>(new worklistsController().Edit(edit));
			using (var db = new worklistEntities())
			{
				// Each space becomes a caret, so Jr becomes a third name component, and the
				// patient row follows the edited name. The HL7 text is kept as given, carets and
				// backslash included.
				Assert.Equal("John^Smith^Jr", db.worklists.Single().PATIENT_NAME);
				Assert.Equal("MSH|^~\\&|", db.worklists.Single().HL7_MESSAGE);
				Assert.Equal("John^Smith^Jr", db.wlpatients.Single().PatName);
			}
			edit.PATIENT_ID = null;
			var controller = new worklistsController();
			Assert.IsType<ViewResult>(controller.Edit(edit));
			// On an edit too, the missing patient ID comes back as the view with a message that
			// begins with Create:.
			Assert.Equal("Create: Missing Patient ID", controller.TempData["ErrorMessage"]);

			// Delete only shows the order; the row goes when DeleteConfirmed runs.
			Assert.Equal(id, ((worklist)((ViewResult)new worklistsController().Delete(id)).Model).WorkOrderID);
			new worklistsController().DeleteConfirmed(id);
			using (var db = new worklistEntities())
				Assert.Empty(db.worklists);
		}

		[Fact]
		public void LookupListRowsAreCreatedShownEditedAndDeleted()
		{
			var controller = new ReferringPhysiciansController();
			Assert.IsType<RedirectToRouteResult>(controller.Create(new wlreferringphysician { ReferringPhysicianName = "Jane Doe" }));
			// Index's model is a List, and RefNo is the key that Details, Edit and DeleteConfirmed
			// take.
			var row = ((System.Collections.Generic.List<wlreferringphysician>)((ViewResult)new ReferringPhysiciansController().Index()).Model).Single();
			Assert.Equal("Jane Doe", ((wlreferringphysician)((ViewResult)new ReferringPhysiciansController().Details(row.RefNo)).Model).ReferringPhysicianName);
			new ReferringPhysiciansController().Edit(new wlreferringphysician { RefNo = row.RefNo, ReferringPhysicianName = "Jane Roe" });
			Assert.Equal("Jane Roe", ((wlreferringphysician)((ViewResult)new ReferringPhysiciansController().Edit(row.RefNo)).Model).ReferringPhysicianName);
			new ReferringPhysiciansController().DeleteConfirmed(row.RefNo);
			Assert.Empty((System.Collections.Generic.List<wlreferringphysician>)((ViewResult)new ReferringPhysiciansController().Index()).Model);
		}
	}
}
