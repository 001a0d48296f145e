using System;
using System.Windows;
using System.Windows.Controls;

namespace R64_UPKC_PRM
{
    /// <summary>
    /// Проверка работы в канале: one window with two tabs, check_16_канал (record NumProverka) and
    /// check_16_помехи (record NumProverka + 100), in the pattern of the two-tab check_09 windows.
    /// </summary>
    public partial class check_16 : CheckMain
    {
        public object win1Content { get; set; }

        public object win2Content { get; set; }

        public CheckMain win1 { get; set; }

        public CheckMain win2 { get; set; }

        public check_16()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_16(proc_func_const.GroupMediator Mediator, uint NumProverka_ = 0, object drv_ = null)
        {
            base.SetMediator(Mediator);

            // The second tab's check number is offset by 100 so its record and its step messages
            // (10016/901 carries the number) are told apart from the first tab's: 15 gives 15 and 115.
            win1 = new check_16_канал(Mediator) { NumProverka = NumProverka_, drv = drv_, uiTypeProv = 0 };
            win2 = new check_16_помехи(Mediator) { NumProverka = NumProverka_ + 100, drv = drv_, uiTypeProv = 1 };
            _Param = new string[300];
            // Only the content of each tab's window is hosted; the tab windows themselves are never shown.
            win1Content = win1.Content;
            win2Content = win2.Content;

            InitializeComponent();

            sbRetomHFConnect = spButton;
            tc16_Loaded(null, null);
        }

        public override void SetParam(UPKC_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            win1?.SetParam(Data_);
            win2?.SetParam(Data_);
        }

        /// <summary>
        /// Each tab stores its results (values, graph, points) into the record of its own check number.
        /// </summary>
        public override UPKC_PRM_Param_and_Result GetParam()
        {
            win1?.GetParam();
            win2?.GetParam();
            return Data;
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            win2?.SavePicture();
            base.onOk(sender, e);
        }

        public override void ReceiveMsg(long message, long command = 0, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null)
        {
            base.ReceiveMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
            if (!this.IsVisible) { return; }

            // 10016/901 carries the check number of the tab that started: only that tab stays
            // enabled and OK/Cancel are locked until 10016/902 says it stopped.
            if (message == 10016)
            {
                switch (command)
                {
                    case 901:
                        if (oParam1 is uint x)
                        {
                            Канал.IsEnabled = win1.NumProverka == x;
                            Помехи.IsEnabled = win2.NumProverka == x;
                            btnCancel.IsEnabled = btnOk.IsEnabled = false;
                        }
                        break;
                    case 902:
                        Канал.IsEnabled = Помехи.IsEnabled = true;
                        btnCancel.IsEnabled = btnOk.IsEnabled = true;
                        break;
                }
            }
        }

        private void tc16_Loaded(object sender, RoutedEventArgs e)
        {
            if (Канал != null && win1 != null)
            {
                win1.Title = (string)Канал.Header;
            }
            if (Помехи != null && win2 != null)
            {
                win2.Title = (string)Помехи.Header;
            }
        }

        private void tc16_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the tab on show handles instrument messages (boE).
            if (tc16 != null && win1 != null && win2 != null)
            {
                win1.boE = tc16.SelectedIndex == 0;
                win2.boE = tc16.SelectedIndex == 1;
            }
        }

        private void win_Check_16_Closed(object sender, EventArgs e)
        {
            foreach (CheckMain win in new[] { win1, win2 })
            {
                if (win == null) { continue; }
                win.boE = false;
                win.RequestStopAllThread();
                win.Cancel = false;
                win.Close();
            }
        }
    }
}
