using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using Point2F = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F;

namespace MeasuringComponents.Example
{
	/// <summary>
	/// Two sensors of 16 x 16 cells shown at 160 x 160 pixels: one frame with a loaded spot on
	/// each, a zone with its statistic, the heat map and the centre-of-pressure diagram written
	/// as PNG files, and the frame statistic. WPF runs on Windows only.
	/// </summary>
	internal static class Program
	{
		private const uint SensorCells = 16;
		private const uint ImagePixels = 160;

		[STAThread]
		private static void Main()
		{
			MatrixVisualizationViewSingleton view = MatrixVisualizationViewSingleton.Instance;
			view.LeftToRightOffset = 40;
			for (int visIndex = 0; visIndex < 2; visIndex++)
			{
				SensorVisualizationBase visualizer = new SensorVisualizationBase(visIndex, SensorCells, SensorCells, ImagePixels, ImagePixels);
				// 160 mm x 160 mm
				visualizer.VisualizationSurfaceAreaInMM2 = 25600;
				visualizer.OnNewZoneStatisticDataReceivedEvent += PrintZoneStatistic;
				view.AddVisualizer(visualizer);
			}

			float[][] sensorValues = { ReturnLoadedSpot(4, 5), ReturnLoadedSpot(10, 8) };
			MatrixSensorsAnalyseFrame frame = new MatrixSensorsAnalyseFrame(sensorValues, 0, 100);

			// A zone over the left half of the first sensor, labelled in its middle.
			SensorVisualizationBase left = view.GetVisualizer(0);
			bool[][] zoneMask = new bool[ImagePixels][];
			for (int xPixel = 0; xPixel < ImagePixels; xPixel++)
			{
				zoneMask[xPixel] = new bool[ImagePixels];
				for (int yPixel = 0; yPixel < ImagePixels; yPixel++)
				{
					zoneMask[xPixel][yPixel] = xPixel < ImagePixels / 2;
				}
			}
			left.AddZone("left half", zoneMask);
			left.SetZoneTextOrigin("left half", new System.Drawing.Point(40, 80));
			left.SetZoneDisplayState("left half", true);

			SavePng(frame.GetSensorBitmapImage(0, 0, ref view, frame.MinNMScale, frame.MaxNMScale, ZoneDraw.SelectedOnly), "heatmap.png");

			// The mass points in the diagram's pixels: the right image starts after the left one
			// and the gap between them.
			SensorVisualizationBase right = view.GetVisualizer(1);
			System.Windows.Point leftMasspoint = left.FastCalculateCurrentMasspoint(sensorValues[0], null, false).Value;
			System.Windows.Point rightMasspoint = right.FastCalculateCurrentMasspoint(sensorValues[1], null, false).Value;
			List<Point2F> masspoints = new List<Point2F>
			{
				new Point2F((float)leftMasspoint.X, (float)leftMasspoint.Y),
				new Point2F((float)(rightMasspoint.X + left.XDim + view.LeftToRightOffset), (float)rightMasspoint.Y)
			};
			SavePng(frame.GetBitmapImageWithCopDiagram(0, 0, 1, 1, ref view, masspoints, Colors.White, 2, 8, Colors.Black, frame.MinNMScale, frame.MaxNMScale, false, ZoneDraw.None, true), "cop.png");

			SensorThresholdParameters thresholds = new SensorThresholdParameters { LowerThreshold = 10 };
			FrameStatistic statistic = frame.GetSensorFrameStatistic(0, 0, thresholds, true, left.VisualizationSurfaceAreaInMM2);
			Console.WriteLine($"Sensor 0: min {statistic.MinValue}, max {statistic.MaxValue}, avg {statistic.AvgValue:0.00}, sum {statistic.PressureSum}, load area {statistic.LoadAreaPerc} % ({statistic.LoadAreaMM2} mm2)");
		}

		/// <summary>
		/// The readings of one sensor, row by row: 3 x 3 loaded cells around (column, row).
		/// </summary>
		private static float[] ReturnLoadedSpot(int column, int row)
		{
			float[] values = new float[SensorCells * SensorCells];
			for (int dx = -1; dx <= 1; dx++)
			{
				for (int dy = -1; dy <= 1; dy++)
				{
					values[Helpers.ArrayIndex.From2D(column + dx, row + dy, SensorCells)] = ((0 == dx) && (0 == dy)) ? 80 : 40;
				}
			}
			return values;
		}

		private static void PrintZoneStatistic(int visualizerIndex, string zoneId, float max, float min, float avg, int loadAreaPerc, float loadAreaMM2, float pressurePerc)
		{
			Console.WriteLine($"Visualizer {visualizerIndex}, zone '{zoneId}': max {max:0.0}, min {min:0.0}, avg {avg:0.00}, load area {loadAreaPerc} % ({loadAreaMM2:0} mm2), {pressurePerc:0.0} % of the pressure");
		}

		private static void SavePng(BitmapSource image, string fileName)
		{
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(image));
			using (FileStream stream = File.Create(fileName))
			{
				encoder.Save(stream);
			}
			Console.WriteLine("Wrote " + Path.GetFullPath(fileName));
		}
	}
}
