/*
 * Loads and saves the rows of a four-column voltage table through CheckMain's parameter store.
 * SetParam fills the rows from the data and refreshes the view. GetParam stores the rows back
 * before the base result is returned. onOk saves the Retom settings and closes with a true result.
 */
using System;
using System.Windows;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Проверка напряжений блока питания и стабилизаторов (АВПА): a plain form over ANKA_AVPA_PRM_Param_Check_0405; row n keeps its four columns in parameters 4(n-1)+1..4(n-1)+4.
    /// </summary>
    public partial class check_0405 : CheckMain
    {
        public check_0405()
        {
            // Parameter slots are created before the form is built.
            _Param = new String[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_0405(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            SetParamRetom();
            DialogResult = Result = true;
            Close();
        }

        public override void RequestStopAllThread()
        {
        }

        public override void SetParam(ANKA_AVPA_PRM_Param_and_Result Data_)
        {
            // The base class takes the new data before the rows read from it.
            base.SetParam(Data_);
            ANKA_AVPA_PRM_Param_Check_0405 list = lstw.DataContext as ANKA_AVPA_PRM_Param_Check_0405;
            if (list == null) return;
            foreach (ListParamProverka_Check_0405 row in list)
            {
                // Each row owns four consecutive parameters: bNum 1 uses 1 to 4, and bNum 5 gives
                // n = 16, which uses 17 to 20.
                uint n = (uint)(row.bNum - 1) * 4;
                row.Col_0_8 = GetParam(n + 1);
                row.Col_1 = GetParam(n + 2);
                row.Col_BAT = GetParam(n + 3);
                row.Col_1_1 = GetParam(n + 4);
            }
            // The view is refreshed once, after all rows are updated.
            lstw.Items.Refresh();
        }

        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            // With no matching DataContext the loop is skipped and the base result is returned
            // unchanged.
            ANKA_AVPA_PRM_Param_Check_0405 list = lstw.DataContext as ANKA_AVPA_PRM_Param_Check_0405;
            if (list != null)
                foreach (ListParamProverka_Check_0405 row in list)
                {
                    uint n = (uint)(row.bNum - 1) * 4;
                    SetParam(n + 1, row.Col_0_8);
                    SetParam(n + 2, row.Col_1);
                    SetParam(n + 3, row.Col_BAT);
                    SetParam(n + 4, row.Col_1_1);
                }
            // The rows are stored first, so the returned result carries the edited values.
            return base.GetParam();
        }
    }
}
