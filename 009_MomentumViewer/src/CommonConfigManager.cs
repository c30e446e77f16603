/*
 * Loads and saves the settings object as XML under the machine-wide application-data folder,
 * keeping extra files so a bad write cannot lose the last good settings. SaveConfig copies the
 * current main file aside if it still deserializes, writes the new settings to a temporary file,
 * and copies that over the main file only once it reads back; then it deletes the temporary file.
 * LoadConfig reads the main file. If that fails, it restores the set-aside copy; if the copy also
 * fails, both files are deleted and the user is told. Config exposes the object, and a successful
 * load replaces it wholesale.
 */
using System;
using System.ServiceModel;
using System.Windows.Forms;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using log4net;
using PelvoNo;


public class CommonConfigManager
{
    /// <summary>
    /// CommonApplicationData is shared by all accounts, so every user on the machine reads and
    /// writes the same settings.
    /// </summary>
    readonly string localPfConfigFileFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Contoso Health\MomentumViewer");
    /// <summary>
    /// The content of this file and the two below is XML produced by XmlSerializer.
    /// </summary>
    readonly string localPfConfigFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Contoso Health\MomentumViewer\cfg.json");
    /// <summary>
    /// Only the temporary target of SaveConfig; every save that gets past writing it ends by
    /// deleting it.
    /// </summary>
    readonly string localPfConfigFilePath_Backup = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Contoso Health\MomentumViewer\cfg_backup.json");
    /// <summary>
    /// Holds the last main file that still deserialized before a save, and is the file LoadConfig
    /// restores from.
    /// </summary>
    readonly string localPfConfigFilePath_Corrupted = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Contoso Health\MomentumViewer\cfg_corrupt.json");

    /// <summary>
    /// Starts as a default object, so Config has values before any load, and a failed load leaves
    /// those defaults in place.
    /// </summary>
    CommonConfigDataObject config = new CommonConfigDataObject();


    public CommonConfigManager() 
    {
    }

    public CommonConfigDataObject Config
    {
        get { return this.config; }
        set { this.config = value; }
    }

    public void LoadConfig()
    {
        if (!System.IO.Directory.Exists(localPfConfigFileFolderPath)) 
        { System.IO.Directory.CreateDirectory(localPfConfigFileFolderPath); }

        // With no main file nothing is read, and the defaults in config stay.
        if (System.IO.File.Exists(localPfConfigFilePath))
        {
            bool corrupt = false;

            try
            {
                // Any exception here counts as corruption, whether from access, malformed XML or
                // an unexpected root element.
                deserializeConfigFromXml();
            }
            catch (Exception)
            {
                corrupt = true;
            }

            if (corrupt)
            {
                // This topmost form serves as the owner for the message boxes below.
                Form currentForm = new Form();
                currentForm.TopMost = true;
                currentForm.WindowState = FormWindowState.Normal;
                currentForm.StartPosition = FormStartPosition.CenterParent;

                // On success, Config already holds the restored values and the main file has been
                // overwritten by the set-aside copy.
                if (restoreConfigFromBackup())
                {
                    MessageBox.Show(currentForm, "Configuration file is corrupt but backup configuration file is used instead. Please submit the bug report and attach the backup configuration file.", 
                        "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                // Reached only after the restore failed; by then both files are deleted and Config
                // still holds its defaults.
                DialogResult res = MessageBox.Show(currentForm, "Configuration file is corrupt and no valid backup file is available. \nDo you wish to continue with factory defaults?", 
                    "Configuration Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
            }
        }
    }

    
    /// <summary>
    /// Returns true only when the set-aside copy exists, overwrites the main file and parses.
    /// Otherwise it deletes both files and ignores delete errors, so the next load finds no file
    /// and starts from defaults.
    /// </summary>
    private bool restoreConfigFromBackup()
    {
        bool restored = true;

        try
        {
            if (System.IO.File.Exists(localPfConfigFilePath_Corrupted))
            {
                System.IO.File.Copy(localPfConfigFilePath_Corrupted, localPfConfigFilePath, true);
                deserializeConfigFromXml();
            }
            else
            {
                restored = false;
            }
        }
        catch
        {
            restored = false;
        }

        if (!restored) // If exception or no backup found
        {
            try
            {
                if (System.IO.File.Exists(localPfConfigFilePath_Corrupted)) // Delete backup config file.
                {
                    System.IO.File.Delete(localPfConfigFilePath_Corrupted);
                }
            }
            catch { }

            // Removing the main file stops the next LoadConfig from failing on it again.
            try
            {
                if (System.IO.File.Exists(localPfConfigFilePath)) // Delete corrupt config file
                {

                    System.IO.File.Delete(localPfConfigFilePath);   // Delete corrupt file 
                }
            }
            catch { }


        }

        return restored;
    }


    /// <summary>
    /// The serializer is built from the runtime type of the current Config, so assigning a subclass
    /// to Config changes what is expected.
    /// </summary>
    private void deserializeConfigFromXml()
    {
        using (StreamReader reader = new StreamReader(localPfConfigFilePath))
        {
            object configObject = new XmlSerializer(this.Config.GetType()).Deserialize(reader);
            // Config is replaced only after Deserialize returns; an exception leaves the previous
            // object untouched.
            this.Config = (CommonConfigDataObject)configObject;
            reader.Close();
        }
    }

    /// <summary>
    /// Returns true only when the file exists and deserializes as the settings type; any exception
    /// while reading it gives false.
    /// </summary>
    private bool checkExistingConfigFile(string fileToCopy) 
    {
        bool retVal = System.IO.File.Exists(fileToCopy);

        if (retVal)
        {
            try
            {
                using (StreamReader reader = new StreamReader(fileToCopy))
                {
                    if (((CommonConfigDataObject)new XmlSerializer(this.Config.GetType()).Deserialize(reader)).ToString().Contains("Check config file"))
                    { DialogResult res = MessageBox.Show("Check config file"); }
                    reader.Close();
                }
            }
            catch
            {
                retVal = false;
            }
        }

        return retVal;
    }

    public void SaveConfig()
    {
        if (!System.IO.Directory.Exists(localPfConfigFileFolderPath))
        { DirectoryInfo di = System.IO.Directory.CreateDirectory(localPfConfigFileFolderPath); }

        // The main file is set aside only if it still parses, so the restore source is never
        // overwritten by an unreadable file.
        if (checkExistingConfigFile(localPfConfigFilePath))
        {
            System.IO.File.Copy(localPfConfigFilePath, localPfConfigFilePath_Corrupted, true);
        }

        // Writing to the temporary file first means an exception mid-write propagates without
        // touching the main file.
        using (StreamWriter sw = System.IO.File.CreateText(localPfConfigFilePath_Backup))
        {
            Type objectType = this.Config.GetType();
            if (objectType.IsSerializable)
            {
                new XmlSerializer(objectType).Serialize(sw, this.Config);
                sw.Flush();
            }
        }

        // The new settings reach the main file only if the temporary file reads back; otherwise
        // the main file keeps its previous content.
        if (checkExistingConfigFile(localPfConfigFilePath_Backup))
        {
            System.IO.File.Copy(localPfConfigFilePath_Backup, localPfConfigFilePath, true);
        }

        // Runs even when the copy was skipped, so an unreadable write is discarded.
        System.IO.File.Delete(localPfConfigFilePath_Backup);
    }
}
