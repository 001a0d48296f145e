/*
 * A WPF dialog built on CheckMain toggles a start/stop state from its Start button and closes with
 * a true result on OK. Pressing Start disables OK and Cancel, calls SetParamRetom(null), waits,
 * then re-enters onStart so the state flips back to stopped. Each flip is copied into Start_Stop,
 * whose setter makes proc refresh btnStartStop. Mediator messages reach the base class first and
 * are examined here only while the window is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using proc_func_const;
using DrvRetHF64;

using OxyPlot;
using OxyPlot.Wpf;

namespace R64_UPKC_PRD
{
    public partial class check_XXX : CheckMain
    {
        /// <summary>
        /// Backs the Start_Stop property that the Start toggle's IsChecked binds to one-way;
        /// onStart writes it through the property, so that path runs the UpdateDataFrameworkElement
        /// refresh.
        /// </summary>
        bool _Start_Stop = false;
        volatile bool boStart_Stop = false;

        public check_XXX()
        {
            _Param = new string[300];
            InitializeComponent();

            // 이넘을 초기화해주어햐 메세지 처리가 가능함.
            this.sbRetomHFConnect = this.spButton;
        }

        public check_XXX(proc_func_const.GroupMediator Mediator) : this()
        {
            this.SetMediator(Mediator);
            // this() has already run InitializeComponent, so it runs a second time here, after the
            // mediator is set.
            InitializeComponent();

            // 이넘을 초기화해주어햐 메세지 처리가 가능함.
            this.sbRetomHFConnect = this.spButton;

            // Both flags start stopped, and assigning through Start_Stop also refreshes
            // btnStartStop.
            this.Start_Stop = this.boStart_Stop = false;
        }

        public override void onOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // Parameters are applied before the dialog closes with a true result.
            SetParamRetom(null);

            this.DialogResult = this.Result = true;

            this.Close();
        }

        public override void ReceiveMsg(long message, long command,
                                        object oParam1, object oParam2, object oParam3 = null,
                                        object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            // The base class gets every message whether the window is hidden or not; only the
            // handling below is skipped.
            if (this.IsVisible == false) return;

            var TypeParam1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            var TypeParam2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            var TypeParam3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());

            switch (TypeParam1)
            {
                case TypeCode.Boolean:
                    break;
                case TypeCode.Int64:
                    {
                        var lValue = (long)oParam1;
                    }
                    break;
                case TypeCode.Double:
                    {
                        var dValue = (double)oParam1;
                    }
                    break;
            }
        }

        public override void RequestStopAllThread()
        {
        }

        public bool Start_Stop
        {
            get { return _Start_Stop; }
            set { _Start_Stop = value; proc.UpdateDataFrameworkElement(this.btnStartStop); }
        }


        private void onStart(object sender, RoutedEventArgs e)
        {
            this.boStart_Stop = !this.boStart_Stop;

            // OK and Cancel stay disabled for as long as the state is started.
            btnCancel.IsEnabled = btnOk.IsEnabled = !this.boStart_Stop;
            this.Start_Stop = this.boStart_Stop;

            
            if (this.boStart_Stop)
            {
                SetParamRetom(null);

                proc.ThreadSleep(2000, 50, false);
                // Re-entering flips boStart_Stop back to false, which re-enables the buttons;
                // seeing false, the nested call does not recurse again.
                this.onStart(null, null);
            }
        }

    }
}
