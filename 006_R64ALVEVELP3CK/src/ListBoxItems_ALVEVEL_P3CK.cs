/*
 * Builds the fixed, ordered list of checks that the check list box shows, one ListBoxItemSP per
 * check with its caption, the text "no" and a hex code. The control in
 * Spec_Prog_ALVEVEL_P3CK.xaml.cs casts the list box's ItemsSource to this type and reads each
 * entry's byCommand through GetNumberProwerka. That code picks both the HTML template and the
 * check window to open, so the order of Add calls only sets the list position.
 */
#region

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DrvRetHF64;
using common_sp;

#endregion

namespace R64_ALVEVEL_P3CK
{
    #region ListBoxItems_ALVEVEL_P3CK : ListBoxItemSP[]

    public class ListBoxItems_ALVEVEL_P3CK : List<ListBoxItemSP>
    {
        /// <summary>
        ///     Конструктор
        /// </summary>
        public ListBoxItems_ALVEVEL_P3CK()
        {
            Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", 0x00, 0));
            Add(new ListBoxItemSP("Осмотр, проверка механической части", "no", 0x01, 0));
            Add(new ListBoxItemSP("Проверка сопротивления изоляции приемопередатчика", "no", 0x02, 0));
            // These numbers are written in hex. 0xE6 is 230, 0x30 is 48, 0x24 is 36, 0x25 is 37,
            // 0x0009 is 9 and 0x000B is 11. 0xE6 opens check_21 (output power).
            Add(new ListBoxItemSP("Проверка выходной мощности приемопередатчика", "no", 0xE6, 0));
            Add(new ListBoxItemSP("Измерение входного сопротивления приемопередатчика", "no", 0x0009, 0));
            Add(new ListBoxItemSP("Проверка чувствительности приемопередатчика", "no", 0x000B, 0));
            Add(new ListBoxItemSP("Проверка напряжения включения команд", "no", 0x30, 0));
            Add(new ListBoxItemSP("Проверка времени антидребезга команд", "no", 0x24, 0));
            Add(new ListBoxItemSP("Проверка времени задержки на возврат команд", "no", 0x25, 0));
            // 0x0010 (16) and 0x0012 (18) are matched in the control's double-click switch to
            // check_17 and check_19.
            Add(new ListBoxItemSP("Проверка времени с момента запуска передатчика до замыкания соответствующей выходной цепи приемника", "no", 0x0010, 0));
            Add(new ListBoxItemSP("Проверка времени прохождения команд", "no", 0x0012, 0));
        }
    }

    #endregion
}
