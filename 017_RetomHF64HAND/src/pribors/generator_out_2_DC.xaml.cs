/*
 * Hosts the control window for the generator's second DC output: a voltage gauge and text box, a
 * fixed frequency, an on/off toggle and a choice among three output resistances. Voltage reaches
 * dataGen from the gauge's arrow keys, buttons or text box through onChangeU, which is parsed by
 * onChangeU_. It is forwarded with SendMsg only while the on/off toggle is checked. Switching on
 * starts the output with StartOut2 and sends voltage and frequency. Switching off by user click
 * also runs a hardware shutdown sequence, while calls with a null sender (from btnOffPribor or
 * message 171/1) only reset the controls.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using RetomHF64_HAND.Properties;
using DrvRetHF64;
using common_proc.Controls;
using proc_func_const;

namespace RetomHF64_HAND.pribors
{
    /// <summary>
    /// Interaction logic for Generator_Out_2_DC.xaml
    /// </summary>
    public partial class Generator_Out_2_DC
    {
        /// <summary>
        /// Current output settings: dFreq1 starts at 250 and dVoltage at 0 in the constructor,
        /// dVoltage is replaced by onChangeU, and both are sent by SendMsg codes 22 and 34 under
        /// message 70.
        /// </summary>
        private Gen dataGen;

        /// <summary>
        /// //ТИП АКТИВНОГО СОПРОТИВЛЕНИЯ 1 - 75 Ом, 2 - 600 Ом
        /// </summary>
        public byte iCheckR;

        /// <summary>
        /// InitializeComponent must run first because every later step touches XAML controls; the U
        /// gauge gets its range and step limits before its initial angle is set from dataGen.
        /// </summary>
        public Generator_Out_2_DC(GroupMediator Mediator = null)
        {
            InitializeComponent();
            lbRetomHFConnect = lpRetomHFConnect;
            hfCircleGauge_U.SetMinMaxScale(Constants.MIN_U_GEN_2_DC, Constants.MAX_U_GEN_2_DC, Constants.MIN_U_STEP_GEN_2_DC, Constants.MAX_U_STEP_GEN_2_DC);
            SetMediator(Mediator);
            DataContext = new VM_VB
                              {
                                  ValueInBox = "1"
                              };
            dataGen.dFreq1 = 250.0;
            dataGen.dVoltage = 0.0;
            hfCircleGauge_F.SetAngle((double)dataGen.dFreq1);
            hfCircleGauge_F.dValue = (double) dataGen.dFreq1;
            hfCircleGauge_U.SetAngle((double)dataGen.dVoltage);
            hfCircleGauge_U.dValue = (double)dataGen.dVoltage;
            // The ConverterParameter of each text box's Text binding is copied into the matching
            // gauge's stRazmernost; if a box has no binding the gauge keeps its own value.
            var b = BindingOperations.GetBinding(mUgen, TextBox.TextProperty);
            if (b != null)
            {
                hfCircleGauge_U.stRazmernost = b.ConverterParameter.ToString();
            }
            b = BindingOperations.GetBinding(mFgen, TextBox.TextProperty);
            if (b != null)
            {
                hfCircleGauge_F.stRazmernost = b.ConverterParameter.ToString();
            }
            if (hfCircleGauge_U != null)
            {
                hfCircleGauge_U.ContextMenuClosing += OnHfCircleGaugeUOnContextMenuClosing;
                // Called once with null arguments so tbStep_U shows the gauge's step from the
                // start, not only after the first context menu closes.
                OnHfCircleGaugeUOnContextMenuClosing(null, null);
            }
            // ReSharper disable RedundantDelegateCreation
            LostKeyboardFocus += win_LostKeyboardFocus;
            GotFocus += win_GotFocus;
            // ReSharper restore RedundantDelegateCreation
            tbOnOff = btnOnOffGenerator;
        }

        private void win_GotFocus(object sender, RoutedEventArgs e)
        {
            FocusChanged();
        }

        private void win_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            FocusChanged();
        }

        /// <summary>
        /// isEdit becomes 1 while any of mFgen, mUgen or tbStep_U holds focus and 0 otherwise; if
        /// reading focus throws, it falls back to 0.
        /// </summary>
        void FocusChanged(object sender = null)
        {
            try
            {
                isEdit = (mFgen.IsFocused || mUgen.IsFocused || tbStep_U.IsFocused) ? 1 : 0;
            }
            catch (Exception)
            {
                Console.WriteLine("NoIsFocused");
                isEdit = 0;
            }
        }

        public override void ReceiveMsg(Int64 message, Int64 command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            const int Generator_HF_Command = 171;
            // The base handler is called before the switch, so every message reaches it once.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (message == Generator_HF_Command)
            {
                switch (command)
                {
                    case 1:
                        // The type check matches only a boxed Int64, so a boxed int 101 does not
                        // switch the output off; the null sender makes btnOnOffGeneratorOff reset
                        // only the controls, without the shutdown messages.
                        if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Int64 && (Int64)oParam1 == 101)
                        {
                            btnOnOffGeneratorOff(null, null);
                        }
                        break;
                    case 76:
                        // Hiding vb_change_U is marshalled through this window's Dispatcher, so
                        // command 76 may arrive from a non-UI thread.
                        Dispatcher.Invoke(new Action(() =>
                            {
                                vb_change_U.Visibility = Visibility.Hidden;
                            }));
                        break;
                }
            }
        }

        /// <summary>
        /// Frequency is always sent; voltage is sent, and vb_change_U shown, only when the toggle's
        /// IsChecked is true, so a null or false state sends frequency alone.
        /// </summary>
        private void onClickSendData_U_And_F(object sender, RoutedEventArgs e)
        {
            SendMsg(70, 22, dataGen.dFreq1);
            if (btnOnOffGenerator != null)
            {
                if (btnOnOffGenerator.IsChecked != null)
                {
                    if (btnOnOffGenerator.IsChecked.Value)
                    {
                        vb_change_U.Visibility = Visibility.Visible;
                        SendMsg(70, 34, dataGen.dVoltage);
                    }
                }
            }
        }

        /// <summary>
        /// iCheckR is reset to 0 and the three buttons are tested in order, so if several report
        /// checked the last one wins (600 over 75 over 0); with none checked it stays 0.
        /// </summary>
        private void onRout(object sender, RoutedEventArgs e)
        {
            iCheckR = 0;
            if (winGen_HF.RB_R_0.IsChecked != null)
            {
                if (winGen_HF.RB_R_0.IsChecked.Value == true)
                {
                    iCheckR = 0;
                }
            }

            if (winGen_HF.RB_R_75.IsChecked != null)
            {
                if (winGen_HF.RB_R_75.IsChecked.Value == true)
                {
                    iCheckR = 1;
                }
            }

            if (winGen_HF.RB_R_600.IsChecked != null)
            {
                if (winGen_HF.RB_R_600.IsChecked.Value == true)
                {
                    iCheckR = 2;
                }
            }
        }

        /// <summary>
        /// Marks the output started and locks R_OUT so the resistance cannot change while the
        /// output is on; btnSendData is enabled only in this state.
        /// </summary>
        private void btnOnOffGeneratorOn(object sender, RoutedEventArgs e)
        {
            boStart = true;
            R_OUT.IsEnabled = false;
            btnSendData.IsEnabled = true;
            // BeginInvoke queues the log entry to run after this handler returns; "0.000" formats
            // the voltage to three decimals, so 1.5 is logged as "U=1.500".
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, String.Format("Выход 2 DC вкл U={0:0.000}", dataGen.dVoltage), null, null, null, null);
                }));
            if (dataGen.dVoltage != null && dataGen.dFreq1 != null)
            {
                // StartOut2 receives only the frequency, with 0 for its other two arguments; the
                // voltage follows in the message just below.
                StartOut2((double) dataGen.dFreq1, 0, 0);
            }
            vb_change_U.Visibility = Visibility.Visible;
            SendMsg(70, 34, dataGen.dVoltage);
            SendMsg(70, 22, dataGen.dFreq1);
            // ReSharper disable PossibleNullReferenceException
            if (drv != null)
            {
                // ReSharper disable PossibleNullReferenceException
                var r = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                // ReSharper restore PossibleNullReferenceException
                if (r != null && r.bDEB_GEN2 == 1)
                {
                    // The extra log line is written only when the driver is a CDrvRetom whose
                    // parameters have bDEB_GEN2 equal to 1.
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            SendMsg(10001, 1, String.Format("GEN2 DC ВКЛ установливаем U {0}", dataGen.dVoltage), null, null, null, null);
                        }));
                }
            }
            // ReSharper restore PossibleNullReferenceException
        }

        /// <summary>
        /// Passes a null sender, so only the controls are reset and no shutdown messages or wait
        /// box are produced; always reports success.
        /// </summary>
        public override bool btnOffPribor()
        {
            btnOnOffGeneratorOff(null, null);
            return true;
        }

        /// <summary>
        /// Resets state and controls in every case and leaves vb_change_U hidden on exit, whichever
        /// branch runs.
        /// </summary>
        private void btnOnOffGeneratorOff(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(10001, 1, String.Format("Выход 2 DC выкл"), null, null, null, null);
                }));
            boStart = false;
            R_OUT.IsEnabled = true;
            btnSendData.IsEnabled = false;
            btnOnOffGenerator.IsChecked = false;
            vb_change_U.Visibility = Visibility.Visible;
            // A non-null sender means a user click: the output gets code 2, voltage 0 and
            // frequency back to the constructor's 250, then a 15 000 ms notice is shown, before
            // codes 108–110 are sent under message 90.
            if (sender != null)
            {
                SendMsg(70, 2);
                vb_change_U.Visibility = Visibility.Visible;
                SendMsg(70, 34, 0.0);
                SendMsg(70, 22, 250.0);
                MessageBoxEx.Show(this, "Подождите 15 сек. происходит выключение генератора", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 15000, true);
                SendMsg(90, 108, true);
                SendMsg(90, 109, true);
                SendMsg(90, 110, true);
            }
            vb_change_U.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns MIN_U_GEN_2_DC when the sender is null or the text does not parse, and swallows
        /// overflow and format errors. For "1,5" the comma becomes the invariant "." before
        /// parsing. The result is then multiplied by proc.ConvertFrom applied to the same text.
        /// </summary>
        double onChangeU_(object sender, TextChangedEventArgs e)
        {
            var t = (TextBoxDigital)sender;
            var tempF = Constants.MIN_U_GEN_2_DC;
            try
            {
                if (t != null)
                {
                    var s = t.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    tempF = double.Parse(proc.LeaveOnlyNumbers(s, false), CultureInfo.InvariantCulture);
                    tempF *= proc.ConvertFrom(s);
                }
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            return tempF;
        }

        /// <summary>
        /// Skips work while mUgen has focus, so typed text is applied only after focus leaves the
        /// box (onLostFocusU) or when the text changes from elsewhere, such as the gauge.
        /// </summary>
        private void onChangeU(object sender, TextChangedEventArgs e)
        {
            if (mUgen.IsFocused)
            {
                return;
            }
            double tempF = onChangeU_(sender, e);
            // The value is passed through CheckMaxMin with the output's voltage limits and the
            // gauge before it is shown or sent.
            tempF = CheckMaxMin(tempF, Constants.MIN_U_GEN_2_DC, Constants.MAX_U_GEN_2_DC, hfCircleGauge_U);
            var property = TextBox.TextProperty;
            var binding = BindingOperations.GetBindingExpression(mUgen, property);
            if (binding != null)
            {
                // UpdateSource then UpdateTarget writes the box text to the bound view model and
                // reads it back, so the box shows the bound value.
                binding.UpdateSource();
                binding.UpdateTarget();
            }
            hfCircleGauge_U.SetAngle((double)tempF);
            hfCircleGauge_U.dValue = (double)tempF;

            // The 1e-6 tolerance stops a voltage equal to the stored one from being resent; a null
            // stored voltage is never replaced here.
            if (dataGen.dVoltage != null && Math.Abs((double) dataGen.dVoltage - tempF) > 0.000001)
            {
                hfCircleGauge_U.SetAngle((double) tempF);
                hfCircleGauge_U.dValue = (double) tempF;
                dataGen.dVoltage = tempF;
                if (btnOnOffGenerator != null)
                {
                    if (btnOnOffGenerator.IsChecked != null)
                    {
                        if (btnOnOffGenerator.IsChecked.Value)
                        {
                            vb_change_U.Visibility = Visibility.Visible;
                            SendMsg(70, 34, dataGen.dVoltage);
                            // ReSharper disable PossibleNullReferenceException
                            if (drv != null)
                            {
                                // ReSharper disable PossibleNullReferenceException
                                var r = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                // ReSharper restore PossibleNullReferenceException
                                if (r != null && r.bDEB_GEN2 == 1)
                                {
                                    Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                        {
                                            SendMsg(10001, 1, String.Format("GEN2 DC установливаем U {0}", dataGen.dVoltage), null, null, null, null);
                                        }));
                                }
                            }
                            // ReSharper restore PossibleNullReferenceException
                        }
                    }
                }
            }
        }

        private void onLostFocusU(object sender, RoutedEventArgs e)
        {
            // The event argument is not used by the parsing, so passing null is enough to apply
            // the final typed value.
            onChangeU(sender, null);
        }

        /// <summary>
        /// Keys are handled only when the voltage box is not focused. Enter and Tab move focus to
        /// the next element without being marked handled. Left and Right step the voltage gauge and
        /// are marked handled so they do not also move focus or a caret.
        /// </summary>
        private void winGen_HF_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!mUgen.IsFocused)
            {
                if (e.Key == Key.Return || e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    var keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                }
                if (e.Key == Key.Right)
                {
                    Dispatcher.Invoke(new Action(() => hfCircleGauge_U.IncParam()));
                }
                else if (e.Key == Key.Left)
                {
                    Dispatcher.Invoke(new Action(() => hfCircleGauge_U.DecParam()));
                }
                if (e.Key == Key.Right || e.Key == Key.Left)
                {
                    e.Handled = true;
                }
            }
        }

        public override Rect GetRect()
        {
            // The window's saved bounds come from the WP_GEN2_DC setting, which SavePos writes.
            return Settings.Default.WP_GEN2_DC;
        }

        public override void SavePos()
        {
            // A NaN in any of the four bounds skips the save, so a window without set position or
            // size does not overwrite the stored rectangle.
            if (!(double.IsNaN(Left) || double.IsNaN(Top) || double.IsNaN(Width) || double.IsNaN(Height)))
            {
                Settings.Default.WP_GEN2_DC = GetPos();
            }
        }

        private void btnUp_U_Click(object sender, RoutedEventArgs e)
        {
            // Steps the voltage up by the gauge's current step; the Down button does the reverse.
            Dispatcher.Invoke(new Action(() => hfCircleGauge_U.IncParam()));
        }

        private void btnDown_U_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => hfCircleGauge_U.DecParam()));
        }

        /// <summary>
        /// After the gauge's step changes, tbStep_U is refreshed so the box shows the new step; the
        /// Down variant works the same way.
        /// </summary>
        private void btnUp_Ustep_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                hfCircleGauge_U.IncStepParam();
                proc.UpdateDataFrameworkElement(tbStep_U);
            }));
        }

        private void btnDown_Ustep_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    hfCircleGauge_U.DecStepParam();
                    proc.UpdateDataFrameworkElement(tbStep_U);
                }));
        }

        /// <summary>
        /// Refreshes tbStep_U from its data when the gauge's context menu closes.
        /// </summary>
        void OnHfCircleGaugeUOnContextMenuClosing(object o, ContextMenuEventArgs args)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    proc.UpdateDataFrameworkElement(tbStep_U);
                }));
        }

        private void tbStep_U_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Passes double.MinValue to SetStepParam, then refreshes tbStep_U to show the step
                // the gauge holds after the call.
                hfCircleGauge_U.SetStepParam(double.MinValue);
                proc.UpdateDataFrameworkElement(tbStep_U);
            }));
        }
    }
}
