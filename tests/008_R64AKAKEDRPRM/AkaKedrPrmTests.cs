using System.IO;
using System.Linq;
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

        // Save writes a section with no entries as an empty element; the section after it still loads: graphs of a
        // record without values, points of a record without graphs.
        [Fact]
        public void EmptySectionDoesNotHideTheNextOne()
        {
            string file = Path.GetTempFileName();
            var data = new AKA_KEDR_PRM_Param_and_Result();
            var noValues = data.First(t => t.byNumberProv == 15);
            noValues.CollectionParam.Clear();
            noValues.CollectionGraph.Clear();
            noValues.CollectionGraph.Add("iVBORw0");
            var noGraphs = data.First(t => t != noValues);
            noGraphs.CollectionGraph.Clear();
            noGraphs.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            Assert.True(data.Save(file));

            var loaded = new AKA_KEDR_PRM_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);
            Assert.Equal(new[] { "iVBORw0" }, loaded.First(t => t.byNumberProv == 15).CollectionGraph.Cast<string>());
            Assert.Equal(new System.Windows.Point(1000, -3.5), loaded[data.IndexOf(noGraphs)].CollectionPoints.Single());
        }

        // The command frequencies as CheckMain fills them: 16 commands, then 16 more, then 3000, 2880, 3060, 3180.
        static readonly int[] CommandFreq =
            Enumerable.Range(0, 16).Select(i => 1140 + 120 * i)
            .Concat(Enumerable.Range(0, 14).Select(i => 1200 + 120 * i))
            .Concat(new[] { 3000, 2880, 3060, 3180 }).ToArray();

        // check_17 and check_37 keep row bNum in slots 2*bNum-1, 2*bNum of records 16 and 36; check_18 in slots
        // 3*bNum-2..3*bNum of record 17 and its variation in slot 102 + bNum, with КЧ1/КЧ2 as rows 33 and 34 past the
        // 32 commands: every row, as the checks build the tables for 32 commands, needs its own slots in the record.
        [Fact]
        public void EveryTableRowFitsTheRecordOfItsCheck()
        {
            var data = new AKA_KEDR_PRM_Param_and_Result();
            int Count(uint n) => data.Single(t => t.byNumberProv == n).CollectionParam.Count;
            var t17 = new AKA_KEDR_PRM_Param_Check_17_R();
            t17.AddElements(CommandFreq, 32);
            var t37 = new AKA_KEDR_PRM_Param_Check_37_R();
            t37.AddElements(CommandFreq, 32);
            var t18 = new AKA_KEDR_PRM_Param_Check_18_R();
            t18.AddElements(CommandFreq, 32);

            Assert.True(2 * t17.Max(r => r.bNum) <= Count(16));
            Assert.True(2 * t37.Max(r => r.bNum) <= Count(36));
            Assert.Equal(t18.Count, t18.Select(r => r.bNum).Distinct().Count());
            Assert.True(3 * t18.Max(r => r.bNum) < 103 && 102 + t18.Max(r => r.bNum) <= Count(17));
        }
    }
}
