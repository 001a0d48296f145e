/*
 * A window for a universal measuring input with four modes: low- and high-frequency voltage and
 * current. The mode (iCheckPribor), range (iCheckPredel), AC/DC (iCheckACDC), reading type and
 * display unit are kept in byte fields. Every settings handler rescales the bar gauge through
 * SetTextForPredel and sends the combined settings to the mediator as message 80, command 1.
 * ReceiveMsg takes message 180 from outside: commands 7, 13 and 35 carry readings to format and
 * show, and commands 36 and 37 set the range and mode toggles. The start handler sends the filter,
 * divider, zero, reading-type, settings and exchange-rate messages before command 901; the stop
 * handler sends 902.
 */
using DrvRetHF64;
using OxyPlot.Series;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using proc_func_const;

namespace RetomHF64_HAND.pribors
{
	public partial class Mult_IN_2_UNIVERSAL_ : WindowPribor
	{
		/// <summary>
		/// Static, so every window of this class shares it; it holds the sampling combo box index,
		/// and the constructor sets it to 9 for each new window.
		/// </summary>
		public static int iFreqSampl { get; set; }
		/// <summary>
		/// Divider sent with message 80, command 59 when the sampling index changes during a run;
		/// also static and shared.
		/// </summary>
		public static int iCountDiv { get; set; }
		/// <summary>
		/// RMS filter state sent with message 80, command 58: 1 on, 0 off.
		/// </summary>
		public byte iFilterRMS = 1;

		/// <summary>
		/// Range: 0 auto, 1 low, 2 high, as listed in InitComponent; it starts at high.
		/// </summary>
		public byte iCheckPredel = 2;
		/// <summary>
		/// Mode: 0 Uнч, 1 Iнч, 2 Iвч, 3 Uвч, matching the case labels in SetTextForPredel.
		/// </summary>
		public byte iCheckPribor = 0;
		/// <summary>
		/// 1 when the DC toggle is checked, otherwise 0 (AC).
		/// </summary>
		public byte iCheckACDC = 0;
		/// <summary>
		/// Reading type: 0 RMS, 1 average, 2 peak, as set by onInfoU.
		/// </summary>
		public byte iCheckInfo = 0;
		/// <summary>
		/// Display unit for voltage modes: 0 volts, 1 dB, 2 dBm, as set by on_dB_U.
		/// </summary>
		public byte iCheckVdB = 0;

		/// <summary>
		/// Sets the group header, which toggles are visible and enabled, and the gauge scale for
		/// one mode and range. Each gauge scale has three bands: about a tenth of the nominal
		/// limit, the limit itself, and an overrange top that is also the GraphRange. For 300 В
		/// these are 33, 300 and 330. A mode outside 0..3 changes nothing here, but the two closing
		/// messages are still sent.
		/// </summary>
		private void SetTextForPredel(int iPredel, int iPribor)
		{
			switch (iPribor)
			{
				case 0:		// Uнч
					{
						gbPribor.Header = "Напряжение Uнч";
						sp_AC_DC_U_UNI.Visibility = Visibility.Visible;
						t_AC.Visibility = t_DC.Visibility = Visibility.Visible;
						TB_U_Auto.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = true;
						sp_db_v_U_UNI.IsEnabled = true;
						TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Visible;

						sp_db_v_U_UNI.Visibility = Visibility.Visible;
						t_dB.Visibility = Visibility.Visible;
						t_dBm.Visibility = Visibility.Collapsed;

						TB_Lo.Content = "3 В";
						TB_Hi.Content = "300 В";
						// Auto (0) and high (2, via default) both get the 300 В scale; only low
						// (1) gets 3 В.
						switch (iPredel)
						{
							case 0:	//300B
								{
									DisplayU.BGWL.GraphRange = 330;
									DisplayU.BGWL.ComparativeMeasure = 0;
									DisplayU.BGWL.FeaturedMeasure = 0;
									DisplayU.BGWL.Legend = "Предел";
									DisplayU.BGWL.Units = "300 В";
									DisplayU.BGWL.QualitativeRanges[0].Maximum = 33;
									DisplayU.BGWL.QualitativeRanges[1].Maximum = 300;
									DisplayU.BGWL.QualitativeRanges[2].Maximum = 330;
									break;
								}
							case 1:	//3B
								{
									DisplayU.BGWL.GraphRange = 3.0;
									DisplayU.BGWL.ComparativeMeasure = 0;
									DisplayU.BGWL.FeaturedMeasure = 0;
									DisplayU.BGWL.Legend = "Предел";
									DisplayU.BGWL.Units = "3 В";
									DisplayU.BGWL.QualitativeRanges[0].Maximum = 0.3;
									DisplayU.BGWL.QualitativeRanges[1].Maximum = 3.0;
									DisplayU.BGWL.QualitativeRanges[2].Maximum = 3.3;
									break;
								}
							default:	// 300 В
								{
									DisplayU.BGWL.GraphRange = 330;
									DisplayU.BGWL.ComparativeMeasure = 0;
									DisplayU.BGWL.FeaturedMeasure = 0;
									DisplayU.BGWL.Legend = "Предел";
									DisplayU.BGWL.Units = "300 В";
									DisplayU.BGWL.QualitativeRanges[0].Maximum = 33;
									DisplayU.BGWL.QualitativeRanges[1].Maximum = 300;
									DisplayU.BGWL.QualitativeRanges[2].Maximum = 330;
									break;
								}
						}
						break;
					}
				case 2:	//	Iвч
					{
						gbPribor.Header = "Ток Iвч";
						sp_AC_DC_U_UNI.Visibility = Visibility.Hidden;
						t_AC.Visibility = t_DC.Visibility = Visibility.Hidden;
						TB_U_Auto.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = true;
						TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Visible;

						sp_db_v_U_UNI.Visibility = Visibility.Hidden;
						sp_db_v_U_UNI.IsEnabled = false;

						TB_Lo.Content = "100 мА";
						TB_Hi.Content = "1 А";
						// As with voltage, auto and high share the 1 А scale, and only low selects
						// the 100 мА scale with bands 10, 100 and 130.
						switch (iPredel)
						{
							case 0:	//1А
								{
									DisplayU.BGWL.GraphRange = 1.3;
									DisplayU.BGWL.ComparativeMeasure = 0;
									DisplayU.BGWL.FeaturedMeasure = 0;
									DisplayU.BGWL.Legend = "Предел";
									DisplayU.BGWL.Units = "1 А";
									DisplayU.BGWL.QualitativeRanges[0].Maximum = 0.1;
									DisplayU.BGWL.QualitativeRanges[1].Maximum = 1.0;
									DisplayU.BGWL.QualitativeRanges[2].Maximum = 1.3;
									break;
								}
							case 1:  //100мА
								{
									DisplayU.BGWL.GraphRange = 130;
									DisplayU.BGWL.ComparativeMeasure = 0;
									DisplayU.BGWL.FeaturedMeasure = 0;
									DisplayU.BGWL.Legend = "Предел";
									DisplayU.BGWL.Units = "100 мА";
									DisplayU.BGWL.QualitativeRanges[0].Maximum = 10;
									DisplayU.BGWL.QualitativeRanges[1].Maximum = 100;
									DisplayU.BGWL.QualitativeRanges[2].Maximum = 130;
									break;
								}
							default:	// 1А
								{
									DisplayU.BGWL.GraphRange = 1.3;
									DisplayU.BGWL.ComparativeMeasure = 0;
									DisplayU.BGWL.FeaturedMeasure = 0;
									DisplayU.BGWL.Legend = "Предел";
									DisplayU.BGWL.Units = "1 А";
									DisplayU.BGWL.QualitativeRanges[0].Maximum = 0.1;
									DisplayU.BGWL.QualitativeRanges[1].Maximum = 1.0;
									DisplayU.BGWL.QualitativeRanges[2].Maximum = 1.3;
									break;
								}
						}
						break;
					}
				case 1:	//	Iнч
					{
						gbPribor.Header = "Ток Iнч";
						sp_AC_DC_U_UNI.Visibility = Visibility.Visible;
						t_AC.Visibility = t_DC.Visibility = Visibility.Visible;

						TB_U_Auto.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = false;
						TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Hidden;

						sp_db_v_U_UNI.Visibility = Visibility.Hidden;
						sp_db_v_U_UNI.IsEnabled = false;

						TB_Lo.Content = "100 мА";
						TB_Hi.Content = "1 А";
						// For Iнч the range argument is ignored, and the range buttons are
						// disabled and hidden. The limit depends on AC/DC instead: DC gives 0.050,
						// so the bands are 0.005, 0.05 and 0.065. Any other iCheckACDC value keeps
						// the 35 мА default.
						double dLimitAmper = 0.035;
						DisplayU.BGWL.Units = "35 мА";
						switch (iCheckACDC)
						{
							case 0:
								dLimitAmper = 0.035;
								DisplayU.BGWL.Units = "35 мА";
								break;
							case 1:
								dLimitAmper = 0.050;
								DisplayU.BGWL.Units = "50 мА";
								break;
						}
						DisplayU.BGWL.Legend = "Предел";
						DisplayU.BGWL.GraphRange = dLimitAmper * 1.3;
						DisplayU.BGWL.ComparativeMeasure = 0;
						DisplayU.BGWL.FeaturedMeasure = 0;
						DisplayU.BGWL.QualitativeRanges[0].Maximum = dLimitAmper * 0.1;
						DisplayU.BGWL.QualitativeRanges[1].Maximum = dLimitAmper * 1.0;
						DisplayU.BGWL.QualitativeRanges[2].Maximum = dLimitAmper * 1.3;
						break;
					}
				case 3:	//	Uвч
					{
						gbPribor.Header = "Напряжение Uвч";
						sp_AC_DC_U_UNI.Visibility = Visibility.Hidden;
						t_AC.Visibility = t_DC.Visibility = Visibility.Hidden;

						TB_U_Auto.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = false;
						TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Hidden;

						sp_db_v_U_UNI.Visibility = Visibility.Visible;
						t_dBm.Visibility = Visibility.Visible;
						t_dB.Visibility = Visibility.Collapsed;

						sp_db_v_U_UNI.IsEnabled = true;

						TB_Lo.Content = "1 В";
						TB_Hi.Content = "100 В";
						// Uвч has one fixed 10 В scale regardless of range, and offers dBm instead
						// of dB as the unit choice.
						DisplayU.BGWL.GraphRange = 13;
						DisplayU.BGWL.ComparativeMeasure = 0;
						DisplayU.BGWL.FeaturedMeasure = 0;
						DisplayU.BGWL.Legend = "Предел";
						DisplayU.BGWL.Units = "10 В";
						DisplayU.BGWL.QualitativeRanges[0].Maximum = 1;
						DisplayU.BGWL.QualitativeRanges[1].Maximum = 10;
						DisplayU.BGWL.QualitativeRanges[2].Maximum = 13;
						break;
					}
			}
			// The zero-calibration button is shown only for the low-frequency modes when DC is
			// selected.
			switch (iPribor)
			{
				case 0:	// Uнч
				case 1:	//	Iнч
					btn_CalcZero.Visibility = iCheckACDC == 1 ? Visibility.Visible : Visibility.Collapsed;
					break;
				case 2:	//	Iвч
				case 3:	//	Uвч
					btn_CalcZero.Visibility = Visibility.Collapsed;
					break;
			}
			// Tells the mediator whether zero calibration is available: command 60 if the button
			// is collapsed, 61 if it is visible. It then sends a 0.0 reading with message 180,
			// command 35, the same pair ReceiveMsg treats as a new measurement.
			SendMsg(80, (uint)(btn_CalcZero.Visibility == Visibility.Collapsed ? 60 : 61), null);
			SendMsg(180, 35, 0.0);
		}

		protected void InitComponent()
		{
			// Предел измерений
			//		0	- Авто
			//		1	- нижний
			//		2	- верхний
			SetTextForPredel(iCheckPredel, iCheckPribor);
			// The sampling and filter panels are shown only when boDebug() returns true.
			if (boDebug())
			{
				spFreqSampl_Uni.Visibility = Visibility.Visible;
				spFiltr_Uni.Visibility = Visibility.Visible;
			}
			else
			{
				spFreqSampl_Uni.Visibility = Visibility.Collapsed;
				spFiltr_Uni.Visibility = Visibility.Collapsed;

			}
		}

		/// <summary>
		/// InitializeComponent must run before InitComponent, because SetTextForPredel uses the
		/// XAML controls. SetMediator comes before it too, since SetTextForPredel already sends
		/// messages. iCountDiv ends up 8, the second assignment.
		/// </summary>
		public Mult_IN_2_UNIVERSAL_(GroupMediator Mediator = null, object drv_ = null) : base()
		{
			drv = drv_;
			iFreqSampl = 9;
			iCountDiv = 20;
			iCountDiv = 8;
			InitializeComponent();

			SetMediator(Mediator);
			InitComponent();
		}

		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			// The base class handles the message first. This override then acts only on message
			// 180, reading each parameter's TypeCode, where null gives Empty.
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
			double dIzm;
			double dVal;
			byte iVal;
			if (message == 180)
			{
				TypeCode type1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
				TypeCode type2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
				TypeCode type3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
				switch (command)
				{
					case 13:
					case 7:
						{
							// Commands 7 and 13 carry the value as a double in oParam2. It is
							// shown in volts when mediator.boCorrectData is set, or in the raw
							// "ацп" format otherwise, and both gauge markers move to it.
							if (type2 == TypeCode.Double && oParam2 != null)
							{
								dVal = (double)oParam2;
								DisplayU.Indik1.Text = mediator.boCorrectData ? (string)proc.Convert(dVal, "0.000 В", CultureInfo.InvariantCulture) : dVal.ToString("ацп 0.000");
								DisplayU.BGWL.ComparativeMeasure = DisplayU.BGWL.FeaturedMeasure = dVal;
							}
							break;
						}
					case 35:
						{
							// Sentinel shown when oParam1 is null or is neither UInt64 nor Double;
							// a boxed int, for example, falls through and displays -111234.
							dIzm = -111234;
							if (oParam1 != null)
							{
								if (type1 == TypeCode.UInt64)
								{
									ulong ulVal = (ulong)oParam1;
									dIzm = ulVal;
								}
								if (type1 == TypeCode.Double)
								{
									dIzm = (double)oParam1;
								}
							}
							// Invoke runs the display update synchronously on the window's
							// dispatcher thread, so the caller waits until the text and gauge are
							// set.
							Dispatcher.Invoke(new Action(() =>
							{
								string tt = "0.000 В";
								string output = "-----";
								if (mediator.boCorrectData)
								{
									switch (iCheckPribor)
									{
										case 0://0.000 В	«Напряжение Uнч (U вых ГУПТ)
										case 3://0.000 В	«Напряжение Uвч (Uвх ГУПТ)
											tt = "0.000 В";
											double dValdB = dIzm;
											// With correction on, voltage modes choose between
											// plain volts and the two decibel forms through
											// proc.ConvertVTodB, passing 3 for дБн and 4 for дБм.
											switch (iCheckVdB)
											{
												case 0:
													output = (string)proc.Convert(dIzm, tt, CultureInfo.InvariantCulture);
													break;
												case 1:
													dValdB = proc.ConvertVTodB(dIzm, 3, 75, 1, 400);
													output = dValdB.ToString("0.00 дБн");
													break;
												case 2:
													dValdB = proc.ConvertVTodB(dIzm, 4, 75, 1, 400);
													output = dValdB.ToString("0.00 дБм");
													break;
											}

											break;
										case 1://0.000 А     «Ток Iнч (I выч)
										case 2://0.000 А     «Ток Iвч (I вх.)
											tt = "0.000 А";
											output = (string)proc.Convert(dIzm, tt, CultureInfo.InvariantCulture);
											break;
									}
								}
								// In DC low-frequency modes a reading with no minus sign gets an
								// explicit plus, so "1.234 В" becomes "+1.234 В". Without
								// correction the raw value is shown instead.
								DisplayU.Indik1.Text = mediator.boCorrectData ?
								(
									(iCheckPribor == 0 || iCheckPribor == 1)
									&& (iCheckACDC == 1
										&& output.IndexOf("-") < 0)
									? "+" + output
									: output
								) :
								dIzm.ToString("ацп 0.000");
								// Text holding both signs is passed on through message 10001, the
								// channel this class uses for its status strings.
								if (DisplayU.Indik1.Text.IndexOf("-") >= 0 && DisplayU.Indik1.Text.IndexOf("+") >= 0)
								{
									SendMsg(10001, 1, DisplayU.Indik1.Text);
								}

								// The gauge markers always get the numeric value, including the
								// -111234 sentinel.
								DisplayU.BGWL.ComparativeMeasure = DisplayU.BGWL.FeaturedMeasure = dIzm;
							}));
						}
						break;
					case 37:	// SetPredelRIn
						{
							// Command 37 sets the mode from a byte; values above 3 become 0.
							// Exactly one of the four mode buttons is checked, and the scale is
							// rebuilt for the new mode. iCheckPribor itself is not assigned here.
							if (type1 == TypeCode.Byte && oParam1 != null)
							{
								iVal = (byte)oParam1;
								if (iVal > 3)
								{
									iVal = 0;
								}
								switch (iVal)
								{
									case 0:
										{
											winMult_IN_2_UNIVERSAL_.ULF.IsChecked = true;
											winMult_IN_2_UNIVERSAL_.ILF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.IHF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.UHF.IsChecked = false;
											break;
										}
									case 1:
										{
											winMult_IN_2_UNIVERSAL_.ULF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.ILF.IsChecked = true;
											winMult_IN_2_UNIVERSAL_.IHF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.UHF.IsChecked = false;
											break;
										}
									case 2:
										{
											winMult_IN_2_UNIVERSAL_.ULF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.ILF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.IHF.IsChecked = true;
											winMult_IN_2_UNIVERSAL_.UHF.IsChecked = false;
											break;
										}
									case 3:
										{
											winMult_IN_2_UNIVERSAL_.ULF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.ILF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.IHF.IsChecked = false;
											winMult_IN_2_UNIVERSAL_.UHF.IsChecked = true;
											break;
										}
								}

								SetTextForPredel(iCheckPredel, iVal);
							}

							break;
						}
					case 36:	// SetPredel
						{
							// Command 36 sets the range from a byte; values above 2 become 1
							// (low). A value of 0 unchecks both Lo and Hi but leaves TB_U_Auto as
							// it was.
							if (type1 == TypeCode.Byte && oParam1 != null)
							{
								iVal = (byte)oParam1;
								if (iVal > 2)
								{
									iVal = 1;
								}

								winMult_IN_2_UNIVERSAL_.TB_Lo.IsChecked = iVal == 1;
								winMult_IN_2_UNIVERSAL_.TB_Hi.IsChecked = iVal == 2;

								SetTextForPredel(iVal, iCheckPribor);
							}

							break;
						}
				}
			}
		}
		#region  Функции, устанавливающие параметры

		private void onCheck(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Keeps the three range toggles mutually exclusive. It then rescales the gauge, announces
		/// the range as message 180, command 36, and resends the combined settings.
		/// </summary>
		private void onPredel(object sender, RoutedEventArgs e)
		{
			ToggleButton tmpTB = (ToggleButton)sender;
			if (tmpTB != null)
			{
				switch (tmpTB.Name)
				{
					case "TB_U_Auto":
						if (winMult_IN_2_UNIVERSAL_.TB_U_Auto.IsChecked == true)
						{
							iCheckPredel = 0;
							winMult_IN_2_UNIVERSAL_.TB_Lo.IsChecked = false;
							winMult_IN_2_UNIVERSAL_.TB_Hi.IsChecked = false;
						}
						break;
					case "TB_Lo":
						if (winMult_IN_2_UNIVERSAL_.TB_Lo.IsChecked == true)
						{
							iCheckPredel = 1;
							winMult_IN_2_UNIVERSAL_.TB_U_Auto.IsChecked = false;
							winMult_IN_2_UNIVERSAL_.TB_Hi.IsChecked = false;
						}
						break;
					case "TB_Hi":
						if (winMult_IN_2_UNIVERSAL_.TB_Hi.IsChecked == true)
						{
							iCheckPredel = 2;
							winMult_IN_2_UNIVERSAL_.TB_U_Auto.IsChecked = false;
							winMult_IN_2_UNIVERSAL_.TB_Lo.IsChecked = false;
						}
						break;
				}
			}
			// The user unchecking the only checked toggle leaves none checked. The range then
			// falls back to high (2) and Hi is checked again; for example, clicking an already
			// checked Hi keeps Hi.
			if (winMult_IN_2_UNIVERSAL_.TB_Hi.IsChecked == false &&
					winMult_IN_2_UNIVERSAL_.TB_Lo.IsChecked == false &&
					winMult_IN_2_UNIVERSAL_.TB_U_Auto.IsChecked == false)
			{
				iCheckPredel = 0;
				iCheckPredel = 2;
				winMult_IN_2_UNIVERSAL_.TB_Hi.IsChecked = true;

			}

			SetTextForPredel(iCheckPredel, iCheckPribor);
			SendMsg(180, 36, iCheckPredel);
			SendMsg(80, 1, iCheckPribor, iCheckPredel, iCheckACDC);
		}

		private void on_dB_U(object sender, RoutedEventArgs e)
		{
			// The first checked of volts, dB and dBm wins, and none checked gives 0. Reading
			// .Value requires each of the three IsChecked values to be non-null.
			iCheckVdB = winMult_IN_2_UNIVERSAL_.t_V.IsChecked.Value ? (byte)0 :
							winMult_IN_2_UNIVERSAL_.t_dB.IsChecked.Value ? (byte)1 :
									(byte)(winMult_IN_2_UNIVERSAL_.t_dBm.IsChecked.Value ? 2 :
											0); ;

		}
		private void onRin(object sender, RoutedEventArgs e)
		{
			// The mode comes from the first checked button, with 0 if none is checked. It is
			// announced as message 180, command 37, and then with the full settings; this handler
			// does not rescale the gauge itself.
			iCheckPribor =
				winMult_IN_2_UNIVERSAL_.ULF.IsChecked == true ? (byte)0 :
					winMult_IN_2_UNIVERSAL_.ILF.IsChecked == true ? (byte)1 :
						winMult_IN_2_UNIVERSAL_.IHF.IsChecked == true ? (byte)2 :
							winMult_IN_2_UNIVERSAL_.UHF.IsChecked == true ? (byte)3 : (byte)0;
			SendMsg(180, 37, iCheckPribor);
			SendMsg(80, 1, iCheckPribor, iCheckPredel, iCheckACDC);
		}

		private void onInfoU(object sender, RoutedEventArgs e)
		{
			String tag = ((RadioButton)sender).Name;
			// RMS is checked first, then average, then peak; with none checked the type stays 0.
			// The result goes out as message 80, command 67.
			iCheckInfo = 0;
			if (winMult_IN_2_UNIVERSAL_.TB_U_RMS.IsChecked == true)
			{
				iCheckInfo = 0;
			}
			else if (winMult_IN_2_UNIVERSAL_.TB_U_Average.IsChecked == true)
			{
				iCheckInfo = 1;
			}
			else if (winMult_IN_2_UNIVERSAL_.TB_U_Peak.IsChecked == true)
			{
				iCheckInfo = 2;
			}
			SendMsg(80, 67, iCheckInfo);
		}

		private void onClickGetData_U(object sender, RoutedEventArgs e)
		{
			// The log line is queued with BeginInvoke, so it runs after this handler returns,
			// after the two requests below have been sent.
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, "Изм 1 запрос на данные");
			}));
			SendMsg(20, 25, null);
			SendMsg(20, 45, null);
		}

		private void onClickGetData_Send(object sender, RoutedEventArgs e)
		{
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, "Изм 1 Готовим тестовую посылку");
			}));
			Int32 iPos, iSize;
			// Sends 10000 packets of 503 bytes, each with header bytes 8, 25 and the packet index
			// masked to a byte. For index 300 the third byte is 44. The payload alternates
			// proc.LoByte and proc.HiByte of the index, because the inner loop advances j twice
			// per pass.
			iPos = 10000;
			iSize = 500;
			Byte[] data = new byte[iSize + 3];
			for (int i = 0; i < iPos; i++)
			{
				data = new byte[iSize + 3];
				data[0] = (byte)8;
				data[1] = (byte)25;
				data[2] = (byte)(i & 0xff);
				for (int j = 0; j < iSize; j++)
				{
					data[j + 3] = (byte)(proc.LoByte((Int16)i) & 0xff);
					j++;
					data[j + 3] = (byte)(proc.HiByte((Int16)i) & 0xff);
				}
				SendMsg(20, 24, data);
			}
			// The closing packet uses 0x92 as its second byte and carries the count 10000 in place
			// of an index.
			data = new byte[iSize + 3];
			data[0] = (byte)8;
			data[1] = (byte)(0x92);
			data[2] = (byte)(iPos & 0xff);
			for (int j = 0; j < iSize; j++)
			{
				data[j + 3] = (byte)(proc.LoByte((Int16)iPos) & 0xff);
				j++;
				data[j + 3] = (byte)(proc.HiByte((Int16)iPos) & 0xff);
			}
			SendMsg(20, 24, data);
			// All packets are sent synchronously on the UI thread; both queued log lines appear
			// only after the handler finishes.
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, "Изм 1 Готова тестовая посылка");
			}));
		}
		private void btnOnOffGeneratorOn(object sender, RoutedEventArgs e)
		{
			// Starting locks the settings group and enables the data request button.
			boStart = true;
			gbPribor_ADC2_Univ.IsEnabled = false;
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, "Изм АЦП 2 вкл");
			}));
			btnGetData.IsEnabled = true;
			// When mediator.boMakeZero is set, the user is asked about zero calibration. A Yes
			// sends message 80, command 55 and shows a 30-second wait box.
			if (mediator.boMakeZero == true)
			{

				if (MessageBoxEx.Show("Произвести калибровку нуля?\n\nВремя калибровки ~30 сек", "Внимание !!!", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No, 5000) == MessageBoxResult.Yes)
				{
					SendMsg(80, 55, null);
					MessageBoxEx.Show("Подождите 30 сек. производится калибровка нуля", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, 30000);
				}
			}
			// Only exchange modes 3 and 4 are reached here: 48 with corrected data, 96 for raw
			// data.
			uint iDifReceive = 4;
			byte iModeSpeedExchange = 3;
			if (!mediator.boCorrectData)
			{
				iModeSpeedExchange = 4;
			}
			switch (iModeSpeedExchange)
			{
				case 0:
					iDifReceive = 4;
					break;
				case 1:
					iDifReceive = 8;
					break;
				case 2:
					iDifReceive = 24;
					break;
				case 3:
					iDifReceive = 48;
					break;
				case 4:
					iDifReceive = 96;
					break;
			}
			// Low-frequency modes turn the RMS filter on and send divider 250; high-frequency
			// modes turn it off and send 8. Command 59 is the same one onFreqSampl uses.
			if (iCheckPribor == 1 || iCheckPribor == 0)
			{
				btnOnOff_FilterRms_On(null, null);
				SendMsg(80, 59, (byte)250);
			}
			else
			{
				btnOnOff_FilterRms_Off(null, null);
				SendMsg(80, 59, (byte)8);
			}
			// The remaining settings are resent in a fixed order, and command 901 comes last,
			// after the zero, reading-type, combined-settings and exchange-rate messages.
			SendMsg(80, (uint)(btn_CalcZero.Visibility == Visibility.Collapsed ? 60 : 61), null);
			SendMsg(80, 67, iCheckInfo);
			SendMsg(80, 1, iCheckPribor, iCheckPredel, iCheckACDC);
			SendMsg(80, 56, iDifReceive, null);
			SendMsg(80, 901, null);
		}

		private void btnOnOffGeneratorOff(object sender, RoutedEventArgs e)
		{
			// Stopping unlocks the settings group, sends command 902 and disables the data request
			// button.
			boStart = false;
			gbPribor_ADC2_Univ.IsEnabled = true;
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				SendMsg(10001, 1, "Изм АЦП 2 выкл");
			}));
			SendMsg(80, 902, null);
			btnGetData.IsEnabled = false;
		}
		private void on_AC_DC(object sender, RoutedEventArgs e)
		{
			// Proceeds only when the window and both toggles are assigned and both have a definite
			// checked state. DC checked gives 1, anything else 0. Then it rescales the gauge,
			// since the Iнч limit and the zero button depend on AC/DC, and resends the settings.
			if (winMult_IN_2_UNIVERSAL_.t_AC != null &&
					winMult_IN_2_UNIVERSAL_.t_DC != null &&
					winMult_IN_2_UNIVERSAL_ != null)
			{
				if (winMult_IN_2_UNIVERSAL_.t_DC.IsChecked.HasValue
						&& winMult_IN_2_UNIVERSAL_.t_AC.IsChecked.HasValue
						)
				{
					iCheckACDC = winMult_IN_2_UNIVERSAL_.t_DC.IsChecked == true ? (byte)1 :
												winMult_IN_2_UNIVERSAL_.t_AC.IsChecked == true ? (byte)0 : (byte)0;
					SetTextForPredel(iCheckPredel, iCheckPribor);
					SendMsg(80, 1, iCheckPribor, iCheckPredel, iCheckACDC);
				}
			}
		}

		/// <summary>
		/// Also called with null arguments from the start handler for the low-frequency modes.
		/// </summary>
		private void btnOnOff_FilterRms_On(object sender, RoutedEventArgs e)
		{
			iFilterRMS = 1;
			SendMsg(80, 58, iFilterRMS);
		}

		/// <summary>
		/// Also called with null arguments from the start handler for the high-frequency modes.
		/// </summary>
		private void btnOnOff_FilterRms_Off(object sender, RoutedEventArgs e)
		{
			iFilterRMS = 0;
			SendMsg(80, 58, iFilterRMS);
		}

		private void onFreqSampl(object sender, SelectionChangedEventArgs e)
		{
			ComboBox tmpCB = (ComboBox)sender;
			if (tmpCB != null)
			{
				// The combo box index is stored even when stopped, but the divider is sent only
				// while running. Index 3 gives 50. An index of -1 casts to 255, which matches no
				// case and keeps 8.
				iFreqSampl = (byte)tmpCB.SelectedIndex;
				if (boStart)
				{
					iCountDiv = 8;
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
							iCountDiv = 7;
							break;
						case 6:
							iCountDiv = 6;
							break;
						case 7:
							iCountDiv = 5;
							break;
						case 8:
							iCountDiv = 4;
							break;

						case 9:
							iCountDiv = 250;
							break;
					}

					SendMsg(80, 59, (byte)iCountDiv);
				}

			}
		}

		#endregion

		private void btn_CalcZero_Click(object sender, RoutedEventArgs e)
		{
			// Asks the mediator for zero calibration; the button is visible only in DC
			// low-frequency modes.
			SendMsg(80, 62, null);
		}
	}
}
