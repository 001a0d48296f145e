/*
 * Runs the UDP side of the driver for a Retom HF64 device. Worker loops receive measurement
 * datagrams into _queueWorkRead and signal a consumer. A pair of find loops broadcast discovery
 * requests taken from _queueFindSend and forward replies that contain the device tag through
 * SendMsg. SendAndReceiveData_WORK and SendAndReceiveData_FIND only validate the target and
 * enqueue a request for a sender; the RI property holds the selected device and mirrors it into
 * the project parameters. Packet payloads are stored per slot with AddInArrData after NewArrData
 * sizes the buffers, then MakeContinuousArray flattens them into signed, optionally corrected
 * doubles that GetAmpl and GetTrueRMS summarise.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Windows.Threading;
using System.Linq;
using System.Text;
using proc_func_const;
using System.Windows;
using System.Collections;
using System.Runtime.InteropServices;

namespace DrvRetHF64
{
    public partial class CDrvRetom
    {
        // _RI может стать нулевым, по этому возвр, метод :
        public RetomInformation GetRI()
        {
            // Callers must test the result for null; SendAndReceiveData_WORK, for one, sets RI to
            // null when the device address fails validation.
            return RI;
        }


        /// <summary>
        /// Returns the latest of the current time and the creation, write and access times of a
        /// directory and of every file beneath it, recursively. A null, blank or non-existent path
        /// falls back to the user's temp folder. Each lookup starts from DateTime.Now, so a failed
        /// read never lowers the result. If every timestamp is in the past, the call returns
        /// roughly the moment it started; only a timestamp later than that, such as a file written
        /// with a clock running ahead, changes it.
        /// </summary>
        private DateTime GetLastDate(string path = null)
        {
            DateTime lastUpdated = DateTime.Now;
            string thisPath = path;
            if (string.IsNullOrEmpty(path) || string.IsNullOrWhiteSpace(thisPath) || !Directory.Exists(path))
            {
                thisPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Templates);
                // The temp path assigned last is the one used from here on.
                thisPath = System.IO.Path.GetTempPath();
            }

            DateTime directoryCreated = DateTime.Now;
            DateTime directoryModified = DateTime.Now;
            DateTime directoryAccessed = DateTime.Now;
            // Directory-level times; on any failure the DateTime.Now defaults stay in place and
            // cannot move lastUpdated.
            try
            {
                directoryCreated = Directory.GetCreationTime(thisPath);
                directoryModified = Directory.GetLastWriteTime(thisPath);
                directoryAccessed = Directory.GetLastAccessTime(thisPath);
            }
            catch (Exception)
            {
            }

            if (lastUpdated < directoryCreated) lastUpdated = directoryCreated;
            if (lastUpdated < directoryModified) lastUpdated = directoryModified;
            if (lastUpdated < directoryAccessed) lastUpdated = directoryAccessed;

            // The same three times are read again through DirectoryInfo, with the same fallback to
            // the defaults.
            DirectoryInfo dirInfo = new DirectoryInfo(thisPath);
            DateTime dirCreated = DateTime.Now;
            DateTime dirModified = DateTime.Now;
            DateTime dirAccessed = DateTime.Now;
            try
            {
                dirCreated = dirInfo.CreationTime;
                dirModified = dirInfo.LastWriteTime;
                dirAccessed = dirInfo.LastAccessTime;
            }
            catch (Exception)
            {
            }

            if (lastUpdated < dirCreated) lastUpdated = dirCreated;
            if (lastUpdated < dirModified) lastUpdated = dirModified;
            if (lastUpdated < dirAccessed) lastUpdated = dirAccessed;

            try
            {
                // Walks all subdirectories. An enumeration failure, for example an access-denied
                // folder, ends the scan, keeps the maximum found so far and is only written to the
                // console.
                var files = Directory.GetFiles(thisPath, "*.*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    // A file that vanished or whose times can't be read is skipped rather than
                    // aborting the scan.
                    if (!File.Exists(file)) continue;
                    DateTime created = DateTime.Now;
                    DateTime modified = DateTime.Now;
                    DateTime accessed = DateTime.Now;
                    try
                    {
                        created = File.GetCreationTime(file);
                        modified = File.GetLastWriteTime(file);
                        accessed = File.GetLastAccessTime(file);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if (lastUpdated < created) lastUpdated = created;
                    if (lastUpdated < modified) lastUpdated = modified;
                    if (lastUpdated < accessed) lastUpdated = accessed;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
            }

            // Reported only when parameters are loaded and iDebug is positive.
            if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.iDebug > 0) SendMsg(10001, 1, String.Format("directory/directoryinfo/file {2} РетомаВЧ время_last = {1} {0}", DateTime.Now, lastUpdated, thisPath), 2, null, null, null, null);

            return lastUpdated;
        }


        /// <summary>
        /// Receive loop for the working port. It blocks in _udpClient.Receive, wraps each datagram
        /// of at least two bytes in a new _SocketData and enqueues it in _queueWorkRead under the
        /// queue's SyncRoot. The first two bytes classify the packet. The pair 8, 25 is queued and
        /// counted but does not signal. The pair 8, 146 signals after the lock is released and
        /// resets iCountPacket to 0. Any other packet signals at once and sets boCommunicationWas.
        /// </summary>
        private void DoPortWork_Read()
        {
            // отправитель данные нам читать не нужно и куда - bit-bucket
            IPEndPoint IPep = new IPEndPoint(IPAddress.Any, 0);

            bool boNewREceiveMethod = true;
            // If the working socket data was marked in error before the loop starts, the loop is
            // skipped and the method ends at once.
            if (_sdWork.boErr)
            {
                boStopPortWork_Read = true;
            }
            while (!boStopPortWork_Read)
            {

                // Until boStartPortWork_Read is set the loop only polls through proc.ThreadSleep,
                // so nothing is read from the socket.
                if (!boStartPortWork_Read)
                {
                    proc.ThreadSleep(20, 50);
                    continue;
                }


                IPEndPoint IPep_in = new IPEndPoint(IPAddress.Any, 0);
                string stDebugInfo = null;
                try
                {
                    byte[] txBuf = null;

                    // When _udpClient is null, txBuf stays null and the iteration does nothing, so
                    // the loop goes straight back to the flag checks.
                    if (boNewREceiveMethod && _udpClient != null)
                    {
                        txBuf = _udpClient.Receive(ref IPep_in);

                    }

                    // Datagrams shorter than two bytes can't be classified and are dropped without
                    // being counted.
                    if (txBuf != null && txBuf.Length >= 2)
                    {
                        // Enqueue, counting and signalling happen under the queue's SyncRoot, so a
                        // consumer woken by the event finds the item already in the queue.
                        lock (((ICollection)_queueWorkRead).SyncRoot)
                        {

                            if (boNewREceiveMethod)
                            {
                                _SocketData sd = new _SocketData();
                                sd.dataRead = txBuf;

                                _queueWorkRead.Enqueue(sd);
                                sd.dataRead = null;
                                sd.dataSend = null;
                            }

                            // Counts every queued packet, pulses included; the count is reset only
                            // by the last-packet branch below or by NewArrData.
                            this.iCountPacket++;

                            // Signals for every packet except the pulse and last-packet pairs. For
                            // example, first bytes 8, 10 signal here, while 8, 25 waits in the
                            // queue for a later signal.
                            if (txBuf[0] != 8 || (txBuf[1] != 25 && txBuf[1] != 146))
                            {
                                boCommunicationWas = true;
                                _syncEventsWorkRead.NewItemEvent.Set();
                            }
                        }

                        // проверяет последний пакет
                        if (txBuf[0] == 8 && txBuf[1] == 146)
                        {
                            //последний пакет
                            //Формируем массив данных и второй поток завершит сбор данных

                            stDebugInfo = String.Format("Приняли последний пакет, всего пакетов {0} ",
                                iCountPacket);
                            // The last packet is signalled outside the lock, and this final Set
                            // lets the consumer drain whatever is still queued, including any
                            // pulses.
                            boCommunicationWas = true;
                            long itest1 = _queueWorkRead.LongCount();
                            int itest2 = _queueWorkRead.Count();
                            _syncEventsWorkRead.NewItemEvent.Set();

                            // Resets for the next transfer; the debug text above captured the
                            // total before the reset.
                            iCountPacket = 0;
                        }
                        else if (txBuf[0] == 8 && txBuf[1] == 25)
                        {
                            //пульс
                        }
                        else
                        {
                            string stHex = BitConverter.ToString(txBuf);
                        }
                    }

                    txBuf = null;
                }
                catch (FormatException ex)
                {
                    stDebugInfo = String.Format("Ошибка при приеме FormatException {0}", ex.Message);
                    // Each caught type only logs and forces a collection, and the loop then
                    // resumes; an exception type not listed here ends the loop and the method.
                    GC.Collect();
                }
                catch (ObjectDisposedException ex)
                {
                    stDebugInfo = String.Format("Ошибка при приеме {0} ObjectDisposedException", ex.Message);
                    GC.Collect();
                }
                catch (ArgumentNullException ex)
                {
                    stDebugInfo = String.Format("Ошибка при приеме {0} ArgumentNullException", ex.Message);
                    GC.Collect();
                }
                catch (ArgumentException ex)
                {
                    stDebugInfo = String.Format("Ошибка при приеме {0} ArgumentException", ex.Message);
                    GC.Collect();
                }
                catch (InvalidOperationException ex)
                {
                    stDebugInfo = String.Format("Ошибка при приеме {0} InvalidOperationException", ex.Message);
                    GC.Collect();
                }
                catch (SocketException ex)
                {
                    // Socket errors, including those raised when the client is closed while
                    // Receive is blocked, are logged with their error code before the stop flag is
                    // checked again.
                    stDebugInfo = String.Format("Ошибка при приеме данных SocketException. {0} Error code: {1}.",
                                ex.Message, ex.ErrorCode);
                    GC.Collect();
                }
                if (stDebugInfo != null)
                {

                    Console.WriteLine(stDebugInfo);

                }
            }
            Console.WriteLine("worker thread read SD_Work.Port: terminating gracefully.");
        }


        /// <summary>
        /// останавливает потоки
        /// </summary>
        public void RequestStop_CheckRetom()
        {
            // Sets boStopCheckRetom and waits up to 500 ms for each of the two check threads in
            // turn, so the call can block for about a second. The thread references are dropped
            // whether or not the threads ended within the wait, and any exception is only printed.
            Console.WriteLine("+CheckRetom threads to terminate...");

            try
            {
                boStopCheckRetom = true;
                if (CommunicationThreadCheckRetom != null)
                {
                    if (CommunicationThreadCheckRetom.IsAlive)
                        CommunicationThreadCheckRetom.Join(500);
                }
                CommunicationThreadCheckRetom = null;

                if (CommunicationThreadCheckTime != null)
                {
                    if (CommunicationThreadCheckTime.IsAlive)
                        CommunicationThreadCheckTime.Join(500);
                }
                CommunicationThreadCheckTime = null;




            }catch (Exception e){Console.WriteLine(e);}

            Console.WriteLine("-CheckRetom threads to terminate...");
        }


        /// <summary>
        /// используется для синхронизации
        /// </summary>
        public bool CheckRetomNow { set { boCheckRetomNow = value; } get { return boCheckRetomNow; } }

        public bool RetomReady { set { boRetomReady = value; } get { return boRetomReady; } }

        public bool StartPortCheckRetom
        {
            get { return boStartCheckRetom; }
            set { boStartCheckRetom = value; }
        }
        //===========================


        #region Обработка прерывания Port_Find - старая версия
        //кое где оставлен старый код но поток закрыт
        //в некоторых случаях отправка на конкр порт не идет через FindSend а через SendAndReceiveData_WORK(_SD_Find, ...)

        /// <summary>
        /// // для ускорения закрываем оба потока
        /// </summary>
        public void RequestStop_PortFind()
        {
            // Stops both find threads. The exit events wake a sender blocked in
            // WaitHandle.WaitAny, the stop flags end both loops, each thread gets up to 500 ms to
            // finish, and then _udpClientFind is closed and cleared. The two try blocks are
            // separate, so a failure while setting the events does not prevent the flags, joins
            // and socket close.
            Console.WriteLine("+Find threads to terminate...");
            try
            {
                if (this._syncEventsFindSend != null)
                {
                    this._syncEventsFindSend.ExitThreadEvent.Set();
                }

                // а вдруг не создавались еще эти потоки
                if (this._syncEventsFindRead != null)
                {
                    this._syncEventsFindRead.ExitThreadEvent.Set();
                }
            }
            catch (Exception e){Console.WriteLine(e);}


            try
            {

                // The flags must be true before the client is closed, so a reader woken by the
                // close sees the stop flag and leaves its loop instead of receiving again.
                this.boStopPortFind_Send = this.boStopPortFind_Read = true;
                if (CommunicationThreadFindSend != null)
                {
                    if (CommunicationThreadFindSend.IsAlive)
                        CommunicationThreadFindSend.Join(500);
                }
                CommunicationThreadFindSend = null;


                if (CommunicationThreadFindRead != null)
                {
                    if (CommunicationThreadFindRead.IsAlive)
                        CommunicationThreadFindRead.Join(500);
                }
                CommunicationThreadFindRead = null;
                if (_udpClientFind != null)
                {
                    // Closing also unblocks a Receive in DoPortFind_Read that is still waiting;
                    // that call then ends in one of the reader's exception handlers.
                    _udpClientFind.Close();
                    _udpClientFind = null;
                }
            }
            catch (Exception e){Console.WriteLine(e);}

            Console.WriteLine("-Find threads to terminate...");
        }


        /// <summary>
        /// DoPortFind_Send idles while this is false, and requests already in _queueFindSend wait
        /// there until it is set.
        /// </summary>
        public bool StartPortFind_Send
        {
            get { return boStartPortFind_Send; }
            set { boStartPortFind_Send = value; }
        }

        /// <summary>
        /// DoPortFind_Read keeps receiving and filtering whatever this flag holds; the flag only
        /// decides whether a matching reply is forwarded through SendMsg(106, 14, ...).
        /// </summary>
        public bool StartPortFind_Read
        {
            get { return boStartPortFind_Read; }
            set { boStartPortFind_Read = value; }
        }
        #endregion

        #region Обработка прерывания Port_Find - новая версия - работает UDPclient.Find в отдельном потоке

        /// <summary>
        /// Sender loop for discovery. While started, it waits on _syncEventsFindSend.EventArray;
        /// when WaitAny returns any index other than 1, it dequeues one _SocketData under the
        /// queue's SyncRoot. It then sends that item's dataSend through _udpClientFind to its
        /// AcceptedRetomIPAddress and Port. SendAndReceiveData_FIND is the producer that fills the
        /// queue and sets the event. Send failures are printed and passed to SendMsg, and the loop
        /// runs until boStopPortFind_Send is set.
        /// </summary>
        public void DoPortFind_Send()
        {
            //отправитель данные нам читать не нужно и куда - bit-bucket
            IPEndPoint IPep = new IPEndPoint(IPAddress.Any, 0);
            // A socket already marked in error stops the sender before its first iteration.
            if (_sdFind.boErr)
            {
                boStopPortFind_Send = true;
            }

            while (!boStopPortFind_Send)
            {
                if (!boStartPortFind_Send)
                {
                    proc.ThreadSleep(20, 50);
                    continue;
                }

                // ждем нового элемента в очереди
                // ждем либо 1-го события, либо 2-го - смотрит по очереди

                if (WaitHandle.WaitAny(this._syncEventsFindSend.EventArray) != 1)
                {
                    _SocketData sd;
                    lock (((ICollection)_queueFindSend).SyncRoot)
                    {
                        sd = _queueFindSend.Dequeue();

                    }

                    Console.WriteLine("Finder thread send SD_Find получили сообщение");
                    string stDebugInfo = null;

                    try
                    {
                        try
                        {
                            // Uses the host-name overload of UdpClient.Send, so the address string
                            // stored by SendAndReceiveData_FIND is resolved on each send.
                            _udpClientFind.Send(sd.dataSend, sd.dataSend.Length, sd.AcceptedRetomIPAddress, sd.Port);
                        }
                        catch (SocketException ex)
                        {
                            stDebugInfo = String.Format("FIND Ошибка передачи данных. {0} Error code: {1}.", ex.Message, ex.ErrorCode);
                            string st = stDebugInfo;
                            // This inner handler reports the socket error synchronously and
                            // consumes it, so the outer SocketException handler below is not
                            // reached for send failures.
                            Dispatcher.CurrentDispatcher.Invoke(new Action(() => SendMsg(10001, 1, st, null, null, null, null)));
                        }
                    }
                    catch (FormatException ex)
                    {
                        stDebugInfo = String.Format("FIND Ошибка IP адреса {0}", ex.Message);
                    }
                    catch (ObjectDisposedException ex)
                    {
                        stDebugInfo = String.Format("FIND Ошибка IP адреса {0}", ex.Message);
                    }
                    catch (ArgumentNullException ex)
                    {
                        stDebugInfo = String.Format("FIND Ошибка IP адреса {0}", ex.Message);
                    }
                    catch (ArgumentException ex)
                    {
                        stDebugInfo = String.Format("FIND Ошибка IP адреса {0}", ex.Message);

                    }
                    catch (InvalidOperationException ex)
                    {
                        stDebugInfo = String.Format("FIND Ошибка IP адреса {0}", ex.Message);

                    }
                    catch (SocketException ex)
                    {
                        stDebugInfo = String.Format("FIND Ошибка передачи данных. {0} Error code: {1}.", ex.Message, ex.ErrorCode);

                    }


                    // Errors from the outer handlers are printed and queued to SendMsg through the
                    // current thread's dispatcher.
                    if (stDebugInfo != null)
                    {
                        Console.WriteLine(stDebugInfo);

                        string st = stDebugInfo;
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, st, null, null, null, null)));
                    }

                    string stHex = BitConverter.ToString(sd.dataSend);
                    stDebugInfo = String.Format("FIND из очереди << IP:порт(retom) {0}:{1}, данные {2}",
                        sd.AcceptedRetomIPAddress,
                        sd.Port.ToString(Ci),
                        stHex);
                }

            }
            Console.WriteLine("Finder thread send SD_Find.Port: terminating gracefully.");
        }


        /// <summary>
        /// Метод поиска, отлавливает отклики приборов Ретом на широко вешающий запрос от UDP клиента
        /// </summary>
        public void DoPortFind_Read()
        {
            // отправитель данные нам читать не нужно и куда - bit-bucket
            IPEndPoint IPep = new IPEndPoint(IPAddress.Any, 0);
            // Unlike the sender, this loop does not wait for the start flag. It blocks in
            // _udpClientFind.Receive, keeps only datagrams longer than 12 bytes whose ASCII text
            // contains RETOM-VCH64, and forwards that text when boStartPortFind_Read is set. A
            // socket already marked in error stops it before the first receive.
            if (_sdFind.boErr)
            {
                boStopPortFind_Read = true;
            }
            while (!boStopPortFind_Read)
            {
                string stDebugInfo = null;
                try
                {

                    // With no client this iteration does nothing, and the loop goes straight round
                    // again.
                    if (_udpClientFind != null)
                    {
                        byte[] txBuf = _udpClientFind.Receive(ref IPep);

                        // байт должно быть больше 12
                        if (txBuf != null && txBuf.Length > 12)
                        {
                            string stData = Encoding.ASCII.GetString(txBuf);

                            {
                                // For example, a 20-byte reply without the tag is dropped, and so
                                // is any reply of 12 bytes or fewer, even one that holds the tag.
                                if (stData.IndexOf(@"RETOM-VCH64") == -1)
                                {
                                    Console.WriteLine("отсеиваем и не обрабатываем");
                                    //проверяем - остальные - драйверу они не нужны
                                    continue;
                                }
                            }

                            if (boStartPortFind_Read)
                            {
                                // Invoke on the current thread's dispatcher runs SendMsg
                                // synchronously, so the reply is handed over before the next
                                // Receive.
                                Dispatcher.CurrentDispatcher.Invoke(new Action(() => SendMsg(106, 14, stData, null, null, null, null)));
                            }

                            string stHex = BitConverter.ToString(txBuf);
                            stDebugInfo = String.Format("Find Приняли данные {0}", stHex);
                        }
                    }

                }
                catch (FormatException ex)
                {
                    stDebugInfo = String.Format("Find Ошибка при приеме FormatException {0}", ex.Message);
                }
                catch (ObjectDisposedException ex)
                {
                    stDebugInfo = String.Format("Find Ошибка при приеме {0} ObjectDisposedException", ex.Message);
                }
                catch (ArgumentNullException ex)
                {
                    stDebugInfo = String.Format("Find Ошибка при приеме {0} ArgumentNullException", ex.Message);
                }
                catch (ArgumentException ex)
                {
                    stDebugInfo = string.Format("Find Ошибка при приеме {0} ArgumentException", ex.Message);
                }
                catch (InvalidOperationException ex)
                {
                    stDebugInfo = String.Format("Find Ошибка при приеме {0} InvalidOperationException", ex.Message);
                }
                catch (SocketException ex)
                {
                    stDebugInfo = String.Format("Find Ошибка при приеме данных SocketException. {0} Error code: {1}.",
                            ex.Message, ex.ErrorCode);
                }
                if (stDebugInfo != null)
                {
                    Console.WriteLine(stDebugInfo);

                    string st1;
                    // The error text for SendMsg is cut to 70 characters, while the console gets
                    // the full text.
                    if (stDebugInfo.Length > 70)
                        st1 = stDebugInfo.Remove(70);
                    else
                        st1 = stDebugInfo;

                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, st1, null, null, null, null)));
                }

            }
            Console.WriteLine("Finder thread read SD_Find.Port: terminating gracefully.");
        }

        #endregion


        /// <summary>
        /// если событие генерится драйвером - IP адресом сетевой карты.
        /// если событие генерится Прибором - IP адресом прибора.
        /// </summary>
        private RetomInformation RI
        {
            // Every assignment, null included, is copied into _RetomHF64_Parameters_.RI when
            // parameters are loaded, so clearing RI also clears the device stored with the
            // project.
            set
            {
                _RI = value;

                // если ИСР Ретом найден - сохраняем в проекте
                if (_RetomHF64_Parameters_ != null)
                    _RetomHF64_Parameters_.RI = _RI;
            }
            get { return _RI; }
        }

        /// <summary>
        /// параметры приборов RetomInformation храним в _RetomHF64_Parameters_
        /// это результат посылки запроса Find и обработке запросов Ретом
        /// </summary>
        public bool boRI()
        {
            // True while a device is selected; it becomes false as soon as something assigns RI =
            // null.
            return RI != null;
        }
        /// <summary>
        /// RI is read once into a local, so Number and IPadress come from the same instance even if
        /// another thread replaces RI meanwhile. For example, number 5 gives "N:5, IP:" followed by
        /// the address.
        /// </summary>
        public string stRI_IP_Num()
        {
            RetomInformation RI_ = RI;
            if (RI_ != null)
                return string.Format("N:{0}, IP:{1}", RI_.Number, RI_.IPadress);
            else return "(не подключен)";
        }

        /// <summary>
        /// A device that exists but has IsAccept false is still reported as not connected. The
        /// result ends with RI.strTest1 when a device is set.
        /// </summary>
        public string stRI_IP_Num_()
        {
            RetomInformation RI_ = RI;
            string st1 = RI_ == null || !RI_.IsAccept ? $"прибор не подключен" : $"подключен прибор N:{RI_.Number}, IP:{RI_.IPadress}";
            // When mediator.obj is a non-empty object array, its first element is appended as the
            // coefficient file name, and its second element, if non-empty, as extra text.
            if (mediator != null && (object[])mediator.obj != null && ((object[])mediator.obj).Length != 0)
            {
                st1 = st1 + $", файл коэф - {(string)((object[])mediator.obj)[0]}";
                if (((object[])mediator.obj).Length > 1)                {
                    if (!String.IsNullOrEmpty((string)((object[])mediator.obj)[1]))  st1 = st1 + $", {(string)((object[])mediator.obj)[1]}";
                }
            }

            st1 = st1 + (RI != null ? RI.strTest1 : "");
            return st1;
        }



        /// <summary>
        /// буфер передачи
        /// </summary>
        public int WriteSock(_SocketData SD, byte[] buf, int len)
        {
            // Sends at most buf.Length bytes to SD.Remote because len is clamped; for example, len
            // 2000 with a 1461-byte buffer sends 1461. Returns the byte count on success. Returns
            // -1 when there is no socket or the error code is negative, and otherwise the negated
            // socket error code, so any negative value means failure.
            if (SD.socket == null)
                return -1;

            int iRet = 0;
            try
            {
                iRet = SD.socket.SendTo(buf, len > buf.Length ? buf.Length : len, SocketFlags.None, SD.Remote);
            }
            catch (SocketException ex)
            {
                Console.WriteLine("Ошибка передачи данных. {0} Error code: {1}.", ex.Message, ex.ErrorCode);
                if (ex.ErrorCode < 0)
                    return -1;
                else return -ex.ErrorCode;
            }
            return iRet;
        }

        /// <summary>
        /// ReadSock - буфер приема
        /// </summary>
        public int ReadSock(_SocketData SD, out byte[] buf)
        {
            // The 1461-byte buffer is allocated before any check, so buf is never null, even when
            // the call returns -1. A missing Remote throws instead of returning a code.
            // ReceiveFrom takes SD.Remote by reference and overwrites it with the sender's
            // endpoint, which later WriteSock calls on the same SD then send to.
            buf = new byte[1461];

            if (SD.socket == null)
                return -1;
            if (SD.Remote == null)
                throw new ArgumentNullException("Remote");

            int iRet = 0;
            try
            {
                iRet = SD.socket.ReceiveFrom(buf, ref SD.Remote);
            }
            catch (SocketException ex)
            {
                Console.WriteLine("Нет данных. {0} Error code: {1}.", ex.Message, ex.ErrorCode);
                if (ex.ErrorCode < 0)
                    return -1;
                else return -ex.ErrorCode;
            }
            return iRet;
        }


        /// <summary>
        /// отправка запросов Ретому
        /// </summary>
        private int SendAndReceiveData_WORK(_SocketData SD, byte[] bufSend,
            int len, out byte[] bufRead, byte bMaxCountRepeatRead = 5)
        {
            // Prepares a request for the device and queues it. bufRead is always returned empty
            // and the method returns 1 in every case, so any reply has to come through the read
            // queue. The target is RI.IPadress, or a fixed fallback when no device is selected.
            // _getHostIPEP is called only to validate the address:port string, and its result is
            // discarded.
            bufRead = new byte[0];

            SD.dataSend = bufSend;
            string IPadress = RI != null ? RI.IPadress : "10.0.0.255";
            SD.AcceptedRetomIPAddress = IPadress;

            string stDebugInfo = "null";
            bool boError = false;
            try
            {
                _getHostIPEP(SD.AcceptedRetomIPAddress + ":" + SD.Port.ToString(Ci));
            }
            catch (FormatException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD Ошибка IP адреса {1} > {0}", ex.Message, SD.AcceptedRetomIPAddress);
            }
            catch (ObjectDisposedException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD Ошибка IP адреса {1} > > {0}", ex.Message, SD.AcceptedRetomIPAddress);
            }
            catch (ArgumentNullException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD Ошибка IP адреса > > > {0}", ex.Message);
            }
            catch (ArgumentException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD Ошибка IP адреса {1} > > > > {0}", ex.Message, SD.AcceptedRetomIPAddress);

            }
            catch (InvalidOperationException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD Ошибка IP адреса {1} > > > > > > {0}", ex.Message, SD.AcceptedRetomIPAddress);
            }

            // Only a valid target is queued. Enqueuing and setting NewItemEvent inside the lock
            // means the sender cannot wake before the item is in the queue.
            if (!boError)
            {
                lock (((ICollection)_queueWorkSend).SyncRoot)
                {
                    _queueWorkSend.Enqueue(SD);
                    _syncEventsWorkSend.NewItemEvent.Set();
                }
            }
            else
            {
                // On failure the request is not queued. The error text goes to SendMsg, the device
                // selection is cleared through RI (which also clears the project copy), and
                // SendMsg with code 100 follows.
                SD.AcceptedRetomIPAddress = "10.0.0.255"; // вдруг RI != null а RI.IPadress = null
                SendMsg(10001, 1, stDebugInfo, null, null, null, null);

                RI = null; // по этому признаку и сбрасывается выбор подключенного прибора
                SendMsg(10001, 100, null, null, null, null, null);
            }
            string stHex = BitConverter.ToString(SD.dataSend);
            stDebugInfo = String.Format("в очередь >> IP:порт(retom) {0}:{1}, данные {2}",
                SD.AcceptedRetomIPAddress,
                SD.Port.ToString(Ci),
                stHex);

            if (stDebugInfo.Length > 85)
                stDebugInfo = stDebugInfo.Remove(85);

            return 1;
        }

        private int SendAndReceiveData_FIND(_SocketData SD, byte[] bufSend,
            int len, out byte[] bufRead, byte bMaxCountRepeatRead = 5)
        {
            bufRead = new byte[0];

            SD.dataSend = bufSend;
            SD.AcceptedRetomIPAddress = "255.255.255.255";

            string stDebugInfo = "null";



            bool boError = false;
            try
            {
                _getHostIPEP(SD.AcceptedRetomIPAddress + ":" + SD.Port.ToString(Ci));
            }
            catch (FormatException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD_F Ошибка IP адреса >{0}", ex.Message);
            }
            catch (ObjectDisposedException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD_F Ошибка IP адреса >>{0}", ex.Message);
            }
            catch (ArgumentNullException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD_F Ошибка IP адреса >>>{0}", ex.Message);
            }
            catch (ArgumentException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD_F Ошибка IP адреса >>>> {0}", ex.Message);

            }
            catch (InvalidOperationException ex)
            {
                boError = true;
                stDebugInfo = String.Format("SARD_F Ошибка IP адреса >>>>>{0}", ex.Message);

            }

            if (!boError)
            {
                {
                    lock (((ICollection)_queueFindSend).SyncRoot)
                    {
                        _queueFindSend.Enqueue(SD);
                        _syncEventsFindSend.NewItemEvent.Set();
                    }
                }
            }
            else
            {
                SD.AcceptedRetomIPAddress = "255.255.255.255";
                SendMsg(10001, 1, stDebugInfo, null, null, null, null);
            }
            string stHex = BitConverter.ToString(SD.dataSend);
            stDebugInfo = String.Format("FIND в очередь >> IP:порт(retom) {0}:{1}, данные {2}",
                SD.AcceptedRetomIPAddress,
                SD.Port,
                stHex);

            if (stDebugInfo.Length > 85)
                stDebugInfo = stDebugInfo.Remove(85);

            SendMsg(10001, 1, stDebugInfo, null, null, null, null);

            return 1;
        }







        /// <summary>
        /// Перестраиваем матрицу - наше 2-мерный массив в 1-мерный массив
        /// Создает Массив для хранения принятых данных, должен поддерживать - MakeContinuousArray();
        /// </summary>
        /// <param name="iCountElement"></param>
        /// <returns></returns>
        private int NewArrData(int iCountElement)
        {
            // Prepares a capture of iCountElement packets. Counters are reset, the previous arrays
            // released and a full collection with finalizers forced, so the old buffers can be
            // reclaimed before new ones are allocated. The packet array gets iCountElement empty
            // rows, and the flat array gets (iCountElement + 1) * 1456 / 2 doubles; for example, 3
            // packets give 4 * 1456 / 2 = 2912 slots.
            iCountArrSave = 0;
            iCountPacket = 0;
            i16_DataEthernet = null;
            d16_DataContinuous = null;
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            // Invoke on the current thread's dispatcher runs the message synchronously, before the
            // allocation.
            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                      SendMsg(10001, 1, String.Format("NewArrData {1} {0}", DateTime.Now, iCountElement), null, null, null, null)));

            i16_DataEthernet = new ushort[iCountElement][];// массив iCountElement x 1456 байт запросов Ретом

            // The flag is cleared here, so the flat array is preallocated and MakeContinuousArray
            // writes into it instead of growing it.
            boNeedNewFor_i16_DataContinuous = false; // тест producer_consumer + новый массив
            if (boNeedNewFor_i16_DataContinuous == false)
                d16_DataContinuous = new double[((iCountElement + 1) * 1456) / 2];

            return 1;
        }


        /// <summary>
        /// Stores a packet in a 1-based slot, so iElement 1 goes to index 0. Returns 1 on success,
        /// -2 when NewArrData has not created the array, -3 for an index of zero or less, and -4
        /// past the end. For example, with 3 slots iElement 3 fills index 2 and iElement 4 returns
        /// -4. A repeated index replaces the earlier packet.
        /// </summary>
        private int AddInArrData(int iElement, ushort[] iA)
        {

            if (i16_DataEthernet != null)
                if (iElement > 0)
                    if (i16_DataEthernet.Length >= iElement)
                    {
                        i16_DataEthernet[iElement - 1] = iA;
                        return 1;
                    }
                    else return -4;
                else return -3;
            else return -2;


        }


        /// <summary>
        /// Flattens the packets collected in i16_DataEthernet.
        /// </summary>
        private double[] MakeContinuousArray()
        {
            return MakeContinuousArray(i16_DataEthernet);
        }

        /// <summary>
        /// Converts the packet rows, in order, into signed doubles written from index 0 of
        /// d16_DataContinuous, and returns that array. Rows are read until the first null row or
        /// until boStopPortWork_Read is set, so a partial capture fills only the front and the rest
        /// keeps whatever the array held. Returns null for null input.
        /// </summary>
        private double[] MakeContinuousArray(IEnumerable<ushort[]> i16_DataArr)
        {
            if (i16_DataArr == null)
                return null;

            if (boNeedNewFor_i16_DataContinuous)
                d16_DataContinuous = new double[0];

            int k = 0;
            ushort[][] arr = i16_DataArr as ushort[][] ?? i16_DataArr.ToArray();
            long iCo = i16_DataArr.LongCount();

            // With correction on, the ADC1 zero coefficient shifts every sample; without it the
            // shift is 0 and the correction block below is skipped.
            double dAmpl = mediator.boCorrectData ? _RetomHF64_Parameters_.ADC1.GetZeroKoef() : 0d;

            foreach (var xx in arr)
            {
                if (boStopPortWork_Read)
                    break;

                if (xx == null)
                    break;

                foreach (var x in xx)
                {
                    if (boStopPortWork_Read)
                        break;

                    // When the flag is set, the array is rebuilt from empty and grown by one
                    // element per sample, which copies it each time.
                    if (boNeedNewFor_i16_DataContinuous)
                        Array.Resize(ref d16_DataContinuous, d16_DataContinuous.Length + 1);

                    // Values above 2048 wrap below zero by subtracting 4096. For example, x = 4095
                    // gives -1 - dAmpl, x = 2049 gives -2047 - dAmpl, and x = 100 gives 100 +
                    // dAmpl. The shift is subtracted for wrapped samples and added for the others.
                    double dNew = x > 2048 ? x - 4096 - dAmpl : x + dAmpl;
                    // Correction works on the magnitude. Magnitudes under 5000 go through
                    // ADC1.CorrectU, larger ones are kept, and the sign is restored afterwards,
                    // with zero treated as positive.
                    if (mediator.boCorrectData)
                    {
                        var a__ = Math.Abs(dNew);
                        if (a__  < 5000d) 
                            a__ = _RetomHF64_Parameters_.ADC1.CorrectU(ref a__);
                        
                        dNew = dNew >= 0  ? a__ : -a__;
                    }

                    d16_DataContinuous[k++] = dNew;
                }
            }

            return d16_DataContinuous;


        }






        /// <summary>
        /// Перестраиваем матрицу - наше 2-мерный массив в 1-мерный массив
        /// Создает Массив для хранения принятых данных, должен поддерживать - MakeContinuousArray_ADC2();
        /// </summary>
        /// <param name="iCountElement"></param>
        /// <returns></returns>
        private int NewArrData_ADC2(int iCountElement)
        {
            // Same preparation as NewArrData, for the second converter's buffers and with the same
            // sizing formula, but without the SendMsg notice.
            iCountArrSave_ADC2 = 0;
            iCountPacket_ADC2 = 0;
            i16_DataEthernet_ADC2 = null;
            d16_DataContinuous_ADC2 = null;
            {

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            i16_DataEthernet_ADC2 = new ushort[iCountElement][];// массив iCountElement x 1456 байт запросов Ретом

            boNeedNewFor_i16_DataContinuous_ADC2 = false; // тест producer_consumer + новый массив
            if (boNeedNewFor_i16_DataContinuous_ADC2 == false)
                d16_DataContinuous_ADC2 = new double[((iCountElement + 1) * 1456) / 2];

            return 1;
        }

        /// <summary>
        /// Same 1-based storage and return codes as AddInArrData, targeting i16_DataEthernet_ADC2.
        /// </summary>
        private int AddInArrData_ADC2(int iElement, ushort[] iA)
        {

            if (i16_DataEthernet_ADC2 != null)
                if (iElement > 0)
                    if (i16_DataEthernet_ADC2.Length >= iElement)
                    {
                        i16_DataEthernet_ADC2[iElement - 1] = iA;
                        return 1;
                    }
                    else return -4;
                else return -3;
            else return -2;


        }


        /// <summary>
        /// Flattens the packets collected in i16_DataEthernet_ADC2.
        /// </summary>
        private double[] MakeContinuousArray_ADC2()
        {
            return MakeContinuousArray_ADC2(i16_DataEthernet_ADC2);
        }

        /// <summary>
        /// Same conversion as MakeContinuousArray, but for the second converter. It enumerates the
        /// input directly, stops only at a null row without checking boStopPortWork_Read, and uses
        /// the ADC2 zero coefficient.
        /// </summary>
        private double[] MakeContinuousArray_ADC2(IEnumerable<ushort[]> i16_DataArr)
        {
            if (i16_DataArr == null)
                return null;

            if (boNeedNewFor_i16_DataContinuous_ADC2)
                d16_DataContinuous_ADC2 = new double[0];

            int k = 0;
            long iCo = i16_DataArr.LongCount();

            double dAmpl = mediator.boCorrectData ? _RetomHF64_Parameters_.ADC2.GetZeroKoef() : 0d;

            foreach (var xx in i16_DataArr)
            {
                if (xx == null)
                    break;

                for (int tt = 0; tt < xx.Length; tt++)
                {
                    var x = xx[tt];

                    if (boNeedNewFor_i16_DataContinuous_ADC2)
                        Array.Resize(ref d16_DataContinuous_ADC2, d16_DataContinuous_ADC2.Length + 1);

                    double dNew = x > 2048 ? x - 4096 - dAmpl : x + dAmpl;
                    if (mediator.boCorrectData)
                    {
                        double d2_1 = Math.Abs(dNew);
                        double d2_0 = d2_1;

                        // Magnitudes under 5000 are corrected through ADC2.CorrectParametr only
                        // when ADC2.Regim is not 1; in mode 1 the shifted value passes through
                        // unchanged, apart from the sign handling.
                        if (d2_1 < 5000d)
                            if(_RetomHF64_Parameters_.ADC2.Regim != 1)
                                d2_1 = _RetomHF64_Parameters_.ADC2.CorrectParametr(ref d2_1, 254, 254);

                        dNew = dNew >= 0 ? d2_1 : -d2_1;
                    }
                    d16_DataContinuous_ADC2[k++] = dNew;
                }
            }

            return d16_DataContinuous_ADC2;


        }






        /// <summary>
        /// Writes each packet row to data_arr.txt in the working directory, replacing any earlier
        /// file. Each row becomes one line: the row index, a dash, then the values separated by two
        /// spaces. Writing stops at the first null row. Only IOException is caught and reported,
        /// together with its HRESULT.
        /// </summary>
        private void SaveDataToFileEthernetArr()
        {
            if (i16_DataEthernet == null)
                return;
            try
            {
                using (var fs = new FileStream("data_arr.txt", FileMode.Create))
                {

                    using (var sw = new StreamWriter(fs))
                    {
                        for (int i = 0; i < i16_DataEthernet.Length; i++)
                        {
                            ushort[] x = i16_DataEthernet[i];
                            if (x == null) break;
                            string st1 = String.Format("{0} ", i);
                            sw.Write(st1 + " - ");

                            foreach (string g in x.Select(s => string.Format("{0} ", s.ToString())))
                                sw.Write(g + " ");

                            sw.WriteLine("");
                        }

                        sw.Flush();
                    }
                    fs.Close();
                }
            }
            catch (IOException ex)
            {
                string st = string.Format("Ошибка при работе с файлом data_arr.txt - {0} Error code: {1}.",
                    ex.Message, Marshal.GetHRForException(ex));
                Console.WriteLine(st);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, st, null, null, null, null)));
            }
        }



        private void SaveDataToFileContinuousArr()
        {
            ContinuousArrSaveJob job = new ContinuousArrSaveJob();
            job.Owner = this;
        }


        /// <summary>
        /// Writes d16_DataContinuous to data_con.txt in the working directory, replacing any
        /// earlier file, as one "index - value" line per element, unfilled slots included.
        /// IOException is reported the same way as in SaveDataToFileEthernetArr.
        /// </summary>
        private void SaveDataToFileContinuousArr_()
        {
            if (d16_DataContinuous == null)
                return;
            try
            {
                using (var fs = new FileStream("data_con.txt", FileMode.Create))
                {

                    using (var sw = new StreamWriter(fs))
                    {
                        for (int i = 0; i < d16_DataContinuous.Length; i++)
                        {
                            double x = d16_DataContinuous[i];
                            string st1 = String.Format("{0} - {1}", i, d16_DataContinuous[i]);
                            sw.WriteLine(st1);
                        }

                        sw.Flush();
                    }
                    fs.Close();
                }
            }
            catch (IOException ex)
            {
                string st = string.Format("Ошибка при работе с файлом data_con.txt - {0} Error code: {1}.",
                    ex.Message, Marshal.GetHRForException(ex));
                Console.WriteLine(st);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => SendMsg(10001, 1, st, null, null, null, null)));
            }
        }





        /// <summary>
        /// под оригинал и под коррекцию - обработка и модуляция - amplitude value
        /// </summary>
        public double GetAmpl()
        {
            // Uses the ADC1 flat array as last built by MakeContinuousArray or preallocated by
            // NewArrData.
            return GetAmpl(d16_DataContinuous);
        }



        /// <summary>
        /// Returns the arithmetic mean of the samples, or -1 for a null or empty array. Each sample
        /// is truncated toward zero to long before summing, so [1.7, 2.6] sums to 3 and yields 1.5,
        /// and [-1.5, 1.5] yields 0.
        /// </summary>
        public double GetAmpl(double[] d16_DataContinuousArr)
        {
            if (d16_DataContinuousArr == null || d16_DataContinuousArr.Length == 0)
                return -1;

            return 1.0 * d16_DataContinuousArr.Sum(x => (long)x) / d16_DataContinuousArr.Length;
        }

        public double GetTrueRMS()
        {
            // Applies the static calculation to the ADC1 flat array.
            return GetTrueRMS(d16_DataContinuous);
        }

        /// <summary>
        /// Computes the mean, subtracts it from each sample and returns the square root of the mean
        /// squared deviation (the population standard deviation), so a constant offset adds
        /// nothing. For example, [1, 3] has mean 2 and squared deviations 1 and 1, and returns
        /// sqrt(2 / 2) = 1. Returns -1 for null or empty input.
        /// </summary>
        public static double GetTrueRMS(double[] d16_DataContinuousArr)
        {
            if (d16_DataContinuousArr == null || d16_DataContinuousArr.Length == 0)
                return -1;


            double Average = (double)d16_DataContinuousArr.Sum(t => (double)t);
            double Upost = (double)Average / d16_DataContinuousArr.Length;
            double Sigma = Math.Sqrt((double)d16_DataContinuousArr.Sum(t => (double)((t - Upost) * (t - Upost))) / d16_DataContinuousArr.Length);

            return Sigma;
        }




        /// <summary>
        /// Holds only a back-reference to the driver through Owner.
        /// </summary>
        class ContinuousArrSaveJob
        {
            // для сохранения файла
            public CDrvRetom Owner { set; get; }
        }
    }
}
