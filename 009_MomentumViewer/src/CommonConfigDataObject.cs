/*
 * Holds the viewer's settings as one serializable object: database connection fields, customer and
 * clinic identity, SMTP mail account, e-mail address book, logo placement, PDF limit, redaction
 * templates, service addresses and window bounds. Each member is a plain get/set pair with no
 * checks, so values are stored exactly as assigned and read back unchanged. CommonConfigManager
 * writes and reads the whole object with XmlSerializer, which goes through the public read/write
 * properties. Free-form name/value settings sit in a list-based collection that creates entries on
 * lookup.
 */
using System;
using System.Collections.Specialized;

/// <summary>
/// SaveConfig writes this object only when its type reports IsSerializable, which this attribute
/// provides; without it every save silently leaves the main file as it was.
/// </summary>
[Serializable]
public class CommonConfigDataObject
{
    // member

    string m_DBHost;
    string m_DBName;
    string m_DBUser;
    string m_DBPass;
    /// <summary>
    /// The port is kept as text, so nothing here checks that it is numeric.
    /// </summary>
    string m_DBPort;

    string m_CustomerName;
    /// <summary>
    /// Stays Guid.Empty until a value is assigned or loaded.
    /// </summary>
    Guid m_CustomerID;

    string m_ClinicName;
    Guid m_ClinicID;

    // properties

    public string DBHost
    {
        get { return m_DBHost; }
        set { m_DBHost = value; }
    }

    public string DBName
    {
        get { return m_DBName; }
        set { m_DBName = value; }
    }

    public string DBUser
    {
        get { return m_DBUser; }
        set { m_DBUser = value; }
    }

    public string DBPass
    {
        get { return m_DBPass; }
        set { m_DBPass = value; }
    }

    public string DBPort
    {
        get { return m_DBPort; }
        set { m_DBPort = value; }
    }

    public string CustomerName
    {
        get { return this.m_CustomerName; }

        set { this.m_CustomerName = value; }
    }

    public Guid CustomerID
    {
        get { return this.m_CustomerID; }

        set { this.m_CustomerID = value; }
    }

    public string ClinicName
    {
        get { return this.m_ClinicName; }

        set { this.m_ClinicName = value; }
    }

    public Guid ClinicID
    {
        get { return this.m_ClinicID; }

        set { this.m_ClinicID = value; }
    }

    string m_MailLogin;
    string m_SenderEmail;
    /// <summary>
    /// Holds the password in whatever form the caller assigns; nothing in this class encrypts or
    /// decrypts it.
    /// </summary>
    string m_MailPassEncrypted;
    string m_SMTPHost;
    /// <summary>
    /// An int, so it reads 0 when never set.
    /// </summary>
    int m_SMTPPort;
    bool m_SMTPSSL;
    string m_MailSubjectTemplate;

    public string MailLogin
    {
        get
        {
            return m_MailLogin;
        }

        set
        {
            m_MailLogin = value;
        }
    }

    public string SenderEmail
    {
        get
        {
            return m_SenderEmail;
        }

        set
        {
            m_SenderEmail = value;
        }
    }

    public string MailPassEncrypted
    {
        get
        {
            return m_MailPassEncrypted;
        }

        set
        {
            m_MailPassEncrypted = value;
        }
    }

    public string SMTPHost
    {
        get
        {
            return m_SMTPHost;
        }

        set
        {
            m_SMTPHost = value;
        }
    }

    public int SMTPPort
    {
        get
        {
            return m_SMTPPort;
        }

        set
        {
            m_SMTPPort = value;
        }
    }

    public bool SMTPSSL
    {
        get
        {
            return m_SMTPSSL;
        }

        set
        {
            m_SMTPSSL = value;
        }
    }

    public string MailSubjectTemplate
    {
        get { return m_MailSubjectTemplate; }
        set { m_MailSubjectTemplate = value; }
    }

    /// <summary>
    /// Starts null, and nothing in this class creates it, so callers must allocate the collection
    /// before adding addresses.
    /// </summary>
    StringCollection m_EmailAddressBook;
    string m_LastUsedEmailAddress;

    public StringCollection EmailAddressBook
    {
        get
        {
            return m_EmailAddressBook;
        }

        set
        {
            m_EmailAddressBook = value;
        }
    }

    public string LastUsedEmailAddress
    {
        get
        {
            return m_LastUsedEmailAddress;
        }

        set
        {
            m_LastUsedEmailAddress = value;
        }
    }

    int m_PDFMaxFileSize;

    public int PDFMaxFileSize
    {
        get
        {
            return m_PDFMaxFileSize;
        }

        set
        {
            m_PDFMaxFileSize = value;
        }
    }

    /// <summary>
    /// Also starts null, like the address book.
    /// </summary>
    StringCollection m_RedactionTemplates;

    public StringCollection RedactionTemplates
    {
        get { return m_RedactionTemplates; }

        set { m_RedactionTemplates = value; }
    }

    string m_EmailLogoFile;
    public string EmailLogoFile
    {
        get { return m_EmailLogoFile; }
        set { m_EmailLogoFile = value; }
    }

    /// <summary>
    /// The logo rectangle is kept as four separate ints (X, Y, Width, Height), so each one
    /// serializes as its own simple element.
    /// </summary>
    int m_EmailLogoRectX;
    public int EmailLogoRectX
    {
        get { return m_EmailLogoRectX; }
        set { m_EmailLogoRectX = value; }
    }

    int m_EmailLogoRectY;
    public int EmailLogoRectY
    {
        get { return m_EmailLogoRectY; }
        set { m_EmailLogoRectY = value; }
    }

    int m_EmailLogoRectWidth;
    public int EmailLogoRectWidth
    {
        get { return m_EmailLogoRectWidth; }
        set { m_EmailLogoRectWidth = value; }
    }

    int m_EmailLogoRectHeight;
    public int EmailLogoRectHeight
    {
        get { return m_EmailLogoRectHeight; }
        set { m_EmailLogoRectHeight = value; }
    }

    // the service and viewer addresses, the mail account and the window, kept for the viewer's
    // user settings (MainForm.LoadFormSettings)

    public string IPServerMachineName { get; set; }
    public string HospitalNumericPrefix { get; set; }
    public string DeviceCode { get; set; }
    public string ServiceAddress { get; set; }
    public string HostAddress { get; set; }
    public Guid HostId { get; set; }
    public string ArchiveAddress { get; set; }
    public Guid ArchiveId { get; set; }
    public string NotificationName { get; set; }
    public string ViewerNetworkAddress { get; set; }
    public string ViewerNetworkPort { get; set; }
    public string VideoPath { get; set; }
    public int VolumeControl { get; set; }
    /// <summary>
    /// Kept as a string, unlike the int settings around it, so no range or format is enforced.
    /// </summary>
    public string RecordingTimeoutMinutes { get; set; }
    public string ExportPath { get; set; }
    /// <summary>
    /// The four window values default to 0 when never saved.
    /// </summary>
    public int WindowLeft { get; set; }
    public int WindowTop { get; set; }
    public int WindowWidth { get; set; }
    public int WindowHeight { get; set; }

    /// <summary>
    /// Free settings by name (AppSettings.Settings[name].Value); a name asked for is added.
    /// </summary>
    public ConfigAppSettings AppSettings { get; set; } = new ConfigAppSettings();
}

/// <summary>
/// This extra level makes the settings serialize nested as AppSettings, then Settings, then one
/// element per ConfigSetting.
/// </summary>
public class ConfigAppSettings
{
    public ConfigSettings Settings { get; set; } = new ConfigSettings();
}

/// <summary>
/// Being a List, it serializes as its items; lookup by name is a linear scan over them.
/// </summary>
public class ConfigSettings : System.Collections.Generic.List<ConfigSetting>
{
    /// <summary>
    /// Matches keys with ordinal, case-sensitive string equality, and Find returns the first hit,
    /// so a duplicate key read from a file is shadowed by the earlier entry.
    /// </summary>
    public ConfigSetting this[string key]
    {
        get
        {
            ConfigSetting setting = Find(s => s.Key == key);
            // A miss adds an entry with a null Value, so merely reading a name grows the list, and
            // that name is written on the next save; for example, reading "x" on an empty list
            // leaves Count at 1.
            if (setting == null)
                Add(setting = new ConfigSetting { Key = key });
            return setting;
        }
    }
}

public class ConfigSetting
{
    public string Key { get; set; }
    public string Value { get; set; }
}
