/*
 * Awaits ProcessSelectedSeriesAsync, passing it the currently selected index of ExportTypeBox.
 */
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MomentumViewer
{
    public partial class MainForm : Form
    {
        private async Task ProcessSeries()
        {
            await ProcessSelectedSeriesAsync(ExportTypeBox.SelectedIndex);
        }
    }
}
