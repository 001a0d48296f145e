/*
 * Runs one frequency sweep of a generator output around the nominal frequency dFprm. It plots each
 * measured amplitude against frequency, then works out the peak, the band edges, the centre
 * deviation and the levels outside the band, each with a tolerance verdict. onStart primes the
 * devices and starts the worker thread running Do. Do steps dFtek and starts the ADC, and
 * ReceiveMsg takes each reading, plots it and lets Do move on. The two steps hand off to each
 * other through the volatile flags boReadySend_Gen and boReadyRead_Ampl, and the iStep state
 * machine narrows the frequency step after a rise and fall in amplitude. Separately, the window
 * saves and loads its graph settings as XML, and it turns the plot into a base64 PNG for the
 * result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Threading;
using OxyPlot;
using System.Reflection;
using proc_func_const;
using System.Collections.ObjectModel;
using System.Globalization;
using DrvRetHF64;
using System.Runtime.InteropServices;
using common_sp;

namespace R64_PVZL
{
	/// <summary>
	/// Логика взаимодействия для check_27.xaml
	/// </summary>
	public partial class check_27 : CheckMain
	{
		/// <summary>The ADC1 reading message (with 35, the RMS value), as 121 in the other checks.</summary>
		private const long MessagesSingleADC1 = 121;
		/// <summary>
		/// Time of the last plotted reading; ReceiveMsg resets it on the dispatcher after each
		/// point is added.
		/// </summary>
		System.DateTime startTime_GetRMS_Tek = System.DateTime.Now;
		System.DateTime startTime_GetRMS = System.DateTime.Now;
		///    Номер графика в котором рисуется текущая зависимость
		byte bNumberActiveGraph = 1;
		int countBase = 65536;
		int countMaxEl_1 = 2097152;
		int countMaxEl_2 = 2 * 2097152;
		private bool bo1111 = false;
		int icountprov = 0;
		int iCount20 = 48;

		bool bo3db = true;

		/// <summary>
		/// Invariant culture for every number and boolean written to or read from the graph XML, so
		/// a file saved under one locale parses the same under another.
		/// </summary>
		readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

		/// <summary>
		/// Measuring-device selector, 3 after construction; saved as Pribors/In and matched against
		/// IzmeritelPribor values in SetTextForPredel.
		/// </summary>
		private byte iCheckPribor;
		private byte byCount;

		/// <summary>
		/// True while a sweep runs; onStart flips it and uses it to lock the file, Ok and Cancel
		/// controls.
		/// </summary>
		private volatile bool boStart_Stop;
		/// <summary>
		/// Count of frequencies sent to the generator: set to 1 after priming and increased by Do
		/// each time it sets a new frequency.
		/// </summary>
		private volatile uint ui32_GenSend;
		/// <summary>
		/// Count of readings consumed by ReceiveMsg. The counters are volatile because the worker
		/// thread, the dispatcher and the message handler all touch this shared state.
		/// </summary>
		private volatile uint ui32_MultGet;
		/// <summary>
		/// Count of ADC start requests made by Do.
		/// </summary>
		private volatile uint ui32_MultSendGet;
		/// <summary>
		/// Handshake flag: true while a reading is awaited. ReceiveMsg uses a reading only in that
		/// state and clears it, and Do waits while it is set.
		/// </summary>
		private volatile bool boReadyRead_Ampl;
		/// <summary>
		/// Handshake flag: true when Do may send the next frequency. ReceiveMsg sets it after each
		/// reading, and so does Do's 10 s timeout.
		/// </summary>
		private volatile bool boReadySend_Gen;
		private System.Threading.Thread Thread;
		/// <summary>
		/// Ends the Do loop; RequestStopThread sets it before waiting on and aborting the thread.
		/// </summary>
		private volatile bool boStop;
		/// <summary>
		/// Do idles in 20 ms sleeps until onStart has finished its 2 s priming and sets this.
		/// </summary>
		private volatile bool _boStart_;
		/// <summary>
		/// Sweep state read by ReceiveMsg. 0 means no plotting and Do stands still. 1 is normal
		/// scanning. 2 follows a rise of more than 10%. 3 is a fine pass at a tenth of the step
		/// after the following drop. 4 means the step was restored once the fine pass passed
		/// dPpredF.
		/// </summary>
		private int iStep;

		private double dFmax;
		private double dFmin;
		/// <summary>
		/// Frequency where the fine pass ends: set on the 2→3 change to the reading's frequency
		/// plus the old step.
		/// </summary>
		private double dPpredF;
		/// <summary>
		/// End margin: the sweep stops once dFtek passes the upper bound by more than dStepF/2,
		/// which is 500 Hz.
		/// </summary>
		private double dStepF = 1000;
		/// <summary>
		/// Previous plotted amplitude. A negative value means none yet, and the first reading then
		/// copies dAtek into it.
		/// </summary>
		private double dPredU = -9999;
		private const double iCountPoints = 15;

		/// <summary>
		/// The parameter arrays are created before InitializeComponent, and sbRetomHFConnect is
		/// given the XAML connect button.
		/// </summary>
		public check_27()
		{
			_Param = new string[300];
			_ParamGraph = new string[5];
			InitializeComponent();
			sbRetomHFConnect = spButton;
		}

		/// <summary>
		/// Every property assignment below goes through its setter, which refreshes the bound text
		/// box and most of which rerun CheckErrorsParam. The repeated dF1/dF2/deltaF/dU values are
		/// replaced later: the dFprm assignment calls Set_F, and deltaF and dU are set once more at
		/// the end.
		/// </summary>
		public check_27(proc_func_const.GroupMediator Mediator)
			: this()
		{
			SetMediator(Mediator);

			iCheckPribor = 3;

			oxypGraph_AFC.ReesterTypeRecord = 3;

			iPredelU = 2;

			cb3Graph = true;

			// double.MinValue marks a band result as "not found"; onStart and OnAnnotation use the
			// same marker.
			dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = dAtek_Z = double.MinValue;
			dF1 = 00;
			dF2 = 120;
			deltaF = 1;
			dU = 0.5;

			dF1 = 00;
			dF2 = 120;
			deltaF = 1;
			dU = 01;

			dF1 = 210000;
			dF2 = 10000;
			deltaF = 1000;
			dU = 01;

			dF1 = 00;
			dF2 = 120;
			deltaF = 1;
			dU = 0;
			dXmin = 00;
			dXmax = 120;
			dYmin = 00;
			dYmax = 120;

			dTpause = iCountPoints;

			dF1 = 00;
			dF2 = 120;
			deltaF = 1;
			dU = 1;
			dFprm = 90000;

			InitializeComponent();
			sbRetomHFConnect = spButton;

			// Goes through the dFprm setter, so Set_F runs. 285000 is above 100000, so the bounds
			// become 285000*0.96 = 273600 and 285000*1.04 = 296400, replacing the literal dF1/dF2
			// values set above.
			dFprm = 285000;

			SetNorma();
			Set_F(false);

			deltaF = 1000;
			dU = 1;
			// Axes[0] is the amplitude axis in volts (0..1) and Axes[1] the frequency axis in Hz
			// (0..1.2 MHz); OnAnnotation and onStart rely on this order.
			if (oxypGraph_AFC.AssertAxes())
			{
				Axis _Axis_ = oxypGraph_AFC.mm.Model.Axes[0];
				_Axis_.Title = "В";
				_Axis_.Maximum = 1;
				_Axis_.Minimum = 00;

				Axis _Axis2_ = oxypGraph_AFC.mm.Model.Axes[1];
				_Axis2_.Title = "Гц";
				_Axis2_.Maximum = 1.2E+006;
				_Axis2_.Minimum = 00;
			}
			// Band-change events from the plot model go to OnPolosa.
			oxypGraph_AFC.mm.PolosasChanged += new EventHandler<EventArgs>(OnPolosa);
		}

		/// <summary> Картинка графика (png в base64) в ParamGraph1 </summary>
		public void SavePicture()
		{
			// Renders the plot to a PNG in a temp folder, reads the file back and stores it as
			// base64 in ParamGraph1. Any error leaves ParamGraph1 empty.
			try
			{
				// Cleared first, so a failed render, read or conversion leaves no picture from an
				// earlier call.
				ParamGraph1 = string.Empty;
				string stDir = Environment.GetEnvironmentVariable("temp") + "\\examplesoft\\retomhf64\\temp\\";
				proc.CheckCreateDirectory(stDir);

				// Up to 10 tries with new GUID names; a name that already exists is skipped, and
				// the loop ends after the first successful conversion.
				for (int n = 0; n < 10; n++)
				{
					string stFile = Path.ChangeExtension(stDir + Guid.NewGuid().ToString(), "png");
					if (File.Exists(stFile))
						continue;

					// Fixed 735×377 pixel render. If no file appears, or the file is empty, the
					// loop stops with ParamGraph1 still empty.
					oxypGraph_AFC.oxypGraph.SaveBitmap(stFile, 735, 377, null);
					if (!File.Exists(stFile))
						break;

					byte[] _bytes_;
					try
					{
						FileStream _FileStream_ = new FileStream(stFile, FileMode.Open, FileAccess.Read);
						_bytes_ = new byte[_FileStream_.Length];
						_FileStream_.Read(_bytes_, 0, (int)_FileStream_.Length);
						_FileStream_.Close();
					}
					catch (Exception ex)
					{
						Console.WriteLine("{0}", ex.Message);
						return;
					}

					if (_bytes_.Length == 0)
						break;

					try
					{
						ParamGraph1 = Convert.ToBase64String(_bytes_, 0, _bytes_.Length);
						break;
					}
					catch (ArgumentNullException)
					{
						Console.WriteLine("Binary data array is null.");
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Ошибка записи picture в Data {0}", ex.ToString());
			}
		}

		public override void onOk(object sender, RoutedEventArgs e)
		{
			// The picture is captured before the dialog closes, so ParamGraph1 is filled when the
			// caller reads the result.
			SavePicture();
			DialogResult = Result = true;
			Close();
		}

		private double _dFprm_;

		/// <summary> Номинал </summary>
		public double dFprm
		{
			get { return _dFprm_; }
			// Setting the nominal refreshes its box, revalidates it and recomputes dF1/dF2 through
			// Set_F, so the sweep window always follows the nominal.
			set
			{
				_dFprm_ = value;

				tbFprm.UpdateDataFrameworkElement();

				CheckErrorsParam();

				Set_F(false);
			}
		}
		public override bool CheckErrorsParam()
		{
			// The base check runs first. This override then decides the start button only by
			// whether dFprm lies within [dF1min, dF1max].
			base.CheckErrorsParam();

			bool bOk = true;

			if (dFprm < dF1min || dFprm > dF1max)
				bOk = false;

			// Guard for calls made while the start button does not exist yet.
			if (btnStartStop != null)
				btnStartStop.IsEnabled = bOk;

			return bOk;
		}

		void Set_F(bool bo = true)
		{
			// The ±10000 values are always replaced by one of the two branches below. Each
			// assignment goes through the setters, which update the boxes and revalidate.
			dF1 = dFprm - 10000;
			dF2 = dFprm + 10000;
			// At or below 100 kHz the window is ±4000 Hz: 90000 gives 86000..94000. Above it the
			// window is ±4%: 285000 gives 273600..296400.
			if (dFprm <= 100000)
			{
				dF1 = dFprm - 4000;
				dF2 = dFprm + 4000;
			}
			else
			{
				dF1 = dFprm * 0.96;
				dF2 = dFprm * 1.04;
			}
		}

		private double _dF1_;
		/// <summary> Ниж.граница </summary>
		public double dF1
		{
			get { return _dF1_; }
			set
			{
				_dF1_ = value;
				// Each bound change refreshes its box and reruns CheckErrorsParam.
				tbF1.UpdateDataFrameworkElement();
				CheckErrorsParam();
			}
		}

		private double _dF2_;
		/// <summary> Верх.граница </summary>
		public double dF2
		{
			get { return _dF2_; }
			set
			{
				_dF2_ = value;
				tbF2.UpdateDataFrameworkElement();
				CheckErrorsParam();
			}
		}

		private double _deltaF_;
		/// <summary> Шаг по Fh </summary>
		public double deltaF { get { return _deltaF_; } set { _deltaF_ = value; tbdeltaU.UpdateDataFrameworkElement(); } }

		private double _dU_;
		/// <summary> Ном U </summary>
		public double dU
		{
			get { return _dU_; }
			set { _dU_ = value; tbU.UpdateDataFrameworkElement(); CheckErrorsParam(); }
		}

		private double _dAtek_;
		/// <summary> </summary>
		public double dAtek { get { return _dAtek_; } set { _dAtek_ = value; tbAtek.UpdateDataFrameworkElement(); } }

		private double _dAtek_Z_;
		/// <summary> </summary>
		public double dAtek_Z { get { return _dAtek_Z_; } set { _dAtek_Z_ = value; tbAtek_Z.UpdateDataFrameworkElement(); } }

		private double _dFtek_;
		/// <summary> Текущая частота </summary>
		public double dFtek { get { return _dFtek_; } set { _dFtek_ = value; tbFtek.UpdateDataFrameworkElement(); } }

		private double _dAout_;
		/// <summary> Ном Aout - Давление </summary>
		public double dAout { get { return _dAout_; } set { _dAout_ = value; tbAout.UpdateDataFrameworkElement(); } }

		private double _dFpolosa_Central;
		/// <summary> Fnom полосы </summary>
		public double dFpolosa_Central
		{
			get { return _dFpolosa_Central; }
			set
			{
				_dFpolosa_Central = value;
			}
		}
		double _dFpolosa_Left;
		/// <summary> Fлев полосы </summary>
		public double dFpolosa_Left
		{
			get { return _dFpolosa_Left; }
			set
			{
				_dFpolosa_Left = value;
			}
		}
		double _dFpolosa_Right;
		/// <summary> Fправ полосы </summary>
		public double dFpolosa_Right
		{
			get { return _dFpolosa_Right; }
			set
			{
				_dFpolosa_Right = value;
			}
		}
		double _dFpolosa_;
		/// <summary> Десятирдб полоса </summary>
		public double dFpolosa
		{
			get { return _dFpolosa_; }
			set
			{
				_dFpolosa_ = value;
			}
		}

		private byte _iPredelU;
		/// <summary> </summary>
		public byte iPredelU { get { return _iPredelU; } set { _iPredelU = value; onPredelU(); } }

		/// <summary> последняя точка на графике </summary>
		double Ampl;

		/// <summary> Запись в один(false) или три(true) графика. </summary>
		private bool _cb3Graph = false;

		/// <summary> Пауза для получения данных график  </summary>
		public static double dTpause { get; set; }
		/// <summary> </summary>
		public bool cb3Graph { get { return _cb3Graph; } set { _cb3Graph = value; cb_Nalogenie.UpdateDataFrameworkElement(); } }


		private static double _dXmin = 0;
		/// <summary> MIN по оси X </summary>
		public double dXmin
		{
			get { return _dXmin; }
			set
			{
				_dXmin = value;
				if (oxypGraph_AFC != null)
				{
					oxypGraph_AFC.dXmin = value;
				}
				minX.UpdateDataFrameworkElement();
			}
		}

		private static double _dXmax;
		/// <summary> MAX по оси X </summary>
		public double dXmax
		{
			get { return _dXmax; }
			set
			{
				_dXmax = value;
				if (oxypGraph_AFC != null)
				{
					oxypGraph_AFC.dXmax = value;
				}
				maxX.UpdateDataFrameworkElement();
			}
		}

		private static double _dYmin = 0;
		/// <summary> MIN по оси Y </summary>
		public double dYmin
		{
			get { return _dYmin; }
			set
			{
				_dYmin = value;
				if (oxypGraph_AFC != null)
				{
					oxypGraph_AFC.dYmin = value;
				}
				minY.UpdateDataFrameworkElement();
			}
		}

		private static double _dYmax;
		/// <summary> MAX по оси Y </summary>
		public double dYmax
		{
			get { return _dYmax; }
			set
			{
				_dYmax = value;
				if (oxypGraph_AFC != null)
				{
					oxypGraph_AFC.dYmax = value;
				}
				maxY.UpdateDataFrameworkElement();
			}
		}

		private bool _cbXmin = false;
		/// <summary> </summary>
		public bool cbXmin { get { return _cbXmin; } set { _cbXmin = value; cb_minX.UpdateDataFrameworkElement(); } }

		private bool _cbXmax = false;
		/// <summary> </summary>
		public bool cbXmax { get { return _cbXmax; } set { _cbXmax = value; cb_maxX.UpdateDataFrameworkElement(); } }

		private bool _cbYmin = false;
		/// <summary> </summary>
		public bool cbYmin { get { return _cbYmin; } set { _cbYmin = value; cb_minY.UpdateDataFrameworkElement(); } }

		private bool _cbYmax = false;
		/// <summary> </summary>
		public bool cbYmax { get { return _cbYmax; } set { _cbYmax = value; cb_maxY.UpdateDataFrameworkElement(); } }


		/// <summary>
		/// Subscribed to PolosasChanged in the constructor; it does nothing.
		/// </summary>
		private void OnPolosa(object sender, EventArgs e)
		{
		}

		private void OnAnnotation(object sender, EventArgs e)
		{
			// Finds the band crossings of the titled curve with the first horizontal annotation,
			// and records the amplitude at the nominal frequency in zatuch and dAtek_Z.
			if (oxypGraph_AFC.AssertAxes())
			{
				try
				{
					LineSeries _LineSeries_ = (LineSeries)oxypGraph_AFC.GetSeries(0);

					// Picks the first series that has points and a non-empty title. If none
					// matches, the loop ends on the last series, so the title set by
					// SetTitleActiveGraph decides which curve is used.
					foreach (Series _Series_ in oxypGraph_AFC.mm.Model.Series)
					{
						_LineSeries_ = (LineSeries)_Series_;
						if (_LineSeries_.Points.Count > 0 && _LineSeries_.Title != string.Empty)
						{
							break;
						}
					}
					if (_LineSeries_.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
					{
						ScreenPoint _it_preved = new ScreenPoint(_LineSeries_.Points[0].X, _LineSeries_.Points[0].Y);

						if (oxypGraph_AFC.mm.Model.Annotations != null && oxypGraph_AFC.mm.Model.Annotations.Count > 0)
						{
							// The annotation level becomes a segment across the whole visible
							// frequency range, from ActualMinimum to ActualMaximum of Axes[1].
							ScreenPoint _1 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMinimum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);
							ScreenPoint _2 = new ScreenPoint(oxypGraph_AFC.mm.Model.Axes[1].ActualMaximum, ((LineAnnotation)oxypGraph_AFC.mm.Model.Annotations[0]).Y);

							List<ScreenPoint> _Crossing_ = new List<ScreenPoint>();
							zatuch = double.MinValue;
							for (int i = 1; i < _LineSeries_.Points.Count; i++)
							{
								ScreenPoint _it_ = new ScreenPoint(_LineSeries_.Points[i].X, _LineSeries_.Points[i].Y);

								// -8.988465674311579E+307 is half of double.MinValue, so the test
								// holds only while zatuch is unset. The first point at or above
								// dFprm is therefore captured once.
								if (zatuch < -8.988465674311579E+307)
								{
									if (_LineSeries_.Points[i].X >= dFprm)
									{
										dAtek_Z = zatuch = _LineSeries_.Points[i].Y;
									}
								}

								ScreenPoint it_Cr;
								// Each pair of neighbouring curve points forms a segment;
								// proc.Crossing reports where it meets the annotation segment.
								if (proc.Crossing(_it_preved, _it_, _1, _2, out it_Cr))
								{
									_Crossing_.Add(it_Cr);
								}
								_it_preved = _it_;
							}
							// With fewer than two crossings no band can be bounded, so the band
							// results go back to "not found" and Param1..Param4 are cleared.
							if (_Crossing_.Count <= 1)
							{
								dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = double.MinValue;

								Param3 = Param4 = Param1 = Param2 = "";
							}
						}
					}

				}
				catch (Exception ex)
				{
				}
			}
		}

		protected double zatuch { get; set; }

		#region WindowPribor

		void btnOnOff_K(bool boOn = true)
		{
			// The command byte is 0 for off; for on, proc.SetBit sets bit 1 in it before the
			// command is sent.
			byte b = 0;
			if (boOn)
			{
				b = (byte)proc.SetBit(b, 1);
			}
			SendMsg((long)MessagesFromPrograms.UserInterfaceY, (long)CommandsFromInterface.Gen_Rin_Amp_max_OnOff, b);
		}
		#endregion WindowPribor

		#region IPribor
		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			// The base handler sees every message, even when this window is hidden; this class
			// only reacts while it is visible.
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			if (!this.IsVisible)
				return;

			TypeCode t1 = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());

			// Only ADC1 readings (121) and DAC2 messages are handled, and only command 35 carries
			// the RMS value.
			if (message == MessagesSingleADC1 || message == (long)IDrvMessages.MessagesDAC2)
			{
				switch (command)
				{
					case 35:
						{
							double _dU_;

							if (boE)
							{
								// -101234 is left when the payload is neither UInt64 nor Double,
								// so such a reading still gets plotted with that value.
								_dU_ = -101234;
								if (oParam1 != null)
								{
									if (t1 == TypeCode.UInt64)
									{
										ulong _ph = (ulong)oParam1;
										// The raw value is divided by the channel's divisor, and
										// the square root gives the RMS. With a raw 400 and a
										// divisor of 4 this gives sqrt(100) = 10.
										_dU_ = Math.Sqrt(_ph / (message == MessagesSingleADC1 ? Constants.DIV_RMS_ADC1 : Constants.DIV_RMS_ADC2));
									}
									if (t1 == TypeCode.Double)
									{
										_dU_ = (double)oParam1;
									}
								}
								double dF_;
								// dAtek updates a text box, so it is set on the dispatcher. This
								// runs for every reading, even when no point is awaited.
								Dispatcher.Invoke(new System.Action(() =>
								{
									dAtek = _dU_;
								}));

								if (boReadyRead_Ampl)
								{
									// Frequency snapshot taken before the dispatcher work, because
									// case 2 below moves dFtek.
									dF_ = dFtek;
									Dispatcher.Invoke(new System.Action(() =>
									{
										if (dPredU < 0)
											dPredU = dAtek;
										switch (iStep)
										{
											case 0:
												// The return only leaves this lambda: the flag
												// reset, counter and boReadySend_Gen = true after it
												// still run, so a reading in state 0 is not plotted
												// but still releases Do.
												return;
											case 1:
												// A rise of more than 10% over the previous point,
												// for example 0.56 against 0.5 (limit 0.55), marks
												// the start of the peak.
												if (_dU_ > dPredU * 1.1)
												{
													iStep = 2;
												}
												break;
											case 2:
												// After a drop below 90% of the previous point, the
												// sweep steps back and rescans more finely. With a
												// reading at 280000 Hz and a step of 1140, dPpredF
												// becomes 281140, dFtek goes back 3990 Hz to 276010
												// (but never below dF1), and the step becomes 114.
												if (_dU_ < dPredU * 0.9)
												{
													iStep = 3;
													dPpredF = dF_ + deltaF;

													dFtek -= 3.5 * deltaF;
													if (dFtek < dF1) dFtek = dF1;
													deltaF /= 10;

													// This point is not plotted and dPredU keeps its
													// value. The lambda returns, but the code after the
													// Invoke still runs and sets boReadySend_Gen again.
													boReadySend_Gen = true;
													return;
												}
												break;
											case 3:
												// Once a reading lies past dPpredF, the fine pass is
												// over and the step goes back up tenfold.
												if (dPpredF < dF_)
												{
													deltaF *= 10;
													iStep = 4;
												}
												break;
										}
										oxypGraph_AFC.InsertPointToGraph(bNumberActiveGraph, dF_, _dU_, 10);

										dPredU = _dU_;

										string s = string.Format("на график Freq = {1} кГц, затух = {0} дБ, Uизм {2} В, Uвыд = {3} В, шаг {4}",
											dAtek_Z, dFtek / 1000, dAtek, dAout, iStep);

										SendMsg((long)MessagesFromPrograms.Protokol, (long)ProtocolParam.implementation, s);
									}
									));

									// The reading is consumed. Only after the plot is refreshed
									// may Do send the next frequency.
									boReadyRead_Ampl = false;
									ui32_MultGet++;
									Dispatcher.Invoke(new System.Action(() =>
									{
										startTime_GetRMS_Tek = System.DateTime.Now;

										oxypGraph_AFC.onAutoScale(null, null);
										oxypGraph_AFC.oxypGraph.RefreshPlot(true);
									}));

									boReadySend_Gen = true;
								}
							}


						}
						break;
					case (long)CommandsMessagesFromConfigurationDevice.IzmeritelSetting:
						break;
					case (long)CommandsMessagesFromConfigurationDevice.GeneratorSetting:
						break;
					case (long)CommandsMessagesFromConfigurationDevice.IzmeritelOff:
					case (long)CommandsMessagesFromConfigurationDevice.GeneratorOff:
						break;

					default:
						break;
				}
			}
		}
		#endregion IPribor


		private double[] arr2;

		/// <param name="iNumGraph"> 1 .. cnst_CountGraph_check_27</param>
		public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
		{
			// iNumGraph is 1-based. The chosen series gets the title and all others get an empty
			// one, and that is how OnAnnotation, GetParam and _3dB_Click later pick the measured
			// curve.
			if (oxypGraph_AFC.AssertGraph(iNumGraph - 1))
			{
				if (stTitle == string.Empty || stTitle == "")
					stTitle = "Z текущий";

				if (oxypGraph_AFC.AssertGraphSeries())
				{
					for (int N = 0; N < oxypGraph_AFC.GetSeriesCount(); N++)
					{
						if (oxypGraph_AFC.AssertGraph(N))
						{
							((LineSeries)oxypGraph_AFC.GetSeries(N)).Title = (iNumGraph - 1 == N) ? stTitle : string.Empty;
						}
					}
				}
				return 0;
			}
			return -1;
		}

		private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
		{
			// Clears every graph and resets the axes without starting a sweep.
			startTime_GetRMS = System.DateTime.Now;

			oxypGraph_AFC.ClearPointsAllGraph();
			oxypGraph_AFC.oxypGraph.ResetAllAxes();
			oxypGraph_AFC.oxypGraph.RefreshPlot(false);
		}
		private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
		{
			oxypGraph_AFC.onAutoScale(sender, e);
		}
		private void onStart(object sender, RoutedEventArgs e)
		{
			// One handler serves as both start and stop: it flips the state and then takes the
			// matching branch.
			boStart_Stop = !boStart_Stop;

			SendMsg((long)MessagesFromPrograms.ShowProverka, boStart_Stop ? (long)CommandsInterfaceY.Start : (long)CommandsInterfaceY.Stop, NumProverka);

			// Controls that could change the nominal or the graph files are disabled while a sweep
			// runs.
			tbFprm.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = SaveGraphToFile.IsEnabled = LoadGraphFromFile.IsEnabled = !boStart_Stop;
			btnStartStop.IsChecked = boStart_Stop;

			if (boStart_Stop)
			{
				SetParamRetom();

				dPredU = -99999;
				boFindUlf = false;

				// The nominal is kept as text in Param14, which SetParam reads back when results
				// are restored.
				Param14 = dFprm.ToString();

				dFpolosa_Right = dFpolosa = dFpolosa_Left = dFpolosa_Central = dAtek_Z = double.MinValue;
				// zatFpr and zatuch start as "unset"; _3dB_Click receives zatFpr at the end of the
				// sweep.
				zatFpr = zatuch = double.MinValue;

				SetNorma();
				// Recomputes the bounds from the current nominal before the axes and the first
				// frequency are taken from them.
				Set_F();
				___Button___Старт_.Content = "Стоп";

				if (cb3Graph)
				{
					bNumberActiveGraph = 1;
					oxypGraph_AFC.ClearPointsGraph(bNumberActiveGraph);

					SetTitleActiveGraph(bNumberActiveGraph, "текущий");
				}
				else
				{
					bNumberActiveGraph = 1;
					oxypGraph_AFC.ClearPointsAllGraph();

					SetTitleActiveGraph(bNumberActiveGraph, "y=f(U)");
				}

				if (null != oxypGraph_AFC.mm.Model.Axes)
				{
					if (oxypGraph_AFC.mm.Model.Axes.Count > 1)
					{
						oxypGraph_AFC.mm.Model.Axes[0].Maximum = 1;
						oxypGraph_AFC.mm.Model.Axes[0].Minimum = 00;

						oxypGraph_AFC.mm.Model.Axes[1].Minimum = Math.Min(dF1, dF2);
						oxypGraph_AFC.mm.Model.Axes[1].Maximum = Math.Max(dF1, dF2);
					}
				}
				___AutoMashtab__Click(null, null);
				oxypGraph_AFC.oxypGraph.RefreshPlot(true);

				// The sweep starts at the lower bound, with 20 steps across the span:
				// 273600..296400 gives a step of 22800/20 = 1140 Hz.
				dFtek = Math.Min(dF1, dF2);
				deltaF = Math.Abs(dF2 - dF1) / 20;

				Param1 = Param2 = Param3 = Param4 = "";
				Param1 = Param2 = Param3 = Param4 = Param8 = double.MinValue.ToString();

				boStop = false;
				byCount = 0;
				Thread = new System.Threading.Thread(Do);
				Thread.Start();
				double TimeWait = 5;
				System.DateTime _DateNow_ = System.DateTime.Now;
				// Busy wait for the worker to become alive, giving up after 5 s with a warning;
				// the result is checked again below.
				while (!Thread.IsAlive)
				{
					if ((System.DateTime.Now - _DateNow_).TotalMilliseconds / 1000 > TimeWait)
					{
						System.Windows.MessageBox.Show("Поток циклического опроса не запустился в течении  " + TimeWait + " сек.\n" +
							"Работоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Error);
						break;
					}
					System.Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
				}
				if (Thread.IsAlive)
				{
					_boStart_ = false;

					boReadyRead_Ampl = false;
					boReadySend_Gen = false;
					ui32_GenSend = 0; ui32_MultGet = 0; ui32_MultSendGet = 0;

					// The generator starts at the first frequency and the voltage input is
					// started, then there is a 2 s pause to settle.
					StartOut1(dFtek, dU, iRout: 1, bRegim: 0);

					Dispatcher.BeginInvoke(new System.Action(() =>
					{
						SendMsg((long)MessagesFromPrograms.Protokol, (long)ProtocolParam.implementation, "check_27  СТАРТ ");
					}
					));

					StartIn1_U();
					startTime_GetRMS = startTime_GetRMS_Tek = DateTime.Now;
					proc.ThreadSleep(2000);
					// The frequency moves back one step, so Do's first increase lands exactly on
					// the lower bound.
					dFtek -= deltaF;

					ui32_GenSend = 1; ui32_MultSendGet = 0;
					// The first reading is awaited before Do may send, so the sweep opens with a
					// point taken at the moved-back frequency.
					boReadyRead_Ampl = true;

					_boStart_ = true;
					Dispatcher.BeginInvoke(new System.Action(() =>
					{
						SendMsg((long)MessagesFromPrograms.Protokol, (long)ProtocolParam.implementation, "check_27  начинаем ");
					}
					));
					// Set last: until now ReceiveMsg sees state 0 and does not plot.
					iStep = 1;

				}
				else
				{
					iStep = 0;
					_boStart_ = false;
					boStop = true;
					Dispatcher.BeginInvoke(new System.Action(() =>
					{
						SendMsg((long)MessagesFromPrograms.Protokol, (long)ProtocolParam.implementation, "check_27  опрос не запустился");
					}
					));
					// Start failed: calling itself again flips boStart_Stop back, and the stop
					// branch runs.
					onStart(null, null);
				}
			}
			else
			{
				Dispatcher.BeginInvoke(new System.Action(() =>
				{
					SendMsg((long)MessagesFromPrograms.Protokol, (long)ProtocolParam.implementation, "check_27  стоп");
				}
				));

				___Button___Старт_.Content = "Старт";

				iStep = 0;
				boStop = true;
				// The thread is stopped before the generator and the input are turned off.
				RequestStopThread();

				StopOut1();
				StopIn1();

				boReadyRead_Ampl = false;
				_boStart_ = false;
				boStop = true;
				RequestStopThread();

				___AutoMashtab__Click(null, null);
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

		private bool boLoad = false;

		double zatFpr;

		public void Do()
		{
			// Longest wait for a reading; after it Do sends the next frequency anyway, so one lost
			// reading does not stall the sweep.
			double dWaitOut = 10.0;  // через сколько сек. принудительно можно выводить новую точку
			System.DateTime startTime_ = System.DateTime.Now;
			while (!boStop)
			{
				if (!_boStart_)
				{
					proc.ThreadSleep(20);
					continue;
				}
				// Если долго висим в одной частоте, то принудительно выводим точку
				// If stay in the same frequency for a long time, then forcefully display the point
				if ((System.DateTime.Now - startTime_).TotalMilliseconds / 1000 > dWaitOut)
				{
					boReadySend_Gen = true;
					boReadyRead_Ampl = false;
				}

				if (!boReadySend_Gen)
				{
					proc.ThreadSleep(40);
					continue;
				}

				// No sleep here: the loop spins until the reading is consumed or iStep leaves 0.
				if (boReadyRead_Ampl || iStep == 0)
				{
					continue;
				}

				// All frequency work runs on the dispatcher. The sleeps below therefore hold the
				// UI thread for about 2.25 s per point with the default measurement time.
				Dispatcher.Invoke(new System.Action(() =>
				{
					boReadySend_Gen = false;

					dFtek += deltaF;

					// Snaps to dFprm the first time the step passes it, once per run, so the
					// nominal itself is always measured. With 284000 + 1140 = 285140 the generator
					// gets 285000.
					if (dFtek > dFprm && !boFindUlf)
					{
						dFtek = dFprm;
						boFindUlf = true;
					}

					// End of sweep: the results are computed from the curve, onStart stops the
					// devices and the thread, and boStop ends the loop.
					if (dFtek > Math.Max(dF2, dF1) + dStepF / 2)
					{
						bo3db = false;
						_3dB_Click(zatFpr);
						onStart(null, null);
						boStop = true;
						return;
					}

					Out_U_F1_Out1(dFtek, dU);
					ui32_GenSend++;

					dAout = dU;

					proc.ThreadSleep(1000);

					// The wait is 1.25 times the ADC1 measurement time, 1000 ms when the driver
					// gives no value, so a full measurement fits before the ADC is started.
					double _dTimeIzmer = 1000;
					if (null != drv)
					{
						RetomHF64_Parameters _RetomHF64_Parameters_ = ((CDrvRetom)drv)._RetomHF64_Parameters_;
						if (_RetomHF64_Parameters_ != null)
						{
							if (_RetomHF64_Parameters_.ADC1.ParamADC.dTimeIzmer != null)
								_dTimeIzmer = (double)_RetomHF64_Parameters_.ADC1.ParamADC.dTimeIzmer;
						}
					}

					proc.ThreadSleep((int)(_dTimeIzmer * 1.25));

					SendMsg((long)TypeConnectMessages.FromLogic, (uint)CommandsFromPCA.StartADC1);

					ui32_MultSendGet++;

					boReadyRead_Ampl = true;
					// Restarts the 10 s timeout from the moment the ADC was started.
					startTime_ = DateTime.Now;
				}));
			}
		}

		#region ZP_Thread

		protected void RequestStopThread()
		{
			boStop = true;
			if (Thread != null)
			{
				// Waits up to 100 ms for Do to see boStop, then aborts the thread and drops the
				// reference, so a second call does nothing to it.
				Thread.Join(100);
				Thread.Abort();
			}
			Thread = null;
		}

		public override void RequestStopAllThread()
		{
			RequestStopThread();
		}

		#endregion ZP_Thread

		private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
		{
			oxypGraph_AFC.Set_AXES_MinMax();
		}

		private void ___Button___Report_Click(object sender, RoutedEventArgs e)
		{
		}

		private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
		{
			string filterExt = Properties.Resources.strFilter_Ext_Graph;

			// Starts in the user's documents folder plus MainDir, with doubled backslashes
			// collapsed. A file name stored in the registry overrides both the name and the
			// folder.
			string InitDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
			InitDir = InitDir.Replace("\\\\", "\\");

			string inFile = "RETOM_HF64_graph." + filterExt;
			string value = (string)proc.GetReesterData((byte)RecordParam.EReesterData_Graph_file, string.Empty);
			if (!string.IsNullOrEmpty(value))
			{
				string _inFile = proc.GetFileName(value);
				if (!string.IsNullOrEmpty(_inFile))
				{
					inFile = _inFile;
				}
				string _initDir = proc.GetDirectoryName(value);
				if (!string.IsNullOrEmpty(_initDir))
				{
					InitDir = _initDir;
				}
			}

			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog()
			{
				DefaultExt = Properties.Resources.strFilter_Ext_Graph,	// Default file extension
				Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph), // Filter files by extension
				FileName = inFile,				// Default file name
				InitialDirectory = InitDir
			};// Show open file dialog box

			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && (dlg.FileName != ""))
			{
				proc.SetReesterData((byte)RecordParam.EReesterData_Graph_file, dlg.FileName);
				LoadXmlFileGraph(dlg.FileName);
				// boLoad is raised only around onSetIzmeritel, so that code can tell a file load
				// from a user change.
				boLoad = true;
				onSetIzmeritel();
				boLoad = false;

				// The axes are reset only when no manual limit is active; otherwise the limits
				// just loaded stay in place.
				if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
				{
					oxypGraph_AFC.oxypGraph.ResetAllAxes();
				}
				oxypGraph_AFC.oxypGraph.RefreshPlot(true);
			}
		}
		private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
		{
			string InitDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
			InitDir = InitDir.Replace("\\\\", "\\");

			object oValue = proc.GetReesterData((byte)RecordParam.EReesterData_Graph_file, string.Empty);

			string value = (string)oValue;

			if (!string.IsNullOrEmpty(value))
			{
				string _initDir = proc.GetDirectoryName(value);
				if (!string.IsNullOrEmpty(_initDir))
				{
					InitDir = _initDir;
				}
			}
			// The folder is created if needed, so the dialog can open in it.
			proc.CheckCreateDirectory(InitDir);

			DateTime _DateNow = DateTime.Now;
			int Year = _DateNow.Year;
			int Month = _DateNow.Month;
			int Day = _DateNow.Day;

			System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog()
			{
				DefaultExt = Properties.Resources.strFilter_Ext_Graph,	// Default file extension
				Filter = string.Format(Properties.Resources.strFilter_Graph, Properties.Resources.strFilter_Ext_Graph), // Filter files by extension
				FileName = "RETOM_HF64_graph_" + Day + "." + Month + "." + Year + "." + Properties.Resources.strFilter_Ext_Graph,				// Default file name
				InitialDirectory = InitDir
			};// Show save file dialog box

			// Process save file dialog box results
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && (dlg.FileName != ""))
			{
				proc.SetReesterData((byte)RecordParam.EReesterData_Graph_file, dlg.FileName);

				// Save document
				SaveXmlFileGraph(dlg.FileName);
			}
		}

		/// <summary>
		/// Writes the graph settings under a RETOM-HF64 root. Numbers use the invariant culture so
		/// LoadXmlFileGraph can read them anywhere. The plot control writes its curve into Data_Graph_.
		/// </summary>
		public override bool SaveXmlFileGraph(string xmlfile)
		{
			if (string.IsNullOrEmpty(xmlfile))
				return false;

			bool bOk = true;
			try
			{
				XmlTextWriter _XmlTextWriter_ = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
				{
					_XmlTextWriter_.Formatting = System.Xml.Formatting.Indented;
				}

				_XmlTextWriter_.WriteStartDocument();
				_XmlTextWriter_.WriteStartElement("RETOM-HF64");

				_XmlTextWriter_.WriteStartElement("Info");
				{
					// The DateTime uses round-trip form. The SoftwareVersion written here is
					// compared with the running assembly when the file is loaded.
					_XmlTextWriter_.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
					_XmlTextWriter_.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
				}
				_XmlTextWriter_.WriteEndElement();

				#region WindowPribor
				// The instrument settings from the base class go before Parametrs; the loader
				// skips elements it does not recognise.
				WriteParametrs_RETOM(_XmlTextWriter_);
				#endregion WindowPribor

				// The element names below must match the case labels in LoadXmlFileGraph.
				_XmlTextWriter_.WriteStartElement("Parametrs");		// Тип настроек
				{

					_XmlTextWriter_.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
					_XmlTextWriter_.WriteStartElement("Window_Graph_MinX");
					{
						_XmlTextWriter_.WriteAttributeString("Value", dXmin.ToString(Ci));
						_XmlTextWriter_.WriteAttributeString("Used", cbXmin.ToString(Ci));
					}
					_XmlTextWriter_.WriteEndElement();
					_XmlTextWriter_.WriteStartElement("Window_Graph_MinY");
					{
						_XmlTextWriter_.WriteAttributeString("Value", dYmin.ToString(Ci));
						_XmlTextWriter_.WriteAttributeString("Used", cbYmin.ToString(Ci));
					}
					_XmlTextWriter_.WriteEndElement();
					_XmlTextWriter_.WriteStartElement("Window_Graph_MaxX");
					{
						_XmlTextWriter_.WriteAttributeString("Value", dXmax.ToString(Ci));
						_XmlTextWriter_.WriteAttributeString("Used", cbXmax.ToString(Ci));
					}
					_XmlTextWriter_.WriteEndElement();
					_XmlTextWriter_.WriteStartElement("Window_Graph_MaxY");
					{
						_XmlTextWriter_.WriteAttributeString("Value", dYmax.ToString(Ci));
						_XmlTextWriter_.WriteAttributeString("Used", cbYmax.ToString(Ci));
					}
					_XmlTextWriter_.WriteEndElement();

					_XmlTextWriter_.WriteComment("Пара приборов");
					_XmlTextWriter_.WriteStartElement("Pribors");
					{
						_XmlTextWriter_.WriteAttributeString("In", iCheckPribor.ToString(Ci));
					}
					_XmlTextWriter_.WriteEndElement();
					_XmlTextWriter_.WriteComment("Данные генератора");
					_XmlTextWriter_.WriteStartElement("Generator");
					{
						_XmlTextWriter_.WriteAttributeString("F1", dF1.ToString(Ci));
						_XmlTextWriter_.WriteAttributeString("F2", dF2.ToString(Ci));
						_XmlTextWriter_.WriteAttributeString("Fstep", deltaF.ToString(Ci));
						_XmlTextWriter_.WriteAttributeString("U", dU.ToString(Ci));
					}
					_XmlTextWriter_.WriteEndElement();
					_XmlTextWriter_.WriteComment("Данные измерителя");
					_XmlTextWriter_.WriteStartElement("Izmeritel");
					{
						_XmlTextWriter_.WriteAttributeString("Predel", iPredelU.ToString(Ci));
					}
					_XmlTextWriter_.WriteEndElement();
					_XmlTextWriter_.WriteComment("Данные графиков");
					_XmlTextWriter_.WriteStartElement("Data_Graph_");
					{
						// The graph control writes its curve here once; LoadXmlFileGraph hands the file back to it.
						oxypGraph_AFC.SaveXmlFileGraph(_XmlTextWriter_);
					}
					_XmlTextWriter_.WriteEndElement();
				}
				_XmlTextWriter_.WriteEndElement();
				_XmlTextWriter_.WriteEndDocument();
				_XmlTextWriter_.Flush();
				_XmlTextWriter_.Close();
			}
			catch (System.Exception ex)
			{
				// On any write error the file may be incomplete. The method reports the error and
				// returns false.
				Console.WriteLine("запись графика check_27  " + ex.ToString());
				bOk = false;
				MessageBox.Show("Не удалось произвести запись графика check_27 РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return bOk;
		}

		public override bool LoadXmlFileGraph(string xmlfile)
		{
			// Reads the file twice: a first pass here restores the window settings, and then the
			// plot control reads the same file for its curves.
			if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
				return false;

			bool bOk = true;
			try
			{
				double d;
				int i;
				bool j = false;

				XmlTextReader _XmlTextReader_ = new XmlTextReader(xmlfile);
				// With no resolver, no external DTDs or entities are fetched while reading.
				_XmlTextReader_.XmlResolver = null;
				while (!_XmlTextReader_.EOF)
				{
					_XmlTextReader_.Read();

					if (_XmlTextReader_.NodeType == XmlNodeType.Element)
					{
						string str_ = _XmlTextReader_.Name;
						switch (str_)
						{
							case "Info":
								{
									string s = _XmlTextReader_.GetAttribute("SoftwareVersion");
									if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != s)
									{
										// If the file's version differs from the program's, the
										// user is asked whether to go on, with Yes as the default;
										// No closes the file and returns false.
										MessageBoxResult _MessageBoxResult_ = MessageBoxEx.Show("Версия файла графика check_27 не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000);
										if (_MessageBoxResult_ == MessageBoxResult.No)
										{
											_XmlTextReader_.Close();
											return false;
										}
									}
									break;
								}
							case "Parametrs":
								{
									j = false;
									// Type_Graph is parsed and then dropped; only Graph_Nalogenie
									// is used.
									bool.TryParse(_XmlTextReader_.GetAttribute("Type_Graph"), out j);
									j = false;
									if (bool.TryParse(_XmlTextReader_.GetAttribute("Graph_Nalogenie"), out j))
										cb3Graph = j;
									break;
								}
							case "Window_Graph_MinX":
								{
									if (double.TryParse(_XmlTextReader_.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
										dXmin = d;
									j = false;
									if (bool.TryParse(_XmlTextReader_.GetAttribute("Used"), out j))
										cbXmin = j;
									break;
								}
							case "Window_Graph_MinY":
								{
									if (double.TryParse(_XmlTextReader_.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
										dYmin = d;
									j = false;
									if (bool.TryParse(_XmlTextReader_.GetAttribute("Used"), out j))
										cbYmin = j;
									break;
								}
							case "Window_Graph_MaxX":
								{
									if (double.TryParse(_XmlTextReader_.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
										dXmax = d;
									j = false;
									if (bool.TryParse(_XmlTextReader_.GetAttribute("Used"), out j))
										cbXmax = j;
									break;
								}
							case "Window_Graph_MaxY":
								{
									if (double.TryParse(_XmlTextReader_.GetAttribute("Value"), NumberStyles.Number, Ci, out d))
										dYmax = d;
									j = false;
									if (bool.TryParse(_XmlTextReader_.GetAttribute("Used"), out j))
										cbYmax = j;
									break;
								}

							case "Generator":
								{
									// Only attributes that parse are applied; a missing attribute
									// keeps the current value. The bounds set here do not go
									// through Set_F, so they stay until dFprm changes.
									if (double.TryParse(_XmlTextReader_.GetAttribute("F1"), NumberStyles.Number, Ci, out d))
										dF1 = d;
									if (double.TryParse(_XmlTextReader_.GetAttribute("F2"), NumberStyles.Number, Ci, out d))
										dF2 = d;
									if (double.TryParse(_XmlTextReader_.GetAttribute("Fstep"), NumberStyles.Number, Ci, out d))
										deltaF = d;
									if (double.TryParse(_XmlTextReader_.GetAttribute("U"), NumberStyles.Number, Ci, out d))
										dU = d;
									break;
								}
							case "Izmeritel":
								{
									// The value is cast to byte, so out-of-range numbers wrap: 258
									// becomes 2.
									if (int.TryParse(_XmlTextReader_.GetAttribute("Predel"), NumberStyles.Integer, Ci, out i))
										iPredelU = (byte)i;
									break;
								}
							case "Pribors":
								{
									if (int.TryParse(_XmlTextReader_.GetAttribute("In"), NumberStyles.Integer, Ci, out i))
										iCheckPribor = (byte)i;
									break;
								}
							case "Data_Graph_":
								{
									int _Count_Graph = 0;

									string str0 = _XmlTextReader_.GetAttribute("Marker_Horizontal_1");
									double.TryParse(str0, NumberStyles.Number, Ci, out d);


									if (int.TryParse(_XmlTextReader_.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out i))
										_Count_Graph = i;

									// Without it the element holds the graph control's own copy, which the control reads after this loop.
									if (_Count_Graph < 1)
									{
										_XmlTextReader_.Skip();
										break;
									}

									// Stops at the first child element or end tag. The N attribute
									// is parsed there, but the curve itself is left for the plot
									// control.
									while (_XmlTextReader_.Read())
									{
										if (_XmlTextReader_.NodeType == XmlNodeType.EndElement)
											break;

										if (_XmlTextReader_.NodeType == XmlNodeType.Element)
										{
											if (_XmlTextReader_.Name == "Data_Graph")
											{
												int _N_ = 0;

												if (int.TryParse(_XmlTextReader_.GetAttribute("N"), NumberStyles.Integer, Ci, out i))
													_N_ = i;
											}
											break;
										}
									}
									break;
								}

						}
					}
				}
				_XmlTextReader_.Close();
				// The method's result is the plot control's load result; its own settings pass
				// only fails through an exception.
				bOk = oxypGraph_AFC.LoadXmlFileGraph(xmlfile);
			}
			catch (Exception ex)
			{
				Console.WriteLine("загрузка графика check_27  " + ex.ToString());
				bOk = false;
				MessageBox.Show("Не удалось произвести загрузку графика check_27 РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return bOk;
		}

		/// <summary> </summary>
		private void SetTextForPredel(int iPredel, int iPribor)
		{
			// Sets the two range buttons for the given device. GZ110 and unlisted values leave the
			// buttons as they are, and the short variants hide and disable them but still set
			// their labels.
			switch (iPribor)
			{
				case (int)IzmeritelPribor.GZ110:
					return;

				case (int)IzmeritelPribor.GZ111:
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;

					LoPredel.Content = string.Format("  3 {0}  ", "В");
					HiPredel.Content = string.Format(" 300 {0} ", "В");
					break;

				case (int)IzmeritelPribor.GZ112:
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;

					LoPredel.Content = string.Format(" 100 м{0} ", "А");
					HiPredel.Content = string.Format("  1 {0}   ", "А");
					break;

				case (int)IzmeritelPribor.GZ112_short:
					LoPredel.IsEnabled = HiPredel.IsEnabled = false;
					LoPredel.Visibility = HiPredel.Visibility = Visibility.Hidden;
					LoPredel.Content = string.Format(" 100 м{0} ", "А");
					HiPredel.Content = string.Format("  1 {0}   ", "А");
					break;

				case (int)IzmeritelPribor.GZ113:
					LoPredel.IsEnabled = HiPredel.IsEnabled = true;
					LoPredel.Visibility = HiPredel.Visibility = Visibility.Visible;
					LoPredel.Content = string.Format("  1 {0}  ", "В");
					HiPredel.Content = string.Format(" 100 {0} ", "В");
					break;

				case (int)IzmeritelPribor.GZ113_short:
					LoPredel.IsEnabled = HiPredel.IsEnabled = false;
					LoPredel.Visibility = HiPredel.Visibility = Visibility.Hidden;
					LoPredel.Content = string.Format("  1 {0}  ", "В");
					HiPredel.Content = string.Format(" 100 {0} ", "В");
					break;
			}
		}
		private void onIzmeritel(object sender, RoutedEventArgs e)
		{
			// Both handlers refresh the range labels from the current device and range.
			SetTextForPredel(iPredelU, iCheckPribor);
		}

		private void onSetIzmeritel()
		{
			SetTextForPredel(iPredelU, iCheckPribor);
		}

		private void onGenerator(object sender, RoutedEventArgs e)
		{

		}

		public override PVZL_Param_and_Result GetParam()
		{
			// ParamPoints is reused if it exists. If graph 0 is missing it stays empty, and the
			// base class builds the result from it.
			if (ParamPoints != null)
			{
				ParamPoints.Clear();
			}
			else
			{
				ParamPoints = new ObservableCollection<System.Windows.Point>();
			}
			if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
			{
				try
				{
					LineSeries _LineSeries_ = (LineSeries)oxypGraph_AFC.GetSeries(0);

					// Same curve choice as in OnAnnotation: the first series with points and a
					// title.
					foreach (Series _Series_ in oxypGraph_AFC.mm.Model.Series)
					{
						_LineSeries_ = (LineSeries)_Series_;
						if (_LineSeries_.Points.Count > 0 && _LineSeries_.Title != string.Empty)
						{
							break;
						}
					}

					if (_LineSeries_.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
					{
						ParamPoints = new ObservableCollection<System.Windows.Point>();

						foreach (DataPoint _id in _LineSeries_.Points)
						{
							ParamPoints.Add(new System.Windows.Point(_id.X, _id.Y));
						}
					}

				}
				catch (Exception ex1)
				{
				}
			}

			return base.GetParam();
		}

		private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
		{
			string strFullFileName = proc.GetFilename((byte)RecordParam.EReesterData_save_graph_file, strFilter: ".png files|*.png");

			if (strFullFileName != null)
			{
				oxypGraph_AFC.oxypGraph.SaveBitmap(strFullFileName);
				proc.OpenContainingFolder(strFullFileName);
			}

		}

		/// <summary> Расчёт параметров по снятой характеристике: максимум, полоса -3 дБ, отклонение средней частоты, уровни вне полосы </summary>
		private void _3dB_Click(double M)
		{
			// The toggle is replaced at once: bo3db always ends up true.
			bo3db = !bo3db;
			bo3db = true;
			if (oxypGraph_AFC != null && oxypGraph_AFC.AssertGraph(0))
			{
				try
				{
					double dUprm = double.MinValue;
					double dUmax = double.MinValue;
					double dUmin = double.MinValue;
					double dF_Umax = double.MinValue;
					double dUpred = double.MinValue;
					double dFpred = double.MinValue;

					LineSeries _LineSeries_ = (LineSeries)oxypGraph_AFC.GetSeries(0);

					foreach (Series _Series_ in oxypGraph_AFC.mm.Model.Series)
					{
						_LineSeries_ = (LineSeries)_Series_;
						if (_LineSeries_.Points.Count > 0 && _LineSeries_.Title != string.Empty)
						{
							break;
						}
					}

					if (_LineSeries_.Points.Count > 0 && oxypGraph_AFC.AssertAxes())
					{
						dUmin = dUmax = _LineSeries_.Points[0].Y;
						double dX = -1;
						double dY = -1;

						for (int n = 0; n < _LineSeries_.Points.Count; n++)
						{
							dX = _LineSeries_.Points[n].X;
							dY = _LineSeries_.Points[n].Y;
							if (n == 0)
							{
								dUmax = dY;
								dF_Umax = dX;
								dUmin = dY;
								dUpred = dY;
								dFpred = dX;
							}
							else
							{
								// Holds the amplitude at the nominal frequency. The expression
								// reduces to dUpred, so dUprm becomes the Y of the point just
								// before the first X above dFprm, and it is taken only while dUprm
								// is still negative.
								if (dX > dFprm && dUprm < 0)
									dUprm = (dX - dFpred) * (dUpred - dY) / (dX - dFpred) + dY;

								dUpred = dY;
								dFpred = dX;
								if (dY > dUmax)
								{
									dUmax = dY;
									dF_Umax = dX;
								}
								if (dY < dUmin)
									dUmin = dY;
							}
						}

						// Guard against a curve that never got a real value; -9990 stays clear of
						// the unset markers.
						if (dUmax > -9990 && dF_Umax > -9990)
						{
							Param1 = dUmax.ToString();
							Param2 = dF_Umax.ToString();

							double d3dB = double.MinValue;
							double dFlow = double.MinValue;
							double dFhigh = double.MinValue;
							double dPolosa = double.MinValue;

							// The plot control gives the -3 dB level of graph 1 and the band edges
							// and width around the peak frequency; a value that is not positive
							// leaves its Param unset.
							d3dB = oxypGraph_AFC._3dB(1, true, false);
							oxypGraph_AFC.GetParam(1, d3dB, out dFlow, out dFhigh, out dPolosa, true, dF_Umax);

							if (dFlow > 0)
								Param3 = dFlow.ToString();
							if (dFhigh > 0)
								Param4 = dFhigh.ToString();

							if (dPolosa > 0)
							{
								Param5 = dPolosa.ToString();
								// The bandwidth tolerance depends on Year. Below 1995 it is
								// 2.5%..3.5% of the nominal above 100 kHz (7125..9975 Hz at
								// 285000) and 2500..3000 Hz otherwise. From 1995 on it is 1300 Hz
								// up to 1.6% of the nominal (4560 Hz at 285000), or 1300..1600 Hz.
								if (Year < 1995)
								{
									if (dFprm > 100000)
										Param6 = (dPolosa > 0.035 * dFprm || dPolosa < 0.025 * dFprm) ? "не в допуске" : "в допуске";
									else
										Param6 = (dPolosa > 3000 || dPolosa < 2500) ? "не в допуске" : "в допуске";
								}
								else
								{
									if (dFprm > 100000)
										Param6 = (dPolosa < 1300 || dPolosa > 0.016 * dFprm) ? "не в допуске" : "в допуске";
									else
										Param6 = (dPolosa < 1300 || dPolosa > 1600) ? "не в допуске" : "в допуске";
								}
							}

							if (dFlow > 0 && dFhigh > 0)
							{
								// The band centre is the mean of the two edges. Its distance from
								// the nominal passes within 0.5% above 100 kHz (1425 Hz at 285000)
								// and within 500 Hz otherwise.
								double dFsr = (dFhigh + dFlow) / 2;
								Param7 = dFsr.ToString();
								double dFotkl = Math.Abs(dFsr - dFprm);
								Param8 = dFotkl.ToString();
								if (dFprm > 100000)
									Param9 = dFotkl > 0.005 * dFprm ? "не в допуске" : "в допуске";
								else
									Param9 = dFotkl > 500 ? "не в допуске" : "в допуске";
							}

							dUpred = -9999;
							dFpred = -9999;

							double dFnorm_Low, dFnorm_High;
							// Edges for the out-of-band check: ±3000 Hz at or below 100 kHz, and
							// ±3% above, so 285000 gives 276450..293550.
							if (dFprm <= 100000)
							{
								dFnorm_Low = dFprm - 3000;
								dFnorm_High = dFprm + 3000;
							}
							else
							{
								dFnorm_Low = dFprm * 0.97;
								dFnorm_High = dFprm * 1.03;
							}

							// Walks up from the nominal to the first point past the upper edge.
							// The level there, which reduces to the previous walked point's Y,
							// must not exceed 1% of dUprm.
							for (int n = 0; n < _LineSeries_.Points.Count; n++)
							{
								dX = _LineSeries_.Points[n].X;
								dY = _LineSeries_.Points[n].Y;
								if (n == 0)
								{
									dUpred = dY;
									dFpred = dX;
								}
								else if (!(dX < dFprm))
								{
									if (dX > dFnorm_High)
									{
										double dU_High = (dX - dFpred) * (dUpred - dY) / (dX - dFpred) + dY;
										Param12 = dU_High.ToString();
										Param13 = dU_High > dUprm * 0.01 ? "не в допуске" : "в допуске";
										break;
									}
									dUpred = dY;
									dFpred = dX;
								}
							}

							dUpred = -9999;
							dFpred = -9999;

							// Mirror pass walking down from the top: the first point below the
							// lower edge gives Param10 and its verdict against the same 1% limit.
							for (int n = _LineSeries_.Points.Count - 1; n >= 0; n--)
							{
								dX = _LineSeries_.Points[n].X;
								dY = _LineSeries_.Points[n].Y;
								if (n == _LineSeries_.Points.Count - 1)
								{
									dUpred = dY;
									dFpred = dX;
								}
								else if (!(dX > dFprm))
								{
									if (dX < dFnorm_Low)
									{
										double dU_Low = (dX - dFpred) * (dUpred - dY) / (dX - dFpred) + dY;
										Param10 = dU_Low.ToString();
										Param11 = dU_Low > dUprm * 0.01 ? "не в допуске" : "в допуске";
										break;
									}
									dUpred = dY;
									dFpred = dX;
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public override void SetParam(PVZL_Param_and_Result Data_)
		{
			// The base class fills the parameters first. dFprm then takes the Param14 value and
			// right after that Fprm, and each assignment recomputes the bounds through Set_F.
			base.SetParam(Data_);

			double d;
			if (Param14 != null)
			{
				if (proc.DoubleTryParse(Param14, out d, NumberStyles.Number))
					dFprm = d;
			}
			dFprm = Fprm;
			SetNorma();
			Set_F(false);

			bNumberActiveGraph = 1;
			oxypGraph_AFC.ClearPointsAllGraph();

			SetTitleActiveGraph(bNumberActiveGraph, "хар-ка фильтра");

			double maxY = double.NaN, minY = double.NaN;

			if (Data != null)
			{
				// Points are restored from the data entry whose check number matches NumProverka,
				// and the lowest and highest Y are tracked for the amplitude axis.
				ListParamProverka myData = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
				if (myData != null && myData.CollectionPoints != null)
				{
					for (int i = 0; i < myData.CollectionPoints.Count; i++)
					{
						System.Windows.Point _point = myData.CollectionPoints[i];
						oxypGraph_AFC.AddPointToGraph(bNumberActiveGraph, _point.X, _point.Y);
						if (i == 0)
						{
							maxY = _point.Y;
							minY = _point.Y;
						}
						else
						{
							if (_point.Y > maxY)
							{
								maxY = _point.Y;
							}
							if (_point.Y < minY)
							{
								minY = _point.Y;
							}
						}
					}
				}
			}

			if (null != oxypGraph_AFC.mm.Model.Axes)
			{
				if (oxypGraph_AFC.mm.Model.Axes.Count > 1)
				{
					// With no stored points both limits stay NaN, and OxyPlot then picks the
					// amplitude range itself; the frequency axis always gets NaN.
					oxypGraph_AFC.mm.Model.Axes[0].Maximum = maxY;
					oxypGraph_AFC.mm.Model.Axes[0].Minimum = minY;

					oxypGraph_AFC.mm.Model.Axes[1].Maximum = double.NaN;
					oxypGraph_AFC.mm.Model.Axes[1].Minimum = double.NaN;
				}
			}


			if (oxypGraph_AFC.oxypGraph.ActualModel != null)
			{
				oxypGraph_AFC.oxypGraph.ResetAllAxes();
			}
			oxypGraph_AFC.oxypGraph.RefreshPlot(true);

		}

		private void SetNorma()
		{
		}
		/// <summary>
		/// Set by Do the first time a step passes dFprm and cleared by onStart, so the snap to the
		/// nominal happens once per sweep.
		/// </summary>
		private bool boFindUlf = false;
		private void oxypGraph_AFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
		}

		private void onViewTable(object sender, RoutedEventArgs e)
		{
			// The table view always reports that there is no data.
			proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000);
		}

		private void onPrintGraph(object sender, RoutedEventArgs e)
		{
		}

		private void win_Check_27_Activated(object sender, EventArgs e)
		{
		}
	}
}
