/*
 * Holds the state of the WPF window that sets up and shows a frequency-response sweep: sweep
 * inputs, instrument settings, measured levels and chart limits, each stored as a property. Most
 * setters write a backing field and then refresh one named control through
 * UpdateDataFrameworkElement or UpdateVisibleDataFrameworkElement, which keeps the screen in step
 * with the value. The setters of the sweep inputs (dFц, dFш, dF1, dF2, dF, dU) each call
 * CheckErrorsParam. That method works out the band edges and the converted level, switches the
 * error labels, and enables the start button only when the combined error label is collapsed.
 * Several backing fields are static and are therefore shared by every AFC instance. Threads with
 * volatile flags near the end coordinate background sweep, sine and FFT work with the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using DrvRetHF64;

namespace RetomHF64_HAND
{
    /// Логика взаимодействия для AFC.xaml
  [Serializable]
   public partial class AFC : WindowPribor 
    {
        #region  Передаваемые параметры прибору 
        private double _dFц1;
        public double dFц1 
        { 
            get { return _dFц1; }
            set 
            { 
                // The setter stores the value and refreshes tbFц1. It then calls onLostFocusFц
                // with boChange_dFц held false for the length of that call. The flag is set to
                // true afterwards, whatever it held before.
                _dFц1 = value; 
                WindowPribor.UpdateDataFrameworkElement(tbFц1);
                boChange_dFц = false;
                onLostFocusFц(null, null);
                boChange_dFц = true;
            } 
        }
        /// <summary>
        /// Static, so the selected band position is shared by all AFC windows, not kept per
        /// instance.
        /// </summary>
        private static double _dSelect_Polosa;
        public double dSelect_Polosa
        {
            get { return _dSelect_Polosa; }
            set
            {
                // The control is refreshed before OnMoveLine runs, so the handler sees the new
                // value both in the property and in select_polosa.
                _dSelect_Polosa = value;
                WindowPribor.UpdateDataFrameworkElement(select_polosa);
                OnMoveLine(null, null);
            }
        }

        #region  Проверка наличия прибора
        private byte _iCheckPribor;
        public byte iCheckPribor
        {
            get { return _iCheckPribor; }
            set
            {
                // The image_shema refresh goes through proc_func_const.proc rather than
                // WindowPribor. NotifyPropertyChanged is also raised, so bindings on iCheckPribor
                // update too.
                _iCheckPribor = value;
                proc_func_const.proc.UpdateDataFrameworkElement(image_shema);
                NotifyPropertyChanged("iCheckPribor");
            }
        }
        #endregion  Проверка наличия прибора
        private bool bo1111;
        #region  Ошибки параметры  АЧХ 
        /// <summary>
        /// _vErr is the combined flag that CheckErrorsParam derives. _vErr1 to _vErr9 each back the
        /// one label lbErr1 to lbErr9 that its property refreshes.
        /// </summary>
        private Visibility _vErr;
        private Visibility _vErr1;
        private Visibility _vErr2;
        private Visibility _vErr3;
        private Visibility _vErr4;
        private Visibility _vErr5;
        private Visibility _vErr6;
        private Visibility _vErr7;
        private Visibility _vErr8;
        private Visibility _vErr9;
        public Visibility vErr
        {
            get { return _vErr; }
            set
            {
                _vErr = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr);
            }
        }
        public Visibility vErr1
        {
            get { return _vErr1; }
            set
            {
                _vErr1 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr1);
            }
        }
        public Visibility vErr2
        {
            get { return _vErr2; }
            set
            {
                _vErr2 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr2);
            }
        }
        public Visibility vErr3
        {
            get { return _vErr3; }
            set
            {
                _vErr3 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr3);
            }
        }
        public Visibility vErr4
        {
            get { return _vErr4; }
            set
            {
                _vErr4 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr4);
            }
        }
        public Visibility vErr5
        {
            get { return _vErr5; }
            set
            {
                _vErr5 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr5);
            }
        }
        public Visibility vErr6
        {
            get { return _vErr6; }
            set
            {
                _vErr6 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr6);
            }
        }
        public Visibility vErr7
        {
            get { return _vErr7; }
            set
            {
                _vErr7 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr7);
            }
        }
        public Visibility vErr8
        {
            get { return _vErr8; }
            set
            {
                _vErr8 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr8);
            }
        }
        public Visibility vErr9
        {
            get { return _vErr9; }
            set
            {
                _vErr9 = value;
                WindowPribor.UpdateVisibleDataFrameworkElement(lbErr9);
            }
        }

        int icountprov = 0;
        public override bool CheckErrorsParam()
        {
            // The base check runs first. Its result is not used, and the return value below comes
            // only from the checks in this override.
            base.CheckErrorsParam();
            // By default the band edges are the values entered directly for Fmin and Fmax.
            double f1 = dF1, f2 = dF2;

            // In center/width mode (iSetUpАЧХ == 1) the edges come from dFц and dFш. For example,
            // dFц = 1000 and dFш = 200 give f1 = 900 and f2 = 1100.
            if (iSetUpАЧХ == 1)
            {
                f1 = dFц - dFш / 2.0;
                f2 = dFц + dFш / 2.0;
                // The backing fields are written directly, not through dF1 and dF2. Those setters
                // call CheckErrorsParam again, which would recurse without end. This also means
                // tbF1 and tbF2 are not refreshed here.
                _dF1_ = f1;
                _dF2_ = f2;
            }
            // iTypeView2 selects how dU becomes dUo for the level checks. 0 uses the raw value,
            // and 1 and 2 call ConvertVTodB with different mode arguments. Any other value leaves
            // dUo as it was after the previous call.
            switch (iTypeView2)
            {
                case 0: dUo = dU; break;
                case 1: dUo = proc_func_const.proc.ConvertVTodB(dU, 104, 75.0, 1d, 75.0); break;
                case 2: dUo = proc_func_const.proc.ConvertVTodB(dU, 103, 75.0, 1d, 75.0); break;
            }
            // vErr1 flags an empty or inverted band: f1 equal to f2 counts as an error.
            vErr1 = f1 >= f2 ? Visibility.Visible : Visibility.Collapsed;
            // The frequency limit checks are strict, so an edge exactly equal to its minimum or
            // maximum passes.
            vErr3 = f1 > dF1max ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = f1 < dF1min ? Visibility.Visible : Visibility.Collapsed;
            vErr5 = f2 > dF2max ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = f2 < dF2min ? Visibility.Visible : Visibility.Collapsed;
            vErr6 = dUo > dU1max ? Visibility.Visible : Visibility.Collapsed;
            vErr7 = dUo < dU1min ? Visibility.Visible : Visibility.Collapsed;
            // vErr8 flags a step larger than the band span, or a step that is not positive. With
            // f1 = 900, f2 = 1100 and dF = 250, the span of 200 is below 250, so the label shows.
            // With dF = 200 it stays collapsed.
            vErr8 = Math.Abs(f1 - f2) < dF || dF <= 0 ? Visibility.Visible : Visibility.Collapsed;
            // vErr9 is read here but not recomputed by this method, so whatever value it currently
            // holds still counts toward the combined flag.
            vErr = vErr1 == Visibility.Visible || vErr2 == Visibility.Visible || vErr3 == Visibility.Visible ||
                   vErr4 == Visibility.Visible || vErr5 == Visibility.Visible || vErr6 == Visibility.Visible ||
                   vErr7 == Visibility.Visible || vErr8 == Visibility.Visible || vErr9 == Visibility.Visible
                 ? Visibility.Visible : Visibility.Collapsed;
            // The null check lets validation run from setters that fire before btnStartStop
            // exists.
            if (btnStartStop != null) btnStartStop.IsEnabled = vErr != Visibility.Visible;
            // Returns true only when no error label, vErr9 included, is visible.
            return vErr == Visibility.Collapsed;
        }

        #endregion     Ошибки параметры  АЧХ  
        #region      Тип активного АЧХ
        /// <summary>
        /// Maps a 1-based graph number to the 0-based iActiveView. For example, 3 selects view 2.
        /// Both 0 and 1 select view 0.
        /// </summary>
        public byte bNumberActiveGraph 
        {
            get { return _bNumberActiveGraph; } 
            set
            {
                _bNumberActiveGraph = value;
                if (_bNumberActiveGraph > 0)
                    iActiveView = (byte)(_bNumberActiveGraph - 1);
                else iActiveView = 0;
            }
        }
        private byte _bNumberActiveGraph;
        #endregion   Тип активного АЧХ
        #region   Режим настройки АЧХ
        /// <summary>
        /// Only refreshes the visibility of the four input groups; it does not rerun validation.
        /// The value 1 switches CheckErrorsParam to deriving the band from center and width.
        /// </summary>
        public byte iSetUpАЧХ
        {
            get { return _iSetUpАЧХ; }
            set
            {
                _iSetUpАЧХ = value;
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(gr_Fц);
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(gr_Fш);
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(gr_Fmin);
                proc_func_const.proc.UpdateVisibleDataFrameworkElement(gr_Fmax);
            }
        }

        private byte _iSetUpАЧХ;
        #endregion   Режим настройки АЧХ
        #region Fц
        /// <summary>
        /// Center frequency, used only in center/width mode. Every change reruns the full
        /// validation.
        /// </summary>
        public double dFц
        {
            get { return _dFц_; }
            set
            {
                _dFц_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbFц);
                CheckErrorsParam();
            }
        }

        private double _dFц_;
        #endregion   Fц
        #region Fш
        /// <summary>
        /// Band width, split evenly on both sides of dFц in center/width mode.
        /// </summary>
        public double dFш
        {
            get { return _dFш_; }
            set
            {
                _dFш_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbFш);
                CheckErrorsParam();
            }
        }

        private double _dFш_;
        #endregion   Fш
        #region Fmin
        /// <summary>
        /// In center/width mode, CheckErrorsParam overwrites this backing value with dFц − dFш/2
        /// without refreshing tbF1. The box can then show an older value than the property holds.
        /// </summary>
        public double dF1
        {
            get { return _dF1_; }
            set
            {
                _dF1_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbF1);
                CheckErrorsParam();
            }
        }

        private double _dF1_;
        #endregion   Fmin
        #region Fmax
        /// <summary>
        /// Upper band edge. In center/width mode it is overwritten with dFц + dFш/2, in the same
        /// way as dF1.
        /// </summary>
        public double dF2
        {
            get { return _dF2_; }
            set
            {
                _dF2_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbF2);
                CheckErrorsParam();
            }
        }

        private double _dF2_;
        #endregion   Fmax
        #region dF
        /// <summary>
        /// Sweep step. Validation needs it to be positive and no larger than the band span.
        /// </summary>
        public double dF
        {
            get { return _F_; }
            set
            {
                _F_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbF);
                CheckErrorsParam();
            }
        }

        private double _F_;
        #endregion   Fstep
        #region U
        /// <summary>
        /// Requested level. CheckErrorsParam converts it to dUo according to iTypeView2 before
        /// comparing it with dU1min and dU1max.
        /// </summary>
        public double dU
        {
            get { return _dU_; }
            set
            {
                _dU_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbU);
                CheckErrorsParam();
            }
        }

        private double _dU_;
        #endregion    U

        #endregion  Передаваемые параметры прибору

         #region    Измерительная аппаратура   (Частота, напряжение, резисторы и  так далее)
            #region Резистор 1    
            public double dR1
            {
                get { return _dR1_; }
                set
                {
                    _dR1_ = value;
                    WindowPribor.UpdateDataFrameworkElement(tbR1);
                }
            }
            
            private double _dR1_;
            #endregion    Резистор 1 
            
            #region Резистор 2
            public double dR2
            {
                get { return _dR2_; }
                set
                {
                    _dR2_ = value;
                    WindowPribor.UpdateDataFrameworkElement(tbR2);
                }
            }

            private double _dR2_;
            #endregion   Резистор 2

            #region Опроненое напряжение
            /// <summary>
            /// An auto-property: setting it refreshes no control.
            /// </summary>
            public double dUadc2 { get; set; }
            #endregion   Опроненое напряжение

            #region Тизмеритель    
        /// <summary>
        /// Stores the selection and refreshes only cbT_Izm; the setter does not validate the value.
        /// </summary>
        public int iTizm 
        {
        get { return _iTizm; } 
        set
        {
            _iTizm = value;
            WindowPribor.UpdateDataFrameworkElement(cbT_Izm);
        }
        }
        private int _iTizm;
            #endregion     Тизмеритель

            #region Rin
        public int iRin 
        {
        get { return _iRin; } 
        set
        {
            _iRin = value;
            WindowPribor.UpdateDataFrameworkElement(cbRin_Izm);
        }
        }
        private int _iRin;
            #endregion     Rin

        #region Rout
        public int iRout 
        {
        get { return _iRout; } 
        set
        {
            _iRout = value;
            WindowPribor.UpdateDataFrameworkElement(cbRout_Gen);
        }
        }
        private int _iRout;
            #endregion     Rout
        
            #region Тизм (время измерения)
            /// <summary>
            /// Plain auto-property with no control refresh, unlike iTizm, which is refreshed
            /// through cbT_Izm.
            /// </summary>
            public double dTizm { get; set; }
            #endregion Тизм (время измерения)

        #region Ск (ёмкость кабеля)
        /// <summary>
        /// Stores the cable capacitance choice and refreshes cbСкабеля. The numeric capacitance is
        /// held separately in dС_cable.
        /// </summary>
        public int iCk
        {
            get { return _iCk; }
            set
            {
                _iCk = value;
                WindowPribor.UpdateDataFrameworkElement(cbСкабеля);
            }
        }
        private int _iCk;
        #endregion    Ск (ёмкость кабеля)
        #endregion    Измерительная аппаратура   (Частота, напряжение, резисторы и  так далее)

         #region    Выходные параметры АЧХ
            #region Ftek
        /// <summary>
        /// Current sweep frequency, clamped from below at dF1 with no upper clamp. With dF1 = 900,
        /// setting 850 stores 900. The progress bar value is assigned directly before both controls
        /// are refreshed.
        /// </summary>
        public double dFtek 
        {
            get { return _dFtek_; }
            set 
            {
                _dFtek_ = value < dF1 ? dF1 : value;
                pbWork.Value = _dFtek_;
                WindowPribor.UpdateDataFrameworkElement(tbFtek);
                WindowPribor.UpdateDataFrameworkElement(pbWork);
            }
        }
        private double _dFtek_;
            #endregion   Ftek

            #region Atek(Напряжение на входе и выходе по модулю)
            /// <summary>
            /// Setting the amplitude also derives both of its level readings through their own
            /// setters, so three controls update from one assignment.
            /// </summary>
            public double dAtek
            {
                get { return _dAtek_; }
                set
                {
                    _dAtek_ = value;
                    WindowPribor.UpdateDataFrameworkElement(tbAtek);
                  
                    // Level as power into 75 ohms, in dB relative to a milliwatt:
                    // 10·log10(V²·1000/75). For example, V = 1 gives 10·log10(13.33) ≈ 11.25.
                    // Results below −100 are floored at −100.
                    dAtekBm0 = 10.0 * Math.Log10(proc_func_const.proc.CheckZero(value * value, 1e-12) * 1000.0 / 75.0);
                    if (dAtekBm0 < -100) dAtekBm0 = -100;
                    // Voltage ratio in dB against the constant: 20·log10(V/0.7746). For example, V
                    // = 1 gives about 2.22, and V equal to the constant gives 0. This result is
                    // also floored at −100.
                    dAtekBn = 20.0 * Math.Log10(proc_func_const.proc.CheckZero(value, 1e-12) / 0.77459666924148337703585307995648);
                    if (dAtekBn < -100) dAtekBn = -100;
               }
            }
            private double _dAtek_;
            #endregion       Atek(Напряжение на входе и выходе по модулю)

            #region AtekBm0(Напряжение на входе и выходе по модулю)
            public double dAtekBm0
            {
                get { return _dAtekBm0_; }
                set
                {
                    _dAtekBm0_ = value;
                    WindowPribor.UpdateDataFrameworkElement(tbdAtekBm0);

                }
            }

            private double _dAtekBm0_;
            #endregion       AtekBm0(Напряжение на входе и выходе по модулю)

            #region AtekBn(Напряжение на входе и выходе по модулю)
            public double dAtekBn
            {
                get { return _dAtekBn_; }
                set
                {
                    _dAtekBn_ = value;
                    WindowPribor.UpdateDataFrameworkElement(tbdAtekBn);
                }
            }

            private double _dAtekBn_;
            #endregion       AtekBn(Напряжение на входе и выходе по модулю)

            #region Aout
        /// <summary>
        /// The output amplitude uses the same two conversions and the same −100 floor as dAtek,
        /// feeding dAoutBm0 and dAoutBn.
        /// </summary>
        public double dAout 
        {
            get { return _dAout_; } 
            set
            {
                _dAout_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbAout);
                dAoutBm0 = 10.0 * Math.Log10(proc_func_const.proc.CheckZero(value * value, 1e-12) * 1000.0 / 75.0);
                if (dAoutBm0 < -100) dAoutBm0 = -100;
                dAoutBn = 20.0 * Math.Log10(proc_func_const.proc.CheckZero(value, 1e-12) / 0.77459666924148337703585307995648);
                if (dAoutBn < -100) dAoutBn = -100;

            }
        }
        private double _dAout_;
            #endregion   Aout  Напряжение на выходе по модулю

            #region AoutBm0(Напряжение на входе и выходе по модулю)
        /// <summary>
        /// Written by the dAout setter; on its own it only refreshes its text box.
        /// </summary>
        public double dAoutBm0 
        {
            get { return _dAoutBm0_; } 
            set
            {
                _dAoutBm0_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbdAoutBm0);

            }
        }
        private double _dAoutBm0_;
            #endregion       AoutBm0(Напряжение на входе и выходе по модулю)

            #region AoutBn(Напряжение на входе и выходе по модулю)
        public double dAoutBn 
        {
        get { return _dAoutBn_; } 
        set
        {
            _dAoutBn_ = value;
            WindowPribor.UpdateDataFrameworkElement(tbdAoutBn);
        }
        }

        private double _dAoutBn_;
            #endregion       AoutBn(Напряжение на входе и выходе по модулю)

        #region Fполоса_Центральное, Левое и Правое

        /// <summary>
        /// The center, left and right band frequencies are plain display values. Nothing in the
        /// shown code links them to each other or to dFpolosa.
        /// </summary>
        public double dFpolosa_Central 
        {
            get { return _dFpolosa_Central; } 
            set
            {
                _dFpolosa_Central = value;
                WindowPribor.UpdateDataFrameworkElement(tbFpolosa_Central);
            }
        }
        private double _dFpolosa_Central;
        public double dFpolosa_Left 
        {
            get { return _dFpolosa_Left; } 
            set
            {
                _dFpolosa_Left = value;
              
                WindowPribor.UpdateDataFrameworkElement(tbFpolosa_Left);
            }
        }
        private double _dFpolosa_Left;
        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set
            {
                _dFpolosa_Right = value;

                WindowPribor.UpdateDataFrameworkElement(tbFpolosa_Right);
            }
        }
        private double _dFpolosa_Right;
        #endregion Fполоса_Центральное, Левое и Правое

            #region Fполоса
        /// <summary>
        /// Stores the band value and refreshes tbFpolosa. Nothing here derives it from the left and
        /// right frequencies.
        /// </summary>
        public double dFpolosa 
        {
            get { return _dFpolosa_; } 
            set
            {
                _dFpolosa_ = value;
                WindowPribor.UpdateDataFrameworkElement(tbFpolosa);
            }
            }
        private double _dFpolosa_;
            #endregion   Fполоса

            #region Ampl -размах на выводе

        double Ampl;

            #endregion   Ampl -размах на выводе

            #region NeravnAFC

        /// <summary>
        /// Stores the unevenness value and refreshes tbNeravnAFC. Whether its label lbNeravnAFC is
        /// shown is decided in the iTypeView setter.
        /// </summary>
        public double dNeravnAFC 
        {
        get { return _dNeravnAFC_; } 
        set
        {
            _dNeravnAFC_ = value;
            WindowPribor.UpdateDataFrameworkElement(tbNeravnAFC);
        }
        }
        private double _dNeravnAFC_;

            #endregion NeravnAFC

            #region Predel U
        byte _iPredelU;
        /// <summary>
        /// Storing the range triggers onPredelU right away, so the handler always sees the new
        /// value.
        /// </summary>
        public byte iPredelU 
        {
        get { return _iPredelU; } 
        set 
        {
        _iPredelU = value; 
        onPredelU();
        }
        }
            #endregion  Predel U

            #region  Тип View
        byte _iActiveView;
        public byte iActiveView 
        {
        get { return _iActiveView; } 
        set 
        { 
            _iActiveView = value; 
            // The null check lets this run before cbActiveView exists, for example when
            // bNumberActiveGraph is set early.
            if(cbActiveView!=null)
            WindowPribor.UpdateDataFrameworkElement(cbActiveView);
        }
        }

            uint iTypeViewNextStep=0, iTypeViewStep=0;

        /// <summary>
        /// Static, so the view type is shared by all windows of this class.
        /// </summary>
        public static uint _iTypeView = 0;
        public uint iTypeView 

        {

            get { return _iTypeView; } 

            set 

            { 

                _iTypeView = value; 
                if(cbTypeView!=null)
                WindowPribor.UpdateDataFrameworkElement(cbTypeView);

            if(lbNeravnAFC!=null)
            {
                 // The unevenness label is collapsed only when iTypeView is 0 and the dB/V flag is
                 // set; otherwise it is visible. Changing cbGraph_dB_V alone does not update the
                 // label, because only this setter recomputes it.
                 lbNeravnAFC.Visibility = (iTypeView==0 && cbGraph_dB_V==true) ? Visibility.Collapsed : Visibility.Visible;
                 WindowPribor.UpdateVisibleDataFrameworkElement(lbNeravnAFC);
                
            }
            } 

        }

        /// <summary>
        /// Static and starting at 1. Until it is changed, CheckErrorsParam converts dU with
        /// ConvertVTodB's first mode.
        /// </summary>
        public static uint _iTypeView2 = 1;
        public uint iTypeView2 

        {

            get { return _iTypeView2; } 

            set 

            { 

            _iTypeView2 = value;
            // Unlike the cbTypeView refresh, this one has no null check on cbTypeView2.
            WindowPribor.UpdateDataFrameworkElement(cbTypeView2);
            } 

        }
        public uint oldiTypeView2=0;
            #endregion   Тип View
        #region Задержка
        /// <summary>
        /// Static auto-property, so one pause value applies to every instance and refreshes no
        /// control.
        /// </summary>
        public static double dTpause { get; set; }
        #endregion Задержка
            #region Различные графики
            #region cbGraph_3
        bool _cb3Graph = false;
        /// <summary>
        /// Stores the overlay flag and refreshes cb_Nalogenie.
        /// </summary>
        public bool cb3Graph 
        {
        get { return _cb3Graph; } 
        set 
        {
        _cb3Graph = value; 
        WindowPribor.UpdateDataFrameworkElement(cb_Nalogenie);
        }
        }
            #endregion cbGraph_3
            #region cbGraph_Scan
        bool _cbGraph_Scan = false;
        /// <summary>
        /// Stores the scan flag and refreshes cb_Scan.
        /// </summary>
        public bool cbGraph_Scan 
        {
        get { return _cbGraph_Scan; } 
        set 
        {
        _cbGraph_Scan = value; 
        WindowPribor.UpdateDataFrameworkElement(cb_Scan);
        }
        }
            #endregion cbGraph_Scan
            #region cbGraph_DBV
        bool _cbGraph_DBV = false;
        /// <summary>
        /// Also read by the iTypeView setter to decide whether lbNeravnAFC shows.
        /// </summary>
        public bool cbGraph_dB_V 
        {
        get { return _cbGraph_DBV; } 
        set 
        {
        _cbGraph_DBV = value;
        WindowPribor.UpdateDataFrameworkElement(cb_dB_V);
        }
        }
            #endregion cbGraph_DBV
            #endregion   Различные графики
            #region С кабеля
        /// <summary>
        /// Cable capacitance starts at 800 until it is set.
        /// </summary>
        double _dС_cable = 800;
        public double dС_cable 
        {
        get { return _dС_cable; } 
        set 
        {
        _dС_cable = value; 
        WindowPribor.UpdateDataFrameworkElement(tbС_cable);
        }
        }
            #endregion С кабеля
            #region Компенсация
        bool _cbKompensacia = false;
        /// <summary>
        /// Stores the compensation flag and refreshes cb_Kompensacia.
        /// </summary>
        public bool cbKompensacia 
        {
        get { return _cbKompensacia; } 
        set 
        {
        _cbKompensacia = value; 
        WindowPribor.UpdateDataFrameworkElement(cb_Kompensacia);
        }
        }
            #endregion Компенсация
            #region            Поменять масштаб графиков

        /// <summary>
        /// The axis limit values are static and shared across instances. Their cbXmin to cbYmax
        /// flags are per-instance fields.
        /// </summary>
        private static double _dXmin; 
        public double dXmin 
        {
            get { return _dXmin; }
            set
            {
                _dXmin = value; WindowPribor.UpdateDataFrameworkElement(minX);
            }
        }
        private static double _dXmax;
        public double dXmax {
            get { return _dXmax; }
            set
            {
                _dXmax = value; WindowPribor.UpdateDataFrameworkElement(maxX);
            }
        }
        private static double _dYmin;
        public double dYmin {
            get { return _dYmin; }
            set
            {
                _dYmin = value; WindowPribor.UpdateDataFrameworkElement(minY);
            }
        }
        private static double _dYmax;
        public double dYmax {
            get { return _dYmax; }
            set
            {
                _dYmax = value; WindowPribor.UpdateDataFrameworkElement(maxY);
            }
        }
        /// <summary>
        /// Each flag refreshes only its own check box; changing a flag does not touch the matching
        /// limit value.
        /// </summary>
        bool _cbXmin, _cbXmax, _cbYmin, _cbYmax;
        public bool cbXmin 
        {
            get { return _cbXmin; }
            set
            {
                _cbXmin = value; WindowPribor.UpdateDataFrameworkElement(cb_minX);
            }
        }
        public bool cbXmax 
        {
            get { return _cbXmax; }
            set
            {
                _cbXmax = value; WindowPribor.UpdateDataFrameworkElement(cb_maxX);
            }
        }
        public bool cbYmin 
        {
            get { return _cbYmin; }
            set
            {
                _cbYmin = value; WindowPribor.UpdateDataFrameworkElement(cb_minY);
            }
        }
        public bool cbYmax 
        {
            get { return _cbYmax; }
            set
            {
                _cbYmax = value; WindowPribor.UpdateDataFrameworkElement(cb_maxY);
            }
        }
        double _dH1;
        string _dHoriz;
        string _dVert;
      
    ViewModelAFC_New mm;
        
       private bool _boPredel = false;
       private double[] arr2;
       bool _cbH1 ;
            #endregion  Поменять масштаб графиков

            bool _boMKB;
            #region  Таймер и треды
       /// <summary>
       /// Each worker thread has a matching volatile stop flag, so a stop request written on one
       /// thread is seen by the loop on another without a lock.
       /// </summary>
       System.Threading.Thread ThreadCalcSin;
       volatile bool boStopCalcSin;
       System.Threading.Thread ThreadCalcFFT;
       volatile bool boStopCalcFFT;
        /// <summary>
        /// These static flags are shared by all instances and, unlike the per-instance stop flags,
        /// are not volatile.
        /// </summary>
        public static bool boCalcSin, boCalcFFT;    
       #endregion  Таймер и треды
       #region измер
       /// <summary>
       /// volatile makes each read see the latest write from another thread. It does not make
       /// read-modify-write steps on the uint counters atomic.
       /// </summary>
       volatile bool boStart_Stop;                  // сигнал начала и останова
       volatile bool boStart_StopAFC;               // сигнал начала и останова сканирования АЧХ
       volatile uint ui32_GenSend;                  // передача запроса на приём
       volatile uint ui32_MultGet;                  // получение кол overflov
       volatile uint ui32_MultSendGet;              // Передача запроса для приёмника
       volatile bool boAFCReadyRead_Ampl;           // Готов к чтению амплитуды
       volatile bool boAFCReadySend_Gen;            // Готов к передаче генератору
       System.Threading.Thread ThreadAFC;           // Создание потока для построения графика
       volatile bool boStopAFC;                     // Остановка построения графика
       volatile bool boStartAFC;                    // Запуск построения графика

            #endregion измер
        double dStep;
        private DateTime startTime_;
        bool boLoad = false;
        bool boFirst = false;
        bool boFirstPoint = false;
        int RepeatPoint;
        double dF2_;
        double dF1_;
        double dF_;
        /// <summary>
        /// Converted level that CheckErrorsParam recomputes from dU and checks against dU1min and
        /// dU1max. It starts at 0 until the first validation runs.
        /// </summary>
        double dUo = 0;
         #endregion Процедуры и Функции АЧХ
    }
}
