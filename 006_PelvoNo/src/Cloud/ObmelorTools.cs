using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Globalization;

namespace PelvoNo.Cloud
{
	/// <summary>
	/// Stateless helpers. Each method builds one relative path, issues a single GET through the
	/// supplied connection and returns a new wrapper holding the parsed token. Every call passes
	/// false as the second argument to GetRequestAsync.
	/// </summary>
	public static class ObmelorTools
	{
		// -------------------------------------------------------------
		// Obmelor API Interrogation
		// -------------------------------------------------------------

		/// <summary>
		///		This will contact Obmelor's Content API to get the Practice Info.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPPracticeInfo( ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			// A fresh wrapper is created per call, so concurrent calls on different tasks share
			// nothing here.
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Practice API
			string strApiRel = "contentapi/practiceinfo";
			// Exceptions and cancellation from the request propagate to the caller, because
			// nothing here catches them. The wrapper is returned only after the await completes.
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		/// <summary>
		///		This will contact Obmelor's Content API to get the Department Info.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPDepartmentInfo( ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Department API
			string strApiRel = "contentapi/departmentinfo";
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		/// <summary>
		///		This will contact Obmelor's Content API to get the Patient Chart Order Types.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPChartOrderTypes( ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// ChartOrderTypes API
			string strApiRel = "contentapi/chartordertypes";
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		// -------------------------------------------------------------
		// Patient Info
		// -------------------------------------------------------------

		/// <summary>
		///		This will contact Obmelor's Chart API to get a list of Patient information.
		/// </summary>
		/// <param name="strPatientID">If provided this is the specific patient ID you want.</param>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPPatient( string strPatientID, ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Patient API
			string strApiRel = strPatientID != "" ? "chartapi/patient/" + strPatientID : "chartapi/patients";
			// Only an exact empty string selects the list endpoint "chartapi/patients". A null ID
			// is not equal to "", so it takes the single-patient branch and ends the path at
			// "chartapi/patient/".
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		/// <summary>
		///		This will contact Obmelor's Chart API to get a list of encounters for a patient in the date range given.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPChartEncounters( string strPatientID, DateTime dtStartDate, DateTime dtEndDate, ObmelorMDPAgentConnection api, string appointmentID = "", CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Patient ENC API
			string startDate	= dtStartDate.ToString( "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture );
			string endDate		= dtEndDate.ToString( "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture );
			// The values are appended as given, without URL escaping. The query always carries
			// appointmentid, which is left empty when the caller passes no appointment.
			string strApiRel	= "chartapi/patientencounters/" + strPatientID + "?appointmentid=" + appointmentID + "&startdate=" + startDate + "&enddate=" + endDate;
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		/// <summary>
		///		This will contact Obmelor's Chart API to get a list of encounter orders for a patient ENC.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPChartEncounterOrders( string strPatientID, string strEncounterID, ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Patient ENC ORDER API
			string strApiRel = "chartapi/patient/" + strPatientID + "/encounter/" + strEncounterID;
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		// -------------------------------------------------------------
		// Provider Info
		// -------------------------------------------------------------

		/// <summary>
		///		This will contact Obmelor's Chart API to get a list of Provider information.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPProviders( ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Provider API
			string strApiRel = "chartapi/providers";
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		// -------------------------------------------------------------
		// Appointments
		// -------------------------------------------------------------

		/// <summary>
		///		This will contact Obmelor's Chart API to get a list of Appointment information.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPAppointments( ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Appointments API
			string strApiRel = "chartapi/appointments";
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		// -------------------------------------------------------------
		// Orders
		// -------------------------------------------------------------
		/// <summary>
		///		This will contact Obmelor's Chart API to get a list of Orders that have been signed off.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPOrdersSignedOff( ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Orders API
			string strApiRel = "chartapi/orders";
			// This endpoint and the two below it hit three distinct paths, "orders",
			// "changedorders" and "chartorders". They are easy to confuse when editing.
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		/// <summary>
		///		This will contact Obmelor's Chart API to get a list of Orders that have been changed.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPOrdersChanged( ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Orders API
			string strApiRel = "chartapi/changedorders";
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}

		/// <summary>
		///		This will contact Obmelor's Chart API to get a list of Orders.
		/// </summary>
		public async static Task<ObmelorMDPAgentRet> GetObmelorMDPOrders( ObmelorMDPAgentConnection api, CancellationToken cancelToken = default( CancellationToken ) )
		{
			ObmelorMDPAgentRet apiRet = new ObmelorMDPAgentRet();

			// Orders API
			string strApiRel = "chartapi/chartorders";
			apiRet.Result = await api.GetRequestAsync<JToken>( strApiRel, false, cancelToken );
			return apiRet;
		}
	}
}
