/*
 * Completion argument types for three asynchronous service calls: upload, delete and auth code.
 * Each passes only the exception, the cancelled flag and the user state to AsyncCompletedEventArgs
 * and carries no result of its own. A handler therefore learns only from Error and Cancelled how
 * the call ended.
 */
namespace PelvoNo.MomentumCloudInputProxy {
    using System.ComponentModel;

    /// <summary>
    /// The end of an asynchronous call of the cloud input web service.
    /// </summary>
    public class UploadStudyCompletedEventArgs : AsyncCompletedEventArgs {
        public UploadStudyCompletedEventArgs(System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
        }
    }

    /// <summary>
    /// Same shape as the upload arguments. Only the type tells the completions apart.
    /// </summary>
    public class DeleteStudyCompletedEventArgs : AsyncCompletedEventArgs {
        public DeleteStudyCompletedEventArgs(System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
        }
    }

    public class GetAuthCodeCompletedEventArgs : AsyncCompletedEventArgs {
        public GetAuthCodeCompletedEventArgs(System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
        }
    }
}
