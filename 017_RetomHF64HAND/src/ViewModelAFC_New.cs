/*
 * Builds the OxyPlot model for the frequency-response chart, with three line series and five
 * draggable marker lines, and exposes it through ModelAFC_New with change notification. Two
 * horizontal markers (H1, H2) follow the level axis, and three vertical markers follow the
 * frequency axis. Each marker is grabbed with the left button and thickens while held. On every
 * move it redraws its label from its position and the axis title, then raises AnnotationChanged.
 * The Move_La flags are shared by all handlers, so a press on one marker is ignored while another
 * is being dragged.
 */
using OxyPlot;
using System;
using common_proc;

namespace RetomHF64_HAND
{
    public class ViewModelAFC_New:Observable
    {
        public double dddd
        {
            get;
            set;
        }

        public event EventHandler<EventArgs> PolosasChanged;
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            // Checking for null first lets the event be raised with no subscribers without a
            // NullReferenceException.
            if (PolosasChanged != null)
                PolosasChanged(this, e);
        }

        /// <summary>
        /// Raised from each marker's MouseMove after the new position and label are set, so
        /// listeners can read marker values while a drag is in progress.
        /// </summary>
        public event EventHandler<EventArgs> AnnotationChanged;
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            if (AnnotationChanged != null)
                AnnotationChanged(this, e);
        }

        OxyPlot.PlotModel modelAFC;
        /// <summary>
        /// One drag flag per marker, in order H1, H2, V1, V2 and the indigo line. A MouseDown
        /// starts a drag only when the other four flags are false.
        /// </summary>
        bool Move_La1;
        bool Move_La2;
        bool Move_La3;
        bool Move_La4;
        bool Move_La5;

        /// <summary>Index of the level (Y) axis in Axes, and of the H1 marker line on it in Annotations.</summary>
        public enum Graphics_Axis { Y = 0 }

        public ViewModelAFC_New()
        {
            var plotModel1 = new OxyPlot.PlotModel { Title = " ", Subtitle = "Спектр сигнала" };
            plotModel1.Axes.Add(new OxyPlot.Axes.LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.1, MaximumPadding = 0.1, MajorGridlineStyle = LineStyle.Solid, Title = "дБ" });
            plotModel1.Axes.Add(new OxyPlot.Axes.LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "Гц" });


            var plotModel = new OxyPlot.PlotModel { Title = " ", Subtitle = "График АЧХ" };
            // The left axis is added first, so it is Axes[0] and the bottom axis is Axes[1]. The
            // marker handlers read these positions for the label midpoint and unit text. The Keys
            // "y" and "x" are what the series name in YAxisKey.
            plotModel.Axes.Add(new OxyPlot.Axes.LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Key = "y", Title = "ось Y" });
            // Minimum = 0 pins the start of the frequency axis at zero, while the small paddings
            // only pad its upper end.
            plotModel.Axes.Add(new OxyPlot.Axes.LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.001, MaximumPadding = 0.01, Minimum = 0, MajorGridlineStyle = LineStyle.Solid, Key = "x", Title = "ось Х" });

            // The three series start empty. DataFieldX and DataFieldY map items exposing x and y
            // properties, and all three plot against the left axis through its key.
            var series1 = new LineSeries { Title = "", DataFieldX = "x", DataFieldY = "y", YAxisKey = "y", MarkerType = MarkerType.None };
            var series2 = new LineSeries { Title = "", DataFieldX = "x", DataFieldY = "y", YAxisKey = "y", MarkerType = MarkerType.None };


            var series3 = new LineSeries { Title = "", DataFieldX = "x", DataFieldY = "y", YAxisKey = "y", MarkerType = MarkerType.None };


            // Added in this order, so Series[0], Series[1] and Series[2] are series1, series2 and
            // series3.
            plotModel.Series.Add(series1);
            plotModel.Series.Add(series2);
            plotModel.Series.Add(series3);

            // H1 marker: a red horizontal line at level 0. TextLinePosition 0 puts its label at
            // the start of the line.
            var vaLaFast = new LineAnnotation
            {
                Type = LineAnnotationType.Horizontal,
                TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Left,
                Y = 0,
                Color = OxyColors.Red,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 0
            };
            // Accepts only the left button, and only when no other marker is held. Marking the
            // press handled makes OxyPlot send the following MouseMove and MouseUp to this
            // annotation. The fivefold stroke is the visual cue for a held marker.
            vaLaFast.MouseDown += (s, e) =>
            {
                if (e.ChangedButton == OxyPlot.OxyMouseButton.Left && (!(Move_La2 || Move_La3 || Move_La4 || Move_La5)))
                {
                    Move_La1 = true;
                    vaLaFast.StrokeThickness *= 5;
                    plotModel.RefreshPlot(false);
                    e.Handled = true;
                }
            };
            vaLaFast.MouseMove += (s, e) =>
            {
                // InverseTransform turns the screen point into data coordinates. Only Y is used,
                // so the horizontal line follows the cursor up and down.
                vaLaFast.Y = vaLaFast.InverseTransform(e.Position).Y;
                if (plotModel != null)
                {
                    if (plotModel.Axes != null && plotModel.Axes.Count > 0)
                    {
                        // With a level axis spanning -40 to 0 the midpoint is -20. A marker at -30
                        // gets Bottom alignment, and one at -10 gets Top.
                        var center = (plotModel.Axes[0].ActualMaximum + plotModel.Axes[0].ActualMinimum) / 2;
                        vaLaFast.TextVerticalAlignment = vaLaFast.Y < center ? OxyPlot.VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top; 
                        // The axis title becomes literal text in a custom numeric format, so Y =
                        // -12.3 with title "ось Y" reads "H1 -12.30 ось Y". Format characters such
                        // as 0 or # in a title would be read as placeholders.
                        vaLaFast.Text = string.Format("H1 {0}", vaLaFast.Y.ToString(string.Format("0.00 {0}", plotModel.Axes[0].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    plotModel.RefreshPlot(false);
                }
                
                e.Handled = true;
                
            };
            vaLaFast.MouseUp += (s, e) =>
            {
                Move_La1 = false;
                // Restores the stroke by undoing the factor of 5 applied in MouseDown. It assumes
                // the press was accepted there.
                vaLaFast.StrokeThickness /= 5;
                plotModel.RefreshPlot(false);
                e.Handled = true;
            };
            plotModel.Annotations.Add(vaLaFast);

            // H2 marker: a horizontal line in the default colour with its label at the right. Its
            // handlers repeat H1's but set Move_La2.
            var vaLaSlow = new LineAnnotation { Type = LineAnnotationType.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Right ,Y = 0 };
            vaLaSlow.MouseDown += (s, e) =>
            {
                if (e.ChangedButton == OxyPlot.OxyMouseButton.Left && (!(Move_La1 || Move_La3 || Move_La4 || Move_La5)))
                {
                    Move_La2 = true;
                    vaLaSlow.StrokeThickness *= 5;
                    plotModel.RefreshPlot(false);
                    e.Handled = true;
                }

            };
            vaLaSlow.MouseMove += (s, e) =>
            {
                vaLaSlow.Y = vaLaSlow.InverseTransform(e.Position).Y;
                if (plotModel != null)
                {
                    if (plotModel.Axes != null && plotModel.Axes.Count > 0)
                    {
                        var center = (plotModel.Axes[0].ActualMaximum + plotModel.Axes[0].ActualMinimum) / 2;
                        vaLaSlow.TextVerticalAlignment = vaLaSlow.Y < center ? OxyPlot.VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top;
                        vaLaSlow.Text = string.Format("H2 {0}", vaLaSlow.Y.ToString(string.Format("0.00 {0}", plotModel.Axes[0].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    plotModel.RefreshPlot(false);
                }
                e.Handled = true;
            };
            vaLaSlow.MouseUp += (s, e) =>
            {
                Move_La2 = false;
                vaLaSlow.StrokeThickness /= 5;
                plotModel.RefreshPlot(false);
                e.Handled = true;
            };
            plotModel.Annotations.Add(vaLaSlow);

            // V1 marker: a red vertical line on the frequency axis. Its handlers use X and Axes[1]
            // instead of Y and Axes[0].
            var vaLaAverage = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Left,
                TextVerticalAlignment = OxyPlot.VerticalTextAlign.Top,
                X = 0,
                Color = OxyColors.Red,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 0
            };
            vaLaAverage.MouseDown += (s, e) =>
            {
                if (e.ChangedButton == OxyPlot.OxyMouseButton.Left && (!(Move_La1 || Move_La2 || Move_La4 || Move_La5)))
                {
                    Move_La3 = true;
                    vaLaAverage.StrokeThickness *= 5;
                    plotModel.RefreshPlot(false);
                    e.Handled = true;
                }
            };
            vaLaAverage.MouseMove += (s, e) =>
            {
                vaLaAverage.X = vaLaAverage.InverseTransform(e.Position).X;
                if (plotModel != null)
                {
                    if (plotModel.Axes != null && plotModel.Axes.Count > 1)
                    {
                        var center = (plotModel.Axes[1].ActualMaximum + plotModel.Axes[1].ActualMinimum) / 2;
                        // Compares X against the midpoint of the frequency axis. On a 0–1000 range
                        // the midpoint is 500, so a marker at 700 gets Bottom alignment and one at
                        // 300 gets Top.
                        vaLaAverage.TextVerticalAlignment = vaLaAverage.X > center ? VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top;
                        // The format "0" rounds to whole units, so X = 1234.6 with title "ось Х"
                        // shows "V1 1235 ось Х".
                        vaLaAverage.Text = string.Format("V1 {0}", (vaLaAverage.X).ToString(string.Format("0 {0}", plotModel.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    plotModel.RefreshPlot(false);
                }
                e.Handled = true;
            };
            vaLaAverage.MouseUp += (s, e) =>
            {
                Move_La3 = false;
                vaLaAverage.StrokeThickness /= 5;
                plotModel.RefreshPlot(false);
                e.Handled = true;
            };
            plotModel.Annotations.Add(vaLaAverage);

            // TextLinePosition = 1 puts the label at the far end of the line, while the red markers
            // use 0 for the near end.
            var vaLa11 = new LineAnnotation { Type = LineAnnotationType.Vertical, TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Right, TextVerticalAlignment = OxyPlot.VerticalTextAlign.Top, X = 0, TextOrientation = AnnotationTextOrientation.AlongLine, TextLinePosition = 1};
            vaLa11.MouseDown += (s, e) =>
            {
                if (e.ChangedButton == OxyPlot.OxyMouseButton.Left && (!(Move_La1 || Move_La2 || Move_La3 || Move_La5)))
                {
                    Move_La4 = true;
                    vaLa11.StrokeThickness *= 5;
                    plotModel.RefreshPlot(false);
                    e.Handled = true;
                }

            };
            // Same drag logic as V1, with the label prefix V2 and the flag Move_La4.
            vaLa11.MouseMove += (s, e) =>
            {
                vaLa11.X = vaLa11.InverseTransform(e.Position).X;
                if (plotModel != null)
                {
                    if (plotModel.Axes != null && plotModel.Axes.Count > 1)
                    {
                        var center = (plotModel.Axes[1].ActualMaximum + plotModel.Axes[1].ActualMinimum) / 2;
                        vaLa11.TextVerticalAlignment = vaLa11.X > center ? VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top;
                        vaLa11.Text = string.Format("V2 {0}", (vaLa11.X).ToString(string.Format("0 {0}", plotModel.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    plotModel.RefreshPlot(false);
                }
                e.Handled = true;
            };
            vaLa11.MouseUp += (s, e) =>
            {
                Move_La4 = false;
                vaLa11.StrokeThickness /= 5;
                plotModel.RefreshPlot(false);
                e.Handled = true;
            };
            plotModel.Annotations.Add(vaLa11);

            // Indigo vertical marker. Its colour is reused by the two fixed lines added after it.
            var vaLa12 = new LineAnnotation { Type = LineAnnotationType.Vertical, TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Right, TextVerticalAlignment = OxyPlot.VerticalTextAlign.Top, X = 0, Color = OxyColors.Indigo, TextOrientation = AnnotationTextOrientation.AlongLine, TextLinePosition = 1 };
            vaLa12.MouseDown += (s, e) =>
            {
                if (e.ChangedButton == OxyPlot.OxyMouseButton.Left && (!(Move_La1 || Move_La2 || Move_La3|| Move_La4)))
                {
                    Move_La5 = true;
                    vaLa12.StrokeThickness *= 5;
                    plotModel.RefreshPlot(false);
                    e.Handled = true;
                }

            };
            vaLa12.MouseMove += (s, e) =>
            {
                vaLa12.X = vaLa12.InverseTransform(e.Position).X;
                if (plotModel != null)
                {
                    if (plotModel.Axes != null && plotModel.Axes.Count > 1)
                    {
                        var center = (plotModel.Axes[1].ActualMaximum + plotModel.Axes[1].ActualMinimum) / 2;
                        vaLa12.TextVerticalAlignment = vaLa12.X > center ? VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top;
                        // Unlike V1 and V2 the label has no prefix, so X = 250 reads "250 ось Х".
                        vaLa12.Text = string.Format("{0}", (vaLa12.X).ToString(string.Format("0 {0}", plotModel.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    plotModel.RefreshPlot(false);
                }
                e.Handled = true;
            };
            vaLa12.MouseUp += (s, e) =>
            {
                Move_La5 = false;
                vaLa12.StrokeThickness /= 5;
                plotModel.RefreshPlot(false);
                e.Handled = true;
            };
            plotModel.Annotations.Add(vaLa12);

            // Two more indigo vertical lines at X = 0 with no mouse handlers attached here.
            // Annotations therefore holds H1, H2, V1, V2, the indigo marker, lin_fa and lin_au at
            // indices 0 to 6.
            var lin_au = new LineAnnotation { Color = vaLa12.Color, Type = LineAnnotationType.Vertical, X = 0 };
            var lin_fa = new LineAnnotation { Color = vaLa12.Color, Type = LineAnnotationType.Vertical, X = 0 };
            plotModel.Annotations.Add(lin_fa);
            plotModel.Annotations.Add(lin_au);

            // Assigning through the property rather than the field raises the change notification
            // for ModelAFC_New.
            this.ModelAFC_New = plotModel;
        }

        public OxyPlot.PlotModel ModelAFC_New
        {
            get
            {
                return modelAFC;
            }
            set
            {
                // Reference comparison skips the notification when the same model instance is
                // assigned again.
                if (modelAFC != value)
                {
                    modelAFC = value;
                    RaisePropertyChanged(() => ModelAFC_New);
                }
            }
        }

        bool SaveToXmlFile()
        {
        return true;
        }
        /// <summary>
        /// Plain data holder with a label and three numeric values.
        /// </summary>
        public class Item
        {
            public string Label { get; set; }
            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }
    }
}
