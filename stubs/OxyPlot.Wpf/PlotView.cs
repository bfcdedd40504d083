// Stand-in for OxyPlot.Wpf's PlotView (OxyPlot.Wpf is not served by the package registry here): a
// WPF element that shows an OxyPlot.PlotModel. OxyPlot.Core lays the plot out and renders it (axes,
// series, titles); this element only draws what the model asks for on its DrawingContext. There is
// no pan, zoom or tracker.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class PlotView : FrameworkElement, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        private bool updateData = true;
        private int invalidatePending;

        public PlotView()
        {
            // A model is shown by one view at a time, so it is held only while the view is loaded.
            Loaded += (sender, e) => Attach(Model);
            Unloaded += (sender, e) => Detach(Model);
        }

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// May be called from any thread (the live controllers add points on their own tasks); the
        /// drawing is done on the element's thread.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (updateData)
            {
                this.updateData = true;
            }

            if (System.Threading.Interlocked.Exchange(ref invalidatePending, 1) == 0)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    invalidatePending = 0;
                    InvalidateVisual();
                }));
            }
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var model = Model;
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Update(updateData);
                updateData = false;

                if (model.Background.IsVisible())
                {
                    drawingContext.DrawRectangle(DrawingRenderContext.ToBrush(model.Background), null, new Rect(0, 0, ActualWidth, ActualHeight));
                }

                ((IPlotModel)model).Render(new DrawingRenderContext(drawingContext), new OxyRect(0, 0, ActualWidth, ActualHeight));
            }
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            view.Detach(e.OldValue as PlotModel);
            if (view.IsLoaded)
            {
                view.Attach(e.NewValue as PlotModel);
            }

            view.InvalidatePlot(true);
        }

        private void Attach(PlotModel model)
        {
            if (model != null && !ReferenceEquals(model.PlotView, this))
            {
                ((IPlotModel)model).AttachPlotView(this);
            }
        }

        private void Detach(PlotModel model)
        {
            if (model != null && ReferenceEquals(model.PlotView, this))
            {
                ((IPlotModel)model).AttachPlotView(null);
            }
        }

        /// <summary>
        /// OxyPlot's drawing calls carried out on a WPF DrawingContext.
        /// </summary>
        private sealed class DrawingRenderContext : RenderContextBase
        {
            private const string DefaultFont = "Segoe UI";
            private const double DefaultFontSize = 12;

            private readonly DrawingContext dc;
            private int clipCount;

            public DrawingRenderContext(DrawingContext dc)
            {
                this.dc = dc;
            }

            public override int ClipCount => clipCount;

            public static Brush ToBrush(OxyColor color)
            {
                var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
                brush.Freeze();
                return brush;
            }

            public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
            {
                if (points == null || points.Count < 2 || !stroke.IsVisible() || thickness <= 0)
                {
                    return;
                }

                dc.DrawGeometry(null, ToPen(stroke, thickness, dashArray, lineJoin), ToGeometry(points, false));
            }

            public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
            {
                if (points == null || points.Count < 2)
                {
                    return;
                }

                var brush = fill.IsVisible() ? ToBrush(fill) : null;
                var pen = stroke.IsVisible() && thickness > 0 ? ToPen(stroke, thickness, dashArray, lineJoin) : null;
                if (brush != null || pen != null)
                {
                    dc.DrawGeometry(brush, pen, ToGeometry(points, true));
                }
            }

            public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
            {
                if (string.IsNullOrEmpty(text) || !fill.IsVisible())
                {
                    return;
                }

                var formatted = Format(text, fontFamily, fontSize, fontWeight, ToBrush(fill));
                if (maxSize.HasValue)
                {
                    formatted.MaxTextWidth = Math.Max(1, maxSize.Value.Width);
                    formatted.MaxTextHeight = Math.Max(1, maxSize.Value.Height);
                    formatted.Trimming = TextTrimming.CharacterEllipsis;
                }

                // The anchor point is moved to the text's corner by the alignment, then turned.
                double dx = halign == OxyPlot.HorizontalAlignment.Center ? -formatted.WidthIncludingTrailingWhitespace / 2
                    : halign == OxyPlot.HorizontalAlignment.Right ? -formatted.WidthIncludingTrailingWhitespace : 0;
                double dy = valign == OxyPlot.VerticalAlignment.Middle ? -formatted.Height / 2
                    : valign == OxyPlot.VerticalAlignment.Bottom ? -formatted.Height : 0;

                dc.PushTransform(new TranslateTransform(p.X, p.Y));
                dc.PushTransform(new RotateTransform(rotate));
                dc.DrawText(formatted, new System.Windows.Point(dx, dy));
                dc.Pop();
                dc.Pop();
            }

            public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return OxySize.Empty;
                }

                var formatted = Format(text, fontFamily, fontSize, fontWeight, Brushes.Black);
                return new OxySize(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
            }

            public override void PushClip(OxyRect clippingRectangle)
            {
                dc.PushClip(new RectangleGeometry(new Rect(clippingRectangle.Left, clippingRectangle.Top, Math.Max(0, clippingRectangle.Width), Math.Max(0, clippingRectangle.Height))));
                clipCount++;
            }

            public override void PopClip()
            {
                dc.Pop();
                clipCount--;
            }

            private static FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
            {
                var typeface = new Typeface(
                    new FontFamily(string.IsNullOrEmpty(fontFamily) ? DefaultFont : fontFamily),
                    FontStyles.Normal,
                    FontWeight.FromOpenTypeWeight(fontWeight >= 1 && fontWeight <= 999 ? (int)fontWeight : 400),
                    FontStretches.Normal);

                return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                    fontSize > 0 ? fontSize : DefaultFontSize, brush, 1.0);
            }

            private static Pen ToPen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
            {
                var pen = new Pen(ToBrush(stroke), thickness)
                {
                    LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter
                };

                if (dashArray != null && dashArray.Length > 0)
                {
                    pen.DashStyle = new DashStyle(dashArray, 0);
                }

                pen.Freeze();
                return pen;
            }

            private static StreamGeometry ToGeometry(IList<ScreenPoint> points, bool closed)
            {
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(new System.Windows.Point(points[0].X, points[0].Y), closed, closed);
                    for (int i = 1; i < points.Count; i++)
                    {
                        context.LineTo(new System.Windows.Point(points[i].X, points[i].Y), true, false);
                    }
                }

                geometry.Freeze();
                return geometry;
            }
        }
    }
}
