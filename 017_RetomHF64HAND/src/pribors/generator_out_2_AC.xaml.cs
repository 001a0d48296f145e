/*
 * A window for setting the frequency and voltage of a generator output through two circular
 * gauges, their text boxes and step buttons, with an on/off toggle and a send button. Typed values
 * are parsed with their unit suffix, clamped by CheckMaxMin, shown on the gauges and kept in
 * dataGen. Changed values go to the generator through SendMsg as CMD_SET_FREQUENCY_13btn and
 * CMD_SET_VOLTAGE_6btn, and voltage goes only while the toggle is checked. The off handler also
 * runs from btnOffPribor and from ReceiveMsg on a write-event error. The window rectangle is
 * stored in the WP_GEN2_AC setting.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Input;
using DrvRetHF64;
using RetomHF64_HAND.Properties;
using common_proc.Controls;
using proc_func_const;

namespace RetomHF64_HAND.pribors
{
	public partial class Generator_Out_2_AC : WindowPribor
    {
        /// <summary>
        /// Output resistance choice written by onRout: 0, 1 or 2 for the three radio buttons, and 1
        /// if none of them is checked.
        /// </summary>
        public Byte iCheckR = 1;

        /// <summary>
        /// Last accepted frequency and voltage. Both are nullable, and the change handlers compare
        /// new input against them so that an unchanged value is not resent.
        /// </summary>
        Gen dataGen;
        /// <summary>The driver (WindowPribor.drv) as its type, for the members this window reads from it.</summary>
        new DrvRetHF64.CDrvRetom drv { get { return base.drv as DrvRetHF64.CDrvRetom; } set { base.drv = value; } }
        /// <summary>
        /// The scales are set before the default values are written, so the gauges position 50 and
        /// 0 inside their final ranges.
        /// </summary>
        public Generator_Out_2_AC(GroupMediator Mediator = null)
        {
            InitializeComponent();

			// Points the inherited label field at this window's connection label.
			lbRetomHFConnect            =   lpRetomHFConnect;

            // The frequency gauge steps by 1, and the voltage gauge steps by the constant minimum
            // voltage step.
            hfCircleGauge_F.SetMinMaxScale(Constants.MIN_FREQ_GEN_2_AC, Constants.MAX_FREQ_GEN_2_AC, 1d, -1d);
            hfCircleGauge_U.SetMinMaxScale(Constants.MIN_U_GEN_2_AC, Constants.MAX_U_GEN_2_AC, Constants.MIN_U_STEP_GEN_2_AC, -1d);

            SetMediator(Mediator);
            DataContext = new VM_VB { ValueInBox = "1" };

            // Параметры прибора
            dataGen.dFreq1              = 50;
            // Angle, value and default scale all start at 50, so the needle, the stored value and
            // the gauge's reset point agree on open.
            hfCircleGauge_F.SetAngle((double)dataGen.dFreq1);
            hfCircleGauge_F.dValue      = (double)dataGen.dFreq1;
            hfCircleGauge_F.SetDefaultScale((double)dataGen.dFreq1);

            // The voltage starts at 0, so switching on sends 0 until the user sets a value.
            dataGen.dVoltage            = 0.0; //0 В
            hfCircleGauge_U.SetAngle((double)dataGen.dVoltage);
            hfCircleGauge_U.dValue      = (double)dataGen.dVoltage;

            // Each gauge copies the ConverterParameter of its text box binding into stRazmernost,
            // so the gauge and the box show the same unit.
            var be = BindingOperations.GetBinding(mUgen, TextBox.TextProperty);
            if (be != null) hfCircleGauge_U.stRazmernost = be.ConverterParameter.ToString();
            be = BindingOperations.GetBinding(mFgen, TextBox.TextProperty);
            if (be != null) hfCircleGauge_F.stRazmernost = be.ConverterParameter.ToString();

            // The handler is attached and then called once with nulls, so each step box shows the
            // gauge's initial step before any menu has been opened.
            if (hfCircleGauge_U != null)
            {
                hfCircleGauge_U.ContextMenuClosing += OnHfCircleGaugeUOnContextMenuClosing;
                OnHfCircleGaugeUOnContextMenuClosing(null, null);
            }
            if (hfCircleGauge_F != null)
            {
                hfCircleGauge_F.ContextMenuClosing += OnHfCircleGaugeFOnContextMenuClosing;
                OnHfCircleGaugeFOnContextMenuClosing(null, null);
            }
            // Both focus events end in FocusChanged, which recomputes the flag from the controls'
            // current state.
            LostKeyboardFocus += win_LostKeyboardFocus;
            GotFocus += win_GotFocus;

            tbOnOff = btnOnOffGenerator;
        }


        private void win_GotFocus(object sender, RoutedEventArgs e)
        {
            FocusChanged(null);
        }
        private void win_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FocusChanged(null);
        }

        /// <summary>
        /// Sets isEdit to 1 while the voltage box or the voltage step box has focus, and to 0
        /// otherwise. The || is evaluated before ?:, so either box having focus gives 1. If the
        /// focus query throws, the flag drops to 0.
        /// </summary>
        private void FocusChanged(object sender = null)
        {
            // выставляем признак редактирования 
            try
            {
                isEdit = mUgen.IsFocused || tbStep_U.IsFocused == true ? 1 : 0;
            }
            catch (Exception)
            {
                Console.WriteLine(@"NoIsFocused");
                isEdit = 0;
            }
        }

		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null,
			object oParam6 = null)
		{
			// The base handler runs before the local handling, so any base-side effects happen
			// once for each message.
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			// Only WM_PRIBOR_RX_DATA is handled here, and every other message is left to the base
			// handler.
			if (message == (long) Messages.WM_PRIBOR_RX_DATA)
			{
				switch (command)
				{
					case (long) CommandsFromPribors.CMD_ERR_CONNECT:
						// The type code is checked before the unboxing cast, so an oParam1 boxed
						// as another numeric type is skipped instead of throwing. A null sender
						// also skips the manual shutdown branch of the off handler.
						if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Int64 && (long)oParam1 == (long)Errors.ERR_WRITE_EVENT)
						{
							// Сбрасываем признак старта генератора, т.к. в генераторе вышла ошибка, связанная в Write_Event, когда вылетает ошибка!!!
							// Нажатие кнопки - это приём сообщения !!!
							btnOnOffGeneratorOff(null, null);
						}
						break;

					case (long) CommandsFromPribors.CMD_GET_FILTRS:
						// Dispatcher.Invoke runs the change on the window's thread whichever
						// thread delivers the message.
						Dispatcher.Invoke(new Action(() => { vb_change_U.Visibility = Visibility.Hidden; }));
						break;
				}
			}
		}

        /// <summary>
        /// Frequency is always sent, but voltage is sent only while the toggle is checked. The send
        /// button is enabled only between switching on and switching off.
        /// </summary>
        private void onClickSendData_U_And_F(object sender, RoutedEventArgs e)
        {
            SendMsg((byte)Types.TRH_GENERATOR, (long)CommandsToPribors.CMD_SET_FREQUENCY_13btn, dataGen.dFreq1);

            if (btnOnOffGenerator != null && btnOnOffGenerator.IsChecked == true)
            {
                vb_change_U.Visibility = Visibility.Visible;
                SendMsg((byte)Types.TRH_GENERATOR, (long)CommandsToPribors.CMD_SET_VOLTAGE_6btn, dataGen.dVoltage);
            }
        }

        /// <summary>
        /// Checks run in order, so if several radio buttons report checked, the last match wins.
        /// </summary>
        private void onRout(object sender, RoutedEventArgs e)
        {
            iCheckR = 1;
            if (winGen_HF.RB_R_0.IsChecked == true) iCheckR = 0;
            if (winGen_HF.RB_R_75.IsChecked == true) iCheckR = 1;
            if (winGen_HF.RB_R_600.IsChecked == true) iCheckR = 2;
        }

        /// <summary>
        /// Switching on disables R_OUT so the output choice stays fixed while running, and it
        /// enables the send button. It then sends voltage before frequency.
        /// </summary>
        private void btnOnOffGeneratorOn(object sender, RoutedEventArgs e)
        {
            //  на модуле, с которым соединились
            boStart                 = true;
            R_OUT.IsEnabled         = false;
            btnSendData.IsEnabled   = true;
            // BeginInvoke queues the log entry, so it is written after this handler returns.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg((long)Messages.WM_ERR_OUT, (long)CommandsToSave.CMD_SETTINGS, String.Format("Выход 2 AC вкл F={0:0.000}, U={1:0.000}", dataGen.dFreq1, dataGen.dVoltage))), null);
            // StartOut2 runs only when both stored values are present.
            if (dataGen.dVoltage != null && dataGen.dFreq1 != null)
                StartOut2((double)dataGen.dFreq1, 0, (byte)1);
            // The label is shown when the voltage is below 1 and hidden otherwise.
            if (lbИ != null)
                if (dataGen.dVoltage != null && dataGen.dVoltage < (double)1) lbИ.Visibility = Visibility.Visible; else lbИ.Visibility = Visibility.Hidden;

            vb_change_U.Visibility = Visibility.Visible;
            SendMsg((byte) Types.TRH_GENERATOR, (long) CommandsToPribors.CMD_SET_VOLTAGE_6btn,
                    dataGen.dVoltage);
            SendMsg((byte) Types.TRH_GENERATOR, (long) CommandsToPribors.CMD_SET_FREQUENCY_13btn, dataGen.dFreq1);

            if (drv != null)
            {
                RetomHF64_Parameters si = drv._RetomHF64_Parameters_;
                if (si != null && si.bDEB_GEN2 == 1)
                    Dispatcher.CurrentDispatcher.Invoke(new Action(() => SendMsg((long)Messages.WM_ERR_OUT,
                        (long)CommandsToSave.CMD_SETTINGS,
                        string.Format("GEN2 AC ВКЛ установливаем F {0}, U {1}", dataGen.dFreq1,
                            dataGen.dVoltage))), null);
            }
        }

        /// <summary>
        /// Uses a null sender, so a programmatic switch-off skips zeroing the outputs and the
        /// 15-second wait, and it always reports success.
        /// </summary>
        public override bool btnOffPribor() {
            btnOnOffGeneratorOff(null, null);
            return true;
        }
        /// <summary>
        /// Resets the running flag and the controls first, so the window shows the off state even
        /// on the short path taken from ReceiveMsg and btnOffPribor.
        /// </summary>
        private void btnOnOffGeneratorOff(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg((long)Messages.WM_ERR_OUT,    (long)CommandsToSave.CMD_SETTINGS, String.Format("Выход 2 AC выкл"))), null);
            boStart                             = false;
            R_OUT.IsEnabled                     = true;
            btnSendData.IsEnabled               = false;
            btnOnOffGenerator.IsChecked         = false;
            // The indicator is shown here and hidden at the end, so it stays visible during the
            // manual shutdown sequence.
            vb_change_U.Visibility              = Visibility.Visible;

            if (sender != null) // ручное отключение 18 августа 2014 - сделал искуственную задержку на 15 сек.
            {
                // A manual switch-off first sends voltage 0 and frequency 50. It then blocks on a
                // 15000 ms message box and only afterwards sends CMD_INIT_STRUCT_16btn.
                SendMsg((byte)Types.TRH_GENERATOR, (long)CommandsToPribors.CMD_SET_VOLTAGE_6btn, (double)0);
                SendMsg((byte)Types.TRH_GENERATOR, (long)CommandsToPribors.CMD_SET_FREQUENCY_13btn, (double)50);

                MessageBoxEx.Show(this, "Подождите 15 сек. происходит выключение генератора", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, 15000, true);
                SendMsg((byte)Types.TRH_GENERATOR, (long)CommandsToPribors.CMD_INIT_STRUCT_16btn);
            }

            vb_change_U.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Обработка переданного значения напряжения - добавлен множитель mV или mkV для работы с этими значениями
        /// </summary>
        private double onChangeU_(object sender, TextChangedEventArgs e)
        {
            var vv = (TextBoxDigital) sender;
            var readResult = Constants.MIN_U_GEN_2_AC;
            try
            {
                if (vv != null)
                {
                    var stReadResult = vv.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    readResult  = double.Parse(proc.LeaveOnlyNumbers(stReadResult, false), CultureInfo.InvariantCulture);
                    readResult *= proc.ConvertFrom(stReadResult);
                }
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            return readResult;
        }

        /// <summary>
        /// Does nothing while the voltage box has focus, so partly typed text is not applied.
        /// onLostFocusU calls this again once focus leaves.
        /// </summary>
        private void onChangeU(object sender, TextChangedEventArgs e)
        {
            if (mUgen.IsFocused) return;

            var readResult=onChangeU_(sender, e);
            // The value is clamped before it reaches the binding, the gauge or the generator.
            readResult = CheckMaxMin(readResult, Constants.MIN_U_GEN_2_AC, Constants.MAX_U_GEN_2_AC, hfCircleGauge_U);

            var tbP = TextBox.TextProperty;
            var be = mUgen.GetBindingExpression(tbP);
            if (be != null)
            {
                // The round trip pushes the text into the source and reads it back, so the box
                // shows the value in the converter's format.
                be.UpdateSource(); //Устанавливаем значение для source из target(TextBox) 
                be.UpdateTarget(); //Устанавливаем значение для target(TextBox) из source
            }

            hfCircleGauge_U.SetAngle(readResult);
            hfCircleGauge_U.dValue = readResult;
            if (lbИ != null)
                lbИ.Visibility      = readResult < (double) 1 ? Visibility.Visible : Visibility.Hidden;

            // A difference over 1e-6 counts as a change, so float noise from the round trip does
            // not resend the same voltage.
            if (dataGen.dVoltage != null && Math.Abs((double) dataGen.dVoltage - readResult) > 0.000001)
            {
                hfCircleGauge_U.SetAngle(readResult);
                hfCircleGauge_U.dValue = readResult;
                dataGen.dVoltage = readResult;

                // A new voltage is stored even while the generator is off, but it is sent only
                // while the toggle is checked.
                if (btnOnOffGenerator != null && btnOnOffGenerator.IsChecked == true)
                {
                    vb_change_U.Visibility = Visibility.Visible;
                    SendMsg((byte) Types.TRH_GENERATOR, (long) CommandsToPribors.CMD_SET_VOLTAGE_6btn,
                        (double) dataGen.dVoltage);

                    if (drv != null)
                    {
                        var si = drv._RetomHF64_Parameters_;
                        if (si != null && si.bDEB_GEN2 == 1)
                            Dispatcher.CurrentDispatcher.Invoke(new Action(() => SendMsg((long)Messages.WM_ERR_OUT,
                                (long)CommandsToSave.CMD_SETTINGS,
                                string.Format("GEN2 AC установливаем U {0}", dataGen.dVoltage))), null);
                    }
                }
            }
        }

        private void onLostFocusU(object sender, RoutedEventArgs e)
        {
            onChangeU(sender, null);
        }
        /// <summary>
        /// Обработка переданного значения частоты с учётом множителя размерности
        /// </summary>
        private double onChangeF(object sender, TextChangedEventArgs e)
        {
            var vv = (TextBoxDigital) sender;
            var readResult = Constants.MIN_FREQ_GEN_2_AC;
            try
            {
                if (vv != null)
                {
                    var stReadResult = vv.Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                    readResult  = double.Parse(proc.LeaveOnlyNumbers(stReadResult, false), CultureInfo.InvariantCulture);
                    readResult *= proc.ConvertFrom(stReadResult);
                }
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            return readResult;
        }
        /// <summary>
        /// Unlike onChangeU, this checks the focus of the sender box itself.
        /// </summary>
        private void onChangeF1(object sender, TextChangedEventArgs e)
        {
            var vv = sender as TextBoxDigital;
            if (vv != null && vv.IsFocused) return;

            var readResult = onChangeF(sender, e);
            readResult = CheckMaxMin(readResult, Constants.MIN_FREQ_GEN_2_AC, Constants.MAX_FREQ_GEN_2_AC, hfCircleGauge_F);

            var tbP = TextBox.TextProperty;
            // The gauge to move is taken from the binding's DataItem. If the box is not bound to a
            // hfCircleGaugeOM, the text is still refreshed but no gauge moves.
            hfCircleGaugeOM hfGauge = null;
            System.Windows.Data.BindingExpression be = null; 
            if (vv != null)
            {
                be = vv.GetBindingExpression(tbP);
                if (be != null) hfGauge = be.DataItem as hfCircleGaugeOM;
            }
            if (be != null)
            {
                be.UpdateSource(); //Устанавливаем значение для source из target(TextBox) 
                be.UpdateTarget(); //Устанавливаем значение для target(TextBox) из source
                if (hfGauge != null)
                {
                    hfGauge.SetAngle(readResult);
                    hfGauge.dValue = readResult;
                }
            }

            // Unlike voltage, a changed frequency is sent even when the generator is off.
            if (dataGen.dFreq1 != null && Math.Abs((double) dataGen.dFreq1 - readResult) > 0.000001)
            {
                if (hfGauge != null)
                {
                    hfGauge.SetAngle(readResult);
                    hfGauge.dValue = readResult;
                }
                dataGen.dFreq1 = readResult;
                SendMsg((byte)Types.TRH_GENERATOR, (long)CommandsToPribors.CMD_SET_FREQUENCY_13btn, dataGen.dFreq1);
            }
        }

        private void onLostFocusF(object sender, RoutedEventArgs e)
        {
            onChangeF1(sender, null);
        }

        private void winGen_HF_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While the voltage box has focus, keys keep their normal behavior, so arrows move the
            // caret instead of the gauge.
            if (mUgen.IsFocused) return;

            // Moving focus on Enter or Tab fires the lost-focus handlers, which apply the typed
            // value.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                var moveFocusDirection = new TraversalRequest(FocusNavigationDirection.Next);
                var focueElement = Keyboard.FocusedElement as UIElement;
                if (focueElement != null) focueElement.MoveFocus(moveFocusDirection);
            }
            if (e.Key == Key.Right)
            {
                Dispatcher.Invoke(new Action(() => { hfCircleGauge_U.IncParam(); }));
            }
            else if (e.Key == Key.Left)
            {
                Dispatcher.Invoke(new Action(() => { hfCircleGauge_U.DecParam(); }));
            }
            // Only the arrow keys are marked handled, so they change the voltage gauge without
            // reaching other controls.
            if (e.Key == Key.Right || e.Key == Key.Left) e.Handled = true;
        }
        public override  Rect GetRect() { return Settings.Default.WP_GEN2_AC; }
        public override void SavePos()
        {
            // Width and Height are NaN while sized automatically. In that case nothing is saved,
            // so the stored rectangle stays usable.
            if (!(Double.IsNaN(Left) || Double.IsNaN(Top) || Double.IsNaN(Width) || Double.IsNaN(Height)))
            {
                Settings.Default.WP_GEN2_AC = GetPos();
            }
        }

        /// <summary>
        /// From the window's own thread, Dispatcher.Invoke runs the step at once. The gauge applies
        /// its current step to its value.
        /// </summary>
        private void btnUp_F1_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { hfCircleGauge_F.IncParam(); }));
        }

        private void btnDown_F1_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { hfCircleGauge_F.DecParam(); }));
        }

        private void btnUp_U_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { hfCircleGauge_U.IncParam(); }));
        }

        private void btnDown_U_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { hfCircleGauge_U.DecParam(); }));
        }

        /// <summary>
        /// Step buttons change the gauge's step rather than its value, and then reread the step
        /// into its text box.
        /// </summary>
        private void btnUp_Ustep_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { hfCircleGauge_U.IncStepParam(); proc.UpdateDataFrameworkElement(tbStep_U); }));
        }

        private void btnDown_Ustep_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { hfCircleGauge_U.DecStepParam(); proc.UpdateDataFrameworkElement(tbStep_U); }));
        }

        private void btnUp_Fstep_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { hfCircleGauge_F.IncStepParam(); proc.UpdateDataFrameworkElement(tbStep_F); }));
        }

        private void btnDown_Fstep_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => { hfCircleGauge_F.DecStepParam(); proc.UpdateDataFrameworkElement(tbStep_F); }));
        }

        /// <summary>
        /// Refreshes the step box after the gauge menu closes, so the box shows the step the gauge
        /// now holds.
        /// </summary>
        private void OnHfCircleGaugeUOnContextMenuClosing(object o, ContextMenuEventArgs args)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                proc.UpdateDataFrameworkElement(tbStep_U);
            }));
        }

        private void OnHfCircleGaugeFOnContextMenuClosing(object o, ContextMenuEventArgs args)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                proc.UpdateDataFrameworkElement(tbStep_F);
            }));
        }

        /// <summary>
        /// When the step box loses focus, the gauge is passed Double.MinValue, not the typed text,
        /// and the box is then refreshed from the gauge.
        /// </summary>
        private void tbStep_U_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                hfCircleGauge_U.SetStepParam(Double.MinValue);
                proc.UpdateDataFrameworkElement(tbStep_U);
            }));
        }

        /// <summary>
        /// Same as tbStep_U_LostFocus, applied to the frequency gauge and its step box.
        /// </summary>
        private void tbStep_F_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                hfCircleGauge_F.SetStepParam(Double.MinValue);
                proc.UpdateDataFrameworkElement(tbStep_F);
            }));
        }
	}
}
