using System.IO;
using System.Linq;
using R64_PVZU_E;
using Xunit;

namespace Tests.P013
{
    // The check windows need PresentationFramework; what the panel rests on beneath them is tested here.
    public class PvzuETests
    {
        // The panel saves Data after each check and 017 loads it back (LAST.pvzu_e, or a file the user picks). Save
        // writes five sections a record (values, graphs, three point curves) and Load of a file from 1.3.10 on reads
        // all five; an older file (three sections) asks the user first (MessageBoxEx, needs WPF, not run here).
        [Fact]
        public void SavedProtocolLoadsBack()
        {
            string file = Path.GetTempFileName();
            var data = new PVZU_E_Param_and_Result();
            var rec = data.First(t => t.byNumberProv == 9);
            rec.CollectionParam[120] = "12.5";
            rec.CollectionGraph[2] = "iVBORw0";
            rec.CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            rec.CollectionPoints2.Add(new System.Windows.Point(1500, 2));
            rec.CollectionPoints3.Add(new System.Windows.Point(2000, 7));
            Assert.True(data.Save(file));

            var loaded = new PVZU_E_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            var back = loaded.First(t => t.byNumberProv == 9);
            Assert.Equal("12.5", back.CollectionParam[120]);
            Assert.Equal("iVBORw0", back.CollectionGraph[2]);
            Assert.Equal(new System.Windows.Point(1000, -3.5), back.CollectionPoints.Single());
            Assert.Equal(new System.Windows.Point(1500, 2), back.CollectionPoints2.Single());
            Assert.Equal(new System.Windows.Point(2000, 7), back.CollectionPoints3.Single());
            Assert.Equal(data.Count, loaded.Count);
        }

        // Init lists check number 15 twice (the second from uiRetomVarParam); each record loads back into its own.
        [Fact]
        public void BothRecordsOfCheck15LoadBack()
        {
            string file = Path.GetTempFileName();
            var data = new PVZU_E_Param_and_Result();
            data.Where(t => t.byNumberProv == 15).ElementAt(0).CollectionParam[2] = "12.5";
            data.Where(t => t.byNumberProv == 15).ElementAt(1).CollectionParam[0] = "2.1";
            Assert.True(data.Save(file));

            var loaded = new PVZU_E_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal("12.5", loaded.Where(t => t.byNumberProv == 15).ElementAt(0).CollectionParam[2]);
            Assert.Equal("2.1", loaded.Where(t => t.byNumberProv == 15).ElementAt(1).CollectionParam[0]);
        }

        // Save writes a section with no entries as an empty element (<GRAPH_PARAM Count_Param="0" />); the section after
        // it still loads: points of a record without graphs, curve 2 of a record without curve 1.
        [Fact]
        public void EmptySectionDoesNotHideTheNextOne()
        {
            string file = Path.GetTempFileName();
            var data = new PVZU_E_Param_and_Result();
            data.First(t => t.byNumberProv == 13).CollectionPoints.Add(new System.Windows.Point(1000, -3.5));
            data.First(t => t.byNumberProv == 4).CollectionPoints2.Add(new System.Windows.Point(1500, 2));
            Assert.True(data.Save(file));

            var loaded = new PVZU_E_Param_and_Result();
            Assert.True(loaded.Load(file));
            File.Delete(file);

            Assert.Equal(new System.Windows.Point(1000, -3.5), loaded.First(t => t.byNumberProv == 13).CollectionPoints.Single());
            Assert.Equal(new System.Windows.Point(1500, 2), loaded.First(t => t.byNumberProv == 4).CollectionPoints2.Single());
        }

        // On a first start there is no LAST.pvzu_e yet: the default file fails quietly, as in the other parts.
        [Fact]
        public void MissingDefaultProtocolLoadsQuietly()
        {
            Assert.True(new PVZU_E_Param_and_Result().Load("LAST.pvzu_e"));
        }

        // check_06 keeps row bNum of its table in slots 3*bNum-2..3*bNum of record 5, and GetParamProverka writes only
        // the slots the record holds: a row past the record's count loses its results.
        [Fact]
        public void CarrierTableFitsTheRecordOfItsCheck()
        {
            var rows = new PVZU_E_Param_Check_06_R();
            rows.AddElements(null);
            Assert.True(3 * rows.Max(r => r.bNum) <= new PVZU_E_Param_and_Result().Single(t => t.byNumberProv == 5).CollectionParam.Count);
        }
    }
}
