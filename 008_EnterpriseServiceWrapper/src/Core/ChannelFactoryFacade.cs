/*
 * Exposes WCF ChannelFactory<T> through IChannelFactoryFacade<T>, so channels can be created,
 * closed and aborted via an interface.
 */
using System.ServiceModel;

namespace EnterpriseServiceWrapper.Core
{
    public class ChannelFactoryFacade<T> : ChannelFactory<T>, IChannelFactoryFacade<T>
    {
        public ChannelFactoryFacade(string endpointConfigurationName, EndpointAddress endpointAddress) : base(endpointConfigurationName, endpointAddress)
        {
        }

        T IChannelFactoryFacade<T>.CreateChannel()
        {
            return base.CreateChannel();
        }
    }
}
