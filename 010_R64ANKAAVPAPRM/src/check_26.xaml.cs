using System;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Media;
using System.Threading;
using System.Windows.Data;

using proc_func_const;
using System.IO;
using OxyPlot;
using FontWeights = System.Windows.FontWeights;

namespace R64_ANKA_AVPA_PRM
{
    public partial class check_26 : CheckMain
    {
        const byte iStepMax = 15;

        public double Uizm2
        {
            get { return _Uizm2; }
            set { _Uizm2 = value; }
        }
        private double _Uizm2;

        /// <summary>
        /// Last measured input voltage; Double.MinValue means no reading yet. The setter pushes
        /// each new value to tbUizm. ReceiveMsg uses it for range correction and for the dB level,
        /// and onSave uses it for power.
        /// </summary>
        public double Uizm
        {
            get { return _Uizm; }
            set
            {
                _Uizm = value;
                proc.UpdateDataFrameworkElement(tbUizm);
            }
        }
        private double _Uizm;

        /// <summary>
        /// Generator frequency now being output, stored in _Fizm; each assignment refreshes tbFout.
        /// SetFout resets it to the row's base frequency, and ReceiveMsg then adds the offset of
        /// the current cell.
        /// </summary>
        public double Fout
        {
            get { return _Fizm; }
            set
            {
                _Fizm = value;
                proc.UpdateDataFrameworkElement(tbFout);
            }
        }
        private double _Fizm;

        public double Iizm
        {
            get { return _Iizm; }
            set { _Iizm = value; }
        }
        private double _Iizm;

        private double dFtek;

        /// <summary>
        /// Generator output amplitude. It is 2 at the start of every row and changes only by the
        /// step applied in the TAG_24_SetGen_Out_Gen_UL handling of ReceiveMsg. It is also the
        /// numerator of the dB level that fills each cell.
        /// </summary>
        public double Uout
        {
            get { return _Uout; }
            set
            {
                _Uout = value;
                proc.UpdateDataFrameworkElement(tbUout);
            }
        }
        private double _Uout;

        protected byte iCount;
        volatile private byte D1; // входное состояние 1
        volatile private byte D2; // входное состоаяние 2
        int lStep; 
        double Fверх, Fниз, Fср, Fширина;
        volatile bool boReady;
        byte bCount;

        volatile bool boFirst; // первый вход
        bool boSetD; // установили состояние 1 и 2

        double dUped;
        // выделений полосы AFCч
        public double dFpolosa_Central;
        /// <summary>
        /// Band edges, width and centre written by OnAnnotation from the points where the plotted
        /// curve crosses the annotation line. All four are Double.MinValue while fewer than two
        /// crossings exist.
        /// </summary>
        public double dFpolosa_Left;
        public double dFpolosa_Right;
        public double dFpolosa;

        int iCountD;
        /// <summary>
        /// Copy of CountCommands taken in the constructor and later handed to AddElements in
        /// SetParam together with CommandFreq.
        /// </summary>
        int TekCountCommands;
        bool boFirstD;

        /// <summary>
        /// Makes the window its own binding source and allocates 1700 result slots, addressed as
        /// 1..9 plus nine per row index. Uout is assigned again after InitializeComponent because
        /// only then does tbUout, which its setter refreshes, exist. Fout, Iizm and Uizm start at
        /// Double.MinValue, meaning "not measured". bStep = -1 with iStep2 = -1 means that no row
        /// is active.
        /// </summary>
        public check_26()
        {
            TekCountCommands = CountCommands;
            this.DataContext = this;

            _Param = new String[17 * 100];
            Uout = 2d;

            InitializeComponent();

            sbRetomHFConnect = spButton;

            lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);

            Fout = Iizm = Double.MinValue;
            Uizm = Double.MinValue;
            Uout = 2d;
            bStep = -1;
            iStep2 = -1;

            SetEnableDisableButton();
        }

        /// <summary>
        /// Runs BindConv once the list has started or finished creating its row containers; a null
        /// list is ignored.
        /// </summary>
        void StatusChangedEventHandler(object sender, EventArgs e)
        {
            if (lstw != null)
            {
                if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated 
                    || lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
            }
        }

        /// <summary>
        /// Mediator-aware constructor. It registers the mediator and forces the start-stop state
        /// off. When AssertAxes reports that the plot needs axes, it sets axis 0 to volts 0..10 and
        /// axis 1 to hertz 0..1 200 000. SetFout later narrows both ranges around each row's
        /// frequency.
        /// </summary>
        public check_26(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);

            // сброс начальных установок старт-стоп кнопок
            // отрубаем буцифт если был старт
            Start_Stop = boStart_Stop = false;

            // установим какая графика используется в проверке
            oxypGraphAFC_check26.ReesterTypeRecord = 3;

            // нужно ли в данном случае создавать оси графика
            if (oxypGraphAFC_check26.AssertAxes(  ))
            {
                // минимальная, максимальная величина амплитуды синал и ось амплитуд
                OxyPlot.Axes.Axis LinearAxisAmpl = oxypGraphAFC_check26.mm.Model.Axes[0];
                LinearAxisAmpl.Title = "В";
                LinearAxisAmpl.Maximum = 10;
                LinearAxisAmpl.Minimum = 0;

                // минимальная, максимальная величина наблюдаемой частоты и ось частот
                OxyPlot.Axes.Axis LinearAxisFreq = oxypGraphAFC_check26.mm.Model.Axes[1];
                LinearAxisFreq.Title = "Гц";
                LinearAxisFreq.Maximum = 1200000;
                LinearAxisFreq.Minimum = 0;
            }
        }

        ///////////////////
        // обработка тэгов
        ///////////////////

        // подтверждение об окончании работы
        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Sets both the WPF DialogResult and the base-class Result to true before closing.
            DialogResult = Result = true;
            this.Close();
        }

        /// <summary>
        /// Handles device and application messages after the base class has seen them, and does
        /// nothing while the window is hidden. The TypeCodes of the first three parameters are read
        /// up front so each case can check the payload type before casting. A null parameter gives
        /// TypeCode.Empty, which matches none of the checked types.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null,
                                       object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible) return;

            TypeCode tc1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            TypeCode tc2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());

            TypeCode tc3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());


            switch (message)
            {
                // это сообщения от внутренней фнкции принятия сообщений в проверках
                case proc_func_const.Constants.TAG_111_SetValueEditItem:
                    if (!IsVisible || !boStart_Stop || bStep < 0) break;
                    // On TAG_77_UpdateAfterDelay, boStartCheck is cleared so the DoCheck watchdog
                    // idles while TAG_80_onStart/TAG_45_StopIn is sent. It is then set again with
                    // a fresh startTime_, so the 10 s timeout counts from this point.
                    if (command == proc_func_const.Constants.TAG_77_UpdateAfterDelay)
                    {
                        Dispatcher.Invoke(new Action(() =>
                            {
                                boStartCheck = false;
                                SendMsg(proc_func_const.Constants.TAG_80_onStart, proc_func_const.Constants.TAG_45_StopIn); // выключим ПРМ

                                boStartCheck = true;
                                startTime_ = DateTime.Now;
                            }));
                    }
                    break;
                case proc_func_const.Constants.TAG_180_ValueParamRetom:
                    switch (command)
                    {
                        // Voltage reading. A UInt64 payload is divided by an ADC constant and
                        // square-rooted; the constant is chosen by comparing message with 121. A
                        // Double payload is used as it is, and any other type leaves the value at
                        // Double.MinValue.
                        case 35:
                            if (!this.IsVisible || !boStart_Stop || bStep < 0) break;
                            double _dU__ = Double.MinValue;
                            if (oParam1 != null)
                            {
                                if (tc1 == TypeCode.UInt64)
                                {
                                    UInt64 ui64_ = (UInt64)oParam1;
                                    _dU__ = Math.Sqrt(ui64_ / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
                                }
                                if (tc1 == TypeCode.Double)
                                {
                                    _dU__ = (double)oParam1;
                                } 
                               // Dispatcher.Invoke runs the rest synchronously on the UI thread,
                               // so the calling thread waits until the cell is stored and the
                               // generator has been re-sent.
                               Dispatcher.Invoke(new Action(() =>
                                    {
                                        Uizm = _dU__;
                                        // корректировка ослабления входного
                                        bool boCorrectRange = false;
                                        // If CalcPredelAuto, given 80 and the reading, chooses a
                                        // different ADC2 range (returns true and updates tt),
                                        // StartIn2 is called with it and 500 ms pass. The reading
                                        // is then not stored, and the unchanged Fout and Uout are
                                        // sent again, so the same cell is measured on the new
                                        // range.
                                        if (drv != null && ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_ != null)
                                        {
                                            byte? pred = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_.ADC2.ParamADC.bPredel;
                                            if (pred.HasValue)
                                            {
                                                byte tt = pred.Value;
                                                if (DrvRetHF64.CorrectParam.CalcPredelAuto(80, this.Uizm, ref tt, 0, drv))
                                                {
                                                    // tt now holds the range value chosen by
                                                    // CalcPredelAuto.
                                                    StartIn2(tt);
                                                    proc.ThreadSleep(500, 50, true);
                                                    boCorrectRange = true;
                                                }
                                            }
                                        }
                                        if (!boCorrectRange)
                                        {
                                            // Level of Uout relative to twice the measured
                                            // voltage, in dB; the divisor goes through CheckZero
                                            // with 1e-6 first. For Uout = 2 and Uizm = 0.5 the
                                            // ratio is 2, giving about 6.02 dB. The text goes into
                                            // cell iStep2 of row bStep.
                                            double dust = 20 * Math.Log10(Uout / proc_func_const.proc.CheckZero(2 * Uizm, 1e-6));
                                            SetStr(bStep, dust.ToString(), iStep2);
                                            UpdateLV();

                                            double dFTest = 0;

                                            // Post-increment of the property: iStep2 moves to the
                                            // next cell and its setter repaints the list, while
                                            // iVolat receives the value it had before.
                                            int iVolat = iStep2++;
                                            dFTest = 0;
                                            {
                                                // SetFout resets Fout to the row's base frequency,
                                                // and the new cell's offset is then added. Cells
                                                // 0..8 use offsets -90, -80, -45, -35, 0, +35, +45,
                                                // +80 and +90 Hz; cell 0 gets -90 from onStart or
                                                // from the default branch. Example with base 3120:
                                                // after cell 2 is read, iStep2 becomes 3 and Fout =
                                                // 3120 - 35 = 3085.
                                                SetFout();
                                                switch (iStep2)
                                                {
                                                    case 1: dFTest = -80; break;
                                                    case 2: dFTest = -45; break;
                                                    case 3: dFTest = -35; break;
                                                    case 4: dFTest = 0; break;
                                                    case 5: dFTest = 35; break;
                                                    case 6: dFTest = 45; break;
                                                    case 7: dFTest = 80; break;
                                                    case 8: dFTest = 90; break;
                                                    // After cell 8 is read, iStep2 is 9 and the row is
                                                    // done. GoNextStep selects the next checked row and
                                                    // resets iStep2 to 0 and Fout to that row's base
                                                    // frequency, and -90 is applied for its first cell.
                                                    // When no row remains, bStep is -1 and the lambda
                                                    // returns without re-sending the generator.
                                                    default:
                                                        GoNextStep();
                                                        if (bStep == -1) return;
                                                        dFTest = -90;
                                                        break;
                                                }
                                                Fout += dFTest;
                                                if (bStep == -1) return;
                                            }
                                        }
                                        // Renewing startTime_ stops DoCheck from re-sending for
                                        // the next 10 s while this setting is active; iCount
                                        // restarts for the new point.
                                        startTime_ = DateTime.Now;
                                        Out_U_F1_Out1(Fout, Uout, 0);
                                        iCount = 0;
                                    }));
                            }
                            break;
                        // Posts an error text on Dispatcher.CurrentDispatcher, the dispatcher of
                        // whichever thread calls ReceiveMsg, so it runs later. It then
                        // synchronously sends TAG_80_onStart with TAG_49_UpdateRetom.
                        case 50:
                            if (!this.IsVisible) break;
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    SendMsg(Constants.TAG_10001_Message, Constants.TAG_1_msgError, "запрос данных с оссцил 2");
                                }));
                            Dispatcher.Invoke(new Action(() =>
                            {
                                SendMsg(proc_func_const.Constants.TAG_80_onStart, proc_func_const.Constants.TAG_49_UpdateRetom);
                            }));
                            break;
                    }

                    break;
                case proc_func_const.Constants.TAG_190_AsyncEventFromDevice:
                    // Input-state event. Bits 1 and 2 of a Byte payload, as proc.GetBit numbers
                    // them, become D1 and D2; a payload of any other type counts as 0. boSetD is
                    // set even when no run is active, but the check boxes are updated only during
                    // a run.
                    if (command == 44 && oParam1 != null)
                    { // входное состояние
                        TypeCode tc = Type.GetTypeCode(oParam1.GetType());
                        byte bIn = 0;
                        if (tc == TypeCode.Byte) bIn = (byte)oParam1;
                        D1 = (byte)proc.GetBit((uint)bIn, 1);
                        D2 = (byte)proc.GetBit((uint)bIn, 2);
                        boSetD = true;
                        if (!boStart_Stop) break;

                        Dispatcher.Invoke(new Action(() =>
                            {
                                // boStart_Stop is tested again on the UI thread because the run
                                // may have stopped between the earlier test and this callback.
                                if (boStart_Stop) inD1.IsChecked = (D1 == 1);
                                if (boStart_Stop) inD2.IsChecked = (D2 == 1);
                            }));
                    }

                    break;
                case Constants.TAG_100000_Message:
                    // Applies a change of generator amplitude. A Double payload is added to Uout
                    // and clears iCount and bCount; any other payload adds 0 and simply re-sends
                    // the current setting. If Uout leaves Umin..Umax or the row reaches 15, the
                    // run is stopped instead of sending.
                    if (command == Constants.TAG_24_SetGen_Out_Gen_UL)
                    {
                        // шаг изменения выходного напряжения генератора
                        Dispatcher.Invoke(new Action(() =>
                            {
                                double dUstep = 0;
                                if (tc1 == TypeCode.Double)
                                {
                                    dUstep = (double)oParam1;
                                    iCount = bCount = 0;
                                }
                                Uout += dUstep;
                                if (Uout > Umax || Uout < Umin || bStep >= 15)
                                {
                                    // boStopCheck ends DoCheck's loop. onStart is called only
                                    // while the run is still on, so this call always switches it
                                    // off.
                                    boStopCheck = true;
                                    if (boStart_Stop) onStart(null, null);
                                    return;
                                }
                                // boReadySend_Gen is cleared so DoCheck does not re-send until its
                                // timeout fires again.
                                boReady = true;
                                boReadySend_Gen = false;
                                Out_U_F1_Out1(Fout, Uout, 0);
                            }));
                    }
                    else if (command == proc_func_const.Constants.TAG_80_onStart)
                    {
                        int iMode = 0;
                        if (tc1 == TypeCode.Int32) iMode = (int)oParam1;
                        // Mode 3 restarts the amplitude at 0.5. Uout is set to 0.5 + UstepH, and
                        // the recursive TAG_24 call with -UstepH brings it back (0.525 - 0.025 =
                        // 0.5) and sends it, unless 0.5 lies outside Umin..Umax. The watchdog is
                        // then enabled.
                        if (iMode == 3)
                        {
                            Uizm2 = Uizm = Double.MinValue;
                            Ustep = -UstepH;
                            Uout = 0.5 + UstepH;
                            ReceiveMsg(Constants.TAG_100000_Message, Constants.TAG_24_SetGen_Out_Gen_UL, Ustep);
                            boStartCheck = true;
                        }
                    }
                    break;
            }
        }
        // настройка unit oxygraph
        public bool AssertGraph(int iSeries)
        {
            return (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null && oxypGraphAFC_check26.mm.Model.Series != null &&
                  oxypGraphAFC_check26.mm.Model.Series.Count > iSeries && oxypGraphAFC_check26.mm.Model.Series[iSeries] != null);
        }
        /// <summary>
        /// iNumGraph is 1-based. The chosen series gets stTitle and every other series an empty
        /// title. This matters because OnAnnotation and CalcParam use the first series that has
        /// points and a non-empty title. An empty stTitle becomes "текущий". The method returns 0,
        /// or -1 when the series does not exist.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (AssertGraph(iNumGraph - 1))
            {
                if (stTitle == String.Empty || stTitle == "") stTitle = "текущий";
                if (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null && oxypGraphAFC_check26.mm.Model.Series != null)
                {
                    for (int iSeries = 0; iSeries < oxypGraphAFC_check26.mm.Model.Series.Count; iSeries++)
                    {
                        if (AssertGraph(iSeries))
                            ((LineSeries)oxypGraphAFC_check26.mm.Model.Series[iSeries]).Title = (iNumGraph - 1) == iSeries ? stTitle : String.Empty;
                    }
                }
                return 0;
            }
            return -1;
        }

        double Uф_вых_сраб;
        double Fн1;
        double Fв1;
        /// <summary>
        /// Amplitude limits and step sizes for the generator. The TAG_24 handling stops the run
        /// when Uout leaves Umin..Umax, and mode 3 uses UstepH as its step.
        /// </summary>
        double UstepH = 0.025;
        double UstepL = 0.005;
        double Umin = Constants.MIN_U_GEN_1;
        double Umax = Constants.MAX_U_GEN_1;
        double Ustep = 0.02;
        double Fmin = Constants.MIN_FREQ_GEN_1;
        double Fmax = Constants.MAX_FREQ_GEN_1;
        double Fstep = 1;
        System.Windows.Media.SolidColorBrush BG_Active_Step = Brushes.Red;
        /// <summary>
        /// Colours used by UpdateListView: BG_tb_/FG_tb_ mark the active row, and BG_tb/FG_tb mark
        /// its current cell.
        /// </summary>
        System.Windows.Media.SolidColorBrush BG_tb = Brushes.PowderBlue;
        System.Windows.Media.SolidColorBrush BG_tb_ = Brushes.Blue;
        System.Windows.Media.SolidColorBrush FG_tb = Brushes.Red;
        System.Windows.Media.SolidColorBrush FG_tb_ = Brushes.Blue;

        // границы выделения полосы AFCч
        // Центр, правая и левая граница полосы
        private void OnAnnotation()
        {
            // The outputs start as Double.MinValue, meaning "not found". Any exception inside,
            // such as a series that is not a LineSeries or a missing annotation, is caught and
            // ignored, leaving the outputs as last assigned.
            dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = Double.MinValue;

            if (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null && oxypGraphAFC_check26.mm.Model.Series != null && oxypGraphAFC_check26.mm.Model.Series.Count > 0)
                try
                {
                    LineSeries LS = (LineSeries)this.oxypGraphAFC_check26.mm.Model.Series[0];
                    // Uses the first series that has points and a non-empty title; if no series
                    // qualifies, the loop ends on the last series.
                    foreach (var item in oxypGraphAFC_check26.mm.Model.Series)
                    {
                        LS = (LineSeries)item;
                        if (LS.Points.Count > 0 && LS.Title != String.Empty) break;
                    }
                    // Needs an X axis (Axes[1]) and at least one point; the crossing search also
                    // needs at least one annotation.
                    if (this.oxypGraphAFC_check26.mm.Model.Axes.Count > 1 && LS.Points.Count > 0)
                    {
                        // Walks the curve segment by segment from A to B and collects every
                        // crossing with a horizontal line at the annotation's Y, spanning the X
                        // axis's actual range. ScreenPoint holds data coordinates here, not
                        // pixels.
                        OxyPlot.ScreenPoint A = new ScreenPoint(LS.Points[0].X, LS.Points[0].Y);
                        if (this.oxypGraphAFC_check26.mm.Model.Annotations != null && this.oxypGraphAFC_check26.mm.Model.Annotations.Count > 0)
                        {
                            OxyPlot.ScreenPoint C = new ScreenPoint(oxypGraphAFC_check26.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)this.oxypGraphAFC_check26.mm.Model.Annotations[0]).Y);
                            OxyPlot.ScreenPoint D = new ScreenPoint(oxypGraphAFC_check26.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)this.oxypGraphAFC_check26.mm.Model.Annotations[0]).Y);
                            List<ScreenPoint> li = new List<ScreenPoint>();
                            for (int j = 1; j < LS.Points.Count; j++)
                            {
                                ScreenPoint B = new ScreenPoint(LS.Points[j].X, LS.Points[j].Y);
                                ScreenPoint I;
                                if (proc.Crossing(A, B, C, D, out I))
                                {
                                    li.Add((OxyPlot.ScreenPoint)I);
                                }
                                A = B;
                            }
                            // The first and last crossings in point order give the band edges.
                            // Example: crossings at 3050 and 3190 Hz give a width of 140 and a
                            // centre of 3050 + 70 = 3120. With one crossing or none, the band
                            // stays undefined.
                            if (li.Count > 1)
                            {
                                dFpolosa_Left = li[0].X;
                                dFpolosa_Right = li[li.Count - 1].X;
                                dFpolosa = li[li.Count - 1].X - li[0].X;
                                dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                            }
                            else
                            {
                                // точкек пресечения не найдено, содержимое полосы не определено
                                dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = Double.MinValue;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
        }

        // Ищем уровень минус 3 от максимума
        // в массиве координат графика LineSeries проверки AFC
        // находим U максимальное и частоту при которой у нас минус 3 от максимального пришедшего
        private void CalcParam(out double U,out double dFн,out double dFв)
        {
            // All three outputs start at Double.MinValue and keep it when there is no usable
            // series or anything throws; the exception is caught and ignored.
            dFв = dFн = U = Double.MinValue;
            if (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null && oxypGraphAFC_check26.mm.Model.Series != null && oxypGraphAFC_check26.mm.Model.Series.Count > 0)
                try
                {
                    double _dU_max__ = 0;
                    double _dU_min__ = 0;
                    LineSeries LS = (LineSeries)this.oxypGraphAFC_check26.mm.Model.Series[0];
                    foreach (var item in oxypGraphAFC_check26.mm.Model.Series)
                    {
                        LS = (LineSeries)item;
                        if (LS.Points.Count > 0 && LS.Title != String.Empty) break;
                    }
                    if (this.oxypGraphAFC_check26.mm.Model.Axes.Count > 1 && LS.Points.Count > 0)
                    {
                        // Finds the peak and minimum of Y across all points. U receives the peak.
                        // The annotation line is then moved to the level derived from it below,
                        // and its crossings with the curve become the band edges.
                        _dU_min__ = _dU_max__ = LS.Points[0].Y;
                        // находит максимум и минимум по таблице
                        for (int i = 1; i < LS.Points.Count; i++)
                        {
                            if (LS.Points[i].Y >= _dU_max__) _dU_max__ = LS.Points[i].Y;
                            if (LS.Points[i].Y <= _dU_min__) _dU_min__ = LS.Points[i].Y;
                        }
                        double dAxis = 0;
                        short sMinusPlus = 1;
                        bool boMinus = true;

                        // что положительное что отрицательное минус 3 ???
                        U = (double) _dU_max__;
                        if (sMinusPlus == 1)
                        {
                            if (boMinus)
                            {
                                // The level passes through proc.ConvertVTodB twice, once with 6
                                // and once with 106, with 3 subtracted in between. Only this branch
                                // runs, because sMinusPlus and boMinus are fixed just above.
                                dAxis = proc.ConvertVTodB(proc.ConvertVTodB(_dU_max__, 6) - 3, 106);   
                            }
                            else
                            {
                                dAxis = (double)_dU_max__ - 3;
                            }
                        }
                        else
                            if (boMinus)
                            {
                                dAxis = proc.ConvertVTodB(proc.ConvertVTodB(_dU_min__, 6) + 3, 106);
                            }
                            else
                            {
                                dAxis = (double)_dU_min__ + 3;
                            }
                        ((OxyPlot.Annotations.LineAnnotation)this.oxypGraphAFC_check26.mm.Model.Annotations[0]).Y = dAxis;
                        // The annotation label shows the level with two decimals followed by the Y
                        // axis title, for example "0.07 В" when the axis title is "В".
                        this.oxypGraphAFC_check26.mm.Model.Annotations[0].Text = ((OxyPlot.Annotations.LineAnnotation)this.oxypGraphAFC_check26.mm.Model.Annotations[0]).Y.ToString("0.00 " + this.oxypGraphAFC_check26.mm.Model.Axes[0].Title);
                        // Начала расчёта уровня минус 3 точки пересечения и ширины полосы AFCч
                        OnAnnotation();
                        // The band edges from OnAnnotation become the lower and upper frequencies;
                        // both are Double.MinValue when fewer than two crossings were found.
                        dFв = dFpolosa_Right;
                        dFн = dFpolosa_Left;

                        oxypGraphAFC_check26.mm.Model.RefreshPlot(false);
                    }
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// Signals DoCheck through boStopCheck and gives it up to 100 ms to leave its loop. It then
        /// calls Thread.Abort on it either way and drops the reference, so the next start creates a
        /// new thread.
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
        #region Work
        // ссылки для индикации
        private bool _Start_Stop;
        /// <summary>
        /// Bound state of the start button; the setter refreshes btnStartStop. onStart writes
        /// _Start_Stop directly and sets btnStartStop.IsChecked itself.
        /// </summary>
        public bool Start_Stop
        {
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
            get { return _Start_Stop; }
        }
        volatile bool boStart_Stop; // нажата кнопка старта
        //
        // счётчик успешных переключений генератора
        //
        volatile uint ui32_GenSend;
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;
        /// <summary>
        /// Handshake flags between DoCheck and the UI-thread handlers; they are volatile because
        /// the worker thread reads them while the UI thread writes them.
        /// </summary>
        volatile bool boReadyRead_Ampl;
        volatile bool boReadySend_Gen;
        Thread ThreadCheck;
        volatile bool boStopCheck;
        volatile bool boStartCheck;
        /// <summary>
        /// Time of the last generator command or reading. DoCheck re-sends once 10 s pass without
        /// it being renewed.
        /// </summary>
        DateTime startTime_;
        bool boGetTime; // если true то измерение ансамбля процедура закончилась и её нужно перезапустить
        /// <summary>
        /// Worker loop started by onStart and ended by boStopCheck. While boStartCheck is false it
        /// idles in 20 ms naps and keeps startTime_ current, so paused time never counts toward the
        /// timeout. After more than 10 s without renewal, it repeats the TAG_24 command with a step
        /// of 0 on the UI thread, which re-sends Fout and Uout. Example: a reading at t = 0 and
        /// none after it gives a re-send just over 10 s later.
        /// </summary>
        public void DoCheck()
        {
            const double maxTimeMaierClear = 10; // время в секундах которые будут ожидаться запрос получения данных от модема
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20);
                    startTime_ = DateTime.Now;
                    continue;
                }
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000 > maxTimeMaierClear)
                {
                    // Timeout: a re-send is forced and the pending amplitude read is dropped.
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false; 
                }
                if (!boReadySend_Gen)
                {
                    proc.ThreadSleep(40);
                    continue;
                }
                {
                    // Dispatcher.Invoke blocks this thread until the UI thread has finished the
                    // re-send, so two re-sends cannot overlap.
                    Dispatcher.Invoke(new Action(() =>
                       {
                           boReadySend_Gen = false;

                           ReceiveMsg(Constants.TAG_100000_Message, Constants.TAG_24_SetGen_Out_Gen_UL, 0d);
                           ui32_GenSend++;
                           // These counters only grow; nothing in this class resets them.
                           ui32_MultSendGet++;
                           boReadyRead_Ampl = true;
                           startTime_ = DateTime.Now;
                       }));
                }
            }
        }
        // переходим на следующий шаг проверки
        #region GoNextStep
        void GoNextStep()
        {
            // Pauses the watchdog and moves to the next checked row after bStep. Past the last
            // row, or beyond row 15, it switches the run off through onStart and sets the stop
            // flag. Otherwise the new row starts at cell 0 with Uout = 2 and the plot rescaled
            // around its frequency. boStartCheck stays false afterwards, because SetNextStep
            // restores the value it had on entry.
            boStartCheck = false;
            bStep = SetNextStep(bStep);
            if (bStep < 0 || bStep > 15)
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
            }
            else
            {
                bCount = 0;
                iStep2 = 0;
                // Each new row restarts from amplitude 2 with a cleared Uф_вых_сраб.
                Uout = 2d; 
                SetFout();
                Uф_вых_сраб = Double.MinValue;
                proc.ThreadSleep(20);
            }
        }
        #endregion
        // поиск следующей отмеченной команды после указанной
        private int SetNextStep(int iPrevStep)
        {
            // Returns the index of the first checked row after iPrevStep, or -1. Example: with
            // rows 0..4 and rows 1 and 3 checked, iPrevStep = -1 gives 1, 1 gives 3, and 3 gives
            // -1. The result is also stored in bStep, whose setter resets iStep2, and that row is
            // selected and scrolled into view.
            iStep2 = 0;
            iCountD = 0;
            int iNextStep = -1;
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListParamProverka_check_26 item = lstw.Items[i] as ListParamProverka_check_26;
                    // Only the first match after iPrevStep is kept; later iterations change
                    // nothing.
                    if (iNextStep < 0 && i > iPrevStep && item != null && item.cbC) iNextStep = i;
                }
                bStep = iNextStep;
                lstw.SelectedIndex = iNextStep;
                lstw.ScrollIntoView(lstw.SelectedItem);
            }
            // For a found row, it titles the active plot series and shows a modal prompt to
            // rebuild the circuit for command iNextStep + 1. boStartCheck is held false during the
            // prompt, so DoCheck idles while the operator works, and is restored afterwards.
            if (iNextStep >= 0)
            {
                SetTitleActiveGraph(1, "  ");
                bool boStartCheck_ = boStartCheck;
                boStartCheck = false;
                MessageBoxEx.Show(String.Format("Измерение Ф.вых. {0} команды.\nВытащите плату и соберите схему", iNextStep + 1), "Внимание !!!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 2147482647u, false);
                boStartCheck = boStartCheck_;
            }
            else
            {
                // No row left: iStep2 becomes -1 and the list selection is cleared after scrolling
                // once through item 1.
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
            return iNextStep;
        }
        private void onStart(object sender, RoutedEventArgs e)
        {
            // Toggles the run. Controls that change the set of rows or close the window are
            // disabled while it runs, and the plot is hidden and cleared in both directions.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
            btnStartStop.IsChecked = boStart_Stop;
            lstw.IsEnabled = !boStart_Stop;
            Check_Enable(!(boStart_Stop));
            ReverseCheck.IsEnabled = !boStart_Stop;

            lStep = 0; // шаг длительного состояния
            Fверх = Fниз = Fср = Fширина = Double.MinValue;
            iCount = 0;
            bCount = 0;
            if (oxypGraphAFC_check26 != null)
            {
                oxypGraphAFC_check26.Visibility = Visibility.Hidden;
                oxypGraphAFC_check26.ClearPointsAllGraph(  );
                if (oxypGraphAFC_check26.mm != null && oxypGraphAFC_check26.mm.Model != null)
                {
                    if (oxypGraphAFC_check26.mm.Model.Annotations != null && oxypGraphAFC_check26.mm.Model.Annotations.Count > 0)
                    {
                        oxypGraphAFC_check26.mm.Model.Annotations[0].Text = "";
                    }
                    oxypGraphAFC_check26.mm.Model.RefreshPlot(true);
                }
            }
            // Starting first checks that at least one row is checked. If none is, it warns and
            // calls itself with sender = this; that call switches the run back off and skips
            // StopOut2 in the stop branch.
            if (boStart_Stop)
            {
                bStep = SetNextStep(-1);
                if (bStep < 0 || bStep > 15)
                {
                    MessageBox.Show("Не выбраны команды для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    onStart(this, null);
                    lstw.SelectedIndex = -1;
                    return;
                }
                // After SetParamRetom, the row state is reset and DoCheck is started; the loop
                // below waits up to 5 s for the thread to report that it is alive.
                SetParamRetom(null);
               lstw.SelectedIndex = -1;
                bStep = -1;
                iStep2 = 0;
                boStopCheck = false;
                ThreadCheck = new Thread(DoCheck);
                ThreadCheck.Start();
                // дождёмся когда оно запустится
                double dmT = 5.0;
                DateTime dtStart = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    // The wait spins without sleeping, writing one console line per pass, until
                    // IsAlive is true or 5 s have passed.
                    if ((DateTime.Now - dtStart).TotalMilliseconds * 0.001 > dmT)
                    {
                        MessageBox.Show("Запуск процедуры измерения не удался\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                    continue;
                }
                // If the thread never came alive, the error message and the switch back off are
                // queued on the current dispatcher, so they run after this handler returns.
                if (!ThreadCheck.IsAlive) // значит запуск не оосуществился
                {

                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Constants.TAG_10001_Message, Constants.TAG_1_msgError, "проверка не запустилась");
                    }));
                    RequestStopAllThread();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        onStart(null, null);
                        bStep = -1;
                        iStep2 = -1;
                        lstw.SelectedIndex = -1;
                    }));
                    return;
                }

                // запуск
                ClearLV();
                // ClearLV has just marked every checked row "не изм."; the watchdog stays paused
                // until the outputs are configured, and StartIn2(1) sets up the input side first.
                boStartCheck = false;

                // запуск режим входа
                StartIn2(1);
                boSetD = false;
                boFirst = true;

                Ustep = UstepH;
                Fout = Fкч;
                Uout = 2d;
                iStep2 = 0;
                bCount = 0;
                // The row is searched again because bStep was reset to -1 above; this search
                // selects the first checked row for the measurement itself.
                bStep = SetNextStep(-1);
                if (bStep == -1)
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg(Constants.TAG_10001_Message, Constants.TAG_1_msgError, "ch26 проверка не запустилась. Нет пунктов для проверки ");
                    }));
                    RequestStopAllThread();
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        onStart(null, null);
                        bStep = -1;
                        iStep2 = -1;
                        lstw.SelectedIndex = -1;
                    }));
                    return;
                }
                // Cell 0 of the first row uses the row's base frequency minus 90 Hz, for example
                // 3120 - 90 = 3030, sent with Uout = 2. After 500 ms, boStartCheck lets DoCheck's
                // 10 s timeout begin.
                SetFout();
                Fout -= 90d;
                StartOut1(Fout, Uout, 1, 0.0);
                SetEnableDisableButton();
                proc.ThreadSleep(500);
                boStartCheck = true;
            }
            else
            {
                // Stopping: StopOut2 runs only when the call did not come from onStart's own "no
                // rows" path. The worker thread, inputs and outputs are stopped, and the measured
                // values return to Double.MinValue.
                lstw.SelectedIndex = -1;
                if (!Object.Equals(sender, this))
                {
                    StopOut2(1, 15);
                }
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
                Uф_вых_сраб = Uizm = Uout = Fout = Double.MinValue;
                UpdateListView();
                // обнулим последний выделенный
                Style ss = lstw.ItemContainerStyle;
                // Reassigning the same container style makes WPF apply it to every row again,
                // which clears the last highlight.
                lstw.ItemContainerStyle = null;
                lstw.ItemContainerStyle = ss;
                // обходим исключение
                NotifyPropertyChanged("bStep");
            }
        }

        // установка авгенератора
        private void SetFout()
        {
            // частота модуляции
            Fout = CommandFreq != null && CommandFreq.Length > bStep ? CommandFreq[bStep] : Fкч;

            // предел сканирования частот для настроек оссцил
            // максимума и расчёта полосы AFC
            if (bStep >= 14)
            {
                // Fout comes from CommandFreq[bStep] when the array is long enough, otherwise from
                // Fкч. Rows 14 and up scan ±200 Hz in 10 Hz steps, and other rows ±70 Hz in 5 Hz
                // steps. The X axis shows 10 Hz less on each side: for 3120 Hz on row 3, Fн1 =
                // 3050 and Fв1 = 3190, so the axis runs from 3060 to 3180.
                Fн1 = Fout - 200d;
                Fв1 = Fout + 200d;
                Fstep = 10d;
            }
            else
            {
                Fн1 = Fout - 70d;
                Fв1 = Fout + 70d;
                Fstep = 5d;
            }

            if ((oxypGraphAFC_check26  != null) && (oxypGraphAFC_check26.mm != null) && (oxypGraphAFC_check26.mm.Model != null) &&
                (oxypGraphAFC_check26.mm.Model.Axes != null))
            {
                // minimum maximum axes У
                oxypGraphAFC_check26.mm.Model.Axes[0].Maximum = 0.2;
                // The Y axis is fixed at 0..0.2, and old points and annotation text are cleared,
                // so each row's plot starts empty.
                oxypGraphAFC_check26.mm.Model.Axes[0].Minimum = 0;
                // minimum maximum axes X
                oxypGraphAFC_check26.mm.Model.Axes[1].Maximum = Fв1 - 10;
                oxypGraphAFC_check26.mm.Model.Axes[1].Minimum = Fн1 + 10;
                // clear points
                oxypGraphAFC_check26.ClearPointsAllGraph(  );
                // clear annotation
                if (oxypGraphAFC_check26.mm.Model.Annotations != null && oxypGraphAFC_check26.mm.Model.Annotations.Count > 0)
                {
                    oxypGraphAFC_check26.mm.Model.Annotations[0].Text = "";
                }
                oxypGraphAFC_check26.mm.Model.RefreshPlot(true);
            }
        }
        #endregion
        #region Stored Parameter
        // установка числовых параметров в программу из входного потока        
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            // Loads saved parameters. The base class takes Data_, Fкч is fixed at 3120,
            // AddElements receives CommandFreq and the stored command count, and each row's nine
            // columns are read from slots 1..9 + (bNum - 1) * 9. bNum is 1-based, so row bNum = 2
            // reads slots 10..18, the slots SetStr uses for list index 1.
            base.SetParam(Data_);
            if (lstw == null) return;
            Fкч = 3120;
            ANKA_AVPA_PRM_Param_check_26_R lst =  (ANKA_AVPA_PRM_Param_check_26_R)lstw.DataContext;
            if (lst != null)
            {
                lst.AddElements(CommandFreq, TekCountCommands);

                foreach (ListParamProverka_check_26 item in lst.Where(pp => pp != null))
                {
                    item.Col_3 = GetParam((uint)(1 + (item.bNum - 1) * 9));
                    item.Col_4 = GetParam((uint)(2 + (item.bNum - 1) * 9));
                    item.Col_5 = GetParam((uint)(3 + (item.bNum - 1) * 9));
                    item.Col_6 = GetParam((uint)(4 + (item.bNum - 1) * 9));
                    item.Col_7 = GetParam((uint)(5 + (item.bNum - 1) * 9));
                    item.Col_8 = GetParam((uint)(6 + (item.bNum - 1) * 9));
                    item.Col_9 = GetParam((uint)(7 + (item.bNum - 1) * 9));
                    item.Col_10 = GetParam((uint)(8 + (item.bNum - 1) * 9));
                    item.Col_11 = GetParam((uint)(9 + (item.bNum - 1) * 9));
                }
            }
        }
        public void UpdateLV()
        {
            // Copies the nine result slots of every row into its columns, with the same mapping as
            // SetParam, then repaints the highlights.
            if (lstw != null)
            {
                ANKA_AVPA_PRM_Param_check_26_R lst = (ANKA_AVPA_PRM_Param_check_26_R)lstw.DataContext;
                if (lst != null)
                {
                    foreach (ListParamProverka_check_26 item in lst.Where(pp => pp != null))
                    {
                        item.Col_3 = GetParam((uint)(1 + (item.bNum - 1) * 9));
                        item.Col_4 = GetParam((uint)(2 + (item.bNum - 1) * 9));
                        item.Col_5 = GetParam((uint)(3 + (item.bNum - 1) * 9));
                        item.Col_6 = GetParam((uint)(4 + (item.bNum - 1) * 9));
                        item.Col_7 = GetParam((uint)(5 + (item.bNum - 1) * 9));
                        item.Col_8 = GetParam((uint)(6 + (item.bNum - 1) * 9));
                        item.Col_9 = GetParam((uint)(7 + (item.bNum - 1) * 9));
                        item.Col_10 = GetParam((uint)(8 + (item.bNum - 1) * 9));
                        item.Col_11 = GetParam((uint)(9 + (item.bNum - 1) * 9));
                    }
                }
                UpdateListView();
            }
        }
        /// <summary>
        /// очистка параметров проверки
        /// </summary>
        public void ClearLV()
        {
            // Only checked rows are reset to "не изм."; unchecked rows keep their previous
            // results.
            if (lstw == null) return;
            ANKA_AVPA_PRM_Param_check_26_R lst = (ANKA_AVPA_PRM_Param_check_26_R)lstw.DataContext;
            if (lst == null) return;
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i] != null && lst[i].cbC == true) SetStr(i, "не изм.");
            }
            UpdateLV();
        }
        /// <summary>
        /// With twoindex = -1, all nine cells of row index receive str. Otherwise only cell
        /// twoindex (0..8) changes, in slot twoindex + 1 + index * 9. Example: index 2 and twoindex
        /// 4 write slot 5 + 18 = 23.
        /// </summary>
        private void SetStr(int index, string str, int twoindex = -1)
        {
            if (twoindex == -1)
            {
                SetParam((UInt32)(1 + index * 9), str);
                SetParam((UInt32)(2 + index * 9), str);
                SetParam((UInt32)(3 + index * 9), str);
                SetParam((UInt32)(4 + index * 9), str);
                SetParam((UInt32)(5 + index * 9), str);
                SetParam((UInt32)(6 + index * 9), str);
                SetParam((UInt32)(7 + index * 9), str);
                SetParam((UInt32)(8 + index * 9), str);
                SetParam((UInt32)(9 + index * 9), str);
            }
            else
                SetParam((UInt32)((twoindex + 1) + index * 9), str);
        }

        // возвращение установленных параметров в программу для сохранения
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            // Writes the columns back into their slots before the base class packs them, so the
            // saved data matches what the list shows.
            if (lstw != null)
            {
                ANKA_AVPA_PRM_Param_check_26_R lst = (ANKA_AVPA_PRM_Param_check_26_R)lstw.DataContext;
                if (lst != null)
                {
                    foreach (ListParamProverka_check_26 item in lst.Where(pp => pp != null))
                    {
                        SetParam((UInt32)(1 + (item.bNum - 1) * 9), item.Col_3);
                        SetParam((UInt32)(2 + (item.bNum - 1) * 9), item.Col_4);
                        SetParam((UInt32)(3 + (item.bNum - 1) * 9), item.Col_5);
                        SetParam((UInt32)(4 + (item.bNum - 1) * 9), item.Col_6);
                        SetParam((UInt32)(5 + (item.bNum - 1) * 9), item.Col_7);
                        SetParam((UInt32)(6 + (item.bNum - 1) * 9), item.Col_8);
                        SetParam((UInt32)(7 + (item.bNum - 1) * 9), item.Col_9);
                        SetParam((UInt32)(8 + (item.bNum - 1) * 9), item.Col_10);
                        SetParam((UInt32)(9 + (item.bNum - 1) * 9), item.Col_11);
                    }
                }
            }
            return base.GetParam();
        }
        // поиск в ВИЗУАЛЬНОМ дереве элемента с нужным именем
        // bSkip == 0 тот от которого начинаем есть ключём
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            // используем стек вместо рекурсии
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            // Depth-first search of the visual tree with an explicit stack. Children are pushed in
            // index order and popped last first, so the last matching sibling is found first.
            // bSkip skips that many matches, and null is returned when there are not enough.
            // Example: for nine sibling boxes named tb, bSkip = 0 finds the last box and bSkip = 8
            // the first.
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                // A match still has its children searched, so nested elements with the same name
                // also count toward bSkip.
                if (current.Name == name)
                {
                    if (bSkip == 0) return current;
                    bSkip--;
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            // используем стек вместо рекурсии
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            // Same search order without skipping: returns the first match found, or null.
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    return current;
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            // Only TextBoxes with that name are touched, in search order. The first _bStep_ of
            // them become transparent and every later one light green. The last one painted green
            // is returned, or null if there is none.
            FrameworkElement ret__ = null;
            // используем стек вместо рекурсии
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    TextBox tb = current as TextBox;
                    if (tb != null)
                    {
                        if (_bStep_ == 0)
                        {
                            ret__ = current; // первый элемент которого выделеяем
                            tb.Background = System.Windows.Media.Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = System.Windows.Media.Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return ret__;
        }

        private void BindConv()
        {
        }

        private void SetBindConvTB(TextBox tb, string convParam)
        {
            // A binding already in use cannot be changed, so the text binding is rebuilt with a
            // new ConverterParameter and set again. Path, converter, element name, mode, trigger
            // and fallback are copied; other settings of the old binding, such as StringFormat or
            // Source, are not. A box without a text binding is left alone.
            if (tb == null) return;
            Binding _b_ = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (_b_ == null) { return; }
            Binding b = new Binding
            {
                Path = _b_.Path,
                Converter = _b_.Converter,
                ConverterParameter = convParam,
                ElementName = _b_.ElementName,
                Mode = _b_.Mode,
                UpdateSourceTrigger = _b_.UpdateSourceTrigger,
                FallbackValue = _b_.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, b);
        }

        private void UpdateListView()
        {
            // после каждого изменения данных настроек считываем все данные из list viev
            if (lstw != null)
            {
                // Only realized rows are repainted, because ContainerFromIndex returns null for
                // rows without a container. The nine tb boxes are taken with skips from 8 down to
                // 0, so, given FindByName's search order, _tb1_ is the first column.
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (lvi != null)
                    {
                        object o = lvi.Content;
                        TextBox _tb1_ = FindByName("tb", lvi, 8) as TextBox;
                        TextBox _tb2_ = FindByName("tb", lvi, 7) as TextBox;
                        TextBox _tb3_ = FindByName("tb", lvi, 6) as TextBox;
                        TextBox _tb4_ = FindByName("tb", lvi, 5) as TextBox;
                        TextBox _tb5_ = FindByName("tb", lvi, 4) as TextBox;
                        TextBox _tb6_ = FindByName("tb", lvi, 3) as TextBox;
                        TextBox _tb7_ = FindByName("tb", lvi, 2) as TextBox;
                        TextBox _tb8_ = FindByName("tb", lvi, 1) as TextBox;
                        TextBox _tb9_ = FindByName("tb", lvi, 0) as TextBox;

                        Brush _tb1_bg = Brushes.White;
                        Brush _tb2_bg = Brushes.White;
                        Brush _tb3_bg = Brushes.White;
                        Brush _tb4_bg = Brushes.White;
                        Brush _tb5_bg = Brushes.White;
                        Brush _tb6_bg = Brushes.White;
                        Brush _tb7_bg = Brushes.White;
                        Brush _tb8_bg = Brushes.White;
                        Brush _tb9_bg = Brushes.White;
                        Brush _tb1_fg = Brushes.Black;
                        Brush _tb2_fg = Brushes.Black;
                        Brush _tb3_fg = Brushes.Black;
                        Brush _tb4_fg = Brushes.Black;
                        Brush _tb5_fg = Brushes.Black;
                        Brush _tb6_fg = Brushes.Black;
                        Brush _tb7_fg = Brushes.Black;
                        Brush _tb8_fg = Brushes.Black;
                        Brush _tb9_fg = Brushes.Black;
                        FontWeight _tb1_fw = FontWeights.Normal;
                        FontWeight _tb2_fw = FontWeights.Normal;
                        FontWeight _tb3_fw = FontWeights.Normal;
                        FontWeight _tb4_fw = FontWeights.Normal;
                        FontWeight _tb5_fw = FontWeights.Normal;
                        FontWeight _tb6_fw = FontWeights.Normal;
                        FontWeight _tb7_fw = FontWeights.Normal;
                        FontWeight _tb8_fw = FontWeights.Normal;
                        FontWeight _tb9_fw = FontWeights.Normal;
                        // The default style is white, black and normal weight. The active row
                        // (bStep) gets BG_tb_ and FG_tb_, and its cell iStep2 gets bold with BG_tb
                        // and FG_tb. Example: bStep = 2 and iStep2 = 4 highlight the fifth cell of
                        // the third row. An iStep2 outside 0..8 leaves only the row colour.
                        if (i == bStep)
                        {
                            _tb1_bg = _tb2_bg = _tb3_bg = _tb4_bg = _tb5_bg = _tb6_bg = _tb7_bg = _tb8_bg = _tb9_bg = BG_tb_;
                            _tb1_fg = _tb2_fg = _tb3_fg = _tb4_fg = _tb5_fg = _tb6_fg = _tb7_fg = _tb8_fg = _tb9_fg = FG_tb_;
                            switch (iStep2)
                            {
                                case 0:
                                    _tb1_fw = FontWeights.Bold;
                                    _tb1_bg = BG_tb;
                                    _tb1_fg = FG_tb;
                                    break;
                                case 1:
                                    _tb2_fw = FontWeights.Bold;
                                    _tb2_bg = BG_tb;
                                    _tb2_fg = FG_tb;
                                    break;
                                case 2:
                                    _tb3_fw = FontWeights.Bold;
                                    _tb3_bg = BG_tb;
                                    _tb3_fg = FG_tb;
                                    break;
                                case 3:
                                    _tb4_fw = FontWeights.Bold;
                                    _tb4_bg = BG_tb;
                                    _tb4_fg = FG_tb;
                                    break;
                                case 4:
                                    _tb5_fw = FontWeights.Bold;
                                    _tb5_bg = BG_tb;
                                    _tb5_fg = FG_tb;
                                    break;
                                case 5:
                                    _tb6_fw = FontWeights.Bold;
                                    _tb6_bg = BG_tb;
                                    _tb6_fg = FG_tb;
                                    break;
                                case 6:
                                    _tb7_fw = FontWeights.Bold;
                                    _tb7_bg = BG_tb;
                                    _tb7_fg = FG_tb;
                                    break;
                                case 7:
                                    _tb8_fw = FontWeights.Bold;
                                    _tb8_bg = BG_tb;
                                    _tb8_fg = FG_tb;
                                    break;
                                case 8:
                                    _tb9_fw = FontWeights.Bold;
                                    _tb9_bg = BG_tb;
                                    _tb9_fg = FG_tb;
                                    break;
                            }
                        }
                        SetParamElement(_tb1_, _tb1_bg, _tb1_fg, _tb1_fw);
                        SetParamElement(_tb2_, _tb2_bg, _tb2_fg, _tb2_fw);
                        SetParamElement(_tb3_, _tb3_bg, _tb3_fg, _tb3_fw);
                        SetParamElement(_tb4_, _tb4_bg, _tb4_fg, _tb4_fw);
                        SetParamElement(_tb5_, _tb5_bg, _tb5_fg, _tb5_fw);
                        SetParamElement(_tb6_, _tb6_bg, _tb6_fg, _tb6_fw);
                        SetParamElement(_tb7_, _tb7_bg, _tb7_fg, _tb7_fw);
                        SetParamElement(_tb8_, _tb8_bg, _tb8_fg, _tb8_fw);
                        SetParamElement(_tb9_, _tb9_bg, _tb9_fg, _tb9_fw);
                    }
                }
            }
        }

        private void SetParamElement(TextBox tb, Brush tb_bg, Brush tb_fg, FontWeight tb_fw)
        {
            // A missing box is skipped; otherwise the style is applied and the box's bound data
            // refreshed.
            if (tb == null) return;
            tb.FontWeight = tb_fw;
            tb.Background = tb_bg;
            tb.Foreground = tb_fg;
            proc.UpdateDataFrameworkElement(tb);
        }

        // установим сост кнопок
        private void SetEnableDisableButton()
        {
            // Ok and Cancel are enabled only while no row is active and the run is off.
            bool bb = true;
            bool ee = true;
            if (bStep >= 0 || boStart_Stop == true)
            {
                bb = false;
                ee = false;
            }
            btnOk.IsEnabled = bb;
            btnCancel.IsEnabled = ee;
        }
        // нажатие кнопок обработка
        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Moves bStep down but not below 0; through the bStep setter, the cell restarts at 0.
            if (bStep > 0) bStep--;
            SetEnableDisableButton();
        }
        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Moves bStep up but not past 3, the highest row that onSave and rb_Set handle.
            if (bStep < 3) bStep++;
            SetEnableDisableButton();
        }
        public override void onSave(object sender, RoutedEventArgs e)
        {
            double P__ = double.MinValue;
            double P_дБм__ = double.MinValue;

            // Power of Uizm across 75, P = U² / 75, and its dBm value 10·log10(1000·P), with P
            // passed through CheckZero with 1e-6. Example: Uizm = 1 gives P ≈ 0.01333 and, if
            // CheckZero passes P on unchanged, about 11.25 dBm.
            P__ = Uizm * Uizm / 75.0;
            P_дБм__ = 10.0 * Math.Log10(1000.0 * proc.CheckZero(P__, 1e-6));
            // Rows 1..3 store frequency, voltage, power and dBm in Param fields spaced six apart
            // (1/4/5/6, 7/10/11/12 and 13/16/17/18). Row 0 returns without refreshing the list;
            // any other row stores nothing but still refreshes it.
            switch (bStep)
            {
                case 0: return;
                case 1:
                    Param1 = Fout.ToString();
                    Param4 = Uizm.ToString();
                    Param5 = P__.ToString();
                    Param6 = P_дБм__.ToString();
                    break;
                case 2:
                    Param7 = Fout.ToString();
                    Param10 = Uizm.ToString();
                    Param11 = P__.ToString();
                    Param12 = P_дБм__.ToString();
                    break;
                case 3:
                    Param13 = Fout.ToString();
                    Param16 = Uizm.ToString();
                    Param17 = P__.ToString();
                    Param18 = P_дБм__.ToString();
                    break;
            }
            // заполним List View
            UpdateLV();
        }
        #endregion   

        #region Shifts
        /// <summary>
        /// Cell (0..8) being measured in the active row, -1 when none; every assignment, including
        /// ++, repaints the list.
        /// </summary>
        int _iStep2;
        public int iStep2
        {
            get { return _iStep2; }
            set { _iStep2 = value; UpdateListView(); }
        }
        /// <summary>
        /// Active row index, -1 when none. Setting it also sets iStep2 to 0, or to -1 for a
        /// negative row, so the cell restarts and the list repaints.
        /// </summary>
        int _bStep;
        public int bStep
        {
            get { return _bStep; }
            set { _bStep = value; iStep2 = _bStep >= 0 ? 0 : -1; }
        }
        #endregion
        #region event handling
        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }

        // так нажатие кнопки включение визуализация
        private void rb_Set()
        {
            // Checks the radio button for rows 0..3; any other bStep, including -1, checks rb0.
            bool rb0b = false;
            bool rb1b = false;
            bool rb2b = false;
            bool rb3b = false;
            switch (bStep)
            {
                case 0: rb0b = true; break;
                case 1: rb1b = true; break;
                case 2: rb2b = true; break;
                case 3: rb3b = true; break;
                default: rb0b = true; break;
            }
            rb0.IsChecked = rb0b;
            rb1.IsChecked = rb1b;
            rb2.IsChecked = rb2b;
            rb3.IsChecked = rb3b;
            SetEnableDisableButton();
        }

        private void win_check_26_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            this.BindConv();
        }
        #endregion

        private void Check_Enable(Boolean Enable = true)
        {
            // Enables or disables the cb box of each realized row; rows without a container keep
            // their state until they are created.
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    var cb = lstw.Items[i];
                    if (lvi != null)
                    {
                        CheckBox cb_ = FindByName("cb", lvi, 0) as CheckBox;
                        if (cb_ != null)
                        {
                            cb_.IsEnabled = Enable;
                            proc.UpdateDataFrameworkElement(cb_);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            // Inverts cbC of every item in the data, whether its row is realized or not, and
            // refreshes only the check boxes that currently have a container.
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    var cb = lstw.Items[i] as ListParamProverka_check_26;
                    if (cb != null) cb.cbC = !cb.cbC;
                    if (lvi != null)
                    {
                        CheckBox cb_ = FindByName("cb", lvi, 0) as CheckBox;
                        if (cb_ != null) proc.UpdateDataFrameworkElement(cb_);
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
