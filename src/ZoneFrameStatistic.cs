using System;

namespace MeasuringComponents
{
	/// <summary>
	/// The statistic of one zone in one frame.
	/// </summary>
	public class ZoneFrameStatistic
	{
		public ZoneFrameStatistic(string zoneId, float min, float max, float avg, int loadAreaPerc, float loadAreaMM2, float pressurePerc)
		{
			ZoneId = zoneId;
			Min = min;
			Max = max;
			Avg = avg;
			LoadAreaPerc = loadAreaPerc;
			LoadAreaMM2 = loadAreaMM2;
			PressurePerc = pressurePerc;
		}

		public string ZoneId { get; }

		public float Min { get; }

		public float Max { get; }

		public float Avg { get; }

		/// <summary>
		/// Share of the zone's pixels above the neutral value, in whole percent.
		/// </summary>
		public int LoadAreaPerc { get; }

		public float LoadAreaMM2 { get; }

		/// <summary>
		/// The zone's share of the whole frame's pressure sum, in percent.
		/// </summary>
		public float PressurePerc { get; }

		public TimeSpan TimeKey { get; set; }
	}
}
