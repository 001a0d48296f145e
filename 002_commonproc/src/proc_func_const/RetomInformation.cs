/*
 * Holds the description of one device as string, number and flag properties, with a constructor
 * that fills most fields with placeholders such as "none" or zeros. GetVerOnlyNumber turns the Ver
 * text into a Version that can be compared, or null when that is not possible.
 */
using System;

namespace proc_func_const {
    public class RetomInformation {
        public const byte ProizvOtdelTestProgramm = 1;

        public string Marker { get; set; }
        public ushort Number { get; set; }
        public ushort NumberFC { get; set; }
        public string TypeRetom { get; set; }
        public string IPadress { get; set; }
        public string myIPadress { get; set; }
        public string Gateway { get; set; }
        public string Mask { get; set; }
        public string RetomMAC { get; set; }
        public string PCMAC { get; set; }
        public string PCIPadress { get; set; }
        public string FileNameCoef;
        public string Ver { get; set; }
        public string Date { get; set; }
        public string State { get; set; }
        public string revision;
        public bool IsAccept { get; set; }
        public bool IsGoodIP { get; set; }
        public bool IsVerForChangeIP { get; set; }
        public string Additional { get; set; }
        public string DHCP { get; set; }
        public string GEN1_V { get; set; }

        public uint[] bit_revision;
        public string[] arrstrIPadapter;
        public string strTest1 { get; set; }

        public RetomInformation() {
            Marker = "►";
            DHCP = revision = FileNameCoef = string.Empty;
            GEN1_V = "6 В";

            // Allocated with 32 entries, each starting at zero.
            bit_revision = new uint[32];

            ushort n = 0;
            Number = n; NumberFC = n;
            myIPadress = PCIPadress = "none";
            IPadress = Gateway = "00.00.00.00";
            Mask = "00:00:00:00";
            RetomMAC = PCMAC = "00:00:00:00:00:00";
            Ver = "zero";
            Date = "00/00/00";
            State = "none";
            TypeRetom = "none";
            IsGoodIP = IsAccept = IsVerForChangeIP = false;

            arrstrIPadapter = null;

            strTest1 = "";
        }
        private string ver;
        public Version GetVerOnlyNumber()
        {
            // Any comma left in the text is turned into a dot, so "1,2" would parse as version
            // 1.2.
            string strNumOnly = proc.LeaveOnlyNumbers(Ver, false).Replace(",", ".");
            // The Version constructor throws when the text has fewer than two or more than four
            // parts, or a part that is not a number; any such failure yields null, so callers must
            // check for null.
            try { return new Version(strNumOnly); }
            catch (Exception) { return null; }
        }
    }
}
