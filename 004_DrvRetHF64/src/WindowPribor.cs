/*
 * Base window for the instrument panels, which derived windows extend by overriding its virtual
 * hooks for loading, saving, positioning and switching off. It never talks to the device directly:
 * every command goes out through SendMsg to the GroupMediator set by SetMediator, and replies come
 * back through ReceiveMsg. For each generator output and ADC input a public Start method reads the
 * device firmware version from the driver's parameters. From that version it picks either a single
 * packed byte frame, built by a private or public _NEW method, or a sequence of single commands.
 * The last working data is kept in a temporary file, guarded by the boLoadData and boLoadRestore
 * flags. Closing is turned into hiding while Cancel stays true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using common_proc.Controls;
using proc_func_const;
using Proc2Ddll;

namespace DrvRetHF64
{
    /// <summary>
    /// Базовый класс для приборов
    /// </summary>
    public class WindowPribor : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Toggle used by SetOnState and SetOffState; it must be assigned by the derived window
        /// before either is called.
        /// </summary>
        public ToggleButton tbOnOff;
        /// <summary>
        /// Device information captured by GetDataTimeNumber at the last check start; it is written
        /// out by WriteParametrs_RETOM, or marked "null" when absent.
        /// </summary>
        public RetomInformation RI_LasrStartProv;
        public byte TypePriborWindow;
        /// <summary>
        /// Флаг того, что данные уже были загружены
        /// </summary>
        public bool boLoadData;

        /// <summary>
        /// Флаг того, что данные уже загружаются
        /// </summary>
        public bool boLoadRestore;
        /// <summary>
        /// Connection indicator panel; the boNoConnectRetom setter refreshes its background through
        /// proc.UpdateBGDataFrameworkElement.
        /// </summary>
        public StackPanel sbRetomHFConnect;
        public System.Windows.Controls.Label lbRetomHFConnect;

        /// <summary>
        /// Connection indicator text; it is refreshed together with the panel and the label
        /// whenever boNoConnectRetom is assigned.
        /// </summary>
        public TextBlock tbRetomHFConnect;

        /// <summary>
        /// Флаг того, что нет связи с Ретомом
        /// </summary>
        private bool _boNoConnectRetom;

        /// <summary>
        /// Локальные сообщения
        /// </summary>
        public const long WM_LOCAL_COMAND = 100000;

        /// <summary>
        /// Флаг того, что измеритель был запущен
        /// </summary>
        public bool boStart;

        /// <summary>
        /// Межмодульный класс
        /// </summary>
        public GroupMediator mediator = null;

        /// <summary>
        /// Основное окно программы
        /// </summary>
        public Window wParetn = null;

        /// <summary>
        /// Драйвер
        /// </summary>
        public Object drv = null;

        /// <summary>
        /// Background brush captured once, on the first ReceiveMsg call, and never replaced after
        /// that.
        /// </summary>
        private Brush BckGrnd;

        /// <summary>
        /// Проверка значений по максимуму и минимуму
        /// </summary>
        /// <param name="parIn"></param>
        /// <param name="parMin"></param>
        /// <param name="parMax"></param>
        /// <param name="parCircle"></param>
        /// <returns></returns>
        public static double CheckMaxMin(double parIn, double parMin, double parMax, hfCircleGaugeOM parCircle = null)
        {
            // Clamps to the hard range first. With parIn 120, parMin 0 and parMax 100 the result
            // is 100; if parMin exceeds parMax, the result is always parMax.
            parIn = Math.Min((Math.Max(parIn, parMin)), parMax);
            // The optional gauge narrows the range further, so a value passes both limits in turn.
            if (parCircle != null)
            {
                // Continuing the example above, a gauge with dMinTek 10 and dMaxTek 90 turns 100
                // into 90.
                parIn = Math.Min((Math.Max(parIn, parCircle.dMinTek)), parCircle.dMaxTek);
            }
            return parIn;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckErrorsParam()
        {
            // Resets every frequency and voltage limit to the library constants, so values
            // narrowed by an earlier call do not carry over. The base version always returns true.
            dF1min = Constants.MIN_FREQ_GEN_1;
            dF1max = Constants.MAX_FREQ_GEN_1;
            dF2min = Constants.MIN_FREQ_ADC1;
            dF2max = Constants.MAX_FREQ_ADC1;

            // Limits for the first generator's voltage.
            dU1min = Constants.MIN_U_GEN_1;
            dU1max = Constants.MAX_U_GEN_1;

            // The second generator keeps separate voltage limits for AC and DC mode, matching the
            // two Regim branches in StartOut2_NEW.
            dU2min_AC = Constants.MIN_U_GEN_2_AC;
            dU2max_AC = Constants.MAX_U_GEN_2_AC;

            dU2min_DC = Constants.MIN_U_GEN_2_DC;
            dU2max_DC = Constants.MAX_U_GEN_2_DC;
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public void GetDataTimeNumber()
        {
            // Without a driver, only the timestamp below is refreshed, and the number and device
            // info keep their previous values.
            if (drv != null)
            {
                // drv is declared as object and cast here, so it must hold a CDrvRetom; any other
                // type throws InvalidCastException.
                RetomInformation ri = ((CDrvRetom)drv).GetRI();
                RI_LasrStartProv = ri;
                // The captured device info and its number form the record that
                // WriteParametrs_RETOM later writes into the file.
                if (ri != null)
                {
                    NumberRetomProv = ((RetomInformation)ri).Number;
                }
                else
                {
                    // int.MinValue is the sentinel for "no device number", matching the field's
                    // initial value.
                    NumberRetomProv = int.MinValue;
                    RI_LasrStartProv = null;
                }
            }
            // The check time is taken every time, whether or not a driver is present.
            DateTimeProv = DateTime.Now;
        }


        /// <summary>
        /// Восстановление последних данных
        /// </summary>
        /// <returns></returns>
        public virtual bool RestoreTempData()
        {
            // Runs the three load hooks in order: before, load and after. boLoadRestore stays true
            // for the whole call so that overrides can tell a restore from normal edits.
            try
            {
                // Must be set before the hooks run, because overrides may test it while they fill
                // controls.
                boLoadRestore = true;
                BeforLoadXmlFileGraph();
                bool boLoad = LoadXmlFileGraph(GetTempName());
                AfterLoadXmlFileGraph();
                boLoadRestore = false;
                // Set even when LoadXmlFileGraph returns false, which allows a later SaveTempData
                // to write the file again.
                boLoadData = true;

                return boLoad;
            }
            catch (Exception)
            {
                // On an exception only the restore flag is cleared, boLoadData keeps its earlier
                // value, and true is returned as if nothing failed.
                boLoadRestore = false;
                return true;
            }
        }

        /// <summary>
        /// Загрузка последних данных
        /// </summary>
        /// <returns></returns>
        public virtual bool LoadXmlFileGraph(string getTempName)
        {
            return true;
        }

        /// <summary>
        /// После загрузки последних данных
        /// </summary>
        /// <returns></returns>
        public virtual bool AfterLoadXmlFileGraph()
        {
            // The base hook marks the data as loaded; overrides that skip the base call must set
            // boLoadData themselves.
            boLoadData = true;
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool BeforLoadXmlFileGraph()
        {
            return true;
        }


        /// <summary>
        /// Проверка программы включена.
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckProgStart()
        {
            // Base version reports that no program is running, so win_Closed never saves temporary
            // data unless this is overridden.
            return false;
        }


        /// <summary>
        /// сохранение последних данных
        /// </summary>
        /// <returns></returns>
        public virtual bool SaveTempData()
        {
            try
            {
                // The same flag as in RestoreTempData is raised while saving, so overrides can
                // suppress change handling during the write.
                boLoadRestore = true;
                bool boSave = false;
                // Nothing is written unless data was loaded or restored first, so an empty window
                // cannot overwrite the last saved data with defaults.
                if (boLoadData)
                {
                    boSave = SaveXmlFileGraph(GetTempName());
                }
                // Both flags are cleared after the save, so the next save needs another load or
                // restore.
                boLoadData = boLoadRestore = false;
                return boSave;
            }
            catch (Exception)
            {
                // An exception returns true without touching the flags, which stay as they were at
                // the throw.
                return true;
            }
        }

        /// <summary>
        /// Наименование файла последней работы
        /// </summary>
        /// <returns></returns>
        public virtual string GetTempName()
        {
            // The field default for RTR is 54, so the base window returns an empty name unless RTR
            // is changed; the load and save hooks then receive an empty string.
            if (RTR == 54) return string.Empty; // ret-54

            // The temp variable is read from the environment, and a subfolder chain under it is
            // created on demand.
            string locTempDir = Environment.GetEnvironmentVariable("temp");
            locTempDir = locTempDir + @"\dynamics\" + @"retomhf64" + @"\";
            proc.CheckCreateDirectory(locTempDir);

            // Collapses a doubled backslash, which appears when the temp path already ends with
            // one.
            string locApplicationData = locTempDir.Replace(@"\\", @"\");
            string locName = proc.GetNameValue(RTR);
            proc.CheckCreateDirectory(locApplicationData);

            // The file name embeds the name returned by proc.GetNameValue for RTR, giving one file
            // per RTR value.
            string Fn_Last = "RETOM_HF64_" + @"last_data_" + locName + ".temp";
            return Path.Combine(locApplicationData, Fn_Last);
        }

        /// <summary>
        /// Сохранение последней работы в файл
        /// </summary>
        /// <returns></returns>
        public virtual bool SaveXmlFileGraph(string getTempName)
        {
            return true;
        }


        /// <summary>
        /// Сохранение положения окна прибора
        /// </summary>
        public virtual void SavePos()
        {
        }

        /// <summary>
        /// Положения окна прибора
        /// </summary>
        /// <returns></returns>
        public virtual Rect GetPos()
        {
            // Reports the live window position, unlike GetRect, which an override must supply from
            // stored settings.
            return new Rect(base.Left, base.Top, Width, Height);
        }

        /// <summary>
        /// Положения окна прибора
        /// </summary>
        /// <returns></returns>
        public virtual Rect GetRect()
        {
            // An empty rectangle, so the base RestorePos moves the window to the top-left corner
            // of the screen.
            return new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Восстановление положения окна на экране
        /// </summary>
        public virtual void RestorePos()
        {
            try
            {
                // Only Top and Left are restored; the stored width and height are ignored.
                Rect rect = GetRect();
                Top = rect.Top;
                Left = rect.Left;
                return;
            }
            catch
            {
                // Any exception from an overridden GetRect shows a notice instead of propagating.
                MessageBox.Show("Нет сохраненных параметров");
                return;
            }
        }


        /// <summary>
        /// Флаг того, что нет связи с Ретомом
        /// </summary>
        public bool boNoConnectRetom
        {
            // Setting this property, even to its current value, always refreshes the three
            // indicator elements.
            get { return _boNoConnectRetom; }
            set
            {
                _boNoConnectRetom = value;
                // WPF elements may only be touched on their owner thread, so a call from a worker
                // thread is marshalled over with synchronous Invoke calls.
                if (!Dispatcher.CheckAccess())
                {
                    // Three separate Invokes run in order, so each element is refreshed before the
                    // next one starts.
                    Dispatcher.Invoke(new Action(() => { UpdateVisibleDataFrameworkElement(lbRetomHFConnect); }), null);
                    Dispatcher.Invoke(new Action(() => { proc.UpdateBGDataFrameworkElement(tbRetomHFConnect); }), null);
                    Dispatcher.Invoke(new Action(() => { proc.UpdateBGDataFrameworkElement(sbRetomHFConnect); }), null);
                }
                else
                {
                    // At construction the three indicator fields are still unassigned, so these
                    // helpers receive null on that first call.
                    UpdateVisibleDataFrameworkElement(lbRetomHFConnect);
                    proc.UpdateBGDataFrameworkElement(tbRetomHFConnect);
                    proc.UpdateBGDataFrameworkElement(sbRetomHFConnect);
                }
            }
        }

        /// <summary>
        /// Выключение прибора
        /// </summary>
        public virtual bool btnOffPribor()
        {
            // Base version reports that the device could not be switched off, so win_Closing shows
            // a warning for a started instrument unless this is overridden.
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void RequestStopAllThread()
        {
        }

        /// <summary>
        /// Поиск элемента в визуальном дереве
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private FrameworkElement FindByName(string name, FrameworkElement root)
        {
            // Depth-first search with an explicit stack instead of recursion; children are pushed
            // in index order, so the last child is visited first.
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                // Only the root can be null here, because children are pushed only after a
                // FrameworkElement type check.
                if (current == null)
                {
                    return null;
                }
                if (current.Name == name)
                {
                    return current;
                }

                // Only FrameworkElement children are searched; other visual children and
                // everything below them are skipped.
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                    {
                        tree.Push((FrameworkElement)child);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="command"></param>
        /// <param name="oParam1"></param>
        /// <param name="oParam2"></param>
        /// <param name="oParam3"></param>
        /// <param name="oParam4"></param>
        /// <param name="oParam5"></param>
        /// <param name="oParam6"></param>
        public virtual void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            try
            {
                // Captures the initial background once. The try/catch only ensures that a failed
                // cast cannot stop message handling.
                if (BckGrnd == null)
                    BckGrnd = (Brush)base.Background;
            }
            catch (Exception)
            {
            }
            // Only main-window messages are handled here; derived windows override this method to
            // handle their own messages.
            if (message == WM.TOMAIN_WIN)
            {
                if (command == 100)
                {
                    // Command 100 marks the connection as present, and the setter refreshes the
                    // indicators.
                    boNoConnectRetom = false;
                    return;
                }
                else if (command == 101)
                {
                    // Command 101 marks the connection as lost.
                    boNoConnectRetom = true;
                    return;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Setting DialogResult throws InvalidOperationException unless the window was opened with
        /// ShowDialog. Close then goes through win_Closing, which cancels and hides while Cancel is
        /// true.
        /// </summary>
        public virtual void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }

        /// <summary>
        /// Working limits, first taken from the constants and reset by CheckErrorsParam; the F1
        /// pair belongs to generator 1 and the F2 pair to ADC1.
        /// </summary>
        public double dF1max = Constants.MAX_FREQ_GEN_1;
        public double dF2max = Constants.MAX_FREQ_ADC1;
        public double dF1min = Constants.MIN_FREQ_GEN_1;
        public double dF2min = Constants.MIN_FREQ_ADC1;

        /// <summary>
        /// Voltage limits, split for generator 1 and for the AC and DC modes of generator 2.
        /// </summary>
        public double dU1min = Constants.MIN_U_GEN_1;
        public double dU1max = Constants.MAX_U_GEN_1;

        public double dU2min_AC = Constants.MIN_U_GEN_2_AC;
        public double dU2max_AC = Constants.MAX_U_GEN_2_AC;

        public double dU2min_DC = Constants.MIN_U_GEN_2_DC;
        public double dU2max_DC = Constants.MAX_U_GEN_2_DC;

        /// <summary>
        /// 
        /// </summary>
        public int NumberRetomProv = int.MinValue;

        /// <summary>
        /// 
        /// </summary>
        public DateTime DateTimeProv = DateTime.MinValue;
        /// <summary>
        /// Default 54 is the value for which GetTempName returns an empty name.
        /// </summary>
        public byte RTR = 54;

        /// <summary>
        /// 
        /// </summary>
        public byte TypeWindow = 1;

        /// <summary>
        /// 
        /// </summary>
        public bool Cancel = true;

        /// <summary>
        /// 
        /// </summary>
        public int isEdit = -1;
        /// <summary>
        /// Invariant culture, so the numbers and dates written by WriteParametrs_RETOM do not
        /// depend on the machine's regional settings.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Warning shown for 5000 ms when a started instrument refuses to switch off on close.
        /// </summary>
        public string stWarningClose = "Выключите прибор перед закрытием";

        /// <summary>
        /// 
        /// </summary>
        public WindowPribor()
        {
            // Runs the setter before any indicator is assigned; see the note in the setter.
            boNoConnectRetom = false;
            Result = false;
            // Overrides the field initializer of 1, so every window starts with TypeWindow 0.
            TypeWindow = 0;

            // Wires the base close and visibility handlers; derived windows inherit this behaviour
            // without subscribing again.
            PreviewKeyDown += new KeyEventHandler(WindowPribor_PreviewKeyDown);
            Closing +=new CancelEventHandler(win_Closing);
            Closed += new EventHandler(win_Closed);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(win_IsVisibleChanged);
        }
        
        /// <summary>
        /// Empty handler kept subscribed; key handling would go here.
        /// </summary>
        void WindowPribor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void win_Closed(object sender, EventArgs e)
        {
            // Runs only after a real close, which happens only when Cancel was false, and saves
            // only if CheckProgStart reports a running program.
            if (CheckProgStart())
            {
                SaveTempData();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void win_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With Cancel true, which is the field default, the close request is always cancelled
            // and the window is at most hidden.
            e.Cancel = Cancel;
            // The position is saved on every close attempt, whether or not the close goes ahead.
            SavePos();
            if (Cancel)
            {
                // An instrument that is not running is simply hidden.
                if (!boStart)
                {
                    this.Hide();
                }
                else
                {
                    // A running instrument must first be switched off by the override; if that
                    // fails, the window stays visible and a five-second warning appears.
                    if (btnOffPribor() == false)
                    {
                        MessageBoxEx.Show(stWarningClose, 5000, false);
                    }
                    else
                    {
                        // Even after a successful switch-off, the window is hidden only if
                        // btnOffPribor has cleared boStart by then.
                        if (!boStart)
                        {
                            this.Hide();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public void EnableMediator()
        {
            // Resumes delivery of mediator messages to ReceiveMsg after DisableMediator.
            if (mediator != null)
            {
                mediator.UnblockMsg(new GroupMediator.CallbackMsg(ReceiveMsg));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void DisableMediator()
        {
            if (mediator != null)
            {
                // Pauses delivery to ReceiveMsg without unsubscribing, so EnableMediator can
                // resume it.
                mediator.BlockMsg(new GroupMediator.CallbackMsg(ReceiveMsg));
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Mediator"></param>
        public void SetMediator(GroupMediator Mediator)
        {
            // The mediator is stored even when null, which makes SendMsg silently drop every
            // message until a real one is set.
            mediator = Mediator;
            if (mediator != null)
            {
                // Subscribes ReceiveMsg so that connection commands 100 and 101 reach this window.
                mediator.SignOnMsg(new GroupMediator.CallbackMsg(ReceiveMsg));
            }
        }

        /// <summary>
        /// Every device command in this class passes through here; with no mediator, the command is
        /// discarded and nothing reports it.
        /// </summary>
        public void SendMsg(long message, long command, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            if (mediator != null)
            {
                mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            }
        }

        /// <summary>
        /// Debug mode is on when the driver's parameters report an iDebug level above zero; a
        /// missing driver or missing parameters read as off.
        /// </summary>
        protected bool boDebug()
        {
            if (drv != null)
            {
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null && ip.iDebug > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the raw debug level. A negative iDebug wraps around in the unchecked cast, so -1
        /// becomes 4294967295.
        /// </summary>
        protected uint uiDebug()
        {
            if (drv != null)
            {
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null)
                {
                    return (uint)ip.iDebug;
                }
            }
            return 0;
        }

        #region Повторная проверка Ретома

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void win_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Every show or hide sends command 106 to the main window, with this window as the
            // parameter.
            SendMsg(WM.TOMAIN_WIN, 106, sender);
        }

        #endregion Повторная проверка Ретома

        /// <summary>
        /// Деактивация окна чтоб не мелькало
        /// </summary>
        public void Deaktive()
        {

        }



        /// <summary>
        /// Обновление отображения фона по его состоянию
        /// </summary>
        /// <param name="fe"></param>
        protected static void UpdateBGDataFrameworkElement(FrameworkElement fe)
        {
            // Thin wrapper so derived windows can call the proc helper without the class prefix;
            // the same holds for the two wrappers below.
            proc.UpdateBGDataFrameworkElement(fe);
        }

        /// <summary>
        /// Обновление отображения блока по его состоянию
        /// </summary>
        /// <param name="fe"></param>
        protected static void UpdateDataFrameworkElement(FrameworkElement fe)
        {
            proc.UpdateDataFrameworkElement(fe);
        }

        /// <summary>
        /// Обновление отображения визуального блока по его состоянию
        /// </summary>
        /// <param name="fe"></param>
        protected static void UpdateVisibleDataFrameworkElement(FrameworkElement fe)
        {
            proc.UpdateVisibleDataFrameworkElement(fe);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Манипуляция методом INotifyPropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        protected void NotifyPropertyChanged(String propertyName)
        {
            // The handler is read once per test, so with no subscribers nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dF"></param>
        /// <param name="dU"></param>
        /// <param name="Regim"></param>
        /// <returns></returns>

        private bool StartOut2_NEW(double dF = 50, double dU = 0, byte Regim = 1)
        {
            // Packed-frame start of the second generator, used for firmware 1.2.8 and later; the
            // frame is 12 bytes: frequency, voltage and then mode.
            bool boStartIn = true;
            //---
            SendMsg(_T2K.T1_COMP, _T2K.COMP_CLEARERRORS);

            // Shows a notice with a 5000 ms timeout before the frame is sent.
            MessageBoxEx.Show(String.Format("Подождите {0} сек. инициализация генератора", 5), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, (5 * 1000));
            // Zero-filled, so if there is no driver or parameter set the frame is still sent, with
            // zero frequency, voltage and mode.
            byte[] message = new byte[12];
            message.Initialize();

            // Requires the mediator to be set, because boCorrectData is read from it without a
            // null check.
            if (drv != null)
            {
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null)
                {
                    uint dtkF = 0;
                    uint dtkU = 0;
                    // Regim 0 is the DC branch; it forces the frequency to 250, as the older
                    // command path does.
                    if (Regim == 0) // постоянка
                    {
                        // The requested voltage is stored before correction and scaling, so the
                        // parameter set shows the value the user asked for.
                        dF = 250;
                        ip.Gen2.ParamGen.dVoltage_DC = dU;
                        if (mediator.boCorrectData)
                            ip.Gen2.CorrectU_DC(ref dU);
                        // DC scaling: dU 100 becomes 100 × 1.18 / 250 / 1.23 ≈ 0.38374, and with
                        // the scale below dtkU ≈ 2514.
                        dU = dU * 1.18 / 250 / 1.23; // Было 120.8 || 253 || 250.3 Заменили ЗВ, повысили погрешность
                        dU = (dU < 0) ? 0 : dU;
                        // Maps the scaled value onto a 16-bit range per 10 units: 0.38374 × 65535
                        // / 10 ≈ 2514.8, truncated to 2514.
                        dtkU = (uint)((dU * 65535 / 10));
                    }
                    else
                    {
                        // The AC branch covers any Regim other than 0, with the frequency fixed at
                        // 50.
                        dF = 50;
                        ip.Gen2.ParamGen.dVoltage_AC = dU;
                        if (mediator.boCorrectData)
                            ip.Gen2.CorrectU_AC(ref dU);
                        dU = (dU < 0) ? 0 : dU;
                        // AC scaling: dU 100 gives 100 × 1.27 / 120 / 1.02 ≈ 1.0376, and dtkU ≈
                        // 6799. Negative input was already clamped to 0 above.
                        dU = dU * 1.27 / 120 / 1.02; // Было 12.3 || 122.7 || 122.5 Заменили ЗВ, повысили погрешность 
                        dtkU = (uint)((dU * 65535 / 10));
                    }

                    // As with the voltage, the uncorrected frequency is stored, and only the frame
                    // carries the corrected value.
                    ip.Gen2.ParamGen.dFreq = dF;
                    if (mediator.boCorrectData)
                        ip.Gen2.CorrectF(ref dF);
                    dF = (dF < 0) ? 0 : dF;
                    // Frequency word: 50 × 429.4967295 = 21474.84, truncated to 21474; 250 gives
                    // 107374.
                    dtkF = (uint)((dF * 429.4967295));

                    // Bytes 0 to 3 hold dtkF in helper order: low word low byte, low word high
                    // byte, high word low byte, high word high byte.
                    message[0] = proc.LoByte(proc.LoWord((int)dtkF));
                    message[1] = proc.HiByte(proc.LoWord((int)dtkF));
                    message[2] = proc.LoByte(proc.HiWord((int)dtkF));
                    message[3] = proc.HiByte(proc.HiWord((int)dtkF));

                    // Bytes 4 to 7 hold dtkU in the same byte order.
                    message[4] = proc.LoByte(proc.LoWord((int)dtkU));
                    message[5] = proc.HiByte(proc.LoWord((int)dtkU));
                    message[6] = proc.LoByte(proc.HiWord((int)dtkU));
                    message[7] = proc.HiByte(proc.HiWord((int)dtkU));

                    // The mode goes in byte 8 and bytes 9 to 11 stay zero.
                    ip.Gen2.ParamGen.bRegim = Regim;
                    message[8] = Regim;
                    message[9] = 0;
                    message[10] = 0;
                    message[11] = 0;
                }
            }

            //---
            SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.S_FORM, message);

            return boStartIn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dF"></param>
        /// <param name="dU"></param>
        /// <param name="Regim"></param>
        /// <returns></returns>

        public bool StartOut2(double dF = 50, double dU = 0, byte Regim = 1)
        {
            // Chooses the command style from the firmware version: 1.2.8 or later uses the packed
            // frame, older firmware uses a sequence of single commands.
            bool boStartIn = true;
            //---
            SendMsg(_T2K.T1_COMP, _T2K.COMP_CLEARERRORS);
            //---
            if (drv != null)
            {
                // Without a driver, parameters or device info nothing is started, yet true is
                // still returned after the error-clear command.
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null && ip.RI != null)
                {
                    // A version string that cannot be parsed falls back to 0.0.0 and so takes the
                    // older command path.
                    Version cVer = new Version("0.0.0");
                    try
                    {
                        cVer = new Version(ip.RI.Ver);
                    }
                    catch (Exception)
                    {
                    }
                    // Version comparison is by component, so 1.2.10 counts as newer than 1.2.8.
                    Version vCheckVer = new Version("1.2.8");
                    if (cVer >= vCheckVer)
                        return StartOut2_NEW(dF, dU, Regim);


                    // The old path shows the same 5000 ms notice before its command sequence.
                    MessageBoxEx.Show(String.Format("Подождите {0} сек. инициализация генератора", 5), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, (5 * 1000));

                    // Regim 1 selects the S_F_US commands and any other mode selects S_F_UP; each
                    // sets a level of 0.0 around the mode change.
                    SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.CH_SET);
                    // The zero level is sent before and after S_REGIM, so the mode switch happens
                    // with the output at zero.
                    SendMsg(ReceiveData.T1_OUT2, ((Regim == 1) ? (Int64)Proc86dllLib.COM2.S_F_US : (Int64)Proc86dllLib.COM2.S_F_UP), (object)0.0);
                    SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.S_REGIM, (object)Regim);
                    SendMsg(ReceiveData.T1_OUT2, ((Regim == 1) ? (Int64)Proc86dllLib.COM2.S_F_US : (Int64)Proc86dllLib.COM2.S_F_UP), (object)0.0);
                    // Frequency 50 for Regim 1, 250 otherwise, matching the fixed frequencies of
                    // the packed path.
                    SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.S_F1, (object)((Regim == 1) ? 50.0 : 250.0));
                    // After ON_OPER the zero level and frequency are sent a second time, now with
                    // the output switched on.
                    SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.ON_OPER);
                    // Repeats the level and frequency under the same mode rules as before.
                    SendMsg(ReceiveData.T1_OUT2, ((Regim == 1) ? (Int64)Proc86dllLib.COM2.S_F_US : (Int64)Proc86dllLib.COM2.S_F_UP), (object)0.0);
                    SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.S_F1, (object)((Regim == 1) ? 50.0 : 250.0));
                }
            }

            //---
            return boStartIn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool StopOut2(byte Regim = 1, double dTime = 15)
        {
            //---
            bool boStartIn = true;
            //---
            SendMsg(ReceiveData.T1_OUT2, ((Regim == 1) ? (Int64)Proc86dllLib.COM2.S_F_US : (Int64)Proc86dllLib.COM2.S_F_UP), (object)0.0);
            // The frequency is reset to the mode's fixed value after the level has been zeroed.
            SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.S_F1, (object)((Regim == 1) ? 50.0 : 250.0));
            // Waits dTime seconds on a timed notice: the default 15 gives 15000 ms, and the text
            // rounds to whole seconds.
            MessageBoxEx.Show(this, String.Format("Подождите {0:0} сек. происходит выключение генератора", dTime), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, (UInt32)(dTime * 1000.0));
            // The output is switched off and the channel closed only after the timed notice.
            SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.OFF_OPER);
            SendMsg(ReceiveData.T1_OUT2, (Int64)Proc86dllLib.COM2.CH_END);
            //---
            return boStartIn;
        }

        /// <summary>
        /// Builds a 20-byte generator 1 frame: route, mode, F1, F2 and voltage, each in a four-byte
        /// field.
        /// </summary>
        private bool StartOut1_NEW(double dF, double dU = 0, byte iRout = 1, double dF2 = 0, byte bRegim = 0)
        {
            // Zero-filled, so if the parameter set is missing only route and mode are filled in
            // before sending.
            byte[] message = new byte[20];
            message.Initialize();

            // The route sits in byte 0 and bytes 1 to 3 stay zero.
            message[0] = iRout;
            message[1] = 0;
            message[2] = 0;
            message[3] = 0;

            // The mode sits in byte 4, with bytes 5 to 7 zero.
            message[4] = bRegim; //Регим 0 - синусоида, 1 - прямоугольник, 3 - два синуса через тумблера
            message[5] = 0;
            message[6] = 0;
            message[7] = 0;

            // Without a driver, nothing is sent and the method still returns true.
            if (drv != null)
            {
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null)
                {
                    // The requested values are recorded in the parameter set before any
                    // correction, and the output is marked as on.
                    ip.Gen1.ParamGen.dVoltage = dU;
                    ip.Gen1.ParamGen.dFreq1 = dF;
                    ip.Gen1.ParamGen.dFreq2 = dF2;
                    ip.Gen1.ParamGen.bRegim = bRegim;
                    ip.Gen1.ParamGen.bRout = iRout;
                    ip.Gen1.ParamGen.bOn = true;
                    ip.Gen1.ParamGen.boSetU = true;
                    // Corrections need a non-null mediator, and F1 is corrected in place before it
                    // is scaled.
                    if (mediator.boCorrectData)
                        ip.Gen1.CorrectF1(ref dF);
                    dF = (dF < 0) ? 0 : dF;

                    // F1 word: 1000 × 429.4967295 = 429496.73, truncated to 429496.
                    UInt32 uiTek = 0;
                    uiTek = (UInt32)(dF * 429.4967295);
                    // Bytes 8 to 11 use the same low-first helper order as the second generator
                    // frame.
                    message[8] = proc.LoByte(proc.LoWord((int)uiTek));
                    message[9] = proc.HiByte(proc.LoWord((int)uiTek));
                    message[10] = proc.LoByte(proc.HiWord((int)uiTek));
                    message[11] = proc.HiByte(proc.HiWord((int)uiTek));

                    // F2 is corrected, clamped and packed the same way into bytes 12 to 15; the
                    // default 0 packs as zero.
                    if (mediator.boCorrectData)
                        ip.Gen1.CorrectF2(ref dF2);
                    dF2 = (dF2 < 0) ? 0 : dF2;

                    uiTek = 0;
                    uiTek = (UInt32)(dF2 * 429.4967295);
                    message[12] = proc.LoByte(proc.LoWord((int)uiTek));
                    message[13] = proc.HiByte(proc.LoWord((int)uiTek));
                    message[14] = proc.LoByte(proc.HiWord((int)uiTek));
                    message[15] = proc.HiByte(proc.HiWord((int)uiTek));


                    // The voltage correction uses F1 after its own correction; with correction on
                    // but no device info the voltage is sent as 0.
                    if (mediator.boCorrectData)
                    {
                        if (ip.Gen1.ParamGen.dFreq1 != null && ip.RI != null)
                        {
                            ip.Gen1.CorrectU(ref dU, ip.RI.Number, dF, ip.RI);
                        }
                        else
                            dU = 0;
                    }
                    // Negative voltages are clamped to zero before scaling.
                    dU = (dU < 0) ? 0 : dU;
                    uiTek = 0;
                    // Voltage word in a 16-bit cast: 5 gives 32767.5, truncated to 32767, and 10
                    // gives 65535.
                    uiTek = (UInt16)(dU * 65535 / 10); // 65535
                    message[16] = proc.LoByte(proc.LoWord((int)uiTek));
                    message[17] = proc.HiByte(proc.LoWord((int)uiTek));
                    message[18] = proc.LoByte(proc.HiWord((int)uiTek));
                    message[19] = proc.HiByte(proc.HiWord((int)uiTek));

                }

                //---
                SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.S_FORM, message);

                //---
            }
            // Always returns true, whether or not a frame was sent.
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="dF"></param>
        /// <returns></returns>
        public bool StartOut1(double dF, double dU = 0, byte iRout = 1, double dF2 = 0, byte bRegim = 0)
        {
            // Generator 1 start; it returns true even when the driver, parameters or device info
            // are missing and nothing is sent.
            bool boStartIn = true;

            // Dispatch is by firmware version, as in StartOut2.
            if (drv != null)
            {
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null && ip.RI != null)
                {
                    // The literal "zero" is read as 1.0.0; any other string is passed to Version
                    // as it is.
                    Version CheckVer = new Version(ip.RI.Ver == "zero" ? "1.0.0" : ip.RI.Ver);
                    // Firmware 1.2.8 and later gets the packed frame from StartOut1_NEW.
                    Version vCheckVer = new Version("1.2.8");
                    if (CheckVer >= vCheckVer)
                        return StartOut1_NEW(dF, dU, iRout, dF2, bRegim);

                    // Old path: route and mode are set before the frequencies.
                    SendMsg(ReceiveData.T1_OUT1, (Int64)Proc2Ddll.Proc86dllLib.COM1.S_KDIVF_R, iRout);
                    SendMsg(ReceiveData.T1_OUT1, (Int64)Proc2Ddll.Proc86dllLib.COM1.S_REGIM, bRegim);

                    SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.S_F1, dF);
                    // F2 is sent only when it exceeds the generator minimum less one, so a second
                    // frequency below that is never sent.
                    if (dF2 > (Constants.MIN_FREQ_GEN_1 - 1))
                    {
                        SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.S_F2, dF2);
                    }

                    // The voltage is sent before ON_OPER and again after it, with the output on.
                    SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.S_U, dU);
                    // Switches the output on between the two voltage commands.
                    SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.ON_OPER);
                    // Repeats the voltage now that the output is on.
                    SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.S_U, dU);
                }
            }

            //---
            return boStartIn;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool StopOut1()
        {

            //---
            bool boStartIn = true;
            //---
            SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.OFF_OPER);
            //---
            return boStartIn;
        }

        /// <summary>
        /// Updates a running generator 1 without switching it on or off; F1 always goes first and
        /// the voltage always goes last.
        /// </summary>
        public bool Out_U_F1_Out1(double dFtek, double dU = 0, double dF2 = 0)
        {
            bool boStartIn = true;
            // The new F1 is applied immediately.
            SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.S_F1, dFtek);
            // F2 is applied under the same threshold as in StartOut1.
            if (dF2 > (Constants.MIN_FREQ_GEN_1 - 1))
            {
                SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.S_F2, dF2);
                // When F1 and F2 are within 0.001 of each other, ON_TOF is sent as well.
                if (Math.Abs(dFtek - dF2) < 0.001)
                {
                    // Sent only for equal frequencies, after F2 has been set.
                    SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.ON_TOF);
                }
            }

            // The voltage is applied after the frequency changes.
            SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM1.S_U, dU);
            //---
            return boStartIn;
        }

        #region Импульсный режим

        /// <summary>
        /// Builds a 12-byte burst frame: reaction bits, impulse time and a zero tail field.
        /// </summary>
        public bool SetImpulseRegim(byte bRegReagir, double dT_Impulse)
        {
            byte[] message = new byte[12];
            message.Initialize();

            // Keeps only the low three bits, so 0x0D becomes 5; bytes 1 to 3 stay zero.
            message[0] = (byte)(bRegReagir & 0x07); //вытаскиваем только 3 первых бита

            // The impulse time is multiplied by 1000 and truncated, so 0.25 becomes 250; it is
            // packed low-first into bytes 4 to 7.
            UInt32 dtk = (UInt32)(dT_Impulse * 1000);
            message[4] = proc.LoByte(proc.LoWord((int)dtk));
            message[5] = proc.HiByte(proc.LoWord((int)dtk));
            message[6] = proc.LoByte(proc.HiWord((int)dtk));
            message[7] = proc.HiByte(proc.HiWord((int)dtk));

            // The tail value ends as 0, so bytes 8 to 11 are always zero.
            dtk = 1;
            dtk = 0;
            message[8] = proc.LoByte(proc.LoWord((int)dtk));
            message[9] = proc.HiByte(proc.LoWord((int)dtk));
            message[10] = proc.LoByte(proc.HiWord((int)dtk));
            message[11] = proc.HiByte(proc.HiWord((int)dtk));
            //---
            SendMsg(ReceiveData.T1_OUT1, (Int64)Proc86dllLib.COM2.S_BURST, message);
            //---
            return true;
        }

        /// <summary>
        /// Ends burst mode with a single SB_N1 command on the generator 1 channel.
        /// </summary>
        public bool ReSetImpulseRegim()
        {
            //---
            SendMsg(ReceiveData.T1_OUT1, (int)Proc86dllLib.COM2.SB_N1);
            //---
            return true;
        }

        #endregion Импульсный режим



        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool StartIn1_U(byte iPredelU = 1, byte iRin = 1, int iTizm = 3)
        {
            //---
            bool boStartIn = true;
            //---
            Int64 PTN_ADC = ReceiveData.T1_ADC1;
            //---
            if (mediator.boMakeZero)
            {
                // Zero-calibration window in milliseconds; it also drives the wait notice.
                UInt32 dtTm = 10000;
                //---
                if (MessageBoxEx.Show(String.Format("Произвести калибровку нуля?\n\nВремя калибровки ~{0} сек", dtTm / 1000.0), "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000) == MessageBoxResult.Yes)
                {
                    // Only when the user answers Yes within 10 s is the calibration sent, as the
                    // combined S_PZR and ON_OPER flags. Otherwise No is taken by default.
                    SendMsg(PTN_ADC, (Int64)Proc86dllLib.COM3.S_PZR | (Int64)Proc86dllLib.COM3.ON_OPER);
                    // Waits the full 10 s calibration time on a timed notice before configuring.
                    MessageBoxEx.Show(String.Format("Подождите {0} сек. производится калибровка нуля", dtTm / 1000.0), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, dtTm);
                }
            }
            //---
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    // Posted asynchronously on the calling thread's dispatcher, so the log line
                    // may appear after the commands below have been sent.
                    SendMsg(WM.TOMAIN_WIN, 1, "СТАРТ измерителя");
                }));
            //---
            UInt32 timeCollection = 4;

            // Maps the measurement time index to a sample count: 0→4, 1→8, 2→24, 3→48, 4→96; any
            // other index keeps 4.
            switch (iTizm)
            {
                case 0: { timeCollection = 4; break; }
                case 1: { timeCollection = 8; break; }
                case 2: { timeCollection = 24; break; }
                case 3: { timeCollection = 48; break; }
                case 4: { timeCollection = 96; break; }
                default: break;
            }

            // PTN_ADC is set to T1_ADC1 above, so this block runs on every call.
            if (PTN_ADC == ReceiveData.T1_ADC1)
            {
                // Fixed S_TIS of 100 for the voltage measurement, unlike StartIn1_F, which chooses
                // 180 or 20 by range.
                SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_TIS, (UInt32)100);
                //---
                byte bTime = 8;
                // Eight segments, then range, sample count and input route are set before ON_OPER.
                SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_N2SEG, bTime);
                SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_KDIV, iPredelU);
                SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_NISM, timeCollection);
                SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_KDIVF, iRin);
                // The ADC is switched on only after all of its settings have been sent.
                SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.ON_OPER);
            }
            // After start, the graph is cleared and DC and the fixed flag are set; S_SETTING
            // finishes the sequence.
            SendMsg(PTN_ADC, (Int64)Proc86dllLib.COM3.CLR_GR | (Int64)Proc86dllLib.COM3.F_MU);
            SendMsg(PTN_ADC, (Int64)Proc86dllLib.COM3.S_DC);
            SendMsg(PTN_ADC, (Int64)Proc86dllLib.COM3.F_FIXED, (byte)0);
            // S_SETTING is also the first command of StopIn1.
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_SETTING);
            //---
            return boStartIn;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool StopIn1()
        {
            //---
            bool boStartIn = true;
            //---
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_SETTING);
            // The graph is cleared before the ADC is switched off.
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.CLR_GR | (Int64)Proc86dllLib.COM3.F_MU);
            // OFF_OPER is the last command, after the graph has been cleared.
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.OFF_OPER);
            //---
            return boStartIn;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 
        /// </summary>
        /// <param name="iPredelU"></param>
        /// <param name="iTizm"></param>
        /// <returns></returns>
        public bool StartIn1_F(byte iPredelU, byte iRin = 1, byte iCountDiv = 8, bool boAuto = true, int iTizm = 3)
        {
            //---
            bool boStartIn = true;
            //---

            UInt32 timeCollection = 4;

            // Same index-to-count mapping as StartIn1_U, so iTizm 3 gives 48 samples.
            switch (iTizm)
            {
                case 0: { timeCollection = 4; break; }
                case 1: { timeCollection = 8; break; }
                case 2: { timeCollection = 24; break; }
                case 3: { timeCollection = 48; break; }
                case 4: { timeCollection = 96; break; }
                default: break;
            }

            // The frequency divider count is sent first, then range and sample count.
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_N1DIV, iCountDiv);
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_KDIV, iPredelU);
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_NISM, timeCollection);
            // Range 1 uses an S_TIS of 180 and every other range uses 20, the same rule
            // StartIn1_NEW packs into its frame.
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_TIS, (UInt32)(iPredelU == 1 ? 180 : 20));
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_KDIVF, iRin);
            // The ADC is switched on only after its configuration commands.
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.ON_OPER);

            // Frequency-measurement selector set to 1 before the optional start.
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_F_S, (byte)1);
            if (boAuto)
            {
                // Frequency measurement begins immediately only when boAuto is set; StartIn1
                // passes bStartF == 1.
                SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_F_BEG);
            }

            return boStartIn;
        }
        //---------------------------------------------------------------------
        public bool StartIn1_NEW(byte bStartU, byte bStartF, byte iPredelU, byte iRin = 1, byte iCountDivU = 8, byte iCountDivF = 8, byte bRegim_Measure = 0, byte bTime_Measure = 1, int iTizm = 3)
        {
            //---
            bool boStartIn = true;
            //---
            byte[] message = new byte[44];
            // Builds a 44-byte ADC1 frame of eleven four-byte fields; single-byte values sit in
            // the last byte of each field.
            message.Initialize();

            // Field 0 carries bStartU in byte 3, and field 1 carries bStartF in byte 7.
            message[0] = 0;
            message[1] = 0;
            message[2] = 0;
            // Masking with 0xFF keeps the whole byte.
            message[3] = (byte)(bStartU & 0xFF);

            message[4] = 0;
            message[5] = 0;
            message[6] = 0;
            // bStartF occupies byte 7.
            message[7] = (byte)(bStartF & 0xFF);
            //---
            if (drv != null)
            {
                // Without a driver or ADC1 parameters only the first two fields are filled and
                // nothing is sent.
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null && ip.ADC1 != null)
                {
                    // The old range name is captured before the change, for the debug log below.
                    string stPredel_Old = ip.ADC1.ParamADC.GetNamePredel();
                    ip.ADC1.ParamADC.bPredel = iPredelU;
                    // Range 0 is stored as the requested range while the current range is taken as
                    // 2; this current range picks the S_TIS value further down.
                    if (iPredelU != 0) ip.ADC1.ParamADC.bPredel_Tek = iPredelU;
                    else ip.ADC1.ParamADC.bPredel_Tek = 2;
                    //---
                    message[8] = 0;
                    message[9] = 0;
                    message[10] = 0;
                    // Range and input route occupy bytes 11 and 15.
                    message[11] = (byte)(iPredelU & 0xFF);

                    ip.ADC1.ParamADC.bRin = iRin;
                    message[12] = 0;
                    message[13] = 0;
                    message[14] = 0;
                    message[15] = (byte)(iRin & 0xFF);

                    ip.ADC1.ParamADC.bDiv_Calc_RMS = iCountDivU;
                    message[16] = 0;
                    message[17] = 0;
                    message[18] = 0;
                    message[19] = (byte)(iCountDivU & 0xFF);

                    UInt32 timeCollection = 4;

                    // Same index-to-count mapping as the older path.
                    switch (iTizm)
                    {
                        case 0: { timeCollection = 4; break; }
                        case 1: { timeCollection = 8; break; }
                        case 2: { timeCollection = 24; break; }
                        case 3: { timeCollection = 48; break; }
                        case 4: { timeCollection = 96; break; }
                        default: break;
                    }

                    // Measurement time is the count × 20: iTizm 3 gives 48 × 20 = 960.
                    ip.ADC1.ParamADC.dTimeIzmer = timeCollection * 20;
                    // Updates a global shared by all windows. With 48 samples and divider 8: 48 ×
                    // 6250000 / 50 = 6000000. A divider of 0 gives infinity through the double
                    // division.
                    Constants.DIV_RMS_ADC1 = timeCollection * (50000000.0 / ip.ADC1.ParamADC.bDiv_Calc_RMS.Value) / 50.0;
                    // The count is packed high byte first into bytes 20 to 23, the reverse of the
                    // generator frames.
                    message[20] = proc.HiByte(proc.HiWord((int)timeCollection));
                    message[21] = proc.LoByte(proc.HiWord((int)timeCollection));
                    message[22] = proc.HiByte(proc.LoWord((int)timeCollection));
                    message[23] = proc.LoByte(proc.LoWord((int)timeCollection));

                    ip.ADC1.ParamADC.bRegim_Measure = bRegim_Measure;
                    message[24] = 0;
                    message[25] = 0;
                    message[26] = 0;
                    message[27] = (byte)(bRegim_Measure & 0xFF);

                    // S_TIS value from the current range: range 1 gives 180, all others 20, packed
                    // high-first into bytes 28 to 31.
                    UInt32 dts = (UInt32)((ip.ADC1.ParamADC.bPredel_Tek == 1) ? 180.0 : 20.0);
                    message[28] = proc.HiByte(proc.HiWord((int)dts));
                    message[29] = proc.LoByte(proc.HiWord((int)dts));
                    message[30] = proc.HiByte(proc.LoWord((int)dts));
                    message[31] = proc.LoByte(proc.LoWord((int)dts));

                    message[32] = 0;
                    message[33] = 0;
                    message[34] = 0;
                    message[35] = (byte)(bTime_Measure & 0xFF);

                    ip.ADC1.ParamADC.bDiv_Calc_Freq = iCountDivF;
                    message[36] = 0;
                    message[37] = 0;
                    message[38] = 0;
                    message[39] = (byte)(iCountDivF & 0xFF);

                    message[40] = 0;
                    message[41] = 0;
                    message[42] = 0;
                    message[43] = 0;


                    // bStartU 2 means the voltage part is not started, so the graph is left
                    // uncleared.
                    if (bStartU != 2) SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.CLR_GR | (Int64)Proc86dllLib.COM3.F_MU);

                    // The whole ADC1 configuration goes out in one S_SETTING_FULL command.
                    SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_SETTING_FULL, message);

                    // When ADC1 debugging is on, the old and new range names are written to the
                    // main window log.
                    if (ip.bDEB_ADC1 == 1)
                    {
                        string stPredel = ip.ADC1.ParamADC.GetNamePredel();
                        Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            SendMsg(WM.TOMAIN_WIN, 1, String.Format("АЦП1 INIT был {0} установливаем предел {1}", stPredel_Old, stPredel));
                        }));
                    }
                }
            }
            return boStartIn;
        }
        //---------------------------------------------------------------------
        public bool StartIn1(byte bStartU, byte bStartF, byte iPredelU, byte iRin = 1, byte iCountDivU = 8, byte iCountDivF = 8, byte bRegim_Measure = 0, byte bTime_Measure = 1, int iTizm = 3)
        {
            //---
            bool boStartIn = true;
            //---
            if (drv != null)
            {
                // Without a driver, parameters or device info nothing is started and true is
                // returned.
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null && ip.RI != null)
                {
                    // "zero" is read as 1.0.0, as in StartOut1.
                    Version CheckVer = new Version(ip.RI.Ver == "zero" ? "1.0.0" : ip.RI.Ver);
                    // ADC1 switches to the packed frame only from firmware 1.3.2.8.
                    Version vCheckVer = new Version("1.3.2.8");
                    if (CheckVer >= vCheckVer)
                        return StartIn1_NEW(bStartU, bStartF, iPredelU, iRin, iCountDivU, iCountDivF, bRegim_Measure, bTime_Measure, iTizm);


                    // bStartU 2 skips voltage setup entirely; 1 sets it up and also requests
                    // S_SETTING_Read_U; any other value only sets it up.
                    if (bStartU != 2)
                    {
                        boStartIn = StartIn1_U(iPredelU, iRin, iTizm);
                        // The read request follows the full voltage setup.
                        if (bStartU == 1)
                        {
                            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_SETTING_Read_U);
                        }
                    }
                    // bStartF follows the same scheme: 2 skips, 1 sets up and starts
                    // automatically, other values only configure.
                    if (bStartF != 2)
                    {
                        if (boStartIn)
                        {
                            // Runs only if voltage setup succeeded; StartIn1_U always returns
                            // true.
                            boStartIn = StartIn1_F(iPredelU, iRin, iCountDivF, bStartF == 1, iTizm);
                        }
                    }
                }
            }
            //---
            return boStartIn;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// 
        /// </summary>
        /// <param name="bOnOff"></param>
        /// <param name="bPlusMinus"></param>
        /// <param name="uiX"></param>
        /// <param name="uiY"></param>
        /// <returns></returns>
        public bool SetTriggerIn1(byte bOnOff, byte bPlusMinus, UInt32 uiX = 3, UInt32 uiY = 2048)
        {
            //---
            bool boTriggerIn = true;
            //---
            byte[] message = new byte[16];
            // 16-byte trigger frame: on/off, polarity, then uiX and uiY as four-byte fields.
            message.Initialize();

            message[0] = 0;
            message[1] = 0;
            message[2] = 0;
            // The on/off flag sits in byte 3 and polarity in byte 7.
            message[3] = (byte)(bOnOff & 0xFF);

            message[4] = 0;
            message[5] = 0;
            message[6] = 0;
            message[7] = (byte)(bPlusMinus & 0xFF);

            // uiX and uiY are packed high-first like the ADC1 frame, so the default 2048 gives
            // bytes 0, 0, 8, 0.
            message[8] = proc.HiByte(proc.HiWord((int)uiX));
            message[9] = proc.LoByte(proc.HiWord((int)uiX));
            message[10] = proc.HiByte(proc.LoWord((int)uiX));
            message[11] = proc.LoByte(proc.LoWord((int)uiX));

            message[12] = proc.HiByte(proc.HiWord((int)uiY));
            message[13] = proc.LoByte(proc.HiWord((int)uiY));
            message[14] = proc.HiByte(proc.LoWord((int)uiY));
            message[15] = proc.LoByte(proc.LoWord((int)uiY));
            //---
            SendMsg(ReceiveData.T1_ADC1, (Int64)Proc86dllLib.COM3.S_TRIG_REF, message);
            //---
            return boTriggerIn;
        }
        //---------------------------------------------------------------------
        public bool StartIn2(byte iPredelU = 2, byte iCheckPribor = 3, byte iAC_DC = 0, byte iCheckInfo = 0, int iTizm = 4, bool boZero = true)
        {
            //---
            bool boStartIn = true;
            //---
            if (drv != null)
            {
                // Without a driver, parameters or device info nothing is sent and true is
                // returned.
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null && ip.RI != null)
                {
                    // A version that cannot be parsed falls back to 0.0.0 and takes the older
                    // path.
                    Version cVer = new Version("0.0.0");
                    try
                    {
                        cVer = new Version(ip.RI.Ver);
                    }
                    catch (Exception)
                    {
                    }
                    // ADC2 uses the packed frame from firmware 1.2.9.2.
                    Version vCheckVer = new Version("1.2.9.2");
                    if (cVer >= vCheckVer)
                        return StartIn2_NEW(iPredelU, iCheckPribor, iAC_DC, iCheckInfo, iTizm, boZero);


                    //---
                    if (mediator.boMakeZero)
                    {
                        // ADC2 zero calibration waits 30 s, compared with 10 s for ADC1; the
                        // prompt still defaults to No after 10 s.
                        UInt32 dtTm = 30000;
                        //---
                        if (MessageBoxEx.Show($"Произвести калибровку нуля?\n\nВремя калибровки ~{dtTm / 1000.0} сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000) == MessageBoxResult.Yes)
                        {
                            // The combined calibration flags go to the ADC2 channel.
                            SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_PZR | (Int64)Proc86dllLib.COM3.ON_OPER);
                            MessageBoxEx.Show($"Подождите {dtTm / 1000.0} сек. производится калибровка нуля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, dtTm);
                        }
                    }

                    //---
                    UInt32 timeCollection = 4;

                    // Same count mapping as ADC1; without a default branch, an unknown index also
                    // keeps 4.
                    switch (iTizm)
                    {
                        case 0: { timeCollection = 4; break; }
                        case 1: { timeCollection = 8; break; }
                        case 2: { timeCollection = 24; break; }
                        case 3: { timeCollection = 48; break; }
                        case 4: { timeCollection = 96; break; }
                    }

                    // DC mode is sent up to three times in this sequence: before the
                    // device-specific setup, after the start and in the final mode step.
                    if (iAC_DC == 1) { SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_DC); }
                    //---

                    bool tboZero = false;

                    // The device type picks the segment count and filter; an unknown type leaves
                    // both as the device has them.
                    switch (iCheckPribor)
                    {
                        case CT_CHECK.CHECK_CT_HALL:
                        case CT_CHECK.CHECK_CT: { SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_N2SEG, (byte)ADC2.HALL_CT.DIV_CALC_FREQ); SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_F_MODE, Filter.Off); break; }
                        case CT_CHECK.CHECK_PT_FIXED_CT:
                        case CT_CHECK.CHECK_PT_FIXED_CT_HALL: { SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_N2SEG, (byte)ADC2.HALL_CT.DIV_CALC_RMS); SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_F_MODE, Filter.On); break; }
                        // This type sends 500 segments, is then switched to ADC2.PRIBOR_TZ for the
                        // start command, and enables the zero handling below.
                        case ADC2.PRIBOR_TZ_RSKOMP:
                            { SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_N2SEG, (ushort)500); iCheckPribor = ADC2.PRIBOR_TZ; SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_F_MODE, Filter.On); tboZero = true; break; }
                        default: break;
                    }

                    // The graph is cleared before the start and again after it.
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.CLR_GR | (Int64)Proc86dllLib.COM3.F_MU);

                    //---
                    if (iAC_DC == 1) { SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_DC); }
                    //---
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_F_FILTER, iCheckInfo);
                    //---
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.ON_OPER, iCheckPribor, iPredelU, iAC_DC);
                    //---
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.CLR_GR | (Int64)Proc86dllLib.COM3.F_MU);

                    //---
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_NISM, timeCollection);
                    //---
                    if (iAC_DC == 1) { SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_DC); }
                    else { SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_AC); }
                    //---
                    if (tboZero==true && boZero == false)
                    {
                        // Only for the type switched above and with boZero false, AC mode is sent
                        // after the final mode step, even if DC was chosen.
                        SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_AC);
                    }
                    // The filter setting is sent before the start and again at the end.
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_F_FILTER, iCheckInfo);
                }
            }
            //---
            return boStartIn;
        }


        //---------------------------------------------------------------------
        public bool StartIn2_NEW(byte iPredelU = 2, byte iCheckPribor = 3, byte iAC_DC = 0, byte iCheckInfo = 0, int iTizm = 4, bool boZero = true)
        {
            //---
            bool boStartIn = true;
            //---
            if (mediator.boMakeZero)
            {
                // The calibration prompt runs before the frame is built, so the 30 s wait happens
                // even when no frame is sent later.
                UInt32 dtTm = 30000;
                //---
                if (MessageBoxEx.Show($"Произвести калибровку нуля?\n\nВремя калибровки ~{dtTm / 1000.0} сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000) == MessageBoxResult.Yes)
                {
                    // Calibration flags are combined into a single command, as in the older path.
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_PZR | (Int64)Proc86dllLib.COM3.ON_OPER);
                    MessageBoxEx.Show($"Подождите {dtTm / 1000.0} сек. производится калибровка нуля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, dtTm);
                }
            }

            // 20-byte ADC2 frame of five fields; every field here is packed high-first.
            byte[] message = new byte[20];
            message.Initialize();

            message[0] = 0;
            message[1] = 0;
            message[2] = 0;
            message[3] = 0;

            message[4] = 0;
            message[5] = 0;
            message[6] = 0;
            message[7] = 0;

            //---
            bool tboZero = false;
            // Without a driver or parameters nothing is sent.
            if (drv != null)
            {
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null)
                {
                    // The device type sets the divider; for a type matching no case the divider
                    // keeps its earlier value, which .Value then reads.
                    switch (iCheckPribor)
                    {
                        case CT_CHECK.CHECK_CT_HALL:
                        case CT_CHECK.CHECK_CT: { ip.ADC2.ParamADC.bDiv_Calc_RMS = (ushort)ADC2.HALL_CT.DIV_CALC_FREQ; break; }
                        case CT_CHECK.CHECK_PT_FIXED_CT:
                        case CT_CHECK.CHECK_PT_FIXED_CT_HALL: { ip.ADC2.ParamADC.bDiv_Calc_RMS = (ushort)ADC2.HALL_CT.DIV_CALC_RMS; break; }
                        // As in the older path, this type gets a divider of 500, is reported as
                        // PRIBOR_TZ and enables the zero rule.
                        case ADC2.PRIBOR_TZ_RSKOMP:
                            {
                                ip.ADC2.ParamADC.bDiv_Calc_RMS = (ushort)500;
                                iCheckPribor = ADC2.PRIBOR_TZ;
                                tboZero = true;
                                break;
                            }
                    }
                    //---
                    message[7] = (byte)(proc.LoByte((short)ip.ADC2.ParamADC.bDiv_Calc_RMS.Value) & 0xFF);
                    message[6] = (byte)(proc.HiByte((short)ip.ADC2.ParamADC.bDiv_Calc_RMS.Value) & 0xFF);
                    message[5] = 0;
                    message[4] = 0;

                    // The old range name is captured before the type and range change, for the
                    // debug log.
                    string stPredel_Old = ip.ADC2.ParamADC.GetNamePredel();
                    ip.ADC2.ParamADC.bPribor = iCheckPribor;
                    ip.ADC2.ParamADC.bPredel = iPredelU;
                    // Range 0 is stored as requested while the current range becomes 2, as for
                    // ADC1.
                    if (iPredelU != 0) ip.ADC2.ParamADC.bPredel_Tek = iPredelU;
                    else ip.ADC2.ParamADC.bPredel_Tek = 2;
                    //---
                    message[3] = (byte)(iCheckPribor & 0xFF);
                    // Device type in byte 3 and range in byte 2 share field 0.
                    message[2] = (byte)(iPredelU & 0xFF);
                    message[1] = 0;
                    message[0] = 0;

                    UInt32 timeCollection = 4;

                    // Same count mapping as the other inputs.
                    switch (iTizm)
                    {
                        case 0: { timeCollection = 4; break; }
                        case 1: { timeCollection = 8; break; }
                        case 2: { timeCollection = 24; break; }
                        case 3: { timeCollection = 48; break; }
                        case 4: { timeCollection = 96; break; }
                        default: break;
                    }

                    // iTizm 4 gives 96 × 20 = 1920.
                    ip.ADC2.ParamADC.dTimeIzmer = timeCollection * 20;
                    // Shared global: with 96 samples and divider 500 it is 96 × 100000 / 50 =
                    // 192000.
                    Constants.DIV_RMS_ADC2 = timeCollection * (50000000.0 / ip.ADC2.ParamADC.bDiv_Calc_RMS.Value) / 50.0;
                    // The count goes high-first into bytes 8 to 11.
                    message[11] = proc.LoByte(proc.LoWord((int)timeCollection));
                    message[10] = proc.HiByte(proc.LoWord((int)timeCollection));
                    message[9] = proc.LoByte(proc.HiWord((int)timeCollection));
                    message[8] = proc.HiByte(proc.HiWord((int)timeCollection));

                    // The filter or info selector is stored as the measurement mode and sent in
                    // byte 15.
                    ip.ADC2.ParamADC.bRegim_Measure = iCheckInfo;

                    message[15] = (byte)(iCheckInfo & 0xFF);
                    message[14] = 0;
                    message[13] = 0;
                    message[12] = 0;

                    ip.ADC2.ParamADC.bPribor_AC_DC = iAC_DC;
                    // The frame carries the inverse of iAC_DC: DC (1) is sent as 0 and anything
                    // else as 1.
                    byte tiAC_DC = (byte)((iAC_DC == 1) ? 0 : 1);

                    // Same rule as the older path: this type with boZero false is sent as 1
                    // regardless of the requested mode.
                    if (tboZero==true && boZero == false)
                    {
                        tiAC_DC = 1;
                    }
                    // The mode flag sits in byte 19.
                    message[19] = (byte)(tiAC_DC & 0xFF);
                    message[18] = 0;
                    message[17] = 0;
                    message[16] = 0;

                    // The graph is cleared before the one-shot configuration is sent.
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.CLR_GR | (Int64)Proc86dllLib.COM3.F_MU);
                    SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.S_SETTING_FULL, message);

                    // With ADC2 debugging on, the old range, new range and device name are logged.
                    if (ip.bDEB_ADC2 == 1)
                    {
                        string stPredel = ip.ADC2.ParamADC.GetNamePredel();
                        string stPibor = ip.ADC2.ParamADC.GetNamePribor();
                        Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            SendMsg(WM.TOMAIN_WIN, 1, String.Format("АЦП2 INIT {2} был {0} установливаем предел {1}", stPredel_Old, stPredel, stPibor));
                        }));
                    }
                }
            }
            //---
            return boStartIn;
        }
        //---------------------------------------------------------------------
        public bool StopIn2()
        {
            //---
            bool boStartIn = true;
            //---
            SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.CLR_GR | (Int64)Proc86dllLib.COM3.F_MU);
            // The ADC2 stop clears the graph before OFF_OPER and sends no S_SETTING, unlike
            // StopIn1.
            SendMsg(ReceiveData.T1_ADC2, (Int64)Proc86dllLib.COM3.OFF_OPER);
            //---
            return boStartIn;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="boOn"></param>
        /// <returns></returns>
        public bool Digital_OUT_K1(bool boOn = true)
        {
            // Returns false when there is no driver, no parameters or no known relay state, and
            // nothing is sent then.
            bool boTriggerIn = false;
            //---
            if (drv != null)
            {
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null)
                {
                    // The whole relay byte is resent, so the last known state must be available to
                    // keep the other relays' bits.
                    if (ip.DIGITAL.Param_Out.bSostK != null)
                    {
                        // The cached state is read but not written here; it stays as last stored.
                        // The old value is kept only for the log.
                        byte bSost = ip.DIGITAL.Param_Out.bSostK.Value, bSost_Old = bSost;
                        if (boOn)
                            bSost = (byte)proc.SetBit(bSost, RT_BIT.BIT_1);
                        else
                            bSost = (byte)proc.ClearBit(bSost, RT_BIT.BIT_1);
                        // Sends the byte with only bit 1 changed.
                        SendMsg(ReceiveData.T4_OUT, (Int64)Proc86dllLib.COM4.SET_K, bSost);
                        // Logs the requested state, the new byte and the previous byte to the main
                        // window.
                        SendMsg(WM.TOMAIN_WIN, 1, String.Format("K1 {0} {1} p{2}", boOn, bSost, bSost_Old));
                        boTriggerIn = true;
                    }
                }
            }
            //---
            return boTriggerIn;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="boOn"></param>
        /// <returns></returns>
        public bool Digital_OUT_K2(bool boOn = true)
        {
            // Same rules as Digital_OUT_K1, but for bit 2 and without the log line.
            bool boTriggerIn = false;
            //---
            if (drv != null)
            {
                RetomHF64_Parameters ip = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                if (ip != null)
                {
                    if (ip.DIGITAL.Param_Out.bSostK != null)
                    {
                        // Other relays' bits come from the cached state, which this method does
                        // not update.
                        byte bSost = ip.DIGITAL.Param_Out.bSostK.Value;
                        if (boOn)
                            bSost = (byte)proc.SetBit(bSost, RT_BIT.BIT_2);
                        else
                            bSost = (byte)proc.ClearBit(bSost, RT_BIT.BIT_2);

                        // The whole byte is resent with only bit 2 changed.
                        SendMsg(ReceiveData.T4_OUT, (Int64)Proc86dllLib.COM4.SET_K, bSost);
                        boTriggerIn = true;
                    }
                }
            }
            //---
            return boTriggerIn;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="boStartAuto"></param>
        public void Digital_IN_AutoSendDataToComputer(bool boStartAuto = true)
        {
            // Starting posts the log line first and then sends START_AUTO_READ with 200; stopping
            // sends the command first and logs afterwards.
            if (boStartAuto)
            {
                // The log is posted asynchronously on the calling thread's dispatcher.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(WM.TOMAIN_WIN, 1, "СТАРТ опроса цифр вх СП");
                }));
                // Starts periodic reporting of the digital inputs with a parameter of 200.
                SendMsg(ReceiveData.T4_IN, (Int64)Proc86dllLib.COM4.START_AUTO_READ, (UInt32)200);
            }
            else
            {
                // Stops periodic reporting before the stop is logged.
                SendMsg(ReceiveData.T4_IN, (Int64)Proc86dllLib.COM4.STOP_AUTO_READ);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg(WM.TOMAIN_WIN, 1, "СТОП  опроса цифр вх СП");
                }));
            }
        }
        

        /// <summary>
        /// Запись параметров РЕТОМ в XML-файл
        /// </summary>
        public void WriteParametrs_RETOM(XmlTextWriter writer)
        {
            // A null writer is ignored and nothing is written.
            if (writer == null) return;

            // One element holding the last check's device number and time, plus device details
            // when they were captured.
            writer.WriteStartElement("Parametrs_RETOM");

            // Written with the invariant culture; an unset number appears as -2147483648 and an
            // unset date as DateTime.MinValue.
            writer.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
            writer.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));

            // "good" marks that the device-info attributes follow; readers should test it before
            // reading them.
            if (RI_LasrStartProv != null)
            {
                writer.WriteAttributeString("RI_LasrStartProv", "good");
                writer.WriteAttributeString("RI_RetProvVer", RI_LasrStartProv.Ver);
                writer.WriteAttributeString("RI_RetProvDate", RI_LasrStartProv.Date);
                writer.WriteAttributeString("RI_RetProvAdditional", RI_LasrStartProv.Additional);
                writer.WriteAttributeString("RI_RetProvrevision", RI_LasrStartProv.revision);
                writer.WriteAttributeString("RI_RetProvFileNameCoef", RI_LasrStartProv.FileNameCoef);
            }
            else
            {
                // Without captured device info, only the marker is written.
                writer.WriteAttributeString("RI_LasrStartProv", "null");
            }

            writer.WriteEndElement();
        }

        protected static byte PO_R0 = 1;

        /// <summary>
        /// Checks the shared toggle; tbOnOff must be assigned before this is used.
        /// </summary>
        private void SetOnState()
        {
            // Setting IsChecked raises the toggle's Checked event, so handlers attached to it run
            // too.
            tbOnOff.IsChecked = true;
        }

        private void SetOffState()
        {
            tbOnOff.IsChecked = false;
        }

    }
}
