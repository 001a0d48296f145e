/*
 * Receives the events that instrument windows and the driver report to the main window, keyed by a
 * message number and a command number, with up to six boxed parameters. Message 102 turns block
 * overheat and cool-down reports into pop-up notices. Message 10001 drives the status text,
 * passive and active instrument modes, the coefficient file received from the device, connection
 * loss and recovery, and ribbon button locking. The branches share retdrv, mediator,
 * iAttemptCounter, the bound status properties and the ribbon controls. Command 5 or 102 arms
 * iAttemptCounter, later 101 reports spend it on reconnect attempts, and 100 marks the link as up.
 */
using DrvRetHF64;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Serialization;
using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;
using proc_func_const;
using Application = System.Windows.Application;






using System.Windows.Threading;
using OxyPlot.Axes;
using OxyPlot;
using OxyPlot.Series;
using DrvRetHF64;
using proc_func_const;





using System.Windows.Media.Animation;
using OxyPlot;

using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;

using System.Text;

using System.IO;
using System.Windows;
using System.Windows.Controls;


using System.ComponentModel;
using OxyPlot;


using System.Collections;
using System.Numerics;
using System.Linq;
using OxyPlot.Axes;

using OxyPlot.Series;

using System.Windows.Controls;

using System.Windows.Shapes;
using System.Windows.Threading;

using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;


namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для MainManualWindow.xaml
    /// </summary>
    public partial class MainManualWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region сообщения для мэйн

        /// <summary>
        /// прием сообщений из отображаемых окон
        /// 0 - Сообщение
        /// 1 - Команда
        /// 2 - Параметры в объекте - Проверяется ТИП ПЕРВОГО порядка
        /// 3 - ...
        /// </summary>
        public void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // Only the first parameter's type decides which payload a branch accepts. A null
            // oParam1 yields TypeCode.Empty, so every branch that tests for Byte, String, UInt64
            // or Object does nothing on null. The match is exact: a boxed int sent where UInt64 is
            // expected is ignored, not converted. Reference payloads such as an ArrayList or a
            // window report TypeCode.Object.
            TypeCode ParamTypeCode = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            if (oParam2 != null) Type.GetTypeCode(oParam2.GetType());
            if (oParam3 != null) Type.GetTypeCode(oParam3.GetType());

            // Unknown message numbers fall through the switch and are ignored, as are unknown
            // command numbers inside each message.
            switch (message)
            {
                case 102L:
#region Перегрев и охлаждение блоков
                    // Commands 118 and 119 carry the block number as a boxed byte in oParam1. Both
                    // use the same guard and the same block labels, so a cool-down notice can only
                    // appear for a block that could also have raised an overheat notice.
                    switch (command)
                    {
                        case 118L: /// перегрев блока
                            {
                                if (ParamTypeCode == TypeCode.Byte)
                                {
                                    byte bBlock = (byte)oParam1;
                                    var par_ = retdrv._RetomHF64_Parameters_;
                                    // A notice is raised only when parameters are loaded and the
                                    // block's own flag is non-zero: block 1 needs bDT_GEN2, block
                                    // 2 needs bDT_IN1 and block 4 needs bDT_GEN1. Any other block
                                    // number, such as 3, fails every alternative and produces
                                    // nothing. Block 4 also produces nothing while bDT_GEN1 is
                                    // zero.
                                    if (par_ != null && ((bBlock == 1 && par_.bDT_GEN2 != 0) || (bBlock == 2 && par_.bDT_IN1 != 0) || (bBlock == 4 && par_.bDT_GEN1 != 0)))
                                    {
                                        string stBlock = "не изв.";
                                        bool boShow = true;
                                        switch (bBlock)
                                        {
                                            case 1:
                                                stBlock = "Выход 2";
                                                break;
                                            case 2:
                                                stBlock = "Вход 1";
                                                break;
                                            // For block 4 the notice is also suppressed when the
                                            // first generator is known to be off. A bOn that has
                                            // no value counts as unknown, so the notice is still
                                            // shown in that case.
                                            case 4:
                                                stBlock = "Выход 1";
                                                /// генератор выключен - не сообщаем
                                                if (par_.Gen1.ParamGen.bOn.HasValue && !par_.Gen1.ParamGen.bOn.Value) boShow = false;
                                                break;
                                        }

                                        if (boShow)
                                        {
                                            // The notice goes out twice, to ExMessageWin10sek and
                                            // to MessageWin, each on its own new thread that
                                            // receives the formatted text as its start argument.
                                            // Neither notice window holds up this method. Each
                                            // start happens inside Dispatcher.Invoke, which blocks
                                            // the caller until the UI thread has run it.
                                            Thread Exttt = new Thread(new ParameterizedThreadStart(ExMessageWin10sek));
                                            Dispatcher.Invoke((Action)(() =>
                                            {
                                                Exttt.Start(string.Format("Ретом ВЧ64 перегрев блока - {0}, {1} ", stBlock, DateTime.Now));
                                            }));
                                            Thread ttt = new Thread(new ParameterizedThreadStart(MessageWin));
                                            Dispatcher.Invoke((Action)(() =>
                                            {
                                                ttt.Start(string.Format("Ретом ВЧ64 перегрев блока - {0}, {1}  ", stBlock, DateTime.Now));
                                            }));
                                        }
                                    }
                                }
                            }
                            break;

                        case 119L: /// блок охладился
                            {
                                if (ParamTypeCode == TypeCode.Byte)
                                {
                                    byte bBlock = (byte)oParam1;
                                    var par_ = retdrv._RetomHF64_Parameters_;
                                    // This uses the same guard as the overheat case but has no
                                    // generator-off check, so a cool-down notice for block 4 is
                                    // shown even when the first generator is switched off.
                                    if (par_ != null && ((bBlock == 1 && par_.bDT_GEN2 != 0) || (bBlock == 2 && par_.bDT_IN1 != 0) || (bBlock == 4 && par_.bDT_GEN1 != 0)))
                                    {
                                        string stBlock = "не изв.";
                                        switch (bBlock)
                                        {
                                            case 1:
                                                stBlock = "Выход 2";
                                                break;
                                            case 2:
                                                stBlock = "Вход 1";
                                                break;
                                            case 4:
                                                stBlock = "Выход 1";
                                                break;
                                        }

                                        // As in the overheat branch, both notice handlers get the
                                        // text on separate threads started from the UI thread,
                                        // with the current time appended after the block label.
                                        Thread Exttt = new Thread(new ParameterizedThreadStart(ExMessageWin10sek));
                                        Dispatcher.Invoke((Action)(() =>
                                        {
                                            Exttt.Start(string.Format("Ретом ВЧ64 блок - {0} охладился, {1} ", stBlock, DateTime.Now));
                                        }));
                                        Thread ttt = new Thread(new ParameterizedThreadStart(MessageWin));
                                        Dispatcher.Invoke((Action)(() =>
                                        {
                                            ttt.Start(string.Format("Ретом ВЧ64 блок - {0} охладился, {1}  ", stBlock, DateTime.Now));
                                        }));
                                    }
                                }
                            }
                            break;
                     }
#endregion

                    break;

                // Commands 96, 97 and 106 read or write WPF controls directly, without the
                // Dispatcher, so they must be sent from the UI thread. WPF throws
                // InvalidOperationException when a control is touched from another thread. The
                // other commands that change the UI marshal that work through Dispatcher
                // themselves.
                case 10001L:
                    switch (command)
                    {
                        #region Подсказки
                        // Commands 96 and 97 show and hide tb_FileCoefLoad. Each changes the
                        // control only from the opposite state, so repeating a command leaves it
                        // as it is.
                        case 96L:
                            if (tb_FileCoefLoad.Visibility == Visibility.Collapsed)
                                tb_FileCoefLoad.Visibility = Visibility.Visible;
                            break;

                        case 97L:
                            if (tb_FileCoefLoad.Visibility == Visibility.Visible)
                                tb_FileCoefLoad.Visibility = Visibility.Collapsed;
                            break;

                        case 10001L: /// Есть сообщение, что нужно обновить прошивку из-за несовесимости ПО
                            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => {
                                // When oParam1 is a string, it becomes the warning text after the
                                // fixed prefix. Any other payload, including null, shows the fixed
                                // firmware warning instead. vStatus is made visible in both cases
                                // so the status line appears.
                                if (ParamTypeCode == TypeCode.String) stStatus = string.Format("Внимание! {0}", (string)oParam1);
                                                                 else stStatus = string.Format("Внимание! Необходимо обновить прошивку Ретом ВЧ64");
                                vStatus = Visibility.Visible;
                            }));
                            break;

                        case 10002L: /// Есть сообщение, что идет обновление прошивки
                            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => {
                                // This follows the same pattern as command 10001, with a fixed
                                // text about a firmware update in progress as the fallback when no
                                // string is given.
                                if (ParamTypeCode == TypeCode.String) stStatus = string.Format("Внимание! {0}", (string)oParam1);
                                else stStatus = string.Format("Внимание! Происходит обновление прошивки Ретома ВЧ64");
                                vStatus = Visibility.Visible;
                            }));
                            break;
                        #endregion


                        #region установка активных/пассивных режимов приборов

                        // Switches every instrument window to passive mode. The list matches the
                        // enable list in command 70; keep the two lists in step
                        // when adding a window.
                        case 69L:  //// переводим приборы всего Ретома в пассивный режим
                            GEN_1.DisableMediator();
                            GEN_2_AC.DisableMediator();
                            GEN_2_DC.DisableMediator();
                            Mult_1_U.DisableMediator();
                            Mult_2_Uni.DisableMediator();
                            Mult_1_F.DisableMediator();
                            SelV.DisableMediator();
                            Digital_In.DisableMediator();
                            Digital_Out.DisableMediator();
                            Digital_InOut_6432.DisableMediator();
                            Oscil_1.DisableMediator();
                            Oscil_1_RMS.DisableMediator();
                            Oscil_2_RMS.DisableMediator();
                            Oscil_2.DisableMediator();
                            _Panorama.DisableMediator();
                            MSec.DisableMediator();

                            break;
                        // Reverse of command 69.
                        case 70L:  //// переводим приборы всего Ретома в активный режим
                            GEN_1.EnableMediator();
                            GEN_2_AC.EnableMediator();
                            GEN_2_DC.EnableMediator();
                            Mult_1_U.EnableMediator();
                            Mult_2_Uni.EnableMediator();
                            Mult_1_F.EnableMediator();
                            SelV.EnableMediator();
                            Digital_In.EnableMediator();
                            Digital_Out.EnableMediator();
                            Digital_InOut_6432.EnableMediator();
                            Oscil_1.EnableMediator();
                            Oscil_1_RMS.EnableMediator();
                            Oscil_2_RMS.EnableMediator();
                            Oscil_2.EnableMediator();
                            _Panorama.EnableMediator();
                            MSec.EnableMediator();
                            break;
                        #endregion

                        case 124L: /// внешнее напряжение на 'Выход 1' - выход отключен
                            // The first Invoke sends two follow-up messages through SendMsg on the
                            // UI thread. Because Invoke waits, both are sent before the second
                            // Invoke opens the warning box with this window as its owner.
                            Dispatcher.Invoke((Action)(() =>
                            {
                                SendMsg(10L, 2L);
                                SendMsg(111L, 1L, 101L);
                            }));
                            Dispatcher.Invoke((Action)(() =>
                            {
                                MessageBoxEx.Show(this, "Присутствует внешнее напряжение на 'Выход 1'.\n'Выход 1' отключен.\nПроверьте схему соединения", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 10000, false);
                            }));
                            break;

                        case 133L: /// загрузка файла с Ретома

                            {
                                // Command 133 handles only an Object payload, which is what an
                                // ArrayList of byte arrays reports. A null, string or primitive
                                // payload matches no case and is dropped.
                                switch (ParamTypeCode)
                                {
                                    case TypeCode.Object:
                                        {

                                        // The file name embeds the device number formatted with
                                        // "0", which means no decimal places, or XXXX while no
                                        // device information (RI) is present. For example, device
                                        // number 1234 gives the fixed prefix, then 1234, then
                                        // .xml.
                                        string FileName_ = string.Format("f_RETOM_HF64_{0}.xml", (retdrv._RetomHF64_Parameters_.RI == null ? "XXXX" : retdrv._RetomHF64_Parameters_.RI.Number.ToString("0")));

                                        /// сохраним в папку с временными файлами программы
                                        string stPathTmpDir = Environment.GetEnvironmentVariable("temp") + @"\dynamics\retomhf64\";

                                        // The temp folder is built from the TEMP environment
                                        // variable plus a fixed subfolder. It is created through
                                        // proc.CheckCreateDirectory before anything is written
                                        // into it.
                                        proc.CheckCreateDirectory(stPathTmpDir);

                                        // The file write runs on the UI thread through a blocking
                                        // Invoke, so the sender waits until the file has been
                                        // written or the write has failed.
                                        Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                                {
                                                    if (stPathTmpDir != null)
                                                    {

                                                        string path_tmp = System.IO.Path.Combine(stPathTmpDir, FileName_);

                                                        try
                                                        {
                                                            // Any earlier file with the same name is deleted
                                                            // first. This matters because FileMode.OpenOrCreate
                                                            // does not truncate: a shorter payload written over
                                                            // an old, longer file would leave the old tail in
                                                            // place.
                                                            proc.FileDelete(path_tmp, true);

                                                            // The cast assumes the Object payload is an
                                                            // ArrayList. Any other object type throws
                                                            // InvalidCastException, which the outer catch writes
                                                            // to the console.
                                                            ArrayList ListBuffer = (ArrayList)oParam1;
                                                            try
                                                            {
                                                                // FileShare.None stops other handles from opening
                                                                // the file while the chunks are written.
                                                                using (FileStream fs = new FileStream(path_tmp, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                                                                {
                                                                    StreamWriter sw = new StreamWriter(fs);

                                                                    if (ListBuffer != null)
                                                                        foreach (byte[] curBuffer in ListBuffer)
                                                                        {
                                                                            // Chunks are written in list order, and the first
                                                                            // null entry ends the file, so entries after a null
                                                                            // are dropped. For example, a list of A, B, null, C
                                                                            // writes only A and then B.
                                                                            if (curBuffer == null) break;
                                                                            // Each chunk is decoded as ASCII, so any byte above
                                                                            // 127 becomes '?' in the written text. The
                                                                            // StreamWriter then encodes as UTF-8, which leaves
                                                                            // ASCII characters unchanged byte for byte.
                                                                            string Data_ = System.Text.Encoding.ASCII.GetString(curBuffer);
                                                                            sw.Write(Data_);
                                                                        }
                                                                    // Flush and Close push the buffered text into the
                                                                    // FileStream before the using block ends. Closing
                                                                    // the writer also closes the stream, so the later
                                                                    // Dispose of the stream has nothing left to do.
                                                                    sw.Flush();
                                                                    sw.Close();
                                                                }

                                                                // The saved file is parsed only when the user has
                                                                // chosen to take coefficients from the device.
                                                                // Otherwise it just stays in the temp folder.
                                                                if (mediator.boLoadKoefFromRetom)
                                                                {

                                                                    // The load is queued with BeginInvoke from code
                                                                    // already running on the UI thread. It therefore
                                                                    // runs after the current Invoke has returned and the
                                                                    // sender is no longer waiting. mediator.obj must be
                                                                    // an object array with at least two slots. Those two
                                                                    // slots are reset to the not-loaded text and an
                                                                    // empty string before retdrv.LoadXmlFileCoef runs.
                                                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                                                    {
                                                                        ((object[])mediator.obj)[0] = "не загружен из РетомаВЧ";
                                                                        ((object[])mediator.obj)[1] = "";
                                                                        // The success or failure text, including the temp
                                                                        // path, is sent through SendMsg as message 10001
                                                                        // with command 1, the same pair that this method
                                                                        // handles as a debug line.
                                                                        if (!retdrv.LoadXmlFileCoef(path_tmp)) SendMsg(10001L, 0x1L, string.Format("Не смогли прочитать из РетомаВЧ коэф {0}", path_tmp));
                                                                        else SendMsg(10001L, 0x1L, string.Format("Прочитали из РетомаВЧ коэф {0}", path_tmp));
                                                                        // The ribbon background is refreshed whether or not
                                                                        // the coefficient load succeeded.
                                                                        SetBackGroundRibbon();

                                                                    }));
                                                                }
                                                            }
                                                            catch (Exception Exept)
                                                            {
                                                                // Errors during the write, such as a locked temp
                                                                // path, go only to the console. No status text or
                                                                // box reports them, and the coefficient load is
                                                                // skipped because it comes after the write.
                                                                Console.WriteLine("Ошибка при чтении - {0}.", Exept.Message);
                                                            }

                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Console.WriteLine(e.ToString());
                                                        }


                                                    }
                                                }));
                                        }
                                        break;
                                }
                            }
                            break;

                        case 5L: /// загрузка файла с локального диска последнего реома, к которому был доступ

                            {

                                // Command 5 reads the description of the last device used from a
                                // file under the user's Documents folder (SpecialFolder.Personal)
                                // plus Constants.MainDir. The folder is created first, so the path
                                // exists even on a first run. No payload is read.
                                string PathApplicaton = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Constants.MainDir;
                                proc.CheckCreateDirectory(PathApplicaton);

                                string NameFile = Constants.NameFileRetomHF64;
                                string stPathFileLastRetom = System.IO.Path.Combine(PathApplicaton, NameFile);

                                /// тут нужно использовать метод диспатчера, так как сравнивать идет с объектом, созданным в потоке 'Диспатчера'
                                if (!Dispatcher.CheckAccess())
                                {
                                    // When called off the UI thread, the whole sequence (file
                                    // load, ribbon refresh, counter setup and connection) is
                                    // queued, and the method returns at once. The same steps after
                                    // this block run only when the sender is already on the UI
                                    // thread.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        retdrv.LoadXmlFileLastRetom(stPathFileLastRetom);
                                        SetBackGroundRibbon();
                                        if (mediator != null && mediator.boConnectLastRetomHF)
                                        {
                                            /// Если стоит галка загрузить коэф из Ретома, то
                                            /// загружаем 5 раз 
                                            iAttemptCounter = mediator.boLoadKoefFromRetom ? 5 : 10; /// 10 - эквивалентно около минуте
                                            // The counter set just above decides how many later
                                            // connection-loss reports (command 101) are answered
                                            // with another connection attempt instead of an error.
                                            // For example, with boLoadKoefFromRetom set the
                                            // counter is 5, so five losses each call
                                            // ConnectToLastDevice and the sixth shows the
                                            // lost-connection status. Without that option the
                                            // counter is 10.
                                            ConnectToLastDevice();
                                        }
                                        else
                                        {
                                            // Without the auto-connect option the counter is
                                            // cleared, so the first connection loss reported by
                                            // command 101 is shown immediately.
                                            iAttemptCounter = 0;
                                        }
                                    }));
                                    return;
                                }
                                else
                                {
                                    // On the UI thread the file is loaded synchronously, and the
                                    // steps below run in the sender's own call.
                                    retdrv.LoadXmlFileLastRetom(stPathFileLastRetom);
                                }

                                SetBackGroundRibbon();
                                if (mediator != null && mediator.boConnectLastRetomHF)
                                {
                                    /// Если стоит галка загрузить коэф из Ретома, то
                                    /// загружаем 5 раз 
                                    iAttemptCounter = mediator.boLoadKoefFromRetom ? 5 : 10; /// 10 - эквивалентно около минуте
                                    ConnectToLastDevice();
                                }
                                else
                                {
                                    iAttemptCounter = 0;
                                }
                            }

                            break;




                        case 4L: /// Включение-Выключение режима симуляции

                            {

                                // Command 4 refreshes the demo label and the ribbon after the
                                // driver's work mode changes. Off the UI thread, Invoke makes the
                                // sender wait until the label is updated.
                                // retdrv.DriverWorkRegim(0) returning true hides tb_demo, and
                                // false shows it.
                                if (!Dispatcher.CheckAccess())
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        tb_demo.Visibility = retdrv.DriverWorkRegim(0) ? Visibility.Hidden : Visibility.Visible;
                                        SetBackGroundRibbon();
                                    }));
                                }
                                else
                                {
                                    tb_demo.Visibility = retdrv.DriverWorkRegim(0) ? Visibility.Hidden : Visibility.Visible;
                                    SetBackGroundRibbon(); 
                                }
                            }
                            break;

                        case 2L: /// Количество потерянных пакетов

                            {

                                // Lost-packet counts are shown only in debug mode. When parameters
                                // are loaded and iDebug is 0, the indicator is hidden and the
                                // method returns. If retdrv or its parameters are null, the count
                                // is still processed.
                                if ((retdrv != null) && (retdrv._RetomHF64_Parameters_ != null) && retdrv._RetomHF64_Parameters_.iDebug == 0)
                                {
                                    vLostPacket = Visibility.Collapsed;
                                    return;
                                }

                                // The count must arrive as a boxed ulong. A value of 0 hides the
                                // indicator and any other value shows it; for example, 12 shows
                                // the prefix followed by 12.
                                if (ParamTypeCode == TypeCode.UInt64)
                                {
                                    if (!Dispatcher.CheckAccess())
                                    {
                                        Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                        {
                                            ulong _temp_ = (ulong)oParam1;
                                            vLostPacket = _temp_ == 0 ? Visibility.Collapsed : Visibility.Visible;
                                            stLostPacket = string.Format("Потеряно пакетов {0}", _temp_);
                                        }));
                                    }
                                    else
                                    {

                                        ulong _temp = (ulong)oParam1;
                                        vLostPacket = _temp == 0 ? Visibility.Collapsed : Visibility.Visible;
                                        stLostPacket = string.Format("Потеряно пакетов {0}", _temp);
                                    }

                                    // This runs after the synchronous update, so stLostPacket
                                    // already holds the new text when it is copied to debug window
                                    // instance 0.
                                    AddStringToDebugWindow(stLostPacket, 0);
                                }
                            }
                            break;

                        case 3L: /// Количество плохих пакетов

                            {

                                if ((retdrv != null) && (retdrv._RetomHF64_Parameters_ != null) && retdrv._RetomHF64_Parameters_.iDebug == 0)
                                {
                                    vBadPacket = Visibility.Collapsed;
                                    return;
                                }

                                // The bad-packet count follows the same rules as the lost-packet
                                // count: debug mode only, a boxed ulong payload, and 0 hides the
                                // indicator.
                                if (ParamTypeCode == TypeCode.UInt64)
                                {
                                    // Invoke is synchronous whether or not the sender is on the UI
                                    // thread, so stBadPacket is always updated before the debug
                                    // line below copies it.
                                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        ulong _temp = (ulong)oParam1;
                                        vBadPacket = _temp == 0 ? Visibility.Collapsed : Visibility.Visible;
                                        stBadPacket = string.Format("Плохие пакеты {0}", _temp);
                                    }));

                                    AddStringToDebugWindow(stBadPacket, 0);

                                }

                            }
                            break;
                        case 1L: /// Показ отладочной информации
                            {

                                // The LED refresh is queued with BeginInvoke and not awaited, so
                                // it may run after the debug line below has been added. SetSostLED
                                // gets the device information from GetRI when boRI reports it
                                // available. Otherwise it gets null and false, including when
                                // retdrv is null.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    if (retdrv != null)
                                    {
                                        proc_func_const.RetomInformation temp_ = retdrv.boRI() ? retdrv.GetRI() : null;
                                        SetSostLED(temp_, temp_ != null);
                                    }
                                    else SetSostLED(null, false);
                                }));

                                if (ParamTypeCode == TypeCode.String)
                                {
                                    int instance = 0;
                                    // A string in oParam1 is added to the debug window. oParam2
                                    // selects the instance only when it is a boxed int; a long, a
                                    // short or null gives instance 0.
                                    if ((oParam2 != null) && Type.GetTypeCode(oParam2.GetType()) == TypeCode.Int32) instance = (int)oParam2;
                                    string temp1 = (string)oParam1;
                                    AddStringToDebugWindow(temp1, instance);
                                }
                            }
                            break;

                        case 101L: /// Признак разрыва соединения

                            // Command 101 reports a lost connection. With a driver present, the
                            // reaction depends on iAttemptCounter and runs on the UI thread. With
                            // retdrv null, the method instead polls for about 30 seconds, 300
                            // steps of 100 ms, waiting for a driver to appear.
                            if (retdrv != null)
                            {
                                // The address text is read on the calling thread before the work
                                // is queued, so the message shows the address current at the time
                                // of the report.
                                string stIP = retdrv.stRI_IP_Num();
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                            {
                                                // A counter of 0 means no attempts are left. The
                                                // status line, the window title and the flashing
                                                // error indicator report the loss, tb_demo and
                                                // LD_PowerSwitch_Err are shown, and Check_Gen is
                                                // hidden.
                                                if (iAttemptCounter == 0)
                                                {
                                                    stStatus = string.Format("потеряна связь с прибором {0} !!!", stIP, retdrv);
                                                    vStatus = Visibility.Visible;
                                                    Title = string.Format("{0} - {1}", stTitle, stStatus);
                                                    indErrConnectRetom.IsFlashed = true;
                                                    tb_demo.Visibility = LD_PowerSwitch_Err.Visibility = Visibility.Visible;
                                                    Check_Gen.Visibility = Visibility.Collapsed;
                                                }
                                                else
                                                {
                                                    // Each attempt logs the remaining count, then
                                                    // decrements it, then reconnects. For example,
                                                    // starting from 5 the log shows 5, the counter
                                                    // becomes 4, and ConnectToLastDevice is called. The
                                                    // format puts the time in slot 1 and the address in
                                                    // slot 2.
                                                    SendMsg(10001L, 0x1L, string.Format("Повтор - осталось попыток подключения {0} с РетомомВЧ {2} {1}", iAttemptCounter, DateTime.Now, stIP));
                                                    iAttemptCounter--;
                                                    proc.ThreadSleep(500, 50, true);
                                                    ConnectToLastDevice();
                                                }
                                            }));
                            }
                            else
                            {
                                // The loop advances only once 100 ms have passed since its last
                                // step. While less time has passed, i is reset to j_ and the
                                // continue adds one back, so i stays at the same value. Each 100
                                // ms step therefore adds exactly one to i, so 300 steps take about
                                // 30 seconds. The calling thread spins for the whole time.
                                DateTime dt = DateTime.Now;
                                int j_ = 0;
                                for (int i = 0; i < 300; i++)
                                {

                                    if ((DateTime.Now - dt).TotalMilliseconds < 100)
                                    {
                                        i = j_;
                                        continue;
                                    }
                                    j_ = i;
                                    dt = DateTime.Now;

                                    // While retdrv stays null, each step clears the status line,
                                    // shows tb_demo and hides Check_Gen, so the window keeps
                                    // showing the no-device state.
                                    if (retdrv == null)
                                    {
                                        if (!Dispatcher.CheckAccess())
                                        {
                                            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                            {
                                                stStatus = string.Empty;
                                                vStatus = Visibility.Collapsed;
                                                tb_demo.Visibility = Visibility.Visible;
                                                Check_Gen.Visibility = Visibility.Collapsed;
                                            }));
                                        }
                                        else
                                        {
                                            stStatus = string.Empty;
                                            vStatus = Visibility.Collapsed;
                                            tb_demo.Visibility = Visibility.Visible;
                                            Check_Gen.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                    else
                                    {
                                        // Once another thread has set retdrv, the loss is reported
                                        // once with the same UI changes as the zero-counter case
                                        // above. The method then returns without any further
                                        // connection attempt.
                                        string stIP = retdrv != null ? retdrv.stRI_IP_Num() : string.Empty;
                                        if (!Dispatcher.CheckAccess())
                                        {
                                            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                            {
                                                stStatus = string.Format("потеряна связь с прибором {0}!!!", stIP);
                                                vStatus = Visibility.Visible;
                                                Title = string.Format("{0} - {1}", stTitle, stStatus);
                                                indErrConnectRetom.IsFlashed = true;
                                                tb_demo.Visibility = LD_PowerSwitch_Err.Visibility = Visibility.Visible;
                                                Check_Gen.Visibility = Visibility.Collapsed;
                                            }));
                                            // Returning right after the Invoke ends the polling as
                                            // soon as the report has been shown.
                                            return;
                                        }
                                        else
                                        {
                                            stStatus = string.Format("потеряна связь с прибором {0}!!!", stIP);
                                            vStatus = Visibility.Visible;
                                            Title = string.Format("{0} - {1}", stTitle, stStatus);
                                            indErrConnectRetom.IsFlashed = true;
                                            tb_demo.Visibility = LD_PowerSwitch_Err.Visibility = Visibility.Visible;
                                            Check_Gen.Visibility = Visibility.Collapsed;
                                            return;
                                        }
                                    }
                                }
                            }

                            break;

                        case 100L: /// Признак проверки соединения
                            {

                                // Command 100 confirms that the connection works. With a driver
                                // present, the UI is updated once. With retdrv null, the method
                                // polls for up to 300 steps until a driver appears.
                                if (retdrv != null)
                                {
                                    if (!Dispatcher.CheckAccess())
                                    {

                                        Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                        {
                                            // When device information is available, its MAC is
                                            // stored through proc.SetReesterData and logged.
                                            // Aggregate appends each byte to the fixed prefix as
                                            // two upper-case hex digits and a space; for example,
                                            // bytes 0x0A and 0xFF add "0A FF ". A null result from
                                            // proc.FromHex skips the log line.
                                            proc_func_const.RetomInformation RI_t = retdrv.boRI() ? retdrv.GetRI() : null;
                                            if (RI_t != null)
                                            {
                                                /// запоминаем MAC прибора
                                                proc.SetReesterData((byte)36, RI_t.RetomMAC, "");
                                                byte[] btMac = proc.FromHex(RI_t.RetomMAC);
                                                if (btMac != null)
                                                    Console.WriteLine(btMac.Aggregate("Привязка к Ретому с MAC - ", (current, t) => current + string.Format("{0:X2} ", t)));
                                            }
                                            // The status line shows the text from stRI_IP_Num_,
                                            // and the title repeats it after stTitle. The error
                                            // indicator stops flashing, the power-switch error is
                                            // hidden, and tb_demo follows DriverWorkRegim(0).
                                            stStatus = retdrv.stRI_IP_Num_();
                                            vStatus = Visibility.Visible;
                                            Title = string.Format("{0} - {1}", stTitle, stStatus);
                                            indErrConnectRetom.IsFlashed = false;
                                            LD_PowerSwitch_Err.Visibility = Visibility.Collapsed;
                                            tb_demo.Visibility = retdrv.DriverWorkRegim(0) ? Visibility.Hidden : Visibility.Visible;

                                            // The ribbon background is refreshed only when
                                            // aTypeStartProg is 1 and the device's GEN1_V text,
                                            // after proc.LeaveOnlyNumbers, parses below 7.0. For
                                            // example, a parsed 5.0 refreshes it and 12.0 leaves
                                            // it. A null GEN1_V or text that cannot be parsed also
                                            // leaves it.
                                            double dtemp_;
                                            /// если программа запущена в режиме компромата, то
                                            if (RI_t != null && aTypeStartProg == 1 && RI_t.GEN1_V != null && proc_func_const.proc.DoubleTryParse(proc_func_const.proc.LeaveOnlyNumbers(RI_t.GEN1_V, false), out dtemp_, NumberStyles.Number) && dtemp_ < 7.0)
                                            {
                                                SetBackGroundRibbon();
                                            }
                                        }));
                                    }
                                    else
                                    {

                                        proc_func_const.RetomInformation RI_t = retdrv.boRI() ? retdrv.GetRI() : null;
                                        if (RI_t != null)
                                        {
                                            /// запоминаем MAC прибора
                                            proc.SetReesterData((byte)36, RI_t.RetomMAC, "");
                                            byte[] btMac = proc.FromHex(RI_t.RetomMAC);
                                            if (btMac != null)
                                                Console.WriteLine(btMac.Aggregate("Привязка к Ретому с MAC - ", (current, t) => current + string.Format("{0:X2} ", t)));
                                        }
                                        stStatus = retdrv.stRI_IP_Num_();
                                        vStatus = Visibility.Visible;
                                        Title = string.Format("{0} - {1}", stTitle, stStatus);
                                        indErrConnectRetom.IsFlashed = false;
                                        LD_PowerSwitch_Err.Visibility = Visibility.Collapsed;
                                        tb_demo.Visibility = retdrv.DriverWorkRegim(0) ? Visibility.Hidden : Visibility.Visible;


                                        // This is the same-thread variant of the steps above, with
                                        // the same 7.0 threshold on GEN1_V.
                                        if (RI_t != null && aTypeStartProg == 1) /// если программа запущена в режиме компромата, то
                                        {
                                            double dtemp_;
                                            if (RI_t.GEN1_V != null && proc_func_const.proc.DoubleTryParse(proc_func_const.proc.LeaveOnlyNumbers(RI_t.GEN1_V, false), out dtemp_, NumberStyles.Number)  && dtemp_ < 7.0)
                                            {
                                                SetBackGroundRibbon();
                                            }

                                        }

                                    }
                                }
                                else
                                {
                                    // Each of up to 300 steps calls proc.ThreadSleep with 100
                                    // before checking retdrv again.
                                    for (int i = 0; i < 300; i++)
                                    {
                                        proc.ThreadSleep(100, 50, true);

                                        if (retdrv == null)
                                        {
                                            if (!Dispatcher.CheckAccess())
                                            {
                                                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                                {
                                                    stStatus = string.Empty;
                                                    vStatus = Visibility.Collapsed;
                                                    tb_demo.Visibility = Visibility.Visible;
                                                    Check_Gen.Visibility = Visibility.Collapsed;
                                                }));
                                            }
                                            else
                                            {
                                                stStatus = string.Empty;
                                                vStatus = Visibility.Collapsed;
                                                tb_demo.Visibility = Visibility.Visible;
                                                Check_Gen.Visibility = Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {
                                            // Once a driver exists, the connected state is shown,
                                            // this time with an unconditional ribbon refresh, and
                                            // the polling ends. Off the UI thread it ends by
                                            // returning after the Invoke; on the UI thread it ends
                                            // by breaking out of the loop.
                                            if (!Dispatcher.CheckAccess())
                                            {
                                                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                                {
                                                    stStatus = retdrv.stRI_IP_Num_();
                                                    vStatus = Visibility.Visible;
                                                    Title = string.Format("{0} - {1}", stTitle, stStatus);
                                                    indErrConnectRetom.IsFlashed = false;
                                                    LD_PowerSwitch_Err.Visibility = Visibility.Collapsed;
                                                    tb_demo.Visibility = retdrv.DriverWorkRegim(0) ? Visibility.Hidden : Visibility.Visible;
                                                    SetBackGroundRibbon(); 
                                                }));
                                                return;
                                            }
                                            else
                                            {
                                                stStatus = retdrv.stRI_IP_Num_();
                                                vStatus = Visibility.Visible;
                                                Title = string.Format("{0} - {1}", stTitle, stStatus);
                                                indErrConnectRetom.IsFlashed = false;
                                                LD_PowerSwitch_Err.Visibility = Visibility.Collapsed;
                                                tb_demo.Visibility = retdrv.DriverWorkRegim(0) ? Visibility.Hidden : Visibility.Visible;
                                                SetBackGroundRibbon();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;




                        case 102L: /// Загрузка коэф. по умолчанию

                            {

                                // Command 102 saves the btTime, SV, HSV and HHV fields, or nulls
                                // when no parameters are loaded, to LAST.ret through proc.Save,
                                // together with the executing assembly version. It then sets
                                // iAttemptCounter to 10 so that later losses trigger new attempts,
                                // checks RET_Ready and hides the power-switch error. All of this
                                // is queued, and the sender does not wait for it.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                       {
                                           if (retdrv._RetomHF64_Parameters_ != null)
                                           {
                                               proc.Save(retdrv._RetomHF64_Parameters_.btTime, Assembly.GetExecutingAssembly().GetName().Version.ToString(), retdrv._RetomHF64_Parameters_.SV, retdrv._RetomHF64_Parameters_.HSV, retdrv._RetomHF64_Parameters_.HHV, "LAST.ret");
                                           }
                                           else
                                           {
                                               proc.Save(null, Assembly.GetExecutingAssembly().GetName().Version.ToString(), null, null, null, "LAST.ret");
                                           }

                                           iAttemptCounter = 10; /// 10 - эквивалентно около минуте

                                           RET_Ready.IsChecked = true;
                                           LD_PowerSwitch_Err.Visibility = Visibility.Collapsed;

                                       }));
                            }
                            break;

                        case 103L: /// Загрузка коэф. с последнего приборам - отображаем процесс 

                            {
                                // Command 103 is the counterpart of command 102: it clears
                                // RET_Ready and hides Check_Gen, queued without waiting.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                       {
                                           RET_Ready.IsChecked = false;
                                           Check_Gen.Visibility = Visibility.Collapsed;
                                        }));
                            }
                            break;

                        case 106L:  //// окно прибора открыто/закрыто - блокировка кнопок ленты
                            {
                                // Command 106 is sent when an instrument window is shown or
                                // hidden, with that window as oParam1. It is compared by reference
                                // with each known window. The code runs without the Dispatcher and
                                // reads IsVisible, so it must be sent on the UI thread after the
                                // window's visibility has changed.
                                if ((oParam1 != null) && (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object))
                                {

                                    // The cast expects a WindowPribor. Any other Object payload
                                    // throws InvalidCastException, which is not caught in this
                                    // method.
                                    var o = (DrvRetHF64.WindowPribor)oParam1;
                                    // The two second-generator windows exclude each other: while
                                    // the AC window is visible the DC ribbon button is disabled,
                                    // and the reverse.
                                    if (o == GEN_2_AC) ribGen2_DC.IsEnabled = !GEN_2_AC.IsVisible;
                                    if (o == GEN_2_DC) ribGen2_AC.IsEnabled = !GEN_2_DC.IsVisible;
                                    // flagBlock is true while any of the three multimeter windows
                                    // or three generator windows is visible. It is recomputed from
                                    // all six windows on every call, so closing one of them keeps
                                    // the block while another one is still open.
                                    bool flagBlock = Mult_1_F.IsVisible || Mult_1_U.IsVisible || Mult_2_Uni.IsVisible || GEN_2_AC.IsVisible || GEN_2_DC.IsVisible || GEN_1.IsVisible;
                                    if ((o == Mult_1_F || o == Mult_1_U || o == Mult_2_Uni))
                                    {
                                        var ri_ = retdrv != null ? retdrv._RetomHF64_Parameters_ : null;
                                        if (ri_ == null || ri_.iDebug == 0)
                                        {
                                            if (o == Mult_1_F || o == Mult_1_U) ribSelectiv.IsEnabled = !Mult_1_F.IsVisible && !Mult_1_U.IsVisible;

                                            // In normal mode (no parameters, or iDebug 0), the
                                            // listed buttons follow flagBlock rather than the
                                            // single window. For example, with GEN_1 open, closing
                                            // Mult_1_U leaves flagBlock true, so ribPanorama and
                                            // the others stay disabled until GEN_1 also closes.
                                            // ribSelectiv is enabled only when neither Mult_1_F
                                            // nor Mult_1_U is visible. In debug mode none of these
                                            // buttons change.
                                            ribPanorama.IsEnabled = ribRZ.IsEnabled = Auto_prov_FP.IsEnabled = ribAX.IsEnabled = ribAFC.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !flagBlock;
                                        }
                                    }
                                    else
                                    if ((o == GEN_2_AC || o == GEN_2_DC || o == GEN_1))
                                    {
                                        var ri_ = retdrv != null ? retdrv._RetomHF64_Parameters_ : null;
                                        if ((ri_ == null || ri_.iDebug == 0))
                                        {
                                            // Generator windows lock a smaller set of buttons,
                                            // again through flagBlock and only outside debug mode.
                                            ribRZ.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribAutoAFC_IN1.IsEnabled = !flagBlock;
                                        }

                                    }
                                    else
                                    {
                                        // Every other window disables its own list of buttons when
                                        // it becomes visible and enables the same list when it is
                                        // hidden. Each list is set from that one window's
                                        // IsVisible alone.
                                        if (o == _Panorama)
                                        {
                                            // The _Panorama lists leave ribSelectiv, ribPanorama
                                            // and the generator buttons untouched, so those keep
                                            // whatever state they had.
                                            ribAFC_T_N.IsEnabled = ribRZ.IsEnabled = ribAFC.IsEnabled = ribAFC_T.IsEnabled = !_Panorama.IsVisible;
                                            ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !_Panorama.IsVisible;

                                        }
                                        else
                                        {
                                            // SelV locks a shorter list that includes ribPanorama.
                                            // It leaves ribSelectiv, ribMultUniversal, ribTimer,
                                            // ribOscil_ADC2 and the generator buttons unchanged.
                                            if (o == SelV)
                                            {
                                                ribAFC_T_N.IsEnabled = ribRZ.IsEnabled = ribAFC.IsEnabled = ribAFC_T.IsEnabled = !SelV.IsVisible;
                                                ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribPanorama.IsEnabled = !SelV.IsVisible;
                                            }
                                            else
                                            {
                                                if (o == _AFC)
                                                {
                                                    // _AFC, _AFC_T, _AFC_T_N, _AX and _RZ each lock
                                                    // almost every other instrument button, their own
                                                    // excluded. For example, while _AFC is visible every
                                                    // button in its list, including ribGen1_HF and
                                                    // ribAutoAFC_IN1, is disabled.
                                                    ribSelectiv.IsEnabled = ribRZ.IsEnabled = ribPanorama.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribGen1_HF_OM.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !_AFC.IsVisible;

                                                }
                                                else
                                                {
                                                    if (o == _AFC_T)
                                                    {
                                                        ribAFC_T_N.IsEnabled = ribSelectiv.IsEnabled = ribRZ.IsEnabled = ribPanorama.IsEnabled = ribAFC.IsEnabled = ribGen1_HF_OM.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !_AFC_T.IsVisible;
                                                    }
                                                    else
                                                    {
                                                        if (o == _AFC_T_N)
                                                        {
                                                            ribAFC_T.IsEnabled = ribSelectiv.IsEnabled = ribRZ.IsEnabled = ribPanorama.IsEnabled = ribAFC.IsEnabled = ribGen1_HF_OM.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !_AFC_T_N.IsVisible;
                                                        }
                                                        else
                                                        {
                                                            if (o == _AX)
                                                            {
                                                                ribSelectiv.IsEnabled = ribAFC.IsEnabled = ribPanorama.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribGen1_HF_OM.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !_AX.IsVisible;
                                                            }
                                                            else
                                                            {
                                                                if (o == _RZ)
                                                                {
                                                                    ribSelectiv.IsEnabled = ribAFC.IsEnabled = ribPanorama.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribGen1_HF_OM.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !_RZ.IsVisible;
                                                                }
                                                                else
                                                                {
                                                                    if (o == _AutoAFC_IN1)
                                                                    {
                                                                        // The _AutoAFC_IN1 list leaves out ribGen1_HF_OM as
                                                                        // well as its own button, so that button keeps
                                                                        // whatever state other windows gave it.
                                                                        ribSelectiv.IsEnabled = ribRZ.IsEnabled = ribAFC.IsEnabled = ribPanorama.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribOscil_ADC2.IsEnabled = !_AutoAFC_IN1.IsVisible;
                                                                    }
                                                                    else
                                                                    {
                                                                        // The Oscil_1 list leaves the generator buttons,
                                                                        // ribMultUniversal and its own ribOscil_ADC1 alone,
                                                                        // so generators stay available while it is open. The
                                                                        // other oscilloscope windows also lock the generator
                                                                        // buttons.
                                                                        if (o == Oscil_1)
                                                                        {
                                                                            ribSelectiv.IsEnabled = ribRZ.IsEnabled = ribPanorama.IsEnabled = ribAFC.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !Oscil_1.IsVisible;
                                                                        }
                                                                        else
                                                                        {
                                                                            if (o == Oscil_2)
                                                                            {
                                                                                ribSelectiv.IsEnabled = ribRZ.IsEnabled = ribPanorama.IsEnabled = ribAFC.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribGen1_HF_OM.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC1_RMS.IsEnabled = ribAutoAFC_IN1.IsEnabled = !Oscil_2.IsVisible;
                                                                            }
                                                                            else
                                                                            {
                                                                                if (o == Oscil_1_RMS)
                                                                                {
                                                                                    ribSelectiv.IsEnabled = ribRZ.IsEnabled = ribPanorama.IsEnabled = ribAFC.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribGen1_HF_OM.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !Oscil_1_RMS.IsVisible;
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Oscil_2_RMS sets exactly the same buttons as
                                                                                    // Oscil_1_RMS. A window that matches none of these
                                                                                    // tests, such as Digital_In or MSec, changes no
                                                                                    // button here.
                                                                                    if (o == Oscil_2_RMS)
                                                                                    {
                                                                                        ribSelectiv.IsEnabled = ribRZ.IsEnabled = ribPanorama.IsEnabled = ribAFC.IsEnabled = ribAFC_T.IsEnabled = ribAFC_T_N.IsEnabled = ribGen1_HF_OM.IsEnabled = ribGen1_HF.IsEnabled = ribGen2_AC.IsEnabled = ribGen2_DC.IsEnabled = ribMultU1.IsEnabled = ribMultU_F.IsEnabled = ribMultUniversal.IsEnabled = ribTimer.IsEnabled = ribOscil_ADC1.IsEnabled = ribOscil_ADC2.IsEnabled = ribAutoAFC_IN1.IsEnabled = !Oscil_2_RMS.IsVisible;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // After the button updates, the second-generator windows also
                                    // drive the generator through SendMsg. Showing one sends 0x20
                                    // under message 70, blocks on a notice box, then sends 0x1F.
                                    // Hiding one sends 0x21. Both steps are skipped while the
                                    // window's boStart is set.
                                    if (o == GEN_2_AC || o == GEN_2_DC)
                                    {
                                        /// если окно активно, то отключаем генератор;
                                        /// если окно не активно, то включаем генератор
                                        if (o.IsVisible)
                                        {
                                            if (!o.boStart)
                                            {
                                                SendMsg(70L, 0x20L);
                                                // The notice sits between the two messages, so 0x1F
                                                // is sent only after MessageBoxEx.Show returns.
                                                MessageBoxEx.Show("Подождите 5 сек. инициализация генератора", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 5000, true);
                                                SendMsg(70L, 0x1FL);
                                            }
                                        }
                                        else
                                        {
                                            if (!o.boStart)
                                            {
                                                SendMsg(70L, 0x21L);
                                            }
                                        }
                                    }
                                    // MSec and Digital_In together decide message 90. While either
                                    // window is visible, 0x2A is sent with 200. Only when both are
                                    // hidden is 0x2B sent. The cast boxes 200 as UInt32 rather
                                    // than int.
                                    if (o == MSec)
                                    {
                                        if (MSec.IsVisible == false)
                                        {
                                            if (Digital_In.IsVisible == false) SendMsg(90L, 0x2bL);
                                            else SendMsg(90L, 0x2aL, (uint)200);
                                        }
                                        else
                                        {
                                            SendMsg(90L, 0x2aL, (uint)200);
                                        }
                                    }

                                }
                            }
                            break;
                    }

                    break;
            }
        }
        #endregion
    }
}
