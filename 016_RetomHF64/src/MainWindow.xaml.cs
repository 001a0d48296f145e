/*
 * Runs the launcher window. A named mutex keeps a single instance per system. Picking an item in
 * any of three lists shows that item's description. A double click, double tap or Enter opens one
 * MainManualWindow with a type code chosen by the list and index, and this window minimizes until
 * that window closes. The constructor starts two background loops. One periodically sends a test
 * message through the GroupMediator and reports when contact is lost or restored. The other
 * broadcasts a UDP request built from a stored registry value and records the address and time of
 * devices that answer. Start and stop flags gate both loops, and boNextCheckRetom, set whenever a
 * program window opens or closes, cuts the current network round short.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Resources;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using RetomHF64_HAND;
using proc_func_const;
namespace RetomHF64
{
    public partial class MainWindow
    {
        /// <summary>
        /// Called from the constructor with command 1 on the main window handle of the already
        /// running instance, before SetForegroundWindow brings it to the front.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr handle, Int32 cmdShow);       
        [DllImport("user32.dll")]
        static extern Int32 SetForegroundWindow(IntPtr handle);
        /// <summary>
        /// True while ManualWindow_ holds an open program window. NewManualWindow and
        /// NewSpecProgWindow set it, and ManualEx_Closed clears it. ActivateCurrentWindow reads it
        /// to reuse the open window instead of creating a second one.
        /// </summary>
        private bool IsManualExist;
        private bool IsTransCurExist;
        private bool IsReleFreqExist;
        private bool IsReleVoltExist;
        private bool IsReleAmperExist;

        /// <summary>
        /// The mutex is created unowned with a fixed name, so every process that constructs this
        /// window opens the same system object. The first process to acquire it in the constructor
        /// keeps it, and later processes fail their 500 ms wait.
        /// </summary>
        private readonly Mutex mutex = new Mutex(false, "MainWindowRetomHF64");
        /// <summary>
        /// The only program window the launcher tracks. Every open path assigns a new
        /// MainManualWindow here, subscribed to ManualEx_Closed.
        /// </summary>
        private MainManualWindow ManualWindow_;
        private MainManualWindow ManualWindow_AFC;
        private MainManualWindow ManualWindow_Oscil;
        private MainManualWindow ManualWindow_Panorama;
        /// <summary>
        /// A thread-pool timer created in IndexWindow_Loaded. Deactivated parks it with
        /// Timeout.Infinite, and Activated restarts it at a 4 s period, so slides advance only
        /// while the window is active.
        /// </summary>
        private Timer SlidesTimer;
        /// <summary>
        /// Filled in the constructor from the assembly version. An assembly without a version falls
        /// back to new Version(), giving the text "Версия 0.0".
        /// </summary>
        public string Ver { get; set; }
        /// <summary>
        /// Message hub shared with every MainManualWindow this window creates. ReceiveMsg is signed
        /// on to it, and SendMsg forwards through it. It also supplies NeedVersionRetom for the
        /// firmware comparison in GetRIFromString.
        /// </summary>
        private GroupMediator mediator;
        /// <summary>
        /// Invariant culture used for parsing SETUP attributes, so the result does not depend on
        /// the machine's regional settings.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        #region NetCodeServiceThread
        private string _ver;
        /// <summary>
        /// Bound by DoCheckRetom to the first free port in the search. It is closed both when that
        /// loop ends and in RequestStop_CheckRetom, so either may find it already closed.
        /// </summary>
        private System.Net.Sockets.UdpClient _udpClient;
        private volatile bool boStopCheckProg = false;        //bool - флаг выхода из бесконечного цикла в потоке
        private volatile bool boStopCheckRetom   = false;        //bool - флаг выхода из бесконечного цикла в потоке
        /// <summary>
        /// Set on the UI thread whenever a program window opens or closes. DoCheckRetom clears it
        /// when it uses it to skip the remaining receives or the pause of the current round.
        /// </summary>
        private volatile bool boNextCheckRetom = false;        //bool - флаг на проверку в следующей итерации
        /// <summary>
        /// DoCheckProg treats true as proof that a reply arrived during the last wait, and it
        /// resets the flag to false after each successful round.
        /// </summary>
        private volatile bool boCommunicationWithProgWas = false;//связь была
        private volatile bool boCommunicationWithRetomWas = false;//связь была
        private volatile bool boStartCheckRetom = false;        //запуск потока запроса ретома
        private volatile bool boStartCheckProg = false;        //запуск потока запроса программы
        /// <summary>
        /// Counts failed rounds in a row in DoCheckProg, and a nonzero value makes the next good
        /// round report restoration. Because it is a byte, it wraps to 0 after 256 failures in a
        /// row.
        /// </summary>
        private volatile byte byErrCheckProgCount;               //кол-во прыжков в отвале
        private volatile byte byErrCheckRetomCount;               //кол-во прыжков в отвале
        private System.Threading.Thread CommunicationThreadCheckProg;     //Поток проверки программного интерфейса
        private System.Threading.Thread CommunicationThreadCheckRetom;   //Поток проверки сетевого интерфейса
        #endregion

        #region ProcessingException_Init
        /// <summary>
        /// One worker per list. Each DoWork immediately marshals back to the UI thread, so the
        /// description update runs there. A selection made while the matching worker is still busy
        /// is not described, because the handlers check IsBusy first.
        /// </summary>
        private readonly BackgroundWorker ServiceThread_Manual = new BackgroundWorker();
        private readonly BackgroundWorker ServiceThread_AutoProv = new BackgroundWorker();
        private readonly BackgroundWorker ServiceThread_Spec = new BackgroundWorker();
        #endregion
        /// <summary>
        /// True when the last SetImageAndText found a resource named after the item.
        /// CheckSelectedItem shows bgrBorderBlank only while this is true and some list has a
        /// selection.
        /// </summary>
        private bool boDoc = false;
        #region Constructor
        /// <summary>
        /// The order matters here. The single-instance check comes first, so a duplicate quits
        /// before any thread exists. The mediator is created before either polling thread starts,
        /// because both loops call SendMsg, which dereferences it.
        /// </summary>
        public MainWindow()
        {
            // Waits up to 500 ms for the named mutex. A false result means another process holds
            // it, so this instance brings that one forward and closes itself.
            if (!mutex.WaitOne(500, false))
            {
                System.Windows.MessageBox.Show("Программа уже запущена", "Внимание !!!");
                String processName = Process.GetCurrentProcess().ProcessName;
                // The first process whose name matches the current executable's process name
                // supplies the window handle to restore.
                var instance = Process.GetProcesses().FirstOrDefault(p => p.ProcessName == processName);
                if (instance != null)
                {
                    var handle = instance.MainWindowHandle;
                    ShowWindow(handle, 1);
                    SetForegroundWindow(handle);
                }
                // Returning here skips all remaining setup, so a duplicate instance never starts
                // workers, the mediator or the polling threads.
                Close();
                return;
            }
            // Bindings in the XAML, such as the one for Ver, resolve against the window itself.
            DataContext = this;
            Version ver = Assembly.GetExecutingAssembly().GetName().Version ?? new Version();
            Ver = String.Format("Версия {0}", ver.ToString());
            InitializeComponent();
            Loaded += IndexWindow_Loaded;

            #region базовые параметры
            // A double tap opens the selected program only when these events have a subscriber.
            DoubleTouchDown += delegate { };
            DoubleTouchDownSpec += delegate { };
            Closing += MainWindow_Closing;
            Activated += (MainWindow_Activated);
            Deactivated += (MainWindow_Deactivated);
            #endregion

           #region Запуск поточных обработчиков
            ServiceThread_Manual.DoWork += (ServiceThread_Manual_Work);
            ServiceThread_Manual.RunWorkerCompleted += (ServiceThread_Manual_Ended);
            ServiceThread_AutoProv.DoWork += (ServiceThread_AutoProv_Work);
            ServiceThread_AutoProv.RunWorkerCompleted += (ServiceThread_AutoProv_Ended);
            ServiceThread_Spec.DoWork += (ServiceThread_Spec_Work);
            ServiceThread_Spec.RunWorkerCompleted += (ServiceThread_Spec_Ended);
            #endregion
            #region Создание медиатора
            // ReceiveMsg is registered so that MG_ADDSTRING messages from subprograms and from the
            // polling loops reach this window.
            mediator = new GroupMediator();
            mediator.SignOnMsg(this.ReceiveMsg);
            #endregion
            #region поток для опроса связи с программой
            bool boErr = false;
            // DoCheckProg idles until boStartCheckProg becomes true. The flag is set below only if
            // the thread is seen alive within 25 s.
            CommunicationThreadCheckProg = new System.Threading.Thread(DoCheckProg);
            CommunicationThreadCheckProg.IsBackground = true;
            CommunicationThreadCheckProg.Start();
            Console.WriteLine("Main: Starting thread  связь с подпрограммой...");
            double iTimeWait = 25; // сек.
            DateTime dtStart = DateTime.Now;
            // Spins without sleeping until IsAlive turns true. If the elapsed time exceeds 25 s
            // (for example 25 001 ms / 1000 > 25), it warns and leaves boErr set, so the loop
            // stays gated off.
            while (!CommunicationThreadCheckProg.IsAlive)
            {
                if ((DateTime.Now - dtStart).TotalMilliseconds / 1000.0 > iTimeWait)
                {
                    System.Windows.MessageBox.Show("Поток CommunicationThreadCheck не запустился в течении  25 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    boErr = true;
                    break;
                }
                Console.WriteLine("Main: Ждём запуска ThreadCheckRetom...");
            }
            boStartCheckProg = !boErr;
            #endregion
            #region поток для опроса связи с ретомом
            boErr = false;
            // Same start-and-wait sequence for the network loop. If the thread fails to start,
            // boStartCheckRetom stays false and no broadcasts are sent.
            CommunicationThreadCheckRetom = new System.Threading.Thread(DoCheckRetom);
            CommunicationThreadCheckRetom.IsBackground = true;
            CommunicationThreadCheckRetom.Start();
            Console.WriteLine("Main: Starting thread  связь с подпрограммой...");
            iTimeWait = 25; // сек.
            dtStart = DateTime.Now;
            while (!CommunicationThreadCheckRetom.IsAlive)
            {
                if ((DateTime.Now - dtStart).TotalMilliseconds / 1000.0 > iTimeWait)
                {
                    System.Windows.MessageBox.Show("Поток CommunicationThreadCheckRetom не запустился в течении  25 сек.\nРаботоспособность программы ограничена", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    boErr = true;
                    break;
                }
                Console.WriteLine("Main: Ждём запуска ThreadCheckRetom...");
            }
            boStartCheckRetom = !boErr;
            #endregion

            string path = AppDomain.CurrentDomain.BaseDirectory;
            string fileName = "local.only";
            string fullPath = Path.Combine(path, fileName);
            // The mere presence of a file named local.only in the executable's folder turns on the
            // debug label and the SETUP reading below.
            bool boOnlyLocal = File.Exists(fullPath);
            lb_debug.Visibility = boOnlyLocal ? Visibility.Visible : Visibility.Hidden;
            if (boOnlyLocal)
            {
                // Reads the SETUP attributes from that same file into Constants.AFC_T_Enable and
                // Constants.AFC_T_Pribors_Enable before they are tested.
                LoadXmlFileSetup(fullPath);
                // In either mode, the generator and ADC limits are overridden: maximum 2.0 for
                // generator 1 voltage, and 10.0 to 2.5e6 for both frequency ranges. The window
                // also leaves the taskbar and minimizes, and Window_Loaded opens the program
                // window directly.
                if (Constants.AFC_T_Pribors_Enable || Constants.AFC_T_Enable)
                {
                    Constants.MAX_U_GEN_1 = 2.0;
                    Constants.MIN_FREQ_GEN_1 = 10.0;
                    Constants.MAX_FREQ_GEN_1 = 2.5e6;

                    Constants.MIN_FREQ_ADC1 = 10.0;
                    Constants.MAX_FREQ_ADC1 = 2.5e6;
                    this.ShowInTaskbar = false;
                    this.WindowState = WindowState.Minimized;
                }
            }
        }
       
        /// <summary>Обработка сообщений из подпрограмм</summary>
        public void ReceiveMsg(Int64 message, Int64 command
                             , Object oParam1, Object oParam2, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            // Only the MWND group is handled, and within it only MG_ADDSTRING. Any other group or
            // command returns without effect. For example, SendMsg(MWND, MG_ADDSTRING, "text", 2)
            // reaches AddStringToDebugWindow("text", 2).
            if (message == ConstMsg.MWND)
            {
                switch (command)
                {
                    case ConstMsg.MG_ADDSTRING:
                        {
                            // Type codes decide what counts. A missing or non-string oParam1 drops
                            // the message. An oParam2 that is not a boxed Int32, such as an Int64
                            // 2, leaves the line type at 0.
                            if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.String)
                            {
                                int iTipe = 0;
                                if (oParam2 != null && Type.GetTypeCode(oParam2.GetType()) == TypeCode.Int32)
                                {
                                    iTipe = (int)oParam2;
                                }
                                string stData = (string)oParam1;
                                AddStringToDebugWindow(stData, iTipe);
                            }
                            break;
                        }
                    default: 
                        break;
                }
                return;
            }
        }
        private void AddStringToDebugWindow(string st, int i)
        {
        }
        /// <summary>Процедура послать сообщение получателям в группе через медиатор</summary>
        public void SendMsg(Int64 message, Int64 command
                          , Object oParam1 = null, Object oParam2 = null, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            // Every parameter is passed on unchanged, and the optional ones default to null, so
            // callers give only what a command needs.
            mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }
        #region CommunicationThreadCheckProg Thread
        /// <summary>
        /// One round sends LA_TEST, then makes thirty proc.ThreadSleep(500, 50, false) waits, then
        /// judges the round by boCommunicationWithProgWas. The loop exits once boStopCheckProg is
        /// set.
        /// </summary>
        public void DoCheckProg()
        {
            while (!boStopCheckProg)//Бесконечный цикл для выхода из потока нужно установить в true
            {
                // Until the constructor or StartPortCheckProg enables the loop, the thread only
                // sleeps in short steps and keeps checking the stop flag.
                if (!boStartCheckProg)
                {
                    proc.ThreadSleep(100, 50, false); continue;
                }
                if (!System.Windows.Threading.Dispatcher.CurrentDispatcher.CheckAccess())
                {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        SendMsg(ConstMsg.CLASSIF, ConstMsg.LA_TEST);
                    }));
                }
                else
                {
                    SendMsg(ConstMsg.CLASSIF, ConstMsg.LA_TEST);
                }
                // The stop flag is checked after every wait, so shutdown does not have to wait out
                // all thirty steps.
                for (byte i = 0; i < 30; i++)
                {
                    proc.ThreadSleep(500, 50, false);//ожидание таймаута
                    if (boStopCheckProg)
                    {
                        break;
                    }
                }
                // Every failed round, not only the first, posts the "lost" lines and
                // MG_ERR_PROG_EXIST, so subscribers hear about the loss again each round.
                if (!boCommunicationWithProgWas)
                {
                    byErrCheckProgCount++;
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        SendMsg(ConstMsg.MWND, ConstMsg.MG_ADDSTRING, "--------------------------------------------------------");
                        SendMsg(ConstMsg.MWND, ConstMsg.MG_ADDSTRING, "связь с прогой потеряна ", 2);                        
                        SendMsg(ConstMsg.MWND, ConstMsg.MG_ADDSTRING, "--------------------------------------------------------");
                        //Ошибка обмена с программным интерфейсом: нет связи.
                        SendMsg(ConstMsg.MWND, ConstMsg.MG_ERR_PROG_EXIST);
                    }));
                }
                else
                {
                    // A restoration message goes out only if at least one earlier round failed.
                    // The counter and flag are then reset, so the next round needs a fresh reply
                    // to count as good.
                    if (byErrCheckProgCount > 0)
                    {
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            SendMsg(ConstMsg.MWND, ConstMsg.MG_ADDSTRING, "--------------------------------------------------------");
                            SendMsg(ConstMsg.MWND, ConstMsg.MG_ADDSTRING, "связь с прогой восстановлена ", 2);                            
                            SendMsg(ConstMsg.MWND, ConstMsg.MG_ADDSTRING, "--------------------------------------------------------");
                            SendMsg(ConstMsg.MWND, ConstMsg.MG_OK_PROG_EXIST);
                        }));
                    }
                    byErrCheckProgCount = 0;
                    boCommunicationWithProgWas = false;
                }
            }
            Console.WriteLine("worker thread CheckRetomt: terminating gracefully.");
        }
        #endregion
        #region CommunicationThreadCheckRetom Thread
        public void DoCheckRetom()
        {
            #region Открытие сокета
            bool boErr = false;
            int _port = 27400;
            // Tries ports from the top down: i = 100 gives 27500, then 27499, and so on down to
            // 27401. The first port that binds is kept. If all 100 fail, boErr stays true and the
            // thread ends without polling.
            for (int i = 100; i > 0; i--)
            {
                boErr = false;
                _port = 27400 + i;
                try
                {
                    _udpClient = new UdpClient(_port);
                }
                catch (SocketException se)
                {
                    Console.WriteLine(se);
                    boErr = true;
                    continue;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    boErr = true;
                    continue;
                }
                break;
            }
            if (boErr)
            {
                return;
            }

            // Each Receive fails with a SocketException after 700 ms of silence. With three
            // receives per round, a silent network adds about 2.1 s to every round before the
            // pause.
            _udpClient.Client.ReceiveTimeout = 700; //msec
            _udpClient.Client.SendTimeout = 500;     //msec
            // Requests go to the limited broadcast address, on the same port number this client is
            // bound to.
            IPEndPoint send_RemoteIpEndPoint = new IPEndPoint(IPAddress.Broadcast, _port);
            // Receive overwrites this endpoint with the sender of each datagram. The any/0 values
            // are only a placeholder for the ref parameter.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            #endregion
            while (!boStopCheckRetom)//Бесконечный цикл для выхода из потока
            {
                if (!boStartCheckRetom)
                {
                    proc.ThreadSleep(100, 50, false); continue;
                }
                // The whole send-and-collect step runs in one delegate, so each return inside it
                // ends only the current round. The pause below still follows.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    #region Формирование посылки
                    // A null buffer, meaning the registry value is missing or unusable, skips
                    // sending for this round.
                    byte[] data = GetDataSend();
                    if (data == null)
                        return;
                    #endregion
                    boErr = false;
                    try
                    { // Отправка данных
                        _udpClient.Send(data, data.Length, send_RemoteIpEndPoint);
                    }
                    catch (SocketException se)
                    {
                        Console.WriteLine(se);
                        boErr = true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        boErr = true;
                    }
                    if (boErr)
                    {
                        return;
                    }
                    // Collects up to three replies per broadcast, checking the stop and next-check
                    // flags before each. A timeout or parse error on one receive is logged and the
                    // loop moves on to the next.
                    for (int t = 0; t < 3; t++)
                    {
                        if (boStopCheckRetom || boNextCheckRetom)
                        {
                            boNextCheckRetom = false;
                            return;
                        }
                        try
                        {
                            // Получение данных
                            //Блокируют вызывающий поток до получения датаграммы
                            byte[] content = _udpClient.Receive(ref RemoteIpEndPoint);
                            //  Преобразование байтового объекта в представление в формате ASCII
                            string returnData = Encoding.ASCII.GetString(content);
                            // ri is null for replies without the marker or with too few fields.
                            // The IP address is written to the registry only for a device whose
                            // MAC CheckMAC accepts. The connect times are written after any
                            // receive that does not throw.
                            RetomInformation ri = GetRIFromString(returnData);
                            if ((ri != null) && (CheckMAC(ri)))
                            {
                                proc.SetReesterData((byte)Reestr.IPadress, ri.IPadress);
                                Console.WriteLine(String.Format("запись в реестр {0} {1}", ri.IPadress, DateTime.Now));
                            }
                            proc.SetReesterData((byte)Reestr.connectTime, DateTime.Now);
                            proc.SetReesterData((byte)Reestr.connectTimeInGMT, DateTime.Now.ToUniversalTime());
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }));
                #region задержка 1 сек
                // The pause between rounds is ten short waits. The flags are checked after each,
                // and boNextCheckRetom, if set, is cleared and ends the pause early.
                for (byte i = 0; i < 10; i++)
                {
                    proc.ThreadSleep(100, 50, false);//ожидание таймаута
                    if (boStopCheckRetom || boNextCheckRetom)
                    {
                        boNextCheckRetom = false;
                        break;
                    }
                }
                #endregion
            }
            // Reached only after boStopCheckRetom ends the loop. The socket is closed here even if
            // RequestStop_CheckRetom already closed it.
            if (_udpClient != null)
            {
                _udpClient.Close();
            }
            Console.WriteLine("worker thread CheckRetomt: terminating gracefully.");
        }
        //---------------------------------------------------------------------------------------------------------------------
        // является ли ретом тем самым ретом с которым мы установили связь. 
        //---------------------------------------------------------------------------------------------------------------------
        private bool CheckMAC(RetomInformation ri)
        {
            // Accepts the device when its MAC appears anywhere inside the stored Ids_IP_MAC
            // string, compared ordinally. GetRIFromString lowercases the whole reply, so the
            // stored text must hold the MAC in lowercase to match. Any exception, such as a null
            // registry value, yields false.
            try
            {
                string value = (string)proc.GetReesterData((byte)Reestr.Ids_IP_MAC);
                //в строке таблицы могут быть данные
                if (value.IndexOf(ri.RetomMAC, StringComparison.Ordinal) != -1)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return false;
        }
        public RetomInformation GetRIFromString(string stData)
        {
            // The marker check runs on the raw text and is case-sensitive. Only after it passes is
            // the text lowercased and split on single spaces.
            if (stData.IndexOf("RETOM-VCH64") == -1)
            {
                Console.WriteLine("отсеиваем и не обрабатываем");
                return null;
            }
            string[] strSplitText = stData.ToLower().Split(new Char[] { ' ' });
            RetomInformation ri = new RetomInformation();
            string _title = "RETOM-VCH64";
            _title = _title.ToLower();
            // More than 10 tokens are required. A reply with the marker but 10 or fewer tokens
            // returns null, just like one without the marker.
            if (strSplitText.Length > 10)
            {
                foreach (string strData in strSplitText)
                {
                    if (strData.IndexOf(_title) == 0)
                    {
                        Console.WriteLine("Заголовок отсеиваем и не обрабатываем");
                        continue;
                    }
                    // Splits each token at its first colon. For example, "fw:1.2.1" gives sName
                    // "fw:" and sParam "1.2.1". A token without a colon gives an empty sName and
                    // matches no field. Because each pattern ends in a colon and must start at
                    // position 0, "ip:" cannot match "ip-assoc:" or "ip-your:".
                    string sName = strData.Remove(strData.IndexOf(":") + 1, strData.Length - strData.IndexOf(":") - 1);
                    string sParam = strData.Remove(0, strData.IndexOf(":") + 1);
                    if (sName.IndexOf("id:") == 0)
                    {
                        // A non-numeric id or one above 65535 throws here without a local catch.
                        // DoCheckRetom catches the exception, so the whole reply is dropped.
                        ri.Number = Convert.ToUInt16(sParam);
                    }
                    #region Проверки
                    if (sName.IndexOf("ret-type:") == 0)
                    {
                        ri.TypeRetom = sParam;
                    }
                    if (sName.IndexOf("ip-assoc:") == 0)
                    {
                        ri.PCIPadress = sParam;
                    }
                    if (sName.IndexOf("mac-assoc:") == 0)
                    {
                        ri.PCMAC = sParam;
                    }
                    if (sName.IndexOf("mac:") == 0)
                    {
                        ri.RetomMAC = sParam;
                    }
                    if (sName.IndexOf("revision:") == 0)
                    {
                        ri.revision = sParam;
                        try
                        {
                            // If the revision is not a plain unsigned integer, the exception is
                            // swallowed. ri.revision keeps the text, but DHCP and GEN1_V stay
                            // unset.
                            uint val = uint.Parse(sParam);
                            if (proc.GetBit(val, 32) == 1) //Старший значащий бит указывает параметр DHCP (1 – включено, 0 – выключено);
                            {
                                ri.DHCP = "+";
                            }
                            else
                            {
                                ri.DHCP = "-";
                            }
                            //Значения бит 24, 23 и 22 указывают диапазон номинального выходного напряжения на источник питания до 12 В («0» – значение отсутствует) 8
                            uint u22 = proc.GetBit(val, 22);
                            uint u23 = proc.GetBit(val, 23);
                            uint u24 = proc.GetBit(val, 24);
                            // Defaults to "6 В". Only the bit pattern 22 = 0, 23 = 1, 24 = 0
                            // selects "12 В"; every other combination keeps the default.
                            ri.GEN1_V = "6 В";
                            if (u22 == 0 && u23 == 1 && u24 == 0)
                            {
                                ri.GEN1_V = "12 В";
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    if (sName.IndexOf("fw:") == 0)
                    {
                        ri.Ver = sParam;
                        try
                        {
                            // Compared with the mediator's required version. Lower asks for a
                            // device firmware update, higher asks for a program update, and equal
                            // clears the note. For example, "1.2" is below 1.2.1 because its build
                            // part is undefined, so IsVerForChangeIP is false; "1.10" is above
                            // 1.2.1, so it is true.
                            Version ver = new Version(ri.Ver);
                            if (ver < mediator.NeedVersionRetom)
                            {
                                ri.Additional = "Требуется обновление прошивки Ретома ВЧ/64.";
                            }
                            else
                                if (ver > mediator.NeedVersionRetom)
                            {
                                ri.Additional = "Требуется обновление программы Ретом ВЧ/64.";
                            }
                            else { ri.Additional = string.Empty; }
                            //от 1.2.1 (реализован)
                            Version need121 = new Version(1, 2, 1);
                            ri.IsVerForChangeIP = ver >= need121;
                        }
                        catch (Exception)
                        {
                            // new Version throws for text such as "1" or "beta", so such a reply
                            // is marked as safe or test firmware, and IsVerForChangeIP keeps its
                            // default.
                            ri.Additional = "Безопасная или тестовая прошивка.";
                        }
                    }
                    if (sName.IndexOf("ip:") == 0)
                    {
                        ri.IPadress = sParam;
                    }
                    if (sName.IndexOf("ip-your:") == 0)
                    {
                        ri.myIPadress = sParam;
                    }
                    if (sName.IndexOf("sm:") == 0)
                    {
                        ri.Mask = sParam;
                    }
                    if (sName.IndexOf("gw:") == 0)
                    {
                        ri.Gateway = sParam;
                    }
                    if (sName.IndexOf("state:") == 0)
                    {
                        // Cuts the value at the first CRLF. If there is no CRLF, IndexOf returns
                        // -1, Remove throws, and the whole reply is dropped by the caller's catch.
                        sParam = sParam.Remove(sParam.IndexOf("\r\n"), sParam.Length - sParam.IndexOf("\r\n"));
                        ri.State = sParam;
                    }
                    #endregion
                }
            }
            else
            {
                return null;
            }
            ri.strTest1 = "";
            return ri;
        }
        /// <summary>
        /// Builds a zero-filled 1461-byte datagram. The 16-byte ASCII header comes first, and the
        /// bytes proc.FromHex returns for the stored Ids_IP_MAC string are copied from offset 16.
        /// The full buffer is always sent, whatever the length of the content.
        /// </summary>
        private byte[] GetDataSend()
        {
            try
            {
                //Буфер
                byte[] atrRetom = new byte[1461];

                byte[] value = proc.FromHex((string)proc.GetReesterData((byte)Reestr.Ids_IP_MAC));
                if (value == null)
                    return null;
                string strMAC = "MAC:RETOM-VCH64 ";
                byte[] s1 = Encoding.ASCII.GetBytes(strMAC);
                int i = 0;
                for (; i < s1.Length; i++)
                {
                    atrRetom[i] = s1[i];
                }
                // A decoded value longer than 1445 bytes runs past the buffer. The resulting
                // exception is caught below, and the method returns null.
                for (int j = 0; j < value.Length; j++)
                {
                    atrRetom[j + i] = value[j];
                }
                return atrRetom;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return null;
        }
        /// <summary>
        /// Sets the stop flag that DoCheckProg checks, gives the thread 100 ms to leave on its own,
        /// and then aborts it.
        /// </summary>
        public void RequestStop_CheckProg()
        {
            Console.WriteLine("CheckProg threads to terminate...");
            boStopCheckProg = true;

            if (CommunicationThreadCheckProg != null)
            {
                CommunicationThreadCheckProg.Join(100);
                CommunicationThreadCheckProg.Abort();
            }
        }
        /// <summary>
        /// Besides stopping the thread, this shuts down and closes the socket, which ends any
        /// Receive still blocking. Any exception from this close sequence is logged and ignored.
        /// </summary>
        public void RequestStop_CheckRetom()
        {
            Console.WriteLine("CheckRetom threads to terminate...");
            boStopCheckRetom = true;

            if (CommunicationThreadCheckRetom != null)
            {
                CommunicationThreadCheckRetom.Join(100);
                CommunicationThreadCheckRetom.Abort();
            }
            try
            {
                if (_udpClient != null)
                {
                    _udpClient.Client.Shutdown(SocketShutdown.Both);
                    _udpClient.Client.Close();
                    _udpClient.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Setting this false pauses the loop at its next check without ending the thread, and
        /// setting it true resumes it.
        /// </summary>
        public bool StartPortCheckProg
        {
            get { return boStartCheckProg; }
            set { boStartCheckProg = value; }
        }
        public bool StartPortCheckRetom
        {
            get { return boStartCheckRetom; }
            set { boStartCheckRetom = value; }
        }
        #endregion
        #endregion

        #region Base Window       
        /// <summary>
        /// Restarts the slide timer with its first tick 4 s after activation, so a reactivated
        /// window does not switch slides at once.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            if (SlidesTimer != null)
            {
                SlidesTimer.Change(4000, 4000);
            }
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            if (SlidesTimer != null)
            {
                SlidesTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void IndexWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Ticks begin 4 s after load and repeat every 4 s. The callback runs on a thread-pool
            // thread.
            SlidesTimer = new Timer(TimerProc, null, 4000, 4000);
        }
        #endregion

        private void TimerProc(object state)
        {
            // SlideShow is touched only through the dispatcher. The index wraps from the last item
            // back to 0; with three items it runs 0, 1, 2, 0.
            Dispatcher.Invoke((Action)(() =>
            {
                if (SlideShow.SelectedIndex == SlideShow.Items.Count - 1)
                    SlideShow.SelectedIndex = 0;
                else SlideShow.SelectedIndex++;
            })); ;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Both polling threads are stopped before the program window is closed, so no round is
            // in progress while windows shut down.
            RequestStop_CheckRetom();
            RequestStop_CheckProg();            
            if (IsManualExist) ManualWindow_.Close();            
        }
        #region Manual
        /// <summary>
        /// When a program window is already open, it is refocused, the temp directory is cleared,
        /// and true is returned. Callers then return without creating a second window.
        /// </summary>
        private bool ActivateCurrentWindow()
        {
            if (IsManualExist)
            {
                ManualWindow_.AddProcessingException();
                ManualWindow_.Activate();
                proc.DeleteTMPDirectory();
                return
                  true;
            }
            return false;
        }
        /// <summary>Создание окна руководства - обычное окно</summary>
        private void NewManualWindow(byte Type = 0)
        {
            // The flag is set before the window is built, so the double-click and Enter handlers
            // see it and reuse this window instead of opening another.
            IsManualExist = true;
            ManualWindow_ = new MainManualWindow(mediator, Type);
            ManualWindow_.Closed += (ManualEx_Closed);
            ManualWindow_.AddProcessingException();
            ManualWindow_.Show();
            ManualWindow_.Activate();
        }

        private void ManualEx_Closed(object sender, EventArgs e)
        {
            // Closing a program window cuts the network loop's current round short. In either mode
            // from local.only the launcher closes too; otherwise it returns to the taskbar in
            // normal state.
            boNextCheckRetom = true;
            IsManualExist = false;
            proc.DeleteTMPDirectory();
            if (Constants.AFC_T_Pribors_Enable || Constants.AFC_T_Enable)
            {
              this.Close();
            }
            else
            {
                this.ShowInTaskbar = true;
                this.WindowState = WindowState.Normal;
            }
        }
        #region AutoProv ListBox Events               

        /// <summary>
        /// A cleared selection only refreshes the frame. A real selection clears the other two
        /// lists, which raises their own SelectionChanged with -1, and then hands the index to this
        /// list's worker for the description.
        /// </summary>
        private void MainListBox_Manual_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((MainListBoxManual != null) && (MainListBoxManual.SelectedIndex == -1))
            {
                CheckSelectedItem(); return;
            }
            if (MainListBoxSpec != null) MainListBoxSpec.SelectedIndex = -1;
            if (MainListBoxAutoProv != null) MainListBoxAutoProv.SelectedIndex = -1;
            if (!ServiceThread_Manual.IsBusy) ServiceThread_Manual.RunWorkerAsync(MainListBoxManual.SelectedIndex);
        }

        private void ServiceThread_Manual_Work(object sender, DoWorkEventArgs e)
        {
            // Runs on the UI thread. Any failure in looking up the item, such as a missing
            // DataContext or a wrong item type, leaves the name "no", which hides the description.
            this.Dispatcher.Invoke((Action)(() =>
            {
                string s1 = "no";
                try
                {
                    ListBoxItemsManual itemsManual = (ListBoxItemsManual)MainListBoxManual.DataContext;
                    if ((e != null) && (itemsManual != null) && (itemsManual.Count > (int)(e.Argument)))
                    {
                        ListBoxItemRetomHF it1 = (ListBoxItemRetomHF)itemsManual[(int)(e.Argument)];
                        if (it1 != null) { s1 = it1.Name_res; }
                    }
                }
                catch (Exception) { }
                SetImageAndText(s1);
            }
            ));
        }

        /// <summary>
        /// Looks up the resource "&lt;Name_res&gt;_doc"; for example, the name "abc" gives
        /// "abc_doc". FindResource throws for a missing key, so the catch shows "no_doc" instead
        /// and clears boDoc.
        /// </summary>
        private void SetImageAndText(string stName)
        {
            Description.Visibility = stName == "no"
                        ? Visibility.Hidden : Visibility.Visible;
            try
            {
                FlowDocument d1 = (FlowDocument)this.FindResource(string.Format("{0}_doc", stName));
                if (d1 != null)
                {
                    Description.Document = d1;
                }
                boDoc = d1 != null;
            }
            catch (Exception)
            {
                FlowDocument d1 = (FlowDocument)this.FindResource(string.Format("no_doc", stName));
                if (d1 != null)
                {
                    Description.Document = d1;
                }
                boDoc = false;
            }
            CheckSelectedItem();
        }

        private void ServiceThread_Manual_Ended(object sender, RunWorkerCompletedEventArgs e) { }
        #endregion
        /// <summary>событие - если тач в одной области дважды</summary>
        public event EventHandler DoubleTouchDown;
        /// <summary>
        /// Runs the subscribers first, then opens the selected manual-list item through the same
        /// path as a double click.
        /// </summary>
        protected virtual void OnDoubleTouchDown()
        {
            if (DoubleTouchDown != null)
            {
                DoubleTouchDown(this, EventArgs.Empty);
                MainListBoxManual_TouchDown(this, null);
            }
        }
        /// <summary>
        /// Euclidean distance. Points (0,0) and (30,40) are 50 apart, which IsDoubleTap counts as
        /// close because the limit is 70.
        /// </summary>
        public static double GetDistanceBetweenPoints(Point p, Point q)
        {
            double a = p.X - q.X;
            double b = p.Y - q.Y;
            return Math.Sqrt(a * a + b * b);
        }
        /// <summary>
        /// A tap pairs with the previous one when it lands less than 70 units away and less than
        /// 0.7 s later. For the first tap the stopwatch reads zero, so it never pairs. After a
        /// pair, the stored location is cleared, so a third tap cannot pair with the second.
        /// </summary>
        private bool IsDoubleTap(TouchEventArgs e)
        {
            Point tapLocation = e.GetTouchPoint(this).Position;

            bool tapsCloseInDistance = false;
            if (_lastTapLocation.HasValue)
            {
                tapsCloseInDistance = GetDistanceBetweenPoints(tapLocation, _lastTapLocation.Value) < 70;
            }
            _lastTapLocation = tapLocation;
            TimeSpan timeBetweenLastTouch = _doubleTapStopwatch.Elapsed;
            _doubleTapStopwatch.Restart();
            bool tapsCloseInTime = timeBetweenLastTouch != TimeSpan.Zero && timeBetweenLastTouch < TimeSpan.FromSeconds(0.7);

            if (tapsCloseInTime && tapsCloseInDistance)
                _lastTapLocation = null;

            return tapsCloseInDistance && tapsCloseInTime;
        }
        #region
        Point? _lastTapLocation;
        /// <summary>
        /// The Spec list keeps its own location and stopwatch, so taps on one list never pair with
        /// taps on another.
        /// </summary>
        Point? _lastTapLocationSpec;
        readonly Stopwatch _doubleTapStopwatch = new Stopwatch();
        readonly Stopwatch _doubleTapStopwatchSpec = new Stopwatch();
        private void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (IsDoubleTap(e))
            {
                OnDoubleTouchDown();
            }
        }
        #endregion
        #region Manual ListBox
        /// <summary>
        /// Touch input reuses the double-click handler with null arguments, because that handler
        /// reads only the list's state.
        /// </summary>
        private void MainListBoxManual_TouchDown(object sender, TouchEventArgs e)
        {
            MainListBox_Manual_MouseDoubleClick(null, null);
        }

        private void MainListBoxManual_TouchEnter(object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Returns without action when the list is missing, when an open program window was just
        /// refocused, or when nothing is selected. Otherwise it minimizes the launcher and opens
        /// the window for the index; for example, index 6 gives type 3. Indexes 3 to 5 and above 6
        /// restore the launcher instead.
        /// </summary>
        private void MainListBox_Manual_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {            
            if ((MainListBoxManual == null) || ActivateCurrentWindow()
                    || (MainListBoxManual.SelectedIndex < 0))
                return;
            boNextCheckRetom = true;
            this.ShowInTaskbar = false;
            this.WindowState = WindowState.Minimized;
            switch (MainListBoxManual.SelectedIndex)
            {
                case 0: NewManualWindow(1); break;
                case 1: NewManualWindow(4); break;
                case 2: NewManualWindow(2); break;
                case 6: NewManualWindow(3); break;
                default: this.ShowInTaskbar = true; this.WindowState = WindowState.Normal; break;
            }
        }
        #endregion
        #region Spec ListBox
        /// <summary>событие - если тач в одной области дважды</summary>
        public event EventHandler DoubleTouchDownSpec;
        protected virtual void OnDoubleTouchDownSpec()
        {
            if (DoubleTouchDownSpec != null)
            {
                DoubleTouchDownSpec(this, EventArgs.Empty);
                MainListBoxSpec_TouchDown(this, null);
            } else {
                System.Windows.MessageBox.Show("DoubleTouchDownSpec == null");
            }
        }
        /// <summary>
        /// Same pairing rules as IsDoubleTap, using the Spec list's own location and stopwatch.
        /// </summary>
        private bool IsDoubleTapSpec(TouchEventArgs e)
        {
            Point tapLocation = e.GetTouchPoint(this).Position;

            bool tapsCloseInDistance = false;
            if (_lastTapLocationSpec.HasValue)
            {
                double dd = GetDistanceBetweenPoints(tapLocation, _lastTapLocationSpec.Value);
                tapsCloseInDistance = dd < 70;
                string.Format("GetDistanceBetweenPoints {0}", dd);
            }
            else
            { string.Format("_lastTapLocationSpec == null"); }
            _lastTapLocationSpec = tapLocation;
            TimeSpan timeBetweenLastTouch = _doubleTapStopwatchSpec.Elapsed;
            _doubleTapStopwatchSpec.Restart();
            bool tapsCloseInTime = timeBetweenLastTouch != TimeSpan.Zero 
                                && timeBetweenLastTouch < TimeSpan.FromSeconds(0.7);

            if (tapsCloseInTime && tapsCloseInDistance)
                _lastTapLocationSpec = null;

            return tapsCloseInDistance && tapsCloseInTime;
        }

        private void OnPreviewTouchDownSpec(object sender, TouchEventArgs e)
        {
            if (IsDoubleTapSpec(e))
            {
                OnDoubleTouchDownSpec();
            }
        }

        private void MainListBoxSpec_TouchDown(object sender, TouchEventArgs e)
        {
            // Acts only when called from OnDoubleTouchDownSpec with this as sender, not on a plain
            // touch routed from the list.
            if (sender == this)
            {
                MainListBox_Spec_MouseDoubleClick(null, null);
            }
        }

        private void MainListBoxSpec_TouchEnter(object sender, TouchEventArgs e)
        {
        }

        private void MainListBox_Spec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((MainListBoxSpec != null) && (MainListBoxSpec.SelectedIndex == -1))
            {
                CheckSelectedItem(); return;
            }
            if (MainListBoxManual != null) MainListBoxManual.SelectedIndex = -1;
            if (MainListBoxAutoProv != null) MainListBoxAutoProv.SelectedIndex = -1;
            // Unlike the other two lists, this handler also checks that the list exists before
            // starting its worker.
            if (!ServiceThread_Spec.IsBusy && (MainListBoxSpec != null)) ServiceThread_Spec.RunWorkerAsync(MainListBoxSpec.SelectedIndex);
        }

        /// <summary>
        /// The frame shows only when at least one of the three lists has a selection and the last
        /// description lookup found a matching resource. In every other case it is hidden.
        /// </summary>
        private void CheckSelectedItem()
        {
            if ((MainListBoxManual.SelectedIndex == -1) 
                && (MainListBoxAutoProv.SelectedIndex == -1)
                && (MainListBoxSpec.SelectedIndex == -1))
            {
                bgrBorderBlank.Visibility = Visibility.Hidden; return;
            }
            else
            {
                if (!boDoc)
                {
                    bgrBorderBlank.Visibility = Visibility.Hidden;
                    return;
                }                
            }
            bgrBorderBlank.Visibility = Visibility.Visible;
        }

        private void ServiceThread_Spec_Work(object sender, DoWorkEventArgs e)
        {
             // Same lookup as the manual worker, but for the Spec list and its ListBoxItemsSpec
             // data.
             this.Dispatcher.Invoke((Action)(() =>
                    {
                         string s1 = "no";
                         try
                         {
                             ListBoxItemsSpec itemsManual = (ListBoxItemsSpec)MainListBoxSpec.DataContext;
                             if ((e != null) && (itemsManual != null) && (itemsManual.Count > (int)(e.Argument)))
                             {
                                 ListBoxItemRetomHF it1 = (ListBoxItemRetomHF)itemsManual[(int)(e.Argument)];
                                 if (it1 != null) { s1 = it1.Name_res; }
                             }
                         }
                         catch (Exception) { }
                        SetImageAndText(s1);
                }));
        }

        private void ServiceThread_Spec_Ended(object sender, RunWorkerCompletedEventArgs e)
        {


        }
        /// <summary>Создание окна руководства - обычное окно</summary>
        private void NewSpecProgWindow(byte Type = 0)
        {
            // Same sequence as NewManualWindow. The windows opened here get the type codes 100 to
            // 109 from MainListBox_Spec_MouseDoubleClick.
            IsManualExist = true;
            ManualWindow_ = new MainManualWindow(mediator, Type);
            ManualWindow_.Closed += (ManualEx_Closed);
            ManualWindow_.AddProcessingException();
            ManualWindow_.Show();
            ManualWindow_.Activate();
        }

        private void MainListBox_Spec_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((MainListBoxSpec == null) || ActivateCurrentWindow()
                    || (MainListBoxSpec.SelectedIndex < 0))
                return;
            boNextCheckRetom = true;
            this.ShowInTaskbar = false;
            this.WindowState = WindowState.Minimized;
            // Index n from 0 to 9 opens type 100 + n; for example, index 4 opens 104. Any other
            // index restores the launcher.
            switch (MainListBoxSpec.SelectedIndex)
            {
                case 0: NewSpecProgWindow(100); break;
                case 1: NewSpecProgWindow(101); break;
                case 2: NewSpecProgWindow(102); break;
                case 3: NewSpecProgWindow(103); break;
                case 4: NewSpecProgWindow(104); break;
                case 5: NewSpecProgWindow(105); break;
                case 6: NewSpecProgWindow(106); break;
                case 7: NewSpecProgWindow(107); break;
                case 8: NewSpecProgWindow(108); break;
                case 9: NewSpecProgWindow(109); break;
                default: this.ShowInTaskbar = true; this.WindowState = WindowState.Normal; break;
            }
        }
        #endregion
        #region AutoProv ListBox
        private void MainListBox_AutoProv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((MainListBoxAutoProv != null) && (MainListBoxAutoProv.SelectedIndex == -1))
            {
                CheckSelectedItem(); return;
            }
            if (MainListBoxSpec != null) MainListBoxSpec.SelectedIndex = -1;
            if (MainListBoxManual != null) MainListBoxManual.SelectedIndex = -1;
            // This handler starts the worker without checking that the list exists, unlike the
            // Spec handler.
            if (!ServiceThread_AutoProv.IsBusy) ServiceThread_AutoProv.RunWorkerAsync(MainListBoxAutoProv.SelectedIndex);
        }

        private void ServiceThread_AutoProv_Work(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                string s1 = "no";
                try
                {
                    ListBoxItemsAutoProv itemsManual = (ListBoxItemsAutoProv)MainListBoxAutoProv.DataContext;
                    if ((e != null) && (itemsManual != null) && (itemsManual.Count > (int)(e.Argument)))
                    {
                        ListBoxItemRetomHF it1 = (ListBoxItemRetomHF)itemsManual[(int)(e.Argument)];
                        if (it1 != null) { s1 = it1.Name_res; }
                    }
                }
                catch (Exception) { }
                SetImageAndText(s1);
            }
            ));

        }

        private void ServiceThread_AutoProv_Ended(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void MainListBox_AutoProv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((MainListBoxAutoProv == null) || ActivateCurrentWindow()
                    || (MainListBoxAutoProv.SelectedIndex < 0))
                return;
            boNextCheckRetom = true;
            this.ShowInTaskbar = false;
            this.WindowState = WindowState.Minimized;
            // Indexes 0 to 5 map to types 4, 2, 5, 7, 6 and 3. Any other index puts the launcher
            // back in the taskbar in normal state.
            switch (MainListBoxAutoProv.SelectedIndex)
            {
                case 0: NewManualWindow(4); break;
                case 1: NewManualWindow(2); break;
                case 2: NewManualWindow(5); break;
                case 3: NewManualWindow(7); break;
                case 4: NewManualWindow(6); break;
                case 5: NewManualWindow(3); break;
                default: this.ShowInTaskbar = true; this.WindowState = WindowState.Normal; break;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Чтение настроек из xml-файла
        /// </summary>
        public bool LoadXmlFileSetup(string xmlfile)
        {
            // Returns true unless reading throws, in which case it returns false. Flags already
            // set by an earlier SETUP element keep their values.
            bool bErr = true;
            try
            {
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // With no resolver, external references in the file are not resolved.
                reader.XmlResolver = null;
                while (!reader.EOF)
                {
                    reader.Read();
                    // Every SETUP element is processed, so with several of them the last one wins.
                    // Each attribute enables its mode only when it parses as the integer 1; a
                    // missing attribute or any other value turns the mode off.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "SETUP") //Элемент SETUP в конфигурационном файле
                    {
                        int iTmp;
                        //если не определено, что включить АФЧХ
                        if (!int.TryParse(reader.GetAttribute("AFC_T"), NumberStyles.Integer, Ci, out iTmp))
                        {
                            Constants.AFC_T_Enable = false;
                        }
                        else
                        {
                            Constants.AFC_T_Enable = iTmp == 1;
                        }
                        if (!int.TryParse(reader.GetAttribute("AFC_T_PRIBORS"), NumberStyles.Integer, Ci, out iTmp))
                        {
                            Constants.AFC_T_Pribors_Enable = false;
                        }
                        else
                        {
                            Constants.AFC_T_Pribors_Enable = iTmp == 1;
                        }
                    } 
                }
                reader.Close();
            }
            catch
            {
                bErr = false;
            }
            return bErr;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            proc.DeleteTMPDirectory();
            // In either local.only mode, the program window of type 9 opens as soon as the
            // launcher loads, and the launcher itself stays minimized.
            if (Constants.AFC_T_Pribors_Enable || Constants.AFC_T_Enable)
            {
                this.ShowInTaskbar = false;
                this.WindowState = WindowState.Minimized;
                NewManualWindow(9);
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void MainListBox_AutoProv_KeyClick(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)//проиграть(запуск)
            {
                System.Diagnostics.Trace.WriteLine("AutoProv e.Key == Key.Enter");
                MainListBox_AutoProv_MouseDoubleClick(null, null);
            }

            // Tab deselects the item when the handler is attached to a ListBoxItem, which clears
            // the description through SelectionChanged.
            if (e.Key == Key.Tab)
            {
                System.Diagnostics.Trace.WriteLine("AutoProv e.Key == Key.Enter");
                ListBoxItem lb = sender as ListBoxItem;
                if ((lb != null) && lb.IsSelected)
                {
                    lb.IsSelected = false;
                }
            }
        }

        private void MainListBox_Manual_KeyClick(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)//проиграть(запуск)
            {
                System.Diagnostics.Trace.WriteLine("Manual e.Key == Key.Enter");
                MainListBox_Manual_MouseDoubleClick(null, null);
            }
        }

        private void MainListBox_Spec_KeyClick(object sender, KeyEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("MainListBox_Spec_KeyClick");
            if (e.Key == Key.Return)//проиграть(запуск)
            {
                System.Diagnostics.Trace.WriteLine("Spec e.Key == Key.Enter");
                MainListBox_Spec_MouseDoubleClick(null, null);
            }
        }

        private void MainListBoxManual_GotFocus(object sender, RoutedEventArgs e)
        {
            // Moving keyboard focus onto an item also selects it, so arrow and Tab navigation
            // drive SelectionChanged and the description.
            ListBoxItem lb = e.OriginalSource as ListBoxItem;
            if ((lb != null) && (!lb.IsSelected))
            {
                lb.IsSelected = true;
            }
        }
        private void MainListBoxAutoProv_GotFocus(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("MainListBoxAutoProv_GotFocus");
            ListBoxItem lb = e.OriginalSource as ListBoxItem;
            if ((lb != null) && (!lb.IsSelected))
            {
                lb.IsSelected = true;
            }
        }

        private void MainListBoxSpec_GotFocus(object sender, RoutedEventArgs e)
        {
            ListBoxItem lb = e.OriginalSource as ListBoxItem;
            if ((lb != null) && (!lb.IsSelected))
            {
                lb.IsSelected = true;
            }
        }

        private void MainListBoxAutoProv_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving an AutoProv item deselects it again, mirroring the selection made on focus.
            ListBoxItem lb = e.OriginalSource as ListBoxItem;
            if ((lb != null) && (lb.IsSelected))
            {
                lb.IsSelected = false;
            }
        }

        private void MainListBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null)
            {
                // Clears the whole list's selection when the list loses focus and hides the
                // description along with it.
                lb.SelectedIndex = -1;
            }
            Description.Visibility = Visibility.Hidden;
        }
	}
}
