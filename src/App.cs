/*
 * Sets up the program's dispatch tables and message maps, then builds the application object and
 * runs its whole life from InitInstance. InitInstance checks for a second instance, then either
 * registers or unregisters the OPC server, or starts it, starts discovery and runs the main dialog
 * modally. When the dialog ends, it stops discovery and the server. The dialog keeps a tray icon
 * whose menu sends commands back to the dialog. A lock at app+320 guards the device list and
 * namespace that the tree view reads. Helpers cover the Run-key setting, an icon array and a
 * lazily made logger that writes timestamped lines under its own lock.
 */
using System;
using System.Threading;
using VisionSDK;

internal partial class Module1
{
    // The application (336 bytes): CWinAppEx up to +288, +292 the namespace (+0 unused, +4 the
    // first top-level node), +300 the ImpactList (head node, size), +308 the toolkit server's
    // storage, +312 the server callback, +316 the discovery thread, +320 the lock of the device
    // list and namespace, +324 the instance mutex, +328 the main dialog, +332 the exit dialog.
    internal static unsafe int* appVtable;
    /// <summary>
    /// Filled once by VtablesInitialize; each constructor writes its table into the object's first
    /// word, and the host calls through it.
    /// </summary>
    internal static unsafe int* dialogVtable;
    internal static unsafe int* aboutVtable;
    internal static unsafe int* settingsVtable;
    internal static unsafe int* exitVtable;
    internal static unsafe int* trayVtable;
    internal static unsafe int* callbackVtable;

    /// <summary>
    /// The registered refresh message's number, in low memory for the message map.
    /// </summary>
    internal static unsafe uint* refreshMessage;

    /// <summary>
    /// Built lazily by the matching GetThisMessageMap method on its first call, then reused for the
    /// life of the process.
    /// </summary>
    internal static unsafe AFX_MSGMAP* dialogMap;
    internal static unsafe AFX_MSGMAP* appMap;
    internal static unsafe AFX_MSGMAP* settingsMap;
    internal static unsafe AFX_MSGMAP* exitMap;
    internal static unsafe AFX_MSGMAP* trayMap;

    /// <summary>
    /// Holder for the single logger; LoggerInstance allocates it, and AtExitDialog resets it.
    /// </summary>
    internal static unsafe std.logger_ptr* loggerPtr;

    internal static unsafe int Fn(void* f)
    {
        // Narrows a function address to int, because every table, map entry and object field in
        // this program keeps addresses as 32-bit ints.
        return (int)f;
    }

    /// <summary>
    /// The vtables stage: the tables through which the host calls the program's classes (slot
    /// orders in stubs/host/host.h).
    /// </summary>
    internal static unsafe void VtablesInitialize()
    {
        // The dispatcher is installed before any table exists, so that calls through the tables
        // can be routed.
        HostSetDispatcher(dispatcher);
        appVtable = TableNew(Fn((delegate*<CImpactOPCServerApp*, AFX_MSGMAP*>)&AppGetMessageMap), Fn((delegate*<CImpactOPCServerApp*, int>)&AppInitInstance), Fn((delegate*<CImpactOPCServerApp*, int>)&AppExitInstance));
        // A zero fills a slot with no function from this program; the slot order must match the
        // host's order for each class.
        dialogVtable = TableNew(Fn((delegate*<ImpactOPCServerDlg*, AFX_MSGMAP*>)&DlgGetMessageMap), Fn((delegate*<ImpactOPCServerDlg*, CDataExchange*, void>)&DlgDoDataExchange), Fn((delegate*<ImpactOPCServerDlg*, int>)&DlgOnInitDialog), 0, 0, Fn((delegate*<ImpactOPCServerDlg*, int>)&DlgDestroyWindow));
        aboutVtable = TableNew(0, Fn((delegate*<CAboutDlg*, CDataExchange*, void>)&AboutDlgDoDataExchange), 0, 0, 0, 0);
        settingsVtable = TableNew(Fn((delegate*<SettingsDialog*, AFX_MSGMAP*>)&SettingsDialogGetMessageMap), Fn((delegate*<SettingsDialog*, CDataExchange*, void>)&SettingsDialogDoDataExchange), Fn((delegate*<SettingsDialog*, int>)&SettingsDialogOnInitDialog), Fn((delegate*<SettingsDialog*, void>)&SettingsDialogOnOK), 0, 0);
        exitVtable = TableNew(Fn((delegate*<ExitDlg*, AFX_MSGMAP*>)&ExitDlgGetMessageMap), Fn((delegate*<ExitDlg*, CDataExchange*, void>)&ExitDlgDoDataExchange), 0, 0, 0, 0);
        trayVtable = TableNew(Fn((delegate*<CSystemTray*, AFX_MSGMAP*>)&SystemTrayGetMessageMap), 0, 0, 0, 0, 0);
        callbackVtable = TableNew(Fn((delegate*<ImpactOPCServerCallback*, ushort*, ushort*, ushort, _VALIDATION_INFO*, int>)&CallbackValidateTag), Fn((delegate*<ImpactOPCServerCallback*, CTKItem**, uint, uint, void>)&CallbackActivateItems), Fn((delegate*<ImpactOPCServerCallback*, CTKItem*, int>)&CallbackUpdateItem), Fn((delegate*<ImpactOPCServerCallback*, CTKBrowser*>)&CallbackCreateBrowser), Fn((delegate*<ImpactOPCServerCallback*, ushort*, ushort*, uint*, int>)&CallbackLogin), Fn((delegate*<ImpactOPCServerCallback*, uint, ushort*, uint*, int>)&CallbackCheckAccess), Fn((delegate*<ImpactOPCServerCallback*, ushort*, void>)&CallbackLogMessage), Fn((delegate*<ImpactOPCServerCallback*, CTKItem**, uint, void>)&CallbackDeactivateItems));
        browserVtable = TableNew(Fn((delegate*<CHierBrowser*, tagOPCNAMESPACETYPE>)&HierBrowserQueryOrganization), Fn((delegate*<CHierBrowser*, int, ushort*, int>)&HierBrowserChangePosition), Fn((delegate*<CHierBrowser*, int, int>)&HierBrowserBrowse), Fn((delegate*<CHierBrowser*, ushort*, ushort**, int>)&HierBrowserGetItemID), Fn((delegate*<CHierBrowser*, void>)&HierBrowserDelete));
        // This must run before DlgGetThisMessageMap first builds the dialog map, because the
        // refresh entry stores the address held here.
        refreshMessage = (uint*)@new(4u);
        fixed (char* name = "ImpactOPCServerRefreshTree")
        {
            *refreshMessage = RegisterWindowMessageW((ushort*)name);
        }
    }

    internal static unsafe AFX_MSGMAP* ExitDlgGetThisMessageMap()
    {
        if (exitMap == null)
        {
            // No entries are passed, so the exit dialog adds no handlers of its own.
            exitMap = MessageMapNew();
        }
        return exitMap;
    }

    internal static unsafe AFX_MSGMAP* AppGetThisMessageMap()
    {
        if (appMap == null)
        {
            appMap = MessageMapNew();
        }
        return appMap;
    }

    /// <summary>
    /// The main dialog's messages: system commands, painting, the drag icon, close, position
    /// changes, a click in the tree (1004), the refresh message, two ignored messages and the
    /// tray menu's commands.
    /// </summary>
    internal static unsafe AFX_MSGMAP* DlgGetThisMessageMap()
    {
        if (dialogMap == null)
        {
            // Each entry is message, notify code, first and last control ID, handler signature and
            // handler. WM_NOTIFY from control 1004 goes to the tree-click handler; WM_COMMAND IDs
            // 32771 to 57665 are the tray menu's commands.
            dialogMap = MessageMapNew(
                0x112, 0, 0, 0, 2, Fn((delegate*<ImpactOPCServerDlg*, uint, int, void>)&DlgOnSysCommand),
                0x0F, 0, 0, 0, 1, Fn((delegate*<ImpactOPCServerDlg*, void>)&DlgOnPaint),
                0x37, 0, 0, 0, 6, Fn((delegate*<ImpactOPCServerDlg*, HICON__*>)&DlgOnQueryDragIcon),
                0x10, 0, 0, 0, 1, Fn((delegate*<ImpactOPCServerDlg*, void>)&DlgOnClose),
                0x46, 0, 0, 0, 5, Fn((delegate*<ImpactOPCServerDlg*, tagWINDOWPOS*, void>)&DlgOnWindowPosChanging),
                0x4E, -2, 1004, 1004, 4, Fn((delegate*<ImpactOPCServerDlg*, tagNMHDR*, int*, void>)&DlgOnTreeClick),
                0xC000, 0, 0, (int)refreshMessage, 3, Fn((delegate*<ImpactOPCServerDlg*, uint, int, int>)&DlgOnRefreshTree),
                0x218, 0, 0, 0, 3, Fn((delegate*<ImpactOPCServerDlg*, uint, int, int>)&DlgIgnoreMessage1),
                0x219, 0, 0, 0, 3, Fn((delegate*<ImpactOPCServerDlg*, uint, int, int>)&DlgIgnoreMessage2),
                0x111, 0, 32771, 32771, 1, Fn((delegate*<ImpactOPCServerDlg*, void>)&DlgRestoreWindow),
                0x111, 0, 32772, 32772, 1, Fn((delegate*<ImpactOPCServerDlg*, void>)&DlgOnSettings),
                0x111, 0, 57664, 57664, 1, Fn((delegate*<ImpactOPCServerDlg*, void>)&DlgOnAbout),
                0x111, 0, 57665, 57665, 1, Fn((delegate*<ImpactOPCServerDlg*, void>)&DlgOnExit));
        }
        return dialogMap;
    }

    internal static unsafe AFX_MSGMAP* SettingsDialogGetThisMessageMap()
    {
        if (settingsMap == null)
        {
            // Only one entry exists: WM_COMMAND from control 1023, which marks the settings as
            // changed.
            settingsMap = MessageMapNew(0x111, 0, 1023, 1023, 1, Fn((delegate*<SettingsDialog*, void>)&SettingsDialogOnChanged));
        }
        return settingsMap;
    }

    /// <summary>
    /// The tray window's one message: the icon's callback (WM_APP + 1).
    /// </summary>
    internal static unsafe AFX_MSGMAP* SystemTrayGetThisMessageMap()
    {
        if (trayMap == null)
        {
            trayMap = MessageMapNew(0x8001, 0, 0, 0, 3, Fn((delegate*<CSystemTray*, uint, int, int>)&SystemTrayOnNotify));
        }
        return trayMap;
    }

    internal static unsafe CImpactOPCServerApp* AppConstruct(CImpactOPCServerApp* p)
    {
        // The base is constructed first; the vtable is then overwritten, so calls dispatch to this
        // program's App functions.
        WinAppExConstruct((CWinAppEx*)p, 1);
        *(int*)p = (int)appVtable;
        *(int*)((nint)p + 300) = (int)ImpactListAllocate(null, 1u);
        *(int*)(*(int*)((nint)p + 300)) = *(int*)((nint)p + 300);
        *(int*)(*(int*)((nint)p + 300) + 4) = *(int*)((nint)p + 300);
        *(int*)((nint)p + 320) = (int)@new(32u);
        // The 32-byte lock at +320 is shared by the discovery thread and the tree rebuild. Its OS
        // critical section lies at +8, which AppDestruct deletes.
        CriticalSectionInit((CCriticalSection*)(*(int*)((nint)p + 320)));
        return p;
    }

    /// <summary>
    /// Frees the devices, their list and the lock, then the base.
    /// </summary>
    internal static unsafe void AppDestruct(CImpactOPCServerApp* p)
    {
        // The device list is circular, with the head node's first word pointing to the first node.
        // An empty list points back to the head, as AppConstruct sets it up.
        uint head = (uint)(*(int*)((nint)p + 300));
        for (uint node = (uint)(*(int*)head); node != head;)
        {
            // The next link is read before the node is freed, because ImpactListFreeNode releases
            // the memory that holds it.
            uint next = (uint)(*(int*)node);
            ImpactListFreeNode((std.impact_list*)((nint)p + 300), (std.impact_list_node*)node);
            node = next;
        }
        ImpactListDestruct((ImpactList*)((nint)p + 300));
        ImpactListDestructBase((std.impact_list*)((nint)p + 300));
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)(*(int*)((nint)p + 320) + 8));
        delete((void*)(*(int*)((nint)p + 320)), 32u);
        WinAppExDestruct((CWinAppEx*)p);
    }

    internal static unsafe ushort* Text(string text)
    {
        // The caller owns the buffer; it holds length + 1 UTF-16 units so that wcscpy_s can copy
        // the terminating zero.
        ushort* native = (ushort*)@new((uint)(text.Length + 1) * 2);
        fixed (char* chars = text)
        {
            wcscpy_s(native, (uint)text.Length + 1, (ushort*)chars);
        }
        return native;
    }

    /// <summary>
    /// COM, timers, one instance, the command line (/RegServer, /UnregServer), then the OPC
    /// server, the discovery thread and the main dialog; after the dialog the server stops.
    /// Returns 0 so that the application ends.
    /// </summary>
    internal static unsafe int AppInitInstance(CImpactOPCServerApp* p)
    {
        // This is an INITCOMMONCONTROLSEX with dwSize 8 and the low eight class flags set.
        int* controls = stackalloc int[2] { 8, 255 };
        InitCommonControlsEx((tagINITCOMMONCONTROLSEX*)controls);
        WinAppInitInstance((CWinApp*)p);
        AfxEnableControlContainer(null);
        CoInitialize(null);
        CoInitializeSecurity(null, -1, null, null, 1u, 3u, null, 0u, null);
        uint* caps = stackalloc uint[2];
        // caps[0] is the finest period the timer supports. The same value must go to timeEndPeriod
        // on every way out, as at 191 and 259.
        timeGetDevCaps((timecaps_tag*)caps, 8u);
        timeBeginPeriod(caps[0]);
        ATL.CStringW* text = (ATL.CStringW*)@new(4u);
        ConstructString(text);
        *(int*)((nint)p + 324) = (int)CreateMutexW(null, 0, Text("ImpactOPCServer"));
        // 183 is ERROR_ALREADY_EXISTS: another instance already created the named mutex. This
        // instance shows message 134, releases its mutex handle, timer period and COM, and quits.
        if (GetLastError() == 183)
        {
            LoadStringResource(text, 134);
            AfxMessageBox(GetString((ATL.CSimpleStringW*)text), 0u, 0u);
            CloseHandle((void*)(*(int*)((nint)p + 324)));
            timeEndPeriod(caps[0]);
            CoUninitialize();
            return 0;
        }
        SetRegistryKey((CWinApp*)p, Text("Impact"));
        // The server object is kept at app+308, so other code can reach it through the
        // application.
        CTKServerInterface* server = (CTKServerInterface*)@new(64u);
        *(int*)((nint)p + 308) = (int)server;
        // The CLSID is built from four ints; it is used both for registration and for the log
        // lines.
        _GUID* clsid = (_GUID*)TableNew(0x3A1C5E27, 0x4B6D9F10, 0x1E8E7C92, 0x5D0A4B63);
        LoadStringResource(text, 135);
        ServerInterfaceInitialize(server, GetModuleHandleW(null), clsid, Text("ImpactOPCServer.1"), 0, null, null, 1000u);
        ServerInterfaceSetDescription(server, GetString((ATL.CSimpleStringW*)text));
        int registration = 0;
        ushort* context = null;
        // wcstok_s splits a copy of the command line on spaces and compares each token without
        // regard to case. The last matching switch wins: "/RegServer -UnregServer" ends with
        // registration 2.
        for (ushort* token = wcstok_s(Text(Environment.CommandLine), Text(" "), &context); token != null; token = wcstok_s(null, Text(" "), &context))
        {
            if (_wcsicmp(token, Text("/RegServer")) == 0 || _wcsicmp(token, Text("-RegServer")) == 0)
            {
                registration = 1;
            }
            else if (_wcsicmp(token, Text("/UnregServer")) == 0 || _wcsicmp(token, Text("-UnregServer")) == 0)
            {
                registration = 2;
            }
        }
        if (registration != 0)
        {
            // Registration mode only registers or unregisters and logs the HRESULT as eight hex
            // digits; no server is started and no dialog is shown.
            int hr = registration == 1 ? ServerInterfaceRegister(server, 0) : ServerInterfaceUnregister(server);
            LoggerWrite(LoggerInstance(), Text((registration == 1 ? "Registered the OPC server " : "Unregistered the OPC server ") + ToGuid(clsid).ToString("B") + ": 0x" + hr.ToString("X8")));
        }
        else
        {
            // The 32-byte callback keeps the application at +28. Toolkit callbacks use it to reach
            // the namespace at app+292 and the lock at app+320.
            ImpactOPCServerCallback* callback = (ImpactOPCServerCallback*)@new(32u);
            CallbackConstruct((CTKServerCallback*)callback);
            *(int*)callback = (int)callbackVtable;
            *(int*)((nint)callback + 28) = (int)p;
            *(int*)((nint)p + 312) = (int)callback;
            ServerInterfaceSetCallback(server, (CTKServerCallback*)callback);
            ServerInterfaceStart(server);
            ServerInterfaceSetState(server, tagOPCSERVERSTATE.OPC_STATUS_RUNNING);
            LoggerWrite(LoggerInstance(), Text("OPC server " + ToGuid(clsid).ToString("B") + " started"));
            // The 392-byte dialog holds the icon at +168, the application at +184, the tree
            // control at +192 and a static control at +328.
            ImpactOPCServerDlg* dialog = (ImpactOPCServerDlg*)@new(392u);
            DialogConstruct((CDialog*)dialog, 102u, null);
            *(int*)dialog = (int)dialogVtable;
            WndConstruct((CWnd*)((nint)dialog + 192));
            WndConstruct((CWnd*)((nint)dialog + 328));
            *(int*)((nint)dialog + 168) = (int)LoadIconW(AfxFindResourceHandle((ushort*)128, (ushort*)14), (ushort*)128);
            *(int*)((nint)dialog + 184) = (int)p;
            *(int*)((nint)p + 328) = (int)dialog;
            // Discovery runs only while the modal loop does. DoModal blocks until DlgOnExit calls
            // OnOK, so discovery stops before the server shuts down.
            DiscoveryStart(p);
            DialogDoModal((CDialog*)dialog);
            DiscoveryStop(p);
            ServerInterfaceStop(server);
            ServerInterfaceShutdown(server);
            LoggerWrite(LoggerInstance(), Text("OPC server stopped"));
            // DlgOnExit creates the exit dialog modelessly and stores it at app+332. It stays on
            // screen through the server shutdown above and is destroyed only now.
            ExitDlg* exitDialog = (ExitDlg*)(*(int*)((nint)p + 332));
            if (exitDialog != null)
            {
                WndDestroyWindow((CWnd*)exitDialog);
                DialogDestruct((CDialog*)exitDialog);
                delete((void*)exitDialog, 168u);
            }
            *(int*)((nint)p + 328) = 0;
            // The members are destroyed in reverse order of construction (static, then tree),
            // before the dialog base.
            StaticDestruct((CStatic*)((nint)dialog + 328));
            TreeCtrlDestruct((CTreeCtrl*)((nint)dialog + 192));
            DialogDestruct((CDialog*)dialog);
            delete((void*)dialog, 392u);
        }
        // Both paths reach this cleanup, which releases what was set up before the branch.
        DestructString(text);
        timeEndPeriod(caps[0]);
        CoUninitialize();
        CloseHandle((void*)(*(int*)((nint)p + 324)));
        return 0;
    }

    internal static unsafe int AppExitInstance(CImpactOPCServerApp* p)
    {
        WinAppCleanup((CWinApp*)p);
        return 0;
    }

    /// <summary>
    /// The About entry in the system menu, the icons, the tray icon with its tip, the tree; the
    /// window starts hidden in the tray (the flag at +176).
    /// </summary>
    internal static unsafe int DlgOnInitDialog(ImpactOPCServerDlg* p)
    {
        DialogOnInitDialog((CDialog*)p);
        // +32 is the dialog's window handle.
        HWND__* hWnd = (HWND__*)(*(int*)((nint)p + 32));
        HMENU__* systemMenu = GetSystemMenu(hWnd, 0);
        ATL.CStringW* text = (ATL.CStringW*)@new(4u);
        ConstructString(text);
        // Resource string 101 is the About item's text. The separator (2048) and item ID 16 are
        // only added when both the system menu and the string exist; DlgOnSysCommand tests for 16.
        if (systemMenu != null && LoadStringId(text, 101u) != 0)
        {
            AppendMenuW(systemMenu, 2048u, 0u, null);
            AppendMenuW(systemMenu, 0u, 16u, GetString((ATL.CSimpleStringW*)text));
        }
        // WM_SETICON is sent twice with the same icon, once as the large icon (1) and once as the
        // small one (0).
        SendMessageW(hWnd, 128u, 1u, *(int*)((nint)p + 168));
        SendMessageW(hWnd, 128u, 0u, *(int*)((nint)p + 168));
        CSystemTray* tray = (CSystemTray*)@new(1152u);
        WndConstruct((CWnd*)tray);
        *(int*)tray = (int)trayVtable;
        // This creates a hidden popup window as the icon's owner. The NOTIFYICONDATAW at +136 then
        // gets size 956, that window, ID 1, flags 7 (message, icon, tip), callback message 0x8001
        // and the dialog's icon.
        WndCreateEx((CWnd*)tray, 0u, AfxRegisterWndClass(0u, null, null, null), null, 0x80000000u, 0, 0, 0, 0, null, null, null);
        *(int*)((nint)tray + 136) = 956;
        *(int*)((nint)tray + 140) = *(int*)((nint)tray + 32);
        *(int*)((nint)tray + 144) = 1;
        *(int*)((nint)tray + 148) = 7;
        *(int*)((nint)tray + 152) = 0x8001;
        *(int*)((nint)tray + 156) = *(int*)((nint)p + 168);
        // Tip string 133 is copied into the 128-character tip field at +160. NIM_ADD's result goes
        // to +128, and +1144 keeps the dialog's window, which the tray's commands go to.
        LoadStringId(text, 133u);
        wcscpy_s((ushort*)((nint)tray + 160), 128u, GetString((ATL.CSimpleStringW*)text));
        *(int*)((nint)tray + 128) = Shell_NotifyIconW(0u, (_NOTIFYICONDATAW*)((nint)tray + 136));
        *(int*)((nint)tray + 1144) = (int)hWnd;
        *(int*)((nint)p + 180) = (int)tray;
        DestructString(text);
        // The tree is filled before the hidden flag is set and the tray default is chosen.
        DlgRebuildTree(p);
        *(sbyte*)((nint)p + 176) = 1;
        // With the flag set, the tray's default item becomes the restore command 32771.
        DlgUpdateTrayDefaultItem(p);
        // Returning nonzero leaves the choice of focus to the system.
        return 1;
    }

    /// <summary>
    /// Paints the icon centred while the window is minimized.
    /// </summary>
    internal static unsafe void DlgOnPaint(ImpactOPCServerDlg* p)
    {
        // IsIconic returns nonzero only while the window is minimized; otherwise normal painting
        // is used.
        if (IsIconic((HWND__*)(*(int*)((nint)p + 32))) == 0)
        {
            WndDefault((CWnd*)p);
            return;
        }
        CPaintDC* dc = (CPaintDC*)@new(84u);
        PaintDCConstruct(dc, (CWnd*)p);
        // WM_ICONERASEBKGND is sent with the paint DC's handle (+4 of the CPaintDC) so that the
        // background is erased first.
        SendMessageW((HWND__*)(*(int*)((nint)p + 32)), 39u, (uint)(*(int*)((nint)dc + 4)), 0);
        int* rect = stackalloc int[4];
        GetClientRect((HWND__*)(*(int*)((nint)p + 32)), (tagRECT*)rect);
        // Example: with a client width of 100 and SM_CXICON 32, x is (100 - 0 - 32 + 1) / 2 = 34.
        // The + 1 rounds odd differences up.
        int x = (rect[2] - rect[0] - GetSystemMetrics(11) + 1) / 2;
        int y = (rect[3] - rect[1] - GetSystemMetrics(12) + 1) / 2;
        DrawIcon((HDC__*)(*(int*)((nint)dc + 4)), x, y, (HICON__*)(*(int*)((nint)p + 168)));
        PaintDCDestruct(dc);
        delete((void*)dc, 84u);
    }

    /// <summary>
    /// The system menu's About entry (16) opens the About dialog; SC_MINIMIZE hides the window
    /// to the tray; other commands take the default way.
    /// </summary>
    internal static unsafe void DlgOnSysCommand(ImpactOPCServerDlg* p, uint nID, int lParam)
    {
        // The low four bits of a system command are for the system's own use, so they are masked
        // off before comparing with the About ID appended in DlgOnInitDialog.
        if ((nID & 0xFFF0) == 16)
        {
            DlgOnAbout(p);
        }
        else if (nID == 61472)
        {
            *(sbyte*)((nint)p + 176) = 1;
            // The flag is set before the window hides, so the tray's double-click will restore the
            // window.
            DlgUpdateTrayDefaultItem(p);
            WndShowWindow((CWnd*)p, 0);
        }
        else
        {
            WndDefault((CWnd*)p);
        }
    }

    /// <summary>
    /// Keeps the tray menu's default item (+1140 of the tray) in step with the window: the show
    /// command while the window is hidden, none while it is shown.
    /// </summary>
    internal static unsafe void DlgUpdateTrayDefaultItem(ImpactOPCServerDlg* p)
    {
        // A zero tray pointer means the tray is gone (DlgOnExit clears it) or not yet made;
        // nothing is done then.
        int tray = *(int*)((nint)p + 180);
        if (tray != 0)
        {
            *(int*)(tray + 1140) = *(byte*)((nint)p + 176) != 0 ? 32771 : 0;
        }
    }

    /// <summary>
    /// Rebuilds the tree control from the namespace: a top item per device, its inputs below.
    /// </summary>
    internal static unsafe void DlgRebuildTree(ImpactOPCServerDlg* p)
    {
        CTreeCtrl* treeCtrl = (CTreeCtrl*)((nint)p + 192);
        int app = *(int*)((nint)p + 184);
        CItemTree* tree = (CItemTree*)(app + 292);
        // The lock is held for the whole rebuild so that discovery cannot change the namespace
        // mid-walk; uint.MaxValue waits without a time limit.
        CriticalSectionLock((CCriticalSection*)(*(int*)(app + 320)), uint.MaxValue);
        // -65536 is TVI_ROOT: deleting it empties the control. Items are then inserted with
        // TVI_LAST (-65534), so they keep the namespace's order.
        TreeCtrlDeleteItem(treeCtrl, (_TREEITEM*)(-65536));
        for (CItemNode* device = ItemTreeGetRoot(tree); device != null; device = ItemTreeGetNextSibling(tree, device))
        {
            _TREEITEM* branch = TreeCtrlInsertItem(treeCtrl, 1u, GetString((ATL.CSimpleStringW*)((nint)device + 28)), 0, 0, 0u, 0u, 0, (_TREEITEM*)(-65536), (_TREEITEM*)(-65534));
            for (CItemNode* input = ItemTreeGetChild(tree, device); input != null; input = ItemTreeGetNextSibling(tree, input))
            {
                // Inputs go under their device's branch. The text at +28 of each node is its own
                // name, not the dotted full name.
                TreeCtrlInsertItem(treeCtrl, 1u, GetString((ATL.CSimpleStringW*)((nint)input + 28)), 0, 0, 0u, 0u, (int)ItemTreeGetItem(tree, input), branch, (_TREEITEM*)(-65534));
            }
        }
        CriticalSectionUnlock((CCriticalSection*)(*(int*)(app + 320)));
    }

    internal static unsafe void DlgOnAbout(ImpactOPCServerDlg* p)
    {
        CAboutDlg* about = (CAboutDlg*)@new(168u);
        DialogConstruct((CDialog*)about, 100u, (CWnd*)p);
        *(int*)about = (int)aboutVtable;
        // The dialog runs modally, so it can be destroyed and freed as soon as DoModal returns.
        DialogDoModal((CDialog*)about);
        AboutDlgDestruct(about);
        delete((void*)about, 168u);
    }

    internal static unsafe void DlgOnSettings(ImpactOPCServerDlg* p)
    {
        SettingsDialog* settings = (SettingsDialog*)@new(232u);
        DialogConstruct((CDialog*)settings, 130u, (CWnd*)p);
        *(int*)settings = (int)settingsVtable;
        // The button member at +168 is constructed after the base and destroyed before it.
        WndConstruct((CWnd*)((nint)settings + 168));
        DialogDoModal((CDialog*)settings);
        ButtonDestruct((CButton*)((nint)settings + 168));
        DialogDestruct((CDialog*)settings);
        delete((void*)settings, 232u);
    }

    /// <summary>
    /// The exit command: the exit dialog tells that the server is stopping, the tray icon goes,
    /// and the main dialog ends (InitInstance then stops the server).
    /// </summary>
    internal static unsafe void DlgOnExit(ImpactOPCServerDlg* p)
    {
        int app = *(int*)((nint)p + 184);
        ExitDlg* exitDialog = (ExitDlg*)@new(168u);
        DialogConstruct((CDialog*)exitDialog, 131u, (CWnd*)p);
        *(int*)exitDialog = (int)exitVtable;
        // DialogCreate makes the exit dialog modeless, so it stays up after this handler returns.
        // AppInitInstance finds it at app+332 and destroys it.
        DialogCreate((CDialog*)exitDialog, 131u, (CWnd*)p);
        *(int*)(app + 332) = (int)exitDialog;
        CSystemTray* tray = (CSystemTray*)(*(int*)((nint)p + 180));
        // The tray is fully removed here: the animation stops, NIM_DELETE (2) is sent, the added
        // flag at +128 is cleared, and the window is destroyed and freed. The pointer at +180 is
        // zeroed so that DlgUpdateTrayDefaultItem skips it.
        SystemTrayStopAnimation(tray);
        Shell_NotifyIconW(2u, (_NOTIFYICONDATAW*)((nint)tray + 136));
        *(int*)((nint)tray + 128) = 0;
        WndDestroyWindow((CWnd*)tray);
        WndDestruct((CWnd*)tray);
        delete((void*)tray, 1152u);
        *(int*)((nint)p + 180) = 0;
        // OnOK ends the DoModal call in AppInitInstance, which then stops discovery and the
        // server.
        DialogOnOK((CDialog*)p);
    }

    /// <summary>
    /// The tray icon's callback: a right click opens the tray menu (resource 132) at the cursor
    /// with its default item; a double click sends the default command to the main window (at
    /// +1144).
    /// </summary>
    internal static unsafe int SystemTrayOnNotify(CSystemTray* p, uint wParam, int lParam)
    {
        HWND__* target = (HWND__*)(*(int*)((nint)p + 1144));
        // 0x205 is WM_RBUTTONUP and 0x203 is WM_LBUTTONDBLCLK, as passed in lParam by the icon's
        // callback message.
        if (lParam == 0x205)
        {
            CMenu* menu = (CMenu*)@new(8u);
            if (MenuLoadMenu(menu, 132u) != 0)
            {
                HMENU__* popup = GetSubMenu((HMENU__*)(*(int*)((nint)menu + 4)), 0);
                SetMenuDefaultItem(popup, (uint)(*(int*)((nint)p + 1140)), 0u);
                int* point = stackalloc int[2];
                GetCursorPos((tagPOINT*)point);
                // The owner is brought to the front before the menu is shown, and WM_NULL (0) is
                // posted after it, so the menu closes when the user clicks elsewhere. The chosen
                // command reaches the dialog as WM_COMMAND.
                SetForegroundWindow(target);
                TrackPopupMenu(popup, 2u, point[0], point[1], 0, target, null);
                PostMessageW(target, 0u, 0u, 0);
                MenuDestroyMenu(menu);
            }
            delete((void*)menu, 8u);
        }
        else if (lParam == 0x203 && *(int*)((nint)p + 1140) != 0)
        {
            // A double click only acts while a default exists, that is, while the window is
            // hidden, and it sends the restore command 32771.
            SendMessageW(target, 0x111u, (uint)(*(int*)((nint)p + 1140)), 0);
        }
        return 1;
    }

    /// <summary>
    /// The application's setting, whether it starts with the user's session: the value named
    /// ImpactOPCServer under the current user's Run key, holding the program's path.
    /// </summary>
    internal const string RunKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

    internal static unsafe bool AppRunAtStartup(int app)
    {
        HKEY__* key = null;
        uint size = 0;
        bool found;
        fixed (char* run = RunKey)
        fixed (char* name = "ImpactOPCServer")
        {
            // -2147483647 is HKEY_CURRENT_USER and 0x20019 is KEY_READ. A null buffer with a size
            // query only tests whether the value exists, without reading it.
            found = RegOpenKeyExW((HKEY__*)(-2147483647), (ushort*)run, 0u, 0x20019u, &key) == 0 && RegQueryValueExW(key, (ushort*)name, null, null, null, &size) == 0;
        }
        if (key != null)
        {
            RegCloseKey(key);
        }
        return found;
    }

    internal static unsafe void AppRunAtStartup(int app, bool value)
    {
        ATL.CRegKey* key = (ATL.CRegKey*)@new(8u);
        ushort* path = stackalloc ushort[260];
        fixed (char* run = RunKey)
        fixed (char* name = "ImpactOPCServer")
        {
            // 0x20006 is KEY_WRITE. The opened handle is written into the CRegKey's first field,
            // which the later calls use.
            if (RegOpenKeyExW((HKEY__*)(-2147483647), (ushort*)run, 0u, 0x20006u, (HKEY__**)key) == 0)
            {
                if (value)
                {
                    GetModuleFileNameW(null, path, 260u);
                    // The full module path, up to 260 characters, is stored as REG_SZ (1).
                    RegKeySetStringValue(key, (ushort*)name, path, 1u);
                }
                else
                {
                    RegDeleteValueW((HKEY__*)(*(int*)key), (ushort*)name);
                }
            }
        }
        RegKeyClose(key);
        delete((void*)key, 8u);
    }

    /// <summary>
    /// The settings dialog's file-level state, freed at exit.
    /// </summary>
    internal static unsafe void AtExitSettings()
    {
        delete(settingsVtable);
        settingsVtable = null;
    }

    /// <summary>
    /// Sets the icon array's size (+4 the handles, +8 the count, +12 the capacity); nGrowBy -1
    /// keeps the growth as it is.
    /// </summary>
    internal static unsafe void IconArraySetSize(IconArray* p, int nNewSize, int nGrowBy)
    {
        if (nNewSize > *(int*)((nint)p + 12))
        {
            // The buffer grows to exactly nNewSize, with no spare room. Example: count 3 and
            // capacity 4 with a new size of 6 allocates 6 slots and copies 12 bytes; capacity and
            // count become 6. A smaller size only lowers the count and keeps the buffer.
            int* data = (int*)@new((uint)nNewSize * 4);
            if (*(int*)((nint)p + 4) != 0)
            {
                memmove(data, (void*)(*(int*)((nint)p + 4)), (uint)(*(int*)((nint)p + 8)) * 4);
                delete((void*)(*(int*)((nint)p + 4)));
            }
            *(int*)((nint)p + 4) = (int)data;
            *(int*)((nint)p + 12) = nNewSize;
        }
        *(int*)((nint)p + 8) = nNewSize;
    }

    /// <summary>
    /// The one logger (64 bytes: +0 its CCriticalSection, +32 the log file), made on first use
    /// and owned through loggerPtr. The log is ImpactOPCServer.log beside the program.
    /// </summary>
    internal static unsafe ImpactOPCServerLogger* LoggerInstance()
    {
        if (loggerPtr == null)
        {
            loggerPtr = (std.logger_ptr*)@new(4u);
        }
        // The holder and the logger are made in two separate steps. After AtExitDialog resets the
        // holder, a later call would make a new logger.
        if (*(int*)loggerPtr == 0)
        {
            ImpactOPCServerLogger* logger = (ImpactOPCServerLogger*)@new(64u);
            CriticalSectionInit((CCriticalSection*)logger);
            StdioFileConstruct((CStdioFile*)((nint)logger + 32));
            ushort* path = (ushort*)@new(520u);
            GetModuleFileNameW(null, path, 260u);
            string name = new string((char*)path);
            // 0x7001 is write, create and no-truncate in text mode, so an existing log is opened,
            // not emptied.
            StdioFileOpen((CStdioFile*)((nint)logger + 32), Text(name.Substring(0, name.LastIndexOf('/') + 1) + "ImpactOPCServer.log"), 0x7001u);
            LoggerPtrReset(loggerPtr, logger);
        }
        return (ImpactOPCServerLogger*)(*(int*)loggerPtr);
    }

    internal static unsafe void LoggerWrite(ImpactOPCServerLogger* p, ushort* text)
    {
        long* time = stackalloc long[2];
        int* local = stackalloc int[9];
        // The logger's own lock serializes writes from the server's callbacks and the UI thread,
        // so lines do not interleave.
        CriticalSectionLock((CCriticalSection*)p, uint.MaxValue);
        _ftime64_s((__timeb64*)time);
        _localtime64_s((tm*)local, time);
        // local holds the tm fields from tm_sec (0) up to tm_year (5), where the year counts from
        // 1900 and the month from 0. The milliseconds are the ushort at +8 of the __timeb64. For
        // example, hour 9 and minute 5 print as 09:05.
        string line = string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D3} {7}\n", local[5] + 1900, local[4] + 1, local[3], local[2], local[1], local[0], *(ushort*)((nint)time + 8), new string((char*)text));
        fixed (char* chars = line)
        {
            StdioFileWriteString((CStdioFile*)((nint)p + 32), (ushort*)chars);
        }
        CriticalSectionUnlock((CCriticalSection*)p);
    }

    internal static unsafe void LoggerDestruct(ImpactOPCServerLogger* p)
    {
        StdioFileClose((CStdioFile*)((nint)p + 32));
        StdioFileDestruct((CStdioFile*)((nint)p + 32));
        // The OS critical section sits at +8 of the CCriticalSection at +0, as in AppDestruct.
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)((nint)p + 8));
    }

    internal static unsafe void AtExitDialog()
    {
        if (loggerPtr != null)
        {
            // Null is handed to LoggerPtrReset, the same call that installed the logger.
            LoggerPtrReset(loggerPtr, null);
        }
    }
}
