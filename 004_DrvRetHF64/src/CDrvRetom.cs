/*
 * Drives a HF64 instrument over UDP from the host side. The constructor sets default ADC1
 * parameters, binds a work socket and a find socket, each on the first free port in a range of one
 * hundred, and starts send, read and processing threads for them. It also starts time-check and
 * link-check threads. Each worker is handed data through a queue paired with a SyncEvents object.
 * Settings are loaded through the registry helpers and the mediator, and status text reaches the
 * UI as code-10001 messages queued on the constructing thread's dispatcher. RequestStopAllThread
 * stops the three thread groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using proc_func_const;
using Timeout = System.Threading.Timeout;

namespace DrvRetHF64
{
    public partial class CDrvRetom
    {
	#region [Настройки Ретома ВЧ при запуске]
		public int Regim;

		#region Изменения в прошивки 1201
			/// <summary>
			/// Counts packets reported lost. It starts at zero in the constructor, alongside the
			/// bad-packet counter below.
			/// </summary>
			private ulong ulLostPacket; // Счетчик потерянных пакетов.
			private ulong ulBadPacket;
		#endregion
		#region Изменения в прошивки 1203
			public RetomHF64_Parameters _RetomHF64_Parameters_;
			/// <summary>
			/// Set to null in the constructor, so until something fills it no coefficient file read
			/// from the instrument is held.
			/// </summary>
			ArrayList arFileCoefFromRetom;
		#endregion

	    #endregion
	
	#region [Переменные для работы с потоками отправки и чтения данных с Ретома]
		#region [SD_Work.socket]
			/// <summary>
			/// Each queue below is paired with the SyncEvents object declared after it. One thread
			/// enqueues socket data and signals, and the worker for that port and direction
			/// dequeues it.
			/// </summary>
			private Queue<_SocketData> _queueWorkSend;
			private readonly SyncEvents _syncEventsWorkSend;
			private Queue<_SocketData> _queueWorkRead;
			private readonly SyncEvents _syncEventsWorkRead;

		    #region [Данные ADC1]
				private Queue<_SocketData> _queueWorkReadADC1;
				private SyncEvents _syncEventsWorkReadADC1;

				/// <summary>
				/// These counters are public fields and are also exposed read-only through the
				/// LCountData properties.
				/// </summary>
				public long lCountDataADC1;
			    #endregion		    
			#region [Данные ADC2]
				public long lCountDataADC2;
			    #endregion

			#region [Данные ETH1]
			    public long lCountDataETH1;

			    #endregion
		    #endregion

			#region [SD_Find.socket]
			private Queue<_SocketData> _queueFindSend;
			private readonly SyncEvents _syncEventsFindSend;
			private Queue<_SocketData> _queueFindRead;
			private readonly SyncEvents _syncEventsFindRead;
		    #endregion
	    #endregion

	#region [Переменные для управления потоками SD_Work/SD_Find - запуск и завершение]
		#region [SD_Work.socket]
			/// <summary>
			/// The Stop and Start flags are volatile because one thread sets them while the worker
			/// thread polls them.
			/// </summary>
			private volatile bool boStopPortWork_Send;
			private volatile bool boStartPortWork_Send;
			private Thread CommunicationThreadWorkSend;

			private volatile bool boStopPortWork_Read;
			private volatile bool boStartPortWork_Read;
			private Thread CommunicationThreadWorkRead;
			private Thread CommunicationThreadWorkProcessingReadedData;
			private volatile bool boChRet;
			private volatile ushort Number;

			private double PrevPersent;
			private volatile byte[] LostPacket;

			private NtpClient _ntpClient;
		#endregion
		#region [_uartPort]
			private volatile bool boCheckRetomNow;
			private volatile bool boRetomReady;
			private volatile bool boStopCheckRetom;
			private volatile bool boCommunicationWas;
			private volatile bool boStartCheckRetom;
			private volatile byte byErrCheckRetomCount;
			private Thread CommunicationThreadCheckRetom;
			private Thread CommunicationThreadCheckTime;
		#endregion
		#region [SD_Find.socket]
			private volatile bool boStopPortFind_Send;
			private volatile bool boStartPortFind_Send;
			private Thread CommunicationThreadFindSend;

			private volatile bool boStopPortFind_Read;
			private volatile bool boStartPortFind_Read;
			private Thread CommunicationThreadFindRead;
		#endregion
	#endregion

	#region [Защита от одновременного обращения к порту SD_Work.socket, для чтения, отправки команд и т.д.]
		/// <summary>
		/// Static, so every instance shares one work socket and one UdpClient. Constructing a
		/// second instance rebinds and replaces them.
		/// </summary>
		private static _SocketData _sdWork;
		private static UdpClient _udpClient;
	#endregion
	#region [Защита от одновременного обращения к порту SD_Find.socket]
		private static _SocketData _sdFind;
		private static UdpClient _udpClientFind;
	#endregion
  
	#region [Работа с Реометом]
		#region [Прочие переменные]
		    /// <summary>
		    /// Holds "none" until an instrument address is known.
		    /// </summary>
		    private volatile string IP_RET = "none";
			private volatile string RET_ver = "none";
			private volatile RetomInformation _RI;
			private readonly CultureInfo Ci = CultureInfo.InvariantCulture;
			
			private GroupMediator mediator;
			public int NumberProgramm = 16;
			/// <summary>
			/// Starts at 0xFFFF as a "no previous value" marker for the ushort sequence it tracks.
			/// </summary>
			private volatile ushort iprev = 0xFFFF;
			public volatile int nPac = 1;
		#endregion

		#region [Для выполнения Fast Watch]
			public bool boWriteNetAddapters = true;
			#region [Количество измерений]
				private DateTime dtLast = DateTime.Now;
				private ushort[][] i16_DataEthernet;
				private double[] d16_DataContinuous;
				private bool boNeedNewFor_i16_DataContinuous;
				private Int32 iCountArrSave;
				private int iCountPacket;
			#endregion
			#region [Количество измерений ADC2]
				private ushort[][] i16_DataEthernet_ADC2;
				private double[] d16_DataContinuous_ADC2;
				private bool boNeedNewFor_i16_DataContinuous_ADC2;
				private Int32 iCountArrSave_ADC2;
				private int iCountPacket_ADC2;
			#endregion
		#endregion
	    #region [WinAPI]
		    /// <summary>
		    /// Binds the Windows IP Helper call that fills a caller-supplied buffer with the IPv4
		    /// address table. pdwSize passes the buffer size in and receives the required size
		    /// back.
		    /// </summary>
		    [DllImport("iphlpapi.dll", SetLastError = true)]
			public static extern int GetIpAddrTable(IntPtr pIpAddrTable, ref int pdwSize, bool bOrder);
	    #endregion
	#endregion

	#region [Конструктор]
		/// <summary>
		/// Mediator may be null. In that case no messages are received, and the settings loaders
		/// return early.
		/// </summary>
		public CDrvRetom(GroupMediator Mediator = null)
		{
			#region [Загружаем значения по умолчанию]
				RetomReady = false;
				#region
					arFileCoefFromRetom = null;
					ulLostPacket = 0;
					ulBadPacket = 0;
				#endregion
				#region
					// A fresh parameter object gets fixed ADC1 defaults, with the frequency set to
					// the lowest ADC1 frequency constant.
					_RetomHF64_Parameters_ = new RetomHF64_Parameters();
					_RetomHF64_Parameters_.ADC1.ParamADC.bPredel = 2;
					_RetomHF64_Parameters_.ADC1.ParamADC.bPredel_Tek = 2;
					_RetomHF64_Parameters_.ADC1.ParamADC.dFreq = Constants.MIN_FREQ_ADC1;

					_RetomHF64_Parameters_.ADC1.ParamADC.bRin = 0;
					_RetomHF64_Parameters_.ADC1.ParamADC.bDiv_Oscil = 20;
					_RetomHF64_Parameters_.ADC1.ParamADC.bDiv_Calc_Freq = 20;
				#endregion
			#endregion

			#region [SD_Work]
			    #region [Переменные для работы с потоком чтения и отправки данных]
					#region [Инициализация _queue`s/Thread/_syncEvents]
					    _queueWorkSend = new Queue<_SocketData>();
					    _syncEventsWorkSend = new SyncEvents();

						_queueWorkRead = new Queue<_SocketData>();
					    _syncEventsWorkRead = new SyncEvents();

					    // Makes the continuous-data buffer for ADC1 be allocated on first use.
					    boNeedNewFor_i16_DataContinuous = true;
				    #endregion
					#region [Инициализация переменных]
					    boStartPortWork_Read = boStopPortWork_Send = false;
				    #endregion
				#endregion

			    mediator = Mediator;

				if (mediator != null)
					mediator.SignOnMsg(ReceiveMsg);
			    
				#region [Инициализация потоков для работы с портом SD_Work]
					// Tries ports 49950 through 50049 and stops at the first one where both the
					// socket and the UdpClient are created without a SocketException. If every try
					// throws, the last catch leaves boErr true and the else branch below reports
					// the whole range as busy.
					for (int i = 0; i < 100; ++i)
				    {
					    try
					    {
						    _sdWork.boErr = false;
						    _sdWork = new _SocketData(49950 + i, null, "", false, 50, null, null, null);
						    _sdWork.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
							_sdWork.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
						    _sdWork.socket.ReceiveBufferSize = 200000;
						    _sdWork.socket.SendBufferSize = 200000;

						    // This bind is what fails when the port is taken. That is why it sits
						    // inside the retry loop, before the break.
						    _udpClient = new UdpClient(_sdWork.Port);
						    _udpClient.Client.ReceiveBufferSize = 300000;
						    _udpClient.Client.SendBufferSize = 300000;
						    break;
					    }
					    catch (SocketException widx)
					    {
						    _sdWork.boErr = true;
						    string sterr = string.Format("Не смогли инициализировать  udpClient. Порт {0} занят?", _sdWork.Port);
						    Console.WriteLine("Не смогли инициализировать  udpClient (порт {2}) - {0} Error code: {1}.", widx.Message, widx.ErrorCode, _sdWork.Port);
						    // BeginInvoke only queues the message on the constructing thread's
						    // dispatcher. It is shown once that thread processes its dispatcher
						    // queue, not immediately.
						    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => SendMsg(10001, 1, sterr)));
					    }
				    }
				    if (!_sdWork.boErr)
				    {
					    CommunicationThreadWorkSend = new Thread(DoPortWork_Send);
					    CommunicationThreadWorkSend.Start();
					    Console.WriteLine(@"CDrvRetom: Starting worker thread send data on port SD_Work.Port...");

					    CommunicationThreadWorkRead = new Thread(DoPortWork_Read);
					    CommunicationThreadWorkRead.Start();
					    Console.WriteLine(@"CDrvRetom: Starting worker thread listen port SD_Work.Port...");

					    _ntpClient = new NtpClient();
					    _ntpClient.TimeReceived += _ntpClient_TimeReceived;

					    CommunicationThreadWorkProcessingReadedData = new Thread(DoPortWork_ProcessingReadedData);
					    CommunicationThreadWorkProcessingReadedData.Start();
					    Console.WriteLine(@"CDrvRetom: Запуск потока обработки данных получ с порта SD_Work.Port...");

					    const double iSetupTime = 25;
					    DateTime Current = DateTime.Now;

					    // A busy wait that ends as soon as any one of the three threads reports
					    // IsAlive, not all three. After more than 25 s it reports the failure and
					    // marks the port as failed.
					    while (!(CommunicationThreadWorkSend.IsAlive || CommunicationThreadWorkRead.IsAlive || CommunicationThreadWorkProcessingReadedData.IsAlive))
					    {
						    TimeSpan Ts = DateTime.Now - Current;
						    if (Ts.TotalMilliseconds / 1000 > iSetupTime)
						    {
							    MessageBox.Show("Поток send или read или processing SD_Work не запустился в течении  25 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
							    _sdWork.boErr = true;
							    break;
						    }
						    Console.WriteLine(@"CDrvRetom: Ждём запуска worker thread listen port SD_Work.Port...");
					    }

					    // The send and read workers are switched on only when binding and thread
					    // start-up both succeeded.
					    StartPortWork_Read = StartPortWork_Send = !_sdWork.boErr;
				    }
				    else
				    {
					    MessageBox.Show(string.Format("Не смогли инициализировать  udpClient. Порты {0}-{1} заняты?", 49950, 50049), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
				    }

				    // The success text reads RemoteEndPoint from the socket. If that throws, for
				    // example when the socket has no remote endpoint so the cast yields null, the
				    // catch posts the same message without the IP.
				    try
				    {
					    string st = _sdWork.boErr ?
						    "инициализация порта SD_Work.Port закончилась не удачей..." :
						    string.Format("инициализация порта SD_Work IP {1} : Port {0} произведена успешно...", _sdWork.Port, IPAddress.Parse(((IPEndPoint)_sdWork.socket.RemoteEndPoint).Address.ToString()));
					    Console.WriteLine(st);
					    // The last SendMsg argument is 1 on failure and 2 on success. The same
					    // convention is used for the find port and the link-check thread below.
					    Dispatcher.CurrentDispatcher.BeginInvoke(
						    (Action)(() => SendMsg(10001, 1, st, _sdWork.boErr ? 1 : 2)));
				    }
				    catch (Exception)
				    {
					    string st = _sdWork.boErr ?
						    "инициализация порта SD_Work.Port закончилась не удачей..." :
						    string.Format("инициализация порта SD_Work Port {0} произведена успешно...", _sdWork.Port);
					    Console.WriteLine(st);
					    Dispatcher.CurrentDispatcher.BeginInvoke(
						    (Action)(() => SendMsg(10001, 1, st, _sdWork.boErr ? 1 : 2)));
				    }				    
			    #endregion
			#endregion

			#region [SD_Find]
			    #region [Переменные для работы с потоком чтения и отправки данных]
					#region [Инициализация _queue`s/Thread/_syncEvents]
					    _queueFindSend = new Queue<_SocketData>();
					    _syncEventsFindSend = new SyncEvents();

					    _queueFindRead = new Queue<_SocketData>();
					    _syncEventsFindRead = new SyncEvents();
				    #endregion
					#region [Инициализация переменных]
					    boStartPortFind_Read = boStopPortFind_Send = false;
				    #endregion
				#endregion

				#region [Инициализация потоков для работы с портом SD_Find]
					// Same retry scheme as the work port, over 27400 through 27499. No buffer
					// sizes are set on this socket or client.
					for (int i = 0; i < 100; ++i)
				    {
					    try
					    {
						    _sdFind.boErr = false;
						    _sdFind = new _SocketData(27400 + i, null, "", false, 50, null, null, null);
						    _sdFind.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
							_sdFind.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

						    _udpClientFind = new UdpClient(_sdFind.Port);
						    break;
					    }
					    catch (SocketException wisf)
					    {
						    _sdFind.boErr = true;
						    string sterr = string.Format("Не смогли инициализировать  udpClient. Порт {0} занят?", _sdFind.Port);
						    Console.WriteLine("Не смогли инициализировать  udpClientFind (порт {2}) - {0} Error code: {1}.", wisf.Message, wisf.ErrorCode, _sdFind.Port);
						    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => SendMsg(10001, 1, sterr)));
					    }
				    }

				    if (!_sdFind.boErr)
				    {
					    CommunicationThreadFindSend = new Thread(DoPortFind_Send);
					    CommunicationThreadFindSend.Start();
					    Console.WriteLine(@"CDrvRetom: Starting Finder thread listen port SD_Find.Port...");

					    CommunicationThreadFindRead = new Thread(DoPortFind_Read);
					    CommunicationThreadFindRead.Start();
					    Console.WriteLine(@"CDrvRetom: Starting Finder thread listen port SD_Find.Port...");

					    const double iSetupTime = 25;
					    DateTime Current = DateTime.Now;

					    // As above, the wait ends when either find thread is alive or after 25 s.
					    while (!(CommunicationThreadFindSend.IsAlive || CommunicationThreadFindRead.IsAlive))
					    {
						    TimeSpan Ts = DateTime.Now - Current;
						    if (Ts.TotalMilliseconds / 1000 > iSetupTime)
						    {
							    MessageBox.Show("Поток send или read SD_Find не запустился в течении  25 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
							    _sdFind.boErr = true;
							    break;
						    }
						    Console.WriteLine(@"CDrvRetom: Ждём запуска Finder thread listen port SD_Find.Port...");
					    }

					    // The second assignment overrides the first, so both find flags end false
					    // here whatever boErr holds. The find threads run, but they are not in the
					    // started state.
					    StartPortFind_Read = StartPortFind_Send = _sdFind.boErr;
					    StartPortFind_Read = StartPortFind_Send = false;
				    }
				    else
				    {
					    MessageBox.Show(string.Format("Не смогли инициализировать  udpFindClient. Порты {0}-{1} заняты?", 27400, 27499), "Внимание !!!", MessageBoxButton.OK, MessageBoxImage.Hand);
				    }

					string st1 = _sdFind.boErr ?
						"инициализация порта SD_Find.Port закончилась не удачей..." :
						string.Format("инициализация порта SD_Find Port {0} произведена успешно...", _sdFind.Port);
					Console.WriteLine(st1);
					Dispatcher.CurrentDispatcher.BeginInvoke(
						(Action)(() => SendMsg(10001, 1, st1, _sdFind.boErr ? 1 : 2)));

				#endregion

				#region [Инициализация потока для периодической проверки совпадения компьютерного времени и времени в ретоме]
					// Started without checking the port results, so the time check runs even when
					// both sockets failed to bind.
					CommunicationThreadCheckTime = new Thread(DoCheckTime);
					CommunicationThreadCheckTime.Start();

					Console.WriteLine(@"CDrvRetom: Starting worker thread check time он компутер...");
			    #endregion
			#endregion
			
			#region [Инициализация потока для периодической проверки живоспособности ретома]
			    bool boErr = false;
			    
			    CommunicationThreadCheckRetom = new Thread(DoCheckRetom);
			    CommunicationThreadCheckRetom.Start();

			    Console.WriteLine(@"CDrvRetom: Starting worker thread check связь с РетомомВЧ64...");

			    double CheckTime = 25;
			    DateTime CurrentTime = DateTime.Now;

			    while (!CommunicationThreadCheckRetom.IsAlive)
			    {
				    TimeSpan CheckTime2 = DateTime.Now - CurrentTime;
				    if (CheckTime2.TotalMilliseconds / 1000 > CheckTime)
				    {
					    MessageBox.Show("Поток CommunicationThreadCheckRetom не запустился в течении  25 сек.\nРаботоспособность программы не гарантируется", "Внимание !!!",
							MessageBoxButton.OK, MessageBoxImage.Hand);
					    boErr = true;
					    break;
				    }
				    Console.WriteLine(@"CDrvRetom: Ждём запуска CommunicationThreadCheckRetom...");
			    }

			    // The link-check thread is enabled only if it came alive within the 25 s window.
			    boStartCheckRetom = !boErr;

			    string st2 = boErr ?
				    @"Запуск CommunicationThreadCheckRetom не произведен, рекомендуется перезапустить программу(компьютер), если ошибка не исчезнет обратитесь в ООО Пример..." :
				    @"Запуск CommunicationThreadCheckRetom произведен успешно...";
			    Console.WriteLine(st2);
			    // The lambda captures the local boErr and st2, so the queued message uses the
			    // values they had at the end of the constructor.
			    Dispatcher.CurrentDispatcher.BeginInvoke(
					    (Action)(() => SendMsg(10001, 1, st2, boErr ? 1 : 2)));
			#endregion
		}
	#endregion

	#region [SaveXmlFileCoef/LoadXmlFileCoef/SaveXmlFileLastRetom/LoadXmlFileLastRetom]
		#region [SaveXmlFileCoef/LoadXmlFileCoef]
			/// <summary>
			/// Сохраняем в файл значения коэффициентов
			/// </summary>
			/// <param name="stPathFileCoefRetom">Путь к файлу с сохранённым строем</param>
			public void SaveXmlFileCoef(string stPathFileCoefRetom)
			{
				// The result is discarded and the method returns nothing. If the parameter object
				// is null, nothing is written.
				bool q =  (_RetomHF64_Parameters_ != null) ? _RetomHF64_Parameters_.SaveXmlFileCoef(stPathFileCoefRetom) : false;
			}
			/// <summary>
			/// Загружаем из файла значения коэффициентов
			/// </summary>
			/// <param name="stPathFileCoefRetom">Путь к файлу с сохранённым строем</param>
			public bool LoadXmlFileCoef(string stPathFileCoefRetom)
		    {
				// Starts true so that, when there is no parameter object to load into, the load
				// counts as failed.
				bool boErrorLoadCoef = true;
				bool q =  (_RetomHF64_Parameters_ != null) ? _RetomHF64_Parameters_.LoadXmlFileCoef(stPathFileCoefRetom, out boErrorLoadCoef) : false;
				if (mediator == null)
					return q;
				// A load error turns off coefficient correction, but only if it was on. A
				// successful load never turns it back on here.
				if (mediator.boCorrectData & boErrorLoadCoef)
					mediator.boCorrectData = false;

				((object[])mediator.obj)[0] = "не загружен";
				((object[])mediator.obj)[1] = "";
				((object[])mediator.obj)[2] = "";
				if (q && !string.IsNullOrEmpty(stPathFileCoefRetom))
				{
					// Flags a file whose Number differs from the connected instrument's NumberFC.
					// That check is skipped when no instrument information is known.
					if ((RI != null) &&(RI.Number != RI.NumberFC))
						((object[])mediator.obj)[1] = "(не от подключенного прибора)";
					string FileName = proc.GetFileName(stPathFileCoefRetom);
					if (!string.IsNullOrEmpty(FileName))
					{
						((object[])mediator.obj)[0] = FileName;
						((object[])mediator.obj)[2] = stPathFileCoefRetom;
					}

				}
				// Notifies listeners after the slots are updated, whether or not the load
				// succeeded.
				SendMsg(10001, 100);

		        return q;
		    }
			/// <summary>
			/// Получаем значения байта из реестра
			/// </summary>
			/// <param name="RTR">В Какой реест записали</param>
			/// <returns></returns>
			private byte GetByteFromReester(byte RTR)
			{
				try
				{
					// Returns 0 on an empty value, on an exception, or on text that is not a whole
					// number from 0 to 255. For example, "7" gives 7, while "300" or "-1" give 0.
					string Data = (string)proc.GetReesterData(RTR);
					if (string.IsNullOrEmpty(Data))
						return 0;
					byte byTemp;
					if (byte.TryParse(Data, out byTemp))
					    return byTemp;
				}
				catch (Exception)
				{
					return 0;
				}
				return 0;
			}
			/// <summary>
			/// Сохраняем в файл значения последного Ретома
			/// </summary>
			/// <param name="xmlfile">Путь к файлу с сохранённым строем</param>
			public bool SaveXmlFileLastRetom(string xmlfile)
			{
				// Does nothing and always reports success.
				return true;
			}
			/// <summary>
			/// Загружаем из файла значения последного Ретома
			/// </summary>
			/// <param name="xmlfile">Путь к файлу с сохранённым строем</param>
			public bool LoadXmlFileLastRetom(string xmlfile)
			{
				if (mediator == null)
					return false;
				// Keys 23, 25 and 53 default to false when missing, and become true for any text
				// except "FALSE" in any case. So "yes" gives true.
				string Data = (string)proc.GetReesterData(23);
				mediator.FirstStart = (!string.IsNullOrEmpty(Data) && Data.ToUpper() != "FALSE");

				Data = (string)proc.GetReesterData(25);
				mediator.boMakeZero = (!string.IsNullOrEmpty(Data) && Data.ToUpper() != "FALSE");

				Data = (string)proc.GetReesterData(26);
				// Keys 26, 24 and 63 default to true when missing, but stored text counts as true
				// only if it is "TRUE" in any case. So "yes" gives false.
				mediator.boConnectLastRetomHF = (string.IsNullOrEmpty(Data) || Data.ToUpper() == "TRUE");

				Data = (string)proc.GetReesterData(53);
				mediator.boLoadKoefFromRetom = (!string.IsNullOrEmpty(Data) && Data.ToUpper() != "FALSE");

				Data = (string)proc.GetReesterData(24);
				mediator.boCorrectData = (string.IsNullOrEmpty(Data) || Data.ToUpper() == "TRUE");

				Data = (string)proc.GetReesterData(63);
				mediator.boSoundDigitalConact = (string.IsNullOrEmpty(Data) || Data.ToUpper() == "TRUE");

				// Relies on the parameter object created in the constructor. The public field must
				// not have been set to null since.
				_RetomHF64_Parameters_.bDT_IN1 = GetByteFromReester(28);
			    _RetomHF64_Parameters_.bDT_IN2 = GetByteFromReester(29);
			    _RetomHF64_Parameters_.bDT_GEN1 = GetByteFromReester(30);
			    _RetomHF64_Parameters_.bDT_GEN2 = GetByteFromReester(31);

			    // The queued messages read the mediator flags when the dispatcher runs them, not
			    // at this point in the method.
			    Dispatcher.CurrentDispatcher.BeginInvoke(
					    (Action)(() =>
					    {
						    SendMsg(10001, 1, !mediator.boCorrectData ? string.Format("-Работаем без коэф") : string.Format("-Работаем c коэф"));
						    SendMsg(10001, 1, mediator.boConnectLastRetomHF ? string.Format("-Подключаться к Ретому ВЧ при загрузке ПО") : string.Format("-Не подключаться к Ретому ВЧ при загрузке ПО"));
						    SendMsg(10001, 1, mediator.boLoadKoefFromRetom ? string.Format("-Загружать коэф из Ретома ВЧ") : string.Format("-Не загружать коэф из Ретома ВЧ"));
					    }));
				return true;
			}
#endregion
#endregion

	#region [Деструктор]
		/// <summary>
		/// Empty, but because it exists every instance is put on the finalization queue. It does
		/// not stop threads or close sockets.
		/// </summary>
		~CDrvRetom()
		{
			
		}
	#endregion

	#region [Подсчёт количества обработанных данных]
	    
		/// <summary>
		/// Returns a value that other threads may update while it is read.
		/// </summary>
		public Int64 LCountDataAdc1
		{
			get
			{
				return lCountDataADC1;
			}
		}

		public Int64 LCountDataAdc2
		{
			get
			{
				return lCountDataADC2;
			}
		}

		public Int64 LCountDataEth1
		{
			get
			{
				return lCountDataETH1;
			}
		}
#endregion

	#region [Функция для запуска всех остановки потоков Чтения/отправки данных с порта SD_Work и SD_Find]
		/// <summary>
		/// Stops the link-check thread first, then the find port, then the work port.
		/// </summary>
		public void RequestStopAllThread()
	    {
		    RequestStop_CheckRetom();
		    RequestStop_PortFind();
		    RequestStop_PortWork();
	    }
	#endregion

	}
}
