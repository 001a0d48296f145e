/*
 * Routes notifications between parts of the program through three multicast delegates, one per
 * message shape: text with a sender, a numeric code with three long parameters, and a code plus
 * command with six object parameters. Handlers are added with SignOn or Unblock and removed with
 * Block, and the matching Send method invokes every handler currently attached, in the order
 * added.
 */
using System;

namespace proc_func_const {
    public partial class GroupMediator {
        public delegate void Callback(string message, string from);
        public delegate void CallbackMessage(long message, long lParam1 = 0, long lParam2 = 0, long lParam3 = 0);
        public delegate void CallbackMsg(long message, long command, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null);

        public bool boCorrectData, boMakeZero, boConnectLastRetomHF, boLoadKoefFromRetom, boSoundDigitalConact;

        public DateTime LastTimeUpDate = DateTime.Now;
        public bool FirstStart = true;
        public Version NeedVersionRetom = new Version("0.0.0.0");

        private Callback respond;
        private CallbackMessage respondMessage;
        private CallbackMsg respondMsg;
        public object[] obj = new object[10];

        /// <summary>
        /// Adding the same method twice makes each Send call it twice; Block removes one
        /// occurrence, so Block followed by Unblock restores the earlier handler list.
        /// </summary>
        public void SignOn(Callback method)     { respond += method; }
        public void Block(Callback method)      { respond -= method; }
        public void Unblock(Callback method)    { respond += method; }
        public void Send(string message, string from) {
            // Invoking with no handlers attached throws NullReferenceException, since the delegate
            // field is then null; the same holds for SendMessage and SendMsg.
            respond(message, from);
            Console.WriteLine();
        }

        public void SignOnMessage(CallbackMessage method)   { respondMessage += method; }
        public void BlockMessage(CallbackMessage method)    { respondMessage -= method; }
        public void UnblockMessage(CallbackMessage method)  { respondMessage += method; }
        public void SendMessage(long message, long lParam1 = 0, long lParam2 = 0, long lParam3 = 0) {
            respondMessage(message, lParam1, lParam2, lParam3);
        }

        public void SignOnMsg(CallbackMsg method)   { respondMsg += method; }
        public void BlockMsg(CallbackMsg method)    { respondMsg -= method; }
        public void UnblockMsg(CallbackMsg method)  { respondMsg += method; }
        public void SendMsg(long message, long command, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null) {
            respondMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }
    }
}
