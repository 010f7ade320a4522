/*
 * Turns sensor readings into display images and per-zone statistics for a pressure visualizer. A
 * per-pixel value matrix is colored through a gradient ramp into a four-byte-per-pixel buffer.
 * Zones are boolean pixel masks kept in four dictionaries keyed by zone id: mask, display flag,
 * statistic text and text origin. AddZone, RemoveZone and ClearAllZones keep these four in step,
 * and the rendering code relies on that. CalculateZoneStatisticData builds each zone's value text,
 * and RenderZoneImageInternal later draws that stored text beside captions chosen by the same
 * display flags. Masspoint helpers draw a current marker or a history trace on a BitmapSource, and
 * every render returns a new RenderTargetBitmap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Thorsis.AppConstructionKit;
using Point2F = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F;
using Point2U = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2U;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using VisuPress;
using VisuPress.Logging;
using Helpers;
using System.ComponentModel;
using FtdiCommunication.MatrixSensor.Pressure;

namespace MeasuringComponents
{
	public partial class SensorVisualizationBase : INotifyPropertyChanged
	{
		/// <summary>
		/// Recolors the stored value matrix for a new scale range and refreshes the zone statistic
		/// texts as a side effect. When no matrix has been stored, it returns a buffer of
		/// ImageByteSize zero bytes.
		/// </summary>
		public byte[] RefreshCompletePixelSensorValueMatrixForColorScaleChanged(float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
		{
			byte[] imageBytes = new byte[ImageByteSize];

			if (null != m_CurrentCompletePixelSensorValueMatrix)
			{
				// A single Scaler built from the requested bounds is reused for every pixel, so
				// all pixels share one mapping.
				Scaler colorMapping = new Scaler(minScale, maxScale);
				for (int xPixel = 0; xPixel < XDim; xPixel++)
				{
					for (int yPixel = 0; yPixel < YDim; yPixel++)
					{
						float sensorFloatValue = m_CurrentCompletePixelSensorValueMatrix[xPixel][yPixel];
						// The index is requested with bounds 0 and ColorUtil.MaxColor - 1, then
						// truncated to int before the ramp lookup.
						int colorRampIndex = (int)colorMapping.ScaleValue(sensorFloatValue, 0, ColorUtil.MaxColor - 1);
						// Each pixel takes four consecutive bytes, so the flat index from
						// ArrayIndex.From2D is multiplied by 4. The ramp's four color bytes are
						// copied in their given order.
						var byteIndex = ArrayIndex.From2D(xPixel, yPixel, XDim) * 4;
						var colorBytes = Helpers.ColorUtil.GetColorByteArrayInCustomRamp(colorRampIndex, ColorGradient);
						imageBytes[byteIndex] = colorBytes[0];
						imageBytes[byteIndex + 1] = colorBytes[1];
						imageBytes[byteIndex + 2] = colorBytes[2];
						imageBytes[byteIndex + 3] = colorBytes[3];
					}
				}

				// Update zone statistic text (for current max/ min scale setting)
				if (null != m_dictDisplayedZones && m_dictDisplayedZones.Count > 0)
				{
					// In SelectedOnly mode the loop runs only when IfAny(true) over the display
					// flags passes. In All mode it always runs. With ZoneDraw.None neither branch
					// matches, so no statistics are refreshed.
					if (((m_dictDisplayedZones.Values.ToArray().IfAny(true)) && (eZoneDrawing == ZoneDraw.SelectedOnly)) ||
						(eZoneDrawing == ZoneDraw.All))
					{
						// Loop through all zones
						for (int iZone = 0; iZone < m_dictDisplayedZones.Count; iZone++)
						{
							// Take dictionary element from list at position i (because it is the easiest way to handle multi-threaded code)
							KeyValuePair<string, bool> zone = m_dictDisplayedZones.ElementAt(iZone);
							// In All mode every zone is recalculated. Otherwise only zones whose
							// display flag is true are recalculated.
							if ((false != zone.Value) || (eZoneDrawing != ZoneDraw.SelectedOnly))
							{
								// Calculate current zone statistic
								CalculateZoneStatisticData(zone.Key, minScale, maxScale, CurrentAllPixelsPressureSum, m_CurrentCompletePixelSensorValueMatrix, Properties.Settings.Default.NeutralValueForPressureAreaCalculation);
							}
						}
					}
				}
			}
			return imageBytes;
		}

		/// <summary>
		/// Dispatches on CurrentSensorInterpolationVariant to one of three interpolation routines.
		/// If the variant matches none of them, it returns 0.
		/// </summary>
		public float ReturnSensorValueFromPixel(Point2U pixel, float[] arrSensorValues, float minScale, float maxScale)
		{
			float sensorValue = 0;
			try
			{
				// Trying to get sensor value
				if (SensorInterpolationVariant.RegularBicubic == CurrentSensorInterpolationVariant)
				{
					sensorValue = ComputeSensorValueForPixel_RegularBicubicInterpolation(pixel, arrSensorValues);
				}
				else if (SensorInterpolationVariant.KoehlerLine == CurrentSensorInterpolationVariant)
				{
					sensorValue = ComputeSensorValueForPixel_KoehlerLineInterpolation(pixel, arrSensorValues);
				}
				else if (SensorInterpolationVariant.MonotonBicubic == CurrentSensorInterpolationVariant)
				{
					sensorValue = ComputeSensorValueForPixel_MonotonBicubicInterpolation(pixel, arrSensorValues);
				}
			}
			catch (Exception ex)
			{
				// The failure is logged here and the exception is then thrown again, so callers
				// still see it.
				Logger.LogException("Error: ReturnSensorValueFromPixel(...) failed!", ex);
				throw ex;
			}
			return sensorValue;
		}

		/// <summary>
		/// Method returns actual masspoint image
		/// </summary>
		/// <param name="drawOnBitmap">base image</param>
		/// <param name="sensorValues">sensor values array</param>
		/// <param name="sensorThresholdParameter">threshold values for the different pressure levels</param>
		/// <param name="calculateWithThresholds">flag to use threshold values</param>
		/// <param name="markerRadius">marker display radius</param>
		/// <param name="markerStrokeThickness">marker border thickness</param>
		/// <param name="markerColor">color of the marker</param>
		/// <returns></returns>
		public BitmapSource GetBitmapImageWithMasspointMarker(BitmapSource drawOnBitmap, float[] sensorValues, SensorThresholdParameters sensorThresholdParameter, bool calculateWithThresholds, float markerRadius, float markerStrokeThickness, System.Windows.Media.Color markerColor)
		{
			// If sensorValues is null or empty, the input bitmap is returned unchanged and no
			// rendering happens.
			BitmapSource returnValue = drawOnBitmap;
			if (null != sensorValues)
			{
				if (sensorValues.Length > 0)
				{
					// The masspoint is computed from the raw values, optionally filtered by the
					// threshold parameters.
					var markerPoint = FastCalculateCurrentMasspoint(sensorValues, sensorThresholdParameter, calculateWithThresholds);
					// With no masspoint, a transparent marker is drawn at (0,0). The method still
					// returns a freshly rendered copy of the bitmap rather than the original.
					if (false == markerPoint.HasValue)
					{
						markerPoint = new System.Windows.Point();
						markerColor = System.Windows.Media.Colors.Transparent;
					}

					DrawingVisual drawingVisual = new DrawingVisual();
					using (DrawingContext drawingContext = drawingVisual.RenderOpen())
					{

						// The base image is drawn first, so the marker ellipse painted afterwards
						// lies on top of it.
						drawingContext.DrawImage(drawOnBitmap, new System.Windows.Rect(0, 0, drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight));
						drawingContext.DrawEllipse(new SolidColorBrush(markerColor), new System.Windows.Media.Pen(new SolidColorBrush(markerColor), markerStrokeThickness), markerPoint.Value, markerRadius, markerRadius);
					}
					// The output keeps the source's pixel size, DPI and pixel format.
					RenderTargetBitmap bmp = new RenderTargetBitmap(drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight, drawOnBitmap.DpiX, drawOnBitmap.DpiY, drawOnBitmap.Format);
					bmp.Render(drawingVisual);
					return bmp;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// An entry whose X and Y are both negative acts as a separator between trace segments. A
		/// point with only one negative coordinate is drawn as a normal point.
		/// </summary>
		public BitmapSource GetBitmapImageWithMasspointHistory(BitmapSource drawOnBitmap, System.Windows.Size massPointSourceSize, List<Point2F> lstMasspointHistory, System.Windows.Media.Color lineColor, float lineThickness, float maxPointRadius, System.Windows.Media.Color markerColor, bool bVisualizeHistoricProgress = false)
		{
			if (null == lstMasspointHistory)
			{
				return drawOnBitmap;
			}
			if (lstMasspointHistory.Count <= 0)
			{
				return drawOnBitmap;
			}
			// FindIndex returns -1 when no separator exists, so the whole list is drawn as one
			// trace.
			if (-1 == lstMasspointHistory.FindIndex(item => (item.X < 0) && (item.Y < 0)))
			{
				// No entries in list with negative values
				var positiveEntryList = new List<Point2F>(lstMasspointHistory);
				positiveEntryList.RemoveAll(item => (item.X < 0) && (item.Y < 0));
				if (0 == positiveEntryList.Count)
				{
					return drawOnBitmap;
				}
				return RenderMasspoints(drawOnBitmap, massPointSourceSize, positiveEntryList, lineColor, lineThickness, maxPointRadius, markerColor, bVisualizeHistoricProgress);
			}
			else
			{
				// At least one entry in list with negative values
				return RenderMasspointsSegmented(drawOnBitmap, massPointSourceSize, lstMasspointHistory, lineColor, lineThickness, maxPointRadius, markerColor, bVisualizeHistoricProgress);
			}
		}

		/// <summary>
		/// Splits the history at separator entries and draws each run as its own trace. Each run is
		/// drawn onto the bitmap returned by the previous run. Example: [a, b, sep, c, d, e] draws
		/// a–b, then c–d–e onto that result, with no line joining b and c.
		/// </summary>
		protected BitmapSource RenderMasspointsSegmented(BitmapSource drawOnBitmap, System.Windows.Size massPointSourceSize, List<Point2F> lstMasspointHistory, System.Windows.Media.Color lineColor, float lineThickness, float maxPointRadius, System.Windows.Media.Color markerColor, bool bVisualizeHistoricProgress = false)
		{
			if (null == lstMasspointHistory)
			{
				return drawOnBitmap;
			}
			if (lstMasspointHistory.Count <= 0)
			{
				return drawOnBitmap;
			}

			// Render "segmented" masspoint list
			var workMasspointList = new List<Point2F>();
			foreach (var masspointEntry in lstMasspointHistory)
			{
				if ((masspointEntry.X < 0) && (masspointEntry.Y < 0))
				{
					// Consecutive or leading separators leave the buffer empty, so no empty
					// segment is rendered.
					if (workMasspointList.Count > 0) 
					{
						drawOnBitmap = RenderMasspoints(drawOnBitmap, massPointSourceSize, workMasspointList, lineColor, lineThickness, maxPointRadius, markerColor, bVisualizeHistoricProgress);
						// RenderMasspoints has finished with the list once it returns, so the same
						// buffer is cleared and reused for the next run.
						workMasspointList.Clear();
					}
				}
				else
				{
					workMasspointList.Add(masspointEntry);
				}
			}
			// Flushes the run after the last separator. Without this, a trailing segment would be
			// dropped.
			if (workMasspointList.Count > 0)
			{
				drawOnBitmap = RenderMasspoints(drawOnBitmap, massPointSourceSize, workMasspointList, lineColor, lineThickness, maxPointRadius, markerColor, bVisualizeHistoricProgress);
			}
			return drawOnBitmap;
		}

		/// <summary>
		/// Draws one connected trace with a marker at every point. It needs at least two points, so
		/// a one-point run is returned undrawn. A null bitmap yields null.
		/// </summary>
		protected BitmapSource RenderMasspoints(BitmapSource drawOnBitmap, System.Windows.Size massPointSourceSize, List<Point2F> lstMasspointHistory, System.Windows.Media.Color lineColor, float lineThickness, float maxPointRadius, System.Windows.Media.Color markerColor, bool bVisualizeHistoricProgress = false)
		{
			if (null == lstMasspointHistory)
			{
				return drawOnBitmap;
			}
			if (lstMasspointHistory.Count <= 1)
			{
				return drawOnBitmap;
			}
			if (null == drawOnBitmap)
			{
				return null;
			}

			DrawingVisual drawingVisual = new DrawingVisual();
			// Points are converted from massPointSourceSize into this pixel size before drawing.
			System.Windows.Size targetSize = new System.Windows.Size(drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight);
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				drawingContext.DrawImage(drawOnBitmap, new System.Windows.Rect(0, 0, drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight));

				// Render commonly known white masspoint trace line
				StreamGeometry streamGeometry = new StreamGeometry();
				var traceFigureStart = ConvertPixelCoordinate(new System.Windows.Point(lstMasspointHistory[0].X, lstMasspointHistory[0].Y), targetSize, massPointSourceSize);
				var tracePoints = new PointCollection();
				using (var geometryContext = streamGeometry.Open())
				{
					// The figure is open, and DrawGeometry later gets a null brush, so only the
					// stroked polyline shows even though the figure is marked as filled.
					geometryContext.BeginFigure(traceFigureStart, true, false);
					for (int i = 1; i < lstMasspointHistory.Count; i++)
					{
						tracePoints.Add(ConvertPixelCoordinate(new System.Windows.Point(lstMasspointHistory[i].X, lstMasspointHistory[i].Y), targetSize, massPointSourceSize));
					}
					geometryContext.PolyLineTo(tracePoints, true, true);
				}
				streamGeometry.Freeze();
				drawingContext.DrawGeometry(null, new System.Windows.Media.Pen(new SolidColorBrush(lineColor), lineThickness), streamGeometry);

				// Render masspoint marker
				tracePoints.Insert(0, traceFigureStart);
				// Markers are drawn from newest to oldest, so older markers are painted over newer
				// ones.
				for (int i = tracePoints.Count - 1; i >= 0; i--)
				{
					float radiusFactor = 0.5f;
					if (bVisualizeHistoricProgress)
					{
						// With progress visualization, the radius grows with age order. Example: 5
						// points and maxPointRadius 10 give radii 0, 2, 4, 6 and 8, so the first
						// point is invisible and none reaches the full radius. Without it, every
						// marker has radius 5.
						radiusFactor = (1.0f * i) / (lstMasspointHistory.Count);
					}
					// Marker centres are the trace points, already scaled from massPointSourceSize
					// to the bitmap's pixel size through ConvertPixelCoordinate.
					drawingContext.DrawEllipse(new SolidColorBrush(markerColor), new System.Windows.Media.Pen(new SolidColorBrush(markerColor), 1), tracePoints[i], maxPointRadius * radiusFactor, maxPointRadius * radiusFactor);
				}
			}
			RenderTargetBitmap bmp = new RenderTargetBitmap(drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight, drawOnBitmap.DpiX, drawOnBitmap.DpiY, drawOnBitmap.Format);
			bmp.Render(drawingVisual);
			return bmp;
		}

		/// <summary>
		/// Scales a point proportionally between sizes. Example: (10, 5) from a 100×50 source onto
		/// a 400×200 target becomes (40, 20). A zero source dimension gives an infinite or NaN
		/// coordinate, because the math is in doubles.
		/// </summary>
		private System.Windows.Point ConvertPixelCoordinate(System.Windows.Point ptIn, System.Windows.Size targetSize, System.Windows.Size sourceSize)
		{
			double xPixel = ptIn.X * targetSize.Width / sourceSize.Width;
			double yPixel = ptIn.Y * targetSize.Height / sourceSize.Height;
			return new System.Windows.Point(xPixel, yPixel);
		}
		#region public methods
		/// <summary>
		/// Setting the mask raises PropertyChanged, so bound views are notified.
		/// </summary>
		public float[] SensorCellMultiplierMask
		{
			get { return m_arrSensorCellMultiplierMask; }
			set
			{
				m_arrSensorCellMultiplierMask = value;
				NotifyPropertyChanged(nameof(SensorCellMultiplierMask));
			}
		}
		
		public bool IsSensorCellMultiplierMaskDefault
		{
			get
			{
				return SensorCellMultiplierMask.IfAny(0);
			}
		}

		/// <summary>
		/// These flags pick which statistic rows appear. Both the value text in
		/// CalculateZoneStatisticData and the captions in RenderZoneImageInternal use them in the
		/// same order: max, avg, area %, area, total %. The value text is rebuilt only when
		/// statistics are recalculated, so recalculate after changing the flags to keep values and
		/// captions row-aligned.
		/// </summary>
		public void SetDisplayZonesParameter(bool bDisplayZonesMaxParameter, bool bDisplayZonesAvgParameter, bool bDisplayZonesAreaPercParameter, bool bDisplayZonesAreaCM2Parameter, bool bDisplayZonesTotalParameter)
		{
			m_bDisplayZonesMaxParameter = bDisplayZonesMaxParameter;
			m_bDisplayZonesAvgParameter = bDisplayZonesAvgParameter;
			m_bDisplayZonesAreaPercParameter = bDisplayZonesAreaPercParameter;
			m_bDisplayZonesAreaCM2Parameter = bDisplayZonesAreaCM2Parameter;
			m_bDisplayZonesTotalParameter = bDisplayZonesTotalParameter;
		}

		/// <summary>
		/// A zone is valid when its id is non-empty and present in both the mask and the display
		/// dictionaries. Its display flag itself is not checked.
		/// </summary>
		protected bool IsValidZone(string zoneId)
		{
			if (null == m_dictZonesMaskList)
			{
				return false;
			}
			if (0 == m_dictZonesMaskList.Count)
			{
				return false;
			}

			if (null == m_dictDisplayedZones)
			{
				return false;
			}
			if (0 == m_dictDisplayedZones.Count)
			{
				return false;
			}

			if (null == zoneId)
			{
				return false;
			}
			if (0 == zoneId.Length)
			{
				return false;
			}
			if (false == m_dictZonesMaskList.ContainsKey(zoneId))
			{
				return false;
			}
			if (false == m_dictDisplayedZones.ContainsKey(zoneId))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The mask size is checked against XDim and only the first column against YDim. A null
		/// zoneId makes the dictionary lookup throw.
		/// </summary>
		public bool AddZone(string zoneId, bool[][] zoneMask)
		{
			if (zoneMask.Length != XDim)
			{
				return false;
			}
			if (zoneMask[0].Length != YDim)
			{
				return false;
			}
			if (m_dictZonesMaskList.ContainsKey(zoneId))
			{
				// Cells outside CurrentMaskMatrix are cleared in the caller's own array, which is
				// then stored, not copied. Each parallel iteration writes only its own cell.
				Parallel.For(0, zoneMask.Length, x => Parallel.For(0, zoneMask[0].Length, y =>
				{
					if (false == CurrentMaskMatrix[x][y])
					{
						// current outside of digital finger, skip for this zone
						zoneMask[x][y] = false;
					}
				}));
				// zoneId already contained - just update value
				m_dictZonesMaskList[zoneId] = zoneMask;
			}
			else
			{
				Parallel.For(0, zoneMask.Length, x => Parallel.For(0, zoneMask[0].Length, y =>
				{
					if (false == CurrentMaskMatrix[x][y])
					{
						// current outside of digital finger, skip for this zone
						zoneMask[x][y] = false;
					}
				}));
				// A new zone is registered in all four dictionaries. It starts hidden with empty
				// text, and origin (-1,-1) keeps its text from being drawn until SetZoneTextOrigin
				// is called.
				m_dictZonesMaskList.Add(zoneId, zoneMask);
				m_dictDisplayedZones.Add(zoneId, false);
				m_dictZonesStatisticText.Add(zoneId, "");
				m_dictZonesTextOrigins.Add(zoneId, new System.Drawing.Point(-1, -1));
			}
			return true;
		}

		public bool RemoveZone(string zoneId)
		{
			if (false == m_dictZonesMaskList.ContainsKey(zoneId))
			{
				return false;
			}

			// Statistic text and origin are removed along with the mask. True is returned only if
			// the display entry is removed too.
			if (m_dictZonesMaskList.Remove(zoneId))
			{
				m_dictZonesStatisticText.Remove(zoneId);
				m_dictZonesTextOrigins.Remove(zoneId);
				if (m_dictDisplayedZones.Remove(zoneId))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Empties all four zone dictionaries together and always reports success.
		/// </summary>
		public bool ClearAllZones()
		{
			m_dictZonesMaskList.Clear();
			m_dictDisplayedZones.Clear();
			m_dictZonesStatisticText.Clear();
			m_dictZonesTextOrigins.Clear();
			return true;
		}

		/// <summary>
		/// Unknown ids return false and change nothing. After initialization, BorderImage.Value is
		/// rebuilt right away so the new state shows.
		/// </summary>
		public bool SetZoneDisplayState(string zoneId, bool displayState)
		{
			if (m_dictDisplayedZones.ContainsKey(zoneId))
			{
				m_dictDisplayedZones[zoneId] = displayState;
				if (IsInitialized)
				{
					BorderImage.Value = ReturnBorderBitmapSource(BorderColor, BorderImageEffect, ZoneDraw.SelectedOnly);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// An unknown id returns false, which looks the same as a hidden zone.
		/// </summary>
		public bool GetZoneDisplayState(string zoneId)
		{
			if (m_dictDisplayedZones.ContainsKey(zoneId))
			{
				return m_dictDisplayedZones[zoneId];
			}
			return false;
		}

		/// <summary>
		/// Only existing zones accept an origin. Setting (-1,-1) hides the zone's text again.
		/// </summary>
		public bool SetZoneTextOrigin(string zoneId, System.Drawing.Point textOrigin)
		{
			if (m_dictZonesTextOrigins.ContainsKey(zoneId))
			{
				m_dictZonesTextOrigins[zoneId] = textOrigin;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Unknown ids return (-1,-1), the same value as a zone whose origin has not been set.
		/// </summary>
		public System.Drawing.Point GetZoneTextOrigin(string zoneId)
		{
			if (m_dictZonesTextOrigins.ContainsKey(zoneId))
			{
				return (m_dictZonesTextOrigins[zoneId]);
			}
			else
			{
				return new System.Drawing.Point(-1, -1);
			}
		}
		#endregion

		#region internal methods
		/// <summary>
		/// Returns null for an invalid zone or a mismatched mask size. Otherwise it computes min,
		/// max, average, load-area percent, load area in mm² and pressure share. It raises the
		/// statistic event if subscribed and, unless calcOnly is set, stores the zone's value text.
		/// </summary>
		protected ZoneFrameStatistic CalculateZoneStatisticData(string zoneId,
			float minScale,
			float maxScale,
			double currentCompleteInterpolatedPressureSum,
			float[][] sensorValuePixelMatrix,
			float? fltNeutralValue = null,
			bool calcOnly = false,
			TimeSpan? timeKey = null)
		{
			if (false == IsValidZone(zoneId))
			{
				return null;
			}
			bool[][] zoneSpotMask = m_dictZonesMaskList[zoneId];
			if (zoneSpotMask.Length != XDim)
			{
				return null;
			}
			if (zoneSpotMask[0].Length != YDim)
			{
				return null;
			}

			// Init values
			long currentZoneDigSensorCellsThresholdCount = 0;
			// Counts every cell of CurrentMaskMatrix across the whole matrix, not just the zone.
			// It is the reference used to convert cell counts into mm².
			long maxPossibleActiveDigitalSensorCells = 0;
			long totalZoneDigitalSensorCellsCount = 0;
			double currentZoneCellTextureValueSum = 0;
			// Max starts below any valid reading and min at float.MaxValue. For a zone with no
			// cells, both are set to 0 below.
			float currentZoneCellTextureValueMax = -1;
			float currentZoneCellTextureValueMin = float.MaxValue;

			// When no neutral value is passed, the one from the application settings is used.
			if (false == fltNeutralValue.HasValue)
			{
				fltNeutralValue = Properties.Settings.Default.NeutralValueForPressureAreaCalculation;
			}

			// Calculate statistic values
			for (int xPixel = 0; xPixel < XDim; xPixel++)
			{
				for (int yPixel = 0; yPixel < YDim; yPixel++)
				{
					// Zone cells are counted from the zone mask alone. AddZone clears cells
					// outside CurrentMaskMatrix only when the zone is added.
					if (CurrentMaskMatrix[xPixel][yPixel])
					{
						maxPossibleActiveDigitalSensorCells += 1;
					}

					if (zoneSpotMask[xPixel][yPixel])
					{
						// Sensor value located inside zone mask: count for zone statistic
						float zonalSensorCellValue = sensorValuePixelMatrix[xPixel][yPixel];
						// Only values strictly above the neutral value count as loaded. A value
						// equal to it does not.
						if (zonalSensorCellValue > fltNeutralValue.Value)
						{
							currentZoneDigSensorCellsThresholdCount += 1;
						}
						currentZoneCellTextureValueSum += zonalSensorCellValue;
						currentZoneCellTextureValueMax = Math.Max(currentZoneCellTextureValueMax, zonalSensorCellValue);
						currentZoneCellTextureValueMin = Math.Min(currentZoneCellTextureValueMin, zonalSensorCellValue);
						totalZoneDigitalSensorCellsCount += 1;
					}
				}
			}

			if (currentZoneCellTextureValueMax < 0)
			{
				currentZoneCellTextureValueMax = 0;
			}
			if (currentZoneCellTextureValueMin < 0 || totalZoneDigitalSensorCellsCount == 0)
			{
				currentZoneCellTextureValueMin = 0;
			}

			// Calculate resulting parameters
			long currentZoneLoadArea_TotalPerc = 0;
			if (totalZoneDigitalSensorCellsCount > 0)
			{
				// Integer division truncates. Example: 7 loaded cells out of 30 zone cells give
				// 700 / 30 = 23 %.
				currentZoneLoadArea_TotalPerc = currentZoneDigSensorCellsThresholdCount * 100 / totalZoneDigitalSensorCellsCount;
			}
			float currentZoneLoadArea_MilliMeterSquare = 0;
			if (VisualizationSurfaceAreaInMM2 != 0)
			{
				float currentActiveZoneSizeInMM2 = 0;
				if (maxPossibleActiveDigitalSensorCells > 0)
				{
					currentActiveZoneSizeInMM2 = ((totalZoneDigitalSensorCellsCount) * VisualizationSurfaceAreaInMM2 / maxPossibleActiveDigitalSensorCells);
				}
				currentZoneLoadArea_MilliMeterSquare = currentZoneLoadArea_TotalPerc * currentActiveZoneSizeInMM2 / 100;
			}

			float currentZoneCellTextureValueAvg = 0;
			if (totalZoneDigitalSensorCellsCount > 0)
			{
				currentZoneCellTextureValueAvg = (float)(currentZoneCellTextureValueSum / totalZoneDigitalSensorCellsCount);
			}
			float currentLoadAreaPressurePerc = 0;
			if (currentCompleteInterpolatedPressureSum > 0)
			{
				// The zone's value sum as a percentage of the whole-image sum. It stays 0 when
				// that sum is not positive.
				currentLoadAreaPressurePerc = (float)((currentZoneCellTextureValueSum * 100) / (currentCompleteInterpolatedPressureSum));
			}

			if (0 > currentZoneCellTextureValueAvg)
			{
				currentZoneCellTextureValueAvg = 0;
			}

			ZoneFrameStatistic ret = new ZoneFrameStatistic(
				zoneId,
				currentZoneCellTextureValueMin,
				currentZoneCellTextureValueMax,
				currentZoneCellTextureValueAvg,
				(int)currentZoneLoadArea_TotalPerc,
				currentZoneLoadArea_MilliMeterSquare,
				currentLoadAreaPressurePerc
				);

			if (timeKey.HasValue)
			{
				ret.TimeKey = timeKey.Value;
			}
			if (true == IsNewZoneStatisticDataEventSubscribed)
			{
				// Signal new data event
				OnNewZoneStatisticDataReceivedEvent.Invoke(
					VisualizerIndex,
					zoneId,
					currentZoneCellTextureValueMax,
					currentZoneCellTextureValueMin,
					currentZoneCellTextureValueAvg,
					(int)currentZoneLoadArea_TotalPerc,
					currentZoneLoadArea_MilliMeterSquare,
					currentLoadAreaPressurePerc
					);
			}

			if ((false == calcOnly) && (null != m_dictZonesStatisticText))
			{
				// Update text settings
				if (m_dictZonesStatisticText.ContainsKey(zoneId))
				{
					// Each row starts with "~". The area row is converted from mm² to cm² by
					// dividing by 100. The last row has no trailing newline, matching the captions
					// built in RenderZoneImageInternal.
					string text = "";
					if (m_bDisplayZonesMaxParameter)
					{
						text += $"~{currentZoneCellTextureValueMax:0}" + Environment.NewLine;
					}
					if (m_bDisplayZonesAvgParameter)
					{
						text += $"~{Math.Round(currentZoneCellTextureValueAvg, 0, MidpointRounding.ToEven):0}" + Environment.NewLine;
					}
					if (m_bDisplayZonesAreaPercParameter)
					{
						text += $"~{currentZoneLoadArea_TotalPerc:0}" + Environment.NewLine;
					}
					if (m_bDisplayZonesAreaCM2Parameter)
					{
						// mm2 -> cm2
						text += $"~{currentZoneLoadArea_MilliMeterSquare / 100.0f:0.0}" + Environment.NewLine;
					}
					if (m_bDisplayZonesTotalParameter)
					{
						text += $"~{Math.Round(currentLoadAreaPressurePerc, 0, MidpointRounding.ToEven):0}";
					}
					m_dictZonesStatisticText[zoneId] = text;
				}
			}
			return ret;
		}

		/// <summary>
		/// Public entry point that always draws in SelectedOnly mode.
		/// </summary>
		public byte[] RenderZoneImage(byte[] imageInput, System.Windows.Media.Color color, Effect bitmapEffect = null)
		{
			return RenderZoneImageInternal(imageInput, color, bitmapEffect);
		}

		/// <summary>
		/// Draws caption and value text for each chosen zone onto an XDim×YDim image given as
		/// bytes, and returns the result as bytes. It returns the input unchanged when there are no
		/// zones, in None mode, or if the bytes cannot be turned into an image.
		/// </summary>
		protected byte[] RenderZoneImageInternal(byte[] imageInput, System.Windows.Media.Color color, Effect bitmapEffect = null, ZoneDraw eZoneDrawing = ZoneDraw.SelectedOnly)
		{
			bool useBorderedZonesFont = Properties.Settings.Default.UseBorderedZonesFont;

			if (null == m_dictZonesMaskList)
			{
				return imageInput;
			}
			if (0 == m_dictZonesMaskList.Count)
			{
				return imageInput;
			}

			if (null == m_dictDisplayedZones)
			{
				return imageInput;
			}
			if (0 == m_dictDisplayedZones.Count)
			{
				return imageInput;
			}

			if (ZoneDraw.None == eZoneDrawing)
			{
				return imageInput;
			}

			BitmapSource displayImageOld = ImageUtil.BytesToImage(imageInput, (int)XDim, (int)YDim, ImageUtil.DefaultPixelformat, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, 0, null);
			if (null != displayImageOld)
			{
				DrawingVisual drawingVisualDisplayImage = new DrawingVisual();
				using (DrawingContext drawingContext = drawingVisualDisplayImage.RenderOpen())
				{
					drawingContext.DrawImage(displayImageOld, new System.Windows.Rect(0, 0, displayImageOld.PixelWidth, displayImageOld.PixelHeight));

					// Draw zone text
					for (int i = 0; i < m_dictDisplayedZones.Count; i++)
					{
						// Get key-value-pair at current position
						KeyValuePair<string, bool> zone = m_dictDisplayedZones.ElementAt(i);
						if ((ZoneDraw.SelectedOnly != eZoneDrawing) || (false != zone.Value))
						{
							// A zone whose origin is still (-1,-1) gets no text. Indexing by the
							// displayed key works because the four dictionaries are kept in step.
							if (m_dictZonesTextOrigins[zone.Key].X == -1 && m_dictZonesTextOrigins[zone.Key].Y == -1)
							{
								continue;
							}
							string finalText = "";

							if (m_bDisplayZonesMaxParameter)
							{
								finalText += "MAX:" + Environment.NewLine;
							}
							if (m_bDisplayZonesAvgParameter)
							{
								finalText += "AVG:" + Environment.NewLine;
							}
							if (m_bDisplayZonesAreaPercParameter)
							{
								finalText += "LAR%:" + Environment.NewLine;
							}
							if (m_bDisplayZonesAreaCM2Parameter)
							{
								finalText += "LAR:" + Environment.NewLine;
							}
							if (m_bDisplayZonesTotalParameter)
							{
								finalText += "TTL%:";
							}

							System.Windows.Point textOriginSensorCoordinate = new System.Windows.Point(m_dictZonesTextOrigins[zone.Key].X, m_dictZonesTextOrigins[zone.Key].Y);
							if (-1 != textOriginSensorCoordinate.X || -1 != textOriginSensorCoordinate.Y)
							{
								double sizeSourceImageFactor = 1;
								if (null != MaskMatrixScaleTransform)
								{
									if (null != MaskMatrixScaleTransform.ScaleTransform)
									{
										// Font size follows the smaller of the mask scale factors.
										// Example: ZonesFontSize 12 with scales 2 and 3 gives 24.
										sizeSourceImageFactor = Math.Min(MaskMatrixScaleTransform.ScaleTransform.ScaleX, MaskMatrixScaleTransform.ScaleTransform.ScaleY);
									}
								}
								double fontSizePoints = Properties.Settings.Default.ZonesFontSize * sizeSourceImageFactor;
								double fontEmAndLineHeight = Properties.Settings.Default.ZonesFontSize * sizeSourceImageFactor;

								SolidColorBrush brushForeground = new SolidColorBrush(Properties.Settings.Default.ZonesFontColor);

								var typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
								var formattedTextCaptions = new FormattedText(finalText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, fontEmAndLineHeight, brushForeground, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
								formattedTextCaptions.TextAlignment = TextAlignment.Left;
								formattedTextCaptions.LineHeight = fontSizePoints;

								// The values come from the text stored by the last statistic run,
								// so nothing is recalculated here.
								var formattedTextValues = new FormattedText(m_dictZonesStatisticText[zone.Key], CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, fontEmAndLineHeight, brushForeground, VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
								formattedTextValues.TextAlignment = TextAlignment.Right;
								formattedTextValues.LineHeight = fontSizePoints;

								double maxTextHeight = Math.Max(formattedTextCaptions.Height, formattedTextValues.Height);
								double textWidth = formattedTextCaptions.Width + formattedTextValues.Width;
								// The text block is centred vertically on the origin. The right-aligned
								// value column ends right of the origin by half the combined width,
								// while the caption column starts the same distance to the left.
								var valuesOrigin = new System.Windows.Point(textOriginSensorCoordinate.X + (textWidth) / 2, textOriginSensorCoordinate.Y - (maxTextHeight / 2));

								if (useBorderedZonesFont)
								{
									// Bordered mode turns the text into geometry so it can be
									// filled with the font color and outlined in black.
									var geometryValues = formattedTextValues.BuildGeometry(valuesOrigin);
									var border = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 0.7);
									drawingContext.DrawGeometry(brushForeground, border, geometryValues);
								}
								else
								{
									drawingContext.DrawText(formattedTextValues, valuesOrigin);
								}
								var captionsOrigin = new System.Windows.Point(textOriginSensorCoordinate.X - (textWidth) / 2, textOriginSensorCoordinate.Y - (maxTextHeight / 2));
								if (useBorderedZonesFont)
								{
									var geometryCaptions = formattedTextCaptions.BuildGeometry(captionsOrigin);
									var border = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 0.7);
									drawingContext.DrawGeometry(brushForeground, border, geometryCaptions);
								}
								else
								{
									drawingContext.DrawText(formattedTextCaptions, captionsOrigin);
								}
							}
						}
					}
				}
				// The result uses the default DPI and pixel format instead of the input's, then is
				// converted back into a byte array.
				RenderTargetBitmap bmp = new RenderTargetBitmap(displayImageOld.PixelWidth, displayImageOld.PixelHeight, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
				bmp.Render(drawingVisualDisplayImage);
				return ImageUtil.ImageToBytes(bmp);
			}            
			return imageInput;
		}

		/// <summary>
		/// Reports which zones contain the highest masked sensor value and the masspoint. Both ids
		/// are "" when nothing matches or an early exit happens.
		/// </summary>
		public void GetPressurePointsZoneIds(float[] arrSensorValues, out string maxPressureZoneId, out string massPointZoneId)
		{
			maxPressureZoneId = "";
			massPointZoneId = "";
			if (null == m_dictZonesMaskList)
			{
				return;
			}
			if (0 == m_dictZonesMaskList.Count)
			{
				return;
			}
			if (null == arrSensorValues)
			{
				return;
			}

			try
			{
				// The caller's array is copied, so zeroing values outside CurrentMaskMatrix does
				// not change the input.
				float[] arrSensorValuesMasked = new float[arrSensorValues.Length];
				arrSensorValues.CopyTo(arrSensorValuesMasked, 0);
				// Mask in areas that are not in digital fingers only
				for (int i = 0; i < arrSensorValuesMasked.Length; i++)
				{
					var maskPoint = new System.Windows.Point(SensorCoordinatesList[i].X, SensorCoordinatesList[i].Y);
					if (false == CurrentMaskMatrix[(int)maskPoint.X][(int)maskPoint.Y])
					{
						arrSensorValuesMasked[i] = 0;
					}
				}

				// Array.IndexOf returns the first occurrence of the maximum. If every value is
				// zero, sensor 0's coordinate is used. An empty array makes Max() throw, which the
				// catch turns into empty ids.
				int indexOfMax = Array.IndexOf(arrSensorValuesMasked, arrSensorValuesMasked.Max());
				System.Windows.Point maxSensorCoord = new System.Windows.Point(SensorCoordinatesList[indexOfMax].X, SensorCoordinatesList[indexOfMax].Y);
				var massPointCoord = FastCalculateCurrentMasspoint(arrSensorValuesMasked, null, false);

				// If several zones contain a point, the last one in enumeration order wins.
				// Masspoint coordinates are truncated to int to index the mask.
				foreach (var zone in m_dictZonesMaskList)
				{
					if (zone.Value[(int)maxSensorCoord.X][(int)maxSensorCoord.Y])
					{
						maxPressureZoneId = zone.Key;
					}
					if (massPointCoord.HasValue)
					{
						if (zone.Value[(int)massPointCoord.Value.X][(int)massPointCoord.Value.Y])
						{
							massPointZoneId = zone.Key;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and swallowed, so any id already assigned before the
				// failure is kept.
				Logger.LogException("GetPressurePointsZoneIds(...) failed!", ex);
			}
		}
		#endregion
	}
}
