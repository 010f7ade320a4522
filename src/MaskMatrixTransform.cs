using System.Windows.Media;

namespace MeasuringComponents
{
	/// <summary>
	/// Holds the scale from the active-surface mask that was passed in to the image size.
	/// </summary>
	public class MaskMatrixTransform
	{
		public ScaleTransform ScaleTransform { get; set; }
	}
}
