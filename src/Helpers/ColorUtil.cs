using System;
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
			// The stops nearest the offset on either side, in whatever order the gradient holds them.
			GradientStop below = null;
			GradientStop above = null;
			foreach (GradientStop stop in gradient)
			{
				if ((stop.Offset <= offset) && ((null == below) || (stop.Offset > below.Offset)))
				{
					below = stop;
				}
				if ((stop.Offset >= offset) && ((null == above) || (stop.Offset < above.Offset)))
				{
					above = stop;
				}
			}
			Color color;
			if (null == below)
			{
				color = above.Color;
			}
			else if ((null == above) || (above.Offset == below.Offset))
			{
				color = below.Color;
			}
			else
			{
				double share = (offset - below.Offset) / (above.Offset - below.Offset);
				color = Color.FromArgb(Blend(below.Color.A, above.Color.A, share), Blend(below.Color.R, above.Color.R, share), Blend(below.Color.G, above.Color.G, share), Blend(below.Color.B, above.Color.B, share));
			}
			return new byte[] { color.B, color.G, color.R, color.A };
		}

		private static byte Blend(byte from, byte to, double share)
		{
			return (byte)Math.Round(from + (to - from) * share);
		}
	}
}
