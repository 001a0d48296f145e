/*
 * Builds the transformer frequency-response chart and exposes it through the bindable Model
 * property. The chart has a left value axis, a bottom axis with hard pan and zoom limits taken
 * from the generator frequency constants, three empty line series and two draggable horizontal
 * cursor lines. Dragging a cursor moves it to the pointer's left-axis value, rewrites its label
 * and raises AnnotationChanged. Unlike the four-cursor chart, nothing stops both cursors from
 * being grabbed, and the labels carry no prefix.
 */
using System;
using System.Windows;
using OxyPlot;
using proc_func_const;
using common_proc;

namespace RetomHF64_HAND
{
    public partial class ViewModel_AFC_T : Observable
    {
        #region Конструктор - строит часть осей этих графиков и назначает обработчики событий для элементов

        /// <summary>
        /// Backing field for Model. Inside the constructor a local of the same name hides it, so
        /// the handlers capture the local PlotModel, and the field is set only through the Model
        /// property at the end.
        /// </summary>
        private PlotModel model;
        private bool SaveToXmlFile()
        {
            return true;
        }

        public event EventHandler<EventArgs> PolosasChanged;
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = PolosasChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<EventArgs> AnnotationChanged;
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            // The delegate is copied to a local before the null test, so an unsubscribe between
            // the check and the call cannot invoke null.
            EventHandler<EventArgs> handler = AnnotationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public ViewModel_AFC_T()
        {
            var model = new PlotModel { Title = " ", Subtitle = "График АЧХ трансформатора" };
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "ось Y" });
            // AbsoluteMaximum and AbsoluteMinimum limit how far the user can pan or zoom: to 20%
            // above the generator maximum, and down to the generator minimum divided by 1.1, which
            // is about 9% below it.
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.001, MaximumPadding = 0.01, Minimum = 0, AbsoluteMaximum = (proc_func_const.Constants.MAX_FREQ_GEN_1*(1.2)), AbsoluteMinimum=(proc_func_const.Constants.MIN_FREQ_GEN_1/(1.1)), MajorGridlineStyle = LineStyle.Solid, Title = "ось Х" }); ;
            var series1 = new LineSeries { Title = "", MarkerType = MarkerType.None };
            var series2 = new LineSeries { Title = "", MarkerType = MarkerType.None };
            var series3 = new LineSeries { Title = "", MarkerType = MarkerType.None };

            model.Series.Add(series1);
            model.Series.Add(series2);
            model.Series.Add(series3);

            var la1 = new LineAnnotation() { Type = LineAnnotationType.Horizontal, Y = 0 };

            // Any left press grabs the cursor and makes it five times thicker, with no check of
            // the other cursor. Setting e.Handled makes OxyPlot send the following moves and the
            // release to this line.
            la1.MouseDown += new EventHandler<OxyMouseDownEventArgs>((s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left) return;
                la1.StrokeThickness *= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });

            la1.MouseMove += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                la1.Y = la1.InverseTransform(e.Position).Y;

                if (model != null)
                {
                    if (model.Axes != null && model.Axes.Count > 0)
                    {
                        double middle = ((model.Axes[0].ActualMaximum + model.Axes[0].ActualMinimum) / 2);
                        la1.TextVerticalAlignment = la1.Y < middle ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The label is just the value in a custom numeric format built from the
                        // axis title; for example, Y = 2.5 with title "ось Y" gives "2.50 ось Y".
                        la1.Text = la1.Y.ToString(String.Format("0.00 {0}", model.Axes[0].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    model.RefreshPlot(false);
                }
                e.Handled = true;
            });

            la1.MouseUp += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                // Dividing by 5 restores the width the line had before the press.
                la1.StrokeThickness /= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });

            var la2 = new LineAnnotation() { Type = LineAnnotationType.Horizontal, Y = 0 };

            la2.MouseDown += new EventHandler<OxyMouseDownEventArgs>((s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left) return;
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
                        la2.Text = la2.Y.ToString(String.Format("0.00 {0}", model.Axes[0].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    model.RefreshPlot(false);
                }
                e.Handled = true;
            });

            la2.MouseUp += new EventHandler<OxyMouseEventArgs>((s, e) =>
            {
                la2.StrokeThickness /= 5;
                model.RefreshPlot(false);
                e.Handled = true;
            });

            model.Annotations.Add(la1);
            model.Annotations.Add(la2);

            Model = model;
        }

        public class Item
        {
            public string Label { get; set; }
            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }       

        /// <summary>
        /// Bindings are notified only when a new instance is assigned; content changes inside the
        /// model are shown through RefreshPlot calls instead.
        /// </summary>
        public PlotModel Model
        {
            get { return model; }

            set
            {
                if (model != value)
                {
                    model = value;
                    this.RaisePropertyChanged(() => this.Model);
                }
            }
        }
        #endregion
    }
}
