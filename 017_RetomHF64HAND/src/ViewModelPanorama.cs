/*
 * Builds an OxyPlot spectrum panorama model with volts over Hz axes, a two-color series, a
 * horizontal reference line and three vertical marker lines. The constructor assembles everything
 * before assigning ModelPanorama, so a bound view receives a finished model. Only the third
 * vertical marker is draggable. While dragged it follows the mouse, relabels itself with its
 * frequency and raises AnnotationChanged on each move.
 */
using System;
using OxyPlot;
using common_proc;

namespace RetomHF64_HAND
{
    public class ViewModelPanorama : Observable
    {
        #region Property

        private OxyPlot.PlotModel modelPanorama;
        public OxyPlot.PlotModel ModelPanorama
        {
            get { return modelPanorama; }
            set
            {
                // Raises change notification only when a different model instance is assigned.
                if (modelPanorama != value)
                {
                    modelPanorama = value;
                    this.RaisePropertyChanged(() => this.ModelPanorama);
                }
            }
        }
        #endregion
        public double dddd { get; set; }
        #region Event

        /// <summary>
        /// Raised on every drag step of the movable marker, after its X and label are updated.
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
        #endregion

        #region Public function
        public ViewModelPanorama()
        {  

            PlotModel plotM = new PlotModel { Title = " ", Subtitle = "Спектр сигнала" };
            // Keys "y" and "x" name the left and bottom axes, and the series below binds to the
            // left one through YAxisKey; by add order Axes[1] is the bottom frequency axis that
            // the marker handlers read.
            plotM.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.1, MaximumPadding = 0.1, MajorGridlineStyle = LineStyle.Solid, Key = "y", Title = "В"});
            plotM.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Key = "x", Title = "Гц" });

            // Two-color series: drawn red above its Limit and blue below it.
            var defLS = new TwoColorLineSeries
            {
                DataFieldX = "x",
                DataFieldY = "y",
                YAxisKey = "y",
                Color = OxyColors.Red,
                Color2 = OxyColors.Blue,
                LineStyle = LineStyle.Solid,
                LineStyle2 = LineStyle.Solid,
                LineJoin = LineJoin.Bevel,
                MarkerType = MarkerType.None
            };
            var defLS2 = new LineSeries 
            { Title = "спектр", LineJoin = LineJoin.Bevel,
            MarkerType = MarkerType.None
            };
            var defLS3 = new LineSeries
            { Title = "спектр с нулями",
                MarkerType = MarkerType.Square,
                 LineJoin = LineJoin.Miter
            };
            var defLS4 = new LineSeries
            { Title = "спектр с доп.",
                MarkerType = MarkerType.Cross,
                LineJoin = LineJoin.Miter
            };
            var defLS5 = new LineSeries
            { Title = "идеал с окном B",
                MarkerType = MarkerType.Cross,
                LineJoin = LineJoin.Miter
            };
            var defLS6 = new LineSeries
            { Title = "идеал с окном BN",
                MarkerType = MarkerType.Cross,
                LineJoin = LineJoin.Miter
            };
            
            plotM.Series.Add(defLS);
            
            // Black horizontal line placed at the series' Limit as read here; the double is
            // copied, so a later change to Limit does not move the line.
            var la0 = new LineAnnotation
            {
                Color = OxyColors.Black,
                Type = LineAnnotationType.Horizontal,
                Y = defLS.Limit
            };
            
            // la1 and la2 are fixed vertical lines at 0 Hz with no mouse handlers.
            var la1 = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                X = 0,
            };
            var la2 = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                X = 0,
            };
            var la3 = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                X = 0,
                TextHorizontalAlignment = HorizontalTextAlign.Right,
            };
            // Left button only; there are no drag flags here, as this is the only movable line in
            // the model.
            la3.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left)
                    return;

                // Multiplied here and divided by 5 on MouseUp, so release restores the thickness.
                la3.StrokeThickness *= 5;
                plotM.RefreshPlot(false);
                e.Handled = true;
            };
            la3.MouseMove += (s, e) =>
            {
                la3.X = la3.InverseTransform(e.Position).X;

                if (plotM != null)
                {
                    if (plotM.Axes != null && plotM.Axes.Count > 1)
                    {
                        double XCp = (plotM.Axes[1].ActualMaximum + plotM.Axes[1].ActualMinimum) / 2;
                        // Uses >= so a marker exactly at the middle also gets Bottom. For an axis
                        // from 0 to 1000 Hz the midpoint is 500, so X = 500 gives Bottom and the
                        // label "500.00 Гц", which carries no prefix.
                        la3.TextVerticalAlignment = la3.X >= XCp ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la3.Text = la3.X.ToString(string.Format("0.00 {0}", plotM.Axes[1].Title));
                        this.OnAnnotationChanged(new EventArgs());
                    }
                    plotM.RefreshPlot(false);
                }
                e.Handled = true;
            };
            la3.MouseUp += (s, e) =>
            {
                la3.StrokeThickness /= 5;
                plotM.RefreshPlot(false);
                e.Handled = true;
            };
            // The annotations are added in the order la3, la2, la1, la0, and the collection keeps
            // that order.
            plotM.Annotations.Add(la3);
            plotM.Annotations.Add(la2);
            plotM.Annotations.Add(la1);
            plotM.Annotations.Add(la0); 
            
            
            // Published last, after the series and all four annotations are attached.
            ModelPanorama = plotM;  
        }
        #endregion 

        #region Nested type

        public class Item
        { 
            public string Label { get; set; }
            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }
        #endregion 
    }
}
