/*
 * Builds the fixed list of checks shown in the check list, in display order. The numbers given
 * with the items match the check numbers in the double-click handler's switch. For example, the
 * fourth item, input resistance of the receiver, pairs with case 9. Display order and check
 * numbers therefore differ.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using common_sp;
using DrvRetHF64;
using proc_func_const;


namespace R64_UPKC_PRM
{
    public class ListBoxItems_UPKC_PRM : List<ListBoxItemSP>
    {
        public ListBoxItems_UPKC_PRM()
        {
            // Number 0 is a real entry here, which is why the handlers use -1, not 0, to mean no
            // check.
            this.Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", 0, 0));
            this.Add(new ListBoxItemSP("Осмотр, проверка механической части", "no", 1, 0));
            this.Add(new ListBoxItemSP("Проверка сопротивления изоляции", "no", 2, 0));
            this.Add(new ListBoxItemSP("Измерение входного сопротивления приемника", "no", 9, 0));
            this.Add(new ListBoxItemSP("Проверка предупредительной и аварийной сигнализации", "no", 10, 0));
            this.Add(new ListBoxItemSP("Проверка прохождения команд и времени задержки на возврат", "no", 25, 0));
            this.Add(new ListBoxItemSP("Проверка чувствительности ПРМ", "no", 11, 0));
            this.Add(new ListBoxItemSP("Проверка работы в канале", "no", 15, 0));
            this.Add(new ListBoxItemSP("Проверка рабочей полосы частот", "no", 4, 0));
            this.Add(new ListBoxItemSP("Параметры команд", "no", 16, 0));
            this.Add(new ListBoxItemSP("Проверка времени антидребезга команд", "no", 36, 0));
        }
    }
}
