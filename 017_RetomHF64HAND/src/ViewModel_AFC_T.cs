using OxyPlot;
using System;
using System.Collections.Generic;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Holds the plot model: a level axis (Axes[0]), a frequency axis (Axes[1]), three curves and
    /// one horizontal marker line. The window code addresses them by these indexes.
    /// </summary>
    class ViewModel_AFC_T
    {
        #region Properties

        public List<string> Polosas { get; set; }
        public PlotModel Model { get; private set; }
        #endregion
        #region Event Help Stuctures
        public EventHandler<System.EventArgs> PolosasChanged;
        public EventHandler<System.EventArgs> AnnotationChanged;
        #endregion
        #region поиск полос
        private double _dddd;
        private double _dresh;
        private int _iCount;
        private double _dPorog;
        /// <summary>
        /// Setting it raises PolosasChanged, which copies the value into the window's bandwidth
        /// box.
        /// </summary>
        public double dddd
        {
            get { return _dddd; }
            set { _dddd = value; lEventPolosa(); }
        }
        /// <summary>
        /// Setting dresh, dPorog or iCount raises AnnotationChanged, which makes the window search
        /// the band again.
        /// </summary>
        public double dresh
        {
            get { return _dresh; }
            set { _dresh = value; lEventAnnotation(); }
        }
        public double dPorog
        {
            get { return _dPorog; }
            set { _dPorog = value; lEventAnnotation(); }
        }

        public int iCount
        {
            get { return _iCount; }
            set { _iCount = value; lEventAnnotation(); }
        }
        void lEventPolosa()
        {
            var handler = this.PolosasChanged;
            if (handler != null)
            {
                handler(this, null);
            }
        }
        void lEventAnnotation()
        {
            var handler = this.AnnotationChanged;
            if (handler != null)
            {
                handler(this, null);
            }
        }
        #endregion
        #region Constructor

        public ViewModel_AFC_T()
        {
            this.Model = new PlotModel();
            //Расположение сетки
            var gg = new OxyPlot.LinearAxis()
            {
                Position = AxisPosition.Left,
                Key = "Uo",
                Title = "В",
                Maximum = 1,
                Minimum = 0,

                MajorGridlineStyle = LineStyle.Solid
            };
            this.Model.Axes.Clear();
            this.Model.Axes.Add(gg);
            var x = new OxyPlot.LinearAxis()
            {
                Position = AxisPosition.Bottom,
                Key = "Uo",
                Title = "Гц",
                Maximum = 3000,
                Minimum = -10,
                MajorGridlineStyle = LineStyle.Solid
            };
            this.Model.Axes.Add(x);
            this.Model.TextColor = OxyPlot.OxyColors.BlueViolet;
            this.Model.TitleColor = OxyPlot.OxyColors.SaddleBrown;
            // Curve 1 starts with one point at (0,1); it stays until the curve is cleared.
            var series1 = new LineSeries
            {
                Title = "A",
                MarkerType = MarkerType.None,
                TextColor = OxyPlot.OxyColors.Red,
                Color = OxyPlot.OxyColors.Red,
                Points =
                {
                    new DataPoint(0,1)
                }
            };
            this.Model.Series.Add(series1);
            LineSeries series2 = new LineSeries
            {
                Title = "2",
                MarkerType = MarkerType.None,
                TextColor = OxyPlot.OxyColors.Blue,
                Color = OxyPlot.OxyColors.Blue,
                LineStyle = LineStyle.Dash,
                StrokeThickness = 0.5
            };
            this.Model.Series.Add(series2);
            series2 = new LineSeries
            {
                Title = "3",
                MarkerType = MarkerType.None,
                TextColor = OxyPlot.OxyColors.Blue,
                Color = OxyPlot.OxyColors.Blue,
                LineStyle = LineStyle.Dash,
                StrokeThickness = 0.5
            };
            this.Model.Series.Add(series2);

            // The −3 dB marker used for the band search; it starts at 0.7 on the level axis.
            var Hline = new LineAnnotation
            {
                Type = LineAnnotationType.Horizontal,
                Color = OxyColors.Orange,
                LineStyle = LineStyle.Dash,
                YAxisKey = "Uo",
                Y = 0.7,
                Text=string.Format("0.00 {0}","В"),
                MinimumX=-100,
                Layer = AnnotationLayer.AboveSeries,
            };
            this.Model.Annotations.Add(Hline);
        }
        #endregion
    }
}
