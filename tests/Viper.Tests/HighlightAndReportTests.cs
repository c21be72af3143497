/*
 * Tests CommonAreasSummarizer, HTMLCreator and PaneMainView.RatingSorter directly, with no servers
 * involved. The Areas helper turns start and length pairs into CommonArea lists, and Show writes
 * the coloured result as "start+length:colour" so a whole summary can be checked with one string.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using RemotingTypes;
using ViperClient;
using Xunit;

namespace Viper.Tests
{
    public class HighlightAndReportTests
    {
        private static ArrayList Areas(params int[] startsAndLengths)
        {
            // The values are read in start and length pairs; an odd count throws
            // IndexOutOfRangeException on the last pair.
            ArrayList areas = new ArrayList();
            for (int i = 0; i < startsAndLengths.Length; i += 2)
                areas.Add(new CommonArea(startsAndLengths[i], startsAndLengths[i + 1]));
            return areas;
        }

        private static string Show(ArrayList coloured)
        {
            return string.Join(" ", coloured.Cast<CommonAreasSummarizer.ColoredArea>().Select(a => a.Area.Start + "+" + a.Area.Length + ":" + a.Color.Name));
        }

        [Fact]
        public void TheSummarizerGivesAnOverlapToTheColourAddedFirstAndColorizeKeepsTheOrder()
        {
            CommonAreasSummarizer summarizer = new CommonAreasSummarizer();
            // Red covers 0–10 and 10–12 and blue covers 5–15 and 20–25. Without merging kept
            // separate, red becomes one area 0+12 and the part of blue that red already covers,
            // 5–12, is dropped, leaving 12+3.
            summarizer.AddFD(Color.Red, Areas(0, 10, 10, 2));
            summarizer.AddFD(Color.Blue, Areas(5, 10, 20, 5));
            summarizer.Summarize(false, new string('x', 30));
            Assert.Equal("0+12:Red 12+3:Blue 20+5:Blue", Show(summarizer.SummaryResult));

            // With true, the adjacent red areas stay separate as 0+10 and 10+2.
            summarizer.Summarize(true, new string('x', 30));
            Assert.Equal("0+10:Red 10+2:Red 12+3:Blue 20+5:Blue", Show(summarizer.SummaryResult));

            // Colorize keeps the input order, 20+5 before 0+3, and does not sort.
            Assert.Equal("20+5:Green 0+3:Green", Show(CommonAreasSummarizer.Colorize(Areas(20, 5, 0, 3), Color.Green)));
        }

        [Fact]
        public void TheReportEscapesTheTextsAndColoursTheFoundPassages()
        {
            HTMLCreator report = new HTMLCreator();
            report.StartReport("Report for 'a<b>'");
            report.CommonPR = 40;
            report.MD = "one \"two\" <three> four";
            // Area 4+5 is "two" with its quotes, which becomes the single quoted item in the list.
            report.QuotedAreas = Areas(4, 5);
            report.TotalQuotes = 1;
            report.FoundQuotes = 1;
            report.FileName = "essay.txt";
            // The found area 10+12 in MD and the area 0+12 in the found text are both the passage
            // "<three> four", so both are coloured Red after escaping.
            report.AddFD("http://x.example/?a=1&b=2", "<three> four five", Color.Red, 40, Areas(10, 12), Areas(0, 12));
            report.AddToReport();
            report.StopReport();

            Assert.Contains("<title>Report for &#39;a&lt;b&gt;&#39;</title>", report.Report);
            Assert.Contains("<td>40%</td>", report.Report);
            Assert.Contains("<li>&quot;two&quot;</li>", report.Report);
            Assert.Contains("<p>one &quot;two&quot; <span style=\"background:Red\">&lt;three&gt; four</span></p>", report.Report);
            Assert.Contains("http://x.example/?a=1&amp;b=2 (40%)", report.Report);
            Assert.Contains("<p><span style=\"background:Red\">&lt;three&gt; four</span> five</p>", report.Report);
        }

        [Fact]
        public void TheRatingSorterPutsTheLeastReferencedDocumentsFirst()
        {
            ArrayList documents = new ArrayList(new[] { 51, 0, 12 }.Select(pr => new FoundDocumentInformation { AdjustedPR = pr }).ToArray());
            // Sorts by AdjustedPR in ascending order: 51, 0, 12 becomes 0, 12, 51.
            documents.Sort(new PaneMainView.RatingSorter());
            Assert.Equal(new[] { 0, 12, 51 }, documents.Cast<FoundDocumentInformation>().Select(d => d.AdjustedPR));
        }
    }
}
