/*
 * Builds the two OxyPlot models of a signal view. One is a spectrum plot with dB over Hz axes and
 * one series. The other is an oscillogram with volts over milliseconds axes, five series and four
 * draggable cursor lines. All setup happens in the constructor, which assembles each model fully
 * before assigning it to its property. Two horizontal cursors (H1, H2) and two vertical ones (V1,
 * V2) follow the mouse while dragged, relabel themselves with their axis value and raise
 * AnnotationChanged on each move. Four private flags, shared by all the cursor handlers, let only
 * one cursor be grabbed at a time.
 */
using System;
using OxyPlot;
using common_proc;


namespace RetomHF64_HAND
{
    /// <summary>
    /// View model for the signal screen; change notification goes through RaisePropertyChanged from
    /// the Observable base.
    /// </summary>
    public class ViewModelOscil_1 : Observable
    {
        #region Property

        private OxyPlot.PlotModel modelFFT;
        public OxyPlot.PlotModel ModelFFT
        {
            get { return modelFFT; }
            set
            {
                // Notifies only when a different model instance is assigned; setting the same
                // reference again raises nothing.
                if (modelFFT != value)
                {
                    modelFFT = value;
                    this.RaisePropertyChanged(() => this.ModelFFT);
                }
            }
        }

        private OxyPlot.PlotModel modelOscil;
        public OxyPlot.PlotModel ModelOscil
        {
            get { return modelOscil; }
            set
            {
                // Same reference check as ModelFFT, so bound views are notified only for a new
                // instance.
                if (modelOscil != value)
                {
                    modelOscil = value;
                    this.RaisePropertyChanged(() => this.ModelOscil);
                }
            }
        }
        #endregion
        

        public double dddd {get; set;}
    
        #region Event
        public event EventHandler<EventArgs> PolosasChanged;
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            // Copies the delegate to a local before the null test, so an unsubscribe on another
            // thread between the test and the call cannot leave a null to invoke.
            EventHandler<EventArgs> handler = PolosasChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised on every cursor drag step, after the moved line's position and label are updated,
        /// so handlers read the new values from the annotations.
        /// </summary>
        public event EventHandler<EventArgs> AnnotationChanged;
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            // Same local-copy pattern as OnPolosasChanged.
            EventHandler<EventArgs> handler = AnnotationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Public function
        public ViewModelOscil_1()
        {
            // Spectrum model: the left axis is the level in dB and the bottom axis the frequency
            // in Hz; 10% padding on the level axis keeps peaks off the border.
            PlotModel plotMFFT = new PlotModel { Title = " ", Subtitle = "Спектр сигнала" };
            plotMFFT.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.1, MaximumPadding = 0.1, MajorGridlineStyle = LineStyle.Solid, Title = "дБ" });
            plotMFFT.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "Гц" });

            
           
            // Only defLS goes into the spectrum model; defLS2 to defLS5 are added to the
            // oscillogram further down.
            var defLS = new LineSeries
            { Title = "спектр",
                
                MarkerType = MarkerType.Circle
                
            };
            var defLS2 = new LineSeries { Title = "" };
            var defLS3 = new LineSeries { Title = "" };
            var defLS4 = new LineSeries { Title = "" };
            var defLS5 = new LineSeries { Title = "" };
            plotMFFT.Series.Add(defLS);
            // Assigned after its axes and series are in place, so the setter publishes a complete
            // model.
            ModelFFT = plotMFFT;

            // Oscillogram model: Axes[0] is the left voltage axis and Axes[1] the bottom time
            // axis, by the order they are added, and the cursor handlers below index them that
            // way.
            PlotModel plotMOscil = new PlotModel { Title = "   ", Subtitle = "Входной сигнал" };
            plotMOscil.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0.05, MaximumPadding = 0.05, MajorGridlineStyle = LineStyle.Solid, Title = "В" });
            plotMOscil.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, MinimumPadding = 0.001, MaximumPadding = 0.01, MajorGridlineStyle = LineStyle.Solid, Title="мс" });
            
            // The ADC input trace is Series[0], followed by the four untitled series.
            plotMOscil.Series.Add(new LineSeries { Title = "Вход АЦП 1" });

            plotMOscil.Series.Add(defLS2);
            plotMOscil.Series.Add(defLS3);
            plotMOscil.Series.Add(defLS4);
            plotMOscil.Series.Add(defLS5);
            
            
            // H1: red horizontal cursor starting at 0 V, its label drawn along the line at the
            // line's start.
            var la1 = new LineAnnotation()
            {
                Type = LineAnnotationType.Horizontal,
                TextHorizontalAlignment = HorizontalTextAlign.Left,
                Y = 0,
                Color=OxyColors.Red,
                TextOrientation=AnnotationTextOrientation.AlongLine,
                TextLinePosition=0,
            };
            // Starts a drag only for the left button and only while no other cursor is being
            // dragged; returning early leaves the event unhandled.
            la1.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left
                    || Move_La2
                    || Move_La3
                    || Move_La4)
                    return;

                Move_La1 = true;
                // Multiplied here and divided by the same factor on release, so a full
                // press-and-release cycle restores the original thickness while the thicker stroke
                // marks the grabbed line.
                la1.StrokeThickness *= 5;
                plotMOscil.RefreshPlot(false);
                e.Handled = true;
            };
            la1.MouseMove += (s, e) =>
            {
                // InverseTransform maps the screen position to data coordinates; only Y is taken,
                // so the line stays horizontal.
                la1.Y = la1.InverseTransform(e.Position).Y;

                if (plotMOscil != null)
                {
                    if (plotMOscil.Axes != null && plotMOscil.Axes.Count > 0)
                    {
                        // The label goes below the line in the lower half of the voltage axis and
                        // above it in the upper half. With an axis from -10 to 10 the midpoint is
                        // 0, so Y = 3 gives Top and Y = -2 gives Bottom.
                        double YCp = (plotMOscil.Axes[0].ActualMaximum + plotMOscil.Axes[0].ActualMinimum) / 2;
                        la1.TextVerticalAlignment = la1.Y < YCp ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The axis title is placed inside the custom numeric format, where it
                        // prints as literal text: Y = 1.234 gives "H1 1.23 В".
                        la1.Text = string.Format("H1 {0}", la1.Y.ToString(string.Format("0.00 {0}", plotMOscil.Axes[0].Title)));
                        this.OnAnnotationChanged(new EventArgs());
                    }
                    // Redraws even when no axis is present, so the moved line still shows.
                    plotMOscil.RefreshPlot(false);
                }
                e.Handled = true;
            };
            la1.MouseUp += (s, e) =>
            {
                // Clears the flag so the other cursors can be grabbed again.
                Move_La1 = false;
                la1.StrokeThickness /= 5; 
                plotMOscil.RefreshPlot(false);
                e.Handled = true;
            };
            plotMOscil.Annotations.Add(la1);

            // H2: horizontal cursor at 0 V with default color and a right-aligned label; its
            // handlers mirror H1 with the H2 prefix and its own flag.
            var la2 = new LineAnnotation()
            {

                Type = LineAnnotationType.Horizontal,
                TextHorizontalAlignment = HorizontalTextAlign.Right,
                Y = 0,
            };
            la2.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left
                    || Move_La1
                    || Move_La3
                    || Move_La4)
                    return;

                Move_La2 = true;
                la2.StrokeThickness *= 5;
                plotMOscil.RefreshPlot(false);
                e.Handled = true;
            };
            la2.MouseMove += (s, e) =>
            {
                la2.Y = la2.InverseTransform(e.Position).Y;

                if (plotMOscil != null)
                {
                    if (plotMOscil.Axes != null && plotMOscil.Axes.Count > 0)
                    {
                        double YCp = (plotMOscil.Axes[0].ActualMaximum + plotMOscil.Axes[0].ActualMinimum) / 2;
                        la2.TextVerticalAlignment = la2.Y < YCp ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la2.Text = string.Format("H2 {0}", la2.Y.ToString(string.Format("0.00 {0}", plotMOscil.Axes[0].Title)));
                        this.OnAnnotationChanged(new EventArgs());
                    }
                    plotMOscil.RefreshPlot(false);
                }
                e.Handled = true;
            };
            la2.MouseUp += (s, e) =>
            {
                Move_La2 = false;
                la2.StrokeThickness /= 5;
                plotMOscil.RefreshPlot(false);
                e.Handled = true;
            };
            plotMOscil.Annotations.Add(la2);

            // V1: red vertical cursor at 0 ms; it reads X and uses Axes[1], the time axis, for
            // label placement and units.
            var la3 = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = HorizontalTextAlign.Left,
                TextVerticalAlignment = VerticalTextAlign.Top,
                X = 0,
                Color = OxyColors.Red,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 0,
            };
            la3.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left
                    || Move_La1
                    || Move_La2
                    || Move_La4)
                    return;

                Move_La3 = true;
                la3.StrokeThickness *= 5;
                plotMOscil.RefreshPlot(false);
                e.Handled = true;
            };
            la3.MouseMove += (s, e) =>
            {
                la3.X = la3.InverseTransform(e.Position).X;

                if (plotMOscil != null)
                {
                    // Requires at least two axes because the bottom axis is indexed at position 1.
                    if (plotMOscil.Axes != null && plotMOscil.Axes.Count > 1)
                    {
                        double XCp = (plotMOscil.Axes[1].ActualMaximum + plotMOscil.Axes[1].ActualMinimum) / 2;
                        // The label flips to Bottom past the middle of the time axis. For an axis
                        // from 0 to 20 ms the midpoint is 10, so X = 12.5 gives Bottom and the
                        // text "V1 12.50 мс".
                        la3.TextVerticalAlignment = la3.X > XCp ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la3.Text = string.Format("V1 {0}", la3.X.ToString(string.Format("0.00 {0}", plotMOscil.Axes[1].Title)));
                        this.OnAnnotationChanged(new EventArgs());
                    }
                    plotMOscil.RefreshPlot(false);
                }
                e.Handled = true;
            };
            la3.MouseUp += (s, e) =>
            {
                Move_La3 = false;
                la3.StrokeThickness /= 5;
                plotMOscil.RefreshPlot(false);
                e.Handled = true;
            };
            plotMOscil.Annotations.Add(la3);

            // V2: vertical cursor like V1 but with default color, a right-aligned label and
            // TextLinePosition 1, the other end of the line.
            var la4 = new LineAnnotation()
            {

                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = HorizontalTextAlign.Right,
                TextVerticalAlignment = VerticalTextAlign.Top,
                X = 0,
               
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 1,
            };
            la4.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left
                    || Move_La1
                    || Move_La2
                    || Move_La3)
                    return;

                Move_La4 = true;
                la4.StrokeThickness *= 5;
                plotMOscil.RefreshPlot(false);
                e.Handled = true;
            };
            la4.MouseMove += (s, e) =>
            {
                la4.X = la4.InverseTransform(e.Position).X;

                if (plotMOscil != null)
                {
                    if (plotMOscil.Axes != null && plotMOscil.Axes.Count > 1)
                    {
                        double XCp = (plotMOscil.Axes[1].ActualMaximum + plotMOscil.Axes[1].ActualMinimum) / 2;
                        la4.TextVerticalAlignment = la4.X > XCp ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la4.Text = string.Format("V2 {0}", la4.X.ToString(string.Format("0.00 {0}", plotMOscil.Axes[1].Title)));
                        this.OnAnnotationChanged(new EventArgs());
                    }
                    plotMOscil.RefreshPlot(false);
                }
                e.Handled = true;
            };
            la4.MouseUp += (s, e) =>
            {
                Move_La4 = false;
                la4.StrokeThickness /= 5;
                plotMOscil.RefreshPlot(false);
                e.Handled = true;
            };
            plotMOscil.Annotations.Add(la4);

      
            // Published last, once all four cursors and their handlers are attached.
            ModelOscil = plotMOscil;
        }

        #endregion

        #region Private  
        /// <summary>
        /// One drag flag per cursor. Each is set on that cursor's MouseDown and cleared on its
        /// MouseUp. Every other cursor's MouseDown checks it, so only one cursor is dragged at a
        /// time.
        /// </summary>
        bool Move_La1;
        bool Move_La2;
        bool Move_La3;
        bool Move_La4;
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
