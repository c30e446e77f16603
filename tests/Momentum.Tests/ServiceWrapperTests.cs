using System;
using System.ServiceModel;
using EnterpriseServiceWrapper;
using Xunit;

// Mono's configuration system is not safe to load from several threads at once: classes run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Momentum.Tests
{
	[ServiceContract]
	public interface IEcho
	{
		[OperationContract]
		string Echo(string text);
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
	public class EchoService : IEcho
	{
		public string Echo(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			return "echo:" + text;
		}
	}

	public class ServiceWrapperTests
	{
		const string Address = "net.tcp://127.0.0.1:48081/echo";

		static ServiceHost Host()
		{
			var host = new ServiceHost(new EchoService());
			host.AddServiceEndpoint(typeof(IEcho), new System.ServiceModel.Channels.CustomBinding(
				new System.ServiceModel.Channels.BinaryMessageEncodingBindingElement(), new System.ServiceModel.Channels.TcpTransportBindingElement()), Address);
			host.Open();
			return host;
		}

		[Fact]
		public void CallReachesTheServiceThroughTheConfiguredEndpoint()
		{
			using (var host = Host())
			{
				var wrapper = new ServiceWrapper<IEcho>();
				Assert.Equal("echo:one", wrapper.Call(s => s.Echo("one")));
				// Every call builds and closes its own factory and channel, so a second one works too.
				Assert.Equal("echo:two", wrapper.Call(s => s.Echo("two")));
			}
		}

		[Fact]
		public void FaultsAndAMissingServiceReachTheCallerAndLeaveNoBrokenChannel()
		{
			using (var host = Host())
			{
				var wrapper = new ServiceWrapper<IEcho>();
				// The fault is the call's own exception; closing the faulted channel does not hide it.
				Assert.ThrowsAny<FaultException>(() => wrapper.Call(s => s.Echo(null)));
				Assert.Equal("echo:after", wrapper.Call(s => s.Echo("after")));
				host.Close();
			}
			// With the service gone the connection failure reaches the caller (Mono already fails when
			// the channel is created, .NET on the first call).
			var gone = Record.Exception(() => new ServiceWrapper<IEcho>().Call(s => s.Echo("gone")));
			Assert.True(gone is CommunicationException || gone is System.Net.Sockets.SocketException, gone?.ToString());
		}
	}
}
