using DICOMSharp.Network.QueryRetrieve;

namespace MomentumDICOMService
{
    /// <summary>
    /// The outcome of a worklist query: whether it ran, its error text and the response it built.
    /// </summary>
    public class QRResponseRet
    {
        public bool Success;
        public string ErrMsg = string.Empty;
        public QRResponseData ResponseData;

        public QRResponseRet(bool success)
        {
            Success = success;
        }

        public static QRResponseRet OK => new QRResponseRet(true);
    }
}
