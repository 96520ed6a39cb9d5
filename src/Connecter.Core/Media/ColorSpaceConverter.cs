/*
 * Converts color values between 0–1 floating point and 0–255 bytes, between gamma-encoded sRGB and
 * linear light using the standard sRGB transfer curve, and between RGB and HSV. The integer and
 * Color overloads scale each channel to 0–1, apply the double-precision curve and scale back.
 * RgbToHsv takes byte-range channels, and HsvToRgb returns a WPF Color with full alpha.
 */
using System;
using System.Windows.Media;
using Color = System.Drawing.Color;

namespace Connecter.Media
{
	public static class ColorSpaceConverter
	{
		public static byte ToByteColorValue(float v)
		{
			// Scales by 256 and floors, so 0.5 gives 128; exactly 1 is special-cased to 255
			// because Floor(256) would not fit in a byte.
			return (v != 1F) ? (byte) Math.Floor(v*256) : Byte.MaxValue;
		}

		public static byte ToByteColorValue(double v)
		{
			return (v != 1) ? (byte)Math.Floor(v * 256) : Byte.MaxValue;
		}

		public static float ToFloatColorValue(uint v)
		{
			// Divides by 256 so it undoes ToByteColorValue (128 gives 0.5), except that 255 maps
			// to exactly 1.
			return (v != Byte.MaxValue) ? v/256.0F : 1.0F;
		}

		public static float ToFloatColorValue(int v)
		{
			return (v != Byte.MaxValue) ? v/256.0F : 1.0F;
		}

		public static float ToFloatColorValue(byte v)
		{
			return (v != Byte.MaxValue) ? v/256.0F : 1.0F;
		}

		public static int sRGBToLinear(int c)
		{
			// Example: 128 becomes 0.5, the curve gives about 0.214, and 0.214 × 256 floors to 54.
			return ToByteColorValue(sRGBToLinear(ToFloatColorValue(c)));
		}

		public static int LinearTosRGB(int c)
		{
			return ToByteColorValue(LinearTosRGB(ToFloatColorValue(c)));
		}

		public static double sRGBToLinear(double c)
		{
			return (c <= 0.04045) ? c/12.92 : Math.Pow((c + 0.055)/1.055, 2.4);
		}

		public static float sRGBToLinear(float c)
		{
			return (float)sRGBToLinear((double)c);
		}

		public static double LinearTosRGB(double c)
		{
			return (c <= 0.0031308) ? 12.92*c : 1.055*Math.Pow(c, 1/2.4) - 0.055;
		}

		public static float LinearTosRGB(float c)
		{
			return (float)LinearTosRGB((double)c);
		}

		/// <summary>
		/// Takes channels in 0–255 and returns H in degrees [0, 360), S as a 0–1 ratio and V scaled
		/// to 0–1. For example, 0, 0, 255 takes the blue branch, so h = 4 × 60 = 240, giving (240,
		/// 1, 1); grays and black have S = 0 and H forced to 0.
		/// </summary>
		public static HsvColor RgbToHsv(int r, int g, int b)
		{
			var h = 0.0;
			var s = 0.0;
			var v = 0.0;
			var min = Math.Min(Math.Min(r, g), b);
			v       = Math.Max(Math.Max(r, g), b);
			var delta = v - min;

			if (v == 0.0)
				s = 0;
			else
				s = delta/v;

			if (s == 0)
				h = 0.0;
			else
			{
				if (r == v) h   = (g - b)/delta;
				else if (g == v) h = 2 + (b - r)/delta;
				else if (b == v) h = 4 + (r - g)/delta;

				h *= 60;

				if (h < 0.0) h += 360;
			}

			return new HsvColor(h, s, v / 255.0);
		}

		public static System.Windows.Media.Color HsvToRgb(double h, double s, double v)
		{
			double r = 0;
			double g = 0;
			double b = 0;

			if (s == 0)
			{
				r = v;
				g = v;
				b = v;
			}
			else
			{
				if (h == 360)
					h = 0;
				else
					h = h/60;

				// i picks one of six 60° sectors and f is the position within it; for (0, 1, 1), i
				// = 0, f = 0 and p = t = 0, so the result is pure red 255, 0, 0.
				var i = (int) Math.Truncate(h);
				var f = h - i;

				var p = v*(1.0 - s);
				var q = v*(1.0 - (s*f));
				var t = v*(1.0 - (s*(1.0 - f)));

				switch (i)
				{
					case 0:
						r = v;
						g = t;
						b = p;
						break;

					case 1:
						r = q;
						g = v;
						b = p;
						break;

					case 2:
						r = p;
						g = v;
						b = t;
						break;

					case 3:
						r = p;
						g = q;
						b = v;
						break;

					case 4:
						r = t;
						g = p;
						b = v;
						break;

					default:
						r = v;
						g = p;
						b = q;
						break;

				}

			}
			return System.Windows.Media.Color.FromArgb(255, (byte) Math.Round(r*255), (byte) Math.Round(g*255), (byte) Math.Round(b*255));
		}

		public static Color sRGBToLinear(Color color)
		{
			// The curve is applied to the colour channels only; alpha is kept as it is.
			return Color.FromArgb(color.A, sRGBToLinear(color.R), sRGBToLinear(color.G), sRGBToLinear(color.B));
		}

		public static Color LinearTosRGB(Color color)
		{
			return Color.FromArgb(color.A, LinearTosRGB(color.R), LinearTosRGB(color.G), LinearTosRGB(color.B));
		}
	}
}
