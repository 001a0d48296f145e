/*
 * Shows a voltage table bound to lstw and keeps each row's entered value in the check's parameter
 * slot numbered by the row's bNum. SetParam loads a record through the base and then copies slot
 * bNum into each row's Col_BAT. GetParam writes every row back into its slot before the base
 * result is returned. onOk applies SetParamRetom and then closes with a true result.
 */
using System;
using System.Windows;

namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// Напряжения источников: a plain form over the table AKA_KEDR_PRM_Param_Check_04; row n keeps
    /// its entered value in parameter n.
    /// </summary>
    public partial class check_04 : CheckMain
    {
        public check_04()
        {
            // Holds 300 parameter strings, and each table row reads and writes the slot equal to
            // its bNum.
            _Param = new String[300];
            InitializeComponent();
            sbRetomHFConnect = spButton;
        }

        public check_04(proc_func_const.GroupMediator Mediator)
            : this()
        {
            SetMediator(Mediator);
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            SetParamRetom();
            this.DialogResult = (Result = true);
            this.Close();
        }

        public override void RequestStopAllThread()
        {
        }

        public override void SetParam(AKA_KEDR_PRM_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            AKA_KEDR_PRM_Param_Check_04 list = lstw.DataContext as AKA_KEDR_PRM_Param_Check_04;
            // If no table is bound as DataContext, nothing is copied and the grid is not
            // refreshed.
            if (list == null) return;
            foreach (ListParamProverka_Check_04 row in list)
                row.Col_BAT = GetParam(row.bNum);
            lstw.Items.Refresh();
        }

        public override AKA_KEDR_PRM_Param_and_Result GetParam()
        {
            AKA_KEDR_PRM_Param_Check_04 list = lstw.DataContext as AKA_KEDR_PRM_Param_Check_04;
            if (list != null)
                foreach (ListParamProverka_Check_04 row in list)
                    SetParam(row.bNum, row.Col_BAT);
            return base.GetParam();
        }
    }
}
