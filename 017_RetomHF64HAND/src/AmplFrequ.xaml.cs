/*
 * Supplies a WPF converter that turns a byte selector into a bitmap of a connection diagram, two
 * view models that each build an OxyPlot PlotModel with draggable line annotations, and plain
 * collection classes that hold tables of measurements. Each view model builds its whole plot in
 * the constructor and publishes it through a property that raises PropertyChanged. While a line is
 * dragged, its mouse handlers move it, rewrite its label from the axis title and raise
 * AnnotationChanged. In ViewModelRZ, shared boolean flags stop a press on one line from starting a
 * drag while another line is flagged as moving.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using System.Windows;
using OxyPlot;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml.Schema;


using System.Windows.Threading;
using common_proc;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Maps a selector byte from 0 to 4 to one image file name and returns a BitmapImage for it,
    /// built from a relative component path inside the images folder.
    /// </summary>
    [ValueConversion(typeof(Byte), typeof(BitmapImage))]
    internal class PictereShemaAX_Converter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // A null or non-Byte input returns the string "null" instead of a BitmapImage, so the
            // binding target gets a string in that case.
            if (value == null)
                return "null";
            if (!(value is Byte))
                return "null";

            String pict = null;
            // Worked case: a value of 2 selects the file for case 2, and the returned URI is the
            // folder path with that name appended.
            switch ((Byte)value)
            {
                case 3:
                    pict = "Выход1-Uвч.bmp";
                    break;
                case 4:
                    pict = "Выход1-Вход1.bmp";
                    break;
                case 0:
                    pict = "Выход1-Uнч.bmp";
                    break;
                case 1:
                    pict = "Выход1-НЧ амперметр.bmp";
                    break;
                case 2:
                    pict = "Выход1-ВЧ амперметр.bmp";
                    break;

            }
            // The "/Assembly;component/path" form points at a resource compiled into the named
            // assembly, and each call creates a new BitmapImage.
            return new BitmapImage(new Uri(@"/RetomHF64_prog;component/Oscill/images/АХ/" + pict, UriKind.Relative));
        }

        /// <summary>
        /// The converter works one way only; a TwoWay binding that writes back would hit this
        /// throw.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }





    }


    /// <summary>
    /// Builds a plot with a left and a bottom linear axis, three empty line series and one
    /// horizontal line the user can drag up and down.
    /// </summary>
    public class ViewModelAX : Observable
    {

        private PlotModel modelAX;

        public double dddd { get; set; }

        public event EventHandler<EventArgs> PolosasChanged;

        /// <summary>
        /// The delegate is copied into a local before the null check, so a handler removed between
        /// the check and the call cannot lead to a null invocation.
        /// </summary>
        protected virtual void OnPolosasChanged(EventArgs e)
        {
            EventHandler<EventArgs> handler = PolosasChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised on every mouse move of the draggable line, after its position and label have been
        /// updated.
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


        public ViewModelAX()
        {


            // Axis order matters: the drag handler reads Axes[0] by index, so the left axis must
            // stay first. The bottom axis has Minimum 0, so the X range always starts at zero.
            var tmpO = new PlotModel
            { Title = " ", Subtitle = "График АХ",
                Axes = {
          new LinearAxis
          { Position = AxisPosition.Left,
             MinimumPadding = 0.05,
              MaximumPadding = 0.05,
        MajorGridlineStyle = LineStyle.Solid,
        Title = "ось Y"
            },
                        new LinearAxis
          { Position = AxisPosition.Bottom,
             MinimumPadding = 0.001,
              MaximumPadding = 0.01,
              Minimum = 0,
        MajorGridlineStyle = LineStyle.Solid,
        Title = "ось Х"
            }


                  }
            };

            // The three series start with no points, so nothing is drawn until points are added to
            // them.
            var s1_AX = new LineSeries
            { Title = "",
                MarkerType = MarkerType.None
            };

            var s2_AX = new LineSeries
            { Title = "",
                MarkerType = MarkerType.None
            };

            var s3_AX = new LineSeries
            { Title = "",
                MarkerType = MarkerType.None
            };

            tmpO.Series.Add(s1_AX);
            tmpO.Series.Add(s2_AX);
            tmpO.Series.Add(s3_AX);


            // Horizontal line at Y = 0. The handlers below change only its Y, so it moves only
            // vertically.
            var la = new LineAnnotation();

            la.Type = LineAnnotationType.Horizontal;
            la.Y = 0;

            // Only a left press starts a drag. Setting Handled makes OxyPlot send the following
            // move and up events to this annotation instead of using them for panning.
            la.MouseDown += delegate (object s, OxyMouseDownEventArgs e)
            {
                if (e.ChangedButton != OxyMouseButton.Left)
                {
                    return;
                }
                // The thicker line shows that a drag is in progress, and MouseUp divides by the
                // same factor, so a thickness of 1 goes to 5 and back to 1.
                la.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };

            la.MouseMove += delegate (object s, OxyMouseEventArgs e)
            {
                // InverseTransform turns the screen position into data coordinates, and only the Y
                // value is kept.
                la.Y = la.InverseTransform(e.Position).Y;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 0)
                    {
                        // Example: a Y range of -10 to 30 gives a midpoint of 10, so a line at 4
                        // gets Bottom text alignment and a line at 12 gets Top.
                        var mid = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum) / 2;
                        la.TextVerticalAlignment = la.Y < mid ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The axis title is placed inside a custom numeric format, so 1.234 shows
                        // as "1.23 ось Y". Any title character that is a format specifier would be
                        // read as formatting and not copied as text.
                        la.Text = la.Y.ToString(string.Format("0.00 {0}", tmpO.Axes[0].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    // RefreshPlot(false) redraws the plot without updating its data.
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };

            la.MouseUp += delegate(object s, OxyMouseEventArgs e)
            {
                   la.StrokeThickness /= 5;
                   tmpO.RefreshPlot(false);              
                e.Handled = true;
            };



            tmpO.Annotations.Add(la);


            // Assigning through the property rather than the field raises PropertyChanged, so a
            // bound view picks up the model.
            ModelAX = tmpO; 


    }



        public PlotModel ModelAX
        {
            get { return modelAX; }
            // The notification fires only when a different model instance is assigned.
            set
            {
                if (modelAX != value)
                {
                    modelAX = value;
                    RaisePropertyChanged(() => ModelAX);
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







/// <summary>
/// Builds a plot of ohm-valued series and a phase series against a frequency axis, with two
/// horizontal and two vertical line annotations.
/// </summary>
public class ViewModelRZ : Observable
    {

        private PlotModel modelRZ;

        /// <summary>
        /// Each flag is set when its line's drag starts and cleared on mouse up. Every MouseDown
        /// handler checks the other flags before starting its own drag.
        /// </summary>
        private bool Move_La1 = false;
        private bool Move_La2 = false;
        private bool Move_La3 = false;
        private bool Move_La4 = false;

        public double dddd { get; set; }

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
            EventHandler<EventArgs> handler = AnnotationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        public ViewModelRZ()
        {


            // Axis order matters: Axes[0] is the ohm axis keyed "R" and Axes[1] is the frequency
            // axis, and the drag handlers read both by index. Series pick their vertical axis
            // through YAxisKey.
            var tmpO = new PlotModel
            { Title = " ", Subtitle = "ВЧ заградитель",
                Axes = {
          new LinearAxis
          { Position = AxisPosition.Left,
             MinimumPadding = 0.05,
              MaximumPadding = 0.05,
        MajorGridlineStyle = LineStyle.Solid,
        Title = "Ом",
            Key = "R",
             StartPosition=0.001,
        EndPosition=1,
            },
                        new LinearAxis
          { Position = AxisPosition.Bottom,
             MinimumPadding = 0.001,
              MaximumPadding = 0.01,
              Minimum = 0,
        MajorGridlineStyle = LineStyle.Solid,

        Title = "Гц",


            },
                      new LinearAxis
          { Position = AxisPosition.Left,
             MinimumPadding = 0.05,
              MaximumPadding = 0.05,
        MajorGridlineStyle = LineStyle.Solid,

        Title = "φ, °",
            Key = "FI",
            StartPosition=11110,
            EndPosition=11110.001,
            }

                  }
            };

            // DataFieldX and DataFieldY name the properties read from each item once an
            // ItemsSource is set. They match the property names of Measurement.
            var s1_RZ = new LineSeries
            { Title = "R",
                DataFieldX = "F",
                DataFieldY = "R",
                YAxisKey = "R",
                MarkerType = MarkerType.None,
                Color = OxyColors.Blue
            };

            // Only the phase series uses the "FI" axis, so its scale is independent of the ohm
            // values.
            var s2_RZ = new LineSeries
            { Title = "φ",
                DataFieldX = "F",
                DataFieldY = "FI",
                YAxisKey = "FI",
                MarkerType = MarkerType.None,
                Color = OxyColors.Red
            };

            // The Z and X series share the "R" axis with R, so all three are drawn on one ohm
            // scale.
            var s3_RZ = new LineSeries
            { Title = "Z",
                DataFieldX = "F",
                DataFieldY = "Z",
                YAxisKey = "R",
                MarkerType = MarkerType.None,
                Color = OxyColors.DarkGreen
            };

            var s4_RZ = new LineSeries
            { Title = "X",
                DataFieldX = "F",
                DataFieldY = "X",
                YAxisKey = "R",
                MarkerType = MarkerType.None,
                Color = OxyColors.BlueViolet
            };


            tmpO.Series.Add(s1_RZ);
            tmpO.Series.Add(s2_RZ);
            tmpO.Series.Add(s3_RZ);
            tmpO.Series.Add(s4_RZ);


            // Same draggable horizontal line as in ViewModelAX, but a press is ignored while
            // either vertical line is flagged as moving.
            var la = new LineAnnotation();

            la.Type = LineAnnotationType.Horizontal;
            la.Y = 0;

            la.MouseDown += delegate (object s, OxyMouseDownEventArgs e)
            {
                // The check returns before Handled is set, so a press on this line while a
                // vertical line is moving stays with the plot.
                if (e.ChangedButton != OxyMouseButton.Left || Move_La3 || Move_La4)
                {
                    return;
                }
                Move_La1 = true;
                la.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };

            la.MouseMove += delegate (object s, OxyMouseEventArgs e)
            {
                la.Y = la.InverseTransform(e.Position).Y;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 0)
                    {
                        var mid = (tmpO.Axes[0].ActualMaximum + tmpO.Axes[0].ActualMinimum) / 2;
                        la.TextVerticalAlignment = la.Y < mid ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la.Text = la.Y.ToString(string.Format("0.00 {0}", tmpO.Axes[0].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };

            la.MouseUp += delegate(object s, OxyMouseEventArgs e)
            {
                Move_La1 = false;
                la.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                
                e.Handled = true;
            };



            tmpO.Annotations.Add(la);

            // A second horizontal line at Y = 0 with its text aligned right. Its handlers return
            // without setting Handled, so they never take over the mouse and the line stays where
            // it is set.
            OxyPlot.Annotations.LineAnnotation la2 = new OxyPlot.Annotations.LineAnnotation
            {
                Type = LineAnnotationType.Horizontal,
                TextHorizontalAlignment = HorizontalTextAlign.Right,
                Y = 0
            };
            la2.MouseDown += delegate (object s, OxyMouseDownEventArgs e)
            {
                return;
            };

            la2.MouseMove += delegate (object s, OxyMouseEventArgs e)
            {
                return;
            };

            la2.MouseUp += delegate (object s, OxyMouseEventArgs e)
            {
                return;
            };


            tmpO.Annotations.Add(la2);






            // Red vertical marker labelled "V1". It is dragged along the frequency axis, and its
            // text sits at the start of the line (TextLinePosition 0).
            OxyPlot.Annotations.LineAnnotation la3 = new OxyPlot.Annotations.LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = HorizontalTextAlign.Left,
                TextVerticalAlignment = VerticalTextAlign.Top,
                X = 0,
                Color = OxyColors.Red,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 0

            };
            la3.MouseDown += delegate (object s, OxyMouseDownEventArgs e)
            {
                // A press is ignored while any other line is flagged as moving, so two drags never
                // start together.
                if (e.ChangedButton != OxyMouseButton.Left || Move_La1 || Move_La2 || Move_La4)
                {
                    return;
                }
                Move_La3 = true;
                la3.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };

            la3.MouseMove += delegate (object s, OxyMouseEventArgs e)
            {
                // Only X is taken from the inverse transform, so the marker moves horizontally.
                la3.X = la3.InverseTransform(e.Position).X;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 1)
                    {
                        // Example: a frequency range of 0 to 1000 gives a midpoint of 500, so a
                        // marker at 700 gets Bottom alignment. Note that this comparison is
                        // reversed against the horizontal lines.
                        var mid = (tmpO.Axes[1].ActualMaximum + tmpO.Axes[1].ActualMinimum) / 2;
                        la3.TextVerticalAlignment = la3.X > mid ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        // The format "0 Гц" rounds to a whole number, so 1234.6 shows as "V1 1235
                        // Гц".
                        la3.Text = "V1 "+la3.X.ToString(string.Format("0 {0}", tmpO.Axes[1].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };

            // Clears the flag so other lines can start a drag again, and restores the thickness
            // that MouseDown multiplied.
            la3.MouseUp += delegate(object s, OxyMouseEventArgs e)
            {
                Move_La3 = false;
                la3.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };

            tmpO.Annotations.Add(la3);

            // Second vertical marker, labelled "V2", in the default colour. TextLinePosition 1
            // puts its text at the opposite end from V1.
            OxyPlot.Annotations.LineAnnotation la4 = new OxyPlot.Annotations.LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                TextHorizontalAlignment = HorizontalTextAlign.Right,
                TextVerticalAlignment = VerticalTextAlign.Top,
                X = 0,
                TextOrientation = AnnotationTextOrientation.AlongLine,
                TextLinePosition = 1
            };
            la4.MouseDown += delegate (object s, OxyMouseDownEventArgs e)
            {
                if (e.ChangedButton != OxyMouseButton.Left || Move_La1 || Move_La2 || Move_La3)
                {
                    return;
                }
                Move_La4 = true;
                la4.StrokeThickness *= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;
            };

            la4.MouseMove += delegate (object s, OxyMouseEventArgs e)
            {
                la4.X = la4.InverseTransform(e.Position).X;
                if (tmpO != null)
                {
                    if (tmpO.Axes != null && tmpO.Axes.Count > 1)
                    {
                        var mid = (tmpO.Axes[1].ActualMaximum + tmpO.Axes[1].ActualMinimum) / 2;
                        la4.TextVerticalAlignment = la4.X > mid ? VerticalTextAlign.Bottom : VerticalTextAlign.Top;
                        la4.Text = "V2 "+ la4.X.ToString(string.Format("0 {0}", tmpO.Axes[1].Title));
                        OnAnnotationChanged(new EventArgs());
                    }
                    tmpO.RefreshPlot(false);
                }
                e.Handled = true;
            };

            la4.MouseUp += delegate(object s, OxyMouseEventArgs e)
            {
                Move_La4 = false;
                la4.StrokeThickness /= 5;
                tmpO.RefreshPlot(false);
                e.Handled = true;


              
            };

            tmpO.Annotations.Add(la4);


            // Goes through the property so PropertyChanged is raised for the finished model.
            ModelRZ = tmpO;


        }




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

        public class Item
        {
            public string Label { get; set; }

            public double Value1 { get; set; }
            public double Value2 { get; set; }
            public double Value3 { get; set; }
        }

    }


    /// <summary>
    /// Holds a list of measurement tables. The list is created empty, so callers can add tables
    /// without checking for null.
    /// </summary>
    public class TablesCollection
    {
        public TablesCollection()
        {
            Tables = new ObservableCollection<MeasuresTable>();
        }
        public ObservableCollection<MeasuresTable> Tables { get; set; }
    }

    //Table
    public class MeasuresTable
    {
        /// <summary>
        /// Starts each table with an empty observable collection, so views bound to Measures see
        /// each added measurement.
        /// </summary>
        public MeasuresTable()
        {
            Measures = new ObservableCollection<Measurement>();
        }
        public ObservableCollection<Measurement> Measures { get; set; }
    }



    /// <summary>
    /// One data row whose property names F, R, FI, Z and X are the DataField strings used by the
    /// ViewModelRZ series. Renaming any of them would stop the matching series from finding its
    /// value.
    /// </summary>
    public class Measurement
    {

        /// <summary>
        /// The parameter order (f, z, r, x, fi) differs from the order of the property
        /// declarations, so callers must pass the arguments in this order.
        /// </summary>
        public Measurement(double f, double z, double r, double x, double fi)
        {
            F = f;
            Z = z;
            R = r;
            X = x;
            FI = fi;
        }
        public double F { get; set; }
        public double X { get; set; }
        public double Z { get; set; }
        public double R { get; set; }
        public double FI { get; set; }


    }
}
