/*
 * Sweeps a generator across a frequency band, reads back an RMS voltage at each step, turns each
 * reading into a resistance and plots resistance against frequency on an OxyPlot graph. onStart
 * prepares the graph and devices, then starts the Do worker thread. Do and ReceiveMsg take turns
 * through the volatile flags boReadySend_Gen and boReadyRead_Ampl, so the generator steps only
 * after a reading has been plotted or after ten seconds pass without one. Series are addressed by
 * a 1-based number, and OnAnnotation, _3dB_Click and GetParam read back the first series that has
 * points and a non-empty title. SaveXmlFileGraph and LoadXmlFileGraph store the sweep settings and
 * axis limits as XML and pass the curve to the graph control, while SetParam and GetParam move
 * points between the graph and the check's result data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using common_proc.Controls;
using common_sp;
using DrvRetHF64;
using OxyPlot;
using proc_func_const;
using R64_PVZ_90.Properties;
using ScreenPoint = OxyPlot.ScreenPoint;

namespace R64_PVZ_90
{
	/// <summary>
	/// Логика взаимодействия для check_10_new.xaml
	/// </summary>
	public partial class check_10_new : CheckMain
	{
		#region Временные переменные
		/// <summary>
		/// Both are stamped when a sweep starts; the _Tek one is stamped again on every reading
		/// that ReceiveMsg accepts.
		/// </summary>
		private DateTime startTime_GetRMS_Tek = DateTime.Now;
		private DateTime startTime_GetRMS = DateTime.Now;
		#endregion

		#region СВОЙСТВА Параметры
		/// <summary>
		/// 1-based number of the series that AddPointToGraph fills during a sweep. onStart_ cycles
		/// it through 1..Series.Count when cb3Graph is set and wraps back to 1 after the last
		/// series; the other start paths reset it to 1.
		/// </summary>
		private byte bNumberActiveGraph = 1;//текущий номер включенного графика
		/// <summary>
		/// Setting dF1, dF2, dU or dF stores the value, refreshes the bound text box and reruns
		/// CheckErrorsParam, so every assignment, including each one in the constructor, triggers a
		/// validation pass.
		/// </summary>
		public double dF1
		{
			get { return _dF1_; }
			set
			{
				_dF1_ = value;
				proc.UpdateDataFrameworkElement(tbF1);
				this.CheckErrorsParam();
			}
		}
		public double dF2
		{
			get { return _dF2_; }
			set
			{
				_dF2_ = value;
				proc.UpdateDataFrameworkElement(tbF2);
				this.CheckErrorsParam();
			}
		}
		public double dU
		{
			get { return _dU_; }
			set
			{
				_dU_ = value;
				proc.UpdateDataFrameworkElement(tbU);
				this.CheckErrorsParam();
			}
		}
		/// <summary>
		/// dAtek, dFtek and dAout only refresh their display element. dFtek is the frequency
		/// currently sent to the generator, and the worker loop steps it by dF.
		/// </summary>
		public double dAtek
		{
			get { return _dAtek_; }
			set
			{
				_dAtek_ = value;
				proc.UpdateDataFrameworkElement(tbAtek);
			}
		}
		public double dFtek
		{
			get { return _dFtek_; }
			set
			{
				_dFtek_ = value;
				proc.UpdateDataFrameworkElement(tbFtek);
			}
		}
		public double dAout
		{
			get { return _dAout_; }
			set
			{
				_dAout_ = value;
				proc.UpdateDataFrameworkElement(tbAout);
			}
		}
		/// <summary>
		/// The four band values are written by OnAnnotation from where the curve crosses the
		/// annotation line; double.MinValue in all four means no band was found.
		/// </summary>
		public double dFpolosa_Central
		{
			get { return _dFpolosa_Central; }
			set
			{
				_dFpolosa_Central = value;
			}
		}
		public double dFpolosa_Left
		{
			get { return _dFpolosa_Left; }
			set
			{
				_dFpolosa_Left = value;
			}
		}
		public double dFpolosa_Right
		{
			get { return _dFpolosa_Right; }
			set
			{
				_dFpolosa_Right = value;
			}
		}
		public double dFpolosa
		{
			get { return _dFpolosa_; }
			set
			{
				_dFpolosa_ = value;
			}
		}
		private double Ampl;//Амплитуда сигнала.
		public double dF
		{
			get { return _dF_; }
			set
			{
				_dF_ = value;
				proc.UpdateDataFrameworkElement(tbF);
				this.CheckErrorsParam();
			}
		}
		public double dR
		{
			get => _dR_;
			set
			{
				_dR_ = value;
				proc.UpdateDataFrameworkElement(tbR);
			}
		}
		/// <summary>
		/// Setting iPredelU calls onPredelU(). The value is also sent to the measurer in onStart_
		/// and saved as the Predel attribute of Izmeritel.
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
		public static double dTpause { get; set; }

		/// <summary>
		/// вывод 3 графиков 
		/// </summary>
		public bool cb3Graph
		{
			// When true, a start empties and titles one series and leaves the others on screen.
			// When false, every series is cleared and series 1 receives the points.
			get { return _cb3Graph; }
			set
			{
				_cb3Graph = value;
				proc.UpdateDataFrameworkElement(cb_Nalogenie);
			}
		}
		/// <summary>
		/// установка \ получение минимального значения по Х для графика
		/// </summary>
		public double dXmin
		{
			// The four axis-limit values sit in static fields, so every instance of this window
			// shares them. The setter also pushes the value into the graph control once that
			// control exists.
			get { return _dXmin; }
			set
			{
				_dXmin = value;
				if (oxypGraphCheck != null)
				{
					oxypGraphCheck.dXmin = value;
				}
				proc.UpdateDataFrameworkElement(minX);
			}
		}
		/// <summary>
		/// установка \ получение максимального значения по Х для графика
		/// </summary>
		public double dXmax
		{
			get { return _dXmax; }
			set
			{
				_dXmax = value;
				if (oxypGraphCheck != null)
				{
					oxypGraphCheck.dXmax = value;
				}
				proc.UpdateDataFrameworkElement(maxX);
			}
		}
		/// <summary>
		/// установка \ получение минимального значения по ОСИ Y для графика
		/// </summary>
		public double dYmin
		{
			get { return _dYmin; }
			set
			{
				_dYmin = value;
				if (oxypGraphCheck != null)
				{
					oxypGraphCheck.dYmin = value;
				}
				proc.UpdateDataFrameworkElement(minY); ;
			}
		}
		/// <summary>
		/// установка \ получение максимального значения по Y для графика
		/// </summary>
		public double dYmax
		{
			get { return _dYmax; }
			set
			{
				_dYmax = value;
				if (oxypGraphCheck != null)
				{
					oxypGraphCheck.dYmax = value;
				}
				proc.UpdateDataFrameworkElement(maxY);
			}
		}
		/// <summary>
		/// установка \ получение разрешения для минимального значения графика по Х
		/// </summary>
		public bool cbXmin
		{
			// The four cb flags decide, after each reading and after a file load, what happens to
			// the axes: they autoscale when all four are false, otherwise each enabled stored
			// limit is forced onto Axes[0] for Y or Axes[1] for X.
			get { return _cbXmin; }
			set
			{
				_cbXmin = value;
				proc.UpdateDataFrameworkElement(cb_minX);
			}
		}
		/// <summary>
		/// установка \ получение разрешения для максимального значения графика по Х
		/// </summary>
		public bool cbXmax
		{
			get { return _cbXmax; }
			set
			{
				_cbXmax = value;
				proc.UpdateDataFrameworkElement(cb_maxX);
			}
		}
		/// <summary>
		/// установка \ получение разрешения для минимального значения графика по Y
		/// </summary>
		public bool cbYmin
		{
			get { return _cbYmin; }
			set
			{
				_cbYmin = value;
				proc.UpdateDataFrameworkElement(cb_minY);
			}
		}
		/// <summary>
		/// установка \ получение разрешения для максимального значения графика по Y
		/// </summary>
		public bool cbYmax
		{
			get { return _cbYmax; }
			set
			{
				_cbYmax = value;
				proc.UpdateDataFrameworkElement(cb_maxY);
			}
		}
		#endregion

		#region локальные переменные (основные)

		private bool bo1111 = false;//переключатель график_данные
		private int icountprov = 0;

		private double _dF1_;
		private double _dF2_;
		private double _dU_;
		private double _dAtek_;
		private double _dFtek_;
		private double _dAout_;
		private double _dFpolosa_Central;
		private double _dFpolosa_Left;
		private double _dFpolosa_Right;
		private double _dFpolosa_;
		private double _dF_;
		private double _dR_;
		private byte _iPredelU;
		private bool _cb3Graph;
		private static double _dXmin;
		private static double _dXmax;
		private static double _dYmin;
		private static double _dYmax;
		private bool _cbXmin;
		private bool _cbXmax;
		private bool _cbYmin;
		private bool _cbYmax;
		private byte iCheckPribor;
		private byte byCount;
		private double[] arr2;
		/// <summary>
		/// Flipped by each click of a start handler; its new value decides whether the click starts
		/// or stops a sweep.
		/// </summary>
		private volatile bool boStart_Stop;
		/// <summary>
		/// Counters for generator steps, accepted readings and reading requests. Each start resets
		/// them to 0, then sets the send and request counters to 1 once the first reading is armed.
		/// </summary>
		private volatile uint ui32_GenSend;
		private volatile uint ui32_MultGet;
		private volatile uint ui32_MultSendGet;
		/// <summary>
		/// boReadyRead_Ampl means a reading is awaited and the next RMS message should be plotted.
		/// ReceiveMsg clears it and sets boReadySend_Gen, which tells Do to step the generator.
		/// </summary>
		private volatile bool boReadyRead_Ampl;
		private volatile bool boReadySend_Gen;
		/// <summary>
		/// Worker that runs Do. RequestStopThread joins it, aborts it and sets this field back to
		/// null.
		/// </summary>
		private System.Threading.Thread Thread;
		/// <summary>
		/// boStop ends the Do loop. _boStart_ keeps the loop idling in 20 ms sleeps until the
		/// devices have been set up and the first reading is armed.
		/// </summary>
		private volatile bool boStop;
		private volatile bool _boStart_;
		/// <summary>
		/// Reset to 0 on stop or on invalid parameters; Do_ only steps while it is nonzero.
		/// </summary>
		private int iStep;
		/// <summary>
		/// True only while onSetIzmeritel runs after a file load.
		/// </summary>
		private bool boLoad;
		private int countBase = 65536;
		private int countMaxEl_1 = 2097152;
		private int countMaxEl_2 = 4194304;
		private int iCount20 = 48;
		private bool bo3db = true;

		/// <summary>
		/// Invariant culture for every number and boolean written to or parsed from the XML file,
		/// so files read back the same under any regional settings.
		/// </summary>
		readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

		/// <summary>
		/// Allocates 300 parameter strings and 5 graph strings, builds the XAML controls and points
		/// sbRetomHFConnect at spButton.
		/// </summary>
		public check_10_new()
		{
			_Param = new string[300];
			_ParamGraph = new string[5];

			InitializeComponent();
			sbRetomHFConnect = spButton;
		}
		/// <summary>
		/// Chains to the default constructor, so the controls exist before the setters below
		/// refresh them. Each dF1/dF2/dU assignment reruns CheckErrorsParam, and only the last ones
		/// stay: F1 = 242000 Hz, F2 = 10000 Hz, step 1000 Hz, 2 V. Both axes keep limits of 0..120.
		/// </summary>
		public check_10_new(proc_func_const.GroupMediator Mediator)
			: this()
		{
			this.SetMediator(Mediator);

			this.iCheckPribor = 3;
			oxypGraphCheck.ReesterTypeRecord = 3;

			iPredelU = 2;
			cb3Graph = true;

			// double.MinValue marks every band value as not measured.
			dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
			dFpolosa_Central = dFpolosa_Left = double.MinValue;

			dF1 = 0.0;
			dF2 = 120.0;//Гц
			dU = 0.5;
			dF1 = 0.0;
			dF2 = 120.0;//Гц
			dU = 1.0;
			dF1 = 210000.0;
			dF2 = 10000.0;//Гц
			dU = 2.0;

			dF1 = 0.0;
			dF2 = 120.0;//Гц
			dU = 0.0;

			dXmin = 0.0;//0 Гц
			dXmax = 120.0;//120 Гц
			dYmin = 0.0;
			dYmax = 120.0;

			dTpause = 15;

			dF1 = 0.0;
			dF2 = 120.0;//Гц
			dU = 2.0;

			#region Проинициализировать объекты
			InitializeComponent();//Проинициализировать объекты
			sbRetomHFConnect = spButton;
			#endregion

			dF1 = 242000.0;
			dF2 = 10000.0;//Гц
			dF = 1000.0;//ГЦ
			dU = 2.0;//В

			#region построение сетки графика
			// Axes[0] carries the ohm values and Axes[1] the frequency. The limit code elsewhere
			// writes Y limits to Axes[0] and X limits to Axes[1], which matches the (frequency,
			// resistance) points AddPointToGraph stores.
			if (oxypGraphCheck.AssertAxes())
			{
				var axx = oxypGraphCheck.mm.Model.Axes[0]; axx.Title = "Ом"; axx.Maximum = 1000.0; axx.Minimum = 0.0;
				var axy = oxypGraphCheck.mm.Model.Axes[1]; axy.Title = "Гц"; axy.Maximum = 1200000.0; axy.Minimum = 0.0;
			}
			#endregion

			oxypGraphCheck.mm.PolosasChanged += new System.EventHandler<System.EventArgs>(OnPolosa);
		}
		/// <summary>
		/// Values left at or near double.MinValue are ignored. When both Fн and Fв are set, F1
		/// becomes their midpoint: 240000 and 244000 give 242000.
		/// </summary>
		private void Set_F()
		{
			if (Fн > double.MinValue / 2 && Fв > double.MinValue / 2)
			{
				dF1 = (Fн + Fв) / 2.0;
			}
		}
		/// <summary>
		/// Renders the graph to a PNG with a fresh GUID name in the temp folder, reads the bytes
		/// back and stores them Base64-encoded in ParamGraph1, trying at most 10 names. A name that
		/// already exists moves on to the next try. If the image was not written, or the file is
		/// empty, the attempts stop with ParamGraph1 left empty. Exceptions from the outer block
		/// are swallowed, so the dialog still closes with a true result.
		/// </summary>
		public override void onOk(object sender, RoutedEventArgs e)
		{
			try
			{
				// Cleared first so a failed render leaves no image from an earlier call.
				ParamGraph1 = string.Empty; 
				// The folder is built from the temp environment variable and created if missing.
				string tempFolder = Environment.GetEnvironmentVariable("temp") + "\\devhouse\\retomhf64\\temp\\";
				proc.CheckCreateDirectory(tempFolder);

				for (int ii = 0; ii < 10; ii++)
				{
					string str123 = Path.ChangeExtension(tempFolder + Guid.NewGuid(), "png");
					if (!File.Exists(str123))
					{
						oxypGraphCheck.oxypGraph.SaveBitmap(str123);
						if (!File.Exists(str123))
							break;

						FileStream fs;
						byte[] array;
						string @string = String.Empty;

						try
						{
							fs = new FileStream(str123, FileMode.Open, FileAccess.Read);
							array = new byte[fs.Length];
							fs.Read(array, 0, (int)fs.Length);
							fs.Close();
						}
						catch (Exception e1)
						{
							Console.WriteLine("{0}", e1.Message);
							return;
						}
						if (array.Length == 0)
							break;
						try
						{
							@string = Convert.ToBase64String(array, 0, array.Length);
							ParamGraph1 = @string;
							break;
						}
						catch (ArgumentNullException)
						{
							Console.WriteLine("Binary data array is null.");
							return;
						}
					}
				}
			}
			catch (Exception) { }
			DialogResult = Result = true;
			Close();
		}
		#endregion
		#region События данные полос
		/// <summary>
		/// Событие данные полос
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPolosa(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Finds where the curve crosses the horizontal annotation line and derives the band from
		/// the first and last crossing. The curve used is the first series with points and a
		/// non-empty title; SetTitleActiveGraph gives a title only to the active series. If no
		/// series matches, the loop leaves the last series in lineSeries.
		/// </summary>
		private void OnAnnotation(object sender, EventArgs e)
		{
			if (oxypGraphCheck.AssertAxes())
			{
				try
				{
					LineSeries lineSeries = (LineSeries)oxypGraphCheck.GetSeries(0);
					foreach (var series in oxypGraphCheck.mm.Model.Series)
					{
						lineSeries = (LineSeries)series;
						if (lineSeries.Points.Count > 0 && lineSeries.Title != string.Empty)
						{
							break;
						}
					}

					if (lineSeries.Points.Count > 0 && oxypGraphCheck.AssertAxes())
					{
						//первые координаты
						ScreenPoint p1 = new ScreenPoint(lineSeries.Points[0].X, lineSeries.Points[0].Y);

						if (oxypGraphCheck.mm.Model.Annotations != null && oxypGraphCheck.mm.Model.Annotations.Count > 0)
						{
							// The annotation is modelled as a segment that spans the visible range
							// of the frequency axis at the annotation's Y value.
							ScreenPoint p3 = new ScreenPoint(oxypGraphCheck.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraphCheck.mm.Model.Annotations[0]).Y);
							ScreenPoint p4 = new ScreenPoint(oxypGraphCheck.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraphCheck.mm.Model.Annotations[0]).Y);

							List<ScreenPoint> screenPointsCrossing = new List<ScreenPoint>();
							// Each pair of consecutive curve points forms a segment that is tested
							// against the line with proc.Crossing. Crossings are kept in order
							// along the curve.
							for (int i = 1; i < lineSeries.Points.Count; i++)
							{
								ScreenPoint p2 = new ScreenPoint(lineSeries.Points[i].X, lineSeries.Points[i].Y);
								ScreenPoint p;
								if (proc.Crossing(p1, p2, p3, p4, out p))
								{
									screenPointsCrossing.Add(p);
								}
								p1 = p2;
							}
							// Two or more crossings give a band. Crossings at 240000 and 246000
							// give Left 240000, Right 246000, width 6000 and centre 243000. Inner
							// crossings are ignored. With one crossing or none, all four values go
							// back to double.MinValue.
							if (screenPointsCrossing.Count > 1)
							{
								dFpolosa_Left = screenPointsCrossing[0].X;
								dFpolosa_Right = screenPointsCrossing[screenPointsCrossing.Count - 1].X;
								dFpolosa = screenPointsCrossing[screenPointsCrossing.Count - 1].X - screenPointsCrossing[0].X;
								dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
							}
							else
							{
								dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;
							}
						}
					}
				}
				catch (Exception) { }
			}
		}


		#endregion
		#region ОСНОВНЫЕ ФУНКЦИИ  прибора


		/// <summary>
		/// Sends message 90 with command 39 and a byte: 0, or 0 passed through proc.SetBit with 0x1
		/// when boOn is true.
		/// </summary>
		private void btnOnOff_K(bool boOn = true)
		{
			byte bKlav = 0;
			if (boOn)
			{
				bKlav = (byte)proc.SetBit(bKlav, 0x1);
			}
			SendMsg(90, 39, bKlav);
		}

		#region Прием сообщений
		/// <summary>
		/// Runs the base handler first; then, while the window is visible, handles only command 35
		/// of messages 121 and 180. The payload becomes a voltage shown in dAtek. If the sweep is
		/// waiting for a reading, the voltage is also turned into a resistance, plotted at the
		/// current frequency, and control passes back to Do through boReadySend_Gen. Readings that
		/// arrive while boReadyRead_Ampl is false only update the display.
		/// </summary>
		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			if (this.IsVisible)
			{
				TypeCode t1 = oParam1 != null ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;

				if (message == 121 || message == 180)//ADC1 || ADC1_2
				{
					switch (command)
					{
						case 35://Напряжение Действующее поканально
							if (IsVisible)
							{
								// Value shown when the payload is null or is neither UInt64 nor
								// Double.
								Double dU_ = -101234;
								if (oParam1 != null)
								{
									// A UInt64 payload becomes the square root of itself divided
									// by DIV_RMS_ADC1 for message 121, or by DIV_RMS_ADC2
									// otherwise. A Double payload is used as it is.
									if (t1 == TypeCode.UInt64)
									{
										ulong u64temp_ = (ulong)oParam1;
										dU_ = Math.Sqrt((double)(u64temp_) / (message == 121 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
									}
									if (t1 == TypeCode.Double)
									{
										dU_ = (double)oParam1;
									}
								}
								// Invoke waits until the UI thread has stored the value, so the
								// display is updated before the sweep logic below runs.
								Dispatcher.Invoke(new Action(() =>
								{
									dAtek = dU_;
								}));
								if (boReadyRead_Ampl)
								{
									// The frequency is read and the flag cleared before any
									// plotting, so later RMS messages only update the display
									// until Do arms the next reading.
									Double dF_ = dFtek;
									boReadyRead_Ampl = false;
									ui32_MultGet++;
									Dispatcher.Invoke(new Action(() =>
									{
										// R = Uизм·75 / (Uген − Uизм). With dU = 2 V and a reading
										// of 0.5 V: 0.5·75/1.5 = 25 Ω. When the reading exceeds
										// dU, the difference passed to proc.CheckZero is 0.0, with
										// 1e-06 as its second argument.
										dR = dU_ * 75.0 / proc.CheckZero(dU_ > dU ? 0.0 : dU - dU_, 1e-06);
										// Z is the fixed constant divided by the frequency, and Zc
										// = Z·R/(Z − R). At 250000 Hz, Z ≈ 6366.2, and with R = 25
										// Ω, Zc ≈ 25.1. Both values go only into the log line.
										double Z = 1.5915494309189534e+09 / dF_;
										double Zc = Z * dR / (Z - dR);
										AddPointToGraph(bNumberActiveGraph, dF_, dR);

										// The placeholders follow argument order: {0} frequency,
										// {1} measured voltage, {2} R, {3} generator voltage, {4}
										// Z, {5} Zc.
										string str = string.Format("на график Zk = {4}, Zcк = {5}, R = {2} Ом на {0} Гц, Uизм {1} В, Uген {3} В"
											, dF_, dU_, dR, dU, Z, Zc);
										SendMsg(10001, 1, str);
									}));
									Dispatcher.Invoke(new Action(() =>
									{
										startTime_GetRMS_Tek = DateTime.Now;

										// All limits are first cleared to NaN. Then either every
										// axis is reset, when no fixed-limit flag is set, or each
										// enabled limit is written back.
										if (oxypGraphCheck.mm.Model.Axes != null && oxypGraphCheck.mm.Model.Axes.Count > 1)
										{
											oxypGraphCheck.mm.Model.Axes[0].Maximum = Double.NaN;
											oxypGraphCheck.mm.Model.Axes[0].Minimum = Double.NaN;
											oxypGraphCheck.mm.Model.Axes[1].Maximum = Double.NaN;
											oxypGraphCheck.mm.Model.Axes[1].Minimum = Double.NaN;
										}
										if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
										{
											oxypGraphCheck.oxypGraph.ResetAllAxes();
										}
										else
										{
											if (oxypGraphCheck.mm.Model.Axes != null && oxypGraphCheck.mm.Model.Axes.Count > 1)
											{
												if (cbYmax) oxypGraphCheck.mm.Model.Axes[0].Maximum = dYmax;
												if (cbYmin) oxypGraphCheck.mm.Model.Axes[0].Minimum = dYmin;
												if (cbXmax) oxypGraphCheck.mm.Model.Axes[1].Maximum = dXmax;
												if (cbXmin) oxypGraphCheck.mm.Model.Axes[1].Minimum = dXmin;
											}
										}
										oxypGraphCheck.oxypGraph.RefreshPlot(true);
									}));
									// Set last, after both UI updates have finished, so Do steps
									// the generator only once the point is on the graph.
									boReadySend_Gen = true;
								}
							}
							break;
						default: break;
					}
				}
			}
		}
		#endregion
		#region Работа с графиком 
		//график окси пло3


		public int AddPointToGraph_Z_BX(double X, double Y)
		{
			// Appends to series 0 whatever the active graph is. Returns 0 on success, or -1 when
			// that series is missing.
			if (AssertGraph(0))
			{
				LineSeries lineSeries = (LineSeries)oxypGraphCheck.mm.Model.Series[0];
				lineSeries.Points.Add(new DataPoint(X, Y));
				return 0;
			}
			return -1;
		}
		/// <summary>
		/// X is the current point count, so points land at 0, 1, 2…: a series holding 3 points gets
		/// the new one at X = 3.
		/// </summary>
		public int AddNextPointToGraph_Z_BX(double Y)
		{
			if (AssertGraph(0))
			{
				LineSeries lineSeries = (LineSeries)oxypGraphCheck.mm.Model.Series[0];
				double X = lineSeries.Points.Count;
				lineSeries.Points.Add(new DataPoint(X, Y));//X, Y
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// iNumGraph is 1-based: 1 clears Series[0]. A value of 0, or one above the series count,
		/// returns -1 and clears nothing.
		/// </summary>
		public int ClearPointsGraph_Z_BX(int iNumGraph)
		{
			if (AssertGraph(iNumGraph - 1))
			{
				LineSeries lineSeries = (LineSeries)oxypGraphCheck.mm.Model.Series[iNumGraph - 1];
				lineSeries.Points.Clear();
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Titles only series iNumGraph (1-based) and blanks all others; an empty stTitle becomes
		/// "Z текущий". Readers of the curve take the first series with points and a title, so this
		/// choice decides which data feeds the band, the 3 dB line and the result export.
		/// </summary>
		public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
		{
			if (AssertGraph(iNumGraph - 1))
			{
				if (stTitle == string.Empty || stTitle == "")
				{
					stTitle = "Z текущий";
				}
				if (oxypGraphCheck.mm != null && oxypGraphCheck.mm.Model != null && oxypGraphCheck.mm.Model.Series != null)
				{
					for (int i = 0; i < oxypGraphCheck.mm.Model.Series.Count; i++)
					{
						if (AssertGraph(i))
						{
							LineSeries lineSeries1 = (LineSeries)oxypGraphCheck.mm.Model.Series[i];
							lineSeries1.Title = (iNumGraph - 1) == i ? stTitle : string.Empty;
						}
					}
				}
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Converts the 0-based loop index to the 1-based number ClearPointsGraph_Z_BX expects.
		/// Returns 0 even when the model is missing.
		/// </summary>
		public int ClearPointsAllGraph_Z_BX()
		{
			if (oxypGraphCheck.mm != null && oxypGraphCheck.mm.Model != null && oxypGraphCheck.mm.Model.Series != null)
			{
				for (int i = 0; i < oxypGraphCheck.mm.Model.Series.Count; i++)
				{
					ClearPointsGraph_Z_BX(i + 1);
				}
			}
			return 0;
		}

		/// <summary>
		/// F becomes X and A becomes Y in the 1-based series. Returns -1 when that series does not
		/// exist.
		/// </summary>
		public int AddPointToGraph(int iNumGraph, double F, double A)
		{
			if (AssertGraph(iNumGraph - 1))
			{
				LineSeries lineSeries = (LineSeries)oxypGraphCheck.mm.Model.Series[iNumGraph - 1];
				lineSeries.Points.Add(new DataPoint(F, A));
				return 0;
			}
			return -1;
		}
		/// <summary>
		/// True only when the whole chain down to Series[iSeries] exists and iSeries is a valid
		/// 0-based index.
		/// </summary>
		public bool AssertGraph(int iSeries)
		{
			return (oxypGraphCheck != null && oxypGraphCheck.mm != null && oxypGraphCheck.mm.Model != null && oxypGraphCheck.mm.Model.Series != null && iSeries >= 0 && oxypGraphCheck.mm.Model.Series.Count > iSeries && oxypGraphCheck.mm.Model.Series[iSeries] != null);
		}
		#endregion

		/// <summary>
		/// Clears every series, resets the axes and restamps the start time.
		/// </summary>
		private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
		{
			startTime_GetRMS = DateTime.Now;
			oxypGraphCheck.ClearPointsAllGraph();
			oxypGraphCheck.oxypGraph.ResetAllAxes();
			oxypGraphCheck.oxypGraph.RefreshPlot(false);
		}
		private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
		{
			oxypGraphCheck.onAutoScale(sender, e);
		}

		#region Управление генераторм ,  таймером и КЛАВИАТУРОЙ
		/// <summary>
		/// Start/stop handler that sets up the measurer and generator with mediator messages.
		/// Starting picks the next series when cb3Graph is set and sets the start frequency to F1 −
		/// F2 and the step to 2·F2/20 (232000 Hz and 1000 Hz for 242000 and 10000). It then starts
		/// Do, sets up the devices and arms the first reading. Stopping sends command 2 to the
		/// generator and the measurer and stops the worker.
		/// </summary>
		private void onStart_(object sender, RoutedEventArgs e)
		{
			boStart_Stop = !boStart_Stop;
			SaveGraphToFile.IsEnabled =
			LoadGraphFromFile.IsEnabled = boStart_Stop == false;
			if (boStart_Stop)
			{
				___Button___Старт_.Content = "Стоп";

				if (cb3Graph)
				{
					if (bNumberActiveGraph >= oxypGraphCheck.mm.Model.Series.Count)
						bNumberActiveGraph = 1;
					else
						bNumberActiveGraph++;

					ClearPointsGraph_Z_BX(bNumberActiveGraph);
					SetTitleActiveGraph(bNumberActiveGraph, "текущий");
				}
				else
				{
					bNumberActiveGraph = 1;
					ClearPointsAllGraph_Z_BX();
					SetTitleActiveGraph(bNumberActiveGraph, "Z");
				}

				oxypGraphCheck.oxypGraph.RefreshPlot(true);
				dFtek = dF1 - dF2;
				dF = dF2 * 2 / 20;

				boStop = false;
				Thread = new System.Threading.Thread(Do);
				Thread.Start();

				double ispoln = 5;
				DateTime startTime_ = DateTime.Now;
				// Waits up to 5 s for the worker to report alive, writing to the console on each
				// pass. If it never does, the else branch below calls onStart, which flips
				// boStart_Stop back and runs its stop branch.
				while (!Thread.IsAlive)
				{
					if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > ispoln)
					{
						MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
						break;
					}
					Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
				}
				if (Thread.IsAlive)
				{
					_boStart_ = false;
					boReadyRead_Ampl = false;
					boReadySend_Gen = false;
					ui32_GenSend = 0;
					ui32_MultGet = 0;
					ui32_MultSendGet = 0;

					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "Rвх  СТАРТ ")));

					long lIzmeritel = 20;//номер измерителя в медиаторе
					// iCheckPribor is forced to 3 here, so the switch picks 80 and the measurer
					// setup takes the branch for lIzmeritel other than 20.
					iCheckPribor = 3;
					switch (iCheckPribor)
					{
						case 0:
						case 1:
						case 2:
						case 3: lIzmeritel = 80; break;
						case 4: lIzmeritel = 20; break;
					}

					// Zero calibration is offered only when the mediator's boMakeZero is set. The
					// wait is 30000 ms for measurer 80 and 10000 ms otherwise, and the message
					// shows it divided by 1000.
					if (mediator.boMakeZero && MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000, false) == MessageBoxResult.Yes)
					{
						uint uiTimeZero = 10000;
						if (lIzmeritel == 80)
							uiTimeZero = 30000;
						SendMsg(lIzmeritel, 55);
						MessageBoxEx.Show(string.Format("Подождите {0} сек. производится калибровка нуля", uiTimeZero / 1000.0), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, uiTimeZero, true);
					}
					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "Rвх  СТАРТ измерителя")));

					// uiAverage also sets the settle pause before the first reading: 48·30 + 100 =
					// 1540 ms.
					uint uiAverage = 48;
					if (lIzmeritel == 20)
					{
						SendMsg(20, 63, 100u);
						byte bFilter = 8;
						SendMsg(20, 59, bFilter);
						SendMsg(20, 15, iPredelU);
						SendMsg(20, 56, 48u);
						SendMsg(20, 21, (byte)1);
						SendMsg(20, 52);
						SendMsg(20, 902);
						SendMsg(20, 1);
						SendMsg(20, 52);
						SendMsg(20, 902);
					}
					else
					{
						switch (iCheckPribor)
						{
							case 0:
							case 1:
								SendMsg(80, 59, (byte)250);
								SendMsg(80, 58, Filter.On);
								break;
							case 2:
							case 3:
								SendMsg(80, 59, (byte)8);
								SendMsg(80, 58, Filter.Off);
								break;
						}
						SendMsg(80, 1, iCheckPribor, iPredelU, Pribor_ADC2_AC_DC.AC);
						SendMsg(80, 56, uiAverage);
					}
					SendMsg(lIzmeritel, 902);
					SendMsg(lIzmeritel, 67, (byte)0);
					SendMsg(20, 52);

					startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "ZBX   СТАРТ generator")));
					// The generator gets dFtek and dU before command 1, and dU again after it.
					// dAout mirrors dU for the display.
					SendMsg(10, 29, (byte)1);
					SendMsg(10, 30, 0);
					SendMsg(10, 22, dFtek);
					SendMsg(10, 24, dU);
					dAout = dU;
					SendMsg(10, 1);
					SendMsg(10, 24, dU);
					proc.ThreadSleep((int)(uiAverage * 30 + 100), 50, false);//Ждём со сбросом
					// Counters and flags are armed only after the settle pause, so the worker's
					// first step waits for the reading requested here.
					ui32_GenSend = 1;
					SendMsg(lIzmeritel, 45);
					ui32_MultSendGet = 1;
					boReadyRead_Ampl = true;
					_boStart_ = true;
					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "ZBX  начинаем ")));
				}
				else
				{
					_boStart_ = false;
					boStop = true;
					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "ZBX  опрос не запустился")));
					onStart(null, null);
				}
			}
			else
			{
				// The stop path stops both devices, clears the flags so no further reading is
				// plotted, stops the worker and autoscales the graph.
				___Button___Старт_.Content = "Старт";
				SendMsg(10, 2);
				SendMsg(iCheckPribor == 4 ? 20 : 80, 2);
				boReadyRead_Ampl = false;
				_boStart_ = false;
				boStop = true;
				RequestStopThread();

				___AutoMashtab__Click(null, null);//Автоматическая установка границ графиков по данным
			}
		}
		/// <summary>
		/// Main start/stop handler. Starting checks F1 and F2, prepares the graph, starts Do,
		/// resets the 50 result parameters and starts input and output through StartIn2 and
		/// StartOut1. After a 2 s settle it arms the first reading. Stopping halts the worker and
		/// the output and sends command 2 to measurer 80. Do's end-of-sweep branch and failed
		/// starts call this method to toggle back.
		/// </summary>
		private void onStart(object sender, RoutedEventArgs e)
		{
			boStart_Stop = !boStart_Stop;

			// Save, Load, Ok and Cancel stay disabled while a sweep runs.
			btnCancel.IsEnabled =
			btnOk.IsEnabled = 
			SaveGraphToFile.IsEnabled =
			LoadGraphFromFile.IsEnabled = boStart_Stop == false;

			btnStartStop.IsChecked = boStart_Stop;

			if (boStart_Stop)
			{
				SetParamRetom(null);
				// If either frequency is NaN, the start is abandoned: the recursive call flips
				// boStart_Stop back to false and runs the stop branch, which re-enables the
				// buttons.
				if (proc.isNAN(dF1) || proc.isNAN(dF2))
				{
					iStep = 0;
					_boStart_ = false;
					boStop = true;
					MessageBox.Show("Не заданы все параметры для проверки", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ ЛФ не заданы данные для проверки")));
					onStart(null, null);
					return;
				}
				___Button___Старт_.Content = "Стоп";
				// double.MinValue marks "no reading yet" in the R and measured-voltage displays.
				dR = dAtek = Double.MinValue;

				if (cb3Graph)
				{
					bNumberActiveGraph = 1;
					oxypGraphCheck.ClearPointsGraph(bNumberActiveGraph);
					SetTitleActiveGraph(bNumberActiveGraph, "текущий");
				}
				else
				{
					bNumberActiveGraph = 1;
					oxypGraphCheck.ClearPointsAllGraph();
					SetTitleActiveGraph(bNumberActiveGraph, "Z=f(F)");
				}
				// Preset limits: the Y axis gets 0..1 and the X axis spans F1..F2 in either order,
				// so 242000 and 10000 give 10000..242000.
				if (oxypGraphCheck.mm.Model.Axes != null && oxypGraphCheck.mm.Model.Axes.Count > 1)
				{
					oxypGraphCheck.mm.Model.Axes[0].Maximum = 1.0;
					oxypGraphCheck.mm.Model.Axes[0].Minimum = 0.0;
					oxypGraphCheck.mm.Model.Axes[1].Minimum = Math.Min(dF1, dF2);
					oxypGraphCheck.mm.Model.Axes[1].Maximum = Math.Max(dF1, dF2);
				}
				___AutoMashtab__Click(null, null);//Автоматическая установка границ графиков по данным
				oxypGraphCheck.oxypGraph.RefreshPlot(true);

				// The sweep starts at F1 − F2 with a step of 2·F2/20, which gives 20 steps across
				// F1 ± F2. For 242000 and 10000, the sweep starts at 232000 Hz in steps of 1000
				// Hz.
				dFtek = dF1 - dF2;
				dF = dF2 * 2 / 20;

				boStop = false;
				Thread = new System.Threading.Thread(Do);
				Thread.Start();

				double ispoln = 5;
				DateTime startTime_ = DateTime.Now;
				while (!Thread.IsAlive)
				{
					if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > ispoln)
					{
						MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
						break;
					}
					Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
				}
				if (Thread.IsAlive)
				{
					_boStart_ = false;
					boReadyRead_Ampl = false;
					boReadySend_Gen = false;
					ui32_GenSend = 0;
					ui32_MultGet = 0;
					ui32_MultSendGet = 0;
					// Results 1..50 are reset so unmeasured values read "не изм."; GetParam later
					// overwrites 1..40 from the first 20 points.
					Param1 = Param2 = Param3 = Param4 = Param5 =
					Param6 = Param7 = Param8 = Param9 = Param10 = "не изм.";
					Param11 = Param12 = Param13 = Param14 = Param15 =
					Param16 = Param17 = Param18 = Param19 = Param20 = "не изм.";
					Param21 = Param22 = Param23 = Param24 = Param25 =
					Param26 = Param27 = Param28 = Param29 = Param30 = "не изм.";
					Param31 = Param32 = Param33 = Param34 = Param35 =
					Param36 = Param37 = Param38 = Param39 = Param40 = "не изм.";
					Param41 = Param42 = Param43 = Param44 = Param45 =
					Param46 = Param47 = Param48 = Param49 = Param50 = "не изм.";

					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "Rвх  СТАРТ ")));
					StartIn2(2, 3, 0, 0, 3, true);

					startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "ZBX   СТАРТ generator")));
					StartOut1(dFtek, dU, 1);
					// Settle pause before arming. The first point is the next RMS message accepted
					// after boReadyRead_Ampl is set.
					proc.ThreadSleep(2000, 50, false);//Ждём со сбросом
					ui32_GenSend = 1;
					ui32_MultSendGet = 1;
					boReadyRead_Ampl = true;
					_boStart_ = true;
					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "ZBX  начинаем ")));
				}
				else
				{
					_boStart_ = false;
					boStop = true;
					Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "ZBX  опрос не запустился")));
					onStart(null, null);
				}
			}
			else
			{
				// The stop order is worker first, then the generator output, then measurer 80. The
				// flags are cleared so a late RMS message is not plotted.
				Dispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, "АЧХ  стоп")));
				___Button___Старт_.Content = "Старт";
				dR = dAtek = Double.MinValue;
				iStep = 0;
				boStop = true;
				RequestStopThread();
				StopOut1();
				SendMsg(80, 2);
				boReadyRead_Ampl = false;
				_boStart_ = false;
				boStop = true;
				RequestStopThread();
				___AutoMashtab__Click(null, null);//Автоматическая установка границ графиков по данным
			}
		}

		private void onPredelU()
		{
		}
		private void onPredelU(object sender, RoutedEventArgs e)
		{

		}
		private void onRin(object sender, SelectionChangedEventArgs e)
		{
		}
		#endregion
		/// <summary>
		/// АЛГОРИТМ 
		/// </summary>
		public void Do_()
		{
			// Step loop that waits a fixed 1 s plus 1.25 times the ADC1 measuring time between
			// setting the frequency and requesting a reading. With no driver value the time is
			// 1000 ms, so the wait totals 2250 ms. It steps only while iStep is nonzero. At the
			// end it sets bo3db and calls _3dB_Click, which toggles the flag first, so the line
			// lands 3 above the minimum.
			double dTimeReadMax = 10;
			DateTime startTime_ = DateTime.Now;
			while (boStop == false)
			{
				if (_boStart_ == false)
				{
					proc.ThreadSleep(20);
				}
				else
				{
					if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > dTimeReadMax)
					{
						boReadySend_Gen = true;
						boReadyRead_Ampl = false;
					}
					if (boReadySend_Gen == false)
					{
						proc.ThreadSleep(40);
					}
					else
					{
						if (boReadyRead_Ampl == false && iStep != 0) Dispatcher.Invoke(new Action(() =>
						{
							boReadySend_Gen = false;
							dFtek += dF;
							// The sweep ends once the frequency passes the larger of F1 and F2.
							if (dFtek > Math.Max(dF2, dF1))
							{
								bo3db = true;
								_3dB_Click(null, null);
								onStart(null, null);
								boStop = true;
								return;
							}
							Out_U_F1_Out1(dFtek, dU, 0);
							ui32_GenSend++;
							proc.ThreadSleep(1000);
							double timeIzmer = 1000.0;
							if (this.drv != null)
							{
								RetomHF64_Parameters Parameters = ((CDrvRetom)drv)._RetomHF64_Parameters_;
								if (Parameters != null && Parameters.ADC1.ParamADC.dTimeIzmer.HasValue)
								{
									timeIzmer = Parameters.ADC1.ParamADC.dTimeIzmer.Value;
								}
							}
							proc.ThreadSleep((int)(timeIzmer * 1.25));

							SendMsg(20, 45);
							ui32_MultSendGet++;
							boReadyRead_Ampl = true;
							startTime_ = DateTime.Now;
						}));
					}
				}
			}
		}
		public void Do()
		{
			// Worker loop that steps the sweep. It idles until _boStart_ is set. Whenever
			// boReadySend_Gen is set and no reading is pending, it runs one step on the UI thread:
			// advance dFtek by dF, stop once it is past F1 + F2, otherwise send the new frequency
			// and voltage and request a reading. If 10 s pass after the last request without the
			// handshake completing, it forces the next step and that frequency gets no point.
			double dTimeReadMax = 10;
			DateTime startTime_ = DateTime.Now;
			while (boStop == false)
			{
				if (_boStart_ == false)
				{
					proc.ThreadSleep(20);
				}
				else
				{
					if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > dTimeReadMax)
					{
						boReadySend_Gen = true;
						boReadyRead_Ampl = false;
					}
					if (boReadySend_Gen == false)
					{
						proc.ThreadSleep(40);
					}
					else
					{
						if (boReadyRead_Ampl == false)
						{
							Dispatcher.Invoke(new Action(() =>
							{
								boReadySend_Gen = false;
								dFtek += dF;
								// The stop test allows half a step of overshoot. With F1 = 242000,
								// F2 = 10000 and a step of 1000, the last frequency sent is
								// 252000, because 253000 − 252000 = 1000 > 500. Counting the
								// 232000 sent at start, that makes 21 points.
								if (dFtek - (dF1 + dF2) > dF / 2)
								{
									onStart(null, null);
									boStop = true;
									return;
								}
								SendMsg(10, 22, dFtek);
								SendMsg(10, 24, dU);
								ui32_GenSend++;
								dAout = dU;
								// Measurer 80 serves iCheckPribor 0–3; any other value uses 20.
								switch (iCheckPribor)
								{
									case 0:
									case 1:
									case 2:
									case 3: SendMsg(80, 45); break;
									default: SendMsg(20, 45); break;
								}
								ui32_MultSendGet++;
								boReadyRead_Ampl = true;
								// Restarts the 10 s timeout from this request.
								startTime_ = DateTime.Now;
							}));
						}
					}
				}
			}
		}
		/// <summary>
		/// ОСТАНОВИТЬ работающий поток
		/// </summary>
		protected void RequestStopThread()
		{
			// Sets boStop so Do leaves its loop and gives it 100 ms to finish. The thread is then
			// aborted and the reference dropped, so a later start creates a fresh thread.
			boStop = true;
			if (Thread != null)
			{
				Thread.Join(100);
				Thread.Abort();
			}
			Thread = null;
		}
		/// <summary>
		/// ОСТАНОВИТЬ работающий поток
		/// </summary>
		public override void RequestStopAllThread()
		{
			RequestStopThread();
		}

		private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
		{
			oxypGraphCheck.Set_AXES_MinMax();
		}

		private void ___Button___Report_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Opens a file dialog filled from the path stored under key 2 by proc.SetReesterData.
		/// Without a stored path it falls back to a default name in the documents folder plus
		/// MainDir. After a load it refreshes the range-button labels and resets the axes unless
		/// the file enabled a fixed limit.
		/// </summary>
		private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
		{
			string mydocpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
			// Collapses any doubled backslash in the joined path.
			mydocpath = mydocpath.Replace(@"\\", @"\");

			string fn1 = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Graph;
			string Reesters = (string)proc.GetReesterData(2, "");
			if (!string.IsNullOrEmpty(Reesters))
			{
				string _fn1 = proc.GetFileName(Reesters);
				if (!string.IsNullOrEmpty(_fn1))
				{
					fn1 = _fn1;
				}
				string _fn2 = proc.GetDirectoryName(Reesters);
				if (!string.IsNullOrEmpty(_fn2))
				{
					mydocpath = _fn2;
				}
			}

			System.Windows.Forms.OpenFileDialog f = new System.Windows.Forms.OpenFileDialog();
			f.DefaultExt = Properties.Resources.strFilter_Ext_Graph;
			f.Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph);
			f.FileName = fn1;
			f.InitialDirectory = mydocpath;
			if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK && f.FileName != "")
			{
				// Remembers the chosen path under key 2, so the next load or save dialog opens
				// there.
				proc.SetReesterData(2, f.FileName, "");
				this.LoadXmlFileGraph(f.FileName);
				boLoad = true;
				onSetIzmeritel();
				boLoad = false;
				if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
				{
					oxypGraphCheck.oxypGraph.ResetAllAxes();
				}
				oxypGraphCheck.oxypGraph.RefreshPlot(true);
			}
		}
		/// <summary>
		/// Uses the same remembered folder as loading and creates it if needed. The default name
		/// carries the day, month and year without zero padding.
		/// </summary>
		private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
		{
			string mydocpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
			mydocpath = mydocpath.Replace(@"\\", @"\");
			string Reesters = (string)proc.GetReesterData(2, "");
			if (!string.IsNullOrEmpty(Reesters))
			{
				string _fn2 = proc.GetDirectoryName(Reesters);
				if (!string.IsNullOrEmpty(_fn2))
				{
					mydocpath = _fn2;
				}
			}
			proc.CheckCreateDirectory(mydocpath);

			DateTime DT = DateTime.Now;
			int year = DT.Year, month = DT.Month, day = DT.Day;
			System.Windows.Forms.SaveFileDialog f = new System.Windows.Forms.SaveFileDialog();
			f.DefaultExt = Properties.Resources.strFilter_Ext_Graph;
			f.Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph);
			f.FileName = string.Format("RETOM_HF64_graph_{0}.{1}.{2}", day, month, year) + "." + Properties.Resources.strFilter_Ext_Graph;
			f.InitialDirectory = mydocpath;
			if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK && f.FileName != "")
			{
				proc.SetReesterData(2, f.FileName, "");
				this.SaveXmlFileGraph(f.FileName);
			}
		}
		/// <summary>
		/// сохранение данных с окна в файл XML пользователю
		/// </summary>
		public override bool SaveXmlFileGraph(string xmlfile)
		{
			// Writes a RETOM-HF64 root holding Info (time and assembly version, which
			// LoadXmlFileGraph compares) and the Retom parameters. A Parametrs element follows
			// that holds the overlay flag, the four axis limits with their Used flags, and the
			// Pribors, Generator (F1, F2, Fstep = dF, U), Izmeritel and Data_Graph_ elements. Any
			// exception is logged, shown and turned into false.
			if (string.IsNullOrEmpty(xmlfile)) return false;
			bool boRez = true;
			try
			{
				XmlTextWriter w = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
				w.Formatting = Formatting.Indented;

				w.WriteStartDocument();
				w.WriteStartElement("RETOM-HF64");

				w.WriteStartElement("Info");
				// RoundtripKind keeps the local time offset in the text.
				w.WriteAttributeString("DateTime", System.Xml.XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
				w.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
				w.WriteEndElement();

				WriteParametrs_RETOM(w);

				//-------------
				w.WriteStartElement("Parametrs");

				w.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
				w.WriteStartElement("Window_Graph_MinX");
				w.WriteAttributeString("Value", dXmin.ToString(Ci));
				w.WriteAttributeString("Used", cbXmin.ToString(Ci));
				w.WriteEndElement();
				w.WriteStartElement("Window_Graph_MinY");
				w.WriteAttributeString("Value", dYmin.ToString(Ci));
				w.WriteAttributeString("Used", cbYmin.ToString(Ci));
				w.WriteEndElement();
				w.WriteStartElement("Window_Graph_MaxX");
				w.WriteAttributeString("Value", dXmax.ToString(Ci));
				w.WriteAttributeString("Used", cbXmax.ToString(Ci));
				w.WriteEndElement();
				w.WriteStartElement("Window_Graph_MaxY");
				w.WriteAttributeString("Value", dYmax.ToString(Ci));
				w.WriteAttributeString("Used", cbYmax.ToString(Ci));
				w.WriteEndElement();

				w.WriteComment("Пара приборов");
				w.WriteStartElement("Pribors");
				w.WriteAttributeString("In", iCheckPribor.ToString(Ci));
				w.WriteEndElement();

				w.WriteComment("Данные генератора");
				w.WriteStartElement("Generator");

				w.WriteAttributeString("F1", dF1.ToString(Ci));
				w.WriteAttributeString("F2", dF2.ToString(Ci));
				w.WriteAttributeString("Fstep", dF.ToString(Ci));
				w.WriteAttributeString("U", dU.ToString(Ci));
				w.WriteEndElement();

				w.WriteComment("Данные измерителя");
				w.WriteStartElement("Izmeritel");

				w.WriteAttributeString("Predel", iPredelU.ToString(Ci));
				w.WriteEndElement();
				//---Графики----

				w.WriteComment("Данные графиков");
				w.WriteStartElement("Data_Graph_");
				// The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
				oxypGraphCheck.SaveXmlFileGraph(w);
				w.WriteEndElement();

				w.WriteEndElement();
				w.WriteEndDocument();

				w.Flush();
				w.Close();
			}
			catch (Exception ex)
			{
				Console.WriteLine("запись графика АЧХ  " + ex.ToString());
				boRez = false;
				MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			return boRez;
		}
		/// <summary>
		/// ЗАГРУЗКА данных с файла XML 
		/// </summary>
		public override bool LoadXmlFileGraph(string xmlfile)
		{
			// Reads the file node by node and matches elements by name whatever their nesting.
			// Each recognised setting is applied through its property, so the bound controls
			// refresh, and an attribute that fails to parse leaves the current value. If the file
			// version differs from the running assembly, the user is asked, and No stops the load
			// with false. After the scan, the reader is closed and the file is passed to the graph
			// control, whose result is returned.
			if (string.IsNullOrEmpty(xmlfile) || !System.IO.File.Exists(xmlfile)) return false;
			bool boRez = true;
			try
			{
				XmlTextReader w = new XmlTextReader(xmlfile);
				// DTD content is ignored and external resources are not resolved.
				w.DtdProcessing = DtdProcessing.Ignore;
				w.XmlResolver = null;

				while (!w.EOF)
				{
					w.Read();
					if (w.NodeType == XmlNodeType.Element)
					{
						string name = w.Name;
						switch (name)
						{
							case "Info":
								{
									string attr = w.GetAttribute("SoftwareVersion");
									string str = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
									if (str != attr && MessageBoxEx.Show("Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание"
											, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes
											) == MessageBoxResult.No)
									{
										w.Close();
										return false;
									}
								}
								break;

							case "Parametrs":
								bool boRez1;
								boRez1 = false;
								// Type_Graph is parsed and then discarded; only Graph_Nalogenie
								// sets cb3Graph. A continue on a parse failure moves on to the
								// next node of the while loop.
								bool.TryParse(w.GetAttribute("Type_Graph"), out boRez1);
								boRez1 = false;
								if (!bool.TryParse(w.GetAttribute("Graph_Nalogenie"), out boRez1)) continue;
								{ cb3Graph = boRez1; }
								break;
							case "Window_Graph_MinX":
								double value21;
								// Value and Used are parsed separately: a bad Value keeps the old
								// limit, but a valid Used is still applied.
								if (Double.TryParse(w.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out value21))
								{ dXmin = value21; }
								boRez1 = false;
								if (!bool.TryParse(w.GetAttribute("Used"), out boRez1)) continue;
								cbXmin = boRez1;
								break;
							case "Window_Graph_MinY":
								double value11;
								if (Double.TryParse(w.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out value11))
								{ dYmin = value11; }
								boRez1 = false;
								if (!bool.TryParse(w.GetAttribute("Used"), out boRez1)) continue;
								cbYmin = boRez1;
								break;
							case "Window_Graph_MaxX":
								double value22;
								if (Double.TryParse(w.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out value22))
								{ dXmax = value22; }
								boRez1 = false;
								if (!bool.TryParse(w.GetAttribute("Used"), out boRez1)) continue;
								cbXmax = boRez1;
								break;
							case "Window_Graph_MaxY":
								double value12;
								if (Double.TryParse(w.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out value12))
								{ dYmax = value12; }
								boRez1 = false;
								if (!bool.TryParse(w.GetAttribute("Used"), out boRez1)) continue;
								cbYmax = boRez1;
								break;
							case "Generator":
								double value4;
								// Each generator attribute is optional. Setting F1, F2 or U reruns
								// CheckErrorsParam each time.
								if (Double.TryParse(w.GetAttribute("F1"), System.Globalization.NumberStyles.Number, Ci, out value4))
								{ dF1 = value4; }
								if (Double.TryParse(w.GetAttribute("F2"), System.Globalization.NumberStyles.Number, Ci, out value4))
								{ dF2 = value4; }
								if (Double.TryParse(w.GetAttribute("Fstep"), System.Globalization.NumberStyles.Number, Ci, out value4))
								{ dF = value4; }
								if (Double.TryParse(w.GetAttribute("U"), System.Globalization.NumberStyles.Number, Ci, out value4))
								{ dU = value4; }
								break;
							case "Izmeritel":
								int value3;
								if (!Int32.TryParse(w.GetAttribute("Predel"), System.Globalization.NumberStyles.Integer, Ci, out value3)) continue;
								// The int is narrowed to byte, so 258 becomes 2.
								iPredelU = (byte)value3;
								break;
							case "Pribors":
								int value;
								if (!Int32.TryParse(w.GetAttribute("In"), System.Globalization.NumberStyles.Integer, Ci, out value)) continue;
								iCheckPribor = (byte)value;
								break;
							case "Data_Graph_":
								{
									int iCountGraph = 0;
									int valueCount;
									if (Int32.TryParse(w.GetAttribute("Count_Graph"), System.Globalization.NumberStyles.Integer, Ci, out valueCount))
									{
										iCountGraph = valueCount;
									}
									// Save writes Data_Graph_ without Count_Graph. Its content is the graph
									// control's own copy, which the control reads after this loop: skipped here.
									if (iCountGraph < 1) { w.Skip(); continue; }
									//пропустить узлы до следующего элемента
									while (w.Read() && w.NodeType != XmlNodeType.Element && w.NodeType != XmlNodeType.EndElement)
									{
									}
								}
								break;
						}
					}
				}
				w.Close();
				// The graph control reads the file again on its own and takes its curve from
				// Data_Graph_.
				boRez = oxypGraphCheck.LoadXmlFileGraph(xmlfile);
			}
			catch (Exception ex)
			{
				Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
				boRez = false;
				MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			return boRez;
		}
		private void SetTextForPredel(int iPredel, int iPribor)
		{
			// Types 0, 2 and 4 show and enable the low/high range buttons; types 1 and 3 hide and
			// disable them. Labels are voltage ranges for 0, 3 and 4 and current ranges for 1 and
			// 2. Any other type leaves the buttons unchanged.
			switch (iPribor)
			{
				case 0:
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					HiPredel.Visibility = LoPredel.Visibility = System.Windows.Visibility.Visible;
					LoPredel.Content = "  3 В  ";
					HiPredel.Content = " 300 В ";
					break;
				case 1:
					LoPredel.IsEnabled = HiPredel.IsEnabled = false;
					HiPredel.Visibility = LoPredel.Visibility = System.Windows.Visibility.Collapsed;
					LoPredel.Content = " 100 мА ";
					HiPredel.Content = "  1 А   ";
					break;
				case 2:
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					HiPredel.Visibility = LoPredel.Visibility = System.Windows.Visibility.Visible;
					LoPredel.Content = " 100 мА ";
					HiPredel.Content = "  1 А   ";
					break;
				case 3:
					LoPredel.IsEnabled = HiPredel.IsEnabled = false;
					HiPredel.Visibility = LoPredel.Visibility = System.Windows.Visibility.Collapsed;
					LoPredel.Content = "  1 В  ";
					HiPredel.Content = " 100 В ";
					break;
				case 4:
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					HiPredel.Visibility = LoPredel.Visibility = System.Windows.Visibility.Visible;
					LoPredel.Content = "  1 В  ";
					HiPredel.Content = " 100 В ";
					break;
				default: break;
			}

		}
		private void onIzmeritel(object sender, RoutedEventArgs e)
		{
			// Refreshes the range buttons from the current iCheckPribor.
			SetTextForPredel(iPredelU, iCheckPribor);
		}
		private void onSetIzmeritel()
		{
			SetTextForPredel(iPredelU, iCheckPribor);
		}
		private void onGenerator(object sender, RoutedEventArgs e)
		{
		}

		#endregion
		#region ПЕЧАТЬ графика
		private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
		{
			// Asks for a PNG name through proc.GetFilename with key 3, saves the graph image there
			// and opens the containing folder. A null name does nothing.
			String fileName = proc.GetFilename(3, @".png files|*.png", "png", true);
			if (fileName != null)
			{
				oxypGraphCheck.oxypGraph.SaveBitmap(fileName);
				proc.OpenContainingFolder(fileName);
			}
		}

		private void oxypGraphCheck_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{

		}

		private void onViewTable(object sender, RoutedEventArgs e)
		{
			MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000);

		}

		private void onPrintGraph(object sender, RoutedEventArgs e)
		{

		}
		private void _3dB_Click(object sender, RoutedEventArgs e)
		{
			// Toggles bo3db, then finds the chosen curve's highest and lowest Y and moves
			// annotation 0 to Max − 3 when bo3db is true or Min + 3 when it is false; values from
			// 20 to 80 give 77 or 23. The label shows the value with two decimals followed by
			// Axes[0]'s title, and OnAnnotation then recomputes the band from the new line.
			bo3db = !bo3db;
			if (oxypGraphCheck != null)
			{
				if (oxypGraphCheck.AssertGraph(0))
				{
					try
					{
						double Max = 0, Min = 0;
						LineSeries lineSeries = (LineSeries)oxypGraphCheck.GetSeries(0);
						foreach (var series in oxypGraphCheck.mm.Model.Series)
						{
							lineSeries = (LineSeries)series;
							if (lineSeries.Points.Count > 0 && lineSeries.Title != string.Empty)
							{
								break;
							}
						}

						if (lineSeries.Points.Count > 0 && oxypGraphCheck.AssertAxes())
						{
							Min = Max = lineSeries.Points[0].Y;
							for (int i = 1; i < lineSeries.Points.Count; i++)
							{
								if (lineSeries.Points[i].Y >= Max)
								{
									Max = lineSeries.Points[i].Y;
								}
								if (lineSeries.Points[i].Y <= Min)
								{
									Min = lineSeries.Points[i].Y;
								}
							}
							double d = 0;
							d = bo3db ? Max - 3 : Min + 3;
							((LineAnnotation)oxypGraphCheck.mm.Model.Annotations[0]).Y = d;
							oxypGraphCheck.mm.Model.Annotations[0].Text = ((LineAnnotation)oxypGraphCheck.mm.Model.Annotations[0]).Y.ToString(string.Format("0.00 {0}", oxypGraphCheck.mm.Model.Axes[0].Title));
							OnAnnotation(null, null);
							oxypGraphCheck.oxypGraph.RefreshPlot(false);
						}
					}
					catch (Exception) { }
				}
			}
		}

		private bool AddPoint(string P1, string P2)
		{
			// Parses both strings with proc.DoubleTryParse and adds (P1, P2) to the active series.
			// Returns true only when both are non-null and parse.
			Double valF, valA;
			bool bo1 = false;
			if (P1 != null && proc.DoubleTryParse(P1, out valF))
			{
				//F=испытуемая частота
				if (P2 != null && proc.DoubleTryParse(P2, out valA))
				{
					AddPointToGraph(bNumberActiveGraph, valF, valA);
					bo1 = true;
				}
			}
			return bo1;
		}
		#endregion
		#region ССООБЩЕНИЕ
		public override void SetParam(PVZ_90_Param_and_Result Data_)
		{
			// Applies the base data and derives F1 from Fн/Fв through Set_F. Every series is then
			// cleared, and series 1 is rebuilt from the CollectionPoints of the first Data entry
			// whose byNumberProv equals NumProverka. Limits are cleared to NaN and the axes reset,
			// so the graph fits the loaded points; the fixed-limit flags are not applied here.
			base.SetParam(Data_);
			Set_F();
			#region загрузка Z
			bNumberActiveGraph = 1;
			ClearPointsAllGraph_Z_BX();
			SetTitleActiveGraph(bNumberActiveGraph, "Z");
			if (Data != null)
			{
				ListParamProverka listParamProverka = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
				if (listParamProverka != null)
				{
					if (listParamProverka.CollectionPoints != null)
					{
						foreach (var point in listParamProverka.CollectionPoints)
						{
							AddPointToGraph(bNumberActiveGraph, point.X, point.Y);
						}
					}
				}
			}
			if (oxypGraphCheck.mm.Model.Axes != null && oxypGraphCheck.mm.Model.Axes.Count > 1)
			{
				oxypGraphCheck.mm.Model.Axes[0].Maximum = Double.NaN;
				oxypGraphCheck.mm.Model.Axes[0].Minimum = Double.NaN;
				oxypGraphCheck.mm.Model.Axes[1].Maximum = Double.NaN;
				oxypGraphCheck.mm.Model.Axes[1].Minimum = Double.NaN;
			}
			if (oxypGraphCheck.oxypGraph.ActualModel != null)
			{
				oxypGraphCheck.oxypGraph.ResetAllAxes();
			}
			oxypGraphCheck.oxypGraph.RefreshPlot(true);
			#endregion

		}
		public override PVZ_90_Param_and_Result GetParam()
		{//заполнение параметрами графика и загрузка его на сервер
			// Copies the chosen curve into ParamPoints and its first 20 points into
			// Param1..Param40: point i fills Param(2i+1) with X and Param(2i+2) with Y, so point 4
			// fills Param9 and Param10. The text uses the current culture, unlike the XML file.
			// With no curve, ParamPoints stays empty and the Param values keep their earlier
			// contents.
			if (ParamPoints != null)
			{
				ParamPoints.Clear();
			}
			else
			{
				ParamPoints = new ObservableCollection<System.Windows.Point>();
			}

			if (oxypGraphCheck != null)
			{
				if (oxypGraphCheck.AssertGraph(0))
				{
					try
					{
						LineSeries lineSeries = (LineSeries)oxypGraphCheck.GetSeries(0);
						foreach (var series in oxypGraphCheck.mm.Model.Series)
						{
							lineSeries = (LineSeries)series;
							if (lineSeries.Points.Count > 0 && lineSeries.Title != string.Empty)
							{
								break;
							}
						}

						if (lineSeries.Points.Count > 0 && oxypGraphCheck.AssertAxes())
						{
							ParamPoints = new ObservableCollection<System.Windows.Point>();

							for (int i = 0; i < lineSeries.Points.Count; i++)
							{
								ParamPoints.Add(new System.Windows.Point(lineSeries.Points[i].X, lineSeries.Points[i].Y));
								//точки в проверку
								switch (i)
								{
									case 0: 
										Param1  = lineSeries.Points[i].X.ToString(); Param2  = lineSeries.Points[i].Y.ToString();
										break;
									case 1:
										Param3  = lineSeries.Points[i].X.ToString(); Param4  = lineSeries.Points[i].Y.ToString(); 
										break;
									case 2: 
										Param5  = lineSeries.Points[i].X.ToString(); Param6  = lineSeries.Points[i].Y.ToString(); 
										break;
									case 3: 
										Param7  = lineSeries.Points[i].X.ToString(); Param8  = lineSeries.Points[i].Y.ToString(); 
										break;
									case 4: 
										Param9  = lineSeries.Points[i].X.ToString(); Param10 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 5: 
										Param11 = lineSeries.Points[i].X.ToString(); Param12 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 6: 
										Param13 = lineSeries.Points[i].X.ToString(); Param14 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 7: 
										Param15 = lineSeries.Points[i].X.ToString(); Param16 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 8: 
										Param17 = lineSeries.Points[i].X.ToString(); Param18 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 9: 
										Param19 = lineSeries.Points[i].X.ToString(); Param20 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 10: 
										Param21 = lineSeries.Points[i].X.ToString(); Param22 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 11: 
										Param23 = lineSeries.Points[i].X.ToString(); Param24 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 12: 
										Param25 = lineSeries.Points[i].X.ToString(); Param26 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 13: 
										Param27 = lineSeries.Points[i].X.ToString(); Param28 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 14: 
										Param29 = lineSeries.Points[i].X.ToString(); Param30 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 15: 
										Param31 = lineSeries.Points[i].X.ToString(); Param32 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 16: 
										Param33 = lineSeries.Points[i].X.ToString(); Param34 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 17: 
										Param35 = lineSeries.Points[i].X.ToString(); Param36 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 18: 
										Param37 = lineSeries.Points[i].X.ToString(); Param38 = lineSeries.Points[i].Y.ToString(); 
										break;
									case 19: 
										Param39 = lineSeries.Points[i].X.ToString(); Param40 = lineSeries.Points[i].Y.ToString(); 
										break;
								}
							}

						}
					}
					catch (Exception) { }
				}
			}
			return base.GetParam();
		}


		#endregion

	
		
		private sealed class GraphPointsLoader
		{
			/// <summary>
			/// Plots Arr against its index for owner. Values above 2048 go to the active series
			/// with 4096 subtracted (4000 becomes −96); the rest go to series 0 unchanged, and
			/// ushort.MaxValue ends the data. Axis limits follow the same NaN-then-flags rule as
			/// ReceiveMsg, and boReadyRead_Ampl is set at the end. Arr and owner must be assigned
			/// before LoadPoints runs.
			/// </summary>
			public ushort[] Arr;
			public check_10_new owner;
			public GraphPointsLoader()
			{

			}

			internal void LoadPoints()
			{
				for (int i = 0; i < Arr.Length; i++)
				{
					ushort temp16 = Arr[i];

					if (temp16 == ushort.MaxValue)
					{
						break;
					}
					if (temp16 > 2048)
					{
						owner.AddPointToGraph(owner.bNumberActiveGraph, (double)i, (double)(temp16 - 4096));
					}
					else
					{
						owner.AddPointToGraph_Z_BX((double)i, (double)temp16);
					}
				}

				if (owner.oxypGraphCheck.mm.Model.Axes != null && owner.oxypGraphCheck.mm.Model.Axes.Count > 1)
				{
					owner.oxypGraphCheck.mm.Model.Axes[0].Maximum = Double.NaN;
					owner.oxypGraphCheck.mm.Model.Axes[0].Minimum = Double.NaN;
					owner.oxypGraphCheck.mm.Model.Axes[1].Maximum = Double.NaN;
					owner.oxypGraphCheck.mm.Model.Axes[1].Minimum = Double.NaN;
				}
				if (!owner.cbXmax && !owner.cbYmax && !owner.cbYmin && !owner.cbXmin)
				{
					owner.oxypGraphCheck.oxypGraph.ResetAllAxes();
				}
				else
				{
					if (owner.oxypGraphCheck.mm.Model.Axes != null && owner.oxypGraphCheck.mm.Model.Axes.Count > 1)
					{
						if (owner.cbYmax) owner.oxypGraphCheck.mm.Model.Axes[0].Maximum = owner.dYmax;
						if (owner.cbYmin) owner.oxypGraphCheck.mm.Model.Axes[0].Minimum = owner.dYmin;
						if (owner.cbXmax) owner.oxypGraphCheck.mm.Model.Axes[1].Maximum = owner.dXmax;
						if (owner.cbXmin) owner.oxypGraphCheck.mm.Model.Axes[1].Minimum = owner.dXmin;
					}
				}
				owner.oxypGraphCheck.oxypGraph.RefreshPlot(true);

				owner.boReadyRead_Ampl = true;
			}
		}
	}
}
