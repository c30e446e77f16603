/*
 * Typed access to the viewer's per-user settings, built on ApplicationSettingsBase. Each property
 * reads and writes the base indexer under its own name. When nothing is stored for a key, the
 * DefaultSettingValue text is converted to the property's type. All code shares the single Default
 * instance, so an assignment is seen everywhere at once but stays in memory until Save is called
 * on it. Forms such as EmailAddressBookForm read the values directly, so a change of key or type
 * affects every reader.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing.Drawing2D;

namespace MomentumViewer.Properties
{
    /// <summary>
    /// The viewer's user settings (user.config), with their defaults.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized makes access to the indexer lock, so timers and other threads can read and
        /// write safely. The static initializer runs once, so every caller shares this instance
        /// together with its unsaved changes.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// nameof keeps each stored key equal to the property name. Renaming a property therefore
        /// changes its key, and a value saved under the old name is no longer read; the property
        /// falls back to its default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")] public bool AlwaysIncludeReportImages { get => (bool)this[nameof(AlwaysIncludeReportImages)]; set => this[nameof(AlwaysIncludeReportImages)] = value; }
        /// <summary>
        /// Boolean defaults are the text "True" or "False", converted on first read. AutoConnect,
        /// ShowListPanel and ShowOptions are among the few that start as true.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")] public bool AutoConnect { get => (bool)this[nameof(AutoConnect)]; set => this[nameof(AutoConnect)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool AutoHide { get => (bool)this[nameof(AutoHide)]; set => this[nameof(AutoHide)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool BurnExportToDisc { get => (bool)this[nameof(BurnExportToDisc)]; set => this[nameof(BurnExportToDisc)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool CineImageExports { get => (bool)this[nameof(CineImageExports)]; set => this[nameof(CineImageExports)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool CompactLayout { get => (bool)this[nameof(CompactLayout)]; set => this[nameof(CompactLayout)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool CropAnonymousCine { get => (bool)this[nameof(CropAnonymousCine)]; set => this[nameof(CropAnonymousCine)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool DebugMode { get => (bool)this[nameof(DebugMode)]; set => this[nameof(DebugMode)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool EmailReportOnly { get => (bool)this[nameof(EmailReportOnly)]; set => this[nameof(EmailReportOnly)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ExcludeChecked { get => (bool)this[nameof(ExcludeChecked)]; set => this[nameof(ExcludeChecked)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ExportReportCsv { get => (bool)this[nameof(ExportReportCsv)]; set => this[nameof(ExportReportCsv)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ExportReportSr { get => (bool)this[nameof(ExportReportSr)]; set => this[nameof(ExportReportSr)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ExportReportText { get => (bool)this[nameof(ExportReportText)]; set => this[nameof(ExportReportText)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ExportStructuredReport { get => (bool)this[nameof(ExportStructuredReport)]; set => this[nameof(ExportStructuredReport)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ExportWithoutSelection { get => (bool)this[nameof(ExportWithoutSelection)]; set => this[nameof(ExportWithoutSelection)] = value; }
        /// <summary>
        /// FirstRun stays true in a profile with nothing stored until code sets it to false and
        /// saves.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")] public bool FirstRun { get => (bool)this[nameof(FirstRun)]; set => this[nameof(FirstRun)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool IncludeChecked { get => (bool)this[nameof(IncludeChecked)]; set => this[nameof(IncludeChecked)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool LoopMedia { get => (bool)this[nameof(LoopMedia)]; set => this[nameof(LoopMedia)] = value; }
        /// <summary>
        /// MainFormMaximized and WindowMaximized are separate keys, as are the MainForm and Window
        /// position and size values further down. Writing one never changes the other.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")] public bool MainFormMaximized { get => (bool)this[nameof(MainFormMaximized)]; set => this[nameof(MainFormMaximized)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool MuteMedia { get => (bool)this[nameof(MuteMedia)]; set => this[nameof(MuteMedia)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool QuickExport { get => (bool)this[nameof(QuickExport)]; set => this[nameof(QuickExport)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ReportWorksheetsOnSinglePage { get => (bool)this[nameof(ReportWorksheetsOnSinglePage)]; set => this[nameof(ReportWorksheetsOnSinglePage)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool RestartingElevated { get => (bool)this[nameof(RestartingElevated)]; set => this[nameof(RestartingElevated)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool SecondaryCaptureFirst { get => (bool)this[nameof(SecondaryCaptureFirst)]; set => this[nameof(SecondaryCaptureFirst)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ShowDebugInfo { get => (bool)this[nameof(ShowDebugInfo)]; set => this[nameof(ShowDebugInfo)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ShowExceptionMessages { get => (bool)this[nameof(ShowExceptionMessages)]; set => this[nameof(ShowExceptionMessages)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ShowIpcErrorDialogs { get => (bool)this[nameof(ShowIpcErrorDialogs)]; set => this[nameof(ShowIpcErrorDialogs)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowListPanel { get => (bool)this[nameof(ShowListPanel)]; set => this[nameof(ShowListPanel)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool ShowOptions { get => (bool)this[nameof(ShowOptions)]; set => this[nameof(ShowOptions)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ShowOverlay { get => (bool)this[nameof(ShowOverlay)]; set => this[nameof(ShowOverlay)] = value; }
        /// <summary>
        /// UpgradeRequired is true wherever no value is stored, which includes a freshly created
        /// user.config, until code sets it to false and saves.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")] public bool UpgradeRequired { get => (bool)this[nameof(UpgradeRequired)]; set => this[nameof(UpgradeRequired)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool UseCustomLayout { get => (bool)this[nameof(UseCustomLayout)]; set => this[nameof(UseCustomLayout)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ViewInWindowsMode { get => (bool)this[nameof(ViewInWindowsMode)]; set => this[nameof(ViewInWindowsMode)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool WindowMaximized { get => (bool)this[nameof(WindowMaximized)]; set => this[nameof(WindowMaximized)] = value; }
        /// <summary>
        /// Integer defaults are converted from their text. DateRange starts at 7, and every other
        /// number keeps its own default until it is stored.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("7")] public int DateRange { get => (int)this[nameof(DateRange)]; set => this[nameof(DateRange)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int DropOutImages { get => (int)this[nameof(DropOutImages)]; set => this[nameof(DropOutImages)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int FolderIndex { get => (int)this[nameof(FolderIndex)]; set => this[nameof(FolderIndex)] = value; }
        /// <summary>
        /// These keys start with a lowercase letter, and the key is exactly the property name.
        /// Changing only the case still produces a different key.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public int imageHeight { get => (int)this[nameof(imageHeight)]; set => this[nameof(imageHeight)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int imageLocationX { get => (int)this[nameof(imageLocationX)]; set => this[nameof(imageLocationX)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int imageLocationY { get => (int)this[nameof(imageLocationY)]; set => this[nameof(imageLocationY)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int imageWidth { get => (int)this[nameof(imageWidth)]; set => this[nameof(imageWidth)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int LogoHeight { get => (int)this[nameof(LogoHeight)]; set => this[nameof(LogoHeight)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int LogoWidth { get => (int)this[nameof(LogoWidth)]; set => this[nameof(LogoWidth)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int LogoX { get => (int)this[nameof(LogoX)]; set => this[nameof(LogoX)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int LogoY { get => (int)this[nameof(LogoY)]; set => this[nameof(LogoY)] = value; }
        /// <summary>
        /// The geometry values default to 0, so a reader cannot tell a stored 0 from a value that
        /// was never saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public int MainFormHeight { get => (int)this[nameof(MainFormHeight)]; set => this[nameof(MainFormHeight)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int MainFormLeft { get => (int)this[nameof(MainFormLeft)]; set => this[nameof(MainFormLeft)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int MainFormTop { get => (int)this[nameof(MainFormTop)]; set => this[nameof(MainFormTop)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int MainFormWidth { get => (int)this[nameof(MainFormWidth)]; set => this[nameof(MainFormWidth)] = value; }
        /// <summary>
        /// The splitter distances start at 300 and 200, where the geometry values above start at 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("300")] public int MainSplitterDistance { get => (int)this[nameof(MainSplitterDistance)]; set => this[nameof(MainSplitterDistance)] = value; }
        [UserScopedSetting, DefaultSettingValue("200")] public int SplitterDistance { get => (int)this[nameof(SplitterDistance)]; set => this[nameof(SplitterDistance)] = value; }
        /// <summary>
        /// Thumbnails default to 128 by 128, and both zoom levels start at 1.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("128")] public int ThumbHeight { get => (int)this[nameof(ThumbHeight)]; set => this[nameof(ThumbHeight)] = value; }
        [UserScopedSetting, DefaultSettingValue("1")] public int ThumbnailZoomLevel { get => (int)this[nameof(ThumbnailZoomLevel)]; set => this[nameof(ThumbnailZoomLevel)] = value; }
        [UserScopedSetting, DefaultSettingValue("128")] public int ThumbWidth { get => (int)this[nameof(ThumbWidth)]; set => this[nameof(ThumbWidth)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int WindowHeight { get => (int)this[nameof(WindowHeight)]; set => this[nameof(WindowHeight)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int WindowLeft { get => (int)this[nameof(WindowLeft)]; set => this[nameof(WindowLeft)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int WindowTop { get => (int)this[nameof(WindowTop)]; set => this[nameof(WindowTop)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int WindowWidth { get => (int)this[nameof(WindowWidth)]; set => this[nameof(WindowWidth)] = value; }
        [UserScopedSetting, DefaultSettingValue("1")] public int ZoomLevel { get => (int)this[nameof(ZoomLevel)]; set => this[nameof(ZoomLevel)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ClinicName { get => (string)this[nameof(ClinicName)]; set => this[nameof(ClinicName)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string DatabaseName { get => (string)this[nameof(DatabaseName)]; set => this[nameof(DatabaseName)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string DiscBurnPath { get => (string)this[nameof(DiscBurnPath)]; set => this[nameof(DiscBurnPath)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string EmailFromAddress { get => (string)this[nameof(EmailFromAddress)]; set => this[nameof(EmailFromAddress)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string EmailSubject { get => (string)this[nameof(EmailSubject)]; set => this[nameof(EmailSubject)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ExportExtension { get => (string)this[nameof(ExportExtension)]; set => this[nameof(ExportExtension)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ExportFolder { get => (string)this[nameof(ExportFolder)]; set => this[nameof(ExportFolder)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ExportNamingMode { get => (string)this[nameof(ExportNamingMode)]; set => this[nameof(ExportNamingMode)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string LastEmailRecipient { get => (string)this[nameof(LastEmailRecipient)]; set => this[nameof(LastEmailRecipient)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string LastExportDirectory { get => (string)this[nameof(LastExportDirectory)]; set => this[nameof(LastExportDirectory)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string LastExportExtension { get => (string)this[nameof(LastExportExtension)]; set => this[nameof(LastExportExtension)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string LogoFile { get => (string)this[nameof(LogoFile)]; set => this[nameof(LogoFile)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string MyClinicName { get => (string)this[nameof(MyClinicName)]; set => this[nameof(MyClinicName)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string MyCustomerName { get => (string)this[nameof(MyCustomerName)]; set => this[nameof(MyCustomerName)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ReportPath { get => (string)this[nameof(ReportPath)]; set => this[nameof(ReportPath)] = value; }
        /// <summary>
        /// By default the server address is the loopback address, so with nothing saved, settings
        /// that use it point at the local machine.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("127.0.0.1")] public string ServerIP { get => (string)this[nameof(ServerIP)]; set => this[nameof(ServerIP)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ServerPassword { get => (string)this[nameof(ServerPassword)]; set => this[nameof(ServerPassword)] = value; }
        /// <summary>
        /// The port is kept as a string with a numeric default. Callers must parse it themselves,
        /// because any text is stored as given.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3306")] public string ServerPort { get => (string)this[nameof(ServerPort)]; set => this[nameof(ServerPort)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ServerUsername { get => (string)this[nameof(ServerUsername)]; set => this[nameof(ServerUsername)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string SiteName { get => (string)this[nameof(SiteName)]; set => this[nameof(SiteName)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string SystemName { get => (string)this[nameof(SystemName)]; set => this[nameof(SystemName)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string TiffCompression { get => (string)this[nameof(TiffCompression)]; set => this[nameof(TiffCompression)] = value; }
        /// <summary>
        /// Guid defaults are converted from their text form, the same as the other typed values.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("00000000-0000-0000-0000-000000000000")] public Guid MyClinicID { get => (Guid)this[nameof(MyClinicID)]; set => this[nameof(MyClinicID)] = value; }
        [UserScopedSetting, DefaultSettingValue("00000000-0000-0000-0000-000000000000")] public Guid MyCustomerID { get => (Guid)this[nameof(MyCustomerID)]; set => this[nameof(MyCustomerID)] = value; }
        /// <summary>
        /// EmailAddressBook and RecordedCaptures have no DefaultSettingValue, so they stay null
        /// until a collection is assigned. Code that adds to them must create the collection first,
        /// and readers must check for null.
        /// </summary>
        [UserScopedSetting] public StringCollection EmailAddressBook { get => (StringCollection)this[nameof(EmailAddressBook)]; set => this[nameof(EmailAddressBook)] = value; }
        [UserScopedSetting] public StringCollection RecordedCaptures { get => (StringCollection)this[nameof(RecordedCaptures)]; set => this[nameof(RecordedCaptures)] = value; }
        /// <summary>
        /// The default is the serialized form of an empty string array, so FileList reads back as
        /// an empty collection instead of null, unlike the two collections above.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")] public StringCollection FileList { get => (StringCollection)this[nameof(FileList)]; set => this[nameof(FileList)] = value; }
        /// <summary>
        /// The enum default is the member name, converted by name. A stored name that no longer
        /// exists in InterpolationMode cannot be converted.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("HighQualityBicubic")] public InterpolationMode Interpolation { get => (InterpolationMode)this[nameof(Interpolation)]; set => this[nameof(Interpolation)] = value; }
        /// <summary>
        /// Keys containing an underscore follow the same rule as the rest: the stored key is
        /// exactly the property name as written.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string DB_Address { get => (string)this[nameof(DB_Address)]; set => this[nameof(DB_Address)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string IPServerMachineName { get => (string)this[nameof(IPServerMachineName)]; set => this[nameof(IPServerMachineName)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string HospitalNumericPrefix { get => (string)this[nameof(HospitalNumericPrefix)]; set => this[nameof(HospitalNumericPrefix)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string DeviceCode { get => (string)this[nameof(DeviceCode)]; set => this[nameof(DeviceCode)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ServiceAddress { get => (string)this[nameof(ServiceAddress)]; set => this[nameof(ServiceAddress)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string HostAddress { get => (string)this[nameof(HostAddress)]; set => this[nameof(HostAddress)] = value; }
        /// <summary>
        /// HostId, like MyClinicID, MyCustomerID and ArchiveId, is converted from its GUID text
        /// when read.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("00000000-0000-0000-0000-000000000000")] public Guid HostId { get => (Guid)this[nameof(HostId)]; set => this[nameof(HostId)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ArchiveAddress { get => (string)this[nameof(ArchiveAddress)]; set => this[nameof(ArchiveAddress)] = value; }
        [UserScopedSetting, DefaultSettingValue("00000000-0000-0000-0000-000000000000")] public Guid ArchiveId { get => (Guid)this[nameof(ArchiveId)]; set => this[nameof(ArchiveId)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string SMTPServer { get => (string)this[nameof(SMTPServer)]; set => this[nameof(SMTPServer)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string EmailAddress { get => (string)this[nameof(EmailAddress)]; set => this[nameof(EmailAddress)] = value; }
        /// <summary>
        /// EmailPass is an ordinary string setting, kept and read the same way as every other value
        /// in this class.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string EmailPass { get => (string)this[nameof(EmailPass)]; set => this[nameof(EmailPass)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string NotificationName { get => (string)this[nameof(NotificationName)]; set => this[nameof(NotificationName)] = value; }
        /// <summary>
        /// SSLPort is an int, unlike ServerPort and ViewerNetworkPort, which are strings that
        /// callers parse.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public int SSLPort { get => (int)this[nameof(SSLPort)]; set => this[nameof(SSLPort)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool EnableSSL { get => (bool)this[nameof(EnableSSL)]; set => this[nameof(EnableSSL)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ViewerNetworkAddress { get => (string)this[nameof(ViewerNetworkAddress)]; set => this[nameof(ViewerNetworkAddress)] = value; }
        /// <summary>
        /// ViewerNetworkPort is a string, so code that needs a number must parse it and decide what
        /// to do with empty or non-numeric text.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string ViewerNetworkPort { get => (string)this[nameof(ViewerNetworkPort)]; set => this[nameof(ViewerNetworkPort)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string VideoPath { get => (string)this[nameof(VideoPath)]; set => this[nameof(VideoPath)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int VolumeControl { get => (int)this[nameof(VolumeControl)]; set => this[nameof(VolumeControl)] = value; }
        /// <summary>
        /// The timeout is also text, so converting it to minutes is left to the code that reads it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string RecordingTimeoutMinutes { get => (string)this[nameof(RecordingTimeoutMinutes)]; set => this[nameof(RecordingTimeoutMinutes)] = value; }
        /// <summary>
        /// ExportPath is separate from ExportFolder and LastExportDirectory. Setting one of them
        /// leaves the others unchanged.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string ExportPath { get => (string)this[nameof(ExportPath)]; set => this[nameof(ExportPath)] = value; }
    }
}
