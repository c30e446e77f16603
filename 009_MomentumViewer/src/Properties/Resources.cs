using System.Drawing;

namespace MomentumViewer.Properties
{
    /// <summary>
    /// The viewer's resources: the splash screen's images and the logo are blank placeholders (the original
    /// artwork is not part of this source).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap imgSplashScreenBackground => new Bitmap(1, 1);
        internal static Bitmap imgSplashScreenInitial => new Bitmap(1, 1);
        internal static Bitmap m_logo => new Bitmap(1, 1);
    }
}
