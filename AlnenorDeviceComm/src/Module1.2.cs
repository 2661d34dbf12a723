using System.Security;

using ATL;

internal unsafe partial class Module1 {
private enum EchoState
{
    WaitingForReply,
    WaitingForTerminator,
    Finished
}

internal static void bbc (AlnenorDeviceComm.CMessageDetails* message) {
    *(int*)((byte*)message + 16) = 5;
}

internal static AlnenorDeviceComm.CMessageDetails* bbd (AlnenorDeviceComm.CAsyncParser* parser) {
    AlnenorDeviceComm.CMessageDetails* result;
    result = bbb((AlnenorDeviceComm.CMessageFifoA*)((byte*)parser + 52));
    return result;
}

internal static void bbh(MessagePtrList* list) {
    bbi((MessagePtrListBase*)list);
}

internal static void bbi(MessagePtrListBase* list) {
    cll((CPtrList*)list);
}

/// <summary>
/// Holds the parser's critical section while freeing the partial message and clearing both strings,
/// so the receive thread never sees half-reset state.
/// </summary>
internal static void bbk(AlnenorDeviceComm.CAsyncParser* parser) {
    EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)parser + 108));
    AlnenorDeviceComm.CMessageDetails* message = *(AlnenorDeviceComm.CMessageDetails**)((byte*)parser + 48);
    if (message != null)
    {
        bbl(message, 1u);
    }
    *(AlnenorDeviceComm.CMessageDetails**)((byte*)parser + 48) = null;
    ckx((CSimpleStringA*)((byte*)parser + 12));
    ckx((CSimpleStringA*)((byte*)parser + 4));
    *(int*)parser = 0;
    LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)parser + 108));
}

internal static void* bbl (AlnenorDeviceComm.CMessageDetails* message, uint flags) {
    bev(message);
    if ((flags & 1u) != 0u)
    {
        delete((void*)message);
    }
    return (void*)message;
}

/// <summary>
/// Files the finished message. When ayl holds, it goes to the FIFO at +52 and bit 32 is returned;
/// otherwise it goes to the FIFO at +80 and 2 is returned. In both cases the parser goes back to
/// state 0 without a current message.
/// </summary>
internal static int bbp (AlnenorDeviceComm.CAsyncParser* parser) {
    int result = 0;
    AlnenorDeviceComm.CMessageDetails* message = *(AlnenorDeviceComm.CMessageDetails**)((byte*)parser + 48);
    bfc(message);
    if (ayl(message))
    {
        bba((AlnenorDeviceComm.CMessageFifoA*)((byte*)parser + 52), message);
        result = 32;
    }
    else
    {
        bba((AlnenorDeviceComm.CMessageFifoA*)((byte*)parser + 80), message);
        result = 2;
    }
    *(AlnenorDeviceComm.CMessageDetails**)((byte*)parser + 48) = null;
    *(int*)parser = 0;
    return result;
}

/// <summary>
/// A failed transfer is still queued, at +80 and marked type 4, so the receiver sees it. Returns
/// bit 512.
/// </summary>
internal static int bbq (AlnenorDeviceComm.CAsyncParser* parser) {
    AlnenorDeviceComm.CMessageDetails* message = *(AlnenorDeviceComm.CMessageDetails**)((byte*)parser + 48);
    bfc(message);
    bfb(message);
    bba((AlnenorDeviceComm.CMessageFifoA*)((byte*)parser + 80), message);
    *(AlnenorDeviceComm.CMessageDetails**)((byte*)parser + 48) = null;
    *(int*)parser = 0;
    return 512;
}

internal static uint bbt (AlnenorDeviceComm.CAsyncParser* parser) {
    return (uint)(*(int*)((byte*)parser + 8));
}

internal static bool bbu (AlnenorDeviceComm.CAsyncParser* parser, AlnenorDeviceComm.CMessageDetails* pReceivedMessage) {
    bbc(pReceivedMessage);
    bba((AlnenorDeviceComm.CMessageFifoA*)((byte*)parser + 80), pReceivedMessage);
    return true;
}

internal static __POSITION* bbw (MessagePtrList* list, AlnenorDeviceComm.CMessageDetails* newElement) {
    __POSITION* result = clj((CPtrList*)list, (void*)newElement);
    return result;
}

internal static AlnenorDeviceComm.CMessageDetails* bbx (MessagePtrListBase* list) {
    AlnenorDeviceComm.CMessageDetails* result = (AlnenorDeviceComm.CMessageDetails*)cli((CPtrList*)list);
    return result;
}

internal static void bcb(CObject* obj, CDumpContext* dc) {
}

internal static void bcc(CObject* obj) {
}

internal static void bcd(CObject* obj, CArchive* ar) {
}

internal static int bce (CPtrList* list) {
    return *(int*)((byte*)list + 12) == 0 ? 1 : 0;
}

internal static sbyte* __insecure_strcpy(sbyte* _Dest, sbyte* _Source) {
    sbyte* result;
    result = strcpy(_Dest, _Source);
    return result;
}

internal static sbyte* bck(sbyte** _Dest, sbyte* _Source) {
    sbyte* result;
    result = __insecure_strcpy(*_Dest, _Source);
    return result;
}

internal static AlnenorDeviceComm.CMessageDetails* bcl (AlnenorDeviceComm.CAsyncParser* parser) {
    AlnenorDeviceComm.CMessageDetails* result;
    result = bbb((AlnenorDeviceComm.CMessageFifoA*)((byte*)parser + 80));
    return result;
}

internal static void* bcp (AlnenorDeviceComm.CHModem* modem, uint flags) {
    bek(modem);
    if ((flags & 1u) != 0u)
    {
        delete((void*)modem);
    }
    return (void*)modem;
}

internal static void* bcq (AlnenorDeviceComm.CAsyncParser* parser, uint flags) {
    bbj(parser);
    if ((flags & 1u) != 0u)
    {
        delete((void*)parser);
    }
    return (void*)parser;
}

/// <summary>
/// Waits for ACK, NAK or ENQ and returns true only for ACK. A negative read (timeout) ends the wait
/// with false, and zero bytes are skipped.
/// </summary>
internal static bool bcr(AlnenorDeviceComm.CDeviceComm* comm) {
    int received = 0;
    while (received == 0)
    {
        received = bho((CPortMan*)comm);
        if (received == 6 || received == 21 || received == 5)
        {
            if (*(byte*)((byte*)comm + 296) != 0)
            {
                bho((CPortMan*)comm);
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
/// Same as the ACK wait, but succeeds on CR (13) and records every byte received in the string at
/// +304.
/// </summary>
internal static bool bcs (AlnenorDeviceComm.CDeviceComm* comm) {
    int received = 0;
    while (received == 0)
    {
        received = bho((CPortMan*)comm);
        if (received >= 0)
        {
            clp((CSimpleStringA*)((byte*)comm + 304), (sbyte)received);
        }
        if (received == 13 || received == 21 || received == 5)
        {
            if (*(byte*)((byte*)comm + 296) != 0)
            {
                bho((CPortMan*)comm);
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
/// Waits for a reply byte (ACK, ENQ or NAK) followed by the terminator '!' or '.'. Every byte is
/// echoed into the string at +304. Read timeouts are tolerated up to ExtraTimeout times.
/// </summary>
internal static bool bct (AlnenorDeviceComm.CDeviceComm* comm, int ExtraTimeout) {
    ckx((CSimpleStringA*)((byte*)comm + 304));
    int received = 0;
    EchoState state = EchoState.WaitingForReply;
    bool success = true;
    while (state != EchoState.Finished)
    {
        received = bho((CPortMan*)comm);
        if (received < 0)
        {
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
            clp((CSimpleStringA*)((byte*)comm + 304), (sbyte)received);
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
                    // When flag +296 is set, the byte that follows each reply or terminator is
                    // read and thrown away.
                    if (state == EchoState.WaitingForTerminator && *(byte*)((byte*)comm + 296) != 0)
                    {
                        bho((CPortMan*)comm);
                    }
                }
            }
            else
            {
                // Any other nonzero byte after a reply goes back to waiting for a reply. Zero
                // bytes are ignored.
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
                    bho((CPortMan*)comm);
                }
            }
        }
    }
    // Success needs both an ACK and a terminator. An ENQ or NAK clears success even if the
    // terminator arrives.
    if (received == 33 || received == 46)
    {
        if (success)
        {
            return true;
        }
    }
    return false;
}

internal static bool bcu (AlnenorDeviceComm.CDeviceComm* comm) {
    bool result = false;
    // Waits at most 5000 ms for the event raised on result bit 32.
    if (0u == WaitForSingleObject(*(void**)((byte*)comm + 340), 5000u))
    {
        result = bbr(*(AlnenorDeviceComm.CAsyncParser**)((byte*)comm + 308), (CStringA*)((byte*)comm + 304));
    }
    return result;
}

internal static void bcw(AlnenorDeviceComm.CDeviceComm* comm) {
    ResetEvent(*(void**)((byte*)comm + 344));
    ResetEvent(*(void**)((byte*)comm + 340));
    bbm(*(AlnenorDeviceComm.CAsyncParser**)((byte*)comm + 308));
    ckx((CSimpleStringA*)((byte*)comm + 304));
}

internal static bool bdg (AlnenorDeviceComm.CDeviceComm* comm, bool newval) {
    bool result = true;
    *(bool*)((byte*)comm + 297) = newval;
    if (axg((CDcb*)comm))
    {
        result = bdh(comm);
    }
    return result;
}

/// <summary>
/// Order matters: port settings and timeouts are applied before flag +297 is set through bdg.
/// </summary>
internal static bool bdi (AlnenorDeviceComm.CDeviceComm* comm) {
    bool result = false;
    bja((CPortMan*)comm, *(int*)((byte*)comm + 316), 822083928u);
    bdw(comm);
    biu((CPortMan*)comm);
    result = bdg(comm, true);
    return result;
}

internal static bool bdj (AlnenorDeviceComm.CDeviceComm* comm) {
    bdg(comm, false);
    bool b;
    b = biv((CPortMan*)comm, false);
    return b;
}

internal static bool bdk (AlnenorDeviceComm.CDeviceComm* comm) {
    bool result;
    result = bvz((CPortManGui*)comm, true);
    if (result)
    {
        result = bdi(comm);
    }
    return result;
}

/// <summary>
/// Status bit 268435456 makes the handler run bdh before the status is forwarded.
/// </summary>
internal static bool bdl (AlnenorDeviceComm.CDeviceComm* comm, uint dwStatus, uint dwDetail) {
    if ((dwStatus & 268435456u) != 0u)
    {
        bdh(comm);
    }
    bool result;
    result = bdp(comm, dwStatus, (int)dwDetail);
    return result;
}

/// <summary>
/// Serial receive callback. Result bit 4 means a transfer is starting and runs it here, on the
/// receive thread. Bit 32 wakes bcu. Bits 512, 8 and 2 (mask 522) announce a message; if posting
/// fails, event +344 is set instead.
/// </summary>
internal static bool bdm (AlnenorDeviceComm.CDeviceComm* comm, byte* RxChar, uint nLength) {
    int c;
    AlnenorDeviceComm.CAsyncParser* parser = *(AlnenorDeviceComm.CAsyncParser**)((byte*)comm + 308);
    if (*(byte*)((byte*)comm + 298) != 0)
    {
        c = bbn(parser, RxChar, nLength);
        if ((c & 4) != 0)
        {
            c = bdn(comm);
        }
    }
    else
    {
        bbu(parser, RxChar, nLength);
        c = 8;
    }
    if ((c & 32) != 0)
    {
        SetEvent(*(void**)((byte*)comm + 340));
    }
    if ((c & 522) != 0 && !bdq(comm, 0u, 0))
    {
        SetEvent(*(void**)((byte*)comm + 344));
    }
    return false;
}

internal static int bdn (AlnenorDeviceComm.CDeviceComm* comm) {
    int d;
    AlnenorDeviceComm.CAsyncParser* parser = *(AlnenorDeviceComm.CAsyncParser**)((byte*)comm + 308);
    if (beo(*(AlnenorDeviceComm.CHModem**)((byte*)comm + 336), bbs(parser), bbt(parser)))
    {
        d = bbp(parser);
    }
    else
    {
        d = bbq(parser);
    }
    return d;
}

internal static void bdo (AlnenorDeviceComm.CDeviceComm* comm) {
    bdp(comm, 1073741824u, 0);
}

/// <summary>
/// Posts only when both the window handle and message id are nonzero. A false result lets callers
/// fall back to another signal.
/// </summary>
internal static bool bdp (AlnenorDeviceComm.CDeviceComm* comm, uint wParam, int lParam) {
    if (*(int*)((byte*)comm + 320) != 0 && *(int*)((byte*)comm + 328) != 0)
    {
        PostMessageW(*(HWND__**)((byte*)comm + 320), (uint)(*(int*)((byte*)comm + 328)), wParam, lParam);
        return true;
    }
    return false;
}

internal static bool bdq (AlnenorDeviceComm.CDeviceComm* comm, uint wParam, int lParam) {
    if (*(int*)((byte*)comm + 320) != 0 && *(int*)((byte*)comm + 324) != 0)
    {
        PostMessageW(*(HWND__**)((byte*)comm + 320), (uint)(*(int*)((byte*)comm + 324)), wParam, lParam);
        return true;
    }
    return false;
}

internal static AlnenorDeviceComm.CMessageDetails* bdr (AlnenorDeviceComm.CDeviceComm* comm) {
    AlnenorDeviceComm.CMessageDetails* result;
    result = bcl(*(AlnenorDeviceComm.CAsyncParser**)((byte*)comm + 308));
    return result;
}

/// <summary>
/// Frees the previously held message before taking the next. An empty queue leaves null and returns
/// 0.
/// </summary>
internal static int bds (AlnenorDeviceComm.CDeviceComm* comm) {
    AlnenorDeviceComm.CMessageDetails** receivedMessage = (AlnenorDeviceComm.CMessageDetails**)((byte*)comm + 332);
    if (*receivedMessage != null)
    {
        bbl(*receivedMessage, 1u);
    }
    *receivedMessage = bdr(comm);
    if (*receivedMessage != null)
    {
        return (int)bfc(*receivedMessage);
    }
    return 0;
}

/// <summary>
/// Clears the flag so bdx leaves the short timeout in place.
/// </summary>
internal static void bdu(AlnenorDeviceComm.CDeviceComm* comm) {
    biz((CPortMan*)comm, 0, 256u);
    *(sbyte*)((byte*)comm + 299) = 0;
}

internal static void bdv(AlnenorDeviceComm.CDeviceComm* comm) {
    biz((CPortMan*)comm, 0, 256u);
}

/// <summary>
/// Flag +299 records that the configured long timeout is active, so bdx can reapply it after the
/// short timeout was set.
/// </summary>
internal static void bdw(AlnenorDeviceComm.CDeviceComm* comm) {
    *(sbyte*)((byte*)comm + 299) = 1;
    biz((CPortMan*)comm, *(int*)((byte*)comm + 312), 30000u);
}

internal static void bdx(AlnenorDeviceComm.CDeviceComm* comm) {
    if (*(byte*)((byte*)comm + 299) != 0)
    {
        bdw(comm);
    }
}

internal static bool bdy (AlnenorDeviceComm.CDeviceComm* comm, int timeout) {
    return 0u == WaitForSingleObject(*(void**)((byte*)comm + 344), (uint)timeout);
}

internal static bool bea (AlnenorDeviceComm.CDeviceComm* comm, byte bByte) {
    bool result;
    result = bhq((CPortMan*)comm, bByte);
    return result;
}

/// <summary>
/// CRC-16 with polynomial 0x1021, initial value 0 and no final XOR. This is the XModem CRC; for
/// "123456789" it gives 0x31C3, and for count 0 it gives 0.
/// </summary>
internal static ushort bei (byte* ptr, int count) {
    int w;
    w = 0;
    while (--count >= 0)
    {
        w ^= *ptr << 8;
        ptr += sizeof(byte);
        for (int j = 0; j < 8; j++)
        {
            if ((w & 0x8000) != 0)
            {
                w = (w << 1) ^ 0x1021;
            }
            else
            {
                w = w << 1;
            }
        }
    }
    return (ushort)(w & 0xffff);
}

internal static AlnenorDeviceComm.CHModem* bej (AlnenorDeviceComm.CHModem* modem, AlnenorDeviceComm.CDeviceComm* pComm) {
    *(int*)((byte*)modem + 4) = 0;
    *(int*)((byte*)modem + 12) = 0;
    *(AlnenorDeviceComm.CDeviceComm**)modem = pComm;
    return modem;
}

internal static void bek(AlnenorDeviceComm.CHModem* modem) {
}

internal static void bel(AlnenorDeviceComm.CHModem* modem) {
    bea(*(AlnenorDeviceComm.CDeviceComm**)modem, (byte)6);
}

/// <summary>
/// Discards input until a read times out (-1), pausing 100 ms between purges, so the NAK is sent on
/// a quiet line. It then sends NAK (21).
/// </summary>
internal static void bem(AlnenorDeviceComm.CHModem* modem) {
    AlnenorDeviceComm.CDeviceComm* comm = *(AlnenorDeviceComm.CDeviceComm**)modem;
    do
    {
        bic((CPortMan*)comm);
        Sleep(100u);
    }
    while (-1 != bho((CPortMan*)comm));
    bea(comm, (byte)21);
}

/// <summary>
/// Sends 'C' to request CRC mode and resets both end-of-transfer flags, the block size and the last
/// block number.
/// </summary>
internal static void ben(AlnenorDeviceComm.CHModem* modem) {
    bea(*(AlnenorDeviceComm.CDeviceComm**)modem, (byte)67);
    *(sbyte*)((byte*)modem + 16) = 1;
    *(sbyte*)((byte*)modem + 17) = 1;
    *(int*)((byte*)modem + 4) = 0;
    *(int*)((byte*)modem + 12) = 0;
}

/// <summary>
/// Receives one XModem-CRC transfer into pCollector and returns true only when the sender's end of
/// transfer was acknowledged (code 6). Each 'C' poll is retried up to 10 times until a header byte
/// arrives (code 2).
/// </summary>
internal static bool beo(AlnenorDeviceComm.CHModem* modem, CStringA* pCollector, uint ExpectedBufferSize) {
    int c;
    int d;
    c = 0;
    for (d = 0; d < 10; d++)
    {
        if (c == 0)
        {
            ben(modem);
        }
        c = bep(modem);
        if (c == 2)
        {
            break;
        }
        if (c != 0)
        {
            bdo(*(AlnenorDeviceComm.CDeviceComm**)modem);
        }
    }
    uint size = (uint)cko((CSimpleStringA*)pCollector);
    *(int*)((byte*)modem + 1048) = (int)size;
    // Room for one extra 1024-byte block past the expected size. For example, 4096 expected gives
    // a capacity of 5120, so a block that ends past the expected size still fits.
    int capacity = (int)ExpectedBufferSize + 1024;
    *(sbyte**)((byte*)modem + 1044) = ckz((CSimpleStringA*)pCollector, capacity);
    do
    {
        if (c != 2)
        {
            c = bep(modem);
        }
        switch (c)
        {
        case 4:
        case 5:
        case 6:
        case 0:
            break;
        default:
            // A block is stored only if the bytes already written plus this block's size stay
            // within capacity. The long addition keeps the sum from overflowing. Otherwise the
            // line is drained and the block refused with a NAK.
            if (capacity < 0 || *(int*)((byte*)modem + 1048) < 0 || *(int*)((byte*)modem + 4) < 0
                || (long)*(int*)((byte*)modem + 1048) + *(int*)((byte*)modem + 4) > capacity)
            {
                bem(modem);
                c = 0;
            }
            else
            {
                c = beq(modem);
            }
            break;
        }
        if (c != 0)
        {
            bdo(*(AlnenorDeviceComm.CDeviceComm**)modem);
        }
    }
    while (c != 6 && c != 0);
    // Truncates the collector to the bytes actually accepted, dropping the spare capacity reserved
    // above.
    clb((CSimpleStringA*)pCollector, *(int*)((byte*)modem + 1048));
    return c == 6;
}

/// <summary>
/// Reads one header byte. 1 selects a 128-byte block and 2 a 1024-byte block; both return 2 so the
/// caller reads the block body. -1 (nothing received) returns 0, and an unknown byte is drained and
/// NAKed (4).
/// </summary>
internal static int bep (AlnenorDeviceComm.CHModem* modem) {
    int result = 2;
    *(int*)((byte*)modem + 8) = bho((CPortMan*)(*(AlnenorDeviceComm.CDeviceComm**)modem));
    int header = *(int*)((byte*)modem + 8);
    switch (header)
    {
    case 1:
        *(int*)((byte*)modem + 4) = 128;
        break;
    case 2:
        *(int*)((byte*)modem + 4) = 1024;
        break;
    case 3:
        if (*(byte*)((byte*)modem + 17) != 0)
        {
            bem(modem);
            *(sbyte*)((byte*)modem + 17) = 0;
            result = 4;
        }
        else
        {
            bel(modem);
            *(sbyte*)((byte*)modem + 17) = 1;
            result = 6;
        }
        break;
    // The first byte 4 is refused with a drain and NAK, and only a repeated one is ACKed (6). Flag
    // +16 records that the first one was already seen. Byte 3 follows the same pattern with flag
    // +17.
    case 4:
        if (*(byte*)((byte*)modem + 16) != 0)
        {
            bem(modem);
            *(sbyte*)((byte*)modem + 16) = 0;
            result = 5;
        }
        else
        {
            bel(modem);
            result = 6;
        }
        break;
    case -1:
        result = 0;
        break;
    case 0:
    default:
        bem(modem);
        result = 4;
        break;
    }
    return result;
}

/// <summary>
/// Validates and stores one block whose size was set by the preceding header. Returns 1 for a
/// repeated block, which is ACKed but not stored, 3 for a new block, and 4 after a drain and NAK.
/// </summary>
internal static int beq(AlnenorDeviceComm.CHModem* modem) {
    int result;
    AlnenorDeviceComm.CDeviceComm* comm = *(AlnenorDeviceComm.CDeviceComm**)modem;
    byte* xBuffer;
    xBuffer = (byte*)(*(sbyte**)((byte*)modem + 1044)) + *(int*)((byte*)modem + 1048);
    uint NumberRead;
    NumberRead = (uint)bho((CPortMan*)comm);
    uint NumberReadComplement;
    NumberReadComplement = (uint)bho((CPortMan*)comm);
    int blockNumber = *(int*)((byte*)modem + 12);
    int blockSize = *(int*)((byte*)modem + 4);
    // 4294967295 is a -1 read result (timeout) seen as unsigned.
    if (NumberRead == 4294967295u || NumberReadComplement == 4294967295u)
    {
        bem(modem);
        result = 4;
    }
    else if ((NumberRead & 255u) != (~NumberReadComplement & 255u))
    {
        bem(modem);
        result = 4;
    }
    else if (((blockNumber + 1) & 255) != (int)(NumberRead & 255u) && (blockNumber & 255) != (int)(NumberRead & 255u))
    {
        bem(modem);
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
            int chunk = bho((CPortMan*)comm, xBuffer + Cnt, blockSize - Cnt);
            if (chunk <= 0)
            {
                break;
            }
            Cnt += chunk;
        }
        while (Cnt < blockSize);
        // The CRC is sent high byte first and then low byte, and both must match.
        ushort crc = bei(xBuffer, blockSize);
        bool highByteOk = bho((CPortMan*)comm) == crc >> 8;
        bool lowByteOk = bho((CPortMan*)comm) == (crc & 255);
        bool Result = highByteOk & lowByteOk;
        if (!Result)
        {
            bem(modem);
            result = 4;
        }
        else if (*(int*)((byte*)modem + 8) == 0)
        {
            bem(modem);
            result = 4;
        }
        else
        {
            bel(modem);
            // If the number equals the last block, the sender missed our ACK. The block is
            // acknowledged again without advancing the write offset.
            if ((blockNumber & 255) == (int)(NumberRead & 255u))
            {
                result = 1;
            }
            else
            {
                *(int*)((byte*)modem + 12) = (int)NumberRead;
                // Only data-block headers advance the write offset, by 128 or 1024.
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

internal static void ber (AlnenorDeviceComm.CMessageDetails* message) {
    *((sbyte*)message + 20) = 0;
}

internal static void bes (AlnenorDeviceComm.CMessageDetails* message) {
    *((sbyte*)message + 20) = 1;
}

internal static bool bet (AlnenorDeviceComm.CMessageDetails* message) {
    return *((byte*)message + 20) != 0;
}

internal static void bev (AlnenorDeviceComm.CMessageDetails* message) {
    ckq((CStringA*)message);
}

/// <summary>
/// Defaults: '??' code, offset -1, length 0, type 1, not ready, reply byte ' '.
/// </summary>
internal static void bew (AlnenorDeviceComm.CMessageDetails* message) {
    ber(message);
    *((sbyte*)message + 4) = 63;
    *((sbyte*)message + 5) = 63;
    *((sbyte*)message + 6) = 0;
    *(int*)((byte*)message + 8) = -1;
    *(int*)((byte*)message + 12) = 0;
    *(int*)((byte*)message + 16) = 1;
    *((sbyte*)message + 32) = 32;
}

internal static void bez (AlnenorDeviceComm.CMessageDetails* message) {
    *(int*)((byte*)message + 8) = 0;
    *(int*)((byte*)message + 12) = cko((CSimpleStringA*)message);
    *(int*)((byte*)message + 16) = 1;
    bes(message);
}

internal static void bfb(AlnenorDeviceComm.CMessageDetails* message) {
    *(int*)((byte*)message + 16) = 4;
}

/// <summary>
/// Type 4 (rejected) is kept as set and the message is not reparsed.
/// </summary>
internal static AlnenorDeviceComm.CMessageDetails.PayloadType_t bfc(AlnenorDeviceComm.CMessageDetails* message) {
    if (*(int*)((byte*)message + 16) == 4)
    {
        return (AlnenorDeviceComm.CMessageDetails.PayloadType_t)(*(int*)((byte*)message + 16));
    }
    if (ayl(message))
    {
        bfe(message);
    }
    else
    {
        bfd(message);
    }
    return (AlnenorDeviceComm.CMessageDetails.PayloadType_t)(*(int*)((byte*)message + 16));
}

/// <summary>
/// The byte two before the end is taken as the reply code; for lengths below 2 index 0 is used
/// instead. It is kept at +32 only when it is 5, 6 or 21.
/// </summary>
internal static int bfe (AlnenorDeviceComm.CMessageDetails* message) {
    *(int*)((byte*)message + 8) = 0;
    *(int*)((byte*)message + 12) = cko((CSimpleStringA*)message);
    int c;
    c = *(int*)((byte*)message + 12) - 2;
    if (c < 0)
    {
        c = 0;
    }
    byte g;
    int e;
    g = (byte)cky((CSimpleStringA*)message, c);
    e = cky((CSimpleStringA*)message, c);
    if (e >= 5 && (e <= 6 || e == 21))
    {
        *((byte*)message + 32) = g;
    }
    bes(message);
    return *(int*)((byte*)message + 16);
}

/// <summary>
/// Gives out data only once the message is marked ready; pData points offset +8 into the string.
/// </summary>
internal static bool bfh (AlnenorDeviceComm.CMessageDetails* message, sbyte** pData, uint* Length) {
    if (bet(message))
    {
        *pData = ckz((CSimpleStringA*)message, cko((CSimpleStringA*)message));
        *pData += *(int*)((byte*)message + 8);
        *Length = (uint)(*(int*)((byte*)message + 12));
    }
    return bet(message);
}

internal static bool bfi (CStringA* str1, sbyte* psz2) {
    return clw(str1, psz2) == 0;
}

internal static void bfj(CException* exception) {
    ayt((CObject*)exception);
}

internal static CActionEvent* bfo (CActionEvent* actionEvent) {
    *(void**)actionEvent = CreateEventW(null, 0, 0, null);
    *(void**)((byte*)actionEvent + 4) = CreateEventW(null, 0, 0, null);
    return actionEvent;
}

internal static void bfp (CActionEvent* actionEvent) {
    CloseHandle(*(void**)actionEvent);
    CloseHandle(*(void**)((byte*)actionEvent + 4));
}

internal static void bfq (CActionEvent* actionEvent) {
    ResetEvent(*(void**)actionEvent);
    ResetEvent(*(void**)((byte*)actionEvent + 4));
}

/// <summary>
/// Clears the second event before signalling the first, so a waiter on the second cannot see a
/// stale signal.
/// </summary>
internal static void bfr (CActionEvent* actionEvent) {
    ResetEvent(*(void**)((byte*)actionEvent + 4));
    SetEvent(*(void**)actionEvent);
}

internal static uint bfs (CActionEvent* actionEvent, uint dwMilliseconds) {
    return WaitForSingleObject(*(void**)actionEvent, dwMilliseconds);
}

internal static void bft (CActionEvent* actionEvent) {
    SetEvent(*(void**)((byte*)actionEvent + 4));
}

internal static uint bfu (CActionEvent* actionEvent, uint dwMilliseconds) {
    return WaitForSingleObject(*(void**)((byte*)actionEvent + 4), dwMilliseconds);
}

internal static void* bfv (CDcb* dcb, uint flags) {
    axz(dcb);
    if ((flags & 1u) != 0u)
    {
        ays((void*)dcb);
    }
    return (void*)dcb;
}

internal static CRuntimeClass* bfx() {
    return cmm();
}

/// <summary>
/// Each mode enables one handshake and disables the other two. The last mode writes the two DCB
/// fields directly.
/// </summary>
internal static void bgh(CDcb* dcb, CDcb.Flows_t newval) {
    CDcb.Flows_t c;
    c = newval;
    switch (c)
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
/// Checked in this order, so when several handshakes are set the first match wins.
/// </summary>
internal static CDcb.Flows_t bgh(CDcb* dcb) {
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

internal static bool bgu(CDcb* dcb) {
    if (!axx(dcb) && !bgt(dcb))
    {
        return false;
    }
    return true;
}

internal static bool bgv(CDcb* dcb) {
    if (*(int*)((byte*)dcb + 68) != 0)
    {
        PostMessageW(*(HWND__**)((byte*)dcb + 68), 32879u, 0u, cks((CSimpleStringW*)((byte*)dcb + 20)));
    }
    return true;
}

internal static CWinApp* AfxGetApp() {
    return *(CWinApp**)((byte*)AfxGetModuleState() + 4);
}

internal static CObject* bgw(CObject* obj) {
    return obj;
}

internal static int bgx(CSyncObject* syncObject, int l, int* p) {
    return 1;
}

internal static void bgy(CSingleLock* singleLock) {
    cmu(singleLock);
}

internal static int bhd(CCriticalSection* section, uint dwTimeout) {
    int result;
    result = bhd(section);
    return result;
}

/// <summary>
/// Always reports success.
/// </summary>
internal static int bhe(CCriticalSection* section) {
    LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)section + 8));
    return 1;
}

internal static void* bhf (CPortMan* portMan, uint flags) {
    bii(portMan);
    if ((flags & 1u) != 0u)
    {
        ays((void*)portMan);
    }
    return (void*)portMan;
}

/// <summary>
/// The lock is taken as soon as this is constructed.
/// </summary>
internal static CCriticalSectionAuto* bhh(CCriticalSectionAuto* autoLock, CCriticalSection* CritSection) {
    *(CCriticalSection**)autoLock = CritSection;
    bhd(*(CCriticalSection**)autoLock);
    return autoLock;
}

internal static int bho (CPortMan* portMan, byte* pBlock, int nMaxLength) {
    int result;
    result = bho(portMan, (sbyte*)pBlock, nMaxLength);
    return result;
}

internal static int bhp (CPortMan* portMan, byte* pBlock, int nMaxLength) {
    int result;
    result = bhp(portMan, (sbyte*)pBlock, nMaxLength);
    return result;
}
}
