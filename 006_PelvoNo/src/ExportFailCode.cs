/*
 * Numbers the reasons an export can fail, 0 meaning none. Members up to 49 carry explicit values,
 * so each keeps its number whatever is added around it; the members after them are numbered
 * implicitly.
 */
namespace PelvoNo;

public enum ExportFailCode
{
	/// <summary>
	/// As 0, None is also the value a default or unassigned ExportFailCode holds.
	/// </summary>
	None = 0,
	Unknown = 1,
	BadInsertDate = 2,
	ErrorParsingDBValues = 3,
	ErrorProcessingImages = 4,
	CineUnsupported = 5,
	ImageFormatUnsupported = 6,
	MissingDoB = 7,
	MissingSex = 8,
	MissingRefPhysician = 9,
	MissingAccessionNum = 10,
	MissingPatID = 11,
	MissingPatName = 12,
	MissingStudyDesc = 13,
	HL7Failure = 14,
	MissingPerfPhysician = 15,
	NoImagesToExport = 16,
    /// <summary>
    /// Codes 17 to 21 are Obmelor-specific export failures.
    /// </summary>
    ObmelorAPIFailure = 17,
    ObmelorAPIProviderMissing = 18,
	ObmelorAPIProviderNotFound = 19,
	ObmelorAPIPatientIDMissing = 20,
	ObmelorAPIStudyDateMissing = 21,
	ValidationErrorMissingPatientDetails = 22,
    /// <summary>
    /// Codes from 23 tell which export field is too long or holds characters it may not.
    /// </summary>
	ExportFailPatientIDTooLong = 23,
	ExportFailPatientIDInvalidChars = 24,
	ExportFailDOBTooLong = 25,
	ExportFailDOBInvalatidChars = 26,
	ExportFailFirstNameTooLong = 27,
	ExportFailFirstNameInvalidChars = 28,
	ExportFailLastNameTooLong = 29,
	ExportFailLastNameInvalidChars = 30,
	ExportFaildMiddleNameTooLong = 31,
	ExportFailMiddleNameInvalidChars = 32,
	ExportFailPhysicianIDTooLong = 33,
	ExportFailPhysicianIDInvalidChars = 34,
	ExportFailPhysicianFirstNameTooLong = 35,
	ExportFailPhysicianFirstNameInvalidChars = 36,
	ExportFailPhysicianLastNameTooLong = 37,
	ExportFailPhysicianLastNameInvalidChars = 38,
	ExportFailPhysicianMiddleNameTooLong = 39,
	ExportFailPhysicianMiddleNameInvalidChars = 40,
	/// <summary>
	/// Study ID has only a too-long code, so the radiologist pairs start at 42.
	/// </summary>
	ExportFailStudyIdTooLong = 41,
	ExportFailRadiologistIDTooLong = 42,
	ExportFailRadiologistIDInvalidChars = 43,
	ExportFailRadiologistFirstNameTooLong = 44,
	ExportFailRadiologistFirstNameInvalidChars = 45,
	ExportFailRadiologistLastNameTooLong = 46,
	ExportFailRadiologistLastNameInvalidChars = 47,
	ExportFailRadiologistMiddleNameTooLong = 48,
	ExportFailRadiologistMiddleNameInvalidChars = 49,
	/// <summary>
	/// Values from here are implicit, counting on from 49: E_IOERROR is 50 and
	/// E_VERIFY_EXPORTED_DATA_FAILED_4 is 58, so inserting a member above shifts them all.
	/// </summary>
	E_IOERROR,
	E_IMPORTER,
	E_INTERNAL_ASSERT_FAILURE,
	E_OUT_OF_DISK_SPACE,
	E_UPLOAD,
	E_VERIFY_EXPORTED_DATA_FAILED_1,
	E_VERIFY_EXPORTED_DATA_FAILED_2,
	E_VERIFY_EXPORTED_DATA_FAILED_3,
	E_VERIFY_EXPORTED_DATA_FAILED_4,
	/// <summary>
	/// FailCode_attemptsMax comes out as 59.
	/// </summary>
	FailCode_attemptsMax
}
