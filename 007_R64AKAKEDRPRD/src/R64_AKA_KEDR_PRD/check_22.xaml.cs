/*
 * Links the rows of a WPF dialog's table to a flat parameter store inherited from CheckMain.
 * SetParam copies stored values into the rows bound as lstw's DataContext, and GetParam writes the
 * rows back before returning the base result. Both loops use the same six-slot layout for each
 * row, so a change to one loop must be made in the other too.
 */
using System.Windows;
using proc_func_const;

namespace R64_AKA_KEDR_PRD
{
    /// <summary>
    /// Напряжения источников: форма над таблицей введённых значений (AKA_KEDR_PRD_Param_Check_22).
    /// Строка n хранится в параметрах 6(n-1)+1 .. 6(n-1)+6.
    /// </summary>
    public partial class check_22 : CheckMain
    {
        public check_22()
        {
            _Param = new string[300];
            InitializeComponent();
            // spButton exists only after InitializeComponent has built the markup, so this
            // assignment must follow that call.
            sbRetomHFConnect = spButton;
        }

        public check_22(GroupMediator Mediator)
            : this()
        {
            // The chained parameterless constructor runs first, so the mediator is set on a window
            // that is already built.
            SetMediator(Mediator);
        }

        public override void onOk(object sender, RoutedEventArgs e)
        {
            // Retom settings are applied before the result is set and the window closes.
            SetParamRetom();
            DialogResult = Result = true;
            Close();
        }

        public override void SetParam(AKA_KEDR_PRD_Param_and_Result Data_)
        {
            base.SetParam(Data_);
            var rows = lstw.DataContext as AKA_KEDR_PRD_Param_Check_22;
            // If the DataContext is missing or of another type, the stored values are not shown
            // and nothing changes.
            if (rows == null) return;
            foreach (var r in rows)
            {
                // For example, bNum 3 gives b = 12, so the row reads slots 13 to 18.
                uint b = (uint)(r.bNum - 1) * 6;
                r.Col1 = GetParam(b + 1);
                r.Col_Норма = GetParam(b + 2);
                r.Col_0_8 = GetParam(b + 3);
                r.Col_1 = GetParam(b + 4);
                r.Col_BAT = GetParam(b + 5);
                r.Col_1_1 = GetParam(b + 6);
            }
            // The rows were edited in place, so the list is refreshed to show the new values.
            lstw.Items.Refresh();
        }

        public override AKA_KEDR_PRD_Param_and_Result GetParam()
        {
            var rows = lstw.DataContext as AKA_KEDR_PRD_Param_Check_22;
            if (rows != null)
                foreach (var r in rows)
                {
                    uint b = (uint)(r.bNum - 1) * 6;
                    SetParam(b + 1, r.Col1);
                    SetParam(b + 2, r.Col_Норма);
                    SetParam(b + 3, r.Col_0_8);
                    SetParam(b + 4, r.Col_1);
                    SetParam(b + 5, r.Col_BAT);
                    SetParam(b + 6, r.Col_1_1);
                }
            // The table is written back first, so the returned data includes the user's edits.
            return base.GetParam();
        }
    }
}
