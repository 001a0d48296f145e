/*
 * A check dialog that sends its settings to the test unit with the SetParamRetom it inherits from
 * CheckMain. Ok sends them and closes with a true result. Start performs one timed cycle, and Ok
 * and Cancel stay disabled for its duration.
 */
using common_proc;
using common_sp;
using proc_func_const;
using System;
using System.Windows;

namespace R64_ANKA_AVPA_PRM
{
    public partial class check_03 : CheckMain
    {
        private bool _Start_Stop;
        volatile bool boStart_Stop = false;

        public check_03()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_03(proc_func_const.GroupMediator Mediator) : this()
        {
            // _Param is already allocated with 300 slots by the chained parameterless constructor.
            // Assigning Start_Stop false through the property makes btnStartStop reflect the
            // stopped state from the start.
            SetMediator(Mediator);
            InitializeComponent();
            sbRetomHFConnect = spButton;
            Start_Stop = boStart_Stop = false;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // The parameters go out before DialogResult is set, since setting DialogResult closes
            // a window shown with ShowDialog.
            SetParamRetom();
            DialogResult = Result = true;
            Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // A hidden dialog still passes every message to the base class but skips its own
            // handling.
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
            // Both the flag and the buttons are toggled together. The second call after the wait
            // undoes the first, so the dialog never stays in the started state after a press.
            boStart_Stop = !boStart_Stop;
            btnCancel.IsEnabled = btnOk.IsEnabled = !boStart_Stop;
            // Assigning through the Start_Stop setter refreshes btnStartStop here.
            Start_Stop = boStart_Stop;
            if (boStart_Stop)
            {
                SetParamRetom();
                proc.ThreadSleep(2000, 50, false);
                onStart(null, null);
            }
        }
    }
}
