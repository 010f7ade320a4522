namespace Helpers
{
	/// <summary>
	/// Maps values of the source range [min, max] linearly onto a target range.
	/// </summary>
	public class Scaler
	{
		private readonly float m_Min;
		private readonly float m_Max;

		public Scaler(float min, float max)
		{
			m_Min = min;
			m_Max = max;
		}

		/// <summary>
		/// The value mapped onto [targetMin, targetMax], clamped to it. With an empty source range
		/// (max &lt;= min), values up to min give targetMin and all others targetMax.
		/// </summary>
		public float ScaleValue(float value, float targetMin, float targetMax)
		{
			if (m_Max <= m_Min)
			{
				return (value <= m_Min) ? targetMin : targetMax;
			}
			float scaledValue = targetMin + (value - m_Min) * (targetMax - targetMin) / (m_Max - m_Min);
			if (scaledValue < targetMin)
			{
				return targetMin;
			}
			if (scaledValue > targetMax)
			{
				return targetMax;
			}
			return scaledValue;
		}
	}
}
