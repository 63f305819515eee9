using System;
using System.Runtime.InteropServices;
using System.Security;
using CrtImplementationDetails;

internal partial class Module1
{
    /// <summary>
    /// Appdomains that have loaded the module; the last one out uninitializes the default domain.
    /// </summary>
    internal static int appDomainCount;

    /// <summary>
    /// Per-process initialization done (the process exit list exists).
    /// </summary>
    internal static bool perProcessInitialized;

    /// <summary>
    /// Native initialization done.
    /// </summary>
    internal static bool nativeInitialized;

    /// <summary>
    /// Native initialization done by this module, so _cexit runs at the end.
    /// </summary>
    internal static bool nativeInitializedByModule;

    /// <summary>
    /// The default domain entered its initialization, so it is uninitialized at the end.
    /// </summary>
    internal static bool defaultDomainEntered;

    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

    /// <summary>
    /// The process exit list: begin and end kept encoded, capacity in entries.
    /// </summary>
    internal static unsafe void* __onexitbegin_m;

    internal static unsafe void* __onexitend_m;

    internal static uint __exit_list_size_m;

    /// <summary>
    /// The staged initialization. Each stage names itself in the error text first, so a failure
    /// is reported with the stage it happened in.
    /// </summary>
    internal unsafe static void InitializeStages(LanguageSupport* p)
    {
        StringRootAssign((StringRoot*)p, "The C++ module failed to load during vtable initialization.\n");
        initializedVtables = Progress.Started;
        VtablesInitialize();
        initializedVtables = Progress.Finished;
        isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
        if (isDefaultDomain)
        {
            InitializeDefaultAppDomain(p);
        }
        StringRootAssign((StringRoot*)p, "The C++ module failed to load during native initialization.\n");
        initializedNative = Progress.Started;
        if (HasNativeInitializers() && !nativeInitialized)
        {
            __scrt_current_native_startup_state = __scrt_native_startup_state.initializing;
            nativeInitializedByModule = true;
            __scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
            nativeInitialized = true;
        }
        initializedNative = Progress.Finished;
        StringRootAssign((StringRoot*)p, "The C++ module failed to load during process initialization.\n");
        initializedPerProcess = Progress.Started;
        if (HasPerProcessInitializers() && !perProcessInitialized)
        {
            _initatexit_m();
            perProcessInitialized = true;
        }
        initializedPerProcess = Progress.Finished;
        StringRootAssign((StringRoot*)p, "The C++ module failed to load during appdomain initialization.\n");
        initializedPerAppDomain = Progress.Started;
        _initatexit_app_domain();
        RegisterAtExitBrowser();
        RegisterAtExitDialog();
        RegisterAtExitSettings();
        appDomainInitialized = 1;
        initializedPerAppDomain = Progress.Finished;
        InitializeUninitializer(p);
    }

    /// <summary>
    /// The default domain enters once, while it still needs its native or per-process part.
    /// </summary>
    internal static void EnterDefaultDomain()
    {
        if (NeedsInitialization())
        {
            defaultDomainEntered = true;
        }
    }

    /// <summary>
    /// The module has per-process initializers (its process exit list).
    /// </summary>
    internal static bool HasPerProcessInitializers()
    {
        return true;
    }

    /// <summary>
    /// The module has native initializers.
    /// </summary>
    internal static bool HasNativeInitializers()
    {
        return true;
    }

    internal unsafe static void LeaveDefaultDomain()
    {
        if (NeedsUninitialization())
        {
            UninitializeDefaultDomain(null);
        }
    }

    internal unsafe static int _atexit_m(delegate*<void> func)
    {
        fixed (uint* size = &__exit_list_size_m)
        fixed (void** end = &__onexitend_m)
        fixed (void** begin = &__onexitbegin_m)
        {
            return _atexit_helper(func, size, end, begin);
        }
    }

    internal unsafe static void _exit_callback()
    {
        fixed (void** end = &__onexitend_m)
        fixed (void** begin = &__onexitbegin_m)
        {
            ExitListRun(begin, end);
        }
        __exit_list_size_m = 0;
    }

    internal unsafe static void _app_exit_callback()
    {
        fixed (void** end = &__onexitend_app_domain)
        fixed (void** begin = &__onexitbegin_app_domain)
        {
            ExitListRun(begin, end);
        }
        __exit_list_size_app_domain = 0;
    }

    /// <summary>
    /// Calls the 4-byte entries of an encoded exit list from the last to the first, then frees it.
    /// </summary>
    internal unsafe static void ExitListRun(void** __ponexitbegin_e, void** __ponexitend_e)
    {
        if (*(int*)__ponexitbegin_e == 0)
        {
            return;
        }
        int* begin = (int*)DecodePointer((void*)(*(int*)__ponexitbegin_e));
        int* end = (int*)DecodePointer((void*)(*(int*)__ponexitend_e));
        *(int*)__ponexitbegin_e = 0;
        *(int*)__ponexitend_e = 0;
        while (--end >= begin)
        {
            if (*end != 0)
            {
                ((delegate*<void>)(nint)(uint)(*end))();
            }
        }
        Marshal.FreeHGlobal(new IntPtr(begin));
    }

    [SecurityCritical]
    internal unsafe static void StoreLockObject(object value)
    {
        lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static object GetLockObject()
    {
        ValueType handle = GetLockHandle();
        if (handle == null)
        {
            return null;
        }
        return ((GCHandle)handle).Target;
    }

    internal unsafe static void FreeLockObject()
    {
        ValueType handle = GetLockHandle();
        if (handle != null)
        {
            ((GCHandle)handle).Free();
            lockHandle = null;
        }
    }

    /// <summary>
    /// The start: the module's initialization, then the application as MFC's WinMain runs it:
    /// InitInstance, and the exit path when it returns 0. The unload runs when the process exits.
    /// </summary>
    [STAThread]
    internal unsafe static int Main(string[] args)
    {
        LanguageSupport* languageSupport = (LanguageSupport*)@new(4u);
        LanguageSupportConstruct(languageSupport);
        LanguageSupportInitialize(languageSupport);
        LanguageSupportDestruct(languageSupport);
        delete((void*)languageSupport, 4u);
        CImpactOPCServerApp* app = AppConstruct((CImpactOPCServerApp*)@new(336u));
        int result = 0;
        if (((delegate*<CImpactOPCServerApp*, int>)(nint)appVtable[1])(app) == 0)
        {
            result = ((delegate*<CImpactOPCServerApp*, int>)(nint)appVtable[2])(app);
        }
        AppDestruct(app);
        delete((void*)app, 336u);
        return result;
    }
}
