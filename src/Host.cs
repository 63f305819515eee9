using System.Runtime.InteropServices;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ImpactOPCServer.Tests")]

internal partial class Module1
{
    /// <summary>
    /// The one entry through which the host calls a 4-byte managed function pointer: sig is
    /// argc * 3 + the return kind (0 void, 1 int, 2 pointer), every argument 32 bits.
    /// </summary>
    internal delegate int HostDispatch(int fn, int sig, int a0, int a1, int a2, int a3, int a4);

    internal static readonly HostDispatch dispatcher = Dispatch;

    [DllImport("ImpactHost", EntryPoint = "HostSetDispatcher")]
    internal static extern void HostSetDispatcher(HostDispatch dispatch);

    internal static unsafe int Dispatch(int fn, int sig, int a0, int a1, int a2, int a3, int a4)
    {
        nint f = (nint)(uint)fn;
        switch (sig)
        {
        case 0:
            ((delegate*<void>)f)();
            return 0;
        case 3:
            ((delegate*<nint, void>)f)(a0);
            return 0;
        case 4:
            return ((delegate*<nint, int>)f)(a0);
        case 5:
            return (int)((delegate*<nint, nint>)f)(a0);
        case 6:
            ((delegate*<nint, nint, void>)f)(a0, a1);
            return 0;
        case 7:
            return ((delegate*<nint, nint, int>)f)(a0, a1);
        case 9:
            ((delegate*<nint, nint, nint, void>)f)(a0, a1, a2);
            return 0;
        case 10:
            return ((delegate*<nint, nint, nint, int>)f)(a0, a1, a2);
        case 12:
            ((delegate*<nint, nint, nint, nint, void>)f)(a0, a1, a2, a3);
            return 0;
        case 13:
            return ((delegate*<nint, nint, nint, nint, int>)f)(a0, a1, a2, a3);
        case 16:
            return ((delegate*<nint, nint, nint, nint, nint, int>)f)(a0, a1, a2, a3, a4);
        }
        return 0;
    }

    /// <summary>
    /// A table of 4-byte function pointers in the host's low memory: a vtable or message map.
    /// </summary>
    internal static unsafe int* TableNew(params int[] entries)
    {
        int* table = (int*)@new((uint)entries.Length * 4);
        for (int i = 0; i < entries.Length; i++)
        {
            table[i] = entries[i];
        }
        return table;
    }

    /// <summary>
    /// A message map (+0 base map, +4 entries) over entries of six ints: message, code, id, last
    /// id, signature, handler; a zero entry ends them.
    /// </summary>
    internal static unsafe AFX_MSGMAP* MessageMapNew(params int[] entries)
    {
        int[] all = new int[entries.Length + 6];
        entries.CopyTo(all, 0);
        int* map = TableNew(0, (int)TableNew(all));
        return (AFX_MSGMAP*)map;
    }
}
