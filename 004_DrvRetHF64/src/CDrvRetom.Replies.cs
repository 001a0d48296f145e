/*
 * Takes the packets queued in _queueWorkRead on a worker loop and turns each one into state
 * changes and numbered SendMsg notifications. The handler is chosen mainly from the first two
 * bytes of the packet. Each packet runs through a long chain of tests in a fixed order: 0xFF
 * status codes, ASCII greetings, 0x27 frames, GnU and output status, the time request handshake,
 * coefficient-file chunks, ADC sample streams, measurement results and digital I/O replies. A
 * handler that finishes a packet uses continue; otherwise the packet falls through to the later
 * tests. Class members such as the start and stop flags, boCommunicationWas, RetomReady, the
 * packet counters, the receive arrays and _RetomHF64_Parameters_ are read and rewritten here. The
 * loop waits for boStartPortWork_Read and a signal on _syncEventsWorkRead before draining the
 * queue, and it rechecks boStopPortWork_Read between stages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using proc_func_const;

namespace DrvRetHF64
{
	/// <summary>
	/// Сам драйвер
	/// </summary>
	public partial class CDrvRetom
	{
		/// <summary>
		/// Worker loop body that returns only once boStopPortWork_Read is true. Notifications go
		/// through SendMsg with a pair of numeric codes, mostly wrapped in
		/// Dispatcher.CurrentDispatcher.Invoke. Dispatcher.CurrentDispatcher is the dispatcher that
		/// belongs to the thread running this loop.
		/// </summary>
		private void DoPortWork_ProcessingReadedData()
		{
			// If the socket data object already reports an error on entry, the stop flag is
			// raised. Neither loop then runs, and the method goes straight to the closing console
			// line.
			if (_sdWork.boErr)
			{
				boStopPortWork_Read = true;
			}

			// One pass per wake-up; the inner loop below drains everything queued at that moment.
			while (!boStopPortWork_Read)
			{

				// Until the start flag is set, the thread only sleeps through proc.ThreadSleep(20,
				// 50) and polls again. The stop flag still ends the loop during this wait.
				if (!boStartPortWork_Read)
				{
					proc_func_const.proc.ThreadSleep(20, 50);
					continue;
				}


				// WaitAny blocks until an event in EventArray is signalled and returns the lowest
				// signalled index. Index 1 sends control back to the top without touching the
				// queue; any other index goes on to drain it.
				if (WaitHandle.WaitAny(_syncEventsWorkRead.EventArray) == 1) // на всякий случай
				{
					continue;
				}
				
				// Each pass handles exactly one packet SD, and a continue anywhere below moves on
				// to the next queued packet.
				while (_queueWorkRead.Count() > 0)
				{
					_SocketData SD;
	
					// Clearing the queue on stop makes the Count test fail, so the inner loop
					// ends, and the outer loop then ends on the same flag.
					if (boStopPortWork_Read)
					{
						_queueWorkRead.Clear();
						continue;
					}
	
					// Only the Dequeue itself is done while holding the queue's SyncRoot lock.
					lock (((ICollection)_queueWorkRead).SyncRoot)
					{
						SD = _queueWorkRead.Dequeue();
					}
	
					Console.WriteLine("worker thread processing data SD_Work получили сообщение");
	
					// Null packets and packets of fewer than two bytes are dropped without any
					// message, since every test below reads bytes 0 and 1.
					if (SD.dataRead is not null && SD.dataRead.Length >= 2)
					{
	
						// Every packet whose first byte is 0xFF is finished inside this if/else
						// chain, which ends in continue on each path. 0xFF 0xFF raises the
						// bad-packet counter and reports its new total with code 10001/3.
						if (SD.dataRead[0] == 0xFF && SD.dataRead[1] == 0xFF) // плохая команда
						{
							ulBadPacket++;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(10001, 3, ulBadPacket);
							});
							continue;
						}
						else if (SD.dataRead[0] == 0xFF && SD.dataRead[1] == 0xFE) // был потерянный пакет
						{
							ulLostPacket++;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(10001, 2, ulLostPacket);
							});
							continue;
						}
						else if (SD.dataRead[0] == 0xFF
							&& (SD.dataRead[1] == 1 || SD.dataRead[1] == 2 || SD.dataRead[1] == 4))
						{
							// Overheat codes 1, 2 and 4 each select a block name, which goes into
							// the log line sent at the end of this branch.
							string stBlock = "не изв.";
							switch (SD.dataRead[1])
							{
								case 1:
									stBlock = "НЧ генератор";
									break;
								case 2:
									stBlock = "Вход 1";
									break;
								case 4:
									stBlock = "ВЧ генератор";
									break;
							}

							// Each code is paired with its own enable flag: 2 with bDT_IN1, 1 with
							// bDT_GEN2 and 4 with bDT_GEN1. SendMsg(102, 118, code) is sent only
							// when the matching flag is non-zero; for example, code 4 with
							// bDT_GEN1 = 1 sends 102/118 with 4.
							if (SD.dataRead[1] == 2 && _RetomHF64_Parameters_!.bDT_IN1 != 0 ||
							    SD.dataRead[1] == 1 && _RetomHF64_Parameters_!.bDT_GEN2 != 0 ||
							    SD.dataRead[1] == 4 && _RetomHF64_Parameters_!.bDT_GEN1 != 0)
							{
								Dispatcher.CurrentDispatcher.Invoke(() =>
								{
									SendMsg(102, 118, SD.dataRead[1]);
								});
								
								switch (SD.dataRead[1])
								{
									case 1:
									case 2:
									case 3:
										break;
									// Code 4 also sends SendMsg(10, 2) while generator 1 is
									// switched on (Gen1.ParamGen.bOn); codes 1 and 2 send nothing
									// more.
									case 4:
										// Только при перегреве ВЧГ, не только при перегрузе ВЧГ
										if (_RetomHF64_Parameters_.Gen1.ParamGen.bOn.Value)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10, 2);
											});
										}

										break;
								}
							}

							// The overheat log line, with the block name and local time, is sent
							// whatever the enable flags were.
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(10001, 1, $"Ретом ВЧ64 перегрев блок - {stBlock}, {DateTime.Now} ", 2);
							});
							continue;
						}
						else if (SD.dataRead[0] == 0xFF)
						{
							switch (SD.dataRead[1])
							{
								case 17:
								case 18:
								case 20:
									// boCommunicationWas records that the device has answered;
									// most recognised replies in this method set it.
									boCommunicationWas = true;
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(102, 119, SD.dataRead[1]);
									});
									continue;
								// Code 3: if either debug flag bDEB_GEN1_K or bDEB_UHF_K equals 1,
								// only an "ignored" log line is sent. Otherwise 102/124 and a log
								// line are sent, followed by SendMsg(10, 2) when generator 1 is
								// on.
								case 3:
									boCommunicationWas = true;
									if (_RetomHF64_Parameters_ is not null)
									{
										if ((_RetomHF64_Parameters_.bDEB_GEN1_K == 1
										     || _RetomHF64_Parameters_.bDEB_UHF_K == 1))
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"DRV перегруз по Uвч игнор");
											});
											continue;
										}
									}
	
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(102, 124);
									});
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(10001, 1,
											$"Ретом ВЧ64 не смог включить ген. Выход 1 т.к. напряжение на 'Выход 1'", 2);
									});
									// Same generator-1 test as for overheat code 4: SendMsg(10, 2)
									// is sent only while Gen1.ParamGen.bOn is true.
									if (_RetomHF64_Parameters_.Gen1.ParamGen.bOn.Value)
									{
										Dispatcher.CurrentDispatcher.Invoke(() =>
										{
											SendMsg(10, 2);
										});
									}
									continue;
								case 0x04:
									boCommunicationWas = true;
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(10001, 1,
											$"Ретом ВЧ64 перегрев Выход 1", 2);
									});
									continue;
								case 0x05:
									boCommunicationWas = true;
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(10001, 1,
											$"Ретом ВЧ64 повторное включить ген. Выход 1", 2);
									});
									continue;
								case 0x06:
									boCommunicationWas = true;
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(10001, 1,
											$"Ретом ВЧ64 перегрузка АЦП 1", 2);
									});
									continue;
								// Code 7 only records that the device answered; nothing is sent.
								case 0x07:
								{
									boCommunicationWas = true;
									continue;
								}
							}

							// Any 0xFF code without a case in the switch ends here.
							continue;
						}
	
						// Stop test between stages: if the flag was raised while this packet was
						// being handled, the queue is cleared and the loop ends after this packet.
						// The same test recurs before later stages.
						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}
	
	
						// Every packet longer than five bytes that gets this far is decoded as
						// ASCII and searched for the two greeting texts. boCommunicationWas is set
						// even when neither text is found, and such packets go on to the binary
						// tests below.
						if (SD.dataRead.Length > 5)
						{
							boCommunicationWas = true;
							String data = Encoding.ASCII.GetString(SD.dataRead);
							if (data.IndexOf("I\'m on-line") != -1)
							{
								boCommunicationWas = true;
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									SendMsg(10001, 1,
										$"Ретом ВЧ64 подключен :) {DateTime.Now}", 2);
									SendMsg(10001, 100);
								});
								RetomReady = true;
								Console.WriteLine("подключен");
								continue;
							}
							else if (data.IndexOf("Hello, Dynamics") != -1)
							{
								// The "Hello, Dynamics" greeting only logs the restart banner and
								// leaves RetomReady as it is.
								boCommunicationWas = true;
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									SendMsg(10001, 1,
										"--------------------------------------------------------", 1);
									SendMsg(10001, 1,
										"--------------------------------------------------------", 1);
									SendMsg(10001, 1,
										"--------------------------------------------------------", 1);
									SendMsg(10001, 1,
										$"            Был произведен перезапуск железяки {DateTime.Now}", 1);
									SendMsg(10001, 1,
										"--------------------------------------------------------", 1);
									SendMsg(10001, 1,
										"--------------------------------------------------------", 1);
									SendMsg(10001, 1,
										"--------------------------------------------------------", 1);
								});
								Console.WriteLine("обрабатываем");
								continue;
							}
						}
	
						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}

						// Handles 0x27 frames longer than 15 bytes: subtype 0x16 carries service
						// parameters and 0x00 the state registers. Other 0x27 subtypes fall
						// through to later tests, such as 0x27 0x03 and the coefficient-file
						// chunks, and so does the 0x16 path once it finishes.
						if (SD.dataRead.Length > 15
						    && SD.dataRead[0] == 0x27) // кадр
						{
							boCommunicationWas = true;

							if (SD.dataRead[1] == 0x16) // сервисные параметры
							{
								// Service parameters are stored only while RI is set. Without RI,
								// both buffers are cleared and, in Regim 1, a debug line ending in
								// -2 is sent.
								if (RI is not null)
								{
									// For frames of 21 bytes or more, the 16 bytes at indices 3 to
									// 18 become btSP. With RI set, a frame of 20 bytes or less
									// changes nothing, and only the 10001/4 message below is sent.
									if (SD.dataRead.Length > 20)
									{
										byte[] dataSP = new byte[16];
										for (int i = 0; i < 16; i++)
										{
											dataSP[i] = SD.dataRead[3 + i];
										}
										_RetomHF64_Parameters_.btSP = dataSP;
										// A frame of at least 195 bytes also holds 3*6*8 = 144
										// bytes from index 51, which reach index 194. These become
										// btSP_DATE, and GetSP is called with 1. Shorter frames
										// clear btSP_DATE and call GetSP with 0.
										if (SD.dataRead.Length > 194)
										{
											byte[] dataSP_Date = new byte[3 * 6 * 8];
											int hh = dataSP_Date.Length;
											for (int i = 0; i < hh; i++)
											{
												dataSP_Date[i] = SD.dataRead[51 + i];
											}
											_RetomHF64_Parameters_.btSP_DATE = dataSP_Date;
											bool boSP = _RetomHF64_Parameters_.GetSP(NumberProgramm, 1);
											// In Regim 1 a debug line "r+program-length-status" is
											// sent, with status 1 when GetSP returned true and 3
											// when it returned false. Example: program 5, a
											// 200-byte frame and success give "r+5-200-1 - 0".
											if (Regim == 1)
											{
												Dispatcher.CurrentDispatcher.BeginInvoke(() =>
												{
													SendMsg(10001, 1,
														$"r+{NumberProgramm}-{SD.dataRead.Length}-{(boSP ? 1 : 3)} - 0", 1);
												});
											}
										}
										else
										{
											// The debug line for a frame without the date block
											// ends in -1.
											if (Regim == 1)
											{
												Dispatcher.CurrentDispatcher.BeginInvoke(() =>
												{
													SendMsg(10001, 1,
														$"r+{NumberProgramm}-{SD.dataRead.Length}-1", 1);
												});
											}
	
											_RetomHF64_Parameters_.btSP_DATE = null;
											_RetomHF64_Parameters_.GetSP(NumberProgramm, 0);
										}
									}
								}
								else
								{
									_RetomHF64_Parameters_.btSP = null;
									_RetomHF64_Parameters_.btSP_DATE = null;
									if (Regim == 1)
									{
										Dispatcher.CurrentDispatcher.BeginInvoke(() =>
										{
											SendMsg(10001, 1, $"r+{NumberProgramm}-{SD.dataRead.Length}-2", 1);
										});
									}
								}
	
	
								// Sent after every 0x16 frame, whatever was stored.
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									SendMsg(10001, 4);
								});
							}
							else if (SD.dataRead[1] == 0x00) // регистры состояния                                                      
							{
								// The state registers are 14 values of 4 bytes each starting at
								// index 3, so the last byte read is index 58 and a frame needs at
								// least 59 bytes. Shorter frames are dropped with continue.
								if (SD.dataRead.Length < 59)
								{
									continue;
								}

								RetomHF64Data dt = new RetomHF64Data();
								// ip walks through the frame. C# evaluates arguments left to
								// right, so each MakeUInt16 call gets bytes ip and ip+1 in that
								// order, and ip advances by 4 per value.
								int ip = 3;
								UInt32 ID, Date, Revision, IP, GW, NetMask, DRIFT1V, DRIFT100V, DRIFT100mA, DRIFT1A, DRIFT3V, DRIFT300V, DRIFT_LF, DRIFT_UHF;
	
								// Each 32-bit value is built from two byte pairs: the first pair
								// becomes ushort1 and is passed first to MakeUInt32, the second
								// becomes ushort0. The values come in the order ID, date,
								// revision, IP, gateway and net mask, then eight drift values for
								// the two ADCs.
								ushort ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ID = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.retomID = ID;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								Date = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.date = Date;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								Revision = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.revision = Revision;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								IP = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.retomIP = IP;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								GW = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.retomGW = GW;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								NetMask = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.retomNetMask = NetMask;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								DRIFT1V = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.adc1_Drift1V = DRIFT1V;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								DRIFT100V = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.adc1_Drift100V = DRIFT100V;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								DRIFT100mA = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.adc2_IHFDrift100mA = DRIFT100mA;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								DRIFT1A = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.adc2_IHFDrift1A = DRIFT1A;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								DRIFT3V = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.adc2_ULFDrift3V = DRIFT3V;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								DRIFT300V = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.adc2_ULFDrift300V = DRIFT300V;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								DRIFT_LF = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.adc2_ILFDrift = DRIFT_LF;
	
								ushort1 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								ushort0 = proc.MakeUInt16(SD.dataRead[ip++], SD.dataRead[ip++]);
								DRIFT_UHF = (UInt32)proc.MakeUInt32(ushort1, ushort0);
								dt.adc2_UHFDrift = DRIFT_UHF;
	
								// The new record replaces RD as a whole.
								_RetomHF64_Parameters_.RD = dt;
							}
						}

						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}
						// GnU status (byte 1 = 0x02): byte 0 values 0x21, 0x31, 0x41 and 0x51 map
						// to 1, -5, -6 and -7, sent as 104/57. For example, 0x41 0x02 sends -6.
						// Any other byte 0 falls through to later tests.
						if (SD.dataRead[1] == 0x02) // Статус ГнУ
						{
							boCommunicationWas = true;
							bool ok = false;
							int ret = 1;
							switch (SD.dataRead[0])
							{
								case 0x21:
									ok = true;
									ret = 1;
									break;
								case 0x31:
									ret = -5;
									ok = true;
									break;
								case 0x41:
									ret = -6;
									ok = true;
									break;
								case 0x51:
									ret = -7;
									ok = true;
									break;
							}
							
							if (ok)
							{
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									SendMsg(104, 57, ret);
								});
								continue;
							}
						}

						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}

						// Output 1 status (byte 1 = 0x14) uses the same mapping with 0x27, 0x37,
						// 0x47 and 0x57 and is sent as 104/64. A 0x27 0x14 packet can reach here
						// after the frame test above, because that test does not finish subtypes
						// it does not know.
						if (SD.dataRead[1] == 0x14) // Вых.пр.1.Ст.
						{
							boCommunicationWas = true;
							bool ok = false;
							int ret = 1;
							switch (SD.dataRead[0])
							{
								case 0x27:
									ok = true;
									ret = 1;
									break;
								case 0x37:
									ret = -5;
									ok = true;
									break;
								case 0x47:
									ret = -6;
									ok = true;
									break;
								case 0x57:
									ret = -7;
									ok = true;
									break;
							}

							if (ok)
							{
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									SendMsg(104, 64, ret);
								});
								continue;
							}
						}
						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}

						// Potentiometer readings need bytes 3 and 4, hence the length test.
						// proc.MakeWord builds the short inside the delegate, and it is sent as
						// 104/35 for 0x11 0x01 and as 104/40 for 0x17 0x13.
						if (SD.dataRead.Length > 4)
						{
							if (SD.dataRead[0] == 0x11 && 
							    SD.dataRead[1] == 0x01)	//потенциометр ВЧ ГнУ $KNu-
							{
								boCommunicationWas = true;
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									short valKnuVarResistor = proc.MakeWord(SD.dataRead[3], SD.dataRead[4]);
									SendMsg(104, 35, valKnuVarResistor);
								});
								continue;
							}
							else if (SD.dataRead[0] == 0x17 && 
							         SD.dataRead[1] == 0x13) //потенциометр НЧ ГВЧ64 $KFV-
							{
								boCommunicationWas = true;
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									short valKnuVarResistor = proc.MakeWord(SD.dataRead[3], SD.dataRead[4]);
									SendMsg(104, 40, valKnuVarResistor);
								});
								continue;
							}
							else if (SD.dataRead[0] == 0xFF && SD.dataRead[1] == 0xFF) // плохая команда
							{
								boCommunicationWas = true;
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									string stData = $"FFFF возврат от ретома команда {SD.dataRead[2]}";
									SendMsg(10001, 1, stData, 1);
								});
								continue;
							}
						}

						// Time request (0x19 0x03): works out the time and error count to send
						// back to the device, stores them and reports the connection. The value
						// kept from the previous request (register 55, or the LAST.ret file) is
						// compared with the PC clock. A stored value ahead of the clock is counted
						// as a date error.
						if (SD.dataRead[0] == 0x19 && // запрошено время
						         SD.dataRead[1] == 0x03) // запрошено время $TM$
						{
							// _ntpClient.RequestTime is called first. Number, IP_RET and RET_ver
							// are then reset and filled from RI when it is set; they feed the
							// "connected" lines here and in the 0x27 0x03 branch.
							_ntpClient.RequestTime();
							boCommunicationWas = true;
							Number = 0;
							IP_RET = "none";
							RET_ver = "none";
							if (RI is not null)
							{
								Number = RI.Number;
								IP_RET = RI.IPadress;
								RET_ver = RI.Ver;
							}
							
							// lastRun and errors_count are only formatted for console and debug
							// output here. The 1970 base has Kind Unspecified, so ToUniversalTime
							// treats it as local time when converting.
							DateTime dtReffer = new DateTime(1970, 1, 1, 0, 0, 0);
							String stDateTime = "---";
							String stErrors = "---";
							if (_RetomHF64_Parameters_.lastRun.HasValue)
							{
								DateTime datetime2 = dtReffer.AddSeconds(_RetomHF64_Parameters_.lastRun.Value).ToUniversalTime();
								stDateTime = datetime2.ToString();
							}
							if (_RetomHF64_Parameters_.errors_count.HasValue)
							{
								uint valErrors_count = _RetomHF64_Parameters_.errors_count.Value;
								stErrors = valErrors_count.ToString();
							}
							Console.WriteLine("<< << от РетомаВЧ время = " + stDateTime + " err = " + stErrors);
							
							if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.iDebug > 0)
							{
								SendMsg(10001, 1,
									$"<< << от РетомаВЧ время = {stDateTime}, err =  {stErrors}  {DateTime.Now}", 2);
							}
							
							// dtMoment subtracts a UTC epoch from the local DateTime.Now. DateTime
							// subtraction ignores Kind, so dtMoment is local wall-clock seconds,
							// while dtMomentUTC is true Unix time. Example: at UTC+3, dtMoment =
							// dtMomentUTC + 10800.
							uint dtMoment = (uint)(DateTime.Now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
							uint dtMomentUTC = (uint)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
							
							uint[] arTemp = new uint[2] {dtMoment, dtMomentUTC};
							
							// The current pair is encoded into btTime and decoded straight back.
							// The decoded time and the value from bytes 4 to 7 of arData are only
							// written to the console. btTime keeps this current pair unless the
							// stored-data path below replaces it.
							byte[] btTime = proc.Сode16(arTemp);
							
							uint? uiTime = proc.Decode16(btTime, 1, out byte[] arData);
							Console.WriteLine(dtMoment + " drv 1>> " + uiTime);
							
							ushort ushort1 = proc.MakeUInt16(arData[4], arData[5]);
							ushort ushort0 = proc.MakeUInt16(arData[6], arData[7]);
							uint errors = proc.MakeUInt32(ushort1, ushort0);
							
							Console.WriteLine(dtMomentUTC + " drv 2>> " + errors);
							
							// The previous result is read from register 55 through GetReesterData,
							// and from the file LAST.ret through proc.Load.
							byte[] btReester = (byte[])proc_func_const.proc.GetReesterData(55, "");
							
							bool boLast = proc_func_const.proc.Load("LAST.ret", out byte[] btLast);
							
							byte[]? btlast = null;
							uint? TimeLast = null;
							// TimeLast is decoded from the file only when the load succeeded.
							// Bytes 4 to 7 of its data give TimeLassSeo, which is used only for
							// logging.
							if (boLast) TimeLast = proc_func_const.proc.Decode16(btLast, 0, out btlast);
							
							uint TimeLassSeo = 0;
							if (TimeLast.HasValue)
							{
								ushort1 = proc.MakeUInt16(btlast[4], btlast[5]);
								ushort0 = proc.MakeUInt16(btlast[6], btlast[7]);
								TimeLassSeo = proc.MakeUInt32(ushort1, ushort0);
								
								DateTime datetimelast = (new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(TimeLassSeo).ToUniversalTime();
								string stlast = datetimelast.ToString();
							
								DateTime datetimelast_file = (new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(TimeLast.Value).ToUniversalTime();
								string stlast_file = datetimelast_file.ToString();
								
								Console.WriteLine(stlast + "<==FILE==>" + stlast_file);
								
								if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.iDebug > 0)
								{
									SendMsg(10001, 1,
										$"з1 Ретом ВЧ64 время1 {stlast}, время2 {stlast_file}  {DateTime.Now}", 2);
								}
							}

							// boSaveDataArr is never set to false in this branch, so btTime is
							// always written back at the end. boTimeBad starts as null and becomes
							// true or false only when a stored time can be decoded.
							bool boSaveDataArr = true;
							_RetomHF64_Parameters_.boTimeBad = null;
							
							// Without register data, the file contents are used instead.
							if (btReester == null && btLast != null) btReester = btLast;
							
							if (btReester != null)
							{
								// TimeReesterLast ends up as the later of the register time and
								// the file time. For example, register 1000 and file 1200 give
								// 1200; with no decodable register time, the file time is used
								// alone. The error word still comes from bytes 4 to 7 of the
								// buffer decoded here.
								uint? TimeReesterLast = proc.Decode16(btReester, 0, out byte[] btReresterLast);
								
								if (TimeLast.HasValue)
								{
									if (TimeReesterLast.HasValue) TimeReesterLast = Math.Max(TimeReesterLast.Value, TimeLast.Value);
									else TimeReesterLast = TimeLast;
								}
							
								if (TimeReesterLast.HasValue)
								{
									Console.WriteLine(dtMoment + " реестер drv 1>> " + TimeReesterLast);
							
									ushort1 = proc.MakeUInt16(btReresterLast[4], btReresterLast[5]);
									ushort0 = proc.MakeUInt16(btReresterLast[6], btReresterLast[7]);
									errors = proc.MakeUInt32(ushort1, ushort0);
							
									Console.WriteLine(" drv 1>> r1 " + TimeReesterLast + " r2 " +  errors + " f1 " + TimeLast + " f2 " + TimeLassSeo);
									Console.WriteLine(dtMomentUTC + " реестер 2>> " + errors);
							
									DateTime datetimerl = (new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(TimeReesterLast.Value).ToUniversalTime();
									string strl = datetimerl.ToString();
									DateTime datetimerf = (new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(errors).ToUniversalTime();
									string strl_file = datetimerf.ToString();
							
									if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.iDebug > 0)
									{
										SendMsg(10001, 1,
											$"з2 Ретом ВЧ64 реестра время1 {strl}, время2 {strl_file}  {DateTime.Now}", 2);
									}
							
							
									// unixtime is the current Unix time in whole seconds, raised
									// to the time of the dtLast member if that is later. lastRun
									// is then raised to it, or set to it if empty, so after this
									// step lastRun is not below the current time.
									DateTime epoch = new DateTime(1970, 1, 1);
									TimeSpan ts = new TimeSpan(DateTime.Now.ToUniversalTime().Ticks - epoch.Ticks);
									UInt64 unixtime = (UInt64)Math.Floor(ts.TotalSeconds);
							
									ts = new TimeSpan(dtLast.Ticks - epoch.Ticks);
									UInt64 unixLTime = (UInt64)Math.Floor(ts.TotalSeconds);
											
									unixtime = Math.Max(unixtime, unixLTime);
							
									if (_RetomHF64_Parameters_.lastRun.HasValue)
									{
										if (unixtime > _RetomHF64_Parameters_.lastRun)
										{
											_RetomHF64_Parameters_.lastRun = (uint)unixtime;
										}
									}
									else
									{
										_RetomHF64_Parameters_.lastRun = (uint)unixtime;
									}

									// These are the values to send unless the stored data turns
									// out to be ahead of the clock: lastRun as just updated and
									// the current errors_count.
									UInt32? valLastFromRetom = _RetomHF64_Parameters_.lastRun;
									UInt32? valErrorsFromRetom = _RetomHF64_Parameters_.errors_count;
									// The stored time is later than dtMoment, or the stored error
									// word is later than dtMomentUTC. This sets boTimeBad and adds
									// one to errors_count, starting from 0 if it is empty.
									if (TimeReesterLast > dtMoment || errors > dtMomentUTC)
									{
										if (_RetomHF64_Parameters_ is not null)
										{
											if (_RetomHF64_Parameters_.iDebug > 0)
											{
												SendMsg(10001, 1,
													$"з--2 Ретом ВЧ64 даты  {(TimeReesterLast > dtMoment ? 0 : 1)}  {(errors > dtMomentUTC ? 2 : 3)}", 2);
											}

											_RetomHF64_Parameters_.boTimeBad = true;
											
											if (!_RetomHF64_Parameters_.errors_count.HasValue)
												_RetomHF64_Parameters_.errors_count = (UInt32)(0);
											
											// The count is raised only while it is below 65535 -
											// 10 = 65525, so increments stop once it reaches that
											// value.
											if (_RetomHF64_Parameters_.errors_count < ((UInt32)65535 - (UInt32)10))
												_RetomHF64_Parameters_.errors_count = _RetomHF64_Parameters_.errors_count + 1;
											
											if (_RetomHF64_Parameters_.iDebug > 0)
											{
												SendMsg(10001, 1,
													$"з2 Ретом ВЧ64 кол-во ошибок даты  {_RetomHF64_Parameters_.errors_count}", 2);
											}

											Console.WriteLine("false кол-во ошибок даты " + _RetomHF64_Parameters_.errors_count);
										}
										else
										{
											_RetomHF64_Parameters_.boTimeBad = false;
										}

										// Here the time sent is the stored time, replaced by
										// lastRun when lastRun is later, and lastRun takes that
										// value. Example: stored 2000 and lastRun 1500 after the
										// update above; 2000 is sent and lastRun becomes 2000. The
										// count sent is errors_count, or 0 when it is empty.
										valLastFromRetom = (TimeReesterLast is null) ? 0 : TimeReesterLast.Value;
										valErrorsFromRetom = errors;
										valErrorsFromRetom = (_RetomHF64_Parameters_.errors_count is null) ? 0 : _RetomHF64_Parameters_.errors_count.Value;
										if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.boTimeBad.Value && 
										    _RetomHF64_Parameters_.lastRun.HasValue && valLastFromRetom < _RetomHF64_Parameters_.lastRun)
										{
											valLastFromRetom = _RetomHF64_Parameters_.lastRun;
										}
										_RetomHF64_Parameters_.lastRun = valLastFromRetom;
										
										arTemp[0] = (valLastFromRetom is null) ? 0 : (UInt32)(valLastFromRetom);
										arTemp[1] = (uint)((valErrorsFromRetom is null) ? 0 : (UInt32)(valErrorsFromRetom));
										
										btTime = proc.Сode16(arTemp);
										Console.WriteLine("false пишем предыдущюю дату время!!!  реестер drv >>" + valLastFromRetom + " " + valErrorsFromRetom + " текущие drv >>" + dtMoment + " " + dtMomentUTC);
									}
									else
									{
										_RetomHF64_Parameters_.boTimeBad = false;
									}

									// Both paths encode [time, count] from the chosen values. If
									// errors_count was still empty, it is set to the encoded
									// count, which is 0 in that case.
									arTemp[0] = (valLastFromRetom is null) ? 0 : (UInt32)(valLastFromRetom);
									arTemp[1] = (uint)((valErrorsFromRetom is null) ? 0 : (UInt32)(valErrorsFromRetom));
									btTime = proc.Сode16(arTemp);
									if (!_RetomHF64_Parameters_.errors_count.HasValue)
										_RetomHF64_Parameters_.errors_count = arTemp[1];

									// The encoded pair goes out as 108/135, called directly rather
									// than through the dispatcher.
									SendMsg(108, 135, btTime);

									DateTime datetime1 = (new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(arTemp[0])
										.ToUniversalTime();
									string stVal1 = datetime1.ToString();

									Console.WriteLine(">> в РетомВЧ время = " + stVal1 + " err = " + arTemp[1]);
									if (_RetomHF64_Parameters_ != null && _RetomHF64_Parameters_.iDebug > 0)
									{
										SendMsg(10001, 1,
											$"в Ретом ВЧ64 время {stVal1}, ошибки {arTemp[1]}  {DateTime.Now}", 2);
									}
								}
							}
							else
							{
								// With no stored data, nothing is sent as 108/135, and the current
								// pair from above is what gets stored.
								Console.WriteLine(dtMoment + " реестер drv 1>> нет данных");
								Console.WriteLine(dtMomentUTC + " реестер drv  2>> нет данных");
							}
							
							// btTime is written to register 55 and kept in the parameters' btTime,
							// and the next time request reads it back as the stored value. When no
							// stored time could be decoded, this is the current pair encoded
							// earlier.
							if (boSaveDataArr)
							{
								proc.SetReesterData(55, btTime);
								_RetomHF64_Parameters_.btTime = btTime;
							}

							// Reports the connection with number, IP and firmware version as
							// 10001/1, then sends 10001/100 and 10001/102; RetomReady is set
							// afterwards.
							if (!Dispatcher.CurrentDispatcher.CheckAccess())
							{
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									SendMsg(10001, 1,
										$"Ретом ВЧ64  {Number}, IP {IP_RET}, Ver ПО {RET_ver}  подключен :) {DateTime.Now}", 2);
									SendMsg(10001, 100);
									SendMsg(10001, 102);
								});
							}
							else
							{
								SendMsg(10001, 1,
									$"Ретом ВЧ64  {Number}, IP {IP_RET}, Ver ПО {RET_ver}  подключен :) {DateTime.Now}", 2);
								SendMsg(10001, 100);
								SendMsg(10001, 102);
							}

							RetomReady = true;
							continue;
						}
						else if (SD.dataRead[0] == 0x27 && // кадру
						         SD.dataRead[1] == 0x03) // новое соединение $S$
						{
							// New connection (0x27 0x03): sends the same three notifications,
							// using the Number, IP_RET and RET_ver left from the last time
							// request, and sets RetomReady.
							boCommunicationWas = true;
							if (!Dispatcher.CurrentDispatcher.CheckAccess())
							{
								Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
								{
									SendMsg(10001, 1,
										$"Ретом ВЧ64  {Number}, IP {IP_RET}, Ver ПО {RET_ver}  подключен :) {DateTime.Now}", 2);
									SendMsg(10001, 100);
									SendMsg(10001, 102);
								});
							}
							else
							{
								SendMsg(10001, 1,
									$"Ретом ВЧ64 {Number}, IP {IP_RET}, Ver ПО {RET_ver}  подключен :) {DateTime.Now}", 2);
								SendMsg(10001, 100);
								SendMsg(10001, 102);
							}

							RetomReady = true;
							continue;
						}

						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}
	
	
						// Dispatch on byte 0. Cases ending in break let the packet go on to the
						// later tests; cases ending in continue finish it.
						switch (SD.dataRead[0])
						{
							case 0x24:
								boCommunicationWas = true;
								// The average reported is the second value computed: pairs (6,5)
								// and (4,3), with the (6,5) pair passed first to MakeUInt32.
								if (SD.dataRead[1] == 0x15
								    && SD.dataRead.Length > 6)
								{
									Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
									{
										ushort val1 = proc.MakeUInt16(SD.dataRead[5], SD.dataRead[6]);
										ushort val0 = proc.MakeUInt16(SD.dataRead[3], SD.dataRead[4]);
										uint valint = proc.MakeUInt32(val0, val1);
										val1 = proc.MakeUInt16(SD.dataRead[6], SD.dataRead[5]);
										val0 = proc.MakeUInt16(SD.dataRead[4], SD.dataRead[3]);
										valint = proc.MakeUInt32(val1, val0);
										SendMsg(10001, 1, $"среднее {valint}");
									});
								}

								break;
							case 0x19:
							{
								boCommunicationWas = true;
								byte typekom;
								switch (typekom = SD.dataRead[1])
								{
									// Binding (0x19 0x01): the whole packet is parsed as ASCII
									// into a new RetomInformation. The previous RI's coefficient
									// file name is carried over to the new one; if it was empty,
									// the new one gets an empty name.
									case 0x01: //  первое Установить файл коэф фф $F($
									{
										bool boAddToFrom = false;
										String stFileName = String.Empty;
										if (RI is not null)
										{
											if (RI.FileNameCoef != String.Empty)
											{
												boAddToFrom = true;
												stFileName = RI.FileNameCoef;
											}

											RI.IsAccept = true;
											
											byte[] data = SD.dataRead;
											String strr = Encoding.ASCII.GetString(data);
											RetomInformation TRI = GetRIFromString(strr);
	
											if (TRI is not null)
											{
												RI = TRI;
												if (!boAddToFrom)
												{
													RI.FileNameCoef = String.Empty;
												}
												else
												{
													RI.FileNameCoef = stFileName;
												}

												RI.IsAccept = true;
												// The digits of GEN1_V are parsed and
												// Constants.MAX_U_GEN_1 is set to the result, but
												// never below 6. A parsed 4 gives 6 and a parsed 12
												// gives 12. A failed parse leaves the limit
												// unchanged.
												if (RI.GEN1_V is not null && 
												    proc.DoubleTryParse(proc.LeaveOnlyNumbers(RI.GEN1_V, false), 
													    out double valost,
													    System.Globalization.NumberStyles.Number))
												{
													if (valost < 6)
													{
														Constants.MAX_U_GEN_1 = 6;
													}
													else
													{
														Constants.MAX_U_GEN_1 = valost;
													}
												}

												// A revision that parses as an unsigned number fills
												// bit_revision[0..31], where entry i comes from
												// proc.GetBit(value, i + 1).
												if (RI.revision is not null && uint.TryParse(RI.revision, out uint value))
												{
													for (int i = 0; i < 32; i++)
													{
														RI.bit_revision[i] = (proc.GetBit(value, i + 1));
													}
												}
											}
										}
	
										// 106/116 is sent even when RI is null or the packet did
										// not parse.
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
										{
											SendMsg(106, 116);
										});
	
										if (RI is not null) {
											if (_RetomHF64_Parameters_.ConvertCoef())
											{
												Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
												{
													SendMsg(10001, 1, "Коэф сконвертированы из", 1);
												});
											}
										}
										
	
										// After binding, the service parameter buffers are dropped
										// and the lost and bad packet counters are reset and
										// reported as 0. The binding banner is logged, then
										// 10001/102, 108/127 and 108/90 (which carries the
										// parameter object) follow in that order.
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
										{
											_RetomHF64_Parameters_.btSP = null;
											_RetomHF64_Parameters_.btSP_DATE = null;
											
											ulLostPacket = 0;
											SendMsg(10001, 2, ulLostPacket);
											ulBadPacket = 0;
											SendMsg(10001, 3, ulBadPacket);
											
											
											SendMsg(10001, 1,
												"--------------------------------------------------------", 1);
											if (_RetomHF64_Parameters_.RI is not null)
											{
												SendMsg(10001, 1,
													$"   Привязались к Ретому ВЧ {_RetomHF64_Parameters_.RI.Number} IP {_RetomHF64_Parameters_.RI.IPadress} с комп IP {_RetomHF64_Parameters_.RI.myIPadress}, прошивка {_RetomHF64_Parameters_.RI.Ver}", 1);
											}
											else
											{
												SendMsg(10001, 1,
													$"   Привязались к Ретому ВЧ  с ошибкой ", 1);
											}

											SendMsg(10001, 1,
												"--------------------------------------------------------", 1);
											// подключились к Ретому - начитываем данные из Ретома
											SendMsg(10001, 102);
										});
										Console.WriteLine("Привязка");
										// подключились к Ретому - начитываем данные из Ретома - запрашиваем данные из Ретома API
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
										{
											SendMsg(108, 127);
										});
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
										{
											SendMsg(108, 90, _RetomHF64_Parameters_!);
										});
									}
										continue;
									case 0x02: // второе Отвязаться от Ретома $F-
										// Unbinding (0x19 0x02): clears IsAccept, logs a banner,
										// sends 10001/103 and drops the service parameter buffers.
										// Other 0x19 subtypes leave the switch with break.
										if (RI is not null)
										{
											RI.IsAccept = false;
										}
	
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, () =>
										{
											SendMsg(10001, 1,
												"--------------------------------------------------------", 2);
											SendMsg(10001, 1,
												"            Отвязались от Ретома ВЧ", 1);
											SendMsg(10001, 1,
												"--------------------------------------------------------", 2);
											// отключились от Ретома
											SendMsg(10001, 103);
											_RetomHF64_Parameters_.btSP = null;
											_RetomHF64_Parameters_.btSP_DATE = null;
										});
										Console.WriteLine("Отвязка");
										continue;
								}
							}
								break;
							// 0x18 0x01 reports measurements switched on as 160/901, like 0x28
							// 0x01; other 0x18 subtypes fall through.
							case 0x18:
								boCommunicationWas = true;
								Console.WriteLine(" от мсека пришли");
								if (SD.dataRead[1] == 0x01) // измерения включены
								{
									Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal,
										() => { SendMsg(160, 901); });
									continue;
								}

								break;
							case 0x28:
								boCommunicationWas = true;
								Console.WriteLine("Данные от мсека пришли");
								// 0x28 subtypes 1, 4, 3 and 2 map to 160/901, 160/902, 160/114 and
								// 160/113, and subtype 0x00 carries a time value. Other subtypes
								// fall through.
								switch (SD.dataRead[1])
								{
									case 0x01: // измерения включены
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal,
											() => { SendMsg(160, 901); });
										continue;
									case 0x04: // методику начали
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal,
											() => { SendMsg(160, 902); });
										continue;
									case 0x03: // общий перегруз
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal,
											() => { SendMsg(160, 114); });
										continue;
									case 0x02: // время не установленно
										Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal,
											() => { SendMsg(160, 113); });
										continue;
									case 0x00: // время
										// The time value needs 11 bytes, and 0xFF in byte 10 marks
										// it invalid, so it is only logged. Otherwise bytes 3-4
										// and 5-6 make the first uint and bytes 7-8 and 9-10 the
										// second; both go to MakeUInt64 in that order and are sent
										// as 160/115. Subtype 0x00 ends the packet either way.
										if (SD.dataRead.Length > 10)
										{
											if (SD.dataRead[10] == 0xFF)
											{
												Dispatcher.CurrentDispatcher.BeginInvoke(() =>
												{
													SendMsg(10001, 1,
														$"MSEC bad игнорируем");
												});
											}
											else
											{
												Dispatcher.CurrentDispatcher.Invoke(() =>
												{
													SendMsg(10001, 1,
														$"MSEC время");
												});
												ushort val2 = proc.MakeUInt16(SD.dataRead[5], SD.dataRead[6]);
												uint val1268 = proc.MakeUInt32(proc.MakeUInt16(SD.dataRead[3], SD.dataRead[4]),
													val2);

												ushort val20 = proc.MakeUInt16(SD.dataRead[9], SD.dataRead[10]);
												uint val12680 = proc.MakeUInt32(
													proc.MakeUInt16(SD.dataRead[7], SD.dataRead[8]), val20);

												ulong ulTime = proc.MakeUInt64(val1268, val12680);

												Dispatcher.CurrentDispatcher.Invoke(() =>
												{
													SendMsg(160, 115, ulTime);
												});
											}
										}

										continue;
								}

								break;
							// Case guards: 0x17 is handled here only for subtype 0x15, which sends
							// the coefficient chunks collected so far as 104/65, and 0x20, which
							// sends them as 10001/133. The chunks are gathered from 0x27 0x15 and
							// 0x27 0x20 packets further down.
							case 0x17 when SD.dataRead[1] == 0x15: // новый файл коэффициентов для коммуникатора
								boCommunicationWas = true;
								Dispatcher.CurrentDispatcher.Invoke(() =>
								{
									SendMsg(104, 65, arFileCoefFromRetom!);
								});
								continue;
							case 0x17 when SD.dataRead[1] == 0x20: // файл коэффициентов Ретом вч64 коммуникатор выводим код
							{
								boCommunicationWas = true;
								Dispatcher.CurrentDispatcher.Invoke(() =>
								{
									SendMsg(10001, 133, arFileCoefFromRetom);
								});
								continue;
							}
						}
						
						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}
	
						// The leading zero in 06, 07, 05, 03 and 04 is decimal in C#, not octal.
						// Subtypes 6, 7 and 8 only mark communication and fall through; 5 and 9
						// send 111/77; 3 and 4 send 111/78 and 111/79; 13 sends 111/95 with byte
						// 2.
						if (0x12 == (SD.dataRead[0]))
						{
							boCommunicationWas = true;
							switch (SD.dataRead[1])
							{
								case 06:
								case 07:
								case 0x8:
								{
									boCommunicationWas = true;
									break;
								}
								case 05:
								case 0x9:
								{
									boCommunicationWas = true;
	
									// Clearing boSetU lets the 0x35 0x08 voltage check further
									// down run again, since those readings are ignored while it is
									// true.
									_RetomHF64_Parameters_.Gen1.ParamGen.boSetU = false;
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(111, 77);
										
									});
									continue;
								}
								case 03:
									boCommunicationWas = true;
									
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(111, 78);

									});
									continue;
								case 04:
									boCommunicationWas = true;

									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(111, 79);

									});
									continue;
								case 13:
									boCommunicationWas = true;

									if (SD.dataRead.Length > 2)
									{
										Dispatcher.CurrentDispatcher.Invoke(() =>
										{
											SendMsg(111, 95, SD.dataRead[2]);
										});
									}
									continue;
							}
						}
	
						if (0x22 == (SD.dataRead[0]))
						{
							boCommunicationWas = true;
							if (SD.dataRead[1] == 0x0D && SD.dataRead.Length > 2)
							{
								boCommunicationWas = true;
								// Same boSetU clearing as for 0x12 subtypes 5 and 9; byte 2 is
								// sent as 111/93.
								_RetomHF64_Parameters_.Gen1.ParamGen.boSetU = false;
								Dispatcher.CurrentDispatcher.Invoke(() =>
								{
									SendMsg(111, 93, SD.dataRead[2]);
								});
	
								continue;
							}
						}
	
						if (0x32 == (SD.dataRead[0]))
						{
							boCommunicationWas = true;
							if (SD.dataRead[1] == 0x0D && SD.dataRead.Length > 2)
							{
								boCommunicationWas = true;
								// Same as the 0x22 case, but byte 2 is sent as 111/94.
								_RetomHF64_Parameters_.Gen1.ParamGen.boSetU = false;
								Dispatcher.CurrentDispatcher.Invoke(() =>
								{
									SendMsg(111, 94, SD.dataRead[2]);
								});
	
								continue;
							}
						}

						// The second code depends on generator 2's mode: 76 when bRegim is 0 and
						// 75 otherwise.
						if (SD.dataRead[0] == 0x23 && // авария, перегрузка
						    SD.dataRead[1] == 0x05) // аварии, перегрузки
						{
							boCommunicationWas = true;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(171,
									_RetomHF64_Parameters_.Gen2.ParamGen.bRegim == 0
										? 76
										: 75);
							});
							continue;
						}
	
						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}

						// Coefficient file chunks: the payload is every byte from index 5 on.
						// Example: a 100-byte packet with index 3 while the list holds 1 entry
						// adds nulls at slots 1, 2 and 3, then slot 3 receives 95 bytes. A later
						// chunk with the same index replaces the earlier one, and these packets go
						// on to the later tests.
						if (SD.dataRead[0] == 0x27)
						{
							if (SD.dataRead[1] == 0x15
							    || SD.dataRead[1] == 0x20)
							{
								boCommunicationWas = true;
								
								if (SD.dataRead.Length > 6)
								{
									try
									{
										// Bytes 3-4 give the chunk index. Index 0 creates the list
										// only if none exists. Missing slots up to the chunk's
										// index are added as null before the chunk is written.
										// Any exception drops the chunk silently.
										ushort numPack = proc.MakeUInt16(SD.dataRead[3], SD.dataRead[4]);
										if (numPack == 0 && arFileCoefFromRetom is null)
										{
											arFileCoefFromRetom = new ArrayList(20);
										}
	
										while (arFileCoefFromRetom!.Count <= numPack)
										{
											arFileCoefFromRetom.Add(null);
										}

										if (arFileCoefFromRetom!.Count > numPack)
										{
											byte[] res = new byte[SD.dataRead.Length - 5];
											Array.Copy(SD.dataRead, 5, res, 0, res.Length);
											arFileCoefFromRetom[numPack] = res;
										}
									}
									catch (Exception e1)
									{
									}
								}
							}
						}
	
						// ADC1 sample stream: each packet carries its index in bytes 3-4 and
						// samples from byte 5. The length of i16_DataEthernet is taken as the
						// number of packets expected, and packet n is stored as entry n + 1
						// through AddInArrData. lCountDataADC1 counts every such packet, long
						// enough or not, and is reported as 140/994 at the end.
						if (SD.dataRead[0] == 0x24 && SD.dataRead[1] == 0x01) // данные с АЦП одиночный пакет напряжение
						{
							boCommunicationWas = true;
							lCountDataADC1++;
							if (SD.dataRead.Length > 6)
							{
								try
								{
									boCommunicationWas = true;
	
									ushort in16l = proc.MakeUInt16(SD.dataRead[3], SD.dataRead[4]);
									// Index 0 starts a new transfer: progress is reset and
									// reported as 0.0 on 121/129, and LostPacket is reallocated at
									// the expected packet count. Any other index must follow the
									// previous one; a gap such as 7 after 5 sends -1.0 on 121/129
									// and logs both indices.
									if (in16l != 0)
									{
										if (iprev + 1 != (in16l))
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												// ошибка короткого пакета приема
												SendMsg(121, 129, -1.0);
											});
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"Потерян пакет между {iprev}  и {in16l} пакетами");
											});
										}
									}
									else
									{
										PrevPersent = 0;
										Dispatcher.CurrentDispatcher.Invoke(() =>
										{
											// нулевое обнуление
											SendMsg(121, 129, 0.0);
										});
										LostPacket = new byte[i16_DataEthernet.Length];
									}

									// LostPacket marks each index that arrived; indices beyond its
									// length are not marked.
									if (LostPacket.Length > (in16l))
									{
										LostPacket[in16l] = 1;
									}

									iprev = in16l;
	
									if (i16_DataEthernet.Length != 0)
									{
										// Progress is reported only after it has grown by more
										// than 10 points since the last report. Example with 200
										// packets: index 30 gives 15% and is reported; 40 gives
										// 20% and is not, since 20 is not above 25; 52 gives 26%
										// and is reported. A value below the last one reported
										// logs an error and sends -1.0.
										double percent = (in16l) * 100.0 / i16_DataEthernet.Length;
										if (percent < PrevPersent)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"Ошибка в расчётах или данных   {DateTime.Now}");
											});
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(121, 129, -1.0);
											});
										}

										if (PrevPersent + 10.0 < percent)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(121, 129, percent);
											});
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"Приняли от ретома ВЧ/64 {percent:##.##}% данных {in16l} из {i16_DataEthernet.Length}.    {DateTime.Now}");
											});
											PrevPersent = percent;
											// DoEvents(true) is called after each progress report.
											proc_func_const.proc.DoEvents(true);
										}
									}
	
									// Samples are 16-bit words from byte pairs starting at index
									// 5, with the later byte passed first to MakeWord. The array
									// has (Length - 5) / 2 entries, so an odd trailing byte is
									// dropped. The loop advances i twice per pair and leaves it
									// equal to the packet length unless a stop breaks out.
									short inI16P = 0;
									var i16 = new ushort[(SD.dataRead.Length - 5) / 2];
	
									int i;
									for (i = 5; i < SD.dataRead.Length; i++)
									{
										if (boStopPortWork_Read)
										{
											_queueWorkRead.Clear();
											break;
										}

										if (i < (SD.dataRead.Length - 1))
										{
											i16[inI16P++] = (ushort)proc.MakeWord(SD.dataRead[i + 1], SD.dataRead[i]);
											i++;
										}
									}
	
									if (boStopPortWork_Read)
									{
										_queueWorkRead.Clear();
										continue;
									}
	
									// A packet shorter than 1456 bytes is taken as the last one
									// sent. A word made from two 0xFF bytes is appended after its
									// samples, and the transfer is finished below even if fewer
									// packets came than expected. Example: a 405-byte packet gives
									// 200 samples plus that marker.
									bool boMaleniky=false;
									if (i < (1456))
									{
										boMaleniky = true;
										Dispatcher.CurrentDispatcher.Invoke(() =>
										{
											SendMsg(10001, 1,
												$"Приняли от ретома ВЧ/64 100% данных {i}-{1456}, пакет {in16l + 1} {DateTime.Now}");
										});
										Array.Resize(ref i16, i16.Length + 1);
										i16[inI16P] = (ushort)proc.MakeWord((byte)(0xff), (byte)(0xff));
									}

									// заносим полученную инфу в массив
									if (i16.Length != 0)
									{
										// заносим полученную инфу в массив
										AddInArrData((in16l + 1), i16); //ni
									}

									if (boStopPortWork_Read)
									{
										_queueWorkRead.Clear();
										continue;
									}
	
									// The transfer finishes on the last expected index or on a
									// short packet. 121/129 reports 100, and the log says whether
									// everything requested arrived or only part of it.
									// MakeContinuousArray then runs and d16_DataContinuous is sent
									// as 121/905.
									if ((in16l + 1) == i16_DataEthernet.Length || boMaleniky)
									{
										// 100%
										Dispatcher.CurrentDispatcher.Invoke(() =>
										{
											SendMsg(121, 129, 100.0);
										});
										if ((in16l + 1) == i16_DataEthernet.Length && boMaleniky)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"Приняли от ретома ВЧ/64 100% данных");
											});
										}
										else if (boMaleniky)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"Приняли от ретома ВЧ/64 100% переданых данных, но не всё запрошеное {in16l + 1} из {i16_DataEthernet.Length}");
											});
										}

										MakeContinuousArray();
										i16 = null!;
										Dispatcher.CurrentDispatcher.Invoke(() =>
										{
											SendMsg(121, 905, d16_DataContinuous);
										});
										GC.Collect();
									}
								}
								catch (Exception ex)
								{
									// Any exception while handling this packet is logged and ends
									// its processing; the 140/994 counter report below is still
									// sent.
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(10001, 1,
											$"Приняли от ретома ВЧ/64 ХХ% данных catch {DateTime.Now}");
									});
									Console.WriteLine(ex);
								}
							}
	
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(140, 994, lCountDataADC1);
							});
						}
	
						// ADC2 stream: same index and sample layout as ADC1, stored with
						// AddInArrData_ADC2 and counted in lCountDataADC2, but without gap checks,
						// progress reports or exception handling. A short packet gets the same
						// 0xFF marker but does not finish the transfer. Only the last expected
						// index of i16_DataEthernet_ADC2 does, after which
						// MakeContinuousArray_ADC2 runs and the result goes out as 180/905.
						if (SD.dataRead[0] == 0x25 && SD.dataRead[1] == 0x01) // данные с АЦП одиночный пакет РЧ
						{
							boCommunicationWas = true;
							lCountDataADC2++;
							if (SD.dataRead.Length > 6)
							{
								ushort in16l = proc.MakeUInt16(SD.dataRead[3], SD.dataRead[4]);
								short inI16P = 0;
								var i16 = new ushort[(SD.dataRead.Length - 5) / 2];
								int i;
								for (i = 5; i < SD.dataRead.Length; i++)
								{
									if (boStopPortWork_Read)
									{
										_queueWorkRead.Clear();
										break;
									}

									if (i < (SD.dataRead.Length - 1))
									{
										i16[inI16P++] = (ushort)proc.MakeWord(SD.dataRead[i + 1], SD.dataRead[i]);
										i++;
									}
								}

								if (i < (1456))
								{
									Array.Resize(ref i16, i16.Length + 1);
									i16[inI16P] = (ushort)proc.MakeWord((byte)(0xff), (byte)(0xff));
								}

								// заносим полученную инфу в массив
								if (i16.Length != 0)
								{
									// заносим полученную инфу в массив
									AddInArrData_ADC2((in16l + 1), i16); //ni
								}
								 
								if ((in16l + 1) == i16_DataEthernet_ADC2.Length)
								{
									MakeContinuousArray_ADC2();
									i16 = null!;
									GC.Collect();
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(180, 905, d16_DataContinuous_ADC2);
									});
								}
							}

							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(140, 994, lCountDataADC2);
							});
						}

						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}
						
						// 0x99 0x19 counts data packets received by the communicator and reports
						// the total as 15/994.
						if (SD.dataRead[1] == 0x19 && SD.dataRead[0] == 0x99) // Коммуникатор получил пакет данных
						{
							boCommunicationWas = true;
							lCountDataETH1++;
	
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(15, 994, lCountDataETH1);
							});
						}
						// Fixed replies without data: 0x14 0x03 gives 121/50, 0x24 0x03 gives
						// 121/84, 0x24 0x04 gives 121/85 plus an ADC1 overload line, 0x25 0x04
						// gives 180/85 plus an ADC2 overload line, 0x15 0x03 gives 180/50 and 0x15
						// 0x04 gives 180/83.
						if (SD.dataRead[0] == 0x14 &&
						         SD.dataRead[1] == 0x03) // запрошен (измерить) запас хода по таймауту
						{
							boCommunicationWas = true;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(121, 50);
							});
						}
						else if (SD.dataRead[0] == 0x24 && SD.dataRead[1] == 0x03) // напряжение запас хода
						{
							boCommunicationWas = true;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(121, 84);
							});
						}
						else if (SD.dataRead[0] == 0x24 && SD.dataRead[1] == 0x04)
						{
							boCommunicationWas = true;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(121, 85);
							});
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(10001, 1, $"Перегрузка предела АЦП1");
							});
						}
						else if (SD.dataRead[0] == 0x25 && SD.dataRead[1] == 0x04)
						{
							boCommunicationWas = true;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(180, 85);
							});
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(10001, 1, $"Перегрузка предела АЦП2");
							});
						}
						else if (SD.dataRead[0] == 0x15 && SD.dataRead[1] == 0x03) // запас хода
						{
							boCommunicationWas = true;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(180, 50);
							});
						}
						else if (SD.dataRead[0] == 0x15 && SD.dataRead[1] == 0x04) // запас хода
						{
							boCommunicationWas = true;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(180, 83);
							});
						}
	
						// ADC1 frequency: a 32-bit count from pairs (6,5) and (4,3), divided by
						// byte 7 when it is present and non-zero. Example: a count of 50000 with
						// byte 7 = 10 gives 5000.
						if (SD.dataRead[0] == 0x14 && SD.dataRead[1] == 0x0A) // измерение учета
						{
							boCommunicationWas = true;
							if (SD.dataRead.Length > 6)
							{
								ushort val0 = proc.MakeUInt16(SD.dataRead[4], SD.dataRead[3]);
								uint val12 =
									proc.MakeUInt32(proc.MakeUInt16(SD.dataRead[6], SD.dataRead[5]), val0);
								double Freq = val12;
								if (SD.dataRead.Length > 7)
								{
									byte iDiv = SD.dataRead[7];
									if (iDiv > 0)
									{
										Freq /= (double)iDiv;
									}
								}

								double oldF = Freq;
								double dParametr = Freq;
								// With correction on, CorrectF takes Freq by ref. Its return value
								// is used for the log line and the test against
								// Constants.ERROR_CORRECT + 1000, while the value sent as 121/72
								// is Freq itself after the call.
								if (mediator.boCorrectData)
								{
									dParametr = _RetomHF64_Parameters_.ADC1.CorrectF(ref Freq);
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(10001, 1, $"Частота АЦП1 {oldF}-{dParametr}");
									});
	
										if (dParametr < (Constants.ERROR_CORRECT + 1000f))
									{
										Dispatcher.CurrentDispatcher.Invoke(() =>
										{
											SendMsg(10001, 1,
												$"файл коэф поврежден или не правильные коэф в блоке АЦП1 частота");
										});
									}
								}

								dParametr = Freq;
	
								Dispatcher.CurrentDispatcher.Invoke(() =>
								{
									// частота
									SendMsg(121, 72, Freq);
								});
								// With bDEB_ADC1 = 1, a debug line shows the range name, the raw
								// value and Freq.
								if (_RetomHF64_Parameters_.bDEB_ADC1 == 1)
								{
									string stPredel = _RetomHF64_Parameters_.ADC1.ParamADC.GetNamePredel();
									string stPribor = "F";
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(10001, 1,
											$"АЦП1 {stPribor} предел {stPredel}, приняли {oldF} пересчитали {dParametr},");
									});
								}
							}
						}
	
						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}

						// 0x14 0x01 sends 121/905 without data.
						if (SD.dataRead[0] == 0x14 && SD.dataRead[1] == 0x01) // учет полный пакет
						{
							boCommunicationWas = true;
							Dispatcher.CurrentDispatcher.Invoke(() =>
							{
								SendMsg(121, 905);
							});
						}
	
						// RMS or average results for ADC1 (0x14) and ADC2 (0x15), subtype 0x08.
						// Bytes 3 to 10 form a 64-bit sum in the same layout as the 0x28 time
						// value, and 0xFF in byte 10 marks it invalid. Optional tail bytes follow:
						// 11 and 12 (ranges and mode) when the packet is over 12 bytes, 13 and 14
						// (signs) when over 14, and 15 and 16 (offset) when over 16.
						if (SD.dataRead[0] == 0x14 || SD.dataRead[0] == 0x15) // УЧЕТ ПАРАМЕТРОВ среднее - СКЗ
						{
							switch (SD.dataRead[1])
							{
								case 0x08:
								{
									boCommunicationWas = true;
									if (SD.dataRead.Length > 10)
									{
										if (SD.dataRead[10] == 0xFF)
										{
											Dispatcher.CurrentDispatcher.BeginInvoke(() =>
											{
												SendMsg(10001, 1,
													$"RMS bad игнорируем");
											});
											continue;
										}
										ushort val2 = proc.MakeUInt16(SD.dataRead[5], SD.dataRead[6]);
										uint val1268 =
											proc.MakeUInt32(proc.MakeUInt16(SD.dataRead[3], SD.dataRead[4]), val2);
										ushort val20 = proc.MakeUInt16(SD.dataRead[9], SD.dataRead[10]);
										uint val12680 = proc.MakeUInt32(
											proc.MakeUInt16(SD.dataRead[7], SD.dataRead[8]), val20);
										ulong ValSKZ = proc.MakeUInt64(val1268, val12680);
	
										byte PredelADC2 = 0;
										byte PredelADC1 = 0;
										byte ZnakADC1 = 1;
										byte ZnakADC2 = 1;
										// This local Regim hides the class member Regim for the
										// rest of the block. It is read from byte 11, the same
										// byte as PredelADC1, and keeps 0xFF when the packet has
										// no range bytes.
										byte Regim = 0xFF;
	
										bool bPredelADC1 = false;
										if (SD.dataRead.Length > 12)
										{
											PredelADC2 = SD.dataRead[12];
											PredelADC1 = SD.dataRead[11];
											Regim = SD.dataRead[11];
											bPredelADC1 = true;
										}

										bool bZnak = false;
										if (SD.dataRead.Length > 14)
										{
											ZnakADC1 = SD.dataRead[14];
											ZnakADC2 = SD.dataRead[13];
											bZnak = true;
										}
	
										// The sign text is filled only when bCMEWEHiE is non-zero
										// and sign bytes are present: 2 in byte 13 gives "-", 1
										// gives "+", and anything else leaves "NAN". It is used
										// only in the ADC2 debug line.
										ushort uiCMEWEHiE = 0;
										string stZnak = "NAN";
										if (SD.dataRead.Length > 16)
										{
											uiCMEWEHiE = proc.MakeUInt16(SD.dataRead[15], SD.dataRead[16]);
											if (_RetomHF64_Parameters_.bCMEWEHiE != 0)
											{
												if (bZnak)
												{
													if (ZnakADC2 == 2)
													{
														stZnak = "-";
													}
													else if (ZnakADC2 == 1)
													{
														stZnak = "+";
													}
												}
											}
										}

										if (SD.dataRead[0] == 0x14) // АЦП1 Напряжение
										{
											double dParametr = 0;
											// Measurement mode 0 gives the square root of sum /
											// DIV_RMS_ADC1 (RMS), mode 1 gives the quotient itself
											// (average), and any other mode leaves 0.
											switch (_RetomHF64_Parameters_.ADC1.ParamADC.bRegim_Measure)
											{
												case 0:
													dParametr = Math.Sqrt((ValSKZ) / Constants.DIV_RMS_ADC1); // СКЗ
													break;
												case 1:
													dParametr = (ValSKZ) / Constants.DIV_RMS_ADC1; // среднк
													break;
											}
											double dKoef = dParametr;
											// CorrectU is applied when correction is on. A result
											// below Constants.ERROR_CORRECT + 1000 logs that the
											// coefficients look damaged, but the value is still
											// sent.
											if (mediator.boCorrectData)
											{
												dParametr = _RetomHF64_Parameters_.ADC1.CorrectU(ref dParametr);
											
												if (dParametr < (Constants.ERROR_CORRECT + 1000f))
												{
													Dispatcher.CurrentDispatcher.Invoke(() =>
													{
														SendMsg(10001, 1,
															$"файл коэф поврежден или не правильные коэф в блоке АЦП1");
													});
												}
											}
	
											// Voltage goes out as 121/35 with the value, byte 2
											// and the range from byte 11, or null when the packet
											// had no range bytes.
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												// напряжение
												SendMsg(121, 35, dParametr, SD.dataRead[2],
													bPredelADC1 ? PredelADC1 : null);
											});
											if (_RetomHF64_Parameters_.bDEB_ADC1 == 1)
											{
												string stPredel = _RetomHF64_Parameters_.ADC1.ParamADC.GetNamePredel();
												string stPribor = "U";
												Dispatcher.CurrentDispatcher.Invoke(() =>
												{
													SendMsg(10001, 1,
														$"АЦП1 {stPribor} предел {stPredel}, приняли {dKoef} пересчитали {dParametr}, смещ {uiCMEWEHiE}");
												});
											}
										}
	
										if (SD.dataRead[0] == 0x15) // АЦП2 ток
										{
											double dParametr = 0;
											switch (_RetomHF64_Parameters_.ADC2.ParamADC.bRegim_Measure)
											{
												case 0:
													dParametr = Math.Sqrt((ValSKZ) / Constants.DIV_RMS_ADC2); // СКЗ
													break;
												case 1:
													dParametr = (ValSKZ) / Constants.DIV_RMS_ADC2; // среднк
													break;
											}

											double dKoef = dParametr;
											if (mediator.boCorrectData)
											{
												// ADC2 correction gets the mode and range from the
												// packet, or 0xFE for each when the packet was too
												// short to carry them.
												dParametr = _RetomHF64_Parameters_.ADC2.CorrectParametr(ref dParametr,
													Regim < 0xff ? Regim : (byte)0xFE, bPredelADC1 ? PredelADC2 : (byte)0xFE);
												
												if (dParametr < (Constants.ERROR_CORRECT + 1000f))
												{
													Dispatcher.CurrentDispatcher.Invoke(() =>
													{
														SendMsg(10001, 1,
															$"файл коэф поврежден или не правильные коэф в блоке АЦП2");
													});
												}
											}

											// Four variants of 180/35 cover the optional sign and
											// range/mode bytes, passing null for whatever the
											// packet lacked. bPredelADC1 stands for both range
											// bytes, since they come from the same length test.
											if (bPredelADC1)
											{
												if (bZnak)
												{
													Dispatcher.CurrentDispatcher.Invoke(() =>
													{
														// ток
														SendMsg(180, 35, dParametr, ZnakADC2, PredelADC2, Regim, SD.dataRead[2]);
													});
												}
												else
												{
													Dispatcher.CurrentDispatcher.Invoke(() =>
													{
														// ток
														SendMsg(180, 35, dParametr, null, PredelADC2, Regim, SD.dataRead[2]);
													});
												}
											}
											else
											{
												if (bZnak)
												{
													Dispatcher.CurrentDispatcher.Invoke(() =>
													{
														// ток
														SendMsg(180, 35, dParametr, ZnakADC2, null, null, SD.dataRead[2]);
													});
												}
												else
												{
													Dispatcher.CurrentDispatcher.Invoke(() =>
													{
														// ток
														SendMsg(180, 35, dParametr, null, null, null, SD.dataRead[2]);
													});
												}
											}

											// The ADC2 debug line needs both bCMEWEHiE non-zero
											// and bDEB_ADC2 = 1.
											if (_RetomHF64_Parameters_.bCMEWEHiE != 0 && _RetomHF64_Parameters_.bDEB_ADC2 == 1)
											{
												string stPibor = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePribor();
												string stPredel = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePredel();
												Dispatcher.CurrentDispatcher.Invoke(() =>
												{
													SendMsg(10001, 1,
														$"АЦП2 {stPibor}, предел {stPredel}, режим {(_RetomHF64_Parameters_.ADC2.ParamADC.bRegim_Measure == 0 ? "RMS" : "AVER")}, приняли {dKoef} пересчитали {dParametr}, смещ {uiCMEWEHiE}, знак {stZnak} ");
												});
											}
										}
									}
								}
									break;
								default:
									break;
							}
						}

						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}
	
						// проверка
						if (SD.dataRead[0] == 0x35 && SD.dataRead[1] == 0x08) // измерение учета
						{
							boCommunicationWas = true;
							if (SD.dataRead.Length > 10)
							{
								if (SD.dataRead[10] == 0xFF)
								{
									Dispatcher.CurrentDispatcher.BeginInvoke(() =>
									{
										SendMsg(10001, 1,
											$"RMS bad игнорируем");
									});
									continue;
								}

								if (_RetomHF64_Parameters_.Gen1.ParamGen.boSetU)
								{
									Dispatcher.CurrentDispatcher.BeginInvoke(() =>
									{
										SendMsg(10001, 1,
											$"игнорируем ген не изм.напряжение");
									});
									continue;
								}
								
								ushort val2 = proc.MakeUInt16(SD.dataRead[5], SD.dataRead[6]);
								uint val1268 =
									proc.MakeUInt32(proc.MakeUInt16(SD.dataRead[3], SD.dataRead[4]), val2);
								ushort val20 = proc.MakeUInt16(SD.dataRead[9], SD.dataRead[10]);
								uint val12680 = proc.MakeUInt32(
									proc.MakeUInt16(SD.dataRead[7], SD.dataRead[8]), val20);
								ulong ValSKZ = proc.MakeUInt64(val1268, val12680);
	
								double dParametr = 0;
								// The value is sum / 150000, and its square root is taken for
								// firmware RI.Ver below 1.3.0. Example: a sum of 15,000,000 gives
								// 100, or 10 on firmware 1.2. If RI is null or Ver does not parse
								// as a Version, the exception is swallowed and no root is taken.
								dParametr = (ValSKZ) / 150000d; // СКЗ
								try
								{
									Version vRIver = new Version(RI.Ver);
									Version vNow = new Version(1, 3, 0);
	
									if (vRIver < vNow)
									{
										dParametr = Math.Sqrt(dParametr);
									}
								}
								catch (Exception e)
								{
								}

								// Correction runs with ADC2's range set to 2 for the call, mode 3
								// and range argument 0xFE, and the previous range is restored
								// afterwards. bPredel must hold a value, since .Value is read.
								if (mediator.boCorrectData)
								{
									// Ставим предел 2B, чтобы считать при коэффициентах ВЧ ГНУ
									byte predel=_RetomHF64_Parameters_.ADC2.ParamADC.bPredel.Value;
									_RetomHF64_Parameters_.ADC2.ParamADC
										.bPredel = 2;
									dParametr = _RetomHF64_Parameters_.ADC2.CorrectParametr(ref dParametr, 3, 0xFE);
									_RetomHF64_Parameters_.ADC2.ParamADC
										.bPredel = predel;
									
									if (dParametr < (Constants.ERROR_CORRECT + 1000f))
									{
										Dispatcher.CurrentDispatcher.Invoke(() =>
										{
											SendMsg(10001, 1,
												$"файл коэф поврежден или не правильные коэф в блоке АЦП2");
										});
									}
								}

								// Unless a debug flag bDEB_GEN1_K or bDEB_UHF_K equals 1, the
								// value divided by 0.9 is sent as 111/9; for example, 9 is sent as
								// 10.
								if (_RetomHF64_Parameters_ is null ||
								    (_RetomHF64_Parameters_.bDEB_GEN1_K != 1 && _RetomHF64_Parameters_.bDEB_UHF_K != 1))
								{
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(111, 9, dParametr / 0.9); // коэф 0,9
									});

									// && binds tighter than ||, so there are two alternatives.
									// With correction on, the value must be above 3 and above 1.2
									// times Gen1's set voltage; with correction off, the raw value
									// must be above 888 and 3 * value / 888 must exceed 1.2 times
									// that voltage. Example: correction on, set voltage 10, and a
									// value of 13 exceeds 12 and triggers.
									if (mediator.boCorrectData && dParametr > 3 &&
									    (dParametr > _RetomHF64_Parameters_.Gen1.ParamGen.dVoltage * 1.2)
									    || !mediator.boCorrectData && dParametr > 888 &&
									    (3 * dParametr / 888) >
									    (_RetomHF64_Parameters_.Gen1.ParamGen.dVoltage *
									     1.2))
									{
										// Readings below 25 with correction, or below 2048
										// without, send 10001/124 and the emergency-shutdown line;
										// larger readings log only the failure line. Example: raw
										// 1000 with correction off and set voltage 2 gives
										// 3*1000/888 ≈ 3.38, above 2.4, and 1000 < 2048, so
										// 10001/124 is sent.
										if (mediator.boCorrectData && dParametr<25 || !mediator.boCorrectData && dParametr < 2048)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 124);
											});
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"--- Аварийное отключение 'выход 1'(внешнее напряжение) Uкл = {dParametr}, вых1 {_RetomHF64_Parameters_.Gen1.ParamGen.dVoltage}. {(mediator.boCorrectData ? "коэф вкл" : "коэф выкл")}");
											});
										} else 
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"Сбой --- Аварийное отключение 'выход 1'(внешнее напряжение) Uкл = {dParametr}, вых1 {_RetomHF64_Parameters_.Gen1.ParamGen.dVoltage} ");
											});
										}
									}
								}
							}
						}

						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}
	
						// Reserve reading (byte 1 = 0x18 after 0x14 or 0x25): one uint from bytes
						// 3-6 and one from bytes 7-10, sent as 180/74 with the second one first.
						if (SD.dataRead[0] == 0x14 || SD.dataRead[0] == 0x25) // запас
						{
							if (SD.dataRead[1] == 0x18) // запас хода
							{
								boCommunicationWas = true;
								if (SD.dataRead.Length > 10)
								{
									ushort val200 = proc.MakeUInt16(SD.dataRead[5], SD.dataRead[6]);
									ushort val2001 =
										proc.MakeUInt16(SD.dataRead[3], SD.dataRead[4]);
									uint val2010 =
										proc.MakeUInt32(val2001, val200);

									ushort val20 = proc.MakeUInt16(SD.dataRead[9], SD.dataRead[10]);
									ushort val2000 =
										proc.MakeUInt16(SD.dataRead[7], SD.dataRead[8]);

									uint val12680 = proc.MakeUInt32(val2000, val20);

									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(180, 74,
											val12680, val2010);
									});

								}
							}
						}
						switch (SD.dataRead[0])
						{
							case 0x26:
							{
								boCommunicationWas = true;
								// 0x26 0x04 only logs that the 6432 unit is not connected.
								if (SD.dataRead[1] == 0x04) // нет подключения # вначале Hellow он отвалится # запас хода во время начала
								{
									Dispatcher.CurrentDispatcher.Invoke(() =>
									{
										SendMsg(10001, 1,
											$"6432 не подключен или отсутствует");
									});
								}

								break;
							}
							case 0x36:
								boCommunicationWas = true;
								switch (SD.dataRead[1])
								{
									// 0x36 0x0E logs byte 3 in hex and sends it as 190/112.
									case 0x0E:
									{
										if (SD.dataRead.Length > 3)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"DigitalOut ответ {SD.dataRead[3]:x}");
											});
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(190, 112, SD.dataRead[3]);
											});
										}
										break;
									}
									// 0x36 subtypes 0x24 to 0x26 log the DigitalOut reply numbered
									// from 1, so 0x25 is number 2.
									case 0x24:
									case 0x25:
									case 0x26:
									{
										if (SD.dataRead.Length > 3)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"DigitalOut new {SD.dataRead[1] - 0x24 + 1} ответ {SD.dataRead[3]:x}");
											});
										}
										break;
									}
								}
								break;
							// 0x01 has no body of its own and shares the 0x16 handling.
							case 0x01:
	
							case 0x16:
							{
								boCommunicationWas = true;
								switch (SD.dataRead[1])
								{
									// Subtypes 0x04 to 0x07 log bytes 2 and 3 for blocks 1 to 4.
									case 0x04:
									case 0x05:
									case 0x06:
									case 0x07:
									{
										if (SD.dataRead.Length > 4)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(10001, 1,
													$"6432 блок {SD.dataRead[1] - 0x04 + 1} - {SD.dataRead[2]:x} {SD.dataRead[3]:x}");
											});
										}
										break;
									}
									// Subtype 0x00 forwards byte 2 as 190/89.
									case 0x00:
									{
										// ответ на внешку
										if (SD.dataRead.Length > 2)
										{
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(190, 89, SD.dataRead[2]);
											});
										}
	
										break;
									}
									// Digital input state: byte 3 is stored in bSostK and sent as
									// 190/44. With sound on and uiTime at least 60, a change
									// beeps: bit 1 (K0) at 800 Hz when 0 or 1200 Hz when 1, and
									// bit 2 (K1) at 1600 or 2000 Hz. The beep lasts 150 ms when
									// uiTime is 200 or more, and uiTime ms otherwise; for example,
									// 120 gives 120 ms.
									case 0x01: // ответ ШИ входов
									{
										if (SD.dataRead.Length > 3)
										{
											_RetomHF64_Parameters_.DIGITAL.Param_In.bSostK = SD.dataRead[3];
											Dispatcher.CurrentDispatcher.Invoke(() =>
											{
												SendMsg(190, 44, SD.dataRead[3]);
											});
											if (mediator.boSoundDigitalConact && _RetomHF64_Parameters_.DIGITAL.Param_In.uiTime >= 60)
											{
												// Invoke waits for the delegate to finish, so it
												// compares against the previous state before the
												// assignment after this block. bPrevSostK must hold
												// a value, since .Value is read.
												if (_RetomHF64_Parameters_.DIGITAL.Param_In.bPrevSostK != SD.dataRead[3])
												{
													Dispatcher.CurrentDispatcher.Invoke(() =>
													{
														byte K0 =(byte) proc.GetBit(SD.dataRead[3], 1);
														byte K1 = (byte)proc.GetBit(SD.dataRead[3], 2);
														byte PrevK0 = (byte)proc.GetBit(_RetomHF64_Parameters_.DIGITAL.Param_In.bPrevSostK.Value,1);
														byte PrevK1 = (byte)proc.GetBit(_RetomHF64_Parameters_.DIGITAL.Param_In.bPrevSostK.Value, 2);
														_RetomHF64_Parameters_.DIGITAL.Param_In.bPrevSostK = SD.dataRead[3];
														if(K0 != PrevK0)
														Console.Beep((K0 == 0) ? 800 : 1200, _RetomHF64_Parameters_.DIGITAL.Param_In.uiTime >= 200 ? 150 : (int)_RetomHF64_Parameters_.DIGITAL.Param_In.uiTime);
														if (K1 != PrevK1)
															Console.Beep((K1 == 0) ? 1600 : 2000, _RetomHF64_Parameters_.DIGITAL.Param_In.uiTime >= 200 ? 150 : (int)_RetomHF64_Parameters_.DIGITAL.Param_In.uiTime);
													});
												}
											}

											
											_RetomHF64_Parameters_.DIGITAL.Param_In.bPrevSostK = SD.dataRead[3];
										}

										break;
									}
								}
							}
								break;
						}

						if (boStopPortWork_Read)
						{
							_queueWorkRead.Clear();
							continue;
						}

						// Recorded data stream (byte 0 = 0x08, byte 1 = 0x19 or 0x92): words come
						// from byte pairs starting at index 3, here with the earlier byte passed
						// first to MakeWord. C# evaluates arguments left to right, so
						// SD.dataRead[i + 0] is read before ++i moves to the second byte.
						switch (SD.dataRead[1])
						{
							case 0x19:
							case 0x92:
							{
								boCommunicationWas = true;
								if (SD.dataRead[0] == 0x08)
								{
									if (SD.dataRead.Length > 4)
									{
										short inI16P = 0;
										var i16 = new ushort[(SD.dataRead.Length - 3) / 2];
										for (int i = 3 ; i < SD.dataRead.Length; i++)
										{
											if (i < (SD.dataRead.Length - 1))
											{
												i16[inI16P++] = (ushort)proc.MakeWord(SD.dataRead[i + 0],
													SD.dataRead[++i]);
											}
										}

										// Each packet is stored under the current iCountArrSave,
										// which then advances by one.
										if (i16.Length != 0)
										{
											Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal,
												() =>
												{
													SendMsg(10001, 1,
														$"Сохраняем {iCountArrSave} пакет");
												});
											// заносим полученную инфу в массив
											AddInArrData(iCountArrSave++, i16); //ni
										}
										
										if (boStopPortWork_Read)
										{
											_queueWorkRead.Clear();
											continue;
										}
										// 0x92 marks the last packet: MakeContinuousArray joins
										// the pieces, then SaveDataToFileEthernetArr and
										// SaveDataToFileContinuousArr write them out.
										if (SD.dataRead[1] == 0x92) // полный пакет, запись в файл
										{
											MakeContinuousArray();
											SaveDataToFileEthernetArr();
											SaveDataToFileContinuousArr();
										}
									}
								}

								break;
							}
						}
					}
				}
			}

			// Reached only after the stop flag has ended the outer loop.
			Console.WriteLine("DoPortWork_ProcessingReadedData worker thread processing data SD_Work.Port: terminating gracefully.");
		}
	}
}
