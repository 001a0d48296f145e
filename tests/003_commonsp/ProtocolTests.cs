/*
 * Fills small HTML templates through proc_sp.PrepareDataHTML with check records and checks the
 * page it writes. Fill builds a fresh directory and points the "temp" variable at it, then adds
 * html.css and 1.png and writes the template in code page 1251. It reads the result back with that
 * directory replaced by "<dir>". The tests cover value and graph tags, a filled tag after an
 * untouched one, and full mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using common_sp;
using Xunit;

namespace Tests.P003
{
    public class ProtocolTests
    {
        // A check's results as the special programs keep them: values given, then topped up to the declared counts.
        static ListParamProverka Check(uint number, uint countParam, uint countGraph, params string[] values)
        {
            var l = new ListParamProverka(number, countParam, countGraph, values);
            l.CheckColl();
            return l;
        }

        static string Fill(string template, bool full, params ListParamProverka[] data)
        {
            // Invariant culture pins the decimal separator, so the expected "12.0" has a point.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string dir = Path.Combine(Path.GetTempPath(), "p003_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("temp", dir);
            File.WriteAllText(dir + "html.css", "");
            File.WriteAllText(dir + "1.png", "");
            string path = dir + "7.html";
            File.WriteAllText(path, template, System.Text.Encoding.GetEncoding(1251));
            string result = proc_sp.PrepareDataHTML(path, dir, new List<ListParamProverka>(data), full);
            // The filled page must be a new file, not the template's own path.
            Assert.NotEqual(path, result);
            return File.ReadAllText(result, System.Text.Encoding.GetEncoding(1251)).Replace(dir, "<dir>");
        }

        [Fact]
        public void TemplateIsFilledFromTheChecksResults()
        {
            string html = Fill(
                "<td><%P1-1%></td><td><%P2-1%></td>\n" +
                "<td><%P2-2_1к%></td><td><%P2-3%></td>\n" +
                "<img src=\"<%G2-1%>\"><%D3%>\n",
                false,
                Check(1, 1, 0, "Ток 5 мА"), Check(2, 3, 1, "12,5 дБ", "12000"));

            // "12000" under the P2-2_1к tag prints as "12.0". P2-3 keeps the top-up placeholder
            // "P2_3". A graph slot without image data gives the blank 1.png, and D3 prints the
            // directory.
            Assert.Equal(
                "<td>Ток 5 мА</td><td>12,5 дБ</td>\n" +
                "<td>12.0</td><td>P2_3</td>\n" +
                "<img src=\"<dir>1.png\"><dir>\n", html.Replace("\r\n", "\n"));
        }

        [Fact]
        public void TagAfterAnUnreplacedTagOnTheSameLine()
        {
            // "<%P1%>" has no '-' and stays; the tag after it is still filled from its own "%>".
            string html = Fill("<%P1%> = <%P1-1%>\n", false, Check(1, 1, 0, "42"));

            Assert.Equal("<%P1%> = 42\n", html.Replace("\r\n", "\n"));
        }

        [Fact]
        public void FullModeDropsPageFrameAndNoProtocolBlocks()
        {
            string html = Fill(
                "<html>\n<head>\n</head>\n<body>\n<!--NO_PROTOCOL_H--!>\nhidden\n<!--NO_PROTOCOL_K--!>\n<p><%P1-1%></p>\n</body>\n</html>\n",
                true, Check(1, 1, 0, "7"));

            Assert.Equal("<p>7</p>\n", html.Replace("\r\n", "\n"));
        }
    }
}
