/*
 * Connects the manual window to the last used device, mirrors device settings into indicator
 * flags, forwards messages to the mediator and keeps status texts in step with their text blocks.
 * ConnectToLastDevice reads the saved device details, shows a wait notice through stStatus and
 * vStatus, then posts an OpenPort driver command through SendMsg. SetSostLED copies input and
 * output settings from retdrv's parameters into boolean flags, and clears every flag when data is
 * missing or reading fails. Button_Click_2 reads two flash image files, parses them into one
 * shared character buffer and cuts that buffer into checksummed blocks. A background loop runs an
 * update check each time it is enabled, until its stop flag is set, and a pair of methods attach
 * and detach the global unhandled-exception handlers.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Ribbon;
using DrvRetHF64;
using proc_func_const;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для MainManualWindow.xaml
    /// </summary>
    public partial class MainManualWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region описание переменных и объектов

        /// <summary>
        /// Window caption text, kept with the other window-wide settings.
        /// </summary>
        string stTitle = "Виртуальная лаборатория РЕТОМ-ВЧ64";

        /// <summary>
        /// Public mode value with a starting value of 1, readable and writable by other code.
        /// </summary>
        public int Regim = 1;

        #endregion

        /// <summary>
        /// All window setup is delegated to Init.
        /// </summary>
        public MainManualWindow()
        {
            Init();
        }

        #region Обработка сообщений

        #region Вызов подключения

        /// <summary>
        /// Перед любой работой с устройством следует осуществить подключение
        /// </summary>
        private void ConnectToLastDevice()
        {
            #region Получим данные о последнем подключавшемся устройстве

            //Получение ip-адреса последнего устройства
            string IPAddressLastUseDevice = (string)proc.GetReesterData(21);

            //Получение mac-aдреса последнего устройства
            string MACAddressLastUseDevice = (string)proc.GetReesterData(36);

            // Address and MAC are copied into the device descriptor here, before the
            // coefficient-file check below runs.
            RetomInformation ri = new RetomInformation()
            {
                IPadress = IPAddressLastUseDevice,
                RetomMAC = MACAddressLastUseDevice
            };

            //Получение номера последнего устройства
            try
            {
                // TryParse leaves res at 0 when the stored text is missing or not a number, so the
                // device number falls back to 0; the catch covers a stored value that is not a
                // string and makes the cast throw.
                ushort res = 0;
                ushort.TryParse((string)proc.GetReesterData(22), out res);
                ri.Number = res;
            }
            catch (Exception) { }

            //Получение имени файла коэффициентов до калибровки
            string FileNameCoefBeforeCalib = (string)proc.GetReesterData(20);

            // The coefficient file must be named and present on disk; otherwise the local address
            // variable is cleared.
            if (string.IsNullOrEmpty(FileNameCoefBeforeCalib) || !File.Exists(FileNameCoefBeforeCalib))
            {
                IPAddressLastUseDevice = string.Empty;
            }

            // The file name is passed on even when it is empty or the file is absent.
            ri.FileNameCoef = FileNameCoefBeforeCalib;

            #endregion

            // The wait notice is set and made visible before the connect request is sent, so the
            // user sees it while the port opens; it shows the device number, or 0 if none was
            // stored.
            stStatus = string.Format("Внимание! Соединяемся с Ретом ВЧ номер {0}. Пожалуйста, ничего не делайте до пропадания этой надписи", ri.Number);
            vStatus = Visibility.Visible;

            // The connection request goes to the driver through the mediator as a message plus
            // command pair, with the filled descriptor as its only parameter.
            SendMsg((long)Message.MessageDriver, (long)Command.OpenPort, ri);
        }

        #endregion

        /// <summary>
        /// Sets the six input and output indicator flags from the driver's current parameters.
        /// Passing b as false is a way to switch all indicators off.
        /// </summary>
        private void SetSostLED(RetomInformation ri, bool b)
        {
            try
            {
                // A missing driver, a missing descriptor, a false b or missing parameters all take
                // the same path: every flag is cleared and the method returns.
                if (
                (retdrv == null) ||
                    (ri == null) ||
                    (b == false) ||
                    (retdrv._RetomHF64_Parameters_ == null)
                )
                {
                    boIn1_R_75 = false;
                    boIn1_R_600 = false;
                    boOut1_On = false;
                    boOut1_R_75 = false;
                    boOut1_R_600 = false;
                    boOut2_On = false;
                    return;
                }

                // After the guard this test always holds, so the block runs whenever the method
                // gets this far.
                if ((ri != null) & (retdrv._RetomHF64_Parameters_ != null))
                {
                    // bRin is matched against 1 for boIn1_R_75 and 2 for boIn1_R_600. Any other
                    // value clears both, so at most one of the pair is ever set.
                    boIn1_R_75 = (retdrv._RetomHF64_Parameters_.ADC1.ParamADC.bRin == 1);
                    boIn1_R_600 = (retdrv._RetomHF64_Parameters_.ADC1.ParamADC.bRin == 2);
                    // If reading bOn.Value throws, the catch below clears all flags, so the
                    // indicators never show a half-updated state.
                    boOut1_On = retdrv._RetomHF64_Parameters_.Gen1.ParamGen.bOn.Value;
                    // bRout follows the same rule as bRin: 1 sets boOut1_R_75, 2 sets
                    // boOut1_R_600, and any other value clears both.
                    boOut1_R_75 = (retdrv._RetomHF64_Parameters_.Gen1.ParamGen.bRout == 1);
                    boOut1_R_600 = (retdrv._RetomHF64_Parameters_.Gen1.ParamGen.bRout == 2);
                    boOut2_On = retdrv._RetomHF64_Parameters_.Gen2.ParamGen.bOn.Value;
                }
            }
            catch (Exception)
            {
                // Any failure while reading the parameters leaves every indicator switched off.
                boIn1_R_75 = false;
                boIn1_R_600 = false;
                boOut1_On = false;
                boOut1_R_75 = false;
                boOut1_R_600 = false;
                boOut2_On = false;
            }
        }

        #region SendMsg

        /// <summary>
        /// Single way out of the window to the rest of the program: it passes a message code, a
        /// command code and up to six optional parameters, which default to null, straight to the
        /// mediator.
        /// </summary>
        public void SendMsg(long message, long command,
            object oParam1 = null, object oParam2 = null,
            object oParam3 = null, object oParam4 = null,
            object oParam5 = null, object oParam6 = null)
        {
            mediator.SendMsg(
                message,
                command,
                oParam1,
                oParam2,
                oParam3,
                oParam4,
                oParam5,
                oParam6);
        }
        #endregion

        /// <summary>
        /// 
        /// Обработка загрузки Flash-Прошивки. Ручной режим
        /// 
        /// </summary>
        private void Button_Click_2()
        {
            #region Выбор и формирование файлов для прошивки
            // A shared buffer that both files are parsed into. Each call to ParseUpdatePacket gets
            // it by ref, together with a length counter reset to zero.
            char[] TextData4Flash_Receive = new char[2000000];
            bool fExit = false;
            string FileNameFW = string.Empty, FileNameSW = string.Empty;
            int lengReceive1 = 0, r1 = 0;
            int lengReceive2 = 0, r2 = 0;
            // One dialog is reused for both selections. Only its title changes, and a cancel at
            // either step ends the process.
            var dlg = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = "flash files (*.flash)|*.flash|All files (*.*)|*.*",
                Title = "Выберите первый файл hwimage",
                Multiselect = false
            };

            // Диалоговое окно открытия файла
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Getting the selected file name
                FileNameFW = dlg.FileName;

                // The second selection is only offered after the first one has succeeded.
                dlg.Title = "Выберите второй файл swimage";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Getting the selected file name
                    FileNameSW = dlg.FileName;

                    // Both files are checked for existence before reading. When either is missing,
                    // each missing one gets its own message.
                    if (File.Exists(FileNameFW) && File.Exists(FileNameSW))
                    {
                        string[] dartext1 = null;
                        // Read the entire file using ReadAllLines().
                        try
                        {
                            // Any read failure is swallowed and leaves dartext1 null. The null
                            // check below then reports it.
                            dartext1 = System.IO.File.ReadAllLines(FileNameFW);
                        }
                        catch (ArgumentException) { }
                        catch (PathTooLongException) { }
                        catch (DirectoryNotFoundException) { }
                        catch (IOException) { }
                        catch (UnauthorizedAccessException) { }
                        catch (NotSupportedException) { }
                        catch (System.Security.SecurityException) { }

                        string[] dartext2 = null;
                        // Read the entire file using ReadAllLines().
                        try
                        {
                            // Same handling as for the first file: a failure leaves dartext2 null.
                            dartext2 = System.IO.File.ReadAllLines(FileNameSW);
                        }
                        catch (ArgumentException) { }
                        catch (PathTooLongException) { }
                        catch (DirectoryNotFoundException) { }
                        catch (IOException) { }
                        catch (UnauthorizedAccessException) { }
                        catch (NotSupportedException) { }
                        catch (System.Security.SecurityException) { }



                        // Parsing runs only when both files could be read.
                        if (dartext1 != null && dartext2 != null)
                        {
                            int len = 0;
                            foreach (var strin in dartext1)
                            {
                                len = 0;
                                // Each line is parsed separately with len restarted at 0. A
                                // nonzero result stops the loop, and lengReceive1 keeps the
                                // largest len returned so far.
                                r1 = proc.ParseUpdatePacket(strin.ToCharArray(), ref TextData4Flash_Receive, ref len);
                                if (r1 != 0) break;
                                if (len > lengReceive1) lengReceive1 = len;
                            }
                            // The second file is parsed only if every line of the first one
                            // succeeded. Its lines write into the same buffer and update the same
                            // maximum.
                            if (r1 == 0)
                            {
                                foreach (var strin in dartext2)
                                {
                                    len = 0;
                                    r2 = proc.ParseUpdatePacket(strin.ToCharArray(), ref TextData4Flash_Receive, ref len);
                                    if (r2 != 0) break;
                                    if (len > lengReceive1) lengReceive1 = len;
                                }
                            }
                            if (r1 == 0)
                            {
                                if (r2 == 0)
                                {
                                    // The largest parsed length decides how much of the buffer is
                                    // turned into blocks.
                                    int lengReceive = lengReceive1;
                                    long utemp = 0;
                                    // Block count is length / 1454 + 1. For example, 3000
                                    // characters give 3 blocks of 1454, 1454 and 92; exactly 2908
                                    // characters also give 3 entries, but the loop stops after the
                                    // second, so the third keeps a null buf.
                                    strucFlash[] FlashDataPest = new strucFlash[(int)(lengReceive / 1454) + 1];
                                    ulong sum = 0;
                                    for (int i = 0; i < FlashDataPest.Length; i++)
                                    {
                                        // Each block starts with a cleared state field and a fresh
                                        // 1454-byte scratch array.
                                        FlashDataPest[i].bArrSost = 0;
                                        var TempTextData = new byte[1454];
                                        int k = 0;
                                        for (int j = k; j < 1454; j++)
                                        {
                                            // Characters are cast to byte, which keeps only the
                                            // low 8 bits of each char. Copying stops at the block
                                            // limit or when the running index utemp reaches the
                                            // parsed length.
                                            TempTextData[k++] = (byte)TextData4Flash_Receive[utemp++];
                                            if (utemp >= lengReceive || utemp >= lengReceive)
                                                break;
                                        }
                                        // The checksum is taken over the full 1454-byte scratch
                                        // array, so the zero padding of a short last block is
                                        // included.
                                        sum = sum + proc.Getsum(TempTextData);
                                        // buf is sized to the k bytes actually copied, so only the
                                        // last block can be shorter than 1454.
                                        FlashDataPest[i].buf = new byte[k];
                                        Array.Copy(TempTextData, TempTextData.GetLowerBound(0), FlashDataPest[i].buf, FlashDataPest[i].buf.GetLowerBound(0), k);
                                        if (utemp >= lengReceive)
                                            break;
                                    }
                                    // Only the first block carries the window reference and,
                                    // below, the checksum.
                                    FlashDataPest[0].wnd = this;

                                    // Ones'-complement folding of the carries: for sum 0x1FFFE the
                                    // first step gives 0x1 + 0xFFFE = 0xFFFF, the second adds 0,
                                    // and the inverted low 16 bits give CS 0x0000.
                                    sum = (sum >> 16) + (0xffff & sum);
                                    sum += (sum >> 16);

                                    FlashDataPest[0].CS = (ushort)(~sum);

                                    // The prepared blocks are not passed anywhere. This path ends
                                    // with a message box and fExit set.
                                    MessageBox.Show("поток не запустился");
                                    fExit = true;
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Ошибка при обработке файла 2");
                                    fExit = true;
                                }
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Ошибка при обработке файла 1");
                                fExit = true;
                            }
                        }
                        else
                        {
                            if (dartext1 == null) System.Windows.MessageBox.Show("Не смогли прочитать из файла 1");
                            if (dartext2 == null) System.Windows.MessageBox.Show("Не смогли прочитать из файла 2");

                            fExit = true;
                        }
                    }
                    else
                    {
                        if (!File.Exists(FileNameFW)) System.Windows.MessageBox.Show("Файл 1 не существует");
                        if (!File.Exists(FileNameSW)) System.Windows.MessageBox.Show("Файл 2 не существует");
                        fExit = true;
                    }
                }
                else
                {
                    // Canceled.
                    fExit = true;
                }
            }
            else
            {
                // Canceled.
                fExit = true;
            }
            #endregion
        }
        #endregion

        #region Свойства управления лентой
        /// <summary>
        /// Plain property with no change notice and no refresh of any element.
        /// </summary>
        public System.Windows.Media.Brush bgRibbon
        {
            get { return _bgRibbon; }
            set { _bgRibbon = value; }
        }

        /// <summary>
        /// Each paired v/st property follows one pattern. It stores the value, then asks proc to
        /// refresh the matching text block, using Dispatcher.Invoke when the setter runs off the UI
        /// thread. Invoke is synchronous, so a worker thread waits until the refresh is done.
        /// </summary>
        public Visibility vStatus
        {
            get { return _vStatus; }
            set
            {
                _vStatus = value;

                // CheckAccess is false on any thread other than the window's own, and element
                // updates must run on the window's thread.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        proc.UpdateVisibleDataFrameworkElement(tb_Status);
                    }));
                }
                else
                {
                    proc.UpdateVisibleDataFrameworkElement(tb_Status);
                }
            }
        }

        /// <summary>
        /// Text of the main status line. ConnectToLastDevice sets it together with vStatus for the
        /// connect notice.
        /// </summary>
        public string stStatus
        {
            get { return _stStatus; }
            set
            {
                _stStatus = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        proc.UpdateDataFrameworkElement(tb_Status);
                    }));
                }
                else
                {
                    proc.UpdateDataFrameworkElement(tb_Status);
                }
            }
        }

        /// <summary>
        /// Visibility of the lost-packet counter text; refreshed the same way as vStatus.
        /// </summary>
        public Visibility vLostPacket
        {
            get { return _vLostPacket; }
            set
            {
                _vLostPacket = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        proc.UpdateVisibleDataFrameworkElement(tb_LostPacket);
                    }));
                }
                else
                {
                    proc.UpdateVisibleDataFrameworkElement(tb_LostPacket);
                }
            }
        }
        /// <summary>
        /// Text for the lost-packet counter; refreshed the same way as stStatus.
        /// </summary>
        public string stLostPacket
        {
            get { return _stLostPacket; }
            set
            {
                _stLostPacket = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        proc.UpdateDataFrameworkElement(tb_LostPacket);
                    }));
                }
                else
                {
                    proc.UpdateDataFrameworkElement(tb_LostPacket);
                }
            }
        }

        /// <summary>
        /// Visibility of the bad-packet counter text.
        /// </summary>
        public Visibility vBadPacket
        {
            get { return _vBadPacket; }
            set
            {
                _vBadPacket = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        proc.UpdateVisibleDataFrameworkElement(tb_BadPacket);
                    }));
                }
                else
                {
                    proc.UpdateVisibleDataFrameworkElement(tb_BadPacket);
                }
            }
        }

        /// <summary>
        /// Text for the bad-packet counter.
        /// </summary>
        public string stBadPacket
        {
            get { return _stBadPacket; }
            set
            {
                _stBadPacket = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        proc.UpdateDataFrameworkElement(tb_BadPacket);
                    }));
                }
                else
                {
                    proc.UpdateDataFrameworkElement(tb_BadPacket);
                }
            }
        }

        /// <summary>
        /// Visibility of the new-version notice.
        /// </summary>
        public Visibility vNewVer
        {
            get { return _vNewVer; }
            set
            {
                _vNewVer = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        proc.UpdateVisibleDataFrameworkElement(tb_newVer);
                    }));
                }
                else
                {
                    proc.UpdateVisibleDataFrameworkElement(tb_newVer);
                }
            }
        }
        /// <summary>
        /// Text of the new-version notice.
        /// </summary>
        public string stNewVer
        {
            get { return _stNewVer; }
            set
            {
                _stNewVer = value;

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        proc.UpdateDataFrameworkElement(tb_newVer);
                    }));
                }
                else
                {
                    proc.UpdateDataFrameworkElement(tb_newVer);
                }
            }
        }

        #endregion

        #region CheckNewVersionProgramm

        /// <summary>
        /// Sets the stop flag first, so a worker that is still running leaves its loop. It then
        /// waits up to 100 ms for the thread to finish, aborts it if it was alive, and drops the
        /// reference so a later start needs a new thread.
        /// </summary>
        public void RequestStop_CheckNewVersionProgramm()
        {
            Console.WriteLine("CheckNewVersionProgramm threads to terminate...");
            boStopCheckNewVersionProgramm = true;
            if (CommunicationThreadCheckNewVersionProgramm != null && CommunicationThreadCheckNewVersionProgramm.IsAlive)
            {
                CommunicationThreadCheckNewVersionProgramm.Join(100);
                CommunicationThreadCheckNewVersionProgramm.Abort();
            }
            CommunicationThreadCheckNewVersionProgramm = null;
        }

        /// <summary>
        /// Pauses or resumes the checks without ending the thread. While it is false the worker
        /// only sleeps in short waits.
        /// </summary>
        public bool StartPortCheckNewVersionProgramm
        {
            get { return boStartCheckNewVersionProgramm; }
            set { boStartCheckNewVersionProgramm = value; }
        }

        // The method that will be called when the thread is started.
        public void DoCheckNewVersionProgramm()
        {
            // The loop runs until RequestStop_CheckNewVersionProgramm sets the stop flag. That
            // flag is the only exit apart from an abort.
            while (!boStopCheckNewVersionProgramm)
            {
                if (!boStartCheckNewVersionProgramm)
                {
                    // While disabled, the worker polls the start flag after each short sleep.
                    proc.ThreadSleep(100, 50, true);
                    continue;
                }
                else
                {
                    // The status-bar notice and a silent version check, with no message box, run
                    // through Invoke on Dispatcher.CurrentDispatcher of the running thread.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        SendMsg((long)Message.StatusBar, (long)Command.Visibile, "Проверка обновления");
                        CheckVersion(boMessageBox: false);

                    }));

                    // After each check the thread waits through 7200 short sleeps, testing the
                    // stop flag after each one, so a stop request ends the wait early.
                    int i_check = 7200;

                    for (int i = 0; i < i_check; i++)
                    {
                        proc.ThreadSleep(500, 50, true);
                        if (boStopCheckNewVersionProgramm) break;
                    }

                }
            }
            // Reached only when the loop exits on the stop flag.
            Console.WriteLine("worker thread CheckNewVersionProgramm: terminating gracefully.");
        }

        #endregion

        /// <summary>
        /// 
        /// для того, чтобы гарантировать
        /// что нам всегда будет известно обо всех путаниках
        /// в нашем коде, мы соединяем его с событиями Application
        /// UnhandledException ThreadException и Disptcher UnhandledException
        /// а также обработчиками событий для главного окна
        /// 
        /// </summary>
        /// 
        #region UnhandledException

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Reports an exception from a Windows Forms thread, showing only its message.
            System.Windows.MessageBox.Show(e.Exception.Message, "Unhandled Thread Exception");
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Reports an exception no other handler caught in the application domain.
            MessageBox.Show((e.ExceptionObject as Exception).Message, "Unhandled UI Exception");
        }

        private static void CurrentDispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled marks the dispatcher exception as dealt with, so WPF keeps the
            // application running after the message.
            MessageBox.Show("There was an error running the application.\n" + e.Exception.Message);
            e.Handled = true;
        }

        #endregion

        #region Обработчики окна

        /// <summary>
        /// Detaches the handlers before attaching them again, so repeated calls leave each handler
        /// subscribed once rather than showing duplicate messages.
        /// </summary>
        public void AddProcessingException()
        {
            DelProcessingException();
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Dispatcher.UnhandledException += CurrentDispatcher_UnhandledException;
        }

        /// <summary>
        /// Removing a handler that is not attached has no effect, so this is safe to call at any
        /// time, including from AddProcessingException.
        /// </summary>
        public void DelProcessingException()
        {
            System.Windows.Forms.Application.ThreadException -= Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            Dispatcher.UnhandledException -= CurrentDispatcher_UnhandledException;
        }
        #endregion

        /// <summary>
        /// Empty finalizer; it releases nothing.
        /// </summary>
        ~MainManualWindow()
        {
        }

    }
}
