/*
 * Runs a window that steps a generator's output voltage from dU1 to dU2 at one fixed frequency. At
 * each step it reads an RMS value from the meter and plots the reading against the output voltage
 * on one of several series. AutoShot starts and stops a sweep and a DoAX worker thread, and
 * ReceiveMsg moves the sweep forward as generator and meter messages arrive through the mediator.
 * Volatile flags shared between them (boStartAX, boStopAX, boAXReadySend_Gen, boAXReadyRead_Ampl)
 * carry the handshake. A horizontal marker line gives band limits, and graphs and settings are
 * saved to and loaded from XML files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using DrvRetHF64;
using OxyPlot;
using proc_func_const;
using common_proc;
using common_proc.Controls;
using MessageBox = System.Windows.MessageBox;

namespace RetomHF64_HAND
{
    /// <summary>Интерфейс логики для ax.xaml</summary>
    public partial class AX : WindowPribor
    {
        /// <summary>
        /// Builds the window, its ViewModelAX plot model and its mediator subscription. Several
        /// defaults are assigned twice and the later value wins. A fresh window therefore sweeps
        /// from dU1 = 0 to dU2 = 5 in dUstep = 0.1 steps at dF = 100000, with iRin = 1 and iTizm =
        /// 0. Scalar fields such as the array sizes and the culture are set before the program-type
        /// check, so they exist in every case.
        /// </summary>
        public AX(GroupMediator Mediator = null)
        {
            startTime_GetRMS_Tek = startTime_GetRMS = DateTime.Now;
            bNumberActiveGraph = 1;
            countBase = 65536;
            countMaxEl_1 = 1024 * 1024 * 2;
            countMaxEl_2 = 1024 * 1024 * 4;
            iCount20 = 48;
            bo3db = true;
            startTime_ = System.DateTime.Now;
            Ci = System.Globalization.CultureInfo.InvariantCulture;

            // Other program types get only the fields above. InitializeComponent, the data context
            // and the mediator subscription are all skipped, so mm stays null for them.
            if (proc.iTypeStartProg != 7) return;
            RTR = 49;
            iCheckPribor = 4;
            vErr9 = vErr8 = vErr7 = vErr6 = vErr5 = vErr4 = vErr3 = vErr2 = vErr1 = vErr = Visibility.Collapsed;
            iPredelU = 2;
            cbGraph_Scan = false;
            cb3Graph = true;
            cbKompensacia = false;
            // double.MinValue means that no band has been found yet. OnAnnotation writes the same
            // value when fewer than two crossings exist.
            dFpolosa_Right = dFpolosa_Left = 
            dFpolosa_Central = dFpolosa = double.MinValue;
            stWarningClose = "Нажмите кнопку 'Стоп' перед закрытием проверки";
            dС_cable = 200d;
            dR1 = 75d;
            dR2 = 75d;
            dU1 = 0;
            dU2 = 1;
            dF = 100000;
            dUstep = 0.5f;
            iTizm = 0;
            iRin = 0;
            iRout = 0;

            dU1 = 0;
            dU2 = 5;
            dF = 100000;
            dUstep = 0.1;
            iTizm = 0;
            iRin = 1;
            dTizm = 48;

            dXmin = 0;
            dXmax = 1d;
            dXmin = 0;
            dXmax = 1d;
            dYmin = 0;
            dYmax = 1;
            dTpause = 15;
            _dA2 = 20;
            _dU1 = 100000;
            _dU2 = 105000;
            _dFc = 100000;

            // Property setters called above already run CheckErrorsParam before the controls are
            // created, which is why that method tests btnStartStop for null.
            InitializeComponent();
            
            lbRetomHFConnect = this.lpRetomHFConnect;

            // mm is the only route to the plot model. Throughout the class, Axes[0] is the value
            // (Y) axis, which carries the marker and the unit title. Axes[1] is the output-voltage
            // (X) axis.
            this.DataContext = mm = new ViewModelAX();
            boPredel = false;
            cbGraph_dB_V = true;
            sample_rate = 2500;

            this.mediator = Mediator;

            if (this.mediator != null)
            {
                // Registers ReceiveMsg so that generator and meter notifications reach the sweep
                // logic. Without a mediator, nothing is subscribed here.
                this.mediator.SignOnMsg(this.ReceiveMsg);
            }

            if (mm != null && mm.ModelAX != null && mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
            {
                mm.ModelAX.Axes[0].Maximum = double.NaN;
                mm.ModelAX.Axes[0].Minimum = double.NaN;

                mm.ModelAX.Axes[1].Title = "В";
                mm.ModelAX.Axes[1].Maximum = double.NaN; // если NaN то авто мастабирован данными
                mm.ModelAX.Axes[1].Minimum = double.NaN;

                if (mm.ModelAX.Annotations != null && mm.ModelAX.Annotations.Count > 0)
                {
                    // Keeps the marker inside the visible Y range whenever that axis changes (see
                    // ChangeYAxe).
                    mm.ModelAX.Axes[0].AxisChanged += ChangeYAxe;

                    // The marker label is its Y value with two decimals followed by the Y axis
                    // title. For example, Y = 1.5 with title В gives "1.50 В".
                    mm.ModelAX.Annotations[0].Text = ((LineAnnotation)mm.ModelAX.Annotations[0]).Y.ToString("0.00 " + mm.ModelAX.Axes[0].Title);

                    ((LineAnnotation)mm.ModelAX.Annotations[0]).MouseMove += OnMoveLine;
                }
            }

            // Applies the unit state with a null sender. This sets the Y title and absolute
            // minimum without resetting the axes. Because boLoad is false here, it also clears all
            // series.
            if (cbGraph_dB_V)
                cb_dB_V_Checked(null, null);
            else
                cb_dB_V_Unchecked(null, null);

            // On PolosasChanged, dFpolosa follows the view model's dddd value. On
            // AnnotationChanged, all four band values are recomputed from the marker position.
            mm.PolosasChanged += OnPolosa;
            mm.AnnotationChanged += OnAnnotation;
             

         }

        private void OnPolosa(object sender, EventArgs e)
        {

            if (mm != null) dFpolosa = mm.dddd;
        }
        
        /// <summary>
        /// Finds where the marker's horizontal line crosses the polyline of the active series and
        /// keeps the outermost crossings. The active series is the first one with points and a
        /// non-empty title, which is how SetTitleActiveGraph marks it. If none qualifies, the loop
        /// ends on the last series. Each pair of neighbouring points is tested with proc.Crossing
        /// against a segment spanning the X axis's actual range. Example: crossings at X = 2, 3.5
        /// and 6 give left 2, right 6, width 4 and centre 4.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
            if ((mm != null) && (mm.ModelAX != null ) && (mm.ModelAX.Series != null) && (mm.ModelAX.Series.Count > 0))
            {
                try
                {
                    LineSeries _ls1 = (LineSeries)mm.ModelAX.Series[0];

                    // ищем первый с данными и видимый
                    for (int i = 0; i < mm.ModelAX.Series.Count; i++)
                    {
                        _ls1 = (LineSeries)mm.ModelAX.Series[i];
                        if ((_ls1.Points.Count > 0) && (_ls1.Title != string.Empty)) break;
                    }

                   

                    // Two axes are required because the crossing segment is built from Axes[1]'s
                    // actual minimum and maximum.
                    if ((_ls1.Points.Count > 0) && (mm.ModelAX.Axes.Count > 1))
                    {
                       
                        ScreenPoint previousPoint = new ScreenPoint(_ls1.Points[0].X, _ls1.Points[0].Y);
                        if ((mm.ModelAX.Annotations != null) && (mm.ModelAX.Annotations.Count > 0))
                        {
                            ScreenPoint horLineStartPoint = new ScreenPoint(mm.ModelAX.Axes[1].ActualMinimum, ((LineAnnotation)mm.ModelAX.Annotations[0]).Y);
                            ScreenPoint horLineEndPoint = new ScreenPoint(mm.ModelAX.Axes[1].ActualMaximum, ((LineAnnotation)mm.ModelAX.Annotations[0]).Y);
                            System.Collections.Generic.List<ScreenPoint> Points = new List<ScreenPoint>();

                            for (int i = 1; i < _ls1.Points.Count; i++)
                            {
                                ScreenPoint nextPoint = new ScreenPoint(_ls1.Points[i].X, _ls1.Points[i].Y);
                                ScreenPoint crossPont;

                                if (proc.Crossing(previousPoint, nextPoint, horLineStartPoint, horLineEndPoint, out crossPont))
                                {
                                    Points.Add(crossPont);
                                }
                                previousPoint = nextPoint;
                            }
                            // Two or more crossings define a band, and any middle crossings are
                            // ignored. One crossing or none sets all four values to
                            // double.MinValue.
                            if (Points.Count > 1)
                            {
                                dFpolosa_Left = Points[0].X;
                                dFpolosa_Right = Points[Points.Count - 1].X;
                                dFpolosa = Points[Points.Count - 1].X - Points[0].X;
                                dFpolosa_Central = dFpolosa_Left + (dFpolosa / 2);
                            }
                            else
                            {
                                dFpolosa_Right = dFpolosa_Left =
                                dFpolosa_Central = dFpolosa = double.MinValue;
                            }
                        

                        }
                        
                    }
                }
                catch (Exception) { }
              
            }
        }

        /// <summary>
        /// While the marker is dragged, writes its label to the console and marks the OxyPlot mouse
        /// event as handled.
        /// </summary>
        private void OnMoveLine(object sender, OxyMouseEventArgs e)
        {
            if (mm.ModelAX.Annotations != null && mm.ModelAX.Annotations.Count > 0)
            {
                Console.WriteLine("Позиция Y =  " + mm.ModelAX.Annotations[0].Text);
            }

            e.Handled = true;
        }

        // проверка что есть оси
        public bool AssertAxes()
        {
            return mm != null && mm.ModelAX != null && mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1;
        }

        /// <summary>
        /// Pins the Y axis to the exact data range (OxyPlot's DataMinimum and DataMaximum) and
        /// frees the X axis to autoscale. Does nothing unless both axes exist.
        /// </summary>
        public void SetNaN_AXES(int i = 0)
        {
            if (AssertAxes())
            {
                mm.ModelAX.Axes[0].Maximum = mm.ModelAX.Axes[0].DataMaximum;
                mm.ModelAX.Axes[0].Minimum = mm.ModelAX.Axes[0].DataMinimum;

                mm.ModelAX.Axes[1].Maximum = double.NaN; // если NaN то авто мастабирован данными
                mm.ModelAX.Axes[1].Minimum = double.NaN;
            }
        }

        /// <summary>
        /// Used after each plotted point when no manual limit is ticked. Fits Y to the data, frees
        /// X, resets any zoom or pan, then redraws.
        /// </summary>
        public void onAutoScale(object sender, RoutedEventArgs e)
        {
            SetNaN_AXES();
            oxypGraphAX.ResetAllAxes();
            oxypGraphAX.RefreshPlot(false);
        }


        #region Параметры

        /// <summary>
        /// True when the selected input offers the middle range. CheckPredel sets it, and the
        /// setter refreshes MidPredel.
        /// </summary>
        public bool boPredel
        {
            get { return _boPredel; }
            set
            {
                _boPredel = value;
                UpdateVisibleDataFrameworkElement(MidPredel);
                NotifyPropertyChanged("boPredel");
            }
        }

        /// <summary>
        /// Drives the sweep from mediator messages. A cSetAmplGen request steps the generator. A
        /// readiness notice requests an RMS reading. The RMS reply is then checked, may trigger a
        /// range change, and is plotted before the next step is requested. The base class sees
        /// every message first, and all sweep handling is skipped unless proc.iTypeStartProg is 7.
        /// Several branches call ReceiveMsg again through Dispatcher.Invoke, so one sweep runs as a
        /// chain of re-entries on the UI thread.
        /// </summary>
        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null,
            object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (proc.iTypeStartProg != 7) return;

            // When this confirmation command arrives, re-reads which ranges the hardware offers.
            if ((message == (int)Messages.wm_SelectFullWindow) && (command == (int)Commands.cStartAfterLabelWarningFirstClbk))
            {
                CheckPredel();
            }

            // typ1 tells whether oParam1 carries a step override (a double) or a raw RMS value (a
            // UInt64). A null oParam1 gives TypeCode.Empty.
            TypeCode typ1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

            switch (message)
            {
                // Moves the generator one step. A double in oParam1 replaces dUstep for this one
                // step. A value of 0.0 re-sends the same voltage, which is how the first reading
                // of a sweep gets repeated.
                case (long)Messages.wm_OutDataFrameworkElement2:
                    if (command != (int)Commands.cSetAmplGen) break;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        double dU_step = dUstep;
                        if (typ1 == TypeCode.Double) dU_step = (double)oParam1;
                        boAXReadySend_Gen = false;
                        dUout += dU_step;
                        // Going past dU2 ends the sweep: AutoShot toggles it off, and with
                        // cbGraph_Scan a second AutoShot starts a fresh sweep. Example: with dU1 =
                        // 0, dU2 = 1 and dUstep = 0.5, the points 0, 0.5 and 1 are plotted, and
                        // the next step to 1.5 exceeds 1 and stops.
                        if (dUout > dU2)
                        {
                            AutoShot(null, null);

                            boStopAX = true;
                            if (cbGraph_Scan) AutoShot(null, null);

                            return;
                        }

                        // перебор вверх 
                        ui32_GenSend++;
                        // Restarts DoAX's 5 s watchdog. The watchdog measures time since the last
                        // generator step or meter request.
                        startTime_ = System.DateTime.Now;
                        SendMsg((int) Messages.wm_SelectFullWindow, (int) Commands.cRecord1DataExlRclbk,
                            string.Format("АХ {1} ген out {0:0.00}B  ", dUout, DateTime.Now));
                        pbWork.Value = dUout;

                        // Out_U_F1_Out1 receives the fixed sweep frequency and the new voltage.
                        // The progress bar has already moved to dUout.
                        Out_U_F1_Out1(dFtek, dUout);
                    }));

                    break;
                // A readiness notice asks the meter for an RMS value, unless Start_Stop's
                // continuous RMS mode is running. Inputs 0–3 are asked through ADC2 and input 4
                // through ADC1. Setting boAXReadyRead_Ampl tells the RMS branch below that the
                // reply belongs to the sweep. Shot clears this flag so that a one-off reading is
                // never plotted.
                case (long)Messages.wm_AnalizSignalValueChange:
                case (long)Messages.wm_AnalizSignalValueChangeADC2:
                    if ((command == (int)Commands.cCommand1RclbkInputKanalActiv) && IsVisible)
                    {
                        if (!boStart_Stop)
                        {                                       
                            switch (iCheckPribor)
                            {
                                case 0:
                                case 1:
                                case 2:
                                case 3:
                                    SendMsg((int)Messages.wm_ADC2, (int)Commands.cGetAmplFreq);
                                    break;
                                default:
                                    SendMsg((int)Messages.wm_ADC1, (int)Commands.cGetAmplFreq);
                                    break;
                            }
                            startTime_ = System.DateTime.Now;
                        
                            ui32_MultSendGet++;
                            boAXReadyRead_Ampl = true;
                        }
                    }
                    break;
                // RMS replies are used only while the window is visible, the continuous RMS mode
                // is off and the sweep has not been stopped.
                case (long)Messages.wm_SendGetSummaRMSADC1v:
                case (long)Messages.wm_SendGetSummaRMSADC2v:
                    if ((command == (int)Commands.cCommand3RclbkInputKanalActiv))
                    {
                        if ((IsVisible) && (!boStart_Stop) && (!boStopAX))
                        {
                            // -101234 is the default when oParam1 is null or of some other type,
                            // and it passes on unchanged in that case.
                            double _dU_ = -101234d;

                            if (oParam1 != null)
                            {
                                if (typ1 == TypeCode.UInt64)
                                {
                                    // A UInt64 value is divided by the divisor of the ADC that
                                    // sent it (DIV_RMS_ADC1 or DIV_RMS_ADC2) and then
                                    // square-rooted. A double is taken as is.
                                    UInt64 uAmpl = (UInt64)oParam1;
                                    _dU_ = Math.Sqrt(uAmpl / (
                                            (message == (int)Messages.wm_SendGetSummaRMSADC1v) ? 
                                            Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));

                                }
                                if (typ1 == TypeCode.Double) _dU_ = (double)oParam1;
                            }

                            double U = _dU_;
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // dAtek updates the tbAtek text box, so it is assigned on the UI
                                // thread.
                                dAtek = U;
                            }));

                            // Only replies that the sweep requested go further. Any other reply is
                            // just displayed through dAtek.
                            if (boAXReadyRead_Ampl)
                            {                                
                                double dU_out_ = dUout;

                                Dispatcher.Invoke(new Action(() =>
                            {
                                    SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                                        string.Format("АХ {3} изм {0}  Uout= {2:0.00} B Uin= {1:0.00} В",
                                       bIzmIn1 + 1, dAtek, dU_out_, DateTime.Now));
                            }));

                                // The reading is repeated while bIzmIn1 < countIzm1. With
                                // countIzm1 = 1, each point takes two replies. The first reply
                                // raises bIzmIn1 to 1 and requests again. The second passes on,
                                // and its value is the one used.
                                if (bIzmIn1 < countIzm1)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                {
                                    bIzmIn1++;
                                    ReceiveMsg((int)Messages.wm_AnalizSignalValueChange,
                                   (int)Commands.cCommand1RclbkInputKanalActiv);
                                }));
                                    return;
                                }

                                // ui32_MultGet counts the completed readings since the sweep
                                // started. The first one (count 1) goes to the else branch below,
                                // which re-sends the same voltage, so dU1 is measured again before
                                // any point is plotted.
                                bIzmIn1 = 0;
                                boAXReadyRead_Ampl = false;
                                ui32_MultGet++;

                                if (ui32_MultGet > 1)
                                {
                                    //коррекция емкости кабеля измерения напряжения.
                                    if ((iCheckPribor == 4) && (message == (int)Messages.wm_SendGetSummaRMSADC1v))
                                        if (((iRout == 0) || (iRout == 1)) && ((iRin == 0) || (iRin == 1)))
                                        {
                                            RetomHF64_Parameters rp1 = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                            if ((iCk != 0) && rp1 != null && (rp1.Gen1.ParamGen.bRegim == 0) && rp1.Gen1.ParamGen.bOn.Value)
                                            {
                                                _dU_ = proc.Correct_C_Cable(dFtek, _dU_, (byte) iCk, (byte) (iRout + 1), (byte) iRin);
                                            }
                                        }

                                    // iPredelU = 0 means automatic range selection. The current
                                    // range is read from the driver parameters, defaulting to 2
                                    // (logged as HI), and CalcPredelAuto1 decides from the reading
                                    // whether to switch.
                                    if (iPredelU == 0)
                                    {
                                        byte iRezPredel = 2;
                                        long una1 = (long)Messages.wm_ADC1;

                                        RetomHF64_Parameters rp = ((CDrvRetom)drv)._RetomHF64_Parameters_;                                 
 
                                        switch (iCheckPribor)
                                        {
                                            case 0:
                                            case 1:
                                            case 2:
                                            case 3:
                                                una1 = (long) Messages.wm_ADC2;
                                                if (rp != null && rp.ADC2.ParamADC.bPredel.HasValue)
                                                    iRezPredel = rp.ADC2.ParamADC.bPredel.Value;
                                                break;
                                            case 4:
                                                una1 = (long) Messages.wm_ADC1;
                                                if (rp != null && rp.ADC1.ParamADC.bPredel.HasValue)
                                                    iRezPredel = rp.ADC1.ParamADC.bPredel.Value;

                                                break;
                                        }

                                        // On a switch, the meter is reconfigured for the new range
                                        // and block count, and this thread then pauses for 1 s.
                                        // bIzmIn1 is cleared and a new reading requested, so this
                                        // point is measured again instead of plotted.
                                        if (CorrectParam.CalcPredelAuto1(una1, _dU_, ref iRezPredel, iCheckPribor, drv))
                                        {
                                            Dispatcher.Invoke(new Action(() => { SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                                                String.Format("Смена предела на {0}", (iRezPredel == 2 ? "HI" : "LO"))); }));

                                            switch (iCheckPribor)
                                            {
                                                case 0:
                                                case 1:
                                                case 2:
                                                case 3:
                                                    SendMsg((int)Messages.wm_ADC2, (int)Commands.cStart, iCheckPribor, iRezPredel, default(Pribor_ADC2_AC_DC));
                                                    uint u1 = GetCountBlock();
                                                    SendMsg((int)Messages.wm_ADC2, (int)Commands.cSetCountRegistrGetRMS, u1);
                                                    proc.ThreadSleep(1000);
                                                    
                                                    break;
                                                case 4:
                                                    SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetPredelADC1, iRezPredel);
                                                    u1 = GetCountBlock();
                                                    SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetCountRegistrGetRMS, u1);
                                                    proc.ThreadSleep(1000);
                                                    
                                                    break;
                                            }
                                            boFirst = true;
                                            bIzmIn1 = 0;
                                            ReceiveMsg((int)Messages.wm_AnalizSignalValueChange, (int)Commands.cCommand1RclbkInputKanalActiv);

                                            return;
                                        }
                                    }

                                    // Accepts outputs down to half a step below dU1. With dU1 = 0
                                    // and dUstep = 0.1, the threshold is -0.05.
                                    if (dU_out_ >= dU1 - dUstep / 2)
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {                                    
                                            // Plots on the series that AutoShot picked
                                            // (bNumberActiveGraph is 1-based). In dB mode, the
                                            // reading is converted before it is stored.
                                            AddPointToGraphAX((int) bNumberActiveGraph, dU_out_, _dU_);                                             
                                            String st2 = String.Format("на график {0}-{1}", dU_out_, _dU_);
                                            SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                                                st2);
                                         }));

                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            startTime_GetRMS_Tek = System.DateTime.Now;
                                            // After each point the axes are rescaled. With no
                                            // manual limit ticked, the plot is fully autoscaled.
                                            // Otherwise each ticked limit is fixed and every
                                            // unticked one is set to NaN.
                                            if (mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
                                            {
                                                mm.ModelAX.Axes[0].Maximum = double.NaN;
                                                mm.ModelAX.Axes[0].Minimum = double.NaN;
                                                
                                                mm.ModelAX.Axes[1].Maximum = double.NaN;
                                                mm.ModelAX.Axes[1].Minimum = double.NaN;
                                            }

                                            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                                            {                                                
                                                onAutoScale(null, null);
                                                oxypGraphAX.RefreshPlot(true);                                               
                                            }
                                            else
                                            {
                                                if (mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
                                                {
                                                    if (cbYmax) mm.ModelAX.Axes[0].Maximum = dYmax; else { mm.ModelAX.Axes[0].Maximum = double.NaN;}
                                                    if (cbYmin) mm.ModelAX.Axes[0].Minimum = dYmin; else { mm.ModelAX.Axes[0].Minimum = double.NaN;}
                                                    if (cbXmax) mm.ModelAX.Axes[1].Maximum = dXmax; else { mm.ModelAX.Axes[1].Maximum = double.NaN;}
                                                    if (cbXmin) mm.ModelAX.Axes[1].Minimum = dXmin; else { mm.ModelAX.Axes[1].Minimum = double.NaN;}
                                                }
                                            }
                                            oxypGraphAX.RefreshPlot(true);
                                        }));


                                    }

                                    boFirst = !boFirst;
                                    // Marks the generator as ready and requests the next step,
                                    // which closes the loop back to the
                                    // wm_OutDataFrameworkElement2 branch.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        boAXReadySend_Gen = true;
                                        ReceiveMsg((int)Messages.wm_OutDataFrameworkElement2, (int)Commands.cSetAmplGen);
                                    }));
                                }
                                else
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        boAXReadySend_Gen = true;
                                        // The 0.0 step leaves dUout unchanged, so the first
                                        // voltage is sent again and measured a second time.
                                        ReceiveMsg((int)Messages.wm_OutDataFrameworkElement2, (int)Commands.cSetAmplGen, 0.0);
                                    }));
                                }
                            }
                        }
                    }

                    break;

             }
        }

        #region Основной график
        /// <summary>
        /// Добавление точки в основной график
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        public int AddPointToGraphAX(double X, double Y)
        {
            // Always targets series 0 and adds the point as given, with no dB conversion. Returns
            // -1 when series 0 does not exist.
            if (AssertGraphAX(0))
            {
                ((LineSeries)mm.ModelAX.Series[0]).Points.Add(new DataPoint(X, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Добавление точки в конец графика
        /// </summary>
        /// <param name="Y"></param>
        /// <returns></returns>
        public int AddNextPointToGraphAX(double Y)
        {
            if (AssertGraphAX(0))
            {
                // X is the series' current point count, so points land at X = 0, 1, 2 and so on.
                // With 3 points already present, the next goes to X = 3.
                double d1 = ((LineSeries)mm.ModelAX.Series[0]).Points.Count;
                ((LineSeries)mm.ModelAX.Series[0]).Points.Add(new DataPoint(d1, Y));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Очистить данные графика
        /// </summary>
        /// <param name="iNumGraph"></param>
        public int ClearPointsGraphAX(int iNumGraph)
        {
            // iNumGraph is 1-based: 1 clears series 0. Returns -1 for 0 or for any number above
            // the series count.
            if (AssertGraphAX(iNumGraph - 1))
            {
                ((LineSeries)mm.ModelAX.Series[iNumGraph-1]).Points.Clear();
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Задаём заголовок активному графику и делаем остальные без заголовка
        /// </summary>
        /// <param name="stTitle"></param>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            // The title marks the active series: OnAnnotation and the 3 dB handler pick the first
            // series with points and a non-empty title. An empty stTitle becomes "текущий", so the
            // chosen series always ends up titled and every other series gets an empty title.
            if (AssertGraphAX(iNumGraph - 1))
            {
                if ((stTitle == string.Empty) || (stTitle == ""))
                    stTitle = "текущий";

                if (mm != null && mm.ModelAX != null && mm.ModelAX.Series != null)
                {
                    for (int i = 0; i < mm.ModelAX.Series.Count; i++)
                    {
                        if (AssertGraphAX(i))
                        {
                            ((LineSeries)mm.ModelAX.Series[i]).Title = ((iNumGraph - 1) == i) ? stTitle : 
                                string.Empty;
                        }
                    }
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Очистить данные графика
        /// </summary>
        public int ClearPointsAllGraphAX()
        {
            // Clears each series through its 1-based number. Returns 0 even when mm or its series
            // are missing.
            if (mm != null && mm.ModelAX != null && mm.ModelAX.Series != null)
            {
                for (int i = 0; i < mm.ModelAX.Series.Count; i++)
                {
                    ClearPointsGraphAX(i + 1);
                }
            }                
            
            return 0;
        }

        /// <summary>
        /// Добавление точки в основной график
        /// </summary>
        /// <param name="F"></param>
        /// <param name="A">Амплитуда сигнала</param>
        public int AddPointToGraphAX(int iNumGraph, double F, double A)
        {
            // Adds (F, A) to a 1-based series. When cbGraph_dB_V is false, A first passes through
            // proc.ConvertVTodB with 6, dR1, dUstep and dR2 as arguments, so stored Y values are
            // in the displayed unit.
            if (AssertGraphAX(iNumGraph - 1))
            {
                if (!cbGraph_dB_V)
                {
                    A = proc.ConvertVTodB(A, 6, dR1, dUstep, dR2);
                }
                ((LineSeries)mm.ModelAX.Series[iNumGraph-1]).Points.Add(new DataPoint(F, A));
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// 0-based check shared by the graph helpers. Returns false for a negative index, a missing
        /// model or series list, an index past the end, or a null series.
        /// </summary>
        public bool AssertGraphAX(int iSeries)
        {
            return mm != null && mm.ModelAX != null && mm.ModelAX.Series != null && iSeries >= 0 && mm.ModelAX.Series.Count > iSeries && mm.ModelAX.Series[iSeries] != null;
        }
        #endregion
        #endregion

        #region Параметры синусов
        /// <summary>Частота первой спектральной составляющей в Гц</summary>
        public static double _dU1 { get; set; }
        /// <summary>Амплитуда второй спектральной составляющей</summary>
        public static double _dA2 { get; set; }
        /// <summary>Частота второй спектральной составляющей в Гц</summary>
        public static double _dU2 { get; set; }
        public static double _dFc{ get; set; }
        /// <summary>Частота выборки, кГц</summary>
        public static double sample_rate { get; set; }

        /// <summary>
        /// Runs on ThreadCalcSin and fills arr2 with a test signal, reporting progress through the
        /// mediator log. Sample i is at time i / (sample_rate·1000) s, so with sample_rate = 2500
        /// sample 2500 falls at 1 ms. The signal is the sum of two sines (amplitude dTpause at
        /// frequency _dU1, and _dA2 at _dU2) plus noise in (-0.1, 0.1). boStopCalcSin is checked
        /// before every sample. After a full run it calls CalcSin, which toggles the state back to
        /// idle.
        /// </summary>
        public void DoCalcSin()
        {
            // The three sizes pass through proc.Make2inX before arr2 is allocated with
            // countMaxEl_2 elements.
            countMaxEl_1 = proc.Make2inX(countMaxEl_1);
            countMaxEl_2 = proc.Make2inX(countMaxEl_2);
            countBase = proc.Make2inX(countBase);
            arr2 = new double[countMaxEl_2];

            double dp = dTpause;
            double a2 = _dA2;
            double u1 = _dU1;
            double u2 = _dU2;
            
            System.Random R = new Random();

            string stInfo = "Начинаем заполнять массив синусом";
            string _stInfo = stInfo;
            Dispatcher.BeginInvoke(new Action(()=>
            {
                SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                    _stInfo);
            }));            

            DateTime DTBefor = System.DateTime.Now;
            string _stInfo_ = null;
            stInfo = null;

            TimeSpan ts;

            for (int i = 0; i < countMaxEl_2; i++)
            {
                if (boStopCalcSin) break;

                // A random sign times a random value in [0, 0.1) gives noise between -0.1 and 0.1.
                double _rnd_ = (R.NextDouble() > 0.5) ? 1 : -1;
                _rnd_ = _rnd_ * (R.NextDouble() / 10);
                
                ts = DateTime.Now - DTBefor;
                arr2[i] = dp * Math.Sin(2 * Math.PI * u1 * (i / (sample_rate * 1000))) + 
                    a2 * Math.Sin(2 * Math.PI * u2 * (i / (sample_rate * 1000))) + _rnd_;

                // Progress messages are queued at the 25 %, 50 % and 75 % indices. stInfo is reset
                // after each one, so only one message goes out per mark.
                if (i == (countMaxEl_2 / 4))
                    stInfo = string.Format("Заполнили на 25%, за {0} сек", ts.TotalSeconds);
                if (i == (countMaxEl_2 / 2))
                    stInfo = string.Format("Заполнили на 50%, за {0} сек", ts.TotalSeconds);
                if (i == ((countMaxEl_2 / 4) * 3))
                    stInfo = string.Format("Заполнили на 75%, за {0} сек", ts.TotalSeconds);

                if (stInfo != null)
                {
                    _stInfo_ = stInfo;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                            _stInfo_);
                    }));
                    stInfo = null;
                }
            }

            if (boStopCalcSin)
                stInfo = "Прервали расчёт";
            else
            {
                ts = System.DateTime.Now - DTBefor;
                stInfo = string.Format("Заполнили массив, за {0} сек", ts.TotalSeconds);
            }
            Dispatcher.BeginInvoke(new Action(()=>
            {
                SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                        stInfo);
            }));


            if (!boStopCalcSin) CalcSin();
        }

        /// <summary>
        /// Toggles between starting and stopping the test-signal calculation, with the button text
        /// and indicator following boCalcSin. Starting clears the stop flag and launches DoCalcSin
        /// on a new thread. Stopping sets the flag and waits up to 100 ms for the thread.
        /// </summary>
        private void CalcSin()
        {
            boCalcSin = !boCalcSin;

            Dispatcher.Invoke(new Action(() =>
            {
                btRecalcSin.Content = (boCalcSin) ? "Остановить расчёт" : "Расчёт синусоиды";
                indFind_SIN.IsFlashed = boCalcSin;
            }));


            if (boCalcSin)
            {
                ClearPointsGraphAX(0);

                boStopCalcSin = false;
                ThreadCalcSin = new Thread(DoCalcSin);
                ThreadCalcSin.Start();
            }
            else
            {
                boStopCalcSin = true;
                if (ThreadCalcSin != null) ThreadCalcSin.Join(100);
            }
        }
        /// <summary>
        /// The worker thread and its volatile stop flag are read across threads. RequestStopThread
        /// also sets the flag and ends the thread.
        /// </summary>
        Thread ThreadCalcSin;
        volatile bool boStopCalcSin = false;

        Thread ThreadCalcFFT;
        volatile bool boStopCalcFFT = false;
        // калькуляция БПФ
        public void DoCalcFFT()
        {
                           
        }

        /// <summary>
        /// Static, so the calculation state is shared by every AX instance.
        /// </summary>
        public static bool boCalcSin = false;
        public static bool boCalcFFT = false;

        private void btReCalcSin_Click(object sender, RoutedEventArgs e)
        {
            CalcSin();
        }

        private void CalcFFT()
        {
        }

        private void btCalcFFT_Click(object sender, RoutedEventArgs e)
        {
            CalcFFT();
        }

        #endregion


        /// <summary>
        /// boStart_Stop is Start_Stop's continuous RMS mode, and boStart_StopAX is the sweep state
        /// that AutoShot toggles. Both are volatile because they are read across threads.
        /// </summary>
        volatile bool boStart_Stop;
        volatile bool boStart_StopAX;

        /// <summary>
        /// These counters are reset when a sweep starts. ui32_MultGet picks out the first reading,
        /// which is discarded.
        /// </summary>
        volatile uint ui32_GenSend;
        volatile uint ui32_MultGet;
        volatile uint ui32_MultSendGet;

        DateTime startTime_GetRMS_Tek;
        DateTime startTime_GetRMS;

        /// <summary>
        /// Handshake between ReceiveMsg and DoAX. boAXReadyRead_Ampl marks a pending sweep reading,
        /// and boAXReadySend_Gen says the next generator step may be sent.
        /// </summary>
        volatile bool boAXReadyRead_Ampl;
        volatile bool boAXReadySend_Gen;

        /// <summary>
        /// Clears every series, resets the RMS start time and resets the axes' zoom.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = System.DateTime.Now;
            ClearPointsAllGraphAX();
            oxypGraphAX.ResetAllAxes();
            oxypGraphAX.RefreshPlot(false);
        }
        /// <summary>
        /// 1-based number of the series that receives points. AutoShot rotates it in overlay mode.
        /// </summary>
        private byte bNumberActiveGraph;
        #region Автомастабирование
        /// <summary>
        /// Fits every axis except index 1 (the X axis) to proc.SetMin_Graph and proc.SetMax_Graph
        /// of its data range, then resets zoom. Called when a sweep or the RMS mode stops.
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            if (mm != null && mm.ModelAX != null && mm.ModelAX.Axes != null)
            {
                for (int i = 0; i < mm.ModelAX.Axes.Count; i++)
                {
                    if (i != 1)
                    {
                        mm.ModelAX.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelAX.Axes[i].DataMinimum);
                        mm.ModelAX.Axes[i].Maximum = proc.SetMax_Graph(mm.ModelAX.Axes[i].DataMaximum);
                    }
                }
            }

            oxypGraphAX.ResetAllAxes();
            oxypGraphAX.RefreshPlot(false);
        }
        #endregion

        #region Старт и стоп
        /// <summary>
        /// Toggles the continuous RMS mode on ADC1. Start clears the graphs and may run zero
        /// calibration. It then sets the period to 100, the range (automatic 0 is sent as 2), the
        /// block count and the input resistance before starting cyclic RMS. Stop ends any running
        /// sweep through AutoShot, stops ADC1 and fits the axes. While this mode is on, ReceiveMsg
        /// ignores sweep requests and replies.
        /// </summary>
        private void Start_Stop(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            boStart = boStart_Stop;
            __btn3dB.IsEnabled = !boStart_Stop;
            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;

            if (boStart_Stop)
            {
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();

                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                        "АХ  передача длинны выборки");
                }));

                ClearPointsAllGraphAX();

                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                        "АХ  СТАРТ RMS");
                }));

                // Zero calibration is offered only when the mediator enables it. For ADC2 inputs
                // (0–3) the timed message box waits 30 s; for ADC1 it waits 10 s.
                if (mediator.boMakeZero && MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки от 10 до 30 сек",
                        "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    long lPribor = (long)Messages.wm_ADC1;
                    uint uTime = 10000;
                    if (iCheckPribor <= 3)
                    {
                        lPribor = (long)Messages.wm_ADC2;
                        uTime = 30000;
                    }

                    SendMsg(lPribor, (int)Commands.cMakeZero);
                    MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", uTime / 1000d),
                        "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, uTime, true);
                }

                SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetPeriodGetRMS, 100u);
                // The automatic range value 0 is never sent to the meter; range 2 is sent in its
                // place.
                SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetPredelADC1, iPredelU == 0 ? (byte)2 : iPredelU);
                uint uCount = GetCountBlock();
                SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetCountRegistrGetRMS, uCount);
                SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetT_onFreqMeter, (byte)iRin);
                SendMsg((int)Messages.wm_ADC1, (int)Commands.cStart);
                SendMsg((int)Messages.wm_ADC1, (int)Commands.cStartGetRMS);
                SendMsg((int)Messages.wm_ADC1, (int)Commands.cStartCycleRMS);

                startTime_GetRMS = startTime_GetRMS_Tek = System.DateTime.Now;
            }
            else
            {
                ___Button___Старт_.Content = "Старт";
                boStopAX = true;

                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                        "АХ  СТОП накопления и размыкаем вых реле");
                }));

                // boStartAX is true only while a sweep runs. In that case the sweep is toggled off
                // and its threads stopped before ADC1 stops.
                if (boStartAX)
                {
                    AutoShot(null, null);
                    RequestStopThread();
                }

                SendMsg((int)Messages.wm_ADC1, (int)Commands.cStop, this);
                SendMsg((int)Messages.wm_ADC1, (int)Commands.cStopCycleRMS);
                ___AutoMashtab__Click(null, null);
            }

            ___Button___Shot_.IsEnabled = ___Button___AutoShot_.IsEnabled = boStart_Stop;
        }

        /// <summary>
        /// Requests one RMS reading. Clearing boAXReadyRead_Ampl keeps the reply from being taken
        /// as a sweep point.
        /// </summary>
        private void Shot(object sender, RoutedEventArgs e)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                    "АХ  запрос на данные однократно");
            }));

            boAXReadyRead_Ampl = false;
            SendMsg((int)Messages.wm_ADC1, (int)Commands.cGetRMSCount, 1u);
        }

        /// <summary>
        /// Toggles the sweep: each call flips boStart_StopAX, so a call while running stops the
        /// sweep and a call while stopped starts one. ReceiveMsg and DoAX call it to end a sweep,
        /// and call it once more to restart in scan mode. Starting picks a series, starts DoAX,
        /// configures the meter and generator, and only then sets boStartAX. Stopping halts the
        /// generator and meter and stops the threads.
        /// </summary>
        private void AutoShot(object sender, RoutedEventArgs e)
        {
            ___Button___Shot_.IsEnabled = boStart_StopAX;
            boStart = boStart_StopAX = !boStart_StopAX;
            cb_dB_V.IsEnabled = !boStart_StopAX;
            __btn3dB.IsEnabled = !boStart_StopAX;
            ___Button___Report.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_StopAX;
            btnStartStop.IsChecked = boStart_StopAX;

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                    string.Format("АХ  {1} {0}", DateTime.Now, boStart_StopAX ? "СТАРТ" : "СТОП"));
                // The progress bar spans dU1 to dU2, and ReceiveMsg moves it on each step.
                pbWork.Minimum = pbWork.Value = dU1;
                pbWork.Maximum = dU2;
            }));

            if (boStart_StopAX)
            {
                bIzmIn1 = 0;
                ___Button___Старт_.Content = "Стоп";
                GetDataTimeNumber();

                // In overlay mode the active series rotates through 1 to Count, and only the
                // chosen series is cleared. With 3 series it goes 1→2→3→1 across sweeps, so the
                // first sweep after construction uses 2. Without overlay, series 1 is reused and
                // all series are cleared.
                if (cb3Graph)
                {
                    if (bNumberActiveGraph >= mm.ModelAX.Series.Count)
                        bNumberActiveGraph = 1;
                    else
                        bNumberActiveGraph++;

                    ClearPointsGraphAX(bNumberActiveGraph);
                    SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                }
                else
                {
                    bNumberActiveGraph = 1;
                    ClearPointsAllGraphAX();
                    SetTitleActiveGraph(bNumberActiveGraph, "");
                }

                oxypGraphAX.RefreshPlot(true);

                // The frequency stays at dF for the whole sweep.
                dFtek = dF;
                boStopAX = false;
                ThreadAX = new Thread(DoAX);
                ThreadAX.Start();

                double dWaitConstSec = 5;
                DateTime dtStart = DateTime.Now;
                // Polls for up to 5 s for the thread to start, writing to the console on each
                // pass. On timeout it shows an error and falls through to the failure path below.
                while (!ThreadAX.IsAlive)
                {
                    if ((DateTime.Now - dtStart).TotalMilliseconds / 1000d > dWaitConstSec)
                    {
                        MessageBox.Show("Запуск процедуры измерения АХ не удался\nРаботоспособность программы не гарантируется",
                            "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                // boStartAX stays false during setup, so DoAX keeps resetting its watchdog until
                // the generator has been started at the end.
                if (ThreadAX.IsAlive)
                {
                    gr_parametrs.IsEnabled = false;
                    boStartAX = false;
                    boAXReadyRead_Ampl = false;
                    boAXReadySend_Gen = false;
                    ui32_GenSend = 0;
                    ui32_MultGet = 0;
                    ui32_MultSendGet = 0;

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                            "АХ  СТАРТ ");
                    }));

                    boFirst = true;

                    long lPribor = (long)Messages.wm_ADC1;
                    if (iCheckPribor <= 3) lPribor = (long)Messages.wm_ADC2;

                    if (mediator.boMakeZero)
                    {
                        uint uTime = 10000;
                        if (lPribor == (long)Messages.wm_ADC2) uTime = 30000;

                        if (MessageBoxEx.Show(string.Format("Произвести калибровку нуля?\n\nВремя калибровки ~{0} сек", uTime / 1000d),
                                "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            SendMsg(lPribor, (int)Commands.cMakeZero);
                            MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", uTime / 1000d),
                                "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, uTime, true);
                        }
                    }

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                            "АХ  СТАРТ измерителя");
                    }));

                    uint uCount = GetCountBlock();

                    // ADC1 (input 4) uses decimation 8 plus the RMS-mode settings. For ADC2,
                    // inputs 0 and 1 use decimation 250 with the filter on, and inputs 2 and 3 use
                    // decimation 8 with the default filter. Its cStart carries the input number
                    // and the range.
                    if (lPribor == (long)Messages.wm_ADC1)
                    {
                        SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetPeriodGetRMS, 100u);
                        byte bDecimation = 8;
                        SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetDecimation, bDecimation);

                        Dispatcher.Invoke(new Action(() =>
                        {
                            byte bPredel = iPredelU == 0 ? (byte)2 : iPredelU;
                            SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                                string.Format("Устанавливаем предел {0}", bPredel == 2 ? "HI" : "LO"));
                        }));

                        SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetPredelADC1, iPredelU == 0 ? (byte)2 : iPredelU);
                        SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetCountRegistrGetRMS, uCount);
                        SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetT_onFreqMeter, (byte)iRin);
                        SendMsg((int)Messages.wm_ADC1, (int)Commands.cStart);
                    }
                    else
                    {
                        switch (iCheckPribor)
                        {
                            case 0:
                            case 1:
                                SendMsg((int)Messages.wm_ADC2, (int)Commands.cSetDecimation, (byte)250);
                                SendMsg((int)Messages.wm_ADC2, (int)Commands.cSetFilter, Filter.On);
                                break;
                            case 2:
                            case 3:
                                SendMsg((int)Messages.wm_ADC2, (int)Commands.cSetDecimation, (byte)8);
                                SendMsg((int)Messages.wm_ADC2, (int)Commands.cSetFilter, default(Filter));
                                break;
                        }

                        SendMsg((int)Messages.wm_ADC2, (int)Commands.cStart, iCheckPribor,
                            iPredelU == 0 ? (byte)2 : iPredelU, default(Pribor_ADC2_AC_DC));
                        SendMsg((int)Messages.wm_ADC2, (int)Commands.cSetCountRegistrGetRMS, uCount);
                    }

                    // Requests single readings instead of a cycle, sets synchro 0 and clears the
                    // ADC1 buffer before the generator starts.
                    SendMsg(lPribor, (int)Commands.cStopCycleRMS);
                    SendMsg(lPribor, (int)Commands.cStartGetRMS);
                    SendMsg(lPribor, (int)Commands.cSetSynchro, (byte)0);
                    SendMsg((int)Messages.wm_ADC1, (int)Commands.cClearBuffer);

                    startTime_GetRMS = startTime_GetRMS_Tek = System.DateTime.Now;

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                            "АХ  СТАРТ generator");
                    }));

                    // The generator gets output relay iRout + 1, zero phase, frequency dFtek and
                    // voltage dU1, then starts. Frequency and voltage are sent once more after
                    // boStartAX is set.
                    SendMsg((int)Messages.wm_Generator, (int)Commands.cSetT_offGenerator, (byte)(iRout + 1));
                    dUout = dU1;
                    SendMsg((int)Messages.wm_Generator, (int)Commands.cSetPhaseGen, 0);
                    SendMsg((int)Messages.wm_Generator, (int)Commands.cSetFreqGen, dFtek);
                    SendMsg((int)Messages.wm_Generator, (int)Commands.cSetAmplGen, dUout);
                    SendMsg((int)Messages.wm_Generator, (int)Commands.cStart);

                    ui32_GenSend = 1;
                    ui32_MultSendGet = 0;
                    boAXReadySend_Gen = true;
                    boAXReadyRead_Ampl = false;

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                            "АХ начинаем ");
                    }));

                    boStartAX = true;
                    SendMsg((int)Messages.wm_Generator, (int)Commands.cSetFreqGen, dFtek);
                    SendMsg((int)Messages.wm_Generator, (int)Commands.cSetAmplGen, dUout);
                    return;
                }

                // Reached when the thread is not alive after the wait. The flags are set to
                // stopped, and AutoShot is called again so that it runs its stop path.
                boStartAX = false;
                boStopAX = true;

                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                        "АХ опрос не запустился");
                }));

                AutoShot(null, null);
                return;
            }

            // Stop path: stops the generator and the meter of the current input, re-enables the
            // parameters, stops the threads and fits the axes.
            boFirst = true;
            ___Button___Старт_.Content = "Старт";
            SendMsg((int)Messages.wm_Generator, (int)Commands.cStop);
            SendMsg(iCheckPribor == 4 ? (long)Messages.wm_ADC1 : (long)Messages.wm_ADC2, (int)Commands.cStop);
            boAXReadyRead_Ampl = false;
            gr_parametrs.IsEnabled = true;
            boStartAX = false;
            boStopAX = true;
            RequestStopThread();
            ___AutoMashtab__Click(null, null);
        }

        // число блоков накопления по времени измерения
        private uint GetCountBlock()
        {
            // Maps the measurement-time choice iTizm to a block count, and also stores the
            // matching time in dTizm: 0→4 (0.1), 1→8 (0.2), 2→24 (0.5), 3→48 (1), 4→96 (2). Any
            // other value returns 48 and leaves dTizm unchanged.
            uint uCount = 48;
            switch (iTizm)
            {
                case 0:
                    uCount = 4;
                    dTizm = 0.1;
                    break;
                case 1:
                    uCount = 8;
                    dTizm = 0.2;
                    break;
                case 2:
                    uCount = 24;
                    dTizm = 0.5;
                    break;
                case 3:
                    dTizm = 1;
                    uCount = 48;
                    break;
                case 4:
                    dTizm = 2;
                    uCount = 96;
                    break;
            }
            return uCount;
        }
        #endregion

        volatile bool boStartAX;
        #region AX
        /// <summary>
        /// These sizes set the test-signal array length in DoCalcSin.
        /// </summary>
        private int countBase, countMaxEl_1, countMaxEl_2;
  
        private volatile bool boStopAX = false;

        private Thread ThreadAX;
        #endregion

        /// <summary>
        /// Watchdog loop on ThreadAX that runs until boStopAX is set. While boStartAX is false it
        /// idles and keeps startTime_ current. During a sweep it sleeps in 20 ms slices and acts
        /// only once 5 s have passed since startTime_, which ReceiveMsg resets on each step and
        /// request. It then logs and sets the flags so that the skip branch is taken. That branch
        /// advances dUout by dUstep without a reading and ends the sweep past dU2, as ReceiveMsg
        /// does.
        /// </summary>
        public void DoAX()
        {
            double dWaitConstSec = 5;

            startTime_ = System.DateTime.Now;

            while (!boStopAX)
            {
                if (!boStartAX)
                {
                    startTime_ = System.DateTime.Now;
                    proc.ThreadSleep(20);
                }
                else
                {
                    if ( (DateTime.Now - startTime_).TotalMilliseconds / 1000d > dWaitConstSec)
                    {
                        
                        boAXReadySend_Gen = true;
                        boAXReadyRead_Ampl = false;
                        SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                            string.Format("прошло {0} сек ожидания, надо переснимать",  dWaitConstSec));                       
                    }
                    else
                    {
                        proc.ThreadSleep(20);
                        continue;
                    }

                    if (!boAXReadySend_Gen)
                    {
                        // ждём пока считается
                        proc.ThreadSleep(40);
                    }
                    else 
                        if (!boAXReadyRead_Ampl)
                    {
                        // Generator and UI state are changed on the UI thread. The return inside
                        // the lambda leaves only the lambda; past dU2 the loop then exits because
                        // boStopAX was set.
                        if (!Dispatcher.CheckAccess())
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {

                                boAXReadySend_Gen = false;                                
                                SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                                    String.Format("пропуск точки {0}", dUout));
                                dUout = dUout + dUstep;

                                if (dUout > dU2)
                                {
                                    // последняя точка
                                    AutoShot(null, null);
                                    boStopAX = true;
                                    if (cbGraph_Scan) AutoShot(null, null);
                                       
                                    return;
                                }

                                bIzmIn1 = 0;
                                SendMsg((int)Messages.wm_Generator, (int)Commands.cSetFreqGen, dFtek);
                                SendMsg((int)Messages.wm_Generator, (int)Commands.cSetAmplGen, dUout);

                                ui32_GenSend++;
                                startTime_ = System.DateTime.Now;
                                return;
                            }));
                        }
                        else
                        {
                            // The same skip step, for when this code already runs on the UI
                            // thread.
                            boAXReadySend_Gen = false;
                            SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                                    String.Format("пропуск точки {0}", dUout));


                            dUout = dUout  + dUstep;


                            if (dUout > dU2)
                            {
                                // последняя точка
                                AutoShot(null, null);
                                boStopAX = true;
                                if (cbGraph_Scan) AutoShot(null, null);

                                return;
                            }

                            bIzmIn1 = 0;
                            SendMsg((int)Messages.wm_Generator, (int)Commands.cSetFreqGen, dFtek);
                            SendMsg((int)Messages.wm_Generator, (int)Commands.cSetAmplGen, dUout);
                            ui32_GenSend++;
                            startTime_ = System.DateTime.Now;
                        }
                        
                      
                    }
                }
            }        
        
            
            SendMsg((int)Messages.wm_SelectFullWindow, (int)Commands.cRecord1DataExlRclbk,
                String.Format("Выход из DoАХ", dWaitConstSec));
        }
        /// <summary>
        /// Sets every stop flag. For each worker thread it then waits up to 100 ms, calls Abort and
        /// drops the reference. Runs when a sweep stops and through RequestStopAllThread.
        /// </summary>
        protected void RequestStopThread()
        {
            boStopAX = true;

            if (ThreadAX != null)
            {
                ThreadAX.Join(100);
                ThreadAX.Abort();
            }
            ThreadAX = null;

            boStopCalcSin = boStopCalcFFT = true;

            if (ThreadCalcSin != null)
            {
                ThreadCalcSin.Join(100);
                ThreadCalcSin.Abort();
            }
            ThreadCalcSin = null;

            if (ThreadCalcFFT != null)
            {
                ThreadCalcFFT.Join(100);
                ThreadCalcFFT.Abort();
            }
            ThreadCalcFFT = null;

        }

        public override void RequestStopAllThread()
        {
            RequestStopThread();            
        }

        /// <summary>
        /// Applies the manual axis limits. All four limits are freed and zoom is reset, then each
        /// ticked limit is set while unticked ones stay NaN.
        /// </summary>
        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            if (mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
            {
                mm.ModelAX.Axes[0].Maximum = double.NaN; // если NaN то авто мастабирован данными
                mm.ModelAX.Axes[0].Minimum = double.NaN;

                mm.ModelAX.Axes[1].Maximum = double.NaN; // если NaN то авто мастабирован данными
                mm.ModelAX.Axes[1].Minimum = double.NaN;
            }

            oxypGraphAX.ResetAllAxes();

            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphAX.ResetAllAxes();
            }
            else
            {
                if (mm != null && mm.ModelAX != null && mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
                {
                    if (cbYmax) mm.ModelAX.Axes[0].Maximum = dYmax;
                    if (cbYmin) mm.ModelAX.Axes[0].Minimum = dYmin;
                    if (cbXmax) mm.ModelAX.Axes[1].Maximum = dXmax;
                    if (cbXmin) mm.ModelAX.Axes[1].Minimum = dXmin;
                }
            }

            oxypGraphAX.RefreshPlot(true);
        }

    

        #region Свойства индивидуальные

        /// <summary>
        /// The selected input. Inputs 0–3 are read through ADC2 and input 4 through ADC1, and
        /// onIzmeritel maps the radio buttons to these numbers. The setter refreshes the scheme
        /// image.
        /// </summary>
        public byte iCheckPribor
        {
            get { return iCheckPribor_; }
            set
            {
                iCheckPribor_ = value;
                proc.UpdateDataFrameworkElement(image_shema);
            }
        }

        /// <summary>
        /// Each vErr setter shows or hides its error label. vErr is the combined flag that
        /// CheckErrorsParam computes.
        /// </summary>
        public Visibility vErr
        {
            get { return vErr_; }
            set
            {
                vErr_ = value;
                UpdateVisibleDataFrameworkElement(lbErr);
            }
        }
        public Visibility vErr1
        {
            get { return vErr1_; }
            set
            {
                vErr1_ = value;
                UpdateVisibleDataFrameworkElement(lbErr1);
            }
        }
        public Visibility vErr2
        {
            get { return vErr2_; }
            set
            {
                vErr2_ = value;
                UpdateVisibleDataFrameworkElement(lbErr2);
            }
        }
        public Visibility vErr3
        {
            get { return vErr3_; }
            set
            {
                vErr3_ = value;
                UpdateVisibleDataFrameworkElement(lbErr3);
            }
        }
        public Visibility vErr4
        {
            get { return vErr4_; }
            set
            {
                vErr4_ = value;
                UpdateVisibleDataFrameworkElement(lbErr4);
            }
        }
        public Visibility vErr5
        {
            get { return vErr5_; }
            set
            {
                vErr5_ = value;
                UpdateVisibleDataFrameworkElement(lbErr5);
            }
        }
        public Visibility vErr6
        {
            get { return vErr6_; }
            set
            {
                vErr6_ = value;
                UpdateVisibleDataFrameworkElement(lbErr6);
            }
        }
        public Visibility vErr7
        {
            get { return vErr7_; }
            set
            {
                vErr7_ = value;
                UpdateVisibleDataFrameworkElement(lbErr7);
            }
        }
        public Visibility vErr8
        {
            get { return vErr8_; }
            set
            {
                vErr8_ = value;
                UpdateVisibleDataFrameworkElement(lbErr8);
            }
        }
        public Visibility vErr9
        {
            get { return vErr9_; }
            set
            {
                vErr9_ = value;
                UpdateVisibleDataFrameworkElement(lbErr9);
            }
        }

        private byte iCheckPribor_;

        private Visibility vErr_, vErr1_, vErr2_, vErr3_, vErr4_,
            vErr5_, vErr6_, vErr7_, vErr8_, vErr9_;

        // проверка параметров и подсветка ошибочных
        public override bool CheckErrorsParam()
        {
            // Recomputes the error labels from the sweep limits and disables the start button
            // while any label is shown. Example: dU1 = 0, dU2 = 0.05 and dUstep = 0.1 set vErr8,
            // because the span is smaller than one step. vErr9 is not computed here and keeps its
            // last value. Returns true when no error is visible.
            base.CheckErrorsParam();

            vErr1 = (dU1 >= dU2) ? Visibility.Visible : Visibility.Collapsed;
            vErr3 = (dU1 > dU1max) ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = (dU1 < dU1min) ? Visibility.Visible : Visibility.Collapsed;

            vErr5 = (dU2 > dU1max) ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = (dU2 < dU1min) ? Visibility.Visible : Visibility.Collapsed;

            vErr6 = (dF > dF1max) ? Visibility.Visible : Visibility.Collapsed;
            vErr7 = (dF < dF1min) ? Visibility.Visible : Visibility.Collapsed;

            vErr8 = (Math.Abs(dU1 - dU2) < dUstep) ? Visibility.Visible : Visibility.Collapsed;

            vErr = ((vErr1 == Visibility.Visible) || (vErr2 == Visibility.Visible) || (vErr3 == Visibility.Visible) ||
                    (vErr4 == Visibility.Visible)
                    || (vErr5 == Visibility.Visible) || (vErr6 == Visibility.Visible) || (vErr7 == Visibility.Visible) ||
                    (vErr8 == Visibility.Visible)
                    || (vErr9 == Visibility.Visible)) ? Visibility.Visible : Visibility.Collapsed;

            if (btnStartStop != null)
            {
                btnStartStop.IsEnabled = vErr != Visibility.Visible;
            }

            return (vErr == Visibility.Collapsed);
        }

        #region Параметры рабочие
        /// <summary>
        /// Начальное напряжение
        /// </summary>
        public double dU1
        {
            // dU1, dU2, dF and dUstep each re-run CheckErrorsParam when set. dF has no text-box
            // refresh, so LoadXmlFileGraph refreshes tbF itself.
            get { return dU1_; }
            set
            {
                dU1_ = value;
                UpdateDataFrameworkElement(tbU1);
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Конечное напряжение
        /// </summary>
        public double dU2
        {
            get { return dU2_; }
            set
            {
                dU2_ = value;
                UpdateDataFrameworkElement(tbU2);
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Частота генератора
        /// </summary>
        public double dF
        {
            get { return dF_; }
            set
            {
                dF_ = value;
                CheckErrorsParam();
            }
        }

        /// <summary>
        /// Шаг по напряжению.
        /// </summary>
        public double dUstep
        {
            get { return dU_; }
            set
            {
                dU_ = value;UpdateDataFrameworkElement(tbU);
                CheckErrorsParam();
            }
        }
        public double dR1
        {
            get { return dR1_; }
            set
            {
                dR1_ = value;
                UpdateDataFrameworkElement(tbR1);
            }
        }
        public double dR2
        {
            get { return dR2_; }
            set
            {
                dR2_ = value;
                UpdateDataFrameworkElement(tbR2);
            }
        }

        public double dUadc2 { get; set; }

        public int iTizm
        {
            get { return iTizm_; }
            set
            {
                iTizm_ = value;
                UpdateDataFrameworkElement(cbT_Izm);
            }
        }

        public int iRin
        {
            get { return iRin_; }
            set
            {
                iRin_ = value;
                UpdateDataFrameworkElement(cbRin_Izm);
            }
        }

        public int iRout
        {
            get { return iRout_; }
            set
            {
                iRout_ = value;
                UpdateDataFrameworkElement(cbRout_Gen);
            }
        }

        public double dTizm { get; set; }

        public int iCk
        {
            get { return iCk_; }
            set
            {
                iCk_ = value;
                UpdateDataFrameworkElement(cbСкабеля);
            }
        }

        /// <summary>
        /// Frequency of the current sweep, copied from dF by AutoShot.
        /// </summary>
        public double dFtek
        {
            get { return dFtek_; }
            set
            {
                dFtek_ = value;
                UpdateDataFrameworkElement(tbFtek);
            }
        }

        public double dAtek
        {
            get { return dAtek_; }
            set
            {
                dAtek_ = value;
                UpdateDataFrameworkElement(tbAtek);
            }
        }

        /// <summary>
        /// Generator voltage of the current step. ReceiveMsg and DoAX advance it, and AutoShot
        /// resets it to dU1.
        /// </summary>
        public double dUout
        {
            get { return dUout_; }
            set
            {
                dUout_ = value;
                UpdateDataFrameworkElement(tbUout);
            }
        }

        /// <summary>
        /// The band values come from OnAnnotation in X-axis units. double.MinValue means there is
        /// no band.
        /// </summary>
        public double dFpolosa_Central
        {
            get { return dFpolosa_Central_; }
            set
            {
                dFpolosa_Central_ = value;
                UpdateDataFrameworkElement(tbFpolosa_Central);
            }
        }

        public double dFpolosa_Left
        {
            get { return dFpolosa_Left_; }
            set
            {
                dFpolosa_Left_ = value;
                UpdateDataFrameworkElement(tbFpolosa_Left);
            }
        }

        public double dFpolosa_Right
        {
            get { return dFpolosa_Right_; }
            set
            {
                dFpolosa_Right_ = value;
                UpdateDataFrameworkElement(tbFpolosa_Right);
            }
        }

        public double dFpolosa
        {
            get { return dFpolosa_; }
            set
            {
                dFpolosa_ = value;
                UpdateDataFrameworkElement(tbFpolosa);
            }
        }

        /// <summary>
        /// Range code: 0 automatic, 1 Lo, 2 Hi, 3 Mid. The setter checks the matching button
        /// through onPredelU().
        /// </summary>
        public byte iPredelU
        {
            get { return iPredelU_; }
            set
            {
                iPredelU_ = value;
                onPredelU();
            }
        }

        /// <summary>
        /// Static amplitude of the first sine in DoCalcSin.
        /// </summary>
        public static double dTpause { get; set; }

        public bool cb3Graph
        {
            get { return cb3Graph_; }
            set
            {
                cb3Graph_ = value;
                UpdateDataFrameworkElement(cb_Nalogenie);
            }
        }

        public bool cbGraph_Scan
        {
            get { return cbGraph_Scan_; }
            set
            {
                cbGraph_Scan_ = value;
                UpdateDataFrameworkElement(cb_Scan);
            }
        }

        /// <summary>
        /// True plots readings in the measured unit (В or А), and false plots them in dB.
        /// AddPointToGraphAX and SaveXmlFileGraph convert according to this flag.
        /// </summary>
        public bool cbGraph_dB_V
        {
            get { return cbGraph_DBV; }
            set
            {
                cbGraph_DBV = value;
                UpdateDataFrameworkElement(cb_dB_V);
            }
        }

        public double dС_cable
        {
            get { return dС_cable_; }
            set
            {
                dС_cable_ = value;
                UpdateDataFrameworkElement(tbС_cable);
            }
        }

        public bool cbKompensacia
        {
            get { return cbKompensacia_; }
            set
            {
                cbKompensacia_ = value;
                UpdateDataFrameworkElement(cb_Kompensacia);
            }
        }

        /// <summary>
        /// Manual axis limits. Their backing fields are static, so every AX instance shares the
        /// values, while the "Used" flags belong to each instance.
        /// </summary>
        public double dXmin
        {
            get { return dXmin_; }
            set
            {
                dXmin_ = value;
                UpdateDataFrameworkElement(minX);
            }
        }

        public double dXmax
        {
            get { return dXmax_; }
            set
            {
                dXmax_ = value;
                UpdateDataFrameworkElement(maxX);
            }
        }

        public double dYmin
        {
            get { return dYmin_; }
            set
            {
                dYmin_ = value;
                UpdateDataFrameworkElement(minY);
            }
        }

        public double dYmax
        {
            get { return dYmax_; }
            set
            {
                dYmax_ = value;
                UpdateDataFrameworkElement(maxY);
            }
        }

        public bool cbXmin
        {
            get { return cbXmin_; }
            set
            {
                cbXmin_ = value;
                UpdateDataFrameworkElement(cb_minX);
            }
        }

        public bool cbXmax
        {
            get { return cbXmax_; }
            set
            {
                cbXmax_ = value;
                UpdateDataFrameworkElement(cb_maxX);
            }
        }

        public bool cbYmin
        {
            get { return cbYmin_; }
            set
            {
                cbYmin_ = value;
                UpdateDataFrameworkElement(cb_minY);
            }
        }

        public bool cbYmax
        {
            get { return cbYmax_; }
            set
            {
                cbYmax_ = value;
                UpdateDataFrameworkElement(cb_maxY);
            }
        }
        #endregion
        #endregion

        private byte iPredelU_, iCount20;
        private bool cb3Graph_, cbGraph_Scan_, cbGraph_DBV, cbKompensacia_;
        private double dU1_, dU2_, dF_, dU_, dR1_, dR2_;

        private int iTizm_, iRin_, iRout_, iCk_;
        private double dFtek_, dAtek_, dUout_;
        private double dFpolosa_Central_, dFpolosa_Left_, dFpolosa_Right_, dFpolosa_;
        private double Ampl;
        // Получение СКЗ определённой командой за определённое число выборок
        private byte bIzmIn1;
        /// <summary>
        /// One extra reading per point (see the repeat in ReceiveMsg).
        /// </summary>
        private const byte countIzm1 = 1;
        private double dС_cable_;
        private static double dXmin_, dXmax_, dYmin_, dYmax_;
        private bool cbXmin_, cbXmax_, cbYmin_, cbYmax_;
        private ViewModelAX mm;
        private DateTime startTime_;
        /// <summary>
        /// Invariant culture for writing and parsing the XML numbers, so a file reads back the same
        /// way on any locale.
        /// </summary>
        private readonly System.Globalization.CultureInfo Ci;
        /// <summary>
        /// True only during AfterLoadXmlFileGraph's call to onSetIzmeritel. It stops Axe_dB_V_Title
        /// from clearing the loaded points and makes SetTextForPredel keep the loaded range.
        /// </summary>
        private bool boLoad;
        private bool boFirst;
        private double[] arr2;

        /// <summary>
        /// Chooses the marker side for the next 3 dB click. It starts true, so the first click
        /// flips it to false and places the marker 3 above the minimum.
        /// </summary>
        bool  bo3db;
        /// <summary>
        /// Places the marker 3 dB from an extreme of the active series and recomputes the band. In
        /// dB mode the shift is a plain ±3; a maximum of -2 gives -5. In volt mode the extreme
        /// passes through proc.ConvertVTodB with 6, is shifted by 3, and goes through it again with
        /// 106. Exceptions are caught and leave the marker unchanged.
        /// </summary>
        private void _3dB_Click(object sender, RoutedEventArgs e)
        {
            bo3db = !bo3db;

            if (mm != null && mm.ModelAX != null && mm.ModelAX.Series != null && mm.ModelAX.Series.Count > 0)
            {
                try
                {
                    double a1 = 0d;
                    double a2 = 0d;

                    LineSeries _ls1 = (LineSeries)mm.ModelAX.Series[0];

                    // выбираем первый с данными и отображением
                    foreach (var a in mm.ModelAX.Series)
                    {
                        _ls1 = (LineSeries)a;
                        if ((_ls1.Points.Count > 0) && (_ls1.Title != string.Empty)) break;
                    }

                    if ((_ls1.Points.Count > 0) && (mm.ModelAX.Axes.Count > 1))
                    {
                        a2 = a1 = _ls1.Points[0].Y;

                        for (int i = 1; i < _ls1.Points.Count; i++)
                        {
                            if (_ls1.Points[i].Y >= a1) a1 = _ls1.Points[i].Y;
                            if (_ls1.Points[i].Y <= a2) a2 = _ls1.Points[i].Y;
                        }

                        double d1 = 0d;
                        if (bo3db)
                        {
                            if (cbGraph_dB_V)
                                d1 = proc.ConvertVTodB(proc.ConvertVTodB(a1, 6, dR1, dUstep, dR2) - 3, 106, dR1, dUstep, dR2);
                            else
                                d1 = a1 - 3;
                        }
                        else
                        {
                            if (cbGraph_dB_V)
                                d1 = proc.ConvertVTodB(proc.ConvertVTodB(a2, 6, dR1, dUstep, dR2) + 3, 106, dR1, dUstep, dR2);
                            else
                                d1 = a2 + 3;
                        }

                        ((LineAnnotation)mm.ModelAX.Annotations[0]).Y = d1;

                        mm.ModelAX.Annotations[0].Text = ((LineAnnotation)mm.ModelAX.Annotations[0]).Y.ToString("0.00 " + mm.ModelAX.Axes[0].Title);

                        OnAnnotation(null, null);

                        oxypGraphAX.RefreshPlot(false);
                    }
                }
                catch (Exception) { }

            }

        }



        #region Загрузка и просмотр графиков формата ax

        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // The default folder is the Personal folder plus MainDir. It is replaced by the folder
            // of the last used file when one is stored.
            string stFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            // Collapses the doubled backslashes that the join can produce.
            stFolder = stFolder.Replace(@"\\", @"\");
            string st1 = "RETOM_HF64_graph." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_AX;

            // последний файл и его каталог из настроек
            string stFilenameGraphAX = (string)proc.GetReesterData((byte)RDGeneralPar.RGP_AX_LastFilenameGraphAX);
            if (!string.IsNullOrEmpty(stFilenameGraphAX))
            {
                string fname = proc.GetFileName(stFilenameGraphAX);
                if (!string.IsNullOrEmpty(fname)) st1 = fname;

                string folder = proc.GetDirectoryName(stFilenameGraphAX);
                if (!string.IsNullOrEmpty(folder)) stFolder = folder;
            }

            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog { DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_AX, Filter = String.Format(RetomHF64_HAND.Properties.Resources.strFilter_AX, RetomHF64_HAND.Properties.Resources.strFilter_Ext_AX), FileName = st1, InitialDirectory = stFolder };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                if (dlg.FileName != "")
                {
                    proc.SetReesterData((byte)RDGeneralPar.RGP_AX_LastFilenameGraphAX, dlg.FileName);

                    // boLoadRestore = false makes the load take the series data and the test
                    // details as well as the settings.
                    boLoadRestore = false;
                    LoadXmlFileGraph(dlg.FileName);
                    AfterLoadXmlFileGraph();
                }
        }

        /// <summary>
        /// After a load: recomputes the band for the loaded marker and re-selects the input buttons
        /// with boLoad set, so the points and range survive. Then applies the loaded axis limits,
        /// or autoscales when none is ticked.
        /// </summary>
        public override bool AfterLoadXmlFileGraph()
        {
            base.AfterLoadXmlFileGraph();

            OnAnnotation(null, null);
            
            boLoad = true;
            onSetIzmeritel();
            boLoad = false;
            
             if (mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
            {
                mm.ModelAX.Axes[0].Maximum = double.NaN; // если NaN то авто мастабирован данными
                mm.ModelAX.Axes[0].Minimum = double.NaN;

                mm.ModelAX.Axes[1].Maximum = double.NaN; // если NaN то авто мастабирован данными
                mm.ModelAX.Axes[1].Minimum = double.NaN;
            }

            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                oxypGraphAX.ResetAllAxes();
            }
            else
            {
                if (mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
                {
                    if (cbYmax) mm.ModelAX.Axes[0].Maximum = dYmax;
                    if (cbYmin) mm.ModelAX.Axes[0].Minimum = dYmin;
                    if (cbXmax) mm.ModelAX.Axes[1].Maximum = dXmax;
                    if (cbXmin) mm.ModelAX.Axes[1].Minimum = dXmin;
                }
            }


            oxypGraphAX.RefreshPlot(true);

            return true;

        }
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // The default name is RETOM_HF64_graph_ followed by day, month and year separated by
            // dots. The chosen path is stored for the next dialog.
            string stFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + RetomHF64_HAND.Properties.Resources.MainDir;
            stFolder = stFolder.Replace(@"\\", @"\");

            // последний файл и его каталог из настроек
            string stFilenameGraphAX = (string)proc.GetReesterData((byte)RDGeneralPar.RGP_AX_LastFilenameGraphAX);
            if (!string.IsNullOrEmpty(stFilenameGraphAX))
            {
                string folder = proc.GetDirectoryName(stFilenameGraphAX);
                if (!string.IsNullOrEmpty(folder)) stFolder = folder;
            }

            proc.CheckCreateDirectory(stFolder);
            DateTime dtNow = DateTime.Now;
            int iyNow = dtNow.Year, idNow = dtNow.Day, imNow = dtNow.Month;

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog
            {
                DefaultExt = RetomHF64_HAND.Properties.Resources.strFilter_Ext_AX,
                Filter = String.Format(RetomHF64_HAND.Properties.Resources.strFilter_AX, RetomHF64_HAND.Properties.Resources.strFilter_Ext_AX),
                FileName = "RETOM_HF64_graph_" + idNow + "." + imNow + "." + iyNow + "." + RetomHF64_HAND.Properties.Resources.strFilter_Ext_AX,
                InitialDirectory = stFolder
            };

            if ((dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) && (dlg.FileName != ""))
            {
                proc.SetReesterData((byte)RDGeneralPar.RGP_AX_LastFilenameGraphAX, dlg.FileName);

                boLoadRestore = false;
                SaveXmlFileGraph(dlg.FileName);
            }
        }

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // A null path skips saving. Otherwise the plot is saved as PNG and its folder is
            // opened.
            string stPath = proc.GetFilename((byte)RDGeneralPar.RGP_AX_LastFilenameGraphAXpicture,
                ".png files|*.png", "png", true);
            if (stPath != null)
            {
                oxypGraphAX.SaveBitmap(stPath);
                proc.OpenContainingFolder(stPath);
            }
        }
        #endregion
       

        #region общая часть графиков формата ax
        public override bool CheckProgStart()
        {
            // The window works only with program type 7, matching the checks in the constructor
            // and ReceiveMsg.
            return proc.iTypeStartProg == 7;
        }

        private void CheckPredel()
        {
            // Runs the driver's three range checks and sets boPredel for the current input. Input
            // 3 uses the HF voltage check, 4 the ADC1 check and 0 the LF voltage check; inputs 1
            // and 2 are always false. Without a driver or its parameters, every check stays false.
            // When the middle range is unavailable, a selected Mid (3) falls back to Hi (2).
            bool ADC1_3Predel = false;
            bool ADC2_3Predel_Uнч = false;
            bool ADC2_2Predel_Uвч = false;

            if (drv != null)
            {
                RetomInformation RI = ((CDrvRetom)drv).GetRI();
                RetomHF64_Parameters rp = ((CDrvRetom)drv)._RetomHF64_Parameters_;

                if (rp != null)
                {
               
                        ADC1_3Predel = rp.ChecADC1_3Predel(RI);
                        ADC2_3Predel_Uнч = rp.ChecADC2_3Predel_Uнч(RI);
                        ADC2_2Predel_Uвч = rp.ChecADC2_2Predel_Uвч(RI);
              
                }
            }


            Dispatcher.Invoke(new Action(() =>
            {
                switch (iCheckPribor)
                {
                    case 3:
                        boPredel = ADC2_2Predel_Uвч;
                        break;
                    case 4:
                        boPredel = ADC1_3Predel;
                        break;
                    case 0:
                        boPredel = ADC2_3Predel_Uнч;
                        break;
                    case 1:
                        boPredel = false;
                        break;
                    case 2:
                        boPredel = false;
                        break;
                }

                if ((boPredel == false) && (iPredelU == 3))
                    iPredelU = 2;
            }));

        }       
        #region Доп. методы
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // Writes a RETOM-HF64 root containing Info (time and assembly version), then the base
            // parameters. Next comes Parametrs, holding the window limits plus Pribors, Generator,
            // Izmeritel and Zatuh, and finally Data_Graph_AX. Numbers are written with Ci. Any
            // exception shows the error and returns false.
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool bRez = true;

            try
            {
                XmlTextWriter xmlwriter = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
                xmlwriter.Formatting = Formatting.Indented;
                xmlwriter.WriteStartDocument();
                xmlwriter.WriteStartElement("RETOM-HF64");

                xmlwriter.WriteStartElement("Info");
                xmlwriter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                xmlwriter.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                xmlwriter.WriteEndElement();

                base.WriteParametrs_RETOM(xmlwriter);

                xmlwriter.WriteStartElement("Parametrs");
                xmlwriter.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                xmlwriter.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));


                xmlwriter.WriteAttributeString("Type_Graph", cbGraph_dB_V.ToString(Ci));

                xmlwriter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                xmlwriter.WriteAttributeString("Graph_Kompensacia", cbKompensacia.ToString(Ci));

                xmlwriter.WriteStartElement("Window_Graph_MinX");
                xmlwriter.WriteAttributeString("Value", dXmin.ToString(Ci));
                xmlwriter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                xmlwriter.WriteEndElement();

                xmlwriter.WriteStartElement("Window_Graph_MinY");
                xmlwriter.WriteAttributeString("Value", dYmin.ToString(Ci));
                xmlwriter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                xmlwriter.WriteEndElement();

                xmlwriter.WriteStartElement("Window_Graph_MaxX");
                xmlwriter.WriteAttributeString("Value", dXmax.ToString(Ci));
                xmlwriter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                xmlwriter.WriteEndElement();

                xmlwriter.WriteStartElement("Window_Graph_MaxY");
                xmlwriter.WriteAttributeString("Value", dYmax.ToString(Ci));
                xmlwriter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                xmlwriter.WriteEndElement();

                xmlwriter.WriteComment("Пара приборов");
                xmlwriter.WriteStartElement("Pribors");
                xmlwriter.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                xmlwriter.WriteEndElement();

                xmlwriter.WriteComment("Данные генератора");
                xmlwriter.WriteStartElement("Generator");
                xmlwriter.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                xmlwriter.WriteAttributeString("U1", dU1.ToString(Ci));
                xmlwriter.WriteAttributeString("U2", dU2.ToString(Ci));
                xmlwriter.WriteAttributeString("Fstep", dF.ToString(Ci));
                xmlwriter.WriteAttributeString("U", dUstep.ToString(Ci));
                xmlwriter.WriteEndElement();

                xmlwriter.WriteComment("Данные измерителя");
                xmlwriter.WriteStartElement("Izmeritel");
                xmlwriter.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                xmlwriter.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                xmlwriter.WriteAttributeString("iCk", iCk.ToString(Ci));
                xmlwriter.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                xmlwriter.WriteEndElement();

                xmlwriter.WriteComment("Данные для расчёта затухания");
                xmlwriter.WriteStartElement("Zatuh");
                xmlwriter.WriteAttributeString("R1", dR1.ToString(Ci));
                xmlwriter.WriteAttributeString("R2", dR2.ToString(Ci));
                xmlwriter.WriteEndElement();

                xmlwriter.WriteEndElement();

                xmlwriter.WriteComment("Данные графиков");
                xmlwriter.WriteStartElement("Data_Graph_AX");


                // With boLoadRestore set, only the settings are stored and Data_Graph_AX stays
                // empty.
                if (!boLoadRestore)
                {

                    if (mm != null && mm.ModelAX != null && mm.ModelAX.Series != null && mm.ModelAX.Series.Count > 0)
                    {
                        try
                        {
                            if ((mm.ModelAX.Annotations != null) && (mm.ModelAX.Annotations.Count > 0))
                                xmlwriter.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation)mm.ModelAX.Annotations[0]).Y.ToString(Ci));

                            xmlwriter.WriteAttributeString("Count_Graph", mm.ModelAX.Series.Count.ToString(Ci));

                            for (int i = 0; i < mm.ModelAX.Series.Count; i++)
                            {
                                xmlwriter.WriteComment("Данные " + i.ToString(Ci) + " графика");
                                xmlwriter.WriteStartElement("Data_Graph");

                                LineSeries ls1 = (LineSeries)mm.ModelAX.Series[i];

                                xmlwriter.WriteAttributeString("N", i.ToString(Ci));
                                xmlwriter.WriteAttributeString("Count_Points", ls1.Points.Count.ToString(Ci));
                                xmlwriter.WriteAttributeString("Title", ls1.Title);

                                if (ls1.Points.Count > 0 && mm.ModelAX.Axes.Count > 1)
                                {
                                    for (int z = 0; z < ls1.Points.Count; z++)
                                    {
                                        xmlwriter.WriteStartElement("Point");
                                        xmlwriter.WriteAttributeString("GR", i.ToString(Ci));
                                        xmlwriter.WriteAttributeString("N", z.ToString(Ci));
                                        xmlwriter.WriteAttributeString("X", ls1.Points[z].X.ToString(Ci));
                                        // In dB mode, Y passes through proc.ConvertVTodB with 106
                                        // before it is written. Loading in dB mode passes the
                                        // stored value through with 6 inside AddPointToGraphAX.
                                        double A = ls1.Points[z].Y;
                                        if (!cbGraph_dB_V)
                                            A = proc.ConvertVTodB(A, 106, dR1, dUstep, dR2);
                                        xmlwriter.WriteAttributeString("Y", A.ToString(Ci));
                                        xmlwriter.WriteEndElement();
                                    }

                                }
                                xmlwriter.WriteEndElement();
                            }
                        }
                        catch (Exception) { }
                    }
                }
                xmlwriter.WriteEndElement();

                xmlwriter.WriteEndElement();

                xmlwriter.WriteEndDocument();
                xmlwriter.Flush();
                xmlwriter.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("запись графика АХ  " + ex.ToString());
                bRez = false;
                MessageBox.Show("Не удалось произвести запись графика АХ РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return bRez;
        }
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            // Reads the file element by element and applies each value through its property, so
            // setters refresh the UI and re-check errors. Saved files put Parametrs before
            // Data_Graph_AX, so the dB or volt mode is set before points are added and converted.
            // Missing or unparsable attributes leave the current value. With boLoadRestore, only
            // settings are applied. CheckPredel runs at the end.
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile)) return false;
            bool bRez = true;

            try
            {
                double d1;
                int iVal;
                bool _b_;

                XmlTextReader xmlreader = new XmlTextReader(xmlfile);
                // Turns DTD processing off for the input file.
                xmlreader.DtdProcessing = DtdProcessing.Prohibit;
                while (!xmlreader.EOF)
                {
                    xmlreader.Read();
                    if (xmlreader.NodeType == XmlNodeType.Element)
                    {
                        switch (xmlreader.Name)
                        {
                            case "Info":
                                string soft = xmlreader.GetAttribute("SoftwareVersion");

                                // A different assembly version asks whether to continue, with Yes
                                // as the default. No closes the reader and returns false.
                                if ((Assembly.GetExecutingAssembly().GetName().Version.ToString()) != soft)
                                {
                                    if (MessageBoxEx.Show(
                                            "Версия файла графика АХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                            "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes) ==
                                        MessageBoxResult.No)
                                    {
                                        xmlreader.Close();
                                        return false;
                                    }
                                }
                                break;
                            case "Parametrs":

                                _b_ = false;
                                if (bool.TryParse(xmlreader.GetAttribute("Type_Graph"), out _b_))
                                {
                                    // Applying the unit clears all series (boLoad is false here).
                                    // The data section refills them afterwards.
                                    cbGraph_dB_V = _b_;
                                    if (cbGraph_dB_V)
                                        cb_dB_V_Checked(null, null);
                                    else
                                        cb_dB_V_Unchecked(null, null);
                                }
                                _b_ = false;
                                if (bool.TryParse(xmlreader.GetAttribute("Graph_Nalogenie"), out _b_))
                                {
                                    cb3Graph = _b_;
                                }

                                _b_ = false;
                                if (bool.TryParse(xmlreader.GetAttribute("Graph_Kompensacia"), out _b_))
                                {
                                    cbKompensacia = _b_;
                                }

                                // A restore stops here, keeping the current test number and date.
                                if (boLoadRestore)
                                    break;

                                if (int.TryParse(xmlreader.GetAttribute("NumberRetomProv"),
                                    System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                    NumberRetomProv = iVal;

                                DateTime DT;
                                if (!DateTime.TryParse(xmlreader.GetAttribute("DateTimeProv"), Ci, System.Globalization.DateTimeStyles.None, out DT)) break;
                                DateTimeProv = DT;
                                break;
                            case "Window_Graph_MinX":
                                if (double.TryParse(xmlreader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dXmin = d1;
                                _b_ = false;
                                if (!bool.TryParse(xmlreader.GetAttribute("Used"), out _b_)) break;
                                cbXmin = _b_;
                                break;
                            case "Window_Graph_MinY":
                                if (double.TryParse(xmlreader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dYmin = d1;
                                _b_ = false;
                                if (!bool.TryParse(xmlreader.GetAttribute("Used"), out _b_)) break;
                                cbYmin = _b_;
                                break;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(xmlreader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dXmax = d1;
                                _b_ = false;
                                if (!bool.TryParse(xmlreader.GetAttribute("Used"), out _b_)) break;
                                cbXmax = _b_;
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(xmlreader.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dYmax = d1;
                                _b_ = false;
                                if (!bool.TryParse(xmlreader.GetAttribute("Used"), out _b_)) break;
                                cbYmax = _b_;
                                break;
                            case "Generator":
                                if (int.TryParse(xmlreader.GetAttribute("Rout_gen"), System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                    iRout = iVal;
                                if (double.TryParse(xmlreader.GetAttribute("U1"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dU1 = d1;
                                if (double.TryParse(xmlreader.GetAttribute("U2"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dU2 = d1;
                                if (double.TryParse(xmlreader.GetAttribute("Fstep"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                {
                                    dF = d1; UpdateDataFrameworkElement(tbF);
                                }
                                if (double.TryParse(xmlreader.GetAttribute("U"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dUstep = d1;
                                break;
                            case "Izmeritel":
                                if (int.TryParse(xmlreader.GetAttribute("Rin_izm"), System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                    iRin = iVal;
                                if (int.TryParse(xmlreader.GetAttribute("Predel"), System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                    iPredelU = (byte)iVal;
                                if (int.TryParse(xmlreader.GetAttribute("Tizm"), System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                    iTizm = iVal;
                                if (int.TryParse(xmlreader.GetAttribute("iCk"), System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                    iCk = iVal;

                                break;
                            case "Zatuh":
                                if (double.TryParse(xmlreader.GetAttribute("R1"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dR1 = d1;
                                if (double.TryParse(xmlreader.GetAttribute("R2"), System.Globalization.NumberStyles.Number, Ci, out d1))
                                    dR2 = d1;
                                break;
                            case "Pribors":
                                if (int.TryParse(xmlreader.GetAttribute("In"), System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                    iCheckPribor = (byte)iVal;
                                break;
                            case "Data_Graph_AX":
                                if (boLoadRestore)
                                    break; 
                                int dg = 0;

                                // The marker Y and its label are restored before the series.
                                if (double.TryParse(xmlreader.GetAttribute("Marker_Horizontal_1"),
                                    System.Globalization.NumberStyles.Number, Ci, out d1))
                                {
                                    if ((mm != null) && (mm.ModelAX != null) && (mm.ModelAX.Annotations != null) && (mm.ModelAX.Annotations.Count > 0))
                                    {
                                        ((LineAnnotation)mm.ModelAX.Annotations[0]).Y = d1;
 
                                        mm.ModelAX.Annotations[0].Text = ((LineAnnotation)mm.ModelAX.Annotations[0]).Y.ToString("0.00 " + mm.ModelAX.Axes[0].Title);
                                    }
                                }

                                if (int.TryParse(xmlreader.GetAttribute("Count_Graph"),
                                    System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                    dg = iVal;

                                // A missing graph count, or one below 1, skips the data section.
                                if (dg < 1) break;

                                // Reads Data_Graph children until the closing Data_Graph_AX tag or
                                // a foreign element. Whitespace nodes match neither check and are
                                // passed over.
                                while (xmlreader.Read())
                                {
                                    if (xmlreader.NodeType == XmlNodeType.EndElement)
                                        break;

                                    if (xmlreader.NodeType == XmlNodeType.Element)
                                    {
                                        if (xmlreader.Name != "Data_Graph")
                                            break;

                                        int _dg = 0;
                                        int _np = 0;
                                        string _title = string.Empty;

                                        if (int.TryParse(xmlreader.GetAttribute("N"), System.Globalization.NumberStyles.Integer, Ci,
                                            out iVal))
                                            _dg = iVal;

                                        // An index outside the plot's series ends the data read. A
                                        // valid series is cleared before its points are added.
                                        if (mm == null || mm.ModelAX == null || mm.ModelAX.Series == null 
                                            || mm.ModelAX.Series.Count <= _dg) break;

                                        LineSeries ls1 = (LineSeries) mm.ModelAX.Series[_dg];

                                        _title = xmlreader.GetAttribute("Title");
                                        if (_title == null) _title = string.Empty;
                                        ls1.Title = _title;

                                        ls1.Points.Clear();

                                        if (int.TryParse(xmlreader.GetAttribute("Count_Points"),
                                            System.Globalization.NumberStyles.Integer, Ci, out iVal))
                                            _np = iVal;

                                        // An empty series stays cleared, and the next Data_Graph
                                        // is read on the next pass.
                                        if (_np < 1) continue;

                                        while (xmlreader.Read())
                                        {
                                            if (xmlreader.NodeType == XmlNodeType.EndElement) break;
                                            if (xmlreader.NodeType == XmlNodeType.Element)
                                            {
                                                if (xmlreader.Name != "Point") break;

                                                // A point with an unparsable X or Y is skipped.
                                                if (!proc.ReadDoubleTryParse(xmlreader, "X", out d1)) continue;

                                                double X = d1;
                                                if (!proc.ReadDoubleTryParse(xmlreader, "Y", out d1)) continue;

                                                double Y = d1;

                                                // _dg + 1 is passed because AddPointToGraphAX takes
                                                // 1-based numbers.
                                                AddPointToGraphAX(_dg + 1, X, Y);
                                            }
                                        }
                                    }
                                }
                                break;
                        }                       
                    }
                }

                xmlreader.Close();

                CheckPredel();
            }
            catch (Exception ex)
            {
                Console.WriteLine("загрузка графика АХ  " + ex.ToString());
                bRez = false;
                MessageBox.Show("Не удалось произвести загрузку графика АХ РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return bRez;
        }
        /// <summary>Устанавливаем и запрещаем пределы в зависимости от измерителя</summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            // устанавливаем текст и видимость кнопок-переключателей пределов
            bool ADC1_3Predel = false;
            bool ADC2_3Predel_Uнч = false;
            bool ADC2_2Predel_Uвч = false;

            if (drv != null)
            {
                RetomInformation RI = ((CDrvRetom)drv).GetRI();

                RetomHF64_Parameters rp = ((CDrvRetom)drv)._RetomHF64_Parameters_;

                if (rp != null)
                {
              
                        ADC1_3Predel = rp.ChecADC1_3Predel(RI);
                        ADC2_3Predel_Uнч = rp.ChecADC2_3Predel_Uнч(RI);
                        ADC2_2Predel_Uвч = rp.ChecADC2_2Predel_Uвч(RI);
               
                }
            }
            // Sets captions and visibility of the range buttons for each input. Inputs 0 (3/30/300
            // В) and 4 (1/10/100 В) show Mid only when the driver reports it. Input 3 never shows
            // Mid, and its other buttons appear only when its check passes. Input 2 shows 100 мА
            // and 1 А without Mid. Input 1 hides every range button.
            switch (iPribor)
            {
                case 0:
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;

                    if (ADC2_3Predel_Uнч)
                    {
                        MidPredel.IsEnabled = true;
                        MidPredel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        MidPredel.IsEnabled = false;
                        MidPredel.Visibility = Visibility.Collapsed;
                    }

                    LoPredel.Content = "  3 В  ";
                    MidPredel.Content = " 30 В ";
                    HiPredel.Content = " 300 В ";

                    break;
                case 2:
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;

                    MidPredel.IsEnabled = false;
                    MidPredel.Visibility = Visibility.Collapsed;

                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 1:
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;

                    MidPredel.IsEnabled = false;
                    MidPredel.Visibility = Visibility.Collapsed;

                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 4:
                    AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;

                    if (ADC1_3Predel)
                    {
                        MidPredel.IsEnabled = true;
                        MidPredel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        MidPredel.IsEnabled = false;
                        MidPredel.Visibility = Visibility.Collapsed;
                    }

                    LoPredel.Content = "  1 В  ";
                    MidPredel.Content = " 10 В ";
                    HiPredel.Content = " 100 В ";
                    break;
                case 3:
                    MidPredel.IsEnabled = false;
                    MidPredel.Visibility = Visibility.Collapsed;
                    if (ADC2_2Predel_Uвч)
                    {
                        AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                        AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
                        LoPredel.Content = "  1 В  ";
                        MidPredel.Content = " 10 В ";
                        HiPredel.Content = " 15 В ";

                    }
                    else
                    {
                        AutoPredel.IsEnabled = LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                        AutoPredel.Visibility = LoPredel.Visibility = HiPredel.Visibility = Visibility.Collapsed;
                        LoPredel.Content = "  1 В  ";
                        MidPredel.Content = " 10 В ";
                        HiPredel.Content = " 10 В ";
                    }
                    break;


            }
           
            // Outside a file load, every input change resets the range to Hi (2). During a load,
            // the loaded range is kept and only checked against the hardware.
            if (boLoad)
                CheckPredel();
            else iPredelU = 2;


            // Current inputs 1 and 2 force the measured-unit plot and lock the checkbox. Inputs 0,
            // 3 and 4 allow dB.
            switch (iCheckPribor)
            {
                case 0:
                case 3:
                case 4:
                    cb_dB_V.IsEnabled = true;
                    break;
                case 1:
                case 2:
                    cbGraph_dB_V = true;
                    cb_dB_V.IsEnabled = false;
                    break;
            }

            switch (iCheckPribor)
            {
                case 0:
                case 3:
                case 1:
                case 2:
                    spCк.Visibility = Visibility.Collapsed;
                    break;
                case 4:
                    spCк.Visibility = Visibility.Visible;
                    break;
            }

            if (cbGraph_dB_V)
                cb_dB_V_Checked(null, null);
            else
                cb_dB_V_Unchecked(null, null);

            // The input-resistance and cable-capacitance panels apply only to input 4. The range
            // panel follows LoPredel's visibility.
            spRizm.Visibility = (iPribor == 4) ? Visibility.Visible : Visibility.Collapsed;

            wpAX_Predel.Visibility = LoPredel.Visibility;
        }
        #endregion
        #endregion

        #region Выбор входов и выходов

        // выбор входа измерителя
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            // Maps the checked radio button to iCheckPribor: U_LF 0, I_LF 1, I_HF 2, U_HF 3.
            // Anything else, including rb_in_izm1, gives 4.
            if (rb_in_U_LF.IsChecked.HasValue && rb_in_U_LF.IsChecked.Value)
                iCheckPribor = 0;
            else if (rb_in_I_LF.IsChecked.HasValue && rb_in_I_LF.IsChecked.Value)
                iCheckPribor = 1;
            else if (rb_in_I_HF.IsChecked.HasValue && rb_in_I_HF.IsChecked.Value)
                iCheckPribor = 2;
            else if (rb_in_U_HF.IsChecked.HasValue && rb_in_U_HF.IsChecked.Value)
                iCheckPribor = 3;
            else
                iCheckPribor = 4;

            SetTextForPredel(iPredelU, iCheckPribor);
        }

        private void onSetIzmeritel()
        {
            // The inverse of onIzmeritel: unchecks every input button, checks the one matching
            // iCheckPribor, then updates the range buttons.
            rb_in_U_LF.IsChecked = rb_in_U_HF.IsChecked =
            rb_in_I_LF.IsChecked =
                rb_in_I_HF.IsChecked = rb_in_izm1.IsChecked = false;

            switch (iCheckPribor)
            {
                case 3:
                    rb_in_U_HF.IsChecked = true;
                    break;
                case 4:
                    rb_in_izm1.IsChecked = true;
                    break;
                case 0:
                    rb_in_U_LF.IsChecked = true;
                    break;

                case 1:
                    rb_in_I_LF.IsChecked = true;
                    break;
                case 2:
                    rb_in_I_HF.IsChecked = true;
                    break;

            }

            SetTextForPredel(iPredelU, iCheckPribor);
        }
        // выбор генератора выхода прибора
        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        #endregion


        #region Общая часть

        private void oxypGraphAX_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {

        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Opens the table window only when the window is visible, neither the RMS mode nor a
            // sweep is running, and at least one point exists in any series. The plot is saved as
            // XAML to a temporary file for the table window; a failed save is ignored and the
            // window still opens.
            if (!IsVisible)
                return;
            if (boStart_Stop || !boStopAX) return;
            if ((mm == null) || (mm.ModelAX == null))
                return;

            if ( mm.ModelAX.Series == null)
                return;

            if ( mm.ModelAX.Series.Select(t=>(LineSeries)t).Select(LS=>LS.Points.Count).Sum()==0)
            {
                MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                    MessageBoxResult.OK);
                return;
            }


            string stXamlFile = proc.CheckCreateTmpFile("rethf64.tmp", (byte) RDCommon.RG_Dir_TableGraph_StartUp,(byte) RDGeneralPar.RGP_AX_DirTableGraphWord);
            try
            {
                oxypGraphAX.SaveXaml(stXamlFile);
            }
            catch (Exception) { }

            wTableGraph w = new wTableGraph
            {
                GraphHeight = oxypGraphAX.ActualHeight,
                GraphWidth = oxypGraphAX.ActualWidth,
                TypeDG = 16,
                PathXamlGraphFile = stXamlFile,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            w.BindData(mm.ModelAX);
            w.ShowDialog();
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            // Sends the current plot model to OxyPlot's XPS print path.
            PlotModel pm1 = mm.ModelAX;
            OxyPlot.Wpf.XpsExporter.Print(pm1);
        }

        #region Соединительные функции
        private void toWord(object sender, RoutedEventArgs e)
        {
            // Same checks and setup as onViewTable, then calls the table window's Word handler
            // without showing the window.
            if (!IsVisible)
                return;
            if (boStart_Stop || !boStopAX) return;
            if ((mm == null) || (mm.ModelAX == null))
                return;

            if ( mm.ModelAX.Series == null)
                return;

            if ( mm.ModelAX.Series.Select(t=>(LineSeries)t).Select(LS=>LS.Points.Count).Sum()==0)
            {
                MessageBoxEx.Show("Нет данных экспорта в Word", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                    MessageBoxResult.OK);
                return;
            }

            string stXamlFile = proc.CheckCreateTmpFile("rethf64.tmp", (byte)RDCommon.RG_Dir_TableGraph_StartUp, (byte)RDGeneralPar.RGP_AX_DirTableGraphWord);
            try
            {
                oxypGraphAX.SaveXaml(stXamlFile);
            }
            catch (Exception) { }

            wTableGraph w = new wTableGraph
            {
                GraphHeight = oxypGraphAX.ActualHeight,
                GraphWidth = oxypGraphAX.ActualWidth,
                TypeDG = 16,
                PathXamlGraphFile = stXamlFile,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            w.BindData(mm.ModelAX);
            w.printMenuitem_Click_Word(null, null);
        }
        private void toExcel(object sender, RoutedEventArgs e)
        {
            // Same checks and setup as onViewTable, then calls the table window's Excel handler
            // without showing the window.
            if (!IsVisible)
                return;
            if (boStart_Stop || !boStopAX) return;
            if ((mm == null) || (mm.ModelAX == null))
                return;

            if ( mm.ModelAX.Series == null)
                return;

            if ( mm.ModelAX.Series.Select(t=>(LineSeries)t).Select(LS=>LS.Points.Count).Sum()==0)
            {
                MessageBoxEx.Show("Нет данных для экспорта в Excel", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                    MessageBoxResult.OK);
                return;
            }

            string stXamlFile = proc.CheckCreateTmpFile("rethf64.tmp", (byte)RDCommon.RG_Dir_TableGraph_StartUp, (byte)RDGeneralPar.RGP_AX_DirTableGraphWord);
            try
            {
                oxypGraphAX.SaveXaml(stXamlFile);
            }
            catch (Exception) { }

            wTableGraph w = new wTableGraph
            {
                GraphHeight = oxypGraphAX.ActualHeight,
                GraphWidth = oxypGraphAX.ActualWidth,
                TypeDG = 16,
                PathXamlGraphFile = stXamlFile,
                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };
            w.BindData(mm.ModelAX);
            w.printMenuitem_Click_Excel(null, null);
        }
        #endregion



        #endregion

        private void onPredelU(object sender, RoutedEventArgs e)
        {
            // Reads the range buttons in the order Lo, Mid, Hi and sets 1, 3 or 2. When none is
            // checked (Auto), it sets 0.
            if (LoPredel.IsChecked.HasValue)
                if (LoPredel.IsChecked.Value)
                {
                    iPredelU = 1;

                    return;
                }

            if (MidPredel.IsChecked.HasValue)
                if (MidPredel.IsChecked.Value)
                {
                    iPredelU = 3;

                    return;
                }

            if (HiPredel.IsChecked.HasValue)
                if (HiPredel.IsChecked.Value)
                {
                    iPredelU = 2;

                    return;
                }

            iPredelU = 0;
        }

        private void onPredelU()
        {
            // Mirrors iPredelU onto winAX's range buttons, and does nothing when winAX is null.
            // Any unknown value checks Hi and sets iPredelU to 2, which re-enters this method once
            // through case 2. For example, 5 ends as Hi with value 2.
            if (winAX != null)
            {
                if (winAX.LoPredel.IsChecked.HasValue) winAX.LoPredel.IsChecked = false;
                if (winAX.HiPredel.IsChecked.HasValue) winAX.HiPredel.IsChecked = false;
                if (winAX.MidPredel.IsChecked.HasValue) winAX.MidPredel.IsChecked = false;
                if (winAX.AutoPredel.IsChecked.HasValue) winAX.AutoPredel.IsChecked = false;

                switch (iPredelU)
                {
                    case 0:
                        if (winAX.AutoPredel.IsChecked.HasValue) winAX.AutoPredel.IsChecked = true;
                        break;
                    case 1:
                        if (winAX.LoPredel.IsChecked.HasValue) winAX.LoPredel.IsChecked = true;
                        break;
                    case 3:
                        if (winAX.MidPredel.IsChecked.HasValue) winAX.MidPredel.IsChecked = true;
                        break;
                    case 2:
                        if (winAX.HiPredel.IsChecked.HasValue) winAX.HiPredel.IsChecked = true;
                        break;
                    default:
                        winAX.HiPredel.IsChecked = true;
                        iPredelU = 2;
                        break;
                }
            }
        }

        private void onRin(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb1 = (ComboBox)sender;
            if (cb1 != null)
            {
                int i1 = cb1.SelectedIndex;
                iRin = (byte)i1;
                // Sent to the meter, and as a notice to the other input-1 windows, only while the
                // RMS mode runs. A sweep sends iRin when it starts.
                if (boStart_Stop)
                {
                    SendMsg((int)Messages.wm_SendGetSummaRMSADC1v, (int)Commands.cSetT_onFreqMeter
                     , (byte)iRin);
                    SendMsg((int)Messages.wm_ADC1, (int)Commands.cSetT_onFreqMeter, (byte)iRin);
                }
            }
        }

        private void onRout(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb1 = (ComboBox)sender;
            if (cb1 != null)
            {
                // The generator numbers its outputs from 1, so index 0 is sent as 1. It is sent
                // only while the RMS mode runs; a sweep sends it when it starts.
                int i1 = cb1.SelectedIndex;
                iRout = (byte)i1;

                if (boStart_Stop)
                    SendMsg((int)Messages.wm_Generator, (int)Commands.cSetT_offGenerator
                     , (byte)(iRout + 1));
            }
        }

        private bool _boPredel;

        private void Axe_dB_V_Title(string stTitleY, bool bo = true)
        {
            // Sets the Y title and the marker label, and clears every series unless a file is
            // loading. The axes are reset only when bo is true, that is, when a checkbox event
            // with a non-null sender triggered the call.
            if (mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
            {
                mm.ModelAX.Axes[0].Title = stTitleY ?? string.Empty;

                if ((mm.ModelAX.Annotations != null) && (mm.ModelAX.Annotations.Count > 0))
                {
                    mm.ModelAX.Annotations[0].Text = ((LineAnnotation)mm.ModelAX.Annotations[0]).Y.ToString("0.00 " + mm.ModelAX.Axes[0].Title);
                }
            }

            if (!boLoad) ClearPointsAllGraphAX();

           if (oxypGraphAX != null && bo)
            {
                oxypGraphAX.ResetAllAxes();
                oxypGraphAX.RefreshPlot(false);
            }
        }

        void cb_dB_V_Checked(object sender, RoutedEventArgs e)
        {
            // Measured-unit plot: the title is А for current inputs 1 and 2 and В otherwise, and Y
            // never goes below 0.
            var stY = "В";
            switch (iCheckPribor)
            {
                default:
                case 0:
                case 3:
                case 4:                   
                    stY = "В";
                    break;
                case 1:
                case 2:
                    stY = "А";
                    break;
            }
            if (mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
            {
                mm.ModelAX.Axes[0].AbsoluteMinimum = 0;
            }
            Axe_dB_V_Title(stY, sender != null);
        }
        void cb_dB_V_Unchecked(object sender, RoutedEventArgs e)
        {           
                // dB plot: Y may go down to -100.
                string stY = "дБ";
               
            if (mm.ModelAX.Axes != null && mm.ModelAX.Axes.Count > 1)
            {
                mm.ModelAX.Axes[0].AbsoluteMinimum = -100;
            }
            
                Axe_dB_V_Title(stY, sender != null);
        }


        #region Таблица
        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
            onViewTable(null, null);
        }

    

        #endregion

        private void ChangeYAxe(object sender, AxisChangedEventArgs e)
        {
            // Keeps the marker on screen. A marker outside the new Y range moves to the middle of
            // it; with a range of 0..10, a marker at 12 moves to 5.
            if (mm != null && mm.ModelAX != null && mm.ModelAX.Annotations != null && mm.ModelAX.Annotations.Count > 0) 
            {
                if (((LineAnnotation)mm.ModelAX.Annotations[0]).Y > mm.ModelAX.Axes[0].ActualMaximum ||
                    ((LineAnnotation)mm.ModelAX.Annotations[0]).Y < mm.ModelAX.Axes[0].ActualMinimum)
                {                   
                        ((LineAnnotation)mm.ModelAX.Annotations[0]).Y = (mm.ModelAX.Axes[0].ActualMaximum + mm.ModelAX.Axes[0].ActualMinimum) / 2;

                        mm.ModelAX.Annotations[0].Text = ((LineAnnotation)mm.ModelAX.Annotations[0]).Y.ToString("0.00 " + mm.ModelAX.Axes[0].Title);
                }
            }
         
        }
    }
}
