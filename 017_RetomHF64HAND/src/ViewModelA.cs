/*
 * Builds an OxyPlot chart model with a level axis keyed "R", a frequency axis along the bottom and
 * a second left axis keyed "FI". Two line series are bound to those axes by key, and a horizontal
 * line annotation can be dragged with the mouse. The drag handlers capture the model and the
 * annotation in closures. Each drag step moves the line, relabels it with its value on the first
 * axis and raises AnnotationChanged. The finished model is published once through ModelA, which
 * notifies bound views.
 */
using System;
using OxyPlot;
using DrvRetHF64;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Input;
using common_proc;

namespace RetomHF64_HAND
{
    public class ViewModelA : Observable
    {

        PlotModel modelA;

        private bool SaveToXmlFile()
        {
            return true;
        }

        public double dddd { get; set; }

        public event EventHandler<EventArgs> PolosasChanged;

        /// <summary>
        /// Copies the delegate to a local first, so the null check and the call use the same
        /// reference even if a subscriber detaches in between.
        /// </summary>
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = PolosasChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<EventArgs> AnnotationChanged;

        /// <summary>
        /// Uses the same copy-then-invoke pattern, and is raised from the annotation's MouseMove
        /// handler on every drag step while the model has axes.
        /// </summary>
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = AnnotationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public ViewModelA()
        {
            var model = new PlotModel { Title = " ", Subtitle = "Анс" };
            
            model.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, MinimumPadding = 0.1, MaximumPadding = 0.1, MajorGridlineStyle = LineStyle.Solid, Title = "дБ" });
            model.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "Гц" });

            var tmpModel = new PlotModel { Title = " ", Subtitle = "А ФП" };

            // Key "R" is the key that lineAnc's YAxisKey names; because this axis is added first,
            // it is also Axes[0], the axis whose range and title the drag handler reads.
            tmpModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "дБ", Key = "R", StartPosition = 0.001, EndPosition = 1.0 });
            // Minimum = 0 pins the start of the frequency axis at zero, while the upper end still
            // autoscales with 1% padding.
            tmpModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom, MinimumPadding = 0.001, MaximumPadding = 0.01, Minimum = 0, MajorGridlineStyle = LineStyle.Solid, Title = "f, Гц" });
            tmpModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "φ, °", Key = "FI", StartPosition = 11110.0, EndPosition = 11110.001 });


            // When an ItemsSource is set, the series reads each item's F and R properties;
            // YAxisKey ties it to the axis keyed R instead of the default axis.
            var lineAnc = new LineSeries { Title = "Aнс", DataFieldX = "F", DataFieldY = "R", YAxisKey = "R", MarkerType = MarkerType.None, Color = OxyColors.Blue };
            // Plots F against FI on the separately keyed phase axis, so phase and level keep
            // independent scales.
            var lineFI = new LineSeries { Title = "φ", DataFieldX = "F", DataFieldY = "FI", YAxisKey = "FI", MarkerType = MarkerType.None, Color = OxyColors.Red };

            tmpModel.Series.Add(lineAnc);
            tmpModel.Series.Add(lineFI);

            LineAnnotation la = new LineAnnotation();
            la.Type = LineAnnotationType.Horizontal;
            la.Y = 0;
            la.MouseDown += (s, e) =>
            {
                // Only the left button starts a drag; other buttons leave the event unhandled.
                if (e.ChangedButton != OxyPlot.OxyMouseButton.Left)
                    return;
                // Thickens the line fivefold while it is held; MouseUp divides by 5, so a
                // thickness of 1 goes to 5 and back to 1.
                la.StrokeThickness *= 5;                                             
                tmpModel.RefreshPlot(false);
                // Marking the press as handled makes OxyPlot route the following MouseMove and
                // MouseUp events to this annotation.
                e.Handled = true;
            };
            la.MouseMove += (s, e) =>
            {                                                                               
                // InverseTransform turns the screen point into data coordinates; only Y is kept
                // because the line is horizontal.
                la.Y = la.InverseTransform(e.Position).Y;                               
                if (tmpModel != null)                                                   
                {
                    if (tmpModel.Axes != null && tmpModel.Axes.Count > 0)
                    {
                        // Takes the midpoint of the first axis's visible range; for a range of
                        // -40..0 it is -20, so a line at -30 gets Bottom alignment and a line at
                        // -10 gets Top.
                        var midValue = (tmpModel.Axes[0].ActualMaximum + tmpModel.Axes[0].ActualMinimum) / 2.0;
                        la.TextVerticalAlignment = (la.Y < midValue) ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The axis title becomes part of a custom numeric format, so -12.3456 with
                        // the title дБ shows "-12.35 дБ"; any format symbols in a title would be
                        // interpreted as format symbols.
                        la.Text = la.Y.ToString(String.Format("0.00 {0}", tmpModel.Axes[0].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    // RefreshPlot(false) redraws the plot without re-reading series data.
                    tmpModel.RefreshPlot(false);
                }
                e.Handled = true;            
            };

            la.MouseUp += (s, e) =>
            {
                la.StrokeThickness /= 5;
                tmpModel.RefreshPlot(false);
                e.Handled = true;
            };

            tmpModel.Annotations.Add(la);



            ModelA = tmpModel;
            }

        /// <summary>
        /// The setter raises PropertyChanged only when a different model instance is assigned; the
        /// constructor's assignment is what first hands the model to a bound view.
        /// </summary>
        public PlotModel ModelA
        {
            get
            {
                return modelA;
            }
            set
            {
                if (modelA != value)
                {
                    modelA = value;
                    RaisePropertyChanged(() => ModelA);
                }
            }
        }



        public class Item
        {
            public string Label { get; set; }
            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }

    }
}
