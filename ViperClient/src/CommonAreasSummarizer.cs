using System.Collections;
using System.Drawing;
using RemotingTypes;

namespace ViperClient
{
	/// <summary>
	/// Combines the passages of several found documents, each in its colour, into one list of
	/// coloured areas of the master text that do not overlap.
	/// </summary>
	public class CommonAreasSummarizer
	{
		/// <summary>
		/// A passage and the colour it is shown in.
		/// </summary>
		public class ColoredArea
		{
			public CommonArea Area;
			public Color Color;

			public ColoredArea(CommonArea Area, Color Color)
			{
				this.Area = Area;
				this.Color = Color;
			}
		}

		private ArrayList m_Colors = new ArrayList();
		private ArrayList m_AreaLists = new ArrayList();

		/// <summary>
		/// The coloured areas (ColoredArea) in text order, after Summarize.
		/// </summary>
		public ArrayList SummaryResult = new ArrayList();

		/// <summary>
		/// Adds a found document's passages (CommonArea) in its colour.
		/// </summary>
		public void AddFD(Color Color, ArrayList Areas)
		{
			m_Colors.Add(Color);
			m_AreaLists.Add(Areas);
		}

		/// <summary>
		/// Where passages overlap, the colour added first keeps the overlap. Touching passages of one
		/// colour become one area, unless bKeepAreaBounds.
		/// </summary>
		public void Summarize(bool bKeepAreaBounds, string Text)
		{
			int[] Owner = new int[Text.Length];
			bool[] Starts = new bool[Text.Length];
			for (int i = m_AreaLists.Count - 1; i >= 0; i--)
				foreach (CommonArea Area in (ArrayList)m_AreaLists[i])
					for (int c = Area.Start; c < Area.Start + Area.Length && c < Text.Length; c++)
						Owner[c] = i + 1;
			for (int i = 0; i < m_AreaLists.Count && bKeepAreaBounds; i++)
				foreach (CommonArea Area in (ArrayList)m_AreaLists[i])
					if (Area.Start < Text.Length && Owner[Area.Start] == i + 1)
						Starts[Area.Start] = true;
			SummaryResult = new ArrayList();
			for (int Start = 0, End; Start < Text.Length; Start = End)
			{
				for (End = Start + 1; End < Text.Length && Owner[End] == Owner[Start] && !Starts[End]; End++)
				{
				}
				if (Owner[Start] != 0)
					SummaryResult.Add(new ColoredArea(new CommonArea(Start, End - Start), (Color)m_Colors[Owner[Start] - 1]));
			}
		}

		/// <summary>
		/// The passages, in their order, each in the colour.
		/// </summary>
		public static ArrayList Colorize(ArrayList Areas, Color Color)
		{
			ArrayList Result = new ArrayList();
			foreach (CommonArea Area in Areas)
				Result.Add(new ColoredArea(Area, Color));
			return Result;
		}
	}
}
