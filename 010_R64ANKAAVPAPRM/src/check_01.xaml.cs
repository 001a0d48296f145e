/*
 * A dialog for one check that sends its settings to the test unit and keeps one supply setting,
 * Uпит, held to 110 or 220. SetParam reads that setting from Param10 into _Uпит and the combo box,
 * the combo box updates _Uпит as the user picks, and GetParam writes the value back to Param10
 * before the base class builds its result. The Start button runs a single cycle: it locks Ok and
 * Cancel, calls SetParamRetom, waits, then unlocks them again. Ok calls SetParamRetom and closes
 * the dialog with a true result.
 */
using common_proc;
using common_sp;
using proc_func_const;
using System;
using System.Windows;

namespace R64_ANKA_AVPA_PRM
{
    public partial class check_01 : CheckMain
    {
        double _XXX;

        private bool _Start_Stop;
        volatile bool boStart_Stop = false;

        public double XXX
        {
            get { return _XXX; }
            set
            {
                // The setter refreshes tb2 after each store, so the displayed value follows every
                // assignment.
                _XXX = value;
                proc.UpdateDataFrameworkElement(tb2);
            }
        }

        public check_01()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_01(proc_func_const.GroupMediator Mediator) : this()
        {
            // This constructor first chains to the parameterless one, so _Param already has its
            // 300 slots when the mediator is attached. Uпит starts at 220 until SetParam or the
            // combo box changes it.
            SetMediator(Mediator);
            InitializeComponent();
            sbRetomHFConnect = spButton;
            Start_Stop = boStart_Stop = false;
            _Uпит = 220;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            SetParamRetom();
            DialogResult = Result = true;
            Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // The base class handles every message. The rest of this method runs only while the
            // window is shown.
            if (!IsVisible) return;

            if (oParam1 != null) Type.GetTypeCode(oParam1.GetType());
            if (oParam2 != null) Type.GetTypeCode(oParam2.GetType());
            if (oParam3 != null) Type.GetTypeCode(oParam3.GetType());

            if (oParam1 != null)
            {
                switch (Type.GetTypeCode(oParam1.GetType()))
                {
                    case TypeCode.Int64:
                        {
                            long iParam = (long)oParam1;
                        }
                        break;

                    case TypeCode.Double:
                        {
                            double fParam = (double)oParam1;
                        }
                        break;

                    case TypeCode.Boolean:
                        {
                        }
                        break;
                }
            }
        }

        public override void RequestStopAllThread()
        {
        }

        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        void onStart(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each call flips the flag. When the flag turns on, SetParamRetom runs, and after the
            // wait the method calls itself, which flips the flag off and re-enables Ok and Cancel.
            // One press therefore always ends in the stopped state.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            Start_Stop = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom();
                proc.ThreadSleep(2000, 50, false);
                onStart(null, null);
            }
        }

        public short Uпит { get; set; }
        public short _Uпит { get; set; }
        private void Uпит_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index 0 gives 110. Any other index, including -1 when nothing is selected, gives
            // 220.
            _Uпит = (short)((cbUпит.SelectedIndex == 0) ? 110 : 220);
        }

        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            // Param10 is parsed with the invariant culture. Text that is empty, null or not a
            // 16-bit integer falls back to 220. CheckUпит then maps any number other than 110, for
            // example 380, to 220.
            _Uпит = (short)(Int16.TryParse(Param10, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out short _Uпит_) ? _Uпит_ : 220);
            _Uпит = CheckUпит(_Uпит);
            // The combo box shows index 0 for 110 and index 1 for 220, which matches the mapping
            // in Uпит_SelectionChanged.
            cbUпит.SelectedIndex = (_Uпит == 110) ? 0 : 1;
        }

        private short CheckUпит(short Uпит_)
        {
            return (short)((Uпит_ == 110) ? 110 : 220);
        }

        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            _Uпит = CheckUпит(_Uпит);
            // The value is normalized again before it is written, so Param10 only ever receives
            // "110" or "220".
            Param10 = _Uпит.ToString();
            return base.GetParam();
        }
    }
}
