/*
 * Base window for the checks of this device: it links a check's entry in the shared
 * parameter-and-result collection to the fields of the WinProv base. SetParam stores the
 * collection, reads the band edges Fн and Fв from the entry numbered 0 and loads the entry
 * numbered NumProverka into the base. GetParam writes the base's values back into that same entry
 * and returns the collection, so NumProverka has to be set before either is called. SetParamRetom
 * stamps that entry with data from the Retom driver, and a left press anywhere except over the
 * first graph control calls DragMove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using common_sp;
using common_sp.Graph;

namespace R64_ANKA_AVPA_PRD
{
    public class CheckMain : WinProv
    {
        /// <summary>
        /// Number of the entry in Data (matched on byNumberProv) that this window reads and writes;
        /// entry 0 carries the band edges.
        /// </summary>
        public UInt32 NumProverka;
        public UInt32 uiTypeProv;
        public ANKA_AVPA_PRD_Param_and_Result Data;
        public virtual void SetParam(ANKA_AVPA_PRD_Param_and_Result Data_)
        {
            Data = Data_;
            if (Data != null)
            {
                ListParamProverka t = Data.FirstOrDefault(p => p.byNumberProv == 0);
                if (t != null && t.CollectionParam != null)
                {
                    // Fн comes from index 10 only when the entry has more than 10 values, and Fв
                    // from index 11 only when it has more than 11. Otherwise each keeps its
                    // previous value, double.MinValue on a new window.
                    int c = t.CollectionParam.Count;
                    if (c > 10)
                        Fн = proc_func_const.proc.FullConvertFrom(t.CollectionParam[10]);
                    if (c > 11)
                        Fв = proc_func_const.proc.FullConvertFrom(t.CollectionParam[11]);
                }

                ListParamProverka t_ = Data.FirstOrDefault(p => p.byNumberProv == NumProverka);
                if (t_ != null)
                {
                    // CheckColl is called before the entry's collections are handed to the base,
                    // in the same order GetParam uses.
                    t_.CheckColl();
                    base.SetParamProverka(t_.CollectionParam, t_.CollectionGraph);
                }
            }
        }
        public virtual ANKA_AVPA_PRD_Param_and_Result GetParam()
        {
            if (Data != null)
            {
                ListParamProverka t_ = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (t_ != null)
                {
                    t_.CheckColl();
                    // The collections are passed by ref so the base can replace them. The results
                    // are assigned back to the entry, and this is what callers see in the returned
                    // Data.
                    System.Collections.Specialized.StringCollection CollectionParam = t_.CollectionParam, CollectionGraph = t_.CollectionGraph;
                    base.GetParamProverka(ref CollectionParam, ref CollectionGraph);
                    t_.CollectionParam = CollectionParam;
                    t_.CollectionGraph = CollectionGraph;
                    // Points are copied from the base only into slots the entry already has; a
                    // null slot stays null.
                    if (t_.CollectionPoints != null)
                    {
                        t_.CollectionPoints = ParamPoints;
                    }
                    if (t_.CollectionPoints2 != null)
                    {
                        t_.CollectionPoints2 = ParamPoints2;
                    }
                    if (t_.CollectionPoints3 != null)
                    {
                        t_.CollectionPoints3 = ParamPoints3;
                    }

                    // For entry 0 the band edges are refreshed from the base's Param11 and
                    // Param12. Here the thresholds are more than 11 and more than 12 values.
                    if (t_.CollectionParam != null && NumProverka == 0)
                    {
                        int c = t_.CollectionParam.Count;
                        if (c > 11)
                            Fн = proc_func_const.proc.FullConvertFrom(Param11);
                        if (c > 12)
                            Fв = proc_func_const.proc.FullConvertFrom(Param12);
                    }
                }
            }
            return Data;
        }

        public double Fн = double.MinValue, Fв = double.MinValue;
        public bool boE = true;
        public double Fкч = 3120;
        /// <summary>
        /// Control voltage of the transmitter; check_25 takes 24 V while it is unset.
        /// </summary>
        public double Uупр = double.MinValue;
        public CheckMain()
        {
            // check_20 and check_21 list the tones 0..CountCommands + 4, 120 Hz apart from 1140: indexes 2 to 15 are
            // commands 1 to 14 (1380 to 2940), index 16 is the control tone "к" (3060, check_20's Fкч = Fн + 3060),
            // and 0, 1, 17 and 18 are the tones beside them.
            CountCommands = 14;
            // CountCommands + 5 gives 19 tones; the last, index 18, is 1140 + 120·18 = 3300 Hz.
            CommandFreq = new int[CountCommands + 5];
            for (int i = 0; i < CommandFreq.Length; i++)
                CommandFreq[i] = 1140 + 120 * i;
            this.MouseLeftButtonDown += CheckMain_MouseLeftButtonDown;
            base.Result = false;


        }
        public override void SetParamRetom(object drv1 = null)
        {
            if (Data != null)
            {
                ListParamProverka t = Data.FirstOrDefault(p => p.byNumberProv == NumProverka);
                // Nothing is stamped without Data, without an entry for NumProverka or without the
                // base's drv. drv has to be a DrvRetHF64.CDrvRetom, or the cast throws.
                if (t != null && drv != null)
                {
                    DrvRetHF64.RetomHF64_Parameters ri_lastr_parametrs = ((DrvRetHF64.CDrvRetom)drv)._RetomHF64_Parameters_;
                    // If the driver has no parameter block, the ?. operator leaves
                    // RI_LasrStartProv null.
                    t.RI_LasrStartProv = ri_lastr_parametrs?.RI;
                    // GetDataTimeNumber runs before NumberRetomProv is copied into the entry.
                    base.GetDataTimeNumber();
                    t.NumberRetomProv = NumberRetomProv;
                    t.DateTimeProv = DateTime.Now;
                }
            }

        }


        /// <summary>
        /// Ищет первый Control с типом oxypGraph_Control в дереве Window root.
        /// </summary>
        /// <param name="root">Window или любой FrameworkElement</param>
        /// <returns>oxypGraph_Control или null</returns>
        private FrameworkElement Find_oxypGraph_Control_in_Window(FrameworkElement root, byte bSkip = 0)
        {
            // Depth-first walk that uses a stack instead of recursion. Children are pushed in
            // index order, so the last child is visited first. bSkip counts matches to pass over:
            // with bSkip 1 the walk returns the second graph control it meets in that order. Only
            // FrameworkElement children are followed.
            if (root == null)
                return null;

            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement curr = stack.Pop();

                // Если найден нужный тип — возвращаем
                if (curr is oxypGraph_Control)
                {
                    if (bSkip == 0)
                        return curr;
                    bSkip--;
                }

                // Push всех детей в visual tree
                int childCount = VisualTreeHelper.GetChildrenCount(curr);
                for (int i = 0; i < childCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(curr, i);
                    if (child is FrameworkElement fe)
                        stack.Push(fe);
                }
            }

            return null;
        }

        private void CheckMain_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the first graph control found is tested. A press over it leaves the window in
            // place, and any other press starts DragMove.
            FrameworkElement bYPGraph = Find_oxypGraph_Control_in_Window(this);
            if (bYPGraph != null)
            {
                if (bYPGraph is oxypGraph_Control ctrl && ctrl.IsMouseOver)
                    return;
            }

            DragMove();
        }

    }
}
