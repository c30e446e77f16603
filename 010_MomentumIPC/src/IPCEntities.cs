/*
 * Holds an IPC command's input and its result in two serializable classes whose constructors give
 * every field a default value, so no string or dictionary field starts as null.
 */
using System;
using System.Collections.Generic;

namespace MomentumIPC {
	[Serializable]
	public class IPCCommandParams {
		public string PatNum, StuNum, SerNum;
		public bool ViewingArchive;
		public IPCCommandType Command;
		public DateTime CustomDate;
		/// <summary>
		/// Created empty in the constructor, so callers can add entries without checking for null.
		/// </summary>
		public Dictionary<string,string> CustomParams;
		
		public IPCCommandParams() {
			PatNum = string.Empty;
			StuNum = string.Empty;
			SerNum = string.Empty;
			ViewingArchive = false;
			Command = IPCCommandType.Undefined;
			CustomDate = DateTime.MinValue;
			CustomParams = new Dictionary<string, string>();
		}
	}
	
	[Serializable]
	public class IPCCommandResponse {
		public IPCCommandType CommandType;
		public string PatNum, StuNum, SerNum;
		public bool ViewingArchive;			
		public bool Success;
		public string ErrorMsg;
		public Exception ErrorException;
		
		public IPCCommandResponse() {
			CommandType = IPCCommandType.Undefined;
			PatNum = string.Empty;
			StuNum = string.Empty;
			SerNum = string.Empty;
			ViewingArchive = false;
			// Starts false, so a response reads as failed until Success is set.
			Success = false;
			ErrorMsg = string.Empty;
			ErrorException = null;
		}
	}
}
