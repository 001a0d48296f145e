/*
 * Runs a stepwise WPF check window with two modes, chosen by the tc6 tab: mode 0 works on the ГСЧ
 * list and frequency readings (Fizm), and any other index works on the К list and voltage readings
 * (Uizm). onStart toggles a run, starts the hardware with StartIn1_F or StartIn2 and sets bStep to
 * 1. onNext and onBack then move bStep, SetDivFreq sends the divider for the new step, and
 * SetEnableDisableButton highlights the matching row and enables buttons. ReceiveMsg takes
 * readings from the mediator and stores them on the UI thread, but only while the window is
 * visible, a run is active and bStep is nonzero. onSave copies the current reading into a Param
 * field, and UpdateLV pushes the Param fields into the list rows; GetParam copies edited row
 * values back before the base call. BindConv rebinds each row's "tb" TextBox once with a
 * row-specific converter parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using proc_func_const;
using DrvRetHF64;
using System.Windows.Threading;
using OxyPlot;


namespace R64_PVZ_90
{
    /// <summary>
    /// Логика взаимодействия для check_06.xaml
    /// </summary>
    public partial class check_06 : CheckMain
    {
        public check_06()
        {
            // Making the window its own DataContext lets XAML bindings resolve against this
            // window's properties, such as Uizm and Fizm.
            DataContext = this;
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Both lists share one handler, so BindConv reruns whenever either list generates its
            // row containers. ContainerFromIndex returns null before generation, so binding during
            // construction alone would find no rows.
            lstw_ИзмерениеК.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);
            lstw_Проверка_ГСЧ.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);
            // double.MinValue marks "no reading yet". The stop branch of onStart resets these
            // fields to the same value.
            Fizm = Uout = Uizm = double.MinValue;
            // bStep 0 means no active step: SetEnableDisableButton highlights no row, because row
            // i is highlighted only when bStep equals i + 1, and it disables Back, Next and Save.
            bStep = 0;

            SetEnableDisableButton();
        }

        private void StatusChangedEventHandler(object sender, EventArgs e)
        {
            // Both the finished and the in-progress generator states trigger BindConv. The
            // Isbinding flags on each list and each row keep repeated calls from rebinding rows
            // that are already done.
            if (lstw_ИзмерениеК != null)
            {
                if (lstw_ИзмерениеК.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ||
                    lstw_ИзмерениеК.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
            }
            if (lstw_Проверка_ГСЧ != null)
            {
                if (lstw_Проверка_ГСЧ.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ||
                    lstw_Проверка_ГСЧ.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
            }
        }

        public check_06(GroupMediator Mediator) : this()
        {
            // Runs after the parameterless constructor, so the controls already exist. The window
            // starts stopped, with both run flags false.
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both the WPF DialogResult and the base Result to true before closing, so the
            // caller sees success.
            DialogResult = Result = true;
            Close();
        }




        /// <summary>
        /// Метод реализует получение сообщений подчиненным от ведущих модулей
        /// </summary>
        /// <param name="message"></param>
        /// <param name="command"></param>
        /// <param name="oParam1">Опциональный параметр 1</param>
        /// <param name="oParam2">Опциональный параметр 2</param>
        /// <param name="oParam3">Опциональный параметр 3</param>
        /// <param name="oParam4">Опциональный параметр 4</param>
        /// <param name="oParam5">Опциональный параметр 5</param>
        /// <param name="oParam6">Опциональный параметр 6</param>
        /// 
        public override void ReceiveMsg(long message,
                                        long command,
                                        object oParam1,
                                        object oParam2,
                                        object oParam3 = null,
                                        object oParam4 = null,
                                        object oParam5 = null,
                                        object oParam6 = null)
        {
            // The base class handles every message first. The code below reacts only while the
            // window is shown.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (IsVisible == false)
                return;

            // The payload type is read once so that each branch can choose how to unpack oParam1.
            // A null payload gives TypeCode.Empty, which matches no branch.
            TypeCode tc1 = oParam1 != null ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;
            TypeCode tc2;
            TypeCode tc3;

            if (oParam2 != null) tc2 = Type.GetTypeCode(oParam2.GetType());
            if (oParam3 != null) tc3 = Type.GetTypeCode(oParam3.GetType());


            // Messages 121 and 180 carry the same commands; the message number chooses which ADC
            // divisor turns a raw sum into an RMS value.
            if (message == 121 || message == 180)
            {
                // Измерение U
                if (command == 35)
                {
                    // Readings are ignored unless a run is active and a step is selected. onStart
                    // keeps bStep at 0 while it starts the hardware, so readings that arrive
                    // during setup are dropped.
                    if (IsVisible == true && boStart_Stop == true && bStep != 0)
                    {
                        double _dU__ = double.MinValue;
                        if (oParam1 != null)
                        {
                            if (tc1 == TypeCode.UInt64)
                            {
                                ulong ul = (ulong)oParam1;
                                // A raw UInt64 is divided by the ADC divisor and square-rooted.
                                // For example, a raw 400 with a divisor of 4 gives sqrt(100) = 10.
                                _dU__ = Math.Sqrt(ul / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                            }
                            if (tc1 == TypeCode.Double)
                                _dU__ = (double)oParam1;

                            // ReceiveMsg can be called off the UI thread, so the bound property is
                            // set through Dispatcher.Invoke. Invoke is synchronous, so the caller
                            // waits until the UI thread has stored the value.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                Uizm = _dU__;
                            }));
                        }
                    } 
                }
                // Измерение F
                if (command == 72)
                {
                    if (IsVisible == true && boStart_Stop == true && bStep != 0)
                    {
                        if (oParam1 != null)
                        {
                            if (tc1 == TypeCode.Object)
                            {
                                // TypeCode.Object covers the byte-array frame. Any other object
                                // type would throw at this cast.
                                byte[] s = (byte[])oParam1;
                                // The frame needs at least 7 bytes, because bytes 3 to 6 are read.
                                if (s != null && s.Length > 6)
                                {
                                    // proc.MakeUInt16 combines two byte pairs from bytes 3–4 and
                                    // 5–6, and proc.MakeUInt32 joins those two words into one
                                    // 32-bit count.
                                    ushort a = proc.MakeUInt16(s[4], s[3]);
                                    ushort b = proc.MakeUInt16(s[6], s[5]);
                                    UInt32 K = proc.MakeUInt32(b, a);
                                    Dispatcher.Invoke(new Action(() => { 
                                        // The count is stored as the frequency reading without
                                        // scaling.
                                        Fizm = K; 
                                    }));
                                }
                            }
                            else if (tc1 == TypeCode.Double)
                            {
                                // A payload that is already a double is used as the frequency
                                // directly.
                                double dF = (double)oParam1;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    Fizm = dF;
                                }));
                            }
                        }
                    }
                }
            }

            // 021 Спецплата АЦП
            if (message == 190)
            {
                // Command 0x2c carries a status byte. A payload that isn't a byte leaves _bin at
                // 0, which clears both D1 and D2.
                if (command == 0x2c)
                {
                    if (oParam1 != null)
                    {
                        TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                        byte _bin = 0;
                        if (tc == TypeCode.Byte)
                            _bin = (byte)oParam1;
                        // Bits 1 and 2 of the status byte, as numbered by proc.GetBit, become D1
                        // and D2 (0 or 1).
                        D1 = (byte)proc.GetBit(_bin, 1);
                        D2 = (byte)proc.GetBit(_bin, 2);
                        if (boStart_Stop == true)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // The run flag is checked again on the UI thread, because onStart
                                // may have stopped the run before the queued delegate executes.
                                if (boStart_Stop == true)
                                {
                                    // The inD1 check box mirrors D1.
                                    inD1.IsChecked = D1 == 1;
                                }
                            }));
                        }
                    }
                }
            }


            if (oParam1 != null)
            {
                switch (tc1)
                {
                    case TypeCode.Boolean:
                        break;

                    case TypeCode.Double:
                        double db = (double)oParam1;
                        break;

                    case TypeCode.Int64:
                        long l = (long)oParam1;
                        break;
                }
            }
        }

        /// <summary>
        /// Функция внешнего прерывания работы теста по таймауту
        /// </summary>
        public override void RequestStopAllThread()
        {
            // Only raises boStopCheck. Stopping depends on the code that checks this flag.
            boStopCheck = true;
        }


        private void onStart(object sender, RoutedEventArgs e)
        {
            // The same button starts and stops a run. Ok and Cancel are disabled while a run is
            // active.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            if (Проверка_ГСЧ != null && ИзмерениеК != null)
            {
                // When stopped, both mode pages are enabled. While running, only the page for the
                // selected tc6 tab stays enabled, so the mode can't change mid-run.
                if (btnOk.IsEnabled)
                    Проверка_ГСЧ.IsEnabled = ИзмерениеК.IsEnabled = true;
                else
                {
                    Проверка_ГСЧ.IsEnabled = (tc6.SelectedIndex == 0);
                    ИзмерениеК.IsEnabled = !Проверка_ГСЧ.IsEnabled;
                }
            }


            // Keeps _Start_Stop and the toggle button in step with the flag when this method is
            // called from code rather than by a click.
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom(null);
                // bStep stays 0 until the hardware is started, so ReceiveMsg ignores readings
                // during setup.
                bStep = 0;
                boStopCheck = false;
                DateTime startDT = System.DateTime.Now;
                ClearLV();
                boStartCheck = false;
                // The output voltage starts from Umin at the beginning of each run.
                Uout = Umin;

                int tbIndex = tc6.SelectedIndex;
                // 4 - макс. номер шага, если ГСЧ
                // 5 - макс. номер шага, если К
                maxstep = tbIndex == 0 ? iStepMax1 : iStepMax2;

                // 0 - ГСЧ
                // 1 - К
                if (tbIndex == 0)
                {
                    byte _bDiv = 1;
                    byte _bStep = 0;
                    byte bCounter = 8;

                    // In ГСЧ mode, input 1 is started with a counter of 8, the same divider value
                    // that SetDivFreq sends for every step except step 3.
                    StartIn1_F(_bDiv, _bStep, bCounter, true, 3);
                }
                else
                {
                    byte _bDiv = 1;
                    byte _bStep = 0;
                    byte Delay1 = 1;

                    // In К mode, input 2 is started and then message 80 is sent with command 901.
                    StartIn2(_bDiv, _bStep, Delay1, 0, 4, true);
                    SendMsg(80, 901);
                }
                // Step 1 is set only after the hardware has started. SetEnableDisableButton then
                // highlights the first row and disables Back.
                bStep = 1;
                SetEnableDisableButton();
                boStartCheck = true;
            }
            else
            {
                // Stopping returns to step 0, raises the stop flag, stops input 1, clears the D1
                // box and resets the readings to the "no reading" marker.
                bStep = 0;
                SetEnableDisableButton();
                boStartCheck = false;
                boStopCheck = true;
                RequestStopAllThread();
                StopIn1();
                inD1.IsChecked = false;
                Uizm = Uout = Fizm = double.MinValue;
            }
         }

        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            // The base class is filled first. The Param fields it holds are then copied into the
            // list rows by their bNum.
            base.SetParam(Data_);

            // Returns without copying if either list doesn't exist yet.
            if (lstw_ИзмерениеК == null || lstw_Проверка_ГСЧ == null)
                return;

            PVZ_90_Param_Check_06 pvz = (PVZ_90_Param_Check_06)lstw_ИзмерениеК.DataContext;   // Напряжение дежурного источника (К)
            // If the К list has no DataContext, the method returns early, so the ГСЧ rows are not
            // filled either.
            if (pvz == null) return;
            // К rows 1–5 take Param5–Param9. Rows with any other bNum keep their value.
            foreach (var pp in pvz.Where(pp => pp != null))
            {
                switch (pp.bNum)
                {
                    case 1: pp.Col_0_8 = Param5; break;
                    case 2: pp.Col_0_8 = Param6; break;
                    case 3: pp.Col_0_8 = Param7; break;
                    case 4: pp.Col_0_8 = Param8; break;
                    case 5: pp.Col_0_8 = Param9; break;
                    default: break;
                }
            }

            PVZ_90_Param_Check_06_ГСЧ pvzG = (PVZ_90_Param_Check_06_ГСЧ)lstw_Проверка_ГСЧ.DataContext;   // Проверка ГСЧ
            if (pvzG == null) return;
            // ГСЧ rows 1–4 take Param1–Param4.
            foreach (var pp in pvzG.Where(pp => pp != null))
            {
                switch (pp.bNum)
                {
                    case 1: pp.Col_0_8 = Param1; break;
                    case 2: pp.Col_0_8 = Param2; break;
                    case 3: pp.Col_0_8 = Param3; break;
                    case 4: pp.Col_0_8 = Param4; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Uses the same Param-to-row mapping as SetParam, but each list is handled on its own, so
        /// a missing DataContext on one list doesn't stop the other. UpdateListView refreshes both
        /// lists, so it runs twice when both lists exist.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw_ИзмерениеК != null)
            {
                PVZ_90_Param_Check_06 pvz = (PVZ_90_Param_Check_06)lstw_ИзмерениеК.DataContext;   // Напряжение дежурного источника (К)
                if (pvz != null)
                {
                    foreach (var pp in pvz.Where(pp => pp != null))
                    {
                        switch (pp.bNum)
                        {
                            case 1: pp.Col_0_8 = Param5; break;
                            case 2: pp.Col_0_8 = Param6; break;
                            case 3: pp.Col_0_8 = Param7; break;
                            case 4: pp.Col_0_8 = Param8; break;
                            case 5: pp.Col_0_8 = Param9; break;
                            default: break;
                        }
                    }
                }
                UpdateListView();
            }
            if (lstw_Проверка_ГСЧ != null)
            {
                PVZ_90_Param_Check_06_ГСЧ pvzG = (PVZ_90_Param_Check_06_ГСЧ)lstw_Проверка_ГСЧ.DataContext;   // Проверка ГСЧ
                if (pvzG != null)
                {
                    foreach (var pp in pvzG.Where(pp => pp != null))
                    {
                        switch (pp.bNum)
                        {
                            case 1: pp.Col_0_8 = Param1; break;
                            case 2: pp.Col_0_8 = Param2; break;
                            case 3: pp.Col_0_8 = Param3; break;
                            case 4: pp.Col_0_8 = Param4; break;
                            default: break;
                        }
                    }
                }
                UpdateListView();
            }
        }

        public void ClearLV()
        {
            // Changes no data. It checks that the selected mode's list has a DataContext and then
            // refreshes the text boxes from their bindings.
            if (lstw_ИзмерениеК == null || lstw_Проверка_ГСЧ == null) return;

            if (tc6.SelectedIndex == 0)
            {
                if ((PVZ_90_Param_Check_06_ГСЧ)lstw_Проверка_ГСЧ.DataContext == null) return;
            }
            else
            {
                if ((PVZ_90_Param_Check_06)lstw_ИзмерениеК.DataContext == null) return;
            }

            UpdateListView();
        }

        /// <summary>
        /// Reverses the SetParam mapping: edited row values go back into Param1–Param9 by bNum
        /// before the base result is built. Null rows and unmapped bNum values are skipped.
        /// </summary>
        public override PVZ_90_Param_and_Result GetParam()
        {
            if (lstw_ИзмерениеК != null)
            {
                PVZ_90_Param_Check_06 tr21 = (PVZ_90_Param_Check_06)lstw_ИзмерениеК.DataContext;
                if (tr21 != null)
                {
                    foreach (var pp in tr21)
                    {
                        if (pp == null) continue;
                        switch (pp.bNum)
                        {
                            case 1: Param5 = pp.Col_0_8; break;
                            case 2: Param6 = pp.Col_0_8; break;
                            case 3: Param7 = pp.Col_0_8; break;
                            case 4: Param8 = pp.Col_0_8; break;
                            case 5: Param9 = pp.Col_0_8; break;
                            default: break;
                        }
                    }
                }
            }

            if (lstw_Проверка_ГСЧ != null)
            {
                PVZ_90_Param_Check_06_ГСЧ tr21 = (PVZ_90_Param_Check_06_ГСЧ)lstw_Проверка_ГСЧ.DataContext;
                if (tr21 != null)
                {
                    foreach (var pp in tr21)
                    {
                        if (pp == null) continue;
                        switch (pp.bNum)
                        {
                            case 1: Param1 = pp.Col_0_8; break;
                            case 2: Param2 = pp.Col_0_8; break;
                            case 3: Param3 = pp.Col_0_8; break;
                            case 4: Param4 = pp.Col_0_8; break;
                            default: break;
                        }
                    }
                }
            }
            return base.GetParam();
        }

        /// <summary>
        /// Поиск элемента по имени
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            // Depth-first search with an explicit stack, starting at root itself. Children are
            // pushed in index order and popped in reverse, so the last child is visited first.
            // bSkip skips that many earlier matches; for example, with bSkip 1 the second match in
            // visit order is returned. Returns null if nothing matches.
            Stack<FrameworkElement> openSet = new Stack<FrameworkElement>();
            openSet.Push(root);
            while (openSet.Count > 0)
            {
                FrameworkElement f = openSet.Pop();
                if (f.Name == name)
                {
                    if (bSkip == 0)
                        return f;
                    else
                        bSkip--;
                }
                var count = VisualTreeHelper.GetChildrenCount(f);
                for (int n = 0; n < count; n++)
                {
                    DependencyObject o = VisualTreeHelper.GetChild(f, n);
                    if (o is FrameworkElement)
                    {
                        openSet.Push((FrameworkElement)o);
                    }
                }
            }
            return null;
        }

        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            // Same depth-first walk as FindByName, without a skip count: returns the first match
            // in visit order, or null.
            Stack<FrameworkElement> openSet = new Stack<FrameworkElement>();
            openSet.Push(root);
            while (openSet.Count > 0)
            {
                FrameworkElement f = openSet.Pop();
                if (f.Name == name)
                {
                    return f;
                }
                var count = VisualTreeHelper.GetChildrenCount(f);
                for (int n = 0; n < count; n++)
                {
                    DependencyObject o = VisualTreeHelper.GetChild(f, n);
                    if (o is FrameworkElement)
                    {
                        openSet.Push((FrameworkElement)o);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Поиск элемента по имени и раскрасить цветом Background
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep = 0)
        {
            // Walks the whole tree without stopping early. The first _bStep TextBoxes with the
            // name are cleared to transparent, and every later match turns green and becomes the
            // return value. For example, with three matches and _bStep 1, the first is cleared,
            // the second and third turn green, and the third is returned.
            FrameworkElement retElem = null;

            Stack<FrameworkElement> openSet = new Stack<FrameworkElement>();
            openSet.Push(root);
            while (openSet.Count > 0)
            {
                FrameworkElement f = openSet.Pop();

                if (f.Name == name)
                {
                    // Elements with the name that aren't TextBoxes are skipped and don't use up
                    // the skip count.
                    TextBox tb = f as TextBox;
                    if (tb != null)
                    {
                        if (_bStep == 0)
                        {
                            retElem = f;
                            tb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = Brushes.Transparent;
                            _bStep--;
                        }
                    }
                }

                var count = VisualTreeHelper.GetChildrenCount(f);
                for (int n = 0; n < count; n++)
                {
                    DependencyObject o = VisualTreeHelper.GetChild(f, n);
                    if (o is FrameworkElement)
                    {
                        openSet.Push((FrameworkElement)o);
                    }
                }
            }
            return retElem;
        }

        private void BindConv()
        {
            if (lstw_ИзмерениеК != null)
            {
                PVZ_90_Param_Check_06 PV = (PVZ_90_Param_Check_06)lstw_ИзмерениеК.DataContext;
                if (PV != null)
                {
                    // Для привязки делаем значения неактивными
                    if (PV.Isbinding == false)
                    {
                        StrToSTRConverter test = new StrToSTRConverter();
                        string convParam;
                        // Просмотр всех ItemsControl
                        for (int i = 0; i < lstw_ИзмерениеК.Items.Count; i++)
                        {
                            lstw_ИзмерениеК.ItemContainerGenerator.ContainerFromIndex(i);
                            ListViewItem item = lstw_ИзмерениеК.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                            if (item != null)
                            {
                                PV.Isbinding = true;
                                ListParamProverka_Check_06 param = item.Content as ListParamProverka_Check_06;
                                if (param != null && param.Isbinding == false)
                                {
                                    param.Isbinding = true;
                                    // Every К row gets the same converter parameter, so all
                                    // voltages use one display format.
                                    convParam = "0.00 В";
                                    TextBox tb = FindByName("tb", item) as TextBox;
                                    SetBindConvTB(tb, convParam);
                                }
                            }
                        }
                    }
                }
            }

            if (lstw_Проверка_ГСЧ != null)
            {
                PVZ_90_Param_Check_06_ГСЧ PV = (PVZ_90_Param_Check_06_ГСЧ)lstw_Проверка_ГСЧ.DataContext;
                if (PV != null)
                {
                    // Для привязки делаем значения неактивными
                    if (PV.Isbinding == false)
                    {
                        StrToSTRConverter test = new StrToSTRConverter();
                        string convParam;
                        // Просмотр всех ItemsControl
                        for (int i = 0; i < lstw_Проверка_ГСЧ.Items.Count; i++)
                        {
                            ListViewItem item = lstw_Проверка_ГСЧ.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                            if (item != null)
                            {
                                PV.Isbinding = true;
                                ListParamProverka_Check_06 param = item.Content as ListParamProverka_Check_06;
                                if (param != null && param.Isbinding == false)
                                {
                                    param.Isbinding = true;
                                    // ГСЧ rows choose the parameter by bNum: rows 1 and 2 get the
                                    // two-decimal format, row 6 gets its own, and row 3 and all
                                    // others get the three-decimal default.
                                    convParam = "0.000 Гц";
                                    switch (param.bNum)
                                    {
                                        case 1: convParam = "0.00 Гц"; break;
                                        case 2: convParam = "0.00 Гц"; break;
                                        case 3: convParam = "0.000 Гц"; break;
                                        case 6: convParam = "0.000 дБм NO"; break;
                                        default: break;
                                    }
                                    // Each row template is expected to contain a TextBox named
                                    // "tb". A row without one is marked as bound but left
                                    // unchanged.
                                    TextBox tb = FindByName("tb", item) as TextBox;
                                    SetBindConvTB(tb, convParam);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SetBindConvTB(TextBox tb, string convParam)
        {
            // Does nothing if there is no TextBox or if its Text has no binding to copy.
            if (tb == null)
                return;

            // A WPF Binding can't be changed once it is in use, so a new Binding is built to carry
            // the new ConverterParameter. Only the properties listed here are copied; any other
            // setting on the old binding is dropped.
            Binding b = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (b == null) return;
            Binding newb = new Binding()
            {
                Path = b.Path,
                Converter = b.Converter,
                ConverterParameter = convParam,
                ElementName = b.ElementName,
                Mode = b.Mode,
                UpdateSourceTrigger = b.UpdateSourceTrigger,
                //удостоверимся что значение по умолчанию устанавливается
                FallbackValue = b.FallbackValue
            };
            //переназначим привязку элементу
            BindingOperations.SetBinding(tb, TextBox.TextProperty, newb);
        }

        private void UpdateListView()
        {
            if (lstw_ИзмерениеК != null)
            {
                // Only rows whose containers exist are refreshed. Rows whose ContainerFromIndex
                // returns null are skipped.
                for (int i = 0; i < lstw_ИзмерениеК.Items.Count; i++)
                {
                    ListParamProverka_Check_06 param;
                    ListViewItem item = lstw_ИзмерениеК.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        param = item.Content as ListParamProverka_Check_06;
                        TextBox tb = FindByName("tb", item) as TextBox;
                        if (tb != null)
                        {
                            // proc.UpdateDataFrameworkElement is applied to each row's "tb" box
                            // after the Param fields have been copied into the rows.
                            proc.UpdateDataFrameworkElement(tb);
                        }
                    }
                }
            }
            if (lstw_Проверка_ГСЧ != null)
            {
                for (int i = 0; i < lstw_Проверка_ГСЧ.Items.Count; i++)
                {
                    ListParamProverka_Check_06 param;
                    ListViewItem item = lstw_Проверка_ГСЧ.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (item != null)
                    {
                        param = item.Content as ListParamProverka_Check_06;
                        TextBox tb = FindByName("tb", item) as TextBox;
                        if (tb != null)
                        {
                            proc.UpdateDataFrameworkElement(tb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Установка - стерание цветных Background
        /// </summary>
        private void SetEnableDisableButton()
        {
            // Установка - стерание цветных Background
            if (lstw_ИзмерениеК != null)
            {
                // In each list, only the row at index bStep - 1 is painted green; the rest become
                // transparent, and every box is read-only. For example, bStep 2 highlights the
                // second row of both lists.
                SolidColorBrush myBrush;
                SolidColorBrush myBrush1 = Brushes.Transparent;

                myBrush = Brushes.LightGreen;
                myBrush1 = Brushes.LightGreen;
                bool boReadOnly = true;

                for (int i = 0; i < lstw_ИзмерениеК.Items.Count; i++)
                {
                    ListParamProverka_Check_06 param;
                    ListViewItem item = lstw_ИзмерениеК.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    myBrush = Brushes.Transparent;
                    boReadOnly = true;
                    if (item != null)
                    {
                        param = item.Content as ListParamProverka_Check_06;
                        TextBox tb = FindByName("tb", item) as TextBox;
                        if (bStep == i + 1)
                        {
                            myBrush = myBrush1;
                        }
                        if (tb != null)
                        {
                            tb.Background = myBrush;
                            tb.IsReadOnly = boReadOnly;
                        }
                    }
                }
            }
            if (lstw_Проверка_ГСЧ != null)
            {
                SolidColorBrush myBrush;
                SolidColorBrush myBrush1 = Brushes.Transparent;

                myBrush = Brushes.LightGreen;
                myBrush1 = Brushes.LightGreen;
                bool boReadOnly = true;

                // The ГСЧ list gets the same highlighting as the К list, so both lists mark the
                // same index.
                for (int i = 0; i < lstw_Проверка_ГСЧ.Items.Count; i++)
                {
                    ListParamProverka_Check_06 param;
                    ListView lv = new ListView();
                    ListViewItem item = lstw_Проверка_ГСЧ.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    myBrush = Brushes.Transparent;
                    boReadOnly = true;
                    if (item != null)
                    {
                        param = item.Content as ListParamProverka_Check_06;
                        TextBox tb = FindByName("tb", item) as TextBox;
                        if (bStep == i + 1)
                        {
                            myBrush = myBrush1;
                        }
                        if (tb != null)
                        {
                            tb.Background = myBrush;
                            tb.IsReadOnly = boReadOnly;
                        }
                    }
                }
            }


            bool _btnBackEnabled = true;
            bool _btnNextEnabled = true;
            bool _btnSaveEnabled = true;
            bool _btnOkEnabled = true;
            bool _btnCancelEnabled = true;

            // Step 0 and any step above 4 disable Back, Next and Save. Step 1 disables only Back.
            // At steps 3 and 4, Next is disabled when bStep equals maxstep - 1; for example, with
            // maxstep 4, Next turns off at step 3.
            switch (bStep)
            {
                case 0:
                    _btnSaveEnabled = _btnNextEnabled = _btnBackEnabled = false;
                    break;
                case 1:
                    _btnBackEnabled = false;
                    break;
                case 2:
                    break;
                case 3:
                    if (maxstep - 1 == bStep)
                        _btnNextEnabled = false;
                    break;
                case 4:
                    if (maxstep - 1 == bStep)
                        _btnNextEnabled = false;
                    break;
                default:
                    _btnSaveEnabled = _btnNextEnabled = _btnBackEnabled = false;
                    break;
            }

            btnBack.IsEnabled = _btnBackEnabled;
            btnNext.IsEnabled = _btnNextEnabled;
            btnSave.IsEnabled = _btnSaveEnabled;

            // While a run is between its first and last step, Ok and Cancel are disabled. This
            // overrides what onStart set before calling this method.
            if (bStep > 0 && bStep < maxstep)
            {
                _btnOkEnabled = false;
                _btnCancelEnabled = false;
            }
            btnOk.IsEnabled = _btnOkEnabled;
            btnCancel.IsEnabled = _btnCancelEnabled;
        }




        public override void onBack(object sender, RoutedEventArgs e)
        {
            // bStep doesn't go below 0. The divider and buttons are then updated for the new step.
            if (bStep > 0)
                bStep--;
            SetDivFreq();
            SetEnableDisableButton();
        }

        public override void onNext(object sender, RoutedEventArgs e)
        {
            // bStep doesn't go above maxstep.
            if (bStep < maxstep)
                bStep++;
            SetDivFreq();

            SetEnableDisableButton();
        }

        private void SetDivFreq()
        {
            // Only ГСЧ mode sends a divider. Step 3 sends 250 and every other step sends 8, as the
            // argument of message 20, command 54.
            int tbIndex = tc6.SelectedIndex;
            // 0 - ГСЧ
            if (tbIndex == 0)
            {
                byte _bbStep = (byte)(bStep == 3 ? 250 : 8);
                SendMsg(20, (ushort)54, _bbStep);
            }
        }



        public override void onSave(object sender, RoutedEventArgs e)
        {
            int tbIndex = tc6.SelectedIndex;
            int tbIndex1 = tc6.TabIndex;

            // ГСЧ mode stores Fizm for steps 1–3 in Param1–Param3. К mode stores Uizm for steps
            // 1–4 in Param5–Param8. Param4 and Param9 are not written here.
            if (tbIndex == 0)
            {
                switch (bStep)
                {
                    case 0:
                        // Step 0 returns without refreshing the lists. Any step above the mapped
                        // ones skips the store but still refreshes.
                        return;

                    // If no reading has arrived, the stored text is double.MinValue formatted with
                    // the current culture.
                    case 1: Param1 = Fizm.ToString(); break;

                    case 2: Param2 = Fizm.ToString(); break;

                    case 3: Param3 = Fizm.ToString(); break;

                    default: break;
                }
            }
            else
            {
                switch (bStep)
                {
                    case 0:
                        return;

                    case 1: Param5 = Uizm.ToString(); break;

                    case 2: Param6 = Uizm.ToString(); break;

                    case 3: Param7 = Uizm.ToString(); break;

                    case 4: Param8 = Uizm.ToString(); break;

                    default: break;
                }
            }
            // Pushes the saved Param fields into the list rows and refreshes their text boxes.
            UpdateLV();
        }

        #region Property
        /// <summary>
        /// Registered under the name "bStep1" as a byte with default 0. Bindings refer to that
        /// registered name.
        /// </summary>
        public static readonly DependencyProperty bStepProperty =
            DependencyProperty.Register("bStep1", typeof(byte), typeof(check_06),
            new PropertyMetadata((byte)0));
        #endregion



        private void win_Check_06_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void tc6_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding is also attempted when the tab control loads, in case the row containers
            // were already generated before any status change fired.
            BindConv();
        }


    }
}
