using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Reflection;
using System.Text;
using proc_func_const;

namespace DrvRetHF64
{
    public partial class RetomHF64_Parameters
    {
        //----------------------------Файлы

        public bool SaveXmlFileCoef(string xmlfile)
        {
            // Writes the whole tree in one pass; any exception, such as a null table or version
            // reached on the way, is caught below, shown as a dialog and reported as false.
            var bResult = true;
            try
            {
                //Запись коэффициентов
                var writer = new XmlTextWriter(xmlfile, Encoding.UTF8);
                // Indented output puts each Koef on its own line; the loader passes over the
                // whitespace nodes this adds because it acts only on element starts and end tags.
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("RETOM-HF64");
                writer.WriteStartElement("Info");
                // RoundtripKind keeps the local time with its offset; the loader never reads this
                // attribute.
                writer.WriteAttributeString("DateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                writer.WriteAttributeString("SoftwareVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                
                // HSV tells the next load whether ConvertCoef must still scale: after a scale it
                // is 1.0.3 and the tables below are written already scaled.
                writer.WriteAttributeString("HardwareSoftVersion", HSV.ToString());
                writer.WriteAttributeString("HardwareHardVersion", HHV.ToString());

                var ss = "0";
                // Without RI the number is written as 0; on load a 0 differs from any non-zero
                // RI.Number, and with no RI at all the loader asks too.
                if (RI != null)
                    ss = RI.Number.ToString(Ci);

                writer.WriteAttributeString("NumberRetom", ss);

                writer.WriteEndElement();
                writer.WriteStartElement("Coeff");

                writer.WriteStartElement("GEN1");

                //Кэф - Генератор 1 - Uвых когда идёт только изменение уровня Uвых (для старой платы)
                if (Gen1.Koef.koefFU == null || Gen1.Koef.koefFU.Length < 1)
                {
                    // GEN1_U is written whenever there is no per-frequency table. The loader's
                    // current GEN1_U case sets koefFU back to null, so a saved single table stays
                    // single after a round trip.
                    writer.WriteStartElement("GEN1_U");
                    writer.WriteAttributeString("Count_Points", Gen1.Koef.koefU.Length.ToString(Ci));
                    for (var i = 0; i < Gen1.Koef.koefU.Length; i++)
                    {
                        writer.WriteStartElement("Koef");
                        writer.WriteAttributeString("N", i.ToString(Ci));
                        writer.WriteAttributeString("Freq", Gen1.Koef.koefU[i].Freq.ToString(Ci));
                        writer.WriteAttributeString("Amin", Gen1.Koef.koefU[i].Amin.ToString(Ci));
                        writer.WriteAttributeString("Amax", Gen1.Koef.koefU[i].Amax.ToString(Ci));
                        writer.WriteAttributeString("Kmin", Gen1.Koef.koefU[i].dKmin.ToString(Ci));
                        writer.WriteAttributeString("Kmax", Gen1.Koef.koefU[i].dKmax.ToString(Ci));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                else
                {
                    //Кэф - Генератор 1 - Uвых когда идёт только изменение уровня Uвых И Fвых (для нового устройства)
                    if (Gen1.Koef.koefFU != null && Gen1.Koef.koefFU.Length != 0)
                    {
                        // Count_Points comes from row 0, and the loader gives every row that size,
                        // so all rows are expected to share row 0's length.
                        writer.WriteStartElement("GEN1_FU");
                        writer.WriteAttributeString("Count_Points", Gen1.Koef.koefFU[0].koefU.Length.ToString(Ci));
                        writer.WriteAttributeString("Count_Points_Freq", Gen1.Koef.koefFU.Length.ToString(Ci));

                        for (var k = 0; k < Gen1.Koef.koefFU.Length; k++)
                        {
                            writer.WriteStartElement("FREQUENCY");
                            writer.WriteAttributeString("N", k.ToString(Ci));
                            writer.WriteAttributeString("Freq", Gen1.Koef.koefFU[k].Freq.ToString(Ci));

                            // The point loop is bounded by Gen1.Koef.koefU.Length; after a GEN1_FU
                            // load that field is the same array as koefFU[0].koefU, so the bound
                            // equals Count_Points.
                            for (var i = 0; i < Gen1.Koef.koefU.Length; i++)
                            {
                                writer.WriteStartElement("Koef");
                                writer.WriteAttributeString("N", i.ToString(Ci));
                                writer.WriteAttributeString("Freq", Gen1.Koef.koefFU[k].koefU[i].Freq.ToString(Ci));
                                writer.WriteAttributeString("Amin", Gen1.Koef.koefFU[k].koefU[i].Amin.ToString(Ci));
                                writer.WriteAttributeString("Amax", Gen1.Koef.koefFU[k].koefU[i].Amax.ToString(Ci));
                                writer.WriteAttributeString("Kmin", Gen1.Koef.koefFU[k].koefU[i].dKmin.ToString(Ci));
                                writer.WriteAttributeString("Kmax", Gen1.Koef.koefFU[k].koefU[i].dKmax.ToString(Ci));
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                }

                //Кэф - Генератор 1 - Fвых
                writer.WriteStartElement("GEN1_F1");
                // GEN1_F1, GEN1_F2 and GEN2_F are single sets with no count;
                // LoadXmlFileCoefBlockKoef reads them back by these four attribute names.
                writer.WriteAttributeString("Amin", Gen1.Koef.koefF1.Amin.ToString(Ci));
                writer.WriteAttributeString("Amax", Gen1.Koef.koefF1.Amax.ToString(Ci));
                writer.WriteAttributeString("Kmin", Gen1.Koef.koefF1.dKmin.ToString(Ci));
                writer.WriteAttributeString("Kmax", Gen1.Koef.koefF1.dKmax.ToString(Ci));
                writer.WriteEndElement();

                //Кэф - Генератор 1 - Fвых НЧ
                writer.WriteStartElement("GEN1_F2");
                writer.WriteAttributeString("Amin", Gen1.Koef.koefF2.Amin.ToString(Ci));
                writer.WriteAttributeString("Amax", Gen1.Koef.koefF2.Amax.ToString(Ci));
                writer.WriteAttributeString("Kmin", Gen1.Koef.koefF2.dKmin.ToString(Ci));
                writer.WriteAttributeString("Kmax", Gen1.Koef.koefF2.dKmax.ToString(Ci));
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteStartElement("GEN2");

                //Кэф - Генератор 2 - Fвых
                writer.WriteStartElement("GEN2_F");
                writer.WriteAttributeString("Amin", Gen2.Koef.koefF.Amin.ToString(Ci));
                writer.WriteAttributeString("Amax", Gen2.Koef.koefF.Amax.ToString(Ci));
                writer.WriteAttributeString("Kmin", Gen2.Koef.koefF.dKmin.ToString(Ci));
                writer.WriteAttributeString("Kmax", Gen2.Koef.koefF.dKmax.ToString(Ci));
                writer.WriteEndElement();

                //Кэф - Генератор 2 - Uвых
                writer.WriteStartElement("GEN2_U_AC");
                // An empty AC table writes GEN2_U_AC with no Count_Points; byte.TryParse(null)
                // then fails on load and the element is read as one point with Freq set from
                // Constants.MAX_FREQ_GEN_2_AC.
                if (Gen2.Koef.koefU_AC.Length > 0)
                {
                    writer.WriteAttributeString("Count_Points", Gen2.Koef.koefU_AC.Length.ToString(Ci));
                    for (var i = 0; i < Gen2.Koef.koefU_AC.Length; i++)
                    {
                        writer.WriteStartElement("Koef");
                        writer.WriteAttributeString("N", i.ToString(Ci));
                        writer.WriteAttributeString("Freq", Gen2.Koef.koefU_AC[i].Freq.ToString(Ci));
                        writer.WriteAttributeString("Amin", Gen2.Koef.koefU_AC[i].Amin.ToString(Ci));
                        writer.WriteAttributeString("Amax", Gen2.Koef.koefU_AC[i].Amax.ToString(Ci));
                        writer.WriteAttributeString("Kmin", Gen2.Koef.koefU_AC[i].dKmin.ToString(Ci));
                        writer.WriteAttributeString("Kmax", Gen2.Koef.koefU_AC[i].dKmax.ToString(Ci));
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                //Кэф - Генератор 2 - Uвых
                writer.WriteStartElement("GEN2_U_DC");
                // DC points are written without Freq, and the loader's DC case reads none.
                if (Gen2.Koef.koefU_DC.Length > 0)
                {
                    writer.WriteAttributeString("Count_Points", Gen2.Koef.koefU_DC.Length.ToString(Ci));
                    for (var i = 0; i < Gen2.Koef.koefU_DC.Length; i++)
                    {
                        writer.WriteStartElement("Koef");
                        writer.WriteAttributeString("N", i.ToString(Ci));
                        writer.WriteAttributeString("Amin", Gen2.Koef.koefU_DC[i].Amin.ToString(Ci));
                        writer.WriteAttributeString("Amax", Gen2.Koef.koefU_DC[i].Amax.ToString(Ci));
                        writer.WriteAttributeString("Kmin", Gen2.Koef.koefU_DC[i].dKmin.ToString(Ci));
                        writer.WriteAttributeString("Kmax", Gen2.Koef.koefU_DC[i].dKmax.ToString(Ci));
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteStartElement("ADC1");
                // ADC1 keeps its frequency set and three ranges inside an ADC1_U_HF wrapper; the
                // loader matches only the inner element names.
                writer.WriteStartElement("ADC1_U_HF");

                //Кэф - АЦП1/2 - Uвых - частота
                writer.WriteStartElement("ADC1_F");
                // The ADC1_F attribute names are crossed: Kmin and Kmax carry Amin and Amax, while
                // Amin and Amax carry dKmin and dKmax. The loader's ADC1_F case swaps the values
                // back after reading, so both sides must change together; e.g. Amin 10 with dKmin
                // 0.5 is written as Kmin 10 and Amin 0.5.
                writer.WriteAttributeString("Kmin", ADC1.Koef.koefF.Amin.ToString(Ci));
                writer.WriteAttributeString("Kmax", ADC1.Koef.koefF.Amax.ToString(Ci));
                writer.WriteAttributeString("Amin", ADC1.Koef.koefF.dKmin.ToString(Ci));
                writer.WriteAttributeString("Amax", ADC1.Koef.koefF.dKmax.ToString(Ci));
                writer.WriteEndElement();

                //Кэф - АЦП1 - Uвых - 3-й предел (когда идёт ток (ВЧ), то включается 3-й предел)
                writer.WriteStartElement("ADC1_Predel_Hi_U_HF");
                // Range loops run to the bCount_ fields, not the array lengths, so each count must
                // not exceed its array; the loader sets count and array together when it
                // allocates.
                writer.WriteAttributeString("Count_Points", ADC1.Koef.bCount_Koef_Predel_Hi.ToString(Ci));
                for (var i = 0; i < ADC1.Koef.bCount_Koef_Predel_Hi; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC1.Koef.Predel_Hi[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC1.Koef.Predel_Hi[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC1.Koef.Predel_Hi[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC1.Koef.Predel_Hi[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //Кэф - АЦП1 - Uвых - 1-й предел
                writer.WriteStartElement("ADC1_Predel_Lo_U_HF");
                // Hi is written before Lo and Mid; the loader dispatches on element names, so
                // their order inside ADC1_U_HF is free.
                writer.WriteAttributeString("Count_Points", ADC1.Koef.bCount_Koef_Predel_Lo.ToString(Ci));
                for (var i = 0; i < ADC1.Koef.bCount_Koef_Predel_Lo; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC1.Koef.Predel_Lo[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC1.Koef.Predel_Lo[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC1.Koef.Predel_Lo[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC1.Koef.Predel_Lo[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //Кэф - АЦП1 - Uвых - 2-й предел
                writer.WriteStartElement("ADC1_Predel_Mid_U_HF");
                // A range with count 0 is still written, with Count_Points 0, which the loader
                // reads as keep the table initKoef made.
                writer.WriteAttributeString("Count_Points", ADC1.Koef.bCount_Koef_Predel_Mid.ToString(Ci));
                for (var i = 0; i < ADC1.Koef.bCount_Koef_Predel_Mid; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC1.Koef.Predel_Mid[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC1.Koef.Predel_Mid[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC1.Koef.Predel_Mid[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC1.Koef.Predel_Mid[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("ADC2");
                // ADC2_U_HF holds one of two forms: per-frequency tables for whichever of Lo, Mid
                // and Hi are filled, or, when none is, only the single-table Hi range. Each load
                // case for one form clears the other, so only one form is active after a load.
                writer.WriteStartElement("ADC2_U_HF");

                //Проведена калибровка по частоте которая работала ранее
                if (ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo > 0 && ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo != null || ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid > 0 && ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid != null || ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi > 0 && ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi != null)
                {
                    //Кэф - АЦП2 - Uвых - Постоянное напряжение - 1-й предел - несколько мест
                    if (ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo > 0 && ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo != null)
                    {
                        // Each filled range writes Count_Points from its row 0 and
                        // Count_Points_Freq from the number of rows, as GEN1_FU does; a range
                        // whose count is 0 or whose array is null is left out.
                        writer.WriteStartElement("ADC2_Predel_Lo_U_HF_MP");
                        writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[0].koefU.Length.ToString(Ci));
                        writer.WriteAttributeString("Count_Points_Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo.Length.ToString(Ci));

                        for (var k = 0; k < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo.Length; k++)
                        {
                            writer.WriteStartElement("FREQUENCY");
                            writer.WriteAttributeString("N", k.ToString(Ci));
                            writer.WriteAttributeString("Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[k].Freq.ToString(Ci));

                            // Here each row's points are bounded by that row's own koefU length.
                            for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[k].koefU.Length; i++)
                            {
                                writer.WriteStartElement("Koef");
                                writer.WriteAttributeString("N", i.ToString(Ci));
                                writer.WriteAttributeString("Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[k].koefU[i].Freq.ToString(Ci));
                                writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[k].koefU[i].Amin.ToString(Ci));
                                writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[k].koefU[i].Amax.ToString(Ci));
                                writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[k].koefU[i].dKmin.ToString(Ci));
                                writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[k].koefU[i].dKmax.ToString(Ci));
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }

                    //Кэф - АЦП2 - Uвых - Постоянное напряжение - 2-й предел - несколько мест
                    if (ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid > 0 && ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid != null)
                    {
                        writer.WriteStartElement("ADC2_Predel_Mid_U_HF_MP");
                        writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[0].koefU.Length.ToString(Ci));
                        writer.WriteAttributeString("Count_Points_Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid.Length.ToString(Ci));

                        for (var k = 0; k < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid.Length; k++)
                        {
                            writer.WriteStartElement("FREQUENCY");
                            writer.WriteAttributeString("N", k.ToString(Ci));
                            writer.WriteAttributeString("Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[k].Freq.ToString(Ci));

                            for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[k].koefU.Length; i++)
                            {
                                writer.WriteStartElement("Koef");
                                writer.WriteAttributeString("N", i.ToString(Ci));
                                writer.WriteAttributeString("Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[k].koefU[i].Freq.ToString(Ci));
                                writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[k].koefU[i].Amin.ToString(Ci));
                                writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[k].koefU[i].Amax.ToString(Ci));
                                writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[k].koefU[i].dKmin.ToString(Ci));
                                writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[k].koefU[i].dKmax.ToString(Ci));
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }

                    //Кэф - АЦП2 - Uвых - Постоянное напряжение - 3-й предел - несколько мест
                    if (ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi > 0 && ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi != null)
                    {
                        writer.WriteStartElement("ADC2_Predel_Hi_U_HF_MP");
                        writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[0].koefU.Length.ToString(Ci));
                        writer.WriteAttributeString("Count_Points_Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi.Length.ToString(Ci));

                        for (var k = 0; k < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi.Length; k++)
                        {
                            writer.WriteStartElement("FREQUENCY");
                            writer.WriteAttributeString("N", k.ToString(Ci));
                            writer.WriteAttributeString("Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[k].Freq.ToString(Ci));

                            for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[k].koefU.Length; i++)
                            {
                                writer.WriteStartElement("Koef");
                                writer.WriteAttributeString("N", i.ToString(Ci));
                                writer.WriteAttributeString("Freq", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[k].koefU[i].Freq.ToString(Ci));
                                writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[k].koefU[i].Amin.ToString(Ci));
                                writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[k].koefU[i].Amax.ToString(Ci));
                                writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[k].koefU[i].dKmin.ToString(Ci));
                                writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[k].koefU[i].dKmax.ToString(Ci));
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                }
                //Проведена калибровка по форме которая работала ранее (или скачаная калибровка)
                else
                {
                    //Кэф - АЦП2 - Uвых - 3-й предел (когда идёт ток (ВЧ), то включается 3-й предел)
                    writer.WriteStartElement("ADC2_Predel_Hi_U_HF");
                    // In the single-table form only the Hi range is saved; Koef_ADC2_U_HF Lo and
                    // Mid are not written even when filled.
                    writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi.ToString(Ci));
                    for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi; i++)
                    {
                        writer.WriteStartElement("Koef");
                        writer.WriteAttributeString("N", i.ToString(Ci));
                        writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_HF.Predel_Hi[i].Amin.ToString(Ci));
                        writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_HF.Predel_Hi[i].Amax.ToString(Ci));
                        writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_HF.Predel_Hi[i].dKmin.ToString(Ci));
                        writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_HF.Predel_Hi[i].dKmax.ToString(Ci));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                // LF AC voltage writes all three ranges; a range with count 0 still appears with
                // Count_Points 0, which the loader treats as keep the existing table.
                writer.WriteStartElement("ADC2_U_LF_AC");

                //Кэф - АЦП2 - Uвых НЧ - Переменное напряжение - 1-й предел
                writer.WriteStartElement("ADC2_Predel_Lo_U_LF_AC");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Lo.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Lo; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Lo[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Lo[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Lo[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Lo[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //Кэф - АЦП2 - Uвых НЧ - Переменное напряжение - 2-й предел
                writer.WriteStartElement("ADC2_Predel_Mid_U_LF_AC");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Mid.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Mid; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Mid[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Mid[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Mid[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Mid[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //Кэф - АЦП2 - Uвых НЧ - Переменное напряжение - 3-й предел
                writer.WriteStartElement("ADC2_Predel_Hi_U_LF_AC");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Hi.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Hi; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();

                // The DC voltage ranges sit inside an ADC2_U_LF_DC_P wrapper but keep
                // ADC2_Predel_*_U_LF_DC names; the loader matches only the inner names, so the
                // wrapper name is never checked.
                writer.WriteStartElement("ADC2_U_LF_DC_P");

                //Кэф - АЦП2 - Uвых НЧ - Постоянное напряжение - 1-й предел
                writer.WriteStartElement("ADC2_Predel_Lo_U_LF_DC");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Lo.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Lo; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Lo[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Lo[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Lo[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Lo[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //Кэф - АЦП2 - Uвых НЧ - Постоянное напряжение - 2-й предел
                writer.WriteStartElement("ADC2_Predel_Mid_U_LF_DC");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Mid.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Mid; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Mid[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Mid[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Mid[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Mid[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //Кэф - АЦП2 - Uвых НЧ - Постоянное напряжение - 3-й предел
                writer.WriteStartElement("ADC2_Predel_Hi_U_LF_DC");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Hi.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Hi; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Hi[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Hi[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Hi[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Hi[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();


                // For currents only Lo and Hi of I_HF and Hi of each LF table are written,
                // although the loader also accepts the Lo LF current ranges.
                writer.WriteStartElement("ADC2_I_HF");

                //Кэф - АЦП2 - Iвых - 1-й предел
                writer.WriteStartElement("ADC2_Predel_Lo_I_HF");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Lo.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Lo; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_I_HF.Predel_Lo[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_I_HF.Predel_Lo[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_I_HF.Predel_Lo[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_I_HF.Predel_Lo[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //Кэф - АЦП2 - Iвых - 2-й предел
                writer.WriteStartElement("ADC2_Predel_Hi_I_HF");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Hi.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Hi; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();

                // LF AC current writes only its Hi range; no Lo element appears here.
                writer.WriteStartElement("ADC2_I_LF_AC");

                //Кэф - АЦП2 - Iвых НЧ - Переменное напряжение - 2-й предел
                writer.WriteStartElement("ADC2_Predel_Hi_I_LF_AC");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Hi.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Hi; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Hi[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Hi[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Hi[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Hi[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();

                // The P and M DC current tables are written as separate wrappers, each with only
                // its Hi range.
                writer.WriteStartElement("ADC2_I_LF_DC_P");

                //Кэф - АЦП2 - Iвых НЧ - Постоянное напряжение - 2-й предел
                writer.WriteStartElement("ADC2_Predel_Hi_I_LF_DC_P");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Hi.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Hi; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();


                writer.WriteStartElement("ADC2_I_LF_DC_M");

                //Кэф - АЦП2 - Iвых НЧ - Постоянное напряжение - 2-й предел
                writer.WriteStartElement("ADC2_Predel_Hi_I_LF_DC_M");
                writer.WriteAttributeString("Count_Points", ADC2.Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Hi.ToString(Ci));
                for (var i = 0; i < ADC2.Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Hi; i++)
                {
                    writer.WriteStartElement("Koef");
                    writer.WriteAttributeString("N", i.ToString(Ci));
                    writer.WriteAttributeString("Amin", ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[i].Amin.ToString(Ci));
                    writer.WriteAttributeString("Amax", ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[i].Amax.ToString(Ci));
                    writer.WriteAttributeString("Kmin", ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[i].dKmin.ToString(Ci));
                    writer.WriteAttributeString("Kmax", ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[i].dKmax.ToString(Ci));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteEndElement();

                //Контакты
                writer.WriteStartElement("Contacts");

                writer.WriteStartElement("K1");
                // Contact times are written multiplied by 1000, e.g. a K1_Rise of 0.005 is saved
                // as 5; on load the number passes through proc.Check_Correct_TimeK before it is
                // stored.
                writer.WriteAttributeString("Rise", (DIGITAL.Param_Out.K1_Rise * 1000).ToString(Ci));
                writer.WriteAttributeString("Fall", (DIGITAL.Param_Out.K1_Fall * 1000).ToString(Ci));
                writer.WriteEndElement();

                writer.WriteStartElement("K2");
                writer.WriteAttributeString("Rise", (DIGITAL.Param_Out.K2_Rise * 1000).ToString(Ci));
                writer.WriteAttributeString("Fall", (DIGITAL.Param_Out.K2_Fall * 1000).ToString(Ci));
                writer.WriteEndElement();

                // These three calls close Contacts, Coeff and the RETOM-HF64 root; the loader's
                // child loops stop at end tags, so every start above needs its matching end.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Flush();
                writer.Close();
            }
            catch
            {
                // Any exception type ends here with a dialog and a false result.
                bResult = false;
                proc.ShowError("Не удалось произвести запись коэффициентов", "Ошибка записи");
            }
            return bResult;
        }

        public bool LoadXmlFileCoefBlockKoef(XmlTextReader reader, ref CalibrKoef koef)
        {
            // Reads Amin, Amax, Kmin and Kmax from the current element into koef. A missing or
            // unparsable attribute leaves its field unchanged and marks the block bad, but the
            // other attributes are still read. Returns true for bad and false for good, the
            // reverse of a TryParse result; an exception also gives true. koef is by ref so the
            // values reach the caller's array entry or field.
            var boBad = false;
            try
            {
                double d;
                if (proc.ReadDoubleTryParse(reader, "Amin", out d, NumberStyles.Number))
                    koef.Amin = d;
                else
                    boBad = true;

                if (proc.ReadDoubleTryParse(reader, "Amax", out d, NumberStyles.Number))
                    koef.Amax = d;
                else
                    boBad = true;

                if (proc.ReadDoubleTryParse(reader, "Kmin", out d, NumberStyles.Number))
                    (koef.dKmin) = d;
                else
                    boBad = true;

                if (proc.ReadDoubleTryParse(reader, "Kmax", out d, NumberStyles.Number))
                    (koef.dKmax) = d;
                else
                    boBad = true;
                return boBad;
            }
            catch (Exception){ return true; }
        }

        bool LoadXmlFileCoefNewBlockKoef(XmlTextReader reader, ref CalibrKoef[] koef, ref byte bCount)
        {
            // Reads a Count_Points block. A count that is not a byte, such as a missing value, -1
            // or 300, reports bad without touching koef; 0 keeps the current array and bCount; any
            // other count replaces both with a new array of that size. Koef children whose N is
            // below the array length fill that entry, and other N values are skipped without
            // marking the block bad. Returns true for bad.
            try
            {
                byte N;
                var boBad = false;
                if (byte.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out N))
                {
                    if (N <= 0)
                    {
                    }
                    else
                    {
                        bCount = N;
                        koef = new CalibrKoef[N];
                    }
                }
                else
                    return true;

                // A self-closing element has no children and no end tag, so reading on would run
                // into the following siblings.
                if (reader.IsEmptyElement)
                    return boBad;

                // Saved Koef elements are self-closing, so this loop sees only Koef starts and
                // ends at the block's own end tag; the caller's next Read moves past it. Another
                // element name also ends the loop, and a Koef with a separate end tag would end it
                // after the first point.
                while ((reader.Read()))
                {
                    if ((reader.NodeType == XmlNodeType.EndElement))
                        break;
                    else if ((reader.NodeType == XmlNodeType.Element))
                        if (reader.Name == "Koef")
                        {
                            if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N))
                                if (N < koef.Length)
                                {
                                    // A point that parses badly marks the block bad while the
                                    // remaining points are still read.
                                    if (LoadXmlFileCoefBlockKoef(reader, ref koef[N]))
                                        boBad = true;
                                }
                        }
                        else
                            break;
                }
                return boBad;
            }
            catch (Exception){ return true; }
        }

        public bool LoadXmlFileCoef(string xmlfile, out bool boNeedOff_boCorrectData)
        {
            // The return value and boLoadGood turn false only when the file cannot be opened or
            // parsed, an attribute throws outside the inner try blocks, or a prompt is declined.
            // Unreadable attributes only set boBad: the load still succeeds, but an error dialog
            // is shown and boNeedOff_boCorrectData comes back true.
            boNeedOff_boCorrectData = false;
            var bResult = true;
            var boBad = false;
            try
            {
                // v stays 0.0 until Info is read, so the root element and anything before Info go
                // through the old-format cases; the root matches none of them and saved files put
                // Info first.
                var v = new Version();
                var v1 = new Version(1, 0, 0, 14);
                byte N;
                double d;

                var reader = new XmlTextReader(xmlfile);
                // A null XmlResolver keeps the reader from resolving external DTDs or entities
                // named in the file.
                reader.XmlResolver = null;

                ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Mid = null;
                ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Mid = 0;

                ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Mid = null;
                ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Mid = 0;

                // No coefficient block from an earlier load survives this call; every table not
                // found in the file comes from the new objects.
                initKoef();

                // Each pass reads one node and acts only on element starts. Cases that consume
                // children with their own Read loops stop on an end tag, and the next Read here
                // steps past it; whitespace, comments and end tags are otherwise ignored.
                while (!reader.EOF)
                {
                    reader.Read();
                    if ((reader.NodeType == XmlNodeType.Element))
                    {
                        if (reader.Name == "Info")
                        {
                            // A missing SoftwareVersion makes new Version(null) throw, and an
                            // unparsable one throws too; both reach the general catch below and
                            // fail the load.
                            var verfile = reader.GetAttribute("SoftwareVersion");
                            v = new Version(verfile);
                            if (Assembly.GetExecutingAssembly().GetName().Version.ToString() != verfile && v < v1 && proc.Declined("Ваш файл коэф имеет старую версию. Некоторые данные могут отражаться неверно. Настоятельно рекомендуется обратиться к разработчикам для обновления файла. Продолжить загрузку файла?"))
                            {
                                reader.Close();
                                // This early exit skips the boBad report and ConvertCoef;
                                // boNeedOff_boCorrectData stays false.
                                return boLoadGood = bResult = false;
                            }
                            SV = v;

                            //прибораю 26.09.13
                            try
                            {
                                var sHSV = reader.GetAttribute("HardwareSoftVersion");
                                // A missing attribute sets 0.9.6, below the 1.0.3 threshold, so
                                // ConvertCoef will scale tables from such files. A malformed value
                                // throws inside this try and leaves HSV as it was.
                                HSV = sHSV != null ? new Version(sHSV) : new Version(0, 9, 6);
                            }
                            catch (Exception) {}

                            var i11 = 0;
                            // When NumberRetom is missing or not an int, TryParse leaves i11 at 0,
                            // both number checks are skipped and the HHV fallback below sees 0.
                            if (int.TryParse(reader.GetAttribute("NumberRetom"), NumberStyles.Integer, Ci, out i11))
                            {
                                // NumberFC keeps the file's number on RI even when it differs from
                                // RI.Number.
                                if (RI != null)
                                    RI.NumberFC = (ushort) i11;

                                //Этот блок не имеет особого смысла, т.к. не дает никакого контроля кэф.
                                //Появилась эта задача, т.к. отображение значения ПО на OnlineDiag не везде отображается правильно
                                if (RI == null || i11 != RI.Number)
                                    if (proc.Declined("Файл коэф не соответствует номеру прибора. Продолжить загрузку файла?"))
                                    {
                                        // Reached when there is no RI or the file's number differs
                                        // from RI.Number and proc.Declined returns true; same exit
                                        // as the version question.
                                        reader.Close();
                                        return boLoadGood = bResult = false;
                                    }
                            }

                            try
                            {
                                var sHHV = reader.GetAttribute("HardwareHardVersion");
                                // Fallback by instrument number: NumberRetom 1300 gives 0.0.2,
                                // while 1215 or a missing number gives 0.0.1. A malformed
                                // attribute throws here and leaves HHV as it was.
                                HHV = sHHV != null ? new Version(sHHV) : i11 > 1215 ? new Version(0, 0, 2) : new Version(0, 0, 1);
                            }
                            catch (Exception){ }
                        }

                        //Если версия кэф меньше 1.0.14
                        if (v < v1)
                        {
                            // Old files have no ADC1_F block, so Amin is set to double.MinValue on
                            // every element as a marker; after the loop that marker makes the ADC1
                            // and GEN2 frequency sets take GEN1_F1's values.
                            ADC1.Koef.koefF.Amin = double.MinValue;
                            // Old files store each table as a single element with Amin, Amax, Kmin
                            // and Kmax. Each case allocates a one-point array, sets its count to 1
                            // and reads that element's attributes into entry 0.
                            switch (reader.Name)
                            {
                                case "GEN2_U_AC":
                                    // The boOld_ flag records that this AC table came from the
                                    // single-point form. Freq comes from
                                    // Constants.MAX_FREQ_GEN_2_AC because this case reads no Freq
                                    // attribute.
                                    Gen2.Koef.boOld_KoefU_AC_111012 = true;
                                    Gen2.Koef.bCount_KoefU_AC = 1;
                                    Gen2.Koef.koefU_AC = new CalibrKoef[Gen2.Koef.bCount_KoefU_AC];
                                    Gen2.Koef.koefU_AC[0].Freq = Constants.MAX_FREQ_GEN_2_AC;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen2.Koef.koefU_AC[0]))
                                        boBad = true;
                                    break;
                                case "GEN2_U_DC":
                                    // The DC table gets the same flag and size but no Freq,
                                    // matching the DC points of the current form.
                                    Gen2.Koef.boOld_KoefU_DC_111012 = true;
                                    Gen2.Koef.bCount_KoefU_DC = 1;
                                    Gen2.Koef.koefU_DC = new CalibrKoef[Gen2.Koef.bCount_KoefU_DC];
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen2.Koef.koefU_DC[0]))
                                        boBad = true;
                                    break;
                                case "GEN2_F":
                                    // Single sets such as GEN2_F, GEN1_F1 and GEN1_F2 have the
                                    // same layout in both forms and are read directly.
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen2.Koef.koefF))
                                        boBad = true;
                                    break;
                                case "GEN1_U":
                                    // Every GEN1 case that builds a table sets
                                    // boNeedCorrectBefor500Hz; the old single point takes Freq
                                    // from Constants.MAX_FREQ_GEN_1.
                                    Gen1.Koef.boNeedCorrectBefor500Hz = true;
                                    Gen1.Koef.boOld_KoefU_101012 = true;
                                    Gen1.Koef.bCount_KoefU = 1;
                                    Gen1.Koef.koefU = new CalibrKoef[Gen1.Koef.bCount_KoefU];
                                    Gen1.Koef.koefU[0].Freq = Constants.MAX_FREQ_GEN_1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefU[0]))
                                        boBad = true;
                                    break;
                                case "GEN1_F1":
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefF1))
                                        boBad = true;
                                    break;
                                case "GEN1_F2":
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefF2))
                                        boBad = true;
                                    break;
                                // Old ADC1 element names lack the _U_HF suffix the current writer
                                // uses, so the current-form cases never see them.
                                case "ADC1_Predel_Lo":
                                    ADC1.Koef.Predel_Lo = new CalibrKoef[1];
                                    ADC1.Koef.bCount_Koef_Predel_Lo = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC1.Koef.Predel_Lo[0]))
                                        boBad = true;
                                    break;
                                case "ADC1_Predel_Mid":
                                    ADC1.Koef.Predel_Mid = new CalibrKoef[1];
                                    ADC1.Koef.bCount_Koef_Predel_Mid = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC1.Koef.Predel_Mid[0]))
                                        boBad = true;
                                    break;
                                case "ADC1_Predel_Hi":
                                    ADC1.Koef.Predel_Hi = new CalibrKoef[1];
                                    ADC1.Koef.bCount_Koef_Predel_Hi = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC1.Koef.Predel_Hi[0]))
                                        boBad = true;
                                    break;

                                //ADC2	
                                case "ADC2_Predel_Lo_U_HF":
                                    // Loading a single-table U_HF range drops all per-frequency
                                    // ranges, so SaveXmlFileCoef writes the single-table form
                                    // afterwards.
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi = null;
                                    ADC2.Koef.Koef_ADC2_U_HF.Predel_Lo = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Lo = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_HF.Predel_Lo[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_U_HF":
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi = null;
                                    ADC2.Koef.Koef_ADC2_U_HF.Predel_Hi = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_HF.Predel_Hi[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Lo_I_HF":
                                    // The old current and LF voltage cases accept Lo and Hi for
                                    // every table, including the Lo LF current ranges that
                                    // SaveXmlFileCoef does not write.
                                    ADC2.Koef.Koef_ADC2_I_HF.Predel_Lo = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Lo = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_HF.Predel_Lo[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_I_HF":
                                    ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Hi = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi[0]))
                                        boBad = true;
                                    break;

                                case "ADC2_Predel_Lo_U_LF_AC":
                                    ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Lo = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Lo = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Lo[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_U_LF_AC":
                                    ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Hi = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Lo_U_LF_DC":
                                    ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Lo = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Lo = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Lo[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_U_LF_DC":
                                    ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Hi = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Hi = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Hi[0]))
                                        boBad = true;
                                    break;

                                case "ADC2_Predel_Lo_I_LF_AC":
                                    ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Lo = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Lo = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Lo[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_I_LF_AC":
                                    ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Hi = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Hi = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Hi[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Lo_I_LF_DC_P":
                                    ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Lo = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_I_LF_DC_P":
                                    ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Hi = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Lo_I_LF_DC_M":
                                    ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Lo = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo[0]))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_I_LF_DC_M":
                                    ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi = new CalibrKoef[1];
                                    ADC2.Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Hi = 1;
                                    if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi[0]))
                                        boBad = true;
                                    break;
                            }
                        }
                        else
                        {
                            switch (reader.Name)
                            {

                                case "K1":
                                    // Fall is read before Rise; a failed read marks the file bad
                                    // and leaves that time as the new DIGITAL block holds it.
                                    if (proc.ReadDoubleTryParse(reader, "Fall", out d, NumberStyles.Number))
                                        DIGITAL.Param_Out.K1_Fall = proc.Check_Correct_TimeK(d, true);
                                    else
                                        boBad = true;

                                    if (proc.ReadDoubleTryParse(reader, "Rise", out d, NumberStyles.Number))
                                        DIGITAL.Param_Out.K1_Rise = proc.Check_Correct_TimeK(d, true);
                                    else
                                        boBad = true;
                                    break;
                                case "K2":
                                    if (proc.ReadDoubleTryParse(reader, "Fall", out d, NumberStyles.Number))
                                        DIGITAL.Param_Out.K2_Fall = proc.Check_Correct_TimeK(d, true);
                                    else
                                        boBad = true;

                                    if (proc.ReadDoubleTryParse(reader, "Rise", out d, NumberStyles.Number))
                                        DIGITAL.Param_Out.K2_Rise = proc.Check_Correct_TimeK(d, true);
                                    else
                                        boBad = true;
                                    break;

                                case "GEN2_U_AC":
                                    // A non-zero byte count replaces the table and marks it as the
                                    // current form; 0 keeps the table from initKoef and still
                                    // reads Koef children into it; a missing or non-byte count
                                    // falls back to the single-point form.
                                    if (byte.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out N))
                                    {
                                        if (N <= 0)
                                        {
                                        }
                                        else
                                        {
                                            Gen2.Koef.boOld_KoefU_AC_111012 = false;
                                            Gen2.Koef.bCount_KoefU_AC = N;
                                            Gen2.Koef.koefU_AC =new CalibrKoef[Gen2.Koef.bCount_KoefU_AC];
                                        }
                                    }
                                    else
                                    {
                                        // Fallback for an element with no usable count, such as
                                        // the empty table SaveXmlFileCoef writes without
                                        // Count_Points.
                                        Gen2.Koef.boOld_KoefU_AC_111012 = true;
                                        Gen2.Koef.bCount_KoefU_AC = 1;
                                        Gen2.Koef.koefU_AC =new CalibrKoef[Gen2.Koef.bCount_KoefU_AC];
                                        Gen2.Koef.koefU_AC[0].Freq = Constants.MAX_FREQ_GEN_2_AC;
                                        if (LoadXmlFileCoefBlockKoef(reader, ref Gen2.Koef.koefU_AC[0]))
                                            boBad = true;
                                        // This break leaves the switch, so the point loop below is
                                        // skipped.
                                        break;
                                    }

                                    // Same child scan as LoadXmlFileCoefNewBlockKoef, except that
                                    // each AC point also reads its own Freq; a missing Freq marks
                                    // the file bad and keeps the earlier value.
                                    while ((reader.Read()))
                                    {
                                        if ((reader.NodeType == XmlNodeType.EndElement))
                                            break;
                                        else if ((reader.NodeType == XmlNodeType.Element))
                                            if (reader.Name == "Koef")
                                            {
                                                if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N))
                                                    if (N < Gen2.Koef.koefU_AC.Length)
                                                    {
                                                        if (LoadXmlFileCoefBlockKoef(reader, ref Gen2.Koef.koefU_AC[N]))
                                                            boBad = true;
                                                        if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                            Gen2.Koef.koefU_AC[N].Freq = d;
                                                        else
                                                            boBad = true;
                                                    }
                                            }
                                            else
                                                break;
                                    }
                                    break;
                                case "GEN2_U_DC":
                                    // Same count handling as GEN2_U_AC, but the single-point
                                    // fallback sets no Freq and the points carry none.
                                    if (byte.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out N))
                                    {
                                        if (N <= 0)
                                        {
                                        }
                                        else
                                        {
                                            Gen2.Koef.boOld_KoefU_DC_111012 = false;
                                            Gen2.Koef.bCount_KoefU_DC = N;
                                            Gen2.Koef.koefU_DC =new CalibrKoef[Gen2.Koef.bCount_KoefU_DC];
                                        }
                                    }
                                    else
                                    {
                                        Gen2.Koef.boOld_KoefU_DC_111012 = true;
                                        Gen2.Koef.bCount_KoefU_DC = 1;
                                        Gen2.Koef.koefU_DC =new CalibrKoef[Gen2.Koef.bCount_KoefU_DC];
                                        if (LoadXmlFileCoefBlockKoef(reader, ref Gen2.Koef.koefU_DC[0]))
                                            boBad = true;
                                        break;
                                    }

                                    while ((reader.Read()))
                                    {
                                        if ((reader.NodeType == XmlNodeType.EndElement))
                                            break;
                                        else if ((reader.NodeType == XmlNodeType.Element))
                                            if (reader.Name == "Koef")
                                            {
                                                if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N))
                                                    if (N < Gen2.Koef.koefU_DC.Length)
                                                        if (LoadXmlFileCoefBlockKoef(reader, ref Gen2.Koef.koefU_DC[N]))
                                                            boBad = true;
                                            }
                                            else
                                                break;
                                    }
                                    break;
                                case "GEN2_F":
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen2.Koef.koefF))
                                        boBad = true;
                                    break;

                                case "GEN1_FU":
                                    // GEN1_FU needs two counts: Count_Points is the number of
                                    // points in each row and Count_Points_Freq the number of
                                    // frequency rows. With 4 and 3, three rows of four points are
                                    // allocated; a missing or zero row count leaves the switch and
                                    // keeps Gen1 as initKoef made it.
                                    if (byte.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out N))
                                    {
                                        var N_U = N;
                                        if (byte.TryParse(reader.GetAttribute("Count_Points_Freq"), NumberStyles.Integer, Ci, out N) == false || N <= 0)
                                            break;

                                        Gen1.Koef.boNeedCorrectBefor500Hz = true;
                                        Gen1.Koef.boOld_KoefU_101012 = false;
                                        Gen1.Koef.bCount_KoefFU = N;
                                        // bCount_KoefU is set to 0 for this form even though koefU
                                        // is later pointed at row 0.
                                        Gen1.Koef.bCount_KoefU = 0;
                                        Gen1.Koef.koefFU = new CalibrKoefFU[Gen1.Koef.bCount_KoefFU];
                                        var j0 = 0;

                                        while (j0 < Gen1.Koef.koefFU.Length)
                                        {
                                            Gen1.Koef.koefFU[j0].koefU = new CalibrKoef[N_U];
                                            j0++;
                                        }
                                    }
                                    else
                                    {
                                        // A missing or non-byte Count_Points falls back to one
                                        // old-form point with Freq from Constants.MAX_FREQ_GEN_1.
                                        Gen1.Koef.boNeedCorrectBefor500Hz = true;
                                        Gen1.Koef.boOld_KoefU_101012 = true;
                                        Gen1.Koef.bCount_KoefU = 1;
                                        Gen1.Koef.koefU =new CalibrKoef[Gen1.Koef.bCount_KoefU];
                                        Gen1.Koef.koefU[0].Freq = Constants.MAX_FREQ_GEN_1;
                                        if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefU[0]))
                                            boBad = true;
                                        break;
                                    }

                                    // The outer loop walks FREQUENCY rows and ends at the GEN1_FU
                                    // end tag or at any other element; for each row with a
                                    // readable N and Freq the inner loop reads its Koef points and
                                    // ends at the row's end tag.
                                    while (reader.Read())
                                    {
                                        if ((reader.NodeType == XmlNodeType.EndElement))
                                            break;
                                        if ((reader.NodeType == XmlNodeType.Element))
                                            if (reader.Name == "FREQUENCY")
                                            {
                                                if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N))
                                                    if (N < Gen1.Koef.koefFU.Length)
                                                    {
                                                        // If a row's Freq cannot be read the file is marked
                                                        // bad and the row is not entered; its first Koef
                                                        // child then reaches the outer loop as a
                                                        // non-FREQUENCY element and ends the whole GEN1_FU
                                                        // scan.
                                                        if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                        {
                                                            Gen1.Koef.koefFU[N].Freq = d;
                                                            while (reader.Read())
                                                            {
                                                                if ((reader.NodeType == XmlNodeType.EndElement))
                                                                    break;
                                                                if ((reader.NodeType == XmlNodeType.Element))
                                                                    if (reader.Name == "Koef")
                                                                    {
                                                                        byte N11;
                                                                        if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N11))
                                                                            if (N11 < Gen1.Koef.koefFU[N].koefU.Length)
                                                                            {
                                                                                // Each point's Freq is read before its coefficients;
                                                                                // a point whose N is not below the row length is
                                                                                // skipped.
                                                                                if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                                                    Gen1.Koef.koefFU[N].koefU[N11].Freq = d;
                                                                                else
                                                                                    boBad = true;

                                                                                if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefFU[N].koefU[N11]))
                                                                                    boBad = true;
                                                                            }
                                                                    }
                                                                    else
                                                                        break;
                                                            }
                                                        }
                                                        else
                                                            boBad = true;
                                                    }
                                            }
                                            else
                                                break;
                                    }

                                    // koefU becomes the same array object as row 0, which gives
                                    // SaveXmlFileCoef's GEN1_FU point loop the row length as its
                                    // bound. Row 0 exists here because this line is reached only
                                    // after a non-zero row count was allocated.
                                    Gen1.Koef.koefU = Gen1.Koef.koefFU[0].koefU;
                                    break;

                                case "GEN1_U":
                                    // A non-zero count switches GEN1 to a single table and clears
                                    // koefFU, which makes SaveXmlFileCoef write GEN1_U rather than
                                    // GEN1_FU; a count of 0 keeps the table from initKoef.
                                    if (byte.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out N))
                                    {
                                        if (N <= 0)
                                        {
                                        }
                                        else
                                        {
                                            Gen1.Koef.boNeedCorrectBefor500Hz = true;
                                            Gen1.Koef.boOld_KoefU_101012 = false;
                                            Gen1.Koef.bCount_KoefU = N;
                                            Gen1.Koef.koefU =new CalibrKoef[Gen1.Koef.bCount_KoefU];
                                            Gen1.Koef.koefFU = null;
                                        }
                                    }
                                    else
                                    {
                                        Gen1.Koef.boNeedCorrectBefor500Hz = true;
                                        Gen1.Koef.boOld_KoefU_101012 = true;
                                        Gen1.Koef.bCount_KoefU = 1;
                                        Gen1.Koef.koefU =new CalibrKoef[Gen1.Koef.bCount_KoefU];
                                        Gen1.Koef.koefU[0].Freq = Constants.MAX_FREQ_GEN_1;
                                        if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefU[0]))
                                            boBad = true;
                                        break;
                                    }

                                    while ((reader.Read()))
                                    {
                                        if ((reader.NodeType == XmlNodeType.EndElement))
                                            break;
                                        else if ((reader.NodeType == XmlNodeType.Element))
                                            if (reader.Name == "Koef")
                                            {
                                                if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N))
                                                    if (N < Gen1.Koef.koefU.Length)
                                                    {
                                                        if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                            Gen1.Koef.koefU[N].Freq = d;
                                                        else
                                                            boBad = true;

                                                        if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefU[N]))
                                                            boBad = true;
                                                    }
                                            }
                                            else
                                                break;
                                    }
                                    break;
                                case "GEN1_F1":
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefF1))
                                        boBad = true;
                                    break;
                                case "GEN1_F2":
                                    if (LoadXmlFileCoefBlockKoef(reader, ref Gen1.Koef.koefF2))
                                        boBad = true;
                                    break;
                                case "ADC1_F":
                                    // Amin and Amax are preset to double.MinValue; an Amin the
                                    // block does not read keeps that marker, and the check after
                                    // the loop then copies GEN1_F1 into the ADC1 and GEN2
                                    // frequency sets.
                                    ADC1.Koef.koefF.Amin = double.MinValue;
                                    ADC1.Koef.koefF.Amax = double.MinValue;
                                    if ((LoadXmlFileCoefBlockKoef(reader, ref ADC1.Koef.koefF)))
                                    {
                                        boBad = true;
                                        // A bad block leaves here and skips the swap below, so its
                                        // values stay in the order they were read.
                                        break;
                                    }

                                    // Undoes the crossed names SaveXmlFileCoef writes: the file's
                                    // Kmin and Kmax, read into dKmin and dKmax, are the real Amin
                                    // and Amax, and its Amin and Amax are the real coefficients.
                                    // E.g. Kmin 10 and Amin 0.5 end as Amin 10 and dKmin 0.5.
                                    var c1 = ADC1.Koef.koefF.Amin;
                                    var c2 = ADC1.Koef.koefF.dKmin;
                                    ADC1.Koef.koefF.dKmin = c1;
                                    ADC1.Koef.koefF.Amin = c2;

                                    c1 = ADC1.Koef.koefF.Amax;
                                    c2 = ADC1.Koef.koefF.dKmax;
                                    ADC1.Koef.koefF.dKmax = c1;
                                    ADC1.Koef.koefF.Amax = c2;
                                    break;
                                    
                                case "ADC1_Predel_Lo_U_HF":
                                    // Current ADC1 ranges use the Count_Points/Koef layout of
                                    // LoadXmlFileCoefNewBlockKoef; a range missing from the file
                                    // keeps the table initKoef made.
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC1.Koef.Predel_Lo, ref ADC1.Koef.bCount_Koef_Predel_Lo))
                                        boBad = true;
                                    break;
                                
                                case "ADC1_Predel_Mid_U_HF":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC1.Koef.Predel_Mid, ref ADC1.Koef.bCount_Koef_Predel_Mid))
                                        boBad = true;
                                    break;
                                
                                case "ADC1_Predel_Hi_U_HF":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC1.Koef.Predel_Hi, ref ADC1.Koef.bCount_Koef_Predel_Hi))
                                        boBad = true;
                                    break;

                                case "ADC2_Predel_Lo_U_HF":
                                    // Choosing a single-table U_HF range drops every per-frequency
                                    // range first; since the per-frequency cases zero these counts
                                    // in turn, whichever form comes last in the file is the one
                                    // kept.
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi = null;
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_HF.Predel_Lo, ref ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Lo))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Mid_U_HF":
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi = null;
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_HF.Predel_Mid, ref ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Mid))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_U_HF":
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid = null;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi = null;
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_HF.Predel_Hi, ref ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Lo_U_HF_MP":
                                    // Both counts must parse and the row count must be above 0
                                    // before anything changes; otherwise the element is ignored
                                    // and its FREQUENCY and Koef children, which match no case,
                                    // are passed over by the outer loop.
                                    if (byte.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out N) == false)
                                        break;
                                    var N1 = N;

                                    if (byte.TryParse(reader.GetAttribute("Count_Points_Freq"), NumberStyles.Integer, Ci, out N) == false || N <= 0)
                                        break;

                                    // Choosing the per-frequency form zeroes the three
                                    // single-table U_HF counts; their arrays stay but read as
                                    // empty, the mirror of what the ADC2_Predel_*_U_HF cases do to
                                    // the per-frequency ranges.
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Lo = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Mid = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi = 0;

                                    // E.g. Count_Points 5 and Count_Points_Freq 3 give three rows,
                                    // each with a five-point koefU.
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo = N;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo =new CalibrKoefFU[ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Lo];
                                    for (var j = 0; j < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo.Length; j++)
                                        ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[j].koefU =new CalibrKoef[N1];

                                    // Rows and points are read exactly as in GEN1_FU: FREQUENCY
                                    // rows by N with their Freq, then Koef points by N with their
                                    // own Freq, skipping out-of-range indexes.
                                    while (reader.Read())
                                    {
                                        if ((reader.NodeType == XmlNodeType.EndElement))
                                            break;
                                        if ((reader.NodeType == XmlNodeType.Element))
                                            if (reader.Name == "FREQUENCY")
                                            {
                                                if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N))
                                                    if (N < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo.Length)
                                                    {
                                                        if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                        {
                                                            ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[N].Freq = d;
                                                            while ((reader.Read()))
                                                            {
                                                                if ((reader.NodeType == XmlNodeType.EndElement))
                                                                    break;
                                                                else if ((reader.NodeType == XmlNodeType.Element))
                                                                    if (reader.Name == "Koef")
                                                                    {
                                                                        byte N11;
                                                                        if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N11))
                                                                            if (N11 < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[N].koefU.Length)
                                                                            {
                                                                                if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[N].koefU[N11].Freq = d;
                                                                                else
                                                                                    boBad = true;

                                                                                if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Lo[N].koefU[N11]))
                                                                                    boBad = true;
                                                                            }
                                                                    }
                                                                    else
                                                                        break;
                                                            }
                                                        }
                                                        else
                                                            boBad = true;
                                                    }
                                            }
                                            else
                                                break;
                                    }
                                    break;
                                case "ADC2_Predel_Mid_U_HF_MP":
                                    if (byte.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out N) == false)
                                        break;
                                    var N2 = N;

                                    if (byte.TryParse(reader.GetAttribute("Count_Points_Freq"), NumberStyles.Integer, Ci, out N) == false || N <= 0)
                                        break;

                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Lo = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Mid = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi = 0;

                                    // Same as the Lo case, for the Mid range; a file may carry any
                                    // mix of the three per-frequency ranges.
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid = N;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid =new CalibrKoefFU[ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Mid];
                                    for (var j = 0; j < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid.Length; j++)
                                        ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[j].koefU =new CalibrKoef[N2];

                                    while (reader.Read())
                                    {
                                        if ((reader.NodeType == XmlNodeType.EndElement))
                                            break;
                                        if ((reader.NodeType == XmlNodeType.Element))
                                            if (reader.Name == "FREQUENCY")
                                            {
                                                if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N))
                                                    if (N < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid.Length)
                                                    {
                                                        if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                        {
                                                            ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[N].Freq = d;
                                                            while (reader.Read())
                                                            {
                                                                if ((reader.NodeType == XmlNodeType.EndElement))
                                                                    break;
                                                                if ((reader.NodeType == XmlNodeType.Element))
                                                                    if (reader.Name == "Koef")
                                                                    {
                                                                        byte N11;
                                                                        if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N11))
                                                                            if (N11 < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[N].koefU.Length)
                                                                            {
                                                                                if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[N].koefU[N11].Freq = d;
                                                                                else
                                                                                    boBad = true;

                                                                                if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Mid[N].koefU[N11]))
                                                                                    boBad = true;
                                                                            }
                                                                    }
                                                                    else
                                                                        break;
                                                            }
                                                        }
                                                        else
                                                            boBad = true;
                                                    }
                                            }
                                            else
                                                break;
                                    }
                                    break;
                                case "ADC2_Predel_Hi_U_HF_MP":
                                    if (byte.TryParse(reader.GetAttribute("Count_Points"), NumberStyles.Integer, Ci, out N) == false)
                                        break;
                                    var N3 = N;

                                    if (byte.TryParse(reader.GetAttribute("Count_Points_Freq"), NumberStyles.Integer, Ci, out N) == false || N <= 0)
                                        break;

                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Lo = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Mid = 0;
                                    ADC2.Koef.Koef_ADC2_U_HF.bCount_Koef_Predel_Hi = 0;

                                    // Same as the Lo case, for the Hi range.
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi = N;
                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi = new CalibrKoefFU[ADC2.Koef.Koef_ADC2_U_HF_new_UF.bCount_Koef_Predel_Hi];
                                    var j1 = 0;

                                    while (j1 < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi.Length)
                                    {
                                        ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[j1].koefU =new CalibrKoef[N3];
                                        j1++;
                                    }

                                    while ((reader.Read()))
                                    {
                                        if ((reader.NodeType == XmlNodeType.EndElement))
                                            break;
                                        else if ((reader.NodeType == XmlNodeType.Element))
                                            if (reader.Name == "FREQUENCY")
                                            {
                                                if (byte.TryParse(reader.GetAttribute("N"), NumberStyles.Integer, Ci, out N))
                                                    if (N < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi.Length)
                                                    {
                                                        if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                        {
                                                            ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[N].Freq = d;
                                                            while (reader.Read())
                                                            {
                                                                if ((reader.NodeType == XmlNodeType.EndElement))
                                                                    break;
                                                                else if ((reader.NodeType == XmlNodeType.Element))
                                                                    if (reader.Name == "Koef")
                                                                    {
                                                                        byte N11;
                                                                        if (byte.TryParse(reader.GetAttribute("N"
                                                                                ), NumberStyles.Integer, Ci, out N11))
                                                                            if (N11 < ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[N].koefU.Length)
                                                                            {
                                                                                if (proc.ReadDoubleTryParse(reader, "Freq", out d, NumberStyles.Number))
                                                                                    ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[N].koefU[N11].Freq = d;
                                                                                else
                                                                                    boBad = true;

                                                                                if (LoadXmlFileCoefBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_HF_new_UF.Predel_Hi[N].koefU[N11]))
                                                                                    boBad = true;
                                                                            }
                                                                    }
                                                                    else
                                                                        break;
                                                            }
                                                        }
                                                        else
                                                            boBad = true;
                                                    }
                                            }
                                            else
                                                break;
                                    }
                                    break;

                                case "ADC2_Predel_Lo_I_HF":
                                    // The remaining ADC2 ranges all use the Count_Points/Koef
                                    // layout; the Lo LF current ranges are accepted here although
                                    // SaveXmlFileCoef does not write them.
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_HF.Predel_Lo, ref ADC2.Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Lo))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_I_HF":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi, ref ADC2.Koef.Koef_ADC2_I_HF.bCount_Koef_Predel_Hi))
                                        boBad = true;
                                    break;

                                case "ADC2_Predel_Lo_U_LF_AC":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Lo, ref ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Lo))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Mid_U_LF_AC":
                                    // Mid LF voltage ranges exist only in the current form; the
                                    // old-format cases have no Mid range for ADC2 LF tables.
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Mid, ref ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Mid))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_U_LF_AC":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi, ref ADC2.Koef.Koef_ADC2_U_LF_AC.bCount_Koef_Predel_Hi))
                                        boBad = true;
                                    break;

                                case "ADC2_Predel_Lo_U_LF_DC":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Lo, ref ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Lo))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Mid_U_LF_DC":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Mid, ref ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Mid))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_U_LF_DC":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Hi, ref ADC2.Koef.Koef_ADC2_U_LF_DC.bCount_Koef_Predel_Hi))
                                        boBad = true;
                                    break;

                                case "ADC2_Predel_Lo_I_LF_AC":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Lo, ref ADC2.Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Lo))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_I_LF_AC":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Hi, ref ADC2.Koef.Koef_ADC2_I_LF_AC.bCount_Koef_Predel_Hi))
                                        boBad = true;
                                    break;

                                case "ADC2_Predel_Lo_I_LF_DC_P":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Lo, ref ADC2.Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Lo))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_I_LF_DC_P":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi, ref ADC2.Koef.Koef_ADC2_I_LF_DC_P.bCount_Koef_Predel_Hi))
                                        boBad = true;
                                    break;

                                case "ADC2_Predel_Lo_I_LF_DC_M":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Lo, ref ADC2.Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Lo))
                                        boBad = true;
                                    break;
                                case "ADC2_Predel_Hi_I_LF_DC_M":
                                    if (LoadXmlFileCoefNewBlockKoef(reader, ref ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi, ref ADC2.Koef.Koef_ADC2_I_LF_DC_M.bCount_Koef_Predel_Hi))
                                        boBad = true;
                                    break;
                            }
                        }
                    }
                }
                // Closes the file once the last node is read, before the post-load steps.
                reader.Close();

                // Runs after every block is read, so it works on this load's final ADC2 tables.
                ADC2.SetLoHiParamAfterLoad();

                // -8.988465674311579E+307 is half of double.MinValue, so the double.MinValue
                // marker set above passes the test; then the ADC1 and GEN2 frequency sets both
                // receive GEN1_F1's values.
                if (ADC1.Koef.koefF.Amin < -8.988465674311579E+307)
                    ADC1.Koef.koefF = Gen2.Koef.koefF = Gen1.Koef.koefF1;
            }
            catch (XmlException ex)
            {
                // Malformed XML sets both boBad and failure, so the user sees this message and
                // then the general read-error message below.
                proc.ShowError(string.Format("Файл коэффициентов поврежден!!!\n{0}", ex.Message), "Ошибка");
                boBad = true;
                bResult = false;
            }
            catch (Exception ex)
            {
                bResult = false;
                // Any other exception, such as a missing file or a bad SoftwareVersion, fails the
                // load without setting boBad.
                proc.ShowError(string.Format("Ошибка чтения или отсутствует файл ({0})", ex.Message), "Не удалось произвести чтение коэффициентов");
            }

            if (boBad)
                proc.ShowError("При чтении файла коэффициентов произошла ошибка. Сообщите разработчикам об ошибке и передайте им файл", "Ошибка чтения");

            // True whenever any value was unreadable or the load failed; one bad Kmin in an
            // otherwise good file gives true here while the method still returns true.
            boNeedOff_boCorrectData = boBad || !bResult;

            // boLoadGood must be set before ConvertCoef runs, because ConvertCoef does nothing
            // unless it is true.
            boLoadGood = bResult;
            if (boLoadGood)
            {
                //21.03.19 Работа с реестром
                proc.SetReesterData((byte)TypeBin.koef_read, xmlfile);

                // Scales the ADC tables when the HSV read from Info shows a version below 1.0.3;
                // after scaling HSV is 1.0.3, so a later save records that.
                ConvertCoef();
            }
            return bResult;
        }

        //Чтение файла настроек программы
        public bool LoadXmlFileSetup(string xmlfile)
        {
            // Reads options from the attributes of each SETUP element; a later SETUP overrides an
            // earlier one. Options go partly into this instance and partly into static Constants
            // flags, which hold for the whole process. Returns false only when opening or reading
            // the file throws.
            var bResult = true;
            try
            {
                int i;
                var reader = new XmlTextReader(xmlfile);
                reader.XmlResolver = null;
                while (!reader.EOF)
                {
                    reader.Read();
                    if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "SETUP"))
                    {
                        // Most options below fall back to 0 or false when missing or not an
                        // integer instead of keeping their previous value, so one file fully
                        // defines them.
                        if (!int.TryParse(reader.GetAttribute("ATLADKO"), NumberStyles.Integer, Ci, out i))
                            iDebug = 0;
                        else
                            iDebug = (uint)i;

                        // Only 1 enables the flag; 2 or -1 count as off.
                        if (!int.TryParse(reader.GetAttribute("AFC_T"), NumberStyles.Integer, Ci, out i))
                            Constants.AFC_T_Enable = false;
                        else
                            Constants.AFC_T_Enable = i == 1;

                        if (!int.TryParse(reader.GetAttribute("AFC_T_PRIBORS"), NumberStyles.Integer, Ci, out i))
                            Constants.AFC_T_Pribors_Enable = false;
                        else
                            Constants.AFC_T_Pribors_Enable = i == 1;

                        // The int is cast to uint, so -1 would wrap to 4294967295.
                        if (!int.TryParse(reader.GetAttribute("RG11"), NumberStyles.Integer, Ci, out i))
                            iRgenFull = 0; //Запуск обычного Ретом-11
                        else
                            iRgenFull = (uint)i;

                        //29.03.19
                        if (proc.ReadInt32TryParse(reader, "CPEDHEE", out i, NumberStyles.Integer))
                            bCMEWEHiE = (byte)i;
                        else
                            bCMEWEHiE = 0;

                        // Byte options take the int through a plain cast, so 300 would be stored
                        // as 44.
                        if (proc.ReadInt32TryParse(reader, "MKB", out i, NumberStyles.Integer))
                            MKB = (byte)i;
                        else
                            MKB = 0;

                        //15.09.16
                        if (proc.ReadInt32TryParse(reader, "DT_IN1", out i, NumberStyles.Integer))
                            bDT_IN1 = (byte)i;
                        if (proc.ReadInt32TryParse(reader, "DT_IN2", out i, NumberStyles.Integer))
                            bDT_IN2 = (byte)i;
                        if (proc.ReadInt32TryParse(reader, "DT_GEN1", out i, NumberStyles.Integer))
                            bDT_GEN1 = (byte)i;
                        if (proc.ReadInt32TryParse(reader, "DT_GEN2", out i, NumberStyles.Integer))
                            bDT_GEN2 = (byte)i;

                        bDT_IN1 = 1;
                        bDT_IN2 = 1;
                        bDT_GEN1 = 1;
                        bDT_GEN2 = 1;

                        // DEB_ options use proc.ReadInt32TryParse; a failed read resets each to 0.
                        if (proc.ReadInt32TryParse(reader, "DEB_ADC1", out i, NumberStyles.Integer))
                            bDEB_ADC1 = (byte)i;
                        else
                            bDEB_ADC1 = 0;

                        if (proc.ReadInt32TryParse(reader, "DEB_ADC2", out i, NumberStyles.Integer))
                            bDEB_ADC2 = (byte)i;
                        else
                            bDEB_ADC2 = 0;

                        if (proc.ReadInt32TryParse(reader, "DEB_GEN1", out i, NumberStyles.Integer))
                            bDEB_GEN1 = (byte)i;
                        else
                            bDEB_GEN1 = 0;

                        // DEB_GEN1_IMP is kept only when ATLADKO set iDebug to exactly 1, which
                        // relies on ATLADKO being read above.
                        if (proc.ReadInt32TryParse(reader, "DEB_GEN1_IMP", out i, NumberStyles.Integer) && iDebug == 1)
                            bDEB_GEN1_IMP = (byte)i;
                        else
                            bDEB_GEN1_IMP = 0;

                        //05.04.19
                        if (!int.TryParse(reader.GetAttribute("RET_6432"), NumberStyles.Integer, Ci, out i))
                            Constants.Ret_6432 = false;
                        else
                            Constants.Ret_6432 = i == 1;


                        if (proc.ReadInt32TryParse(reader, "DEB_GEN2", out i, NumberStyles.Integer))
                            bDEB_GEN2 = (byte)i;
                        else
                            bDEB_GEN2 = 0;

                        if (proc.ReadInt32TryParse(reader, "bDEB_GEN1_K", out i, NumberStyles.Integer))
                            bDEB_GEN1_K = (byte)i;
                        else
                            bDEB_GEN1_K = 0;

                        if (proc.ReadInt32TryParse(reader, "bDEB_UHF_K", out i, NumberStyles.Integer))
                            bDEB_UHF_K = (byte)i;
                        else
                            bDEB_UHF_K = 0;
                    }
                }

                reader.Close();
            }
            catch
            {
                // Any exception gives false; options read before it keep their new values.
                bResult = false;
            }
            return bResult;
        }
    }
}
