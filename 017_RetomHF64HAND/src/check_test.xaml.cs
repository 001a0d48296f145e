/*
 * Dialog that hosts separate check windows as tabs. The mediator constructor creates two child
 * windows and takes their Content for display here. Mediator messages lock the tabs and OK/Cancel
 * while a check with a given number runs, then unlock them. SetParam is forwarded to each child,
 * and selecting a tab marks only the matching child active through boE. Closing the dialog stops
 * and closes every child that exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using common_sp;
using proc_func_const;
using DrvRetHF64;
using System.Windows.Threading;
using System.ComponentModel;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Логика взаимодействия для check_test.xaml
    /// </summary>
    public partial class check_test : WinProv
    {
        /// <summary>
        /// Holds the Content of a child window; win1Content and win2Content are assigned before
        /// InitializeComponent, so the values exist when the markup is built.
        /// </summary>
        public object win1Content { get; set; }
        public object win2Content { get; set; }
        public object win3Content { get; set; }
        private WinProv _win1 = null;
        private WinProv _win2 = null;
        private WinProv _win3 = null;
        /// <summary>
        /// win1..win3 may be null: the parameterless constructor creates none, and win3 is not
        /// created here, so every use except ReceiveMsg checks for null.
        /// </summary>
        public WinProv win1
        {
            get { return _win1; }
            set { _win1 = value; }
        }
        public WinProv win2
        {
            get { return _win2; }
            set { _win2 = value; }
        }
        public WinProv win3
        {
            get { return _win3; }
            set { _win3 = value; }
        }
        public check_test()
        {
            // Allocates 300 parameter strings and 5 graph strings.
            this._Param = new string[300];
            this._ParamGraph = new string[5];
            InitializeComponent();
            // spButton exists only after InitializeComponent, so this assignment must follow it.
            sbRetomHFConnect = spButton;
        }
        public check_test(GroupMediator Mediator, object drv_, UInt32 NumProverka_ = 0)
        {
            this.SetMediator(Mediator);
            drv = drv_;
            // The children share this dialog's driver; NumProverka 0 and 1 are the numbers
            // ReceiveMsg compares with the check number sent in command 901.
            win1 = new check_test_gen1_in1(Mediator) { drv = drv, uiTypeProv = 0, NumProverka = 0 };
            win2 = new check_test_gen1_in2_Uвч(Mediator) { drv = drv, uiTypeProv = 0, NumProverka = 1 };
            this._Param = new string[300];
            this._ParamGraph = new string[5];
            // Each child's Content is read after the child is built and before this window's
            // markup loads.
            win1Content = win1.Content;
            win2Content = win2.Content;
            InitializeComponent();
            sbRetomHFConnect = spButton;
            // Copies tab headers to child titles; tc_test_Loaded repeats this once the tab control
            // has loaded.
            if (test1 != null)
                win1.Title = (string)test1.Header;
            if (test2 != null)
                win2.Title = (string)test2.Header;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Parameters are pushed to the device before DialogResult and Result mark success and
            // the window closes.
            SetParamRetom();
            this.DialogResult = true;
            Result = true;
            this.Close();
        }

        public override void ReceiveMsg(long message, long command, object oParam1, object oParam2, object oParam3 = null, object oParam4 = null
            , object oParam5 = null, object oParam6 = null)
        {
            // The base class sees every message; the rest applies only while this dialog is
            // visible.
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible)
                return;
            // TypeCode allows a type test without casting; a null parameter yields TypeCode.Empty
            // and fails every check.
            TypeCode param1_type = (oParam1 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam1.GetType());
            TypeCode param2_type = (oParam2 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam2.GetType());
            TypeCode param3_type = (oParam3 == null) ? TypeCode.Empty : Type.GetTypeCode(oParam3.GetType());
            // Example: message 10005, command 901, oParam1 = (UInt32)1 leaves test1 disabled,
            // test2 enabled and both buttons disabled; command 902 re-enables all four. An int 1
            // is ignored because its TypeCode is Int32.
            if (message == 10005L)
            {
                if (command == 901L)
                {
                    if (param1_type == TypeCode.UInt32)
                    {
                        UInt32 uiTypeProv = (UInt32)oParam1;
                        test1.IsEnabled = (win1.NumProverka == uiTypeProv);
                        test2.IsEnabled = (win2.NumProverka == uiTypeProv);
                        btnCancel.IsEnabled = btnOk.IsEnabled = false;
                    }
                }
                else if (command == 902L)
                {
                    test1.IsEnabled = true;
                    test2.IsEnabled = true;
                    btnCancel.IsEnabled = btnOk.IsEnabled = true;
                }
                
            }
        }
        /// <summary>
        /// Empty; RequestStopAllThread calls it so the dialog answers the same stop request as its
        /// children.
        /// </summary>
        protected void RequestStopThread()
        {
        }
        public override void RequestStopAllThread()
        {
            RequestStopThread();
        }
        public override void SetParam()
        {
            // Base parameters are set first, then each existing child's.
            base.SetParam();
            if (win1 != null)
            {
                win1.SetParam();
            }
            if (win2 != null)
            {
                win2.SetParam();
            }
            if (win3 != null)
            {
                win3.SetParam();
            }

        }
        /// <summary>
        /// Copies a child's values into existing slots only: up to ten Param values and five graph
        /// values by index, never adding items. For example, a CollectionParam of 3 items receives
        /// Param1..Param3. CheckColl runs even when win is null.
        /// </summary>
        void GetParam(ref ListParamProverka lpp, WinProv win)
        {
            if (lpp == null)
                return;
            lpp.CheckColl();
            if (win == null)
                return;
            if (lpp.CollectionParam != null)
            {
                if (lpp.CollectionParam.Count > 0)
                {
                    lpp.CollectionParam[0] = win.Param1;
                }
                if (lpp.CollectionParam.Count > 1)
                {
                    lpp.CollectionParam[1] = win.Param2;
                }
                if (lpp.CollectionParam.Count > 2)
                {
                    lpp.CollectionParam[2] = win.Param3;
                }
                if (lpp.CollectionParam.Count > 3)
                {
                    lpp.CollectionParam[3] = win.Param4;
                }
                if (lpp.CollectionParam.Count > 4)
                {
                    lpp.CollectionParam[4] = win.Param5;
                }
                if (lpp.CollectionParam.Count > 5)
                {
                    lpp.CollectionParam[5] = win.Param6;
                }
                if (lpp.CollectionParam.Count > 6)
                {
                    lpp.CollectionParam[6] = win.Param7;
                }
                if (lpp.CollectionParam.Count > 7)
                {
                    lpp.CollectionParam[7] = win.Param8;
                }
                if (lpp.CollectionParam.Count > 8)
                {
                    lpp.CollectionParam[8] = win.Param9;
                }
                if (lpp.CollectionParam.Count > 9)
                {
                    lpp.CollectionParam[9] = win.Param10;
                }
            }
            if (lpp.CollectionGraph != null)
            {
                if (lpp.CollectionGraph.Count > 0)
                {
                    lpp.CollectionGraph[0] = win.ParamGraph1;
                }
                if (lpp.CollectionGraph.Count > 1)
                {
                    lpp.CollectionGraph[1] = win.ParamGraph2;
                }
                if (lpp.CollectionGraph.Count > 2)
                {
                    lpp.CollectionGraph[2] = win.ParamGraph3;
                }
                if (lpp.CollectionGraph.Count > 3)
                {
                    lpp.CollectionGraph[3] = win.ParamGraph4;
                }
                if (lpp.CollectionGraph.Count > 4)
                {
                    lpp.CollectionGraph[4] = win.ParamGraph5;
                }
            }
            if (lpp.CollectionPoints != null)
            {
                // Replaced by reference with the child's collection, and only when the current
                // collection is not null.
                lpp.CollectionPoints = win.ParamPoints;
            }
        }
        private void onStart(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// The children are separate windows whose Content is shown here, so each one is stopped,
        /// has Cancel cleared and is closed, keeping it from outliving the dialog.
        /// </summary>
        private void win_check_test_Closed(object sender, EventArgs e)
        {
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
            if (win3 != null)
            {
                win3.RequestStopAllThread();
                win3.Cancel = false;
                win3.Close();
            }
        }
        private void win_check_test_Closing(object sender, CancelEventArgs e)
        {
        }
        private void win_check_test_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Tab index 0, 1, 2 maps to win1, win2, win3, and boE is true only for the selected one.
        /// Example: ix 1 sets win2.boE true and win1.boE false; ix -1 (no selection) clears all.
        /// </summary>
        private void tc_test_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tc_test != null)
            {
                int ix = tc_test.SelectedIndex;
                if (win1 != null)
                {
                    win1.boE = (ix == 0);
                }
                if (win2 != null)
                {
                    win2.boE = (ix == 1);
                }
                if (win3 != null)
                {
                    win3.boE = (ix == 2);
                }
            }
        }
        private void tc_test_Loaded(object sender, RoutedEventArgs e)
        {
            // Both the header and the child are checked, since either can be null depending on
            // which constructor ran.
            if ((test1 != null) && (win1 != null))
                win1.Title = (string)test1.Header;
            if ((test2 != null) && (win2 != null))
                win2.Title = (string)test2.Header;
        }
        private void win_check_test_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
