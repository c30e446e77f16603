using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Collections.ObjectModel;
using App.Diagnostics;

namespace MomentumGuardianLib
{
    /// <summary>
    /// Attribute to be applied to a WCF service class.
    /// Makes it so each operation in the service gets a parameter inspector
    /// that is able to log operation input and output.
    /// </summary>
    public class UserLoggingAttribute : Attribute, IServiceBehavior
    {
        /// <summary>
        /// The inspector needs no binding parameters, so this is left empty.
        /// </summary>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
            
        }

        /// <summary>
        /// One inspector instance is shared by every operation on every endpoint, so it must keep
        /// no per-call state; it may run on several threads at once.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            IParameterInspector logger = new OperationLogInspector();

            // Step through each endpoint in the service...
            foreach (ChannelDispatcher cd in serviceHostBase.ChannelDispatchers)
            {
                // This inner foreach has no braces, so its body is only the operation loop below
                // it.
                foreach (EndpointDispatcher endpointDispatcher in cd.Endpoints)

                    // ... and each operation in each endpoint...
                    foreach (DispatchOperation op in endpointDispatcher.DispatchRuntime.Operations)
                    {
                        // ... and add a UserLogging inspector to that operation.
                        op.ParameterInspectors.Add(logger);
                    }
            }
        }

        /// <summary>
        /// No validation is done, so applying this attribute never stops the host from opening.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            
        }
    }
}
