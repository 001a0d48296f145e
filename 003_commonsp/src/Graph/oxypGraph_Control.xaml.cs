/*
 * Code-behind for a WPF control that shows an OxyPlot chart; the chart's line series, axes and
 * horizontal line annotation are reached through the ViewModel_Graph held in mm. Manual axis
 * limits (four values, each with a "use" flag) are edited in a setup dialog, applied by
 * Set_AXES_MinMax and cleared by SetNaN_AXES and onAutoScale. The save and load handlers pick a
 * file through WinForms dialogs, remember it with proc.SetReesterData slot 2, and hand it to
 * SaveXmlFileGraph or LoadXmlFileGraph. Those two write or read the limits, the marker level and
 * the points of each series. Point helpers take 1-based graph numbers that map to Series[n-1], and
 * GetParam and _3dB analyse the points of one series.
 */
namespace common_sp.Graph
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using OxyPlot;

	using proc_func_const;

	using System.Reflection;
	using System.Xml;
	using System.Text;
	using Brushes = System.Windows.Media.Brushes;

	using System.Windows.Forms;
	using common_proc;


	/// <summary>
	///  Класс для работы с графиком
	/// </summary>
	public partial class oxypGraph_Control
	{
		/// <summary>
		/// Manual axis limits, 0..1 after construction; the X pair goes to Axes[1] and the Y pair
		/// to Axes[0], and each is applied only when its matching cb flag is true.
		/// </summary>
		public double dXmin { get; set; }
		public double dXmax { get; set; }
		public double dYmin { get; set; }
		public double dYmax { get; set; }
		/// <summary>
		/// Flags that decide which stored limit Set_AXES_MinMax applies; they are also saved and
		/// loaded with the XML graph file.
		/// </summary>
		public bool cbXmin { get; set; }
		public bool cbXmax { get; set; }
		public bool cbYmin { get; set; }
		public bool cbYmax { get; set; }

		/// <summary>
		/// These are only passed on, unchanged, to the table window in onViewTable; the MinValue
		/// initial values hold until a caller sets them.
		/// </summary>
		public int NumberRetomProv = Int32.MinValue;
		public DateTime DateTimeProv = DateTime.MinValue;

        /// <summary>
        /// strFilter_Graph is used as a String.Format pattern with the extension as its argument in
        /// both file dialogs.
        /// </summary>
        public string strFilter_Ext_Graph;
        public string strFilter_Graph;

		/// <summary>
		/// Created in the constructor and set as DataContext; every method reads series, axes and
		/// annotations through mm.Model.
		/// </summary>
		public ViewModel_Graph mm;
		
		/// <summary>
		/// Invariant culture keeps numbers in the XML file in one format, whatever the system
		/// locale, so a file written on one machine parses on another.
		/// </summary>
		readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;

		/// <summary>
		/// Класс для работы с графиком
		/// </summary>
		public oxypGraph_Control()
		{
            // Passed to proc.GetFilename when the chart is exported as a picture.
            ReesterTypeRecord = 3;

            strFilter_Ext_Graph = proc_func_const.proc.GetNameValue(4);
            strFilter_Graph = proc_func_const.proc.GetNameValue(5);

			dXmin = 0.0;
			dXmax = 1.0;
			dYmin = 0.0;
			dYmax = 1.0;

			// The XAML tree is built first, then the view model becomes DataContext so bindings
			// resolve against it.
			InitializeComponent();

			mm = new ViewModel_Graph();
			DataContext = mm;
		}


		/// <summary>
		/// Returns silently while the model is busy or has no series; the table opens only when the
		/// series hold at least one point between them, e.g. counts 0 and 5 pass, 0 and 0 show the
		/// message.
		/// </summary>
		private void onViewTable(object sender, RoutedEventArgs e)
		{
			if (mm == null || mm.Model == null || mm.Model.boBusy) return;

			if (mm.Model.Series == null)
				return;

			// если нет данных для таблицы 
			if (mm.Model.Series.Cast<OxyPlot.Series.LineSeries>().Select(LS => LS.Points.Count).Sum() == 0)
			{
                proc_func_const.MessageBoxEx.Show("Нет данных для таблицы", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 10000, false);
				return;
			}

            // Temporary file that receives the chart as XAML; the table window is given this path.
            string pathFile = proc_func_const.proc.CheckCreateTmpFile("rethf64.tmp", 0, 7);

			// сохраняем файл графика XAML, чтобы по нему строить графики в таблице 
			try
			{
				// A failed XAML save is ignored, and the table window still opens with the same
				// path.
				oxypGraph.SaveXaml(pathFile);
			}
			catch (Exception)
			{ 
			}
			// создаем таблицу
			// tableValues - параметры выбранных измерений
			wTableGraph wTG = new wTableGraph() { GraphHeight = oxypGraph.ActualHeight, GraphWidth = oxypGraph.ActualWidth, TypeDG = 7, PathXamlGraphFile = pathFile, DateTimeProv = this.DateTimeProv, NumberRetomProv = this.NumberRetomProv };
			
			// формат таблицы графика
			wTG.BindData(mm.Model, "0.000 NO", 0, 0);

			// открываем окно с таблицей
			wTG.ShowDialog();
		}

		private void onPrintGraph(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Copies the current limits and flags into the dialog and copies them back only when
		/// ShowDialog returns true; on cancel nothing changes. The axes themselves are not touched
		/// here, only the stored values.
		/// </summary>
		private void onSetup(object sender, System.Windows.RoutedEventArgs e)
		{
			Setup_Graph wnd = new Setup_Graph();

			wnd.dXmax = dXmax;
			wnd.dXmin = dXmin;
			wnd.dYmax = dYmax;
			wnd.dYmin = dYmin;

			wnd.cbXmax = cbXmax;
			wnd.cbXmin = cbXmin;
			wnd.cbYmax = cbYmax;
			wnd.cbYmin = cbYmin;

			if(wnd.ShowDialog() == true)
			{
				dXmax = wnd.dXmax;
				dXmin = wnd.dXmin;
				dYmax = wnd.dYmax;
				dYmin = wnd.dYmin;

				cbXmax = wnd.cbXmax;
				cbXmin = wnd.cbXmin;
				cbYmax = wnd.cbYmax;
				cbYmin = wnd.cbYmin;
				
			}
		}

		/// <summary>
		/// True only with at least two axes, because callers index Axes[0] and Axes[1] directly.
		/// </summary>
		public bool AssertAxes()
		{
			return( mm != null && mm.Model != null && mm.Model.Axes != null && mm.Model.Axes.Count > 1);
		}

		/// <summary>
		/// сброс AXES
		/// </summary>
		public void SetNaN_AXES(int i = 0)
		{
			// если нужно масштабировать для всех осей графика кроме времени ( Axes[1] )
			if (AssertAxes())
			{
				// The final assignments leave NaN in Maximum and Minimum, so the axis has no fixed
				// limit and follows the data again.
				mm.Model.Axes[0].Maximum = mm.Model.Axes[0].DataMaximum;
				mm.Model.Axes[0].Minimum = mm.Model.Axes[0].DataMinimum;
				mm.Model.Axes[0].Maximum = Double.NaN;
				mm.Model.Axes[0].Minimum = Double.NaN;

				// The third and fourth axes are reset only if the model has them.
				if (mm.Model.Axes.Count > 2)
				{
					mm.Model.Axes[2].Maximum = mm.Model.Axes[2].DataMaximum;
					mm.Model.Axes[2].Minimum = mm.Model.Axes[2].DataMinimum;
					mm.Model.Axes[2].Maximum = Double.NaN;
					mm.Model.Axes[2].Minimum = Double.NaN;
				}

                if (mm.Model.Axes.Count > 3)
				{
					mm.Model.Axes[3].Maximum = mm.Model.Axes[3].DataMaximum;
					mm.Model.Axes[3].Minimum = mm.Model.Axes[3].DataMinimum;
					mm.Model.Axes[3].Maximum = Double.NaN;
					mm.Model.Axes[3].Minimum = Double.NaN;
				}
				
				// сбросываем ось X
				mm.Model.Axes[1].Maximum = Double.NaN;
				mm.Model.Axes[1].Minimum = Double.NaN;
			}
		}

		/// <summary>
		/// установка минимума и максимума для осей
		/// </summary>
		public void Set_AXES_MinMax()
		{
			// Zoom and pan are reset first, then only the flagged limits are set; e.g. cbYmax true
			// with dYmax 5 gives Axes[0].Maximum = 5 and leaves the other limits as the reset left
			// them.
			oxypGraph.ResetAllAxes();

			// если нужно масштабировать для всех осей графика кроме времени ( Axes[1] )
			if (AssertAxes())
			{
				//сбрасываем графики согласно флагам
				if (cbYmax)
				{
					mm.Model.Axes[0].Maximum = dYmax;
				}
				if (cbYmin)
				{
					mm.Model.Axes[0].Minimum = dYmin;
				}
				if (cbXmax)
				{
					mm.Model.Axes[1].Maximum = dXmax;
				}
				if (cbXmin)
				{
					mm.Model.Axes[1].Minimum = dXmin;
				}
				
			}

			// Redraws after the limits change; onAutoScale passes false here instead.
			oxypGraph.RefreshPlot(true);
		}

		//авто масштабирование осей
		public void onAutoScale(object sender, RoutedEventArgs e)
		{
			// Clears the axis limits but keeps the stored dXmin…dYmax and flags, so a later
			// Set_AXES_MinMax applies them again.
			SetNaN_AXES();

			oxypGraph.ResetAllAxes();

			oxypGraph.RefreshPlot(false);
		}

		private void onClear(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// сохраняем графики в XML файл
		/// </summary>
		public void onSaveGraph(object sender, RoutedEventArgs e)
		{
			// Start folder is the user's Personal folder, replaced by the folder of the last path
			// stored in slot 2 when there is one.
			string strDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// Collapses doubled backslashes into single ones.
			strDir = strDir.Replace("\\\\", "\\");

			string _pathRead = (string)proc.GetReesterData(2, "");
            if (!String.IsNullOrEmpty(_pathRead))
            {
                string _dir = proc.GetDirectoryName(_pathRead);
                if (!String.IsNullOrEmpty(_dir))
                    strDir = _dir;
            }

            // Makes sure the start folder exists before the dialog opens there.
            proc_func_const.proc.CheckCreateDirectory(strDir);

			DateTime dt = DateTime.Now;
			int year = dt.Year;
			int month = dt.Month;
			int day = dt.Day;

			// The default name has no zero padding: day 5, month 3 gives
			// "RETOM_HF64_graph_5.3.<year>.<ext>".
			SaveFileDialog saveFileDialog = new SaveFileDialog
				                                {
					                                DefaultExt = strFilter_Ext_Graph,
					                                Filter = String.Format(strFilter_Graph, strFilter_Ext_Graph),
					                                FileName = "RETOM_HF64_graph_" + day + "." + month + "." + year + "." + strFilter_Ext_Graph,
					                                InitialDirectory = strDir
				                                };

			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				if (saveFileDialog.FileName != "")
				{
					// The path is stored before writing, so the next dialog starts there even if
					// the save then fails.
					proc.SetReesterData(2, saveFileDialog.FileName, "");
					SaveXmlFileGraph(saveFileDialog.FileName);
				}
			}
		}

        public byte ReesterTypeRecord { get; set; }

        /// <summary>
        /// A null result from proc.GetFilename means no file was chosen, and nothing is saved or
        /// opened.
        /// </summary>
        private void onSaveGraphToPic(object sender, RoutedEventArgs e)
        {
            string strFile = proc_func_const.proc.GetFilename(this.ReesterTypeRecord, ".png files|*.png", "png", true);
            if (strFile != null)
            {
                oxypGraph.SaveBitmap(strFile, 0, 0);
                proc_func_const.proc.OpenContainingFolder(strFile);
            }
        }
		/// <summary>
		/// загружаем графики из XML файла
		/// </summary>
		public void onLoadGraph(object sender, RoutedEventArgs e)
		{
			// Folder and file name default to Personal and "RETOM_HF64_graph.<ext>", and each is
			// replaced by its part of the last stored path when that part is not empty.
			string strDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			strDir = strDir.Replace("\\\\", "\\");

            string _strFileName = "RETOM_HF64_graph." + strFilter_Ext_Graph;

            string _pathRead = (string)proc.GetReesterData(2, "");
            if (!String.IsNullOrEmpty(_pathRead))
            {
                string _name = proc.GetFileName(_pathRead);
                if (!String.IsNullOrEmpty(_name))
                    _strFileName = _name;
                string _dir = proc.GetDirectoryName(_pathRead);
                if (!String.IsNullOrEmpty(_dir))
                    strDir = _dir;
            }

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
			openFileDialog1.DefaultExt = strFilter_Ext_Graph;
            openFileDialog1.Filter = String.Format(strFilter_Graph, strFilter_Ext_Graph);
            openFileDialog1.FileName = _strFileName;

			openFileDialog1.InitialDirectory = strDir;

			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				if (openFileDialog1.FileName != "")
				{
					// Stored before loading, as in onSaveGraph.
					proc.SetReesterData(2, openFileDialog1.FileName, "");
					LoadXmlFileGraph(openFileDialog1.FileName);
				}
			}
		}

		/// <summary>
		/// Сохраняем графики XML в файл
		/// </summary>
		public bool SaveXmlFileGraph(object ob)
		{
			// Takes either a path string, which opens a new UTF-8 indented writer, or an
			// XmlTextWriter; other value types return false. Returns true unless series data or
			// the write itself fails.
			bool bo = false;

			if (ob != null)
			{
                XmlTextWriter xw = null;
				string _s = String.Empty;

				switch (Type.GetTypeCode(ob.GetType()))
				{
					case TypeCode.Object:
                        // Any non-string object is cast to XmlTextWriter. A writer passed in stays owned by the
                        // caller: it gets only the root element, no document start or end, no Info, and is not closed.
                        xw = (XmlTextWriter)ob;
						break;
					case TypeCode.String:
						_s = (string)ob;
						xw = new XmlTextWriter(_s, Encoding.UTF8)
							 {
								 Formatting = Formatting.Indented
							 };
						break;
                    default:
                        return false;
				}

				if (xw == null)
				{
					return false;
				}

				try
				{
					// Set to true up front; each catch sets it back to false.
					bo = true;
					// Only a file opened here gets the XML declaration, the Info element and the
					// closing WriteEndDocument; _s stays empty for a writer passed in.
					if (_s != String.Empty) xw.WriteStartDocument();
					xw.WriteStartElement("RETOM-HF64");
					// если записываем в файл, то пишем дату и версию
					if (_s != String.Empty)
					{
						xw.WriteStartElement("Info");
						// дата записи
						xw.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
						// версия
						xw.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
						xw.WriteEndElement();
					}

					// Four limit elements, each with Value and Used; bool.ToString gives
					// "True"/"False", which Boolean.TryParse accepts again on load.
					xw.WriteStartElement("Parametrs");
					xw.WriteStartElement("Window_Graph_MinX");
					xw.WriteAttributeString("Value", dXmin.ToString(Ci));
					xw.WriteAttributeString("Used", cbXmin.ToString(Ci));
					xw.WriteEndElement();
					xw.WriteStartElement("Window_Graph_MinY");
					xw.WriteAttributeString("Value", dYmin.ToString(Ci));
					xw.WriteAttributeString("Used", cbYmin.ToString(Ci));
					xw.WriteEndElement();
					xw.WriteStartElement("Window_Graph_MaxX");
					xw.WriteAttributeString("Value", dXmax.ToString(Ci));
					xw.WriteAttributeString("Used", cbXmax.ToString(Ci));
					xw.WriteEndElement();
					xw.WriteStartElement("Window_Graph_MaxY");
					xw.WriteAttributeString("Value", dYmax.ToString(Ci));
					xw.WriteAttributeString("Used", cbYmax.ToString(Ci));
					xw.WriteEndElement();
					xw.WriteEndElement();

					xw.WriteComment("Данные графиков");
					// The outer Data_Graph gets its attributes before any child is written,
					// because XmlTextWriter cannot add attributes after content.
					xw.WriteStartElement("Data_Graph");
                    if (mm != null && mm.Model != null && mm.Model.Series != null && mm.Model.Series.Count > 0)
					{
						try
						{
							if (mm.Model.Annotations != null && mm.Model.Annotations.Count > 0)
							{
								// Only the first annotation is saved, as the Y level of a
								// LineAnnotation.
								xw.WriteAttributeString("Marker_Horizontal_1", ((LineAnnotation) mm.Model.Annotations[0]).Y.ToString(Ci));
							}
							xw.WriteAttributeString("Count_Graph", mm.Model.Series.Count.ToString(Ci));
							for (int k = 0; k < mm.Model.Series.Count; k++)
							{
								xw.WriteComment("Данные " + k.ToString(Ci) + " графика");
								xw.WriteStartElement("Data_Graph");
                                OxyPlot.Series.LineSeries _ls = (OxyPlot.Series.LineSeries)mm.Model.Series[k];
								xw.WriteAttributeString("N", k.ToString(Ci));
								xw.WriteAttributeString("Count_Points", _ls.Points.Count.ToString(Ci));
								xw.WriteAttributeString("Title", _ls.Title);
								// Points are written only when the model has two or more axes;
								// Count_Points still holds the full count.
								if (_ls.Points.Count > 0 && mm.Model.Axes.Count > 1)
								{
									for (int i = 0; i < _ls.Points.Count; i++)
									{
										xw.WriteStartElement("Point");
										xw.WriteAttributeString("GR", k.ToString(Ci));
										xw.WriteAttributeString("N", i.ToString(Ci));
										xw.WriteAttributeString("X", _ls.Points[i].X.ToString(Ci));
										double _y = _ls.Points[i].Y;
										xw.WriteAttributeString("Y", _y.ToString(Ci));
										xw.WriteEndElement();
									}
								}
								xw.WriteEndElement();
							}
						}
						catch(Exception)
						{
							// A failure inside the series data marks the result false, but the end
							// elements below are still written, so the document stays closed.
							bo = false;
						}
					}
					// Closes the outer Data_Graph, then the root element.
					xw.WriteEndElement();
					xw.WriteEndElement();

					if (_s != String.Empty) xw.WriteEndDocument();
					// Flushed in both modes, but closed only in file mode; a writer passed in
					// stays open for its caller.
					xw.Flush();
					if(_s != String.Empty)
					xw.Close();
				}
				catch (Exception err)
				{
					// Logs to the console, then shows the error to the user; the result is false.
					Console.WriteLine("запись графика " + err.ToString());
					bo = false;
					System.Windows.MessageBox.Show("Не удалось произвести запись графика  РетомВЧ64." + err.ToString(), "Ошибка записи", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			return bo;
		}

		/// <summary>
		/// Загружаем графики из XML файла
		/// </summary>
		public bool LoadXmlFileGraph(object ob)
		{
			// Takes a path string or an XmlTextReader; for a path the reader gets a null
			// XmlResolver. Unlike saving, a reader passed in is also closed at the end.
			bool bo = false;

			if (ob != null)
			{
				XmlTextReader xr = null;
				string _s = String.Empty;

				switch (Type.GetTypeCode(ob.GetType()))
				{
					case TypeCode.Object:
						xr = (XmlTextReader)ob;
						break;
					case TypeCode.String:
						xr = new XmlTextReader((string)ob) { XmlResolver = null };
						break;
					default:
						return false;
				}

				if (xr == null)
				{
					return false;
				}

				try
				{
					bo = true;
					double _d;
					int _n;
					bool boo = false;
					
					// Elements are matched by name wherever they occur; the root, Info and any
					// unknown elements are skipped.
					while (!xr.EOF)
					{
						xr.Read();

						if (xr.NodeType == XmlNodeType.Element)
						{
							switch (xr.Name)
							{
								case "Window_Graph_MinX":
									// A Value that fails to parse leaves the old limit, and a Used
									// that fails to parse leaves the old flag; the same holds for
									// all four limit elements.
									if (Double.TryParse(xr.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out _d))
									{
										dXmin = _d;
									}
									boo = false;
									if (Boolean.TryParse(xr.GetAttribute("Used"), out boo))
									{
										cbXmin = boo;
									}
									break;
								case "Window_Graph_MinY":
									if (Double.TryParse(xr.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out _d))
									{
										dYmin = _d;
									}
									boo = false;
									if (Boolean.TryParse(xr.GetAttribute("Used"), out boo))
									{
										cbYmin = boo;
									}
									break;
								case "Window_Graph_MaxX":
									if (Double.TryParse(xr.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out _d))
									{
										dXmax = _d;
									}
									boo = false;
									if (Boolean.TryParse(xr.GetAttribute("Used"), out boo))
									{
										cbXmax = boo;
									}
									break;
								case "Window_Graph_MaxY":
									if (Double.TryParse(xr.GetAttribute("Value"), System.Globalization.NumberStyles.Number, Ci, out _d))
									{
										dYmax = _d;
									}
									boo = false;
									if (Boolean.TryParse(xr.GetAttribute("Used"), out boo))
									{
										cbYmax = boo;
									}
									break;
								// The outer Data_Graph: the marker sets the first annotation's Y
								// and its label, e.g. 3.14159 with axis title dB shows "3.14 dB".
								case "Data_Graph":
									int _kgr = 0;
									if (Double.TryParse(xr.GetAttribute("Marker_Horizontal_1"), System.Globalization.NumberStyles.Number, Ci, out _d))
									{
										if (mm != null && mm.Model != null && mm.Model.Annotations != null && mm.Model.Annotations.Count > 0)
										{
											((LineAnnotation) mm.Model.Annotations[0]).Y = _d;
											mm.Model.Annotations[0].Text = ((LineAnnotation) mm.Model.Annotations[0]).Y.ToString(String.Format("0.00 {0}", mm.Model.Axes[0].Title));
										}
									}
									if (Int32.TryParse(xr.GetAttribute("Count_Graph"), System.Globalization.NumberStyles.Integer, Ci, out _n))
									{
										_kgr = _n;
									}
									// Count_Graph only gates entry; the loop reads nested series
									// until an end element or an element with another name, not
									// Count_Graph times.
									if (_kgr > 0)
									{
										while (xr.Read())
										{
											if (xr.NodeType == XmlNodeType.EndElement)
											{
												break;
											}
											else if (xr.NodeType == XmlNodeType.Element)
											{
												if (xr.Name != "Data_Graph")
												{
													break;
												}

												int _igr = 0;
												int _kp = 0;

												if (Int32.TryParse(xr.GetAttribute("N"), System.Globalization.NumberStyles.Integer, Ci, out _n))
												{
													_igr = _n;
												}
												// Series are never created here: an N outside the
												// model's series stops reading further series.
												if (mm == null || mm.Model == null || mm.Model.Series == null || mm.Model.Series.Count <= _igr)
												{
													break;
												}
                                                OxyPlot.Series.LineSeries _ls = (OxyPlot.Series.LineSeries)mm.Model.Series[_igr];

                                                // The title is replaced and the old points removed,
                                                // so loading replaces data instead of appending it.
                                                _ls.Title = xr.GetAttribute("Title") ?? String.Empty;

                                                _ls.Points.Clear();

												if (Int32.TryParse(xr.GetAttribute("Count_Points"), System.Globalization.NumberStyles.Integer, Ci, out _n))
												{
													_kp = _n;
												}
												// A series with a Count_Points below 1 stays empty,
												// and reading moves on to the next element.
												if (_kp < 1)
												{
													continue;
												}
												// Points are read until an end element or a
												// non-Point element; a point is added only when both
												// X and Y parse.
												while (xr.Read())
												{
													if (xr.NodeType == XmlNodeType.EndElement)
													{
														break;
													}
													else if (xr.NodeType == XmlNodeType.Element)
													{
														if (xr.Name != "Point")
														{
															break;
														}
                                                        if (proc.ReadDoubleTryParse(xr, "X", out _d, System.Globalization.NumberStyles.Number))
														{
															double _x = _d;
                                                            if (proc.ReadDoubleTryParse(xr, "Y", out _d, System.Globalization.NumberStyles.Number))
															{
																double _y = _d;
																// _igr is 0-based and AddPointToGraph expects
																// 1-based, hence +1.
																AddPointToGraph(_igr + 1, _x, _y);
															}
														}
													}
												}
											}
										}
									}
									break;
							}
						}
					}
					// Closes the reader after the end is reached, whether it was opened here or
					// passed in.
					xr.Close();
				}
				catch (Exception err)
				{
					// A read or parse failure is logged and shown, and the result is false.
					Console.WriteLine("загрузка графика  " + err.ToString());
					bo = false;
					System.Windows.MessageBox.Show("Не удалось произвести загрузку графика РетомВЧ64." + err.ToString(), "Ошибка чтения или отсутствует файл", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			return bo;
		}

		/// <summary>
		/// Проверка содержания данных для графика iSeries
		/// </summary>
		public bool AssertGraph(int iSeries)
		{
			// Takes a 0-based index; false when there is no model, the index is out of range, or
			// the slot is null.
			return (AssertGraphSeries() && iSeries >= 0 && mm.Model.Series.Count > iSeries && mm.Model.Series[iSeries] != null);
		}

		public bool AssertGraphSeries()
		{
			return (mm != null && mm.Model != null && mm.Model.Series != null);
		}

		/// <summary>
		/// Добавление точки к графику iNumGraph
		/// </summary>
		public int AddPointToGraph(int iNumGraph, double F, double A)
		{
			// 1-based: graph 1 is Series[0]. Returns 0 when the point is added and -1 when that
			// series does not exist.
			if (AssertGraph(iNumGraph - 1))
			{
                ((OxyPlot.Series.LineSeries)mm.Model.Series[iNumGraph - 1]).Points.Add(new OxyPlot.DataPoint(F, A));
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Добавление точки к графику iNumGraph
		/// </summary>
		public int _InsertPointToGraph(int iNumGraph, double F, double A)
		{
			// Places the point at list position 1, right after the first existing point, whatever
			// its X.
			if (AssertGraph(iNumGraph - 1))
			{
                ((OxyPlot.Series.LineSeries)mm.Model.Series[iNumGraph - 1]).Points.Insert(1, new OxyPlot.DataPoint(F, A)); 
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Добавление точки к графику iNumGraph по возрастанию Х
		/// </summary>
		public int InsertPointToGraph(int iNumGraph, double F, double A, double deltaF = 10.0)
		{
			// Keeps X ascending: a point within deltaF of an existing X replaces it, otherwise it
			// goes before the first larger X. With X 100, 200, 300 and deltaF 10, F=205 replaces
			// 200, F=150 goes between 100 and 200, and F=400 is appended.
			if (AssertGraph(iNumGraph - 1))
			{
				try
				{
					IList<DataPoint> _pp = ((OxyPlot.Series.LineSeries)mm.Model.Series[iNumGraph - 1]).Points;

					if (_pp.Count == 0)
					{
						((OxyPlot.Series.LineSeries)mm.Model.Series[iNumGraph - 1]).Points.Add(new OxyPlot.DataPoint(F, A));
					}
					else
					{
						bool bo = false;
						for (int i = 0; i < _pp.Count; i++)
						{
							DataPoint _X = _pp[i];

							if (Math.Abs(_X.X - F) < deltaF)
							{
								_pp.RemoveAt(i);
								_pp.Insert(i, new DataPoint(F, A));
								bo = true;
								break;
							}
							if (F < _X.X)
							{
								_pp.Insert(i, new DataPoint(F, A));
								bo = true;
								break;
							}
						}
						if (!bo)
						{
							((OxyPlot.Series.LineSeries) mm.Model.Series[iNumGraph - 1]).Points.Add(new OxyPlot.DataPoint(F, A));
						}
					}
					return 0;
				}
				catch (Exception)
				{
				}
			}
			// -1 both for a missing series and for an exception during insertion.
			return -1;
		}

		/// <summary>
		/// Очищаем все графики от точек
		/// </summary>
		public int ClearPointsAllGraph()
		{
			// Walks 0-based indices and passes i+1 to the 1-based ClearPointsGraph; returns 0 even
			// when there is no model.
			if (mm != null && mm.Model != null && mm.Model.Series != null)
			{
				for (int i = 0; i < mm.Model.Series.Count; i++)
				{
					ClearPointsGraph(i + 1);
				}
			}
			return 0;
		}

		/// <summary>
		/// Очищаем график от точек на iNumGraph
		/// </summary>
		public int ClearPointsGraph(int iNumGraph)
		{
			if (AssertGraph(iNumGraph - 1))
			{
				((OxyPlot.Series.LineSeries)mm.Model.Series[iNumGraph - 1]).Points.Clear();
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// Расчет результатов анализа графика на уровне Uroven (чаще всего -3 или -6,34 дБ)
		/// </summary>
		public void GetParam(int iNumGraph, double Uroven, out double Fн, out double Fв, out double dF, bool boHi = true, double dFc = -1.0)
		{
			// double.MinValue marks "not found"; dF is set only when both edges are found.
			Fн = double.MinValue;
			Fв = double.MinValue;
			dF = double.MinValue;

			if (AssertGraph(iNumGraph - 1))
			{
                if (mm != null && mm.Model != null && mm.Model.Series != null && mm.Model.Series.Count > 0)
				{
					try
					{
                        OxyPlot.Series.LineSeries _ls = (OxyPlot.Series.LineSeries)mm.Model.Series[iNumGraph - 1];
                        if (_ls.Points.Count > 0 && mm.Model.Axes.Count > 1)
						{
							double YYD = Double.MinValue;
							double Fmin = Double.MinValue;

							// Forward scan: stops at the first point after the first that reaches
							// the level (>= with boHi, <= without) and interpolates against the
							// previous point. Previous (100, -10), current (200, -2), level -3
							// give 200 + (-1)(-100)/(-8) = 187.5.
							for (int i = 0; i < _ls.Points.Count; i++)
							{
								double XX = _ls.Points[i].X;
								double YY = _ls.Points[i].Y;

								if (i == 0)
								{
									YYD = YY;
									Fmin = XX;
								}
								else
								{
									// A positive dFc limits this scan to X ≤ dFc and the backward
									// scan to X > dFc, so Fн is looked for below dFc and Fв above
									// it; the default -1 turns this off.
									if ((dFc > 0.0) && XX > dFc)
									{
										break;
									}

									if (boHi)
									{
                                        if (YY >= Uroven)
										{
											Fн = XX + (Uroven - YY) * (Fmin - XX) / (YYD - YY);

											break;
										}
									}
									else
									{
										if (YY <= Uroven)
										{
											Fн = XX + (Uroven - YY) * (Fmin - XX) / (YYD - YY);

											break;
										}
									}

                                    YYD = YY;
									Fmin = XX;
								}
							}

							YYD = Double.MinValue;
							Fmin = Double.MinValue;

							// Backward scan from the last point, with the same interpolation
							// against the point after it.
							for (int i = _ls.Points.Count - 1; i >= 0; i--)
							{
								double XX = _ls.Points[i].X;
								double YY = _ls.Points[i].Y;

								if (i == _ls.Points.Count - 1)
								{
									YYD = YY;
									Fmin = XX;
								}
								else
								{
									if ((dFc > 0.0) && XX <= dFc)
									{
										break;
									}

									if (boHi)
									{
                                        if (YY >= Uroven)
										{
											Fв = XX + (Uroven - YY) * (Fmin - XX) / (YYD - YY);

											break;
										}
									}
									else
									{
										if (YY <= Uroven)
										{
											Fв = XX + (Uroven - YY) * (Fmin - XX) / (YYD - YY);

											break;
										}
									}
                                    YYD = YY;

									Fmin = XX;
								}
							}

							// Half of MinValue is the cut-off for the sentinel, so any real edge
							// value passes.
							if (Fн > Double.MinValue / 2 && Fв > Double.MinValue / 2)
							{
								dF = Math.Abs(Fв - Fн);
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// определение dB графика iNumGraph
		/// </summary>
		public double _3dB(int iNumGraph = 1, bool bo3db = true, bool Graph_dB = false)
		{
			// Finds the largest and smallest Y of the series, puts the derived level on the first
			// annotation, and returns it.
			double dbmax;
			double dbmin;

			if (AssertGraph(iNumGraph - 1))
			{
				if (mm != null && mm.Model != null && mm.Model.Series != null && mm.Model.Series.Count > 0)
				{
					try
					{
						dbmax = dbmin = 0.0;

                        OxyPlot.Series.LineSeries _ls = (OxyPlot.Series.LineSeries)mm.Model.Series[iNumGraph - 1];
                        if (_ls.Points.Count > 0 && mm.Model.Axes.Count > 1)
						{
							dbmax = dbmin = _ls.Points[0].Y;

							for (int i = 1; i < _ls.Points.Count; i++)
							{
								if (_ls.Points[i].Y >= dbmax)
								{
									dbmax = _ls.Points[i].Y;
								}

								if (_ls.Points[i].Y <= dbmin)
								{
									dbmin = _ls.Points[i].Y;
								}
							}

							double tt = 0.0;

							// bo3db takes the level from the maximum: dB data subtract 3, linear
							// data multiply by 1/√2, so max 2.0 gives about 1.414. Otherwise it
							// uses the minimum plus 3 dB or times √2.
							if (bo3db)
							{
                                tt = Graph_dB ? dbmax - 3.0 : dbmax * 0.7071067811865476;
							}
							else
							{
                                tt = Graph_dB ? dbmin + 3.0 : dbmin * 1.4142135623730951;
							}

							((LineAnnotation)mm.Model.Annotations[0]).Y = tt;
							mm.Model.Annotations[0].Text = ((LineAnnotation)mm.Model.Annotations[0]).Y.ToString(String.Format("0.00 {0}", mm.Model.Axes[0].Title));

							return tt;
						}
					}
					catch (Exception)
					{
						return double.MinValue;
					}
				}
			}
			// Also returned when the series has no points or the model has fewer than two axes.
			return double.MinValue;
		}

		/// <summary>
		/// графиков
		/// </summary>
        public OxyPlot.Series.Series GetSeries(int i)
		{
			// 0-based index; null when AssertGraph fails.
			if (AssertGraph(i))
			{
				return mm.Model.Series[i];
			}
			return null;
		}

		public int GetSeriesCount()
		{
			// -1 when there is no model or series list, which is different from a model with zero
			// series.
			if (AssertGraphSeries())
			{
				return mm.Model.Series.Count;
			}
			return -1;
		}

		/// <summary>
		/// GRAPH
		/// </summary>
		private void onMouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void onMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		private void onLoaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
