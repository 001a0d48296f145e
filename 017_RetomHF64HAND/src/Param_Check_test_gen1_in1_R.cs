/*
 * Builds a list of numbered row objects, each holding text and numeric column values, a checkbox
 * flag, read-only flags and a parity flag. AddElements fills a fixed number of rows labelled "ПА"
 * plus the row number, putting the matching CommandFreq entry into the second column where one
 * exists. AddElement appends a single row built from numeric values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RetomHF64_HAND {
    public class Param_Check_test_gen1_in1_R : List<ListParamProverka_Check_test_gen1_in1> {
        public bool Isbinding {
            get; set;
        }

        public Param_Check_test_gen1_in1_R() {
            Isbinding = false;
        }

        /// <summary>
        /// Rows are numbered from 1 up to maxel, and row i reads CommandFreq[i - 1] only when the
        /// array is long enough. For example, CommandFreq {50, 60} with maxel 3 gives rows with
        /// "50", "60" and " " in Col_2.
        /// </summary>
        public void AddElements( int[] CommandFreq, int maxel = 32 ) {
            for( byte i = 1; i <= maxel; i++ )
                Add( ( CommandFreq != null && CommandFreq.Length > ( i - 1 ) ) ? new ListParamProverka_Check_test_gen1_in1( i, "ПА" + i, true, CommandFreq[i - 1].ToString(), " ", " ", " " ) : new ListParamProverka_Check_test_gen1_in1( i, "ПА" + i, true, " ", " ", " ", " " ) );
        }

        public void AddElement( int count, string sU, string sF, double F, double U ) {
            byte k;
            // A negative count numbers the new row one past the current size, so a list of 4 rows
            // gets row 5.
            if( count < 0 )
                k = ( byte )( Count + 1 );
            else
                k = ( byte )count;
            // The double arguments select the second constructor: sU goes to Col_1, sF to Col_2, F
            // to dCol_1 and U to dCol_2.
            Add( new ListParamProverka_Check_test_gen1_in1( k, sU, true, sF, F, U ) );
        }
    }

    public class ListParamProverka_Check_test_gen1_in1 {
        public bool Isbinding {
            get; set;
        }

        public byte bNum {
            get;
            set;
        }

        public byte bGood {
            get;
            set;
        }

        public bool bg {
            get;
            set;
        }

        public bool cbC {
            get;
            set;
        }

        public string Col_1 {
            get;
            set;
        }

        public string Col_2 {
            get;
            set;
        }

        public string Col_3 {
            get;
            set;
        }

        public string Col_4 {
            get;
            set;
        }

        public string Col_5 {
            get;
            set;
        }

        public double dCol_1 {
            get;
            set;
        }

        public double dCol_2 {
            get;
            set;
        }

        public double dCol_3 {
            get;
            set;
        }

        public double dCol_4 {
            get;
            set;
        }

        public double dCol_5 {
            get;
            set;
        }

        public bool boReadOnly_1 {
            get;
            set;
        }

        public bool boReadOnly_2 {
            get;
            set;
        }

        public bool boReadOnly_3 {
            get;
            set;
        }

        /// <summary>
        /// Every numeric column starts at Double.MinValue and every read-only flag starts true,
        /// while the text columns come from the arguments.
        /// </summary>
        public ListParamProverka_Check_test_gen1_in1(byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ",
            string _Col_3 = " ", string _Col_4 = " ", string _Col_5 = " "
            ) {

            dCol_5 = dCol_4 = dCol_3 = dCol_2 = dCol_1 = Double.MinValue;
            bGood = 0;
            Isbinding = false;

            boReadOnly_3 =
            boReadOnly_2 =
            boReadOnly_1 = true;
            bNum = _bNum;
            // bg is true for even row numbers, so row 2 gives true and row 3 gives false.
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
            Col_5 = _Col_5;

        }



        /// <summary>
        /// Applies the same defaults as the text constructor, then stores the two doubles in dCol_1
        /// and dCol_2 and sets Col_3 to Col_5 to "---".
        /// </summary>
        public ListParamProverka_Check_test_gen1_in1( byte _bNum, string _Col_1, bool _cbC = false, string _Col_2 = " ",
            double _dCol_1 = 0, double _dCol_2 = 0) {


            dCol_5 = dCol_4 = dCol_3 = dCol_2 = dCol_1 = Double.MinValue;
            bGood = 0;
            Isbinding = false;

            boReadOnly_3 =
            boReadOnly_2 =
            boReadOnly_1 = true;
            bNum = _bNum;
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            dCol_1 = _dCol_1;
            dCol_2 = _dCol_2;
            Col_5 = Col_4 = Col_3 = "---";
        }

    }
}
