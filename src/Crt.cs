// The C++/CLI runtime's module support types and the enums the module uses.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
    /// <summary>
    /// Marks how far module initialization has gone; ModuleTests expects initializedPerAppDomain to
    /// read Finished once LanguageSupportInitialize has completed.
    /// </summary>
    internal enum Progress
    {
        NotStarted,
        Started,
        Finished
    }

    internal struct LanguageSupport { }

    internal struct StringRoot { }

    internal class ThisModule { }

    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message) : base(message) { }

        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// A second exception kept beside InnerException, so a failure raised while handling a load
        /// failure keeps both exceptions.
        /// </summary>
        internal Exception NestedException;

        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }

    /// <summary>
    /// Holds the module's unload handlers and runs them, last added first, once when the process
    /// exits.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// The only instance, created when the type is first used, so the ProcessExit subscription
        /// in the private constructor happens once per process.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        private ModuleUninitializer()
        {
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(SingletonDomainUnload);
        }

        internal void AddHandler(EventHandler handler)
        {
            Push(handler);
        }

        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            // Each handler is popped before it runs, so the stack ends empty and a later call runs
            // nothing. A handler added during the loop is popped and run in the same pass.
            while (Count != 0)
            {
                ((EventHandler)Pop())(source, arguments);
            }
        }
    }
}

namespace ImpactOPCErrorCodes
{
    internal enum ImpactErrorCode
    {
        OPC_S_OK = 0,
        /// <summary>
        /// Signed forms of the HRESULTs 0xC0040007 and 0xC0040004. OpcClientTests expects
        /// 0xC0040007 back when validating an unknown item.
        /// </summary>
        OPC_E_UNKNOWNITEMID = -1073479673,
        OPC_E_BADTYPE = -1073479676,
        E_FAIL = -2147467259
    }
}

internal enum __scrt_native_startup_state
{
    uninitialized,
    initializing,
    initialized
}

internal enum tagOPCNAMESPACETYPE
{
    OPC_NS_HIERARCHIAL = 1,
    OPC_NS_FLAT = 2
}

internal enum tagOPCSERVERSTATE
{
    /// <summary>
    /// The later members count on from 1, so OPC_STATUS_TEST is 5.
    /// </summary>
    OPC_STATUS_RUNNING = 1,
    OPC_STATUS_FAILED,
    OPC_STATUS_NOCONFIG,
    OPC_STATUS_SUSPENDED,
    OPC_STATUS_TEST
}

internal enum Impact__OPCDataType
{
    /// <summary>
    /// The device text the tests feed in gives an input's type by these numbers; for example,
    /// "input;PartCount;2;42" is an Int.
    /// </summary>
    Bool = 1,
    Int,
    Double,
    String
}
