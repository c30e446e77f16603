/*
 * Resolves the client endpoint configuration name and address that channel factories for contract
 * T should use, then builds factories from them. A constructor argument that is missing is filled
 * from the first system.serviceModel/client endpoint whose contract matches T. Construction fails
 * if either value is still unset, so every later CreateChannelFactory call reuses the same
 * validated pair.
 */
using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace EnterpriseServiceWrapper.Core
{
    public interface IChannelFactoryProvider<T>
    {
        IChannelFactoryFacade<T> CreateChannelFactory();
        ChannelEndpointElement GetChannelEndpoint();
    }

    public class ChannelFactoryProvider<T> : IChannelFactoryProvider<T>
    {
        private readonly string _endpointConfigurationName;
        private readonly EndpointAddress _endpointAddress;

        /// <summary>
        /// Either argument may be supplied alone, and only the missing one is taken from config.
        /// For example, passing a name but no address keeps that name and uses the matched
        /// endpoint's address.
        /// </summary>
        public ChannelFactoryProvider(string endpointConfigurationName = null, EndpointAddress endpointAddress = null)
        {
            if (string.IsNullOrWhiteSpace(endpointConfigurationName) || endpointAddress == null)
            {
                var defaultChannelEndpointElement = GetChannelEndpoint();
                if (defaultChannelEndpointElement != null)
                {
                    if (string.IsNullOrWhiteSpace(endpointConfigurationName))
                        endpointConfigurationName = defaultChannelEndpointElement.Name;
                    if (endpointAddress == null)
                        endpointAddress = new EndpointAddress(defaultChannelEndpointElement.Address);
                }
            }
            // Reached when the argument was absent or whitespace-only and config had no matching
            // endpoint to supply it.
            if (string.IsNullOrWhiteSpace(endpointConfigurationName))
                throw new ArgumentNullException("endpointConfigurationName",
                    "Either the argument was not supplied or ChannelFactoryProvider GetChannelEndpoint could not find the service binding. Make sure the contract attribute in the endpoint binding has the full name spaced address to the service interface, or pass the endpoint name to the constructor.");
            if (endpointAddress == null)
                throw new ArgumentNullException("endpointAddress",
                    "Either the argument was not supplied or ChannelFactoryProvider GetChannelEndpoint could not find the service binding. Make sure the contract attribute in the endpoint binding has the full name spaced address to the service interface, or pass the endpoint name to the constructor.");
            _endpointConfigurationName = endpointConfigurationName;
            _endpointAddress = endpointAddress;
        }

        /// <summary>
        /// Matches first on a Contract equal to T's full type name. Failing that, it matches on the
        /// ConfigurationName value of T's ServiceContractAttribute. Returns null when the client
        /// section or any match is missing.
        /// </summary>
        public ChannelEndpointElement GetChannelEndpoint()
        {
            var section = ConfigurationManager.GetSection(@"system.serviceModel/client") as ClientSection;
            var endpoints = section?.Endpoints.Cast<ChannelEndpointElement>();
            var serviceType = typeof(T);
            var defaultChannelEndpointElement = endpoints?.FirstOrDefault(c => c.Contract == serviceType.FullName);
            if (defaultChannelEndpointElement == null)
                defaultChannelEndpointElement = endpoints?.FirstOrDefault(c => c.Contract == serviceType?.CustomAttributes?.SingleOrDefault(
                    ca => ca?.AttributeType?.Name == @"ServiceContractAttribute")?.NamedArguments.SingleOrDefault(
                    s => s.MemberName == @"ConfigurationName").TypedValue.Value?.ToString());
            return defaultChannelEndpointElement;
        }

        /// <summary>
        /// Virtual so a subclass can supply another facade. Each call returns a new factory, which
        /// the caller must close or abort.
        /// </summary>
        public virtual IChannelFactoryFacade<T> CreateChannelFactory()
        {
            return new ChannelFactoryFacade<T>(_endpointConfigurationName, _endpointAddress);
        }
    }
}
