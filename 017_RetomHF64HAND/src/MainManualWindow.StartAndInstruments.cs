/*
 * Sets up the main window for the start mode it is given and manages the instrument windows it
 * owns. The constructor shows a splash image chosen for the mode and calls Init. When the mode is
 * a defined TypeStartProg value, it disables the analysis and instrument groups, enables only the
 * groups that mode uses and, for modes 100 to 109, gives the driver a program number. The enable
 * and disable helpers are layered: the _All, _АП and _Pribors helpers fan out to per-group helpers
 * that call EnableMediator or DisableMediator on each instrument field. Ribbon click handlers
 * toggle one instrument window each through onShowHidePribor, and OnClose_Main runs shutdown in a
 * fixed order that ends with writing the debug log to disk. Test_1 is a standalone calculation
 * that derives a value from the spacing of zero crossings in a sampled signal.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using common_proc; 
using DrvRetHF64;
using System.Windows.Controls.Ribbon; 
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;
using RetomHF64_HAND.Properties;
using R64_PVZU_E;
using R64_PVZ_90;
using R64_AKA_KEDR_PRM;
using R64_AKA_KEDR_PRD;
using R64_ANKA_AVPA_PRM;
using R64_ANKA_AVPA_PRD;
using R64_UPKC_PRM;
using R64_UPKC_PRD;
using R64_PVZL;
using R64_ALVEVEL_P3CK; 
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO.Pipes;

namespace RetomHF64_HAND
{ 
    public partial class MainManualWindow : RibbonWindow, INotifyPropertyChanged
    {
		/// <summary>Конструктор. </summary>
		/// <param name="mediator_main_win_">интерфейс общения с приборами</param>
		public MainManualWindow(proc_func_const.GroupMediator mediator_main_win_, byte iTypeStartProg)
        {
            // The default splash image is used for any mode value not listed in this switch, and
            // the chosen name is then placed under Images\splash.
            string str = @"splash.jpg";
            switch (iTypeStartProg)
            {
                case 1: str = @"manual.png"; break;
                case 9: str = @"fra.png"; break;
                case 2: str = @"achh.png"; break;
                case 5: str = @"zagraditel.png"; break;
                case 3: str = @"oscilloscope.png"; break;
                case 4: str = @"spectrum.png"; break;
                case 7: str = @"ah.png"; break;
                case 6: str = @"fp.png"; break;
                case 100: str = @"pvzue.png"; break;
                case 101: str = @"pvz90m.png"; break;
                case 102: str = @"akakedrrx.png"; break;
                case 103: str = @"akakedrtx.png"; break;
                case 104: str = @"ankaprm.png"; break;
                case 105: str = @"ankaprd.png"; break;
                case 106: str = @"upkcrx.png"; break;
                case 107: str = @"upkctx.png"; break;
                case 109: str = @"ALVEVEL_P3CK.png"; break;
                case 108: str = @"pvzl.png"; break;
            }
            // SplashScreen treats this string as a resource name in the entry assembly, so each
            // image must be built in as a resource under that path.
            str = $"Images\\splash\\{str}";
            SplashScreen splashScreen = new SplashScreen(str);
            try
            {
                // autoClose true closes the splash once the application has finished loading, and
                // topMost keeps it above other windows. A failure such as a missing image is only
                // written to the console, so startup continues without a splash.
                splashScreen.Show(true, true);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }
            
            // The mode is stored before Init is called, so it is already set while Init runs.
            aTypeStartProg = iTypeStartProg;
            Init();

            // начальное состояние кнопок
            boIn1_R_75 = false;
            boIn1_R_600 = false;
            boOut1_On = false;
            boOut1_R_75 = false;
            boOut1_R_600 = false;
            boOut2_On = false;

            // Only a value defined in TypeStartProg triggers the global disable, so the switch
            // below enables groups on a clean slate. For an undefined value nothing is disabled
            // here, and the default branch enables nothing either.
            if (Enum.IsDefined(typeof(proc_func_const.proc.TypeStartProg), iTypeStartProg))
            {
                // BeginInvoke queues the log line on the window's dispatcher instead of writing it
                // now, so it is emitted later, when the dispatcher works through its queue in the
                // order the lines were queued.
                Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск {DateTime.Now}"); }));
                _All_DisableMediator();
            }
            // The version and the network adapter listing are logged only when a driver object
            // exists. GetAdapters runs inside the queued action, between two identical marker
            // lines.
            if (retdrv != null)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    SendMsg(10001, 1, $"Версия ПО {ver}");
                    SendMsg(10001, 1, $">>>> сетевые интерфейсы <<<<< {DateTime.Now}");
                    retdrv.GetAdapters();
                    SendMsg(10001, 1, $">>>> сетевые интерфейсы <<<<< {DateTime.Now}");
                }));
            }
            switch (iTypeStartProg)
            {
                case 1:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск РУ {DateTime.Now}"); }));
                    _Pribors_EnableMediator();
                    // Null-conditional access leaves the parameters null when there is no driver,
                    // and then the analysis groups stay disabled. An iDebug value of 1 enables all
                    // analysis groups alongside the instruments.
                    DrvRetHF64.RetomHF64_Parameters _RetomHF64_Parameters_ = retdrv?._RetomHF64_Parameters_;
                    if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.iDebug == 1)
                        _АП_EnableMediator();
                    // The 6432 digital in/out instrument was just enabled by
                    // _Pribors_EnableMediator. When Ret_6432 is false it is switched off again
                    // here, so its final state follows the constant.
                    if (proc_func_const.Constants.Ret_6432)
                        Digital_InOut_6432.EnableMediator();
                    else
                        Digital_InOut_6432.DisableMediator();
                    break;
                // Modes 2 and 9 share one branch and differ only in the splash image. The AFC_T
                // instruments are enabled through AFC_T_Pribors_Enable only when AFC_T_Enable is
                // set. With AFC_T_Enable off, both AFC_T ribbon entries are collapsed instead.
                case 2:
                case 9: 
                    if (proc_func_const.Constants.AFC_T_Enable)
                    {
                        if (proc_func_const.Constants.AFC_T_Pribors_Enable)
                            _Pribors_EnableMediatorT();
                    }
                    else
                    {
                        ribAFC_T.Visibility = ribAFC_T_N.Visibility= System.Windows.Visibility.Collapsed; 
                    }
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск АЧХ {DateTime.Now}"); }));
                    // _AFC_EnableMediator checks AFC_T_Enable again, so the AFC_T pair ends up
                    // disabled in that case. The two low-frequency generators are enabled on top
                    // of the AFC group.
                    _AFC_EnableMediator();
                    GEN_2_AC.EnableMediator();
                    GEN_2_DC.EnableMediator();
                    break;
                case 5:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск RZ {DateTime.Now}"); }));
                    _RZ_EnableMediator();
                    break;
                case 7:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск AX {DateTime.Now}"); }));
                    _AX_EnableMediator();
                    break;
                // Oscilloscope mode also enables all generators and the universal multimeter
                // alongside the four oscilloscope channels.
                case 3:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск Осцил {DateTime.Now}"); }));
                    _Oscill_EnableMediator();
                    _GEN_EnableMediator();
                    Mult_2_Uni.EnableMediator();
                    break;
                case 4:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск Панорама {DateTime.Now}"); }));
                    _Panorama_EnableMediator();
                    break;
                case 6:    
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск ФП {DateTime.Now}"); }));
                    _ФП_EnableMediator();
                    break;
                // Modes 100 to 109 only record a program number in the driver here, and skip that
                // step when there is no driver. Their instrument group is enabled after the
                // switch. Receive/transmit pairs share a number: 102 and 103 use 5, 104 and 105
                // use 4, and 106 and 107 use 7.
                case 100:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск ПВЗУ-Е {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 2;
                    break;
                case 101:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск ПВЗ-90М {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 1;
                    break;
                case 102:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск КЕДР ПРМ {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 5;
                    break;
                case 103:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск КЕДР ПРД {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 5;
                    break;
                case 104:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск АНКА ПРМ {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 4;
                    break;
                case 105:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск АНКА ПРД {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 4;
                    break;
                case 106:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск УПКЦ ПРМ {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 7;
                    break;
                case 107:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск УПКЦ ПРД {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 7;
                    break;
                case 108:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск ПВЗЛ {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 8;
                    break;
                case 109:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск ALVEVEL_P3CK {DateTime.Now}"); }));
                    if (retdrv != null)
                        retdrv.NumberProgramm = 9;
                    break;
                // Any mode not listed, including undefined values, logs the same start line as
                // mode 1 but enables no group.
                default:
                    Dispatcher.BeginInvoke((Action)(() => { SendMsg(10001, 1, $"->->->->  Запуск РУ {DateTime.Now}"); }));
                    break;
            }

            // This is a range check in one comparison. The byte is promoted to int, so values
            // below 100 become negative and turn into a huge uint. For example, 99 gives -1, which
            // is 4294967295 and fails; 105 gives 5 and passes; 110 gives 10 and fails. Only 100 to
            // 109 reach the call.
            if ((uint)(iTypeStartProg - 100)<= 9u)
            {
                _Pribors_EnableMediator();
            }
            // Visibility is set last, after every enable and disable step for the mode, and
            // receives the raw mode value, including undefined ones.
            SetVisibility(iTypeStartProg); 
        }
        /// <summary>
        /// Disables the analysis and instrument groups through _All_notSP_DisableMediator, then
        /// calls _All_SP_DisableMediator.
        /// </summary>
        private void _All_DisableMediator()
        {
            _All_notSP_DisableMediator();
            _All_SP_DisableMediator();
        }

        private void _All_SP_DisableMediator()
        {
           
        }

        private void _All_notSP_DisableMediator()
        {
            _АП_DisableMediator();
            _Pribors_DisableMediator();
        }
        /// <summary>
        /// Disables the analysis groups: oscilloscopes, AFC, panorama, AX, ФП and RZ.
        /// </summary>
        private void _АП_DisableMediator()
        {
            _Oscill_DisableMediator();
            _AFC_DisableMediator();
            _Panorama_DisableMediator();
            _Selectiv_DisableMediator();
            _AX_DisableMediator();
            _ФП_DisableMediator();
            _RZ_DisableMediator();
        }
        /// <summary>
        /// Disables the instrument group: generators, the nanosecond stopwatch, multimeters and
        /// digital in/out.
        /// </summary>
        private void _Pribors_DisableMediator()
        {
            _Selectiv_DisableMediator();
            _GEN_DisableMediator();
            _MSec_DisableMediator();
            _Mult_DisableMediator();
            _Digital_In_Out_DisableMediator();
        }
        /// <summary>
        /// Reduced counterpart of _Pribors_DisableMediator that touches only the multimeter group
        /// and leaves generators, MSec and digital in/out unchanged. It mirrors
        /// _Pribors_EnableMediatorT.
        /// </summary>
        private void _Pribors_DisableMediatorT()
        {
            _Selectiv_DisableMediator();
            _Mult_DisableMediator();
        }


        public void _MSec_DisableMediator()
        {
            MSec.DisableMediator();
        }
        private void _RZ_DisableMediator()
        {
            _RZ.DisableMediator();
        }
        private void _AX_DisableMediator()
        {
            _AX.DisableMediator();
        }
        private void _Panorama_DisableMediator()
        {
            _Panorama.DisableMediator();
        }
        private void _Selectiv_DisableMediator()
        {

        }
        /// <summary>
        /// Covers four AFC instruments, one of them _AutoAFC_IN1, which _AFC_EnableMediator does
        /// not enable.
        /// </summary>
        private void _AFC_DisableMediator()
        {
            _AutoAFC_IN1.DisableMediator();
            _AFC.DisableMediator();
            _AFC_T.DisableMediator();
            _AFC_T_N.DisableMediator();
        }
        private void _Oscill_DisableMediator()
        {
            this.Oscil_1.DisableMediator();
            this.Oscil_1_RMS.DisableMediator();
            this.Oscil_2.DisableMediator();
            this.Oscil_2_RMS.DisableMediator();
        }
        private void _Digital_In_Out_DisableMediator()
        {
            this.Digital_In.DisableMediator();
            this.Digital_Out.DisableMediator();
            this.Digital_InOut_6432.DisableMediator();
        }
        /// <summary>
        /// SelV is handled together with the multimeters, so switching the multimeter group also
        /// switches SelV.
        /// </summary>
        private void _Mult_DisableMediator()
        {
            this.Mult_1_U.DisableMediator();
            this.Mult_2_Uni.DisableMediator();
            this.Mult_1_F.DisableMediator();
            this.SelV.DisableMediator();
        }
        private void _GEN_DisableMediator()
        {
            this.GEN_1.DisableMediator();
            this.GEN_2_AC.DisableMediator();
            this.GEN_2_DC.DisableMediator();
        }
        private void _ФП_DisableMediator()
        {
            _ФП_Zвх_кабель.DisableMediator();
            _ФП_Zвх_линия.DisableMediator();
            _ФП_A_кабель.DisableMediator();
            _ФП_A_линия.DisableMediator();
        }
        /// <summary>
        /// Counterpart of _All_notSP_DisableMediator; it enables the analysis groups and the
        /// instrument group.
        /// </summary>
        private void _All_notSP_EnableMediator()
        {
            _АП_EnableMediator();
            _Pribors_EnableMediator();
        }
        private void _АП_EnableMediator()
        {
            _Oscill_EnableMediator();
            _AFC_EnableMediator();
            _Panorama_EnableMediator();
            _AX_EnableMediator();
            _ФП_EnableMediator();
            _RZ_EnableMediator();
        }
   
        
        /// <summary>
        /// Enables generators, MSec, multimeters and digital in/out, including Digital_InOut_6432
        /// whatever Ret_6432 says. Only mode 1 in the constructor applies that constant afterwards.
        /// </summary>
        private void _Pribors_EnableMediator()
        {
            _Selectiv_EnableMediator();
            _GEN_EnableMediator();
            _MSec_EnableMediator();
            _Mult_EnableMediator();
            _Digital_In_Out_EnableMediator();
        }
      
        /// <summary>
        /// Used by the AFC modes when AFC_T_Pribors_Enable is set: only the multimeter group is
        /// enabled, not the generators or digital in/out.
        /// </summary>
        private void _Pribors_EnableMediatorT()
        {
            _Selectiv_EnableMediator();
            _Mult_EnableMediator();
        }
        
        public void _MSec_EnableMediator()
        {
            MSec.EnableMediator();
        }
        private void _RZ_EnableMediator()
        {
            _RZ.EnableMediator();
        }
        private void _AX_EnableMediator()
        {
            _AX.EnableMediator();
        }
        private void _Panorama_EnableMediator()
        {
            _Panorama.EnableMediator();
        }
        private void _Selectiv_EnableMediator()
        {

        }
        /// <summary>
        /// Enables all three AFC instruments first and then disables the two AFC_T ones when
        /// AFC_T_Enable is false, so in that case only _AFC stays enabled.
        /// </summary>
        private void _AFC_EnableMediator()
        {
            _AFC.EnableMediator();
            _AFC_T.EnableMediator();
            _AFC_T_N.EnableMediator();
            if (!proc_func_const.Constants.AFC_T_Enable)
            {                
                _AFC_T.DisableMediator();
                _AFC_T_N.DisableMediator();
            }
        }
        private void _Oscill_EnableMediator()
        {
            this.Oscil_1.EnableMediator();
            this.Oscil_1_RMS.EnableMediator();
            this.Oscil_2.EnableMediator();
            this.Oscil_2_RMS.EnableMediator();
        }
        private void _Digital_In_Out_EnableMediator()
        {
            this.Digital_In.EnableMediator();
            this.Digital_Out.EnableMediator();
            this.Digital_InOut_6432.EnableMediator();
        }
        private void _Mult_EnableMediator()
        {
            this.Mult_1_U.EnableMediator();
            this.Mult_2_Uni.EnableMediator();
            this.Mult_1_F.EnableMediator();
            this.SelV.EnableMediator();
        }
        private void _GEN_EnableMediator()
        {
            this.GEN_1.EnableMediator();
            this.GEN_2_AC.EnableMediator();
            this.GEN_2_DC.EnableMediator();
        }
        private void _ФП_EnableMediator()
        {
            _ФП_Zвх_кабель.EnableMediator();
            _ФП_Zвх_линия.EnableMediator();
            _ФП_A_кабель.EnableMediator();
            _ФП_A_линия.EnableMediator();
        } 
        /// <summary>
        /// Copies the main directory and the file name from the project's string resources into
        /// static members of proc_func_const.Constants.
        /// </summary>
        private void SetConstatns()
        {
            proc_func_const.Constants.MainDir = RetomHF64_HAND.Properties.Resources.MainDir;
            proc_func_const.Constants.NameFileRetomHF64 = RetomHF64_HAND.Properties.Resources.NameFileRetomHF64;
        }

        protected bool boDynamicsLocal { get; set; }
        /// <summary>
        /// Estimates a value from the spacing of zero crossings in dArrPoints. sglag selects
        /// optional preprocessing that is written back into the caller's array: 1 is a trailing
        /// moving average over iP samples, 2 is an FFT followed by an IFFT keeping real parts, and
        /// other values leave the array unchanged. Returns NaN when fewer than two crossings are
        /// found or the averaged interval is not above 1e-20. The first element is read
        /// unconditionally, so the array must hold at least one sample.
        /// </summary>
        double Test_1(double[] dArrPoints, int sglag = 0, int iP = 2, double sr = 2500)
        {
            int iLenData = dArrPoints.Length;
            if (sglag == 1)
            {
                double[] _dArrPoints = new double[iP];
                double[] _dArrPoints2 = new double[iLenData];

                for (int i = 0; i < iLenData; i++)
                {
                    // For the first iP samples the window shrinks to all samples so far. With iP =
                    // 2, output 0 is x0 and output 1 is (x0+x1)/2; from index 2 on, each output
                    // averages the iP samples ending at i.
                    if (i < iP)
                    {
                        int _i = i + 1;
                        double[] __dArrPoints = new double[_i];
                        Array.Copy(dArrPoints, 0, __dArrPoints, 0, _i);
                        _dArrPoints2[i] = __dArrPoints.Average();
                    }
                    else
                    {
                        Array.Copy(dArrPoints, i - iP + 1, _dArrPoints, 0, iP);
                        _dArrPoints2[i] = _dArrPoints.Average();
                    }

                }
                // Smoothed values replace the input only after the loop, so every window above
                // still averages the original samples.
                Array.Copy(_dArrPoints2, dArrPoints, iLenData);
            }
            if (sglag == 2)
            {
                // The real part of each IFFT output is copied over the input element at the same
                // index.
                Proc.Complex[] dat1 = Proc.Fourier.IFFT(Proc.Fourier.FFT(dArrPoints));
                for (int i = 0; i < dat1.Length; i++)
                {
                    dArrPoints[i] = dat1[i].Re;
                }
            }
            double d2 = 0;
            double d1 = dArrPoints[0];
            double[] zero_T = new double[iLenData];
            int n = 0;
            // Each sign change between neighbours, with zero counted as non-negative, records one
            // crossing position from GetPointCrossZeroLineY for the points (i-1, d1) and (i, d2).
            // zero_T is sized to the sample count, which bounds the number of crossings.
            for (int i = 1; i < dArrPoints.Length; i++)
            {
                d2 = dArrPoints[i];
                if (d1 < 0 && d2 >= 0)
                {
                    double zero = proc_func_const.proc.GetPointCrossZeroLineY(i - 1, d1, i, d2);
                    zero_T[n++] = zero;
                }
                if (d1 >= 0 && d2 < 0)
                {
                    double zero = proc_func_const.proc.GetPointCrossZeroLineY(i - 1, d1, i, d2);
                    zero_T[n++] = zero;
                }
                d1 = d2;
            }
            // With fewer than two crossings there is no interval to measure.
            if (n < 2) return double.NaN;
            double[] dT = new double[n - 1];
            //Выборка интервалов
            double z1 = zero_T[0];
            double z2 = zero_T[1];
            int k = 0;
            var _qT = new Queue<double>();

            // dT and _qT receive the same n-1 successive intervals. For crossings at 3.0, 13.0 and
            // 23.5, the intervals are 10.0 and 10.5.
            for (int i = 1; i < n; i++)
            {
                z2 = zero_T[i];
                dT[k++] = z2 - z1;
                _qT.Enqueue(z2 - z1);
                z1 = z2;
            }

            //Оценка среднего 
            double dT_avg = _qT.Count == 0 ? 0 : _qT.Average();

            double d = double.NaN;
            var _qT2 = new Queue<double>();

            // Intervals that differ from the longest by 0.75·max or more are dropped, so only
            // those longer than a quarter of the longest remain. With max 10.5, an interval of 2
            // is dropped (8.5 is not below 7.875) while 10 is kept.
            double max = _qT.Max();
            for (int i = 0; i < dT.Length; i++)
            {
                if (Math.Abs(dT[i] - max) < 0.75 * max) _qT2.Enqueue(dT[i]);
            }

            dT_avg = _qT2.Count == 0 ? 0 : _qT2.Average();
            // Consecutive crossings are half a period apart, so twice the mean interval is the
            // period in samples. With sr = 2500 and a mean of 10.25, d = 2500*1000/20.5 ≈
            // 121951.2.
            if (dT_avg > 1e-20)
            {
                d = sr * 1000 / (dT_avg * 2);
            }
            else
            {
                d = double.NaN;
            }
            return d;
        }
        /// <summary>
        /// Null entries are ignored. Cancel is cleared before Close so the instrument window is
        /// closed with that flag off. Used for each window in WP at shutdown.
        /// </summary>
        private void onClosePribor(WindowPribor winPribor)
        { 
            if (winPribor == null) return;
            winPribor.Cancel = false;
            winPribor.Close();
        }
        /// <summary>
        /// Toggles an instrument window. A visible window first saves its position and temporary
        /// data. If the instrument is not running, the window is hidden; otherwise btnOffPribor is
        /// asked to stop it, and when that returns false the user is told to switch it off.
        /// </summary>
        private void onShowHidePribor(WindowPribor winPribor)
        {
            if (winPribor != null)
            {
                if (winPribor.IsVisible == true)
                {
                    winPribor.SavePos();
                    winPribor.SaveTempData();
                    if (winPribor.boStart == false)
                    {
                        winPribor.Hide();
                    }
                    else
                    {
                        if (!winPribor.btnOffPribor())
                        {
                            proc_func_const.MessageBoxEx.Show("Выключите прибор перед закрытием", 5000, false);
                        }
                        else
                        {
                            // boStart is checked again after a successful switch-off, and the
                            // window is hidden only if the instrument reports stopped; otherwise
                            // it stays visible.
                            if (winPribor.boStart == false) winPribor.Hide();
                        }
                    }
                }
                else
                {
                    // Showing restores the saved position and data and makes this window the
                    // owner. TypeWindow 1 opens the window modally, so ShowDialog blocks this
                    // handler until the instrument window is closed.
                    winPribor.RestorePos();
                    winPribor.RestoreTempData();
                    winPribor.Owner = this;
                    if (winPribor.TypeWindow == 1)
                        winPribor.ShowDialog();
                    else
                        winPribor.Show();
                }
            }
        }



        /// <summary>
        /// Closes the wait dialog if there is one, then every instrument window in WP through
        /// onClosePribor.
        /// </summary>
        private void OnCloseAllPribor()
        {
            if (dlgWait != null)
            {
                dlgWait.Close();
            }
            foreach (var pr in WP)
            {
                onClosePribor(pr);
            }
        } 

        /// <summary>
        /// Closing handler that never sets e.Cancel, so the main window always closes after this
        /// sequence. Device commands, which the log lines label as switching off generators,
        /// stopping and disconnecting, are sent before the driver threads are asked to stop.
        /// </summary>
        private void OnClose_Main(object sender, CancelEventArgs e)
        {
            proc_func_const.MessageBoxEx.Show(this, "Сохранение параметров перед закрытием программы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 1000, true);
            AddStringToDebugWindow($"Начинаем остановку программы {DateTime.Now}", 0);
            RequestStop_CheckNewVersionProgramm();
            AddStringToDebugWindow($"Выключаем генераторы {DateTime.Now}", 0);
            SendMsg(111L, 1L, 101L);
            SendMsg(171L, 1L, 101L);
            AddStringToDebugWindow($"стоп Ретома {DateTime.Now}", 0);
            SendMsg(108L, 112L);
            AddStringToDebugWindow($"откл. от Ретома {DateTime.Now}", 0);
            SendMsg(108L, 4L);
            AddStringToDebugWindow($"удаляем мусор {DateTime.Now}", 0);
            // The temporary directory is removed before the driver and instrument threads are
            // stopped.
            proc_func_const.proc.DeleteTMPDirectory();
            AddStringToDebugWindow($"стоп драйвера Ретома {DateTime.Now}", 0);
            if (retdrv != null) retdrv.RequestStopAllThread();
            AddStringToDebugWindow($"стоп потоков {DateTime.Now}", 0);
            if (FINDANDCONN_RHF != null) FINDANDCONN_RHF.RequestStopAllThread();
            if (Oscil_1 != null) Oscil_1.RequestStopAllThread();
            if (Oscil_2 != null) Oscil_2.RequestStopAllThread();
            if (Oscil_1_RMS != null) Oscil_1_RMS.RequestStopAllThread();
            if (Oscil_2_RMS != null) Oscil_2_RMS.RequestStopAllThread();
            if (SelV != null) SelV.RequestStopAllThread();
            AddStringToDebugWindow($"стоп потоков ап {DateTime.Now}", 0);
            if (_AFC != null) _AFC.RequestStopAllThread();
            if (_AFC_T != null) _AFC_T.RequestStopAllThread();
            if (_AFC_T_N != null) _AFC_T_N.RequestStopAllThread();
            if (_ФП_Zвх_кабель != null) _ФП_Zвх_кабель.RequestStopAllThread();
            if (_ФП_Zвх_линия != null) _ФП_Zвх_линия.RequestStopAllThread();
            if (_ФП_A_кабель != null) _ФП_A_кабель.RequestStopAllThread();
            if (_ФП_A_линия != null) _ФП_A_линия.RequestStopAllThread();
            if (_RZ != null) _RZ.RequestStopAllThread();
            if (_AX != null) _AX.RequestStopAllThread();
            if (_Panorama != null) _Panorama.RequestStopAllThread();
            if (_AutoAFC_IN1 != null) _AutoAFC_IN1.RequestStopAllThread();
            AddStringToDebugWindow($"стоп потоков сп {DateTime.Now}", 0);
             
            // Specialised programs are stopped after the instrument threads, and instrument
            // windows are closed only after every stop request has been issued.
            RequestStopAllThreadSP();
            AddStringToDebugWindow($"стоп вирт приборы сп {DateTime.Now}", 0);
            OnCloseAllPribor();
            // Settings are saved after the instrument windows have closed.
            Settings.Default.Save();
            AddStringToDebugWindow($"сброс на диск лога {DateTime.Now}", 0);
            Console.WriteLine("main thread: Worker thread has terminated.");
            DelProcessingException();
            AddStringToDebugWindow($"Остановка программы {DateTime.Now}", 0);
            AddStringToDebugWindow($"----------------------------------------------------------------------------------------------------------------", 0);
            // The debug list is written to disk last, so it holds every line added during
            // shutdown, including the closing separator.
            SaveToDisk(LB_DEBUG);
        }
        /// <summary>
        /// Asks each specialised-program object to stop its threads and skips any that is null.
        /// </summary>
        private void RequestStopAllThreadSP()
        {
            if (prog_PVZU_E != null) prog_PVZU_E.RequestStopAllThread();
            if (prog_PVZ_90 != null) prog_PVZ_90.RequestStopAllThread();
            if (prog_PVZL != null) prog_PVZL.RequestStopAllThread();
            if (prog_AKA_KEDR_PRD != null) prog_AKA_KEDR_PRD.RequestStopAllThread();
            if (prog_AKA_KEDR_PRM != null) prog_AKA_KEDR_PRM.RequestStopAllThread();
            if (prog_ANKA_AVPA_PRD != null) prog_ANKA_AVPA_PRD.RequestStopAllThread();
            if (prog_ANKA_AVPA_PRM != null) prog_ANKA_AVPA_PRM.RequestStopAllThread();
            if (prog_UPKC_PRM != null) prog_UPKC_PRM.RequestStopAllThread();
            if (prog_UPKC_PRD != null) prog_UPKC_PRD.RequestStopAllThread();
            if (prog_ALVEVEL_P3CK != null) prog_ALVEVEL_P3CK.RequestStopAllThread();



        }


        /// <summary>
        /// ГВЧ1 открываем пользовательский интерфейс
        /// </summary>
        private void OnGen_1_HF(object sender, RoutedEventArgs e)
        {
            // SetMinMax(false) is applied both before and after the toggle, so it also follows any
            // data restored by onShowHidePribor. If the window opens modally, the second call runs
            // only after it closes.
            if (GEN_1 != null)
            {
                GEN_1.SetMinMax(false);
                onShowHidePribor(GEN_1);
                GEN_1.SetMinMax(false);
            }
        }
        /// <summary>
        /// ГВЧ1 открываем Мастер ОМТИ
        /// </summary>
        private void OnGen_1_HF_OM(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// НЧ1 открываем пользовательский интерфейс
        /// </summary>
        private void OnGen_2_AC(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(GEN_2_AC);
        }
        /// <summary>
        /// НЧ2 открываем пользовательский интерфейс
        /// </summary>
        private void OnGen_2_DC(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(GEN_2_DC);
        }

        /// <summary>
        /// Мультиметр U1 открываем пользовательский интерфейс
        /// </summary>
        private void OnMult_1_U(object sender, RoutedEventArgs e)
        { 
            onShowHidePribor(Mult_1_U); 
            // The extra message is sent only when the toggle left the window visible and there is
            // a driver whose parameters have ADC1 bOn set to true; a null bOn counts as off. The
            // message pair 20, 70 is passed to the multimeter with itself as the sender.
            if (this.Mult_1_U.IsVisible && retdrv != null)
            {
                DrvRetHF64.RetomHF64_Parameters _RetomHF64_Parameters_ = retdrv._RetomHF64_Parameters_;
                if (_RetomHF64_Parameters_ != null)
                {
                    if (_RetomHF64_Parameters_.ADC1.ParamADC.bOn.HasValue && _RetomHF64_Parameters_.ADC1.ParamADC.bOn.Value)
                    {
                        Mult_1_U.ReceiveMsg(20, 70, Mult_1_U, null);
                    }
                }
            }
        }
        /// <summary>
        /// Мультиметр F1 открываем пользовательский интерфейс
        /// </summary>
        private void OnMult_1_F(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Mult_1_F);
        }

        /// <summary>
        /// Мультиметр U2 открываем пользовательский интерфейс
        /// </summary>
        private void OnMult_2_U(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Мультиметр Uni открываем пользовательский интерфейс
        /// </summary>
        private void OnMult_2_Uni(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Mult_2_Uni);
        }
        /// <summary>
        /// Мультиметр F2 открываем пользовательский интерфейс
        /// </summary>
        private void OnMult_2_F(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// Мультиметр I1 открываем пользовательский интерфейс
        /// </summary>
        private void OnMult_I_HF(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// Мультиметр I2 открываем пользовательский интерфейс
        /// </summary>
        private void OnMult_I_LF(object sender, RoutedEventArgs e)
        {
            
        }
        //-----------------------------------
        /// <summary>
        /// Цифровой выход открываем пользовательский интерфейс
        /// </summary>
        private void OnDigital_OUT(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Digital_Out);
        }
        /// <summary>
        /// Цифровой вход открываем пользовательский интерфейс
        /// </summary>
        private void OnDigital_IN(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Digital_In);
        }
        /// <summary>
        /// Поиск и соединение
        /// </summary>
        private void OnFind_And_Conn(object sender, RoutedEventArgs e)
        {
            // The boLoadKoefFromRetom flag is copied from the mediator, and the version check runs
            // on every click before the toggle, so it also runs when the window is being hidden.
            FINDANDCONN_RHF.boLoadKoefFromRetom = mediator.boLoadKoefFromRetom;
            FINDANDCONN_RHF.CheckNewVerProshiwki();
            onShowHidePribor(FINDANDCONN_RHF);
        }

        /// <summary>
        /// OSCILL IN1 Пользовательский интерфейс пользователя proc_Oscill_win_proc
        /// </summary>
        private void OnOscil_IN1(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Oscil_1);
        }
        /// <summary>
        /// OSCILL IN1 RMS Пользовательский интерфейс пользователя proc_Oscill_win_proc
        /// </summary>
        private void OnOscil_IN1_RMS(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Oscil_1_RMS);
        }
        /// <summary>
        /// OSCILL IN2 RMS Пользовательский интерфейс пользователя proc_Oscill_win_proc
        /// </summary>
        private void OnOscil_IN2_RMS(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Oscil_2_RMS);
        }
        /// <summary>
        /// OSCILL IN2 Пользовательский интерфейс пользователя proc_Oscill_win_proc
        /// </summary>
        private void OnOscil_IN2(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Oscil_2);
        }
        /// <summary>
        /// Мультиметр F1 открываем пользовательский интерфейс
        /// </summary>
        private void OnMult_1_U_F(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(Mult_1_F);
            // Uses the same ADC1 check as OnMult_1_U, but sends the message to the frequency
            // multimeter, which OnMult_1_F toggles without this step.
            if (this.Mult_1_F.IsVisible && retdrv != null)
            {
                DrvRetHF64.RetomHF64_Parameters _RetomHF64_Parameters_ = retdrv._RetomHF64_Parameters_;
                if (_RetomHF64_Parameters_ != null)
                {
                    if (_RetomHF64_Parameters_.ADC1.ParamADC.bOn.HasValue && _RetomHF64_Parameters_.ADC1.ParamADC.bOn.Value)
                    {
                        Mult_1_F.ReceiveMsg(20, 70, Mult_1_F, null);
                    }
                }
            }
        }
        /// <summary>
        /// Нано Секундомер
        /// </summary>
        private void OnMSec(object sender, RoutedEventArgs e)
        {
            onShowHidePribor(MSec);
        }
    }
}
