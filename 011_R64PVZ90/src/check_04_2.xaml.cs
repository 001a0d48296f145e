/*
 * Runs one check step in a WPF window. The operator starts and stops the measurement, steps
 * through the stages and saves the measured voltage into two result rows. ReceiveMsg takes
 * readings from outside the UI thread and sets Uizm, Fizm and the D1 indicator through
 * Dispatcher.Invoke, but only while the volatile boStart_Stop flag is set and bStep is not 0.
 * Setting bStep syncs the radio buttons through rb_Set, which refreshes button enablement.
 * SetParam, GetParam, UpdateLV and ClearLV move values between Param1/Param2 and the Col_1 column
 * of the list rows, matched by bNum.
 */
using DrvRetHF64;
using proc_func_const;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace R64_PVZ_90
{
    /// <summary>
    /// Логика взаимодействия для check_04_2.xaml
    /// </summary>
    public partial class check_04_2 : CheckMain
    {
        private const byte iStepMax = 4;

        #region Declare Classes

        /// <summary>
        /// Registered under the name "bStep1" and read and written only through bStep1; it defaults
        /// to 0 and is separate from the _bStep field behind bStep.
        /// </summary>
        public static readonly DependencyProperty bStepProperty = DependencyProperty.Register("bStep1", typeof(byte), typeof(check_04_2), new PropertyMetadata((byte)(0)));

        #endregion Declare Classes

        #region Declare Variable

        /// <summary>
        /// Backing store for Замеч; its setter also copies the value into Param3.
        /// </summary>
        private string _Замеч = null;

        /// <summary>
        /// double.MinValue marks "no reading". The constructor sets it, and stopping in onStart
        /// resets Uout, Uizm and Fizm to it.
        /// </summary>
        private double _Uizm = double.MinValue,
                       _Fizm = double.MinValue,
                       _Iizm = double.MinValue,
                       dFtek = double.MinValue,
                       _Uout = double.MinValue;

        /// <summary>
        /// состояние входа D1
        /// </summary>
        private volatile byte D1, D2;

        /// <summary>
        /// Backs the Start_Stop property. onStart writes this field directly and sets the button
        /// state itself, so the property's refresh is not used there.
        /// </summary>
        private bool _Start_Stop;

        /// <summary>
        /// Volatile because ReceiveMsg reads boStart_Stop on the threads that deliver messages,
        /// while onStart and RequestStopAllThread change these flags on the UI thread.
        /// </summary>
        private volatile bool boStart_Stop,  // флаг Пуск / Стоп
                              boStopCheck,
                              boStartCheck;

        /// <summary>
        /// шаг
        /// </summary>
        private byte _bStep = 0;

        #endregion Declare Variable

        #region constructors

        /// <summary>
        /// конструктор этого класса
        /// </summary>
        public check_04_2()
        {
            // инициализировать наше окно, связанное со страницей
            DataContext = this;

            // Allocates the parameter array before InitializeComponent, so it already exists when
            // the XAML is built.
            _Param = new string[300];

            // Must come before the following lines, because the Iizm/Uout/Fizm/Uizm setters, bStep
            // (through rb_Set) and SetEnableDisableButton all touch named controls that exist only
            // after this call.
            InitializeComponent();

            // Hands spButton to the inherited sbRetomHFConnect member.
            sbRetomHFConnect = spButton;

            Iizm = Uout = Fizm = Uizm = double.MinValue;

            // Goes through the bStep setter, so rb0 is checked and the buttons are refreshed as
            // for stage 0.
            bStep = 0;

            SetEnableDisableButton();
        }

        public check_04_2(GroupMediator Mediator) : this()
        {
            // Chains to the parameterless constructor first, so the controls exist before the
            // mediator is set and the run flags are cleared.
            SetMediator(Mediator);

            Start_Stop = boStart_Stop = false;
        }

        #endregion constructors

        /// <summary>
        /// основная функция класса (обработчик всех входящих сообщений)
        /// </summary>
        /// <param name="message"> сообщение (от мастера всех страниц - AllPagesMainWindow</param>
        /// <param name="command"> или от кадра (канала связи - проводного или радиоканал) команда</param>
        /// <param name="oParam1"> коммуникационные параметры</param>
        /// <param name="oParam2"> коммуникационные параметры</param>
        /// <param name="oParam3"> коммуникационные параметры, по умолчанию = NULL</param>
        /// <param name="oParam4"> коммуникационные параметры, по умолчанию = NULL</param>
        /// <param name="oParam5"> коммуникационные параметры, по умолчанию = NULL</param>
        /// <param name="oParam6"> коммуникационные параметры, по умолчанию = NULL</param>
        public override void
        ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // обработать базовым классом
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // boE comes from the base class; when it is false, only the base handling runs and
            // this page ignores the message.
            if (!boE)
                return;

            // получить TypeCode параметра
            TypeCode tc1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            // tc2 is read only in the case 180 branch, to decide whether oParam2 is a byte sign
            // selector.
            TypeCode tc2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode tc3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            // Every measurement branch below needs boStart_Stop set and bStep not 0, so readings
            // are dropped while the page is idle or at stage 0.
            switch (message)
            {
                // Message 121 also requires the window to be visible; command 35 updates Uizm and
                // command 72 updates Fizm.
                case 121:

                    // если получены данные из АЦП
                    if (command == 35)
                    {
                        if (this.IsVisible)
                        {
                            if (boStart_Stop)
                            {
                                if (bStep != 0)
                                {
                                    double dU1 = double.MinValue;

                                    if (oParam1 != null)
                                    {
                                        if (tc1 == TypeCode.UInt64)
                                        {
                                            ulong ll = (ulong)oParam1;

                                            // A UInt64 payload is turned into a voltage as the
                                            // square root of the value divided by a constant. In
                                            // this case message is 121, so DIV_RMS_ADC1 is the
                                            // divisor. Example: with a divisor of 100, a raw value
                                            // of 40000 gives sqrt(400) = 20.
                                            double dDiv = Math.Sqrt((double)ll / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));

                                            dU1 = dDiv;
                                        }

                                        // A Double payload is taken as the voltage itself. Any
                                        // other type leaves dU1 at double.MinValue, and that value
                                        // is still written to Uizm below.
                                        if (tc1 == TypeCode.Double)
                                        {
                                            dU1 = (double)oParam1;
                                        }

                                        // Uizm's setter refreshes tbUizm, so the assignment is
                                        // marshalled to the UI thread. Invoke blocks the calling
                                        // thread until the setter has run.
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            Uizm = dU1;
                                        }));
                                    }
                                }
                            }
                        }
                    }
                    else if (command == 72)
                    {
                        if (this.IsVisible)
                        {
                            if (boStart_Stop)
                            {
                                if (bStep != 0)
                                {
                                    if (oParam1 != null)
                                    {
                                        if (tc1 == TypeCode.Object)
                                        {
                                            byte[] bData = (byte[])oParam1;

                                            // At least 7 bytes are needed because indices 3
                                            // through 6 are read.
                                            if (bData.Length > 6)
                                            {
                                                ushort w1 = proc.MakeUInt16(bData[4], bData[3]);
                                                ushort w2 = proc.MakeUInt16(bData[6], bData[5]);

                                                // proc helpers pack bytes 4 and 3 into w1 and bytes
                                                // 6 and 5 into w2, then pack the two words into the
                                                // 32-bit count N that becomes Fizm.
                                                uint N = proc.MakeUInt32(w2, w1);

                                                Dispatcher.Invoke(new Action(() =>
                                                {
                                                    Fizm = N;
                                                }));
                                            }
                                        }
                                        else if (tc1 == TypeCode.Double)
                                        {
                                            // A Double payload is used as the frequency value
                                            // directly.
                                            double dF = (double)oParam1;

                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                Fizm = dF;
                                            }));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    break;

                // Unlike message 121, this branch does not check IsVisible, so readings are
                // processed even while the window is hidden.
                case 180:

                    // если получены данные из АЦП
                    if (command == 35)
                    {
                        if (boStart_Stop)
                        {
                            if (bStep != 0)
                            {
                                double dU1 = double.MinValue;

                                if (oParam1 != null)
                                {
                                    if (tc1 == TypeCode.UInt64)
                                    {
                                        ulong ll = (ulong)oParam1;

                                        // message is 180 here, so the conditional always picks
                                        // DIV_RMS_ADC2.
                                        double dDiv = Math.Sqrt((double)ll / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));

                                        dU1 = dDiv;
                                    }

                                    if (tc1 == TypeCode.Double)
                                    {
                                        dU1 = (double)oParam1;
                                    }

                                    // The sign handling and the range check run on the UI thread
                                    // together with the Uizm update, in one dispatched call.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        byte b = 1;
                                        // oParam2 selects the sign: a byte value of 2 stores the
                                        // reading negated, and any other value, or no byte at all,
                                        // keeps it as is. Example: dU1 = 1.5 with b = 2 gives Uizm
                                        // = -1.5.
                                        if (oParam2 != null && tc2 == TypeCode.Byte)
                                        {
                                            b = (byte)oParam2;
                                        }

                                        byte newPredel = 1;

                                        // Automatic range handling: the current ADC2 range comes
                                        // from the driver parameters. It is skipped when there is
                                        // no driver or the range has no value.
                                        if (drv != null)
                                        {
                                            RetomHF64_Parameters rp = ((CDrvRetom)drv)._RetomHF64_Parameters_;

                                            if (rp != null && rp.ADC2.ParamADC.bPredel.HasValue)
                                            {
                                                newPredel = rp.ADC2.ParamADC.bPredel.Value;

                                                // CalcPredelAuto may change newPredel through ref.
                                                // When it returns true, the input is restarted with
                                                // that range and message 80/901 is sent, as onStart
                                                // does on a start.
                                                if (CorrectParam.CalcPredelAuto(80, dU1, ref newPredel, 0, drv))
                                                {
                                                    StartIn2(newPredel, 0, 1, 0, 3, true);
                                                    SendMsg(80, 901, null, null);
                                                }
                                            }
                                        }

                                        switch (b)
                                        {
                                            case 2:
                                                Uizm = -dU1;
                                                break;
                                            default:
                                                Uizm = dU1;
                                                break;
                                        }
                                    }));
                                }
                            }
                        }
                    }

                    break;

                // Message 190 with command 44 carries the input-channel state byte; other commands
                // are ignored.
                case 190:

                    // если получены данные из канала ввода-вывода
                    switch (command)
                    {
                        case 44:
                            if (oParam1 != null)
                            {
                                TypeCode tc = Type.GetTypeCode(oParam1.GetType());

                                // A payload that is not a byte leaves bbb at 0, which clears both
                                // D1 and D2.
                                byte bbb = 0;

                                if (tc == TypeCode.Byte)
                                {
                                    bbb = (byte)oParam1;
                                }

                                // Bits 1 and 2 of the state byte go to D1 and D2. D2 is stored but
                                // not shown in this window.
                                D1 = (byte)proc.GetBit(bbb, 1);
                                D2 = (byte)proc.GetBit(bbb, 2);

                                if (boStart_Stop)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Checked again on the UI thread because a stop can happen
                                        // while the call is queued. onStart clears inD1 on stop,
                                        // and this check keeps a late message from setting it
                                        // again.
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = D1 == 1 ? true : false;
                                        }
                                    }));
                                }
                            }
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Only raises the volatile boStopCheck flag and does not wait for anything to stop.
        /// onStart's stop path also calls this after setting the same flag.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
        }

        #region Propirties

        public string Замеч
        {
            get { return _Замеч; }
            set
            {
                // Writes through to Param3 so the remark is part of what GetParam returns, then
                // refreshes tbЗамеч.
                Param3 = _Замеч = value;
                proc.UpdateDataFrameworkElement(tbЗамеч as FrameworkElement);
            }
        }

        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                // Refreshes btnStartStop's bindings after storing the value; the constructor
                // taking a mediator clears it this way.
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop as FrameworkElement);
            }
        }

        public double Uizm
        {
            get { return _Uizm; }
            // Each measurement setter stores the value and refreshes its own text box. Callers on
            // other threads must go through the Dispatcher, as ReceiveMsg does.
            set { _Uizm = value; proc.UpdateDataFrameworkElement(tbUizm); }
        }

        public double Fizm
        {
            get { return _Fizm; }
            set { _Fizm = value; proc.UpdateDataFrameworkElement(tbFizm); }
        }

        public double Iizm
        {
            get { return _Iizm; }
            set { _Iizm = value; proc.UpdateDataFrameworkElement(tbIizm); }
        }

        /// <summary>
        /// напряжение выхода
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set { _Uout = value; proc.UpdateDataFrameworkElement(tbUout); }
        }

        public byte bStep 
        {
            get { return _bStep; }
            // Every assignment, including one that keeps the same value, runs rb_Set. That syncs
            // the radio buttons and then refreshes the buttons, so changing the stage is enough to
            // update the UI.
            set { _bStep = value; rb_Set(); }
        }
        /// <summary>
        /// CLR wrapper for bStepProperty; it is not linked to bStep.
        /// </summary>
        public byte bStep1
        {
            get { return (byte)GetValue(bStepProperty); }
            set { SetValue(bStepProperty, value); }
        }
        #endregion Propirties

        /// <summary>
        /// Umin is the output level assigned to Uout when a run starts.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1,
                       Umax = Constants.MAX_U_GEN_1,
                       Ustep = 0.02;

        /// <summary>
        /// Toggles the run. Both paths announce the new state with message 10004 (901 on start, 902
        /// on stop) and NumProverka, and lock the remark, Ok and Cancel controls while running.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            SendMsg(10004, boStart_Stop ? 901 : 902, NumProverka, null);

            tbЗамеч.IsEnabled = btnOk.IsEnabled = btnCancel.IsEnabled = !boStart_Stop;

            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;

            if (boStart_Stop)
            {
                // Start sequence, in order: reset the device settings, go to stage 0 and clear the
                // results, set the output level and start input 2, then move to stage 1.
                // ReceiveMsg drops readings while bStep is 0, so measurement begins only at the
                // last step.
                SetParamRetom(null);

                bStep = 0;

                boStopCheck = false;

                ClearLV();

                boStartCheck = false;

                // dFtek is converted from Param1 after ClearLV has run.
                dFtek = proc.FullConvertFrom(Param1);

                // установить напряжение
                Uout = Umin;

                // выдать
                StartIn2(2, 0, 1, 0, 3, true);
                // Message 80/901 follows StartIn2 here, just as it does after an automatic range
                // change in ReceiveMsg.
                SendMsg(80, 901, null, null);

                // измерять

                bStep = 1;

                SetEnableDisableButton();

                // boStartCheck is raised only after the stage and buttons are set for measurement,
                // and boStopCheck was cleared earlier so the run is not flagged as stopped.
                boStartCheck = true;
            }
            else
            {
                // Stop sequence: stage 0 disables Back/Next/Save and enables Ok/Cancel, the stop
                // flags are set, input 2 is stopped, and the indicator and readings are reset to
                // "no value".
                bStep = 0;

                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;

                RequestStopAllThread();

                StopIn2();

                inD1.IsChecked = false;

                Uout =
                    Uizm =
                    Fizm = double.MinValue;
            }
        }

        /// <summary>
        /// After the base loads the data, Param3 goes to Замеч and Param1/Param2 go into the Col_1
        /// cell of rows 1 and 2. Rows with any other bNum are left unchanged.
        /// </summary>
        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            Замеч = Param3;

            if (lstw != null)
            {
                // The list is reached through lstw's DataContext; a null list view or context
                // skips the row update.
                var lst = (PVZ_90_Param_check_04_2)lstw.DataContext;

                if (lst != null)
                {
                    foreach (ListParamProverka_check_04_2 pp in lst.Where(pp => pp != null))
                    {
                        switch (pp.bNum)
                        {
                            case 1:
                                pp.Col_1 = Param1;
                                break;
                            case 2:
                                pp.Col_1 = Param2;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same copy as SetParam, followed by a refresh of the second "tb" text box in each row.
        /// onSave calls it after storing a reading.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {
                var lst = (PVZ_90_Param_check_04_2)lstw.DataContext;

                if (lst != null)
                {
                    foreach (ListParamProverka_check_04_2 pp in lst.Where(pp => pp != null))
                    {
                        switch (pp.bNum)
                        {
                            case 1:
                                pp.Col_1 = Param1;
                                break;
                            case 2:
                                pp.Col_1 = Param2;
                                break;
                        }
                    }
                }

                UpdateListView();
            }
        }

        /// <summary>
        /// Marks every value column of every row, and Param1/Param2, as "не изм.". It does nothing
        /// when the list view or its data context is missing.
        /// </summary>
        public void ClearLV()
        {
            if (lstw == null)
            {
                return;
            }

            var lst = (PVZ_90_Param_check_04_2)lstw.DataContext;

            if (lst == null)
            {
                return;
            }

            Param1 = Param2 = "не изм.";

            foreach (ListParamProverka_check_04_2 pp in lst.Where(pp => pp != null))
            {
                pp.Col_BAT = pp.Col_1_1 =
                    pp.Col_0_8 = pp.Col_1 =  "не изм.";
            }

            UpdateListView();
        }

        /// <summary>
        /// The reverse of SetParam: Замеч goes to Param3, and the Col_1 cells of rows 1 and 2
        /// overwrite Param1 and Param2 before the base builds the result.
        /// </summary>
        public override PVZ_90_Param_and_Result GetParam()
        {
            Param3 = Замеч;

            if (lstw != null)
            {
                var lst = (PVZ_90_Param_check_04_2)lstw.DataContext;

                if (lst != null)
                {
                    foreach (ListParamProverka_check_04_2 pp in lst)
                    {
                        if (pp != null)
                        {
                            switch (pp.bNum)
                            {
                                case 1:
                                    Param1 = pp.Col_1;
                                    break;
                                case 2:
                                    Param2 = pp.Col_1;
                                    break;
                            }
                        }
                    }
                }
            }

            return base.GetParam();
        }

        /// <summary>
        /// Depth-first search with an explicit stack; children are pushed in order, so the last
        /// child is visited first. bSkip passes over that many matches and returns the next one.
        /// Example: bSkip = 1 returns the second element named name in this order. Skipped matches
        /// still have their children searched.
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
        /// Same traversal as FindByName without skipping; returns the first match in stack order,
        /// or null.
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
                    return (current);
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
        /// Uses the same traversal, but only for TextBox matches. The first _bStep matches get a
        /// transparent background, and each match after that turns light green. Example: with
        /// _bStep = 1 and matches A, B, C, A is cleared, B and C turn green, and C is returned.
        /// Null is returned if no match turns green.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep = 0)
        {
            FrameworkElement fe = null;

            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();

            tree.Push(root);
            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();

                if (current.Name == name)
                {
                    TextBox tb = current as TextBox;

                    if (tb != null)
                    {
                        if (_bStep == 0)
                        {
                            fe = current;

                            tb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = Brushes.Transparent;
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

            return fe;
        }

        /// <summary>
        /// Works only on rows whose containers are already generated, because ContainerFromIndex
        /// returns null otherwise. That is why both the window and lstw Loaded handlers call it.
        /// </summary>
        public void BindConv()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    var item1 = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                    if (item1 != null)
                    {
                        var pp = item1.Content as ListParamProverka_check_04_2;

                        if (pp != null)
                        {
                            // The converter parameter follows the row's bNum: "1" or "2", and "25"
                            // for any other row.
                            var convParam = "25";

                            switch (pp.bNum)
                            {
                                case 1:
                                    convParam = "1";
                                    break;
                                case 2:
                                    convParam = "2";
                                    break;
                                default:
                                    break;
                            }

                            // bSkip = 1 picks the second element named "tb" in the row's visual
                            // tree, in FindByName's stack order.
                            TextBox tb = FindByName("tb", item1, 1) as TextBox;

                            SetBindConvTB(tb, convParam);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the text box's Background binding with a copy carrying the new
        /// ConverterParameter. A WPF binding cannot be changed once it is in use, so a new one is
        /// built. Nothing happens without a text box or an existing binding.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null)
            {
                return;
            }

            var binding = BindingOperations.GetBinding(tb, BackgroundProperty);

            if (binding == null)
            {
                return;
            }

            var bindingN = new Binding()
            {
                Path = binding.Path,
                Converter = binding.Converter,
                ConverterParameter = convParam,
                ElementName = binding.ElementName,
                Mode = binding.Mode,
                UpdateSourceTrigger = binding.UpdateSourceTrigger,
                FallbackValue = binding.FallbackValue
            };

            BindingOperations.SetBinding(tb, BackgroundProperty, bindingN);
        }

        /// <summary>
        /// Refreshes the second "tb" text box of each generated row. pp is fetched but not used.
        /// </summary>
        private void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    var item1 = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                    if (item1 != null)
                    {
                        ListParamProverka_check_04_2 pp = item1.Content as ListParamProverka_check_04_2;

                        TextBox tb = FindByName("tb", item1, 1) as TextBox;

                        if (tb != null)
                        {
                            proc.UpdateDataFrameworkElement(tb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as UpdateListView, but refreshes each text box's background through
        /// proc.UpdateBGDataFrameworkElement.
        /// </summary>
        private void UpdateBGElementsListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    var item1 = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                    if (item1 != null)
                    {
                        ListParamProverka_check_04_2 pp = item1.Content as ListParamProverka_check_04_2;

                        TextBox tb = FindByName("tb", item1, 1) as TextBox;

                        if (tb != null)
                        {
                            proc.UpdateBGDataFrameworkElement(tb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Button rules by stage: 0 disables Back, Next and Save; 1 disables Back; 2 disables Next;
        /// 3 and higher disable all three. Ok and Cancel are disabled only on stages 1 and 2.
        /// </summary>
        private void SetEnableDisableButton()
        {
            UpdateBGElementsListView();

            bool boBack = true, boNext = true, boSave = true, boOk = true, boCancel = true;

            if (bStep == 0)
            {
                boBack = boNext = boSave = false;
            }
            else if (bStep == 1)
            {
                boBack = false;
            }
            else if (bStep == 2)
            {
                boNext = false;
            }
            else
            {
                boBack = boNext = boSave = false;
            }

            btnBack.IsEnabled = boBack;
            btnNext.IsEnabled = boNext;
            btnSave.IsEnabled = boSave;

            if (bStep >= 1 && bStep <= 2)
            {
                boOk = boCancel = false;
            }

            btnOk.IsEnabled = boOk;
            btnCancel.IsEnabled = boCancel;
        }

        /// <summary>
        /// кнопка Back
        /// выполняет:
        /// 
        /// bStep--, затем обновляет доступность кнопок
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Prevents the byte from wrapping below 0. The setter already refreshes the buttons,
            // so the explicit call matters when bStep is already 0 and nothing changes.
            if (bStep > 0)
            {
                bStep--;
            }

            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Next stops at 2 even though rb3 can set stage 3 by hand.
            if (bStep < 2)
            {
                bStep++;
            }

            SetEnableDisableButton();
        }

        /// <summary>
        /// With twoindex at its default of -1 the slot is index + 1; with any other twoindex, index
        /// is used as is. Example: onSave at stage 2 passes twoindex 0, so it calls SetParam(2,
        /// Uizm text).
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(1 + index), str);

                return;
            }

            SetParam((uint)index, str);
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            // Stores the current Uizm text in the slot equal to the stage; a reading still at
            // double.MinValue is saved as that number's text.
            SetStr(bStep, Uizm.ToString(), 0);

            UpdateLV();
        }

        /// <summary>
        /// Takes the stage from whichever of rb0 to rb3 is checked, checking them in that order. If
        /// none is checked, bStep keeps its value but the buttons are still refreshed.
        /// </summary>
        private void rb_Click(object sender, RoutedEventArgs e)
        {
            if (rb0.IsChecked.Value)
            {
                bStep = 0;
            }
            else if (rb1.IsChecked.Value)
            {
                bStep = 1;
            }
            else if (rb2.IsChecked.Value)
            {
                bStep = 2;
            }
            else if (rb3.IsChecked.Value)
            {
                bStep = 3;
            }

            SetEnableDisableButton();
        }

        /// <summary>
        /// Checks exactly one radio button for the current stage; any stage above 3 checks rb0. It
        /// ends with SetEnableDisableButton, so every bStep assignment also refreshes the buttons.
        /// </summary>
        private void rb_Set()
        {
            bool rb0_ = false,
                 rb1_ = false,
                 rb2_ = false,
                 rb3_ = false;

            switch (bStep)
            {
                case 0:
                    rb0_ = true;
                    break;
                case 1:
                    rb1_ = true;
                    break;
                case 2:
                    rb2_ = true;
                    break;
                case 3:
                    rb3_ = true;
                    break;
                default:
                    rb0_ = true;
                    break;
            }

            rb0.IsChecked = rb0_;
            rb1.IsChecked = rb1_;
            rb2.IsChecked = rb2_;
            rb3.IsChecked = rb3_;

            SetEnableDisableButton();
        }

        // win_check_04_2
        private void win_check_04_2_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Records a positive result in both the window's DialogResult and the inherited Result
            // before closing.
            this.DialogResult = Result = true;

            this.Close();
        }

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }
    }

    /// <summary>
    /// класс для создания списка
    /// </summary>
    public class PVZ_90_Param_check_04_2 : List<ListParamProverka_check_04_2>
    {
        /// <summary>
        /// Builds the two result rows with bNum 1 and 2; those numbers are the keys that map rows
        /// to Param1 and Param2 elsewhere.
        /// </summary>
        public PVZ_90_Param_check_04_2()
        {
            Add(new ListParamProverka_check_04_2(
                                                     1, 
                                                     "порог откл. при снижении напряжения Uоткл.",
                                                     "125...145 В",
                                                     " ",
                                                     " ",
                                                     " ",
                                                     " "));
            Add(new ListParamProverka_check_04_2(
                                                     2, 
                                                     "порог вкл. при повышении напряжения Uвкл.",
                                                     "135...155 В",
                                                     " ",
                                                     " ",
                                                     " ",
                                                     " "));
        }
    }

    /// <summary>
    /// класс параметра проверки
    /// </summary>
    public class ListParamProverka_check_04_2
    {

        #region Properties

        /// <summary>
        /// Row key matched by the code-behind switches; only 1 and 2 are handled.
        /// </summary>
        public byte bNum { get; set; }

        public string Col1 { get; set; }

        public string Col_0_8 { get; set; }
        
        /// <summary>
        /// The column that round-trips to Param1/Param2 and is saved by onSave through UpdateLV.
        /// </summary>
        public string Col_1 { get; set; }

        public string Col_BAT { get; set; }

        public string Col_1_1 { get; set; }

        public string Col_Норма { get; set; }

        public bool boReadOnly_0_8 { get; set; }

        public bool boReadOnly_1 { get; set; }

        public bool boReadOnly_BAT { get; set; }

        public bool boReadOnly_1_1 { get; set; }

        #endregion Properties

        /// <summary>
        /// Every value column defaults to a single space. The 0_8, 1 and 1_1 columns start
        /// read-only, while boReadOnly_BAT keeps its default of false.
        /// </summary>
        public ListParamProverka_check_04_2(byte _bNum, string _Col1, string _Col_Норма = " ", string _Col_0_8 = " ", string _Col_1 = " ", string _Col_BAT = " ", string _Col_1_1 = " ")
        {
            boReadOnly_1 = boReadOnly_1_1 = boReadOnly_0_8 = true;

            bNum = _bNum;
            Col1 = _Col1;
            Col_Норма = _Col_Норма;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_BAT = _Col_BAT;
            Col_1_1 = _Col_1_1;
        }
    }
}
