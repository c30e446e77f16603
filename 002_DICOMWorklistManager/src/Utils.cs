namespace DICOMWorklistManager
{
    using System;
    public static class Utils
    {
        /// <summary>
        /// The result has the form root + "10" + "yyyyMMdd.hhmmssfff" + "." + N. The date digits
        /// follow "10" directly.
        /// </summary>
        public static string CreateDICOMUID()
        {
            string UID = string.Empty;
            DateTime Today = DateTime.Now;
            Random r = new Random();
            // Next has an exclusive upper bound, so N is between 1 and 98.
            int rInt = r.Next(1, 99);
            string rString = rInt.ToString();
            UID = "1.2.826.0.1.3680043.2.321.10" + Today.ToString("yyyyMMdd.hhmmssfff") + "." + rString.ToString();
            return UID;
        }
    }
}
