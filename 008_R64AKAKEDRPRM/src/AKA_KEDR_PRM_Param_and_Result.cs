/*
 * Keeps the list of check steps for the AKA KEDR PRM protocol and writes it to, or reads it from,
 * an XML file. Init fills the list with the default entries, each identified by its step number.
 * Save walks the list in order and writes one PUNKT element per entry, holding its variable
 * parameters, graph parameters and three point series, then lets the entry append its own RETOM
 * parameters. Load reads the same layout back with a forward-only reader: it rebuilds the default
 * entries and matches each PUNKT to an entry by step number, adding an entry when none matches.
 * Both methods resolve the default file name to the same folder, and Load expects the sections in
 * the order Save writes them.
 */
using proc_func_const;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace R64_AKA_KEDR_PRM
{
    /// <summary>
    /// The list itself is the protocol. Entries keep the order Init gives them, followed by any
    /// step numbers Load found in a file but not among the defaults. Save writes them in list
    /// order, and Load finds an entry by taking the first one whose byNumberProv matches, so each
    /// step number should appear only once.
    /// </summary>
    public class AKA_KEDR_PRM_Param_and_Result : List<common_sp.ListParamProverka>
    {
        /// <summary>
        /// Records the outcome of the latest Load: false when the user refuses an old file,
        /// otherwise the value Load returns. It starts as false, before any load.
        /// </summary>
        private bool boLoadGood = false;
        public uint byCountProv { get; set; }
        /// <summary>
        /// Invariant culture for every number Save writes and every integer Load parses, so a file
        /// written on a machine that uses a comma decimal separator reads back the same elsewhere.
        /// For example, a point X of 0.5 is stored as "0.5".
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Builds the default step list at once, so a new object already holds an entry for each
        /// built-in step before any Load.
        /// </summary>
        public AKA_KEDR_PRM_Param_and_Result()
            : base()
        {
            Init();
        }

        /// <summary>
        /// Appends the default entries without removing anything, so it must run on an empty list:
        /// the constructor calls it on a new list, and Load calls Clear first. Calling it twice
        /// would duplicate step numbers, and Load's lookup would then fill only the first copy. The
        /// first constructor argument is the step number that Save writes as N_P and Load matches
        /// on.
        /// </summary>
        public void Init()
        {
            //Общие параметры
            //uByteCount == 50 !
            Add(new common_sp.ListParamProverka(0, 50, 0));

            // АЧХ 0.3 - 0.9 Мгц
            Add(new common_sp.ListParamProverka(2, 4, 0));
            // АЧХ 5 - 2000 Мгц
            Add(new common_sp.ListParamProverka(3, 4, 0));

            // Step 4 holds check_05's results and its 15-row table (parameters 11..55, three a
            // row). Steps 104 and 204 follow it; step numbers above 100 are separate entries in
            // the list and are matched by number like all the others.
            Add(new common_sp.ListParamProverka(4, 55, 2));
            Add(new common_sp.ListParamProverka(104, 20, 2));
            Add(new common_sp.ListParamProverka(204, 20, 2));

            Add(new common_sp.ListParamProverka(5, 20, 0));
            Add(new common_sp.ListParamProverka(6, 40, 0));

            Add(new common_sp.ListParamProverka(9, 40, 2));

            // Вт ОА
            Add(new common_sp.ListParamProverka(11, 8, 0));
            // Вт АЧХ ОА
            Add(new common_sp.ListParamProverka(12, 8, 0));

            Add(new common_sp.ListParamProverka(15, 40, 2));

            Add(new common_sp.ListParamProverka(16, 100, 0));

            Add(new common_sp.ListParamProverka(17, 150, 0));
            
            // Step 36 is the last default entry. Steps that Load adds for unknown numbers are
            // appended after it and keep that place in the next Save.
            Add(new common_sp.ListParamProverka(36, 100, 0));
        }

        /// <summary>
        /// Сохраняет значение протокола АКА КЕДР ПРМ в XML файл
        /// </summary>
        /// <param name="xmlfile"></param>
        /// <returns></returns>
        public bool Save(string xmlfile = "LAST.AKA_KEDR_PRM")
        {
            // Returns true when the whole document was written. Any exception during writing is
            // caught and reported to the user through proc.ShowError, and it turns the result to
            // false, so callers only see the boolean.
            bool bret = true;

            // Only a name containing the text that proc.GetFileName returns for the default name
            // is placed into the folder from proc.GetMDD; any other path is used as given. Load
            // applies the same rule, so a name saved this way is found again by Load.
            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.AKA_KEDR_PRM")) != -1)
            {
                xmlfile = proc.GetMDD("\\НПП Образец\\Ретом ВЧ64\\") + xmlfile;
            }

            try
            {
                // The writer creates the file at once, replacing an existing one, and writes
                // UTF-8. Indented formatting adds whitespace nodes, which Load's reader passes
                // over.
                XmlTextWriter xmlDoc = new XmlTextWriter(xmlfile, Encoding.UTF8);
                xmlDoc.Formatting = Formatting.Indented;

                xmlDoc.WriteStartDocument();
                xmlDoc.WriteStartElement("RETOM-HF64");

                // Info must come before PROVERKI. Load learns the file version only when it meets
                // Info, and it skips PROVERKI while the version is still unknown.
                xmlDoc.WriteStartElement("Info");
                //Внесение информации в электронный паспорт
                xmlDoc.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // This version string is what Load compares with 1.2.10 to decide whether the file
                // needs the user's consent before its steps are read.
                xmlDoc.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());

                xmlDoc.WriteEndElement();

                xmlDoc.WriteStartElement("PROVERKI");
                // COUNT_PUNKT holds the number of entries. Load only requires it to parse as a
                // number of at least 1, and then reads PUNKT elements until PROVERKI closes, so
                // the value is never used as a loop bound.
                xmlDoc.WriteAttributeString("COUNT_PUNKT", Count.ToString(Ci));

                //Main for()
                for (int i = 0; i < Count; i++)
                {
                    common_sp.ListParamProverka tt = this[i];
                    // This comment becomes a comment node before each PUNKT; Load passes over it
                    // between steps.
                    xmlDoc.WriteComment("Данные " + i.ToString(Ci) + " пункта");
                    xmlDoc.WriteStartElement("PUNKT");
                    {
                                // N is the position in the list and N_P is the step number. Load
                                // reads N but finds the entry by N_P alone, so the data returns to
                                // the same step even if the list order differs.
                                xmlDoc.WriteAttributeString("N", i.ToString(Ci));
                                xmlDoc.WriteAttributeString("N_P", tt.byNumberProv.ToString(Ci));

                                //Запись параметров для протокола, варьируемых при поверки
                                xmlDoc.WriteStartElement("VAR_PARAM");
                                {
                                    //fill Var_Param
                                    string data = "";

                                    // A null collection is written as a count of 0 with no
                                    // children, and Load treats it like an empty one.
                                    xmlDoc.WriteAttributeString("Count_Param", tt.CollectionParam != null ? tt.CollectionParam.Count.ToString(Ci) : "0");


                                    if (tt.CollectionParam != null && tt.CollectionParam.Count > 0)
                                    {
                                        for (int j = 0; j < tt.CollectionParam.Count; j++)
                                        {
                                            xmlDoc.WriteStartElement("Param");
                                            {
                                                // Num_P is the index within the collection. Load
                                                // passes it to InsertParam together with DATA, so
                                                // each value keeps its index across a save and load.
                                                xmlDoc.WriteAttributeString("Num_P", j.ToString(Ci));
                                                data = tt.CollectionParam[j];
                                                xmlDoc.WriteAttributeString("DATA", data);
                                            }
                                            xmlDoc.WriteEndElement();
                                        }
                                    }
                                }
                                xmlDoc.WriteEndElement();


                                //Запись параметров для протокола, которые получаются при проверке
                                xmlDoc.WriteStartElement("GRAPH_PARAM");
                                {
                                    // GRAPH_PARAM has the same layout as VAR_PARAM, with each
                                    // Param holding Num_P and DATA. Load reads it back into the
                                    // entry through InsertGraph.
                                    xmlDoc.WriteAttributeString("Count_Param", tt.CollectionGraph != null ? tt.CollectionGraph.Count.ToString(Ci) : "0");
                                    if (tt.CollectionGraph != null && tt.CollectionGraph.Count > 0)
                                    {
                                        for (int j = 0; j < tt.CollectionGraph.Count; j++)
                                        {
                                            xmlDoc.WriteStartElement("Param");
                                            {
                                                xmlDoc.WriteAttributeString("Num_P", j.ToString(Ci));
                                                string datag = tt.CollectionGraph[j];
                                                xmlDoc.WriteAttributeString("DATA", datag);
                                            }
                                            xmlDoc.WriteEndElement();
                                        }
                                    }
                                }
                                xmlDoc.WriteEndElement();


                                //Точки графика параметра CollectionPoints
                                xmlDoc.WriteStartElement("GRAPH_POINTS_PARAM");
                                {
                                    // Each point is written as two invariant-culture attributes,
                                    // DATA_X and DATA_Y, so the point (1.5, -3) becomes
                                    // DATA_X="1.5" DATA_Y="-3". Load inserts a point only when
                                    // both values parse.
                                    xmlDoc.WriteAttributeString("Count_Param", tt.CollectionPoints != null ? tt.CollectionPoints.Count.ToString(Ci) : "0");
                                    if (tt.CollectionPoints != null && tt.CollectionPoints.Count > 0)
                                    {
                                        for (int j = 0; j < tt.CollectionPoints.Count; j++)
                                        {
                                            xmlDoc.WriteStartElement("Param");
                                            {
                                                xmlDoc.WriteAttributeString("Num_P", j.ToString(Ci));
                                                System.Windows.Point datag = tt.CollectionPoints[j];
                                                xmlDoc.WriteAttributeString("DATA_X", datag.X.ToString(Ci));
                                                xmlDoc.WriteAttributeString("DATA_Y", datag.Y.ToString(Ci));
                                            }
                                            xmlDoc.WriteEndElement();
                                        }
                                    }
                                }
                                xmlDoc.WriteEndElement();
                                //Точки графика параметра CollectionPoints2
                                xmlDoc.WriteStartElement("GRAPH2_POINTS_PARAM");
                                {
                                    // The second and third point series follow in this fixed order
                                    // with the same layout. Load has a separate loop for each and
                                    // expects them after GRAPH_POINTS_PARAM.
                                    xmlDoc.WriteAttributeString("Count_Param", tt.CollectionPoints2 != null ? tt.CollectionPoints2.Count.ToString(Ci) : "0");
                                    if (tt.CollectionPoints2 != null && tt.CollectionPoints2.Count > 0)
                                    {
                                        for (int j = 0; j < tt.CollectionPoints2.Count; j++)
                                        {
                                            xmlDoc.WriteStartElement("Param");
                                            {
                                                xmlDoc.WriteAttributeString("Num_P", j.ToString(Ci));
                                                System.Windows.Point datag = tt.CollectionPoints2[j];
                                                xmlDoc.WriteAttributeString("DATA_X", datag.X.ToString(Ci));
                                                xmlDoc.WriteAttributeString("DATA_Y", datag.Y.ToString(Ci));
                                            }
                                            xmlDoc.WriteEndElement();
                                        }
                                    }
                                }
                                xmlDoc.WriteEndElement();
                                //Точки графика параметра CollectionPoints3
                                xmlDoc.WriteStartElement("GRAPH3_POINTS_PARAM");
                                {
                                    xmlDoc.WriteAttributeString("Count_Param", tt.CollectionPoints3 != null ? tt.CollectionPoints3.Count.ToString(Ci) : "0");
                                    if (tt.CollectionPoints3 != null && tt.CollectionPoints3.Count > 0)
                                    {
                                        for (int j = 0; j < tt.CollectionPoints3.Count; j++)
                                        {
                                            xmlDoc.WriteStartElement("Param");
                                            {
                                                xmlDoc.WriteAttributeString("Num_P", j.ToString(Ci));
                                                System.Windows.Point datag = tt.CollectionPoints3[j];
                                                xmlDoc.WriteAttributeString("DATA_X", datag.X.ToString(Ci));
                                                xmlDoc.WriteAttributeString("DATA_Y", datag.Y.ToString(Ci));
                                            }
                                            xmlDoc.WriteEndElement();
                                        }
                                    }
                                }
                                xmlDoc.WriteEndElement();
                            
                            // The entry writes its own RETOM parameters last, still inside PUNKT.
                            // At this position Load lets elements named Parametrs_RETOM pass and
                            // ends the step loop on any other element name.
                            tt.WriteParametrs_RETOM(xmlDoc);
                    }
                    xmlDoc.WriteEndElement();
                }//end For
                // Closes PROVERKI and then the RETOM-HF64 root.
                xmlDoc.WriteEndElement();
                xmlDoc.WriteEndElement();
                xmlDoc.WriteEndDocument();
                xmlDoc.Flush();
                xmlDoc.Close();
            }
            catch
            {
                // Any exception, whether from opening the file or from writing any part of it,
                // ends here. The message shown is fixed, and the exception text is not displayed.
                bret = false;
                proc.ShowError("Не удалось произвести запись данных АКА КЕДР ПРМ", "Ошибка записи");
            }
            return bret;
        }

        public bool Load_()
        {
            return true;
        }
        /// <summary>
        /// Загружает значения протокола АКА КЕДР ПРМ из XML файла
        /// </summary>
        /// <param name="xmlfile">Имя файла, откуда будет идти чтение</param>
        /// <returns>True - если не было ошибок, false - если была ошибка, либо загрузка старой версии была отменена.</returns>
        public bool Load(string xmlfile = "LAST.AKA_KEDR_PRM")
        {
            // Stays true unless an exception other than XmlException occurs while reading a file
            // other than the default one. A user who refuses an old file gets false through an
            // early return instead.
            bool bret = true;
            bool bboolSilentError = false;

            // Same path rule as Save, so both methods agree on where the default file lives.
            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.AKA_KEDR_PRM")) != -1)
            {
                xmlfile = proc.GetMDD("\\НПП Образец\\Ретом ВЧ64\\") + xmlfile;
            }

            // Shared scratch values for every TryParse below. Each use reads the value right after
            // its own parse, because the next parse overwrites it.
            ushort tempUIntValue;
            double tempDoubleValue;

            try
            {
                Version csVersionInFile = new Version();
                Version csVersionForLoad = new Version(1, 2, 10);
                // Set once the user agrees to load an old file; the PROVERKI filter below then
                // lets that file through.
                bool boOldAccepted = false;

                XmlTextReader textReader = new XmlTextReader(xmlfile);
                // With no resolver, external resources such as a DTD are not fetched while
                // reading.
                textReader.XmlResolver = null;
                // Reads node by node. The step parsing below advances this same reader, so after
                // it returns, the outer loop continues from wherever it stopped.
                while (!textReader.EOF)
                {
                    textReader.Read();
                    if (textReader.NodeType == XmlNodeType.Element)
                    {
                        if (textReader.Name == "Info")
                        {
                            String software = textReader.GetAttribute("SoftwareVersion");
                            // A missing or malformed SoftwareVersion makes the Version constructor
                            // throw, which ends the load through the general catch below.
                            csVersionInFile = new Version(software);

                            // The user is asked only when the file's version string differs from
                            // the running program's and is below 1.2.10. An identical string skips
                            // the question, and boOldAccepted then stays false.
                            if ((Assembly.GetExecutingAssembly().GetName().Version.ToString() != software) && (csVersionInFile < csVersionForLoad))
                            {
                                // When proc.OldFileDeclined returns true, the reader is closed and
                                // false is returned at once, leaving the list as it was.
                                if (proc.OldFileDeclined(false))
                                {
                                    textReader.Close();
                                    return boLoadGood = false;
                                }
                                boOldAccepted = true;
                            }

                        }

                        // Only the PROVERKI element of a file whose Info version is at least
                        // 1.2.10, or of an older file once the user agrees to continue, is parsed;
                        // every other element is skipped. The version starts as
                        // 0.0 and is only raised by an Info element, so a file without Info loads
                        // no steps at all.
                        if (!((!(csVersionInFile < csVersionForLoad) || boOldAccepted) && (textReader.Name == "PROVERKI")))
                        {
                            continue;
                        }
                        
                        // COUNT_PUNKT must parse as an unsigned 16-bit number of at least 1. A
                        // value such as 0 or 70000 makes this PROVERKI ignored, and the list keeps
                        // its current contents.
                        if (ushort.TryParse(textReader.GetAttribute("COUNT_PUNKT"),
                                System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue) && tempUIntValue >= 1)
                        {
                            // The list is reset to the defaults before reading, so steps absent
                            // from the file end up as fresh default entries rather than keeping
                            // earlier data.
                            this.Clear();
                            Init();

                            ushort ui_N_P = 0;
                            // While true, the top of the step loop reads the next node. A section
                            // loop clears it when it has already stepped onto the next PUNKT
                            // start, so that node is handled instead of being read past.
                            bool bNotInPoint = true;

                            while (true)
                            {
                                // Stops when the reader runs out of nodes, even if PROVERKI was
                                // never closed.
                                if (bNotInPoint && !textReader.Read())
                                {
                                    break;
                                }

                                if ((textReader.NodeType == XmlNodeType.EndElement) &&
                                    (textReader.Name == "PROVERKI"))
                                {
                                    break;
                                }

                                // Whitespace from indentation, the comment written before each
                                // PUNKT, and end tags other than </PROVERKI> are passed over here.
                                if (textReader.NodeType != XmlNodeType.Element)
                                {
                                    continue;
                                }

                                if (textReader.Name == "PUNKT")
                                {
                                    // N is parsed, but its value is replaced by the next parse, so
                                    // only N_P decides which entry receives the data.
                                    ushort.TryParse(textReader.GetAttribute("N"),
                                                System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue);

                                    // A PUNKT without a valid N_P is not read. The loop moves on
                                    // to its child elements, and the first one that is not PUNKT
                                    // or Parametrs_RETOM ends the step loop.
                                    if (!(ushort.TryParse(textReader.GetAttribute("N_P"),
                                            System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue)))
                                        continue;

                                    ui_N_P = tempUIntValue;

                                    // Takes the first entry with this step number; with the
                                    // defaults from Init, N_P 104 finds the entry added for step
                                    // 104.
                                    common_sp.ListParamProverka ttt = this.FirstOrDefault(t => (t.byNumberProv == ui_N_P));

                                    if (ttt == null)
                                    {
                                        // A step number that the defaults don't contain gets a new
                                        // entry, created with zeros for the other two arguments
                                        // and appended at the end of the list.
                                        ttt = new common_sp.ListParamProverka(ui_N_P, 0, 0);

                                        this.Add(ttt);
                                    }

                                    // The entry's Clear is called before its sections are read, so
                                    // its data comes only from this PUNKT.
                                    ttt.Clear();

                                    // Each flag below, while true, makes its section loop read a
                                    // new node before examining it. When a loop has already landed
                                    // on the next section's start element, it clears the next
                                    // loop's flag so that element is examined where it stands.
                                    // Every section loop stops on an end tag.
                                    bool bReadVarParam = true;
                                    bool bReadGraphParam = true;
                                    bool bReadGraphPoints = true;
                                    bool bReadGraphPoints2 = true;
                                    bool bReadGraphPoints3 = true;

                                    while (true)
                                    {
                                        // && binds tighter than ||. The loop stops when a needed
                                        // read finds no more nodes, or when the current node is an
                                        // end tag, such as </VAR_PARAM> after its Param children.
                                        if (bReadVarParam && !textReader.Read() || (textReader.NodeType == XmlNodeType.EndElement))
                                            break;

                                        if (textReader.NodeType == XmlNodeType.Element)
                                        {
                                            // The first element inside PUNKT is expected to be
                                            // VAR_PARAM, and any other element ends this loop. If
                                            // that element is the next PUNKT, the later loops and
                                            // the step loop are told not to read past it.
                                            if (textReader.Name != "VAR_PARAM")
                                            {
                                                if (textReader.Name != "PUNKT")
                                                {
                                                    // Another section's element, such as GRAPH_PARAM
                                                    // after an empty VAR_PARAM, stays current, and the
                                                    // GRAPH_PARAM loop examines it without reading
                                                    // first.
                                                    bReadGraphParam = false;
                                                    break;
                                                }
                                                bNotInPoint = bReadGraphParam = bReadGraphPoints = false;
                                                break;
                                            }

                                            // When Count_Param is 0 or doesn't parse, no Param
                                            // children are read, and the next pass of this loop
                                            // reads on to the following section.
                                            if (ushort.TryParse(textReader.GetAttribute("Count_Param"),
                                                    System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                            {
                                                if (tempUIntValue > 0)
                                                {
                                                    // Reads the Param children until </VAR_PARAM>. On
                                                    // that end tag the flag is cleared, so the check
                                                    // above stops on the end tag instead of reading
                                                    // further.
                                                    while (textReader.Read())
                                                    {
                                                        if (textReader.NodeType == XmlNodeType.EndElement)
                                                        {
                                                            if (textReader.Name == "VAR_PARAM")
                                                            {
                                                                bReadVarParam = false;
                                                                break;
                                                            }
                                                            // Any other end tag also ends the child loop and
                                                            // leaves the reader on it.
                                                            break;
                                                        }
                                                        if (textReader.NodeType == XmlNodeType.Element)
                                                        {
                                                            if (textReader.Name == "Param")
                                                            {
                                                                // Each Param with a numeric Num_P is passed to
                                                                // InsertParam with its DATA text; a Param whose
                                                                // Num_P doesn't parse is skipped.
                                                                if (ushort.TryParse(textReader.GetAttribute("Num_P"),
                                                                        System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                                                {
                                                                    ushort ui_Num_P = tempUIntValue;
                                                                    string str_Data = textReader.GetAttribute("DATA");

                                                                    ttt.InsertParam(ui_Num_P, str_Data);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // An element other than Param ends the child loop
                                                                // and stays current.
                                                                break;
                                                            }

                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }

                                    while (true)
                                    {
                                        // Same pattern as the VAR_PARAM loop: it reads only when
                                        // its flag is set and stops on an end tag.
                                        if (bReadGraphParam && !textReader.Read() || (textReader.NodeType == XmlNodeType.EndElement))
                                            break;

                                        if (textReader.NodeType == XmlNodeType.Element)
                                        {
                                            if (textReader.Name != "GRAPH_PARAM")
                                            {
                                                if (textReader.Name != "PUNKT")
                                                {
                                                    // Any element other than GRAPH_PARAM or PUNKT stays
                                                    // current for the first point loop, whose flag is
                                                    // cleared so it examines that element before
                                                    // reading.
                                                    bReadGraphPoints = false;
                                                    break;
                                                }
                                                bReadGraphPoints = bNotInPoint = false;
                                                break;
                                            }
                                            // From here on this loop reads before each check, even
                                            // if it started on a node left by the VAR_PARAM loop.
                                            bReadGraphParam = true;

                                            if (ushort.TryParse(textReader.GetAttribute("Count_Param"),
                                                    System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                            {
                                                if (tempUIntValue > 0)
                                                {
                                                    while (textReader.Read())
                                                    {
                                                        if (textReader.NodeType == XmlNodeType.EndElement)
                                                        {
                                                            // On </GRAPH_PARAM> the flag is cleared, so the
                                                            // check above stops on this end tag. Any end tag
                                                            // other than </PUNKT> simply ends the child loop.
                                                            if (textReader.Name == "GRAPH_PARAM")
                                                            {
                                                                bReadGraphParam = false;
                                                            }
                                                            if (textReader.Name != "PUNKT")
                                                            {
                                                                break;
                                                            }
                                                            // A </PUNKT> also tells the first point loop not to
                                                            // read, so it stops on this end tag.
                                                            bReadGraphPoints = bReadGraphParam = false;
                                                            break;
                                                        }
                                                        if (textReader.NodeType == XmlNodeType.Element)
                                                        {
                                                            if (textReader.Name == "Param")
                                                            {
                                                                if (ushort.TryParse(textReader.GetAttribute("Num_P"),
                                                                        System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                                                {
                                                                    ushort ui_Num_P = tempUIntValue;
                                                                    string str_Data = textReader.GetAttribute("DATA");

                                                                    // Graph parameters go to the entry through
                                                                    // InsertGraph, keyed by Num_P like the VAR_PARAM
                                                                    // values.
                                                                    ttt.InsertGraph(ui_Num_P, str_Data);
                                                                }

                                                            }
                                                            else
                                                            {
                                                                break;
                                                            }
                                                        }

                                                    }

                                                }
                                            }
                                        }
                                    }

                                    while (true)
                                    {
                                        // Loop for the first point series, GRAPH_POINTS_PARAM,
                                        // following the same pattern.
                                        if (bReadGraphPoints && !textReader.Read() || (textReader.NodeType == XmlNodeType.EndElement))
                                            break;

                                        if (textReader.NodeType == XmlNodeType.Element)
                                        {

                                            if (textReader.Name != "GRAPH_POINTS_PARAM")
                                            {
                                                if (textReader.Name != "PUNKT")
                                                {
                                                    // An element other than GRAPH_POINTS_PARAM or PUNKT
                                                    // ends this loop without changing bReadGraphPoints2,
                                                    // so the next loop starts by reading on from it.
                                                    break;
                                                }
                                                // If the next PUNKT has been reached, the step loop
                                                // is told to handle it without reading.
                                                bNotInPoint = false;
                                                break;
                                            }
                                            // From here on this loop reads before each check, as
                                            // the GRAPH_PARAM loop does.
                                            bReadGraphPoints = true;

                                            if (ushort.TryParse(textReader.GetAttribute("Count_Param"),
                                                    System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                            {
                                                if (tempUIntValue > 0)
                                                {
                                                    while (textReader.Read())
                                                    {
                                                        if (textReader.NodeType == XmlNodeType.EndElement)
                                                        {
                                                            if (textReader.Name == "GRAPH_POINTS_PARAM")
                                                            {
                                                                bReadGraphPoints = false;
                                                            }
                                                            if (textReader.Name != "PUNKT")
                                                            {
                                                                break;
                                                            }
                                                            // A </PUNKT> here clears the flags of all three
                                                            // point loops, so each of them stops on this end tag
                                                            // without reading.
                                                            bReadGraphPoints3 = bReadGraphPoints2 = bReadGraphPoints = false;
                                                            break;
                                                        }
                                                        if (textReader.NodeType == XmlNodeType.Element)
                                                        {
                                                            if (textReader.Name == "Param")
                                                            {
                                                                if (ushort.TryParse(textReader.GetAttribute("Num_P"),
                                                                        System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                                                {
                                                                    ushort ui_Num_P = tempUIntValue;
                                                                    // DATA_X and DATA_Y are parsed by
                                                                    // proc.ReadDoubleTryParse with NumberStyles.Number.
                                                                    // A point is inserted only when Num_P and both
                                                                    // coordinates parse; for example, Num_P="0"
                                                                    // DATA_X="1.5" DATA_Y="-3" gives index 0 at (1.5,
                                                                    // -3).
                                                                    if (proc_func_const.proc.ReadDoubleTryParse(textReader, "DATA_X", out tempDoubleValue, System.Globalization.NumberStyles.Number))
                                                                    {

                                                                        double doub_data_x = tempDoubleValue;

                                                                        if (proc_func_const.proc.ReadDoubleTryParse(textReader, "DATA_Y", out tempDoubleValue, System.Globalization.NumberStyles.Number))
                                                                        {
                                                                            double doub_data_y = tempDoubleValue;

                                                                            ttt.InsertGraphPoint(ui_Num_P, doub_data_x, doub_data_y);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    while (true)
                                    {
                                        // Loop for the second point series, GRAPH2_POINTS_PARAM,
                                        // with the same pattern; its points go to the entry
                                        // through InsertGraphPoint2.
                                        if (bReadGraphPoints2 && !textReader.Read() || (textReader.NodeType == XmlNodeType.EndElement))
                                            break;

                                        if (textReader.NodeType == XmlNodeType.Element)
                                        {

                                            if (textReader.Name != "GRAPH2_POINTS_PARAM")
                                            {
                                                if (textReader.Name != "PUNKT")
                                                {
                                                    break;
                                                }
                                                bNotInPoint = false;
                                                break;
                                            }

                                            if (ushort.TryParse(textReader.GetAttribute("Count_Param"),
                                                    System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                            {
                                                if (tempUIntValue > 0)
                                                {
                                                    while (textReader.Read())
                                                    {
                                                        if (textReader.NodeType == XmlNodeType.EndElement)
                                                        {
                                                            if (textReader.Name == "GRAPH2_POINTS_PARAM")
                                                            {
                                                                bReadGraphPoints2 = false;
                                                            }
                                                            if (textReader.Name != "PUNKT")
                                                            {
                                                                break;
                                                            }
                                                            // A </PUNKT> here clears this loop's flag and the
                                                            // third series' flag, so the last loop stops on the
                                                            // end tag.
                                                            bReadGraphPoints2 = bReadGraphPoints3 = false;
                                                            break;
                                                        }
                                                        if (textReader.NodeType == XmlNodeType.Element)
                                                        {
                                                            if (textReader.Name == "Param")
                                                            {
                                                                if (ushort.TryParse(textReader.GetAttribute("Num_P"),
                                                                        System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                                                {
                                                                    ushort ui_Num_P = tempUIntValue;
                                                                    if (proc_func_const.proc.ReadDoubleTryParse(textReader, "DATA_X", out tempDoubleValue, System.Globalization.NumberStyles.Number))
                                                                    {

                                                                        double doub_data_x = tempDoubleValue;

                                                                        if (proc_func_const.proc.ReadDoubleTryParse(textReader, "DATA_Y", out tempDoubleValue, System.Globalization.NumberStyles.Number))
                                                                        {
                                                                            double doub_data_y = tempDoubleValue;

                                                                            ttt.InsertGraphPoint2(ui_Num_P, doub_data_x, doub_data_y);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    while (true)
                                    {
                                        // Loop for the third point series, GRAPH3_POINTS_PARAM,
                                        // read through InsertGraphPoint3; it is the last section
                                        // read for a step.
                                        if (bReadGraphPoints3 && !textReader.Read() || (textReader.NodeType == XmlNodeType.EndElement))
                                            break;

                                        if (textReader.NodeType == XmlNodeType.Element)
                                        {

                                            if (textReader.Name != "GRAPH3_POINTS_PARAM")
                                            {
                                                if (textReader.Name != "PUNKT")
                                                {
                                                    break;
                                                }
                                                bNotInPoint = false;
                                                break;
                                            }

                                            if (ushort.TryParse(textReader.GetAttribute("Count_Param"),
                                                    System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                            {
                                                if (tempUIntValue > 0)
                                                {
                                                    while (textReader.Read())
                                                    {
                                                        if (textReader.NodeType == XmlNodeType.EndElement)
                                                        {
                                                            if (textReader.Name == "GRAPH3_POINTS_PARAM")
                                                            {
                                                                bReadGraphPoints3 = false;
                                                            }
                                                            if (textReader.Name != "PUNKT")
                                                            {
                                                                break;
                                                            }
                                                            // On </PUNKT> only this loop's own flag needs
                                                            // clearing, since no later section loop follows.
                                                            bReadGraphPoints3 = false;
                                                            break;
                                                        }
                                                        if (textReader.NodeType == XmlNodeType.Element)
                                                        {
                                                            if (textReader.Name == "Param")
                                                            {
                                                                if (ushort.TryParse(textReader.GetAttribute("Num_P"),
                                                                        System.Globalization.NumberStyles.Integer, Ci, out tempUIntValue))
                                                                {
                                                                    ushort ui_Num_P = tempUIntValue;
                                                                    if (proc_func_const.proc.ReadDoubleTryParse(textReader, "DATA_X", out tempDoubleValue, System.Globalization.NumberStyles.Number))
                                                                    {

                                                                        double doub_data_x = tempDoubleValue;

                                                                        if (proc_func_const.proc.ReadDoubleTryParse(textReader, "DATA_Y", out tempDoubleValue, System.Globalization.NumberStyles.Number))
                                                                        {
                                                                            double doub_data_y = tempDoubleValue;

                                                                            ttt.InsertGraphPoint3(ui_Num_P, doub_data_x, doub_data_y);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    // Returns to the step loop, which reads the next node unless a
                                    // section loop already stopped on the next PUNKT.
                                    continue;
                                }

                                // After the sections, only elements named Parametrs_RETOM are let
                                // through, and their content is not read here. Any other element
                                // name ends the step loop, and the outer loop then skips every
                                // element that is not PROVERKI.
                                if (textReader.Name != "Parametrs_RETOM")
                                {
                                    break;
                                }
                                // After a Parametrs_RETOM element, the step loop reads the next
                                // node itself again.
                                bNotInPoint = true;
                            }//while(true)
                        }

                    }//if(вершина считана верно)
                }//while
                // Reached only without an exception, once the whole file has been read.
                textReader.Close();
            }
            catch (XmlException xx)
            {
                // A malformed XML document shows the parser message. bret is not changed here, so
                // Load still returns true, and whatever was read before the error stays in the
                // list.
                proc.ShowError(String.Format("{0}", xx.Message), "Ошибка");
            }
            catch (Exception x)
            {
                // Other failures, such as a missing file or a malformed SoftwareVersion, are
                // reported and returned as false only for a file other than the default one. For
                // the default file they pass silently, and Load returns true.
                if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.AKA_KEDR_PRM")) == -1)
                {
                    proc.ShowError(String.Format("Ошибка чтения или отсутствует файл ({0})", x.Message), "Не удалось произвести чтение данных протокола проверки АКА КЕДР ПРМ");
                    bret = false;
                }
            }
            if (bboolSilentError)
            {
                proc.ShowError("При чтении файла протокола произошла ошибка. Сообщите разработчикам об ошибке и передайте им файл",
                    "Ошибка чтения");
            }
            // boLoadGood takes the same value that Load returns.
            boLoadGood = bret;
            return bret;
        }
    }

}
