/*
 * Sets the form's startupPath field from a string-array value read under the local-machine
 * uninstall registry key, using the first entry that is not blank.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using PelvoNo;
using PelvoNo.Settings;
using Newtonsoft.Json;

namespace MomentumControlPanel
{
    public partial class ControlPanelMainForm : Form
    {
        private void ResolveStartupPath()
        {
            string[] s;
            // If the read fails, startupPath is cleared to empty.
            if (!RegistryUtils.RegGetStringsValueIgnoreWOW6432(Registry.LocalMachine, Strings.RegKeyUninstallMomentum, Strings.RegEntryUninstallMomentum, out s))
            {
                startupPath=string.Empty;
                return;
            }

            if (s!=null)
            {
                // If every entry is blank, startupPath keeps its previous value.
                foreach (var v in s)
                    if (string.IsNullOrWhiteSpace(v)==false)
                    {
                        startupPath=v;

                        return;
                    }
            }
            else
            {
                startupPath=string.Empty;
            }
        }
    }
}
