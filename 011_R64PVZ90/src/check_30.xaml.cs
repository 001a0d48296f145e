using System.Windows;

using proc_func_const;

namespace R64_PVZ_90
{
    /// <summary>
    /// Проверка распределения усиления по тракту приема: a form over the table PVZ_90_Param_check_30_R
    /// (rows ЛФ, 'УВЧ' ПРМ-1, 'ПЧ' ПРМ-1). Row k (0-based) keeps its mark in Param(3k+1) ("1"/"0"), the
    /// measured value in Param(3k+2) and the note in Param(3k+3) of record 29.
    /// </summary>
    public partial class check_30 : CheckMain
    {
        public check_30()
        {
            _Param = new string[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
            PVZ_90_Param_check_30_R rows = (PVZ_90_Param_check_30_R)lstw_30.DataContext;
            if (rows.Count == 0) rows.AddElements(null);
        }

        public check_30(GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
        }

        public override void SetParam(PVZ_90_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            PVZ_90_Param_check_30_R rows = (PVZ_90_Param_check_30_R)lstw_30.DataContext;
            for (int k = 0; k < rows.Count; k++)
            {
                uint n = (uint)(3 * k + 1);
                rows[k].cbC = GetParam(n) != "0";
                if (!string.IsNullOrWhiteSpace(GetParam(n + 1))) rows[k].Col_2 = GetParam(n + 1);
                if (!string.IsNullOrWhiteSpace(GetParam(n + 2))) rows[k].Col_3 = GetParam(n + 2);
            }
            lstw_30.Items.Refresh();
        }

        public override PVZ_90_Param_and_Result GetParam()
        {
            PVZ_90_Param_check_30_R rows = (PVZ_90_Param_check_30_R)lstw_30.DataContext;
            for (int k = 0; k < rows.Count; k++)
            {
                uint n = (uint)(3 * k + 1);
                SetParam(n, rows[k].cbC ? "1" : "0");
                SetParam(n + 1, rows[k].Col_2);
                SetParam(n + 2, rows[k].Col_3);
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
