/*
 * Base window for one check: it holds the record number, frequencies and year, and moves data
 * between a shared PVZL_Param_and_Result list and the window. SetParam picks the record whose
 * byNumberProv equals NumProverka and hands its parameter and graph strings to SetParamProverka.
 * GetParam collects them back through GetParamProverka and writes them into the same record. Year
 * and Fprm are read from record 0, and SetParamRetom stamps the matching record with device data.
 * A left press outside a graph control drags the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DrvRetHF64;

using common_sp;
using common_sp.Graph;
using proc_func_const;

namespace R64_PVZL
{
    public class CheckMain : WinProv
    {
        #region РАБОТА ПО ТЗ

        /// <summary>
        /// A frequency passes when it is not NaN and lies between dF1min and dF1max, both ends
        /// included.
        /// </summary>
        public bool CheckFreq(double Freq)
        {
            return !proc.isNAN(Freq) && Freq >= dF1min && Freq <= dF1max;
        }
        public bool CheckFreqs()
        {
            // Both Fprd and Fprm must pass; they hold double.MinValue until assigned.
            if (!CheckFreq(Fprd)) return false;
            if (!CheckFreq(Fprm)) return false;
            return true;
        }

        #endregion

        public double Fprd = double.MinValue, Fprm = double.MinValue;
        public int Year = int.MinValue;

        public uint NumProverka = 0, uiTypeProv = 0;

        public bool boE = true;

        public CheckMain()
        {
            // The handler is attached once per window, so every left button press inside it goes
            // through CheckMain_MouseLeftButtonDown.
            MouseLeftButtonDown += new MouseButtonEventHandler(CheckMain_MouseLeftButtonDown);
            Result = false;
        }

        public PVZL_Param_and_Result Data;
        public virtual void SetParam(PVZL_Param_and_Result Data_)
        {
            Data = Data_;
            if (Data != null)
            {
                ListParamProverka lpp = null;

                // Record 0 is read first whatever NumProverka is, because Year and Fprm come from
                // it; CollectionParam[9] converting to 2.5 gives Fprm 2500.
                if (Data != null)
                {

                    // получим год из паспорта
                    lpp = Data.FirstOrDefault(t => t.byNumberProv == 0);
                    if (lpp != null)
                    {
                        if (lpp.CollectionParam != null)
                        {
                            if (lpp.CollectionParam.Count > 8)
                            {
                                // Adding 0.1 before truncating keeps a value just under a whole
                                // year from dropping: 1965.96 becomes 1966.06 and Year 1966, while
                                // a result below 1950, such as 1940, is replaced by 1970.
                                Year = (int)(proc.FullConvertFrom(lpp.CollectionParam[8]) + 0.1);
                                if (Year < 1950) Year = 1970;
                            }
                            if (lpp.CollectionParam.Count > 9)
                            {
                                Fprm = proc.FullConvertFrom(lpp.CollectionParam[9]) * 1e3;
                            }
                        }
                    }
                }


                lpp = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (lpp != null)
                {
                    // CheckColl runs on the record before its collections are handed over, as
                    // GetParam also does.
                    lpp.CheckColl();

                    //проверка param и graph
                    SetParamProverka(lpp.CollectionParam, lpp.CollectionGraph);
                }
            }
        }
        /// <summary>
        /// Reverse of SetParam: the record's collections are passed by ref so GetParamProverka may
        /// replace them, then they are stored back. Point lists are replaced only where the record
        /// already has one. For record 0 only, Year and Fprm are recomputed from Param9 and
        /// Param10, the values stored at indexes 8 and 9.
        /// </summary>
        public virtual PVZL_Param_and_Result GetParam()
        {
            if (Data != null)
            {
                ListParamProverka lpp = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (lpp != null)
                {
                    lpp.CheckColl();
                    StringCollection sc1 = lpp.CollectionParam;
                    StringCollection sc2 = lpp.CollectionGraph;


                    GetParamProverka(ref sc1, ref sc2);

                    lpp.CollectionParam = sc1;
                    lpp.CollectionGraph = sc2;

                    if (lpp.CollectionPoints != null) lpp.CollectionPoints = ParamPoints;
                    if (lpp.CollectionPoints2 != null) lpp.CollectionPoints2 = ParamPoints2;
                    if (lpp.CollectionPoints3 != null) lpp.CollectionPoints3 = ParamPoints3;

                    if (lpp.CollectionParam != null)
                    {
                        if (lpp.CollectionParam.Count > 8 && NumProverka == 0)
                        {
                            Year = (int)(proc.FullConvertFrom(Param9) + 0.1);
                            if (Year < 1950) Year = 1970;
                        }
                        if (lpp.CollectionParam.Count > 9 && NumProverka == 0) Fprm = proc.FullConvertFrom(Param10) * 1e3;
                    }
                }
            }

            return Data;
        }


        #region RetomHF64
        /// <summary>
        /// Only when Data, the matching record and drv all exist, it stores RI from the device
        /// parameters (null if those parameters are null), then, after GetDataTimeNumber runs,
        /// copies NumberRetomProv and the current time into the record.
        /// </summary>
        public override void SetParamRetom(object drv1 = null)
        {
            if (Data != null)
            {
                ListParamProverka lpp = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (lpp != null)
                    if (drv != null)
                    {
                        lpp.RI_LasrStartProv = ((CDrvRetom)drv)._RetomHF64_Parameters_?.RI;

                        GetDataTimeNumber();
                        // сохранение данных о проверке
                        lpp.NumberRetomProv = NumberRetomProv;
                        lpp.DateTimeProv = DateTime.Now;
                    }
            }
        }
        #endregion

        #region Events Messages

        /// <summary>
        /// Depth-first search of the visual tree with an explicit stack; bSkip is how many matching
        /// oxypGraph_Control elements to pass over, so 1 returns the second one found. Children are
        /// pushed in order and popped in reverse, so later children are searched first, and
        /// children that are not FrameworkElement are not visited.
        /// </summary>
        FrameworkElement Find_oxypGraph_Control_in_Window(FrameworkElement root, byte bSkip = 0)
        {
            if (root == null) return null;
            Stack<FrameworkElement> stack = new Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var currentElement = stack.Pop();
                if (currentElement is oxypGraph_Control)
                {
                    if (bSkip == 0) return currentElement;
                    else --bSkip;
                }

                int childrenCount = VisualTreeHelper.GetChildrenCount(currentElement);
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(currentElement, i);
                    if (child is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)child);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Only the first graph control found is checked: if the mouse is over it the press is left
        /// to the graph, otherwise DragMove lets the user drag the window.
        /// </summary>
        void CheckMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var fe = Find_oxypGraph_Control_in_Window(this);
            if (fe != null)
            {
                oxypGraph_Control o_c = fe as oxypGraph_Control;
                if (o_c?.IsMouseOver == true) return;
            }
            DragMove();
        }
        #endregion
    }
}
