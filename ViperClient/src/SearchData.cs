using System.Collections;
using System.Text.RegularExpressions;
using RemotingTypes;

namespace ViperClient.SearchManagement
{
	/// <summary>
	/// The state of the search of one master document.
	/// </summary>
	public class SearchData
	{
		public MasterDocument MasterDocument;
		/// <summary>
		/// The found documents (FoundDocumentInformation), keyed by URL; lock it to read it.
		/// </summary>
		public Hashtable Documents = new Hashtable();
		public SearchStatistics Statistics = new SearchStatistics();
		public bool IsFinished;
		public string StatusText = "Waiting for the server...";
		/// <summary>
		/// The master text's passages in quotation marks (CommonArea).
		/// </summary>
		public ArrayList QuotedAreas = new ArrayList();

		public SearchData(MasterDocument Document)
		{
			MasterDocument = Document;
			foreach (Match Quote in Regex.Matches(Document.Text, "\"[^\"]*\"|\u201C[^\u201D]*\u201D"))
				QuotedAreas.Add(new CommonArea(Quote.Index, Quote.Length));
		}

		public int TotalQuotes
		{
			get { return QuotedAreas.Count; }
		}

		/// <summary>
		/// How many quoted passages overlap a passage found in a source.
		/// </summary>
		public int FoundQuotes
		{
			get
			{
				bool[] Found = Covered();
				int Count = 0;
				foreach (CommonArea Quote in QuotedAreas)
					if (System.Array.IndexOf(Found, true, Quote.Start, Quote.Length) >= 0)
						Count++;
				return Count;
			}
		}

		/// <summary>
		/// The percentage of the master text covered by the found documents' passages.
		/// </summary>
		public int PR
		{
			get
			{
				bool[] Found = Covered();
				int Count = 0;
				foreach (bool b in Found)
					if (b)
						Count++;
				return Found.Length == 0 ? 0 : 100 * Count / Found.Length;
			}
		}

		private bool[] Covered()
		{
			bool[] Found = new bool[MasterDocument.Text.Length];
			lock (Documents)
				foreach (FoundDocumentInformation Document in Documents.Values)
					foreach (CommonArea Area in Document.MasterCommonAreas)
						for (int i = Area.Start; i < Area.Start + Area.Length && i < Found.Length; i++)
							Found[i] = true;
			return Found;
		}
	}
}
