/*
 * Stores a list of numbered check items as an indented XML file and reads the file back into the
 * same list. Each item carries parameter strings, graph strings and three point curves. Init seeds
 * a fixed default set. Save writes the items in list order, one PUNKT element each, with its
 * sections in a fixed order. Load and the file-reading Load_ overload walk that file forward with
 * one XmlTextReader, following the section order rather than looking elements up by name; after
 * their version checks they call Clear and Init, then fill items matched by number and append
 * unknown numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using proc_func_const;
using common_sp;
using System.Globalization;
using System.Reflection;


namespace R64_PVZU_E
{
    /// <summary>
    /// The list itself is the data: each element is one check item identified by its byNumberProv
    /// number, and Save writes the elements in list order. Numbers need not be unique or sorted:
    /// Init puts 108 between 8 and 9 and uses 15 twice.
    /// </summary>
    public class PVZU_E_Param_and_Result : List<ListParamProverka>
    {
        public uint byCountProv { get; set; }
        /// <summary>
        /// Invariant culture for every number Save writes and every integer attribute the loaders
        /// parse, so the file does not depend on the machine's regional settings. For example, 0.5
        /// is written as "0.5" and not "0,5".
        /// </summary>
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Result of the latest Load or Load_(string) call. Both set it right before returning,
        /// including the early return when the user declines an old file.
        /// </summary>
        private bool boLoadGood;

        /// <summary>
        /// Seeds the default items, so a new instance already holds the fixed set before any file
        /// is loaded.
        /// </summary>
        public PVZU_E_Param_and_Result()
        {
            Init();

        }

        /// <summary>
        /// Appends the default items to whatever the list already holds and does not clear first;
        /// Load and Load_ call Clear right before it so the list ends up with exactly this set. The
        /// first argument is each item's number; the other arguments are passed to
        /// ListParamProverka as they stand.
        /// </summary>
        public void Init()
        {
            uint uiRetomVarParam = 15;
            // This order is the order in which Save writes the items, and the order in which a
            // loader's lookup meets items that share a number.
            this.Add(new ListParamProverka((uint)0, 21));
            this.Add(new ListParamProverka((uint)1, 11));
            this.Add(new ListParamProverka((uint)2, 3));
            this.Add(new ListParamProverka((uint)3, 20));
            this.Add(new ListParamProverka((uint)4, 20, 2));
            this.Add(new ListParamProverka((uint)5, 5, 2));
            this.Add(new ListParamProverka((uint)6, 36)); // check_07 fills Param1..36 (two tables of 6 rows x 3 columns)
            this.Add(new ListParamProverka((uint)7, 2));
            this.Add(new ListParamProverka((uint)8, 4));
            // Loaders match items by number, not by position, so placing 108 between 8 and 9 only
            // affects where Save writes it.
            this.Add(new ListParamProverka((uint)108, 4));
            this.Add(new ListParamProverka((uint)9, 150, 3));
            this.Add(new ListParamProverka((uint)10, 2));
            this.Add(new ListParamProverka((uint)11, 8));
            this.Add(new ListParamProverka((uint)12, 10));
            this.Add(new ListParamProverka((uint)13, 10));
            this.Add(new ListParamProverka((uint)14, 15, 2));
            this.Add(new ListParamProverka((uint)15, 15, 2));
            // The post-increment adds items numbered 15 and 16. Number 15 is also used by the line
            // above; Load fills the two items with that number in the order the file lists them.
            this.Add(new ListParamProverka((uint)uiRetomVarParam++, 9));
            // With this last call Init yields 19 items, so Save on a freshly initialised list
            // writes COUNT_PUNKT as "19".
            this.Add(new ListParamProverka((uint)uiRetomVarParam++, 10));
        }

        /// <summary>
        /// Writes every item to an indented UTF-8 XML file. It returns false, after showing an
        /// error, if any exception is thrown. The section order inside each PUNKT must stay as it
        /// is, because the loaders read the sections one after another and do not look them up by
        /// name.
        /// </summary>
        public bool Save(string xmlfile = "LAST.pvzu_e")
        {
            bool boGood = true;

            // A name that contains proc.GetFileName's result for the default name gets the string
            // returned by proc.GetMDD put in front of it. Any other name is used exactly as given.
            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.pvzu_e")) != -1)
            {
                xmlfile = proc.GetMDD("\\ExampleVendor\\Ретом ВЧ64\\") + xmlfile;
            }
            try
            {
                // The writer is created inside the try, so failing to create the file ends in the
                // catch below and Save returns false.
                XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8);
                // Indentation adds whitespace nodes between elements; every loader loop passes
                // over nodes that are not elements or end elements, so the layout does not change
                // what is read.
                writer.Formatting = System.Xml.Formatting.Indented;

                writer.WriteStartDocument();
                writer.WriteStartElement("RETOM-HF64");
                writer.WriteStartElement("Info");
                // DateTime.Now has Kind Local, so RoundtripKind writes the local time together
                // with its UTC offset. Neither loader reads this attribute.
                writer.WriteAttributeString("DateTime", System.Xml.XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // Load compares this version with its own. A file from a version older than 1.2.10
                // loads items only after the user agrees, and files older than 1.3.10 are read
                // without the second and third curves.
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("PROVERKI");
                // COUNT_PUNKT only gates loading: the loaders require it to parse as a ushort of
                // at least 1 before they reset the list, but never use it to count PUNKT elements.
                // A list emptied before Save writes "0", and loading that file leaves the target
                // list untouched.
                writer.WriteAttributeString("COUNT_PUNKT", Count.ToString(Ci));

                for (int i = 0; i < Count; i++)
                {
                    ListParamProverka prover = this[(int)i];
                    // Label only; i is the zero-based list position, so the first item is labelled
                    // 0.
                    writer.WriteComment("Данные " + i.ToString(Ci) + " пункта");
                    writer.WriteStartElement("PUNKT");
                    // The loaders match items only by N_P, the item's own number, so positions in
                    // the file need not line up with Init's order.
                    writer.WriteAttributeString("N", ((int)i).ToString(Ci));
                    // On load, N_P must parse as a ushort (0 to 65535). When it does not, the
                    // loaders read none of that PUNKT's sections, and when they read on, its
                    // VAR_PARAM element ends their item loop.
                    writer.WriteAttributeString("N_P", prover.byNumberProv.ToString(Ci));
                    writer.WriteStartElement("VAR_PARAM");
                    // Count_Param is 0 for a null collection as well as an empty one. The element
                    // then has no children, so XmlTextWriter closes it as an empty element, which
                    // is the case the loaders test with IsEmptyElement.
                    writer.WriteAttributeString("Count_Param", prover.CollectionParam != null ? prover.CollectionParam.Count.ToString(Ci) : "0");
                    // Each entry is written with its position as Num_P; on load that position, not
                    // the order of appearance, is passed to the Insert methods.
                    if (prover.CollectionParam != null)
                        if (prover.CollectionParam.Count > 0)
                            for (int y = 0; y < prover.CollectionParam.Count; y++)
                            {
                                writer.WriteStartElement("Param");
                                writer.WriteAttributeString("Num_P", ((int)y).ToString(Ci));
                                string s = prover.CollectionParam[(int)y];
                                // The value goes into an attribute, so the writer escapes quotes,
                                // ampersands and angle brackets, and the text round-trips as
                                // written.
                                writer.WriteAttributeString("DATA", s);
                                writer.WriteEndElement();
                            }
                    writer.WriteEndElement();

                    // Graph strings use the same Num_P and DATA layout as VAR_PARAM and come back
                    // in through InsertGraph.
                    writer.WriteStartElement("GRAPH_PARAM");
                    writer.WriteAttributeString("Count_Param", prover.CollectionGraph != null ? prover.CollectionGraph.Count.ToString(Ci) : "0");

                    if (prover.CollectionGraph != null)
                        if (prover.CollectionGraph.Count > 0)
                            for (int y = 0; y < prover.CollectionGraph.Count; y++)
                            {
                                writer.WriteStartElement("Param");
                                writer.WriteAttributeString("Num_P", ((int)y).ToString(Ci));
                                string s = prover.CollectionGraph[(int)y];
                                writer.WriteAttributeString("DATA", s);
                                writer.WriteEndElement();
                            }
                    writer.WriteEndElement();

                    // Each point becomes DATA_X and DATA_Y in invariant culture. The loaders
                    // insert a point only when Num_P and both coordinates parse.
                    writer.WriteStartElement("GRAPH_POINTS_PARAM");
                    writer.WriteAttributeString("Count_Param", prover.CollectionPoints != null ? prover.CollectionPoints.Count.ToString(Ci) : "0");
                    if (prover.CollectionPoints != null)
                        if (prover.CollectionPoints.Count > 0)
                            for (int y = 0; y < prover.CollectionPoints.Count; y++)
                            {
                                writer.WriteStartElement("Param");
                                writer.WriteAttributeString("Num_P", ((int)y).ToString(Ci));
                                Point s = prover.CollectionPoints[(int)y];
                                writer.WriteAttributeString("DATA_X", s.X.ToString(Ci));
                                writer.WriteAttributeString("DATA_Y", s.Y.ToString(Ci));
                                writer.WriteEndElement();
                            }
                    writer.WriteEndElement();

                    // The second and third curves go into every file. Load reads them only for
                    // files whose SoftwareVersion is 1.3.10 or later, while Load_ reads them in
                    // every file it parses.
                    writer.WriteStartElement("GRAPH2_POINTS_PARAM");
                    writer.WriteAttributeString("Count_Param", prover.CollectionPoints2 != null ? prover.CollectionPoints2.Count.ToString(Ci) : "0");
                    if (prover.CollectionPoints2 != null)
                        if (prover.CollectionPoints2.Count > 0)
                            for (int y = 0; y < prover.CollectionPoints2.Count; y++)
                            {
                                writer.WriteStartElement("Param");
                                writer.WriteAttributeString("Num_P", ((int)y).ToString(Ci));
                                Point s = prover.CollectionPoints2[(int)y];
                                writer.WriteAttributeString("DATA_X", s.X.ToString(Ci));
                                writer.WriteAttributeString("DATA_Y", s.Y.ToString(Ci));
                                writer.WriteEndElement();
                            }
                    writer.WriteEndElement();

                    writer.WriteStartElement("GRAPH3_POINTS_PARAM");
                    writer.WriteAttributeString("Count_Param", prover.CollectionPoints3 != null ? prover.CollectionPoints3.Count.ToString(Ci) : "0");
                    if (prover.CollectionPoints3 != null)
                        if (prover.CollectionPoints3.Count > 0)
                            for (int y = 0; y < prover.CollectionPoints3.Count; y++)
                            {
                                writer.WriteStartElement("Param");
                                writer.WriteAttributeString("Num_P", ((int)y).ToString(Ci));
                                Point s = prover.CollectionPoints3[(int)y];
                                writer.WriteAttributeString("DATA_X", s.X.ToString(Ci));
                                writer.WriteAttributeString("DATA_Y", s.Y.ToString(Ci));
                                writer.WriteEndElement();
                            }
                    writer.WriteEndElement();

                    // Written last inside PUNKT, after the five sections. Putting anything before
                    // or between the sections would make the loaders' section loops stop on it and
                    // skip what follows.
                    prover.WriteParametrs_RETOM(writer);

                    writer.WriteEndElement();
                }

                // Closes PROVERKI and then the root element; WriteEndDocument also closes any
                // element still open.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                // Closing the writer also closes the file, so another reader can open it.
                writer.Close();
            }
            catch (Exception ex)
            {
                // Any failure, while creating the file or while writing, leaves boGood false. The
                // full exception goes to the console, and the user sees only the short message.
                boGood = false;
                Console.WriteLine("Ошибка записи  данных ПВЗУ-Е " + ex);
                proc.ShowError("Не удалось произвести запись данных ПВЗУ-Е", "Ошибка записи");
            }
            return boGood;
        }

        /// <summary>
        /// Returns true without touching the list. Under C# overload rules, a call written as
        /// Load_() binds to this overload rather than to the one below with its default name, so
        /// reading the default file through Load_ needs the name passed explicitly.
        /// </summary>
        public bool Load_()
        {
            return true;
        }

        /// <summary>
        /// Reads a Save file with a parser that always expects all five sections per item. It
        /// parses only files whose SoftwareVersion is at least 1.2.10. For an older file it asks
        /// the user, and even if the user goes on, the version test below stays false, so the list
        /// keeps its contents.
        /// </summary>
        public bool Load_(string xmlfile = "LAST.pvzu_e")
        {
            bool boGood = true;
            bool boError = false;

            // Same path rule as Save, so Save and Load_ given the same name use the same file.
            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.pvzu_e")) != -1)
            {
                xmlfile = proc.GetMDD("\\ExampleVendor\\Ретом ВЧ64\\") + xmlfile;
            }
            try
            {
                // new Version() is 0.0, below 1.2.10, so every element before Info fails the
                // version test and is ignored. A file with no Info element loads nothing, and the
                // method still returns true.
                Version verFile = new Version();
                Version batchVersion = new Version(1, 2, 10);
                // The reader keeps whitespace nodes by default, which is why every loop below
                // steps over nodes that are not elements.
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // With no resolver, external DTDs and entities the file refers to are not fetched.
                reader.XmlResolver = null;
                // This loop acts only on Info and PROVERKI. After the item loop ends, the rest of
                // the file is read through to the end with no further effect.
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Info")
                        {
                            string versionFile = reader.GetAttribute("SoftwareVersion");
                            // new Version throws for a missing or malformed SoftwareVersion, and
                            // the general catch at the bottom handles the exception.
                            verFile = new Version(versionFile);
                            Version currVersion = Assembly.GetExecutingAssembly().GetName().Version;
                            // The text comparison means a file saved by the running build is never
                            // prompted. Only a different version that is also below 1.2.10 leads
                            // to the question.
                            if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != versionFile)
                            {
                                // Only a No result aborts; any other result lets reading go on.
                                if (verFile < batchVersion)
                                    if (MessageBoxEx.Show("Ваш файл имеет старую версию. Некоторые данные могут отражаться неверно. Настоятельно рекомендуется обратиться к разработчикам для обновления файла. Продолжить загрузку файла?", "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10 * 1000, false) == MessageBoxResult.No)
                                    {
                                        // Declining closes the file and returns false before the
                                        // list changes, because Clear and Init run only when
                                        // PROVERKI is reached.
                                        reader.Close();
                                        boLoadGood = boGood = false;
                                        return boGood;
                                    }
                            }
                        }
                        // This gate is checked for every element after Info too. verFile changes
                        // only at Info, so the outcome is the same for the rest of the file.
                        if (verFile >= batchVersion)
                        {
                            // COUNT_PUNKT is checked only for being a ushort of at least 1; its
                            // value does not limit how many PUNKT elements are read.
                            if (reader.Name == "PROVERKI"
                                && ushort.TryParse(reader.GetAttribute("COUNT_PUNKT"), NumberStyles.Integer, Ci, out ushort punkt_count)
                                && punkt_count >= 1)
                            {
                                // Clear and then Init restore the 19 defaults. An item absent from
                                // the file keeps its defaults, and each item the file names is
                                // cleared before it is filled.
                                this.Clear();
                                Init();
                                ushort ui_N_P = 0;

                                bool while1b = true;
                                // while1b is the read-ahead flag. When an inner loop stops on the
                                // start of another PUNKT, it sets while1b false so this test skips
                                // Read and that PUNKT is handled next. Each section loop below
                                // uses the same pattern with its own flag.
                                while (while1b ? reader.Read() : true)
                                {
                                    #region
                                    // The close of PROVERKI ends the item loop; the outer loop
                                    // then reads on to the end of the file.
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PROVERKI")
                                        break;
                                    if (reader.NodeType != XmlNodeType.Element)
                                        continue;
                                    // Only PUNKT and Parametrs_RETOM elements keep this loop
                                    // going. Any other element name reaches the break at the
                                    // bottom and ends item reading.
                                    if (reader.Name == "PUNKT")
                                    {
                                        ushort.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out ushort ui_nomer);
                                        if (ushort.TryParse(reader.GetAttribute("N_P"), NumberStyles.Integer, Ci, out ushort ui_N_P_i))
                                        {
                                            ui_N_P = ui_N_P_i;
                                            // This lookup takes the first item with the number
                                            // even if it was already filled from this file. When
                                            // two PUNKT elements share N_P 15, both are read into
                                            // the first item numbered 15, one after the other, and
                                            // Init's second item numbered 15 is not filled.
                                            ListParamProverka pp = this.FirstOrDefault(t => t.byNumberProv == ui_N_P);
                                            if (pp == null)
                                            {
                                                // A number missing from the defaults gets a new item
                                                // appended, so a file may carry items beyond Init's
                                                // set.
                                                pp = new ListParamProverka((uint)ui_N_P);
                                                this.Add(pp);
                                            }
                                            pp.Clear();
                                            bool while2b = true;
                                            bool while3b = true;
                                            bool while4b = true;
                                            bool while5b = true;
                                            bool while6b = true;
                                            // The section loops run in the order Save writes the
                                            // sections. Each one reads past the current node,
                                            // steps over non-elements and stops at an end element.
                                            // It parses its own section, hands a PUNKT start back
                                            // to the item loop, and stops at any other element
                                            // without reading that element's data.
                                            while (while2b ? reader.Read() : true)
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {

                                                    break;
                                                }
                                                if (reader.NodeType != XmlNodeType.Element)
                                                    continue;
                                                // Children are read only when Count_Param parses as
                                                // more than 0; the count does not limit how many
                                                // Param children are taken.
                                                if (reader.Name == "VAR_PARAM")
                                                {
                                                    string sName = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                    {
                                                        if (count_Param > 0)
                                                        {
                                                            // Param elements from Save are empty, so the first
                                                            // end element here is normally the section's own
                                                            // close tag. Seeing it clears the flag, so the loop
                                                            // above looks at that same tag again without reading
                                                            // and stops.
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "VAR_PARAM")
                                                                        while2b = false;
                                                                    break;
                                                                }
                                                                if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    // A child with another name ends child reading, and
                                                                    // the section loop then reads on from that element
                                                                    // without parsing it.
                                                                    if (reader.Name != "Param")
                                                                        break;
                                                                    if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                    {
                                                                        ushort usN = num_Param2;
                                                                        string param = reader.GetAttribute("DATA");
                                                                        // The Num_P from the file, not the order of
                                                                        // appearance, goes to InsertParam; a Param whose
                                                                        // Num_P does not parse is dropped.
                                                                        pp.InsertParam(usN, param);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    // A PUNKT start here means the current item had no
                                                    // VAR_PARAM. All later flags go false, so each
                                                    // remaining loop meets this same PUNKT without
                                                    // reading and passes it on, and the item loop, with
                                                    // while1b false, starts the new item on it.
                                                    while1b = false;
                                                    while3b = false;
                                                    while4b = false;
                                                    while5b = false;
                                                    while6b = false;
                                                    break;
                                                }
                                                else
                                                    break;
                                            }
                                            // GRAPH_PARAM is read the same way. If the end tag met
                                            // inside it is PUNKT's, the later loops are switched
                                            // off too, so they meet that tag without reading and
                                            // stop.
                                            while (while3b ? reader.Read() : true)
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {

                                                    break;
                                                }
                                                if (reader.NodeType != XmlNodeType.Element)
                                                    continue;
                                                if (reader.Name == "GRAPH_PARAM")
                                                {
                                                    string sName = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                    {
                                                        if (count_Param > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "GRAPH_PARAM")
                                                                        while3b = false;
                                                                    if (reader.Name == "PUNKT")
                                                                    {
                                                                        while5b = false;
                                                                        while4b = false;
                                                                        while6b = false;
                                                                        while3b = false;
                                                                    }
                                                                    break;
                                                                }
                                                                if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name != "Param")
                                                                        break;
                                                                    if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                    {
                                                                        ushort usN = num_Param2;
                                                                        string param = reader.GetAttribute("DATA");
                                                                        // Graph strings go in by their own Num_P, just like
                                                                        // the parameter strings.
                                                                        pp.InsertGraph(usN, param);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    while4b = false;
                                                    while1b = false;
                                                    break;
                                                }
                                                else
                                                    break;
                                            }
                                            // First point curve; its children carry coordinates
                                            // instead of a DATA string.
                                            while (while4b ? reader.Read() : true)
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {

                                                    break;
                                                }
                                                if (reader.NodeType != XmlNodeType.Element)
                                                    continue;
                                                if (reader.Name == "GRAPH_POINTS_PARAM")
                                                {
                                                    string sName = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                    {
                                                        if (count_Param > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "GRAPH_POINTS_PARAM")
                                                                        while4b = false;
                                                                    if (reader.Name == "PUNKT")
                                                                    {
                                                                        while6b = false;
                                                                        while5b = false;
                                                                        while4b = false;
                                                                    }
                                                                    break;
                                                                }
                                                                if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name != "Param")
                                                                        break;
                                                                    if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                    {
                                                                        ushort usN = num_Param2;

                                                                        // Each coordinate goes through
                                                                        // proc.ReadDoubleTryParse. If Num_P or either
                                                                        // coordinate fails to parse, the point is dropped
                                                                        // and the next child is read.
                                                                        if (proc.ReadDoubleTryParse(reader, "DATA_X", out double x))
                                                                        {
                                                                            if (proc.ReadDoubleTryParse(reader, "DATA_Y", out double y))
                                                                            {
                                                                                pp.InsertGraphPoint(usN, x, y);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    while1b = false;
                                                    break;
                                                }
                                                else
                                                    break;
                                            }
                                            while (while5b ? reader.Read() : true)
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {

                                                    break;
                                                };
                                                if (reader.NodeType != XmlNodeType.Element)
                                                    continue;
                                                if (reader.Name == "GRAPH2_POINTS_PARAM")
                                                {
                                                    string sName = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                    {
                                                        if (count_Param > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "GRAPH2_POINTS_PARAM")
                                                                        while5b = false;
                                                                    if (reader.Name == "PUNKT")
                                                                    {
                                                                        while5b = false;
                                                                        while6b = false;
                                                                    }
                                                                    break;
                                                                }
                                                                if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name != "Param")
                                                                        break;
                                                                    if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                    {
                                                                        ushort usN = num_Param2;

                                                                        if (proc.ReadDoubleTryParse(reader, "DATA_X", out double x))
                                                                        {
                                                                            if (proc.ReadDoubleTryParse(reader, "DATA_Y", out double y))
                                                                            {
                                                                                // Second-curve points use InsertGraphPoint2 under
                                                                                // the same parsing rule.
                                                                                pp.InsertGraphPoint2(usN, x, y);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    while1b = false;
                                                    break;
                                                }
                                                else
                                                    break;
                                            }
                                            // The third curve is the last section of an item;
                                            // after it, the item loop decides how to go on.
                                            while (while6b ? reader.Read() : true)
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {
                                                    break;
                                                }
                                                if (reader.NodeType != XmlNodeType.Element)
                                                    continue;
                                                if (reader.Name == "GRAPH3_POINTS_PARAM")
                                                {
                                                    string sName = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                    {
                                                        if (count_Param > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "GRAPH3_POINTS_PARAM")
                                                                        while6b = false;
                                                                    if (reader.Name == "PUNKT")
                                                                    {
                                                                        while6b = false;
                                                                    }
                                                                    break;
                                                                }
                                                                if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name != "Param")
                                                                        break;
                                                                    if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                    {
                                                                        ushort usN = num_Param2;

                                                                        if (proc.ReadDoubleTryParse(reader, "DATA_X", out double x))
                                                                        {
                                                                            if (proc.ReadDoubleTryParse(reader, "DATA_Y", out double y))
                                                                            {
                                                                                pp.InsertGraphPoint3(usN, x, y);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    while1b = false;
                                                    break;
                                                }
                                                else
                                                    break;
                                            }
                                        }
                                        // Whether or not N_P parsed, the item loop goes on from
                                        // the current node, reading first only while while1b is
                                        // true.
                                        continue;
                                    }
                                    else if (reader.Name == "Parametrs_RETOM")
                                    {
                                        // Parametrs_RETOM turns reading back on and is passed
                                        // over; none of its attributes are read into the items
                                        // here.
                                        while1b = true;
                                        continue;
                                    }
                                    break;
                                    #endregion
                                }

                            }
                        }
                    }
                }
                // Reached after the outer loop has read to the end of the file.
                reader.Close();
            }
            catch (XmlException error)
            {
                // An XML syntax error is only shown. boGood stays true, so the method returns true
                // with the list as far as it had been filled, Init's defaults included if PROVERKI
                // was reached.
                MessageBox.Show(string.Format("{0}", error.Message), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception error)
            {
                // Other failures, such as a missing file or an unreadable SoftwareVersion, are
                // reported and make the result false only when the name does not contain the
                // default file name. A failure on the default file, or on a null name, is silent,
                // and the method returns true.
                if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.pvzu_e")) == -1)
                {
                    MessageBox.Show(string.Format("Ошибка чтения или отсутствует файл ({0})", error.Message), "Не удалось произвести чтение данных протокола проверки ПВЗУ-Е", MessageBoxButton.OK, MessageBoxImage.Error);
                    boGood = false;
                }
            }
            if (boError)
                MessageBox.Show("При чтении файла протокола произошла ошибка. Сообщите разработчикам об ошибке и передайте им файл", "Ошибка чтения", MessageBoxButton.OK, MessageBoxImage.Error);
            // The stored flag and the return value agree.
            boLoadGood = boGood;
            return boGood;
        }

        /// <summary>
        /// Loads check items from an XML file written by Save and chooses the parser by the file's
        /// version. Files from 1.2.10 up to 1.3.10 are read with three sections per item:
        /// parameters, graph data and one point curve. From 1.3.10 onward two more point curves are
        /// read. Older files are read like those once the user agrees to go on loading them.
        /// </summary>
        public bool Load(String xmlfile = "LAST.pvzu_e")
        {
            // The parsing below keeps Load_'s layout but matches repeated numbers to separate
            // items and handles empty sections.
            bool boGood = true;
            bool boError = false;

            if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.pvzu_e")) != -1)
            {
                xmlfile = proc.GetMDD("\\ExampleVendor\\Ретом ВЧ64\\") + xmlfile;
            }
            try
            {
                // verFile starts at 0.0 and boOldAccepted at false, so elements before Info fail
                // the gate below and are ignored.
                Version verFile = new Version();
                Version batchVersion = new Version(1, 2, 10);
                // 1.3.10 both splits the two parsers and is the prompt threshold.
                Version version1_3_10 = new Version(1, 3, 10);
                bool boOldAccepted = false;
                XmlTextReader reader = new XmlTextReader(xmlfile);
                reader.XmlResolver = null;
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Info")
                        {
                            string versionFile = reader.GetAttribute("SoftwareVersion");
                            verFile = new Version(versionFile);
                            Version currVersion = Assembly.GetExecutingAssembly().GetName().Version;
                            // A file saved by exactly the running version is never prompted.
                            if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != versionFile)
                            {
                                // The prompt threshold here is 1.3.10, so any file below 1.3.10,
                                // including one older than 1.2.10, is loaded after the prompt.
                                if (verFile < version1_3_10)
                                    if (proc.OldFileDeclined(false))
                                    {
                                        // Declining closes the file and returns false with the
                                        // list untouched, since Clear and Init run only at
                                        // PROVERKI.
                                        reader.Close();
                                        boLoadGood = boGood = false;
                                        return boGood;
                                    }
                            }
                            // Set from the file version alone, after any prompt. With it, the gate
                            // below is true for every element after Info: a file at 1.2.10 or
                            // later passes on verFile, an older one on this flag. Worked case: a
                            // 1.2.10 file passes on verFile and, being below 1.3.10, gets the
                            // three-section parser.
                            boOldAccepted = verFile < batchVersion;
                        }

                        if (verFile >= batchVersion || boOldAccepted)
                        {
                            // Checked on every element, with the same outcome each time because
                            // verFile changes only at Info. A file of exactly 1.3.10 takes the
                            // five-section branch.
                            if (verFile < version1_3_10)
                            {

                             if (reader.Name == "PROVERKI"
                                && ushort.TryParse(reader.GetAttribute("COUNT_PUNKT"), NumberStyles.Integer, Ci, out ushort punkt_count)
                                && punkt_count >= 1)
                            {
                                // Reset to the 19 defaults before filling. A file whose
                                // COUNT_PUNKT is missing, unparsable or 0 never gets here and
                                // leaves the list as it was.
                                this.Clear();
                                Init();
                                ushort ui_N_P = 0;
                                // Holds each item already filled from this file, so a repeated N_P
                                // moves on to the next item with that number instead of refilling
                                // the same one. Example: with Init's two items numbered 15, a
                                // third PUNKT with N_P 15 finds none left and appends a new item.
                                List<ListParamProverka> LoadedPunkts = new List<ListParamProverka>();

                                bool bbb = true;
                                // bbb is this branch's read-ahead flag. When false, the loop test
                                // skips Read so that a PUNKT start an inner loop stopped on is
                                // handled next.
                                while (bbb ? reader.Read() : true)
                                {

                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PROVERKI")
                                        break;
                                    if (reader.NodeType != XmlNodeType.Element)
                                        continue;
                                    if (reader.Name == "PUNKT")
                                    {
                                        ushort.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out ushort ui_nomer);
                                        if (ushort.TryParse(reader.GetAttribute("N_P"), NumberStyles.Integer, Ci, out ushort ui_N_P_i))
                                        {
                                            ui_N_P = ui_N_P_i;
                                            // Items are compared by reference, so the exclusion
                                            // covers exactly the objects filled so far, whatever
                                            // equality ListParamProverka defines.
                                            ListParamProverka pp = this.FirstOrDefault(t => t.byNumberProv == ui_N_P && !LoadedPunkts.Any(l => ReferenceEquals(l, t)));
                                            if (pp == null)
                                            {
                                                pp = new ListParamProverka((uint)ui_N_P);
                                                this.Add(pp);
                                            }
                                            pp.Clear();
                                            // Recorded before any section is read, so the item
                                            // counts as loaded even if all its sections turn out
                                            // empty.
                                            LoadedPunkts.Add(pp);
                                            bool b1 = true;
                                            bool b2 = true;
                                            bool b3 = true;
                                            // This branch has section loops for VAR_PARAM,
                                            // GRAPH_PARAM and GRAPH_POINTS_PARAM only, in that
                                            // order.
                                            while (b1 ? reader.Read() : true)
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {

                                                    break;
                                                }
                                                if (reader.NodeType != XmlNodeType.Element)
                                                    continue;
                                                if (reader.Name == "VAR_PARAM")
                                                {
                                                    // An empty VAR_PARAM, which Save writes when there
                                                    // are no entries, has no children and no end tag.
                                                    // Breaking here leaves the reader on it, and the
                                                    // GRAPH_PARAM loop's first Read moves past it.
                                                    // Without this check, this loop would read on to
                                                    // GRAPH_PARAM and stop there through the final else,
                                                    // and the next loop's Read would then step past
                                                    // GRAPH_PARAM, losing its data.
                                                    if (reader.IsEmptyElement)
                                                        break;
                                                    string sName = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                    {
                                                        if (count_Param > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    // Param elements from Save are empty, so the first
                                                                    // end element here is normally VAR_PARAM's close.
                                                                    // Clearing b1 makes the loop look at that tag once
                                                                    // more without reading and stop on it.
                                                                    if (reader.Name == "VAR_PARAM")
                                                                        b1 = false;
                                                                    break;
                                                                }
                                                                if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name != "Param")
                                                                        break;
                                                                    if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                    {
                                                                        ushort usN = num_Param2;
                                                                        string param = reader.GetAttribute("DATA");
                                                                        pp.InsertParam(usN, param);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    // A PUNKT start in place of VAR_PARAM means the item
                                                    // had no sections. Every later flag goes false, so
                                                    // the GRAPH_PARAM and GRAPH_POINTS_PARAM loops each
                                                    // meet the same PUNKT without reading and pass it
                                                    // on, and the item loop, with bbb false, begins the
                                                    // new item there.
                                                    bbb = false;
                                                    b2 = false;
                                                    b3 = false;
                                                    break;
                                                }
                                                else
                                                    break;
                                            }
                                            while (b2 ? reader.Read() : true)
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {

                                                    break;
                                                }
                                                if (reader.NodeType != XmlNodeType.Element)
                                                    continue;
                                                if (reader.Name == "GRAPH_PARAM")
                                                {
                                                    // Same empty-element rule as for VAR_PARAM: stopping
                                                    // on an empty GRAPH_PARAM lets the next loop's Read
                                                    // move on to GRAPH_POINTS_PARAM.
                                                    if (reader.IsEmptyElement)
                                                        break;
                                                    string sName = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                    {
                                                        if (count_Param > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "GRAPH_PARAM")
                                                                        b2 = false;
                                                                    // Should the end tag be PUNKT's, the last loop is
                                                                    // switched off as well, so it meets that tag without
                                                                    // reading and stops.
                                                                    if (reader.Name == "PUNKT")
                                                                    {
                                                                        b2 = false;
                                                                        b3 = false;
                                                                    }
                                                                    break;
                                                                }
                                                                if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name != "Param")
                                                                        break;
                                                                    if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                    {
                                                                        ushort usN = num_Param2;
                                                                        string param = reader.GetAttribute("DATA");
                                                                        pp.InsertGraph(usN, param);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    bbb = false;
                                                    b3 = false;
                                                    break;
                                                }
                                                else
                                                    break;
                                            }
                                            while (b3 ? reader.Read() : true)
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                {

                                                    break;
                                                }
                                                if (reader.NodeType != XmlNodeType.Element)
                                                    continue;
                                                // There is no empty-element check here. After an
                                                // empty GRAPH_POINTS_PARAM, the loop reads the
                                                // following node and stops at the next end tag or
                                                // element.
                                                if (reader.Name == "GRAPH_POINTS_PARAM")
                                                {
                                                    string sName = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                    {
                                                        if (count_Param > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "GRAPH_POINTS_PARAM")
                                                                        b3 = false;
                                                                    if (reader.Name == "PUNKT")
                                                                    {
                                                                        b3 = false;
                                                                    }
                                                                    break;
                                                                }
                                                                if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name != "Param")
                                                                        break;
                                                                    if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                    {
                                                                        ushort usN = num_Param2;

                                                                        // Points go in by their Num_P. A point whose Num_P,
                                                                        // DATA_X or DATA_Y fails to parse is left out, and
                                                                        // the next child is read.
                                                                        if (proc.ReadDoubleTryParse(reader, "DATA_X", out double x))
                                                                        {
                                                                            if (proc.ReadDoubleTryParse(reader, "DATA_Y", out double y))
                                                                            {
                                                                                pp.InsertGraphPoint(usN, x, y);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    bbb = false;
                                                    break;
                                                }
                                                else
                                                    break;
                                            }
                                        }
                                        // After the last section the item loop goes on from the
                                        // current node, reading first only while bbb is true.
                                        continue;
                                    }
                                    else if (reader.Name == "Parametrs_RETOM")
                                    {
                                        // Parametrs_RETOM only switches reading back on; nothing
                                        // in it is read into the items.
                                        bbb = true;
                                        continue;
                                    }
                                    break;
                                }

                                    }
                            }
                            else
                            {
                                // Branch for files of 1.3.10 or later. It has the same item loop
                                // as above, plus section loops for GRAPH2_POINTS_PARAM and
                                // GRAPH3_POINTS_PARAM.
                                if (reader.Name == "PROVERKI"
                               && ushort.TryParse(reader.GetAttribute("COUNT_PUNKT"), NumberStyles.Integer, Ci, out ushort punkt_count)
                               && punkt_count >= 1)
                                {
                                    this.Clear();
                                    Init();
                                    ushort ui_N_P = 0;
                                    List<ListParamProverka> LoadedPunkts = new List<ListParamProverka>();

                                    bool bbb = true;
                                    while (bbb ? reader.Read() : true)
                                    {

                                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PROVERKI")
                                            break;
                                        if (reader.NodeType != XmlNodeType.Element)
                                            continue;
                                        if (reader.Name == "PUNKT")
                                        {
                                            ushort.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out ushort ui_nomer);
                                            if (ushort.TryParse(reader.GetAttribute("N_P"), NumberStyles.Integer, Ci, out ushort ui_N_P_i))
                                            {
                                                ui_N_P = ui_N_P_i;
                                                // Same lookup as the other branch: a repeated N_P
                                                // goes to the next unfilled item with that number,
                                                // or to a new item when none is left.
                                                ListParamProverka pp = this.FirstOrDefault(t => t.byNumberProv == ui_N_P && !LoadedPunkts.Any(l => ReferenceEquals(l, t)));
                                                if (pp == null)
                                                {
                                                    pp = new ListParamProverka((uint)ui_N_P);
                                                    this.Add(pp);
                                                }
                                                pp.Clear();
                                                LoadedPunkts.Add(pp);
                                                bool b1 = true;
                                                bool b2 = true;
                                                bool b3 = true;
                                                bool b4 = true;
                                                bool b5 = true;
                                                // Five flags, one per section in Save's order. Each
                                                // is cleared by its own section's end tag so that
                                                // loop rechecks the tag and stops; the later ones
                                                // are cleared together when a PUNKT start or end is
                                                // met early.
                                                while (b1 ? reader.Read() : true)
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {

                                                        break;
                                                    }
                                                    if (reader.NodeType != XmlNodeType.Element)
                                                        continue;
                                                    if (reader.Name == "VAR_PARAM")
                                                    {
                                                        // An empty VAR_PARAM is left where it is, so the
                                                        // GRAPH_PARAM loop's first Read moves past it rather
                                                        // than past GRAPH_PARAM.
                                                        if (reader.IsEmptyElement)
                                                            break;
                                                        string sName = reader.Name;
                                                        if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                        {
                                                            if (count_Param > 0)
                                                            {
                                                                while (reader.Read())
                                                                {
                                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                                    {
                                                                        if (reader.Name == "VAR_PARAM")
                                                                            b1 = false;
                                                                        break;
                                                                    }
                                                                    if (reader.NodeType == XmlNodeType.Element)
                                                                    {
                                                                        if (reader.Name != "Param")
                                                                            break;
                                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                        {
                                                                            ushort usN = num_Param2;
                                                                            string param = reader.GetAttribute("DATA");
                                                                            pp.InsertParam(usN, param);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (reader.Name == "PUNKT")
                                                    {
                                                        // All later loops are switched off, so the new PUNKT
                                                        // passes through them unread and starts the next
                                                        // item.
                                                        bbb = false;
                                                        b2 = false;
                                                        b3 = false;
                                                        b4 = false;
                                                        b5 = false;
                                                        break;
                                                    }
                                                    else
                                                        break;
                                                }
                                                while (b2 ? reader.Read() : true)
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {

                                                        break;
                                                    }
                                                    if (reader.NodeType != XmlNodeType.Element)
                                                        continue;
                                                    if (reader.Name == "GRAPH_PARAM")
                                                    {
                                                        // Stopping on an empty GRAPH_PARAM keeps
                                                        // GRAPH_POINTS_PARAM for the next loop.
                                                        if (reader.IsEmptyElement)
                                                            break;
                                                        string sName = reader.Name;
                                                        if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                        {
                                                            if (count_Param > 0)
                                                            {
                                                                while (reader.Read())
                                                                {
                                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                                    {
                                                                        if (reader.Name == "GRAPH_PARAM")
                                                                            b2 = false;
                                                                        if (reader.Name == "PUNKT")
                                                                        {
                                                                            // Reaching PUNKT's end tag here switches off every
                                                                            // later loop, so each one meets that tag without
                                                                            // reading and stops.
                                                                            b5 = false;
                                                                            b2 = false;
                                                                            b3 = false;
                                                                            b4 = false;
                                                                        }
                                                                        break;
                                                                    }
                                                                    if (reader.NodeType == XmlNodeType.Element)
                                                                    {
                                                                        if (reader.Name != "Param")
                                                                            break;
                                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                        {
                                                                            ushort usN = num_Param2;
                                                                            string param = reader.GetAttribute("DATA");
                                                                            pp.InsertGraph(usN, param);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (reader.Name == "PUNKT")
                                                    {
                                                        bbb = false;
                                                        b3 = false;
                                                        b4 = false;
                                                        b5 = false;
                                                        break;
                                                    }
                                                    else
                                                        break;
                                                }
                                                while (b3 ? reader.Read() : true)
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {

                                                        break;
                                                    }
                                                    if (reader.NodeType != XmlNodeType.Element)
                                                        continue;
                                                    if (reader.Name == "GRAPH_POINTS_PARAM")
                                                    {
                                                        // This branch also stops on an empty
                                                        // GRAPH_POINTS_PARAM, because another section
                                                        // follows it. Without the check, the loop would read
                                                        // on to GRAPH2_POINTS_PARAM, stop there, and the
                                                        // next loop's Read would step past it.
                                                        if (reader.IsEmptyElement)
                                                            break;
                                                        string sName = reader.Name;
                                                        if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                        {
                                                            if (count_Param > 0)
                                                            {
                                                                while (reader.Read())
                                                                {
                                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                                    {
                                                                        if (reader.Name == "GRAPH_POINTS_PARAM")
                                                                            b3 = false;
                                                                        // The two curve loops that follow are switched off
                                                                        // so they stop on this same PUNKT end tag.
                                                                        if (reader.Name == "PUNKT")
                                                                        {
                                                                            b5 = false;
                                                                            b4 = false;
                                                                            b3 = false;
                                                                        }
                                                                        break;
                                                                    }
                                                                    if (reader.NodeType == XmlNodeType.Element)
                                                                    {
                                                                        if (reader.Name != "Param")
                                                                            break;
                                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                        {
                                                                            ushort usN = num_Param2;

                                                                            if (proc.ReadDoubleTryParse(reader, "DATA_X", out double x))
                                                                            {
                                                                                if (proc.ReadDoubleTryParse(reader, "DATA_Y", out double y))
                                                                                {
                                                                                    pp.InsertGraphPoint(usN, x, y);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (reader.Name == "PUNKT")
                                                    {
                                                        bbb = false;
                                                        break;
                                                    }
                                                    else
                                                        break;
                                                }
                                                while (b4 ? reader.Read() : true)
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {

                                                        break;
                                                    };
                                                    if (reader.NodeType != XmlNodeType.Element)
                                                        continue;
                                                    if (reader.Name == "GRAPH2_POINTS_PARAM")
                                                    {
                                                        // An empty second curve is left the same way, so the
                                                        // third curve's loop starts from it.
                                                        if (reader.IsEmptyElement)
                                                            break;
                                                        string sName = reader.Name;
                                                        if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                        {
                                                            if (count_Param > 0)
                                                            {
                                                                while (reader.Read())
                                                                {
                                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                                    {
                                                                        if (reader.Name == "GRAPH2_POINTS_PARAM")
                                                                            b4 = false;
                                                                        if (reader.Name == "PUNKT")
                                                                        {
                                                                            b4 = false;
                                                                            b5 = false;
                                                                        }
                                                                        break;
                                                                    }
                                                                    if (reader.NodeType == XmlNodeType.Element)
                                                                    {
                                                                        if (reader.Name != "Param")
                                                                            break;
                                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                        {
                                                                            ushort usN = num_Param2;

                                                                            // Second-curve points use InsertGraphPoint2. Num_P,
                                                                            // DATA_X and DATA_Y must all parse for a point to be
                                                                            // kept.
                                                                            if (proc.ReadDoubleTryParse(reader, "DATA_X", out double x))
                                                                            {
                                                                                if (proc.ReadDoubleTryParse(reader, "DATA_Y", out double y))
                                                                                {
                                                                                    pp.InsertGraphPoint2(usN, x, y);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                    else if (reader.Name == "PUNKT")
                                                    {
                                                        bbb = false;
                                                        break;
                                                    }
                                                    else
                                                        break;
                                                }
                                                while (b5 ? reader.Read() : true)
                                                {
                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                    {
                                                        break;
                                                    }
                                                    if (reader.NodeType != XmlNodeType.Element)
                                                        continue;
                                                    // The third curve is last and has no empty-element
                                                    // check. After an empty GRAPH3_POINTS_PARAM, the
                                                    // loop reads the next node and stops at the next end
                                                    // tag or element.
                                                    if (reader.Name == "GRAPH3_POINTS_PARAM")
                                                    {
                                                        string sName = reader.Name;
                                                        if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out ushort count_Param))
                                                        {
                                                            if (count_Param > 0)
                                                            {
                                                                while (reader.Read())
                                                                {
                                                                    if (reader.NodeType == XmlNodeType.EndElement)
                                                                    {
                                                                        if (reader.Name == "GRAPH3_POINTS_PARAM")
                                                                            b5 = false;
                                                                        if (reader.Name == "PUNKT")
                                                                        {
                                                                            b5 = false;
                                                                        }
                                                                        break;
                                                                    }
                                                                    if (reader.NodeType == XmlNodeType.Element)
                                                                    {
                                                                        if (reader.Name != "Param")
                                                                            break;
                                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out ushort num_Param2))
                                                                        {
                                                                            ushort usN = num_Param2;

                                                                            if (proc.ReadDoubleTryParse(reader, "DATA_X", out double x))
                                                                            {
                                                                                if (proc.ReadDoubleTryParse(reader, "DATA_Y", out double y))
                                                                                {
                                                                                    // Third-curve points go in by their Num_P through
                                                                                    // InsertGraphPoint3.
                                                                                    pp.InsertGraphPoint3(usN, x, y);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (reader.Name == "PUNKT")
                                                    {
                                                        bbb = false;
                                                        break;
                                                    }
                                                    else
                                                        break;
                                                }
                                            }
                                            // The item loop then goes on from the current node,
                                            // reading first only while bbb is true.
                                            continue;
                                        }
                                        else if (reader.Name == "Parametrs_RETOM")
                                        {
                                            bbb = true;
                                            continue;
                                        }
                                        break;
                                    }

                                }
                            }
                        }

                    }
                }
                reader.Close();
            }
            catch (XmlException error)
            {
                // Both branches share these handlers. An XML syntax error is shown through
                // proc.ShowError and leaves boGood true, so the method returns true with the list
                // as far as it had been filled, Init's defaults included if PROVERKI was reached.
                proc.ShowError(string.Format("{0}", error.Message), "Ошибка");
            }
            catch (Exception error)
            {
                // Other exceptions, such as a missing file or an unreadable SoftwareVersion, are
                // reported and make the result false only for names that do not contain the
                // default file name. A failure on the default file, or on a null name, is silent,
                // and the method returns true.
                if (xmlfile != null && xmlfile.IndexOf(proc.GetFileName("LAST.pvzu_e")) == -1)
                {
                    proc.ShowError(string.Format("Ошибка чтения или отсутствует файл ({0})", error.Message), "Не удалось произвести чтение данных протокола проверки ПВЗ-90М");
                    boGood = false;
                }
            }
            if (boError)
                proc.ShowError("При чтении файла протокола произошла ошибка. Сообщите разработчикам об ошибке и передайте им файл", "Ошибка чтения");
            // The stored flag matches the returned value, as on the early return after a declined
            // prompt.
            boLoadGood = boGood;
            return boGood;
        }
    }
}
