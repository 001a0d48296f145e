/*
 * Holds the state of the RZ window as properties whose setters store a value and then pass a named
 * control to UpdateDataFrameworkElement or UpdateVisibleDataFrameworkElement, so assigning a
 * property is what refreshes the screen. The dF1, dF2, dF, dU and dI setters also rerun
 * CheckErrorsParam. That method recomputes the error-label visibilities, folds them into vErr and
 * enables btnStartStop only while vErr is Collapsed. The axis limits sit in static fields, so
 * every RZ instance shares them. The private fields at the end are flags, counters, arrays and
 * Thread handles, several of them volatile for reads across threads.
 */
using System;
using System.Threading;
using System.Windows;

using DrvRetHF64;
using proc_func_const;


namespace RetomHF64_HAND
{
    public partial class RZ : WindowPribor
    {
        #region private int iCheckpribor
        int _iCheckPribor = 0;
        public string sttext { get; set; }
        /// <summary>
        /// The setter refreshes image_shema through proc.UpdateDataFrameworkElement, a helper on
        /// proc, not the instance method the other setters use; _iCheckPribor starts at 0.
        /// </summary>
        public int iCheckPribor
        {
            set
            {
                _iCheckPribor = value;
                proc.UpdateDataFrameworkElement(image_shema);
            }
            get { return _iCheckPribor; }
        }
        #endregion

        #region private bool bo1111;
        bool bo1111 = false;
        #endregion

        #region private Visibility vStartGenInfo
        Visibility _vStartGenInfo = Visibility.Collapsed;
        public Visibility vStartGenInfo
        {
            set
            {
                _vStartGenInfo = value;
                UpdateVisibleDataFrameworkElement(lbStartGen);
                // After refreshing lbStartGen this setter calls proc.DoEvents(true), as
                // vCorrectInfo does; the vErr setters do not.
                proc.DoEvents(true);
            }
            get { return _vStartGenInfo; }
        }
        #endregion

        #region private Visibility vCorrectInfo
        Visibility _vCorrectInfo = Visibility.Collapsed;
        public Visibility vCorrectInfo
        {
            set
            {
                _vCorrectInfo = value;
                UpdateVisibleDataFrameworkElement(lbCorrect);
                proc.DoEvents(true);
            }
            get { return _vCorrectInfo; }
        }
        #endregion

        #region private Visibility vErr
        /// <summary>
        /// _vErr starts Collapsed, but _vErr1 through _vErr9 have no initializer, so each starts at
        /// default(Visibility), which is Visible, until first assigned.
        /// </summary>
        Visibility _vErr = System.Windows.Visibility.Collapsed;
        int icountprov = 0;
        public Visibility vErr
        {
            set
            {
                _vErr = value;
                UpdateVisibleDataFrameworkElement(lbErr);
            }
            get { return _vErr; }
        }
        #endregion

        #region private Visibility vErr1
        Visibility _vErr1;
        public Visibility vErr1
        {
            set
            {
                _vErr1 = value;
                UpdateVisibleDataFrameworkElement(lbErr1);
            }
            get { return _vErr1; }
        }
        #endregion

        #region private Visibility vErr2
        Visibility _vErr2;
        public Visibility vErr2
        {
            set
            {
                _vErr2 = value;
                UpdateVisibleDataFrameworkElement(lbErr2);
            }
            get { return _vErr2; }
        }
        #endregion

        #region private Visibility vErr3
        private Visibility _vErr3;
        public Visibility vErr3
        {
            get { return _vErr3; }
            set
            {
                _vErr3 = value;
                UpdateVisibleDataFrameworkElement(lbErr3);
            }
        }
        #endregion

        #region private Visibility vErr4
        private Visibility _vErr4;
        public Visibility vErr4
        {
            get { return _vErr4; }
            set
            {
                _vErr4 = value;
                UpdateVisibleDataFrameworkElement(lbErr4);
            }
        }
        #endregion

        #region private Visibility vErr5
        private Visibility _vErr5;
        public Visibility vErr5
        {
            get { return _vErr5; }
            set
            {
                _vErr5 = value;
                UpdateVisibleDataFrameworkElement(lbErr5);
            }
        }
        #endregion

        #region Visibility vErr6
        private Visibility _vErr6;
        public Visibility vErr6
        {
            get { return _vErr6; }
            set
            {
                _vErr6 = value;
                UpdateVisibleDataFrameworkElement(lbErr6);
            }
        }
        #endregion

        #region private Visibility vErr7
        private Visibility _vErr7;
        public Visibility vErr7
        {
            get { return _vErr7; }
            set
            {
                _vErr7 = value;
                UpdateVisibleDataFrameworkElement(lbErr7);
            }
        }
        #endregion

        #region private Visibility vErr8
        private Visibility _vErr8;
        public Visibility vErr8
        {
            get { return _vErr8; }
            set
            {
                _vErr8 = value;
                UpdateVisibleDataFrameworkElement(lbErr8);
            }
        }
        #endregion

        #region private Visibility vErr9
        private Visibility _vErr9;
        public Visibility vErr9
        {
            get { return _vErr9; }
            set
            {
                _vErr9 = value;
                UpdateVisibleDataFrameworkElement(lbErr9);
            }
        }
        #endregion

        #region public override bool CheckErrorsParam()
        /// <summary>
        /// Runs the base check first and discards its bool result, then recomputes each error flag
        /// from the current fields; returns true only when vErr ends Collapsed.
        /// </summary>
        public override bool CheckErrorsParam()
        {
            base.CheckErrorsParam();
            // Equal values count as an error here: dF1 = dF2 = 5 gives 5 >= 5, so vErr1 becomes
            // Visible.
            vErr1 = (dF1 >= dF2) ? Visibility.Visible : Visibility.Collapsed;
            // vErr3 is raised above dF1max and vErr2 below dF1min; a value exactly equal to a
            // limit passes, and the dF2 and dU checks below use the same strict comparisons.
            vErr3 = (dF1 > dF1max) ? Visibility.Visible : Visibility.Collapsed;
            vErr2 = (dF1 < dF1min) ? Visibility.Visible : Visibility.Collapsed;
            vErr5 = (dF2 > dF2max) ? Visibility.Visible : Visibility.Collapsed;
            vErr4 = (dF2 < dF2min) ? Visibility.Visible : Visibility.Collapsed;
            vErr6 = (dU > dU1max) ? Visibility.Visible : Visibility.Collapsed;
            vErr7 = (dU < dU1min) ? Visibility.Visible : Visibility.Collapsed;
            // Raised when dF is zero or negative, or wider than the gap between dF1 and dF2: with
            // the default dF 0.15625, dF1 = 10 and dF2 = 10.1 give 0.1 < 0.15625, so vErr8 shows;
            // dF2 = 10.2 gives about 0.2 and passes.
            vErr8 = ((Math.Abs(dF1 - dF2) < dF) | (dF <= 0)) ? Visibility.Visible : Visibility.Collapsed;
            // The flags are joined with non-short-circuit |, so every comparison is read; vErr9 is
            // not recomputed in this method and enters with whatever value it last held.
            vErr = ((vErr1 == Visibility.Visible) | (vErr2 == Visibility.Visible) | (vErr3 == Visibility.Visible) | (vErr4 == Visibility.Visible) | (vErr5 == Visibility.Visible) | (vErr6 == Visibility.Visible) | (vErr7 == Visibility.Visible) | (vErr8 == Visibility.Visible) | (vErr9 == Visibility.Visible)) ? Visibility.Visible : Visibility.Collapsed;
            // While btnStartStop is null the button is left alone, but the return value still
            // reports the result.
            if (btnStartStop != null) { btnStartStop.IsEnabled = (vErr == Visibility.Collapsed); }
            return (vErr == System.Windows.Visibility.Collapsed);
        }
        #endregion

        #region private double _dF1_;
        double _dF1_;
        /// <summary>
        /// Every assignment reruns the whole check, so setting dF1 and then dF2 validates twice:
        /// from dF1 = 1, dF2 = 2, setting dF1 = 3 first shows vErr1 (3 &gt;= 2) until dF2 = 4
        /// clears it.
        /// </summary>
        public double dF1
        {
            set
            {
                _dF1_ = value;
                UpdateDataFrameworkElement(tbF1);
                CheckErrorsParam();
            }
            get { return _dF1_; }
        }
        #endregion
        #region private double _dF2_;
        double _dF2_;
        public double dF2
        {
            set
            {
                _dF2_ = value;
                UpdateDataFrameworkElement(tbF2);
                CheckErrorsParam();
            }
            get { return _dF2_; }
        }
        #endregion
        #region private double _dF_; 
        /// <summary>
        /// This default is what the vErr8 check compares with the gap |dF1 − dF2| until dF is
        /// assigned.
        /// </summary>
        double _dF_ = 0.15625d;
        public double dF
        {
            set
            {
                _dF_ = value;
                UpdateDataFrameworkElement(tbF);
                CheckErrorsParam();
            }
            get { return _dF_; }
        }
        #endregion

        #region private double _dU_;
        double _dU_ = 1.0d;
        public double dU 
        {
            set
            {
                _dU_ = value;
                _dU_ = 1.0d;
                UpdateDataFrameworkElement(tbU);
                CheckErrorsParam();
            }
            get { return _dU_; }
        }
        #endregion
		
		#region public double dI 
        double _dI_ = 0.0d;
		/// <summary>
		/// dI refreshes no control; setting it only stores the value and reruns CheckErrorsParam.
		/// </summary>
		public double dI 
		{
			set
			{
				_dI_ = value;
				CheckErrorsParam();
			}
			get { return _dI_; }
		}
		#endregion
        #region private double _dR1_;
        double _dR1_;
        /// <summary>
        /// Unlike dF1 and dF2, the dR1 and dR2 setters only refresh their text box and never rerun
        /// CheckErrorsParam.
        /// </summary>
        public double dR1
        {
            set
            {
                _dR1_ = value;
			UpdateDataFrameworkElement(tbR1);
            }
            get { return _dR1_; }
        }
        #endregion

        #region private double _dR2_;
        double _dR2_;
        public double dR2
        {
            set
            {
                _dR2_ = value;
			UpdateDataFrameworkElement(tbR2);
            }
            get { return _dR2_; }
        }
        #endregion


        #region public double dUadc2
        /// <summary>
        /// Plain auto-property: assigning dUadc2, like dTizm below, refreshes no control and
        /// triggers no check.
        /// </summary>
        public double dUadc2 { get; set; }
        #endregion

        #region public int iTizm
        int _iTizm;
        /// <summary>
        /// iTizm, iRin and iRout are ints refreshed into cbT_Izm, cbRin_Izm and cbRout_Gen; iRin
        /// and iRout start explicitly at 0.
        /// </summary>
        public int iTizm
        {
            get { return _iTizm; }
            set
            {
                _iTizm = value;
                UpdateDataFrameworkElement(cbT_Izm);
            }
        }
        #endregion
        #region private int _iRin;
        int _iRin = 0;
        public int iRin
        {
            set
            {
				_iRin = value;
				UpdateDataFrameworkElement(cbRin_Izm);
            }
            get { return _iRin; }
        }
        
        #endregion
        #region private int _iRout;
        int _iRout = 0;
        public int iRout
        {
            set
            {
				_iRout = value;
				UpdateDataFrameworkElement(cbRout_Gen);
            }
            get { return _iRout; }
        }
		#endregion
		#region public double dTizm;
        public double dTizm { get; set; }
		#endregion
		
		#region private double _dFtek_
        double _dFtek_;
        /// <summary>
        /// dFtek, dAtek and dAout each refresh one text box and take part in no validation.
        /// </summary>
        public double dFtek
        {
            set
            {
                _dFtek_ = value;
                UpdateDataFrameworkElement(tbFtek);
            }
            get { return _dFtek_; }
        }
        #endregion
		
		#region private double _dAtek_;
        double _dAtek_;
        public double dAtek
        {
            set
			{
                _dAtek_ = value;
			UpdateDataFrameworkElement(tbAtek);
            }
            get { return _dAtek_; }
        }
        #endregion
		

		#region private double _dAout_;
        double _dAout_;
        public double dAout
        {
            set
			{
                _dAout_ = value;
			UpdateDataFrameworkElement(tbAout);
            }
            get { return _dAout_; }
        }
        #endregion


		#region private double _dFpolosa_Central_;
        /// <summary>
        /// The three band values start at 0, and dFpolosa below starts at 0 by default; each setter
        /// refreshes only its own text box.
        /// </summary>
        double _dFpolosa_Central = 0d;
        public double dFpolosa_Central
        {
			set
            {
                _dFpolosa_Central = value;
                UpdateDataFrameworkElement(tbFpolosa_Central);
            }
            get { return _dFpolosa_Central; }
        }
        #endregion
		
		#region private double _dFpolosa_Left_;
        double _dFpolosa_Left = 0d;
        public double dFpolosa_Left
        {
			set
            {
                _dFpolosa_Left = value;
                UpdateDataFrameworkElement(tbFpolosa_Left);
            }
            get { return _dFpolosa_Left; }
        }
        #endregion
		
		#region private double _dFpolosa_Right_;
        double _dFpolosa_Right = 0d;
        public double dFpolosa_Right
        {
			set
            {
                _dFpolosa_Right = value;
                UpdateDataFrameworkElement(tbFpolosa_Right);
            }
            get { return _dFpolosa_Right; }
        }
        #endregion
		
		#region private double _dFpolosa_;
        double _dFpolosa_;
        public double dFpolosa
        {
			set
            {
                _dFpolosa_ = value;
                UpdateDataFrameworkElement(tbFpolosa);
            }
            get { return _dFpolosa_; }
        }
        #endregion
        #region private double _dR_;
        /// <summary>
        /// dR, dZ, dX and dFi follow the same store-then-refresh pattern with no range check.
        /// </summary>
        double _dR_;
        public double dR
        {
            set
            {
                _dR_ = value;
			UpdateDataFrameworkElement(tbR);
            }
            get { return _dR_; }
        }
        #endregion
        #region private double _dZ_;
        double _dZ_;
        public double dZ
        {
            set
            {
                _dZ_ = value;
			UpdateDataFrameworkElement(tbZ);
            }
            get { return _dZ_; }
        }
        #endregion
        #region private double _dX_;
        double _dX_;
        public double dX
        {
            set
            {
                _dX_ = value;
			UpdateDataFrameworkElement(tbX);
            }
            get { return _dX_; }
        }
        #endregion
        #region private double _dFi_;
        double _dFi_;
        public double dFi
        {
            set
            {
                _dFi_ = value;
			UpdateDataFrameworkElement(tbFi);
            }
            get { return _dFi_; }
        }
        #endregion

        #region private double Ampl;
        /// <summary>
        /// Ampl is a plain double starting at 255, with no property and no refresh attached.
        /// </summary>
        double Ampl = 255;
        #endregion

        #region private byte _iPredelU;
        byte _iPredelU = 0x20;
        /// <summary>
        /// The byte is stored before onPredelU is called, so that method already sees the new
        /// value; the field starts at 0x20.
        /// </summary>
        public byte iPredelU
        {
            set
            {
                _iPredelU = value;
                onPredelU();
            }
            get { return _iPredelU; }
        }
        #endregion
        
        
        #region private byte _iPredelUвч;
        byte _iPredelUвч = 0x10;
        /// <summary>
        /// Same order as iPredelU: the new byte is stored and then onPredelUвч runs; the field
        /// starts at 0x10.
        /// </summary>
        public byte iPredelUвч
        {
            set
            {
                _iPredelUвч = value;
                onPredelUвч();
            }
            get { return _iPredelUвч; }
        }
        #endregion


    #region public static double dTpause { get; set; }
    /// <summary>
    /// Static, so one value is shared by every RZ instance.
    /// </summary>
    public static double dTpause { get; set; }
        #endregion


        #region public bool cb3Graph
        /// <summary>
        /// cb3Graph is refreshed into cb_Nalogenie, not into a control named after the property.
        /// </summary>
        bool _cb3Graph;
        public bool cb3Graph
        {
            set
            {
                _cb3Graph = value;
                UpdateDataFrameworkElement(cb_Nalogenie);
            }
            get { return _cb3Graph; }
        }
        #endregion
        #region public bool cbGraph_Scan
        bool _cbGraph_Scan;
        public bool cbGraph_Scan
        {
            set
            {
                _cbGraph_Scan = value;
                UpdateDataFrameworkElement(cb_Scan);
            }
            get { return _cbGraph_Scan; }
        }
        #endregion
		
        #region public bool cbGraph_dB_V
        bool _cbGraph_DBV;
        public bool cbGraph_dB_V
        {
            set
            {
                _cbGraph_DBV = value;
                UpdateDataFrameworkElement(cb_dB_V);
            }
            get { return _cbGraph_DBV; }
        }
        #endregion

        #region private bool _boPredel;
        bool _boPredel;
        /// <summary>
        /// Besides refreshing MidPredel, the setter raises NotifyPropertyChanged with the literal
        /// name "boPredel", which has to match the property name for listeners to react.
        /// </summary>
        public bool boPredel
        {
            set
            {
				_boPredel = value;
                UpdateVisibleDataFrameworkElement(MidPredel);
                NotifyPropertyChanged("boPredel");
			}
            get { return _boPredel; }
        }
        #endregion
        
        
        #region private bool _boPredelUвч;
        bool _boPredelUвч;
        /// <summary>
        /// One flag drives two elements, Вход_2_Uвч and wpRZ_Predel_Uвч, and then raises its own
        /// change notification by name.
        /// </summary>
        public bool boPredelUвч
        {
            set
            {
				_boPredelUвч = value;
                UpdateVisibleDataFrameworkElement(Вход_2_Uвч);
                UpdateVisibleDataFrameworkElement(wpRZ_Predel_Uвч);
                NotifyPropertyChanged("boPredelUвч");
			}
            get { return _boPredelUвч; }
        }
        #endregion
        bool _cbH1;
        public bool cbH1
        {
            set
            {
				_cbH1 = value;
				UpdateDataFrameworkElement(cb_H1);
            }
            get { return _cbH1; }
        }
        double _dH1;
        /// <summary>
        /// boChange_dH1 is false only while onLostFocusH1 runs with null sender and arguments, and
        /// true again afterwards; an exception from that handler would skip the reset and leave it
        /// false.
        /// </summary>
        public double dH1
        {
            set
            {
                _dH1 = value;
                UpdateDataFrameworkElement(tbH1);
                boChange_dH1 = false;
                onLostFocusH1(null, null);
                boChange_dH1 = true;
            }
            get { return _dH1; }
        }

        /// <summary>
        /// The backing fields are static while the properties are instance members, so setting
        /// dXmin on one RZ instance changes what every other instance reads; the limits start at 0
        /// and 9999.99.
        /// </summary>
        static double _dXmin = 0;
        static double _dXmax = 9999.99;
        static double _dYmin = 0;
        static double _dYmax = 9999.99;
        /// <summary>
        /// Each limit setter refreshes only its own control; nothing here compares a minimum with
        /// its maximum.
        /// </summary>
        public double dXmin
        {
            set
            {
                _dXmin = value;
			UpdateDataFrameworkElement(minX);
            }
            get { return _dXmin; }
        }
        public double dXmax
        {
            set
            {
                _dXmax = value;
			UpdateDataFrameworkElement(maxX);
            }
            get { return _dXmax; }
        }

        public double dYmin
        {
            set
            {
                _dYmin = value;
                UpdateDataFrameworkElement(minY);
            }
            get { return _dYmin; }
        }
        public double dYmax
        {
            set
            {
                _dYmax = value;
                UpdateDataFrameworkElement(maxY);
            }
            get { return _dYmax; }
        }

        /// <summary>
        /// cbXmin, cbXmax, cbYmin and cbYmax are per-instance flags refreshed into cb_minX,
        /// cb_maxX, cb_minY and cb_maxY, unlike the static limit values they sit beside.
        /// </summary>
        bool _cbXmin;
        public bool cbXmin
        {
            set
			{
                _cbXmin = value;
			UpdateDataFrameworkElement(cb_minX);
            }
            get { return _cbXmin; }
        }

        bool _cbXmax;
        public bool cbXmax
        {
            set
            {
                _cbXmax = value;
                UpdateDataFrameworkElement(cb_maxX);
            }
            get { return _cbXmax; }
        }

        bool _cbYmin;
        public bool cbYmin
        {
            set
            {
                _cbYmin = value;
                UpdateDataFrameworkElement(cb_minY);
            }
            get { return _cbYmin; }
        }

        bool _cbYmax;
        public bool cbYmax
        {
            set
			{
                _cbYmax = value;
                UpdateDataFrameworkElement(cb_maxY);
            }
            get { return _cbYmax; }
        }
		


        ViewModelRZ mm;

		/// <summary>
		/// Both caption strings are plain fields, so changing them refreshes no control by itself.
		/// </summary>
		String _dHoriz = "POWER vs. FREQUENCY";
		String _dVert = "POWER[dB]";


		#region private fields
        bool bostartTime_2 = false;
		double[] arr2 = null;
		Thread ThreadCalcSin = null;
		/// <summary>
		/// volatile makes a write on one thread visible to reads on another; boStopCalcSin starts
		/// true, while boStopCalcFFT has no initializer and starts false.
		/// </summary>
		volatile bool boStopCalcSin = true;
		Thread ThreadCalcFFT = null;
		volatile bool boStopCalcFFT;
		double[] arr2_ = null;
		const double dTime = 10d;

		/// <summary>
		/// These two flags are static and not volatile, unlike the per-instance stop flags, and
		/// both start true.
		/// </summary>
		public static bool boCalcSin = true;
		public static bool boCalcFFT = true;
		volatile bool boStart_Stop = false;
		volatile bool boStart_StopRZ = false;
		private byte iStep = 0;
		/// <summary>
		/// volatile makes each single read or write of these counters visible across threads, but a
		/// read-modify-write such as ++ is still not atomic.
		/// </summary>
		private volatile uint ui32_GenSend = 0;
		private volatile uint ui32_MultGet = 0;
		private volatile uint ui32_MultSendGet = 0;
		private volatile bool boRZReadyRead_Ampl = true; //готовый для получение данных, не занят
		private volatile bool boRZReadySend_Gen = true;  //готовый для установки ГГ, не занят
		Thread ThreadRZ = null;
		/// <summary>
		/// boStopRZ starts true and boStartRZ false, both volatile like the other run flags.
		/// </summary>
		private volatile bool boStopRZ = true;
		private volatile bool boStartRZ = false;
		private double dStep = 1;
		private bool boLoad = false;

		uint N;
		uint N_rms;

		/// <summary>
		/// Not volatile, unlike the ready flags above, so these carry no cross-thread visibility
		/// guarantee; they start at false and 0.
		/// </summary>
		bool boReadyGetData;
		int RepeatPoint;

		private double dU_sel = 0;
		#endregion
    }
}
