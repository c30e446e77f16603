using System;

using PelvoNo.Logging;

namespace PelvoNo.Licensing
{
	/// <summary>
	/// Provides data for the Progress event.
	/// </summary>
	public class LicenseProgressEventArgs : EventArgs
	{
		/// <summary>
		/// All fields are readonly and set only in the constructor, so handlers cannot change the
		/// data after the event is raised.
		/// </summary>
		private readonly LogLevel lgsgLevel;

		private readonly string strTitle;

		private readonly string strMessage;

		private readonly bool bWithLevel;

		private readonly bool bModal;

		/// <summary>
		/// Constructor of LicenseProgressEventArgs.
		/// </summary>
		/// <param name="inp_Message">message to display</param>
		/// <param name="inp_Title">title of the message</param>
		/// <param name="inp_Level">level of the message</param>
		/// <param name="inp_WithLevel">indicates if the level should be logged</param>
		/// <param name="inp_Modal">indicates if modal</param>
		public LicenseProgressEventArgs(string inp_Message, string inp_Title = "", LogLevel inp_Level = LogLevel.Info, bool inp_WithLevel = false, bool inp_Modal = false) {
			// Only the message is required; the title defaults to empty, the level to Info, and
			// both flags to false.
			this.strMessage = inp_Message;
			this.strTitle = inp_Title;
			this.lgsgLevel = inp_Level;
			this.bWithLevel = inp_WithLevel;
			this.bModal = inp_Modal;
		} // LicenseProgressEventArgs

		/// <summary>
		/// Gets the level of the message.
		/// </summary>
		public LogLevel Lvl
		{
			get { return this.lgsgLevel; }
		} // Lvl

		/// <summary>
		/// Gets the title of the message.
		/// </summary>
		public string Title
		{
			get { return this.strTitle; }
		} // Title

		/// <summary>
		/// Gets the message.
		/// </summary>
		public string Message
		{
			get { return this.strMessage; }
		} // Message

		/// <summary>
		/// Gets the WithLevel flag.
		/// </summary>
		public bool WithLevel
		{
			get { return this.bWithLevel; }
		} // WithLevel

		/// <summary>
		/// Gets the Modal flag.
		/// </summary>
		public bool Modal
		{
			get { return this.bModal; }
		} // Modal
	} // LicenseProgressEventArgs
} // PelvoNo.Licensing
