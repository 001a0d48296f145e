/*
 * Runs the worker-thread loops that talk to the device over UDP and passes their reports to the
 * rest of the program through SendMsg. One loop drains a queue of outgoing packets and sends each
 * one through _udpClient. Another drains a queue of received packets, decodes them, and sets
 * boCommunicationWas when a reply arrives. DoCheckRetom reads and clears that flag to decide
 * whether the link is alive, and DoCheckTime polls GetLastDate at long intervals. Each loop pauses
 * while its start flag is false and ends when its stop flag is true. RequestStop_PortWork must run
 * before _udpClient is dropped so the workers are stopped first.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using proc_func_const;

#endregion

namespace DrvRetHF64
{
    public partial class CDrvRetom
    {
        /// <summary>
        /// Passes all eight arguments unchanged to mediator.SendMsg. Calls in this file pass a
        /// message kind, a sub-command or level, then text and sometimes a display level.
        /// </summary>
        public void SendMsg(Int64 message,Int64 command, object oParam1 = null, object oParam2 = null, object oParam3 = null, object oParam4 = null, object oParam5 = null, object oParam6 = null) 
        {
            //вызываем метод отправки 
            mediator.SendMsg(message, command, oParam1, oParam2, oParam3, oParam4, oParam5, oParam6);
        }


        #region Остановка классов, которые работают с портами

        /// <summary>Останавливает потоки работы с портом и закрывает UDP клиент</summary>
        public void RequestStop_PortWork()
        {

            // Shutdown runs as three separate try blocks, so an exception in signalling or joining
            // still lets the UDP client be closed afterwards.
            System.Console.WriteLine("+Work threads to terminate... begin");
            try
            {
                // The exit events are set first because a worker blocked in WaitHandle.WaitAny
                // only wakes on an event. Without them it would never get back to the top of its
                // loop to read the stop flag.
                if (_syncEventsWorkSend != null)
                {
                    _syncEventsWorkSend.ExitThreadEvent.Set();
                }

                if (_syncEventsWorkRead != null)
                {
                    _syncEventsWorkRead.ExitThreadEvent.Set();
                }

            }
            catch (Exception e1)
            {
                System.Console.WriteLine(e1);
            }


            try
            {
                // These flags end the outer while loops of the send and read workers once they
                // come back from waiting or sleeping.
                boStopPortWork_Send = true;
                boStopPortWork_Read = true;



                // Short pause so the workers can see the flags before the joins below start.
                proc.ThreadSleep(100, 50);
                // дожидаемся завершения потока


                if (CommunicationThreadWorkSend != null)
                {
                    if (CommunicationThreadWorkSend.IsAlive)
                    {
                        // Join waits at most 500 ms. If the thread has not finished by then, the
                        // reference is still cleared on the next line and the thread is left
                        // running on its own.
                        CommunicationThreadWorkSend.Join(500);
                    }
                }
                CommunicationThreadWorkSend = null;


                if (CommunicationThreadWorkRead != null)
                {
                    if (CommunicationThreadWorkRead.IsAlive)
                    {
                        CommunicationThreadWorkRead.Join(500);
                    }
                }
                CommunicationThreadWorkRead = null;


                // The read stop flag and read exit event are set again here for the processing
                // thread, which waits on the same event array. If that event is auto-reset, the
                // first Set may already have been used by the read thread.
                boStopPortWork_Read = true;

                if (_syncEventsWorkRead != null)
                {
                    _syncEventsWorkRead.ExitThreadEvent.Set();
                }

                if (CommunicationThreadWorkProcessingReadedData != null)
                {
                    if (CommunicationThreadWorkProcessingReadedData.IsAlive)
                    {
                        if (CommunicationThreadWorkProcessingReadedData.Join(500))
                        {
                            CommunicationThreadWorkProcessingReadedData = null;
                        }
                    }
                }

                // Cleared whether or not Join succeeded, so a later start creates a new thread
                // object.
                CommunicationThreadWorkProcessingReadedData = null;

            }
            catch (Exception e2)  
            {
                System.Console.WriteLine(e2);
            }

            System.Console.WriteLine("+Work threads to terminate...thread");

            try
            {
                // The client is closed only after the workers were signalled and joined. A send
                // still running at this point would hit ObjectDisposedException, which the send
                // loops catch and report.
                if (_udpClient != null)
                {
                    _udpClient.Close();
                    _udpClient = null;
                }
            }
            catch (Exception e3)   
            {
                System.Console.WriteLine(e3);
            }

            System.Console.WriteLine("-Work threads to terminate...end");
        }

        /// <summary>Определяет состояние потока:
        /// True - поток передачи работает
        /// False - поток передачи остановлен	
        /// </summary>
        public Boolean StartPortWork_Send
        {
            // Setting this to false pauses the send loop, which then polls every short sleep. Only
            // boStopPortWork_Send ends the loop.
            get { return boStartPortWork_Send; }
            set { boStartPortWork_Send = value; }
        }
     

        /// <summary>Определяет состояние потока:
        /// True - поток работает
        /// False - поток остановлен	
        /// </summary>
        public Boolean StartPortWork_Read
        {
            // Same as StartPortWork_Send, but for the read-processing loop. Only
            // boStopPortWork_Read ends it.
            get { return boStartPortWork_Read; }
            set { boStartPortWork_Read = value; }
        }

        /// <summary>Преобразует строку вида "IP:порт" в конечную точку</summary>
        /// <param name="text">Входная строка</param>
        private System.Net.EndPoint _getHostEP(string text)
        {
            string strIP = text.Remove(text.IndexOf(":"), text.Length - text.IndexOf(":"));
            int intPort = Convert.ToInt32(text.Remove(0, text.IndexOf(":") + 1));
            return new System.Net.IPEndPoint(System.Net.IPAddress.Parse(strIP), intPort);
        }


        // Преобразует строку вида "IP:порт" в конечную точку
        // Входная строка
        private System.Net.IPEndPoint _getHostIPEP(string text)
        {
            // Same parsing as _getHostEP, but the result is typed as IPEndPoint so callers can use
            // its Address and Port directly.
            string strIP = text.Remove(text.IndexOf(":"), text.Length - text.IndexOf(":"));
            int intPort = Convert.ToInt32(text.Remove(0, text.IndexOf(":") + 1));
            return new System.Net.IPEndPoint(System.Net.IPAddress.Parse(strIP), intPort);
        }



        // Класс, который обрабатывает очередь Send сообщений
        public void DoPortWork_Send_1()
        {
            // Represents an IPv4 endpoint
            System.Net.IPEndPoint myIpEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);

            // If the shared socket data already reports an error, the stop flag is set before the
            // loop. The loop then never runs and the thread only prints its termination line.
            if (_sdWork.boErr)
            {
                // завершаем работу потока
                boStopPortWork_Send = true;
            }

            // Runs until RequestStop_PortWork sets the stop flag. While boStartPortWork_Send is
            // false it only sleeps.
            while (!boStopPortWork_Send)
            {
                if (!boStartPortWork_Send)
                {
                    proc.ThreadSleep(20, 50);

                }
                else if (WaitHandle.WaitAny(_syncEventsWorkSend.EventArray) != 1)
                {
                    // The queue lock is held for the whole batch, including the network sends. Any
                    // code locking the same SyncRoot waits until every queued packet has been
                    // sent.
                    lock (((ICollection)_queueWorkSend).SyncRoot)
                    {
                        while (_queueWorkSend.Count() > 0)
                        {
                            _SocketData sd = _queueWorkSend.Dequeue();

                            Console.WriteLine("worker thread send SD_Work получили сообщение");

                            string strTmp = null;
                            try
                            {
                                // When the client is null, the packet is still dequeued and logged
                                // below but is not sent.
                                if (_udpClient != null)
                                {
                                    // Sends the whole dataSend buffer to the address and port
                                    // carried in the queued item.
                                    _udpClient.Send(sd.dataSend, sd.dataSend.Length, sd.AcceptedRetomIPAddress, sd.Port);
                                }
                            }
                            catch (FormatException e)
                            {
                                // Each caught exception is turned into text instead of ending the
                                // thread. All these types get the same address-error prefix; only
                                // SocketException also reports its error code.
                                strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                            }
                            catch (ObjectDisposedException e)
                            {
                                strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                            }
                            catch (ArgumentNullException e)
                            {
                                strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                            }
                            catch (ArgumentException e)
                            {
                                strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                            }
                            catch (InvalidOperationException e)
                            {
                                strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                            }
                            catch (System.Net.Sockets.SocketException e)
                            {
                                strTmp = string.Format("Ошибка передачи данных. {0} Error code: {1}.", e.Message, e.ErrorCode);
                            }


                            // Error text is posted only when a send failed. The copy into strtmp1
                            // keeps the queued lambda from seeing strTmp, which is reassigned to
                            // the log line before the dispatcher runs the action.
                            if (strTmp!=null)
                            {
                                Console.WriteLine(strTmp);
                                string strtmp1 = strTmp;
                                // BeginInvoke queues the report on the dispatcher of the calling
                                // thread and returns without waiting.
                                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(CEE.RECEIVED_MESSAGE, 1, strtmp1, 1); }));
                            }


                            // BitConverter.ToString gives hyphen-separated hex, e.g. bytes {0x24,
                            // 0x04} become "24-04". Every dequeued packet is logged this way, even
                            // if its send failed.
                            string strSend = BitConverter.ToString(sd.dataSend);
                            strTmp = string.Format("из очереди << IP:порт(retom) {0}:{1}, данные {2}", sd.AcceptedRetomIPAddress, sd.Port.ToString(Ci), strSend);

                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { SendMsg(CEE.RECEIVED_MESSAGE, 1, strTmp); }));

                        }
                    }
                }
            }
            Console.WriteLine("worker thread send SD_Work.Port: terminating gracefully.");
        }


        /// <summary>
        /// Периодически запрашивает последнюю дату
        /// </summary>
        public void DoCheckTime()
        {
            // First waits up to 1500 short sleeps, checking the stop flag on each one so shutdown
            // is not held up by the delay.
            Console.WriteLine("worker thread CheckTime: start pause: "+DateTime.Now.ToString());

            for (int i=0;i<1500;i++)
            {//пауза перед прверкой общения 
                if (boStopCheckRetom)
                {
                    break;
                }
                proc.ThreadSleep(20, 50);
            }

            Console.WriteLine("worker thread CheckTime: now work: " + DateTime.Now.ToString());
            // After the initial delay, each round reads the last date and then waits a longer
            // stretch of 5000 short sleeps. Both waits stop early when boStopCheckRetom is set.
            while (!boStopCheckRetom)
            {
                if (!boStartCheckRetom)
                {
                    proc.ThreadSleep(20, 50);

                }
                else
                {
                    // GetLastDate(null) is run on the current thread's dispatcher when access is
                    // required, and called directly otherwise. Its result is stored in the dtLast
                    // field.
                    if (!Dispatcher.CurrentDispatcher.CheckAccess())
                    {
                        Dispatcher.CurrentDispatcher.Invoke( DispatcherPriority.Normal, new Action(() => { 
                                                                                                            dtLast = GetLastDate(null);
                                                                                                        }));
                    }
                    else
                    {
                        dtLast = GetLastDate(null);
                    }

                    // Five thousand sleeps between polls, each preceded by a stop check, so the
                    // next date request is widely spaced but shutdown stays prompt.
                    for (int i = 0; i < 5000; i++)//дополнительная пауза после выполнения подкачки даты и чтения
                    {
                        if (boStopCheckRetom)
                        {
                            break;
                        }
                        proc.ThreadSleep(20, 50);
                    }
                }
            }

            Console.WriteLine("worker thread CheckTime: terminating gracefully.");
        }

        /// <summary>
        /// Проверяет наличие связи с прибором
        /// </summary>
        public void DoCheckRetom()
        {
            // All link-state flags are cleared on start, so no reply seen before this thread
            // started counts toward the first round.
            boRetomReady= false;
         
            boChRet = false;
            boCheckRetomNow = false;

            while (!boStopCheckRetom)
            {
                // Waits while checking is disabled or RI is null. RI supplies the number, IP and
                // version used in the lost/restored messages.
                if (!boStartCheckRetom || RI==null)
                {
                    proc.ThreadSleep(20, 50);

                }
                else
                {
                    // Each round starts by logging an attempt and asking, through the mediator,
                    // for GetSync_DistanceToTheSpotTarget and GetStatusNS6. The round then watches
                    // boCommunicationWas, which the read-processing loop sets when replies arrive.
                    if (!Dispatcher.CurrentDispatcher.CheckAccess())
                    {
                        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>{
                                                                                                        SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("+связь с Ретом ВЧ64 {0}", DateTime.Now), 2);
                                                                                                        SendMsg(CEE.CONTROL_ACTION, (Int64)CEE.CONTROL_ACTION_COMMAND.GetSync_DistanceToTheSpotTarget);
                                                                                                        SendMsg(CEE.CONTROL_ACTION, (Int64)CEE.CONTROL_ACTION_COMMAND.GetStatusNS6);
                                                                                                    }));
                    }
                    else
                    {
                        SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("++связь с Ретом ВЧ64 {0}", DateTime.Now), 2);
                        SendMsg(CEE.CONTROL_ACTION, (Int64)CEE.CONTROL_ACTION_COMMAND.GetSync_DistanceToTheSpotTarget);
                        SendMsg(CEE.CONTROL_ACTION, (Int64)CEE.CONTROL_ACTION_COMMAND.GetStatusNS6);
                    }

                    boChRet = false;

                    // dtStart paces the 0.5 s samples, dtLast holds the last time a reply was
                    // seen, and dtNS16 marks the round start and is never moved. This local dtLast
                    // hides the field of the same name that DoCheckTime writes.
                    DateTime dtStart = DateTime.Now;
                    DateTime dtLast = DateTime.Now;
                    DateTime dtNS16 = DateTime.Now;

                    while (true)
                    {
                        if (boStopCheckRetom)
                        {
                            break;
                        }

                        // A forced check ends the round at once and counts as success, so the
                        // success branch below runs and clears the flags.
                        if (boCheckRetomNow)
                        {
                            boCheckRetomNow = false;
                            Dispatcher.CurrentDispatcher.BeginInvoke( new Action(() => { SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("принудительно связь с Ретом ВЧ64 {0}", DateTime.Now), 2); }));
                            boChRet = true;
                            break;
                        }

   
                        proc.ThreadSleep(50, 50, false);

                        //если больше 10 сек прошло с начала проверки - выходим
                        TimeSpan diff11 = DateTime.Now - dtNS16;
                        // Hard limit of 10 s per round from dtNS16. If a reply was seen earlier,
                        // boChRet is already true and the round ends as a success.
                        if (diff11.TotalSeconds > 10)
                        {
                            break;
                        }

                        //проверяем каждые 500 мсек
                        TimeSpan diff = DateTime.Now - dtStart;
                        // The flag is sampled only every 0.5 s. Iterations in between only sleep
                        // and check the time limits.
                        if (diff.TotalSeconds < 0.5)
                        {
                            continue;
                        }
                        dtStart = DateTime.Now;

                        // boCommunicationWas is not cleared inside the round, so once a reply is
                        // seen every later sample also counts. Example: a reply at 0.7 s is seen
                        // at the 1.0 s sample and keeps boChRet true until the 10 s limit ends the
                        // round.
                        if (boCommunicationWas)
                        {
                            boChRet = true;//получили ответ от Ретома
                            dtLast = DateTime.Now;
                        }
                        else
                        {
                            // With no reply, dtLast stays at the round start. Samples at 0.5 to
                            // 2.0 s are within the limit, and the 2.5 s sample exceeds 2 s and
                            // ends the round as a failure.
                            if ((DateTime.Now - dtLast).TotalSeconds > 2 )
                            {
                                break;
                            }
                        }

                        if (boStopCheckRetom)
                        {
                            break;
                        }
                    }


                    // Failure branch: first takes the number, IP and version from RI, or 0 and
                    // "none" if RI has become null. It then increments the error count and reports
                    // the loss.
                    if (!boChRet)
                    {
                        //не получили ответ от Ретома
                        Number = 0;
                        IP_RET = "none";
                        RET_ver = "none";
                        if (RI!=null)
                        {
                            Number = RI.Number;
                            IP_RET = RI.IPadress;
                            RET_ver = RI.Ver;
                        }

                        byErrCheckRetomCount++;

                        bool boDbg = boChRet;

                        if (!Dispatcher.CurrentDispatcher.CheckAccess())
                        {
                            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                                                {
                                                                                                    SendMsg(CEE.RECEIVED_MESSAGE, 1, "--------------------------------------------------------");
                                                                                                    // Only arguments {0} to {3} appear in the text. The
                                                                                                    // line after the frame sends
                                                                                                    // SendEventBadCommunicationWithRET as the command of
                                                                                                    // a RECEIVED_MESSAGE, and this is repeated on every
                                                                                                    // failed round.
                                                                                                    SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("связь с Ретом ВЧ64 {1}, IP {2}, Ver ПО {3}  потеряна {0}", DateTime.Now, Number, IP_RET, RET_ver, byErrCheckRetomCount, boDbg, boCommunicationWas), 2);
                                                                                                    SendMsg(CEE.RECEIVED_MESSAGE, 1, "--------------------------------------------------------");
                                                                                                    SendMsg(CEE.RECEIVED_MESSAGE, (Int64)CEE.CONTROL_ACTION_COMMAND.SendEventBadCommunicationWithRET);
                                                                                                }));
                        }
                        else
                        {
                            SendMsg(CEE.RECEIVED_MESSAGE, 1, "--------------------------------------------------------");
                            SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("связь с Ретом ВЧ64 {1}, IP {2}, Ver ПО {3}  потеряна {0}", DateTime.Now, Number, IP_RET, RET_ver, byErrCheckRetomCount, boDbg, boCommunicationWas), 2);
                            SendMsg(CEE.RECEIVED_MESSAGE, 1, "--------------------------------------------------------");
                            SendMsg(CEE.RECEIVED_MESSAGE, (Int64)CEE.CONTROL_ACTION_COMMAND.SendEventBadCommunicationWithRET);
                        }
                    }
                    else
                    {
                        // "Restored" is reported only after at least one failed round. Its number,
                        // IP and version are the values saved by the last failure, since only that
                        // branch updates them.
                        if (byErrCheckRetomCount>0)
                        {
                            if (!Dispatcher.CurrentDispatcher.CheckAccess())
                            {
                                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                                                    {
                                                                                                        SendMsg(CEE.RECEIVED_MESSAGE, 1, "--------------------------------------------------------");
                                                                                                        SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("связь с Ретом ВЧ64 {1}, IP {2}, Ver ПО {3} восстановлена {0}", DateTime.Now, Number, IP_RET, RET_ver), 2);
                                                                                                        SendMsg(CEE.RECEIVED_MESSAGE, 1, "--------------------------------------------------------");
                                                                                                        SendMsg(CEE.RECEIVED_MESSAGE, (Int64)CEE.CONTROL_ACTION_COMMAND.SendEventOKCommunicationWithRET);
                                                                                                    }));
                            }
                            else
                            {
                                SendMsg(CEE.RECEIVED_MESSAGE, 1, "--------------------------------------------------------");
                                SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("связь с Ретом ВЧ64 {1}, IP {2}, Ver ПО {3} восстановлена {0}", DateTime.Now, Number, IP_RET, RET_ver), 2);
                                SendMsg(CEE.RECEIVED_MESSAGE, 1, "--------------------------------------------------------");
                                SendMsg(CEE.RECEIVED_MESSAGE, (Int64)CEE.CONTROL_ACTION_COMMAND.SendEventOKCommunicationWithRET);
                            }
                        }
                        // Resetting the count means the restored message appears once per outage,
                        // not after every successful round.
                        byErrCheckRetomCount = 0;


                        // Clearing boCommunicationWas makes the next round need a fresh reply.
                        // Clearing boCheckRetomNow drops any forced check requested during this
                        // round.
                        boCommunicationWas = false;
                        boChRet = false;
                        boCheckRetomNow = false;
                    }
                }
            }
            Console.WriteLine("worker thread CheckRetomt: terminating gracefully.");
        }


        // Класс, который обрабатывает очередь Send сообщений
        public void DoPortWork_Send()
        {
            // Represents an IPv4 endpoint
            System.Net.IPEndPoint myIpEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);

            // Same start-up error check as DoPortWork_Send_1: an error in _sdWork ends the thread
            // before its loop.
            if (_sdWork.boErr)
            {
                // завершаем работу потока
                boStopPortWork_Send = true;
            }

            while (!boStopPortWork_Send)
            {
                if (!boStartPortWork_Send)
                {
                    proc.ThreadSleep(20, 50);

                }
                else if (WaitHandle.WaitAny(_syncEventsWorkSend.EventArray) != 1)
                {
                    // Unlike DoPortWork_Send_1, the lock covers only each Dequeue, so the queue is
                    // free for other users while the network send runs.
                    while (_queueWorkSend.Count() > 0)
                    {
                        _SocketData sd;
                        lock (((ICollection)_queueWorkSend).SyncRoot)
                        {
                            sd = _queueWorkSend.Dequeue();
                        }

                        Console.WriteLine("worker thread send SD_Work получили сообщение");

                        string strTmp = null;
                        try
                        {
                            if (_udpClient != null)
                            {
                                if (_udpClient.Client!=null)
                                {
                                    // Sets a send timeout of 1000 ms on the underlying socket
                                    // before each send, bounding how long one Send can block.
                                    _udpClient.Client.SendTimeout = 1000;
                                }
                                _udpClient.Send(sd.dataSend, sd.dataSend.Length, sd.AcceptedRetomIPAddress, sd.Port);
                            }
                        }
                        catch (FormatException e)
                        {
                            strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                        }
                        catch (ObjectDisposedException e)
                        {
                            strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                        }
                        catch (ArgumentNullException e)
                        {
                            strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                        }
                        catch (ArgumentException e)
                        {
                            strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                        }
                        catch (InvalidOperationException e)
                        {
                            strTmp = string.Format("Ошибка IP адреса {0}", e.Message);
                        }
                        catch (System.Net.Sockets.SocketException e)
                        {
                            strTmp = string.Format("Ошибка передачи данных. {0} Error code: {1}.", e.Message, e.ErrorCode);
                        }


                        if (strTmp!=null)
                        {
                            Console.WriteLine(strTmp);
                            string strtmp1 = strTmp;
                            // Reports go straight to SendMsg on this worker thread instead of
                            // through the dispatcher, so the mediator is called from this thread.
                            SendMsg(CEE.RECEIVED_MESSAGE, 1, strtmp1);
                        }


                        string strSend = BitConverter.ToString(sd.dataSend);
                        strTmp = string.Format("из очереди << IP:порт(retom) {0}:{1}, данные {2}", sd.AcceptedRetomIPAddress, sd.Port.ToString(Ci), strSend);

                        // Every dequeued packet is logged as hex with its target address and port,
                        // after any error line for the same packet.
                        SendMsg(CEE.RECEIVED_MESSAGE, 1, strTmp);
                    }
                }
            }
            Console.WriteLine("worker thread send SD_Work.Port: terminating gracefully.");
        }

        // Класс, который обрабатывает очередь Read сообщений
        public void DoPortWork_ProcessingReadedData_1()
        {
            // Same start-up error check as the send loops, applied to the read stop flag.
            if (_sdWork.boErr)
            {
                // завершаем работу потока
                boStopPortWork_Read = true;
            }

            while (!boStopPortWork_Read)
            {
                if (!boStartPortWork_Read)
                {
                    proc.ThreadSleep(20, 50);

                }
                else if (WaitHandle.WaitAny(_syncEventsWorkRead.EventArray) != 1)
                {
                    // The lock is held while the whole batch is decoded, including array building
                    // and file saving for the OUTER command.
                    lock (((ICollection)_queueWorkRead).SyncRoot)
                    {
                        while (_queueWorkRead.Count() > 0)
                        {
                            _SocketData sd = _queueWorkRead.Dequeue();

                            Console.WriteLine("worker thread processing data SD_Work получили сообщение");

                            // Null packets and packets shorter than two bytes are dropped without
                            // any report.
                            if (sd.dataRead != null)
                            {
                                if (sd.dataRead.Length >= 2)
                                {
                                    // A packet starting 0x24 0x04 counts as an ADC1 data packet.
                                    // It marks the link alive for DoCheckRetom and raises
                                    // lCountDataADC1, whose value is posted to the mediator.
                                    if (sd.dataRead[1] == 0x04 && sd.dataRead[0] == 0x24)
                                    {
                                        boCommunicationWas = true;
                                        lCountDataADC1++;

                                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                                                                        {
                                                                                            SendMsg(CEE.COUNTER_DATAADC1, (Int64)CEE.CONTROL_ACTION_COMMAND.COUNTER_DATAADC1, lCountDataADC1);
                                                                                        }));
                                    }

                                    //TypeCommand
                                    switch (sd.dataRead[1])
                                    {
                                        // Only the two configuration-state commands in byte 1 are
                                        // decoded. Any other command byte does nothing here beyond
                                        // the 0x24/0x04 check above.
                                        case (byte)CommandsStart.CMD_READ_CONFIDSTATE:
                                        case (byte)CommandsStart.CMD_READ_CONFIDSTATE_OUTER:
                                            // Also requires first byte 0x08 and more than four
                                            // bytes, so at least one full data word follows the
                                            // three header bytes.
                                            if ((sd.dataRead[0] == 0x08) && (sd.dataRead.Length > 4)) //данные с 4 по предпоследний == первый тоже включен
                                            {
                                                boCommunicationWas = true;

                                                short ii = 0;
                                                // Words start at index 3 and take bytes in pairs.
                                                // Length 9 gives (9-3)/2 = 3 words from 3-4, 5-6,
                                                // 7-8. Length 8 gives 2 words, and trailing byte 7
                                                // is skipped by the x < Length-1 check.
                                                UInt16[] arrNewdata = new UInt16[(sd.dataRead.Length - 3) / 2];
                                                for (int x = 3; x < sd.dataRead.Length; x++)
                                                {
                                                    if (x < sd.dataRead.Length - 1)
                                                    {
                                                        arrNewdata[ii++] = (UInt16)proc.MakeWord(sd.dataRead[x], sd.dataRead[++x]);
                                                    }
                                                }

                                                // With Length > 4 the array holds at least one word,
                                                // so the guard passes for every packet that reaches
                                                // it.
                                                if (arrNewdata.Length > 0)
                                                {
                                                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("Сохраняем {0} пакет", iCountArrSave));
                                                    }));

                                                    // Stores the words under the current iCountArrSave,
                                                    // then advances it, so successive packets get
                                                    // consecutive indices.
                                                    AddInArrData(iCountArrSave++, arrNewdata);
                                                }



                                                // The OUTER variant also builds the continuous array
                                                // and writes both files. This happens after
                                                // AddInArrData has been given the current packet.
                                                if (sd.dataRead[1] == (byte)CommandsStart.CMD_READ_CONFIDSTATE_OUTER)
                                                {
                                                    boCommunicationWas = true;
                                                    MakeContinuousArray();
                                                    SaveDataToFileEthernetArr();
                                                    SaveDataToFileContinuousArr();
                                                }


                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            Console.WriteLine("worker thread processing data SD_Work.Port: terminating gracefully.");
        }



        /// <summary>
        /// Обработка получения времени по NTP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ntpClient_TimeReceived(object sender, proc_func_const.NtpClient.TimeReceivedEventArgs e)
        {
            //проверим, что отображать
            if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.iDebug > 0)
            {
                // Logs only when parameters are loaded and iDebug is positive. It shows the
                // received NTP time next to the local UTC time, and Invoke waits for the report to
                // finish.
                Dispatcher.CurrentDispatcher.Invoke(new Action(() => { SendMsg(CEE.RECEIVED_MESSAGE, 1, string.Format("ntp Ретом ВЧ64 время1 {1}, время2 {2}  {0}", DateTime.Now, e.CurrentTime.ToLongTimeString(), DateTime.Now.ToUniversalTime().ToLongTimeString()), 2); }));
            }
        }
        #endregion

    }
}
