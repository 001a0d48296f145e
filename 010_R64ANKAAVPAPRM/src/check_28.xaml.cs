/*
 * Runs an operator-driven, step-by-step check. Each ticked row of lstw is visited in order, and
 * the row's type (R, BV_LF, BV_HF, Fгар_LF) decides what is measured. onStart starts ADC1 and the
 * thread DoCheck, and SetNextStep prompts the operator and arms ADC2 where needed. ReceiveMsg
 * marshals driver readings onto the UI thread into Uizm1, Uizm2, Iizm2 and Fizm1, and alternates
 * ADC2's channel through iStep2. DoCheck only resends a request that has gone unanswered for 10 s,
 * coordinated through volatile flags and startTime_. onSave stores readings in the current row's
 * parameter slots and advances; SetParam, UpdateLV and GetParam keep those slots in step with
 * Col_7/Col_8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading;

using OxyPlot;

using common;
using proc_func_const;

using DrvRetHF64;

using common_sp.Graph;
using FontWeights = System.Windows.FontWeights;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Interaction logic for check_28.xaml
    /// </summary>
    public partial class check_28 : CheckMain
    {
        #region Данные для НЧ
        /// <summary>
        /// Upper bound for a step index: GoNextStep and onStart treat any bStep above 35, or below
        /// 0, as the end of the run.
        /// </summary>
        private const byte iStepMax = 35;	// Количество шагов проверки
        private double _Uizm2;
        /// <summary>
        /// ADC2 reading taken while iStep2 is 0. double.MinValue means not measured, and onSave
        /// then writes "не изм." instead of a number. Each assignment refreshes tbUizm2.
        /// </summary>
        public double Uizm2
	        {
            get { return _Uizm2; }
            set { _Uizm2 = value; proc.UpdateDataFrameworkElement(tbUizm2); }
        }
        private double _Uizm1;
        private double _Fizm1;
        /// <summary>
        /// ADC1 RMS reading for BV_HF steps, with the same double.MinValue convention; the setter
        /// refreshes tbUizm1.
        /// </summary>
        public double Uizm1 { get { return _Uizm1; } set { _Uizm1 = value; proc.UpdateDataFrameworkElement(tbUizm1); } }
        private double _Iizm2;
        /// <summary>
        /// Value taken from MSGIN1 payloads during BV_HF steps, either a Double or a 32-bit number
        /// built from bytes 3 to 6; onSave stores it in the row's second slot.
        /// </summary>
        public double Fizm1 { get { return _Fizm1; } set { _Fizm1 = value; proc.UpdateDataFrameworkElement(tbFizm1); } }
        private double dFtek;  // текущая частота генератора
        private double _Uout;
        public double Uout { get { return _Uout; } set { _Uout = value; } }
        #endregion

        #region Данные для контроля от МУРа

        protected byte iCount;
        private volatile byte D1;
        private volatile byte D2;
        /// <summary>
        /// ADC2 reading taken while iStep2 is not 0 (channel 1); BV_LF steps save it in the second
        /// slot.
        /// </summary>
        public double Iizm2 { get { return _Iizm2; } set { _Iizm2 = value; proc.UpdateDataFrameworkElement(tbIizm2); } }

        /// <summary>
        /// onStart sets Ustep to UstepH (0.025) on every start.
        /// </summary>
        private double UstepH = 0.025;
        private double UstepL = 0.005;
        private double Umin = Constants.MIN_U_GEN_1;
        private double Umax = Constants.MAX_U_GEN_1;
        private double Ustep = 0.02;
        private double Fmin = Constants.MIN_FREQ_GEN_1;
        private double Fmax = Constants.MAX_FREQ_GEN_1;
        private double Fstep = 1;
        private int lStep;
        private double Fверх;
        private double Fниз;
        private double Fср;
        private double Fширина;
        private SolidColorBrush BG_Active_Step = Brushes.Red;
        /// <summary>
        /// UpdateListView paints the current row's text boxes with BG_tb and FG_tb (red text on
        /// PowderBlue); all other rows are white with black text.
        /// </summary>
        private SolidColorBrush BG_tb = Brushes.PowderBlue;
        private SolidColorBrush BG_tb_ = Brushes.Blue;
        private SolidColorBrush FG_tb = Brushes.Red;
        private SolidColorBrush FG_tb_ = Brushes.Blue;
        private volatile bool boReady;
        private byte bCount;
        private volatile bool boFirst;
        /// <summary>
        /// Set to true whenever an IN_CHANGED message delivers input bits, and cleared when a check
        /// starts.
        /// </summary>
        private bool boSetD;
        private double dUped;

#endregion

        #region Данные для результатов проверки для проверки

        /// <summary>
        /// Results of OnAnnotation: the X positions of the first and last crossings of the curve
        /// with annotation 0's level, their difference, and its midpoint. All four are
        /// double.MinValue when fewer than two crossings are found.
        /// </summary>
        public double dFpolosa_Central;
        public double dFpolosa_Left;
        public double dFpolosa_Right;
        public double dFpolosa;

        #endregion


        /// <summary>
        /// Binds the window to itself and leaves every reading at double.MinValue. It also leaves
        /// bStep and iStep2 at -1, so no step is active until onStart runs.
        /// </summary>
        public check_28()
            : base()
        {
            TekCountCommands = CountCommands;

            this.DataContext = this;
            // Parameter strings; row bNum n uses slots 1+2(n-1) and 2+2(n-1), e.g. bNum 3 uses
            // slots 5 and 6.
            _Param = new String[1700];
            Uout = 2;

            InitializeComponent();
            sbRetomHFConnect = spButton; // для отображения состояния связи с прибором

            // ContainerFromIndex returns null for rows whose containers have not been generated
            // yet, so BindConv is run again from this event.
            lstw.ItemContainerGenerator.StatusChanged += new EventHandler(StatusChangedEventHandler);

            Uizm1 = Fizm1 = double.MinValue;
            Uizm2 = Iizm2 = double.MinValue;
            Uout = 2.0;
            // The bStep setter already sets iStep2 to -1 for a negative value; the next line
            // states that end state explicitly.
            bStep = -1;
            iStep2 = -1;
            SetEnableDisableButton();
        }
        /// <summary>
        /// Calls BindConv while containers are being generated and once they exist. BindConv
        /// returns early once the collection's Isbinding is true.
        /// </summary>
        private void StatusChangedEventHandler(Object sender, EventArgs e)
        {
            if (lstw != null)
            {
                if (lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ||
                    lstw.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.GeneratingContainers)
                {
                    BindConv();
                }
            }
        }
        /// <summary>
        /// Chains to the parameterless constructor, attaches the mediator and leaves the run
        /// stopped. Only when AssertAxes succeeds does it set axis 0 to "В" over 0–10 and axis 1 to
        /// "Гц" over 0–1,200,000.
        /// </summary>
        public check_28(GroupMediator  Mediator) : this()
        {
            SetMediator(Mediator);
            Start_Stop = boStart_Stop = false;
            oxypGraphAFC_check26.ReesterTypeRecord = 3;
            if (oxypGraphAFC_check26.AssertAxes())
            {
                Axis X = oxypGraphAFC_check26.mm.Model.Axes[0];
                X.Title = "В";
                X.Maximum = 10;
                X.Minimum = 0;

                Axis Y = oxypGraphAFC_check26.mm.Model.Axes[1];
                Y.Title = "Гц";
                Y.Maximum = 1200000;
                Y.Minimum = 0;
            }
        }

        /// <summary>
        /// DialogResult can only be assigned on a window opened with ShowDialog; WPF throws
        /// otherwise.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            DialogResult = Result = true;
            Close();
        }

        // здесь обрабатываются все посылки от драйвера
        public override void ReceiveMsg(Int64 message, Int64 command = (Int64)(0), object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // The base handling runs even for a hidden window; only the processing below is
            // skipped once the window is closing.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            // если окно закрывается, то ничего делать не надо
            if (!IsVisible) return;

            // The type codes are read once so each branch can test the payload type. A byte[]
            // gives TypeCode.Object, which the MSGIN1 branch relies on.
            TypeCode tObj1 = (oParam1 != null) ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;
            TypeCode tObj4 = (oParam4 != null) ? Type.GetTypeCode(oParam4.GetType()) : TypeCode.Empty;

            switch (message)
            {
                case ((Int64)Mes.MES_ADC2):
                    {
                        switch (command)
                        {
                            case ((Int64)AdcCommand.GET_SQRT_BUF_RMS_ADC):
                                {
                                    // ADC2 RMS replies count only during a running check with a
                                    // valid step of type BV_LF or Fгар_LF; other replies are
                                    // ignored.
                                    if (IsVisible && (boStart_Stop)
                                        && (bStep >= 0)
                                        && (_bType == (int)BTypeMetod.BV_LF || _bType == (int)BTypeMetod.Fгар_LF)
                                        )
                                    {
                                        double _dIzm__ = double.MinValue;

                                        #region Валидация пришедших данных
                                        // A null value leaves ReceiveMsg entirely, not only this
                                        // case.
                                        if (oParam1 == null) // пришло значение
                                            return;
                                        #endregion
                                        // A UInt64 payload is divided by the ADC2 constant and
                                        // square-rooted. This case is only reached for MES_ADC2,
                                        // so the ternary always picks DIV_RMS_ADC2.
                                        if (tObj1 == TypeCode.UInt64)
                                        {
                                            UInt64 zz = (UInt64)(oParam1);
                                            _dIzm__ = Math.Sqrt(zz / (message == ((Int64)Mes.MES_ADC1) ?
                                                Constants.DIV_RMS_ADC1 :
                                                Constants.DIV_RMS_ADC2));
                                        }
                                        // A Double payload is used as it is; any other type leaves
                                        // _dIzm__ at double.MinValue, which is then stored as a
                                        // reading.
                                        if (tObj1 == TypeCode.Double)
                                            _dIzm__ = (Double)(oParam1);
                                        // Dispatcher.Invoke is synchronous: the calling thread
                                        // waits here until the value is stored, ADC2 is restarted,
                                        // the 200 ms pause has passed and the next request has
                                        // been sent.
                                        Dispatcher.Invoke((Action)delegate
                                        {
                                            SendMsg(10001, 1, String.Format("пришло {0} шаг {2}, {1}",
                                        _dIzm__, DateTime.Now, iStep2 == 0 ? "U_LF" : "I_LF"));
                                            #region Обработка пришедших данных
                                            // A byte in oParam4 below 255 names the channel the
                                            // value belongs to, 0 for U and 1 for I. It overrides
                                            // iStep2, so the value lands in the matching property
                                            // even if the local channel had drifted.
                                            if ((oParam4 != null) && (tObj4 == TypeCode.Byte))
                                            {
                                                byte bObj_4 = (byte)(oParam4);
                                                if ((bObj_4) < 255)
                                                {
                                                    if ((bObj_4 == 0) && (iStep2 != 0))
	                                                {
                                                		iStep2 = 0; SendMsg(10001, 1, String.Format("пришло U {0} шаг был I, {1}", _dIzm__, DateTime.Now));
	                                                }

                                            		if ((bObj_4 == 1) && (iStep2 != 1))
	                                                {
                                                		iStep2 = 1; SendMsg(10001, 1, String.Format("пришёл I {0} шаг был U, {1}", _dIzm__, DateTime.Now));
	                                                }
                                                }
                                            }
                                            #endregion
                                            if (iStep2 == 0)
                                            {
                                                Uizm2 = _dIzm__;
                                            }
                                            else
                                            {
	                                            Iizm2 = _dIzm__;
                                            }

                                            #region контроль предела АЦП2
                                            // zPR starts at 1 and takes ADC2's bPredel when the
                                            // driver parameters provide one. CalcPredelAuto may
                                            // change it by reference. A true result marks berr,
                                            // which keeps the same channel so it is measured again
                                            // with the new zPR.
                                            bool berr = false;
                                            byte zPR = 1;
                                            if (drv != null)
	                                        {
                                                var vvv = ((CDrvRetom)drv)._RetomHF64_Parameters_;
	                                            if (vvv != null)
	                                            {
	                                                if (vvv.ADC2.ParamADC.bPredel != null)
	                                                {
	                                                    zPR = (byte)vvv.ADC2.ParamADC.bPredel;
	                                                    if (DrvRetHF64.CorrectParam.CalcPredelAuto(80, _dIzm__, ref zPR, iStep2 == 0 ? 0 : 1, drv))
				                                        {
				                                            berr=true;
				                                        }
	                                                }
	                                            }
	                                        }
		                                    #endregion
                                            // Pausing DoCheck here stops it from timing out and
                                            // resending while ADC2 is being restarted; it is set
                                            // again after the request goes out.
                                            boStartCheck = false;
                                            #region определяемся, как перезапустить АЦП
                                            // Without a zPR change the channel alternates U, I, U,
                                            // I; with a change it stays the same. Fгар_LF steps
                                            // always go back to channel 0, so only U is measured
                                            // there.
                                            if (!berr)
                                            {
			                                    iStep2 = iStep2 == 0 ? 1 : 0;
			                                }
			                                if (_bType == (int)BTypeMetod.Fгар_LF)
			                                {
			                                    iStep2 = 0;
			                                }
			                                #endregion
                                            SendMsg( 10001/* Mes.PRM_CHCKxx */, 1, String.Format("АЦП2 вкл {0}, {1}", iStep2 == 0 ? "U_LF" : "I_LF", DateTime.Now));
                                            // StartIn2 receives zPR, the channel from iStep2, and
                                            // 1 for Fгар_LF or 0 otherwise, matching the calls in
                                            // SetNextStep. Resetting startTime_ restarts DoCheck's
                                            // 10 s timeout before the next request is sent.
                                            StartIn2(zPR/*Predel не меняем*/,
                                                iStep2 == 0 ? (byte)0 : (byte)1,
                                                _bType == (int)BTypeMetod.Fгар_LF ? (byte)1 : (byte)0,
                                                (byte)0, (byte)3);
                                            proc.ThreadSleep(200, 50, false);
                                            boReadyRead_Ampl = true; // готов к измерению
                                            boReadySend_Gen = false; // готов повторному запросу

                                            startTime_ = DateTime.Now;
                                            SendMsg( 10001/* Mes.PRM_CHCKxx */, 1, String.Format("АЦП2 запрос RMS {0}, {1}", iStep2 == 0 ? "U_LF" : "I_LF", DateTime.Now));
                                            SendMsg(80, 45);//комманда=запрос RMS

                                            boStartCheck = true;
                                        });
                                    }
                                    break;
                                }
                            // The status text is posted asynchronously to the current thread's
                            // dispatcher, while the 80/49 message is sent synchronously through
                            // the window's dispatcher.
                            case ((Int64)AdcCommand.GET_DATA):
                                {
                                    #region Запрос данных
                                    if (!IsVisible ) break;
                                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
                                    {
                                        SendMsg(10001, 1, "запрос данных с оссцил 2");
                                    });
                                    Dispatcher.Invoke((Action)delegate
                                    {
                                        SendMsg(80, 49);
                                    });
                                    #endregion
                                    break;
                                }
                        }
                        break;
                    }
                case ((Int64)Mes.MES_ADC1):
                    {
                        switch (command)
                        {
                            case ((Int64)AdcCommand.GET_SQRT_BUF_RMS_ADC):
                                {
                                    // ADC1 RMS replies count only for BV_HF steps during a running
                                    // check.
                                    if (IsVisible && (boStart_Stop)
                                        && (bStep >= 0)
                                        && (_bType == (int)BTypeMetod.BV_HF)
                                        )
                                    {
                                        double _dUizm__ = double.MinValue;

                                        #region Валидация пришедших данных
                                        if (oParam1 == null) // пришло значение
                                            return;
                                        #endregion
                                        if (tObj1 == TypeCode.UInt64)
                                        {
                                            UInt64 zz = (UInt64)(oParam1);
                                            // This case is only reached for MES_ADC1, so
                                            // DIV_RMS_ADC1 is the divisor.
                                            _dUizm__ = Math.Sqrt(zz / (message == ((Int64)Mes.MES_ADC1) ?
                                                Constants.DIV_RMS_ADC1 :
                                                Constants.DIV_RMS_ADC2));
                                        }
                                        if (tObj1 == TypeCode.Double)
                                            _dUizm__ = (Double)(oParam1);
                                        Dispatcher.Invoke((Action)delegate
                                        {
                                            Uizm1 = _dUizm__;
                                        #region контроль предела АЦП1
                                            // If CalcPredelAuto changes the ADC1 limit, the new
                                            // zPR is sent with 20/15. ADC1 is then initialised
                                            // again after a 500 ms pause, and all of this runs on
                                            // the UI thread.
                                            var vvv = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                                            if (vvv != null)
                                            {
                                                if (vvv.ADC1.ParamADC.bPredel != null)
                                                {
                                                    byte zPR = (byte)vvv.ADC1.ParamADC.bPredel;
                                                    if (DrvRetHF64.CorrectParam.CalcPredelAuto(20, Uizm1, ref zPR, 26, drv))
                                                    {
                                                        SendMsg(20, 15, zPR);
                                                        proc.ThreadSleep(500, 50, true);
                                                        //Инициализация АЦП1
                                                        SendMsg(20, 56, (uint)0x30);

                                                    }
                                                }
                                            }
                                        #endregion

                                        });
                                    }
                                    break;
                                }
		                    // MSGIN1 payloads set Fizm1 only for BV_HF steps during a running
		                    // check, and only when the payload is a byte array or a Double.
		                    case ((Int64)command_PRM_PROVIDER.MSGIN1):
	                        {
		                        if (
		                        IsVisible 
		                        && (boStart_Stop) 
		                        && (bStep >= 0) 
		                        && (_bType == (int)BTypeMetod.BV_HF) 
		                        && (oParam1 != null)
		                        )
		                        {
		                            switch (tObj1)
		                            {
			                            case TypeCode.Object:
				                        {
				                            // Arrays of 7 bytes or more give a 32-bit value from
				                            // bytes 3 to 6. The argument order of MakeUInt16 and
				                            // MakeUInt32 fixes the byte order, so it must be kept
				                            // as it is.
				                            byte[] bObj = (byte[])(oParam1);
				                            if (bObj.Length>6)
				                            {
				                                UInt32 N=0;

				                                UInt16 ll=proc.MakeUInt16(bObj[4],bObj[3]);
				                                UInt16 mm=proc.MakeUInt16(bObj[6],bObj[5]);
				                                N=proc.MakeUInt32(mm,ll);

					                            Dispatcher.Invoke((Action)delegate
					                            {
					                                Fizm1 = N;
					                            });
				                            }

				                            break;
				                        }
				                        case TypeCode.Double:
				                        {
				                            double _dData = (Double)(oParam1);

				                            Dispatcher.Invoke((Action)delegate
				                            {
				                                Fizm1 = _dData;
				                            });
				                            break;
				                        }
				                    }

		                        }

		                        break;
	                        }
                        }
                        break;
                    }

                // D1 and D2 take bits 1 and 2 of the input byte even when no check is running, and
                // a payload that is not a byte counts as all inputs off. The check boxes are
                // updated only while running; boStart_Stop is tested again inside because it may
                // have changed before the dispatcher call runs.
                case ((Int64)Mes.CTRL_SETUP_IO):
                    {
                        switch (command)
                        {
                            case ((Int64)command_CTRL_SETUP_IO.IN_CHANGED):
                                {
                                    if (oParam1 == null)
                                        break;
                                    // поставим значения входов
                                    byte bIn = 0;
                                    if (tObj1 == TypeCode.Byte)
                                        bIn = (byte)oParam1;
                                    D1 = (byte)(proc.GetBit(bIn, 1));
                                    D2 = (byte)(proc.GetBit(bIn, 2));
                                    boSetD = true;
                                    if (boStart_Stop)
                                    {
                                        Dispatcher.Invoke((Action)delegate
                                        {
                                            if (boStart_Stop) inD1.IsChecked = D1 == 1;
                                            if (boStart_Stop) inD2.IsChecked = D2 == 1;
                                        });
                                    }

                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// True only when the chart model exists and has a non-null series at index iSeries; a
        /// negative index always gives false.
        /// </summary>
        public bool AssertGraph(int iSeries)
        {
            return (oxypGraphAFC_check26.mm != null)
                    && (oxypGraphAFC_check26.mm.Model != null)
                    && (oxypGraphAFC_check26.mm.Model.Series != null)
                    && (iSeries >= 0)
                    && (oxypGraphAFC_check26.mm.Model.Series.Count > iSeries)
                    && (oxypGraphAFC_check26.mm.Model.Series[iSeries] != null);
        }
        /// <summary>
        /// iNumGraph is 1-based. Series iNumGraph-1 gets stTitle, with an empty string becoming
        /// "текущий", and every other series gets an empty title. The method returns 0, or -1 when
        /// that series is missing. Titles matter because OnAnnotation and CalcParam choose the
        /// first series that has points and a non-empty title.
        /// </summary>
        public int SetTitleActiveGraph(int iNumGraph, string stTitle = "")
        {           
        	if (AssertGraph(iNumGraph-1))
        	{
                if (stTitle == string.Empty || stTitle == "" )
	                stTitle = "текущий";
		        if (oxypGraphAFC_check26.mm != null)
		        if (oxypGraphAFC_check26.mm.Model != null)
		        if (oxypGraphAFC_check26.mm.Model.Series != null)
		        {
                    for (int jj = 0; jj < oxypGraphAFC_check26.mm.Model.Series.Count; jj++)
                    {
                        if (AssertGraph(jj))
                        {
                        	(oxypGraphAFC_check26.mm.Model.Series[jj] as LineSeries).Title = (iNumGraph - 1 == jj ? stTitle : string.Empty);
				        }
				    }
     			  }                    
    			return 0;
        	}    			  
	        return -1;
        }

        //находим полосу по лин на уровне -3 дБ
        private void OnAnnotation()
        {
            // Finds where the selected curve crosses the horizontal level of annotation 0. The
            // results are reset first, so a missing chart, a missing annotation or an exception
            // (swallowed by the catch) leaves double.MinValue in all four fields.
            dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;

            if (oxypGraphAFC_check26.mm != null)
            if (oxypGraphAFC_check26.mm.Model != null)
            if (oxypGraphAFC_check26.mm.Model.Series != null)
            if (oxypGraphAFC_check26.mm.Model.Series.Count > 0)
            try
            {
                // If no series has both points and a title, the loop finishes with the last series
                // selected.
                LineSeries MyLineSeries = (LineSeries)oxypGraphAFC_check26.mm.Model.Series[0];
                foreach (OxyPlot.Series.Series ss in oxypGraphAFC_check26.mm.Model.Series)
                {
                    MyLineSeries = (LineSeries)ss;
                    if (MyLineSeries.Points.Count > 0 && MyLineSeries.Title != string.Empty)
                    break;
                }

                if (MyLineSeries.Points.Count > 0 && oxypGraphAFC_check26.mm.Model.Axes.Count > 1)
                {
                    // Each pair of neighbouring points forms a segment. proc.Crossing tests it
                    // against a horizontal segment at the annotation's Y, whose X runs from axis
                    // 1's ActualMinimum to its ActualMaximum, and every intersection is collected
                    // in plot order.
                    ScreenPoint pold = new ScreenPoint(MyLineSeries.Points[0].X, MyLineSeries.Points[0].Y);

                    if (oxypGraphAFC_check26.mm.Model.Annotations != null)
                    if (oxypGraphAFC_check26.mm.Model.Annotations.Count > 0)
                    {
                        ScreenPoint pLeft = new ScreenPoint(oxypGraphAFC_check26.mm.Model.Axes[1].ActualMinimum,
                                                            (oxypGraphAFC_check26.mm.Model.Annotations[0] as LineAnnotation).Y);
                        ScreenPoint pRight = new ScreenPoint(oxypGraphAFC_check26.mm.Model.Axes[1].ActualMaximum,
                                                            (oxypGraphAFC_check26.mm.Model.Annotations[0] as LineAnnotation).Y);

                        List<ScreenPoint> ls = new List<ScreenPoint>();
                        for (int ii = 1; ii < MyLineSeries.Points.Count; ii++)
                        {
                            ScreenPoint pnew = new ScreenPoint(MyLineSeries.Points[ii].X, MyLineSeries.Points[ii].Y);
                            ScreenPoint out_res;
                            if (proc.Crossing(pold, pnew, pLeft, pRight, out out_res))
                            {
                                ls.Add(out_res);

                            }
                            pold = pnew;
                        }
                        // With crossings at X = 2.0, 2.5 and 6.0, Left is 2.0, Right is 6.0,
                        // dFpolosa is 4.0 and Central is 4.0; a single crossing is not enough.
                        if (ls.Count > 1)
                        {
                              dFpolosa_Left = ls[0].X;
                              dFpolosa_Right = ls[ls.Count - 1].X;
                              dFpolosa = ls[ls.Count - 1].X - ls[0].X;
                              dFpolosa_Central = dFpolosa_Left + dFpolosa / 2;
                        }
                        else
                              dFpolosa_Central = dFpolosa_Left = dFpolosa_Right = dFpolosa = double.MinValue;
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the selected curve's largest Y as U. It then moves annotation 0 to a level
        /// derived from U, labels it, and returns OnAnnotation's left and right crossings as dFн
        /// and dFв. All outputs stay double.MinValue when the chart is missing or an exception
        /// occurs.
        /// </summary>
        private void CalcParam(out double U, out double dFн, out double dFв)
        {
            double d;
            dFв = dFн = U = d = double.MinValue;

            if (oxypGraphAFC_check26.mm != null)
            if (oxypGraphAFC_check26.mm.Model != null)
            if (oxypGraphAFC_check26.mm.Model.Series != null)
            if (oxypGraphAFC_check26.mm.Model.Series.Count > 0)
            try
            {
                double Ugran = 0.0;
                double Ugran_n = 0.0;
                #region Ищём на графике U где 0,7 от Umax
                LineSeries MyLineSeries = (LineSeries)oxypGraphAFC_check26.mm.Model.Series[0];
                foreach (OxyPlot.Series.Series ss in oxypGraphAFC_check26.mm.Model.Series)
                {
                    MyLineSeries = (LineSeries)ss;
                    if (MyLineSeries.Points.Count > 0 && MyLineSeries.Title != string.Empty)
                        break;
                }

                if (MyLineSeries.Points.Count > 0 && oxypGraphAFC_check26.mm.Model.Axes.Count > 1)
                {
                    // Ugran tracks the largest Y and Ugran_n the smallest; for Y values 1.2, 3.4
                    // and 2.0 they end as 3.4 and 1.2.
                    Ugran_n = Ugran = MyLineSeries.Points[0].Y;
                    for (int ii = 1; ii < MyLineSeries.Points.Count; ii++)
                    {
                        if (MyLineSeries.Points[ii].Y >= Ugran)
                            Ugran = MyLineSeries.Points[ii].Y;
                        if (MyLineSeries.Points[ii].Y <= Ugran_n)
                            Ugran_n = MyLineSeries.Points[ii].Y;
                    }
                    double Ugr = 0.0;
                    // With nnnn fixed at 1 and bUorIp fixed at true, Ugr always comes from Ugran:
                    // it is passed through ConvertVTodB with 6, raised by 3, and passed through
                    // ConvertVTodB with 106. The other branches would use the minimum or a plain 3
                    // offset.
                    int nnnn = 1;
                    bool bUorIp;
                    bUorIp = true;
                    U = Ugran;
                    if (nnnn != 0)
                    {
                        if (bUorIp == true)
                            Ugr = proc.ConvertVTodB(proc.ConvertVTodB(Ugran, (byte)6,
                                75.0, 1.0, 400.0) + 3, (byte)106, 75.0, 1.0, 400.0);
                        else
                            Ugr = Ugran - 3;
                    }
                    else
                        if (bUorIp == true)
                            Ugr = proc.ConvertVTodB(proc.ConvertVTodB(Ugran_n, (byte)6,
                                75.0, 1.0, 400.0) - 3, (byte)106, 75.0, 1.0, 400.0);
                        else
                            Ugr = Ugran_n + 3;
                    (oxypGraphAFC_check26.mm.Model.Annotations[0] as LineAnnotation).Y = Ugr;
                    // The label shows Y with two decimals followed by axis 0's title, e.g. 0.7071
                    // becomes "0.71 В".
                    oxypGraphAFC_check26.mm.Model.Annotations[0].Text = (oxypGraphAFC_check26.mm.Model.Annotations[0] as LineAnnotation).Y.ToString(string.Format("0.00 {0}", oxypGraphAFC_check26.mm.Model.Axes[0].Title));
                    OnAnnotation();
                    dFв = dFpolosa_Right;
                    dFн = dFpolosa_Left;

                    oxypGraphAFC_check26.mm.Model.RefreshPlot(false);
                }
                #endregion
            }
            catch (Exception)
            {
            }

            return;
        }

        /// <summary>
        /// Setting boStopCheck lets DoCheck leave its loop. The method waits up to 100 ms, then
        /// calls Abort on the thread in any case and drops the reference, so a new thread must be
        /// created for the next start.
        /// </summary>
        public override void RequestStopAllThread()
        {
            boStopCheck = true;
            if (ThreadCheck != null)
            {
                ThreadCheck.Join(100);
                ThreadCheck.Abort();
            }
            ThreadCheck = null;

        }


                
        /// <summary>
        /// Run flag read by ReceiveMsg and by the input handler; onStart flips it. _Start_Stop
        /// mirrors it for btnStartStop, and onStart writes that field directly, so the setter's
        /// refresh does not run there.
        /// </summary>
        private volatile bool boStart_Stop;
        private Boolean _Start_Stop;
        public Boolean Start_Stop { get { return _Start_Stop; } set { _Start_Stop = value; proc.UpdateDataFrameworkElement(btnStartStop); } }


        /// <summary>
        /// DoCheck increments ui32_GenSend and ui32_MultSendGet once per resend.
        /// </summary>
        private volatile uint ui32_GenSend;
        private volatile uint ui32_MultGet;
        private volatile uint ui32_MultSendGet;
        /// <summary>
        /// DoCheck sets boReadySend_Gen only after its timeout, and clears it when it resends.
        /// boReadyRead_Ampl is set whenever a request has just been sent.
        /// </summary>
        private volatile bool boReadyRead_Ampl;
        private volatile bool boReadySend_Gen;

        private Thread ThreadCheck = null;

        /// <summary>
        /// boStopCheck ends DoCheck's loop. While boStartCheck is false the loop idles and keeps
        /// moving startTime_ forward, so the timeout counts only from the moment checking resumes.
        /// </summary>
        private volatile bool boStopCheck;
        private volatile bool boStartCheck;

        /// <summary>
        /// Поток автомата проверки режима Вольтметра
        /// </summary>
        public void DoCheck()
        {
            // Example: a request is sent at t = 0 and no reply arrives, so the resend happens on
            // the first poll after 10 s. Each handled reply resets startTime_ and postpones the
            // resend.
            const double MAXTIMEWITHCOUNT = 10.0;// на посылку и измерения max Типично ~1 - 2.4сек
            startTime_ = DateTime.Now;
            while (!boStopCheck)
            {
                if (!boStartCheck)
                {
                    proc.ThreadSleep(20, 50, false);
                    startTime_ = DateTime.Now;
                    continue;
                }

                #region Зацикливание 
                if ((DateTime.Now - startTime_).TotalMilliseconds / 1000.0 > MAXTIMEWITHCOUNT)
                {
                    // Перепосылка
                    #region Перепосылки генератора и амплитуды
                    boReadySend_Gen = true;
                    boReadyRead_Ampl = false;
                    #endregion
                }
                #endregion

                if (boReadySend_Gen)
                {
                    // The resend runs on the UI thread and clears boReadySend_Gen first. BV_LF
                    // resends the ADC2 request with a status text, BV_HF sends 20/45 and 20/27,
                    // and Fгар_LF sends 80/45. R sends nothing but still counts the resend and
                    // restarts the timer.
                    Dispatcher.Invoke((Action)delegate
                    {
                        boReadySend_Gen = false;

                        switch (_bType)
                        {
                            case (int)BTypeMetod.BV_LF:
                                SendMsg( 10001/* Mes.PRM_CHCKxx */,1,String.Format("АЦП2 повторно запрос RMS {0}", iStep2 == 0 ? "U_LF" : "I_LF"));
                                SendMsg(80, 45);//комманда=запрос RMS
                            break;
                            case (int)BTypeMetod.BV_HF:
                                SendMsg(20, 45);//запрос RMS
                                SendMsg( 20, 27);// Управление элементом Входное устройство
                            break;
                            case (int)BTypeMetod.Fгар_LF:
                                SendMsg(80, 45);//запрос RMS
                            break;
                            case (int)BTypeMetod.R:
                            break;
                        }

                        ui32_GenSend++;
                        ui32_MultSendGet++;

                        boReadyRead_Ampl = true; // готов к измерению
                        boReadySend_Gen = false; // готов повторному запросу

                        startTime_ = DateTime.Now;

                    });
                }
                else
                {
                    // With no resend pending, the thread waits through proc.ThreadSleep(40, 50,
                    // false) and polls again.
                    proc.ThreadSleep(40, 50, false);
                }
            }
        }
        #region для бегунка по списку шагов

        /// <summary>
        /// Pauses DoCheck and moves to the next ticked row after bStep. When none is left, or the
        /// index goes past 35, it stops the run through onStart(null, null); that call toggles the
        /// run, so it must only be made while running. Because sender is null, onStart's stop path
        /// also calls StopOut2.
        /// </summary>
        private void GoNextStep()
        {
            boStartCheck = false;
            bStep = SetNextStep(bStep);
            if (
                (bStep < 0) ||
                (bStep > iStepMax)
                )
            {
                onStart(null, null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = true;
                return;
            }
            bCount = 0;

            SetFout();
            Fizm1 = Uф_вых_сраб = double.MinValue;
            Uizm1 = Iizm2 = Uizm2 = double.MinValue;
            startTime_ = DateTime.Now;
            boStartCheck = true;
            proc.ThreadSleep(20, 50, false);
        }
        /// <summary>
        /// уставливает следующий шаг из списка 
        /// </summary>
        /// <param name="b">
        /// Предыдущий шаг
        /// -1 устанавливает первый шаг
        /// </param>
        /// <returns></returns>
        private int SetNextStep(int b)
        {
            // Clears all readings and iCountD, then picks the first row after index b whose cbC is
            // ticked. With b = -1 and rows 0 and 2 ticked, row 0 is chosen; with b = 0, row 2 is
            // chosen.
            Fizm1 = Uф_вых_сраб = double.MinValue;
            Uizm1 = Iizm2 = Uizm2 = double.MinValue;
            iCountD = 0;

            int b_ = -1;
            string stTitle = String.Empty;
            string stMessage = String.Empty;
            byte _btType = 0;//тип проверки
            if (lstw != null)
            {
                #region расставляем шаги и ищем активный
                for (int ii = 0; ii < lstw.Items.Count; ii++)
                {
                    ListParamProverka_check_28 Reke = lstw.Items[ii] as ListParamProverka_check_28;
                    if ( b_ < 0 && ii>b && Reke != null && Reke.cbC)
                    {
                        b_ = ii;
                        _btType = Reke.bType;
                        stTitle =Reke.Col_1;
                        stMessage = Reke.Col_2;
                    }
                }
                // These are assigned even when nothing is found: _bType becomes 0 and bStep
                // becomes -1, and through bStep's setter iStep2 also becomes -1.
                _bType = _btType;
                bStep = b_;
                lstw.SelectedIndex = b_;
                lstw.ScrollIntoView(lstw.SelectedItem);
                #endregion
            }
            if (b_ >= 0)
            {          
                // A title of two spaces is not empty, so series 0 stays selectable by OnAnnotation
                // and CalcParam while every other series loses its title.
                SetTitleActiveGraph(1, "  ");

                // boStartCheck is held false across the operator prompt so DoCheck does not time
                // out and resend meanwhile; the earlier state is restored afterwards.
                bool boCheckStateKMS = boStartCheck;
                boStartCheck = false;
                string sss = string.Empty;
                // The prompt text depends on the step type; BV_LF steps also send 80/902 before
                // the prompt appears.
                switch (_btType)
                {
                    case (int)BTypeMetod.R:
                        sss = "Запишите Uпит и Iвх";
                    break;
                    case (int)BTypeMetod.BV_LF:
                        SendMsg(80, 902);// K024 Управление ВЫХОД ЗГ
                        sss = "Подключите НЧ вольтметр к '~220 В'";
                    break;
                    case (int)BTypeMetod.BV_HF:
                        sss = "Подключите Вход 1 к гнездам 'ВЫХ ЗГ'";
                    break;
                    case (int)BTypeMetod.Fгар_LF:
                        sss = "Подключите НЧ вольтметр к гнездам 'ВЫХ'";
                    break;
                }

                proc_func_const.MessageBoxEx.Show("Установите напряжение питания " + stTitle + ".\n" +
                                                 "Установите положение переключателей " + stMessage + "\n" + sss
                    , "Внимание !!!",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.OK, 2147482647u, false);


                // начинаем мерять.
                switch (_btType)
                {
                    // Measuring starts only after the prompt. BV_LF and Fгар_LF start ADC2 on
                    // channel 0 and send a request, with the third StartIn2 argument 1 only for
                    // Fгар_LF, as in ReceiveMsg. BV_HF only resets iStep2 and waits for ADC1 data.
                    // R steps start nothing, and their values are typed into the row.
                    case (int)BTypeMetod.BV_LF:
                        iStep2 = 0;
                        StartIn2(1, 0, 0, 0, 3);
                        SendMsg(80, 45);//запрос RMS АЦП2
                        break;
                    case (int)BTypeMetod.BV_HF:
                        iStep2 = 0;
                        break;
                    case (int)BTypeMetod.Fгар_LF:
                        iStep2 = 0;
                        StartIn2(1, 0, 1, 0, 3);
                        SendMsg(80, 901);
                        break;
                    case (int)BTypeMetod.R:
                        break;
                }
                boStartCheck = boCheckStateKMS;
            }
            else
            {
                // больше нечего проверять
                iStep2 = -1;
                // Selecting row 1 and scrolling to it, then clearing the selection, brings the
                // list back near its top when no step remains.
                if (lstw != null)
                {
                    lstw.SelectedIndex = 1; 
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.SelectedIndex = -1;
                    lstw.ScrollIntoView(lstw.SelectedItem);
                    lstw.UnselectAll();
                }
                

            }
            SetEnableDisableButton();
            return b_;
        }
        #endregion
                
        /// <summary>
        /// Toggle handler for btnStartStop, also called internally to stop, so every call flips
        /// boStart_Stop. Both directions clear all readings, counters and the chart's points and
        /// label, and hide the chart. While running, the scheme group, OK, Cancel, the row check
        /// boxes and ReverseCheck are disabled.
        /// </summary>
        private void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;
            gb_TypeShema.IsEnabled = btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            _Start_Stop = boStart_Stop;
		    btnStartStop.IsChecked = boStart_Stop;

		    Check_Enable(!boStart_Stop);
		    ReverseCheck.IsEnabled = !boStart_Stop;

            lStep = 0;
            Fверх = Fниз = Fср = Fширина = double.MinValue;
            iCount = 0;
		    bCount = 0;
            Fizm1 = Uф_вых_сраб = Uizm1 = Uizm2 = Iizm2 = double.MinValue;
		    if (oxypGraphAFC_check26 != null)
		    {
				oxypGraphAFC_check26.Visibility = Visibility.Hidden;
                oxypGraphAFC_check26.ClearPointsAllGraph();
				if (oxypGraphAFC_check26.mm != null)
				if (oxypGraphAFC_check26.mm.Model != null)
				{	
				  	if(oxypGraphAFC_check26.mm.Model.Annotations != null)
				  	if(oxypGraphAFC_check26.mm.Model.Annotations.Count > 0 )
				  	{
						oxypGraphAFC_check26.mm.Model.Annotations[0].Text = "";
					}
					oxypGraphAFC_check26.mm.Model.RefreshPlot(true);
				}
		    }                  
      
            // This first SetNextStep(-1) only checks that some row is ticked. If none is, the
            // warning is shown and onStart(this, null) toggles back; because sender is this,
            // StopOut2 is skipped. bStep is then reset so that the step search starts over once
            // the thread is running.
            if (boStart_Stop)
            {
                bStep = SetNextStep(-1);
                if (
                (bStep < 0) ||
                (bStep > iStepMax)
                )
                {
                    System.Windows.MessageBox.Show("Не выбрано напряжение питания для проверки", "Внимание !!!",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    onStart(this, null);
                    lstw.SelectedIndex = -1;
                    return;
                }

                SetParamRetom(null);
                lstw.SelectedIndex = -1;
                bStep = -1;
                boStopCheck = false;
                // The UI thread busy-waits up to 5 s for DoCheck to become alive and writes a
                // console line on every pass.
                ThreadCheck = new System.Threading.Thread(DoCheck);
                ThreadCheck.Start();
                const double MAXTIMEOUTTHREADSTART = 5.0;
                DateTime startTimeLocal = DateTime.Now;
                while (!ThreadCheck.IsAlive)
                {
                    if ((DateTime.Now - startTimeLocal).TotalMilliseconds / 1000.0 > MAXTIMEOUTTHREADSTART)
                    {
                        System.Windows.MessageBox.Show("Запуск процедуры измерения не удался\n" +
                        "Работоспособность программы не гарантируется", "Внимание !!!",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        break;
                    }
                    Console.WriteLine("CDrvRetom: Ждём запуска thread циклич оссцил...");
                }

                // Once the thread is alive, the results of ticked rows are reset to "не изм.",
                // ADC1 is started and the first step is chosen, including its prompt. boStartCheck
                // is raised only at the end, so DoCheck's timeout starts after setup.
                if (ThreadCheck.IsAlive)
                {
                    ClearLV();
                    boStartCheck = false;
                    //StartIn1 on/off; АЦП1вых=Uin=усл-Uдел 500; Uвх=Iвх=еди10==1000; t изм=еди100==10к.
                    //Защита=t вкл еди10==1—0.1с;.50 мс;послед=еди==1.
                    StartIn1( 1, 1, 1, 0, 8, 250, 0, 1, 3);
                    boSetD = false;

                    boFirst = true;
                    Ustep = UstepH;
                    bCount = 0;
                    iStep2 = 0;

                    bStep = SetNextStep(-1);
                    // If no step is found now, the thread is stopped and the toggle back through
                    // onStart is posted to the dispatcher, so it runs after this call returns
                    // instead of re-entering it.
                    if (bStep == -1)
                    {
                        boStartCheck = false;
                        boStopCheck = true;
                        Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
                        {
                            SendMsg(10001, 1, "ch28 проверка не запустилась. Нет пунктов для проверки ");
                        });
                        RequestStopAllThread();
                        Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
                        {
                            onStart(null, null);
                            bStep = -1;
                            iStep2 = -1;
                            lstw.SelectedIndex = -1;
                        });
                        return;
                    }

                    Fizm1 = Uф_вых_сраб = Uizm1 = Uizm2 = Iizm2 = double.MinValue;
                    UpdateLV();
                    SetEnableDisableButton();
                    boStartCheck = true;
                }
                else
                {
                    boStartCheck = false;
                    boStopCheck = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
                    {
                        SendMsg(10001, 1, "проверка не запустилась");
                    });
                    RequestStopAllThread();
                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
                    {
                        onStart(null, null);
                        bStep = -1;
                        iStep2 = -1;
                        lstw.SelectedIndex = -1;
                    });
                }

				return;
            }
            // Stop path: StopOut2 runs unless sender is this. The step state is reset, the thread
            // is stopped, StopIn1, StopIn2, Digital_IN_AutoSendDataToComputer(false) and StopOut1
            // are called, and the input indicators and readings are cleared.
            lstw.SelectedIndex = -1;
            if (!object.Equals(sender, this))
            {//при ESC посылки будут, при остановке - нет! Иначе - подвисания при закрытии окна проверки!
                StopOut2(1, 15);
            }
            bStep = -1;
            iStep2 = -1;
            SetEnableDisableButton();
            boStartCheck = false;
            boStopCheck = true;
            RequestStopAllThread();

            StopIn1();
            StopIn2();
            Digital_IN_AutoSendDataToComputer(false);
            StopOut1();
            inD1.IsChecked = false;
            inD2.IsChecked = false;
            Fizm1 = Uф_вых_сраб = Uizm1 = Uizm2 = Iizm2 = double.MinValue;
            UpdateListView();
        }

        /// <summary>
        /// Отзывается при изменении шага
        /// </summary>
        private void SetFout()
        {
        }



        /// <summary>
        /// Returns early until lstw exists. Otherwise it sets Fкч to 3120, passes CommandFreq and
        /// TekCountCommands to AddElements, and fills each row's Col_7 and Col_8 from slots
        /// 1+2(bNum-1) and 2+2(bNum-1); bNum 1 reads slots 1 and 2.
        /// </summary>
        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);

            if (lstw == null)
                return;

            Fкч = 3120;

            #region  Теперь с грида
            ANKA_AVPA_PRM_Param_check_28_R Data = (ANKA_AVPA_PRM_Param_check_28_R)lstw.DataContext;
            if (Data != null)
            {
                Data.AddElements(CommandFreq, TekCountCommands);
                BindConv();

                foreach (ListParamProverka_check_28 pp in Data.Where(pp => pp != null))
                {
                    pp.Col_7 = this.GetParam(1u + (pp.bNum - 1u) * 2u);
                    pp.Col_8 = this.GetParam(2u + (pp.bNum - 1u) * 2u);
                }
                BindConv();
            }
            #endregion
        }

        /// <summary>
        /// Copies the parameter slots into each row's Col_7 and Col_8 (the reverse of GetParam),
        /// then repaints the list.
        /// </summary>
        public void UpdateLV()
        {
            if (lstw != null)
            {

                ANKA_AVPA_PRM_Param_check_28_R Data_tmp = (ANKA_AVPA_PRM_Param_check_28_R)lstw.DataContext;
                if (Data_tmp != null)
                {
                    foreach (ListParamProverka_check_28 pp in Data_tmp.Where(pp => pp != null))
                    {
                        pp.Col_7 = GetParam(1u + (pp.bNum - 1u) * 2u);
                        pp.Col_8 = GetParam(2u + (pp.bNum - 1u) * 2u);
                    }
                }
                UpdateListView();
            }
        }

        /// <summary>
        /// Writes "не изм." into both slots of every ticked row, keyed by the row position ii
        /// (position 0 maps to slots 1 and 2), then reloads the rows from the slots.
        /// </summary>
        public void ClearLV()
        {
            if (lstw == null) return;

            ANKA_AVPA_PRM_Param_check_28_R Data_tmp = (ANKA_AVPA_PRM_Param_check_28_R)lstw.DataContext;
            if (Data_tmp == null) return;

            for (int ii = 0; ii < Data_tmp.Count; ii++)
            {            
                ListParamProverka_check_28 dd=Data_tmp[ii] as ListParamProverka_check_28;
                if (dd  != null && dd.cbC)
                {
                    SetStr(ii, "не изм.");
                }
            }
            UpdateLV();
        }

        /// <summary>
        /// twoindex -1 writes str into both slots of step index. twoindex 0 writes only slot
        /// 1+2·index, and twoindex 1 only slot 2+2·index; index 2 with twoindex 1 gives slot 6.
        /// </summary>
        private void SetStr(int index, string str, int twoindex=-1)
        {
            if (twoindex == -1)
            {
                SetParam((uint)(1 + index * 2), str);
                SetParam((uint)(2 + index * 2), str);
            }
            else
            {
                SetParam((uint)(twoindex + 1 + index * 2), str);
            }
        }

        /// <summary>
        /// Copies each row's Col_7 and Col_8 back into their slots before the base builds the
        /// result, so values typed into R rows are kept.
        /// </summary>
        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            ANKA_AVPA_PRM_Param_check_28_R Data_tmp = null;
            if (lstw != null)
            {
                Data_tmp = (ANKA_AVPA_PRM_Param_check_28_R)lstw.DataContext;
                if (Data_tmp != null)
                {
                    foreach (ListParamProverka_check_28 pp in Data_tmp.Where(pp => pp != null))
                    {
                        SetParam(1u + (pp.bNum - 1u) * 2u, pp.Col_7);
                        SetParam(2u + (pp.bNum - 1u) * 2u, pp.Col_8);
                    }
                }
            }
            return base.GetParam();
        }

        #region набор стандартных функций для работы со списком
        /// <summary>
        /// Depth-first search of the visual tree that includes root itself. Children are pushed in
        /// order and popped last-first, so later siblings are visited first. bSkip counts matches
        /// to pass over: with bSkip 1 the second "tb" met in this order is returned. The result is
        /// null when there are fewer matches.
        /// </summary>
        FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    if (bSkip == 0)
                        return current;
                    bSkip--;
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }
        /// <summary>
        /// Same visual-tree search as FindByName without skipping; the first match in stack order
        /// is returned, or null.
        /// </summary>
        FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                    return current;
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }
        /// <summary>
        /// Ищет элемент по имени внутри root
        /// </summary>
        /// <param name="name">имя элемента</param>
        /// <param name="root">стартовый элемент</param>
        /// <param name="_bStep_">сколько найденных элементов пропустить перед подсвечиваемым</param>
        /// <returns></returns>
        FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            // Matches that are not TextBoxes are not counted. TextBox matches before the chosen
            // one turn transparent. Because _bStep_ stays 0 afterwards, the chosen match and every
            // later TextBox match turn light green, and the last of them is returned.
            FrameworkElement ret = null;

            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement current = stack.Pop();
                if (current.Name == name)
                {
                    if (current is TextBox)
                    {
                        if (_bStep_ == 0)
                        {
                            ret = current;
                            (current as TextBox).Background = Brushes.LightGreen;
                        }
                        else
                        {
                            (current as TextBox).Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return ret;
        }
        /// <summary>
        /// Does nothing once the collection's Isbinding is true. In each realized row not yet
        /// bound, a BV_HF row's "tb" text box is rebound with converter parameter "0.000 Гц", and
        /// any other row is only marked as bound. BV_HF rows are not marked, so they are rebound on
        /// every call. Rows without a container are skipped until a later call.
        /// </summary>
        private void BindConv()
        {
            if (lstw != null)
            {
                ANKA_AVPA_PRM_Param_check_28_R Data_tmp = (ANKA_AVPA_PRM_Param_check_28_R)lstw.DataContext;
                if (Data_tmp != null)
                {
                    if (!Data_tmp.Isbinding)
                    {
                        StrToSTRConverter Conv = new StrToSTRConverter();

                        Dispatcher.BeginInvoke((Action)delegate
                        {
                            SendMsg(10001, 1, lstw.Items != null ? String.Format("ANKA PRM BIND {0}",lstw.Items.Count) : String.Format("ANKA PRM BIND Item nil"));
                        });

                        for (int i = 0; i < lstw.Items.Count; i++)
                        {
                            ListViewItem listviewi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                            if (listviewi != null)
                            {
                                ListParamProverka_check_28 line = listviewi.Content as ListParamProverka_check_28;
                                if (line != null)
                                    if (!line.Isbinding)
                                    {
                                        string convParam = "0.00 NO";

                                        if (line.bType == (int)BTypeMetod.BV_HF)
                                        {
                                            Dispatcher.BeginInvoke((Action)delegate
                                        {
                                            SendMsg(10001, 1, String.Format("ANKA PRM BIND lt {0}", line.bType));
                                        });
                                            convParam = "0.000 Гц";
                                        }
                                        else
                                        {
                                            line.Isbinding = true;
                                            continue;
                                        }
                                        TextBox tb = FindByName("tb", listviewi) as TextBox;
                                        SetBindConvTB(tb, convParam);
                                    }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A binding cannot be changed once it is in use. A new Binding therefore copies path,
        /// converter, element name, mode, trigger and fallback from the current one and replaces
        /// only ConverterParameter. A text box without a Text binding is left as it is.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null)
                return;
            Binding b = System.Windows.Data.BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (b != null)
            {
                Binding NewBinding = new Binding()
                {
                    Path = b.Path,
                    Converter = b.Converter,
                    ConverterParameter = convParam,
                    ElementName = b.ElementName,
                    Mode = b.Mode,
                    UpdateSourceTrigger = b.UpdateSourceTrigger,
                    FallbackValue = b.FallbackValue
                };
                System.Windows.Data.BindingOperations.SetBinding(tb, TextBox.TextProperty, NewBinding);
            }
        }
        /// <summary>
        /// Приводим визуальное состояние в соответствии со значениями переменных
        /// </summary>
        private void UpdateListView()
        {
            // Repaints each realized row. The current row (index bStep) gets bold red text on
            // PowderBlue and becomes editable only for R steps. Every other row is white, black,
            // normal weight and read-only. iStep2's setter calls this, so each channel switch
            // repaints the list.
            BindConv();

            if (lstw != null)
            {
                {
                    for (int i = 0; i < lstw.Items.Count; i++)
                    {
                        ListViewItem Item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                        if (Item != null)
                        {
                            ListParamProverka_check_28 Reke = Item.Content as ListParamProverka_check_28;
                            // In FindByName's visiting order, the second "tb" in a row is tb_Up
                            // and the first is tb_U.
                            TextBox tb_Up = FindByName("tb", Item, 1) as TextBox;
                            TextBox tb_U = FindByName("tb", Item, 0) as TextBox;
                            bool Up_ro = true;
                            bool U_ro = true;
                            Brush Up_bg = Brushes.White; Brush Up_fg = Brushes.Black; FontWeight Up_fw = FontWeights.Normal;
                            Brush U_bg = Brushes.White; Brush U_fg = Brushes.Black; FontWeight U_fw = FontWeights.Normal;

                            if (i == bStep)
                            {
                                //текущий шаг
                                if (Reke != null)
                                {
                                    if (Reke.bType == (int)BTypeMetod.R)
                                        Up_ro = U_ro = false;

                                    if (Reke.bType == (int)BTypeMetod.BV_HF)
                                    {
                                        Dispatcher.BeginInvoke((Action)delegate
                                        {
                                            SendMsg(10001, 1, String.Format("ANKA PRM Reke.bType {0}", Reke.bType));
                                        });
                                        BindConv();
                                    }
                                }
                                Up_bg = BG_tb_; Up_fg = FG_tb_; U_bg = BG_tb_; U_fg = FG_tb_;
                                Up_fw = FontWeights.Bold;
                                Up_bg = BG_tb; Up_fg = FG_tb;
                                U_fw = FontWeights.Bold;
                                U_bg = BG_tb; U_fg = FG_tb;
                            }

                            SetParamElement(tb_Up, Up_bg, Up_fg, Up_fw, Up_ro);
                            SetParamElement(tb_U, U_bg, U_fg, U_fw, U_ro);
                        }
                    }
                }
            }
        }

        private void SetParamElement(TextBox tb, Brush tb_bg, Brush tb_fg, FontWeight tb_fw, Boolean tb_ReadOnly)
        {
            if (tb == null)
                return;
            tb.FontWeight = tb_fw;
            tb.Background = tb_bg;
            tb.Foreground = tb_fg;
            tb.IsReadOnly = tb_ReadOnly;
            proc.UpdateDataFrameworkElement(tb);
        }
        #endregion

        /// <summary>
        /// While a step is active or the check is running, OK and Cancel are disabled and Next and
        /// Save are enabled; otherwise it is the reverse.
        /// </summary>
        private void SetEnableDisableButton()
        {
            // кнопки
            bool v1 = true;
            bool v3 = true;
            if (bStep >= 0 || boStart_Stop)
            {
                v1 = false;
                v3 = false;
                btnNext.IsEnabled = btnSave.IsEnabled = true;
            }
            else
            {
                btnNext.IsEnabled = btnSave.IsEnabled = false;
            }

            btnOk.IsEnabled = v1;
            btnCancel.IsEnabled = v3;
        }

        //предыдущ шаг
        public override void onBack(object sender, RoutedEventArgs e)
        {
            // Only moves the index back; nothing is selected, prompted or measured again.
            if (bStep > 0)
                bStep--;
            SetEnableDisableButton();
        }
        //Следующий шаг
        public override void onNext(object sender, RoutedEventArgs e)
        {
            // Skips the current step without storing anything, then repaints.
            GoNextStep();
            UpdateLV();
        }
        //Сохранение
        public override void onSave(object sender, RoutedEventArgs e)
        {
            // Stores by step type into the current step's slots. For bStep 2, BV_LF writes Uizm2
            // to slot 5 and Iizm2 to slot 6. R copies the typed Col_7 and Col_8 of the row whose
            // bNum is bStep+1. BV_HF stores Uizm1 and Fizm1, and Fгар_LF only Uizm2. Numbers use
            // current-culture ToString, and double.MinValue becomes "не изм.". The list is
            // repainted before and after advancing.
            switch (_bType)
            {
                case ((int)BTypeMetod.R):
                {
                    string sUu_ = string.Empty;
                    string sUi_ = string.Empty;
                    if (lstw != null)
                    {
                        ANKA_AVPA_PRM_Param_check_28_R Data_tmp = (ANKA_AVPA_PRM_Param_check_28_R)lstw.DataContext;
                        if (Data_tmp != null)
                        {
                            foreach (ListParamProverka_check_28 pp in Data_tmp.Where(pp => pp != null))
                            {
                                if (pp.bNum == bStep + 1)
                                {
                                    sUu_ = pp.Col_7;
                                    sUi_ = pp.Col_8;

                                    SetStr(bStep, sUu_, 0);
                                    SetStr(bStep, sUi_, 1);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                }
                case ((int)BTypeMetod.BV_LF):
                {
                    SetStr(bStep, Uizm2 == double.MinValue ? "не изм." : Uizm2.ToString(), 0);
                    SetStr(bStep, Iizm2 == double.MinValue ? "не изм." : Iizm2.ToString(), 1);
                    break;
                }
                case ((int)BTypeMetod.BV_HF):
                {
                    SetStr(bStep, Uizm1 == double.MinValue ? "не изм." : Uizm1.ToString(), 0);
                    SetStr(bStep, Fizm1 == double.MinValue ? "не изм." : Fizm1.ToString(), 1);
                    break;
                }
                case ((int)BTypeMetod.Fгар_LF):
                {
                    SetStr(bStep, Uizm2 == double.MinValue ? "не изм." : Uizm2.ToString(), 0);
                    break;
                }
                    
            }
            UpdateLV();
            GoNextStep();
            UpdateLV();
        }
 
        /// <summary>
        /// ADC2 channel: 0 for U, 1 for I, -1 when idle. Every assignment repaints the list,
        /// including the ones made from ReceiveMsg through the dispatcher.
        /// </summary>
        public int iStep2
        {
            get
            {
                return _iStep2;
            }
            set
            {
                _iStep2 = value;
                UpdateListView();
            }
        }
        /// <summary>
        /// Reference time for DoCheck's 10 s timeout; both the UI thread and DoCheck write it.
        /// </summary>
        private DateTime startTime_;
        private bool boGetTime;
        private int iCountD;
        private int _bType;
        private int _bStep;
        private int _iStep2;
        private int TekCountCommands;
        private bool boFirstD;
        private double Fн1;
        private double Fв1;
        private double Uф_вых_сраб;
        /// <summary>
        /// Index of the current row, -1 when idle. A negative value also sets iStep2 to -1, which
        /// repaints the list.
        /// </summary>
        public int bStep
        {
            get
            {
                return _bStep;
            }
            set
            {
                _bStep = value;
                if (_bStep < 0)
                    iStep2 = -1;
            }
        }

		
		private void rb_Click(object sender, RoutedEventArgs e)
		{
		}
		private void rb_Set()
        {
            // Checks the radio button that matches bStep 0 to 3. Any other value, including -1,
            // checks rb0.
            bool rb0_ = false, rb1_ = false, rb2_ = false, rb3_ = false;
            switch (bStep)
            {
                case 0:
                	rb0_ = true;
                break;
                case 1:
                	rb1_ = true;
                break;
                case 2:
                    rb2_ = true;
                break;
                case 3:
                    rb3_ = true;
                break;
                default:
                	rb0_ = true;
                break;
            }
            rb0.IsChecked = rb0_;
            rb1.IsChecked = rb1_;
            rb2.IsChecked = rb2_;
            rb3.IsChecked = rb3_;

            SetEnableDisableButton();
        }

        private void win_check_28_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }

        /// <summary>
        /// Enables or disables the "cb" check box of each realized row; rows without a container
        /// are not touched.
        /// </summary>
        private void Check_Enable(bool Enable = true)
        {
           if ( lstw != null)
           {
               for (int i=0;i<lstw.Items.Count;i++)
               {
                   ListViewItem Item=lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                   if (Item != null)
                   {
                             CheckBox Cb = FindByName("cb", Item,0) as CheckBox;
                            if (Cb != null)
                            {
                                Cb.IsEnabled = Enable;
                                proc.UpdateDataFrameworkElement(Cb);
                            }
                   }
               }
               proc.UpdateBGDataFrameworkElement(lstw);
           }
        }

        /// <summary>
        /// Inverts cbC on every row item, realized or not, and refreshes the visible check boxes.
        /// The ticked rows decide which steps SetNextStep visits.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem Item = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_check_28 Reke = lstw.Items[i] as ListParamProverka_check_28;
                    if (Reke != null)
                        Reke.cbC =!Reke.cbC;


                    if (Item != null)
                    {
                        CheckBox Cb = FindByName("cb", Item, 0) as CheckBox;
                        if (Cb != null)
                        {
                            proc.UpdateDataFrameworkElement(Cb);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }

        /// <summary>
        /// Clears the selection and step and tries binding. It then switches IsEnabled off and back
        /// on and repaints the list.
        /// </summary>
        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
            lstw.SelectedIndex = -1;
            bStep = -1;
            BindConv();
            lstw.IsEnabled = false;
            lstw.IsEnabled = true;
            UpdateListView();
        }

    }
}
