/*
 * Keeps a list of check items and moves them to and from an XML result file. The constructor fills
 * the list with a fixed default set through Init. Save writes every item in list order under
 * PROVERKI. Load resets the list to the defaults and then fills items matched by number from the
 * file. Each item is stored as three sections in fixed order (VAR_PARAM, GRAPH_PARAM,
 * GRAPH_POINTS_PARAM), then whatever WriteParametrs_RETOM writes, and Load reads the sections back
 * in that same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;
using common_sp;
using proc_func_const;
using R64_PVZL.Properties;
namespace R64_PVZL {
  /// <summary>
  /// The items are the list itself: Save walks it by index, and Load appends an item whenever the
  /// file holds a number that has no free default item left.
  /// </summary>
  public class PVZL_Param_and_Result : List<ListParamProverka> {
    // Флаг для загрузки
    Boolean boLoadGood;
    public uint byCountProv { get; set; }

    /// <summary>
    /// Invariant culture for every number written and for the integer attributes parsed, so the
    /// file does not depend on the system's decimal separator; for example 0.5 is written as "0.5",
    /// never "0,5".
    /// </summary>
    readonly System.Globalization.CultureInfo Ci =
        System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// A new object therefore starts with the 24 default items from Init.
    /// </summary>
    public PVZL_Param_and_Result() {
      Init();
    }

    #region Загрузка - сохранение

    /// <summary>
    /// Заполняет коллекцию значениями номеров и размера - значимость
    /// </summary>
    public void Init() { 
        // Item numbers starting at 15 are assigned in order to the last two items. The value 15 is
        // also listed explicitly above, so two items share number 15, and Load fills them in the
        // order their blocks appear in the file.
        uint PunktNumb = 15;
        // Init adds without clearing, so calling it on a filled list would append a second default
        // set; Load calls Clear before Init for this reason. Load creates its own items with the
        // N_P value as the first argument and finds existing ones by byNumberProv, so the first
        // argument here is the number that file entries are matched against.
        Add(new ListParamProverka(0, 21, 0)); // 0 - панель 1
        Add(new ListParamProverka(1, 12, 0)); // 0 - панель 1
        Add(new ListParamProverka(2, 03, 0)); // 0 - панель 1
        Add(new ListParamProverka(3, 20, 0)); // 0 - панель 1
        Add(new ListParamProverka(4, 20, 2));
        Add(new ListParamProverka(26, 20, 2));
        Add(new ListParamProverka(27, 20, 2));
        Add(new ListParamProverka(104, 20, 2));
        Add(new ListParamProverka(204, 20, 2));
        Add(new ListParamProverka(20, 20, 0)); // 0 - панель 1
        Add(new ListParamProverka(5, 20, 0)); // 0 - панель 1
        Add(new ListParamProverka(6, 40, 0)); // 0 - панель 1
        Add(new ListParamProverka(9, 40, 2)); // НУЛЕЙ
        Add(new ListParamProverka(11, 8, 0)); // ЗАПУСК
        Add(new ListParamProverka(13, 10, 0)); // 0 - панель 1
        Add(new ListParamProverka(14, 15, 2));
        Add(new ListParamProverka(15, 15, 2));
        Add(new ListParamProverka(31, 20, 0)); // 0 - панель 1
        Add(new ListParamProverka(32, 20, 0)); // 0 - панель 1
        Add(new ListParamProverka(33, 20, 0)); // 0 - панель 1
        Add(new ListParamProverka(133, 20, 0));
        Add(new ListParamProverka(233, 20, 0));
        Add(new ListParamProverka(PunktNumb++, 9, 0));
        Add(new ListParamProverka(PunktNumb++, 10, 0));

    }


    /// <summary>
    /// Сохранение данных результата измерения в файл
    /// </summary>
    public Boolean Save(string xmlfile = "LAST.PVZL") {
      Boolean boState = true;
      if ((xmlfile != null) &&
          (xmlfile.IndexOf(proc.GetFileName("LAST.PVZL")) != -1))
        xmlfile = proc.GetMDD("\\ПримерСофт\\Ретом ВЧ64\\") + xmlfile;
      // Any exception while writing, such as an unwritable path, is caught here: an error message
      // is shown and false is returned.
      try {
        XmlTextWriter xtwResult = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
        xtwResult.Formatting = Formatting.Indented;
        xtwResult.WriteStartDocument();
        xtwResult.WriteStartElement("RETOM-HF64");
        xtwResult.WriteStartElement("Info");
        xtwResult.WriteAttributeString("DateTime",
          XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
        xtwResult.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.
           GetExecutingAssembly().GetName().Version.ToString());
        xtwResult.WriteEndElement();//Info

        xtwResult.WriteStartElement("PROVERKI");
        // Load only checks that COUNT_PUNKT parses as at least 1; it then reads PUNKT elements
        // until the PROVERKI end tag instead of counting them.
        xtwResult.WriteAttributeString("COUNT_PUNKT", this.Count.ToString(Ci));

        for (Int32 i_p = 0; i_p < this.Count; i_p++) {
          ListParamProverka ListParamStr = this[i_p];
          // Сохранение характеристик "Поддиапазона измерения"
          xtwResult.WriteComment("Данные " + i_p.ToString(Ci) + " пункта");
          xtwResult.WriteStartElement("PUNKT");
          // N is the position in this list and N_P is the item's number. Load uses only N_P, so
          // two items with the same number are told apart by their order in the file.
          xtwResult.WriteAttributeString("N", i_p.ToString(Ci));
          xtwResult.WriteAttributeString("N_P", ListParamStr.byNumberProv.ToString(Ci));

          xtwResult.WriteStartElement("VAR_PARAM"); //Переменные параметры
          // Each section is written even when its collection is null or empty, with Count_Param 0
          // and no children; the element then closes in self-closing form, which the
          // IsEmptyElement checks in Load's first two section loops rely on.
          xtwResult.WriteAttributeString("Count_Param", ListParamStr.
                        CollectionParam != null ?
                        ListParamStr.CollectionParam.Count.ToString(Ci) : "0");
          if ((ListParamStr.CollectionParam != null) &&
            (ListParamStr.CollectionParam.Count > 0)) {
            for (Int32 ii_p = 0; ii_p < ListParamStr.CollectionParam.Count; ii_p++) {
              xtwResult.WriteStartElement("Param");
              // Num_P is the position within the collection, and Load passes it back as the index
              // argument of InsertParam.
              xtwResult.WriteAttributeString("Num_P", ii_p.ToString(Ci));
              String strParamN = ListParamStr.CollectionParam[ii_p];
              xtwResult.WriteAttributeString("DATA", strParamN);
              xtwResult.WriteEndElement(); //DATA
            } //for ii_p
          }// var_param

          xtwResult.WriteEndElement(); //-->11.var_param
          xtwResult.WriteStartElement("GRAPH_PARAM"); //Параметры графиков
          xtwResult.WriteAttributeString("Count_Param", ListParamStr.
                        CollectionGraph != null ?
                        ListParamStr.CollectionGraph.Count.ToString(Ci) : "0");
          if ((ListParamStr.CollectionGraph != null) &&
            (ListParamStr.CollectionGraph.Count > 0)) {
            for (Int32 ii_g = 0; ii_g < ListParamStr.CollectionGraph.Count; ii_g++) {
              xtwResult.WriteStartElement("Param");
              xtwResult.WriteAttributeString("Num_P", ii_g.ToString(Ci));
              String strParamN = ListParamStr.CollectionGraph[ii_g];
              xtwResult.WriteAttributeString("DATA", strParamN);
              xtwResult.WriteEndElement();
            } // for ii_g
          }// graph_param

          xtwResult.WriteEndElement(); // ------>
          xtwResult.WriteStartElement("GRAPH_POINTS_PARAM"); //Переменные точки графиков
          xtwResult.WriteAttributeString("Count_Param", ListParamStr.
                        CollectionPoints != null ?
                        ListParamStr.CollectionPoints.Count.ToString(Ci) : "0");
          if ((ListParamStr.CollectionPoints != null) &&
            (ListParamStr.CollectionPoints.Count > 0)) {
            for (Int32 ii_gp = 0; ii_gp < ListParamStr.CollectionPoints.Count; ii_gp++) {
              xtwResult.WriteStartElement("Param");
              xtwResult.WriteAttributeString("Num_P", ii_gp.ToString(Ci));
              Point strParamN = ListParamStr.CollectionPoints[ii_gp];
              // Coordinates use invariant formatting, so X = 1.5 is written as DATA_X="1.5" under
              // any system culture.
              xtwResult.WriteAttributeString("DATA_X", strParamN.X.ToString(Ci));
              xtwResult.WriteAttributeString("DATA_Y", strParamN.Y.ToString(Ci));
              xtwResult.WriteEndElement();
            } //for ii_gp
          }// GRAPH_POINTS_PARAM

          xtwResult.WriteEndElement(); //Закрывающий тэг GRAPH_POINTS_PARAM
          // The item's own data comes after the three sections and inside PUNKT; Load reads the
          // sections first and skips an element named Parametrs_RETOM when it meets one between
          // items.
          ListParamStr.WriteParametrs_RETOM(xtwResult);
          xtwResult.WriteEndElement(); //PUNKT --> Весь пункт
        } // for i_p
        xtwResult.WriteEndElement(); //PROVERKI
        xtwResult.WriteEndElement();   // RETOM-HF64
        xtwResult.WriteEndDocument();  //Конец всего документа
        xtwResult.Flush();             //Сброс
        xtwResult.Close();             //Закрыть процесс записи
      } catch {
        boState = false;
        proc.ShowError("Не удалось произвести запись данных ПВЗ-90М", "Ошибка записи");
      }
      return boState;
    }// Запись процесса
    public Boolean  Load_() {
      return true;
    }
    /// <summary>
    /// Returns false only when an old file is declined, or when a non-XML exception occurs for a
    /// file other than the default last file. A COUNT_PUNKT below 1 also returns true without
    /// touching the list.
    /// </summary>
    public Boolean Load(string xmlfile = "LAST.PVZL") {
      Boolean boState = true;
      Boolean boThrow = false; // Показ ошибки. Если ошибка будет
      // Позиционирование файла, если была замена и не был найден 
      if ((xmlfile != null) &&
        (xmlfile.IndexOf(proc.GetFileName("LAST.PVZL")) != -1))
        xmlfile = proc.GetMDD("\\ПримерСофт\\Ретом ВЧ64\\") + xmlfile;
      try {
        UInt16 ui;
        Version hardVer = new Version();
        Version dataVer = new Version(1, 2, 10); // с этой версии включительно все коректно
        Boolean boOldAccepted = false;

        XmlTextReader xtrReaderProverkas = new XmlTextReader(xmlfile);
        // With no resolver, external DTDs or entities referenced by the file are not fetched while
        // reading.
        xtrReaderProverkas.XmlResolver = null;
        // The scan covers the whole file, and Info and PROVERKI are handled wherever they appear.
        // Info must come before PROVERKI for its version to count.
        while (xtrReaderProverkas.EOF != true) {
          xtrReaderProverkas.Read();

          if (xtrReaderProverkas.NodeType == XmlNodeType.Element) {
            if (xtrReaderProverkas.Name == "Info") {
              String strReadInfVer = xtrReaderProverkas.GetAttribute("SoftwareVersion");
              // A missing or malformed SoftwareVersion makes the Version constructor throw, which
              // ends in the general catch below.
              hardVer = new Version(strReadInfVer);
              Version fileVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
              // Если версия не равна и она ниже минимально допустимое значение, то выдать сообщение об ошибке
              if ((System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != strReadInfVer) &&
                (hardVer < dataVer)) {
                if (proc.OldFileDeclined(false)) {
                  xtrReaderProverkas.Close();
                  return boLoadGood = boState = false;
                }
                boOldAccepted = true;
              }
            }

            // PROVERKI is read only when the file version is not below dataVer, or when loading
            // an older file was confirmed. If Info is
            // missing, hardVer stays 0.0, which is below 1.2.10, so nothing is loaded and the
            // method still returns true.
            if (((!(hardVer < dataVer)) || boOldAccepted) &&
  (xtrReaderProverkas.Name == "PROVERKI")) {
              // A COUNT_PUNKT that is missing, not a number, or 0 skips the whole block and leaves
              // the current items as they were.
              if (UInt16.TryParse(xtrReaderProverkas.GetAttribute("COUNT_PUNKT"),
                NumberStyles.Integer, Ci, out ui) &&
                (ui >= 1)) {
                // Resetting to the defaults first means items absent from the file keep their
                // default state, and items appended by an earlier Load are dropped.
                this.Clear();
                this.Init();  // ДЛЯ УВЕЛИЧЕНИЯ структуры загрузки
                UInt16 ui_N_P = 0;
                // These are the items already filled during this load, and matching excludes them,
                // so repeated numbers go to successive items. Example: the first PUNKT with N_P 15
                // fills the item added as (15, 15, 2); the second fills the (15, 9, 0) item; a
                // third finds none and is appended as a new (15, 0, 0) item.
                List<ListParamProverka> loadedPunkts = new List<ListParamProverka>();
                // When a section loop has already stopped on the next PUNKT start tag, it sets
                // boReadNext to false. This loop then handles that node instead of reading past it
                // and losing the item.
                Boolean boReadNext = true;
                while (!boReadNext ||
                      xtrReaderProverkas.Read()) {
                  boReadNext = true;
                  if ((xtrReaderProverkas.NodeType == XmlNodeType.EndElement) &&
                       (xtrReaderProverkas.Name == "PROVERKI"))
                    // Закончен процесс чтения данных
                    break;

                  if (xtrReaderProverkas.NodeType != XmlNodeType.Element)
                    continue;

                  if (xtrReaderProverkas.Name == "Parametrs_RETOM") {
                    boReadNext = true;
                    continue;
                  }

                  // Any other element at this level ends the block. For example, if N_P below
                  // fails to parse, that item's VAR_PARAM arrives here and no later items are
                  // read.
                  if (xtrReaderProverkas.Name != "PUNKT")
                    break;

                  UInt16.TryParse(xtrReaderProverkas.GetAttribute("N"), NumberStyles.Integer, Ci, out ui);
                  if (!UInt16.TryParse(xtrReaderProverkas.GetAttribute("N_P"),
                         NumberStyles.Integer, Ci, out ui))
                    continue;

                  ui_N_P = ui;
                  ListParamProverka ListPunkt = this.FirstOrDefault(t => t.byNumberProv == ui_N_P &&
                    !loadedPunkts.Any(l => ReferenceEquals(l, t)));
                  if (ListPunkt == null) {
                    ListPunkt = new ListParamProverka(ui_N_P, 0, 0);
                    this.Add(ListPunkt);
                  }
                  loadedPunkts.Add(ListPunkt);
                  ListPunkt.Clear();
                  #region Чтение каждого пункта
                  Boolean boReadParamVar = true;
                  Boolean boReadGraph = true;
                  Boolean boReadPointGraph = true;

                  #region Чтение параметров переменного длины. Если есть
                  // Reads forward to the VAR_PARAM start tag, skipping whitespace and comments,
                  // and stops at the first end tag. A PUNKT start tag here means this item has no
                  // sections, so all later loops are told not to read further.
                  while ((!boReadParamVar || xtrReaderProverkas.Read()) &&
                         (xtrReaderProverkas.NodeType != XmlNodeType.EndElement)) {
                    if (xtrReaderProverkas.NodeType != XmlNodeType.Element)
                      continue;

                    if (xtrReaderProverkas.Name != "VAR_PARAM") {
                      if (xtrReaderProverkas.Name == "PUNKT")
                        boReadNext = boReadGraph = boReadPointGraph = false;
                      break;
                    }
                    // A self-closing VAR_PARAM has no end tag to wait for, so the graph loop can
                    // read straight on.
                    if (xtrReaderProverkas.IsEmptyElement)
                      break;
                    //Считать количество параметров.
                    if (UInt16.TryParse(xtrReaderProverkas.GetAttribute("Count_Param"),
                      NumberStyles.Integer, Ci, out ui) && (ui > 0)) {
                      // Reads Param children until the VAR_PARAM end tag. Setting boReadParamVar
                      // false makes the enclosing loop test that end tag again instead of reading,
                      // which ends it without consuming the next section's start tag.
                      while (xtrReaderProverkas.Read()) {
                        if (xtrReaderProverkas.NodeType == XmlNodeType.EndElement) {
                          if (xtrReaderProverkas.Name == "VAR_PARAM")
                            // Перестать читать
                            boReadParamVar = false;
                          break;
                        }
                        if (xtrReaderProverkas.NodeType == XmlNodeType.Element) {
                          if (xtrReaderProverkas.Name != "Param") break;
                          // Чтение данных
                          if (UInt16.TryParse(xtrReaderProverkas.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ui)) {
                            UInt16 ui_Namb_Param = ui;
                            String strNameParam = xtrReaderProverkas.GetAttribute("DATA");
                            ListPunkt.InsertParam(ui_Namb_Param, strNameParam);
                          } // if
                        }// NodeType = xmlNodeType.Element
                      }// while по параметрам переменной длины
                    } // ui.try convertr
                  } //VAR_PARAM
                  #endregion

                  #region Чтение параметров графических. Если есть
                  // Same pattern as VAR_PARAM for GRAPH_PARAM. If the PUNKT end tag is reached
                  // inside, the point loop is also told not to read, so it sees that end tag and
                  // exits at once.
                  while ((!boReadGraph || xtrReaderProverkas.Read()) &&
                         (xtrReaderProverkas.NodeType != XmlNodeType.EndElement)) {
                    if (xtrReaderProverkas.NodeType != XmlNodeType.Element)
                      continue;

                    if (xtrReaderProverkas.Name != "GRAPH_PARAM") {
                      if (xtrReaderProverkas.Name == "PUNKT")
                        boReadPointGraph = boReadNext = false;
                      break;
                    }
                    if (xtrReaderProverkas.IsEmptyElement)
                      break;
                    //Считать количество параметров.
                    if (UInt16.TryParse(xtrReaderProverkas.GetAttribute("Count_Param"),
                      NumberStyles.Integer, Ci, out ui) && (ui > 0)) {
                      while (xtrReaderProverkas.Read()) {
                        if (xtrReaderProverkas.NodeType == XmlNodeType.EndElement) {
                          if (xtrReaderProverkas.Name == "GRAPH_PARAM")
                            boReadGraph = false;
                          if (xtrReaderProverkas.Name == "PUNKT")
                            boReadPointGraph = boReadGraph = false;
                          break;
                        }
                        if (xtrReaderProverkas.NodeType == XmlNodeType.Element) {
                          if (xtrReaderProverkas.Name != "Param") break;
                          // Чтение данных
                          if (UInt16.TryParse(xtrReaderProverkas.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ui)) {
                            UInt16 ui_Namb_Param = ui;
                            String strNameParam = xtrReaderProverkas.GetAttribute("DATA");
                            ListPunkt.InsertGraph(ui_Namb_Param, strNameParam);
                          } // if
                        }// NodeType = xmlNodeType.Element
                      }// while по параметрам графиков
                    } // ui.try convertr
                  } //GRAPH_PARAM
                  #endregion

                  #region Чтение точек графиков
                  // There is no IsEmptyElement check here. A Count_Param of 0 makes the loop read
                  // on until it meets an end tag or an element with another name.
                  while ((!boReadPointGraph || xtrReaderProverkas.Read()) &&
                         (xtrReaderProverkas.NodeType != XmlNodeType.EndElement)) {
                    if (xtrReaderProverkas.NodeType != XmlNodeType.Element)
                      continue;

                    if (xtrReaderProverkas.Name != "GRAPH_POINTS_PARAM") {
                      if (xtrReaderProverkas.Name == "PUNKT")
                        boReadNext = false;
                      break;
                    }
                    //Считать количество параметров.
                    if (UInt16.TryParse(xtrReaderProverkas.GetAttribute("Count_Param"),
                      NumberStyles.Integer, Ci, out ui) && (ui > 0)) {
                      while (xtrReaderProverkas.Read()) {
                        if (xtrReaderProverkas.NodeType == XmlNodeType.EndElement) {
                          if (xtrReaderProverkas.Name == "GRAPH_POINTS_PARAM")
                            boReadPointGraph = false;
                          if (xtrReaderProverkas.Name == "PUNKT")
                            boReadPointGraph = false;
                          break;
                        }
                        if (xtrReaderProverkas.NodeType == XmlNodeType.Element) {
                          if (xtrReaderProverkas.Name != "Param") break;
                          // Чтение данных
                          if (UInt16.TryParse(xtrReaderProverkas.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ui)) {
                            UInt16 ui_Namb_Param = ui;
                            Double dAcor;
                            // A point is inserted only when Num_P, DATA_X and DATA_Y all parse; a
                            // point missing either coordinate is left out.
                            if (proc.ReadDoubleTryParse(xtrReaderProverkas, "DATA_X", out dAcor, NumberStyles.Number))
                            {
                              Double dX = dAcor;
                              if (proc.ReadDoubleTryParse(xtrReaderProverkas, "DATA_Y", out dAcor, NumberStyles.Number))
                              {
                                Double dY = dAcor;
                                ListPunkt.InsertGraphPoint(ui_Namb_Param, dX, dY);
                              }
                            }
                          } // if
                        }// NodeType = xmlNodeType.Element
                      }// while по точкам графиков
                    } // ui.try convertr
                  } //GRAPH_POINTS_PARAM
                  #endregion
                  #endregion Чтение каждого пункта
                } // while по всему файлу
              }// if
            } //xtrReaderProverkas.Name == "PROVERKI"
          } // if(.NodeType == XmlNodeType.Element)
        }//while по всему файлу
        xtrReaderProverkas.Close();
      } catch (XmlException ex) {
        // A malformed file shows the parser message but leaves boState true, so the method returns
        // true and keeps whatever items were filled before the error.
        proc.ShowError(String.Format("{0}", ex.Message),
        "Ошибка");
      } catch (Exception ex) {
        //Нужно проверять только результат файла. Если последний файл. Игнорировать, иначе - ошибка
        if ((xmlfile != null) &&
              (xmlfile.IndexOf(proc.GetFileName("LAST.PVZL")) == -1)) {
          // For the default last file, any other error, such as the file not existing yet, is
          // ignored and true is returned.
          proc.ShowError(String.Format("Ошибка чтения или отсутствует файл ({0})", ex.Message),
            "Не удалось произвести чтение данных протокола проверки ПВЗ-90М");
          boState = false;
        }

      }
      {
        if (boThrow)
          proc.ShowError("При чтении файла протокола произошла ошибка. Сообщите разработчикам об ошибке и передайте им файл",
            "Ошибка чтения");
        // сохранение результата. Был ли загружен фаил данных нормально
        boLoadGood = boState;
        return boState;
      }
    } //Чтение процессов

    #endregion
  }
}
