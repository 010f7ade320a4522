/*
 * Holds one frame of matrix pressure readings, one float array per sensor, plus a stored minimum
 * and maximum scale, and turns those readings into WPF bitmaps and per-sensor statistics. Each
 * rendering method first checks the sensor index and that the sensor's array has values. It then
 * asks the visualizer picked by visIndex from the view singleton to convert the values into raw
 * image bytes and wraps them as a bitmap. Overlays such as a max-pressure ring, a rotated border
 * and flag, a centre-of-pressure track or a two-sensor diagram with a polar grid are drawn on a
 * DrawingVisual and rasterised into a RenderTargetBitmap. An out-of-range index or empty sensor
 * data yields null instead of an image.
 */
using Helpers;
using MeasuringComponents.Pressure.MatrixSensor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Thorsis.AppConstructionKit.AppControls;
using Point2F = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F;

namespace MeasuringComponents.Pressure.MatrixSensor {
    /// <summary>
    /// Renders and analyses one frame, where a frame is a jagged array of sensor readings plus a
    /// stored scale range. The rendering methods take their own min/max scale arguments and do not
    /// read the stored scale.
    /// </summary>
    public class MatrixSensorsAnalyseFrame : INotifyPropertyChanged {
        /// <summary>
        /// Outer index selects the sensor and the inner array holds that sensor's cell values. The
        /// inner array is what the visualizer converts into an image.
        /// </summary>
        private float[][]     m_SensorValues;
        /// <summary>
        /// Lower bound of the stored scale; set by the constructor and by ResetScale.
        /// </summary>
        private float         m_MinNMScale;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a property setter can call
        /// this without arguments. The handler is read into a local once, so an unsubscribe on
        /// another thread between the null check and the call cannot leave a null delegate to
        /// invoke.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;

            // call the event
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public virtual event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The float.MaxValue initializer is overwritten by the constructor, which always assigns
        /// maxNmScale.
        /// </summary>
        private float m_MaxNMScale = float.MaxValue;

        /// <summary>
        /// Stores the array reference as given, so the caller's later changes to the readings are
        /// seen by every method here.
        /// </summary>
        public MatrixSensorsAnalyseFrame(float[][] sensorValues, float minNmScale, float maxNmScale) {
            m_MinNMScale = minNmScale;
            m_MaxNMScale = maxNmScale;
            m_SensorValues = sensorValues;
        }

        /// <summary>
        /// Accepts indexes from 0 to SensorValues.Length - 1. For example, with two sensors, 0 and
        /// 1 pass while -1 and 2 return false.
        /// </summary>
        protected bool IsValidSensorIndex(int sensorIndex) {
            if (sensorIndex < 0) {
                return false;
            }
            if (sensorIndex >= SensorValues.Length) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts one sensor's values into a heat-map bitmap sized to the chosen visualizer's
        /// image size. Values are mapped using the minScale and maxScale passed in. The zone
        /// drawing mode is forwarded to the visualizer unchanged.
        /// </summary>
        public BitmapSource GetSensorBitmapImage(int sensorIndex, int visIndex, ref MatrixVisualizationViewSingleton visView, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.None) {
            if (!IsValidSensorIndex(sensorIndex))
            {
                return null;
            }
            // A sensor slot that is null or holds no cells gives null instead of an image.
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0) {
                // The byte array from the visualizer is interpreted with these dimensions, so they
                // must come from the same visualizer that produced the bytes.
                uint imgWidth = visView.GetVisualizer(visIndex).VisualizationImageSize.Width;
                uint imgHeight = visView.GetVisualizer(visIndex).VisualizationImageSize.Height;
                return ImageUtil.BytesToImage(visView.GetVisualizer(visIndex).ReturnImageArrayFromSensorValues(SensorValues[sensorIndex], minScale, maxScale, eZoneDrawing), (int)imgWidth, (int)imgHeight);
            }

            return null;
        }

        /// <summary>
        /// Builds the same heat map as GetSensorBitmapImage and draws an unfilled circle at the
        /// visualizer's maximum-value pixel position. The circle uses markerRadius and is stroked
        /// with markerStrokeThickness in markerColor.
        /// </summary>
        public BitmapSource GetSensorBitmapImageWithMaxPressureMarkerPoint(int sensorIndex, int visIndex, ref MatrixVisualizationViewSingleton visView, float markerRadius, float markerStrokeThickness, System.Windows.Media.Color markerColor, float minScale, float maxScale, ZoneDraw eZoneDrawing = ZoneDraw.None) {
            if (!IsValidSensorIndex(sensorIndex))
            {
                return null;
            }
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0) {
                uint imgWidth = visView.GetVisualizer(visIndex).VisualizationImageSize.Width;
                uint imgHeight = visView.GetVisualizer(visIndex).VisualizationImageSize.Height;
                byte[] imgBytes = visView.GetVisualizer(visIndex).ReturnImageArrayFromSensorValues(SensorValues[sensorIndex], minScale, maxScale, eZoneDrawing);
                // The position is taken from the same visualizer, after
                // ReturnImageArrayFromSensorValues has run for this sensor.
                var pos = new Point(visView.GetVisualizer(visIndex).MaxInterpolatedValuePixelPosition.X, visView.GetVisualizer(visIndex).MaxInterpolatedValuePixelPosition.Y);
                // A position of exactly (0,0) is treated as having no maximum. The ring is still
                // drawn, but in a transparent colour, so nothing shows.
                if (pos.X == 0 && pos.Y == 0) {
                    markerColor = System.Windows.Media.Colors.Transparent;
                }
                BitmapSource img = ImageUtil.BytesToImage(imgBytes, (int)imgWidth, (int)imgHeight);
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext ctx = dv.RenderOpen()) {
                    // The heat map fills the whole visual at its own pixel size, so the ring
                    // coordinates are in image pixels.
                    ctx.DrawImage(img, new Rect(0, 0, img.PixelWidth, img.PixelHeight));
                    ctx.DrawEllipse(null, new Pen(new SolidColorBrush(markerColor), markerStrokeThickness), pos, markerRadius, markerRadius);
                }
                // The output keeps the source image's size, DPI and pixel format, so it can
                // replace the plain heat map one for one.
                RenderTargetBitmap bmp = new RenderTargetBitmap(img.PixelWidth, img.PixelHeight, img.DpiX, img.DpiY, img.Format);
                bmp.Render(dv);
                return bmp;
            }

            return null;
        }

        /// <summary>
        /// Rasterises a FlagMarker control to a bitmap of the given size, 90 by 85 by default. A
        /// null control gives null.
        /// </summary>
        public BitmapSource GetFlagMarkerImage(FlagMarker flagMarkerControl, double widthFlag = 90, double heightFlag = 85) {
            if (flagMarkerControl == null) {
                return null;
            }
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)widthFlag, (int)heightFlag, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, PixelFormats.Pbgra32);
            // A control that is not in a visual tree has no layout yet. Measure, Arrange and
            // UpdateLayout give it a size and position before Render, otherwise it could render
            // empty.
            flagMarkerControl.Measure(new Size(widthFlag, heightFlag));
            flagMarkerControl.Arrange(new Rect(0, 0, widthFlag, heightFlag));
            flagMarkerControl.UpdateLayout();
            bmp.Render(flagMarkerControl);
            return bmp;
        }
        /// <summary>
        /// Rotates a point about the centre of a width-by-height area. With y pointing down, a
        /// positive angle turns clockwise on screen. Example: in a 100x100 area, (100,50) at 90
        /// degrees gives dx=50 and dy=0, so x=0 and y=50, and the result is (50,100).
        /// </summary>
        private Point RotateAroundCenter(Point pt, double width, double height, double angleDegrees) {
            double angle = angleDegrees * Math.PI / 180.0;
            double cx = width / 2.0, cy = height / 2.0;
            double dx = pt.X - cx, dy = pt.Y - cy;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            double x = dx * cos - dy * sin, y = dx * sin + dy * cos;
            return new Point(cx + x, cy + y);
        }
        /// <summary>
        /// Draws the sensor heat map rotated by the visualizer's rotation angle, overlays an
        /// optional border image with the same rotation, and places an optional flag image. The
        /// canvas has a band of flag height reserved at the top, and the heat map and border sit
        /// below it.
        /// </summary>
        public BitmapSource GetSensorBitmapImageWithReferenceMarkerFlag(int sensorIndex, 
                                                                        int visIndex, 
                                                                        ref MatrixVisualizationViewSingleton visView, 
                                                                        BitmapSource borderImgSrc, 
                                                                        BitmapSource flagMarkerImgSrc, 
                                                                        Point flagmarkerPos, 
                                                                        float minScale, 
                                                                        float maxScale, 
                                                                        ZoneDraw eZoneDrawing = ZoneDraw.None) {
            if (!IsValidSensorIndex(sensorIndex))
            {
                return null;
            }
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0) {
                double rotationAngle = visView.GetVisualizer(visIndex).RotationAngle;
                // Normalises the angle into 0 to 360 even for negative input. For example, -90
                // gives (-90 + 360) % 360 = 270, and 450 gives (90 + 360) % 360 = 90.
                rotationAngle = ((rotationAngle % 360) + 360) % 360;
                uint imgWidth = visView.GetVisualizer(visIndex).VisualizationImageSize.Width;
                uint imgHeight = visView.GetVisualizer(visIndex).VisualizationImageSize.Height;
                byte[] imgBytes = visView.GetVisualizer(visIndex).ReturnImageArrayFromSensorValues(SensorValues[sensorIndex], minScale, maxScale, eZoneDrawing);
                // Defaults match GetFlagMarkerImage's default size. They are replaced by the flag
                // bitmap's real pixel size when a flag is supplied.
                double flagW = 90;
                double flagH = 85;
                if (flagMarkerImgSrc != null) {
                    flagW = flagMarkerImgSrc.PixelWidth;
                    flagH = flagMarkerImgSrc.PixelHeight;
                }
                BitmapSource heatImage = ImageUtil.BytesToImage(imgBytes, (int)imgWidth, (int)imgHeight);
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext ctx = dv.RenderOpen()) {
                    // TransformedBitmap only accepts rotations by multiples of 90 degrees, so the
                    // visualizer's angle must be one of 0, 90, 180 or 270 after normalising.
                    RotateTransform transform = new RotateTransform(rotationAngle);
                    if (heatImage != null) {
                        heatImage = new TransformedBitmap(heatImage, transform);
                        // Shifted down by flagH so the flag band stays free. After a 90 or 270
                        // degree rotation, PixelWidth and PixelHeight are swapped compared with
                        // the unrotated image.
                        ctx.DrawImage(heatImage, new Rect(0, flagH, heatImage.PixelWidth, heatImage.PixelHeight));
                    }
                    if (borderImgSrc != null) {
                        // The border gets the same transform as the heat map so that both stay
                        // aligned.
                        borderImgSrc = new TransformedBitmap(borderImgSrc, transform);
                        ctx.DrawImage(borderImgSrc, new Rect(0, flagH, borderImgSrc.PixelWidth, borderImgSrc.PixelHeight));
                    }
                    if (flagMarkerImgSrc != null) {
                        // flagmarkerPos is relative to the top of the heat map. Adding flagH moves
                        // it into canvas coordinates, so a negative Y places the flag up into the
                        // reserved band.
                        ctx.DrawImage(flagMarkerImgSrc, new Rect(flagmarkerPos.X, flagH + flagmarkerPos.Y, flagW, flagH));
                    }
                }
                // The canvas is the rotated heat map enlarged by one flag width and one flag
                // height. Example: a 200x400 map rotated 90 degrees becomes 400x200, and with a
                // 90x85 flag the canvas is 490x285.
                RenderTargetBitmap bmp = new RenderTargetBitmap(heatImage.PixelWidth + (int)flagW, heatImage.PixelHeight + (int)flagH, heatImage.DpiX, heatImage.DpiY, heatImage.Format);
                bmp.Render(dv);
                return bmp;
            }

            return null;
        }
        /// <summary>
        /// Renders the plain heat map with no zone drawing and passes it to the visualizer to draw
        /// the mass-point history on top. bVisualizeHistoricProgress is handed through untouched.
        /// </summary>
        public BitmapSource GetSensorBitmapImageWithMasspointHistory(int sensorIndex, 
                                                                     int visIndex, 
                                                                     ref MatrixVisualizationViewSingleton visView, 
                                                                     List<Point2F> lstMasspointHistory, 
                                                                     System.Windows.Media.Color lineColor, 
                                                                     float lineThickness, 
                                                                     float maxPointRadius, 
                                                                     System.Windows.Media.Color markerColor,
                                                                     float minScale, 
                                                                     float maxScale, 
                                                                     bool bVisualizeHistoricProgress = false) {
            if (!IsValidSensorIndex(sensorIndex))
            {
                return null;
            }
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0) {
                BitmapSource sensorBitmap = GetSensorBitmapImage(sensorIndex, visIndex, ref visView, minScale, maxScale);
                return GetBitmapImageWithMasspointHistory(sensorBitmap, lstMasspointHistory, lineColor, lineThickness, maxPointRadius, markerColor, visView.GetVisualizer(visIndex), bVisualizeHistoricProgress);
            }
            return null;
        }
        /// <summary>
        /// Delegates to the given visualizer and passes the target bitmap's pixel size, so the
        /// history is laid out in that bitmap's pixel space.
        /// </summary>
        protected BitmapSource GetBitmapImageWithMasspointHistory(BitmapSource drawOnBitmap, 
                                            List<Point2F> lstMasspointHistory, 
                                            System.Windows.Media.Color lineColor, 
                                            float lineThickness, 
                                            float maxPointRadius, 
                                            System.Windows.Media.Color markerColor,
                                            SensorVisualizationBase imgViewData, 
                                            bool bVisualizeHistoricProgress = false) {
            return imgViewData.GetBitmapImageWithMasspointHistory(drawOnBitmap, new Size(drawOnBitmap.PixelWidth, drawOnBitmap.PixelHeight), lstMasspointHistory, lineColor, lineThickness, maxPointRadius, markerColor, bVisualizeHistoricProgress);
        }

        /// <summary>
        /// Combines two sensors side by side with their border overlays, optionally draws a polar
        /// grid through the canvas centre, then draws the given centre-of-pressure points as a
        /// smoothed polyline with a dot at each point. Both indexes must be valid and both sensors
        /// must have data, otherwise the result is null.
        /// </summary>
        public BitmapSource GetBitmapImageWithCopDiagram(int sensorIndexLeft,
                                                         int visIndexLeft, 
                                                         int sensorIndexRight,
                                                         int visIndexRight, 
                                                         ref MatrixVisualizationViewSingleton visView, 
                                                         List<Point2F> lstMasspointLeftAndRight, 
                                                         System.Windows.Media.Color lineColor, 
                                                         float lineThickness, 
                                                         float maxPointRadius, 
                                                         System.Windows.Media.Color markerColor,
                                                         float minScale, 
                                                         float maxScale, 
                                                         bool switchSensorPos, 
                                                         ZoneDraw eZoneDrawing = ZoneDraw.None, 
                                                         bool showCoordinateSystem = false) {
            if (!IsValidSensorIndex(sensorIndexLeft) || !IsValidSensorIndex(sensorIndexRight))
            {
                return null;
            }
            if (SensorValues != null && SensorValues[sensorIndexLeft] != null && SensorValues[sensorIndexLeft].Length > 0 && SensorValues[sensorIndexRight] != null && SensorValues[sensorIndexRight].Length > 0) {
                List<Point2F> lstMasspointHistory = new List<Point2F>();
                if (lstMasspointLeftAndRight != null && lstMasspointLeftAndRight.Count > 0) {
                    // Works on a copy, so the caller's list is not modified by the filtering
                    // below.
                    lstMasspointHistory = new List<Point2F>(lstMasspointLeftAndRight);
                    // A point is dropped only when both X and Y are negative. A point with just
                    // one negative coordinate stays in the track.
                    lstMasspointHistory.RemoveAll(item => item.X < 0 && item.Y < 0); //Remove all invalid points
                }
                BitmapSource imgLeft = GetSensorBitmapImage(sensorIndexLeft, visIndexLeft, ref visView, minScale, maxScale, eZoneDrawing);
                BitmapSource imgRight = GetSensorBitmapImage(sensorIndexRight, visIndexRight, ref visView, minScale, maxScale, eZoneDrawing);
                // Each border comes from the same visualizer as its heat map and is drawn with the
                // image's rectangle, so the border is scaled to the image size.
                BitmapSource borderLeft = visView.GetVisualizer(visIndexLeft).ReturnBorderBitmapSource(visView.GetVisualizer(visIndexLeft).BorderColor, visView.GetVisualizer(visIndexLeft).BorderImageEffect, eZoneDrawing);
                BitmapSource borderRight = visView.GetVisualizer(visIndexRight).ReturnBorderBitmapSource(visView.GetVisualizer(visIndexRight).BorderColor, visView.GetVisualizer(visIndexRight).BorderImageEffect, eZoneDrawing);
                // Width is the left image, the view's LeftToRightOffset and the right image added
                // together, and height is the taller of the two. Example: 200 + 40 + 200 gives 440
                // pixels wide, and heights of 400 and 380 give 400.
                Size sizeNewBitmap = new Size(imgLeft.PixelWidth + visView.LeftToRightOffset + imgRight.PixelWidth, Math.Max(imgLeft.PixelHeight, imgRight.PixelHeight));
                DrawingVisual drawVisual = new DrawingVisual();
                using (DrawingContext ctx = drawVisual.RenderOpen()) {
                    // Normally the left sensor is drawn at x=0 and the right sensor is aligned to
                    // the right edge. When switched, the two swap sides while the gap stays the
                    // same.
                    if (!switchSensorPos) {
                        //Draw the background (normal modus)
                        ctx.DrawImage(imgLeft, new Rect(0, 0, imgLeft.PixelWidth, imgLeft.PixelHeight));
                        ctx.DrawImage(borderLeft, new Rect(0, 0, imgLeft.PixelWidth, imgLeft.PixelHeight));
                        ctx.DrawImage(imgRight, new Rect(sizeNewBitmap.Width - imgRight.PixelWidth, 0, imgRight.PixelWidth, imgRight.PixelHeight));
                        ctx.DrawImage(borderRight, new Rect(sizeNewBitmap.Width - imgRight.PixelWidth, 0, imgRight.PixelWidth, imgRight.PixelHeight));
                    } else {
                        //Draw the background (switched)
                        ctx.DrawImage(imgRight, new Rect(0, 0, imgRight.PixelWidth, imgRight.PixelHeight));
                        ctx.DrawImage(borderRight, new Rect(0, 0, imgRight.PixelWidth, imgRight.PixelHeight));
                        ctx.DrawImage(imgLeft, new Rect(sizeNewBitmap.Width - imgLeft.PixelWidth, 0, imgLeft.PixelWidth, imgLeft.PixelHeight));
                        ctx.DrawImage(borderLeft, new Rect(sizeNewBitmap.Width - imgLeft.PixelWidth, 0, imgLeft.PixelWidth, imgLeft.PixelHeight));
                    }
                    // The grid is drawn after the images and before the track, so it lies over the
                    // heat maps but under the points.
                    if (showCoordinateSystem) {
                        var widthPix = sizeNewBitmap.Width;
                        var heightPix = sizeNewBitmap.Height;
                        Size bmpSize = new Size(widthPix, heightPix);
                        // Circles and axes use 1-pixel pens. The tick block further down runs only
                        // when majorTickWidth is positive.
                        double majorWidth = 1, minorWidth = 1, majorTickWidth = 0, minorTickWidth = 10;
                        int tickSpacingPixels = 50;
                        var brushMajor = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                        var brushMinor = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                        var brushTicks = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                        var xAxisStart = new System.Windows.Point(0, heightPix / 2);
                        var xAxisEnd = new System.Windows.Point(widthPix, heightPix / 2);
                        var yAxisStart = new System.Windows.Point(widthPix / 2, 0);
                        var yAxisEnd = new System.Windows.Point(widthPix / 2, heightPix);
                        var halfTick = minorTickWidth / 2;
                        var orig = new System.Windows.Point(yAxisStart.X, xAxisStart.Y);
                        if (minorWidth > 0) {
                            bool limitedByWidth = true;
                            if (heightPix / 2 < widthPix / 2) {
                                limitedByWidth = false;
                            }
                            // Counts how many 50-pixel rings fit within the smaller
                            // half-dimension. For a 440x400 canvas that is min(200, 220) / 50 = 4
                            // rings, with radii 50, 100, 150 and 200.
                            double maxCircleRadiusPixel = Math.Min(heightPix / 2, widthPix / 2) / tickSpacingPixels;
                            for (int x = 1; x <= maxCircleRadiusPixel; x++) {
                                // bmpSize has the same width and height as the canvas, so the
                                // scaling factor is 1 and the radius is simply x times 50. The
                                // height branch gives the same value.
                                double actRadius = x * tickSpacingPixels * bmpSize.Width / widthPix;
                                if (!limitedByWidth)
                                    actRadius = x * tickSpacingPixels * bmpSize.Height / heightPix;
                                ctx.DrawEllipse(null, new Pen(brushMinor, minorWidth), orig, actRadius, actRadius);

                            }
                        }
                        if (majorWidth > 0) {
                            ctx.DrawLine(new Pen(brushMajor, majorWidth), xAxisStart, xAxisEnd);
                            ctx.DrawLine(new Pen(brushMajor, majorWidth), yAxisStart, yAxisEnd);
                        }
                        // Ticks are minorTickWidth-long lines every 50 pixels. They start at the
                        // origin and step outward in both directions along each axis.
                        if (majorTickWidth > 0) {
                            for (int x = (int)orig.X; x > 0; x -= tickSpacingPixels) {
                                {
                                    var tickStart = new System.Windows.Point(x, xAxisEnd.Y - halfTick);
                                    var tickEnd = new System.Windows.Point(x, xAxisEnd.Y + halfTick);
                                    ctx.DrawLine(new Pen(brushTicks, minorTickWidth), tickStart, tickEnd);
                                }
                            }
                            for (int x = (int)orig.X; x < widthPix; x += tickSpacingPixels) {
                                {
                                    var tickStart = new System.Windows.Point(x, xAxisEnd.Y - halfTick);
                                    var tickEnd = new System.Windows.Point(x, xAxisEnd.Y + halfTick);
                                    ctx.DrawLine(new Pen(brushTicks, minorTickWidth), tickStart, tickEnd);
                                }
                            }
                            for (int y = (int)orig.Y; y > 0; y -= tickSpacingPixels) {
                                {
                                    var tickStart = new System.Windows.Point(yAxisEnd.X - halfTick, y);
                                    var tickEnd = new System.Windows.Point(yAxisEnd.X + halfTick, y);
                                    ctx.DrawLine(new Pen(brushTicks, minorTickWidth), tickStart, tickEnd);
                                }
                            }
                            for (int y = (int)orig.Y; y < heightPix; y += tickSpacingPixels) {
                                {
                                    var tickStart = new System.Windows.Point(yAxisEnd.X - halfTick, y);
                                    var tickEnd = new System.Windows.Point(yAxisEnd.X + halfTick, y);
                                    ctx.DrawLine(new Pen(brushTicks, minorTickWidth), tickStart, tickEnd);
                                }
                            }
                        }
                    }
                    // The points are used directly as canvas pixel coordinates. They are not
                    // offset for the switched layout or for LeftToRightOffset.
                    if (lstMasspointHistory.Count > 0) {
                        StreamGeometry streamGeometry = new StreamGeometry();
                        var startPoint = new Point(lstMasspointHistory[0].X, lstMasspointHistory[0].Y);
                        PointCollection points = new PointCollection();
                        using (StreamGeometryContext geometryContext = streamGeometry.Open()) {
                            // The figure is marked filled, but DrawGeometry below gets a null
                            // brush, so only the stroke is visible. With a single point, the
                            // polyline has no segments and only the dot is drawn.
                            geometryContext.BeginFigure(startPoint, true /* is filled */, false /* is closed */);
                            for (int i = 1; i < lstMasspointHistory.Count; i++) {
                                points.Add(new Point(lstMasspointHistory[i].X, lstMasspointHistory[i].Y));
                            }
                            geometryContext.PolyLineTo(points, true /* is stroked */, true /* is smooth join */);
                        }
                        // Freezing makes the geometry read-only, which lets WPF render it without
                        // tracking changes.
                        streamGeometry.Freeze();
                        ctx.DrawGeometry(null, new Pen(new SolidColorBrush(lineColor), lineThickness), streamGeometry);
                        #region  Draw Max Point Rads
                        // The first point was only used to start the figure. Putting it back gives
                        // every point, including the first, a dot of half maxPointRadius.
                        points.Insert(0, startPoint);
                        for (int i = points.Count - 1; i >= 0; i--) {
                            float radiusFactor = 0.5f;
                            ctx.DrawEllipse(new SolidColorBrush(markerColor), new System.Windows.Media.Pen(new SolidColorBrush(markerColor), 1), points[i], maxPointRadius * radiusFactor, maxPointRadius * radiusFactor);
                        }
                        #endregion
                    }
                }
                // Unlike the other renderers, this output uses ImageUtil's default DPI and pixel
                // format instead of copying them from a source image.
                RenderTargetBitmap bmp = new RenderTargetBitmap((int)sizeNewBitmap.Width, (int)sizeNewBitmap.Height, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
                bmp.Render(drawVisual);
                return bmp;
            }
            return null;
        }

        /// <summary>
        /// Builds a FrameStatistic for one sensor from its values, the threshold parameters, the
        /// surface area and an optional per-cell multiplier mask. Gives null for an invalid index
        /// or empty data. visIndex is not used in the calculation.
        /// </summary>
        public FrameStatistic GetSensorFrameStatistic(int sensorIndex,
                                                      int visIndex,
                                                      FtdiCommunication.MatrixSensor.Pressure.SensorThresholdParameters sensorThresholdParameter, 
                                                      bool calculateWithThresholds = false, 
                                                      uint sensorSurfaceAreaInMM2 = 0, 
                                                      float[] sensorCellMultiplierMask = null) {
            if (!IsValidSensorIndex(sensorIndex))
            {
                return null;
            }
            FrameStatistic fs = null;
            if (SensorValues != null && SensorValues[sensorIndex] != null && SensorValues[sensorIndex].Length > 0) {
                fs = new FrameStatistic(SensorValues[sensorIndex], sensorThresholdParameter, sensorSurfaceAreaInMM2, sensorCellMultiplierMask);
                // Threshold use is set after construction, so the constructor itself does not
                // depend on this flag.
                fs.CalculateWithThresholds = calculateWithThresholds;
            }
            return fs;
        }

        /// <summary>
        /// Returns the stored jagged array itself, so changes made through it affect every later
        /// render and statistic of this frame.
        /// </summary>
        public float[][] SensorValues {
            get { return m_SensorValues; }
        }

        public float MinNMScale {
            get { return m_MinNMScale; }
        }

        public float MaxNMScale {
            get { return m_MaxNMScale; }
        }
        /// <summary>
        /// Replaces both bounds together.
        /// </summary>
        public void ResetScale(float newMinNMScale, float newMaxNMScale) {
            m_MinNMScale = newMinNMScale;
            m_MaxNMScale = newMaxNMScale;
        }
    }
}
