// Stand-in for the Framework.Controls.XpProgressBar control (not part of the product): a bar drawn
// from PositionMin, PositionMax and Position, with its Text on it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Framework.Controls
{
	public class XpProgressBar : Control
	{
		private int _position, _positionMin, _positionMax = 100;
		public Color ColorBackGround = Color.White;
		public Color ColorBarBorder = SystemColors.Highlight;
		public Color ColorBarCenter = SystemColors.Highlight;
		public Color ColorText = SystemColors.ControlText;
		/// <summary>
		/// SteepDistance and TextShadowAlpha are never read, so this stub draws one solid bar with
		/// plain text, unlike XpProgressBar's stepped bar with shadowed text.
		/// </summary>
		public byte SteepDistance;
		public byte TextShadowAlpha;

		public XpProgressBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			TextChanged += (s, e) => Invalidate();
		}

		public int Position { get { return _position; } set { _position = value; Invalidate(); } }

		public int PositionMin { get { return _positionMin; } set { _positionMin = value; Invalidate(); } }

		public int PositionMax { get { return _positionMax; } set { _positionMax = value; Invalidate(); } }

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
			using (Brush back = new SolidBrush(ColorBackGround))
				e.Graphics.FillRectangle(back, ClientRectangle);
			int range = Math.Max(1, PositionMax - PositionMin);
			int filled = bounds.Width * Math.Max(0, Math.Min(range, Position - PositionMin)) / range;
			using (Brush bar = new SolidBrush(ColorBarCenter))
				e.Graphics.FillRectangle(bar, 0, 0, filled, Height);
			using (Pen border = new Pen(ColorBarBorder))
				e.Graphics.DrawRectangle(border, bounds);
			TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, filled > Width / 2 ? ColorText : ForeColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}
