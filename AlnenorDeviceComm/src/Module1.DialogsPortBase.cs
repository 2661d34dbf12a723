/*
 * Implements dialog data exchange, combo box and menu helpers, shared-memory, inter-process
 * message and device-change plumbing, and default CPort behaviour by reading and writing native
 * objects at fixed byte offsets. Each DoDataExchange overload first runs the CWnd base exchange
 * and then binds control IDs to member slots inside the dialog. Handlers that change a setting
 * wrap their work in UpdateData(1) and UpdateData(0), so user edits are read before members change
 * and the result is then pushed back to the controls. Window wrappers fetch the handle stored 32
 * bytes into the CWnd-derived object and forward it to Win32. Port methods share state through the
 * port's flags word, event handles and thread manager pointer, and the USB port forwards its input
 * calls to the object pointed to from offset 180.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// The body is empty, so this base step of every DoDataExchange overload exchanges nothing; all
	/// bindings come from the DDX_ calls that follow it.
	/// </summary>
	internal static unsafe void CWnd_DoDataExchange(CWnd* window, CDataExchange* pDX)
	{
	}

	internal static unsafe void DoDataExchange(CAdvancedPortHideDlg* dialog, CDataExchange* pDX)
	{
		CWnd_DoDataExchange((CWnd*)dialog, pDX);
		// The combo box object embedded 116 bytes into the dialog is bound to control 13019.
		// OnInitDialog, btb and btc all operate on this same object.
		DDX_Control(pDX, 13019, (CWnd*)((IntPtr)dialog + 116));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CAdvancedPortHideDlg* dialog)
	{
		return CAdvancedPortHideDlg_GetThisMessageMap();
	}

	internal static unsafe int OnInitDialog(CAdvancedPortHideDlg* dialog)
	{
		CDialog_OnInitDialog((CDialog*)dialog);
		bvq((CComboBox*)((IntPtr)dialog + 116));
		// Returning 1 tells the dialog framework to set the initial focus itself.
		return 1;
	}

	internal static unsafe void btb(CAdvancedPortHideDlg* dialog)
	{
		bvr((CComboBox*)((IntPtr)dialog + 116));
	}

	internal static unsafe void btc(CAdvancedPortHideDlg* dialog)
	{
		// btc runs bsd on the combo box and then the same bvr step that btb performs.
		bsd((CComboBox*)((IntPtr)dialog + 116));
		bvr((CComboBox*)((IntPtr)dialog + 116));
	}

	internal static unsafe void OnOK(CAdvancedPortHideDlg* dialog)
	{
		// btb acts on the combo box before CDialog_OnOK, so its step completes before the base OK
		// handling exchanges data and ends the dialog.
		btb(dialog);
		CDialog_OnOK((CDialog*)dialog);
	}

	internal static unsafe int ComboDeleteString(CComboBox* combo, uint nIndex)
	{
		// The window handle is read from 32 bytes into the combo object; every CWnd-derived
		// wrapper in this file reads it from that offset. nIndex goes out as wparam with message
		// 324, and the call's result is returned as is.
		return SendMessage(*(HWND__**)((IntPtr)combo + 32), 324U, nIndex, 0);
	}

	internal static unsafe int ComboInsertString(CComboBox* combo, int nIndex, char* lpszString)
	{
		// Sends message 330 to the combo box, with nIndex as wparam and the string pointer as
		// lparam.
		return SendMessage(*(HWND__**)((IntPtr)combo + 32), 330U, (uint)nIndex, lpszString);
	}

	internal static unsafe CRuntimeClass* btl()
	{
		return csw();
	}

	internal static unsafe void DoDataExchange(CCommDetailsDlg* dialog, CDataExchange* pDX)
	{
		CWnd_DoDataExchange((CWnd*)dialog, pDX);
		DDX_Text(pDX, 13009, (ATL.CStringW*)((IntPtr)dialog + 116));
		// Two string members 4 bytes apart at offsets 116 and 120 are bound to IDs 13009 and
		// 13038. CHidDetails uses the same two IDs at its offsets 116 and 136.
		DDX_Text(pDX, 13038, (ATL.CStringW*)((IntPtr)dialog + 120));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CCommDetailsDlg* dialog)
	{
		return CCommDetailsDlg_GetThisMessageMap();
	}

	internal static unsafe int SelectValueInComboBox(CComboBox* box, uint value)
	{
		return SelectItemByData(box, value);
	}

	internal static unsafe int GetCurrentItemData(CComboBox* box)
	{
		return GetSelectedItemData(box);
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CCommParmDlg2* dialog)
	{
		return CCommParmDlg2_GetThisMessageMap();
	}

	internal static unsafe int OnInitDialog(CCommParmDlg2* dialog)
	{
		CToolTipDialog_OnInitDialog((CToolTipDialog*)dialog);
		// All five combo boxes get their values from the object whose pointer is stored 1408 bytes
		// into the dialog. The tooltip base initialisation runs first, before any combo box is
		// filled.
		ayd((CComboBox*)((IntPtr)dialog + 568), BaudRate(*((IntPtr*)((IntPtr)dialog + 1408))));
		aye((CComboBox*)((IntPtr)dialog + 400), avu(*((IntPtr*)((IntPtr)dialog + 1408))));
		ayf((CComboBox*)((IntPtr)dialog + 484), avv(*((IntPtr*)((IntPtr)dialog + 1408))));
		ayg((CComboBox*)((IntPtr)dialog + 316), avt(*((IntPtr*)((IntPtr)dialog + 1408))));
		// The flow-control value reaches ayh as its enum number; for example, XonXoff arrives as
		// 3.
		ayh((CComboBox*)((IntPtr)dialog + 232), (uint)CDcb_GetFlowControl(*((IntPtr*)((IntPtr)dialog + 1408))));
		return 1;
	}

	internal static unsafe void UpdateControls(CCommParmDlg2* dialog)
	{
		// bgs's answer for the settings object enables or disables eleven controls, which sit at
		// offsets spaced 84 bytes apart.
		bool enable = bgs(*((IntPtr*)((IntPtr)dialog + 1408)));
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 568), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 400), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 484), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 316), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 736), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 820), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 904), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 988), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 1072), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 1156), enable ? 1 : 0);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 1240), enable ? 1 : 0);
		// The control at offset 1324 is always shown with command 5 and enabled, whatever bgs
		// returned.
		CWnd_ShowWindow((CWnd*)((IntPtr)dialog + 1324), 5);
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 1324), 1);
	}

	internal static unsafe void bud(CCommParmDlg2* dialog)
	{
		// Reading the controls first keeps the user's edits in the members. If this step were
		// skipped, the final UpdateData(0) would overwrite those edits with the older member
		// values.
		CWnd_UpdateData((CWnd*)dialog, 1);
		avr(*((IntPtr*)((IntPtr)dialog + 1408)));
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bue(CCommParmDlg2* dialog)
	{
		CWnd_UpdateData((CWnd*)dialog, 1);
		avs(*((IntPtr*)((IntPtr)dialog + 1408)));
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bug(CCommParmDlg2* dialog)
	{
		CWnd_UpdateData((CWnd*)dialog, 1);
		// The rate is set to 9600 before avr runs, so avr sees the new rate. buh, bui and buj
		// follow the same order with avs and the rates 9600, 38400 and 115200.
		BaudRate(*((IntPtr*)((IntPtr)dialog + 1408)), 9600);
		avr(*((IntPtr*)((IntPtr)dialog + 1408)));
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void buh(CCommParmDlg2* dialog)
	{
		CWnd_UpdateData((CWnd*)dialog, 1);
		BaudRate(*((IntPtr*)((IntPtr)dialog + 1408)), 9600);
		avs(*((IntPtr*)((IntPtr)dialog + 1408)));
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bui(CCommParmDlg2* dialog)
	{
		CWnd_UpdateData((CWnd*)dialog, 1);
		BaudRate(*((IntPtr*)((IntPtr)dialog + 1408)), 38400);
		avs(*((IntPtr*)((IntPtr)dialog + 1408)));
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void buj(CCommParmDlg2* dialog)
	{
		CWnd_UpdateData((CWnd*)dialog, 1);
		BaudRate(*((IntPtr*)((IntPtr)dialog + 1408)), 115200);
		avs(*((IntPtr*)((IntPtr)dialog + 1408)));
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bum(CCommParmDlg2* dialog)
	{
		// Nothing changes between the read and the write, so the controls end up showing exactly
		// what the members hold after the read.
		CWnd_UpdateData((CWnd*)dialog, 1);
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe CWaitCursor* CWaitCursor_Construct(CWaitCursor* cursor)
	{
		// No field of the cursor object is written; the wait cursor is started on the application
		// object, and the same pointer is returned.
		CCmdTarget_BeginWaitCursor((CCmdTarget*)AfxGetApp());
		return cursor;
	}

	/// <summary>
	/// Linear search by item data. For items with data [9600, 19200, 38400] and value 19200, index
	/// 1 matches and SetCurSel(1)'s result is returned. For value 4800 nothing matches, so
	/// SetCurSel(-1) clears the selection. A count of -1 is returned unchanged.
	/// </summary>
	internal static unsafe int SelectItemByData(CComboBox* box, uint value)
	{
		int index;
		int count = CComboBox_GetCount(box);
		int result;
		if (count == -1)
		{
			result = count;
		}
		else
		{
			for (index = 0; index < count; index++)
			{
				if (value == CComboBox_GetItemData(box, index))
				{
					return CComboBox_SetCurSel(box, index);
				}
			}
			result = CComboBox_SetCurSel(box, -1);
		}
		return result;
	}

	internal static unsafe int GetSelectedItemData(CComboBox* box)
	{
		int selection = CComboBox_GetCurSel(box);
		// Whatever GetCurSel returned, including a value meaning no selection, is passed straight
		// to GetItemData, and the uint result is cast to int.
		return (int)CComboBox_GetItemData(box, selection);
	}

	internal static unsafe CMenu* CMenu_GetSubMenu(CMenu* menu, int nPos)
	{
		// CMenu keeps its menu handle 4 bytes into the object. All three menu wrappers read it
		// from there, whereas window wrappers use offset 32.
		return CMenu_FromHandle(GetSubMenu(*(HMENU__**)((IntPtr)menu + 4), nPos));
	}

	internal static unsafe uint CMenu_GetMenuItemID(CMenu* menu, int nPos)
	{
		return GetMenuItemID(*(HMENU__**)((IntPtr)menu + 4), nPos);
	}

	internal static unsafe uint CMenu_GetMenuItemCount(CMenu* menu)
	{
		return (uint)GetMenuItemCount(*(HMENU__**)((IntPtr)menu + 4));
	}

	internal static unsafe void DoDataExchange(CHidDetails* dialog, CDataExchange* pDX)
	{
		CWnd_DoDataExchange((CWnd*)dialog, pDX);
		// Six string members, each 4 bytes wide, are laid out back to back from offset 116 to
		// offset 136.
		DDX_Text(pDX, 13009, (ATL.CStringW*)((IntPtr)dialog + 116));
		DDX_Text(pDX, 13010, (ATL.CStringW*)((IntPtr)dialog + 120));
		DDX_Text(pDX, 13011, (ATL.CStringW*)((IntPtr)dialog + 124));
		DDX_Text(pDX, 13012, (ATL.CStringW*)((IntPtr)dialog + 128));
		DDX_Text(pDX, 13013, (ATL.CStringW*)((IntPtr)dialog + 132));
		DDX_Text(pDX, 13038, (ATL.CStringW*)((IntPtr)dialog + 136));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CHidDetails* dialog)
	{
		return CHidDetails_GetThisMessageMap();
	}

	internal static unsafe ushort GetCapsUsage(_HIDP_CAPS* pCaps)
	{
		// Usage is the first ushort of _HIDP_CAPS, and UsagePage is the next one at offset 2.
		return *(ushort*)pCaps;
	}

	internal static unsafe ushort GetCapsUsagePage(_HIDP_CAPS* pCaps)
	{
		return *(ushort*)((IntPtr)pCaps + 2);
	}

	internal static unsafe void DoDataExchange(CPortDlg2* dialog, CDataExchange* pDX)
	{
		CWnd_DoDataExchange((CWnd*)dialog, pDX);
		DDX_Control(pDX, 13019, (CWnd*)((IntPtr)dialog + 232));
		DDX_CBString(pDX, 13019, (ATL.CStringW*)((IntPtr)dialog + 316));
		DDX_Control(pDX, 13038, (CWnd*)((IntPtr)dialog + 320));
		// The first int of CDataExchange is zero when data flows from members to controls. Only in
		// that direction are the controls re-shown and re-enabled.
		if (*(int*)pDX == 0)
		{
			UpdateControls(dialog);
		}
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CPortDlg2* dialog)
	{
		return CPortDlg2_GetThisMessageMap();
	}

	internal static unsafe void UpdateControls(CPortDlg2* dialog)
	{
		CWnd_ShowWindow((CWnd*)((IntPtr)dialog + 320), 5);
		int enable;
		// The control at offset 320 is enabled only when the pointer stored at offset 404 is
		// non-null; it is shown either way.
		if (*((IntPtr*)((IntPtr)dialog + 404)) != (IntPtr)0)
		{
			enable = 1;
		}
		else
		{
			enable = 0;
		}
		CWnd_EnableWindow((CWnd*)((IntPtr)dialog + 320), enable);
	}

	internal static unsafe void* CPortManGui_DeletingDestructor(CPortManGui* gui, uint flags)
	{
		CPortManGui_Destroy(gui);
		// Bit 0 of flags decides whether the memory is also released after CPortManGui_Destroy.
		// Either way the same pointer is returned.
		if ((flags & 1U) != 0U)
		{
			ays(gui);
		}
		return gui;
	}

	internal static unsafe CRuntimeClass* bvu()
	{
		return bie();
	}

	/// <summary>
	/// Linear scan. With pList {1200, 9600} and ListSize 2, the value 9600 gives 1. With ListSize 0
	/// the result is 0 and pList is never read.
	/// </summary>
	internal static unsafe int IsInList(uint dwValue, uint ListSize, uint* pList)
	{
		for (uint index = 0U; index < ListSize; index += 1U)
		{
			if (pList[index] == dwValue)
			{
				return 1;
			}
		}
		return 0;
	}

	internal static unsafe int ComboFindString(CComboBox* combo, int nStartAfter, char* lpszString)
	{
		// Sends message 332 with nStartAfter as wparam and the search string as lparam.
		return SendMessage(*(HWND__**)((IntPtr)combo + 32), 332U, (uint)nStartAfter, lpszString);
	}

	internal static unsafe void DoDataExchange(CSpecialBaudDlg* dialog, CDataExchange* pDX)
	{
		CWnd_DoDataExchange((CWnd*)dialog, pDX);
		// Eight ints at offsets 116 to 144 are bound to IDs 13040 to 13047. The double that
		// follows starts at 152 rather than 148, keeping it on an 8-byte boundary.
		DDX_Text(pDX, 13040, (int*)((IntPtr)dialog + 116));
		DDX_Text(pDX, 13041, (int*)((IntPtr)dialog + 120));
		DDX_Text(pDX, 13042, (int*)((IntPtr)dialog + 124));
		DDX_Text(pDX, 13043, (int*)((IntPtr)dialog + 128));
		DDX_Text(pDX, 13044, (int*)((IntPtr)dialog + 132));
		DDX_Text(pDX, 13045, (int*)((IntPtr)dialog + 136));
		DDX_Text(pDX, 13046, (int*)((IntPtr)dialog + 140));
		DDX_Text(pDX, 13047, (int*)((IntPtr)dialog + 144));
		DDX_Text(pDX, 13039, (double*)((IntPtr)dialog + 152));
		// The combo box's string at offset 160 and the control object at offset 164 share ID
		// 13019, and the check box value at offset 248 belongs to ID 13048.
		DDX_CBString(pDX, 13019, (ATL.CStringW*)((IntPtr)dialog + 160));
		DDX_Control(pDX, 13019, (CWnd*)((IntPtr)dialog + 164));
		DDX_Check(pDX, 13048, (int*)((IntPtr)dialog + 248));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CSpecialBaudDlg* dialog)
	{
		return CSpecialBaudDlg_GetThisMessageMap();
	}

	internal static unsafe void OnOK(CSpecialBaudDlg* dialog)
	{
		// bwx runs before the base OK handling, in the same order OnOK uses for the other dialog.
		bwx(dialog);
		CDialog_OnOK((CDialog*)dialog);
	}

	internal static unsafe void bwz(CSpecialBaudDlg* dialog)
	{
		// The controls are read before the double is replaced, so edits in the other fields
		// survive the UpdateData(0) that follows.
		CWnd_UpdateData((CWnd*)dialog, 1);
		*(double*)((IntPtr)dialog + 152) = aku;
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void bxa(CSpecialBaudDlg* dialog)
	{
		// Stores twice aku; with aku = 2.5, the field becomes 5.0.
		CWnd_UpdateData((CWnd*)dialog, 1);
		*(double*)((IntPtr)dialog + 152) = aku * 2.0;
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe int OnInitDialog(CSpecialBaudDlg* dialog)
	{
		CDialog_OnInitDialog((CDialog*)dialog);
		// bxc runs only after base initialisation has created the controls.
		bxc(dialog);
		return 1;
	}

	internal static unsafe void bxe(CSpecialBaudDlg* dialog)
	{
		int selection = CComboBox_GetCurSel((CComboBox*)((IntPtr)dialog + 164));
		// Does nothing when no item is selected. Otherwise the selected item's text is copied into
		// the string at offset 160 before bxc runs, so bxc sees the new text.
		if (selection >= 0)
		{
			CComboBox_GetLBText((CComboBox*)((IntPtr)dialog + 164), selection, (ATL.CStringW*)((IntPtr)dialog + 160));
			bxc(dialog);
		}
	}

	/// <summary>
	/// Zeroes the eight int fields, sets the double to 1.0 and the check value to 1, then pushes
	/// all of them to the controls. No read happens first, so anything typed in the controls is
	/// discarded.
	/// </summary>
	internal static unsafe void ResetFields(CSpecialBaudDlg* dialog)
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
		CWnd_UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe CRuntimeClass* bxg()
	{
		return csw();
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CToolTipDialog* dialog)
	{
		return CToolTipDialog_GetThisMessageMap();
	}

	internal static unsafe int CToolTipDialog_LoadAccelTable(CToolTipDialog* dialog, char* lpszResourceName)
	{
		int result = 0;
		// The resource handle is looked up with type 9 for the same name that is then loaded. The
		// loaded handle is kept at offset 228, and the method returns 1 only when it is non-null.
		HINSTANCE__* instance = AfxFindResourceHandle(lpszResourceName, 9);
		*(HACCEL__**)((IntPtr)dialog + 228) = LoadAcceleratorsW(instance, lpszResourceName);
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
		alk = bEnable;
	}

	internal static unsafe void CWnd_Invalidate(CWnd* window, int bErase)
	{
		// A null rectangle invalidates the window's whole client area.
		InvalidateRect(*(HWND__**)((IntPtr)window + 32), null, bErase);
	}

	internal static unsafe void CWnd_ScreenToClient(CWnd* window, tagPOINT* lpPoint)
	{
		ScreenToClient(*(HWND__**)((IntPtr)window + 32), lpPoint);
	}

	internal static unsafe int GetClassName(HWND__* hWnd, char* lpClassName, int nMaxCount)
	{
		return GetClassNameW(hWnd, lpClassName, nMaxCount);
	}

	internal static unsafe void CToolTipCtrl_RelayEvent(CToolTipCtrl* toolTip, tagMSG* lpMsg)
	{
		// Passes the message to the tooltip control as lparam with message 1031, so the control
		// can react to the mouse input it carries.
		SendMessage(*(HWND__**)((IntPtr)toolTip + 32), 1031U, 0U, lpMsg);
	}

	internal static unsafe CWnd* CWnd_GetWindow(CWnd* window, uint nCmd)
	{
		return CWnd_FromHandle(GetWindow(*(HWND__**)((IntPtr)window + 32), nCmd));
	}

	internal static unsafe void CToolTipCtrl_Activate(CToolTipCtrl* toolTip, int bActivate)
	{
		// The activation flag travels as wparam with message 1025.
		SendMessage(*(HWND__**)((IntPtr)toolTip + 32), 1025U, (uint)bActivate, 0);
	}

	/// <summary>
	/// Layout: mapping handle at offset 0, view pointer at 4, byte size at 8. Close and Create
	/// depend on these starting as null and 0.
	/// </summary>
	internal static unsafe CFileMapping* CFileMapping_Construct(CFileMapping* mapping)
	{
		*(void**)mapping = null;
		*(void**)((IntPtr)mapping + 4) = null;
		*(int*)((IntPtr)mapping + 8) = 0;
		return mapping;
	}

	/// <summary>
	/// The view is unmapped before its mapping handle is closed, and both fields are then nulled,
	/// so a second Close does nothing. The size field is left as it is.
	/// </summary>
	internal static unsafe void CFileMapping_Close(CFileMapping* mapping)
	{
		if (*(void**)((IntPtr)mapping + 4) != null)
		{
			UnmapViewOfFile(*(void**)((IntPtr)mapping + 4));
		}
		if (*(void**)mapping != null)
		{
			CloseHandle(*(void**)mapping);
		}
		*(void**)((IntPtr)mapping + 4) = null;
		*(void**)mapping = null;
	}

	/// <summary>
	/// The size is stored first because it is read back from offset 8 for the mapping call and
	/// later used as the clamp in Read and Write. If the view cannot be mapped, the handle stays
	/// stored, so Close still releases it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CFileMapping_Create(CFileMapping* mapping, char* name, int size)
	{
		*(int*)((IntPtr)mapping + 8) = size;
		*(void**)mapping = CreateFileMappingW((void*)(-1), null, 4U, 0U, (uint)(*(int*)((IntPtr)mapping + 8)), name);
		bool result;
		if (*(void**)mapping == null)
		{
			result = false;
		}
		else
		{
			*(void**)((IntPtr)mapping + 4) = MapViewOfFile(*(void**)mapping, 983071U, 0U, 0U, 0U);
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

	/// <summary>
	/// The copy is clamped to the mapping's size. For a 100-byte mapping, writing 150 bytes copies
	/// 100 and writing 40 copies 40.
	/// </summary>
	internal static unsafe void CFileMapping_Write(CFileMapping* mapping, sbyte* pSource, uint size)
	{
		uint clamped;
		if (size < (uint)(*(int*)((IntPtr)mapping + 8)))
		{
			clamped = size;
		}
		else
		{
			clamped = (uint)(*(int*)((IntPtr)mapping + 8));
		}
		memcpy(*(void**)((IntPtr)mapping + 4), pSource, clamped);
	}

	/// <summary>
	/// pBuffer is dereferenced once, so the bytes go into the buffer it points to. At most
	/// min(buffersize, mapping size) bytes are copied, so a 64-byte buffer on a 100-byte mapping
	/// gets 64.
	/// </summary>
	internal static unsafe void CFileMapping_Read(CFileMapping* mapping, sbyte** pBuffer, uint buffersize)
	{
		uint size;
		if (buffersize < (uint)(*(int*)((IntPtr)mapping + 8)))
		{
			size = buffersize;
		}
		else
		{
			size = (uint)(*(int*)((IntPtr)mapping + 8));
		}
		memcpy(*pBuffer, *(void**)((IntPtr)mapping + 4), size);
	}

	internal static unsafe uint CInterProcMsg_GetQueryMessage(CInterProcMsg* msg)
	{
		// The three message numbers live at offsets 4 (query), 8 (reply) and 12 (return). Note
		// that reply comes before return in memory.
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
		// Replies go through the window handle that SetWindow stored 40 bytes into the borrow
		// object.
		CInterProcMsg_PostReply((CInterProcMsg*)borrow, *(HWND__**)((IntPtr)borrow + 40), received_wparam, lparam);
	}

	internal static unsafe void CInterProcCommPortBorrow_SetWindow(CInterProcCommPortBorrow* borrow, HWND__* handle, uint* wm_port_query, uint* wm_port_return, uint* wm_port_reply)
	{
		*(HWND__**)((IntPtr)borrow + 40) = handle;
		*wm_port_query = CInterProcMsg_GetQueryMessage((CInterProcMsg*)borrow);
		*wm_port_return = CInterProcMsg_GetReturnMessage((CInterProcMsg*)borrow);
		*wm_port_reply = CInterProcMsg_GetReplyMessage((CInterProcMsg*)borrow);
	}

	internal static unsafe void CInterProcMsg_PostQuery(CInterProcMsg* msg, HWND__* our_hwnd, int lparam)
	{
		// Both query and return are posted to window handle 65535 rather than to a specific
		// window, with the sender's handle as wparam. That wparam is what a receiver later passes
		// to PostReply as received_wparam.
		PostMessageW((HWND__*)65535, CInterProcMsg_GetQueryMessage(msg), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CInterProcMsg_PostReturn(CInterProcMsg* msg, HWND__* our_hwnd, int lparam)
	{
		PostMessageW((HWND__*)65535, CInterProcMsg_GetReturnMessage(msg), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CInterProcMsg_PostReply(CInterProcMsg* msg, HWND__* our_hwnd, uint received_wparam, int lparam)
	{
		// Replies go only to the window whose handle arrived as received_wparam, so the query's
		// sender receives them.
		PostMessageW((HWND__*)received_wparam, CInterProcMsg_GetReplyMessage(msg), (uint)our_hwnd, lparam);
	}

	internal static unsafe void CDeviceChangeHandler_SetWindow(CDeviceChangeHandler* handler, HWND__* hWnd)
	{
		*(HWND__**)((IntPtr)handler + 4) = hWnd;
		bzg(handler);
	}

	internal static unsafe void CDeviceChangeHandler_Unregister(CDeviceChangeHandler* handler, void** Handle)
	{
		// The slot is nulled after unregistering, so calling this again on the same slot does
		// nothing.
		if (*Handle != null)
		{
			UnregisterDeviceNotification(*Handle);
			*Handle = null;
		}
	}

	internal static unsafe void CDeviceChangeHandler_UnregisterAll(CDeviceChangeHandler* handler)
	{
		// Four notification handles sit 4 bytes apart at offsets 8, 12, 16 and 20 of the handler.
		for (int i = 0; i < 4; i++)
		{
			CDeviceChangeHandler_Unregister(handler, (void**)((IntPtr)handler + 8 + i * 4));
		}
	}

	internal static unsafe void bzh(CDeviceChangeHandler* handler)
	{
		// bzh signals the event at offset 28 and bzi the event at offset 32.
		SetEvent(*(void**)((IntPtr)handler + 28));
	}

	internal static unsafe void bzi(CDeviceChangeHandler* handler)
	{
		SetEvent(*(void**)((IntPtr)handler + 32));
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CDeviceChangeThread* thread)
	{
		return CDeviceChangeThread_GetThisMessageMap();
	}

	internal static unsafe int bzp(CDeviceChangeThread* thread)
	{
		// The handler pointer is read from offset 72 of the thread, and its event at offset 32 is
		// signalled before cuh's result is returned.
		bzi(*((CDeviceChangeHandler**)((IntPtr)thread + 72)));
		return cuh((CWinThread*)thread);
	}

	internal static unsafe CRuntimeClass* bzq()
	{
		return cuo();
	}

	internal static unsafe AFX_MSGMAP* GetMessageMap(CDeviceChangeReceiver* receiver)
	{
		return CDeviceChangeReceiver_GetThisMessageMap();
	}

	/// <summary>
	/// Builds a buffer for the port named by lparam. For "COM3", wcslen gives 4, nameBytes = (4 +
	/// 1) * 2 = 10 and size = 26, and 27 bytes are allocated. The size, 3 and 0 fill the three
	/// leading uints, and the name with its terminator lands at offsets 12 to 21.
	/// </summary>
	internal static unsafe int CDeviceChangeReceiver_OnPortRemovePending(CDeviceChangeReceiver* receiver, uint wparam, int lparam)
	{
		_DEV_BROADCAST_PORT_W* broadcast = null;
		byte* buffer = null;
		uint nameBytes;
		char* portName = (char*)lparam;
		nameBytes = (wcslen(portName) + 1U) * 2U;
		uint size = nameBytes + 16U;
		buffer = (byte*)NewArray(size + 1U);
		broadcast = (_DEV_BROADCAST_PORT_W*)buffer;
		*(uint*)broadcast = size;
		*(uint*)((IntPtr)broadcast + 4) = 3U;
		*(uint*)((IntPtr)broadcast + 8) = 0U;
		memcpy((void*)((IntPtr)broadcast + 12), portName, nameBytes);
		// The buffer is freed as soon as this call returns, so
		// CDeviceChangeReceiver_OnDeviceChange must not keep the pointer.
		CDeviceChangeReceiver_OnDeviceChange(receiver, 32771U, broadcast);
		DeleteArray(buffer);
		return 0;
	}

	internal static unsafe void caf(CWnd* window)
	{
		cum(window);
	}

	/// <summary>
	/// Four ints in order: left, top, right, bottom.
	/// </summary>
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
		// Trigger comes before the wait, and the wait's result is returned to the caller.
		CActionEvent_Trigger(actionEvent);
		return CActionEvent_WaitForDone(actionEvent, dwMilliseconds);
	}

	internal static unsafe void* CActionEvent_GetTriggerHandle(CActionEvent* actionEvent)
	{
		return *(void**)actionEvent;
	}

	internal static unsafe CRuntimeClass* cak()
	{
		return cmm();
	}

	/// <summary>
	/// cas, cat and cau always report false here. The read methods return 0, caz() returns -1, the
	/// write methods return false, and the status and setup methods return true or fixed numbers.
	/// </summary>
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

	/// <summary>
	/// The rx and tx sizes are only recorded at offsets 24 and 28, and the method always reports
	/// success.
	/// </summary>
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
		// Each of cbi, cbj and cbk tests one bit of the flags int at offset 16: 32, 16 and 64
		// respectively. With flags 0x30, cbi and cbj are true and cbk is false.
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
		// A null pointer is accepted. Otherwise the status is set to 0, and the method always
		// returns true.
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

	/// <summary>
	/// Zeroes the counters at offsets 64 and 68, then fills the three consecutive handle slots at
	/// 132, 136 and 140 from the trigger handle at 36, the handle at 72 and the trigger handle at
	/// 44. Finally it signals the event at offset 52.
	/// </summary>
	internal static unsafe void cbw(CPort* port)
	{
		*(uint*)((IntPtr)port + 64) = 0U;
		*(uint*)((IntPtr)port + 68) = 0U;
		*(void**)((IntPtr)port + 132) = CActionEvent_GetTriggerHandle((CActionEvent*)((IntPtr)port + 36));
		*(void**)((IntPtr)port + 136) = *(void**)((IntPtr)port + 72);
		*(void**)((IntPtr)port + 140) = CActionEvent_GetTriggerHandle((CActionEvent*)((IntPtr)port + 44));
		SetEvent(*(void**)((IntPtr)port + 52));
	}

	internal static unsafe void cbx(CPort* port)
	{
		// Undoes cbw's signal: the event at offset 52 is reset, then done is signalled on the
		// action event at 36.
		ResetEvent(*(void**)((IntPtr)port + 52));
		CActionEvent_SignalDone((CActionEvent*)((IntPtr)port + 36));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cby(CPort* port)
	{
		int num;
		// A zero timeout means this only checks the event at offset 52 and never blocks.
		if (0U == WaitForSingleObject(*(void**)((IntPtr)port + 52), 0U))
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
		// cbz and cca call the thread manager only when the event at offset 52 is signalled and
		// CPort_SetThreadMan has stored a non-null pointer at offset 152.
		if (cby(port) && *((IntPtr*)((IntPtr)port + 152)) != (IntPtr)0)
		{
			cdz(*((CThreadMan**)((IntPtr)port + 152)));
		}
	}

	internal static unsafe void cca(CPort* port)
	{
		if (cby(port) && *((IntPtr*)((IntPtr)port + 152)) != (IntPtr)0)
		{
			cea(*((CThreadMan**)((IntPtr)port + 152)));
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ccc(CPort* port, ReadFunctor* pFunctorRead, uint nMaxLength, StatusFunctor* pFunctorStatus, uint mask)
	{
		*(ReadFunctor**)((IntPtr)port + 12) = pFunctorRead;
		*(uint*)((IntPtr)port + 144) = nMaxLength;
		*(StatusFunctor**)((IntPtr)port + 8) = pFunctorStatus;
		*(uint*)((IntPtr)port + 148) = mask;
		// The functors, maximum length and mask are stored at offsets 12, 144, 8 and 148 before
		// ccb runs, so ccb sees the new values.
		return ccb(port);
	}

	internal static unsafe void cce(CPort* port)
	{
		// Passes uint.MaxValue as the timeout, so this call waits for the action event at offset
		// 44 to report done without a finite limit.
		CActionEvent_TriggerAndWait((CActionEvent*)((IntPtr)port + 44), uint.MaxValue);
	}

	internal static unsafe void CPort_SetThreadMan(CPort* port, CThreadMan* pThreadMan)
	{
		*(CThreadMan**)((IntPtr)port + 152) = pThreadMan;
	}

	internal static unsafe int DispatchMessage(tagMSG* lpMsg)
	{
		return DispatchMessageW(lpMsg);
	}

	internal static unsafe CRuntimeClass* ccg()
	{
		return ccw();
	}

	internal static unsafe CRuntimeClass* ccv()
	{
		return cal();
	}

	internal static unsafe void* CFifo_DeletingDestructor(CFifo* fifo, uint flags)
	{
		boy(fifo);
		// Bit 0 of flags decides whether delete frees the FIFO after boy runs.
		if ((flags & 1U) != 0U)
		{
			delete(fifo);
		}
		return fifo;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPortUsbBase_IsInVidPidTable(CPortUsbBase* port, ushort pid, ushort vid, tagVidPiDTable* pList)
	{
		int index = 0;
		// Table entries are 4 bytes each, vid at +0 and pid at +2, and a vid of 0 ends the table.
		// The parameters come in the order pid, vid. For {0x0403, 0x6001} followed by a zero
		// entry, pid 0x6001 with vid 0x0403 gives true.
		while (*((ushort*)((IntPtr)pList + index * 4)) != 0)
		{
			if (pid == *((ushort*)((IntPtr)pList + index * 4 + 2)) && vid == *((ushort*)((IntPtr)pList + index * 4)))
			{
				return true;
			}
			index++;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CPortUsbBase_ClearInput(CPortUsbBase* port)
	{
		// Clearing always reports success, whatever the FIFO holds.
		CFifo_Clear(*((_dev_info_data**)((IntPtr)port + 180)));
		return true;
	}

	internal static unsafe int CPortUsbBase_GetInputCount(CPortUsbBase* port)
	{
		return CFifo_GetCount(*((_dev_info_data**)((IntPtr)port + 180)));
	}

	internal static unsafe int cdf(CPortUsbBase* port, sbyte* lpszBlock, int nMaxLength)
	{
		return bpe(*((_dev_info_data**)((IntPtr)port + 180)), lpszBlock, nMaxLength);
	}

	internal static unsafe int cdg(CPortUsbBase* port, sbyte* lpszBlock, int nMaxLength)
	{
		return bpd(*((_dev_info_data**)((IntPtr)port + 180)), lpszBlock, nMaxLength);
	}

	internal static unsafe int cdh(CPortUsbBase* port, int* @byte)
	{
		// A result of -1 means no byte, so *@byte is left untouched and 0 is returned. Otherwise
		// only the low 8 bits are stored: 0x1FF becomes 255, and the method returns 1.
		short value = bpe(*((_dev_info_data**)((IntPtr)port + 180)));
		if (value != -1)
		{
			*@byte = value & 255;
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
		// Unlike the other cdh, this one returns bpe's short widened to int without masking, so -1
		// stays -1.
		return bpe(*((_dev_info_data**)((IntPtr)port + 180)));
	}
}
