namespace proc_func_const
{
    /// <summary>
    /// Codes the oscilloscope windows (017 Ocsil_IN2) send through the mediator: messageMAIN /
    /// AddMessageInLine is the log line (10001/1); messageWih the driver's ADC2 group (80), messageDRV
    /// its ADC2 replies (180) and messageRBC its device group (108), as the twin Ocsil_IN2_RMS writes
    /// them; they carry RetomHF64_Command codes.
    /// </summary>
    public partial class GroupMediator
    {
        public const long messageMAIN = 10001, messageWih = 80, messageDRV = 180, messageRBC = 108;

        public static class MAINcommand
        {
            public const long AddMessageInLine = 1;
        }

        /// <summary>Graph type of the window (proc.CheckCreateTmpFile's typeGraph).</summary>
        public enum TypeWG : byte { Oscill = 6 }
        public enum OnOffAverage : byte { bAverageOff = 0, bAverageOn = 1 }
        /// <summary>Registry slot of the window's last data file.</summary>
        public enum DataUserType : byte { typeDG = 50 }
    }
}
