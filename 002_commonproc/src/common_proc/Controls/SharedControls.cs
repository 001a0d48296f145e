/*
 * Four WPF controls used by the windows, each independent of the others: a number box that commits
 * its binding on Enter, a round indicator blinked by a DispatcherTimer, a round gauge whose
 * pointer angle comes from a value clamped to a range, and an IPv4 box that filters typed
 * characters. The gauge's range and step limits come from SetMinMaxScale. Until it is called they
 * stay 0..100 for the value and 0.001..100 for the step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace common_proc.Controls
{
    /// <summary>
    /// Entry box for a number (with unit text from its converter): Enter commits the Text binding, focus selects all.
    /// </summary>
    public class TextBoxDigital : TextBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Enter pushes the text to the bound source at once, so a binding that updates on
            // focus loss gets the value without leaving the box. With no binding the
            // null-conditional call does nothing.
            if (e.Key == Key.Enter)
                GetBindingExpression(TextProperty)?.UpdateSource();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Selecting everything on focus lets the next keystroke replace the whole value.
            SelectAll();
        }
    }

    /// <summary>
    /// Round indicator: while IsFlashed it blinks red/green every FlashInterval ms (0: steady green), else shows State.
    /// </summary>
    public class FlashButtonRG : FrameworkElement
    {
        readonly DispatcherTimer timer = new DispatcherTimer();
        bool phase;

        public FlashButtonRG()
        {
            // Each tick flips phase and redraws, and OnRender reads phase to choose red or green.
            timer.Tick += (s, e) => { phase = !phase; InvalidateVisual(); };
        }

        public double RadiusCircle { get; set; } = 6;
        public double HighlightedThickness { get; set; } = 1;
        public int FlashInterval { get; set; } = 500;
        public Brush State { get; set; } = Brushes.White;

        bool isFlashed;
        public bool IsFlashed
        {
            get { return isFlashed; }
            set
            {
                isFlashed = value;
                // Every set starts again from phase false and stops the timer. A FlashInterval
                // changed meanwhile only takes effect the next time IsFlashed is set.
                phase = false;
                timer.Stop();
                if (value && FlashInterval > 0)
                {
                    timer.Interval = TimeSpan.FromMilliseconds(FlashInterval);
                    timer.Start();
                }
                InvalidateVisual();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The desired size is the circle's diameter plus the outline on both sides; the
            // defaults 6 and 1 give 14 by 14.
            return new Size(2 * RadiusCircle + 2 * HighlightedThickness, 2 * RadiusCircle + 2 * HighlightedThickness);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // With FlashInterval 0 the timer never starts, so a flashed indicator shows steady
            // lime green.
            Brush fill = !isFlashed ? State : (FlashInterval > 0 && phase ? Brushes.Red : Brushes.LimeGreen);
            dc.DrawEllipse(fill, new Pen(Brushes.Gray, HighlightedThickness), new Point(ActualWidth / 2, ActualHeight / 2), RadiusCircle, RadiusCircle);
        }
    }

    /// <summary>
    /// Round gauge for a generator value: a pointer shows dValue within dMinTek..dMaxTek; the wheel and
    /// Inc/DecParam move it by StepParam, Inc/DecStepParam change the step tenfold.
    /// </summary>
    public class hfCircleGaugeOM : FrameworkElement
    {
        public static readonly DependencyProperty dValueProperty = DependencyProperty.Register("dValue", typeof(double), typeof(hfCircleGaugeOM),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty StepParamProperty = DependencyProperty.Register("StepParam", typeof(double), typeof(hfCircleGaugeOM),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double dValue { get { return (double)GetValue(dValueProperty); } set { SetValue(dValueProperty, value); } }
        public double StepParam { get { return (double)GetValue(StepParamProperty); } set { SetValue(StepParamProperty, value); } }

        public double dMinTek = 0, dMaxTek = 100;
        double dMinStep = 0.001, dMaxStep = 100, angle;
        public string stRazmernost = "";
        public IValueConverter _Converter_;
        /// <summary>The unit mode the owner shows the value in (its own numbering).</summary>
        public int ParamValue;

        public hfCircleGaugeOM()
        {
            Width = Height = 90;
        }

        public void SetMinMaxScale(double min, double max, double minStep, double maxStep = double.NaN)
        {
            dMinTek = min;
            dMaxTek = max;
            dMinStep = minStep;
            // Without maxStep the largest step is the whole span, so a 0..100 range gives 100. The
            // step is then reset to minStep.
            dMaxStep = double.IsNaN(maxStep) ? max - min : maxStep;
            SetStepParam(minStep);
        }

        public void SetDefaultScale(double value)
        {
            // The value is clamped to the range, so IncParam at dMaxTek leaves it unchanged.
            dValue = Math.Min(Math.Max(value, dMinTek), dMaxTek);
            SetAngle(dValue);
        }

        /// <summary>Turns the pointer to value's place on the scale (270° from dMinTek to dMaxTek).</summary>
        public void SetAngle(double value)
        {
            double span = dMaxTek - dMinTek;
            // With range 0..100, a value of 25 gives 270 * 25 / 100 = 67.5°. An empty or inverted
            // range gives 0.
            angle = span > 0 ? 270 * (Math.Min(Math.Max(value, dMinTek), dMaxTek) - dMinTek) / span : 0;
            InvalidateVisual();
        }

        /// <summary>Sets the step (double.MinValue keeps the current one) and keeps it within dMinStep..dMaxStep.</summary>
        public void SetStepParam(double step)
        {
            if (step > double.MinValue) StepParam = step;
            // With dMinStep 0.001 and dMaxStep 100, IncStepParam at step 100 asks for 1000 and is
            // clamped back to 100. The inner Math.Max keeps the bounds ordered when dMaxStep is
            // below dMinStep.
            StepParam = Math.Max(dMinStep, Math.Min(StepParam, Math.Max(dMinStep, dMaxStep)));
        }

        public void IncParam() { SetDefaultScale(dValue + StepParam); }
        public void DecParam() { SetDefaultScale(dValue - StepParam); }
        public void IncStepParam() { SetStepParam(StepParam * 10); }
        public void DecStepParam() { SetStepParam(StepParam / 10); }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Delta > 0) IncParam(); else DecParam();
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var c = new Point(ActualWidth / 2, ActualHeight / 2);
            double r = Math.Max(1, Math.Min(ActualWidth, ActualHeight) / 2 - 2);
            dc.DrawEllipse(Brushes.WhiteSmoke, new Pen(Brushes.Gray, 2), c, r, r);
            // Angle 0 points at 135°, down-left on screen because WPF's Y axis grows downward.
            // Angle 270 points at 405°, down-right, so the scale runs clockwise over the top.
            double a = (135 + angle) * Math.PI / 180;
            dc.DrawLine(new Pen(Brushes.Red, 3), c, new Point(c.X + 0.8 * r * Math.Cos(a), c.Y + 0.8 * r * Math.Sin(a)));
        }
    }

    /// <summary>
    /// Entry box for an IPv4 address (Text "a.b.c.d"): takes only digits and dots.
    /// </summary>
    public class IPAddressControl : TextBox
    {
        public IPAddressControl()
        {
            // 15 characters is the length of the longest dotted address, 255.255.255.255.
            MaxLength = 15;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            foreach (char ch in e.Text)
                if (!char.IsDigit(ch) && ch != '.') e.Handled = true;
            base.OnPreviewTextInput(e);
        }
    }
}
