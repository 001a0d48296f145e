/*
 * Tests for the DrvRetHF64 driver's parts that work without a driver object. They cover parsing a
 * device's find reply and the program check on the chosen device. They save and load calibration
 * files, and check how a single damaged block is reported. They also check that the ADC1, ADC2 and
 * generator corrections map raw values through piecewise-linear tables, and that auto range picks
 * its range with hysteresis. Each save test writes to a fresh temp file and loads it into a new
 * parameters object with the same RI, so only what was written to the file can come back.
 */
using System;
using System.IO;
using System.Xml;
using DrvRetHF64;
using proc_func_const;
using Xunit;

namespace Tests.P004
{
    public class DrvRetHF64Tests
    {
        // The driver's constructor binds ports, starts its threads and names MessageBox (PresentationFramework), so
        // it can't run under Mono: the tests reach the parts of the driver's jobs that need no driver object.
        const string Reply = "RETOM-VCH64/1.0 id:180 ip-assoc:172.28.47.58 mac-assoc:00:16:E6:47:89:B0 ip-your:192.168.137.58 " +
                             "no-data ret-type:64 fw:1.0.0 ip:192.168.1.85 sm:255.255.0.0 gw:192.168.1.1 state:normal\r\n";

        [Fact]
        public void FindReplyIsParsedAndAReplyWithoutTheMarkerIsRejected()
        {
            // Only the parse is exercised here; the version the program needs is set on the
            // mediator the parser receives.
            var m = new GroupMediator { NeedVersionRetom = new Version(1, 0, 0) };
            // Each value comes from its key in the reply: id gives Number, ip gives IPadress, sm
            // gives Mask, gw gives Gateway, ip-your gives myIPadress and mac-assoc gives PCMAC.
            // The MAC is expected in lower case although the reply has it in upper case.
            RetomInformation ri = CDrvRetom.ParseRIFromString(Reply, m);
            Assert.Equal(new object[] { (ushort)180, "192.168.1.85", "255.255.0.0", "192.168.1.1", "192.168.137.58", "00:16:e6:47:89:b0", "normal" },
                new object[] { ri.Number, ri.IPadress, ri.Mask, ri.Gateway, ri.myIPadress, ri.PCMAC, ri.State });
            // the find window compares this with the version the program needs
            Assert.Equal(new Version(1, 0, 0), ri.GetVerOnlyNumber());

            // A reply that doesn't start with the RETOM-VCH64 marker gives null rather than a
            // partly filled RetomInformation.
            Assert.Null(CDrvRetom.ParseRIFromString("HELLO/1.0 id:180 ip:192.168.1.85", m));
        }

        [Fact]
        public void ProgramWitnessDecidesWorkOrDemo()
        {
            // DriverWorkRegim asks GetSP of the driver's parameters, whose RI is the chosen device.
            var p = new RetomHF64_Parameters();
            // Без прибора работает только программа 0
            Assert.True(p.GetSP(0));
            // With no RI set, any program number other than 0 is refused.
            Assert.False(p.GetSP(1));

            // Выбранный прибор (адрес этой машины) без свидетеля программ - демо
            p.RI = new RetomInformation { IPadress = "127.0.0.1" };
            // Setting RI alone is enough to turn program 0 from allowed to refused.
            Assert.False(p.GetSP(0));
        }

        [Fact]
        public void SavedCoefficientsLoadBack()
        {
            // The loader below gets an equal RI, so a load that checks the device it is tied to
            // sees the same one.
            var ri = new RetomInformation { IPadress = "127.0.0.1", Number = 180 };
            var saved = new RetomHF64_Parameters { RI = ri };
            // Through the ref alias, the writes below change the I_HF table inside saved itself.
            ref var adc = ref saved.ADC2.Koef.Koef_ADC2_I_HF;
            adc.Predel_Hi = new[] { new CalibrKoef { Amin = 0, Amax = 0.5, dKmin = 0, dKmax = 400 }, new CalibrKoef { Amin = 0.5, Amax = 1.5, dKmin = 400, dKmax = 1000 } };
            // The point count is set to match the two-element array, so the saved block holds both
            // points.
            adc.bCount_Koef_Predel_Hi = 2;
            saved.Gen1.Koef.koefF1 = new CalibrKoef { Amin = 100, Amax = 1100, dKmin = 0, dKmax = 1000 };
            // A GUID name keeps parallel or repeated runs from sharing a file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".koef");
            Assert.True(saved.SaveXmlFileCoef(file));

            var p = new RetomHF64_Parameters { RI = ri };
            // The out flag is checked below: a file written by SaveXmlFileCoef and loaded
            // unchanged must leave it false.
            Assert.True(p.LoadXmlFileCoef(file, out bool boNeedOff_boCorrectData));
            var hi = p.ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi;
            // All eight numbers of both segments must survive the round trip, in their order.
            Assert.Equal(new[] { 0, 0.5, 0, 400, 0.5, 1.5, 400, 1000 }, new[] { hi[0].Amin, hi[0].Amax, hi[0].dKmin, hi[0].dKmax, hi[1].Amin, hi[1].Amax, hi[1].dKmin, hi[1].dKmax });
            Assert.Equal(new[] { 100, 1100, 0, 1000.0 }, new[] { p.Gen1.Koef.koefF1.Amin, p.Gen1.Koef.koefF1.Amax, p.Gen1.Koef.koefF1.dKmin, p.Gen1.Koef.koefF1.dKmax });
            Assert.False(boNeedOff_boCorrectData);
            File.Delete(file);
        }

        [Fact]
        public void Generator2VoltagePointsAllLoadBack()
        {
            var ri = new RetomInformation { IPadress = "127.0.0.1", Number = 180 };
            var saved = new RetomHF64_Parameters { RI = ri };
            // AC points carry a frequency as well as the amplitude and code limits, and the assert
            // checks Freq too.
            saved.Gen2.Koef.koefU_AC = new[] { new CalibrKoef { Freq = 1000, Amin = 0, Amax = 1, dKmin = 0, dKmax = 100 }, new CalibrKoef { Freq = 5000, Amin = 1, Amax = 10, dKmin = 100, dKmax = 1000 } };
            saved.Gen2.Koef.koefU_DC = new[] { new CalibrKoef { Amin = 0, Amax = 2, dKmin = 0, dKmax = 200 }, new CalibrKoef { Amin = 2, Amax = 20, dKmin = 200, dKmax = 2000 } };
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".koef");
            Assert.True(saved.SaveXmlFileCoef(file));

            var p = new RetomHF64_Parameters { RI = ri };
            // Both arrays must come back with two points each, not just the first.
            Assert.True(p.LoadXmlFileCoef(file, out _));
            var ac = p.Gen2.Koef.koefU_AC;
            var dc = p.Gen2.Koef.koefU_DC;
            Assert.Equal(new[] { 1000, 0, 1, 0, 100, 5000, 1, 10, 100, 1000.0 }, new[] { ac[0].Freq, ac[0].Amin, ac[0].Amax, ac[0].dKmin, ac[0].dKmax, ac[1].Freq, ac[1].Amin, ac[1].Amax, ac[1].dKmin, ac[1].dKmax });
            Assert.Equal(new[] { 0, 2, 0, 200, 2, 20, 200, 2000.0 }, new[] { dc[0].Amin, dc[0].Amax, dc[0].dKmin, dc[0].dKmax, dc[1].Amin, dc[1].Amax, dc[1].dKmin, dc[1].dKmax });
            File.Delete(file);
        }

        [Fact]
        public void RangeAfterAnEmptyMidRangeLoadsBack()
        {
            var ri = new RetomInformation { IPadress = "127.0.0.1", Number = 180 };
            var saved = new RetomHF64_Parameters { RI = ri };
            // Mid of U_LF_AC is reset to 0 points, so it is saved as an empty element before Hi.
            Assert.Equal(0, saved.ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Mid);
            // The Hi table written after the empty Mid element must still be read; a loader that
            // stopped at the empty element would leave Hi at its default.
            saved.ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi = new[] { new CalibrKoef { Amin = 3, Amax = 30, dKmin = 7, dKmax = 700 } };
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".koef");
            Assert.True(saved.SaveXmlFileCoef(file));

            var p = new RetomHF64_Parameters { RI = ri };
            Assert.True(p.LoadXmlFileCoef(file, out _));
            var hi = p.ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi[0];
            Assert.Equal(new[] { 3, 30, 7, 700.0 }, new[] { hi.Amin, hi.Amax, hi.dKmin, hi.dKmax });
            File.Delete(file);
        }

        // Every damaged file ends in an error dialog, which can't run under Mono; the part before
        // it is the block reader reporting the damaged block.
        [Fact]
        public void DamagedCoefficientBlockIsReported()
        {
            var k = new CalibrKoef();
            // Amax holds "x", which isn't a number, and the block reader is expected to return
            // true for such a damaged block.
            Assert.True(new RetomHF64_Parameters().LoadXmlFileCoefBlockKoef(Reader("<Koef Amin='1.5' Amax='x' Kmin='2'/>"), ref k));
        }

        static XmlTextReader Reader(string xml)
        {
            // Read moves the reader onto the Koef element, which is where the block reader expects
            // to start.
            var r = new XmlTextReader(new StringReader(xml));
            r.Read();
            return r;
        }

        [Fact]
        public void Adc1CorrectionPicksTheSegmentOfTheRawValue()
        {
            var adc = new _ADC1_();
            // Two segments split the raw range 0..1024 at 512 into 0..50 and 50..110.
            adc.Koef.Predel_Hi = new[]
            {
                new CalibrKoef { Amin = 0, Amax = 50, dKmin = 0, dKmax = 512 },
                new CalibrKoef { Amin = 50, Amax = 110, dKmin = 512, dKmax = 1024 },
            };
            double u = 256;
            // 256 lies in the first segment, so 256/512 of the span 0..50 gives 25. 768 lies in
            // the second, so 50 + (768-512)/512·60 gives 80, and u is overwritten with that
            // result. A negative raw value gives 0.
            Assert.Equal(25, adc.CorrectU(ref u), 9);
            u = 768;
            Assert.Equal(80, adc.CorrectU(ref u), 9);
            Assert.Equal(80, u, 9);
            u = -100;
            Assert.Equal(0, adc.CorrectU(ref u));

            // A segment whose dKmin equals dKmax has a zero code span, and the correction must
            // report ERROR_CORRECT instead of a number.
            adc.Koef.Predel_Hi = new[] { new CalibrKoef { Amin = 0, Amax = 1, dKmin = 5, dKmax = 5 } };
            u = 3;
            Assert.Equal(Constants.ERROR_CORRECT, adc.CorrectU(ref u));
        }

        [Fact]
        public void Generator1FrequencyMapsTheRequestOntoTheCalibration()
        {
            var gen = new _Generator1_();
            // The request is taken on the dK axis 0..1000 and mapped to the A axis 100..1100, so
            // 500 becomes 100 + 0.5·1000 = 600.
            gen.Koef.koefF1 = new CalibrKoef { Amin = 100, Amax = 1100, dKmin = 0, dKmax = 1000 };
            double f = 500;
            Assert.True(gen.CorrectF1(ref f));
            Assert.Equal(600, f, 9);
        }

        [Fact]
        public void Generator1SecondFrequencyUsesItsOwnCalibration()
        {
            var gen = new _Generator1_();
            gen.Koef.koefF1 = new CalibrKoef { Amin = 100, Amax = 1100, dKmin = 0, dKmax = 1000 };
            // koefF1 is set as well, so a result of 1000 (0 + 500/1000·2000) proves CorrectF2
            // reads koefF2 and not koefF1.
            gen.Koef.koefF2 = new CalibrKoef { Amin = 0, Amax = 2000, dKmin = 0, dKmax = 1000 };
            double f = 500;
            Assert.True(gen.CorrectF2(ref f));
            Assert.Equal(1000, f, 9);
        }

        [Fact]
        public void Adc2CorrectionUsesTheTableOfTheInstrument()
        {
            var adc = new _ADC2_();
            // I_HF and U_HF get different scales over the same 0..1000 codes: 500 gives 0.5
            // through the current table and 50 through the voltage one.
            adc.Koef.Koef_ADC2_I_HF.Predel_Hi = new[] { new CalibrKoef { Amin = 0, Amax = 1, dKmin = 0, dKmax = 1000 } };
            adc.Koef.Koef_ADC2_U_HF.Predel_Hi = new[] { new CalibrKoef { Amin = 0, Amax = 100, dKmin = 0, dKmax = 1000 } };
            double i = 500, u = 500;
            Assert.Equal(0.5, adc.CorrectParametr(ref i, (byte)syrefen_const.ConstSost.sIinput, (byte)syrefen_const.diap.Diap_hi), 9);
            Assert.Equal(50, adc.CorrectParametr(ref u, (byte)syrefen_const.ConstSost.sUefCurInput, (byte)syrefen_const.diap.Diap_hi), 9);
        }

        [Fact]
        public void Adc2LowFrequencyAcVoltageOnLoUsesTheLoTable()
        {
            // Без загрузки коэффициентов: Lo - 0..3 В, Hi - 0..300 В на 0..1024
            var adc = new _ADC2_();
            // Selecting AC routes the low-frequency voltage input to its AC table; on Lo the
            // default 0..3 V over 0..1024 turns 512 into 1.5.
            adc.ParamADC.bPribor_AC_DC = (byte)syrefen_const.AC_or_DC.AC;
            double u = 512;
            Assert.Equal(1.5, adc.CorrectParametr(ref u, (byte)syrefen_const.ConstSost.sUefInput, (byte)syrefen_const.diap.Diap_lo), 9);
        }

        [Theory]
        [InlineData(1, 1.5, 2, true)]    // выше 1.3 на нижнем пределе - вверх
        [InlineData(2, 1.0, 1, true)]    // ниже 1.2 на верхнем - вниз
        [InlineData(2, 1.25, 2, false)]  // между порогами - остаётся
        public void Adc1RangeIsChosenUpAndDownWithHysteresis(byte predel, double ampl, byte expected, bool changed)
        {
            // The return value says whether predel was changed. At 1.25, between the two
            // thresholds, range 2 stays put.
            Assert.Equal(changed, CorrectParam.CalcPredelAuto(20, ampl, ref predel, 4, null));
            Assert.Equal(expected, predel);
        }
    }
}
