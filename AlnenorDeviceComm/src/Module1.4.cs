using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static unsafe void CWnd_DoDataExchange(CWnd* b, CDataExchange* pDX)
	{
	}

	internal static unsafe void DoDataExchange(CAdvancedPortHideDlg* b, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)b, pDX);
		Module1.DDX_Control(pDX, 13019, (CWnd*)((IntPtr)b + 116));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CAdvancedPortHideDlg* b)
	{
		return Module1.CAdvancedPortHideDlg_GetThisMessageMap();
	}

	internal static unsafe int OnInitDialog(CAdvancedPortHideDlg* b)
	{
		Module1.CDialog_OnInitDialog((CDialog*)b);
		Module1.bvq((CComboBox*)((IntPtr)b + 116));
		return 1;
	}

	internal static unsafe void btb(CAdvancedPortHideDlg* b)
	{
		Module1.bvr((CComboBox*)((IntPtr)b + 116));
	}

	internal static unsafe void btc(CAdvancedPortHideDlg* b)
	{
		Module1.bsd((CComboBox*)((IntPtr)b + 116));
		Module1.bvr((CComboBox*)((IntPtr)b + 116));
	}

	internal static unsafe void OnOK(CAdvancedPortHideDlg* b)
	{
		Module1.btb(b);
		Module1.CDialog_OnOK((CDialog*)b);
	}

	internal static unsafe int ComboDeleteString(CComboBox* b, uint nIndex)
	{
		return Module1.SendMessage(*(HWND__**)((IntPtr)b + 32), 324U, nIndex, 0);
	}

	internal static unsafe int ComboInsertString(CComboBox* b, int nIndex, char* lpszString)
	{
		return Module1.SendMessage(*(HWND__**)((IntPtr)b + 32), 330U, (uint)nIndex, lpszString);
	}

	internal static unsafe CRuntimeClass* btl()
	{
		return Module1.csw();
	}

	internal static unsafe void DoDataExchange(CCommDetailsDlg* b, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)b, pDX);
		Module1.DDX_Text(pDX, 13009, (global::ATL.CStringW*)((IntPtr)b + 116));
		Module1.DDX_Text(pDX, 13038, (global::ATL.CStringW*)((IntPtr)b + 120));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CCommDetailsDlg* b)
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

	internal static unsafe AFX_MSGMAP* GetMessageMap(CCommParmDlg2* b)
	{
		return Module1.CCommParmDlg2_GetThisMessageMap();
	}

	internal static unsafe int OnInitDialog(CCommParmDlg2* b)
	{
		Module1.CToolTipDialog_OnInitDialog((CToolTipDialog*)b);
		Module1.ayd((CComboBox*)((IntPtr)b + 568), (uint)Module1.BaudRate(*((IntPtr*)((IntPtr)b + 1408))));
		Module1.aye((CComboBox*)((IntPtr)b + 400), (uint)Module1.avu(*((IntPtr*)((IntPtr)b + 1408))));
		Module1.ayf((CComboBox*)((IntPtr)b + 484), (uint)Module1.avv(*((IntPtr*)((IntPtr)b + 1408))));
		Module1.ayg((CComboBox*)((IntPtr)b + 316), (uint)Module1.avt(*((IntPtr*)((IntPtr)b + 1408))));
		Module1.ayh((CComboBox*)((IntPtr)b + 232), (uint)Module1.CDcb_GetFlowControl(*((IntPtr*)((IntPtr)b + 1408))));
		return 1;
	}

	internal static unsafe void UpdateControls(CCommParmDlg2* b)
	{
		bool flag = Module1.bgs(*((IntPtr*)((IntPtr)b + 1408)));
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 568), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 400), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 484), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 316), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 736), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 820), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 904), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 988), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 1072), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 1156), flag ? 1 : 0);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 1240), flag ? 1 : 0);
		Module1.CWnd_ShowWindow((CWnd*)((IntPtr)b + 1324), 5);
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 1324), 1);
	}

	internal static unsafe void bud(CCommParmDlg2* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		Module1.avr(*((IntPtr*)((IntPtr)b + 1408)));
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe void bue(CCommParmDlg2* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		Module1.avs(*((IntPtr*)((IntPtr)b + 1408)));
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe void bug(CCommParmDlg2* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		Module1.BaudRate(*((IntPtr*)((IntPtr)b + 1408)), 9600);
		Module1.avr(*((IntPtr*)((IntPtr)b + 1408)));
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe void buh(CCommParmDlg2* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		Module1.BaudRate(*((IntPtr*)((IntPtr)b + 1408)), 9600);
		Module1.avs(*((IntPtr*)((IntPtr)b + 1408)));
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe void bui(CCommParmDlg2* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		Module1.BaudRate(*((IntPtr*)((IntPtr)b + 1408)), 38400);
		Module1.avs(*((IntPtr*)((IntPtr)b + 1408)));
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe void buj(CCommParmDlg2* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		Module1.BaudRate(*((IntPtr*)((IntPtr)b + 1408)), 115200);
		Module1.avs(*((IntPtr*)((IntPtr)b + 1408)));
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe void bum(CCommParmDlg2* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe CWaitCursor* CWaitCursor_Construct(CWaitCursor* b)
	{
		Module1.CCmdTarget_BeginWaitCursor((CCmdTarget*)Module1.AfxGetApp());
		return b;
	}

	internal static unsafe int SelectItemByData(CComboBox* box, uint value)
	{
		int num;
		int num2 = Module1.CComboBox_GetCount(box);
		int result;
		if (num2 == -1)
		{
			result = num2;
		}
		else
		{
			for (num = 0; num < num2; num++)
			{
				if (value == Module1.CComboBox_GetItemData(box, num))
				{
					return Module1.CComboBox_SetCurSel(box, num);
				}
			}
			result = Module1.CComboBox_SetCurSel(box, -1);
		}
		return result;
	}

	internal static unsafe int GetSelectedItemData(CComboBox* box)
	{
		int result;
		int num = Module1.CComboBox_GetCurSel(box);
		result = (int)Module1.CComboBox_GetItemData(box, num);
		return result;
	}

	internal static unsafe CMenu* CMenu_GetSubMenu(CMenu* b, int nPos)
	{
		return Module1.CMenu_FromHandle(Module1.GetSubMenu(*(HMENU__**)((IntPtr)b + 4), nPos));
	}

	internal static unsafe uint CMenu_GetMenuItemID(CMenu* b, int nPos)
	{
		return Module1.GetMenuItemID(*(HMENU__**)((IntPtr)b + 4), nPos);
	}

	internal static unsafe uint CMenu_GetMenuItemCount(CMenu* b)
	{
		return (uint)Module1.GetMenuItemCount(*(HMENU__**)((IntPtr)b + 4));
	}

	internal static unsafe void DoDataExchange(CHidDetails* b, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)b, pDX);
		Module1.DDX_Text(pDX, 13009, (global::ATL.CStringW*)((IntPtr)b + 116));
		Module1.DDX_Text(pDX, 13010, (global::ATL.CStringW*)((IntPtr)b + 120));
		Module1.DDX_Text(pDX, 13011, (global::ATL.CStringW*)((IntPtr)b + 124));
		Module1.DDX_Text(pDX, 13012, (global::ATL.CStringW*)((IntPtr)b + 128));
		Module1.DDX_Text(pDX, 13013, (global::ATL.CStringW*)((IntPtr)b + 132));
		Module1.DDX_Text(pDX, 13038, (global::ATL.CStringW*)((IntPtr)b + 136));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CHidDetails* b)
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

	internal static unsafe void DoDataExchange(CPortDlg2* b, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)b, pDX);
		Module1.DDX_Control(pDX, 13019, (CWnd*)((IntPtr)b + 232));
		Module1.DDX_CBString(pDX, 13019, (global::ATL.CStringW*)((IntPtr)b + 316));
		Module1.DDX_Control(pDX, 13038, (CWnd*)((IntPtr)b + 320));
		if (*(int*)pDX == 0)
		{
			Module1.UpdateControls(b);
		}
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CPortDlg2* b)
	{
		return Module1.CPortDlg2_GetThisMessageMap();
	}

	internal static unsafe void UpdateControls(CPortDlg2* b)
	{
		Module1.CWnd_ShowWindow((CWnd*)((IntPtr)b + 320), 5);
		int nCmdShow;
		if (*((IntPtr*)((IntPtr)b + 404)) != (IntPtr)0)
		{
			nCmdShow = 1;
		}
		else
		{
			nCmdShow = 0;
		}
		Module1.CWnd_EnableWindow((CWnd*)((IntPtr)b + 320), nCmdShow);
	}

	internal static unsafe void* CPortManGui_DeletingDestructor(CPortManGui* b, uint l)
	{
		Module1.CPortManGui_Destroy(b);
		if ((l & 1U) != 0U)
		{
			Module1.ays((void*)b);
		}
		return (void*)b;
	}

	internal static unsafe CRuntimeClass* bvu()
	{
		return Module1.bie();
	}

	internal static unsafe int IsInList(uint dwValue, uint ListSize, uint* pList)
	{
		int result;
		for (uint num = 0U; num < ListSize; num += 1U)
		{
			if (pList[num] == dwValue)
			{
				result = 1;
				return result;
			}
		}
		result = 0;
		return result;
	}

	internal static unsafe int ComboFindString(CComboBox* b, int nStartAfter, char* lpszString)
	{
		return Module1.SendMessage(*(HWND__**)((IntPtr)b + 32), 332U, (uint)nStartAfter, lpszString);
	}

	internal static unsafe void DoDataExchange(CSpecialBaudDlg* b, CDataExchange* pDX)
	{
		Module1.CWnd_DoDataExchange((CWnd*)b, pDX);
		Module1.DDX_Text(pDX, 13040, (int*)((IntPtr)b + 116));
		Module1.DDX_Text(pDX, 13041, (int*)((IntPtr)b + 120));
		Module1.DDX_Text(pDX, 13042, (int*)((IntPtr)b + 124));
		Module1.DDX_Text(pDX, 13043, (int*)((IntPtr)b + 128));
		Module1.DDX_Text(pDX, 13044, (int*)((IntPtr)b + 132));
		Module1.DDX_Text(pDX, 13045, (int*)((IntPtr)b + 136));
		Module1.DDX_Text(pDX, 13046, (int*)((IntPtr)b + 140));
		Module1.DDX_Text(pDX, 13047, (int*)((IntPtr)b + 144));
		Module1.DDX_Text(pDX, 13039, (double*)((IntPtr)b + 152));
		Module1.DDX_CBString(pDX, 13019, (global::ATL.CStringW*)((IntPtr)b + 160));
		Module1.DDX_Control(pDX, 13019, (CWnd*)((IntPtr)b + 164));
		Module1.DDX_Check(pDX, 13048, (int*)((IntPtr)b + 248));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CSpecialBaudDlg* b)
	{
		return Module1.CSpecialBaudDlg_GetThisMessageMap();
	}

	internal static unsafe void OnOK(CSpecialBaudDlg* b)
	{
		Module1.bwx(b);
		Module1.CDialog_OnOK((CDialog*)b);
	}

	internal static unsafe void bwz(CSpecialBaudDlg* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		*(double*)((IntPtr)b + 152) = Module1.aku;
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe void bxa(CSpecialBaudDlg* b)
	{
		Module1.CWnd_UpdateData((CWnd*)b, 1);
		*(double*)((IntPtr)b + 152) = Module1.aku * 2.0;
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe int OnInitDialog(CSpecialBaudDlg* b)
	{
		Module1.CDialog_OnInitDialog((CDialog*)b);
		Module1.bxc(b);
		return 1;
	}

	internal static unsafe void bxe(CSpecialBaudDlg* b)
	{
		int num = Module1.CComboBox_GetCurSel((CComboBox*)((IntPtr)b + 164));
		if (num >= 0)
		{
			Module1.CComboBox_GetLBText((CComboBox*)((IntPtr)b + 164), num, (global::ATL.CStringW*)((IntPtr)b + 160));
			Module1.bxc(b);
		}
	}

	internal static unsafe void bxf(CSpecialBaudDlg* b)
	{
		*(int*)((IntPtr)b + 116) = 0;
		*(int*)((IntPtr)b + 120) = 0;
		*(int*)((IntPtr)b + 124) = 0;
		*(int*)((IntPtr)b + 128) = 0;
		*(int*)((IntPtr)b + 132) = 0;
		*(int*)((IntPtr)b + 136) = 0;
		*(int*)((IntPtr)b + 140) = 0;
		*(int*)((IntPtr)b + 144) = 0;
		*(double*)((IntPtr)b + 152) = 1.0;
		*(int*)((IntPtr)b + 248) = 1;
		Module1.CWnd_UpdateData((CWnd*)b, 0);
	}

	internal static unsafe CRuntimeClass* bxg()
	{
		return Module1.csw();
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CToolTipDialog* b)
	{
		return Module1.CToolTipDialog_GetThisMessageMap();
	}

	internal static unsafe int CToolTipDialog_LoadAccelTable(CToolTipDialog* b, char* lpszResourceName)
	{
		int result = 0;
		HINSTANCE__* instance = Module1.AfxFindResourceHandle(lpszResourceName, 9);
		*(HACCEL__**)((IntPtr)b + 228) = Module1.LoadAcceleratorsW(instance, lpszResourceName);
		if (*(HACCEL__**)((IntPtr)b + 228) != null)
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

	internal static unsafe void CWnd_Invalidate(CWnd* b, int bErase)
	{
		Module1.InvalidateRect(*(HWND__**)((IntPtr)b + 32), null, bErase);
	}

	internal static unsafe void CWnd_ScreenToClient(CWnd* b, tagPOINT* lpPoint)
	{
		Module1.ScreenToClient(*(HWND__**)((IntPtr)b + 32), lpPoint);
	}

	internal static unsafe int GetClassName(HWND__* hWnd, char* lpClassName, int nMaxCount)
	{
		return Module1.GetClassNameW(hWnd, lpClassName, nMaxCount);
	}

	internal static unsafe void CToolTipCtrl_RelayEvent(CToolTipCtrl* b, tagMSG* lpMsg)
	{
		Module1.SendMessage(*(HWND__**)((IntPtr)b + 32), 1031U, 0U, lpMsg);
	}

	internal static unsafe CWnd* CWnd_GetWindow(CWnd* b, uint nCmd)
	{
		return Module1.CWnd_FromHandle(Module1.GetWindow(*(HWND__**)((IntPtr)b + 32), nCmd));
	}

	internal static unsafe void CToolTipCtrl_Activate(CToolTipCtrl* b, int bActivate)
	{
		Module1.SendMessage(*(HWND__**)((IntPtr)b + 32), 1025U, (uint)bActivate, 0);
	}

	internal static unsafe CFileMapping* CFileMapping_Construct(CFileMapping* b)
	{
		*(void**)b = null;
		*(void**)((IntPtr)b + 4) = null;
		*(int*)((IntPtr)b + 8) = 0;
		return b;
	}

	internal static unsafe void CFileMapping_Close(CFileMapping* b)
	{
		if (*(void**)((IntPtr)b + 4) != null)
		{
			Module1.UnmapViewOfFile(*(void**)((IntPtr)b + 4));
		}
		if (*(void**)b != null)
		{
			Module1.CloseHandle(*(void**)b);
		}
		*(void**)((IntPtr)b + 4) = null;
		*(void**)b = null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CFileMapping_Create(CFileMapping* b, char* l, int p)
	{
		*(int*)((IntPtr)b + 8) = p;
		*(void**)b = Module1.CreateFileMappingW((void*)(-1), null, 4U, 0U, (uint)(*(int*)((IntPtr)b + 8))
			, l);
		bool result;
		if (*(void**)b == null)
		{
			result = false;
		}
		else
		{
			*(void**)((IntPtr)b + 4) = Module1.MapViewOfFile(*(void**)b, 983071U, 0U, 0U, 0U);
			if (*(void**)((IntPtr)b + 4) == null)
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

	internal static unsafe void CFileMapping_Write(CFileMapping* b, sbyte* pSource, uint size)
	{
		uint size2;
		uint num;
		if (size < (uint)(*(int*)((IntPtr)b + 8)))
		{
			size2 = size;
		}
		else
		{
			size2 = (uint)(*(int*)((IntPtr)b + 8));
		}
		num = size2;
		Module1.memcpy(*(void**)((IntPtr)b + 4), (void*)(pSource), num);
	}

	internal static unsafe void CFileMapping_Read(CFileMapping* b, sbyte** pBuffer, uint buffersize)
	{
		uint size;
		uint num;
		if (buffersize < (uint)(*(int*)((IntPtr)b + 8)))
		{
			size = buffersize;
		}
		else
		{
			size = (uint)(*(int*)((IntPtr)b + 8));
		}
		num = size;
		Module1.memcpy((void*)(*pBuffer), *(void**)((IntPtr)b + 4), num);
	}

	internal static unsafe uint CInterProcMsg_GetQueryMessage(CInterProcMsg* b)
	{
		return (uint)(*(int*)((IntPtr)b + 4));
	}

	internal static unsafe uint CInterProcMsg_GetReplyMessage(CInterProcMsg* b)
	{
		return (uint)(*(int*)((IntPtr)b + 8));
	}

	internal static unsafe uint CInterProcMsg_GetReturnMessage(CInterProcMsg* b)
	{
		return (uint)(*(int*)((IntPtr)b + 12));
	}

	internal static unsafe void CInterProcCommPortBorrow_Reply(CInterProcCommPortBorrow* b, uint received_wparam, int lparam)
	{
		Module1.CInterProcMsg_PostReply((CInterProcMsg*)b, *(HWND__**)((IntPtr)b + 40), received_wparam, lparam);
	}

	internal static unsafe void CInterProcCommPortBorrow_SetWindow(CInterProcCommPortBorrow* b, HWND__* handle, uint* wm_port_query, uint* wm_port_return, uint* wm_port_reply)
	{
		*(HWND__**)((IntPtr)b + 40) = handle;
		*wm_port_query = Module1.CInterProcMsg_GetQueryMessage((CInterProcMsg*)b);
		*wm_port_return = Module1.CInterProcMsg_GetReturnMessage((CInterProcMsg*)b);
		*wm_port_reply = Module1.CInterProcMsg_GetReplyMessage((CInterProcMsg*)b);
	}

	internal static unsafe void CInterProcMsg_PostQuery(CInterProcMsg* b, HWND__* our_hwnd, int lparam)
	{
		Module1.PostMessageW((HWND__*)65535, Module1.CInterProcMsg_GetQueryMessage(b), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CInterProcMsg_PostReturn(CInterProcMsg* b, HWND__* our_hwnd, int lparam)
	{
		Module1.PostMessageW((HWND__*)65535, Module1.CInterProcMsg_GetReturnMessage(b), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CInterProcMsg_PostReply(CInterProcMsg* b, HWND__* our_hwnd, uint received_wparam, int lparam)
	{
		Module1.PostMessageW((HWND__*)received_wparam, Module1.CInterProcMsg_GetReplyMessage(b), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CDeviceChangeHandler_SetWindow(CDeviceChangeHandler* b, HWND__* hWnd)
	{
		*(HWND__**)((IntPtr)b + 4) = hWnd;
		Module1.bzg(b);
	}

	internal static unsafe void CDeviceChangeHandler_Unregister(CDeviceChangeHandler* b, void** Handle)
	{
		if (*Handle != null)
		{
			Module1.UnregisterDeviceNotification(*Handle);
			*Handle = null;
		}
	}

	internal static unsafe void CDeviceChangeHandler_UnregisterAll(CDeviceChangeHandler* b)
	{
		for (int i = 0; i < 4; i++)
		{
			Module1.CDeviceChangeHandler_Unregister(b, (void**)((IntPtr)b + 8 + i * 4));
		}
	}

	internal static unsafe void bzh(CDeviceChangeHandler* b)
	{
		Module1.SetEvent(*(void**)((IntPtr)b + 28));
	}

	internal static unsafe void bzi(CDeviceChangeHandler* b)
	{
		Module1.SetEvent(*(void**)((IntPtr)b + 32));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CDeviceChangeThread* b)
	{
		return Module1.CDeviceChangeThread_GetThisMessageMap();
	}

	internal static unsafe int bzp(CDeviceChangeThread* b)
	{
		Module1.bzi(*((CDeviceChangeHandler**)((IntPtr)b + 72)));
		return Module1.cuh((CWinThread*)b);
	}

	internal static unsafe CRuntimeClass* bzq()
	{
		return Module1.cuo();
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CDeviceChangeReceiver* b)
	{
		return Module1.CDeviceChangeReceiver_GetThisMessageMap();
	}

	internal static unsafe int CDeviceChangeReceiver_OnPortRemovePending(CDeviceChangeReceiver* b, uint wparam, int lparam)
	{
		_DEV_BROADCAST_PORT_W* ptr = null;
		byte* ptr2 = null;
		uint num3;
		char* ptr3 = (char*)lparam;
		num3 = (Module1.wcslen(ptr3) + 1U) * 2U;
		uint num = num3 + 16U;
		ptr2 = (byte*)Module1.NewArray(num + 1U);
		ptr = (_DEV_BROADCAST_PORT_W*)ptr2;
		*(uint*)ptr = num;
		*(uint*)((IntPtr)ptr + 4) = 3U;
		*(uint*)((IntPtr)ptr + 8) = 0U;
		Module1.memcpy((void*)((IntPtr)ptr + 12), (void*)ptr3, num3);
		Module1.CDeviceChangeReceiver_OnDeviceChange(b, 32771U, ptr);
		Module1.DeleteArray((void*)ptr2);
		return 0;
	}

	internal static unsafe void caf(CWnd* b)
	{
		Module1.cum(b);
	}

	internal static unsafe CRect* CRect_Construct(CRect* p, int l, int t, int r, int b)
	{
		*(int*)p = l;
		*(int*)((IntPtr)p + 4) = t;
		*(int*)((IntPtr)p + 8) = r;
		*(int*)((IntPtr)p + 12) = b;
		return p;
	}

	internal static unsafe uint CActionEvent_TriggerAndWait(CActionEvent* b, uint dwMilliseconds)
	{
		Module1.CActionEvent_Trigger(b);
		return Module1.CActionEvent_WaitForDone(b, dwMilliseconds);
	}

	internal static unsafe void* CActionEvent_GetTriggerHandle(CActionEvent* b)
	{
		return *(void**)b;
	}

	internal static unsafe CRuntimeClass* cak()
	{
		return Module1.cmm();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cas(CPort* b)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cat(CPort* b)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cau(CPort* b, [MarshalAs(UnmanagedType.U1)] bool bUnplugged)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPort_SetQueueSizes(CPort* b, uint rx, uint tx)
	{
		*(uint*)((IntPtr)b + 24) = rx;
		*(uint*)((IntPtr)b + 28) = tx;
		return true;
	}

	internal static unsafe int caw(CPort* b)
	{
		return 0;
	}

	internal static unsafe int cax(CPort* b, sbyte* lpszBlock, int nMaxLength)
	{
		return 0;
	}

	internal static unsafe int cay(CPort* b, sbyte* lpszBlock, int nMaxLength)
	{
		return 0;
	}

	internal static unsafe int caz(CPort* b, int* @byte)
	{
		return 0;
	}

	internal static unsafe int caz(CPort* b)
	{
		return -1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cba(CPort* b, byte bByte)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbb(CPort* b, sbyte* str, uint size)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbc(CPort* b, sbyte* str, uint size)
	{
		return false;
	}

	internal static unsafe void cbd(CPort* b)
	{
	}

	internal static unsafe uint cbe(CPort* b)
	{
		return 0U;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbf(CPort* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbg(CPort* b, _COMMTIMEOUTS* pTimeouts)
	{
		return true;
	}

	internal static unsafe int cbh(CPort* b)
	{
		return 13133;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbi(CPort* b)
	{
		int num;
		if ((*(int*)((IntPtr)b + 16) & 32) != 0)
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
	internal static unsafe bool cbj(CPort* b)
	{
		int num;
		if ((*(int*)((IntPtr)b + 16) & 16) != 0)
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
	internal static unsafe bool cbk(CPort* b)
	{
		int num;
		if ((*(int*)((IntPtr)b + 16) & 64) != 0)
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
	internal static unsafe bool CPort_GetModemStatus(CPort* b, uint* lpModemStat)
	{
		if (lpModemStat != null)
		{
			*lpModemStat = 0U;
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbm(CPort* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbn(CPort* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbo(CPort* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbp(CPort* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbq(CPort* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbr(CPort* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cbt(CPort* b)
	{
		return false;
	}

	internal static unsafe uint cbv(CPort* b)
	{
		return 1359U;
	}

	internal static unsafe void cbw(CPort* b)
	{
		*(uint*)((IntPtr)b + 64) = 0U;
		*(uint*)((IntPtr)b + 68) = 0U;
		*(void**)((IntPtr)b + 132) = Module1.CActionEvent_GetTriggerHandle((CActionEvent*)((IntPtr)b + 36));
		*(void**)((IntPtr)b + 136) = *(void**)((IntPtr)b + 72);
		*(void**)((IntPtr)b + 140) = Module1.CActionEvent_GetTriggerHandle((CActionEvent*)((IntPtr)b + 44));
		Module1.SetEvent(*(void**)((IntPtr)b + 52));
	}

	internal static unsafe void cbx(CPort* b)
	{
		Module1.ResetEvent(*(void**)((IntPtr)b + 52));
		Module1.CActionEvent_SignalDone((CActionEvent*)((IntPtr)b + 36));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cby(CPort* b)
	{
		int num;
		if (0U == Module1.WaitForSingleObject(*(void**)((IntPtr)b + 52), 0U))
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return num != 0;
	}

	internal static unsafe void cbz(CPort* b)
	{
		if (Module1.cby(b) && *((IntPtr*)((IntPtr)b + 152)) != (IntPtr)0)
		{
			Module1.cdz(*((CThreadMan**)((IntPtr)b + 152)));
		}
	}

	internal static unsafe void cca(CPort* b)
	{
		if (Module1.cby(b) && *((IntPtr*)((IntPtr)b + 152)) != (IntPtr)0)
		{
			Module1.cea(*((CThreadMan**)((IntPtr)b + 152)));
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ccc(CPort* b, ReadFunctor* pFunctorRead, uint nMaxLength, StatusFunctor* pFunctorStatus, uint mask)
	{
		*(ReadFunctor**)((IntPtr)b + 12) = pFunctorRead;
		*(uint*)((IntPtr)b + 144) = nMaxLength;
		*(StatusFunctor**)((IntPtr)b + 8) = pFunctorStatus;
		*(uint*)((IntPtr)b + 148) = mask;
		return Module1.ccb(b);
	}

	internal static unsafe void cce(CPort* b)
	{
		Module1.CActionEvent_TriggerAndWait((CActionEvent*)((IntPtr)b + 44), uint.MaxValue);
	}

	internal static unsafe void CPort_SetThreadMan(CPort* b, CThreadMan* pThreadMan)
	{
		*(CThreadMan**)((IntPtr)b + 152) = pThreadMan;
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

	internal static unsafe void* CFifo_DeletingDestructor(CFifo* b, uint l)
	{
		Module1.boy(b);
		if ((l & 1U) != 0U)
		{
			Module1.delete((void*)b);
		}
		return (void*)b;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPortUsbBase_IsInVidPidTable(CPortUsbBase* b, ushort pid, ushort vid, tagVidPiDTable* pList)
	{
		int num = 0;
		bool result;
		while (*((ushort*)((IntPtr)pList + num * 4)) != 0)
		{
			if ((int)pid == (int)(*((ushort*)((IntPtr)pList + num * 4 + 2))) && (int)vid == (int)(*((ushort*)((IntPtr)pList + num * 4))))
			{
				result = true;
				return result;
			}
			num++;
		}
		result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPortUsbBase_ClearInput(CPortUsbBase* b)
	{
		Module1.CFifo_Clear(*((_dev_info_data**)((IntPtr)b + 180)));
		return true;
	}

	internal static unsafe int CPortUsbBase_GetInputCount(CPortUsbBase* b)
	{
		return Module1.CFifo_GetCount(*((_dev_info_data**)((IntPtr)b + 180)));
	}

	internal static unsafe int cdf(CPortUsbBase* b, sbyte* lpszBlock, int nMaxLength)
	{
		return Module1.bpe(*((_dev_info_data**)((IntPtr)b + 180)), lpszBlock, nMaxLength);
	}

	internal static unsafe int cdg(CPortUsbBase* b, sbyte* lpszBlock, int nMaxLength)
	{
		return Module1.bpd(*((_dev_info_data**)((IntPtr)b + 180)), lpszBlock, nMaxLength);
	}

	internal static unsafe int cdh(CPortUsbBase* b, int* @byte)
	{
		short num = Module1.bpe(*((_dev_info_data**)((IntPtr)b + 180)));
		if (num != -1)
		{
			*@byte = (int)num & 255;
		}
		int result;
		if (num != -1)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal static unsafe int cdh(CPortUsbBase* b)
	{
		return Module1.bpe(*((_dev_info_data**)((IntPtr)b + 180)));
	}
}
