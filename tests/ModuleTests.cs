/*
 * Drives the module's start-up and shutdown code: exit-function registration and the
 * reference-counted lock object, both of which are kept in Module1 statics.
 */
using System.Collections.Generic;
using CrtImplementationDetails;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class ModuleTests
{
    /// <summary>
    /// Records the order in which the exit functions ran.
    /// </summary>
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
        // 3 from the module and 40 more: the list grows past its first 32 entries.
        for (int i = 0; i < 40; i++)
        {
            // Entries cycle through Exit0, Exit1 and Exit2 by i % 3.
            Assert.Equal(0, Module1._atexit_m(i % 3 == 0 ? &Exit0 : i % 3 == 1 ? &Exit1 : &Exit2));
        }
        Assert.Equal(64u, Module1.__exit_list_size_m);
        // The second DomainUnload call adds nothing to ran, so each entry runs exactly once.
        Module1.DomainUnload(null, null);
        Module1.DomainUnload(null, null);
        List<int> expected = new List<int>();
        // The expected order is the reverse of registration: i = 39 gives 0, 38 gives 2, 37 gives
        // 1, and so on down to i = 0.
        for (int i = 39; i >= 0; i--)
        {
            expected.Add(i % 3);
        }
        Assert.Equal(expected, ran);
        // AtExitSettings and AtExitBrowser ran after the later entries: the settings and browser
        // tables are gone.
        Assert.True(Module1.browserVtable == null && Module1.settingsVtable == null);
        // The unload also releases the exit list itself.
        Assert.True(Module1.__onexitbegin_m == null);
    }

    [Fact]
    public void LockObjectLivesWhileReferenced()
    {
        // The process-wide lock state is saved here and put back at the end, so the test can start
        // from no lock.
        void* savedHandle = Module1.lockHandle;
        int savedCount = Module1.lockRefCount;
        Module1.lockHandle = null;
        Module1.lockRefCount = 0;
        Assert.True(Module1.InitializeLock());
        object first = Module1.GetLockObject();
        // A second initialization keeps the same object and raises the count to 2.
        Assert.True(Module1.InitializeLock());
        Assert.Same(first, Module1.GetLockObject());
        Module1.ReleaseLock();
        // One release leaves the lock in place while the count is still above 0.
        Assert.True(Module1.IsLockInitialized());
        Module1.ReleaseLock();
        Assert.False(Module1.IsLockInitialized());
        Assert.False(Module1.TryEnterLock());
        Module1.lockHandle = savedHandle;
        Module1.lockRefCount = savedCount;
    }
}
