using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using App.Diagnostics;

namespace MomentumGuardianLib
{
    /// <summary>
    /// Attribute to be applied to a WCF service class.
    /// Makes it so each operation in the service gets a parameter inspector
    /// that is able to log operation input and output.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SendReceiveBehaviorAttribute : Attribute, IServiceBehavior
    {
        #region IServiceBehavior Members
        /// <summary>
        /// WCF calls this once when the host opens, after the channel dispatchers exist; adding
        /// inspectors here is what attaches them to every operation on every endpoint.
        /// </summary>
        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceDescription desc, System.ServiceModel.ServiceHostBase host)
        {
            // Step through each endpoint in the service...
            foreach (ChannelDispatcher cdisp in host.ChannelDispatchers)
            {
                // Each endpoint has its own runtime, so an operation exposed on two endpoints
                // receives two separate inspector instances.
                foreach (EndpointDispatcher edisp in cdisp.Endpoints)
                {
                    // ... and each operation in each endpoint...
                    foreach (DispatchOperation op in edisp.DispatchRuntime.Operations)
                    {
                        // ... and add an inspector to that operation.
                        op.ParameterInspectors.Add(new OperationInspector());
                    }
                }
            }
        }

        /// <summary>
        /// No binding parameters are needed, so this is left empty.
        /// </summary>
        public void AddBindingParameters(System.ServiceModel.Description.ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<System.ServiceModel.Description.ServiceEndpoint> endpoints, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Nothing is checked here, so any service description is accepted.
        /// </summary>
        public void Validate(System.ServiceModel.Description.ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
        }
        #endregion
    }
}
