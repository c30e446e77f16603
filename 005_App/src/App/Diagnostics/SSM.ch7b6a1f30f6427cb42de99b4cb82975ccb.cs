/*
 * Gates WCF operations: before each call, an embedded-resource flag decides whether the call
 * proceeds or is logged and rejected.
 */
using System.ServiceModel.Dispatcher;
namespace App.Diagnostics
{
    internal class OperationInspector : IParameterInspector
    {
        /// <summary>
        /// Any nonzero value at index 4 allows the call.
        /// </summary>
        private bool IsOperationAllowed() { return EmbeddedResourceReader.ReadInt32(4) != 0; }
        public object BeforeCall(string operationName, object[] inputs)
        {
            if (!IsOperationAllowed())
            {
                DiagnosticLog.Write(MessageFormatter.Concat(EmbeddedStringTable.ReadString(1), operationName, EmbeddedStringTable.ReadString(26)));
                throw ExceptionFactory.Create(EmbeddedStringTable.ReadString(75));
            }
            // WCF later passes this null to AfterCall as its correlationState.
            return null;
        }
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState) { return; }
    }
}
