/*
 * A WPF dialog that runs a stepped check. Start toggles a session: the base class sends the device
 * setup, and then bStep becomes 1. While a session runs, ReceiveMsg turns driver messages into
 * Fizm and Uizm on the window's thread, and it may adjust the ADC1 bPredel setting. The step
 * (1–3), moved by Back, Next or the radio buttons, picks which of three columns in the two six-row
 * lists is highlighted and which one Save fills with measured and derived values. Tab 0 of tc7
 * works with lstw_Rэкв and Param1–18, and any other tab works with lstw_Lin and Param19–36;
 * SetParam, UpdateLV and GetParam copy between those fields and the rows. bStep and boStart_Stop
 * are the shared state that every handler reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using proc_func_const;
using DrvRetHF64;

namespace R64_PVZU_E
{
    /// <summary>
    /// Логика взаимодействия для check_07.xaml
    /// </summary>
    public partial class check_07 : CheckMain
    {

        /// <summary>
        /// With iStepMax = 4 the step values run from 0 to 3. onNext stops at iStepMax − 1 = 3, so
        /// step 3 is the last column, and step 0 means no column is active.
        /// </summary>
        private const byte iStepMax = 4;
        #region DependencyProperty
        /// <summary>
        /// Registers a byte dependency property named "bStep1" with default 0, backing the bStep1
        /// wrapper. It holds its own value, separate from the _bStep field behind bStep, and
        /// nothing in this class copies one into the other.
        /// </summary>
        public static readonly DependencyProperty bStepProperty = DependencyProperty.Register("bStep1", typeof(byte), typeof(check_07), new PropertyMetadata((byte)0));
        #endregion

        #region Binding BaseParam
        /// <summary>
        /// Backing field for Uizm. It holds Double.MinValue whenever no measurement is present: the
        /// constructor sets that value, and so does stopping a session.
        /// </summary>
        private double _Uizm;
        /// <summary>
        /// Each measured-value property stores the number and then calls
        /// proc.UpdateDataFrameworkElement for its text block. WPF elements may only be touched
        /// from their own thread, so these setters must run on the window's thread; ReceiveMsg
        /// wraps every assignment in Dispatcher.Invoke for that reason. onSave derives the power
        /// values from Uizm.
        /// </summary>
        public double Uizm
        {
            get
            {
                return _Uizm;
            }
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        private double _Fizm;
        /// <summary>
        /// Fizm is written by ReceiveMsg for message 121, command 72, either from a raw byte frame
        /// or from a ready double. onSave copies it into row 1 of the active column.
        /// </summary>
        public double Fizm
        {
            get
            {
                return _Fizm;
            }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFizm);
            }
        }
        private double _Iizm;
        /// <summary>
        /// Iizm follows the same store-then-refresh pattern with tbIizm. In this class it is only
        /// set to Double.MinValue, in the constructor.
        /// </summary>
        public double Iizm
        {
            get
            {
                return _Iizm;
            }
            set
            {
                _Iizm = value;
                proc.UpdateDataFrameworkElement(tbIizm);
            }
        }
        /// <summary>
        /// Lower voltage bound taken from Constants. onStart loads it into Uout before it issues
        /// the start commands.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double _Uout;
        /// <summary>
        /// onStart sets Uout to Umin when a session starts and back to Double.MinValue when the
        /// session stops. The setter refreshes tbUout.
        /// </summary>
        public double Uout
        {
            get
            {
                return _Uout;
            }
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }
        /// <summary>
        /// Set in onStart from Param1 through proc.FullConvertFrom, once per session start.
        /// </summary>
        private double dFtek;
        private double Ustep = 0.02;

        /// <summary>
        /// D1 and D2 hold bits 1 and 2 of the last byte received with message 190, command 44. They
        /// are volatile because ReceiveMsg writes them and a dispatcher delegate reads D1, and
        /// volatile makes each read see the latest write.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;
        #endregion

        /// <summary>
        /// DataContext is set to the window itself before InitializeComponent, so the XAML bindings
        /// resolve against these properties as the elements are created. Both list generators are
        /// hooked so that BindConv runs once row containers exist. Measured values start at
        /// Double.MinValue. Assigning bStep = 0 goes through rb_Set, which selects rb0 and already
        /// calls SetEnableDisableButton; the explicit call afterwards repeats that work.
        /// </summary>
        public check_07()
        {
            this.DataContext = this;
            _Param = new string[300];
            InitializeComponent();

            sbRetomHFConnect = spButton;
            lstw_Lin.ItemContainerGenerator.StatusChanged += StatusChangedEventHandler;
            lstw_Rэкв.ItemContainerGenerator.StatusChanged += StatusChangedEventHandler;
            Iizm = Uout = Fizm = Uizm = Double.MinValue;
            bStep = 0;
            SetEnableDisableButton();
        }

        /// <summary>
        /// Fires for either list's generator but checks both lists every time, whatever the sender,
        /// so one event can call BindConv twice; BindConv's Isbinding flags make the repeat call
        /// return early. GeneratingContainers is accepted as well as ContainersGenerated, so
        /// binding can begin while containers are still being produced, and it reaches only the
        /// rows realized at that moment.
        /// </summary>
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw_Lin != null)
            {
                if((lstw_Lin.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) || (lstw_Lin.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers))
                {
                    BindConv();
                }
            }
            if (lstw_Rэкв != null)
            {
                if ((lstw_Rэкв.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) || (lstw_Rэкв.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers))
                {
                    BindConv();
                }
            }
        }

        /// <summary>
        /// Runs the parameterless constructor first, so all UI setup is done before SetMediator
        /// attaches this window. It then clears both the bound Start_Stop flag and the shared
        /// boStart_Stop flag, so incoming readings are ignored until Start is pressed.
        /// </summary>
        public check_07(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;

        }

        /// <summary>
        /// Marks the dialog as accepted in both DialogResult and the base Result, then closes it.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = Result = true;
            this.Close();
        }

        /// <summary>
        /// Base handling always runs first, and everything after it is skipped while the window is
        /// hidden. Message 121 carries readings, which are used only while a session runs and a
        /// step from 1 to 3 is selected. Message 190 with command 44 carries a status byte for the
        /// inD1 indicator. Every UI write goes through Dispatcher.Invoke, which runs the delegate
        /// on the window's thread and waits for it to finish.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5= null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (IsVisible == false)
                return;

            // The type code of the first parameter chooses the decoding path below. A null
            // parameter gives TypeCode.Empty, which matches no branch, and arrays report
            // TypeCode.Object.
            TypeCode tc1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                case 121:
                    switch (command)
                    {
                        case 72:
                            // bStep 0 means no column is active, so readings that arrive then are
                            // dropped. A null parameter is also ignored.
                            if (IsVisible && boStart_Stop && bStep != 0 && oParam1 != null)
                            {
                                if (tc1 == TypeCode.Object)
                                {
                                    // The Object path casts to a byte array, so any other
                                    // reference type makes this cast throw InvalidCastException.
                                    // At least seven bytes are needed because index 6 is read.
                                    byte[] arrbyte = (byte[])oParam1;
                                    if (arrbyte.Length > 6)
                                    {
                                        // proc.MakeUInt16 pairs bytes 3–4 and bytes 5–6 into two
                                        // 16-bit values, and proc.MakeUInt32 joins them into one
                                        // 32-bit value, which is stored in Fizm as a double. Bytes
                                        // 0–2 are not read here.
                                        ushort u1 = proc.MakeUInt16(arrbyte[4], arrbyte[3]);
                                        ushort u2 = proc.MakeUInt16(arrbyte[6], arrbyte[5]);
                                        uint u = proc.MakeUInt32(u2, u1);
                                        Dispatcher.Invoke((Action)(() =>
                                        {
                                            Fizm = u;
                                        }));
                                    }

                                }
                                else if (tc1 == TypeCode.Double)
                                {
                                    double dValue = (double)oParam1;
                                    Dispatcher.Invoke((Action)(() =>
                                    {
                                        Fizm = dValue;
                                    }));
                                }
                            }
                            break;
                        case 35:
                            // A null oParam1 passes this test, but the check just below catches
                            // it, so Uizm is then left untouched.
                            if (IsVisible && boStart_Stop && bStep != 0)
                            {
                                // при  работе с вч
                                double _dU__ = Double.MinValue;

                                // If oParam1 is neither UInt64 nor Double, _dU__ keeps
                                // Double.MinValue, and that is the value Uizm receives.
                                if (oParam1 != null)
                                {
                                    if (tc1 == TypeCode.UInt64)
                                    {
                                        ulong val = (ulong)oParam1;
                                        // Inside case 121 the message always equals 121, so
                                        // DIV_RMS_ADC1 is the divisor taken. The raw value is
                                        // divided by it and then square-rooted: if val is 9 times
                                        // the divisor, the result is 3. The division is done in
                                        // double because div is a double.
                                        double div = message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2;
                                        _dU__ = Math.Sqrt(val / div);
                                    }
                                    if (tc1 == TypeCode.Double)
                                    {
                                        _dU__ = (double)oParam1;
                                    }
                                    Dispatcher.Invoke((Action)(() =>
                                    {
                                        Uizm = _dU__;
                                        // Reads the driver's current parameters through a cast of
                                        // drv to CDrvRetom. When ADC1 has a bPredel value,
                                        // CorrectParam.CalcPredelAuto receives the new voltage and
                                        // may change bPredel through ref. Only when it returns
                                        // true is the new value sent. A pause through
                                        // proc.ThreadSleep and two more SendMsg calls follow, in
                                        // that order, all still inside the dispatcher delegate.
                                        RetomHF64_Parameters prm = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                        if (prm != null)
                                        {
                                            if (prm.ADC1.ParamADC.bPredel.HasValue)
                                            {
                                                byte bPredel = prm.ADC1.ParamADC.bPredel.Value;
                                                if (CorrectParam.CalcPredelAuto(20, _dU__, ref bPredel, 26, drv))
                                                {
                                                    SendMsg(20, 15, bPredel);
                                                    proc.ThreadSleep(500, 50, true);
                                                    SendMsg(20, 56, 48u);
                                                    SendMsg(20, 45, null);
                                                }
                                            }
                                        }

                                    }));
                                }
                            }
                            break;

                    }
                    break;
                case 190:
                    if (command == 44)
                    {
                        if (oParam1 != null)
                        {
                            // A parameter that is not a byte leaves val at 0, so both D1 and D2
                            // become 0 in that case.
                            TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                            byte val = 0;
                            if (tc == TypeCode.Byte)
                            {
                                val = (byte)oParam1;
                            }
                            D1 = (byte)proc.GetBit(val, 1);
                            D2 = (byte)proc.GetBit(val, 2);

                            // boStart_Stop is tested before dispatching and again inside the
                            // delegate, because a stop can happen between the two. onStart clears
                            // inD1 on stop, and this second check keeps a late message from
                            // ticking it again.
                            if (boStart_Stop)
                                Dispatcher.Invoke((Action)(() =>
                                {
                                    if (boStart_Stop)
                                        inD1.IsChecked = D1 == 1 ? true : false;
                                }));
                        }
                    }
                    break;
                default:
                    break;

            }
        }
        /// <summary>
        /// Only raises boStopCheck, which the start loop in onStart tests. Nothing else is stopped
        /// here.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
        }

        #region Binding button Start-Stop
        /// <summary>
        /// Bound Start/Stop state; the setter refreshes btnStartStop through proc. onStart writes
        /// the backing field directly and sets btnStartStop.IsChecked itself instead of going
        /// through this setter.
        /// </summary>
        public bool Start_Stop
        {
            get
            {
                return _Start_Stop;
            }
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }
        private bool _Start_Stop;
        /// <summary>
        /// ReceiveMsg reads boStart_Stop to decide whether readings count. boStopCheck records a
        /// stop request, and boStartCheck turns true once the start sequence has been sent. All
        /// three are volatile, so a reader on another thread sees the latest write.
        /// </summary>
        private volatile bool boStart_Stop;
        private volatile bool boStopCheck;
        private volatile bool boStartCheck;

        /// <summary>
        /// Each click toggles a session, and Ok and Cancel are disabled while it runs. While
        /// running, only the element that matches the selected tab stays enabled: tab 0 keeps Rэкв
        /// enabled and disables на_ВЧ_кабель, and any other tab does the reverse. On stop, both are
        /// enabled again.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            if (Rэкв != null && на_ВЧ_кабель != null)
            {
                if (btnOk.IsEnabled)
                {
                    Rэкв.IsEnabled = на_ВЧ_кабель.IsEnabled = true;
                }
                else
                {
                    Rэкв.IsEnabled = tc7.SelectedIndex == 0;
                    на_ВЧ_кабель.IsEnabled = !Rэкв.IsEnabled;
                }

            }
            // Writes the backing field rather than Start_Stop, so the proc refresh is skipped, and
            // the next line sets IsChecked directly.
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            // Start path: device parameters are set, the step resets to 0, and the current tab's
            // list is cleared before anything starts. The loop body ends in return, so it runs at
            // most once per click.
            if (boStart_Stop)
            {
                SetParamRetom();
                bStep = 0;

                boStopCheck = false;
                DateTime dt1 = DateTime.Now;
                ClearLV();
                while ((boStopCheck == false) && (DateTime.Now - dt1).TotalMilliseconds < 120000)
                {
                    // boStartCheck stays false until the whole start sequence below has been sent,
                    // and becomes true after it.
                    boStartCheck = false;

                    // Order matters here. Uout is set to Umin first; then StartIn1_U, SendMsg(20,
                    // 60), StartIn1_F and SendMsg(20, 901) are issued. Only after that does bStep
                    // become 1, which opens message 121 handling in ReceiveMsg and highlights the
                    // first column.
                    dFtek = proc.FullConvertFrom(Param1);
                    Uout = Umin;
                    StartIn1_U(2, 0, 3);
                    SendMsg(20, 60, null);
                    StartIn1_F(2, 0, 8, true, 3);
                    SendMsg(20, 901, null);
                    bStep = 1;
                    SetEnableDisableButton();
                    boStartCheck = true;
                    return;
                }

            }
            else
            {
                // Stop path: bStep goes to 0 first, so ReceiveMsg discards further readings and
                // the buttons return to their idle state. Both stop flags are raised and StopIn1
                // is called. The indicator and the shown values are reset to Double.MinValue.
                bStep = 0;
                SetEnableDisableButton();
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                StopIn1();

                inD1.IsChecked = false;
                Uout = Uizm = Fizm = Double.MinValue;

            }

        }
        #endregion

        #region SetParam GetParam ClearLV
        /// <summary>
        /// The base class loads the data first, and then Param1–36 are copied into the rows of the
        /// two lists by bNum. For lstw_Rэкв, rows 1–6 take Param1–6 into Col_0_8, Param7–12 into
        /// Col_1 and Param13–18 into Col_1_1; lstw_Lin uses Param19–36 the same way. Example: row
        /// bNum 2 of lstw_Lin gets Param20, Param26 and Param32. Other bNum values are skipped.
        /// Both list controls must exist, and a null lstw_Lin DataContext returns before lstw_Rэкв
        /// is filled.
        /// </summary>
        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (lstw_Lin == null || lstw_Rэкв == null)
                return;
            // These are direct casts, so a DataContext of another type throws InvalidCastException
            // instead of giving null.
            PVZU_E_Param_Check_07 data = (PVZU_E_Param_Check_07)lstw_Lin.DataContext;
            if (data == null)
                return;
            foreach (ListParamProverka_Check_07 pp in data.Where(pp => pp != null))
            {
                switch (pp.bNum)
                {
                    case 1:
                        pp.Col_0_8 = Param19;
                        pp.Col_1 = Param25;
                        pp.Col_1_1 = Param31;
                        break;
                    case 2:
                        pp.Col_0_8 = Param20;
                        pp.Col_1 = Param26;
                        pp.Col_1_1 = Param32;
                        break;
                    case 3:
                        pp.Col_0_8 = Param21;
                        pp.Col_1 = Param27;
                        pp.Col_1_1 = Param33;
                        break;
                    case 4:
                        pp.Col_0_8 = Param22;
                        pp.Col_1 = Param28;
                        pp.Col_1_1 = Param34;
                        break;
                    case 5:
                        pp.Col_0_8 = Param23;
                        pp.Col_1 = Param29;
                        pp.Col_1_1 = Param35;
                        break;
                    case 6:
                        pp.Col_0_8 = Param24;
                        pp.Col_1 = Param30;
                        pp.Col_1_1 = Param36;
                        break;
                    default:
                        break;
                }
            }
            PVZU_E_Param_Check_07_R data_ = (PVZU_E_Param_Check_07_R)lstw_Rэкв.DataContext;
            if (data_ == null)
                return;
            foreach (ListParamProverka_Check_07 pp in data_.Where(pp => pp != null))
            {
                switch (pp.bNum)
                {
                    case 1:
                        pp.Col_0_8 = Param1;
                        pp.Col_1 = Param7;
                        pp.Col_1_1 = Param13;
                        break;
                    case 2:
                        pp.Col_0_8 = Param2;
                        pp.Col_1 = Param8;
                        pp.Col_1_1 = Param14;
                        break;
                    case 3:
                        pp.Col_0_8 = Param3;
                        pp.Col_1 = Param9;
                        pp.Col_1_1 = Param15;
                        break;
                    case 4:
                        pp.Col_0_8 = Param4;
                        pp.Col_1 = Param10;
                        pp.Col_1_1 = Param16;
                        break;
                    case 5:
                        pp.Col_0_8 = Param5;
                        pp.Col_1 = Param11;
                        pp.Col_1_1 = Param17;
                        break;
                    case 6:
                        pp.Col_0_8 = Param6;
                        pp.Col_1 = Param12;
                        pp.Col_1_1 = Param18;
                        break;
                    default:
                        break;
                }
            }
        }

        #region Update CLear ListVeiw
        /// <summary>
        /// Performs the same Param-to-row copy as SetParam, but each list is handled on its own, so
        /// a missing list or DataContext does not stop the other. UpdateListView follows each block
        /// and walks both lists, so it runs twice when both lists exist. onSave calls this method
        /// after it writes new values.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw_Lin != null)
            {
                PVZU_E_Param_Check_07 data = (PVZU_E_Param_Check_07)lstw_Lin.DataContext;
                if (data != null)
                {
                    foreach (ListParamProverka_Check_07 pp in data.Where(pp => pp != null))
                    {
                        switch (pp.bNum)
                        {
                            case 1:
                                pp.Col_0_8 = Param19;
                                pp.Col_1 = Param25;
                                pp.Col_1_1 = Param31;
                                break;
                            case 2:
                                pp.Col_0_8 = Param20;
                                pp.Col_1 = Param26;
                                pp.Col_1_1 = Param32;
                                break;
                            case 3:
                                pp.Col_0_8 = Param21;
                                pp.Col_1 = Param27;
                                pp.Col_1_1 = Param33;
                                break;
                            case 4:
                                pp.Col_0_8 = Param22;
                                pp.Col_1 = Param28;
                                pp.Col_1_1 = Param34;
                                break;
                            case 5:
                                pp.Col_0_8 = Param23;
                                pp.Col_1 = Param29;
                                pp.Col_1_1 = Param35;
                                break;
                            case 6:
                                pp.Col_0_8 = Param24;
                                pp.Col_1 = Param30;
                                pp.Col_1_1 = Param36;
                                break;
                            default:
                                break;
                        }
                    }
                }

                UpdateListView();
            }

            if (lstw_Rэкв != null)
            {
                PVZU_E_Param_Check_07_R data = (PVZU_E_Param_Check_07_R)lstw_Rэкв.DataContext;
                if (data != null)
                {
                    foreach (ListParamProverka_Check_07 pp in data.Where(pp => pp != null))
                    {
                        switch (pp.bNum)
                        {
                            case 1:
                                pp.Col_0_8 = Param1;
                                pp.Col_1 = Param7;
                                pp.Col_1_1 = Param13;
                                break;
                            case 2:
                                pp.Col_0_8 = Param2;
                                pp.Col_1 = Param8;
                                pp.Col_1_1 = Param14;
                                break;
                            case 3:
                                pp.Col_0_8 = Param3;
                                pp.Col_1 = Param9;
                                pp.Col_1_1 = Param15;
                                break;
                            case 4:
                                pp.Col_0_8 = Param4;
                                pp.Col_1 = Param10;
                                pp.Col_1_1 = Param16;
                                break;
                            case 5:
                                pp.Col_0_8 = Param5;
                                pp.Col_1 = Param11;
                                pp.Col_1_1 = Param17;
                                break;
                            case 6:
                                pp.Col_0_8 = Param6;
                                pp.Col_1 = Param12;
                                pp.Col_1_1 = Param18;
                                break;
                            default:
                                break;
                        }
                    }
                }

                UpdateListView();
            }

        }

        /// <summary>
        /// Resets only the list of the tab selected in tc7 to the text "не изм.". Tab 0 clears the
        /// lstw_Rэкв rows and Param1–18; any other tab clears the lstw_Lin rows and Param19–36. The
        /// other list keeps its values. Both list controls must exist, and the method returns
        /// without refreshing if the chosen list has no DataContext.
        /// </summary>
        public void ClearLV()
        {
            if (lstw_Lin == null || lstw_Rэкв == null)
                return;
            if (tc7.SelectedIndex == 0)
            {
                PVZU_E_Param_Check_07_R data = (PVZU_E_Param_Check_07_R)lstw_Rэкв.DataContext;
                if (data == null)
                    return;
                Param1 = Param2 = Param3 = Param4 = Param5 = Param6 = Param7 = Param8 = Param9 = Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = Param17 = Param18 = "не изм.";
                foreach (ListParamProverka_Check_07 pp in data.Where(pp => pp != null))
                    pp.Col_0_8 = pp.Col_1 = pp.Col_1_1 = "не изм.";
            }
            else
            {
                PVZU_E_Param_Check_07 data = (PVZU_E_Param_Check_07)lstw_Lin.DataContext;
                if (data == null)
                    return;
                Param19 = Param20 = Param21 = Param22 = Param23 = Param24 = Param25 = Param26 = Param27 = Param28 = Param29 = Param30 = Param31 = Param32 = Param33 = Param34 = Param35 = Param36 = "не изм.";
                foreach (ListParamProverka_Check_07 pp in data.Where(pp => pp != null))
                    pp.Col_0_8 = pp.Col_1 = pp.Col_1_1 = "не изм.";
            }
            UpdateListView();
        }

        #endregion
        //переопределенный метод для сохранения парамера в соответствующие переменные
        public override PVZU_E_Param_and_Result GetParam()
        {
            // Reverses SetParam: row cells are copied back into Param1–36 with the same bNum
            // mapping, and null rows are skipped. Only afterwards is base.GetParam called, so
            // whatever it builds from these fields sees the edited cells.
            if (lstw_Lin != null)
            {
                PVZU_E_Param_Check_07 data = (PVZU_E_Param_Check_07)lstw_Lin.DataContext;
                if (data != null)
                {
                    foreach (ListParamProverka_Check_07 pp in data)
                    {
                        if (pp != null)
                        {
                            switch (pp.bNum)
                            {
                                case 1:
                                    Param19 = pp.Col_0_8;
                                    Param25 = pp.Col_1;
                                    Param31 = pp.Col_1_1;
                                    break;
                                case 2:
                                    Param20 = pp.Col_0_8;
                                    Param26 = pp.Col_1;
                                    Param32 = pp.Col_1_1;
                                    break;
                                case 3:
                                    Param21 = pp.Col_0_8;
                                    Param27 = pp.Col_1;
                                    Param33 = pp.Col_1_1;
                                    break;
                                case 4:
                                    Param22 = pp.Col_0_8;
                                    Param28 = pp.Col_1;
                                    Param34 = pp.Col_1_1;
                                    break;
                                case 5:
                                    Param23 = pp.Col_0_8;
                                    Param29 = pp.Col_1;
                                    Param35 = pp.Col_1_1;
                                    break;
                                case 6:
                                    Param24 = pp.Col_0_8;
                                    Param30 = pp.Col_1;
                                    Param36 = pp.Col_1_1;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            if (lstw_Rэкв != null)
            {
                PVZU_E_Param_Check_07_R data = (PVZU_E_Param_Check_07_R)lstw_Rэкв.DataContext;
                if (data != null)
                {
                    foreach (ListParamProverka_Check_07 pp in data)
                    {
                        if (pp != null)
                        {
                            switch (pp.bNum)
                            {
                                case 1:
                                    Param1 = pp.Col_0_8;
                                    Param7 = pp.Col_1;
                                    Param13 = pp.Col_1_1;
                                    break;
                                case 2:
                                    Param2 = pp.Col_0_8;
                                    Param8 = pp.Col_1;
                                    Param14 = pp.Col_1_1;
                                    break;
                                case 3:
                                    Param3 = pp.Col_0_8;
                                    Param9 = pp.Col_1;
                                    Param15 = pp.Col_1_1;
                                    break;
                                case 4:
                                    Param4 = pp.Col_0_8;
                                    Param10 = pp.Col_1;
                                    Param16 = pp.Col_1_1;
                                    break;
                                case 5:
                                    Param5 = pp.Col_0_8;
                                    Param11 = pp.Col_1;
                                    Param17 = pp.Col_1_1;
                                    break;
                                case 6:
                                    Param6 = pp.Col_0_8;
                                    Param12 = pp.Col_1;
                                    Param18 = pp.Col_1_1;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }


            return base.GetParam();
        }
        #endregion

        #region Utils
        /// <summary>
        /// Walks the visual tree depth-first with an explicit stack, starting at root itself.
        /// Children are pushed in index order, so the last child is popped first; for three
        /// same-named sibling boxes, bSkip 0 returns the last one and bSkip 2 the first. A match
        /// while bSkip is above zero only decrements it. Returns null if fewer than bSkip + 1
        /// matches exist. Only FrameworkElement children are followed.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0)
                        return current;
                    else
                        bSkip--;
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same walk as FindByName but without skipping, returning the first match in that
        /// visiting order, or null.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    return current;
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same walk, but repaints every TextBox with this name. Matches met while _bStep
        /// is above zero turn Transparent and count it down. Once it reaches zero, each further
        /// match turns LightGreen and becomes the result, so the last such match is returned.
        /// Matches that are not TextBoxes are ignored and do not count.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep = 0)
        {


            FrameworkElement res = null;
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                {
                    TextBox item = current as TextBox;
                    if (item != null)
                    {
                        if (_bStep == 0)
                        {
                            res = current;
                            item.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            item.Background = Brushes.Transparent;
                            _bStep--;
                        }

                    }
                }


                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }
            return res;
        }

        /// <summary>
        /// Gives each realized row's three "tb" boxes a new Text binding whose converter parameter
        /// depends on the row's bNum: "0.00 Гц" for 1, "0.000 А" for 2 and 3, "0.000 В" for 4,
        /// "0.000 Вт" for 5, "0.000 дБм NO" for 6, and "0.00 NO" otherwise. Isbinding flags on the
        /// list data and on each row stop work from being repeated. Rows without a generated
        /// container are skipped.
        /// </summary>
        private void BindConv()
        {
            if(lstw_Lin != null)
            {
                PVZU_E_Param_Check_07 data = (PVZU_E_Param_Check_07)lstw_Lin.DataContext;
                if (data != null && !data.Isbinding)
                {
                    StrToSTRConverter strToSTRConverter = new StrToSTRConverter();

                    for (int i = 0; i < lstw_Lin.Items.Count; i++)
                    {
                        DependencyObject ycl = lstw_Lin.ItemContainerGenerator.ContainerFromIndex(i);
                        ListViewItem item = ycl as ListViewItem;
                        if (item == null)
                            continue;
                        // The list-level flag is set as soon as one container is found. Later
                        // calls therefore stop at the Isbinding check and never visit rows that
                        // were not realized at this point.
                        data.Isbinding = true;
                        ListParamProverka_Check_07 t_lst = item.Content as ListParamProverka_Check_07;
                        if (t_lst == null || t_lst.Isbinding)
                            continue;
                        t_lst.Isbinding = true;

                        string unit = "0.00 NO";
                        switch (t_lst.bNum)
                        {
                            case 1:
                                unit = "0.00 Гц";
                                break;
                            case 2:
                                unit = "0.000 А";
                                break;
                            case 3:
                                unit = "0.000 А";
                                break;
                            case 4:
                                unit = "0.000 В";
                                break;
                            case 5:
                                unit = "0.000 Вт";
                                break;
                            case 6:
                                unit = "0.000 дБм NO";
                                break;
                            case 0:
                            default:
                                break;

                        }
                        // All three columns of a row get the same format. Skip values 2, 1 and 0
                        // reach the three boxes in the order FindByName visits them.
                        TextBox tb = FindByName("tb", item, 2) as TextBox;
                        SetBindConvTB(tb, unit);

                        tb = FindByName("tb", item, 1) as TextBox;
                        SetBindConvTB(tb, unit);

                        tb = FindByName("tb", item, 0) as TextBox;
                        SetBindConvTB(tb, unit);


                    }
                }
            }
            if (lstw_Rэкв != null)
            {
                PVZU_E_Param_Check_07_R data = (PVZU_E_Param_Check_07_R)lstw_Rэкв.DataContext;
                // Unlike the lstw_Lin block, these checks return from the whole method; this block
                // comes last, so nothing after it is skipped.
                if (data == null)
                    return;

                if (data.Isbinding)
                    return;

                StrToSTRConverter strToSTRConverter = new StrToSTRConverter();

                for (int i = 0; i < lstw_Rэкв.Items.Count; i++)
                {
                    DependencyObject ycl = lstw_Rэкв.ItemContainerGenerator.ContainerFromIndex(i);
                    ListViewItem item = ycl as ListViewItem;
                    if (item == null)
                        continue;
                    data.Isbinding = true;
                    ListParamProverka_Check_07 t_lst = item.Content as ListParamProverka_Check_07;
                    if (t_lst == null || t_lst.Isbinding)
                        continue;
                    t_lst.Isbinding = true;

                    string unit = "0.00 NO";
                    switch (t_lst.bNum)
                    {
                        case 1:
                            unit = "0.00 Гц";
                            break;
                        case 2:
                            unit = "0.000 А";
                            break;
                        case 3:
                            unit = "0.000 А";
                            break;
                        case 4:
                            unit = "0.000 В";
                            break;
                        case 5:
                            unit = "0.000 Вт";
                            break;
                        case 6:
                            unit = "0.000 дБм NO";
                            break;
                        case 0:
                        default:
                            break;

                    }
                    TextBox tb = FindByName("tb", item, 2) as TextBox;
                    SetBindConvTB(tb, unit);

                    tb = FindByName("tb", item, 1) as TextBox;
                    SetBindConvTB(tb, unit);

                    tb = FindByName("tb", item, 0) as TextBox;
                    SetBindConvTB(tb, unit);


                }
            }

        }

        /// <summary>
        /// WPF does not allow a Binding to be changed once it is in use, so a new Binding is built
        /// instead. It copies the old binding's Path, Converter, ElementName, Mode,
        /// UpdateSourceTrigger and FallbackValue, replaces only ConverterParameter, and is set in
        /// place. Other settings, such as Source, RelativeSource or StringFormat, are not carried
        /// over. A box with no Text binding is left alone.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null)
                return;
            Binding b = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (b == null)
                return;
            Binding bIc = new Binding() { Path = b.Path, Converter = b.Converter, ConverterParameter = convParam, ElementName = b.ElementName, Mode = b.Mode, UpdateSourceTrigger = b.UpdateSourceTrigger, FallbackValue = b.FallbackValue };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, bIc);
        }

        /// <summary>
        /// Calls proc.UpdateDataFrameworkElement on the three "tb" boxes of every realized row in
        /// both lists. UpdateLV and ClearLV call it after they change row values.
        /// ContainerFromIndex gives null for rows that have no container, and those rows are
        /// skipped.
        /// </summary>
        private void UpdateListView()
        {
            if (lstw_Lin != null)
            {
                for (int i = 0; i < lstw_Lin.Items.Count; i++)
                {
                    ListViewItem item = lstw_Lin.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        ListParamProverka_Check_07 t_lst = item.Content as ListParamProverka_Check_07;

                        TextBox tb = FindByName("tb", item, 2) as TextBox;
                        if (tb != null)
                            proc.UpdateDataFrameworkElement(tb);
                        tb = FindByName("tb", item, 1) as TextBox;
                        if (tb != null)
                            proc.UpdateDataFrameworkElement(tb);
                        tb = FindByName("tb", item, 0) as TextBox;
                        if (tb != null)
                            proc.UpdateDataFrameworkElement(tb);

                    }
                }

            }
            if (lstw_Rэкв != null)
            {
                for (int i = 0; i < lstw_Rэкв.Items.Count; i++)
                {
                    ListViewItem item = lstw_Rэкв.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        ListParamProverka_Check_07 t_lst = item.Content as ListParamProverka_Check_07;

                        TextBox tb = FindByName("tb", item, 2) as TextBox;
                        if (tb != null)
                            proc.UpdateDataFrameworkElement(tb);
                        tb = FindByName("tb", item, 1) as TextBox;
                        if (tb != null)
                            proc.UpdateDataFrameworkElement(tb);
                        tb = FindByName("tb", item, 0) as TextBox;
                        if (tb != null)
                            proc.UpdateDataFrameworkElement(tb);
                    }
                }
            }
        }
        #endregion


        #region Процедуры жизненного цикла проверки

        /// <summary>
        /// Drives all step-dependent UI from bStep. In each realized row of both lists, the column
        /// matching the step turns LightGreen (1 = box found with skip 2, 2 = skip 1, 3 = skip 0)
        /// and the matching warrning element is shown; the other columns are Transparent. The
        /// warrning elements change only inside the row loops, so with no realized rows they keep
        /// their previous visibility.
        /// </summary>
        private void SetEnableDisableButton()
        {
            bool bbtnBack = true;
            bool bbtnNext = true;
            bool bbtnSave = true;
            bool bbtnOk = true;
            bool bbtnCancel = true;
            if (lstw_Lin != null)
            {
                SolidColorBrush brush1 = Brushes.LightGreen;
                for (int i = 0; i < lstw_Lin.Items.Count; i++)
                {
                    ListView lstw = new ListView();
                    ListViewItem item = lstw_Lin.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        ListParamProverka_Check_07 t_lst = item.Content as ListParamProverka_Check_07;

                        TextBox tb1 = FindByName("tb", item, 2) as TextBox;
                        TextBox tb2 = FindByName("tb", item, 1) as TextBox;
                        TextBox tb3 = FindByName("tb", item, 0) as TextBox;

                        SolidColorBrush brush_1 = Brushes.Transparent;
                        SolidColorBrush brush_2 = Brushes.Transparent;
                        SolidColorBrush brush_3 = Brushes.Transparent;

                        bool b1 = true, b2 = true, b3 = true;

                        this.warrning1.Visibility = Visibility.Hidden;
                        this.warrning2.Visibility = Visibility.Hidden;
                        this.warrning3.Visibility = Visibility.Hidden;

                        switch (bStep)
                        {
                            case 1:
                                brush_1 = brush1;
                                warrning1.Visibility = Visibility.Visible;
                                break;
                            case 2:
                                warrning2.Visibility = Visibility.Visible;
                                brush_2 = brush1;
                                break;
                            case 3:
                                warrning3.Visibility = Visibility.Visible;
                                brush_3 = brush1;
                                break;
                            default:
                                break;
                        }
                        if (tb1 != null)
                        {
                            tb1.Background = brush_1;
                            tb1.IsReadOnly = b1;
                        }
                        if (tb2 != null)
                        {
                            tb2.Background = brush_2;
                            tb2.IsReadOnly = b2;
                        }
                        if (tb3 != null)
                        {
                            tb3.Background = brush_3;
                            tb3.IsReadOnly = b3;
                        }
                    }

                }
            }
            if (lstw_Rэкв != null)
            {
                SolidColorBrush brush1 = Brushes.LightGreen;
                for (int i = 0; i < lstw_Rэкв.Items.Count; i++)
                {
                    ListView lstw = new ListView();
                    ListViewItem item = lstw_Rэкв.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        ListParamProverka_Check_07 t_lst = item.Content as ListParamProverka_Check_07;

                        TextBox tb1 = FindByName("tb", item, 2) as TextBox;
                        TextBox tb2 = FindByName("tb", item, 1) as TextBox;
                        TextBox tb3 = FindByName("tb", item, 0) as TextBox;

                        SolidColorBrush brush_1 = Brushes.Transparent;
                        SolidColorBrush brush_2 = Brushes.Transparent;
                        SolidColorBrush brush_3 = Brushes.Transparent;

                        bool b1 = true, b2 = true, b3 = true;

                        this.warrning1.Visibility = Visibility.Hidden;
                        this.warrning2.Visibility = Visibility.Hidden;
                        this.warrning3.Visibility = Visibility.Hidden;

                        switch (bStep)
                        {
                            case 1:
                                brush_1 = brush1;
                                warrning1.Visibility = Visibility.Visible;
                                // Every box stays read-only except, in lstw_Rэкв, the active
                                // column of the row with bNum 3. onSave never writes rows 2 and 3,
                                // so row 3's value can be typed here.
                                if (t_lst != null)
                                {
                                    if (t_lst.bNum == 3)
                                        b1 = false;
                                }
                                break;
                            case 2:
                                brush_2 = brush1;
                                warrning2.Visibility = Visibility.Visible;
                                if (t_lst != null)
                                {
                                    if (t_lst.bNum == 3)
                                        b2 = false;
                                }

                                break;
                            case 3:
                                brush_3 = brush1;
                                warrning3.Visibility = Visibility.Visible;
                                if (t_lst != null)
                                {
                                    if (t_lst.bNum == 3)
                                        b3 = false;
                                }
                                break;
                            default:
                                break;
                        }
                        if (tb1 != null)
                        {
                            tb1.Background = brush_1;
                            tb1.IsReadOnly = b1;
                        }
                        if (tb2 != null)
                        {
                            tb2.Background = brush_2;
                            tb2.IsReadOnly = b2;
                        }
                        if (tb3 != null)
                        {
                            tb3.Background = brush_3;
                            tb3.IsReadOnly = b3;
                        }
                    }

                }
            }
            // Navigation rules: step 0 disables Back, Next and Save; step 1 disables Back only;
            // step 2 enables all three; step 3 disables Next; any other value disables all three.
            // Ok and Cancel are disabled during steps 1–3 and re-enabled otherwise, which
            // overrides what onStart set on them.
            switch (bStep)
            {
                case 0:
                    bbtnSave = bbtnNext = bbtnBack = false;
                    break;
                case 1:
                    bbtnBack = false;
                    break;
                case 3:
                    bbtnNext = false;
                    break;
                case 2:
                    break;
                default:
                    bbtnSave = bbtnNext = bbtnBack = false;
                    break;
            }
            btnBack.IsEnabled = bbtnBack;
            btnNext.IsEnabled = bbtnNext;
            btnSave.IsEnabled = bbtnSave;

            if (bStep == 1 || bStep == 2 || bStep == 3)
            {
                bbtnOk = false;
                bbtnCancel = false;
            }
            btnOk.IsEnabled = bbtnOk;
            btnCancel.IsEnabled = bbtnCancel;
        }

        /// <summary>
        /// Moves one step back, never below 0. Setting bStep already runs rb_Set and
        /// SetEnableDisableButton; the explicit call refreshes again and also covers a click at
        /// step 0, where bStep does not change.
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            if (bStep > 0)
            {
                bStep--;
            }
            SetEnableDisableButton();
        }

        /// <summary>
        /// Moves forward up to iStepMax − 1, that is 3. At step 3, further clicks leave bStep
        /// unchanged.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            if (bStep < iStepMax - 1)
            {
                bStep++;
            }
            SetEnableDisableButton();
        }

        /// <summary>
        /// Derives two values from the measured voltage: Pvt = Uizm² / 75 and Pdbm =
        /// 10·log10(1000·Pvt), with Pvt passed through proc.CheckZero before the logarithm.
        /// Example: Uizm = 1.5 gives Pvt = 2.25 / 75 = 0.03 and Pdbm = 10·log10(30) ≈ 14.77.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            double Pvt = double.MinValue;
            double Pdbm = double.MinValue;

            Pvt = Uizm * Uizm / 75;
            Pdbm = 10 * Math.Log10(1000 * proc.CheckZero(Pvt));

            int index = tc7.SelectedIndex;
            int index2 = tc7.TabIndex;

            // Tab 0 writes into Param1–18 (lstw_Rэкв), and any other tab writes into Param19–36
            // (lstw_Lin). Step n fills one column: Fizm goes to row 1, Uizm to row 4, Pvt to row 5
            // and Pdbm to row 6, while rows 2 and 3 are untouched. Example: tab 0 at step 2 writes
            // Param7, Param10, Param11 and Param12. Step 0 returns before UpdateLV. Values are
            // stored with ToString in the current culture.
            if (index == 0)
            {
                switch (bStep)
                {
                    case 0:
                        return;
                    case 1:
                        Param1 = Fizm.ToString();
                        Param4 = Uizm.ToString();
                        Param5 = Pvt.ToString();
                        Param6 = Pdbm.ToString();
                        break;
                    case 2:
                        Param7 = Fizm.ToString();
                        Param10 = Uizm.ToString();
                        Param11 = Pvt.ToString();
                        Param12 = Pdbm.ToString();
                        break;
                    case 3:
                        Param13 = Fizm.ToString();
                        Param16 = Uizm.ToString();
                        Param17 = Pvt.ToString();
                        Param18 = Pdbm.ToString();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (bStep)
                {
                    case 0:
                        return;
                    case 1:
                        Param19 = Fizm.ToString();
                        Param22 = Uizm.ToString();
                        Param23 = Pvt.ToString();
                        Param24 = Pdbm.ToString();
                        break;
                    case 2:
                        Param25 = Fizm.ToString();
                        Param28 = Uizm.ToString();
                        Param29 = Pvt.ToString();
                        Param30 = Pdbm.ToString();
                        break;
                    case 3:
                        Param31 = Fizm.ToString();
                        Param34 = Uizm.ToString();
                        Param35 = Pvt.ToString();
                        Param36 = Pdbm.ToString();
                        break;
                    default:
                        break;
                }
            }
            UpdateLV();
        }
        #endregion


        #region bStep and  RadioButton
        /// <summary>
        /// Holds the current step, 0 to 3. Every assignment calls rb_Set, which checks the matching
        /// radio button and reruns SetEnableDisableButton, so code that sets bStep gets the UI
        /// refresh automatically.
        /// </summary>
        public byte bStep
        {
            get { return _bStep; }
            set
            {
                _bStep = value;
                rb_Set();
            }
        }
        public byte bStep1
        {
            get { return (byte)GetValue(bStepProperty); }
            set { SetValue(bStepProperty, value); }
        }

        private byte _bStep;

        /// <summary>
        /// Sets bStep from the first checked button in the order rb0 to rb3; if none is checked,
        /// bStep stays unchanged. The assignment already refreshes through rb_Set, so the final
        /// call repeats that work.
        /// </summary>
        private void rb_Click(object sender, RoutedEventArgs e)
        {
            if (rb0.IsChecked.Value)
                bStep = 0;
            else if (rb1.IsChecked.Value)
                bStep = 1;
            else if (rb2.IsChecked.Value)
                bStep = 2;
            else if (rb3.IsChecked.Value)
                bStep = 3;
            SetEnableDisableButton();
        }

        /// <summary>
        /// Mirrors bStep onto rb0–rb3 so that exactly one of them is checked; a value above 3 falls
        /// back to rb0. It then refreshes the buttons and the column highlighting.
        /// </summary>
        private void rb_Set()
        {
            bool b1 = false, b2 = false, b3 = false, b4 = false;
            switch (bStep)
            {
                case 0:
                    b1 = true;
                    break;
                case 1:
                    b2 = true;
                    break;
                case 2:
                    b3 = true;
                    break;
                case 3:
                    b4 = true;
                    break;
                default:
                    b1 = true;
                    break;
            }
            rb0.IsChecked = b1;
            rb1.IsChecked = b2;
            rb2.IsChecked = b3;
            rb3.IsChecked = b4;
            SetEnableDisableButton();
        }
        #endregion

        private void win_Check_07_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// A second route into BindConv besides the generator status events; the Isbinding flags
        /// keep a row from being rebound.
        /// </summary>
        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }

    }
}
