/*
 * Keeps the device's check points as a list of ListParamProverka entries and moves them to and
 * from an XML protocol file that a person can read. The constructor fills a fixed set of default
 * points. Save writes every entry with its point number, three indexed collections (two of
 * strings, one of points) and whatever the entry writes itself, and Load reads that same layout
 * back. Load rebuilds the defaults before reading any point. It then matches each stored point to
 * an entry by its N_P number, so points missing from the file keep their default state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using proc_func_const;
using System.Reflection;
using System.Xml;
using System.Globalization;
using common_sp;
using OxyPlot;
namespace R64_UPKC_PRD
{
  public class UPKC_PRD_Param_and_Result : List<ListParamProverka>  //полнофункциональный список хранения параметров проверки
  {
    public uint byCountProv { get; set; } //число проверочных пунктов
    /// <summary>
    /// Load sets this to its own result at the end, and to false when an old file is declined.
    /// </summary>
    bool boLoadGood = false;              //указывается, загрузился ли нормально Load
    /// <summary>
    /// Used for every count and index and for the point coordinates that Save writes, so the text
    /// does not depend on the system's regional number format.
    /// </summary>
    readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

    public UPKC_PRD_Param_and_Result()
    {
      // Runs Init so that a new instance already holds the default points without a separate call.
      Init();
    }


    /// <summary>
    /// Запись значений по умолчанию
    /// </summary>    
    public void Init()
    {
      // Appends entries without clearing first, so calling Init on a filled list adds a second
      // set; Load therefore calls Clear before it. The point numbers are not in sorted order (24
      // comes before 20, 19, 25 and 17), and Load finds entries by number, not by position.
      Add(new ListParamProverka(0, 250, 0));
      Add(new ListParamProverka(1, 4, 0));
      Add(new ListParamProverka(2, 5, 0));
      Add(new ListParamProverka(4, 50, 2));
      // check_20 keeps four slots per row for its CountCommands + 4 rows (at most 36).
      Add(new ListParamProverka(5, 144, 0));
      Add(new ListParamProverka(6, 40, 0));
      Add(new ListParamProverka(9, 40, 2));
      Add(new ListParamProverka(11, 8, 0));
      Add(new ListParamProverka(13, 10, 0));
      Add(new ListParamProverka(14, 15, 2));
      Add(new ListParamProverka(15, 15, 2));
      Add(new ListParamProverka(16, 100, 0));
      Add(new ListParamProverka(24, 150, 0));
      Add(new ListParamProverka(20, 200, 0));
      Add(new ListParamProverka(19, 20, 0));
      Add(new ListParamProverka(25, 100, 0));
      Add(new ListParamProverka(17, 150, 0));
    }

    /// <summary>
    /// Запись данных проверки в файл протокола, доступный для чтения и редактирования человеком
    /// </summary>
    /// <param name="xmlfile">Файл, куда осуществляется запись данных проверки</param>
    public bool Save(string xmlfile = "LAST.UPKC_PRD")
    {
      // Stays true unless a step below throws; on failure an error box is shown and false is
      // returned.
      bool boResult = true;
      // When the name contains what proc.GetFileName gives for the default name, the folder from
      // proc.GetMDD is put in front, so a plain Save() writes into that folder; any other path is
      // used as given, and null skips the prefix.
      if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.UPKC_PRD")) != -1)
      {
        xmlfile = proc.GetMDD("\\Пример Лаб\\Ретом ВЧ64\\") + xmlfile;
      }
      try
      {
        XmlTextWriter myXML = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
        myXML.Formatting = Formatting.Indented;
        myXML.WriteStartDocument();
        myXML.WriteStartElement("RETOM-HF64");
        myXML.WriteStartElement("Info");
        // RoundtripKind keeps the local time together with its time zone offset.
        myXML.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
        // Load compares this version with its own running version and with 1.2.10 to decide
        // whether the points are read at all.
        myXML.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        myXML.WriteEndElement();
        myXML.WriteStartElement("PROVERKI");
        // Load reads the points only if this value parses and is at least 1.
        myXML.WriteAttributeString("COUNT_PUNKT", Count.ToString(Ci));
        for (int i = 0; i < Count; i++)
        {
          ListParamProverka List = this[i];
          myXML.WriteComment(string.Format("Данные {0} пункта", i.ToString(Ci)));
          myXML.WriteStartElement("PUNKT");
          // N is the position in this list and N_P is the point number; Load matches entries by
          // N_P alone.
          myXML.WriteAttributeString("N", i.ToString(Ci));
          myXML.WriteAttributeString("N_P", List.byNumberProv.ToString(Ci));
          myXML.WriteStartElement("VAR_PARAM");
          // A null collection is written like an empty one, as Count_Param "0" with no children,
          // which makes the section a self-closing tag.
          myXML.WriteAttributeString("Count_Param", List.CollectionParam != null ? List.CollectionParam.Count.ToString(Ci) : "0");
          if (List.CollectionParam != null && List.CollectionParam.Count > 0)
          {
            for (int j = 0; j < List.CollectionParam.Count; j++)
            {
              // A Param carries only attributes, so the writer emits it as a self-closing tag; the
              // reader therefore meets no Param end tag, and the first end tag it sees is the
              // section's own.
              myXML.WriteStartElement("Param");
              myXML.WriteAttributeString("Num_P", j.ToString(Ci));
              string strWrite = List.CollectionParam[j];
              myXML.WriteAttributeString("DATA", strWrite);
              myXML.WriteEndElement();
            }
          }
          myXML.WriteEndElement();
          myXML.WriteStartElement("GRAPH_PARAM");
          myXML.WriteAttributeString("Count_Param", List.CollectionGraph != null ? List.CollectionGraph.Count.ToString(Ci) : "0");
          if (List.CollectionGraph != null && List.CollectionGraph.Count > 0)
          {
            for (int j = 0; j < List.CollectionGraph.Count; j++)
            {
              myXML.WriteStartElement("Param");
              myXML.WriteAttributeString("Num_P", j.ToString(Ci));
              string strWrite = List.CollectionGraph[j];
              myXML.WriteAttributeString("DATA", strWrite);
              myXML.WriteEndElement();
            }
          }
          myXML.WriteEndElement();
          myXML.WriteStartElement("GRAPH_POINTS_PARAM");
          myXML.WriteAttributeString("Count_Param", List.CollectionPoints != null ? List.CollectionPoints.Count.ToString(Ci) : "0");
          if (List.CollectionPoints != null && List.CollectionPoints.Count > 0)
          {
            for (int j = 0; j < List.CollectionPoints.Count; j++)
            {
              myXML.WriteStartElement("Param");
              myXML.WriteAttributeString("Num_P", j.ToString(Ci));
              Point strWrite = List.CollectionPoints[j];
              // Written with the invariant culture, so a point (0.5, 12) becomes DATA_X="0.5"
              // DATA_Y="12".
              myXML.WriteAttributeString("DATA_X", strWrite.X.ToString(Ci));
              myXML.WriteAttributeString("DATA_Y", strWrite.Y.ToString(Ci));
              myXML.WriteEndElement();
            }
          }
          myXML.WriteEndElement();
          // The entry adds its own content inside PUNKT after the three sections and before the
          // point is closed.
          List.WriteParametrs_RETOM(myXML);
          myXML.WriteEndElement();
        }
        myXML.WriteEndElement();
        myXML.WriteEndElement();
        myXML.WriteEndDocument();
        myXML.Flush();
        myXML.Close();
      }
      catch
      {
        boResult = false;
        proc.ShowError("Не удалось произвести запись данных УПКЦ ПРД", "Ошибка записи");
      }
      return boResult;
    }

    /// <summary>
    /// Плейсхолдер для загрузки данных из файла протокола проверки доступного для редактирования
    /// </summary>
    /// <returns>Успех операции</returns>    
    public bool Load_()
    {
      return true;
    }

    /// <summary>
    /// Загрузка данных проверки UPKC_PRD из файла
    /// </summary>
    /// <param name="xmlfile">Файл, откуда читать данные проверки UPKC_PRD</param>
    /// <returns>Загружены или нет данные настройки</returns>    
    public bool Load(string xmlfile = "LAST.UPKC_PRD")
    {
      // Stays true unless an old file is declined, or unless a non-XML error occurs on a path
      // other than the default one.
      bool boResult = true;
      if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.UPKC_PRD")) != -1)
      {
        xmlfile = proc.GetMDD("\\Пример Лаб\\Ретом ВЧ64\\") + xmlfile;
      }
      try
      {
        // Version() is 0.0, which is below 1.2.10, so any PROVERKI met before an Info element is
        // ignored.
        Version v_file = new Version();
        Version v_250 = new Version(1, 2, 10);
        bool boOldAccepted = false;
        XmlTextReader myXML = new XmlTextReader(xmlfile);
        // With no resolver, the reader does not fetch external resources such as a DTD.
        myXML.XmlResolver = null;
        while (!myXML.EOF)
        {
          myXML.Read();
          if (myXML.NodeType == XmlNodeType.Element)
          {
            if (myXML.Name == "Info")
            {
              string str = myXML.GetAttribute("SoftwareVersion");
              // A missing or malformed version text makes the Version constructor throw, and the
              // general catch below handles it.
              v_file = new Version(str);
              // OldFileDeclined is called only when the file's version text differs from the
              // running one and is below 1.2.10. For example, a 1.2.9 file opened by 1.3.0 asks; a
              // 1.2.10 file never asks. A true answer ends loading with false and the current
              // points unchanged.
              if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != str && v_file < v_250 && proc.OldFileDeclined(false))
              {
                myXML.Close();
                boLoadGood = false;
                return false;
              }
              // Reached only for a 1.2.10 or newer file, or an old file that was not declined; a
              // true value lets the old file's PROVERKI be read.
              boOldAccepted = v_file < v_250;
            }
            // Points are read only once an Info element has given a version of at least 1.2.10,
            // or an older one the user agreed to load; files without Info keep the default points.
            if ((v_file >= v_250 || boOldAccepted) && myXML.Name == "PROVERKI")
            {
              // A missing, non-numeric or zero COUNT_PUNKT leaves the list as it is. Otherwise the
              // value sets no limit: points are read until </PROVERKI> or until an unexpected
              // element appears.
              if (ushort.TryParse(myXML.GetAttribute("COUNT_PUNKT"), NumberStyles.Integer, Ci, out ushort usShortCount) && usShortCount >= 1)
              {
                // Clear then Init resets every entry to its default, so points absent from the
                // file revert, and Init does not append a duplicate set.
                Clear();
                Init();
                ushort ui_N_P = 0;
                bool boReadNext = true;
                // boReadNext starts true so the first pass reads a node; it is set false when an
                // inner loop has already stopped on the next PUNKT start tag, so that tag is
                // handled without another Read and the following point is not skipped.
                while (!boReadNext || myXML.Read())
                {
                  boReadNext = true;
                  // Ends point reading; the outer loop then reads the rest of the file.
                  if (myXML.NodeType == XmlNodeType.EndElement && myXML.Name == "PROVERKI")
                  {
                    break;
                  }
                  if (myXML.NodeType == XmlNodeType.Element)
                  {
                    // Any element other than PUNKT or Parametrs_RETOM stops point reading, and the
                    // points already read stay in place.
                    if (myXML.Name != "PUNKT")
                    {
                      // The Parametrs_RETOM start tag is passed over, and reading goes on with the
                      // node that follows it.
                      if (myXML.Name == "Parametrs_RETOM")
                      {
                        boReadNext = true;
                        continue;
                      }
                      break;
                    }
                    ushort.TryParse(myXML.GetAttribute("N"), NumberStyles.Integer, Ci, out usShortCount);
                    // The point number comes from N_P; if it does not parse, this PUNKT is not
                    // matched and the loop goes on with its next node.
                    if (!ushort.TryParse(myXML.GetAttribute("N_P"), NumberStyles.Integer, Ci, out usShortCount))
                    {
                      continue;
                    }
                    ui_N_P = usShortCount;
                    // An N_P with no default entry gets a new entry appended at the end, for
                    // example 30. A duplicate N_P in the file is read into the same entry again,
                    // after List.Clear runs on it.
                    ListParamProverka List = this.FirstOrDefault(t => t.byNumberProv == ui_N_P);
                    if (List == null)
                    {
                      List = new ListParamProverka(ui_N_P, 0, 0);
                      Add(List);
                    }
                    List.Clear();
                    // Each flag set to true means its loop must Read first; false means the
                    // current node is already read and belongs to that loop.
                    bool boSaveP = true, boSaveG = true, boSaveGP = true;
                    while (!boSaveP || myXML.Read())
                    {
                      // An end tag here is </VAR_PARAM> seen again after its Params, or </PUNKT>
                      // of a point that has no sections.
                      if (myXML.NodeType == XmlNodeType.EndElement)
                      {
                        break;
                      }
                      if (myXML.NodeType == XmlNodeType.Element)
                      {
                        // Worked case: a self-closing VAR_PARAM with Count_Param 0 gives no end
                        // tag, so this loop reads on to <GRAPH_PARAM>; boSaveG false then makes
                        // the graph loop start at that node instead of reading past it.
                        if (myXML.Name != "VAR_PARAM")
                        {
                          boSaveG = false;
                          if (myXML.Name == "PUNKT")
                          {
                            // The next point's tag was found before any section, so all three
                            // loops fall through without reading and boReadNext hands the tag to
                            // the point loop.
                            boReadNext = boSaveG = boSaveGP = false;
                          }
                          break;
                        }
                        if (ushort.TryParse(myXML.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out usShortCount))
                        {
                          if (usShortCount > 0)
                          {
                            while (myXML.Read())
                            {
                              if (myXML.NodeType == XmlNodeType.EndElement)
                              {
                                // With boSaveP false, the enclosing loop sees this end tag again
                                // without reading and exits, and the graph loop then reads the
                                // next node.
                                if (myXML.Name == "VAR_PARAM") boSaveP = false;
                                break;
                              }
                              if (myXML.NodeType == XmlNodeType.Element)
                              {
                                if (myXML.Name != "Param") break;
                                // A Param whose Num_P does not parse is dropped; the rest are
                                // stored at their Num_P index, so the file's indices decide where
                                // each value goes, not the order of the tags.
                                if (ushort.TryParse(myXML.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out usShortCount))
                                {
                                  uint uiNmasForParam = usShortCount;
                                  string strData = myXML.GetAttribute("DATA");
                                  List.InsertParam(uiNmasForParam, strData);
                                }
                              }
                            }
                          }
                        }
                      }
                    }

                    while (!boSaveG || myXML.Read())
                    {
                      if (myXML.NodeType == XmlNodeType.EndElement)
                      {
                        break;
                      }
                      if (myXML.NodeType == XmlNodeType.Element)
                      {
                        if (myXML.Name != "GRAPH_PARAM")
                        {
                          boSaveGP = false;
                          if (myXML.Name == "PUNKT")
                          {
                            boReadNext = boSaveGP = false;
                          }
                          break;
                        }
                        // Set again so that after a self-closing GRAPH_PARAM this loop reads on to
                        // the next node; that node is normally GRAPH_POINTS_PARAM, which is then
                        // handed over through boSaveGP.
                        boSaveG = true;
                        if (ushort.TryParse(myXML.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out usShortCount))
                        {
                          if (usShortCount > 0)
                          {
                            while (myXML.Read())
                            {
                              if (myXML.NodeType == XmlNodeType.EndElement)
                              {
                                if (myXML.Name == "GRAPH_PARAM")
                                  boSaveG = false;
                                // A </PUNKT> here clears boSaveGP too, so the points loop stops at
                                // this same end tag without reading into the next point.
                                if (myXML.Name == "PUNKT")
                                  boSaveG = boSaveGP = false;
                                break;
                              }
                              if (myXML.NodeType == XmlNodeType.Element)
                              {
                                if (myXML.Name != "Param") break;
                                if (ushort.TryParse(myXML.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out usShortCount))
                                {
                                  uint uiNmasForParam = usShortCount;
                                  string strData = myXML.GetAttribute("DATA");
                                  List.InsertGraph(uiNmasForParam, strData);
                                }
                              }
                            }
                          }
                        }
                      }
                    }


                    while (!boSaveGP || myXML.Read())
                    {
                      if (myXML.NodeType == XmlNodeType.EndElement)
                      {
                        break;
                      }
                      if (myXML.NodeType == XmlNodeType.Element)
                      {
                        if (myXML.Name != "GRAPH_POINTS_PARAM")
                        {
                          if (myXML.Name == "PUNKT")
                          {
                            // Passes this start tag to the point loop, so it is handled without
                            // another Read.
                            boReadNext = false;
                          }
                          break;
                        }
                        boSaveGP = true;
                        if (ushort.TryParse(myXML.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out usShortCount))
                        {
                          if (usShortCount > 0)
                          {
                            while (myXML.Read())
                            {
                              if (myXML.NodeType == XmlNodeType.EndElement)
                              {
                                // Clearing boSaveGP makes the loop see this end tag again and stop
                                // without reading further.
                                if (myXML.Name == "GRAPH_POINTS_PARAM") boSaveGP = false;
                                if (myXML.Name == "PUNKT") boSaveGP = false;
                                break;
                              }
                              if (myXML.NodeType == XmlNodeType.Element)
                              {
                                if (myXML.Name != "Param") break;
                                if (ushort.TryParse(myXML.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out usShortCount))
                                {
                                  uint uiNmasForParam = usShortCount;
                                  double dValue;
                                  // A point is stored only when both DATA_X and DATA_Y parse; if
                                  // either one fails, the whole point is dropped.
                                  if (proc.ReadDoubleTryParse(myXML, "DATA_X", out dValue, NumberStyles.Number))
                                  {
                                    double dPointX = dValue;
                                    if (proc.ReadDoubleTryParse(myXML, "DATA_Y", out dValue, NumberStyles.Number))
                                    {
                                      double dPointY = dValue;
                                      List.InsertGraphPoint(uiNmasForParam, dPointX, dPointY);
                                    }
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }


                  }
                }
              }
            }


          }
        }
        // Reached only when no exception occurred; after a throw the reader is not closed here.
        myXML.Close();
      }
      catch (XmlException ex)
      {
        // An XML format error is shown, but boResult stays true.
        proc.ShowError(string.Format("{0}", ex.Message), "Ошибка");
      }
      catch (Exception ex)
      {
        // Other errors, such as a missing file or a bad version text, are reported and make the
        // result false only for a path without the default name; a missing default file ends
        // quietly with true.
        if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.UPKC_PRD")) == -1)
        {
          proc.ShowError(string.Format("Ошибка чтения или отсутствует файл ({0})", ex.Message), "Не удалось произвести чтение данных протокола проверки  УПКЦ ПРД");
          boResult = false;
        }
      }
      // Keeps the outcome of this load for the instance, including the quiet true for a missing
      // default file.
      boLoadGood = boResult;
      return boResult;
    }
  }
}
