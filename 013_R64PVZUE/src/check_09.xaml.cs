/*
 * Hosts two step windows as tabs of one dialog and makes them act as one check. The second
 * constructor builds both step windows with check numbers 100 apart, takes their content for the
 * tabs and titles each window from its tab header. SetParam hands the same parameter data to this
 * window and to both step windows, and GetParam copies each step window's values back into the
 * entry of Data that has that step's check number. Commands 901 and 902 of message 10009 lock the
 * dialog to the tab of the running step and unlock it again. Tab selection marks which step window
 * is active, and closing the dialog stops and closes both step windows.
 */
namespace R64_PVZU_E
{
    using DrvRetHF64;
    using OxyPlot;
    using OxyPlot.Annotations;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using OxyPlot.Wpf;
    using proc_func_const;
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Windows;
    using System.Windows.Annotations;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Interop;
    using System.Windows.Threading;

    public partial class check_09 : CheckMain
    {
        private const byte iStepMax = 5;
        private CheckMain _win1;
        private CheckMain _win2;
        private double _Uizm;
        private double dFtek;
        private double _Uout;
        private volatile bool StopAutoVGen=true;
        public object win1Content { get; set; }

        public object win2Content { get; set; }

        public CheckMain win1
        {
            get { return _win1; }
            set { _win1 = value; }
        }

        public CheckMain win2
        {
            get { return _win2; }
            set { _win2 = value; }
        }

        public double Uizm
        {
            get { return _Uizm; }
            set { _Uizm = value; }
        }

        public double Uout
        {
            get { return _Uout; }
            set { _Uout = value; }
        }

        /// <summary>
        /// Builds the dialog without step windows, so every win1 and win2 branch in this class is
        /// skipped for an instance made this way.
        /// </summary>
        public check_09()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Both values start at double.MinValue, so any real reading stored later differs from
            // the start value.
            Uizm = Uout = double.MinValue;
        }

        /// <summary>
        /// The base call runs first, so this window holds the data before the same object is handed
        /// to each step window that exists.
        /// </summary>
        public override void SetParam(PVZU_E_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            if (win1 != null)
            {
                win1.SetParam(Data_);
            }
            if (win2 != null)
            {
                win2.SetParam(Data_);
            }
        }

        /// <summary>
        /// Returns the same Data object after updating it in place. If Data has no entry for a
        /// window's NumProverka, FirstOrDefault yields null and the helper leaves Data unchanged
        /// for that window.
        /// </summary>
        public override PVZU_E_Param_and_Result GetParam()
        {
            if (win1 != null)
            {
                common_sp.ListParamProverka lpp1 = Data.FirstOrDefault(t => t.byNumberProv == win1.NumProverka);
                GetParam(ref lpp1, win1);
            }

            if (win2 != null)
            {
                common_sp.ListParamProverka lpp1 = Data.FirstOrDefault(t => t.byNumberProv == win2.NumProverka);
                GetParam(ref lpp1, win2);
            }

            return Data;
        }

        /// <summary>
        /// Overwrites the entry's slots with the window's values, by position, and only for slots
        /// that already exist. For example, with CollectionParam.Count of 3 only Param1 to Param3
        /// are copied, and Param4 to Param10 are dropped; the five graph slots work the same way.
        /// The method never adds slots.
        /// </summary>
        private void GetParam(ref common_sp.ListParamProverka lpp, CheckMain win)
        {
            if (lpp == null)
            {
                return;
            }
            // CheckColl runs before the window check, so it also runs when win is null.
            lpp.CheckColl();
            if (win == null) { return; }

            if (lpp.CollectionParam != null)
            {
                if (lpp.CollectionParam.Count > 0)
                {
                    lpp.CollectionParam[0] = win.Param1;
                }
                if (lpp.CollectionParam.Count > 1)
                {
                    lpp.CollectionParam[1] = win.Param2;
                }
                if (lpp.CollectionParam.Count > 2)
                {
                    lpp.CollectionParam[2] = win.Param3;
                }
                if (lpp.CollectionParam.Count > 3)
                {
                    lpp.CollectionParam[3] = win.Param4;
                }
                if (lpp.CollectionParam.Count > 4)
                {
                    lpp.CollectionParam[4] = win.Param5;
                }
                if (lpp.CollectionParam.Count > 5)
                {
                    lpp.CollectionParam[5] = win.Param6;
                }
                if (lpp.CollectionParam.Count > 6)
                {
                    lpp.CollectionParam[6] = win.Param7;
                }
                if (lpp.CollectionParam.Count > 7)
                {
                    lpp.CollectionParam[7] = win.Param8;
                }
                if (lpp.CollectionParam.Count > 8)
                {
                    lpp.CollectionParam[8] = win.Param9;
                }
                if (lpp.CollectionParam.Count > 9)
                {
                    lpp.CollectionParam[9] = win.Param10;
                }
            }

            if (lpp.CollectionGraph != null)
            {
                if (lpp.CollectionGraph.Count > 0)
                {
                    lpp.CollectionGraph[0] = win.ParamGraph1;
                }
                if (lpp.CollectionGraph.Count > 1)
                {
                    lpp.CollectionGraph[1] = win.ParamGraph2;
                }
                if (lpp.CollectionGraph.Count > 2)
                {
                    lpp.CollectionGraph[2] = win.ParamGraph3;
                }
                if (lpp.CollectionGraph.Count > 3)
                {
                    lpp.CollectionGraph[3] = win.ParamGraph4;
                }
                if (lpp.CollectionGraph.Count > 4)
                {
                    lpp.CollectionGraph[4] = win.ParamGraph5;
                }
            }
        }

        /// <summary>
        /// The step windows are made before InitializeComponent, so win1Content and win2Content
        /// already hold their content when the XAML loads. tc9_Loaded is then called directly to
        /// set the titles at once.
        /// </summary>
        public check_09(proc_func_const.GroupMediator Mediator, uint NumProverka_ = 0, object drv_ = null)
        {
            base.SetMediator(Mediator);

            // The two step windows share one check number base; the second is offset by 100 so step
            // messages (e.g. 901 with a uint) can be matched to exactly one tab: base 8 gives 8
            // and 108 (this part has no АПК step).
            win1 = new check_09_пуск(Mediator) { NumProverka = NumProverka_, drv = drv_, uiTypeProv = 0 };
            win2 = new check_09_возврат(Mediator) { NumProverka = NumProverka_ + 100, drv = drv_, uiTypeProv = 1 };
            _Param = new string[300];
            win1Content = win1.Content;
            win2Content = win2.Content;

            InitializeComponent();

            sbRetomHFConnect = spButton;
            Uizm = Uout = double.MinValue;
            tc9_Loaded(null, null);

            // Set after InitializeComponent, because the Start_Stop setter refreshes btnStartStop.
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            this.Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // A hidden dialog ignores all messages after the base handling, so its tabs and
            // buttons keep their state.
            if (!this.IsVisible) { return; }

            // A null oParam1 maps to TypeCode.Empty, so the uint cast below runs only when a uint
            // was actually sent.
            TypeCode types1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            if (oParam2 != null)
            {
                TypeCode types2 = Type.GetTypeCode(oParam2.GetType());
            }
            if (oParam3 != null)
            {
                TypeCode types3 = Type.GetTypeCode(oParam3.GetType());
            }

            switch (message)
            {
                case 10009:
                    switch (command)
                    {
                        // Only the tab whose window has the sent check number stays enabled, and
                        // OK and Cancel are disabled. For example, with NumProverka_ = 9 the
                        // windows have 9 and 109: x = 9 enables only БИ_пуск, x = 109 enables only
                        // Задержка_на_возврат_БИ_ПУСКА, and any other value disables both tabs.
                        case 901:
                            if (types1 == TypeCode.UInt32)
                            {
                                uint x = (uint)oParam1;
                                БИ_пуск.IsEnabled = win1.NumProverka == x;
                                Задержка_на_возврат_БИ_ПУСКА.IsEnabled = win2.NumProverka == x;
                                btnCancel.IsEnabled = btnOk.IsEnabled = false;
                            }
                            break;
                        // Re-enables both tabs and both buttons, undoing command 901 whatever
                        // number it carried.
                        case 902:
                            БИ_пуск.IsEnabled = Задержка_на_возврат_БИ_ПУСКА.IsEnabled = true;
                            btnCancel.IsEnabled = btnOk.IsEnabled = true;
                            break;
                    }
                    break;
            }

            if (oParam1 != null)
            {
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    default:
                        break;
                    case TypeCode.Int64:
                        long newVal = (long)oParam1;
                        break;
                    case TypeCode.Double:
                        double dVal1 = (double)oParam1;
                        break;
                }
            }
        }

        /// <summary>
        /// Raises boStopCheck first and gives the thread up to 100 ms to end on its own before
        /// Abort is called. The field is cleared afterwards, so a second call does nothing.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;
        }


        #region Start_Stop
        private bool _Start_Stop;
        public bool Start_Stop
        {
            get { return _Start_Stop; }
            // Each assignment refreshes btnStartStop, even when the value is the same.
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }
        #endregion
        private volatile byte D1, D2;
        private volatile bool boStart_Stop;
        private volatile uint ui32_GenSend, ui32_MultGet, ui32_MultSendGet;
        private volatile bool boReadyRead_Ampl, boReadySend_Gen;
        private Thread ThreadCheck;
        private volatile bool boStopCheck, boStartCheck;
        private volatile byte iStep;
        

        /// <summary>
        /// Takes each window's title from its tab header. The null checks let this run from the
        /// constructor and from the Loaded event in either order.
        /// </summary>
        private void tc9_Loaded(object sender, RoutedEventArgs e)
        {
            if (БИ_пуск != null && win1 != null)
            {
                win1.Title = (string)БИ_пуск.Header;
            }

            if (Задержка_на_возврат_БИ_ПУСКА != null && win2 != null)
            {
                win2.Title = (string)Задержка_на_возврат_БИ_ПУСКА.Header;
            }
        }

        /// <summary>
        /// Marks only the selected tab's window as active: index 0 gives win1, index 1 gives win2,
        /// and any other index, such as -1 when no tab is selected, clears both.
        /// </summary>
        private void tc9_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tc9 != null)
            {
                var i = tc9.SelectedIndex;
                if (win1 != null)
                {
                    win1.boE = i == 0 ? true : false;
                }
                if (win2 != null)
                {
                    win2.boE = i == 1 ? true : false;
                }
            }
        }

        /// <summary>
        /// Clears boE on both windows before either is stopped, so neither still counts as active
        /// while threads stop. Cancel is set to false before each Close.
        /// </summary>
        private void win_Check_09_Closed(object sender, EventArgs e)
        {
            if (win1 != null)
            {
                win1.boE = false;
            }
            if (win2 != null)
            {
                win2.boE = false;
            }
            if (win1 != null)
            {
                win1.RequestStopAllThread();
                win1.Cancel = false;
                win1.Close();
            }
            if (win2 != null)
            {
                win2.RequestStopAllThread();
                win2.Cancel = false;
                win2.Close();
            }
        }


        /// <summary>
        /// The voltage limits come from Constants, and Ustep sets the increment between them; for
        /// example, at 0.02 a range of 1.0 takes 50 steps.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;

    }
}
