using System.Net.Sockets;

namespace DrvRetHF64
{
    /// <summary>
    /// Value type: assigning or passing it copies every field, so changing boErr or Port on a copy
    /// leaves the original unchanged; only the Socket, EndPoint and arrays stay shared references.
    /// </summary>
    public struct _SocketData
    {
        public int Port; // IP-порт, к к-ому производится подключение
        public volatile Socket socket; // Объект Socket через к-ый идёт взаимодействие с ретомом
        public volatile string AcceptedRetomIPAddress; // IP адрес ретома, который был определён при установлении соединения
        public volatile bool boErr; // Флаг наличия ошибки подключения
        public int ReceiveTimeout; // Таймаут на ответ
        public System.Net.EndPoint Remote; // Объект EndPoint через к-ый идёт взаимодействие с ретомом UDP
        public byte[] dataSend; // Данные на отправку по UDP
        public byte[] dataRead;  // Прочитанные данные по UDP

        /// <summary>
        /// Use this, not new _SocketData(), which leaves ReceiveTimeout at 0; this gives the
        /// constructor's default of 50.
        /// </summary>
        public static _SocketData Create()
        {
            _SocketData _sData;
            _sData = new _SocketData();
            _sData.ReceiveTimeout = 50;
            _sData.Port = 0;
            _sData.socket = null;
            _sData.AcceptedRetomIPAddress = "";
            _sData.boErr = false;
            _sData.Remote = null;
            _sData.dataSend = null;
            _sData.dataRead = null;
            return _sData;
        }

        /// <summary>
        /// A struct constructor must assign every field, so a new field needs a line here.
        /// </summary>
        public _SocketData(int _Port,
                           Socket _socket = null,
                           string _AcceptedRetomIPAddress = "",
                           bool _boErr = false,
                           int _ReceiveTimeout = 50,
                           System.Net.EndPoint _Remote = null,
                           byte[] _dataSend = null,
                           byte[] _dataRead = null
                           )
        {
            this.Port = _Port;
            this.socket = _socket;
            this.AcceptedRetomIPAddress = _AcceptedRetomIPAddress;
            this.boErr = _boErr;
            this.ReceiveTimeout = _ReceiveTimeout;
            this.Remote = _Remote;
            this.dataSend = _dataSend;
            this.dataRead = _dataRead;
        }
    }
}
