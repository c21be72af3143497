/*
 * Keeps one SearchData per master document of Settings.Search.MasterDocuments and runs the
 * searches over the connection in Globals.RemotingConnection. Init builds the table and registers
 * with CInvokeManager, and StartAll then asks the server to start each search. Server calls arrive
 * through the IClientSearch members, which update the matching SearchData and post the pane's
 * callback with BeginInvoke. Completion, a user stop and a missing connection all end a search
 * through Finish, which marks it once and reports when the last one ends.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using RemoteCommandHelper;
using RemotingTypes;

namespace ViperClient.SearchManagement
{
	/// <summary>
	/// Runs the searches of Settings.Search.MasterDocuments on the search server: receives the
	/// server's calls on the socket's thread, keeps each SearchData current and hands the pane's
	/// callbacks to the UI thread.
	/// </summary>
	public class SearchManager : IClientSearch, IEndPoint
	{
		public delegate void CaptchaRequest(string CaptchaID, byte[] ImageData, int MinutesTimeout);
		public delegate void ConnectionLostCallback(DateTime SessionExpiration);
		public delegate void DocumentFoundCallback(string sMasterDocumentID, FoundDocumentInformation DocumentInfo);
		public delegate void StatisticsCallback(string sMasterDocumentID, SearchStatistics Statistics);
		public delegate void SearchStageCallback(string sMasterDocumentID);
		public delegate void SearchFinishedCallback(string sMasterDocumentID);
		public delegate void AllSearchesFinishedCallback();

		/// <summary>
		/// The searches (SearchData), keyed by the master document's Guid.
		/// </summary>
		public Hashtable Searches = new Hashtable();

		private Control m_Pane;
		private CaptchaRequest m_CaptchaRequest;
		private ConnectionLostCallback m_ConnectionLost;
		private DocumentFoundCallback m_DocumentFound;
		private StatisticsCallback m_Statistics;
		private SearchStageCallback m_SearchStage;
		private SearchFinishedCallback m_SearchFinished;
		private AllSearchesFinishedCallback m_AllSearchesFinished;
		/// <summary>
		/// Receiver key for CInvokeManager and, cast to IServerSearch, the link to the server; null
		/// before Init, after Cleanup and after Disconnected.
		/// </summary>
		private object m_Connection;

		public SearchManager(Control Pane, CaptchaRequest CaptchaRequest, ConnectionLostCallback ConnectionLost,
			DocumentFoundCallback DocumentFound, StatisticsCallback Statistics, SearchStageCallback SearchStage,
			SearchFinishedCallback SearchFinished, AllSearchesFinishedCallback AllSearchesFinished)
		{
			m_Pane = Pane;
			m_CaptchaRequest = CaptchaRequest;
			m_ConnectionLost = ConnectionLost;
			m_DocumentFound = DocumentFound;
			m_Statistics = Statistics;
			m_SearchStage = SearchStage;
			m_SearchFinished = SearchFinished;
			m_AllSearchesFinished = AllSearchesFinished;
		}

		/// <summary>
		/// One search for each master document, receiving on the current connection.
		/// </summary>
		public void Init()
		{
			// Unregisters from an earlier Init's connection so this object does not stay a
			// receiver there.
			Cleanup();
			Searches.Clear();
			foreach (MasterDocument Document in Settings.Search.MasterDocuments)
				Searches[Document.Guid] = new SearchData(Document);
			// Read once here, so a later change of Globals.RemotingConnection is seen only by
			// another Init.
			m_Connection = Globals.RemotingConnection;
			if (m_Connection != null)
				CInvokeManager.AddReceiver(m_Connection, this);
		}

		public void StartAll()
		{
			// With no connection each open search ends as ServerDropped, so the pane gets
			// SearchFinished for each and then AllSearchesFinished.
			if (m_Connection == null)
			{
				StopAll(FinishReason.ServerDropped);
				return;
			}
			foreach (SearchData Search in Searches.Values)
				((IServerSearch)m_Connection).StartSearch(Search.MasterDocument);
		}

		public void StopSearch(string sMasterDocumentID)
		{
			Stop(sMasterDocumentID, FinishReason.Stopped);
		}

		public void StopAll()
		{
			StopAll(FinishReason.Stopped);
		}

		public void StopAll(FinishReason Reason)
		{
			foreach (string ID in new ArrayList(Searches.Keys))
				Stop(ID, Reason);
		}

		public void OnClosing()
		{
			Cleanup();
		}

		public void Cleanup()
		{
			if (m_Connection != null)
				CInvokeManager.RemoveReceiver(m_Connection, this);
			m_Connection = null;
		}

		/// <summary>
		/// The statistics of all searches added up.
		/// </summary>
		public SearchStatistics CombinedStatistics
		{
			get
			{
				// Only these two fields are summed: searches at 10 total, 4 processed and 5 total,
				// 5 processed give 15 and 9.
				SearchStatistics Combined = new SearchStatistics();
				foreach (SearchData Search in Searches.Values)
				{
					Combined.DocumentsTotal += Search.Statistics.DocumentsTotal;
					Combined.DocumentsProcessed += Search.Statistics.DocumentsProcessed;
				}
				return Combined;
			}
		}

		/// <summary>
		/// Ends a search that is still running: the server is told unless it dropped.
		/// </summary>
		private void Stop(string sMasterDocumentID, FinishReason Reason)
		{
			SearchData Search = Searches[sMasterDocumentID] as SearchData;
			if (Search == null || Search.IsFinished)
				return;
			// A dropped server can't be told, and with no connection there is nothing to call.
			if (Reason != FinishReason.ServerDropped && m_Connection != null)
			{
				try
				{
					((IServerSearch)m_Connection).StopSearch(sMasterDocumentID);
				}
				catch (Exception)
				{
					// The connection went away; the search ends all the same.
				}
			}
			// Reached even when the server call threw.
			Finish(sMasterDocumentID, Reason);
		}

		private void Finish(string sMasterDocumentID, FinishReason Reason)
		{
			SearchData Search = Searches[sMasterDocumentID] as SearchData;
			// Finishing happens once: if the user stops a search and the server's SearchFinished
			// comes later, the pane isn't told twice.
			if (Search == null || Search.IsFinished)
				return;
			Search.IsFinished = true;
			Search.StatusText = Reason == FinishReason.Completed ? "Search finished"
				: Reason == FinishReason.Stopped ? "Search stopped" : "Search interrupted: the connection with the server was lost";
			m_SearchFinished(sMasterDocumentID);
			// AllSearchesFinished fires only from the call that closes the last open search.
			foreach (SearchData Other in Searches.Values)
				if (!Other.IsFinished)
					return;
			m_AllSearchesFinished();
		}

		/// <summary>
		/// The running search of that document, or null.
		/// </summary>
		private SearchData Running(string sMasterDocumentID)
		{
			SearchData Search = Searches[sMasterDocumentID] as SearchData;
			return Search == null || Search.IsFinished ? null : Search;
		}

		#region Calls from the server, on the socket's thread

		void IClientSearch.CaptchaRequest(string CaptchaID, byte[] ImageData, int MinutesTimeout)
		{
			m_Pane.BeginInvoke(m_CaptchaRequest, CaptchaID, ImageData, MinutesTimeout);
		}

		void IClientSearch.DocumentFound(string sMasterDocumentID, FoundDocumentInformation DocumentInfo)
		{
			SearchData Search = Running(sMasterDocumentID);
			if (Search == null)
				return;
			// A second report for the same URL replaces the entry, but the pane's callback still
			// runs again for it.
			lock (Search.Documents)
				Search.Documents[DocumentInfo.URL] = DocumentInfo;
			m_Pane.BeginInvoke(m_DocumentFound, sMasterDocumentID, DocumentInfo);
		}

		void IClientSearch.Statistics(string sMasterDocumentID, SearchStatistics Statistics)
		{
			SearchData Search = Running(sMasterDocumentID);
			if (Search == null)
				return;
			// Replaced, not merged, so CombinedStatistics adds up each search's latest report.
			Search.Statistics = Statistics;
			m_Pane.BeginInvoke(m_Statistics, sMasterDocumentID, Statistics);
		}

		void IClientSearch.SearchStage(string sMasterDocumentID, string sStage)
		{
			SearchData Search = Running(sMasterDocumentID);
			if (Search == null)
				return;
			Search.StatusText = sStage;
			m_Pane.BeginInvoke(m_SearchStage, sMasterDocumentID);
		}

		void IClientSearch.SearchFinished(string sMasterDocumentID)
		{
			// Posted rather than run here, so Finish's checks and callbacks run on the pane's
			// thread.
			m_Pane.BeginInvoke(new MethodInvoker(delegate { Finish(sMasterDocumentID, FinishReason.Completed); }));
		}

		public void Disconnected(object Connection, bool bGraceful)
		{
			// Later Stop calls then skip the server; the searches are not finished here, and the
			// handler gets the moment of loss as its SessionExpiration argument.
			m_Connection = null;
			m_Pane.BeginInvoke(m_ConnectionLost, DateTime.Now);
		}

		#endregion
	}
}
