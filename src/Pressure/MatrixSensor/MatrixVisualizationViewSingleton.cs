using System.Collections.Generic;

namespace MeasuringComponents.Pressure.MatrixSensor
{
	/// <summary>
	/// The one view that holds the visualizers of all sensors, each under its visualizer index.
	/// </summary>
	public class MatrixVisualizationViewSingleton
	{
		private static readonly MatrixVisualizationViewSingleton m_Instance = new MatrixVisualizationViewSingleton();
		private readonly Dictionary<int, SensorVisualizationBase> m_dictVisualizers = new Dictionary<int, SensorVisualizationBase>();

		private MatrixVisualizationViewSingleton()
		{
		}

		public static MatrixVisualizationViewSingleton Instance
		{
			get { return m_Instance; }
		}

		/// <summary>
		/// Pixels between the left and the right image of the centre-of-pressure diagram.
		/// </summary>
		public int LeftToRightOffset { get; set; }

		/// <summary>
		/// Adds the visualizer under its VisualizerIndex; one already held under that index is replaced.
		/// </summary>
		public void AddVisualizer(SensorVisualizationBase visualizer)
		{
			m_dictVisualizers[visualizer.VisualizerIndex] = visualizer;
		}

		/// <summary>
		/// The visualizer held under the index, or null when there is none.
		/// </summary>
		public SensorVisualizationBase GetVisualizer(int visIndex)
		{
			SensorVisualizationBase visualizer;
			if (m_dictVisualizers.TryGetValue(visIndex, out visualizer))
			{
				return visualizer;
			}
			return null;
		}
	}
}
