/*
 * A WPF dialog that runs one measuring check: a start/stop toggle starts input 2 of the device
 * driver and moves through numbered steps. ReceiveMsg takes mediator messages with a voltage
 * (180/35 and 121/35), a frequency (121/72) or discrete inputs (190/44) and shows them through the
 * Uizm, Fizm and inD1 controls. These readings are taken only while the check is running and the
 * step is above 0. The step is held in bStep; Back, Next, the radio buttons and the button-enable
 * logic all read or change it. Save stores the current voltage as a parameter string, and
 * SetParam, UpdateLV, GetParam and ClearLV copy Param1–Param16 to and from the four rows of the
 * list view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DrvRetHF64;
using common_sp;
using proc_func_const;

namespace R64_PVZU_E
{
    /// <summary>
    /// Interaction logic for check_04.xaml
    /// </summary>
    public partial class check_04 : CheckMain
    {
        private const byte iStepMax = 4;

        /// <summary>
        /// The setter stores the value and then refreshes the binding target of tbUizm, so the
        /// display follows every write; double.MinValue marks "no reading" and is written in the
        /// constructor and when the check stops. Fizm, Iizm and Uout below work the same way on
        /// their own text boxes.
        /// </summary>
        public double Uizm { 
            get { return _Uizm; } 
            set { _Uizm = value; proc_func_const.proc.UpdateDataFrameworkElement(tbUizm); }
        }
        public double Fizm
        {
            get { return _Fizm; }
            set { _Fizm = value; proc_func_const.proc.UpdateDataFrameworkElement(tbFizm); }
        }
        public double Iizm
        {
            get { return _Iizm; }
            set { _Iizm = value; proc_func_const.proc.UpdateDataFrameworkElement(tbIizm); }
        }
        public double Uout
        {
            get { return _Uout; }
            set { _Uout = value; proc_func_const.proc.UpdateDataFrameworkElement(tbUout); }
        }

        /// <summary>
        /// Set once per start from Param1, through proc.FullConvertFrom.
        /// </summary>
        double dFtek;
        double _Uizm = double.MinValue;
        double _Fizm = double.MinValue;
        double _Iizm = double.MinValue;
        double _Uout = double.MinValue;

        /// <summary>
        /// Written in ReceiveMsg for message 190 and read inside the dispatcher callback, hence
        /// volatile; each holds one bit (0 or 1) of the received input byte.
        /// </summary>
        volatile byte D1;
        volatile byte D2;

/// <summary>
/// Uout is reset to this lower voltage limit each time the check starts.
/// </summary>
private double Umin = proc_func_const.Constants.MIN_U_GEN_1;
private double Umax = proc_func_const.Constants.MAX_U_GEN_1;
private double Ustep = 0.02;

        /// <summary>
        /// The order matters: bindings resolve against this window, the XAML controls must exist
        /// before spButton is read and before bStep's setter touches the radio buttons and list
        /// view.
        /// </summary>
        public check_04()
        {
            DataContext = this;
            // Parameter storage with 300 slots, used by the base class's Param accessors and
            // SetParam(uint, string).
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Chained assignment runs each property setter, so all four text boxes are refreshed
            // to the MinValue marker.
            Iizm = Uout = Fizm = Uizm = double.MinValue;
            // Going through the property setter also calls rb_Set, which checks rb0 and sets the
            // button states for step 0.
            bStep = 0;
            SetEnableDisableButton();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the controls exist before the mediator
        /// is attached.
        /// </summary>
        public check_04(proc_func_const.GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);
            // Both flags start false, so incoming measurements are ignored until onStart runs.
            Start_Stop = boStart_Stop = false;
        }

        /// <summary>
        /// Sets DialogResult, which WPF only accepts for a window opened with ShowDialog, and also
        /// Result, then closes.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class sees every message, even while the window is hidden; only this
            // class's own handling below is skipped.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!this.IsVisible)
            {
                return;
            }
            // TypeCode.Empty stands for a null parameter, so the switch cases can test types
            // without a separate null check.
            var tcode_oParam1 = oParam1==null? TypeCode.Empty: Type.GetTypeCode(oParam1.GetType());
            var tcode_oParam2 = oParam2==null? TypeCode.Empty: Type.GetTypeCode(oParam2.GetType());


            switch (message)
            {
                // Voltage reading on channel 2: the message==121 test inside this case is always
                // false, so a raw UInt64 is scaled with DIV_RMS_ADC2.
                case 180:
                if (command == 35)
                {
                    // Readings are dropped unless the check is running and a step is selected,
                    // since onStart holds bStep at 0 during setup.
                    if (!this.IsVisible || !boStart_Stop || bStep==0)
                    {
                        break;
                    }
                    // If oParam1 is neither UInt64 nor Double, the value stays at double.MinValue
                    // and is shown as such.
                    double dU_cntr1 = double.MinValue;
                    if (oParam1 == null)
                    {
                        break;
                    }
                    if (tcode_oParam1 == TypeCode.UInt64)
                    {
                        var utemp = (UInt64)oParam1;
                        // RMS from a sum of squares: the square root of the raw value over the
                        // divisor, e.g. a raw 400 with a divisor of 4 gives 10.
                        dU_cntr1 = Math.Sqrt(utemp / ((message == 121) ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                    }
                    if (tcode_oParam1 == TypeCode.Double)
                    {
                        dU_cntr1 = (double)oParam1;
                    }

                    // Dispatcher.Invoke runs the block on the UI thread and waits for it, so the
                    // caller is held until the display and range update finish.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Polarity defaults to 1; only a byte value of 2 in oParam2 inverts the
                        // sign of the shown voltage.
                        byte polar = 1;
                        if (oParam2 != null && tcode_oParam2 == TypeCode.Byte)
                        {
                            polar = (byte)oParam2;
                        }

                        // Starts at 1 and is replaced by the driver's current ADC2 range when one
                        // is set; CalcPredelAuto may then change it through ref.
                        byte predel = 1;
                        if (drv != null)
                        {
                            var retParam = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                            if (retParam != null)
                            {
                                if (retParam.ADC2.ParamADC.bPredel != null)
                                {
                                    predel = (byte)retParam.ADC2.ParamADC.bPredel;
                                    // When CalcPredelAuto returns true, input 2 is restarted with
                                    // the range it left in predel, followed by the same 80/901
                                    // message that onStart sends after starting the input.
                                    if (CorrectParam.CalcPredelAuto(80, dU_cntr1, ref predel, 0, drv))
                                    {
                                        StartIn2(predel, 0, 1, 0, 3);
                                        SendMsg(80, 901, null, null, null, null, null, null);
                                    }
                                }
                            }
                        }

                        // Example: a reading of 5.0 with polar 2 is shown as -5.0.
                        Uizm = (polar == 2) ? -dU_cntr1 : dU_cntr1;
                    }));
                }
                    break;
                // Channel 1 messages: command 35 carries a voltage scaled with DIV_RMS_ADC1 (the
                // ternary is always true here), command 72 a frequency.
                case 121:
                    if (command == 35)
                    {
                        if (!this.IsVisible || !boStart_Stop || bStep == 0)
                        {
                            break;
                        }
                        double dU_cntr1 = double.MinValue;
                        if (oParam1 == null)
                        {
                            break;
                        }
                        if (tcode_oParam1 == TypeCode.UInt64)
                        {
                            var utemp = (UInt64)oParam1;
                            dU_cntr1 = Math.Sqrt(utemp / ((message == 121) ? proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                        }
                        if (tcode_oParam1 == TypeCode.Double)
                        {
                            dU_cntr1 = (double)oParam1;
                        }

                        // Unlike message 180, no polarity or range handling is applied; the value
                        // is shown directly.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            Uizm = dU_cntr1;
                        }));
                    }
                    else
                    if (command == 72
                    )
                    {
                        // Same gate as the voltage path, with the null test folded in.
                        if (!this.IsVisible || !boStart_Stop || bStep==0 || oParam1 == null)
                        {
                            break;
                        }
                        switch (tcode_oParam1)
                        {
                            case TypeCode.Double:
                                var dfmeas1 = (double)oParam1;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Fizm = dfmeas1;
                                }));
                                break;
                            // Any non-primitive parameter lands here and is treated as a byte
                            // buffer.
                            case TypeCode.Object:
                                var bBuff1 = (byte[])oParam1;
                                // More than 6 bytes are needed because index 6 is read; bytes 3–6
                                // form two 16-bit halves, then one 32-bit frequency, and bytes 0–2
                                // are not used.
                                if (bBuff1.Length > 6)
                                {
                                    var high16_2 = proc_func_const.proc.MakeUInt16(bBuff1[4], bBuff1[3]);
                                    var low16_2 = proc_func_const.proc.MakeUInt16(bBuff1[6], bBuff1[5]);
                                    var uintfreq2 = proc_func_const.proc.MakeUInt32(low16_2, high16_2);
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        Fizm = uintfreq2;
                                    }));
                                }
                                break;
                        }
                    }
                    break;

                // Discrete input state: only command 44 is handled, and a null parameter leaves D1
                // and D2 unchanged.
                case 190:
                    if (command != 44)
                    {
                        break;
                    }
                    if (oParam1 != null)
                    {
                        var inOut = System.Type.GetTypeCode(oParam1.GetType());
                        // A non-byte parameter leaves this at 0, so both bits read as 0.
                        byte bD1 = 0;

                        if (inOut == TypeCode.Byte)
                        {
                            bD1 = (byte)oParam1;
                        }
                        // Bits 1 and 2 of the received byte go to D1 and D2; only D1 is shown, on
                        // the inD1 check box.
                        D1 = (byte)proc_func_const.proc.GetBit(bD1, 1);
                        D2 = (byte)proc_func_const.proc.GetBit(bD1, 2);
                        // Checked again inside the callback because the check may be stopped
                        // before the UI thread runs the block, and onStop clears inD1.
                        if (boStart_Stop)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                if (boStart_Stop)
                                {
                                    inD1.IsChecked = D1 == 1 ? true : false;
                                }
                            }));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only raises the stop flag; nothing here waits for anything to end.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
        }

        /// <summary>
        /// Bound state of the start/stop button; the setter refreshes btnStartStop's binding.
        /// </summary>
        bool _Start_Stop;
        public bool Start_Stop
        {
            get
            {
                return _Start_Stop;
            }
            set
            {
                _Start_Stop = value;
                proc_func_const.proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        /// <summary>
        /// Run flag read by ReceiveMsg on each message, hence volatile; onStart toggles it.
        /// </summary>
        volatile bool boStart_Stop;
        volatile bool boStopCheck;
        volatile bool boStartCheck;
        /// <summary>
        /// One handler for both directions: each click flips boStart_Stop, then either sets the
        /// check up or stops it.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // These states are recomputed right after by SetEnableDisableButton from bStep, which
            // sets Ok and Cancel for the current step.
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            // The backing field is written directly, so the Start_Stop binding is not refreshed;
            // the button's IsChecked is set by hand instead.
            _Start_Stop = boStart_Stop;

            btnStartStop.IsChecked = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom();

                // Holding bStep at 0 keeps ReceiveMsg ignoring readings until input 2 has been
                // restarted below.
                bStep = 0;

                boStopCheck = false;

                // Resets all parameters and table cells to the placeholder text before new values
                // are taken.
                ClearLV();

                boStartCheck = false;
                dFtek = proc_func_const.proc.FullConvertFrom(this.Param1);

                Uout = Umin;

                // Starts input 2 with range 2 and notifies with 80/901, then moves to step 1,
                // which opens the measurement gate in ReceiveMsg.
                StartIn2(2, 0, 1, 0, 3);
                SendMsg(80, 901);
                bStep = 1;

                SetEnableDisableButton();

                boStartCheck = true;
            }
            else
            {
                // Stop path: step 0 closes the gate, input 2 is stopped and the readouts go back
                // to the MinValue marker.
                bStep = 0;
                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();

                StopIn2();
                inD1.IsChecked = false;
                Uout = Uizm = Fizm = double.MinValue;
            }
        }

        /// <summary>
        /// Loads parameters through the base class, then pushes them into the list rows; returns
        /// quietly if the list or its data is missing.
        /// </summary>
        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (this.lstw == null)
            {
                return;
            }
            var LV_Lst = (PVZU_E_Param_Check_04)this.lstw.DataContext;
            if (LV_Lst == null)
            {
                return;
            }
            // Row n gets Param(4n−3) to Param(4n) in the columns Col_0_8, Col_1, Col_BAT, Col_1_1;
            // e.g. row 3 gets Param9–Param12. Rows with other numbers are left as they are.
            foreach (var lpp in LV_Lst.Where(pp => { return pp != null; }))
            {
                switch (lpp.bNum)
                {
                    case 1:
                        lpp.Col_0_8 = Param1;
                        lpp.Col_1 = Param2;
                        lpp.Col_BAT = Param3;
                        lpp.Col_1_1 = Param4;
                        break;

                    case 2:
                        lpp.Col_0_8 = Param5;
                        lpp.Col_1 = Param6;
                        lpp.Col_BAT = Param7;
                        lpp.Col_1_1 = Param8;
                        break;

                    case 3:
                        lpp.Col_0_8 = Param9;
                        lpp.Col_1 = Param10;
                        lpp.Col_BAT = Param11;
                        lpp.Col_1_1 = Param12;
                        break;

                    case 4:
                        lpp.Col_0_8 = Param13;
                        lpp.Col_1 = Param14;
                        lpp.Col_BAT = Param15;
                        lpp.Col_1_1 = Param16;
                        break;
                }
            }
        }

        /// <summary>
        /// Same row mapping as SetParam, followed by a refresh of the row text boxes, so the
        /// display shows new values after a save.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {
                var LV_Lst = (PVZU_E_Param_Check_04)this.lstw.DataContext;
                if (LV_Lst != null)
                {
                    foreach (var lpp in LV_Lst.Where(pp => { return pp != null; }))
                    {
                        switch (lpp.bNum)
                        {
                            case 1:
                                lpp.Col_0_8 = Param1;
                                lpp.Col_1 = Param2;
                                lpp.Col_BAT = Param3;
                                lpp.Col_1_1 = Param4;
                                break;

                            case 2:
                                lpp.Col_0_8 = Param5;
                                lpp.Col_1 = Param6;
                                lpp.Col_BAT = Param7;
                                lpp.Col_1_1 = Param8;
                                break;

                            case 3:
                                lpp.Col_0_8 = Param9;
                                lpp.Col_1 = Param10;
                                lpp.Col_BAT = Param11;
                                lpp.Col_1_1 = Param12;
                                break;

                            case 4:
                                lpp.Col_0_8 = Param13;
                                lpp.Col_1 = Param14;
                                lpp.Col_BAT = Param15;
                                lpp.Col_1_1 = Param16;
                                break;
                        }
                    }
                }

                this.UpdateListView();
            }
        }

        /// <summary>
        /// Returns without touching any parameter when the list or its data is missing; otherwise
        /// sets Param1–Param20 and every cell of every row to the same placeholder text.
        /// </summary>
        public void ClearLV()
        {
            if (this.lstw == null)
            {
                return;
            }
            var LV_Lst = (PVZU_E_Param_Check_04)this.lstw.DataContext;
            if (LV_Lst == null)
            {
                return;
            }
            Param17 = Param18 = Param19 = Param20 = Param1 = Param2 = Param3 = Param4 = Param5 = Param6 = Param7 = Param8
                = Param9 = Param10 = Param11 = Param12 = Param13 = Param14 = Param15 = Param16 = "не изм.";
            foreach (var lpp in LV_Lst.Where(pp => { return pp != null; }))
            {
                lpp.Col_0_8 = lpp.Col_1 = lpp.Col_BAT = lpp.Col_1_1 = "не изм.";
            }

            this.UpdateListView();
        }
        /// <summary>
        /// Reverse of SetParam: copies the four cells of rows 1–4 back into Param1–Param16 before
        /// the base class builds the result.
        /// </summary>
        public override PVZU_E_Param_and_Result GetParam()
        {
            if (this.lstw != null)
            {
                var LV_Lst = (PVZU_E_Param_Check_04)this.lstw.DataContext;
                if (LV_Lst != null)
                {
                    foreach (var lpp in LV_Lst)
                    {
                        if (lpp != null)
                        {
                            switch (lpp.bNum)
                            {
                                case 1:
                                    Param1 = lpp.Col_0_8;
                                    Param2 = lpp.Col_1;
                                    Param3 = lpp.Col_BAT;
                                    Param4 = lpp.Col_1_1;
                                    break;

                                case 2:
                                    Param5 = lpp.Col_0_8;
                                    Param6 = lpp.Col_1;
                                    Param7 = lpp.Col_BAT;
                                    Param8 = lpp.Col_1_1;
                                    break;

                                case 3:
                                    Param9 = lpp.Col_0_8;
                                    Param10 = lpp.Col_1;
                                    Param11 = lpp.Col_BAT;
                                    Param12 = lpp.Col_1_1;
                                    break;

                                case 4:
                                    Param13 = lpp.Col_0_8;
                                    Param14 = lpp.Col_1;
                                    Param15 = lpp.Col_BAT;
                                    Param16 = lpp.Col_1_1;
                                    break;
                            }
                        }
                    }
                }
            }
            return base.GetParam();
        }

        /// <summary>
        /// Depth-first search using a stack: children are pushed in index order, so they are popped
        /// and matched from the last one back. bSkip counts matches to pass over; e.g. with five
        /// sibling "tb" boxes, bSkip 0 returns the last and 4 the first. A skipped match is still
        /// searched into.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    if (bSkip==0)
                    {
                        return current;
                    }
                    bSkip--;
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as FindByName without skipping: returns the first match in pop order, or
        /// null.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                    return current;

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the whole tree without stopping: the first _bStep TextBox matches found get a
        /// transparent background, and each later match gets light green and becomes the return
        /// value. E.g. with four matches and _bStep 2, the first two found are cleared, the last
        /// two are green, and the fourth found is returned.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep = 0)
        {
            FrameworkElement ret = null;
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    // Elements that match the name but are not TextBoxes are neither counted nor
                    // changed.
                    var cur_ = current as TextBox;
                    if (cur_ != null)
                    {
                        if (_bStep == 0)
                        {
                            ret = current;
                            cur_.Background = System.Windows.Media.Brushes.LightGreen;
                        }
                        else
                        {
                            cur_.Background = System.Windows.Media.Brushes.Transparent;
                            _bStep--;
                        }
                    }
                }
                {
                    // Children are pushed whether or not the element matched, so nested matches
                    // are reached as well.
                    int count = VisualTreeHelper.GetChildrenCount(current);
                    for (int i = 0; i < count; ++i)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(current, i);
                        if (child is FrameworkElement)
                            stack.Push((FrameworkElement)child);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Gives each row's four text boxes their own converter parameter, "1" to "16" by row
        /// number, so each background binding knows which parameter slot it stands for.
        /// </summary>
        private void BindConv()
        {
            if (this.lstw == null)
            {
                return;
            }
            for (var i = 0; i < lstw.Items.Count; i++)
            {
                // ContainerFromIndex returns null for rows that have no generated container yet;
                // those rows are skipped and keep their XAML bindings.
                var item = this.lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (item != null)
                {
                    var lpp = item.Content as ListParamProverka_Check_04;
                    if (lpp != null)
                    {
                        // "25" is kept for rows whose number is outside 1–4.
                        string convParam1 = "25", convParam2 = "25", convParam3 = "25", convParam4 = "25";

                        switch (lpp.bNum)
                        {
                            case 1:
                                convParam1 = "1";
                                convParam2 = "2";
                                convParam3 = "3";
                                convParam4 = "4";
                                break;

                            case 2:
                                convParam1 = "5";
                                convParam2 = "6";
                                convParam3 = "7";
                                convParam4 = "8";
                                break;

                            case 3:
                                convParam1 = "9";
                                convParam2 = "10";
                                convParam3 = "11";
                                convParam4 = "12";
                                break;

                            case 4:
                                convParam1 = "13";
                                convParam2 = "14";
                                convParam3 = "15";
                                convParam4 = "16";
                                break;
                        }

                        // Skips 4 down to 1 pick the boxes in the order FindByName meets them
                        // (last child first), matching them to the four columns' parameter
                        // numbers.
                        var tb1 = this.FindByName("tb", item, 4) as TextBox;
                        SetBindConvTB(tb1, convParam1);
                        var tb2 = this.FindByName("tb", item, 3) as TextBox;
                        SetBindConvTB(tb2, convParam2);
                        var tb3 = this.FindByName("tb", item, 2) as TextBox;
                        SetBindConvTB(tb3, convParam3);
                        var tb4 = this.FindByName("tb", item, 1) as TextBox;
                        SetBindConvTB(tb4, convParam4);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the Background binding of one text box with a new ConverterParameter; boxes
        /// with no Binding on Background are left alone.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null)
            {
                return;
            }
            var binding_ = System.Windows.Data.BindingOperations.GetBinding(tb, Control.BackgroundProperty);
            if (binding_ == null)
            {
                return;
            }
            // A Binding that is in use cannot be changed, so a new one is built. Only the
            // properties listed are copied; any other settings of the old binding take their
            // defaults.
            var bind1 = new System.Windows.Data.Binding()
            {
                Path = binding_.Path,
                Converter = binding_.Converter,
                ConverterParameter = convParam,
                ElementName = binding_.ElementName,
                Mode = binding_.Mode,
                UpdateSourceTrigger = binding_.UpdateSourceTrigger,
                FallbackValue = binding_.FallbackValue
            };
            System.Windows.Data.BindingOperations.SetBinding(tb,
                                                            Control.BackgroundProperty,
                                                            bind1);
        }

        /// <summary>
        /// Refreshes the binding targets of the four "tb" boxes in each generated row, using the
        /// same skip order as BindConv.
        /// </summary>
        private void UpdateListView()
        {
            if (this.lstw != null)
            {
                for (int i = 0; i < this.lstw.Items.Count; i++)
                {
                    var item = this.lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                    if (item != null)
                    {
                        {
                            var tb1 = this.FindByName("tb", item, 4) as TextBox;
                            if (tb1 != null)
                            {
                                proc_func_const.proc.UpdateDataFrameworkElement(tb1);
                            }
                        }

                        {
                            var tb2 = this.FindByName("tb", item, 3) as TextBox;
                            if (tb2 != null)
                            {
                                proc_func_const.proc.UpdateDataFrameworkElement(tb2);
                            }
                        }

                        {
                            var tb3 = this.FindByName("tb", item, 2) as TextBox;
                            if (tb3 != null)
                            {
                                proc_func_const.proc.UpdateDataFrameworkElement(tb3);
                            }
                        }

                        {
                            var tb4 = this.FindByName("tb", item, 1) as TextBox;
                            if (tb4 != null)
                            {
                                proc_func_const.proc.UpdateDataFrameworkElement(tb4);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as UpdateListView, but it refreshes the background bindings so the step
        /// colours follow bStep.
        /// </summary>
        private void UpdateBGElementsListView()
        {
            if (this.lstw != null)
            {
                for (int i = 0; i < this.lstw.Items.Count; i++)
                {
                    var item = this.lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                    if (item != null)
                    {
                        {
                            var tb1 = this.FindByName("tb", item, 4) as TextBox;
                            if (tb1 != null)
                            {
                                proc_func_const.proc.UpdateBGDataFrameworkElement(tb1);
                            }
                        }

                        {
                            var tb2 = this.FindByName("tb", item, 3) as TextBox;
                            if (tb2 != null)
                            {
                                proc_func_const.proc.UpdateBGDataFrameworkElement(tb2);
                            }
                        }

                        {
                            var tb3 = this.FindByName("tb", item, 2) as TextBox;
                            if (tb3 != null)
                            {
                                proc_func_const.proc.UpdateBGDataFrameworkElement(tb3);
                            }
                        }

                        {
                            var tb4 = this.FindByName("tb", item, 1) as TextBox;
                            if (tb4 != null)
                            {
                                proc_func_const.proc.UpdateBGDataFrameworkElement(tb4);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Button rules by step: at 0, Back, Next and Save are off; at 1 Back is off; at 16 Next is
        /// off; 2–15 allow all three; above 16 all three are off. Ok and Cancel are off for steps
        /// 1–16.
        /// </summary>
        private void SetEnableDisableButton()
        {
            UpdateBGElementsListView();
            bool btnBackIsEnable = true, btnNextIsEnable = true, btnSaveIsEnable = true, btnOkEnable = true, btnCancelEnable = true;
            switch (bStep)
            {
                case 0:
                    btnBackIsEnable = false;
                    btnNextIsEnable = false;
                    btnSaveIsEnable = false;
                    break;
                case 1:
                    btnBackIsEnable = false;
                    break;
                case 16:
                    btnNextIsEnable = false;
                    break;
                default:
                    if (bStep > 16)
                    {
                        btnBackIsEnable = false;
                        btnNextIsEnable = false;
                        btnSaveIsEnable = false;
                    }
                    break;
            }

            btnBack.IsEnabled = btnBackIsEnable;
            btnNext.IsEnabled = btnNextIsEnable;
            btnSave.IsEnabled = btnSaveIsEnable;

            if (bStep >= 1 && bStep <= 16)
            {
                btnOkEnable = false;
                btnCancelEnable = false;
            }
            btnOk.IsEnabled = btnOkEnable;
            btnCancel.IsEnabled = btnCancelEnable;
        }

        /// <summary>
        /// Lowers the step by one, stopping at 0; the bStep setter already runs rb_Set and the
        /// button update, and the call below repeats it.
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
        /// Raises the step by one, up to 16.
        /// </summary>
        public override void onNext(object sender, RoutedEventArgs e)
        {
            if (bStep < 16)
            {
                bStep++;
            }
            SetEnableDisableButton();
        }

        /// <summary>
        /// Registered under the name "bStep1" and used only by the bStep1 property; it is not kept
        /// in step with bStep.
        /// </summary>
        public static readonly DependencyProperty bStepProperty =
            DependencyProperty.Register("bStep1",
            typeof(byte), typeof(check_04), new PropertyMetadata((byte)0)
            );

        /// <summary>
        /// With twoindex at -1, writes the same text into four slots 1+4·index to 4+4·index, e.g.
        /// index 1 fills slots 5–8; any other twoindex writes only the single slot index.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                base.SetParam((uint)(1 + index * 4), str);
                base.SetParam((uint)(2 + index * 4), str);
                base.SetParam((uint)(3 + index * 4),
                str);
                base.SetParam((uint)(4 + index * 4)
                , str);
            }
            else
            {
                base.SetParam((uint)(index), str);
            }
        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            // Passing 0 as twoindex selects the single-slot path, so the voltage text goes into
            // the parameter numbered by the current step, e.g. step 2 writes Param2. ToString
            // follows the current culture.
            SetStr(bStep, Uizm.ToString(), 0);
            // Copies the new parameter into the list rows and refreshes their text boxes.
            UpdateLV();
        }

        /// <summary>
        /// Current step: 0 means idle, and ReceiveMsg ignores readings in that state.
        /// </summary>
        private byte _bStep;
        public byte bStep
        {
            get
            {
                return _bStep;
            }
            set
            {
                // Every write, including onStart's, also runs rb_Set, which updates the radio
                // buttons and the button states.
                _bStep = value;
                rb_Set();
            }
        }
        public byte bStep1
        {
            get { return (byte)GetValue(bStepProperty); }
            set { SetValue(bStepProperty, value); }
        }

        /// <summary>
        /// Takes the step from the first checked radio button, from rb0 to rb3; if none is checked,
        /// bStep keeps its value and only the buttons are updated.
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
        /// Mirrors bStep on the four radio buttons so that exactly one is checked.
        /// </summary>
        private void rb_Set()
        {
            bool rb0IsChecked = false, rb1IsChecked = false, rb2IsChecked = false, rb3IsChecked = false;

            switch (bStep)
            {
                case 0:
                    rb0IsChecked = true;
                    break;
                case 1:
                    rb1IsChecked = true;
                    break;
                case 2:
                    rb2IsChecked = true;
                    break;
                case 3:
                    rb3IsChecked = true;
                    break;
                // Steps above 3, which Next can reach up to 16, show as rb0.
                default:
                    rb0IsChecked = true;
                    break;
            }

            rb0.IsChecked = rb0IsChecked;
            rb1.IsChecked = rb1IsChecked;
            rb2.IsChecked = rb2IsChecked;
            rb3.IsChecked = rb3IsChecked;

            SetEnableDisableButton();
        }

        /// <summary>
        /// Item containers exist only after the window is loaded, so the per-row bindings are
        /// rewritten here and not in the constructor.
        /// </summary>
        private void win_Check_04_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }
    }
}
