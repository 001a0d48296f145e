/*
 * Dialog for the first check. It edits a command count that is normalised to 16 or 32 and a
 * two-way selection in cbdF, loading both from Param1 and Param48 in SetParam. GetParam writes
 * them back, together with Param50 and byFкчPM, before returning the base result. The start toggle
 * sends the current parameters with SetParamRetom, waits about two seconds and then toggles itself
 * back off. Incoming messages are only handed on to the base class.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using proc_func_const;

namespace R64_AKA_KEDR_PRD
{
    /// <summary>
    /// Interaction logic for check_01.xaml
    /// </summary>
    public partial class check_01 : CheckMain
    {

        /// <summary>
        /// The 300-slot _Param array is allocated before InitializeComponent.
        /// </summary>
        public check_01() {
            _Param = new String[300];


            InitializeComponent();

            sbRetomHFConnect = spButton;

        }


        /// <summary>
        /// this() has already run the parameterless setup. This constructor adds the mediator,
        /// clears both start flags and defaults the command count to 16.
        /// </summary>
        public check_01(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);

            InitializeComponent();

            this.sbRetomHFConnect = spButton;
            this.Start_Stop = this.boStart_Stop = false;
            this._CountCommands = 16;
        }


        /// <summary>
        /// The current parameters are sent before the dialog is closed as successful.
        /// </summary>
        public override void onOk(object sender, RoutedEventArgs e)
        {
            SetParamRetom();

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
            // The base class processes every message; nothing after this line has any effect
            // beyond the visibility test.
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


        public int idF { get; set; } = 0;
        /// <summary>
        /// The selected index is stored as text, "0" or "1", in Param48 only when something is
        /// selected.
        /// </summary>
        private void dF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbdF != null)
                if (cbdF.SelectedItem != null)
                    if (cbdF.SelectedIndex != -1)
                        Param48 = cbdF.SelectedIndex.ToString();
        }

        double _XXX;

        public double XXX { get => _XXX;
            set
            {
                _XXX = value;
                // Refreshes tb2 so its binding shows the new value.
                proc.UpdateDataFrameworkElement(tb2);
            }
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
        /// Toggles the running state and disables Ok and Cancel while it is on. When switched on,
        /// it sends the parameters, waits 2000 ms and calls itself again, which switches it off and
        /// re-enables the buttons. One press therefore gives a single pulse of about two seconds.
        /// </summary>
        void onStart(object sender, RoutedEventArgs e)
        {
            boStart_Stop = !boStart_Stop;

            btnCancel.IsEnabled = (btnOk.IsEnabled = (boStart_Stop == false));

            // Assigns the property, so the setter refreshes btnStartStop.
            this.Start_Stop = boStart_Stop;


            if (boStart_Stop)
            {
                SetParamRetom();

                proc.ThreadSleep(2000d, 50, false);

                onStart(null, null);
            }
        }

        /// <summary>
        ///     
        ///     Количество команд 
        ///     
        /// </summary>
        public Int16 CountCommand { get; set; }


        /// <summary>
        ///     
        ///     Количество команд 
        ///     
        /// </summary>
        public Int16 _CountCommands { get; set; }


        private void кол_во_команд_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 means 16 commands and any other index means 32. The four gr31 panels then
            // have their visibility refreshed.
            _CountCommands = (Int16)((кол_во_команд.SelectedIndex == 0) ? 16 : 32);

            proc.UpdateVisibleDataFrameworkElement(gr31_1);
            proc.UpdateVisibleDataFrameworkElement(gr31_2);
            proc.UpdateVisibleDataFrameworkElement(gr31_3);
            proc.UpdateVisibleDataFrameworkElement(gr31_4);
        }

        /// <summary>
        /// Param1 is parsed as Int16; unparsable text gives 16. The combo box shows the normalised
        /// value, but the second parse keeps the raw number. Example: Param1 "20" selects index 0
        /// while _CountCommands stays 20 until GetParam normalises it to 16.
        /// </summary>
        public override void SetParam(AKA_KEDR_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            
            _CountCommands = (Int16)(Int16.TryParse(Param1, NumberStyles.Integer, CultureInfo.InvariantCulture, out Int16 i) ? i : 16);
            _CountCommands = CheckCountCommands(_CountCommands);
            кол_во_команд.SelectedIndex = _CountCommands == 16 ? 0 : 1;

            _CountCommands = (Int16)(Int16.TryParse(Param1, NumberStyles.Integer, CultureInfo.InvariantCulture, out Int16 i1) ? i1 : 16);

            if (cbdF != null)
            {
                // Defaults to index 0; only a Param48 that parses to 1 selects index 1.
                cbdF.SelectedIndex = 0;

                if (Int16.TryParse(Param48, NumberStyles.Integer, CultureInfo.InvariantCulture, out Int16 i2))
                    if (i2 == 1)
                        cbdF.SelectedIndex = 1;
            }
        }




        /// <summary>
        /// Every value other than 32 becomes 16.
        /// </summary>
        Int16 CheckCountCommands(Int16 CountCommands_)
        {
            return (CountCommands_ == 32 ? (Int16)CountCommands_ : (Int16)16);
        }


        /// <summary>
        /// Writes back the normalised count, "visible" or "none" into Param50 depending on whether
        /// the count is 32, the cbdF index into Param48, and byFкчPM as 1 for index 0 and -1
        /// otherwise.
        /// </summary>
        public override AKA_KEDR_PRD_Param_and_Result GetParam()
        {
            _CountCommands = (CheckCountCommands(_CountCommands));

            Param1 = _CountCommands.ToString();
            Param50 = _CountCommands == 32 ? "visible" : "none";

            Param48 = cbdF.SelectedIndex.ToString();

            byFкчPM = cbdF.SelectedIndex == 0 ? (sbyte)1 : (sbyte)-1; 

            return base.GetParam();
        }
    }
}
