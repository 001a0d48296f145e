/*
 * Keeps a list of check items (ListParamProverka), each keyed by its byNumberProv number, and
 * writes them to an XML file and reads them back. The constructor fills the list through Init.
 * Save writes, for every item, its string parameters, graph strings and graph points, and then
 * calls the item's WriteParametrs_RETOM. Load reads the file's SoftwareVersion first and decides
 * from it whether to accept the file. When it finds a usable PROVERKI block, it resets the list to
 * the Init set and refills the items matched by number. Both methods put a folder from GetMDD in
 * front of a path that contains the default file name, and every number goes through the invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using common_sp;
using System.Reflection;
using System.Xml;
using System.Globalization;

namespace R64_ALVEVEL_P3CK
{
    /// <summary>
    /// Deriving from List lets Save and Load reach the items by index, Count, Clear and Add
    /// directly; the order set by Init is the order Save writes them in.
    /// </summary>
    public class ALVEVEL_P3CK_Param_and_Result : List<ListParamProverka>
    {
        public uint byCountProv { get; set; }
        /// <summary>
        /// Load sets this to its own result, and to false when the user declines an old file.
        /// </summary>
        private bool boLoadGood = false;

        /// <summary>
        /// All numbers written and parsed use the invariant culture, so the file does not depend on
        /// the machine's locale: 0.5 is written as "0.5" even where the decimal mark is a comma,
        /// and it parses back the same way.
        /// </summary>
        private readonly CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// A new instance already holds the 26 default items that Init adds.
        /// </summary>
        public ALVEVEL_P3CK_Param_and_Result()
        {
            Init();
        }

        /// <summary>
        /// Appends the default items without clearing first, so calling it on a filled list adds a
        /// second copy of each one; Load calls Clear just before it. The first argument is the
        /// number that Save writes as N_P and Load matches on.
        /// </summary>
        public void Init()
        {
            this.Add(new ListParamProverka(0, 250, 0));

            this.Add(new ListParamProverka(1, 4, 0));
            this.Add(new ListParamProverka(2, 6, 0));
            this.Add(new ListParamProverka(3, 50, 0));
            this.Add(new ListParamProverka(4, 50, 0));
            this.Add(new ListParamProverka(11, 6, 2));
            this.Add(new ListParamProverka(12, 15, 0));
            this.Add(new ListParamProverka(48, 10, 0));
            this.Add(new ListParamProverka(8, 15, 0));         
            this.Add(new ListParamProverka(5, 20, 0));
            this.Add(new ListParamProverka(6, 40, 0));   
            this.Add(new ListParamProverka(9, 40, 2));           
            this.Add(new ListParamProverka(10,15, 0));
            this.Add(new ListParamProverka(11, 10, 0));
            this.Add(new ListParamProverka(13, 10, 0));     
            this.Add(new ListParamProverka(14, 15, 2));
            this.Add(new ListParamProverka(15, 15, 2));
            this.Add(new ListParamProverka(115, 15, 2));     
            this.Add(new ListParamProverka(16, 100, 0));
            this.Add(new ListParamProverka(25, 100, 0));
            this.Add(new ListParamProverka(17, 150, 0));
            this.Add(new ListParamProverka(18, 150, 0));
            this.Add(new ListParamProverka(19, 150, 0));
            this.Add(new ListParamProverka(36, 100, 0));
            this.Add(new ListParamProverka(37, 100, 0)); 
            this.Add(new ListParamProverka(0xE6, 40, 2));
        }

        /// <summary>
        /// Returns true when the whole document was written, and false after any exception, once
        /// the error box has been shown.
        /// </summary>
        public bool Save(string xmlfile = "LAST.ALVEVEL_P3CK")
        {
            bool boRez = true;
            
            // Only a path containing the name that GetFileName gives for the default file is
            // placed under the GetMDD folder; any other path is used as passed. With the default
            // argument, the default name goes into that folder.
            if (xmlfile != null && xmlfile.IndexOf(proc_func_const.proc.GetFileName("LAST.ALVEVEL_P3CK")) != -1)
            {
                xmlfile = proc_func_const.proc.GetMDD(@"\Example Instruments\Ретом ВЧ64\") + xmlfile;                
            }

            try
            {
                // XmlTextWriter creates the file or overwrites an existing one; a path that cannot
                // be opened throws here and ends in the catch below.
                XmlTextWriter writer = new XmlTextWriter(xmlfile, Encoding.UTF8);
                // Indenting adds whitespace nodes between the tags; Load's loops pass over them
                // because they are neither Element nor EndElement nodes.
                writer.Formatting = Formatting.Indented;


                writer.WriteStartDocument();
                // The root element holds Info first and PROVERKI after it, so the reader meets the
                // version before it meets any items.
                writer.WriteStartElement("RETOM-HF64");

                writer.WriteStartElement("Info");

                // RoundtripKind keeps the local time together with its offset. Load does not read
                // this attribute.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // Load compares this running-assembly version against 1.2.10 and against its own
                // version to decide whether it accepts the file.
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                writer.WriteEndElement();


                writer.WriteStartElement("PROVERKI");
                // Load only requires this value to be at least 1; how many items it reads depends
                // on the PUNKT elements actually present.
                writer.WriteAttributeString("COUNT_PUNKT", Count.ToString(Ci));

                for (int i = 0; i < Count; i++)
                {
                    ListParamProverka item = this[i];
                    // An XML comment is placed before each PUNKT; the reader treats it like
                    // whitespace and passes over it.
                    writer.WriteComment("Данные " + i.ToString(Ci) + " пункта");
                    writer.WriteStartElement("PUNKT");
                    // N is the position in the list and N_P is the item's number; Load matches
                    // items by N_P and discards N.
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("N_P", item.byNumberProv.ToString(Ci));
                    writer.WriteStartElement("VAR_PARAM");
                    // A null collection is written as Count_Param "0" with no children, and Load
                    // then leaves that part of the item empty.
                    writer.WriteAttributeString("Count_Param", item.CollectionParam != null ? item.CollectionParam.Count.ToString(Ci) : "0");
                    // With no children the writer closes VAR_PARAM as an empty element; Load
                    // checks for IsEmptyElement on this section.
                    if (item.CollectionParam != null && item.CollectionParam.Count > 0)
                    {
                        for (int i2 = 0; i2 < item.CollectionParam.Count; i2++)
                        {
                            writer.WriteStartElement("Param");
                            // Num_P is the index inside the collection, and Load passes it back to
                            // InsertParam as the position.
                            writer.WriteAttributeString("Num_P", i2.ToString(Ci));
                            string strData = item.CollectionParam[i2];
                            writer.WriteAttributeString("DATA", strData);                            
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();


                    writer.WriteStartElement("GRAPH_PARAM");
                    writer.WriteAttributeString("Count_Param", item.CollectionGraph != null ? item.CollectionGraph.Count.ToString(Ci) : "0");
                    if (item.CollectionGraph != null && item.CollectionGraph.Count > 0)
                    {
                        for (int i2 = 0; i2 < item.CollectionGraph.Count; i2++)
                        {
                            writer.WriteStartElement("Param");
                            writer.WriteAttributeString("Num_P", i2.ToString(Ci));
                            string strData = item.CollectionGraph[i2];
                            writer.WriteAttributeString("DATA", strData);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();


                    writer.WriteStartElement("GRAPH_POINTS_PARAM");
                    writer.WriteAttributeString("Count_Param", item.CollectionPoints != null ? item.CollectionPoints.Count.ToString(Ci) : "0");
                    if (item.CollectionPoints != null && item.CollectionPoints.Count > 0)
                    {
                        for (int i2 = 0; i2 < item.CollectionPoints.Count; i2++)
                        {
                            writer.WriteStartElement("Param");
                            writer.WriteAttributeString("Num_P", i2.ToString(Ci));
                            // Each point becomes a Param with two invariant-culture coordinates,
                            // for example X 1.5 and Y -2 give DATA_X "1.5" and DATA_Y "-2".
                            System.Windows.Point p0 = item.CollectionPoints[i2];
                            writer.WriteAttributeString("DATA_X", p0.X.ToString(Ci));
                            writer.WriteAttributeString("DATA_Y", p0.Y.ToString(Ci));
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();

                    // This call writes into the still-open PUNKT, after the three sections; it has
                    // to come before the end tag below, or its output would land outside this
                    // item.
                    item.WriteParametrs_RETOM(writer);
                    

                    // Closes PUNKT. The end tags must match the start tags in reverse order:
                    // PUNKT, then PROVERKI, then the root.
                    writer.WriteEndElement(); 
    
                }

                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                // The file holds the whole document only after Flush and Close.
                writer.Flush();
                writer.Close();
            }
            catch
            {
                // Every failure, such as an unwritable path or an exception thrown by
                // WriteParametrs_RETOM, ends up here and leaves the result false.
                boRez = false;
                proc_func_const.proc.ShowError(
                    "Не удалось произвести запись данных ALVEVEL P3CK",
                    "Ошибка записи");
            }
            return boRez;
        }

        public bool Load_()
        {
            return true;
        }

        /// <summary>
        /// Returns false when the user declines an old file, or when any exception other than
        /// XmlException occurs while reading a file that is not the default one. It also stores
        /// that result in boLoadGood.
        /// </summary>
        public bool Load(string xmlfile = "LAST.ALVEVEL_P3CK")
        {
            bool boRez = true;
            bool boErr = false;           
            // The path is adjusted the same way as in Save, so Save and Load with the default
            // argument use the same file.
            if (xmlfile != null && xmlfile.IndexOf(proc_func_const.proc.GetFileName("LAST.ALVEVEL_P3CK")) != -1)
            {
                xmlfile = proc_func_const.proc.GetMDD(@"\Example Instruments\Ретом ВЧ64\") + xmlfile;
            }

            // These two temporaries are reused by every parse below; after each TryParse they hold
            // only that attribute's value.
            ushort usTemp = 0;
            double dvaTemp = 0.0;
            try
            {
                // The empty Version (0.0) stays in place until an Info element is read.
                Version verSource = new Version();
                Version verTarget = new Version("1.2.10");
                bool boOldAccepted = false;

                XmlTextReader reader = new XmlTextReader(xmlfile);
                // With no resolver set, the reader fetches no external DTDs or entities that the
                // file might refer to.
                reader.XmlResolver = null;
                // Walks the whole document node by node; only Info and PROVERKI are handled at
                // this level, and every other node is passed over.
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Info")
                        {
                            string strVer = reader.GetAttribute("SoftwareVersion");

                            // A missing or malformed SoftwareVersion makes the Version constructor
                            // throw, and the general catch below handles it.
                            verSource = new Version(strVer);
                            string strVersionSoft = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                            // OldFileDeclined is asked only when the file's version differs from
                            // the running one and is below 1.2.10. Example: file 1.2.9 with
                            // software 1.3.0 raises the question, and a true answer closes the
                            // file and returns false. Version compares its parts as numbers, so
                            // 1.2.9 is below 1.2.10.
                            if (strVersionSoft != strVer && verSource < verTarget && proc_func_const.proc.OldFileDeclined())
                            {
                                reader.Close();
                                boLoadGood = false;
                                return false;
                            }   
                            // This is also true for an old file written by the same version that
                            // is running, in which case no question was asked.
                            boOldAccepted = verSource < verTarget;
                        }
                        // Items are read from files at version 1.2.10 or later, and from older
                        // files once the user agreed to go on loading them. verSource
                        // stays at the empty Version when no Info element comes first, so such a
                        // file leaves the list as it was.
                        if ((verSource >= verTarget || boOldAccepted) && reader.Name == "PROVERKI")
                        {

                            // A missing or unreadable COUNT_PUNKT, or 0, skips this block: the
                            // loop goes on to the next node and the list keeps its current items.
                            if (ushort.TryParse(reader.GetAttribute("COUNT_PUNKT"),
                                NumberStyles.Integer,
                                Ci,
                                out usTemp) && usTemp >= 1)
                            {
                            }
                            else
                            {
                                continue;
                            }
                            // Clear followed by Init restores the 26 defaults, so items that the
                            // file does not mention come back with their default settings.
                            this.Clear();
                            Init();

                            ushort ui_N_P = 0;
                            // Init lists number 11 twice, and Save writes both. Each PUNKT fills the
                            // first item of its number that this block has not filled yet.
                            HashSet<ListParamProverka> readItems = new HashSet<ListParamProverka>();
                            bool boread_PUNKT = true;
                            // After a PUNKT has been left by stepping onto the next PUNKT start
                            // tag, boread_PUNKT is false, so the loop handles that tag without
                            // calling Read again. Otherwise the next PUNKT would be skipped.
                            // The pass that takes that tag reads on again.
                            while (!boread_PUNKT || reader.Read())
                            {
                                // Restores the normal case, in which the next pass calls Read.
                                boread_PUNKT = true;
                                // The end of PROVERKI ends item reading; the outer loop then reads
                                // on to the end of the document.
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PROVERKI")
                                {
                                    break;
                                }
                                else if (reader.NodeType == XmlNodeType.Element)
                                {
                                    // Each PUNKT is read in three stages, VAR_PARAM, GRAPH_PARAM
                                    // and GRAPH_POINTS_PARAM, in the order Save writes them. Each
                                    // stage has its own flag, and that flag is cleared once its
                                    // end tag has been consumed.
                                    if (reader.Name == "PUNKT")
                                    {
                                        bool boread_VarParam = true;
                                        bool boread_GraphParam = true;
                                        bool boread_GraphPointsParam = true;
                                        string strTemp_;

                                        // The N result is overwritten by the N_P parse just below;
                                        // only N_P decides the target item.
                                        ushort.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out usTemp);
                                        if (ushort.TryParse(reader.GetAttribute("N_P"), NumberStyles.Integer, Ci, out usTemp))
                                        {
                                            ui_N_P = usTemp;
                                        }
                                        else
                                        {
                                            // A PUNKT without a readable N_P fills no item. Its
                                            // VAR_PARAM child then reaches the final else of this
                                            // loop and ends reading of the block, so later PUNKTs
                                            // are not read.
                                            continue;
                                        }
                                        
                                        // Example: a file with three PUNKTs numbered 11 fills both
                                        // Init items numbered 11, and the third finds no unfilled
                                        // match.
                                        ListParamProverka listParamProverka = this.FirstOrDefault(t => t.byNumberProv == ui_N_P && readItems.Add(t));
                                        if (listParamProverka == null)
                                        {
                                            // A number that is not in the Init set, or that comes
                                            // more often than Init lists it, is appended as a new
                                            // item.
                                            listParamProverka = new ListParamProverka(ui_N_P, 0, 0);
                                            this.Add(listParamProverka);
                                        }


                                        // The matched item is cleared before its sections are
                                        // inserted, so it holds only what this PUNKT carries.
                                        listParamProverka.Clear();


                                        while (boread_VarParam && reader.Read())
                                        {
                                            
                                            // An end tag here, such as the end of a PUNKT with no
                                            // children, ends the VAR_PARAM stage.
                                            if (reader.NodeType == XmlNodeType.EndElement)
                                            {
                                                break;
                                            }
                                            else if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                if (reader.Name == "VAR_PARAM")
                                                {
                                                    strTemp_ = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out usTemp))
                                                    {
                                                        // An empty VAR_PARAM has no end tag to wait for, so
                                                        // the stage ends at once.
                                                        if (reader.IsEmptyElement)
                                                        {
                                                            break;
                                                        }
                                                        // Count_Param only decides whether the children are
                                                        // read. Every Param found is inserted, at the
                                                        // position given by its own Num_P.
                                                        if (usTemp > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "VAR_PARAM")
                                                                    {
                                                                        // Only this end tag marks the stage as done; the
                                                                        // while condition then stops the stage without
                                                                        // another Read.
                                                                        boread_VarParam = false;
                                                                    }
                                                                    break;
                                                                }
                                                                else if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name == "Param")
                                                                    {
                                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out usTemp))
                                                                        {
                                                                            ushort usTemp_ = usTemp;
                                                                            string strData = reader.GetAttribute("DATA");
                                                                            listParamProverka.InsertParam(usTemp_, strData);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // A child other than Param ends the inner loop, and
                                                                        // the stage loop goes on reading after it.
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    // A PUNKT start tag here means the current PUNKT had
                                                    // no sections. Clearing the later flags skips the
                                                    // next two stages, and boread_PUNKT hands this tag
                                                    // to the item loop.
                                                    boread_GraphParam = boread_GraphPointsParam = boread_PUNKT = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    // Any other element ends the stage and is left for
                                                    // the next stage to look at.
                                                    break;
                                                }
                                            }
                                        }
                                        // Works the same way as the VAR_PARAM stage, but reads
                                        // GRAPH_PARAM children into the item through InsertGraph.
                                        while (boread_GraphParam && reader.Read())
                                        {
                                            if (reader.NodeType == XmlNodeType.EndElement)
                                            {
                                                break;
                                            }
                                            else if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                if (reader.Name == "GRAPH_PARAM")
                                                {
                                                    strTemp_ = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out usTemp))
                                                    {
                                                        if (reader.IsEmptyElement)
                                                        {
                                                            break;
                                                        }
                                                        if (usTemp > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "GRAPH_PARAM")
                                                                    {
                                                                        boread_GraphParam = false;
                                                                    }
                                                                    // Reaching the PUNKT end tag means the item is over,
                                                                    // so the points stage is cancelled as well.
                                                                    if (reader.Name == "PUNKT")
                                                                    {
                                                                        boread_GraphPointsParam = boread_GraphParam = false;
                                                                    }
                                                                    break;
                                                                }
                                                                else if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name == "Param")
                                                                    {
                                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out usTemp))
                                                                        {
                                                                            ushort usTemp_ = usTemp;
                                                                            string strData = reader.GetAttribute("DATA");
                                                                            listParamProverka.InsertGraph(usTemp_, strData);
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
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    // As in the first stage, a new PUNKT start tag skips
                                                    // the points stage and is handed back to the item
                                                    // loop.
                                                    boread_GraphPointsParam = boread_PUNKT = boread_GraphParam = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        // This stage has no IsEmptyElement check. With Count_Param
                                        // 0 nothing inside is read, and the loop reads on to the
                                        // next node.
                                        while (boread_GraphPointsParam && reader.Read())
                                        {
                                            if (reader.NodeType == XmlNodeType.EndElement)
                                            {
                                                break;
                                            }
                                            else if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                if (reader.Name == "GRAPH_POINTS_PARAM")
                                                {
                                                    strTemp_ = reader.Name;
                                                    if (ushort.TryParse(reader.GetAttribute("Count_Param"), NumberStyles.Integer, Ci, out usTemp))
                                                    {
                                                        if (usTemp > 0)
                                                        {
                                                            while (reader.Read())
                                                            {
                                                                if (reader.NodeType == XmlNodeType.EndElement)
                                                                {
                                                                    if (reader.Name == "GRAPH_POINTS_PARAM")
                                                                    {
                                                                        boread_GraphPointsParam = false;
                                                                    }

                                                                    if (reader.Name == "PUNKT")
                                                                    {
                                                                        boread_GraphPointsParam = false;
                                                                    }
                                                                    break;
                                                                }
                                                                else if (reader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (reader.Name == "Param")
                                                                    {
                                                                        if (ushort.TryParse(reader.GetAttribute("Num_P"), NumberStyles.Integer, Ci, out usTemp))
                                                                        {
                                                                            ushort usTemp_ = usTemp;
                                                                            double da, db;

                                                                            // The coordinates are parsed with
                                                                            // NumberStyles.Number through ReadDoubleTryParse.
                                                                            if (proc_func_const.proc.ReadDoubleTryParse(
                                                                                reader,
                                                                                "DATA_X",
                                                                                out dvaTemp,
                                                                                NumberStyles.Number))
                                                                            {
                                                                                da = dvaTemp;
                                                                            }
                                                                            else
                                                                            {
                                                                                // A point whose DATA_X or DATA_Y cannot be parsed is
                                                                                // skipped and not inserted, and reading goes on with
                                                                                // the next node.
                                                                                continue;
                                                                            }

                                                                            if (proc_func_const.proc.ReadDoubleTryParse(
                                                                                reader,
                                                                                "DATA_Y",
                                                                                out dvaTemp,
                                                                                NumberStyles.Number))
                                                                            {
                                                                                db = dvaTemp;
                                                                            }
                                                                            else
                                                                            {
                                                                                continue;
                                                                            }

                                                                            // The point goes in at its Num_P position with the
                                                                            // parsed X and Y values.
                                                                            listParamProverka.InsertGraphPoint(usTemp_, da, db);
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
                                                else if (reader.Name == "PUNKT")
                                                {
                                                    // A new PUNKT start tag is handed back to the item
                                                    // loop, which handles it without reading past it.
                                                    boread_GraphPointsParam = boread_PUNKT = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    // Any other element, such as the data written by
                                                    // WriteParametrs_RETOM, ends the points stage, and
                                                    // the item loop reads on from there.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else if (reader.Name == "Parametrs_RETOM")
                                    {
                                        // The Parametrs_RETOM element is passed over without being
                                        // read here; the loop then moves on to the next node.
                                        boread_PUNKT = true;
                                        
                                        continue;
                                    }
                                    else
                                    {
                                        // Any other element name at this level ends reading of
                                        // this PROVERKI block.
                                        break;
                                    }
                                }
                                
                            }                            
                        }
                    }
                }
                // The reader is closed only on this path; the early return above closes it before
                // leaving.
                reader.Close();
            }
            catch (XmlException xmlExc)
            {
                // An XML syntax error is shown to the user, but boRez stays true. Items read
                // before the error remain in the list.
                proc_func_const.proc.ShowError(
                                string.Format("{0}", xmlExc.Message),
                                "Ошибка");
            }
            catch (Exception exc2)
            {
                // A failure while reading the default file, for example when it does not exist
                // yet, is not shown and leaves the result true. Other paths report the error and
                // return false.
                if (xmlfile != null && xmlfile.IndexOf(proc_func_const.proc.GetFileName("LAST.ALVEVEL_P3CK")) == -1)
                {
                    proc_func_const.proc.ShowError(
                        string.Format("Ошибка чтения или отсутствует файл ({0})", exc2.Message),
                        "Не удалось произвести чтение данных протокола проверки ALVEVEL P3CK");
                    boRez = false;
                }
            }
            if (boErr)
            {
                proc_func_const.proc.ShowError("При чтении файла протокола произошла ошибка. Сообщите разработчикам об ошибке и передайте им файл", "Ошибка чтения");
            }
            // A successful load, or a silently skipped default file, leaves boLoadGood true.
            boLoadGood = boRez;
            return boRez;
        }
    }
}
