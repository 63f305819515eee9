/*
 * Declares native entry points (Win32, COM, C runtime, MFC-style exports and an OPC toolkit
 * library) and implements helpers that work on native objects through fixed byte offsets, reading
 * pointer fields as 4-byte values. The helpers cover string, vector and list storage, an item tree
 * and browser for the OPC namespace, server callbacks, dialog and tray handlers, and archive
 * serialization. LanguageSupportInitialize increments appDomainCount before its stages run, and
 * Cleanup or DomainUnload take that count back, leaving the default domain when it reaches zero.
 * Exit callbacks are kept in unmanaged arrays with encoded ends, grown under a monitor lock that
 * InitializeLock must set up first.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Reflection;
using VisionSDK;
using ImpactOPCErrorCodes;
using CrtImplementationDetails;
using System.Diagnostics.CodeAnalysis;
using System.Security;

internal partial class Module1
{
    // Force this global to live at a stable location:
    [FixedAddressValueType]
    internal static Progress initializedVtables;

    /// <summary>
    /// Set to 1 by the first DomainUnload through Interlocked.Exchange, which turns every later
    /// DomainUnload into a no-op; ResetUninitializeStarted puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitializeStarted;

    /// <summary>
    /// Progress of native initialization; ResetInitializedNative returns it to NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress initializedNative;

    /// <summary>
    /// DomainUnload does nothing while this is 0, so unload work only happens after it has been set
    /// elsewhere; ResetAppDomainInitialized clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int appDomainInitialized;

    [FixedAddressValueType]
    internal static Progress initializedPerProcess;

    /// <summary>
    /// Cleared by ResetIsDefaultDomain.
    /// </summary>
    [FixedAddressValueType]
    internal static bool isDefaultDomain;

    [FixedAddressValueType]
    internal static Progress initializedPerAppDomain;

    /// <summary>
    /// Encoded pointer one slot past the last registered per-domain exit callback; equal to the
    /// begin pointer while the list is empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* __onexitend_app_domain;

    // Force this global to live at a stable location:
    [FixedAddressValueType]
    internal unsafe static void* lockHandle;

    /// <summary>
    /// Number of outstanding AddLockRef calls; AddLockRef resets it to 0 whenever it has to create
    /// a new lock object, and RemoveLockRef frees the object when it drops to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    // Force this global to live at a stable location:
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Encoded pointer to the first 4-byte slot of the per-domain exit list; _initatexit_app_domain
    /// sets it to a fresh 128-byte block.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* __onexitbegin_app_domain;

    /// <summary>
    /// The exit-list ends are stored encoded; _atexit_helper decodes both before doing pointer
    /// arithmetic and encodes them again before storing.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static unsafe extern void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static unsafe extern void* EncodePointer(void* _Ptr);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [STAThread]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint _wWinMainCRTStartup();

    /// <summary>
    /// With ThisCall imports the first pointer argument is the object the native method acts on, so
    /// every CDialog*, CWnd* or CStringW* passed first must point at a live, constructed object.
    /// </summary>
    [DllImport("mfc140u.dll", EntryPoint = "DialogCreate", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DialogCreate(CDialog* p0, ushort* p1, CWnd* p2);

    [DllImport("USER32.dll", EntryPoint = "EnableWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int EnableWindow(HWND__* p0, int p1);

    [DllImport("mfc140u.dll", EntryPoint = "GetDlgItem", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* GetDlgItem(CWnd* p0, int p1);

    [DllImport("mfc140u.dll", EntryPoint = "SetWindowText", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetWindowText(CWnd* p0, ushort* p1);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [DllImport("MSVCP140.dll", EntryPoint = "ThrowLengthError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowLengthError(sbyte* p0);

    /// <summary>
    /// Takes a byte count; the allocation helpers below route requests under 4096 bytes here
    /// directly and larger ones through AllocateAligned.
    /// </summary>
    [DllImport("ucrtbase.dll", EntryPoint = "new", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(uint p0);

    [DllImport("mfc140u.dll", EntryPoint = "AfxGetModuleState", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MODULE_STATE* AfxGetModuleState();

    [DllImport("mfc140u.dll", EntryPoint = "DialogOnInitDialog", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DialogOnInitDialog(CDialog* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "delete")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    [DllImport("mfc140u.dll", EntryPoint = "DialogDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DialogDestruct(CDialog* p0);

    [DllImport("mfc140u.dll", EntryPoint = "DialogConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CDialog* DialogConstruct(CDialog* p0, uint p1, CWnd* p2);

    [DllImport("ucrtbase.dll", EntryPoint = "_invalid_parameter_noinfo_noreturn", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteArray(void* p0, uint p1);

    /// <summary>
    /// Sized delete: callers pass the size the block was allocated with, such as 44 for list nodes,
    /// 280 for impact nodes, 572 for the browser, 64 for the logger and 4 for a heap string.
    /// </summary>
    [DllImport("ucrtbase.dll", EntryPoint = "deleteSized")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, uint p1);

    [DllImport("mfc140u.dll", EntryPoint = "GetString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* GetString(ATL.CSimpleStringW* p0);

    [DllImport("mfc140u.dll", EntryPoint = "AssignString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* AssignString(ATL.CStringW* p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "ConstructString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* ConstructString(ATL.CStringW* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CTKItem* TKItemConstruct(CTKItem* p0);

    [DllImport("mfc140u.dll", EntryPoint = "DestructString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestructString(ATL.CStringW* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void TKItemDestruct(CTKItem* p0);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("MSVCP140.dll", EntryPoint = "ThrowOutOfRange", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowOutOfRange(sbyte* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "AllocateMemory", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* AllocateMemory(uint p0);

    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("USER32.dll", EntryPoint = "PostMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PostMessageW(HWND__* p0, uint p1, uint p2, int p3);

    [DllImport("ucrtbase.dll", EntryPoint = "DeleteArray")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteArray(void* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, ushort* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("mfc140u.dll", EntryPoint = "DialogOnCancel", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DialogOnCancel(CDialog* p0);

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceSetDescription")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceSetDescription(CTKServerInterface* p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "GetDialogRuntimeClass", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CRuntimeClass* GetDialogRuntimeClass();

    [DllImport("mfc140u.dll", EntryPoint = "PtrListConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CPtrList* PtrListConstruct(CPtrList* p0, int p1);

    [DllImport("mfc140u.dll", EntryPoint = "PtrListAddTail", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe __POSITION* PtrListAddTail(CPtrList* p0, void* p1);

    [DllImport("mfc140u.dll", EntryPoint = "PtrListRemoveHead", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* PtrListRemoveHead(CPtrList* p0);

    [DllImport("mfc140u.dll", EntryPoint = "PtrListRemoveAll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void PtrListRemoveAll(CPtrList* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ConstructStringCopy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* ConstructString(ATL.CStringW* p0, ATL.CStringW* p1);

    [DllImport("mfc140u.dll", EntryPoint = "AfxThrowInvalidArgException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void AfxThrowInvalidArgException();

    [DllImport("mfc140u.dll", EntryPoint = "ConstructStringW", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* ConstructString(ATL.CStringW* p0, ushort* p1);

    [DllImport("OPCToolkit.dll", EntryPoint = "BrowserAddElement")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int BrowserAddElement(CTKBrowser* p0, ushort* p1, ushort* p2, int p3);

    [DllImport("mfc140u.dll", EntryPoint = "StringIsEmpty", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool StringIsEmpty(ATL.CSimpleStringW* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void TKFree(void* p0);

    [DllImport("OPCToolkit.dll", EntryPoint = "TKAlloc")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* TKAlloc(uint p0);

    [DllImport("ucrtbase.dll", EntryPoint = "wcscpy_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscpy_s(ushort* p0, uint p1, ushort* p2);

    [DllImport("mfc140u.dll", EntryPoint = "PtrListDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void PtrListDestruct(CPtrList* p0);

    [DllImport("OPCToolkit.dll", EntryPoint = "BrowserDestruct")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BrowserDestruct(CTKBrowser* p0);

    [DllImport("OPCToolkit.dll", EntryPoint = "BrowserConstruct")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CTKBrowser* BrowserConstruct(CTKBrowser* p0);

    [DllImport("mfc140u.dll", EntryPoint = "SyncObjectConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CSyncObject* SyncObjectConstruct(CSyncObject* p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "SyncObjectDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SyncObjectDestruct(CSyncObject* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "DeleteCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "EnterCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "LeaveCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

    /// <summary>
    /// CriticalSectionInit calls this with a spin count of 0 on the critical section embedded at +8
    /// of the wrapper.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "InitializeCriticalSectionAndSpinCount", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InitializeCriticalSectionAndSpinCount(_RTL_CRITICAL_SECTION* p0, uint p1);

    [DllImport("mfc140u.dll", EntryPoint = "AfxThrowMemoryException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void AfxThrowMemoryException();

    [DllImport("mfc140u.dll", EntryPoint = "AfxThrowOleException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void AfxThrowOleException(int p0);

    [DllImport("KERNEL32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();

    [DllImport("mfc140u.dll", EntryPoint = "LoadStringResource", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int LoadStringResource(ATL.CStringW* p0, ushort p1);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegQueryValueExW(HKEY__* p0, ushort* p1, uint* p2, uint* p3, byte* p4, uint* p5);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegDeleteValueW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegDeleteValueW(HKEY__* p0, ushort* p1);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegSetValueExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegSetValueExW(HKEY__* p0, ushort* p1, uint p2, uint p3, byte* p4, uint p5);

    [DllImport("mfc140u.dll", EntryPoint = "AppendString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* AppendString(ATL.CStringW* p0, ushort* p1);

    [DllImport("KERNEL32.dll", EntryPoint = "GetModuleHandleW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* GetModuleHandleW(ushort* p0);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegOpenKeyExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegOpenKeyExW(HKEY__* p0, ushort* p1, uint p2, uint p3, HKEY__** p4);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegCloseKey", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegCloseKey(HKEY__* p0);

    [DllImport("mfc140u.dll", EntryPoint = "WinAppCleanup", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WinAppCleanup(CWinApp* p0);

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceStart")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceStart(CTKServerInterface* p0);

    [DllImport("mfc140u.dll", EntryPoint = "StaticDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StaticDestruct(CStatic* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ImageListDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ImageListDestruct(CImageList* p0);

    [DllImport("mfc140u.dll", EntryPoint = "TreeCtrlDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void TreeCtrlDestruct(CTreeCtrl* p0);

    [DllImport("WINMM.dll", EntryPoint = "timeEndPeriod", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint timeEndPeriod(uint p0);

    [DllImport("ole32.dll", EntryPoint = "CoUninitialize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void CoUninitialize();

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceShutdown")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ServerInterfaceShutdown(CTKServerInterface* p0);

    [DllImport("mfc140u.dll", EntryPoint = "DialogDoModal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DialogDoModal(CDialog* p0);

    [DllImport("mfc140u.dll", EntryPoint = "SetRegistryKey", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetRegistryKey(CWinApp* p0, ushort* p1);

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceSetState")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceSetState(CTKServerInterface* p0, tagOPCSERVERSTATE p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceLogEvent(CTKServerInterface* p0, int p1, uint p2, ushort* p3, uint p4);

    [DllImport("mfc140u.dll", EntryPoint = "AfxEnableControlContainer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void AfxEnableControlContainer(COccManager* p0);

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceSetCallback")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ServerInterfaceSetCallback(CTKServerInterface* p0, CTKServerCallback* p1);

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceRegister")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceRegister(CTKServerInterface* p0, int p1);

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceUnregister")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceUnregister(CTKServerInterface* p0);

    [DllImport("mfc140u.dll", EntryPoint = "AfxMessageBox", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AfxMessageBox(ushort* p0, uint p1, uint p2);

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceStop")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceStop(CTKServerInterface* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "_wcsicmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wcsicmp(ushort* p0, ushort* p1);

    [DllImport("ucrtbase.dll", EntryPoint = "wcstok_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* wcstok_s(ushort* p0, ushort* p1, ushort** p2);

    [DllImport("WINMM.dll", EntryPoint = "timeBeginPeriod", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint timeBeginPeriod(uint p0);

    [DllImport("WINMM.dll", EntryPoint = "timeGetDevCaps", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint timeGetDevCaps(timecaps_tag* p0, uint p1);

    [DllImport("OPCToolkit.dll", EntryPoint = "ServerInterfaceInitialize")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceInitialize(CTKServerInterface* p0, HINSTANCE__* p1, _GUID* p2, ushort* p3, int p4, byte* p5, byte* p6, uint p7);

    [DllImport("ole32.dll", EntryPoint = "CoInitializeSecurity", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoInitializeSecurity(void* p0, int p1, tagSOLE_AUTHENTICATION_SERVICE* p2, void* p3, uint p4, uint p5, void* p6, uint p7, void* p8);

    [DllImport("ole32.dll", EntryPoint = "CoInitialize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoInitialize(void* p0);

    [DllImport("mfc140u.dll", EntryPoint = "WinAppInitInstance", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WinAppInitInstance(CWinApp* p0);

    [DllImport("COMCTL32.dll", EntryPoint = "InitCommonControlsEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InitCommonControlsEx(tagINITCOMMONCONTROLSEX* p0);

    [DllImport("mfc140u.dll", EntryPoint = "StringMid", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* StringMid(ATL.CStringW* p0, ATL.CStringW* p1, int p2, int p3);

    [DllImport("mfc140u.dll", EntryPoint = "ReleaseBuffer", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ReleaseBuffer(ATL.CSimpleStringW* p0, int p1);

    [DllImport("mfc140u.dll", EntryPoint = "GetBuffer", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* GetBuffer(ATL.CSimpleStringW* p0, int p1);

    [DllImport("KERNEL32.dll", EntryPoint = "GetModuleFileNameW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetModuleFileNameW(HINSTANCE__* p0, ushort* p1, uint p2);

    [DllImport("mfc140u.dll", EntryPoint = "WinAppExDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WinAppExDestruct(CWinAppEx* p0);

    [DllImport("mfc140u.dll", EntryPoint = "WinAppExConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWinAppEx* WinAppExConstruct(CWinAppEx* p0, int p1);

    [DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "CreateMutexW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateMutexW(_SECURITY_ATTRIBUTES* p0, int p1, ushort* p2);

    [DllImport("mfc140u.dll", EntryPoint = "StringTokenize", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* StringTokenize(ATL.CStringW* p0, ushort** p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ServerInterfaceGetValue(CTKServerInterface* p0, int p1, tagVARIANT* p2);

    [DllImport("OLEAUT32.dll", EntryPoint = "VariantClear", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantClear(tagVARIANT* p0);

    [DllImport("OLEAUT32.dll", EntryPoint = "VariantInit", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void VariantInit(tagVARIANT* p0);

    [DllImport("OLEAUT32.dll", EntryPoint = "VariantCopy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

    [DllImport("ole32.dll", EntryPoint = "CoFileTimeNow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoFileTimeNow(_FILETIME* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ConstructStringA", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* ConstructString(ATL.CStringW* p0, sbyte* p1);

    [DllImport("OLEAUT32.dll", EntryPoint = "SysFreeString", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SysFreeString(ushort* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CallbackDestruct(CTKServerCallback* p0);

    [DllImport("OPCToolkit.dll", EntryPoint = "CallbackConstruct")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CTKServerCallback* CallbackConstruct(CTKServerCallback* p0);

    [DllImport("mfc140u.dll", EntryPoint = "TreeCtrlSetItem", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TreeCtrlSetItem(CTreeCtrl* p0, _TREEITEM* p1, uint p2, ushort* p3, int p4, int p5, uint p6, uint p7, int p8);

    [DllImport("USER32.dll", EntryPoint = "UpdateWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int UpdateWindow(HWND__* p0);

    [DllImport("mfc140u.dll", EntryPoint = "TreeCtrlGetItemText", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* TreeCtrlGetItemText(CTreeCtrl* p0, ATL.CStringW* p1, _TREEITEM* p2);

    [DllImport("mfc140u.dll", EntryPoint = "TreeCtrlDeleteItem", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TreeCtrlDeleteItem(CTreeCtrl* p0, _TREEITEM* p1);

    [DllImport("mfc140u.dll", EntryPoint = "TreeCtrlInsertItem", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _TREEITEM* TreeCtrlInsertItem(CTreeCtrl* p0, uint p1, ushort* p2, int p3, int p4, uint p5, uint p6, int p7, _TREEITEM* p8, _TREEITEM* p9);

    [DllImport("USER32.dll", EntryPoint = "KillTimer", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int KillTimer(HWND__* p0, uint p1);

    [DllImport("mfc140u.dll", EntryPoint = "WndShowWindow", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndShowWindow(CWnd* p0, int p1);

    [DllImport("mfc140u.dll", EntryPoint = "DialogOnDestroy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DialogOnDestroy(CDialog* p0);

    [DllImport("USER32.dll", EntryPoint = "DrawIcon", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DrawIcon(HDC__* p0, int p1, int p2, HICON__* p3);

    [DllImport("USER32.dll", EntryPoint = "GetClientRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetClientRect(HWND__* p0, tagRECT* p1);

    [DllImport("USER32.dll", EntryPoint = "GetSystemMetrics", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GetSystemMetrics(int p0);

    [DllImport("mfc140u.dll", EntryPoint = "PaintDCDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void PaintDCDestruct(CPaintDC* p0);

    [DllImport("mfc140u.dll", EntryPoint = "PaintDCConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CPaintDC* PaintDCConstruct(CPaintDC* p0, CWnd* p1);

    [DllImport("USER32.dll", EntryPoint = "IsIconic", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int IsIconic(HWND__* p0);

    [DllImport("mfc140u.dll", EntryPoint = "WndDefault", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndDefault(CWnd* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ImageListFromHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CImageList* ImageListFromHandle(_IMAGELIST* p0);

    [DllImport("COMCTL32.dll", EntryPoint = "ImageList_ReplaceIcon", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ImageList_ReplaceIcon(_IMAGELIST* p0, int p1, HICON__* p2);

    [DllImport("mfc140u.dll", EntryPoint = "ImageListCreate", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ImageListCreate(CImageList* p0, int p1, int p2, uint p3, int p4, int p5);

    [DllImport("USER32.dll", EntryPoint = "SendMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SendMessageW(HWND__* p0, uint p1, uint p2, int p3);

    [DllImport("USER32.dll", EntryPoint = "AppendMenuW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AppendMenuW(HMENU__* p0, uint p1, uint p2, ushort* p3);

    [DllImport("mfc140u.dll", EntryPoint = "LoadStringId", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int LoadStringId(ATL.CStringW* p0, uint p1);

    [DllImport("mfc140u.dll", EntryPoint = "MenuFromHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CMenu* MenuFromHandle(HMENU__* p0);

    [DllImport("USER32.dll", EntryPoint = "GetSystemMenu", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HMENU__* GetSystemMenu(HWND__* p0, int p1);

    [DllImport("mfc140u.dll", EntryPoint = "DDX_Control", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DDX_Control(CDataExchange* p0, int p1, CWnd* p2);

    [DllImport("USER32.dll", EntryPoint = "LoadIconW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HICON__* LoadIconW(HINSTANCE__* p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "AfxFindResourceHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* AfxFindResourceHandle(ushort* p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "ImageListConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CImageList* ImageListConstruct(CImageList* p0);

    [DllImport("mfc140u.dll", EntryPoint = "WndConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* WndConstruct(CWnd* p0);

    [DllImport("mfc140u.dll", EntryPoint = "WndDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WndDestruct(CWnd* p0);

    [DllImport("mfc140u.dll", EntryPoint = "WndDestroyWindow", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndDestroyWindow(CWnd* p0);

    [DllImport("USER32.dll", EntryPoint = "RegisterWindowMessageW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint RegisterWindowMessageW(ushort* p0);

    [DllImport("mfc140u.dll", EntryPoint = "StringTrim", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* StringTrim(ATL.CStringW* p0);

    [DllImport("mfc140u.dll", EntryPoint = "AppendStringA", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* AppendString(ATL.CStringW* p0, sbyte* p1);

    [DllImport("ucrtbase.dll", EntryPoint = "_ftime64_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _ftime64_s(__timeb64* p0);

    [DllImport("mfc140u.dll", EntryPoint = "FileFindClose", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FileFindClose(CFileFind* p0);

    [DllImport("mfc140u.dll", EntryPoint = "FileRemove", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FileRemove(ushort* p0, ATL.CAtlTransactionManager* p1);

    [DllImport("mfc140u.dll", EntryPoint = "FileFindGetFilePath", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* FileFindGetFilePath(CFileFind* p0, ATL.CStringW* p1);

    [DllImport("mfc140u.dll", EntryPoint = "FileGetStatus", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FileGetStatus(ushort* p0, CFileStatus* p1, ATL.CAtlTransactionManager* p2);

    [DllImport("mfc140u.dll", EntryPoint = "FileFindNextFile", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FileFindNextFile(CFileFind* p0);

    [DllImport("mfc140u.dll", EntryPoint = "FileFindFindFile", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FileFindFindFile(CFileFind* p0, ushort* p1, uint p2);

    [DllImport("mfc140u.dll", EntryPoint = "FileFindDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FileFindDestruct(CFileFind* p0);

    [DllImport("mfc140u.dll", EntryPoint = "FileFindConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CFileFind* FileFindConstruct(CFileFind* p0);

    [DllImport("mfc140u.dll", EntryPoint = "FileRename", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FileRename(ushort* p0, ushort* p1, ATL.CAtlTransactionManager* p2);

    [DllImport("ucrtbase.dll", EntryPoint = "_localtime64_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _localtime64_s(tm* p0, long* p1);

    [DllImport("ucrtbase.dll", EntryPoint = "_time64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long _time64(long* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ExceptionConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CException* ExceptionConstruct(CException* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ExceptionDelete", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ExceptionDelete(CException* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ExceptionReportError", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ExceptionReportError(CException* p0, uint p1, uint p2);

    [DllImport("mfc140u.dll", EntryPoint = "AfxGetThread", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWinThread* AfxGetThread();

    [DllImport("mfc140u.dll", EntryPoint = "StdioFileDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StdioFileDestruct(CStdioFile* p0);

    [DllImport("mfc140u.dll", EntryPoint = "StdioFileConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CStdioFile* StdioFileConstruct(CStdioFile* p0);

    [DllImport("mfc140u.dll", EntryPoint = "SingleLockLock", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SingleLockLock(CSingleLock* p0, uint p1);

    [DllImport("mfc140u.dll", EntryPoint = "SingleLockUnlock", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SingleLockUnlock(CSingleLock* p0);

    [DllImport("mfc140u.dll", EntryPoint = "SingleLockConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CSingleLock* SingleLockConstruct(CSingleLock* p0, CSyncObject* p1, int p2);

    [DllImport("mfc140u.dll", EntryPoint = "EventDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EventDestruct(CEvent* p0);

    [DllImport("mfc140u.dll", EntryPoint = "EventConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CEvent* EventConstruct(CEvent* p0, int p1, int p2, ushort* p3, _SECURITY_ATTRIBUTES* p4);

    [DllImport("mfc140u.dll", EntryPoint = "AssignStringCopy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* AssignString(ATL.CStringW* p0, ATL.CStringW* p1);

    [DllImport("mfc140u.dll", EntryPoint = "StringRight", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* StringRight(ATL.CStringW* p0, ATL.CStringW* p1, int p2);

    [DllImport("mfc140u.dll", EntryPoint = "StringMidToEnd", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* StringMid(ATL.CStringW* p0, ATL.CStringW* p1, int p2);

    [DllImport("mfc140u.dll", EntryPoint = "StringFind", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringFind(ATL.CStringW* p0, ushort* p1, int p2);

    [DllImport("mfc140u.dll", EntryPoint = "StringConcatenate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StringConcatenate(ATL.CSimpleStringW* p0, ushort* p1, int p2, ushort* p3, int p4);

    [DllImport("mfc140u.dll", EntryPoint = "StringGetManager", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.IAtlStringMgr* StringGetManager(ATL.CStringW* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ConstructStringMgr", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* ConstructString(ATL.CStringW* p0, ATL.IAtlStringMgr* p1);

    [DllImport("mfc140u.dll", EntryPoint = "AppendStringS", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CStringW* AppendString(ATL.CStringW* p0, ATL.CSimpleStringW* p1);

    [DllImport("mfc140u.dll", EntryPoint = "StringCompare", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringCompare(ATL.CStringW* p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "StringGetLength", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringGetLength(ATL.CSimpleStringW* p0);

    [DllImport("mfc140u.dll", EntryPoint = "AfxClassInit", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void AfxClassInit(CRuntimeClass* p0);

    [DllImport("mfc140u.dll", EntryPoint = "GetBaseRuntimeClass", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CRuntimeClass* GetBaseRuntimeClass();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TKItemQuery(CTKItem* p0);

    [DllImport("OLEAUT32.dll", EntryPoint = "SysAllocString", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* SysAllocString(ushort* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "ParseWideInt", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ParseWideInt(ushort* p0);

    [DllImport("OPCToolkit.dll", EntryPoint = "TKItemUpdate")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TKItemUpdate(CTKItem* p0);

    [DllImport("mfc140u.dll", EntryPoint = "DialogOnOK", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DialogOnOK(CDialog* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ButtonDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ButtonDestruct(CButton* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CAtlComModule* ComModuleConstruct(ATL.CAtlComModule* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ComModuleTerm(ATL.CAtlComModule* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ComModuleDestruct(ATL.CAtlComModule* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);

    [DllImport("mfc140u.dll", EntryPoint = "AfxThrowArchiveException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void AfxThrowArchiveException(int p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "ArchiveRead", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint ArchiveRead(CArchive* p0, void* p1, uint p2);

    [DllImport("mfc140u.dll", EntryPoint = "ArchiveWrite", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ArchiveWrite(CArchive* p0, void* p1, uint p2);

    [DllImport("mfc140u.dll", EntryPoint = "ArchiveReadCount", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint ArchiveReadCount(CArchive* p0);

    [DllImport("mfc140u.dll", EntryPoint = "ArchiveWriteCount", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ArchiveWriteCount(CArchive* p0, uint p1);

    [DllImport("mfc140u.dll", EntryPoint = "WndDefWindowProc", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndDefWindowProc(CWnd* p0, uint p1, uint p2, int p3);

    [DllImport("USER32.dll", EntryPoint = "GetMenuItemID", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetMenuItemID(HMENU__* p0, int p1);

    [DllImport("USER32.dll", EntryPoint = "TrackPopupMenu", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TrackPopupMenu(HMENU__* p0, uint p1, int p2, int p3, int p4, HWND__* p5, tagRECT* p6);

    [DllImport("USER32.dll", EntryPoint = "SetForegroundWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetForegroundWindow(HWND__* p0);

    [DllImport("USER32.dll", EntryPoint = "GetCursorPos", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetCursorPos(tagPOINT* p0);

    [DllImport("USER32.dll", EntryPoint = "SetMenuDefaultItem", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetMenuDefaultItem(HMENU__* p0, uint p1, uint p2);

    [DllImport("USER32.dll", EntryPoint = "GetSubMenu", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HMENU__* GetSubMenu(HMENU__* p0, int p1);

    [DllImport("mfc140u.dll", EntryPoint = "MenuAttach", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MenuAttach(CMenu* p0, HMENU__* p1);

    [DllImport("USER32.dll", EntryPoint = "LoadMenuW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HMENU__* LoadMenuW(HINSTANCE__* p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "MenuDestroyMenu", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MenuDestroyMenu(CMenu* p0);

    [DllImport("ucrtbase.dll", EntryPoint = "_errno", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int* _errno();

    [DllImport("ucrtbase.dll", EntryPoint = "_invalid_parameter_noinfo", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo();

    [DllImport("OLEAUT32.dll", EntryPoint = "SystemTimeToVariantTime", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SystemTimeToVariantTime(_SYSTEMTIME* p0, double* p1);

    [DllImport("OLEAUT32.dll", EntryPoint = "VariantTimeToSystemTime", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantTimeToSystemTime(double p0, _SYSTEMTIME* p1);

    [DllImport("SHELL32.dll", EntryPoint = "Shell_NotifyIconW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int Shell_NotifyIconW(uint p0, _NOTIFYICONDATAW* p1);

    [DllImport("mfc140u.dll", EntryPoint = "AfxRegisterWndClass", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* AfxRegisterWndClass(uint p0, HICON__* p1, HBRUSH__* p2, HICON__* p3);

    [DllImport("mfc140u.dll", EntryPoint = "WndCreateEx", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndCreateEx(CWnd* p0, uint p1, ushort* p2, ushort* p3, uint p4, int p5, int p6, int p7, int p8, HWND__* p9, HMENU__* p10, void* p11);

    [DllImport("mfc140u.dll", EntryPoint = "GetWndRuntimeClass", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CRuntimeClass* GetWndRuntimeClass();

    [DllImport("VCRUNTIME140.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_wait(uint p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_notify();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_unlock();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_lock();

    [DllImport("ucrtbase.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("ucrtbase.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("ucrtbase.dll", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Tear-down is handed straight to the dialog base; the about box pointer is reinterpreted as
    /// its CDialog.
    /// </summary>
    internal static unsafe void AboutDlgDestruct(CAboutDlg* p)
    {
        DialogDestruct((CDialog*)p);
    }

    internal static unsafe void AboutDlgDoDataExchange(CAboutDlg* p, CDataExchange* pDX)
    {
    }

    /// <summary>
    /// The template ID is turned into a resource-name pointer by keeping only its low 16 bits, so
    /// 102 becomes the pointer value 102; IDs above 65535 lose their upper bits.
    /// </summary>
    internal static unsafe int DialogCreate(CDialog* p, uint nIDTemplate, CWnd* pParentWnd)
    {
        return DialogCreate(p, (ushort*)(ushort)nIDTemplate, pParentWnd);
    }

    /// <summary>
    /// The window handle sits at +32 of a CWnd; passing 1 enables the window, and WndDisable below
    /// passes 0.
    /// </summary>
    internal static unsafe void WndEnable(CWnd* p)
    {
        EnableWindow((HWND__*)(*(int*)((nint)p + 32)), 1);
    }

    internal static unsafe void WndDisable(CWnd* p)
    {
        EnableWindow((HWND__*)(*(int*)((nint)p + 32)), 0);
    }

    internal static unsafe void ObjectDump(CObject* p, CDumpContext* dc)
    {
    }

    internal static unsafe void ObjectAssertValid(CObject* p)
    {
    }

    internal static unsafe void ObjectSerialize(CObject* p, CArchive* ar)
    {
    }

    /// <summary>
    /// Returns the character pointer of a wide string: capacity is at +20, and at 8 or more the
    /// first 4 bytes hold a heap pointer, otherwise the characters sit inline in the 16-byte buffer
    /// at +0.
    /// </summary>
    internal static unsafe ushort* WStringData(std.wstring* p)
    {
        ushort* r = (ushort*)p;
        if (8u <= (uint)(*(int*)((nint)p + 20)))
        {
            r = (ushort*)(*(int*)p);
        }
        return r;
    }

    /// <summary>
    /// Fixed upper bound on wide-string length; it ignores the string passed in.
    /// </summary>
    internal static unsafe uint WStringMaxSize(std.wstring* p)
    {
        return 2147483646u;
    }

    internal static unsafe void* AllocateAligned(uint _Bytes)
    {
        // 35 extra bytes is 31 of alignment slack plus 4 for the saved pointer, so any start
        // address leaves room for both.
        uint num = _Bytes + 35;
        uint num2;
        // If adding 35 wrapped round, for example 0xFFFFFFF0 + 35 giving 0x13, the request becomes
        // uint.MaxValue so the allocation fails instead of returning a block that is too small.
        if (num > _Bytes)
        {
            num2 = num;
        }
        else
        {
            num2 = uint.MaxValue;
        }
        num = num2;
        void* ptr = @new(num);
        if (ptr != null)
        {
            // Rounds ptr + 35 down to a multiple of 32: for ptr 0x1004 the sum is 0x1027 and the
            // result 0x1020, and the saved pointer goes to 0x101C, still inside the block.
            void* result = (void*)(((uint)ptr + 35u) & 4294967264u);
            *(int*)((nint)result - 4) = (int)ptr;
            return result;
        }
        // Reached only when @new returned null.
        _invalid_parameter_noinfo_noreturn();
        return null;
    }

    /// <summary>
    /// Allocates storage for _Count wide characters (2 bytes each); zero characters gives null
    /// without touching the allocator.
    /// </summary>
    internal static unsafe ushort* WCharAllocate(std.wchar_allocator* p, uint _Count)
    {
        uint num = _Count << 1;
        void* result;
        // Counts above 2147483647 would overflow the doubling, so the byte count is forced to
        // uint.MaxValue to make the allocation fail.
        if (2147483647u < _Count)
        {
            num = uint.MaxValue;
        }
        // Requests of 4096 bytes or more, such as 3000 characters (6000 bytes), take the aligned
        // path; smaller nonzero requests go straight to @new.
        if (num >= 4096u)
        {
            result = AllocateAligned(num);
        }
        else if (num != 0)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (ushort*)result;
    }

    /// <summary>
    /// Leaves an empty inline string: length 0 at +16, capacity 7 at +20 (eight inline slots, one
    /// for the terminator), and a zero first character.
    /// </summary>
    internal static unsafe void WStringTidyInit(std.wstring* p)
    {
        *(int*)((nint)p + 16) = 0;
        *(int*)((nint)p + 20) = 7;
        *(short*)p = 0;
    }

    internal static unsafe void WndDoDataExchange(CWnd* p, CDataExchange* pDX)
    {
    }

    internal static unsafe void FreeObject(void* p)
    {
        delete(p);
    }

    internal static unsafe void WStringBufferDestruct(std.wstring_val._Bxty* p)
    {
    }

    internal static unsafe void WStringPairDestruct(std.wstring_pair* p)
    {
    }

    /// <summary>
    /// The item name is the CString at +48 of the derived item; the returned pointer is its
    /// internal buffer, valid only while that string is unchanged.
    /// </summary>
    internal static unsafe ushort* DerivedItemGetName(CDerivedItem* p)
    {
        return GetString((ATL.CSimpleStringW*)((nint)p + 48));
    }

    internal static unsafe void DiscoveryThreadDestruct(DiscoveryThread* p)
    {
    }

    /// <summary>
    /// The holder begins with the impact object, so the same address is passed on for destruction.
    /// </summary>
    internal static unsafe void CapableImpactHolderDestruct(CapableImpactHolder* p)
    {
        CapableImpactDestruct((OPCCapableImpact*)p);
    }

    /// <summary>
    /// +4 is the end of the used elements and +8 the end of storage. When they differ there is
    /// room: WStringCopyConstruct is called and the end moves on by one 24-byte element. Otherwise
    /// WStringVectorGrowInsert is called with the same position and source.
    /// </summary>
    internal static unsafe void WStringVectorPushBack(std.wstring_vector* p, std.wstring* r)
    {
        uint num = (uint)(*(int*)((nint)p + 4));
        if (*(int*)((nint)p + 8) != (int)num)
        {
            WStringCopyConstruct(num, r);
            *(int*)((nint)p + 4) = *(int*)((nint)p + 4) + 24;
        }
        else
        {
            WStringVectorGrowInsert(p, num, r);
        }
    }

    /// <summary>
    /// Vector tear-down is delegated entirely to WStringVectorTidy.
    /// </summary>
    internal static unsafe void WStringVectorDestruct(std.wstring_vector* p)
    {
        WStringVectorTidy(p);
    }

    /// <summary>
    /// The buffer pointer at +0 is released with array delete.
    /// </summary>
    internal static unsafe void CharBufferDestruct(msclr.interop.details.char_buffer* p)
    {
        DeleteArray((void*)(*(int*)p));
    }

    /// <summary>
    /// Searches p for _Right starting at _Off and returns the index or uint.MaxValue, resolving
    /// each string's text (inline or heap) the same way WStringData does.
    /// </summary>
    internal static unsafe uint WStringFind(std.wstring* p, std.wstring* _Right, uint _Off)
    {
        ushort* text = (ushort*)_Right;
        if (8u <= (uint)(*(int*)((nint)_Right + 20)))
        {
            text = (ushort*)(*(int*)_Right);
        }
        ushort* text2 = (ushort*)p;
        if (8u <= (uint)(*(int*)((nint)p + 20)))
        {
            text2 = (ushort*)(*(int*)p);
        }
        // Both lengths come from +16 of the respective string, not from a terminator search, so
        // embedded zeros are matched like any other character.
        return FindWString(text2, (uint)(*(int*)((nint)p + 16)), _Off, text, (uint)(*(int*)((nint)_Right + 16)));
    }

    internal static unsafe void NodeListGuardDestruct(std.node_list_guard* p)
    {
        NodeListFreeHead((std.node_list_val*)p);
    }

    /// <summary>
    /// Only the node pointer is written into the result.
    /// </summary>
    internal static unsafe std.impact_list_insert_result* ImpactListInsertResultConstruct(std.impact_list_insert_result* p, std.impact_list_node* _Pnode, std.impact_list_val* _Plist)
    {
        *(int*)p = (int)_Pnode;
        return p;
    }

    /// <summary>
    /// Frees only the 44-byte head node at +0; any other nodes have to be released before this
    /// runs.
    /// </summary>
    internal static unsafe void NodeListFreeHead(std.node_list_val* p)
    {
        delete((void*)(*(int*)p), 44u);
    }

    internal static unsafe void ToolInputListDestruct(std.tool_input_list* p)
    {
        ToolInputListDestructBase(p);
    }

    /// <summary>
    /// Both fields are zeroed first; the head pointer is then replaced by what NodeListNewNode returns.
    /// </summary>
    internal static unsafe std.node_list_val* NodeListValConstruct(std.node_list_val* p)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        *(int*)p = (int)NodeListNewNode(p, 0, 0);
        return p;
    }

    internal static unsafe std.node_list_iterator* NodeListIteratorConstruct(std.node_list_iterator* p, std.node_list_node* _Pnode, std.node_list_data* _Plist)
    {
        *(int*)p = (int)_Pnode;
        return p;
    }

    /// <summary>
    /// Allocates _Count list nodes of 44 bytes each; zero gives null.
    /// </summary>
    internal static unsafe std.node_list_node* NodeListAllocate(std.node_list_allocator* p, uint _Count)
    {
        uint num = _Count * 44u;
        void* result;
        // 97612893 is the largest count whose product with 44 fits in a uint, so bigger counts are
        // forced to a failing request.
        if (97612893u < _Count)
        {
            num = uint.MaxValue;
        }
        if (num >= 4096u)
        {
            result = AllocateAligned(num);
        }
        else if (num != 0)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.node_list_node*)result;
    }

    /// <summary>
    /// Returns the first index at or after _Start_at where the needle occurs, or uint.MaxValue when
    /// it does not.
    /// </summary>
    internal static unsafe uint FindWString(ushort* _Haystack, uint _Hay_size, uint _Start_at, ushort* _Needle, uint _Needle_size)
    {
        if (_Needle_size <= _Hay_size)
        {
            // num is the last index where the needle can still fit; for a 5-character haystack and
            // 2-character needle it is 3.
            uint num = _Hay_size - _Needle_size;
            if (_Start_at <= num)
            {
                // An empty needle matches at the start position itself, provided that start is
                // within range.
                if (_Needle_size == 0)
                {
                    return _Start_at;
                }
                // end is one past the last possible start, so only positions 0 through num are
                // examined.
                ushort* end = (ushort*)((int)(num * 2u) + (nint)_Haystack + 2);
                ushort* start = (ushort*)((int)(_Start_at * 2u) + (nint)_Haystack);
                while (true)
                {
                    // Number of candidate positions still left, derived from the byte distance
                    // divided by 2.
                    uint remaining = (uint)(int)((nint)end - (nint)start >> 1);
                    ushort* match = start;
                    if (remaining == 0u)
                    {
                        break;
                    }
                    ushort first = *_Needle;
                    // Skips forward to the next position holding the needle's first character;
                    // running out of positions ends the search with uint.MaxValue.
                    while (*match != first)
                    {
                        match++;
                        remaining--;
                        if (remaining == 0u)
                        {
                            return uint.MaxValue;
                        }
                    }
                    if (match == null)
                    {
                        break;
                    }
                    // Trace for haystack "abcab", needle "ab", start 1: the scan skips 'b' and
                    // 'c', stops on 'a' at index 3, the full comparison matches, and 3 is
                    // returned.
                    if (CompareWChars(match, _Needle, _Needle_size) == 0)
                    {
                        return (uint)(int)((nint)match - (nint)_Haystack >> 1);
                    }
                    // A failed full comparison resumes one character after the candidate, so
                    // overlapping matches are still found.
                    start = match + 1;
                }
                return uint.MaxValue;
            }
        }
        // Returned when the needle is longer than the haystack or the start lies past the last
        // possible match position.
        return uint.MaxValue;
    }

    /// <summary>
    /// Frees a single 44-byte node with the size it was allocated with.
    /// </summary>
    internal static unsafe void NodeListDeallocate(std.node_list_allocator* _Al, std.node_list_node* _Ptr)
    {
        delete((void*)_Ptr, 44u);
    }

    /// <summary>
    /// Returns the new capacity for a vector that must hold at least _Newsize elements, growing the
    /// current capacity by half.
    /// </summary>
    internal static unsafe uint WStringVectorCalculateGrowth(std.wstring_vector* p, uint _Newsize)
    {
        // Capacity is the byte span from storage begin (+0) to storage end (+8) divided by the
        // 24-byte element size.
        uint num = (uint)((*(int*)((nint)p + 8) - *(int*)p) / 24);
        uint num2 = num >> 1;
        // 178956970 is the largest element count whose 24-byte total fits in a uint; if adding
        // half would exceed it, the requested size is returned unchanged.
        if (num > 178956970u - num2)
        {
            return _Newsize;
        }
        // Capacity 10 grows to 15; if 16 were requested, 16 would be used instead because it
        // exceeds the 1.5x value.
        uint num3 = num2 + num;
        uint result;
        if (num3 >= _Newsize)
        {
            result = num3;
        }
        else
        {
            result = _Newsize;
        }
        return result;
    }

    /// <summary>
    /// Allocates _Count 24-byte wide strings, with the same overflow guard, aligned path and zero
    /// case as the other allocators.
    /// </summary>
    internal static unsafe std.wstring* WStringVectorAllocate(std.wstring_vector_allocator* p, uint _Count)
    {
        uint num = _Count * 24u;
        void* result;
        if (178956970u < _Count)
        {
            num = uint.MaxValue;
        }
        if (num >= 4096u)
        {
            result = AllocateAligned(num);
        }
        else if (num != 0)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.wstring*)result;
    }

    /// <summary>
    /// Compares _Count characters and returns 0 when all match, otherwise -1 or 1 from the first
    /// difference.
    /// </summary>
    internal static unsafe int CompareWChars(ushort* _First1, ushort* _First2, uint _Count)
    {
        ushort* ptr = _First1;
        ushort* ptr2 = _First2;
        uint num = _Count;
        while (num > 0u)
        {
            if (*ptr != *ptr2)
            {
                int num2 = -1;
                // The comparison is unsigned, so 'a' against 'b' gives -1 and 0xFFFF against 'a'
                // gives 1.
                if ((uint)(*ptr) >= (uint)(*ptr2))
                {
                    num2 = -num2;
                }
                return num2;
            }
            ptr++;
            ptr2++;
            num--;
        }
        return 0;
    }

    /// <summary>
    /// Sets the length at +16 and writes a terminating zero at that index, in the inline buffer or
    /// the heap buffer depending on capacity.
    /// </summary>
    internal static unsafe void NarrowStringEos(std.narrow_string* p, uint _Newsize)
    {
        *(int*)((nint)p + 16) = (int)_Newsize;
        sbyte* ptr = (sbyte*)p;
        // Narrow strings keep 16 bytes inline, so the heap pointer is used from capacity 16 upward
        // (wide strings switch at 8).
        if (16u <= (uint)(*(int*)((nint)p + 20)))
        {
            ptr = (sbyte*)(*(int*)p);
        }
        *(sbyte*)((nint)ptr + (int)_Newsize) = 0;
    }

    internal static unsafe uint NarrowStringMaxSize(std.narrow_string* p)
    {
        return 2147483647u;
    }

    internal static unsafe void NarrowStringBufferDestruct(std.narrow_string_val._Bxty* p)
    {
    }

    internal static unsafe void NarrowStringPairDestruct(std.narrow_string_pair* p)
    {
    }

    /// <summary>
    /// The exit dialog reports the plain dialog class as its base.
    /// </summary>
    internal static unsafe CRuntimeClass* ExitDlgGetBaseClass()
    {
        return GetDialogRuntimeClass();
    }

    internal static unsafe void ExitDlgDoDataExchange(ExitDlg* p, CDataExchange* pDX)
    {
    }

    internal static unsafe AFX_MSGMAP* ExitDlgGetMessageMap(ExitDlg* p)
    {
        return ExitDlgGetThisMessageMap();
    }

    /// <summary>
    /// Both list wrappers start with a CPtrList, so the same pointer is passed to the list
    /// destructor.
    /// </summary>
    internal static unsafe void ItemPtrListDestruct(ItemPtrList* p)
    {
        PtrListDestruct((CPtrList*)p);
    }

    internal static unsafe void StringPtrListDestruct(StringPtrList* p)
    {
        PtrListDestruct((CPtrList*)p);
    }

    /// <summary>
    /// The browser always reports a hierarchical namespace.
    /// </summary>
    internal static unsafe tagOPCNAMESPACETYPE HierBrowserQueryOrganization(CHierBrowser* p)
    {
        return tagOPCNAMESPACETYPE.OPC_NS_HIERARCHIAL;
    }

    /// <summary>
    /// Recomputes the browse position at +12 from the current node at +8 and the item tree whose
    /// pointer is at +4.
    /// </summary>
    internal static unsafe void HierBrowserRefreshPosition(CHierBrowser* p)
    {
        // A current node of 0 means the top of the tree, so the root is used; otherwise the first
        // child of the current node is taken through ItemTreeGetChild, which returns null for a
        // node the tree does not own.
        uint num = (uint)(*(int*)((nint)p + 8));
        if (num == 0)
        {
            *(int*)((nint)p + 12) = (int)ItemTreeGetRoot((CItemTree*)(*(int*)((nint)p + 4)));
        }
        else
        {
            *(int*)((nint)p + 12) = (int)ItemTreeGetChild((CItemTree*)(*(int*)((nint)p + 4)), (CItemNode*)num);
        }
        // HierBrowserFillFlatList runs after the position is reset, and only when the value at +16 is 3.
        if (*(int*)((nint)p + 16) == 3)
        {
            HierBrowserFillFlatList(p);
        }
    }

    /// <summary>
    /// Frees each heap CString held in the list at +544 and then empties the list itself.
    /// </summary>
    internal static unsafe void HierBrowserClearList(CHierBrowser* p)
    {
        // +548 is the head-node pointer inside the list at +544; an empty list skips straight to
        // RemoveAll.
        __POSITION* position = (__POSITION*)(*(int*)((nint)p + 548));
        if (position != null)
        {
            do
            {
                CPtrList.CNode* node = (CPtrList.CNode*)position;
                if (position == null)
                {
                    AfxThrowInvalidArgException();
                    break;
                }
                // The next link is read from +0 of the node before its string is released.
                position = (__POSITION*)(*(int*)position);
                // The data pointer at +8 of each node is a 4-byte CStringW allocated on its own;
                // it is destroyed and then freed with size 4.
                ATL.CStringW* text = (ATL.CStringW*)(*(int*)((nint)node + 8));
                if (text != null)
                {
                    DestructString(text);
                    delete((void*)text, 4u);
                }
            }
            while (position != null);
        }
        // Node storage is released only after every string has been freed, since the strings are
        // reached through the nodes.
        PtrListRemoveAll((CPtrList*)((nint)p + 544));
    }

    /// <summary>
    /// Registers AtExitBrowser in the module exit list through _atexit_m.
    /// </summary>
    internal static unsafe void RegisterAtExitBrowser()
    {
        _atexit_m((delegate*<void>)(&AtExitBrowser));
    }

    internal static unsafe void ImpactListDestruct(ImpactList* p)
    {
    }

    /// <summary>
    /// Tear-down frees only the head node through ImpactListFreeHead.
    /// </summary>
    internal static unsafe void ImpactListDestructBase(std.impact_list* p)
    {
        ImpactListFreeHead((std.impact_list_base*)p);
    }

    /// <summary>
    /// Frees the 280-byte head node at +0; the stored values in other nodes are not visited here.
    /// </summary>
    internal static unsafe void ImpactListFreeHead(std.impact_list_base* p)
    {
        delete((void*)(*(int*)p), 280u);
    }

    /// <summary>
    /// The stored value starts at +8 of the 280-byte node and is passed to CapableImpactDestruct
    /// before the node is freed with the size it was allocated with.
    /// </summary>
    internal static unsafe void ImpactListFreeNode(std.impact_list* p, std.impact_list_node* _Pnode)
    {
        CapableImpactDestruct((OPCCapableImpact*)((nint)_Pnode + 8));
        delete((void*)_Pnode, 280u);
    }

    /// <summary>
    /// Allocates _Count 280-byte impact nodes; 15339168 is the largest count whose byte total fits
    /// in a uint.
    /// </summary>
    internal static unsafe std.impact_list_node* ImpactListAllocate(std.impact_node_allocator* p, uint _Count)
    {
        uint num = _Count * 280u;
        void* result;
        if (15339168u < _Count)
        {
            num = uint.MaxValue;
        }
        if (num >= 4096u)
        {
            result = AllocateAligned(num);
        }
        else if (num != 0)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.impact_list_node*)result;
    }

    /// <summary>
    /// Copy-constructs the impact p into the storage at _Ptr.
    /// </summary>
    internal static unsafe void ImpactNodeConstruct(std.impact_node_allocator* __unnamed000, OPCCapableImpact* _Ptr, OPCCapableImpact* p)
    {
        CapableImpactConstruct(_Ptr, p);
    }

    /// <summary>
    /// Enters the critical section embedded at +8 and reports 1 once the call returns.
    /// </summary>
    internal static unsafe int CriticalSectionLock(CCriticalSection* p, uint dwTimeout)
    {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((nint)p + 8));
        return 1;
    }

    /// <summary>
    /// Always reports 1.
    /// </summary>
    internal static unsafe int SyncObjectUnlockCount(CSyncObject* p, int A_0, int* A_1)
    {
        return 1;
    }

    /// <summary>
    /// Leaves the critical section at +8 and reports 1.
    /// </summary>
    internal static unsafe int CriticalSectionUnlock(CCriticalSection* p)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((nint)p + 8));
        return 1;
    }

    /// <summary>
    /// Returns 0 on success, otherwise an HRESULT built from GetLastError.
    /// </summary>
    internal static unsafe int CriticalSectionInit(CCriticalSection* p)
    {
        if (InitializeCriticalSectionAndSpinCount((_RTL_CRITICAL_SECTION*)((nint)p + 8), 0u) == 0)
        {
            uint num = GetLastError();
            uint num2;
            // Values that are already zero or negative as int pass through; positive Win32 codes
            // become 0x8007xxxx, so error 8 gives 0x80070008.
            if ((int)num <= 0)
            {
                num2 = num;
            }
            else
            {
                num2 = (num & 65535u | 2147942400u);
            }
            return (int)num2;
        }
        return 0;
    }

    /// <summary>
    /// Raises an MFC exception for a failed HRESULT: 0x8007000E (out of memory) goes to
    /// AfxThrowMemoryException.
    /// </summary>
    internal static void ThrowHResult(int hr)
    {
        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }
        // Every other value, and the out-of-memory case should the first call return, goes to
        // AfxThrowOleException with the original code.
        AfxThrowOleException(hr);
    }

    internal static unsafe AFX_MSGMAP* AppGetMessageMap(CImpactOPCServerApp* p)
    {
        return AppGetThisMessageMap();
    }

    internal static unsafe void WinAppExPreLoadState(CWinAppEx* p)
    {
    }

    internal static unsafe void WinAppExPreSaveState(CWinAppEx* p)
    {
    }

    internal static unsafe void WinAppExLoadCustomState(CWinAppEx* p)
    {
    }

    internal static unsafe void WinAppExSaveCustomState(CWinAppEx* p)
    {
    }

    internal static unsafe int WinAppExOnWindowQuery(CWinAppEx* p, CWnd* A_0)
    {
        return 0;
    }

    /// <summary>
    /// Fixed value 5000; the application object is not consulted.
    /// </summary>
    internal static unsafe uint WinAppGetRestartTimeout(CWinApp* p)
    {
        return 5000u;
    }

    internal static unsafe void* WinAppGetRecoveryData(CWinApp* p)
    {
        return null;
    }

    internal static unsafe uint WinAppGetAutosaveInterval(CWinApp* p)
    {
        return 0u;
    }

    /// <summary>
    /// The six accessors below each mask one bit of the flag word at +172 and return the masked
    /// value itself, so this one gives 32 rather than 1 when the bit is set.
    /// </summary>
    internal static unsafe int WinAppRestartFlag32(CWinApp* p)
    {
        return *(int*)((nint)p + 172) & 32;
    }

    internal static unsafe int WinAppRestartFlag16(CWinApp* p)
    {
        return *(int*)((nint)p + 172) & 16;
    }

    internal static unsafe int WinAppRestartFlag8(CWinApp* p)
    {
        return *(int*)((nint)p + 172) & 8;
    }

    internal static unsafe int WinAppRestartFlag4(CWinApp* p)
    {
        return *(int*)((nint)p + 172) & 4;
    }

    internal static unsafe int WinAppRestartFlag2(CWinApp* p)
    {
        return *(int*)((nint)p + 172) & 2;
    }

    internal static unsafe int WinAppRestartFlag1(CWinApp* p)
    {
        return *(int*)((nint)p + 172) & 1;
    }

    /// <summary>
    /// Writes a wide string value to the key handle held at +0 and returns the RegSetValueExW
    /// result.
    /// </summary>
    internal static unsafe int RegKeySetStringValue(ATL.CRegKey* p, ushort* pszValueName, ushort* pszValue, uint dwType)
    {
        if (pszValue == null)
        {
            // 13 is the Win32 ERROR_INVALID_DATA code, returned for a null value without touching
            // the registry.
            return 13;
        }
        ushort* ptr = pszValue;
        if (*ptr != 0)
        {
            do
            {
                ptr++;
            }
            while (*ptr != 0);
        }
        // The byte size counts the terminator: "abc" is 3 characters, so 3 * 2 + 2 = 8 bytes.
        return RegSetValueExW((HKEY__*)(*(int*)p), pszValueName, 0u, dwType, (byte*)pszValue, (uint)(int)(((nint)ptr - (nint)pszValue >> 1) * 2 + 2));
    }

    /// <summary>
    /// Closes the key only when a handle is held, then zeroes the handle and the field at +4, so a
    /// second call does no registry work.
    /// </summary>
    internal static unsafe void RegKeyClose(ATL.CRegKey* p)
    {
        uint num = (uint)(*(int*)p);
        if (num != 0)
        {
            RegCloseKey((HKEY__*)num);
            *(int*)p = 0;
        }
        *(int*)((nint)p + 4) = 0;
    }

    /// <summary>
    /// Looks the item ID up in the item tree at +292 of the object referenced at +28; on success
    /// the item's data type at +20 and the 4-byte value at +32 are copied into the validation info
    /// at +0 and +2.
    /// </summary>
    internal static unsafe int CallbackValidateTag(ImpactOPCServerCallback* p, ushort* pszAccessPath, ushort* pszItemID, ushort vtRequestedDataType, _VALIDATION_INFO* pvi)
    {
        int num = 0;
        CDerivedItem* ptr = ItemTreeFindItem((CItemTree*)(*(int*)((nint)p + 28) + 292), pszItemID);
        if (ptr != null)
        {
            *(ushort*)pvi = *(ushort*)((nint)ptr + 20);
            *(int*)((nint)pvi + 2) = *(int*)((nint)ptr + 32);
        }
        else
        {
            // 0xC0040007 is returned when no item matches the ID.
            num = -1073479673;
        }
        return num;
    }

    internal static unsafe void CallbackActivateItems(ImpactOPCServerCallback* p, CTKItem** apItems, uint dwNumItems, uint dwGroupUpdateRate)
    {
    }

    /// <summary>
    /// Only OPC_S_OK from CallbackReadItem maps to 0; any other code becomes 1.
    /// </summary>
    internal static unsafe int CallbackUpdateItem(ImpactOPCServerCallback* p, CTKItem* pItem)
    {
        int result;
        if (ImpactErrorCode.OPC_S_OK != CallbackReadItem(p, pItem))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Allocates the 572-byte browser and hands HierBrowserConstruct the namespace at +292 of the
    /// object referenced at +28. If HierBrowserConstruct throws, flag stays false and the finally
    /// block releases the 572 bytes. A null allocation returns null.
    /// </summary>
    internal static unsafe CTKBrowser* CallbackCreateBrowser(ImpactOPCServerCallback* p)
    {
        CHierBrowser* ptr = (CHierBrowser*)@new(572u);
        bool flag = false;
        CHierBrowser* ptr2;
        try
        {
            if (ptr != null)
            {
                OPCNamespace* ptr3 = (OPCNamespace*)(*(int*)((nint)p + 28) + 292);
                ptr2 = HierBrowserConstruct(ptr, (CItemTree*)ptr3);
            }
            else
            {
                ptr2 = null;
            }
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)ptr, 572u);
            }
        }
        return (CTKBrowser*)ptr2;
    }

    /// <summary>
    /// Every login is refused with 0x80070005, the Win32 access-denied HRESULT.
    /// </summary>
    internal static unsafe int CallbackLogin(ImpactOPCServerCallback* p, ushort* pszUserName, ushort* pszPassword, uint* pdwUserSID)
    {
        return -2147024891;
    }

    /// <summary>
    /// Grants every request by returning 0 without writing *pdwAccessGranted.
    /// </summary>
    internal static unsafe int CallbackCheckAccess(ImpactOPCServerCallback* p, uint dwUserSID, ushort* pszItemID, uint* pdwAccessGranted)
    {
        return 0;
    }

    /// <summary>
    /// Forwards the message to the logger returned by LoggerInstance.
    /// </summary>
    internal static unsafe void CallbackLogMessage(ImpactOPCServerCallback* p, ushort* pszMessage)
    {
        LoggerWrite(LoggerInstance(), pszMessage);
    }

    internal static unsafe void CallbackDeactivateItems(ImpactOPCServerCallback* p, CTKItem** apItems, uint dwNumItems)
    {
    }

    /// <summary>
    /// The 4-byte value at +0 is a GCHandle; its target is cast to VisionDevice, so a handle to
    /// some other type throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static VisionDevice VisionDeviceRootGet(VisionDeviceRoot* p)
    {
        IntPtr value = new IntPtr(*(int*)p);
        GCHandle handle = (GCHandle)value;
        return (VisionDevice)handle.Target;
    }

    /// <summary>
    /// Appends the text of _Right, inline or heap, using its length at +16.
    /// </summary>
    internal static unsafe std.wstring* WStringAppend(std.wstring* p, std.wstring* _Right)
    {
        ushort* text = (ushort*)_Right;
        if (8u <= (uint)(*(int*)((nint)_Right + 20)))
        {
            text = (ushort*)(*(int*)_Right);
        }
        return WStringAppendChars(p, text, (uint)(*(int*)((nint)_Right + 16)));
    }

    /// <summary>
    /// The _variant_t is cleared in place through VariantClear.
    /// </summary>
    internal static unsafe void VariantDestruct(_variant_t* p)
    {
        VariantClear((tagVARIANT*)p);
    }

    /// <summary>
    /// Binds control 1004 to the member at +192 and control 1013 to the member at +328;
    /// DlgOnTreeClick uses the window handle at +224, which is +32 of the member at +192.
    /// </summary>
    internal static unsafe void DlgDoDataExchange(ImpactOPCServerDlg* p, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1004, (CWnd*)((nint)p + 192));
        DDX_Control(pDX, 1013, (CWnd*)((nint)p + 328));
    }

    internal static unsafe AFX_MSGMAP* DlgGetMessageMap(ImpactOPCServerDlg* p)
    {
        return DlgGetThisMessageMap();
    }

    /// <summary>
    /// The icon handle kept at +168 is returned as the drag icon.
    /// </summary>
    internal static unsafe HICON__* DlgOnQueryDragIcon(ImpactOPCServerDlg* p)
    {
        return (HICON__*)(*(int*)((nint)p + 168));
    }

    /// <summary>
    /// Shows the window with SW_RESTORE (9), clears the flag at +176 and runs
    /// DlgUpdateTrayDefaultItem. It then shows with SW_SHOW (5), or with SW_HIDE (0) if
    /// DlgUpdateTrayDefaultItem has set the flag again.
    /// </summary>
    internal static unsafe void DlgRestoreWindow(ImpactOPCServerDlg* p)
    {
        WndShowWindow((CWnd*)p, 9);
        *(sbyte*)((nint)p + 176) = 0;
        DlgUpdateTrayDefaultItem(p);
        int nResult;
        if (*(byte*)((nint)p + 176) == 0)
        {
            nResult = 5;
        }
        else
        {
            nResult = 0;
        }
        WndShowWindow((CWnd*)p, nResult);
    }

    /// <summary>
    /// The flag at +176 is cleared and DlgUpdateTrayDefaultItem runs before the timer at +172 is killed
    /// and the window destroyed. A timer ID of 0 means none is running.
    /// </summary>
    internal static unsafe int DlgDestroyWindow(ImpactOPCServerDlg* p)
    {
        *(sbyte*)((nint)p + 176) = 0;
        DlgUpdateTrayDefaultItem(p);
        uint num = (uint)(*(int*)((nint)p + 172));
        if (num > 0)
        {
            KillTimer((HWND__*)(*(int*)((nint)p + 32)), num);
        }
        return WndDestroyWindow((CWnd*)p);
    }

    /// <summary>
    /// Lets default processing run and, while the flag at +176 is set, strips bit 0x40
    /// (SWP_SHOWWINDOW) from the flags at +24 of WINDOWPOS so the window is not shown.
    /// </summary>
    internal static unsafe void DlgOnWindowPosChanging(ImpactOPCServerDlg* p, tagWINDOWPOS* lpwndpos)
    {
        WndDefault((CWnd*)p);
        if (*(byte*)((nint)p + 176) != 0)
        {
            *(int*)((nint)lpwndpos + 24) = *(int*)((nint)lpwndpos + 24) & -65;
        }
        WndDefault((CWnd*)p);
    }

    /// <summary>
    /// 61472 is 0xF020, the SC_MINIMIZE system command, passed to DlgOnSysCommand.
    /// </summary>
    internal static unsafe void DlgOnClose(ImpactOPCServerDlg* p)
    {
        DlgOnSysCommand(p, 61472u, 0);
    }

    /// <summary>
    /// Makes the clicked item the current selection of the tree whose handle is at +224.
    /// </summary>
    internal static unsafe void DlgOnTreeClick(ImpactOPCServerDlg* p, tagNMHDR* pNMHDR, int* pResult)
    {
        // 4363 is TVM_SELECTITEM and 9 is TVGN_CARET; +60 of the notification is itemNew.hItem of
        // the NMTREEVIEW.
        SendMessageW((HWND__*)(*(int*)((nint)p + 224)), 4363u, 9u, *(int*)((nint)pNMHDR + 60));
        *pResult = 0;
    }

    /// <summary>
    /// Rebuilds through DlgRebuildTree, then repaints the tree window at +224 at once; returns 0 to the
    /// sender.
    /// </summary>
    internal static unsafe int DlgOnRefreshTree(ImpactOPCServerDlg* p, uint wParam, int lParam)
    {
        DlgRebuildTree(p);
        UpdateWindow((HWND__*)(*(int*)((nint)p + 224)));
        return 0;
    }

    /// <summary>
    /// Both handlers answer their messages with 0 and do nothing else.
    /// </summary>
    internal static unsafe int DlgIgnoreMessage1(ImpactOPCServerDlg* p, uint wParam, int lParam)
    {
        return 0;
    }

    internal static unsafe int DlgIgnoreMessage2(ImpactOPCServerDlg* p, uint wParam, int lParam)
    {
        return 0;
    }

    internal static unsafe void RegisterAtExitDialog()
    {
        _atexit_m((delegate*<void>)(&AtExitDialog));
    }

    /// <summary>
    /// Replaces the owned logger. An old logger that differs from _Ptr is passed to LoggerDestruct and its 64
    /// bytes freed. Resetting to the same pointer keeps it alive.
    /// </summary>
    internal static unsafe void LoggerPtrReset(std.logger_ptr* p, ImpactOPCServerLogger* _Ptr)
    {
        ImpactOPCServerLogger* ptr = (ImpactOPCServerLogger*)(*(int*)p);
        if (_Ptr != ptr)
        {
            if (ptr != null)
            {
                LoggerDestruct(ptr);
                delete((void*)ptr, 64u);
            }
        }
        *(int*)p = (int)_Ptr;
    }

    internal static unsafe void ObjectDestructBase(CObject* p)
    {
    }

    internal static unsafe void ExceptionDestructBase(CException* p)
    {
    }

    /// <summary>
    /// Destroying the lock wrapper unlocks it through SingleLockUnlock.
    /// </summary>
    internal static unsafe void SingleLockDestruct(CSingleLock* p)
    {
        SingleLockUnlock(p);
    }

    /// <summary>
    /// Copies every field of A_0 into p and returns p.
    /// </summary>
    internal static unsafe CItemNode* ItemNodeAssign(CItemNode* p, CItemNode* A_0)
    {
        *(int*)((nint)p + 4) = *(int*)((nint)A_0 + 4);
        // The name at +28 goes through the string assignment call rather than a raw 4-byte copy,
        // so both nodes end up with their own string objects.
        AssignString((ATL.CStringW*)((nint)p + 28), (ATL.CStringW*)((nint)A_0 + 28));
        *(int*)((nint)p + 8) = *(int*)((nint)A_0 + 8);
        *(int*)((nint)p + 12) = *(int*)((nint)A_0 + 12);
        *(int*)((nint)p + 16) = *(int*)((nint)A_0 + 16);
        *(int*)((nint)p + 20) = *(int*)((nint)A_0 + 20);
        *(int*)((nint)p + 24) = *(int*)((nint)A_0 + 24);
        return p;
    }

    internal static unsafe CRuntimeClass* ItemNodeGetBaseClass()
    {
        return GetBaseRuntimeClass();
    }

    /// <summary>
    /// A hParent of -65536 puts the new node at the top level; a hInsertAfter of -65535 asks for
    /// the default position. Both handles must pass ItemTreeIsValidHandle first. A name already
    /// used among the intended peers makes the call return null without inserting.
    /// </summary>
    internal static unsafe CItemNode* ItemTreeInsertNode(CItemTree* p, ushort* pszName, CDerivedItem* pItem, CItemNode* hParent, CItemNode* hInsertAfter)
    {
        // Both handles must be valid for this tree; otherwise null comes back and nothing is
        // inserted.
        if (ItemTreeIsValidHandle(p, hParent) != 0 && ItemTreeIsValidHandle(p, hInsertAfter) != 0)
        {
            CItemNode* ptr;
            CItemNode* ptr2;
            // Top-level insertion: peers are the root row that starts at +4 of the tree.
            if ((nint)hParent == -65536)
            {
                if (ItemTreeFindPeer(p, pszName, (CItemNode*)(*(int*)((nint)p + 4))) != null)
                {
                    return null;
                }
                if ((nint)hInsertAfter == -65535)
                {
                    // Walks the next links at +12 to the last top-level node: with roots A then B,
                    // the new node goes after B; an empty tree passes null.
                    int num = *(int*)((nint)p + 4);
                    if (num == 0)
                    {
                        ptr2 = null;
                    }
                    else
                    {
                        ptr2 = (CItemNode*)num;
                        uint num2 = (uint)(*(int*)((nint)ptr2 + 12));
                        while (num2 != 0)
                        {
                            ptr2 = (CItemNode*)num2;
                            num2 = (uint)(*(int*)((nint)ptr2 + 12));
                        }
                    }
                }
                else
                {
                    ptr2 = hInsertAfter;
                }
                ptr = ItemTreeInsertRootNode(p, pItem, pszName, ptr2);
            }
            else
            {
                // For a child the peers are the parent's children, found through the first-child
                // pointer at +20.
                if (ItemTreeFindPeer(p, pszName, (CItemNode*)(*(int*)((nint)hParent + 20))) != null)
                {
                    return null;
                }
                if ((nint)hInsertAfter == -65535)
                {
                    // The default position under a parent uses the node pointer held at +24 of the
                    // parent.
                    ptr2 = (CItemNode*)(*(int*)((nint)hParent + 24));
                }
                else
                {
                    ptr2 = hInsertAfter;
                }
                ptr = ItemTreeInsertChildNode(p, pItem, pszName, hParent, ptr2);
            }
            return ptr;
        }
        // Reached when either handle fails ItemTreeIsValidHandle.
        return null;
    }

    /// <summary>
    /// Returns the first top-level node at +4 without an ownership check; null means an empty tree.
    /// </summary>
    internal static unsafe CItemNode* ItemTreeGetRoot(CItemTree* p)
    {
        return (CItemNode*)(*(int*)((nint)p + 4));
    }

    /// <summary>
    /// Node links: +8 parent, +12 next sibling, +20 first child, +4 item. Each accessor returns
    /// null when ItemTreeOwnsNode rejects the handle.
    /// </summary>
    internal static unsafe CItemNode* ItemTreeGetNextSibling(CItemTree* p, CItemNode* hCurrentNode)
    {
        if (ItemTreeOwnsNode(p, hCurrentNode) != 0)
        {
            return (CItemNode*)(*(int*)((nint)hCurrentNode + 12));
        }
        return null;
    }

    internal static unsafe CItemNode* ItemTreeGetChild(CItemTree* p, CItemNode* hCurrentNode)
    {
        if (ItemTreeOwnsNode(p, hCurrentNode) != 0)
        {
            return (CItemNode*)(*(int*)((nint)hCurrentNode + 20));
        }
        return null;
    }

    internal static unsafe CItemNode* ItemTreeGetParent(CItemTree* p, CItemNode* hCurrentNode)
    {
        if (ItemTreeOwnsNode(p, hCurrentNode) != 0)
        {
            return (CItemNode*)(*(int*)((nint)hCurrentNode + 8));
        }
        return null;
    }

    internal static unsafe CDerivedItem* ItemTreeGetItem(CItemTree* p, CItemNode* hCurrentNode)
    {
        if (ItemTreeOwnsNode(p, hCurrentNode) != 0)
        {
            return (CDerivedItem*)(*(int*)((nint)hCurrentNode + 4));
        }
        return null;
    }

    /// <summary>
    /// Resolves the fully qualified name through ItemTreeFindNode. Returns null when no node
    /// matches; otherwise returns the item pointer at +4 of the node.
    /// </summary>
    internal static unsafe CDerivedItem* ItemTreeFindItem(CItemTree* p, ushort* pszFQNodeName)
    {
        CItemNode* ptr = ItemTreeFindNode(p, pszFQNodeName);
        if (ptr == null)
        {
            return null;
        }
        return (CDerivedItem*)(*(int*)((nint)ptr + 4));
    }

    /// <summary>
    /// Looks for an exact, case-sensitive name match. It first goes forward from hnPeerNode along
    /// the next links (+12), then backward from its previous sibling along +16, so each node in the
    /// row is checked once. A peer rejected by ItemTreeOwnsNode gives null.
    /// </summary>
    internal static unsafe CItemNode* ItemTreeFindPeer(CItemTree* p, ushort* pszNodeName, CItemNode* hnPeerNode)
    {
        if (ItemTreeOwnsNode(p, hnPeerNode) == 0)
        {
            return null;
        }
        CItemNode* ptr = hnPeerNode;
        while (ptr != null)
        {
            if (StringCompare((ATL.CStringW*)((nint)ptr + 28), pszNodeName) == 0)
            {
                return ptr;
            }
            ptr = (CItemNode*)(*(int*)((nint)ptr + 12));
        }
        ptr = (CItemNode*)(*(int*)((nint)hnPeerNode + 16));
        while (ptr != null)
        {
            if (StringCompare((ATL.CStringW*)((nint)ptr + 28), pszNodeName) == 0)
            {
                return ptr;
            }
            ptr = (CItemNode*)(*(int*)((nint)ptr + 16));
        }
        return null;
    }

    /// <summary>
    /// The tool-input list at +204 of the impact is replaced by assignment from the given list.
    /// </summary>
    internal static unsafe void CapableImpactSetToolInputs(OPCCapableImpact* p, std.tool_input_list* opcToolInputList)
    {
        ToolInputListAssign((std.tool_input_list*)((nint)p + 204), opcToolInputList);
    }

    /// <summary>
    /// Same as VisionDeviceRootGet: the target of the GCHandle at +0, cast to VisionDevice.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static VisionDevice VisionDeviceRootTarget(VisionDeviceRoot* p)
    {
        IntPtr value = new IntPtr(*(int*)p);
        GCHandle handle = (GCHandle)value;
        return (VisionDevice)handle.Target;
    }

    /// <summary>
    /// Retargets the existing handle instead of allocating a new one, so the handle value at +0
    /// stays the same.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static VisionDeviceRoot* VisionDeviceRootAssign(VisionDeviceRoot* p, VisionDevice t)
    {
        IntPtr value = new IntPtr(*(int*)p);
        GCHandle handle = (GCHandle)value;
        handle.Target = (object)t;
        return p;
    }

    /// <summary>
    /// Releases the GCHandle and zeroes the slot at +0.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void VisionDeviceRootFree(VisionDeviceRoot* p)
    {
        IntPtr value = new IntPtr(*(int*)p);
        GCHandle handle = (GCHandle)value;
        handle.Free();
        *(int*)p = 0;
    }

    /// <summary>
    /// Copy construction allocates a new handle to the same target, so each root owns and frees its
    /// own handle independently.
    /// </summary>
    [SpecialName]
    internal unsafe static VisionDeviceRoot* VisionDeviceRootConstruct(VisionDeviceRoot* p, VisionDeviceRoot* r)
    {
        IntPtr value = new IntPtr(*(int*)r);
        GCHandle source = (GCHandle)value;
        IntPtr copy = (IntPtr)GCHandle.Alloc(source.Target);
        *(int*)p = (int)copy.ToPointer();
        return p;
    }

    /// <summary>
    /// Allocates a handle with a null target and stores it at +0; VisionDeviceRootAssign later sets
    /// the target.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static VisionDeviceRoot* VisionDeviceRootConstruct(VisionDeviceRoot* p)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)p = (int)value.ToPointer();
        return p;
    }

    /// <summary>
    /// Self-assignment is skipped. Otherwise _Right's text (inline or heap) and its length are
    /// passed to WStringAssignChars.
    /// </summary>
    internal static unsafe std.wstring* WStringAssign(std.wstring* p, std.wstring* _Right)
    {
        if ((nint)p != (nint)_Right)
        {
            ushort* text = (ushort*)_Right;
            if (8u <= (uint)(*(int*)((nint)_Right + 20)))
            {
                text = (ushort*)(*(int*)_Right);
            }
            WStringAssignChars(p, text, (uint)(*(int*)((nint)_Right + 16)));
        }
        return p;
    }

    /// <summary>
    /// The namespace pointer also serves as the item tree, so the same address is passed twice.
    /// </summary>
    internal static unsafe void NamespaceAddImpact(OPCNamespace* p, OPCCapableImpact* impact)
    {
        NamespaceAddImpactToTree(p, (CItemTree*)p, impact);
    }

    /// <summary>
    /// Checks the item's VARTYPE at +20 against the requested type; inputType values outside 1 to 4
    /// give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NamespaceTypeMatches(OPCNamespace* p, CDerivedItem* pTag, Impact__OPCDataType inputType)
    {
        bool result = false;
        // 1 expects 11 (VT_BOOL), 2 expects 3 (VT_I4), 3 expects 5 (VT_R8) and 4 expects 8
        // (VT_BSTR).
        switch ((int)inputType - 1)
        {
        case 0:
            result = *(ushort*)((nint)pTag + 20) == 11;
            break;
        case 1:
            result = *(ushort*)((nint)pTag + 20) == 3;
            break;
        case 2:
            result = *(ushort*)((nint)pTag + 20) == 5;
            break;
        case 3:
            result = *(ushort*)((nint)pTag + 20) == 8;
            break;
        }
        return result;
    }

    internal static unsafe CRuntimeClass* SettingsDialogGetBaseClass()
    {
        return GetDialogRuntimeClass();
    }

    /// <summary>
    /// Binds control 1023 to the member at +168, the checkbox whose window handle the init and OK
    /// handlers read at +200.
    /// </summary>
    internal static unsafe void SettingsDialogDoDataExchange(SettingsDialog* p, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1023, (CWnd*)((nint)p + 168));
    }

    internal static unsafe AFX_MSGMAP* SettingsDialogGetMessageMap(SettingsDialog* p)
    {
        return SettingsDialogGetThisMessageMap();
    }

    /// <summary>
    /// The checkbox bound to control 1023 is the member at +168, so its window handle is at +200 (a
    /// CWnd keeps its handle at +32). Its initial check (BM_SETCHECK, 241) comes from AppRunAtStartup for the
    /// module state field at +4. Returning 1 lets the default focus stand.
    /// </summary>
    internal static unsafe int SettingsDialogOnInitDialog(SettingsDialog* p)
    {
        DialogOnInitDialog((CDialog*)p);
        int num;
        if (AppRunAtStartup(*(int*)((nint)AfxGetModuleState() + 4)))
        {
            num = 1;
        }
        else
        {
            num = 0;
        }
        SendMessageW((HWND__*)(*(int*)((nint)p + 200)), 241u, (uint)num, 0);
        return 1;
    }

    /// <summary>
    /// The state read with BM_GETCHECK (240) is reduced to 0 or 1 before it goes to AppRunAtStartup. Any
    /// nonzero state, indeterminate included, counts as set. DialogOnOK then ends the dialog.
    /// </summary>
    internal static unsafe void SettingsDialogOnOK(SettingsDialog* p)
    {
        int num = *(int*)((nint)AfxGetModuleState() + 4);
        byte b;
        if (SendMessageW((HWND__*)(*(int*)((nint)p + 200)), 240u, 0u, 0) == 0)
        {
            b = 0;
        }
        else
        {
            b = 1;
        }
        byte param = b;
        AppRunAtStartup(num, param != 0);
        DialogOnOK((CDialog*)p);
    }

    internal static unsafe void SettingsDialogOnChanged(SettingsDialog* p)
    {
    }

    internal static unsafe void RegisterAtExitSettings()
    {
        _atexit_m((delegate*<void>)(&AtExitSettings));
    }

    /// <summary>
    /// Writes into r a pointer one past the last character, using the length at +16 and the
    /// inline-or-heap rule for narrow strings.
    /// </summary>
    internal static unsafe std.narrow_string_iterator* NarrowStringEnd(std.narrow_string* p, std.narrow_string_iterator* r)
    {
        sbyte* ptr = (sbyte*)p;
        if (16u <= (uint)(*(int*)((nint)p + 20)))
        {
            ptr = (sbyte*)(*(int*)p);
        }
        *(int*)r = (int)(*(int*)((nint)p + 16) + (nint)ptr);
        return r;
    }

    internal static unsafe CRuntimeClass* SystemTrayGetBaseClass()
    {
        return GetWndRuntimeClass();
    }

    /// <summary>
    /// Kills the animation timer and puts back the tray icon saved before the animation; returns
    /// the KillTimer result, or 0 when no timer was running.
    /// </summary>
    internal static unsafe int SystemTrayStopAnimation(CSystemTray* p)
    {
        int num = 0;
        // The timer ID lives at +1112 and the window handle at +32; the ID is zeroed whether or
        // not a timer existed.
        uint num2 = (uint)(*(int*)((nint)p + 1112));
        if (num2 != 0)
        {
            uint nIDEvent = num2;
            num = KillTimer((HWND__*)(*(int*)((nint)p + 32)), nIDEvent);
        }
        *(int*)((nint)p + 1112) = 0;
        // A saved icon at +1136 is restored only while +128 is nonzero; the saved value is cleared
        // afterwards either way.
        uint num3 = (uint)(*(int*)((nint)p + 1136));
        if (num3 != 0 && *(int*)((nint)p + 128) != 0)
        {
            *(int*)((nint)p + 148) = 2;
            *(int*)((nint)p + 156) = (int)num3;
            // 1 is NIM_MODIFY; the NOTIFYICONDATA at +136 gets uFlags (+148) set to 2, NIF_ICON,
            // and hIcon (+156) set to the saved icon.
            Shell_NotifyIconW(1u, (_NOTIFYICONDATAW*)((nint)p + 136));
        }
        *(int*)((nint)p + 1136) = 0;
        return num;
    }

    internal static unsafe AFX_MSGMAP* SystemTrayGetMessageMap(CSystemTray* p)
    {
        return SystemTrayGetThisMessageMap();
    }

    /// <summary>
    /// Bit 1 at +24 of the archive marks loading. Storing writes the count at +8. Loading reads a
    /// count and passes it to IconArraySetSize with -1 before the elements are read into the buffer
    /// at +4.
    /// </summary>
    internal static unsafe void IconArraySerialize(IconArray* p, CArchive* A_0)
    {
        if ((*(int*)((nint)A_0 + 24) & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)(*(int*)((nint)p + 8)));
        }
        else
        {
            uint num = ArchiveReadCount(A_0);
            IconArraySetSize(p, (int)num, -1);
        }
        SerializeIcons(A_0, (HICON__**)(*(int*)((nint)p + 4)), *(int*)((nint)p + 8));
    }

    /// <summary>
    /// Writes or reads nCount raw 4-byte icon handles, depending on the loading bit at +24 of the
    /// archive.
    /// </summary>
    internal static unsafe void SerializeIcons(CArchive* ar, HICON__** pElements, int nCount)
    {
        // A null array with a nonzero count raises an invalid-argument exception; a count of 0
        // does nothing.
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            uint num = (uint)nCount;
            HICON__** ptr = pElements;
            while (num > 0)
            {
                uint num2;
                // Chunks are capped at 0x1FFFFFFF elements so the byte count, chunk times 4, never
                // overflows a uint.
                if (num >= 536870911u)
                {
                    num2 = 536870911u;
                }
                else
                {
                    num2 = num;
                }
                ArchiveWrite(ar, (void*)ptr, num2 * 4u);
                num -= num2;
                ptr = (HICON__**)((int)(num2 * 4u) + (nint)ptr);
            }
        }
        else
        {
            uint num3 = (uint)nCount;
            HICON__** ptr2 = pElements;
            while (num3 > 0)
            {
                uint num4;
                if (num3 >= 536870911u)
                {
                    num4 = 536870911u;
                }
                else
                {
                    num4 = num3;
                }
                uint num5 = num4 * 4u;
                // A short read raises an archive exception with cause 3 and stops, leaving earlier
                // chunks filled.
                if (ArchiveRead(ar, (void*)ptr2, num5) != num5)
                {
                    AfxThrowArchiveException(3, null);
                    return;
                }
                num3 -= num4;
                ptr2 = (HICON__**)((int)(num4 * 4u) + (nint)ptr2);
            }
        }
    }

    /// <summary>
    /// Subtracts two OLE dates and writes the span in days at +0 of r and its status at +8 (0
    /// valid, 1 invalid).
    /// </summary>
    internal static unsafe ATL.COleDateTimeSpan* DateTimeSubtract(ATL.COleDateTime* p, ATL.COleDateTimeSpan* r, ATL.COleDateTime* date)
    {
        double num = *(double*)p;
        double num2;
        // Dates above minus half a second (-0.5/86400 day) are already linear; earlier dates store
        // the day as a negative integer with a positive time fraction and are converted first.
        if (num > -5.787037037037037E-06)
        {
            num2 = num;
        }
        else
        {
            double num3 = Math.Ceiling(num);
            // Example: -1.25 means the day -1 at 06:00; ceiling is -1, so the linear value is -1 -
            // (-0.25) = -0.75.
            num2 = num3 - (num - num3);
        }
        double num4 = *(double*)date;
        double num5;
        if (num4 > -5.787037037037037E-06)
        {
            num5 = num4;
        }
        else
        {
            double num6 = Math.Ceiling(num4);
            num5 = num6 - (num4 - num6);
        }
        double num7 = num2 - num5;
        *(double*)r = num7;
        *(int*)((nint)r + 8) = 0;
        // Spans beyond ±3615897 days are marked invalid but their value is still written.
        if (num7 < -3.615897E+06 || num7 > 3.615897E+06)
        {
            *(int*)((nint)r + 8) = 1;
        }
        return r;
    }

    /// <summary>
    /// Loads a menu resource by numeric ID and attaches the handle to the CMenu, returning
    /// MenuAttach's result.
    /// </summary>
    internal static unsafe int MenuLoadMenu(CMenu* p, uint nIDResource)
    {
        ushort* text = (ushort*)(ushort)nIDResource;
        // The ID becomes a resource name in the same 16-bit form as DialogCreate; (ushort*)4 is
        // RT_MENU, the resource type used to find the module holding it.
        return MenuAttach(p, LoadMenuW(AfxFindResourceHandle(text, (ushort*)4), text));
    }

    /// <summary>
    /// Raised when undoing a failed load itself throws; both exceptions travel with the new one.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to the process-wide uninitializer that runs on unload events.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Builds a Guid from the native layout: 4-byte Data1, two 2-byte fields at +4 and +6, and
    /// eight single bytes from +8.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static Guid ToGuid(_GUID* guid)
    {
        Guid result = new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
        return result;
    }

    /// <summary>
    /// Returns true only when __scrt_native_dllmain_reason is above 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        int result;
        if (__scrt_native_dllmain_reason > 1u)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result != 0;
    }

    /// <summary>
    /// Ignores the cookie, keeps a boxed value reachable and returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when per-process initializers exist but have not run, or native initializers exist,
    /// have not run, and the native startup state is still uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        int result;
        if ((HasPerProcessInitializers() && !perProcessInitialized) || (HasNativeInitializers() && !nativeInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return (byte)result != 0;
    }

    /// <summary>
    /// Returns defaultDomainEntered unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsUninitialization()
    {
        return defaultDomainEntered;
    }

    /// <summary>
    /// The Reset methods below each return one static to its starting value: 0, false or
    /// Progress.NotStarted.
    /// </summary>
    internal static void ResetAppDomainInitialized()
    {
        appDomainInitialized = 0;
    }

    internal static void ResetUninitializeStarted()
    {
        uninitializeStarted = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void ResetInitializedPerAppDomain()
    {
        initializedPerAppDomain = Progress.NotStarted;
    }

    internal static void ResetInitializedPerProcess()
    {
        initializedPerProcess = Progress.NotStarted;
    }

    internal static void ResetInitializedVtables()
    {
        initializedVtables = Progress.NotStarted;
    }

    internal static void ResetInitializedNative()
    {
        initializedNative = Progress.NotStarted;
    }

    /// <summary>
    /// The failure message is set before entering the default domain, so a throw here is reported
    /// with this text.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* p)
    {
        StringRootAssign((StringRoot*)p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        EnterDefaultDomain();
    }

    /// <summary>
    /// Sets the failure message, then registers DomainUnload for the unload events.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void InitializeUninitializer(LanguageSupport* p)
    {
        StringRootAssign((StringRoot*)p, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(DomainUnload));
    }

    /// <summary>
    /// Runs the per-domain exit callbacks.
    /// </summary>
    [SecurityCritical]
    internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Exit callbacks run first. _cexit and the reset of the native startup state happen only when
    /// nativeInitializedByModule is set, and it is then cleared so they run once.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int UninitializeDefaultDomain(void* cookie)
    {
        _exit_callback();
        perProcessInitialized = false;
        if (nativeInitializedByModule)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            nativeInitializedByModule = false;
        }
        nativeInitialized = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void DomainUnload(object A_0, EventArgs A_1)
    {
        // Runs at most once: the exchange on uninitializeStarted lets only the first caller
        // through, and nothing happens while appDomainInitialized is 0. The caller whose decrement
        // reaches zero also runs LeaveDefaultDomain.
        if (appDomainInitialized != 0 && Interlocked.Exchange(ref uninitializeStarted, 1) == 0)
        {
            bool flag = Interlocked.Decrement(ref appDomainCount) == 0;
            UninitializeAppDomain();
            if (flag)
            {
                LeaveDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Undoes the appDomainCount increment from LanguageSupportInitialize after a failed load;
    /// anything it throws is wrapped with the first failure as a nested module-load exception.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void Cleanup(LanguageSupport* p, Exception innerException)
    {
        try
        {
            // The decrement mirrors the earlier increment; the caller that brings the count to 0
            // also leaves the default domain.
            bool flag = Interlocked.Decrement(ref appDomainCount) == 0;
            UninitializeAppDomain();
            if (flag)
            {
                LeaveDefaultDomain();
            }
        }
        catch (Exception ex)
        {
            // Managed and non-managed throws both become a nested exception; the non-managed one
            // has no object, so null is passed.
            ThrowNestedModuleLoadException(innerException, ex);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// The language support object starts with a string root, so constructing it allocates that
    /// root's empty handle.
    /// </summary>
    [SecurityCritical]
    internal unsafe static LanguageSupport* LanguageSupportConstruct(LanguageSupport* p)
    {
        StringRootConstruct((StringRoot*)p);
        return p;
    }

    /// <summary>
    /// Frees the string root's GCHandle.
    /// </summary>
    [SecurityCritical]
    internal unsafe static void LanguageSupportDestruct(LanguageSupport* p)
    {
        StringRootFree((StringRoot*)p);
    }

    /// <summary>
    /// Sets a generic failure message, counts the domain, then runs InitializeStages; any failure
    /// is turned into ModuleLoadException carrying the last message assigned.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void LanguageSupportInitialize(LanguageSupport* p)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            StringRootAssign((StringRoot*)p, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in a finally of an empty try inside a constrained region, so it
            // completes together with setting flag and cannot be cut off halfway.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref appDomainCount);
                flag = true;
            }
            // Each stage assigns its own failure message first, which is why the catch reads the
            // message back instead of using a fixed text.
            InitializeStages(p);
        }
        catch (Exception ex)
        {
            // Cleanup runs only when the count was actually incremented, so a failure before that
            // point leaves appDomainCount untouched.
            if (flag)
            {
                Cleanup(p, ex);
            }
            ThrowModuleLoadException(StringRootGet((StringRoot*)p), ex);
        }
        catch
        {
            if (flag)
            {
                Cleanup(p, null);
            }
            ThrowModuleLoadException(StringRootGet((StringRoot*)p), (Exception)null);
        }
    }

    /// <summary>
    /// The four StringRoot methods below keep a managed string behind a GCHandle whose value is
    /// stored as 4 bytes at +0, with the same construct, assign and free rules as the
    /// VisionDeviceRoot methods.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static string StringRootGet(StringRoot* p)
    {
        IntPtr value = new IntPtr(*(int*)p);
        GCHandle handle = (GCHandle)value;
        return (string)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static StringRoot* StringRootAssign(StringRoot* p, string t)
    {
        IntPtr value = new IntPtr(*(int*)p);
        GCHandle handle = (GCHandle)value;
        handle.Target = (object)t;
        return p;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void StringRootFree(StringRoot* p)
    {
        IntPtr value = new IntPtr(*(int*)p);
        GCHandle handle = (GCHandle)value;
        handle.Free();
        *(int*)p = 0;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static StringRoot* StringRootConstruct(StringRoot* p)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)p = (int)value.ToPointer();
        return p;
    }

    /// <summary>
    /// Returns the GCHandle stored in lockHandle, boxed, or null when no handle is stored.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            IntPtr value = new IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    /// <summary>
    /// lockHandle is cleared before StoreLockObject stores the new object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void SetLockObject(object value)
    {
        lockHandle = null;
        StoreLockObject(value);
    }

    /// <summary>
    /// True when GetLockObject returns an object.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        int result;
        if (GetLockObject() == null)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return (byte)result != 0;
    }

    /// <summary>
    /// Creates the lock object on first use and resets the count to 0 before adding this reference,
    /// so the first caller leaves the count at 1.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockRef()
    {
        if (!IsLockInitialized())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }

    /// <summary>
    /// Dropping the last reference runs FreeLockObject.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockRef()
    {
        lockRefCount = lockRefCount - 1;
        if (lockRefCount == 0)
        {
            FreeLockObject();
        }
    }

    /// <summary>
    /// Monitor.Enter on the current lock object; EnterLock and ExitLock expect the lock to exist,
    /// while the Try variants check first.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false without waiting when no lock object exists; otherwise blocks until the monitor
    /// is held and returns true.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (IsLockInitialized())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (IsLockInitialized())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Adds a reference, creating the lock if needed, and reports whether the lock now exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockRef();
        return IsLockInitialized();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        RemoveLockRef();
    }

    /// <summary>
    /// Appends func to an exit list given by encoded begin and end pointers and a slot capacity,
    /// growing the unmanaged block when full; returns 0 on success and -1 otherwise.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, void** __ponexitend_e, void** __ponexitbegin_e)
    {
        bool flag = true;
        delegate*<void> registered = null;
        if (func == null)
        {
            // A null function is rejected before the lock is touched.
            return -1;
        }
        // When no lock exists nothing is registered and -1 is returned.
        if (TryEnterLock() == flag)
        {
            try
            {
                try
                {
                    // Both ends are decoded for arithmetic and re-encoded only once the new entry
                    // is in place.
                    void* begin = (delegate*<void>*)DecodePointer((void*)(*(int*)__ponexitbegin_e));
                    void* end = (delegate*<void>*)DecodePointer((void*)(*(int*)__ponexitend_e));
                    int used = (int)((nint)end - (nint)begin);
                    // used >> 2 is the number of 4-byte entries; the block is full when that
                    // reaches the capacity, e.g. 32 entries with capacity 32.
                    if ((uint)(*(int*)__pexit_list_size - 1) < ((uint)used >> 2))
                    {
                        try
                        {
                            // The block grows by its own size, capped at 2048 bytes: capacity 32
                            // (128 bytes) becomes 256 bytes, and capacity 1024 (4096 bytes)
                            // becomes 6144.
                            uint bytes = (uint)(*(int*)__pexit_list_size * 4);
                            uint grow;
                            if (bytes < 2048u)
                            {
                                grow = bytes;
                            }
                            else
                            {
                                grow = 2048u;
                            }
                            // ReAllocHGlobal may move the block, so begin and end are recomputed
                            // from the returned address.
                            IntPtr block = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(bytes + grow)));
                            // End is rebuilt from the saved byte count used, keeping the same
                            // number of entries after a move.
                            end = (delegate*<void>*)((nint)block.ToPointer() + used);
                            begin = (delegate*<void>*)block.ToPointer();
                            uint size = (uint)(*(int*)__pexit_list_size);
                            uint added;
                            if (512u < size)
                            {
                                added = 512u;
                            }
                            else
                            {
                                added = size;
                            }
                            *(int*)__pexit_list_size = (int)(size + added);
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the larger growth fails, a second attempt adds room for just four
                            // more entries; an out-of-memory here falls to the outer catch and
                            // nothing is registered.
                            IntPtr block = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr(*(int*)__pexit_list_size * 4 + 16));
                            // End keeps its offset from begin across the move.
                            end = (delegate*<void>*)((nint)block.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)block.ToPointer();
                            *(int*)__pexit_list_size = *(int*)__pexit_list_size + 4;
                        }
                    }
                    *(int*)end = (int)(void*)func;
                    // Advances by one 4-byte slot past the new entry.
                    end = (delegate*<void>*)((nint)end + 4);
                    // registered is set only after the entry is written, so any failure leaves it
                    // null and the method returns -1.
                    registered = func;
                    *(int*)__ponexitbegin_e = (int)EncodePointer((void*)begin);
                    *(int*)__ponexitend_e = (int)EncodePointer((void*)end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                // The lock is released on every path through the try, including the caught
                // out-of-memory case.
                TryExitLock();
            }
            // Returning 0 tells the caller func will be run at exit.
            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Sets up the module exit list with room for 32 entries; returns 1 when the lock could be
    /// initialized and 0 otherwise.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        if (InitializeLock() == flag)
        {
            // 128 bytes hold 32 4-byte function pointers; begin and end start equal, meaning an
            // empty list.
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Sets up the per-domain exit list the same way, but reports 1 even when the lock was not
    /// initialized.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (InitializeLock() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    /// <summary>
    /// Handle of the module containing ThisModule, used to resolve metadata tokens.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the pointer value as a method metadata token, resolves it in this module and returns
    /// the method's native entry point.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetThisModuleHandle();
        RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
