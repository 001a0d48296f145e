/*
 * Holds impedance-versus-frequency measurements (frequency, |Z|, R and phase) in nested observable
 * collections and builds the OxyPlot model that charts them. The view model's constructor
 * assembles one PlotModel with a shared frequency axis and two stacked left axes: ohms on the
 * upper two thirds and phase on the lower third. It publishes that model through ModelRZ, which
 * notifies the view via Observable. A draggable horizontal line annotation on the plot shows its
 * own position as text and raises AnnotationChanged while it moves.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using OxyPlot;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows;
using RetomHF64_HAND;

using common_proc;
using DrvHF=DrvRetHF64;


namespace RetomHF64_HAND
{
    public class TablesCollectionФП_Zвх_линия_RZ //набор таблиц
    {
        public TablesCollectionФП_Zвх_линия_RZ()
        {
            // Created in the constructor so Tables is not null after construction, unless the
            // public setter later assigns null; ObservableCollection notifies bound views when
            // items are added or removed.
            Tables = new ObservableCollection<MeasuresTableФП_Zвх_линия_RZ>();
        }

        public ObservableCollection<MeasuresTableФП_Zвх_линия_RZ> Tables { get; set; }
    }

    public class MeasuresTableФП_Zвх_линия_RZ // таблица измерений
    {
        public MeasuresTableФП_Zвх_линия_RZ()
        {
            Measures = new ObservableCollection<MeasurementФП_Zвх_линия_RZ>();
        }

        public ObservableCollection<MeasurementФП_Zвх_линия_RZ> Measures { get; set; }
    }

    /// <summary>
    /// One point of a curve. The property names F, Z, R and FI are the exact field names that the
    /// plot series read through DataFieldX and DataFieldY, so renaming any of them breaks the chart
    /// binding.
    /// </summary>
    public class MeasurementФП_Zвх_линия_RZ // Измерение
    {
        public MeasurementФП_Zвх_линия_RZ(double f, double z, double r, double fi)
        {
            F = f;
            Z = z;
            R = r;
            FI = fi;
        }

        public double F { get; set; }
        public double Z { get; set; }
        private double _r;
        public double R { get { return _r; } set { _r = value; } }
        public double FI { get; set; }
    }
    public class ViewModel_ФП_RZвх : Observable
    {
        public event EventHandler<EventArgs> PolosasChanged;
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            if (PolosasChanged != null)
                PolosasChanged(this, e);
        }
        public event EventHandler<EventArgs> AnnotationChanged;
        protected virtual void OnAnnotationChanged(EventArgs e)
        {
            if (AnnotationChanged != null)
                AnnotationChanged(this, e);
        }

        PlotModel modelRZ;
        bool SaveToXmlFile()
        {

            return true;
        }

        public ViewModel_ФП_RZвх()
        {
            PlotModel periodModel = new PlotModel { Title = " ", Subtitle = "Спектр сигнала" };
            periodModel.Axes.Add(new LinearAxis
            { Position = AxisPosition.Left,
                MinimumPadding = 0.1,
                MaximumPadding = 0.1,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "Ом"
            });
            periodModel.Axes.Add(new LinearAxis
            { Position = AxisPosition.Bottom,
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "Гц"
            });
            PlotModel tmpO = new PlotModel { Title = " ", Subtitle = "ФП |Zвх|" };
            tmpO.Axes.Add(new LinearAxis
            { Position = AxisPosition.Left,
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "Ом",
                Key = "R",
                StartPosition = 0.33,
                EndPosition = 1,
            });
            tmpO.Axes.Add(new LinearAxis
            { Position = AxisPosition.Bottom,
                MinimumPadding = 0.001,
                MaximumPadding = 0.01,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "f, Гц"
            });
            // The phase axis occupies the bottom third of the plot height (0 to 0.33), while the
            // ohm axis above takes 0.33 to 1. Both curves share one frequency axis without
            // overlapping, and each series picks its vertical axis through YAxisKey.
            tmpO.Axes.Add(new LinearAxis
            { Position = AxisPosition.Left,
                MinimumPadding = 0.05,
                MaximumPadding = 0.05,
                MajorGridlineStyle = LineStyle.Solid,
                Title = "φ, °",
                Key = "FI",
                StartPosition = 0,
                EndPosition = 0.33,
            });

            LineSeries LsR = new LineSeries
            { Title = "R",
                DataFieldX = "F",
                DataFieldY = "R",
                YAxisKey = "R",
                MarkerType = MarkerType.None,
                Color = OxyColors.Blue,
            };
            LineSeries LsFi = new LineSeries
            { Title = "φ",
                DataFieldX = "F",
                DataFieldY = "FI",
                YAxisKey = "FI",
                MarkerType = MarkerType.None,
                Color = OxyColors.Red,
            };
            // Z is drawn against the ohm axis (key R), so it shares that axis's scale rather than
            // having one of its own.
            LineSeries LsZ = new LineSeries
            { Title = "Z",
                DataFieldX = "F",
                DataFieldY = "Z",
                YAxisKey = "R",
                MarkerType = MarkerType.None,
                Color = OxyColors.DarkGreen,
            };


            tmpO.Series.Add(LsFi);
            tmpO.Series.Add(LsZ);
            LineAnnotation la = new LineAnnotation
            {
                Type = LineAnnotationType.Horizontal,
                Y = 0,
            };
            // A left-button press thickens the line fivefold to show it is grabbed, and marks the
            // event handled so the plot does not treat the press itself. Other buttons return
            // early, leaving the event unhandled for the plot's default handling.
            la.MouseDown += (s, e) =>
            {
                if (e.ChangedButton != OxyMouseButton.Left) // move only if left button is pressed
                    return;

                la.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            la.MouseMove += (s, e) =>
            {
                // Converts the cursor position into data coordinates, so the line follows the
                // mouse in axis units rather than pixels.
                la.Y = la.InverseTransform(e.Position).Y;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 0)
                    {
                        // Takes the midpoint of the first axis added, which is the ohm axis. With
                        // ActualMinimum 0 and ActualMaximum 100 the midpoint is 50, so a line at Y
                        // 30 gets Bottom text alignment and a line at Y 70 gets Top.
                        var max = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum) / 2;
                        la.TextVerticalAlignment = la.Y < max ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The axis title becomes a literal suffix inside the custom numeric
                        // format. With the title Ом and Y equal to 12.3456, the label reads 12.35
                        // Ом.
                        la.Text = la.Y.ToString(string.Format("0.00 {0}", tmpO.Axes[0].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };
            la.MouseUp += (s, e) =>
            {
                // Undoes the fivefold thickening applied in MouseDown.
                la.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };
            tmpO.Annotations.Add(la);
            ModelRZ = tmpO;
        }

        public class Item
        {
            public string Label { get; set; }
            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }

        /// <summary>
        /// Raises PropertyChanged only when a different model instance is assigned, so assigning
        /// the same object again does not refresh the bindings.
        /// </summary>
        public PlotModel ModelRZ
        {
            get { return modelRZ; }
            set
            {
                if (modelRZ != value)
                {
                    modelRZ = value;
                    RaisePropertyChanged(() => ModelRZ);
                }
            }
        }
        public double dddd { get; set; }
    }
}
