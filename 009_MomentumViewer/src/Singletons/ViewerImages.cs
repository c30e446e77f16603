namespace Singletons
{
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal class ViewerImages
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal ViewerImages()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("MomentumViewer.Properties.Resources", typeof(ViewerImages).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap FileUploadImage
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("FileUploadImage", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap GripImage
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("GripImage", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Medium_Logo
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("Medium_Logo", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Momentum_Login_splash
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("Momentum_Login_splash", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap NotificationImage
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("NotificationImage", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap SendEmailImage
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("SendEmailImage", resourceCulture);
            }
        }
    }
}
