// Plain stand-in for Windows Media Player's ActiveX control, a player that is not part of Mono and is
// not rebuilt here: a blank control that holds the media address and settings it is given and plays
// nothing.
using System.ComponentModel;
using System.Windows.Forms;

namespace WMPLib
{
    public class IWMPSettings
    {
        public bool mute { get; set; }
        public bool loop { get; private set; }

        public void setMode(string mode, bool value)
        {
            if (mode == "loop")
                loop = value;
        }
    }

    public class IWMPControls
    {
        public void stop()
        {
        }
    }
}

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        public string URL { get; set; } = string.Empty;
        public bool stretchToFit { get; set; }
        public WMPLib.IWMPSettings settings { get; } = new WMPLib.IWMPSettings();
        public WMPLib.IWMPControls Ctlcontrols { get; } = new WMPLib.IWMPControls();

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
