/*
 * WPF window code that selects the input range, input resistance, timing and divider for one
 * measuring channel, starts and stops the generator, and shows the value delivered by PR_SET_FREQ
 * messages. Every UI handler stores its choice in byte fields and passes it on through SendMsg,
 * while ReceiveMsg applies commands coming from other windows, the driver tick and the PR_AR_APNCH
 * channel. Two range layouts exist: iSkin 0 shows three buttons, and iSkin 1 shows four, adding a
 * middle range. Each driver tick decides which layout is shown. Range state is kept as two values:
 * iPredelU is the selection, where 0 means auto, and iPredelU_real is the range actually applied,
 * which is 2 under auto. SetPredel is the common exit that broadcasts both values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

using RetomHF64_HAND.Properties;
using DrvRetHF64;
using proc_func_const;

namespace RetomHF64_HAND.pribors
{
	public partial class Mult_IN_1_F : WindowPribor
	{
	    private byte _iPredelUReal;

	    /// <summary>
	    /// Effective range (1, 2 or 3) sent to the generator. Every assignment asks proc to refresh
	    /// the visibility of lb1, lb10 and lb100, even when the value is unchanged.
	    /// </summary>
	    public byte iPredelU_real

	    {
	        get { return _iPredelUReal; }

	        set
	        {
	            _iPredelUReal = value;

	            proc.UpdateVisibleDataFrameworkElement(lb1);
	            proc.UpdateVisibleDataFrameworkElement(lb10);
	            proc.UpdateVisibleDataFrameworkElement(lb100);
            }
	    }

		/// <summary>
		/// Selected range: 0 auto, 1 Lo, 2 Hi, 3 Mid, as mapped by the range handlers.
		/// </summary>
		public byte iPredelU = 2;

		/// <summary>
		/// Input resistance: 0, 1 and 2 match RB_R_0, RB_R_75 and RB_R_600. A PR_RIN value of 3 is
		/// kept but leaves all three radio buttons unchecked.
		/// </summary>
		public byte iPredelR;
		/// <summary>
		/// Only 1, 2 or 10, set by onTimeIzm.
		/// </summary>
		public byte iTime = 1;
		public byte iCheckInfo;

		/// <summary>
		/// 1 selects divider 8 and 0 selects divider 250. This field alone decides the divider
		/// passed to StartIn1.
		/// </summary>
		public byte i_LFHF = 1;

        /// <summary>
        /// These are static, so every instance shares them, and each constructor resets them to 2,
        /// 20 and 50.
        /// </summary>
        static public int iFreqSampl { get; set; }
        static public int iCountDiv { get; set; }
        static private byte ICountMax { get; set; }

		double[]				dArrF;
		byte					bTekCount;

		double					dF_pred;
		double					dF_Tek;

		/// <summary>
		/// 0 selects the three-button range panel and 1 the four-button panel. Set on every driver
		/// tick from the driver's three-range check.
		/// </summary>
		private int _iSkin;
		public int iSkin
		{
			get { return _iSkin; }
			// Refreshes grMAIN's background and the visibility of both panel pairs, so only the
			// layout matching the new value is shown.
			set
			{
				_iSkin = value;
				UpdateBGDataFrameworkElement(grMAIN);
				UpdateVisibleDataFrameworkElement(spPredel_ADC1_F);
				UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC1_F);
				UpdateVisibleDataFrameworkElement(spPredel_ADC1_F_Old);
				UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC1_F_Old);
				NotifyPropertyChanged("iSkin"); //Не трогать!!!
			}
		}

		private double _dF;
		public double dF
		{
			get { return _dF; }
			// Refreshes Indikator. Callers in ReceiveMsg also raise the change notification
			// explicitly.
			set
			{
				_dF = value;
				UpdateDataFrameworkElement(Indikator);
			}
		}

		/// <summary>
		/// The iPredel argument does not affect the result: every call sets the Marker scale to
		/// 0..1.25e6 and sends PR_SET_PPS with 0.0.
		/// </summary>
		void SetTextForPredel(int iPredel)
		{
		    Marker.Maximum = 1.25e6;
		    Marker.Minimum = 0;

            SendMsg(PR_AR_APNCH, PR_SET_PPS, (double)0, null, null, null, null, null);
        }

		protected void InitComponent()
		{
			// The chained assignment sets both iPredelU and iPredelU_real to 2 before the scale is
			// set. Checking then enables controls for that starting state.
			SetTextForPredel(iPredelU_real = iPredelU = 2);

			Checking();
		}

		/// <summary>
		/// Order matters. iSkin is assigned after InitializeComponent because its setter touches
		/// named elements, and SetMediator runs before InitComponent because InitComponent reaches
		/// SendMsg.
		/// </summary>
		public Mult_IN_1_F(GroupMediator Mediator = null)
		{
			DataContext = this;
			iFreqSampl = 2;
            iCountDiv = 20;
            ICountMax = 50;

			// Allocated before InitializeComponent, with the ICountMax length (50) set just above.
			dArrF = new double[ICountMax];
			InitializeComponent();
			// Hands this window's connection label and on/off button to base-class fields.
			lbRetomHFConnect = this.lpRetomHFConnect;
			iSkin = 0;
			SetMediator(Mediator);
			InitComponent();
			tbOnOff = btnOnOffGenerator;
		}

		/// <summary>
		/// The base class handles the message first. The checks below are separate ifs, not
		/// else-ifs, so one message can match several of them.
		/// </summary>
		public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
		{
			base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

			if (message == PR_GENERATOR && command == PR_OFF_WINDOW)
			{
				// Ignores the PR_OFF_WINDOW this window sends itself from btnOnOffGeneratorOff. A
				// shutdown from any other source switches this window off.
				if (oParam1 == null || (oParam1 != this))
				{
					if (btnOnOffGenerator.IsChecked != null && btnOnOffGenerator.IsChecked == true)
					{
						btnOnOffGenerator.IsChecked = false;
						btnOnOffGeneratorOff(null, null);
					}
				}
			}
		
			// Commands 1 and 131 from any other source turn the generator on if the button is
			// currently off.
			if (message == PR_GENERATOR && (command == 1 || command == 131))
			{
				if (oParam1 == null || (!oParam1.Equals(this)))
				{
					if (btnOnOffGenerator.IsChecked != null)
					{
						if (!((bool)btnOnOffGenerator.IsChecked))
						{
							btnOnOffGenerator.IsChecked = true;
							btnOnOffGeneratorOn(null, null);
						}
					}
				}
			}

			// Only applies when the pause targets this window. If the button is still checked, the
			// On handler runs again, and that handler returns early while the window is hidden.
			if (message == PR_GENERATOR && command == PR_PAUSE && object.Equals(oParam1, this))
			{
				if (btnOnOffGenerator.IsChecked != null)
				{
					if (btnOnOffGenerator.IsChecked == true)
					{
						btnOnOffGenerator.IsChecked = true;
						btnOnOffGeneratorOn(null, null);
					}
				}
			}

			if (message == PR_CONSOLE_DRV && command == PR_DRV_TICK)
			{
				// The driver is queried on the calling thread, and only the UI update is
				// marshalled through Dispatcher.Invoke.
				bool ADC1_3Predel = false;
				if (drv != null)
				{
					RetomInformation RI = drv.GetRI();
					RetomHF64_Parameters cParameters = drv._RetomHF64_Parameters_;
					if (cParameters != null) ADC1_3Predel = cParameters.ChecADC1_3Predel(RI);
				}
				Dispatcher.Invoke(new Action(() =>
				{
					iSkin = ADC1_3Predel ? 1 : 0;

					// If the three-range hardware is gone while range 3 is applied, the window
					// falls back to range 2 and rebroadcasts through SetPredel.
					if (!ADC1_3Predel && iPredelU_real == 3)
					{
						iPredelU_real = (byte)(iPredelU = 2);
						SetPredel();
					}
				}));
			}

			if (message == PR_AR_APNCH)
			{
				// Type codes are taken up front so each command can check its payload. A byte[]
				// reports TypeCode.Object, and null reports Empty.
				TypeCode tc1 = oParam1 != null ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;
				TypeCode tc2 = oParam2 != null ? Type.GetTypeCode(oParam2.GetType()) : TypeCode.Empty;
				TypeCode tc3 = oParam3 != null ? Type.GetTypeCode(oParam3.GetType()) : TypeCode.Empty;

				if (command == PR_RIN)
				{
					if (tc1 == TypeCode.Byte && oParam1 != null)
					{
						byte iParam = (byte)oParam1;

						// Values above 3 become 0. For example, 5 becomes 0 and checks RB_R_0.
						if (iParam > 3) iParam = 0;

						iPredelR = iParam;

						winMult_IN_1_F.RB_R_0.IsChecked = (iParam == 0 ? true : false);
						winMult_IN_1_F.RB_R_75.IsChecked = (iParam == 1 ? true : false);
						winMult_IN_1_F.RB_R_600.IsChecked = (iParam == 2 ? true : false);
					}
				}

				if (command == PR_SET_PRESEL)
				{
					if (tc1 == TypeCode.Byte)
					{
						// oParam3 marks the sender, since SetPredel passes this. The flag is not
						// consulted below.
						bool bo = oParam3 != null && oParam3 == this;

						if (oParam1 != null)
						{
							byte Param1 = (byte)oParam1;
							// oParam2 must be a boxed byte when present. When it is absent, the
							// effective range copies the selected range.
							byte Param2 = oParam2 != null ? (byte)oParam2 : (byte)Param1;

                            iPredelU_real = Param2;

                            bool bbb = false;
                            if (drv != null)
                            {
                                RetomInformation RI = drv.GetRI();
                                RetomHF64_Parameters cParameters = drv._RetomHF64_Parameters_;
                                if (cParameters != null) bbb = cParameters.ChecADC1_3Predel(RI);
                            }

                            // The maximum allowed range is 3 only when the driver reports
                            // three-range support. Example: Param1=3, Param2=3 with no support
                            // gives last=2, so the selection reverts to auto (0) with effective
                            // range 2.
                            int last = bbb ? 3 : 2;
                            if ((Param2 > last) || (Param2 == 0))
					        {
					            Param1 = 0; iPredelU_real = 2;
					        }

                            // Param1 is only replaced in the case above. A selection of 3 with
                            // Param2=2 stays 3.
                            iPredelU = Param1;

							winMult_IN_1_F.TB_U_Auto.IsChecked = (Param1 == 0 ? true : false);
							winMult_IN_1_F.TB_Lo.IsChecked = (Param1 == 1 ? true : false);
							winMult_IN_1_F.TB_Hi.IsChecked = (Param1 == 2 ? true : false);
							winMult_IN_1_F.TB_Mid.IsChecked = (Param1 == 3 ? true : false);

							// The three-button layout has no middle button, so TB_Hi1 represents
							// both 2 and 3.
							winMult_IN_1_F.TB_U_Auto1.IsChecked = (Param1 == 0 ? true : false);
							winMult_IN_1_F.TB_Lo1.IsChecked = (Param1 == 1 ? true : false);
							winMult_IN_1_F.TB_Hi1.IsChecked = (Param1 == 2 || Param1 == 3 ? true : false);

							SetTextForPredel(iPredelU_real);
						}
					}
				}

				if (command == PR_SET_PPS)
				{
					if (tc1 == TypeCode.Double)
					{
						double dParam = oParam1 != null ? (double)oParam1 : 0;
					}
				}

				if (command == PR_SET_FREQ)
				{
					// Any non-primitive payload lands here and must be a byte[], or the cast
					// throws. Arrays of 6 bytes or fewer are ignored.
					if (tc1 == TypeCode.Object)
					{
						if (oParam1 != null)
						{
							byte[] barrParam = (byte[])oParam1;

							if (barrParam.Length > 6)
							{
								// Bytes 3–6 are combined through proc.MakeUInt16 and MakeUInt32
								// into one 32-bit value. Bytes 0–2 are not read.
								UInt16 Lo = proc.MakeUInt16(barrParam[4], barrParam[3]);
								UInt32 Lo1 = proc.MakeUInt32(proc.MakeUInt16(barrParam[6], barrParam[5]), Lo);

								double Freq = Lo1;
								// Correction is applied only when the mediator requests it and
								// driver parameters exist. Double payloads below are always shown
								// uncorrected.
								if (mediator.boCorrectData && drv != null)
								{
									RetomHF64_Parameters cParameters = drv._RetomHF64_Parameters_;
									if (cParameters != null)
										cParameters.ADC1.CorrectF(ref Freq);
								}
								Dispatcher.Invoke(new Action(() =>
								{
									dF = Freq;
									NotifyPropertyChanged("dF"); //Не трогать!!!
						}));
							}
						}
					}
					else if (tc1 == TypeCode.Double)
					{
						double dParam = oParam1 != null ? (double)oParam1 : 0;
						Dispatcher.Invoke(new Action(() =>
						{
							dF = dParam;
							NotifyPropertyChanged("dF");
						}));
                    }
				}
			}

		}

		private void onCheck(object sender, RoutedEventArgs e)
		{

		}

		private void on_dB_U(object sender, RoutedEventArgs e)
		{

		}

		void Checking()
		{
			// With 600 selected (iPredelR 2), only the four-button layout's Hi and Auto are
			// disabled. TB_Hi1 and TB_U_Auto1 stay enabled.
			winMult_IN_1_F.TB_Hi.IsEnabled = (!(iPredelR == 2));
			winMult_IN_1_F.TB_U_Auto.IsEnabled = (!(iPredelR == 2));

			// RB_R_600 stays enabled only when the effective range is not 2 and auto is not
			// selected. Since auto always forces 2, selecting auto disables it.
			winMult_IN_1_F.RB_R_600.IsEnabled = iPredelU_real != 2 && iPredelU != 0;
		}

		/// <summary>
		/// Shared click handler for both layouts. Clicking a checked ToggleButton unchecks it, so
		/// each case re-checks its button to get radio-like behaviour.
		/// </summary>
		private void onPredel(object sender, RoutedEventArgs e)
		{
			string cName = ((ToggleButton)sender).Name;

            int iSk = iSkin;
            switch (iSk)
            {
                case 0:
                    switch (cName)
                    {
                        case "TB_U_Auto1":
                            if (winMult_IN_1_F.TB_U_Auto1.IsChecked == false)
                                winMult_IN_1_F.TB_U_Auto1.IsChecked = true;
                            // Auto still applies range 2 as the effective range.
                            iPredelU = 0; iPredelU_real = 2;
						    winMult_IN_1_F.TB_Lo1.IsChecked = false;
						    winMult_IN_1_F.TB_Hi1.IsChecked = false;
                            break;
                        case "TB_Lo1":
                            if (winMult_IN_1_F.TB_Lo1.IsChecked == false)
                                winMult_IN_1_F.TB_Lo1.IsChecked = true;
                            iPredelU = iPredelU_real = 1;
						    winMult_IN_1_F.TB_U_Auto1.IsChecked = false;
						    winMult_IN_1_F.TB_Hi1.IsChecked = false;
                            break;
                        case "TB_Hi1":
                            if (winMult_IN_1_F.TB_Hi1.IsChecked == false)
                                winMult_IN_1_F.TB_Hi1.IsChecked = true;
                            iPredelU = iPredelU_real = 2;
						    winMult_IN_1_F.TB_U_Auto1.IsChecked = false;
						    winMult_IN_1_F.TB_Lo1.IsChecked = false;
							// Hi is not combined with the 600 input, so the resistance drops back
							// to 0. The change is only sent later, when the PR_RIN path next runs.
							if (iPredelR == 2) iPredelR = 0;
                            break;
                    }
                    // If every button ended up unchecked, auto is selected, but TB_Hi1 is the
                    // button shown checked.
                    if (winMult_IN_1_F.TB_U_Auto1.IsChecked == false && winMult_IN_1_F.TB_Lo1.IsChecked == false && winMult_IN_1_F.TB_Hi1.IsChecked == false)
					{
						iPredelU = 0; iPredelU_real = 2;
						if (iPredelR == 2) iPredelR = 0;
						winMult_IN_1_F.TB_Hi1.IsChecked = true;
					}
                    break;
                case 1:
                    switch (cName)
                    {
                        case "TB_U_Auto":
                            if (winMult_IN_1_F.TB_U_Auto.IsChecked == false)
                                winMult_IN_1_F.TB_U_Auto.IsChecked = true;
                            iPredelU = 0; iPredelU_real = 2;
						    winMult_IN_1_F.TB_Lo.IsChecked = false;
						    winMult_IN_1_F.TB_Mid.IsChecked = false;
						    winMult_IN_1_F.TB_Hi.IsChecked = false;
                            break;
                        case "TB_Lo":
                            if (winMult_IN_1_F.TB_Lo.IsChecked == false)
                                winMult_IN_1_F.TB_Lo.IsChecked = true;
                            iPredelU = iPredelU_real = 1;
						    winMult_IN_1_F.TB_U_Auto.IsChecked = false;
						    winMult_IN_1_F.TB_Mid.IsChecked = false;
						    winMult_IN_1_F.TB_Hi.IsChecked = false;
                            break;
                        case "TB_Mid":
                            if (winMult_IN_1_F.TB_Mid.IsChecked == false)
                                winMult_IN_1_F.TB_Mid.IsChecked = true;
                            iPredelU = iPredelU_real = 3;
						    winMult_IN_1_F.TB_U_Auto.IsChecked = false;
						    winMult_IN_1_F.TB_Lo.IsChecked = false;
						    winMult_IN_1_F.TB_Hi.IsChecked = false;
                            break;
                        case "TB_Hi":
                            if (winMult_IN_1_F.TB_Hi.IsChecked == false)
                                winMult_IN_1_F.TB_Hi.IsChecked = true;
                            iPredelU = iPredelU_real = 2;
						    winMult_IN_1_F.TB_U_Auto.IsChecked = false;
						    winMult_IN_1_F.TB_Mid.IsChecked = false;
						    winMult_IN_1_F.TB_Lo.IsChecked = false;
							if (iPredelR == 2) iPredelR = 0;
                            break;
                    }
                    if (winMult_IN_1_F.TB_U_Auto.IsChecked == false && winMult_IN_1_F.TB_Lo.IsChecked == false && winMult_IN_1_F.TB_Mid.IsChecked == false && winMult_IN_1_F.TB_Hi.IsChecked == false)
					{
						iPredelU = 0; iPredelU_real = 2;
						if (iPredelR == 2) iPredelR = 0;
						winMult_IN_1_F.TB_Hi.IsChecked = true;
					}
                    break;
            }

            // Runs even when iSkin is neither 0 nor 1, resending the unchanged ranges.
            SetPredel();
		}

		/// <summary>
		/// Acts only when the clicked button became checked. It changes iPredelU only, so SetPredel
		/// sends whatever effective range was already set.
		/// </summary>
		private void onPredel_(object sender, RoutedEventArgs e)
		{
			switch (((ToggleButton)sender).Name)
			{
				case "TB_U_Auto":
					if (winMult_IN_1_F.TB_U_Auto.IsChecked == true)
					{
						iPredelU = 0;
						winMult_IN_1_F.TB_Lo.IsChecked = false;
						winMult_IN_1_F.TB_Hi.IsChecked = false;
					}
					break;
				case "TB_Lo":
					if (winMult_IN_1_F.TB_Lo.IsChecked == true)
					{
						iPredelU = 1;
						winMult_IN_1_F.TB_U_Auto.IsChecked = false;
						winMult_IN_1_F.TB_Hi.IsChecked = false;
					}
					break;
				case "TB_Hi":
					if (winMult_IN_1_F.TB_Hi.IsChecked == true)
					{
						iPredelU = 2;
						if (iPredelR == 2) iPredelR = 0;
						winMult_IN_1_F.TB_U_Auto.IsChecked = false;
						winMult_IN_1_F.TB_Lo.IsChecked = false;
					}
					break;
			}

			if (winMult_IN_1_F.TB_U_Auto.IsChecked == false && winMult_IN_1_F.TB_Lo.IsChecked == false && winMult_IN_1_F.TB_Hi.IsChecked == false)
			{
				iPredelU = 0; iPredelU = 2;
				if (iPredelR == 2) iPredelR = 0;
				winMult_IN_1_F.TB_Hi.IsChecked = true;
			}

			SetPredel();
		}


		/// <summary>
		/// Steps run in order: refresh control states, reset the scale, clear bTekCount, tell
		/// PR_AR_APNCH both ranges with this as origin (unless bo is true), then send the generator
		/// its range and two further settings. Every caller shown uses the default bo.
		/// </summary>
		void SetPredel(bool bo = false)
		{
			Checking();

			SetTextForPredel(iPredelU_real);

			bTekCount = 0;
			if (!bo) SendMsg(PR_AR_APNCH, PR_SET_PRESEL, iPredelU, iPredelU_real, this, null, null, null);
			SendMsg(PR_GENERATOR, PR_SET_PRESEL, iPredelU_real, null, null, null, null, null);
			SendMsg(PR_GENERATOR, 56, 48u, null, null, null, null, null);
            // Effective range 1 sends 180, and ranges 2 and 3 send 20. Payloads are boxed uint.
            SendMsg(PR_GENERATOR, 63, (uint)(iPredelU_real == 1 ? 180 : 20), null, null, null, null, null);
		}

		/// <summary>
		/// Reads the radio buttons in order, so a later checked button wins. Only the PR_AR_APNCH
		/// channel is told; the generator is not sent a new range here.
		/// </summary>
		private void onRin(object sender, RoutedEventArgs e)
		{
			iPredelR = 0;

			if (winMult_IN_1_F.RB_R_0.IsChecked != null)
				if ((bool)winMult_IN_1_F.RB_R_0.IsChecked)
					iPredelR = 0;

			if (winMult_IN_1_F.RB_R_75.IsChecked != null)
				if ((bool)winMult_IN_1_F.RB_R_75.IsChecked)
					iPredelR = 1;

			if (winMult_IN_1_F.RB_R_600.IsChecked != null)
				if ((bool)winMult_IN_1_F.RB_R_600.IsChecked)
				{
					iPredelR = 2;
					// Selecting 600 forces selection 0 or 2 to 1 and aligns the effective range.
					// Example: auto (0, effective 2) becomes 1 and 1. A selection of 3 is kept.
					if (iPredelU == 2 || iPredelU == 0) iPredelU = 1;
					iPredelU_real = iPredelU;
				}

			Checking();

			SendMsg(PR_AR_APNCH, PR_CORRECT, (double)0, null, null, null, null, null);
			SendMsg(PR_AR_APNCH, PR_RIN, iPredelR, null, null, null, null, null);
		}

		/// <summary>
		/// Variant of onRin: auto is not changed, iPredelU_real is never updated, and no PR_CORRECT
		/// is sent.
		/// </summary>
		private void onRin_(object sender, RoutedEventArgs e)
		{
			iPredelR = 0;

			if (winMult_IN_1_F.RB_R_0.IsChecked != null)
				if ((bool)winMult_IN_1_F.RB_R_0.IsChecked)
					iPredelR = 0;

			if (winMult_IN_1_F.RB_R_75.IsChecked != null)
				if ((bool)winMult_IN_1_F.RB_R_75.IsChecked)
					iPredelR = 1;

			if (winMult_IN_1_F.RB_R_600.IsChecked != null)
				if ((bool)winMult_IN_1_F.RB_R_600.IsChecked)
				{
					iPredelR = iPredelR = 2;
					if (iPredelU == 2) iPredelU = 1;
				}

			Checking();

			SendMsg(PR_AR_APNCH, PR_RIN, iPredelR, null, null, null, null, null);
		}

		/// <summary>
		/// Every selection resets iCheckInfo to 0, whichever button was clicked.
		/// </summary>
		private void onInfoU(object sender, RoutedEventArgs e)
		{
			string cName = ((RadioButton)sender).Name;

			iCheckInfo = 0;
		}

		private void onClickGetData_U(object sender, RoutedEventArgs e)
		{
		    // BeginInvoke only queues the log call, so on the UI thread it runs after both data
		    // requests below have already been sent.
		    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(PR_CONSOLE_WIN, PR_SHOW_LOG, "Изм 1 Частота запрос на данные", null, null, null, null, null); }));
            SendMsg(PR_GENERATOR, PR_GET_DATA, null, null, null, null, null, null);
            SendMsg(PR_GENERATOR, PR_GET_DATA_BACK, null, null, null, null, null, null);
        }

        private void onClickGetData_Send(object sender, RoutedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(PR_CONSOLE_WIN, PR_SHOW_LOG, "Изм 1 Частота Готовим тестовую посылку", null, null, null, null, null); }));
            // Sends 10000 packets of 503 bytes. Each has a 3-byte header of 8, 25 and the low byte
            // of the packet index, followed by 250 low/high byte pairs of the index.
            int iCount = 10000; int iCountPack = 500;
            for (int i = 0; i < iCount; i++) {
                byte[] Param = new byte[iCountPack + 3];

                Param[0] = 8;
                Param[1] = 25;
                Param[2] = (byte)(i & 0xFF);
                for (int j = 0; j < iCountPack; j++)
                {
                    // j advances twice per pass, filling indexes 3..502 in pairs.
                    Param[j + 3] = (byte)(proc.LoByte((Int16)i) & 0xFF); j++;
                    Param[j + 3] = (byte)(proc.HiByte((Int16)i) & 0xFF);
                }
                SendMsg(PR_GENERATOR, PR_TEST_RECEI_DATA, Param, null, null, null, null, null);
            }

            // A final packet uses header byte 146. Its counter byte is 10000 & 0xFF = 16.
            byte[] ParamE = new byte[iCountPack + 3];

            ParamE[0] = 8;
            ParamE[1] = 146;
            ParamE[2] = (byte)(iCount & 0xFF);
            for (int j = 0; j < iCountPack; j++)
            {
                ParamE[j + 3] = (byte)(proc.LoByte((Int16)iCount) & 0xFF); j++;
                ParamE[j + 3] = (byte)(proc.HiByte((Int16)iCount) & 0xFF);
            }
            SendMsg(PR_GENERATOR, PR_TEST_RECEI_DATA, ParamE, null, null, null, null, null);

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(PR_CONSOLE_WIN, PR_SHOW_LOG, "Изм 1 Частота Готова тестовая посылка", null, null, null, null, null); }));
        }

        private void btnOnOffGeneratorOn(object sender, RoutedEventArgs e)
		{
            // Remote starts and pause resumes do nothing while the window is hidden, although the
            // button may already show as checked.
            if (!IsVisible) return;
			boStart = true;

		    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(PR_CONSOLE_WIN, PR_SHOW_LOG, "Изм 1 Частота вкл", null, null, null, null, null); }));

			gb_Rin_ADC1_F.IsEnabled = false;
			btnGetData.IsEnabled = true;

			dArrF = new double[ICountMax];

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
                    iCountDiv = 100;
                    break;
            }

            // Replaces the value picked by the switch above, so the divider sent depends only on
            // i_LFHF.
            iCountDiv = i_LFHF == 1 ? 8 : 250;
            dArrF = new double[ICountMax];

		    // Passes the current range, resistance, divider, check flag and time to the base-class
		    // start routine.
		    StartIn1((byte)2, (byte)1, iPredelU_real, iPredelR, (byte)8, (byte)iCountDiv, iCheckInfo, iTime, 3);
        }

        /// <summary>
        /// Stops the generator without changing btnOnOffGenerator.IsChecked.
        /// </summary>
        public override bool btnOffPribor()
        {
            btnOnOffGeneratorOff();
            return true;
        }

		private void btnOnOffGeneratorOff(object sender = null, RoutedEventArgs e = null)
		{
			boStart = false;

		    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(PR_CONSOLE_WIN, PR_SHOW_LOG, "Изм 1 Частота выкл", null, null, null, null, null); }));

			gb_Rin_ADC1_F.IsEnabled = true;
			btnGetData.IsEnabled = false;

			SendMsg(PR_GENERATOR, 52, null, null, null, null, null, null);
			// Carries this as the sender. Other windows switch off on receiving it, and this
			// window's own ReceiveMsg ignores it.
			SendMsg(PR_GENERATOR, PR_OFF_WINDOW, this, null, null, null, null, null);
		}

		private void onFreqSampl(object sender, SelectionChangedEventArgs e)
		{
			ComboBox cb = (ComboBox)sender;
			if (cb != null)
			{
				// In the default unchecked context, SelectedIndex -1 becomes 255, which matches no
				// case, so the divider stays 20.
				iFreqSampl = (byte)cb.SelectedIndex;
				// Settings are sent only while running. The start path itself ignores iFreqSampl.
				if (boStart)
				{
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
                    }
                    SendMsg(PR_GENERATOR, PR_SET_COUNT_DIV, (byte)iCountDiv, null, null, null, null, null);

                    SendMsg(PR_GENERATOR, PR_SET_PRESEL, iPredelU_real, null, null, null, null, null);
                    SendMsg(PR_GENERATOR, 63, (uint)(iPredelU_real == 1 ? 180 : 20), null, null, null, null, null);
                    SendMsg(PR_GENERATOR, 56, 48u, null, null, null, null, null);
				}
			}
		}
		
		/// <summary>
		/// LF takes priority: LF gives 0 and 250, HF gives 1 and 8, and neither checked also gives
		/// 1 and 8. The divider is sent whether or not the generator is running.
		/// </summary>
		private void on_LFHF(object sender, RoutedEventArgs e){
			i_LFHF = 1;
			iCountDiv = 8;
			if (winMult_IN_1_F.TB_LF.IsChecked != null)
				if ((bool)winMult_IN_1_F.TB_LF.IsChecked) {
					winMult_IN_1_F.TB_HF.IsChecked = false;
					i_LFHF = 0;
					iCountDiv = 250;
				}
			if (i_LFHF == 1 && winMult_IN_1_F.TB_HF.IsChecked != null)
				if ((bool)winMult_IN_1_F.TB_HF.IsChecked) {
					winMult_IN_1_F.TB_LF.IsChecked = false;
					i_LFHF = 1;
					iCountDiv = 8;
				}
			SendMsg(PR_GENERATOR, PR_SET_COUNT_DIV, (byte)iCountDiv, null, null, null, null, null);
		}

		/// <summary>
		/// Keeps exactly one of TB_1, TB_2 and TB_10 checked and sends the matching time as a byte,
		/// falling back to 1.
		/// </summary>
		private void onTimeIzm(object sender, RoutedEventArgs e)
		{
			switch (((ToggleButton)sender).Name)
			{
                case "TB_1":
					if (winMult_IN_1_F.TB_1.IsChecked == false)
						winMult_IN_1_F.TB_1.IsChecked = true;
					iTime = 1;
					winMult_IN_1_F.TB_1.IsChecked = true;
					winMult_IN_1_F.TB_2.IsChecked = false;
					winMult_IN_1_F.TB_10.IsChecked = false;
					break;
				case "TB_2":
					if (winMult_IN_1_F.TB_2.IsChecked == false)
						winMult_IN_1_F.TB_2.IsChecked = true;
					iTime = 2;
					winMult_IN_1_F.TB_1.IsChecked = false;
					winMult_IN_1_F.TB_2.IsChecked = true;
					winMult_IN_1_F.TB_10.IsChecked = false;
					break;
				case "TB_10":
					if (winMult_IN_1_F.TB_10.IsChecked == false)
						winMult_IN_1_F.TB_10.IsChecked = true;
					iTime = 10;
					winMult_IN_1_F.TB_1.IsChecked = false;
					winMult_IN_1_F.TB_2.IsChecked = false;
					winMult_IN_1_F.TB_10.IsChecked = true;
					break;
			}

			if (winMult_IN_1_F.TB_1.IsChecked == false && winMult_IN_1_F.TB_2.IsChecked == false && winMult_IN_1_F.TB_10.IsChecked == false)
			{
				iTime = 1;
				winMult_IN_1_F.TB_1.IsChecked = true;
				winMult_IN_1_F.TB_2.IsChecked = false;
				winMult_IN_1_F.TB_10.IsChecked = false;
			}
			SendMsg(PR_GENERATOR, PR_SET_TIME, iTime, null, null, null, null, null);
		}

		private void btnOnOffFilterOn(object sender, RoutedEventArgs e)
		{
			SendMsg(PR_GENERATOR, PR_SET_FILTR, (byte)1, null, null, null, null, null);
		}

		private void btnOnOffFilterOff(object sender, RoutedEventArgs e)
		{
			SendMsg(PR_GENERATOR, PR_SET_FILTR, (byte)0, null, null, null, null, null);
		}

		public override Rect GetRect() { return Settings.Default.WP_MULT_H_F; }

		public override void SavePos()
		{
			// Skips saving while any of the four values is NaN, as WPF reports for sizes that have
			// not been set.
			if (!double.IsNaN(Left) && !double.IsNaN(Top) && !double.IsNaN(Width) && !double.IsNaN(Height))
				Settings.Default.WP_MULT_H_F = GetPos();
		}
	}
}
