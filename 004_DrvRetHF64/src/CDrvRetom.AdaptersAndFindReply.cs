/*
 * Lists the local IPv4 addresses through the Windows IP Helper GetIpAddrTable call and checks
 * whether a Retom HF device's address falls inside an adapter's subnet. It also parses the
 * space-separated reply a device sends to a search into a RetomInformation. Each table walk first
 * asks for the buffer size, then reads the row count from the first four bytes, then marshals the
 * fixed-size MIB_IPADDRROW rows that follow. GetRIFromString ties the steps together: it parses
 * the reply, logs it, lists the adapters through GetAdapters, rescans the table when IsGoodIP is
 * false, and then builds the Additional status text and a detailed log line. The
 * boWriteNetAddapters flag controls adapter logging and is cleared after each scan.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using proc_func_const;
using System.Windows.Documents;
using System.Windows.Threading;


namespace DrvRetHF64
{
    public partial class CDrvRetom
    {
        /// <summary>
        /// Managed copy of one row of the table that GetIpAddrTable fills. Sequential layout keeps
        /// the field order and size equal to the native row, so Marshal.SizeOf gives the stride
        /// between rows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_IPADDRROW
        {
            /// <summary>
            /// Address and mask arrive in network byte order, so they pass through
            /// IPAddress.NetworkToHostOrder before IPToString.
            /// </summary>
            public Int32 _address;
            public Int32 _index;
            public Int32 _mask;
            public Int32 _broadcastAddress;
            public Int32 _reassemblySize;
            public UInt16 _unused1;
            /// <summary>
            /// Bit flags for the address. The scans below test 1 primary, 2 invalidated, 4 dynamic,
            /// 8 disconnected, 64 being deleted and 128 transient.
            /// </summary>
            public UInt16 _type;
        }

        /// <summary>
        /// Список сетевых адаптеров работающих в режиме TCPIP
        /// </summary>
        private void IP_MASK()
        {
            IntPtr buffer = IntPtr.Zero;
            int iSize = 0;
             // Получаем требуемый размер для структуры адапторов
            GetIpAddrTable(IntPtr.Zero, ref  iSize, false);
            // Two-call pattern: the first call, with no buffer, only reports the needed byte count
            // in iSize, and the second fills the allocated block. A nonzero result from the second
            // call becomes a Win32Exception.
            buffer = Marshal.AllocHGlobal(iSize);
            try
            {
                // Получим список со всеми ip адаптерами
                int iResult = GetIpAddrTable(buffer, ref iSize, false);
                if (iResult != 0)
                {
                    throw (new System.ComponentModel.Win32Exception(iResult));
                }
                // The block starts with a 4-byte row count followed by the rows. That is why
                // reading starts at buffer + 4, and row i sits at that base plus i times the row
                // size.
                int iEntrySize = Marshal.SizeOf(typeof(MIB_IPADDRROW));
                // количество возвратов в  MIB_IPADDRTABLE структура
                int nEntries = Marshal.ReadInt32(buffer);

                // указатель навозвращенные данные
                IntPtr iter = new IntPtr(buffer.ToInt64() + 4);
                for (int i = 0; i < nEntries; i++)
                {
                    MIB_IPADDRROW addrInfo = (MIB_IPADDRROW)Marshal.PtrToStructure(new IntPtr(iter.ToInt64() + (i * iEntrySize)), typeof(MIB_IPADDRROW));
                    string IPaddr = IPToString(IPAddress.NetworkToHostOrder(addrInfo._address));
                    string IPMask = IPToString(IPAddress.NetworkToHostOrder(addrInfo._mask));
                    Console.WriteLine("IP:" + IPaddr + " Mask:" + IPMask);
                }
            }
            finally
            {
                // The block is freed in finally, so an exception from the second call or from
                // marshaling does not leak it.
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Expects the address in host order, most significant byte first: 0xC0A80155 gives
        /// 192.168.1.85. Masking each shifted value with 0xFF stops the arithmetic shift of a
        /// negative int from leaking sign bits, so 0xFFFFFF00 still prints 255.255.255.0.
        /// </summary>
        private static string IPToString(int ipaddr)
        {
            return string.Format("{0}.{1}.{2}.{3}", (ipaddr >> 24) & 0xFF, (ipaddr >> 16) & 0xFF, (ipaddr >> 8) & 0xFF, (ipaddr >> 0) & 0xFF);
        }
        /// <summary>
        /// Возвращает список локальных сетевых адаптеров, привязанных к ТСР/ИП - протоколу взаимодействия
        /// </summary>
        /// <returns>список массивов IP адресов локальных адаптеров</returns>
        public string[] GetAdapters(RetomInformation RI_ = null)
        {
            // Stays null when the table has no rows or the scan throws before the first row, so
            // callers must handle a null array.
            string[] st_Results = null;
            RetomInformation RI_IP = null;
            // An explicit argument wins; otherwise the instance's RI field is used. When both are
            // null, rows are listed but none is marked.
            RI_IP = ((RI_ ?? RI) ?? null);

            try
            {
                IntPtr buffer = IntPtr.Zero;
                int iSize = 0;
                GetIpAddrTable(IntPtr.Zero, ref  iSize, false);
                buffer = Marshal.AllocHGlobal(iSize);
                try
                {
                    // Получим список со всеми ip адаптерами
                    int iResult = GetIpAddrTable(buffer, ref iSize, false);
                    if (iResult != 0)
                    {
                        throw (new System.ComponentModel.Win32Exception(iResult));
                    }
                    int iEntrySize = Marshal.SizeOf(typeof(MIB_IPADDRROW));
                    // количество возвратов в  MIB_IPADDRTABLE структура
                    int nEntries = Marshal.ReadInt32(buffer);

                    // указатель навозвращенные данные
                    IntPtr iter = new IntPtr(buffer.ToInt64() + 4);
                    // Adapter logging only happens when boWriteNetAddapters was set before this
                    // call, because the flag is cleared at the end. Dispatcher.CurrentDispatcher
                    // is the calling thread's own dispatcher, so the log lambda runs synchronously
                    // on this thread.
                    if (boWriteNetAddapters)
                        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new Action(() =>
                        {
                            SendMsg(10001, (int)RetomSend.SET_LOG_IN_ROW, "-------------------------------------");
                            SendMsg(10001, (int)RetomSend.SET_LOG_IN_ROW, string.Format("Adapters {0}", nEntries));
                        })
                        );

                    for (int i = 0; i < nEntries; i++)
                    {
                        bool bIsDisconnected = false;
                        IntPtr MIB_IPADDRROW_ptr = new IntPtr((iter.ToInt64() + (i * iEntrySize)));
                        MIB_IPADDRROW addrStruct = (MIB_IPADDRROW)Marshal.PtrToStructure(MIB_IPADDRROW_ptr, typeof(MIB_IPADDRROW));
                        string ipAddrStr = IPToString(IPAddress.NetworkToHostOrder(addrStruct._address));
                        string ipMaskStr = IPToString(IPAddress.NetworkToHostOrder(addrStruct._mask));
                        // Every row, disconnected ones included, is appended before any filtering.
                        // The array grows by one per row, and result index always follows table
                        // order.
                        if (st_Results == null)
                        {
                            st_Results = new string[1];
                            st_Results[0] = ipAddrStr;
                        }
                        else
                        {
                            Array.Resize(ref st_Results, st_Results.Length + 1);
                            st_Results[st_Results.Length - 1] = ipAddrStr;
                        }


                        UInt16 primary= 1;
                        UInt16 invalidate = 2;
                        UInt16 dynamick = 4;
                        UInt16 disconnected = 8;
                        UInt16 deleting = 64;
                        UInt16 transient = 128;
                        string st_type = string.Empty;


                        // Builds a readable description of the type flags for the log line only.
                        // Apart from the disconnected flag, none of them affects the result.
                        if ((addrStruct._type & primary) == 1)
                        {
                            st_type += " Primary IP Address; ";//Primary IP address

                        }

                        if ((addrStruct._type & invalidate) == invalidate)
                        {
                            st_type += " Invalidated IP Address; ";

                        }
                        if ((addrStruct._type & dynamick) == dynamick)
                        {
                            st_type += " Dynamic IP Address; ";
                        }
                        if ((addrStruct._type & disconnected) == disconnected)
                        {
                            bIsDisconnected = true;
                            st_type += " Address is on disconnected interface; ";
                        }
                        if ((addrStruct._type & deleting) == deleting)
                        {
                            st_type += " Address is being deleted; ";
                        }

                        if ((addrStruct._type & transient) == transient)
                        {
                            st_type += " Transient address; ";
                        }

                        if (boWriteNetAddapters)
                            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new Action(() =>
                                {
                            SendMsg(10001, (int)RetomSend.SET_LOG_IN_ROW, string.Format("net IP {0}, mask {1}, index {2}, type {3} {4}", ipAddrStr, ipMaskStr, addrStruct._index, addrStruct._type,st_type));
                                })
                                );
                        // Disconnected addresses stay in the list but are never compared or
                        // marked.
                        if (bIsDisconnected)
                        { continue; }
                        int x = IPAddress.NetworkToHostOrder(addrStruct._address);
                        int y = IPAddress.NetworkToHostOrder(addrStruct._mask);

                        if (RI_IP != null)
                        {
                            IPAddress ip_ret, mask_ret, ip_adapter, mask_adapter;
                            if (IPAddress.TryParse(RI_IP.IPadress, out ip_ret) && IPAddress.TryParse(RI_IP.Mask, out mask_ret) && IPAddress.TryParse(ipAddrStr, out ip_adapter) && IPAddress.TryParse(ipMaskStr, out mask_adapter))
                            {
                                string[] strIP_ret = ip_ret.ToString().Split('.');
                                string[] strMask_ret = mask_ret.ToString().Split('.');
                                string[] strIP_adapter = ip_adapter.ToString().Split('.');
                                string[] strMask_adapter = mask_adapter.ToString().Split('.');
                                byte[] IPbyte = ip_ret.GetAddressBytes();
                                byte[] IPmask_ret = mask_ret.GetAddressBytes();
                                byte[] IPbyte_adapter = ip_adapter.GetAddressBytes();
                                byte[] IPmask = mask_adapter.GetAddressBytes();

                                // GetAddressBytes returns 4 bytes only for IPv4, so an IPv6 value
                                // in the device data skips the comparison.
                                if (
                                IPbyte.Length == 4 &&
                                IPmask_ret.Length == 4 &&
                                IPbyte_adapter.Length == 4 &&
                                IPmask.Length == 4
                                )
                                {
                                    int N1 = IPbyte[0] & IPmask[0];
                                    int N2 = IPbyte[1] & IPmask[1];
                                    int N3 = IPbyte[2] & IPmask[2];
                                    int N4 = IPbyte[3] & IPmask[3];

                                    int N21 = IPbyte_adapter[0] & IPmask[0];
                                    int N22 = IPbyte_adapter[1] & IPmask[1];
                                    int N23 = IPbyte_adapter[2] & IPmask[2];
                                    int N24 = IPbyte_adapter[3] & IPmask[3];

                                    if (
                                    N1 == N21 &&
                                    N2 == N22 &&
                                    N3 == N23 &&
                                    N4 == N24
                                    )
                                    {
                                        // The last array slot is the current row, since it was
                                        // appended in this iteration, so the "> " prefix marks
                                        // that adapter as being on the device's subnet. Several
                                        // adapters can be marked.
                                        st_Results[st_Results.Length - 1] = "> " + st_Results[st_Results.Length - 1];
                                    }
                                }

                            }

                        }


                        Console.WriteLine("IP:" + ipAddrStr + " Mask:" + ipMaskStr);


                    }
                }
                finally
                {
                    if (buffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(buffer);
                }
            }
            catch
            {
            }
            // The empty catch swallows any failure of the scan, so the method returns whatever
            // rows were gathered so far. The logging flag is cleared either way.
            boWriteNetAddapters = false;
            return st_Results;
        }
        /// <summary>
        /// Строка с Ретома ВЧ преобразуется в структуру RetomInformation
        /// </summary>
        /// <param name="stData"> строка вида: RETOM-VCH64/1.0 id:180 ip-assoc:172.28.47.58 mac-assoc:00:16:E6:47:89:B0 ip-your:192.168.137.58 no-data ret-type:64 fw:1.0.0 ip:192.168.1.85 sm:255.255.0.0 gw:192.168.1.1 state:normal</param>
        public static RetomInformation ParseRIFromString(string stData, GroupMediator mediator)
        {
            // This case-sensitive check on the raw string rejects anything that lacks the
            // RETOM-VCH64 marker. After that the text is lowercased, so every stored value, MAC
            // and state included, is in lower case.
            if (stData.IndexOf("RETOM-VCH64") == -1)
            {
                Console.WriteLine("отсеиваем и не обрабатываем");
                return null;
            }
            // Splits on single spaces. Two spaces in a row give an empty token, which has no colon
            // and so matches no key.
            string[] List = stData.ToLower().Split(' ');
            RetomInformation RI = new RetomInformation();
            string st_element1 = "RETOM-VCH64";
            st_element1 = st_element1.ToLower();

            // A reply with no fields after the header yields null rather than an empty record.
            if (List.Length <= 1)
            {
                return null;
            }
            for (int q = 0; q < List.Length; q++)
            {
                string N1 = List[q];
                // The header token, such as retom-vch64/1.0, starts with the marker and carries no
                // key, so it is skipped.
                if (N1.IndexOf(st_element1) == 0)
                {
                    Console.WriteLine("Заголовок отсеиваем и не обрабатываем");
                    continue;
                }
                // Splits at the first colon only: for mac-assoc:00:16:e6:47:89:b0, First is
                // mac-assoc: and Second is 00:16:e6:47:89:b0. A token without a colon, such as
                // no-data, gives an empty First and the whole token as Second.
                string First = N1.Remove(N1.IndexOf(':') + 1, N1.Length - (N1.IndexOf(':')) - 1);
                string Second = N1.Remove(0, N1.IndexOf(':') + 1);

                // First ends at its only colon and every key ends with a colon, so a match at
                // index 0 means the key is exactly equal. Thus ip: does not catch ip-assoc:, and
                // mac: does not catch mac-assoc:. A key repeated later in the reply overwrites the
                // earlier value.
                if (First.IndexOf("id:") == 0)
                {
                    // Convert.ToUInt16 throws on a non-numeric id or one above 65535. Nothing here
                    // catches that, so such a reply makes the whole parse throw to the caller.
                    RI.Number = Convert.ToUInt16(Second);

                }
                if (First.IndexOf("ret-type:") == 0)
                {
                RI.TypeRetom= Second;
                }
                if (First.IndexOf("ip-assoc:") == 0)
                {
                RI.PCIPadress= Second;
                }
                if (First.IndexOf("mac-assoc:") == 0)
                {
                RI.PCMAC= Second;
                }


                if (First.IndexOf("mac:") == 0)
                {
                    RI.RetomMAC= Second;
                }
                if (First.IndexOf("revision:") == 0)
                {
                    RI.revision = Second;
                    try
                    {
                        // A revision that does not parse as a uint leaves DHCP and GEN1_V as they
                        // were; the raw text is already stored.
                        uint u_revision = uint.Parse(Second);


                        // DHCP becomes + when GetBit reports 1 for position 32, and - otherwise.
                        if (proc.GetBit(u_revision, 32) == 1)
                        {
                            RI.DHCP = "+";
                        }
                        else
                        {
                            RI.DHCP = "-";
                        }
                        uint u5 = proc.GetBit(u_revision, 22);
                        uint u6 = proc.GetBit(u_revision, 23);
                        uint u7 = proc.GetBit(u_revision, 24);
                        RI.GEN1_V = "6 В";
                        // Generator voltage defaults to 6 V and becomes 12 V only for the exact
                        // pattern 0, 1, 0 at positions 22, 23 and 24. Any other combination, such
                        // as 1, 1, 0, stays 6 V.
                        if ((u5 == 0) && (u6 == 1) && (u7 == 0))
                        {
                            RI.GEN1_V = "12 В";
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                if (First.IndexOf("fw:") == 0)
                {
                    RI.Ver = Second;
                    try
                    {
                        // System.Version needs two to four numeric parts, so 1.2.1 parses and a
                        // word does not. The device version is compared with
                        // mediator.NeedVersionRetom: an older version asks for a firmware update,
                        // a newer one asks for a program update, and an equal one clears the note.
                        System.Version verRI = new System.Version(RI.Ver);
                        if (verRI < mediator.NeedVersionRetom)
                        {
                            RI.Additional = "Требуется обновление прошивки Ретома ВЧ/64." + verRI.ToString() + mediator.NeedVersionRetom.ToString();
                        }
                        else if (verRI > mediator.NeedVersionRetom)
                        {
                            RI.Additional = "Требуется обновление программы Ретом ВЧ/64.";
                        }
                        else
                            RI.Additional = string.Empty;



                        System.Version verForChangeIP = new System.Version(1, 2, 1);
                        // IsVerForChangeIP is true from firmware 1.2.1 on. Version 1.2 counts as
                        // lower than 1.2.1 and gives false; 1.2.1 and 1.3 give true.
                        RI.IsVerForChangeIP = verRI >= verForChangeIP;
                    }
                    catch (Exception ex)
                    {

                        // When parsing fails, the text zero becomes 1.0.0 and anything else is
                        // passed through proc.LeaveOnlyNumbers. IsVerForChangeIP keeps its earlier
                        // value, and the note marks a safe or test firmware.
                        RI.Ver = RI.Ver == "zero" ? "1.0.0" : (proc.LeaveOnlyNumbers(RI.Ver, true));
                        RI.Additional = "Безопасная или тестовая прошивка.";
                    }
                }
                if (First.IndexOf("ip:") == 0)
                {
                RI.IPadress = Second;
                }
                if (First.IndexOf("ip-your:") == 0)
                {
                RI.myIPadress= Second;
                }
                if (First.IndexOf("sm:") == 0)
                {
                    RI.Mask = Second;
                }



                if (First.IndexOf("gw:") == 0)
                {
                 RI.Gateway = Second;
                }
                if (First.IndexOf("state:") == 0)
                {

                    // In the sample reply state is the last field, so it may still carry the line
                    // break. Everything from the first CR LF on is cut off.
                    int iEnd = Second.IndexOf("\r\n");
                    if (iEnd >= 0)
                    {
                        Second = Second.Remove(iEnd, Second.Length - iEnd);
                    }
                    RI.State = Second;
                }
                Console.WriteLine("Ретом отправил " + N1);
            }
            // Fields missing from the reply keep whatever RetomInformation starts with.
            return RI;
        }

        /// <summary>
        /// Ответ Ретома ВЧ на поиск: разбор строки (ParseRIFromString), запись в журнал, проверка сети компьютера
        /// </summary>
        public RetomInformation GetRIFromString(string stData)
        {
            // Uses the instance's mediator for the version check. A reply without the RETOM-VCH64
            // marker yields null, and nothing is logged.
            RetomInformation RI = ParseRIFromString(stData, mediator);
            if (RI == null)
                return null;
            // First short log line: device IP, mask, the PC address the device reports, device
            // number, firmware version and the current time.
            SendMsg(10001, (int)RetomSend.SET_LOG_IN_ROW, string.Format("От РетомаВЧ {3} IP {0}, mask {1}, ver {4}, IP_PC  {2}  {8}",
            RI.IPadress, RI.Mask, RI.myIPadress, RI.Number, RI.Ver, RI.GEN1_V, RI.IsGoodIP, RI.Additional, DateTime.Now, RI.revision, "",
            _RetomHF64_Parameters_.CheckGen12V(RI),
            _RetomHF64_Parameters_.ChecADC1_3Predel(RI),
            _RetomHF64_Parameters_.ChecADC2_2Predel_Uвч(RI),
            _RetomHF64_Parameters_.ChecADC2_3Predel_Uнч(RI)
            ));

            string sAdd = "";

            // Called without an argument, so the "> " marks in this list are computed against the
            // instance's RI field, not against the RI parsed here.
            RI.arrstrIPadapter = GetAdapters();

            // When the record does not already report IsGoodIP, the table is scanned again against
            // this reply's own address and mask. sAdd starts as the no-connection text and is
            // replaced only if a matching adapter is found.
            if (!RI.IsGoodIP)
            {
                sAdd = "Подключение не возможно.";

                bool bFindIP = false;
                try
                {
                    IntPtr buffer = IntPtr.Zero;
                    int iSize = 0;
                    GetIpAddrTable(IntPtr.Zero, ref  iSize, false);
                    buffer = Marshal.AllocHGlobal(iSize);
                    try
                    {
                        // Получим список со всеми ip адаптерами
                        int iResult = GetIpAddrTable(buffer, ref iSize, false);
                        if (iResult != 0)
                        {
                            throw (new System.ComponentModel.Win32Exception(iResult));
                        }
                        int iEntrySize = Marshal.SizeOf(typeof(MIB_IPADDRROW));
                        // количество возвратов в  MIB_IPADDRTABLE структура
                        int nEntries = Marshal.ReadInt32(buffer);

                        // указатель навозвращенные данные
                        IntPtr iter = new IntPtr(buffer.ToInt64() + 4);
                        // Same walk as in GetAdapters, but it stops at the first connected adapter
                        // whose subnet holds the device address, and it writes no adapter log
                        // lines.
                        for (int i = 0; i < nEntries; i++)
                        {
                            bool bIsDisconnected = false;
                            IntPtr MIB_IPADDRROW_ptr = new IntPtr((iter.ToInt64() + (i * iEntrySize)));
                            MIB_IPADDRROW addrStruct = (MIB_IPADDRROW)Marshal.PtrToStructure(MIB_IPADDRROW_ptr, typeof(MIB_IPADDRROW));
                            string ipAddrStr = IPToString(IPAddress.NetworkToHostOrder(addrStruct._address));
                            string ipMaskStr = IPToString(IPAddress.NetworkToHostOrder(addrStruct._mask));


                            UInt16 primary = 1;
                            UInt16 invalidate = 2;
                            UInt16 dynamick = 4;
                            UInt16 disconnected = 8;
                            UInt16 deleting = 64;
                            UInt16 transient = 128;
                            string st_type = string.Empty;


                            if ((addrStruct._type & primary) == 1)
                            {
                                st_type += " Primary IP Address; ";//Primary IP address

                            }

                            if ((addrStruct._type & invalidate) == invalidate)
                            {
                                st_type += " Invalidated IP Address; ";

                            }
                            if ((addrStruct._type & dynamick) == dynamick)
                            {
                                st_type += " Dynamic IP Address; ";
                            }
                            if ((addrStruct._type & disconnected) == disconnected)
                            {
                                bIsDisconnected = true;
                                st_type += " Address is on disconnected interface; ";
                            }
                            if ((addrStruct._type & deleting) == deleting)
                            {
                                st_type += " Address is being deleted; ";
                            }

                            if ((addrStruct._type & transient) == transient)
                            {
                                st_type += " Transient address; ";
                            }

                            if (bIsDisconnected)
                            { continue; }
                            int x = IPAddress.NetworkToHostOrder(addrStruct._address);
                            int y = IPAddress.NetworkToHostOrder(addrStruct._mask);
                            IPAddress ip_ret, mask_ret, ip_adapter, mask_adapter;
                            // If any of the four strings fails to parse, for example an empty
                            // device mask, that row is skipped instead of failing the scan.
                            if (IPAddress.TryParse(RI.IPadress, out ip_ret) && IPAddress.TryParse(RI.Mask, out mask_ret) && IPAddress.TryParse(ipAddrStr, out ip_adapter) && IPAddress.TryParse(ipMaskStr, out mask_adapter))
                            {
                                string[] strIP_ret = ip_ret.ToString().Split('.');
                                string[] strMask_ret = mask_ret.ToString().Split('.');
                                string[] strIP_adapter = ip_adapter.ToString().Split('.');
                                string[] strMask_adapter = mask_adapter.ToString().Split('.');
                                byte[] IPbyte = ip_ret.GetAddressBytes();
                                byte[] IPmask_ret = mask_ret.GetAddressBytes();
                                byte[] IPbyte_adapter = ip_adapter.GetAddressBytes();
                                byte[] IPmask = mask_adapter.GetAddressBytes();

                                if (
                                IPbyte.Length == 4 &&
                                IPmask_ret.Length == 4 &&
                                IPbyte_adapter.Length == 4 &&
                                IPmask.Length == 4
                                )
                                {
                                    // Same comparison as in GetAdapters: both addresses are masked
                                    // with the adapter's mask, and equality means the device is on
                                    // that adapter's subnet.
                                    int N1 = IPbyte[0] & IPmask[0];
                                    int N2 = IPbyte[1] & IPmask[1];
                                    int N3 = IPbyte[2] & IPmask[2];
                                    int N4 = IPbyte[3] & IPmask[3];

                                    int N21 = IPbyte_adapter[0] & IPmask[0];
                                    int N22 = IPbyte_adapter[1] & IPmask[1];
                                    int N23 = IPbyte_adapter[2] & IPmask[2];
                                    int N24 = IPbyte_adapter[3] & IPmask[3];

                                    if (
                                    N1 == N21 &&
                                    N2 == N22 &&
                                    N3 == N23 &&
                                    N4 == N24
                                    )
                                    {
                                        sAdd = " ";
                                        // Marks the record reachable, sets sAdd to a single space
                                        // and leaves the loop; the finally block still frees the
                                        // buffer.
                                        RI.IsGoodIP = bFindIP = true;
                                        break;

                                    }
                                }

                            }


                            Console.WriteLine("IP:" + ipAddrStr + " Mask:" + ipMaskStr);


                        }
                        boWriteNetAddapters = false;
                    }
                    finally
                    {
                        if (buffer != IntPtr.Zero)
                            Marshal.FreeHGlobal(buffer);
                    }
                }
                catch
                {
                }
                boWriteNetAddapters = false;
            }
            // Final prefix for Additional. If the address is still not good but the firmware can
            // change its IP (1.2.1 or later), the no-connection text is replaced with *. A good
            // address on such firmware gets no prefix.
            if (!RI.IsGoodIP && RI.IsVerForChangeIP)
            {
                sAdd = "*";
            }

            if (RI.IsGoodIP && RI.IsVerForChangeIP)
            {
            sAdd = "";
            }
            // Example: with no matching adapter on firmware 1.3, Additional becomes "* " followed
            // by the version note. On firmware older than 1.2.1 with no match, the no-connection
            // text stays in front of the note instead.
            RI.Additional = sAdd + " " + RI.Additional;
            // Runs synchronously on the calling thread's dispatcher; it expands the revision bits
            // and writes the detailed log line.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new Action(() =>
            {
                // bit_revision is an array held by RetomInformation. When present it must have at
                // least 32 entries, because a parsable revision writes indices 0 to 31.
                if (RI.bit_revision != null)
                {
                  string st_rev_1= "*";
                uint uVer;
                if ((RI.revision != null) && uint.TryParse(RI.revision, out uVer))
                {
                  // Entry i gets the bit GetBit reports for position i + 1. If revision is missing
                  // or unparsable, the array keeps its previous contents.
                  for (int i = 0; i < 32; i++)
                        {
                            RI.bit_revision[i] = proc.GetBit(uVer, i + 1);
                        }
                  }
                  // Each bit is prepended, so index 0 ends up rightmost, just before the trailing
                  // *. Entries 1, 0, 1 followed by 29 zeros print as 29 zeros then 101*.
                  for (int i = 0; i < RI.bit_revision.Length; i++)
                  {
                      if(RI.bit_revision[i]==0)
                      {
                          st_rev_1="0"+st_rev_1;
                      }
                      else
                      {
                          st_rev_1="1"+st_rev_1;
                      }
                  }
                    // The detailed line adds the PCB version, generator voltage, the 12 V and ADC
                    // range checks from _RetomHF64_Parameters_, both revision forms, the
                    // connection flag and the Additional note.
                    SendMsg(10001, (int)RetomSend.SET_LOG_IN_ROW, string.Format("От РетомаВЧ {3} IP {0}, mask {1}, ver {4}, IP_PC  {2}, Версия платы {15}, gen {5}, 12В - {11}, ADC1 3п - {12}, Uвч 2п - {13}, Uнч 3п - {14}, rev {9}, rev1 {10},  подкл {6}, {7}  {8}",
                RI.IPadress, RI.Mask, RI.myIPadress, RI.Number, RI.Ver, RI.GEN1_V, RI.IsGoodIP,
                RI.Additional, DateTime.Now, RI.revision,st_rev_1,
                _RetomHF64_Parameters_.CheckGen12V(RI),
                _RetomHF64_Parameters_.ChecADC1_3Predel(RI),
                _RetomHF64_Parameters_.ChecADC2_2Predel_Uвч(RI),
                _RetomHF64_Parameters_.ChecADC2_3Predel_Uнч(RI),
                _RetomHF64_Parameters_.GetVersionPCB(RI)));
                }
                else
                {
                    // Without a bit array, the line omits the range checks and shows --- in place
                    // of the bit string.
                    SendMsg(10001, (int)RetomSend.SET_LOG_IN_ROW, string.Format("От РетомаВЧ {3} IP {0}, mask {1}, ver {4}, IP_PC  {2}, gen {5}, rev {9}, rev1 ---,  подкл {6}, {7}  {8}",
                RI.IPadress, RI.Mask, RI.myIPadress, RI.Number, RI.Ver, RI.GEN1_V, RI.IsGoodIP,
                RI.Additional, DateTime.Now, RI.revision));
                }
            })
            );
            return RI;
        }
        void cq()
        {
            // Posts a GET_Adapters request through SendMsg with no payload.
            SendMsg( 10001, (int)RetomSend.GET_Adapters, null, null);
        }

    }
}
