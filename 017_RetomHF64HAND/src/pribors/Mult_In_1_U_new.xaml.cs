/*
 * Drives a WPF panel for the first ADC input's voltage meter. It keeps two range values, the
 * selected range (`iPredelU`, where 0 means auto) and the range actually in effect
 * (`iPredelU_real`), along with the input-resistance mode, the compensation choice and the display
 * units. `ReceiveMsg` takes mediator messages and updates that state. For incoming readings it
 * filters them by range, corrects them, auto-ranges them and scales them into `dU`. The UI
 * handlers change the same state and push it back out through `SendMsg`, mostly via `SetPredel`,
 * `SetConverter` and `StartIn1`. The constructor's order matters: bindings need `DataContext`, and
 * range setup runs only after the mediator is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using DrvRetHF64;
using proc_func_const;

namespace RetomHF64_HAND.pribors
{
    public partial class Mult_ADC1_U
    {
        /// <summary>
        /// Backing field for the range in effect; the code uses the values 1, 2 and 3.
        /// </summary>
        private byte _iPredelUReal;
        /// <summary>
        /// Every assignment refreshes the visibility of `gr1`/`gr10`/`gr100` and
        /// `lb1`/`lb10`/`lb100`, even if the value is unchanged. `SetTextForPredel` is separate and
        /// must be called to rescale `Marker`.
        /// </summary>
        public byte iPredelU_real
        {
            get { return _iPredelUReal; }
            set
            {
                _iPredelUReal = value;

                proc.UpdateVisibleDataFrameworkElement(gr1);
                proc.UpdateVisibleDataFrameworkElement(gr10);
                proc.UpdateVisibleDataFrameworkElement(gr100);

                proc.UpdateVisibleDataFrameworkElement(lb1);
                proc.UpdateVisibleDataFrameworkElement(lb10);
                proc.UpdateVisibleDataFrameworkElement(lb100);
            }
        }

        #region Свойства

        private int _iSkin;

        /// <summary>
        /// `onPredel` uses this value to pick a toggle set. Skin 0 uses
        /// `TB_U_Auto1`/`TB_Lo1`/`TB_Hi1`; skin 1 adds `TB_Mid`. `ReceiveMsg` sets it to 1 only
        /// when the driver reports that a third range is supported.
        /// </summary>
        public int iSkin
        {
            get { return _iSkin; }
            set
            {
                _iSkin = value;

                // Refreshes the background and both the new and `_Old` range panels, so the
                // visible switcher follows the skin.
                UpdateBGDataFrameworkElement(grMAIN);

                UpdateVisibleDataFrameworkElement(spPredel_ADC1_U);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC1_U);

                UpdateVisibleDataFrameworkElement(spPredel_ADC1_U_Old);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC1_U_Old);

                NotifyPropertyChanged("iSkin");

            }
        }
        /// <summary>
        /// Input-resistance mode: 0, 1 and 2 match `RB_R_0`, `RB_R_75` and `RB_R_600`. In
        /// `SetConverter`, 0 or 1 adds "75" to the dBm parameter and any other value adds "600".
        /// </summary>
        public byte iCheckR;
        /// <summary>
        /// Reading type sent to the sensor: 0 is RMS, 1 is average and 2 is peak, as set in
        /// `onInfoU`.
        /// </summary>
        public byte iCheckInfo;
        /// <summary>
        /// Display units: 0 is volts and 2 is dBm. While corrected data is on, any other value
        /// leaves the `Indikator` binding as it is.
        /// </summary>
        public byte iCheckVdB;

        private bool _boMKB;
        /// <summary>
        /// The setter only refreshes `cbMKB`; the MKB scaling itself is read from the `TB_*2`
        /// toggles in `ReceiveMsg`.
        /// </summary>
        public bool boMKB
        {
            get { return _boMKB; }
            set
            {
                _boMKB = value;
                UpdateDataFrameworkElement(cbMKB);
            }
        }

        private double _dU;
        /// <summary>
        /// The value shown by `Indikator`. The setter refreshes that element, and `ReceiveMsg` also
        /// raises `NotifyPropertyChanged("dU")` after a corrected reading.
        /// </summary>
        public double dU
        {
            get { return _dU; }
            set
            {
                _dU = value;
                UpdateDataFrameworkElement(Indikator);
            }
        }
        /// <summary>
        /// The previous corrected reading, used only to log jumps of more than 10%. Setting it to
        /// `double.MinValue / 2` makes the next positive reading give a large negative ratio, below
        /// 0.9, so that reading is logged.
        /// </summary>
        private double dUpred;
        /// <summary>
        /// Threshold set per range by `SetTextForPredel`; readings whose absolute value is below it
        /// show `lbИ`.
        /// </summary>
        private double dИндИ;

        /// <summary>
        /// Selected range: 0 is auto (the range in effect starts at 2), 1 is Lo, 2 is Hi and 3 is
        /// Mid.
        /// </summary>
        public byte iPredelU = 2;

        private int _iCk;
        /// <summary>
        /// Compensation choice 0–4 from `onKompencacia`. A nonzero value makes `ReceiveMsg` run
        /// `proc.Correct_C_Cable` on readings, and the setter refreshes the four compensation
        /// grids.
        /// </summary>
        public int iCk
        {
            get { return _iCk; }
            set
            {
                _iCk = value;

                UpdateVisibleDataFrameworkElement(grRight_Компенсация);
                UpdateVisibleDataFrameworkElement(grMid_Компенсация);
                UpdateVisibleDataFrameworkElement(grCenter_Компенсация);
                UpdateVisibleDataFrameworkElement(grLeft_Компенсация);
            }
        }
        #endregion Свойства

        /// <summary>
        /// Sets the `lbИ` threshold and the `Marker` scale for a range. Range 1 gives max 1.25 and
        /// threshold 0.01, range 3 gives 12.5 and 0.1, and range 2 or any other value gives 125 and
        /// 1. `Marker.Maximum` also drives the overload check in `ReceiveMsg`.
        /// </summary>
        private void SetTextForPredel(int iPredel)
        {
            dИндИ = 1;

            switch (iPredel)
            {
                case 0:
                    dИндИ = 1;
                    Marker.Maximum = 125;
                    Marker.Minimum = 0;
                    break;
                case 1:
                    dИндИ = 0.01;
                    Marker.Maximum = 1.25;
                    Marker.Minimum = 0;
                    break;
                case 3:
                    dИндИ = 0.1;
                    Marker.Maximum = 12.5;
                    Marker.Minimum = 0;
                    break;
                default:
                    dИндИ = 1;
                    Marker.Maximum = 125;
                    Marker.Minimum = 0;
                    break;
            }
        }

        /// <summary>
        /// Starts on the Hi range, both selected and in effect, with `Marker` scaled to match, and
        /// MKB off. The constructor calls this after `SetMediator`.
        /// </summary>
        protected void InitComponent()
        {
            iPredelU_real = iPredelU = 2;
            SetTextForPredel(iPredelU_real);

            boMKB = false;
        }


        /// <summary>
        /// `DataContext` is set before `InitializeComponent` so XAML bindings resolve against this
        /// instance. `Checking` runs after `InitComponent` because it reads the ranges that
        /// `InitComponent` sets.
        /// </summary>
        public Mult_ADC1_U(GroupMediator Mediator = null)
        {
            DataContext = this;
            InitializeComponent();

            lbRetomHFConnect = lpRetomHFConnect;

            iSkin = 0;
            SetMediator(Mediator);

            InitComponent();

            iCk = 0;
            // With `iCheckR` still 0 and the range at Hi, this enables `TB_Hi` and `TB_U_Auto` and
            // disables `RB_R_600`.
            Checking();

            dU = 0;
            tbOnOff = btnOnOffGenerator;
        }
        #region SendMsg

        /// <summary>
        /// Rebuilds the `Indikator` text binding with a new converter and parameter; WPF does not
        /// allow a binding in use to be changed. Only Path, ElementName, Mode, UpdateSourceTrigger
        /// and FallbackValue carry over from the old binding, so anything else set on it in XAML is
        /// dropped.
        /// </summary>
        public void SetConverter()
        {
            string my_par = "";
            System.Windows.Data.IValueConverter my_conv = null;

            System.Windows.Data.Binding b1;

            // When the mediator's `boCorrectData` is false, volts are shown with the "АЦП->0.00
            // NO" parameter, whatever `iCheckVdB` holds.
            if (mediator.boCorrectData)
            {
                switch (iCheckVdB)
                {
                    case 0:
                        my_conv = new proc_func_const.DoubleToSTRConverter_V();
                        b1 = System.Windows.Data.BindingOperations.GetBinding(Indikator, TextBox.TextProperty);
                        my_par = "0.00 B";
                        System.Windows.Data.Binding b1_ = new System.Windows.Data.Binding()
                        {
                            Path = b1.Path,
                            Converter = my_conv,
                            ConverterParameter = my_par,
                            ElementName = b1.ElementName,
                            Mode = b1.Mode,
                            UpdateSourceTrigger = b1.UpdateSourceTrigger,
                            FallbackValue = b1.FallbackValue,
                        };
                        System.Windows.Data.BindingOperations.SetBinding(Indikator, TextBox.TextProperty, b1_);
                        break;
                    case 2:
                        my_conv = new proc_func_const.DoubleToSTRConverter_dB();
                        b1 = System.Windows.Data.BindingOperations.GetBinding(Indikator, TextBox.TextProperty);
                        // The load figure is appended to this text. For example, `iCheckR` = 2
                        // gives the parameter "0.00 дБм 600", and `iCheckR` = 1 gives "0.00 дБм
                        // 75".
                        my_par = "0.00 дБм ";
                        System.Windows.Data.Binding b2_ = new System.Windows.Data.Binding()
                        {
                            Path = b1.Path,
                            Converter = my_conv,
                            ConverterParameter = my_par + (iCheckR == 0 || iCheckR == 1 ? "75" : "600"),
                            ElementName = b1.ElementName,
                            Mode = b1.Mode,
                            UpdateSourceTrigger = b1.UpdateSourceTrigger,
                            FallbackValue = b1.FallbackValue,
                        };
                        System.Windows.Data.BindingOperations.SetBinding(Indikator, TextBox.TextProperty, b2_);
                        break;
                }
            }
            else
            {
                my_conv = new proc_func_const.DoubleToSTRConverter_V();

                var b = System.Windows.Data.BindingOperations.GetBinding(Indikator, TextBox.TextProperty);
                my_par = "АЦП->0.00 NO";
                System.Windows.Data.Binding b_ = new System.Windows.Data.Binding()
                {
                    Path = b.Path,
                    Converter = my_conv,
                    ConverterParameter = my_par,
                    ElementName = b.ElementName,
                    Mode = b.Mode,
                    UpdateSourceTrigger = b.UpdateSourceTrigger,
                    FallbackValue = b.FallbackValue,
                };
                System.Windows.Data.BindingOperations.SetBinding(Indikator, TextBox.TextProperty, b_);
            }
        }

        /// <summary>
        /// Handles every mediator message. Blocks wrapped in `Dispatcher.Invoke` run synchronously
        /// on this control's UI thread before the handler continues. Several independent `if`
        /// blocks follow, so one message can pass through more than one check.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class sees every message once, before this handler.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Correction-state messages end here, so no other branch sees them.
            if (message == (long)Constants.CommandBaseMessage.MB_RM_CORRECT_STATE)
            {
                if (command == (long)Constants.CommandsRMCorrect.RM_CORRECT_DO_STATE)
                {
                    Dispatcher.Invoke(new Action(SetConverter));
                }
                return;
            }

            // While measuring with compensation on, any other message re-runs the cable check.
            // That check drops `iCk` to 0 in the 600 mode, with no driver or parameters, or with
            // generator 1 off.
            if (boStart && iCk != 0)
            { 
                cbСкабеля_SelectionChanged(null, null);
            }

            // Switches this meter off when another module is switched off. `btnOnOffGeneratorOff`
            // broadcasts `Off_Pribor` with `this` as `oParam1`, so this instance ignores its own
            // broadcast and does not loop.
            if (message == (long)Constants.MessagesBetweenModules.Сommon_Msg)
            {
                if (command == (long)Constants.CommonCommands.Off_Pribor)
                {
                    if (oParam1 == null || oParam1 != this)
                    {
                        if (btnOnOffGenerator.IsChecked == true)
                        {
                            btnOnOffGenerator.IsChecked = false;
                            btnOnOffGeneratorOff(null, null);
                        }
                    }
                }
            }

            // Either global start-off command from another sender, or from a null sender, checks
            // the toggle and calls `btnOnOffGeneratorOn` if the meter was not running.
            if (message == (long)Constants.MessagesBetweenModules.Сommon_Msg)
            {
                if (command == (long)Constants.CommonCommands.RM_Global_Start_Off || command == (long)Constants.CommonCommands.Global_Start_Off)
                {
                    if (oParam1 == null || oParam1 != this)
                    {
                        if (btnOnOffGenerator.IsChecked == false)
                        {
                            btnOnOffGenerator.IsChecked = true;
                            btnOnOffGeneratorOn(null, null);
                        }
                    }
                }
            }


            // Only when addressed to this instance and already running does this call
            // `btnOnOffGeneratorOn` again, restarting acquisition with the current range and mode.
            if (message == (long)Constants.MessagesBetweenModules.Сommon_Msg)
            {
                if (command == (long)Constants.CommonCommands.RM_Global_Start_On)
                {
                    if (oParam1 == this)
                    {
                        if (btnOnOffGenerator.IsChecked == true)
                        {
                            btnOnOffGenerator.IsChecked = true;
                            btnOnOffGeneratorOn(null, null);
                        }
                    }
                }
            }

            // The driver is asked whether ADC1 has a third range; with no driver or no parameters,
            // the answer is taken as no. If the third range is missing while Mid (3) is in effect,
            // both ranges fall back to Hi. `SetPredel(false)` then broadcasts the change.
            if (message == (long)Constants.MessagesBetweenModules.MB_RETOM_INFORMATION)
            {
                if (command == (long)Constants.CommandRetomInformation.ASK_UPDATE)
                {
                    bool f3Predel = false;
                    if (drv != null)
                    {
                        proc_func_const.RetomInformation tekRetomInformation = ((CDrvRetom)drv).GetRI();
                        if (((CDrvRetom)drv)._RetomHF64_Parameters_ != null)
                        {
                            f3Predel = ((CDrvRetom)drv)._RetomHF64_Parameters_.ChecADC1_3Predel(tekRetomInformation);
                        }
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        iSkin = f3Predel ? 1 : 0;

                        if (!f3Predel)
                        {
                            if (iPredelU_real == 3)
                            {
                                iPredelU_real = iPredelU = 2;
                                SetPredel(false);
                            }
                        }

                    }));
                }
            }

            // Type codes are taken first so that each case can check the payload type before
            // unboxing; unboxing to a different type throws. A null parameter gives
            // `TypeCode.Empty`.
            if (message == (long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1)
            {
                var p1 = TypeCode.Empty;
                p1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

                var p2 = TypeCode.Empty;
                p2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());

                var p3 = TypeCode.Empty;
                p3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

                switch ((Constants.MB_Изм_U_ADC1_Command)command)
                {
                    // `oParam1` is the selected range and `oParam2` is the range in effect,
                    // defaulting to `oParam1`. An effective value of 0, or above the maximum (3
                    // with the third range, otherwise 2), switches to auto on Hi. For example, 3
                    // without a third range gives selected 0 and effective 2. `SetPredel` is not
                    // called, so nothing is sent back.
                    case Constants.MB_Изм_U_ADC1_Command.PREDEL:
                        if (p1 == TypeCode.Byte && oParam1 != null)
                        {
                            byte varmb1 = (byte)oParam1;
                            byte varmb2 = oParam2 != null ? (byte)oParam2 : varmb1;
                            iPredelU_real = varmb2;

                            bool f3Predel = false;
                            if (drv != null)
                            {
                                proc_func_const.RetomInformation tekRetomInformation= ((CDrvRetom)drv).GetRI();
                                if (((CDrvRetom)drv)._RetomHF64_Parameters_ != null)
                                {
                                    f3Predel = ((CDrvRetom)drv)._RetomHF64_Parameters_.ChecADC1_3Predel(tekRetomInformation);
                                }
                            }

                            byte f3PredelMax = f3Predel ? (byte)3 : (byte)2;
                            if (varmb2 > f3PredelMax || varmb2 == 0)
                            {
                                varmb1 = 0;
                                iPredelU_real = 2;
                            }

                            iPredelU = varmb1;

                            // Auto is checked only for selected range 0. In the skin-0 set, Mid
                            // (3) lights `TB_Hi1`, because that set has no Mid button.
                            TB_U_Auto.IsChecked = !(varmb1 != 0);
                            TB_Lo.IsChecked = (varmb1 == 1);
                            TB_Hi.IsChecked = (varmb1 == 2);
                            TB_Mid.IsChecked = (varmb1 == 3);

                            TB_U_Auto1.IsChecked = !(varmb1 != 0);
                            TB_Lo1.IsChecked = (varmb1 == 1);
                            TB_Hi1.IsChecked = (varmb1 == 2 || varmb1 == 3);

                            SetTextForPredel(iPredelU_real);
                        }
                        break;

                    // Values above 3 become 0. A value of 3 is stored but leaves all three
                    // resistance radios unchecked.
                    case Constants.MB_Изм_U_ADC1_Command.MODE:
                        if (p1 == TypeCode.Byte && oParam1 != null)
                        {
                            byte varR = (byte)oParam1;
                            if (varR > 3)
                            {
                                varR = 0;
                            }
                            iCheckR = varR;

                            RB_R_0.IsChecked = (varR == 0);
                            RB_R_75.IsChecked = (varR == 1);
                            RB_R_600.IsChecked = (varR == 2);
                        }
                        break;

                    case Constants.MB_Изм_U_ADC1_Command.GETTED_U:
                        if (p2 == TypeCode.Double && oParam2 != null)
                        {
                            var predel = (double)oParam2;
                        }
                        break;

                    case Constants.MB_Изм_U_ADC1_Command.GETTED_RMS:
                        if (p2 == TypeCode.Double && oParam2 != null)
                        {
                            var predel = (double)oParam2;
                        }
                        break;


                    // The main reading path. A UInt64 payload is shown as is. The driver check
                    // comes after that, so raw values still display without a driver, while Double
                    // payloads need one.
                    case Constants.MB_Изм_U_ADC1_Command.GETTED_U_:
                        if (oParam1 != null)
                        {
                            if (p1 == TypeCode.UInt64)
                            {
                                var tt = (ulong)oParam1;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    dU = (Double)(tt);
                                }));
                            }


                            if (drv == null)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                                (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN, string.Format("Mult_IN_1_U drv == null"), null, null, null, null, null);
                                }));


                                return;
                            }

                            if (p1 == TypeCode.Double)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    double varCorrect = (double)oParam1;
                                    var r1 = ((CDrvRetom)drv)._RetomHF64_Parameters_;

                                    var f_ = true;

                                    // When `oParam3` carries a byte range tag that differs from
                                    // `iPredelU_real`, the reading is dropped. It is logged only
                                    // when the driver parameters exist. Untagged readings are
                                    // always accepted.
                                    byte mb2 = 0;
                                    if (oParam3 != null && p3 == TypeCode.Byte)
                                    {
                                        mb2 = (byte)oParam3;
                                        f_ = mb2 == iPredelU_real;
                                    }
                                    if (!f_)
                                    {
                                        if (r1 != null)
                                            SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                                        (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN, string.Format("АЦП1 U игнор данных, не наш предел {0} {1}  >>{2}", r1.ADC1.ParamADC.bPredel_Tek, iPredelU_real, mb2), null, null, null, null, null);
                                        return;
                                    }

                                    // Compensation applies only with `iCk` nonzero and generator 1
                                    // on in RMS mode. It uses the generator frequency, `bRout` and
                                    // `iCheckR`.
                                    if (iCk != 0 && r1 != null)
                                    {
                                        if (r1.Gen1.ParamGen.bRegim == (byte)Constants.GENERATOR_REGIM.REGIM_RMS
                                            && r1.Gen1.ParamGen.bOn.Value)
                                        {
                                            varCorrect = proc.Correct_C_Cable(r1.Gen1.ParamGen.dFreq1.Value, varCorrect, iCk, r1.Gen1.ParamGen.bRout.Value, iCheckR);
                                        }
                                    }

                                    // Logs when the ratio of previous to new falls outside
                                    // 0.9–1.1; for example, 10 then 12 gives 0.83 and is logged. A
                                    // new 0 after 10 gives +Infinity and is logged. 0 after 0
                                    // gives NaN, which fails both tests, so it is not logged.
                                    if (dUpred / varCorrect < 0.9 || dUpred / varCorrect > 1.1)
                                    {
                                        SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                                        (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN, string.Format("Вх1 изм {3}  предел {0} {1}-{2}", iPredelU, iPredelU_real, iPredelU_real == 2 ? "Hi" : iPredelU_real == 3 ? "Mid" : iPredelU_real == 1 ? "Lo" : "NaN", varCorrect), null, null, null, null, null);
                                    }
                                    dUpred = varCorrect;

                                    // Auto-ranging runs only when the selected range is 0. With no
                                    // parameters or PCB version 5 it uses `CalcPredelAutoT`,
                                    // otherwise `CalcPredelAuto`. A true result is taken as a
                                    // range change: the new range is applied and broadcast through
                                    // `SetPredel`, and this reading is not displayed.
                                    byte predelFinal = iPredelU_real;
                                    if (iPredelU == 0)
                                    {
                                        bool fCalcPredelAutoT = false;
                                        if (r1 != null && r1.GetVersionPCB(null) != 5)
                                        {
                                            fCalcPredelAutoT = CorrectParam.CalcPredelAuto((byte)Constants.ЗначенияОтобранныеНаЭтиПредели.ForAutoPredelFor_UADC1_U, varCorrect, ref predelFinal, (byte)Constants.OperationType.U, drv);
                                        }
                                        else
                                        {
                                            fCalcPredelAutoT = CorrectParam.CalcPredelAutoT((byte)Constants.ЗначенияОтобранныеНаЭтиПредели.ForAutoPredelFor_UADC1_U, varCorrect, ref predelFinal, (byte)Constants.OperationType.U, drv);
                                        }
                                        
                                        if (fCalcPredelAutoT)
                                        {
                                            if (lbOver != null && lbOver.Visibility != Visibility.Hidden)
                                            {
                                                lbOver.Visibility = Visibility.Hidden;
                                            }

                                            iPredelU_real = predelFinal;
                                            dUpred = double.MinValue / 2;
                                            SetPredel();
                                            return;
                                        }
                                    }   

                                    // Overload is shown above 88% of the scale. For example, on Hi
                                    // (max 125) that means an absolute value above 110; on Lo
                                    // (1.25), above 1.1.
                                    if (lbOver != null)
                                    {
                                        if (Math.Abs(varCorrect) > (Marker.Maximum* 0.88))
                                        {
                                            if (lbOver.Visibility != Visibility.Visible)
                                            {
                                                lbOver.Visibility = Visibility.Visible;
                                            }
                                        }
                                        else
                                        {
                                            if (lbOver.Visibility != Visibility.Hidden)
                                            {
                                                lbOver.Visibility = Visibility.Hidden;
                                            }                                            
                                        }
                                    }   

                                    if (Math.Abs(varCorrect) < dИндИ)
                                    {
                                        lbИ.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        lbИ.Visibility = Visibility.Hidden;
                                    }

                                    // `TB_Lo2` divides by `kMKB_75` and `TB_Hi2` by `kMKB_600`.
                                    // With `TB_U_Auto2` or no toggle checked, the corrected value
                                    // is shown unscaled.
                                    if (TB_Lo2.IsChecked == true)
                                    {
                                        dU = varCorrect / Constants.kMKB_75;
                                    }
                                    else if (TB_Hi2.IsChecked == true)
                                    {
                                        dU = varCorrect / Constants.kMKB_600;
                                    }
                                    else
                                    {
                                        dU = varCorrect;
                                    }

                                    NotifyPropertyChanged("dU");
                                }));
                            }
                        }
                        break;
                }
            }

        }

        #endregion // SendMsg

        private void onCheck(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// `t_V` gives 0 and `t_dBm` gives 2; if neither is checked, volts (0) are used. The
        /// binding is rebuilt before the units change is announced.
        /// </summary>
        private void on_dB_U(object sender, RoutedEventArgs e)
        {
            iCheckVdB = t_V.IsChecked == true ? (byte)0 : t_dBm.IsChecked == true ? (byte)2 : (byte)0;
            SetConverter();
            SendMsg((long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1, (long)Constants.MB_Изм_U_ADC1_Command.MB_Измеритель_vdB, (double)0);
        }

        /// <summary>
        /// Keeps the resistance mode and the range consistent. In the 600 mode (`iCheckR` 2), Hi
        /// and auto are disabled. `RB_R_600` is enabled only for a manual range that is not Hi; for
        /// example, auto (0) or Hi (2) disables it.
        /// </summary>
        private void Checking()
        {
            TB_Hi.IsEnabled = (iCheckR != 2);
            TB_U_Auto.IsEnabled = !(iCheckR == 2);
            RB_R_600.IsEnabled = (iPredelU_real != 2) && (iPredelU!=0);
        }

        /// <summary>
        /// Applies the range now in effect. It refreshes the enables and the scale, queues a log
        /// line on the current thread's dispatcher to run after this handler, and then sends the
        /// range and its sensor commands. The sensor receives `V`, then `ADC1_UO_DO_LIMIT`, then
        /// `Time_Prav` of 180 on range 1, otherwise 20.
        /// </summary>
        private void SetPredel(bool bo = false)
        {
            Checking();
            SetTextForPredel(iPredelU_real);

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                        (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN,
                        string.Format("Вх1 предел {0} {1}-{2}", iPredelU, iPredelU_real, (iPredelU_real == 2 ? "Hi" : iPredelU_real == 3 ? "Mid" : iPredelU_real == 1 ? "Lo" : "NaN")), null, null, null, null, null);
            }));

            
            // `bo` = true skips the PREDEL broadcast; when it is sent, it carries `this` as
            // `oParam3`.
            if (!bo)
                SendMsg((long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1,
                   (long)Constants.MB_Изм_U_ADC1_Command.PREDEL,
                   iPredelU, iPredelU_real, this);

            SendMsg((long)Constants.MessagesBetweenModules.MB_Datchik,
                (long)Constants.DatchikCommand.V, iPredelU_real);


            SendMsg((long)Constants.MessagesBetweenModules.MB_Datchik,
                           (long)Constants.DatchikCommand.General_Command,
                           (uint)Constants.DatchikCommand_Bytes.ADC1_UO_DO_LIMIT);

            SendMsg((long)Constants.MessagesBetweenModules.MB_Datchik,
                           (long)Constants.DatchikCommand.Time_Prav,
                           (uint)(iPredelU_real == 1 ? 180 : 20));

        }

        /// <summary>
        /// Takes `iCk` from the clicked toggle; re-checking a checked toggle keeps it on.
        /// Compensation is then forced off if no toggle is checked, in the 600 mode, with no driver
        /// or parameters, or with generator 1 off. `onRin` calls this with a null sender just to
        /// re-validate.
        /// </summary>
        private void onKompencacia(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                switch (((ToggleButton)sender).Name)
                {
                    case "TB_отключено":
                        if (TB_отключено.IsChecked == false) TB_отключено.IsChecked = true;
                        iCk = 0;
                        break;

                    case "TB_КВ75_01":
                        if (TB_КВ75_01.IsChecked == false) TB_КВ75_01.IsChecked = true;
                        iCk = 1;
                        break;

                    case "TB_КВ75_01_КВ75_03":
                        if (TB_КВ75_01_КВ75_03.IsChecked == false) TB_КВ75_01_КВ75_03.IsChecked = true;
                        iCk = 2;
                        break;

                    case "TB_КВ75_03_КВ75_03":
                        if (TB_КВ75_03_КВ75_03.IsChecked == false) TB_КВ75_03_КВ75_03.IsChecked = true;
                        iCk = 3;
                        break;

                    case "TB_КВ75_01_КВ75_03_КВ75_01_КВ75_03":
                        if (TB_КВ75_01_КВ75_03_КВ75_01_КВ75_03.IsChecked == false) TB_КВ75_01_КВ75_03_КВ75_01_КВ75_03.IsChecked = true;
                        iCk = 4;
                        break;

                    default:
                        iCk = 0;
                        break;
                }
            }

            if (TB_отключено.IsChecked == false && TB_КВ75_01.IsChecked == false && TB_КВ75_01_КВ75_03.IsChecked == false && TB_КВ75_03_КВ75_03.IsChecked == false && TB_КВ75_01_КВ75_03_КВ75_01_КВ75_03.IsChecked == false)
            {
                iCk = 0;
                TB_отключено.IsChecked = true;
            }


            // The `else if` spans the next blocks: the 600 mode comes first, then driver and
            // parameter checks, and the last `else` covers a missing driver.
            if (iCheckR == 2)
            {
                iCk = 0;
                TB_отключено.IsChecked = true;
            }
            else
                if (drv != null)
            {
                if (((CDrvRetom)drv)._RetomHF64_Parameters_ != null)
                {
                    if (((CDrvRetom)drv)._RetomHF64_Parameters_.Gen1.ParamGen.bOn == false)
                    {
                        iCk = 0;
                        TB_отключено.IsChecked = true;
                    }
                }
                else
                {
                    iCk = 0;
                    TB_отключено.IsChecked = true;
                }
            }
            else
            {
                iCk = 0;
                TB_отключено.IsChecked = true;
            }

            // Leaves exactly one compensation toggle checked, the one matching `iCk`.
            TB_отключено.IsChecked = iCk == 0;
            TB_КВ75_01.IsChecked = iCk == 1;
            TB_КВ75_01_КВ75_03.IsChecked = iCk == 2;
            TB_КВ75_03_КВ75_03.IsChecked = iCk == 3;
            TB_КВ75_01_КВ75_03_КВ75_01_КВ75_03.IsChecked = iCk == 4;

        }

        /// <summary>
        /// Sets the selected and effective ranges from the toggle set that matches `iSkin`.
        /// Choosing Hi while in the 600 mode resets the mode to 0 and announces it, because
        /// `Checking` does not allow Hi with 600. Every path ends in `SetPredel`, which broadcasts
        /// the result.
        /// </summary>
        private void onPredel(object sender, RoutedEventArgs e)
        {
            string name = ((ToggleButton)sender).Name;

            switch (iSkin)
            {
                case 0:
                    switch (name)
                    {
                        // Auto starts with Hi (2) in effect, and auto-ranging in `ReceiveMsg`
                        // moves it from there.
                        case "TB_U_Auto1":
                            if (TB_U_Auto1.IsChecked == false) TB_U_Auto1.IsChecked = true;
                            iPredelU = 0;
                            iPredelU_real = 2;
                            TB_Lo1.IsChecked = false;
                            TB_Hi1.IsChecked = false;
                            break;

                        case "TB_Lo1":
                            if (TB_Lo1.IsChecked == false) TB_Lo1.IsChecked = true;
                            iPredelU = 1;
                            iPredelU_real = 1;
                            TB_U_Auto1.IsChecked = false;
                            TB_Hi1.IsChecked = false;
                            break;

                        case "TB_Hi1":
                            if (TB_Hi1.IsChecked == false) TB_Hi1.IsChecked = true;
                            iPredelU = 2;
                            iPredelU_real = 2;
                            TB_U_Auto1.IsChecked = false;
                            TB_Lo1.IsChecked = false;

                            if (iCheckR == 2)
                            {
                                iCheckR = 0;
                                SendMsg((long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1,
                                   (long)Constants.MB_Изм_U_ADC1_Command.MODE,
                                   iCheckR);
                            }
                            break;

                        // Used for senders whose names match no case: if no toggle in the set is
                        // checked, it falls back to auto on Hi.
                        default:
                            {
                                if (TB_U_Auto1.IsChecked == false)
                                    if (TB_Lo1.IsChecked == false)
                                        if (TB_Hi1.IsChecked == false)
                                        {
                                            iPredelU = 0;
                                            iPredelU_real = 2;
                                            if (iCheckR == 2)
                                            {
                                                iCheckR = 0;
                                                SendMsg((long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1,
                                                   (long)Constants.MB_Изм_U_ADC1_Command.MODE,
                                                   iCheckR);
                                            }
                                            TB_Hi1.IsChecked = true;
                                        }
                            }
                            break;
                    }

                    break;

                case 1:
                    switch (name)
                    {
                        case "TB_U_Auto":
                            if (TB_U_Auto.IsChecked == false) TB_U_Auto.IsChecked = true;
                            iPredelU = 0;
                            iPredelU_real = 2;
                            TB_Lo.IsChecked = false;
                            TB_Mid.IsChecked = false;
                            TB_Hi.IsChecked = false;
                            break;

                        case "TB_Lo":
                            if (TB_Lo.IsChecked == false) TB_Lo.IsChecked = true;
                            iPredelU = 1;
                            iPredelU_real = 1;
                            TB_U_Auto.IsChecked = false;
                            TB_Mid.IsChecked = false;
                            TB_Hi.IsChecked = false;
                            break;

                        case "TB_Mid":
                            if (TB_Mid.IsChecked == false) TB_Mid.IsChecked = true;
                            iPredelU = 3;
                            iPredelU_real = 3;
                            TB_U_Auto.IsChecked = false;
                            TB_Lo.IsChecked = false;
                            TB_Hi.IsChecked = false;
                            break;

                        case "TB_Hi":
                            if (TB_Hi.IsChecked == false) TB_Hi.IsChecked = true;
                            iPredelU = 2;
                            iPredelU_real = 2;
                            TB_U_Auto.IsChecked = false;
                            TB_Mid.IsChecked = false;
                            TB_Lo.IsChecked = false;

                            if (iCheckR == 2)
                            {
                                iCheckR = 0;
                                SendMsg((long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1,
                                   (long)Constants.MB_Изм_U_ADC1_Command.MODE,
                                   iCheckR);
                            }
                            break;

                        default:
                            {
                                if (TB_U_Auto.IsChecked == false)
                                    if (TB_Lo.IsChecked == false)
                                        if (TB_Mid.IsChecked == false)
                                            if (TB_Hi.IsChecked == false)
                                            {
                                                iPredelU = 0;
                                                iPredelU_real = 2;
                                                if (iCheckR == 2)
                                                {
                                                    iCheckR = 0;
                                                    SendMsg((long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1,
                                                       (long)Constants.MB_Изм_U_ADC1_Command.MODE,
                                                       iCheckR);
                                                }
                                                TB_Hi.IsChecked = true;
                                            }
                            }
                            break;
                    }

                    break;
            }

            SetPredel();
        }

        /// <summary>
        /// The last checked radio wins. The 600 mode needs a manual range other than Hi, so Hi (2)
        /// or auto (0) becomes Lo (1), and the range in effect follows. For example, auto becomes
        /// selected 1 and effective 1, while Mid (3) stays 3. Compensation is re-validated, and the
        /// units notice and the mode are sent before the binding is rebuilt.
        /// </summary>
        private void onRin(object sender, RoutedEventArgs e)
        {
            iCheckR = 0;

            if (RB_R_0.IsChecked == true)
            {
                iCheckR = 0;
            }
            if (RB_R_75.IsChecked == true)
            {
                iCheckR = 1;
            }

            if (RB_R_600.IsChecked == true)
            {
                iCheckR = 2;

                if (iPredelU == 2 || iPredelU == 0)
                {
                    iPredelU = 1;
                }

                iPredelU_real = iPredelU;
            }

            Checking();

            onKompencacia(null, null);

            SendMsg((long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1, (long)Constants.MB_Изм_U_ADC1_Command.MB_Измеритель_vdB, (double)0);

            SendMsg((long)Constants.MessagesBetweenModules.MB_Изм_U_ADC1,
                (long)Constants.MB_Изм_U_ADC1_Command.MODE,
                iCheckR);

            SetConverter();
        }
        /// <summary>
        /// The last checked toggle wins: RMS is 0, average is 1 and peak is 2. The value goes
        /// straight to the sensor.
        /// </summary>
        private void onInfoU(object sender, RoutedEventArgs e)
        {
            iCheckInfo = 0;

            if (TB_U_RMS.IsChecked==true)
            {
                iCheckInfo = 0;
            }
            if (TB_U_Average.IsChecked == true)
            {
                iCheckInfo = 1;
            }
            if (TB_U_Peak.IsChecked == true)
            {
                iCheckInfo = 2;
            }

            SendMsg((long)Constants.MessagesBetweenModules.MB_Datchik,
                (long)Constants.DatchikCommand.RMS_AVER_AMPL_ADC1_U, iCheckInfo);
        }

        /// <summary>
        /// Sends the measurement delay before the request for processed data; the log line is
        /// queued and runs after this handler.
        /// </summary>
        private void onClickGetData_U(object sender, RoutedEventArgs e)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                        (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN,
                        string.Format("Изм 1 запрос на данные"), null, null, null, null, null);
            }));

            SendMsg((long)Constants.MessagesBetweenModules.MB_Датчик,
                (long)Constants.DatchikCommand.Задержка_роеведения_измерений, null);

            SendMsg((long)Constants.MessagesBetweenModules.MB_Датчик,
                (long)Constants.DatchikCommand.Запрос_обработанных_данных, null);

        }

        /// <summary>
        /// Sends 10,000 packets of 503 bytes, then one closing packet with the
        /// `xДоставленОчередныйПакетНаФорму` command. Byte 2 is the step number masked to 8 bits,
        /// so step 300 gives 44 and the closing count 10000 gives 16.
        /// </summary>
        private void onClickGetData_Send(object sender, RoutedEventArgs e)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                        (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN,
                        string.Format("Изм 1 Готовим тестовую посылку"), null, null, null, null, null);
            }));

            int cntSteps = 10000;
            int cntData = 500;
            byte[] buffer = new byte[cntData + 3];

            for (int j = 0; j < cntSteps; j++)
            {
                buffer = new byte[cntData + 3];
                buffer[0] = 8;
                buffer[1] = (byte)Constants.DatchikCommand.ОчередныйПакетНаФорму;
                buffer[2] = (byte)(j & 0xff);

                // `i` advances twice per pass, so the 500 payload bytes are 250 low/high byte
                // pairs of the step number.
                for (int i = 0; i < cntData; i++)
                {
                    buffer[i + 3] = (byte)(proc.LoByte((short)j) & 0xff);
                    i++;
                    buffer[i + 3] = (byte)(proc.HiByte((short)j) & 0xff);
                }
                SendMsg((long)Constants.MessagesBetweenModules.MB_Датчик,
                   (long)Constants.DatchikCommand.Параметры,
                   buffer,
                   null);
            }

            buffer = new byte[cntData + 3];
            buffer[0] = 8;
            buffer[1] = (byte)Constants.DatchikCommand.xДоставленОчередныйПакетНаФорму;
            buffer[2] = (byte)(cntSteps & 0xff);

            for (int i = 0; i < cntData; i++)
            {
                buffer[i + 3] = (byte)(proc.LoByte((short)cntSteps) & 0xff);
                i++;
                buffer[i + 3] = (byte)(proc.HiByte((short)cntSteps) & 0xff);
            }
            SendMsg((long)Constants.MessagesBetweenModules.MB_Датчик,
                (long)Constants.DatchikCommand.Параметры,
                buffer,
                null);

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                        (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN,
                        string.Format("Изм 1 Готова тестовая посылка"), null, null, null, null, null);
            }));
        }

        /// <summary>
        /// Does nothing while the control is hidden. It marks the meter as running, locks the
        /// resistance group and enables `btnGetData`. If the mediator's `boMakeZero` is set, it
        /// asks about zero calibration; Yes sends `CalibrNol` and shows a wait box. Acquisition
        /// starts with the range in effect, `iCheckR`, 8 and 8 for both sample counts,
        /// `iCheckInfo`, cross averaging and continuous mode.
        /// </summary>
        private void btnOnOffGeneratorOn(object sender, RoutedEventArgs e)
        {
            if (IsVisible == false)
                return;

            if (lbOver != null && lbOver.Visibility != Visibility.Hidden)
            {
                lbOver.Visibility = Visibility.Hidden;
            }

            boStart = true;

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                        (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN,
                        string.Format("Изм 1 вкл"), null, null, null, null, null);
            }));

            gb_Rin_ADC1_U.IsEnabled = false;
            btnGetData.IsEnabled = true;

            if (mediator.boMakeZero)
            {
                if (proc_func_const.MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек",
                        "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No,
                        10000) == MessageBoxResult.Yes)
                {
                    SendMsg((long)Constants.MessagesBetweenModules.MB_Охранение_нуля,
                        (long)Constants.OхранениеНуляComand.CalibrNol);

                    proc_func_const.MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля",
                        "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                        10000, true);
                }
            }


            byte num_samples = 8;

            StartIn1((byte)Constants.MB_Изм_2x_U_Command.Get_U, 2,
                (byte)iPredelU_real, (byte)iCheckR, num_samples, num_samples, (byte)iCheckInfo, (byte)Constants.AVER_METODS.AVER_CROSS, (byte)Constants.CONTIN_ONCE.CONTIN);
        }

        /// <summary>
        /// Lets outside code stop this meter through the same path as the toggle; it returns true.
        /// </summary>
        public override bool btnOffPribor()
        {
            btnOnOffGeneratorOff(null, null);
            return true;
        }

        /// <summary>
        /// Undoes `btnOnOffGeneratorOn` and announces the stop with `this` as the sender, so this
        /// instance skips it in `ReceiveMsg`. It then tells the sensor to stop sending data.
        /// </summary>
        private void btnOnOffGeneratorOff(object sender, RoutedEventArgs e)
        {
            if (lbOver != null && lbOver.Visibility != Visibility.Hidden)
            {
                lbOver.Visibility = Visibility.Hidden;
            }

            boStart = false;

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg((long)Constants.MessagesBetweenModules.MB_CONTRLOL,
                        (long)Constants.modeMessage.MODE_DONT_WRITE_SCREEN,
                        "Изм 1 выкл", null, null, null, null, null);
            }));

            gb_Rin_ADC1_U.IsEnabled = true;
            btnGetData.IsEnabled = false;

            SendMsg((long)Constants.MessagesBetweenModules.Сommon_Msg,
            (long)Constants.CommonCommands.Off_Pribor, this);

            SendMsg((long)Constants.MessagesBetweenModules.MB_Datchik,
            (long)Constants.MB_Изм_U_ADC1_Command.STOP_GET_DATA);
        }

        private void on_Correct_C_Cable(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Applies the same validation as `onKompencacia`, but only resets `iCk` and leaves the
        /// toggles alone. `ReceiveMsg` calls it with null arguments while measuring.
        /// </summary>
        private void cbСкабеля_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (iCheckR == 2)
            {
                iCk = 0;
                return;
            }

            if (drv != null)
            {
                if (((CDrvRetom)drv)._RetomHF64_Parameters_ != null)
                {
                    if (((CDrvRetom)drv)._RetomHF64_Parameters_.Gen1.ParamGen.bOn == false)
                    {
                        iCk = 0;
                        return;
                    }
                }
                else
                {
                    iCk = 0;
                    return;
                }
            }
            else
            {
                iCk = 0;
            }
        }
        #region Sizes

        /// <summary>
        /// Returns the rectangle stored in the application settings under `WP_MULT_H_U`.
        /// </summary>
        public override System.Windows.Rect GetRect()
        {
            return RetomHF64_HAND.Properties.Settings.Default.WP_MULT_H_U;
        }
        /// <summary>
        /// Saves only when Left, Top, Width and Height are all numbers, so an unset NaN value does
        /// not overwrite the stored rectangle.
        /// </summary>
        public override void SavePos()
        {
            bool v1 = double.IsNaN(Left) || double.IsNaN(Top) || double.IsNaN(Width) || double.IsNaN(Height);

            if (!v1)
            {
                RetomHF64_HAND.Properties.Settings.Default.WP_MULT_H_U = GetPos();
            }

        }

        #endregion Sizes

        private void cbMKB_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void cbMKB_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the three MKB toggles mutually exclusive, falling back to `TB_U_Auto2` if none is
        /// checked. Nothing is sent: `ReceiveMsg` reads these toggles on the next Double reading to
        /// choose the divisor.
        /// </summary>
        private void onSW_MKB(object sender, RoutedEventArgs e)
        {
            switch (((ToggleButton)sender).Name)
            {
                case "TB_U_Auto2":
                    if (TB_U_Auto2.IsChecked == false) TB_U_Auto2.IsChecked = true;
                    TB_Lo2.IsChecked = false;
                    TB_Hi2.IsChecked = false;
                    break;

                case "TB_Lo2":
                    if (TB_Lo2.IsChecked == false) TB_Lo2.IsChecked = true;
                    TB_U_Auto2.IsChecked = false;
                    TB_Hi2.IsChecked = false;
                    break;

                case "TB_Hi2":
                    if (TB_Hi2.IsChecked == false) TB_Hi2.IsChecked = true;
                    TB_U_Auto2.IsChecked = false;
                    TB_Lo2.IsChecked = false;
                    break;

                default:
                    {
                        if (TB_U_Auto2.IsChecked == false)
                            if (TB_Lo2.IsChecked == false)
                                if (TB_Hi2.IsChecked == false)
                                {
                                    TB_U_Auto2.IsChecked = true;
                                }
                    }
                    break;
            } 
        }

      
    }
}
