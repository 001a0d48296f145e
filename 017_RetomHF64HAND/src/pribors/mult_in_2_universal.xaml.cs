/*
 * Runs a WPF multimeter window for the second ADC input, measuring one of four quantities
 * (iCheckPribor 0 Uнч, 1 Iнч, 2 Iвч, 3 Uвч) in a chosen range and AC/DC mode. User handlers and
 * ReceiveMsg change the shared state fields: instrument, user range, range in use, AC/DC, units,
 * detector and skin. They then call SetTextForPredel to redraw labels, scale brushes and marker
 * limits, SetConverter to rebuild the indicator's text binding, and, while boStart is set,
 * StartIn2 and SendMsg to push the new settings. Readings arrive as message 180 command 35; each
 * is dropped if it belongs to another range, may start an automatic range switch, or is otherwise
 * written to dData on the UI thread, which drives the indicator, marker, small-value and overload
 * labels. Flags read from the CDrvRetom driver choose between the three-range panel (iSkin 1) and
 * the two-range panel.
 */
#pragma warning disable 649, 169

using DrvRetHF64;
using proc_func_const;
using RetomHF64_HAND.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace RetomHF64_HAND.pribors
{
    /// <summary>
    /// Логика взаимодействия для Mult_IN_2_UNIVERSAL.xaml
    /// </summary>
    public partial class Mult_IN_2_UNIVERSAL : WindowPribor
    {
        /// <summary>
        /// Test-mode switch read by SetTestStr: while it is false, SetTestStr returns at once and
        /// neither touches strTest1 nor sends anything.
        /// </summary>
        public static bool boTestRegim_2019_1 = false;
        public static bool boTestRegim_2019_2 = false;
        /// <summary>
        /// Selects the text SetTestStr writes into strTest1: "." when true and an empty string when
        /// false; btnOnOffGeneratorOff clears it before calling SetTestStr.
        /// </summary>
        public static bool boTest1 = false;
        public static bool boTest2 = false;
        public double dIвч_тест = 0.07887;
        public double dIнч_тест = 0.02483;
        public double dUнч_тест = 0.03483;

        /// <summary>
        /// Backing field of iPredelU_real, the range the input is actually run with: 1 is the low
        /// range, 2 the high range and 3 the middle range of the three-range panel, while
        /// SetTextForPredel treats 0 like 2.
        /// </summary>
        private byte _iPredelUReal = 0;

        /// <summary>
        /// RMS filter switch, 1 on and 0 off, starting at 1; only the two filter buttons change it,
        /// and each sends it as message 80 command 58.
        /// </summary>
        public byte iFilterRMS = 1;
        /// <summary>
        /// AC/DC mode, 0 AC and 1 DC, as set by on_AC_DC. It picks the Iнч scale (35 mA or 50 mA),
        /// the indicator format in SetConverter and whether btn_CalcZero shows, and a sign byte in
        /// a reading is honoured only when it is 1.
        /// </summary>
        public byte iCheckACDC = 0;
        /// <summary>
        /// Range chosen by the user, where 0 means automatic and iPredelU_real then holds the range
        /// in use (2 after reset). A reading can apply CalcPredelAuto's suggested range only while
        /// this is 0.
        /// </summary>
        public byte iCheckPredel = 2;
        /// <summary>
        /// Detector mode set by onInfoU: 0 RMS, 1 average, 2 peak. It is passed to StartIn2 and
        /// sent as message 80 command 67.
        /// </summary>
        public byte iCheckInfo = 0;
        /// <summary>
        /// Display units set by on_dB_U: 0 volts, 1 the t_dB unit (дБн converter), 2 the t_dBm unit
        /// (дБм converter). Any non-zero value makes on_dB_U check AC and lock the DC button.
        /// </summary>
        public byte iCheckVdB = 0;

        /// <summary>
        /// Set only while an automatic range switch runs inside Dispatcher.Invoke. ReceiveMsg tests
        /// it before handling a reading and drops every reading while it is set; volatile so that
        /// test sees writes made on the dispatcher thread.
        /// </summary>
        private volatile bool boMakeChangePredel;
        /// <summary>
        /// Small-value threshold set by SetTextForPredel for the current instrument and range; lbИ
        /// is shown while |dData| is below it. SetTextForPredel resets it to 0 first, so an
        /// instrument code outside 0–3 leaves lbИ hidden, since an absolute value is never below 0.
        /// </summary>
        protected double dИндИ;

        /// <summary>
        /// Range in use. Every assignment, even of the same value, has proc refresh the visibility
        /// of the three scale grids and their labels. It neither redraws the scales nor restarts
        /// the input; SetTextForPredel and SetPredel do that.
        /// </summary>
        public byte iPredelU_real
        {
            get { return _iPredelUReal; }
            set
            {
                _iPredelUReal = value;
                proc.UpdateVisibleDataFrameworkElement(gr_Lo);
                proc.UpdateVisibleDataFrameworkElement(gr_Mid);
                proc.UpdateVisibleDataFrameworkElement(gr_Hi);
                proc.UpdateVisibleDataFrameworkElement(lb_Lo);
                proc.UpdateVisibleDataFrameworkElement(lb_Mid);
                proc.UpdateVisibleDataFrameworkElement(lb_Hi);
            }
        }

        private double _dData = 0;

        private double _dDataABS = 0;

        private byte _iCheckPribor = 0;

        /// <summary>
        /// Instrument in use: 0 Uнч, 1 Iнч, 2 Iвч, 3 Uвч, matching the ULF, ILF, IHF and UHF
        /// buttons. The setter refreshes the U_LF background, the four instrument groups and both
        /// range panels before raising PropertyChanged. It does not redraw the scale;
        /// onChangeIzmPribor does that afterwards.
        /// </summary>
        public byte iCheckPribor
        {
            get { return _iCheckPribor; }
            set
            {
                _iCheckPribor = value;
                UpdateBGDataFrameworkElement(U_LF);
                UpdateVisibleDataFrameworkElement(grUнч);
                UpdateVisibleDataFrameworkElement(grUвч);
                UpdateVisibleDataFrameworkElement(grIнч);
                UpdateVisibleDataFrameworkElement(grIвч);
                UpdateVisibleDataFrameworkElement(spPredel_ADC2);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC2);
                UpdateVisibleDataFrameworkElement(spPredel_ADC2_Old);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC2_Old);
                NotifyPropertyChanged("iCheckPribor");
            }
        }
        /// <summary>
        /// Static, so one value is shared by every instance: the sampling-rate index from
        /// onFreqSampl and its divider. Each constructor call resets them, and iCountDiv is
        /// recomputed only by onFreqSampl while measuring.
        /// </summary>
        public static int iFreqSampl { get; set; }
        public static int iCountDiv { get; set; }
        /// <summary>
        /// Signed reading shown on the indicator. The setter first stores the absolute value in
        /// dDataABS, which updates Marker, and then refreshes Indikator; ReceiveMsg also raises
        /// PropertyChanged for both properties after setting it.
        /// </summary>
        public double dData
        {
            get { return _dData; }
            set
            {
                _dData = value;
                dDataABS = Math.Abs(_dData);
                UpdateDataFrameworkElement(Indikator);
            }
        }
        public double dDataABS
        {
            get { return _dDataABS; }
            set
            {
                _dDataABS = value;
                UpdateDataFrameworkElement(Marker);
            }
        }

        /// <summary>
        /// Установка данных для пределов
        /// </summary>
        /// <param name="iPredel"></param>
        /// <param name="iPribor"></param>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            // Every brush starts as the generic "шкала" resource and each case replaces only the
            // ones its grids use. A lookup that still yields null leaves that grid's current
            // background in place.
            Brush br1 = (Brush)TryFindResource("шкала");
            Brush br2 = (Brush)TryFindResource("шкала");
            Brush br3 = (Brush)TryFindResource("шкала");
            Brush br4 = (Brush)TryFindResource("Мультиметр__Uнч");

            // Stays false when there is no driver or parameter block, so Uвч then uses the single
            // 10 V layout.
            bool ADC2_2Predel_Uвч = false;

            if (drv != null)
            {
                RetomInformation retomInfo = (drv as CDrvRetom).GetRI();

                // SetTestStr may send message 10001 command 100, whose handler recomputes iSkin
                // and iSkinGR from the same driver flags.
                SetTestStr();

                var _RetomHF64_Parameters_ = (drv as CDrvRetom)._RetomHF64_Parameters_;
                if (_RetomHF64_Parameters_ != null)
                {
                    _RetomHF64_Parameters_.ChecADC2_3Predel_Uнч(retomInfo); // ПОШЛО, надо.
                    ADC2_2Predel_Uвч = _RetomHF64_Parameters_.ChecADC2_2Predel_Uвч(retomInfo); // РАБОТАЕТ, надо.
                }
            }

            dИндИ = 0;

            switch (iPribor)
            {
                case 0: // Uнч
                    br4 = (Brush)TryFindResource("Мультиметр__Uнч");
                    gbPribor.Content = "Напряжение Uнч";
                    sp_AC_DC_U_UNI.Visibility = Visibility.Visible;
                    t_AC.Visibility = Visibility.Visible;
                    t_DC.Visibility = Visibility.Visible;

                    // iSkin picks the usable range panel. At 1 the three-range set (TB_U_Auto,
                    // TB_Lo, TB_Mid, TB_Hi) is enabled and shown; at any other value the two-range
                    // set (TB_U_Auto1, TB_Lo1, TB_Hi1) is, and the other set is disabled and
                    // hidden.
                    TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Mid.IsEnabled = TB_Hi.IsEnabled = iSkin == 1;
                    grSwitcherPredel_ADC2.Visibility = spPredel_ADC2.Visibility = TB_U_Auto.Visibility = TB_Lo.Visibility = TB_Mid.Visibility = TB_Hi.Visibility = iSkin == 1 ? Visibility.Visible : Visibility.Hidden;
                    TB_U_Auto1.IsEnabled = spPredel_ADC2_Old.IsEnabled = TB_Lo1.IsEnabled = TB_Hi1.IsEnabled = iSkin != 1;
                    grSwitcherPredel_ADC2_Old.Visibility = spPredel_ADC2_Old.Visibility = TB_U_Auto1.Visibility = TB_Lo1.Visibility = TB_Hi1.Visibility = iSkin != 1 ? Visibility.Visible : Visibility.Hidden;

                    sp_db_v_U_UNI.IsEnabled = true;
                    sp_db_v_U_UNI.Visibility = Visibility.Visible;
                    t_dB.Visibility = Visibility.Visible;
                    t_dBm.Visibility = Visibility.Hidden;

                    // Labels are fixed for Uнч. gr_Hi gets the 300 V scale, gr_Mid the 30 V scale
                    // and gr_Lo the 3 V scale, each falling back to the generic "шкала" brush when
                    // its own key is missing.
                    lb_Lo.Content = "3 В";
                    lb_Mid.Content = "30 В";
                    lb_Hi.Content = "300 В";
                    br1 = (TryFindResource("шкала_300") as Brush) ?? (TryFindResource("шкала") as Brush);
                    br2 = (TryFindResource("шкала_30") as Brush) ?? (TryFindResource("шкала") as Brush);
                    br3 = (TryFindResource("шкала_3") as Brush) ?? (TryFindResource("шкала") as Brush);

                    // Range index to threshold and Marker limit: 1 gives 0.03 and 3.667, 3 gives
                    // 0.3 and 36.67, and 0, 2 or anything else give 3 and 366.67. In each case the
                    // threshold is 1% of the labelled range and the limit 11/9 of it, e.g. 300 V ×
                    // 11/9 ≈ 366.67.
                    switch (iPredel)
                    {
                        case 0:
                            dИндИ = 3;
                            Marker.Maximum = 366.66666666;
                            Marker.Minimum = 0;
                            break;
                        case 1:
                            dИндИ = 0.03;
                            Marker.Maximum = 3.6666666666;
                            Marker.Minimum = 0;
                            break;
                        case 3:
                            dИндИ = 0.3;
                            Marker.Maximum = 36.66666666;
                            Marker.Minimum = 0;
                            break;
                        default:
                            dИндИ = 3;
                            Marker.Maximum = 366.66666666;
                            Marker.Minimum = 0;
                            break;
                    }
                    break;
                // Iвч has no AC/DC or dB choice, so those controls are hidden and DisableNew
                // leaves only the two-range panel. gr_Hi shows the 1 A scale and gr_Lo the 100 mA
                // scale; gr_Mid keeps the generic brush.
                case 2: // Iвч
                    br4 = (Brush)TryFindResource("Мультиметр__Iвч");
                    gbPribor.Content = "Ток Iвч";
                    sp_AC_DC_U_UNI.Visibility = Visibility.Hidden;
                    t_AC.Visibility = Visibility.Hidden;
                    t_DC.Visibility = Visibility.Hidden;
                    DisableNew();

                    // установка данных AC/DC
                    sp_db_v_U_UNI.Visibility = Visibility.Hidden;
                    sp_db_v_U_UNI.IsEnabled = false;

                    lb_Lo.Content = "100 мА";
                    lb_Hi.Content = "1 А";
                    br1 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);
                    br3 = (TryFindResource("шкала_100") as Brush) ?? (TryFindResource("шкала") as Brush);

                    // Index 1 is the 100 mA range (threshold 0.01, limit 0.125); 0, 2 and any
                    // other value use the 1 A range (0.1 and 1.25). The threshold is 10% of the
                    // range and the limit 125% of it.
                    switch (iPredel)
                    {
                        case 0:
                            dИндИ = 0.1;
                            Marker.Maximum = 1.25;
                            Marker.Minimum = 0;
                            break;

                        case 1:
                            dИндИ = 0.01;
                            Marker.Maximum = 0.125;
                            Marker.Minimum = 0;
                            break;

                        default:
                            dИндИ = 0.1;
                            Marker.Maximum = 1.25;
                            Marker.Minimum = 0;
                            break;
                    }
                    break;
                // Iнч runs a single range: the two-range panel is disabled and hidden right after
                // DisableNew showed it, and TB_Hi is checked with TB_U_Auto and TB_Lo cleared. Its
                // scale follows the AC/DC mode rather than iPredel.
                case 1: //Iнч
                    br4 = (Brush)TryFindResource("Мультиметр__Iнч");
                    gbPribor.Content = "Ток Iнч";
                    DisableNew();

                    TB_U_Auto1.IsEnabled = spPredel_ADC2_Old.IsEnabled = TB_Lo1.IsEnabled = TB_Hi1.IsEnabled = false;
                    grSwitcherPredel_ADC2_Old.Visibility = spPredel_ADC2_Old.Visibility = TB_U_Auto1.Visibility = TB_Lo1.Visibility = TB_Hi1.Visibility = Visibility.Hidden;

                    TB_U_Auto.IsChecked = false;
                    TB_Lo.IsChecked = false;
                    TB_Hi.IsChecked = true;

                    sp_AC_DC_U_UNI.Visibility = Visibility.Visible;
                    t_AC.Visibility = Visibility.Visible;
                    t_DC.Visibility = Visibility.Visible;

                    sp_db_v_U_UNI.Visibility = Visibility.Hidden;
                    sp_db_v_U_UNI.IsEnabled = false;

                    lb_Lo.Content = "100 мА";
                    lb_Hi.Content = "1 А";
                    br1 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                    br3 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                    // Defaults if iCheckACDC is neither 0 nor 1: limit 0.04, labels 100 mA and 1
                    // A, and dИндИ left at 0. AC gives 35 mA (threshold 0.0035, limit 0.04667,
                    // i.e. 4/3 of the range); DC gives 50 mA (0.005 and 0.0625, i.e. 5/4 of it).
                    double dMarker = 0.04;
                    switch (iCheckACDC)
                    {
                        case 0:
                            lb_Hi.Content = "35 мА";
                            lb_Lo.Content = "35 мА";
                            dMarker = 0.046666666666666;
                            br1 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                            dИндИ = 0.0035;
                            break;

                        case 1:
                            lb_Hi.Content = "50 мА";
                            lb_Lo.Content = "50 мА";
                            dMarker = 0.0625;
                            br1 = (TryFindResource("шкала_50") as Brush) ?? (TryFindResource("шкала") as Brush);
                            dИндИ = 0.005;
                            break;
                    }
                    Marker.Maximum = dMarker;
                    Marker.Minimum = 0;
                    break;
                // Uвч shows dBm instead of dB and offers no AC/DC choice. The driver's two-range
                // flag picks between a 1 V / 15 V layout that follows iPredel and a single 10 V
                // layout.
                case 3: //Uвч
                    br4 = (Brush)TryFindResource("Мультиметр__Uвч");
                    gbPribor.Content = "Напряжение Uвч";
                    sp_AC_DC_U_UNI.Visibility = Visibility.Hidden;
                    t_AC.Visibility = Visibility.Hidden;
                    t_DC.Visibility = Visibility.Hidden;
                    DisableNew();
                    // установка данных AC/DC
                    sp_db_v_U_UNI.Visibility = Visibility.Visible;
                    t_dBm.Visibility = Visibility.Visible;
                    t_dB.Visibility = Visibility.Hidden;
                    sp_db_v_U_UNI.IsEnabled = true;

                    if (ADC2_2Predel_Uвч) // 2018.12.11
                    {
                        lb_Lo.Content = "1 В";
                        lb_Hi.Content = "15 В";
                        br1 = (TryFindResource("шкала_15") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br3 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);

                        // Index 1 is the 1 V range (threshold 0.01, limit 1.25); 0, 2 and any
                        // other value use 15 V (threshold 0.15, limit 20).
                        switch (iPredel)
                        {
                            case 0:
                                dИндИ = 0.15;
                                Marker.Maximum = 20;
                                Marker.Minimum = 0;
                                break;

                            case 1:
                                dИндИ = 0.01;
                                Marker.Maximum = 1.25;
                                Marker.Minimum = 0;
                                break;

                            default:
                                dИндИ = 0.15;
                                Marker.Maximum = 20;
                                Marker.Minimum = 0;
                                break;
                        }
                    }
                    else
                    {
                        lb_Lo.Content = "1 В";
                        lb_Hi.Content = "10 В";
                        br1 = (TryFindResource("шкала_10") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br3 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);

                        // DisableNew has just shown the two-range panel; hiding it again leaves
                        // neither range panel visible in the single 10 V layout, while TB_Hi of
                        // the three-range set is checked.
                        grSwitcherPredel_ADC2_Old.Visibility = spPredel_ADC2_Old.Visibility = TB_U_Auto1.Visibility = TB_Lo1.Visibility = TB_Hi1.Visibility = Visibility.Hidden;

                        TB_U_Auto.IsChecked = false;
                        TB_Lo.IsChecked = false;
                        TB_Hi.IsChecked = true;

                        // The single 10 V layout ignores iPredel: threshold 0.1 and limit 12.5.
                        dИндИ = 0.1;
                        Marker.Maximum = 12.5;
                        Marker.Minimum = 0;
                    }
                    break;
            }

            // br1 goes to gr_Hi, br2 to gr_Mid and br3 to gr_Lo; instruments that set no br2 leave
            // the generic brush on gr_Mid.
            if (br1 != null) gr_Hi.Background = br1;
            if (br2 != null) gr_Mid.Background = br2;
            if (br3 != null) gr_Lo.Background = br3;

            UpdateVisibleDataFrameworkElement(lb_Hi);
            UpdateVisibleDataFrameworkElement(lb_Mid);
            UpdateVisibleDataFrameworkElement(lb_Lo);

            // btn_CalcZero is Visible only for Uнч or Iнч in DC. It is Collapsed for those in AC
            // and Hidden for Iвч and Uвч, and an instrument code outside 0–3 keeps its previous
            // state.
            switch (iPribor)
            {
                case 0:
                case 1:
                    btn_CalcZero.Visibility = iCheckACDC == 1 ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case 2:
                case 3:
                    btn_CalcZero.Visibility = Visibility.Hidden;
                    break;
            }
            // The test is for Collapsed alone, so command 60 goes out only for Uнч or Iнч in AC.
            // Iвч and Uвч are Hidden and send 61, just as DC does; Uвч, for example, gives Hidden
            // and so 61.
            SendMsg(80, btn_CalcZero.Visibility == Visibility.Collapsed ? (long)60 : (long)61, null, null, null, null);
            // Message 180 command 35 with 0.0 and this window as the second parameter has the
            // shape ReceiveMsg handles as a reading. There it shows 0, and since the second
            // parameter is this window it neither starts a range switch nor changes lbOver.
            SendMsg(180, 35, 0.0, this);
        }

        /// <summary>
        /// Runs only in test mode 2019_1 with a driver. It writes the boTest1 marker into the
        /// driver's RetomInformation when GetRI returns one, and sends message 10001 command 100
        /// either way; ReceiveMsg answers that by re-reading the ADC range flags.
        /// </summary>
        private void SetTestStr()
        {
            if (!boTestRegim_2019_1 || drv == null) return;
            RetomInformation retomInfo = (drv as CDrvRetom).GetRI();
            if (retomInfo != null) retomInfo.strTest1 = boTest1 ? "." : "";
            SendMsg(10001, 100, null, null, null, null);
        }

        /// <summary>
        /// Switches to the two-range panel: the three-range set, including TB_Mid and its switcher
        /// grid, is disabled and hidden, and the TB_*1 set is enabled and shown. Callers that want
        /// neither panel hide the TB_*1 set afterwards.
        /// </summary>
        private void DisableNew()
        {
            TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Mid.IsEnabled = TB_Hi.IsEnabled = false;
            spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Mid.Visibility = TB_Hi.Visibility = Visibility.Hidden;
            TB_U_Auto.Visibility = spPredel_ADC2.Visibility = grSwitcherPredel_ADC2.Visibility = Visibility.Hidden;

            TB_U_Auto1.IsEnabled = spPredel_ADC2_Old.IsEnabled = TB_Lo1.IsEnabled = TB_Hi1.IsEnabled = true;
            spPredel_ADC2_Old.Visibility = TB_U_Auto1.Visibility = TB_Lo1.Visibility = TB_Hi1.Visibility = grSwitcherPredel_ADC2_Old.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Alternative gauge setup that branches on iSkin instead of calling DisableNew. Unlike
        /// SetTextForPredel it sets the U_LF background from br4, leaves dИндИ alone, uses round
        /// Marker limits (350, 3.5, 1.2, 0.12, 18, 12, 0.04, 0.06) and, for Uвч, asks the driver's
        /// CheckGen12V instead of the two-range flag. The zero-button report and zero reading at
        /// the end are the same.
        /// </summary>
        private void SetTextForPredel_(int iPredel, int iPribor)
        {
            Brush br1 = (Brush)TryFindResource("шкала");
            Brush br2 = (Brush)TryFindResource("шкала");
            Brush br3 = (Brush)TryFindResource("шкала");
            Brush br4 = (Brush)TryFindResource("Мультиметр__Uнч");

            // In the iSkin 0 branch the Uнч range switch has no case 3, so the middle range gets
            // the default 350 limit; the iSkin 1 branch below maps 3 to 35.
            if (iSkin == 0)
            {
                switch (iPribor)
                {
                    case 0: // Uнч
                        br4 = (Brush)TryFindResource("Мультиметр__Uнч");
                        gbPribor.Content = "Напряжение Uнч";
                        sp_AC_DC_U_UNI.Visibility = Visibility.Visible;
                        t_AC.Visibility = Visibility.Visible;
                        t_DC.Visibility = Visibility.Visible;

                        TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = true;
                        sp_db_v_U_UNI.IsEnabled = true;
                        spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Visible;
                        sp_db_v_U_UNI.Visibility = Visibility.Visible;
                        t_dB.Visibility = Visibility.Visible;
                        t_dBm.Visibility = Visibility.Hidden;

                        lb_Lo.Content = "3 В";
                        lb_Mid.Content = "300 В";
                        lb_Hi.Content = "300 В";
                        br1 = (TryFindResource("шкала_300") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br2 = (TryFindResource("шкала_30") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br3 = (TryFindResource("шкала_3") as Brush) ?? (TryFindResource("шкала") as Brush);

                        switch (iPredel)
                        {
                            case 0:
                                Marker.Maximum = 350;
                                Marker.Minimum = 0;
                                break;

                            case 1:
                                Marker.Maximum = 3.5;
                                Marker.Minimum = 0;
                                break;

                            default:
                                Marker.Maximum = 350;
                                Marker.Minimum = 0;
                                break;
                        }
                        break;
                    case 2: // Iвч
                        br4 = (Brush)TryFindResource("Мультиметр__Iвч");
                        gbPribor.Content = "Ток Iвч";
                        sp_AC_DC_U_UNI.Visibility = Visibility.Hidden;
                        t_AC.Visibility = Visibility.Hidden;
                        t_DC.Visibility = Visibility.Hidden;

                        TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = true;
                        spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Visible;
                        sp_db_v_U_UNI.Visibility = Visibility.Hidden;
                        sp_db_v_U_UNI.IsEnabled = false;

                        lb_Lo.Content = "100 мА";
                        lb_Hi.Content = "1 А";
                        br1 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br3 = (TryFindResource("шкала_100") as Brush) ?? (TryFindResource("шкала") as Brush);

                        switch (iPredel)
                        {
                            case 0:
                                Marker.Maximum = 1.2;
                                Marker.Minimum = 0;
                                break;

                            case 1:
                                Marker.Maximum = 0.12;
                                Marker.Minimum = 0;
                                break;

                            default:
                                Marker.Maximum = 1.2;
                                Marker.Minimum = 0;
                                break;
                        }
                        break;
                    case 1: //Iнч
                        br4 = (Brush)TryFindResource("Мультиметр__Iнч");
                        gbPribor.Content = "Ток Iнч";
                        sp_AC_DC_U_UNI.Visibility = Visibility.Visible;
                        t_AC.Visibility = Visibility.Visible;
                        t_DC.Visibility = Visibility.Visible;

                        TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = false;

                        // This branch checks TB_Hi1 of the two-range set, while the iSkin 1 branch
                        // below checks TB_Hi.
                        TB_Lo1.IsChecked = false;
                        TB_U_Auto1.IsChecked = false;
                        TB_Hi1.IsChecked = true;

                        spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Hidden;

                        sp_db_v_U_UNI.Visibility = Visibility.Hidden;
                        sp_db_v_U_UNI.IsEnabled = false;

                        lb_Lo.Content = "100 мА";
                        lb_Hi.Content = "1 А";
                        br1 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br3 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                        double dMarker = 0.04;
                        switch (iCheckACDC)
                        {
                            case 0:
                                lb_Hi.Content = "35 мА";
                                lb_Lo.Content = "35 мА";
                                dMarker = 0.04;
                                br1 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                                break;

                            case 1:
                                lb_Hi.Content = "50 мА";
                                lb_Lo.Content = "50 мА";
                                dMarker = 0.06;
                                br1 = (TryFindResource("шкала_50") as Brush) ?? (TryFindResource("шкала") as Brush);
                                break;
                        }
                        Marker.Maximum = dMarker;
                        Marker.Minimum = 0;
                        break;
                    case 3: //Uвч
                        br4 = (Brush)TryFindResource("Мультиметр__Uвч");
                        gbPribor.Content = "Напряжение Uвч";
                        sp_AC_DC_U_UNI.Visibility = Visibility.Hidden;
                        t_AC.Visibility = Visibility.Hidden;
                        t_DC.Visibility = Visibility.Hidden;
                        // boGenOn stays false without a driver or parameter block, which selects
                        // the single 10 V layout with the range buttons hidden and Hi checked.
                        bool boGenOn = false;
                        if (drv != null)
                        {
                            RetomInformation retomInfo = (drv as CDrvRetom).GetRI();
                            var _RetomHF64_Parameters_ = (drv as CDrvRetom)._RetomHF64_Parameters_;
                            if (_RetomHF64_Parameters_ != null)
                            {
                                boGenOn = _RetomHF64_Parameters_.CheckGen12V(retomInfo);
                            }
                        }
                        if (boGenOn)
                        {
                            TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = true;
                            spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Visible;

                            sp_db_v_U_UNI.Visibility = Visibility.Visible;
                            t_dBm.Visibility = Visibility.Visible;
                            t_dB.Visibility = Visibility.Hidden;


                            sp_db_v_U_UNI.IsEnabled = true;

                            lb_Lo.Content = "1 В";
                            lb_Hi.Content = "15 В";
                            br1 = (TryFindResource("шкала_10") as Brush) ?? (TryFindResource("шкала") as Brush);
                            br3 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);

                            switch (iPredel)
                            {
                                case 0:
                                    Marker.Maximum = 18;
                                    Marker.Minimum = 0;
                                    break;

                                case 1:
                                    Marker.Maximum = 1.2;
                                    Marker.Minimum = 0;
                                    break;

                                default:
                                    Marker.Maximum = 18;
                                    Marker.Minimum = 0;
                                    break;
                            }
                        }
                        else
                        {
                            TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = false;
                            spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Hidden;

                            sp_db_v_U_UNI.Visibility = Visibility.Visible;
                            t_dBm.Visibility = Visibility.Visible;
                            t_dB.Visibility = Visibility.Hidden;

                            TB_Lo1.IsChecked = false;
                            TB_U_Auto1.IsChecked = false;
                            TB_Hi1.IsChecked = true;

                            sp_db_v_U_UNI.IsEnabled = true;

                            lb_Lo.Content = "1 В";
                            lb_Hi.Content = "10 В";
                            br1 = (TryFindResource("шкала_10") as Brush) ?? (TryFindResource("шкала") as Brush);
                            br3 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);

                            Marker.Maximum = 12;
                            Marker.Minimum = 0;
                        }
                        break;
                }
            }
            else
            {
                switch (iPribor)
                {
                    case 0: // Uнч
                        br4 = (Brush)TryFindResource("Мультиметр__Uнч");
                        gbPribor.Content = "Напряжение Uнч";
                        sp_AC_DC_U_UNI.Visibility = Visibility.Visible;
                        t_AC.Visibility = Visibility.Visible;
                        t_DC.Visibility = Visibility.Visible;

                        TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = true;
                        sp_db_v_U_UNI.IsEnabled = true;
                        spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Visible;
                        sp_db_v_U_UNI.Visibility = Visibility.Visible;
                        t_dB.Visibility = Visibility.Visible;
                        t_dBm.Visibility = Visibility.Hidden;

                        lb_Lo.Content = "3 В";
                        lb_Mid.Content = "300 В";
                        lb_Hi.Content = "300 В";
                        br1 = (TryFindResource("шкала_300") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br2 = (TryFindResource("шкала_30") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br3 = (TryFindResource("шкала_3") as Brush) ?? (TryFindResource("шкала") as Brush);

                        switch (iPredel)
                        {
                            case 0:
                                Marker.Maximum = 350;
                                Marker.Minimum = 0;
                                break;

                            case 1:
                                Marker.Maximum = 3.5;
                                Marker.Minimum = 0;
                                break;

                            case 3:
                                Marker.Maximum = 35;
                                Marker.Minimum = 0;
                                break;

                            default:
                                Marker.Maximum = 350;
                                Marker.Minimum = 0;
                                break;
                        }
                        break;
                    case 2: // Iвч
                        br4 = (Brush)TryFindResource("Мультиметр__Iвч");
                        gbPribor.Content = "Ток Iвч";
                        sp_AC_DC_U_UNI.Visibility = Visibility.Hidden;
                        t_AC.Visibility = Visibility.Hidden;
                        t_DC.Visibility = Visibility.Hidden;

                        TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = true;
                        spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Visible;
                        sp_db_v_U_UNI.Visibility = Visibility.Hidden;
                        sp_db_v_U_UNI.IsEnabled = false;

                        lb_Lo.Content = "100 мА";
                        lb_Hi.Content = "1 А";
                        br1 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br3 = (TryFindResource("шкала_100") as Brush) ?? (TryFindResource("шкала") as Brush);

                        switch (iPredel)
                        {
                            case 0:
                                Marker.Maximum = 1.2;
                                Marker.Minimum = 0;
                                break;

                            case 1:
                                Marker.Maximum = 0.12;
                                Marker.Minimum = 0;
                                break;

                            default:
                                Marker.Maximum = 1.2;
                                Marker.Minimum = 0;
                                break;
                        }
                        break;
                    case 1: //Iнч
                        br4 = (Brush)TryFindResource("Мультиметр__Iнч");
                        gbPribor.Content = "Ток Iнч";
                        sp_AC_DC_U_UNI.Visibility = Visibility.Visible;
                        t_AC.Visibility = Visibility.Visible;
                        t_DC.Visibility = Visibility.Visible;

                        TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = false;

                        TB_Lo.IsChecked = false;
                        TB_U_Auto.IsChecked = false;
                        TB_Hi.IsChecked = true;

                        spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Hidden;

                        sp_db_v_U_UNI.Visibility = Visibility.Hidden;
                        sp_db_v_U_UNI.IsEnabled = false;

                        lb_Lo.Content = "100 мА";
                        lb_Hi.Content = "1 А";
                        br1 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                        br3 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                        double dMarker = 0.04;
                        switch (iCheckACDC)
                        {
                            case 0:
                                lb_Hi.Content = "35 мА";
                                lb_Lo.Content = "35 мА";
                                dMarker = 0.04;
                                br1 = (TryFindResource("шкала_35") as Brush) ?? (TryFindResource("шкала") as Brush);
                                break;

                            case 1:
                                lb_Hi.Content = "50 мА";
                                lb_Lo.Content = "50 мА";
                                dMarker = 0.06;
                                br1 = (TryFindResource("шкала_50") as Brush) ?? (TryFindResource("шкала") as Brush);
                                break;
                        }
                        Marker.Maximum = dMarker;
                        Marker.Minimum = 0;
                        break;
                    case 3: //Uвч
                        br4 = (Brush)TryFindResource("Мультиметр__Uвч");
                        gbPribor.Content = "Напряжение Uвч";
                        sp_AC_DC_U_UNI.Visibility = Visibility.Hidden;
                        t_AC.Visibility = Visibility.Hidden;
                        t_DC.Visibility = Visibility.Hidden;
                        bool boGenOn = false;
                        if (drv != null)
                        {
                            RetomInformation retomInfo = (drv as CDrvRetom).GetRI();
                            var _RetomHF64_Parameters_ = (drv as CDrvRetom)._RetomHF64_Parameters_;
                            if (_RetomHF64_Parameters_ != null)
                            {
                                boGenOn = _RetomHF64_Parameters_.CheckGen12V(retomInfo);
                            }
                        }
                        if (boGenOn)
                        {
                            TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = true;
                            spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Visible;

                            sp_db_v_U_UNI.Visibility = Visibility.Visible;
                            t_dBm.Visibility = Visibility.Visible;
                            t_dB.Visibility = Visibility.Hidden;


                            sp_db_v_U_UNI.IsEnabled = true;

                            lb_Lo.Content = "1 В";
                            lb_Hi.Content = "15 В";
                            br1 = (TryFindResource("шкала_15") as Brush) ?? (TryFindResource("шкала") as Brush);
                            br3 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);

                            switch (iPredel)
                            {
                                case 0:
                                    Marker.Maximum = 18;
                                    Marker.Minimum = 0;
                                    break;

                                case 1:
                                    Marker.Maximum = 1.2;
                                    Marker.Minimum = 0;
                                    break;

                                default:
                                    Marker.Maximum = 18;
                                    Marker.Minimum = 0;
                                    break;
                            }
                        }
                        else
                        {
                            TB_U_Auto.IsEnabled = spPredel_ADC2.IsEnabled = TB_Lo.IsEnabled = TB_Hi.IsEnabled = false;
                            spPredel_ADC2.Visibility = TB_Lo.Visibility = TB_Hi.Visibility = Visibility.Hidden;

                            sp_db_v_U_UNI.Visibility = Visibility.Visible;
                            t_dBm.Visibility = Visibility.Visible;
                            t_dB.Visibility = Visibility.Hidden;

                            TB_Lo.IsChecked = false;
                            TB_U_Auto.IsChecked = false;
                            TB_Hi.IsChecked = true;

                            sp_db_v_U_UNI.IsEnabled = true;

                            lb_Lo.Content = "1 В";
                            lb_Hi.Content = "10 В";
                            br1 = (TryFindResource("шкала_10") as Brush) ?? (TryFindResource("шкала") as Brush);
                            br3 = (TryFindResource("шкала_1") as Brush) ?? (TryFindResource("шкала") as Brush);

                            Marker.Maximum = 12;
                            Marker.Minimum = 0;
                        }
                        break;
                }
            }

            // Only this variant applies br4, the per-instrument background, to U_LF.
            if (br4 != null) U_LF.Background = br4;
            if (br1 != null) gr_Hi.Background = br1;
            if (br2 != null) gr_Mid.Background = br2;
            if (br3 != null) gr_Lo.Background = br3;

            UpdateVisibleDataFrameworkElement(lb_Hi);
            UpdateVisibleDataFrameworkElement(lb_Mid);
            UpdateVisibleDataFrameworkElement(lb_Lo);

            switch (iPribor)
            {
                case 0:
                case 1:
                    btn_CalcZero.Visibility = iCheckACDC == 1 ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case 2:
                case 3:
                    btn_CalcZero.Visibility = Visibility.Hidden;
                    break;
            }
            SendMsg(80, btn_CalcZero.Visibility == Visibility.Collapsed ? (long)60 : (long)61, null, null, null, null);
            SendMsg(180, 35, 0.0, this);
        }
        /// <summary>
        /// Puts the window into its starting state: three-range layout off, user range 2 with range
        /// 2 in use, and the gauge drawn for the current instrument. From the constructor that is
        /// instrument 0, which gives the 300 V Uнч scale. The sampling-rate and filter panels are
        /// shown only when boDebug() is true.
        /// </summary>
        protected void InitComponent()
        {
            iSkinGR = iSkin = 0;
            iCheckPredel = 2;
            iPredelU_real = iCheckPredel;
            SetTextForPredel(iPredelU_real, iCheckPribor);

            if (boDebug())
            {
                spFreqSampl_Uni.Visibility = Visibility.Visible;
                spFiltr_Uni.Visibility = Visibility.Visible;
            }
            else
            {
                spFreqSampl_Uni.Visibility = Visibility.Hidden;
                spFiltr_Uni.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="Mediator">Посредник, способный из любого объекта WindowPribor получить доступ к нужнорму окну</param>
        public Mult_IN_2_UNIVERSAL(GroupMediator Mediator = null, object drv_ = null)
        {
            // The driver queries in this class test drv for null and leave their capability flags
            // false when it is.
            drv = drv_;
            // Both statics are reset for every instance; the second iCountDiv assignment wins,
            // leaving 8.
            iFreqSampl = 9;
            iCountDiv = 20;
            iCountDiv = 8;
            // Assigned before InitializeComponent, so the setter's refresh calls run before the
            // named XAML elements exist.
            iCheckPribor = 0;

            DataContext = this;//ПЕРВОЕ и ГЛАВНОЕ
            InitializeComponent();//ПОСЛЕ.

            lbRetomHFConnect = lpRetomHFConnect;// Если ссылки нет, боимся освобождать объект(!!!)

            SetMediator(Mediator);
            // Follows InitializeComponent because InitComponent writes to named XAML elements.
            InitComponent();
            tbOnOff = btnOnOffGenerator;
        }
        /// <summary>
        /// Replaces the Binding on Indikator's Text with a copy of the current one (path, element
        /// name, mode, update trigger, fallback) that differs only in converter and parameter.
        /// Instrument, units and AC/DC mode choose both. The property must already carry a Binding.
        /// When mediator.boCorrectData is false every instrument gets the volts converter with the
        /// "АЦП-&gt;0.00 NO" parameter.
        /// </summary>
        public void SetConverter()
        {
            string strData = "";
            IValueConverter converter = null;
            if (mediator.boCorrectData)
            {
                byte iChecPribor = iCheckPribor;
                switch (iChecPribor)
                {
                    case 0: // Uнч
                    case 3: // Uвч
                        // Units apply only to the voltage instruments; a value outside 0–2 leaves
                        // the existing binding untouched.
                        byte iCheckVdB = this.iCheckVdB;
                        switch (iCheckVdB)
                        {
                            case 0: // В
                                converter = new DoubleToSTRConverter_V();
                                Binding bind1 = (Binding)BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                                // The parameter follows AC/DC: "0.00 B" in AC and "0.00;0.00 B" in
                                // DC, the only mode in which a negative reading can reach the
                                // indicator.
                                strData = iCheckACDC == 0 ? "0.00 B" : "0.00;0.00 B";
                                Binding binding1 = new Binding
                                {
                                    Path = bind1.Path,
                                    Converter = converter,
                                    ConverterParameter = strData,
                                    ElementName = bind1.ElementName,
                                    Mode = bind1.Mode,
                                    UpdateSourceTrigger = bind1.UpdateSourceTrigger,
                                    FallbackValue = bind1.FallbackValue
                                };
                                BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding1);

                                break;
                            case 1: // дБн
                                converter = new DoubleToSTRConverter_dBn();
                                Binding bind2 = (Binding)BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                                strData = "0.00 дБн ";
                                // The dB parameter is the pattern followed by "75", e.g. "0.00 дБн
                                // 75", handed to the converter as one string.
                                Binding binding2 = new Binding
                                {
                                    Path = bind2.Path,
                                    Converter = converter,
                                    ConverterParameter = strData + "75",
                                    ElementName = bind2.ElementName,
                                    Mode = bind2.Mode,
                                    UpdateSourceTrigger = bind2.UpdateSourceTrigger,
                                    FallbackValue = bind2.FallbackValue
                                };
                                BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding2);
                                break;
                            case 2: // дбм
                                converter = new DoubleToSTRConverter_dB();
                                Binding bind3 = (Binding)BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                                strData = "0.00 дБм ";
                                Binding binding3 = new Binding
                                {
                                    Path = bind3.Path,
                                    Converter = converter,
                                    ConverterParameter = strData + "75",
                                    ElementName = bind3.ElementName,
                                    Mode = bind3.Mode,
                                    UpdateSourceTrigger = bind3.UpdateSourceTrigger,
                                    FallbackValue = bind3.FallbackValue
                                };
                                BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding3);
                                break;
                        }
                        break;
                    case 1: // Iнч
                    case 2: // iвч
                        // Currents reuse the volts converter with an "A" suffix, again with the
                        // two-part form in DC.
                        converter = new DoubleToSTRConverter_V();
                        Binding bind = (Binding)BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                        strData = iCheckACDC == 0 ? "0.00 A" : "0.00;0.00 A";
                        Binding binding = new Binding
                        {
                            Path = bind.Path,
                            Converter = converter,
                            ConverterParameter = strData,
                            ElementName = bind.ElementName,
                            Mode = bind.Mode,
                            UpdateSourceTrigger = bind.UpdateSourceTrigger,
                            FallbackValue = bind.FallbackValue
                        };
                        BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding);
                        break;
                }
            }
            else
            {
                converter = new DoubleToSTRConverter_V();
                Binding bind = (Binding)BindingOperations.GetBinding(this.Indikator, TextBox.TextProperty);
                strData = "АЦП->0.00 NO";
                Binding binding = new Binding
                {
                    Path = bind.Path,
                    Converter = converter,
                    ConverterParameter = strData,
                    ElementName = bind.ElementName,
                    Mode = bind.Mode,
                    UpdateSourceTrigger = bind.UpdateSourceTrigger,
                    FallbackValue = bind.FallbackValue
                };
                BindingOperations.SetBinding(this.Indikator, TextBox.TextProperty, binding);
            }

        }
        /// <summary>
        /// 1 selects the three-range layout in SetTextForPredel, onPredel and the range clamps of
        /// commands 15 and 36; any other value selects the two-range layout. The setter refreshes
        /// U_LF and both range panels and raises PropertyChanged, but the gauge is redrawn only by
        /// a later SetTextForPredel call.
        /// </summary>
        public int iSkin
        {
            get { return _iSkin; }
            set
            {
                _iSkin = value;
                UpdateBGDataFrameworkElement(U_LF);
                UpdateVisibleDataFrameworkElement(spPredel_ADC2);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC2);
                UpdateVisibleDataFrameworkElement(spPredel_ADC2_Old);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC2_Old);
                NotifyPropertyChanged("iSkin");
            }
        }

        private int _iSkin = 0;

        /// <summary>
        /// Kept apart from iSkin: for Uвч it takes the two-range flag while iSkin is forced to 0,
        /// so the two can differ. It refreshes the same elements as iSkin. In the chained form
        /// iSkinGR = iSkin = x, iSkin is assigned first.
        /// </summary>
        public int iSkinGR
        {
            get { return _iSkinGR; }
            set
            {
                _iSkinGR = value;
                UpdateBGDataFrameworkElement(U_LF);
                UpdateVisibleDataFrameworkElement(spPredel_ADC2);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC2);
                UpdateVisibleDataFrameworkElement(spPredel_ADC2_Old);
                UpdateVisibleDataFrameworkElement(grSwitcherPredel_ADC2_Old);
                NotifyPropertyChanged("iSkinGR");
            }
        }

        private int _iSkinGR = 0;

        DateTime startTime = DateTime.Now;

        /// <summary>
        /// Реакция на входящие сообщения
        /// </summary>
        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base handler runs once, before this window's own handling.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Message 1 command 68 rebuilds the indicator binding on the UI thread, and Invoke
            // blocks the caller until that is done. Message 1 returns here whatever the command.
            if (message == 1)
            {
                if (command == 68)
                {
                    Dispatcher.Invoke(new Action(this.SetConverter));
                }
                return;
            }
            else if (message == 10001)
            {
                // The driver flags are read on the calling thread, then iSkin and iSkinGR are set
                // on the UI thread. Uнч takes the three-range flag for both; Uвч takes the
                // two-range flag for iSkinGR only and forces iSkin to 0; current instruments leave
                // both unchanged. Nothing is redrawn here.
                if (command == 100)
                {
                    bool ADC2_3Predel_Uнч = false;
                    bool ADC2_2Predel_Uвч = false;

                    if (drv != null)
                    {
                        RetomInformation retomInfo = (drv as CDrvRetom).GetRI();

                        var _RetomHF64_Parameters_ = (drv as CDrvRetom)._RetomHF64_Parameters_;
                        if (_RetomHF64_Parameters_ != null)
                        {
                            ADC2_3Predel_Uнч = _RetomHF64_Parameters_.ChecADC2_3Predel_Uнч(retomInfo); // ПОШЛО, надо.
                            ADC2_2Predel_Uвч = _RetomHF64_Parameters_.ChecADC2_2Predel_Uвч(retomInfo); // РАБОТАЕТ, надо.
                        }
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        byte iCheckPribor = this.iCheckPribor;
                        switch (iCheckPribor)
                        {
                            case 0: // Uнч
                                iSkinGR = iSkin = ADC2_3Predel_Uнч ? 1 : 0; // 2019.01.28
                                break;

                            case 3: // Uвч
                                iSkinGR = ADC2_2Predel_Uвч ? 1 : 0; // 2018.12.14
                                iSkin = 0;
                                break;
                        }
                    }));
                }
            }
            else if (message == 180)
            {
                // Type codes let each command check a parameter's type before unboxing it; a null
                // parameter reads as Empty.
                TypeCode typeParam1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
                TypeCode typeParam2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
                TypeCode typeParam3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
                switch (command)
                {
                    // Command 15 sets the range buttons of both panels from a byte range index and
                    // redraws the gauge with it, without storing it in iPredelU_real or
                    // iCheckPredel. A null or non-byte value is ignored.
                    case 15:

                        if (typeParam1 == TypeCode.Byte && oParam1 != null)
                        {
                            byte iPredel = (byte)oParam1;
                            // Clamp: above 3 in the three-range layout, or above 2 otherwise,
                            // becomes 2. E.g. 3 with iSkin 0 becomes 2; with iSkin 1 it stays 3,
                            // checking TB_Mid and, on the two-range panel, TB_Hi1.
                            if (iPredel > (iSkin == 1 ? 3 : 2))  // перестраховка
                                iPredel = 2;

                            TB_U_Auto.IsChecked = iPredel == 0 ? true : false;
                            TB_Lo.IsChecked = iPredel == 1 ? true : false;
                            TB_Hi.IsChecked = iPredel == 2 ? true : false;
                            TB_Mid.IsChecked = iPredel == 3 ? true : false;

                            TB_U_Auto1.IsChecked = iPredel == 0 ? true : false;
                            TB_Lo1.IsChecked = iPredel == 1 ? true : false;
                            TB_Hi1.IsChecked = (iPredel == 2 || iPredel == 3) ? true : false;

                            SetTextForPredel(iPredel, iCheckPribor);
                        }
                        break;
                    // Command 35 carries a reading: oParam1 the value (UInt64 or Double), oParam2
                    // a sign byte or the sending window, oParam3 the range it was taken in. It is
                    // dropped while a range switch runs, or when oParam3 is a byte naming a range
                    // other than iPredelU_real, so a value from the old range is not shown on the
                    // new scale.
                    case 35:
                        if (boMakeChangePredel || (oParam3 != null && typeParam3 == TypeCode.Byte && (byte)oParam3 != iPredelU_real))
                            break;

                        // Value used when oParam1 is null or of another type: being negative it is
                        // displayed as 0, but it still goes to CalcPredelAuto.
                        double dIzm = -111234;
                        if (oParam1 != null)
                        {
                            if (typeParam1 == TypeCode.UInt64)
                                dIzm = (ulong)oParam1;
                            if (typeParam1 == TypeCode.Double)
                                dIzm = (double)oParam1;
                        }

                        // CalcPredelAuto gets a copy of the range in use and may write a new one
                        // into ip; the field itself changes only on the switch path below.
                        byte ip = iPredelU_real;
                        if (CorrectParam.CalcPredelAuto(80, dIzm, ref ip, iCheckPribor, drv))
                        {
                            // The switch is applied only in automatic mode and only for readings
                            // not posted by this window, such as the zero reading sent after each
                            // redraw. On the UI thread it sets the flag, stores the new range,
                            // calls SetPredel to redraw and restart, pauses, clears the flag and
                            // logs the change. The reading that caused it is not displayed.
                            if (iCheckPredel == 0 && (oParam2 == null || oParam2 != this))
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    boMakeChangePredel = true;
                                    byte iOldPredel = iPredelU_real;
                                    iPredelU_real = ip;
                                    SetPredel();
                                    proc.ThreadSleep(500, 50, true);
                                    boMakeChangePredel = false;
                                    SendMsg(10001, 1, string.Format("Переключаемся c предела {0} на {1}, измерили {2}", iOldPredel, ip, dIzm));
                                }));
                                return;
                            }
                        }
                        else
                        {
                            boMakeChangePredel = false;
                        }

                        // Reached when no switch was applied. The sign is used only in DC with a
                        // byte second parameter, where 2 negates the value. Negative raw values
                        // become 0 before the sign is applied: in DC, 1.5 with sign 2 shows -1.5
                        // with a marker of 1.5, while -1.5 shows 0.
                        byte Znak = 1;
                        if (iCheckACDC == 1 && oParam2 != null && typeParam2 == TypeCode.Byte)
                            Znak = (byte)oParam2;

                        Dispatcher.Invoke(new Action(() =>
                        {
                            dData = dIzm < 0 ? 0 : Znak == 2 ? -dIzm : dIzm;
                            NotifyPropertyChanged("dData");
                            NotifyPropertyChanged("dDataABS");
                            // lbИ marks a small reading; on the 300 V Uнч range it appears below
                            // 3, one percent of full scale.
                            lbИ.Visibility = dDataABS < dИндИ ? Visibility.Visible : Visibility.Hidden;
                            if (lbOver != null && (oParam2 == null || oParam2 != this))
                            {
                                // lbOver appears above 88% of Marker.Maximum and hides at or below
                                // it: about 322.7 for the 300 V Uнч limit of 366.67, and 1.1 for
                                // the 1 A Iвч limit of 1.25. Readings posted by this window leave
                                // it as it is.
                                if (Math.Abs(dIzm) > Marker.Maximum * 0.88)
                                {
                                    if (lbOver.Visibility != Visibility.Visible)
                                        lbOver.Visibility = Visibility.Visible;
                                }
                                else if (lbOver.Visibility != Visibility.Hidden)
                                {
                                    lbOver.Visibility = Visibility.Hidden;
                                }
                            }
                        }));
                        break;
                    // Command 36 sets the user range from oParam1 and the range in use from
                    // oParam2, which must then be a boxed byte, or from oParam1 when oParam2 is
                    // null. A range in use of 0 or above the layout's top switches to automatic
                    // with range 2. E.g. (0, 1) gives automatic mode running range 1, and (2,
                    // null) manual range 2. Only the three-range buttons are set.
                    case 36:
                        if (typeParam1 == TypeCode.Byte)
                        {
                            if (oParam1 != null)
                            {
                                byte iPredelADC2 = (byte)oParam1;
                                byte iNewPredel = oParam2 != null ? (byte)oParam2 : iPredelADC2;

                                iPredelU_real = iNewPredel;

                                if (iNewPredel > (iSkin == 1 ? 3 : 2) || iNewPredel == 0)  // перестраховка
                                {
                                    iPredelADC2 = 0;
                                    iPredelU_real = 2;
                                }

                                iCheckPredel = iPredelADC2;

                                TB_U_Auto.IsChecked = iPredelADC2 == 0 ? true : false;
                                TB_Lo.IsChecked = iPredelADC2 == 1 ? true : false;
                                TB_Hi.IsChecked = iPredelADC2 == 2 ? true : false;
                                TB_Mid.IsChecked = iPredelADC2 == 3 ? true : false;
                                SetTextForPredel(iPredelU_real, iCheckPribor);
                            }
                        }
                        break;
                    // Command 37 checks the instrument button for a byte code (above 3 becomes 0)
                    // and redraws for it with the current range; iCheckPribor itself is not
                    // assigned here.
                    case 37:
                        if (typeParam1 == TypeCode.Byte && oParam1 != null)
                        {
                            byte iPribor = (byte)oParam1;
                            if (iPribor > 3)  // перестраховка
                                iPribor = 0;
                            ULF.IsChecked = iPribor == 0;
                            ILF.IsChecked = iPribor == 1;
                            IHF.IsChecked = iPribor == 2;
                            UHF.IsChecked = iPribor == 3;
                            SetTextForPredel(iPredelU_real, iPribor);
                        }
                        break;
                    default:
                        break;
                }
            }

        }
        /// <summary>
        /// Block count sent as message 80 command 56. The rate code is 3 when
        /// mediator.boCorrectData is true and 4 otherwise, so the result is 48 or 96 respectively.
        /// </summary>
        private uint GetCountBlock()
        {
            uint iCountADCBlock = 4;

            byte c_iFreqSampl = 3;// 4000 Гц - А RESO !!!!

            if (!mediator.boCorrectData)
                c_iFreqSampl = 4; // NON

            switch (c_iFreqSampl)
            {
                case 0: // 7 kHz
                    iCountADCBlock = 4;
                    break;

                case 1: // 13 kHZ
                    iCountADCBlock = 8;
                    break;

                case 2: // 30 kHz
                    iCountADCBlock = 24;
                    break;

                case 3: // 550 Hz
                    iCountADCBlock = 48;
                    break;

                case 4:
                    iCountADCBlock = 96;
                    break;
            }
            return iCountADCBlock;
        }
        /// <summary>
        /// Что делать при изменении пределов
        /// </summary>
        /// <param name="bo"></param>
        private void SetPredel(bool bo = false)
        {
            SetTextForPredel(iPredelU_real, iCheckPribor);

            // Rate code follows mediator.boCorrectData as in GetCountBlock and the start handlers.
            byte c_iFreqSampl = 3;// 4000 Гц - А RESO !!!!
            if (!mediator.boCorrectData)
                c_iFreqSampl = 4; // NON

            if (!bo && boStart)
            {
                // Сменить предел на другой при старте.
                StartIn2(iPredelU_real, iCheckPribor, iCheckACDC, iCheckInfo, c_iFreqSampl);
                proc.ThreadSleep(100, 50, true);
                SendMsg(80, 901);
            }

            if (boStart)
            {
                StartIn2(iPredelU_real, iCheckPribor, iCheckACDC, iCheckInfo, c_iFreqSampl);
                proc.ThreadSleep(100, 50, true);
                SendMsg(80, 901);
            }
        }
        private void onCheck(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Range button handler. It makes the active layout's buttons act as one group: the clicked
        /// button is re-checked if the click unchecked it, and the others are cleared. It sets
        /// iCheckPredel/iPredelU_real to 0/2 for auto, 1/1 for Lo, 3/3 for Mid and 2/2 for Hi. A
        /// click on a button of the inactive layout changes nothing in this step.
        /// </summary>
        private void onPredel(object sender, RoutedEventArgs e)
        {
            ToggleButton rb = sender as ToggleButton;
            if (rb != null)
            {
                string result = rb.Name;

                // iSkin above 0 uses the three-range set; 0 or below uses the TB_*1 set.
                if (iSkin > 0)
                {
                    switch (result)
                    {
                        case "TB_U_Auto":
                            if (winMult_IN_2_UNIVERSAL.TB_U_Auto.IsChecked == false)
                                winMult_IN_2_UNIVERSAL.TB_U_Auto.IsChecked = true;
                            iCheckPredel = 0;
                            iPredelU_real = 2;
                            winMult_IN_2_UNIVERSAL.TB_Lo.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Mid.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Hi.IsChecked = false;
                            break;// Авто
                        case "TB_Lo": //3В
                            if (winMult_IN_2_UNIVERSAL.TB_Lo.IsChecked == false)
                                winMult_IN_2_UNIVERSAL.TB_Lo.IsChecked = true;
                            iCheckPredel = 1;
                            iPredelU_real = 1;
                            winMult_IN_2_UNIVERSAL.TB_U_Auto.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Hi.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Mid.IsChecked = false;
                            break;
                        case "TB_Mid": // 30В
                            if (winMult_IN_2_UNIVERSAL.TB_Mid.IsChecked == false)
                                winMult_IN_2_UNIVERSAL.TB_Mid.IsChecked = true;
                            iCheckPredel = 3;
                            iPredelU_real = 3;
                            winMult_IN_2_UNIVERSAL.TB_U_Auto.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Hi.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Lo.IsChecked = false;
                            break;
                        case "TB_Hi": // 300В
                            if (winMult_IN_2_UNIVERSAL.TB_Hi.IsChecked == false)
                                winMult_IN_2_UNIVERSAL.TB_Hi.IsChecked = true;
                            iCheckPredel = 2;
                            iPredelU_real = 2;
                            winMult_IN_2_UNIVERSAL.TB_U_Auto.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Lo.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Mid.IsChecked = false;
                            break;
                    }
                }
                else
                {
                    switch (result)
                    {
                        case "TB_U_Auto1":
                            if (winMult_IN_2_UNIVERSAL.TB_U_Auto1.IsChecked == false)
                                winMult_IN_2_UNIVERSAL.TB_U_Auto1.IsChecked = true;
                            iCheckPredel = 0;
                            iPredelU_real = 2;
                            winMult_IN_2_UNIVERSAL.TB_Lo1.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Hi1.IsChecked = false;
                            break;// Авто
                        case "TB_Lo1": //3В
                            if (winMult_IN_2_UNIVERSAL.TB_Lo1.IsChecked == false)
                                winMult_IN_2_UNIVERSAL.TB_Lo1.IsChecked = true;
                            iCheckPredel = 1;
                            iPredelU_real = 1;
                            winMult_IN_2_UNIVERSAL.TB_U_Auto1.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Hi1.IsChecked = false;
                            break;
                        case "TB_Hi1": // 30В
                            if (winMult_IN_2_UNIVERSAL.TB_Hi1.IsChecked == false)
                                winMult_IN_2_UNIVERSAL.TB_Hi1.IsChecked = true;
                            iCheckPredel = 2;
                            iPredelU_real = 2;
                            winMult_IN_2_UNIVERSAL.TB_U_Auto1.IsChecked = false;
                            winMult_IN_2_UNIVERSAL.TB_Lo1.IsChecked = false;
                            break;
                    }
                }


            }




            // Runs even when sender is not a ToggleButton: if no button of the active set is
            // checked, automatic mode with range 2 is selected. SetPredel then redraws and, while
            // measuring, restarts the input.
            if (iSkin == 0)
            {
                if (winMult_IN_2_UNIVERSAL.TB_Hi1.IsChecked == false &&
                                winMult_IN_2_UNIVERSAL.TB_Lo1.IsChecked == false &&
                                winMult_IN_2_UNIVERSAL.TB_U_Auto1.IsChecked == false)
                {
                    iCheckPredel = 0;
                    iPredelU_real = 2;
                    winMult_IN_2_UNIVERSAL.TB_U_Auto1.IsChecked = true;
                }
            }
            else
            {
                if (winMult_IN_2_UNIVERSAL.TB_Hi.IsChecked == false &&
                    winMult_IN_2_UNIVERSAL.TB_Mid.IsChecked == false &&
                    winMult_IN_2_UNIVERSAL.TB_Lo.IsChecked == false &&
                    winMult_IN_2_UNIVERSAL.TB_U_Auto.IsChecked == false)
                {
                    iCheckPredel = 0;
                    iPredelU_real = 2;
                    winMult_IN_2_UNIVERSAL.TB_U_Auto.IsChecked = true;
                }
            }

            SetPredel();
        }

        /// <summary>
        /// Reads the unit buttons into iCheckVdB, testing t_V first and using 0 when none is
        /// checked. A dB unit checks AC, clears DC and disables it; volts re-enable DC. iCheckACDC
        /// is updated by on_AC_DC, not here. The indicator binding is then rebuilt and a zero
        /// reading posted.
        /// </summary>
        private void on_dB_U(object sender, RoutedEventArgs e)
        {
            iCheckVdB = winMult_IN_2_UNIVERSAL.t_V.IsChecked.Value ? (byte)0 : winMult_IN_2_UNIVERSAL.t_dB.IsChecked.Value ? (byte)1 : winMult_IN_2_UNIVERSAL.t_dBm.IsChecked.Value ? (byte)2 : (byte)0;
            if (iCheckVdB != 0)
            {
                t_AC.IsChecked = true;
                t_DC.IsChecked = false;
                t_DC.IsEnabled = false;
            }
            else
            {
                t_DC.IsEnabled = true;
            }
            SetConverter();
            SendMsg(180, 35, 0.0, this);
        }
        /// <summary>
        /// Instrument button handler. It stores the instrument and resets its defaults, then reruns
        /// the unit and AC/DC handlers so they act on those defaults, and pushes the configuration:
        /// range sync (180/15), SetPredel, instrument sync (180/37), instrument/range/AC-DC (80/1)
        /// and block count (80/56). If no button is checked the instrument becomes 0.
        /// </summary>
        private void onChangeIzmPribor(object sender, RoutedEventArgs e)
        {
            byte iPribor =
                (winMult_IN_2_UNIVERSAL.ULF.IsChecked == true) ? (byte)0 :
                (winMult_IN_2_UNIVERSAL.ILF.IsChecked == true) ? (byte)1 :
                (winMult_IN_2_UNIVERSAL.IHF.IsChecked == true) ? (byte)2 :
                (winMult_IN_2_UNIVERSAL.UHF.IsChecked == true) ? (byte)3 : (byte)0;
            iCheckPribor = iPribor;
            switch (iCheckPribor)
            {
                // Uнч hides dBm, so a checked dBm becomes dB. The range resets to 2, and the
                // three-range layout is used only if the driver reports it.
                case 0:
                    if (t_dBm != null)
                        if (t_dBm.IsChecked == true)
                        {
                            if (t_dB != null) t_dB.IsChecked = true;
                            t_dBm.IsChecked = false;
                        }
                    iPredelU_real = iCheckPredel = 2;

                    bool ADC2_3Predel_Uнч = false;

                    if (drv != null)
                    {
                        RetomInformation retomInfo = (drv as CDrvRetom).GetRI();

                        var _RetomHF64_Parameters_ = (drv as CDrvRetom)._RetomHF64_Parameters_;
                        if (_RetomHF64_Parameters_ != null)
                        {
                            ADC2_3Predel_Uнч = _RetomHF64_Parameters_.ChecADC2_3Predel_Uнч(retomInfo); // ПОШЛО, надо.
                        }
                    }

                    iSkinGR = iSkin = ADC2_3Predel_Uнч ? 1 : 0; // 2019.01.28
                    break;

                // Currents have no dB display, so volts are checked; both current instruments
                // reset to range 2 and the two-range layout, and Iвч also forces AC.
                case 1: // Iнч
                    if (t_dB != null) t_dB.IsChecked = false;
                    if (t_dBm != null) t_dBm.IsChecked = false;
                    if (t_V != null) t_V.IsChecked = true;
                    iPredelU_real = iCheckPredel = 2;
                    iSkinGR = iSkin = 0;
                    break;

                case 2: // Iвч
                    if (t_dB != null) t_dB.IsChecked = false;
                    if (t_dBm != null) t_dBm.IsChecked = false;
                    if (t_V != null) t_V.IsChecked = true;
                    t_AC.IsChecked = true;
                    t_DC.IsChecked = false;
                    iPredelU_real = iCheckPredel = 2;
                    iSkinGR = iSkin = 0;
                    break;

                // Uвч forces AC and turns a checked dB into dBm. iSkinGR follows the two-range
                // flag while iSkin stays 0, so the range buttons are the TB_*1 set.
                case 3: // Uвч
                    t_AC.IsChecked = true;
                    t_DC.IsChecked = false;
                    if (t_dB != null)
                        if (t_dB.IsChecked == true)
                        {
                            t_dB.IsChecked = false;
                            if (t_dBm != null) t_dBm.IsChecked = true;
                        }
                    iPredelU_real = iCheckPredel = 2;
                    bool ADC2_2Predel_Uвч = false;

                    if (drv != null)
                    {
                        RetomInformation retomInfo = (drv as CDrvRetom).GetRI();

                        var _RetomHF64_Parameters_ = (drv as CDrvRetom)._RetomHF64_Parameters_;
                        if (_RetomHF64_Parameters_ != null)
                        {
                            ADC2_2Predel_Uвч = _RetomHF64_Parameters_.ChecADC2_2Predel_Uвч(retomInfo); // РАБОТАЕТ, надо.
                        }
                    }

                    iSkinGR = ADC2_2Predel_Uвч ? 1 : 0; // 2018.12.14
                    iSkin = 0;
                    break;
            }
            // SetTestStr may send message 10001 command 100, which recomputes iSkin and iSkinGR
            // from the driver once more.
            SetTestStr();
            on_dB_U(null, null);
            on_AC_DC(null, null);
            // Command 15 in ReceiveMsg uses only the first value, iCheckPredel, which is a byte
            // and so passes its type check.
            SendMsg(180, 15, iCheckPredel, iPredelU_real, this);
            SetPredel();
            SendMsg(180, 37, iCheckPribor);
            SendMsg(80, 1, iCheckPribor, iPredelU_real, iCheckACDC);
            uint iCountADCBlock = GetCountBlock();
            SendMsg(80, 56, iCountADCBlock);
        }
        /// <summary>
        /// Detector buttons map RMS to 0, average to 1 and peak to 2, tested in that order, with 0
        /// when none is checked. It clears the range-switch flag so readings are accepted again and
        /// sends the mode as message 80 command 67; the input is not restarted here.
        /// </summary>
        private void onInfoU(object sender, RoutedEventArgs e)
        {
            boMakeChangePredel = false;
            iCheckInfo = 0;
            if (winMult_IN_2_UNIVERSAL.TB_U_RMS.IsChecked == true)
            {
                iCheckInfo = 0;
            }
            else if (winMult_IN_2_UNIVERSAL.TB_U_Average.IsChecked == true)
            {
                iCheckInfo = 1;
            }
            else if (winMult_IN_2_UNIVERSAL.TB_U_Peak.IsChecked == true)
            {
                iCheckInfo = 2;
            }

            SendMsg(80, 67, iCheckInfo);
        }

        /// <summary>
        /// The log line is queued on the current dispatcher and runs after this handler returns;
        /// the two read requests go out at once.
        /// </summary>
        private void onClickGetData_U(object sender, RoutedEventArgs e)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
            new Action(() =>
            {
                SendMsg(10001, 1, "Изм 1 запрос на данные");
            })
            );

            // Чтение из ДПФ
            SendMsg(20, 25);
            // Чтение из ППФ
            SendMsg(20, 45);
        }
        /// <summary>
        /// Test burst: 10000 packets of 503 bytes, each headed 8, 25 and the low byte of its index,
        /// followed by 250 pairs of proc.LoByte and proc.HiByte of the index as a short. One
        /// closing packet headed 8, 146 follows. All go out as message 20 command 24.
        /// </summary>
        private void onClickGetData_Send(object sender, RoutedEventArgs e)
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
            new Action(() =>
            {
                SendMsg(10001, 1, "Изм 1 Готовим тестовую посылку");
            })
            );

            int COUNTER1 = 10000;
            int COUNTER2 = 500;
            byte[] data;

            // The third header byte keeps only the low 8 bits of the index, e.g. 300 & 0xFF = 44.
            for (int i = 0; i < COUNTER1; i++)
            {
                data = new byte[COUNTER2 + 3];
                data[0] = 8;
                data[1] = 25;
                data[2] = (byte)(i & 0xFF);
                // k advances twice per pass, filling data[3..502] in pairs; COUNTER2 being even
                // keeps the last write inside the array.
                for (int k = 0; k < COUNTER2; k++)
                {
                    data[k + 3] = (byte)(proc.LoByte((short)i) & 0xFF);
                    k++;
                    data[k + 3] = (byte)(proc.HiByte((short)i) & 0xFF);
                }
                SendMsg(20, 24, data);
            }


            // Closing packet: its third byte is 10000 & 0xFF = 16, and its payload is built from
            // 10000 in the same way.
            data = new byte[COUNTER2 + 3];
            data[0] = 8;
            data[1] = 146;
            data[2] = (byte)(COUNTER1 & 0xFF);
            for (int k = 0; k < COUNTER2; k++)
            {
                data[k + 3] = (byte)(proc.LoByte((short)COUNTER1) & 0xFF);
                k++;
                data[k + 3] = (byte)(proc.HiByte((short)COUNTER1) & 0xFF);
            }
            SendMsg(20, 24, data);

            // Both queued log lines run only after this handler returns, so on the UI thread they
            // appear after every packet has been sent.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
            new Action(() =>
            {
                SendMsg(10001, 1, "Изм 1 Готова тестовая посылка");
            })
            );
        }
        /// <summary>
        /// Starts measuring. boStart makes later range, AC/DC and rate changes restart the input.
        /// It hides the overload label, locks the instrument group so the instrument cannot change
        /// while running and enables the data button. It then starts the input with the current
        /// settings and sends message 80 command 901, clearing the range-switch flag last so
        /// readings are accepted.
        /// </summary>
        private void btnOnOffGeneratorOn(object sender, RoutedEventArgs e)
        {
            SetTestStr();

            boStart = true;

            if (lbOver != null && lbOver.Visibility != Visibility.Hidden)
                lbOver.Visibility = Visibility.Hidden;


            gbPribor_ADC2_Univ.IsEnabled = false;

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
            new Action(() =>
            {
                SendMsg(10001, 1, "Изм АЦП 2 вкл");
            })
            );

            btnGetData.IsEnabled = true;

            byte c_iFreqSampl = 3; // 4000 Гц - А RESO !!!!
            if (!mediator.boCorrectData)
                c_iFreqSampl = 4; // NON

            StartIn2(iPredelU_real, iCheckPribor, iCheckACDC, iCheckInfo, c_iFreqSampl);
            SendMsg(80, 901);

            boMakeChangePredel = false;
        }
        /// <summary>
        /// Turns the meter off through the same path as the off button and reports success.
        /// </summary>
        public override bool btnOffPribor()
        {
            btnOnOffGeneratorOff(null, null);
            return true;
        }
        /// <summary>
        /// Stops measuring. boTest1 is cleared before SetTestStr so the test marker is reset, and
        /// boStart is cleared so later changes no longer restart the input. The instrument group is
        /// unlocked, message 80 command 902 is sent and the data button disabled.
        /// </summary>
        private void btnOnOffGeneratorOff(object sender, RoutedEventArgs e)
        {
            boTest1 = false;
            SetTestStr();

            boStart = false;

            if (lbOver != null && lbOver.Visibility != Visibility.Hidden)
                lbOver.Visibility = Visibility.Hidden;


            gbPribor_ADC2_Univ.IsEnabled = true;

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
            new Action(() =>
            {
                SendMsg(10001, 1, "Изм АЦП 2 выкл");
            })
            );

            SendMsg(80, 902);

            btnGetData.IsEnabled = false;
        }
        /// <summary>
        /// AC/DC handler, also rerun by onChangeIzmPribor. It acts only when both buttons exist and
        /// have a definite state; DC checked gives 1, anything else 0. The gauge is redrawn because
        /// the Iнч scale and the zero button depend on the mode, and DC clears and disables the dB
        /// units and checks volts.
        /// </summary>
        private void on_AC_DC(object sender, RoutedEventArgs e)
        {
            if (winMult_IN_2_UNIVERSAL.t_AC != null &&
                winMult_IN_2_UNIVERSAL.t_DC != null &&
                winMult_IN_2_UNIVERSAL != null &&
                winMult_IN_2_UNIVERSAL.t_DC.IsChecked.HasValue &&
                winMult_IN_2_UNIVERSAL.t_AC.IsChecked.HasValue)
            {
                iCheckACDC = winMult_IN_2_UNIVERSAL.t_DC.IsChecked == true ? (byte)1 : winMult_IN_2_UNIVERSAL.t_AC.IsChecked == true ? (byte)0 : (byte)0;
                SetTextForPredel(iPredelU_real, iCheckPribor);
                if (iCheckACDC == 1)
                {
                    t_dB.IsEnabled = t_dBm.IsEnabled = false;
                    t_dB.IsChecked = t_dBm.IsChecked = false;
                    t_V.IsChecked = true;
                }
                else
                {
                    t_dB.IsEnabled = t_dBm.IsEnabled = true;
                }
                // When PO_R0 is 1 the detector follows the mode: average for Iнч in DC and RMS
                // otherwise, sent through onInfoU.
                if (WindowPribor.PO_R0 == 1)
                {
                    if (iCheckPribor == 1 && iCheckACDC == 1)
                    {//Iнч DC
                        winMult_IN_2_UNIVERSAL.TB_U_RMS.IsChecked = false;
                        winMult_IN_2_UNIVERSAL.TB_U_Average.IsChecked = true;
                        winMult_IN_2_UNIVERSAL.TB_U_Peak.IsChecked = false;
                        onInfoU(null, null);
                    }
                    else
                    {
                        winMult_IN_2_UNIVERSAL.TB_U_RMS.IsChecked = true;
                        winMult_IN_2_UNIVERSAL.TB_U_Average.IsChecked = false;
                        winMult_IN_2_UNIVERSAL.TB_U_Peak.IsChecked = false;
                        onInfoU(null, null);
                    }
                }

                // After a zero reading is posted, a running input is restarted once with the new
                // mode. SetConverter comes last so the indicator format matches the mode just set.
                SendMsg(180, 35, 0.0, this);

                byte iFreqSamplADC2 = 3; // 4000 Гц - А RESO !!!!
                if (!mediator.boCorrectData)
                    iFreqSamplADC2 = 4; // NON

                if (boStart)
                {
                    StartIn2(iPredelU_real, iCheckPribor, iCheckACDC, iCheckInfo, iFreqSamplADC2);
                    SendMsg(80, 901);
                }
                SetConverter();
            }
        }
        /// <summary>
        /// The filter buttons only store the state and send it; they do not restart the input.
        /// </summary>
        private void btnOnOff_FilterRms_On(object sender, RoutedEventArgs e)
        {
            iFilterRMS = 1;
            SendMsg(80, 58, iFilterRMS);
        }
        private void btnOnOff_FilterRms_Off(object sender, RoutedEventArgs e)
        {
            iFilterRMS = 0;
            SendMsg(80, 58, iFilterRMS);
        }
        /// <summary>
        /// Every change stores the combo index in the static iFreqSampl. Only while measuring is
        /// the divider derived and the configuration resent: divider, zero-button state, detector,
        /// instrument/range/AC-DC and block count. E.g. index 3 gives a divider of 50, and an index
        /// outside 0–9 keeps 8.
        /// </summary>
        private void onFreqSampl(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var rb = sender as System.Windows.Controls.ComboBox;
            if (rb != null)
            {
                iFreqSampl = (byte)rb.SelectedIndex;

                if (boStart)
                {
                    iCountDiv = 8;
                    switch (iFreqSampl)
                    {
                        case 0:
                            iCountDiv = 8;
                            break; // 4000 Гц
                        case 1:
                            iCountDiv = 10;
                            break; // 2500 Гц
                        case 2:
                            iCountDiv = 20;
                            break; // 1600 Гц
                        case 3:
                            iCountDiv = 50;
                            break; // 640 Гц
                        case 4:
                            iCountDiv = 100;
                            break; // 320 Гц
                        case 5:
                            iCountDiv = 7;
                            break; // 5140 Гц
                        case 6:
                            iCountDiv = 6;
                            break; // 6000 Гц
                        case 7:
                            iCountDiv = 5;
                            break; // 8000 Гц
                        case 8:
                            iCountDiv = 4;
                            break; // 10000 Гц
                        case 9:
                            iCountDiv = 250;
                            break; // 125 Гц
                    }

                    SendMsg(80, 59, (byte)iCountDiv);
                    // Same Collapsed test as in SetTextForPredel: 60 for Uнч or Iнч in AC, 61
                    // otherwise.
                    SendMsg(80, (btn_CalcZero.Visibility == Visibility.Collapsed) ? 60 : 61);
                    SendMsg(80, 67, iCheckInfo);
                    SendMsg(80, 1, iCheckPribor, iPredelU_real, iCheckACDC);
                    uint iCountADCBlock = GetCountBlock();
                    SendMsg(80, 56, iCountADCBlock);
                }
            }
        }

        /// <summary>
        /// Sends message 80 command 62; the button is visible only for Uнч or Iнч in DC.
        /// </summary>
        private void btn_CalcZero_Click(object sender, RoutedEventArgs e)
        {
            SendMsg(80, 62);
        }

        /// <summary>
        /// Window rectangle kept in the application settings and written by SavePos.
        /// </summary>
        public override Rect GetRect()
        {
            return Settings.Default.WP_MULT_UNI;
        }

        public override void SavePos()
        {
            // Left, Top, Width and Height are NaN until set; if any is NaN nothing is stored and
            // the previous rectangle stays.
            if (!double.IsNaN(Left) && !double.IsNaN(Top) && !double.IsNaN(Width) && !double.IsNaN(Height)) Settings.Default.WP_MULT_UNI = GetPos();
        }

        private void winMult_IN_2_UNIVERSAL_Activated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Redraws the gauge each time the window becomes visible so it shows the current
        /// instrument and range; hiding does nothing.
        /// </summary>
        private void winMult_IN_2_UNIVERSAL_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible) SetTextForPredel(iPredelU_real, iCheckPribor);
        }
    }
}
