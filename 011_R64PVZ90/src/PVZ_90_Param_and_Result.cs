/*
 * Holds every check item of the protocol as a list of ListParamProverka objects, seeds it with a
 * fixed set of numbered items, and writes it to or reads it back from an XML file. Init appends
 * the default items: the constructor calls it once, and Load calls it again right after Clear so
 * that a loaded file lands on a fresh default set. Save writes an Info element with the assembly
 * version and a PROVERKI element holding one PUNKT per item, each with five sections in a fixed
 * order. Load walks the file with a forward-only XmlTextReader, parses items only for files that
 * pass its version gate, and matches each PUNKT to an item by its N_P number. All numbers are
 * formatted and parsed with the invariant culture, so a file reads back the same under any system
 * locale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using OxyPlot;
using System.Globalization;
using proc_func_const;
using common_sp;
using R64_PVZ_90.Properties;

namespace R64_PVZ_90
{
    /// <summary>
    /// Items stay in the order Init adds them, and Load finds them by byNumberProv. A number can
    /// occur more than once (15 is used twice), so code here must not assume one item per number.
    /// </summary>
    public class PVZ_90_Param_and_Result : List<ListParamProverka>
    {//класс - все параметры и результаты проверки
        /// <summary>
        /// Holds the outcome of the last Load: false when the user declines an old file, otherwise
        /// the value Load returns.
        /// </summary>
        private bool boLoadGood;

        public uint byCountProv { get; set; }
        /// <summary>
        /// With the invariant culture, 0.5 is always written and parsed as "0.5" and never as
        /// "0,5", so a file saved under one locale loads under another.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
        // инициализация

        public PVZ_90_Param_and_Result()
        {//конструктор
            // The list starts out with Init's default items, so a fresh object already has every
            // entry before any Load.
            Init();

        }

        /// <summary>
        /// Appends the default items without clearing first, so a second call on a filled list
        /// would double every entry. Load therefore calls Clear before it calls Init.
        /// </summary>
        public void Init()
        {//метод инициализации Сборника результатов проверки в протоколе
            // The counter is used with post-increment below: the first use passes 15 and leaves
            // 16, and the second passes 16 and leaves 17.
            uint TECH_CONTUR = 15;// счетчик смысловой информации
            Add(new ListParamProverka(0, 21, 0));//1 Vt18 - Проверка чувствительности ПВЗ-90М от встроенного ГШ
            Add(new ListParamProverka(1, 12, 0));//2 Vt19 Определение метрологических параметров ПВЗ-90М, работающего от встроенного ГШ
            Add(new ListParamProverka(2, 3, 0));//3 30 Выводится заводской номер Шлейфа
            Add(new ListParamProverka(3, 20, 0));//4 31 Проверка энергопотребления
            // The +100 and +200 forms give entries that share the base entry's comment their own
            // numbers, here 103, and further down 104, 204, 108, 208, 133 and 233.
            Add(new ListParamProverka((3 + 100), 20, 0));//4 31 Проверка энергопотребления
            Add(new ListParamProverka(4, 20, 2));//5 32 Проверка интенсивности отсчетов ФЧ / Определение режима работы ФЧ
            Add(new ListParamProverka((4 + 100), 20, 2));//6 31 Проверка интенсивности отсчетов ФЧ  не нужно // 1.69
            Add(new ListParamProverka((4 + 200), 20, 2));//7 31 Проверка интенсивности отсчетов ФЧ  не нужно // 1.69
            Add(new ListParamProverka(5, 20, 0));//8 33 / 34 Оценка уровня качства фильтра обтюратора / Проверка электропроводимости ветви обтюратора
            Add(new ListParamProverka(6, 40, 0));//9 35 Проверка наличия восстановления рабочего режима Обт.  //ВЧ64 -30
            Add(new ListParamProverka(7, 2, 0));//10 36 Проверка углового положения обтюратора - не используется
            Add(new ListParamProverka(8, 4, 0));//11 37 Проверка запуска ВПТ , ВХТ, ВДТ
            Add(new ListParamProverka((8 + 100), 4, 0));//11 37 Проверка запуска ВПТ , ВХТ, ВДТ
            Add(new ListParamProverka((8 + 200), 4, 0));//11 37 Проверка запуска ВПТ , ВХТ, ВДТ
            Add(new ListParamProverka(9, 50, 2));//12 38 Проверка значения ФХ
            Add(new ListParamProverka(11, 8, 0));//  40 Определения заводского номера , использованного в РНТК
            Add(new ListParamProverka(13, 10, 0));// 44 Определения значениея U и I
            Add(new ListParamProverka(14, 15, 2));// 45 Опред Тохл БДКС
            // The number 15 is passed here and again by the first TECH_CONTUR++ below, so the list
            // holds two entries with 15. Load fills them in file order through its LoadedPunkts
            // check.
            Add(new ListParamProverka(15, 15, 2));// 46 Опред Tакт ПА
            // Параметры протокола ПВЗ-90М в соответстии SharedProtocol_definition_2023_04_17.xlsx
            Add(new ListParamProverka(28, 20, 2));// 59 Tакт ВОУ  == 45
            Add(new ListParamProverka(29, 10, 0));// 60 Время повтора ВОУ  == 46
            Add(new ListParamProverka(30, 20, 2));// 61 ZoX ФБ Detector -> Z0_OH == 47
            Add(new ListParamProverka(31, 20, 0));// 62 ZoX_calc -> Выводится в протокол в TekParam[32] == 48
            Add(new ListParamProverka(32, 20, 0));// 63 Zmax - > Выводится в протокол в TekParam[15] == 49
            Add(new ListParamProverka(33, 20, 0));// 64 Zmin -> Выводится в протокол в TekParam[20] == 50
            Add(new ListParamProverka((33 + 100), 20, 0));// 65 Температура, измеренная по термистору  (элемент 2.9.17->датчик ob_NTC) == 59
            Add(new ListParamProverka((33 + 200), 20, 0));// 66 Температура, измеренная по термодиоду (элемент 2.9.16->датчик ob_PN) == 58
            // Gets 15, the counter's starting value, because the increment happens after the value
            // is read.
            Add(new ListParamProverka((TECH_CONTUR++), 9, 0));// 67 Версия калибровочного файла - берется из компонента obZND_curr (элемент 2.3.4->RulSize) == 40
            // Gets 16, and the counter is left at 17.
            Add(new ListParamProverka((TECH_CONTUR++), 10, 0));// 68 Уровень угрозы - берется из компонента ob_Data (элемент 2.3.0->NA3_ModeBits) == 41
        }

        #region Сборки результатов режима проверки ПВЗ-90

        #region -Файл сборки результатов режима проверки ПВЗ-90М

        #region - Сохранение сборки результатов режима проверки ПВЗ-90М
        /// <summary>
        /// Returns true when the whole document is written. Any exception in the try block gives
        /// false and an error message instead.
        /// </summary>
        public bool Save(string xmlfile = "LAST.PVZ_90")
        {//метод сохранения сборки результатов проверки в файл
            // A name that contains what proc.GetFileName returns for the default name gets the
            // proc.GetMDD folder put in front of it. Any other name is used as the path it is.
            bool boOk = true;
            // xmlfile - полное имя файла, если не заш файл по умолчанию
            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.PVZ_90")) != -1)
                xmlfile = proc.GetMDD("\\ПО Пример\\Ретом ВЧ64\\") + xmlfile;

            try
            {
                // Opens the target path for writing in UTF-8. Every element written below goes
                // into this one file.
                XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8);
                // Indentation adds whitespace nodes between elements. Load's loops skip these
                // because they are not elements.
                writer.Formatting = Formatting.Indented;
                //Create the document
                writer.WriteStartDocument();
                // Load never checks this root name. It only looks for Info and PROVERKI elements
                // wherever they appear.
                writer.WriteStartElement("RETOM-HF64");
                // информация
                writer.WriteStartElement("Info");                
                // Round-trip form keeps the time zone kind. Load does not read this attribute.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // Load compares this version with 1.2.10 to decide whether the file's items are
                // parsed or the user is asked first.
                writer.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();// Info

                // количество пунктов проверки
                writer.WriteStartElement("PROVERKI");
                // Load only needs this to parse as a number of at least 1. It does not limit how
                // many PUNKT elements are read.
                writer.WriteAttributeString("COUNT_PUNKT", this.Count.ToString(Ci));

                // The sections inside each PUNKT must stay in this order (VAR_PARAM, GRAPH_PARAM,
                // GRAPH_POINTS_PARAM, GRAPH2_POINTS_PARAM, GRAPH3_POINTS_PARAM), because Load
                // reads them one after another in exactly that order.
                for (int uiCount_PUNKT = 0; uiCount_PUNKT < this.Count; uiCount_PUNKT++)
                {
                    // Becomes an XML comment node, which Load skips as a non-element.
                    writer.WriteComment("Данные " + uiCount_PUNKT.ToString(Ci) + " пункта");
                    writer.WriteStartElement("PUNKT");
                    // N is just the list index. Load parses it but throws the value away and
                    // matches items only by N_P.
                    writer.WriteAttributeString("N", uiCount_PUNKT.ToString(Ci));
                    ListParamProverka TekPunkt = this[uiCount_PUNKT];
                    // N_P carries the item's byNumberProv. Load uses it to pick which default item
                    // receives this PUNKT's data.
                    writer.WriteAttributeString("N_P", TekPunkt.byNumberProv.ToString(Ci));
                    // сборка результатов проверки
                    writer.WriteStartElement("VAR_PARAM");
                    // A null collection is written as "0". Load reads the Param children only when
                    // this count is above zero, so an empty section comes out as a self-closing
                    // element.
                    writer.WriteAttributeString("Count_Param", (TekPunkt.CollectionParam != null) ? TekPunkt.CollectionParam.Count.ToString(Ci) : "0");

                    if (TekPunkt.CollectionParam != null && TekPunkt.CollectionParam.Count > 0)
                    {//запись параметров
                        // Num_P is the position in the collection. Load hands it to InsertParam
                        // with the DATA string.
                        for (int uiNum_P = 0; uiNum_P < TekPunkt.CollectionParam.Count; uiNum_P++)
                        {
                            writer.WriteStartElement("Param");
                            writer.WriteAttributeString("Num_P", uiNum_P.ToString(Ci));
                            string TekString = TekPunkt.CollectionParam[uiNum_P];
                            // The string is stored as it is. XmlTextWriter escapes any markup
                            // characters in it, and the reader unescapes them on load.
                            writer.WriteAttributeString("DATA", TekString);
                            writer.WriteEndElement(); // param
                        }
                    }
                    writer.WriteEndElement(); // VAR_PARAM
                    // график

                    writer.WriteStartElement("GRAPH_PARAM");
                    // Same layout as VAR_PARAM. Load passes these entries to InsertGraph.
                    writer.WriteAttributeString("Count_Param", (TekPunkt.CollectionGraph != null) ? TekPunkt.CollectionGraph.Count.ToString(Ci) : "0");

                    if (TekPunkt.CollectionGraph != null && TekPunkt.CollectionGraph.Count > 0)
                    {//запись графика графика
                        for (int uiNum_P = 0; uiNum_P < TekPunkt.CollectionGraph.Count; uiNum_P++)
                        {
                            writer.WriteStartElement("Param");
                            writer.WriteAttributeString("Num_P", uiNum_P.ToString(Ci));
                            string TekString = TekPunkt.CollectionGraph[uiNum_P];
                            writer.WriteAttributeString("DATA", TekString);
                            writer.WriteEndElement(); // Param
                        }
                    }
                    writer.WriteEndElement(); // GRAPH_PARAM
                    // координаты точек графика 
                    writer.WriteStartElement("GRAPH_POINTS_PARAM");
                    // Point lists carry two numbers per entry, DATA_X and DATA_Y, instead of a
                    // single DATA string.
                    writer.WriteAttributeString("Count_Param", (TekPunkt.CollectionPoints != null) ? TekPunkt.CollectionPoints.Count.ToString(Ci) : "0");

                    if (TekPunkt.CollectionPoints != null && TekPunkt.CollectionPoints.Count > 0)
                    {//запись параметров
                        for (int uiNum_P = 0; uiNum_P < TekPunkt.CollectionPoints.Count; uiNum_P++)
                        {
                            writer.WriteStartElement("Param");
                            writer.WriteAttributeString("Num_P", uiNum_P.ToString(Ci));
                            Point TekPoint = TekPunkt.CollectionPoints[uiNum_P];
                            // Both coordinates use the invariant culture. On load a point is
                            // inserted only when both parse.
                            writer.WriteAttributeString("DATA_X", TekPoint.X.ToString(Ci));
                            writer.WriteAttributeString("DATA_Y", TekPoint.Y.ToString(Ci));
                            writer.WriteEndElement(); // param
                        }
                    }
                    writer.WriteEndElement(); // GRAPH_POINTS_PARAM

                    // координаты точек графика 2
                    writer.WriteStartElement("GRAPH2_POINTS_PARAM");
                    // Second point list with the same layout. Load sends its entries to
                    // InsertGraphPoint2.
                    writer.WriteAttributeString("Count_Param", (TekPunkt.CollectionPoints2 != null) ? TekPunkt.CollectionPoints2.Count.ToString(Ci) : "0");

                    if (TekPunkt.CollectionPoints2 != null && TekPunkt.CollectionPoints2.Count > 0)
                    {//запись параметров
                        for (int uiNum_P = 0; uiNum_P < TekPunkt.CollectionPoints2.Count; uiNum_P++)
                        {
                            writer.WriteStartElement("Param");
                            writer.WriteAttributeString("Num_P", uiNum_P.ToString(Ci));
                            Point TekPoint = TekPunkt.CollectionPoints2[uiNum_P];
                            writer.WriteAttributeString("DATA_X", TekPoint.X.ToString(Ci));
                            writer.WriteAttributeString("DATA_Y", TekPoint.Y.ToString(Ci));
                            writer.WriteEndElement(); // param
                        }
                    }
                    writer.WriteEndElement(); // GRAPH2_POINTS_PARAM

                    // координаты точек графика 3
                    writer.WriteStartElement("GRAPH3_POINTS_PARAM");
                    // Third point list with the same layout. Load sends its entries to
                    // InsertGraphPoint3.
                    writer.WriteAttributeString("Count_Param", (TekPunkt.CollectionPoints3 != null) ? TekPunkt.CollectionPoints3.Count.ToString(Ci) : "0");

                    if (TekPunkt.CollectionPoints3 != null && TekPunkt.CollectionPoints3.Count > 0)
                    {//запись параметров
                        for (int uiNum_P = 0; uiNum_P < TekPunkt.CollectionPoints3.Count; uiNum_P++)
                        {
                            writer.WriteStartElement("Param");
                            writer.WriteAttributeString("Num_P", uiNum_P.ToString(Ci));
                            Point TekPoint = TekPunkt.CollectionPoints3[uiNum_P];
                            writer.WriteAttributeString("DATA_X", TekPoint.X.ToString(Ci));
                            writer.WriteAttributeString("DATA_Y", TekPoint.Y.ToString(Ci));
                            writer.WriteEndElement(); // param
                        }
                    }
                    writer.WriteEndElement(); // GRAPH3_POINTS_PARAM

                    #region Сборка параметров записи режима Параметры РЭТОМ-ВЧ64

                    // Whatever this writes ends up inside the PUNKT after the five sections. Load
                    // steps over an element named Parametrs_RETOM at that place.
                    TekPunkt.WriteParametrs_RETOM(writer);

                    #endregion

                    // Closes the PUNKT that was opened for this item.
                    writer.WriteEndElement();// PUNKT

                }//проходим по количеству пунктов проверки

                writer.WriteEndElement();// PROVERKI
                writer.WriteEndElement(); // RETOM-HF64

                // Closes any elements still open before the stream is flushed and the file
                // released.
                writer.WriteEndDocument();
                writer.Flush();
                // Releases the file so it can be opened again, for example by Load.
                writer.Close();
            }
            catch
            {
                // Reached on any exception from opening, writing or closing the file.
                boOk = false;
                // The caller gets false as well as this message.
                proc.ShowError("Не удалось произвести запись данных ПВЗ-90М", "Ошибка записи");
            }
            return boOk;
        }//Save(string xmlfile = "LAST.PVZ_90")
        #endregion - конец Сохранение сборки результатов режима проверки ПВЗ-90М


        #region - Чтение сборки результатов режима проверки ПВЗ-90М

        public bool Load_()
        {
            return true;
        }

        /// <summary>
        /// Returns false only when the user declines an old file, or when a non-XML exception
        /// occurs on a name that is not the default one. An XmlException is shown but leaves the
        /// result true.
        /// </summary>
        public bool Load(string xmlfile = "LAST.PVZ_90")
        {//Загрузка сборки результатов режима проверки ПВЗ-90М
            // Set to false only by the general catch below.
            bool boOk = true;
            bool boSoob = false;//Для сообщения об ошибке чтения файла
            // xmlfile - полное имя файла, если не заш файл по умолчанию
            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.PVZ_90")) != -1)
                xmlfile = proc.GetMDD("\\ПО Пример\\Ретом ВЧ64\\") + xmlfile;
            try
            {
                // для сообщения о старых версиях файла
                var TekVersion = new Version();
                // Files whose Info version is below 1.2.10 need the user's consent before their
                // items are read. For example, 1.2.9 is below and 1.2.10 is not.
                var BordVersion = new Version(1, 2, 10);
                // Set once the user agrees to go on with an old file. It lets the PROVERKI block
                // run even though TekVersion is below BordVersion.
                bool boOldAccepted = false;

                // Reads the file forward only. Each section loop below depends on where the
                // previous loop left the reader.
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // With no resolver, external DTDs and entities named in the file are not fetched.
                reader.XmlResolver = null;
                // The outer scan reacts only to Info and PROVERKI elements. Every other node is
                // passed by until the end of the file.
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType != XmlNodeType.Element)
                    {//не элемент
                        continue;
                    }
                    // есть информация о программе
                    if (reader.Name == "Info")
                    {
                        // Null when the attribute is missing. In that case the Version constructor
                        // on the next line throws and the general catch handles it.
                        var tt = reader.GetAttribute("SoftwareVersion");
                        // Replaces the default Version(), which is 0.0. A file without Info keeps
                        // 0.0, so without consent its PROVERKI block is never parsed.
                        TekVersion = new Version(tt);
                        var aa = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                        // Asks only when the file's version string differs from the running one
                        // and is below 1.2.10. For example, a file at 1.2.9 read by 1.3.0 prompts.
                        // A file at 1.2.9 read by 1.2.9 does not prompt, and its items are then
                        // skipped because boOldAccepted stays false.
                        if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != tt && TekVersion < BordVersion)
                        {//старая версия
                            // A true result means the user declined. The reader is closed and Load
                            // returns false before any item is touched.
                            if (proc.OldFileDeclined())
                            {
                                reader.Close();
                                boLoadGood = false;
                                return false;
                            }
                            // Lets the old file's PROVERKI block be parsed further on.
                            boOldAccepted = true;
                        }

                    }

                    // Only files of version 1.2.10 or later, or older files the user agreed to go
                    // on loading, have their items parsed.
                    if ((TekVersion >= BordVersion || boOldAccepted) && reader.Name == "PROVERKI")
                    {//количество пунктов проверки
                        // Reused below for every number parsed from the file, so it only holds the
                        // most recent value.
                        ushort TekValue;
                        // A missing, non-numeric or zero COUNT_PUNKT leaves the current list as it
                        // is.
                        if (ushort.TryParse(reader.GetAttribute("COUNT_PUNKT"), NumberStyles.Integer, Ci, out TekValue) && TekValue >= 1)
                        {
                            // Clear followed by Init rebuilds the default set, so items missing
                            // from the file keep their default state and none of the old data
                            // stays behind.
                            this.Clear();
                            // заполняем всю структуру пустыми значениями
                            Init();
                            // пунктов проверки
                            UInt16 ui_N_P = 0;
                            // When true, the item loop reads the next node. When false, it looks
                            // again at the current node, which a section loop has already stopped
                            // on, namely the start of the next PUNKT.
                            bool boRead = true;
                            // Tracks the items already filled in this load, so that a repeated N_P
                            // goes to the next item with that number instead of overwriting the
                            // first.
                            List<ListParamProverka> LoadedPunkts = new List<ListParamProverka>();
                            //прочитываем пункты проверки
                            while (boRead ? reader.Read() : true)
                            {
                                // Item reading ends at the closing PROVERKI tag. The outer scan
                                // then carries on until the end of the file.
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PROVERKI")
                                {
                                    break;
                                }
                                if (reader.NodeType != XmlNodeType.Element)
                                {//не элемент
                                    continue;
                                }
                                // запись пункта проверки
                                if (reader.Name == "PUNKT")
                                {//распознали данные
                                    // The N value is parsed into TekValue and then overwritten at
                                    // once by N_P.
                                    ushort.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out TekValue);// номер записи
                                    // A PUNKT whose N_P is not an unsigned 16-bit number gets no
                                    // item.
                                    if (!ushort.TryParse(reader.GetAttribute("N_P"), NumberStyles.Integer, Ci, out TekValue))
                                        continue; // номер проверки
                                    // Kept in a separate variable because TekValue is reused by
                                    // every later parse.
                                    ui_N_P = TekValue;
                                    // прочитываем записанные параметры проведенной проверки 
                                    ListParamProverka TekPunkt = this.FirstOrDefault(t => t.byNumberProv == ui_N_P && !LoadedPunkts.Any(l => ReferenceEquals(l, t)));
                                    // Takes the first item with this number that is not yet in
                                    // LoadedPunkts. For example, the first N_P=15 fills Init's
                                    // entry at position 18 and the second fills the TECH_CONTUR
                                    // entry. A third finds none, so a new item with that number is
                                    // appended.
                                    if (TekPunkt == null)
                                    {
                                        TekPunkt = new ListParamProverka((uint)ui_N_P, 0, 0);
                                        Add(TekPunkt);
                                    }
                                    // Runs before any Insert call, so the data in the item comes
                                    // only from this PUNKT.
                                    TekPunkt.Clear();
                                    // Marks the item as taken, so it is skipped for any later
                                    // PUNKT with the same N_P.
                                    LoadedPunkts.Add(TekPunkt);
                                    // переменные для ч записанных параметров
                                    bool boVarParam = true, boGrafParam = true, boGrafPointParam = true, boGrafPointParam2 = true, boGrafPointParam3 = true;
                                    // Each section loop reads forward while its flag is true. Once
                                    // the flag is false it looks again at the current node without
                                    // advancing, which lets a loop finish on the node an inner
                                    // loop stopped at.
                                    while (boVarParam ? reader.Read() : true)
                                    {//прочитываем VAR_PARAM
                                        // A closing tag here is either the section just finished
                                        // or the end of the PUNKT. Either way this section is
                                        // done.
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType != XmlNodeType.Element)
                                            continue;
                                        // входим в переменные
                                        if (reader.Name == "VAR_PARAM")
                                        {
                                            string TekDataVarParam = reader.Name;
                                            // получить параметры узла
                                            if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out TekValue) && TekValue > 0)
                                            {//количество параметров не ноль
                                                // Прочитываем параметры в переменные
                                                while (reader.Read())
                                                {
                                                    // On the closing VAR_PARAM tag the flag drops, so
                                                    // the next pass sees that same end tag and leaves
                                                    // the loop.
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {
                                                        if (reader.Name == "VAR_PARAM")
                                                            boVarParam = false;
                                                        break;
                                                    }
                                                    if (reader.NodeType == XmlNodeType.Element)
                                                    {
                                                        // Any element other than Param ends the reading of
                                                        // this section.
                                                        if (reader.Name != "Param")
                                                            break;

                                                        // An entry whose Num_P does not parse is skipped,
                                                        // and the remaining entries still load.
                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out TekValue))
                                                        {
                                                            UInt16 ui_Num_P = TekValue;
                                                            string TekDATA = reader.GetAttribute("DATA");
                                                            // Stores the string at its saved position in the
                                                            // item.
                                                            TekPunkt.InsertParam(ui_Num_P, TekDATA);
                                                        }

                                                    }

                                                } //Прочитываем параметры в переменные
                                            }
                                            // не 0 параметров
                                            if (!reader.IsEmptyElement) continue;
                                        }//входим в переменные
                                        // Reaching a PUNKT start means this PUNKT had no further
                                        // sections. The reader already sits on the next item.
                                        if (reader.Name == "PUNKT")
                                        {//если попал в иное место - это
                                            // Stops every later section loop and the item loop
                                            // from reading ahead, so each of them looks at this
                                            // same PUNKT start and the next item is not skipped.
                                            boRead = boGrafParam = boGrafPointParam = boGrafPointParam2 = boGrafPointParam3 = false;
                                        }
                                        // Leaves the reader on the current node. This is the empty
                                        // section element, the section's end tag or the next
                                        // PUNKT.
                                        break;

                                    }//прочитываем VAR_PARAM
                                    // Same pattern as the VAR_PARAM loop, for GRAPH_PARAM entries.
                                    while (boGrafParam ? reader.Read() : true)
                                    {//прочитываем GRAPH_PARAM
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType != XmlNodeType.Element)
                                            continue;
                                        // входим в переменные
                                        if (reader.Name == "GRAPH_PARAM")
                                        {
                                            string TekDataGraphParam = reader.Name;
                                            // получить параметры узла
                                            if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out TekValue) && TekValue > 0)
                                            {//количество параметров не ноль
                                                // Прочитываем параметры в графике
                                                while (reader.Read())
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {
                                                        if (reader.Name == "GRAPH_PARAM")
                                                            boGrafParam = false;
                                                        // Reaching the end of the PUNKT inside the entries
                                                        // also stops the later section loops from reading.
                                                        if (reader.Name == "PUNKT")
                                                            boGrafParam = boGrafPointParam = boGrafPointParam2 = boGrafPointParam3 = false;
                                                        break;
                                                    }
                                                    if (reader.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (reader.Name != "Param")
                                                            break;

                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out TekValue))
                                                        {
                                                            UInt16 ui_Num_P = TekValue;
                                                            string TekDATA = reader.GetAttribute("DATA");
                                                            // Stores the graph string at its saved position.
                                                            TekPunkt.InsertGraph(ui_Num_P, TekDATA);
                                                        }

                                                    }

                                                } //Прочитываем параметры в графике

                                            }// не 0 параметров
                                            if (!reader.IsEmptyElement) continue;
                                        }//входим в графики
                                        if (reader.Name == "PUNKT")
                                        {//если попал в иное место - это
                                            boRead = boGrafParam = boGrafPointParam = boGrafPointParam2 = boGrafPointParam3 = false;
                                        }
                                        break;

                                    }//прочитываем GRAPH_PARAM
                                    // Same pattern, for the first point list.
                                    while (boGrafPointParam ? reader.Read() : true)
                                    {//прочитываем GRAPH_POINTS_PARAM
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType != XmlNodeType.Element)
                                            continue;
                                        // входим в переменные
                                        if (reader.Name == "GRAPH_POINTS_PARAM")
                                        {
                                            string TekDataGraphParam = reader.Name;
                                            // получить параметры узла
                                            if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out TekValue) && TekValue > 0)
                                            {//количество параметров не ноль
                                                // Прочитываем параметры в графике
                                                while (reader.Read())
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {
                                                        if (reader.Name == "GRAPH_POINTS_PARAM")
                                                            boGrafPointParam = false;
                                                        if (reader.Name == "PUNKT")
                                                            boGrafPointParam = boGrafPointParam2 = boGrafPointParam3 = false;
                                                        break;
                                                    }
                                                    if (reader.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (reader.Name != "Param")
                                                            break;

                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out TekValue))
                                                        {
                                                            UInt16 ui_Num_P = TekValue;
                                                            double ui_DATA_X;
                                                            // Num_P is parsed first. The point is stored only if
                                                            // both coordinates then parse.
                                                            if (proc.ReadDoubleTryParse(reader, "DATA_X", out ui_DATA_X))
                                                            {
                                                                double ui_DATA_Y;
                                                                if (proc.ReadDoubleTryParse(reader, "DATA_Y", out ui_DATA_Y))
                                                                {
                                                                    // Adds the point at its saved position in the first
                                                                    // point list.
                                                                    TekPunkt.InsertGraphPoint(ui_Num_P, ui_DATA_X, ui_DATA_Y);
                                                                }
                                                            }
                                                        }

                                                    }

                                                } //Прочитываем параметры в графике

                                            }// не 0 параметров
                                            if (!reader.IsEmptyElement) continue;
                                        }//входим в графики
                                        if (reader.Name == "PUNKT")
                                        {//если попал в иное место - это
                                            // Only the item loop is told not to read. The flags of
                                            // the later section loops stay as they are.
                                            boRead = false;
                                        }
                                        break;
                                    }//прочитываем GRAPH_POINTS_PARAM

                                    // Same pattern, for the second point list.
                                    while (boGrafPointParam2 ? reader.Read() : true)
                                    {//прочитываем GRAPH2_POINTS_PARAM
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType != XmlNodeType.Element)
                                            continue;
                                        // входим в переменные
                                        if (reader.Name == "GRAPH2_POINTS_PARAM")
                                        {
                                            string TekDataGraphParam = reader.Name;
                                            // получить параметры узла
                                            if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out TekValue) && TekValue > 0)
                                            {//количество параметров не ноль
                                                // Прочитываем параметры в графике
                                                while (reader.Read())
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {
                                                        if (reader.Name == "GRAPH2_POINTS_PARAM")
                                                            boGrafPointParam2 = false;
                                                        if (reader.Name == "PUNKT")
                                                            boGrafPointParam2 = boGrafPointParam3 = false;
                                                        break;
                                                    }
                                                    if (reader.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (reader.Name != "Param")
                                                            break;

                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out TekValue))
                                                        {
                                                            UInt16 ui_Num_P = TekValue;
                                                            double ui_DATA_X;
                                                            if (proc.ReadDoubleTryParse(reader, "DATA_X", out ui_DATA_X))
                                                            {
                                                                double ui_DATA_Y;
                                                                if (proc.ReadDoubleTryParse(reader, "DATA_Y", out ui_DATA_Y))
                                                                {
                                                                    // Adds the point to the second point list.
                                                                    TekPunkt.InsertGraphPoint2(ui_Num_P, ui_DATA_X, ui_DATA_Y);
                                                                }
                                                            }
                                                        }

                                                    }

                                                } //Прочитываем параметры в графике

                                            }// не 0 параметров
                                            if (!reader.IsEmptyElement) continue;
                                        }//входим в графики
                                        if (reader.Name == "PUNKT")
                                        {//если попал в иное место - это
                                            boRead = false;
                                        }
                                        break;
                                    }//прочитываем GRAPH2_POINTS_PARAM

                                    // Same pattern, for the third and last point list.
                                    while (boGrafPointParam3 ? reader.Read() : true)
                                    {//прочитываем GRAPH3_POINTS_PARAM
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType != XmlNodeType.Element)
                                            continue;
                                        // входим в переменные
                                        if (reader.Name == "GRAPH3_POINTS_PARAM")
                                        {
                                            string TekDataGraphParam = reader.Name;
                                            // получить параметры узла
                                            if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out TekValue) && TekValue > 0)
                                            {//количество параметров не ноль
                                                // Прочитываем параметры в графике
                                                while (reader.Read())
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {
                                                        if (reader.Name == "GRAPH3_POINTS_PARAM")
                                                            boGrafPointParam3 = false;
                                                        if (reader.Name == "PUNKT")
                                                            boGrafPointParam3 = false;
                                                        break;
                                                    }
                                                    if (reader.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (reader.Name != "Param")
                                                            break;

                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out TekValue))
                                                        {
                                                            UInt16 ui_Num_P = TekValue;
                                                            double ui_DATA_X;
                                                            if (proc.ReadDoubleTryParse(reader, "DATA_X", out ui_DATA_X))
                                                            {
                                                                double ui_DATA_Y;
                                                                if (proc.ReadDoubleTryParse(reader, "DATA_Y", out ui_DATA_Y))
                                                                {
                                                                    // Adds the point to the third point list.
                                                                    TekPunkt.InsertGraphPoint3(ui_Num_P, ui_DATA_X, ui_DATA_Y);
                                                                }
                                                            }
                                                        }

                                                    }

                                                } //Прочитываем параметры в графике

                                            }// не 0 параметров
                                            if (!reader.IsEmptyElement) continue;
                                        }//входим в графики
                                        if (reader.Name == "PUNKT")
                                        {//если попал в иное место - это
                                            boRead = false;
                                        }
                                        break;
                                    }//прочитываем GRAPH3_POINTS_PARAM

                                    // Moves on to the next node: a fresh read when boRead is true,
                                    // or the PUNKT the section loops stopped on when it is false.
                                    continue;
                                }// распознали данные
                                // An element with this name is stepped over, and boRead is set so
                                // reading moves forward again.
                                if (reader.Name == "Parametrs_RETOM")
                                {//узел с параметрами РЕТОМ-ВЧ64 пропускаем
                                    boRead = true;
                                    continue;
                                }
                                // Any other element name ends item reading for this PROVERKI
                                // block.
                                break;
                            }//прочитывание пунктов проверки

                        }
                    }// файл версии 1.2.10 и выше
                }
                // Reached only when no exception occurred. The paths with exceptions go to the
                // catch blocks below.
                reader.Close();
            }
            catch (System.Xml.XmlException e)
            {
                // Malformed XML is reported with the parser's message. Items filled before the
                // error keep their data.
                string strOshibka = string.Format("{0}", e.Message);
                proc.ShowError(strOshibka, "Ошибка");
            }
            catch (Exception ex)
            {
                // Failures on the default file, for example when it does not exist yet, show
                // nothing and keep the result true, so the list stays as it was.
                if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.PVZ_90")) == -1)
                {
                    // For any other file the error is shown and Load returns false.
                    proc.ShowError(string.Format("Ошибка чтения или отсутствует файл ({0})", ex.Message), "Не удалось произвести чтение данных протокола проверки ПВЗ-90М");
                    boOk = false;
                }
            }
            if (boSoob)// устанавливается при обнаружении терпимой ошибки
            {
                proc.ShowError("При чтении файла протокола произошла ошибка. Сообщите разработчикам об ошибке и передайте им файл",
                    "Ошибка чтения");
            }
            // успешное чтение - трфы
            boLoadGood = boOk;
            // The same value is stored in boLoadGood just before it is returned.
            return boOk;
        }//Load(string xmlfile = "LAST.PVZ_90")
        #endregion - конец Чтение сборки результатов режима проверки ПВЗ-90М
    }
    #endregion
    #endregion


}//namespace
