// Stand-in for the XPTable control library (not part of the product): the table, its models and
// events, with only the members the client's PaneMainView uses, shown through a DataGridView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XPTable.Events;

namespace XPTable.Models
{
	public enum ColumnAlignment { Left, Center, Right }

	public abstract class Column : Component
	{
		public ColumnAlignment Alignment = ColumnAlignment.Left;
		public string Text = "";
		public string ToolTipText = "";
		public int Width = 75;
		public bool Selectable = true;
		/// <summary>
		/// Editable is never read: the grid is always read-only in this stub, unlike XPTable, where
		/// cells of an editable column can be edited.
		/// </summary>
		public bool Editable = true;
		public bool Sortable = true;
		public SortOrder SortOrder = SortOrder.None;
	}

	public class CheckBoxColumn : Column
	{
		public bool DrawText = true;
	}

	public class TextColumn : Column { }

	public class ProgressBarColumn : Column { }

	public class ButtonColumn : Column { }

	public class ColumnCollection : List<Column> { }

	public class ColumnModel : Component
	{
		public ColumnCollection Columns = new ColumnCollection();
	}

	public class Cell
	{
		public string Text;
		public object Data;
		public bool Checked;
		public Row Row;

		public Cell(string text)
		{
			Text = text;
			Data = text;
		}

		public Cell(string text, bool check) : this(text)
		{
			Checked = check;
		}

		public Cell(object data)
		{
			Data = data;
			Text = Convert.ToString(data);
		}
	}

	public class Row
	{
		public Cell[] Cells;
		public object Tag;
		internal TableModel Model;
		private Color _backColor = Color.White;

		public Row(Cell[] cells)
		{
			Cells = cells;
			foreach (Cell cell in cells)
				cell.Row = this;
		}

		public Color BackColor
		{
			get { return _backColor; }
			set
			{
				_backColor = value;
				if (Model != null && Model.Table != null)
					Model.Table.ShowRow(this);
			}
		}

		public int Index
		{
			get { return Model == null ? -1 : Model.Rows.List.IndexOf(this); }
		}
	}

	public class RowCollection : IEnumerable
	{
		internal List<Row> List = new List<Row>();
		private TableModel _model;

		internal RowCollection(TableModel model)
		{
			_model = model;
		}

		public Row this[int index] { get { return List[index]; } }

		public int Count { get { return List.Count; } }

		public void Add(Row row)
		{
			row.Model = _model;
			List.Add(row);
			if (_model.Table != null)
				_model.Table.AddGridRow(row);
		}

		public void Clear()
		{
			List.Clear();
			if (_model.Table != null)
				_model.Table.Rebuild();
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	public class TableModel : Component
	{
		public RowCollection Rows;
		internal Table Table;

		public TableModel()
		{
			Rows = new RowCollection(this);
		}
	}

	/// <summary>
	/// The table: rows of TableModel under the columns of ColumnModel. A click raises CellClick, then
	/// toggles a check box cell (CellCheckChanged) or presses a button cell (CellButtonClicked); a
	/// click on the header of a sortable column sorts by it.
	/// </summary>
	public class Table : Control, ISupportInitialize
	{
		private DataGridView _grid = new DataGridView();
		private TableModel _tableModel;
		public ColumnModel ColumnModel;
		/// <summary>
		/// EnableToolTips and MultiSelect are never read here, unlike XPTable, where they show cell
		/// tooltips and allow selecting several rows.
		/// </summary>
		public bool EnableToolTips;
		public bool MultiSelect;
		public string NoItemsText = "";
		public int SortingColumn = -1;

		public event PaintCellEventHandler BeforePaintCell;
		public event CellMouseEventHandler CellMouseEnter;
		public event CellMouseEventHandler CellMouseLeave;
		public event CellMouseEventHandler CellClick;
		public event CellCheckBoxEventHandler CellCheckChanged;
		public event CellButtonEventHandler CellButtonClicked;
		public new event SelectionEventHandler SelectionChanged;

		public Table()
		{
			_grid.Dock = DockStyle.Fill;
			_grid.ReadOnly = true;
			_grid.AllowUserToAddRows = false;
			_grid.AllowUserToDeleteRows = false;
			_grid.RowHeadersVisible = false;
			_grid.BackgroundColor = Color.White;
			_grid.CellMouseClick += (s, e) => OnGridClick(e.RowIndex, e.ColumnIndex);
			_grid.CellMouseEnter += (s, e) => RaiseMouse(CellMouseEnter, e.RowIndex, e.ColumnIndex);
			_grid.CellMouseLeave += (s, e) => RaiseMouse(CellMouseLeave, e.RowIndex, e.ColumnIndex);
			_grid.SelectionChanged += (s, e) => { if (SelectionChanged != null) SelectionChanged(this, new SelectionEventArgs()); };
			_grid.ColumnHeaderMouseClick += (s, e) => OnHeaderClick(e.ColumnIndex);
			_grid.CellPainting += OnCellPainting;
			_grid.Paint += OnGridPaint;
			Controls.Add(_grid);
		}

		public BorderStyle BorderStyle
		{
			get { return _grid.BorderStyle; }
			set { _grid.BorderStyle = value; }
		}

		public TableModel TableModel
		{
			get { return _tableModel; }
			set
			{
				_tableModel = value;
				_tableModel.Table = this;
				Rebuild();
			}
		}

		public void BeginInit() { }

		public void EndInit()
		{
			Rebuild();
		}

		/// <summary>
		/// Orders the rows by the cells of the column (numbers by value, text by text, check boxes
		/// unchecked first), keeping the order of equal rows.
		/// </summary>
		public void Sort(int column, SortOrder order)
		{
			SortingColumn = column;
			for (int i = 0; i < ColumnModel.Columns.Count; i++)
				ColumnModel.Columns[i].SortOrder = i == column ? order : SortOrder.None;
			Func<Row, object> key = row => ColumnModel.Columns[column] is CheckBoxColumn ? row.Cells[column].Checked : row.Cells[column].Data;
			IEnumerable<Row> sorted = order == SortOrder.Descending
				? _tableModel.Rows.List.OrderByDescending(key, Comparer<object>.Default)
				: _tableModel.Rows.List.OrderBy(key, Comparer<object>.Default);
			_tableModel.Rows.List = sorted.ToList();
			Rebuild();
		}

		internal void Rebuild()
		{
			if (ColumnModel == null || _tableModel == null)
				return;
			if (_grid.Columns.Count != ColumnModel.Columns.Count)
				BuildColumns();
			_grid.Rows.Clear();
			foreach (Row row in _tableModel.Rows)
				AddGridRow(row);
			_grid.Invalidate();
		}

		private void BuildColumns()
		{
			_grid.Columns.Clear();
			foreach (Column column in ColumnModel.Columns)
			{
				DataGridViewColumn gridColumn;
				if (column is CheckBoxColumn)
					gridColumn = new DataGridViewCheckBoxColumn();
				else if (column is ButtonColumn)
					gridColumn = new DataGridViewButtonColumn();
				else
					gridColumn = new DataGridViewTextBoxColumn();
				gridColumn.HeaderText = column.Text;
				gridColumn.ToolTipText = column.ToolTipText;
				gridColumn.Width = column.Width;
				gridColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
				gridColumn.DefaultCellStyle.Alignment = column.Alignment == ColumnAlignment.Center ? DataGridViewContentAlignment.MiddleCenter
					: column.Alignment == ColumnAlignment.Right ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
				_grid.Columns.Add(gridColumn);
			}
		}

		internal void AddGridRow(Row row)
		{
			if (_grid.Columns.Count != ColumnModel.Columns.Count)
				BuildColumns();
			_grid.Rows.Add(row.Cells.Select((cell, i) => ColumnModel.Columns[i] is CheckBoxColumn ? (object)cell.Checked : cell.Text).ToArray());
			ShowRow(row);
		}

		internal void ShowRow(Row row)
		{
			int index = row.Index;
			if (index >= 0 && index < _grid.Rows.Count)
			{
				_grid.Rows[index].DefaultCellStyle.BackColor = row.BackColor;
				_grid.Rows[index].DefaultCellStyle.SelectionBackColor = row.BackColor;
				_grid.Rows[index].DefaultCellStyle.SelectionForeColor = _grid.DefaultCellStyle.ForeColor;
			}
		}

		private Cell CellAt(int row, int column)
		{
			if (_tableModel == null || row < 0 || row >= _tableModel.Rows.Count || column < 0)
				return null;
			return _tableModel.Rows[row].Cells[column];
		}

		private void RaiseMouse(CellMouseEventHandler handler, int row, int column)
		{
			Cell cell = CellAt(row, column);
			if (handler != null && cell != null)
				handler(this, new CellMouseEventArgs(cell, column));
		}

		private void OnGridClick(int row, int column)
		{
			Cell cell = CellAt(row, column);
			if (cell == null)
				return;
			RaiseMouse(CellClick, row, column);
			if (ColumnModel.Columns[column] is CheckBoxColumn)
			{
				cell.Checked = !cell.Checked;
				_grid.Rows[row].Cells[column].Value = cell.Checked;
				if (CellCheckChanged != null)
					CellCheckChanged(this, new CellCheckBoxEventArgs(cell));
			}
			else if (ColumnModel.Columns[column] is ButtonColumn && CellButtonClicked != null)
				CellButtonClicked(this, new CellButtonEventArgs(cell));
		}

		private void OnHeaderClick(int column)
		{
			Column header = ColumnModel.Columns[column];
			if (!header.Sortable)
				return;
			Sort(column, SortingColumn == column && header.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending);
			for (int i = 0; i < _grid.Columns.Count; i++)
				_grid.Columns[i].HeaderCell.SortGlyphDirection = ColumnModel.Columns[i].SortOrder;
		}

		/// <summary>
		/// Draws a progress-bar cell as a bar of its value out of 100, with the value on it.
		/// </summary>
		private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			Cell cell = CellAt(e.RowIndex, e.ColumnIndex);
			if (cell == null)
				return;
			if (BeforePaintCell != null)
				BeforePaintCell(this, new PaintCellEventArgs(cell, e.Graphics, e.CellBounds));
			if (!(ColumnModel.Columns[e.ColumnIndex] is ProgressBarColumn))
				return;
			e.PaintBackground(e.CellBounds, false);
			int value = Math.Max(0, Math.Min(100, Convert.ToInt32(cell.Data)));
			Rectangle bar = new Rectangle(e.CellBounds.X + 2, e.CellBounds.Y + 3, (e.CellBounds.Width - 5) * value / 100, e.CellBounds.Height - 7);
			e.Graphics.FillRectangle(Brushes.LightGreen, bar);
			e.Graphics.DrawRectangle(Pens.Gray, e.CellBounds.X + 2, e.CellBounds.Y + 3, e.CellBounds.Width - 5, e.CellBounds.Height - 7);
			TextRenderer.DrawText(e.Graphics, value + "%", Font, e.CellBounds, Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			e.Handled = true;
		}

		private void OnGridPaint(object sender, PaintEventArgs e)
		{
			if (_grid.Rows.Count == 0)
				TextRenderer.DrawText(e.Graphics, NoItemsText, Font, _grid.ClientRectangle, Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}

namespace XPTable.Events
{
	public delegate void PaintCellEventHandler(object sender, PaintCellEventArgs e);
	public delegate void CellMouseEventHandler(object sender, CellMouseEventArgs e);
	public delegate void CellCheckBoxEventHandler(object sender, CellCheckBoxEventArgs e);
	public delegate void CellButtonEventHandler(object sender, CellButtonEventArgs e);
	public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

	public class CellEventArgs : EventArgs
	{
		public XPTable.Models.Cell Cell;

		public CellEventArgs(XPTable.Models.Cell cell)
		{
			Cell = cell;
		}
	}

	public class CellMouseEventArgs : CellEventArgs
	{
		public int Column;

		public CellMouseEventArgs(XPTable.Models.Cell cell, int column) : base(cell)
		{
			Column = column;
		}
	}

	public class CellCheckBoxEventArgs : CellEventArgs
	{
		public CellCheckBoxEventArgs(XPTable.Models.Cell cell) : base(cell) { }
	}

	public class CellButtonEventArgs : CellEventArgs
	{
		public CellButtonEventArgs(XPTable.Models.Cell cell) : base(cell) { }
	}

	public class PaintCellEventArgs : CellEventArgs
	{
		public Graphics Graphics;
		public Rectangle CellRect;

		public PaintCellEventArgs(XPTable.Models.Cell cell, Graphics graphics, Rectangle cellRect) : base(cell)
		{
			Graphics = graphics;
			CellRect = cellRect;
		}
	}

	/// <summary>
	/// Empty in this stub, unlike XPTable, whose selection events carry the old and new selected
	/// rows.
	/// </summary>
	public class SelectionEventArgs : EventArgs { }
}
