/*
 * Names the image-processing modes; 0 to 14 are explicit, and Default onward count on implicitly,
 * so Default is 15 and Standard is 23.
 */
namespace PelvoNo;

public enum ImageProcessMode
{
    Thumbnails = 0,
    IndividualExport = 1,
    EmailExport = 2,
    StitchedExport = 3,
    ExportWithHTML = 4,
    StructuredReportExport = 5,
    ReadInstanceUIDs = 6,
    UpdateSorting = 7,
    Archive = 8,
    ExcelConfig = 9,
    CreateCloudArchive = 10,
    Encrypt = 11,
    Decrypt = 12,
    ConvertCine = 13,
    CloudUpload = 14,
    Default,
    OPEN_ALL,
    OPEN,
    CHANGE_ATTRIBUTE,
    INSERT,
    modeAll,
    Regenerate,
    ExportChart,
    Standard
}
