using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using DrvRetHF64;
using proc_func_const;
using Xunit;

namespace Tests.P004
{
    public class DrvRetHF64Tests
    {
        // The driver's constructor binds ports and shows message boxes (PresentationFramework) and
        // ReceiveMsg calls Dispatcher.Invoke(Action), which Mono's WindowsBase lacks: the tests take
        // the driver without its constructor and give it the mediator the constructor would.
        sealed class Driver
        {
            public readonly CDrvRetom Drv = (CDrvRetom)FormatterServices.GetUninitializedObject(typeof(CDrvRetom));
            public readonly GroupMediator Mediator = new GroupMediator();
            public readonly List<long[]> Msgs = new List<long[]>();

            public Driver()
            {
                typeof(CDrvRetom).GetField("mediator", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Drv, Mediator);
                Drv._RetomHF64_Parameters_ = new RetomHF64_Parameters();
                Mediator.SignOnMsg((m, c, p1, p2, p3, p4, p5, p6) => Msgs.Add(new[] { m, c }));
            }
        }

        const string Reply = "RETOM-VCH64/1.0 id:180 ip-assoc:172.28.47.58 mac-assoc:00:16:E6:47:89:B0 ip-your:192.168.137.58 " +
                             "no-data ret-type:64 fw:1.0.0 ip:192.168.1.85 sm:255.255.0.0 gw:192.168.1.1 state:normal\r\n";

        [Fact]
        public void FindReplyIsParsedAndAReplyWithoutTheMarkerIsRejected()
        {
            var d = new Driver();
            d.Mediator.NeedVersionRetom = new Version(1, 0, 0);
            string log = null;
            var logged = new ManualResetEvent(false);
            d.Mediator.SignOnMsg((m, c, p1, p2, p3, p4, p5, p6) =>
            {
                if (m == 10001 && p1 is string st && st.StartsWith("От РетомаВЧ")) { log = st; logged.Set(); }
            });

            // GetRIFromString reports the parsed device, then ends in Dispatcher.Invoke, which Mono
            // never returns from: the parse is read from its report.
            new Thread(() => d.Drv.GetRIFromString(Reply)) { IsBackground = true }.Start();
            Assert.True(logged.WaitOne(10000));
            Assert.StartsWith("От РетомаВЧ 180 IP 192.168.1.85, mask 255.255.0.0, ver 1.0.0, IP_PC  192.168.137.58", log);

            Assert.Null(d.Drv.GetRIFromString("HELLO/1.0 id:180 ip:192.168.1.85"));
        }

        [Fact]
        public void ProgramWitnessDecidesWorkOrDemo()
        {
            var d = new Driver();
            // Без прибора работает только программа 0
            Assert.True(d.Drv.DriverWorkRegim(0));
            Assert.False(d.Drv.DriverWorkRegim(1));

            // Выбранный прибор (адрес этой машины) без свидетеля программ - демо
            d.Drv.AcceptRetom(new RetomInformation { IPadress = "127.0.0.1" });
            Assert.Equal("127.0.0.1", d.Drv.GetRI().IPadress);
            Assert.Contains(d.Msgs, m => m[0] == 10001 && m[1] == 100);
            Assert.False(d.Drv.DriverWorkRegim(0));

            d.Drv.DeAcceptRetom(null);
            Assert.Null(d.Drv.GetRI());
            Assert.True(d.Drv.DriverWorkRegim(0));
        }

        [Fact]
        public void SavedCoefficientsLoadBack()
        {
            var d = new Driver();
            var ri = new RetomInformation { IPadress = "127.0.0.1", Number = 180 };
            d.Drv.AcceptRetom(ri);
            d.Drv._RetomHF64_Parameters_.RI = ri;
            ref var adc = ref d.Drv._RetomHF64_Parameters_.ADC2.Koef.Koef_ADC2_I_HF;
            adc.Predel_Hi = new[] { new CalibrKoef { Amin = 0, Amax = 0.5, dKmin = 0, dKmax = 400 }, new CalibrKoef { Amin = 0.5, Amax = 1.5, dKmin = 400, dKmax = 1000 } };
            adc.bCount_Koef_Predel_Hi = 2;
            d.Drv._RetomHF64_Parameters_.Gen1.Koef.koefF1 = new CalibrKoef { Amin = 100, Amax = 1100, dKmin = 0, dKmax = 1000 };
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".koef");
            d.Drv.SaveXmlFileCoef(file);

            d.Drv._RetomHF64_Parameters_ = new RetomHF64_Parameters { RI = ri };
            d.Mediator.boCorrectData = true;
            Assert.True(d.Drv.LoadXmlFileCoef(file));
            var p = d.Drv._RetomHF64_Parameters_;
            var hi = p.ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi;
            Assert.Equal(new[] { 0, 0.5, 0, 400, 0.5, 1.5, 400, 1000 }, new[] { hi[0].Amin, hi[0].Amax, hi[0].dKmin, hi[0].dKmax, hi[1].Amin, hi[1].Amax, hi[1].dKmin, hi[1].dKmax });
            Assert.Equal(new[] { 100, 1100, 0, 1000.0 }, new[] { p.Gen1.Koef.koefF1.Amin, p.Gen1.Koef.koefF1.Amax, p.Gen1.Koef.koefF1.dKmin, p.Gen1.Koef.koefF1.dKmax });
            Assert.True(d.Mediator.boCorrectData);
            Assert.Equal(Path.GetFileName(file), ((object[])d.Mediator.obj)[0]);
            File.Delete(file);
        }

        // Every damaged file ends in an error dialog, which can't run under Mono; the part before
        // it is the block reader reporting the damaged block.
        [Fact]
        public void DamagedCoefficientBlockIsReported()
        {
            var k = new CalibrKoef();
            Assert.True(new RetomHF64_Parameters().LoadXmlFileCoefBlockKoef(Reader("<Koef Amin='1.5' Amax='x' Kmin='2'/>"), ref k));
        }

        static XmlTextReader Reader(string xml)
        {
            var r = new XmlTextReader(new StringReader(xml));
            r.Read();
            return r;
        }

        [Fact]
        public void Adc1CorrectionPicksTheSegmentOfTheRawValue()
        {
            var adc = new _ADC1_();
            adc.Koef.Predel_Hi = new[]
            {
                new CalibrKoef { Amin = 0, Amax = 50, dKmin = 0, dKmax = 512 },
                new CalibrKoef { Amin = 50, Amax = 110, dKmin = 512, dKmax = 1024 },
            };
            double u = 256;
            Assert.Equal(25, adc.CorrectU(ref u), 9);
            u = 768;
            Assert.Equal(80, adc.CorrectU(ref u), 9);
            Assert.Equal(80, u, 9);
            u = -100;
            Assert.Equal(0, adc.CorrectU(ref u));

            adc.Koef.Predel_Hi = new[] { new CalibrKoef { Amin = 0, Amax = 1, dKmin = 5, dKmax = 5 } };
            u = 3;
            Assert.Equal(Constants.ERROR_CORRECT, adc.CorrectU(ref u));
        }

        [Fact]
        public void Generator1FrequencyMapsTheRequestOntoTheCalibration()
        {
            var gen = new _Generator1_();
            gen.Koef.koefF1 = new CalibrKoef { Amin = 100, Amax = 1100, dKmin = 0, dKmax = 1000 };
            double f = 500;
            Assert.True(gen.CorrectF1(ref f));
            Assert.Equal(600, f, 9);
        }

        [Fact]
        public void Adc2CorrectionUsesTheTableOfTheInstrument()
        {
            var adc = new _ADC2_();
            adc.Koef.Koef_ADC2_I_HF.Predel_Hi = new[] { new CalibrKoef { Amin = 0, Amax = 1, dKmin = 0, dKmax = 1000 } };
            adc.Koef.Koef_ADC2_U_HF.Predel_Hi = new[] { new CalibrKoef { Amin = 0, Amax = 100, dKmin = 0, dKmax = 1000 } };
            double i = 500, u = 500;
            Assert.Equal(0.5, adc.CorrectParametr(ref i, (byte)syrefen_const.ConstSost.sIinput, (byte)syrefen_const.diap.Diap_hi), 9);
            Assert.Equal(50, adc.CorrectParametr(ref u, (byte)syrefen_const.ConstSost.sUefCurInput, (byte)syrefen_const.diap.Diap_hi), 9);
        }

        [Theory]
        [InlineData(1, 1.5, 2, true)]    // выше 1.3 на нижнем пределе - вверх
        [InlineData(2, 1.0, 1, true)]    // ниже 1.2 на верхнем - вниз
        [InlineData(2, 1.25, 2, false)]  // между порогами - остаётся
        public void Adc1RangeIsChosenUpAndDownWithHysteresis(byte predel, double ampl, byte expected, bool changed)
        {
            Assert.Equal(changed, CorrectParam.CalcPredelAuto(20, ampl, ref predel, 4, null));
            Assert.Equal(expected, predel);
        }
    }
}
