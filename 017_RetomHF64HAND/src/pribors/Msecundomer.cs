/*
 * Implements a stopwatch instrument window that times the interval between a chosen start source
 * and a stop contact on the device, optionally repeating the measurement a set number of times
 * with a pause between runs. btnStart configures the start and stop sources through SendMsg,
 * allocates arrTime with one slot per run, and launches a worker thread that animates
 * Progress_Msec and reports a timeout if no reply arrives within dTime_wait seconds. Replies come
 * back through ReceiveMsg: command 114 triggers a read request, and command 115 delivers a raw
 * count, which is converted to seconds, stored in the next arrTime slot and folded into min, max
 * and average. The flag _shouldStopProgressBar and the field ThreadProgressBar_MSec are shared
 * between the UI thread and the worker and decide when the worker loop ends. Collected times can
 * be opened from the context menu as a DataGrid of MeasuresTable_T rows inside a wTableGraph
 * dialog.
 */
using DrvRetHF64;
using proc_func_const;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using common_proc.Controls;
using RetomHF64_HAND.Properties;
using common_proc;
using System.Windows.Data;
using System.Windows.Threading;
using System.Linq;

namespace RetomHF64_HAND.pribors
{
    /// <summary>
    /// Holds the rows shown in the results table; the constructor creates an empty observable
    /// collection so BindData_MS_forTable can add to Measures and bind a DataGrid to it without a
    /// null check.
    /// </summary>
    public class MeasuresTable_T
    {
        public MeasuresTable_T()
        {
            Measures = new System.Collections.ObjectModel.ObservableCollection<Measurement_T>();
        } // end MeasuresTable()
        /* Коллекция измерений */
        public System.Collections.ObjectModel.ObservableCollection<Measurement_T> Measures { get; set; }
    }
    /* Класс одного измерения */
    public class Measurement_T
    {
        /// <summary>
        /// One table row: N is the 1-based run number and T the interval, which
        /// BindData_MS_forTable fills in milliseconds.
        /// </summary>
        public Measurement_T(long n, double t)
        {
            T = t;
            N = n;
        }
        /* номер */
        public long N { get; set; }
        /* Интервал времени */        
        public double T { get; set; }
    }

    /// <summary>
    /// Логика взаимодействия для msecundomer.xaml
    /// </summary>
    public partial class MSecundomer : WindowPribor
    {
        #region Secundometer
        /// <summary>
        /// Backing fields for the number of runs, the pause between runs in seconds, and the min,
        /// max and average of collected times; double.MinValue in the last three marks that no
        /// result exists yet.
        /// </summary>
        double _dCount;
        double _dTp;
        double _dTmin;
        double _dTmax;
        double _dTcp;

        /// <summary>
        /// Each of these setters stores the value and then passes its own text box to
        /// UpdateDataFrameworkElement, so writing the property from code also updates that display.
        /// </summary>
        public double dCount { 
            get { return this._dCount; }
            set { this._dCount = value; UpdateDataFrameworkElement(tbCount); }
            
        }
        public double dTp {
            get { return this._dTp; }
            set { this._dTp = value; UpdateDataFrameworkElement(tbTp);  }
            
        }
        public double dTmin
        {
            get { return this._dTmin; }
            set { this._dTmin = value; UpdateDataFrameworkElement(tbTmin); }

        }
        public double dTmax
        {
            get { return this._dTmax; }
            set { this._dTmax = value; UpdateDataFrameworkElement(tbTmax); }

        }
        public double dTcp
        {
            get { return this._dTcp; }
            set { this._dTcp = value; UpdateDataFrameworkElement(tbTcp); }

        }
        /// <summary>
        /// Last measured interval in seconds, and the timeout in seconds that the progress worker
        /// waits before reporting that a contact did not change.
        /// </summary>
        double _dTime;
        double _dTime_wait;

        /// <summary>
        /// One slot per run in the current series, pre-filled with double.MinValue; slots are
        /// filled in order as results arrive, so the first sentinel marks the end of the collected
        /// data.
        /// </summary>
        private double[] arrTime;

        /// <summary>
        /// The setter refreshes the Time box's TextProperty binding from this source value; the
        /// null check matters because the constructor assigns dTime before InitializeComponent
        /// creates Time.
        /// </summary>
        public double dTime {
            get { return this._dTime; }
            set { 
                this._dTime = value;                
                if(null != Time) {
                    var binding = Time.GetBindingExpression(TextBox.TextProperty);
                    if(null != binding) { binding.UpdateTarget(); }
                }
            }
        }
        /// <summary>
        /// Same refresh for the timeout box; it is also assigned in the constructor before
        /// Time_wait exists.
        /// </summary>
        public double dTime_wait {
            get { return this._dTime_wait; }
            set {
                this._dTime_wait = value;
                if(null != Time_wait) {
                    var binding = Time_wait.GetBindingExpression(TextBox.TextProperty);
                    if(null != binding) { binding.UpdateTarget(); }
                }
            }
        }
        /// <summary>
        /// Worker thread driving the progress bar; DoProgressBarMSec exits once this field no
        /// longer points at its own thread, so assigning a new thread retires an older worker.
        /// </summary>
        private Thread ThreadProgressBar_MSec;
        private volatile int dTekProgressValue;
        /// <summary>
        /// Written on the UI thread and read by the worker, hence volatile; true asks the worker
        /// loop to end.
        /// </summary>
        private volatile bool _shouldStopProgressBar;
        private DateTime startTime;
        /// <summary>
        /// Auto-start flag and time read from the driver parameters at start, kept so btnStop can
        /// send them back.
        /// </summary>
        private bool boStartAutoPred;
        private uint uiTimePred;
        /// <summary>
        /// 1 while waiting for a start contact (set by btnStart for D1/D2 and before each repeated
        /// run), 0 after message 113, -1 after 114; the timeout message uses it to decide which
        /// contact to name.
        /// </summary>
        private int iStartTime;
        /// <summary>
        /// Total runs requested for the current series; dCount counts down from it as results
        /// arrive.
        /// </summary>
        private double dCountWork;
        #endregion

        public MSecundomer(GroupMediator Mediator = null)
        {
            // Starts with the worker flagged to stop, one run, a 0.1 s pause and a 50 s timeout.
            _shouldStopProgressBar = true;
            startTime = DateTime.Now;
            dCount = dCountWork = 1;
            // double.MinValue is the "no result" value for the statistics until a series produces
            // data.
            dTmin = dTmax = dTcp = double.MinValue;
            dTp = 0.1;
            dTime = 0;
            dTime_wait = 50;

            InitializeComponent();

            lbRetomHFConnect = lpRetomHFConnect;
            
            mediator = Mediator;
            if (mediator != null)
                mediator.SignOnMsg(this.ReceiveMsg);
            
            this.Closing += new CancelEventHandler(winClosing);

            // Adds a "Данные" item that opens the results table, creating a context menu first if
            // none exists.
            MenuItem mnEdit = new MenuItem { Header = "Данные" };
            mnEdit.Click += new RoutedEventHandler(onViewTable);
            if (null == this.ContextMenu)
                this.ContextMenu = new ContextMenu();
            this.ContextMenu.Items.Add(mnEdit);

            tbOnOff = btnOnOff;
            // Both focus events recompute isEdit.
            this.LostKeyboardFocus += win_LostKeyboardFocus;
            this.GotFocus += win_GotFocus;
        }
        private void win_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            FocusChanged();
        }

        private void win_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            FocusChanged();
        }

        private void FocusChanged(object sender = null)
        {
            try
            {
                 // isEdit becomes 1 while any of the editable fields has focus and 0 otherwise; an
                 // exception from the checks also leaves it 0.
                 isEdit = tbCount.IsFocused || tbTp.IsFocused || Time_wait.IsFocused  || tbD1.IsFocused || tbD2.IsFocused ? 1 : 0;
            }
            catch (Exception)
            {
                System.Console.WriteLine("NoIsFocused");
                isEdit = 0;
            }
        }
        private void winClosing(object sender, CancelEventArgs e)
        {
            // Flags the worker to stop before resetting the controls; when a thread exists it
            // waits up to 100 ms for it and then calls Abort, and the field is cleared either way.
            _shouldStopProgressBar = true;
            if (null != ThreadProgressBar_MSec)
            {
                tbD2.IsEnabled = spParamProwerka.IsEnabled = tbD1.IsEnabled = true;
                    Progress_Msec.Value = 0.0;
                indTimer.IsFlashed = false;
                btnOnOff.IsChecked = false;
                // Request that the thread stop itself:

                // Ждём PULL не мене 0,1 сек из главного потока
                ThreadProgressBar_MSec.Join(100);

                ThreadProgressBar_MSec.Abort();

                Progress_Msec.Value = 0.0;

            }
            ThreadProgressBar_MSec = null;
        }
        /// <summary>
        /// Устанавливает значение ProgressBar
        /// </summary>
        /// <param name="dPBValue"></param>
        private void SetProgress(double dPBValue = 0.0)
        {
            // Устанавливаем ProgressBar
            if (dPBValue >= 0)
                Progress_Msec.Value = dPBValue;

            // The argument is written first and then replaced by dTekProgressValue, so the bar
            // ends at dTekProgressValue whatever is passed.
            Progress_Msec.Value = dTekProgressValue;

        }
        
        /// <summary>
        /// Рабочая нить ProgressBar: ожидание срабатывания секундомера в пределах заданного времени
        /// </summary>
        /// <param name="obj"></param>
        public void DoProgressBarMSec(object obj)
        {
            // The argument is the timeout in seconds passed from dTime_wait; anything but a boxed
            // double keeps the 100 s default, and values below 0.0001 become 0.01 so the progress
            // division never uses zero.
            double dTimeWait = 100;
            if (null != obj && Type.GetTypeCode(obj.GetType()) == TypeCode.Double)
                dTimeWait = (double)obj;

            if (dTimeWait < 0.0001)
                dTimeWait = 0.01;

            startTime = DateTime.Now;
            bool bExpired = false;
            double dTimeTek = 0;
            // Polls about every 100 ms until stopped, replaced by a newer thread, or timed out.
            while (!_shouldStopProgressBar && ThreadProgressBar_MSec == Thread.CurrentThread)
            {
                TimeSpan ts = DateTime.Now - startTime;
                dTimeTek = ts.TotalMilliseconds / 1000.0;
                Console.WriteLine("msec: с момента старта прошло: " + System.Convert.ToString(dTimeTek) + "  сек");

                if (dTimeTek > dTimeWait)
                {
                    bExpired = true;
                    break;
                }
                // координируемся с владельцем
                Dispatcher.Invoke(new Action(() => Progress_Msec.Value = dTimeTek * Progress_Msec.Maximum / dTimeWait), null);

                proc.ThreadSleep(100);
            }
            // Only a timeout sets bExpired; a stop request or a replaced thread leaves without any
            // message.
            if (bExpired)
            {
                // Таймаут - устанавливаем ProgressBar равным 0 и выходим
                Dispatcher.Invoke(new Action(() =>
                {
                    SetProgress();
                    btnStop(null, null);
                    btnOnOff.IsChecked = false;
                }));

                Dispatcher.Invoke(new Action(() =>
                {
                    // Names the start contact when iStartTime is 1 and the stop contact otherwise,
                    // numbering it from the combo index plus one.
                    MessageBoxEx.Show(iStartTime == 1 ? String.Format("Стартовый контакт D{0} не изменил своего состояния.\nПроверьте схему подключения", cbStart.SelectedIndex + 1) : String.Format("Стоповый контакт D{0} не изменил своего состояния.\nПроверьте схему подключения", cbStop.SelectedIndex + 1), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, 10000);

                }));
            }
        }/* public void DoProgressBar(object sender = null) */

        private bool StartThreadFlashProgressBar()
        {
            // The flag is cleared before the thread starts so its loop condition holds on entry;
            // dTime_wait is passed boxed as the timeout.
            _shouldStopProgressBar = false;
            ThreadProgressBar_MSec = new Thread(DoProgressBarMSec);
            ThreadProgressBar_MSec.Start(dTime_wait);
            System.Console.WriteLine("msec: Starting worker thread ProgressBar...");
            // Loop until worker thread activates.
            DateTime startTiming = DateTime.Now;
            double dTimeWaitFlashThreadActiveMaxThread = 5.0; // 5 сек
            // Spins in 20 ms steps until the new thread reports IsAlive; after 5 s it sets the
            // stop flag, which makes the return value false and makes the worker leave its loop
            // once it runs.
            while (!ThreadProgressBar_MSec.IsAlive)
            {
                TimeSpan ts = DateTime.Now - startTiming;
                System.Console.WriteLine("main thread: Ждём запуска worker thread Flash: " + Convert.ToString(ts.TotalMilliseconds / 1000.0) + "  сек");
                if (ts.TotalMilliseconds / 1000.0 > dTimeWaitFlashThreadActiveMaxThread)
                {
                    _shouldStopProgressBar = true; // выход из нити по таймауту
                }
                proc.ThreadSleep(20);
                // Вывод в консоль дает время на запуск потока worker
            }
            
            // Если нить нормально запустилась _shouldStopProgressBar=false, иначе true =>  выход по флагам
            return !_shouldStopProgressBar;
        }

        private void btnStart(object sender, RoutedEventArgs e)
        {
            // Locks the contact name boxes and parameter panel and clears the previous result and
            // statistics before configuring the device.
            boStart = true;
            tbD2.IsEnabled = spParamProwerka.IsEnabled = tbD1.IsEnabled = false;
            Progress_Msec.Value = 0;
            dTime = 0;
            dTmax = dTcp = dTmin = double.MinValue;
            // Запрос на старт сразу !!!
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                // Запрос на старт
                SendMsg(10001, 1, "СТАРТ опроса цифр вх");
            }));

            // Saves the driver's auto-start flag and time for btnStop; a missing flag counts as
            // false.
            RetomHF64_Parameters rr = (drv as CDrvRetom)._RetomHF64_Parameters_;
            if(null != rr)
            {
                boStartAutoPred = rr.DIGITAL.Param_In.boStartAuto.HasValue && rr.DIGITAL.Param_In.boStartAuto.Value;
                uiTimePred = rr.DIGITAL.Param_In.uiTime;
            }
            // btnStart sends 90/42 with 50u, while btnStop later sends either 90/42 with the saved
            // uiTimePred or 90/43.
            SendMsg(90, 42, 50u);

            MSec_Param m1 = new MSec_Param() { bType = 0, bNumKontakt = 1, bSost = 3 };

            iStartTime = 0;
            // Indices 4 and 5 change only bType and keep contact 1 and bSost 3; only D1 and D2 set
            // iStartTime to 1, so only they produce the start-contact timeout message.
            switch (cbStart.SelectedIndex)
            {
                case 0: m1.bSost = 3; m1.bNumKontakt = 1; m1.bType = 0; iStartTime = 1; break; // D1
                case 1: m1.bSost = 3; m1.bNumKontakt = 2; m1.bType = 0; iStartTime = 1; break; // D2
                case 2: m1.bSost = 3; m1.bNumKontakt = 1; m1.bType = 1; break; // K1
                case 3: m1.bSost = 3; m1.bNumKontakt = 2; m1.bType = 1; break; // K2
                case 4: m1.bType = 3; break;  // Команда "ПУСК
                case 5: m1.bType = 4; break;  // Разряд КОНД
            }
            SendMsg(60, 113, m1);

            MSec_Param m2 = new MSec_Param()
            {
                bType = 0,
                bNumKontakt = 2,
                bSost = 3
            };
            // Only D1 and D2 are handled; any other stop index keeps contact 2, bType 0, bSost 3.
            switch (cbStop.SelectedIndex)
            {
                case 0: m2.bSost = 3; m2.bNumKontakt = 1; m2.bType = 0; break; // D1
                case 1: m2.bSost = 3; m2.bNumKontakt = 2; m2.bType = 0; break; // D2
            }
            SendMsg(60, 114, m2);

            // dCount is truncated to int for the size, so 3.7 gives three slots; every slot starts
            // at the sentinel, and dCountWork keeps the total while dCount counts down.
            arrTime = new double[(int)dCount];
            for (int ii = 0; ii < arrTime.Count(); ii++)
                arrTime[ii] = double.MinValue;
            dCountWork = dCount;
            // The worker and its timeout clock start before 60/901 is sent.
            StartThreadFlashProgressBar();
            SendMsg(60, 901);
        }

        public override bool btnOffPribor()
        {
            // Switching the instrument off runs the same sequence as the stop button and always
            // reports success.
            btnStop(null, null);
            return true;
        }
        private void btnStop(object sender, RoutedEventArgs e)
        {
            // Setting the stop flag makes any running worker leave its loop at its next check
            // without showing a timeout.
            boStart = false;

            _shouldStopProgressBar = true;
            tbD2.IsEnabled = spParamProwerka.IsEnabled = tbD1.IsEnabled = true;
            Progress_Msec.Value = 0;
            indTimer.IsFlashed = false;
          
            // With auto-start saved by btnStart, the saved time goes back with 90/42; otherwise
            // 90/43 is sent, and 60/902 follows in both cases.
            if (boStartAutoPred)
            {// запретим старт таймеру и возобновим старт выходных цепей
                SendMsg(90, 42, uiTimePred);
                Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {// Запрос на Возобновление старта
                        SendMsg(10001, 1, "ПРОДОЛЖАЕМ  опрос цифр вх - изменяем время");
                    }));
            } else {// запретим старт таймеру и выходных цепей
               SendMsg(90, 43);
               Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
               {// Запрос на СТОП
                   SendMsg(10001, 1, "СТОП  опроса цифр вх");
               }));
            }
            SendMsg(60, 902);
        }
        #region ПРОТОКОЛ/ТАБЛИЦА
        public System.Windows.Controls.TabItem BindData_MS_forTable(wTableGraph Table)
        {
            // The same string is stored on Table.ConverterParam and given to the time column
            // converter; run numbers use their own parameter.
            string str0 = Table.ConverterParam = "0.0 NO";
            string str1 = "0 NO";

            
            DoubleToSTRConverter_V conv0 = new DoubleToSTRConverter_V();
            LongToSTRConverter conv1 = new LongToSTRConverter();


            System.Windows.Controls.MenuItem mn0 = new System.Windows.Controls.MenuItem { Header = "Копировать", Command = ApplicationCommands.Copy};

            System.Windows.Controls.MenuItem mn2 = new System.Windows.Controls.MenuItem { Header = "Просмотр и печать" };

            System.Windows.Controls.MenuItem mnExport = new System.Windows.Controls.MenuItem { Header = "Экспорт таблицы" };
            System.Windows.Controls.MenuItem mnW = new System.Windows.Controls.MenuItem { Header = "в Word" };
            mnW.Click += Table.printMenuitem_Click_Word;
            mnExport.Items.Add(mnW);
            System.Windows.Controls.MenuItem mnE = new System.Windows.Controls.MenuItem { Header = "в Excel" };
            mnE.Click += Table.printMenuitem_Click_Excel;
            mnExport.Items.Add(mnE);


            System.Windows.Controls.ContextMenu cm = new System.Windows.Controls.ContextMenu();

            cm.Items.Add(mn0);
            cm.Items.Add(mn2);
            cm.Items.Add(mnExport);


            // Every filled slot becomes a row numbered by its index plus one, with seconds turned
            // into milliseconds, so arrTime[1] = 0.25 gives N = 2, T = 250; sentinel slots are
            // skipped.
            MeasuresTable_T tbl = new MeasuresTable_T();
            tbl.Measures.Clear();
            for (int i=0; i < arrTime.Count(); i++)
            {
                if (arrTime[i] > double.MinValue)
                    tbl.Measures.Add(new Measurement_T(i + 1, arrTime[i] * 1000));
            }
           
            // Generate grid
            var gridPbyli = new System.Windows.Controls.DataGrid()
            {
                ItemsSource = tbl.Measures, // Set the grid to use the data model as the source
                IsReadOnly = true,
                AutoGenerateColumns = false,
                CanUserResizeRows = false,
            };
            // Columns are declared by hand because AutoGenerateColumns is off, each binding
            // through a converter with its parameter.
            System.Windows.Controls.DataGridTextColumn col = new System.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("N") { Converter = conv1, ConverterParameter = str1 },
                Header = " N "
            };
            gridPbyli.Columns.Add(col);

            col = new System.Windows.Controls.DataGridTextColumn()
            {
                Header = "Т, мc",
                Binding = new System.Windows.Data.Binding("T") { Converter = conv0, ConverterParameter = str0 },
            };
            gridPbyli.Columns.Add(col);

            // Generate tab
            System.Windows.Controls.TabItem tbkort = new System.Windows.Controls.TabItem()
            {
                Header = "Секундомер",
                Content = gridPbyli
            };
            
            return tbkort;
        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Counts slots from the start up to the first sentinel (any value below
            // double.MinValue / 2); a null array or no filled slot shows a notice instead of the
            // table.
            int iNumRecTek = 0;
            if(null != arrTime)
                for (int i = 0; i < arrTime.Count(); i++)
            {
                if (arrTime[i] < double.MinValue / 2)
                    break;
                iNumRecTek++;
            }
            if (iNumRecTek == 0) {
                MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000);
                return;
            }            
            // The temporary file path is handed to the table window together with DateTimeProv and
            // NumberRetomProv.
            string path_T = proc.CheckCreateTmpFile("rethf64.tmp", 0, 11);
            wTableGraph Table = new wTableGraph()
            {
                PathXamlGraphFile = path_T,
                TypeDG = 0,
                pm_ = null,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
             
            };

            System.Windows.Controls.TabItem tbkort = BindData_MS_forTable(Table);
            if (null == tbkort)
            {
                return;
            }
            Table.AddTabItem(tbkort);
            // ShowDialog blocks until the table window is closed.
            Table.ShowDialog();
        }
        #endregion

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            TypeCode code1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode code2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode code3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            // The base class handles every message first; this override then reacts only to the
            // ODA and FIRM groups.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            switch (message)
            {

                case (long)CALLSETTINGS.ODA:
                    /*-------ТУМБЛЕР--------*/
                    switch (command)
                    {
                        case 113: // Пуск 
                            // Control and field updates here go through Dispatcher.Invoke so they
                            // run on the window's thread.
                            Dispatcher.Invoke(new Action(() => indTimer.IsFlashed = true));
                            // After a start reply iStartTime is 0, so a later timeout names the
                            // stop contact.
                            Dispatcher.Invoke(new Action(() => iStartTime = 0));
                            break;

                        case 902: // разрыв связи или перегрузка данных
                            Dispatcher.Invoke(new Action(() => indTimer.IsFlashed = false));
                            break;
                        case 114: // реакция на включение/выключение секундомера по ответу драйвера
                            // Закругление цикла проверки без учета проверенных секундомеров
                            Dispatcher.Invoke(new Action(() => { iStartTime = -1; indTimer.IsFlashed = false; SetProgress(0); if (dCount <= 1) btnOnOff.IsChecked = false; }));
                            Dispatcher.Invoke(new Action(() =>
                            { // Запрос на Чтение !!!
                                SendMsg(10001, 1, "MSECyHD запрашиваем измереное время");
                                SendMsg(60, 115);
                            }));
                        break;

                        case 115: // установка времени
                            try {
                            // Only a UInt64 payload is used; other types change nothing, and any
                            // exception inside, including one rethrown by Dispatcher.Invoke, is
                            // written to the console.
                            if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.UInt64){
                                UInt64 uiTime = (UInt64)oParam1;
                                Dispatcher.Invoke(new Action(() => {
                                    // The raw count is divided by 50000000.0, so 25000000 gives
                                    // 0.5 s.
                                    dTime = uiTime/50000000.0;// время сохраняем в секундах
                                    // For K1 or K2 as start source a switching delay is
                                    // subtracted: 0.004 s if driver parameters or bSostK are
                                    // missing, else the Fall value when that output's bit in
                                    // bSostK is 0 and Rise otherwise, after Check_Correct_TimeK;
                                    // 0.5 s minus 0.004 s leaves 0.496 s.
                                    if(cbStart.SelectedIndex == 2 || cbStart.SelectedIndex == 3) {
                                        double dTimeKonpensWriteTime = 0.004;
                                        RetomHF64_Parameters rr = (drv as CDrvRetom)._RetomHF64_Parameters_;
                                        if(null != rr && rr.DIGITAL.Param_Out.bSostK.HasValue) {
                                            byte bSostK = rr.DIGITAL.Param_Out.bSostK.Value;
                                            try{
                                            switch(cbStart.SelectedIndex) {
                                            case 2: var dTimeKonpensK1 = (byte)proc.GetBit(bSostK, 1) == 0 ? rr.DIGITAL.Param_Out.K1_Fall : rr.DIGITAL.Param_Out.K1_Rise;
                                                    dTimeKonpensWriteTime = (double)dTimeKonpensK1;
                                                    break;
                                            case 3: var dTimeKonpensK2 = (byte)proc.GetBit(bSostK, 2) == 0 ? rr.DIGITAL.Param_Out.K2_Fall : rr.DIGITAL.Param_Out.K2_Rise;
                                                    dTimeKonpensWriteTime = (double)dTimeKonpensK2;
                                                    break;
                                            }}catch(Exception){};
                                            // An exception while reading Fall or Rise keeps 0.004,
                                            // which is still passed through Check_Correct_TimeK.
                                            dTimeKonpensWriteTime = (double)proc.Check_Correct_TimeK(dTimeKonpensWriteTime,false);
                                        }
                                        dTime = dTime-dTimeKonpensWriteTime;
                                    }
                                    // Results below 1e-12, including negatives after compensation,
                                    // are stored as 0.
                                    if (dTime < 1e-12)
                                        dTime = 0;
                                    // With dCountWork 3 the first result leaves dCount 2 and goes
                                    // to slot (3-2)-1 = 0, the second to slot 1, and the third
                                    // makes dCount 0 and goes to slot 2 through the else branch.
                                    dCount--; // кол-во секундомеров в цепочке
                                    if (dCount > 0) {
                                        // For another run the current worker is flagged to stop,
                                        // the pause dTp is slept in milliseconds on this
                                        // dispatcher callback (0.1 s gives 100 ms), and a new
                                        // worker plus 60/901 restart the cycle; an index outside
                                        // the array writes slot 0 instead.
                                        _shouldStopProgressBar = true; // выйти из нити по флагам
                                        if(arrTime.Length > dCountWork-dCount-1)
                                            arrTime[(int)(dCountWork-dCount)-1] = dTime; // по порядку
                                        else
                                            arrTime[0] = dTime; // по порядку
                                        proc.ThreadSleep(dTp*1000.0);
                                        Progress_Msec.Value = 0; dTime = 0;
                                        iStartTime = 1; // ждем старта
                                        startTime = DateTime.Now;
                                        // начать снова
                                        StartThreadFlashProgressBar();
                                        SendMsg(60, 901);  
                                    }
                                    else {
                                        // After the last run the on/off button is unchecked and
                                        // dCount returns to dCountWork, so the count box shows the
                                        // series size again.
                                        arrTime[(int)dCountWork-1] = dTime; // последний
                                        btnOnOff.IsChecked = false;
                                        dCount = dCountWork;
                                    }

                                    // обработка таблицы                                    
                                    double minTime = double.MinValue;
                                    double maxTime = double.MinValue;

                                    double sumTime = 0;
                                    int iCountWork = arrTime.Count();
                                    int iCountTek = 0;

                                    for (int i = 0; i < iCountWork; i++){
                                        if (arrTime[i] < double.MinValue / 2)
                                            break;
                                        sumTime += arrTime[i];
                                        iCountTek++;
                                        if (arrTime[i] > maxTime)
                                            maxTime = arrTime[i];
                                        if (arrTime[i] < minTime || minTime < double.MinValue / 2)
                                            minTime = arrTime[i];
                                    }
                                    if (iCountTek > 0)
                                        sumTime = sumTime / iCountTek;

                                    // With no filled slot, min and max stay at double.MinValue
                                    // while the average becomes 0.
                                    dTmin = minTime;
                                    dTmax = maxTime;
                                    dTcp = sumTime;
                                    
                                }));
                            }
                            } catch (Exception ex) {
                                Console.WriteLine(ex);
                            }
                            break;
                    }
                    break;

                case (long)CALLSETTINGS.FIRM:
                    switch (command)
                    {
                        // прейны от мультиплексора
                        case 44:
                            byte K1 = 0, K2 = 0;
                            {
                                if (oParam1 != null)
                                {
                                    // Bits 1 and 2 of the byte payload drive the D1 and D2 input
                                    // indicators; a non-byte payload is read as 0, which clears
                                    // both.
                                    byte bIn = Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte ? (byte)oParam1 : (byte)0;
                                    K1 = (byte)proc.GetBit(bIn, 1);
                                    K2 = (byte)proc.GetBit(bIn, 2);

                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        inD1.IsChecked = K1 == 1 ? true : false;
                                    }));
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        inD2.IsChecked = K2 == 1 ? true : false;
                                    }));
                                }
                            }
                            break;
                    }
                    break;
            }
        }


        #region OVERRIDE
        public override System.Windows.Rect GetRect()
        {
            // The stored window rectangle comes from the application setting WP_MSEC, the same
            // setting SavePos writes.
            return RetomHF64_HAND.Properties.Settings.Default.WP_MSEC;
        }

        public override void SavePos()
        {
            // Position is saved only when Left, Top, Width and Height are all numbers, so a NaN
            // never replaces the stored rectangle.
            if (!Double.IsNaN(Left) && !Double.IsNaN(Top) && !Double.IsNaN(Width) && !Double.IsNaN(Height))
                RetomHF64_HAND.Properties.Settings.Default.WP_MSEC = GetPos();
        }
        #endregion

        /// <summary>
        /// Keeps the combo labels in step with the renamed contact: an empty name reverts to D1,
        /// item 0 of both start and stop combos is replaced, and the previous SelectedIndex is set
        /// back afterwards so the choice stays on the same index.
        /// </summary>
        private void tbD1_LostFocus(object sender, RoutedEventArgs e)
        {
            if(null != tbD1) {
                if(tbD1.Text == "")
                    tbD1.Text = "D1";
				if(null != cbStart)  {
					if(cbStart.Items.Count > 0) 
                    {
						int SelectedIndex0 = cbStart.SelectedIndex;
                        cbStart.Items[0] = tbD1.Text; 
						cbStart.SelectedIndex = SelectedIndex0;
					}
                }
				if(null != cbStop)  {
					if(cbStop.Items.Count > 0) 
                    {
						int SelectedIndex0 = cbStop.SelectedIndex;
                        cbStop.Items[0] = tbD1.Text; 
						cbStop.SelectedIndex = SelectedIndex0;
					}
				}
			}
        }
        /// <summary>
        /// Same handling for D2 and item 1, which needs at least two items in each combo.
        /// </summary>
        private void tbD2_LostFocus(object sender, RoutedEventArgs e) {
            if(null != tbD2) {
                if(tbD2.Text == "")
                    tbD2.Text = "D2";
				if(null != cbStart)  {
					if(cbStart.Items.Count > 1) 
                    {
						int SelectedIndex0 = cbStart.SelectedIndex;
                        cbStart.Items[1] = tbD2.Text; 
						cbStart.SelectedIndex = SelectedIndex0;
					}
                }
				if(null != cbStop)  {
					if(cbStop.Items.Count > 1) 
                    {
						int SelectedIndex0 = cbStop.SelectedIndex;
                        cbStop.Items[1] = tbD2.Text; 
						cbStop.SelectedIndex = SelectedIndex0;
					}
				}
			}
        }
    }
}
