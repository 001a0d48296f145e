using System;
using System.Collections.Generic;

namespace R64_ANKA_AVPA_PRD
{
    /// <summary>
    /// Класс массива списка выбора режимов проверки устройства преобразования  для АВПА
    /// </summary>
    public class ANKA_AVPA_PRD_Param_Check_20_R : List<ListParamProverka_Check_20>
    {
        /// <summary>
        /// Свойство, указывающее, идет ли привязка обратно в списки, если да, то выборка в ком.блоке не работает
        /// </summary>
        public bool Isbinding { get; set; }

        /// <summary>
        /// Isbinding starts false, so selection in the combo box works until binding begins.
        /// </summary>
        public ANKA_AVPA_PRD_Param_Check_20_R()
            : base()
        {
            Isbinding = false;
        }

        /// <summary>
        /// Метод добавления команды с частотами в список проверки
        /// </summary>
        /// <param name="CommandFreq">Массив команд с частотами</param>
        public void AddElements(Int32[] CommandFreq, int maxel = 18)
        {
            // The counter is a byte, so it stops below 255 before it can wrap to 0 when maxel is
            // 255 or more.
            for (byte bc = 0; bc <= maxel && bc < byte.MaxValue; bc++)
            {
                // Only slots 2 to 16 become rows, and only those the array holds. With a
                // 10-element array the last row is slot 9; the skip of 17 and 18 matters only when
                // maxel is raised above 18.
                if (CommandFreq.Length > bc && bc != 0 && bc != 1 && bc != 17 && bc != 18)
                    if (bc == 16)
                        this.Add(new ListParamProverka_Check_20((byte)(bc + 1), String.Format("{0} ({1}Гц)", "к ", CommandFreq[bc]), true, " ", " ", " "));
                    else
                        this.Add(new ListParamProverka_Check_20((byte)(bc + 1), String.Format("{0} ({1}Гц)", bc - 1, CommandFreq[bc]), true, " ", " ", " "));
            }
        }
    }

    /// <summary>
    /// Класс для формирования списка выбора режимов проверки устройства преобразования для ТИ
    /// </summary>
    public class ListParamProverka_Check_20
    {
        /// <summary>
        /// Свойство, указывающее, идет ли привязка обратно в списки, если да, то выборка в ком.блоке не работает
        /// </summary>
        public bool Isbinding { get; set; }

        public byte bNum { get; set; }
        public bool bg { get; set; }
        public bool cbC { get; set; }
        public string Col_1 { get; set; }
        public string Col_2 { get; set; }
        public string Col_3 { get; set; }
        public string Col_4 { get; set; }

        /// <summary>
        /// Свойство - Активность элементов в строке
        /// </summary>
        public bool boReadOnly_1 { get; set; }
        public bool boReadOnly_2 { get; set; }
        public bool boReadOnly_3 { get; set; }


        public ListParamProverka_Check_20(byte _bNum, String _Col_1,
                                bool _cbC = false,
                                String _Col_2 = " ",
                                String _Col_3 = " ",
                                String _Col_4 = " ")
        {
            Isbinding = false;
            // Rows start with their extra columns read-only.
            boReadOnly_1 = boReadOnly_2 = boReadOnly_3 = true;

            bNum = _bNum;
            // Shading follows the stored number, so consecutive rows alternate. Slot 2 gets bNum 3
            // and no shading, slot 3 gets bNum 4 and shading.
            bg = (bNum % 2 == 0);
            Col_1 = _Col_1;
            cbC = _cbC;
            Col_2 = _Col_2;
            Col_3 = _Col_3;
            Col_4 = _Col_4;
        }
    }
}
