namespace PelvoNo.MomentumCloudInputProxy {
    /// <summary>
    /// Represents the method that will handle the UploadStudyCompleted event.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void UploadStudyCompletedEventHandler(object sender, UploadStudyCompletedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the DeleteStudyCompleted event.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void DeleteStudyCompletedEventHandler(object sender, DeleteStudyCompletedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the GetAuthCodeCompleted event.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void GetAuthCodeCompletedEventHandler(object sender, GetAuthCodeCompletedEventArgs e);
}
