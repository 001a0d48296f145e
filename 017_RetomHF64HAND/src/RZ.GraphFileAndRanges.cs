/*
 * Saves and restores the R, |Z| graph of the RZ window as an XML file, and keeps the
 * instrument-pair radio buttons, range buttons and axis limits in step with the loaded values. The
 * load and save click handlers take the start folder from the path stored by proc.GetReesterData
 * and store the chosen path again. They clear boLoadRestore, then call LoadXmlFileGraph or
 * SaveXmlFileGraph, which use the same element and attribute names. After a load, CheckPredel
 * lowers range indices the device cannot use. onSetIzmeritel and SetTextForPredel then bring the
 * controls in line with the new fields, and the plot axes are set from the stored limits. The same
 * partial class also exports the plot as a picture, a table dialog or a printout.
 */
#region USING

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Xml;

using DrvRetHF64;
using proc_func_const;

using OxyPlot;
#endregion

namespace RetomHF64_HAND
{
    /// <summary>
    /// Interaction logic for RZ.xaml
    /// </summary>
    public partial class RZ : WindowPribor
    {

        /// <summary>
        /// Loads a saved graph file chosen by the user. It restores the graph settings and points,
        /// syncs the instrument radio buttons, and then either autoscales the axes or pins those
        /// whose stored limit is marked as used.
        /// </summary>
        private void LoadGraphFromFile_Click(object sender, RoutedEventArgs e)
        {
            // Default folder when no path has been stored yet: the user's Personal folder joined
            // with the MainDir resource.
            string sDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            // Collapses any doubled backslash left by the join, so "...\Documents\" + "\Data"
            // becomes "...\Documents\Data".
            sDir = sDir.Replace(@"\\", @"\");


            // Default name offered in the dialog; it is replaced below by the file name part of
            // the stored path.
            string sFileName = "RETOM_HF64_graph." + Properties.Resources.strFilter_Ext_RZ;

            // The path stored after the last successful load or save (see SetReesterData below).
            // Its file name and folder each override the defaults only when they are non-empty, so
            // a stored bare folder keeps the default name.
            string strReestr = proc.GetReesterData((byte)E_PROG_TYPE.RZ_PROG, "") as string;
            if (!string.IsNullOrEmpty(strReestr))
            {
                string strFN = proc.GetFileName(strReestr);
                if (!string.IsNullOrEmpty(strFN))
                {
                    sFileName = strFN;
                }

                string strDir = proc.GetDirectoryName(strReestr);
                if (!string.IsNullOrEmpty(strDir))
                {
                    sDir = strDir;
                }

            }


            // The WinForms dialog is used from this WPF window; DefaultExt and Filter both come
            // from the RZ resource strings.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_RZ,
                Filter = string.Format(Properties.Resources.strFilter_RZ, Properties.Resources.strFilter_Ext_RZ),
                FileName = sFileName,
                InitialDirectory = sDir
            };

            // Nothing changes unless the user confirms with OK and a non-empty name.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK && ofd.FileName != string.Empty)
            {
                // Remembers the chosen path so the next load or save dialog starts there.
                proc.SetReesterData((byte)E_PROG_TYPE.RZ_PROG, ofd.FileName, "");

                // With boLoadRestore false, LoadXmlFileGraph also reads the inspection number,
                // date, marker and measurement points, not only the display settings.
                boLoadRestore = false;

                LoadXmlFileGraph(ofd.FileName);

                // Called with null sender and arguments right after the file has been read, before
                // the radio buttons are synced.
                OnAnnotation(null, null);

                // boLoad is held true only while onSetIzmeritel sets the radio buttons from the
                // loaded iCheckPribor, and is cleared right after.
                boLoad = true;
                onSetIzmeritel();
                boLoad = false;

                // Axes[0] takes the Y limits and Axes[1] the X limits. NaN on an OxyPlot axis
                // limit means no fixed value, so both axes start from autoscale. The Count > 1
                // check keeps the index 1 access in range.
                if (mm.ModelRZ != null && mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                {
                    mm.ModelRZ.Axes[0].Maximum = double.NaN;
                    mm.ModelRZ.Axes[0].Minimum = double.NaN;

                    mm.ModelRZ.Axes[1].Maximum = double.NaN;
                    mm.ModelRZ.Axes[1].Minimum = double.NaN;
                }
                // With no limit marked as used, the zoom is reset on all axes. Otherwise only the
                // marked limits are pinned and the rest stay NaN. Example: cbYmax true with dYmax
                // 10 sets Axes[0].Maximum to 10, while its Minimum and both X limits still
                // autoscale.
                if (cbXmax == false && cbYmax == false && cbYmin == false && cbXmin == false)
                {
                    oxypGraphRZ.ResetAllAxes();
                }
                else
                {
                    if (mm.ModelRZ != null && mm.ModelRZ.Axes != null && mm.ModelRZ.Axes.Count > 1)
                    {
                        if (cbYmax == true)
                        {
                            mm.ModelRZ.Axes[0].Maximum = dYmax;
                        }
                        if (cbYmin == true)
                        {
                            mm.ModelRZ.Axes[0].Minimum = dYmin;
                        }

                        if (cbXmax == true)
                        {
                            mm.ModelRZ.Axes[1].Maximum = dXmax;
                        }

                        if (cbXmin == true)
                        {
                            mm.ModelRZ.Axes[1].Minimum = dXmin;
                        }
                    }
                }
                // Redraws the plot with the loaded points and the axis limits chosen above.
                oxypGraphRZ.RefreshPlot(true);
            }
        }



        /// <summary>
        /// Writes the current graph to a file chosen by the user. The dialog starts in the stored
        /// folder, but the suggested name is always a fresh one built from today's date.
        /// </summary>
        private void SaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            string sDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Properties.Resources.MainDir;
            sDir = sDir.Replace(@"\\", @"\");


            // Only the folder part of the stored path is used here. The file name is not reused,
            // so an earlier file is not offered for overwriting by default.
            string strReestr = proc.GetReesterData((byte)E_PROG_TYPE.RZ_PROG, "") as string;
            if (!string.IsNullOrEmpty(strReestr))
            {
                string strDir = proc.GetDirectoryName(strReestr);
                if (!string.IsNullOrEmpty(strDir))
                {
                    sDir = strDir;
                }
            }
            // Called on the folder that becomes the dialog's InitialDirectory, before the dialog
            // is shown.
            proc.CheckCreateDirectory(sDir);


            // The day and month are written without zero padding, so single-digit values give one
            // digit in the suggested name.
            DateTime dtn = DateTime.Now;
            int iYear = dtn.Year;
            int iMonth = dtn.Month;
            int iDay = dtn.Day;

            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = Properties.Resources.strFilter_Ext_RZ,
                Filter = string.Format(Properties.Resources.strFilter_RZ, Properties.Resources.strFilter_Ext_RZ),
                FileName = "RETOM_HF64_graph_" + iDay.ToString() + "." + iMonth.ToString() + "." + iYear.ToString() + "." + Properties.Resources.strFilter_Ext_RZ,
                InitialDirectory = sDir
            };
            // Cancel or an empty name returns here, before the stored path or any file is touched.
            if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK || sfd.FileName == string.Empty) return;

            proc.SetReesterData((byte)E_PROG_TYPE.RZ_PROG, sfd.FileName, "");


            // With boLoadRestore false, SaveXmlFileGraph writes the marker and point data under
            // Data_Graph_RZ; otherwise that element is left empty.
            boLoadRestore = false;

            SaveXmlFileGraph(sfd.FileName);
        }

        /// <summary>
        /// True only when proc.iTypeStartProg equals 5; every other value gives false.
        /// </summary>
        public override bool CheckProgStart()
        {
            return proc.iTypeStartProg == 5 ? true : false;
        }

        /// <summary>
        /// Writes the root RETOM-HF64 element with Info, the WriteParametrs_RETOM output, Parametrs
        /// (limits, instrument pair, generator, measuring and attenuation data) and Data_Graph_RZ.
        /// Returns false for an empty name or any exception, and shows a message box in the
        /// exception case.
        /// </summary>
        public override bool SaveXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile)) return false;
            bool boRet = true;


            try
            {
                // Creates the file, or overwrites an existing one, and writes it as UTF-8 with
                // indentation.
                XmlTextWriter xtw = new XmlTextWriter(xmlfile, Encoding.UTF8);
                xtw.Formatting = System.Xml.Formatting.Indented;

                xtw.WriteStartDocument();

                xtw.WriteStartElement("RETOM-HF64");


                xtw.WriteStartElement("Info");
                // RoundtripKind keeps the local time-zone offset in the timestamp.
                xtw.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                // LoadXmlFileGraph compares this version string with the running assembly's and
                // asks the user before loading a file with a different one.
                xtw.WriteAttributeString("SoftwareVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                xtw.WriteEndElement();


                // Writes its own elements between Info and Parametrs. The loader's default case
                // ignores any element name it has no case for.
                WriteParametrs_RETOM(xtw);

                //  параметры проверки
                xtw.WriteStartElement("Parametrs");
                // Every number is written with Ci, and the loader parses with the same Ci, so
                // decimal separators match in both directions.
                xtw.WriteAttributeString("NumberRetomProv", NumberRetomProv.ToString(Ci));
                xtw.WriteAttributeString("DateTimeProv", DateTimeProv.ToString(Ci));


                // bool.ToString gives "True" or "False", which Boolean.TryParse reads back when
                // loading.
                xtw.WriteAttributeString("Type_Graph", cbGraph_dB_V.ToString(Ci));
                xtw.WriteAttributeString("Graph_Nalogenie", cb3Graph.ToString(Ci));

                // The four limit elements sit inside Parametrs. Each pairs a Value with a Used
                // flag, and on load Used becomes cbXmin, cbYmin, cbXmax or cbYmax.
                xtw.WriteStartElement("Window_Graph_MinX");
                xtw.WriteAttributeString("Value", dXmin.ToString(Ci));
                xtw.WriteAttributeString("Used", cbXmin.ToString(Ci));
                xtw.WriteEndElement();

                xtw.WriteStartElement("Window_Graph_MinY");
                xtw.WriteAttributeString("Value", dYmin.ToString(Ci));
                xtw.WriteAttributeString("Used", cbYmin.ToString(Ci));
                xtw.WriteEndElement();


                xtw.WriteStartElement("Window_Graph_MaxX");
                xtw.WriteAttributeString("Value", dXmax.ToString(Ci));
                xtw.WriteAttributeString("Used", cbXmax.ToString(Ci));
                xtw.WriteEndElement();

                xtw.WriteStartElement("Window_Graph_MaxY");
                xtw.WriteAttributeString("Value", dYmax.ToString(Ci));
                xtw.WriteAttributeString("Used", cbYmax.ToString(Ci));
                xtw.WriteEndElement();

                // XML comments like this one are skipped on load, because the reader only acts on
                // Element nodes.
                xtw.WriteComment("Пара приборов");
                xtw.WriteStartElement("Pribors");
                xtw.WriteAttributeString("In", iCheckPribor.ToString(Ci));
                xtw.WriteEndElement();


                xtw.WriteComment("Данные генератора");
                xtw.WriteStartElement("Generator");
                xtw.WriteAttributeString("Rout_gen", iRout.ToString(Ci));
                xtw.WriteAttributeString("F1", dF1.ToString(Ci));
                xtw.WriteAttributeString("F2", dF2.ToString(Ci));
                xtw.WriteAttributeString("Fstep", dF.ToString(Ci));
                xtw.WriteAttributeString("U", dU.ToString(Ci));
                xtw.WriteEndElement();

                xtw.WriteComment("Данные измерителя");
                xtw.WriteStartElement("Izmeritel");
                xtw.WriteAttributeString("Rin_izm", iRin.ToString(Ci));
                // Read back on load through an int parse and then cast to byte.
                xtw.WriteAttributeString("Predel", iPredelU.ToString(Ci));
                xtw.WriteAttributeString("PredelUвч", iPredelUвч.ToString(Ci));
                xtw.WriteAttributeString("Tizm", iTizm.ToString(Ci));
                xtw.WriteEndElement();


                xtw.WriteComment("Данные для расчёта затухания");
                xtw.WriteStartElement("Zatuh");
                xtw.WriteAttributeString("R1", dR1.ToString(Ci));
                xtw.WriteAttributeString("R2", dR2.ToString(Ci));
                xtw.WriteEndElement();

                // Closes Parametrs, so Data_Graph_RZ becomes its sibling directly under the root.
                xtw.WriteEndElement(); // Parameters


                xtw.WriteComment("Данные графиков");
                // Always written, but it is empty when boLoadRestore is true or mm.ModelRZ is
                // missing.
                xtw.WriteStartElement("Data_Graph_RZ");

                if (boLoadRestore == false)
                {
                    if (mm != null && mm.ModelRZ != null)
                    {
                        try
                        {
                            if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                                xtw.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(Ci));
                            // The loader stops before clearing or reading any points when
                            // Count_Graph is missing or below 1.
                            if (MainTc != null && MainTc.Tables != null)
                                xtw.WriteAttributeString("Count_Graph", MainTc.Tables.Count.ToString(Ci));

                            xtw.WriteComment("Данные  графика");

                            // A single Data_Graph element holds the points of the first table.
                            xtw.WriteStartElement("Data_Graph");

                            if (MainTc != null && MainTc.Tables != null)
                            {
                                // Holds the table count, not the number of points; the loader only
                                // checks that it is at least 1 before reading Point elements.
                                xtw.WriteAttributeString("Count_Points", MainTc.Tables.Count.ToString(Ci));
                                if (MainTc.Tables.Count > 0)
                                {
                                    // Only Tables[0] is written, one Point element per
                                    // measurement, numbered from 0 in N.
                                    for (int i = 0; i < MainTc.Tables[0].Measures.Count; i++)
                                    {
                                        double dFr_ = MainTc.Tables[0].Measures[i].F;
                                        double dZ_ = MainTc.Tables[0].Measures[i].Z;
                                        double dR_ = MainTc.Tables[0].Measures[i].R;
                                        double dX_ = MainTc.Tables[0].Measures[i].X;
                                        double dFi_ = MainTc.Tables[0].Measures[i].FI;  // Фаза

                                        // Each point is written with no children, so it becomes an
                                        // empty element; the loader relies on this when it reads
                                        // the points.
                                        xtw.WriteStartElement("Point");
                                        xtw.WriteAttributeString("N", i.ToString(Ci));
                                        xtw.WriteAttributeString("F", dFr_.ToString(Ci));
                                        xtw.WriteAttributeString("Z ", dZ_.ToString(Ci));
                                        xtw.WriteAttributeString("R ", dR_.ToString(Ci));
                                        xtw.WriteAttributeString("Im ", dX_.ToString(Ci));
                                        xtw.WriteAttributeString("FI", dFi_.ToString(Ci));
                                        xtw.WriteEndElement();
                                    }
                                }
                            }
                            xtw.WriteEndElement();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                xtw.WriteEndElement();//"Data_Graph_RZ"

                xtw.WriteEndElement();//"RETOM-HF64"

                xtw.WriteEndDocument();
                xtw.Flush();
                xtw.Close();
            }
            catch (Exception ex)
            {
                // Any failure while writing is logged to the console and shown to the user, and
                // false is returned.
                Console.WriteLine("запись графика R, |Z|  " + ex.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести запись графика R, |Z| РетомВЧ64." + ex.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return boRet;
        }


        /// <summary>
        /// Streams through the file, one element at a time, and applies each element it knows by
        /// name. A field changes only when its attribute parses, so missing or bad attributes keep
        /// the current values. A null or empty name, or a file that does not exist, returns false
        /// without a message. With boLoadRestore true, only display settings and device parameters
        /// are applied. The driver-based range check runs at the end.
        /// </summary>
        public override bool LoadXmlFileGraph(string xmlfile)
        {
            if (string.IsNullOrEmpty(xmlfile))
            {
                return false;
            }
            if (!File.Exists(xmlfile))
            {
                return false;
            }
            bool boRet = true;

            string strTemp;
            try
            {
                double dTemp;
                int iTemp;
                bool boTemp = false;
                XmlTextReader xtr = new XmlTextReader(xmlfile);
                // With no resolver, DTDs and external entities referenced by the file are not
                // fetched.
                xtr.XmlResolver = null;

                // Read is called at the top of each pass. The inner point loops below also advance
                // this same reader, so they consume nodes that the outer loop then never sees.
                while (!xtr.EOF)
                {

                    xtr.Read();

                    if (xtr.NodeType == XmlNodeType.Element)
                    {
                        switch (xtr.Name)
                        {
                            // A missing SoftwareVersion gives null, which also differs from the
                            // running version and so also triggers the prompt.
                            case "Info":
                                strTemp = xtr.GetAttribute("SoftwareVersion");

                                if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() != strTemp)
                                {
                                    MessageBoxResult mb = proc_func_const.MessageBoxEx.Show("Версия файла графика R, |Z| не соответствует версии программы. Некоторые данные могут отражаться неверно. Продолжить загрузку файла?",
                             "Внимание", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes, 10000u, false);
                                    // Answering No closes the reader and returns false at once.
                                    // Elements placed before Info in the file have already been
                                    // applied; in files written by SaveXmlFileGraph, Info comes
                                    // first.
                                    if (mb == MessageBoxResult.No)
                                    {
                                        xtr.Close(); return false;
                                    }
                                }
                                break;

                            case "Parametrs":
                                {
                                    boTemp = false;
                                    if (Boolean.TryParse(xtr.GetAttribute("Type_Graph"), out boTemp) == true)
                                    {
                                        // Calls the checkbox handlers directly with null
                                        // arguments, so the display switches to match the loaded
                                        // flag.
                                        cbGraph_dB_V = boTemp;
                                        if (cbGraph_dB_V == true)
                                        {
                                            cb_dB_V_Checked(null, null);
                                        }
                                        else
                                        {
                                            cb_dB_V_Unchecked(null, null);
                                        }
                                    }
                                    boTemp = false;
                                    if (Boolean.TryParse(xtr.GetAttribute("Graph_Nalogenie"), out boTemp) == true)
                                    {
                                        cb3Graph = boTemp;
                                    }

                                    // In restore mode this break leaves only this case. The
                                    // Window_Graph_* elements are separate child elements read by
                                    // the outer loop, so they are still applied.
                                    if (boLoadRestore == true) break;

                                    int iTemp_ = 0;
                                    if (Int32.TryParse(xtr.GetAttribute("NumberRetomProv"), NumberStyles.Integer, Ci, out iTemp_) == true) NumberRetomProv = iTemp_;

                                    DateTime dt;
                                    // Parsed with Ci, the same culture DateTimeProv.ToString(Ci)
                                    // used when saving.
                                    if (DateTime.TryParse(xtr.GetAttribute("DateTimeProv"), Ci, DateTimeStyles.None, out dt) == true) DateTimeProv = dt;
                                }
                                break;
                            case "Window_Graph_MinX":
                                {
                                    // NumberStyles.Number with Ci; if the text does not parse,
                                    // dXmin keeps its current value. The same rule holds for the
                                    // other three limits.
                                    if (Double.TryParse(xtr.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp) == true) dXmin = dTemp;
                                    boTemp = false;
                                    if (Boolean.TryParse(xtr.GetAttribute("Used"), out boTemp) == true) cbXmin = boTemp;
                                }
                                break;
                            case "Window_Graph_MinY":
                                {
                                    if (Double.TryParse(xtr.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp) == true) dYmin = dTemp;
                                    boTemp = false;
                                    if (Boolean.TryParse(xtr.GetAttribute("Used"), out boTemp) == true) cbYmin = boTemp;
                                }
                                break;
                            case "Window_Graph_MaxX":
                                {
                                    if (Double.TryParse(xtr.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp) == true) dXmax = dTemp;
                                    boTemp = false;
                                    if (Boolean.TryParse(xtr.GetAttribute("Used"), out boTemp) == true) cbXmax = boTemp;
                                }
                                break;
                            case "Window_Graph_MaxY":
                                {
                                    if (Double.TryParse(xtr.GetAttribute("Value"), NumberStyles.Number, Ci, out dTemp) == true) dYmax = dTemp;
                                    boTemp = false;
                                    if (Boolean.TryParse(xtr.GetAttribute("Used"), out boTemp) == true) cbYmax = boTemp;
                                }
                                break;

                            case "Generator":
                                {
                                    // Each generator value is applied on its own, so one bad
                                    // attribute does not stop the others from loading.
                                    if (Int32.TryParse(xtr.GetAttribute("Rout_gen"), NumberStyles.Integer, Ci, out iTemp) == true) iRout = iTemp;
                                    if (Double.TryParse(xtr.GetAttribute("F1"), NumberStyles.Number, Ci, out dTemp) == true) dF1 = dTemp;
                                    if (Double.TryParse(xtr.GetAttribute("F2"), NumberStyles.Number, Ci, out dTemp) == true) dF2 = dTemp;
                                    if (Double.TryParse(xtr.GetAttribute("Fstep"), NumberStyles.Number, Ci, out dTemp) == true) dF = dTemp;
                                    if (Double.TryParse(xtr.GetAttribute("U"), NumberStyles.Number, Ci, out dTemp) == true) dU = dTemp;
                                }
                                break;

                            case "Izmeritel":
                                {
                                    if (Int32.TryParse(xtr.GetAttribute("Rin_izm"), NumberStyles.Integer, Ci, out iTemp) == true) iRin = iTemp;
                                    // The unchecked cast to byte wraps values above 255; for
                                    // example, 258 becomes 2. CheckPredel later lowers 3 to 2 when
                                    // the device lacks that range.
                                    if (Int32.TryParse(xtr.GetAttribute("Predel"), NumberStyles.Integer, Ci, out iTemp) == true) iPredelU = (byte)iTemp;
                                    if (Int32.TryParse(xtr.GetAttribute("PredelUвч"), NumberStyles.Integer, Ci, out iTemp) == true) iPredelUвч = (byte)iTemp;
                                    if (Int32.TryParse(xtr.GetAttribute("Tizm"), NumberStyles.Integer, Ci, out iTemp) == true) iTizm = iTemp;

                                }
                                break;

                            case "Zatuh":
                                {
                                    if (Double.TryParse(xtr.GetAttribute("R1"), NumberStyles.Number, Ci, out dTemp) == true) dR1 = dTemp;
                                    if (Double.TryParse(xtr.GetAttribute("R2"), NumberStyles.Number, Ci, out dTemp) == true) dR2 = dTemp;
                                }
                                break;

                            // Restores the horizontal marker and the measurement points. The whole
                            // case is skipped in restore mode.
                            case "Data_Graph_RZ":
                                {
                                    if (boLoadRestore == true) break;

                                    int iCountGraph = 0;
                                    if (Double.TryParse(xtr.GetAttribute("Marker_Horizontal_1"), NumberStyles.Number, Ci, out dTemp) == true)
                                    {
                                        if (mm != null && mm.ModelRZ != null)
                                        {
                                            if (mm.ModelRZ.Annotations != null && mm.ModelRZ.Annotations.Count > 0)
                                            {
                                                ((LineAnnotation)mm.ModelRZ.Annotations[0]).Y = dTemp;
                                                // The axis title is put into a custom numeric
                                                // format. For a title of dB, a Y of 12.5 gives the
                                                // label "12.50 dB".
                                                mm.ModelRZ.Annotations[0].Text = ((LineAnnotation)mm.ModelRZ.Annotations[0]).Y.ToString(String.Format("0.00 {0}", mm.ModelRZ.Axes[0].Title));

                                            }
                                        }
                                    }
                                    // Missing or below 1 stops here, so the points already on the
                                    // graph are kept rather than cleared.
                                    if (Int32.TryParse(xtr.GetAttribute("Count_Graph"), NumberStyles.Integer, Ci, out iTemp) == true) iCountGraph = iTemp;
                                    if (iCountGraph < 1) break;

                                    // Existing points are cleared only once the file has promised
                                    // at least one graph.
                                    ClearPointsAllGraphRZ();

                                    // Reads the children of Data_Graph_RZ. It stops at their
                                    // closing tag or at the first element not named Data_Graph,
                                    // and whitespace and comments are passed over.
                                    while (xtr.Read())
                                    {
                                        if (xtr.NodeType == XmlNodeType.EndElement) break;
                                        if (xtr.NodeType != XmlNodeType.Element) continue;
                                        if (xtr.Name != "Data_Graph") break;

                                        int iCountPoint = 0;

                                        Int32.TryParse(xtr.GetAttribute("N"), NumberStyles.Integer, Ci, out iTemp);


                                        // Without a model, the loop stops before any point is
                                        // read.
                                        if (mm == null || mm.ModelRZ == null) break;

                                        if (Int32.TryParse(xtr.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out iTemp) == true) iCountPoint = iTemp;
                                        // A Data_Graph with no usable count is passed over, and
                                        // the loop moves on to the next node.
                                        if (iCountPoint < 1) continue;


                                        // Points are empty elements with no closing tag of their
                                        // own, so the first EndElement seen here is the closing
                                        // tag of Data_Graph, which ends this loop.
                                        while (xtr.Read())
                                        {
                                            if (xtr.NodeType == XmlNodeType.EndElement) break;
                                            if (xtr.NodeType == XmlNodeType.Element)
                                            {
                                                if (xtr.Name != "Point") break;

                                                // A point missing F, Z, R or FI, or with a value
                                                // that does not parse, is skipped. Im is optional
                                                // and defaults to 0 when absent.
                                                if (proc.ReadDoubleTryParse(xtr, "F", out dTemp, NumberStyles.Number) == false) continue;

                                                double dF1 = dTemp;

                                                if (proc.ReadDoubleTryParse(xtr, "Z", out dTemp, NumberStyles.Number) == false) continue;
                                                double dZ1 = dTemp;


                                                if (proc.ReadDoubleTryParse(xtr, "R", out dTemp, NumberStyles.Number) == false) continue;
                                                double dR = dTemp;

                                                if (proc.ReadDoubleTryParse(xtr, "FI", out dTemp, NumberStyles.Number) == false) continue;
                                                double dFi = dTemp;

                                                double dX = 0;



                                                try
                                                {
                                                    if (proc.ReadDoubleTryParse(xtr, "Im", out dTemp, NumberStyles.Number) == true) dX = dTemp;
                                                }
                                                catch { }

                                                // Points go to Tables[0] only; with no tables, every
                                                // parsed point is discarded.
                                                if (MainTc.Tables.Count > 0)
                                                {
                                                    MainTc.Tables[0].Measures.Add(new Measurement(dF1, dZ1, dR, dX, dFi));
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            default: break;
                        }
                    }
                }
                xtr.Close();
                // Runs after the reader is closed. It can lower the just-loaded iPredelU or
                // iPredelUвч to ranges the connected device supports.
                CheckPredel();
            }
            catch (Exception ex)
            {
                // Malformed XML also lands here: the method logs the error, shows it to the user
                // and returns false, and any settings applied before the error stay in place.
                Console.WriteLine("загрузка графика R, X, |Z|  " + ex.ToString());
                boRet = false;
                MessageBox.Show("Не удалось произвести загрузку графика R, |Z| РетомВЧ64." + ex.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Hand); ;

            }

            return boRet;
        }

        /// <summary>
        /// Asks the driver's parameter object which ranges the device offers, then moves range
        /// indices it cannot serve to 2. With no driver, or with null parameters, both flags stay
        /// false, so an iPredelU of 3 becomes 2 and an iPredelUвч of 1 becomes 2.
        /// </summary>
        private void CheckPredel()
        {
            bool bo_ADC1_3Predel = false;
            bool bo_ADC2_2Predel_Uвч = false;

            if (drv != null)
            {
                RetomInformation ri = ((CDrvRetom)drv).GetRI();

                CDrvRetom crom = drv as CDrvRetom;

                RetomHF64_Parameters rr = crom._RetomHF64_Parameters_;
                if (rr != null)
                {
                    bo_ADC1_3Predel = rr.ChecADC1_3Predel(ri);  // три предела измерений для напряжения
                    // Its result is not stored; only the first and third checks decide the flags.
                    rr.ChecADC2_3Predel_Uнч(ri);
                    bo_ADC2_2Predel_Uвч = rr.ChecADC2_2Predel_Uвч(ri);  // два предела для UВЧ


                }
            }//if (drv 

            // The flags and indices are changed on the window's Dispatcher thread. Invoke waits
            // for this to finish, so callers see the updated values once CheckPredel returns.
            Dispatcher.Invoke(new System.Action(() =>
                {

                    boPredel = bo_ADC1_3Predel;
                    boPredelUвч = bo_ADC2_2Predel_Uвч;

                    if (boPredel == false)
                    {
                        if (iPredelU == 3) iPredelU = 2;
                    }

                    if (boPredelUвч == false)
                    {
                        if (iPredelUвч == 1) iPredelUвч = 2;
                    }
                }));
        }


        /// <summary>
        /// Shows and labels the two range buttons for the selected instrument, or hides and
        /// disables them. It then enables or locks the dB/V checkbox for the instrument pair and
        /// runs its checked handler. Values with no matching case leave the buttons as they were.
        /// </summary>
        private void SetTextForPredel(int iPredel, int iPribor)
        {
            switch (iPribor)
            {
                case (int)PRD_RETOMHF64_TYPE.PRD_HF64_U:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
                    LoPredel.Content ="  3 В  ";
                    HiPredel.Content =" 300 В "; 
                    break;
                case (int)PRD_RETOMHF64_TYPE.PRD_HF64_I:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
                    LoPredel.Content =" 100 мА ";
                    HiPredel.Content ="  1 А   ";
                    break;
                // For this case and the next, both range buttons are hidden and disabled; their
                // text is still set but is not visible.
                case (int)PRD_RETOMHF64_TYPE.PRD_HF64_UF: // UВЧ
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    HiPredel.Visibility =LoPredel.Visibility= Visibility.Collapsed;
                    LoPredel.Content =" 100 мА ";
                    HiPredel.Content ="  1 А   ";
                    break;

                case (int)PRD_RETOMHF64_TYPE.PRD_HF64_RIZM:
                    LoPredel.IsEnabled = HiPredel.IsEnabled = true;
                    HiPredel.Visibility = LoPredel.Visibility = Visibility.Visible;
                                        LoPredel.Content = "  1 В  ";
                                        HiPredel.Content = " 100 В ";
                    break;

                case (int)PRD_RETOMHF64_TYPE.PRD_HF64_UFD:  // ТОЛЬКО UВЧ
                    LoPredel.IsEnabled = HiPredel.IsEnabled = false;
                    HiPredel.Visibility = LoPredel.Visibility = Visibility.Collapsed;
                    LoPredel.Content = "  1 В  ";
                    HiPredel.Content = " 100 В ";
                    break;

                default: break;
            }
            // For these two pairs the dB/V choice is forced on and the checkbox locked; the other
            // listed pairs leave the current choice and let the user change it.
            switch (iCheckPribor)
            {
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_U_UВЧ:
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_UВЧ_UВЧСТ:
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_RIZM:
                    cb_dB_V.IsEnabled = true;
                    break;
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_U_I:
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_UВЧ_I:
                    cbGraph_dB_V = true;
                    cb_dB_V.IsEnabled = false;
                    break;
                default: break;
            }
            cb_dB_V_Checked(null, null);

            // The Rizm panel is visible only for the Rizm instrument.
            spRizm.Visibility = iPribor== (int)(int)PRD_RETOMHF64_TYPE.PRD_HF64_RIZM? Visibility.Visible: Visibility.Collapsed;
            // The range panel follows LoPredel's visibility, so it disappears together with the
            // hidden buttons.
            wpRZ_Predel.Visibility = LoPredel.Visibility;

        }
        /// <summary>
        /// Maps the checked radio button to iCheckPribor, checking them in this order. If none of
        /// the first four is checked, the Rizm pair is chosen.
        /// </summary>
        private void onIzmeritel(object sender, RoutedEventArgs e)
        {
            
            if (winRZ.rb_in_U_LF.IsChecked == true)  iCheckPribor = (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_U_UВЧ;
            else if(winRZ.rb_in_I_LF.IsChecked == true) iCheckPribor = (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_U_I;
            else if (winRZ.rb_in_I_HF.IsChecked == true) iCheckPribor = (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_UВЧ_I;
            else if (winRZ.rb_in_U_HF.IsChecked == true) iCheckPribor = (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_UВЧ_UВЧСТ;
            else iCheckPribor = (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_RIZM;
                SetTextForPredel(iPredelU,iCheckPribor);
        }
        /// <summary>
        /// The reverse of onIzmeritel: it checks the single radio button that matches iCheckPribor
        /// and then refreshes the range controls.
        /// </summary>
        private void onSetIzmeritel()
        {
            // All five are cleared first, so at most one stays checked; an unknown iCheckPribor
            // leaves all of them unchecked.
            winRZ.rb_in_izm1.IsChecked = winRZ.rb_in_I_HF.IsChecked=
                winRZ.rb_in_I_LF.IsChecked = winRZ.rb_in_U_HF.IsChecked=winRZ.rb_in_U_LF.IsChecked=false;
            switch (iCheckPribor)
            {
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_UВЧ_UВЧСТ:
                    winRZ.rb_in_U_HF.IsChecked = true;
                    break;
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_RIZM:
                    winRZ.rb_in_izm1.IsChecked = true;
                    break;
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_U_UВЧ:
                    winRZ.rb_in_U_LF.IsChecked = true;
                    break;
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_U_I:
                    winRZ.rb_in_I_LF.IsChecked = true;
                    break;
                case (int)CP_RETOMHF64_TYPE.CP_RETOMHF64_UВЧ_I:
                    winRZ.rb_in_I_HF.IsChecked = true;
                    break;
                default: break;
            }
            SetTextForPredel(iPredelU, iCheckPribor);
        }
        private void onGenerator(object sender, RoutedEventArgs e)
        {
        }

        private void SaveGraphToFilePicture_Click(object sender, RoutedEventArgs e)
        {
            // Returns null when no file is chosen, and in that case nothing is saved or opened.
            string s = proc.GetFilename((byte)E_PROG_TYPE.SETPICTURE_PROG, ".png files|*.png", "png", true);
            if (s != null)
            {
                oxypGraphRZ.SaveBitmap(s);
                proc.OpenContainingFolder(s);
            }
        }

        private void oxypGraphRZ_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Opens a table dialog for the current graph, but only while the window is visible, both
        /// run flags are false and there are points to show.
        /// </summary>
        private void onViewTable(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == false) return;
            if (boStart_Stop == true) return;
            if (boStartRZ == true) return;
            if (mm == null || mm.ModelRZ == null) return;
            if (mm.ModelRZ.Series == null) return;

            // Adds up the points of every series, each cast to LineSeries; a total of 0 shows a
            // note instead of an empty table.
            int iSum = mm.ModelRZ.Series.Select(t => (LineSeries)t).Sum(LS => LS.Points.Count);
            if (iSum == 0)
            {
                proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information,
                    MessageBoxResult.OK, 10000u, false);
                return;
            }
            // The temporary file path handed to the table dialog as PathXamlGraphFile.
            string strTmp = proc.CheckCreateTmpFile("rethf64.tmp", (byte)E_SAVE_PICTURE_PROG.MAIN_PROG,
                (byte)E_TYPEGRAPH.RZ_RETOMHF64_PROG);

            try
            {
                // If this export fails, the error is ignored and the dialog still opens.
                oxypGraphRZ.SaveXaml(strTmp);
            }
            catch (Exception) { }

            common_proc.wTableGraph wtg = new common_proc.wTableGraph()
            {
                GraphHeight = oxypGraphRZ.ActualHeight,
                GraphWidth = oxypGraphRZ.ActualWidth,
                TypeDG = (byte)E_TYPEGRAPH.RZ_RETOMHF64_PROG,

                PathXamlGraphFile = strTmp,

                pm_ = this.mm.ModelRZ,

                DateTimeProv = DateTimeProv,
                NumberRetomProv = NumberRetomProv
            };


            // A null tab from BindData_RZ_forTable means no dialog is shown.
            TabItem ti = BindData_RZ_forTable(wtg);
            if (ti != null)
            {
                wtg.AddTabItem(ti);
                wtg.ShowDialog();
            }
        }

        private void onPrintGraph(object sender, RoutedEventArgs e)
        {
            // Sends mm.ModelRZ to the printer with OxyPlot's XPS exporter, passing NaN for both
            // the width and the height.
            OxyPlot.Wpf.XpsExporter.Print(mm.ModelRZ, double.NaN, double.NaN);
        }
  
    }
}
