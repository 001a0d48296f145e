using System;
using System.IO;
using System.Linq;
using System.Text;
using common_sp;
using R64_PVZL;
using Xunit;

namespace Tests.P012
{
    // The check windows and check_27's bandwidth (oxypGraph_Control.GetParam lives in a WPF UserControl) need
    // PresentationFramework; what the panel and the checks rest on is tested here.
    public class PvzlTests
    {
        // The panel saves Data after each check and 017 loads it back (LAST.PVZL, or a file the user picks): values,
        // graphs and points come back into the records of their check numbers; a file of an older version
        // (< 1.2.10) asks the user first (MessageBoxEx), which needs WPF and isn't run here.
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new PVZL_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 27);
            rec.CollectionParam[4] = "2750";
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new PVZL_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 27);
            Assert.Equal("2750", back.CollectionParam[4]);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
        }

        // check_20 steps over this table and keeps row bNum's verdict, deviation, Fизм and Fпрд in slots
        // 4*bNum-3..4*bNum of record 20: every row's slots are tags of 20.html.
        [Fact]
        public void TransmitterFrequencyRowsReachTheirPage()
        {
            var rows = new PVZL_Param_Check_20_R();
            rows.AddElements(null);
            string page = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PVZL", "20.html"));
            foreach (var row in rows)
                for (int slot = 4 * row.bNum - 3; slot <= 4 * row.bNum; slot++)
                    Assert.Contains($"<%P20-{slot}%>", page);
        }

        // The panel fills <n>.html from record n after a check (proc_sp): a page's tags are the slots its check writes
        // (check_03 Param1-2, check_05 Param1-5 and 8, check_15 Param1-3, 5 and 9, check_20 Param1-4), so no page
        // prints an unwritten slot's "Pn_m" after a run.
        [Fact]
        public void PagesShowOnlyWhatTheirChecksWrite()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PVZL") + Path.DirectorySeparatorChar;
            string temp = Path.Combine(Path.GetTempPath(), "p012_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(temp);
            Environment.SetEnvironmentVariable("temp", temp);
            var data = new PVZL_Param_and_Result();
            foreach (var (n, slots) in new (uint, int[])[] { (2, new[] { 1, 2 }), (4, new[] { 1, 2, 3, 4, 5, 8 }), (14, new[] { 1, 2, 3, 5, 9 }), (20, new[] { 1, 2, 3, 4 }) })
            {
                var record = data.Single(t => t.byNumberProv == n);
                record.CheckColl();
                foreach (int slot in slots) record.CollectionParam[slot - 1] = "1";
                string page = proc_sp.PrepareDataHTML(dir + n + ".html", dir, data);
                Assert.NotEqual(dir + n + ".html", page);
                Assert.DoesNotContain($"P{n}_", File.ReadAllText(page, Encoding.GetEncoding(1251)));
            }
        }
    }
}
