/*
 * Builds a fixed four-row table for a supply-voltage check, one row per rail. Each row holds its
 * number, nominal value and tolerance text, with the remaining cells filled with single spaces.
 * The rows are created with ListParamProverka_Check_04.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using OxyPlot;
using OxyPlot.Series;
using System.Windows.Forms;

namespace R64_PVZU_E
{
    public class PVZU_E_Param_Check_04 : List<ListParamProverka_Check_04>
    {
        public PVZU_E_Param_Check_04()
            : base()
        {
            // Arguments are positional, so the third one fills Col_Норма. For example, row 1 gets
            // Col1 "+5" and Col_Норма "+4,85...+5,15", and the trailing " " values go to Col_0_8,
            // Col_1, Col_BAT and Col_1_1.
            Add(new ListParamProverka_Check_04(1, "+5", "+4,85...+5,15", " ", " ", " ", " "));
            Add(new ListParamProverka_Check_04(2, "+12", "+11,4...+12,6", " ", " ", " ", " "));
            Add(new ListParamProverka_Check_04(3, "-12", "-11,4...-12,6", " ", " ", " ", " "));
            Add(new ListParamProverka_Check_04(4, "+24", "+23...+25", " ", " ", " ", " "));
        }
    }

    public class ListParamProverka_Check_04    
    {
        public byte bNum { get; set; }
        public string Col1 { get; set; }
        public string Col_0_8 { get; set; }
        public string Col_1 { get; set; }
        public string Col_BAT { get; set; }
        public string Col_1_1 { get; set; }
        public string Col_Норма { get; set; }
        public bool boReadOnly_0_8 { get; set; }
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_BAT { get; set; }
        public bool boReadOnly_1_1 { get; set; }
        
        public ListParamProverka_Check_04(byte _bNum, string _Col1, string _Col_Норма = " ", string _Col_0_8 = " ", string _Col_1 = " ", string _Col_BAT = " ", string _Col_1_1 = " ")
        {
            // Only three read-only flags are set here, so boReadOnly_BAT keeps its default of
            // false.
            boReadOnly_0_8 = boReadOnly_1 = boReadOnly_1_1 = true;

            bNum = _bNum;
            Col1 = _Col1;
            Col_Норма = _Col_Норма;
            Col_0_8 = _Col_0_8;
            Col_1 = _Col_1;
            Col_BAT = _Col_BAT;
            Col_1_1 = _Col_1_1;
        }
    }
}
