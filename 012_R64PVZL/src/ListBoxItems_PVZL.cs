/*
 * Builds the fixed list of checks that the check list box shows, in display order. Each entry
 * holds a caption, the string "no", a short number and a zero byte. The short numbers are not in
 * ascending order (4 comes before 3, 20 before 6), and they match the case labels in
 * PVZL_SPEC_PROG's double-click switch.
 */
using System.Collections.Generic;
using common_sp;

namespace R64_PVZL
{
  public class ListBoxItems_PVZL : List<ListBoxItemSP>
  {
    /// <summary>
    /// The order of the Add calls is the display order, so a list index differs from the entry's
    /// short number. For example, index 3 carries 4 and index 4 carries 3.
    /// </summary>
    public ListBoxItems_PVZL()
    {
      Add(new ListBoxItemSP("Файл, предприятие, объект, присоединение", "no", (short)0, (byte)0));
      Add(new ListBoxItemSP("Внешние и внутренний осмотр, проверка монтажа, положение режимных перемычек", "no", (short)1, (byte)0));
      Add(new ListBoxItemSP("Проверка изоляции поста", "no", (short)2, (byte)0));
      Add(new ListBoxItemSP("Проверка частоты настройки ЛФ", "no", (short)4, (byte)0));
      Add(new ListBoxItemSP("Проверка выходных напряжений блоков питания ПП и ПК", "no", (short)3, (byte)0));
      Add(new ListBoxItemSP("Проверка частоты передатчика", "no", (short)20, (byte)0));
      Add(new ListBoxItemSP("Выходная мощность передатчика", "no", (short)6, (byte)0));
      Add(new ListBoxItemSP("Проверка характеристики фильтра приемника", "no", (short)26, (byte)0));
      Add(new ListBoxItemSP("Проверка характеристики чувствительности и вх.сопротивления приемника", "no", (short)27, (byte)0));
      Add(new ListBoxItemSP("Проверка характеристики манипуляции", "no", (short)14, (byte)0));
      Add(new ListBoxItemSP("Проверка затухания ВЧ кабеля и фильтра присоединения", "no", (short)31, (byte)0));
      Add(new ListBoxItemSP("Проверка Zвх ВЧ кабеля", "no", (short)32, (byte)0));
      Add(new ListBoxItemSP("Проверка затухания ВЧ канала", "no", (short)33, (byte)0));
    }
  }
}
