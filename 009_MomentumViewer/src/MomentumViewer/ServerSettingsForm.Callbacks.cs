/*
 * Declares two private delegate signatures that the form's callbacks can use.
 */
using System;
using System.Windows.Forms;

using PelvoNo;
using MomentumIPC;

namespace MomentumViewer
{
    public partial class ServerSettingsForm : Form
    {
        private delegate void AddEventCallback( String newEvent );
        /// <summary>
        /// The command identifier is a single byte.
        /// </summary>
        private delegate void CommandIdHandler( Byte commandId );
    }
}
