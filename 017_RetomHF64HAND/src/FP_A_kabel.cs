using proc_func_const;

namespace RetomHF64_HAND
{
    /// <summary>
    /// Анс ФП со стороны кабеля: the same sweep as ФП_A_линия, with its view and code; only the
    /// title differs. MainManualWindow creates it with its own index (2) in arrboStart, so it and
    /// the other ФП windows can't run at the same time.
    /// </summary>
    public class ФП_A_кабель : ФП_A_линия
    {
        public ФП_A_кабель(GroupMediator Mediator = null, int _iCountФП_ = -1) : base(Mediator, _iCountФП_)
        {
            Title = "Анс ФП со стороны кабеля";
            // Its own last-data temp file (RTR 48), apart from ФП_A_линия's 47; the base sets RTR only for start type 6.
            if (proc.iTypeStartProg == 6) RTR = 48;
            // Without start type 6 the base builds no view, so there is no graph to name.
            if (oxypGraphФП != null && oxypGraphФП.mm.Model != null)
                oxypGraphФП.mm.Model.Subtitle = Title;
        }
    }
}
