using System;
using RetomHF64_HAND;
using Xunit;

namespace Tests.P017
{
    /// <summary>The check tables (check_gen, check_test_gen1_in1/in2) and the panorama peak estimate.</summary>
    public class TablesTests
    {
        [Fact]
        public void CheckGen_AddElements_FillsFrequenciesThenBlankRows()
        {
            var t = new Param_Check_gen_R();
            t.AddElements(new[] { 1000, 2000, 3000 }, 5);
            Assert.Equal(5, t.Count);
            Assert.Equal("ПА1", t[0].Col_1);
            Assert.Equal("3000", t[2].Col_2);
            Assert.Equal(" ", t[3].Col_2);
            Assert.Equal(new[] { false, true, false, true, false }, t.ConvertAll(r => r.bg).ToArray());
            t.AddElement(-1, "U", "F", 50, 2);
            Assert.Equal(5, t[5].bNum);
            Assert.Equal(50, t[5].dCol_1);
            Assert.Equal(2, t[5].dCol_2);
        }

        [Fact]
        public void CheckTest_AddElement_NumbersPastCount_AndMarksMeasuredRows()
        {
            var t = new Param_Check_test_gen1_in1_R();
            t.AddElements(null, 2);
            Assert.Equal(" ", t[1].Col_2);
            Assert.Equal(double.MinValue, t[1].dCol_1);
            t.AddElement(-1, "U", "F", 50, 2);
            Assert.Equal(3, t[2].bNum);
            Assert.Equal("---", t[2].Col_3);
            Assert.Equal(double.MinValue, t[2].dCol_3);

            var t2 = new Param_Check_test_gen1_in2_Uвч_R();
            t2.AddElements(new[] { 500 }, 3);
            Assert.Equal(3, t2.Count);
            Assert.Equal("500", t2[0].Col_2);
            Assert.Equal(" ", t2[1].Col_2);
        }

        [Fact]
        public void Maximums_CalcAmpl_UsesThePeakAndItsLargerNeighbour()
        {
            double expected = 5 + Math.Sin(Math.PI / 7 * 5) / 4;
            Assert.Equal(expected, new Maximums(1, new double[3], new double[] { 3, 4, 1 }).CalcAmpl(), 12);
            Assert.Equal(expected, new Maximums(1, new double[3], new double[] { 1, 4, 3 }).CalcAmpl(), 12);
            Assert.Equal(double.MinValue, new Maximums(1, new double[2], new double[] { 3, 4 }).CalcAmpl());
            Assert.Equal(double.MinValue, new Maximums(1, 1, 4, 0, 3, 2, 1).CalcAmpl());
        }

        [Fact]
        public void Measurements_ScaleAndOffsetTheAxes_OnlyVoltsScaledInY()
        {
            // Panorama / AFC tables: x = X * divider + offset; y is ConvertVTodB of the raw amplitude, and only
            // type 0 (volts) is multiplied by the Y divider.
            var p = new MeasurementPanorama(10, 0.5, 0, 75, 1, 75, 1000, 2, 5, 0.1);
            Assert.Equal(10005, p.x);
            Assert.Equal(proc_func_const.proc.ConvertVTodB(0.6, 0, 75, 1, 75) * 2, p.y, 9);
            var p4 = new MeasurementPanorama(10, 0.5, 4, 75, 1, 75, 1, 2);
            Assert.Equal(proc_func_const.proc.ConvertVTodB(0.5, 4, 75, 1, 75), p4.y, 9);

            var a = new MeasurementАЧХ(2, 0.5, 0, 75, 1, 400, 1000, 3);
            Assert.Equal(2000, a.x);
            Assert.Equal(proc_func_const.proc.ConvertVTodB(0.5, 0, 75, 1, 400) * 3, a.y, 9);
        }
    }
}
