namespace PelvoNo.CloudInputService;

[System.ServiceModel.ServiceContractAttribute(ConfigurationName="CloudInputService.ICloudInput")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface ICloudInput
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/UploadStudy", IsOneWay=true)]
    void UploadStudy(StudyUploadInfo request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/UploadStudy", IsOneWay=true)]
    System.Threading.Tasks.Task UploadStudyAsync(StudyUploadInfo request);

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/UploadClinicLogo", IsOneWay=true)]
    void UploadClinicLogo(ClinicLogoUploadInfo request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/UploadClinicLogo", IsOneWay=true)]
    System.Threading.Tasks.Task UploadClinicLogoAsync(ClinicLogoUploadInfo request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/DeleteStudy", ReplyAction="http://tempuri.org/ICloudInput/DeleteStudyResponse")]
    string DeleteStudy(System.Guid studyId, System.DateTime studyDate);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/DeleteStudy", ReplyAction="http://tempuri.org/ICloudInput/DeleteStudyResponse")]
    System.Threading.Tasks.Task<string> DeleteStudyAsync(System.Guid studyId, System.DateTime studyDate);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/DeleteUser", ReplyAction="http://tempuri.org/ICloudInput/DeleteUserResponse")]
    string DeleteUser(System.Guid userId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/DeleteUser", ReplyAction="http://tempuri.org/ICloudInput/DeleteUserResponse")]
    System.Threading.Tasks.Task<string> DeleteUserAsync(System.Guid userId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/GetAuthCode", ReplyAction="http://tempuri.org/ICloudInput/GetAuthCodeResponse")]
    int GetAuthCode();

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/GetAuthCode", ReplyAction="http://tempuri.org/ICloudInput/GetAuthCodeResponse")]
    System.Threading.Tasks.Task<int> GetAuthCodeAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/SendLinkViaEmail", ReplyAction="http://tempuri.org/ICloudInput/SendLinkViaEmailResponse")]
    string SendLinkViaEmail(System.Guid userId, string emailAddress);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/SendLinkViaEmail", ReplyAction="http://tempuri.org/ICloudInput/SendLinkViaEmailResponse")]
    System.Threading.Tasks.Task<string> SendLinkViaEmailAsync(System.Guid userId, string emailAddress);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/SendLinkViaSMS", ReplyAction="http://tempuri.org/ICloudInput/SendLinkViaSMSResponse")]
    string SendLinkViaSMS(System.Guid userId, string phoneNumber);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/SendLinkViaSMS", ReplyAction="http://tempuri.org/ICloudInput/SendLinkViaSMSResponse")]
    System.Threading.Tasks.Task<string> SendLinkViaSMSAsync(System.Guid userId, string phoneNumber);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/SendBabyFlixLink", ReplyAction="http://tempuri.org/ICloudInput/SendBabyFlixLinkResponse")]
    string SendPelveTorLink(System.Guid userId, string phoneNumber, string strPostalCode, string strCountryCode);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudInput/SendBabyFlixLink", ReplyAction="http://tempuri.org/ICloudInput/SendBabyFlixLinkResponse")]
    System.Threading.Tasks.Task<string> SendPelveTorLinkAsync(System.Guid userId, string phoneNumber, string strPostalCode, string strCountryCode);
}
