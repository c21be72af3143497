/*
 * Splits the text into lines of a fixed-pitch font, paints each visible line over its coloured
 * areas and the marked passage, and maps clicks back to a character index through the same layout.
 * SetText and OnResize rebuild the layout, while the area setters only repaint. The line table,
 * the character width and the line height are shared by painting, scrolling and hit-testing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RemotingTypes;

namespace ViperClient
{
	/// <summary>
	/// Shows a text, wrapped at words, with coloured areas behind its passages and one marked
	/// passage; a click on a coloured area raises SelectionChanged.
	/// </summary>
	public class ResultViewer : UserControl
	{
		public class SelectionChangedEventArgs : EventArgs
		{
			public CommonArea CommonArea;
			/// <summary>
			/// The index of the clicked area in the list last set.
			/// </summary>
			public int CommonAreaIndex;

			public SelectionChangedEventArgs(CommonArea CommonArea, int CommonAreaIndex)
			{
				this.CommonArea = CommonArea;
				this.CommonAreaIndex = CommonAreaIndex;
			}
		}

		public delegate void SelectionChangedHandler(object obj, SelectionChangedEventArgs args);

		public event SelectionChangedHandler SelectionChanged;

		private string m_Text = "";
		private ArrayList m_Areas = new ArrayList();
		private CommonArea m_Marked;
		private Color m_MarkedColor;
		// Each line's first character and length.
		private List<int[]> m_Lines = new List<int[]>();
		/// <summary>
		/// This is one character's width, measured from 100 'M's; every x position is a column
		/// number times this value.
		/// </summary>
		private float m_CharWidth;
		private int m_LineHeight;

		public ResultViewer()
		{
			Font = new Font(FontFamily.GenericMonospace, 9f);
			AutoScroll = true;
			DoubleBuffered = true;
		}

		public void SetText(string Text)
		{
			m_Text = Text ?? "";
			// A new text clears the mark, but the areas stay until SetCommonAreas replaces them.
			m_Marked = null;
			LayoutText();
		}

		/// <summary>
		/// The areas (CommonAreasSummarizer.ColoredArea) to colour.
		/// </summary>
		public void SetCommonAreas(ArrayList Areas)
		{
			// The list is kept by reference, and OnPaint and OnMouseClick cast each item to
			// ColoredArea.
			m_Areas = Areas;
			Invalidate();
		}

		public void SetMarkedCommonArea(CommonArea Area, Color Color)
		{
			m_Marked = Area;
			m_MarkedColor = Color;
			Invalidate();
		}

		public void ScrollTo(CommonArea Area)
		{
			AutoScrollPosition = new Point(0, Math.Max(0, LineOf(Area.Start) - 2) * m_LineHeight);
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutText();
		}

		/// <summary>
		/// Breaks the text into lines that fit the width, at spaces where it can.
		/// </summary>
		private void LayoutText()
		{
			using (Graphics Graphics = CreateGraphics())
				m_CharWidth = Graphics.MeasureString(new string('M', 100), Font, PointF.Empty, StringFormat.GenericTypographic).Width / 100;
			m_LineHeight = Font.Height;
			// Example: a 500-pixel width, a 17-pixel scrollbar and 7-pixel characters give
			// (500-8-17)/7 = 67 columns; the result is never fewer than 10.
			int Columns = Math.Max(10, (int)((ClientSize.Width - 8 - SystemInformation.VerticalScrollBarWidth) / m_CharWidth));
			m_Lines.Clear();
			// Using <= lets an empty text, or a text ending in '\n', get a final empty line.
			for (int Start = 0; Start <= m_Text.Length;)
			{
				int NewLine = m_Text.IndexOf('\n', Start);
				int End = NewLine < 0 ? m_Text.Length : NewLine;
				if (End - Start > Columns)
				{
					// The search covers Start+1 through Start+Columns. A space found there ends
					// the line just after itself; otherwise the line is cut at Columns. For
					// example, "hello world again" with 10 columns gives the line "hello ".
					int Space = m_Text.LastIndexOf(' ', Start + Columns, Columns);
					End = Space > Start ? Space + 1 : Start + Columns;
				}
				m_Lines.Add(new int[] { Start, End - Start });
				// Only a newline-ended line skips past the '\n', so that character belongs to no
				// line; a wrapped line continues at its cut.
				Start = End == NewLine ? End + 1 : End;
				if (Start == m_Text.Length && NewLine < 0)
					break;
			}
			// The scroll height covers every line plus a 4-pixel margin above and below.
			AutoScrollMinSize = new Size(0, m_Lines.Count * m_LineHeight + 8);
			Invalidate();
		}

		/// <summary>
		/// Scans forward for the last line that starts at or before Index; a '\n' counts toward the
		/// line before it.
		/// </summary>
		private int LineOf(int Index)
		{
			int Line = 0;
			while (Line + 1 < m_Lines.Count && m_Lines[Line + 1][0] <= Index)
				Line++;
			return Line;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int Top = 4 + AutoScrollPosition.Y;
			for (int i = 0; i < m_Lines.Count; i++, Top += m_LineHeight)
			{
				// AutoScrollPosition.Y is zero or negative, so Top is already relative to the
				// view.
				if (Top + m_LineHeight < 0 || Top > ClientSize.Height)
					continue;
				int Start = m_Lines[i][0], Length = m_Lines[i][1];
				// Areas are filled in list order and the mark is filled last so that it covers
				// them; the text is drawn on top.
				foreach (CommonAreasSummarizer.ColoredArea Area in m_Areas)
					Fill(e.Graphics, Area.Area, Area.Color, Start, Length, Top);
				if (m_Marked != null)
					Fill(e.Graphics, m_Marked, m_MarkedColor, Start, Length, Top);
				// Carriage returns and tabs become spaces so that each character keeps one column
				// and lines up with the fills.
				string Line = m_Text.Substring(Start, Length).Replace('\r', ' ').Replace('\t', ' ');
				using (Brush Brush = new SolidBrush(ForeColor))
					e.Graphics.DrawString(Line, Font, Brush, 4, Top, StringFormat.GenericTypographic);
			}
		}

		private void Fill(Graphics Graphics, CommonArea Area, Color Color, int LineStart, int LineLength, int Top)
		{
			// Clips the area to this line: an area covering 8..20 on a line covering 10..30 fills
			// columns 0 to 10.
			int From = Math.Max(Area.Start, LineStart), To = Math.Min(Area.Start + Area.Length, LineStart + LineLength);
			if (From < To)
				using (Brush Brush = new SolidBrush(Color))
					Graphics.FillRectangle(Brush, 4 + (From - LineStart) * m_CharWidth, Top, (To - From) * m_CharWidth, m_LineHeight);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			// Reverses OnPaint's placement by removing the 4-pixel margin and the scroll offset.
			int Line = (e.Y - 4 - AutoScrollPosition.Y) / m_LineHeight;
			if (Line < 0 || Line >= m_Lines.Count)
				return;
			int Index = m_Lines[Line][0] + (int)((e.X - 4) / m_CharWidth);
			// The first area in list order that contains the character wins, and its list index is
			// sent with the event.
			for (int i = 0; i < m_Areas.Count; i++)
			{
				CommonArea Area = ((CommonAreasSummarizer.ColoredArea)m_Areas[i]).Area;
				if (Index >= Area.Start && Index < Area.Start + Area.Length && SelectionChanged != null)
				{
					SelectionChanged(this, new SelectionChangedEventArgs(Area, i));
					return;
				}
			}
		}
	}
}
