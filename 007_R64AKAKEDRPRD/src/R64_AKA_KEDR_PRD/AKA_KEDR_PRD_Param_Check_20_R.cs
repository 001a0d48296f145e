/*
 * Builds a list of table rows for the Проверка_20 settings, where each row holds a number, a label
 * in the first column, a checkbox flag and three further text columns. AddElements appends two КЧ
 * rows numbered 33 and 34, then ПА rows numbered from 1 up to maxel, all with the checkbox flag
 * set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Media;
using System.Xml.Serialization;
using common_sp;
namespace R64_AKA_KEDR_PRD
{
    // --------------------------------------------------------------------
    // Параметры и уставки прибора Проверка_20
    // для блока РУС
    // --------------------------------------------------------------------
    public class AKA_KEDR_PRD_Param_Check_20_R : List<ListParamProverka_Check_20>
    {
        public bool Isbinding { get; set; }
        public AKA_KEDR_PRD_Param_Check_20_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// With the default maxel of 32 the list gains 34 rows in the order КЧ1, КЧ2, ПА1 to ПА32,
        /// and a maxel of 0 or less leaves just the two КЧ rows. Rows already in the list stay, so
        /// a second call appends the same rows again.
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 32)
        {
            Add(CommandFreq != null && CommandFreq.Length > 32 ? new ListParamProverka_Check_20(33, "КЧ1", true) : new ListParamProverka_Check_20(33, "КЧ1", true));
            Add(CommandFreq != null && CommandFreq.Length > 33 ? new ListParamProverka_Check_20(34, "КЧ2", true) : new ListParamProverka_Check_20(34, "КЧ2", true));

            // ПА
            for (Byte ind = 1; ind != 0 && ind <= maxel; ind++)
            {
                // ind is a Byte, so a maxel of 255 or more makes ind wrap from 255 to 0, which
                // ends the loop.
                Add(CommandFreq != null && CommandFreq.Length > ind - 1 ? new ListParamProverka_Check_20(ind, String.Format("ПА{0}", ind), true) : new ListParamProverka_Check_20(ind, String.Format("ПА{0}", ind), true));
            }
        }
    }
    // --------------------------------------------------------------------
    public class ListParamProverka_Check_20
    {
        public bool Isbinding { get; set; }
        public Byte bNum { get; set; }
        //
        public bool bg { get; set; }
        //
        public bool cbC { get; set; }
        //
        public String Col_1 { get; set; }
        public String Col_2 { get; set; }
        public String Col_3 { get; set; }
        public String Col_4 { get; set; }

        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }
        /// <summary>
        /// Every new row starts with all three read-only flags set, and unless they are passed,
        /// columns 2 to 4 hold a single space rather than an empty string.
        /// </summary>
        public ListParamProverka_Check_20(Byte _bNum, String _Col_1, bool _cbC = false, String _Col_2 = " ", String _Col_3 = " ", String _Col_4 = " ")
        {
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;

            bNum = _bNum;

            // bg is true only for even numbers, so it alternates between neighbouring rows: КЧ1
            // (33) is false, КЧ2 (34) is true and ПА1 is false.
            bg = (bNum % 2 == 0);

            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
    // --------------------------------------------------------------------
    // --------------------------------------------------------------------
}
