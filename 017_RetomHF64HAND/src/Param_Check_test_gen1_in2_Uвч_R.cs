/*
 * Holds the rows of a parameter table. The list class builds numbered rows. Each row object
 * carries five text columns, five numeric columns, an even-row flag and three read-only flags.
 * AddElements fills rows with frequencies as text and goes through the first row constructor.
 * AddElement stores its values as numbers through the second constructor. Isbinding starts false
 * on the list and on every row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RetomHF64_HAND
    {
    public class Param_Check_test_gen1_in2_Uвч_R : List <ListParamProverka_Check_test_gen1_in1_Uвч>
        {
        public bool Isbinding { set; get; }

        public Param_Check_test_gen1_in2_Uвч_R () 
            {
            Isbinding = false;
            }

        /// <summary>
        /// Adds maxel rows numbered from 1 and labelled ПА1, ПА2 and so on. Row i takes
        /// CommandFreq[i-1] as Col_2 when the array is that long, so with three values and maxel
        /// 32, rows 4 to 32 get a single space.
        /// </summary>
        public void AddElements (int[] CommandFreq, int maxel = 32)
            {
            for (byte i = 1; i <= maxel; i++)
                {
                if ((CommandFreq != null) && (CommandFreq.Length > i -1))
                    {
                    Add (new ListParamProverka_Check_test_gen1_in1_Uвч (i, String.Format ("ПА{0}", i), true, CommandFreq[i-1].ToString (), " ", " ", " ")); 
                    }
                else
                    {
                    Add (new ListParamProverka_Check_test_gen1_in1_Uвч (i, String.Format ("ПА{0}", i), true, " ", " ", " ", " ")); 
                    }
                }
            }

        public void AddElement (int count, string sU, string sF, double F, double U)
            {
            byte num; 
            // A negative count numbers the new row one past the current Count, so with 5 rows it
            // becomes 6. Any other count is cast to byte as given.
            if (count < 0)
                {
                num = (byte) (this.Count + 1);
                }
            else
                {
                num = (byte) count;
                }
            // F and U are doubles, so this call resolves to the second constructor: sU goes to
            // Col_1, sF to Col_2, F to dCol_1 and U to dCol_2.
            Add (new ListParamProverka_Check_test_gen1_in1_Uвч (num, sU, true, sF, F, U)); 
            }
        }

    public class ListParamProverka_Check_test_gen1_in1_Uвч
        {
        public bool Isbinding { set; get; }
        public byte bNum { get; set; }
        public byte bGood { get; set; }
        public bool bg { get; set; }

        public bool cbC { get; set; }

        public String Col_1 {get; set;}
        public String Col_2 {get; set;}
        public String Col_3 {get; set;}
        public String Col_4 {get; set;}
        public String Col_5 {get; set;}
        public double dCol_1 {get; set;}
        public double dCol_2 {get; set;}
        public double dCol_3 {get; set;}
        public double dCol_4 {get; set;}
        public double dCol_5 {get; set;}

        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }

        public ListParamProverka_Check_test_gen1_in1_Uвч (byte _bNum, String _Col_1, bool _cbC = false, String _Col_2 = " ", String _Col_3 = " ", String _Col_4 = " ", String _Col_5 = " ")
            {
            // Numeric columns start at Double.MinValue and stay there in this constructor, which
            // sets only text columns.
            dCol_1 = dCol_2 = dCol_3 = dCol_4 = dCol_5 = Double.MinValue;
            bGood = 0;
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            // bg is true for even row numbers, for example row 4 but not row 3.
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;
            }

        public ListParamProverka_Check_test_gen1_in1_Uвч (byte _bNum, String _Col_1, bool _cbC = false, String _Col_2 = " ", double _dCol_1 = 0, double _dCol_2 = 0)
            {
            dCol_1 = dCol_2 = dCol_3 = dCol_4 = dCol_5 = Double.MinValue;
            bGood = 0;
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            dCol_1 = _dCol_1;
            // Text columns 3 to 5 become "---" here, where the first constructor defaults them to
            // a single space.
            Col_3 = Col_4 = Col_5 = "---";
            dCol_2 = _dCol_2;
            }
        }
    }
