using System;
using System.Windows;

namespace RetomHF64_HAND
{
    public partial class RZ
    {
        /// <summary>
        /// State of the error notice of a device reply (171/77 controlled gain, 121 or 180 with 35 a positioning
        /// error): set visible with MsgError and hidden again when the generator path stops.
        /// </summary>
        public Visibility vvision { get; set; }

        /// <summary>Time the last positioning error stopped the check.</summary>
        DateTime DtStart_Stop;

        /// <summary>
        /// Reports a device error of the check: a log line with its code, and a message box that closes by itself,
        /// so the receiving thread that invoked it is not held.
        /// </summary>
        void MsgError(string text, long code = 0)
        {
            SendMsg(10001, 1, string.Format("RZ: {0} ({1})", text, code));
            proc_func_const.MessageBoxEx.Show(text, "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Warning, 10000, false);
        }
    }
}
