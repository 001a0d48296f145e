/*
 * Builds an OxyPlot frequency-response chart with three empty line series and four draggable
 * cursor lines, and publishes it through the bindable ModelAFC property. Two horizontal cursors
 * read values on the left axis, and two vertical cursors read values on the bottom axis. Dragging
 * a cursor rewrites its label, refreshes the plot and raises AnnotationChanged, so listeners can
 * re-read the cursor positions. The four Move_La flags are shared by all the handlers, so a press
 * on one cursor is refused while another is being dragged.
 */
using System;
using System.Windows;
using OxyPlot;
using proc_func_const;
using common_proc;

namespace RetomHF64_HAND
{
    public class ViewModelAFC : Observable
    {
        private PlotModel modelAFC;
        /// <summary>
        /// Each flag is set on a left-button press of its own cursor and cleared on release; every
        /// MouseDown handler checks the other three flags, so only one cursor is dragged at a time.
        /// </summary>
        bool Move_La1 = false;
        bool Move_La2 = false;
        bool Move_La3 = false;
        bool Move_La4 = false;
        public double dddd
        {
            get;set;
        }

        public event EventHandler<EventArgs> PolosasChanged;
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler<EventArgs> handler = PolosasChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised on each drag step of any cursor once its Text has been updated, provided the plot
        /// has the axis that cursor reads.
        /// </summary>
        public event EventHandler<EventArgs> AnnotationChanged;
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = AnnotationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        private bool SaveToXmlFile()
        {
            return true;
        }
        public ViewModelAFC()
        {
            var model_AFC = new PlotModel { Title = " ", Subtitle = "Спектр сигнала" };

            model_AFC.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.1, MaximumPadding = 0.1, MajorGridlineStyle = LineStyle.Solid, Title = "дБ" });
            model_AFC.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "Гц" });


            // The left axis (index 0) is read by the horizontal cursors and the bottom axis (index
            // 1) by the vertical ones, so the order of these Add calls fixes those indexes; the
            // bottom axis starts at 0.
            var model = new PlotModel { Title = " ", Subtitle = "График АЧХ" };
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "ось Y" });
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.001, MaximumPadding = 0.01, Minimum = 0, MajorGridlineStyle = LineStyle.Solid, Title = "ось Х" });
            var series1 = new LineSeries { Title = "", MarkerType = MarkerType.None };
            var series2 = new LineSeries { Title = "", MarkerType = MarkerType.None };
            var series3 = new LineSeries { Title = "", MarkerType = MarkerType.None };

            model.Series.Add(series1);
            model.Series.Add(series2);
            model.Series.Add(series3);

            var la1 = new LineAnnotation() { Type = LineAnnotationType.Horizontal, TextHorizontalAlignment = HorizontalTextAlign.Left, Y = 0, Color = OxyColors.Red, TextOrientation = AnnotationTextOrientation.AlongLine, TextLinePosition = 0 };

            // Only the left button starts a drag, and only when no other cursor is flagged as
            // moving. A refused press leaves e.Handled false, so OxyPlot does not route the
            // following moves and release to this line. While held, the line is drawn five times
            // thicker.
            la1.MouseDown += new EventHandler<OxyMouseDownEventArgs>((s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left) return;
                if (Move_La2 || Move_La3 || Move_La4) return;
                Move_La1 = true;
                la1.StrokeThickness *= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });          

            la1.MouseMove += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                // InverseTransform turns the screen position into data coordinates, so the cursor
                // follows the pointer along the left axis. Move_La1 is not checked here because
                // OxyPlot only sends moves to the element that handled the press.
                la1.Y = la1.InverseTransform(e.Position).Y;

                if (model != null)
                {
                    if (model.Axes != null && model.Axes.Count > 0)
                    {
                        // The label alignment switches at the middle of the visible range: with
                        // the axis showing 0 to 10 the middle is 5, so Y = 3 gets Bottom alignment
                        // and Y = 7 gets Top.
                        double middle = ((model.Axes[0].ActualMaximum + model.Axes[0].ActualMinimum) / 2);
                        la1.TextVerticalAlignment = la1.Y < middle ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The axis title becomes part of a custom numeric format, so Y = 3.456
                        // with title "ось Y" gives "H1 3.46 ось Y" in the current culture; title
                        // characters that are format symbols, such as 0, #, % or E, would change
                        // the number instead of appearing as text.
                        la1.Text = String.Format("H1 {0}", la1.Y.ToString(String.Format("0.00 {0}", model.Axes[0].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    model.RefreshPlot(false);
                }
                e.Handled = true;
            });
            la1.MouseUp += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                // Dividing by 5 restores the thickness the line had before the press.
                Move_La1 = false;
                la1.StrokeThickness /= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });
            model.Annotations.Add(la1);

            // Second horizontal cursor, in the default color with right-aligned text; its handlers
            // mirror la1 but use their own flag and an "H2" label.
            var la2 = new LineAnnotation() { Type = LineAnnotationType.Horizontal, TextHorizontalAlignment = HorizontalTextAlign.Right, Y = 0 };

            la2.MouseDown += new EventHandler<OxyMouseDownEventArgs>((s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left) return;
                if (Move_La1 || Move_La3 || Move_La4) return;
                Move_La2 = true;
                la2.StrokeThickness *= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });

            la2.MouseMove += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                la2.Y = la2.InverseTransform(e.Position).Y;

                if (model != null)
                {
                    if (model.Axes != null && model.Axes.Count > 0)
                    {
                        double middle = ((model.Axes[0].ActualMaximum + model.Axes[0].ActualMinimum) / 2);
                        la2.TextVerticalAlignment = la2.Y < middle ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la2.Text = String.Format("H2 {0}", la2.Y.ToString(String.Format("0.00 {0}", model.Axes[0].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    model.RefreshPlot(false);
                }
                e.Handled = true;
            });
            la2.MouseUp += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                Move_La2 = false;
                la2.StrokeThickness /= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });
            model.Annotations.Add(la2);

            // Vertical cursors move along the bottom axis (index 1), so their move handlers need
            // at least two axes and read X instead of Y.
            var la3 = new LineAnnotation() { Type = LineAnnotationType.Vertical, TextHorizontalAlignment = HorizontalTextAlign.Left, TextVerticalAlignment = VerticalTextAlign.Top, X = 0, Color = OxyColors.Red, TextOrientation = AnnotationTextOrientation.AlongLine, TextLinePosition = 0};


            la3.MouseDown += new EventHandler<OxyMouseDownEventArgs>((s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left) return;
                if (Move_La1 || Move_La2 || Move_La4) return;
                Move_La3 = true;
                la3.StrokeThickness *= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });          

            la3.MouseMove += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                la3.X = la3.InverseTransform(e.Position).X;

                if (model != null)
                {
                    if (model.Axes != null && model.Axes.Count > 1)
                    {
                        double middle = ((model.Axes[1].ActualMaximum + model.Axes[1].ActualMinimum) / 2);
                        // For vertical cursors the comparison is reversed: with the bottom axis
                        // showing 0 to 1000, X = 800 is past the middle of 500 and gets Bottom
                        // alignment, while X = 200 gets Top.
                        la3.TextVerticalAlignment = la3.X > middle ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la3.Text = String.Format("V1 {0}", la3.X.ToString(String.Format("0.00 {0}", model.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    model.RefreshPlot(false);
                }
                e.Handled = true;
            });
            la3.MouseUp += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                Move_La3 = false;
                la3.StrokeThickness /= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });
            model.Annotations.Add(la3);

            // Second vertical cursor: default color, with its text at the far end of the line
            // (TextLinePosition 1) rather than the start, labelled "V2".
            var la4 = new LineAnnotation() { Type = LineAnnotationType.Vertical, TextHorizontalAlignment = HorizontalTextAlign.Right, TextVerticalAlignment = VerticalTextAlign.Top, X = 0, TextOrientation = AnnotationTextOrientation.AlongLine, TextLinePosition = 1 };

            la4.MouseDown += new EventHandler<OxyMouseDownEventArgs>((s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left) return;
                if (Move_La1 || Move_La2 || Move_La3) return;
                Move_La4 = true;
                la4.StrokeThickness *= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });

            la4.MouseMove += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                la4.X = la4.InverseTransform(e.Position).X;

                if (model != null)
                {
                    if (model.Axes != null && model.Axes.Count > 1)
                    {
                        double middle = ((model.Axes[1].ActualMaximum + model.Axes[1].ActualMinimum) / 2);
                        la4.TextVerticalAlignment = la4.X > middle ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la4.Text = String.Format("V2 {0}", la4.X.ToString(String.Format("0.00 {0}", model.Axes[1].Title)));
                        OnAnnotationChanged(new EventArgs());
                    }
                    model.RefreshPlot(false);
                }
                e.Handled = true;
            });
            la4.MouseUp += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                Move_La4 = false;
                la4.StrokeThickness /= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });
            model.Annotations.Add(la4);

            ModelAFC = model;
        }

        /// <summary>
        /// Plain holder for a label and three numeric values.
        /// </summary>
        public class Item
        {
            public string Label { get; set; }
            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }

        /// <summary>
        /// PropertyChanged is raised only when a different PlotModel instance is assigned; changes
        /// inside the model do not notify, and the handlers show them through RefreshPlot instead.
        /// </summary>
        public PlotModel ModelAFC
        {
            get { return modelAFC; }
            set
            {
                if (modelAFC != value)
                {
                    modelAFC = value;
                    this.RaisePropertyChanged(() => this.ModelAFC);
                }
            }
        }

    }
}
