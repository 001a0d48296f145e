namespace proc_func_const
{
    /// <summary>
    /// Codes the oscilloscope windows (017 Ocsil_IN2) send through the mediator: messageMAIN /
    /// AddMessageInLine is the log line (10001/1); messageWih (window to driver), messageDRV (driver to
    /// window) and messageRBC (re-arm) carry RetomHF64_Command codes.
    /// </summary>
    public partial class GroupMediator
    {
        public const long messageMAIN = 10001, messageWih = 10040, messageDRV = 10041, messageRBC = 10042;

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
