using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static unsafe void CWnd_DoDataExchange(CWnd* window, CDataExchange* pDX)
	{
	}

	internal static unsafe void DoDataExchange(CAdvancedPortHideDlg* dialog, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)dialog, pDX);
		Module1.DDX_Control(pDX, 13019, (CWnd*)((IntPtr)dialog + 116));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CAdvancedPortHideDlg* dialog)
	{
		return Module1.CAdvancedPortHideDlg_GetThisMessageMap();
	}

	internal static unsafe int OnInitDialog(CAdvancedPortHideDlg* dialog)
	{
		Module1.CDialog_OnInitDialog((CDialog*)dialog);
		Module1.bvq((CComboBox*)((IntPtr)dialog + 116));
		return 1;
	}

	internal static unsafe void btb(CAdvancedPortHideDlg* dialog)
	{
		Module1.bvr((CComboBox*)((IntPtr)dialog + 116));
	}

	internal static unsafe void btc(CAdvancedPortHideDlg* dialog)
	{
		Module1.bsd((CComboBox*)((IntPtr)dialog + 116));
		Module1.bvr((CComboBox*)((IntPtr)dialog + 116));
	}

	internal static unsafe void OnOK(CAdvancedPortHideDlg* dialog)
	{
		Module1.btb(dialog);
		Module1.CDialog_OnOK((CDialog*)dialog);
	}

	internal static unsafe int ComboDeleteString(CComboBox* combo, uint nIndex)
	{
		return Module1.SendMessage(*(HWND__**)((IntPtr)combo + 32), 324U, nIndex, 0);
	}

	internal static unsafe int ComboInsertString(CComboBox* combo, int nIndex, char* lpszString)
	{
		return Module1.SendMessage(*(HWND__**)((IntPtr)combo + 32), 330U, (uint)nIndex, lpszString);
	}

	internal static unsafe CRuntimeClass* btl()
	{
		return Module1.csw();
	}

	internal static unsafe void DoDataExchange(CCommDetailsDlg* dialog, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)dialog, pDX);
		Module1.DDX_Text(pDX, 13009, (global::ATL.CStringW*)((IntPtr)dialog + 116));
		Module1.DDX_Text(pDX, 13038, (global::ATL.CStringW*)((IntPtr)dialog + 120));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CCommDetailsDlg* dialog)
	{
		return Module1.CCommDetailsDlg_GetThisMessageMap();
	}

	internal static unsafe int SelectValueInComboBox(CComboBox* box, uint value)
	{
		return Module1.SelectItemByData(box, value);
	}

	internal static unsafe int GetCurrentItemData(CComboBox* box)
	{
		return Module1.GetSelectedItemData(box);
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CCommParmDlg2* dialog)
	{
		return Module1.CCommParmDlg2_GetThisMessageMap();
	}

	internal static unsafe int OnInitDialog(CCommParmDlg2* dialog)
	{
		Module1.CToolTipDialog_OnInitDialog((CToolTipDialog*)dialog);
		Module1.ayd((CComboBox*)((IntPtr)dialog + 568), (uint)Module1.BaudRate(*((IntPtr*)((IntPtr)dialog + 1408))));
		Module1.aye((CComboBox*)((IntPtr)dialog + 400), (uint)Module1.avu(*((IntPtr*)((IntPtr)dialog + 1408))));
		Module1.ayf((CComboBox*)((IntPtr)dialog + 484), (uint)Module1.avv(*((IntPtr*)((IntPtr)dialog + 1408))));
		Module1.ayg((CComboBox*)((IntPtr)dialog + 316), (uint)Module1.avt(*((IntPtr*)((IntPtr)dialog + 1408))));
		Module1.ayh((CComboBox*)((IntPtr)dialog + 232), (uint)Module1.CDcb_GetFlowControl(*((IntPtr*)((IntPtr)dialog + 1408))));
		return 1;
	}

	internal static unsafe void UpdateControls(CCommParmDlg2* dialog)
	{
		bool enable = Module1.bgs(*((IntPtr*)((IntPtr)dialog + 1408)));
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 568), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 400), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 484), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 316), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 736), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 820), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 904), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 988), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 1072), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 1156), enable ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 1240), enable ? 1 : 0);
		Module1.CWnd_ShowWindow((CWnd*)((IntPtr)dialog + 1324), 5);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 1324), 1);
	}

	internal static unsafe void bud(CCommParmDlg2* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		Module1.avr(*((IntPtr*)((IntPtr)dialog + 1408)));
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bue(CCommParmDlg2* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		Module1.avs(*((IntPtr*)((IntPtr)dialog + 1408)));
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bug(CCommParmDlg2* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		Module1.BaudRate(*((IntPtr*)((IntPtr)dialog + 1408)), 9600);
		Module1.avr(*((IntPtr*)((IntPtr)dialog + 1408)));
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void buh(CCommParmDlg2* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		Module1.BaudRate(*((IntPtr*)((IntPtr)dialog + 1408)), 9600);
		Module1.avs(*((IntPtr*)((IntPtr)dialog + 1408)));
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bui(CCommParmDlg2* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		Module1.BaudRate(*((IntPtr*)((IntPtr)dialog + 1408)), 38400);
		Module1.avs(*((IntPtr*)((IntPtr)dialog + 1408)));
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void buj(CCommParmDlg2* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		Module1.BaudRate(*((IntPtr*)((IntPtr)dialog + 1408)), 115200);
		Module1.avs(*((IntPtr*)((IntPtr)dialog + 1408)));
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bum(CCommParmDlg2* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe CWaitCursor* CWaitCursor_Construct(CWaitCursor* cursor)
	{
		Module1.CCmdTarget_BeginWaitCursor((CCmdTarget*)Module1.AfxGetApp());
		return cursor;
	}

	internal static unsafe int SelectItemByData(CComboBox* box, uint value)
	{
		int index;
		int count = Module1.CComboBox_GetCount(box);
		int result;
		if (count == -1)
		{
			result = count;
		}
		else
		{
			for (index = 0; index < count; index++)
			{
				if (value == Module1.CComboBox_GetItemData(box, index))
				{
					return Module1.CComboBox_SetCurSel(box, index);
				}
			}
			result = Module1.CComboBox_SetCurSel(box, -1);
		}
		return result;
	}

	internal static unsafe int GetSelectedItemData(CComboBox* box)
	{
		int result;
		int selection = Module1.CComboBox_GetCurSel(box);
		result = (int)Module1.CComboBox_GetItemData(box, selection);
		return result;
	}

	internal static unsafe CMenu* CMenu_GetSubMenu(CMenu* menu, int nPos)
	{
		return Module1.CMenu_FromHandle(Module1.GetSubMenu(*(HMENU__**)((IntPtr)menu + 4), nPos));
	}

	internal static unsafe uint CMenu_GetMenuItemID(CMenu* menu, int nPos)
	{
		return Module1.GetMenuItemID(*(HMENU__**)((IntPtr)menu + 4), nPos);
	}

	internal static unsafe uint CMenu_GetMenuItemCount(CMenu* menu)
	{
		return (uint)Module1.GetMenuItemCount(*(HMENU__**)((IntPtr)menu + 4));
	}

	internal static unsafe void DoDataExchange(CHidDetails* dialog, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)dialog, pDX);
		Module1.DDX_Text(pDX, 13009, (global::ATL.CStringW*)((IntPtr)dialog + 116));
		Module1.DDX_Text(pDX, 13010, (global::ATL.CStringW*)((IntPtr)dialog + 120));
		Module1.DDX_Text(pDX, 13011, (global::ATL.CStringW*)((IntPtr)dialog + 124));
		Module1.DDX_Text(pDX, 13012, (global::ATL.CStringW*)((IntPtr)dialog + 128));
		Module1.DDX_Text(pDX, 13013, (global::ATL.CStringW*)((IntPtr)dialog + 132));
		Module1.DDX_Text(pDX, 13038, (global::ATL.CStringW*)((IntPtr)dialog + 136));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CHidDetails* dialog)
	{
		return Module1.CHidDetails_GetThisMessageMap();
	}

	internal static unsafe ushort GetCapsUsage(_HIDP_CAPS* pCaps)
	{
		return *(ushort*)pCaps;
	}

	internal static unsafe ushort GetCapsUsagePage(_HIDP_CAPS* pCaps)
	{
		return *(ushort*)((IntPtr)pCaps + 2);
	}

	internal static unsafe void DoDataExchange(CPortDlg2* dialog, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)dialog, pDX);
		Module1.DDX_Control(pDX, 13019, (CWnd*)((IntPtr)dialog + 232));
		Module1.DDX_CBString(pDX, 13019, (global::ATL.CStringW*)((IntPtr)dialog + 316));
		Module1.DDX_Control(pDX, 13038, (CWnd*)((IntPtr)dialog + 320));
		if (*(int*)pDX == 0)
		{
			Module1.UpdateControls(dialog);
		}
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CPortDlg2* dialog)
	{
		return Module1.CPortDlg2_GetThisMessageMap();
	}

	internal static unsafe void UpdateControls(CPortDlg2* dialog)
	{
		Module1.CWnd_ShowWindow((CWnd*)((IntPtr)dialog + 320), 5);
		int enable;
		if (*((IntPtr*)((IntPtr)dialog + 404)) != (IntPtr)0)
		{
			enable = 1;
		}
		else
		{
			enable = 0;
		}
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 320), enable);
	}

	internal static unsafe void* CPortManGui_DeletingDestructor(CPortManGui* gui, uint flags)
	{
		Module1.CPortManGui_Destroy(gui);
		if ((flags & 1U) != 0U)
		{
			Module1.ays((void*)gui);
		}
		return (void*)gui;
	}

	internal static unsafe CRuntimeClass* bvu()
	{
		return Module1.bie();
	}

	internal static unsafe int IsInList(uint dwValue, uint ListSize, uint* pList)
	{
		int result;
		for (uint index = 0U; index < ListSize; index += 1U)
		{
			if (pList[index] == dwValue)
			{
				result = 1;
				return result;
			}
		}
		result = 0;
		return result;
	}

	internal static unsafe int ComboFindString(CComboBox* combo, int nStartAfter, char* lpszString)
	{
		return Module1.SendMessage(*(HWND__**)((IntPtr)combo + 32), 332U, (uint)nStartAfter, lpszString);
	}

	internal static unsafe void DoDataExchange(CSpecialBaudDlg* dialog, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)dialog, pDX);
		Module1.DDX_Text(pDX, 13040, (int*)((IntPtr)dialog + 116));
		Module1.DDX_Text(pDX, 13041, (int*)((IntPtr)dialog + 120));
		Module1.DDX_Text(pDX, 13042, (int*)((IntPtr)dialog + 124));
		Module1.DDX_Text(pDX, 13043, (int*)((IntPtr)dialog + 128));
		Module1.DDX_Text(pDX, 13044, (int*)((IntPtr)dialog + 132));
		Module1.DDX_Text(pDX, 13045, (int*)((IntPtr)dialog + 136));
		Module1.DDX_Text(pDX, 13046, (int*)((IntPtr)dialog + 140));
		Module1.DDX_Text(pDX, 13047, (int*)((IntPtr)dialog + 144));
		Module1.DDX_Text(pDX, 13039, (double*)((IntPtr)dialog + 152));
		Module1.DDX_CBString(pDX, 13019, (global::ATL.CStringW*)((IntPtr)dialog + 160));
		Module1.DDX_Control(pDX, 13019, (CWnd*)((IntPtr)dialog + 164));
		Module1.DDX_Check(pDX, 13048, (int*)((IntPtr)dialog + 248));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CSpecialBaudDlg* dialog)
	{
		return Module1.CSpecialBaudDlg_GetThisMessageMap();
	}

	internal static unsafe void OnOK(CSpecialBaudDlg* dialog)
	{
		Module1.bwx(dialog);
		Module1.CDialog_OnOK((CDialog*)dialog);
	}

	internal static unsafe void bwz(CSpecialBaudDlg* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		*(double*)((IntPtr)dialog + 152) = Module1.aku;
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bxa(CSpecialBaudDlg* dialog)
	{
		Module1.CWnd_UpdateData((CWnd*)dialog, 1);
		*(double*)((IntPtr)dialog + 152) = Module1.aku * 2.0;
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe int OnInitDialog(CSpecialBaudDlg* dialog)
	{
		Module1.CDialog_OnInitDialog((CDialog*)dialog);
		Module1.bxc(dialog);
		return 1;
	}

	internal static unsafe void bxe(CSpecialBaudDlg* dialog)
	{
		int selection = Module1.CComboBox_GetCurSel((CComboBox*)((IntPtr)dialog + 164));
		if (selection >= 0)
		{
			Module1.CComboBox_GetLBText((CComboBox*)((IntPtr)dialog + 164), selection, (global::ATL.CStringW*)((IntPtr)dialog + 160));
			Module1.bxc(dialog);
		}
	}

	internal static unsafe void bxf(CSpecialBaudDlg* dialog)
	{
		*(int*)((IntPtr)dialog + 116) = 0;
		*(int*)((IntPtr)dialog + 120) = 0;
		*(int*)((IntPtr)dialog + 124) = 0;
		*(int*)((IntPtr)dialog + 128) = 0;
		*(int*)((IntPtr)dialog + 132) = 0;
		*(int*)((IntPtr)dialog + 136) = 0;
		*(int*)((IntPtr)dialog + 140) = 0;
		*(int*)((IntPtr)dialog + 144) = 0;
		*(double*)((IntPtr)dialog + 152) = 1.0;
		*(int*)((IntPtr)dialog + 248) = 1;
		Module1.CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe CRuntimeClass* bxg()
	{
		return Module1.csw();
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CToolTipDialog* dialog)
	{
		return Module1.CToolTipDialog_GetThisMessageMap();
	}

	internal static unsafe int CToolTipDialog_LoadAccelTable(CToolTipDialog* dialog, char* lpszResourceName)
	{
		int result = 0;
		HINSTANCE__* instance = Module1.AfxFindResourceHandle(lpszResourceName, 9);
		*(HACCEL__**)((IntPtr)dialog + 228) = Module1.LoadAcceleratorsW(instance, lpszResourceName);
		if (*(HACCEL__**)((IntPtr)dialog + 228) != null)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal static void bxs(int bEnable)
	{
		Module1.alk = bEnable;
	}

	internal static unsafe void CWnd_Invalidate(CWnd* window, int bErase)
	{
		Module1.InvalidateRect(*(HWND__**)((IntPtr)window + 32), null, bErase);
	}

	internal static unsafe void CWnd_ScreenToClient(CWnd* window, tagPOINT* lpPoint)
	{
		Module1.ScreenToClient(*(HWND__**)((IntPtr)window + 32), lpPoint);
	}

	internal static unsafe int GetClassName(HWND__* hWnd, char* lpClassName, int nMaxCount)
	{
		return Module1.GetClassNameW(hWnd, lpClassName, nMaxCount);
	}

	internal static unsafe void CToolTipCtrl_RelayEvent(CToolTipCtrl* toolTip, tagMSG* lpMsg)
	{
		Module1.SendMessage(*(HWND__**)((IntPtr)toolTip + 32), 1031U, 0U, lpMsg);
	}

	internal static unsafe CWnd* CWnd_GetWindow(CWnd* window, uint nCmd)
	{
		return Module1.CWnd_FromHandle(Module1.GetWindow(*(HWND__**)((IntPtr)window + 32), nCmd));
	}

	internal static unsafe void CToolTipCtrl_Activate(CToolTipCtrl* toolTip, int bActivate)
	{
		Module1.SendMessage(*(HWND__**)((IntPtr)toolTip + 32), 1025U, (uint)bActivate, 0);
	}

	internal static unsafe CFileMapping* CFileMapping_Construct(CFileMapping* mapping)
	{
		*(void**)mapping = null;
		*(void**)((IntPtr)mapping + 4) = null;
		*(int*)((IntPtr)mapping + 8) = 0;
		return mapping;
	}

	internal static unsafe void CFileMapping_Close(CFileMapping* mapping)
	{
		if (*(void**)((IntPtr)mapping + 4) != null)
		{
			Module1.UnmapViewOfFile(*(void**)((IntPtr)mapping + 4));
		}
		if (*(void**)mapping != null)
		{
			Module1.CloseHandle(*(void**)mapping);
		}
		*(void**)((IntPtr)mapping + 4) = null;
		*(void**)mapping = null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CFileMapping_Create(CFileMapping* mapping, char* name, int size)
	{
		*(int*)((IntPtr)mapping + 8) = size;
		*(void**)mapping = Module1.CreateFileMappingW((void*)(-1), null, 4U, 0U, (uint)(*(int*)((IntPtr)mapping + 8))
			, name);
		bool result;
		if (*(void**)mapping == null)
		{
			result = false;
		}
		else
		{
			*(void**)((IntPtr)mapping + 4) = Module1.MapViewOfFile(*(void**)mapping, 983071U, 0U, 0U, 0U);
			if (*(void**)((IntPtr)mapping + 4) == null)
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}
		return result;
	}

	internal static unsafe void CFileMapping_Write(CFileMapping* mapping, sbyte* pSource, uint size)
	{
		uint clamped;
		uint count;
		if (size < (uint)(*(int*)((IntPtr)mapping + 8)))
		{
			clamped = size;
		}
		else
		{
			clamped = (uint)(*(int*)((IntPtr)mapping + 8));
		}
		count = clamped;
		Module1.memcpy(*(void**)((IntPtr)mapping + 4), (void*)(pSource), count);
	}

	internal static unsafe void CFileMapping_Read(CFileMapping* mapping, sbyte** pBuffer, uint buffersize)
	{
		uint size;
		uint count;
		if (buffersize < (uint)(*(int*)((IntPtr)mapping + 8)))
		{
			size = buffersize;
		}
		else
		{
			size = (uint)(*(int*)((IntPtr)mapping + 8));
		}
		count = size;
		Module1.memcpy((void*)(*pBuffer), *(void**)((IntPtr)mapping + 4), count);
	}

	internal static unsafe uint CInterProcMsg_GetQueryMessage(CInterProcMsg* msg)
	{
		return (uint)(*(int*)((IntPtr)msg + 4));
	}

	internal static unsafe uint CInterProcMsg_GetReplyMessage(CInterProcMsg* msg)
	{
		return (uint)(*(int*)((IntPtr)msg + 8));
	}

	internal static unsafe uint CInterProcMsg_GetReturnMessage(CInterProcMsg* msg)
	{
		return (uint)(*(int*)((IntPtr)msg + 12));
	}

	internal static unsafe void CInterProcCommPortBorrow_Reply(CInterProcCommPortBorrow* borrow, uint received_wparam, int lparam)
	{
		Module1.CInterProcMsg_PostReply((CInterProcMsg*)borrow, *(HWND__**)((IntPtr)borrow + 40), received_wparam, lparam);
	}

	internal static unsafe void CInterProcCommPortBorrow_SetWindow(CInterProcCommPortBorrow* borrow, HWND__* handle, uint* wm_port_query, uint* wm_port_return, uint* wm_port_reply)
	{
		*(HWND__**)((IntPtr)borrow + 40) = handle;
		*wm_port_query = Module1.CInterProcMsg_GetQueryMessage((CInterProcMsg*)borrow);
		*wm_port_return = Module1.CInterProcMsg_GetReturnMessage((CInterProcMsg*)borrow);
		*wm_port_reply = Module1.CInterProcMsg_GetReplyMessage((CInterProcMsg*)borrow);
	}

	internal static unsafe void CInterProcMsg_PostQuery(CInterProcMsg* msg, HWND__* our_hwnd, int lparam)
	{
		Module1.PostMessageW((HWND__*)65535, Module1.CInterProcMsg_GetQueryMessage(msg), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CInterProcMsg_PostReturn(CInterProcMsg* msg, HWND__* our_hwnd, int lparam)
	{
		Module1.PostMessageW((HWND__*)65535, Module1.CInterProcMsg_GetReturnMessage(msg), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CInterProcMsg_PostReply(CInterProcMsg* msg, HWND__* our_hwnd, uint received_wparam, int lparam)
	{
		Module1.PostMessageW((HWND__*)received_wparam, Module1.CInterProcMsg_GetReplyMessage(msg), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CDeviceChangeHandler_SetWindow(CDeviceChangeHandler* handler, HWND__* hWnd)
	{
		*(HWND__**)((IntPtr)handler + 4) = hWnd;
		Module1.bzg(handler);
	}

	internal static unsafe void CDeviceChangeHandler_Unregister(CDeviceChangeHandler* handler, void** Handle)
	{
		if (*Handle != null)
		{
			Module1.UnregisterDeviceNotification(*Handle);
			*Handle = null;
		}
	}

	internal static unsafe void CDeviceChangeHandler_UnregisterAll(CDeviceChangeHandler* handler)
	{
		for (int i = 0; i < 4; i++)
		{
			Module1.CDeviceChangeHandler_Unregister(handler, (void**)((IntPtr)handler + 8 + i * 4));
		}
	}

	internal static unsafe void bzh(CDeviceChangeHandler* handler)
	{
		Module1.SetEvent(*(void**)((IntPtr)handler + 28));
	}

	internal static unsafe void bzi(CDeviceChangeHandler* handler)
	{
		Module1.SetEvent(*(void**)((IntPtr)handler + 32));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CDeviceChangeThread* thread)
	{
		return Module1.CDeviceChangeThread_GetThisMessageMap();
	}

	internal static unsafe int bzp(CDeviceChangeThread* thread)
	{
		Module1.bzi(*((CDeviceChangeHandler**)((IntPtr)thread + 72)));
		return Module1.cuh((CWinThread*)thread);
	}

	internal static unsafe CRuntimeClass* bzq()
	{
		return Module1.cuo();
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CDeviceChangeReceiver* receiver)
	{
		return Module1.CDeviceChangeReceiver_GetThisMessageMap();
	}

	internal static unsafe int CDeviceChangeReceiver_OnPortRemovePending(CDeviceChangeReceiver* receiver, uint wparam, int lparam)
	{
		_DEV_BROADCAST_PORT_W* broadcast = null;
		byte* buffer = null;
		uint nameBytes;
		char* portName = (char*)lparam;
		nameBytes = (Module1.wcslen(portName) + 1U) * 2U;
		uint size = nameBytes + 16U;
		buffer = (byte*)Module1.NewArray(size + 1U);
		broadcast = (_DEV_BROADCAST_PORT_W*)buffer;
		*(uint*)broadcast = size;
		*(uint*)((IntPtr)broadcast + 4) = 3U;
		*(uint*)((IntPtr)broadcast + 8) = 0U;
		Module1.memcpy((void*)((IntPtr)broadcast + 12), (void*)portName, nameBytes);
		Module1.CDeviceChangeReceiver_OnDeviceChange(receiver, 32771U, broadcast);
		Module1.DeleteArray((void*)buffer);
		return 0;
	}

	internal static unsafe void caf(CWnd* window)
	{
		Module1.cum(window);
	}

	internal static unsafe CRect* CRect_Construct(CRect* rect, int left, int top, int right, int bottom)
	{
		*(int*)rect = left;
		*(int*)((IntPtr)rect + 4) = top;
		*(int*)((IntPtr)rect + 8) = right;
		*(int*)((IntPtr)rect + 12) = bottom;
		return rect;
	}

	internal static unsafe uint CActionEvent_TriggerAndWait(CActionEvent* actionEvent, uint dwMilliseconds)
	{
		Module1.CActionEvent_Trigger(actionEvent);
		return Module1.CActionEvent_WaitForDone(actionEvent, dwMilliseconds);
	}

	internal static unsafe void* CActionEvent_GetTriggerHandle(CActionEvent* actionEvent)
	{
		return *(void**)actionEvent;
	}

	internal static unsafe CRuntimeClass* cak()
	{
		return Module1.cmm();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cas(CPort* port)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cat(CPort* port)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cau(CPort* port, [MarshalAs(UnmanagedType.U1)] bool bUnplugged)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPort_SetQueueSizes(CPort* port, uint rx, uint tx)
	{
		*(uint*)((IntPtr)port + 24) = rx;
		*(uint*)((IntPtr)port + 28) = tx;
		return true;
	}

	internal static unsafe int caw(CPort* port)
	{
		return 0;
	}

	internal static unsafe int cax(CPort* port, sbyte* lpszBlock, int nMaxLength)
	{
		return 0;
	}

	internal static unsafe int cay(CPort* port, sbyte* lpszBlock, int nMaxLength)
	{
		return 0;
	}

	internal static unsafe int caz(CPort* port, int* @byte)
	{
		return 0;
	}

	internal static unsafe int caz(CPort* port)
	{
		return -1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cba(CPort* port, byte bByte)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbb(CPort* port, sbyte* str, uint size)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbc(CPort* port, sbyte* str, uint size)
	{
		return false;
	}

	internal static unsafe void cbd(CPort* port)
	{
	}

	internal static unsafe uint cbe(CPort* port)
	{
		return 0U;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbf(CPort* port)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbg(CPort* port, _COMMTIMEOUTS* pTimeouts)
	{
		return true;
	}

	internal static unsafe int cbh(CPort* port)
	{
		return 13133;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbi(CPort* port)
	{
		int num;
		if ((*(int*)((IntPtr)port + 16) & 32) != 0)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return num != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbj(CPort* port)
	{
		int num;
		if ((*(int*)((IntPtr)port + 16) & 16) != 0)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return num != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbk(CPort* port)
	{
		int num;
		if ((*(int*)((IntPtr)port + 16) & 64) != 0)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return num != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPort_GetModemStatus(CPort* port, uint* lpModemStat)
	{
		if (lpModemStat != null)
		{
			*lpModemStat = 0U;
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbm(CPort* port)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbn(CPort* port)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbo(CPort* port)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbp(CPort* port)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbq(CPort* port)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbr(CPort* port)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbt(CPort* port)
	{
		return false;
	}

	internal static unsafe uint cbv(CPort* port)
	{
		return 1359U;
	}

	internal static unsafe void cbw(CPort* port)
	{
		*(uint*)((IntPtr)port + 64) = 0U;
		*(uint*)((IntPtr)port + 68) = 0U;
		*(void**)((IntPtr)port + 132) = Module1.CActionEvent_GetTriggerHandle((CActionEvent*)((IntPtr)port + 36));
		*(void**)((IntPtr)port + 136) = *(void**)((IntPtr)port + 72);
		*(void**)((IntPtr)port + 140) = Module1.CActionEvent_GetTriggerHandle((CActionEvent*)((IntPtr)port + 44));
		Module1.SetEvent(*(void**)((IntPtr)port + 52));
	}

	internal static unsafe void cbx(CPort* port)
	{
		Module1.ResetEvent(*(void**)((IntPtr)port + 52));
		Module1.CActionEvent_SignalDone((CActionEvent*)((IntPtr)port + 36));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cby(CPort* port)
	{
		int num;
		if (0U == Module1.WaitForSingleObject(*(void**)((IntPtr)port + 52), 0U))
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return num != 0;
	}

	internal static unsafe void cbz(CPort* port)
	{
		if (Module1.cby(port) && *((IntPtr*)((IntPtr)port + 152)) != (IntPtr)0)
		{
			Module1.cdz(*((CThreadMan**)((IntPtr)port + 152)));
		}
	}

	internal static unsafe void cca(CPort* port)
	{
		if (Module1.cby(port) && *((IntPtr*)((IntPtr)port + 152)) != (IntPtr)0)
		{
			Module1.cea(*((CThreadMan**)((IntPtr)port + 152)));
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ccc(CPort* port, ReadFunctor* pFunctorRead, uint nMaxLength, StatusFunctor* pFunctorStatus, uint mask)
	{
		*(ReadFunctor**)((IntPtr)port + 12) = pFunctorRead;
		*(uint*)((IntPtr)port + 144) = nMaxLength;
		*(StatusFunctor**)((IntPtr)port + 8) = pFunctorStatus;
		*(uint*)((IntPtr)port + 148) = mask;
		return Module1.ccb(port);
	}

	internal static unsafe void cce(CPort* port)
	{
		Module1.CActionEvent_TriggerAndWait((CActionEvent*)((IntPtr)port + 44), uint.MaxValue);
	}

	internal static unsafe void CPort_SetThreadMan(CPort* port, CThreadMan* pThreadMan)
	{
		*(CThreadMan**)((IntPtr)port + 152) = pThreadMan;
	}

	internal static unsafe int DispatchMessage(tagMSG* lpMsg)
	{
		return Module1.DispatchMessageW(lpMsg);
	}

	internal static unsafe CRuntimeClass* ccg()
	{
		return Module1.ccw();
	}

	internal static unsafe CRuntimeClass* ccv()
	{
		return Module1.cal();
	}

	internal static unsafe void* CFifo_DeletingDestructor(CFifo* fifo, uint flags)
	{
		Module1.boy(fifo);
		if ((flags & 1U) != 0U)
		{
			Module1.delete((void*)fifo);
		}
		return (void*)fifo;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPortUsbBase_IsInVidPidTable(CPortUsbBase* port, ushort pid, ushort vid, tagVidPiDTable* pList)
	{
		int index = 0;
		bool result;
		while (*((ushort*)((IntPtr)pList + index * 4)) != 0)
		{
			if ((int)pid == (int)(*((ushort*)((IntPtr)pList + index * 4 + 2))) && (int)vid == (int)(*((ushort*)((IntPtr)pList + index * 4))))
			{
				result = true;
				return result;
			}
			index++;
		}
		result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPortUsbBase_ClearInput(CPortUsbBase* port)
	{
		Module1.CFifo_Clear(*((_dev_info_data**)((IntPtr)port + 180)));
		return true;
	}

	internal static unsafe int CPortUsbBase_GetInputCount(CPortUsbBase* port)
	{
		return Module1.CFifo_GetCount(*((_dev_info_data**)((IntPtr)port + 180)));
	}

	internal static unsafe int cdf(CPortUsbBase* port, sbyte* lpszBlock, int nMaxLength)
	{
		return Module1.bpe(*((_dev_info_data**)((IntPtr)port + 180)), lpszBlock, nMaxLength);
	}

	internal static unsafe int cdg(CPortUsbBase* port, sbyte* lpszBlock, int nMaxLength)
	{
		return Module1.bpd(*((_dev_info_data**)((IntPtr)port + 180)), lpszBlock, nMaxLength);
	}

	internal static unsafe int cdh(CPortUsbBase* port, int* @byte)
	{
		short value = Module1.bpe(*((_dev_info_data**)((IntPtr)port + 180)));
		if (value != -1)
		{
			*@byte = (int)value & 255;
		}
		int result;
		if (value != -1)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal static unsafe int cdh(CPortUsbBase* port)
	{
		return Module1.bpe(*((_dev_info_data**)((IntPtr)port + 180)));
	}
}
