/*
 * A WPF dialog built on CheckMain that has no settings of its own beyond the inherited ones. The
 * start button runs one cycle: it records the parameters with SetParamRetom, waits through
 * proc.ThreadSleep, then turns itself off, keeping Ok and Cancel disabled meanwhile. Ok records
 * the parameters again and closes the window with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using proc_func_const;

namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// Interaction logic for check_02.xaml
    /// </summary>
    public partial class check_02 : CheckMain
    {

        /// <summary>
        /// The 300-slot parameter array is created before InitializeComponent, and spButton is then
        /// handed to the inherited sbRetomHFConnect.
        /// </summary>
        public check_02() {
            _Param = new String[300];


            InitializeComponent();

            sbRetomHFConnect = spButton;

        }


        /// <summary>
        /// Runs the parameterless constructor first. Both flags start false only after
        /// InitializeComponent has created btnStartStop, which the Start_Stop setter uses.
        /// </summary>
        public check_02(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);

            InitializeComponent();

            this.sbRetomHFConnect = spButton;
            this.Start_Stop = this.boStart_Stop = false;
        }


        /// <summary>
        /// The parameters are recorded before DialogResult closes the window.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SetParamRetom();

            this.DialogResult = (Result = true);
            this.Close();
        }


        /// <summary>
        /// Every message reaches the base handler; nothing else happens while the window is hidden.
        /// </summary>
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

        /// <summary>
        /// The running flag that onStart toggles; Start_Stop copies it after each toggle.
        /// </summary>
        volatile Boolean boStart_Stop;



        /// <summary>
        /// Toggles to true, records and waits, then the recursive call toggles back to false and
        /// re-enables Ok and Cancel. That inner call stops there, so each press ends with the flag
        /// cleared.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            btnCancel.IsEnabled = (btnOk.IsEnabled = (boStart_Stop == false));

            // Assigns the property, so the setter's refresh of btnStartStop runs.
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
