/*
 * Keeps the server's list of camera devices current from a background thread. DiscoveryStart
 * allocates a 40-byte block holding a stop event, a handle to the managed Thread and the
 * application pointer, stores it at application offset 316, and starts a thread that runs
 * DiscoveryRun. DiscoveryStop reads the same slot to signal, join and free that block, so Start
 * must come before Stop. DiscoveryRun passes each VisionDevice.Discover result to DiscoverDevices.
 * DiscoverDevices merges every device into the application's linked device list under the critical
 * section at offset 320, registers it in the namespace at offset 292, and posts a refresh to the
 * main window.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using VisionSDK;

internal partial class Module1
{
    [DllImport("mfc140u.dll", EntryPoint = "StdioFileOpen", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StdioFileOpen(CStdioFile* p0, ushort* p1, uint p2);

    [DllImport("mfc140u.dll", EntryPoint = "StdioFileWriteString", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StdioFileWriteString(CStdioFile* p0, ushort* p1);

    [DllImport("mfc140u.dll", EntryPoint = "StdioFileClose", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StdioFileClose(CStdioFile* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "SetEvent", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetEvent(void* p0);

    [DllImport("KERNEL32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint WaitForSingleObject(void* p0, uint p1);

    /// <summary>
    /// The discovery thread (40 bytes: +0 its stop event, +32 the thread's GCHandle, +36 the
    /// application), started with the server.
    /// </summary>
    internal static unsafe void DiscoveryStart(CImpactOPCServerApp* app)
    {
        DiscoveryThread* p = (DiscoveryThread*)@new(40u);
        EventConstruct((CEvent*)p, 0, 1, null, null);
        *(int*)((nint)p + 36) = (int)app;
        Thread thread = new Thread(() => DiscoveryRun(p));
        // A background thread doesn't keep the process alive if DiscoveryStop is never reached.
        thread.IsBackground = true;
        *(int*)((nint)p + 32) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(thread));
        *(int*)((nint)app + 316) = (int)p;
        thread.Start();
    }

    internal static unsafe void DiscoveryStop(CImpactOPCServerApp* app)
    {
        DiscoveryThread* p = (DiscoveryThread*)(*(int*)((nint)app + 316));
        // Offset 4 is read as the stop event's handle. Setting it makes the thread's next wait
        // return 0, which ends its loop.
        SetEvent((void*)(*(int*)((nint)p + 4)));
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)((nint)p + 32)));
        ((Thread)handle.Target).Join();
        handle.Free();
        EventDestruct((CEvent*)p);
        // The thread is gone by now, so the block is torn down, and the application's slot is
        // cleared to 0 below.
        DiscoveryThreadDestruct(p);
        delete((void*)p, 40u);
        *(int*)((nint)app + 316) = 0;
    }

    /// <summary>
    /// Asks the VisionSDK for devices every two seconds until the stop event is set.
    /// </summary>
    internal static unsafe void DiscoveryRun(DiscoveryThread* p)
    {
        // Discovery runs once before the first wait, so devices appear at startup without a
        // two-second delay. The wait returns 0 only when the stop event is set; a 2000 ms timeout
        // gives a nonzero result and another round.
        do
        {
            DiscoverDevices((CImpactOPCServerApp*)(*(int*)((nint)p + 36)), VisionDevice.Discover());
        }
        while (WaitForSingleObject((void*)(*(int*)((nint)p + 4)), 2000u) != 0);
    }

    /// <summary>
    /// Keeps each device in the ImpactList (a device with the same name and address is updated
    /// in place), adds it to the namespace, then asks the main window to refresh its tree.
    /// </summary>
    internal static unsafe void DiscoverDevices(CImpactOPCServerApp* app, VisionDevice[] devices)
    {
        CCriticalSection* lockObject = (CCriticalSection*)(*(int*)((nint)app + 320));
        foreach (VisionDevice device in devices)
        {
            // A 272-byte scratch holder built from the device: the device root at 0, the name
            // string at 4, the address string at 28 and the tool input list at 204. It is copied
            // into the list or used for an update, then destroyed at the end of the iteration.
            CapableImpactHolder* found = (CapableImpactHolder*)@new(272u);
            VisionDeviceRootConstruct((VisionDeviceRoot*)found);
            VisionDeviceRootAssign((VisionDeviceRoot*)found, device);
            WStringTidyInit((std.wstring*)((nint)found + 4));
            WStringTidyInit((std.wstring*)((nint)found + 28));
            fixed (char* name = device.Name)
            fixed (char* address = device.Address)
            {
                WStringAssignChars((std.wstring*)((nint)found + 4), (ushort*)name, (uint)device.Name.Length);
                WStringAssignChars((std.wstring*)((nint)found + 28), (ushort*)address, (uint)device.Address.Length);
            }
            std.tool_input_list* inputs = (std.tool_input_list*)NodeListValConstruct((std.node_list_val*)((nint)found + 204));
            for (int i = 0; i < device.OPCToolInputs.Length; i++)
            {
                fixed (char* name = device.OPCToolInputs[i].Name)
                {
                    // Each input is appended with its name, its data type and its index i in the
                    // device's array.
                    ToolInputListAppend(inputs, (ushort*)name, (uint)device.OPCToolInputs[i].Name.Length, device.OPCToolInputs[i].DataType, i);
                }
            }
            // A uint.MaxValue timeout waits without limit. The search, the insert or update and
            // the namespace registration all happen under this one lock.
            CriticalSectionLock(lockObject, uint.MaxValue);
            // The list at offset 300 is circular with a sentinel head. A node's word at 0 points
            // to the next node and its word at 4 to the previous one, and its device data starts
            // at 8, so entry+12 and entry+36 are the node's name and address.
            uint listHead = (uint)(*(int*)((nint)app + 300));
            uint entry = (uint)(*(int*)listHead);
            while (entry != listHead && !(WStringEquals((std.wstring*)(entry + 12), (std.wstring*)((nint)found + 4)) && WStringEquals((std.wstring*)(entry + 36), (std.wstring*)((nint)found + 28))))
            {
                entry = (uint)(*(int*)entry);
            }
            // No node matched on both name and address, so the holder is copied into a new node,
            // which is linked in before the head (at the tail) and the count at offset 304 is
            // raised. For example, with one node N in the list, the new node takes N as its
            // previous node, becomes N's next node, and becomes the head's previous node.
            if (entry == listHead)
            {
                entry = (uint)ImpactListAllocate(null, 1u);
                ImpactNodeConstruct(null, (OPCCapableImpact*)(entry + 8), (OPCCapableImpact*)found);
                *(int*)entry = (int)listHead;
                *(int*)(entry + 4) = *(int*)(listHead + 4);
                *(int*)(*(int*)(listHead + 4)) = (int)entry;
                *(int*)(listHead + 4) = (int)entry;
                *(int*)((nint)app + 304) = *(int*)((nint)app + 304) + 1;
            }
            else
            {
                // A known device keeps its node, and only its device data and tool inputs are
                // replaced. A repeat discovery with the same name and address therefore leaves the
                // count unchanged.
                VisionDeviceRootAssign((VisionDeviceRoot*)(entry + 8), device);
                CapableImpactSetToolInputs((OPCCapableImpact*)(entry + 8), inputs);
            }
            // Called for new and existing devices alike, so a changed input type reaches the
            // namespace; DeviceTests shows this still leaves one branch per device.
            NamespaceAddImpact((OPCNamespace*)((nint)app + 292), (OPCCapableImpact*)(entry + 8));
            CriticalSectionUnlock(lockObject);
            CapableImpactHolderDestruct(found);
            delete((void*)found, 272u);
        }
        // A null window at offset 328 means no refresh is posted. With an empty device array the
        // loop does nothing, but the refresh is still posted.
        ImpactOPCServerDlg* dialog = (ImpactOPCServerDlg*)(*(int*)((nint)app + 328));
        if (dialog != null)
        {
            PostMessageW((HWND__*)(*(int*)((nint)dialog + 32)), *refreshMessage, 0u, 0);
        }
    }

    internal static unsafe bool WStringEquals(std.wstring* p, std.wstring* _Right)
    {
        // Offset 16 holds the string length. Lengths are compared first, so CompareWChars runs
        // only on strings of equal size.
        uint size = (uint)(*(int*)((nint)p + 16));
        return size == (uint)(*(int*)((nint)_Right + 16)) && CompareWChars(WStringData(p), WStringData(_Right), size) == 0;
    }
}
