/*
 * Base WPF window for one check. It keeps the shared parameter-and-result set Data, picks the
 * entry whose byNumberProv equals NumProverka, and hands that entry's collections to the WinProv
 * base through SetParamProverka; GetParam later takes them back through GetParamProverka. Entry 0
 * holds general settings: the command count (16 or 32), the lower and upper frequencies, and the
 * sideband flag from which Fкч is derived. The command count also decides a "visible"/"none" flag
 * written into entries 16, 17 and 36. NumProverka must be set before SetParam or GetParam, since
 * both look up the entry by it. The window can be dragged with the left mouse button anywhere
 * except over its graph control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common_sp;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows;
using DrvRetHF64;
using System.Windows.Media;
using proc_func_const;
using System.Windows.Input;

namespace R64_AKA_KEDR_PRD
{
    /// <summary>
    /// Базовое окно проверки
    /// </summary>
    public class CheckMain : WinProv
    {
        /// <summary>
        /// Параметры проверки
        /// </summary>
        public AKA_KEDR_PRD_Param_and_Result Data;

        /// <summary>
        /// Признак верхнего/нижнего боковых лепестков
        /// </summary>
        public Int32 byFкчPM { get; set; }

        /// <summary>
        /// Центральная частота ПРМ
        /// </summary>
        public Double Fкч;

        /// <summary>
        /// Нижняя частота ПРМ
        /// </summary>
        public Double Fн = Double.MinValue;

        /// <summary>
        /// Верхняя частота ПРМ
        /// </summary>
        public Double Fв = Double.MinValue;

        /// <summary>
        /// Номер проверки
        /// </summary>
        public UInt32 NumProverka;

        /// <summary>
        /// Тип проверки
        /// </summary>
        public UInt32 uiTypeProv;

        /// <summary>
        /// Признак правильности вычислений
        /// </summary>
        public Boolean boE = true;

        /// <summary>
        /// Функция проверки частоты
        /// </summary>
        /// <returns></returns>
        public Boolean CheckFreq(Double Freq)
        {
            // A NaN frequency is rejected first; the range check that follows is inclusive at both
            // ends, so a value of exactly dF1min or dF1max passes.
            if (proc.isNAN(Freq)) return false;
            if (Freq < dF1min) return false;
            if (Freq > dF1max) return false;
            return true;
        }

        /// <summary>
        /// Функция проверки частоты
        /// </summary>
        /// <returns></returns>
        public Boolean CheckFreqs()
        {
            // Fн and Fв start at Double.MinValue and Fкч at 0, so until SetParam or GetParam has
            // read entry 0 this fails unless dF1min admits those values; the first failing
            // frequency ends the check.
            if (!CheckFreq(Fкч)) return false;
            if (!CheckFreq(Fн)) return false;
            if (!CheckFreq(Fв)) return false;
            return true;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public CheckMain()
        {
            // Fixed table of 34 values: indices 0–15 rise from 1140 to 2940 and indices 16–29 from
            // 1200 to 2760, both in steps of 120. They are followed by 3000, 2880, 3060 and 3180.
            CommandFreq = new Int32[34];
            CommandFreq[0] = 1140;
            CommandFreq[1] = 1260;
            CommandFreq[2] = 1380;
            CommandFreq[3] = 1500;
            CommandFreq[4] = 1620;
            CommandFreq[5] = 1740;
            CommandFreq[6] = 1860;
            CommandFreq[7] = 1980;
            CommandFreq[8] = 2100;
            CommandFreq[9] = 2220;
            CommandFreq[10] = 2340;
            CommandFreq[11] = 2460;
            CommandFreq[12] = 2580;
            CommandFreq[13] = 2700;
            CommandFreq[14] = 2820;
            CommandFreq[15] = 2940;
            CommandFreq[16] = 1200;
            CommandFreq[17] = 1320;
            CommandFreq[18] = 1440;
            CommandFreq[19] = 1560;
            CommandFreq[20] = 1680;
            CommandFreq[21] = 1800;
            CommandFreq[22] = 1920;
            CommandFreq[23] = 2040;
            CommandFreq[24] = 2160;
            CommandFreq[25] = 2280;
            CommandFreq[26] = 2400;
            CommandFreq[27] = 2520;
            CommandFreq[28] = 2640;
            CommandFreq[29] = 2760;
            CommandFreq[30] = 3000;
            CommandFreq[31] = 2880;
            CommandFreq[32] = 3060;
            CommandFreq[33] = 3180;
            // Every left click on the window goes to the handler below, which either leaves the
            // click to the graph or drags the window; Result starts false.
            MouseLeftButtonDown += new MouseButtonEventHandler(CheckMain_MouseLeftButtonDown);
            Result = false;
        }

        void CheckMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first graph control the search meets is tested; if the pointer is over it,
            // the click is left to the graph instead of moving the window.
            FrameworkElement pTmp = Find_oxypGraph_Control_in_Window(this);
            if (pTmp != null)
            {
                common_sp.Graph.oxypGraph_Control pTmp2 = pTmp as common_sp.Graph.oxypGraph_Control;
                if (pTmp2 != null && pTmp2.IsMouseOver) return;
            }
            // DragMove needs the left button to be down, which holds inside a MouseLeftButtonDown
            // handler; the call returns once the button is released.
            this.DragMove();
        }

        public virtual void SetParam(AKA_KEDR_PRD_Param_and_Result Data_)
        {
            Data = Data_;
            if (Data != null)
            {
                // Entry 0 is processed before the current check's entry, so the flags it writes
                // into entries 16, 17 and 36 are already in place when one of those entries is
                // handed to the base below.
                ListParamProverka tmpL = Data.FirstOrDefault(t => (t.byNumberProv == 0));
                if (tmpL != null && tmpL.CollectionParam != null)
                {
                    if (tmpL.CollectionParam.Count > 0)
                    {
                        // Index 0 is reduced to a command count: below 30.0 gives 16, anything
                        // else gives 32, so "20" becomes 16 and "40" becomes 32. The count is
                        // written back as text, so afterwards the stored value is 16 or 32.
                        CountCommands = proc.FullConvertFrom(tmpL.CollectionParam[0]) < 30.0 ? 16 : 32;
                        tmpL.CollectionParam[0] = CountCommands.ToString();
                    }
                    if (tmpL.CollectionParam.Count > 1) Fн = proc.FullConvertFrom(tmpL.CollectionParam[1]);
                    if (tmpL.CollectionParam.Count > 2) Fв = proc.FullConvertFrom(tmpL.CollectionParam[2]);
                    if (tmpL.CollectionParam.Count > 47)
                    {
                        // Index 47 above 0.5 selects -1, and Fкч then lies 3060 below Fв;
                        // otherwise +1, and Fкч lies 3060 above Fн. For example, Fн = 1000 with
                        // flag 0 gives Fкч = 4060. With fewer than 48 values, Fкч and byFкчPM keep
                        // their earlier values.
                        byFкчPM = proc.FullConvertFrom(tmpL.CollectionParam[47]) > 0.5 ? -1 : 1;
                        Fкч = byFкчPM < 0 ? Fв - 3060.0 : Fн + 3060.0;
                    }
                }
                // Проверка ПА16
                tmpL = Data.FirstOrDefault(t => (t.byNumberProv == 16));
                if (tmpL != null && tmpL.CollectionParam != null && tmpL.CollectionParam.Count > 96)
                {
                    // Index 96 of entry 16 (also 136 of entry 17 and 96 of entry 36 below) gets
                    // "visible" only for 32 commands, else "none". If entry 0 had no values,
                    // CountCommands keeps its previous value here.
                    tmpL.CollectionParam[96] = CountCommands == 32 ? "visible" : "none";
                }
                // Проверка ПА17
                tmpL = Data.FirstOrDefault(t => (t.byNumberProv == 17));
                if (tmpL != null && tmpL.CollectionParam != null && tmpL.CollectionParam.Count > 136)
                {
                    tmpL.CollectionParam[136] = CountCommands == 32 ? "visible" : "none";
                }
                // Проверка ПА 36
                tmpL = Data.FirstOrDefault(t => (t.byNumberProv == 36));
                if (tmpL != null && tmpL.CollectionParam != null && tmpL.CollectionParam.Count > 96)
                {
                    tmpL.CollectionParam[96] = CountCommands == 32 ? "visible" : "none";
                }

                // Проверка текущего типа
                tmpL = Data.FirstOrDefault(t => (t.byNumberProv == NumProverka));
                if (tmpL != null)
                {
                    // CheckColl runs on the entry before its collections go to the base; if no
                    // entry matches NumProverka, nothing is passed to the base.
                    tmpL.CheckColl();
                    base.SetParamProverka(tmpL.CollectionParam, tmpL.CollectionGraph);
                }
            }
        }

        public virtual AKA_KEDR_PRD_Param_and_Result GetParam()
        {
            if (Data != null)
            {
                // The reverse of SetParam: the base writes the edited values into the entry's
                // collections through the ref arguments. Both are stored back, because a ref call
                // can replace the collection objects.
                ListParamProverka tmpL = Data.FirstOrDefault(t => (t.byNumberProv == NumProverka));
                if (tmpL != null)
                {
                    tmpL.CheckColl();
                    StringCollection TmpA = tmpL.CollectionParam, TmpG = tmpL.CollectionGraph;
                    base.GetParamProverka(ref TmpA, ref TmpG);
                    tmpL.CollectionParam = TmpA;
                    tmpL.CollectionGraph = TmpG;
                    // A point collection is replaced by the base's ParamPoints set only when the
                    // entry already had one, so entries without points stay null.
                    if (tmpL.CollectionPoints != null) tmpL.CollectionPoints = ParamPoints;
                    if (tmpL.CollectionPoints2 != null) tmpL.CollectionPoints2 = ParamPoints2;
                    if (tmpL.CollectionPoints3 != null) tmpL.CollectionPoints3 = ParamPoints3;
                    // When the general entry is the one shown, its values are reread from the
                    // base's Param1, Param2, Param3 and Param48, guarded by the collection counts
                    // as in SetParam. The flags of entries 16, 17 and 36 are then refreshed for
                    // the new command count; unlike SetParam, the count is not written back into
                    // index 0.
                    if (tmpL.CollectionParam != null && NumProverka == 0)
                    {
                        if (tmpL.CollectionParam.Count > 1) Fн = proc.FullConvertFrom(Param2);
                        if (tmpL.CollectionParam.Count > 2) Fв = proc.FullConvertFrom(Param3);
                        if (tmpL.CollectionParam.Count > 47)
                        {
                            byFкчPM = proc.FullConvertFrom(Param48) > 0.5 ? -1 : 1;
                            Fкч = byFкчPM < 0 ? Fв - 3060.0 : Fн + 3060.0;
                        }
                        if (tmpL.CollectionParam.Count > 0)
                        {
                            CountCommands = proc.FullConvertFrom(Param1) < 30.0 ? 16 : 32;
                            // Проверка ПА16
                            ListParamProverka tmpL_3 = Data.FirstOrDefault(t => (t.byNumberProv == 16));
                            if (tmpL_3 != null && tmpL_3.CollectionParam != null && tmpL_3.CollectionParam.Count > 96)
                            {
                                tmpL_3.CollectionParam[96] = CountCommands == 32 ? "visible" : "none";
                            }
                            // Проверка ПА17
                            tmpL_3 = Data.FirstOrDefault(t => (t.byNumberProv == 17));
                            if (tmpL_3 != null && tmpL_3.CollectionParam != null && tmpL_3.CollectionParam.Count > 136)
                            {
                                tmpL_3.CollectionParam[136] = CountCommands == 32 ? "visible" : "none";
                            }
                            // Проверка ПА 36
                            tmpL_3 = Data.FirstOrDefault(t => (t.byNumberProv == 36));
                            if (tmpL_3 != null && tmpL_3.CollectionParam != null && tmpL_3.CollectionParam.Count > 96)
                            {
                                tmpL_3.CollectionParam[96] = CountCommands == 32 ? "visible" : "none";
                            }
                        }
                    }
                }
            }
            // Returns the same Data object, or null if SetParam never received one.
            return Data;
        }

        public override void SetParamRetom(object drv1 = null)
        {
            if (Data != null)
            {
                // Stamps the current check's entry with the driver's RI (null when the driver has
                // no parameter block), the NumberRetomProv value present after GetDataTimeNumber,
                // and the local time. With no matching entry or no driver, nothing changes.
                ListParamProverka tmpL = Data.FirstOrDefault(t => (t.byNumberProv == NumProverka));
                if (tmpL != null)
                {
                    // The drv1 argument when given, else the window's driver (every caller
                    // passes none); it throws if that is not a CDrvRetom.
                    object drvUse = drv1 ?? drv;
                    if (drvUse != null)
                    {
                        RetomHF64_Parameters tmpRI = ((CDrvRetom)drvUse)._RetomHF64_Parameters_;
                        tmpL.RI_LasrStartProv = tmpRI != null ? tmpRI.RI : null;
                        base.GetDataTimeNumber();
                        tmpL.NumberRetomProv = NumberRetomProv;
                        tmpL.DateTimeProv = DateTime.Now;
                    }
                }
            }
        }

        #region Обвязка для переноса панелей
        /// <summary>
        /// Ищем среди вложенных элементов окна элемент графика с учетом пропуска bSkip найденных
        /// </summary>
        /// <param name="root">элемент, с которого начинается поиск</param>
        /// <param name="bSkip">количество пропускаемых найденных элементов</param>
        /// <returns>найденный элемент графика или null</returns>
        private FrameworkElement Find_oxypGraph_Control_in_Window(FrameworkElement root, Byte bSkip = 0)
        {
            //init the LIFO stack with root
            if (root == null) return null;
            // Depth-first search that tests the root itself as well. Children are pushed in index
            // order and popped in reverse, so the last child's subtree is searched first, and the
            // inside of a skipped match is still searched. bSkip counts matches to pass over; for
            // example, 1 returns the second graph met.
            Stack<FrameworkElement> elemStack = new Stack<FrameworkElement>();
            elemStack.Push(root);
            while (elemStack.Count > 0)
            {
                FrameworkElement curElem = elemStack.Pop();
                if (curElem is common_sp.Graph.oxypGraph_Control)
                {
                    if (bSkip != 0)
                    {
                        bSkip--;
                    }
                    else
                    {
                        return curElem;
                    }
                }
                int numberOfChildren = VisualTreeHelper.GetChildrenCount(curElem);

                for (int i = 0; i < numberOfChildren; i++)
                {
                    // Only FrameworkElement children are followed; any other visual child is not
                    // searched, and neither is anything beneath it.
                    DependencyObject childDO = VisualTreeHelper.GetChild(curElem, i);
                    //only need to handle logical FrameworkElement's, or custom objects inheriting from it
                    if (childDO is FrameworkElement)
                        elemStack.Push((FrameworkElement)childDO);
                }
            }
            // Reached when the tree holds no graph control, or fewer than bSkip + 1 of them.
            return null;
        }
        #endregion
    }
}
