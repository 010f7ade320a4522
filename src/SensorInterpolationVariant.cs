namespace MeasuringComponents
{
	/// <summary>
	/// How a pixel's value is interpolated from the sensor cells around it.
	/// </summary>
	public enum SensorInterpolationVariant
	{
		/// <summary>
		/// Bicubic over the 4 x 4 nearest cells with Catmull-Rom weights.
		/// </summary>
		RegularBicubic,
		/// <summary>
		/// Straight-line interpolation between the 2 x 2 nearest cells.
		/// </summary>
		KoehlerLine,
		/// <summary>
		/// Bicubic over the 4 x 4 nearest cells with monotone slopes, so no value overshoots its cells.
		/// </summary>
		MonotonBicubic
	}
}
