/*
 * Holds an integer and two strings in a plain mutable object, each behind a get/set property that
 * stores and returns its value as given, with no checks.
 */
namespace PelvoNo.Model
{
    public class wlmanagerconfig
    {
        /// <summary>
        /// Leaves ConfNo at zero and both strings null until their properties are set.
        /// </summary>
        public wlmanagerconfig()
        {
        }

        private int _confno;

        public int ConfNo
        {
            get { return _confno; }
            set { _confno = value; }
        }

        private string _settingname;

        public string SettingName
        {
            get { return _settingname; }
            set { _settingname = value; }
        }

        private string _settingvalue;

        public string SettingValue
        {
            get { return _settingvalue; }
            set { _settingvalue = value; }
        }
    }
}
