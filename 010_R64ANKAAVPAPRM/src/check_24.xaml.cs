/*
 * Runs an automated test over each checked row of a WPF list. For each row it raises an output
 * level in coarse and then fine steps until input D1 reaches its active state, records the level
 * measured there, sets a fixed 1.44 level and sweeps the frequency around the row's command
 * frequency. The sweep readings are plotted, and the band edges are read from the curve. Control
 * is driven by messages: ReceiveMsg advances the sub-step iStep2 within the current row bStep and
 * sends the next output or reading request. The DoCheck worker thread only re-issues the current
 * sub-step's request after 10 s without a resend. onStart toggles the run, GoNextStep and
 * SetNextStep move between checked rows, and SetStr writes results into eight parameter slots per
 * row, which UpdateLV then copies into the bound row objects.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Collections.Generic;
using proc_func_const;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Windows.Data;
using System.Linq;
using OxyPlot;
using System.Windows.Media;
using FontWeights = System.Windows.FontWeights;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    ///     Логика взаимодействия для check_24.xaml
    /// </summary>
    ///
    public partial class check_24 : CheckMain
    {
        
        #region ----------------- Data -------------------------------------

        /// <summary>
        /// Upper limit on the row index for output changes: once bStep reaches 15, the MSG_OUT1
        /// handler stops the run instead of sending a level.
        /// </summary>
        private const byte iStepMax = 15;

        // !!!!!!! DataUizm DataUizm DataUizm DataUizm DataUizm DataUizm  DataUizm

        private double _Uizm2;

        /// <summary>
        /// Plain stored value with no display refresh, unlike Uizm. The handler for command 80 sets
        /// it to the double.MinValue sentinel when a downward search starts.
        /// </summary>
        public double Uizm2
        {
            get
            {
                return _Uizm2;
            }
            set
            {
                _Uizm2 = value;
            }
        }

        private double _Uizm;

        /// <summary>
        /// Last measured level. double.MinValue means no reading yet, and each set asks
        /// proc.UpdateDataFrameworkElement to refresh tbUizm.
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
        // !!!!! DataFizm DataFizm DataFizm DataFizm DataFizm DataFizm DataFizm

        private double _Fizm;

        /// <summary>
        /// Frequency used by every output command sent from this window. It is backed by _Fizm and
        /// refreshed in tbFout on each set, and the frequency sweep adds Fstep to it per point.
        /// </summary>
        public double Fout
        {
            get
            {
                return _Fizm;
            }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
        }
        // !!!!! DataIizm DataIizm DataIizm DataIizm DataIizm DataIizm DataIizm

        private double _Iizm;

        /// <summary>
        /// Stored without any display refresh. The constructor only resets it to the
        /// double.MinValue sentinel.
        /// </summary>
        public double Iizm
        {
            get { return _Iizm; }
            set {
                _Iizm = value;
            }
        }
        // !!!!! Uout Uout Uout Uout Uout Uout Uout Uout Uout Uout Uout Uout Uout
        private double _Uout;

        /// <summary>
        /// Coarse step: the search starts from 0 and raises Uout by 0.025 per try until D1 is
        /// confirmed active.
        /// </summary>
        private double UstepH = 0.025;
        /// <summary>
        /// Fine step: after a coarse hit the search drops back one coarse step and climbs again by
        /// 0.005.
        /// </summary>
        private double UstepL = 0.005;
        /// <summary>
        /// Umin and Umax bound Uout in the MSG_OUT1 handler. A step that would leave this range
        /// stops the run, and nothing is sent.
        /// </summary>
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        /// <summary>
        /// Current signed step. It is positive for the upward searches and set to -UstepH when
        /// result code 3 arrives under command 80.
        /// </summary>
        private double Ustep = 0.02;
        private double Fmin = Constants.MIN_FREQ_GEN_1;
        private double Fmax = Constants.MAX_FREQ_GEN_1;
        /// <summary>
        /// Frequency sweep increment. SetFout and the sub-step 5 handler replace it with 10 for
        /// rows from 14 on and 5 for earlier rows.
        /// </summary>
        private double Fstep = 1;

        /// <summary>
        /// Requested output level. The MSG_OUT1 handler adds its step payload to this value before
        /// sending, so after a send it holds the level that went out.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }

        // !!!!! dFtek dFtek dFtek dFtek dFtek dFtek dFtek dFtek dFtek dFtek dFtek

        private double dFtek = 0;

        /// <summary>
        /// Counts repeated ADC reads in the command 35 handler. Outside the frequency sweep, four
        /// extra reads are requested before a reading is acted on, and a numeric MSG_OUT1 step
        /// resets the count.
        /// </summary>
        protected byte iCount;

        #endregion

        #region -----  Подсветка активной строки --------------------------

        SolidColorBrush BG_Active_Step = Brushes.Red;

        /// <summary>
        /// BG_tb and FG_tb mark the cells of the value being worked on in the active row. BG_tb_
        /// and FG_tb_ colour the rest of that row in UpdateListView.
        /// </summary>
        SolidColorBrush BG_tb = Brushes.PowderBlue;
        SolidColorBrush BG_tb_ = Brushes.Blue;
        
        SolidColorBrush FG_tb = Brushes.Red;
        SolidColorBrush FG_tb_ = Brushes.Blue;

        #endregion -----  Подсветка активной строки --------------------------  

        /// <summary>
        /// Latest digital input bits, taken from message 190. They are written in that handler
        /// outside the dispatcher and read inside Dispatcher.Invoke blocks, hence volatile.
        /// </summary>
        private volatile byte D1;
        private volatile byte D2;

        private int lStep;
        private double Fверх, Fниз, Fср, Fширина;
        private volatile bool boReady;
        private volatile bool boFirst;
        /// <summary>
        /// Set when a new input sample arrives with message 190. The ring handler clears it after
        /// acting, so sub-step 0 never judges D1 from a sample it has already used.
        /// </summary>
        private bool boSetD;
        private double dUped;
        /// <summary>
        /// Row count passed to the list source in SetParam: one more than CountCommands.
        /// </summary>
        private int TekCountCommands;
        /// <summary>
        /// True right after the fine search restarts one coarse step below the hit. If D1 is
        /// confirmed active while it is still true, the level is stepped down again. A threshold is
        /// therefore accepted only after D1 has been seen inactive since the last step down.
        /// </summary>
        private bool boFirstD;

        public check_24()
        {
            // Computed before InitializeComponent so that SetParam can pass it to AddElements
            // later.
            TekCountCommands = CountCommands + 1;
            // The window is its own DataContext, so XAML bindings resolve against these
            // properties.
            DataContext = this;
            _Param = new string[1700];
            Uout = 1;
            this.InitializeComponent();
            sbRetomHFConnect = spButton;

            lstw.ItemContainerGenerator.StatusChanged += StatusChangedEventHandler;

            // выбрали проверку 24 - сделаем для неё минимальную инициализацию переменных, наиболее часто используемых
            Iizm = Fout = Uizm = double.MinValue;
            // tbUout only exists after InitializeComponent, so this second assignment is the one
            // whose refresh reaches a created text box.
            Uout = 1;
            // Setting bStep to -1 already sets iStep2 to -1 through the bStep setter. The extra
            // assignment only repeats that value.
            bStep = -1;
            iStep2 = -1;
            SetEnableDisableButton();
        }

        /// <summary>
        /// Runs BindConv while the list is generating its item containers and again once generation
        /// has completed.
        /// </summary>
        private void StatusChangedEventHandler(object sender, EventArgs e)
        {

            if (lstw != null)
            {
                // Any other generator status, such as NotStarted, is ignored.
                if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ||
                    lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
            }
        }
 

        #region --------------- Ниже инициализация и обработка сообщений -------------------------------------- 

        public check_24(GroupMediator Mediator) : this()
        {
            // Chains to the parameterless constructor first, so the controls exist before the
            // mediator is registered and the plot axes are configured.
            SetMediator(Mediator);
            
            Start_Stop = boStart_Stop = false;

            oxypGraphAFC_check24.ReesterTypeRecord = (byte)REGIM_WORK_GRAPH.PRM;


            // The axes are touched only when AssertAxes reports them present. Later code always
            // indexes Axes[0] as the level axis and Axes[1] as the frequency axis.
            if (oxypGraphAFC_check24.AssertAxes())
            {
                OxyPlot.Axes.Axis ax0 = oxypGraphAFC_check24.mm.Model.Axes[0];
                ax0.Title = "В";
                ax0.Maximum = 10;

                ax0.Minimum = 0;

                OxyPlot.Axes.Axis ax1 = oxypGraphAFC_check24.mm.Model.Axes[1];
                ax1.Title = "Гц";
                // The initial frequency axis spans 0 to 1 200 000. SetFout and the sub-step 5
                // handler narrow it to the current row's sweep band.
                ax1.Maximum = 1200 * 1000;
                ax1.Minimum = 0;
            }
        }

        /// <summary>
        /// ОК
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both DialogResult and the inherited Result flag before closing, so callers
            // reading either see a positive outcome.
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// Новый блок обработки сообщений. параметр message содержит код отправителя Constants.MsgsCommonArray

        /// </summary>
        /// <param name="message"></param>
        /// <param name="command"></param>
        /// <param name="oParam1"></param>
        /// <param name="oParam2"></param>
        /// <param name="oParam3"></param>
        /// <param name="oParam4"></param>
        /// <param name="oParam5"></param>
        /// <param name="oParam6"></param>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base handler runs for every message. Everything below is skipped while the
            // window is hidden, so hidden windows take no part in a run.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!IsVisible)
                return;

            // typecode1 lets each branch check the payload type before unboxing. A null payload
            // becomes TypeCode.Empty, so the typed casts below are never attempted on it.
            TypeCode typecode1 = (oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType()));

            switch (message)
            {
                // Output request: adds an optional step to Uout and sends the level at the current
                // Fout. Sub-steps, the worker and other handlers call it to move or repeat the
                // output.
                case Constants.Get1_00_UST | Constants.gen1:
                    switch (command)
                    {
                        case (long)Constants.CodeCommand.MSG_OUT1:
                            // The update and send run on the UI thread through Dispatcher.Invoke,
                            // whichever thread delivered the message, because bound properties are
                            // set and onStart may be called.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                double dStep = 0;
                                // A double payload is the step to add and resets both retry
                                // counters. A null or non-double payload adds 0 and simply resends
                                // the current level. Example: Uout 0.30 with payload 0.025 sends
                                // 0.325.
                                if (typecode1 == TypeCode.Double)
                                {
                                    dStep = (double)oParam1;
                                    iCount = bCount = 0;
                                }
                                Uout += dStep;
                                // Leaving the range from Umin to Umax, or reaching row iStepMax,
                                // ends the run: boStopCheck stops the worker and, if the run is
                                // still on, onStart toggles into its stop branch.
                                if (Uout > Umax || Uout < Umin || bStep >= iStepMax)
                                {
                                    boStopCheck = true;
                                    if (boStart_Stop)
                                        onStart(null, null);
                                    return;
                                }
                                boReady = true;
                                // Clearing boReadySend_Gen makes the worker wait a full 10 s
                                // timeout before it resends anything for this sub-step.
                                boReadySend_Gen = false;
                                Out_U_F1_Out1(Fout, Uout, 0);
                            }));
                            break;
                        // Command 80 with result code 3 starts a downward search. Uout is set to
                        // 0.5 + UstepH, and the recursive MSG_OUT1 call adds Ustep = -0.025, so
                        // 0.5 is sent. Any other code or a non-Int32 payload is ignored.
                        case 80:
                            {
                                int iResult = 0;
                                if (typecode1 == TypeCode.Int32)
                                    iResult = (int)oParam1;
                                if (iResult == 3)
                                {
                                    Uizm2 = Uizm = double.MinValue;
                                    Ustep = -UstepH;
                                    Uout = 0.5 + UstepH;
                                    ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, Ustep, null);
                                    // Re-arms the worker's timeout watchdog for this search.
                                    boStartCheck = true;
                                }
                            }
                            break;
                    }
                    break;

                case Constants.Get2_02_RING | Constants.Mega50U:
                    #region Get2_02_RING
                    // Drives the per-row state machine on iStep2. It acts only while the window is
                    // visible, the run is on and a row is active.
                    if (IsVisible && boStart_Stop && bStep >= 0)
                    {
                        switch (command)
                        {
                            // Command 77 advances or repeats the current sub-step. Sub-step 6 has
                            // no case and sub-step 8 does nothing, so 77 is ignored in those
                            // states.
                            case 77:
                                {
                                    switch (iStep2)
                                    {
                                        // Sub-step 0 checks that D1 is idle before the search
                                        // starts.
                                        case 0:
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                // Without a new input sample since the last action,
                                                // the current level is resent and the D1 check waits
                                                // for a later 77.
                                                if (!boSetD)
                                                    ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, null, null);
                                                else // значит считать состояние входов вроде успели
                                                {
                                                    // D1 counts as active when it reads 1 on rows below
                                                    // 14 and 0 on rows from 14 on. At sub-step 0 an
                                                    // active D1 is treated as a wiring problem.
                                                    if ((D1 == 1 && bStep < 14) || (D1 == 0 && bStep >= 14) )
                                                    {
                                                        // The fifth active sample in a row (bCount already
                                                        // 4) stops the run with a message naming the D1
                                                        // state. Earlier ones wait 200 ms, resend the level
                                                        // and clear boSetD so that a new sample is needed.
                                                        if (bCount > 3)
                                                        {
                                                            bCount = 0;
                                                            boStopCheck = true;
                                                            MessageBox.Show(String.Format("D1 {0}, проверьте схему соединения", (D1 == 0 ? "разомкнут" : "замкнут")), "Внимание !!!",
                                                            MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                                            MessageBoxResult.OK);
                                                            onStart(null, null);
                                                        }
                                                        else
                                                        {
                                                            bCount++;
                                                            proc.ThreadSleep(200, 50);
                                                            ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, null, null);
                                                            boSetD = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // D1 is idle: start the coarse upward search at the
                                                        // row's command frequency with Ustep = UstepH. Uout
                                                        // is passed as the step, and since it is 0, level 0
                                                        // is sent.
                                                        iStep2 = 1;
                                                        bCount = 0;
                                                        Ustep = UstepH;
                                                        Uout = 0;
                                                        // When CommandFreq is missing or shorter than bStep
                                                        // + 1, Fout keeps its previous value.
                                                        if (CommandFreq != null && CommandFreq.Length > bStep)
                                                            Fout = CommandFreq[bStep];
                                                        ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, Uout, null);
                                                    }
                                                }
                                            }));
                                            // Cleared again after the Invoke returns, so the next
                                            // decision waits for a new input sample.
                                            boSetD = false;
                                            break;
                                        // Sub-steps 1 (coarse) and 2 (fine) wait 200 ms on the UI
                                        // thread. They then confirm D1 as active only after it has
                                        // read active more than three times in a row.
                                        case 1:
                                        case 2:
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                proc.ThreadSleep(200, 50);
                                            }));
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                if ((D1 == 1 && bStep < 14) || (D1 == 0 && bStep >= 14))
                                                {
                                                    // bCount above 3 means this is the fifth consecutive
                                                    // active reading, so the switch is treated as
                                                    // confirmed.
                                                    if (bCount > 3)
                                                    {
                                                        bCount = 0;
                                                        switch (iStep2)
                                                        {
                                                            // Coarse hit: drop back one coarse step and continue
                                                            // with the fine step. Example: a hit confirmed at
                                                            // 0.350 sets Uout to 0.325, and the call then adds
                                                            // 0.005 and sends 0.330.
                                                            case 1:
                                                                iStep2++;
                                                                Uout -= Ustep;
                                                                Ustep = UstepL;
                                                                ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, Ustep, null);
                                                                boFirstD = true;
                                                                break;
                                                            case 2:
                                                                // On the fine pass, a hit right after a step down
                                                                // (boFirstD still true) is not accepted, and the
                                                                // level is lowered by UstepL again.
                                                                if (boFirstD)
                                                                    ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, -Ustep, null);
                                                                else
                                                                {
                                                                    // Accepted: the watchdog is paused, an ADC reading
                                                                    // is requested, and sub-step 3 stores the reply as
                                                                    // the switch level.
                                                                    boStartCheck = false;
                                                                    SendMsg(Constants.Dev2_01_EXT | Constants.Mega50U,
                                                                        (long)Constants.CodeCommand.SND_DEV2_01_EXT_READ_ADC4_F, null, null);
                                                                    iStep2++;
                                                                }
                                                                break;
                                                        }
                                                        boSetD = false;
                                                    }
                                                    else
                                                    {
                                                        // Not confirmed yet: count this reading and re-enter
                                                        // this handler. That re-entry waits another 200 ms
                                                        // and re-reads D1 without sending anything.
                                                        bCount++;
                                                        boSetD = false;
                                                        ReceiveMsg(Constants.Get2_02_RING | Constants.Mega50U, 77, null, null);
                                                    }
                                                }
                                                else // значит считать состояние входов вроде успели
                                                {
                                                    // D1 is inactive: reset the confirmation count,
                                                    // clear boFirstD and step the level up by the
                                                    // current Ustep.
                                                    bCount = 0;
                                                    boFirstD = false;
                                                    ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, Ustep, null);
                                                }
                                            }));
                                            boSetD = false;
                                            break;
                                        // Sub-step 4 fixes the level at 1.44 for the reading of
                                        // sub-step 5. The zero step sends 1.44 unchanged at the
                                        // current frequency.
                                        case 4:
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                boStartCheck = false;
                                                Uout = 1.44;
                                                Ustep = UstepL;
                                                iStep2++;
                                                ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, 0.0, null);
                                                boStartCheck = true;
                                            }));
                                            break;
                                        // Sub-steps 3 and 5 reset Uizm to the sentinel and request
                                        // a reading. The reply is handled under command 35.
                                        case 3:
                                        case 5:
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                boStartCheck = false;
                                                Uizm = double.MinValue;
                                                SendMsg(Constants.Dev2_01_EXT | Constants.Mega50U,
                                                    (long)Constants.CodeCommand.SND_DEV2_01_EXT_READ_ADC4_F, null, null);
                                                boStartCheck = true;
                                            }));
                                            break;
                                        // Sub-step 7 waits for the sweep output to settle: it
                                        // moves to 8 and requests the reading for the frequency
                                        // just sent.
                                        case 7:
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                boStartCheck = false;
                                                iStep2 = 8;
                                                SendMsg(Constants.Dev2_01_EXT | Constants.Mega50U,
                                                     (long)Constants.CodeCommand.SND_DEV2_01_EXT_READ_ADC4_F, null, null);
                                                boStartCheck = true;
                                            }));
                                            break;
                                        case 8:
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                    #endregion
                    break;

                // Device replies: command 35 carries a measured level, and
                // SND_DEV2_02_RING_READ_IN leads to a further request.
                case Constants.Dev1_02_RING_MEGA50:
                    #region Dev1_02_RING_MEGA50
                    switch (command)
                    {
                        case 35:
                            {
                                if (IsVisible && boStart_Stop && bStep >= 0 && oParam1 != null)
                                {
                                    double dU = double.MinValue;
                                    // A UInt64 payload is turned into a level as the square root
                                    // of the value divided by Constants.DIV_RMS_ADC2. A double
                                    // payload is taken as is, and any other type leaves the
                                    // double.MinValue sentinel.
                                    if (typecode1 == TypeCode.UInt64)
                                    {
                                        ulong iU = (ulong)oParam1;
                                        dU = Math.Sqrt(iU / Constants.DIV_RMS_ADC2);
                                    }
                                    if (typecode1 == TypeCode.Double)
                                        dU = (double)oParam1;

                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        Uizm = dU;

                                        // Outside the sweep, the first four replies each request
                                        // another read, so the fifth reply's value is the one
                                        // used. Sweep readings in sub-steps 7 and 8 are used at
                                        // once.
                                        if (iStep2 != 7 && iStep2 != 8 && iCount <= 3)
                                        {
                                            iCount++;
                                            SendMsg(Constants.Dev2_01_EXT | Constants.Mega50U,
                                                (long)Constants.CodeCommand.SND_DEV2_01_EXT_READ_ADC4_F, null, null);
                                            return;
                                        }

                                        iCount = 0;
                                        switch (iStep2)
                                        {
                                            // Sub-step 3: the level at the D1 switch point is kept
                                            // in Uф_вых_сраб and written in millivolts through
                                            // SetStr code 3, which is slot 6 of the row. Example:
                                            // 0.25 is stored as 250.
                                            case 3:
                                                Uф_вых_сраб = Uizm;
                                                SetStr(bStep, (Uizm * 1000).ToString(), iStep2);
                                                iStep2 = 4;
                                                UpdateLV();
                                                // iStep2 is already 4, so this zero-step resend is
                                                // followed by the 77 that sets the 1.44 level.
                                                ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, 0.0, null);
                                                break;
                                            // Sub-step 5: the level at 1.44 goes to SetStr code 5
                                            // (slot 4) in millivolts, and then the frequency sweep
                                            // is prepared.
                                            case 5:
                                                SetStr(bStep, (Uizm * 1000).ToString(), iStep2);
                                                iStep2 = iStep2 + 1;
                                                UpdateLV();

                                                boStartCheck = false;
                                                // Rows from 14 on sweep ±200 in steps of 10, and
                                                // earlier rows sweep ±70 in steps of 5. Example:
                                                // Fout 3120 on row 3 gives 3050 to 3190, which is 29
                                                // frequencies.
                                                if (bStep >= 14)
                                                {
                                                    Fн1 = Fout - 200;
                                                    Fв1 = Fout + 200;
                                                    Fstep = 10;
                                                }
                                                else
                                                {
                                                    Fн1 = Fout - 70;
                                                    Fв1 = Fout + 70;
                                                    Fstep = 5;
                                                }
                                                if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null && oxypGraphAFC_check24.mm.Model.Axes != null)
                                                {
                                                    // The level axis starts at 0 to 0.2. Each plotted
                                                    // point later switches its maximum to automatic.
                                                    oxypGraphAFC_check24.mm.Model.Axes[0].Maximum = 0.2;
                                                    oxypGraphAFC_check24.mm.Model.Axes[0].Minimum = 0;

                                                    oxypGraphAFC_check24.mm.Model.Axes[1].Maximum = Fв1 + 10;
                                                    oxypGraphAFC_check24.mm.Model.Axes[1].Minimum = Fн1 - 10;
                                                    oxypGraphAFC_check24.ClearPointsAllGraph();

                                                    oxypGraphAFC_check24.mm.Model.RefreshPlot(true);
                                                }
                                                // iStep2 is 6 only while UpdateLV runs above. The
                                                // sweep starts directly in sub-step 7 at the lower
                                                // band edge with level 1.44.
                                                iStep2 = 7;
                                                Fout = Fн1;
                                                Out_U_F1_Out1(Fout, 1.44, 0);
                                                break;
                                            case 8:
                                                {
                                                    // The sweep ends once the next frequency would pass
                                                    // Fв1 by more than half a step. Example: with Fв1 =
                                                    // 3190 and Fstep = 5, the reply at 3185 continues
                                                    // (3190 ≤ 3192.5) and the reply at 3190 finishes
                                                    // (3195 > 3192.5). The finishing reply is not
                                                    // plotted.
                                                    if (Fout + Fstep > Fв1 + (Fstep / 2))
                                                    {
                                                        double dUmax, dНижняя, dВерхняя;

                                                        // Returns the curve's peak level and the lower and
                                                        // upper frequencies where the curve crosses the
                                                        // annotation level. Each stays double.MinValue when
                                                        // it cannot be found.
                                                        CalcParam(out dUmax, out dНижняя, out dВерхняя);

                                                        // The results go to fixed SetStr codes: 4 the peak
                                                        // in millivolts, 0 the lower edge, 8 the upper edge,
                                                        // 1 their midpoint and 6 the peak divided by the
                                                        // switch level. Example: edges 3080 and 3160 give a
                                                        // midpoint of 3120, and a peak of 0.150 over 0.050
                                                        // gives 3.
                                                        SetStr(bStep, (dUmax * 1000).ToString(), 4);
                                                        // The MinValue / 2 tests skip values still at the
                                                        // double.MinValue sentinel, so the old slot contents
                                                        // stay when fewer than two crossings were found.
                                                        if (dНижняя > double.MinValue / 2)
                                                            SetStr(bStep, dНижняя.ToString(), 0);
                                                        if (dВерхняя > double.MinValue / 2)
                                                            SetStr(bStep, dВерхняя.ToString(), 8);
                                                        if (dВерхняя > double.MinValue / 2 && dНижняя > double.MinValue / 2)
                                                            SetStr(bStep, ((dВерхняя + dНижняя) / 2).ToString(), 1);
                                                        if (Uф_вых_сраб > double.MinValue / 2 && dUmax > double.MinValue / 2)
                                                            SetStr(bStep, (dUmax / proc.CheckZero(Uф_вых_сраб)).ToString(), 6);

                                                        UpdateLV();

                                                        // Moves to the next checked row, or ends the run
                                                        // when none remains.
                                                        GoNextStep();
                                                    }
                                                    else
                                                    {
                                                        // Each reading is plotted at its frequency before
                                                        // moving on. Setting Axes[0].Maximum to NaN lets
                                                        // OxyPlot choose the level axis maximum from the
                                                        // data.
                                                        if (oxypGraphAFC_check24 != null && oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null)
                                                        {
                                                            oxypGraphAFC_check24.AddPointToGraph(1, Fout, Uizm);
                                                            oxypGraphAFC_check24.mm.Model.Axes[0].Maximum = double.NaN;
                                                            oxypGraphAFC_check24.mm.Model.RefreshPlot(true);
                                                        }

                                                        // Back to sub-step 7 with the next frequency, again
                                                        // at level 1.44.
                                                        iStep2 = 7;
                                                        Fout = Fout + Fstep;

                                                        Out_U_F1_Out1(Fout, 1.44, 0);
                                                    }
                                                }
                                                break;
                                        }
                                    }));
                                }
                            }
                            break;

                        case (long)Constants.CodeCommand.SND_DEV2_02_RING_READ_IN:
                            {
                                if (IsVisible)
                                {
                                    // The terminal log is queued with BeginInvoke on the
                                    // dispatcher of the thread handling this message, so it does
                                    // not delay the request below.
                                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                    {
                                        SendMsg(Constants.Terminal | Constants.NameTerminal,
                                            (long)Constants.CodeCommand.SND_NAME_MODUL, "запрос данных с оссцил 2", null);
                                    }));

                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        SendMsg(Constants.Dev2_01_EXT | Constants.Mega50U,
                                            (long)Constants.CodeCommand.SND_DEV2_01_EXT_SOURCE_2, null, null);
                                    }));
                                }
                            }
                            break;
                    }
                    #endregion
                    break;

                case 190:
                    // Message 190 with SND_IN_IN1 carries the digital input byte. A non-byte
                    // payload is treated as 0, which makes both inputs read 0.
                    if (command == (long)Constants.CodeCommand.SND_IN_IN1)
                    {
                        if (oParam1 != null)
                        {
                            TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                            byte bDD = 0;

                            if (tc == TypeCode.Byte)
                            {
                                bDD = (byte)oParam1;
                            }

                            // proc.GetBit extracts bits 1 and 2 as D1 and D2, and boSetD marks the
                            // sample as new for the ring handler.
                            D1 = (byte)proc.GetBit(bDD, 1);
                            D2 = (byte)proc.GetBit(bDD, 2);
                            boSetD = true;

                            if (boStart_Stop)
                            {

                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // boStart_Stop is read again inside the Invoke because the run
                                    // may have stopped before the UI thread runs this.
                                    if (boStart_Stop)
                                        inD1.IsChecked = (D1 == 1 ? true : false);

                                    if (boStart_Stop)
                                        inD2.IsChecked = (D2 == 1 ? true : false);
                                }));
                            }
                        }
                    }
                    break;
            }
        }
        #endregion

        public bool AssertGraph(int iSeries)
        {
            // True when the model exists and holds a non-null series at index iSeries. The index
            // is zero-based.
            return oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null &&
                        oxypGraphAFC_check24.mm.Model.Series != null && oxypGraphAFC_check24.mm.Model.Series.Count >= iSeries &&
                        oxypGraphAFC_check24.mm.Model.Series[iSeries] != null;
        }
        /// <summary>
        /// Обновить строку с текущим стробом
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // iNumGraph is one-based. The chosen series gets the title and every other series an
            // empty one. CalcParam and OnAnnotation pick the first series with points and a
            // non-empty title, so this title decides which curve is analysed. Returns 0, or -1
            // when that series does not exist.
            if (AssertGraph(iNumGraph - 1))
            {
                // An empty title becomes the default label. SetNextStep passes two spaces, which
                // is not empty and is kept.
                if (stTitle == String.Empty || stTitle == "")
                    stTitle = "текущий";

                if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null &&
                oxypGraphAFC_check24.mm.Model.Series != null)
                {
                    for (int i = 0; i < oxypGraphAFC_check24.mm.Model.Series.Count; i++)
                    {
                        if (AssertGraph(i))
                        {
                            ((LineSeries)oxypGraphAFC_check24.mm.Model.Series[i]).Title = (iNumGraph - 1 == i) ? stTitle : String.Empty;
                        }
                    }
                }
                return 0;
            }
            else
                return -1;
        }

        #region ------------------------- Обработка графика ------------------------------

        /// <summary>
        /// Band found by OnAnnotation in frequency units: left and right edges, their width and the
        /// centre. All four are double.MinValue when fewer than two crossings exist.
        /// </summary>
        public double dFpolosa_Central, dFpolosa_Left, dFpolosa_Right, dFpolosa;

        /// <summary>
        /// Finds where the analysed curve crosses the horizontal line of annotation 0, which spans
        /// the frequency axis's actual range. The first and last crossings give the edges. Example:
        /// crossings at 3080, 3100 and 3160 give left 3080, right 3160, width 80 and centre 3120.
        /// </summary>
        private void OnAnnotation()
        {
            dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;

            if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null &&
                        oxypGraphAFC_check24.mm.Model.Series != null && oxypGraphAFC_check24.mm.Model.Series.Count > 0)
            {
                // The casts to LineSeries and LineAnnotation can throw. The catch leaves the
                // double.MinValue values set above.
                try
                {
                    LineSeries ls = ((LineSeries)oxypGraphAFC_check24.mm.Model.Series[0]);

                    // The loop leaves ls on the first series with points and a non-empty title. If
                    // none qualifies, ls ends on the last series.
                    foreach (Series s in oxypGraphAFC_check24.mm.Model.Series)
                    {
                        ls = ((LineSeries)s);
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                            break;
                    }



                    if (ls.Points.Count > 0 && oxypGraphAFC_check24.mm.Model.Axes.Count > 1)
                    {
                        ScreenPoint spNext, spPred;
                        // ScreenPoint is used only as an X/Y pair holding data coordinates
                        // (frequency, level), not screen pixels.
                        spPred = new ScreenPoint(ls.Points[0].X, ls.Points[0].Y);
                        //Горизонтальная линия на заданном уровне. Заполняем спиок отрезками
                        if (oxypGraphAFC_check24.mm.Model.Annotations != null && oxypGraphAFC_check24.mm.Model.Annotations.Count > 0)
                        {

                            ScreenPoint spBorder1 = new ScreenPoint(oxypGraphAFC_check24.mm.Model.Axes[1].ActualMinimum,
                                ((LineAnnotation)oxypGraphAFC_check24.mm.Model.Annotations[0]).Y);
                            ScreenPoint spBorder2 = new ScreenPoint(oxypGraphAFC_check24.mm.Model.Axes[1].ActualMaximum,
                                ((LineAnnotation)oxypGraphAFC_check24.mm.Model.Annotations[0]).Y);
                            List<ScreenPoint> lsp = new List<ScreenPoint>();

                            // Each pair of neighbouring points forms one segment tested against
                            // the line with proc.Crossing, so n points give n - 1 tests.
                            for (int j = 1; j < ls.Points.Count; j++)
                            {
                                spNext = new ScreenPoint(ls.Points[j].X, ls.Points[j].Y);
                                ScreenPoint spIntersection;
                                if (proc.Crossing(spPred, spNext, spBorder1, spBorder2, out spIntersection))
                                {
                                    lsp.Add(spIntersection);
                                }
                                spPred = spNext;
                            }

                            // At least two crossings are needed. A curve crossing once or not at
                            // all leaves all four values at the sentinel.
                            if (lsp.Count > 1)
                            {
                                dFpolosa_Left = lsp[0].X;
                                dFpolosa_Right = lsp[lsp.Count - 1].X;
                                dFpolosa = lsp[lsp.Count - 1].X - lsp[0].X;
                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                            }

                            else
                            {
                                dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
                            }
                        }
                    }
                }
                catch (Exception)
                {; }
            }
        }

        /// <summary>
        /// Gets the peak level of the analysed curve, moves annotation 0 to a level derived from
        /// that peak, and reads the band edges through OnAnnotation. All three outputs stay
        /// double.MinValue when there is no model, series or point, or when anything throws.
        /// </summary>
        private void CalcParam(out double U, out double dFн, out double dFв)
        {
            double dNan;
            dFв = dFн = U = dNan = double.MinValue;

            if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null &&
                        oxypGraphAFC_check24.mm.Model.Series != null && oxypGraphAFC_check24.mm.Model.Series.Count > 0)
            {
                try
                {
                    double dAmplMax = 0;
                    double dAmplMin = 0;
                    LineSeries ls = (LineSeries)oxypGraphAFC_check24.mm.Model.Series[0];

                    foreach (Series s in oxypGraphAFC_check24.mm.Model.Series)
                    {
                        ls = ((LineSeries)s);
                        if (ls.Points.Count > 0 && ls.Title != string.Empty)
                            break;
                    }

                    if (ls.Points.Count > 0 && oxypGraphAFC_check24.mm.Model.Axes.Count > 1)
                    {
                        // Scans every point once for the largest and smallest level. Ties move the
                        // result to the later point.
                        dAmplMin = dAmplMax = ls.Points[0].Y;
                        for (int j = 1; j < ls.Points.Count; j++)
                        {
                            if (ls.Points[j].Y >= dAmplMax)
                                dAmplMax = ls.Points[j].Y;
                            if (ls.Points[j].Y <= dAmplMin)
                                dAmplMin = ls.Points[j].Y;
                        }

                        U = dAmplMax;
                        // The peak is converted to a level, 3 is subtracted, and the result is
                        // converted back with different parameters. The band edges are then read
                        // at that level.
                        double dAnnotation = proc.ConvertVTodB(proc.ConvertVTodB(dAmplMax, 6, 75, 1, 400) - 3, 106, 75, 1, 400);
                        ((LineAnnotation)oxypGraphAFC_check24.mm.Model.Annotations[0]).Y = dAnnotation;
                        // The label shows the level with two decimals followed by the level axis
                        // title, which sits as literal text inside the custom numeric format.
                        oxypGraphAFC_check24.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraphAFC_check24.mm.Model.Annotations[0]).Y.ToString((String.Format("0.00 {0}",
                            oxypGraphAFC_check24.mm.Model.Axes[0].Title)));

                        // OnAnnotation must run after the annotation's Y has been set, because it
                        // reads that Y as the crossing level.
                        OnAnnotation();

                        dFв = dFpolosa_Right;
                        dFн = dFpolosa_Left;

                        oxypGraphAFC_check24.mm.Model.RefreshPlot(false);
                    }
                }
                catch (Exception)
                {; }
            }
        }

        #endregion  ------------------------- Обработка графика ------------------------------

        #region ------------------ thread ------------------------------
        /// <summary>
        /// Worker running DoCheck. It is created in onStart and set back to null by
        /// RequestStopAllThread.
        /// </summary>
        private Thread ThreadCheck = null;

        /// <summary>
        /// boStopCheck ends the DoCheck loop. boStartCheck pauses the watchdog while handlers
        /// change the output or a prompt is open.
        /// </summary>
        private volatile bool boStopCheck;
        private volatile bool boStartCheck;

        /// <summary>
        /// Signals the loop, waits up to 100 ms for DoCheck to leave, then aborts the thread.
        /// ThreadCheck is null afterwards in every case.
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
        #endregion ------------------ thread ------------------------------

        /// <summary>
        /// Its setter refreshes btnStartStop. onStart writes _Start_Stop directly and sets the
        /// button's IsChecked itself.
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
        /// <summary>
        /// Связан с _Start_Stop
        /// </summary>
        private bool _Start_Stop;
        /// <summary>
        /// The running flag checked by the message handlers. It is volatile because the worker and
        /// message paths read it outside the UI thread.
        /// </summary>
        private volatile bool boStart_Stop;
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;
        private DateTime startTime_;
        private bool boGetTime;

        private int iCountD;

        /// <summary>
        /// The range from Fн1 to Fв1 is the current row's sweep band. Uф_вых_сраб is the level at
        /// the D1 switch point, which stays double.MinValue until sub-step 3 stores it.
        /// </summary>
        private double Fн1, Fв1, Uф_вых_сраб;

        /// <summary>
        /// Worker loop used as a timeout watchdog. While boStartCheck is set and 10 s have passed
        /// since the last resend, it re-issues the current sub-step's action on the UI thread.
        /// While boStartCheck is clear, it sleeps and keeps moving startTime_, so the 10 s only
        /// count while active.
        /// </summary>
        public void DoCheck()
        {
            double dTimeout = 10.0;
            startTime_ = DateTime.Now;

            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50);
                    startTime_ = DateTime.Now;
                }
                else
                {

                    // This is the only assignment that sets boReadySend_Gen to true, so resends
                    // happen at most about once per 10 s window.
                    if (((DateTime.Now - startTime_).TotalMilliseconds / 1000) > dTimeout)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }

                    if (!boReadySend_Gen)
                    {
                        proc.ThreadSleep(40, 50);
                        continue;
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        boReadySend_Gen = false;
                        // Sub-step 0 resends the level, 1 and 2 step by Ustep, 3 and 5 request a
                        // reading, 4 resets the level to 1.44, 7 moves to 8 and requests a
                        // reading, and 8 steps back to 7 and resends the current frequency.
                        // Sub-step 6 does nothing, and any other value sends both an output and a
                        // reading request.
                        switch (iStep2)
                        {
                           case 0:
                                ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, null, null);
                                break;
                            case 1:
                            case 2:
                                ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, Ustep, null);
                                break;
                            case 3:   
                            case 5:
                                SendMsg(Constants.Dev2_01_EXT | Constants.Mega50U,
                                                      (long)Constants.CodeCommand.SND_DEV2_01_EXT_READ_ADC4_F, null, null);
                                break;
                            case 4:
                                Uout = 1.44;
                                ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, 0.0, null);
                                break;
                            case 7:
                                iStep2++;
                                SendMsg(Constants.Dev2_01_EXT | Constants.Mega50U,
                                                      (long)Constants.CodeCommand.SND_DEV2_01_EXT_READ_ADC4_F, null, null);
                                break;
                            case 8:
                                iStep2--;
                                Uout = 1.44;
                                ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, 0.0, null);
                                break;
                            case 6:
                                break;
                            default:
                                ReceiveMsg(Constants.Get1_00_UST | Constants.gen1, (long)Constants.CodeCommand.MSG_OUT1, 0.0, null);
                                SendMsg(Constants.Dev2_01_EXT | Constants.Mega50U,
                                                   (long)Constants.CodeCommand.SND_DEV2_01_EXT_READ_ADC4_F, null, null);
                                break;
                        }
                        ui32_GenSend++;
                        ui32_MultSendGet++;
                        boReadyRead_Ampl = true;
                        // Restarts the 10 s window after each resend.
                        startTime_ = DateTime.Now;
                    }));
                }
            }
        }
        
        /// <summary>
        /// Counts consecutive D1 samples in the ring handler. A numeric MSG_OUT1 step resets it.
        /// </summary>
        private byte bCount = 0;

        #region ------- обработка шагов проверки -------------

        /// <summary>
        /// Finishes the current row and prepares the next checked one: the watchdog is paused,
        /// SET_GEN1_PERIOD is sent with 200u, the next row is chosen and output restarts at level
        /// 0. When no checked row remains, onStart toggles the run off.
        /// </summary>
        private void GoNextStep()
        {
            boStartCheck = false;
            SendMsg(Constants.Dev2_02_ANY_MEGA50 | Constants.Mega50,
                (long)Constants.CodeCommand.SET_GEN1_PERIOD, 200u, null);
            bStep = SetNextStep(bStep);
            // SetNextStep returns -1 when no checked row follows. An index above 15 is also
            // treated as the end.
            if (bStep < 0 || bStep > 15)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                return;
            }

            // The new row starts at sub-step 0 with a fresh count and the switch level back at the
            // sentinel.
            bCount = 0;
            iStep2 = 0;
            Uout = 0;
            SetFout();
            Uф_вых_сраб = double.MinValue;

            // This first output uses Fкч at level 0. Fout, set by SetFout, holds the row's command
            // frequency for the later sub-steps.
            Out_U_F1_Out1(Fкч, Uout, 0);

            proc.ThreadSleep(20, 50);
        }

        /// <summary>
        /// Finds the first checked row after index b, selects it and sets bStep to it, which resets
        /// iStep2 through the setter. It then shows the wiring prompt for that row. Returns the
        /// index, or -1 when no checked row follows.
        /// </summary>
        private int SetNextStep(int b)
        {
            iStep2 = 0;
            iCountD = 0;
            int Next = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListViewItem item2 = lstw.ItemContainerGenerator.ContainerFromItem(lstw.Items[i]) as ListViewItem;
                    ListParamProverka_Check_24 pp = lstw.Items[i] as ListParamProverka_Check_24;
                    // Rows are matched by list position, and the first checked row with an index
                    // above b is chosen.
                    if (Next < 0 && i > b && pp != null && pp.cbC)
                    {
                        Next = i;
                    }
                }

                bStep = Next;
                lstw.SelectedIndex = Next;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }

            if (Next >= 0)
            {
                SetTitleActiveGraph(1, "  ");

                // boStartCheck is cleared while the modal prompt is open, so the watchdog does not
                // resend in the meantime, and is restored afterwards.
                bool tb = boStartCheck;
                boStartCheck = false;

                // Row 14 has its own wiring, other odd rows use Ф.ВЫХ(1-4)/УВ(1-6), and other even
                // rows use Ф.ВЫХ(1-5)/УВ(1-3). Example: row 3 gets the odd-row text.
                string stmes = (Next == 14)
        ? "Подключите Uнч к Ф3.12(1-3), D1 к УС.ОГР(1-3)"
        : (Next % 2 != 0 ? "Подключите Uнч к Ф.ВЫХ(1-4), D1 к УВ(1-6)" : "Подключите Uнч к Ф.ВЫХ(1-5), D1 к УВ(1-3)");

                if (iStep2 == 0)
                {
                    MessageBoxEx.Show(stmes, "Внимание !!!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk,
                     MessageBoxResult.OK, 2147482647, false);
                }
                boStartCheck = tb;
            }
            else
            { // Ничего не выбрали, после того как что то выбрали
                // With nothing found, the list selects and scrolls to row 1 before clearing the
                // selection, so the view returns near the top.
                iStep2 = -1;
                if (lstw != null)
                {
                    lstw.SelectedIndex = 1;
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.SelectedIndex = -1;
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.UnselectAll();
                }
            }
            return Next;
        }

        #region Обработчик событий при нажатии на кнопку "Старт/Стоп" для запуска/остановки процесса ОБРАБОТКИ ВЫБРАННОЙ ПРОВЕРКИ
        /// <summary>
        /// Toggles the run. Each call flips boStart_Stop and sets the controls and graph for the
        /// new state. The start branch checks for a checked row, starts DoCheck and begins the
        /// first row. The stop branch stops the thread, inputs and outputs and resets the live
        /// values. Fatal conditions call it again to toggle back.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            lstw.IsEnabled = !boStart_Stop;
            Check_Enable(!boStart_Stop);
            ReverseCheck.IsEnabled = !boStart_Stop;

            lStep = 0;
            Fверх = Fниз = Fср = Fширина = double.MinValue;
            iCount = 0;
            bCount = 0;
            //очистим весь граяик
            if (oxypGraphAFC_check24 != null)
            {
                // The graph is shown only while running, and its points and annotation label are
                // cleared on every toggle.
                oxypGraphAFC_check24.Visibility = boStart_Stop? Visibility.Visible : Visibility.Hidden;
                oxypGraphAFC_check24.ClearPointsAllGraph();
                if (oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null)
                {
                    if (oxypGraphAFC_check24.mm.Model.Annotations != null && oxypGraphAFC_check24.mm.Model.Annotations.Count > 0)
                        oxypGraphAFC_check24.mm.Model.Annotations[0].Text = "";
                    oxypGraphAFC_check24.mm.Model.RefreshPlot(true);
                }
            }

            if (boStart_Stop)
            {
                // Выбираем первую строку для проверки
                bStep = SetNextStep(-1);
                // This first SetNextStep only confirms that some row is checked. Its prompt is
                // shown, and bStep is reset to -1 below before the real start.
                if (bStep < 0 || bStep > 15)
                {
                    MessageBox.Show("Не выбраны команды для проверки",
                          "Внимание !!!",
                          MessageBoxButton.OK, MessageBoxImage.Hand);
                    // Passing this as sender makes the stop branch skip StopOut2.
                    onStart(this, null);
                    lstw.SelectedIndex = -1;
                    return;
                }

                SetParamRetom(null);
                lstw.SelectedIndex = -1;

                // Setting bStep to -1 also sets iStep2 to -1 through the setter, which is why
                // iStep2 = 0 is written afterwards.
                bStep = -1;
                iStep2 = 0;

                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();

                double dTimeout = 5.0;
                DateTime dt = DateTime.Now;

                // Busy-waits up to 5 s for the worker to report alive, writing a console line on
                // each pass.
                while (!ThreadCheck.IsAlive)
                {
                    if (((DateTime.Now - dt).TotalMilliseconds / 1000) > dTimeout)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется",
                       "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }
                if (ThreadCheck.IsAlive)   //проверка запущена - работоспособность подтвреждаем!
                {
                    // Every checked row gets "не изм." in all eight slots before measuring starts.
                    ClearLV();

                    boStartCheck = false;

                    Digital_IN_AutoSendDataToComputer(true);
                    StartIn2(1, 0, 0, 0, 3, true);

                    boSetD = false;
                    boFirst = true;

                    Ustep = UstepH;
                    Fout = Fкч;
                    Uout = 0;
                    bCount = 0;
                    // SetNextStep runs again now that the thread is up. The first row's prompt
                    // appears a second time, and this call sets bStep for the run.
                    bStep = SetNextStep(-1);
                            // Rows may have been unchecked while the prompts were open. With none
                            // left, the run is torn down, and the toggle back goes through
                            // BeginInvoke so it runs after this handler returns.
                            if(bStep==-1)
                            {
                                boStartCheck = false;
                                boStopCheck = true;
                                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(Constants.Terminal | Constants.NameTerminal,
                                        (long)Constants.CodeCommand.SND_NAME_MODUL,
                                        "ch24 проверка не запустилась. Нет пунктов для проверки ", null);
                                }));
                                RequestStopAllThread();
                                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    onStart(null, null);

                                    bStep = -1;
                                    iStep2 = -1;
                                    lstw.SelectedIndex = -1;
                                }));
                                return;
                            }

                   // bStep is at least 0 here, so SetFout can index CommandFreq.
                   SetFout();
                    SetEnableDisableButton();
                    // Waits 500 ms, starts output 1 at the row frequency with level 0, then arms
                    // the watchdog.
                    proc.ThreadSleep(500, 50);
                    StartOut1(Fout, Uout, 1, 0, 0);

                    boStartCheck = true;
                }
                else // если всё таки старт проверок не получился - значит остановим их
                {
                    boStartCheck = false;
                    boStopCheck = true;

                    // The start failed because the worker never reported alive: the flags stop the
                    // loop, and the log and toggle back are queued.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SendMsg(Constants.Terminal | Constants.NameTerminal,
                                (long)Constants.CodeCommand.SND_NAME_MODUL,
                                "проверка не запустилась", null);
                        }));

                    RequestStopAllThread();

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        onStart(null, null);

                        bStep = -1;
                        iStep2 = -1;
                        lstw.SelectedIndex = -1;
                    }));
                }
            }

            else // остановка выполнения
            {
                lstw.SelectedIndex = -1;

                // StopOut2 is skipped when onStart calls itself with this as sender.
                if (!Object.Equals(sender, this))
                    StopOut2(1, 15);
                bStep = -1;
                iStep2 = -1;
                SetEnableDisableButton();

                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                StopIn2();
                Digital_IN_AutoSendDataToComputer(false);
                StopOut1();
                inD1.IsChecked = false;
                inD2.IsChecked = false;
                // Every live value returns to the double.MinValue sentinel.
                Uizm = Uф_вых_сраб = Uout = Fout = double.MinValue;

                UpdateListView();
                // Reassigning ItemContainerStyle through null makes WPF apply the style to the row
                // containers again.
                var template = lstw.ItemContainerStyle;
                lstw.ItemContainerStyle = null;
                lstw.ItemContainerStyle = template;

                // Raised by hand because the bStep setter raises no change notification.
                NotifyPropertyChanged("bStep");
            }
        }

        /// <summary>
        /// Takes the row's command frequency, falling back to Fкч when CommandFreq is missing or
        /// too short. It then sets the sweep band and resets the plot axes, points and annotation
        /// text. bStep must not be negative, because CommandFreq[bStep] is read whenever the array
        /// is longer than bStep.
        /// </summary>
        private void SetFout()
        {
            Fout = (CommandFreq != null && CommandFreq.Length > bStep ? CommandFreq[bStep] : Fкч);
            // Example: Fout 3120 on a row below 14 gives the band 3050 to 3190 with step 5, and a
            // frequency axis of 3060 to 3180.
            if (bStep >= 14)
            {
                Fн1 = Fout - 200;
                Fв1 = Fout + 200;
                Fstep = 10;
            }
            else
            {
                Fн1 = Fout - 70;
                Fв1 = Fout + 70;
                Fstep = 5;
            }
            if (oxypGraphAFC_check24 != null && oxypGraphAFC_check24.mm != null && oxypGraphAFC_check24.mm.Model != null && oxypGraphAFC_check24.mm.Model.Axes != null)
            {
                oxypGraphAFC_check24.mm.Model.Axes[0].Maximum = 0.2;
                oxypGraphAFC_check24.mm.Model.Axes[0].Minimum = 0;

                oxypGraphAFC_check24.mm.Model.Axes[1].Maximum = Fв1-10;
                oxypGraphAFC_check24.mm.Model.Axes[1].Minimum = Fн1+10;
                oxypGraphAFC_check24.ClearPointsAllGraph();

                if (oxypGraphAFC_check24.mm.Model.Annotations != null && oxypGraphAFC_check24.mm.Model.Annotations.Count > 0)
                    oxypGraphAFC_check24.mm.Model.Annotations[0].Text = "";

                oxypGraphAFC_check24.mm.Model.RefreshPlot(true);
            }
        }

        #endregion ---- остановка проверки

        #endregion ------- обработка шагов проверки -------------
        #region ---------------- сохранение и загрузка значений

        /// <summary>
        /// Loads stored results into the row objects: the base class takes the data, the list
        /// source is filled from CommandFreq, and each row copies slots 1 + (bNum - 1) * 8 through
        /// 8 + (bNum - 1) * 8 into Col_3 to Col_10. Example: bNum 2 reads slots 9 to 16.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            if (lstw == null)
                return;
            
            // Fкч is fixed at 3120 before AddElements receives CommandFreq. It also serves as the
            // fallback frequency in SetFout.
            Fкч = 3120;
            ANKA_AVPA_PRM_Param_Check_24_R pRM = (ANKA_AVPA_PRM_Param_Check_24_R)this.lstw.DataContext;
            if (pRM != null)
            {
                pRM.AddElements(CommandFreq, TekCountCommands);
                // Null entries in the list source are skipped.
                foreach (ListParamProverka_Check_24 item in pRM.Where(pp => pp != null))
                {
                    item.Col_3 = GetParam((uint)(1 + (item.bNum - 1) * 8));
                    item.Col_4 = GetParam((uint)(2 + (item.bNum - 1) * 8));
                    item.Col_5 = GetParam((uint)(3 + (item.bNum - 1) * 8));
                    item.Col_6 = GetParam((uint)(4 + (item.bNum - 1) * 8));
                    item.Col_7 = GetParam((uint)(5 + (item.bNum - 1) * 8));
                    item.Col_8 = GetParam((uint)(6 + (item.bNum - 1) * 8));
                    item.Col_9 = GetParam((uint)(7 + (item.bNum - 1) * 8));
                    item.Col_10 = GetParam((uint)(8 + (item.bNum - 1) * 8));
                }
            }
        }
        /// <summary>
        /// Обновить представление списка в соответствии с этим классом, то есть выделяется строка с этим бстеп
        /// </summary>
        public void UpdateLV()
        {
            // Copies every row's eight slots into its columns, then recolours the grid. This is
            // how SetStr results become visible.
            if (lstw != null)
            {
                ANKA_AVPA_PRM_Param_Check_24_R pRM = (ANKA_AVPA_PRM_Param_Check_24_R)this.lstw.DataContext;
                if (pRM != null)
                {
                    for(int i = 0; i < pRM.Count; i++)
                    {
                        ListParamProverka_Check_24 item = pRM[i];
                    
                    if (item != null)
                    {
                        item.Col_3 = GetParam((uint)(1 + (item.bNum - 1) * 8));
                        item.Col_4 = GetParam((uint)(2 + (item.bNum - 1) * 8));
                        item.Col_5 = GetParam((uint)(3 + (item.bNum - 1) * 8));
                        item.Col_6 = GetParam((uint)(4 + (item.bNum - 1) * 8));
                        item.Col_7 = GetParam((uint)(5 + (item.bNum - 1) * 8));
                        item.Col_8 = GetParam((uint)(6 + (item.bNum - 1) * 8));
                        item.Col_9 = GetParam((uint)(7 + (item.bNum - 1) * 8));
                        item.Col_10 = GetParam((uint)(8 + (item.bNum - 1) * 8));
                    }
                    }
                }
                UpdateListView();
            }
        }
        /// <summary>
        /// Очистить список данных, перед началом проверки - сброс всех результатов
        /// </summary>
        public void ClearLV()
        {

            // Only checked rows are reset. SetStr addresses rows by list position l, while
            // UpdateLV reads by bNum, so the two agree only when bNum equals the position plus
            // one.
            if (lstw == null)
                return;
            
            ANKA_AVPA_PRM_Param_Check_24_R pRM = (ANKA_AVPA_PRM_Param_Check_24_R)this.lstw.DataContext;
            if (pRM == null)
                return;
            
            for (int l = 0; l < pRM.Count; l++)
            {
                ListParamProverka_Check_24 item = pRM[l];

                    if (item != null && item.cbC)
                    {
                        SetStr(l, "не изм.");
                    }
                }
            UpdateLV();
        }

        private void SetStr(int index, String str,int twoindex = -1)
        {
            // Writes into the row's slots 1 + index * 8 through 8 + index * 8, where index is the
            // zero-based row position. With twoindex -1, all eight slots get str.
            if (twoindex == -1)
            {
                SetParam((uint)(1 + index * 8), str);
                SetParam((uint)(2 + index * 8), str);
                SetParam((uint)(3 + index * 8), str);
                SetParam((uint)(4 + index * 8), str);
                SetParam((uint)(5 + index * 8), str);
                SetParam((uint)(6 + index * 8), str);
                SetParam((uint)(7 + index * 8), str);
                SetParam((uint)(8 + index * 8), str);
            }
            else
            {
                // A single slot is chosen by code: 0 to slot 1, 1 to 2, 8 to 3, 5 to 4, 4 to 5, 3
                // to 6, 6 to 7 and 7 to 8. Any other code, including 2, writes nothing. Example:
                // index 2 with code 8 writes slot 19.
                switch (twoindex)
                {
                    case 00:
                        SetParam((uint)(1 + index * 8), str);
                        break;
                    case 01:
                        SetParam((uint)(2 + index * 8), str);
                        break;
                    case 03:
                        SetParam((uint)(6 + index * 8), str);
                        break;
                    case 04:
                        SetParam((uint)(5 + index * 8), str);
                        break;
                    case 05:
                        SetParam((uint)(4 + index * 8), str);
                        break;
                    case 06:
                        SetParam((uint)(7 + index * 8), str);
                        break;
                    case 07:
                        SetParam((uint)(8 + index * 8), str);
                        break;
                    case 8:
                        SetParam((uint)(3 + index * 8), str);
                        break;
                }
            }
        }

        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            // Reverse of SetParam: every row's Col_3 to Col_10 goes back into its slots by bNum
            // before the base class builds the result, so the current column values are what it
            // returns.
            if (lstw != null)
            {

                ANKA_AVPA_PRM_Param_Check_24_R pRM = (ANKA_AVPA_PRM_Param_Check_24_R)this.lstw.DataContext;
                if (pRM != null)
                {
                    foreach (ListParamProverka_Check_24 item in pRM.Where(pp => pp != null))
                                {
                        SetParam((uint)(1 + (item.bNum - 1) * 8), item.Col_3);
                        SetParam((uint)(2 + (item.bNum - 1) * 8), item.Col_4);
                        SetParam((uint)(3 + (item.bNum - 1) * 8), item.Col_5);
                        SetParam((uint)(4 + (item.bNum - 1) * 8), item.Col_6);
                        SetParam((uint)(5 + (item.bNum - 1) * 8), item.Col_7);
                        SetParam((uint)(6 + (item.bNum - 1) * 8), item.Col_8);
                        SetParam((uint)(7 + (item.bNum - 1) * 8), item.Col_9);
                        SetParam((uint)(8 + (item.bNum - 1) * 8), item.Col_10);
                    }
                }
            }

            return base.GetParam();
        }
        #endregion --------------

        #region  ---------------------------------- Руль List и Руль table ----------------------
        /// <summary>
        /// Depth-first walk over the visual tree with an explicit stack, starting with root itself.
        /// It returns the element named name after skipping bSkip earlier matches, or null.
        /// Children are pushed in index order and popped in reverse, so later children are met
        /// first.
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
        /// Same walk without skipping: returns the first match or null.
        /// </summary>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();

                if (current.Name == name)
                    return current;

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
        /// Same walk over TextBoxes named name. The first _bStep_ matches are made transparent, and
        /// because the counter then stays at 0, every later match is painted light green. The last
        /// painted box is returned, or null when too few matches exist. Matches that are not
        /// TextBoxes are ignored.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement frame = null;
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();

                if (current.Name == name)
                {
                    TextBox mytb = current as TextBox;
                    if (mytb != null)
                    {
                        if (_bStep_ == 0)
                        {
                            frame = current;
                            mytb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            mytb.Background = Brushes.Transparent;
                            _bStep_--;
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
            return frame;
        }
        private void BindConv()
        {
        }
        /// <summary>
        /// Replaces tb's Text binding with a copy that differs only in ConverterParameter. Path,
        /// Converter, ElementName, Mode, UpdateSourceTrigger and FallbackValue are carried over,
        /// and other settings are not. Does nothing when tb is null or has no Text binding.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if(tb==null)return;
            Binding binding4 = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (binding4 == null) return;
            Binding binding5 = new Binding()
            {
                Path = binding4.Path,
                Converter = binding4.Converter,
                ConverterParameter = convParam,
                ElementName = binding4.ElementName,
                Mode = binding4.Mode,
                UpdateSourceTrigger = binding4.UpdateSourceTrigger,
                FallbackValue = binding4.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, (BindingBase)binding5);
        }
        /// <summary>
        /// Recolours the eight "tb" boxes of each row. Rows whose container has not been generated
        /// are skipped, because ContainerFromIndex returns null for them.
        /// </summary>
        private void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        // x8 is the first "tb" met by FindByName's walk and x1 the eighth. A row
                        // with fewer boxes leaves some of them null.
                        TextBox x1 = FindByName("tb", item, 7) as TextBox;
                        TextBox x2 = FindByName("tb", item, 6) as TextBox;
                        TextBox x3 = FindByName("tb", item, 5) as TextBox;
                        TextBox x4 = FindByName("tb", item, 4) as TextBox;
                        TextBox x5 = FindByName("tb", item, 3) as TextBox;
                        TextBox x6 = FindByName("tb", item, 2) as TextBox;
                        TextBox x7 = FindByName("tb", item, 1) as TextBox;
                        TextBox x8 = FindByName("tb", item, 0) as TextBox;
                        Brush bb1 = Brushes.White;
                        Brush bb2 = Brushes.White;
                        Brush bb3 = Brushes.White;
                        Brush bb4 = Brushes.White;
                        Brush bb5 = Brushes.White;
                        Brush bb6 = Brushes.White;
                        Brush bb7 = Brushes.White;
                        Brush bb8 = Brushes.White;

                        Brush fb1 = Brushes.Black;
                        Brush fb2 = Brushes.Black;
                        Brush fb3 = Brushes.Black;
                        Brush fb4 = Brushes.Black;
                        Brush fb5 = Brushes.Black;
                        Brush fb6 = Brushes.Black;
                        Brush fb7 = Brushes.Black;
                        Brush fb8 = Brushes.Black;


                        FontWeight fw1 = FontWeights.Normal;
                        FontWeight fw2 = FontWeights.Normal;
                        FontWeight fw3 = FontWeights.Normal;
                        FontWeight fw4 = FontWeights.Normal;
                        FontWeight fw5 = FontWeights.Normal;
                        FontWeight fw6 = FontWeights.Normal;
                        FontWeight fw7 = FontWeights.Normal;
                        FontWeight fw8 = FontWeights.Normal;

                        // Only the row equal to bStep is highlighted. With bStep -1, every row
                        // stays white on black.
                        if (i == bStep)
                        {
                            bb1 = BG_tb_;
                            fb1 = FG_tb_;
                            bb2 = BG_tb_;
                            fb2 = FG_tb_;
                            bb3 = BG_tb_;
                            fb3 = FG_tb_;
                            bb4 = BG_tb_;
                            fb4 = FG_tb_;
                            bb5 = BG_tb_;
                            fb5 = FG_tb_;
                            bb6 = BG_tb_;
                            fb6 = FG_tb_;
                            bb7 = BG_tb_;
                            fb7 = FG_tb_;
                            bb8 = BG_tb_;
                            fb8 = FG_tb_;
                            // выделить текущую запись (цвет, шрифт, состояние)
                            switch (iStep2)
                            {
                                // Sub-steps 1 to 3 mark x6, 4 and 5 mark x4, 6 marks x8, and 7 and
                                // 8 mark x1, x2, x3, x5 and x7. Other values leave only the row
                                // colour.
                                case 1:
                                case 2:
                                case 3:
                                    fw6 = FontWeights.Bold;
                                    bb6 = BG_tb;
                                    fb6 = FG_tb;
                                    break;
                                case 4:
                                case 5:
                                    fw4 = FontWeights.Bold;
                                    bb4 = BG_tb;
                                    fb4 = FG_tb;
                                    break;
                                case 6:
                                    fw8 = FontWeights.Bold;
                                    bb8 = BG_tb;
                                    fb8 = FG_tb;
                                    break;
                                case 7:
                                case 8:
                                    fw1 = FontWeights.Bold;
                                    bb1 = BG_tb;
                                    fb1 = FG_tb;
                                    fw2 = FontWeights.Bold;
                                    bb2 = BG_tb;
                                    fb2 = FG_tb;
                                    fw3 = FontWeights.Bold;
                                    bb3 = BG_tb;
                                    fb3 = FG_tb;
                                    fw5 = FontWeights.Bold;
                                    bb5 = BG_tb;
                                    fb5 = FG_tb;
                                    fw7 = FontWeights.Bold;
                                    bb7 = BG_tb;
                                    fb7 = FG_tb;
                                    break;
                            }
                        }

                        SetParamElement(x1, bb1, fb1, fw1);
                        SetParamElement(x2, bb2, fb2, fw2);
                        SetParamElement(x3, bb3, fb3, fw3);
                        SetParamElement(x4, bb4, fb4, fw4);
                        SetParamElement(x5, bb5, fb5, fw5);
                        SetParamElement(x6, bb6, fb6, fw6);
                        SetParamElement(x7, bb7, fb7, fw7);
                        SetParamElement(x8, bb8, fb8, fw8);
                    }
                }
            }
        }
        /// <summary>
        /// Applies the style to one box and skips null boxes, so rows with fewer matches are still
        /// handled.
        /// </summary>
        private void SetParamElement(TextBox tb, Brush tb_bg, Brush tb_fg, FontWeight tb_fw)
        {
            if (tb == null) return;
            tb.FontWeight = tb_fw;
            tb.Background = tb_bg;
            tb.Foreground = tb_fg;
            proc.UpdateDataFrameworkElement(tb);
        }

        #endregion ------------  Руль List ----------------------

        #region ----  состояния кнопок остальных элементов управления ----
        private void SetEnableDisableButton()
        {
            // Ok and Cancel are enabled only when no row is active and no run is on.
            bool t1 = true;
            bool t2 = true;
            if (bStep >= 0 || boStart_Stop)
            {
                t1 = false;
                t2 = false;
            }

            btnOk.IsEnabled = t1;
            btnCancel.IsEnabled = t2;
        }

        #endregion ----  состояния кнопок остальных элементов управления

        #region ----------------- обработчики элементов управления , типо кнпки ОК СОХРАНИТЬ секвенции mm_... и тд -----------------------------------

        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Steps down only from a positive index. The bStep setter then restarts iStep2 at 0.
            if (bStep > 0)
                bStep--;
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Steps up to at most 3, which is the highest index handled by onSave and rb_Set.
            if (bStep < 3)
                bStep++;
            SetEnableDisableButton();
        }

        /// <summary>
        /// измерение случайной проверки проходят все в любом случае!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            double dU = double.MinValue;
            double dmW = double.MinValue;
            // dU is Uizm squared divided by 75, and dmW is 10·log10(1000·dU), with proc.CheckZero
            // guarding the argument. Example: Uizm 0.775 gives dU ≈ 0.008008 and dmW ≈ 9.04.
            dU = Uizm * Uizm / 75;
            dmW = 10 * Math.Log10(1000*proc.CheckZero(dU));
            // Row 0 saves nothing. Rows 1 to 3 write frequency, level, dU and dmW into
            // Param1/4/5/6, Param7/10/11/12 or Param13/16/17/18, six apart. Any other row only
            // refreshes the list.
            switch (bStep)
            {
                case 0:
                    return;
                case 1:
                    Param1 = Fout.ToString();
                    Param4 = Uizm.ToString();
                    Param5 = dU.ToString();
                    Param6 = dmW.ToString();
                    break;
                case 2:
                    Param7 = Fout.ToString();
                    Param10 = Uizm.ToString();
                    Param11 = dU.ToString();
                    Param12 = dmW.ToString();
                    break;
                case 3:
                    Param13 = Fout.ToString();
                    Param16 = Uizm.ToString();
                    Param17 = dU.ToString();
                    Param18 = dmW.ToString();
                    break;
            }
            UpdateLV();
        }

        #endregion ----------------- обработчики элементов управления -----------------------------------
        #region ---------  Работа с rb (радиобатонами)  -------------

        /// <summary>
        /// Связан с _iStep2 - переход по вкладкам 
        /// </summary>
        public int iStep2
        {
            // Every assignment recolours the grid through UpdateListView, so iStep2 must only be
            // changed on the UI thread.
            get { return _iStep2; }
            set
            {
                _iStep2 = value;
                UpdateListView();
            }
        }

        private int _iStep2;

        public int bStep
        {
            get { return _bStep; }
            set
            {
                // Setting bStep restarts the sub-step: 0 for a row and -1 for none. When both
                // change, iStep2 must be assigned after bStep.
                _bStep = value;
                if (_bStep >= 0)
                    iStep2 = 0;
                else
                    iStep2 = -1;
            }
        }
        /// <summary>
        /// переключение xaml вкладок
        /// </summary>
        private int _bStep;

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Mirrors bStep 0 to 3 on rb0 to rb3. Any other value, including -1, checks rb0.
        /// </summary>
        private void rb_Set()
        {
            bool b0 = false;
            bool b1 = false;
            bool b2 = false;
            bool b3 = false;
            switch (bStep)
            {
                case 0:
                    b0 = true;
                    break;
                case 1:
                    b1 = true;
                    break;
                case 2:
                    b2 = true;
                    break;
                case 3:
                    b3 = true;
                    break;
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

        #endregion ---------  Работа с rb (радиобатонами) END -------------

        private void win_Check_24_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }
        /// <summary>
        /// Enables or disables the "cb" check box in each generated row. onStart passes the inverse
        /// of the run flag, so the boxes are locked while a run is on.
        /// </summary>
        private void Check_Enable(bool Enable = true)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_Check_24 oj = lstw.Items[i] as ListParamProverka_Check_24;
                    if (item != null)
                    {
                        CheckBox x1 = FindByName("cb", item) as CheckBox;
                        if (x1 != null)
                        {
                            x1.IsEnabled = Enable;
                            proc.UpdateDataFrameworkElement(x1);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        /// <summary>
        /// Inverts cbC on every row object, including rows without a generated container, then
        /// refreshes the check boxes that are visible.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_Check_24 oj = lstw.Items[i] as ListParamProverka_Check_24;
                    if (oj != null)
                        oj.cbC = !oj.cbC;
                    if (item != null)
                    {
                        CheckBox x1 = FindByName("cb", item) as CheckBox;
                        if (x1 != null)
                        {
                            proc.UpdateDataFrameworkElement(x1);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
