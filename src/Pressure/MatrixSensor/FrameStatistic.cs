using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using System.Linq;

namespace MeasuringComponents.Pressure.MatrixSensor
{
	/// <summary>
	/// The statistic of one sensor's frame. The results are worked out when they are read, so
	/// CalculateWithThresholds may be set after construction.
	/// </summary>
	public class FrameStatistic
	{
		private readonly float[] m_SensorValues;
		private readonly SensorThresholdParameters m_SensorThresholdParameter;
		private readonly uint m_SensorSurfaceAreaInMM2;
		private readonly float[] m_SensorCellMultiplierMask;

		public FrameStatistic(float[] sensorValues, SensorThresholdParameters sensorThresholdParameter, uint sensorSurfaceAreaInMM2, float[] sensorCellMultiplierMask)
		{
			m_SensorValues = sensorValues;
			m_SensorThresholdParameter = sensorThresholdParameter;
			m_SensorSurfaceAreaInMM2 = sensorSurfaceAreaInMM2;
			m_SensorCellMultiplierMask = sensorCellMultiplierMask;
		}

		/// <summary>
		/// With threshold parameters given, values at or below their LowerThreshold count as 0.
		/// </summary>
		public bool CalculateWithThresholds { get; set; }

		public float MinValue
		{
			get { return ReturnCountedValues().Min(); }
		}

		public float MaxValue
		{
			get { return ReturnCountedValues().Max(); }
		}

		/// <summary>
		/// The average over all cells, loaded or not.
		/// </summary>
		public float AvgValue
		{
			get { return ReturnCountedValues().Average(); }
		}

		public float PressureSum
		{
			get { return ReturnCountedValues().Sum(); }
		}

		/// <summary>
		/// Share of the cells above 0, in whole percent (the division truncates).
		/// </summary>
		public int LoadAreaPerc
		{
			get
			{
				float[] values = ReturnCountedValues();
				return values.Count(value => value > 0) * 100 / values.Length;
			}
		}

		public float LoadAreaMM2
		{
			get { return LoadAreaPerc * m_SensorSurfaceAreaInMM2 / 100.0f; }
		}

		/// <summary>
		/// The values as the statistic counts them: each times its multiplier where a mask of the
		/// values' length is given and is not the default (a mask holding a 0), then the threshold.
		/// </summary>
		private float[] ReturnCountedValues()
		{
			bool applyMultiplierMask = (null != m_SensorCellMultiplierMask) &&
				(m_SensorCellMultiplierMask.Length == m_SensorValues.Length) &&
				(false == m_SensorCellMultiplierMask.IfAny(0));
			bool applyThreshold = CalculateWithThresholds && (null != m_SensorThresholdParameter);
			float[] values = new float[m_SensorValues.Length];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = m_SensorValues[i];
				if (applyMultiplierMask)
				{
					values[i] *= m_SensorCellMultiplierMask[i];
				}
				if (applyThreshold && (values[i] <= m_SensorThresholdParameter.LowerThreshold))
				{
					values[i] = 0;
				}
			}
			return values;
		}
	}
}
