namespace DICOMWorklistManager
{
    using System;
    public static class Utils
    {
        /// <summary>
        /// The result has the form root + "10" + "yyyyMMdd.HHmmssfff" + "." + N, with leading zeros
        /// of the 24-hour time part dropped. The date digits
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
            int timePart = Today.Hour * 10000000 + Today.Minute * 100000 + Today.Second * 1000 + Today.Millisecond;
            UID = "1.2.826.0.1.3680043.2.321.10" + Today.ToString("yyyyMMdd") + "." + timePart.ToString() + "." + rString.ToString();
            return UID;
        }
    }
}
