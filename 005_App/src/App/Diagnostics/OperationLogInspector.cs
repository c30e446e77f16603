using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;
using System.ServiceModel.Description;

namespace App.Diagnostics
{
    /// <summary>
    /// An implementation of IParameterInspector that captures input and
    /// output values for an operation.
    /// 
    /// When the operation is invoked, this object logs the input values, including
    /// the remote address of the caller, and it's Windows domain username.
    /// 
    /// When the operation call is complete, this object logs the output / return
    /// value of the method as well.
    /// </summary>
    class OperationLogInspector : IParameterInspector
    {
        #region IParameterInspector Members

        public object BeforeCall(string operationName, object[] inputs)
        {
            OperationContext op = OperationContext.Current;
            // This is null when the binding carries no security context, which is why the identity
            // fields below keep their defaults in that case.
            ServiceSecurityContext security = ServiceSecurityContext.Current;

            string user = "<not available>";
            // This defaults to true so a call without a security context is logged as anonymous.
            bool isAnonymous = true;

            // Extract the Windows username and credentials for the
            // client, among other things...
            if (security != null)
            {
                // This reads the Windows identity even for non-Windows credentials, so the name
                // may be empty when the caller was not authenticated through Windows.
                user = security.WindowsIdentity.Name;

                isAnonymous = security.IsAnonymous;
            }

            // WCF is handing us context about the client...
            Uri remoteIP = op.Channel.RemoteAddress.Uri;
            // This is the address the service endpoint listens on, not the client's address.
            string remoteEp = op.EndpointDispatcher.EndpointAddress.ToString();

            MessageVersion mversion = op.IncomingMessageVersion;

            // The array holds 20 slots, indexes 0 to 19; each label is followed by its value and
            // then a newline.
            string[] strs = new string[20];

            // Log all this stuff and more...
            strs[0] = "Incoming call from user: ";
            strs[1] = user;

            strs[2] = Environment.NewLine;
            strs[3] = "Anonymous: ";
            strs[4] = isAnonymous.ToString();

            strs[5] = Environment.NewLine;
            strs[6] = "Remote IP: ";

            // String.Concat treats null items as empty, so a missing address only leaves the value
            // blank.
            strs[7] = remoteIP != null ? remoteIP.ToString() : null;

            strs[8] = Environment.NewLine;
            strs[9] = "Remote: ";

            strs[10] = remoteEp;

            strs[11] = Environment.NewLine;
            strs[12] = "Message Version: ";

            strs[13] = mversion != null ? mversion.ToString() : null;

            strs[14] = Environment.NewLine;
            strs[15] = "Request op: ";
            strs[16] = operationName;

            strs[17] = Environment.NewLine;
            strs[18] = "Op Params:";

            strs[19] = Environment.NewLine;

            string msg = String.Concat(strs);

            // Each input is written on its own line, and a null input produces an empty line.
            foreach (object param in inputs)
            {
                string parm = param != null ? param.ToString() : null;

                msg = String.Concat(msg, parm, Environment.NewLine);
            }

            Trace.WriteLine(msg);
            // Flushing after each call writes the entry straight away instead of leaving it in a
            // listener buffer.
            Trace.Flush();

            // AfterCall gets this value as correlationState, and it is not used there.
            return null;
        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            // This holds 8 slots, indexes 0 to 7, in the same label, value, newline pattern as
            // BeforeCall.
            string[] strs = new string[8];

            strs[0] = "====(function returned)========> ";
            strs[1] = operationName;

            strs[2] = Environment.NewLine;
            strs[3] = "Return value = ";

            strs[4] = returnValue != null ? returnValue.ToString() : null;

            strs[5] = Environment.NewLine;
            strs[6] = "Op Outputs:";
            strs[7] = Environment.NewLine;

            string msg = String.Concat(strs);

            // For a one-way operation this array is empty, so only the header is logged.
            foreach (object output in outputs)
            {
                msg = String.Concat(msg, 
                    output != null ? output.ToString() : null,
                    Environment.NewLine);
            }

            Trace.WriteLine(msg);
            Trace.Flush();
        }
        #endregion
    }
}
