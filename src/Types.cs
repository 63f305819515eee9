// Native types of the module: empty structs used only as pointer targets. Their layouts are the
// 32-bit offsets the code reads and writes; offsets that only the added code uses are noted here.

#pragma warning disable CS0282
internal struct AFX_MODULE_STATE { }
internal struct AFX_MSGMAP { }
internal struct CAboutDlg { }
internal struct CArchive { }
internal struct CButton { }
internal struct CCriticalSection { }
internal struct CDataExchange { }
// 56 bytes: +20 VARTYPE, +32 access rights, +48 name (CStringW), +52 its OPCCapableImpact.
internal struct CDerivedItem { }
internal struct CDialog { }
internal struct CDumpContext { }
internal struct CEvent { }
internal struct CException { }
internal struct CFileFind { }
internal struct CFileStatus { }
// 572 bytes: +4 tree, +8 current branch, +12 position, +16 browse type, +544 the flat list.
internal struct CHierBrowser { }
internal struct CImageList { }
// 336 bytes: CWinAppEx to +288, +292 OPCNamespace, +300 ImpactList (head, size), +308 the toolkit
// server, +312 the callback, +316 the discovery thread, +320 a CCriticalSection*, +324 the mutex,
// +328 the main dialog, +332 the exit dialog.
internal struct CImpactOPCServerApp { }
// 32 bytes: +0 its tree, +4 item, +8 parent, +12 next, +16 previous, +20 first child, +24 last
// child, +28 name (CStringW).
internal struct CItemNode { }
// +4 the first top-level node. OPCNamespace is the same tree.
internal struct CItemTree { }
internal struct CMenu { }
internal struct CObject { }
internal struct COccManager { }
internal struct CPaintDC { }
internal struct CRuntimeClass { }
internal struct CSingleLock { }
internal struct CStatic { }
internal struct CStdioFile { }
internal struct CSyncObject { }
// 1152 bytes: CWnd, +128 icon added, +136 NOTIFYICONDATAW, +1112 animation timer, +1136 saved icon,
// +1140 default menu item, +1144 the window that gets the menu's commands.
internal struct CSystemTray { }
internal struct CTKBrowser { }
internal struct CTKItem { }
internal struct CTKServerCallback { }
internal struct CTKServerInterface { }
internal struct CTreeCtrl { }
internal struct CWinApp { }
internal struct CWinAppEx { }
internal struct CWinThread { }
internal struct CWnd { }
internal struct CapableImpactHolder { }
// 40 bytes: +0 the stop CEvent, +32 the thread's GCHandle, +36 the app.
internal struct DiscoveryThread { }
internal struct ExitDlg { }
internal struct HBRUSH__ { }
internal struct HDC__ { }
internal struct HICON__ { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct HMENU__ { }
internal struct HWND__ { }
// +4 handles, +8 count, +12 capacity.
internal struct IconArray { }
internal struct ImpactList { }
// 32 bytes: CTKServerCallback to +28, +28 the app.
internal struct ImpactOPCServerCallback { }
// 392 bytes: CDialog to +168, +168 icon, +172 timer, +176 hidden flag, +180 the tray, +184 the app,
// +192 the tree (1004), +328 the status text (1013).
internal struct ImpactOPCServerDlg { }
// 64 bytes: +0 CCriticalSection, +32 CStdioFile.
internal struct ImpactOPCServerLogger { }
internal struct ItemPtrList { }
// 272 bytes: +0 VisionDeviceRoot, +4 name and +28 address (wstrings), +204 the tool input list
// (nodes of 44 bytes: +8 name, +32 type, +36 index).
internal struct OPCCapableImpact { }
internal struct OPCNamespace { }
// 232 bytes: CDialog to +168, +168 the checkbox (1023).
internal struct SettingsDialog { }
internal struct StringPtrList { }
internal struct VisionDeviceRoot { }
internal struct _EXCEPTION_POINTERS { }
internal struct _FILETIME { }
internal struct _GUID { }
internal struct _IMAGELIST { }
internal struct _NOTIFYICONDATAW { }
internal struct _RTL_CRITICAL_SECTION { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct _SYSTEMTIME { }
internal struct _TREEITEM { }
internal struct _VALIDATION_INFO { }
internal struct __POSITION { }
internal struct __timeb64 { }
internal struct _s__ThrowInfo { }
internal struct _variant_t { }
internal struct tagINITCOMMONCONTROLSEX { }
internal struct tagNMHDR { }
internal struct tagPOINT { }
internal struct tagRECT { }
internal struct tagSOLE_AUTHENTICATION_SERVICE { }
internal struct tagVARIANT { }
internal struct tagWINDOWPOS { }
internal struct timecaps_tag { }
internal struct tm { }
internal struct CPtrList { internal struct CNode { } }

namespace std
{
    internal struct impact_list { }
    internal struct impact_list_base { }
    internal struct impact_list_insert_result { }
    internal struct impact_list_node { }
    internal struct impact_list_val { }
    internal struct impact_node_allocator { }
    internal struct logger_ptr { }
    internal struct narrow_string { }
    internal struct narrow_string_iterator { }
    internal struct narrow_string_pair { }
    internal struct node_list_allocator { }
    internal struct node_list_data { }
    internal struct node_list_guard { }
    internal struct node_list_iterator { }
    internal struct node_list_node { }
    internal struct node_list_val { }
    internal struct tool_input_list { }
    internal struct wchar_allocator { }
    internal struct wstring { }
    internal struct wstring_pair { }
    internal struct wstring_vector { }
    internal struct wstring_vector_allocator { }
    internal struct wstring_val { internal struct _Bxty { } }
    internal struct narrow_string_val { internal struct _Bxty { } }
}

namespace ATL
{
    internal struct CAtlComModule { }
    internal struct CAtlTransactionManager { }
    internal struct COleDateTime { }
    internal struct COleDateTimeSpan { }
    internal struct CRegKey { }
    internal struct CSimpleStringW { }
    internal struct CStringW { }
    internal struct IAtlStringMgr { }
}

namespace msclr.interop.details
{
    internal struct char_buffer { }
}
