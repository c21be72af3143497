using System;
using System.Collections;

namespace RemotingTypes
{
	/// <summary>
	/// A connection's end: told when the peer goes away.
	/// </summary>
	public interface IEndPoint
	{
		void Disconnected(object Connection, bool bGraceful);
	}

	/// <summary>
	/// Client side of the login.
	/// </summary>
	public interface IClientLogin
	{
		void ReportLoginResult(bool bOk, MasterDocument[] RestoredDocuments, UserAccountType Type, string sMessage, int accountId);
	}

	/// <summary>
	/// Client side of the searches.
	/// </summary>
	public interface IClientSearch
	{
		void CaptchaRequest(string CaptchaID, byte[] ImageData, int MinutesTimeout);
		void DocumentFound(string sMasterDocumentID, FoundDocumentInformation DocumentInfo);
		void Statistics(string sMasterDocumentID, SearchStatistics Statistics);
		void SearchStage(string sMasterDocumentID, string sStage);
		void SearchFinished(string sMasterDocumentID);
	}

	public interface IServerLogin
	{
		void Login(string sUserName, string sPassword);
	}

	public interface IServerCaptcha
	{
		void ReplyCaptcha(string CaptchaID, string Value);
	}

	public interface IServerSearch
	{
		void StartSearch(MasterDocument Document);
		void StopSearch(string sMasterDocumentID);
	}

	public interface IServerPublish
	{
	}

	public enum UserAccountType
	{
		Standard,
		Plus
	}

	public enum SourceType
	{
		Internet,
		Local
	}

	public enum DocumentCategory
	{
		Essay,
		ResearchPaper,
		Report,
		Thesis,
		Other
	}

	/// <summary>
	/// A document to scan.
	/// </summary>
	[Serializable]
	public class MasterDocument
	{
		public string Guid;
		public string Name;
		public string Path;
		public string Text;
		public DocumentCategory Category;
	}

	/// <summary>
	/// A passage of a text: where it starts and how many characters it has.
	/// </summary>
	[Serializable]
	public class CommonArea
	{
		public int Start;
		public int Length;

		public CommonArea(int Start, int Length)
		{
			this.Start = Start;
			this.Length = Length;
		}
	}

	/// <summary>
	/// A document found to share passages with a master document. MasterCommonAreas and
	/// FoundCommonAreas hold CommonAreas paired by index; the PRs are percentages.
	/// </summary>
	[Serializable]
	public class FoundDocumentInformation
	{
		public string URL;
		public string Text;
		public int FullPR;
		public int AdjustedPR;
		public ArrayList MasterCommonAreas = new ArrayList();
		public ArrayList FoundCommonAreas = new ArrayList();
		public SourceType Type;
	}

	[Serializable]
	public class SearchStatistics
	{
		public int DocumentsTotal;
		public int DocumentsProcessed;
	}
}
