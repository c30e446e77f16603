/*
 * Sets up a Windows service for installation. RunInstaller lets the install tool find this class.
 * Its constructor builds a process installer for the account and a service installer for the name,
 * description and start mode, using values read through Helpers.
 */
namespace SolraNix
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        // Installer that configures the service.
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The array size and slot indexes are read from embedded data, and AddRange registers the
        /// installers in array order.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            serviceProcessInstaller.Account = (ServiceAccount)Helpers.EmbeddedData.ReadInt32(0);
            serviceProcessInstaller.Password = Helpers.StringHolder.Value;
            serviceProcessInstaller.Username = Helpers.StringHolder.Value;

            serviceInstaller.Description = Helpers.EmbeddedStrings.ReadString(1);
            serviceInstaller.DisplayName = Helpers.EmbeddedStrings.ReadString(38);
            serviceInstaller.ServiceName = Helpers.EmbeddedStrings.ReadString(79);
            serviceInstaller.StartType = (ServiceStartMode)Helpers.EmbeddedData.ReadInt32(4);

            InstallerCollection installerCollection = Installers;
            Installer[] installers = new Installer[Helpers.EmbeddedData.ReadInt32(8)];
            installers[Helpers.EmbeddedData.ReadInt32(12)] = serviceProcessInstaller;
            installers[Helpers.EmbeddedData.ReadInt32(16)] = serviceInstaller;
            installerCollection.AddRange(installers);
        }
    }
}
