using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using common_sp;
using Xunit;

namespace Tests.P003
{
    public class ShippedTemplatesTests
    {
        static int Count(string text, string what) => Regex.Matches(text, Regex.Escape(what)).Count;

        // A panel shows its start page as shipped (so it holds no tag) and each row's <n>.html filled by proc_sp from
        // Data after the checks ran: every <%Pn-m%> and <%Gn-m%> of a page needs record n holding slot m, or the page
        // prints an empty cell (a missing record or slot), the raw tag, or for a G tag the blank 1.png. Each value slot
        // holds a one-character value, which proc_sp prints unrounded, and each graph slot a PNG, which it writes out
        // and sizes to width 600, so the filled tags can be counted.
        [Theory]
        [InlineData(typeof(R64_ALVEVEL_P3CK.ALVEVEL_P3CK_Param_and_Result), "ALVEVEL_P3CK", "ALVEVEL_P3CK.html")]
        [InlineData(typeof(R64_AKA_KEDR_PRD.AKA_KEDR_PRD_Param_and_Result), "AKA_KEDR_PRD", "AKA_KEDR_PRD.html")]
        [InlineData(typeof(R64_AKA_KEDR_PRM.AKA_KEDR_PRM_Param_and_Result), "AKA_KEDR_PRM", "AKA_KEDR_PRM.html")]
        [InlineData(typeof(R64_ANKA_AVPA_PRD.ANKA_AVPA_PRD_Param_and_Result), "ANKA_AVPA_PRD", "ANKA_AVPA_PRD.html")]
        [InlineData(typeof(R64_ANKA_AVPA_PRM.ANKA_AVPA_PRM_Param_and_Result), "ANKA_AVPA_PRM", "ANKA_AVPA_PRM.html")]
        [InlineData(typeof(R64_PVZ_90.PVZ_90_Param_and_Result), "PVZ_90", "PVZ_90.html")]
        [InlineData(typeof(R64_PVZL.PVZL_Param_and_Result), "PVZL", "PVZL.html")]
        [InlineData(typeof(R64_PVZU_E.PVZU_E_Param_and_Result), "PVZU_E", "PVZU.html")]
        [InlineData(typeof(R64_UPKC_PRD.UPKC_PRD_Param_and_Result), "UPKC_PRD", "UPKC_PRD.html")]
        [InlineData(typeof(R64_UPKC_PRM.UPKC_PRM_Param_and_Result), "UPKC_PRM", "UPKC_PRM.html")]
        public void EveryTagOfTheShippedPagesIsFilledFromData(Type dataClass, string device, string startPage)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, device) + Path.DirectorySeparatorChar;
            Assert.DoesNotContain("<%", File.ReadAllText(dir + startPage));
            string temp = Path.Combine(Path.GetTempPath(), "p003_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(temp);
            Environment.SetEnvironmentVariable("temp", temp);

            var data = (List<ListParamProverka>)Activator.CreateInstance(dataClass);
            foreach (var record in data)
            {
                for (int i = 0; i < record.CollectionParam.Count; i++) record.CollectionParam[i] = "§";
                for (int i = 0; i < record.CollectionGraph.Count; i++) record.CollectionGraph[i] = "iVBORw0KGgo=";
            }
            var faults = new List<string>();
            foreach (string template in Directory.GetFiles(dir, "*.html").Where(f => Path.GetFileName(f) != startPage))
            {
                string html = File.ReadAllText(template, Encoding.GetEncoding(1251));
                string page = proc_sp.PrepareDataHTML(template, dir, data);
                Assert.NotEqual(template, page);
                string filled = File.ReadAllText(page, Encoding.GetEncoding(1251));
                int tags = Count(html, "<%");
                if (filled.Contains("<%") || Count(filled, "§") - Count(html, "§") + Count(filled, "\" width =\"600") != tags)
                    faults.Add(Path.GetFileName(template));
            }
            Assert.Empty(faults);
        }
    }
}
