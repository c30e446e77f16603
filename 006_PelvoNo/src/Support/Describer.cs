using EnterpriseServiceWrapper;
using EnterpriseServiceWrapper.Core;

namespace PelvoNo
{
    /// <summary>
    /// The channel factory provider and service wrapper of a WCF contract, shared by the
    /// AppDomain; null until assigned.
    /// </summary>
    internal static class Describer<T>
    {
        internal static ChannelFactoryProvider<T> ChannelFactoryProvider;
        internal static ServiceWrapper<T> ServiceWrapper;
    }
}
