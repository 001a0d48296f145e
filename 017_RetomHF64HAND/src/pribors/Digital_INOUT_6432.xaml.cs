/*
 * Drives a window that polls a device on a background thread, sends it two 16-bit output masks and
 * logs its activity through SendMsg(10001, 1, text). btnOn starts the DoCicle thread and waits
 * until it is alive before letting it poll. The loop then, every half second, sends four requests
 * (90 with 98–101) on the UI thread. btnOff stops and aborts it. The three cycle flags are written
 * on the UI thread and read by the worker. ReceiveMsg turns reply 106/996 into a text line, and
 * btnOnOff_K packs 32 toggles into commands 90/40 and 90/41.
 */
using DrvRetHF64;
using proc_func_const;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace RetomHF64_HAND.pribors
{
    public partial class Digital_INOUT_6432 : WindowPribor
    {
        public byte iCheckU;
        public byte iCheckR;
        public byte iCheckInfo;

        /// <summary>
        /// boStop_Cicle ends the DoCicle loop, boStart_Cicle lets it poll instead of idling, and
        /// boStart_Stop_Cicle is checked on the UI thread just before each poll is sent.
        /// </summary>
        private bool boStart_Stop_Cicle = false;
        private bool boStop_Cicle = false;
        private bool boStart_Cicle = false;
        private Thread ThreadCicle;
        /// <summary>
        /// Incremented once per polling pass in DoCicle, so with the 0.5 s step it grows by about
        /// two per second while polling runs.
        /// </summary>
        private long lCountDataEth_Packet = 0;
        private int iCountEthErr = 0;
        //=====================================================
        protected void InitComponent()
        {
        }
        public Digital_INOUT_6432(proc_func_const.GroupMediator Mediator = null) : base()
        {

            InitializeComponent();
            // Points the base class field at this window's own element from the XAML, so it must
            // run after InitializeComponent has created the element.
            this.lbRetomHFConnect = this.lpRetomHFConnect;
            //3 Установить интерфейс
            SetMediator(Mediator);

            // Инициализировать компоненты.
            InitComponent();  // Инициализировать компоненты.

        }
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            string sDebugMessage;
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // The base class handles every message first; only the pair message 106, command 996
            // gets extra handling here.
            if (message == 106 && command == 996)
            {
                byte iNpp_1 = 0; byte iNpp_2 = 0; byte iNpp_3 = 0;
                // Each parameter counts only if it is a boxed byte; null or any other type leaves
                // 0, so (3, null, "x") is logged as "3 0 0".
                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte) iNpp_1 = (byte)oParam1;
                if (oParam2 != null && Type.GetTypeCode(oParam2.GetType()) == TypeCode.Byte) iNpp_2 = (byte)oParam2;
                if (oParam3 != null && Type.GetTypeCode(oParam3.GetType()) == TypeCode.Byte) iNpp_3 = (byte)oParam3;
                string st1;
                sDebugMessage = $"Цифр входы {iNpp_1} {iNpp_2} {iNpp_3}";
                Console.WriteLine(sDebugMessage);
                st1 = sDebugMessage;
                // Queues the log call to the window's dispatcher instead of calling it here, so
                // the text reaches SendMsg on the UI thread.
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    SendMsg(10001, 1, st1);
                }));
            }

        }
        private void onCheck(object sender, RoutedEventArgs e)
        {

        }
        private void onClickGetData_U(object sender, RoutedEventArgs e)
        {

            // Only queues a log line; nothing is sent to the device from this handler.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
            {
                SendMsg(10001, 1, ("Изм 1 запрос на данные"), null, null, null, null, null);

            }));
        }
        private void onClickGetData_Send(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
            {
                SendMsg(10001, 1, ("Изм 1 Готовим тестовую посылку"), null, null, null, null, null);
            }));
            // Both lines are queued at the same priority on the same dispatcher, so "Готовим" is
            // always logged before "Готова".
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
            {
                SendMsg(10001, 1, ("Изм 1 Готова тестовая посылка"), null, null, null, null, null);
            }));
        }

        private void btnOn(object sender, RoutedEventArgs e)
        {
            // Set before the thread starts; btnOff clears it again, and btnOnOff_K also overwrites
            // it.
            boStart = true;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
            {
                SendMsg(10001, 1, ("СТАРТ цифр вх/вых 6432"), null, null, null, null, null);
            }));

            boStart_Stop_Cicle = true;

            if (boStart_Stop_Cicle)
            {

                // Both flags are cleared before the thread starts, so the new DoCicle idles in 10
                // ms sleeps instead of exiting or polling until this method decides below.
                boStart_Cicle = boStop_Cicle = false;
                ThreadCicle = new Thread(new ThreadStart(this.DoCicle));
                ThreadCicle.Start();
                Console.WriteLine("6432: Starting worker thread ...");
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate
                {
                    SendMsg(10001, 1, ("СТАРТ цикл опроса 6432"), null, null, null, null, null);
                }));

                double dMaxWaitInterval = 5; // секунды
                DateTime DTnow = DateTime.Now;
                // Busy-waits on the UI thread. Elapsed milliseconds are divided by 1000 and
                // compared with 5, so after 5200 ms the test reads 5.2 > 5 and the message box is
                // shown.
                while (!ThreadCicle.IsAlive)// ждём_запуска_потока -----------------------------------------------
                {
                    if (((DateTime.Now - DTnow).TotalMilliseconds / 1000) > dMaxWaitInterval)
                    {
                        MessageBox.Show("Поток Circle не запустился", "Внимание !!!",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                        // -1 marks the timeout, and the two assignments after the loop read it.
                        dMaxWaitInterval = -1; break;
                    }
                    else
                        Console.WriteLine("6432: Ждём запуска worker thread listen port SD_Work.Port...");
                }// ждём_запуска_потока -------------------------------------------------------------------------
                // A successful start sets boStart_Cicle so the worker begins polling. A timeout
                // sets boStop_Cicle instead, so a late-starting thread exits at once.
                boStart_Cicle = (dMaxWaitInterval > 0);
                boStop_Cicle = (dMaxWaitInterval < 0);

            }


        }// btnOn -------------------------------------------------------------------------------
        // остановка прибора при сбое при загрузке 
        public override bool btnOffPribor()
        {
            btnOff(null, null);
            return true;

        }// btnOffPribor ---------------------------------------------------------------------------
        private void btnOff(object sender, RoutedEventArgs e)
        {
            boStart = false;
            boStart_Stop_Cicle = false;
            // Setting boStop_Cicle before the Join lets DoCicle leave its loop at its next check,
            // which comes after at most one 0.5 s sleep.
            boStop_Cicle = true;
            boStart_Cicle = false;
            // Invoke rather than BeginInvoke, so the stop line is logged before the thread is
            // joined.
            Dispatcher.CurrentDispatcher.Invoke(new Action(delegate
            { SendMsg(10001, 1, ("СТОП цикл опроса 6432"), null, null, null, null, null); }));
            if (ThreadCicle != null)
            {
                // Waits at most one second for DoCicle to finish, then aborts the thread whether
                // or not it ended, and drops the reference.
                ThreadCicle.Join(1000);

                ThreadCicle.Abort();
                ThreadCicle = null;
            }
            // Collecting, waiting for finalizers and collecting again also reclaims objects that
            // were held alive only until their finalizers ran.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

        }// btnOff ---------------------------------------------------------------------------------
        /// <summary>
        /// Worker loop started by btnOn: it runs until boStop_Cicle is set, idling while
        /// boStart_Cicle is false, and otherwise sleeps one step and then polls through the UI
        /// thread.
        /// </summary>
        private void DoCicle()
        {
            // Step in seconds, turned into milliseconds for the sleep: (int)(0.5 * 1000) = 500 ms
            // between polls.
            double dStepCicle = 0.5;

            while (!boStop_Cicle)
            {
                if (!boStart_Cicle)
                    proc.ThreadSleep(10);
                else
                {
                    lCountDataEth_Packet++;
                    // Используется задержка без полного зависания программы
                    proc.ThreadSleep((int)(dStepCicle * 1000));

                    // Делегат – это действие над элементом формы.
                    Dispatcher.Invoke(new Action(delegate
                    {
                        // Checked again on the UI thread after the sleep, so polls stop once
                        // btnOff has cleared the flag, even if the worker is still in its loop.
                        if (boStart_Stop_Cicle)
                        {
                            // Inside the outer Invoke the current dispatcher is the UI one, so
                            // this log call runs synchronously before the four requests.
                            Dispatcher.CurrentDispatcher.Invoke(new Action(delegate
                            {
                                SendMsg(10001, 1, "опроса цифр вх 64/32");
                            }));
                            // The four requests 98, 99, 100 and 101 go out in this order on every
                            // pass.
                            SendMsg(90, 98, null);
                            SendMsg(90, 99, null);
                            SendMsg(90, 100, null);
                            SendMsg(90, 101, null);
                        }
                    }));
                }
            }


            Dispatcher.Invoke(new Action(delegate // Делегат – это действие над элементом формы.
            {
            }));


        } // do_Cicle()
        private void btnOnOff_K(object sender, RoutedEventArgs e)
        {
            // KK1 collects toggles K1–K16 and KK2 toggles K17–K32, each at positions 1 to 16
            // passed to proc.SetBit.
            ushort KK1 = 0;
            ushort KK2 = 0;
            // A null IsChecked (indeterminate toggle) is treated like unchecked and sets no bit.
            if (btnOnOff_K1.IsChecked != null) if ((bool)btnOnOff_K1.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 1);
            if (btnOnOff_K2.IsChecked != null) if ((bool)btnOnOff_K2.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 2);
            if (btnOnOff_K3.IsChecked != null) if ((bool)btnOnOff_K3.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 3);
            if (btnOnOff_K4.IsChecked != null) if ((bool)btnOnOff_K4.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 4);
            if (btnOnOff_K5.IsChecked != null) if ((bool)btnOnOff_K5.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 5);
            if (btnOnOff_K6.IsChecked != null) if ((bool)btnOnOff_K6.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 6);
            if (btnOnOff_K7.IsChecked != null) if ((bool)btnOnOff_K7.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 7);
            if (btnOnOff_K8.IsChecked != null) if ((bool)btnOnOff_K8.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 8);
            if (btnOnOff_K9.IsChecked != null) if ((bool)btnOnOff_K9.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 9);
            if (btnOnOff_K10.IsChecked != null) if ((bool)btnOnOff_K10.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 10);
            if (btnOnOff_K11.IsChecked != null) if ((bool)btnOnOff_K11.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 11);
            if (btnOnOff_K12.IsChecked != null) if ((bool)btnOnOff_K12.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 12);
            if (btnOnOff_K13.IsChecked != null) if ((bool)btnOnOff_K13.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 13);
            if (btnOnOff_K14.IsChecked != null) if ((bool)btnOnOff_K14.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 14);
            if (btnOnOff_K15.IsChecked != null) if ((bool)btnOnOff_K15.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 15);
            if (btnOnOff_K16.IsChecked != null) if ((bool)btnOnOff_K16.IsChecked) KK1 = (ushort)proc.SetBit(KK1, 16);
            if (btnOnOff_K17.IsChecked != null) if ((bool)btnOnOff_K17.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 1);
            if (btnOnOff_K18.IsChecked != null) if ((bool)btnOnOff_K18.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 2);
            if (btnOnOff_K19.IsChecked != null) if ((bool)btnOnOff_K19.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 3);
            if (btnOnOff_K20.IsChecked != null) if ((bool)btnOnOff_K20.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 4);
            if (btnOnOff_K21.IsChecked != null) if ((bool)btnOnOff_K21.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 5);
            if (btnOnOff_K22.IsChecked != null) if ((bool)btnOnOff_K22.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 6);
            if (btnOnOff_K23.IsChecked != null) if ((bool)btnOnOff_K23.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 7);
            if (btnOnOff_K24.IsChecked != null) if ((bool)btnOnOff_K24.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 8);
            if (btnOnOff_K25.IsChecked != null) if ((bool)btnOnOff_K25.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 9);
            if (btnOnOff_K26.IsChecked != null) if ((bool)btnOnOff_K26.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 10);
            if (btnOnOff_K27.IsChecked != null) if ((bool)btnOnOff_K27.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 11);
            if (btnOnOff_K28.IsChecked != null) if ((bool)btnOnOff_K28.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 12);
            if (btnOnOff_K29.IsChecked != null) if ((bool)btnOnOff_K29.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 13);
            if (btnOnOff_K30.IsChecked != null) if ((bool)btnOnOff_K30.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 14);
            if (btnOnOff_K31.IsChecked != null) if ((bool)btnOnOff_K31.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 15);
            if (btnOnOff_K32.IsChecked != null) if ((bool)btnOnOff_K32.IsChecked) KK2 = (ushort)proc.SetBit(KK2, 16);

            // True only when both masks are non-zero; with only K1 checked, KK2 stays 0 and
            // boStart becomes false.
            boStart = KK1 != 0 && KK2 != 0 ? true : false;
            // Both masks are sent every time, including all-zero masks when no toggle is checked.
            SendMsg(90, 40, (ushort)KK1);
            SendMsg(90, 41, (ushort)KK2);

        }//btnOnOff_K
        public override System.Windows.Rect GetRect()
        {
            // The window rectangle is read from the WP_KONTAKT_OUT setting that SavePos writes.
            return (Properties.Settings.Default.WP_KONTAKT_OUT);
        }
        public override void SavePos()
        {
            // The position is saved only when Left, Top, Width and Height are all numbers; if any
            // is NaN, the stored value stays as it was.
            if (((!Double.IsNaN(base.Left)) && (!Double.IsNaN(base.Top))) && ((!Double.IsNaN(base.Width)) && (!Double.IsNaN(base.Height))))
            {
                Properties.Settings.Default.WP_KONTAKT_OUT = GetPos();
            }
        }

    }
}
