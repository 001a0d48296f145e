using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using common_sp;
using R64_AKA_KEDR_PRM;
using Xunit;

namespace Tests.P008
{
    public class AkaKedrPrmTests
    {
        // The panel saves Data after each check and 017 loads it back: values, graphs and points come back into the
        // records of their check numbers (a file older than 1.2.10 asks the user first, which needs WPF and isn't
        // run here).
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new AKA_KEDR_PRM_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 15);
            rec.CollectionParam[39] = "0.75";
            rec.CollectionGraph[1] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(0.5, 12));
            Assert.True(data.Save(file));

            var loaded = new AKA_KEDR_PRM_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 15);
            Assert.Equal("0.75", back.CollectionParam[39]);
            Assert.Equal("iVBORw0", back.CollectionGraph[1]);
            Assert.Equal(new System.Windows.Point(0.5, 12), back.CollectionPoints.Single());
            Assert.Equal(data.Count, loaded.Count);
        }

        // check_05 (row 4) keeps its 15-row table in parameters 11..55 of record 4: CheckMain.GetParam tops the record up
        // to its declared size and the window writes only the slots that exist; the panel fills 4.html from Data.
        [Fact]
        public void LineFilterTableReachesItsRecordAndPage()
        {
            var data = new AKA_KEDR_PRM_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 4);
            rec.CheckColl();
            rec.CollectionParam[54] = "-12.5";

            string dir = Path.Combine(Path.GetTempPath(), "p008_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("temp", dir);
            string start = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AKA_KEDR_PRM") + Path.DirectorySeparatorChar;
            string page = proc_sp.PrepareDataHTML(start + "4.html", start, new List<ListParamProverka>(data));
            Assert.Contains("<tr><td>15</td><td>P4_53</td><td>P4_54</td><td>-12.5</td></tr>",
                File.ReadAllText(page, System.Text.Encoding.GetEncoding(1251)));
        }

        // The command frequencies as CheckMain fills them: 16 commands, then 16 more, then 3000, 2880, 3060, 3180.
        static readonly int[] CommandFreq =
            Enumerable.Range(0, 16).Select(i => 1140 + 120 * i)
            .Concat(Enumerable.Range(0, 14).Select(i => 1200 + 120 * i))
            .Concat(new[] { 3000, 2880, 3060, 3180 }).ToArray();

        // check_17 and check_37 list one row per command with its frequency (check_17: "---" for none); check_18 adds
        // КЧ1/КЧ2 as rows 33 and 34.
        [Fact]
        public void CommandTablesShowEachCommandsFrequency()
        {
            var t17 = new AKA_KEDR_PRM_Param_Check_17_R();
            t17.AddElements(CommandFreq, 16);
            var t37 = new AKA_KEDR_PRM_Param_Check_37_R();
            t37.AddElements(CommandFreq.Take(2).ToArray(), 3);
            var t18 = new AKA_KEDR_PRM_Param_Check_18_R();
            t18.AddElements(CommandFreq, 16);

            Assert.Equal(new[] { "1140", "2940" }, new[] { t17[0].Col_2, t17[15].Col_2 });
            Assert.Equal(16, t17.Count);
            var t17Zero = new AKA_KEDR_PRM_Param_Check_17_R();
            t17Zero.AddElements(new[] { 1140, 0 }, 2);
            Assert.Equal("---", t17Zero[1].Col_2);
            Assert.Equal(new[] { "ПА1", "ПА3" }, new[] { t37[0].Col_1, t37[2].Col_1 });
            Assert.Equal(new[] { "1140", "1260", " " }, t37.Select(r => r.Col_2).ToArray());
            Assert.Equal(18, t18.Count);
            Assert.Equal(new byte[] { 16, 33, 34 }, t18.Skip(15).Select(r => r.bNum).ToArray());
            Assert.Equal(new[] { "КЧ1", "3060", "КЧ2", "3180" }, new[] { t18[16].Col_1, t18[16].Col_2, t18[17].Col_1, t18[17].Col_2 });
        }
    }
}
