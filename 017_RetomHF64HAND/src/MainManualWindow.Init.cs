/*
 * Sets up the main manual window before it is shown. A GroupMediator is created first, subscribed
 * to ReceiveMsg and handed to the CDrvRetom driver and to every instrument window, so it is the
 * shared channel between them. If a local version file sits beside the executable, the update
 * paths switch to their local variants and the driver parameters are read from that file. All
 * instrument windows are built into WP with the same mediator and driver. Then a version-check
 * thread is started and awaited, and startup messages are queued on the dispatcher so they run
 * only after Init returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using proc_func_const;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using System.Threading;

using System.Windows.Controls.Ribbon;
using System.Windows.Media.Effects;

using System.Windows.Threading;


using RetomHF64_HAND.pribors;

using DrvRetHF64;
using System.Windows.Controls.Primitives;
using System.Net.Sockets;

namespace RetomHF64_HAND
{
    public partial class MainManualWindow : System.Windows.Controls.Ribbon.RibbonWindow, INotifyPropertyChanged
    {
        public void Init()
        {
            // добавляем обработчик исключений процессингового потока для драйвера - ACom PowerPack
            AddProcessingException();
            SetConstatns();

            // Reloading before InitializeComponent lets saved settings be in place when XAML
            // bindings and the windows below read them.
            Properties.Settings.Default.Reload(); // чтоб все сохраненные настройки подгрузить

            // Must precede any use of named ribbon elements such as ribAutoAFC_IN1 and
            // SetBackGroundRibbon, which would be null before it.
            InitializeComponent(); 

            // Статусы показывать Первоначальное сообщение в логотипе
            vStatus = vLostPacket = vBadPacket = vNewVer = Visibility.Collapsed;


            // The mediator must exist before the driver and the windows, since each takes it in
            // its constructor.
            mediator = new GroupMediator();
            mediator.NeedVersionRetom = new Version(Properties.Resources.NeedVerRetom);
            // From here on, messages routed through the mediator reach ReceiveMsg in this window.
            mediator.SignOnMsg(ReceiveMsg);

            // Writes a separator into the debug log at level 0 to mark the start of a session.
            AddStringToDebugWindow(string.Format("----------------------------------------------------------------------------------------------------------------"
             ), 0);

            ((System.Windows.Threading.DispatcherObject)this).Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Queued with BeginInvoke, so it runs only after Init finishes and the
                        // dispatcher drains its queue.
                        SendMsg(10001, 1, string.Format("Старт программы {0}", DateTime.Now));
                    }));

            // The driver is built on the shared mediator, so its messages go to the same
            // subscribers as the windows' messages.
            retdrv = new DrvRetHF64.CDrvRetom(mediator);

            // начало обработки файла XML с именами местными для загрузки и проверки обновлений
            Constants.stPathForUpdate = Properties.Resources.PathForUpdate;
            // These are the defaults, and they are replaced below only when the local version file
            // is found.
            Constants.stPathForCheckNewVersion = Properties.Resources.PathForCheckNewVersion;


            string stSetupPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string stSetupFullName = System.IO.Path.Combine(stSetupPath, Properties.Resources.stNameFileLocalVersion);
            // The presence of this file alone decides local mode; its contents are read only
            // through LoadXmlFileSetup.
            boDynamicsLocal = File.Exists(stSetupFullName);
            if (boDynamicsLocal == true)
            {
                Constants.stPathForUpdate = Properties.Resources.PathForUpdate_Local;
                Constants.stPathForCheckNewVersion = Properties.Resources.PathForCheckNewVersion_Local;
                // The driver parameters are replaced from the local file, so the iDebug and
                // iRgenFull checks below see these loaded values.
                retdrv._RetomHF64_Parameters_.LoadXmlFileSetup(stSetupFullName);

            }

            // конец обработка файла XML с именами местными для загрузки и проверки обновлений

            if (retdrv != null)
                if (retdrv._RetomHF64_Parameters_ != null)
                    if (retdrv._RetomHF64_Parameters_.iDebug > 0)
                    {
                        // Any iDebug above zero reveals these two ribbon entries, and zero or less
                        // keeps their XAML visibility.
                        ribAutoAFC_IN1.Visibility = ribOscil_ADC2.Visibility = Visibility.Visible;
                    }

            // 27 slots are filled below, so the remaining entries stay null and any loop over WP
            // must skip them. Adding more than 35 windows would make the byte index throw.
            WP = new WindowPribor[35]; // сейчас используется 35 возможных окон для вызова из основного окна
            byte iP = 0;
            WP[iP++] = GEN_1 = new Generator_Out_1(mediator) { drv = retdrv };
            if ((retdrv._RetomHF64_Parameters_ != null) &&
                (retdrv._RetomHF64_Parameters_.iRgenFull == 1) &&
                (GEN_1.RB_R_0 != null)
                )
            {
                // The R_0 radio button is enabled only when iRgenFull equals 1 and the control
                // exists.
                GEN_1.RB_R_0.IsEnabled = true;
            }

            WP[iP++] = GEN_2_AC = new Generator_Out_2_AC(mediator) { drv = retdrv };
            WP[iP++] = GEN_2_DC = new Generator_Out_2_DC(mediator) { drv = retdrv };

            WP[iP++] = Mult_1_U = new Mult_ADC1_U(mediator) { drv = retdrv };
            WP[iP++] = Digital_In = new Digital_IN(mediator) { drv = retdrv };

            WP[iP++] = Digital_Out = new Digital_OUT(mediator) { drv = retdrv };
            WP[iP++] = Digital_InOut_6432 = new Digital_INOUT_6432(mediator) { drv = retdrv };

            // This window gets a back-reference to the main window through wParetn, along with the
            // driver.
            WP[iP++] = FINDANDCONN_RHF = new FindAndConnectRHF(mediator) { wParetn = this, drv = retdrv, TypeWindow = 1 };
            // This window and Oscil_2 receive the driver through the constructor rather than the
            // drv initializer.
            WP[iP++] = Mult_2_Uni = new Mult_IN_2_UNIVERSAL(mediator, retdrv);

            WP[iP++] = Mult_1_F = new Mult_IN_1_F(mediator) { drv = retdrv };
            WP[iP++] = MSec = new MSecundomer(mediator) { drv = retdrv };
            WP[iP++] = Oscil_1 = new Ocsil_IN1(mediator) { drv = retdrv };
            WP[iP++] = Oscil_2 = new Ocsil_IN2(mediator, retdrv);

            WP[iP++] = Oscil_1_RMS = new Ocsil_IN1_RMS(mediator) { drv = retdrv };
            WP[iP++] = Oscil_2_RMS = new Ocsil_IN2_RMS(mediator, null) { drv = retdrv };

            WP[iP++] = _AFC = new AFC(mediator) { drv = retdrv, TypeWindow = 1 };
            WP[iP++] = _AFC_T = new AFC_T(mediator) { drv = retdrv, TypeWindow = 1 };
            WP[iP++] = _AFC_T_N = new AFC_T_N(mediator) { drv = retdrv, TypeWindow = 1 };
            WP[iP++] = _AX = new AX(mediator) { drv = retdrv, TypeWindow = 1 };
            WP[iP++] = _RZ = new RZ(mediator) { drv = retdrv, TypeWindow = 1 };
            WP[iP++] = _Panorama = new Panorama_ADC1(mediator) { drv = retdrv, TypeWindow = 1 };
            WP[iP++] = _AutoAFC_IN1 = new AutoAFC_IN1(mediator) { drv = retdrv, TypeWindow = 1 };
            WP[iP++] = SelV = new SELECT_ADC1(mediator) { drv = retdrv };

            arrboStart = new bool[4];
            // Four start flags are cleared before the four ФП windows, which also get a
            // back-reference to this window.
            arrboStart[0] = arrboStart[1] = arrboStart[2] = arrboStart[3] = false;
            // Each of the four ФП windows gets a distinct second argument from 0 to 3.
            WP[iP++] = _ФП_A_кабель = new ФП_A_кабель(mediator, 2) { drv = retdrv, wParetn = this };
            WP[iP++] = _ФП_Zвх_кабель = new ФП_Zвх_кабель(mediator, 0) { drv = retdrv, wParetn = this };
            WP[iP++] = _ФП_Zвх_линия = new ФП_Zвх_линия_RZ(mediator, 1) { drv = retdrv, wParetn = this };
            WP[iP++] = _ФП_A_линия = new ФП_A_линия(mediator, 3) { drv = retdrv, wParetn = this };


            SetBackGroundRibbon();
            // также запускается нить обработки обновления программы
            // начало обработки нити обработки обновления
            bool boErr = false;
            // The thread runs DoCheckNewVersionProgramm in parallel with the UI.
            CommunicationThreadCheckNewVersionProgramm = new Thread(DoCheckNewVersionProgramm);
            CommunicationThreadCheckNewVersionProgramm.Start();
            Console.WriteLine(" Starting worker thread check new version ПО РетомомВЧ64...");
            double WAIT_CONNECTION_IN_SEC = 25;
            DateTime dtStart = DateTime.Now;
            // The loop spins until the thread reports alive. If that takes more than 25 seconds,
            // for example 25.3 elapsed, it stops with boErr set and the update check is treated as
            // not started.
            while (CommunicationThreadCheckNewVersionProgramm.IsAlive == false)
            {

                if ((DateTime.Now - dtStart).TotalMilliseconds / 1000.0 > WAIT_CONNECTION_IN_SEC)
                {
                    boErr = true;
                    break;
                }
                Console.WriteLine("CDrvRetom: Ждём запуска CommunicationThreadCheckNewVersionProgramm...");
            }
            boStartCheckNewVersionProgramm = (!boErr);

            string st2 = boErr ? "Запуск CommunicationThreadCheckNewVersionProgramm не произведен, программа не будет проверять наличие обновлений..." : "Запуск CommunicationThreadCheckNewVersionProgramm произведен успешно...";
            Console.WriteLine(st2);

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
            {
                // The last argument is 1 when the start failed and 2 when it succeeded.
                SendMsg(10001, 1, st2, (boErr ? 1 : 2));
            }));
            // конец обработки нити обработки обновления
            // обращение к драйверу для того, чтобы установить состояние "загрузка ПО"
            CheckVersion(true);

            // если В ЭТОМ МЕСТЕ ОПЯТЬ ПАДАЕТ - ТО ЭТО ПОТОМУ ЧТО СВЯЗЬ С УСТРОЙСТВОМ 
            // ПЕРВЫМ ОТПРАВЛЯЕТ ПОСЛАТЬ ПАКЕТ ВЕРСИЙ, А ЗАТЕМ НА КАЖДЫЙ ЗАПРОС РЕТОМА ПАКЕТ СТАТУСА,
            // ТОЧНЕЕ ПОСЛЕ ОБРАБОТКИ РЕТОМОМ СТАТУСА ВЕРСИЙ (ТО ЕСТЬЬ ОН НЕ ПОНИМАЕТ ЧЕГО ХОЧЕТ ПРОГРАММА)
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Queued after CheckVersion(true), so message 5 goes out only once the version
                // request has been issued.
                SendMsg(10001, 5);
            }));
        }
    }
}
