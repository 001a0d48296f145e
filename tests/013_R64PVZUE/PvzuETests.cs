using System.Linq;
using R64_PVZU_E;
using Xunit;

namespace Tests.P013
{
    // Save and Load of PVZU_E_Param_and_Result name PresentationFramework types (MessageBox, MessageBoxEx) and don't
    // run under Mono; what the panel rests on beneath them is tested here.
    public class PvzuETests
    {
        // The panel opens a check for a row's command number (0..14) and the check keeps its results in the record of
        // that number (CheckMain.SetParam/GetParam, proc_sp's <%Pn-m%> tags); check_09 keeps its second tab in 108.
        // GetParamProverka writes only existing slots: check_07 fills Param1..36 and check_06 three slots a row.
        [Fact]
        public void EveryRowOfTheListHasItsRecordLargeEnoughForItsCheck()
        {
            var data = new PVZU_E_Param_and_Result();
            foreach (uint command in Enumerable.Range(0, 15).Select(i => (uint)i).Concat(new uint[] { 108 }))
                Assert.Equal(1, data.Count(t => t.byNumberProv == command));
            var power = data.Single(t => t.byNumberProv == 6);
            power.CheckColl();
            Assert.True(power.CollectionParam.Count >= 36);
            var carrier = data.Single(t => t.byNumberProv == 5);
            carrier.CheckColl();
            var rows = new PVZU_E_Param_Check_06_R();
            rows.AddElements(null);
            Assert.True(carrier.CollectionParam.Count >= rows.Count * 3);
        }

        // Both tabs of check_09 report their start/stop on the message the wrapper listens on (10009 with 901/902 and
        // the step's check number): check_09_пуск through Msgs, check_09_возврат through MessageType/Communications.
        [Fact]
        public void BothStepsOfCheck09ReportOnTheWrappersMessage()
        {
            Assert.Equal(10009, MessageType.MS_09_BYTE_TO_BYTE);
            Assert.Equal(Msgs._Const_WriteLog, MessageType.MS_09_BYTE_TO_BYTE);
            Assert.Equal(new long[] { Msgs.DO_START, Msgs.DO_STOP },
                new[] { Communications.Driver.Command.MS_INIT_START_CYCLE_COMMUNICATION, Communications.Driver.Command.MS_INIT_STOP_CYCLE_COMMUNICATION });
            Assert.Equal(new long[] { 901, 902 }, new long[] { Msgs.DO_START, Msgs.DO_STOP });
        }

        // check_07 fills rows by bNum: the Rэкв table rows 1..6, the cable table only the output rows 4..6; check_06
        // fills its one carrier row; check_04 four supply rails.
        [Fact]
        public void TablesHoldTheRowsTheirChecksFill()
        {
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, new PVZU_E_Param_Check_07_R().Select(r => r.bNum));
            var cable = new PVZU_E_Param_Check_07();
            Assert.Equal(new byte[] { 4, 5, 6 }, cable.Select(r => r.bNum));
            Assert.All(cable, r => Assert.True(r.boReadOnly_0_8 && r.boReadOnly_1 && r.boReadOnly_1_1 && !r.Isbinding));

            var carriers = new PVZU_E_Param_Check_06_R();
            carriers.AddElements(null);
            Assert.Equal(new[] { "3-4" }, carriers.Select(r => r.Col_1));
            Assert.True(carriers[0].cbC);

            Assert.Equal(new[] { "+5", "+12", "-12", "+24" }, new PVZU_E_Param_Check_04().Select(r => r.Col1));
        }
    }
}
