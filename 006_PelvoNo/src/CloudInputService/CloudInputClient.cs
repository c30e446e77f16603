namespace PelvoNo.CloudInputService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CloudInputClient : System.ServiceModel.ClientBase<PelvoNo.CloudInputService.ICloudInput>, PelvoNo.CloudInputService.ICloudInput {
        
        public CloudInputClient() {
        }
        
        public CloudInputClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CloudInputClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CloudInputClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CloudInputClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void PelvoNo.CloudInputService.ICloudInput.UploadStudy(PelvoNo.CloudInputService.StudyUploadInfo request) {
            base.Channel.UploadStudy(request);
        }
        
        public void UploadStudy(System.DateTime studyDate, System.Guid studyId, System.IO.Stream inputStream) {
            PelvoNo.CloudInputService.StudyUploadInfo inValue = new PelvoNo.CloudInputService.StudyUploadInfo();
            inValue.studyDate = studyDate;
            inValue.studyId = studyId;
            inValue.inputStream = inputStream;
            ((PelvoNo.CloudInputService.ICloudInput)(this)).UploadStudy(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task PelvoNo.CloudInputService.ICloudInput.UploadStudyAsync(PelvoNo.CloudInputService.StudyUploadInfo request) {
            return base.Channel.UploadStudyAsync(request);
        }
        
        public System.Threading.Tasks.Task UploadStudyAsync(System.DateTime studyDate, System.Guid studyId, System.IO.Stream inputStream) {
            PelvoNo.CloudInputService.StudyUploadInfo inValue = new PelvoNo.CloudInputService.StudyUploadInfo();
            inValue.studyDate = studyDate;
            inValue.studyId = studyId;
            inValue.inputStream = inputStream;
            return ((PelvoNo.CloudInputService.ICloudInput)(this)).UploadStudyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void PelvoNo.CloudInputService.ICloudInput.UploadClinicLogo(PelvoNo.CloudInputService.ClinicLogoUploadInfo request) {
            base.Channel.UploadClinicLogo(request);
        }
        
        public void UploadClinicLogo(System.Guid clinicId, string fileName, bool largeLogo, System.Guid userId, System.IO.Stream inputStream) {
            PelvoNo.CloudInputService.ClinicLogoUploadInfo inValue = new PelvoNo.CloudInputService.ClinicLogoUploadInfo();
            inValue.clinicId = clinicId;
            inValue.fileName = fileName;
            inValue.largeLogo = largeLogo;
            inValue.userId = userId;
            inValue.inputStream = inputStream;
            ((PelvoNo.CloudInputService.ICloudInput)(this)).UploadClinicLogo(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task PelvoNo.CloudInputService.ICloudInput.UploadClinicLogoAsync(PelvoNo.CloudInputService.ClinicLogoUploadInfo request) {
            return base.Channel.UploadClinicLogoAsync(request);
        }
        
        public System.Threading.Tasks.Task UploadClinicLogoAsync(System.Guid clinicId, string fileName, bool largeLogo, System.Guid userId, System.IO.Stream inputStream) {
            PelvoNo.CloudInputService.ClinicLogoUploadInfo inValue = new PelvoNo.CloudInputService.ClinicLogoUploadInfo();
            inValue.clinicId = clinicId;
            inValue.fileName = fileName;
            inValue.largeLogo = largeLogo;
            inValue.userId = userId;
            inValue.inputStream = inputStream;
            return ((PelvoNo.CloudInputService.ICloudInput)(this)).UploadClinicLogoAsync(inValue);
        }
        
        public string DeleteStudy(System.Guid studyId, System.DateTime studyDate) {
            return base.Channel.DeleteStudy(studyId, studyDate);
        }
        
        public System.Threading.Tasks.Task<string> DeleteStudyAsync(System.Guid studyId, System.DateTime studyDate) {
            return base.Channel.DeleteStudyAsync(studyId, studyDate);
        }
        
        public string DeleteUser(System.Guid userId) {
            return base.Channel.DeleteUser(userId);
        }
        
        public System.Threading.Tasks.Task<string> DeleteUserAsync(System.Guid userId) {
            return base.Channel.DeleteUserAsync(userId);
        }
        
        public int GetAuthCode() {
            return base.Channel.GetAuthCode();
        }
        
        public System.Threading.Tasks.Task<int> GetAuthCodeAsync() {
            return base.Channel.GetAuthCodeAsync();
        }
        
        public string SendLinkViaEmail(System.Guid userId, string emailAddress) {
            return base.Channel.SendLinkViaEmail(userId, emailAddress);
        }
        
        public System.Threading.Tasks.Task<string> SendLinkViaEmailAsync(System.Guid userId, string emailAddress) {
            return base.Channel.SendLinkViaEmailAsync(userId, emailAddress);
        }
        
        public string SendLinkViaSMS(System.Guid userId, string phoneNumber) {
            return base.Channel.SendLinkViaSMS(userId, phoneNumber);
        }
        
        public System.Threading.Tasks.Task<string> SendLinkViaSMSAsync(System.Guid userId, string phoneNumber) {
            return base.Channel.SendLinkViaSMSAsync(userId, phoneNumber);
        }
        
        public string SendPelveTorLink(System.Guid userId, string phoneNumber, string strPostalCode, string strCountryCode) {
            return base.Channel.SendPelveTorLink(userId, phoneNumber, strPostalCode, strCountryCode);
        }
        
        public System.Threading.Tasks.Task<string> SendPelveTorLinkAsync(System.Guid userId, string phoneNumber, string strPostalCode, string strCountryCode) {
            return base.Channel.SendPelveTorLinkAsync(userId, phoneNumber, strPostalCode, strCountryCode);
        }
    }
}
