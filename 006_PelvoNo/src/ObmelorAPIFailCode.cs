/*
 * Numbers the outcomes of Obmelor API calls, 0 meaning none; every value from 0 to 20 is explicit,
 * so adding members never renumbers existing ones.
 */
namespace PelvoNo;

public enum ObmelorAPIFailCode
{
	None = 0,
	Unknown = 1,
    APIKeyMissing = 2,
    APISecretMissing = 3,
    PracticeIDMissing = 4,
    DepartmentIDMissing = 5,
    PatientIDMissing = 6,
    ProviderNameMissing = 7,
    StudyDateMissing = 8,
    ProviderNameNotFoundInObmelor = 9,
    PDFFileTooLarge = 10,
    APIError = 11,
    APIUnauthorized = 12,
    APIHTTPError = 13,
    TemporaryFailure = 14,
    UnsupportedMediaType = 15,
    Unperformed = 16,
    Unnecessary = 17,
    RemoteCancel = 18,
    NoJSON = 19,
    Exception = 20
}
