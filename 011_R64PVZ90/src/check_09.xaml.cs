/*
 * A container window, check_09, owns three child check windows built with the same mediator and
 * driver and numbered NumProverka, NumProverka + 100 and NumProverka + 200. It passes parameters
 * down to them, copies their Param and ParamGraph values back into the matching entries of Data,
 * enables only the running child's tab while a check runs, and closes the children when it closes.
 * check_09_возврат runs one timed check. onStart starts a watchdog thread and sets output voltage
 * 1, and each 171/76 message raises Uout by 0.2. The first message that finds Uout at 8 or more
 * sends contact setup messages and calls Digital_OUT_K1(false). The reply to 160/115 stores the
 * measured time in Param2 and stops the check.
 */
namespace R64_PVZ_90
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
        /// <summary>
        /// Backing fields for the three child checks. Each may be null, so every method below tests
        /// each one before use.
        /// </summary>
        private CheckMain _win1;
        private CheckMain _win2;
        private CheckMain _win3;
        private double _Uizm;
        private double dFtek;
        private double _Uout;
        private volatile bool StopAutoVGen=true;
        /// <summary>
        /// Content of each child window, taken in the mediator constructor before
        /// InitializeComponent runs.
        /// </summary>
        public object win1Content { get; set; }

        public object win2Content { get; set; }

        public object win3Content { get; set; }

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

        public CheckMain win3
        {
            get { return _win3; }
            set { _win3 = value; }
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
        /// This constructor leaves win1..win3 null, so SetParam, GetParam and the tab handlers then
        /// act on this window alone.
        /// </summary>
        public check_09()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // double.MinValue marks both voltages as holding no value. check_09_возврат resets to
            // the same marker when it stops.
            Uizm = Uout = double.MinValue;
        }

        /// <summary>
        /// Applies Data_ to the base first and then to each non-null child, so all of them receive
        /// the same object.
        /// </summary>
        public override void SetParam(PVZ_90_Param_and_Result Data_)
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
            if (win3 != null)
            {
                win3.SetParam(Data_);
            }
        }

        /// <summary>
        /// For each child, finds the first Data entry whose byNumberProv equals that child's
        /// NumProverka and writes the child's values into it. With NumProverka 9 the entries looked
        /// up are 9, 109 and 209. An entry with no match gives null, and the helper skips it. Data
        /// is returned after all three copies.
        /// </summary>
        public override PVZ_90_Param_and_Result GetParam()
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

            if (win3 != null)
            {
                common_sp.ListParamProverka lpp1 = Data.FirstOrDefault(t => t.byNumberProv == win3.NumProverka);
                GetParam(ref lpp1, win3);
            }

            return Data;
        }

        /// <summary>
        /// Copies Param1..Param10 and ParamGraph1..ParamGraph5 by position, writing only as many
        /// slots as each list already holds. With CollectionParam.Count 3, only indexes 0..2
        /// receive Param1..Param3 and Param4..Param10 are dropped. The lists are never grown.
        /// </summary>
        private void GetParam(ref common_sp.ListParamProverka lpp, CheckMain win)
        {
            if (lpp == null)
            {
                return;
            }
            // CheckColl is called before the null test on win, so it runs for every found entry
            // even when nothing is copied.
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
        /// Child numbers are offset by 100 and 200 so that each child maps to its own Data entry in
        /// GetParam and can be told apart in message 10009. The children get uiTypeProv values 0, 1
        /// and 3.
        /// </summary>
        public check_09(proc_func_const.GroupMediator Mediator, uint NumProverka_ = 0, object drv_ = null)
        {
            base.SetMediator(Mediator);

            win1 = new check_09_пуск(Mediator) { NumProverka = NumProverka_, drv = drv_, uiTypeProv = 0 };
            win2 = new check_09_возврат(Mediator) { NumProverka = NumProverka_ + 100, drv = drv_, uiTypeProv = 1 };
            win3 = new check_09_АПК(Mediator) { NumProverka = NumProverka_ + 200, drv = drv_, uiTypeProv = 3 };
            _Param = new string[300];
            // The children's Content is captured before this window's InitializeComponent is
            // called.
            win1Content = win1.Content;
            win2Content = win2.Content;
            win3Content = win3.Content;

            InitializeComponent();

            sbRetomHFConnect = spButton;
            Uizm = Uout = double.MinValue;
            // tc9_Loaded is called directly so child titles come from the tab headers as soon as
            // the components exist. The handler ignores both of its arguments.
            tc9_Loaded(null, null);

            // Both the bound property and the internal flag start false. The Start_Stop setter
            // also refreshes btnStartStop.
            Start_Stop = boStart_Stop = false;
        }

        /// <summary>
        /// Sets both DialogResult and Result to true before closing the window.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            this.Close();
        }

        /// <summary>
        /// The base class handles every message first. The rest of this method reacts only to
        /// message 10009, which a child sends when its check starts or stops.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // While this window is hidden, messages are handled only by the base class.
            if (!this.IsVisible) { return; }

            // A null oParam1 gives TypeCode.Empty, so it can never match the UInt32 test in case
            // 901.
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
                // check_09_возврат.onStart sends this message with command 901 when it starts and
                // 902 when it stops, carrying its own NumProverka as a uint.
                case 10009:
                    switch (command)
                    {
                        // Leaves enabled only the tab whose child number equals the sender's, and
                        // disables OK and Cancel while that check runs. With x = 109 (base 9),
                        // only Задержка_на_возврат_БИ_ПУСКА stays enabled. A number boxed as any
                        // type other than uint fails the test and changes nothing.
                        case 901:
                            if (types1 == TypeCode.UInt32)
                            {
                                uint x = (uint)oParam1;
                                БИ_пуск.IsEnabled = win1.NumProverka == x;
                                Задержка_на_возврат_БИ_ПУСКА.IsEnabled = win2.NumProverka == x;
                                АПК.IsEnabled = win3.NumProverka == x;
                                btnCancel.IsEnabled = btnOk.IsEnabled = false;
                            }
                            break;
                        case 902:
                            // Re-enables all three tabs and both buttons whichever child sent the
                            // stop.
                            АПК.IsEnabled = БИ_пуск.IsEnabled = Задержка_на_возврат_БИ_ПУСКА.IsEnabled = true;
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
        /// boStopCheck is set first so that a polling loop can end by itself during the 100 ms
        /// Join. Abort follows the Join in either case, and the field is cleared so the next start
        /// creates a new thread.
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
        /// <summary>
        /// Setting the property also refreshes btnStartStop through
        /// proc.UpdateDataFrameworkElement. Assigning _Start_Stop directly skips that refresh.
        /// </summary>
        public bool Start_Stop
        {
            get { return _Start_Stop; }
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
        /// Copies each tab's Header into the matching child's Title. The cast requires each Header
        /// to be a string, or it throws InvalidCastException.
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

            if (АПК != null && win3 != null)
            {
                win3.Title = (string)АПК.Header;
            }
        }

        /// <summary>
        /// Sets boE on only the child whose tab is selected: index 0 maps to win1, 1 to win2 and 2
        /// to win3. check_09_возврат.ReceiveMsg returns early while boE is false, so only the child
        /// on the selected tab reacts to device messages.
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
                if (win3 != null)
                {
                    win3.boE = i == 2 ? true : false;
                }
            }
        }

        /// <summary>
        /// boE is cleared on all children first so that none handles further messages. Each child
        /// then has its thread stopped, gets Cancel = false and is closed.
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
            if (win3 != null)
            {
                win3.boE = false;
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
            if (win3 != null)
            {
                win3.RequestStopAllThread();
                win3.Cancel = false;
                win3.Close();
            }
        }


        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;

    }

    public partial class check_09_возврат : CheckMain
    {
        private const byte iStepMax = 5;
        private double _Uizm;
        private double dFtek;
        private double _Uout;
        private volatile bool StopAutoVGen = true;
        /// <summary>
        /// Time of the latest step. DoCheck compares it with a 20 s limit, and every setup step and
        /// voltage step resets it, so the limit applies to the gap between steps and not to the
        /// whole run.
        /// </summary>
        private DateTime startTime_ = DateTime.Now;
        private int iCountIzm = 2;
        /// <summary>
        /// NaN means no time has been measured. onStart resets it to NaN on each start. When a stop
        /// is triggered with a null sender, a NaN value makes the failure message appear.
        /// </summary>
        private double dTimeIzm = double.NaN;
        /// <summary>
        /// The setter refreshes tbUizm so the shown value follows each assignment.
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

        /// <summary>
        /// Holds the last voltage sent with SendMsg(70, 34). The setter refreshes tbUout.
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

        public check_09_возврат()
        {
            _Param = new string[300];
            InitializeComponent();
            Uizm = Uout = double.MinValue;
        }

        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent and the MinValue markers
        /// come before the mediator is set.
        /// </summary>
        public check_09_возврат(proc_func_const.GroupMediator Mediator) : this()
        {
            base.SetMediator(Mediator);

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
            // boE is set only by the parent's tab selection, so a child on a hidden tab ignores
            // every message after the base call.
            if (!boE) { return; }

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
                // Each 171/76 message advances a ramp of the output voltage. While Uout is above
                // 0.5 and below 8, it adds 0.2 and sends the new value as 70/34. Starting from the
                // 1 set in onStart, the steps are 1.2, 1.4 and so on, reaching 8 after about 35
                // messages.
                case 171:
                    switch (command)
                    {
                        case 76:
                            if (Uout >= 8)
                            {
                                // The iStep test makes this branch run once per start: it moves
                                // iStep from 1 to 2. Later messages with Uout at 8 or more leave
                                // through this break, so the ramp also stops rising.
                                if (iStep != 1) { break; }
                                iStep = 2;
                                // Dispatcher.Invoke runs the block on the window's thread and
                                // waits for it to finish before ReceiveMsg continues.
                                Dispatcher.Invoke(new Action(() =>
                                                      {
                                                          MSec_Param mParam = new MSec_Param
                                                                                       {
                                                                                           bType = 0,
                                                                                           bNumKontakt = 1,
                                                                                           bSost = 3
                                                                                       };
                                                          // Because i is fixed at 2, case 2 always applies.
                                                          // mParam leaves with bSost 0x03, bNumKontakt 1 and
                                                          // bType 1, replacing the initializer's bType 0.
                                                          int i = 2;
                                                          switch (i)
                                                          {
                                                              case 0:
                                                                  mParam.bSost = 0x03;
                                                                  mParam.bNumKontakt = 1;
                                                                  mParam.bType = 0;
                                                                  break;
                                                              case 1:
                                                                  mParam.bSost = 0x03;
                                                                  mParam.bNumKontakt = 2;
                                                                  mParam.bType = 0;
                                                                  break;
                                                              case 2:
                                                                  mParam.bSost = 0x03;
                                                                  mParam.bNumKontakt = 1;
                                                                  mParam.bType = 1;
                                                                  break;
                                                              case 3:
                                                                  mParam.bSost = 0x03;
                                                                  mParam.bNumKontakt = 2;
                                                                  mParam.bType = 1;
                                                                  break;
                                                              case 4:
                                                                  mParam.bType = 3;
                                                                  break;
                                                              case 5:
                                                                  mParam.bType = 4;
                                                                  break;
                                                          }
                                                          // The first setup is sent as 60/113, and startTime_
                                                          // is reset so the watchdog counts from this step.
                                                          SendMsg(60, 113, mParam);
                                                          startTime_ = DateTime.Now;

                                                          MSec_Param mParam1 = new MSec_Param
                                                                                        {
                                                                                            bType = 0,
                                                                                            bNumKontakt = 2,
                                                                                            bSost = 3
                                                                                        };
                                                          // Because x is 0, mParam1 leaves with bSost 0x03,
                                                          // bNumKontakt 1 and bType 0. The initializer's
                                                          // bNumKontakt 2 is replaced before the block is sent
                                                          // as 60/114.
                                                          int x = 0;
                                                          switch (x)
                                                          {
                                                              case 0:
                                                                  mParam1.bSost = 0x03;
                                                                  mParam1.bNumKontakt = 1;
                                                                  mParam1.bType = 0;
                                                                  break;
                                                              case 1:
                                                                  mParam1.bSost = 0x03;
                                                                  mParam1.bNumKontakt = 2;
                                                                  mParam1.bType = 0;
                                                                  break;
                                                          }
                                                          SendMsg(60, 114, mParam1);
                                                          startTime_ = DateTime.Now;

                                                          // After 60/901 the block pauses through
                                                          // proc.ThreadSleep and then switches K1 off with
                                                          // Digital_OUT_K1(false).
                                                          SendMsg(60,901);
                                                          proc.ThreadSleep(500, 50);
                                                          Digital_OUT_K1(false);

                                                      }));
                                break;
                            }
                            if (Uout > 0.5)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Each step raises the voltage by 0.2 and resets
                                        // startTime_, which keeps DoCheck's 20 s timeout from
                                        // firing while the ramp advances.
                                        Uout += 0.2;
                                        SendMsg(70, 34, Uout);
                                        proc.ThreadSleep(50, 50);
                                        startTime_ = DateTime.Now;
                                    }));
                            }
                            break;
                    }
                    break;
                 case 160:
                switch (command)
                    {
                        // измерилось время
                        case 114:
                            // Sets boGetTime so that only the reply that follows is accepted.
                            // Setting boStopCheck ends DoCheck's loop, and 60/115 then asks for
                            // the value.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                SendMsg(10001,1,"измерилось время, запрашиваем");
                                boGetTime = true;
                                boStopCheck = true;
                               SendMsg(60,115);
                            }));
                            break;
                        case 115:
                            
                            // Only a UInt64 payload that arrives while boGetTime is set is used.
                            // boGetTime is cleared before the work, so a second reply is ignored.
                            if (types1 == TypeCode.UInt64)
                            {
                                if (oParam1 != null && boGetTime)
                                {
                                    boGetTime = false;
                                    ulong uiTime = (ulong) oParam1;
                                    Dispatcher.Invoke(new Action(() =>
                                                      {
                                                          // The raw value goes through proc.GetTimeMS, is kept
                                                          // in dTimeIzm and is shown as Param2. onStart(null,
                                                          // null) then toggles into its stop branch, where
                                                          // dTimeIzm is no longer NaN and the failure message
                                                          // is skipped.
                                                          dTimeIzm = proc.GetTimeMS(uiTime);
                                                          Param2 = dTimeIzm.ToString();
                                                          SendMsg(10001,1,string.Format("Check09 изм время {0}", dTimeIzm));
                                                          // boStartCheck is cleared before the stop so that
                                                          // DoCheck cannot also fire its timeout path.
                                                          boStartCheck = false;
                                                          onStart(null, null);
                                                          boStopCheck = true;
                                                      }));
                                }
                            }
                            break;
                        case 902:

                            break;
                    }
                    break;
                case 190:
                    switch (command)
                    {
                        // Reads bits 1 and 2 of the byte payload into D1 and D2. A payload of any
                        // other type leaves bD1 at 0, so both become 0.
                        case 44:
                            if (oParam1 != null)
                            {
                                TypeCode type = Type.GetTypeCode(oParam1.GetType());
                                byte bD1 = 0;
                                if (type == TypeCode.Byte) bD1 = (byte)oParam1;
                                D1 = (byte)proc.GetBit(bD1, 1);
                                D2 = (byte)proc.GetBit(bD1, 2);
                                if (boStart_Stop)
                                {
                                    // boStart_Stop is tested again inside the block because a stop
                                    // may run between queuing the call and its execution. inD1
                                    // then keeps the false set by the stop branch.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (boStart_Stop)
                                        {
                                            inD1.IsChecked = (D1 == 1) ? true : false;
                                        }
                                    }));
                                }
                            }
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
        /// Works as in check_09. This version also runs inside onStart's stop branch, after
        /// boStopCheck is already set.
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
        private double Umin = Constants.MIN_U_GEN_2_DC;
        private double Umax = 15;
        private double Ustep = 1;
        /// <summary>
        /// Watchdog loop run on ThreadCheck until boStopCheck is set. It idles in 20 ms sleeps
        /// while boStartCheck is false. Otherwise it stops the check once more than 20 s have
        /// passed since startTime_.
        /// </summary>
        public void DoCheck()
        {
            const double timeOut = 20;
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50);
                    continue;
                }

                // Elapsed seconds since the last step. A last step 21 s ago exceeds the 20 s limit
                // and ends the check.
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > timeOut)
                {
                    // boGetTime is cleared so that a late 160/115 reply is ignored. The stop runs
                    // with a null sender and no measured time, so onStart shows the failure
                    // message.
                    Dispatcher.Invoke(new Action(() =>
                                          {
                                              boGetTime = false;
                                              onStart(null,null);
                                              boStopCheck = true;
                                          }));
                } 

            }
        }

        /// <summary>
        /// Toggles the check on each call. It is the button handler, and it is also called with a
        /// null sender for internal stops. The null sender is what allows the failure message to
        /// appear.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            // Sends 901 on start and 902 on stop, with NumProverka. check_09 uses this number to
            // lock the other tabs and the OK and Cancel buttons.
            SendMsg(10009, (boStart_Stop) ? 901 : 902, NumProverka);
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            boGetTime = false;
            if (boStart_Stop)
            {
                // The start order resets the result fields, then creates and starts the watchdog
                // thread, then waits for it to be alive before any output is driven.
                SetParamRetom();
                dTimeIzm = double.NaN;
                StopAutoVGen = true;
                iStep = 0;
                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                Param2 = Param3 = "не изм.";
                ThreadCheck.Start();
                double TimeBegWaitThreadRunning = 5;
                DateTime dtStart = DateTime.Now;
                // Loops without sleeping and writes a console line on each pass until the thread
                // reports alive. After 5 s it shows a message box and gives up.
                while (!ThreadCheck.IsAlive)
                {
                    TimeSpan tsWait = DateTime.Now - dtStart;
                    if (tsWait.TotalMilliseconds / 1000.0 > TimeBegWaitThreadRunning)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine(@"Check9 ПВЗУ-Е: Ждём запуска thread ...");
                }

                if (ThreadCheck.IsAlive)
                {
                    // boStartCheck stays false during setup, so DoCheck only idles and its timeout
                    // cannot fire. It turns true only at the end, after iStep = 1 enables the
                    // 171/76 branch.
                    boStartCheck = false;
                    boReadyRead_Ampl = false;
                    boReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;
                    startTime_ = DateTime.Now;
                    Uout = Umin;
                    // The assignment inside the call leaves Uout at 0 after StartOut2, and it is
                    // set to 1 shortly afterwards.
                    StartOut2(250, Uout = 0);
                    Digital_OUT_K1(true);
                   

                    startTime_ = DateTime.Now;

                    Digital_IN_AutoSendDataToComputer(true);

                    SendMsg(90, 42, 50u);
                    

                    // The first voltage, 1, is sent as 70/34. Because 1 is above 0.5, the
                    // following 171/76 messages continue the ramp from it.
                    Uout = 1;
                    SendMsg(70, 34, Uout);
                    startTime_ = DateTime.Now;
                    iStep = 1;
                    boStartCheck = true;
                    StopAutoVGen = false;
                }
                else
                {
                    // If the thread never came alive, the flags are set to stopped and a note is
                    // queued. The nested onStart then flips boStart_Stop back to false and runs
                    // the stop branch, and its null sender with a NaN time shows the failure
                    // message.
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                                                            {
                                                                                SendMsg(10001,1,"проверка не запустилась");
                                                                            }));
                    onStart(null,null);
                }
            }
            else
            {
                // The stop order switches K1 off and clears the flags before stopping the thread.
                // It then turns off the input auto-send and calls StopIn2 and StopOut2.
                Digital_OUT_K1(false);
                iStep = 0;
                boReadyRead_Ampl = false;
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                Digital_IN_AutoSendDataToComputer(false);
                StopIn2();
                StopOut2(1, 15);
                inD1.IsChecked = false;
                // Only internal stops with a null sender and no measured time report failure. A
                // stop from the button, with a non-null sender, never shows this message.
                if (double.IsNaN(dTimeIzm) && sender == null)
                {
                    const string errors = "Проверка прошла не удачно >>> ";
                    const string errorRes = "Контакт D1 не изменил своего состояния";
                    MessageBox.Show(errors + errorRes, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Returns both voltages to the MinValue marker used at construction.
                Uout = Uizm = double.MinValue;
                StopAutoVGen = true;
            }
        }

        /// <summary>
        /// Set when 160/114 arrives and cleared on the first accepted 160/115 reply, on a timeout
        /// and on every onStart. It gates which time reply is taken.
        /// </summary>
        private bool boGetTime = false;

        /// <summary>
        /// Sends the same note that the failed-start path queues.
        /// </summary>
        private void cs()
        {
            SendMsg(10001,1,"проверка не запустилась");
        }
    }
}
