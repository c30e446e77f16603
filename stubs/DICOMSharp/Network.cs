// Stand-in for DICOMSharp's network side (DICOMSharp.Network.Connections, .Workers and
// .QueryRetrieve), written from the DICOM service's calls. It is a plain stand-in: the DICOM network
// (listening, associations, C-ECHO, C-STORE, C-FIND, C-MOVE, C-GET) is not part of it. Its types
// hold what they are given; an operation that would speak DICOM on the network throws
// NotSupportedException or reports failure, and no hook is ever called, since no association is
// ever made.
using System;
using System.Collections.Generic;
using System.Net;
using DICOMSharp.Data;
using DICOMSharp.Logging;
using DICOMSharp.Network.QueryRetrieve;
using DICOMSharp.Network.Workers;

namespace DICOMSharp.Network.Connections
{
	internal static class NetworkStandIn
	{
		internal static NotSupportedException NotPartOfStandIn()
		{
			return new NotSupportedException("The DICOM network is not part of the DICOMSharp stand-in.");
		}
	}

	/// <summary>
	/// A DICOM application entity: its AE title, address and port.
	/// </summary>
	public class ApplicationEntity
	{
		public ApplicationEntity(string title, string address, ushort port)
		{
			Title = title;
			Address = address;
			Port = port;
		}

		public string Title { get; set; }
		public string AETitle => Title;
		public string Name => Title;
		public string Address { get; set; }
		public string IP => Address;
		public ushort Port { get; set; }
		public ushort AE_Port => Port;
	}

	public enum AssociateRJResults
	{
		RejectedPermanent
	}

	public enum AssociateRJSources
	{
		ULServicePresentation,
		ULProviderPresentationQ
	}

	public enum AssociateRJReasons
	{
		NoReasonGiven,
		CalledNotRecognized
	}

	public class NetworkConnection
	{
		public IPAddress ip { get; internal set; }
	}

	public class Association
	{
		readonly string callingAETitle;

		internal Association(string callingAETitle)
		{
			this.callingAETitle = callingAETitle;
		}

		public string GetCallingAETitle() => callingAETitle;
	}

	/// <summary>
	/// An association with a remote entity. The stand-in makes none, so its answers fail.
	/// </summary>
	public class DICOMConnection
	{
		internal DICOMConnection()
		{
		}

		public ApplicationEntity CallingAE { get; internal set; }
		public string CalledAETitle { get; internal set; }
		public string RemoteIPAddress { get; internal set; }
		public NetworkConnection NetConnection { get; } = new NetworkConnection();

		public Association GetAssociation() => new Association(CallingAE?.AETitle);

		public void SendAssociateAC() => throw NetworkStandIn.NotPartOfStandIn();

		public void SendAssociateRJ(AssociateRJResults result, AssociateRJSources source, AssociateRJReasons reason) => throw NetworkStandIn.NotPartOfStandIn();

		public void SendResponseMessage(CommandStatus status) => throw NetworkStandIn.NotPartOfStandIn();
	}

	public delegate void AssociationRequestHandler(DICOMConnection connection);
	public delegate void StoreRequestHandler(DICOMConnection connection, DICOMData data);
	public delegate QRResponseData QueryRetrieveRequestHandler(DICOMConnection connection, QRRequestData request);
	public delegate ApplicationEntity ApplicationEntityResolver(string aeTitle);

	/// <summary>
	/// The listener of a local entity and the hooks it would call for each request. It never
	/// listens: startListening throws NotSupportedException.
	/// </summary>
	public class DICOMListener
	{
		readonly ILogger logger;

		public DICOMListener(ILogger logger)
		{
			this.logger = logger;
		}

		public ApplicationEntity Application_Entity { get; set; }
		public bool VerboseLogging;
		public bool IsListening => false;

		public event AssociationRequestHandler AssociationRequest;
		public event StoreRequestHandler StoreRequest;
		public event QueryRetrieveRequestHandler QueryRequest;
		public event QueryRetrieveRequestHandler MoveRequest;
		public event QueryRetrieveRequestHandler GetRequest;
		public ApplicationEntityResolver ResolveApplicationEntity;

		public void startListening(ushort port)
		{
			logger?.Log("Not listening on port " + port + ": the DICOM network is not part of the stand-in.");
			throw NetworkStandIn.NotPartOfStandIn();
		}

		/// <summary>
		/// Nothing listens, so there is nothing to stop.
		/// </summary>
		public void StopListening()
		{
		}

		/// <summary>
		/// No association is open, so there is nothing to close.
		/// </summary>
		public void Disconnect()
		{
		}
	}

	/// <summary>
	/// A C-ECHO client; the echo can't be sent, so it fails.
	/// </summary>
	public class EchoClient
	{
		readonly ILogger logger;

		public EchoClient(ILogger logger, string aeTitle, bool verbose)
		{
			this.logger = logger;
		}

		public bool Echo(ApplicationEntity local, ApplicationEntity remote)
		{
			logger?.Log("C-ECHO to " + remote?.Title + " not sent: the DICOM network is not part of the stand-in.");
			return false;
		}
	}
}

namespace DICOMSharp.Network.Workers
{
	public enum CommandStatus
	{
		SUCCESS,
		WARNING,
		ERROR
	}
}

namespace DICOMSharp.Network.QueryRetrieve
{
	public enum QRLevelType
	{
		Patient
	}

	public enum QRModelType
	{
		PatientRoot,
		StudyRoot,
		Worklist
	}

	/// <summary>
	/// A C-FIND/C-MOVE/C-GET request: its level (2 for a worklist query), query level and model, and
	/// the search terms by tag.
	/// </summary>
	public class QRRequestData
	{
		public int level;
		public QRLevelType QueryLevel { get; set; }
		public QRModelType QueryModel { get; set; }
		public Dictionary<uint, object> SearchTerms { get; } = new Dictionary<uint, object>();

		public QRResponseData GenerateResponse() => new QRResponseData(this);
	}

	/// <summary>
	/// The answer to a request: the tags it asks for, and the rows added to it.
	/// </summary>
	public class QRResponseData
	{
		readonly List<object> rows = new List<object>();

		public QRResponseData(QRRequestData request)
		{
			TagsToFill = new List<uint>(request.SearchTerms.Keys);
		}

		public List<uint> TagsToFill { get; }
		public List<uint> SequenceTagsToFill { get; } = new List<uint>();
		public List<uint> RequestedMatchingKeys => TagsToFill;
		public List<uint> RequestedSequenceKeys => SequenceTagsToFill;

		public void AddResponseRow(Dictionary<uint, object> row) => rows.Add(row);

		public void AddResponseRow(DICOMData data) => rows.Add(data);
	}
}
