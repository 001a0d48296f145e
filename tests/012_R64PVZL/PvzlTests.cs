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

        // check_20 steps over this table: 012's list is one row "3-4" (its verdict, deviation, Fизм and Fпрд in
        // Param1..4); each AddElements call appends the row again, and check_20 calls it once, in SetParam.
        [Fact]
        public void TransmitterFrequencyTableHoldsOneMarkedRow()
        {
            var rows = new PVZL_Param_Check_20_R();
            rows.AddElements(null);
            Assert.Single(rows);
            Assert.Equal(("3-4", (byte)1, true, false), (rows[0].Col_1, rows[0].bNum, rows[0].cbC, rows[0].bg));
            rows.AddElements(null);
            Assert.Equal(2, rows.Count);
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

        // check_07 fills both tables by bNum 1..6 (Param1..18 on Rэкв, Param19..36 on the cable) and binds each
        // row's formats once (Isbinding); check_04 and check_06 switch on their rows' bNum the same way.
        [Fact]
        public void CheckTablesNumberTheirRowsAsTheChecksSwitchOnThem()
        {
            foreach (var table in new System.Collections.Generic.List<ListParamProverka_Check_07>[] { new PVZL_Param_Check_07(), new PVZL_Param_Check_07_R() })
            {
                Assert.Equal(Enumerable.Range(1, 6).Select(i => (byte)i), table.Select(r => r.bNum));
                Assert.True(table.All(r => !r.Isbinding && r.Col_0_8 == " " && r.Name.Length > 0));
            }
            Assert.Equal(Enumerable.Range(1, 7).Select(i => (byte)i), new PVZL_Param_Check_04().Select(r => r.bNum));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new PVZL_Param_Check_06().Select(r => r.bNum));
            Assert.Equal(new byte[] { 1, 2, 3 }, new PVZL_Param_Check_06_ГСЧ().Select(r => r.bNum));
        }
    }
}
