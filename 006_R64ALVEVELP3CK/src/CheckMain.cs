/*
 * Bridges a stored set of check records and the check window. SetParam picks the record whose
 * byNumberProv equals NumProverka, while record 0 supplies the band, carrier and command
 * frequencies, and records 16 and 25 receive show/hide flags for command groups. GetParam pulls
 * the edited values back into the same record and, for check 0, recomputes those fields.
 * NumProverka must be set before either call, since both look the record up by it. SetParamRetom
 * stamps the current record with driver and time data, and a left click anywhere but on a graph
 * moves the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

using System.Windows.Threading;
using System.Collections.Specialized;

using common_sp;
using DrvRetHF64;
using common_sp.Graph;
using proc_func_const;

namespace R64_ALVEVEL_P3CK
{
    public class CheckMain : WinProv
    {
        /// <summary>
        /// These frequencies stay at Double.MinValue until a record with byNumberProv 0 supplies
        /// them through SetParam or GetParam.
        /// </summary>
        public double Fкч = Double.MinValue;
        public double Fнес = Double.MinValue;
        public double Fн = Double.MinValue;
        public double Fв = Double.MinValue;

        /// <summary>
        /// Second frequency per command, filled alongside CommandFreq from parameter 44 onward; the
        /// constructor sizes it to CountCommands.
        /// </summary>
        public int[] CommandFreq2 = null;
        /// <summary>
        /// Тип поста (0-3: команда двумя частотами f1/f2) и знак сдвига команд от Fнес
        /// </summary>
        public int TypePost = 0;
        public int byPlusMinus = 1;

        /// <summary>
        /// Код проверки протокола 
        /// </summary>
        public uint NumProverka;
        /// <summary>
        /// Код проверки ТЗ 
        /// </summary>
        public uint uiTypeProv;
        /// <summary>
        /// Параметры проверки
        /// </summary>
        public ALVEVEL_P3CK_Param_and_Result Data = null;

        /// <summary>
        /// Keeps a reference to Data_, so the flags written here and later edits by GetParam change
        /// the caller's collection.
        /// </summary>
        public virtual void SetParam(ALVEVEL_P3CK_Param_and_Result Data_)
        {
            Data = Data_;

            if (Data != null) //Заполнение локальных переменных
            {
                // Record 0 holds the shared settings: indices 10, 11 and 16 are scaled by 1000,
                // while index 17 is added to Fнес unscaled.
                ListParamProverka tt = Data.FirstOrDefault(t => t.byNumberProv == 0);
                if ((tt != null) && (tt.CollectionParam != null))
                {
                    if (tt.CollectionParam.Count > 10)
                    {
                        Fн = proc.FullConvertFrom(tt.CollectionParam[10]) * 1000.0;
                    }
                    if (tt.CollectionParam.Count > 11)
                    {
                        Fв = proc.FullConvertFrom(tt.CollectionParam[11]) * 1000.0;
                    }
                    if (tt.CollectionParam.Count > 16)
                    {
                        Fнес = proc.FullConvertFrom(tt.CollectionParam[16]) * 1000.0;
                    }
                    if (tt.CollectionParam.Count > 18)
                    {
                        // The Count > 18 guard covers index 17; if the carrier entry converts to
                        // 1.5 and the offset entry to 100, Fнес is 1500 and Fкч is 1600.
                        Fкч = Fнес + proc.FullConvertFrom(tt.CollectionParam[17]);
                    }
                    // Command i reads index 39 + i and its second frequency from 44 + i, so with
                    // five commands these are 39 to 43 and 44 to 48; CommandFreq and CommandFreq2
                    // must hold at least CountCommands entries.
                    if (tt.CollectionParam.Count > 97)
                    {
                        for (int i = 0; i < CountCommands; i++)
                        {
                            // Adding 0.1 before truncation keeps float error from losing one unit:
                            // 1.14 * 1000 may give 1139.9999, which becomes 1140.0999 and
                            // truncates to 1140.
                            CommandFreq[i] = (int)((proc.FullConvertFrom(tt.CollectionParam[39 + i]) * 1000.0) + 0.1);
                            CommandFreq2[i] = (int)((proc.FullConvertFrom(tt.CollectionParam[44 + i]) * 1000.0) + 0.1);
                        }
                    }
                }

                ListParamProverka tt16 = Data.FirstOrDefault(t => t.byNumberProv == 16);
                if ((tt16 != null) && (tt16.CollectionParam != null) && (tt16.CollectionParam.Count > 71))
                {
                    // Each threshold reveals one more group. With 5 commands all five flags are
                    // "none", with 10 only 67 and 68 are "visible", and with 25 or more all are
                    // "visible".
                    tt16.CollectionParam[67] = CountCommands > 5 ? "visible" : "none";
                    tt16.CollectionParam[68] = CountCommands > 8 ? "visible" : "none";
                    tt16.CollectionParam[69] = CountCommands > 14 ? "visible" : "none";
                    tt16.CollectionParam[70] = CountCommands > 16 ? "visible" : "none";
                    tt16.CollectionParam[71] = CountCommands > 24 ? "visible" : "none";
                }
                ListParamProverka tt25 = Data.FirstOrDefault(t => t.byNumberProv == 25);
                if ((tt25 != null) && (tt25.CollectionParam != null) && (tt25.CollectionParam.Count > 71))
                {
                    tt25.CollectionParam[67] = CountCommands > 5 ? "visible" : "none";
                    tt25.CollectionParam[68] = CountCommands > 8 ? "visible" : "none";
                    tt25.CollectionParam[69] = CountCommands > 14 ? "visible" : "none";
                    tt25.CollectionParam[70] = CountCommands > 16 ? "visible" : "none";
                    tt25.CollectionParam[71] = CountCommands > 24 ? "visible" : "none";
                }

                // The flags are written before this step, so when the current check is 16 or 25
                // its page already receives them.
                ListParamProverka tn = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (tn != null)
                {
                    tn.CheckColl();
                    SetParamProverka(tn.CollectionParam, tn.CollectionGraph);
                }
            }

        } // SetParam

        /// <summary>
        /// Reads the page back into the current record and returns the same Data instance, or null
        /// when SetParam has not supplied one.
        /// </summary>
        public virtual ALVEVEL_P3CK_Param_and_Result GetParam()
        {
            if (Data != null)
            {
                ListParamProverka t = Data.FirstOrDefault(p => p.byNumberProv == NumProverka);
                if (t != null)
                {
                    t.CheckColl();
                    StringCollection param = t.CollectionParam;
                    StringCollection graph = t.CollectionGraph;
                    // The collections are passed by ref so the page may replace either one, and
                    // the results are then stored back on the record.
                    GetParamProverka(ref param, ref graph);
                    t.CollectionParam = param;
                    t.CollectionGraph = graph;

                    // A points list is replaced only when the record already has one, so records
                    // without points stay null.
                    if (t.CollectionPoints != null)
                        t.CollectionPoints = ParamPoints;
                    if (t.CollectionPoints2 != null)
                        t.CollectionPoints2 = ParamPoints2;
                    if (t.CollectionPoints3 != null)
                        t.CollectionPoints3 = ParamPoints3;

                    // For check 0, the edited page values read through the ParamNN properties
                    // refresh the frequency fields with the same scaling as SetParam.
                    if ((t.CollectionParam != null) &&
                        (NumProverka == 0))
                    {
                        if (t.CollectionParam.Count > 12)
                        {
                            Fн = proc.FullConvertFrom(Param11) * 1000.0;
                        }
                        if (t.CollectionParam.Count > 11)
                        {
                            Fв = proc.FullConvertFrom(Param12) * 1000.0;
                        }
                        if (t.CollectionParam.Count > 16)
                        {
                            Fнес = proc.FullConvertFrom(Param17) * 1000.0;
                        }
                        if (t.CollectionParam.Count > 18)
                        {
                            Fкч = Fнес + proc.FullConvertFrom(Param18);
                        }
                        if (t.CollectionParam.Count > 26)
                        {
                            string s = Param27;
                            if (s != null)
                            {
                                s = s.Replace("-", " ");
                                s = s.Replace("+", " ");
                                s = proc.LeaveOnlyNumbers(s, false);
                            }

                            // The command-group flags for records 16 and 25 are rewritten with the
                            // same thresholds as in SetParam, but only when the record has more
                            // than 26 entries.
                            ListParamProverka tt16 = Data.FirstOrDefault(t16 => t16.byNumberProv == 16);
                            if ((tt16 != null) && (tt16.CollectionParam != null) && (tt16.CollectionParam.Count > 71))
                            {
                                tt16.CollectionParam[67] = CountCommands > 5 ? "visible" : "none";
                                tt16.CollectionParam[68] = CountCommands > 8 ? "visible" : "none";
                                tt16.CollectionParam[69] = CountCommands > 14 ? "visible" : "none";
                                tt16.CollectionParam[70] = CountCommands > 16 ? "visible" : "none";
                                tt16.CollectionParam[71] = CountCommands > 24 ? "visible" : "none";
                            }
                            ListParamProverka tt25 = Data.FirstOrDefault(t25 => t25.byNumberProv == 25);
                            if ((tt25 != null) && (tt25.CollectionParam != null) && (tt25.CollectionParam.Count > 71))
                            {
                                tt25.CollectionParam[67] = CountCommands > 5 ? "visible" : "none";
                                tt25.CollectionParam[68] = CountCommands > 8 ? "visible" : "none";
                                tt25.CollectionParam[69] = CountCommands > 14 ? "visible" : "none";
                                tt25.CollectionParam[70] = CountCommands > 16 ? "visible" : "none";
                                tt25.CollectionParam[71] = CountCommands > 24 ? "visible" : "none";
                            }
                        }

                        if (t.CollectionParam.Count > 97)
                        {
                            for (int i = 0; i < CountCommands; i++)
                            {
                                CommandFreq[i] = (int)((proc.FullConvertFrom(t.CollectionParam[39 + i]) * 1000.0) + 0.1);
                                CommandFreq2[i] = (int)((proc.FullConvertFrom(t.CollectionParam[44 + i]) * 1000.0) + 0.1);
                            }
                        }
                    }
                }
            }
            return Data;
        }

        public bool boE = true;
        /// <summary>
        /// Starts with five commands at 1140 to 1620 in steps of 120, with both arrays alike, until
        /// SetParam loads values from record 0.
        /// </summary>
        public CheckMain() :
            base()
        {
            CountCommands = 5;
            CommandFreq = new int[CountCommands];
            CommandFreq2 = new int[CountCommands];
            CommandFreq[0] = 1140;
            CommandFreq[1] = 1260;
            CommandFreq[2] = 1380;
            CommandFreq[3] = 1500;
            CommandFreq[4] = 1620;
            CommandFreq2[0] = 1140;
            CommandFreq2[1] = 1260;
            CommandFreq2[2] = 1380;
            CommandFreq2[3] = 1500;
            CommandFreq2[4] = 1620;
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(CheckMain_MouseLeftButtonDown);
            base.Result = false;
        } // CheckMain

        /// <summary>
        /// Works from the drv field, which must be a CDrvRetom or the cast throws. Nothing is
        /// written when Data, the current record or drv is null.
        /// </summary>
        public override void SetParamRetom(object drv1 = null)
        {
            if (Data != null) //Записать параметры Ретома
            {
                ListParamProverka tt = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if ((tt != null) && (drv != null))
                {
                    DrvRetHF64.RetomHF64_Parameters rp = null;
                    rp = ((CDrvRetom)drv)._RetomHF64_Parameters_;
                    // RI_LasrStartProv becomes null when the driver has no parameter set.
                    tt.RI_LasrStartProv = (rp != null) ? rp.RI : null;

                    // This call runs before NumberRetomProv is copied, so the record takes the
                    // value as it stands after it.
                    base.GetDataTimeNumber();
                    tt.NumberRetomProv = NumberRetomProv;
                    tt.DateTimeProv = DateTime.Now;
                }
            }
        } // SetParamRetom

        /// <summary>
        /// Depth-first search of the visual tree with an explicit stack. bSkip skips that many
        /// matches, so 0 returns the first graph met and 1 the second. Children are popped
        /// last-pushed first, so siblings are visited from the last child back, and children that
        /// are not FrameworkElements are not descended. Returns null for a null root or when
        /// nothing matches.
        /// </summary>
        private FrameworkElement Find_oxypGraph_Control_in_Window(FrameworkElement root, byte bSkip = 0)
        {
            if (root == null)
                return (null);

            var DepObj = new Stack<FrameworkElement>();
            DepObj.Push(root);
            while (DepObj.Count > 0)
            {
                FrameworkElement Value = DepObj.Pop();
                if (Value is oxypGraph_Control)
                {
                    if (bSkip == 0)
                        return Value;
                    else
                        --bSkip;
                }
                int count = VisualTreeHelper.GetChildrenCount(Value);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject ChildDepObj = VisualTreeHelper.GetChild(Value, i);
                    if (ChildDepObj is FrameworkElement)
                    {
                        DepObj.Push(ChildDepObj as FrameworkElement);
                    }
                }
            }
            return (null);
        }

        //Перетаскивание формы 
        private void CheckMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first graph control found is tested. A click over it returns without
            // DragMove, so the graph keeps the mouse interaction.
            FrameworkElement fl = Find_oxypGraph_Control_in_Window(this, 0);
            if (fl != null)
            {
                oxypGraph_Control oxypg = (fl as oxypGraph_Control);
                if ((oxypg != null) && oxypg.IsMouseOver){
                    //щелкнули по графику
                    return;
                }
            }
            this.DragMove();
        } // CheckMain_MouseLeftButtonDown
    }
}
