using System;
using RetomHF64_HAND;
using Xunit;

namespace Tests.P017
{
    /// <summary>The check tables (check_gen, check_test_gen1_in1/in2) and the panorama peak estimate.</summary>
    public class TablesTests
    {
        // check_gen, check_test_gen1_in1 and check_test_gen1_in2 fill their tables with AddElement(-1, ...), write the
        // results of list row i into the slots they read back for bNum i + 1: rows number 1, 2, 3 as they are added.
        [Fact]
        public void RowsAddedOneByOneAreNumberedFromOne()
        {
            var gen = new Param_Check_gen_R();
            var in1 = new Param_Check_test_gen1_in1_R();
            var in2 = new Param_Check_test_gen1_in2_Uвч_R();
            for (int i = 0; i < 3; i++)
            {
                gen.AddElement(-1, "U", "", 200, 3);
                in1.AddElement(-1, "U", "", 200, 3);
                in2.AddElement(-1, "U", "", 200, 3);
            }
            Assert.Equal(new byte[] { 1, 2, 3 }, gen.ConvertAll(r => r.bNum).ToArray());
            Assert.Equal(new byte[] { 1, 2, 3 }, in1.ConvertAll(r => r.bNum).ToArray());
            Assert.Equal(new byte[] { 1, 2, 3 }, in2.ConvertAll(r => r.bNum).ToArray());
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
