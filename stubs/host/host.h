/*
 * Host stand-in: a plain replacement for Windows, MFC/ATL, the C runtime and the OPC server
 * toolkit, built with gcc into one shared library (libImpactHost.so) that Mono loads for every
 * Windows DLL name the program imports (src/App.config). It does each function's plain work:
 * strings, lists, critical sections, files, time, a registry kept in a text file, window records
 * with no drawing, a message queue read from the console, tree, checkbox, tray and menu state,
 * the toolkit's server, items and browser. It draws nothing and talks to no OPC client: the
 * console (stdin) plays the person and the client.
 *
 * This header is the contract between the host and the program (the C# files in src).
 *
 * Memory: every object the program sees lives below 2 GB (mmap MAP_32BIT), since the program keeps
 * pointers in 4-byte fields. Pointers cross as 32-bit values.
 *
 * Calls into the program: the program registers one dispatcher (HostSetDispatcher). The host calls
 * a managed function pointer fn (a 4-byte value) through it with a signature number:
 *     sig = argc * 3 + ret,  ret: 0 void, 1 int, 2 pointer;  argc 0..5, each argument 32 bits.
 *
 * Vtables: a C++ object of the program keeps at +0 a pointer to a table of 4-byte managed function
 * pointers; a zero slot means the base class behaviour. Slot orders:
 *   windows (CWnd, dialogs, the tray): 0 GetMessageMap(p)->AFX_MSGMAP*, 1 DoDataExchange(p, pDX),
 *       2 OnInitDialog(p)->int, 3 OnOK(p), 4 OnCancel(p), 5 DestroyWindow(p)->int
 *   application (CWinApp): 0 GetMessageMap(p)->AFX_MSGMAP*, 1 InitInstance(p)->int,
 *       2 ExitInstance(p)->int
 *   server callback (CTKServerCallback): 0 ValidateTag(p, accessPath, itemID, vt, pvi)->HRESULT,
 *       1 ActivateItems(p, items, n, rate), 2 UpdateItem(p, item)->int, 3 CreateBrowser(p)->browser,
 *       4 Login(p, user, password, pSID)->HRESULT, 5 CheckAccess(p, sid, itemID, pAccess)->HRESULT,
 *       6 LogMessage(p, text), 7 DeactivateItems(p, items, n)
 *   browser (CTKBrowser): 0 QueryOrganization(p)->int, 1 ChangePosition(p, dir, name)->HRESULT
 *       (dir 1 up, 2 down), 2 Browse(p, type)->HRESULT (type 1 branches, 2 leaves, 3 flat; the
 *       browser answers through BrowserAddElement), 3 GetItemID(p, leaf, ppItemID)->HRESULT
 *       (*ppItemID from TKAlloc, freed by the toolkit with TKFree), 4 Delete(p)
 *
 * Message maps (AFX_MSGMAP, 8 bytes): +0 base map (AFX_MSGMAP*, 0 = none), +4 entries. An entry is
 * 6 ints: message, code, id, last id, signature, handler; a zero message and handler end it. A
 * message of 0xC000 is a registered message: the last-id field then points at the 4-byte
 * variable that holds its number. Signatures (how the handler is called):
 *   AfxSig_v   1 void f(p)                     WM_COMMAND id..lastid / BN_CLICKED code
 *   AfxSig_vwl 2 void f(p, wParam, lParam)     WM_SYSCOMMAND (wParam id, lParam 0)
 *   AfxSig_lwl 3 int  f(p, wParam, lParam)     ON_MESSAGE and registered messages
 *   AfxSig_vN  4 void f(p, pNMHDR, pResult)    WM_NOTIFY (code, id)
 *   AfxSig_vp  5 void f(p, lParam)             WM_WINDOWPOSCHANGING (lParam = WINDOWPOS*)
 *   AfxSig_h   6 ptr  f(p)                     WM_QUERYDRAGICON
 * Unhandled: WM_COMMAND 1 calls vtable OnOK, 2 OnCancel; WM_CLOSE on a dialog calls OnCancel.
 *
 * Object layouts the program relies on (offsets in bytes):
 *   CWnd       64: +0 vtable, +32 HWND. CDialog 168. CTreeCtrl, CButton, CStatic: 64 (a CWnd).
 *   CWinApp / CWinAppEx 288: +0 vtable, +172 restart flags. AFX_MODULE_STATE: +4 current app.
 *   CPtrList   28: +0 vtable, +4 head, +8 tail, +12 count; a node: +0 next, +4 prev, +8 data.
 *   CStringW    4: pointer to the text, a host string (length and capacity kept before it).
 *   CRegKey     8: +0 HKEY. CMenu 8: +4 HMENU. CImageList 8: +4 HIMAGELIST.
 *   CPaintDC   84: +4 HDC. CEvent 32: +4 handle. CCriticalSection 32: +8 the critical section.
 *   CSingleLock 16. CStdioFile 32. CFileFind 32. _RTL_CRITICAL_SECTION 24 (host keeps a pointer
 *   to its mutex at +0).
 *   NOTIFYICONDATAW (32-bit): +0 cbSize, +4 hWnd, +8 uID, +12 uFlags, +16 uCallbackMessage,
 *   +20 hIcon, +24 szTip[128].
 *   NMHDR: +0 hwndFrom, +4 idFrom, +8 code; a tree notification keeps the item at +60.
 *   WINDOWPOS: +24 flags. tagVARIANT 16: +0 vt, +8 value. CTKItem 48: +4 item ID (wchar*),
 *   +16 VARIANT, +32 quality, +36 FILETIME.
 *   CTKServerInterface 64 (storage the program allocates; the toolkit keeps its state in it).
 *   CTKServerCallback 28: +0 vtable. CTKBrowser 20: +0 vtable.
 */
/*
 * Resources (the plain resource file src/ImpactOPCServer.rc.txt, found beside the exe; its format
 * is the host's): dialogs IDD_ABOUTBOX 100 (OK button 1), IDD_IMPACTOPCSERVER_DIALOG 102 (tree
 * 1004, status text 1013), IDD_SETTINGS 130 (checkbox 1023, OK 1, Cancel 2), IDD_EXIT 131 (text
 * 1000); icon IDR_MAINFRAME 128; tray menu IDR_TRAYMENU 132 with one popup: 32771 show the window,
 * 32772 settings, 57664 about, 57665 exit; strings 101 "&About ImpactOPCServer...", 133 the tray
 * tip, 134 "ImpactOPCServer is already running.", 135 the server description.
 * End of input: open nested dialogs get IDCANCEL, then the main window gets WM_COMMAND 57665.
 */
#ifndef IMPACT_HOST_H
#define IMPACT_HOST_H
#include <stdint.h>
#include <stddef.h>

typedef uint16_t wchar;
typedef int (*HostDispatch)(int fn, int sig, int a0, int a1, int a2, int a3, int a4);

/* core.c */
void *low_alloc(size_t n);                   /* zeroed, below 2 GB, 16-byte aligned */
void low_free(void *p);
int host_call(int fn, int sig, int a0, int a1, int a2, int a3, int a4);
int vcall(void *obj, int slot, int sig, int a1, int a2, int a3, int a4); /* 0 if slot empty */
int vslot(void *obj, int slot);              /* the slot's function pointer, 0 if none */
#define P(x) ((int)(intptr_t)(x))
#define PTR(x) ((void *)(intptr_t)(uint32_t)(x))
size_t wlen(const wchar *s);
wchar *wdup(const wchar *s);                 /* low_alloc copy */
wchar *wfromutf8(const char *s);             /* low_alloc copy */
char *wtoutf8(const wchar *s, char *buf, size_t n);
void host_set_last_error(uint32_t e);

/* ui.c: windows, dialogs, the console */
int console_loop(void *modalDialog);         /* runs until the dialog ends or input ends */
const wchar *res_string(int id);             /* a string-table text, 0 if none (host memory) */
/* toolkit.c: the `opc ...` console commands; returns 0 if the line is not one */
int toolkit_console(const char *line);
void toolkit_print_state(void);
#endif
