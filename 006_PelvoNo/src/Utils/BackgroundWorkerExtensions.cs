using System.ComponentModel;
using System.Threading.Tasks;

namespace PelvoNo
{
    public static class BackgroundWorkerExtensions
    {
        /// <summary>
        /// Runs the worker with the argument; the task ends with the worker's result, or with its
        /// error or cancellation.
        /// </summary>
        public static Task<object> RunWorkerTaskAsync(this BackgroundWorker worker, object argument)
        {
            var completion = new TaskCompletionSource<object>();
            RunWorkerCompletedEventHandler handler = null;
            handler = (sender, e) =>
            {
                worker.RunWorkerCompleted -= handler;
                if (e.Error != null)
                    completion.TrySetException(e.Error);
                else if (e.Cancelled)
                    completion.TrySetCanceled();
                else
                    completion.TrySetResult(e.Result);
            };
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync(argument);
            return completion.Task;
        }
    }
}
