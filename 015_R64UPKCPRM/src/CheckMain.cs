/*
 * Holds the settings of a check window built on WinProv and moves them between the shared
 * parameter list and typed fields. SetParam unpacks the list into channel frequencies, control
 * voltage, powers, post type and the per-command frequency tables; GetParam writes the window's
 * edits back and derives the same fields again. Both methods find entries in Data by byNumberProv:
 * entry 0 carries the general settings, entry 24 receives visibility flags and the command count,
 * and the entry matching NumProverka is the one the window edits. The post type sets how many
 * commands are active, and that count bounds both the frequency loop and the visibility flags, so
 * it is parsed before either. The window can also be dragged by any point except a graph control.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using System.Windows.Input;

using common_sp;
using common_sp.Graph;

using proc_func_const;
using DrvRetHF64;


namespace R64_UPKC_PRM
{
    public class CheckMain : WinProv
    {
        /// <summary>
        /// Second frequency of each command pair, indexed like CommandFreq; it stays all zeros
        /// until SetParam or GetParam reads a parameter list with more than 97 entries.
        /// </summary>
        public int[] CommandFreq2;
        public int TypePost;
        public UInt32 NumProverka;

        public UInt32 uiTypeProv;


        public UPKC_PRM_Param_and_Result Data;
        /// <summary>
        /// double.MinValue marks a value not read yet; each field keeps it until SetParam or
        /// GetParam finds its index in the parameter list.
        /// </summary>
        public double Fкч = double.MinValue;
        public double Fнес = double.MinValue;
        public double Uупр = double.MinValue;
        public double Pкс = double.MinValue;
        public double Pк = double.MinValue;
        public int byPlusMinus = 1; //1-плюс; -1-минус
        public double Fн = double.MinValue;
        public double Fв = double.MinValue;

        public Boolean boE = true;

        /// <summary>
        /// A frequency passes only if it is not NaN and lies within dF1min..dF1max inclusive; the
        /// base class supplies both limits.
        /// </summary>
        public bool CheckFreq(double Freq)
        {
            return !proc.isNAN(Freq) && Freq >= dF1min && Freq <= dF1max;
        }
        /// <summary>
        /// Both channel frequencies Fн and Fв must be in range; either one unset fails the check.
        /// </summary>
        public bool CheckFreqs()
        {
            if (!CheckFreq(Fн)) return false;
            if (!CheckFreq(Fв)) return false;
            return true;
        }

        /// <summary>
        /// Defaults are post type 0, 32 commands and a built-in frequency table; SetParam replaces
        /// them when it reads a post type or a list of more than 97 parameters.
        /// </summary>
        public CheckMain()
        {

            TypePost = 0;
            CountCommands = 32;

            // 34 slots although at most 32 commands are active, so indices 32 and 33 keep their
            // defaults; the loops in SetParam and GetParam stop at CountCommands - 1.
            CommandFreq = new int[34];
            CommandFreq2 = new int[34];

            // Indices 0..15 rise by 120 from 1140 to 2940; indices 16..29 run from 1200 to 2760,
            // followed by 3000, 2880, 3060 and 3180.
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

            // Registered once here, so every instance gets the drag behaviour of
            // CheckMain_MouseLeftButtonDown.
            MouseLeftButtonDown += CheckMain_MouseLeftButtonDown;
            Result = false;
        }

        /// <summary>
        /// 
        /// Задать все значения параметров для проверки
        /// 
        /// </summary>
        /// <param name="Data_">Данные для проверки</param>
        public virtual void SetParam(UPKC_PRM_Param_and_Result Data_)
        {
            // Data is kept by reference, so GetParam later edits the caller's own object; a null
            // Data skips all parsing and leaves the fields at their defaults.
            Data = Data_;
            if (Data != null)
            {
                // The entry numbered 0 holds the general settings read below by fixed index; each
                // index is read only when the list is long enough to contain it.
                ListParamProverka paramProv = Data.FirstOrDefault(t => t.byNumberProv == 0);

                if (paramProv?.CollectionParam != null)
                {
                    //Заполняем признак типа поста
                    if (paramProv.CollectionParam.Count > 26)
                    {
                        string strParam = paramProv.CollectionParam[26];
                        if (strParam != null)
                        {
                            // Plus and minus signs are blanked first, so the post type is read
                            // from the digits alone.
                            strParam = strParam.Replace("-", " ");
                            strParam = strParam.Replace("+", " ");
                            strParam = proc.LeaveOnlyNumbers(strParam, false);
                        }
                        // Adding 0.1 before the int cast keeps a converted value such as 2.9999
                        // from truncating to 2. The normalized number is written back to index 26,
                        // and CountCommands is set from it before the frequency loop below uses it
                        // as its bound.
                        TypePost = (int)(proc.FullConvertFrom(strParam) + 0.1);
                        paramProv.CollectionParam[26] = TypePost.ToString();

                        //Назначить количество блоков в зависимости от типа поста
                        CountCommands = GetCountComm(TypePost);
                    }

                    //Заполняем признак Fн
                    if (paramProv.CollectionParam.Count > 10)
                    {
                        // Stored values are scaled by 1000: "1.5" at index 10 gives Fн = 1500.
                        Fн = proc.FullConvertFrom(paramProv.CollectionParam[10]);
                        Fн *= 1000;
                    }

                    //Заполняем признак Fв
                    if (paramProv.CollectionParam.Count > 11)
                    {
                        Fв = proc.FullConvertFrom(paramProv.CollectionParam[11]);
                        Fв *= 1000;
                    }

                    //Заполняем признак Fнес курса
                    if (paramProv.CollectionParam.Count > 16)
                    {
                        Fнес = proc.FullConvertFrom(paramProv.CollectionParam[16]);
                        Fнес *= 1000;
                    }

                    //Заполняем признак Fкч курса
                    if (paramProv.CollectionParam.Count > 18)
                    {
                        // Only the exact string "+" gives +1; any other value at index 18, null
                        // included, gives -1.
                        byPlusMinus = object.Equals(paramProv.CollectionParam[18], "+")
                            ? 1 : -1;

                        // Fнес is already scaled by 1000, but the offset at index 17 is added
                        // unscaled: Fнес "100", offset "1200" and sign "-" give 100000 - 1200 =
                        // 98800.
                        Fкч = Fнес + (proc.FullConvertFrom(paramProv.CollectionParam[17]) * byPlusMinus);
                    }

                    //Заполняем признак Uупр
                    if (paramProv.CollectionParam.Count > 15)
                    {
                        Uупр = proc.FullConvertFrom(paramProv.CollectionParam[15]);
                        // A result below half of double.MinValue is taken as not given, and the
                        // control voltage falls back to 24.
                        if (Uупр < double.MinValue / 2)
                            Uупр = 24;
                    }

                    //Заполняем признак Pкс
                    if (paramProv.CollectionParam.Count > 19)
                    {
                        Pкс = proc.FullConvertFrom(paramProv.CollectionParam[19]);
                    }

                    //Заполняем признак Pк
                    if (paramProv.CollectionParam.Count > 20)
                    {
                        Pк = proc.FullConvertFrom(paramProv.CollectionParam[20]);
                    }


                    // Заполняем частоты
                    if (paramProv.CollectionParam.Count > 97)
                    {
                        // Command i reads its pair from indices 2i+29 and 2i+30, so command 0 uses
                        // 29 and 30 and command 31 uses 91 and 92, all inside the Count > 97
                        // guard.
                        for (Int32 i = 0; i < CountCommands; i++)
                        {
                            uint iParam = (uint)(i * 2 + 29);

                            CommandFreq[i] = (int)(proc.FullConvertFrom(paramProv.CollectionParam[(int)iParam]) + 0.1);
                            CommandFreq2[i] = (int)(proc.FullConvertFrom(paramProv.CollectionParam[(int)iParam + 1]) + 0.1);
                        }
                    }
                }

                // Entry 24 receives one visibility flag per threshold and, at index 101, the
                // command count as text; the flags depend on the CountCommands set above. Example:
                // post type 3 gives 8 commands, so index 96 is "visible" (8 > 5) and indices
                // 97..100 are "none".
                ListParamProverka paramResult = Data.FirstOrDefault(t => t.byNumberProv == 24);
                if (paramResult?.CollectionParam != null &&
                    paramResult.CollectionParam.Count > 101)
                {
                    paramResult.CollectionParam[96] = CountCommands > 5  ? "visible" : "none";
                    paramResult.CollectionParam[97] = CountCommands > 8  ? "visible" : "none";
                    paramResult.CollectionParam[98] = CountCommands > 14 ? "visible" : "none";
                    paramResult.CollectionParam[99] = CountCommands > 16 ? "visible" : "none";
                    paramResult.CollectionParam[100] = CountCommands > 24 ? "visible" : "none";

                    paramResult.CollectionParam[101] = CountCommands.ToString();
                }

                // CheckColl runs before the current entry's collections go to SetParamProverka,
                // which fills the window from them.
                ListParamProverka curParamProv = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (curParamProv != null)
                {
                    curParamProv.CheckColl();
                    SetParamProverka(curParamProv.CollectionParam, curParamProv.CollectionGraph);
                }
            }
        }

        /// <summary>
        /// 
        /// Получить все значения параметров для поверки
        /// 
        /// </summary>
        public virtual UPKC_PRM_Param_and_Result GetParam()
        {

            if (Data != null)
            {
                // The window's edited values are pulled into the entry's two collections by
                // GetParamProverka, which takes them by ref, so both are assigned back afterwards
                // and a replaced collection is kept.
                ListParamProverka curParamProv = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);
                if (curParamProv != null)
                {
                    curParamProv.CheckColl();
                    StringCollection sc1 = curParamProv.CollectionParam;
                    StringCollection sc2 = curParamProv.CollectionGraph;
                    GetParamProverka(ref sc1, ref sc2);
                    curParamProv.CollectionParam = sc1;
                    curParamProv.CollectionGraph = sc2;

                    // A point collection is replaced by the window's ParamPoints only when the
                    // entry already has one; an entry with a null collection keeps null.
                    if (curParamProv.CollectionPoints != null)
                        curParamProv.CollectionPoints = ParamPoints;

                    if (curParamProv.CollectionPoints2 != null)
                        curParamProv.CollectionPoints2 = ParamPoints2;

                    if (curParamProv.CollectionPoints3 != null)
                        curParamProv.CollectionPoints3 = ParamPoints3;

                    // For the general-settings entry (number 0), the derived fields are computed
                    // from the window's Param properties rather than from the stored strings,
                    // except Uупр, Pкс and Pк, which are still read from the collection.
                    if (curParamProv.CollectionParam != null && NumProverka == 0)
                    {
                        // ниже см: CollectionParam, в списке параметров должно быть *более тринадцати*
                        // потенциально, параметров
                        // (поэтому и нельзя "else if")


                        //Заполняем признак Fн
                        if (curParamProv.CollectionParam.Count > 12)
                        {
                            Fн = proc.FullConvertFrom(Param11);
                            Fн *= 1000;
                        }

                        //Заполняем признак Fв
                        if (curParamProv.CollectionParam.Count > 11)
                        {
                            Fв = proc.FullConvertFrom(Param12);
                            Fв *= 1000;
                        }

                        //Заполняем признак Fнес курса
                        if (curParamProv.CollectionParam.Count > 16)
                        {
                            Fнес = proc.FullConvertFrom(Param17);
                            Fнес *= 1000;
                        }

                        //Заполняем признак Fкч курса
                        if (curParamProv.CollectionParam.Count > 18)
                        {
                            byPlusMinus = object.Equals(Param19, "+") ? 1 : -1;
                            Fкч = Fнес + (proc.FullConvertFrom(Param18) * byPlusMinus);
                        }

                        //Заполняем признак Uупр
                        if (curParamProv.CollectionParam.Count > 15)
                        {
                            Uупр = proc.FullConvertFrom(curParamProv.CollectionParam[15]);
                            if (Uупр < double.MinValue / 2)
                                Uупр = 24;
                        }

                        //Заполняем признак Pкс
                        if (curParamProv.CollectionParam.Count > 19)
                        {
                            Pкс = proc.FullConvertFrom(curParamProv.CollectionParam[19]);
                        }

                        //Заполняем признак Pк
                        if (curParamProv.CollectionParam.Count > 20)
                        {
                            Pк = proc.FullConvertFrom(curParamProv.CollectionParam[20]);
                        }

                        //Заполняем признак типа поста
                        if (curParamProv.CollectionParam.Count > 26)
                        {
                            string strParam = Param27;
                            if (strParam != null)
                            {
                                strParam = strParam.Replace("-", " ");
                                strParam = strParam.Replace("+", " ");
                                strParam = proc.LeaveOnlyNumbers(strParam, false);
                            }
                            // Same rounding and post-type mapping as in SetParam; entry 24 is
                            // refreshed right after so its flags match the edited post type.
                            TypePost = (int)(proc.FullConvertFrom(strParam) + 0.1);

                            //Назначить количество блоков в зависимости от типа поста
                            CountCommands = GetCountComm(TypePost);

                            ListParamProverka paramResult = Data.FirstOrDefault(t => t.byNumberProv == 24);
                            if (paramResult?.CollectionParam != null &&
                                paramResult.CollectionParam.Count > 101)
                            {
                                paramResult.CollectionParam[96] = CountCommands > 5 ? "visible" : "none";
                                paramResult.CollectionParam[97] = CountCommands > 8 ? "visible" : "none";
                                paramResult.CollectionParam[98] = CountCommands > 14 ? "visible" : "none";
                                paramResult.CollectionParam[99] = CountCommands > 16 ? "visible" : "none";
                                paramResult.CollectionParam[100] = CountCommands > 24 ? "visible" : "none";

                                paramResult.CollectionParam[101] = CountCommands.ToString();
                            }
                        }

                        //Заполняем заданные частоты
                        if (curParamProv.CollectionParam.Count > 97)
                        {
                            for (Int32 i = 0; i < CountCommands; i++)
                            {
                                // Reading back from the edited current list, the pairs sit where
                                // SetParam reads them: command i reads 2i+29 and 2i+30.
                                uint iParam = (uint)(i * 2 + 29);

                                CommandFreq[i] = (int)(proc.FullConvertFrom(curParamProv.CollectionParam[(int)iParam]) + 0.1);
                                CommandFreq2[i] = (int)(proc.FullConvertFrom(curParamProv.CollectionParam[(int)iParam + 1]) + 0.1);
                            }
                        }
                    }
                }
            }
            // Returns Data as held, which is null when SetParam was never given a list.
            return Data;
        }


        /// <summary>
        /// Maps the value passed in (the post type, from both callers) to a number of active
        /// commands: 0 and 4 give 32, 1 gives 24, 2 and 5 give 16, 3 gives 8, 6 and 7 give 14, 8
        /// gives 5, and any other value keeps the default 32.
        /// </summary>
        private int GetCountComm(int countCommands)
        {
            int Cc = 32;

            switch (countCommands)
            {
                case 0:
                case 4:
                    {
                        Cc = 32; break;
                    }
                case 1:
                    {
                        Cc = 24; break;
                    }
                case 2:
                case 5:
                    {
                        Cc = 16; break;
                    }
                case 3:
                    {
                        Cc = 8; break;
                    }
                case 6:
                case 7:
                    {
                        Cc = 14; break;
                    }
                case 8:
                    {
                        Cc = 5; break;
                    }
            }
            return Cc;
        }

        /// <summary>
        /// Stores on the current entry the driver's RI value, the number set by GetDataTimeNumber
        /// and the current time; nothing is stored when Data, the entry or drv is null.
        /// GetDataTimeNumber runs first so that NumberRetomProv is current when it is copied.
        /// </summary>
        public override void SetParamRetom(object drv1 = null)
        {
            if (Data != null)
            {
                ListParamProverka curParamProv = Data.FirstOrDefault(t => t.byNumberProv == NumProverka);

                if (curParamProv != null)
                {
                    if (drv != null)
                    {
                        // drv is cast through object to CDrvRetom; if its parameter block is null,
                        // RI_LasrStartProv is set to null instead of throwing.
                        DrvRetHF64.RetomHF64_Parameters p = ((DrvRetHF64.CDrvRetom)(object)drv)._RetomHF64_Parameters_;
                        curParamProv.RI_LasrStartProv = p?.RI;

                        GetDataTimeNumber();
                        curParamProv.NumberRetomProv = NumberRetomProv;
                        curParamProv.DateTimeProv = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// поиск следующего элемента типа окна графика в указанном UIElement
        /// 
        /// </summary>
        /// <param name="root">id для поиска в дереве типа VisualTreeHelper.GetChildrenCount</param>
        /// <param name="bSkip">указание, какой по порядку найденный экземпляр (всегда после root) брать;
        /// 0 - первый и так далее </param>
        private FrameworkElement Find_oxypGraph_Control_in_Window(FrameworkElement root, byte bSkip=0)
        {
            // Depth-first search with an explicit stack instead of recursion. Each match
            // decrements bSkip until it reaches zero, so bSkip = 1 returns the second graph
            // control met. Children are pushed in index order and popped in reverse, so the last
            // child's subtree is searched before the first's.
            if (null == root) { return null; }

            var Descends = new Stack<FrameworkElement>();

            //
            //собственно поиск, путем пробегания по стеку потомков
            Descends.Push(root);

            while (Descends.Count > 0)
            {
                var el = Descends.Pop();

                if (el is oxypGraph_Control)
                {
                    if(bSkip == 0)
                        return el;
                    bSkip--;
                }
                // Only FrameworkElement children are pushed, so a branch under any other visual
                // type is not searched.
                var n = System.Windows.Media.VisualTreeHelper.GetChildrenCount(el);
                for (var i = 0; i < n; i++)
                {
                    var child = System.Windows.Media.VisualTreeHelper.GetChild(el, i);
                    if (child is FrameworkElement)
                        Descends.Push((FrameworkElement)child);
                }
            }

            // Null when no match remains after skipping, for example in a window without a graph.
            return null;
        }


        /// <summary>
        /// 
        /// окно можно таскать мышкой за любое место, кроме собственно графика
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //
            // сначала, ограничить область, где активен DragMove - убрать зоны с графиком
            var opx_gr = Find_oxypGraph_Control_in_Window(this); //он есть не во всех окнах

            // Returns without dragging while the pointer is over the first graph found; with no
            // graph, or anywhere else, the press moves the window.
            if (opx_gr is oxypGraph_Control && opx_gr.IsMouseOver)
            {
                return;
            }
            // DragMove needs the left button held, which holds here because only the
            // left-button-down event calls this handler.
            DragMove();
        }
    }
}
