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
internal struct CDerivedItem { }
internal struct CDialog { }
internal struct CDumpContext { }
internal struct CEvent { }
internal struct CException { }
internal struct CFileFind { }
internal struct CFileStatus { }
internal struct CHierBrowser { }
internal struct CImageList { }
internal struct CImpactOPCServerApp { }
internal struct CItemNode { }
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
internal struct DiscoveryThread { }
internal struct ExitDlg { }
internal struct HBRUSH__ { }
internal struct HDC__ { }
internal struct HICON__ { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct HMENU__ { }
internal struct HWND__ { }
internal struct IconArray { }
internal struct ImpactList { }
internal struct ImpactOPCServerCallback { }
internal struct ImpactOPCServerDlg { }
internal struct ImpactOPCServerLogger { }
internal struct ItemPtrList { }
internal struct OPCCapableImpact { }
internal struct OPCNamespace { }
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
