/*
 * Holds a numeric text value and steps it up or down by factors of ten, within limits chosen by
 * Mode, from the up and down rectangles, the mouse wheel or the arrow keys. Edits in the inner
 * StepTxt box are copied into the Text dependency property, and key input is filtered to digits,
 * Backspace, Delete and comma. SetTextChanger parses Text with the invariant culture, applies one
 * step, writes the result back and raises PropertyChanged for Text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.Controls
{
    public partial class StepText
    {
        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string), typeof(StepText),
                                            new PropertyMetadata("0.1",TextChanged));
        public static readonly DependencyProperty ModeProperty =
                DependencyProperty.Register("Mode", typeof(int), typeof(StepText),
                                            new PropertyMetadata(0, ModeChanged));

        /// <summary>
        /// The invariant culture makes parsing and output use '.' as the decimal point whatever the
        /// system settings are.
        /// </summary>
        readonly CultureInfo _ci = CultureInfo.InvariantCulture;

        public StepText()
        {
            InitializeComponent();
        }
        
        public String Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value );
            }
        }
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public int Mode
        {
            get
            {
                return (int)GetValue(ModeProperty);
            }
            set
            {
                SetValue(ModeProperty, value);
            }
        }
        private static void ModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void RectUp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetTextChanger(1);
        }

        private void RectDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetTextChanger(-1);
        }

        private void StepTxt_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the sign of the wheel delta matters: any positive delta steps up once, and zero
            // or a negative delta steps down once.
            SetTextChanger(e.Delta);
        }
        private void SetTextChanger(int delta)
        {
            // A typed comma is read as the decimal point. An empty or non-numeric Text counts as 0.
            double c;
            if (!double.TryParse((Text ?? "").Replace(',', '.'), NumberStyles.Float, _ci, out c))
                c = 0;
            // Mode 0 keeps results between 0.05 and 100. Mode 1 raises the floor to 0.35 and the
            // lowest up-step target to 1. Mode 2 widens the range to 0.001 to 1000.
            var max = 100d;
            var min = 0.05;
            var maxT = 100d;
            var minT = 0.1;
            if (Mode == 1)
            {
                max = 100d;
                min = 0.35;
                minT =1d;
            }
            if (Mode == 2)
            {
                max = 1000d;
                maxT = 1000d;
                min = 0.001;
                minT = 0.001;
            }
            // Going up, a value above max/10 jumps to max, one below min snaps to min, one below
            // minT snaps to minT, and any other is multiplied by 10. Mode 0 examples: 5 becomes
            // 50, 20 becomes 100, 0 becomes 0.05 and 0.07 becomes 0.1.
            if (delta > 0)
            {
                if (c > max/10)
                    c = max;
                else if (c < min)
                    c = min;
                else if (c < minT)
                    c = minT;
                else
                    c *= 10;
            }
            else
            {
                // Going down, a value above max clamps to max, one below min*10 drops to min, one
                // above maxT clamps to maxT, and any other is divided by 10. Mode 0 examples: 5
                // becomes 0.5 and 0.3 becomes 0.05; in Mode 2, 2000 becomes 1000.
                if (c > max)
                    c = max;
                else if (c < min*10)
                    c = min;
                else if (c > maxT)
                    c = maxT;
                else
                    c /= 10;
            }
            // Written with the invariant culture, so the decimal separator is '.', as in 0.05.
            Text = Convert.ToString(c, _ci);
            NotifyPropertyChanged("Text");
        }
        private void StepTxt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                SetTextChanger(1);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Down)
            {
                SetTextChanger(-1);
                e.Handled = true;
                return;
            }
            // Left and Right are swallowed, so the caret cannot be moved with the arrow keys.
            if (e.Key == Key.Left)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Right)
            {
                e.Handled = true;
                return;
            }
            // Any key other than a top-row or keypad digit, Backspace, Delete or comma is blocked,
            // so comma is the only separator key let through.
            if (e.Key < Key.D0 || e.Key > Key.D9)
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                    if (e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.OemComma)
                        e.Handled = true;
        }

        
        private void StepTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Copies the inner box's text into the dependency property on every edit, so a step
            // always starts from what the user has typed.
            Text = StepTxt.Text;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
