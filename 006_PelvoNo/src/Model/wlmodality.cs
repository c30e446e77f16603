/*
 * Plain data holder pairing an integer number with a modality code string; its properties read and
 * write their backing fields directly, without validation.
 */
namespace PelvoNo.Model
{
    /// <summary>
    /// Holds one modality code with its number.
    /// </summary>
    public class wlmodality
    {
        public wlmodality()
        {

        }

        /// <summary>
        /// Defaults to zero until set.
        /// </summary>
        private int _modalityno;

        public int ModalityNo
        {
            get { return _modalityno; }
            set { _modalityno = value; }
        }

        private string _modalitycode;

        public string ModalityCode
        {
            get { return _modalitycode; }
            set { _modalitycode = value; }
        }
    }
}
