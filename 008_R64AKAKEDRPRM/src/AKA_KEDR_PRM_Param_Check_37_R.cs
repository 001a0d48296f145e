using System;
using System.Collections.Generic;
using System.Windows;

namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// Описание параметров проверки Check37
    /// </summary>
    public class AKA_KEDR_PRM_Param_Check_37_R : List<ListParamProverka_Check_37>
    {
        /// <summary>
        /// Список при привязке
        /// </summary>
        public Boolean Isbinding { get; set; }

        public AKA_KEDR_PRM_Param_Check_37_R()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Заполнить список
        /// </summary>
        /// <param name="CommandFreq"></param>
        /// <param name="maxel"></param>
        public void AddElements(Int32[] CommandFreq,Int32 maxel = 32)
        {
            // Rows are numbered from 1 and row i takes CommandFreq[i - 1]. A Byte counter is
            // enough because maxel never exceeds 255 here, and a larger maxel wraps the counter
            // to 0, which ends the loop.
            for (Byte i = 1; i != 0 && i <= maxel; i++)
            {
                // When CommandFreq is null or shorter than maxel, the missing rows get a single
                // space in place of the frequency. Example: with 16 frequencies and maxel 32, rows
                // ПА17 to ПА32 have no frequency.
                Add(CommandFreq != null && CommandFreq.Length > i - 1 ?
                    new ListParamProverka_Check_37(
                        i, String.Format("ПА{0}", i), true, CommandFreq[i - 1].ToString(), " ", " ") :
                    new ListParamProverka_Check_37(
                        i, String.Format("ПА{0}", i), true, " ", " ", " "));
            }
        }
    }

    /// <summary>
    /// Строка таблицы проверки Check37
    /// </summary>
    public class ListParamProverka_Check_37
    {
        /// <summary>
        /// Список при привязке
        /// </summary>
        public Boolean Isbinding { get; set; }

        /// <summary>
        /// Номер итерации
        /// </summary>
        public Byte bNum { get; set; }

        /// <summary>
        /// Выделить цветом
        /// </summary>
        public Boolean bg { get; set; }

        /// <summary>
        /// Признак выбора
        /// </summary>
        public Boolean cbC { get; set; }

        /// <summary>
        /// 1-я колонка таблицы
        /// </summary>
        public String Col_1 { get; set; }
        /// <summary>
        /// 2-я колонка таблицы
        /// </summary>
        public String Col_2 { get; set; }

        /// <summary>
        /// 3-я колонка таблицы
        /// </summary>
        public String Col_3 { get; set; }

        /// <summary>
        /// 4-я колонка таблицы
        /// </summary>
        public String Col_4 { get; set; }

        /// <summary>
        /// Признак того, что 1-я колонка таблицы недоступна для редактирования
        /// </summary>
        public Boolean boReadOnly_1 { get; set; }

        /// <summary>
        /// Признак того, что 2-я колонка таблицы недоступна для редактирования
        /// </summary>
        public Boolean boReadOnly_2 { get; set; }

        /// <summary>
        /// Признак того, что 3-я колонка таблицы недоступна для редактирования
        /// </summary>
        public Boolean boReadOnly_3 { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_bNum"></param>
        /// <param name="_Col_1"></param>
        /// <param name="_cbC"></param>
        /// <param name="_Col_2"></param>
        /// <param name="_Col_3"></param>
        /// <param name="_Col_4"></param>
        public ListParamProverka_Check_37(Byte _bNum, String _Col_1, Boolean _cbC = false, String _Col_2 = " ", String _Col_3 = " ", String _Col_4 = " ")
        {
            // New rows start with all three flagged columns read-only.
            Isbinding = false;
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;
            bNum = _bNum;
            // Even row numbers get the highlight, so rows alternate colour. Example: row 2 is
            // highlighted and row 3 is not.
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
