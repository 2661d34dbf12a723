// Stand-ins for the native code of the C++/CLI comm library (MFC/ATL, Win32, CRT and its own
// native parts), which the Module1.*.cs files call. Declarations only: no bodies, no logic.
using System;
using ATL;
using AlnenorDeviceComm;

namespace ATL { struct CStringW { } struct CStringA { } struct CSimpleStringA { } struct CSimpleStringW { } }
namespace AlnenorDeviceComm
{
	/// <summary>
	/// Empty structs used only as pointer targets. Module1 never reads their members by name; it
	/// passes the pointers to the extern functions or adds fixed byte offsets through IntPtr, so
	/// their C# size has no effect on those offsets.
	/// </summary>
	struct CAsyncParser { }
	struct CDeviceComm { }
	struct CHModem { }
	/// <summary>
	/// PayloadType_t has no members, so without a cast the only value it can hold is 0.
	/// </summary>
	struct CMessageDetails { internal enum PayloadType_t { } }
	struct CMessageFifoA { }
}

/// <summary>
/// NotStarted is the only member and so equals 0, which means the four Progress.State fields
/// declared in Module1 begin as NotStarted without any assignment.
/// </summary>
class Progress { internal enum State { NotStarted } }
/// <summary>
/// __uninitialized is member 0, so __native_startup_state holds it until something assigns another
/// value.
/// </summary>
enum __enative_startup_state { __uninitialized }
/// <summary>
/// With no explicit values the members number from 0: None is 0, RtsCts 1, DtrDsr 2, XonXoff 3 and
/// RtsDtrEnable 4. CCommParmDlg2's OnInitDialog casts CDcb_GetFlowControl's result to uint and
/// hands that number to ayh, so reordering these members changes the number the combo box receives.
/// </summary>
struct CDcb { internal enum Flows_t { None, RtsCts, DtrDsr, XonXoff, RtsDtrEnable } }
/// <summary>
/// CPair is the type built by CPair_Construct and torn down by CPair_Destroy. FakeBaudMap itself is
/// set up by FakeBaudMap_Construct, looked up with a string key through FakeBaudMap_GetOrAdd, and
/// released by FakeBaudMap_Destroy.
/// </summary>
struct FakeBaudMap { internal struct CAssoc { } internal struct CPair { } }
/// <summary>
/// Every struct from here on is empty. Module1 reaches their contents by casting the pointer to
/// IntPtr, adding a byte offset and casting to the field's type. Never index with p[i] or write p +
/// 1 on these pointers, because that steps by the empty struct's one-byte size rather than by the
/// native layout.
/// </summary>
struct IUnknown { }
struct MessagePtrList { }
struct MessagePtrListBase { }
struct AFX_MSGMAP { }
struct CActionEvent { }
struct CAdvancedCommPortDlg { }
struct CAdvancedPortHideDlg { }
struct CArchive { }
struct CAutoPtr { }
struct CAutoPtrBase { }
struct CAutoVectorPtr { }
struct CAutoVectorPtrBase { }
struct CAutoVectorPtrHelper { }
struct CCmdTarget { }
struct CComBSTR { }
struct CComVariant { }
struct CComboBox { }
struct CCommDetailsDlg { }
struct CCommParmDlg2 { }
struct CCriticalSection { }
struct CCriticalSectionAuto { }
struct CDataExchange { }
struct CDeviceChangeHandler { }
struct CDeviceChangeReceiver { }
struct CDeviceChangeThread { }
struct CDialog { }
struct CDumpContext { }
struct CException { }
struct CFakeBaud2 { }
struct CFifo { }
struct CFile { }
struct CFileMapping { }
struct CFileTimeSpan { }
struct CHidDetails { }
struct CHidInfo { }
struct CInterProcCommPortBorrow { }
struct CInterProcMsg { }
struct CListBox { }
struct CMapStringToOb { }
struct CMapStringToPort { }
struct CMenu { }
struct CObArray { }
struct CObject { }
struct CObjectHistory { }
struct CPlex { }
struct CPointer { }
struct CPort { }
struct CPortDetailArray { }
struct CPortDetailsEx { }
struct CPortDlg2 { }
struct CPortMan { }
struct CPortManGui { }
struct CPortUsbBase { }
struct CPtrArray { }
struct CPtrList { }
struct CRect { }
struct CRuntimeClass { }
struct CSingleLock { }
struct CSpecialBaudDlg { }
struct CSpecialBaudrate { }
struct CStringArray { }
struct CStringHistory { }
struct CSyncObject { }
struct CThreadMan { }
struct CToolTipCtrl { }
struct CToolTipDialog { }
struct CUIntArray { }
struct CUIntHistory { }
struct CWaitCursor { }
struct CWinApp { }
struct CWinThread { }
struct CWnd { }
struct CWordArray { }
struct CWordHistory { }
struct HACCEL__ { }
struct HANDLE { }
struct HINSTANCE__ { }
struct HMENU__ { }
struct HWND__ { }
struct LanguageSupport { }
struct PostDllMain { }
struct PostRawDllMain { }
struct ThisModule { }
struct _COMMTIMEOUTS { }
struct _DCB { }
struct _DEV_BROADCAST_HDR { }
struct _DEV_BROADCAST_PORT_W { }
struct _HIDD_ATTRIBUTES { }
struct _HIDP_CAPS { }
struct _HIDP_PREPARSED_DATA { }
struct _RTL_CRITICAL_SECTION { }
/// <summary>
/// __POSITION pointers are what CPtrList_AddTail returns for the element it appended.
/// </summary>
struct __POSITION { }
struct _dev_info_data { }
struct ReadFunctor { }
struct StatusFunctor { }
struct tagMSG { }
struct tagPOINT { }
struct tagVARIANT { }
struct tagVidPiDTable { }

unsafe partial class Module1
{
	/// <summary>
	/// These are static fields, so each one starts as false, 0, null or the zero enum member until
	/// code assigns it.
	/// </summary>
	static bool __dest_os_proc_detach_callback, __is_attached_to_runtime, __must_cleanup_CRT, __native_initialized, __per_process_initialized;
	/// <summary>
	/// bxs copies its bEnable argument into alk.
	/// </summary>
	static int __m_lock_count, __module_exiting, __module_unexpected, __runtime_attachment_refcount, alk;
	static uint __exit_list_size, __exit_list_size_app_domain, __native_dllmain_reason, __native_vcclrit_reason;
	/// <summary>
	/// aku is the base value for the double at offset 152 of CSpecialBaudDlg: bwz copies it
	/// unchanged and bxa stores it doubled. For aku = 1.5, bwz stores 1.5 and bxa stores 3.0.
	/// </summary>
	static double aku;
	static void* __my_exception;
	/// <summary>
	/// C# gives every name in this declaration the same type, delegate*&lt;void&gt;*, which is a
	/// pointer to a sequence of parameterless function pointers.
	/// </summary>
	static delegate*<void>* __onexitbegin_app_domain, __onexitbegin_m, __onexitend_app_domain, __onexitend_m;
	static __enative_startup_state __native_startup_state;
	static Progress.State __m_enlist_state, __m_initialize_state, __m_native_state, __m_process_detach_state;

	/// <summary>
	/// None of the externs below has a C# body, so each call goes to an implementation outside this
	/// class. Overloads that differ only in taking a handle as int or as void* (CloseHandle,
	/// CreateEventW, ResetEvent, SetEvent, WaitForSingleObject, memset, DeleteArray) let callers
	/// pass either form.
	/// </summary>
	static extern void Add(CObArray* a, CMessageDetails* b);
	static extern HINSTANCE__* AfxFindResourceHandle(char* a, int b);
	static extern HINSTANCE__* AfxGetInstanceHandleHelper();
	static extern void* AfxGetModuleState();
	static extern int AfxIsModuleDll();
	static extern void AfxThrowArchiveException(int a, int b);
	static extern void AfxThrowInvalidArgException();
	static extern void AfxThrowMemoryException();
	static extern void AfxThrowOleException(int a);
	static extern void AutoPtrXferReference(CAutoPtrBase* a, int b);
	static extern void AutoVecDetach(CAutoVectorPtrHelper* a);
	static extern void AutoVecXfer(CAutoVectorPtrHelper* a, IUnknown* b);
	/// <summary>
	/// CDcb_GetHWFlowControl and CDcb_GetSWFlowControl take a CDcb*, whereas CDcb_GetFlowControl
	/// takes an IntPtr. The IntPtr form is what CCommParmDlg2 reads from offset 1408 of the dialog.
	/// </summary>
	static extern bool CDcb_GetHWFlowControl(CDcb* a);
	static extern bool CDcb_GetSWFlowControl(CDcb* a);
	static extern int CPortManGui_GetCurrentSetting(CComboBox* a, uint b);
	static extern int CPortManGui_GetCurrentSetting1(CComboBox* a, uint b);
	static extern int CPortManGui_GetCurrentSetting2(CComboBox* a, uint b);
	static extern int CPortManGui_GetCurrentSetting3(CComboBox* a, uint b);
	static extern int CPortManGui_GetReceivedCount(CComboBox* a, uint b);
	static extern void CPortManGui_SetCommPortEx(CPortManGui* a, int b, uint c, uint d, bool e);
	static extern void CPortMan_SetCommPortEx(CPortMan* a, int b, uint c, uint d, bool e);
	static extern int CloseHandle(int a);
	static extern int CloseHandle(void* a);
	static extern void* CreateEventW(int a, int b, int c, int d);
	static extern void* CreateEventW(void* a, int b, int c, char* d);
	static extern void* CreateFileMappingW(void* a, void* b, uint c, uint d, uint e, char* f);
	/// <summary>
	/// The DDX_ functions bind a dialog control ID to a member slot. The overload that runs depends
	/// on the pointer type the caller casts the slot to: CStringW*, int* or double*.
	/// </summary>
	static extern void DDX_CBString(CDataExchange* a, int b, CStringW* c);
	static extern void DDX_Check(CDataExchange* a, int b, int* c);
	static extern void DDX_Control(CDataExchange* a, int b, CWnd* c);
	static extern void DDX_Text(CDataExchange* a, int b, CStringW* c);
	static extern void DDX_Text(CDataExchange* a, int b, double* c);
	static extern void DDX_Text(CDataExchange* a, int b, int* c);
	static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* a);
	static extern int DispatchMessageW(tagMSG* a);
	static extern int EnableWindow(int a, int b);
	/// <summary>
	/// EnterCriticalSection and LeaveCriticalSection must be paired on the same
	/// _RTL_CRITICAL_SECTION. That section must first go through InitializeCriticalSection, and it
	/// stays usable until DeleteCriticalSection.
	/// </summary>
	static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* a);
	static extern void ExitDomain();
	static extern void FreeLockObject();
	static extern int GetClassNameW(HWND__* a, char* b, int c);
	static extern object GetLockObject();
	static extern int GetMenuItemCount(HMENU__* a);
	static extern uint GetMenuItemID(HMENU__* a, int b);
	static extern HMENU__* GetSubMenu(HMENU__* a, int b);
	static extern HWND__* GetWindow(HWND__* a, uint b);
	static extern bool HasNativeState();
	static extern bool HasPerProcessState();
	static extern int HidD_FreePreparsedData(int a);
	static extern int HidD_GetAttributes(void* a, _HIDD_ATTRIBUTES* b);
	static extern int HidD_GetPreparsedData(void* a, _HIDP_PREPARSED_DATA** b);
	static extern int HidP_GetCaps(int a, _HIDP_CAPS* b);
	static extern void InitializeCriticalSection(_RTL_CRITICAL_SECTION* a);
	static extern void InitializeLanguageSupport(LanguageSupport* a);
	static extern int InternalDllMain(HINSTANCE__* a, uint b, int c);
	static extern int InvalidateRect(HWND__* a, void* b, int c);
	static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* a);
	static extern HACCEL__* LoadAcceleratorsW(HINSTANCE__* a, char* b);
	static extern void* MapViewOfFile(void* a, uint b, uint c, uint d, uint e);
	static extern void PerformUnlockBuffer(CPtrArray* a);
	static extern void PoisonLargeMemoryAllocations(CFile* a);
	/// <summary>
	/// The PostMessageW overloads differ only in typing the window as int or HWND__* and the last
	/// argument as int or char*. The CInterProcMsg helpers use the HWND__* and int form.
	/// </summary>
	static extern int PostMessageW(int a, uint b, uint c, int d);
	static extern int PostMessageW(HWND__* a, uint b, uint c, int d);
	static extern int PostMessageW(HWND__* a, uint b, uint c, char* d);
	static extern int RawDllMain(HINSTANCE__* a, uint b, int c);
	static extern void Reference(CPtrArray* a);
	static extern void RegisterUnloadHandler(EventHandler a);
	static extern int ResetEvent(int a);
	static extern int ResetEvent(void* a);
	static extern int ScreenToClient(HWND__* a, tagPOINT* b);
	/// <summary>
	/// The SendMessage overloads carry either a string or a tagMSG* as their last argument.
	/// ComboInsertString and ComboFindString use the char* form, and CToolTipCtrl_RelayEvent uses
	/// the tagMSG* form.
	/// </summary>
	static extern int SendMessage(HWND__* a, uint b, uint c, char* d);
	static extern int SendMessage(HWND__* a, uint b, uint c, tagMSG* d);
	static extern int SendMessageW(HWND__* a, uint b, uint c, int d);
	static extern int SetEvent(int a);
	static extern int SetEvent(void* a);
	static extern void SetLockObject(object a);
	static extern void Sleep(uint a);
	static extern char* SysAllocStringByteLen(int a, uint b);
	static extern void SysFreeString(int a);
	static extern uint SysStringByteLen(int a);
	static extern void ThrowModuleLoadException(string a, Exception b);
	static extern void ThrowNestedModuleLoadException(Exception a, Exception b);
	static extern void UnhookFromRuntime();
	static extern int UnmapViewOfFile(void* a);
	static extern int UnregisterDeviceNotification(void* a);
	static extern int VariantCopy(tagVARIANT* a, tagVARIANT* b);
	/// <summary>
	/// WaitForSingleObject returns 0 when the handle is signalled. cby calls it with a zero timeout
	/// and treats only that 0 result as true.
	/// </summary>
	static extern uint WaitForSingleObject(int a, uint b);
	static extern uint WaitForSingleObject(void* a, uint b);
	static extern void _app_exit_callback();
	static extern int _atexit_m(delegate*<void> a);
	static extern void _cexit();
	static extern void* _encode_pointer(void* a);
	static extern void _exit_callback();
	/// <summary>
	/// avr and avs act on the same IntPtr that BaudRate reads and writes. bud and bug finish with
	/// avr; bue, buh, bui and buj finish with avs.
	/// </summary>
	static extern void avr(IntPtr a);
	static extern void avs(IntPtr a);
	static extern uint avt(IntPtr a);
	static extern uint avu(IntPtr a);
	static extern uint avv(IntPtr a);
	/// <summary>
	/// BaudRate is a getter and setter pair on one IntPtr. The one-argument form returns the rate,
	/// which OnInitDialog passes to ayd. The two-argument form stores a rate, as bug, buh, bui and
	/// buj do with 9600, 38400 or 115200.
	/// </summary>
	static extern uint BaudRate(IntPtr a);
	static extern void BaudRate(IntPtr a, int b);
	static extern bool awd(CDcb* a);
	static extern void awe(CDcb* a, int b);
	static extern void awf(CDcb* a, int b);
	static extern void awi(CDcb* a, int b);
	static extern void awk(CDcb* a);
	static extern void awl(CDcb* a);
	static extern void awu(CDcb* a);
	static extern void awv(CDcb* a);
	static extern bool axd(CDcb* a);
	static extern bool axe(CDcb* a);
	static extern bool axf(CDcb* a);
	static extern bool axg(CDcb* a);
	static extern bool axi(CDcb* a);
	static extern bool axx(CDcb* a);
	static extern bool axy(CDcb* a);
	static extern void CDcb_Destroy(CDcb* a);
	/// <summary>
	/// ayd, aye, ayf, ayg and ayh each take a combo box and a uint. CCommParmDlg2's OnInitDialog
	/// calls them in that order with the BaudRate, avu, avv and avt results and the flow-control
	/// number.
	/// </summary>
	static extern void ayd(CComboBox* a, uint b);
	static extern void aye(CComboBox* a, uint b);
	static extern void ayf(CComboBox* a, uint b);
	static extern void ayg(CComboBox* a, uint b);
	static extern void ayh(CComboBox* a, uint b);
	static extern bool CMessageDetails_IsReply(CMessageDetails* a);
	static extern void ays(void* a);
	static extern void CObject_Destroy(CObject* a);
	static extern void CMessageFifoA_AddTail(CMessageFifoA* a, CMessageDetails* b);
	static extern CMessageDetails* CMessageFifoA_RemoveHead(CMessageFifoA* a);
	static extern void CAsyncParser_Destroy(CAsyncParser* a);
	static extern void bbm(CAsyncParser* a);
	static extern int CAsyncParser_Parse(CAsyncParser* a, byte* b, uint c);
	static extern bool bbr(CAsyncParser* a, CStringA* b);
	static extern CStringA* CAsyncParser_GetCollector(CAsyncParser* a);
	static extern void CAsyncParser_QueueNoResponse(CAsyncParser* a, byte* b, uint c);
	static extern bool bdh(CDeviceComm* a);
	static extern void bfd(CMessageDetails* a);
	/// <summary>
	/// The parameterless functions returning CRuntimeClass* are what Module1 forwards to: btl and
	/// bxg go to csw, bvu to bie, ccg to ccw, ccv to cal, cak to cmm, and bzq to cuo.
	/// </summary>
	static extern CRuntimeClass* bfy();
	static extern int bge();
	static extern CDcb.Flows_t CDcb_GetFlowControl(IntPtr a);
	static extern bool bgs(IntPtr a);
	static extern bool bgt(CDcb* a);
	static extern int CCriticalSection_Lock(CCriticalSection* a);
	static extern int CPortMan_Read(CPortMan* a);
	static extern int CPortMan_Read(CPortMan* a, sbyte* b, int c);
	static extern int bhp(CPortMan* a, sbyte* b, int c);
	static extern bool CPortMan_Write(CPortMan* a, byte b);
	static extern bool CPortMan_Write(CPortMan* a, sbyte* b, uint c);
	static extern bool bhr(CPortMan* a, sbyte* b, uint c);
	static extern void CPortMan_PurgeInput(CPortMan* a);
	static extern CRuntimeClass* bie();
	static extern void CPortMan_Destroy(CPortMan* a);
	static extern CMapStringToPort* GetPortList();
	static extern void biu(CPortMan* a);
	static extern bool biv(CPortMan* a, bool b);
	static extern void CPortMan_SetTimeout(CPortMan* a, int b, uint c);
	static extern void bja(CPortMan* a, int b, uint c);
	static extern int CPortMan_HandleDeviceChange(CPortMan* a, _DEV_BROADCAST_HDR* b, bool c);
	static extern bool CPortMan_ApplyTimeouts(CPortMan* a);
	static extern void FakeBaudMap_Construct(FakeBaudMap* a, uint b);
	static extern CFakeBaud2* FakeBaudMap_GetOrAdd(FakeBaudMap* a, char* b);
	static extern void FakeBaudMap_Destroy(FakeBaudMap* a);
	static extern void CPair_Destroy(FakeBaudMap.CPair* a);
	static extern void CPair_Construct(FakeBaudMap.CPair* a, char* b);
	static extern void bnh(CMapStringToPort* a, int b);
	static extern bool boi(CMapStringToPort* a, int b, uint c);
	static extern CObject* CObArray_GetAt(CObArray* a, int b);
	static extern int CFifo_GetCount(CFifo* a);
	/// <summary>
	/// CFifo_GetCount, CFifo_Clear, bpd and bpe have overloads for both CFifo* and _dev_info_data*.
	/// CPortUsbBase uses the _dev_info_data* forms on the pointer stored 180 bytes into the port.
	/// </summary>
	static extern int CFifo_GetCount(_dev_info_data* a);
	static extern void boy(CFifo* a);
	static extern void CFifo_Clear(CFifo* a);
	static extern void CFifo_Clear(_dev_info_data* a);
	static extern short bpd(CFifo* a);
	static extern int bpd(CFifo* a, sbyte* b, int c);
	static extern int bpd(_dev_info_data* a, sbyte* b, int c);
	/// <summary>
	/// cdh treats a short result of -1 from this bpe as "no byte" and otherwise keeps only the low
	/// 8 bits.
	/// </summary>
	static extern short bpe(_dev_info_data* a);
	static extern int bpe(_dev_info_data* a, sbyte* b, int c);
	static extern void CFifo_WaitForBytes(CFifo* a, int b);
	/// <summary>
	/// bxe acts on CComboBox_GetCurSel's result only when it is 0 or more. SelectItemByData treats
	/// a CComboBox_GetCount result of -1 as an error and returns it unchanged.
	/// </summary>
	static extern int CComboBox_GetCurSel(CComboBox* a);
	static extern uint CUIntArray_GetAt(CUIntArray* a, int b);
	static extern int CComboBox_SetCurSel(CComboBox* a, int b);
	static extern uint CComboBox_GetItemData(CComboBox* a, int b);
	static extern int CComboBox_GetCount(CComboBox* a);
	static extern void bsd(CComboBox* a);
	static extern ushort CWordArray_GetAt(CWordArray* a, int b);
	/// <summary>
	/// The *_GetThisMessageMap functions take no instance, which is why the GetMessageMap overloads
	/// in Module1 ignore their dialog argument.
	/// </summary>
	static extern AFX_MSGMAP* CAdvancedCommPortDlg_GetThisMessageMap();
	static extern AFX_MSGMAP* CAdvancedPortHideDlg_GetThisMessageMap();
	static extern AFX_MSGMAP* CCommDetailsDlg_GetThisMessageMap();
	static extern AFX_MSGMAP* CCommParmDlg2_GetThisMessageMap();
	static extern AFX_MSGMAP* CHidDetails_GetThisMessageMap();
	static extern AFX_MSGMAP* CPortDlg2_GetThisMessageMap();
	static extern void bvq(CComboBox* a);
	static extern void bvr(CComboBox* a);
	static extern void CPortManGui_Destroy(CPortManGui* a);
	static extern bool bvz(CPortManGui* a, bool b);
	static extern AFX_MSGMAP* CSpecialBaudDlg_GetThisMessageMap();
	static extern void bwx(CSpecialBaudDlg* a);
	static extern void bxc(CSpecialBaudDlg* a);
	static extern AFX_MSGMAP* CToolTipDialog_GetThisMessageMap();
	static extern void CToolTipDialog_OnInitDialog(CToolTipDialog* a);
	static extern void byo(int a);
	static extern void CInterProcCommPortBorrow_SetWindow(int a, HWND__* b, uint* c, uint* d, uint* e);
	static extern void bzg(CDeviceChangeHandler* a);
	static extern AFX_MSGMAP* CDeviceChangeThread_GetThisMessageMap();
	static extern AFX_MSGMAP* CDeviceChangeReceiver_GetThisMessageMap();
	static extern void CDeviceChangeReceiver_OnDeviceChange(CDeviceChangeReceiver* a, uint b, _DEV_BROADCAST_PORT_W* c);
	static extern CRuntimeClass* cal();
	static extern bool ccb(CPort* a);
	static extern void ccu();
	static extern CRuntimeClass* ccw();
	static extern void cdz(CThreadMan* a);
	static extern void cea(CThreadMan* a);
	static extern int CSimpleStringA_GetLength(CSimpleStringA* a);
	static extern void CStringA_Destroy(CStringA* a);
	static extern char* CSimpleStringW_GetString(CSimpleStringW* a);
	static extern void CStringW_Assign(int a, CStringW* b);
	static extern void CStringW_Destroy(CStringW* a);
	static extern void CSimpleStringA_Empty(CSimpleStringA* a);
	static extern int CSimpleStringA_GetAt(CSimpleStringA* a, int b);
	static extern sbyte* CSimpleStringA_GetBuffer(CSimpleStringA* a, int b);
	static extern void CSimpleStringA_ReleaseBuffer(CSimpleStringA* a, int b);
	static extern void* CPtrList_RemoveHead(CPtrList* a);
	static extern __POSITION* CPtrList_AddTail(CPtrList* a, void* b);
	static extern void CPtrList_Destroy(CPtrList* a);
	static extern void DeleteArray(int a);
	static extern void DeleteArray(void* a);
	static extern void CSimpleStringA_AppendChar(CSimpleStringA* a, sbyte b);
	static extern int CStringA_Compare(CStringA* a, sbyte* b);
	static extern CRuntimeClass* cmm();
	static extern void cmu(CSingleLock* a);
	static extern int CStringW_Compare(CStringW* a, char* b);
	static extern uint CArchive_Read(CArchive* a, void* b, uint c);
	static extern void CArchive_Write(CArchive* a, void* b, uint c);
	/// <summary>
	/// NewArray and DeleteArray are used as a pair for the temporary buffer in
	/// CDeviceChangeReceiver_OnPortRemovePending. The deleting destructors use other release paths:
	/// CFifo's calls delete and CPortManGui's calls ays.
	/// </summary>
	static extern void* NewArray(uint a);
	static extern void CSimpleStringW_Empty(CSimpleStringW* a);
	static extern void CStringArray_Destroy(CStringArray* a);
	static extern void CObArray_SetSize(CObArray* a, int b, int c);
	static extern void cny(CObArray* a);
	static extern void CObArray_Destroy(CObArray* a);
	static extern CObject** CMapStringToOb_GetOrAdd(CMapStringToOb* a, char* b);
	static extern int CMapStringToOb_Lookup(CMapStringToOb* a, char* b, CObject** c);
	static extern void CObArray_SetAtGrow(CObArray* a, int b, CObject* c);
	static extern void CStringArray_RemoveAt(CStringArray* a, int b, int c);
	static extern void CComboBox_GetLBText(CComboBox* a, int b, CStringW* c);
	static extern void CStringArray_SetAtGrow(CStringArray* a, int b, CStringW* c);
	static extern void CStringArray_SetSize(CStringArray* a, int b, int c);
	static extern void CUIntArray_SetAtGrow(CUIntArray* a, int b, uint c);
	static extern void CUIntArray_SetSize(CUIntArray* a, int b, int c);
	static extern void CUIntArray_Destroy(CUIntArray* a);
	static extern void CWordArray_SetAtGrow(CWordArray* a, int b, ushort c);
	static extern void CWordArray_SetSize(CWordArray* a, int b, int c);
	static extern void CWordArray_Destroy(CWordArray* a);
	static extern void CDialog_OnOK(CDialog* a);
	static extern void CDialog_OnInitDialog(CDialog* a);
	static extern CRuntimeClass* csw();
	/// <summary>
	/// CWnd_UpdateData with 1 copies control contents into the dialog's members, and with 0 copies
	/// members out to the controls. Setting handlers therefore call 1, change members, then call 0.
	/// </summary>
	static extern void CWnd_UpdateData(CWnd* a, int b);
	static extern void CCmdTarget_BeginWaitCursor(CCmdTarget* a);
	static extern void CWnd_ShowWindow(CWnd* a, int b);
	static extern void CWnd_EnableWindow(CWnd* a, int b);
	static extern CMenu* CMenu_FromHandle(HMENU__* a);
	static extern CWnd* CWnd_FromHandle(HWND__* a);
	static extern int cuh(CWinThread* a);
	static extern void cum(CWnd* a);
	static extern CRuntimeClass* cuo();
	static extern void delete(void* a);
	static extern void* memcpy(void* a, void* b, uint c);
	static extern void* memset(int a, int b, uint c);
	static extern void* memset(void* a, int b, uint c);
	static extern void* @new(uint a);
	static extern sbyte* strcpy(sbyte* a, sbyte* b);
	/// <summary>
	/// wcslen counts characters before the terminating zero, so callers add 1 to include it.
	/// CDeviceChangeReceiver_OnPortRemovePending does this before doubling the count to get bytes.
	/// </summary>
	static extern uint wcslen(char* a);
}
