/*
 * Holds the rows of a check table: a list type fills itself with row objects, either in bulk as
 * numbered "ПА" rows carrying command frequencies as text, or one at a time with numeric frequency
 * and voltage values. Each row gets a byte number, an even/odd flag derived from that number,
 * display strings or doubles, and three read-only flags that start true.
 */
using System;
using System.Collections.Generic;

namespace RetomHF64_HAND
{
    public class Param_Check_gen_R : List<ListParamProverka_Check_gen>
    {
        #region Конструкторы

        public bool Isbinding
        {
            get;
            set;
        }

        public Param_Check_gen_R() { Isbinding = false;  }

        #endregion

        #region Методы

        /// <summary>
        /// Appends rows numbered 1 to maxel, labelled ПА1, ПА2 and so on; row i shows CommandFreq[i
        /// - 1] as text when the array reaches that far, else a blank, so a three-item array with
        /// maxel 32 gives three filled rows and 29 blank ones.
        /// </summary>
        public void AddElements( int[] CommandFreq, int maxel = 32 )
        {
            for ( byte i = 1; i <= maxel; i++ )
            {
                // A null array is treated like an empty one, so every row gets the blank text.
                if ( CommandFreq !=null && CommandFreq.Length > i - 1 )
                    Add( new ListParamProverka_Check_gen( i, string.Format( "ПА{0}", ( object )i ), true, CommandFreq[i - 1].ToString(), " " , " ") );
                else
                    Add( new ListParamProverka_Check_gen( i, string.Format( "ПА{0}", ( object )i ), true, " ", " " , " ") );
            }
        }

        public void AddElement(int count, string sU,string sF,double F, double U)
        {
            byte	btmp;
            // A negative count numbers the new row one past the current row total, as check_gen reads
            // row bNum's result at Param(2 + 3·(bNum - 1)); cast to byte, so past 255 rows numbers wrap.
            if ( count<0 )
                btmp =(byte)( this.Count + 1 );
            else
                btmp = (byte)count;
            
            // The double arguments F and U select the numeric constructor: sU goes to Col_1, sF to
            // Col_2, F to dCol_1 and U to dCol_2.
            Add(new ListParamProverka_Check_gen(btmp,  sU, true, sF, F, U));
        }

        #endregion
    }

    public class ListParamProverka_Check_gen
    {
        #region Свойства

        public bool Isbinding
        {
            get;
            set;
        }

        public byte bNum { get; set; }
        public Boolean bg { get; set; }
        public Boolean cbC { get; set; }
        public string Col_1 { get; set; }
        public string Col_2 { get; set; }
        public string Col_3 { get; set; }
        public string Col_4 { get; set; }

        public double dCol_1 { get; set; }
        public double dCol_2 { get; set; }
        public double dCol_3 { get; set; }
        public double dCol_4 { get; set; }

        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }
        #endregion

        #region Конструкторы

        /// <summary>
        /// The numeric fields keep their default of zero here.
        /// </summary>
        public ListParamProverka_Check_gen( byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", string _Col_3 = " ", string _Col_4 = " " )
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            // Even row numbers set bg, so rows 2 and 4 get true while rows 1 and 3 get false.
            bg = ( bNum % 2 == 0 );
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }

        /// <summary>
        /// Unlike the string overload, Col_3 and Col_4 stay null, and dCol_3 and dCol_4 stay zero.
        /// </summary>
        public ListParamProverka_Check_gen(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ", double _dCol_1 = 0, double _dCol_2 = 0)
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            dCol_1 = _dCol_1;
            dCol_2 = _dCol_2;
        }

        #endregion
    }
}
