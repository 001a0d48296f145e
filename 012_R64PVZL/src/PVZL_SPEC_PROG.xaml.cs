/*
 * Hosts the list of checks and a browser pane that shows an HTML report page for the selected
 * check, with results from the shared Data object. A selection change maps the list index to a
 * check number and loads "<number>.html" from the PVZL folder, falling back to PVZL.html. A double
 * click or the start button opens the matching modal check dialog. The dialog gets Data, and when
 * it returns a result it hands back new Data. Data is then saved to LAST.PVZL and the page is
 * reloaded. Messages go through a static mediator that all instances share.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using common_sp;
using proc_func_const;

namespace R64_PVZL
{
  /// <summary>
  /// Логика взаимодействия для PVZL.xaml
  /// </summary>
  public partial class PVZL_SPEC_PROG : UserControl
  {
    /// <summary>
    /// Holds the results of all checks; it is passed into each check dialog and rendered into the
    /// HTML pages.
    /// </summary>
    public PVZL_Param_and_Result Data;
    public object drv;
    /// <summary>
    /// Static, so a call to SetMediator on any instance replaces the mediator for every instance
    /// and for the check dialogs created afterwards.
    /// </summary>
    public static GroupMediator mediator;
    /// <summary>
    /// Ends with a backslash, so file names such as "PVZL.html" or "20.html" are appended directly
    /// without a separator.
    /// </summary>
    public string stPathStartApp = AppDomain.CurrentDomain.BaseDirectory + "PVZL\\";

    public PVZL_SPEC_PROG()
    {
      // When the program was not started in PVZLSPEC mode, the constructor returns before
      // InitializeComponent, so the control has no loaded content and Data stays null.
      if (proc.iTypeStartProg != (int)TypeStartProg.PVZLSPEC)
        return;
      
      InitializeComponent();
      // Shows PVZL.html at startup only if it exists; any error is ignored, so Data is still
      // created below.
      try
      {
        string stPath = string.Format("{0}PVZL.html", stPathStartApp);
        if (!string.IsNullOrEmpty(stPath) && File.Exists(stPath))
        {
          wb.Source = new Uri(stPath);
        }
      }
      catch (Exception)
      {
      }
      Data = new PVZL_Param_and_Result();
    }

    public PVZL_SPEC_PROG(GroupMediator Mediator)
      : this()
    {
      if (proc.iTypeStartProg != (int)TypeStartProg.PVZLSPEC)
        return;

      SetMediator(Mediator);
    }

    public void SetMediator(GroupMediator Mediator)
    {
      mediator = Mediator;
    }


    private void lb_Список_проверок_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Rejects a selection that has no check number (GetNumberProwerka returns -1). For example,
    /// check number 20 leads to "&lt;base&gt;PVZL\20.html", which is passed through PrepareData to
    /// fill in results. A missing file or no selection falls back to PVZL.html. The sender and
    /// event args are not used, which is why UpdateAndShowWinProtocol can call this with nulls.
    /// </summary>
    private void lb_Список_проверок_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!IsEnabled)
        return;

      string stPath = string.Empty;
      try
      {
        if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0 && GetNumberProwerka(lb_Список_проверок.SelectedIndex) >= 0)
        {
          int j = GetNumberProwerka(lb_Список_проверок.SelectedIndex);
          string sf = string.Format("{0}{1}.html", stPathStartApp, j);
          if (!string.IsNullOrEmpty(sf) && File.Exists(sf))
          {
            stPath = PrepareData(sf);
          }
          else
          {
            stPath = string.Format("{0}PVZL.html", stPathStartApp);
          }
        }
        else
        {
          stPath = string.Format("{0}PVZL.html", stPathStartApp);
        }
        // Navigates only when the chosen file exists, so a missing PVZL.html leaves the current
        // page unchanged. Exceptions are swallowed.
        if (!string.IsNullOrEmpty(stPath) && File.Exists(stPath))
        {
          Uri wburi = new Uri(stPath);
          wb.Navigate(wburi);
        }
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Returns the path that proc_sp.PrepareDataHTML gives back. If that throws, it returns the
    /// original template path, so the page without data is shown.
    /// </summary>
    private string PrepareData(string path, bool boMakeFull = false)
    {
      try
      {
        return proc_sp.PrepareDataHTML(path, stPathStartApp, Data, boMakeFull);
      }
      catch (Exception)
      {
        return path;
      }
    }
    /// <summary>
    /// Copies html.css and 1.png into %temp%\dynamics\retomhf64\temp\ and writes a copy of the
    /// template there, line by line in code page 1251, with every "&lt;%...%&gt;" marker replaced.
    /// It returns the new file's path, or the original path on any failure.
    /// </summary>
    private string PrepareData2(string path)
    {
      try
      {
        string stStyleSheat = stPathStartApp + "html.css";
        string st1png = stPathStartApp + "1.png";
        string stDir = Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";
        proc.CheckCreateDirectory(stDir);
        if (stDir != null)
        {
          string stStyleSheatPath = Path.Combine(stDir, "html.css");
          string stStylePngPath = Path.Combine(stDir, "1.png");
          proc.FileCopy(stStyleSheat, stStyleSheatPath, true);
          proc.FileCopy(st1png, stStylePngPath, true);

          if (File.Exists(path))
          {
            string stPathOut = Path.GetFileName(path);
            if (stPathOut != null)
            {
              string stPath = Path.Combine(stDir, stPathOut);
              // The writer below opens the file in append mode, so the old copy must be deleted
              // first or the new page would be added after the previous one.
              proc.FileDelete(stPath, true);

              StreamReader sr = null;
              StreamWriter sw = null;
              bool boSuccessWork = false;
              try
              {
                sr = new StreamReader(path, Encoding.GetEncoding(1251));
                sw = new StreamWriter(stPath, true, Encoding.GetEncoding(1251));
                string stLine;
                while ((stLine = sr.ReadLine()) != null)
                {
                  // Marker layout: "<%", an optional letter G, P or D, then "N-M" or "N-M_format",
                  // then "%>". N is the check number, M is a 1-based index into that check's
                  // graphs or parameters, and format is a .NET numeric format string.
                  int iSDnP = stLine.IndexOf("<%");
                  while (iSDnP != -1)
                  {
                    string stFirstPart = string.Empty;
                    string stSecondPart = string.Empty;
                    if (stLine.Length >= iSDnP)
                      stFirstPart = stLine.Substring(0, iSDnP);

                    // Only G, P and D shift the start by one extra character. Any other character,
                    // such as a digit, is treated as the start of N and ends in the default branch
                    // below, giving an empty replacement.
                    Char simb = char.ToUpper(stLine[iSDnP + 2]);
                    if (simb == 'G')
                      iSDnP++;
                    else if (simb == 'P')
                      iSDnP++;
                    else if (simb == 'D')
                      iSDnP++;

                    iSDnP = iSDnP + 2;

                    // Searched from the start of the line. Markers handled earlier on the same
                    // line have already been removed, so this finds the end of the current marker.
                    int iSDkP = stLine.IndexOf("%>");
                    if (iSDkP != -1)
                    {
                      // Unused substring; the pieces are taken separately below.
                      string stNew = stLine.Substring(iSDnP, iSDkP - iSDnP);
                      int iSFDnP = stLine.IndexOf("-", iSDnP, iSDkP - iSDnP);
                      if (iSFDnP != -1)
                      {
                        int iSFDkP = stLine.IndexOf("_", iSFDnP, iSDkP - iSDnP);

                        string stFD = stLine.Substring(iSDnP, iSFDnP - iSDnP);
                        int iSF_FormatkP = iSFDkP != -1 ? iSFDkP : iSDkP;
                        // When there is no '_', the index runs to the closing "%>". For example,
                        // "<%P27-3_0.00%>" gives N=27, M=3 and format "0.00".
                        string str_format = stLine.Substring(iSFDnP + 1, iSF_FormatkP - (iSFDnP + 1));
                        int iLKol = 0;
                        int res;
                        if (int.TryParse(stFD, out res))
                        {
                          iLKol = res;
                        }
                        int iNumGraf = 0;
                        if (int.TryParse(str_format, out res))
                        {
                          iNumGraf = res;
                        }
                        string stNew2 = string.Empty;
                        // Needs N >= 0 and M > 0. If the check is missing or has too few entries,
                        // stNew2 stays empty and the marker is replaced by nothing.
                        if (iLKol >= 0 && iNumGraf > 0)
                        {
                          //проверка была выполнена
                          if (Data != null)
                          {
                            ListParamProverka prow = Data.FirstOrDefault(t => t.byNumberProv == iLKol);
                            if (prow != null)
                            {
                              switch (simb)
                              {
                                case 'G':
                                  // A graph marker defaults to the placeholder 1.png. An entry
                                  // becomes an inline PNG data URI only when it starts with the
                                  // prefix the code tests for.
                                  stNew2 = stPathStartApp + "1.png";
                                  if (prow.CollectionGraph != null && prow.CollectionGraph.Count > iNumGraf - 1)
                                  {
                                    string ssArray = prow.CollectionGraph[iNumGraf - 1];
                                    if (ssArray.Length > 4 && ssArray.Substring(0, 5) == "iVBOR")
                                      stNew2 = string.Format("data:image/png;base64,{0}", ssArray);
                                  }
                                  break;
                                case 'P':
                                  if (prow.CollectionParam != null && prow.CollectionParam.Count > iNumGraf - 1)
                                  {
                                    stNew2 = prow.CollectionParam[iNumGraf - 1];
                                  }
                                  break;
                                default:
                                  break;
                              }
                            }
                          }

                          // Reformats P values only when a format follows '_', the value has more
                          // than one character and does not start with 'P'. A value that
                          // FullConvertFrom cannot turn into a number (result at or below
                          // double.MinValue/2) is shown as "---". An invalid format string leaves
                          // the raw text.
                          if (iSFDkP != -1 && simb != 'G' && stNew2.Length > 1 && stNew2[0] != 'P')
                          {
                            string str_format1 = stLine.Substring(iSFDkP + 1, iSDkP - (iSFDkP + 1));
                            double rr = proc.FullConvertFrom(stNew2);
                            if (rr > double.MinValue / 2)
                            {
                              try
                              {
                                stNew2 = rr.ToString(str_format1);
                              }
                              catch (FormatException) { }
                            }
                            else
                              stNew2 = "---";
                          }

                          if (stLine.Length >= iSDkP + 2)
                            stSecondPart = stLine.Substring(iSDkP + 2);
                          stLine = stFirstPart + stNew2 + stSecondPart;
                        }
                      }
                      else if (simb == 'D')
                      {
                        if (stLine.Length >= iSDkP + 2)
                          stSecondPart = stLine.Substring(iSDkP + 2);
                        stLine = stFirstPart + stPathStartApp + stSecondPart;
                      }
                    }
                    // Searching from one past the old marker start skips a marker that could not
                    // be replaced (no "%>" or no '-'), so the loop cannot spin on it.
                    iSDnP = stLine.Length > iSDnP + 1 ? stLine.IndexOf("<%", iSDnP + 1) : -1;
                  }
                  sw.WriteLine(stLine);
                }
                boSuccessWork = true;
              }
              catch (Exception e)
              {
                Console.WriteLine(e.ToString());
                boSuccessWork = false;
              }
              finally
              {
                if (sr != null)
                  sr.Close();
                if (sw != null)
                {
                  sw.Flush();
                  sw.Close();
                }
              }
              // Returns the rewritten copy only when the whole template was read and written;
              // otherwise the original template path is returned.
              if (boSuccessWork)
                return stPath;
            }
          }
        }
      }
      catch (Exception)
      {
        return path;
      }
      return path;
    }
    /// <summary>
    /// A different mapping from the handler above: it uses the list index plus 2 as the file number
    /// (index 0 gives "2.html") and does not run any data substitution.
    /// </summary>
    private void lb_Список_проверок_SelectionChanged_new(object sender, SelectionChangedEventArgs e)
    {
      if (!IsEnabled)
        return;

      try
      {
        if (lb_Список_проверок != null && lb_Список_проверок.SelectedIndex >= 0)
        {
          string stPath = string.Format("{0}{1}.html", stPathStartApp, lb_Список_проверок.SelectedIndex + 2);
          if (!string.IsNullOrEmpty(stPath) && File.Exists(stPath))
          {
            Uri wburi = new Uri(stPath);
            wb.Navigate(wburi);
          }
        }
        else
        {
          string stPath = string.Format("{0}PVZL.html", stPathStartApp);
          if (!string.IsNullOrEmpty(stPath) && File.Exists(stPath))
          {
            Uri wburi = new Uri(stPath);
            wb.Navigate(wburi);
          }
        }
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Messages are dropped silently while no mediator is set.
    /// </summary>
    public void SendMsg(long message, long command,
    object oParam1 = null, object oParam2 = null, object oParam3 = null,
    object oParam4 = null, object oParam5 = null, object oParam6 = null)
    {
      if (mediator != null)
        mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
    }
    private void lb_Список_проверок_TouchEnter(object sender, System.Windows.Input.TouchEventArgs e)
    {
    }

    /// <summary>
    /// Brackets the modal dialog with two mediator messages, MainWinEnable before and
    /// MainWinDisable after. The switch maps the selected item's check number to a dialog class.
    /// Check numbers 0 to 2 do not get the drv object, and the others do.
    /// </summary>
    private void lb_Список_проверок_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      Dispatcher.Invoke(new Action(() =>
      {
        SendMsg((long)MessageType.ToolBarEnable, (long)CommandType.MainWinEnable);
      }));

      if (lb_Список_проверок != null)
      {
        CheckMain ch = null;
        switch (GetNumberProwerka(lb_Список_проверок.SelectedIndex))
        {
          case 0: //"Файл, предприятие, объект, присоединение"
            ch = new check_01(mediator) { NumProverka = 0 };
            break;
          case 1: //"Внешние и внутренний осмотр, проверка монтажа, положение режимных перемычек"
            ch = new check_02(mediator) { NumProverka = 1 };
            break;
          case 2: //"Проверка изоляции поста"
            ch = new check_03(mediator) { NumProverka = 2 };
            break;
          case 3: //"Проверка выходных напряжений блоков питания ПП и ПК"
            ch = new check_04(mediator) { drv = this.drv, NumProverka = 3 };
            break;
          case 4: //"Проверка частоты настройки ЛФ"
            ch = new check_05(mediator) { drv = this.drv, NumProverka = 4 };
            break;
          case 20: //"Проверка частоты передатчика"
            ch = new check_20(mediator) { drv = this.drv, NumProverka = 20 };
            break;
          case 5:
            ch = new check_06(mediator) { drv = this.drv, NumProverka = 5 };
            break;
          case 6: //"Выходная мощность передатчика"
            ch = new check_07(mediator) { drv = this.drv, NumProverka = 6 };
            break;
          case 11:
            ch = new check_12(mediator) { drv = this.drv, NumProverka = 11 };
            break;
          case 14: //"Проверка характеристики манипуляции"
            ch = new check_15(mediator) { drv = this.drv, NumProverka = 14 };
            break;
          case 26: //"Проверка характеристики фильтра приемника"
            ch = new check_27(mediator) { drv = this.drv, NumProverka = 26 };
            break;
          case 27: //"Проверка характеристики чувствительности и вх.сопротивления приемника"
            ch = new check_28(mediator) { drv = this.drv, NumProverka = 27 };
            break;
          case 31: //"Проверка затухания ВЧ кабеля и фильтра присоединения"
            ch = new check_32(mediator) { drv = this.drv, NumProverka = 31 };
            break;
          case 32: //"Проверка Zвх ВЧ кабеля"
            ch = new check_33(mediator) { drv = this.drv, NumProverka = 32 };
            break;
          case 33: //"Проверка затухания ВЧ канала"
            ch = new check_34_a(mediator, 33, drv) { drv = this.drv, NumProverka = 33 };
            break;
        }
        if (ch != null)
        {
          // The dialog works on the current Data, and Data is replaced only when the dialog
          // reports Result. Threads are stopped and the mediator is detached before Close. Data is
          // saved to LAST.PVZL, a path relative to the current directory, whether or not the
          // dialog returned a result.
          ch.SetParam(this.Data);
          ch.ShowDialog();
          if (ch.Result)
          {
            this.Data = ch.GetParam();
          }
          ch.RequestStopAllThread();
          ch.DisableMediator();
          ch.Cancel = false;
          ch.Close();
          Data.Save(@"LAST.PVZL");
          // The index is ignored; the current selection's page is rebuilt so it shows the updated
          // Data.
          UpdateAndShowWinProtocol(lb_Список_проверок.SelectedIndex);
        }
        ch = null;
      }
      Dispatcher.Invoke(new Action(() =>
      {
        SendMsg((long)MessageType.ToolBarEnable, (long)CommandType.MainWinDisable);
      }));
    }
    public string MakeFullHtml()
    {
      return proc_sp.MakeFullHtml(stPathStartApp, Data, lb_Список_проверок);
    }


    /// <summary>
    /// Returns the byCommand of the item at selectedIndex. It returns -1 when the items source is
    /// not a ListBoxItems_PVZL, the index is negative or past the end, or the item is null.
    /// </summary>
    private int GetNumberProwerka(int selectedIndex)
    {
      if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
      {
        ListBoxItems_PVZL _lbSReport = lb_Список_проверок.ItemsSource as ListBoxItems_PVZL;
        if (_lbSReport != null && selectedIndex >= 0 && _lbSReport.Count > selectedIndex)
        {
          ListBoxItemSP _ProtokolProvBlock = _lbSReport[selectedIndex];
          if (_ProtokolProvBlock != null)
            return _ProtokolProvBlock.byCommand;
        }
      }
      return -1;
    }

    public void UpdateAndShowWinProtocol(int selectedIndex)
    {
      lb_Список_проверок_SelectionChanged(null, null);
    }

    public void RequestStopAllThread()
    {
    }

    /// <summary>
    /// Runs the same path as a double click, using the current selection.
    /// </summary>
    private void btnStartProverka_Click(object sender, RoutedEventArgs e)
    {
      lb_Список_проверок_MouseDoubleClick(null, null);
    }

    /// <summary>
    /// Saves results when the control is unloaded. The IsEnabled check keeps a disabled control
    /// from writing the file.
    /// </summary>
    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      if (IsEnabled)
      {
        Data.Save(@"LAST.PVZL");
      }
    }
  }
}
