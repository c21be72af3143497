/*
 * A Panel that stacks ViperExpando tabs: adding one to Expandos places it and makes it a child,
 * and a click on its title reaches Select, which switches the old tab off and raises
 * SelectedExpandoChanged. The background is a vertical gradient between the CustomSettings
 * colours.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace XPExplorerBar
{
	/// <summary>
	/// The list of document tabs (ViperExpando), one under the other; one of them is selected.
	/// </summary>
	public class ViperTaskPane : Panel, ISupportInitialize
	{
		public class TaskPaneSettings
		{
			public Color GradientStartColor = Color.White;
			public Color GradientEndColor = Color.White;
		}

		public class ExpandoCollection : CollectionBase
		{
			private ViperTaskPane m_Pane;

			public ExpandoCollection(ViperTaskPane Pane)
			{
				m_Pane = Pane;
			}

			public ViperExpando this[int Index]
			{
				get { return (ViperExpando)List[Index]; }
			}

			public void Add(ViperExpando Expando)
			{
				List.Add(Expando);
			}

			protected override void OnInsertComplete(int Index, object Value)
			{
				ViperExpando Expando = (ViperExpando)Value;
				Expando.TaskPane = m_Pane;
				// The place is fixed at insert: with the tab height of 44, the tab at index 2 sits
				// at y = 8 + 2 × 52 = 112.
				Expando.Location = new Point(8, 8 + Index * (Expando.Height + 8));
				// The width follows the pane at insert time and is not updated when the pane is
				// resized later.
				Expando.Width = m_Pane.ClientSize.Width - 16 - m_Pane.AutoScrollMargin.Width;
				m_Pane.Controls.Add(Expando);
			}

			protected override void OnClear()
			{
				// The selection is cleared without raising SelectedExpandoChanged.
				m_Pane.SelectedExpando = null;
				foreach (ViperExpando Expando in InnerList)
					Expando.Dispose();
			}
		}

		public TaskPaneSettings CustomSettings = new TaskPaneSettings();
		public ExpandoCollection Expandos;
		public ViperExpando SelectedExpando;
		public event EventHandler SelectedExpandoChanged;

		public ViperTaskPane()
		{
			Expandos = new ExpandoCollection(this);
			// Makes the gradient repaint across the whole area after a resize.
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public void BeginInit() { }

		public void EndInit() { }

		internal void Select(ViperExpando Expando)
		{
			// Clicking the selected tab again raises no event.
			if (SelectedExpando == Expando)
				return;
			if (SelectedExpando != null)
				SelectedExpando.SetInactive();
			SelectedExpando = Expando;
			if (SelectedExpandoChanged != null)
				SelectedExpandoChanged(this, EventArgs.Empty);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			using (LinearGradientBrush Brush = new LinearGradientBrush(ClientRectangle, CustomSettings.GradientStartColor, CustomSettings.GradientEndColor, LinearGradientMode.Vertical))
				e.Graphics.FillRectangle(Brush, ClientRectangle);
		}
	}
}
