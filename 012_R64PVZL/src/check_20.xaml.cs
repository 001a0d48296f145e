using System.Windows;

using proc_func_const;

namespace R64_PVZL
{
    /// <summary>
    /// Проверка частоты передатчика: a form over the table PVZL_Param_Check_20_R (its one row "3-4").
    /// Row k (0-based) keeps its mark in Param(5k+1) ("1"/"0") and its four values in Param(5k+2) to
    /// Param(5k+5) of record 20.
    /// </summary>
    public partial class check_20 : CheckMain
    {
        public check_20()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
            PVZL_Param_Check_20_R rows = (PVZL_Param_Check_20_R)lstw_20.DataContext;
            if (rows.Count == 0) rows.AddElements(null);
        }

        public check_20(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
        }

        public override void SetParam(PVZL_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            PVZL_Param_Check_20_R rows = (PVZL_Param_Check_20_R)lstw_20.DataContext;
            for (int k = 0; k < rows.Count; k++)
            {
                uint n = (uint)(5 * k + 1);
                rows[k].cbC = GetParam(n) != "0";
                if (!string.IsNullOrWhiteSpace(GetParam(n + 1))) rows[k].Col_2 = GetParam(n + 1);
                if (!string.IsNullOrWhiteSpace(GetParam(n + 2))) rows[k].Col_3 = GetParam(n + 2);
                if (!string.IsNullOrWhiteSpace(GetParam(n + 3))) rows[k].Col_4 = GetParam(n + 3);
                if (!string.IsNullOrWhiteSpace(GetParam(n + 4))) rows[k].Col_5 = GetParam(n + 4);
            }
            lstw_20.Items.Refresh();
        }

        public override PVZL_Param_and_Result GetParam()
        {
            PVZL_Param_Check_20_R rows = (PVZL_Param_Check_20_R)lstw_20.DataContext;
            for (int k = 0; k < rows.Count; k++)
            {
                uint n = (uint)(5 * k + 1);
                SetParam(n, rows[k].cbC ? "1" : "0");
                SetParam(n + 1, rows[k].Col_2);
                SetParam(n + 2, rows[k].Col_3);
                SetParam(n + 3, rows[k].Col_4);
                SetParam(n + 4, rows[k].Col_5);
            }
            return base.GetParam();
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            SetParamRetom();
            DialogResult = Result = true;
            Close();
        }
    }
}
