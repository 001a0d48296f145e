/*
 * Runs a stepwise check in a WPF window: ReceiveMsg takes current readings and digital-input
 * reports and moves their UI work onto the dispatcher, and a step's current is stored once it has
 * held steady. onStart switches the run on, resetting state and sending start messages, or off,
 * stopping the worker thread and the inputs. bStep marks the active step, and
 * SetEnableDisableButton reflects it in the buttons. The volatile flags boStart_Stop, boStartCheck
 * and boStopCheck are shared by ReceiveMsg, the dispatcher and the DoCheck loop. The helpers
 * search the visual tree by name and rebuild text bindings, and the two list classes model the
 * table rows.
 */
using proc_func_const;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace R64_PVZU_E {
    public partial class check_11 : CheckMain {

        #region Измеряем, выдаем

        public double Uizm {
            get { return _Uizm; }
            set { _Uizm = value; }
        } private double _Uizm;

        public double Uост {
            get { return _Uост; }
            set { _Uост = value; }
        } private double _Uост;

        /// <summary>
        /// The setter pushes each new value to tbFizm, so it may only run once InitializeComponent
        /// has created that element.
        /// </summary>
        public double Fizm {
            get { return _Fizm; }
            set {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFizm);
            }
        } private double _Fizm;

        /// <summary>
        /// Like Fizm, each assignment refreshes tbIizm; Upred and the stability test in ReceiveMsg
        /// both read this value.
        /// </summary>
        public double Iizm {
            get { return _Iizm; }
            set {
                _Iizm = value;
                proc.UpdateDataFrameworkElement(tbIizm);
            }
        } private double _Iizm;

        private double dFtek;

        public double Uout {
            get { return _Uout; }
            set { _Uout = value; }
        } private double _Uout;


        /// <summary>
        /// D1 and D2 are written while a digital-input report is handled and read inside dispatcher
        /// callbacks, hence volatile.
        /// </summary>
        private volatile byte D1, D2;
        private bool _Start_Stop;
        /// <summary>
        /// Mirror of _Start_Stop that other threads read; onStart keeps the two in step.
        /// </summary>
        private volatile bool boStart_Stop;

        private volatile uint ui32_GenSend, ui32_MultGet, ui32_MultSendGet;
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;

        private Thread ThreadCheck;
        /// <summary>
        /// boStopCheck ends the DoCheck loop, while boStartCheck only pauses it and gates its
        /// timer.
        /// </summary>
        private volatile bool boStopCheck, boStartCheck;
        private DateTime startTime_;

        private double Fкч;
        private volatile bool bMsecGo;

        private double Umin = Constants.MIN_U_GEN_2_DC;
        private double Umax = Constants.MAX_U_GEN_2_DC;
        private double Ustep = 2.0;
        private double dUmin = 110.0;
        private SolidColorBrush BG_Active_Step = Brushes.Red;
        private SolidColorBrush BGlv = Brushes.AliceBlue;

        private double StepU = 1.0;
        /// <summary>
        /// Reference current for the stability ratio; a negative value means no reference yet and
        /// forces a refresh on the next reading.
        /// </summary>
        private double Upred = -1.0;

        /// <summary>
        /// Highest valid step index; a bStep above it, or below zero, ends the run.
        /// </summary>
        private const byte iStepMax = 2;

        #endregion

        public check_11() {
            // The window binds to its own properties, so DataContext must be itself.
            this.DataContext = this;
            _Param = new string[300];
            Uout = double.MinValue;
            this.InitializeComponent();
            sbRetomHFConnect = spButton;

            // These assignments come after InitializeComponent because the Fizm and Iizm setters
            // touch named elements.
            Uizm = Iizm = double.MinValue;
            Fizm = Fprd;
            Upred = -1;
            Uout = double.MinValue;

            // -1 means no step is active, which disables Back, Next and Save.
            bStep = -1;
            SetEnableDisableButton();
        }

        public check_11(GroupMediator Mediator) : this() {
            SetMediator(Mediator);
            // Goes through the Start_Stop setter so btnStartStop shows the stopped state, and
            // clears the shared flag as well.
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e) {
            DialogResult = Result = true;
            this.Close();
        }

        int iCount = 0;
        bool boMess = false;
        int iCountU = 0;

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null) {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // Messages that arrive while the window is hidden only reach the base class.
            if (!this.IsVisible) return;
            TypeCode TypeCodeoParam1 = (oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType()));
            TypeCode TypeCodeoParam2 = (oParam2 != null ? Type.GetTypeCode(oParam2.GetType()) : TypeCode.Empty);
            TypeCode TypeCodeoParam3 = (oParam3 != null ? Type.GetTypeCode(oParam3.GetType()) : TypeCode.Empty);

            switch (message) {
                case proc_func_const.Constants.msg_P_I2_:
                    if (command != proc_func_const.Constants.cmd_GetAmperage_) break;
                    // Readings are ignored until a run is started and a step is chosen.
                    if (!IsVisible || !boStart_Stop || bStep < 0) break;
                    double _dI__ = double.MinValue;
                    if (oParam1 == null) break;
                    if (TypeCodeoParam1 == TypeCode.UInt64) {
                        // An integer payload holds a squared RMS value: it is divided by the ADC
                        // divisor chosen by message, and the square root gives the current; a
                        // double payload is already the current.
                        ulong IRMSPow2 = (ulong)oParam1;
                        _dI__ = Math.Sqrt(IRMSPow2 / (message == proc_func_const.Constants.msg_P_I1_ ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                    }
                    if (TypeCodeoParam1 == TypeCode.Double) {
                        _dI__ = (double)oParam1;
                    }
                    Dispatcher.Invoke(new Action(() => {
                        // Upred takes the previous Iizm before the new reading replaces it. It is
                        // refreshed on the first reading after a reset, then on every fifth:
                        // iCountU goes 0→1→2→3→4, and the next reading refreshes it and sets the
                        // count back to 0.
                        if (iCountU > 3 || Upred < 0.0) {
                            Upred = Iizm;
                            iCountU = 0;
                        } else iCountU++;

                        Iizm = _dI__;
                    }));
                    break;
                case proc_func_const.Constants.msg_P_S2:
                    if (command == Constants.cmd_ReadDIn2) {
                        if (oParam1 != null) {
                            TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                            // A payload that is not a byte leaves b at 0, so both inputs read as
                            // off.
                            byte b = 0;
                            if (tc == TypeCode.Byte) {
                                b = (byte)oParam1;
                            }
                            // Bits 1 and 2 are taken as proc.GetBit numbers them, and each is
                            // reduced to 0 or 1.
                            D1 = (byte)proc.GetBit((uint)b, 1);
                            D2 = (byte)proc.GetBit((uint)b, 2);
                            if (boStart_Stop) {
                                Dispatcher.Invoke(new Action(() => {
                                    // Checked again inside the callback because the run may have
                                    // stopped before the dispatcher executes it.
                                    if (boStart_Stop) {
                                        inD1.IsChecked = (D1 == 0x01);
                                        inD2.IsChecked = (D2 == 0x01);
                                    }
                                }));
                            }

                            if (IsVisible && boStart_Stop && bStep >= 0) {
                                Dispatcher.Invoke(new Action(() => {
                                    // With Ustep at 2.0, the output must exceed 10.0 while input
                                    // D1 is set before readings count toward stability.
                                    if (D1 == 0x01 && Uout > 5.0 * Ustep) {
                                        if (iCount < 5) {
                                            boStartCheck = false;
                                            // kU compares the latest current with the reference;
                                            // for example 1.03/1.00 passes, but 1.07/1.00 returns
                                            // early without counting, so the count only grows on
                                            // readings within ±5%.
                                            double kU = Iizm / Upred.CheckZero();
                                            if (kU > 1.05 || kU < 0.95) return;

                                            iCount++;
                                        } else {
                                            iCount = 0;

                                            Uout = 0.0;

                                            SetStr(bStep, Iizm.ToString());
                                            UpdateLV();
                                            GoNextStep();

                                            SendMsg(proc_func_const.Constants.msg_P_SS, proc_func_const.Constants.cmd_WriteSS, Uout);
                                            boStartCheck = true;
                                        }
                                    } else {
                                        // Any report without the active-input condition restarts
                                        // the stability count and lets DoCheck run.
                                        boStartCheck = true;
                                        iCount = 0;
                                    }
                                }));
                            }
                        }
                    }
                    break;
            }
        }

        public override void RequestStopAllThread() {
            boStopCheck = true;
            if (ThreadCheck != null) {
                // Waits up to 100 ms for the loop to notice boStopCheck, then aborts the thread
                // whether or not it finished.
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }

        public bool Start_Stop {
            get { return _Start_Stop; }
            set {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }
        /// <summary>
        /// Worker loop: while boStartCheck is false it sleeps and keeps resetting the timer, so the
        /// 10-second delay counts only from when checking resumes. Once delay_ seconds pass, it
        /// flags a generator send, and the dispatcher consumes the flag, counts the send, marks the
        /// amplitude ready and restarts the timer. Each started interval therefore yields one tick.
        /// </summary>
        public void DoCheck() {
            var delay_ = 10.0;
            startTime_ = DateTime.Now;
            while (!boStopCheck) {
                if (!boStartCheck) {
                    proc.ThreadSleep(20.0, 50);
                    startTime_ = DateTime.Now;
                    continue;
                }
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > delay_) {
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                }
                if (boReadySend_Gen == false) {
                    proc.ThreadSleep(40.0, 50);
                    continue;
                }
                Dispatcher.Invoke(new Action(() => {
                    boReadySend_Gen = false;
                    ui32_MultSendGet++;
                    boReadyRead_Ampl = true;
                    startTime_ = DateTime.Now;
                }));
            }
        }
        /// <summary>
        /// Advances bStep. A step outside 0..iStepMax ends the run through onStart and clears the
        /// readings; otherwise the readings are cleared and Upred reset, so the new step starts its
        /// own stability reference.
        /// </summary>
        private void GoNextStep() {
            bStep = SetNextStep(bStep);
            if (bStep < 0 || bStep > iStepMax) {
                onStart(null, null);
                bStep = -1;
                boStopCheck = true;
                Uост = Uizm = Iizm = double.MinValue;
                return;
            }
            Uост = Uizm = Iizm = double.MinValue; Upred = -1;
            proc.ThreadSleep(20.0, 50);
        }

        /// <summary>
        /// As written, any input gives step 0.
        /// </summary>
        private int SetNextStep(int b) {
            return 0;
        }

        /// <summary>
        /// Toggles the run. On start, bStep is set to -1 and boStartCheck to false before the
        /// resets, so incoming readings and DoCheck stay idle until the first step is chosen and
        /// boStartCheck is set true at the end. On stop, the worker thread and the input polling
        /// are stopped and the measured values cleared.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e) {
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            gb_Уровень.IsEnabled = !boStart_Stop;
            iCount = 0; boMess = false;

            bMsecGo = false;
            if (boStart_Stop) {
                SetParamRetom(null);
                Param1 = "не изм.";
                bStep = -1; boStopCheck = false; ClearLV();
                boStartCheck = false;
                // Upred = -1 forces a fresh reference on the first current reading.
                Uост = Uizm = Iizm = double.MinValue; Upred = -1; Uout = 0.0;
                StartIn2(1, 1, 1, 1, 4);
                SendMsg(proc_func_const.Constants.msg_P_GEN, proc_func_const.Constants.cmd_WriteGen, null);

                bStep = SetNextStep(bStep);
                SetEnableDisableButton();
                boStartCheck = true;
            } else {
                bStep = -1; Uout = double.MinValue; bMsecGo = false; bStep = -1; SetEnableDisableButton(); boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                StopIn2();
                inD1.IsChecked = false;
                inD2.IsChecked = false;
                Uост = Uizm = Iizm = double.MinValue; Upred = -1;
                UpdateListView();
            }
        }
        public override void SetParam(PVZU_E_Param_and_Result Data_) {
            base.SetParam(Data_);
            // Refreshes the shown frequency from the newly applied parameters.
            Fizm = Fprd;
        }

        public void UpdateLV() {
        }

        public void ClearLV() {
        }

        /// <summary>
        /// Writes str to parameter 1+index when twoindex is -1 or 1, so step 0 goes to parameter 1;
        /// twoindex 0 or any other value writes nothing.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1) {
            switch (twoindex) {
                case -1:
                    SetParam((uint)(1 + index), str);
                    break;
                case 0:
                    break;
                case 1:
                    SetParam((uint)(1 + index), str);
                    break;
            }
        }

        public override PVZU_E_Param_and_Result GetParam() {
            return base.GetParam();
        }


        #region find name elements 
        /// <summary>
        /// Depth-first search of the visual tree with an explicit stack. The last child pushed is
        /// visited first. The first bSkip matching elements in that order are passed over, and null
        /// comes back when nothing matches.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0) {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0) {
                FrameworkElement current = tree.Pop();
                if (current.Name == name) {
                    if (bSkip == 0) {
                        return current;
                    } else {
                        bSkip--;
                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i) {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }

            return null;
        }

        /// <summary>
        /// Same depth-first search as FindByName but returns the first match, or null.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root) {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0) {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                    return current;

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i) {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }

            return null;
        }
        /// <summary>
        /// Every TextBox with the given name is recolored: the first _bStep_ matches in traversal
        /// order become transparent, and each match after that turns light green. The last green
        /// one is returned; for example, _bStep_ 1 with three matches gives transparent, green,
        /// green and returns the third.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0) {
            FrameworkElement element = null;

            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0) {
                FrameworkElement current = tree.Pop();
                if (current.Name == name) {
                    if (current is TextBox) {
                        if (_bStep_ == 0) {
                            element = current;
                            ((TextBox)current).Background = Brushes.LightGreen;
                        } else {
                            ((TextBox)current).Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i) {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }

            return element;
        }
        #endregion

        private void BindConv() {
        }

        /// <summary>
        /// A binding already in use cannot be changed, so a new one is built from the old one with
        /// a different ConverterParameter; only the properties listed here carry over. A box with
        /// no Text binding is left as is.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam) {
            if (tb == null) return;
            Binding be = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (be == null) return;
            Binding b = new Binding() { 
                Path = be.Path,
                Converter = be.Converter,
                ConverterParameter = convParam,
                ElementName = be.ElementName,
                Mode = be.Mode,
                UpdateSourceTrigger = be.UpdateSourceTrigger,
                FallbackValue = be.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, b);
        }

        #region control UI
        private void UpdateListView() {
        }

        /// <summary>
        /// With no step, Back, Next and Save are off; at step 0 only Back is off. Ok and Cancel
        /// stay disabled while a step is active or a run is on.
        /// </summary>
        private void SetEnableDisableButton() {
            var _bBack = true;
            var _bNext = true;
            var _bSave = true;
            var _bOk = true;
            var _bBtnClose = true;
            if (bStep < 0) {
                _bSave = _bNext = _bBack = false;
            } else
                if (bStep == 0) {
                _bBack = false;
            }
            btnBack.IsEnabled = _bBack;
            btnNext.IsEnabled = _bNext;
            btnSave.IsEnabled = _bSave;
            if (bStep >= 0 || boStart_Stop) {
                _bOk = _bBtnClose = false;
            }
            btnOk.IsEnabled = _bOk; btnCancel.IsEnabled = _bBtnClose;
        }

        public override void onBack(object sender, RoutedEventArgs e) {
            // Never goes below step 0.
            if (bStep > 0) bStep--;
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e) {
            bStep = SetNextStep(bStep);
            SetEnableDisableButton();
            // Same range check as GoNextStep, but the readings and Upred are not reset for a valid
            // step.
            if (bStep < 0 || bStep > iStepMax) {
                onStart(null, null);
                bStep = -1;
                boStopCheck = true;
                Uост = Uizm = Iizm = double.MinValue;
                return;
            }
        }

        public override void onSave(object sender, RoutedEventArgs e) {
            // Stores the current reading as text; double.MinValue is written as is when nothing
            // has been measured.
            Param1 = Iizm.ToString();
        }
        #endregion

        #region (control UI) Уровни и частоты
        public int bStep { get; set; }
        #endregion

        private void rb_Click(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Picks a radio button from the substrings of Param33, tested in the order "220", "110",
        /// "24", so the first found wins; for example "110 В" checks rb1. A null or unmatched value
        /// falls back to rb0. rb_Click then runs as if clicked.
        /// </summary>
        private void rb_Set() {
            bool b0 = false, b1 = false, b2 = false, b3 = false;
            int iUrovni = 0;
            if (Param33 != null) {
                if (Param33.IndexOf("220") != -1) iUrovni = 0;
                else if (Param33.IndexOf("110") != -1) iUrovni = 1;
                else if (Param33.IndexOf("24") != -1) iUrovni = 2;
            }
            switch (iUrovni) {
                case 0: b0 = true; break;
                case 1: b1 = true; break;
                case 2: b2 = true; break;
                case 3: b3 = true; break;
                default: b0 = true; break;
            }
            rb0.IsChecked = b0;
            rb1.IsChecked = b1;
            rb2.IsChecked = b2;
            rb3.IsChecked = b3;
            rb_Click(null, null);
        }

        private void win_check_11_Loaded(object sender, RoutedEventArgs e) {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e) {
            BindConv();
        }

        private void ReverseCheck_Click(object sender, RoutedEventArgs e) {
        }

        private void lstw_Loaded(object sender, RoutedEventArgs e) {
        }
    }

    /// <summary>
    /// Row collection for the check table; the rows are added by AddElements.
    /// </summary>
    public class PVZU_E_Param_check_11_R : List<ListParamProverka_check_11> {
        public bool Isbinding { get; set; }
        public PVZU_E_Param_check_11_R() {
            Isbinding = false;
        }

        /// <summary>
        /// Always adds the same three rows, numbered 1 to 3, with their check flag set and blank
        /// value columns, whatever arguments are passed.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 2) {
            this.Add(new ListParamProverka_check_11(1, "НЕС", true, " ", " ", " "));
            this.Add(new ListParamProverka_check_11(2, "Г1", true, " ", " ", " "));
            this.Add(new ListParamProverka_check_11(3, "Г2", true, " ", " ", " "));
        }
    }

    public class ListParamProverka_check_11 {
        public bool Isbinding { get; set; }

        public byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }

        public String Col_1 { get; set; }
        public String Col_2 { get; set; }
        public String Col_3 { get; set; }
        public String Col_4 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }

        /// <summary>
        /// bg is true for even row numbers, so of rows 1–3 only row 2 gets it; all three read-only
        /// flags start true.
        /// </summary>
        public ListParamProverka_check_11(byte _bNum, String _Col_1, bool _cbC = false, String _Col_2 = " ", String _Col_3 = " ", String _Col_4 = " ") {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            bg = bNum % 2 == 0;
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
