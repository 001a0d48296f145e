/*
 * Keeps the instrument's run-time options, version numbers, calibration blocks and encrypted event
 * records, and answers per-event checks from those records. The bit_revision helpers read fixed
 * three-entry groups from RI, or from a RetomInformation passed in, to detect board variants.
 * GetSP and GetSP_DRV share one path: decrypt btSP and test the event's bit, then, for bVersion
 * above 0 with boTimeBad set, decrypt the btSP_DATE header, update lastRun and errors_count, and
 * compare one slot's timestamp with the current UTC time. GetSP returns a bool, GetSP_DRV a
 * numeric code plus queued messages. ConvertCoef rescales fixed ADC tables once after a good
 * coefficient load.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.IO;
using proc_func_const;

namespace DrvRetHF64
{
    public partial class RetomHF64_Parameters
    {
        //05.10.16
        private readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Only the value 1 is tested here: GetSP_DRV queues its SendMsg status messages through
        /// the dispatcher just when Regim equals 1, so any other value runs the same checks
        /// silently and returns the same codes.
        /// </summary>
        public int Regim; //Режим работы: 1 - реальный, 0 - виртуальне
        /// <summary>
        /// Filled from the ATLADKO attribute by LoadXmlFileSetup, 0 when that attribute is absent
        /// or not an integer. The int is cast to uint, so -1 would become 4294967295, and
        /// LoadXmlFileSetup keeps bDEB_GEN1_IMP only when this field is exactly 1 at that point.
        /// </summary>
        public uint iDebug; //Провести отладку ПО (0-нет, 1-да)
        /// <summary>
        /// Filled from the RG11 setup attribute; the constructor and a missing or non-integer
        /// attribute both leave 0.
        /// </summary>
        public uint iRgenFull; //Режим работы RGEN11
        /// <summary>
        /// Each DEB_ byte is read from the setup attribute of the same name without the b prefix
        /// and reset to 0 when it cannot be read; the int is narrowed by a plain cast, so 258 would
        /// be stored as 2.
        /// </summary>
        public byte bDEB_ADC1; //Режим отладки ADC1 для ПО (2-2pFiz, 1-3pFiz, 0 - режим Ретом-11)
        public byte bDEB_GEN1; //Режим отладки GEN1 для ПО (2-2pFiz, 1-3pFiz, 0 - режим Ретом-11)
        /// <summary>
        /// Unlike the other DEB_ fields, this one keeps its file value only when iDebug was already
        /// 1 as LoadXmlFileSetup reached it; otherwise it is forced to 0.
        /// </summary>
        public byte bDEB_GEN1_IMP;//Режим отладки GEN1 для ПО (2-2pFiz, 1-3pFiz, 0 - режим Ретом-11)
        public byte bDEB_ADC2; //Режим отладки ADC2 для ПО (2-2pFiz, 1-3pFiz, 0 - режим Ретом-11)
        public byte bDEB_GEN2; //Режим отладки GEN2 для ПО (2-2pFiz, 1-3pFiz, 0 - режим Ретом-11)

        public byte bDT_IN1 = 1; //Тип дат ADC1: 1 - младшие разряды в начале; 0 - старшие разряды в начале
        public byte bDT_IN2 = 1; //Тип дат ADC2: 1 - младшие разряды в начале; 0 - старшие разряды в начале
        public byte bDT_GEN1 = 1; //Тип дат GEN1: 1 - младшие разряды в начале; 0 - старшие разряды в начале
        public byte bDT_GEN2 = 1; //Тип дат GEN2: 1 - младшие разряды в начале; 0 - старшие разряды в начале

        /// <summary>
        /// This field and bDEB_UHF_K are read from attributes whose names keep the leading b,
        /// unlike the DEB_ attributes above; a failed read leaves 0.
        /// </summary>
        public byte bDEB_GEN1_K; //Режим отладки GEN1 для ПО (2-2pFiz, 0 - режим Ретом-11/имп)
        public byte bDEB_UHF_K; //Режим отладки ADC2 для ПО (2-2pFiz, 0 - режим Ретом-11/ВЧ-4)

        public byte bRet_6432;//Режим обработки Ретом - 11 для 6 бит на DI1 и 12 - на DI2

        /// <summary>
        /// Loaded from the CPEDHEE setup attribute, 0 when it is missing; values above 255 are cut
        /// to their low byte by the cast.
        /// </summary>
        public byte bCMEWEHiE;//Работа кс схемы 2 массы и Ux - (0,1 - нет - обычный текущий) (2 - нет - новый ГОСТ) (3 - да - 0.7,1.4)(4 - да - 1,1.6)(5 - да - 2.1 - 500 mkОм) (6 - да - 2.1,2.2 - 1000mkOм)

        /// <summary>
        /// Loaded from the MKB setup attribute, 0 when missing or unparsable.
        /// </summary>
        public byte MKB;

        public Version SV_MAIN;    //Версия данных
        /// <summary>
        /// Starts at 1.0.5 and is replaced by the SoftwareVersion found in each coefficient file
        /// that LoadXmlFileCoef reads, old format or not.
        /// </summary>
        public Version SV;    //Версия данных
        /// <summary>
        /// Saved and loaded as the HardwareSoftVersion attribute, 0.9.6 when the file has none.
        /// ConvertCoef compares it with 1.0.3 and raises it to 1.0.3 when it rescales, so a second
        /// call does not scale again and a file saved afterwards carries the raised value.
        /// </summary>
        public Version HSV;   //Универсальная версия ПО Ретом
        /// <summary>
        /// Saved and loaded as HardwareHardVersion; a file without it gets 0.0.2 for instrument
        /// numbers above 1215 and 0.0.1 otherwise.
        /// </summary>
        public Version HHV;   //Версия оборудования

        /// <summary>
        /// With RI null the bit_revision helpers fall back to false or -1, GetSP and GetSP_DRV
        /// answer from iNumber alone, ConvertCoef does nothing, and the coefficient writer stores
        /// instrument number 0.
        /// </summary>
        public proc_func_const.RetomInformation RI;//Информация о компьютере
        public RetomHF64Data RD;    //Буфер данных
        /// <summary>
        /// Decoded as one 16-byte record with type 0; its 32-bit value carries one flag per event,
        /// looked up at iNumber + 1.
        /// </summary>
        public byte[] btSP;//Результат свидетеля - старый вариант
        /// <summary>
        /// Read as a 16-byte header followed by up to ten 16-byte blocks at offsets 16, 32 and so
        /// on up to 160. The header gives a time and an error count and is decoded with type 0; the
        /// blocks are decoded with type 1.
        /// </summary>
        public byte[] btSP_DATE;//Результат свидетеля - новый вариант
        public byte[] btTime;//Синхронизация времени свидетеля для файла
        /// <summary>
        /// Replaced by the header time only when boTimeBad is false; with boTimeBad true it is read
        /// through .Value for logging, so it must hold a value by then.
        /// </summary>
        public uint? lastRun;//Последний запуск
        /// <summary>
        /// Never lowered: it takes the header's count only when that is larger. While it is null
        /// the lifted comparison null &lt; x is false, so it stays null.
        /// </summary>
        public uint? errors_count;//Кол-во ошибок
        /// <summary>
        /// Three-way switch for the dated path: null skips the header and blocks entirely, true
        /// stops after the header with a failure result, false updates lastRun and errors_count and
        /// scans the blocks.
        /// </summary>
        public bool? boTimeBad;//Неверное время от рабочей станции
        public bool? boTime_File;//Неверное время в файле от рабочей станции

        /// <summary>
        /// All five blocks are rebuilt by initKoef, which runs in the constructor and at the start
        /// of every LoadXmlFileCoef; the first four are given this instance.
        /// </summary>
        public _Generator1_ Gen1;
        public _Generator2_ Gen2;
        public _ADC1_ ADC1;
        public _ADC2_ ADC2;
        public _DIGITAL_ DIGITAL;

        /// <summary>
        /// Set only by LoadXmlFileCoef, true when the file was read without an exception or a
        /// declined prompt; ConvertCoef does nothing unless it is true.
        /// </summary>
        public bool boLoadGood;

        //Предложка
        public int GetVersionPCB(proc_func_const.RetomInformation ri)
        {
            // Builds a 0 to 7 number from entries 0, 1 and 2 of bit_revision, entry 0 being the
            // lowest: entries 1, 0, 1 give 1 + 0 + 4 = 5. A null argument falls back to RI, and no
            // info or an array of three or fewer entries gives -1.
            if (ri == null)
                ri = RI;
            if (ri != null && (ri.bit_revision != null && ri.bit_revision.Length > 3))
                return (int)(ri.bit_revision[0] + (ri.bit_revision[1] * 2) + (ri.bit_revision[2] * 4));
            else
                return -1;
        }

        //Предложка - Генератор 1, 2 - предел
        public bool CheckGen12V(proc_func_const.RetomInformation ri)
        {
            // Like the other option checks below, it falls back to RI when given null and answers
            // false without info or when the array is too short. Here entries 21, 22 and 23 must
            // be exactly 0, 1, 0, so at least 24 entries are needed; 0, 1, 1 is already false.
            if (ri == null)
                ri = RI;
            if (ri != null && (ri.bit_revision != null && ri.bit_revision.Length > 23))
                if (ri.bit_revision[21] == 0 && ri.bit_revision[22] == 1 && ri.bit_revision[23] == 0)
                    return true;
                else
                    return false;
            else
                return false;
        }

        //Предложка - АЦП1 - 3-й предел
        public bool ChecADC1_3Predel(proc_func_const.RetomInformation ri)
        {
            // True only for 1, 0, 0 in entries 15 to 17; fewer than 18 entries answer false.
            if (ri == null)
                ri = RI;
            if (ri != null && (ri.bit_revision != null && ri.bit_revision.Length > 17))
                if (ri.bit_revision[15] == 1 && ri.bit_revision[16] == 0 && ri.bit_revision[17] == 0)
                    return true;
                else
                    return false;
            else
                return false;
        }

        //Предложка - АЦП2 - Uнч - 3-й предел
        public bool ChecADC2_3Predel_Uнч(proc_func_const.RetomInformation ri)
        {
            // True only for 0, 0, 1 in entries 9 to 11; fewer than 12 entries answer false.
            if (ri == null)
                ri = RI;
            if (ri != null && (ri.bit_revision != null && ri.bit_revision.Length > 11))
                if (ri.bit_revision[9] == 0 && ri.bit_revision[10] == 0 && ri.bit_revision[11] == 1)
                    return true;
                else
                    return false;
            else
                return false;
        }

        //Предложка - АЦП2 - Uвч - 2-й предел
        public bool ChecADC2_2Predel_Uвч(proc_func_const.RetomInformation ri)
        {
            // True only for 1, 0, 0 in entries 24 to 26; fewer than 27 entries answer false.
            if (ri == null)
                ri = RI;
            if (ri != null && (ri.bit_revision != null && ri.bit_revision.Length > 26))
                if (ri.bit_revision[24] == 1 && ri.bit_revision[25] == 0 && ri.bit_revision[26] == 0)
                    return true;
                else
                    return false;
            else
                return false;
        }

        //Предложка - Генератор 2 - импульс
        public bool CheckGen2_Impuls(proc_func_const.RetomInformation ri)
        {
            // True only for 1, 1, 0 in entries 18 to 20; fewer than 21 entries answer false.
            if (ri == null)
                ri = RI;
            if (ri != null && (ri.bit_revision != null && ri.bit_revision.Length > 20))
                if (ri.bit_revision[18] == 1 && ri.bit_revision[19] == 1 && ri.bit_revision[20] == 0)
                    return true;
                else
                    return false;
            else
                return false;
        }

        //Работа со свидетелем
        public int GetSP_DRV(CDrvRetom drv, int iNumber, byte bVersion = 0)
        {
            // Codes: -1 btSP does not decode; 0 the event's bit is clear; -3 or -4 the btSP_DATE
            // header cannot be copied or decoded; -5 boTimeBad is true; 3 or -6 the event's slot
            // time is or is not at or after now; -7 bVersion is 0 or boTimeBad is null; 8 no slot
            // matched or RI is null, except 5 for RI null and iNumber 0.
            if (RI != null)
            {
                var status = uint.MaxValue;
                byte[] bData;

                // A null result means btSP could not be decoded; that ends the check with -1
                // before any bit is read.
                var uiResult = proc.Decode16(btSP, 0, out bData);
                if (uiResult == null)
                {
                    // Every message goes through BeginInvoke on the calling thread's dispatcher,
                    // so it is sent later and only if that thread processes its dispatcher queue.
                    // The text names iNumber, bVersion and the step, e.g. iNumber 3 and bVersion 1
                    // give gs-31-0.
                    if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs-{0}{1}-0", iNumber, bVersion), null, null, null, null, null)));
                    return -1;
                }

                // Event numbers are offset by one in the flag word: iNumber 0 reads position 1,
                // iNumber 4 position 5.
                status = proc.GetBit(uiResult.Value, iNumber + 1);

                // A clear bit returns 0 at once. Past this block status is non-zero, so each later
                // status == 0 ? a : b yields b.
                if (status == 0)
                {
                    if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs-{0}{1}-1", iNumber, bVersion), null, null, null, null, null)));
                    return status == 0 ? 0 : -2;
                }

                // The dated check needs both a bVersion above 0 and a known boTimeBad; otherwise
                // the method ends with -7.
                if (bVersion > 0 && boTimeBad != null)
                {
                    var trr = new byte[16];
                    try
                    {
                        // Array.Copy throws when btSP_DATE is null or shorter than 16 bytes; the
                        // catch turns that into -3.
                        Array.Copy(btSP_DATE, 0, trr, 0, 16);
                        uiResult = proc.Decode16(trr, 0, out bData);
                    }
                    catch (Exception)
                    {
                        if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs-{0}{1}-2", iNumber, bVersion), null, null, null, null, null)));
                        return -3;
                    }

                    if (uiResult == null)
                    {
                        if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs-{0}{1}-3", iNumber, bVersion), null, null, null, null, null)));
                        // Returns -4, since status is non-zero here.
                        return status == 0 ? 1 : -4;
                    }

                    var xcv = "";
                    // With boTimeBad false the header time is stored as lastRun; with true the
                    // stored lastRun is only turned into text for the log line.
                    if (boTimeBad == false)
                    {
                        if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs+{0}{1}+4", iNumber, bVersion), null, null, null, null, null)));
                        lastRun = uiResult;
                    }
                    else
                    {
                        if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs-{0}{1}+4", iNumber, bVersion), null, null, null, null, null)));
                        // These dates have Unspecified kind, so ToUniversalTime treats them as
                        // local time; the strings feed only the console line.
                        var aa1 = new DateTime(1970, 01, 01, 0, 0, 0);
                        var bb = aa1.AddSeconds(lastRun.Value);
                        var cc = bb.ToUniversalTime();
                        xcv = cc.ToString();
                    }

                    var aa2 = new DateTime(1970, 01, 01, 0, 0, 0);
                    var bb2 = aa2.AddSeconds(uiResult.Value);
                    var cc0 = bb2.ToUniversalTime();
                    var str2 = cc0.ToString();

                    // The error count starts at 0, so a decrypted header shorter than eight bytes
                    // counts as 0 errors; otherwise bytes 4 and 5 supply the low word and the high
                    // word is 0.
                    var byi_3 = 4;
                    uiResult = 0;
                    if (bData.Length > 7)
                    {
                        if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs+{0}{1}+5", iNumber, bVersion), null, null, null, null, null)));
                        ushort fe = proc.MakeUInt16(bData[byi_3++], bData[byi_3++]);
                        ushort hw = proc.MakeUInt16(bData[byi_3++], bData[byi_3++]);
                        hw = 0;

                        uiResult = proc.MakeUInt32(fe, hw);
                    }

                    if (boTimeBad == false)
                    {
                        // errors_count only grows: with 3 stored, a header count of 5 sets 5,
                        // while 2 keeps 3 and logs a bad line.
                        if (errors_count < uiResult)
                        {
                            if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs+{0}{1} {2} {3}+6", iNumber, bVersion, errors_count, uiResult), null, null, null, null, null)));
                            errors_count = uiResult.Value;
                        }
                        else
                        {
                            if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs-{0}{1} {2}+7", iNumber, bVersion, errors_count), null, null, null, null, null)));
                            Console.WriteLine("<< bad от РетомаВЧ  err = " + errors_count);
                        }
                    }
                    else
                    {
                        if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs-{0}{1} {2}+7", iNumber, bVersion, errors_count), null, null, null, null, null)));
                        Console.WriteLine("<< bad от РетомаВЧ  err = " + errors_count);
                    }

                    Console.WriteLine("<< от РетомаВЧ время = " + str2 + "  " + xcv + " err = " + uiResult);

                    // Returns -5, again because status is non-zero.
                    if (boTimeBad == true)
                    {
                        if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gsiii-{0}{1}-8", iNumber, bVersion), null, null, null, null, null)));
                        return status == 0 ? 2 : -5;
                    }

                    // Up to ten blocks follow the header. A copy that runs past the end of
                    // btSP_DATE or a block that does not decode ends the scan, and the method then
                    // falls through to 8.
                    for (var k = 0; k < 10; k++)
                    {
                        try
                        {
                            Array.Copy(btSP_DATE, 16 + 16 * k, trr, 0, 16);
                            // Blocks use type 1 while btSP and the header use type 0; in
                            // Decode16_local only type 0 checks the marker bytes.
                            uiResult = proc.Decode16(trr, 1, out bData);
                        }
                        catch (Exception)
                        {
                            break;
                        }

                        if (uiResult == null)
                        {
                            if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs+{0}{1}-10", iNumber, bVersion), null, null, null, null, null)));
                            break;
                        }

                        byi_3 = 0;
                        // Each block holds four 32-bit slots at bytes 0-3, 4-7, 8-11 and 12-15;
                        // byi_3 moves four bytes per slot and restarts at 0 for every block.
                        for (var i = 0; i < 4; i++)
                        {
                            if (bData.Length >= 16)
                            {
                                ushort fe = proc.MakeUInt16(bData[byi_3++], bData[byi_3++]);
                                ushort hw = proc.MakeUInt16(bData[byi_3++], bData[byi_3++]);

                                uiResult = proc.MakeUInt32(fe, hw);

                                // Slot values below 10000 count as empty: they are skipped without
                                // a verdict, even for the slot that belongs to iNumber.
                                if (uiResult < 10000)
                                {}
                                else
                                {
                                    uint tek;

                                    // tek is the current UTC time in whole seconds since 1970.
                                    // Subtract works on ticks, so the Unspecified-kind epoch lines
                                    // up with the UTC value.
                                    var datenow = new DateTime(1970, 01, 01);
                                    var cc_1 = DateTime.Now;
                                    var cc_2 = cc_1.ToUniversalTime();
                                    var t = cc_2.Subtract(datenow);
                                    tek = (uint)Math.Floor(t.TotalSeconds);
                                    Console.WriteLine(uiResult + " " + tek);

                                    var cc1 = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                                    var dd1 = cc1.AddSeconds(uiResult.Value);
                                    var xcv_1 = dd1.ToString();
                                    // bp is true when the slot's time is now or later, e.g. slot
                                    // 1700000100 against tek 1700000000.
                                    var bp = uiResult >= tek;

                                    if (Regim == 1) Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => drv.SendMsg(10001, 1, string.Format("gs+{0}{1} {2}+9", iNumber, bVersion, uiResult >= tek ? 0 : 1), null, null, null, null, null)));

                                    Console.WriteLine(bp + " " + k + " " + i + " " + xcv_1);

                                    var cc2 = new DateTime(1970, 01, 01, 0, 0, 0);
                                    var dd2 = cc2.AddSeconds(uiResult.Value);
                                    var cc2_2 = dd2.ToUniversalTime();
                                    var xcv_2 = cc2_2.ToString();

                                    Console.WriteLine(bp + " " + k + " " + i + " >" + xcv_2);

                                    // Only some slots belong to events: block 0 slots 1 and 3 are
                                    // Tohk and Tohn, block 1 Uhk and Uhn, block 2 Knagk and Knagn,
                                    // block 3 slot 1 Pno. The first slot whose event equals
                                    // iNumber returns 3 when bp holds and -6 otherwise; blocks 4
                                    // to 9 and the other slots never decide.
                                    switch (k)
                                    {
                                        case 0:
                                            switch (i)
                                            {
                                                case 1:
                                                    if (iNumber == (int)RetEvents.Tohk)
                                                        return bp ? 3 : -6;
                                                    break;
                                                case 3:
                                                    if (iNumber == (int)RetEvents.Tohn)
                                                        return bp ? 3 : -6;
                                                    break;
                                            }
                                            break;
                                        case 1:
                                            switch (i)
                                            {
                                                case 1:
                                                    if (iNumber == (int)RetEvents.Uhk)
                                                        return bp ? 3 : -6;
                                                    break;

                                                case 3:
                                                    if (iNumber == (int)RetEvents.Uhn)
                                                        return bp ? 3 : -6;
                                                    break;
                                            }
                                            break;
                                        case 2:
                                            switch (i)
                                            {
                                                case 1:
                                                    if (iNumber == (int)RetEvents.Knagk)
                                                        return bp ? 3 : -6;
                                                    break;
                                                case 3:
                                                    if (iNumber == (int)RetEvents.Knagn)
                                                        return bp ? 3 : -6;
                                                    break;
                                            }
                                            break;
                                        case 3:
                                            switch (i)
                                            {
                                                case 3:
                                                    break;
                                                case 1:
                                                    if (iNumber == (int)RetEvents.Pno)
                                                        return bp ? 3 : -6;
                                                    break;
                                            }
                                            break;
                                    }

                                    // The rest of the slot body only prints: it turns the slot
                                    // time into local text, encodes the current local-clock and
                                    // UTC second counts with proc.Сode16, decodes them again and
                                    // prints the results in several time conversions.
                                    datenow = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Local);
                                    var dd = datenow.AddSeconds(uiResult.Value).ToLocalTime();
                                    var xcv_0 = dd.ToString();
                                    Console.WriteLine(k + " " + i + " <" + xcv_0);

                                    var cc = DateTime.Now;
                                    var result1_ = cc.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                    var result11 = (uint)result1_.TotalSeconds;

                                    cc = DateTime.UtcNow;
                                    var result2_ = cc.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                    var result21 = (uint)result2_.TotalSeconds;

                                    byte[] rr;
                                    var temp1 = proc.Decode16(proc.Сode16(new[] {result11, result21}, 1), 1, out rr);

                                    ushort fe1 = proc.MakeUInt16(rr[4], rr[5]);
                                    ushort ff11 = proc.MakeUInt16(rr[6], rr[7]);
                                    var result3 = proc.MakeUInt32(fe1, ff11);


                                    cc1 = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                                    dd1 = cc1.AddSeconds(temp1.Value);
                                    xcv_1 = dd1.ToUniversalTime().ToString();

                                    cc2 = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                                    dd2 = cc2.AddSeconds(temp1.Value);
                                    xcv_2 = dd2.ToLocalTime().ToString();

                                    Console.WriteLine(k + " " + i + " " + xcv_1 + "><" + xcv_2);



                                    var cc3 = new DateTime(1970, 01, 01, 0, 0, 0);
                                    var dd3 = cc3.AddSeconds(result3);
                                    var result4 = dd3.ToUniversalTime();
                                    var result41 = result4.ToString();

                                    var cc4 = new DateTime(1970, 01, 01, 0, 0, 0);
                                    var dd4 = cc4.AddSeconds(result3);
                                    var result5 = dd4.ToLocalTime();
                                    var result51 = result5.ToString();

                                    Console.WriteLine(k + " " + i + " " + result41 + "<>" + result51);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached when bVersion is 0 or boTimeBad is null; status is non-zero here, so
                    // -7.
                    return status == 0 ? 4 : -7;
                }
            }
            else if (iNumber == 0)
            {
                // Without a RetomInformation only event 0 gets a code of its own.
                return 5;
            }

            return 8;
        }

        //Работа со свидетелем
        public bool GetSP(int iNumber, byte bVersion = 0)
        {
            // Same steps as GetSP_DRV without messages, returned as a bool. True when the event's
            // bit is clear or its slot time is now or later; false for an undecodable btSP, a
            // header problem, boTimeBad true, bVersion 0, boTimeBad null, a past slot time or no
            // matching slot. With RI null only iNumber 0 gives true.
            if (RI != null)
            {
                var status = uint.MaxValue;
                byte[] bData;
                var s_data = proc.Decode16(btSP, 0, out bData);
                if (s_data != null)
                {
                    status = proc.GetBit(s_data.Value, iNumber + 1);

                    if (status == 0)
                    {
                        // status is 0 here, so this is always true; every later status == 0 test
                        // is false.
                        return status == 0;
                    }

                    if (bVersion > 0 && boTimeBad != null)
                    {
                        var trr = new byte[16];

                        try
                        {
                            Array.Copy(btSP_DATE, 0, trr, 0, 16);
                            s_data = proc.Decode16(trr, 0, out bData);
                        }
                        catch (Exception) { return false; }

                        if (s_data == null)
                            return status == 0;

                        string str = "";
                        if(boTimeBad == false)
                        {
                            lastRun = s_data;
                        }
                        else
                        {
                            DateTime aa1 = new DateTime(1970,01,01,0,0,0);
                            DateTime bb = aa1.AddSeconds(lastRun.Value);
                            DateTime cc = bb.ToUniversalTime();
                            str = cc.ToString();
                        }

                        DateTime aa2 = new DateTime(1970, 01, 01, 0, 0, 0);
                        DateTime bb2 = aa2.AddSeconds(s_data.Value);
                        DateTime cc0 = bb2.ToUniversalTime();
                        string str2 = cc0.ToString();

                        int byi_3 = 4;
                        s_data = 0;
                        if (bData.Length > 7)
                        {
                            ushort fe = proc.MakeUInt16(bData[byi_3++], bData[byi_3++]);
                            ushort hw = proc.MakeUInt16(bData[byi_3++], bData[byi_3++]);
                            hw = 0;

                            s_data = proc.MakeUInt32(fe, hw);
                        }

                        // Same rule as GetSP_DRV: errors_count is replaced only by a larger count
                        // and stays null if it was null.
                        if (boTimeBad == false)
                        {
                            if (errors_count < s_data)
                            {
                                errors_count = s_data.Value;
                            }
                            else
                            {
                                Console.WriteLine("<< bad от РетомаВЧ  err = " + errors_count);
                            }
                        }
                        else
                        {
                            Console.WriteLine("<< bad от РетомаВЧ  err = " + errors_count);
                        }

                        Console.WriteLine("<< от РетомаВЧ время = " + str2 + "  " + str + " err = " + s_data);
                        
                        if (boTimeBad == true)
                            return status == 0;
                        
                        for (var k = 0; k < 10; k++)
                        {
                            try
                            {
                                Array.Copy(btSP_DATE, 16 + 16 * k, trr, 0, 16);
                                s_data = proc.Decode16(trr, 1, out bData);
                            }
                            catch (Exception) { break; }
                            if (s_data == null)
                                break;

                            byi_3 = 0;
                            for (var i = 0; i < 4; i++)
                            {
                                if (bData.Length >= 16)
                                {
                                    ushort fe = proc.MakeUInt16(bData[byi_3++], bData[byi_3++]);
                                    ushort hw = proc.MakeUInt16(bData[byi_3++], bData[byi_3++]);

                                    s_data = proc.MakeUInt32(fe, hw);

                                    if (s_data < 10000)
                                    { }
                                    else
                                    {
                                        uint tek;

                                        var datenow = new DateTime(1970, 01, 01);
                                        var cc = DateTime.Now;
                                        var dd = cc.ToUniversalTime();
                                        var t = dd.Subtract(datenow);
                                        tek = (uint)Math.Floor(t.TotalSeconds);
                                        Console.WriteLine(s_data + " " + tek);

                                        var cc1 = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                                        var dd1 = cc1.AddSeconds(s_data.Value);
                                        var xcv_1 = dd1.ToString();
                                        var bp = s_data >= tek;

                                        Console.WriteLine(bp + " " + k + " " + i + " " + xcv_1);

                                        var cc2 = new DateTime(1970, 01, 01, 0, 0, 0);
                                        var dd2 = cc2.AddSeconds(s_data.Value);
                                        var cc2_2 = dd2.ToUniversalTime();
                                        var xcv_2 = cc2_2.ToString();

                                        Console.WriteLine(bp + " " + k + " " + i + " >" + xcv_2);

                                        // Slot-to-event mapping matches GetSP_DRV; the first
                                        // matching slot returns bp directly.
                                        switch (k)
                                        {
                                            case 0:
                                                switch (i)
                                                {
                                                    case 1:
                                                        if (iNumber == (int)RetEvents.Tohk)
                                                            return bp;
                                                        break;
                                                    case 3:
                                                        if (iNumber == (int)RetEvents.Tohn)
                                                            return bp;
                                                        break;
                                                }
                                                break;
                                            case 1:
                                                switch (i)
                                                {
                                                    case 1:
                                                        if (iNumber == (int)RetEvents.Uhk)
                                                            return bp;
                                                        break;

                                                    case 3:
                                                        if (iNumber == (int)RetEvents.Uhn)
                                                            return bp;
                                                        break;
                                                }
                                                break;
                                            case 2:
                                                switch (i)
                                                {
                                                    case 1:
                                                        if (iNumber == (int)RetEvents.Knagk)
                                                            return bp;
                                                        break;
                                                    case 3:
                                                        if (iNumber == (int)RetEvents.Knagn)
                                                            return bp;
                                                        break;
                                                }
                                                break;
                                            case 3:
                                                switch (i)
                                                {
                                                    case 1:
                                                        if (iNumber == (int)RetEvents.Pno)
                                                            return bp;
                                                        break;
                                                }
                                                break;
                                        }

                                        datenow = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Local);
                                        dd = datenow.AddSeconds(s_data.Value).ToLocalTime();
                                        var xcv = dd.ToString();
                                        Console.WriteLine(k + " " + i + " <" + xcv);

                                        cc = DateTime.Now;
                                        var result1_ = cc.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                        var result11 = (uint)result1_.TotalSeconds;

                                        cc = DateTime.UtcNow;
                                        var result2_ = cc.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                        var result21 = (uint)result2_.TotalSeconds;

                                        byte[] rr;
                                        var temp1 = proc.Decode16(proc.Сode16(new[] {result11, result21}, 1), 1, out rr);

                                        ushort fe1 = proc.MakeUInt16(rr[4], rr[5]);
                                        ushort ff11 = proc.MakeUInt16(rr[6], rr[7]);
                                        var result3 = proc.MakeUInt32(fe1, ff11);

                                        cc1 = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                                        dd1 = cc1.AddSeconds(temp1.Value);
                                        xcv_1 = dd1.ToUniversalTime().ToString();

                                        cc2 = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                                        dd2 = cc2.AddSeconds(temp1.Value);
                                        xcv_2 = dd2.ToLocalTime().ToString();

                                        Console.WriteLine(k + " " + i + " " + xcv_1 + "><" + xcv_2);

                                        var cc3 = new DateTime(1970, 01, 01, 0, 0, 0);
                                        var dd3 = cc3.AddSeconds(result3);
                                        var result4 = dd3.ToUniversalTime();
                                        var result41 = result4.ToString();

                                        var cc4 = new DateTime(1970, 01, 01, 0, 0, 0);
                                        var dd4 = cc4.AddSeconds(result3);
                                        var result5 = dd4.ToLocalTime();
                                        var result51 = result5.ToString();

                                        Console.WriteLine(k + " " + i + " " + result41 + "<>" + result51);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return status == 0;
                    }
                }
            }
            else if (iNumber == 0)
            {
                return true;
            }

            return false;
        }

        //Преобразование свидетеля
        private byte[] Сode16_local(uint[] ui32, int iType = 1)
        {
            // Builds a 16-byte plain block and encrypts it. Bytes not written below keep values
            // from a new Random, so encoding the same numbers twice gives different blocks. Type 1
            // writes fixed marker bytes at 8-11 and 13-15, leaving byte 12 random; ui32[0] fills
            // bytes 0-3 and ui32[1] bytes 4-7, low word first, in the order Decode16_local reads
            // them back. A null or short ui32 leaves those bytes random.
            var rnd = new Random();
            var result0 = new byte[16];
            rnd.NextBytes(result0);

            if (iType == 1)
            {
                result0[8] = 20;
                result0[9] = 38;
                result0[10] = 65;
                result0[11] = 1;

                result0[13] = 23;
                result0[14] = 50;
                result0[15] = 1;
            }

            if (ui32 != null)
            {
                if (ui32.Length != 0)
                {
                    result0[0] = proc.LoByte(proc.LoWord((int)ui32[0]));
                    result0[1] = proc.HiByte(proc.LoWord((int)ui32[0]));
                    result0[2] = proc.LoByte(proc.HiWord((int)ui32[0]));
                    result0[3] = proc.HiByte(proc.HiWord((int)ui32[0]));
                }
                if (ui32.Length > 1)
                {
                    result0[4] = proc.LoByte(proc.LoWord((int)ui32[1]));
                    result0[5] = proc.HiByte(proc.LoWord((int)ui32[1]));
                    result0[6] = proc.LoByte(proc.HiWord((int)ui32[1]));
                    result0[7] = proc.HiByte(proc.HiWord((int)ui32[1]));
                }
            }

            // Decode16_local builds the same IV byte for byte and uses the same key; change both
            // together or blocks stop decoding.
            var btIV = new byte[16];

            btIV[0] = (byte)0;
            btIV[1] = (byte)0;
            btIV[2] = (byte)0;
            btIV[3] = (byte)0;
            btIV[4] = (byte)0;
            btIV[5] = (byte)0;
            btIV[6] = (byte)0;
            btIV[7] = (byte)0;
            btIV[8] = (byte)0;
            btIV[9] = (byte)0;
            btIV[10] = (byte)0;
            btIV[11] = (byte)0;
            btIV[12] = (byte)0;
            btIV[13] = (byte)0;
            btIV[14] = (byte)0;
            btIV[15] = (byte)0;

            using (var AlgRijndael = Rijndael.Create())
            {
                AlgRijndael.Key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");
                AlgRijndael.IV = btIV;
                result0 = proc.EncryptBytesToBytes_Rijndael(result0, AlgRijndael.Key, AlgRijndael.IV);
                return result0;
            }
        }
        
        //Преобразование свидетеля
        private uint? Decode16_local(byte[] bt_SP, int iType, out byte[] bd)
        {
            // Returns null unless the input is exactly 16 bytes and decrypts to at least 16; for
            // type 0 the marker bytes written by Сode16_local must also match. bd is set only on
            // success and then holds the whole decrypted block.
            bd = null;
            if (bt_SP != null && bt_SP.Length == 16)
            {
                var btIV = new byte[16];

                btIV[0] = (byte)0;
                btIV[1] = (byte)0;
                btIV[2] = (byte)0;
                btIV[3] = (byte)0;
                btIV[4] = (byte)0;
                btIV[5] = (byte)0;
                btIV[6] = (byte)0;
                btIV[7] = (byte)0;
                btIV[8] = (byte)0;
                btIV[9] = (byte)0;
                btIV[10] = (byte)0;
                btIV[11] = (byte)0;
                btIV[12] = (byte)0;
                btIV[13] = (byte)0;
                btIV[14] = (byte)0;
                btIV[15] = (byte)0;

                using (var AlgRijndael = Rijndael.Create())
                {
                    AlgRijndael.Key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");
                    AlgRijndael.IV = btIV;
                    var Derrypted_result0 = proc.DecryptBytesFromBytes_Rijndael(bt_SP, AlgRijndael.Key, AlgRijndael.IV);
                    if (Derrypted_result0 != null && Derrypted_result0.Length > 15)
                    {
                        // Byte 12 is not compared because Сode16_local leaves it random.
                        if (iType == 0)
                            if (Derrypted_result0[8] != 20 || Derrypted_result0[9] != 38 || Derrypted_result0[10] != 65 || Derrypted_result0[11] != 1 || Derrypted_result0[13] != 23 || Derrypted_result0[14] != 50 || Derrypted_result0[15] != 1) return null;

                        bd = Derrypted_result0;
                        // Rebuilds the value from bytes 0-3 in the same word and byte order
                        // Сode16_local used to split it.
                        var fe = proc.MakeUInt16(Derrypted_result0[0], Derrypted_result0[1]);
                        var ff = proc.MakeUInt16(Derrypted_result0[2], Derrypted_result0[3]);
                        var q = proc.MakeUInt32(fe, ff);

                        return q;
                    }
                }

            }
            return null;
        }


        private static void Convert_(ref CalibrKoef koef, double K = 0.707)
        {
            // Scales only the coefficient pair; Amin and Amax stay as they are. With K 0.707,
            // dKmin 2.0 and dKmax 4.0 become 1.414 and 2.828.
            koef.dKmin *= K;
            koef.dKmax *= K;
        }

        private void Convert(ref CalibrKoef[] koef, double K = 0.707)
        {
            // A null table is skipped. Each element is passed by ref so Convert_ writes straight
            // into the array entry.
            if (koef == null) return;
            for (var i = 0; i < koef.Length; i++)
                Convert_(ref koef[i], K);
        }

        //ВЧ
        private void ConvertHF(ref CalibrKoef[] koef)
        {
            // High-frequency tables are scaled up by 2.5%: a dKmax of 1.0 becomes 1.025.
            Convert(ref koef, 1.025);
        }

        //НЧ
        private void ConvertLF(ref CalibrKoef[] koef)
        {
            // Low-frequency tables are multiplied by 0.707: a dKmin of 1.0 becomes 0.707.
            Convert(ref koef, 0.707);
        }

        //Корретировка некоторых входных сигналов для правильной работы кэф кал. (АЦП2)
        public bool ConvertCoef()
        {
            // Scales only once per stored HSV. It needs RI accepted and boLoadGood, an instrument
            // version vv obtained without an exception, and HSV below 1.0.3 while vv is at least
            // 1.0.3 and above HSV. E.g. HSV 0.9.6 with vv 1.0.5 scales and sets HSV to 1.0.3, so a
            // repeat call does nothing. Returns true only when the tables were scaled.
            bool ff = false;
            if (RI != null)
                if (RI.IsAccept && boLoadGood)
                {
                    Version vv;
                    try
                    {
                        vv = RI.GetVerOnlyNumber();
                        if (vv == null)
                            return false;
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    var aa = new Version(1, 0, 3);

                    if (HSV < aa && vv >= aa && HSV < vv)
                    {
                        ff = true;
                        HSV = aa;
                        // ADC1 Lo and Hi, ADC2 I_HF Lo and Hi and ADC2 U_HF Hi get the HF factor;
                        // the LF current tables (Hi only) and LF voltage tables (Lo and Hi) get
                        // 0.707. ADC1 Mid, U_HF Lo and Mid and the per-frequency tables are not
                        // touched.
                        ConvertHF(ref ADC1.Koef.Predel_Lo);
                        ConvertHF(ref ADC1.Koef.Predel_Hi);

                        ConvertHF(ref ADC2.Koef.Koef_ADC2_I_HF.Predel_Lo);
                        ConvertHF(ref ADC2.Koef.Koef_ADC2_I_HF.Predel_Hi);

                        ConvertHF(ref ADC2.Koef.Koef_ADC2_U_HF.Predel_Hi);

                        ConvertLF(ref ADC2.Koef.Koef_ADC2_I_LF_AC.Predel_Hi);

                        ConvertLF(ref ADC2.Koef.Koef_ADC2_I_LF_DC_M.Predel_Hi);
                        ConvertLF(ref ADC2.Koef.Koef_ADC2_I_LF_DC_P.Predel_Hi);

                        ConvertLF(ref ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Lo);
                        ConvertLF(ref ADC2.Koef.Koef_ADC2_U_LF_AC.Predel_Hi);

                        ConvertLF(ref ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Lo);
                        ConvertLF(ref ADC2.Koef.Koef_ADC2_U_LF_DC.Predel_Hi);
                    }
                }
            return ff;
        }
    }
}
