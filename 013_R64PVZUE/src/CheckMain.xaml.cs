/*
 * Hosts one check as a draggable window that shares a collection of per-check records, each keyed
 * by byNumberProv. SetParam stores the collection, caches values from records 0 and 11, and passes
 * the record for NumProverka to SetParamProverka. GetParam pulls edits back through
 * GetParamProverka into that record. SetParamRetom stamps it with the device's RI, a number and
 * the time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using common_sp;
using common_sp.Graph;
using DrvRetHF64;
using proc_func_const;
using System.Collections;
using System.Windows.Media;

namespace R64_PVZU_E {
    public class CheckMain : common_sp.WinProv {
        public PVZU_E_Param_and_Result Data;

        /// <summary>
        /// Acts only when Data has a record for NumProverka and the drv field is set; the cast
        /// throws if drv is another driver type. NumberRetomProv is copied after GetDataTimeNumber
        /// runs, so the record gets whatever value that call leaves.
        /// </summary>
        public override void SetParamRetom( object drv1 = null ) {
            if (Data != null) {
                var cuurProv = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (cuurProv != null && drv != null) {
                    DrvRetHF64.CDrvRetom drv2 = ( DrvRetHF64.CDrvRetom )drv;
                    cuurProv.RI_LasrStartProv = drv2._RetomHF64_Parameters_?.RI;
                    GetDataTimeNumber();
                    cuurProv.NumberRetomProv = NumberRetomProv;
                    cuurProv.DateTimeProv = System.DateTime.Now;
                }
            }
        }

        /// <summary>
        /// double.MinValue marks a value not yet read; it stays so when the source record is
        /// missing or its list is too short.
        /// </summary>
        public double Fprd = double.MinValue;
        public double Fprm = double.MinValue;
        public double Uч = double.MinValue;

        /// <summary>
        /// Fprd, Fprm and Uч are read from records 0 and 11 whatever check this window shows. The
        /// Count guards mean a 9-entry list sets Fprd but leaves Fprm unchanged.
        /// </summary>
        public virtual void SetParam( R64_PVZU_E.PVZU_E_Param_and_Result Data_ ) {
            Data = Data_;
            if (Data != null) {
                var GetCurrProverka = Data.FirstOrDefault(t => t.byNumberProv == 0);
                if (GetCurrProverka != null && GetCurrProverka.CollectionParam != null) {
                    if (GetCurrProverka.CollectionParam.Count > 8) {
                        Fprd = proc.FullConvertFrom(GetCurrProverka.CollectionParam[8]);
                    }
                    if (GetCurrProverka.CollectionParam.Count > 9) {
                        Fprm = proc.FullConvertFrom(GetCurrProverka.CollectionParam[9]);
                    }
                }

                var GetCurrProverka_11 = Data.FirstOrDefault(t => t.byNumberProv == 11);
                if (GetCurrProverka_11 != null && GetCurrProverka_11.CollectionParam != null) {
                    if (GetCurrProverka_11.CollectionParam.Count > 1) {
                        Uч = proc.FullConvertFrom(GetCurrProverka_11.CollectionParam[1]);
                    }
                }

                var cuur = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (cuur != null) {
                    cuur.CheckColl();
                    SetParamProverka(cuur.CollectionParam, cuur.CollectionGraph);
                }
            }
        }

        /// <summary>
        /// Returns the whole collection after writing this window's edits into the record for
        /// NumProverka, or null if SetParam got no data.
        /// </summary>
        public virtual PVZU_E_Param_and_Result GetParam() {
            if (Data != null) {
                var cuur = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (cuur != null) {
                    cuur.CheckColl();
                    var str1 = cuur.CollectionParam;
                    var str2 = cuur.CollectionGraph;
                    // The lists go out by ref and are stored back, so GetParamProverka may replace
                    // them rather than edit them in place.
                    GetParamProverka(ref str1, ref str2);
                    cuur.CollectionParam = str1;
                    cuur.CollectionGraph = str2;
                    // A points list is replaced only when the record already has one, so records
                    // without points keep null.
                    if (cuur.CollectionPoints != null) {
                        cuur.CollectionPoints = ParamPoints;
                    }
                    if (cuur.CollectionPoints2 != null) {
                        cuur.CollectionPoints2 = ParamPoints2;
                    }
                    if (cuur.CollectionPoints3 != null) {
                        cuur.CollectionPoints3 = ParamPoints3;
                    }

                    // Only the owning check refreshes the cache: check 0 sets Fprd and Fprm, check
                    // 11 sets Uч.
                    if (cuur.CollectionParam != null) {
                        if (cuur.CollectionParam.Count > 8 && NumProverka == 0) {
                            Fprd = proc.FullConvertFrom(Param9);
                        }
                        if (cuur.CollectionParam.Count > 9 && NumProverka == 0) {
                            Fprm = proc.FullConvertFrom(Param10);
                        }
                        if (cuur.CollectionParam.Count > 1 && NumProverka == 11) {
                            Uч = proc.FullConvertFrom(Param2);
                        }
                    }
                }
            }
            return Data;
        }

        public CheckMain() {
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler( CheckMain_MouseLeftButtonDown );
            Result = false;
        }

        /// <summary>
        /// Depth-first search with an explicit stack; children are pushed in index order, so later
        /// ones are searched first. bSkip counts matches to pass over: bSkip 1 returns the second
        /// match. Returns null for a null root or no match.
        /// </summary>
        private FrameworkElement Find_oxypGraph_Control_in_Window(FrameworkElement root, byte bSkip = 0) {
            if (root == null) return null;

            var stack = new System.Collections.Generic.Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0) {
                var element = stack.Pop();

                if (element is common_sp.Graph.oxypGraph_Control) {
                    if (bSkip == 0)
                        return element;
                    else
                        bSkip--;
                }

                int numberOfChildren = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < numberOfChildren; i++) {
                    DependencyObject child = VisualTreeHelper.GetChild(element, i);
                    if (child is FrameworkElement)
                        stack.Push((FrameworkElement)child);
                }
            }
            return null;
        }

        /// <summary>
        /// A click over the graph is left to the graph; any other left click starts DragMove, which
        /// needs the left button held.
        /// </summary>
        private void CheckMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            FrameworkElement oxypGraph_Control_in_Window = Find_oxypGraph_Control_in_Window(this);
            if (oxypGraph_Control_in_Window != null) {
                var targetControl = oxypGraph_Control_in_Window as common_sp.Graph.oxypGraph_Control;
                if (targetControl != null && targetControl.IsMouseOver) {
                    return;
                }
            }

            // Если мышь не над окном графика, перемещаем окно
            this.DragMove();
        }
    }
}
