using System.Collections.Generic;
using System.Runtime.InteropServices;
using CrtImplementationDetails;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class ModuleTests
{
    static readonly List<int> ran = new List<int>();

    static void Exit0() { ran.Add(0); }
    static void Exit1() { ran.Add(1); }
    static void Exit2() { ran.Add(2); }

    [Fact]
    public void InitializationRegistersExitFunctionsAndUnloadRunsThemOnceInReverse()
    {
        LanguageSupport* p = (LanguageSupport*)Module1.@new(4u);
        Module1.LanguageSupportConstruct(p);
        Module1.LanguageSupportInitialize(p);
        Assert.Equal(Progress.Finished, Module1.initializedPerAppDomain);
        Assert.True(Module1.browserVtable != null && Module1.settingsVtable != null);
        Module1.aht();
        Assert.NotEqual(0, *(int*)Module1.loggerPtr);
        // 3 from the module and 40 more: the list grows past its first 32 entries.
        delegate*<void>[] functions = { &Exit0, &Exit1, &Exit2 };
        for (int i = 0; i < 40; i++)
        {
            Assert.Equal(0, Module1._atexit_m(functions[i % 3]));
        }
        Assert.Equal(64u, Module1.xq);
        Module1.DomainUnload(null, null);
        Module1.DomainUnload(null, null);
        List<int> expected = new List<int>();
        for (int i = 39; i >= 0; i--)
        {
            expected.Add(i % 3);
        }
        Assert.Equal(expected, ran);
        // anf, ahq and acr ran after the later entries: the settings and browser tables and the
        // logger are gone.
        Assert.True(Module1.browserVtable == null && Module1.settingsVtable == null);
        Assert.Equal(0, *(int*)Module1.loggerPtr);
        Assert.True(Module1.xp == null);
    }

    [Fact]
    public void EncodedPointerSurvivesAFourByteStore()
    {
        void* block = Marshal.AllocHGlobal(16).ToPointer();
        int stored = (int)Module1.EncodePointer(block);
        Assert.True(Module1.DecodePointer((void*)stored) == block);
        Marshal.FreeHGlobal(new System.IntPtr(block));
    }

    [Fact]
    public void LockObjectLivesWhileReferenced()
    {
        void* savedHandle = Module1.lockHandle;
        int savedCount = Module1.lockRefCount;
        Module1.lockHandle = null;
        Module1.lockRefCount = 0;
        Assert.True(Module1.InitializeLock());
        object first = Module1.aqn();
        Assert.True(Module1.InitializeLock());
        Assert.Same(first, Module1.aqn());
        Module1.ReleaseLock();
        Assert.True(Module1.IsLockInitialized());
        Module1.ReleaseLock();
        Assert.False(Module1.IsLockInitialized());
        Assert.False(Module1.TryEnterLock());
        Module1.lockHandle = savedHandle;
        Module1.lockRefCount = savedCount;
    }
}
