/*
 * Sets up an OxyPlot time-domain plot of volts against milliseconds, with five line series and
 * four draggable cursor lines, and exposes it through the ModelOscil_ch36 property. The
 * constructor builds the plot, wires mouse press, move and release handlers to each cursor, and
 * then assigns the model through the property setter, which raises a property-change notification.
 * The four Move_La flags are shared by all cursor handlers, so a cursor can only be grabbed while
 * no other cursor is held. Each cursor move updates that cursor's label text and raises
 * AnnotationChanged.
 */
using System;
using System.Linq.Expressions;
using OxyPlot;
using common_proc;
using R64_ANKA_AVPA_PRM;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// View model whose output is the plot model; the property setter uses RaisePropertyChanged
    /// from the Observable base.
    /// </summary>
    public class ViewModelOscil_ch36 : Observable
    {
        private PlotModel modelOscil_ch36;

        /// <summary>
        /// Drag flags, one per cursor line. Each is set on a left-button press and cleared on
        /// release, and the press handlers of the other cursors check it.
        /// </summary>
        private bool Move_La1 = false;
        private bool Move_La2 = false;
        private bool Move_La3 = false;
        private bool Move_La4 = false;

        public double dddd { get; set; }
        public event EventHandler<EventArgs> PolosasChanged;
        /// <summary>
        /// The delegate is copied to a local before the null test, so a subscriber removed between
        /// the test and the call cannot lead to invoking null.
        /// </summary>
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = PolosasChanged;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<EventArgs> AnnotationChanged;
        /// <summary>
        /// Raised on every cursor move after that cursor's label text has been rewritten, so
        /// subscribers see the new position text.
        /// </summary>
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = AnnotationChanged;
            if (handler != null) handler(this, e);
        }

        public ViewModelOscil_ch36()
        {
            var modelSpectr = new PlotModel { Title = " ", Subtitle = "Спектр сигнала" };
            modelSpectr.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0.1,
                MaximumPadding = 0.1,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "дБ"
            });
            modelSpectr.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "Гц"
            });

            var sa = new LineSeries { Title = "спектр" };
            var sb = new LineSeries { Title = "", InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline };
            var s1 = new LineSeries { Title = "", InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline };
            var s2 = new LineSeries { Title = "", InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline };
            var s3 = new LineSeries { Title = "", InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline };

            var tmpO = new PlotModel { Title = @"   ", Subtitle = @"сигнал с Гн3-Гн5 'Огр'" };

            var s1_1 = new LineSeries { Title = "Вход АЦП 1" };


            // The vertical axis is fixed from -7 to 7 volts and is added first, so it becomes
            // Axes[0]; the horizontal cursors read their midpoint and unit title from it.
            tmpO.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Minimum = -7,
                Maximum = 7,
                Title = "В"
            });
            // Added second, so it becomes Axes[1], the axis the vertical cursors use; Minimum 0
            // with Maximum NaN leaves the upper end to be found from the data.
            tmpO.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                MinimumPadding = 0.001,
                MaximumPadding = 0.01,
                MajorGridlineStyle = LineStyle.Solid,
                Maximum = double.NaN,
                Minimum = 0,
                Title = "мс"
            });
            // The raw input series is added first, followed by the four spline-interpolated
            // series.
            tmpO.Series.Add(s1_1);

            tmpO.Series.Add(sb);
            tmpO.Series.Add(s1);
            tmpO.Series.Add(s2);
            tmpO.Series.Add(s3);

            // First horizontal cursor, drawn in red, with its label placed at the start of the
            // line.
            var la1 = new LineAnnotation
            {
                Type = LineAnnotationType.Horizontal,
                TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Left,
                Y = 0,
                Color = OxyColors.Red,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 0
            };
            // A drag starts only on the left button and only when no other cursor is held. The
            // stroke is made five times thicker until release, and the event is marked handled.
            la1.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left || Move_La2 || Move_La3 || Move_La4) return;
                Move_La1 = true;
                la1.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);

                e.Handled = true;
            };
            la1.MouseMove += (s, e) =>
            {
                // The mouse position is converted to data coordinates and only Y is kept, so the
                // line follows the pointer vertically.
                la1.Y = la1.InverseTransform(e.Position).Y;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 0)
                    {
                        // z is the middle of the visible voltage range. With the axis at -7 to 7
                        // it is 0, so a cursor at 3.1 gets its text aligned Top and one at -2 gets
                        // Bottom.
                        double z = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum) / 2;
                        la1.TextVerticalAlignment = la1.Y < z ? OxyPlot.VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top;
                        // The axis title is placed inside the custom numeric format string, so Y =
                        // 3.1 becomes "H1 3.10 В".
                        la1.Text = String.Format("H1 {0}", la1.Y.ToString(String.Format("0.00 {0}", tmpO.Axes[0].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }

                e.Handled = true;
            };

            // Ends the drag and divides the thickness by five, undoing the multiplication done on
            // press.
            la1.MouseUp += (s, e) =>
            {
                Move_La1 = false;
                la1.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            tmpO.Annotations.Add(la1);

            var la2 = new LineAnnotation
            {
                Type = LineAnnotationType.Horizontal,
                TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Right,
                Y = 0,
            };
            // Second horizontal cursor in the default colour. Its label sits on the right and
            // reads "H2 ..."; otherwise it behaves like the first one, with its press blocked by
            // flags 1, 3 and 4.
            la2.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left || Move_La1 || Move_La3 || Move_La4) return;
                Move_La2 = true;
                la2.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);

                e.Handled = true;
            };
            la2.MouseMove += (s, e) =>
            {
                la2.Y = la2.InverseTransform(e.Position).Y;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 0)
                    {
                        double z = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum ) / 2;
                        la2.TextVerticalAlignment = la2.Y < z ? OxyPlot.VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top;
                        la2.Text = String.Format("H2 {0}", la2.Y.ToString(String.Format("0.00 {0}", tmpO.Axes[0].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };

            la2.MouseUp += (s, e) =>
            {
                Move_La2 = false;
                la2.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            tmpO.Annotations.Add(la2);

            //-------------------3------------
            var la3 = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Left,
                TextVerticalAlignment = OxyPlot.VerticalTextAlign.Top,
                X = 0,
                Color = OxyColors.Red,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 0
            };
            // First vertical cursor, drawn in red. It moves along the time axis and takes its
            // midpoint and unit title from Axes[1], which is why its move handler requires at
            // least two axes.
            la3.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left || Move_La1 || Move_La2 || Move_La4) return;
                Move_La3 = true;
                la3.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);

                e.Handled = true;
            };
            la3.MouseMove += (s, e) =>
            {
                // Only X is taken from the pointer, so this line moves horizontally.
                la3.X = la3.InverseTransform(e.Position).X;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 1)
                    {
                        double z = (tmpO.Axes[1].ActualMaximum + tmpO.Axes[1].ActualMinimum) / 2;
                        // The comparison is reversed relative to the horizontal cursors: a cursor
                        // right of the middle of the time range gets Bottom alignment. With the
                        // axis showing 0 to 20 ms, z is 10, so X = 12.5 gives Bottom and the label
                        // "V1 12.50 мс".
                        la3.TextVerticalAlignment = la3.X > z ? OxyPlot.VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top;
                        la3.Text = String.Format("V1 {0}", la3.X.ToString(String.Format("0.00 {0}", tmpO.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }

                e.Handled = true;
            };

            la3.MouseUp += (s, e) =>
            {
                Move_La3 = false;
                la3.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            tmpO.Annotations.Add(la3);

            //-------------------4------------
            var la4 = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = OxyPlot.HorizontalTextAlign.Right,
                TextVerticalAlignment = OxyPlot.VerticalTextAlign.Top,
                X = 0,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 1
            };
            // Second vertical cursor in the default colour. TextLinePosition 1 puts its label at
            // the far end of the line, reading "V2 ...". Its press is blocked while any of the
            // other three flags is set.
            la4.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left || Move_La1 || Move_La2 || Move_La3) return;
                Move_La4 = true;
                la4.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);

                e.Handled = true;
            };
            la4.MouseMove += (s, e) =>
            {
                la4.X = la4.InverseTransform(e.Position).X;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 1)
                    {
                        double z = (tmpO.Axes[1].ActualMaximum + tmpO.Axes[1].ActualMinimum) / 2;
                        la4.TextVerticalAlignment = la4.X > z ? OxyPlot.VerticalTextAlign.Bottom : OxyPlot.VerticalTextAlign.Top;
                        la4.Text = String.Format("V2 {0}", la4.X.ToString(String.Format("0.00 {0}", tmpO.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());

                    }
                    tmpO.RefreshPlot(false);
                }

                e.Handled = true;
            };

            la4.MouseUp += (s, e) =>
            {
                Move_La4 = false;
                la4.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            tmpO.Annotations.Add(la4);

            // Assigned through the property so that the change notification fires; the handlers
            // above keep referring to tmpO, which is the same object.
            ModelOscil_ch36 = tmpO;
        }

        //------------------------------------------

        public PlotModel ModelOscil_ch36
        {

            get { return this.modelOscil_ch36; }
            set
            {
                // A notification is raised only when a different model instance is assigned.
                // Assigning the current one again does nothing.
                if (this.modelOscil_ch36 != value)
                {
                    this.modelOscil_ch36 = value;
                    base.RaisePropertyChanged(() => this.ModelOscil_ch36);
                }
            }
        }
        /// <summary>
        /// Holds a label and three numeric values and has no behaviour of its own.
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
