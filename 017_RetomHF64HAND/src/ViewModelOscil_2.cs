/*
 * Builds two OxyPlot models for binding: a signal spectrum with a dB axis over a Hz axis, and an
 * input-signal oscillogram with a V(A) axis over a millisecond axis. The constructor creates the
 * axes and series and assigns each model through its property, so the Observable base raises a
 * change notification that WPF bindings pick up.
 */
using System.Windows;
using System.Windows.Threading;
using OxyPlot;
using common_proc;
namespace RetomHF64_HAND
{
    public class ViewModelOscil_2 : Observable
    {
        public double dddd{get;set;}
        private PlotModel modelFFT;
        private PlotModel modelOscil;
        /// <summary>
        /// ctor
        /// </summary>
        public ViewModelOscil_2(uint iDebug=0)
        {
            iDebug = 0;
            #region --- спектр ---
            // The left dB axis gets 10% padding on both ends so spectrum peaks do not touch the
            // frame. The bottom Hz axis gets 5%.
            var spectrum = new PlotModel { Title = " ", Subtitle = "Спектр сигнала" };
               spectrum.Axes.Add(new OxyPlot.Axes.LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0.1,
                MaximumPadding = 0.1,
                MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                Title="дБ"
            });
               spectrum.Axes.Add(new OxyPlot.Axes.LinearAxis
               {
                   Position = AxisPosition.Bottom,
                   MinimumPadding = 0.05,
                   MaximumPadding = 0.05,
                   MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                   Title = "Гц"
               });
               // series1spectrum is added to the spectrum model unconditionally. The three
               // averaged series are added only under the iDebug branch.
               var series1spectrum = new LineSeries { Title = "спектр" };
               var series1spectrumU4 = new LineSeries { Title = "усред  4 точки" };
               var series1spectrumU8 = new LineSeries { Title = "усред  8 точек" };
               var series1spectrumU16 = new LineSeries { Title = "усред  16 точек" };
               spectrum.Series.Add(series1spectrum);
               if (iDebug > 0)
               {
                   spectrum.Series.Add(series1spectrumU4);
                   spectrum.Series.Add(series1spectrumU8);
                   spectrum.Series.Add(series1spectrumU16);
               }
               // Assigned through the property rather than the field so that a PropertyChanged
               // notification is raised.
               ModelFFT = spectrum;
            #endregion
            #region --- Oscil ---
            var plotOscil = new PlotModel { Title = " ", Subtitle = "Входной сигнал" };
               var series1s = new LineSeries { Title = "Вход АЦП 2" };
               plotOscil.Axes.Add(new OxyPlot.Axes.LinearAxis
               {
                   Position = AxisPosition.Left,
                   MinimumPadding = 0.05,
                   MaximumPadding = 0.05,
                   MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                   Title = "В(А)"
               });
               // The time axis is fixed to start at 0 ms, with very small padding so the trace
               // fills the width.
               plotOscil.Axes.Add(new OxyPlot.Axes.LinearAxis
               {
                   Position = AxisPosition.Bottom,
                   MinimumPadding = 0.001,
                   MaximumPadding = 0.01 ,
                   Minimum = 0,
                   MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                   Title = "мс"
               });
               // The oscillogram always shows the ADC input 2 trace.
               plotOscil.Series.Add(series1s);
               if (iDebug > 0)
               {
                   plotOscil.Series.Add(series1spectrumU4);
                   plotOscil.Series.Add(series1spectrumU8);
                   plotOscil.Series.Add(series1spectrumU16);
               }
               ModelOscil = plotOscil;
            #endregion
        }
        /// <summary>
        /// The dummy data.
        /// </summary>
        public class Item
        {
            public string Label { get; set; }
            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }
        public PlotModel ModelFFT
        {
            get
            {
                return this.modelFFT;
            }
            set
            {
                // Notifies only when a different model instance is assigned. Changing series
                // contents of the same model raises no notification here.
                if (this.modelFFT != value)
                {
                    this.modelFFT = value;
                    // The lambda form passes the property name to the base Observable's
                    // RaisePropertyChanged.
                    this.RaisePropertyChanged(() => this.ModelFFT);
                }
            }
        }

        public PlotModel ModelOscil
        {
            get
            {
                return this.modelOscil;
            }
            set
            {
                // Same rule as ModelFFT: the oscillogram notification fires only on a new model
                // instance.
                if (this.modelOscil != value)
                {
                    this.modelOscil = value;
                    this.RaisePropertyChanged(() => this.ModelOscil);
                }
            }
        }
    }

}
