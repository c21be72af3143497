// Stand-in for TTRider.UI.HSBColor (not part of the product): a colour as hue, saturation and
// brightness, each on a 0-255 scale, and its conversions to and from System.Drawing.Color.
using System;
using System.Drawing;

namespace TTRider.UI
{
	public struct HSBColor
	{
		public readonly int H, S, B;

		/// <summary>
		/// Values out of 0-255 are clamped.
		/// </summary>
		public HSBColor(int h, int s, int b)
		{
			H = Clamp(h);
			S = Clamp(s);
			B = Clamp(b);
		}

		public static Color FromHSB(HSBColor hsb)
		{
			double brightness = hsb.B / 255.0, saturation = hsb.S / 255.0;
			double sector = hsb.H / 255.0 * 6.0 % 6.0;
			double f = sector - Math.Floor(sector);
			double p = brightness * (1 - saturation), q = brightness * (1 - saturation * f), t = brightness * (1 - saturation * (1 - f));
			double[][] rgb = { new[] { brightness, t, p }, new[] { q, brightness, p }, new[] { p, brightness, t },
				new[] { p, q, brightness }, new[] { t, p, brightness }, new[] { brightness, p, q } };
			double[] c = rgb[(int)sector];
			return Color.FromArgb((int)Math.Round(c[0] * 255), (int)Math.Round(c[1] * 255), (int)Math.Round(c[2] * 255));
		}

		public static HSBColor FromColor(Color color)
		{
			int max = Math.Max(color.R, Math.Max(color.G, color.B));
			int min = Math.Min(color.R, Math.Min(color.G, color.B));
			return new HSBColor((int)Math.Round(color.GetHue() / 360.0 * 255), max == 0 ? 0 : 255 * (max - min) / max, max);
		}

		/// <summary>
		/// The colour with its saturation moved by shift (on the 0-255 scale).
		/// </summary>
		public static Color ShiftSaturation(Color color, int shift)
		{
			HSBColor hsb = FromColor(color);
			return FromHSB(new HSBColor(hsb.H, hsb.S + shift, hsb.B));
		}

		private static int Clamp(int value)
		{
			return Math.Max(0, Math.Min(255, value));
		}
	}
}
