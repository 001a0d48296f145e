/*
 * Builds the fixed table of check-27 rows as a list of ListParamProverka_check_27 objects. The
 * constructor leaves Isbinding false, and AddElements appends 28 rows in a set order. It numbers
 * them from 1 with a byte counter, so each row's own constructor can derive its alternating
 * background flag from that number. Each row gets a group label, cbC set to true, a second text
 * and a range text, and its remaining columns keep their defaults.
 */
#region using
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using System.Security.Permissions;
using System.Collections.Generic;

using common;
using common_sp;
#endregion


namespace R64_ANKA_AVPA_PRM
{
    /// <summary>
    /// Being a List itself, the instance is the collection that AddElements fills, and rows are
    /// read back by index or enumeration like any list.
    /// </summary>
    public class ANKA_AVPA_PRM_Param_check_27_R : List<ListParamProverka_check_27>
    {

        /// <summary> Возможность ввода параметров  </summary>
        public bool Isbinding
        {
            set;
            get;
        }

        public ANKA_AVPA_PRM_Param_check_27_R()
        {
            // Set explicitly to false, matching each row's own default; nothing in this class
            // changes it afterwards.
            Isbinding = false;
        }

        /// <summary>
        /// Добавление параметров проверки 27
        /// </summary>
        public void AddElements(int[] CommandFreq, int maxel = 14)
        {
            // Numbering starts at 1 and the post-increment hands out 1, 2, 3 in call order, so the
            // 28 rows end at 28; a second call appends another 28 rows numbered again from 1,
            // since nothing clears the list first.
            byte i = 1;
            // The first group holds three rows; row 1 is odd, so its bg flag comes out false,
            // while row 2 gets true.
            Add(new ListParamProverka_check_27(i++, "УС.-Огр.", true, "1-3", ">3,0/<0,8" ));
            Add(new ListParamProverka_check_27(i++, "УС.-Огр.", true, "1-7", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "УС.-Огр.", true, "1-2", "0,5...0,8"));

            Add(new ListParamProverka_check_27(i++, "Ф3.12", true, "1-2", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Ф3.12", true, "1-3", "0,22...0,26"));

            Add(new ListParamProverka_check_27(i++, "Фвых1", true, "1-2(1-4)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых1", true, "1-3(1-5)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых2", true, "1-2(1-4)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых2", true, "1-3(1-5)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых3", true, "1-2(1-4)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых3", true, "1-3(1-5)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых4", true, "1-2(1-4)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых4", true, "1-3(1-5)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых5", true, "1-2(1-4)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых5", true, "1-3(1-5)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых6", true, "1-2(1-4)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых6", true, "1-3(1-5)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых7", true, "1-2(1-4)", "0,5...0,8"));
            Add(new ListParamProverka_check_27(i++, "Фвых7", true, "1-3(1-5)", "0,5...0,8"));

            Add(new ListParamProverka_check_27(i++, "Дискр.", true, "1-6", "3,0...4,5"));
            Add(new ListParamProverka_check_27(i++, "Дискр.", true, "1-2", "1,3...1,7"));
            // This row passes an empty string as its second text, unlike the single-space default
            // the row constructor uses for unset columns.
            Add(new ListParamProverka_check_27(i++, "Прибор БП, дел.", true, "", "20...40"));

            // The final six rows take numbers 23 to 28.
            Add(new ListParamProverka_check_27(i++, "ФВЧ", true, "3-4", "1,4"));
            Add(new ListParamProverka_check_27(i++, "ФВЧ", true, "1-5", "1,4"));
            Add(new ListParamProverka_check_27(i++, "ФНЧ", true, "1-5", "0,2...0,3"));
            Add(new ListParamProverka_check_27(i++, "Ф.ВХ", true, "5-3", "1,4"));
            Add(new ListParamProverka_check_27(i++, "Ф.ВХ", true, "1-4", "1,4"));
            Add(new ListParamProverka_check_27(i++, "Ф.ВХ", true, "1-2", ">1,3"));
        }

    }
}
