namespace FtdiCommunication.MatrixSensor.Pressure
{
	public class SensorThresholdParameters
	{
		/// <summary>
		/// Readings at or below this value count as no load where a caller calculates with thresholds.
		/// </summary>
		public float LowerThreshold { get; set; }
	}
}
