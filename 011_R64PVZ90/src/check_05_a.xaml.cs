/*
 * Hosts three check_05 child windows inside one tabbed dialog and gathers their readings into one
 * shared parameter set. The full constructor creates the children with check numbers offset by 0,
 * 100 and 200 and type 0, 1 and 2, keeps their Content, and names each child after its tab header.
 * SetParam passes the same data to every child. GetParam finds each child's entry in Data by check
 * number and copies the child's values, graph parameters and frequency-response points into it.
 * Console thread messages lock the tabs other than the running check's tab, and closing the dialog
 * stops and closes all three children.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace R64_PVZ_90 {
    /// <summary>
    /// Логика взаимодействия для check_05_a.xaml
    /// </summary>
    public partial class check_05_a : CheckMain {

        private CheckMain _win1;
        private CheckMain _win2;
        private CheckMain _win3;
        /// <summary>
        /// Each child's Content, read once in the full constructor before InitializeComponent runs.
        /// </summary>
        public object win1Content { get; set; }
        public object win2Content { get; set; }
        public object win3Content { get; set; }
        public CheckMain win1 {
            get { return _win1; }
            set { _win1 = value; }
        }
        public CheckMain win2 {
            get { return _win2; }
            set { _win2 = value; }
        }
        public CheckMain win3 {
            get { return _win3; }
            set { _win3 = value; }
        }
        /// <summary>
        /// This constructor creates no children, so win1 to win3 stay null; SetParam, GetParam and
        /// tc5_Loaded test for that before using them.
        /// </summary>
        public check_05_a() {
            _Param = new string[300];
            _ParamGraph = new string[5];
            InitializeComponent();
            // spButton is only set once InitializeComponent has loaded the XAML, so this
            // assignment has to come after that call.
            this.sbRetomHFConnect = this.spButton;
        }
        public check_05_a(proc_func_const.GroupMediator Mediator,
            UInt32 NumProverka_ = 0, object drv_ = null) {
            NumProverka = NumProverka_;
            SetMediator(Mediator);
            drv = drv_;

            // With NumProverka_ = 5 the children get 5, 105 and 205; THREAD_START messages and
            // GetParam match children by these numbers.
            _win1 = new check_05(Mediator) { NumProverka = NumProverka_, drv = drv, uiTypeProv = 0 };
            _win2 = new check_05(Mediator) { NumProverka = NumProverka_ + 100, drv = drv, uiTypeProv = 1 };
            _win3 = new check_05(Mediator) { NumProverka = NumProverka_ + 200, drv = drv, uiTypeProv = 2 };
            _Param = new string[300];
            _ParamGraph = new string[5];
            win1Content = win1.Content;
            win2Content = win2.Content;
            win3Content = win3.Content;
            InitializeComponent();
            this.sbRetomHFConnect = this.spButton;
            // The tab items exist only after InitializeComponent, so titles are copied here, and
            // only for tabs that were found.
            if (АЧХ_ЛФ != null) ((Window)win1).Title = (string)АЧХ_ЛФ.Header;
            if (ЛФ___Фвх != null) ((Window)win2).Title = (string)ЛФ___Фвх.Header;
            if (всего_тракт != null) ((Window)win3).Title = (string)всего_тракт.Header;
            
        }

        public override void onOk(object sender, System.Windows.RoutedEventArgs e) {
            // SetParamRetom(null) runs before the result is set and the window closes.
            SetParamRetom(null);
            DialogResult = Result = true;
            Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3=null, object oParam4=null, object oParam5=null, object oParam6=null) {
            // The base class always sees the message first; this window reacts only while it is
            // visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible) return;
            // A null parameter maps to TypeCode.Empty, so the type tests below never call GetType
            // on null.
            TypeCode tip1 = oParam1 == null ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode tip2 = oParam2 == null ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode tip3 = oParam3 == null ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            if (message == (long)MsgType.CONSOLE) {
                switch (command) {
                    case (long)MsgCmd.THREAD_START: {
                            // запуск нового потона
                            if (tip1 == TypeCode.UInt32) {
                                UInt32 nump = (UInt32)oParam1;
                                // Only the tab whose child number equals the started number stays
                                // enabled; for nump = 105 that is ЛФ___Фвх alone.
                                АЧХ_ЛФ.IsEnabled = win1.NumProverka == nump;
                                ЛФ___Фвх.IsEnabled = win2.NumProverka == nump;
                                всего_тракт.IsEnabled = win3.NumProverka == nump;
                                // OK and Cancel stay disabled until THREAD_STOP arrives.
                                btnCancel.IsEnabled = btnOk.IsEnabled = false;
                            }
                        }
                        break;
                    // Whatever its parameters, THREAD_STOP enables all three tabs and both buttons
                    // again.
                    case (long)MsgCmd.THREAD_STOP: {
                            // остановка посленего потока
                            АЧХ_ЛФ.IsEnabled = 
                            ЛФ___Фвх.IsEnabled = 
                            всего_тракт.IsEnabled = true;
                            btnCancel.IsEnabled = btnOk.IsEnabled = true;
                        }
                        break;
                }
            }
            // This switch runs for every message, not only console messages.
            switch (message) {
                case (long)MsgCmdRetomBin.DRV_RET_HF64_PRESENT_CHANGE:
                case (long)MsgCmdRetomKv.DRV_RET_HF64_PRESENT_CHANGE: {
                        // The present-change parameter is read by its type, but no state of this
                        // window changes here.
                        if (oParam1 != null) {
                            TypeCode code = Type.GetTypeCode(oParam1.GetType());
                            switch (code) {
                                case TypeCode.Boolean: {
                                        break;
                                    }
                                case TypeCode.Int64: {
                                        long long1 = (long)oParam1;
                                        break;
                                    }
                                case TypeCode.Double: {
                                        double double1 = (double)oParam1;
                                        break;
                                    }
                            }
                        }
                    }
                    break;
            }
        }
        protected void RequestStopThread() {
        }
        public override void RequestStopAllThread() {
            RequestStopThread();
        }
        public override void SetParam(PVZ_90_Param_and_Result Data_) {
            // The base class stores the data first, then every child that exists gets the same
            // object.
            base.SetParam(Data_);
            if (win1 != null) win1.SetParam(Data_);
            if (win2 != null) win2.SetParam(Data_);
            if (win3 != null) win3.SetParam(Data_);
        }
        public override PVZ_90_Param_and_Result GetParam() {
            // Each child's entry is the first item in Data whose byNumberProv equals that child's
            // NumProverka; the child's picture is saved before its values are copied, and Data
            // itself is returned.
            if (win1 != null) {
                common_sp.ListParamProverka lpp = Data.FirstOrDefault(t => { return t.byNumberProv == win1.NumProverka; });
                (win1 as check_05).SavePicture();
                GetParam(ref lpp, (win1 as check_05));
            }
            if (win2 != null) {
                common_sp.ListParamProverka lpp = Data.FirstOrDefault(t => { return t.byNumberProv == win2.NumProverka; });
                (win2 as check_05).SavePicture();
                GetParam(ref lpp, (win2 as check_05));
            }
            if (win3 != null) {
                common_sp.ListParamProverka lpp = Data.FirstOrDefault(t => { return t.byNumberProv == win3.NumProverka; });
                (win3 as check_05).SavePicture();
                GetParam(ref lpp, (win3 as check_05));
            }
            return Data;
        }
        /// <summary>
        /// Returns at once when no entry matched. CheckColl runs before the child is checked for
        /// null. Copies are bounded by each collection's Count: a CollectionParam of Count 3
        /// receives only Param1 to Param3.
        /// </summary>
        private void GetParam(ref common_sp.ListParamProverka lpp, check_05 win) {
            if (lpp == null) return;
            lpp.CheckColl();
            if (win == null) return;
            if (lpp.CollectionParam != null) {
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
            }
            if (lpp.CollectionGraph != null) {
                if (lpp.CollectionGraph.Count > 0) lpp.CollectionGraph[0] = win.ParamGraph1;
                if (lpp.CollectionGraph.Count > 1) lpp.CollectionGraph[1] = win.ParamGraph2;
                if (lpp.CollectionGraph.Count > 2) lpp.CollectionGraph[2] = win.ParamGraph3;
                if (lpp.CollectionGraph.Count > 3) lpp.CollectionGraph[3] = win.ParamGraph4;
                if (lpp.CollectionGraph.Count > 4) lpp.CollectionGraph[4] = win.ParamGraph5;
            }
            // Points are taken only when the frequency-response graph holds series 0.
            if (win.oxypGraph_AFC != null && win.oxypGraph_AFC.AssertGraph(0)) {
                // если графика АЧХ была создана
                try {
                    // Any exception in this block, such as a series that is not a LineSeries, is
                    // caught and ignored, and win.ParamPoints keeps its previous value.
                    var lsn = (OxyPlot.Series.LineSeries)win.oxypGraph_AFC.GetSeries(0);
                    // Picks the first series that has points and a non-empty title. If none
                    // matches, lsn ends as the last series, and with no series it stays as series
                    // 0.
                    foreach (var item in win.oxypGraph_AFC.mm.Model.Series) {
                        lsn = (OxyPlot.Series.LineSeries)item;
                        if (lsn.Points.Count > 0 && lsn.Title != string.Empty) break;
                    }
                    if ((lsn.Points.Count > 0) && win.oxypGraph_AFC.AssertAxes()) {
                        // A new collection replaces ParamPoints, with each data point copied as X
                        // and Y.
                        win.ParamPoints = new System.Collections.ObjectModel.ObservableCollection<Point>();
                        foreach (var data in lsn.Points) win.ParamPoints.Add(new Point(data.X, data.Y));
                    }
                } catch (Exception) { }
            }
            // The entry's points are replaced only when it already holds a collection; a null
            // CollectionPoints stays null.
            if (lpp.CollectionPoints != null) lpp.CollectionPoints = win.ParamPoints;
        }

        private void onStart(object sender, RoutedEventArgs e) { }
        private void win_Check_05_a_Closed(object sender, EventArgs e) {
            // Each child stops its threads, gets Cancel set to false and is closed, in the order
            // win1, win2, win3.
            win1.RequestStopAllThread();
            win1.Cancel = false;
            win1.Close();
            win2.RequestStopAllThread();
            win2.Cancel = false;
            win2.Close();
            win3.RequestStopAllThread();
            win3.Cancel = false;
            win3.Close();
        }
        private void win_Check_05_a_Closing(object sender, System.ComponentModel.CancelEventArgs e) { }

        private void win_Check_05_a_Unloaded(object sender, RoutedEventArgs e) { }
        /// <summary>
        /// boE is true only for the child of the selected tab; an index of -1 sets all three false.
        /// </summary>
        private void tc5_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (tc5 != null) {
                int index = tc5.SelectedIndex;
                win1.boE = index == 0;
                win2.boE = index == 1;
                win3.boE = index == 2;
            }
        }
        private void tc5_Loaded(object sender, RoutedEventArgs e) {
            // Reapplies the child titles once the tab control has loaded, and skips any tab or
            // child that is null.
            if (АЧХ_ЛФ != null && win1 != null) ((Window)win1).Title = (string)АЧХ_ЛФ.Header;
            if (ЛФ___Фвх != null && win2 != null) ((Window)win2).Title = (string)ЛФ___Фвх.Header;
            if (всего_тракт != null && win3 != null) ((Window)win3).Title = (string)всего_тракт.Header;
        }

        private void win_Check_05_a_Loaded(object sender, RoutedEventArgs e) {
        }
        
    }
}
