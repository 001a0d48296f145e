/*
 * Turns requests from the rest of the driver into binary frames and sends them. Each request is
 * keyed by a message group and a command code, with up to six loosely typed parameters. Frames go
 * to SendAndReceiveData_WORK with _sdWork, or to SendAndReceiveData_FIND with _sdFind for search
 * traffic. Most frames share one layout: byte 0 picks a group, byte 1 a sub-code, byte 2 the low
 * byte of the shared counter nPac, then an optional payload and two checksum bytes from
 * proc.GetChecksum. Many branches also cache the requested value in _RetomHF64_Parameters_ before
 * sending. Every group except 106, 107 and 108 first needs DriverWorkRegim(0) to return true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using proc_func_const;

namespace DrvRetHF64
{
    public partial class CDrvRetom
    {
        /// <summary>
        /// Получить сообщение  
        /// запишем
        /// </summary>
        public void ReceiveMsg(Int64 message, Int64 command, Object oParam1, Object oParam2, Object oParam3 = null, Object oParam4 = null, Object oParam5 = null, Object oParam6 = null)
        {
            // The outer switch picks a group by message and the inner switch picks the request by
            // command. An unknown message or command sends nothing and reports nothing back. In
            // most branches a parameter whose runtime type is not the expected one also leaves the
            // request unsent and unreported, so a caller who boxes the wrong numeric type gets no
            // error.
            switch (message)
            {
                // Group 106 needs no DriverWorkRegim check. It either passes a ready packet to the
                // search channel _sdFind or switches the two search flags.
                case 106:
                    // Only commands 15, 11 and 12 do anything in this group. Any other command
                    // falls out of the inner switch and the method returns after the outer break.
                    switch (command)
                    {
                        case 15:                          // посылка пакета
                            // Type.GetTypeCode reports TypeCode.Object for arrays and for any
                            // other non-primitive type. This test therefore lets a byte array
                            // through but does not prove the parameter is one; the explicit cast
                            // below narrows it.
                            if (oParam1 != null)                                    // пакет
                                if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {
                                    // послать пакет                
                                    byte[] buffer = (byte[])oParam1;
                                    byte[] io_buffer;
                                    // The caller's bytes go out exactly as given, with no header,
                                    // counter or checksum added here, so the caller must build the
                                    // complete packet. nPac does not advance for this request.
                                    if (buffer != null)
                                        SendAndReceiveData_FIND(_sdFind, buffer, buffer.Length, out io_buffer);
                                }
                            break;
                        case 11:                     /* Установка признака для поиска драйвером  */
                            // Commands 11 and 12 assign both flags in one statement, so after
                            // either one StartPortFind_Read and StartPortFind_Send always hold the
                            // same value.
                            StartPortFind_Read = StartPortFind_Send = true;
                            break;
                        case 12:                   /* Снятие признака для поиска драйвером */
                            StartPortFind_Read = StartPortFind_Send = false;
                            break;
                    }
                    break;
                // Group 107 builds frames with byte 0 set to 1 or 7 and sends them on _sdWork. In
                // each of its branches, a result of zero or less from SendAndReceiveData_WORK is
                // reported through SendMsg to group 104 with the same command and the code 101L.
                case 107:
                    switch (command)
                    {
                        // Commands 31 and 32 share one nine-byte frame carrying a 32-bit value and
                        // differ only in the sub-code byte.
                        case 31:
                        case 32:
                            {
                                // Only a boxed int passes this test. A long, short or uint holding
                                // the same number has a different TypeCode, so the request is
                                // dropped silently with no failure message.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Int32)
                                {
                                    int iValue = (int)oParam1;
                                    try
                                    {
                                        // Nine-byte layout used throughout this method: three
                                        // header bytes, a four-byte value in work[3] to work[6],
                                        // and the two checksum bytes in work[7] and work[8].
                                        Byte[] work = new byte[9];
                                        // Byte 0 is 1 in this branch. Byte 1 ends as 0 for command
                                        // 31 and 2 for command 32, the only two commands that
                                        // reach here.
                                        work[0] = 1;
                                        work[1] = 0;
                                        if (command == 31) work[1] = 0;
                                        else
                                            if (command == 32) work[1] = 2;

                                        // nPac is shared by every branch, so each frame takes the
                                        // next counter value and the counter moves even if the
                                        // exchange later fails. The unchecked cast keeps only the
                                        // low eight bits, so a counter value of 300 is sent as 44
                                        // and 256 as 0.
                                        work[2] = unchecked((byte)(nPac++));
                                        // The int is written high word first. The HiByte and
                                        // LoByte parts of proc.HiWord go to work[3] and work[4],
                                        // and those of proc.LoWord to work[5] and work[6]. This
                                        // order is shared by almost every four-byte payload in the
                                        // method.
                                        work[6] = proc.LoByte(proc.LoWord(iValue));
                                        work[5] = proc.HiByte(proc.LoWord(iValue));

                                        work[4] = proc.LoByte(proc.HiWord(iValue));
                                        work[3] = proc.HiByte(proc.HiWord(iValue));

                                        // The two checksum slots are zero when proc.GetChecksum
                                        // runs over the whole array, including those slots, so the
                                        // sum depends only on header and payload. The ushort
                                        // result is reinterpreted as short and split: its LoByte
                                        // part goes in work[7] and its HiByte part in work[8].
                                        work[7] = (Byte)0;
                                        work[8] = (Byte)0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));

                                        // A reference to the finished frame is stored in the
                                        // shared _sdWork object before the exchange starts, so it
                                        // must already hold its final checksum at this point.
                                        _sdWork.dataSend = work;
                                        // запуск передачи
                                        byte[] io_buffer;
                                        // A positive return needs no further action here. Zero or
                                        // less counts as a failed exchange and is reported to
                                        // group 104 with code 101L, and the method then leaves
                                        // through the break below.
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(104, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // Five-byte frame with no payload: the header in work[0] to work[2] and
                        // the checksum in work[3] and work[4].
                        case 33:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    work[0] = 1;
                                    work[1] = 2;
                                    // Only command 33 reaches this branch, so the 2 written first
                                    // is always replaced by 3 before the checksum is taken.
                                    if (command == 33) work[1] = 3;
                                    work[2] = unchecked((byte)(nPac++));
                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    // As in every group-107 branch, a failed exchange is reported
                                    // to group 104 with code 101L.
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(104, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Builds a variable-length frame. It holds five header bytes (group 7,
                        // sub-code 19, counter and two bytes of nSidUcu), then the payload from
                        // oParam1 starting at offset 5, then two checksum bytes. The frame length
                        // is therefore always the payload length plus 7 and never more than 1461.
                        case 40:       /* Включить CAN и установить значение */
                            {
                                // oParam1 must be a byte array. Other object types pass the
                                // TypeCode.Object test but fail the cast just below, which is
                                // outside the try that follows.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {
                                    byte[] io_buffer = (byte[])oParam1;
                                    int packetLength = 0;
                                    try
                                    {
                                        // A boxed int in oParam2 sets how many payload bytes to
                                        // send. A missing value, another type or 0 all mean the
                                        // whole buffer, subject to the 1461-byte cap.
                                        if (oParam2 != null && Type.GetTypeCode(oParam2.GetType()) == TypeCode.Int32)
                                            packetLength = (int)oParam2;
                                        // nSidUcu is taken only from a boxed short. Otherwise 0 is
                                        // written into work[3] and work[4].
                                        short nSidUcu = 0x00;
                                        if (oParam3 != null && Type.GetTypeCode(oParam3.GetType()) == TypeCode.Int16)
                                            nSidUcu = (short)oParam3;


                                        // Worked sizes. With packetLength 0 and a 100-byte buffer,
                                        // iLength is 107. With packetLength 0 and a 2000-byte
                                        // buffer it stays 1461, so only the first 1454 payload
                                        // bytes are sent. With packetLength 50 it is 57 whatever
                                        // the buffer holds. Any sum of 1461 or more keeps the cap
                                        // of 1461.
                                        int iLength = 1461;
                                        if (packetLength == 0)
                                        {
                                            packetLength = 1461;
                                            if (io_buffer.Length + 7 < 1461)
                                                iLength = io_buffer.Length + 7;
                                        }
                                        else
                                        if (packetLength + 7 < 1461)
                                            iLength = packetLength + 7;


                                        byte[] work = new byte[iLength];

                                        // Byte 0 here is 7, not the 1 used by commands 31 to 33.
                                        // That is the only header difference from command 35,
                                        // which uses 1 and 1.
                                        work[0] = 7;
                                        work[1] = 19;      //cCAN_SPI_WRITE                  
                                        work[2] = unchecked((byte)(nPac++));

                                        // The two bytes of nSidUcu follow the counter, with the
                                        // LoByte part first. The extra & 255 does not change a
                                        // byte-sized value.
                                        work[3] = unchecked((byte)(proc.LoByte(nSidUcu) & 255));
                                        work[4] = unchecked((byte)(proc.HiByte(nSidUcu) & 255));
                                        try
                                        {
                                            // When the payload length differs from the buffer
                                            // length, Array.Copy takes iLength - 7 bytes from the
                                            // start of io_buffer and writes them from offset 5;
                                            // both lower bounds are 0 for ordinary arrays. If the
                                            // buffer is shorter than that count, for example
                                            // packetLength 200 with a 100-byte buffer, Array.Copy
                                            // throws ArgumentException, a SystemException that the
                                            // handler below catches.
                                            if (iLength - 7 != io_buffer.Length)
                                                Array.Copy(io_buffer, io_buffer.GetLowerBound(0), work, work.GetLowerBound(0) + 7 - 2, iLength - 7);
                                            else
                                                io_buffer.CopyTo(work, 5);
                                        }
                                        catch (SystemException)
                                        {
                                            // A failed copy is reported to group 104 with code
                                            // 104L, not 101L, and the method returns before
                                            // anything is sent.
                                            SendMsg(104, command, 104L);
                                            return;
                                        }
                                        // In this variable-length frame the checksum slots are the
                                        // last two bytes, so their positions come from iLength
                                        // rather than fixed indices. They are zeroed before
                                        // proc.GetChecksum for the same reason as in the fixed
                                        // frames.
                                        work[iLength - 2] = 0;
                                        work[iLength - 1] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[iLength - 2] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[iLength - 1] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        // запуск передачи
                                        byte[] io_answer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_answer) <= 0)
                                        {
                                            SendMsg(104, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }

                                }
                            }
                            break;
                        // Five-byte request with sub-code 21 for command 41 and 32 for command
                        // 133. Before sending, this branch also rebuilds the shared list
                        // arFileCoefFromRetom.
                        case 41:
                        case 133:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    work[0] = 7;
                                    // Byte 1 stays 0 from the array's initial contents until one
                                    // of these two assignments runs. Both commands that reach here
                                    // match one of them.
                                    if (command == 41) work[1] = 21;
                                    else
                                        if (command == 133) work[1] = 32;
                                    work[2] = unchecked((byte)(nPac++));
                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    //массив коэффициентов.............................
                                    if (arFileCoefFromRetom != null)
                                        arFileCoefFromRetom.Clear();

                                    // The old list is emptied before it is replaced, so any other
                                    // code still holding a reference to it sees it empty. The new
                                    // list gets exactly 20 null entries, which lets slots 0 to 19
                                    // be assigned by index instead of appended.
                                    arFileCoefFromRetom = new ArrayList(20);
                                    for (int i = 0; i < 20; i++)
                                    {
                                        arFileCoefFromRetom.Add(null);
                                    }

                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(104, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Uses the same nine-byte layout as commands 31 and 32, with group 7.
                        // Sub-code 18 is used for command 36 and 20 for command 37, and the int
                        // from oParam1 is the four-byte value.
                        case 36:       /* Установка блокировки контакта */
                        case 37:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Int32)
                                {
                                    // Like commands 31 and 32, this branch accepts only a boxed
                                    // int; any other numeric type is dropped without a report.
                                    int contact = (int)oParam1;
                                    try
                                    {
                                        Byte[] work = new byte[9];
                                        work[0] = 7;
                                        work[1] = 18;
                                        if (command == 36) work[1] = 18;
                                        else // снятие
                                            if (command == 37) work[1] = 20;

                                        work[2] = unchecked((byte)(nPac++));
                                        work[6] = proc.LoByte(proc.LoWord(contact));
                                        work[5] = proc.HiByte(proc.LoWord(contact));

                                        work[4] = proc.LoByte(proc.HiWord(contact));
                                        work[3] = proc.HiByte(proc.HiWord(contact));

                                        work[7] = (Byte)0;
                                        work[8] = (Byte)0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));

                                        _sdWork.dataSend = work;
                                        // запуск передачи
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(104, command, 101L);
                                            return;
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // Builds the same variable-length frame as command 40, with identical
                        // length rules, copy rules and worked sizes. The only differences are
                        // group 1 and sub-code 1 in the first two bytes.
                        case 35:
                            {
                                // oParam1 must be a byte array. oParam2 optionally limits the
                                // payload length and oParam3 optionally supplies the two bytes at
                                // work[3] and work[4], exactly as in command 40.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {
                                    byte[] io_buffer = (byte[])oParam1;
                                    int packetLength =
                                     0;
                                    try
                                    {
                                        if (oParam2 != null && Type.GetTypeCode(oParam2.GetType()) == TypeCode.Int32)
                                            packetLength = (int)oParam2;


                                        short nSidUcu =
                                          0;
                                        if (oParam3 != null && Type.GetTypeCode(oParam3.GetType()) == TypeCode.Int16)
                                            nSidUcu = (short)oParam3;

                                        int iLength =
                                          1461;
                                        // With packetLength 0 and a 40-byte buffer, iLength
                                        // becomes 47 and the whole buffer is copied by CopyTo. A
                                        // buffer of 1454 bytes or more is cut to 1461 and copied
                                        // with Array.Copy.
                                        if (packetLength == 0)
                                        {
                                            packetLength = 1461;
                                            if (io_buffer.Length + 7 < 1461)
                                                iLength = io_buffer.Length + 7;
                                        }
                                        else
                                        if (packetLength + 7 < 1461)
                                            iLength =
                                              packetLength + 7;


                                        byte[] work = new byte[iLength];

                                        // These two bytes are the only difference from the frame
                                        // that command 40 builds.
                                        work[0] = 1;
                                        work[1] = 1;
                                        work[2] = unchecked((byte)(nPac++));

                                        work[3] = unchecked((byte)(proc.LoByte(nSidUcu) & 255));
                                        work[4] = unchecked((byte)(proc.HiByte(nSidUcu) & 255));

                                        try
                                        {
                                            // When iLength - 7 equals the buffer length, CopyTo
                                            // places the whole buffer at offset 5. Otherwise
                                            // Array.Copy takes the first iLength - 7 bytes, which
                                            // throws if the buffer is too short.
                                            if (iLength - 7 != io_buffer.Length)
                                                Array.Copy(io_buffer, io_buffer.GetLowerBound(0), work, work.GetLowerBound(0) + 7 - 2, iLength - 7);
                                            else
                                                io_buffer.CopyTo(work, 5);
                                        }
                                        catch (SystemException)
                                        {
                                            // As in command 40, a failed copy is reported to group
                                            // 104 with code 104L and nothing is sent.
                                            SendMsg(104, command, 104L);
                                            return;
                                        }
                                        work[iLength - 2] = 0;
                                        work[iLength - 1] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[iLength - 2] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[iLength - 1] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        // запуск передачи
                                        byte[] io_answer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_answer) <= 0)
                                        {
                                            SendMsg(104, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }

                                }
                            }
                            break;
                    }
                    break;
                // Group 108 needs no DriverWorkRegim check. Commands 1, 4, 5 and 116 do not build
                // the usual header frame. The other commands send group-7 or group-9 frames and
                // report failed exchanges to group 108 with code 101L.
                case 108:
                    switch (command)
                    {
                        // Builds a 1461-byte block instead of a headered frame and sends it
                        // through _sdFind. It holds text at the start, then retomInfo.Number, the
                        // address, the mask and the gateway as four bytes each from byte 21. No
                        // counter or checksum is added and nPac does not advance.
                        case 5:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {
                                   // шлем параметры

                                    proc_func_const.RetomInformation retomInfo = (proc_func_const.RetomInformation)oParam1;
                                    byte[] arDATA = new byte[200];
                                    // The block has a fixed size of 1461 bytes. Every byte not
                                    // written below stays zero and is still sent.
                                    byte[] Buffer = new byte[1461];
                                    string st;
                                    //устанавливаем статус "чтение конфигурации по IP без перезагрузки"
                                    st = "CONFIG:RETOM-VCH64-IP";
                                    // The ASCII text is 21 characters long and fills bytes 0 to
                                    // 20, which is why the number starts at 21. The length check
                                    // in the loop stops a longer text from writing past the end of
                                    // Buffer.
                                    arDATA = System.Text.Encoding.ASCII.GetBytes(st);
                                    for (int i = 0; i < arDATA.Length; i++)
                                    {
                                        if (Buffer.Length > i)
                                            Buffer[i] = arDATA[i];
                                    }

                                    // retomInfo.Number is cast to int and written to bytes 21 to
                                    // 24, starting with the LoByte part of its low word. This is
                                    // the reverse of the high-word-first order used for the
                                    // nine-byte frames.
                                    int index = 21;
                                    Buffer[index++] = proc.LoByte((proc.LoWord((int)retomInfo.Number)));
                                    Buffer[index++] = proc.HiByte((proc.LoWord((int)retomInfo.Number)));
                                    Buffer[index++] = proc.LoByte((proc.HiWord((int)retomInfo.Number)));
                                    Buffer[index++] = proc.HiByte((proc.HiWord((int)retomInfo.Number)));

                                    string[] arIPAdress = retomInfo.myIPadress.Split('.');
                                    try
                                    {
                                        if (arIPAdress.Length > 0) Buffer[index + 3] = byte.Parse(arIPAdress[0]);
                                        if (arIPAdress.Length > 1) Buffer[index + 2] = byte.Parse(arIPAdress[1]);
                                        if (arIPAdress.Length > 2) Buffer[index + 1] = byte.Parse(arIPAdress[2]);
                                        if (arIPAdress.Length > 3) Buffer[index] = byte.Parse(arIPAdress[3]);
                                    }
                                    catch
                                    {
                                        // Any parse failure, such as a part above 255, an empty
                                        // part or a non-numeric part, ends the method at once.
                                        // Nothing is sent and no message reports the failure.
                                        return;

                                    }

                                    // index advances only after all four bytes are placed relative
                                    // to its old value. This puts the mask in bytes 29 to 32 and
                                    // the gateway in 33 to 36.
                                    index += 4;

                                    string[] arIPMask = retomInfo.Mask.Split('.');
                                    try
                                    {
                                        if (arIPMask.Length > 0) Buffer[index + 3] = byte.Parse(arIPMask[0]);
                                        if (arIPMask.Length > 1) Buffer[index + 2] = byte.Parse(arIPMask[1]);
                                        if (arIPMask.Length > 2) Buffer[index + 1] = byte.Parse(arIPMask[2]);
                                        if (arIPMask.Length > 3) Buffer[index] = byte.Parse(arIPMask[3]);
                                    }
                                    catch
                                    {
                                        return;

                                    }

                                    index += 4;

                                    // The gateway follows the same rules. A bad part here still
                                    // stops the whole block from being sent, even though the
                                    // address and mask parsed correctly.
                                    string[] arIPGateway = retomInfo.Gateway.Split('.');
                                    try
                                    {
                                        if (arIPGateway.Length > 0) Buffer[index + 3] = byte.Parse(arIPGateway[0]);
                                        if (arIPGateway.Length > 1) Buffer[index + 2] = byte.Parse(arIPGateway[1]);
                                        if (arIPGateway.Length > 2) Buffer[index + 1] = byte.Parse(arIPGateway[2]);
                                        if (arIPGateway.Length > 3) Buffer[index] = byte.Parse(arIPGateway[3]);
                                    }
                                    catch
                                    {
                                        return;

                                    }

                                    // After the gateway, index is 37. Nothing more is written, so
                                    // bytes 37 to 1460 go out as zero.
                                    index += 4;

                                    // запуск передачи
                                    byte[] io_buffer;
                                    // The return value of this exchange is not checked, so a
                                    // failed send of the block produces no message.
                                    SendAndReceiveData_FIND(_sdFind, Buffer, Buffer.Length, out io_buffer);
                                }
                            }
                            break;
                        /// попытка шлем запрос на данные об устройстве
                        case 1:
                            {
                                // Only a parameter whose TypeCode is Object is accepted, and the
                                // cast then requires a RetomInformation.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {

                                    proc_func_const.RetomInformation retomInfo = (proc_func_const.RetomInformation)oParam1;
                                    // AcceptRetom runs first. Then each of the four values is
                                    // taken from RI when RI is not null and from retomInfo
                                    // otherwise, and is stored with proc.SetReesterData under keys
                                    // 21, 22, 36 and 37.
                                    AcceptRetom(retomInfo);
                                    // Each of the four calls checks RI again, so all four values
                                    // come from the same source as long as RI does not change
                                    // between the calls.
                                    proc.SetReesterData(21, RI != null ? RI.IPadress : retomInfo.IPadress);
                                    proc.SetReesterData(22, RI != null ? RI.Number : retomInfo.Number);
                                    proc.SetReesterData(36, RI != null ? RI.RetomMAC : retomInfo.RetomMAC);
                                    proc.SetReesterData(37, RI != null ? RI.Ver : retomInfo.Ver);
                                }
                            }
                            break;

                        // Writes the XML file, stores the settings flags and then calls
                        // DeAcceptRetom. The saved data is therefore taken before DeAcceptRetom
                        // runs.
                        case 4:
                            {

                                // The folder path is built with string concatenation, not
                                // Path.Combine, so Constants.MainDir must bring its own leading
                                // separator for the folder to sit inside the Personal folder.
                                string userDataDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + proc_func_const.Constants.MainDir;
                                proc.CheckCreateDirectory(userDataDir);

                                // стыкуем имя файла
                                string nameFileXmlRetomHF64M = proc_func_const.Constants.NameFileRetomHF64;

                                // Path.Combine joins the folder and Constants.NameFileRetomHF64,
                                // so the file name needs no separator of its own.
                                string userRoamingLocation = System.IO.Path.Combine(userDataDir, nameFileXmlRetomHF64M);
                                SaveXmlFileLastRetom(userRoamingLocation);

                                // Flags from mediator are stored under keys 23 to 26, 63, 53 and
                                // 27. The order of these calls does not affect the result, because
                                // each one stores under its own key.
                                proc.SetReesterData(23, mediator.FirstStart);
                                proc.SetReesterData(24, mediator.boCorrectData);
                                proc.SetReesterData(25, mediator.boMakeZero);
                                proc.SetReesterData(26, mediator.boConnectLastRetomHF);
                                proc.SetReesterData(63, mediator.boSoundDigitalConact);
                                proc.SetReesterData(53, mediator.boLoadKoefFromRetom);

                                proc.SetReesterData(27, mediator.NeedVersionRetom);

                                // Four values from _RetomHF64_Parameters_ follow under keys 28 to
                                // 31.
                                proc.SetReesterData(28, _RetomHF64_Parameters_.bDT_IN1);
                                proc.SetReesterData(29, _RetomHF64_Parameters_.bDT_IN2);
                                proc.SetReesterData(30, _RetomHF64_Parameters_.bDT_GEN1);
                                proc.SetReesterData(31, _RetomHF64_Parameters_.bDT_GEN2);

                                 // With a null oParam1, DeAcceptRetom(null) is called and the
                                 // method returns, so _RetomHF64_Parameters_.RI is not updated. A
                                 // non-null oParam1 whose TypeCode is not Object, such as a
                                 // string, skips DeAcceptRetom but still reaches the RI copy
                                 // below.
                                 if (oParam1 != null)
                                {
                                    if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                    {
                                        proc_func_const.RetomInformation retomInfo = (proc_func_const.RetomInformation)oParam1;
                                        DeAcceptRetom(retomInfo);
                                    }
                                }
                                else
                                {
                                    DeAcceptRetom(null);
                                    return;
                                }
                                // передадим его в прпеватев для создания саомго регистра
                                _RetomHF64_Parameters_.RI = RI; 
                            }

                           
                            break;
                        // Commands 109, 130, 117 and 127 send the same bare five-byte group-7
                        // request and differ only in sub-code: 1, 25, 0 and 22.
                        case 109:
                            {
                                try
                                {
                                    byte[] work = new byte[5];
                                    work[0] = 7;
                                    work[1] = 1;
                                    // The counter is taken after bytes 0 and 1 are set and before
                                    // the checksum. Every branch keeps this order, because the
                                    // checksum must cover the counter byte.
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(108, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // A parameterless request with sub-code 25; a failed exchange goes to
                        // group 108 with code 101L.
                        case 130:
                            {
                                try
                                {
                                    byte[] work = new byte[5];
                                    work[0] = 7;
                                    work[1] = 25;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(108, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // A parameterless request with sub-code 0 in group 7.
                        case 117:
                            {
                                try
                                {
                                    byte[] work = new byte[5];
                                    work[0] = 7;
                                    work[1] = 0;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(108, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // A parameterless request with sub-code 22.
                        case 127:
                            {
                                // Unlike its neighbours, this try catches every exception. If
                                // SendAndReceiveData_WORK throws, the exception is swallowed and
                                // no failure message is sent.
                                try
                                {
                                    byte[] work = new byte[5];
                                    work[0] = 7;
                                    work[1] = 22;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(108, command, 101L);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            break;
                        // Sends a 16-bit value in the nine-byte layout, with group 7 and sub-code
                        // 2.
                        case 107:
                            {
                                // Only a boxed short is accepted; an int with the same value is
                                // dropped.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Int16)
                                {
                                    short nValue = (short)oParam1;
                                    try
                                    {
                                        Byte[] work = new byte[9];
                                        work[0] = 7;
                                        work[1] = 2;
                                        work[2] = unchecked((byte)(nPac++));
                                        // The short is widened to int before it is split, so a
                                        // negative value is sign-extended: -1 becomes the 32-bit
                                        // value -1 and all four payload bytes come from it. A
                                        // positive value has a zero high word, so its payload sits
                                        // in work[5] and work[6].
                                        work[6] = proc.LoByte(proc.LoWord((int)nValue));
                                        work[5] = proc.HiByte(proc.LoWord((int)nValue));

                                        work[4] = proc.LoByte(proc.HiWord((int)nValue));
                                        work[3] = proc.HiByte(proc.HiWord((int)nValue));

                                        work[7] = (Byte)0;
                                        work[8] = (Byte)0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(108, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        case 125:
                            {
                                // All three parameters are required. If any one is null the method
                                // returns, and if their types are not exactly byte, byte and
                                // ushort nothing is sent.
                                if (oParam1 == null || oParam2 == null || oParam3 == null)
                                    return;
                                TypeCode t1 = Type.GetTypeCode(oParam1.GetType());
                                TypeCode t2 = Type.GetTypeCode(oParam2.GetType());
                                TypeCode t3 = Type.GetTypeCode(oParam3.GetType());
                                // Boxed ints with the same values fail this test, so callers must
                                // box the exact types.
                                if (t1 == TypeCode.Byte && t2 == TypeCode.Byte && t3 == TypeCode.UInt16)
                                {
                                    byte bParam1 = (byte)oParam1;
                                    byte bParam2 = (byte)oParam2;
                                    ushort wParam3 = (ushort)oParam3;
                                    try
                                    {
                                        Byte[] work = new byte[9];
                                        work[0] = 7;
                                        work[1] = 0;
                                        // The sub-code comes from the pair (bParam1, bParam2). 0
                                        // with 1 or 2 gives 16 or 17, and 2 with 1 or 2 gives 12
                                        // or 13. 1 gives 20 and 3 gives 22 for either second
                                        // value. Any other pair, such as bParam1 4 or bParam2 0,
                                        // leaves sub-code 0 and the frame is still sent.
                                        switch (bParam1)
                                        {
                                            case 0:
                                                if (bParam2 == 1) work[1] = 16;
                                                if (bParam2 == 2) work[1] = 17;
                                                break;
                                            case 1:
                                                if (bParam2 == 1) work[1] = 20;
                                                if (bParam2 == 2) work[1] = 20;
                                                break;
                                            case 3:
                                                if (bParam2 == 1) work[1] = 22;
                                                if (bParam2 == 2) work[1] = 22;
                                                break;
                                            case 2:
                                                if (bParam2 == 1) work[1] = 12;
                                                if (bParam2 == 2) work[1] = 13;
                                                break;
                                        }
                                        // The counter advances even for pairs that matched no
                                        // sub-code.
                                        work[2] = unchecked((byte)(nPac++));
                                        // wParam3 is widened to int, so its high word is always
                                        // zero and its value sits in the low-word bytes at work[5]
                                        // and work[6].
                                        work[6] = proc.LoByte(proc.LoWord((int)wParam3));
                                        work[5] = proc.HiByte(proc.LoWord((int)wParam3));

                                        work[4] = proc.LoByte(proc.HiWord((int)wParam3));
                                        work[3] = proc.HiByte(proc.HiWord((int)wParam3));

                                        work[7] = (Byte)0;
                                        work[8] = (Byte)0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(108, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // Commands 108, 110, 111 and 128 share one branch, and the runtime type of
                        // oParam1 chooses the frame.
                        case 108:
                        case 110:
                        case 111:
                        case 128:
                            {
                                // A null parameter returns at once. A bool sends sub-code 24 and a
                                // string is read as a dotted address; any other type sends
                                // nothing.
                                if (oParam1 == null)
                                    return;
                                TypeCode t1 = Type.GetTypeCode(oParam1.GetType());
                                // For a bool the frame is the same for all four commands, because
                                // the command is not used in the bool path.
                                if (t1 == TypeCode.Boolean)
                                {
                                    bool boValue = (bool)oParam1;
                                    try
                                    {
                                        Byte[] work = new byte[9];
                                        work[0] = 7;
                                        work[1] = 24;
                                        work[2] = unchecked((byte)(nPac++));
                                        // true becomes 1 and false 0 in work[6]. work[3] to
                                        // work[5] stay zero.
                                        work[6] = unchecked((byte)((boValue ? 1 : 0) & 255));
                                        work[7] = 0;
                                        work[8] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(108, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                                else
                                    if (t1 == TypeCode.String)
                                    {
                                        // The string path uses group 7 and a sub-code chosen by
                                        // the command.
                                        string stAddress = (string)oParam1;
                                        try
                                        {
                                            Byte[] work = new byte[9];
                                            work[0] = 7;
                                            work[1] = 5;
                                            work[2] = unchecked((byte)(nPac++));
                                            // Command 108 keeps sub-code 5, 110 gives 6 and 111
                                            // gives 7. Command 128 matches none of these and sends
                                            // 5 as well.
                                            if (command == 108) work[1] = 5;
                                            if (command == 110) work[1] = 6;
                                            if (command == 111) work[1] = 7;

                                            string[] arAddress = stAddress.Split('.');
                                            try
                                            {
                                                if (arAddress.Length > 0) work[3] = byte.Parse(arAddress[0]);
                                                if (arAddress.Length > 1) work[4] = byte.Parse(arAddress[1]);
                                                if (arAddress.Length > 2) work[5] = byte.Parse(arAddress[2]);
                                                if (arAddress.Length > 3) work[6] = byte.Parse(arAddress[3]);
                                            }
                                            catch (ArgumentNullException)
                                            {
                                                // A null, non-numeric or out-of-range part is
                                                // reported to group 108 with code 123L and the
                                                // method returns before sending. These handlers
                                                // cover byte.Parse's three exception types.
                                                SendMsg(108, command, 123L);
                                                return;
                                            }
                                            catch (FormatException)
                                            {
                                                SendMsg(108, command, 123L);
                                                return;
                                            }
                                            catch (OverflowException)
                                            {
                                                SendMsg(108, command, 123L);
                                                return;
                                            }
                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;
                                            byte[] io_buffer;
                                            if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                            {
                                                SendMsg(108, command, 101L);
                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                            }
                            break;
                        // Group-9 request with sub-code 3 for command 105 and 4 for command 112.
                        case 105:
                        case 112:
                            {
                                try
                                {
                                    byte[] work = new byte[5];
                                    work[0] = 9;
                                    work[1] = 3;
                                    // Command 105 clears RetomReady before the frame is built. The
                                    // flag is already false while the exchange runs, and it stays
                                    // false if the exchange fails.
                                    if (command == 105)
                                    {
                                        RetomReady = false;
                                        work[1] = 3;
                                    }
                                    else
                                        if (command == 112) work[1] = 4;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(108, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Fixed 149-byte frame: header, up to 146 bytes of data from work[3], and
                        // the checksum in work[147] and work[148].
                        case 135:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {
                                    // Only a byte array passes; the cast is outside any try, so
                                    // another object type raises InvalidCastException to the
                                    // caller.
                                    byte[] data = (byte[])oParam1;
                                    byte[] work = new byte[149];
                                    work[0] = 7;
                                    work[1] = 38;
                                    work[2] = unchecked((byte)(nPac++));
                                    // The copy may reach work[147] and work[148], so only data[0]
                                    // to data[143] survive. data[144] and data[145], if present,
                                    // are overwritten by the zeroing and checksum below. Shorter
                                    // data leaves the remaining bytes zero.
                                    for (int i = 0; i < data.Length && i < 146; i++)
                                    {
                                        work[i + 3] = data[i];
                                    }
                                    // Zeroing here also clears any data bytes that the copy placed
                                    // in the checksum slots, so the checksum never covers them.
                                    work[147] = 0;
                                    work[148] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[147] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[148] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(108, command, 101L);
                                    }
                                }
                            }
                            break;
                        // Takes the path of a coefficient file as a string in oParam1. Any other
                        // type does nothing.
                        case 116:                 /// Шлем имя файла с коэффициентами
                            {
                                String stPathFileCoefRetom;
                                // Only a string parameter is used. The path is stored under key
                                // 20, the coefficients are loaded from it, and a text result is
                                // posted to group 10001.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.String)
                                {
                                    stPathFileCoefRetom = (string)oParam1;

                                    // Dispatcher.CurrentDispatcher belongs to the calling thread,
                                    // and Invoke does not return until the delegate has run. The
                                    // load therefore finishes before ReceiveMsg goes on, and an
                                    // exception thrown inside it reaches the caller.
                                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                                    { 
                                                                                                                                      
                                        // RI is copied into _RetomHF64_Parameters_ before the file
                                        // is loaded, in the same way command 4 does it.
                                        _RetomHF64_Parameters_.RI = RI;                                       
                                        // The path is stored under key 20 before the load, so it
                                        // is kept even when LoadXmlFileCoef returns false.
                                        proc.SetReesterData(20, stPathFileCoefRetom);
                                        // Success and failure both only post a text line to group
                                        // 10001. No failure code is sent back to the requesting
                                        // group.
                                        if (LoadXmlFileCoef(stPathFileCoefRetom))
                                        {

                                            SendMsg(10001, 1, string.Format("drv Загрузили коэф из файла {0}", stPathFileCoefRetom));
                                        }
                                        else
                                        {
                                            SendMsg(10001, 1, string.Format("drv !!! Не загрузили коэф из файла {0}", stPathFileCoefRetom));
                                        }
                                    }));
                                }
                            }
                            break;
                    }
                    break;
                // Group 70 sends frames with byte 0 set to 3 for switching on and off, mode, a
                // 20-byte block and numeric settings. Its cached values live in
                // _RetomHF64_Parameters_.Gen2. Failed exchanges are reported to group 171 where
                // the result is checked.
                case 70:     /// старт 
                    {                        
                        // If DriverWorkRegim(0) is false, the request is dropped with no message.
                        // Every group below begins with the same gate.
                        if (!DriverWorkRegim(0))
                        {
                            return;
                        }
                        switch (command)
                        {
                            // Commands 1 and 2 record Gen2.ParamGen.bOn as true or false before
                            // sending, so the cached flag changes even if the exchange then fails.
                            // Commands 31, 32 and 33 only choose sub-codes 7, 4 and 2.
                            case 1:
                            case 2:
                            case 31:
                            case 32:
                            case 33:
                                {
                                    try
                                    {
                                        Byte[] work = new byte[5];
                                        work[0] = 3;
                                        work[1] = 1;
                                        // Command 1 also rewrites sub-code 1, which was already
                                        // set. Command 2 changes it to 0.
                                        if (command == 1)
                                        {
                                            work[1] = 1;
                                            _RetomHF64_Parameters_.Gen2.ParamGen.bOn = true;
                                        }
                                        else
                                        if (command == 2)
                                        {
                                            work[1] = 0;
                                            _RetomHF64_Parameters_.Gen2.ParamGen.bOn = false;
                                        }
                                        else
                                        if (command == 31) work[1] = 7;
                                        else
                                        if (command == 32) work[1] = 4;
                                        else
                                        if (command == 33) work[1] = 2;

                                        work[2] = unchecked((byte)(nPac++));
                                        work[3] = 0;
                                        work[4] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(171, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                                break;
                            // Sends a 20-byte block from oParam1 in a 25-byte frame with sub-code
                            // 9.
                            case 131:
                                {
                                    // Only null is checked here. A non-array parameter fails the
                                    // cast inside the try and is dropped through the caught
                                    // InvalidCastException.
                                    if (oParam1 != null)
                                    {
                                        try
                                        {
                                            // The 20 bytes from work[3] to work[22] hold the data.
                                            // An array of 21 or 22 bytes spills into the checksum
                                            // slots, which are then overwritten. A longer array
                                            // makes Array.Copy throw ArgumentException, which this
                                            // catch does not handle.
                                            byte[] data = (byte[])oParam1;
                                            Byte[] work = new byte[25];
                                            work[0] = 3;
                                            work[1] = 9;
                                            work[2] = unchecked((byte)(nPac++));
                                            // Data shorter than 20 bytes leaves the rest of the
                                            // block zero.
                                            Array.Copy(data, 0, work, 3, data.Length);
                                            work[23] = 0;
                                            work[24] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[23] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[24] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;
                                            byte[] io_buffer;
                                            // bOn is set only after a successful exchange.
                                            // Commands 1 and 2 set their flag before sending.
                                            if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                            {
                                                SendMsg(171, command, 101L);
                                            }
                                            else
                                                _RetomHF64_Parameters_.Gen2.ParamGen.bOn = true;
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                                break;
                            // Mode request: the byte is cached in Gen2.ParamGen.bRegim and sent in
                            // work[6], with work[3] to work[5] zero.
                            case 30:            // установка регима
                                {
                                    // Only a boxed byte is accepted. An int such as 3 has a
                                    // different TypeCode and sends nothing.
                                    if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                                    {
                                        try
                                        {
                                            byte bRegister = (byte)oParam1;

                                            Byte[] work = new byte[9];

                                            work[0] = 3;
                                            work[1] = 6;
                                            if (command == 30)
                                            {
                                                work[1] = 6;
                                                // The cache is updated before the exchange, so it
                                                // holds the requested mode even if sending fails.
                                                _RetomHF64_Parameters_.Gen2.ParamGen.bRegim = bRegister;
                                            }

                                            work[2] = unchecked((byte)(nPac++));
                                            
                                            work[6] = unchecked((byte)(bRegister & 255));
                                            work[5] = 0;

                                            work[4] = 0;
                                            work[3] = 0;
                                            
                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;
                                            byte[] io_buffer;
                                            if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                            {
                                                SendMsg(171, command, 101L);
                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                                break;
                            // oParam1 must be a boxed double. The raw request is stored in
                            // Gen2.ParamGen before any correction. When mediator.boCorrectData is
                            // set, the matching Gen2 correction then adjusts the value that is
                            // sent. Command 22 uses sub-code 3, and commands 24 and 34 use
                            // sub-code 5.
                            case 22:     // шлем параметры генератора
                            case 24:  // шлем параметры генератора
                            case 34:  // шлем параметры генератора

                                {
                                    // An int or float argument has a different TypeCode and is
                                    // dropped, so callers must pass a double such as 50.0 rather
                                    // than 50.
                                    if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Double)
                                    {
                                        try
                                        {
                                            Byte[] work;
                                            double dVal;
                                            uint uiVal;
                                            dVal = (double)oParam1;
                                            work = new byte[9];

                                            work[0] = 3;
                                            work[1] = 5;      
                                            if (command == 22) work[1] = 3;      
                                            else
                                            if (command == 24 || command == 34) work[1] = 5;   

                                            uiVal = 0;
                                            // Command 24 is the AC value, 34 the DC value, and the
                                            // final else, reached only by 22, is a frequency.
                                            if (command == 24)
                                            {
                                                // The uncorrected request is cached, so reading
                                                // dVoltage_AC back gives the caller's number and not
                                                // the corrected one.
                                                _RetomHF64_Parameters_.Gen2.ParamGen.dVoltage_AC = dVal;
                                                // The correction receives dVal by ref and changes
                                                // the value that goes on to scaling. With
                                                // boCorrectData false the raw request is scaled
                                                // directly.
                                                if (mediator.boCorrectData)
                                                    _RetomHF64_Parameters_.Gen2.CorrectU_AC(ref dVal);

                                                // A negative request, or a correction that produces
                                                // a negative value, is clamped to 0 before scaling.
                                                dVal = (dVal < (double)0.0 ? (double)0.0 : dVal);

                                                // Worked AC value: 120 gives 120 * 1.27 / 120 / 1.02
                                                // ≈ 1.2451, and 1.2451 * 65535 / 10 truncates to
                                                // 8159. 60 gives about 4079.
                                                dVal = ((dVal * 1.27) / 120) / 1.02;  // умножаим на три масштабный коэфф под уровень  
                                                // The cast to uint truncates toward zero, so
                                                // fractions are dropped rather than rounded.
                                                uiVal = (uint)((dVal * 65535) / 10);
                                            }
                                            else
                                                if (command == 34)
                                                {
                                                    // The DC request is cached in dVoltage_DC before
                                                    // correction, just as the AC request is.
                                                    _RetomHF64_Parameters_.Gen2.ParamGen.dVoltage_DC = dVal;
                                                    if (mediator.boCorrectData)
                                                        _RetomHF64_Parameters_.Gen2.CorrectU_DC(ref dVal);

                                                    // Worked DC value: 250 gives 250 * 1.18 / 250 / 1.23
                                                    // ≈ 0.9593, and 0.9593 * 65535 / 10 truncates to
                                                    // 6287. Here the clamp comes after scaling, which
                                                    // gives the same result because the scale factors
                                                    // are positive.
                                                    dVal = dVal * 1.18 / 250 / 1.23;
                                                    dVal = (dVal < (double)0.0 ? (double)0.0 : dVal);

                                                    uiVal = (uint)((dVal * 65535) / 10);
                                                }
                                                else
                                                {
                                                    // Only command 22 reaches this branch. It caches
                                                    // dFreq and applies CorrectF when corrections are
                                                    // on.
                                                    _RetomHF64_Parameters_.Gen2.ParamGen.dFreq = dVal;
                                                    if (mediator.boCorrectData)
                                                        _RetomHF64_Parameters_.Gen2.CorrectF(ref dVal);

                                                    dVal = (dVal < (double)0.0 ? (double)0.0 : dVal);
                                                    // Worked frequency: 1000 gives 1000 * 429.4967295 =
                                                    // 429496.7295, truncated to 429496. 50 gives 21474.
                                                    uiVal = (uint)(dVal * 429.4967295);

                                                }

                                            // The cap keeps uiVal at or below 16777215, so the top
                                            // byte of the 32-bit value is always zero. A frequency
                                            // of 50000 gives 21474836 and is cut to 16777215. The
                                            // cap applies to the voltages as well.
                                            if (uiVal > 16777215) uiVal = 16777215;

                                            work[2] = unchecked((byte)(nPac++));

                                            work[6] = proc.LoByte(proc.LoWord((int)uiVal));
                                            work[5] = proc.HiByte(proc.LoWord((int)uiVal));

                                            work[4] = proc.LoByte(proc.HiWord((int)uiVal));
                                            work[3] = proc.HiByte(proc.HiWord((int)uiVal));

                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            byte[] io_buffer;
                                            // The result of this exchange is not checked, so a
                                            // failed send of these settings produces no message.
                                            SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    break;
                // Group 10 sends frames with byte 0 set to 2 and caches values in
                // _RetomHF64_Parameters_.Gen1. Checked failures are reported to group 111.
                case 10:       // установка параметров синтезатора
                    {
                        // Same DriverWorkRegim(0) gate as group 70: a false result drops the
                        // request silently.
                        if (!DriverWorkRegim(0))
                            return;
                        switch (command)
                        {
                            // 17-byte frame with sub-code 13. The data from oParam1 starts at
                            // work[3], leaving 12 bytes before the checksum at work[15]. 13 or 14
                            // bytes still fit in the array, but the extra ones are overwritten by
                            // the checksum. A longer array makes Array.Copy throw
                            // ArgumentException, which is not caught.
                            case 91:
                                {
                                    if (oParam1 != null)
                                    {
                                        try
                                        {
                                            byte[] data = (byte[])oParam1;
                                            Byte[] work = new byte[17];
                                            work[0] = 2;
                                            work[1] = 13;
                                            work[2] = unchecked((byte)(nPac++));
                                            // Data shorter than 12 bytes leaves the remaining
                                            // bytes zero.
                                            Array.Copy(data, 0, work, 3, data.Length);
                                            work[15] = 0;
                                            work[16] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[15] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[16] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;
                                            byte[] io_buffer;
                                            if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                                SendMsg(111, command, 101L);
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                                break;
                            // Same 20-byte block layout as command 131 in group 70, here with byte
                            // 0 set to 2 and sub-code 9. No bOn flag is changed.
                            case 131:
                                {
                                    if (oParam1 != null)
                                    {
                                        try
                                        {
                                            byte[] data = (byte[])oParam1;
                                            Byte[] work = new byte[25];
                                            work[0] = 2;
                                            work[1] = 9;
                                            work[2] = unchecked((byte)(nPac++));
                                            Array.Copy(data, 0, work, 3, data.Length);
                                            work[23] = 0;
                                            work[24] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[23] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[24] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;
                                            byte[] io_buffer;
                                            if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                                SendMsg(111, command, 101L);
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                                break;
                            // Sub-codes are 1 for command 1, 0 for 2, 7 for 31 and 14 for 92. Only
                            // commands 1 and 2 touch Gen1.ParamGen.bOn, and they do so before the
                            // exchange.
                            case 1:
                            case 2:
                            case 31:
                            case 92:
                                {
                                    try
                                    {
                                        Byte[] work = new byte[5];
                                        work[0] = 2;
                                        work[1] = 1;

                                        // Command 1 writes sub-code 1 again, which it already
                                        // holds. The other three commands replace it.
                                        if (command == 1)
                                        {
                                            work[1] = 1;
                                            _RetomHF64_Parameters_.Gen1.ParamGen.bOn = true;
                                        }
                                        else
                                        if (command == 2)
                                        {
                                            work[1] = 0;
                                            _RetomHF64_Parameters_.Gen1.ParamGen.bOn = false;
                                        }
                                        else
                                        if (command == 31)            /* По сути иницилизация синтезатоа */
                                            work[1] = 7;
                                        else
                                        if (command == 92)
                                            work[1] = 14;

                                        work[2] = unchecked((byte)(nPac++));
                                        work[3] = 0;
                                        work[4] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        // запуск передачи
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                            SendMsg(111, command, 101L);
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                                break;
                            // Each command caches the byte in its own Gen1.ParamGen field: bRout,
                            // bRegim, bManipul or bManipul_Sinchro. It also picks sub-code 2, 6, 8
                            // or 10, and the byte always goes in work[6].
                            case 29:
                            case 30:
                            case 88:
                            case 113:
                                {
                                    // ловим параметр для режима
                                    if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                                    {
                                        try
                                        {
                                            // A boxed byte is required; any other type sends
                                            // nothing and caches nothing.
                                            byte bMode = (byte)oParam1;
                                            Byte[] work = new byte[9];

                                            work[0] = 2;
                                            work[1] = 6;
                                        
                                            // The cache is written before the exchange, so it
                                            // holds the requested value even when the send fails.
                                            if (command == 29)
                                            {
                                                _RetomHF64_Parameters_.Gen1.ParamGen.bRout = bMode;
                                                work[1] = 2;
                                            }
                                            else
                                            if (command == 30)
                                            {
                                                _RetomHF64_Parameters_.Gen1.ParamGen.bRegim = bMode;
                                                work[1] = 6;
                                            }
                                            else
                                            if (command == 88)
                                            {
                                                _RetomHF64_Parameters_.Gen1.ParamGen.bManipul = bMode;
                                                work[1] = 8;
                                            }
                                            else
                                            if (command == 113)
                                            {
                                                _RetomHF64_Parameters_.Gen1.ParamGen.bManipul_Sinchro = bMode;
                                                work[1] = 10;
                                            }

                                            work[2] = unchecked((byte)(nPac++));

                                            // work[3] to work[5] stay zero, so the device receives
                                            // the mode as the low byte of a 32-bit value.
                                            work[6] = unchecked((byte)(bMode & 255));
                                            work[5] = 0;

                                            work[4] = 0;
                                            work[3] = 0;

                                            work[7] = 0;
                                            work[8] = 0;

                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;

                                            byte[] io_buffer;
                                            if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                            {
                                                SendMsg(111, command, 101L);
                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }

                                    }
                                }
                                break;
                            // Command 24 sets the voltage, and commands 22 and 23 set the two
                            // frequencies. The raw request is cached in Gen1.ParamGen before any
                            // correction, and command 24 also sets boSetU.
                            case 22:     // шлем параметры генератора
                            case 23:     // шлем параметры генератора
                            case 24:  // шлем параметры генератора
                                {
                                    if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Double)
                                    {
                                        try
                                        {
                                            double dVal = (double)oParam1;

                                            Byte[] work = new byte[9];

                                            work[0] = 2;
                                            work[1] = 5;      

                                            // Sub-codes are 5 for the voltage, 3 for the first
                                            // frequency and 4 for the second.
                                            if (command == 24)
                                            {
                                                // dVoltage and boSetU are set before the correction,
                                                // so they stay set even if the value sent ends up as
                                                // 0.
                                                _RetomHF64_Parameters_.Gen1.ParamGen.dVoltage = dVal;
                                                _RetomHF64_Parameters_.Gen1.ParamGen.boSetU = true;
                                                if (mediator.boCorrectData)
                                                {
                                                    // With corrections on, the voltage is corrected only
                                                    // when dFreq1 has a value and RI is not null;
                                                    // otherwise the value sent is 0. A frequency set
                                                    // earlier by command 22 is therefore needed for a
                                                    // non-zero corrected voltage. CorrectU takes
                                                    // RI.Number, the first frequency and RI itself.
                                                    if (_RetomHF64_Parameters_.Gen1.ParamGen.dFreq1 != null && RI != null) _RetomHF64_Parameters_.Gen1.CorrectU(ref dVal, RI.Number, (double)_RetomHF64_Parameters_.Gen1.ParamGen.dFreq1.Value, RI);
                                                    else
                                                        dVal = 0;
                                                }

                                                dVal = (dVal < (double)0.0 ? (double)0.0 : dVal);
                                                work[1] = 5;
                                            }
                                            else
                                            if (command == 22)
                                            {
                                                // The first frequency is cached in dFreq1 before its
                                                // own correction. This is the same field that the
                                                // voltage correction above reads.
                                                _RetomHF64_Parameters_.Gen1.ParamGen.dFreq1 = dVal;
                                                if (mediator.boCorrectData)
                                                    _RetomHF64_Parameters_.Gen1.CorrectF1(ref dVal);

                                                dVal = (dVal < (double)0.0 ? (double)0.0 : dVal);
                                                work[1] = 3;
                                            }
                                            else
                                            if (command == 23)
                                            {
                                                _RetomHF64_Parameters_.Gen1.ParamGen.dFreq2 = dVal;
                                                if (mediator.boCorrectData)
                                                    _RetomHF64_Parameters_.Gen1.CorrectF2(ref dVal);

                                                dVal = (dVal < (double)0.0 ? (double)0.0 : dVal);
                                                work[1] = 4;
                                            }

                                            // Unlike group 70, this group applies no 16777215 cap.
                                            uint uiVal = 0;
                                            if (command == 24)
                                            {
                                                // The voltage is cast through ushort: 10 gives
                                                // exactly 65535, 5 gives 32767, and 0 gives 0.
                                                // Frequencies use the same factor as group 70, so
                                                // 1000 again gives 429496.
                                                uiVal = (ushort)((dVal * 65535) / 10);
                                            }
                                            else
                                                uiVal = (uint)(dVal * 429.4967295);

                                            work[2] = unchecked((byte)(nPac++));

                                            work[6] = proc.LoByte(proc.LoWord((int)uiVal));
                                            work[5] = proc.HiByte(proc.LoWord((int)uiVal));

                                            work[4] = proc.LoByte(proc.HiWord((int)uiVal));
                                            work[3] = proc.HiByte(proc.HiWord((int)uiVal));



                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            byte[] io_buffer;
                                            // As in group 70, the result of this exchange is not
                                            // checked.
                                            SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    break;
                // Group 60 builds frames with byte 0 set to 8 for commands 115, 901, 902, 113 and
                // 114, and with byte 0 set to 2 for commands 22 to 24.
                case 60: 
                    if(!DriverWorkRegim(0))
                        return;
                    switch (command)
                    {
                        // Bare requests with sub-codes 0, 1 and 4 for commands 115, 901 and 902.
                        case 115:
                        case 901:
                        case 902:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];

                                    work[0] = 8;
                                    work[1] = 1;
                                    if (command == 115) work[1] = 0;
                                    else
                                        if (command == 901) work[1] = 1;
                                        else
                                            if (command == 902) work[1] = 4;

                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    _sdWork.dataSend = work;
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        // Failed exchanges here are reported to group 160 with
                                        // code 101L.
                                        SendMsg(160, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Commands 113 and 114 send one simulation setting with sub-code 2 or 3.
                        case 113:      // шлем параметры симуляции
                        case 114:
                            {
                                // oParam1 must be an MSec_Param. The cast throws
                                // InvalidCastException for any other object, which is caught, and
                                // nothing is sent.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                {
                                    try
                                    {
                                        // Only bNumKontakt, bSost and bType are read from the
                                        // object.
                                        MSec_Param SimulParam = (MSec_Param)oParam1;
                                        byte[] work = new byte[9];
                                        work[0] = 8;
                                        work[1] = 2;
                                        if (command == 113) work[1] = 2;
                                        else
                                            if (command == 114) work[1] = 3;

                                        work[2] = unchecked((byte)(nPac++));

                                        // work[3] always carries bNumKontakt. work[4] repeats it
                                        // only for state 0, and work[5] is 1 only for state 3. Any
                                        // other bSost, including 2, leaves both at zero.
                                        work[3] = unchecked((byte)(SimulParam.bNumKontakt & 255));	/* Номер контакта */
                                        work[4] = 0; //Состояние контакта    
                                        work[5] = 0; 
                                        // For example, contact 4 with state 0 sends 4, 4, 0 in
                                        // work[3] to work[5], and state 3 sends 4, 0, 1.
                                        switch (SimulParam.bSost)
                                        {
                                            case 0: //(контакта замкнуть)       
                                                work[4] = unchecked((byte)(SimulParam.bNumKontakt & 255));	/* Номер контакта */
                                                work[5] = 0; 
                                                break;
                                            case 1:  //(контакта разомкнуть)     
                                                work[4] = 0;
                                                work[5] = 0; 
                                                break;
                                            case 3: //(кондуктора замкнуть)      
                                                work[4] = 0;
                                                work[5] = 1;
                                                break;
                                        }
                                        work[6] = 0;              //Тип неисправности  

                                        // bType values 0 to 5 are copied into work[6] unchanged,
                                        // and any other value sends 0.
                                        switch (SimulParam.bType)           //Тип неисправности        
                                        {
                                            case 0: //Нормальное состояние                                        
                                                work[6] = 0;
                                                break;
                                            case 1: //Нулевой провод                               
                                                work[6] = 1;
                                                break;
                                            case 2: //Слабый контакт                             
                                                work[6] = 2;
                                                break;
                                            case 3: //Блокировка  
                                                work[6] = 3;
                                                break;
                                            case 4: //КЗ на землю в точке С                     
                                                work[6] = 4;
                                                break;
                                            case 5: //Обрыв нулевого провода                     
                                                work[6] = 5;
                                                break;

                                        }
                                        work[7] = 0;
                                        work[8] = 0;                                                                
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        // запуск передачи
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            // Failures in this branch go to group 111, while
                                            // commands 115, 901 and 902 of the same group report
                                            // to group 160.
                                            SendMsg(111, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // Same sub-codes and conversion as commands 22 to 24 of group 10, but
                        // nothing is cached and no correction is applied.
                        case 22:     // шлем параметры генератора
                        case 23:     // шлем параметры генератора
                        case 24:  // шлем параметры генератора
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Double)
                                {
                                    try
                                    {
                                        double dVal = (double)oParam1;
                                        // The clamp runs before scaling, so -3 is sent as 0.
                                        dVal = (dVal < (double)0.0 ? (double)0.0 : dVal);
                                        Byte[] work = new byte[9];

                                        work[0] = 2;
                                        work[1] = 5;
                                        if (command == 24) work[1] = 5;
                                        else
                                            if (command == 22) work[1] = 3;
                                            else
                                                if (command == 23) work[1] = 4;

                                        // The voltage goes through ushort (10 gives 65535) and a
                                        // frequency through the 429.4967295 factor (1000 gives
                                        // 429496). No cap is applied.
                                        uint uiVal = 0;
                                        if (command == 24)
                                            uiVal = (ushort)((dVal * 65535) / 10);
                                        else
                                            uiVal = (uint)(dVal * 429.4967295);

                                        work[2] = unchecked((byte)(nPac++));

                                        work[6] = proc.LoByte(proc.LoWord((int)uiVal));
                                        work[5] = proc.HiByte(proc.LoWord((int)uiVal));

                                        work[4] = proc.LoByte(proc.HiWord((int)uiVal));
                                        work[3] = proc.HiByte(proc.HiWord((int)uiVal));

                                        work[7] = 0;
                                        work[8] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        byte[] io_buffer;
                                        // The result is not checked, so these settings are not
                                        // reported on failure.
                                        SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                    }
                    break;
                // Group 20 sends frames with byte 0 set to 4 and caches values in
                // _RetomHF64_Parameters_.ADC1. Checked failures are reported to group 121.
                case 20:      /* Установить АЦП  */
                    if (!DriverWorkRegim(0))
                        return;
                    switch (command)
                    {
                        // Command 134 builds a 27-byte frame with sub-code 38 and room for 22 data
                        // bytes. Command 131 builds a 49-byte frame with sub-code 15 and room for
                        // 44.
                        case 134:
                        case 131:
                            {
                                if (oParam1 != null)
                                {
                                    try
                                    {
                                        byte[] data = (byte[])oParam1;
                                        // The checksum slots are at iLength - 2 and iLength - 1,
                                        // which is 25 and 26 for command 134 and 47 and 48 for
                                        // command 131.
                                        int iLength = (command == 134 ? 27 : 49);
                                        Byte[] work = new byte[iLength];
                                        work[0] = 4;
                                        work[1] = (byte)(command == 134 ? 38 : 15);
                                        work[2] = unchecked((byte)(nPac++));
                                        // An array longer than the frame minus the three header
                                        // bytes makes Array.Copy throw ArgumentException, which is
                                        // not caught. Bytes that reach the two checksum slots are
                                        // overwritten.
                                        Array.Copy(data, 0, work, 3, data.Length);
                                        work[iLength - 2] = 0;
                                        work[iLength - 1] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[iLength - 2] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[iLength - 1] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        // bOn is set to true before the exchange, whatever its
                                        // result.
                                        _RetomHF64_Parameters_.ADC1.ParamADC.bOn = true;
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(121, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // A boxed uint adds its value as a four-byte payload, while null sends the
                        // bare five-byte request. Both use sub-code 3. A non-null value of any
                        // other type sends nothing.
                        case 48:
                            {
                                try
                                {
                                    if (oParam1 != null)
                                    {
                                        // The type test is inside the outer try, so an int value
                                        // falls through to nothing rather than being cast.
                                        if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.UInt32)
                                        {
                                            // This inner catch takes every exception. A failure
                                            // thrown by the exchange is swallowed and no message
                                            // is sent, unlike the null path below.
                                            try
                                            {
                                                uint uiLen = (uint)oParam1;


                                                Byte[] work = new byte[9];
                                                //работа по типу Archinet

                                                work[0] = 4;
                                                work[1] = 3;
                                                work[2] = unchecked((byte)(nPac++));

                                                work[6] = proc.LoByte(proc.LoWord((int)uiLen));
                                                work[5] = proc.HiByte(proc.LoWord((int)uiLen));

                                                work[4] = proc.LoByte(proc.HiWord((int)uiLen));
                                                work[3] = proc.HiByte(proc.HiWord((int)uiLen));

                                                work[7] = 0;
                                                work[8] = 0;
                                                ushort adwCrc = proc.GetChecksum(work);
                                                work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                                work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                                _sdWork.dataSend = work;
                                                byte[] io_buffer;
                                                if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                                {
                                                    SendMsg(121, command, 101L);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The bare request has no payload, and its failure is
                                        // reported to group 121 in the same way.
                                        Byte[] work = new byte[5];
                                        //работа по типу Archinet

                                        work[0] = 4;
                                        work[1] = 3;
                                        work[2] = unchecked((byte)(nPac++));

                                        work[3] = 0;
                                        work[4] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(121, command, 101L);
                                        }
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Sub-codes by command: 55 gives 0, 1 gives 5, 2 gives 6, 901 gives 9, 902
                        // gives 16, 49 gives 1, 51 gives 10, 52 gives 11, 60 gives 21 and 61 gives
                        // 20. Every listed command has a case below, so the initial 6 is always
                        // replaced.
                        case 1:
                        case 2:
                        case 49:
                        case 51:
                        case 52:
                        case 55:
                        case 60:
                        case 61:
                        case 901:
                        case 902:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 4;
                                    work[1] = 6;
                                    // Commands 1 and 2 set ADC1.ParamADC.bOn before sending, so
                                    // the cached flag changes even when the exchange fails.
                                    switch (command)
                                    {
                                        case 55:
                                            work[1] = 0;
                                            break;
                                        case 1:
                                            _RetomHF64_Parameters_.ADC1.ParamADC.bOn = true;
                                            work[1] = 5;
                                            break;
                                        case 2:
                                            _RetomHF64_Parameters_.ADC1.ParamADC.bOn = false;
                                            work[1] = 6;
                                            break;
                                        case 901:
                                            work[1] = 9;
                                            break;
                                        case 902:
                                            work[1] = 16;
                                            break;
                                        case 49:
                                            work[1] = 1;
                                            // The log line is posted through the calling thread's
                                            // dispatcher. Invoke returns only after SendMsg has
                                            // run, so the log comes before the request is sent.
                                            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                            {
                                                SendMsg(10001, 1, "COM_ADC_GET_ARRAY запрос данных с оссцил ");
                                            }));
                                            break;
                                        case 51:
                                            work[1] = 10;
                                            break;
                                        case 52:
                                            work[1] = 11;
                                            break;
                                        case 60:
                                            work[1] = 21;
                                            break;
                                        case 61:
                                            work[1] = 20;
                                            break;
                                    }
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(121, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Each command sends the byte from oParam1 in work[6] with its own
                        // sub-code. Commands 86 and 87 only send, while the others also cache the
                        // byte in an ADC1.ParamADC field.
                        case 15:
                        case 21:
                        case 53:
                        case 54:
                        case 59:
                        case 67:
                        case 86:
                        case 87:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                                {
                                    try
                                    {
                                        byte bParam1 = (byte)oParam1;
                                        Byte[] work = new byte[9];

                                        work[0] = 4;
                                        work[1] = 4;
                                        // Sub-codes by command: 21 gives 7, 15 gives 4, 53 gives
                                        // 12, 54 gives 13, 59 gives 18, 67 gives 23, 86 gives 33
                                        // and 87 gives 35.
                                        switch (command)
                                        {
                                            case 21:
                                                work[1] = 7;
                                                _RetomHF64_Parameters_.ADC1.ParamADC.bRin = bParam1;
                                                break;
                                            // Command 15 stores bPredel exactly as given, but
                                            // bPredel_Tek takes 2 when the byte is 0. A request of
                                            // 0 thus leaves bPredel at 0 and bPredel_Tek at 2,
                                            // while 1 sets both to 1.
                                            case 15:
                                                work[1] = 4;
                                                // The old name is read before bPredel changes, so
                                                // the log can show the value before and after.
                                                string stPredel_Old = _RetomHF64_Parameters_.ADC1.ParamADC.GetNamePredel();
                                                _RetomHF64_Parameters_.ADC1.ParamADC.bPredel = bParam1;
                                                if (bParam1 != 0)
                                                    _RetomHF64_Parameters_.ADC1.ParamADC.bPredel_Tek = bParam1;
                                                else
                                                    _RetomHF64_Parameters_.ADC1.ParamADC.bPredel_Tek = (byte)2;
                                                // The log is written only when bDEB_ADC1 equals 1.
                                                // It runs through Invoke before the frame is
                                                // finished and sent.
                                                if (_RetomHF64_Parameters_.bDEB_ADC1 == 1)
                                                {
                                                    string stPredel = _RetomHF64_Parameters_.ADC1.ParamADC.GetNamePredel();
                                                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                                    {
                                                        SendMsg(10001, 1, string.Format("АЦП1 был {0} установливаем предел {1}", stPredel_Old, stPredel));
                                                    }));
                                                }
                                                break;
                                            case 53:
                                                work[1] = 12;
                                                _RetomHF64_Parameters_.ADC1.ParamADC.bDiv_Oscil = bParam1;
                                                break;
                                            case 54:
                                                work[1] = 13;
                                                _RetomHF64_Parameters_.ADC1.ParamADC.bDiv_Calc_Freq = bParam1;
                                                break;
                                            case 59:
                                                work[1] = 18;
                                                _RetomHF64_Parameters_.ADC1.ParamADC.bDiv_Calc_RMS = bParam1;
                                                break;
                                            case 67:
                                                work[1] = 23;
                                                _RetomHF64_Parameters_.ADC1.ParamADC.bRegim_Measure = bParam1;
                                                break;
                                            // Commands 86 and 87 send the byte without caching it
                                            // anywhere.
                                            case 86:
                                                work[1] = 33;
                                                break;
                                            case 87:
                                                work[1] = 35;
                                                break;
                                        }
                                        work[2] = unchecked((byte)(nPac++));

                                        // The byte is the low byte of a 32-bit value; work[3] to
                                        // work[5] stay zero.
                                        work[6] = unchecked((byte)(bParam1 & 255));
                                        work[5] = 0;

                                        work[4] = 0;
                                        work[3] = 0;

                                        work[7] = 0;
                                        work[8] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(121, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // The uint from oParam1 is sent in work[3] to work[6], high word first.
                        // Command 56 uses sub-code 17, 63 uses 22 and 903 uses 2.
                        case 56:
                        case 63:
                        case 903:
                            {
                                // Only a boxed uint passes; an int of the same value sends
                                // nothing.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.UInt32)
                                {
                                    try
                                    {
                                        uint uiLen = (uint)oParam1;

                                        Byte[] work = new byte[9];
                                        //работа по типу Archinet

                                        work[0] = 4;
                                        work[1] = 2;

                                        // Only command 56 updates cached values. Commands 63 and
                                        // 903 only pick their sub-code.
                                        switch (command)
                                        {
                                            case 56:
                                                work[1] = 17;
                                                // Command 56 derives two values from uiLen:
                                                // dTimeIzmer is uiLen * 20, and
                                                // Constants.DIV_RMS_ADC1 is uiLen * (50000000 /
                                                // bDiv_Calc_RMS) / 50. With uiLen 1000 and
                                                // bDiv_Calc_RMS 10 these are 20000 and 100000000.
                                                // bDiv_Calc_RMS must already hold a value, such as
                                                // one set by command 59; otherwise .Value throws
                                                // InvalidOperationException, which this catch does
                                                // not handle.
                                                _RetomHF64_Parameters_.ADC1.ParamADC.dTimeIzmer = (double)(uiLen * 20u);
                                                /* При изменении0  количества данных автоматически расчитываем коэффициент */
                                                proc_func_const.Constants.DIV_RMS_ADC1 = uiLen * (50000000.0 / _RetomHF64_Parameters_.ADC1.ParamADC.bDiv_Calc_RMS.Value) / 50.0;
                                                break;
                                            case 63:
                                                work[1] = 22;
                                                break;
                                            case 903:
                                                work[1] = 2;
                                                break;
                                        }

                                        work[2] = unchecked((byte)(nPac++));

                                        work[6] = proc.LoByte(proc.LoWord((int)uiLen));
                                        work[5] = proc.HiByte(proc.LoWord((int)uiLen));

                                        work[4] = proc.LoByte(proc.HiWord((int)uiLen));
                                        work[3] = proc.HiByte(proc.HiWord((int)uiLen));

                                        work[7] = 0;
                                        work[8] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;

                                        // For command 903, a log line is posted first and then
                                        // NewArrData is called before the request goes out.
                                        if (command == 903)
                                        {
                                            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                            {
                                                SendMsg(10001, 1, string.Format("пре NewArrData {1}/{2} {0}", DateTime.Now, uiLen, 1456));
                                            }));
                                            // The argument uses integer division plus one: 3000
                                            // gives 2 + 1 = 3, an exact 2912 also gives 3, and 0
                                            // gives 1. There is always one more than the number of
                                            // whole 1456-value blocks.
                                            NewArrData((int)(uiLen / 1456) + 1);
                                        }
                                        byte[] io_buffer;
                                        // The result is kept in i1 so the frame and reply can be
                                        // released before the failure check.
                                        int i1 = SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                        work = null;
                                        io_buffer = null;
                                        // A full blocking collection runs: collect, wait for
                                        // finalizers, then collect again to reclaim objects
                                        // released by those finalizers. The failure report follows
                                        // it, using i1.
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();
                                        GC.Collect();
                                        if (i1 <= 0)
                                        {
                                            SendMsg(121, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // Bare request with sub-code 8. Its result is not checked.
                        case 45:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 4;
                                    work[1] = 8;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Bare request with sub-code 25, also unchecked.
                        case 27:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 4;
                                    work[1] = 25;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                    }
                    break;
                // Group 80 sends frames with byte 0 set to 5 and caches values in
                // _RetomHF64_Parameters_.ADC2. Checked failures are reported to group 180.
                case 80:      /* Установить АЦП */
                    if (!DriverWorkRegim(0))
                        return;
                    switch (command)
                    {
                        // Uses the same 20-byte block layout as the other command-131 branches,
                        // with sub-code 6. Data over 22 bytes makes Array.Copy throw
                        // ArgumentException, which is not caught.
                        case 131:
                            {
                                if (oParam1 != null)
                                {
                                    try
                                    {
                                        byte[] data = (byte[])oParam1;
                                        Byte[] work = new byte[25];
                                        work[0] = 5;
                                        work[1] = 6;
                                        work[2] = unchecked((byte)(nPac++));
                                        Array.Copy(data, 0, work, 3, data.Length);
                                        work[23] = 0;
                                        work[24] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[23] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[24] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;
                                        byte[] io_buffer;
                                        if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                        {
                                            SendMsg(180, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // Sub-codes: 901 gives 9, 902 gives 16, 55 gives 0, 48 gives 3, 82 gives
                        // 4, 49 gives 1, 60 gives 21, 61 gives 20 and 62 gives 22. The result is
                        // not checked.
                        case 48:
                        case 49:
                        case 55:
                        case 60:
                        case 61:
                        case 62:
                        case 82:
                        case 901:
                        case 902:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 5;
                                    work[1] = 16;
                                    // Commands 48 and 82 also set ADC2.Regim to 0 or 1 before
                                    // sending.
                                    switch (command)
                                    {
                                        case 901:
                                            work[1] = 9;
                                            break;
                                        case 902:
                                            work[1] = 16;
                                            break;
                                        case 55:
                                            work[1] = 0;
                                            break;
                                        case 48:
                                            _RetomHF64_Parameters_.ADC2.Regim = 0;
                                            work[1] = 3;
                                            break;
                                        case 82:
                                            _RetomHF64_Parameters_.ADC2.Regim = 1;
                                            work[1] = 4;
                                            break;
                                        case 49:
                                            work[1] = 1;
                                            break;
                                        case 60:
                                            work[1] = 21;
                                            break;
                                        case 61:
                                            work[1] = 20;
                                            break;
                                        case 62:
                                            work[1] = 22;
                                            break;
                                    }
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Needs three boxed bytes. If any parameter is null or is not a byte,
                        // nothing is cached or sent.
                        case 1:
                            {
                                // The first byte is cached as bPribor. The second is cached as
                                // bPredel, and also as bPredel_Tek with 0 replaced by 2. The third
                                // is cached as bPribor_AC_DC. Only the first two go into the
                                // frame, in work[6] and work[5].
                                if (oParam1 != null && oParam2 != null && oParam3 != null)
                                {
                                    TypeCode t1 = Type.GetTypeCode(oParam1.GetType());
                                    TypeCode t2 = Type.GetTypeCode(oParam2.GetType());
                                    TypeCode t3 = Type.GetTypeCode(oParam3.GetType());
                                    if (t1 == TypeCode.Byte && t2 == TypeCode.Byte && t3 == TypeCode.Byte)
                                    {
                                        try
                                        {
                                            byte bParam1 = (byte)oParam1;  // 0 - Ю4314, 1 - Ш4300,2 - М4303                                        
                                            // The old limit name is read before any field changes,
                                            // so the debug log can show the value before and
                                            // after.
                                            string stPredel_Old = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePredel();
                                           
                                            _RetomHF64_Parameters_.ADC2.ParamADC.bPribor = bParam1;

                                            byte bParam2 = (byte)oParam2; //Предел может быть 300,3000,30000
                                            _RetomHF64_Parameters_.ADC2.ParamADC.bPredel = bParam2;
                                            
                                            // Requests of 1 and 0 give bPredel_Tek values of 1 and
                                            // 2, while bPredel keeps the raw 1 or 0.
                                            if (bParam2 != 0)
                                                _RetomHF64_Parameters_.ADC2.ParamADC.bPredel_Tek = bParam2;
                                            else
                                                _RetomHF64_Parameters_.ADC2.ParamADC.bPredel_Tek = (byte)2;

                                            // The third byte is cached only and is never placed in
                                            // the frame.
                                            byte bParam3 = (byte)oParam3;
                                            _RetomHF64_Parameters_.ADC2.ParamADC.bPribor_AC_DC = bParam3;

                                            Byte[] work = new byte[9];
                                            //работа по типу Archinet

                                            work[0] = 5;
                                            work[1] = 5;
                                            work[2] = unchecked((byte)(nPac++));

                                            // For example, bytes 1, 2 and 0 send work[5] 2 and
                                            // work[6] 1, with work[3] and work[4] zero.
                                            work[6] = unchecked((byte)(bParam1 & 255));
                                            work[5] = unchecked((byte)(bParam2 & 255));

                                            work[4] = 0;
                                            work[3] = 0;

                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;
                                            byte[] io_buffer;
                                            if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                            {
                                                SendMsg(180, command, 101L);
                                            }

                                            // The debug log runs after the exchange and after any
                                            // failure report, only when bDEB_ADC2 equals 1.
                                            if (_RetomHF64_Parameters_.bDEB_ADC2 == 1)
                                            {
                                                string stPredel = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePredel();
                                                string stPibor = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePribor();
                                                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                                {
                                                    SendMsg(10001, 1, string.Format("АЦП2 {2} был {0} установливаем предел {1}", stPredel_Old, stPredel, stPibor));
                                                }));

                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                            }
                            break;
                        // Commands 53, 54, 59 and 67 accept a boxed byte or a boxed ushort, so
                        // these divisors can go above 255.
                        case 53:
                        case 54:
                        case 59:
                        case 67:
                            {
                                if (oParam1 != null)
                                {
                                    TypeCode t1 = Type.GetTypeCode(oParam1.GetType());

                                    // Any other type, including an int, sends nothing.
                                    if (t1 == TypeCode.Byte || t1 == TypeCode.UInt16)
                                    {
                                        try
                                        {
                                            // The conditional widens either type to ushort. A byte
                                            // 40 becomes 40 and a ushort 1000 stays 1000.
                                            ushort wDIV = (t1 == TypeCode.Byte ? (byte)oParam1 : (ushort)oParam1);

                                            Byte[] work = new byte[9];
                                            //работа по типу Archinet

                                            work[0] = 5;
                                            work[1] = 12;
                                            // Sub-codes 12, 13, 18 and 23 are the same as ADC1's
                                            // for the same commands, and each value is cached in
                                            // the ADC2.ParamADC field of the same name.
                                            switch (command)
                                            {
                                                case 53:
                                                    work[1] = 12;        // 
                                                    _RetomHF64_Parameters_.ADC2.ParamADC.bDiv_Oscil = (ushort)wDIV;
                                                    break;  // 
                                                case 54:
                                                    work[1] = 13;        // 
                                                    _RetomHF64_Parameters_.ADC2.ParamADC.bDiv_Calc_Freq = (ushort)wDIV;
                                                    break;  // 
                                                case 59:
                                                    work[1] = 18;        // 
                                                    _RetomHF64_Parameters_.ADC2.ParamADC.bDiv_Calc_RMS = (ushort)wDIV;
                                                    break;  // 
                                                case 67:
                                                    work[1] = 23;        // 
                                                    _RetomHF64_Parameters_.ADC2.ParamADC.bRegim_Measure = (ushort)wDIV;
                                                    break;  // 
                                            }
                                            work[2] = unchecked((byte)(nPac++));

                                            // The value is sent as two bytes: the LoByte part of
                                            // the short in work[6] and the HiByte part in work[5].
                                            // A value up to 255 has a zero high byte.
                                            work[6] = unchecked((byte)(proc.LoByte((short)wDIV) & 255));
                                            work[5] = unchecked((byte)(proc.HiByte((short)wDIV) & 255));

                                            work[4] = 0;
                                            work[3] = 0;

                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;
                                            byte[] io_buffer;
                                            if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                            {
                                                SendMsg(180, command, 101L);
                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                            }
                            break;
                        // Command 56 uses sub-code 17 and command 903 uses sub-code 2, and both
                        // send the uint high word first.
                        case 56:
                        case 903:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.UInt32)
                                {
                                    try
                                    {
                                        uint uiLen = (uint)oParam1;

                                        Byte[] work = new byte[9];
                                        //работа по типу Archinet

                                        work[0] = 5;
                                        work[1] = 2;

                                        // Command 56 does the same derivation as ADC1's command
                                        // 56, here writing dTimeIzmer and Constants.DIV_RMS_ADC2.
                                        // ADC2's bDiv_Calc_RMS must hold a value, or .Value throws
                                        // InvalidOperationException, which is not caught.
                                        if (command == 56)
                                        {
                                            work[1] = 17;
                                            _RetomHF64_Parameters_.ADC2.ParamADC.dTimeIzmer = (double)(uiLen * 20u);
                                             /* При изменении0  количества данных автоматически расчитываем коэффициент */
                                            proc_func_const.Constants.DIV_RMS_ADC2 = uiLen * (50000000.0 / _RetomHF64_Parameters_.ADC2.ParamADC.bDiv_Calc_RMS.Value) / 50.0;
                                        }
                                        else
                                            if (command == 903) work[1] = 2;

                                        work[2] = unchecked((byte)(nPac++));

                                        work[6] = proc.LoByte(proc.LoWord((int)uiLen));
                                        work[5] = proc.HiByte(proc.LoWord((int)uiLen));

                                        work[4] = proc.LoByte(proc.HiWord((int)uiLen));
                                        work[3] = proc.HiByte(proc.HiWord((int)uiLen));

                                        work[7] = 0;
                                        work[8] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        _sdWork.dataSend = work;

                                        // Command 903 calls NewArrData_ADC2 with uiLen / 1456 + 1
                                        // before sending, with no log line. 3000 again gives 3.
                                        if (command == 903)
                                        {
                                            NewArrData_ADC2((int)(uiLen / 1456) + 1);
                                        }
                                        byte[] io_buffer;
                                        // As in group 20, the result is kept in i1 across the
                                        // forced collection, and the failure report comes after
                                        // it.
                                        int i1 = SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                        work = null;
                                        io_buffer = null;
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();
                                        GC.Collect();
                                        if (i1 <= 0)
                                        {
                                            SendMsg(180, command, 101L);
                                        }
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;

                        // Bare request with sub-code 8. Its result is not checked.
                        case 45:       // Сброс запроса всех параметров и данных        
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 5;
                                    work[1] = 8;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;

                        // Bare request with sub-code 24, also unchecked.
                        case 74:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 5;
                                    work[1] = 24;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                    }
                    break;
                // Group 30 also uses byte 0 set to 5 and shares ADC2's cached fields with group
                // 80. Its command 1, however, takes two bytes and lays them out differently.
                case 30:      /* Установить АЦП */
                    if (!DriverWorkRegim(0))
                        return;
                    switch (command)
                    {
                        // Sub-codes are 9 for 901, 16 for 902, 21 for 60 and 20 for 61. Failures
                        // are reported to group 180.
                        case 60:
                        case 61:
                        case 901:
                        case 902:
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 5;
                                    work[1] = 16;
                                    switch (command)
                                    {
                                        case 901:
                                            work[1] = 9;
                                            break;
                                        case 902:
                                            work[1] = 16;
                                            break;
                                        case 60:
                                            work[1] = 21;
                                            break;
                                        case 61:
                                            work[1] = 20;
                                            break;
                                    }
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    if (SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer) <= 0)
                                    {
                                        SendMsg(180, command, 101L);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Needs two boxed bytes. If either is null or not a byte, nothing happens.
                        case 1:
                            {
                                if (oParam1 != null && oParam2 != null)
                                {
                                    TypeCode t1 = Type.GetTypeCode(oParam1.GetType());
                                    TypeCode t2 = Type.GetTypeCode(oParam2.GetType());
                                    // bPribor, bPredel and bPredel_Tek are cached as in group 80.
                                    // bPribor_AC_DC is not touched.
                                    if (t1 == TypeCode.Byte && t2 == TypeCode.Byte)
                                    {
                                        try
                                        {
                                            byte bParam1 = (byte)oParam1;  // 0 - Ю4314, 1 - Ш4300,2 - М4303                                        
                                            string stPredel_Old = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePredel();
                                           
                                            _RetomHF64_Parameters_.ADC2.ParamADC.bPribor = bParam1;

                                            byte bParam2 = (byte)oParam2; //Предел может быть 300,3000,30000
                                            _RetomHF64_Parameters_.ADC2.ParamADC.bPredel = bParam2;
                                            
                                            if (bParam2 != 0)
                                                _RetomHF64_Parameters_.ADC2.ParamADC.bPredel_Tek = bParam2;
                                            else
                                                _RetomHF64_Parameters_.ADC2.ParamADC.bPredel_Tek = (byte)2;

                                            Byte[] work = new byte[9];
                                            //работа по типу Archinet

                                            work[0] = 5;
                                            work[1] = 5;
                                            work[2] = unchecked((byte)(nPac++));

                                            // bParam1 goes in work[6] and bParam2 in work[4].
                                            // Group 80 puts the second byte in work[5], so the two
                                            // groups send the same request with different layouts.
                                            work[6] = unchecked((byte)(bParam1 & 255));
                                            work[5] = 0;

                                            work[4] = unchecked((byte)(bParam2 & 255));
                                            work[3] = 0;

                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                            _sdWork.dataSend = work;
                                            byte[] io_buffer;
                                            // The result is kept in i so that the debug log can
                                            // run before the failure report.
                                            int i= SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);

                                            // Here the debug log is posted before the failure
                                            // report, the reverse of group 80.
                                            if (_RetomHF64_Parameters_.bDEB_ADC2 == 1)
                                            {
                                                string stPredel = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePredel();
                                                string stPibor = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePribor();
                                                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                                {
                                                    SendMsg(10001, 1, string.Format("АЦП2 {2} был {0} установливаем предел {1}", stPredel_Old, stPredel, stPibor));
                                                }));

                                            }
                                            if (i <= 0)
                                            {
                                                SendMsg(180, command, 101L);
                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }

                                    }
                                }
                            }
                            break;
                        // Bare request with group 5 and sub-code 8. Its result is not checked.
                        case 45:
                            {
                                try
                                {


                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 5;
                                    work[1] = 8;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Sends oParam1 as it stands. No header, counter or checksum is added and
                        // nPac does not advance, so the caller must pass a finished frame.
                        case 24:
                            {
                                try
                                {
                                    // Only a byte array passes the cast. Other objects are dropped
                                    // through the caught InvalidCastException.
                                    if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Object)
                                    {
                                        byte[] work = (byte[])oParam1;
                                        byte[] io_buffer;
                                        SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                    }
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                    }
                    break;
                // Group 41 mixes targets: byte 0 of its frames is 4, 5 or 8, depending on the
                // command or the parameter. None of its branches checks the exchange result.
                case 41:      /* Установить АЦП */
                    if (!DriverWorkRegim(0))
                        return;
                    switch (command)
                    {
                        // Command 15 takes one boxed byte that selects both the frame target and
                        // the limit cached in ADC2.
                        case 15:
                            {
                                if (oParam1 != null)
                                {
                                    if (Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                                    {
                                        byte bParam1 = (byte)oParam1;  // 0 - Ю4314, 1 - Ш4300,2 - М4303
                                        // Only 0, 1 and 2 are accepted. Any other byte returns
                                        // without caching or sending.
                                        if (bParam1 != 0 && bParam1 != 1 && bParam1 != 2) return;

                                        try
                                        {
                                            string stPredel_Old = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePredel();
                                            // The byte is cached in ADC2.ParamADC even when it
                                            // selects byte 0 value 4. As elsewhere, bPredel_Tek
                                            // takes 2 in place of 0.
                                            _RetomHF64_Parameters_.ADC2.ParamADC.bPredel = bParam1;

                                            if (bParam1 != 0)
                                                _RetomHF64_Parameters_.ADC2.ParamADC.bPredel_Tek = bParam1;
                                            else
                                                _RetomHF64_Parameters_.ADC2.ParamADC.bPredel_Tek = (byte)2;

                                            Byte[] work = new byte[9];
                                            //работа по типу Archinet

                                            work[0] = (byte)(bParam1 == 2 ? 5 : 4);
                                            // Byte 0 is 5 for parameter 2 and 4 otherwise, and
                                            // sub-code 1 is used in both cases. For example,
                                            // parameter 1 gives 4, 1, counter, 0, 0, 0, 1 before
                                            // the checksum.
                                            work[1] = 1; // 1 / 17 cMETERING_CARD_CMD_OSZ_DIV             

                                            work[2] = unchecked((byte)(nPac++));
                                            work[3] = 0;
                                            work[4] = 0;
                                            work[5] = 0;
                                            // work[6] carries 17 for parameter 2 and 1 otherwise.
                                            work[6] = unchecked((byte)(1));
                                            if (bParam1 == 2)
                                                work[6] = unchecked((byte)(17));
                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adwCrc = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                            work[8] = unchecked((byte)(((short)adwCrc).HiByte()));

                                            byte[] io_buffer;
                                            // The result is not checked. The debug log, when
                                            // enabled, follows the exchange.
                                            SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                            if (_RetomHF64_Parameters_.bDEB_ADC2 == 1)
                                            {
                                                string stPredel = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePredel();
                                                string stPibor = _RetomHF64_Parameters_.ADC2.ParamADC.GetNamePribor();
                                                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                                {
                                                    SendMsg(10001, 1, string.Format("АЦП2 {2} был {0} установливаем предел {1}", stPredel_Old, stPredel, stPibor));
                                                }));

                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                            }
                            break;
                        // Bare request with byte 0 set to 4 and sub-code 6.
                        case 901:       // Сброс запроса всех параметров и данных        
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 4;
                                    work[1] = 6; // 
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Bare request with byte 0 set to 8 and sub-code 6.
                        case 902:       // Сброс запроса всех параметров и данных        
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 8;
                                    work[1] = 6;

                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;

                        // Clears a counter, then sends a bare request with byte 0 set to 5 and
                        // sub-code 6.
                        case 904:
                            {
                                try
                                {
                                    // lCountDataADC2 is reset before the frame is built, so it
                                    // starts from zero even if the exchange fails or throws.
                                    lCountDataADC2 = 0;
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 5;
                                    work[1] = 6;
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adwCrc = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adwCrc).LoByte()));
                                    work[4] = unchecked((byte)(((short)adwCrc).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                    }
                    break;
                // Group 40 sends frames with byte 0 set to 8, 9 or 4, and none of its branches
                // checks the exchange result.
                case 40: 
                    if (!DriverWorkRegim(0))
                        return;
                    switch (command)
                    {
                        // Command 903 needs a boxed uint. Other types and null send nothing.
                        case 903:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.UInt32)
                                {
                                    UInt32 uiLen = (UInt32)oParam1;
                                    // A length of 0 sends nothing. Otherwise the frame uses byte 0
                                    // value 8 and sub-code 4, with the length high word first.
                                    if (uiLen > 0)
                                    {
                                        try
                                        {
                                            byte[] work = new byte[9];
                                            //работа по типу Archinet

                                            work[0] = 8;
                                            work[1] = 4; // cMETERING_CARD_CMD_OSCLG / cMETERING_CARD_CMD_OSCLG_AUTO

                                            work[2] = unchecked((byte)(nPac++));
                                            work[6] = proc.LoByte(proc.LoWord((int)uiLen));
                                            work[5] = proc.HiByte(proc.LoWord((int)uiLen));

                                            work[4] = proc.LoByte(proc.HiWord((int)uiLen));
                                            work[3] = proc.HiByte(proc.HiWord((int)uiLen));

                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adgram1 = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adgram1).LoByte()));
                                            work[8] = unchecked((byte)(((short)adgram1).HiByte()));
                                            // The log line is posted through Invoke and has
                                            // finished before NewArrData runs.
                                            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                                            {
                                                SendMsg(10001, 1, string.Format("пре NewArrData {1}/{2} {0}", DateTime.Now, uiLen, 1456));
                                            }));
                                            // The same sizing as group 20's command 903: uiLen /
                                            // 1456 + 1 blocks, so 3000 gives 3. Storage is
                                            // allocated before the request goes out.
                                            NewArrData((int)(uiLen / 1456) + 1);
                                            byte[] io_buffer;
                                            SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                            // The frame and reply are released and a full blocking
                                            // collection runs after the exchange, as in group 20.
                                            work = null;
                                            io_buffer = null;
                                            GC.Collect();
                                            GC.WaitForPendingFinalizers();
                                            GC.Collect();
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                            }
                            break;
                        // Bare request with byte 0 set to 9 and sub-code 4.
                        case 901:       // Сброс запроса всех параметров и данных        
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 9;
                                    work[1] = 4; // cMETERING_CARD_CMD_GET_OSC            

                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adgram1 = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adgram1).LoByte()));
                                    work[4] = unchecked((byte)(((short)adgram1).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Clears a counter, then sends a bare request with byte 0 set to 4 and
                        // sub-code 4.
                        case 904:
                            {
                                try
                                {
                                    // lCountDataADC1 is reset before the request is built, so it
                                    // is zero even if the send fails.
                                    lCountDataADC1 = 0;
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 4;
                                    work[1] = 4; // cMETERING_CARD_CMD_GET_OSC
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adgram1 = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adgram1).LoByte()));
                                    work[4] = unchecked((byte)(((short)adgram1).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                    }
                    break;
                // Group 50 repeats group 40's command 901 unchanged. Its command 903 allocates no
                // storage and writes no log. Its command 904 works on lCountDataETH1 with byte 0
                // value 153 instead.
                case 50: 
                    if (!DriverWorkRegim(0))
                        return;
                    switch (command)
                    {
                        // Command 903 needs a boxed uint. Other types send nothing.
                        case 903:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.UInt32)
                                {
                                    UInt32 uiRes = (UInt32)oParam1;
                                    // A zero value sends nothing. Otherwise it is sent high word
                                    // first with byte 0 value 8 and sub-code 4, and nothing else
                                    // is prepared.
                                    if (uiRes != 0)
                                    {
                                        try
                                        {
                                            byte[] work = new byte[9];
                                            //работа по типу Archinet

                                            work[0] = 8;
                                            work[1] = 4; // cMETERING_CARD_CMD_OSCLG / cMETERING_CARD_CMD_OSCLG_AUTO

                                            work[2] = unchecked((byte)(nPac++));
                                            work[6] = proc.LoByte(proc.LoWord((int)uiRes));
                                            work[5] = proc.HiByte(proc.LoWord((int)uiRes));

                                            work[4] = proc.LoByte(proc.HiWord((int)uiRes));
                                            work[3] = proc.HiByte(proc.HiWord((int)uiRes));

                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adgram1 = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adgram1).LoByte()));
                                            work[8] = unchecked((byte)(((short)adgram1).HiByte()));
                                            byte[] io_buffer;
                                            SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                            }
                            break;
                        // Bare request with byte 0 set to 9 and sub-code 4.
                        case 901:       // Сброс запроса всех параметров и данных        
                            {
                                try
                                {
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 9;
                                    work[1] = 4; // cMETERING_CARD_CMD_GET_OSC            

                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adgram1 = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adgram1).LoByte()));
                                    work[4] = unchecked((byte)(((short)adgram1).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;

                        // Clears lCountDataETH1, then sends a bare request with byte 0 set to 153
                        // and sub-code 9.
                        case 904:
                            {
                                try
                                {
                                    // The reset comes first, so the counter is zero even when the
                                    // exchange fails.
                                    lCountDataETH1 = 0;
                                    Byte[] work = new byte[5];
                                    //работа по типу Archinet

                                    work[0] = 153;
                                    work[1] = 9; // cMETERING_CARD_CMD_GET_OSC
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adgram1 = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adgram1).LoByte()));
                                    work[4] = unchecked((byte)(((short)adgram1).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                    }
                    break;
                // Group 90 sends frames with byte 0 set to 6 and records input and output state in
                // _RetomHF64_Parameters_.DIGITAL. None of its branches checks the exchange result.
                case 90:      /* работа со входами digital */
                    if (!DriverWorkRegim(0))
                        return;
                    switch (command)
                    {
                        // Commands 108, 109 and 110 send one flag in the nine-byte layout.
                        case 108:
                        case 109:
                        case 110:
                            {
                                // Only a boxed bool is accepted. 0 or 1 as an int sends nothing.
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Boolean)
                                {
                                    byte bState = (byte)((bool)oParam1 ? 1 : 0);
                                    try
                                    {
                                        Byte[] work = new byte[9];

                                        work[0] = 6;
                                        // The sub-code is derived from the command: 108, 109 and
                                        // 110 give 36, 37 and 38. A new command added to this case
                                        // would get sub-code command - 108 + 36.
                                        work[1] = unchecked((byte)(command - 108 + 36));  

                                        work[2] = unchecked((byte)(nPac++));

                                        work[6] = 0;
                                        work[5] = 0;

                                        work[4] = 0;

                                        // The flag value, 1 or 0, is copied into all four payload
                                        // bytes, work[3] to work[6].
                                        work[6] = unchecked((byte)(bState & 255));
                                        work[5] = unchecked((byte)(bState & 255));

                                        work[4] = unchecked((byte)(bState & 255));
                                        work[3] = unchecked((byte)(bState & 255));

                                        work[7] = 0;
                                        work[8] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        byte[] io_buffer;
                                        SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;
                        // Commands 98 to 101 send bare requests and clear boStartAuto first,
                        // whatever the exchange result.
                        case 98:
                        case 99:
                        case 100:
                        case 101:
                            {
                                try
                                {
                                    // boStartAuto is cleared before the frame is built, so it is
                                    // false even if the send fails.
                                    _RetomHF64_Parameters_.DIGITAL.Param_In.boStartAuto = false;
                                    Byte[] work = new byte[5];

                                    work[0] = 6;
                                    // Sub-codes 4 to 7 come from command - 98 + 4, so 98 gives 4
                                    // and 101 gives 7.
                                    work[1] = unchecked((byte)(command - 98 + 4));

                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adgram1 = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adgram1).LoByte()));
                                    work[4] = unchecked((byte)(((short)adgram1).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                        // Commands 42, 102 to 105 and 111 send a non-zero uint and switch on
                        // boStartAuto.
                        case 42:
                        case 102:
                        case 103:
                        case 104:                      
                        case 105:
                        case 111:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.UInt32)
                                {                                    
                                    UInt32 uiRes = (UInt32)oParam1;
                                    // A zero value sends nothing and leaves boStartAuto and uiTime
                                    // unchanged. Otherwise both are set before the frame is built.
                                    if (uiRes != 0)
                                    {
                                        try
                                        {
                                            // These cached values change before the exchange, so
                                            // they hold the request even when sending fails.
                                            _RetomHF64_Parameters_.DIGITAL.Param_In.boStartAuto = true;
                                            _RetomHF64_Parameters_.DIGITAL.Param_In.uiTime = uiRes;
                                            Byte[] work = new byte[9];

                                            work[0] = 6;

                                            work[1] = 8;

                                            // Command 42 keeps sub-code 8. 102 gives 12, 103 gives
                                            // 13, 104 gives 28, 105 gives 29 and 111 gives 16.
                                            switch (command)
                                            {
                                                case 102:
                                                    work[1] = 12; 
                                                    break;
                                                case 103: 
                                                    work[1] = 13; 
                                                    break;
                                                case 104:
                                                    work[1] = 28; 
                                                    break;
                                                case 105: 
                                                    work[1] = 29; 
                                                    break;
                                                case 111:
                                                    work[1] = 16;
                                                    break;
                                            }

                                            work[2] = unchecked((byte)(nPac++));
                                            // The uint is sent high word first, the same way as
                                            // the other four-byte values.
                                            work[6] = proc.LoByte(proc.LoWord((int)uiRes));
                                            work[5] = proc.HiByte(proc.LoWord((int)uiRes));

                                            work[4] = proc.LoByte(proc.HiWord((int)uiRes));
                                            work[3] = proc.HiByte(proc.HiWord((int)uiRes));

                                            work[7] = 0;
                                            work[8] = 0;
                                            ushort adgram1 = proc.GetChecksum(work);
                                            work[7] = unchecked((byte)(((short)adgram1).LoByte()));
                                            work[8] = unchecked((byte)(((short)adgram1).HiByte()));
                                            byte[] io_buffer;
                                            SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }
                                    }
                                }
                            }
                           
                            break;
                        // Commands 43 and 107 clear boStartAuto and send bare requests with
                        // sub-code 9 or 15.
                        case 43:
                        case 107:
                            {
                                try
                                {
                                    _RetomHF64_Parameters_.DIGITAL.Param_In.boStartAuto = false;
                                    Byte[] work = new byte[5];

                                    work[0] = 6;

                                    work[1] = 9;
                                    // Only command 107 changes the sub-code. Command 43 keeps 9.
                                    if (command == 107)
                                        work[1] = 15;

                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adgram1 = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adgram1).LoByte()));
                                    work[4] = unchecked((byte)(((short)adgram1).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }                         
                            break;
                        // Commands 40 and 41 send a boxed ushort, and any other type sends
                        // nothing.
                        case 40:   /// записать состояние выходов
                        case 41:
                            {
                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.UInt16)
                                {
                                    UInt16 wSost = (UInt16)oParam1;
                                    try
                                    {
                                        // Command 40 caches the value in bSostK_1 and command 41
                                        // in bSostK_2, before the exchange.
                                        if (command == 40)
                                            _RetomHF64_Parameters_.DIGITAL.Param6432_Out.bSostK_1 = wSost;
                                        else
                                            _RetomHF64_Parameters_.DIGITAL.Param6432_Out.bSostK_2 = wSost;

                                        byte[] work = new byte[9];

                                        work[0] = 6;
                                        // The sub-code is command - 40 + 2, so 40 gives 2 and 41
                                        // gives 3.
                                        work[1] = unchecked((byte)(command - 40 + 2));

                                        work[2] = unchecked((byte)(nPac++));

                                        // This payload runs low word first, the reverse of the
                                        // other four-byte payloads in this method. The LoByte and
                                        // HiByte parts of the low word go in work[3] and work[4],
                                        // then the parts of the high word go in work[5] and
                                        // work[6].
                                        work[3] = proc.LoByte(proc.LoWord(wSost));
                                        work[4] = proc.HiByte(proc.LoWord(wSost));

                                        work[5] = proc.LoByte(proc.HiWord(wSost));
                                        work[6] = proc.HiByte(proc.HiWord(wSost));

                                        work[7] = 0;
                                        work[8] = 0;
                                        ushort adgram1 = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adgram1).LoByte()));
                                        work[8] = unchecked((byte)(((short)adgram1).HiByte()));
                                        byte[] io_buffer;
                                        SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;

                        // Commands 39 and 106 send one boxed byte and cache it in
                        // Param_Out.bSostK.
                        case 39:
                        case 106:
                            {

                                if (oParam1 != null && Type.GetTypeCode(oParam1.GetType()) == TypeCode.Byte)
                                {
                                    Byte sost = (Byte)oParam1;
                                    try
                                    {
                                        // The cache is written before the frame is built and sent.
                                        _RetomHF64_Parameters_.DIGITAL.Param_Out.bSostK = sost;
                                        Byte[] work = new byte[9];

                                        work[0] = 6;

                                        work[1] = 00;// Запись выходов 1 потока  
                                        // Command 39 keeps sub-code 0 and command 106 uses 14.
                                        if (command == 106)
                                        {
                                            work[1] = 14;
                                        }
                                   

                                        work[2] = unchecked((byte)(nPac++));

                                        work[6] = 0;
                                        work[5] = 0;

                                        work[4] = 0;

                                        // The byte is copied into all four payload bytes; for
                                        // example, 5 gives 5, 5, 5, 5 in work[3] to work[6].
                                        work[6] = unchecked((byte)(sost & 255));
                                        work[5] = unchecked((byte)(sost & 255));

                                        work[4] = unchecked((byte)(sost & 255));
                                        work[3] = unchecked((byte)(sost & 255));

                                        work[7] = 0;
                                        work[8] = 0;
                                        ushort adwCrc = proc.GetChecksum(work);
                                        work[7] = unchecked((byte)(((short)adwCrc).LoByte()));
                                        work[8] = unchecked((byte)(((short)adwCrc).HiByte()));
                                        byte[] io_buffer;
                                        SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                    }
                                    catch (InvalidCastException)
                                    {
                                    }
                                }
                            }
                            break;

                        // The same request as group 50's command 904: lCountDataETH1 is cleared,
                        // then a frame with byte 0 value 153 and sub-code 9 is sent.
                        case 904:
                            {
                                try
                                {
                                    // The reset happens before the send, so the counter is zero
                                    // even if the exchange fails.
                                    lCountDataETH1 = 0;
                                    Byte[] work = new byte[5];

                                    work[0] = 153;
                                    work[1] = 9; // cMETERING_CARD_CMD_GET_OSC
                                    work[2] = unchecked((byte)(nPac++));

                                    work[3] = 0;
                                    work[4] = 0;
                                    ushort adgram1 = proc.GetChecksum(work);
                                    work[3] = unchecked((byte)(((short)adgram1).LoByte()));
                                    work[4] = unchecked((byte)(((short)adgram1).HiByte()));
                                    byte[] io_buffer;
                                    SendAndReceiveData_WORK(_sdWork, work, work.Length, out io_buffer);
                                }
                                catch (InvalidCastException)
                                {
                                }
                            }
                            break;
                    }
                    break;
            }
        }
    }
}
