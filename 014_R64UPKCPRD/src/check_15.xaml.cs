/*
 * Runs a stepped voltage sweep against a measuring device and plots a value derived from the
 * measured current against the generator voltage; it also saves and loads the setup and curve as
 * XML and passes results to and from the host. onStart resets the results, starts the Do worker
 * thread, configures the device and sets iStep to 1. Do then raises dUtek by deltaU and sends it
 * to the generator whenever boReadySend_Gen is set and no reading is pending. ReceiveMsg takes
 * each ADC answer, advances the iStep stage machine (which changes deltaU), plots the point and
 * sets boReadySend_Gen again. The two volatile flags are how the UI-thread handlers and the worker
 * hand control back and forth. SetParam and GetParam move I_pok, I100, Unm, Upm, y100 and the
 * curve points between the window and the Param fields.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

using DrvRetHF64;

using common_sp;

using R64_UPKC_PRD.Properties;
using Timer = System.Timers.Timer;

using proc_func_const;

using common_proc;
using common_proc.Controls;


using OxyPlot;


namespace R64_UPKC_PRD
{
	/// <summary>
	/// Interaction logic for check_15.xaml
	/// </summary>
	public partial class check_15 : CheckMain
	{
		private bool bo1111 = false;

        private int icountprov;


        /// <summary>
        /// One-based number of the graph series that new points go to. ReceiveMsg reads
        /// Series[bNumberActiveGraph - 1], and both onStart and SetParam set it to 1, so every
        /// point in this window lands on the first series.
        /// </summary>
        byte bNumberActiveGraph = 1; // 1, 2 или 3

        int countBase = 65536;
        int countMaxEl_1 = 2097152;
        int countMaxEl_2 = 4194304;

        int iCount20 = 48;
        #region --   V a r i a b l e s   --
        /// <summary>
        /// Sweep start voltage. onStart copies it into dUtek, so the first voltage Do sends is dU1
        /// + deltaU.
        /// </summary>
        private double _dU1_;
        /// <summary>
        /// Sweep end voltage. Do stops the run as soon as dUtek + deltaU would be above it.
        /// </summary>
        private double _dU2_;

        /// <summary>
        /// Voltage increment that Do adds to dUtek before each send. onStart sets it to 0, and the
        /// iStep stages in ReceiveMsg then change it between 0.25 and 12.5.
        /// </summary>
        private double _deltaU_;

        /// <summary>
        /// Stored and restored through the XML attribute "U" and checked by CheckErrorsParam. The
        /// sweep logic here does not use it.
        /// </summary>
        private double _dU_;
        /// <summary>
        /// Holds the last y value computed in ReceiveMsg, which is also shown in tbR.
        /// </summary>
        private double _dR_;

        /// <summary>
        /// Generator voltage that was most recently sent by Do. ReceiveMsg uses it both as the X
        /// coordinate of the plotted point and as the input to the stage thresholds.
        /// </summary>
        private double _dUtek_;
        /// <summary>
        /// RMS current from the latest ADC answer. It is updated for every matching answer while
        /// the window is visible, even when no reading is expected.
        /// </summary>
        private double _dAtek_;

        private double _dAout_;

        /// <summary>
        /// The four band values are set to double.MinValue in the constructor. OnPolosa, the
        /// handler for band changes, has an empty body.
        /// </summary>
        private double _dFpolosa_Central;
        private double _dFpolosa_Left;
        private double _dFpolosa_Right;
        private double _dFpolosa_;

        private double Ampl;

        /// <summary>
        /// Range selector. It is saved as the XML attribute "Predel". Its setter calls onPredelU,
        /// whose body is empty.
        /// </summary>
        private byte _iPredelU;

        /// <summary>
        /// Overlay mode. When it is true, onStart clears only graph 1. When it is false, onStart
        /// clears all graphs.
        /// </summary>
        private bool _cb3Graph;
        /// <summary>
        /// These axis window limits are static, so every check_15 instance reads and writes the
        /// same four values.
        /// </summary>
        private static double _dXmin;
        private static double _dXmax;
        private static double _dYmin;
        private static double _dYmax;

        /// <summary>
        /// Manual axis-limit checkboxes. After a new point or a file load, the axes are reset to
        /// fit the data only when all four are unchecked.
        /// </summary>
        private bool _cbXmin;
        private bool _cbXmax;
        private bool _cbYmin;
        private bool _cbYmax;

        bool bo3db = true;

        DateTime startTime_GetRMS_Tek = DateTime.Now;

        DateTime startTime_GetRMS = DateTime.Now;

        /// <summary>
        /// Instrument pair code. The constructor sets it to 3. SetTextForPredel uses it to pick the
        /// range button labels, and it is saved as the XML attribute "In" of the Pribors element.
        /// </summary>
        private byte iCheckPribor;
        /// <summary>
        /// Counts the readings taken in iStep 1. The fourth reading ends that stage.
        /// </summary>
        private byte byCount;

        double[] arr2;

        /// <summary>
        /// Stage of the sweep. 0 means idle: ReceiveMsg ignores readings and Do sends nothing. 1
        /// takes the reference readings. Stages 2 to 8 sweep the voltage, each with its own deltaU
        /// and its own threshold for moving on.
        /// </summary>
        private int iStep;

        /// <summary>
        /// Run toggle flipped by each onStart call. It is true while a sweep is running.
        /// </summary>
        private volatile bool boStart_Stop;
        /// <summary>
        /// The three counters are only reset and incremented in this class.
        /// </summary>
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// Set when the next ADC answer should be processed as a reading. ReceiveMsg clears it
        /// after use. It becomes true again only in the close-command branch of ReceiveMsg or in
        /// onStart, so that message gates each step.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        /// <summary>
        /// Set by ReceiveMsg after a reading has been handled, and by the 10 s timeout in Do. Do
        /// clears it when it sends the next voltage.
        /// </summary>
        private volatile bool boReadySend_Gen;

        /// <summary>
        /// Worker thread running Do. onStart creates a new one for each run, and RequestStopThread
        /// sets it back to null.
        /// </summary>
        private System.Threading.Thread Thread;
        /// <summary>
        /// Loop condition of Do. The stop branch of onStart sets it, RequestStopThread sets it, and
        /// Do sets it itself at the end of the sweep.
        /// </summary>
        private volatile bool boStop;

        private double dStep;
        private bool boLoad;
        /// <summary>
        /// Takes the first and second step-1 readings. It is only reported in the developer log
        /// line.
        /// </summary>
        private double MinusI;

        /// <summary>
        /// Invariant culture for XML numbers, so files round-trip with '.' as the decimal separator
        /// whatever the system locale is.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        #endregion
        #region -- C o n s t r u c t o r s--
        public check_15()
		{
			// The parameter arrays are allocated before InitializeComponent, so that any bindings
			// created there find them.
			_Param = new string[300];
			_ParamGraph = new string[5];

            this.InitializeComponent();
            // Hands the window's connect button to the base class under the name sbRetomHFConnect.
            sbRetomHFConnect = spButton;
        }

		public check_15(proc_func_const.GroupMediator Mediator)
            : this()
		{
			// The this() chain has already run InitializeComponent before the mediator is set
			// here.
			SetMediator(Mediator);

			iCheckPribor = 3; // 0 - АС, 1 - ДС, 2 - АА, 3 - ДА
            oxypGraph_Manipul.ReesterTypeRecord = (byte)3;

            // Goes through the iPredelU setter, which calls the empty onPredelU.
            iPredelU = 2;

            this.cb3Graph = true;
            // A chained assignment that sets all four band values to double.MinValue.
            this.dFpolosa_Right = this.dFpolosa = this.dFpolosa_Left = this.dFpolosa_Central = double.MinValue;

			// Each of the repeated assignments below goes through the property setters, which
			// update a text box and, for dU1, dU2 and dU, run CheckErrorsParam. The values that
			// stay in effect are the last ones: a sweep from 0 to 120 in steps of 1, with dU equal
			// to 1.
			this.dU1 = 0;
            this.dU2 = 120;
            this.deltaU = 1;

            this.dU = 0.5;

            this.dU1 = 0;
            this.dU2 = 120;
            this.deltaU = 1;

            this.dU = 1;

            this.dU1 = 210000;
            this.dU2 = 10000;
            this.deltaU = 1000;

            this.dU = 5;



            this.dU1 = 0;
            this.dU2 = 120;
            this.deltaU = 1;

            this.dU = 0;


            // These go to the static backing fields, so they also reset the axis window of any
            // other open instance.
            dXmin = 0; dXmax = 120; dYmin = 0; dYmax = 120;


            // Static, so it is shared by all instances. It is not read in this class.
            dTpause = 15;

			dU1 = 0;
			dU2 = 120;
			deltaU = 1;

			dU = 1;

			InitializeComponent();

			sbRetomHFConnect = spButton;


			dU1 = 0;
			dU2 = 120;
			deltaU = 1;

			dU = 1;

			// Applies a fixed initial range of 0 to 270 on X and 0 to 150 on Y. AbsoluteMaximum
			// and FilterMaxValue are tied to each maximum, so OxyPlot limits panning to it and
			// filters out values above it. SetParam later sets Minimum and Maximum to NaN.
			if (oxypGraph_Manipul.AssertAxes())
			{
				Axis axis_x = oxypGraph_Manipul.mm.Model.Axes[0];
				axis_x.Title = "°";
				axis_x.Maximum = 270;
				axis_x.Minimum = 0;
				axis_x.AbsoluteMaximum = axis_x.Maximum;
				axis_x.FilterMaxValue = axis_x.Maximum;

				Axis axis_y = oxypGraph_Manipul.mm.Model.Axes[1];
				axis_y.Title = "B";
				axis_y.Maximum = 150;
				axis_y.Minimum = 0;
				axis_y.AbsoluteMaximum = axis_y.Maximum;
				axis_y.FilterMaxValue = axis_y.Maximum;
			}

            // OnPolosa has an empty body, so band changes on the plot have no effect here.
            oxypGraph_Manipul.mm.PolosasChanged += OnPolosa;
        }
        #endregion


		/// <summary>
		/// Renders the plot to a PNG, stores it as a Base64 string in ParamGraph1, and then closes
		/// the window with a true result. Any exception in the export is swallowed and the window
		/// still closes. The two early returns inside the loop leave the window open and
		/// DialogResult unset.
		/// </summary>
		public override void onOk(object sender, RoutedEventArgs e)
		{
			try
			{
				// Cleared first, so that a failed export leaves an empty image rather than the one
				// from an earlier run.
				this.ParamGraph1 = String.Empty;

				// The temp folder is built as %temp%\<str_Dynamics>\<str_RetomHF64>\temp\ and is
				// created if it is missing.
				string pathGraphFileTemp = Environment.GetEnvironmentVariable("temp") + @"\" + 
											Properties.Resources.str_Dynamics + @"\" + Properties.Resources.str_RetomHF64 + @"\temp\";

				proc.CheckCreateDirectory(pathGraphFileTemp);

				// Up to 10 attempts, each with a fresh GUID file name. A name that already exists
				// is skipped. The first successful encode breaks out of the loop.
				for (int iii = 0; iii < 10; iii++)
				{
					string filename = Guid.NewGuid().ToString(); // Generate Unique Filename

					filename = Path.ChangeExtension(pathGraphFileTemp + filename, "png");

					if (File.Exists(filename)) continue;

					if (this.oxypGraph_Manipul != null)
						if (this.oxypGraph_Manipul.oxypGraph != null)
							oxypGraph_Manipul.oxypGraph.SaveBitmap(filename, 0, 0, System.Windows.Media.Brushes.White);

					// Stops when no file was written, for example when the graph control is null.
					// ParamGraph1 then stays empty.
					if (!File.Exists(filename)) break;

					// SAVE GRAPH
					FileStream fs;
					try
					{
						fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
					}
					catch (Exception ex)
					{
						Console.WriteLine("{0}", ex.Message);
						return;
					}

					// Reads the whole PNG in one call. The length is cast to int, so the image
					// must be under 2 GB.
					byte[] arr_byte = new byte[fs.Length];
					fs.Read(arr_byte, 0, (int)fs.Length);
					fs.Close();

					// An empty file also ends the attempts, leaving ParamGraph1 empty.
					if (arr_byte.Length == 0)
						break;

					// Convert a Byte Array to Base64 String.
					string str_base64 = string.Empty;
					try
					{
						// Encodes the whole array. Appending to an empty string gives just the
						// Base64 text.
						str_base64 += System.Convert.ToBase64String(arr_byte, 0, arr_byte.Length);
						this.ParamGraph1 = str_base64;
						break;
					}
					catch (ArgumentNullException)
					{
						Console.WriteLine("Binary data array is null.");
						return;
					}

				}
			}
			catch (Exception) { }

            // Sets both the WPF DialogResult and the base Result to true before closing.
            this.DialogResult = this.Result = true;
            this.Close();
        }

        #region -- P r o p e r t i e s --
        /// <summary>
        /// Sweep start voltage. It is shown in tbF1, saved as XML "F1", and revalidated by
        /// CheckErrorsParam on every set.
        /// </summary>
        public double dU1
		{
			get { return _dU1_; }
			set
			{
				_dU1_ = value;
                proc.UpdateDataFrameworkElement(this.tbF1);
                this.CheckErrorsParam();
            }
		}

		/// <summary>
		/// Sweep end voltage. It is shown in tbF2, saved as XML "F2", and revalidated on every set.
		/// </summary>
		public double dU2
		{
			get { return _dU2_; }
			set
			{
				_dU2_ = value;
                proc.UpdateDataFrameworkElement(this.tbF2);
                this.CheckErrorsParam();
            }
		}

		/// <summary>
		/// Step size. It is shown in tbdeltaU and saved as XML "Fstep". Its setter does not call
		/// CheckErrorsParam, so the stage changes during a run do not trigger validation.
		/// </summary>
		public double deltaU
		{
			get { return _deltaU_; }
			set
			{
				_deltaU_ = value;
                proc.UpdateDataFrameworkElement(this.tbdeltaU);
            }
		}

		/// <summary>
		/// Shown in tbU and saved as XML "U". Each set runs CheckErrorsParam.
		/// </summary>
		public double dU
		{
			get { return _dU_; }
			set
			{
				_dU_ = value;
                proc.UpdateDataFrameworkElement(this.tbU);
				this.CheckErrorsParam();
            }
		}

		/// <summary>
		/// Last computed y value. It is shown in tbR.
		/// </summary>
		public double dR
		{
			get { return _dR_; }
			set
			{
				_dR_ = value;
                proc.UpdateDataFrameworkElement(this.tbR);
            }
		}

		/// <summary>
		/// Current generator voltage. It is shown in tbFtek. Do raises it on the UI thread because
		/// this setter updates a control.
		/// </summary>
		public double dUtek
		{
			get { return _dUtek_; }
			set
			{
				_dUtek_ = value;
                proc.UpdateDataFrameworkElement(this.tbFtek);
            }
		}

		/// <summary>
		/// Latest measured current. It is shown in tbAtek.
		/// </summary>
		public double dAtek
		{
			get { return _dAtek_; }
			set 
			{ 
				_dAtek_ = value;
                proc.UpdateDataFrameworkElement(this.tbAtek); 
			}
		}

		public double dAout
		{
			get { return _dAout_; }
			set { _dAout_ = value; proc.UpdateDataFrameworkElement(this.tbAout); }
		}
        #endregion

        #region -- P r i v a t e   p r o p e r t i e s --

        public double dFpolosa_Central
        {
            get { return _dFpolosa_Central; }
            set { _dFpolosa_Central = value; }
        }
        public double dFpolosa_Left
        {
            get { return _dFpolosa_Left; }
            set { _dFpolosa_Left = value; }
        }
        public double dFpolosa_Right
        {
            get { return _dFpolosa_Right; }
            set { _dFpolosa_Right = value; }
        }

        public double dFpolosa
        {
            get { return _dFpolosa_; }
            set { _dFpolosa_ = value; }
        }

        /// <summary>
        /// Range selector. The setter always calls onPredelU after storing the value.
        /// </summary>
        public byte iPredelU
		{
			get { return _iPredelU; }
			set
			{
				_iPredelU = value;
                this.onPredelU();
            }
		}

        /// <summary>
        /// Static auto-property shared across instances. The constructor sets it to 15.
        /// </summary>
        public static double dTpause { get; set; }



        /// <summary>
        /// Наложение графиков 
        /// </summary>
        public bool cb3Graph
		{
			// Overlay flag. The setter refreshes the cb_Nalogenie checkbox.
			get { return _cb3Graph; }
			set
			{
				_cb3Graph = value;

                proc.UpdateDataFrameworkElement(this.cb_Nalogenie);                
            }
		}

        /// <summary>
        /// Мин.значение по оси Х
        /// </summary>        
        public double dXmin
        {
            get { return _dXmin; }
            set
            {
                // Writes the static field, so the value is shared with every other instance.
                _dXmin = value;
                proc.UpdateDataFrameworkElement(this.minX);
            }
        }

        /// <summary>
        /// Макс.значение по оси Х
        /// </summary>        
        public double dXmax
		{
			get { return _dXmax; }
			set
			{
				_dXmax = value;
                proc.UpdateDataFrameworkElement(this.maxX);
            }
		}

		/// <summary>
		/// Мин.значение по оси Y
		/// </summary>        
		public double dYmin
		{
			get { return _dYmin; }
			set
			{
				_dYmin = value;
                proc.UpdateDataFrameworkElement(this.minY);
            }
		}

		/// <summary>
		/// Макс.значение по оси Y
		/// </summary>        
		public double dYmax
		{
			get { return _dYmax; }
			set
			{
				_dYmax = value;
                proc.UpdateDataFrameworkElement(this.maxY);
            }
		}

		/// <summary>
		/// Состояние галочки по оси Х
		/// </summary>
		public bool cbXmin
		{
			get { return _cbXmin; }
			set
			{
				_cbXmin = value;
                proc.UpdateDataFrameworkElement(this.cb_minX);
            }
		}

		/// <summary>
		/// Состояние галочки по оси Х
		/// </summary>
		public bool cbXmax
		{
			get { return _cbXmax; }
			set
			{
				_cbXmax = value;
                proc.UpdateDataFrameworkElement(this.cb_maxX);
            }
		}

		/// <summary>
		/// Состояние галочки по оси Y
		/// </summary>
		public bool cbYmin
		{
			get { return _cbYmin; }
			set
			{
				_cbYmin = value;
                proc.UpdateDataFrameworkElement(this.cb_minY);
            }
		}

		/// <summary>
		/// Состояние галочки по оси Y
		/// </summary>
		public bool cbYmax
		{
			get { return _cbYmax; }
			set
			{
				_cbYmax = value;
                proc.UpdateDataFrameworkElement(this.cb_maxY);
            }
		}

		#endregion

        #region -- E v e n t   h a n d l e r s --

        /// <summary>
        /// Обработка события изменения значений в окне для полос
        /// </summary>
        /// <param name="sender">Ссылка на объект, генерирующий событие</param>
        /// <param name="e">Параметры события: выбранная полоса графика и координата линии курсора</param>
        private void OnPolosa(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Empty handler. LoadGraphFromFile_Click calls it after a load.
        /// </summary>
        private void OnAnnotation(object sender, EventArgs e)
        {
        }
        #endregion

        #region -- M e s s a g e   h a n d l e r --

        /// <summary>
        /// Обработчик внешних сообщений.
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base class always sees the message first. Everything after this point runs only
            // while the window is visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!IsVisible)
                return;

            // Only typeCode1 is used below. A null parameter maps to TypeCode.Empty, so the type
            // tests fail for it and no cast is tried.
            TypeCode typeCode1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode typeCode2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode typeCode3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            // Close command. On the UI thread this waits 1 s, requests a new period measurement
            // and arms boReadyRead_Ampl, so that the next ADC answer is taken as a reading. The 1
            // s wait blocks the UI thread.
            if (message == (long)Messages.MESSAGE_COMMAND_CLOSE && command == (long)Commands.COMMAND_CLOSE_INWIN32)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    proc.ThreadSleep(1000);

                    if (drv != null)
                    {
                        // Reads the measuring time of ADC2 into a local only when the parameters
                        // and the value exist. The local is not used afterwards.
                        RetomHF64_Parameters _RetomHF64_Parameters = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                        if (_RetomHF64_Parameters != null && _RetomHF64_Parameters.ADC2.ParamADC.dTimeIzmer != null)
                        {
                            double t_T2 = _RetomHF64_Parameters.ADC2.ParamADC.dTimeIzmer.Value;
                        }
                    }

                    SendMsg((long)Messages.MESSAGE_PERIOD_TIME, (long)Commands.COMMAND_PERIOD_TIME_INWIN00);
                    ++ui32_MultSendGet;
                    boReadyRead_Ampl = true;
                }));

                return;
            }

            // Answers from either ADC are handled in the same way. Only the
            // COMMAND_TEK_ADC_INWIN20 command inside them is processed.
            if (((message == (long)Messages.MESSAGE_RETOM_COMMAND_ANSWER_ADC1 || message == (long)Messages.MESSAGE_RETOM_COMMAND_ANSWER_ADC2) ))
            {
             
                if (command == (long)Commands.COMMAND_TEK_ADC_INWIN20)
				{
                    if (IsVisible)
                    {
                        // Stays 0 when the parameter is null or has any type other than UInt64 or
                        // Double.
                        double _dI__ = 0.0;

                        if (oParam1 != null)
                        {
                            if (typeCode1 == TypeCode.UInt64)
                            {
                                UInt64 uu64 = (UInt64)oParam1;
                                // A raw UInt64 is divided by the divisor for the ADC that
                                // answered, and the square root is taken. With a divisor D, a raw
                                // value of 100·D gives 10.
                                _dI__ = Math.Sqrt(uu64 / (message == (long)Messages.MESSAGE_RETOM_COMMAND_ANSWER_ADC1 ? (double)proc_func_const.Constants.DIV_RMS_ADC1 : proc_func_const.Constants.DIV_RMS_ADC2));
                            }

                            // A double is taken as an already computed RMS value.
                            if (typeCode1 == TypeCode.Double)
                                _dI__ = (double)oParam1;

                            // Negative results are clamped to 0.
                            if (_dI__ < 0)
                                _dI__ = 0;
                        }
                        // The displayed current is updated for every answer, whether or not a
                        // reading is expected.
                        Dispatcher.Invoke(new Action(() =>
						{
							dAtek = _dI__;
						}));

                        // The reading is used only when boReadyRead_Ampl is armed. Otherwise only
                        // the display changes.
                        if (boReadyRead_Ampl)                               // Измерения выполнены
						{
                            // The voltage is captured before the stage logic runs. This value
                            // becomes the X of the plotted point.
                            double dU_ = dUtek;

							Dispatcher.Invoke(new Action(() =>
							{
								// Stage machine. A return inside this lambda only leaves the
								// lambda, so the code after the Invoke still clears
								// boReadyRead_Ampl, refreshes the plot and sets boReadySend_Gen,
								// even in stages 0 and 1.
								switch (this.iStep)
								{
									// Idle: nothing is computed or plotted.
									case 0:
										return;

                                    // Reference readings. Readings 1 and 2 set MinusI, reading 3
                                    // is only counted, and reading 4 switches K1 off, waits 0.5 s
                                    // and moves on to stage 2 with a step of 0.25. I_pok ends up
                                    // as the fourth reading. Because deltaU is 0 during this
                                    // stage, Do keeps resending dU1.
                                    case 1:
                                        this.I_pok = _dI__;
                                        if (this.byCount < 2)
                                        {
                                            ++this.byCount;
                                            this.MinusI = _dI__;
                                        }
                                        else if (this.byCount < 3)
                                        {
                                            ++this.byCount;
                                        }
                                        else
                                        {
                                            Digital_OUT_K1(false);
                                            proc.ThreadSleep(500);
                                            ++iStep;
                                            deltaU = 0.25;
                                        }
                                        boReadyRead_Ampl = false;
                                        ++ui32_MultGet;
                                        // Asks for another period measurement right away, so the
                                        // next reference reading follows without a voltage change.
                                        SendMsg((long)proc_func_const.Messages.MESSAGE_PERIOD_TIME, (long)Commands.COMMAND_PERIOD_TIME_INWIN00);
                                        return;
                                    case 2:
                                        {
                                            // Unm still holds double.MinValue from onStart until
                                            // the first reading above 1 mA. That reading records
                                            // the voltage once. If that voltage is above 2.5 V,
                                            // the stage jumps straight to 3.
                                            if ((this.Unm < 0)  && (this.dAtek > 1e-3))
                                            {
                                                this.Unm = this.dUtek;
                                                string s_err = String.Format("Unm = {0}, _dI__ = {1} А", this.Unm, dAtek);
                                                SendMsg((long)Messages.MESSAGE_DEVELOPER_INFO, (long)Commands.COMMAND_DEVELOPER_INFO, s_err);

                                                if (this.dUtek > 2.5)
                                                {
                                                    ++this.iStep;
                                                    deltaU = 1.25;
                                                    break;
                                                }
                                            }
                                        }
                                        // Otherwise stage 2 ends after 12.5 V. With dU1 = 0 and a
                                        // step of 0.25, the first reading that exceeds it is at
                                        // 12.75 V, and the next step becomes 1.25.
                                        if (this.dUtek > 12.5)
                                        {
                                            ++this.iStep;
                                            deltaU = 1.25;
                                        }
                                        break;
                                    // Stage thresholds and steps from here on, with dU1 = 0: after
                                    // 15 V the step is 6.25, after 21.25 V it is 12.5, after 96.25
                                    // V it is 1.25, after 97.5 V it is 0.625, and after 102.5 V it
                                    // stays at 12.5. Traced: 14, 15.25, 21.5, 34 … 96.5, 97.75,
                                    // 98.375 … 102.75, 115.25, after which 127.75 exceeds dU2 =
                                    // 120 and ends the run.
                                    case 3:
                                        if (this.dUtek > 15)
                                        {
                                            ++this.iStep;
                                            deltaU = 6.25;
                                        }
                                        break;
                                    case 4:
                                        if (this.dUtek > 21.25)
                                        {
                                            ++this.iStep;
                                            deltaU = 12.5;
                                        }
                                        break;
                                    case 5:
                                        if (this.dUtek > 96.25)
                                        {
                                            ++this.iStep;
                                            deltaU = 1.25;
                                        }
                                        break;
                                    case 6:
                                        if (this.dUtek > 97.5)
                                        {
                                            ++this.iStep;
                                            deltaU = 0.625;
                                        }
                                        break;
                                    case 7:
                                        if (this.dUtek > 102.5)
                                        {
                                            ++this.iStep;
                                            deltaU = 12.5;
                                        }
                                        break;
                                    case 8:
                                         deltaU = 12.5;
                                        break;
                                }
                                // Scales the current against the reference current to a 0–360
                                // figure. For example, I_pok = 0.5 and dAtek = 0.25 give y = 180.
                                double y = 360.0 * this.dAtek / proc.CheckZero(I_pok);
                                // Captures the point nearest 100 V during stage 7, meaning within
                                // half a step. With the 0.625 steps traced above, only the 100.25
                                // V reading matches, since |0.25| < 0.3125 while 99.625 V misses
                                // by 0.375.
                                if (iStep == 7 && Math.Abs(this.dUtek - 100) < this.deltaU / 2)
                                {
                                    this.y100 = y;
                                    this.I100 = _dI__;
                                    if (oxypGraph_Manipul.AssertGraph((int)this.bNumberActiveGraph))
                                    {
                                        // Walks the points already on the active series in
                                        // plotting order, skipping any with Y above 270. It finds
                                        // the first point whose Y is above y100 − 15 and passes
                                        // that point, the point before it and that level to
                                        // GetPointCrossZeroLineY to get Upm. The current point is
                                        // not in the series yet.
                                        LineSeries lineSeries = (LineSeries)this.oxypGraph_Manipul.mm.Model.Series[this.bNumberActiveGraph - 1];
                                        double yy = -1, xx = -1;
                                        foreach (DataPoint oDP in lineSeries.Points)
                                        {
                                            if (oDP.Y > 270) continue;
                                            // The first point that is kept also serves as its own
                                            // "previous" point, so an immediate match hands the
                                            // same point in twice.
                                            if (yy < 0)
                                            {
                                                yy = oDP.Y;
                                                xx = oDP.X;
                                            }
                                            if ((oDP.Y) > (this.y100 - 15))
                                            {
                                                this.Upm = proc.GetPointCrossZeroLineY(oDP.X, oDP.Y, xx, yy, this.y100 - 15);
                                                break;
                                            }
                                            else
                                            {
                                                yy = oDP.Y;
                                                xx = oDP.X;
                                            }
                                        }

                                    }
                                }
                                   
                                this.dR = y;
                                //in oxyplot x - горизонталь, y - вертикаль;

                                oxypGraph_Manipul.AddPointToGraph((int)this.bNumberActiveGraph, dU_, y);
                                string s_err_ = String.Format("на график y = {1}°, _dI__ = {2} А, Uвых {3} В, I_pok = {0}, шаг {4}, минус {5}", this.I_pok, y, _dI__, this.dUtek, this.iStep, this.MinusI);
                                SendMsg((long)Messages.MESSAGE_DEVELOPER_INFO, (long)Commands.COMMAND_DEVELOPER_INFO, s_err_);

                            }));
                            // Disarms reading until the next close message or the next start.
                            boReadyRead_Ampl = false;
                            ++ui32_MultGet;

                            Dispatcher.Invoke(new Action(() =>
							{
                                startTime_GetRMS_Tek = DateTime.Now;
								// Refits the axes to the data only when no manual limit is
								// checked.
								if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
									oxypGraph_Manipul.oxypGraph.ResetAllAxes();

								oxypGraph_Manipul.oxypGraph.RefreshPlot(true);

                            }));

                            // Lets Do send the next voltage.
                            boReadySend_Gen = true;

                        }
                    }
				}
			}
		}

        #endregion

        /// <summary>
        /// Gives the selected series (iNumGraph is one-based) the title, clears the titles of all
        /// the others, and returns 0. It returns −1 when the graph check fails. An empty title is
        /// replaced by "Z текущий". GetParam relies on the non-empty title to find the active
        /// curve.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {
            if (oxypGraph_Manipul.AssertGraph(iNumGraph - 1))
            {
                if (stTitle == string.Empty || stTitle == "")
                    stTitle = "Z текущий";

                if (oxypGraph_Manipul.AssertGraphSeries())
                {
                    for (int i = 0; i < oxypGraph_Manipul.GetSeriesCount(); i++)
                    {
                        if (oxypGraph_Manipul.AssertGraph(i))
                        {
                            LineSeries series = (LineSeries)oxypGraph_Manipul.GetSeries(i);
                            series.Title = (iNumGraph - 1) == i ? stTitle : string.Empty;
                        }
                    }
                }
                return 0;
            }
            return -1;
        }

        #region --   B u t t o n     h a n d l e r s   --
        /// <summary>
        /// Clears all curves, then resets and redraws the axes.
        /// </summary>
        private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
        {
            startTime_GetRMS = DateTime.Now;

            this.oxypGraph_Manipul.ClearPointsAllGraph();

            oxypGraph_Manipul.oxypGraph.ResetAllAxes();
            oxypGraph_Manipul.oxypGraph.RefreshPlot(false);
        }


        /// <summary>
        /// Auto-scales: resets all axes and redraws without refreshing data.
        /// </summary>
        private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
        {
            oxypGraph_Manipul.oxypGraph.ResetAllAxes();
            oxypGraph_Manipul.oxypGraph.RefreshPlot(false);
        }

        #endregion

        /// <summary>
        /// The y value captured at the 100 V point in stage 7. It is reset to double.MinValue on
        /// start and round-trips through Param9.
        /// </summary>
        public double y100
        {
            get { return _y100; }
            set {
                _y100 = value;
                proc.UpdateDataFrameworkElement(this.tby100); }
        }
        private double _y100;
        /// <summary>
        /// Current at the 100 V point. It round-trips through Param2.
        /// </summary>
        public double I100
        {
            get { return _I100; }
            set {
                _I100 = value;
                proc.UpdateDataFrameworkElement(this.tbI100); }
        }
        private double _I100;
        /// <summary>
        /// Reference current from stage 1 and the divisor for y. It round-trips through Param1.
        /// </summary>
        public double I_pok
        {
            get { return _IPok; }
            set {
                _IPok = value; 
                proc.UpdateDataFrameworkElement(this.tbI_pok); }
        }
        private double _IPok;
        /// <summary>
        /// Voltage at which the current first exceeded 1 mA in stage 2. It round-trips through
        /// Param3. A negative value means not yet found.
        /// </summary>
        public double Unm
        {
            get { 
                return _unm; }
            set {
                _unm = value;
                proc.UpdateDataFrameworkElement(this.tbU_нач_ман); }
        }
        private double _unm;
        /// <summary>
        /// Voltage interpolated at the level y100 − 15 on the curve. It round-trips through Param5.
        /// </summary>
        public double Upm
        {
            get {
                return _upm; }
            set {
                _upm = value; 
                proc.UpdateDataFrameworkElement(this.tbU_полн_ман); }
        }
        private double _upm;

        /// <summary>
        /// Старт  измерений
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            { 
                // Every call flips between starting and stopping. The buttons for file I/O and for
                // closing are disabled while a run is active.
                boStart_Stop = !boStart_Stop;
                this.SaveGraphToFile.IsEnabled = this.LoadGraphFromFile.IsEnabled = this.btnOk.IsEnabled = this.btnCancel.IsEnabled = !boStart_Stop;
                this.btnStartStop.IsChecked = boStart_Stop;

                if (boStart_Stop)
                {

                    SetParamRetom(null);
                  
                    # region для наложенных табличек
                    this.___Button___Старт_.Content = "Стоп";

                    // K1 is switched on here, and stage 1 switches it off after the fourth
                    // reference reading.
                    this.Digital_OUT_K1(true);

                    #endregion

                    #region график - таблица
                    // Both branches use graph 1. Overlay mode keeps the other curves; otherwise
                    // all curves are cleared first.
                    if (this.cb3Graph)
                    {
                        this.bNumberActiveGraph = 1;
                        this.oxypGraph_Manipul.ClearPointsGraph((int)bNumberActiveGraph);
                        this.SetTitleActiveGraph(bNumberActiveGraph, "текущий");
                    }
                    else
                    {
                        this.bNumberActiveGraph = 1;
                        this.oxypGraph_Manipul.ClearPointsAllGraph();
                        this.SetTitleActiveGraph(bNumberActiveGraph, "y=f(U)");
                    }
                    this.oxypGraph_Manipul.oxypGraph.RefreshPlot(true);
                    #endregion

                    // The voltage starts at dU1, and deltaU is 0 so that stage 1 resends that same
                    // voltage.
                    this.dUtek = this.dU1;
                    this.deltaU = this.dStep = 0;

                    // The results are set to double.MinValue. Stage 2 depends on Unm being
                    // negative to detect the first current above 1 mA.
                    this.I_pok = double.MinValue;
                    this.Upm = this.Unm = this.y100 = double.MinValue;
                    this.I100 = double.MinValue;
                    this.MinusI = 0;

                    boStop = false;
                    iStep = 0;
                    byCount = 0;
                    // Starts Do, then waits up to 5 s in a busy loop on the UI thread until the
                    // thread reports that it is alive.
                    this.Thread = new Thread(Do);
                    this.Thread.Start();
                    double tSek = 5;
                    DateTime t1 = DateTime.Now;
                    while (!Thread.IsAlive)
                    {
                        if ((DateTime.Now - t1).TotalMilliseconds / 1000.0 > tSek)
                        {
                            System.Windows.MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                            break;
                        }
                        Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                    }

                    // boStart is kept false, so Do idles, while the outputs and inputs are
                    // configured and during the 2 s settle time. Afterwards reading is armed, so
                    // the first ADC answer becomes reference reading 1, and iStep is set to 1
                    // last.
                    if (Thread.IsAlive)
                    {
                        boStart = false;

                        boReadyRead_Ampl = false;
                        boReadySend_Gen = false;
                        ui32_GenSend = 0;
                        ui32_MultGet = 0;
                        ui32_MultSendGet = 0;


                        StartOut2(50, 0, 1);
                        Dispatcher.BeginInvoke((Action)(() => SendMsg((long)Messages.MESSAGE_DEVELOPER_INFO, (long)Commands.COMMAND_DEVELOPER_INFO, "Манипуляция  СТАРТ ")));
                        StartIn2((byte)2, 1, 1, 1, 4, true);

                        startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
                        proc.ThreadSleep(2000);

                        ui32_GenSend = 1;
                        ui32_MultSendGet = 0;

                        boReadyRead_Ampl = true;

                        boStart = true;
                        Dispatcher.BeginInvoke((Action)(() => SendMsg((long)Messages.MESSAGE_DEVELOPER_INFO, (long)Commands.COMMAND_DEVELOPER_INFO, "Manupul  начинаем ")));
                        this.iStep = 1;
                    }
                    else
                    {
                        boStart = false;
                        boStop = true;
                        Dispatcher.BeginInvoke((Action)(() => SendMsg((long)Messages.MESSAGE_DEVELOPER_INFO, (long)Commands.COMMAND_DEVELOPER_INFO, "Manupul  опрос не запустился")));
                        this.onStart(null, null);
                    }
                }
                else
                {
                    // Stop branch. It is entered from the button, from a failed start, and from Do
                    // when the sweep passes dU2. Setting iStep to 0 first makes ReceiveMsg ignore
                    // late readings. The generator is then set to 0 V at 50 Hz, the user sees a
                    // message that closes after 15000, and the source, attenuator and power-off
                    // commands are sent.
                    this.___Button___Старт_.Content = "Старт";

                    iStep = 0;
                    boStop = true;
                    RequestStopThread();
                    SendMsg((long)Messages.MESSAGE_CHANGE_U_GENERATOR, (long)Commands.COMMAND_CHANGE_U_GENERATOR_INWIN00, .0);
                    SendMsg((long)Messages.MESSAGE_CHANGE_F_GENERATOR, (long)Commands.COMMAND_CHANGE_F_GENERATOR_INWIN00, 50.0);



                    MessageBoxEx.Show(this, "Подождите 15 сек. происходит выключение генератора", "Внимание !!!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, 15000);
                    SendMsg((long)Messages.MESSAGE_CHANGE_TURN_SOURCE, (long)Commands.COMMAND_CHANGE_TURN_SOURCE_INWIN00);
                    SendMsg((long)Messages.MESSAGE_ROLLBACK_ATTENUATOR, (long)Commands.COMMAND_ROLLBACK_ATTENUATOR_INWIN00);
                    SendMsg((long)Messages.MESSAGE_RETOM_COMMAND_OFF_POWER, (long)Commands.COMMAND_RETOM_COMMAND_OFF_POWER_INWIN33);


                    boReadyRead_Ampl = false;
                    boStart = false;
                    boStop = true;
                    RequestStopThread();
                    this.___AutoMashtab__Click(null, null);
                }
            }
        }

        /// <summary>
        /// Empty. The iPredelU setter calls it.
        /// </summary>
        private void onPredelU()
        {
        }

        private void onPredelU(object sender, RoutedEventArgs e)
        {
        }

        private void onRin(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Worker loop. It runs until boStop is set and idles every 20 ms while boStart is false.
        /// Each send of a new voltage happens on the UI thread because the properties it changes
        /// update controls.
        /// </summary>
        public void Do()
        {
            // If no voltage has been sent for 10 s, the pending reading is dropped and the next
            // send is forced, so a missed answer does not stall the sweep.
            double time_Wait_Answer = 10;

            DateTime startTime_ = DateTime.Now;
            while (!boStop)
            {
                if (!boStart)
                    proc.ThreadSleep(20);
                else
                {
                    // превышен таймаут. Отправляем новую команду
                    if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > time_Wait_Answer)
                    {
                        boReadySend_Gen = true;
                        boReadyRead_Ampl = false;
                    }


                    // Polls every 40 ms until ReceiveMsg or the timeout allows a send.
                    if (!boReadySend_Gen)
                        proc.ThreadSleep(40);
                    else
                        if (!boReadyRead_Ampl && iStep != 0)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // Cleared before the voltage changes, so that exactly one send
                                // follows each grant.
                                boReadySend_Gen = false;
                                this.dUtek += this.deltaU;
                                // The sweep ends as soon as the next voltage would exceed dU2.
                                // That voltage is never sent. onStart then runs its stop branch,
                                // because boStart_Stop is still true.
                                if (this.dUtek > this.dU2)
                                {
                                    this.onStart(null, null);
                                    boStop = true;
                                    return;
                                }



                                // Voltage first, then a fixed 50 Hz frequency.
                                SendMsg((long)Messages.MESSAGE_CHANGE_U_GENERATOR, (long)Commands.COMMAND_CHANGE_U_GENERATOR_INWIN00, this.dUtek);
                                SendMsg((long)Messages.MESSAGE_CHANGE_F_GENERATOR, (long)Commands.COMMAND_CHANGE_F_GENERATOR_INWIN00, 50.0);
                                ++ui32_GenSend;

                                // Restarts the 10 s timeout from this send.
                                startTime_ = DateTime.Now;

                            }));
                        }
                }

            }
        }


        /// <summary>
        /// Signals Do to end, waits up to 100 ms, then calls Abort whether or not the join
        /// finished, and drops the reference.
        /// </summary>
        protected void RequestStopThread()
        {
            this.boStop = true;
            if (this.Thread != null)
            {
                this.Thread.Join(100);
                this.Thread.Abort();
            }
            this.Thread = null;
        }

        /// <summary>
        /// Stopping all threads means stopping the one worker.
        /// </summary>
        public override void RequestStopAllThread()
        {
            this.RequestStopThread();
        }

        private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
        {
            // The graph control applies the axis min and max itself.
            oxypGraph_Manipul.Set_AXES_MinMax();
        }

        private void ___Button___Report_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// The default location is the Personal folder plus MainDir, with doubled backslashes
        /// collapsed. If GetReesterData with key 2 returns a path, its file name and folder replace
        /// the defaults. Save and load share that key.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            string pathrdlcFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                                            + Properties.Resources.MainDir;
            pathrdlcFile = pathrdlcFile.Replace(@"\\", @"\");

            string filename = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;

            string lFile = (string)proc.GetReesterData((byte)2, string.Empty);
            if (!String.IsNullOrEmpty(lFile))
            {
                string fileName = proc.GetFileName(lFile);
                if (!String.IsNullOrEmpty(fileName))
                    filename = fileName;

                string path = proc.GetDirectoryName(lFile);
                if (!String.IsNullOrEmpty(path))
                    pathrdlcFile = path;
            }

            System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_Graph,
                Filter = String.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph),
                FileName = filename,
                InitialDirectory = pathrdlcFile
            };

            if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && openDialog.FileName != "")
            {
                // The chosen path is stored before loading, so the next dialog starts there even
                // if the load fails.
                proc.SetReesterData((byte)2, openDialog.FileName, string.Empty);
                
                LoadXmlFileGraph(openDialog.FileName);
                this.OnAnnotation(null, null);

                this.boLoad = true;
                // Updates the range buttons for the iPredelU and iCheckPribor values just loaded.
                this.onSetIzmeritel();
                this.boLoad = false;

                if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
                    this.oxypGraph_Manipul.oxypGraph.ResetAllAxes();

                this.oxypGraph_Manipul.oxypGraph.RefreshPlot(true);
            }
        }

        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            // Same default folder logic as for loading. Only the folder of the remembered path is
            // reused, and that folder is created if missing.
            string pathrdlcFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                                            + Properties.Resources.MainDir;
            pathrdlcFile = pathrdlcFile.Replace(@"\\", @"\");


            string lFile = (string) proc.GetReesterData((byte)2, string.Empty);
            if (!String.IsNullOrEmpty(lFile))
            {
                string path = proc.GetDirectoryName(lFile);
                if (!String.IsNullOrEmpty(path))
                    pathrdlcFile = path;
            }

            proc.CheckCreateDirectory(pathrdlcFile);

            DateTime oDT = DateTime.Now;
            int dd;
            int mm;
            int yy;

            yy = oDT.Year;
            mm = oDT.Month;
            dd = oDT.Day;

            System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
            {
                saveDialog.DefaultExt = Properties.Resources.strFilter_Ext_Graph;
                saveDialog.Filter = String.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph);
                // The suggested name has the form RETOM_HF64_graph_<day>.<month>.<year> plus the
                // extension, with no zero-padding of day or month.
                saveDialog.FileName = "RETOM_HF64_graph_" + dd.ToString() + "." + mm.ToString() + "." + yy.ToString() + "." + Properties.Resources.strFilter_Ext_Graph;
                saveDialog.InitialDirectory = pathrdlcFile;
            }
            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && saveDialog.FileName != "")
            {
                proc.SetReesterData((byte)2, saveDialog.FileName, string.Empty);
                SaveXmlFileGraph(saveDialog.FileName);
            }
        }


        /// <summary>
        /// Writes the setup and the curve to one XML file. Everything after Info sits inside the
        /// Parametrs element, including the window limits, Pribors, Generator, Izmeritel and
        /// Data_Graph_. LoadXmlFileGraph finds elements by name, so that nesting does not matter.
        /// It returns false for an empty path or on any exception, and shows a message in the
        /// exception case.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
                return false;

            bool retval = true;

            try
            {

                // UTF-8 with indentation. The file is created or overwritten at the given path.
                XmlTextWriter objXTW = new XmlTextWriter(xmlfile, Encoding.UTF8) { Formatting = Formatting.Indented };


                // Создание корневого элемента 
                objXTW.WriteStartDocument();
                objXTW.WriteStartElement("RETOM-HF64");

                // 0. Заголовок 

                objXTW.WriteStartElement("Info");
                objXTW.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // LoadXmlFileGraph compares this version with the running assembly and asks before
                // loading when they differ.
                objXTW.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                objXTW.WriteEndElement();
                // 1. Параметры RETOM

                WriteParametrs_RETOM(objXTW);


                objXTW.WriteStartElement("Parametrs");
                // All values are written with the invariant culture, so they parse back
                // identically on any locale.
                objXTW.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

                objXTW.WriteStartElement("Window_Graph_MinX");
                objXTW.WriteAttributeString("Value", dXmin.ToString(Ci));
                objXTW.WriteAttributeString("Used", cbXmin.ToString(Ci));
                objXTW.WriteEndElement();
                objXTW.WriteStartElement("Window_Graph_MinY");
                objXTW.WriteAttributeString("Value", dYmin.ToString(Ci));
                objXTW.WriteAttributeString("Used", cbYmin.ToString(Ci));
                objXTW.WriteEndElement();
                objXTW.WriteStartElement("Window_Graph_MaxX");
                objXTW.WriteAttributeString("Value", dXmax.ToString(Ci));
                objXTW.WriteAttributeString("Used", cbXmax.ToString(Ci));
                objXTW.WriteEndElement();
                objXTW.WriteStartElement("Window_Graph_MaxY");
                objXTW.WriteAttributeString("Value", dYmax.ToString(Ci));
                objXTW.WriteAttributeString("Used", cbYmax.ToString(Ci));
                objXTW.WriteEndElement();



                objXTW.WriteComment("Пара приборов");
                objXTW.WriteStartElement("Pribors");
                objXTW.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                objXTW.WriteEndElement();

                objXTW.WriteComment("Данные генератора");
                objXTW.WriteStartElement("Generator");
                // The attribute names F1, F2 and Fstep hold dU1, dU2 and deltaU. deltaU is saved
                // at its current value, which after a run is the last stage step.
                objXTW.WriteAttributeString("F1", dU1.ToString(Ci));
                objXTW.WriteAttributeString("F2", dU2.ToString(Ci));
                objXTW.WriteAttributeString("Fstep", deltaU.ToString(Ci));
                objXTW.WriteAttributeString("U", dU.ToString(Ci));

                objXTW.WriteEndElement();

                objXTW.WriteComment("Данные измерителя");
                objXTW.WriteStartElement("Izmeritel");
                objXTW.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                objXTW.WriteEndElement();

                objXTW.WriteComment("Данные графиков");
                objXTW.WriteStartElement("Data_Graph_");
                // The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
                oxypGraph_Manipul.SaveXmlFileGraph(objXTW);
                objXTW.WriteEndElement();

                objXTW.WriteEndElement();
                // Завершение корневого элемента 
                objXTW.WriteEndDocument();

                objXTW.Flush();
                // Закрытие объекта записи в XML-файл 
                objXTW.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("запись графика АЧХ  " + ex.ToString());
                retval = false;

                System.Windows.MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString()
                    , "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return retval;
        }

        /// <summary>
        /// Reads the setup back element by element through the property setters, which refreshes
        /// the text boxes and runs validation, and then lets the graph control read the curve from
        /// the same file. It returns false for an empty or missing path, when the user declines a
        /// version mismatch, or on any exception. Otherwise it returns the control's result.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
                return false;

            if (!File.Exists(xmlfile))
                return false;

            bool retval = true;

            try
            {
                XmlTextReader oXmlTextReader = new XmlTextReader(xmlfile);
                // With no resolver, the reader does not fetch external entities or DTDs referenced
                // by the file.
                oXmlTextReader.XmlResolver = null;
                # region Чтение XML 
                double dRes;
                int iRes;
                bool bRes = false;

                while (!oXmlTextReader.EOF)
                {
                    oXmlTextReader.Read();
                    if (oXmlTextReader.NodeType == XmlNodeType.Element)
                    {
                        switch (oXmlTextReader.Name)
                        {
                            // 0. Заголовок  
                            case "Info":
                                {
                                    string strVersion = oXmlTextReader.GetAttribute("SoftwareVersion");
                                    // Prompts only on a version mismatch. The box defaults to Yes
                                    // and closes after 10000. Answering No returns before any
                                    // value is changed, because Info precedes the parameters in
                                    // saved files.
                                    if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != strVersion)
                                        if (MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                            "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                        {
                                            oXmlTextReader.Close();
                                            return false;
                                        }

                                }

                                break;

                            case "Parametrs":

                                {
                                    bRes = false;
                                    // Type_Graph is parsed but the result is discarded. Only
                                    // Graph_Nalogenie takes effect.
                                    bool.TryParse(oXmlTextReader.GetAttribute("Type_Graph"), out bRes);
                                    bRes = false;
                                    if (bool.TryParse(oXmlTextReader.GetAttribute("Graph_Nalogenie"), out bRes))
                                        cb3Graph = bRes;
                                }
                                break;

                            case "Window_Graph_MinX":
                                {
                                    // A missing or unparsable attribute leaves the current value
                                    // unchanged. The same holds for every case below.
                                    if (double.TryParse(oXmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out dRes))
                                        dXmin = dRes;

                                    bRes = false;
                                    if (bool.TryParse(oXmlTextReader.GetAttribute("Used"), out bRes))
                                        cbXmin = bRes;
                                }
                                break;
                            case "Window_Graph_MinY":
                                {
                                    if (double.TryParse(oXmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out dRes))
                                        dYmin = dRes;

                                    bRes = false;
                                    if (bool.TryParse(oXmlTextReader.GetAttribute("Used"), out bRes))
                                        cbYmin = bRes;
                                }
                                break;
                            case "Window_Graph_MaxX":
                                {
                                    if (double.TryParse(oXmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out dRes))
                                        dXmax = dRes;

                                    bRes = false;
                                    if (bool.TryParse(oXmlTextReader.GetAttribute("Used"), out bRes))
                                        cbXmax = bRes;
                                }
                                break;
                            case "Window_Graph_MaxY":
                                {
                                    if (double.TryParse(oXmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out dRes))
                                        dYmax = dRes;

                                    bRes = false;
                                    if (bool.TryParse(oXmlTextReader.GetAttribute("Used"), out bRes))
                                        cbYmax = bRes;
                                }
                                break;

                            case "Generator":

                                {
                                    // F1, F2, Fstep and U map back to dU1, dU2, deltaU and dU,
                                    // mirroring SaveXmlFileGraph.
                                    if (double.TryParse(oXmlTextReader.GetAttribute("F1"), NumberStyles.Number, Ci, out dRes))
                                        dU1 = dRes;
                                    if (double.TryParse(oXmlTextReader.GetAttribute("F2"), NumberStyles.Number, Ci, out dRes))
                                        dU2 = dRes;
                                    if (double.TryParse(oXmlTextReader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dRes))
                                        deltaU = dRes;

                                    if (double.TryParse(oXmlTextReader.GetAttribute("U"), NumberStyles.Number, Ci, out dRes))
                                        dU = dRes;
                                }

                                break;

                            case "Izmeritel":
                                {
                                    // The cast keeps only the low byte in an unchecked context, so
                                    // 257 would become 1.
                                    if (int.TryParse(oXmlTextReader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iRes))
                                        this.iPredelU = (byte)iRes;

                                }
                                break;
                            case "Pribors":
                                {
                                    if (int.TryParse(oXmlTextReader.GetAttribute("In"), NumberStyles.Integer, Ci, out iRes))
                                        this.iCheckPribor = (byte)iRes;
                                }
                                break;
                            case "Data_Graph_":
                                {
                                    // With Count_Graph of 1 or more, the reader just advances to
                                    // the next element or end tag. Either way the curve itself is
                                    // left to the graph control's read after the loop.
                                    int iCountGraph = 0;
                                    if (int.TryParse(oXmlTextReader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iRes))
                                        iCountGraph = iRes;

                                    // Without Count_Graph it holds the graph control's own copy, which the control reads after this loop.
                                    if (iCountGraph < 1) { oXmlTextReader.Skip(); break; }

                                    while (oXmlTextReader.Read())
                                    {
                                        if (oXmlTextReader.NodeType == XmlNodeType.EndElement || oXmlTextReader.NodeType == XmlNodeType.Element)
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                }

                oXmlTextReader.Close();
                // The file is read a second time by the graph control, which restores the curve.
                retval = oxypGraph_Manipul.LoadXmlFileGraph(xmlfile);

                #endregion

            }
            catch (Exception ex)
            {
                Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
                retval = false;

                System.Windows.MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString()
                , "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return retval;
        }

        /// <summary>
        /// Sets the range button labels for the instrument pair. Codes 0, 2 and 4 show and enable
        /// both buttons. Codes 1 and 3 hide and disable them but still set the labels. Any other
        /// code leaves the buttons as they were. spRizm is shown only for code 4. The iPredel
        /// argument is not used.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case 0:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = "  3 В  ";
                    HiPredel.Content = " 300 В ";
                    break;
                case 2:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 1:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Collapsed;
                    LoPredel.Content = " 100 мА ";
                    HiPredel.Content = "  1 А   ";
                    break;
                case 4:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Visible;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
                case 3:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    LoPredel.Visibility = HiPredel.Visibility = System.Windows.Visibility.Collapsed;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;
            }
            spRizm.Visibility = iPribor == 4 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        #region -- Измерения --

        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
			// Button handler. Same call as onSetIzmeritel.
			SetTextForPredel(this.iPredelU, this.iCheckPribor);
        }

        private void onSetIzmeritel()
        {
            SetTextForPredel(this.iPredelU, this.iCheckPribor);
        }

        /// <summary>
        /// Выбор параметров измерений генераторов ЭДС
        /// </summary>
        private void onGenerator(object sender, RoutedEventArgs e)
        {

		}

        #endregion
        
		#region -- G r a p h --

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // A null result means that no file was chosen, and nothing is saved.
            string snFile = proc.GetFilename((byte)3, ".png files|*.png", "png", true);
            if (snFile != null)
            {
				// Saves with a null background, unlike the white background used by onOk.
				oxypGraph_Manipul.oxypGraph.SaveBitmap(snFile, 0, 0, null);

				proc.OpenContainingFolder(snFile);
            }
        }

        private void oxypGraph_Manipul_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void onViewTable(object sender, RoutedEventArgs e)
        {
            // Always reports that there is no table data.
            MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!",
            MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000, false);
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
		}

        /// <summary>
        /// Загрузка окна
        /// </summary>
        private void win_Check_15_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion




        /// <summary>
        /// Restores the saved results and curve after the base class has filled the Param fields.
        /// An unparsable or null string leaves the current value, so these fields mirror GetParam:
        /// Param1, 2, 3, 5 and 9 map to I_pok, I100, Unm, Upm and y100.
        /// </summary>
        public override void SetParam(UPKC_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);


            double dRes;

            if (this.Param1 != null)
                if (proc.DoubleTryParse(this.Param1, out dRes, NumberStyles.Number))
                    this.I_pok = dRes;

            if (this.Param2 != null)
                if (proc.DoubleTryParse(this.Param2, out dRes, NumberStyles.Number))
                    this.I100 = dRes;

            if (this.Param3 != null)
                if (proc.DoubleTryParse(this.Param3, out dRes, NumberStyles.Number))
                    this.Unm = dRes;

            if (this.Param5 != null)
                if (proc.DoubleTryParse(this.Param5, out dRes, NumberStyles.Number))
                    this.Upm = dRes;

            if (this.Param9 != null)
                if (proc.DoubleTryParse(this.Param9, out dRes, NumberStyles.Number))
                    this.y100 = dRes;



            bNumberActiveGraph = 1;

            oxypGraph_Manipul.ClearPointsAllGraph();

            this.SetTitleActiveGraph(bNumberActiveGraph, "Манипуляция");

            if (this.Data != null)
            {
                // Takes the first Data entry whose byNumberProv equals NumProverka and replots its
                // points on graph 1.
                ListParamProverka oVal = this.Data.FirstOrDefault(t => t.byNumberProv == this.NumProverka);

                if (oVal != null && oVal.CollectionPoints != null)
                    foreach (Point oP in oVal.CollectionPoints)
                    {
                        oxypGraph_Manipul.AddPointToGraph((int)this.bNumberActiveGraph, oP.X, oP.Y);
                    }
            }

            // NaN limits make OxyPlot pick the range automatically, replacing the fixed 0–270 and
            // 0–150 ranges set in the constructor.
            if (oxypGraph_Manipul.mm.Model.Axes != null && oxypGraph_Manipul.mm.Model.Axes.Count > 1)
            {
                oxypGraph_Manipul.mm.Model.Axes[0].Maximum = double.NaN;
                oxypGraph_Manipul.mm.Model.Axes[0].Minimum = double.NaN;
                oxypGraph_Manipul.mm.Model.Axes[1].Maximum = double.NaN;
                oxypGraph_Manipul.mm.Model.Axes[1].Minimum = double.NaN;
            }


            if (oxypGraph_Manipul.oxypGraph.ActualModel != null)
                oxypGraph_Manipul.oxypGraph.ResetAllAxes();

            oxypGraph_Manipul.oxypGraph.RefreshPlot(true);

        }

        /// <summary>
        /// Writes the results as strings using the current culture. Any value never measured in the
        /// run stays double.MinValue and is written as that number. ParamPoints is then filled from
        /// one curve, and base.GetParam is returned.
        /// </summary>
        public override UPKC_PRD_Param_and_Result GetParam()
        {
            this.Param1 = I_pok.ToString();
            this.Param2 = I100.ToString();
            this.Param3 = Unm.ToString();

            this.Param5 = Upm.ToString();
            this.Param9 = y100.ToString();

            if (this.ParamPoints != null)
                this.ParamPoints.Clear();
            else
                this.ParamPoints = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();

            if (this.oxypGraph_Manipul != null)
                if (oxypGraph_Manipul.AssertGraph(0))
                {
                    try
                    {
                        // Starts from series 0 and takes the first series that has points and a
                        // non-empty title, which is normally the one titled by
                        // SetTitleActiveGraph. If none qualifies, the loop leaves the last series
                        // in the model.
                        LineSeries lineseries = (LineSeries)this.oxypGraph_Manipul.GetSeries(0);


                        foreach (var oSeriesModel in oxypGraph_Manipul.mm.Model.Series)
                        {
                            lineseries = (LineSeries)oSeriesModel;
                            if (lineseries.Points.Count > 0 && lineseries.Title != String.Empty)
                                break;
                        }

                        // ParamPoints is replaced only when the chosen series has points.
                        // Otherwise it stays as the cleared or new empty collection.
                        if (lineseries.Points.Count > 0 && oxypGraph_Manipul.AssertAxes())
                        {
                            this.ParamPoints = new System.Collections.ObjectModel.ObservableCollection<System.Windows.Point>();

                            foreach (DataPoint oDP in lineseries.Points)
                            {
                                this.ParamPoints.Add(new Point(oDP.X, oDP.Y));

                            }
                        }
                    }
                    catch (Exception) { }
                }

            return base.GetParam();
        }
    }
}
