/*
 * Runs each service call on its own channel. Every Call or CallAsync gets a new factory from the
 * provider, creates a channel and passes it to the caller's delegate. In a finally block it then
 * closes the channel and, after that, the factory. The delegate's result or exception passes
 * through unchanged, and cleanup falls back to Abort when Close throws.
 */
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using EnterpriseServiceWrapper.Core;

namespace EnterpriseServiceWrapper
{
    public interface IServiceWrapper<TService>
    {
        TResult Call<TResult>(Func<TService, TResult> func);
        void Call(Action<TService> action);
        Task CallAsync(Func<TService, Task> action);
        Task<TResult> CallAsync<TResult>(Func<TService, Task<TResult>> action);
        void CloseAbortClient(IClientChannel client);
        void CloseAbortFactory(IChannelFactoryFacade<TService> factory);
    }

    public class ServiceWrapper<TService> : IServiceWrapper<TService>
    {
        private readonly IChannelFactoryProvider<TService> _channelFactoryProvider;

        /// <summary>
        /// Lets a caller or test inject a provider, and rejects null here rather than at the first
        /// call.
        /// </summary>
        public ServiceWrapper(IChannelFactoryProvider<TService> channelFactoryProvider)
        {
            if (channelFactoryProvider == null)
                throw new ArgumentNullException("channelFactoryProvider");
            _channelFactoryProvider = channelFactoryProvider;
        }

        /// <summary>
        /// Defaults resolve from configuration as in ChannelFactoryProvider, which throws if no
        /// endpoint can be found.
        /// </summary>
        public ServiceWrapper(string endpointConfigurationName = null, EndpointAddress endpointAddress = null)
        {
            _channelFactoryProvider = new ChannelFactoryProvider<TService>(endpointConfigurationName, endpointAddress);
        }

        public virtual TResult Call<TResult>(Func<TService, TResult> func)
        {
            var factory = _channelFactoryProvider.CreateChannelFactory();
            TService client = factory.CreateChannel();
            try
            {
                return func.Invoke(client);
            }
            finally
            {
                // Channels from ChannelFactory implement IClientChannel, which supplies Close and
                // Abort. The channel is shut down before the factory that created it.
                CloseAbortClient((IClientChannel)client);
                CloseAbortFactory(factory);
            }
        }

        public virtual void Call(Action<TService> action)
        {
            IChannelFactoryFacade<TService> factory = _channelFactoryProvider.CreateChannelFactory();
            TService client = factory.CreateChannel();
            try
            {
                action.Invoke(client);
            }
            finally
            {
                CloseAbortClient((IClientChannel)client);
                CloseAbortFactory(factory);
            }
        }

        public virtual async Task CallAsync(Func<TService, Task> action)
        {
            var factory = _channelFactoryProvider.CreateChannelFactory();
            TService client = factory.CreateChannel();
            try
            {
                // Cleanup waits until the returned task completes, so the channel stays open for
                // the whole async operation. ConfigureAwait(false) lets it resume on any thread.
                await action.Invoke(client).ConfigureAwait(false);
            }
            finally
            {
                CloseAbortClient((IClientChannel)client);
                CloseAbortFactory(factory);
            }
        }

        public virtual async Task<TResult> CallAsync<TResult>(Func<TService, Task<TResult>> action)
        {
            var factory = _channelFactoryProvider.CreateChannelFactory();
            TService client = factory.CreateChannel();
            try
            {
                return await action.Invoke(client).ConfigureAwait(false);
            }
            finally
            {
                CloseAbortClient((IClientChannel)client);
                CloseAbortFactory(factory);
            }
        }

        /// <summary>
        /// Close can throw, for example on a faulted channel. Abort then tears the channel down
        /// without a graceful close, and the exception from Close is swallowed.
        /// </summary>
        public virtual void CloseAbortClient(IClientChannel client)
        {
            try
            {
                client.Close();
            }
            catch
            {
                client.Abort();
            }
        }

        /// <summary>
        /// Applies the same close-then-abort rule to the factory, and any exception from Close is
        /// not rethrown.
        /// </summary>
        public virtual void CloseAbortFactory(IChannelFactoryFacade<TService> factory)
        {
            try
            {
                factory.Close();
            }
            catch
            {
                factory.Abort();
            }
        }
    }
}
