/*
 * Receives device messages over a serial port and files them into queues, with an XModem-style
 * block transfer for large payloads. CDeviceComm_OnReceive feeds incoming bytes to the
 * CAsyncParser, whose result bits decide which steps follow. Bit 4 runs CHModem_Receive on the
 * same thread, bit 32 wakes CDeviceComm_WaitForReply, and bits 2, 8 and 512 post a window message.
 * Finished messages land in one of two FIFOs inside the parser: replies at +52 and other messages
 * at +80. CMessageDetails_Parse sets each message's payload range and ready flag before
 * CMessageDetails_GetData will hand out data.
 */
using ATL;
using AlnenorDeviceComm;

internal unsafe partial class Module1 {
private enum EchoState
{
    WaitingForReply,
    WaitingForTerminator,
    Finished
}

/// <summary>
/// Payload type 5 is what CMessageDetails_Parse later returns for this message, unless it is
/// overwritten first.
/// </summary>
internal static void CMessageDetails_SetExternNoResponse (CMessageDetails* message) {
    *(int*)((byte*)message + 16) = 5;
}

internal static CMessageDetails* CAsyncParser_GetReply (CAsyncParser* parser) {
    return CMessageFifoA_RemoveHead((CMessageFifoA*)((byte*)parser + 52));
}

internal static void MessagePtrList_Destroy(MessagePtrList* list) {
    MessagePtrListBase_Destroy((MessagePtrListBase*)list);
}

internal static void MessagePtrListBase_Destroy(MessagePtrListBase* list) {
    CPtrList_Destroy((CPtrList*)list);
}

/// <summary>
/// Runs under the parser's critical section at +108 so the current message, the two strings and the
/// state word are cleared together. The current message is deleted, not queued.
/// </summary>
internal static void CAsyncParser_Reset(CAsyncParser* parser) {
    EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)parser + 108));
    CMessageDetails* message = *(CMessageDetails**)((byte*)parser + 48);
    if (message != null)
    {
        CMessageDetails_DeletingDestructor(message, 1u);
    }
    *(CMessageDetails**)((byte*)parser + 48) = null;
    CSimpleStringA_Empty((CSimpleStringA*)((byte*)parser + 12));
    CSimpleStringA_Empty((CSimpleStringA*)((byte*)parser + 4));
    *(int*)parser = 0;
    LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)parser + 108));
}

/// <summary>
/// Bit 1 of flags frees the memory as well; with flags 0 the object is only destroyed and can still
/// be reused.
/// </summary>
internal static void* CMessageDetails_DeletingDestructor (CMessageDetails* message, uint flags) {
    CMessageDetails_Destroy(message);
    if ((flags & 1u) != 0u)
    {
        delete(message);
    }
    return message;
}

/// <summary>
/// Files the finished message. When CMessageDetails_IsReply holds, it goes to the FIFO at +52 and
/// bit 32 is returned; otherwise it goes to the FIFO at +80 and 2 is returned. In both cases the
/// parser goes back to state 0 without a current message.
/// </summary>
internal static int CAsyncParser_QueueFinishedMessage (CAsyncParser* parser) {
    int result = 0;
    CMessageDetails* message = *(CMessageDetails**)((byte*)parser + 48);
    CMessageDetails_Parse(message);
    if (CMessageDetails_IsReply(message))
    {
        CMessageFifoA_AddTail((CMessageFifoA*)((byte*)parser + 52), message);
        result = 32;
    }
    else
    {
        CMessageFifoA_AddTail((CMessageFifoA*)((byte*)parser + 80), message);
        result = 2;
    }
    *(CMessageDetails**)((byte*)parser + 48) = null;
    *(int*)parser = 0;
    return result;
}

/// <summary>
/// The message is parsed first and then forced to payload type 4, so its parse result is type 4. It
/// goes to the +80 FIFO. The returned 512 is part of mask 522 in CDeviceComm_OnReceive, so it posts
/// a receive message just as an ordinary message would.
/// </summary>
internal static int CAsyncParser_QueueFailedTransfer (CAsyncParser* parser) {
    CMessageDetails* message = *(CMessageDetails**)((byte*)parser + 48);
    CMessageDetails_Parse(message);
    CMessageDetails_SetRejected(message);
    CMessageFifoA_AddTail((CMessageFifoA*)((byte*)parser + 80), message);
    *(CMessageDetails**)((byte*)parser + 48) = null;
    *(int*)parser = 0;
    return 512;
}

/// <summary>
/// The size is read from +8. CDeviceComm_ReceiveTransfer uses it to size the collector buffer.
/// </summary>
internal static uint CAsyncParser_GetExpectedSize (CAsyncParser* parser) {
    return (uint)(*(int*)((byte*)parser + 8));
}

internal static bool CAsyncParser_QueueNoResponse (CAsyncParser* parser, CMessageDetails* pReceivedMessage) {
    CMessageDetails_SetExternNoResponse(pReceivedMessage);
    CMessageFifoA_AddTail((CMessageFifoA*)((byte*)parser + 80), pReceivedMessage);
    return true;
}

internal static __POSITION* MessagePtrList_AddTail (MessagePtrList* list, CMessageDetails* newElement) {
    return CPtrList_AddTail((CPtrList*)list, newElement);
}

internal static CMessageDetails* MessagePtrList_RemoveHead (MessagePtrListBase* list) {
    return (CMessageDetails*)CPtrList_RemoveHead((CPtrList*)list);
}

internal static void CObject_Dump(CObject* obj, CDumpContext* dc) {
}

internal static void CObject_AssertValid(CObject* obj) {
}

internal static void CObject_Serialize(CObject* obj, CArchive* ar) {
}

/// <summary>
/// The element count is read at +12, so the result is 1 only when that count is 0.
/// </summary>
internal static int CPtrList_IsEmpty (CPtrList* list) {
    return *(int*)((byte*)list + 12) == 0 ? 1 : 0;
}

internal static sbyte* __insecure_strcpy(sbyte* _Dest, sbyte* _Source) {
    return strcpy(_Dest, _Source);
}

/// <summary>
/// _Dest is dereferenced once and the string is copied into that buffer; the pointer stored in
/// *_Dest is not advanced.
/// </summary>
internal static sbyte* bck(sbyte** _Dest, sbyte* _Source) {
    return __insecure_strcpy(*_Dest, _Source);
}

internal static CMessageDetails* CAsyncParser_GetMessage (CAsyncParser* parser) {
    return CMessageFifoA_RemoveHead((CMessageFifoA*)((byte*)parser + 80));
}

internal static void* CHModem_DeletingDestructor (CHModem* modem, uint flags) {
    CHModem_Destroy(modem);
    if ((flags & 1u) != 0u)
    {
        delete(modem);
    }
    return modem;
}

internal static void* CAsyncParser_DeletingDestructor (CAsyncParser* parser, uint flags) {
    CAsyncParser_Destroy(parser);
    if ((flags & 1u) != 0u)
    {
        delete(parser);
    }
    return parser;
}

/// <summary>
/// Bytes other than 6, 21 and 5 are discarded and the wait goes on. A negative read, which means a
/// timeout, ends the wait. When the flag at +296 is set, one more byte after the reply is read and
/// dropped. The result is true only for 6.
/// </summary>
internal static bool CDeviceComm_WaitForAck(CDeviceComm* comm) {
    int received = 0;
    while (received == 0)
    {
        received = CPortMan_Read((CPortMan*)comm);
        if (received == 6 || received == 21 || received == 5)
        {
            if (*(byte*)((byte*)comm + 296) != 0)
            {
                CPortMan_Read((CPortMan*)comm);
            }
            break;
        }
        if (received < 0)
        {
            break;
        }
        received = 0;
    }
    return received == 6;
}

/// <summary>
/// Every byte read, including the final one, is appended to the string at +304, which is not
/// emptied here. The wait stops on 13, 21, 5 or a negative read, and the result is true only for
/// 13.
/// </summary>
internal static bool CDeviceComm_WaitForCR (CDeviceComm* comm) {
    int received = 0;
    while (received == 0)
    {
        received = CPortMan_Read((CPortMan*)comm);
        if (received >= 0)
        {
            CSimpleStringA_AppendChar((CSimpleStringA*)((byte*)comm + 304), (sbyte)received);
        }
        if (received == 13 || received == 21 || received == 5)
        {
            if (*(byte*)((byte*)comm + 296) != 0)
            {
                CPortMan_Read((CPortMan*)comm);
            }
            break;
        }
        if (received < 0)
        {
            break;
        }
        received = 0;
    }
    return received == 13;
}

/// <summary>
/// Two states are used. The first waits for 6, 5 or 21; a 5 or 21 marks the exchange as failed. The
/// second then waits for 33 or 46. Any other nonzero byte in the second state returns to the first,
/// but a failure already recorded stays. For example, bytes 6,46 give true, bytes 21,46 give false,
/// and bytes 6,65,6,33 give true.
/// </summary>
internal static bool CDeviceComm_WaitForReplyAndTerminator (CDeviceComm* comm, int ExtraTimeout) {
    CSimpleStringA_Empty((CSimpleStringA*)((byte*)comm + 304));
    int received = 0;
    EchoState state = EchoState.WaitingForReply;
    bool success = true;
    while (state != EchoState.Finished)
    {
        received = CPortMan_Read((CPortMan*)comm);
        if (received < 0)
        {
            // ExtraTimeout counts how many timeouts are allowed. With 2, the first two timeouts
            // are absorbed and the third ends the wait with failure.
            if (ExtraTimeout <= 0)
            {
                state = EchoState.Finished;
                success = false;
            }
            else
            {
                ExtraTimeout = ExtraTimeout - 1;
            }
        }
        else
        {
            CSimpleStringA_AppendChar((CSimpleStringA*)((byte*)comm + 304), (sbyte)received);
            if (state != EchoState.WaitingForTerminator)
            {
                if (state != EchoState.Finished)
                {
                    if (received == 6)
                    {
                        state = EchoState.WaitingForTerminator;
                    }
                    else if (received == 5)
                    {
                        state = EchoState.WaitingForTerminator;
                        success = false;
                    }
                    else if (received == 21)
                    {
                        state = EchoState.WaitingForTerminator;
                        success = false;
                    }
                    // When the flag at +296 is set, the byte following the reply byte is read and
                    // thrown away.
                    if (state == EchoState.WaitingForTerminator && *(byte*)((byte*)comm + 296) != 0)
                    {
                        CPortMan_Read((CPortMan*)comm);
                    }
                }
            }
            else
            {
                if (received == 33 || received == 46)
                {
                    state = EchoState.Finished;
                }
                else if (received != 0)
                {
                    state = EchoState.WaitingForReply;
                }
                if (state == EchoState.Finished && *(byte*)((byte*)comm + 296) != 0)
                {
                    CPortMan_Read((CPortMan*)comm);
                }
            }
        }
    }
    // The last byte read must be the terminator, and no 5 or 21 may have been seen.
    if (received == 33 || received == 46)
    {
        if (success)
        {
            return true;
        }
    }
    return false;
}

/// <summary>
/// Event +340 is set by CDeviceComm_OnReceive when the parser reports bit 32. The wait is limited
/// to 5000 ms, and without the event the result is false.
/// </summary>
internal static bool CDeviceComm_WaitForReply (CDeviceComm* comm) {
    bool result = false;
    if (0u == WaitForSingleObject(*(void**)((byte*)comm + 340), 5000u))
    {
        result = bbr(*(CAsyncParser**)((byte*)comm + 308), (CStringA*)((byte*)comm + 304));
    }
    return result;
}

/// <summary>
/// Both receive events are cleared, so later waits see only new input, not signals left over from
/// earlier input.
/// </summary>
internal static void CDeviceComm_ResetReceive(CDeviceComm* comm) {
    ResetEvent(*(void**)((byte*)comm + 344));
    ResetEvent(*(void**)((byte*)comm + 340));
    bbm(*(CAsyncParser**)((byte*)comm + 308));
    CSimpleStringA_Empty((CSimpleStringA*)((byte*)comm + 304));
}

/// <summary>
/// The new value is stored at +297 before anything else. The result is true unless axg holds, in
/// which case it is whatever bdh returns.
/// </summary>
internal static bool bdg (CDeviceComm* comm, bool newval) {
    bool result = true;
    *(bool*)((byte*)comm + 297) = newval;
    if (axg((CDcb*)comm))
    {
        result = bdh(comm);
    }
    return result;
}

internal static bool CDeviceComm_ConfigurePort (CDeviceComm* comm) {
    bja((CPortMan*)comm, *(int*)((byte*)comm + 316), 822083928u);
    CDeviceComm_SetLongTimeout(comm);
    biu((CPortMan*)comm);
    return bdg(comm, true);
}

internal static bool CDeviceComm_Close (CDeviceComm* comm) {
    bdg(comm, false);
    return biv((CPortMan*)comm, false);
}

/// <summary>
/// The port is configured only when bvz succeeds; otherwise bvz's false is returned unchanged.
/// </summary>
internal static bool CDeviceComm_Open (CDeviceComm* comm) {
    bool result;
    result = bvz((CPortManGui*)comm, true);
    if (result)
    {
        result = CDeviceComm_ConfigurePort(comm);
    }
    return result;
}

/// <summary>
/// Status bit 0x10000000 calls bdh before the status is posted. dwStatus becomes wParam and
/// dwDetail becomes lParam.
/// </summary>
internal static bool CDeviceComm_OnStatus (CDeviceComm* comm, uint dwStatus, uint dwDetail) {
    if ((dwStatus & 268435456u) != 0u)
    {
        bdh(comm);
    }
    return CDeviceComm_PostStatusMessage(comm, dwStatus, (int)dwDetail);
}

/// <summary>
/// Serial receive callback. Result bit 4 means a transfer is starting and runs it here, on the
/// receive thread. Bit 32 wakes CDeviceComm_WaitForReply. Bits 512, 8 and 2 (mask 522) announce a
/// message; if posting fails, event +344 is set instead.
/// </summary>
internal static bool CDeviceComm_OnReceive (CDeviceComm* comm, byte* RxChar, uint nLength) {
    int events;
    CAsyncParser* parser = *(CAsyncParser**)((byte*)comm + 308);
    // When the flag at +298 is clear, the bytes are not parsed. They are queued directly and
    // reported as bit 8, which posts a receive message.
    if (*(byte*)((byte*)comm + 298) != 0)
    {
        events = CAsyncParser_Parse(parser, RxChar, nLength);
        if ((events & 4) != 0)
        {
            // The transfer's own result replaces the parser bits, so bit 4 is not looked at again.
            events = CDeviceComm_ReceiveTransfer(comm);
        }
    }
    else
    {
        CAsyncParser_QueueNoResponse(parser, RxChar, nLength);
        events = 8;
    }
    if ((events & 32) != 0)
    {
        SetEvent(*(void**)((byte*)comm + 340));
    }
    // Event +344 serves as a fallback when no window or message id is set.
    // CDeviceComm_WaitForMessage waits on it.
    if ((events & 522) != 0 && !CDeviceComm_PostReceiveMessage(comm, 0u, 0))
    {
        SetEvent(*(void**)((byte*)comm + 344));
    }
    return false;
}

/// <summary>
/// A successful transfer queues the collected data as a finished message, giving bit 32 or 2. A
/// failed transfer queues it as rejected, giving 512.
/// </summary>
internal static int CDeviceComm_ReceiveTransfer (CDeviceComm* comm) {
    int events;
    CAsyncParser* parser = *(CAsyncParser**)((byte*)comm + 308);
    if (CHModem_Receive(*(CHModem**)((byte*)comm + 336), CAsyncParser_GetCollector(parser), CAsyncParser_GetExpectedSize(parser)))
    {
        events = CAsyncParser_QueueFinishedMessage(parser);
    }
    else
    {
        events = CAsyncParser_QueueFailedTransfer(parser);
    }
    return events;
}

/// <summary>
/// The transfer posts status bit 0x40000000 with lParam 0 after each header or block that does not
/// time out.
/// </summary>
internal static void CDeviceComm_PostTransferProgress (CDeviceComm* comm) {
    CDeviceComm_PostStatusMessage(comm, 1073741824u, 0);
}

/// <summary>
/// Posting needs both the window handle at +320 and the message id at +328 to be nonzero. The
/// result says whether a post was attempted, not what PostMessageW returned.
/// </summary>
internal static bool CDeviceComm_PostStatusMessage (CDeviceComm* comm, uint wParam, int lParam) {
    if (*(int*)((byte*)comm + 320) != 0 && *(int*)((byte*)comm + 328) != 0)
    {
        PostMessageW(*(HWND__**)((byte*)comm + 320), (uint)(*(int*)((byte*)comm + 328)), wParam, lParam);
        return true;
    }
    return false;
}

internal static bool CDeviceComm_PostReceiveMessage (CDeviceComm* comm, uint wParam, int lParam) {
    if (*(int*)((byte*)comm + 320) != 0 && *(int*)((byte*)comm + 324) != 0)
    {
        PostMessageW(*(HWND__**)((byte*)comm + 320), (uint)(*(int*)((byte*)comm + 324)), wParam, lParam);
        return true;
    }
    return false;
}

internal static CMessageDetails* CDeviceComm_GetMessage (CDeviceComm* comm) {
    return CAsyncParser_GetMessage(*(CAsyncParser**)((byte*)comm + 308));
}

/// <summary>
/// The message held at +332 is deleted before the next one is taken, so data pointers from
/// CMessageDetails_GetData on the old message must not be used after this call. An empty queue
/// leaves null at +332 and returns 0.
/// </summary>
internal static int CDeviceComm_TakeNextMessage (CDeviceComm* comm) {
    CMessageDetails** receivedMessage = (CMessageDetails**)((byte*)comm + 332);
    if (*receivedMessage != null)
    {
        CMessageDetails_DeletingDestructor(*receivedMessage, 1u);
    }
    *receivedMessage = CDeviceComm_GetMessage(comm);
    if (*receivedMessage != null)
    {
        return (int)CMessageDetails_Parse(*receivedMessage);
    }
    return 0;
}

/// <summary>
/// Clears the flag so CDeviceComm_RestoreLongTimeout leaves the short timeout in place.
/// </summary>
internal static void CDeviceComm_SetShortTimeout(CDeviceComm* comm) {
    CPortMan_SetTimeout((CPortMan*)comm, 0, 256u);
    *(sbyte*)((byte*)comm + 299) = 0;
}

/// <summary>
/// The flag at +299 is left unchanged, so a later CDeviceComm_RestoreLongTimeout still brings back
/// the long timeout.
/// </summary>
internal static void CDeviceComm_SetTemporaryShortTimeout(CDeviceComm* comm) {
    CPortMan_SetTimeout((CPortMan*)comm, 0, 256u);
}

/// <summary>
/// Flag +299 records that the configured long timeout is active, so CDeviceComm_RestoreLongTimeout
/// can reapply it after the short timeout was set.
/// </summary>
internal static void CDeviceComm_SetLongTimeout(CDeviceComm* comm) {
    *(sbyte*)((byte*)comm + 299) = 1;
    CPortMan_SetTimeout((CPortMan*)comm, *(int*)((byte*)comm + 312), 30000u);
}

/// <summary>
/// This does nothing after CDeviceComm_SetShortTimeout, because that method cleared the flag.
/// </summary>
internal static void CDeviceComm_RestoreLongTimeout(CDeviceComm* comm) {
    if (*(byte*)((byte*)comm + 299) != 0)
    {
        CDeviceComm_SetLongTimeout(comm);
    }
}

/// <summary>
/// The result is true only when WaitForSingleObject returns 0, that is, when event +344 was
/// signalled within the timeout.
/// </summary>
internal static bool CDeviceComm_WaitForMessage (CDeviceComm* comm, int timeout) {
    return 0u == WaitForSingleObject(*(void**)((byte*)comm + 344), (uint)timeout);
}

internal static bool CDeviceComm_SendByte (CDeviceComm* comm, byte bByte) {
    return CPortMan_Write((CPortMan*)comm, bByte);
}

/// <summary>
/// This is the CRC-16 used by XModem: polynomial 0x1021, start value 0, no reflection, most
/// significant bit first. A count of 0 returns 0, and the ASCII digits 123456789 give 0x31C3. The
/// intermediate value is kept in an int and cut to 16 bits only at the end.
/// </summary>
internal static ushort XModemCrc (byte* ptr, int count) {
    int crc;
    crc = 0;
    while (--count >= 0)
    {
        crc ^= *ptr << 8;
        ptr += sizeof(byte);
        for (int j = 0; j < 8; j++)
        {
            if ((crc & 0x8000) != 0)
            {
                crc = (crc << 1) ^ 0x1021;
            }
            else
            {
                crc = crc << 1;
            }
        }
    }
    return (ushort)(crc & 0xffff);
}

/// <summary>
/// The CHModem layout is: the CDeviceComm at +0, the block size at +4, the last header byte at +8,
/// the last block number at +12, two one-shot flags at +16 and +17, the collector buffer at +1044
/// and the write offset at +1048. The flags are not set here; CHModem_RequestCrcMode sets them.
/// </summary>
internal static CHModem* CHModem_Construct (CHModem* modem, CDeviceComm* pComm) {
    *(int*)((byte*)modem + 4) = 0;
    *(int*)((byte*)modem + 12) = 0;
    *(CDeviceComm**)modem = pComm;
    return modem;
}

internal static void CHModem_Destroy(CHModem* modem) {
}

internal static void CHModem_SendAck(CHModem* modem) {
    CDeviceComm_SendByte(*(CDeviceComm**)modem, 6);
}

/// <summary>
/// Input is purged and the loop sleeps 100 ms until a single-byte read times out (-1). Only then is
/// 21 sent, so the NAK goes out on a quiet line. Input that keeps arriving keeps the loop running.
/// </summary>
internal static void CHModem_PurgeAndNak(CHModem* modem) {
    CDeviceComm* comm = *(CDeviceComm**)modem;
    do
    {
        CPortMan_PurgeInput((CPortMan*)comm);
        Sleep(100u);
    }
    while (-1 != CPortMan_Read((CPortMan*)comm));
    CDeviceComm_SendByte(comm, 21);
}

/// <summary>
/// Byte 67 is sent, both header flags are armed, and the block size and last block number are
/// reset. The first block after this must therefore be numbered 1, or 0, which is treated as a
/// repeat.
/// </summary>
internal static void CHModem_RequestCrcMode(CHModem* modem) {
    CDeviceComm_SendByte(*(CDeviceComm**)modem, 67);
    *(sbyte*)((byte*)modem + 16) = 1;
    *(sbyte*)((byte*)modem + 17) = 1;
    *(int*)((byte*)modem + 4) = 0;
    *(int*)((byte*)modem + 12) = 0;
}

/// <summary>
/// The first loop sends up to 10 CRC-mode requests, repeating one only after a timeout, until a
/// header returns 2 (block start). The second loop reads headers and blocks until 6 (transfer done)
/// or 0 (timeout or overflow). Only 6 gives true. The collector length is set to the write offset
/// at the end in every case.
/// </summary>
internal static bool CHModem_Receive(CHModem* modem, CStringA* pCollector, uint ExpectedBufferSize) {
    int code;
    int attempt;
    code = 0;
    for (attempt = 0; attempt < 10; attempt++)
    {
        if (code == 0)
        {
            CHModem_RequestCrcMode(modem);
        }
        code = CHModem_ReadHeader(modem);
        if (code == 2)
        {
            break;
        }
        if (code != 0)
        {
            CDeviceComm_PostTransferProgress(*(CDeviceComm**)modem);
        }
    }
    *(int*)((byte*)modem + 1048) = CSimpleStringA_GetLength((CSimpleStringA*)pCollector);
    // The buffer gets 1024 spare bytes beyond the expected size. Each block is checked before it
    // is read: with an expected size of 2048 and an empty collector, the capacity is 3072. Three
    // 1024-byte blocks end at offset 3072 and are accepted, while a fourth would reach 4096 >
    // 3072, so the transfer is aborted with a NAK.
    int capacity = (int)ExpectedBufferSize + 1024;
    *(sbyte**)((byte*)modem + 1044) = CSimpleStringA_GetBuffer((CSimpleStringA*)pCollector, capacity);
    do
    {
        if (code != 2)
        {
            code = CHModem_ReadHeader(modem);
        }
        switch (code)
        {
        // Codes 4, 5 and 6 come from headers that carry no data. Code 0 is a timeout. None of
        // these is followed by a block read.
        case 4:
        case 5:
        case 6:
        case 0:
            break;
        default:
            if (capacity < 0 || *(int*)((byte*)modem + 1048) < 0 || *(int*)((byte*)modem + 4) < 0
                || (long)*(int*)((byte*)modem + 1048) + *(int*)((byte*)modem + 4) > capacity)
            {
                CHModem_PurgeAndNak(modem);
                code = 0;
            }
            else
            {
                code = CHModem_ReadBlock(modem);
            }
            break;
        }
        if (code != 0)
        {
            CDeviceComm_PostTransferProgress(*(CDeviceComm**)modem);
        }
    }
    while (code != 6 && code != 0);
    CSimpleStringA_ReleaseBuffer((CSimpleStringA*)pCollector, *(int*)((byte*)modem + 1048));
    return code == 6;
}

/// <summary>
/// The header byte is stored at +8 so CHModem_ReadBlock can check how to advance. Headers 1 and 2
/// set block sizes 128 and 1024 and return 2.
/// </summary>
internal static int CHModem_ReadHeader (CHModem* modem) {
    int result = 2;
    *(int*)((byte*)modem + 8) = CPortMan_Read((CPortMan*)(*(CDeviceComm**)modem));
    int header = *(int*)((byte*)modem + 8);
    switch (header)
    {
    case 1:
        *(int*)((byte*)modem + 4) = 128;
        break;
    case 2:
        *(int*)((byte*)modem + 4) = 1024;
        break;
    // With flag +17 armed, the first header 3 is refused with a NAK (result 4). The next one is
    // acknowledged, ends the transfer with 6 and re-arms the flag.
    case 3:
        if (*(byte*)((byte*)modem + 17) != 0)
        {
            CHModem_PurgeAndNak(modem);
            *(sbyte*)((byte*)modem + 17) = 0;
            result = 4;
        }
        else
        {
            CHModem_SendAck(modem);
            *(sbyte*)((byte*)modem + 17) = 1;
            result = 6;
        }
        break;
    // With flag +16 armed, the first header 4 is refused (result 5) and the flag is cleared. The
    // next one is acknowledged with result 6. The flag stays cleared until the next CRC-mode
    // request.
    case 4:
        if (*(byte*)((byte*)modem + 16) != 0)
        {
            CHModem_PurgeAndNak(modem);
            *(sbyte*)((byte*)modem + 16) = 0;
            result = 5;
        }
        else
        {
            CHModem_SendAck(modem);
            result = 6;
        }
        break;
    case -1:
        result = 0;
        break;
    case 0:
    default:
        CHModem_PurgeAndNak(modem);
        result = 4;
        break;
    }
    return result;
}

/// <summary>
/// The result is 4 after a NAK, 1 for an acknowledged repeat of the last block, and 3 for an
/// acknowledged new block. Only a new block moves the write offset forward, so a repeated block is
/// written over by the one that follows it.
/// </summary>
internal static int CHModem_ReadBlock(CHModem* modem) {
    int result;
    CDeviceComm* comm = *(CDeviceComm**)modem;
    byte* xBuffer;
    xBuffer = (byte*)(*(sbyte**)((byte*)modem + 1044)) + *(int*)((byte*)modem + 1048);
    uint NumberRead;
    NumberRead = (uint)CPortMan_Read((CPortMan*)comm);
    uint NumberReadComplement;
    NumberReadComplement = (uint)CPortMan_Read((CPortMan*)comm);
    int blockNumber = *(int*)((byte*)modem + 12);
    int blockSize = *(int*)((byte*)modem + 4);
    // 4294967295 is a -1 read result (timeout) seen as unsigned.
    if (NumberRead == 4294967295u || NumberReadComplement == 4294967295u)
    {
        CHModem_PurgeAndNak(modem);
        result = 4;
    }
    else if ((NumberRead & 255u) != (~NumberReadComplement & 255u))
    {
        CHModem_PurgeAndNak(modem);
        result = 4;
    }
    else if (((blockNumber + 1) & 255) != (int)(NumberRead & 255u) && (blockNumber & 255) != (int)(NumberRead & 255u))
    {
        CHModem_PurgeAndNak(modem);
        result = 4;
    }
    else
    {
        int Cnt;
        Cnt = 0;
        // Keeps reading until the whole blockSize bytes are in the buffer. A read that brings no
        // bytes (timeout) ends it short, and the CRC check below then refuses the block.
        do
        {
            int chunk = CPortMan_Read((CPortMan*)comm, xBuffer + Cnt, blockSize - Cnt);
            if (chunk <= 0)
            {
                break;
            }
            Cnt += chunk;
        }
        while (Cnt < blockSize);
        ushort crc = XModemCrc(xBuffer, blockSize);
        // The transfer expects the high CRC byte first. A timed-out read (-1) never matches. The
        // non-short-circuit & means both CRC bytes are always read.
        bool highByteOk = CPortMan_Read((CPortMan*)comm) == crc >> 8;
        bool lowByteOk = CPortMan_Read((CPortMan*)comm) == (crc & 255);
        bool crcOk = highByteOk & lowByteOk;
        if (!crcOk)
        {
            CHModem_PurgeAndNak(modem);
            result = 4;
        }
        else if (*(int*)((byte*)modem + 8) == 0)
        {
            CHModem_PurgeAndNak(modem);
            result = 4;
        }
        else
        {
            CHModem_SendAck(modem);
            if ((blockNumber & 255) == (int)(NumberRead & 255u))
            {
                result = 1;
            }
            else
            {
                *(int*)((byte*)modem + 12) = (int)NumberRead;
                // The offset is increased only for headers 1 and 2, by the size that header set.
                if (*(int*)((byte*)modem + 8) == 1 || *(int*)((byte*)modem + 8) == 2)
                {
                    *(int*)((byte*)modem + 1048) = *(int*)((byte*)modem + 1048) + *(int*)((byte*)modem + 4);
                }
                result = 3;
            }
        }
    }
    return result;
}

internal static void CMessageDetails_ClearReady (CMessageDetails* message) {
    *((sbyte*)message + 20) = 0;
}

internal static void CMessageDetails_SetReady (CMessageDetails* message) {
    *((sbyte*)message + 20) = 1;
}

internal static bool CMessageDetails_IsReady (CMessageDetails* message) {
    return *((byte*)message + 20) != 0;
}

internal static void CMessageDetails_Destroy (CMessageDetails* message) {
    CStringA_Destroy((CStringA*)message);
}

/// <summary>
/// Payload type 1 is the default, and the reply byte at +32 starts as 32. An offset of -1 at +8
/// means no payload range has been set yet.
/// </summary>
internal static void CMessageDetails_SetDefaults (CMessageDetails* message) {
    CMessageDetails_ClearReady(message);
    *((sbyte*)message + 4) = 63;
    *((sbyte*)message + 5) = 63;
    *((sbyte*)message + 6) = 0;
    *(int*)((byte*)message + 8) = -1;
    *(int*)((byte*)message + 12) = 0;
    *(int*)((byte*)message + 16) = 1;
    *((sbyte*)message + 32) = 32;
}

/// <summary>
/// The whole string becomes the payload: offset 0, full length, type 1, and the message is marked
/// ready.
/// </summary>
internal static void CMessageDetails_SetWholePayload (CMessageDetails* message) {
    *(int*)((byte*)message + 8) = 0;
    *(int*)((byte*)message + 12) = CSimpleStringA_GetLength((CSimpleStringA*)message);
    *(int*)((byte*)message + 16) = 1;
    CMessageDetails_SetReady(message);
}

internal static void CMessageDetails_SetRejected(CMessageDetails* message) {
    *(int*)((byte*)message + 16) = 4;
}

/// <summary>
/// A message already marked type 4 is returned unparsed. Other messages are split by
/// CMessageDetails_IsReply into reply parsing or bfd.
/// </summary>
internal static CMessageDetails.PayloadType_t CMessageDetails_Parse(CMessageDetails* message) {
    if (*(int*)((byte*)message + 16) == 4)
    {
        return (CMessageDetails.PayloadType_t)(*(int*)((byte*)message + 16));
    }
    if (CMessageDetails_IsReply(message))
    {
        CMessageDetails_ParseReply(message);
    }
    else
    {
        bfd(message);
    }
    return (CMessageDetails.PayloadType_t)(*(int*)((byte*)message + 16));
}

/// <summary>
/// The reply byte is taken two characters before the end, clamped to index 0. For a 3-character
/// reply the index is 1. It is stored at +32 only when it is 5, 6 or 21, so the default 32
/// otherwise stays.
/// </summary>
internal static int CMessageDetails_ParseReply (CMessageDetails* message) {
    *(int*)((byte*)message + 8) = 0;
    *(int*)((byte*)message + 12) = CSimpleStringA_GetLength((CSimpleStringA*)message);
    int replyIndex;
    replyIndex = *(int*)((byte*)message + 12) - 2;
    if (replyIndex < 0)
    {
        replyIndex = 0;
    }
    byte replyByte;
    int replyCode;
    replyByte = (byte)CSimpleStringA_GetAt((CSimpleStringA*)message, replyIndex);
    replyCode = CSimpleStringA_GetAt((CSimpleStringA*)message, replyIndex);
    if (replyCode >= 5 && (replyCode <= 6 || replyCode == 21))
    {
        *((byte*)message + 32) = replyByte;
    }
    CMessageDetails_SetReady(message);
    return *(int*)((byte*)message + 16);
}

/// <summary>
/// Outputs are written only when the message is ready; otherwise *pData and *Length are left as
/// they were. The pointer is moved past the payload offset at +8.
/// </summary>
internal static bool CMessageDetails_GetData (CMessageDetails* message, sbyte** pData, uint* Length) {
    if (CMessageDetails_IsReady(message))
    {
        *pData = CSimpleStringA_GetBuffer((CSimpleStringA*)message, CSimpleStringA_GetLength((CSimpleStringA*)message));
        *pData += *(int*)((byte*)message + 8);
        *Length = (uint)(*(int*)((byte*)message + 12));
    }
    return CMessageDetails_IsReady(message);
}

internal static bool CStringA_Equals (CStringA* str1, sbyte* psz2) {
    return CStringA_Compare(str1, psz2) == 0;
}

internal static void CException_Destroy(CException* exception) {
    CObject_Destroy((CObject*)exception);
}

/// <summary>
/// Two auto-reset events, both unsignalled: the trigger event at +0 and the done event at +4. Each
/// successful wait consumes its signal.
/// </summary>
internal static CActionEvent* CActionEvent_Construct (CActionEvent* actionEvent) {
    *(void**)actionEvent = CreateEventW(null, 0, 0, null);
    *(void**)((byte*)actionEvent + 4) = CreateEventW(null, 0, 0, null);
    return actionEvent;
}

internal static void CActionEvent_Destroy (CActionEvent* actionEvent) {
    CloseHandle(*(void**)actionEvent);
    CloseHandle(*(void**)((byte*)actionEvent + 4));
}

internal static void CActionEvent_Reset (CActionEvent* actionEvent) {
    ResetEvent(*(void**)actionEvent);
    ResetEvent(*(void**)((byte*)actionEvent + 4));
}

/// <summary>
/// The done event is cleared before the trigger is set, so CActionEvent_WaitForDone then waits for
/// a SignalDone that comes after this trigger.
/// </summary>
internal static void CActionEvent_Trigger (CActionEvent* actionEvent) {
    ResetEvent(*(void**)((byte*)actionEvent + 4));
    SetEvent(*(void**)actionEvent);
}

internal static uint CActionEvent_WaitForTrigger (CActionEvent* actionEvent, uint dwMilliseconds) {
    return WaitForSingleObject(*(void**)actionEvent, dwMilliseconds);
}

internal static void CActionEvent_SignalDone (CActionEvent* actionEvent) {
    SetEvent(*(void**)((byte*)actionEvent + 4));
}

internal static uint CActionEvent_WaitForDone (CActionEvent* actionEvent, uint dwMilliseconds) {
    return WaitForSingleObject(*(void**)((byte*)actionEvent + 4), dwMilliseconds);
}

internal static void* CDcb_DeletingDestructor (CDcb* dcb, uint flags) {
    CDcb_Destroy(dcb);
    if ((flags & 1u) != 0u)
    {
        ays(dcb);
    }
    return dcb;
}

internal static CRuntimeClass* bfx() {
    return cmm();
}

/// <summary>
/// Each mode turns on one of three switches through awi, awf or awe, then applies awk or awl and
/// awu or awv. RtsDtrEnable clears all three switches and writes 1 to +8 and +12 directly instead.
/// </summary>
internal static void CDcb_PutFlowControl(CDcb* dcb, CDcb.Flows_t newval) {
    switch (newval)
    {
    case CDcb.Flows_t.None:
        {
            awi(dcb, 0);
            awf(dcb, 0);
            awe(dcb, 0);
            awk(dcb);
            awu(dcb);
        }
        break;
    case CDcb.Flows_t.RtsCts:
        {
            awi(dcb, 1);
            awf(dcb, 0);
            awe(dcb, 0);
            awk(dcb);
            awu(dcb);
        }
        break;
    case CDcb.Flows_t.DtrDsr:
        {
            awi(dcb, 0);
            awf(dcb, 1);
            awe(dcb, 0);
            awl(dcb);
            awu(dcb);
        }
        break;
    case CDcb.Flows_t.XonXoff:
        {
            awi(dcb, 0);
            awf(dcb, 0);
            awe(dcb, 1);
            awk(dcb);
            awv(dcb);
        }
        break;
    case CDcb.Flows_t.RtsDtrEnable:
        {
            awi(dcb, 0);
            awf(dcb, 0);
            awe(dcb, 0);
            *(int*)((byte*)dcb + 8) = 1;
            *(int*)((byte*)dcb + 12) = 1;
        }
        break;
    }
}

/// <summary>
/// The checks run in a fixed order and the first that holds wins, so when several are true, RtsCts
/// comes before DtrDsr, XonXoff and RtsDtrEnable.
/// </summary>
internal static CDcb.Flows_t CDcb_GetFlowControl(CDcb* dcb) {
    if (awd(dcb))
    {
        return CDcb.Flows_t.RtsCts;
    }
    if (axe(dcb))
    {
        return CDcb.Flows_t.DtrDsr;
    }
    if (axd(dcb))
    {
        return CDcb.Flows_t.XonXoff;
    }
    if (axf(dcb))
    {
        return CDcb.Flows_t.RtsDtrEnable;
    }
    return CDcb.Flows_t.None;
}

/// <summary>
/// bgt is called only when axx is false, and the result is true if either holds.
/// </summary>
internal static bool bgu(CDcb* dcb) {
    if (!axx(dcb) && !bgt(dcb))
    {
        return false;
    }
    return true;
}

/// <summary>
/// The post happens only when a window handle is stored at +68. The string pointer from +20 is
/// passed as lParam, and the result is always true.
/// </summary>
internal static bool bgv(CDcb* dcb) {
    if (*(int*)((byte*)dcb + 68) != 0)
    {
        PostMessageW(*(HWND__**)((byte*)dcb + 68), 32879u, 0u, CSimpleStringW_GetString((CSimpleStringW*)((byte*)dcb + 20)));
    }
    return true;
}

/// <summary>
/// The application object pointer is read from offset 4 of the module state.
/// </summary>
internal static CWinApp* AfxGetApp() {
    return *(CWinApp**)((byte*)AfxGetModuleState() + 4);
}

internal static CObject* bgw(CObject* obj) {
    return obj;
}

internal static int CSyncObject_Unlock(CSyncObject* syncObject, int lCount, int* lpPrevCount) {
    return 1;
}

internal static void bgy(CSingleLock* singleLock) {
    cmu(singleLock);
}

/// <summary>
/// dwTimeout is not used; the call goes to the one-argument overload.
/// </summary>
internal static int CCriticalSection_Lock(CCriticalSection* section, uint dwTimeout) {
    return CCriticalSection_Lock(section);
}

internal static int CCriticalSection_Unlock(CCriticalSection* section) {
    LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)section + 8));
    return 1;
}

internal static void* CPortMan_DeletingDestructor (CPortMan* portMan, uint flags) {
    CPortMan_Destroy(portMan);
    if ((flags & 1u) != 0u)
    {
        ays(portMan);
    }
    return portMan;
}

/// <summary>
/// The section pointer is stored at offset 0 and the section is locked at construction.
/// </summary>
internal static CCriticalSectionAuto* CCriticalSectionAuto_Construct(CCriticalSectionAuto* autoLock, CCriticalSection* CritSection) {
    *(CCriticalSection**)autoLock = CritSection;
    CCriticalSection_Lock(*(CCriticalSection**)autoLock);
    return autoLock;
}

/// <summary>
/// The buffer is reinterpreted as sbyte* and passed to the sbyte* overload with the same length.
/// </summary>
internal static int CPortMan_Read (CPortMan* portMan, byte* pBlock, int nMaxLength) {
    return CPortMan_Read(portMan, (sbyte*)pBlock, nMaxLength);
}

internal static int bhp (CPortMan* portMan, byte* pBlock, int nMaxLength) {
    return bhp(portMan, (sbyte*)pBlock, nMaxLength);
}
}
