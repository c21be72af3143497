using System.Collections;
using System.Linq;
using System.Drawing;
using System.Net;
using System.Text;
using RemotingTypes;

namespace ViperClient
{
	/// <summary>
	/// Builds the HTML report of one search: a summary, the master text with the found passages in
	/// the colours of their documents, and each found document with its passages.
	/// </summary>
	public class HTMLCreator
	{
		public int CommonPR;
		public ArrayList QuotedAreas;
		public int TotalQuotes;
		public int FoundQuotes;
		public string FileName;
		/// <summary>
		/// The master document's text.
		/// </summary>
		public string MD;
		public string Report;

		private string m_Title;
		private StringBuilder m_Body = new StringBuilder();
		private ArrayList m_Documents = new ArrayList();

		public void StartReport(string Title)
		{
			m_Title = Title;
			m_Body.Length = 0;
			m_Documents.Clear();
		}

		/// <summary>
		/// Adds a found document: its URL, text, colour, PR and passages paired by index.
		/// </summary>
		public void AddFD(string URL, string Text, Color Color, int PR, ArrayList MasterAreas, ArrayList FoundAreas)
		{
			m_Documents.Add(new object[] { URL, Text, Color, PR, MasterAreas, FoundAreas });
		}

		/// <summary>
		/// Writes what was set and added into the report's body.
		/// </summary>
		public void AddToReport()
		{
			m_Body.Append("<h1>" + Encode(m_Title) + "</h1>\r\n<table>");
			m_Body.Append("<tr><td>File</td><td>" + Encode(FileName) + "</td></tr>");
			m_Body.Append("<tr><td>Plagiarism ratio</td><td>" + CommonPR + "%</td></tr>");
			m_Body.Append("<tr><td>Documents found</td><td>" + m_Documents.Count + "</td></tr>");
			m_Body.Append("<tr><td>Quotations found in sources</td><td>" + FoundQuotes + " of " + TotalQuotes + "</td></tr></table>\r\n");
			if (QuotedAreas != null && QuotedAreas.Count > 0)
			{
				m_Body.Append("<h2>Quotations</h2>\r\n<ul>");
				foreach (CommonArea Quote in QuotedAreas)
					m_Body.Append("<li>" + Encode(MD.Substring(Quote.Start, Quote.Length)) + "</li>");
				m_Body.Append("</ul>\r\n");
			}
			CommonAreasSummarizer Summarizer = new CommonAreasSummarizer();
			foreach (object[] Document in m_Documents)
				Summarizer.AddFD((Color)Document[2], (ArrayList)Document[4]);
			Summarizer.Summarize(false, MD);
			m_Body.Append("<h2>Document</h2>\r\n" + Colored(MD, Summarizer.SummaryResult));
			foreach (object[] Document in m_Documents)
			{
				m_Body.Append("<h2 style=\"background:" + ColorTranslator.ToHtml((Color)Document[2]) + "\">" + Encode((string)Document[0]) + " (" + Document[3] + "%)</h2>\r\n");
				m_Body.Append(Colored((string)Document[1], CommonAreasSummarizer.Colorize((ArrayList)Document[5], (Color)Document[2])));
			}
		}

		public void StopReport()
		{
			Report = "<html>\r\n<head><meta charset=\"utf-8\"><title>" + Encode(m_Title) + "</title></head>\r\n<body>\r\n" + m_Body + "</body>\r\n</html>\r\n";
		}

		/// <summary>
		/// The text as a paragraph, its areas (CommonAreasSummarizer.ColoredArea) on their colours;
		/// an area that overlaps one before it is left out.
		/// </summary>
		private static string Colored(string Text, ArrayList Areas)
		{
			StringBuilder Html = new StringBuilder("<p>");
			int Done = 0;
			foreach (CommonAreasSummarizer.ColoredArea Area in Areas.Cast<CommonAreasSummarizer.ColoredArea>().OrderBy(a => a.Area.Start))
			{
				if (Area.Area.Start < Done)
					continue;
				Html.Append(Encode(Text.Substring(Done, Area.Area.Start - Done)));
				Html.Append("<span style=\"background:" + ColorTranslator.ToHtml(Area.Color) + "\">" + Encode(Text.Substring(Area.Area.Start, Area.Area.Length)) + "</span>");
				Done = Area.Area.Start + Area.Area.Length;
			}
			return Html.Append(Encode(Text.Substring(Done))).Append("</p>\r\n").ToString();
		}

		private static string Encode(string Text)
		{
			return WebUtility.HtmlEncode(Text ?? "").Replace("\n", "<br>\n");
		}
	}
}
