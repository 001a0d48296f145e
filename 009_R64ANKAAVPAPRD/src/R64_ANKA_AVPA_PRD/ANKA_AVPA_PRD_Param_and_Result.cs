/*
 * Holds the list of check items and moves it to and from an XML protocol file. The constructor
 * calls Init, which adds fifteen default items, each identified by its byNumberProv number. Save
 * writes a RETOM-HF64 document: an Info element with the time and assembly version, then one PUNKT
 * per item. Each PUNKT carries the item's parameter strings, graph strings and graph points,
 * followed by whatever the item writes itself. Load walks the same layout in one forward pass of
 * an XmlTextReader, resets the list through Clear and Init, and matches each PUNKT to an item by
 * N_P. It therefore depends on the element order Save produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using common_sp;
using System.Globalization;
using System.Reflection;
using proc_func_const;

namespace R64_ANKA_AVPA_PRD
{
    public class ANKA_AVPA_PRD_Param_and_Result : List<ListParamProverka>
    {
        public uint byCountProv { get; set; }

        /// <summary>
        /// Invariant culture for every count, index and coordinate written and parsed here, so
        /// numbers use a dot as decimal separator whatever the machine's locale; Save and Load must
        /// keep the same culture for a file to read back.
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// A new list always starts with the fifteen items of Init.
        /// </summary>
        public ANKA_AVPA_PRD_Param_and_Result()
            : base()
        {
            Init();
        }

        #region ***** Методы *****

        /// <summary>
        /// Appends without clearing. Load calls Clear first; calling Init twice without it would
        /// give duplicate byNumberProv numbers, and Load's lookup only ever finds the first of
        /// them. The order here is the PUNKT order Save writes, and N in the file is just the index
        /// in this order.
        /// </summary>
        public void Init()
        {
            // One item per row of the check list (ListBoxItems_ANKA_AVPA_PRD).
            this.Add(new ListParamProverka(0, 75, 0)); // Файл, предприятие, объект, присоединение
            this.Add(new ListParamProverka(300, 3, 0)); // Инвертор И6: сопротивление изоляции
            this.Add(new ListParamProverka(27, 150, 0)); // Инвертор И6: электрические характеристики
            this.Add(new ListParamProverka(301, 3, 0)); // АНКА ПРД: сопротивление изоляции
            this.Add(new ListParamProverka(3, 20, 0)); // АНКА ПРД: напряжения блока питания
            this.Add(new ListParamProverka(18, 100, 0)); // Напряжение срабатывания и возврата реле
            this.Add(new ListParamProverka(19, 100, 0)); // Частоты и выходные напряжения
            this.Add(new ListParamProverka(24, 150, 0)); // Длительность посылки команд
            this.Add(new ListParamProverka(302, 4, 0)); // АВПА ПРД: сопротивление изоляции
            this.Add(new ListParamProverka(305, 20, 0)); // АВПА ПРД: напряжения блока питания
            this.Add(new ListParamProverka(5, 20, 0)); // Несущие частоты
            this.Add(new ListParamProverka(30, 200, 1)); // Частотная характеристика фильтра Фкан
            this.Add(new ListParamProverka(33, 200, 2)); // Избирательность ЛФ
            this.Add(new ListParamProverka(34, 200, 2)); // Частотная характеристика ПФВЧ-1
            this.Add(new ListParamProverka(20, 100, 2)); // Выходная мощность передатчика
        }

        public bool Save(string xmlfile = "LAST.ANKA_AVPA_PRD")
        {
            bool isGood = true;

            // Относительный путь, только для последней проверки
            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.ANKA_AVPA_PRD")) != -1)
            {
                // Only a path containing what proc.GetFileName returns for the last-check name is
                // prefixed with proc.GetMDD's folder; any other path is used as given. Load
                // applies the same rule, so both reach the same file.
                xmlfile = proc.GetMDD("\\Example Works\\Ретом ВЧ64\\") + xmlfile;
            }

            try
            {
                // The writer creates or overwrites the file in UTF-8. Indented formatting adds
                // whitespace nodes between elements; Load's loops pass over them because they are
                // neither elements nor end tags.
                XmlTextWriter xmlWrText = new XmlTextWriter(xmlfile, Encoding.UTF8);
                xmlWrText.Formatting = Formatting.Indented;

                xmlWrText.WriteStartDocument();

                xmlWrText.WriteStartElement("RETOM-HF64");
                xmlWrText.WriteStartElement("Info");
                // Info must come before PROVERKI, since Load reads items only after a version has
                // been seen. The time is in round-trip form, and the version is the running
                // assembly's, which Load compares with 1.2.10.
                xmlWrText.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                xmlWrText.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                xmlWrText.WriteEndElement();

                xmlWrText.WriteStartElement("PROVERKI");
                int iCount = this.Count;
                // COUNT_PUNKT is the number of items; Load uses it only to check that there is at
                // least one.
                xmlWrText.WriteAttributeString("COUNT_PUNKT", iCount.ToString(Ci));

                for (int i = 0; i < iCount; i++)
                {
                    ListParamProverka lstPPrv = this[i];

                    int iiCount = 0;
                    xmlWrText.WriteComment("Данные " + i.ToString(Ci) + " пункта");
                    xmlWrText.WriteStartElement("PUNKT");
                    // N is the item's position and N_P its byNumberProv; Load finds the item by
                    // N_P alone.
                    xmlWrText.WriteAttributeString("N", i.ToString(Ci));
                    xmlWrText.WriteAttributeString("N_P", lstPPrv.byNumberProv.ToString(Ci));
                    xmlWrText.WriteStartElement("VAR_PARAM");
                    // Count_Param is 0 for a null collection. With no Param children the writer
                    // closes VAR_PARAM as a self-closing element, which Load detects through
                    // IsEmptyElement.
                    xmlWrText.WriteAttributeString("Count_Param", (lstPPrv.CollectionParam != null ? lstPPrv.CollectionParam.Count.ToString(Ci) : "0"));
                    if (lstPPrv.CollectionParam != null)
                    {
                        iiCount = lstPPrv.CollectionParam.Count;
                        if (iiCount > 0)
                        {
                            for (int ii = 0; ii < iiCount; ii++)
                            {
                                xmlWrText.WriteStartElement("Param");
                                xmlWrText.WriteAttributeString("Num_P", ii.ToString(Ci));
                                string strData = lstPPrv.CollectionParam[ii];
                                xmlWrText.WriteAttributeString("DATA", strData);
                                xmlWrText.WriteEndElement();
                            }
                        }
                    }

                    xmlWrText.WriteEndElement();
                    // GRAPH_PARAM follows VAR_PARAM in the same Num_P and DATA form; Load reads
                    // the three groups only in this order.
                    xmlWrText.WriteStartElement("GRAPH_PARAM");
                    xmlWrText.WriteAttributeString("Count_Param", (lstPPrv.CollectionGraph != null ? lstPPrv.CollectionGraph.Count.ToString(Ci) : "0"));
                    if (lstPPrv.CollectionGraph != null)
                    {
                        iiCount = lstPPrv.CollectionGraph.Count;
                        if (iiCount > 0)
                        {
                            for (int ii = 0; ii < iiCount; ii++)
                            {
                                xmlWrText.WriteStartElement("Param");
                                xmlWrText.WriteAttributeString("Num_P", ii.ToString(Ci));
                                string strData = lstPPrv.CollectionGraph[ii];
                                xmlWrText.WriteAttributeString("DATA", strData);
                                xmlWrText.WriteEndElement();
                            }
                        }
                    }
                    xmlWrText.WriteEndElement();

                    xmlWrText.WriteStartElement("GRAPH_POINTS_PARAM");
                    // Points are stored as DATA_X and DATA_Y in invariant culture; for example the
                    // point (1.5, -3) is written as "1.5" and "-3".
                    xmlWrText.WriteAttributeString("Count_Param", (lstPPrv.CollectionPoints != null ? lstPPrv.CollectionPoints.Count.ToString(Ci) : "0"));
                    if (lstPPrv.CollectionPoints != null)
                    {
                        iiCount = lstPPrv.CollectionPoints.Count;
                        if (iiCount > 0)
                        {
                            for (int ii = 0; ii < iiCount; ii++)
                            {
                                xmlWrText.WriteStartElement("Param");
                                xmlWrText.WriteAttributeString("Num_P", ii.ToString(Ci));
                                Point pt = lstPPrv.CollectionPoints[ii];
                                xmlWrText.WriteAttributeString("DATA_X", pt.X.ToString(Ci));
                                xmlWrText.WriteAttributeString("DATA_Y", pt.Y.ToString(Ci));
                                xmlWrText.WriteEndElement();
                            }
                        }
                    }
                    xmlWrText.WriteEndElement();
                    // The item adds its own content inside PUNKT after the three groups and before
                    // PUNKT closes. Load passes over this part without giving any of it to the
                    // item.
                    lstPPrv.WriteParametrs_RETOM(xmlWrText);
                    xmlWrText.WriteEndElement();
                }

                xmlWrText.WriteEndElement();
                xmlWrText.WriteEndElement();
                xmlWrText.WriteEndDocument();
                xmlWrText.Flush();
                xmlWrText.Close();
            }
            catch
            {
                // Any exception while opening or writing, such as a locked or unreachable path,
                // ends in this error box and a false result.
                isGood = false;
                proc.ShowError(("Не удалось произвести запись данных АНКА АВПА ПРД"), 
                    "Ошибка записи");
            }
            return isGood;
        }
        /// <summary>
        /// Result of the most recent Load, assigned on each of its return paths.
        /// </summary>
        bool boLoadGood;
        public bool Load_()
        {
            return true;
        }

        public bool Load(string xmlfile = "LAST.ANKA_AVPA_PRD")
        {
            // Load returns false when the user declines an older file, or when a file other than
            // the last-check one cannot be read. A missing or unreadable last-check file, and any
            // XmlException, still lead to true after their handling.
            bool isGood = true;
            bool isCrush = false;
            // Относительный путь, только для последней проверки

            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.ANKA_AVPA_PRD")) != -1)
            {
                xmlfile = proc.GetMDD("\\Example Works\\Ретом ВЧ64\\") + xmlfile;
            }

            try
            {
                Version version = new Version();
                Version versionRef = new Version(1, 2, 10);
                bool boOldAccepted = false;

                XmlTextReader xmlRdText = new XmlTextReader(xmlfile);
                // With XmlResolver set to null, no external DTD or entity is fetched while
                // reading.
                xmlRdText.XmlResolver = null;

                ushort ui = 0;
                double db;
                // The outer loop reacts only to Info and PROVERKI elements. Everything inside a
                // PROVERKI with at least one item is consumed by the nested loops below. Any other
                // node is read past and ignored.
                while (!xmlRdText.EOF)
                {
                    xmlRdText.Read();

                    if (xmlRdText.NodeType == XmlNodeType.Element)
                    {
                        if (xmlRdText.Name == ("Info"))
                        {
                            string strFileVersion = xmlRdText.GetAttribute("SoftwareVersion");
                            // new Version throws for a missing or malformed SoftwareVersion, and
                            // that exception lands in the general catch.
                            version = new Version(strFileVersion);
                            string strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                            if (strVersion != strFileVersion)
                            {
                                if (version < versionRef)
                                {
                                    // When proc.OldFileDeclined(false) returns true, reading
                                    // stops: the reader is closed, and false is both returned and
                                    // stored in boLoadGood.
                                    if (proc.OldFileDeclined(false))
                                    {
                                        xmlRdText.Close();
                                        return boLoadGood = isGood = isCrush = false; 
                                    }
                                    boOldAccepted = true;
                                }
                            }
                            continue;
                        }

                        // Items are read only when the file's version is at least 1.2.10, or when
                        // the user agreed to go on loading an older file. Until an
                        // Info element has been read, version is a default Version (0.0), which is
                        // less than versionRef. So a PROVERKI element that comes before Info is
                        // skipped. Save always writes Info first, which keeps this order valid.
                        if (!(version < versionRef) || boOldAccepted)
                        {
                            if (xmlRdText.Name == ("PROVERKI"))
                            {
                                if (ushort.TryParse(xmlRdText.GetAttribute("COUNT_PUNKT"),
                                    NumberStyles.Integer, Ci, out ui))
                                {
                                    // COUNT_PUNKT must parse and be at least 1. Otherwise the list
                                    // stays as it was, and the PROVERKI children are left to the
                                    // outer loop, which ignores them.
                                    if (ui >= 1)
                                    {
                                        // Clear then Init resets every item to its default before
                                        // the file's data is applied, so an item absent from the
                                        // file keeps Init's values, not data from an earlier load.
                                        Clear();
                                        Init();

                                        ushort ui_N_P = 0;

                                        bool isRead = true;
                                        // isRead is false when an inner loop has already stopped
                                        // on the next PUNKT start. In that case this loop looks at
                                        // that node again instead of reading past it.
                                        while (isRead ? xmlRdText.Read() : true)
                                        {
                                            if (xmlRdText.NodeType == XmlNodeType.EndElement)
                                            {
                                                if (xmlRdText.Name == ("PROVERKI"))
                                                {
                                                    break;
                                                }
                                            }

                                            // Only PUNKT and Parametrs_RETOM elements keep this
                                            // loop going. The first other element at this level,
                                            // or the PROVERKI end tag, ends it.
                                            if (xmlRdText.NodeType == XmlNodeType.Element)
                                            {
                                                if (xmlRdText.Name == ("PUNKT"))
                                                {
                                                    ushort.TryParse(xmlRdText.GetAttribute("N"),
                                                        NumberStyles.Integer, Ci, out ui);
                                                    // If N_P does not parse, this PUNKT is not handled.
                                                    // The next element met here is its VAR_PARAM, which
                                                    // is neither PUNKT nor Parametrs_RETOM, so the whole
                                                    // PROVERKI loop ends.
                                                    if (ushort.TryParse(xmlRdText.GetAttribute("N_P"),
                                                        NumberStyles.Integer, Ci, out ui))
                                                    {
                                                        ui_N_P = ui;
                                                        // Items are matched by N_P, not by position: for
                                                        // example N_P 33 updates the item Init made with
                                                        // number 33, wherever it sits. An unknown N_P adds a
                                                        // new item at the end. Either way lstPPrv.Clear is
                                                        // called before any data from the file is inserted.
                                                        ListParamProverka lstPPrv = this.FirstOrDefault<ListParamProverka>(t =>
                                                        {
                                                            return ((t.byNumberProv == ui_N_P));
                                                        });

                                                        if (lstPPrv == null)
                                                        {
                                                            lstPPrv = new ListParamProverka(ui_N_P, 0, 0, new string[0]);
                                                            this.Add(lstPPrv);
                                                        }
                                                        lstPPrv.Clear();

                                                        // Three phases follow, one per group in Save's
                                                        // order: VAR_PARAM, GRAPH_PARAM, GRAPH_POINTS_PARAM.
                                                        // Each flag starts true so its loop reads a fresh
                                                        // node. Setting a flag false makes its loop re-check
                                                        // the node it already stands on. This is how an end
                                                        // tag, or the next PUNKT found by an inner loop, is
                                                        // handed on to the phase loop or to the next phase.
                                                        bool isVarParam = true;
                                                        bool isGraph = true;
                                                        bool isGraphPoints = true;
                                                        while (isVarParam ? xmlRdText.Read() : true)
                                                        {
                                                            // The first end tag ends this phase. After a
                                                            // complete Param list it is </VAR_PARAM>, which the
                                                            // inner loop leaves as the current node.
                                                            if (xmlRdText.NodeType == XmlNodeType.EndElement)
                                                            {
                                                                break;
                                                            }

                                                            if (xmlRdText.NodeType == XmlNodeType.Element)
                                                            {
                                                                if (xmlRdText.Name == ("VAR_PARAM"))
                                                                {
                                                                    // A self-closing VAR_PARAM, as Save writes for an
                                                                    // empty or null collection, has no end tag, so the
                                                                    // phase ends at once and the next phase reads on
                                                                    // from here.
                                                                    if (xmlRdText.IsEmptyElement)
                                                                    {
                                                                        break;
                                                                    }
                                                                    if (ushort.TryParse(
                                                                        xmlRdText.GetAttribute("Count_Param"),
                                                                        NumberStyles.Integer, Ci,
                                                                        out ui))
                                                                    {
                                                                        // Count_Param only decides whether the children are
                                                                        // read at all; how many Param entries are inserted
                                                                        // depends on the elements actually present. Each
                                                                        // Param goes to InsertParam at its Num_P index with
                                                                        // its DATA string. A Param whose Num_P does not
                                                                        // parse is skipped.
                                                                        if (ui > 0)
                                                                        {
                                                                            while (xmlRdText.Read())
                                                                            {
                                                                                if (xmlRdText.NodeType == XmlNodeType.EndElement)
                                                                                {
                                                                                    if (xmlRdText.Name == ("VAR_PARAM"))
                                                                                    {
                                                                                        isVarParam = false;
                                                                                    }
                                                                                    break;
                                                                                }
                                                                                if (xmlRdText.NodeType == XmlNodeType.Element)
                                                                                {
                                                                                    if (xmlRdText.Name == ("Param"))
                                                                                    {
                                                                                        if (ushort.TryParse(
                                                                                            xmlRdText.GetAttribute("Num_P"),
                                                                                            NumberStyles.Integer, Ci,
                                                                                            out ui))
                                                                                        {
                                                                                            ushort us_IDx = ui;
                                                                                            string str = xmlRdText.GetAttribute("DATA");
                                                                                            lstPPrv.InsertParam(us_IDx, str);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Any element other than Param stops the inner loop
                                                                                        // with isVarParam still true, so the phase loop goes
                                                                                        // on reading from the next node.
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // A PUNKT start met here means the current item had
                                                                    // no groups. All later phases are switched to
                                                                    // re-check this same node, and finally the PROVERKI
                                                                    // loop handles it as the next item.
                                                                    if (xmlRdText.Name == ("PUNKT"))
                                                                    {
                                                                        isGraph = false;
                                                                        isGraphPoints = false;
                                                                        isRead = false;
                                                                    }
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        while (isGraph ? xmlRdText.Read() : true)
                                                        {
                                                            if (xmlRdText.NodeType == XmlNodeType.EndElement)
                                                            {
                                                                break;
                                                            }

                                                            if (xmlRdText.NodeType == XmlNodeType.Element)
                                                            {
                                                                if (xmlRdText.Name == ("GRAPH_PARAM"))
                                                                {
                                                                    // Same shortcut as for a self-closing VAR_PARAM.
                                                                    if (xmlRdText.IsEmptyElement)
                                                                    {
                                                                        break;
                                                                    }
                                                                    if (ushort.TryParse(
                                                                        xmlRdText.GetAttribute("Count_Param"),
                                                                        NumberStyles.Integer, Ci,
                                                                        out ui))
                                                                    {
                                                                        if (ui > 0)
                                                                        {
                                                                            while (xmlRdText.Read())
                                                                            {
                                                                                if (xmlRdText.NodeType == XmlNodeType.EndElement)
                                                                                {
                                                                                    if (xmlRdText.Name == ("GRAPH_PARAM"))
                                                                                    {
                                                                                        isGraph = false;
                                                                                    }
                                                                                    else if ((xmlRdText.Name == ("PUNKT")))
                                                                                    {
                                                                                        isGraphPoints = false;
                                                                                        isGraph = false;
                                                                                    }
                                                                                    break;
                                                                                }
                                                                                if (xmlRdText.NodeType == XmlNodeType.Element)
                                                                                {
                                                                                    if (xmlRdText.Name == ("Param"))
                                                                                    {
                                                                                        if (ushort.TryParse(
                                                                                            xmlRdText.GetAttribute("Num_P"),
                                                                                            NumberStyles.Integer, Ci,
                                                                                            out ui))
                                                                                        {
                                                                                            ushort us_IDx = ui;
                                                                                            string str = xmlRdText.GetAttribute("DATA");
                                                                                            // Graph strings go to InsertGraph at their Num_P
                                                                                            // index, as parameter strings did in the first
                                                                                            // phase.
                                                                                            lstPPrv.InsertGraph(us_IDx, str);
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
                                                                else
                                                                {
                                                                    if (xmlRdText.Name == ("PUNKT"))
                                                                    {
                                                                        // As in the first phase, a PUNKT start found here
                                                                        // skips the points phase and is handed on to the
                                                                        // PROVERKI loop.
                                                                        isGraphPoints = isRead = false;
                                                                    }
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        while (isGraphPoints ? xmlRdText.Read() : true)
                                                        {
                                                            if (xmlRdText.NodeType == XmlNodeType.EndElement)
                                                            {
                                                                break;
                                                            }

                                                            if (xmlRdText.NodeType == XmlNodeType.Element)
                                                            {
                                                                // GRAPH_POINTS_PARAM has no self-closing check. With
                                                                // Count_Param 0 no children are read, and the phase
                                                                // loop reads on to the next end tag or element,
                                                                // which then ends the phase.
                                                                if (xmlRdText.Name == ("GRAPH_POINTS_PARAM"))
                                                                {
                                                                    if (ushort.TryParse(
                                                                        xmlRdText.GetAttribute("Count_Param"),
                                                                        NumberStyles.Integer, Ci,
                                                                        out ui))
                                                                    {
                                                                        if (ui > 0)
                                                                        {
                                                                            while (xmlRdText.Read())
                                                                            {
                                                                                if (xmlRdText.NodeType == XmlNodeType.EndElement)
                                                                                {
                                                                                    if (xmlRdText.Name == ("GRAPH_POINTS_PARAM") ||
                                                                                        xmlRdText.Name == ("PUNKT"))
                                                                                    {
                                                                                        isGraphPoints = false;
                                                                                    }
                                                                                    break;
                                                                                }
                                                                                if (xmlRdText.NodeType == XmlNodeType.Element)
                                                                                {
                                                                                    if (xmlRdText.Name == ("Param"))
                                                                                    {
                                                                                        if (ushort.TryParse(
                                                                                            xmlRdText.GetAttribute("Num_P"),
                                                                                            NumberStyles.Integer, Ci,
                                                                                            out ui))
                                                                                        {
                                                                                            ushort us_IDx = ui;

                                                                                            // A point is inserted only when both DATA_X and
                                                                                            // DATA_Y parse through proc.ReadDoubleTryParse. A
                                                                                            // point missing either value is dropped, and the
                                                                                            // other points keep their own Num_P index.
                                                                                            if (proc.ReadDoubleTryParse(xmlRdText, "DATA_X", out db, NumberStyles.Number))
                                                                                            {
                                                                                                double dbX = db;
                                                                                                if (proc.ReadDoubleTryParse(xmlRdText, "DATA_Y", out db, NumberStyles.Number))
                                                                                                {
                                                                                                    double dbY = db;
                                                                                                    lstPPrv.InsertGraphPoint(us_IDx, dbX, dbY);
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
                                                                else
                                                                {
                                                                    if (xmlRdText.Name == ("PUNKT"))
                                                                    {
                                                                        // Only a PUNKT start switches the PROVERKI loop to
                                                                        // re-check the current node. For any other element
                                                                        // found here, the PROVERKI loop reads on past it.
                                                                        isRead = false;
                                                                    }
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (xmlRdText.Name == ("Parametrs_RETOM"))
                                                {
                                                    // Parametrs_RETOM only switches normal reading back
                                                    // on; its content is not passed to any item here.
                                                    isRead = true;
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
                    }
                }

                xmlRdText.Close();
            }
            catch (XmlException ex)
            {
                // An XmlException shows its message but leaves isGood true, so Load still returns
                // true, keeping whatever items were read before the error.
                proc.ShowError(string.Format("{0}",
                    ex.Message), "Ошибка");
            }
            catch (Exception ex)
            {
                // Other exceptions, such as a missing file, are reported and make Load return
                // false only for a file other than the last-check one. For the last-check file
                // they pass silently and Load returns true, for example when that file does not
                // exist yet.
                if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.ANKA_AVPA_PRD")) == -1)
                {
                    proc.ShowError(string.Format("Ошибка чтения или отсутствует файл ({0})",
                        ex.Message), "Не удалось произвести чтение данных протокола проверки АНКА АВПА ПРД");
                    isGood = false;
                }
            }

            if (isCrush)
            {
                proc.ShowError("При чтении файла протокола произошла ошибка. " +
                    "Сообщите разработчикам об ошибке и передайте им файл", "Ошибка чтения");
            }

            // boLoadGood keeps the same value that is returned.
            return boLoadGood = isGood;
        }

        #endregion
    }
}
