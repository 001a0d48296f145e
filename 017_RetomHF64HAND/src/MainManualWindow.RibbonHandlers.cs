/*
 * Ribbon command handlers for the main manual window: they open setup, instrument and self-test
 * windows, load and save coefficient and protocol files, check for a newer program version and
 * download an installer. Most handlers read or write shared state held by mediator (user flags,
 * last update time), by the driver retdrv and its parameter block, and by static limits in
 * Constants. Dialogs are modal, so each handler blocks until its window returns, then copies
 * results back and tears the window down. Status text goes through SendMsg, usually posted via the
 * Dispatcher. Version checking is asynchronous: CheckVersion starts a download, and one of two
 * completion handlers parses the result and may start a second, installer download whose progress
 * and completion handlers drive the spUpgrade panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using proc_func_const;

using DrvRetHF64;
using OxyPlot;

using RetomHF64_HAND.pribors;
using System.Windows.Controls.Ribbon;
using System.ComponentModel;
using System.Net;
using System.Windows.Threading;
using System.IO;
using System.Reflection;

namespace RetomHF64_HAND
{
    public partial class MainManualWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region for mvvm
        /// <summary>
        /// Raised by NotifyPropertyChanged with the name of the property that changed, so bound UI
        /// can refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        ///  для вызова обновления динамических данных где используется INotifyPropertyChanged 
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(String propertyName)
        {
            // The delegate is copied to a local first so that a subscriber removed on another
            // thread between the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The setter writes the same value to proc.iTypeStartProg and to the backing field,
        /// keeping both in step; FileSaveButt_Click and FileNewButt_Click switch on this value (100
        /// to 109). It raises no PropertyChanged notification.
        /// </summary>
        public short aTypeStartProg { get { return _aTypeStartProg; } set { proc.iTypeStartProg = _aTypeStartProg = value; } }

        #endregion
      

        private void OnSetup(object sender, RoutedEventArgs e)
        {
            // The setup window is seeded from the mediator flags and, when the driver and its
            // parameter block exist, from three byte flags in that block; without a driver those
            // three checkboxes keep the window's own defaults.
            DrvRetHF64.SetupRetomHF objSetup = new DrvRetHF64.SetupRetomHF(mediator);
            objSetup.TypeWindow = 1;

            objSetup.boMakeCorrectUIF = mediator.boCorrectData;
            objSetup.boMakeSetupZero = mediator.boMakeZero;
            objSetup.boConnectLastRetomHF = mediator.boConnectLastRetomHF;
            objSetup.boLoadKoefFromRetom = mediator.boLoadKoefFromRetom;
            objSetup.boSoundKontakt = mediator.boSoundDigitalConact;

            if (retdrv != null)
            {
                RetomHF64_Parameters rp = retdrv._RetomHF64_Parameters_;
                if (rp != null)
                {
                    // Any nonzero byte reads as true, so a stored 2 shows as checked and, if the
                    // settings are applied, is written back as 1.
                    objSetup.boTD_IN1 = rp.bDT_IN1!=0 ? true : false;
                    objSetup.boTD_OUT1 = rp.bDT_GEN1!=0 ? true : false;
                    objSetup.boTD_OUT2 = rp.bDT_GEN2!=0 ? true : false;
                }
            }
            


            bool? rvalue;
            bool boCorrectData;
            bool boMakeZero;
            bool boConnectLastRetomHF;
            bool boLoadKoefFromRetom;
            bool boSoundKontakt;
            // Blocks until the setup window closes.
            rvalue = objSetup.ShowDialog();
            // Values are copied back only when ShowDialog returns false; a result of true or null
            // leaves mediator and the parameter block as they were.
            if (rvalue == false)
            {
                boCorrectData = objSetup.boMakeCorrectUIF;
                boMakeZero = objSetup.boMakeSetupZero;
                boConnectLastRetomHF = objSetup.boConnectLastRetomHF;
                boLoadKoefFromRetom = objSetup.boLoadKoefFromRetom;
                boSoundKontakt = objSetup.boSoundKontakt;
                bool boTD_IN1 = objSetup.boTD_IN1;
                bool boTD_OUT1 = objSetup.boTD_OUT1;
                bool boTD_OUT2 = objSetup.boTD_OUT2;

                mediator.boCorrectData = boCorrectData;
                mediator.boMakeZero = boMakeZero;
                mediator.boConnectLastRetomHF = boConnectLastRetomHF;
                mediator.boLoadKoefFromRetom = boLoadKoefFromRetom;
                mediator.boSoundDigitalConact = boSoundKontakt;

                // The three byte flags are written back only if a driver and parameter block exist
                // at this point; otherwise those checkbox values are dropped while the mediator
                // flags are still saved.
                if (retdrv != null)
                {
                    RetomHF64_Parameters rp = retdrv._RetomHF64_Parameters_;
                    if (rp != null)
                    {
                        rp.bDT_IN1 = boTD_IN1 ? (byte)1 : (byte)0;
                        rp.bDT_GEN1 = boTD_OUT1 ? (byte)1 : (byte)0;
                        rp.bDT_GEN2 = boTD_OUT2 ? (byte)1 : (byte)0;
                    }
                }

                // Dispatcher.Invoke runs synchronously, so the 10001/4 message has been handled
                // before the setup window is closed below.
                Dispatcher.Invoke(new Action(() =>
                {
                    SendMsg(10001, 4, null, null, null, null, null, null);
                }));
            }

            // Cancel is cleared before Close, the same teardown order used by the check windows
            // further down.
            objSetup.Cancel = false;
            objSetup.Close();
       

            // Posted asynchronously whether or not the settings were applied, so the three status
            // lines always report the mediator flags as they stand when this handler ends.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, string.Format("{0}", !mediator.boCorrectData ? "Работаем без коэф" : "Работаем c коэф"), null, null, null, null, null); 
                SendMsg(10001, 1, string.Format("{0}", mediator.boConnectLastRetomHF ? "Подключаться к Ретому ВЧ при загрузке ПО" : "Не подключаться к Ретому ВЧ при загрузке ПО"), null, null, null, null, null); 
                SendMsg(10001, 1, string.Format("{0}", mediator.boLoadKoefFromRetom ? "Загружать коэф из Ретома ВЧ" : "Не загружать коэф из Ретома ВЧ"), null, null, null, null, null); 
            
            
            }));
        }

        /// <summary>
        /// устанавливаем фон 
        /// </summary>
        private void SetBackGroundRibbon()
        {
            
            // ConvertFromString returns a boxed Color; the first colour is chosen when
            // boCorrectData is on, the second when it is off.
            object rgb = ColorConverter.ConvertFromString(mediator.boCorrectData ? "#FFDFE9F5" : "#FFE49191");
            if (rgb != null)
            {                
                System.Windows.Media.Color cor = (System.Windows.Media.Color)rgb;
                bgRibbon =  new System.Windows.Media.SolidColorBrush(cor);
                _Ribbon_.Background = bgRibbon;
            }

            // Synchronous call, so SendMsg(1, 68) has run by the time this method returns.
            Dispatcher.Invoke(new Action(() =>
            {
                SendMsg(1, 68, null, null, null, null, null, null);
            }));
        }

        /// <summary>
        /// запись  расчитанных коэф АФЧ в XML файл 
        /// </summary>
        public void WriteXML()
        {
            // Serializes the current _AFC instance, so its type must be one XmlSerializer can
            // handle.
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(AFC));
            // The target is the user's Documents folder plus Constants.MainDir plus a
            // Serialization subfolder; it is created first because File.Create does not create
            // missing directories.
            string path2 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Constants.MainDir + "//Serialization";
            proc.CheckCreateDirectory(path2);
            // File.Create overwrites any existing SerializationAFC.xml, so only the latest
            // coefficients are kept.
            System.IO.FileStream fs = System.IO.File.Create(System.IO.Path.Combine(path2, "SerializationAFC.xml"));
            xs.Serialize(fs, _AFC );
            fs.Close();
        }

        /// <summary>
        /// AFC
        /// </summary>
        private void OnAFC(object sender, RoutedEventArgs e)
        {
            // onShowHidePribor receives the instrument panel to toggle; each ribbon handler below
            // passes its own panel field.
            onShowHidePribor(_AFC);
        }
        //AFC_T
        private void OnAFC_T(object sender, RoutedEventArgs e)
        {
            // Does nothing unless Constants.AFC_T_Enable is set.
            if (Constants.AFC_T_Enable)
            {
                // Widens the generator 1 and ADC 1 frequency limits to 10 Hz through 2.5 MHz in
                // the static Constants before the panel is shown; nothing here restores the
                // previous limits, so they stay in force for every later reader of Constants.
                Constants.MIN_FREQ_GEN_1 = 10; // 10 Гц
                Constants.MAX_FREQ_GEN_1 = 2500000; // 2500 КГц
                Constants.MIN_FREQ_ADC1 = 10; // 10 Гц
                Constants.MAX_FREQ_ADC1 = 2500000; // 2500 КГц

                onShowHidePribor(_AFC_T);
            }
        }

        //AFC_T_N
        private void OnAFC_T_N(object sender, RoutedEventArgs e)
        {
            if (Constants.AFC_T_Enable)
            {
                // Same frequency widening as OnAFC_T plus a 2 V cap on generator 1 voltage;
                // opening this panel therefore also changes the limits seen by OnAFC_T and by any
                // other panel reading Constants.
                Constants.MAX_U_GEN_1 = 2; // 2 В
                Constants.MIN_FREQ_GEN_1 = 10; // 10 Гц
                Constants.MAX_FREQ_GEN_1 = 2500000; // 2500 КГц
                Constants.MIN_FREQ_ADC1 = 10; // 10 Гц
                Constants.MAX_FREQ_ADC1 = 2500000; // 2500 КГц


                onShowHidePribor(_AFC_T_N);
            }
        }

        /// <summary>
        /// РЗ
        /// </summary>
        private void OnRZ(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(_RZ);
        }
        /// <summary>
        /// АХ
        /// </summary>
        private void OnAX(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(_AX);
        }
        /// <summary>
        /// Авто АФЧ вход 1
        /// </summary>
        private void OnAutoAFC_IN1(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(_AutoAFC_IN1);
        }


        /// <summary>
        /// Панорама
        /// </summary>
        private void OnPanorama(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(_Panorama);
        }
        /// <summary>
        /// Селективные измерения
        /// </summary>
        private void OnSelectiv(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(SelV);
        }
        /// <summary>
        /// Множитель 1 в сигнал-генераторе 
        /// </summary>
        private void OnMult_1_U_Freq(object sender, RoutedEventArgs e)
        {
        }

        /*----------------------------------------------*/

        private void OnCheck_Gen(object sender, RoutedEventArgs e)
        {
            // The check windows share one pattern: build with mediator, hand over the driver, call
            // SetParam, show modally, then after ShowDialog returns call RequestStopAllThread,
            // DisableMediator, clear Cancel and Close, in that order.
            check_gen _check_gen = new check_gen(mediator);
            _check_gen.drv = retdrv;



            if (_check_gen != null)
            {
                _check_gen.drv = retdrv;
                _check_gen.SetParam();

                // Blocks until the window closes; the teardown calls below run for every dialog
                // result, including null.
                System.Nullable<bool> rvalue = _check_gen.ShowDialog();
                bool res = _check_gen.Result;
                _check_gen.RequestStopAllThread();
                _check_gen.DisableMediator();
                _check_gen.Cancel = false;

                _check_gen.Close();
            }

            _check_gen = null;
        }

        private void OnTest_Gen1_In1(object sender, RoutedEventArgs e)
        {
            // Same sequence as OnCheck_Gen, applied to the generator-1-to-input-1 test window.
            check_test_gen1_in1 _check_test_gen1_in1 = new check_test_gen1_in1(mediator);
            _check_test_gen1_in1.drv = retdrv;
            if (_check_test_gen1_in1 != null)
            {
                _check_test_gen1_in1.drv = retdrv;
                _check_test_gen1_in1.SetParam();

                System.Nullable<bool> rvalue = _check_test_gen1_in1.ShowDialog();
                bool res = _check_test_gen1_in1.Result;
                _check_test_gen1_in1.RequestStopAllThread();
                _check_test_gen1_in1.DisableMediator();
                _check_test_gen1_in1.Cancel = false;

                _check_test_gen1_in1.Close();
            }

            _check_test_gen1_in1 = null;
        }

        private void OnTests(object sender, RoutedEventArgs e)
        {
            // This window also takes the driver and 0 in its constructor; the driver is assigned
            // again through drv before SetParam.
            check_test _check_test = new check_test(mediator, retdrv, 0);
            _check_test.drv = retdrv;

            if(_check_test != null)
            {
                _check_test.drv = retdrv;
                _check_test.SetParam();

                System.Nullable<bool> rvalue = _check_test.ShowDialog();
                bool res = _check_test.Result;
                _check_test.RequestStopAllThread();
                _check_test.DisableMediator();
                _check_test.Cancel = false;

                _check_test.Close();
            }

            _check_test = null;
        }

/*--------------------------------------------------*/
/// <summary>
/// вычисляем синус
/// </summary>
/// <param name="iCount"></param>
/// <param name="dF"></param>
/// <param name="sr"></param>
/// <returns></returns>
        private double[] CalcSin(int iCount, double dF, double sr = 2500)
        {
            // Builds iCount samples of a 2 V sine of frequency dF plus noise; sr is multiplied by
            // 1000 to give samples per second, so with dF = 1000 and sr = 2500 the phase step is
            // 2π·1000/2 500 000 and one period spans 2500 samples.
            int MAX_ = iCount;
            double[] _xData = new double[MAX_];
            double A = 2; // 2B
            double F = dF;
            double fi = 0;
            System.Random rnd = new Random();


            string st = "Начинаем заполнять массив синусом";
            string st2 = st;
            // st2 holds a separate copy because the lambda captures the variable, not its value,
            // and st is set to null just below; posting st directly could show nothing.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg(10001, 1, st2, null, null, null, null, null);
            }));


            DateTime dtb = DateTime.Now;

            string st1=null;
            st = null;
            for (int i = 0; i < MAX_; ++i)
            {
                // The sign is random and the magnitude is NextDouble()/10, so the noise lies
                // between -0.1 and 0.1 and is added after the sine.
                double q = (rnd.NextDouble() > 0.5 ? 1 : -1) * rnd.NextDouble() / 10; // шум от -0.1 до 0.1
                
                TimeSpan ts = DateTime.Now - dtb;
                _xData[i] = A * Math.Sin(2 * Math.PI * F * i / (sr * 1000) + fi) + q;

                // Progress points use integer division: for iCount = 10 they fall at i = 2, 5 and
                // 6, since 10/4*3 is (10/4)*3 = 6. For iCount = 1 all three tests hit i = 0, each
                // overwrites st, and only the 75% text is posted.
                if (i == MAX_ / 4)
                {
                    st = string.Format("Заполнили на 25%, за {0} сек", ts.TotalSeconds);
                }

                if (i == MAX_ / 2)
                {
                    st = string.Format("Заполнили на 50%, за {0} сек", ts.TotalSeconds);
                }

                if (i == MAX_ / 4*3)
                {
                    st = string.Format("Заполнили на 75%, за {0} сек", ts.TotalSeconds);
                }

                // At most one message is posted per sample, and st is reset to null so the same
                // text is not posted again on the next iteration.
                if (st != null)
                {
                    st1 = st;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(10001, 1, st1, null, null, null, null, null);
                    }));
                    
                    st = null;
                }
            }

            return _xData;
        }

        private void Test1_Click(object sender, RoutedEventArgs e)
        {
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan ts = DateTime.Now - mediator.LastTimeUpDate;
            int days = ts.Days;
            int hours = ts.Hours;
            int mins = ts.Minutes;

            // The About window receives the driver and is shown modally.
            About wind = new About(retdrv);
            wind.ShowDialog();
        }


        private bool CheckVersion(bool boMessageBox = true)
        {
            TimeSpan ts = DateTime.Now - mediator.LastTimeUpDate;
            int days = ts.Days;
            int hours = ts.Hours;
            int mins = ts.Minutes;


            string tempDirectory = string.Copy(AppDomain.CurrentDomain.BaseDirectory);

            string NameFileWVerProg = string.Copy(RetomHF64_HAND.Properties.Resources.NameFileWVerProg);


            string tempPathFile = System.IO.Path.Combine(tempDirectory, NameFileWVerProg);

            // The WebClient fetches the version description file asynchronously into the temp
            // folder; boMessageBox selects which completion handler parses it, the one that asks
            // the user through message boxes or the one that only sets stNewVer and vNewVer.
            WebClient version = new WebClient();

            if (boMessageBox)
                version.DownloadFileCompleted += new AsyncCompletedEventHandler(version_DownloadFileCompletedMsgBox);
            else 
                version.DownloadFileCompleted += new AsyncCompletedEventHandler(version_DownloadFileCompleted);


            string stPath = Constants.stPathForCheckNewVersion;
            // Doubled backslashes in the configured path are collapsed to single ones before the
            // file name is appended to form the Uri.
            stPath = stPath.Replace(@"\\", @"\");

            version.DownloadFileAsync(new Uri(stPath + RetomHF64_HAND.Properties.Resources.NameFileWVerProg),
                System.IO.Path.GetTempPath() + RetomHF64_HAND.Properties.Resources.NameFileWVerProg);

            // Returns true as soon as the download is started; the outcome is known only in the
            // completion handler.
            return true;
        }

        private void version_DownloadFileCompletedMsgBox(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                string File = string.Copy(RetomHF64_HAND.Properties.Resources.NameFileWVerProg);

                Version remoteVersion;
                Uri remoteURI;
                Version _CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                
                // Parses the downloaded file into a version and a Uri, then deletes the temp copy
                // regardless of the parse result.
                bool rVers = proc.LoadXmlFileVersion(System.IO.Path.GetTempPath() + File, out remoteVersion, out remoteURI);
                System.IO.File.Delete(System.IO.Path.GetTempPath() + File);

                if (rVers && _CurrentVersion < remoteVersion)
                {
                    // Recording the time here restarts the seven-day reminder interval used by
                    // ShowMessageAboutNewVersionProgramm.
                    mediator.LastTimeUpDate = DateTime.Now;

                    string st = "\n\nТекущая версия ПО: " + _CurrentVersion.ToString() + ".\n\nПо адресу " + 
                        Constants.stPathForUpdate + " доступна новая версия программы: " + remoteVersion.ToString();

                    // When boDynamicsLocal is set the user only gets an OK notice and no download
                    // is offered; otherwise the question is appended and Yes starts the installer
                    // download.
                    st = RetomHF64_HAND.Properties.Resources.strUpDateInfo1 + st +
                        (boDynamicsLocal ? "" : "\nОбновить?");

                    if(boDynamicsLocal)
                        System.Windows.MessageBox.Show( st, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else if (System.Windows.MessageBox.Show(st, "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                    {
                        // Reset before each download because install_DownloadFileCompleted checks
                        // this flag to decide whether to run the installer.
                        boCancelDownload = false;

                        WebClient wc = new WebClient();
                        spUpgrade.Visibility = Visibility.Visible;

                        wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
                        wc.DownloadFileCompleted += new AsyncCompletedEventHandler(install_DownloadFileCompleted);


                        // The cancel button hides the panel, sets boCancelDownload and calls
                        // CancelAsync; the completion handler still fires and then returns early
                        // because of the flag.
                        btnCancelDownload.Click += (a, b) =>
                        {
                            boCancelDownload = true;
                            spUpgrade.Visibility = Visibility.Collapsed;
                            wc.CancelAsync();
                        };

                        // The installer is saved in the temp folder under the resource name
                        // stNameFileInstall, the same path install_DownloadFileCompleted later
                        // starts.
                        wc.DownloadFileAsync(new Uri("https://www.vendor.example/userfiles/file/product/retom-vch/RETOM-HF64.exe"), System.IO.Path.GetTempPath() + RetomHF64_HAND.Properties.Resources.stNameFileInstall);
                    }
                }

                // If the version file could not be read, the periodic reminder is used instead; on
                // the first start the reminder is forced and FirstStart is cleared, so later
                // failures wait for the seven-day interval.
                if (!rVers)
                {
                    this.ShowMessageAboutNewVersionProgramm(mediator.FirstStart);
                    if (mediator.FirstStart)
                    { 
                        mediator.FirstStart = false; 
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        private void version_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                string File = string.Copy(RetomHF64_HAND.Properties.Resources.NameFileWVerProg);

                Version remoteVersion;
                Uri remoteURI;
                Version _CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                bool rVers = proc.LoadXmlFileVersion(System.IO.Path.GetTempPath() + File, out remoteVersion, out remoteURI);
                System.IO.File.Delete(System.IO.Path.GetTempPath() + File);

                // Unlike the message box variant, this handler only sets stNewVer and vNewVer,
                // showing or collapsing the notice; an unreadable file also collapses it and then
                // falls back to the reminder without forcing it.
                if (rVers && _CurrentVersion < remoteVersion)
                {
                    stNewVer = "Текущая версия ПО: " + _CurrentVersion.ToString() + ".\n\nПо адресу " + 
                        Constants.stPathForUpdate + " доступная новая версия программы: " + remoteVersion.ToString();
                    vNewVer = Visibility.Visible;

                    mediator.LastTimeUpDate = DateTime.Now;
                }
                else
                { 
                    vNewVer = Visibility.Collapsed;
                }

                if (!rVers)
                {
                    this.ShowMessageAboutNewVersionProgramm(false);
                }
            }
            catch (Exception exx)
            {

            }
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The panel is made visible again on each progress event in case it was hidden.
            if (spUpgrade != null && spUpgrade.Visibility != Visibility.Visible)
                spUpgrade.Visibility = Visibility.Visible;

            DownloadBar.Value = e.ProgressPercentage;
            // Shows received and total sizes through ConvertBytes; for example 1 572 864 of 3 145
            // 728 bytes gives 1.5 МБ of 3 МБ, with the decimal separator of the current culture.
            BytesRecievedLabel.Content = ConvertBytes(e.BytesReceived) + " из " + ConvertBytes(e.TotalBytesToReceive);

            // The panel hides once the received count equals the total;
            // install_DownloadFileCompleted also hides it.
            if (e.BytesReceived == e.TotalBytesToReceive)
            {
                UserStateLabel.Content = "Завершено";
                spUpgrade.Visibility = Visibility.Collapsed;
            }
        }

        private string ConvertBytes(long bytes)
        {
            // Divides by 1024 while the value is strictly greater than 1024, counting the steps: 1
            // 572 864 becomes 1536 then 1.5 with count 2, giving the МБ suffix; exactly 1024 stays
            // as 1024 байт.
            double dbytes = (double)bytes;
            int count = 0;
            string suffix = "байт";

            while (dbytes > 1024)
            {
                dbytes /= 1024;
                count++;
            }

            switch (count)
            {
                case 1:
                    {
                        suffix = "КБ";
                        break;
                    }
                case 2:
                    {
                        suffix = "МБ";
                        break;
                    }
                case 3:
                    {
                        suffix = "ГБ";
                        break;
                    }
                case 4:
                    {
                        suffix = "ТБ";
                        break;
                    }
            }
            // The #.### format keeps up to three decimals and drops trailing zeros; a value of 0
            // produces no digits, only the space and the suffix.
            return String.Format("{0:#.###}", dbytes) + " " + suffix;
        }


        private bool ShowMessageAboutNewVersionProgramm(bool boFirst = false)
        {
            // Only whole days since mediator.LastTimeUpDate matter; hours and minutes are not part
            // of the test below.
            TimeSpan ts = DateTime.Now - mediator.LastTimeUpDate;
            int days = ts.Days;
            int hours = ts.Hours;
            int mins = ts.Minutes;

            // The reminder appears when seven or more days have passed, or whenever boFirst forces
            // it.
            if ( days >= 7 | boFirst)
            {
                string stPath = Constants.stPathForUpdate;


                string st = string.Format("Вы не обновляли ПО в течении {0} дней. Возможно Ваше ПО устарело.\nНаличие обновления ПО Вы можете проверить на странице поддержки РетомВЧ/64 {1}. \n\nНапомнить позднее?", days, stPath);

                // The displayed text comes from the resources strUpDateInfo1 and strUpDateInfo2;
                // the box defaults to Yes, and MessageBoxEx is also passed 10000 and false.
                MessageBoxResult res = proc_func_const.MessageBoxEx.Show(string.Format("{0}\n\n{1}", RetomHF64_HAND.Properties.Resources.strUpDateInfo1, RetomHF64_HAND.Properties.Resources.strUpDateInfo2),
                 "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes, 10000, false);

                // Any answer other than Yes stores the current time, silencing the reminder for
                // the next seven days; Yes keeps the old time, so the reminder returns on the next
                // check.
                if (res != MessageBoxResult.Yes)
                {
                    mediator.LastTimeUpDate = DateTime.Now;
                }
            }

            // Always returns true.
            return true;

        }

        private void install_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // The panel is hidden first so it disappears whether the download completed,
                // failed or was cancelled.
                spUpgrade.Visibility = Visibility.Collapsed;
                // A cancelled download skips starting the installer.
                if (boCancelDownload)
                {
                    return;
                }
                // Starts the downloaded installer and then closes this window; a failure to start
                // lands in the catch below, which shows the error notice.
                System.Diagnostics.Process.Start(System.IO.Path.GetTempPath() + RetomHF64_HAND.Properties.Resources.stNameFileInstall);
                this.Close();
            }
            catch (Exception ex)
            {
                spUpgrade.Visibility = Visibility.Collapsed;
                System.Windows.MessageBox.Show("Загрузка  установочного файла была прерван пользователем или произошла ошибка загрузки." +
                    "\n" + RetomHF64_HAND.Properties.Resources.strUpDateInfo3, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Does nothing without a driver; device information is read only when boRI reports it, and
        /// without it the suggested file name uses XXXX.
        /// </summary>
        private void btnLoadCoef_Click(object sender, RoutedEventArgs e)
        {
            if (retdrv != null)
            {
                RetomInformation _RI = retdrv.boRI() ? retdrv.GetRI() : null;  

                string DocDir = AppDomain.CurrentDomain.BaseDirectory;
                // Key 20, shared with btnSaveCoef_Click, holds the last coefficient file path;
                // only its folder is reused here as the start folder, falling back to the program
                // folder.
                object save_obj = proc.GetReesterData((byte)20, "");
                if (!String.IsNullOrEmpty(save_obj as string))
                {
                    string dir = proc.GetDirectoryName(save_obj as string);
                    if (!String.IsNullOrEmpty(dir))
                    {
                        DocDir = dir;
                    }
                }

                System.Windows.Forms.OpenFileDialog sfDialog = new System.Windows.Forms.OpenFileDialog()
                {
                    DefaultExt = "xml",
                    Filter = "Файлы коэффициентов РетомаВЧ64 (*.xml)|*.xml",
                    InitialDirectory = DocDir,
                    FileName = string.Format("RETOM_HF64_{0}.xml", _RI != null ? _RI.Number.ToString("0") : "XXXX")
                };

                if (sfDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (sfDialog.FileName != "")
                    {
                        // The path is stored before loading, so it is remembered even when
                        // LoadXmlFileCoef fails.
                        proc.SetReesterData((byte)20, sfDialog.FileName, "");

                        // The load result decides which status line is posted.
                        if (retdrv.LoadXmlFileCoef(sfDialog.FileName))
                        {
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, string.Format("Загрузили коэф из файла {0}", sfDialog.FileName), null, null, null, null, null); 
                            }));

                        }
                        else
                        {
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                            {
                                SendMsg(10001, 1, string.Format("!!! Не загрузили коэф из файла {0}", sfDialog.FileName), null, null, null, null, null); 
                            }));

                        }
                    }
                }
            }
        }

        private void btnSaveCoef_Click(object sender, RoutedEventArgs e)
        {
            if (retdrv == null)
                return;

            // The default name embeds the device number formatted with "0", or XXXX when RI is
            // null; the parameter block itself is read without a null check.
            string name_file = string.Format("RETOM_HF64_{0}.xml", retdrv._RetomHF64_Parameters_.RI != null ? retdrv._RetomHF64_Parameters_.RI.Number.ToString("0") : "XXXX");

            string DocDir = AppDomain.CurrentDomain.BaseDirectory;
            object save_obj = proc.GetReesterData((byte)20, "");
            if (!String.IsNullOrEmpty(save_obj as string))
            {
                string dir = proc.GetDirectoryName(save_obj as string);
                if (!String.IsNullOrEmpty(dir))
                {
                    DocDir = dir;
                }

                // Unlike loading, saving also reuses the stored file name, so the dialog offers
                // the last saved file instead of the device-based default.
                string filename = proc.GetFileName(save_obj as string);
                if (!String.IsNullOrEmpty(filename))
                {
                    name_file = filename;
                }
            }



            System.Windows.Forms.SaveFileDialog sfDialog = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = "xml",
                Filter = "Файлы коэффициентов РетомаВЧ64 (*.xml)|*.xml",
                InitialDirectory = DocDir,
                FileName= name_file
            };

            if (sfDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (sfDialog.FileName != "")
                {
                    // The path is stored before SaveXmlFileCoef runs.
                    proc.SetReesterData((byte)20, sfDialog.FileName, "");
                    retdrv.SaveXmlFileCoef(sfDialog.FileName);
                }
            }

        }

        /// <summary>
        /// сохраняем результаты пользователя. если что, если ошибки были, то можно поправить
        /// </summary>
        private void FileSaveButt_Click(object sender, RoutedEventArgs e)
        {
            if (retdrv != null && retdrv.boRI())
            {
                retdrv.GetRI();
            }

            string ext = "xml";
            string name = string.Empty;
            // Maps aTypeStartProg 100 to 109 to a file extension and a filter caption; any other
            // value keeps xml with an empty caption.
            switch (aTypeStartProg)
            {
                case 100:
                    ext = "pvzu_e";
                    name = "ПВЗУ-Е";
                    break;
                case 101:
                    ext = "pvz_90";
                    name = "ПВЗ-90М";
                    break;
                case 102:
                    ext = "AKA_KEDR_PRM";
                    name = "АКА КЕДР ПРМ";
                    break;
                case 103:
                    ext = "AKA_KEDR_PRD";
                    name = "АКА КЕДР ПРД";
                    break;
                case 104:
                    ext = "ANKA_AVPA_PRM";
                    name = "АНКА АВПА ПРМ";
                    break;
                case 105:
                    ext = "ANKA_AVPA_PRD";
                    name = "АНКА АВПА ПРД";
                    break;
                case 106:
                    ext = "UPKC_PRM";
                    name = "УПКЦ ПРМ";
                    break;
                case 107:
                    ext = "UPKC_PRD";
                    name = "УПКЦ ПРД";
                    break;
                case 108:
                    ext = "PVZL";
                    name = "ПВЗЛ";
                    break;
                case 109:
                    ext = "ALVEVEL_P3CK";
                    name = "ALVEVEL P3CK";
                    break;
            }

            // The driver may be null here; RI is read only when retdrv is non-null, otherwise XXXX
            // is used.
            string name_file = string.Format("RETOM_HF64_{0}.{1}", retdrv != null && retdrv._RetomHF64_Parameters_.RI != null ? retdrv._RetomHF64_Parameters_.RI.Number.ToString("0") : "XXXX", ext);

            string DocDir = AppDomain.CurrentDomain.BaseDirectory;
            // Key 6 holds the last protocol file path, kept apart from key 20 used for
            // coefficients; a stored folder and file name replace the defaults.
            object save_obj = proc.GetReesterData((byte)6, "");
            if (!String.IsNullOrEmpty(save_obj as string))
            {
                string dir = proc.GetDirectoryName(save_obj as string);
                if (!String.IsNullOrEmpty(dir))
                {
                    DocDir = dir;
                }

                string filename = proc.GetFileName(save_obj as string);
                if (!String.IsNullOrEmpty(filename))
                {
                    name_file = filename;
                }
            }



            System.Windows.Forms.SaveFileDialog sfDialog = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = string.Format("{0}", ext),
                Filter = string.Format("Файлы проверок {1}  (*.{0})|*.{0}", ext, name),
                InitialDirectory = DocDir,
                FileName = name_file
            };

            if (sfDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (sfDialog.FileName != "")
                {
                    // The path is stored before the data is saved.
                    proc.SetReesterData((byte)6, sfDialog.FileName, "");

                    // Saving goes to the Data object of the program matching aTypeStartProg; for
                    // values outside 100 to 109 no case matches and nothing is written.
                    switch (aTypeStartProg)
                    {
                        case 100:
                            prog_PVZU_E.Data.Save(sfDialog.FileName);
                            break;
                        case 101:
                            prog_PVZ_90.Data.Save(sfDialog.FileName);
                            break;
                        case 102:
                            prog_AKA_KEDR_PRM.Data.Save(sfDialog.FileName);
                            break;
                        case 103:
                            prog_AKA_KEDR_PRD.Data.Save(sfDialog.FileName);
                            break;
                        case 104:
                            prog_ANKA_AVPA_PRM.Data.Save(sfDialog.FileName);
                            break;
                        case 105:
                            prog_ANKA_AVPA_PRD.Data.Save(sfDialog.FileName);
                            break;
                        case 106:
                            prog_UPKC_PRM.Data.Save(sfDialog.FileName);
                            break;
                        case 107:
                            prog_UPKC_PRD.Data.Save(sfDialog.FileName);
                            break;
                        case 108:
                            prog_PVZL.Data.Save(sfDialog.FileName);
                            break;
                        case 109:
                            prog_ALVEVEL_P3CK.Data.Save(sfDialog.FileName);
                            break;
                    }
                }
            }
        }

        private void FileNewButt_Click(object sender, RoutedEventArgs e)
        {
            // For the current program, Clear runs before Init to reset its data, then
            // UpdateAndShowWinProtocol(0) refreshes the protocol window; any value outside 100 to
            // 109 leaves everything unchanged.
            switch (aTypeStartProg)
            {
                case 100:
                    prog_PVZU_E.Data.Clear();
                    prog_PVZU_E.Data.Init();
                    prog_PVZU_E.UpdateAndShowWinProtocol(0);
                    break;
                case 101:
                    prog_PVZ_90.Data.Clear();
                    prog_PVZ_90.Data.Init();
                    prog_PVZ_90.UpdateAndShowWinProtocol(0);
                    break;
                case 102:
                    prog_AKA_KEDR_PRM.Data.Clear();
                    prog_AKA_KEDR_PRM.Data.Init();
                    prog_AKA_KEDR_PRM.UpdateAndShowWinProtocol(0);
                    break;
                case 103:
                    prog_AKA_KEDR_PRD.Data.Clear();
                    prog_AKA_KEDR_PRD.Data.Init();
                    prog_AKA_KEDR_PRD.UpdateAndShowWinProtocol(0);
                    break;
                case 104:
                    prog_ANKA_AVPA_PRM.Data.Clear();
                    prog_ANKA_AVPA_PRM.Data.Init();
                    prog_ANKA_AVPA_PRM.UpdateAndShowWinProtocol(0);
                    break;
                case 105:
                    prog_ANKA_AVPA_PRD.Data.Clear();
                    prog_ANKA_AVPA_PRD.Data.Init();
                    prog_ANKA_AVPA_PRD.UpdateAndShowWinProtocol(0);
                    break;
                case 106:
                    prog_UPKC_PRM.Data.Clear();
                    prog_UPKC_PRM.Data.Init();
                    prog_UPKC_PRM.UpdateAndShowWinProtocol(0);
                    break;
                case 107:
                    prog_UPKC_PRD.Data.Clear();
                    prog_UPKC_PRD.Data.Init();
                    prog_UPKC_PRD.UpdateAndShowWinProtocol(0);
                    break;
                case 108:
                    prog_PVZL.Data.Clear();
                    prog_PVZL.Data.Init();
                    prog_PVZL.UpdateAndShowWinProtocol(0);
                    break;
                case 109:
                    prog_ALVEVEL_P3CK.Data.Clear();
                    prog_ALVEVEL_P3CK.Data.Init();
                    prog_ALVEVEL_P3CK.UpdateAndShowWinProtocol(0);
                    break;
            }
        }
    }
}
