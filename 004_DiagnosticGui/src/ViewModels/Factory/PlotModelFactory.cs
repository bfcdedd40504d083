/*
 * Builds a fresh OxyPlot PlotModel themed from the application's brush resources. The model holds
 * one circle-marked line series, a left value axis and a bottom axis, and both axes can be panned.
 * Colors are read from the named SolidColorBrush resources on every call, so a theme change shows
 * up in models made afterwards. An optional first parameter supplies the line's points; anything
 * else yields an empty line.
 */
using Diagnostic.Common.Util;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Util.Abstract;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Windows.Media;

namespace DiagnosticGui.ViewModels.Factory
{
    public class PlotModelFactory : IFactory<PlotModel>
    {
        /// <summary>
        /// Used to look up brushes by resource key on each GetInstance call.
        /// </summary>
        private readonly IResourceUtil resourceUtil;

        public PlotModelFactory(IResourceUtil resourceUtil)
        {
            this.resourceUtil = resourceUtil;
        }

        public PlotModel GetInstance(params object[] parameters)
        {
            // Theme colors: body for text and axis lines, primary for the line and major
            // gridlines, secondary for markers and tick lines.
            var bodyColor = resourceUtil.FindResource<SolidColorBrush>("MaterialDesignBody").Color;
            var primaryColor = resourceUtil.FindResource<SolidColorBrush>("PrimaryHueMidBrush").Color;
            var secondaryColor = resourceUtil.FindResource<SolidColorBrush>("SecondaryHueMidBrush").Color;
            var toolBarColor = resourceUtil.FindResource<SolidColorBrush>("MaterialDesignToolBarBackground").Color;

            // TextColor uses FromRgb, which is always opaque, while most colors below use FromArgb
            // and keep the brush's alpha. A half-transparent body brush therefore gives solid plot
            // text but faded axis text.
            PlotModel plotModel = new PlotModel()
            {
                TextColor = OxyColor.FromRgb(bodyColor.R, bodyColor.G, bodyColor.B),

                PlotAreaBorderColor = OxyColor.FromRgb(165, 165, 165)
            };

            // Markers are filled with the opaque secondary color and outlined in that same color
            // with its alpha. BrokenLineColor matches the line color.
            LineSeries line = new LineSeries()
            {
                MarkerType = MarkerType.Circle,
                MarkerFill = OxyColor.FromRgb(secondaryColor.R, secondaryColor.G, secondaryColor.B),
                Color = OxyColor.FromArgb(primaryColor.A, primaryColor.R, primaryColor.G, primaryColor.B),
                MarkerStroke = OxyColor.FromArgb(secondaryColor.A, secondaryColor.R, secondaryColor.G, secondaryColor.B),
                TextColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B),
                BrokenLineColor = OxyColor.FromArgb(primaryColor.A, primaryColor.R, primaryColor.G, primaryColor.B)
            };

            plotModel.Series.Add(line);

            LinearAxis valueAxis = new LinearAxis()
            {
                Position = AxisPosition.Left,
                IsPanEnabled = true,
                MajorTickSize = 10,
                AxislineColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B),
                TicklineColor = OxyColor.FromArgb(secondaryColor.A, secondaryColor.R, secondaryColor.G, secondaryColor.B),
                TextColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B),
                ExtraGridlineColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B),
                MajorGridlineColor = OxyColor.FromArgb(primaryColor.A, primaryColor.R, primaryColor.G, primaryColor.B),
                MinorTicklineColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B)
            };

            // Only this bottom axis sets IsZoomEnabled explicitly. It is also a LinearAxis, so X
            // values are numbers such as DataPoint.X, not category labels.
            LinearAxis categoryAxis = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                IsZoomEnabled = true,
                IsPanEnabled = true,
                AxislineColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B),
                TicklineColor = OxyColor.FromArgb(secondaryColor.A, secondaryColor.R, secondaryColor.G, secondaryColor.B),
                MajorTickSize = 10,
                TextColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B),
                ExtraGridlineColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B),
                MajorGridlineColor = OxyColor.FromArgb(primaryColor.A, primaryColor.R, primaryColor.G, primaryColor.B),
                MinorTicklineColor = OxyColor.FromArgb(bodyColor.A, bodyColor.R, bodyColor.G, bodyColor.B)
            };

            // No axis keys are set, so OxyPlot pairs the series with the first left and bottom
            // axes.
            plotModel.Axes.Add(valueAxis);
            plotModel.Axes.Add(categoryAxis);

            // Only parameters[0] is read. GetInstance(new List<DataPoint> { new(0, 1), new(1, 3)
            // }) yields a line with two points. No argument, or a first argument that is not a
            // DataPoint sequence (such as a string), leaves the line empty.
            if (parameters.Length > 0)
            {
                if (parameters[0] is IEnumerable<DataPoint> points)
                {
                    // Points are copied one by one into the series, so later changes to the source
                    // sequence do not reach the plot.
                    foreach (var point in points)
                    {
                        line.Points.Add(point);
                    }
                }
            }

            // A new model per call matters because OxyPlot lets a PlotModel be attached to only
            // one view at a time.
            return plotModel;
        }
    }

}
