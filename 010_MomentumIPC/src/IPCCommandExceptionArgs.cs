/*
 * Holds an exception in an EventArgs object so event handlers receive it.
 */
using System;

namespace MomentumIPC {
	public class IPCCommandExceptionArgs : EventArgs {
		public Exception ex;
		public IPCCommandExceptionArgs(Exception exArg) {
			ex = exArg;
		}
	}
}
