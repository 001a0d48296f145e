/*
 * Saves the AFC window's plot settings, instrument parameters, markers and measurement tables to
 * an XML file and restores them. Saving writes a RETOM-HF64 root holding: Info, with a timestamp
 * and the assembly version; base-class output; Parametrs, with its setting children; and
 * Data_Graph_AFC_1251, with marker positions and one child per table in MainTc.Tables. Loading
 * scans elements by name, whatever their nesting, and writes the values back into the same fields,
 * annotations and tables. A second data layout, Data_Graph_AFC, builds its points from settings
 * read earlier, so element order matters there. Both methods return false on failure and show a
 * message box for exceptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using proc_func_const;

namespace RetomHF64_HAND
{
    public partial class AFC : DrvRetHF64.WindowPribor
    {
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            // An empty path returns false before any file is created or opened.
            if (string.IsNullOrEmpty(xmlfile))
                return false;
            bool bRetVal = true;
            try
            {
                // The writer creates or overwrites the file at xmlfile in UTF-8. Indented
                // formatting puts whitespace nodes between elements, and the loader skips them
                // because it only acts on Element nodes.
                XmlTextWriter textWritter = new XmlTextWriter(xmlfile, System.Text.Encoding.UTF8);
                //настраиваем линии с отступами
                textWritter.Formatting = Formatting.Indented;
                //пишем XML в фаил
                // пишем начало документа
                textWritter.WriteStartDocument();
                // пишем открывающий элемент RETOM-HF64
                textWritter.WriteStartElement("RETOM-HF64");
                textWritter.WriteStartElement("Info");
                // RoundtripKind keeps the time zone kind in the stamp. The loader never reads
                // DateTime back; from Info it reads only SoftwareVersion.
                textWritter.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // The loader compares this full version string with its own and asks the user
                // before loading a file whose string differs in any way.
                textWritter.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                textWritter.WriteEndElement();

                // Base-class output sits between Info and Parametrs. The loader's switch acts only
                // on the element names it lists, so elements with any other name pass without
                // effect.
                base.WriteParametrs_RETOM(textWritter);

                // Parametrs stays open until the matching WriteEndElement further down, so the
                // Window_Graph_*, Pribors, Generator, Izmeritel and Zatuh elements are its
                // children. The loader finds each one by name alone, so this nesting does not
                // affect reading.
                textWritter.WriteStartElement("Parametrs");
                // NumberRetomProv and DateTimeProv are formatted with Ci, the same provider the
                // loader passes to int.TryParse and DateTime.TryParse, so both sides format and
                // parse alike.
                textWritter.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                textWritter.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));
                // Boolean values are written as True or False, which bool.TryParse accepts on load
                // in any letter case.
                textWritter.WriteAttributeString("Type_Graph", cbGraph_dB_V.ToString(Ci));
                // The loader uses Type_Graph_Otobrag to set three view fields and to pick the
                // point type for Data_Graph_AFC points. It uses Type_Graph_Otobrag2 to choose how
                // the generator voltage is converted. Both therefore have to come before Generator
                // and the data element, as they do here.
                textWritter.WriteAttributeString("Type_Graph_Otobrag", iTypeViewStep.ToString(Ci));
                textWritter.WriteAttributeString("Type_Graph_Otobrag2", iTypeView2.ToString(Ci));
                textWritter.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));
                textWritter.WriteAttributeString("Graph_Kompensacia", cbKompensacia.ToString(Ci));
                // Each axis limit is stored as a pair, with Value holding the number and Used the
                // flag. The loader restores the two independently, so a missing or unparsable
                // attribute leaves only its own field unchanged.
                textWritter.WriteStartElement("Window_Graph_MinX");
                textWritter.WriteAttributeString("Value", dXmin.ToString(Ci));
                textWritter.WriteAttributeString("Used", cbXmin.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteStartElement("Window_Graph_MinY");
                textWritter.WriteAttributeString("Value", dYmin.ToString(Ci));
                textWritter.WriteAttributeString("Used", cbYmin.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteStartElement("Window_Graph_MaxX");
                textWritter.WriteAttributeString("Value", dXmax.ToString(Ci));
                textWritter.WriteAttributeString("Used", cbXmax.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteStartElement("Window_Graph_MaxY");
                textWritter.WriteAttributeString("Value", dYmax.ToString(Ci));
                textWritter.WriteAttributeString("Used", cbYmax.ToString(Ci));
                textWritter.WriteEndElement();
                // Comments written here become Comment nodes in the file. The loader ignores them
                // because it only switches on Element nodes.
                textWritter.WriteComment("Пара приборов");
                textWritter.WriteStartElement("Pribors");
                textWritter.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteComment("Данные генератора");
                // On load, U is also converted into dUo according to Type_Graph_Otobrag2, and dUo
                // becomes the voltage of every Data_Graph_AFC point.
                textWritter.WriteStartElement("Generator");
                textWritter.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                textWritter.WriteAttributeString("F1", dF1.ToString(Ci));
                textWritter.WriteAttributeString("F2", dF2.ToString(Ci));
                textWritter.WriteAttributeString("Fstep", dF.ToString(Ci));
                textWritter.WriteAttributeString("U", dU.ToString(Ci));
                textWritter.WriteAttributeString("iSetUpАЧХ", iSetUpАЧХ.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteComment("Данные измерителя");
                textWritter.WriteStartElement("Izmeritel");
                textWritter.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                textWritter.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                textWritter.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                textWritter.WriteAttributeString("iCk", iCk.ToString(Ci));
                textWritter.WriteEndElement();
                textWritter.WriteComment("Данные для расчёта затухания");
                // On load, R1 and R2 become dR1 and dR2. Data_Graph_AFC points use these as their
                // resistances, while Data_Graph_AFC_1251 points carry their own.
                textWritter.WriteStartElement("Zatuh");
                textWritter.WriteAttributeString("R1", dR1.ToString(Ci));
                textWritter.WriteAttributeString("R2", dR2.ToString(Ci));
                textWritter.WriteEndElement();

                // Closes Parametrs, so the data element that follows is a sibling of Parametrs
                // under the root.
                textWritter.WriteEndElement();

                textWritter.WriteComment("Данные графиков");
                textWritter.WriteStartElement("Data_Graph_AFC_1251");
                // Graph data is written only when no restore load is in progress and the plot
                // model has at least one series; otherwise the element stays empty. On load, an
                // empty element has no Count_Graph, so no table is cleared or filled.
                if (!boLoadRestore && mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Series != null && mm.ModelAFC_New.Series.Count > 0)
                    try
                    {
                        // Annotations are taken by position. Indices 0 and 1 are written as the Y
                        // values of the horizontal markers, and indices 2 to 4 as the X values of
                        // the vertical markers; with three annotations, only Marker_Horizontal_1,
                        // Marker_Horizontal_2 and Marker_Vertical_1 appear. Each annotation is
                        // cast to LineAnnotation, so another annotation type at one of those
                        // positions throws into the empty catch below.
                        if (mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 0)
                        {
                            if (mm.ModelAFC_New.Annotations.Count > 0)
                                textWritter.WriteAttributeString("Marker_Horizontal_1", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(Ci));
                            if (mm.ModelAFC_New.Annotations.Count > 1)
                                textWritter.WriteAttributeString("Marker_Horizontal_2", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y.ToString(Ci));
                            if (mm.ModelAFC_New.Annotations.Count > 2)
                                textWritter.WriteAttributeString("Marker_Vertical_1", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X.ToString(Ci));
                            if (mm.ModelAFC_New.Annotations.Count > 3)
                                textWritter.WriteAttributeString("Marker_Vertical_2", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[3]).X.ToString(Ci));
                            if (mm.ModelAFC_New.Annotations.Count > 4)
                                textWritter.WriteAttributeString("Marker_Vertical_3", ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[4]).X.ToString(Ci));
                        }

                        // Count_Graph holds the series count, while the loop writes one element
                        // per table in MainTc.Tables. The loader uses Count_Graph only to check
                        // that it is at least 1 before reading any table.
                        textWritter.WriteAttributeString("Count_Graph", mm.ModelAFC_New.Series.Count.ToString(Ci));
                        for (int i = 0; i < MainTc.Tables.Count; i++)
                        {
                            MeasuresTableАЧХ table = MainTc.Tables[i];
                            // N is the table index the loader uses to pick which table to clear
                            // and refill. Count_Points must be at least 1 for the loader to read
                            // that element's points.
                            textWritter.WriteComment("Данные " + i.ToString(Ci) + " графика");
                            textWritter.WriteStartElement("Data_Graph_1251");
                            textWritter.WriteAttributeString("N", i.ToString(Ci));
                            textWritter.WriteAttributeString("Count_Points", table.Measures.Count.ToString(Ci));
                            // Points are written as attribute-only elements, so XmlTextWriter
                            // closes each one as an empty element. The loader relies on this,
                            // because the first EndElement it meets inside a graph is that graph's
                            // own closing tag.
                            for (int j = 0; j < table.Measures.Count; j++)
                            {
                                MeasurementАЧХ meas = table.Measures[j];
                                textWritter.WriteStartElement("Point");
                                textWritter.WriteAttributeString("GR", i.ToString(Ci));
                                textWritter.WriteAttributeString("N", j.ToString(Ci));
                                textWritter.WriteAttributeString("F", meas.F.ToString(Ci));
                                textWritter.WriteAttributeString("A", meas.Ampl.ToString(Ci));
                                textWritter.WriteAttributeString("R1", meas.R1.ToString(Ci));
                                textWritter.WriteAttributeString("R2", meas.R2.ToString(Ci));
                                textWritter.WriteAttributeString("UG", meas.Uген.ToString(Ci));
                                // TYPE is the point's own type byte, and on load it goes straight
                                // into the measurement. The Data_Graph_AFC layout instead derives
                                // the type from the view settings.
                                textWritter.WriteAttributeString("TYPE", meas.bType.ToString(Ci));
                                textWritter.WriteAttributeString("DA", meas.dDelitelA.ToString(Ci));
                                textWritter.WriteAttributeString("DF", meas.dDelitelF.ToString(Ci));
                                textWritter.WriteEndElement();
                            }
                            textWritter.WriteEndElement();
                        }
                    }
                    catch (Exception) { }
                // Exceptions in the graph block are discarded by the empty catch above and writing
                // resumes here. The method can therefore still return true with part of the graph
                // data missing.
                textWritter.WriteEndElement();

                textWritter.WriteEndElement();
                // WriteEndDocument closes any elements still open. Flush and Close then push the
                // buffered text to the file and release it.
                textWritter.WriteEndDocument();
                // в буфер
                textWritter.Flush();
                // в фаил
                textWritter.Close();
            }
            catch (Exception ex)
            {
                // Only errors outside the graph block reach this handler, for example a path that
                // cannot be written. The error goes to the console and to a message box, and the
                // method returns false.
                Console.WriteLine("запись графика АЧХ  " + ex.ToString());
                bRetVal = false;
                MessageBox.Show("Не удалось произвести запись графика АЧХ РетомВЧ64." + ex.ToString(),
                    "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns false, without changing state, for an empty or nonexistent path. It also returns
        /// false when the user declines a version mismatch or on any exception; otherwise it
        /// returns true after CheckPredel has run. Fields are assigned as each element is read, so
        /// a failure part way through leaves the earlier values applied.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile) || !File.Exists(xmlfile))
                return false;
            bool bRetVal = true;
            try
            {
                double dTemp;
                int iTemp;
                bool bb = false;
                // Resetting iTypeView2 first makes a file without Type_Graph_Otobrag2 take case 0
                // in the Generator voltage switch. dUo then equals dU instead of depending on the
                // previous view.
                iTypeView2 = oldiTypeView2 = 0;
                // обработчик XML
                XmlTextReader reader = new XmlTextReader(xmlfile);
                // With Prohibit, a document containing a DTD makes the reader throw, which lands
                // in the catch below and returns false.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                // перебор записей файла                
                while (!reader.EOF)
                {
                    // Each pass reads one node, and the loop ends once a read reaches the end of
                    // the file. The data cases call Read in nested loops of their own, so after
                    // they finish this loop continues from wherever they stopped.
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Elements are matched by name at any depth, and names without a case here
                        // are ignored.
                        switch (reader.Name)
                        {
                            case "Info":
                                // A missing SoftwareVersion gives null, which differs from any
                                // version string, so it also triggers the question.
                                string ss = reader.GetAttribute("SoftwareVersion");
                                if ((Assembly.GetExecutingAssembly().GetName().Version.ToString() != ss) &&
                                    MessageBoxEx.Show(
                                        "Версия файла графика АЧХ не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                                        "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning,
                                        MessageBoxResult.Yes, 10000, false) == MessageBoxResult.No)
                                {
                                    // Info comes first in saved files, so declining here normally
                                    // returns before any setting has changed other than the
                                    // iTypeView2 reset.
                                    reader.Close();
                                    return false;
                                }
                                break;
                            case "Parametrs":
                                bb = false;
                                // Each setting is applied only when its attribute parses. For the
                                // graph type, the matching checked or unchecked handler is then
                                // called with null arguments to apply it.
                                if (bool.TryParse(reader.GetAttribute("Type_Graph"), out bb))
                                {
                                    cbGraph_dB_V = bb;
                                    if (cbGraph_dB_V)
                                        cb_dB_V_Checked(null, null);
                                    else
                                        cb_dB_V_Unchecked(null, null);
                                }
                                uint uiTemp;
                                if (uint.TryParse(reader.GetAttribute("Type_Graph_Otobrag"), out uiTemp))
                                {
                                    // All three view fields take the same value. The dB handler is
                                    // called again after ti_AFC_IsSelected, so its setting is
                                    // applied last.
                                    iTypeView = iTypeViewNextStep = iTypeViewStep = uiTemp;
                                    ti_AFC_IsSelected(null);
                                    if (cbGraph_dB_V)
                                        cb_dB_V_Checked(null, null);
                                    else
                                        cb_dB_V_Unchecked(null, null);
                                }
                                // This value is also stored in oldiTypeView2 and decides the
                                // voltage conversion in the Generator case.
                                if (uint.TryParse(reader.GetAttribute("Type_Graph_Otobrag2"), out uiTemp))
                                {
                                    iTypeView2 = oldiTypeView2 = uiTemp;
                                    ti_AFC_IsSelected(null);
                                }
                                bb = false;
                                if (bool.TryParse(reader.GetAttribute("Graph_Nalogenie"), out bb))
                                    cb3Graph = bb;
                                bb = false;
                                if (bool.TryParse(reader.GetAttribute("Graph_Kompensacia"), out bb))
                                    cbKompensacia = bb;
                                // During a restore load, the device number and date keep their
                                // current values; the other Parametrs attributes have already been
                                // applied above.
                                if (boLoadRestore) break;
                                // NumberRetomProv and DateTimeProv are parsed with Ci, the
                                // provider used when saving. Each keeps its old value if its
                                // attribute is missing or fails to parse.
                                if (int.TryParse(reader.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out iTemp))
                                    NumberRetomProv = iTemp;
                                DateTime dt;
                                if (DateTime.TryParse(reader.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dt))
                                    DateTimeProv = dt;
                                break;
                            // The four window cases share one pattern. Value and Used are parsed
                            // independently, so a file can update the flag without the limit or
                            // the limit without the flag.
                            case "Window_Graph_MinX":
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp))
                                    dXmin = dTemp;
                                bb = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out bb))
                                    cbXmin = bb;
                                break;
                            case "Window_Graph_MinY":
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp))
                                    dYmin = dTemp;
                                bb = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out bb))
                                    cbYmin = bb;
                                break;
                            case "Window_Graph_MaxX":
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp))
                                    dXmax = dTemp;
                                bb = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out bb))
                                    cbXmax = bb;
                                break;
                            case "Window_Graph_MaxY":
                                if (double.TryParse(reader.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp))
                                    dYmax = dTemp;
                                bb = false;
                                if (bool.TryParse(reader.GetAttribute("Used"), out bb))
                                    cbYmax = bb;
                                break;
                            // iRout and the three frequency attributes are copied as parsed; U
                            // needs extra work below.
                            case "Generator":
                                if (int.TryParse(reader.GetAttribute("Rout_gen"), NumberStyles.Integer, Ci, out iTemp))
                                    iRout = iTemp;
                                if (double.TryParse(reader.GetAttribute("F1"), NumberStyles.Number, Ci, out dTemp))
                                    dF1 = dTemp;
                                if (double.TryParse(reader.GetAttribute("F2"), NumberStyles.Number, Ci, out dTemp))
                                    dF2 = dTemp;
                                if (double.TryParse(reader.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dTemp))
                                    dF = dTemp;
                                // dUo starts as dU and is then converted according to iTypeView2:
                                // 0, or any value above 2, leaves it equal to dU, while 1 and 2
                                // call proc.ConvertVTodB with different BoxForCallDiagram values.
                                // iTypeView2 comes from Parametrs, so Generator must follow
                                // Parametrs in the file for the conversion to use the file's view.
                                if (double.TryParse(reader.GetAttribute("U"), NumberStyles.Number, Ci, out dTemp))
                                {
                                    dU = dTemp;
                                    dUo = dU;
                                    switch (iTypeView2)
                                    {
                                        case 0:
                                            break;
                                        case 1:
                                            dUo = proc.ConvertVTodB(dU, (byte)BoxForCallDiagram.NumberGenerator, 75, 1, 75);
                                            break;
                                        case 2:
                                            dUo = proc.ConvertVTodB(dU, (byte)BoxForCallDiagram.OutputIzmeritel, 75, 1, 75);
                                            break;
                                    }
                                }
                                // iSetUpАЧХ, iPredelU and iCheckPribor are narrowed from int to
                                // byte. In the default unchecked context only the low 8 bits
                                // survive, so 300 would become 44.
                                if (int.TryParse(reader.GetAttribute("iSetUpАЧХ"), NumberStyles.Integer, Ci, out iTemp))
                                    iSetUpАЧХ = (byte)iTemp;
                                break;
                            case "Izmeritel":
                                if (int.TryParse(reader.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out iTemp))
                                    iRin = iTemp;
                                if (int.TryParse(reader.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iTemp))
                                    iPredelU = (byte)iTemp;
                                if (int.TryParse(reader.GetAttribute("Tizm"), NumberStyles.Integer, Ci, out iTemp))
                                    iTizm = iTemp;
                                if (int.TryParse(reader.GetAttribute("iCk"), NumberStyles.Integer, Ci, out iTemp))
                                    iCk = iTemp;
                                break;
                            case "Zatuh":
                                if (double.TryParse(reader.GetAttribute("R1"), NumberStyles.Number, Ci, out dTemp))
                                    dR1 = dTemp;
                                if (double.TryParse(reader.GetAttribute("R2"), NumberStyles.Number, Ci, out dTemp))
                                    dR2 = dTemp;
                                break;
                            case "Pribors":
                                if (int.TryParse(reader.GetAttribute("In"), NumberStyles.Integer, Ci, out iTemp))
                                    iCheckPribor = (byte)iTemp;
                                break;
                            // Handles a layout whose points carry only X and Y. Every other point
                            // property comes from settings read earlier, so this case depends on
                            // Parametrs, Generator and Zatuh appearing before it. The whole case
                            // is skipped during a restore load.
                            case "Data_Graph_AFC":
                                if (boLoadRestore) break;
                                iTemp = 0;
                                // This layout has only the two horizontal markers. Each updated
                                // marker gets a new label built from its Y, with the first axis
                                // title used as a literal suffix in the format; for example, Y
                                // 12.5 with the title dB gives H1 12.50 dB. OnMoveLine is then
                                // called with null arguments.
                                if (double.TryParse(reader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dTemp) &&
                                    mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 0)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y = dTemp;
                                    mm.ModelAFC_New.Annotations[0].Text = string.Format("H1 {0}",
                                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                                    OnMoveLine(null, null);
                                }
                                if (double.TryParse(reader.GetAttribute("Marker_Horizontal_2"), NumberStyles.Number, Ci, out dTemp) &&
                                    mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 1)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y = dTemp;
                                    mm.ModelAFC_New.Annotations[1].Text = string.Format("H2 {0}",
                                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                                    OnMoveLine(null, null);
                                }
                                // A failed parse sets iTemp to 0, so a missing Count_Graph ends
                                // the case before any table is cleared.
                                int.TryParse(reader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iTemp);
                                // bNumberActiveGraph restarts at 1 and becomes igraph + 1 for each
                                // graph with a non-empty Title, so the last titled graph decides
                                // it. With titled graphs 0 and 2, it ends as 3.
                                bNumberActiveGraph = 1;
                                if (iTemp < 1)
                                    break;
                                // Reads the children of the data element. Whitespace and comments
                                // are skipped, the container's end tag ends the loop, and any
                                // element other than Data_Graph also ends it, after which the
                                // outer loop resumes from the next node.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement)
                                        break;
                                    if (reader.NodeType != XmlNodeType.Element)
                                        continue;
                                    if (reader.Name != "Data_Graph")
                                        break;
                                    int igraph;
                                    int iCountPoints;
                                    igraph = 0;
                                    iCountPoints = 0;
                                    // N selects the table; when it is missing or unparsable, it
                                    // stays 0.
                                    if (int.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out iTemp))
                                        igraph = iTemp;
                                    // The table is cleared before its points are read, even if no
                                    // valid point follows. The matching plot series gets the Title
                                    // attribute, or an empty string when the attribute is absent.
                                    if (MainTc.Tables.Count > igraph)
                                    {
                                        ObservableCollection<MeasurementАЧХ> oMeas = MainTc.Tables[igraph].Measures;
                                        if (oMeas != null)
                                            oMeas.Clear();
                                        if (mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Series != null && mm.ModelAFC_New.Series.Count > igraph)
                                        {
                                            OxyPlot.Series.LineSeries oSer = (OxyPlot.Series.LineSeries)mm.ModelAFC_New.Series[igraph];
                                            oSer.Title = reader.GetAttribute("Title") ?? string.Empty;
                                            if (oSer.Title != string.Empty)
                                                bNumberActiveGraph = (byte)(igraph + 1);
                                        }
                                    }
                                    if (int.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out iTemp))
                                        iCountPoints = iTemp;
                                    // A graph whose Count_Points is below 1 keeps its cleared
                                    // table, and the loop moves on to the next element.
                                    if (iCountPoints < 1)
                                        continue;
                                    // Points are empty elements, so the first EndElement met here
                                    // is the graph's closing tag, and it ends this loop.
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType != XmlNodeType.Element)
                                            continue;
                                        if (reader.Name != "Point")
                                            break;
                                        byte bType;
                                        double pointR1, pointR2;
                                        bType = 0;
                                        // The resistances come from dR1 and dR2 as last read from
                                        // Zatuh, not from the point itself.
                                        pointR1 = dR1;
                                        pointR2 = dR2;
                                        // The point type follows the saved view step. Step 1 gives
                                        // Phase_Fi, 2 gives Extraction and 3 gives
                                        // ModuleAlpha_dB_mV, while 0 or any other value picks dB_V
                                        // or dB_mV according to cbGraph_dB_V.
                                        switch (iTypeViewStep)
                                        {
                                            case 0:
                                                bType = cbGraph_dB_V ? (byte)typePoints.ModuleAlpha_dB_V : (byte)typePoints.ModuleAlpha_dB_mV;
                                                break;
                                            case 1:
                                                bType = (byte)typePoints.Phase_Fi; break;
                                            case 2:
                                                bType = (byte)typePoints.Extraction; break;
                                            case 3:
                                                bType = (byte)typePoints.ModuleAlpha_dB_mV; break;
                                            default:
                                                bType = cbGraph_dB_V ? (byte)typePoints.ModuleAlpha_dB_V : (byte)typePoints.ModuleAlpha_dB_mV; break;
                                        }
                                        double x, y;
                                        // A point whose X or Y is missing or does not parse is
                                        // skipped, and the loop continues with the next node.
                                        if (proc.ReadDoubleTryParse(reader, "X", out dTemp, NumberStyles.Number))
                                            x = dTemp;
                                        else
                                            continue;
                                        if (proc.ReadDoubleTryParse(reader, "Y", out dTemp, NumberStyles.Number))
                                            y = dTemp;
                                        else
                                            continue;
                                        // A negative N is treated as table 0 when points are
                                        // added.
                                        if (igraph < 0)
                                            igraph = 0;
                                        // Each point is added with the voltage dUo from the
                                        // Generator case, and the constructor's last two values
                                        // are fixed at 1.
                                        if (MainTc.Tables.Count > igraph)
                                            MainTc.Tables[igraph].Measures.Add(
                                                new MeasurementАЧХ(x, y, bType, pointR1, dUo, pointR2, 1, 1)
                                                );
                                    }
                                }
                                break;
                            // Reads the layout that SaveXmlFileGraph writes. Unlike
                            // Data_Graph_AFC, this case also runs during a restore load, and each
                            // point carries its own resistances, generator voltage and type.
                            case "Data_Graph_AFC_1251":
                                int iCountGraph = 0;
                                if (double.TryParse(reader.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dTemp) &&
                                    mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 0)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y = dTemp;
                                    mm.ModelAFC_New.Annotations[0].Text = string.Format("H1 {0}",
                                        ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[0]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                                    OnMoveLine(null, null);
                                }
                                if (double.TryParse(reader.GetAttribute("Marker_Horizontal_2"), NumberStyles.Number, Ci, out dTemp) &&
                                    mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 1)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y = dTemp;
                                    mm.ModelAFC_New.Annotations[1].Text = string.Format("H2 {0}",
                                         ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[1]).Y.ToString(string.Format("0.00 {0}", mm.ModelAFC_New.Axes[0].Title)));
                                    OnMoveLine(null, null);
                                }
                                // The vertical markers use the second axis title and a
                                // whole-number format; for example, X 1500.4 with the title kHz
                                // gives V1 1500 kHz. The third vertical marker's label has no
                                // prefix.
                                if (double.TryParse(reader.GetAttribute("Marker_Vertical_1"), NumberStyles.Number, Ci, out dTemp) &&
                                    mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 2)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X = dTemp;
                                    mm.ModelAFC_New.Annotations[2].Text = string.Format("V1 {0}",
                                       ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[2]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));
                                    OnMoveLine(null, null);
                                }
                                if (double.TryParse(reader.GetAttribute("Marker_Vertical_2"), NumberStyles.Number, Ci, out dTemp) &&
                                    mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 3)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[3]).X = dTemp;
                                    mm.ModelAFC_New.Annotations[3].Text = string.Format("V2 {0}",
                                         ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[3]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));
                                    OnMoveLine(null, null);
                                }
                                if (double.TryParse(reader.GetAttribute("Marker_Vertical_3"), NumberStyles.Number, Ci, out dTemp) &&
                                    mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Annotations != null && mm.ModelAFC_New.Annotations.Count > 3)
                                {
                                    ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[4]).X = dTemp;
                                    mm.ModelAFC_New.Annotations[4].Text = string.Format("{0}",
                                         ((OxyPlot.Annotations.LineAnnotation)mm.ModelAFC_New.Annotations[4]).X.ToString(string.Format("0 {0}", mm.ModelAFC_New.Axes[1].Title)));
                                    OnMoveLine(null, null);
                                }
                                // iCountGraph changes only when Count_Graph parses. Below 1, the
                                // case ends before any table is cleared.
                                if (int.TryParse(reader.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iTemp))
                                    iCountGraph = iTemp;
                                if (iCountGraph < 1)
                                    break;
                                // A child loop like the one in the other layout, but it expects
                                // Data_Graph_1251 elements. The comments written between graphs
                                // are skipped as non-element nodes.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement)
                                        break;
                                    if (reader.NodeType != XmlNodeType.Element)
                                        continue;
                                    if (reader.Name != "Data_Graph_1251")
                                        break;
                                    int iGraph, iCountPoints2;
                                    iGraph = 0;
                                    iCountPoints2 = 0;
                                    if (int.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out iTemp))
                                        iGraph = iTemp;
                                    // The target table is cleared and the series title set as in
                                    // the other layout, but bNumberActiveGraph is left unchanged
                                    // here.
                                    if (MainTc.Tables.Count > iGraph)
                                    {
                                        ObservableCollection<MeasurementАЧХ> oMeas = MainTc.Tables[iGraph].Measures;
                                        if (oMeas != null)
                                            oMeas.Clear();
                                        if (mm != null && mm.ModelAFC_New != null && mm.ModelAFC_New.Series != null && mm.ModelAFC_New.Series.Count > iGraph)
                                            ((OxyPlot.Series.LineSeries)mm.ModelAFC_New.Series[iGraph]).Title = reader.GetAttribute("Title") ?? string.Empty;
                                    }
                                    if (int.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out iTemp))
                                        iCountPoints2 = iTemp;
                                    if (iCountPoints2 < 1)
                                        continue;
                                    // Each Point is added only if F, A, DA, DF, R1, R2 and UG all
                                    // parse; one failure skips that point alone.
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                        if (reader.NodeType != XmlNodeType.Element)
                                            continue;
                                        if (reader.Name != "Point")
                                            break;
                                        double x, y;
                                        if (proc.ReadDoubleTryParse(reader, "F", out dTemp, NumberStyles.Number))
                                            x = dTemp;
                                        else
                                            continue;
                                        if (proc.ReadDoubleTryParse(reader, "A", out dTemp, NumberStyles.Number))
                                            y = dTemp;
                                        else
                                            continue;
                                        // The starting values 75 and 1 never reach the
                                        // constructor, because R1, R2 and UG are each either read
                                        // or cause the point to be skipped. Only TYPE falls back
                                        // to its starting value, 0.
                                        byte bRawType = 0;
                                        double dUgen = 1;
                                        double pointR1 = 75;
                                        double pointR2 = 75;
                                        // DA and DF must be present and numeric for the point to
                                        // be kept.
                                        if (!proc.ReadDoubleTryParse(reader, "DA", out dTemp, NumberStyles.Number))
                                            continue;
                                        if (!proc.ReadDoubleTryParse(reader, "DF", out dTemp, NumberStyles.Number))
                                            continue;
                                        if (proc.ReadDoubleTryParse(reader, "R1", out dTemp, NumberStyles.Number))
                                            pointR1 = dTemp;
                                        else
                                            continue;
                                        if (proc.ReadDoubleTryParse(reader, "R2", out dTemp, NumberStyles.Number))
                                            pointR2 = dTemp;
                                        else
                                            continue;
                                        if (proc.ReadDoubleTryParse(reader, "UG", out dTemp, NumberStyles.Number))
                                            dUgen = dTemp;
                                        else
                                            continue;
                                        // TYPE is narrowed to byte, the type SaveXmlFileGraph
                                        // wrote it from. A missing or non-integer TYPE leaves 0.
                                        if (int.TryParse(reader.GetAttribute("TYPE"), NumberStyles.Integer, Ci, out iTemp))
                                            bRawType = (byte)iTemp;
                                        if (iGraph < 0)
                                            iGraph = 0;
                                        // Points are appended in file order to the table chosen by
                                        // N.
                                        if (MainTc.Tables.Count > iGraph)
                                            MainTc.Tables[iGraph].Measures.Add(
                                                new MeasurementАЧХ(x, y, bRawType, pointR1, dUgen, pointR2, 1, 1)
                                                );
                                    }
                                }
                                break;
                        }
                    }
                }
                reader.Close();
                // CheckPredel runs once, after every element has been read and the reader closed,
                // so it sees all the restored settings together. It does not run after a declined
                // version or an exception.
                CheckPredel();
            }
            catch (Exception ex)
            {
                // Any exception while reading, including malformed XML or a prohibited DTD, is
                // logged and shown. The method then returns false and leaves in place whatever
                // fields were already assigned.
                Console.WriteLine("загрузка графика АЧХ  " + ex.ToString());
                bRetVal = false;
                MessageBox.Show("Не удалось произвести загрузку графика АЧХ РетомВЧ64." + ex.ToString(),
                    "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return bRetVal;
        }
    }
}
