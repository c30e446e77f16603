/*
 * Flow layout panel whose ScrollToControl bypasses the base computation and returns the point
 * SingletonHolder0793 gives for this panel.
 */
using Singletons;
using System.Drawing;
using System.Windows.Forms;

namespace MomentumViewer
{
    public class ThumbnailFlowLayoutPanel : FlowLayoutPanel
    {
        public ThumbnailFlowLayoutPanel()
        {
        }

        protected override Point ScrollToControl(Control activeControl)
        {
            return SingletonHolder0793.Invoke(this);
        }
    }
}
