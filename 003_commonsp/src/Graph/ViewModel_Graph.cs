/*
 * Builds an OxyPlot chart model with a left value axis, a bottom axis starting at 0, three empty
 * line series and one horizontal line at Y = 0 that the user drags. A drag is a cycle kept in one
 * captured flag: left-button down thickens the line and arms the flag, move converts the pointer
 * to a Y value and relabels the line, up disarms it and restores the thickness. When the value
 * axis range changes, ChangeYAxe pulls the line back to mid-range if it falls outside. Model
 * notifies bindings through Observable, and AnnotationChanged reports each drag step.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using OxyPlot;
using common_proc;
using proc_func_const;

namespace common_sp.Graph
{
    public class ViewModel_Graph : Observable
    {
        public class Item
        {
            public string Label { get; set; }
            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }

        private bool SaveToXmlFile() { return true; } // SaveToXmlFile

        public double dddd { get; set; }

        private OxyPlot.PlotModel model;

        public ViewModel_Graph()
        {
            var tmpO = new OxyPlot.PlotModel { Title = " ", Subtitle = "График" };
            var ay = new OxyPlot.Axes.LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "ось Y" };
            // Added first, so every Axes[0] below refers to this value axis.
            tmpO.Axes.Add(ay);
            var ax = new OxyPlot.Axes.LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.001, MaximumPadding = 0.01, Minimum = 0, MajorGridlineStyle = LineStyle.Solid, Title = "ось Х" };
            tmpO.Axes.Add(ax);
            OxyPlot.Series.LineSeries series = new OxyPlot.Series.LineSeries { Title = "", MarkerType = MarkerType.None };
            LineSeries series1 = new OxyPlot.Series.LineSeries { Title = "", MarkerType = MarkerType.None };
            LineSeries series2 = new OxyPlot.Series.LineSeries { Title = "", MarkerType = MarkerType.None };
            tmpO.Series.Add(series);
            tmpO.Series.Add(series1);
            tmpO.Series.Add(series2);

            var la = new OxyPlot.Annotations.LineAnnotation() { Type = LineAnnotationType.Horizontal, Y = 0 };

            // Captured by all three handlers below; it is the only drag state, and each
            // ViewModel_Graph has its own.
            bool downP = false;

            la.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left) return;
                Console.WriteLine($"{Model.Subtitle} MouseDown {la.Y.ToString()} e.POS x={e.Position.X.ToString()} y={e.Position.Y.ToString()}");
                // The fivefold thickening marks the line as grabbed; MouseUp divides by 5 to undo
                // it.
                la.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);
                downP = true;
                // Marking the press handled keeps the plot from processing it further.
                e.Handled = true;
            };
            la.MouseMove += (s, e) =>
            {
                if (!downP)
                {
                    Console.WriteLine($"----{Model.Subtitle} MouseMove - но MouseDown -- e.POS x={e.Position.X.ToString()} y={e.Position.Y.ToString()}");
                    return;
                }

                // A point is skipped only when both screen coordinates are negative; a negative X
                // alone still moves the line.
                if (e.Position.X < 0)
                {
                    if (e.Position.Y < 0)
                    {
                        Console.WriteLine($"----{Model.Subtitle} MouseMove --- e.POS x={e.Position.X.ToString()} y={e.Position.Y.ToString()}");
                        return;
                    }
                }
                // InverseTransform maps the screen point to data coordinates; only Y is kept
                // because the line is horizontal.
                la.Y = la.InverseTransform(e.Position).Y;

                Console.WriteLine($"{Model.Subtitle} MouseMove {la.Y.ToString()} e.POS x={e.Position.X.ToString()} y={e.Position.Y.ToString()}");
                if (tmpO != null)
                {
                    if (tmpO.Axes != null)
                    {
                        if (tmpO.Axes.Count > 0)
                        {
                            // Midpoint of the value axis: a range of 0..10 gives 5, so a line at 3
                            // gets Bottom alignment and one at 7 gets Top.
                            var middle = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum) / 2;
                            la.TextVerticalAlignment = la.Y < middle
                                ? VerticalTextAlign.Bottom
                                : VerticalTextAlign.Top;


                            // The axis title is embedded in the custom format string as literal
                            // text, so Y = 1.234 with title "ось Y" gives "1.23 ось Y", with the
                            // decimal separator taken from the current culture.
                            la.Text = la.Y.ToString(string.Format("0.00 {0}", tmpO.Axes[0].Title));

                            // Raised on every move step while dragging, not only when the button
                            // is released.
                            OnAnnotationChanged(new EventArgs());
                        }
                    }
                    // Passing false redraws the moved line without updating the series data.
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };
            la.MouseUp += (s, e) =>
            {
                // Disarms the drag and divides the thickness by 5, undoing the change made in
                // MouseDown.
                downP = false;
                la.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };

            tmpO.Annotations.Add(la);

            // Assigned through the property so PropertyChanged fires before the code below reads
            // Model.
            this.Model = tmpO;

            if (Model.Annotations != null)
            {
                if (Model.Annotations.Count > 0)
                {
                    // Subscribed only after Model is set, because ChangeYAxe reads this.Model.
                    Model.Axes[0].AxisChanged += ChangeYAxe;
                    // Gives the line its starting label, "0.00 ось Y" for Y = 0, before any drag.
                    Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation) (Model.Annotations[0])).Y.ToString(string.Format("0.00 {0}", Model.Axes[0].Title));
                    ((OxyPlot.Annotations.LineAnnotation) (Model.Annotations[0])).MouseMove += OnMoveLine;
                }
            }
        }

        /// <summary>
        /// Added as a second MouseMove handler after the drag lambda; it logs the current label on
        /// every move that reaches it, so outside a drag it shows the last label set.
        /// </summary>
        private void OnMoveLine(object sender, OxyMouseEventArgs e)
        {
            if (Model.Annotations != null)
            {
                if (Model.Annotations.Count > 0)
                {
                    Console.WriteLine(Model.Subtitle + " Позиция Y =  " + Model.Annotations[0].Text);
                }
            }

            e.Handled = true;
        }

        public event EventHandler<EventArgs> PolosasChanged;

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe between the null check and
        /// the call cannot leave it null.
        /// </summary>
        protected virtual void OnPolosasChanged(EventArgs e) { EventHandler<EventArgs> handler = PolosasChanged; if (handler != null) { handler(this, e); } }

        public event EventHandler<EventArgs> AnnotationChanged;

        protected virtual void OnAnnotationChanged(EventArgs e) { EventHandler<EventArgs> handler = AnnotationChanged; if (handler != null) { handler(this, e); } }

        void ChangeYAxe(object sender, AxisChangedEventArgs e)
        {
            if (Model != null)
            {
                if (Model.Annotations != null)
                {
                    if (Model.Annotations.Count > 0)
                    {
                        // Example: with the line at 12 and the axis now spanning 0..10, the line
                        // moves to 5 and is relabelled; a line inside the range is left alone.
                        if (((OxyPlot.Annotations.LineAnnotation) (Model.Annotations[0])).Y > Model.Axes[0].ActualMaximum || ((OxyPlot.Annotations.LineAnnotation) (Model.Annotations[0])).Y < Model.Axes[0].ActualMinimum)
                        {
                            ((OxyPlot.Annotations.LineAnnotation) (Model.Annotations[0])).Y = (Model.Axes[0].ActualMaximum + Model.Axes[0].ActualMinimum) / 2;
                            Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)(Model.Annotations[0])).Y.ToString(string.Format("0.00 {0}", Model.Axes[0].Title));
                        }
                    }
                }
            }
        }

        public OxyPlot.PlotModel Model
        {
            get
            {
                return this.model;
            }
            set
            {
                // PropertyChanged is raised only when a different instance is assigned.
                if (this.model != value)
                {
                    this.model = value;
                    this.RaisePropertyChanged(() => this.Model);
                }
            }
        }
    }
}
