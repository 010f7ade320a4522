using System;
using System.Linq;
using System.Windows.Media;

namespace Helpers
{
	public static class ColorUtil
	{
		/// <summary>
		/// Number of entries of a colour ramp: ramp indices run from 0 to MaxColor - 1.
		/// </summary>
		public const int MaxColor = 256;

		/// <summary>
		/// The colour of the gradient at ramp index rampIndex, as the bytes { B, G, R, A }. The
		/// index is taken as the offset rampIndex / (MaxColor - 1); between two stops the colour
		/// runs linearly, before the first and after the last stop it is that stop's colour.
		/// </summary>
		public static byte[] GetColorByteArrayInCustomRamp(int rampIndex, GradientStopCollection gradient)
		{
			double offset = (double)rampIndex / (MaxColor - 1);
			GradientStop[] stops = gradient.OrderBy(stop => stop.Offset).ToArray();
			Color color = stops[stops.Length - 1].Color;
			if (offset <= stops[0].Offset)
			{
				color = stops[0].Color;
			}
			else
			{
				for (int i = 1; i < stops.Length; i++)
				{
					if (offset <= stops[i].Offset)
					{
						double share = (offset - stops[i - 1].Offset) / (stops[i].Offset - stops[i - 1].Offset);
						Color from = stops[i - 1].Color;
						Color to = stops[i].Color;
						color = Color.FromArgb(Blend(from.A, to.A, share), Blend(from.R, to.R, share), Blend(from.G, to.G, share), Blend(from.B, to.B, share));
						break;
					}
				}
			}
			return new byte[] { color.B, color.G, color.R, color.A };
		}

		private static byte Blend(byte from, byte to, double share)
		{
			return (byte)Math.Round(from + (to - from) * share);
		}
	}
}
