/*
 * Sets up an OxyPlot model with a left and a bottom linear axis, three untitled line series and a
 * horizontal line annotation that can be dragged. A left-button press thickens the line and
 * captures the mouse. Moving relabels the line with its value on the first axis and raises
 * AnnotationChanged. Releasing restores the line's thickness. The model is exposed through
 * ModelФП_Zвх with change notification.
 */
using System;
using OxyPlot;
using DrvRetHF64;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Threading;
using common_proc;

namespace RetomHF64_HAND
{
    public class ViewModelФП_Zвх : Observable
    {

        PlotModel modelФП_Zвх;

        private bool SaveToXmlFile()
        {
            return true;
        }

        public double dddd { get; set; }

        public event EventHandler<EventArgs> PolosasChanged;

        /// <summary>
        /// Copies the delegate to a local so the null check and the invocation see the same
        /// subscriber list.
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
        /// Raised on every drag step of the annotation, after its text has been updated.
        /// </summary>
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = AnnotationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public ViewModelФП_Zвх()
        {
            var model = new PlotModel { Title = " ", Subtitle = "Спектр сигнала" };
            
            model.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, MinimumPadding = 0.1, MaximumPadding = 0.1, MajorGridlineStyle = LineStyle.Solid, Title = "дБ" });
            model.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "Гц" });


            var tmpModel = new PlotModel { Title = " ", Subtitle = "График Zвх" };

            tmpModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "ось Y" });
            // Minimum = 0 fixes the start of the horizontal axis at zero; only the upper end
            // autoscales.
            tmpModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom, MinimumPadding = 0.001, MaximumPadding = 0.01, Minimum = 0, MajorGridlineStyle = LineStyle.Solid, Title = "ось Х" });


            // No axis keys are set, so each series plots against the model's default horizontal
            // and vertical axes.
            var line1 = new LineSeries { Title = "", MarkerType = MarkerType.None };
            var line2 = new LineSeries { Title = "", MarkerType = MarkerType.None };
            var line3 = new LineSeries { Title = "", MarkerType = MarkerType.None };


            tmpModel.Series.Add(line1);
            tmpModel.Series.Add(line2);
            tmpModel.Series.Add(line3);


            LineAnnotation la = new LineAnnotation();
            la.Type = LineAnnotationType.Horizontal;
            la.Y = 0;
            la.MouseDown += (s, e) =>
            {
                // Right or middle presses return without handling, so they never start a drag.
                if (e.ChangedButton != OxyPlot.OxyMouseButton.Left)
                    return;
                la.StrokeThickness *= 5;
                tmpModel.RefreshPlot(false);
                // Handling the press routes the subsequent move and release events to this
                // annotation.
                e.Handled = true;
            };
            la.MouseMove += (s, e) =>
            {
                // Converts the pointer's screen position to a data value on the vertical axis, and
                // the line follows it.
                la.Y = la.InverseTransform(e.Position).Y;
                if (tmpModel != null)
                {
                    if (tmpModel.Axes != null && tmpModel.Axes.Count > 0)
                    {
                        // For a visible range of 0..100 the midpoint is 50; a line at 30 puts its
                        // text Bottom-aligned and a line at 70 Top-aligned.
                        var midValue = (tmpModel.Axes[0].ActualMaximum + tmpModel.Axes[0].ActualMinimum) / 2.0;
                        la.TextVerticalAlignment = (la.Y < midValue) ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The title "ось Y" becomes literal text after the number, so 42.5
                        // displays as "42.50 ось Y".
                        la.Text = la.Y.ToString(String.Format("0.00 {0}", tmpModel.Axes[0].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpModel.RefreshPlot(false);
                }
                e.Handled = true;
            };

            la.MouseUp += (s, e) =>
            {
                // Divides by the same factor of 5 applied on press, restoring the original stroke
                // width.
                la.StrokeThickness /= 5;
                tmpModel.RefreshPlot(false);
                e.Handled = true;
            };

            tmpModel.Annotations.Add(la);



            ModelФП_Zвх = tmpModel;
            }

        /// <summary>
        /// Assigning the same instance again raises no notification; only a new model triggers
        /// PropertyChanged.
        /// </summary>
        public PlotModel ModelФП_Zвх
        {
            get
            {
                return modelФП_Zвх;
            }
            set
            {
                if (modelФП_Zвх != value)
                {
                    modelФП_Zвх = value;
                    RaisePropertyChanged(() => ModelФП_Zвх);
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
