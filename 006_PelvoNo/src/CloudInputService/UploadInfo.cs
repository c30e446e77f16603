namespace PelvoNo.CloudInputService;

/// <summary>
/// A study sent to the cloud input service: its date and id travel as headers, the file as the
/// streamed body.
/// </summary>
[System.ServiceModel.MessageContractAttribute(WrapperName="StudyUploadInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class StudyUploadInfo
{
    [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
    public System.DateTime studyDate;

    [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
    public System.Guid studyId;

    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public System.IO.Stream inputStream;
}

/// <summary>
/// A clinic's logo sent to the cloud input service, streamed the same way.
/// </summary>
[System.ServiceModel.MessageContractAttribute(WrapperName="ClinicLogoUploadInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
public class ClinicLogoUploadInfo
{
    [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
    public System.Guid clinicId;

    [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
    public string fileName;

    [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
    public bool largeLogo;

    [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
    public System.Guid userId;

    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
    public System.IO.Stream inputStream;
}
