/*
 * Holds one record linking a patient's identity and contact details to an integer access code, an
 * optional PIN and an optional study date, with no logic of its own.
 */
#pragma warning disable 1591

namespace MomentumViewer
{
    public partial class cloudaccesscode
    {
        public int IntCodeID { get; set; }
        public string PatID { get; set; }
        public string PatName { get; set; }
        public System.DateTime? PatBirthDate { get; set; }
        public int AccessCode { get; set; }
        /// <summary>
        /// Nullable, unlike AccessCode, so a record can exist without a PIN.
        /// </summary>
        public int? PinCode { get; set; }
        public string EmailAddr { get; set; }
        public string PhoneNum { get; set; }
        public System.DateTime? StudyDate { get; set; }
        public System.DateTime InsertDate { get; set; }
    }
}
