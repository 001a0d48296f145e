namespace R64_PVZ_90
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using System.Windows.Threading;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Animation;


    using common_sp;
    using common_sp.Graph;

    using DrvRetHF64;

    /// <summary>
    /// класс окна - основа для всех проверок пакета
    /// </summary>
    public class CheckMain : WinProv
    {
        // номер для выбора в массиве
        public uint NumProverka;
        public uint uiTypeProv;// тип проверки для записи в BD-уровень.эти №№ прописаны в записях в таблице TREE_STRUCTURE 

        // параметры расчета
        public PVZ_90_Param_and_Result Data;

        /// <summary>
        /// double.MinValue marks a frequency not yet loaded from the global parameter set.
        /// </summary>
        public double Fprd = double.MinValue;
        public double Fprm = double.MinValue;
        /// <summary>
        /// The receive band edges check_05 and check_10_new (brought from 014) read; this device's passport
        /// holds none, so Fн stays unset (double.MinValue) and Fв open: check_05 takes its extremes over the
        /// whole curve and check_10_new keeps its own start frequency.
        /// </summary>
        public double Fн = double.MinValue, Fв = double.MaxValue;

        public bool boE = true;

        public CheckMain()
            : base()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(CheckMain_MouseLeftButtonDown);
            Result = false;
        }

        /// <summary>
        /// задать параметры
        /// </summary>
        /// <param name="Data_"></param>
        public virtual void SetParam(PVZ_90_Param_and_Result Data_)
        {
            Data = Data_;

            if (Data != null)
            {
                // Record number 0 holds the global parameters; transmit and receive frequencies
                // sit at indexes 8 and 9 of its parameter list.
                ListParamProverka P0 = Data.FirstOrDefault(t => t.byNumberProv == 0);// эти данные всегда формируются по умолчанию в таблицах с проверками только раз - для хранения глобальных параметров        
                if (P0 != null && P0.CollectionParam != null)
                {
                    // The count checks keep a shorter list from throwing; the frequency then keeps
                    // its previous value.
                    if (P0.CollectionParam.Count > 8) this.Fprd = proc_func_const.proc.FullConvertFrom(P0.CollectionParam[8]);
                    if (P0.CollectionParam.Count > 9) this.Fprm = proc_func_const.proc.FullConvertFrom(P0.CollectionParam[9]);
                }

                // NumProverka must be set before SetParam, otherwise the record for number 0 is
                // picked.
                ListParamProverka P = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (P != null)
                {
                    // CheckColl runs before the collections are passed on, so the check's own
                    // parameters are read after it.
                    P.CheckColl();
                    SetParamProverka(P.CollectionParam, P.CollectionGraph);
                }
            }
        }

        public virtual PVZ_90_Param_and_Result GetParam()
        {
            if (Data != null)
            {
                ListParamProverka P = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (P != null)
                {
                    P.CheckColl();
                    StringCollection Param = P.CollectionParam;
                    StringCollection Graph = P.CollectionGraph;
                    // The collections are passed by reference, so the check may replace them; the
                    // new references are written back to the record.
                    GetParamProverka(ref Param, ref Graph);
                    P.CollectionParam = Param;
                    P.CollectionGraph = Graph;


                    // Point sets are only replaced where the record already has one; a null
                    // collection stays null.
                    if (P.CollectionPoints != null)
                    {
                        P.CollectionPoints = ParamPoints;
                    }

                    if (P.CollectionPoints2 != null)
                    {
                        P.CollectionPoints2 = ParamPoints2;
                    }

                    if (P.CollectionPoints3 != null)
                    {
                        P.CollectionPoints3 = ParamPoints3;
                    }

                    if (P.CollectionParam != null)
                    {
                        // Only the global check (number 0) refreshes the frequencies, from Param9
                        // and Param10, which match indexes 8 and 9.
                        if (P.CollectionParam.Count > 8 && NumProverka == 0) this.Fprd = proc_func_const.proc.FullConvertFrom(this.Param9);
                        if (P.CollectionParam.Count > 9 && NumProverka == 0) this.Fprm = proc_func_const.proc.FullConvertFrom(this.Param10);
                    }
                }
            }
            return Data;
        }

        /// <summary>
        /// Stores the instrument's last start data, its number and the current time on this check's
        /// record.
        /// </summary>
        public override void SetParamRetom(object drv1 = null)
        {
            if (Data != null)
            {
                ListParamProverka P = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                // The drv1 argument is used when given, else the field drv (every caller passes
                // none); it must be a CDrvRetom or the cast throws.
                object drv_ = drv1 ?? drv;
                if ((P != null) && (drv_ != null))
                {

                    RetomHF64_Parameters RI = ((CDrvRetom)drv_)._RetomHF64_Parameters_;
                    // With no instrument parameters the stored start data is set to null.
                    P.RI_LasrStartProv = RI != null ? (RI.RI) : null;
                    GetDataTimeNumber();
                    P.NumberRetomProv = NumberRetomProv;
                    P.DateTimeProv = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// для перетаскивания окон без бага с исчезанием графика - не забираем мышку - графику
        /// </summary>
        /// <returns></returns>
        private FrameworkElement Find_oxypGraph_Control_in_Window(FrameworkElement root, byte bSkip = 0)
        {
            // Depth-first search of the visual tree; bSkip is how many chart controls to pass over
            // before returning one.
            if (root == null) return null;

            Stack<FrameworkElement> S = new Stack<FrameworkElement>();
            S.Push(root);
            while (S.Count > 0)
            {
                FrameworkElement F = S.Pop();
                if (F is oxypGraph_Control)
                {
                    if (bSkip == 0)
                        return F;
                    else
                        bSkip--;
                }

                int ChildrenCount = VisualTreeHelper.GetChildrenCount(F);
                for (int i = 0; i < ChildrenCount; i++)
                {
                    DependencyObject _Child = VisualTreeHelper.GetChild(F, i);
                    if (_Child is FrameworkElement)
                        S.Push((FrameworkElement)_Child);
                }
            }
            return null;
        }
        private void CheckMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first chart found is tested; the mouse over any later chart still starts a
            // drag.
            FrameworkElement F = Find_oxypGraph_Control_in_Window(this, 0);
            if (F != null)
            {
                oxypGraph_Control x;
                // A press on the chart is left to the chart, so it does not lose the mouse to
                // DragMove.
                if ((((x = F as oxypGraph_Control) != null) && (x.IsMouseOver))) return;
            }

            DragMove();
        }
    }
}
