using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Helpers;
using FtdiCommunication.MatrixSensor.Pressure;

namespace MeasuringComponents
{
	public delegate void NewZoneStatisticDataReceivedEventHandler(int visualizerIndex, string zoneId, float max, float min, float avg, int loadAreaPerc, float loadAreaMM2, float pressurePerc);

	/// <summary>
	/// The visualizer of one sensor of sensorColumns x sensorRows cells, shown as an image of
	/// XDim x YDim pixels. Sensor values come row by row; every matrix is indexed [x][y].
	/// </summary>
	public partial class SensorVisualizationBase
	{
		private readonly uint m_SensorColumns;
		private readonly uint m_SensorRows;
		private float[] m_arrSensorCellMultiplierMask;
		private float[][] m_CurrentCompletePixelSensorValueMatrix;
		private Dictionary<string, bool[][]> m_dictZonesMaskList = new Dictionary<string, bool[][]>();
		private Dictionary<string, bool> m_dictDisplayedZones = new Dictionary<string, bool>();
		private Dictionary<string, string> m_dictZonesStatisticText = new Dictionary<string, string>();
		private Dictionary<string, System.Drawing.Point> m_dictZonesTextOrigins = new Dictionary<string, System.Drawing.Point>();
		private bool m_bDisplayZonesMaxParameter = true;
		private bool m_bDisplayZonesAvgParameter = true;
		private bool m_bDisplayZonesAreaPercParameter = true;
		private bool m_bDisplayZonesAreaCM2Parameter = true;
		private bool m_bDisplayZonesTotalParameter = true;
		private uint m_VisualizationSurfaceAreaInMM2 = 0;
		private GradientStopCollection m_ColorGradient;
		private SensorInterpolationVariant m_CurrentSensorInterpolationVariant = SensorInterpolationVariant.RegularBicubic;
		private double m_RotationAngle = 0;
		private System.Windows.Media.Color m_BorderColor = Colors.White;
		private Effect m_BorderImageEffect = null;

		/// <param name="maskMatrix">the sensor's active surface, of any size: scaled to the image
		/// by nearest neighbour; null makes every pixel active</param>
		public SensorVisualizationBase(int visualizerIndex, uint sensorColumns, uint sensorRows, uint xDim, uint yDim, bool[][] maskMatrix = null)
		{
			VisualizerIndex = visualizerIndex;
			m_SensorColumns = sensorColumns;
			m_SensorRows = sensorRows;
			XDim = xDim;
			YDim = yDim;

			// The list follows the order of the sensor values, so each cell's index finds the
			// pixel at its centre.
			SensorCoordinatesList = new List<Point2U>();
			for (uint row = 0; row < sensorRows; row++)
			{
				for (uint column = 0; column < sensorColumns; column++)
				{
					SensorCoordinatesList.Add(new Point2U((uint)((column + 0.5) * xDim / sensorColumns), (uint)((row + 0.5) * yDim / sensorRows)));
				}
			}

			uint maskWidth = (null == maskMatrix) ? xDim : (uint)maskMatrix.Length;
			uint maskHeight = (null == maskMatrix) ? yDim : (uint)maskMatrix[0].Length;
			CurrentMaskMatrix = new bool[xDim][];
			for (int xPixel = 0; xPixel < xDim; xPixel++)
			{
				CurrentMaskMatrix[xPixel] = new bool[yDim];
				for (int yPixel = 0; yPixel < yDim; yPixel++)
				{
					CurrentMaskMatrix[xPixel][yPixel] = (null == maskMatrix) ||
						maskMatrix[(int)((xPixel + 0.5) * maskWidth / xDim)][(int)((yPixel + 0.5) * maskHeight / yDim)];
				}
			}
			ScaleTransform maskScale = new ScaleTransform((double)xDim / maskWidth, (double)yDim / maskHeight);
			maskScale.Freeze();
			MaskMatrixScaleTransform = new MaskMatrixTransform { ScaleTransform = maskScale };

			// All 0: the default mask, which is not applied.
			m_arrSensorCellMultiplierMask = new float[sensorColumns * sensorRows];

			GradientStopCollection colorGradient = new GradientStopCollection
			{
				new GradientStop(Colors.Blue, 0),
				new GradientStop(Colors.Cyan, 0.25),
				new GradientStop(Colors.Lime, 0.5),
				new GradientStop(Colors.Yellow, 0.75),
				new GradientStop(Colors.Red, 1)
			};
			colorGradient.Freeze();
			m_ColorGradient = colorGradient;

			BorderImage.Value = ReturnBorderBitmapSource(BorderColor, BorderImageEffect, ZoneDraw.SelectedOnly);
			IsInitialized = true;
		}

		public virtual event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised with each zone statistic that is worked out.
		/// </summary>
		public event NewZoneStatisticDataReceivedEventHandler OnNewZoneStatisticDataReceivedEvent;

		/// <summary>
		/// CallerMemberName fills in the name of the calling property when no name is given.
		/// </summary>
		protected virtual void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region properties
		public int VisualizerIndex { get; }

		public uint XDim { get; }

		public uint YDim { get; }

		public SizeU VisualizationImageSize
		{
			get { return new SizeU(XDim, YDim); }
		}

		/// <summary>
		/// Bytes of one image: 4 a pixel.
		/// </summary>
		public int ImageByteSize
		{
			get { return (int)(XDim * YDim * 4); }
		}

		public bool IsInitialized { get; private set; }

		/// <summary>
		/// For each sensor index, the pixel at the centre of its cell.
		/// </summary>
		public List<Point2U> SensorCoordinatesList { get; }

		/// <summary>
		/// True where the pixel lies on the sensor's active surface.
		/// </summary>
		public bool[][] CurrentMaskMatrix { get; }

		public MaskMatrixTransform MaskMatrixScaleTransform { get; }

		/// <summary>
		/// The outline of the active surface and the displayed zones; a new image is set whenever
		/// the zones' display changes.
		/// </summary>
		public ObservableValue<BitmapSource> BorderImage { get; } = new ObservableValue<BitmapSource>();

		/// <summary>
		/// Sum of all pixel values of the last image.
		/// </summary>
		public double CurrentAllPixelsPressureSum { get; private set; }

		/// <summary>
		/// The pixel of the last image's largest value, (0, 0) when no pixel is above 0.
		/// </summary>
		public Point2U MaxInterpolatedValuePixelPosition { get; private set; }

		public bool IsNewZoneStatisticDataEventSubscribed
		{
			get { return null != OnNewZoneStatisticDataReceivedEvent; }
		}

		public uint VisualizationSurfaceAreaInMM2
		{
			get { return m_VisualizationSurfaceAreaInMM2; }
			set
			{
				m_VisualizationSurfaceAreaInMM2 = value;
				NotifyPropertyChanged();
			}
		}

		public GradientStopCollection ColorGradient
		{
			get { return m_ColorGradient; }
			set
			{
				m_ColorGradient = value;
				NotifyPropertyChanged();
			}
		}

		public SensorInterpolationVariant CurrentSensorInterpolationVariant
		{
			get { return m_CurrentSensorInterpolationVariant; }
			set
			{
				m_CurrentSensorInterpolationVariant = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Rotation of the image in degrees, a multiple of 90.
		/// </summary>
		public double RotationAngle
		{
			get { return m_RotationAngle; }
			set
			{
				m_RotationAngle = value;
				NotifyPropertyChanged();
			}
		}

		public System.Windows.Media.Color BorderColor
		{
			get { return m_BorderColor; }
			set
			{
				m_BorderColor = value;
				NotifyPropertyChanged();
			}
		}

		public Effect BorderImageEffect
		{
			get { return m_BorderImageEffect; }
			set
			{
				m_BorderImageEffect = value;
				NotifyPropertyChanged();
			}
		}
		#endregion

		#region image
		/// <summary>
		/// The heat map of the sensor values as image bytes (Pbgra32, XDim x YDim), with the zone
		/// labels that eZoneDrawing asks for.
		/// </summary>
		public byte[] ReturnImageArrayFromSensorValues(float[] sensorValues, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.None)
		{
			float[] arrSensorValues = sensorValues;
			if (false == IsSensorCellMultiplierMaskDefault)
			{
				arrSensorValues = new float[sensorValues.Length];
				for (int i = 0; i < sensorValues.Length; i++)
				{
					arrSensorValues[i] = sensorValues[i] * SensorCellMultiplierMask[i];
				}
			}

			float[][] pixelSensorValueMatrix = new float[XDim][];
			double pressureSum = 0;
			float maxValue = 0;
			Point2U maxValuePixel = new Point2U(0, 0);
			for (uint xPixel = 0; xPixel < XDim; xPixel++)
			{
				pixelSensorValueMatrix[xPixel] = new float[YDim];
				for (uint yPixel = 0; yPixel < YDim; yPixel++)
				{
					if (CurrentMaskMatrix[xPixel][yPixel])
					{
						float pixelValue = Math.Max(0, ReturnSensorValueFromPixel(new Point2U(xPixel, yPixel), arrSensorValues, minScale, maxScale));
						pixelSensorValueMatrix[xPixel][yPixel] = pixelValue;
						pressureSum += pixelValue;
						if (pixelValue > maxValue)
						{
							maxValue = pixelValue;
							maxValuePixel = new Point2U(xPixel, yPixel);
						}
					}
				}
			}
			m_CurrentCompletePixelSensorValueMatrix = pixelSensorValueMatrix;
			CurrentAllPixelsPressureSum = pressureSum;
			MaxInterpolatedValuePixelPosition = maxValuePixel;

			return RenderZoneImageInternal(RefreshCompletePixelSensorValueMatrixForColorScaleChanged(minScale, maxScale, eZoneDrawing), Properties.Settings.Default.ZonesFontColor, null, eZoneDrawing);
		}

		/// <summary>
		/// An XDim x YDim image, transparent but for the edges of the active surface and of the
		/// zones that eZoneDrawing names, in borderColor; drawn through the effect when one is given.
		/// </summary>
		public BitmapSource ReturnBorderBitmapSource(System.Windows.Media.Color borderColor, Effect effect, ZoneDraw eZoneDrawing)
		{
			byte[] borderBytes = new byte[ImageByteSize];
			// Pbgra32 holds the colour premultiplied by its alpha.
			byte[] colorBytes = new byte[]
			{
				(byte)(borderColor.B * borderColor.A / 255),
				(byte)(borderColor.G * borderColor.A / 255),
				(byte)(borderColor.R * borderColor.A / 255),
				borderColor.A
			};
			DrawMaskEdges(borderBytes, colorBytes, CurrentMaskMatrix);
			if (ZoneDraw.None != eZoneDrawing)
			{
				foreach (KeyValuePair<string, bool[][]> zone in m_dictZonesMaskList)
				{
					if ((ZoneDraw.All == eZoneDrawing) || m_dictDisplayedZones[zone.Key])
					{
						DrawMaskEdges(borderBytes, colorBytes, zone.Value);
					}
				}
			}

			BitmapSource borderImage = ImageUtil.BytesToImage(borderBytes, (int)XDim, (int)YDim);
			if (null != effect)
			{
				DrawingVisual drawingVisual = new DrawingVisual();
				drawingVisual.Effect = effect;
				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					drawingContext.DrawImage(borderImage, new Rect(0, 0, XDim, YDim));
				}
				RenderTargetBitmap bmp = new RenderTargetBitmap((int)XDim, (int)YDim, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
				bmp.Render(drawingVisual);
				bmp.Freeze();
				borderImage = bmp;
			}
			return borderImage;
		}

		/// <summary>
		/// Colours each pixel of the mask that has a 4-neighbour outside the mask or the image.
		/// </summary>
		private void DrawMaskEdges(byte[] imageBytes, byte[] colorBytes, bool[][] mask)
		{
			for (int xPixel = 0; xPixel < XDim; xPixel++)
			{
				for (int yPixel = 0; yPixel < YDim; yPixel++)
				{
					if (false == mask[xPixel][yPixel])
					{
						continue;
					}
					bool isEdge = (0 == xPixel) || (XDim - 1 == xPixel) || (0 == yPixel) || (YDim - 1 == yPixel) ||
						(false == mask[xPixel - 1][yPixel]) || (false == mask[xPixel + 1][yPixel]) ||
						(false == mask[xPixel][yPixel - 1]) || (false == mask[xPixel][yPixel + 1]);
					if (isEdge)
					{
						colorBytes.CopyTo(imageBytes, ArrayIndex.From2D(xPixel, yPixel, XDim) * 4);
					}
				}
			}
		}
		#endregion

		#region interpolation
		protected float ComputeSensorValueForPixel_RegularBicubicInterpolation(Point2U pixel, float[] arrSensorValues)
		{
			return InterpolateFrom4x4Cells(pixel, arrSensorValues, CatmullRom);
		}

		protected float ComputeSensorValueForPixel_MonotonBicubicInterpolation(Point2U pixel, float[] arrSensorValues)
		{
			return InterpolateFrom4x4Cells(pixel, arrSensorValues, MonotoneCubicHermite);
		}

		protected float ComputeSensorValueForPixel_KoehlerLineInterpolation(Point2U pixel, float[] arrSensorValues)
		{
			double u, v;
			int column, row;
			MapPixelToCells(pixel, out u, out v, out column, out row);
			double xShare = u - column;
			double yShare = v - row;
			double upper = CellValue(arrSensorValues, column, row) * (1 - xShare) + CellValue(arrSensorValues, column + 1, row) * xShare;
			double lower = CellValue(arrSensorValues, column, row + 1) * (1 - xShare) + CellValue(arrSensorValues, column + 1, row + 1) * xShare;
			return (float)(upper * (1 - yShare) + lower * yShare);
		}

		/// <summary>
		/// Interpolates the 4 x 4 cells around the pixel, first along each row, then down the
		/// four row results.
		/// </summary>
		private float InterpolateFrom4x4Cells(Point2U pixel, float[] arrSensorValues, Func<double, double, double, double, double, double> interpolate)
		{
			double u, v;
			int column, row;
			MapPixelToCells(pixel, out u, out v, out column, out row);
			double[] rowValues = new double[4];
			for (int i = 0; i < 4; i++)
			{
				int cellRow = row - 1 + i;
				rowValues[i] = interpolate(
					CellValue(arrSensorValues, column - 1, cellRow),
					CellValue(arrSensorValues, column, cellRow),
					CellValue(arrSensorValues, column + 1, cellRow),
					CellValue(arrSensorValues, column + 2, cellRow),
					u - column);
			}
			return (float)interpolate(rowValues[0], rowValues[1], rowValues[2], rowValues[3], v - row);
		}

		/// <summary>
		/// The pixel's position (u, v) on the cell grid, whose cell centres lie at whole numbers,
		/// and the cell at or left of and above it.
		/// </summary>
		private void MapPixelToCells(Point2U pixel, out double u, out double v, out int column, out int row)
		{
			u = (pixel.X + 0.5) * m_SensorColumns / XDim - 0.5;
			v = (pixel.Y + 0.5) * m_SensorRows / YDim - 0.5;
			column = (int)Math.Floor(u);
			row = (int)Math.Floor(v);
		}

		/// <summary>
		/// The value of a cell; a cell past the edge takes the value of the edge cell.
		/// </summary>
		private float CellValue(float[] arrSensorValues, int column, int row)
		{
			column = Math.Min(Math.Max(column, 0), (int)m_SensorColumns - 1);
			row = Math.Min(Math.Max(row, 0), (int)m_SensorRows - 1);
			return arrSensorValues[ArrayIndex.From2D(column, row, m_SensorColumns)];
		}

		/// <summary>
		/// Cubic convolution between p1 (t = 0) and p2 (t = 1).
		/// </summary>
		private static double CatmullRom(double p0, double p1, double p2, double p3, double t)
		{
			return 0.5 * ((2 * p1) + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t + (3 * p1 - p0 - 3 * p2 + p3) * t * t * t);
		}

		/// <summary>
		/// Cubic Hermite between p1 (t = 0) and p2 (t = 1) with Fritsch-Carlson slopes, so the
		/// result stays between p1 and p2.
		/// </summary>
		private static double MonotoneCubicHermite(double p0, double p1, double p2, double p3, double t)
		{
			double secantBefore = p1 - p0;
			double secant = p2 - p1;
			double secantAfter = p3 - p2;
			// A slope is 0 where its neighbouring secants differ in sign or one of them is 0.
			double slope1 = (secantBefore * secant > 0) ? (secantBefore + secant) / 2 : 0;
			double slope2 = (secant * secantAfter > 0) ? (secant + secantAfter) / 2 : 0;
			if (0 != secant)
			{
				double alpha = slope1 / secant;
				double beta = slope2 / secant;
				double radiusSquare = alpha * alpha + beta * beta;
				if (radiusSquare > 9)
				{
					double tau = 3 / Math.Sqrt(radiusSquare);
					slope1 *= tau;
					slope2 *= tau;
				}
			}
			double t2 = t * t;
			double t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * p1 + (t3 - 2 * t2 + t) * slope1 + (3 * t2 - 2 * t3) * p2 + (t3 - t2) * slope2;
		}
		#endregion

		/// <summary>
		/// The centre of the cells weighted by their values, in pixels: only cells above 0 count,
		/// and above LowerThreshold when calculateWithThresholds and parameters are given. Null
		/// when no cell counts.
		/// </summary>
		public System.Windows.Point? FastCalculateCurrentMasspoint(float[] sensorValues, SensorThresholdParameters sensorThresholdParameter, bool calculateWithThresholds)
		{
			bool useThreshold = calculateWithThresholds && (null != sensorThresholdParameter);
			double valueSum = 0;
			double xSum = 0;
			double ySum = 0;
			for (int i = 0; i < sensorValues.Length; i++)
			{
				float value = sensorValues[i];
				if ((value > 0) && ((false == useThreshold) || (value > sensorThresholdParameter.LowerThreshold)))
				{
					valueSum += value;
					xSum += value * SensorCoordinatesList[i].X;
					ySum += value * SensorCoordinatesList[i].Y;
				}
			}
			if (valueSum <= 0)
			{
				return null;
			}
			return new System.Windows.Point(xSum / valueSum, ySum / valueSum);
		}
	}
}
