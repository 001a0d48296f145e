/*
 * A WPF dialog on CheckMain whose start button copies the RI value from drv's parameters, a number
 * and the current time into the Data entry for the current check. SetParamRetom finds that entry
 * by NumProverka and does nothing when Data, the entry or drv is missing. Ok here closes with a
 * true result without recording anything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using proc_func_const;

namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// Interaction logic for check.xaml
    /// </summary>
    public partial class check_XXX : CheckMain
    {

        public check_XXX() {
            _Param = new String[300];


            InitializeComponent();

            sbRetomHFConnect = spButton;

        }


        /// <summary>
        /// Chains to the parameterless constructor. The flags are cleared after
        /// InitializeComponent, since the Start_Stop setter passes btnStartStop.
        /// </summary>
        public check_XXX(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);

            InitializeComponent();

            this.sbRetomHFConnect = spButton;
            this.Start_Stop = this.boStart_Stop = false;
        }


        /// <summary>
        /// Unlike the start cycle, Ok does not call SetParamRetom before closing.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = (Result = true);
            this.Close();
        }


        public override void ReceiveMsg(
            Int64 message,
            Int64 command,
            Object oParam1,
            Object oParam2,
            Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);

            if (!IsVisible) return;

            TypeCode tc1;
            TypeCode tc2;
            TypeCode tc3;

            tc1 = oParam1 != null ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty;
            tc2 = oParam2 != null ? Type.GetTypeCode(oParam2.GetType()) : TypeCode.Empty;
            tc3 = oParam3 != null ? Type.GetTypeCode(oParam3.GetType()) : TypeCode.Empty;


            switch (oParam1 != null ? Type.GetTypeCode(oParam1.GetType()) : TypeCode.Empty)
            {
                case TypeCode.Int64:
                    {
                        Int64 l = (Int64)oParam1;
                        break;
                    }
                case TypeCode.Double:
                    {
                        Double l = (Double)oParam1;
                        break;
                    }
                case TypeCode.Boolean:
                    {
                        Boolean l = (Boolean)oParam1;
                        break;
                    }
            }
        }


        public override void RequestStopAllThread()
        {
        }




        bool _Start_Stop;
        public Boolean Start_Stop { get => _Start_Stop;
            set
            {
                _Start_Stop = value;
                proc.UpdateDataFrameworkElement(btnStartStop);
            }
        }

        volatile Boolean boStart_Stop;


        /// <summary>
        /// Three guards return early: no Data, no entry whose byNumberProv equals NumProverka, or
        /// no drv. FirstOrDefault takes the first match when numbers repeat.
        /// </summary>
        public override void SetParamRetom(Object drv1 = null)
        {
            if (Data == null) return;

            common_sp.ListParamProverka dataprov = Data.FirstOrDefault((t) => t.byNumberProv == NumProverka);


            if (dataprov == null) return;
            if (drv == null) return;


            // The cast throws InvalidCastException if drv is of any type other than
            // DrvRetHF64.CDrvRetom.
            var p = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;


            // A null parameter object stores null rather than failing.
            dataprov.RI_LasrStartProv = (p != null) ? p.RI : null;


            // GetDataTimeNumber runs before NumberRetomProv is copied into the entry, and the time
            // stamp is taken last.
            this.GetDataTimeNumber();

            dataprov.NumberRetomProv = NumberRetomProv;
            dataprov.DateTimeProv = DateTime.Now;
        }



        /// <summary>
        /// A press toggles the flag on, disables Ok and Cancel, records through the override above
        /// and waits. It then calls itself once to toggle back off.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            btnCancel.IsEnabled = (btnOk.IsEnabled = (boStart_Stop == false));

            // Assigns the property rather than the field, so the setter's refresh of btnStartStop
            // runs here.
            this.Start_Stop = boStart_Stop;


            if (boStart_Stop)
            {
                SetParamRetom();

                proc.ThreadSleep(2000d, 50, false);

                onStart(null, null);
            }
        }
    }
}
