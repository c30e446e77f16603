using System;
using PelvoNo;
using PelvoNo.Model;
using Xunit;

namespace Momentum.Tests
{
	/// <summary>
	/// What the background service's jobs rest on and runs without its service object (which
	/// stops at its first hidden read) or PelvoNo's MomentumTools (which stops at its static
	/// fields): the worklist copy of its order look-up and the study texts of its log lines.
	/// </summary>
	public class MomentumServiceTests
	{
		[Fact]
		public void AWorkOrderIsCopiedWithTheScheduledDateAndTimeOfDayAndMissingDatesGiveMinValue()
		{
			var order = new worklist
			{
				PATIENT_NAME = "DOE^JANE", PATIENT_SEX = "F", PATIENT_BIRTH_DATE = new DateTime(1980, 1, 1), REQUESTED_PROCEDURE_ID = "A1",
				SCHEDULED_PROCEDURE_STEP_START_DATE = new DateTime(2020, 3, 5, 9, 0, 0), SCHEDULED_PROCEDURE_STEP_START_TIME = new DateTime(1900, 1, 1, 14, 30, 0),
				MODALITY = "US", REQUESTING_PHYSICIAN = "SMITH", SCHEDULED_PERFORMING_PHYSICIAN_NAME = "JONES", REQUESTED_PROCEDURE_DESCRIPTION = "PELVIS"
			};
			var psd = new PatientStudyData(false);
			Assert.True(MomentumService.MomentumService.CopyWorkOrderToPatientStudyData(order, ref psd));
			Assert.Equal(("DOE^JANE", "F", "A1", "US", "SMITH", "JONES", "PELVIS"),
				(psd.PatientName, psd.PatientSex, psd.AccessionNumber, psd.Modality, psd.ReferringPhysician, psd.PerformingPhysician, psd.StudyDesc));
			Assert.Equal(new DateTime(2020, 3, 5, 14, 30, 0), psd.StudyDateTime);
			Assert.Equal(new DateTime(1980, 1, 1), psd.PatientBirthDate);

			order.SCHEDULED_PROCEDURE_STEP_START_TIME = null;
			order.PATIENT_BIRTH_DATE = null;
			Assert.True(MomentumService.MomentumService.CopyWorkOrderToPatientStudyData(order, ref psd));
			Assert.Equal(DateTime.MinValue, psd.StudyDateTime);
			Assert.Equal(DateTime.MinValue, psd.PatientBirthDate);
			Assert.Equal(new DateTime(2020, 3, 5, 9, 0, 0), psd.StudyDate);
		}

		[Fact]
		public void StudyTextsNameThePatientOnlyInTheLabel()
		{
			var psd = new PatientStudyData(false) { PatientID = "P1", PatientName = "doe^jane", StudyDate = new DateTime(2024, 1, 15), IntPatID = 3, IntStuID = 7, StudyID = "S1" };
			Assert.Equal("P1 doe^jane 2024-01-15", psd.GetStudyLabel());
			Assert.Equal("D", psd.DriveLetter());
			Assert.Equal("[IntPatID=3, IntStuID=7, StudyID=S1]", psd.ToString());
			Assert.Equal(string.Empty, new PatientStudyData(false).DriveLetter());
		}
	}
}
