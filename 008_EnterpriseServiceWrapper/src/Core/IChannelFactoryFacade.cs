/*
 * The minimal channel-factory surface ServiceWrapper needs: create a channel, then close or abort.
 */
using System.ServiceModel;

namespace EnterpriseServiceWrapper.Core
{
    public interface IChannelFactoryFacade<T>
    {
        T CreateChannel();
        void Close();
        void Abort();
    }
}
