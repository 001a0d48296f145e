/*
 * Hosts two check windows as tabs and carries parameters and lifetime to both. The second
 * constructor creates check_04_1 with the given check number and check_04_2 with that number plus
 * 100, and shares the mediator and driver with them. While a 10004/901 start is seen, ReceiveMsg
 * leaves only the running check's tab enabled and locks OK and Cancel; a 902 unlocks everything.
 * SetParam hands the data to both windows, and GetParam copies each window's values into the
 * record with its check number. Closing the host stops and closes both windows.
 */
namespace R64_PVZ_90
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Linq;


    using common_sp;
    using proc_func_const;
    using DrvRetHF64;

    /// <summary>
    /// Проверка блока питания: two tabs over check_04_1 (Поиск канала НЧ, record 3) and check_04_2 (пороги
    /// отключения и включения, record 103), in the pattern of check_09 here and 012's check_34_a. Both tabs report
    /// a start/stop as 10004 with 901/902 and their check number; the other tab and OK/Cancel are locked meanwhile.
    /// </summary>
    public partial class check_04_a : CheckMain
    {
        /// <summary>
        /// Both stay null when the parameterless constructor is used; most members test for null
        /// before use.
        /// </summary>
        private CheckMain _win1;
        private CheckMain _win2;

        public object win1Content { get; set; }
        public object win2Content { get; set; }
        public CheckMain win1
        {
            get { return _win1; }
            set { _win1 = value; }
        }
        public CheckMain win2
        {
            get { return _win2; }
            set { _win2 = value; }
        }

        public check_04_a()
        {
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }
        /// <summary>
        /// This constructor does not chain to the parameterless one, so it repeats the array
        /// allocation and InitializeComponent itself.
        /// </summary>
        public check_04_a(GroupMediator Mediator, uint NumProverka_ = 0, object drv_ = null)
        {
            NumProverka = NumProverka_;
            SetMediator(Mediator);
            drv = drv_;

            // A check number of 5 gives the windows 5 and 105. ReceiveMsg and GetParam tell the
            // windows apart only by these numbers.
            win1 = new check_04_1(Mediator) { NumProverka = NumProverka_, drv = drv, uiTypeProv = 0 };
            win2 = new check_04_2(Mediator) { NumProverka = NumProverka_ + 100, drv = drv, uiTypeProv = 1 };
            _Param = new string[300];
            _ParamGraph = new string[5];
            // Content is taken before InitializeComponent, so these properties already hold values
            // when the markup is loaded.
            win1Content = win1.Content;
            win2Content = win2.Content;

            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Each hosted window takes its tab's header as its title.
            if (WIN1 != null) win1.Title = (string)WIN1.Header;
            if (WIN2 != null) win2.Title = (string)WIN2.Header;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            SetParamRetom();
            DialogResult = Result = true; // для отмены - false;
            Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            // Base handling runs for every message; the locking below is skipped while this window
            // is hidden.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!IsVisible) return;
            // A null first parameter gives TypeCode.Empty, so the uint test fails instead of
            // throwing.
            TypeCode тип1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            switch (message)
            {
                case 10004:
                    switch (command)
                    {
                        case 901:
                            // Only a uint check number is acted on; a 901 with another parameter
                            // type changes nothing.
                            if (тип1 == TypeCode.UInt32)
                            {
                                uint NumProverka = (uint)oParam1;
                                // With windows 5 and 105, a start from 105 disables tab 1 and
                                // keeps tab 2 enabled; a number matching neither disables both.
                                WIN1.IsEnabled = win1.NumProverka == NumProverka;
                                WIN2.IsEnabled = win2.NumProverka == NumProverka;
                                btnOk.IsEnabled = btnCancel.IsEnabled = false;
                            }
                            break;
                        case 902:
                            // Any 902 re-enables both tabs and both buttons, whatever number it
                            // carries.
                            btnOk.IsEnabled = btnCancel.IsEnabled = WIN1.IsEnabled = WIN2.IsEnabled = true;
                            break;
                    }
                    break;
            }
        }

        protected void RequestStopThread()
        {
        }
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }

        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            // The same data object goes to the host and to each window that exists.
            if (win1 != null) win1.SetParam(Data_);
            if (win2 != null) win2.SetParam(Data_);
        }

        /// <summary>
        /// Copies one window's values into a record by position: up to 20 parameters and 5 graph
        /// values, each limited by the current size of its collection. The point list is replaced
        /// whole. CheckColl runs even when win is null.
        /// </summary>
        private void GetParam(ref ListParamProverka lpp, CheckMain win)
        {
            if (lpp == null) return;
            lpp.CheckColl();
            if (win == null) return;

            if (lpp.CollectionParam != null)
            {
                // An index is written only if the collection already has it; a collection of 3
                // gets Param1 to Param3 only.
                if (lpp.CollectionParam.Count > 0) lpp.CollectionParam[0] = win.Param1;
                if (lpp.CollectionParam.Count > 1) lpp.CollectionParam[1] = win.Param2;
                if (lpp.CollectionParam.Count > 2) lpp.CollectionParam[2] = win.Param3;
                if (lpp.CollectionParam.Count > 3) lpp.CollectionParam[3] = win.Param4;
                if (lpp.CollectionParam.Count > 4) lpp.CollectionParam[4] = win.Param5;
                if (lpp.CollectionParam.Count > 5) lpp.CollectionParam[5] = win.Param6;
                if (lpp.CollectionParam.Count > 6) lpp.CollectionParam[6] = win.Param7;
                if (lpp.CollectionParam.Count > 7) lpp.CollectionParam[7] = win.Param8;
                if (lpp.CollectionParam.Count > 8) lpp.CollectionParam[8] = win.Param9;
                if (lpp.CollectionParam.Count > 9) lpp.CollectionParam[9] = win.Param10;
                if (lpp.CollectionParam.Count > 10) lpp.CollectionParam[10] = win.Param11;
                if (lpp.CollectionParam.Count > 11) lpp.CollectionParam[11] = win.Param12;
                if (lpp.CollectionParam.Count > 12) lpp.CollectionParam[12] = win.Param13;
                if (lpp.CollectionParam.Count > 13) lpp.CollectionParam[13] = win.Param14;
                if (lpp.CollectionParam.Count > 14) lpp.CollectionParam[14] = win.Param15;

                if (lpp.CollectionParam.Count > 15) lpp.CollectionParam[15] = win.Param16;
                if (lpp.CollectionParam.Count > 16) lpp.CollectionParam[16] = win.Param17;
                if (lpp.CollectionParam.Count > 17) lpp.CollectionParam[17] = win.Param18;
                if (lpp.CollectionParam.Count > 18) lpp.CollectionParam[18] = win.Param19;
                if (lpp.CollectionParam.Count > 19) lpp.CollectionParam[19] = win.Param20;
            }

            if (lpp.CollectionGraph != null)
            {
                if (lpp.CollectionGraph.Count > 0) lpp.CollectionGraph[0] = win.ParamGraph1;
                if (lpp.CollectionGraph.Count > 1) lpp.CollectionGraph[1] = win.ParamGraph2;
                if (lpp.CollectionGraph.Count > 2) lpp.CollectionGraph[2] = win.ParamGraph3;
                if (lpp.CollectionGraph.Count > 3) lpp.CollectionGraph[3] = win.ParamGraph4;
                if (lpp.CollectionGraph.Count > 4) lpp.CollectionGraph[4] = win.ParamGraph5;
            }

            if (lpp.CollectionPoints != null)
            {
                // Points are replaced only when the record already has a point collection; a null
                // collection stays null.
                lpp.CollectionPoints = win.ParamPoints;
            }
        }
        public override PVZ_90_Param_and_Result GetParam()
        {
            if (win1 != null)
            {
                // The record is matched on byNumberProv equal to the window's check number; if
                // none matches, lpp is null and nothing is written.
                ListParamProverka lpp = Data.FirstOrDefault(t => t.byNumberProv == win1.NumProverka);
                GetParam(ref lpp, win1);
            }
            if (win2 != null)
            {
                ListParamProverka lpp = Data.FirstOrDefault(t => t.byNumberProv == win2.NumProverka);
                GetParam(ref lpp, win2);
            }
            // Data is returned with both records updated in place.
            return Data;
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
        }
        private void win_check_04_a_Closed(object sender, EventArgs e)
        {
            // Closing the host stops each hosted window's work, clears its Cancel flag and closes
            // it.
            if (win1 != null)
            {
                win1.RequestStopAllThread();
                win1.Cancel = false;
                win1.Close();
            }
            if (win2 != null)
            {
                win2.RequestStopAllThread();
                win2.Cancel = false;
                win2.Close();
            }
        }
        private void win_check_04_a_Closing(object sender, CancelEventArgs e)
        {

        }
        private void win_check_04_a_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        private void tc4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tc4 != null)
            {
                int si = tc4.SelectedIndex;
                // Only the selected tab's window gets boE true. Index 0 is check_04_1 and 1 is
                // check_04_2; any other index sets both false.
                if (win1 != null) win1.boE = (si == 0);
                if (win2 != null) win2.boE = (si == 1);
            }
        }
        private void tc4_Loaded(object sender, RoutedEventArgs e)
        {
            // Repeats the header-to-title copy once the tab control has loaded.
            if (WIN1 != null && win1 != null) win1.Title = (string)WIN1.Header;
            if (WIN2 != null && win2 != null) win2.Title = (string)WIN2.Header;
        }
        private void win_check_04_a_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
