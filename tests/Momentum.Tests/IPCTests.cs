/*
 * Exercises the named-pipe event channel. The sender opens the pipe and the receiver connects to
 * it, and events pushed in either direction arrive through the OnReceived handlers. Delivery is
 * asynchronous, so each step waits on a ManualResetEventSlim that a handler sets, with a
 * ten-second limit. A unique pipe name for each test keeps tests from reaching each other's pipes.
 * The last test checks that the static event-name maps can be read on first use.
 */
using System;
using System.Threading;
using MomentumIPC;
using Xunit;

namespace Momentum.Tests
{
	public class IPCTests
	{
		/// <summary>
		/// A GUID in N format is 32 hex digits with no dashes, which makes a unique name that is
		/// valid for a pipe.
		/// </summary>
		static string PipeName() => "MomentumTest_" + Guid.NewGuid().ToString("N");

		[Fact]
		public void SenderAndReceiverExchangeEventsOverAPipe()
		{
			var sender = new IPCEventSender<DICOMServiceIPCEvent<IPCCommandResponse>>(PipeName());
			// The receiver takes its pipe name from the sender, so both sides are sure to use the
			// same pipe.
			var receiver = new IPCEventReceiver<DICOMServiceIPCEvent<IPCCommandResponse>>(sender.PipeName);
			var connected = new ManualResetEventSlim();
			var atReceiver = new ManualResetEventSlim();
			var atSender = new ManualResetEventSlim();
			DICOMServiceIPCEvent<IPCCommandResponse> received = null, answer = null;
			// Item1 is the connected flag, so only a connect releases the wait; a disconnect does
			// not.
			sender.OnClientConnectedChanged += (s, e) => { if (e.Item1) connected.Set(); };
			receiver.OnReceived += (s, e) => { received = e.Message; atReceiver.Set(); };
			sender.OnReceived += (s, e) => { answer = e.Message; atSender.Set(); };
			try
			{
				Assert.True(sender.Start());
				Assert.True(receiver.Start());
				// The test waits for the connect before pushing, since the sender needs a
				// connected client to deliver to.
				Assert.True(connected.Wait(10000), "the receiver did not connect");

				var when = new DateTime(2026, 1, 2, 3, 4, 5);
				var sent = DICOMServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(when, IPCEventType.Info, DICOMEventType.DICOM_Assoc_Accepted,
					"short", "full", "no PHI", null, new IPCCommandResponse { PatNum = "P1", Success = true });
				Assert.False(sender.PushEvent(sent)); // the sender answers false when nothing went wrong
				Assert.True(atReceiver.Wait(10000), "no event at the receiver");
				Assert.True(receiver.Connected);
				Assert.Equal(when, received.EventTime);
				Assert.Equal(IPCEventType.Info, received.EventType);
				Assert.Equal(DICOMEventType.DICOM_Assoc_Accepted, received.DICOMEventType);
				Assert.Equal("full", received.FullMessage);
				Assert.Equal("no PHI", received.FullMessageNoPHI);
				Assert.Equal("P1", received.CommandResponse.PatNum);
				Assert.True(received.CommandResponse.Success);

				// The named arguments leave every other field at CreateNewEvent's defaults. Unlike
				// the sender, the receiver's PushEvent returns true when it succeeds.
				Assert.True(receiver.PushEvent(DICOMServiceIPCEvent<IPCCommandResponse>.CreateNewEvent(eventType: IPCEventType.CommandResponse, strShortMessage: "back")));
				Assert.True(atSender.Wait(10000), "no message back at the sender");
				Assert.Equal("back", answer.ShortMessage);
				Assert.Equal(IPCEventType.CommandResponse, answer.EventType);
			}
			finally
			{
				// The receiver is stopped before the sender that serves its pipe.
				receiver.Stop();
				sender.Stop();
			}
		}

		[Fact]
		public void ReceiverWithoutServerStartsButCannotPushAndStartsOnlyOnce()
		{
			var receiver = new IPCEventReceiver<MomentumServiceIPCCommand>(PipeName());
			IPCEventExceptionArgs error = null;
			receiver.OnException += (s, e) => error = e;
			// Before Start is called there is no pipe at all, so the push fails at once.
			Assert.False(receiver.PushEvent(new MomentumServiceIPCCommand(IPCCommandType.ConvertCines))); // not started
			Assert.True(receiver.Start()); // connecting goes on in the background
			// A second Start returns false while the first one is still active.
			Assert.False(receiver.Start());
			try
			{
				// With no server on this pipe the push fails. The InvalidOperationException is
				// kept in LastException and also raised through OnException, with a message that
				// names the payload type.
				Assert.False(receiver.PushEvent(new MomentumServiceIPCCommand(IPCCommandType.ConvertCines)));
				Assert.IsType<InvalidOperationException>(receiver.LastException);
				Assert.NotNull(error);
				Assert.Contains("MomentumServiceIPCCommand", error.msg);
				Assert.False(receiver.Connected);
			}
			finally
			{
				receiver.Stop();
			}
			Assert.False(receiver.Started);
		}

		[Fact]
		public void EventMapsAreFilledBeforeTheirFirstRead()
		{
			// The maps are read straight away, with nothing else in IPCGlobals touched first,
			// which shows they are already filled on first access.
			Assert.Equal(DICOMEventType.DICOM_DSS_Opened, IPCGlobals.DICOMDescToEventMap["IPC_DSS_Opened"]);
			Assert.Equal("IPC_SYS_Started", IPCGlobals.MomentumServiceEventToDescMap[MomentumServiceEventType.SYS_Started]);
			Assert.Equal(HL7ServiceEventType.DB_Trigger_Start, IPCGlobals.HL7ServiceDescToEventMap["IPC_DB_Trigger_Start"]);
		}
	}
}
