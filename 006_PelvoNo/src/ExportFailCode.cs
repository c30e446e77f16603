namespace PelvoNo;

/// <summary>
/// None is zero, so a default value reports no failure.
/// </summary>
public enum ExportFailCode
{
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
	ValidationErrorMissingPatientDetails = 22
}
