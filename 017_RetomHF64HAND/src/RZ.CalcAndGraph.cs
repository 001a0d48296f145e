/*
 * Computes impedance from two interleaved ADC channels, saves raw samples to XML, maintains the
 * OxyPlot series of the RZ chart, and runs a synthetic sine generator and an FFT band-select RMS
 * on worker threads. The impedance path turns the interleaved array into two channel arrays,
 * measures the phase difference with a Goertzel recurrence, takes calibrated RMS values from
 * calcRms, and combines them with R1. Double.MinValue serves throughout as the "no value"
 * sentinel: invalid or overflowed samples carry it, and scans stop at the first one. Worker
 * threads check the boStopCalcSin and boStopCalcFFT flags to stop early, and post their status
 * text to the UI through Dispatcher.BeginInvoke.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using common_proc;
using OxyPlot;
using proc_func_const;
using System.Xml;
using Proc;
using System.Threading;
using DrvRetHF64;

namespace RetomHF64_HAND
{
	/// <summary>
	/// Interaction logic for RZ.xaml
	/// </summary>
	public partial class RZ : WindowPribor
	{
		/// <summary>
		/// All four outputs start at Double.MinValue and stay so on the early returns. arr is
		/// interleaved: even indices belong to channel 1 and odd ones to channel 2, so it must hold
		/// at least 2*N values. N must also not exceed N_rms, because the recurrence below reads
		/// Except_arr1 and Except_arr2 up to index N-1.
		/// </summary>
		private void Calc_R_Z_Fi_290715(Double f, Double[] arr, out Double r, out Double im, out Double z, out Double degree, Double dFi_correction = 0.0, Double kZ = 1.0)
		{
			im = r =  z = degree = Double.MinValue;

			if ( arr == null ) return;
			
			if ( N <= 0 || arr.Length < 2*N ) return;

			Double[] Except_arr1 = new Double[N_rms];
			Double[] Except_arr2 = new Double[N_rms];

			// The flag is never reset. After the first sample above 5000 in either channel, that
			// sample and every later sample of both channels become the sentinel. For example, if
			// arr[6] is 6000, Except_arr1[3] and Except_arr2[3] onward are all Double.MinValue, so
			// calcRms only uses indices 0 to 2.
			Boolean OwerFlow = false;
			for (Int32 i = 0; i < arr.Length - 1 && i/2 < N_rms; i += 2)
			{
				Double dTmp1 = arr[i], dTmp2 = arr[i + 1];
				if ( Math.Abs(dTmp1) > 5000 ) OwerFlow = true;
				Except_arr1[i / 2] = OwerFlow ? Double.MinValue : dTmp1;
				if ( Math.Abs(dTmp2) > 5000 ) OwerFlow = true;
				Except_arr2[i / 2] = OwerFlow ? Double.MinValue : dTmp2;
			}
			Int32 k = 1;

			Double[] ar1 = new Double[N];
			Double[] ar2 = new Double[N];

			// r2 is the signal frequency in cycles per sample, taking 50,000,000/iCountDiv as the
			// sampling rate. For example, iCountDiv = 10 and 100 kHz give r2 = 0.02, which is one
			// period every 50 samples.
			Double r2 = iCountDiv * proc.CheckZero(dFtek, dF1 > Constants.MIN_FREQ_GEN_1 ? dF1 : Constants.MIN_FREQ_GEN_1) / 50000000.0;

			// k is fixed at 1, so both channels use the same Goertzel coefficient w = 2cos(2πr2)
			// in the recurrence s[i] = x[i] + w·s[i-1] − s[i-2].
			Double w1 = 2.0 * Math.Cos(2.0 * Math.PI * k * r2);
			Double costmp1 = Math.Cos(2.0 * Math.PI * k * r2);
			Double sin1 = Math.Sin(2.0 * Math.PI * k * r2);
			Double w2 = 2.0 * Math.Cos(2.0 * Math.PI * k * r2);
			Double costmp2 = Math.Cos(2.0 * Math.PI * k * r2);
			Double sin2 = Math.Sin(2.0 * Math.PI * k * r2);

			ar1[0] = Except_arr1[0];
			ar1[1] = Except_arr1[1] + w1 * ar1[0];
			ar2[0] = Except_arr2[0];
			ar2[1] = Except_arr2[1] + w2 * ar2[0];

			for (int i = 2; i < N; i++ )
			{
				ar1[i] = Except_arr1[i] + w1 * ar1[i - 1] - ar1[i - 2];
				ar2[i] = Except_arr2[i] + w2 * ar2[i - 1] - ar2[i - 2];
			}
			// Standard Goertzel finish: the last two recurrence states give the real and imaginary
			// parts of the component at r2. Only their angles are used, to get the phase of
			// channel 2 relative to channel 1.
			Double real1 = ar1[N - 1] * costmp1 - ar1[N - 2];
			Double imag1 = ar1[N - 1] * sin1;

			Double real2 = ar2[N - 1] * costmp2 - ar2[N - 2];
			Double imag2 = ar2[N - 1] * sin2;

			degree = Math.Atan2(imag2, real2) - Math.Atan2(imag1, real1);

			// The difference of two atan2 values can reach ±2π, so it is wrapped back into −π..π.
			// For example, 3.5 rad becomes 3.5 − 6.283 = −2.783.
			if (degree > Math.PI)
				degree = degree - (2.0 * Math.PI);

			if (degree < -Math.PI)
				degree = degree + (2.0 * Math.PI);

			// Because of the overflow sentinel, these RMS values only cover samples taken before
			// the first overflow.
			Double dU1 = calcRms(Except_arr1, 1);
			Double dU2 = calcRms(Except_arr2, 2);

			// These peak-scan amplitudes, calibrated per ADC, only feed zOrig and the diagnostic
			// message. They do not affect the outputs.
			Double U1_orig = CorrectMax(f, Except_arr1);
			U1_orig = ((CDrvRetom)drv)._RetomHF64_Parameters_.ADC1.CorrectU(ref U1_orig);
			Double U2_orig = CorrectMax(f, Except_arr2);
			U2_orig = ((CDrvRetom)drv)._RetomHF64_Parameters_.ADC2.CorrectParametr(ref U2_orig);
			
			// A sentinel from calcRms on either channel skips the impedance math, leaving r, im
			// and z at Double.MinValue. degree is still converted to degrees below.
			if (dU1 > Double.MinValue / 2 && dU2 > Double.MinValue / 2)
			{
				// Сопротивление
				z = R1 * dU1/proc.CheckZero(dU2 - dU1, 0.000001) * kZ;
				Double zOrig = R1 * U1_orig / proc.CheckZero(U2_orig - U1_orig, 0.000001) * kZ;
				
				// в комплесное
				Double ddd = dFi_correction * Math.PI / 180.0;
				degree -= ddd;

				r = z * Math.Cos(degree);
				im = z * Math.Sin(degree);

				Double z1 = z, r1 = r, im1 = im, d, degree1;
				d = degree * 180 / Math.PI;
				degree1 = degree;

				Complex ZZ = new Complex(Math.Cos(degree), Math.Sin(degree));
				// This is the complex version of the divider: Z = R1 / ((U2/U1)·e^{jφ} − 1) · kZ.
				// With φ = 0 and a ratio of 3, it gives R1/2, which matches the scalar result
				// above. It differs from the scalar result once a phase shift exists.
				ZZ = R1 / ((dU2 / dU1 * ZZ) - 1) * kZ;
				Double RR = ZZ.Re, modZZ = ZZ.Abs;
				r = RR;
				// im is overwritten twice; the value that leaves the method is ZZ.Im, the reactance
				// of the complex form.
				z = modZZ; im = ZZ.Im; im = z1;

				Double r_ = zOrig * Math.Cos(degree) ;
				Double im_ = zOrig * Math.Sin(degree);
				im = ZZ.Im;

				// The worker posts the message asynchronously, so the calculation does not wait
				// for the UI. The message lists the scalar, complex and peak-based results side by
				// side.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					SendMsg
						(
							10001,
							1,
							string.Format("F= {0}, z = {1:0.000} {8} {10:0.000} {13:0.000}, r = {2:0.000} {9:0.000} {14:0.000} , im = {3:0.000} {15:0.000}, fi={4:0.000}-{5:0.000}, U1={6:0.000} {11:0.000}, Uвч={7:0.000} {12:0.000}", f, z1, r1, im1, d, degree1, dU1, dU2, ZZ, RR, modZZ, U1_orig, U2_orig, zOrig, r_, im_)
						);
				}));
			}

			// degree leaves the method in degrees on every path that gets past the two early
			// returns.
			degree = degree * (180.0 / Math.PI);

		}

		/// <summary>
		/// Two passes over the same leading run of samples: the first computes the mean, the second
		/// the RMS of the deviations from it. Both stop at Count samples or at the first sentinel.
		/// For example, [1, 3] gives a mean of 2, deviations of ±1, and an RMS of 1 before
		/// calibration. It returns Double.MinValue when there is no data, no driver, or no valid
		/// leading sample. ADC 1 is calibrated with CorrectU and any other ADC value with
		/// CorrectParametr.
		/// </summary>
		private Double calcRms(Double[] adcData, byte ADC = 1, Int64 Count = -1)
		{
			if (adcData.Length == 0) return Double.MinValue;

			// Определим среднее
			Int32 res = 0;
			Double result = 0;
			if (drv == null) return Double.MinValue;
			Double end1 = 0;

			foreach (Double data in adcData)
			{
				if ((Count > 0 && res >= Count) || data < Double.MinValue / 2) break;
				end1 = data + end1;
				res++;
			}

			if (res == 0) return Double.MinValue;

			end1 /= res;
			res = 0;

			foreach (Double data in adcData)
			{
				if ((Count > 0 && res >= Count) || data < Double.MinValue / 2) break;

				Double temp1 = data - end1;

				result += temp1 * temp1;
				res++;
			}

			if (res == 0) return Double.MinValue;

			result = Math.Sqrt(result / res);

			// Данные с АЦП не откалиброваные, откалибруем их
			if (ADC == 1)
				return ((CDrvRetom)drv)._RetomHF64_Parameters_.ADC1.CorrectU(ref result);
			else
				return ((CDrvRetom)drv)._RetomHF64_Parameters_.ADC2.CorrectParametr(ref result);
		}
		/// <summary>
		/// Writes a RETOM-HF64 document with an Info element (timestamp and assembly version) and a
		/// Data_ADC element holding one Point per sample pair. It returns false for empty
		/// arguments. On a write exception it logs the error, shows a message box and returns
		/// false.
		/// </summary>
		public bool SaveDataToDisk(string xmlfile, Double[] adcData1, Double[] adcData2, Double f, Double d, Int64 Count = -1)
		{
			if (String.IsNullOrEmpty(xmlfile) || adcData1 == null || adcData1.Length == 0 || adcData2 == null || adcData2.Length == 0) return false;

			Boolean boRes = true;
			try
			{
				XmlTextWriter writer = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement("RETOM-HF64");

				writer.WriteStartElement("Info");
				writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
				writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
				writer.WriteEndElement();
				
				writer.WriteComment("Данные ацп");
				writer.WriteStartElement("Data_ADC_RZ");
					writer.WriteComment("Данные АЦП");
					writer.WriteStartElement("Data_ADC");
						writer.WriteAttributeString("Count_Points1", adcData1.Length.ToString(Ci));
						writer.WriteAttributeString("Count_Points2", adcData2.Length.ToString(Ci));
						writer.WriteAttributeString("F", f.ToString(Ci));
						writer.WriteAttributeString("deg", (d * 180 / 3.14159).ToString(Ci));
						writer.WriteAttributeString("rad", d.ToString(Ci));
						Int32 j = 0;
						// Rows stop at the shorter array, after Count rows, or at the first
						// sentinel in either channel. The Count_Points attributes still report the
						// full array lengths.
						for (Int32 i = 0; i < adcData1.Length && i < adcData2.Length; i += (1))
						{
							Double point = adcData1[i];
							Double point1 = adcData2[i];
							if ((Count > 0 && j >= Count) || point < Double.MinValue / 2 || point1 < Double.MinValue / 2) break;

							writer.WriteStartElement("Point");
							// Time is i·iCountDiv/50,000, which is milliseconds at the
							// 50,000,000/iCountDiv rate used in the phase calculation. For
							// example, iCountDiv = 10 and i = 5 give 0.001.
							Double ttt = (Double)i * iCountDiv / 50000.0;
							writer.WriteAttributeString("Time", ttt.ToString(Ci));
							writer.WriteAttributeString("Ampl_U", adcData1[i].ToString(Ci));
							writer.WriteAttributeString("Ampl_I", adcData2[i].ToString(Ci));
							writer.WriteEndElement();
							j++;
						}
						writer.WriteEndElement();
					writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();

				writer.Flush();
				writer.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine("запись данных ацп   " + e.ToString());
				boRes = false;
				MessageBox.Show("Не удалось произвести запись данных ацп РетомВЧ64." + e.ToString(), "Ошибка записи",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return boRes;
		}

		/// <summary>
		/// Writes nothing. It returns true only when a driver exists and at least one leading
		/// sample is valid before the sentinel or the Count limit.
		/// </summary>
		private bool SaveDataToDisk(Double[] adcData, byte ADC = 1, Int64 Count = -1)
		{
			if (adcData.Length == 0) return false;
			Int32 res = 0;
			if (drv == null) return false;
			try
			{ 
				for (Int32 i = 0; i < adcData.Length; i+=(1))
				{
					Double data = adcData[i];
					if ((Count > 0 && res >= Count) || data < Double.MinValue / 2) break;
					res++;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
			if (res == 0) return false;

			return true;
		}

		#region GRAPH
		/// <summary>
		/// iNumGraph is 1-based. The series is kept sorted by X: a point within deltaF of an
		/// existing X replaces it, otherwise the new point goes before the first larger X, or at
		/// the end. For example, with points at 100 and 200 and deltaF 10, F = 205 replaces 200 and
		/// F = 150 is inserted between them. It returns 0 on success and −1 if the series is
		/// missing or an exception occurs.
		/// </summary>
		public int InsertPointToGraph(int iNumGraph, Double F, Double A, Double deltaF = 10)
		{
			if (AssertGraphRZ(iNumGraph - 1) == true)
			{
				try
				{
					var ml = ((LineSeries)mm.ModelRZ.Series[iNumGraph - 1]).Points;
					if (ml.Count == 0)
					{
						((LineSeries)mm.ModelRZ.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));
					}
					else
					{
						Boolean flTmp = false;
						for (Int32 i = 0; i < ml.Count; i++)
						{
							var dt = ml[i];

							if (Math.Abs(dt.X - F) < deltaF)
							{
								ml.RemoveAt(i);
								ml.Insert(i, new DataPoint(F, A));
								flTmp = true;
								break;
							}
							else if (F < dt.X)
							{
								ml.Insert(i, new DataPoint(F, A));
								flTmp = true;
								break;
							}
						}
						if (flTmp == false)
							((LineSeries)mm.ModelRZ.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));
					}
					return 0;
				}
				catch (Exception)
				{ }
			}
			return -1;
		}
		// Добавить точку на график АЧХ, X - частота в Гц	Y - мощьность в дбм
		public int AddPointToGraphRZ(Double X, Double Y)
		{
			if (AssertGraphRZ(0))
			{
				((LineSeries)mm.ModelRZ.Series[0]).Points.Add(new DataPoint(X, Y));
				return 0;
			}
			return -1;
		}

		// добавить следующую точку на график АЧХ, == добавить точку в (кол-во точек на графике АЧХ) + 1
		public int AddNextPointToGraphRZ(Double Y)
		{
			if (AssertGraphRZ(0))
			{
				// Using the current point count as X gives the points X = 0, 1, 2, ... in the
				// order they are added.
				double num = ((LineSeries)mm.ModelRZ.Series[0]).Points.Count;
				((LineSeries)mm.ModelRZ.Series[0]).Points.Add(new DataPoint(
					num,
					Y
					));
				return 0;
			}
			return -1;
		}

		// Очистить точки на графике АЧХ
		public int ClearPointsGraphRZ(int iNumGraph)
		{
			// Besides the series, this clears the Measures of the table at the same 0-based
			// position. The second table (index 1) is cleared only while boFirstStart is set.
			if (iNumGraph >= 1 && MainTc.Tables.Count > iNumGraph - 1)
			{
				if (boFirstStart || iNumGraph - 1 != 1)
				{
					var ob = MainTc.Tables[iNumGraph - 1].Measures;
					if (ob != null)
						ob.Clear();
				}
			}

			if (AssertGraphRZ(iNumGraph - 1) == true)
			{
				((LineSeries)mm.ModelRZ.Series[iNumGraph - 1]).Points.Clear();
				return 0;
			}
			return -1;
		}

		public int SetTitleActiveGraph(int iNumGraph, String stTitle = "")
		{
			return 0;
		}

		// Очитсить все графики
		public int ClearPointsAllGraphRZ()
		{
			// The same boFirstStart rule protects table 1 here. Then ClearPointsGraphRZ runs for
			// each series, passing 1-based numbers.
			for (int i = 0; i < MainTc.Tables.Count; i++)
			{
				if (boFirstStart || i != 1)
				{
					var ob = MainTc.Tables[i].Measures;
					if (ob != null)
						ob.Clear();
				}
			}


			if ( mm != null && mm.ModelRZ != null && mm.ModelRZ.Series != null )
				for (Int32 i = 0; i < mm.ModelRZ.Series.Count; i++)
					ClearPointsGraphRZ(i+1);
			return 0;
		}


		// Добавить точку на график АЧХ, X - частота в Гц	Y - мощьность в дбм
		public int AddPointToGraphRZ(int iNumGraph, Double F, Double A)
		{
			if (AssertGraphRZ(iNumGraph - 1))
			{
				((LineSeries)mm.ModelRZ.Series[iNumGraph - 1]).Points.Add(new DataPoint(F, A));
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// This guard takes a 0-based series index. The public graph methods convert their 1-based
		/// numbers before calling it.
		/// </summary>
		public bool AssertGraphRZ(int iSeries)
		{
			return mm != null && mm.ModelRZ != null &&
				mm.ModelRZ.Series != null && iSeries >= 0 && mm.ModelRZ.Series.Count > iSeries && mm.ModelRZ.Series[iSeries] != null;
		}
		#endregion

		#region Синус
		/* Настройки арены */
		public static Double _dF1 { get; set; }
		public static Double _dA2 { get; set; }
		public static Double _dF2 { get; set; }
		public static Double _dFc { get; set; }
		
		/// <summary>
		/// These settings are static, so they are shared by every RZ instance. sample_rate is
		/// multiplied by 1000 at each use as a rate.
		/// </summary>
		public static Double sample_rate { get; set; }
		
		/// <summary>
		/// Runs on ThreadCalcSin. It fills arr2 with two sines plus noise and reports progress at
		/// 25%, 50% and 75%. The noise is a random sign times a uniform value in [0, 1) divided by
		/// dTime; for example, dTime = 10 keeps it within ±0.1.
		/// </summary>
		public void DoCalcSin()
		{
			countMaxEl_1 = proc.Make2inX(countMaxEl_1);
			countMaxEl_2 = proc.Make2inX(countMaxEl_2);
			countBase = proc.Make2inX(countBase);

			arr2 = new Double[countMaxEl_2];
			Double A1   = dTpause;
			Double A2   = _dA2; 
			Double Fsin = _dF1;
			Double Fsin2= _dF2;
			Random rnd = new Random();

			String stPart = "Начинаем заполнять массив синусом";
			Dispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, stPart);
			}));

			DateTime dtStart = DateTime.Now;
			String st = null, stPart1 = null;
			for (int i = 0; i < countMaxEl_2; i++)
			{
				if (boStopCalcSin) break;

				Double mm = ((rnd.NextDouble() > 0.5) ? 1 : -1) * (rnd.NextDouble() / dTime);

				TimeSpan ts1 = DateTime.Now - dtStart;
				arr2[i] = A1 * Math.Sin(2.0 * Math.PI * Fsin * (i / (sample_rate * 1000.0)))
					+ A2 * Math.Sin(2.0 * Math.PI * Fsin2 * (i / (sample_rate * 1000.0))) + mm;


				if (i == countMaxEl_2 / 4)
					st = String.Format("Заполнили на 25%, за {0} сек", ts1.TotalSeconds);
				if (i == countMaxEl_2 / 2)
					st = String.Format("Заполнили на 50%, за {0} сек", ts1.TotalSeconds);
				// Integer division comes first. For example, 1023 elements give 1023/4·3 = 255·3 =
				// 765.
				if (i == countMaxEl_2 / 4 * 3)
					st = String.Format("Заполнили на 75%, за {0} сек", ts1.TotalSeconds);
				if (st != null)
				{
					stPart1 = st;
					Dispatcher.BeginInvoke(new Action(() =>
					{
						SendMsg(10001, 1, stPart1);
					}));
					st = null;
				}
			}
			if (boStopCalcSin) st = "Прервали расчёт";
			else
			{
				TimeSpan ts2 = DateTime.Now - dtStart;
				st = String.Format("Заполнили массив, за {0} сек", ts2.TotalSeconds);
			}
			Dispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, st);
			}));

			// At this point boCalcSin is still set, so calling CalcSin toggles it off, resets the
			// button and indicator, and sets the stop flag.
			if (!boStopCalcSin)
				CalcSin();
		}
		/// <summary>
		/// Toggles the sine generation. Dispatcher.Invoke updates the button synchronously.
		/// Starting clears the stop flag and launches a new thread; stopping sets the flag and
		/// waits up to 100 ms for the thread.
		/// </summary>
		private void CalcSin()
		{
			boCalcSin = !boCalcSin;
			Dispatcher.Invoke(new Action(() =>
			{
				btRecalcSin.Content = boCalcSin ? "Остановить расчёт" : "Расчёт синусоиды";
				indFind_SIN.IsFlashed = boCalcSin;
			}));

			if (boCalcSin)
			{
				ClearPointsGraphRZ(0);
				boStopCalcSin = false;
				ThreadCalcSin = new Thread(new ThreadStart(DoCalcSin));
				ThreadCalcSin.Start();
			}
			else
			{
				boStopCalcSin = true;
				if (ThreadCalcSin != null) ThreadCalcSin.Join(100);
			}
		}
		#endregion
		#region FFT

		/// <summary>
		/// Skips the whole calculation when boZeroArr is set or the first five samples are all near
		/// zero. Otherwise it transforms arr2_, keeps only the bins within ±500 Hz of dF,
		/// transforms back, removes the mean, and publishes the RMS to dU_sel on the UI thread.
		/// </summary>
		public void DoCalcFFT()
		{
			String stPart = "Начинаем расчитывать FFT";

			if (boZeroArr)
				return;

			if (arr2_.Length > 4 && Math.Abs(arr2_[0]) < 0.001 && Math.Abs(arr2_[1]) < 0.001 && Math.Abs(arr2_[2]) < 0.001 && Math.Abs(arr2_[3]) < 0.001 && Math.Abs(arr2_[4]) < 0.001)
				return;

			Dispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, stPart);
			}));

			DateTime dtStart = DateTime.Now;
			TimeSpan ts1;

			startTime = DateTime.Now;

			Int32 end = proc.Make2inX(arr2_.Length);

			// When proc.Make2inX returns more than the sample count, only an error message is
			// posted and no RMS is computed.
			if (end > arr2_.Length)
			{
				String stError = String.Format("Ошибочка пришло {1}, а надо {0} выборок", end, arr2_.Length);
				Dispatcher.BeginInvoke(new Action(() =>
				{
					SendMsg(10001, 1, stError);
				}));
			}
			else
			{
				String stCount = String.Format("Пришло {0} выборок для обработки", arr2_.Length);
				Dispatcher.BeginInvoke(new Action(() =>
				{
					SendMsg(10001, 1, stCount);
				}));

				if (!boStopCalcFFT)
				{
					string st = string.Format("Расчёт RMS входного сигнала {0}", DateTime.Now);

					Dispatcher.BeginInvoke(new Action(() =>
					{
						SendMsg(10001, 1, st);
					}));

					startTime = DateTime.Now;

					if (!boStopCalcFFT)
					{
						startTime = DateTime.Now;

						if (boZeroArr) return;

						Complex[] arrComplex = Fourier.FFT(arr2_);	// Проебразование в частотную область
						if (boStopCalcFFT) return;

						// Давайте пофильтруем
						Complex[] arrComplexS = new Complex[arrComplex.Length];

						Double f = dF, kHz = 1000.0;
						Double f1 = f - kHz / 2.0, f2 = f + kHz / 2.0;

						f1 = Math.Max(f1, Constants.MIN_FREQ_ADC1); f1 = Math.Min(f1, Constants.MAX_FREQ_ADC1);
						f2 = Math.Max(f2, Constants.MIN_FREQ_ADC1); f2 = Math.Min(f2, Constants.MAX_FREQ_ADC1);
						// C8 is the bin width. For example, sample_rate = 1000 and 1024 samples
						// give 976.5625 Hz per bin. With dF = 100 kHz, the loop starts at kk = 100
						// and keeps only bin 102 (99,609 Hz), since bin 103 (100,585 Hz) exceeds
						// f2.
						Double C8 = (Double)(sample_rate * 1000.0) / arr2_.Length;			// разрешение по частоте

						Int32 kk;
						// Only bins below half the length are copied, so every bin from the upper
						// half stays zero in arrComplexS.
						for (kk = Math.Max(0, (Int32)(f1 / proc.CheckZero(C8, 0.000001)) - 1); kk < arr2_.Length / 2; kk++)
						{
							if (boStopCalcFFT) return;
							Double dTmp = C8 * kk;

							if (dTmp < f1) continue;

							if (dTmp > f2) break;

							arrComplexS[kk].Im = arrComplex[kk].Im;
							arrComplexS[kk].Re = arrComplex[kk].Re;
						}

						Complex[] arrComplexResult = Fourier.IFFT(arrComplexS);
						if (boStopCalcFFT) return;

						Double dEndTmp = 0.0;
						DateTime dtPauseTmp = DateTime.Now;
						foreach (Complex t in arrComplexResult)
						{
							// About every 0.1 s, proc.DoEvents is called during this loop.
							if ((DateTime.Now - dtPauseTmp).TotalSeconds > 0.1)
							{
								dtPauseTmp = DateTime.Now;
								proc.DoEvents(true);
							}
							dEndTmp += t.Re;

							if (boStopCalcFFT) break;
						}
						dEndTmp /= arrComplexResult.Length;

						Func<Double, Boolean> y = (double tt) => { return !boStopCalcFFT; };

						// TakeWhile stops summing as soon as the stop flag is raised, so a
						// cancelled run yields a partial sum.
						Double RMS = arrComplexResult.Select(t => t.Re - dEndTmp).TakeWhile(y).Select(tt => tt * tt).Sum();
						RMS = 2.0 * Math.Sqrt(RMS / arrComplexResult.Length) / arrComplexResult.Length;
						Dispatcher.BeginInvoke(new Action(() =>
						{
							dU_sel = RMS; NotifyPropertyChanged("dU_sel");
						}));

						String st1 = String.Format("селект RMS = {0}, Fн= {2}, Fц= {3}, Fв= {4},  delta = {5}, предел {6} {1}", RMS, DateTime.Now, f1, f, f2, C8, iPredelU);
						Dispatcher.BeginInvoke(new Action(() =>
						{
							SendMsg(10001, 1, st1);
						}));
					}
				}
			}

			startTime = DateTime.Now;
			ts1 = DateTime.Now - dtStart;
			Dispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, string.Format("Рассчитали RMS {0}", ts1.TotalSeconds));
			}));
			startTime = DateTime.Now.AddSeconds(-9.0);
		}

		/// <summary>
		/// Scans fractional bin positions from 0.49 below to 0.51 above the bin expected for Freq,
		/// in 0.01 steps, and returns the largest Goertzel amplitude divided by √2. For example,
		/// 100 kHz with 1024 samples at sample_rate 1000 centres the scan on bin 102.4. Positions
		/// below dF1 are skipped, and the scan ends above dF2. It returns Double.MinValue for empty
		/// input, on stop, or when no position falls inside that range.
		/// </summary>
		private Double CorrectMax(Double Freq, Double[] arrIn)
		{
			Double res = Double.MinValue;
			if (arrIn == null || arrIn.Length == 0) return Double.MinValue;

			Double maxCorrectionTableFreq = 0, iRes;

			Double avg1 = Freq * arrIn.Length / ((Double)sample_rate * 1000.0);

			for (double i = avg1 - 0.49; i < avg1 + 0.51 && i < arrIn.Length / 2; i += 0.01)
			{
				if (boStopCalcFFT)	return Double.MinValue;
				
				Double FreqTmp = ((Double)sample_rate * 1000.0) * i / arrIn.Length;
				if (FreqTmp > dF2)
					break;

				if (FreqTmp < dF1)
					continue;
				iRes = common_proc.signal.goertzel(sample_rate * 1000.0, FreqTmp, arrIn, arrIn.Length) / Math.Sqrt(2.0);

				if (iRes > res) { res = iRes; maxCorrectionTableFreq = FreqTmp; }
			}
			String st_1 = String.Format("макс  стал {0:0.000} на частоте {1:0.000} кГц", res, maxCorrectionTableFreq / 1000.0);
			Dispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, st_1);
			}));

			return res;
		}

		private void btReCalcSin_Click(object sender, RoutedEventArgs e)
		{
			CalcSin();
		}

		/// <summary>
		/// Same toggle pattern as CalcSin, driving ThreadCalcFFT and boStopCalcFFT.
		/// </summary>
		private void CalcFFT()
		{
			boCalcFFT = !boCalcFFT;

			Dispatcher.Invoke(new Action(() =>
			{
				btCalcFFT.Content = boCalcFFT ? "Остановить расчёт" : "Расчёт FFT";
				indFind_FFT.IsFlashed = boCalcFFT;
			}));

			if (boCalcFFT)
			{
				boStopCalcFFT = false;
				ThreadCalcFFT = new Thread(new ThreadStart(DoCalcFFT));
				ThreadCalcFFT.Start();
			}
			else
			{
				boStopCalcFFT = true;
				ThreadCalcFFT.Join(100);
			}
		}

		private void btCalcFFT_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Resets the chart: it clears all tables and series, resets the axes and redraws. It also
		/// stamps startTime_GetRMS.
		/// </summary>
		private void ___Button___Button1__Click(object sender, RoutedEventArgs e)
		{
			startTime_GetRMS = DateTime.Now;
			ClearPointsAllGraphRZ();
			oxypGraphRZ.ResetAllAxes();
			oxypGraphRZ.RefreshPlot(false);
		}

		/// <summary>
		/// Every axis except index 1 gets its range recomputed from its data extent through
		/// proc.SetMin_Graph and proc.SetMax_Graph. Axis 1 keeps its limits.
		/// </summary>
		private void ___AutoMashtab__Click(object sender, RoutedEventArgs e)
		{
			if ( mm != null && mm.ModelRZ != null && mm.ModelRZ.Axes != null)
			for ( Int32 i = 0; i < mm.ModelRZ.Axes.Count; i++)
			{
				if ( i != 1 )
				{ 
				mm.ModelRZ.Axes[i].Minimum = proc.SetMin_Graph(mm.ModelRZ.Axes[i].DataMinimum);
				mm.ModelRZ.Axes[i].Maximum = proc.SetMax_Graph(mm.ModelRZ.Axes[i].DataMaximum);
				}
			}
			oxypGraphRZ.ResetAllAxes();
			oxypGraphRZ.RefreshPlot(false);
		}
		#endregion
	}
}
