/*
 * Helpers that drive native, MFC-style objects by reading and writing fixed byte offsets, with
 * pointers and handles kept in 32-bit int slots. A port manager passes read data and status to a
 * window by message, holds timeout values that CPortMan_ApplyTimeouts puts into effect, and
 * filters WM_DEVICECHANGE events. A baud substitution record maps baud rates through four fixed
 * pairs and a multiplier; a string-keyed map holds such records and writes them to an archive as
 * raw 48-byte blocks. Other helpers load HID attributes and capabilities, test port detail flags,
 * and wrap list box and combo box messages. Value histories skip duplicates and track a current
 * index, and a byte FIFO pairs its buffer with a critical section, a manual-reset event and a
 * timeout budget.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CPortMan_Write(CPortMan* port, byte* str, uint size)
    {
        // Passes the same bytes to the sbyte* overload; only the pointer type changes.
        return CPortMan_Write(port, (sbyte*)str, size);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bhr(CPortMan* port, byte* str, uint size)
    {
        // Forwards to the sbyte* overload of bhr with the buffer unchanged.
        return bhr(port, (sbyte*)str, size);
    }

    internal static unsafe CRuntimeClass* GetPortRuntimeClass()
    {
        return bfy();
    }

    internal static unsafe int EnumeratePorts()
    {
        // Calls ccu, then bnh with the port list and bge's result, and only then reads the count.
        // The value returned is the size of the port array after these calls.
        ccu();

        bnh(GetPortList(), bge());

        return GetPortArrayCount(GetPortList());
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DeviceHasFlags(int DeviceIndex, uint mask)
    {
        // DeviceIndex and mask go to boi unchanged, together with the shared port list.
        return boi(GetPortList(), DeviceIndex, mask);
    }

    internal static unsafe void SetReadFunctor(CPortMan* port, ReadFunctor* pFunctorRead)
    {
        // The slot at 200 holds the active read handler. A non-null argument is stored there. A
        // null argument falls back to the slot at 204, but only when a read message number (208)
        // and a target window (216) are both set. Otherwise the slot is cleared to 0.
        if (pFunctorRead != null)
        {
            *(int*)((nint)port + 200) = (int)pFunctorRead;
        }
        else if (*(int*)((nint)port + 208) != 0 && *(int*)((nint)port + 216) != 0)
        {
            *(int*)((nint)port + 200) = *(int*)((nint)port + 204);
        }
        else
        {
            *(int*)((nint)port + 200) = 0;
        }
    }

    internal static unsafe void SetStatusFunctor(CPortMan* port, StatusFunctor* pFunctorStatus)
    {
        // Works like SetReadFunctor: offset 192 holds the active status handler and 196 is the
        // fallback. The fallback needs the status message number at 212 and the window at 216.
        if (pFunctorStatus != null)
        {
            *(int*)((nint)port + 192) = (int)pFunctorStatus;
        }
        else if (*(int*)((nint)port + 212) != 0 && *(int*)((nint)port + 216) != 0)
        {
            *(int*)((nint)port + 192) = *(int*)((nint)port + 196);
        }
        else
        {
            *(int*)((nint)port + 192) = 0;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NotifyRead(CPortMan* port, byte* RxChar, uint nLenght)
    {
        // Nothing is sent unless both the message number at 208 and the window handle at 216 are
        // nonzero.
        if (*(int*)((nint)port + 208) != 0 && *(int*)((nint)port + 216) != 0)
        {
            // SendMessage blocks until the window procedure returns, so the RxChar buffer passed
            // as lParam only has to live for this call. wParam carries the byte count.
            SendMessage((HWND__*)(*(int*)((nint)port + 216)), (uint)(*(int*)((nint)port + 208)), nLenght, (int)RxChar);
        }
        // Returns true whether or not a message was sent.
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NotifyStatus(CPortMan* port, uint dwStatus, uint dwDetail)
    {
        // The status path needs the message number at 212 and the shared window handle at 216.
        if (*(int*)((nint)port + 212) != 0 && *(int*)((nint)port + 216) != 0)
        {
            // PostMessageW queues the message and returns at once, which is workable here because
            // only plain integers are carried, not a pointer to a buffer.
            PostMessageW(*(int*)((nint)port + 216), (uint)(*(int*)((nint)port + 212)), dwStatus, (int)dwDetail);
        }
        return true;
    }

    internal static unsafe int OnDeviceChange(CPortMan* port, uint nEventType, uint dwData)
    {
        int handled = 0;
        uint eventType;
        _DEV_BROADCAST_HDR* header;
        int result;
        // Events are examined only when axy reports false and axi reports false. In every other
        // case the result stays 0.
        if (axy((CDcb*)port))
        {
            result = handled;
        }
        else
        {
            if (!axi((CDcb*)port))
            {
                // For WM_DEVICECHANGE the data argument is a pointer to a DEV_BROADCAST_HDR, so
                // the integer is reinterpreted here.
                header = (_DEV_BROADCAST_HDR*)dwData;
                eventType = nEventType;
                switch (eventType)
                {
                    // DBT_DEVICEARRIVAL goes to the handler with true. DBT_DEVICEREMOVEPENDING and
                    // DBT_DEVICEREMOVECOMPLETE both pass false. Any other event type, such as a
                    // query-remove, leaves the result at 0.
                    case 0x8000u:
                        handled = CPortMan_HandleDeviceChange(port, header, true);
                        break;
                    case 0x8003u:
                        handled = CPortMan_HandleDeviceChange(port, header, false);
                        break;
                    case 0x8004u:
                        handled = CPortMan_HandleDeviceChange(port, header, false);
                        break;
                }
            }
            result = handled;
        }
        return result;
    }

    internal static unsafe uint WaitForPortEvent(CPortMan* port, uint dwMilliseconds)
    {
        // Waits on the event handle kept at offset 220 and returns the raw WaitForSingleObject
        // code, for example WAIT_TIMEOUT when dwMilliseconds elapses first.
        return WaitForSingleObject(*(int*)((nint)port + 220), dwMilliseconds);
    }

    internal static unsafe void ResetPortEvent(CPortMan* port)
    {
        // Clears the same event handle at offset 220 that WaitForPortEvent waits on.
        ResetEvent(*(int*)((nint)port + 220));
    }

    internal static unsafe void EmptyHandler(CPortMan* port)
    {
    }

    /// <summary>
    /// Both fields must be stored before CPortMan_ApplyTimeouts runs, because that call reads them
    /// to build the timeouts. Its result is returned as is.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SetWriteTimeouts(CPortMan* port, uint TotalMultiplier, uint TotalConstant)
    {
        *(int*)((nint)port + 176) = (int)TotalMultiplier;
        *(int*)((nint)port + 180) = (int)TotalConstant;
        return CPortMan_ApplyTimeouts(port);
    }

    /// <summary>
    /// Stores the read interval and total multiplier and constant at offsets 164 to 172, next to
    /// the write pair at 176 and 180. CPortMan_ApplyTimeouts then applies all of them together.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SetReadTimeouts(CPortMan* port, uint Interval, uint TotalMultiplier, uint TotalConstant)
    {
        *(int*)((nint)port + 164) = (int)Interval;
        *(int*)((nint)port + 168) = (int)TotalMultiplier;
        *(int*)((nint)port + 172) = (int)TotalConstant;
        return CPortMan_ApplyTimeouts(port);
    }

    internal static unsafe void TriggerPortHelper(CPortMan* port)
    {
        // Offset 76 holds an optional helper object; byo is called only when it is present.
        if (*(int*)((nint)port + 76) != 0)
        {
            byo(*(int*)((nint)port + 76));
        }
    }

    /// <summary>
    /// The window handle is stored at offset 68 even when there is no helper at offset 76. The
    /// three message-number pointers are used only when a helper exists to receive them.
    /// </summary>
    internal static unsafe void SetNotifyWindow(CPortMan* port, HWND__* handle, uint* wm_port_query, uint* wm_port_return, uint* wm_port_reply)
    {
        *(int*)((nint)port + 68) = (int)handle;
        if (*(int*)((nint)port + 76) != 0)
        {
            CInterProcCommPortBorrow_SetWindow(*(int*)((nint)port + 76), handle, wm_port_query, wm_port_return, wm_port_reply);
        }
    }

    internal static unsafe int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
    {
        // Thin wrapper that the list and combo helpers below use for every control message.
        return SendMessageW(hWnd, Msg, wParam, lParam);
    }

    /// <summary>
    /// The ignore flag is the byte at offset 4 of the record. When it is set, both conversion
    /// methods return their input unchanged.
    /// </summary>
    internal static unsafe int SetIgnore(CFakeBaud2* fake, [MarshalAs(UnmanagedType.U1)] bool ignore)
    {
        *(bool*)((nint)fake + 4) = ignore;
        return 1;
    }

    internal static unsafe int GetIgnore(CFakeBaud2* fake, bool* ignore)
    {
        *(byte*)ignore = *(byte*)((nint)fake + 4);
        return 1;
    }

    internal static unsafe void DestroyFakeBaud(CFakeBaud2* fake)
    {
        CObject_Destroy((CObject*)fake);
    }

    /// <summary>
    /// Maps a replacement value back to a real baud. With ignore set the input comes back as is.
    /// Otherwise the four (baud, replace) int pairs starting at offset 16 are scanned in order, and
    /// the first zero baud ends the table. A match on the replace field returns its baud. With no
    /// match the result is replace times the double at offset 8, truncated. Example: pair (9600,
    /// 4800) and multiplier 2.0 give 9600 for 4800, and 2400 for 1200.
    /// </summary>
    internal static unsafe int ReplacementToBaud(CFakeBaud2* fake, int replace)
    {
        int index, result;
        if (*(byte*)((nint)fake + 4) != 0)
        {
            result = replace;
        }
        else
        {
            bool found = false;
            result = 0;
            for (index = 0; index < 4; index++)
            {
                if (*(int*)((nint)fake + 16 + index * 8) == 0)
                {
                    break;
                }
                if (*(int*)((nint)fake + 16 + index * 8 + 4) == replace)
                {
                    result = *(int*)((nint)fake + 16 + index * 8);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                result = (int)(replace * *(double*)((nint)fake + 8));
            }
        }
        return result;
    }

    /// <summary>
    /// The inverse mapping. Within each pair the baud field is checked before the replace field. A
    /// baud match returns its replacement. A value that equals some replacement returns 0 instead,
    /// so one table value is not taken for the other. Otherwise the result is baud divided by the
    /// multiplier, truncated. Example with (9600, 4800) and 2.0: 9600 gives 4800, 4800 gives 0, and
    /// 2400 gives 1200.
    /// </summary>
    internal static unsafe int BaudToReplacement(CFakeBaud2* fake, int baud)
    {
        int index, result;
        if (*(byte*)((nint)fake + 4) != 0)
        {
            result = baud;
        }
        else
        {
            bool found = false;
            result = 0;
            for (index = 0; index < 4; index++)
            {
                if (*(int*)((nint)fake + 16 + index * 8) == 0)
                {
                    break;
                }
                if (*(int*)((nint)fake + 16 + index * 8) == baud)
                {
                    result = *(int*)((nint)fake + 16 + index * 8 + 4);
                    found = true;
                    break;
                }
                if (*(int*)((nint)fake + 16 + index * 8 + 4) == baud)
                {
                    result = 0;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                result = (int)(baud / *(double*)((nint)fake + 8));
            }
        }
        return result;
    }

    /// <summary>
    /// Stores the double at offset 8 that both conversions use when no table pair matches.
    /// </summary>
    internal static unsafe int SetMultiplier(CFakeBaud2* fake, double multiply)
    {
        *(double*)((nint)fake + 8) = multiply;
        return 1;
    }

    /// <summary>
    /// Only indexes 0 to 3 exist; a larger index changes nothing and returns 0. Writing a baud of 0
    /// ends the table at that slot for both lookups.
    /// </summary>
    internal static unsafe int SetEntry(CFakeBaud2* fake, uint index, int baud, int replace)
    {
        int result;
        if (index < 4u)
        {
            *(int*)((nint)fake + 16 + (int)(index * 8u)) = baud;
            *(int*)((nint)fake + 16 + (int)(index * 8u) + 4) = replace;
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    internal static unsafe int GetMultiplier(CFakeBaud2* fake, double* multiply)
    {
        *multiply = *(double*)((nint)fake + 8);
        return 1;
    }

    /// <summary>
    /// Out-of-range indexes return 0 and leave both output values untouched.
    /// </summary>
    internal static unsafe int GetEntry(CFakeBaud2* fake, uint index, int* baud, int* replace)
    {
        int result;
        if (index < 4u)
        {
            *baud = *(int*)((nint)fake + 16 + (int)(index * 8u));
            *replace = *(int*)((nint)fake + 16 + (int)(index * 8u) + 4);
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    internal static unsafe CFakeBaud2* CopyFakeBaud(CFakeBaud2* fake, CFakeBaud2* rhs)
    {
        // Copies the four pairs, the multiplier and the ignore flag, that is, bytes 4 to 47. The
        // first four bytes of the target are left as they are. The target is returned so calls can
        // be chained.
        for (int index = 0; index < 4; index++)
        {
            *(int*)((nint)fake + 16 + index * 8) = *(int*)((nint)rhs + 16 + index * 8);
            *(int*)((nint)fake + 16 + index * 8 + 4) = *(int*)((nint)rhs + 16 + index * 8 + 4);
        }
        *(double*)((nint)fake + 8) = *(double*)((nint)rhs + 8);
        *(byte*)((nint)fake + 4) = *(byte*)((nint)rhs + 4);
        return fake;
    }

    internal static unsafe CSpecialBaudrate* ConstructSpecialBaudrate(CSpecialBaudrate* map)
    {
        // Builds the map in place, passing 10 to the constructor.
        FakeBaudMap_Construct((FakeBaudMap*)map, 10u);
        return map;
    }

    internal static unsafe void DestroySpecialBaudrate(CSpecialBaudrate* map)
    {
        FakeBaudMap_Destroy((FakeBaudMap*)map);
    }

    internal static unsafe __POSITION* GetStartPosition(FakeBaudMap* map)
    {
        int position;
        // The map's count is at offset 12. An empty map gives a null position; otherwise the -1
        // sentinel is returned as the start position.
        if (*(int*)((nint)map + 12) == 0)
        {
            position = 0;
        }
        else
        {
            position = -1;
        }
        return (__POSITION*)position;
    }

    internal static unsafe void SetAt(FakeBaudMap* map, char* key, CFakeBaud2* newValue)
    {
        // FakeBaudMap_GetOrAdd returns the value slot for the key, creating it if needed. An
        // existing entry is therefore overwritten in place rather than duplicated.
        CopyFakeBaud(FakeBaudMap_GetOrAdd(map, key), newValue);
    }

    internal static unsafe void InitHashTable(FakeBaudMap* map, uint hashSize, int bAllocNow)
    {
        // Any existing bucket table is freed and cleared first, so calling this again does not
        // leak the previous table.
        if (*(int*)((nint)map + 4) != 0)
        {
            DeleteArray(*(int*)((nint)map + 4));
            *(int*)((nint)map + 4) = 0;
        }
        if (bAllocNow != 0)
        {
            uint byteCount;
            // Each bucket is a 4-byte pointer. Sizes up to 1073741823 give at most 4294967292
            // bytes, which fits in a uint; anything larger asks for 0xFFFFFFFF bytes instead of a
            // product that wraps around.
            if (hashSize <= 1073741823u)
            {
                byteCount = hashSize * 4;
            }
            else
            {
                byteCount = 0xFFFFFFFFu;
            }
            FakeBaudMap.CAssoc** table = (FakeBaudMap.CAssoc**)NewArray(byteCount);
            *(int*)((nint)map + 4) = (int)table;
            int ok;
            if (*(int*)((nint)map + 4) != 0)
            {
                ok = 1;
            }
            else
            {
                ok = 0;
            }
            // A failed allocation throws, so the memset below never runs on a null table.
            if (ok == 0)
            {
                AfxThrowInvalidArgException();
            }
            memset(*(int*)((nint)map + 4), 0, hashSize * 4);
        }
        *(int*)((nint)map + 8) = (int)hashSize;
    }

    internal static unsafe void SerializeElements(CArchive* ar, CFakeBaud2* pElements, int nCount)
    {
        uint readRemaining, writeRemaining, readChunk;
        CFakeBaud2* readPointer;
        uint writeChunk;
        CFakeBaud2* writePointer;
        int argsValid;
        // A null array is accepted only when the count is 0; any other combination throws before
        // the archive is touched.
        if (nCount != 0 && pElements == null)
        {
            argsValid = 0;
        }
        else
        {
            argsValid = 1;
        }
        if (argsValid == 0)
        {
            AfxThrowInvalidArgException();
        }
        if (IsStoring(ar) != 0)
        {
            writeRemaining = (uint)nCount;
            writePointer = pElements;
            // Elements are written as raw 48-byte images. At most 44739242 go per call, because
            // 44739242 times 48 is 2147483616 bytes, just under int.MaxValue, so the byte count
            // and the pointer step stay within 32-bit signed range.
            while (writeRemaining > 0)
            {
                uint chunk;
                if (writeRemaining < 44739242)
                {
                    chunk = writeRemaining;
                }
                else
                {
                    chunk = 44739242;
                }
                writeChunk = chunk;
                CArchive_Write(ar, (void*)writePointer, writeChunk * 48);
                writeRemaining -= writeChunk;
                writePointer = (CFakeBaud2*)((nint)writePointer + (int)(writeChunk * 48));
            }
        }
        else
        {
            // Reading mirrors writing in the same chunk sizes. EnsureRead throws when the archive
            // returns fewer bytes than asked for, so a short file never leaves a partly filled
            // element without an error.
            readRemaining = (uint)nCount;
            readPointer = pElements;
            while (readRemaining > 0)
            {
                uint chunk;
                if (readRemaining < 44739242)
                {
                    chunk = readRemaining;
                }
                else
                {
                    chunk = 44739242;
                }
                readChunk = chunk;
                EnsureRead(ar, (void*)readPointer, readChunk * 48);
                readRemaining -= readChunk;
                readPointer = (CFakeBaud2*)((nint)readPointer + (int)(readChunk * 48));
            }
        }
    }

    internal static unsafe void DestroyAssoc(FakeBaudMap.CAssoc* assoc)
    {
        // The association block is treated as a pair and torn down through CPair_Destroy.
        CPair_Destroy((FakeBaudMap.CPair*)assoc);
    }

    internal static unsafe FakeBaudMap.CAssoc* ConstructAssoc(FakeBaudMap.CAssoc* assoc, char* key)
    {
        // Builds the pair in the memory the caller already owns and returns the same pointer.
        CPair_Construct((FakeBaudMap.CPair*)assoc, key);
        return assoc;
    }

    internal static unsafe int CompareElements(ATL.CStringW* pElement1, char** pElement2)
    {
        int valid;
        // Either pointer being null throws.
        if (pElement1 != null && pElement2 != null)
        {
            valid = 1;
        }
        else
        {
            valid = 0;
        }
        if (valid == 0)
        {
            AfxThrowInvalidArgException();
        }
        // pElement2 points to a pointer, so one dereference yields the string to compare. The
        // result is 1 for equal and 0 otherwise.
        return StringEquals(pElement1, (char*)(*(int*)pElement2)) ? 1 : 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringEquals(ATL.CStringW* str1, char* psz2)
    {
        int equal;
        // Equality means CStringW_Compare returned exactly 0.
        if (CStringW_Compare(str1, psz2) == 0)
        {
            equal = 1;
        }
        else
        {
            equal = 0;
        }
        return equal != 0;
    }

    internal static unsafe void EnsureRead(CArchive* ar, void* lpBuf, uint nCount)
    {
        uint read = CArchive_Read(ar, lpBuf, nCount);
        // Any shortfall, including an empty read, throws an archive exception with cause code 3.
        if (read != nCount)
        {
            AfxThrowArchiveException(3, 0);
        }
    }

    /// <summary>
    /// Placement form: the memory belongs to the caller, so nothing is freed here.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Placement form: returns the caller's buffer unchanged without allocating, and size is not
    /// used.
    /// </summary>
    internal static unsafe void* @new(uint size, void* _Where)
    {
        return _Where;
    }

    internal static unsafe void* PlexData(CPlex* plex)
    {
        // The usable data starts 4 bytes past the start of the block.
        return (void*)((nint)plex + 4);
    }

    internal static unsafe int IsStoring(CArchive* ar)
    {
        int storing;
        // Bit 0 of the mode word at offset 24 marks loading, so a clear bit means the archive is
        // storing.
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            storing = 1;
        }
        else
        {
            storing = 0;
        }
        return storing;
    }

    internal static unsafe void ResetName(CMapStringToPort* PortList, ATL.CStringW* AnyName)
    {
        // Only the string is destroyed.
        CStringW_Destroy(AnyName);
    }

    internal static unsafe CRuntimeClass* GetDetailsRuntimeClass()
    {
        return cmm();
    }

    internal static unsafe void InitHidInfo(CHidInfo* info)
    {
        // The 12 bytes at offset 4 receive the HIDD_ATTRIBUTES structure. Its first field is set
        // to 12, the structure's own size, which HidD_GetAttributes checks before filling it in.
        memset((void*)((nint)info + 4), 0, 12u);
        *(int*)((nint)info + 4) = 12;
        // Clears the 64-byte HIDP_CAPS area at offset 16.
        memset((void*)((nint)info + 16), 0, 64u);
        CSimpleStringW_Empty((ATL.CSimpleStringW*)((nint)info + 88));
        CSimpleStringW_Empty((ATL.CSimpleStringW*)((nint)info + 96));
        CSimpleStringW_Empty((ATL.CSimpleStringW*)((nint)info + 92));
        CSimpleStringW_Empty((ATL.CSimpleStringW*)((nint)info + 100));
        // The preparsed-data slot is cleared first, as a freshly allocated object holds nothing
        // there yet, so the release below frees no stray pointer.
        *(int*)((nint)info + 80) = 0;
        FreePreparsedData(info);
        *(sbyte*)((nint)info + 108) = 1;
        *(sbyte*)((nint)info + 84) = 0;
        *(sbyte*)((nint)info + 85) = 0;
        *(int*)((nint)info + 112) = 0;
    }

    internal static unsafe int LoadPreparsedData(CHidInfo* info, void* hidHandle)
    {
        // Any buffer from an earlier call is released first, so repeated loads on the same object
        // do not leak preparsed data.
        FreePreparsedData(info);
        return HidD_GetPreparsedData(hidHandle, (_HIDP_PREPARSED_DATA**)((nint)info + 80));
    }

    /// <summary>
    /// Frees the buffer at offset 80 only when one is held, then nulls the slot so a second call
    /// does nothing.
    /// </summary>
    internal static unsafe void FreePreparsedData(CHidInfo* info)
    {
        if (*(int*)((nint)info + 80) != 0)
        {
            HidD_FreePreparsedData(*(int*)((nint)info + 80));
            *(int*)((nint)info + 80) = 0;
        }
    }

    internal static unsafe int LoadAttributes(CHidInfo* info, void* hidHandle)
    {
        return HidD_GetAttributes(hidHandle, (_HIDD_ATTRIBUTES*)((nint)info + 4));
    }

    internal static unsafe int LoadHidInfo(CHidInfo* info, void* hidHandle)
    {
        int allValid, attributesOk, capsOk;
        int loaded = LoadPreparsedData(info, hidHandle);
        if (loaded != 0)
        {
            // HidP_GetCaps reports success with HIDP_STATUS_SUCCESS (0x110000). The outcome is
            // stored in the byte at 84 only when preparsed data was obtained; otherwise that flag
            // keeps its earlier value.
            if (1114112 == HidP_GetCaps(*(int*)((nint)info + 80), (_HIDP_CAPS*)((nint)info + 16)))
            {
                capsOk = 1;
            }
            else
            {
                capsOk = 0;
            }
            *(sbyte*)((nint)info + 84) = (sbyte)capsOk;
        }
        // Attributes are queried whether or not the preparsed data loaded, and the outcome goes
        // into the byte at 85.
        if (1 == LoadAttributes(info, hidHandle))
        {
            attributesOk = 1;
        }
        else
        {
            attributesOk = 0;
        }
        *(sbyte*)((nint)info + 85) = (sbyte)attributesOk;
        // Returns 1 only when preparsed data, capabilities and attributes all succeeded.
        if (*(byte*)((nint)info + 85) != 0 && *(byte*)((nint)info + 84) != 0 && loaded != 0)
        {
            allValid = 1;
        }
        else
        {
            allValid = 0;
        }
        return allValid;
    }

    /// <summary>
    /// Hands out pointers into the object itself, not copies, so they stay meaningful only while
    /// the object lives.
    /// </summary>
    internal static unsafe void GetHidInfo(CHidInfo* info, _HIDD_ATTRIBUTES** pHidAttributes, _HIDP_CAPS** pCaps)
    {
        *(int*)pHidAttributes = (int)((nint)info + 4);
        *(int*)pCaps = (int)((nint)info + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasFlags(CPortDetailsEx* details, uint mask)
    {
        bool set;
        // The flags word is at offset 44. The result is true when any bit of mask is set, not all
        // of them: mask 0x24 with flags 0x04 gives true.
        if ((*(int*)((nint)details + 44) & (int)mask) != 0)
        {
            set = true;
        }
        else
        {
            set = false;
        }
        return set;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasFlagBit5(CPortDetailsEx* details)
    {
        bool set;
        if ((*(int*)((nint)details + 44) & 0x20) != 0)
        {
            set = true;
        }
        else
        {
            set = false;
        }
        return set;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasFlagBit3(CPortDetailsEx* details)
    {
        int set;
        if ((*(int*)((nint)details + 44) & 8) == 8)
        {
            set = 1;
        }
        else
        {
            set = 0;
        }
        return set != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasFlagBit2(CPortDetailsEx* details)
    {
        int set;
        if ((*(int*)((nint)details + 44) & 4) == 4)
        {
            set = 1;
        }
        else
        {
            set = 0;
        }
        return set != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LacksFlagBit22(CPortDetailsEx* details)
    {
        // Inverted test: true when bit 22 (0x400000) is clear.
        bool clear;
        if ((*(int*)((nint)details + 44) & 0x400000) != 0)
        {
            clear = false;
        }
        else
        {
            clear = true;
        }
        return clear;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasFlagBit23(CPortDetailsEx* details)
    {
        bool set;
        if ((*(int*)((nint)details + 44) & 0x800000) != 0)
        {
            set = true;
        }
        else
        {
            set = false;
        }
        return set;
    }

    internal static unsafe int AddDetails(CPortDetailArray* array, CPortDetailsEx* pDetails)
    {
        // Returns the new element's index, that is, the array's count before the call.
        return AddObject((CObArray*)array, (CObject*)pDetails);
    }

    internal static unsafe CPortDetailsEx* GetDetailsAt(CPortDetailArray* array, int index)
    {
        return (CPortDetailsEx*)CObArray_GetAt((CObArray*)array, index);
    }

    internal static unsafe int LookupPort(CMapStringToPort* map, char* key, CPortDetailsEx** rValue)
    {
        // The string-to-object map is embedded at offset 52 of the port map object.
        return CMapStringToOb_Lookup((CMapStringToOb*)((nint)map + 52), key, (CObject**)rValue);
    }

    internal static unsafe void DestroyDetailArray(CPortDetailArray* array)
    {
        CObArray_Destroy((CObArray*)array);
    }

    internal static unsafe int GetPortArrayCount(CMapStringToPort* map)
    {
        // cny is called on the array at offset 32 before its count is read.
        cny((CObArray*)((nint)map + 32));
        return GetObjectCount((CObArray*)((nint)map + 32));
    }

    internal static unsafe void DestroyStringHistory(CStringHistory* history)
    {
        CStringArray_Destroy((CStringArray*)history);
    }

    internal static unsafe int GetStringCount(CStringArray* array)
    {
        // Element count at offset 8, the layout shared by every array helper here.
        return *(int*)((nint)array + 8);
    }

    internal static unsafe void RemoveAllObjects(CObArray* array)
    {
        // Setting the size to 0 empties the array; -1 is passed as the grow-by argument.
        CObArray_SetSize(array, 0, -1);
    }

    internal static unsafe int GetObjectCount(CObArray* array)
    {
        return *(int*)((nint)array + 8);
    }

    internal static unsafe int GetObjectUpperBound(CObArray* array)
    {
        // An empty array gives -1, so loops written as index <= upper bound do not run.
        return *(int*)((nint)array + 8) - 1;
    }

    /// <summary>
    /// The slot returned for the key receives the object pointer, replacing any previous value
    /// without releasing it.
    /// </summary>
    internal static unsafe void SetObjectAt(CMapStringToOb* map, char* key, CObject* newValue)
    {
        *(int*)CMapStringToOb_GetOrAdd(map, key) = (int)newValue;
    }

    internal static unsafe int AddObject(CObArray* array, CObject* newElement)
    {
        // Appending at index equal to the current count grows the array by one.
        int index = *(int*)((nint)array + 8);
        CObArray_SetAtGrow(array, index, newElement);
        return index;
    }

    /// <summary>
    /// Offset 28 holds the capacity, offset 44 a buffer one byte larger, offset 60 a critical
    /// section and offset 56 a manual-reset event created unsignalled. After CFifo_Clear, the
    /// counters at 0 to 24 are set so that IsFifoIdle reports true on a fresh FIFO.
    /// </summary>
    internal static unsafe CFifo* ConstructFifo(CFifo* fifo, int size)
    {
        *(int*)((nint)fifo + 28) = size;
        byte* buffer = (byte*)NewArray((uint)(size + 1));
        *(int*)((nint)fifo + 44) = (int)buffer;
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)((nint)fifo + 60));
        *(int*)((nint)fifo + 56) = (int)CreateEventW(0, 1, 0, 0);
        CFifo_Clear(fifo);
        *(int*)((nint)fifo + 20) = 0;
        *(int*)((nint)fifo + 24) = 0;
        *(int*)fifo = -1;
        *(int*)((nint)fifo + 4) = 0;
        *(int*)((nint)fifo + 8) = 0;
        *(int*)((nint)fifo + 12) = 0;
        *(int*)((nint)fifo + 16) = 0;
        return fifo;
    }

    internal static unsafe void DestroyFifo(CFifo* fifo)
    {
        // Frees the buffer, the critical section and the event created in ConstructFifo.
        DeleteArray(*(int*)((nint)fifo + 44));
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)((nint)fifo + 60));
        CloseHandle(*(int*)((nint)fifo + 56));
    }

    internal static unsafe short ReadByte(CFifo* fifo)
    {
        // The event is manual-reset and stays set until cleared, so it is cleared first. Otherwise
        // a signal left over from an earlier read would still be pending.
        ResetEvent(*(int*)((nint)fifo + 56));
        if (CFifo_GetCount(fifo) < 1)
        {
            // Waits only when no byte is buffered, then bpd supplies the value.
            CFifo_WaitForBytes(fifo, 1);
        }
        return bpd(fifo);
    }

    internal static unsafe int ReadBytes(CFifo* fifo, sbyte* pDestination, int size)
    {
        // Same order as ReadByte: clear the event, wait only when fewer than size bytes are
        // buffered, then hand off to bpd.
        ResetEvent(*(int*)((nint)fifo + 56));
        if (CFifo_GetCount(fifo) < size)
        {
            CFifo_WaitForBytes(fifo, size);
        }
        return bpd(fifo, pDestination, size);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsFifoIdle(CFifo* fifo)
    {
        int idle;
        // Idle means the int at 0 is -1 and the ints at 4 and 8 are 0, exactly the state
        // ConstructFifo leaves.
        if (*(int*)fifo == -1 && *(int*)((nint)fifo + 4) == 0 && *(int*)((nint)fifo + 8) == 0)
        {
            idle = 1;
        }
        else
        {
            idle = 0;
        }
        return idle != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ConsumeTimeout(CFifo* fifo, uint ms)
    {
        bool expired;
        // Offset 24 is a remaining time budget, compared unsigned. With budget 100 and ms 30 it
        // drops to 70 and the result is false. With budget 20 and ms 30 the event is signalled,
        // the budget is left unchanged, and the result is true.
        if ((uint)(*(int*)((nint)fifo + 24)) < ms)
        {
            SetEvent(*(int*)((nint)fifo + 56));
            expired = true;
        }
        else
        {
            *(int*)((nint)fifo + 24) -= (int)ms;
            expired = false;
        }
        return expired;
    }

    internal static unsafe void SignalFifo(CFifo* fifo)
    {
        // Sets the same event ConsumeTimeout sets when the budget runs out.
        SetEvent(*(int*)((nint)fifo + 56));
    }

    internal static unsafe void DestroyWordHistory(CWordHistory* history)
    {
        CWordArray_Destroy((CWordArray*)history);
    }

    /// <summary>
    /// Empties the values and resets the current index at offset 20 to 0.
    /// </summary>
    internal static unsafe void ClearWordHistory(CWordHistory* history)
    {
        RemoveAllWords((CWordArray*)history);
        *(int*)((nint)history + 20) = 0;
    }

    /// <summary>
    /// Keeps each value once. A value already present becomes current and its index is returned; a
    /// new value is appended and becomes current. With [10, 20], adding 20 returns 1 and adding 30
    /// appends it at 2.
    /// </summary>
    internal static unsafe int AddWord(CWordHistory* history, ushort value)
    {
        for (int index = 0; index <= GetWordUpperBound((CWordArray*)history); index++)
        {
            if (value == CWordArray_GetAt((CWordArray*)history, index))
            {
                *(int*)((nint)history + 20) = index;
                return index;
            }
        }
        *(int*)((nint)history + 20) = AddWordElement((CWordArray*)history, value);
        return *(int*)((nint)history + 20);
    }

    internal static unsafe ushort GetCurrentWord(CWordHistory* history)
    {
        // Reads the entry at the current index stored at offset 20.
        return CWordArray_GetAt((CWordArray*)history, *(int*)((nint)history + 20));
    }

    internal static unsafe void DestroyUIntHistory(CUIntHistory* history)
    {
        CUIntArray_Destroy((CUIntArray*)history);
    }

    internal static unsafe void ClearUIntHistory(CUIntHistory* history)
    {
        RemoveAllUInts((CUIntArray*)history);
        *(int*)((nint)history + 20) = 0;
    }

    /// <summary>
    /// Same de-duplicating add as AddWord, for uint values.
    /// </summary>
    internal static unsafe int AddUInt(CUIntHistory* history, uint value)
    {
        for (int index = 0; index <= GetUIntUpperBound((CUIntArray*)history); index++)
        {
            if (value == CUIntArray_GetAt((CUIntArray*)history, index))
            {
                *(int*)((nint)history + 20) = index;
                return index;
            }
        }
        *(int*)((nint)history + 20) = AddUIntElement((CUIntArray*)history, value);
        return *(int*)((nint)history + 20);
    }

    internal static unsafe uint GetCurrentUInt(CUIntHistory* history)
    {
        return CUIntArray_GetAt((CUIntArray*)history, *(int*)((nint)history + 20));
    }

    internal static unsafe void DestroyObjectHistory(CObjectHistory* history)
    {
        CObArray_Destroy((CObArray*)history);
    }

    internal static unsafe void ClearObjectHistory(CObjectHistory* history)
    {
        RemoveAllObjects((CObArray*)history);
        *(int*)((nint)history + 20) = 0;
    }

    /// <summary>
    /// Duplicates are found by pointer identity, not by object contents.
    /// </summary>
    internal static unsafe int AddObjectToHistory(CObjectHistory* history, CObject* value)
    {
        for (int index = 0; index <= GetObjectUpperBound((CObArray*)history); index++)
        {
            if ((nint)value == (nint)CObArray_GetAt((CObArray*)history, index))
            {
                *(int*)((nint)history + 20) = index;
                return index;
            }
        }
        *(int*)((nint)history + 20) = AddObject((CObArray*)history, value);
        return *(int*)((nint)history + 20);
    }

    internal static unsafe void ClearStringHistory(CStringHistory* history)
    {
        RemoveAllStrings((CStringArray*)history);
        *(int*)((nint)history + 20) = 0;
    }

    internal static unsafe void RemoveStringAt(CStringHistory* history, int index)
    {
        // An index outside the array is ignored. After removal, a current index above the removed
        // one moves down by one so it still names the same string: current 3 with index 1 removed
        // becomes 2. When current equals the removed index it stays put and now names the next
        // string.
        if (index <= GetStringUpperBound((CStringArray*)history) && index >= 0)
        {
            CStringArray_RemoveAt((CStringArray*)history, index, 1);
            if (*(int*)((nint)history + 20) > index)
            {
                *(int*)((nint)history + 20) = *(int*)((nint)history + 20) - 1;
            }
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringEquals(ATL.CStringW* str1, ATL.CStringW* str2)
    {
        int equal;
        // Compares against the second string's character buffer; 0 from the comparison means
        // equal.
        if (CStringW_Compare(str1, CSimpleStringW_GetString((ATL.CSimpleStringW*)str2)) == 0)
        {
            equal = 1;
        }
        else
        {
            equal = 0;
        }
        return equal != 0;
    }

    internal static unsafe int ListGetCurSel(CListBox* list)
    {
        // The control's window handle is at offset 32. 0x188 is LB_GETCURSEL, which returns LB_ERR
        // when nothing is selected.
        return SendMessage((HWND__*)(*(int*)((nint)list + 32)), 0x188u, 0, 0);
    }

    internal static unsafe int ListGetCount(CListBox* list)
    {
        // 0x18B is LB_GETCOUNT.
        return SendMessage((HWND__*)(*(int*)((nint)list + 32)), 0x18Bu, 0, 0);
    }

    internal static unsafe int ComboGetCurSel(CComboBox* combo)
    {
        // 0x147 is CB_GETCURSEL.
        return SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x147u, 0, 0);
    }

    internal static unsafe int ListSelectString(CListBox* list, int nStartAfter, char* lpszItem)
    {
        // 0x18C is LB_SELECTSTRING. The search starts after nStartAfter, and the string pointer
        // travels in lParam.
        return SendMessage((HWND__*)(*(int*)((nint)list + 32)), 0x18Cu, (uint)nStartAfter, (int)lpszItem);
    }

    internal static unsafe int ListAddString(CListBox* list, char* lpszItem)
    {
        // 0x180 is LB_ADDSTRING; the return value is the index of the new item.
        return SendMessage((HWND__*)(*(int*)((nint)list + 32)), 0x180u, 0, (int)lpszItem);
    }

    internal static unsafe void ListResetContent(CListBox* list)
    {
        // 0x184 is LB_RESETCONTENT, which removes every item.
        SendMessage((HWND__*)(*(int*)((nint)list + 32)), 0x184u, 0, 0);
    }

    internal static unsafe int ComboSelectString(CComboBox* combo, int nStartAfter, char* lpszString)
    {
        // 0x14D is CB_SELECTSTRING.
        return SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x14Du, (uint)nStartAfter, (int)lpszString);
    }

    internal static unsafe void SetStringAt(CStringArray* array, int nIndex, ATL.CStringW* newElement)
    {
        // Indexes outside 0 to count minus 1 throw before anything is written.
        if (nIndex < 0 || nIndex >= *(int*)((nint)array + 8))
        {
            AfxThrowInvalidArgException();
        }
        // Elements are 4-byte string objects starting at the data pointer at offset 4.
        CStringW_Assign(*(int*)((nint)array + 4) + nIndex * 4, newElement);
    }

    internal static unsafe int AddStringElement(CStringArray* array, ATL.CStringW* newElement)
    {
        int index = *(int*)((nint)array + 8);
        CStringArray_SetAtGrow(array, index, newElement);
        return index;
    }

    internal static unsafe ATL.CStringW* GetStringAt(CStringArray* array, int nIndex)
    {
        // Same range check as SetStringAt.
        if (nIndex < 0 || nIndex >= *(int*)((nint)array + 8))
        {
            AfxThrowInvalidArgException();
        }
        // Returns a pointer to the element in the array's storage, not a copy.
        return (ATL.CStringW*)(*(int*)((nint)array + 4) + nIndex * 4);
    }

    internal static unsafe int GetStringUpperBound(CStringArray* array)
    {
        return *(int*)((nint)array + 8) - 1;
    }

    internal static unsafe void RemoveAllStrings(CStringArray* array)
    {
        CStringArray_SetSize(array, 0, -1);
    }

    internal static unsafe int GetUIntCount(CUIntArray* array)
    {
        return *(int*)((nint)array + 8);
    }

    internal static unsafe int AddUIntElement(CUIntArray* array, uint newElement)
    {
        int index = *(int*)((nint)array + 8);
        CUIntArray_SetAtGrow(array, index, newElement);
        return index;
    }

    internal static unsafe int GetUIntUpperBound(CUIntArray* array)
    {
        return *(int*)((nint)array + 8) - 1;
    }

    internal static unsafe void RemoveAllUInts(CUIntArray* array)
    {
        CUIntArray_SetSize(array, 0, -1);
    }

    internal static unsafe int ComboSetCurSel(CComboBox* combo, int nSelect)
    {
        // 0x14E is CB_SETCURSEL.
        return SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x14Eu, (uint)nSelect, 0);
    }

    internal static unsafe uint ComboGetItemData(CComboBox* combo, int nIndex)
    {
        // 0x150 is CB_GETITEMDATA.
        return (uint)SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x150u, (uint)nIndex, 0);
    }

    internal static unsafe int ComboGetCount(CComboBox* combo)
    {
        // 0x146 is CB_GETCOUNT.
        return SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x146u, 0, 0);
    }

    internal static unsafe int GetWordCount(CWordArray* array)
    {
        return *(int*)((nint)array + 8);
    }

    internal static unsafe int ComboSetItemData(CComboBox* combo, int nIndex, uint dwItemData)
    {
        // 0x151 is CB_SETITEMDATA.
        return SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x151u, (uint)nIndex, (int)dwItemData);
    }

    internal static unsafe int ComboAddString(CComboBox* combo, char* lpszString)
    {
        // 0x143 is CB_ADDSTRING.
        return SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x143u, 0, (int)lpszString);
    }

    internal static unsafe int ComboFindStringExact(CComboBox* combo, int nIndexStart, char* lpszFind)
    {
        // 0x158 is CB_FINDSTRINGEXACT.
        return SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x158u, (uint)nIndexStart, (int)lpszFind);
    }

    internal static unsafe void ComboResetContent(CComboBox* combo)
    {
        // 0x14B is CB_RESETCONTENT.
        SendMessage((HWND__*)(*(int*)((nint)combo + 32)), 0x14Bu, 0, 0);
    }

    internal static unsafe int AddWordElement(CWordArray* array, ushort newElement)
    {
        int index = *(int*)((nint)array + 8);
        CWordArray_SetAtGrow(array, index, newElement);
        return index;
    }

    internal static unsafe int GetWordUpperBound(CWordArray* array)
    {
        return *(int*)((nint)array + 8) - 1;
    }

    internal static unsafe void RemoveAllWords(CWordArray* array)
    {
        CWordArray_SetSize(array, 0, -1);
    }

    internal static unsafe void DoDataExchange(CAdvancedCommPortDlg* dialog, CDataExchange* pDX)
    {
        // Forwards to the base window's data exchange with the same exchange object.
        CWnd_DoDataExchange((CWnd*)dialog, pDX);
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CAdvancedCommPortDlg* dialog)
    {
        // Returns the class-wide message map; the dialog argument is not consulted.
        return CAdvancedCommPortDlg_GetThisMessageMap();
    }

    internal static unsafe int CDialog_Create(CDialog* dialog, uint nIDTemplate, CWnd* pParentWnd)
    {
        // The template ID is narrowed to ushort, so values above 65535 lose their high bits.
        return CDialog_Create(dialog, (ushort)nIDTemplate, pParentWnd);
    }

    internal static unsafe void EnableControl(CWnd* window)
    {
        // Uses the window handle at offset 32; a nonzero second argument enables the control.
        EnableWindow(*(int*)((nint)window + 32), 1);
    }

    internal static unsafe void DisableControl(CWnd* window)
    {
        // Passing 0 disables the same control.
        EnableWindow(*(int*)((nint)window + 32), 0);
    }
}
