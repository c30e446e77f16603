namespace Support
{
    internal sealed class InstanceHolder1002
    {
        /// <summary>
        /// Null until assigned; each static field holds one value shared by every caller.
        /// </summary>
        internal static System.Net.Http.MultipartFormDataContent
            FormContent;
    }

    internal sealed class InstanceHolder1072
    {
        internal static System.ServiceModel.EndpointAddress
            ServiceEndpoint;
    }

    internal sealed class InstanceHolder1224
    {
        internal static System.Drawing.Bitmap[] Thumbnails;
    }
}
