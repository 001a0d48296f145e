/*
 * A check dialog whose own SetParamRetom stamps the entry in Data for this check with the driver's
 * RI, NumberRetomProv and the current time. Both Ok and the Start button go through this override:
 * Ok then closes with a true result, and Start runs it once, waits, and returns to stopped with Ok
 * and Cancel re-enabled.
 */
using common_proc;
using common_sp;
using DrvRetHF64;
using proc_func_const;
using System;
using System.Linq;

namespace R64_ANKA_AVPA_PRM
{
    public partial class check_XXX:CheckMain
    {
        private bool _Start_Stop;
        volatile bool boStart_Stop = false;

        public check_XXX()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_XXX(proc_func_const.GroupMediator Mediator) : this()
        {
            // This runs after the chained constructor has allocated _Param. It leaves Start_Stop
            // false so that btnStartStop shows the stopped state.
            SetMediator(Mediator);
            InitializeComponent();
            sbRetomHFConnect = spButton;
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, System.Windows.RoutedEventArgs e)
        {
            SetParamRetom();
            DialogResult = Result = true;
            Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // Messages always reach the base class; local handling happens only while the dialog
            // is visible.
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

        public override void SetParamRetom(Object drv1=null)
        {
            // With no Data there is no entry to update, so nothing is recorded.
            if (Data == null) return;
            // Only the first entry whose byNumberProv equals NumProverka is updated. If no entry
            // matches, or drv is null, the call changes nothing.
            common_sp.ListParamProverka _lstpp = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
            if ((_lstpp != null) && (drv != null))
            {
                // drv must be a CDrvRetom, or this cast throws InvalidCastException. A null
                // parameter set leads to a null RI being stored rather than an exception.
                DrvRetHF64.RetomHF64_Parameters _oRetomHF64_Parameters = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                _lstpp.RI_LasrStartProv = (_oRetomHF64_Parameters == null) ? null : _oRetomHF64_Parameters.RI;
                // GetDataTimeNumber is called before NumberRetomProv is copied into the entry.
                GetDataTimeNumber();
                _lstpp.NumberRetomProv = NumberRetomProv;
                // DateTime.Now records local time, not UTC.
                _lstpp.DateTimeProv = DateTime.Now;
            }
        }

        void onStart(object sender, System.Windows.RoutedEventArgs e)
        {
            // The flag flips on each call. The recursive call after the wait turns it back off, so
            // the entry is stamped once per press and the buttons end up enabled.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            // This writes through the Start_Stop setter, so btnStartStop is refreshed here.
            Start_Stop = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom(); ;
                proc.ThreadSleep(2000, 50, false);
                onStart(null, null);
            }
        }

    }
}
