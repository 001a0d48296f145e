/*
 * Runs one step-by-step check window: it starts and stops a measurement run, shows incoming
 * readings, and lets the user move through steps and store the measured voltage into numbered
 * parameter strings that are mirrored into five list-view rows. onStart flips the run flags, sends
 * START or STOP through the mediator and starts input 2. ReceiveMsg then turns ADC and input-state
 * messages into values and hands them to the UI thread with Dispatcher.Invoke. bStep is the shared
 * step counter: it drives the radio buttons, which buttons are enabled, and where onSave writes.
 * The visual-tree helpers find the "tb" text boxes inside each row so their background bindings
 * can be given per-cell converter parameters and refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using proc_func_const;
using System.Windows.Threading;
using System.Collections;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using DrvRetHF64;
using TextBox = System.Windows.Controls.TextBox;

namespace R64_PVZ_90
{
    public partial class check_04_1 : CheckMain
    {
        #region ВЫДАЕМ

        private const byte iStepMax = 4;
        public check_04_1()
        {
            // XAML bindings resolve against this window, so properties such as Uizm and Start_Stop
            // are bound directly.
            DataContext = this;

            _Param = new string[300];

            InitializeComponent();

            sbRetomHFConnect = spButton;

            // double.MinValue marks "no reading yet"; stopping a run puts the same marker back.
            Uizm = Fizm = Iizm = Uout = double.MinValue;

            // The bStep setter calls rb_Set, which writes rb0–rb3 and touches the list view, so it
            // can only run after InitializeComponent has created those controls.
            bStep = 0;
            // The setter has already reached SetEnableDisableButton through rb_Set; this call
            // repeats it.
            SetEnableDisableButton();
        }


        private double _Uizm;
        /// <summary>
        /// Measured voltage shown in tbUizm. Each set hands tbUizm to
        /// proc.UpdateDataFrameworkElement so the box follows the value. ReceiveMsg only assigns it
        /// inside Dispatcher.Invoke, on the UI thread.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        private double _Fizm;
        /// <summary>
        /// Filled by the RECEIVE_DATA_ADC2_IIR__ command, either from a raw byte frame or from a
        /// double payload.
        /// </summary>
        public double Fizm
        {
            get { return _Fizm; }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFizm);
            }
        }
        private double _Iizm;
        /// <summary>
        /// In this class Iizm is only ever reset to double.MinValue.
        /// </summary>
        public double Iizm
        {
            get { return _Iizm; }
            set
            {
                _Iizm = value;
                proc.UpdateDataFrameworkElement(tbIizm);
            }
        }
        /// <summary>
        /// Set at the start of a run from Param1 through proc.FullConvertFrom.
        /// </summary>
        private double dFtek;
        private double _Uout;
        /// <summary>
        /// Output value shown in tbUout: set to Umin when a run starts, and back to double.MinValue
        /// when it stops.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }

        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        double Ustep = 0.02;

        /// <summary>
        /// D1 and D2 are written by ReceiveMsg and read inside lambdas that run on the UI thread,
        /// hence volatile.
        /// </summary>
        volatile byte D1 = 0;
        volatile byte D2 = 0;


        /// <summary>
        /// Chains to the default constructor so all controls exist before the mediator is attached,
        /// then clears both run flags.
        /// </summary>
        public check_04_1(GroupMediator Mediator) : this()
        {
            SetMediator(Mediator);

            // Going through the Start_Stop setter also refreshes btnStartStop.
            Start_Stop = boStart_Stop = false;
        }


        /// <summary>
        /// The base class handles the message first. While boE is false nothing below runs.
        /// </summary>
        override public void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!boE) return;

            // TypeCode.Empty stands for a null payload. A byte[] payload yields TypeCode.Object,
            // which is how the raw frame case further down recognises it.
            TypeCode p1TypeCode = (oParam1 != null) ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;
            TypeCode p2TypeCode = (oParam2 != null) ? Type.GetTypeCode(oParam2.GetType()) : TypeCode.Empty;

            switch (message)
            {
                case (uint)Message.REQUEST_ADC1_RMS:
                    switch (command)
                    {
                        case (uint)DrvRetHF64.CorrectParam.Commands.RECEIVE_DATA:

                            // Readings are dropped unless the window is visible, a run is active
                            // and bStep is past 0. onStart keeps bStep at 0 until input 2 has been
                            // started, so readings that arrive during setup are ignored.
                            if (IsVisible && boStart_Stop && bStep != 0)
                            {

                                double dU__ = double.MinValue;

                                if (oParam1 != null)
                                {
                                    if (p1TypeCode == System.TypeCode.UInt64)
                                    {
                                        var h = (UInt64)oParam1;
                                        // In this branch message is always REQUEST_ADC1_RMS, so
                                        // the divisor is DIV_RMS_ADC1. The value is the square
                                        // root of payload divided by that constant; any payload
                                        // that is neither UInt64 nor double leaves the marker
                                        // double.MinValue.
                                        dU__ = Math.Sqrt(h / ((message == (uint)Message.REQUEST_ADC1_RMS) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                    }
                                    if (p1TypeCode == System.TypeCode.Double)
                                    {
                                        dU__ = (double)oParam1;
                                    }

                                    // Invoke waits until the UI thread has run the assignment; the
                                    // setter touches tbUizm, which belongs to that thread.
                                    Dispatcher.Invoke(() =>
                                    {

                                        Uizm = dU__;
                                    });
                                }
                            }

                            break;

                        case (uint)DrvRetHF64.CorrectParam.Commands.RECEIVE_DATA_ADC2_IIR__:

                            if (IsVisible && boStart_Stop && bStep != 0 && oParam1 != null)
                            {
                                if (p1TypeCode == System.TypeCode.Object)
                                {
                                    byte[] buf = (byte[])oParam1;
                                    // Length above 6 guarantees indexes 3 to 6 exist; shorter
                                    // frames are ignored.
                                    if (buf.Length > 6)
                                    {
                                        // lo is built from bytes 4 and 3, hi from bytes 6 and 5,
                                        // and proc.MakeUInt32(hi, lo) joins them into one 32-bit
                                        // value. Bytes 0 to 2 are not read.
                                        UInt16 lo = proc.MakeUInt16(buf[4], buf[3]);
                                        UInt16 hi = proc.MakeUInt16(buf[6], buf[5]);
                                        UInt32 dw = proc.MakeUInt32(hi, lo);

                                        Dispatcher.Invoke(() =>
                                        {
                                            Fizm = dw;
                                        });
                                    }
                                }
                                if (p1TypeCode == System.TypeCode.Double)
                                {
                                    var data = (double)oParam1;

                                    Dispatcher.Invoke(() =>
                                    {
                                        Fizm = data;
                                    });
                                }

                            }

                            break;
                    }
                    break;

                case (uint)Message.REQUEST_ADC2_RMS:
                    switch (command)
                    {
                        case (uint)DrvRetHF64.CorrectParam.Commands.RECEIVE_DATA:

                            // Unlike the ADC1 branch, this one does not check IsVisible.
                            if (boStart_Stop && bStep != 0)
                            {

                                double dU__ = double.MinValue;

                                if (oParam1 != null)
                                {
                                    if (p1TypeCode == System.TypeCode.UInt64)
                                    {
                                        var o = (UInt64)oParam1;
                                        // Here message is always REQUEST_ADC2_RMS, so the ternary
                                        // picks DIV_RMS_ADC2.
                                        dU__ = Math.Sqrt(o / ((message == (uint)Message.REQUEST_ADC1_RMS) ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                    }
                                    if (p1TypeCode == System.TypeCode.Double)
                                    {
                                        dU__ = (double)oParam1;
                                    }

                                    Dispatcher.Invoke(() => {

                                        // The run can be stopped on the UI thread before this
                                        // lambda gets its turn, so the state is checked again
                                        // here.
                                        if (!boStart_Stop || bStep == 0) return;

                                        byte bFazaE = 1;
                                        // bFazaE defaults to 1; only a byte payload of 2 in
                                        // oParam2 flips the sign of the displayed voltage.
                                        if ((oParam2 != null) && (p2TypeCode == System.TypeCode.Byte)) bFazaE = (byte)oParam2;

                                        byte bADC_FIFO_Period = 1;
                                        if (drv != null)
                                        {
                                            var t = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                            // Auto ranging starts from the driver's current ADC2
                                            // bPredel. CalcPredelAuto may rewrite it through ref,
                                            // and when it returns true input 2 is restarted with
                                            // the new value and the FIFO start is sent again.
                                            // Without a bPredel value nothing is changed.
                                            if ((t != null) && (t.ADC2.ParamADC.bPredel.HasValue))
                                            {
                                                bADC_FIFO_Period = t.ADC2.ParamADC.bPredel.Value;

                                                if (CorrectParam.CalcPredelAuto((byte)Message.ADC2_FIFO, dU__, ref bADC_FIFO_Period, 0, drv))
                                                {
                                                    StartIn2(bADC_FIFO_Period);

                                                    SendMsg((uint)Message.ADC2_FIFO, (uint)ExecCmd.START, null);
                                                }
                                            }
                                        }

                                        // The sign is applied only to the display; the range check
                                        // above always sees the unsigned dU__.
                                        if (bFazaE == 2) Uizm = -dU__;
                                        else Uizm = dU__;
                                    });
                                }
                            }

                            break;
                    }
                    break;

                case (uint)Message.ReceiveDIB:
                    switch (command)
                    {
                        case (uint)DrvRetHF64.CorrectParam.Commands.RECEIVE_STATE_OUTER_INTR:
                            if (oParam1 != null)
                            {
                                // A payload that is not a byte leaves b at 0, which clears both D1
                                // and D2.
                                TypeCode oTypeCode = System.Type.GetTypeCode(oParam1.GetType());

                                byte b = 0;

                                if (oTypeCode == System.TypeCode.Byte) b = (byte)oParam1;

                                // D1 takes bit 1 and D2 bit 2 of the state byte, as proc.GetBit
                                // reports them.
                                D1 = (byte)proc.GetBit((UInt32)b, 1);
                                D2 = (byte)proc.GetBit((UInt32)b, 2);

                                if (boStart_Stop)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        // Checked again so that a stop performed while this lambda
                                        // waited keeps inD1 unchecked, as onStart sets it.
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = D1 == 1;
                                        }
                                    });
                                }

                            }

                            break;
                    }
                    break;
            }
        }


        /// <summary>
        /// Only raises boStopCheck; it does not stop anything itself.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
        }


        private bool _Start_Stop;
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }
        /// <summary>
        /// Volatile because ReceiveMsg reads it from its own calling thread while onStart writes it
        /// on the UI thread.
        /// </summary>
        volatile bool boStart_Stop = false;
        volatile bool boStopCheck = false;
        volatile bool boStartCheck = false;

        /// <summary>
        /// Each click toggles between starting and stopping a run, so the same button serves both.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            // NumProverka identifies this check in the start or stop command sent through the
            // mediator.
            SendMsg((uint)Message.SendCommand, boStart_Stop ? (uint)ExecCmd.START : (uint)ExecCmd.STOP, NumProverka);

            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;

            // Writes the backing field directly, skipping the setter's refresh; the button state
            // is set explicitly on the next line instead.
            _Start_Stop = boStart_Stop;

            btnStartStop.IsChecked = boStart_Stop;

            if (boStart_Stop)
            {
                SetParamRetom();

                // bStep stays 0 during setup so ReceiveMsg discards readings until everything is
                // started.
                bStep = 0;

                boStopCheck = false;

                ClearLV();

                boStartCheck = false;

                dFtek = proc.FullConvertFrom(Param1);

                Uout = Umin;

                // Input 2 starts with 2; the auto-ranging in ReceiveMsg may later restart it with
                // another value.
                StartIn2(2);

                SendMsg((uint)Message.ADC2_FIFO, (uint)ExecCmd.START, null);

                // From this point readings are accepted, and step 1 disables Back, Ok and Cancel.
                bStep = 1;

                SetEnableDisableButton();

                boStartCheck = true;
            }
            else
            {
                // отмена измерений

                bStep = 0;
                // Step 0 disables Save, Next and Back and re-enables Ok and Cancel.
                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;

                RequestStopAllThread();

                StopIn2();

                inD1.IsChecked = false;

                // Puts the "no reading" marker back into all three displays.
                Uout = Uizm = Fizm = double.MinValue;
            }
        }


        /// <summary>
        /// After the base class stores the data, Param1–Param15 are copied into the rows: row n
        /// takes Param(3n-2), Param(3n-1) and Param(3n) as Col_0_8, Col_1 and Col_1_1. For example
        /// row 2 gets Param4, Param5 and Param6. Rows whose bNum is outside 1–5 are left untouched.
        /// </summary>
        override public void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            // Before the list view exists the values stay only in the base class.
            if (lstw == null) return;
            var j = (PVZ_90_Param_check_04_1)lstw.DataContext;

            if (j == null) return;
            foreach (var l in j.Where(pp => pp != null))
            {
                switch (l.bNum)
                {
                    case 1: l.Col_0_8 = Param1; l.Col_1 = Param2; l.Col_1_1 = Param3; break;
                    case 2: l.Col_0_8 = Param4; l.Col_1 = Param5; l.Col_1_1 = Param6; break;
                    case 3: l.Col_0_8 = Param7; l.Col_1 = Param8; l.Col_1_1 = Param9; break;
                    case 4: l.Col_0_8 = Param10; l.Col_1 = Param11; l.Col_1_1 = Param12; break;
                    case 5: l.Col_0_8 = Param13; l.Col_1 = Param14; l.Col_1_1 = Param15; break;
                }
            }
        }


        /// <summary>
        /// Same Param-to-row copy as SetParam, followed by a refresh of every row's text boxes so
        /// the new strings appear.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {
                var j = (PVZ_90_Param_check_04_1)lstw.DataContext;

                if (j != null)
                {
                    foreach (var l in j.Where(pp => pp != null))
                    {
                        switch (l.bNum)
                        {
                            case 1: l.Col_0_8 = Param1; l.Col_1 = Param2; l.Col_1_1 = Param3; break;
                            case 2: l.Col_0_8 = Param4; l.Col_1 = Param5; l.Col_1_1 = Param6; break;
                            case 3: l.Col_0_8 = Param7; l.Col_1 = Param8; l.Col_1_1 = Param9; break;
                            case 4: l.Col_0_8 = Param10; l.Col_1 = Param11; l.Col_1_1 = Param12; break;
                            case 5: l.Col_0_8 = Param13; l.Col_1 = Param14; l.Col_1_1 = Param15; break;
                        }
                    }
                }

                UpdateListView();
            }
        }


        public void ClearLV()
        {
        }


        /// <summary>
        /// Inverse of UpdateLV: row cells are copied back into Param1–Param15 before base.GetParam
        /// builds the result, so edits made in the list view reach it.
        /// </summary>
        override public PVZ_90_Param_and_Result GetParam()
        {
            if (lstw != null)
            {
                var j = (PVZ_90_Param_check_04_1)lstw.DataContext;

                if (j != null)
                {
                    foreach (var l in j)
                    {
                        if (l != null)
                        {
                            switch (l.bNum)
                            {
                                case 1: Param1 = l.Col_0_8; Param2 = l.Col_1; Param3 = l.Col_1_1; break;
                                case 2: Param4 = l.Col_0_8; Param5 = l.Col_1; Param6 = l.Col_1_1; break;
                                case 3: Param7 = l.Col_0_8; Param8 = l.Col_1; Param9 = l.Col_1_1; break;
                                case 4: Param10 = l.Col_0_8; Param11 = l.Col_1; Param12 = l.Col_1_1; break;
                                case 5: Param13 = l.Col_0_8; Param14 = l.Col_1; Param15 = l.Col_1_1; break;
                            }
                        }
                    }
                }
            }

            return base.GetParam();
        }


        /// <summary>
        /// Depth-first search of the visual tree with an explicit stack, root included. Children
        /// are pushed in index order and popped last-first, so siblings are visited from the last
        /// one. bSkip is the number of matches to pass over: with bSkip 3 the fourth element named
        /// name in that order is returned, and null if there are fewer matches.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();

                if (current.Name == name)
                {
                    if (bSkip == 0) return current;
                    else bSkip--;
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }


            return null;
        }

        /// <summary>
        /// Returns the first match in the same traversal order, which is what FindByName gives with
        /// bSkip 0.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();

                if (current.Name == name)
                {
                    return current;
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }


            return null;
        }


        /// <summary>
        /// Walks the whole tree without stopping. The first _bStep TextBoxes named name turn
        /// transparent; each later one turns LightGreen, and res ends as the last of those. For
        /// example, with four matching boxes and _bStep 2, boxes one and two go transparent, three
        /// and four go green, and box four is returned. Matches that are not TextBoxes do not
        /// count.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep = 0)
        {
            FrameworkElement res = null;

            var stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var current = stack.Pop();

                if (current.Name == name)
                {
                    if (current is TextBox)
                    {
                        if (_bStep == 0)
                        {
                            res = current;
                            ((TextBox)current).Background = Brushes.LightGreen;
                        }
                        else
                        {
                            ((TextBox)current).Background = Brushes.Transparent;
                            _bStep--;
                        }

                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }

            return res;
        }

        /// <summary>
        /// Containers that are not yet generated come back as null and are skipped, so only
        /// realized rows get the rebinding.
        /// </summary>
        public void BindConv()
        {
            if (lstw == null) return;

            var conv = new StrToSTRConverter();

            for (int i = 0; i < lstw.Items.Count; i++)
            {
                var ContainerNode = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                if (ContainerNode != null)
                {
                    var PP = ContainerNode.Content as ListParamProverka_check_04_1;
                    if (PP != null)
                    {
                        // Rows with a bNum outside 1–5 keep "25" as the parameter for all three
                        // boxes.
                        var NameTB3 = "25"; var NameTB2 = "25"; var NameTB1 = "25";

                        // Each row gets its own three parameter strings. For example, row 4 uses
                        // "10", "11" and "12".
                        switch (PP.bNum)
                        {
                            case 1: NameTB3 = "1"; NameTB2 = "2"; NameTB1 = "3"; break;
                            case 2: NameTB3 = "4"; NameTB2 = "5"; NameTB1 = "6"; break;
                            case 3: NameTB3 = "7"; NameTB2 = "8"; NameTB1 = "9"; break;
                            case 4: NameTB3 = "10"; NameTB2 = "11"; NameTB1 = "12"; break;
                            case 5: NameTB3 = "13"; NameTB2 = "14"; NameTB1 = "15"; break;

                            case 0:
                            default:

                                break;
                        }

                        // The fourth "tb" match gets the lowest number of the row, the third match
                        // the next and the second match the highest. The first match is not
                        // rebound.
                        SetBindConvTB(FindByName("tb", ContainerNode, 3) as TextBox, NameTB3);
                        SetBindConvTB(FindByName("tb", ContainerNode, 2) as TextBox, NameTB2);
                        SetBindConvTB(FindByName("tb", ContainerNode, 1) as TextBox, NameTB1);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing happens for a missing box or one without a Background binding.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null) return;

            Binding b = BindingOperations.GetBinding(tb, TextBox.BackgroundProperty);
            if (b == null) return;

            // A binding already in use cannot be edited, so a new one is built. It carries over
            // path, converter, element name, mode, trigger and fallback, and swaps in the row's
            // converter parameter.
            var b1 = new Binding
            {
                Path = b.Path,
                Converter = b.Converter,
                ConverterParameter = convParam,
                ElementName = b.ElementName,
                Mode = b.Mode,
                UpdateSourceTrigger = b.UpdateSourceTrigger,
                FallbackValue = b.FallbackValue
            };

            BindingOperations.SetBinding(tb, TextBox.BackgroundProperty, b1);
        }


        /// <summary>
        /// Refreshes the four "tb" boxes of each realized row, matches 3 down to 0, through
        /// proc.UpdateDataFrameworkElement.
        /// </summary>
        private void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    var ContainerNode = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                    if (ContainerNode != null)
                    {
                        var OnlyNode = ContainerNode as ListViewItem;

                        var tb2 = FindByName("tb", OnlyNode, 3) as TextBox;
                        if (tb2 != null) proc.UpdateDataFrameworkElement(tb2);

                        var NameTB2 = FindByName("tb", OnlyNode, 2) as TextBox;
                        if (NameTB2 != null) proc.UpdateDataFrameworkElement(NameTB2);

                        var NameTB1 = FindByName("tb", OnlyNode, 1) as TextBox;
                        if (NameTB1 != null) proc.UpdateDataFrameworkElement(NameTB1);

                        var NameTB = FindByName("tb", OnlyNode, 0) as TextBox;
                        if (NameTB != null) proc.UpdateDataFrameworkElement(NameTB);
                    }
                }
            }
        }


        /// <summary>
        /// Same walk as UpdateListView, but through proc.UpdateBGDataFrameworkElement, so the
        /// background bindings are refreshed.
        /// </summary>
        private void UpdateBGElementsListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    var ContainerNode = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;

                    if (ContainerNode != null)
                    {
                        var OnlyNode = ContainerNode as ListViewItem;

                        var tb2 = FindByName("tb", OnlyNode, 3) as TextBox;
                        if (tb2 != null) proc.UpdateBGDataFrameworkElement(tb2);

                        var NameTB2 = FindByName("tb", OnlyNode, 2) as TextBox;
                        if (NameTB2 != null) proc.UpdateBGDataFrameworkElement(NameTB2);

                        var NameTB1 = FindByName("tb", OnlyNode, 1) as TextBox;
                        if (NameTB1 != null) proc.UpdateBGDataFrameworkElement(NameTB1);

                        var NameTB = FindByName("tb", OnlyNode, 0) as TextBox;
                        if (NameTB != null) proc.UpdateBGDataFrameworkElement(NameTB);
                    }
                }
            }
        }


        /// <summary>
        /// Row backgrounds are refreshed first. Then Save, Next and Back are off at step 0, Back is
        /// off at step 1, everything is on for 2–14, Next is off at 15, and all three are off above
        /// 15.
        /// </summary>
        private void SetEnableDisableButton()
        {
            UpdateBGElementsListView();

            bool _btnSave = true;
            bool _btnNext = true;
            bool _btnBack = true;
            bool _btnOk = true;
            bool _btnCancel = true;

            if (bStep == 0)
            {
                _btnSave = _btnNext = _btnBack = false;
            }
            else if (bStep == 1)
            {
                _btnBack = false;
            }
            else if (bStep >= 2 && bStep <= 14)
            {
            }
            else if (bStep == 15)
            {
                _btnNext = false;
            }
            else
            {
                _btnSave = _btnNext = _btnBack = false;
            }
            btnBack.IsEnabled = _btnBack;
            btnNext.IsEnabled = _btnNext;
            btnSave.IsEnabled = _btnSave;

            // Ok and Cancel stay disabled while the step is anywhere from 1 to 15.
            if (bStep >= 1 && bStep <= 15)
            {
                _btnOk = false;
                _btnCancel = false;
            }
            btnOk.IsEnabled = _btnOk;
            btnCancel.IsEnabled = _btnCancel;
        }


        public override void onBack(object sender, RoutedEventArgs e)
        {
            // The step never drops below 0; the setter then updates the radio buttons.
            if (bStep > 0) bStep--;
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // The step stops at 15. Steps above 3 show rb0 checked, because rb_Set has radio
            // buttons only for 0 to 3.
            if (bStep < 15) bStep++;
            SetEnableDisableButton();
        }


        /// <summary>
        /// With twoindex -1 the same text goes into all three parameters of group index, for
        /// example index 2 fills Param7, Param8 and Param9. Any other twoindex writes only the
        /// parameter numbered index.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(1 + index * 3), str);
                SetParam((uint)(2 + index * 3), str);
                SetParam((uint)(3 + index * 3), str);
            }
            else
            {
                SetParam((uint)index, str);
            }

        }

        public override void onSave(object sender, RoutedEventArgs e)
        {
            // A twoindex of 0 takes the single-parameter branch, so the text lands in the
            // parameter numbered bStep. For example, step 2 fills Param2, which UpdateLV shows as
            // row 1's Col_1. The text uses the current culture's number format, and it is the
            // MinValue marker when there is no reading.
            SetStr(bStep, "" + Uizm, 0);
            UpdateLV();
        }


        #endregion


        #region Или4

        private byte _bStep = 0;


        /// <summary>
        /// Every assignment runs rb_Set, which syncs the radio buttons and button states, so
        /// setting the step is enough to refresh the UI.
        /// </summary>
        public byte bStep
        {
            get { return _bStep; }
            set { 
                _bStep = value;
                rb_Set();
            }
        }


        /// <summary>
        /// Backed by the dependency property bStepProperty. It is independent of bStep: writing one
        /// never changes the other.
        /// </summary>
        public byte bStep1
        {
            get { return (byte)GetValue(bStepProperty); }
            set
            {
                this.SetValue(bStepProperty, value);
            }
        }
        public static readonly DependencyProperty bStepProperty = DependencyProperty.Register("bStep1", typeof(byte), typeof(check_04_1), new PropertyMetadata((byte)0));


        private void rb_Click(object sender, RoutedEventArgs e)
        {
            // The first checked radio button wins. If none is checked, bStep keeps its value.
            if (rb0.IsChecked.Value) bStep = 0;
            else if (rb1.IsChecked.Value) bStep = 1;
            else if (rb2.IsChecked.Value) bStep = 2;
            else if (rb3.IsChecked.Value) bStep = 3;

            SetEnableDisableButton();
        }


        /// <summary>
        /// Exactly one radio button ends up checked; any step outside 0–3 falls back to rb0.
        /// </summary>
        private void rb_Set()
        {
            bool b0 = false;
            bool b1 = false;
            bool b2 = false;
            bool b3 = false;

            switch (bStep)
            {
                case 0: b0 = true; break;
                case 1: b1 = true; break;
                case 2: b2 = true; break;
                case 3: b3 = true; break;

                default:
                    b0 = true;
                    break;
            }

            rb0.IsChecked = b0;
            rb1.IsChecked = b1;
            rb2.IsChecked = b2;
            rb3.IsChecked = b3;

            SetEnableDisableButton();
        }
        #endregion


        #region Строка кнопок
        private void win_check_04_1_Loaded(object sender, RoutedEventArgs e)
        {
            // BindConv also runs when the list view loads; each call rebuilds equal bindings, so
            // running it twice only replaces them.
            BindConv();
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Both flags are set to true before the window closes.
            DialogResult = Result = true;
            Close();
        }
        #endregion

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }
    }
}
