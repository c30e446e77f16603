/*
 * Plain data holder pairing an integer number with a title string through get/set properties over
 * private fields.
 */
namespace PelvoNo.Model
{
    /// <summary>
    /// Holds one AE title with its number.
    /// </summary>
    public class wlaetitle
    {
        public wlaetitle()
        {
        }

        private int _aeno;

        public int AENo
        {
            get { return _aeno; }
            set { _aeno = value; }
        }

        /// <summary>
        /// Null until assigned; nothing validates it.
        /// </summary>
        private string _aetitlename;

        public string AETitleName
        {
            get { return _aetitlename; }
            set { _aetitlename = value; }
        }
    }
}
