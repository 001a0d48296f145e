/*
 * Builds HTML test reports from template pages. PrepareDataHTML copies a template line by line
 * into a temp folder, filling <%P..%>, <%G..%> and <%D..%> tags from a list of ListParamProverka
 * results; the suffixed variant does the same and differs only in how a parameter value is
 * rounded. MakeFullHtml concatenates the pages named by the list box items into one report. It
 * expands each page in full mode, runs a second pass over the merged file, then opens it in Word
 * or shows its folder. All files are read and written in the Windows-1251 code page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Text;

using System.Windows;                    // for processing of Message box

using System.Windows.Controls;

using System.Windows.Interop;
using System.Runtime.InteropServices;

using proc_func_const;

namespace common_sp
{
    #region класс   proc_SP
    //----------------------
    //
    public class proc_sp
    {
        #region static
        //---------------------
        //PrepareDataHTML - Преобразование Data в HTML
        //boMakeFull - преобразовать весь файл а не только строки сформированные параметрами вида <%Pxx/Gyy%>

        //230713
        public static string PrepareDataHTML_230713(string path,
                                             string PathStartApp,
                                             List<ListParamProverka> Data,
                                             bool boMakeFull = false)
        {
            // Returns the path of the expanded copy in the temp folder. It returns the unchanged
            // path when the template does not exist, when processing fails, or when the outer
            // catch sees an exception from folder creation or file copying.
            try
            {
                // PathStartApp is joined by plain concatenation, so it must end with a directory
                // separator: "C:\app\" gives "C:\app\html.css".
                string htmlCSSPath = PathStartApp + "html.css"; //путь к файлу стилей формируемого HTML-файла 				
                string htmlIMAGEPath = PathStartApp + "1.png"; //путь к картинке

                //папка поддиректория, куда будет помещен html.css
                string tempPath = Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";
                // The folder lies under the TEMP environment variable and is created before
                // anything is copied into it.
                proc.CheckCreateDirectory(tempPath);
                //---
                //формирование финального HTML
                if (tempPath != null)
                {
                    //
                    string htmlCSSPath_copy = Path.Combine(tempPath, "html.css");
                    // The stylesheet and image are copied next to the output, so relative
                    // references to html.css and 1.png in the template still resolve when the copy
                    // is opened from there.
                    string htmlIMAGEPath_copy = Path.Combine(tempPath, "1.png");
                    //
                    proc.FileCopy(htmlCSSPath, htmlCSSPath_copy, true);
                    proc.FileCopy(htmlIMAGEPath, htmlIMAGEPath_copy, true);
                    //
                    if (File.Exists(path))
                    {
                        // The output keeps the template's file name, e.g. 12.html becomes
                        // ...\temp\12.html. Expanding another template with the same name
                        // therefore overwrites the earlier result.
                        string sizeOfPath = Path.GetFileName(path);
                        if (sizeOfPath != null)
                        {
                            string fullname_dest = Path.Combine(tempPath, sizeOfPath);
                            // The old copy must go first because the writer below opens the file
                            // in append mode. Without the delete, the new page would be added
                            // after the previous one.
                            proc.FileDelete(fullname_dest, true);
                            //data
                            System.IO.StreamReader stoutR = null;
                            // Both streams start as null so the finally block closes only those
                            // that were actually opened.
                            System.IO.StreamWriter stoutW = null;
                            //вернуть ли путь
                            bool boReturnPath = false;
                            //
                            try
                            {
                                {
                                    //read data
                                    stoutR = new System.IO.StreamReader(path, System.Text.Encoding.GetEncoding(1251));
                                    //write data
                                    stoutW = new System.IO.StreamWriter(fullname_dest, true, System.Text.Encoding.GetEncoding(1251));
                                    string stIn;
                                    // True while the reader is between a NO_PROTOCOL_H line and
                                    // the next NO_PROTOCOL_K line. It only matters in full mode.
                                    bool boStateMakeFullCancel = false;
                                    // Each line is handled on its own, so a tag or marker split
                                    // across two lines is not recognised.
                                    while ((stIn = stoutR.ReadLine()) != null)
                                    {
                                        // Full mode drops the marked blocks and every line
                                        // containing the html, head or body tags or the exact meta
                                        // and stylesheet lines. The fragment can then be appended
                                        // to a report that already has its own header. The whole
                                        // line goes, including any other text on it.
                                        if (boMakeFull)
                                        {
                                            //полное преобразование только с отбрасыванием
                                            //<!--NO_PROTOCOL_H--!> ... <!--NO_PROTOCOL_K--!>
                                            if (stIn.IndexOf("<!--NO_PROTOCOL_H--!>") != -1)
                                            {
                                                // The marker line itself is dropped, and following
                                                // lines are skipped until a K marker line arrives.
                                                // Without a K marker the rest of the file is
                                                // skipped.
                                                boStateMakeFullCancel = true;
                                                continue;
                                            }
                                            if (stIn.IndexOf("<!--NO_PROTOCOL_K--!>") != -1)
                                            {
                                                boStateMakeFullCancel = false;
                                                continue;
                                            }
                                            if (boStateMakeFullCancel == true)
                                            {
                                                continue;
                                            }
                                            if ((stIn.IndexOf("<head>") != -1) || (stIn.IndexOf("</head>") != -1))
                                            {
                                                continue;
                                            }
                                            if ((stIn.IndexOf("<html>") != -1) || (stIn.IndexOf("</html>") != -1))
                                            {
                                                continue;
                                            }
                                            if ((stIn.IndexOf("<body>") != -1) || (stIn.IndexOf("</body>") != -1))
                                            {
                                                continue;
                                            }
                                            if (stIn.IndexOf("<meta http-equiv=\"Content-Language\" content=\"ru\">") != -1)
                                            {
                                                continue;
                                            }
                                            if (stIn.IndexOf("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1251\">") != -1)
                                            {
                                                continue;
                                            }
                                            if (stIn.IndexOf("<link rel=\"stylesheet\" href=\"html.css\" type=\"text/css\" media=\"all\" />") != -1)
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // Outside full mode only the marker lines are removed;
                                            // the content between them is kept.
                                            if ((stIn.IndexOf("<!--NO_PROTOCOL_H--!>") != -1) || (stIn.IndexOf("<!--NO_PROTOCOL_K--!>") != -1))
                                            {
                                                continue;
                                            }
                                        }
                                        //
                                        //разбираем строку
                                        int curPos = stIn.IndexOf("<%");
                                        // Tag syntax: "<%", a type letter, the test number, "-",
                                        // the 1-based item number, optionally "_" and a format,
                                        // then "%>". For "a<%P1-2_F3%>b" the trace is: curPos
                                        // starts at 1 and prefix is "a". curPos then moves to 4,
                                        // the '1', and cPos is 10. The dash is at 5 and the
                                        // underscore at 7, so test "1", item "2" and format "F3"
                                        // are read. The line becomes "a" + value + "b".
                                        while (curPos != -1)
                                        {
                                            //
                                            //graph ?
                                            bool boIsGraph = false;
                                            string prefix = String.Empty;
                                            string subfix = String.Empty;
                                            if (stIn.Length >= curPos)
                                            {
                                                prefix = stIn.Substring(0, curPos);
                                            }
                                            // The letter is upper-cased, so lower-case tags work
                                            // too. For G, P and D, curPos ends on the first
                                            // character after the letter. For any other letter it
                                            // stays on the letter, the test number then fails to
                                            // parse and counts as 0, and no branch below fills a
                                            // value.
                                            char chType = char.ToUpper(stIn[curPos + 2]);
                                            if (chType == 'G')
                                            {
                                                curPos += 1;
                                                boIsGraph = true;
                                            }
                                            else if (chType == 'P')
                                            {
                                                curPos += 1;
                                                boIsGraph = false;
                                            }
                                            else if (chType == 'D')
                                            {
                                                //параметр "имя директории старта приложения" ("<%D3%>")
                                                curPos += 1;
                                            }
                                            curPos += 2;
                                            //cmpare value
                                            //вычленяем "искомую" строку параметра
                                            int cPos = stIn.IndexOf("%>", curPos);
                                            // Without a closing "%>" the tag stays in the line and
                                            // the search moves on.
                                            if (cPos != -1)
                                            {
                                                string stFindParam = stIn.Substring(curPos, cPos - curPos);
                                                //разбираем строку на глубину искомого массива
                                                //<%P1-2-F2.3%> и <%G1-2%>
                                                int curPos_temp = stIn.IndexOf("-", curPos, cPos - curPos);
                                                // A tag body without a dash has no test/item pair
                                                // and is left unchanged, except for D tags handled
                                                // further down.
                                                if (curPos_temp != -1)
                                                {
                                                    //<%P1-2-F2.3%> //элемент после которого будет "значение округления числа"
                                                    int cPos_temp = stIn.IndexOf("_", curPos_temp, cPos - curPos_temp);
                                                    string stFindMassiv_Proverka = stIn.Substring(curPos, curPos_temp - curPos);
                                                    // Without an underscore the item number runs up to
                                                    // "%>" and no format is applied.
                                                    int cPos_temp2 = (cPos_temp != -1) ? cPos_temp : cPos;
                                                    string stFindMassiv_Param = stIn.Substring(curPos_temp + 1, cPos_temp2 - (curPos_temp + 1));

                                                    //number prov in massiv
                                                    int iNaiNumberProv = 0;
                                                    int iTemp;
                                                    // Unparsable numbers stay 0. A test number of 0 is
                                                    // still looked up. An item number of 0 or less skips
                                                    // the block below, and because the line is only
                                                    // rebuilt inside it, the tag stays in the output.
                                                    if (Int32.TryParse(stFindMassiv_Proverka, out iTemp))
                                                    {
                                                        iNaiNumberProv = iTemp;
                                                    }
                                                    //number param from massiv
                                                    int iNaiNumberParam = 0;
                                                    if (Int32.TryParse(stFindMassiv_Param, out iTemp))
                                                    {
                                                        iNaiNumberParam = iTemp;
                                                    }

                                                    //find & replace & round value
                                                    string stReturn = String.Empty;
                                                    if ((iNaiNumberProv >= 0) && (iNaiNumberParam > 0))
                                                    {
                                                        //поиск по номеру проверки
                                                        //---
                                                        ListParamProverka ListParam = null;
                                                        if (Data != null)
                                                        {
                                                            // FirstOrDefault takes the first entry with a
                                                            // matching byNumberProv, so later duplicates are
                                                            // never read. With no match or a null Data list,
                                                            // stReturn stays empty and the tag is erased from
                                                            // the line.
                                                            ListParam = (from t in Data
                                                                         where t.byNumberProv == iNaiNumberProv
                                                                         select t).FirstOrDefault();
                                                        }

                                                        if (ListParam != null)
                                                        {
                                                            if (boIsGraph == true)
                                                            {
                                                                // The default is the 1.png path under PathStartApp.
                                                                // It remains when the item is beyond CollectionGraph
                                                                // or holds text that is not base64 PNG, e.g. the
                                                                // "G3_1" placeholder made by InitGraph.
                                                                stReturn = (PathStartApp + "1.png");
                                                                //data-uri
                                                                if ((ListParam.CollectionGraph != null) &&
                                                                    (ListParam.CollectionGraph.Count > (iNaiNumberParam - 1)))
                                                                {
                                                                    //PNG files are always represented in binary in base64 as starting with iVBOR.
                                                                    string str_Data_uri = ListParam.CollectionGraph[iNaiNumberParam - 1];
                                                                    if ((str_Data_uri.Length > 4) && (str_Data_uri.Substring(0, 5) == "iVBOR"))
                                                                    {
                                                                        //xaml не может прочитать data-uri
                                                                        //
                                                                        //save data-uri in file
                                                                        string path_uri = proc.WritePicToDisk(str_Data_uri, null);
                                                                        // The returned file path is followed by a closing
                                                                        // quote and a width attribute, so a tag placed as
                                                                        // src="<%G1-1%>" becomes src="path" width ="600".
                                                                        // When no path comes back, the base64 text is
                                                                        // inlined as a data URI instead.
                                                                        if (!String.IsNullOrEmpty(path_uri))
                                                                        {
                                                                            stReturn = path_uri + "\" width =\"600";
                                                                        }
                                                                        else
                                                                        {
                                                                            stReturn = "data:image/png;base64," + str_Data_uri;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (chType == 'P')
                                                            {
                                                                if ((ListParam.CollectionParam != null) &&
                                                                    (ListParam.CollectionParam.Count > (iNaiNumberParam - 1)))
                                                                {
                                                                    // Item numbers count from 1: item 2 reads
                                                                    // CollectionParam[1]. An item beyond Count leaves
                                                                    // stReturn empty, and the length check below then
                                                                    // skips rounding.
                                                                    stReturn = ListParam.CollectionParam[iNaiNumberParam - 1];
                                                                }
                                                                //mb it's number => n.n.E^+-n
                                                                //do round value if spam search of curPos_temp
                                                                if (! boIsGraph && (cPos_temp >= 0)
                                                                    && (stReturn.Length > 1) && (stReturn[0] != 'P'))
                                                                {
                                                                    // Rounding applies only when the tag has an
                                                                    // underscore and the value has at least two
                                                                    // characters and does not start with 'P'.
                                                                    // Placeholders such as "P1_2" from InitParam
                                                                    // therefore pass through unchanged. Here the text
                                                                    // after the underscore is used directly as a .NET
                                                                    // numeric format: "F3" turns 1.23456 into "1.235".
                                                                    string round_formatDescriptor = stIn.Substring(cPos_temp + 1, cPos - (cPos_temp + 1));

                                                                    double dbValue = proc.FullConvertFrom(stReturn);

                                                                    // Values from FullConvertFrom at or below this
                                                                    // threshold are written as "---". A format that .NET
                                                                    // rejects with FormatException leaves the text read
                                                                    // from the collection.
                                                                    if (dbValue > -8.988465674311579e+307)
                                                                    {
                                                                        try
                                                                        {
                                                                            stReturn = dbValue.ToString(round_formatDescriptor);
                                                                        }
                                                                        catch (System.FormatException)
                                                                        {
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        stReturn = "---";
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        //find & replace string
                                                        if (stIn.Length >= cPos + 2)
                                                        {
                                                            // Keeps the rest of the line after "%>". When the
                                                            // tag ends the line, the suffix is an empty string.
                                                            subfix = stIn.Substring(cPos + 2);
                                                        }
                                                        // The line is rebuilt here even when no entry was
                                                        // found, which removes the tag. Positions found
                                                        // earlier refer to the old line, not to this one.
                                                        stIn = prefix + stReturn + subfix;
                                                    }
                                                }
                                                else if (chType == 'D')
                                                {
                                                    //параметр "имя директории старта приложения" ("<%D3%>")
                                                    if (stIn.Length >= cPos + 2)
                                                    {
                                                        subfix = stIn.Substring(cPos + 2);
                                                    }
                                                    stIn = prefix + PathStartApp + subfix;
                                                }
                                            }
                                            //find next param
                                            if (stIn.Length > curPos + 1)
                                            {
                                                curPos = stIn.IndexOf("<%", curPos + 1);
                                            }
                                            else
                                            {
                                                curPos = -1;
                                            }
                                        }
                                        //--write new string in file--
                                        stoutW.WriteLine(stIn);
                                    }
                                    // Set only after every line has been written. Any read, write
                                    // or encoding error leaves it false, so the caller gets the
                                    // template path back.
                                    boReturnPath = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                                boReturnPath = false;
                            }
                            finally
                            {
                                // Both streams are closed whether or not the loop finished. A
                                // partly written copy can therefore remain in the temp folder even
                                // when the template path is returned.
                                if (stoutR != null) stoutR.Close();
                                if (stoutW != null)
                                {
                                    stoutW.Flush();  //Clears all buffers for the current writer and causes any buffered data to be written to the underlying stream.
                                    stoutW.Close();
                                }
                            }

                            if (boReturnPath)
                            {
                                return fullname_dest;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return path;
            }

            //
            return path;
        }

        //---------------------
        //PrepareDataHTML - Преобразование Data в HTML
        //boMakeFull - преобразовать весь файл а не только строки сформированные параметрами вида <%Pxx/Gyy%>

        public static string PrepareDataHTML(string path,
                                             string PathStartApp,
                                             List<ListParamProverka> Data,
                                             bool boMakeFull = false)
        {
            // File handling and tag grammar are the same as in the suffixed variant above; only P
            // rounding differs. Here the format text is converted to a number that divides the
            // value, and its digits pick the count of decimals. MakeFullHtml calls this method
            // once per page in full mode and once over the merged report in normal mode.
            try
            {
                string htmlCSSPath = PathStartApp + "html.css"; //путь к файлу стилей формируемого HTML-файла 				
                string htmlIMAGEPath = PathStartApp + "1.png"; //путь к картинке

                //папка поддиректория, куда будет помещен html.css
                string tempPath = Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\temp\\";
                // The folder path ends with a separator. It holds both the copied resources and
                // every expanded page.
                proc.CheckCreateDirectory(tempPath);
                //---
                //формирование финального HTML
                if (tempPath != null)
                {
                    //
                    string htmlCSSPath_copy = Path.Combine(tempPath, "html.css");
                    string htmlIMAGEPath_copy = Path.Combine(tempPath, "1.png");
                    //
                    proc.FileCopy(htmlCSSPath, htmlCSSPath_copy, true);
                    // The css and image copies are refreshed on every call, before the template is
                    // checked for existence.
                    proc.FileCopy(htmlIMAGEPath, htmlIMAGEPath_copy, true);
                    //
                    if (File.Exists(path))
                    {
                        string sizeOfPath = Path.GetFileName(path);
                        if (sizeOfPath != null)
                        {
                            // The output is the temp folder plus the template's own name. The
                            // report pass in MakeFullHtml therefore writes
                            // ...\temp\RH64_full_html.html beside the copied html.css.
                            string fullname_dest = Path.Combine(tempPath, sizeOfPath);
                            // Needed because the writer appends; otherwise the previous expansion
                            // would stay at the top of the file.
                            proc.FileDelete(fullname_dest, true);
                            //data
                            System.IO.StreamReader stoutR = null;
                            System.IO.StreamWriter stoutW = null;
                            //вернуть ли путь
                            bool boReturnPath = false;
                            //
                            try
                            {
                                {
                                    //read data
                                    stoutR = new System.IO.StreamReader(path, System.Text.Encoding.GetEncoding(1251));
                                    //write data
                                    stoutW = new System.IO.StreamWriter(fullname_dest, true, System.Text.Encoding.GetEncoding(1251));
                                    string stIn;
                                    bool boStateMakeFullCancel = false;
                                    // Each line is dropped whole, written unchanged, or written
                                    // with all its tags expanded; nothing spans lines.
                                    while ((stIn = stoutR.ReadLine()) != null)
                                    {
                                        // The skeleton lines skipped in full mode are the ones
                                        // MakeFullHtml writes once at the top of the merged
                                        // report. Each page loses them before being appended, so
                                        // the report has a single head section.
                                        if (boMakeFull)
                                        {
                                            //полное преобразование только с отбрасыванием
                                            //<!--NO_PROTOCOL_H--!> ... <!--NO_PROTOCOL_K--!>
                                            if (stIn.IndexOf("<!--NO_PROTOCOL_H--!>") != -1)
                                            {
                                                boStateMakeFullCancel = true;
                                                continue;
                                            }
                                            if (stIn.IndexOf("<!--NO_PROTOCOL_K--!>") != -1)
                                            {
                                                boStateMakeFullCancel = false;
                                                continue;
                                            }
                                            if (boStateMakeFullCancel == true)
                                            {
                                                continue;
                                            }
                                            if ((stIn.IndexOf("<head>") != -1) || (stIn.IndexOf("</head>") != -1))
                                            {
                                                continue;
                                            }
                                            if ((stIn.IndexOf("<html>") != -1) || (stIn.IndexOf("</html>") != -1))
                                            {
                                                continue;
                                            }
                                            if ((stIn.IndexOf("<body>") != -1) || (stIn.IndexOf("</body>") != -1))
                                            {
                                                continue;
                                            }
                                            if (stIn.IndexOf("<meta http-equiv=\"Content-Language\" content=\"ru\">") != -1)
                                            {
                                                continue;
                                            }
                                            if (stIn.IndexOf("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1251\">") != -1)
                                            {
                                                continue;
                                            }
                                            if (stIn.IndexOf("<link rel=\"stylesheet\" href=\"html.css\" type=\"text/css\" media=\"all\" />") != -1)
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // Normal mode, used for the merged report, keeps the
                                            // header lines and removes only marker lines. Full
                                            // mode has already dropped those, along with their
                                            // blocks, from each page.
                                            if ((stIn.IndexOf("<!--NO_PROTOCOL_H--!>") != -1) || (stIn.IndexOf("<!--NO_PROTOCOL_K--!>") != -1))
                                            {
                                                continue;
                                            }
                                        }
                                        //
                                        //разбираем строку
                                        int curPos = stIn.IndexOf("<%");
                                        while (curPos != -1)
                                        {
                                            //
                                            //graph ?
                                            bool boIsGraph = false;
                                            string prefix = String.Empty;
                                            string subfix = String.Empty;
                                            if (stIn.Length >= curPos)
                                            {
                                                prefix = stIn.Substring(0, curPos);
                                            }
                                            // Only G, P and D advance curPos past the letter.
                                            // curPos then points at the test number, e.g. index 4
                                            // in "a<%G2-1%>".
                                            char chType = char.ToUpper(stIn[curPos + 2]);
                                            if (chType == 'G')
                                            {
                                                curPos += 1;
                                                boIsGraph = true;
                                            }
                                            else if (chType == 'P')
                                            {
                                                curPos += 1;
                                                boIsGraph = false;
                                            }
                                            else if (chType == 'D')
                                            {
                                                //параметр "имя директории старта приложения" ("<%D3%>")
                                                curPos += 1;
                                            }
                                            curPos += 2;
                                            //cmpare value
                                            //вычленяем "искомую" строку параметра
                                            int cPos = stIn.IndexOf("%>", curPos);
                                            // cPos is the start of "%>". The text between curPos
                                            // and cPos is the tag body, e.g. "2-1" for "<%G2-1%>".
                                            if (cPos != -1)
                                            {
                                                string stFindParam = stIn.Substring(curPos, cPos - curPos);
                                                //разбираем строку на глубину искомого массива
                                                //<%P1-2-F2.3%> и <%G1-2%>
                                                int curPos_temp = stIn.IndexOf("-", curPos, cPos - curPos);
                                                // The dash search is limited to the tag body, so a
                                                // dash later in the line is never taken for this
                                                // tag.
                                                if (curPos_temp != -1)
                                                {
                                                    //<%P1-2-F2.3%> //элемент после которого будет "значение округления числа"
                                                    int cPos_temp = stIn.IndexOf("_", curPos_temp, cPos - curPos_temp);
                                                    // The test number is the text before the first dash.
                                                    // The item number runs to the first underscore after
                                                    // the dash, or to "%>" when there is none. For
                                                    // "<%P2-10%>" they are "2" and "10".
                                                    string stFindMassiv_Proverka = stIn.Substring(curPos, curPos_temp - curPos);
                                                    int cPos_temp2 = (cPos_temp != -1) ? cPos_temp : cPos;
                                                    string stFindMassiv_Param = stIn.Substring(curPos_temp + 1, cPos_temp2 - (curPos_temp + 1));

                                                    //number prov in massiv
                                                    int iNaiNumberProv = 0;
                                                    int iTemp;
                                                    // A failed parse leaves 0, so "<%Px-1%>" looks up
                                                    // test 0.
                                                    if (Int32.TryParse(stFindMassiv_Proverka, out iTemp))
                                                    {
                                                        iNaiNumberProv = iTemp;
                                                    }
                                                    //number param from massiv
                                                    int iNaiNumberParam = 0;
                                                    if (Int32.TryParse(stFindMassiv_Param, out iTemp))
                                                    {
                                                        iNaiNumberParam = iTemp;
                                                    }

                                                    //find & replace & round value
                                                    string stReturn = String.Empty;
                                                    // Only tags with an item number of 1 or more are
                                                    // rewritten. For the others stIn is kept, so the raw
                                                    // tag stays visible in the output.
                                                    if ((iNaiNumberProv >= 0) && (iNaiNumberParam > 0))
                                                    {
                                                        //поиск по номеру проверки
                                                        //---
                                                        ListParamProverka ListParam = null;
                                                        if (Data != null)
                                                        {
                                                            // The first entry whose byNumberProv matches
                                                            // supplies the values. With no match, or with Data
                                                            // null, stReturn stays empty and the tag disappears.
                                                            ListParam = (from t in Data
                                                                         where t.byNumberProv == iNaiNumberProv
                                                                         select t).FirstOrDefault();
                                                        }

                                                        if (ListParam != null)
                                                        {
                                                            // chType is already upper case, so "<%g1-1%>" and
                                                            // "<%p1-1%>" land here too. A D tag with a dash
                                                            // matches neither case and is replaced by an empty
                                                            // string.
                                                            switch (chType)
                                                            {
                                                                case 'G':
                                                                    // A G tag falls back to the 1.png path under
                                                                    // PathStartApp when the item is missing or holds no
                                                                    // base64 PNG text, such as the "G3_1" placeholder
                                                                    // from InitGraph.
                                                                    stReturn = (PathStartApp + "1.png");
                                                                    //data-uri
                                                                    if ((ListParam.CollectionGraph != null) &&
                                                                        (ListParam.CollectionGraph.Count > (iNaiNumberParam - 1)))
                                                                    {
                                                                        //PNG files are always represented in binary in base64 as starting with iVBOR.
                                                                        string str_Data_uri = ListParam.CollectionGraph[iNaiNumberParam - 1];
                                                                        if ((str_Data_uri.Length > 4) && (str_Data_uri.Substring(0, 5) == "iVBOR"))
                                                                        {
                                                                            //xaml не может прочитать data-uri
                                                                            //
                                                                            //save data-uri in file
                                                                            string path_uri = proc.WritePicToDisk(str_Data_uri, null);
                                                                            // With a path from WritePicToDisk, the tag becomes
                                                                            // that path plus a closing quote and width ="600",
                                                                            // which completes a quoted src attribute. Without
                                                                            // one, the base64 text is inlined as a
                                                                            // data:image/png URI.
                                                                            if (!String.IsNullOrEmpty(path_uri))
                                                                            {
                                                                                stReturn = path_uri + "\" width =\"600";
                                                                            }
                                                                            else
                                                                            {
                                                                                stReturn = "data:image/png;base64," + str_Data_uri;
                                                                            }
                                                                        }
                                                                    }
                                                                    break;
                                                                case 'P':
                                                                    {
                                                                        if ((ListParam.CollectionParam != null) &&
                                                                            (ListParam.CollectionParam.Count > (iNaiNumberParam - 1)))
                                                                        {
                                                                            // <%P2-3_..%> reads CollectionParam[2] of the first
                                                                            // entry for test 2. An item beyond Count leaves
                                                                            // stReturn empty, and an empty value skips the
                                                                            // rounding below.
                                                                            stReturn = ListParam.CollectionParam[iNaiNumberParam - 1];
                                                                        }
                                                                        //mb it's number => n.n.E^+-n
                                                                        //do round value if spam search of curPos_temp
                                                                        if (!boIsGraph && (cPos_temp >= 0)
                                                                            && (stReturn.Length > 1) && (stReturn[0] != 'P'))
                                                                        {
                                                                            // Rounding needs an underscore and a value of two or
                                                                            // more characters not starting with 'P', so
                                                                            // InitParam placeholders pass through. The
                                                                            // descriptor is the text between the underscore and
                                                                            // "%>", e.g. "F3" for <%P1-2_F3%>.
                                                                            string round_formatDescriptor = stIn.Substring(cPos_temp + 1, cPos - (cPos_temp + 1));
                                                                            //
                                                                            double dbValue = proc.FullConvertFrom(stReturn);
                                                                            //
                                                                            if (dbValue > -8.988465674311579e+307)
                                                                            {
                                                                                try
                                                                                {
                                                                                    // proc.ConvertFrom reads the descriptor as a number.
                                                                                    // That number passes through proc.CheckZero with
                                                                                    // 1e-06 and then divides the value. The digits kept
                                                                                    // by LeaveOnlyNumbers, prefixed with "F", form a
                                                                                    // fixed-point format. A FormatException anywhere in
                                                                                    // this block keeps the text read from the
                                                                                    // collection.
                                                                                    double dbFormatter = proc.ConvertFrom(round_formatDescriptor);
                                                                                    //
                                                                                    dbValue = dbValue / proc.CheckZero(dbFormatter, 1e-06);
                                                                                    //
                                                                                    round_formatDescriptor = "F" + proc.LeaveOnlyNumbers(round_formatDescriptor, false);
                                                                                    //
                                                                                    stReturn = dbValue.ToString(round_formatDescriptor);
                                                                                }
                                                                                catch (System.FormatException)
                                                                                {
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Values from FullConvertFrom at or below the
                                                                                // threshold above are shown as "---" instead of a
                                                                                // number.
                                                                                stReturn = "---";
                                                                            }
                                                                        }
                                                                        break;
                                                                    }
                                                            }
                                                        }

                                                        //find & replace string
                                                        if (stIn.Length >= cPos + 2)
                                                        {
                                                            // The suffix is the text after "%>", empty when the
                                                            // tag closes the line.
                                                            subfix = stIn.Substring(cPos + 2);
                                                        }
                                                        // Runs for found and not-found entries alike:
                                                        // prefix, value, then the rest of the line.
                                                        stIn = prefix + stReturn + subfix;
                                                    }
                                                }
                                                else if (chType == 'D')
                                                {
                                                    //параметр "имя директории старта приложения" ("<%D3%>")
                                                    if (stIn.Length >= cPos + 2)
                                                    {
                                                        subfix = stIn.Substring(cPos + 2);
                                                    }
                                                    // "<%D%>" or "<%D3%>" without a dash becomes
                                                    // PathStartApp. Whatever sits between D and "%>" is
                                                    // ignored.
                                                    stIn = prefix + PathStartApp + subfix;
                                                }
                                            }
                                            //find next param
                                            if (stIn.Length > curPos + 1)
                                            {
                                                curPos = stIn.IndexOf("<%", curPos + 1);
                                            }
                                            else
                                            {
                                                curPos = -1;
                                            }
                                        }
                                        //--write new string in file--
                                        stoutW.WriteLine(stIn);
                                    }
                                    // Reached only after the last line was written, so the
                                    // expanded path is returned only for a complete copy.
                                    boReturnPath = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                                boReturnPath = false;
                            }
                            finally
                            {
                                // Closing in finally also runs after an exception, which leaves a
                                // partial copy in the temp folder while the template path is
                                // returned.
                                if (stoutR != null) stoutR.Close();
                                if (stoutW != null)
                                {
                                    stoutW.Flush();  //Clears all buffers for the current writer and causes any buffered data to be written to the underlying stream.
                                    stoutW.Close();
                                }
                            }

                            if (boReturnPath)
                            {
                                return fullname_dest;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return path;
            }

            //
            return path;
        }

        //--------------------
        //MakeFullHtml
        public static string MakeFullHtml(string PathStartApp,
                                          List<ListParamProverka> Data,
                                          System.Windows.Controls.ListBox lb_Список_проверок
                                          )
        {
            // Merges the per-command pages, each filled through PrepareDataHTML in full mode, into
            // one report under %temp%\dynamics\retomhf64 below the header written first, and fills
            // the merged file once more, keeping that header. It then closes the html and body tags
            // and opens the result in Word, or opens its folder when Word is not installed.
            // Failures are written to the console only.
            string tempPath = System.Environment.GetEnvironmentVariable("temp") + "\\dynamics\\retomhf64\\";

            // This folder is one level above the ...\temp\ folder that PrepareDataHTML writes to,
            // so the merged file and its expanded copy never share a path.
            proc.CheckCreateDirectory(tempPath);

            //формирование финального HTML
            if (tempPath != null)
            {
                //имя полного html-протокла
                const string fullHtmlFileName = "RH64_full_html.html";
                string fullPathFilenameDest = Path.Combine(tempPath, fullHtmlFileName);
                // The merged file is deleted, then built only by appending: first these header
                // lines, then each page in list order, then the closing tags after the second
                // pass. The head lines match those that full mode strips from every page.
                try
                {
                    //удаление файла
                    proc.FileDelete(fullPathFilenameDest, true);
                    //открываем и пишем на запись
                    File.AppendAllLines(fullPathFilenameDest, new string[]
						{ 
						"<html>",
						null,
						"<head>",
						"<meta http-equiv=\"Content-Language\" content=\"ru\">",
						"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1251\">",
						"<link rel=\"stylesheet\" href=\"html.css\" type=\"text/css\" media=\"all\" />",
						" ",
						"</head>",
						},
                        System.Text.Encoding.GetEncoding(1251));
                    //--
                    //формируем полный протокол
                    if (lb_Список_проверок != null && lb_Список_проверок.ItemsSource != null)
                    {
                        // Only a List<ListBoxItemSP> as ItemsSource is merged. Any other source
                        // type adds no pages, yet the header-only file still goes through the
                        // steps below.
                        var list_SELECT_ITEM = lb_Список_проверок.ItemsSource as List<ListBoxItemSP>;

                        if (list_SELECT_ITEM != null)
                        {
                            // Every item of the source is used in list order, regardless of
                            // selection or IsE.
                            foreach (var item in list_SELECT_ITEM)
                            {
                                Int16 iSelect = item.byCommand;

                                // Page names come from the command number: byCommand 12 with
                                // PathStartApp "C:\app\" gives "C:\app\12.html". Items without
                                // such a file add nothing.
                                var path = string.Format("{0}{1}.html",
                                PathStartApp, 		//  html-директория 
                                (iSelect));

                                // Each page is expanded in full mode and the lines of the expanded
                                // copy are appended. If expansion fails, PrepareDataHTML returns
                                // the template path, so the raw page is appended instead.
                                if (!String.IsNullOrEmpty(path) && File.Exists(path))
                                {
                                    //read html file in string
                                    string[] filesHTML = File.ReadAllLines(PrepareDataHTML(path, PathStartApp, Data, true), System.Text.Encoding.GetEncoding(1251));
                                    //write string in file
                                    File.AppendAllLines(fullPathFilenameDest, filesHTML, System.Text.Encoding.GetEncoding(1251));
                                }
                                // Runs once per item, including items whose page does not exist.
                                proc.DoEvents(true);
                            }
                        }

                        //
                        //finish and save data
                        //
                        if (!String.IsNullOrEmpty(fullPathFilenameDest) && File.Exists(fullPathFilenameDest))
                        {
                            //разбираем и формируем полный файл
                            string fullPathFilenameDest_store;
                            // The second pass expands any tags left in the merged file, keeps its
                            // header, and writes the result into ...\temp\ beside the copied
                            // html.css. If this pass throws, the merged file itself is finished
                            // and opened instead.
                            try
                            {
                                fullPathFilenameDest_store = PrepareDataHTML(fullPathFilenameDest,
                                                                                  PathStartApp,
                                                                                  Data,
                                                                                  false);
                            }
                            catch (System.Exception)
                            {
                                fullPathFilenameDest_store = fullPathFilenameDest;
                            }

                            //заканчиваем формирование файла
                            File.AppendAllLines(fullPathFilenameDest_store, new string[]
						    { 
							"</body>",
							"</html>"
						    },
                                System.Text.Encoding.GetEncoding(1251)
                                );

                            //
                            if (proc.CheckWordInstalled() == false)
                            {
                                //check if is program MS words...
                                proc.OpenContainingFolder(fullPathFilenameDest_store);
                            }
                            else
                            {
                                //
                                dynamic wordApp = null;
                                try
                                {
                                    // The COM object is created from its class id and driven by
                                    // late binding. Any failure while starting Word or
                                    // opening the file is swallowed and nothing opens.
                                    wordApp = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));

                                    dynamic wordDocs = wordApp.Documents;

                                    object fileName = fullPathFilenameDest_store;
                                    // Documents.Open receives the file name followed by fifteen
                                    // Type.Missing arguments, so every optional parameter keeps
                                    // its default.
                                    object falseObj = System.Type.Missing;
                                    dynamic wordDoc = wordDocs.Open(ref fileName,		//FileName
                                                                                ref falseObj, ref falseObj, ref falseObj, ref falseObj,
                                                                                ref falseObj, ref falseObj, ref falseObj, ref falseObj,
                                                                                ref falseObj, ref falseObj, ref falseObj, ref falseObj,
                                                                                ref falseObj, ref falseObj, ref falseObj);                                       //Visible

                                    // The application window is made visible only after the
                                    // document has opened, and then the document is activated.
                                    wordApp.Visible = true;
                                    wordDoc.Activate();
                                }
                                catch (Exception )
                                {
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            // The method always returns an empty string. Its results are the files it writes and
            // the window or folder it opens; exceptions are only printed to the console.
            return String.Empty;
        }
        #endregion static
    }
    #endregion class
}

namespace common_sp
{
    //---------------------------------------------------------
    //---------------------------------------------------------
    //---------------------------------------------------------
    /// <summary>
    /// Пример пользовательского элемента управления (Custom Control).
    /// Для использования в разметке XAML шагните к элементу, содержащему данный элемент управления, и выполните следующие действия:
    /// Добавьте атрибут XmlNamespace, чтобы задать область действия табуляции для данного кода. Допустим, следующий атрибут 
    /// задает область действия табуляции с именем "MyNamespace".
    /// 
    ///" Добавьте еще один атрибут XmlNamespace для привязки локального пространства имен 
    ///" к пространству имен CLR. В следующем коде непосредственно за комментарием
    ///" XmlNamespace добавляется локальное пространство имен, привязанное к 
    ///" пространству имен CLR:
    ///" 
    ///" xmlns:MyNamespace="clr-namespace:SPfunctions"
    ///"
    ///"
    ///" Это локальное пространство имен теперь можно использовать в атрибутах разметки. Например,
    ///" в разметке XAML может быть использован следующий элемент управления:
    ///"
    ///" <MyNamespace:CustomControl1/>
    ///"
    /// </summary>
    public class CustomControl1: System.Windows.Controls.Control
    {
        /// <summary>
        /// Overriding DefaultStyleKey with the control's own type makes WPF look up a default style
        /// keyed by CustomControl1 in the theme resources, instead of inheriting the base Control
        /// style.
        /// </summary>
        static CustomControl1()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomControl1), new System.Windows.FrameworkPropertyMetadata(typeof(CustomControl1)));
        } // is called first
    }
}
