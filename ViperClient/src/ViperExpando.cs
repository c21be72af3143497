/*
 * One document's tab: a title label docked over a PaneItem line of progress, inside a Panel whose
 * Name holds the document's Guid. Clicking the title shows it as active and hands it to its
 * ViperTaskPane, which switches the previous tab off; setting Text renames the title.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XPExplorerBar
{
	/// <summary>
	/// The tab of one document: its name, which selects it when clicked, and its search's progress.
	/// </summary>
	public class ViperExpando : Panel
	{
		public class HeaderSettings
		{
			public Font TitleFont;
			public int TitleRadius;
			public Color NormalTitleColor = Color.Black;
			public Color NormalTitleHotColor = Color.Black;
		}

		/// <summary>
		/// The line under the title: the PR and how far the search has come.
		/// </summary>
		public class PaneItem : Label
		{
			private int m_PR, m_Total, m_Processed;
			private bool m_Finished;

			public int PR
			{
				get { return m_PR; }
				set { m_PR = value; ShowText(); }
			}

			public void SetDocuments(int Total, int Processed)
			{
				m_Total = Total;
				m_Processed = Processed;
				ShowText();
			}

			public void SetFinished()
			{
				m_Finished = true;
				ShowText();
			}

			private void ShowText()
			{
				// For PR 40 with 3 of 10 processed it reads "PR: 40%, 3 of 10 processed"; once
				// finished it reads "PR: 40%, finished", with no way back.
				Text = "PR: " + m_PR + "%, " + (m_Finished ? "finished" : m_Processed + " of " + m_Total + " processed");
			}
		}

		public HeaderSettings CustomHeaderSettings = new HeaderSettings();
		public PaneItem m_PaneItem = new PaneItem();
		/// <summary>
		/// Set when ExpandoCollection inserts the tab; it must be set before the title is clicked.
		/// </summary>
		internal ViperTaskPane TaskPane;
		private Label m_Title = new Label();

		public ViperExpando(string Guid, string Name)
		{
			this.Name = Guid;
			Height = 44;
			BackColor = Color.White;
			m_Title.Text = Name;
			m_Title.Dock = DockStyle.Top;
			m_Title.Cursor = Cursors.Hand;
			m_Title.Click += (s, e) => SetActive();
			m_PaneItem.Dock = DockStyle.Fill;
			m_PaneItem.PR = 0;
			// The fill item is added before the title because docking lays out the last-added
			// control first; the other order would let the item cover the title.
			Controls.Add(m_PaneItem);
			Controls.Add(m_Title);
			TextChanged += (s, e) => m_Title.Text = Text;
		}

		public void SetActive()
		{
			ShowTitle(true);
			TaskPane.Select(this);
		}

		public void SetInactive()
		{
			ShowTitle(false);
		}

		private void ShowTitle(bool bActive)
		{
			if (CustomHeaderSettings.TitleFont != null)
				m_Title.Font = new Font(CustomHeaderSettings.TitleFont, bActive ? FontStyle.Bold : CustomHeaderSettings.TitleFont.Style);
			m_Title.ForeColor = bActive ? CustomHeaderSettings.NormalTitleHotColor : CustomHeaderSettings.NormalTitleColor;
			m_Title.BackColor = bActive ? SystemColors.GradientInactiveCaption : Color.Transparent;
		}
	}
}
