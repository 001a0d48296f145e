/*
 * Runs an oscilloscope-style window for the second ADC channel: it picks the device channel, range
 * and averaging mode, starts and stops acquisition by sending numbered messages through the
 * mediator, and plots the values that come back in ReceiveMsg. Message 180/35 adds a throttled RMS
 * point against elapsed time, while 180/905 clears the plot and draws a whole sample array; a
 * background thread can request a new array every 2.5 seconds. A second pair of worker threads
 * first fills a test signal into arr2 and then runs a block FFT, band shift and decimation over
 * that same array to plot a spectrum. Graph limits, settings and points can be saved to and loaded
 * from XML, exported as PNG, printed or shown as a table. Flags shared between the UI and the
 * workers are volatile, and RequestStopThread stops all three worker threads together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml;
using common_proc;
using DrvRetHF64;
using System.Windows.Controls.Ribbon;
using OxyPlot;
using Proc;
using proc_func_const;
using RetomHF64_HAND.Properties;

namespace RetomHF64_HAND
{
	public partial class Ocsil_IN2_RMS : WindowPribor
	{
		/// <summary>
		/// Averaging mode sent to the device: onAverage sets it to 0 when bAverage is 1 and to 1
		/// otherwise. It travels with StartIn2 and with the 80/1 range message.
		/// </summary>
		public byte iCheckACDC;

		/// <summary>
		/// Passed unchanged as the fourth argument of StartIn2 whenever acquisition starts or the
		/// averaging mode changes.
		/// </summary>
		public byte iCheckInfo;

		public byte iCheckVdB;

		/// <summary>
		/// The backing fields for the pause and the axis limits are static, so every instance of
		/// this window reads and writes the same values.
		/// </summary>
		private static double _dTpause;

		private static double _dXmin;

		private static double _dXmax;

		private static double _dYmin;

		private static double _dYmax;

		/// <summary>
		/// When a flag is true, the matching limit is forced onto its axis; when all four are
		/// false, the plot autoscales through ResetAllAxes.
		/// </summary>
		private bool _cbXmin;

		private bool _cbXmax;

		private bool _cbYmin;

		private bool _cbYmax;

		/// <summary>
		/// Index of the selected sampling-rate entry; onFreqSampl maps it to the divider in
		/// iCountDiv.
		/// </summary>
		private int _iFreqSampl;

		/// <summary>
		/// Range selection: 1 picks the low-range button and 2 the high one; through onPredelU the
		/// setter turns any other value into 2.
		/// </summary>
		private byte _iCheckPredel;

		/// <summary>
		/// Selected device channel. SetTextForPredel handles 0 to 3, and CheckPredel also has a
		/// case for 4.
		/// </summary>
		private int _iCheckPribor;

		/// <summary>
		/// Static like the limits above, so the point count is shared across instances; it is
		/// written to the XML file and read back from it.
		/// </summary>
		private static uint _iCountPoints;

		/// <summary>
		/// Band width measured by OnAnnotation. Unlike most properties here, its setter refreshes
		/// no bound element.
		/// </summary>
		private double _dFpolosa_;

		/// <summary>
		/// View model bound as DataContext: ModelOscil holds the time plot with its axes, series
		/// and marker annotation, and ModelFFT holds the spectrum plot.
		/// </summary>
		private ViewModelOscil_2 mm;

		private bool _boPredel;

		/// <summary>
		/// Test signal written by DoCalcSin and read by DoCalcFFT, so the sine pass must finish
		/// before the FFT has data to work on.
		/// </summary>
		private double[] arr2;

		private Thread ThreadCalcSin;

		/// <summary>
		/// Volatile stop flags polled inside the worker loops; setting one makes its thread leave
		/// at the next check.
		/// </summary>
		private volatile bool boStopCalcSin;

		private Thread ThreadCalcFFT;

		private volatile bool boStopCalcFFT;

		/// <summary>
		/// Static toggles for the two calculations: each flip changes the button caption and
		/// indicator, and either starts a worker or asks it to stop.
		/// </summary>
		public static bool boCalcSin;

		public static bool boCalcFFT;

		/// <summary>
		/// True while acquisition runs; Start_Stop mirrors it into boStart, and onFreqSampl
		/// reconfigures the device only while it is set.
		/// </summary>
		private volatile bool boStart_Stop;

		private volatile bool boStart_StopCircle;

		/// <summary>
		/// Cleared before each data request and set true only after a 905 array has been plotted
		/// and the axes refreshed.
		/// </summary>
		private volatile bool boCircleReady;

		private Thread ThreadCircleOscil;

		private volatile bool boStopCircleOscil;

		/// <summary>
		/// Set only once the cyclic thread is confirmed alive; DoCircleOscil idles in 100 ms sleeps
		/// while it is false.
		/// </summary>
		private volatile bool boStartCircleOscil;

		/// <summary>
		/// Averaging selection, 0 for off and 1 for on; the bAverage setter forces any other value
		/// to 1.
		/// </summary>
		private byte _boAverage;

		/// <summary>
		/// Minimum number of seconds between RMS points. ReceiveMsg 180/35 adds a point only when
		/// more than this has passed since the previous one, so 1.0 gives at most about one point
		/// per second.
		/// </summary>
		public double dTpause
		{
			get
			{
				return _dTpause;
			}
			set
			{
				_dTpause = value;
				UpdateDataFrameworkElement(A1);
			}
		}

		public double dXmin
		{
			get
			{
				return _dXmin;
			}
			set
			{
				_dXmin = value;
				UpdateDataFrameworkElement(minX);
			}
		}

		public double dXmax
		{
			get
			{
				return _dXmax;
			}
			set
			{
				_dXmax = value;
				UpdateDataFrameworkElement(maxX);
			}
		}

		public double dYmin
		{
			get
			{
				return _dYmin;
			}
			set
			{
				_dYmin = value;
				UpdateDataFrameworkElement(minY);
			}
		}

		public double dYmax
		{
			get
			{
				return _dYmax;
			}
			set
			{
				_dYmax = value;
				UpdateDataFrameworkElement(maxY);
			}
		}

		public bool cbXmin
		{
			get
			{
				return _cbXmin;
			}
			set
			{
				_cbXmin = value;
				UpdateDataFrameworkElement(cb_minX);
			}
		}

		public bool cbXmax
		{
			get
			{
				return _cbXmax;
			}
			set
			{
				_cbXmax = value;
				UpdateDataFrameworkElement(cb_maxX);
			}
		}

		public bool cbYmin
		{
			get
			{
				return _cbYmin;
			}
			set
			{
				_cbYmin = value;
				UpdateDataFrameworkElement(cb_minY);
			}
		}

		public bool cbYmax
		{
			get
			{
				return _cbYmax;
			}
			set
			{
				_cbYmax = value;
				UpdateDataFrameworkElement(cb_maxY);
			}
		}

		public int iFreqSampl
		{
			get
			{
				return _iFreqSampl;
			}
			set
			{
				_iFreqSampl = value;
				UpdateDataFrameworkElement(cbFreqSampl);
			}
		}

		/// <summary>
		/// Each write reruns onPredelU, which syncs the two range buttons and may write the value
		/// back as 2.
		/// </summary>
		public byte iCheckPredel
		{
			get
			{
				return _iCheckPredel;
			}
			set
			{
				_iCheckPredel = value;
				onPredelU();
			}
		}

		public int iCheckPribor
		{
			get
			{
				return _iCheckPribor;
			}
			set
			{
				_iCheckPribor = value;
				UpdateDataFrameworkElement(cbPribors);
			}
		}

		/// <summary>
		/// Sample divider: the 905 handler places sample n at n·iCountDiv/50000 seconds, so 20
		/// gives 0.4 ms per sample.
		/// </summary>
		public static int iCountDiv { get; set; }

		public uint iCountPoints
		{
			get
			{
				return _iCountPoints;
			}
			set
			{
				_iCountPoints = value;
				UpdateDataFrameworkElement(F1);
			}
		}

		/// <summary>
		/// Written by OnAnnotation as the X distance between the outermost crossings of the curve
		/// with the marker, or double.MinValue when there are fewer than two crossings.
		/// </summary>
		public double dFpolosa
		{
			get
			{
				return _dFpolosa_;
			}
			set
			{
				_dFpolosa_ = value;
			}
		}

		/// <summary>
		/// Copies the view model's dddd value into dFpolosa each time the subscribed event fires.
		/// </summary>
		private void OnPolosa(object sender, EventArgs e)
		{
			if (mm != null)
			{
				dFpolosa = mm.dddd;
			}
		}

		/// <summary>
		/// Measures the width between the outermost points where the plotted curve crosses the
		/// horizontal marker line. Any exception inside is swallowed, leaving dFpolosa unchanged.
		/// </summary>
		private void OnAnnotation(object sender, EventArgs e)
		{
			if (mm == null || mm.ModelOscil == null || mm.ModelOscil.Series == null || mm.ModelOscil.Series.Count <= 0)
			{
				return;
			}
			try
			{
				LineSeries lineSeries = (LineSeries)mm.ModelOscil.Series[0];
				// Picks the first series that has points and a non-empty title; if none qualifies,
				// the loop ends on the last series.
				foreach (Series item in mm.ModelOscil.Series)
				{
					lineSeries = (LineSeries)item;
					if (lineSeries.Points.Count > 0 && lineSeries.Title != string.Empty)
					{
						break;
					}
				}
				if (lineSeries.Points.Count <= 0 || mm.ModelOscil.Axes.Count <= 1)
				{
					return;
				}
				// Data coordinates are carried in ScreenPoint so proc.Crossing can take them; prev
				// holds the start of the current segment.
				ScreenPoint prev = new ScreenPoint(lineSeries.Points[0].X, lineSeries.Points[0].Y);
				if (mm.ModelOscil.Annotations == null || mm.ModelOscil.Annotations.Count <= 0)
				{
					return;
				}
				// The marker is treated as a segment across the visible range of axis 1 at the
				// marker's Y.
				ScreenPoint p = new ScreenPoint(mm.ModelOscil.Axes[1].ActualMinimum, ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y);
				ScreenPoint p2 = new ScreenPoint(mm.ModelOscil.Axes[1].ActualMaximum, ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y);
				List<ScreenPoint> list = new List<ScreenPoint>();
				// Each consecutive pair of curve points forms a segment, and every segment for
				// which proc.Crossing returns true contributes its out point in curve order.
				for (int i = 1; i < lineSeries.Points.Count; i++)
				{
					ScreenPoint prev2 = new ScreenPoint(lineSeries.Points[i].X, lineSeries.Points[i].Y);
					if (proc.Crossing(prev, prev2, p, p2, out var crossing))
					{
						list.Add(crossing);
					}
					prev = prev2;
				}
				// Example: crossings at X = 98, 99.5 and 102 give a width of 102 − 98 = 4; a
				// single crossing or none stores double.MinValue.
				if (list.Count > 1)
				{
					dFpolosa = list[list.Count - 1].X - list[0].X;
				}
				else
				{
					dFpolosa = double.MinValue;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Logs the marker text after the line is moved and marks the mouse event handled so later
		/// handlers skip it.
		/// </summary>
		private void OnMoveLine(object sender, OxyMouseEventArgs e)
		{
			if (mm.ModelOscil.Annotations != null && mm.ModelOscil.Annotations.Count > 0)
			{
				Console.WriteLine("Позиция Y =  " + mm.ModelOscil.Annotations[0].Text);
			}
			e.Handled = true;
		}

		/// <summary>
		/// Sets the window title and the range captions for each channel. Only channels 0 and 2
		/// show and enable the range buttons; 1 and 3 hide and disable them, and other values
		/// change nothing.
		/// </summary>
		private void SetTextForPredel(int iPredel, int iPribor)
		{
			if (winOscil_ADC2_RMS == null || LoPredel == null || HiPredel == null)
			{
				return;
			}
			switch (iPribor)
			{
			case 0:
				winOscil_ADC2_RMS.Title = "Осциллограмма напряжение Uнч";
				LoPredel.IsEnabled = (HiPredel.IsEnabled = true);
				LoPredel.Visibility = (HiPredel.Visibility = Visibility.Visible);
				LoPredel.Content = "3 В";
				HiPredel.Content = "300 В";
				break;
			case 2:
				winOscil_ADC2_RMS.Title = "Осциллограмма ток Iвч";
				LoPredel.IsEnabled = (HiPredel.IsEnabled = true);
				LoPredel.Visibility = (HiPredel.Visibility = Visibility.Visible);
				LoPredel.Content = "100 мА";
				HiPredel.Content = "1 А";
				break;
			case 1:
				winOscil_ADC2_RMS.Title = "Осциллограмма ток Iнч";
				LoPredel.IsEnabled = (HiPredel.IsEnabled = false);
				LoPredel.Visibility = (HiPredel.Visibility = Visibility.Hidden);
				LoPredel.Content = "100 мА";
				HiPredel.Content = "1 А";
				break;
			case 3:
				winOscil_ADC2_RMS.Title = "Осциллограмма напряжение Uвч";
				LoPredel.IsEnabled = (HiPredel.IsEnabled = false);
				LoPredel.Visibility = (HiPredel.Visibility = Visibility.Hidden);
				LoPredel.Content = "1 В";
				HiPredel.Content = "100 В";
				break;
			}
		}

		/// <summary>
		/// Refreshes the title and range captions from the current channel and range once
		/// construction is done.
		/// </summary>
		protected void InitComponent()
		{
			SetTextForPredel(iCheckPredel, iCheckPribor);
		}

		/// <summary>
		/// Defaults are assigned before InitializeComponent, so setters such as iCheckPredel and
		/// bAverage run before the XAML elements exist; this is why onPredelU and onAverage guard
		/// against a null window element. The view model is bound next, and the mediator
		/// subscription follows.
		/// </summary>
		public Ocsil_IN2_RMS(GroupMediator Mediator = null, object drv_ = null)
		{
			startTime_GetRMS_Tek = DateTime.Now;
			startTime_GetRMS = DateTime.Now;
			// Buffer sizes for the test calculations: countBase is 2^16, countMaxEl_1 is 2^21, and
			// countMaxEl_2, the length of arr2, is 2^22.
			countBase = 65536;
			countMaxEl_1 = 2097152;
			countMaxEl_2 = 4194304;
			Ci = CultureInfo.InvariantCulture;
			drv = drv_;
			iCheckPredel = 2;
			bAverage = 1;
			dTpause = 1.0;
			iFreqSampl = 0;
			iCountDiv = 20;
			iCountPoints = 1024u;
			dXmin = 100000.0;
			dXmax = 110000.0;
			dXmin = 0.0;
			dXmax = 512.0;
			dYmin = -4096.0;
			dYmax = 4096.0;
			dA1 = 2.0;
			dA2 = 20.0;
			dF1 = 100000.0;
			dF2 = 105000.0;
			dFc = 100000.0;
			InitializeComponent();
			// The debug flag reaches the view model as 1 or 0; boDebug also turns on the extra
			// averaging curves in the 905 handler.
			base.DataContext = (mm = new ViewModelOscil_2((uint)(base.boDebug() ? 1 : 0)));
			// sample_rate is multiplied by 1000 wherever it meets dF1, dF2 or dFc, so 2500 becomes
			// 2,500,000 samples per second when those frequencies are in hertz.
			sample_rate = 2500.0;
			mediator = Mediator;
			if (mediator != null)
			{
				// ReceiveMsg gets mediator traffic only when a mediator was supplied.
				mediator.SignOnMsg(ReceiveMsg);
			}
			InitComponent();
		}

		private DateTime startTime_GetRMS_Tek;

		private DateTime startTime_GetRMS;

		private int countBase, countMaxEl_1, countMaxEl_2;

		private readonly CultureInfo Ci;

		/// <summary>
		/// Flag telling whether the extra range is available for the current channel; it raises
		/// change notification for bindings.
		/// </summary>
		public bool boPredel
		{
			get
			{
				return _boPredel;
			}
			set
			{
				_boPredel = value;
				NotifyPropertyChanged("boPredel");
			}
		}

		/// <summary>
		/// Queries the driver's range checks on the calling thread, then applies the result for the
		/// selected channel on the dispatcher, because boPredel and iCheckPredel feed bound
		/// controls.
		/// </summary>
		private void CheckPredel()
		{
			bool ADC1_3Predel = false;
			bool ADC2_3Predel_Uнч = false;
			bool ADC2_2Predel_Uвч = false;
			// Without a driver all three checks stay false, so boPredel ends up false and a range
			// of 3 falls back to 2.
			if (drv != null)
			{
				// drv must be a CDrvRetom; the explicit cast throws for any other object.
				RetomInformation b = ((CDrvRetom)drv).GetRI();
				RetomHF64_Parameters retomHF64_Parameters = ((CDrvRetom)drv)._RetomHF64_Parameters_;
				if (retomHF64_Parameters != null)
				{
					ADC1_3Predel = retomHF64_Parameters.ChecADC1_3Predel(b);
					ADC2_3Predel_Uнч = retomHF64_Parameters.ChecADC2_3Predel_Uнч(b);
					ADC2_2Predel_Uвч = retomHF64_Parameters.ChecADC2_2Predel_Uвч(b);
				}
			}
			base.Dispatcher.Invoke((Action)delegate
			{
				// Channel 4 and any unlisted channel keep the ADC1 result; channels 1 and 2 are
				// always set to false.
				boPredel = ADC1_3Predel;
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
				// A range of 3 is kept only while the extra range is available.
				if (!boPredel && iCheckPredel == 3)
				{
					iCheckPredel = 2;
				}
			});
		}

		/// <summary>
		/// Base handling runs first. Message 10001/100 rechecks the ranges, and for message 180 the
		/// command selects among an RMS point (35), a request answered with 80/49 (50) and a full
		/// sample array (905).
		/// </summary>
		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			// The type code of the first parameter decides how an RMS value is decoded; a null
			// parameter gives Empty.
			TypeCode typeCode = ((oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType()));
			if (message == 10001 && command == 100)
			{
				CheckPredel();
			}
			if (message != 180)
			{
				return;
			}
			switch (command)
			{
			case 35L:
			{
				// Hidden windows ignore RMS updates, and the time since the last plotted point
				// enforces the dTpause spacing.
				if (!base.IsVisible)
				{
					break;
				}
				TimeSpan timeSpan = DateTime.Now - startTime_GetRMS_Tek;
				// runTime_All is measured from startTime_GetRMS and becomes the X coordinate in
				// seconds.
				TimeSpan runTime_All = DateTime.Now - startTime_GetRMS;
				if (!(timeSpan.TotalMilliseconds / 1000.0 > dTpause))
				{
					break;
				}
				// A UInt64 value is divided by Constants.DIV_RMS_ADC2 and square-rooted, and a
				// Double is used as is; any other type leaves the initial −101234 in dU, which is
				// then plotted.
				double dU = -101234.0;
				if (oParam1 != null)
				{
					if (typeCode == TypeCode.UInt64)
					{
						ulong rawValue = (ulong)oParam1;
						dU = Math.Sqrt(rawValue / Constants.DIV_RMS_ADC2);
					}
					if (typeCode == TypeCode.Double)
					{
						dU = (double)oParam1;
					}
				}
				// Plotting and axis changes run on the dispatcher, and the pause timer restarts
				// only after the point has been added.
				base.Dispatcher.Invoke((Action)delegate
				{
					AddPointToOscil(runTime_All.TotalMilliseconds / 1000.0, dU);
					startTime_GetRMS_Tek = DateTime.Now;
					// Axis 0 is the value axis and axis 1 the time axis. NaN clears fixed limits,
					// and the time axis starts at 0 before the user limits are reapplied.
					if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
					{
						mm.ModelOscil.Axes[0].Maximum = double.NaN;
						mm.ModelOscil.Axes[0].Minimum = double.NaN;
						mm.ModelOscil.Axes[1].Maximum = double.NaN;
						mm.ModelOscil.Axes[1].Minimum = 0.0;
					}
					// With no limit checkbox set, the plot autoscales; otherwise each checked
					// limit is applied on its own. For example, checking only cbYmax caps the
					// value axis at dYmax while the other limits stay automatic.
					if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
					{
						oxypGraphOscil.ResetAllAxes();
					}
					else if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
					{
						if (cbYmax)
						{
							mm.ModelOscil.Axes[0].Maximum = dYmax;
						}
						if (cbYmin)
						{
							mm.ModelOscil.Axes[0].Minimum = dYmin;
						}
						if (cbXmax)
						{
							mm.ModelOscil.Axes[1].Maximum = dXmax;
						}
						if (cbXmin)
						{
							mm.ModelOscil.Axes[1].Minimum = dXmin;
						}
					}
					oxypGraphOscil.RefreshPlot(invalidate: true);
				});
				break;
			}
			case 50L:
				// While the window is visible, clears boCircleReady and answers with message
				// 80/49.
				if (!base.IsVisible)
				{
					break;
				}
				boCircleReady = false;
				SendMsg(80L, 49L);
				break;
			case 905L:
				// Every series is cleared first. An Object-typed parameter must be a double[] for
				// the cast to succeed.
				if (base.IsVisible && oParam1 != null)
				{
					ClearPointsOscil();
					if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
					{
						double[] Arr = (double[])oParam1;
						base.Dispatcher.Invoke((Action)delegate
						{
							// In debug mode, series 0 gets the raw samples and series 1 to 3 get
							// running averages over the last 4, 8 and 2 samples; entry 0 stands
							// for the raw series.
							byte[] averageWindows = new byte[4] { 0, 4, 8, 2 };
							double[] sumSquares = new double[4];
							double[] sumAbs = new double[4];
							uint[] counts = new uint[4];
							for (int index = 0; index < Arr.Length; index++)
							{
								double value = Arr[index];
								// Plotting stops at the first sample whose magnitude exceeds 5000,
								// so the rest of the array is left out.
								if (Math.Abs(value) > 5000.0)
								{
									break;
								}
								// Example: with iCountDiv = 20, sample 10 sits at 10·20/50000 =
								// 0.004 s.
								double time = (double)(index * iCountDiv) / 50000.0;
								AddPointToOscil(time, value);
								if (base.boDebug())
								{
									sumSquares[0] += value * value;
									counts[0]++;
									for (int i = 1; i < averageWindows.Length; i++)
									{
										if (index >= averageWindows[i])
										{
											Queue<double> queue = new Queue<double>();
											for (int j = index - averageWindows[i] + 1; j <= index; j++)
											{
												queue.Enqueue(Arr[j]);
											}
											double average = ((queue.Count == 0) ? 0.0 : queue.Average());
											sumSquares[i] += average * average;
											counts[i]++;
											AddPointToOscil_(time, average, i);
										}
									}
									// The same windows are repeated over absolute values, and
									// those averages are added to the same series as the plain
									// averages.
									sumAbs[0] += Math.Abs(value);
									for (int k = 1; k < averageWindows.Length; k++)
									{
										if (index >= averageWindows[k])
										{
											Queue<double> queueAbs = new Queue<double>();
											for (int l = index - averageWindows[k] + 1; l <= index; l++)
											{
												queueAbs.Enqueue(Math.Abs(Arr[l]));
											}
											double averageAbs = ((queueAbs.Count == 0) ? 0.0 : queueAbs.Average());
											sumAbs[k] += Math.Abs(averageAbs);
											counts[k]++;
											AddPointToOscil_(time, averageAbs, k);
										}
									}
								}
							}
							// After the loop, each window's sums become an RMS and a mean absolute
							// value, and both go into that series' title.
							if (base.boDebug())
							{
								for (int m = 0; m < averageWindows.Length; m++)
								{
									sumSquares[m] = Math.Sqrt(sumSquares[m] / (double)counts[m]);
									sumAbs[m] = sumAbs[m] / (double)counts[m];
									if (AssertOscil_(m))
									{
										((LineSeries)mm.ModelOscil.Series[m]).Title = string.Format("точек усреднения {0}, \n RMS={1}, \n СВ={2}", averageWindows[m], sumSquares[m], sumAbs[m]);
									}
								}
							}
							// Axes are reset and the limits applied under the same rules as for
							// RMS points; boCircleReady then marks the array as on screen.
							if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
							{
								mm.ModelOscil.Axes[0].Maximum = double.NaN;
								mm.ModelOscil.Axes[0].Minimum = double.NaN;
								mm.ModelOscil.Axes[1].Maximum = double.NaN;
								mm.ModelOscil.Axes[1].Minimum = 0.0;
							}
							if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
							{
								oxypGraphOscil.ResetAllAxes();
							}
							else if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
							{
								if (cbYmax)
								{
									mm.ModelOscil.Axes[0].Maximum = dYmax;
								}
								if (cbYmin)
								{
									mm.ModelOscil.Axes[0].Minimum = dYmin;
								}
								if (cbXmax)
								{
									mm.ModelOscil.Axes[1].Maximum = dXmax;
								}
								if (cbXmin)
								{
									mm.ModelOscil.Axes[1].Minimum = dXmin;
								}
							}
							oxypGraphOscil.RefreshPlot(invalidate: true);
							boCircleReady = true;
						});
					}
				}
				break;
			}
		}

		/// <summary>
		/// Checks only series 0, which holds the raw curve.
		/// </summary>
		public bool AssertOscil()
		{
			if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Series != null && mm.ModelOscil.Series[0] != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Appends to series 0 and returns 0, or returns −1 when the plot is not ready.
		/// </summary>
		public int AddPointToOscil(double X, double Y)
		{
			if (AssertOscil())
			{
				((LineSeries)mm.ModelOscil.Series[0]).Points.Add(new DataPoint(X, Y));
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Clears every series, not only series 0, but only when series 0 passes AssertOscil.
		/// </summary>
		public int ClearPointsOscil()
		{
			if (AssertOscil())
			{
				ClearPointsOscilAll();
				return 0;
			}
			return -1;
		}

		public int ClearPointsOscilAll()
		{
			if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Series != null)
			{
				for (int i = 0; i < mm.ModelOscil.Series.Count; i++)
				{
					ClearPointsOscil_(i);
				}
			}
			return 0;
		}

		/// <summary>
		/// Index-checked variant used by the averaging curves and by the file loader.
		/// </summary>
		public bool AssertOscil_(int i)
		{
			if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Series != null && mm.ModelOscil.Series.Count > i && mm.ModelOscil.Series[i] != null)
			{
				return true;
			}
			return false;
		}

		public int AddPointToOscil_(double X, double Y, int i)
		{
			if (AssertOscil_(i))
			{
				((LineSeries)mm.ModelOscil.Series[i]).Points.Add(new DataPoint(X, Y));
				return 0;
			}
			return -1;
		}

		public int ClearPointsOscil_(int i)
		{
			if (AssertOscil_(i))
			{
				((LineSeries)mm.ModelOscil.Series[i]).Points.Clear();
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// iNumGraph is one-based: graph 1 writes to series 0.
		/// </summary>
		public int AddPointToFFT(int iNumGraph, double F, double A)
		{
			if (AssertFFT(iNumGraph - 1))
			{
				((LineSeries)mm.ModelFFT.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Returns 0 if at least one series was cleared, otherwise −1.
		/// </summary>
		public int ClearPointsFFT()
		{
			int result = -1;
			for (int i = 0; i < mm.ModelFFT.Series.Count; i++)
			{
				if (AssertFFT(i))
				{
					((LineSeries)mm.ModelFFT.Series[i]).Points.Clear();
					result = 0;
				}
			}
			return result;
		}

		public bool AssertFFT(int iSeries)
		{
			if (mm != null && mm.ModelFFT != null && mm.ModelFFT.Series != null && mm.ModelFFT.Series.Count >= iSeries && mm.ModelFFT.Series[iSeries] != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Static generator settings: dA1/dF1 and dA2/dF2 define the two test tones, and dFc is the
		/// centre of the band that DoCalcFFT keeps.
		/// </summary>
		public static double dA1 { get; set; }

		public static double dF1 { get; set; }

		public static double dA2 { get; set; }

		public static double dF2 { get; set; }

		public static double dFc { get; set; }

		public static double sample_rate { get; set; }

		/// <summary>
		/// Worker body: it rounds the buffer sizes through proc.Make2inX and fills arr2 with two
		/// sines plus noise. It reports progress at 25, 50 and 75 percent, and on a normal finish
		/// calls CalcSin to flip the toggle back.
		/// </summary>
		public void DoCalcSin()
		{
			countMaxEl_1 = proc.Make2inX(countMaxEl_1);
			countMaxEl_2 = proc.Make2inX(countMaxEl_2);
			countBase = proc.Make2inX(countBase);
			arr2 = new double[countMaxEl_2];
			// Settings are copied into locals, so changes made while the loop runs do not affect
			// this pass.
			double amplitude1 = dA1;
			double amplitude2 = dA2;
			double freq1 = dF1;
			double freq2 = dF2;
			Random random = new Random();
			// Status text reaches the UI through BeginInvoke; st2 is a separate captured variable,
			// so later writes to st cannot change the queued message.
			string st = "Начинаем заполнять массив синусом";
			string st2 = st;
			base.Dispatcher.BeginInvoke((Action)delegate
			{
				SendMsg(10001L, 1L, st2);
			});
			DateTime now = DateTime.Now;
			string st5 = null;
			st = null;
			for (int i = 0; i < countMaxEl_2; i++)
			{
				if (boStopCalcSin)
				{
					break;
				}
				// Noise is a random sign times a value in [0, 0.1), so its magnitude stays below
				// 0.1.
				double noise = (double)((random.NextDouble() > 0.5) ? 1 : (-1)) * (random.NextDouble() / 10.0);
				double dTima = (DateTime.Now - now).TotalSeconds;
				// Sample i lies at i/(sample_rate·1000) seconds; with 2500 and dF1 = 100000, one
				// period of the first tone spans 25 samples.
				arr2[i] = amplitude1 * Math.Sin(2.0 * Math.PI * freq1 * ((double)i / (sample_rate * 1000.0))) + amplitude2 * Math.Sin(2.0 * Math.PI * freq2 * ((double)i / (sample_rate * 1000.0))) + noise;
				// Example: with 4194304 samples, the 25% note fires at i = 1048576.
				if (i == countMaxEl_2 / 4)
				{
					st = string.Format("Заполнили на 25%, за {0} сек", dTima);
				}
				if (i == countMaxEl_2 / 2)
				{
					st = string.Format("Заполнили на 50%, за {0} сек", dTima);
				}
				if (i == countMaxEl_2 / 4 * 3)
				{
					st = string.Format("Заполнили на 75%, за {0} сек", dTima);
				}
				if (st != null)
				{
					st5 = st;
					base.Dispatcher.BeginInvoke((Action)delegate
					{
						SendMsg(10001L, 1L, st5);
					});
					st = null;
				}
			}
			// A stop request skips the final CalcSin call and reports the interruption instead.
			if (boStopCalcSin)
			{
				st = "Прервали расчёт";
			}
			else
			{
				double totalSeconds = (DateTime.Now - now).TotalSeconds;
				st = string.Format("Заполнили массив, за {0} сек", totalSeconds);
			}
			base.Dispatcher.BeginInvoke((Action)delegate
			{
				SendMsg(10001L, 1L, st);
			});
			if (!boStopCalcSin)
			{
				CalcSin();
			}
		}

		/// <summary>
		/// Toggle: turning on clears both plots and starts DoCalcSin on a new thread; turning off
		/// sets the stop flag and waits up to 100 ms for that thread.
		/// </summary>
		private void CalcSin()
		{
			boCalcSin = !boCalcSin;
			base.Dispatcher.Invoke((Action)delegate
			{
				btRecalcSin.Content = (boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды");
				indFind_SIN.IsFlashed = boCalcSin;
			});
			if (boCalcSin)
			{
				ClearPointsFFT();
				ClearPointsOscil();
				boStopCalcSin = false;
				ThreadCalcSin = new Thread(DoCalcSin);
				ThreadCalcSin.Start();
			}
			else
			{
				boStopCalcSin = true;
				if (ThreadCalcSin != null)
				{
					ThreadCalcSin.Join(100);
				}
			}
		}

		/// <summary>
		/// Worker body: it cuts arr2 into 65536-sample blocks, transforms each one, moves the bins
		/// around dFc to the start of the spectrum and inverse transforms. It then stitches the
		/// blocks, keeps every n-th sample, runs a final FFT and plots the bins inside dFc ± 16384
		/// in dB on spectrum graph 1.
		/// </summary>
		public void DoCalcFFT()
		{
			string st = "Начинаем расчитывать FFT";
			string st2 = st;
			base.Dispatcher.BeginInvoke((Action)delegate
			{
				SendMsg(10001L, 1L, st2);
			});
			DateTime now = DateTime.Now;
			DateTime now2 = now;
			DateTime now3 = now;
			TimeSpan timeSpan = DateTime.Now - now3;
			int blockSize = 65536;
			// Without arr2, countIn is 0 and countNeed is 1, so only the error message is sent;
			// the same happens whenever proc.Make2inX returns more than the array length.
			int countIn = (arr2 == null) ? 0 : arr2.Length;
			int countNeed = (arr2 == null) ? 1 : proc.Make2inX(countIn);
			if (countNeed > countIn)
			{
				st = $"Ошибочка пришло {countIn}, а надо {countNeed} выборок";
				string st3 = st;
				base.Dispatcher.BeginInvoke((Action)delegate
				{
					SendMsg(10001L, 1L, st3);
				});
			}
			else
			{
				st = $"Пришло {countIn} выборок для обработки";
				string st4 = st;
				base.Dispatcher.BeginInvoke((Action)delegate
				{
					SendMsg(10001L, 1L, st4);
				});
				if (!boStopCalcFFT)
				{
					st = "Начинаем обработку";
					string st5 = st;
					base.Dispatcher.BeginInvoke((Action)delegate
					{
						SendMsg(10001L, 1L, st5);
					});
					Complex[] filtered = new Complex[arr2.Length];
					// Example: 4194304 samples in blocks of 65536 give 64 blocks.
					int blockCount = countIn / blockSize;
					// The band edges dFc ± blockSize/4 are turned into bin numbers. With dFc =
					// 100000 and 2.5e6 samples/s, 65536·83616/2.5e6 gives bin 2191 and
					// 65536·116384/2.5e6 gives bin 3050.
					int indexLow = (int)((double)blockSize * ((dFc - (double)(blockSize / 4)) / (sample_rate * 1000.0)));
					int indexCenter = (int)((double)blockSize * (dFc / sample_rate));
					int indexHigh = (int)((double)blockSize * ((dFc + (double)(blockSize / 4)) / (sample_rate * 1000.0)));
					for (int i = 0; i < blockCount; i++)
					{
						now3 = DateTime.Now;
						if (boStopCalcFFT)
						{
							break;
						}
						st = $"Цикл {i + 1} из {blockCount}";
						string st6 = st;
						base.Dispatcher.BeginInvoke((Action)delegate
						{
							SendMsg(10001L, 1L, st6);
						});
						// Copy errors are swallowed, so a block that fails to copy stays all zeros
						// and is still transformed.
						double[] block = new double[blockSize];
						try
						{
							Array.Copy(arr2, i * blockSize, block, 0, blockSize);
						}
						catch (ArgumentNullException)
						{
						}
						catch (RankException)
						{
						}
						catch (ArrayTypeMismatchException)
						{
						}
						catch (InvalidCastException)
						{
						}
						catch (ArgumentOutOfRangeException)
						{
						}
						catch (ArgumentException)
						{
						}
						if (boStopCalcFFT)
						{
							break;
						}
						now2 = DateTime.Now;
						Complex[] spectrum = Fourier.FFT(block);
						timeSpan = DateTime.Now - now2;
						st = string.Format("Сделали {0} точечное БПФ за {1} сек", blockSize, timeSpan.TotalSeconds);
						string st7 = st;
						base.Dispatcher.BeginInvoke((Action)delegate
						{
							SendMsg(10001L, 1L, st7);
						});
						if (boStopCalcFFT)
						{
							break;
						}
						Complex[] shifted = new Complex[spectrum.Length];
						st = string.Format("Сделали сдвиг вниз  {0}-{1}-{2}", indexLow, indexCenter, indexHigh);
						string st8 = st;
						base.Dispatcher.BeginInvoke((Action)delegate
						{
							SendMsg(10001L, 1L, st8);
						});
						// Bins indexLow..indexHigh−1 are moved to positions 1 onward, shifting the
						// band down in frequency; with the example edges, 859 bins are copied and
						// all others stay zero.
						Array.Copy(spectrum, indexLow, shifted, 1, indexHigh - indexLow);
						now2 = DateTime.Now;
						Complex[] restored = Fourier.IFFT(shifted);
						if (boStopCalcFFT)
						{
							break;
						}
						// Each value is divided by the block length, which scales the inverse
						// transform by 1/N.
						for (int j = 0; j < restored.Length; j++)
						{
							if (boStopCalcFFT)
							{
								break;
							}
							restored[j].Re /= restored.Length;
							restored[j].Im /= restored.Length;
						}
						if (boStopCalcFFT)
						{
							break;
						}
						timeSpan = DateTime.Now - now2;
						st = string.Format("Сделали {0} точечное ОБПФ за {1} сек", blockSize, timeSpan.TotalSeconds);
						string st9 = st;
						base.Dispatcher.BeginInvoke((Action)delegate
						{
							SendMsg(10001L, 1L, st9);
						});
						try
						{
							// Each block's result goes to the same offset in filtered that its
							// input had in arr2.
							restored.CopyTo(filtered, i * blockSize);
							if (boStopCalcFFT)
							{
								break;
							}
						}
						catch (ArgumentNullException)
						{
						}
						catch (ArgumentOutOfRangeException)
						{
						}
						catch (ArgumentException)
						{
						}
						catch (ArrayTypeMismatchException)
						{
						}
						catch (RankException)
						{
						}
						catch (InvalidCastException)
						{
						}
						timeSpan = DateTime.Now - now3;
						st = string.Format("Цикл {0} из {1} закончен за {2} mсек", i + 1, blockCount, timeSpan.TotalMilliseconds);
						string st10 = st;
						base.Dispatcher.BeginInvoke((Action)delegate
						{
							SendMsg(10001L, 1L, st10);
						});
					}
					// Decimation keeps every (blockCount/4)-th sample: with 64 blocks that is
					// every 16th of 4194304, which exactly fills the 262144 slots of decimated.
					int decimation = 4;
					Complex[] decimated = new Complex[blockSize * decimation];
					int decimatedIndex = 0;
					for (int k = 0; k < filtered.Length; k += blockCount / decimation)
					{
						decimated[decimatedIndex] = filtered[k];
						decimatedIndex++;
					}
					if (!boStopCalcFFT)
					{
						st = "Проредили выборки, делаем БПФ полученого массива";
						string st11 = st;
						base.Dispatcher.BeginInvoke((Action)delegate
						{
							SendMsg(10001L, 1L, st11);
						});
						if (!boStopCalcFFT)
						{
							now2 = DateTime.Now;
							Complex[] finalSpectrum = Fourier.FFT(decimated);
							timeSpan = DateTime.Now - now2;
							int halfLength = decimated.Length / 2;
							st = $"Сделали окончательное {halfLength} точечное БПФ за {timeSpan.TotalSeconds} сек";
							string st12 = st;
							base.Dispatcher.BeginInvoke((Action)delegate
							{
								SendMsg(10001L, 1L, st12);
							});
							// freqOffset is added back to each bin frequency; with indexLow = 2191
							// and halfLength = 131072, it is 2.5e6·2190/131072 ≈ 41771.
							double freqOffset = sample_rate * 1000.0 * (double)(indexLow - 1) / (double)halfLength;
							for (int l = 0; l < finalSpectrum.Length / 2; l++)
							{
								// Amplitude is 2·|X|/N; bins below 0.005 are skipped, and levelDb
								// is 20·log10 of the amplitude over the fixed reference.
								double power = finalSpectrum[l].Re * finalSpectrum[l].Re + finalSpectrum[l].Im * finalSpectrum[l].Im;
								double amplitude = 2.0 * Math.Sqrt(power) / (double)finalSpectrum.Length;
								double levelDb = 20.0 * Math.Log10(amplitude.CheckZero() / 0.7745966692414834);
								if (!(amplitude < 0.005))
								{
									// Bin l maps to (sample_rate/blockCount·2000)·l/N, which with
									// 64 blocks is 78125·l/262144 ≈ 0.298·l; freqOffset is then
									// added and the sum multiplied by decimation/2 = 2.
									double freqBin = (double)(sample_rate / (double)blockCount * 1000.0 * 2.0) * (double)l / (double)finalSpectrum.Length;
									double freq = (double)(decimation / 2) * (freqBin + freqOffset);
									// Only frequencies within dFc ± blockSize/4 reach the plot,
									// which is 83616 to 116384 for the defaults; bin 0, at about
									// 2·41771 = 83542, is dropped.
									if (!(freq < dFc - (double)blockSize / 4.0) && !(freq > dFc + (double)blockSize / 4.0))
									{
										AddPointToFFT(1, freq, levelDb);
									}
								}
							}
							timeSpan = DateTime.Now - now3;
							st = string.Format("Запихнули в график данные БПФ за {0} сек", timeSpan.TotalSeconds);
							string st13 = st;
							base.Dispatcher.BeginInvoke((Action)delegate
							{
								SendMsg(10001L, 1L, st13);
							});
						}
					}
				}
			}
			timeSpan = DateTime.Now - now;
			st = string.Format("Расчет FFT закончен за {0} сек", timeSpan.TotalSeconds);
			string st14 = st;
			base.Dispatcher.BeginInvoke((Action)delegate
			{
				SendMsg(10001L, 1L, st14);
			});
			// A normal finish calls CalcFFT, which flips the toggle and caption back.
			if (!boStopCalcFFT)
			{
				CalcFFT();
			}
		}

		private void btReCalcSin_Click(object sender, RoutedEventArgs e)
		{
			CalcSin();
		}

		/// <summary>
		/// Same toggle scheme as CalcSin, except that no plot is cleared before the worker starts.
		/// </summary>
		private void CalcFFT()
		{
			boCalcFFT = !boCalcFFT;
			base.Dispatcher.Invoke((Action)delegate
			{
				btCalcFFT.Content = (boCalcFFT ? "Остановить расчёт" : "Расчёт FFT");
				indFind_FFT.IsFlashed = boCalcFFT;
			});
			if (boCalcFFT)
			{
				boStopCalcFFT = false;
				ThreadCalcFFT = new Thread(DoCalcFFT);
				ThreadCalcFFT.Start();
			}
			else
			{
				boStopCalcFFT = true;
				if (ThreadCalcFFT != null)
				{
					ThreadCalcFFT.Join(100);
				}
			}
		}

		private void btCalcFFT_Click(object sender, RoutedEventArgs e)
		{
			CalcFFT();
		}

		/// <summary>
		/// Clears all series, then autoscales.
		/// </summary>
		private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
		{
			ClearPointsOscilAll();
			___AutoMashtab__Click(null, null);
		}

		/// <summary>
		/// Every axis except the time axis gets limits from its data extents through SetMin_Graph
		/// and SetMax_Graph; the view is reset afterwards.
		/// </summary>
		private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
		{
			if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Axes != null)
			{
				for (int i = 0; i < mm.ModelOscil.Axes.Count; i++)
				{
					if (i != 1)
					{
						mm.ModelOscil.Axes[i].Minimum = mm.ModelOscil.Axes[i].DataMinimum.SetMin_Graph();
						mm.ModelOscil.Axes[i].Maximum = mm.ModelOscil.Axes[i].DataMaximum.SetMax_Graph();
					}
				}
			}
			oxypGraphOscil.ResetAllAxes();
			oxypGraphOscil.RefreshPlot(invalidate: false);
		}

		/// <summary>
		/// Toggles acquisition and mirrors the state into boStart. While running, the single and
		/// cyclic request buttons are enabled and the channel choice and the A1/F1 fields are
		/// locked.
		/// </summary>
		private void Start_Stop(object sender, RoutedEventArgs e)
		{
			boStart = (boStart_Stop = !boStart_Stop);
			___Button___Shot_.IsEnabled = (___Button___AutoShot_.IsEnabled = boStart_Stop);
			cbPribors.IsEnabled = !boStart_Stop;
			A1.IsEnabled = (F1.IsEnabled = !boStart_Stop);
			if (boStart_Stop)
			{
				___Button___Старт_.Content = "Стоп";
				GetDataTimeNumber();
				Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
				{
					SendMsg(10001L, 1L, "АЦП 2 передача длинны выборки");
				});
				// Zero calibration is offered only when the mediator's boMakeZero is set. The
				// prompt has No as its default result and a 10000 ms argument; Yes sends 80/55 and
				// shows a wait notice.
				if (mediator.boMakeZero && MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~10 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, 10000u, showModal: false) == MessageBoxResult.Yes)
				{
					SendMsg(80L, 55L);
					MessageBoxEx.Show("Подождите 10 сек. производится калибровка нуля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, 10000u, true);
				}
				Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
				{
					SendMsg(10001L, 1L, "АЦП 2 СТАРТ накопления");
				});
				// The last StartIn2 argument is 3 when the mediator's boCorrectData is set and 4
				// otherwise.
				byte b = 3;
				if (!mediator.boCorrectData)
				{
					b = 4;
				}
				StartIn2(iCheckPredel, (byte)iCheckPribor, iCheckACDC, iCheckInfo, b);
				SendMsg(80L, 901L);
			}
			else
			{
				___Button___Старт_.Content = "Старт";
				boStopCircleOscil = true;
				Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
				{
					SendMsg(10001L, 1L, "АЦП 2 СТОП накопления и размыкаем вых реле");
				});
				// A running cyclic poll is switched off through AutoShot and its threads are
				// stopped before the stop messages 902 and 2 are sent.
				if (boStartCircleOscil)
				{
					AutoShot(null, null);
					RequestStopThread();
				}
				SendMsg(80L, 902L);
				SendMsg(80L, 2L);
			}
			___Button___Shot_.IsEnabled = (___Button___AutoShot_.IsEnabled = boStart_Stop);
		}

		/// <summary>
		/// Single request: marks the array as not ready and sends 80/48; the 905 handler sets it
		/// ready again after plotting.
		/// </summary>
		private void Shot(object sender, RoutedEventArgs e)
		{
			boCircleReady = false;
			SendMsg(80L, 48L);
		}

		/// <summary>
		/// Toggles cyclic requests, and the Shot button is disabled while cycling. Starting
		/// launches DoCircleOscil and waits up to 5 s for the thread to be alive before sending a
		/// first 80/48. If the thread never comes alive, the flags are reset and AutoShot calls
		/// itself to switch back off.
		/// </summary>
		private void AutoShot(object sender, RoutedEventArgs e)
		{
			___Button___Shot_.IsEnabled = boStart_StopCircle;
			boStart_StopCircle = !boStart_StopCircle;
			if (boStart_StopCircle)
			{
				___Button___AutoShot_.Content = "Стоп цикл";
				GetDataTimeNumber();
				boStopCircleOscil = false;
				ThreadCircleOscil = new Thread(DoCircleOscil);
				ThreadCircleOscil.Start();
				double timeout = 5.0;
				DateTime now = DateTime.Now;
				while (!ThreadCircleOscil.IsAlive)
				{
					if ((DateTime.Now - now).TotalMilliseconds / 1000.0 > timeout)
					{
						MessageBox.Show("Поток циклического опроса не запустился в течении  5 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
						break;
					}
					Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
				}
				if (ThreadCircleOscil.IsAlive)
				{
					boStartCircleOscil = true;
					boCircleReady = false;
					Dispatcher.CurrentDispatcher.Invoke((Action)delegate
					{
						SendMsg(80L, 48L);
					});
					Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
					{
						SendMsg(10001L, 1L, "АЦП 2 циклич.опрос старт");
					});
				}
				else
				{
					boStartCircleOscil = false;
					boStopCircleOscil = true;
					Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
					{
						SendMsg(10001L, 1L, "АЦП 2 циклич.опрос не запустился");
					});
					AutoShot(null, null);
				}
			}
			else
			{
				___Button___AutoShot_.Content = "Старт цикл";
				boCircleReady = false;
				boStartCircleOscil = false;
				boStopCircleOscil = true;
				RequestStopThread();
			}
		}

		/// <summary>
		/// Mirrors iCheckPredel onto the two range buttons. Both are cleared first, then 1 checks
		/// LoPredel, 2 checks HiPredel, and any other value checks HiPredel and writes 2 back,
		/// which runs this method again with 2.
		/// </summary>
		private void onPredelU()
		{
			if (winOscil_ADC2_RMS == null)
			{
				return;
			}
			if (winOscil_ADC2_RMS.LoPredel.IsChecked.HasValue)
			{
				winOscil_ADC2_RMS.LoPredel.IsChecked = false;
			}
			if (winOscil_ADC2_RMS.HiPredel.IsChecked.HasValue)
			{
				winOscil_ADC2_RMS.HiPredel.IsChecked = false;
			}
			switch (iCheckPredel)
			{
			case 1:
				if (winOscil_ADC2_RMS.LoPredel.IsChecked.HasValue)
				{
					winOscil_ADC2_RMS.LoPredel.IsChecked = true;
				}
				break;
			case 2:
				if (winOscil_ADC2_RMS.HiPredel.IsChecked.HasValue)
				{
					winOscil_ADC2_RMS.HiPredel.IsChecked = true;
				}
				break;
			default:
				winOscil_ADC2_RMS.HiPredel.IsChecked = true;
				iCheckPredel = 2;
				break;
			}
		}

		/// <summary>
		/// Keeps the two range buttons mutually exclusive, and falls back to the high range when
		/// both end up unchecked. Captions are then refreshed, and 80/1 sends channel, range and
		/// averaging mode.
		/// </summary>
		private void onPredelU(object sender, RoutedEventArgs e)
		{
			ToggleButton toggleButton = (ToggleButton)sender;
			if (toggleButton != null)
			{
				switch (toggleButton.Name)
				{
				case "LoPredel":
					if (winOscil_ADC2_RMS.LoPredel.IsChecked.HasValue && winOscil_ADC2_RMS.LoPredel.IsChecked.Value)
					{
						iCheckPredel = 1;
						winOscil_ADC2_RMS.HiPredel.IsChecked = false;
					}
					break;
				case "HiPredel":
					if (winOscil_ADC2_RMS.HiPredel.IsChecked.HasValue && winOscil_ADC2_RMS.HiPredel.IsChecked.Value)
					{
						iCheckPredel = 2;
						winOscil_ADC2_RMS.LoPredel.IsChecked = false;
					}
					break;
				}
			}
			if (winOscil_ADC2_RMS.HiPredel.IsChecked.HasValue && winOscil_ADC2_RMS.LoPredel.IsChecked.HasValue && !winOscil_ADC2_RMS.LoPredel.IsChecked.Value && !winOscil_ADC2_RMS.HiPredel.IsChecked.Value)
			{
				// Each assignment reruns onPredelU through the setter; the net result is range 2.
				iCheckPredel = 0;
				iCheckPredel = 2;
				winOscil_ADC2_RMS.HiPredel.IsChecked = true;
			}
			SetTextForPredel(iCheckPredel, iCheckPribor);
			SendMsg(80L, 1L, (byte)iCheckPribor, iCheckPredel, iCheckACDC);
		}

		private void onRin(object sender, SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Cyclic thread: it idles while boStartCircleOscil is false. Once the flag is set, it
		/// invokes Shot each time more than 2.5 s have passed, restarting the timer inside the
		/// invoked delegate.
		/// </summary>
		public void DoCircleOscil()
		{
			double period = 2.5;
			DateTime startTime = DateTime.Now;
			while (!boStopCircleOscil)
			{
				if (!boStartCircleOscil)
				{
					proc.ThreadSleep(100.0);
				}
				else if ((DateTime.Now - startTime).TotalMilliseconds / 1000.0 > period)
				{
					Dispatcher.CurrentDispatcher.Invoke((Action)delegate
					{
						Shot(null, null);
						startTime = DateTime.Now;
					});
				}
			}
		}

		/// <summary>
		/// Stops all three workers. Flags are set first, then each thread gets up to 100 ms to
		/// finish before Abort, and its reference is set to null.
		/// </summary>
		protected void RequestStopThread()
		{
			boStopCircleOscil = true;
			if (ThreadCircleOscil != null)
			{
				ThreadCircleOscil.Join(100);
				ThreadCircleOscil.Abort();
			}
			ThreadCircleOscil = null;
			boStopCalcSin = (boStopCalcFFT = true);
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
		/// Applies the user limits on demand, with the same NaN reset and checkbox rules as the
		/// data handlers.
		/// </summary>
		private void ___Button__Set_Graph_Mashtab__Click(object sender, RoutedEventArgs e)
		{
			if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
			{
				mm.ModelOscil.Axes[0].Maximum = double.NaN;
				mm.ModelOscil.Axes[0].Minimum = double.NaN;
				mm.ModelOscil.Axes[1].Maximum = double.NaN;
				mm.ModelOscil.Axes[1].Minimum = 0.0;
			}
			oxypGraphOscil.ResetAllAxes();
			if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
			{
				oxypGraphOscil.ResetAllAxes();
			}
			else if (mm.ModelOscil != null && mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
			{
				if (cbYmax)
				{
					mm.ModelOscil.Axes[0].Maximum = dYmax;
				}
				if (cbYmin)
				{
					mm.ModelOscil.Axes[0].Minimum = dYmin;
				}
				if (cbXmax)
				{
					mm.ModelOscil.Axes[1].Maximum = dXmax;
				}
				if (cbXmin)
				{
					mm.ModelOscil.Axes[1].Minimum = dXmin;
				}
			}
			oxypGraphOscil.RefreshPlot(invalidate: true);
		}

		/// <summary>
		/// Stores the selection every time, but reconfigures the device only while acquisition
		/// runs. Indexes 0 to 8 map to dividers 8, 10, 20, 50, 100, 200, 250, 500 and 1000, sent as
		/// 80/53 followed by 80/15 with the range.
		/// </summary>
		private void onFreqSampl(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			if (comboBox == null)
			{
				return;
			}
			int selectedIndex = comboBox.SelectedIndex;
			// A SelectedIndex of −1 becomes 255 through the byte cast and falls to the default
			// divider of 20.
			iFreqSampl = (byte)selectedIndex;
			if (!boStart_Stop)
			{
				return;
			}
			iCountDiv = 20;
			switch (iFreqSampl)
			{
			case 0:
				iCountDiv = 8;
				break;
			case 1:
				iCountDiv = 10;
				break;
			case 2:
				iCountDiv = 20;
				break;
			case 3:
				iCountDiv = 50;
				break;
			case 4:
				iCountDiv = 100;
				break;
			case 5:
				iCountDiv = 200;
				break;
			case 6:
				iCountDiv = 250;
				break;
			case 7:
				iCountDiv = 500;
				break;
			case 8:
				iCountDiv = 1000;
				break;
			}
			SendMsg(80L, 53L, (ushort)iCountDiv);
			SendMsg(80L, 15L, iCheckPredel);
		}

		private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
		{
			// The start folder is Documents plus the configured subfolder, unless key 16 of
			// proc.GetReesterData holds a previous file, whose name and folder are reused.
			string FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
			FolderPath = FolderPath.Replace("\\\\", "\\");
			string Filename = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_Oscil_ADC2;
			string reesterData = (string)proc.GetReesterData(16, "");
			if (!string.IsNullOrEmpty(reesterData))
			{
				string fileName = proc.GetFileName(reesterData);
				if (!string.IsNullOrEmpty(fileName))
				{
					Filename = fileName;
				}
				string directoryName = proc.GetDirectoryName(reesterData);
				if (!string.IsNullOrEmpty(directoryName))
				{
					FolderPath = directoryName;
				}
			}
			System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
			{
				DefaultExt = Properties.Resources.strFilter_Ext_Oscil_ADC2,
				Filter = string.Format(Properties.Resources.strFilter_Oscil_ADC2, Properties.Resources.strFilter_Ext_Oscil_ADC2),
				FileName = Filename,
				InitialDirectory = FolderPath
			};
			if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || !(openFileDialog.FileName != ""))
			{
				return;
			}
			// After loading, the band width is recomputed against the restored marker, every axis
			// limit is cleared to NaN, and the saved checkbox limits are applied.
			proc.SetReesterData(16, openFileDialog.FileName);
			LoadXmlFileGraph(openFileDialog.FileName);
			OnAnnotation(null, null);
			if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
			{
				mm.ModelOscil.Axes[0].Maximum = double.NaN;
				mm.ModelOscil.Axes[0].Minimum = double.NaN;
				mm.ModelOscil.Axes[1].Maximum = double.NaN;
				mm.ModelOscil.Axes[1].Minimum = double.NaN;
			}
			if (!cbXmax && !cbYmax && !cbYmin && !cbXmin)
			{
				oxypGraphOscil.ResetAllAxes();
			}
			else if (mm.ModelOscil.Axes != null && mm.ModelOscil.Axes.Count > 1)
			{
				if (cbYmax)
				{
					mm.ModelOscil.Axes[0].Maximum = dYmax;
				}
				if (cbYmin)
				{
					mm.ModelOscil.Axes[0].Minimum = dYmin;
				}
				if (cbXmax)
				{
					mm.ModelOscil.Axes[1].Maximum = dXmax;
				}
				if (cbXmin)
				{
					mm.ModelOscil.Axes[1].Minimum = dXmin;
				}
			}
			oxypGraphOscil.RefreshPlot(invalidate: true);
		}

		private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
		{
			// The proposed file name carries day, month and year without zero padding, and the
			// chosen path is stored under key 16 for the next dialog.
			string FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
			FolderPath = FolderPath.Replace("\\\\", "\\");
			string reesterData = (string)proc.GetReesterData(16, "");
			if (!string.IsNullOrEmpty(reesterData))
			{
				string directoryName = proc.GetDirectoryName(reesterData);
				if (!string.IsNullOrEmpty(directoryName))
				{
					FolderPath = directoryName;
				}
			}
			proc.CheckCreateDirectory(FolderPath);
			DateTime now = DateTime.Now;
			int year = now.Year;
			int month = now.Month;
			int day = now.Day;
			System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
			{
				DefaultExt = Properties.Resources.strFilter_Ext_Oscil_ADC2,
				Filter = string.Format(Properties.Resources.strFilter_Oscil_ADC2, Properties.Resources.strFilter_Ext_Oscil_ADC2),
				FileName = "RETOM_HF64_graph_" + day + "." + month + "." + year + "." + Properties.Resources.strFilter_Ext_Oscil_ADC2,
				InitialDirectory = FolderPath
			};
			if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && saveFileDialog.FileName != "")
			{
				proc.SetReesterData(16, saveFileDialog.FileName);
				SaveXmlFileGraph(saveFileDialog.FileName);
			}
		}

		/// <summary>
		/// Writes a root element with an Info stamp, the shared block from WriteParametrs_RETOM, a
		/// Parametrs element with limits and settings, and Data_Graph_OSCIL with the marker and
		/// every series' points. Numbers use the invariant culture so LoadXmlFileGraph can parse
		/// them back.
		/// </summary>
		public override bool SaveXmlFileGraph(string xmlfile)
		{
			if (string.IsNullOrEmpty(xmlfile))
			{
				return false;
			}
			bool result = true;
			try
			{
				XmlTextWriter obj = new XmlTextWriter(xmlfile, Encoding.UTF8)
				{
					Formatting = Formatting.Indented
				};
				obj.WriteStartDocument();
				obj.WriteStartElement("RETOM-HF64");
				obj.WriteStartElement("Info");
				obj.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
				obj.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
				obj.WriteEndElement();
				WriteParametrs_RETOM(obj);
				obj.WriteStartElement("Parametrs");
				obj.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
				obj.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));
				obj.WriteStartElement("Window_Graph_MinX");
				obj.WriteAttributeString("Value", dXmin.ToString(Ci));
				obj.WriteAttributeString("Used", cbXmin.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteStartElement("Window_Graph_MinY");
				obj.WriteAttributeString("Value", dYmin.ToString(Ci));
				obj.WriteAttributeString("Used", cbYmin.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteStartElement("Window_Graph_MaxX");
				obj.WriteAttributeString("Value", dXmax.ToString(Ci));
				obj.WriteAttributeString("Used", cbXmax.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteStartElement("Window_Graph_MaxY");
				obj.WriteAttributeString("Value", dYmax.ToString(Ci));
				obj.WriteAttributeString("Used", cbYmax.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteComment("Пара приборов");
				obj.WriteStartElement("Pribors");
				obj.WriteAttributeString("iCheckPribor", iCheckPribor.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteComment("Частота дискретизации");
				obj.WriteStartElement("FreqDiskret");
				obj.WriteAttributeString("iFreqSampl", iFreqSampl.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteComment("Предел");
				obj.WriteStartElement("PredelPribor");
				obj.WriteAttributeString("iCheckPredel", iCheckPredel.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteComment("Кол-во точек");
				obj.WriteStartElement("CountPoins");
				obj.WriteAttributeString("iCountPoints", iCountPoints.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteComment("Данные генератора");
				obj.WriteStartElement("Generator");
				obj.WriteAttributeString("F1", dF1.ToString(Ci));
				obj.WriteAttributeString("F2", dF2.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteComment("Данные измерителя");
				obj.WriteStartElement("Izmeritel");
				// Izmeritel repeats the range value that PredelPribor already holds.
				obj.WriteAttributeString("Predel", iCheckPredel.ToString(Ci));
				obj.WriteEndElement();
				obj.WriteComment("Данные для расчёта затухания");
				obj.WriteStartElement("Zatuh");
				obj.WriteEndElement();
				obj.WriteEndElement();
				obj.WriteComment("Данные графиков");
				obj.WriteStartElement("Data_Graph_OSCIL");
				if (mm != null && mm.ModelOscil != null && mm.ModelOscil.Series != null && mm.ModelOscil.Series.Count > 0)
				{
					// Errors while writing the series are swallowed, so the document is still
					// closed and flushed.
					try
					{
						if (mm.ModelOscil.Annotations != null && mm.ModelOscil.Annotations.Count > 0)
						{
							obj.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString(Ci));
						}
						obj.WriteAttributeString("Count_Graph", mm.ModelOscil.Series.Count.ToString(Ci));
						for (int i = 0; i < mm.ModelOscil.Series.Count; i++)
						{
							obj.WriteComment("Данные " + i.ToString(Ci) + " графика");
							obj.WriteStartElement("Data_Graph");
							LineSeries lineSeries = (LineSeries)mm.ModelOscil.Series[i];
							obj.WriteAttributeString("N", i.ToString(Ci));
							obj.WriteAttributeString("Count_Points", lineSeries.Points.Count.ToString(Ci));
							obj.WriteAttributeString("Title", lineSeries.Title);
							// Points are written only when the plot has at least two axes;
							// Count_Points is written either way.
							if (lineSeries.Points.Count > 0 && mm.ModelOscil.Axes.Count > 1)
							{
								for (int j = 0; j < lineSeries.Points.Count; j++)
								{
									obj.WriteStartElement("Point");
									obj.WriteAttributeString("GR", i.ToString(Ci));
									obj.WriteAttributeString("N", j.ToString(Ci));
									obj.WriteAttributeString("X", lineSeries.Points[j].X.ToString(Ci));
									double y = lineSeries.Points[j].Y;
									obj.WriteAttributeString("Y", y.ToString(Ci));
									obj.WriteEndElement();
								}
							}
							obj.WriteEndElement();
						}
					}
					catch (Exception)
					{
					}
				}
				obj.WriteEndElement();
				obj.WriteEndElement();
				obj.WriteEndDocument();
				obj.Flush();
				obj.Close();
			}
			catch (Exception ex)
			{
				// Any other error is logged and shown, and the method returns false.
				Console.WriteLine("запись графика Осциллограмма  " + ex);
				result = false;
				MessageBox.Show("Не удалось произвести запись графика Осциллограмма РетомВЧ64." + ex, "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			return result;
		}

		/// <summary>
		/// Streams the file element by element; each known element updates its property through the
		/// setter, so bound controls refresh as values arrive.
		/// </summary>
		public override bool LoadXmlFileGraph(string xmlfile)
		{
			if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
			{
				return false;
			}
			bool result = true;
			try
			{
				double doubleValue;
				int intValue;
				DateTime dateValue;
				bool used = false;
				XmlTextReader xmlTextReader = new XmlTextReader(xmlfile)
				{
					XmlResolver = null
				};
				while (!xmlTextReader.EOF)
				{
					xmlTextReader.Read();
					if (xmlTextReader.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					bool readGraphs = false;
					switch (xmlTextReader.Name)
					{
					case "Info":
						// On a version mismatch the user is asked whether to continue; No closes
						// the reader and returns false without applying the rest of the file.
						if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != xmlTextReader.GetAttribute("SoftwareVersion") && MessageBoxEx.Show("Версия файла графика Осциллограмма не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, 10000u, showModal: false) == MessageBoxResult.No)
						{
							xmlTextReader.Close();
							return false;
						}
						break;
					case "Parametrs":
						used = false;
						// Under boLoadRestore, the stored device number and time are left
						// unchanged.
						if (boLoadRestore)
						{
							break;
						}
						if (int.TryParse(xmlTextReader.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out intValue))
						{
							NumberRetomProv = intValue;
						}
						if (DateTime.TryParse(xmlTextReader.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dateValue))
						{
							DateTimeProv = dateValue;
						}
						break;
					case "Window_Graph_MinX":
						if (double.TryParse(xmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out doubleValue))
						{
							dXmin = doubleValue;
						}
						used = false;
						if (bool.TryParse(xmlTextReader.GetAttribute("Used"), out used))
						{
							cbXmin = used;
						}
						break;
					case "Window_Graph_MinY":
						if (double.TryParse(xmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out doubleValue))
						{
							dYmin = doubleValue;
						}
						used = false;
						if (bool.TryParse(xmlTextReader.GetAttribute("Used"), out used))
						{
							cbYmin = used;
						}
						break;
					case "Window_Graph_MaxX":
						if (double.TryParse(xmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out doubleValue))
						{
							dXmax = doubleValue;
						}
						used = false;
						if (bool.TryParse(xmlTextReader.GetAttribute("Used"), out used))
						{
							cbXmax = used;
						}
						break;
					case "Window_Graph_MaxY":
						if (double.TryParse(xmlTextReader.GetAttribute("Value"), NumberStyles.Number, Ci, out doubleValue))
						{
							dYmax = doubleValue;
						}
						used = false;
						if (bool.TryParse(xmlTextReader.GetAttribute("Used"), out used))
						{
							cbYmax = used;
						}
						break;
					case "Generator":
						if (double.TryParse(xmlTextReader.GetAttribute("F1"), NumberStyles.Number, Ci, out doubleValue))
						{
							dF1 = doubleValue;
						}
						if (double.TryParse(xmlTextReader.GetAttribute("F2"), NumberStyles.Number, Ci, out doubleValue))
						{
							dF2 = doubleValue;
						}
						break;
					case "Izmeritel":
						if (int.TryParse(xmlTextReader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out intValue))
						{
							// Izmeritel and PredelPribor both set the range, and whichever comes
							// later in the file applies.
							iCheckPredel = (byte)intValue;
						}
						break;
					case "Pribors":
						if (int.TryParse(xmlTextReader.GetAttribute("iCheckPribor"), NumberStyles.Integer, Ci, out intValue))
						{
							iCheckPribor = intValue;
						}
						break;
					case "FreqDiskret":
						if (int.TryParse(xmlTextReader.GetAttribute("iFreqSampl"), NumberStyles.Integer, Ci, out intValue))
						{
							iFreqSampl = intValue;
						}
						break;
					case "PredelPribor":
						if (int.TryParse(xmlTextReader.GetAttribute("iCheckPredel"), NumberStyles.Integer, Ci, out intValue))
						{
							iCheckPredel = (byte)intValue;
						}
						break;
					case "CountPoins":
						if (int.TryParse(xmlTextReader.GetAttribute("iCountPoints"), NumberStyles.Integer, Ci, out intValue))
						{
							iCountPoints = (uint)intValue;
						}
						break;
					case "Data_Graph_OSCIL":
					{
						// The marker Y and its text are restored first; a Count_Graph of at least
						// 1 switches to reading the Data_Graph children below.
						int countGraph = 0;
						if (double.TryParse(xmlTextReader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out doubleValue) && mm != null && mm.ModelOscil != null && mm.ModelOscil.Annotations != null && mm.ModelOscil.Annotations.Count > 0)
						{
							((LineAnnotation)mm.ModelOscil.Annotations[0]).Y = doubleValue;
							mm.ModelOscil.Annotations[0].Text = ((LineAnnotation)mm.ModelOscil.Annotations[0]).Y.ToString($"0.00 {mm.ModelOscil.Axes[0].Title}");
						}
						if (int.TryParse(xmlTextReader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out intValue))
						{
							countGraph = intValue;
						}
						readGraphs = countGraph >= 1;
						break;
					}
					}
					if (!readGraphs)
					{
						continue;
					}
					// Whitespace and comments are skipped. An end tag, or any element other than
					// Data_Graph, ends the graph loop, and each Data_Graph refills the series
					// named by its N attribute.
					while (xmlTextReader.Read())
					{
						if (xmlTextReader.NodeType == XmlNodeType.EndElement)
						{
							break;
						}
						if (xmlTextReader.NodeType != XmlNodeType.Element)
						{
							continue;
						}
						if (xmlTextReader.Name != "Data_Graph")
						{
							break;
						}
						int graphIndex = 0;
						int countPoints = 0;
						if (int.TryParse(xmlTextReader.GetAttribute("N"), NumberStyles.Integer, Ci, out intValue))
						{
							graphIndex = intValue;
						}
						// An N beyond the available series ends the graph loop; after its series
						// is cleared, a Count_Points below 1 does the same.
						if (mm == null || mm.ModelOscil == null || mm.ModelOscil.Series == null || mm.ModelOscil.Series.Count <= graphIndex)
						{
							break;
						}
						LineSeries lineSeries = (LineSeries)mm.ModelOscil.Series[graphIndex];
						lineSeries.Title = xmlTextReader.GetAttribute("Title") ?? string.Empty;
						lineSeries.Points.Clear();
						if (int.TryParse(xmlTextReader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out intValue))
						{
							countPoints = intValue;
						}
						if (countPoints < 1)
						{
							break;
						}
						// Points written by SaveXmlFileGraph are empty elements, so the first end
						// tag met here closes Data_Graph; a point is added only when both X and Y
						// parse.
						while (xmlTextReader.Read())
						{
							if (xmlTextReader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}
							if (xmlTextReader.NodeType == XmlNodeType.Element)
							{
								if (xmlTextReader.Name != "Point")
								{
									break;
								}
								if (proc.ReadDoubleTryParse(xmlTextReader, "X", out doubleValue, NumberStyles.Number))
								{
									double dX = doubleValue;
									if (proc.ReadDoubleTryParse(xmlTextReader, "Y", out doubleValue, NumberStyles.Number))
									{
										double dY = doubleValue;
										AddPointToOscil_(dX, dY, graphIndex);
									}
								}
							}
						}
					}
				}
				xmlTextReader.Close();
			}
			catch (Exception ex)
			{
				Console.WriteLine("загрузка графика Осциллограмма  " + ex);
				result = false;
				MessageBox.Show("Не удалось произвести загрузку графика Осциллограмма РетомВЧ64." + ex, "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			return result;
		}

		/// <summary>
		/// Channel change: refreshes the captions, sends the channel with 180/37, then sends 80/1
		/// with channel, range and averaging mode.
		/// </summary>
		private void onPribors(object sender, SelectionChangedEventArgs e)
		{
			SetTextForPredel(iCheckPredel, iCheckPribor);
			SendMsg(180L, 37L, iCheckPribor);
			SendMsg(80L, 1L, iCheckPribor, iCheckPredel, iCheckACDC);
		}

		private void ___Button___Button22__Click(object sender, RoutedEventArgs e)
		{
			SendMsg(108L, 117L);
		}

		private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
		{
			// Key 17 remembers the PNG location, and the containing folder is opened after saving.
			string filename = proc.GetFilename(17, ".png files|*.png", "png");
			if (filename != null)
			{
				oxypGraphOscil.SaveBitmap(filename);
				proc.OpenContainingFolder(filename);
			}
		}

		/// <summary>
		/// Refuses when all series together have no points. Otherwise it saves the plot as XAML
		/// into a temp file for the dialog and binds the time-plot model with the given format
		/// string.
		/// </summary>
		private void onViewTable(object sender, RoutedEventArgs e)
		{
			if (mm == null || mm.ModelOscil == null || mm.ModelOscil.Series == null)
			{
				return;
			}
			if (mm.ModelOscil.Series.Select((Series t) => (LineSeries)t).Sum((LineSeries LS) => LS.Points.Count) == 0)
			{
				MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 10000u, showModal: false);
				return;
			}
			string text = proc.CheckCreateTmpFile("rethf64.tmp", 0, 5);
			OxyPlot.Wpf.Plot plot = oxypGraphOscil;
			if (plot == null)
			{
				throw new ArgumentNullException("plot");
			}
			try
			{
				plot.SaveXaml(text);
			}
			catch (Exception)
			{
			}
			wTableGraph obj = new wTableGraph
			{
				GraphHeight = plot.ActualHeight,
				GraphWidth = plot.ActualWidth,
				TypeDG = 5,
				PathXamlGraphFile = text,
				DateTimeProv = DateTimeProv,
				NumberRetomProv = NumberRetomProv
			};
			obj.BindData(mm.ModelOscil, "0.000000 NO", 0, 0);
			obj.ShowDialog();
		}

		private void onPrintGraph(object sender, RoutedEventArgs e)
		{
			// Prints the time plot through OxyPlot's XPS exporter.
			OxyPlot.Wpf.XpsExporter.Print(mm.ModelOscil);
		}

		/// <summary>
		/// The setter runs onAverage, which syncs the buttons and derives iCheckACDC.
		/// </summary>
		public byte bAverage
		{
			get
			{
				return _boAverage;
			}
			set
			{
				_boAverage = value;
				onAverage();
			}
		}

		/// <summary>
		/// Mirrors bAverage onto the two averaging buttons, as onPredelU does for ranges.
		/// iCheckACDC is updated even before the window element exists, so bAverage = 1 gives
		/// iCheckACDC = 0.
		/// </summary>
		private void onAverage()
		{
			if (winOscil_ADC2_RMS != null)
			{
				if (winOscil_ADC2_RMS.Average_OFF.IsChecked.HasValue)
				{
					winOscil_ADC2_RMS.Average_OFF.IsChecked = false;
				}
				if (winOscil_ADC2_RMS.Average_ON.IsChecked.HasValue)
				{
					winOscil_ADC2_RMS.Average_ON.IsChecked = false;
				}
				switch (bAverage)
				{
				case 0:
					if (winOscil_ADC2_RMS.Average_OFF.IsChecked.HasValue)
					{
						winOscil_ADC2_RMS.Average_OFF.IsChecked = true;
					}
					break;
				case 1:
					if (winOscil_ADC2_RMS.Average_ON.IsChecked.HasValue)
					{
						winOscil_ADC2_RMS.Average_ON.IsChecked = true;
					}
					break;
				default:
					winOscil_ADC2_RMS.Average_ON.IsChecked = true;
					bAverage = 1;
					break;
				}
			}
			iCheckACDC = ((bAverage == 1) ? ((byte)0) : ((byte)1));
		}

		/// <summary>
		/// Keeps the two averaging buttons exclusive and falls back to averaging on when both end
		/// up cleared. It then calls StartIn2 with the new mode and sends 80/901.
		/// </summary>
		private void onAverage(object sender, RoutedEventArgs e)
		{
			ToggleButton toggleButton = (ToggleButton)sender;
			if (toggleButton != null)
			{
				switch (toggleButton.Name)
				{
				case "Average_OFF":
					if (winOscil_ADC2_RMS.Average_OFF.IsChecked.HasValue && winOscil_ADC2_RMS.Average_OFF.IsChecked.Value)
					{
						bAverage = 0;
						winOscil_ADC2_RMS.Average_ON.IsChecked = false;
					}
					break;
				case "Average_ON":
					if (winOscil_ADC2_RMS.Average_ON.IsChecked.HasValue && winOscil_ADC2_RMS.Average_ON.IsChecked.Value)
					{
						bAverage = 1;
						winOscil_ADC2_RMS.Average_OFF.IsChecked = false;
					}
					break;
				}
			}
			if (winOscil_ADC2_RMS.Average_ON.IsChecked.HasValue && winOscil_ADC2_RMS.Average_OFF.IsChecked.HasValue && !winOscil_ADC2_RMS.Average_OFF.IsChecked.Value && !winOscil_ADC2_RMS.Average_ON.IsChecked.Value)
			{
				bAverage = 1;
				winOscil_ADC2_RMS.Average_ON.IsChecked = true;
			}
			byte b = 3;
			if (!mediator.boCorrectData)
			{
				b = 4;
			}
			iCheckACDC = ((bAverage == 1) ? ((byte)0) : ((byte)1));
			StartIn2(iCheckPredel, (byte)iCheckPribor, iCheckACDC, iCheckInfo, b);
			SendMsg(80L, 901L);
		}

		private void ___Button___Button23__Click(object sender, RoutedEventArgs e)
		{
			SendMsg(80L, 74L);
		}

		/// <summary>
		/// Sends only a status line about a one-shot request; the request message itself is not
		/// part of this method.
		/// </summary>
		private void SendSingleRequestMsg()
		{
			SendMsg(10001L, 1L, "АЦП 2 запрос на данные однократно");
		}
	}
}
