/*
 * Fills a three-column table from CheckMain's parameter store and writes it back. SetParam first
 * creates the rows from CommandFreq when the list is empty, then loads each row's three values.
 * GetParam stores them back before returning the base result. OK saves the Retom settings and
 * closes with a true result.
 */
using System;
using System.Windows;

namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Проверка несущих частот: a plain form over ANKA_AVPA_PRM_Param_Check_06_R; row n keeps its three values in parameters 3(n-1)+1..3(n-1)+3.
    /// </summary>
    public partial class check_06 : CheckMain
    {
        public check_06()
        {
            // The array is sized before the form is built.
            _Param = new String[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_06(proc_func_const.GroupMediator Mediator)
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
            base.SetParam(Data_);
            ANKA_AVPA_PRM_Param_Check_06_R list = lstw.DataContext as ANKA_AVPA_PRM_Param_Check_06_R;
            if (list == null) return;
            // An empty list gets its rows from CommandFreq here, so the load below has rows to
            // fill.
            if (list.Count == 0) list.AddElements(CommandFreq);
            foreach (ListParamProverka_Check_06 row in list)
            {
                // Three values per row: bNum 2 gives n = 3, so parameters 4 to 6.
                uint n = (uint)(row.bNum - 1) * 3;
                row.Col_2 = GetParam(n + 1);
                row.Col_3 = GetParam(n + 2);
                row.Col_4 = GetParam(n + 3);
            }
            // Redraws the rows after their values changed.
            lstw.Items.Refresh();
        }

        public override ANKA_AVPA_PRM_Param_and_Result GetParam()
        {
            // If the DataContext is another type, only the base result is returned.
            ANKA_AVPA_PRM_Param_Check_06_R list = lstw.DataContext as ANKA_AVPA_PRM_Param_Check_06_R;
            if (list != null)
                foreach (ListParamProverka_Check_06 row in list)
                {
                    uint n = (uint)(row.bNum - 1) * 3;
                    SetParam(n + 1, row.Col_2);
                    SetParam(n + 2, row.Col_3);
                    SetParam(n + 3, row.Col_4);
                }
            return base.GetParam();
        }
    }
}
