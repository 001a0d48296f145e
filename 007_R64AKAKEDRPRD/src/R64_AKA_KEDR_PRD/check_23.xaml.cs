/*
 * Runs a frequency sweep that measures a signal level at each step and plots level against
 * frequency in a WPF dialog. onStart sets the sweep range around the band Fн..Fв, configures ADC 1
 * and starts a worker thread running Do. Do advances dFtek by deltaF and triggers a single-shot
 * capture; ReceiveMsg, on the data reply, band-filters the samples with an FFT around dFtek, turns
 * their RMS into a dB level and adds the point to oxypGraph_AFC. The volatile flags
 * boReadySend_Gen and boReadyRead_Ampl pass control between the worker and the reply handler, and
 * a 10-second timeout forces the next step when no reply comes. When dFtek passes the top of the
 * range, a level line is drawn 3 dB below the maximum and the sweep stops; settings and curve can
 * also be saved to and loaded from XML, and OK stores a PNG of the graph as Base64 in ParamGraph1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Globalization;
using System.Reflection;
using System.Xml;
using OxyPlot;
using common_proc.Controls;
using DrvRetHF64;
using common_sp;
using proc_func_const;
using Proc;

namespace R64_AKA_KEDR_PRD {
	/// <summary>
	/// Логика взаимодействия для check_23.xaml
	/// </summary>
	public partial class check_23 : CheckMain {
		/// <summary>
		/// Allocates the parameter storage before building the XAML: 300 text slots in _Param and 5
		/// in _ParamGraph.
		/// </summary>
		public check_23() {
			_Param = new string[300];
			_ParamGraph = new string[5];
			InitializeComponent();
		}

		/// <summary>
		/// Chains to the parameterless constructor, so InitializeComponent has already run once
		/// when this body starts. Each assignment below goes through a setter that refreshes its
		/// bound control and, for dF1, dF2, dU and dFprm, re-runs CheckErrorsParam. Only the last
		/// values survive: Set_F replaces dF1 and dF2 with the band widened by 9000 Hz on each
		/// side, deltaF ends at 500 and dU at 2.
		/// </summary>
		public check_23(proc_func_const.GroupMediator Mediator)
			: this() {
			SetMediator(Mediator);
			// Value 3 makes SetTextForPredel hide and disable both range buttons, and it is the
			// value SaveXmlFileGraph writes as Pribors/In.
			iCheckPribor = (byte)3;

            oxypGraph_AFC.ReesterTypeRecord = (byte)3;

			iPredelU = 2;
			cb3Graph = true;
			// double.MinValue marks a value as not yet measured; OnAnnotation tests zatuch against
			// double.MinValue / 2 for the same purpose.
			dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
			dAtek_Z = double.MinValue;

			dF1 = 0;
			dF2 = 120;
			deltaF = 1;
			dU = 500 / 1000.0;

			dF1 = 0;
			dF2 = 120;
			deltaF = 1;
			dU = 1;

			dF1 = 210000;
			dF2 = 10000;
			deltaF = 1000;
			dU = 2;

			dF1 = 0;
			dF2 = 120;
			deltaF = 1;
			dU = 0;

			dXmin = 0;
			dXmax = 120;
			dYmin = 0;
			dYmax = 120;
			// dTpause is static, so this value (15, from iCountPoints) is shared by every instance
			// of the dialog.
			dTpause = iCountPoints;

			dF1 = 0;
			dF2 = 120;
			deltaF = 1;
			dU = 2;

			dFprm = 285000;

			InitializeComponent();

			// Setting dFprm also calls Set_F(false), which moves the sweep range: with Fн = 200000
			// and Fв = 204000, dF1 becomes 191000 and dF2 becomes 213000.
			dFprm = Fкч;

			SetNorma();
            // Passing false leaves Param5 untouched; only onStart passes true.
            Set_F(false);
			deltaF = 500;
			dU = 2;


			dAtek = dFtek = double.MinValue;

			// Axes[0] is the level axis and Axes[1] the frequency axis; OnAnnotation and onStart
			// rely on this order, and AssertAxes guards the indexing.
			if(oxypGraph_AFC.AssertAxes()) {
				var ax1 = oxypGraph_AFC.mm.Model.Axes[0];
				ax1.Title = "дБм";

				ax1.Maximum = 1;
				ax1.Minimum = 0;

				var ax2 = oxypGraph_AFC.mm.Model.Axes[1];
				ax2.Title = "Гц";

				ax2.Maximum = 1200000;
				ax2.Minimum = 0;
			}

			// Each series is cast to LineSeries; a series of another type makes the cast throw,
			// the empty catch swallows it, and the series after it keep their existing
			// interpolation.
			if(oxypGraph_AFC.mm != null && oxypGraph_AFC.mm.Model != null && oxypGraph_AFC.mm.Model.Series != null && oxypGraph_AFC.mm.Model.Series.Count > 0) {
				try {
					foreach(LineSeries ser in oxypGraph_AFC.mm.Model.Series.Select(t => (LineSeries)t)) {
						ser.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
					}
				}
				catch(Exception) {
				}
			}

			oxypGraph_AFC.mm.PolosasChanged += OnPolosa;
		}
		#region обработчик "Nалогенeние на 3 графика"
		/// <summary>
		/// Derives the sweep range from the band edges Fн and Fв, widened by 9000 Hz on each side
		/// and ordered so dF1 is the lower end, whichever order Fн and Fв come in. When bo is true,
		/// dFprm is also copied as text into Param5, which onStart then overwrites with "не изм.".
		/// </summary>
		private void Set_F(bool bo = true) {
            if (bo)
            {
                Param5 = this.dFprm.ToString();
            }
			dF1 = Math.Min(this.Fн, this.Fв) - 9000;
			dF2 = Math.Max(this.Fн, this.Fв) + 9000;
		}

        private int _iCountPoints_ = 8192;
		private int countBase = 65536;
		private int countMaxEl_1 = 2097152;
        private int countMaxEl_2 = 4194304;
		///<summary>
		/// записать PNG в ParamGraph1
		///</summary>
		public void SavePicture() {
			// Renders the graph at 735 x 377 pixels into a GUID-named PNG under
			// %temp%\dynamics\retomhf64\temp, reads it back and stores it as Base64 in
			// ParamGraph1. The loop repeats only when the generated name already exists, at most
			// 10 times; every other path breaks or returns after one attempt. ParamGraph1 is
			// cleared first, so it stays empty if rendering, reading or encoding fails.
			try {
				ParamGraph1 = string.Empty;

				string folder = Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";
				proc_func_const.proc.CheckCreateDirectory(folder);
				for(int icount = 0; icount < 10; icount++) {
					string path = Path.ChangeExtension(folder + Guid.NewGuid().ToString(), "png");
					if(!File.Exists(path)) {
						oxypGraph_AFC.oxypGraph.SaveBitmap(path, (int)(735), (int)(377), null);

						if(!File.Exists(path)) {
							break;
						}

						FileStream fs;
						byte[] bb;
						string ls_out = string.Empty;
						try {
							fs = new FileStream(path, FileMode.Open, FileAccess.Read);
							bb = new byte[fs.Length];
							fs.Read(bb, 0, (int)fs.Length);
							fs.Close();
						}
						catch(Exception exc) {
							Console.WriteLine("{0}", exc.Message);
							return;
						}

						// An empty file counts as a failure: the loop ends and ParamGraph1 stays
						// empty.
						if(bb.Length == 0) {
							break;
						}

						// Convert the binary input into Base64 string
						try {
							ls_out = Convert.ToBase64String(bb, 0, bb.Length);
							ParamGraph1 = ls_out;
						}
						catch(ArgumentNullException) {
							Console.WriteLine("Binary data array is null.");
							return;
						}
						break;
					}
				}
			}
			catch(Exception exc_) {
				Console.WriteLine("Ошибка записи picture в Data %s", exc_.ToString());
			}
		}

		/// <summary>
		/// The picture is saved before closing so the Base64 image is already in ParamGraph1 when
		/// the caller reads the result.
		/// </summary>
		public override void onOk(object sender, RoutedEventArgs e) {
			SavePicture();
			this.DialogResult = Result = true;
			this.Close();
		}

		#endregion

        double _dFprm_;
		public double dFprm {
			get {
				return _dFprm_;
			}
			// Besides storing the value, recomputes the sweep range through Set_F(false), so any
			// change to dFprm overwrites dF1 and dF2.
			set {
				_dFprm_ = value;
				proc.UpdateDataFrameworkElement(tbFprm);
				CheckErrorsParam();

                Set_F(false);
			}
		}
        double _dF1_;
		public double dF1{
			get {
				return _dF1_;
			}
			set {
				_dF1_ = value;
				proc.UpdateDataFrameworkElement(tbF1);
				CheckErrorsParam();
			}
		}
		///<summary>
		///  Проверка введённых значений в допустимых пределах
		///</summary>
		///<returns></returns>
		public override bool CheckErrorsParam() {
			// Checks both sweep ends against the single range dF1min..dF1max and enables the start
			// button only when both lie inside it. The null check lets the setters call this even
			// when btnStartStop does not exist yet.
			base.CheckErrorsParam();
			bool bo = true;
			if(dF1 < dF1min || dF1 > dF1max) {
				bo = false;
			}

			if(dF2 < dF1min || dF2 > dF1max) {
				bo = false;
			}
			if (btnStartStop != null)
			btnStartStop.IsEnabled = bo;

			return bo;
		}
        double _dF2_;
		public double dF2{
			get {
				return _dF2_;
			}
			set {
				_dF2_ = value;
				proc.UpdateDataFrameworkElement(tbF2);
				CheckErrorsParam();
			}
		}
        double _deltaF_;
		public double deltaF{
			get {
				return _deltaF_;
			}
			// Unlike the other frequency setters, this one does not re-run CheckErrorsParam; it
			// only refreshes tbdeltaU.
			set {
				_deltaF_ = value;
				proc.UpdateDataFrameworkElement(tbdeltaU);
			}
		}
        double _dU_;
        public double dU
        {
			get {
				return _dU_;
			}
			set {
				_dU_ = value;
				proc.UpdateDataFrameworkElement(tbU);
				CheckErrorsParam();
			}
		}

        double _dAtek_;
        public double dAtek
        {
			get {
				return _dAtek_;
			}
			set {
				_dAtek_ = value;
				proc.UpdateDataFrameworkElement(tbAtek);
			}
		}
        double _dAtek_Z_;
        public double dAtek_Z
        {
			get {
				return _dAtek_Z_;
			}
			set {
				_dAtek_Z_ = value;
				proc.UpdateDataFrameworkElement(tbAtek_Z);
			}
		}

        double _dFtek_;
        public double dFtek
        {
			get {
				return _dFtek_;
			}
			set {
				_dFtek_ = value;
				proc.UpdateDataFrameworkElement(tbFtek);
			}
		}
        double _dAout_;
        public double dAout
        {
			get {
				return _dAout_;
			}
			set {
				_dAout_ = value;
				proc.UpdateDataFrameworkElement(tbAout);
			}
		}

        /// <summary>
        /// The four band values refresh no control. They are reset to double.MinValue when a sweep
        /// starts and when OnAnnotation finds fewer than two crossings.
        /// </summary>
        double _dFpolosa_Central;
        public double dFpolosa_Central
        {
			get {
				return _dFpolosa_Central;
			}
			set {
				_dFpolosa_Central = value;
			}
		}

        double _dFpolosa_Left;
        public double dFpolosa_Left
        {
			get {
				return _dFpolosa_Left;
			}
			set {
				_dFpolosa_Left = value;
			}
		}

        double _dFpolosa_Right;
        public double dFpolosa_Right
        {
			get {
				return _dFpolosa_Right;
			}
			set {
				_dFpolosa_Right = value;
			}
		}

        double _dFpolosa_;
        public double dFpolosa
        {
			get {
				return _dFpolosa_;
			}
			set {
				_dFpolosa_ = value;
			}
		}

        byte _iPredelU;
        public byte iPredelU
        {
            get {
				return _iPredelU;
			}
            // Setting the range also calls onPredelU; the hardware range itself is sent by
            // StartOscilADC1 and by the auto-range branch of ReceiveMsg.
            set {
                _iPredelU = value;
                onPredelU();
            }
		}

        public static double dTpause{
			get;
			set;
		}

        bool _cb3Graph;
        public bool cb3Graph
        {
            get {
				return _cb3Graph;
			}
            set {
                _cb3Graph = value;
                proc.UpdateDataFrameworkElement(cb_Nalogenie);
            }
		}

		/// <summary>
		/// The axis limits live in static fields, so every instance of this dialog shares one set
		/// of limits; each setter also pushes the value into oxypGraph_AFC when it exists.
		/// </summary>
		private static double _dXmin;
		private static double _dXmax;
		private static double _dYmin;
		private static double _dYmax;

		public double dXmin{
			get{
				return _dXmin;
			}
			set{
				_dXmin = value;
				if (oxypGraph_AFC != null)
				{
				  oxypGraph_AFC.dXmin = value;
				}
				proc.UpdateDataFrameworkElement(minX);
			}
		}
		public double dXmax{
			get{
				return _dXmax;
			}
			set{
				_dXmax = value;
				if (oxypGraph_AFC != null)
				{
				  oxypGraph_AFC.dXmax = value;
				}
				proc.UpdateDataFrameworkElement(maxX);
			}
		}
		public double dYmin{
			get{
				return _dYmin;
			}
			set{
				_dYmin = value;
				if (oxypGraph_AFC != null)
				{
				  oxypGraph_AFC.dYmin = value;
				}
				proc.UpdateDataFrameworkElement(minY);
			}
		}
		public double dYmax{
			get{
				return _dYmax;
			}
			set{
				_dYmax = value;
				if (oxypGraph_AFC != null)
				{
				  oxypGraph_AFC.dYmax = value;
				}
				proc.UpdateDataFrameworkElement(maxY);
			}
		}

		/// <summary>
		/// Each flag enables one fixed axis limit. When all four are false the code returns the
		/// axes to automatic range; otherwise it applies the fixed limits through Set_AXES_MinMax.
		/// </summary>
		private bool _cbXmin;
		private bool _cbXmax;
		private bool _cbYmin;
		private bool _cbYmax;

		public bool cbXmin{
			get{
				return _cbXmin;
			}
			set{
				_cbXmin = value;
                proc.UpdateDataFrameworkElement(cb_minX);
			}
		}
		public bool cbXmax{
			get{
				return _cbXmax;
			}
			set{
				_cbXmax = value;
                proc.UpdateDataFrameworkElement(cb_maxX);
			}
		}
		public bool cbYmin{
			get{
				return _cbYmin;
			}
			set{
				_cbYmin = value;
                proc.UpdateDataFrameworkElement(cb_minY);
			}
		}
		public bool cbYmax{
			get{
				return _cbYmax;
			}
			set{
				_cbYmax = value;
                proc.UpdateDataFrameworkElement(cb_maxY);
			}
		}

		byte iCheckPribor;

        double Ampl;

		private bool bo1111;
		private int icountprov;
		private double Garm1;

		private const double iCountPoints = 15;

		private void OnPolosa(object sender, System.EventArgs e) {
		}

		/// <summary>
		/// Recomputes the level at dFprm and the crossings of the horizontal level line with the
		/// measured curve. The curve is the first series that has points and a non-empty title,
		/// which SetTitleActiveGraph gives only to the active graph; if none qualifies, line ends
		/// as the last series. Coordinates are data values (Hz and dB) even though ScreenPoint
		/// carries them.
		/// </summary>
		private void OnAnnotation(object sender, System.EventArgs e) {
			if(oxypGraph_AFC.AssertAxes()) {
				try {
					LineSeries line = (LineSeries)oxypGraph_AFC.GetSeries(0);
					foreach(var ser in oxypGraph_AFC.mm.Model.Series) {
						line = ser as LineSeries;
						if(line.Points.Count > 0 && line.Title != string.Empty)
							break;
					}
					if(line.Points.Count > 0 && oxypGraph_AFC.AssertAxes()) {
						ScreenPoint prev_point = new ScreenPoint(line.Points[0].X, line.Points[0].Y);

						if(oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0) {
							// The level line is modelled as a segment spanning the whole frequency
							// axis at the height of annotation 0, so every curve segment that
							// passes through that level crosses it.
							ScreenPoint spL = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum,
									((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
							ScreenPoint spR = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum,
									((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);


							List<ScreenPoint> zspCrossing = new List<ScreenPoint>();

							zatuch = double.MinValue;

							ScreenPoint spCrossing;
							for(int i = 1; i < line.Points.Count; i++) {
								ScreenPoint sp = new ScreenPoint(line.Points[i].X, line.Points[i].Y);
								// zatuch keeps its marker until the first point at or above dFprm,
								// so only that point sets the level. With dFprm = 200000 and
								// points every 500 Hz, the point at 200000 is taken, not the ones
								// after it.
								if(zatuch < double.MinValue / 2 && line.Points[i].X >= dFprm)
								{
									dAtek_Z = zatuch = line.Points[i].Y;
								}
								// The bool from proc.Crossing decides whether the intersection
								// written to spCrossing is kept.
								if(proc.Crossing(prev_point, sp, spL, spR, out spCrossing)) {
									zspCrossing.Add(spCrossing);
								}
								prev_point = sp;
							}

							// With fewer than two crossings no band can be bounded, so all four
							// band values return to the not-measured marker.
							if(zspCrossing.Count <= 1) {
								dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
							}
						}
					}
				}
				catch(Exception) { }
			}
		}

        protected double zatuch { get; set; }
		/// <summary>
		/// Sends command 39 of message 90 with byte 0 when switching off, or with the result of
		/// proc.SetBit(0, 1) when switching on.
		/// </summary>
		private void btnOnOff_K(bool boOn = true) {
			byte bb = 0;
			if (boOn)
				bb = (byte)proc.SetBit(bb, (byte)1);
			SendMsg(90, 39, bb);
		}
        public static int iCountDiv { get; set; }
        private double dStepF = 500.0;
        /// <summary>
        ///  запуск осциллограммы АЦП 1
        /// </summary>
        /// <returns></returns>
		bool StartOscilADC1() {
            // Configures ADC 1 for the next capture; Do calls this before every shot, so the
            // current iPredelU range is resent each step. It uses 262144 samples and a clock
            // divider of 8, giving 50 MHz / 8 = 6.25 MHz, which matches sample_rate (6250, treated
            // as kHz in ReceiveMsg).
            _iCountPoints_ = 256 * 1024;
			bool ret = true;
            iCountDiv = 8;
            uint i = (uint)(5e+07 / ((iCountDiv) * proc_func_const.proc.CheckZero(Fкч, 1e-06)));
            if(i < 10232)
                i = 10232;
            if(i > 524288)
                i = 524288;

            // The value sent is twice the number of samples that ReceiveMsg later copies into the
            // FFT buffer.
            SendMsg(20, 0x387, (uint)(2 * _iCountPoints_));// установить количество отсчетов с одной выборке и количество выборок 2^i

            SendMsg(20, 53, (byte)iCountDiv);//установить частоту дискретизации АЦП коэффициент деления частоты 50 МГц для сигналов
            SendMsg(20, 15, iPredelU);//установить предел  измерений
            byte addr = 0;
            SendMsg(20, 21, addr);

            SendMsg(20, 60);//Установить время накопления сигнала
            SendMsg(20, 1);

			// ret is never changed, so this always returns true.
			return ret;
		}
        /// <summary>
        /// запуск однократного измерения
        /// </summary>
        void ShotOscilADC1() {
            // Called after StartOscilADC1 in each Do step, and again after an auto-range change in
            // ReceiveMsg, which re-measures the same frequency.
            boReady = false;
			SendMsg(20, 48, (uint)1);
		}
        /// <summary>
        /// остановить осциллограмму АЦП 1
        /// </summary>
		void StopOscilADC1() {
			SendMsg(20, 2, this);
		}
		#region обработка os
		override public void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null) {
			// The base class handles the message first; nothing below runs unless boE is true.
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

			if(boE == false)
				return;


			TypeCode type1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
			TypeCode type2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
			TypeCode type3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

			switch(message) {
				// Message 121 carries ADC replies: command 50 makes the dialog request the data
				// with command 49, and command 905 brings the samples, which are processed here.
				// Both are ignored while _boStart_ is false, that is, before onStart has
				// configured ADC 1 or after a stop.
				case 121:
					switch(command) {
						case 905:
							if(!_boStart_) return;
							if(oParam1 != null) {
								Dispatcher.Invoke(new Action(() => {
									SendMsg(10001, 1, "ch23 АКА ПРД  данные с оссцил получены " + (textBlock1 != null ? textBlock1.Text : ""), null, null, null, null, null);
								}));

								// Only an array payload is processed. It is cast to double[], and
								// the whole computation runs on the UI thread through
								// Dispatcher.Invoke because it updates bound properties and the
								// graph.
								if(TypeCode.Object == Type.GetTypeCode(oParam1.GetType())) {
									double[] Arr = (double[])oParam1;
									Dispatcher.Invoke(new Action(() => {
										int ii = 0;
										for(ii = 0; ii < Arr.Length; ii++) {
											if(Math.Abs(Arr[ii]) > 5000 || ii > this._iCountPoints_)
												break;
										}

										string s;

										// The first _iCountPoints_ samples (262144 after
										// StartOscilADC1) form the FFT input; Array.Copy needs Arr
										// to hold at least that many.
										double[] arIN = new double[_iCountPoints_];
										Array.Copy(Arr, arIN, arIN.Length);

										Complex[] arOUT = Fourier.FFT(arIN);
										if(!_boStart_) return;
										Complex[] arOUT_filter = new Complex[arOUT.Length];

										// Keeps only the spectrum within ±250 Hz of the current
										// step frequency. The bin width is sample_rate * 1000 / N,
										// which is 6,250,000 / 262144 ≈ 23.84 Hz. For dFtek =
										// 200000 the start index is (int)(199750 / 23.84) - 1 =
										// 8377, and bins 8379 to 8399 (about 199771 to 200248 Hz)
										// are copied: 21 bins in all.
										double Finput = dFtek;
										double Fmin = Finput - 250;
										double Fmax = Finput + 250;
										double dStep = (double)((sample_rate * 1000) / arIN.Length);
										int ix = (int)(Fmin / proc.CheckZero(dStep, 0.000001/*1e-6*/)) - 1;
										if(ix < 0)
											ix = 0;
										// Only the positive-frequency half up to N/2 is copied, so
										// the mirrored negative-frequency bins stay zero in
										// arOUT_filter.
										for(int i = ix; i < arIN.Length / 2; i++) {
											if(!_boStart_) return;
											double f = dStep * i;
											if(f >= Fmin) {
												if(f > Fmax) {
													break;
												}
												arOUT_filter[i].Im = arOUT[i].Im;
												arOUT_filter[i].Re = arOUT[i].Re;
											}
										}

										// The inverse transform of the filtered spectrum holds
										// only the chosen band; its real part is used below.
										Complex[] arInput = Fourier.IFFT(arOUT_filter);
										if(!_boStart_) return;

										// The mean of the real part is removed before the RMS is
										// taken. Because this loop runs on the UI thread,
										// proc.DoEvents is called at most every 0.1 s to keep the
										// window responsive.
										double summax = 0;
										DateTime oo = DateTime.Now;
										foreach(Complex num in arInput) {
											if((DateTime.Now - oo).TotalSeconds > 0.1) {
												oo = DateTime.Now;
												proc.DoEvents(true);
											}

											summax += num.Re;
											if(!_boStart_) break;
										}

										summax = summax / arInput.Length;

										double sum = 0.0;

										for(int o = 0; o < arInput.Length; o++) {
											Complex numb = arInput[o];
											double d = numb.Re - summax;
											if(!_boStart_) break;
											sum += d * d;
										}
										if(!_boStart_) return;

										// dAtek is the standard deviation scaled as 2 * sqrt(sum /
										// N) / N. The level is 10 * log10(U² * 1000 / 75), the
										// power into 75 ohms in dBm; for example, U = 0.775 gives
										// 10 * log10(8.01) ≈ 9.0 dBm. U² goes through
										// proc.CheckZero with 1e-12 before the logarithm, and the
										// result is floored at -100.
										sum = 2 * Math.Sqrt(sum / arInput.Length) / arInput.Length;
										double dAtek = sum;
										double dAtek_Z = 10 * Math.Log10(proc.CheckZero(sum * sum, 0.000000000001/*1e-12*/) * 1000 / 75);
										if(dAtek_Z < -100.0) dAtek_Z = -100.0;

										// Auto-ranging: when the driver knows the current ADC 1
										// range, CalcPredelAuto decides from dAtek whether it must
										// change, using limit code 26. On a change, the new range
										// is stored and sent, the code waits 500 ms, sends command
										// 56 with 48 and shoots again at the same dFtek. It
										// returns without plotting; boReadySend_Gen false and a
										// fresh startTime_ keep Do waiting for the new reply.
										DrvRetHF64.RetomHF64_Parameters Parametr = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
										if(Parametr != null) {
											if(Parametr.ADC1.ParamADC.bPredel.HasValue) {
												byte bpred = (byte)(Parametr.ADC1.ParamADC.bPredel);

												if(DrvRetHF64.CorrectParam.CalcPredelAuto(
														20,
														dAtek,
														ref bpred,
														26, //26 - предел по напряжению 3В ,
														(object)drv)) {
													boReadySend_Gen = false;
													boReadyRead_Ampl = true;
													startTime_ = DateTime.Now;

													iPredelU = bpred;
													SendMsg(20, 15, bpred);
													proc_func_const.proc.ThreadSleep(500, 50, true);
													SendMsg(20, 56, (uint)48);
													SendMsg(10001, 1, "АЦП 1 запрос на данные осцилл однократно. Изменен предел", null, null, null, null, null);

													ShotOscilADC1();
													return;
												}
											}
										}

										// Assigning through this. updates the bound text boxes.
										// The locals of the same names hold the values until this
										// point, so an auto-range retry leaves the displayed
										// values unchanged.
										this.dAtek = dAtek;
										this.dAtek_Z = dAtek_Z;

										// Records the level into Param4..Param7 at four fixed
										// offsets from the band edges, matched within ±250 Hz: Fн
										// - 8000, Fн - 4000, Fв + 4000 and Fв + 8000. With Fн the
										// lower edge, the sweep starts at Fн - 9000 and steps 500
										// Hz, so Fн - 8000 is reached on the second step. Offsets
										// that are never reached keep the "не изм." text set by
										// onStart.
										if(Math.Abs(dFtek - (Fн - 8000)) < 250)
											Param4 = dAtek_Z.ToString();
										else if(Math.Abs(dFtek - (Fн - 4000)) < 250)
											Param5 = dAtek_Z.ToString();
										else if(Math.Abs(dFtek - (Fв + 4000)) < 250)
											Param6 = dAtek_Z.ToString();
										else if(Math.Abs(dFtek - (Fв + 8000)) < 250)
											Param7 = dAtek_Z.ToString();

										startTime_ = DateTime.Now;

										// The point is plotted as frequency in Hz against level in
										// dB on the active graph. The axes are then rescaled only
										// when no fixed limit is enabled.
										oxypGraph_AFC.AddPointToGraph((int)bNumberActiveGraph, dFtek, dAtek_Z);

										startTime_ = DateTime.Now;

										if(!cbXmax && !cbYmax && !cbYmin && !cbXmin) {
											oxypGraph_AFC.oxypGraph.ResetAllAxes();
											oxypGraph_AFC.oxypGraph.RefreshPlot(true);
										}
										else
											oxypGraph_AFC.Set_AXES_MinMax();

										s = string.Format("ch23 на график Freq = {1} кГц, уров = {0} дБ, Uизм {2} В, шаг {4}",
											 dAtek_Z, dFtek / 1000.0, dAtek, dAout, iStep);

										SendMsg(10001, 1, s, null, null, null, null, null);

										// Hands control back to Do: boReadySend_Gen true together
										// with boReadyRead_Ampl false is the exact condition for
										// Do to start the next step.
										boReadySend_Gen = true;
										boReadyRead_Ampl = false;
									}));
								}
							}
							break;
						case 50:
							if(!_boStart_) return;

							Dispatcher.Invoke(new Action(() => {
								SendMsg(10001, 1, "ch23 АКА ПРД  запрос данных с оссцил " + (textBlock1 != null ? textBlock1.Text : ""), null, null, null, null, null);

								SendMsg(20, 49);
							}));
							break;
						default:
							break;
					}
					break;
			}
		}
		#endregion

		/// <summary>
		/// Makes graph iNumGraph (1-based) the only titled series: it gets stTitle, or "Z текущий"
		/// when stTitle is empty, and all others get an empty title. OnAnnotation, _3dB_Click and
		/// GetParam pick the first series with points and a title, so this decides which curve they
		/// use. Returns 0, or -1 when the graph does not exist.
		/// </summary>
		public int SetTitleActiveGraph(int iNumGraph, string stTitle = "") {
			if(oxypGraph_AFC.AssertGraph(iNumGraph - 1)) {
				if(stTitle == string.Empty)
					stTitle = "Z текущий";
				if(oxypGraph_AFC.AssertGraphSeries()) {
					for(int i = 0; i < oxypGraph_AFC.GetSeriesCount(); i++) {
						if(oxypGraph_AFC.AssertGraph(i))
							((LineSeries)oxypGraph_AFC.GetSeries(i)).Title = (iNumGraph - 1 == i) ? stTitle : string.Empty;
					}
				}
				return 0;
			}
			return -1;
		}

		#region обработчики кнопок

		/// <summary>
		/// обработчик кнопки Очистить графики
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ___Button___Button1__Click(object sender, RoutedEventArgs e) {
			startTime_GetRMS = DateTime.Now;

			// Clears the points of every graph, then returns the axes to automatic range.
			oxypGraph_AFC.ClearPointsAllGraph();

			oxypGraph_AFC.oxypGraph.ResetAllAxes();
			oxypGraph_AFC.oxypGraph.RefreshPlot(false);
		}
		/// <summary>
		/// обработчик кнопки Автомаштаб
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ___AutoMashtab__Click(object sender, RoutedEventArgs e) {
			oxypGraph_AFC.onAutoScale(sender, e);
		}
		/// <summary>
		/// обработчик кнопки Старт
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void onStart(object sender, RoutedEventArgs e) {
			// Toggles between starting and stopping a sweep. Do calls it at the end of a sweep,
			// and it calls itself when the worker fails to start; in both cases it runs the stop
			// branch.
			boStart_Stop = !boStart_Stop;

			// Reports the new state under message 10005: 901 for start and 902 for stop, with
			// NumProverka.
			SendMsg(10005, (boStart_Stop ? 901 : 902), NumProverka);

			// File operations, the OK and Cancel buttons and the dFprm box stay disabled while a
			// sweep runs.
			this.SaveGraphToFile.IsEnabled = this.LoadGraphFromFile.IsEnabled = !boStart_Stop;
			tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
			this.btnStartStop.IsChecked = boStart_Stop;

			if(boStart_Stop) {//запуск
				SetParamRetom(null);

				dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;

				dAtek_Z = dAtek = dFtek = double.MinValue;
				dAtek = double.MinValue;

				// Each sweep starts from range 1; auto-ranging in ReceiveMsg may change it.
				iPredelU = 1;

				zatFpr = zatuch = double.MinValue;


				// Resetting dFprm to Fкч recomputes dF1 and dF2. Set_F(true) then puts dFprm into
				// Param5, which is overwritten further down.
				dFprm = Fкч;

				SetNorma();

				Set_F(true);

				___Button___Старт_.Content = "Стоп";

				// In overlay mode only graph 1 is cleared and titled; otherwise all graphs are
				// cleared. Graph 1 becomes the active graph in both branches.
				if(cb3Graph) {
					bNumberActiveGraph = 1;
					oxypGraph_AFC.ClearPointsGraph((int)bNumberActiveGraph);
					SetTitleActiveGraph(bNumberActiveGraph, "хар-ка " + (textBlock1 != null ? textBlock1.Text : ""));
				}
				else {
					bNumberActiveGraph = 1;
					oxypGraph_AFC.ClearPointsAllGraph();
					SetTitleActiveGraph(bNumberActiveGraph, "y=f(U)");
				}
				// Presets the frequency axis to the sweep range, lower end first, and the level
				// axis to 0..1.
				if(oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1) {
					oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
					oxypGraph_AFC.mm.Model.Axes[0].Minimum = 0;
					oxypGraph_AFC.mm.Model.Axes[1].Minimum = Math.Min(dF1, dF2);
					oxypGraph_AFC.mm.Model.Axes[1].Maximum = Math.Max(dF1, dF2);
				}
				{
					___AutoMashtab__Click(null, null);
					oxypGraph_AFC.oxypGraph.RefreshPlot(true);
				}

				// The sweep starts at the lower end and moves up. Do adds deltaF before each shot,
				// so the first measured frequency is one step higher, e.g. 191500 for dF1 =
				// 191000. Of the three deltaF assignments only the last, dStepF (500 after
				// SetNorma), remains; each one refreshes tbdeltaU.
				dFtek = Math.Min(dF1, dF2);
				deltaF = Math.Abs(dF2 - dF1) / 20;
				deltaF = 500;
				deltaF = dStepF;
				Param4 = Param5 = Param6 = Param7 = "не изм.";

				// The worker must be running before the ADC is configured. The loop below polls
				// Thread.IsAlive without sleeping, for up to 5 s.
				boStop = false;
				Thread = new System.Threading.Thread(Do);
				Thread.Start();

				{

					double second = 5;
					DateTime st = DateTime.Now;
					while(!Thread.IsAlive) {
						if((DateTime.Now - st).TotalMilliseconds / 1000 > second) {
							MessageBox.Show("Поток циклического опроса не запустился в течении  " + second + " сек." + "\n" + "Работоспособность программы не гарантируется", "Внимание !!!",
								MessageBoxButton.OK, MessageBoxImage.Hand);
							break;
						}
						Console.WriteLine(" Ждём запуска thread циклич ch23...");
					}

					// _boStart_ stays false while the flags and counters are reset and ADC 1 is
					// configured, so neither Do nor ReceiveMsg acts on a half-set state. No shot
					// is sent here, and the final flag state (read true, send false) makes Do wait
					// for its 10-second timeout, which starts the first step.
					if(Thread.IsAlive) {
						_boStart_ = false;

						boReadyRead_Ampl = false;
						boReadySend_Gen = false;
						ui32_GenSend = 0;
						ui32_MultGet = 0;
						ui32_MultSendGet = 0;

						Dispatcher.BeginInvoke(new Action(() => {
							SendMsg(10001, 1, "ch23 АКА ПРД  хар-ка  СТАРТ ", null, null, null, null, null);
						}));

						StartOscilADC1();

						ui32_GenSend = 1;
						ui32_MultSendGet = 0;

						boReadyRead_Ampl = true;
						boReadySend_Gen = false;
						_boStart_ = true;

						Dispatcher.BeginInvoke(new Action(() => {
							SendMsg(10001, 1, "ch23 АКА ПРД  хар-ка  начинаем ", null, null, null, null, null);
						}));

						// Do sends steps only while iStep is non-zero.
						iStep = 1;
					}
					else {
						// When the worker did not start, the recursive call below runs the stop
						// branch and restores the buttons.
						iStep = 0;
						_boStart_ = false;
						boStop = true;

						Dispatcher.BeginInvoke(new Action(() => {
							SendMsg(10001, 1, "ch23 АКА ПРД  хар-ка  опрос не запустился", null, null, null, null, null);

						}));

						onStart(null, null);
					}
				}
			}
			else {
				// Stop branch: boStop ends Do's loop, and RequestStopThread waits 100 ms for the
				// worker before aborting it. The axes are then redrawn, auto-scaled unless a fixed
				// limit is enabled.
				Dispatcher.BeginInvoke(new Action(() => {
					SendMsg(10001, 1, "ch23 АКА ПРД  хар-ка  стоп", null, null, null, null, null);

				}));

				___Button___Старт_.Content = "Старт";

				iStep = 0;
				boStop = true;

				RequestStopThread();

				boReadyRead_Ampl = false;
				_boStart_ = false;
				boStop = true;
				RequestStopThread();
				AutoMashtab__ReDraw();
			}
		}
		/// <summary>
		/// Same axis rule as elsewhere, but it goes through the control's onAutoScale instead of
		/// ResetAllAxes.
		/// </summary>
		private void AutoMashtab__ReDraw() {
			if(!cbXmax && !cbYmax && !cbYmin && !cbXmin) {
				oxypGraph_AFC.onAutoScale(null, null);
				oxypGraph_AFC.oxypGraph.RefreshPlot(true);
			}
			else
				oxypGraph_AFC.Set_AXES_MinMax();
		}

		private void onPredelU(){
		}

		private void onPredelU(object sender, RoutedEventArgs e) {
		}
		private void onRin(object sender, SelectionChangedEventArgs e) {
		}
		#endregion
		#region Поток обработки опроса

		/// <summary>
		/// Основной цикл опроса
		/// </summary>
		public void Do() {
			// Worker loop of the sweep. It idles in 20 ms sleeps until onStart sets _boStart_, and
			// in 40 ms sleeps while it waits for a reply. When startTime_ is older than dTimeOut
			// (10 s), it forces the ready state so the sweep moves on instead of stalling on a
			// lost reply.
			double dTimeOut = 10;
			startTime_ = DateTime.Now;
			while(!boStop) {
				if(_boStart_ == false) {
					proc_func_const.proc.ThreadSleep(20, 50, false);
					continue;
				}
				if((DateTime.Now - startTime_).TotalMilliseconds / 1000 > dTimeOut) {
					boReadySend_Gen = true;
					boReadyRead_Ampl = false;
				}

				if(boReadySend_Gen == false) {
					proc_func_const.proc.ThreadSleep(40, 50, false);
					continue;
				}

				// A step starts only when the reply handler has finished (boReadyRead_Ampl false)
				// and a sweep is active (iStep non-zero). The step runs on the UI thread through
				// Dispatcher.Invoke, which blocks this thread until the step completes.
				if(boReadyRead_Ampl == false && iStep != 0) {
					startTime_ = DateTime.Now;

					Dispatcher.Invoke(new Action(() => {
						startTime_ = DateTime.Now;
						boReadySend_Gen = false;

						// Advances before measuring. The sweep ends once dFtek exceeds the upper
						// end by more than half a step: with dF2 = 213000 and dStepF = 500, 213000
						// is still measured and 213500 ends the sweep.
						dFtek += deltaF;

						if(dFtek > Math.Max(dF2, dF1) + dStepF / 2) {
							bo3db = false;
							// bo3db is cleared first because _3dB_Click toggles it. This makes the
							// line sit 3 dB below the maximum.
							_3dB_Click(zatFpr);
							// onStart runs its stop branch here; boStop set afterwards makes this
							// loop exit on its next check.
							onStart(null, null);
							boStop = true;
							return;
						}

						{
							SendMsg(10001, 1, string.Format("АЦП 1 запрос на данные осцилл однократно {0} кГц", dFtek), null, null, null, null, null);
							StartOscilADC1();
							ShotOscilADC1();

							ui32_GenSend++;

							// dAout takes the set voltage dU so the log line in ReceiveMsg can
							// show it. ui32_GenSend and ui32_MultSendGet count the steps sent
							// since onStart reset them.
							dAout = dU;
							ui32_MultSendGet++;

							// boReadyRead_Ampl true blocks a new step until ReceiveMsg clears it,
							// and the fresh startTime_ restarts the 10-second timeout.
							boReadyRead_Ampl = true;
							startTime_ = DateTime.Now;
						}


					}));
				}
			}

		}


#endregion

		public override void RequestStopAllThread() {
			RequestStopThread();
		}
		/// <summary>
		/// Sets boStop, gives the worker 100 ms to leave Do, then calls Thread.Abort and drops the
		/// reference. onStart calls this twice on stop; the second call finds Thread already null.
		/// </summary>
		protected void RequestStopThread() {
			boStop = true;
			if(Thread != null) {
				Thread.Join(100);
				Thread.Abort();
			}
			Thread = null;
		}

		/// <summary>
		/// Fields shared by the worker thread and the UI thread are volatile. boReadySend_Gen and
		/// boReadyRead_Ampl form the step handshake between Do and ReceiveMsg.
		/// </summary>
		volatile bool boReady;
		int iStep;
		/// <summary>
		/// Level near dFprm recorded by GraphPointState.AddPoint; Do passes it to _3dB_Click at the
		/// end of a sweep.
		/// </summary>
		double zatFpr;
		byte bCount = 0;
		volatile bool boStart_Stop;
		volatile uint ui32_GenSend;
		volatile uint ui32_MultGet;
		volatile uint ui32_MultSendGet;
		volatile bool boReadyRead_Ampl;
		volatile bool boReadySend_Gen;

		System.Threading.Thread Thread;
		volatile bool boStop;

		volatile bool _boStart_ = false;

		private double dFmax = 0;
		private double dFmin = 0;

        /// <summary>
        /// True only while onSetIzmeritel runs after a file load.
        /// </summary>
        bool boLoad = false;

		#region Обработчики кнопок Нормализация и Загрузка графика и др.
		private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e) {
			oxypGraph_AFC.Set_AXES_MinMax();
		}

		private void ___Button___Report_Click(object sender, RoutedEventArgs e) {
		}

		private void LoadGraphFromFile_Click(object sender, System.Windows.RoutedEventArgs e) {
			string dir;
			// The folder defaults to the user's documents plus a resource subfolder, with doubled
			// backslashes collapsed. A path remembered under key 2 overrides both the file name
			// and the folder.
			dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;

			dir = dir.Replace("\\\\", "\\");

			string ln_file = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;
			string fo = (string)proc_func_const.proc.GetReesterData((byte)2, string.Empty);
			if (!string.IsNullOrEmpty(fo)) {
				string ls_str = proc.GetFileName(fo);
				if(!string.IsNullOrEmpty(ls_str)) {
					ln_file = ls_str;
				}
				ls_str = proc.GetDirectoryName(fo);
				if(!string.IsNullOrEmpty(ls_str)) {
					dir = ls_str;
				}
			}


			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog {
				DefaultExt = Properties.Resources.strFilter_Ext_Graph,
				Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
				FileName = ln_file,
				InitialDirectory = dir
			};

			// The chosen path is remembered under key 2 before loading, so the next open or save
			// dialog starts there.
			if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && dlg.FileName != "") {
				proc_func_const.proc.SetReesterData((byte)2, dlg.FileName, string.Empty);
				LoadXmlFileGraph(dlg.FileName);

                boLoad = true;
                onSetIzmeritel();
                boLoad = false;

				if(!cbXmax && !cbYmax && !cbYmin && !cbXmin) {

					oxypGraph_AFC.oxypGraph.ResetAllAxes();
				}
                oxypGraph_AFC.oxypGraph.RefreshPlot(true);
			}
		}

		/// <summary>
		/// Chooses the side of the 3 dB line in _3dB_Click, which toggles it before use: after the
		/// toggle, true means below the maximum and false means above the minimum.
		/// </summary>
		bool bo3db = true;

		private void SaveGraphToFile_Click(object sender, System.Windows.RoutedEventArgs e) {
			string dir;
			dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;

			dir = dir.Replace("\\\\", "\\");

			string fo = (string)proc_func_const.proc.GetReesterData((byte)2, string.Empty);
			if (!string.IsNullOrEmpty(fo)) {
				string ls_str = proc.GetDirectoryName(fo);
				if(!string.IsNullOrEmpty(ls_str)) {
					dir = ls_str;
				}
			}
			proc_func_const.proc.CheckCreateDirectory(dir);
			var dt = DateTime.Now;

			// The default file name embeds day.month.year without zero padding.
			int y = dt.Year, mo = dt.Month, d = dt.Day;

			System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog {
				DefaultExt = Properties.Resources.strFilter_Ext_Graph,
				Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
				FileName = "RETOM_HF64_graph_" + d.ToString() + "." + mo.ToString() + "." + y.ToString() + "." + Properties.Resources.strFilter_Ext_Graph,
				InitialDirectory = dir
			};

			if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && dlg.FileName != "") {
				proc_func_const.proc.SetReesterData((byte)2, dlg.FileName, string.Empty);
				SaveXmlFileGraph(dlg.FileName);
			}
		}

		/// <summary>
		/// Запись параметров работы графика(границы и т.д.) в файл
		/// </summary>
		/// <param name="xmlfile"></param>
		public override bool SaveXmlFileGraph(string xmlfile) {
			// Returns false for a null or empty path, and also on any exception, after showing the
			// error to the user.
			if(string.IsNullOrEmpty(xmlfile))
				return false;
			bool bo = true;
			try {
				// All numbers and flags are written with the invariant culture, matching the
				// parsing in LoadXmlFileGraph.
				XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8) {
					Formatting = Formatting.Indented

				};

				writer.WriteStartDocument();
				writer.WriteStartElement("RETOM-HF64");

				//info
				writer.WriteStartElement("Info");
				// The software version written here is compared on load, which asks the user
				// before loading a file from another version.
				writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
				writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
				writer.WriteEndElement();

				base.WriteParametrs_RETOM(writer);

				//общие параметры графика
				writer.WriteStartElement("Parametrs");
				writer.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

				writer.WriteStartElement("Window_Graph_MinX");
				writer.WriteAttributeString("Value", dXmin.ToString(Ci));
				writer.WriteAttributeString("Used", cbXmin.ToString(Ci));
				writer.WriteEndElement();

				writer.WriteStartElement("Window_Graph_MinY");
				writer.WriteAttributeString("Value", dYmin.ToString(Ci));
				writer.WriteAttributeString("Used", cbYmin.ToString(Ci));
				writer.WriteEndElement();

				writer.WriteStartElement("Window_Graph_MaxX");
				writer.WriteAttributeString("Value", dXmax.ToString(Ci));
				writer.WriteAttributeString("Used", cbXmax.ToString(Ci));
				writer.WriteEndElement();

				writer.WriteStartElement("Window_Graph_MaxY");
				writer.WriteAttributeString("Value", dYmax.ToString(Ci));
				writer.WriteAttributeString("Used", cbYmax.ToString(Ci));
				writer.WriteEndElement();

				writer.WriteComment("Пара приборов");
				writer.WriteStartElement("Pribors");
				writer.WriteAttributeString("In", iCheckPribor.ToString(Ci));
				writer.WriteEndElement();

				writer.WriteComment("Данные генератора");
				writer.WriteStartElement("Generator");
				writer.WriteAttributeString("F1", dF1.ToString(Ci));
				writer.WriteAttributeString("F2", dF2.ToString(Ci));
				writer.WriteAttributeString("Fstep", deltaF.ToString(Ci));
				writer.WriteAttributeString("U", dU.ToString(Ci));
				writer.WriteEndElement();

				writer.WriteComment("Данные измерителя");
				writer.WriteStartElement("Izmeritel");
				writer.WriteAttributeString("Predel", iPredelU.ToString(Ci));
				writer.WriteEndElement();


				writer.WriteComment("Данные графиков");
				//общие данные графиков
				writer.WriteStartElement("Data_Graph_");
				// The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
				oxypGraph_AFC.SaveXmlFileGraph(writer);
				writer.WriteEndElement();//closer Data_Graph
				writer.WriteEndElement();//RETOM-HF64
				writer.WriteEndDocument();
				writer.Flush();
				writer.Close();
			}
			catch(Exception exc) {
				Console.WriteLine("запись графика АЧХ  " + exc.ToString());
				bo = false;
				MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + exc.ToString(), "Ошибка записи",
					MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			return bo;
		}
		public override bool LoadXmlFileGraph(string xmlfile) {
			// Reads the settings from a file written by SaveXmlFileGraph, then lets the graph
			// control read the curve from the same file. Returns false for a missing file, when
			// the user declines a version mismatch, or on any exception.
			if(string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
				return false;

			bool bo = true;
			try {
				double ld;
				int li;
				bool test_bool = false;

				// DTD processing is ignored and no resolver is set, so external entities are not
				// fetched while reading.
				XmlTextReader reader = new XmlTextReader(xmlfile) {
					DtdProcessing = DtdProcessing.Ignore,
					XmlResolver = null
				};
				// A flat pass: each element is matched by name wherever it sits, and each value is
				// assigned through its property setter, which refreshes the bound control. A value
				// that fails to parse leaves the current one unchanged.
				while(!reader.EOF) {
					reader.Read();
					if(reader.NodeType == XmlNodeType.Element) {
						switch(reader.Name) {
							case "Info":
								string softVersion = reader.GetAttribute("SoftwareVersion");
								// A version mismatch asks the user, with Yes as the default;
								// answering No closes the reader and abandons the load.
								if(Assembly.GetExecutingAssembly().GetName().Version.ToString() != softVersion && proc_func_const.MessageBoxEx.Show(
									"Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание",
									MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No) {
									reader.Close();
									return false;
								}
								break;
							case "Parametrs":
								test_bool = false;
								bool.TryParse(reader.GetAttribute("Type_Graph"), out test_bool);

								test_bool = false;
								if(bool.TryParse(reader.GetAttribute("Graph_Nalogenie"), out test_bool))
									cb3Graph = test_bool;
								break;
							case "Window_Graph_MinX":
								if(double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out ld))
									dXmin = ld;
								test_bool = false;
								if(bool.TryParse(reader.GetAttribute("Used"), out test_bool))
									cbXmin = test_bool;
								break;
							case "Window_Graph_MinY":
								if(double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out ld))
									dYmin = ld;

								test_bool = false;
								if(bool.TryParse(reader.GetAttribute("Used"), out test_bool))
									cbYmin = test_bool;
								break;
							case "Window_Graph_MaxX":
								if(double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out ld))
									dXmax = ld;
								test_bool = false;
								if(bool.TryParse(reader.GetAttribute("Used"), out test_bool))
									cbXmax = test_bool;
								break;
							case "Window_Graph_MaxY":
								if(double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out ld))
									dYmax = ld;
								test_bool = false;
								if(bool.TryParse(reader.GetAttribute("Used"), out test_bool))
									cbYmax = test_bool;
								break;
							case "Generator":
								if(double.TryParse(reader.GetAttribute("F1"), NumberStyles.Number, Ci, out ld))
									dF1 = ld;
								if(double.TryParse(reader.GetAttribute("F2"), NumberStyles.Number, Ci, out ld))
									dF2 = ld;
								if(double.TryParse(reader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out ld))
									deltaF = ld;
								if(double.TryParse(reader.GetAttribute("U"), NumberStyles.Number, Ci, out ld))
									dU = ld;
								break;
							case "Izmeritel":
								// (byte) keeps only the low 8 bits of the parsed int, so 300 would
								// become 44.
								if(int.TryParse(reader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out li))
									iPredelU = (byte)li;
								break;
							case "Pribors":
								if(int.TryParse(reader.GetAttribute("In"), NumberStyles.Integer, Ci, out li))
									iCheckPribor = (byte)li;
								break;
							case "Data_Graph_":
								int li_countGraph = 0;
								double.TryParse(reader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out ld);
								if(int.TryParse(reader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out li))
									li_countGraph = li;

								// Graph data is read only when Count_Graph is at least 1. Without it the element
								// holds the graph control's own copy, which the control reads after this loop.
								if(li_countGraph < 1) {
									reader.Skip();
									break;
								}

								// Advances to the first child element or to the closing tag and
								// stops there; the outer loop resumes from that point.
								while(reader.Read()) {
									if(reader.NodeType == XmlNodeType.EndElement)
										break;
									if(reader.NodeType == XmlNodeType.Element) {
										int li_num = 0;
										if(reader.Name == "Data_Graph" && int.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out li))
											li_num = li;
										break;
									}
								}
								break;
						}
					}
				}
				reader.Close();
				// The graph control reads its own part of the file after this reader is closed.
				bo = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
			}
			catch(Exception exc) {
				Console.WriteLine("загрузка графика АЧХ  " + exc.ToString());
				bo = false;
				MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + exc.ToString(), "Ошибка чтения или отсутствует файл",
					MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			return bo;
		}

		#endregion

		/// <summary>
		///  настройка окна под измер прибор
		/// </summary>
		/// <param name="iPredel"></param>
		/// <param name="iPribor"></param>
		private void SetTextForPredel(int iPredel, int iPribor) {
			// iPribor alone selects the labels and visibility of the two range buttons. Values 1
			// and 3 hide and disable them, and any value not listed leaves them as they are.
			switch(iPribor) {
				case (0)://Ц4531
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
					LoPredel.Content = "  3 В  ";
					HiPredel.Content = " 300 В ";
					break;
				case (2)://МУЛЬТИОСЦ
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
					LoPredel.Content = " 100 мА ";
					HiPredel.Content = "  1 А   ";
					break;
				case (1)://Ц4415Д
					LoPredel.IsEnabled = HiPredel.IsEnabled = false;
					LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Hidden;
					LoPredel.Content = " 100 мА ";
					HiPredel.Content = "  1 А   ";
					break;
				case (4)://Ц4460
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
					LoPredel.Content = "  1 В  ";
					HiPredel.Content = " 100 В ";
					break;
				case (3)://АНЧ-2АК
					LoPredel.IsEnabled = HiPredel.IsEnabled = false;
					LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Hidden;
					LoPredel.Content = "  1 В  ";
					HiPredel.Content = " 100 В ";
					break;
			}
		}

		private void onIzmeritel(object sender, RoutedEventArgs e) {
			SetTextForPredel(iPredelU, iCheckPribor);
		}

		private void onSetIzmeritel() {
			SetTextForPredel(iPredelU, iCheckPribor);
		}

		private void onGenerator(object sender, RoutedEventArgs e) {

		}

		private void SaveGraphToFilePicture_Click(object sender, System.Windows.RoutedEventArgs e) {
			// Asks for a PNG path remembered under key 3 and saves only when a path comes back.
			// Unlike SavePicture, it passes 0 for both sizes.
			string fileName = proc_func_const.proc.GetFilename((byte)3, ".png files|*.png", "png", (bool)true);
			if (fileName != null) {
				oxypGraph_AFC.oxypGraph.SaveBitmap(fileName, 0, 0);
				proc_func_const.proc.OpenContainingFolder(fileName);
			}
		}

        private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e) {

        }

        /// <summary>
        /// Invariant culture for every number and flag in the XML file, so files read back the same
        /// under any system locale.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        private System.DateTime startTime_GetRMS_Tek = System.DateTime.Now;
        private System.DateTime startTime_GetRMS = System.DateTime.Now;

        /// <summary>
        /// 1-based number of the graph that receives new points; onStart and SetParam set it to 1.
        /// </summary>
        private byte bNumberActiveGraph = 1;
        private void RefreshGraphAxes()
        {
            startTime_GetRMS_Tek = System.DateTime.Now;
            if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
            {
                this.oxypGraph_AFC.oxypGraph.ResetAllAxes();
                this.oxypGraph_AFC.oxypGraph.RefreshPlot(true);
            }
            else
                this.oxypGraph_AFC.Set_AXES_MinMax();
        }

		#region Временное
		private void onViewTable(object sender, RoutedEventArgs e) {
      proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!",MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
		}

		private void onPrintGraph(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Places annotation 0 on the active curve 3.01 dB (10 * log10 2) below its maximum or
		/// above its minimum. It labels the line with the value and the level axis title, then
		/// recomputes the band and the level at dFprm through OnAnnotation. For a maximum of -20
		/// the line goes to -23.01 and reads "-23.01 дБм". A missing series or annotation throws
		/// into the empty catch after bo3db has already been toggled.
		/// </summary>
		private void _3dB_Click(double M) {
			bo3db = !bo3db;
			if(oxypGraph_AFC != null  && oxypGraph_AFC.AssertGraph(0)) {
				try {
					double dmax = 0, dmin = 0;
					LineSeries line = (LineSeries)oxypGraph_AFC.GetSeries(0);
					foreach(var ser in oxypGraph_AFC.mm.Model.Series) {
						line = ser as LineSeries;
						if(line.Points.Count > 0 && line.Title != string.Empty)
							break;
					}
					if(line.Points.Count > 0 && oxypGraph_AFC.AssertAxes()) {

						dmin = dmax = line.Points[0].Y;
						for(int i = 1; i < line.Points.Count; i++) {
							if(line.Points[i].Y >= dmax)
								dmax = line.Points[i].Y;
							if(line.Points[i].Y <= dmin)
								dmin = line.Points[i].Y;
						}

						double a = 0;

						// The level line goes 3 dB below the maximum or 3 dB above the minimum,
						// depending on bo3db. Each call toggles bo3db first.
						a = (bo3db) ? dmax - 10 * Math.Log10(2.0) : dmin + 10 * Math.Log10(2.0);

						((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y = a;
						oxypGraph_AFC.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y.ToString("0.00" + " " + oxypGraph_AFC.mm.Model.Axes[0].Title);

						OnAnnotation(null, null);

						oxypGraph_AFC.oxypGraph.RefreshPlot(false);
					}
				}
				catch(Exception) {
				}
			}
		}
		#endregion





		#region Set_Crib
		/// <summary>
		/// Restores the dialog from stored data. base.SetParam fills the Param fields, Param1 and
		/// Param2 are parsed into dF1 and dF2, and Set_F(false) then replaces both with the band
		/// widened by 9000 Hz on each side. The stored points for this check (matched by
		/// NumProverka) are redrawn on graph 1, and NaN axis limits put both axes back on automatic
		/// range in OxyPlot.
		/// </summary>
		public override void SetParam(AKA_KEDR_PRD_Param_and_Result Data_) {
			base.SetParam(Data_);

			double ld;
			if(Param1 != null && proc.DoubleTryParse(Param1, out ld, NumberStyles.Number)) dF1 = ld;
			if(Param2 != null && proc.DoubleTryParse(Param2, out ld, NumberStyles.Number)) dF2 = ld;

			SetNorma();
            Set_F(false);
			bNumberActiveGraph = 1;
			oxypGraph_AFC.ClearPointsAllGraph();
			SetTitleActiveGraph(bNumberActiveGraph, "хар-ка " + (textBlock1 != null ? textBlock1.Text : ""));

			oxypGraph_AFC.mm.Model.Subtitle = "График ВИ " + (textBlock1 != null ? "при выдаче " + textBlock1.Text : "");
			if(Data != null) {
				var dd = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
				if(dd != null && dd.CollectionPoints != null) {
					foreach(var li in dd.CollectionPoints) {
						oxypGraph_AFC.AddPointToGraph((int)bNumberActiveGraph, li.X, li.Y);
					}
				}
			}

			if(oxypGraph_AFC.mm.Model.Axes != null && oxypGraph_AFC.mm.Model.Axes.Count > 1) {
				oxypGraph_AFC.mm.Model.Axes[0].Maximum = double.NaN;
				oxypGraph_AFC.mm.Model.Axes[0].Minimum = double.NaN;
				oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
				oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
			}
			{
				if(oxypGraph_AFC.oxypGraph.ActualModel != null)
					oxypGraph_AFC.oxypGraph.ResetAllAxes();
				oxypGraph_AFC.oxypGraph.RefreshPlot(true);
			}
		}
		/// <summary>
		/// Fixes the sweep step at 500 Hz; onStart copies it into deltaF.
		/// </summary>
		private void SetNorma() {
			dStepF = 500;
        }
        public override AKA_KEDR_PRD_Param_and_Result GetParam() {
            // Writes the current range, formatted in the current culture, and the points of the
            // titled curve into the result before the base class builds it. ParamPoints is emptied
            // first, so a missing graph or an empty curve yields no points rather than stale ones.
            Param1 = dF1.ToString();
            Param2 = dF2.ToString();

            if(ParamPoints != null)
                ParamPoints.Clear();
            else
                ParamPoints = new ObservableCollection<Point>();
            if(oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0)) {

                try {
                    LineSeries line = (LineSeries)oxypGraph_AFC.GetSeries(0);
                    foreach(var ser in oxypGraph_AFC.mm.Model.Series) {
                        line = ser as LineSeries;
                        if(line.Points.Count > 0 && line.Title != string.Empty)
                            break;
                    }
                    if(line.Points.Count > 0 && oxypGraph_AFC.AssertAxes()) {
                        ParamPoints = new ObservableCollection<Point>();
                        foreach(var pt in line.Points) {
                            ParamPoints.Add(new Point(pt.X, pt.Y));
                        }
                    }

                }
                catch(Exception) { }
            }
            return base.GetParam();
        }
		#endregion

        int iCount20 = 48;

        /// <summary>
        /// Treated as kHz: ReceiveMsg multiplies it by 1000, giving 6,250,000 samples per second.
        /// </summary>
        double sample_rate = 6250.0;

        /// <summary>
        /// Time of the last step or reply; Do forces the next step when this is more than 10 s old.
        /// </summary>
        DateTime startTime_ = DateTime.Now;

        /// <summary>
        /// Carries one measured voltage and its frequency for the owner dialog. AddPoint does
        /// nothing when iStep is 0 or 2; for any other step it stores the dB conversion in dAtek_Z,
        /// plots the raw voltage against dF_ and logs the result.
        /// </summary>
        private sealed class GraphPointState
        {
            public double _dU__;
            public double dF_;
            public check_23 owner;

            internal void ShowAmplitude()
            {
                owner.dAtek = _dU__;
            }

            internal void AddPoint()
            {
                switch (owner.iStep)
                {
                    case 0:
                        break;
                    case 2:
                        break;
                    case 1:
                    default:
                        owner.dAtek_Z = proc.ConvertVTodB(_dU__, (byte)6, 75, owner.dU, 75);
                        owner.oxypGraph_AFC.AddPointToGraph((int)owner.bNumberActiveGraph, dF_, _dU__);

                        // zatFpr is recorded when dF_ lies within (deltaF - 100) / 2 of dFprm;
                        // with a 500 Hz step that window is 200 Hz.
                        if(Math.Abs(dF_ - owner.dFprm) < (owner.deltaF - 100) / 2) {
                            owner.zatFpr = owner.dAtek_Z;
                        }

                        string st = string.Format("на график Freq = {1} кГц, затух = {0} дБ, Uизм {2} В, Uвыд = {3} В, шаг {4}",
                        (owner.dAtek_Z), owner.dFtek / 1000.0, (owner.dAtek), (owner.dAout), owner.iStep);
                        owner.SendMsg(10001, 1, st, null, null, null, null, null);
                        break;
                }
            }
        }


        /// <summary>
        /// Plots raw 16-bit samples against their index, stopping at the first 0xFFFF. Only values
        /// above 2048 are drawn, shifted down by 4096, so 4000 is plotted as -96 and values 0..2048
        /// are skipped. Afterwards it sets boReadyRead_Ampl, which keeps Do from starting a new
        /// step.
        /// </summary>
        private sealed class RawDataPlotter
        {
            public ushort[] Arr;
            public check_23 owner;

            internal void PlotArray()
            {
                for (int i = 0; i < Arr.Length; i++)
                {
                    ushort d = Arr[i];
                    if (d == 0xFFFF) break;
                    if (d > 2048)
                    {
                        owner.oxypGraph_AFC.AddPointToGraph((int)owner.bNumberActiveGraph, i, d - 4096);
                    }
                }

                if (!owner.cbXmax && !owner.cbYmax && !owner.cbYmin && !owner.cbXmin)
                {

                    owner.oxypGraph_AFC.oxypGraph.ResetAllAxes();
                }
                else
                    owner.oxypGraph_AFC.Set_AXES_MinMax();
                owner.oxypGraph_AFC.oxypGraph.RefreshPlot(true);

                owner.boReadyRead_Ampl = true;
            }
        }

    }
}
