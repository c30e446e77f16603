using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelvoNo.Constants;
using PelvoNo.MomentumCloudDataService;

namespace PelvoNo.Cloud
{
    /// <summary>
    /// Stand-in for the client of the maker's cloud service (customers, clinics, patient accounts,
    /// study uploads and their notifications), which is not part of this source and is not
    /// rebuilt: every request fails, with that reason as the last error, and the account is empty.
    /// </summary>
    public class CloudUtils
    {
        public const string NotAvailable = "The cloud service is not part of this installation.";

        public static string m_strCloudDataServiceURI = string.Empty, m_strCloudInputServiceURI = string.Empty, m_strCloudInputURI = string.Empty,
            m_strCloudBaseURI = string.Empty, m_strCloudAuthURI = string.Empty;

        private static readonly UserAccount account = new UserAccount();

        public MomentumTools m_Tools;

        /// <summary>
        /// The link of this installation's registration: none.
        /// </summary>
        public Guid strRegistrationLink = Guid.Empty;

        private static bool Fail()
        {
            Globals.SetLastError("Cloud", NotAvailable);
            return false;
        }

        public static UserAccount GetAccount() => account;

        public static void RefreshSession(CloudUtils session) => Fail();

        public bool Connect() => Fail();

        /// <summary>
        /// The account number of a new patient account; 0 (no number) here.
        /// </summary>
        public int GetAccountNumber()
        {
            Fail();
            return 0;
        }

        public bool CreatePatient(UserAccount patient, ref Guid patientId) => Fail();

        public bool CreateStudy(Guid patientId, Guid practiceId, DateTime studyDate, ref Guid studyId) => Fail();

        public Task<bool> UploadStudyFileAsync(string filePath, Guid studyId, DateTime started) => Task.FromResult(Fail());

        public bool SendBabyFlixInvite(Guid patientId, string status, string postalCode, string countryCode) => Fail();

        public bool SendStatusNotification(Guid patientId, string status) => Fail();

        public bool SendCategoryNotification(Guid patientId, string category) => Fail();

        public bool RequestAssignment(Guid customerId, out string description, out bool exists)
        {
            description = string.Empty;
            exists = false;
            return Fail();
        }

        public bool RequestCustomerAssignment(string customerName, out Guid customerId)
        {
            customerId = Guid.Empty;
            return Fail();
        }

        public bool CreateCustomer(string customerName, out Guid customerId)
        {
            customerId = Guid.Empty;
            return Fail();
        }

        public bool RequestClinicAssignment(Guid clinicId, out string description, out bool exists)
        {
            description = string.Empty;
            exists = false;
            return Fail();
        }

        public bool FindClinicsByName(string clinicName, out List<KeyValuePair<Guid, string>> clinics)
        {
            clinics = new List<KeyValuePair<Guid, string>>();
            return Fail();
        }

        public bool UnRegister(Guid registrationLink, Guid userLink, string keyFile, bool bRemoveLocal) => Fail();

        public bool CreateClinic(Guid customerId, string clinicName, out Guid clinicId)
        {
            clinicId = Guid.Empty;
            return Fail();
        }
    }
}

namespace PelvoNo.MomentumCloudDataService
{
    /// <summary>
    /// A user or patient account of the cloud service.
    /// </summary>
    public class UserAccount
    {
        public Guid UserId, PracticeId;
        public string Email, FirstName, LastName, Phone, AccountName;
        public bool IsPatient, EmailOptIn, SmsOptIn;
        public int AccountNumber;
    }
}
