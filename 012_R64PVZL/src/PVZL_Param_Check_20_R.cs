/*
 * Holds rows of ListParamProverka_Check_20, each with a number, a checkbox flag, five text columns
 * and three read-only flags; AddElements fills the list and each row derives its bg flag from its
 * number.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using System.Windows;

using System.Windows.Controls.Primitives;
using System.Diagnostics; //Процессы
using System.Xml; //для XML документа

using System.Windows.Media.Media3D; //3D 


namespace R64_PVZL
{
    public class PVZL_Param_Check_20_R: List<ListParamProverka_Check_20>
    {
        public bool Isbinding
        {
            get;
            set;
        }

        public PVZL_Param_Check_20_R()
        {
            Isbinding = false;
        }

        public void AddElements(int[] CommandFreq, int maxel=18)
        {
            // Appends one row numbered 1 with Col_1 "3-4" and cbC true; each call adds another
            // identical row.
            this.Add(new ListParamProverka_Check_20(1, "3-4",true," "," "," "," "));
            
        }
                            
    }

    public class ListParamProverka_Check_20
    {
        public bool Isbinding
        {
            get;
            set;
        }

        public Byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }
        public String Col_1 { get; set; }
        public String Col_2 { get; set; }
        public String Col_3 { get; set; }
        public String Col_4 { get; set; }
        public String Col_5 { get; set; }

        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }


        /// <summary>
        /// Only _bNum and _Col_1 are required; cbC defaults to false and the other columns to a
        /// single space.
        /// </summary>
        public ListParamProverka_Check_20(Byte _bNum, String _Col_1, bool _cbC=false,  String _Col_2 = " ", String _Col_3 = " ", 
                                                    String _Col_4=" ", String _Col_5=" ")
        {
            Isbinding = false;

            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;

            bNum = _bNum;
            // True for even numbers, so bNum 2 gives true and bNum 1 false, alternating across
            // consecutively numbered rows.
            bg = bNum % 2 == 0;

            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;
        }


       
    }
}
