/*
 * Runs the whole program through ProgramRun and checks startup, registration, single-instance
 * handling and logging against its console output, its registry file and its log.
 */
using System.IO;
using Xunit;

public class ApplicationTests
{
    [Fact]
    public void StartRunsTheServerAndEndOfInputStopsIt()
    {
        using (ProgramRun run = new ProgramRun())
        {
            Assert.True(run.SendUntil("show", "server: running"));
            Assert.Contains("tray: ImpactOPCServer", run.Output);
            Assert.Equal(0, run.End());
            // The log line starts with a timestamp to the millisecond and names the server by its
            // CLSID in lowercase braces.
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} OPC server \{3a1c5e27-9f10-4b6d-927c-8e1e634b0a5d\} started", run.Log);
            Assert.Contains("OPC server stopped", run.Log);
        }
    }

    [Fact]
    public void RegServerAndUnregServerChangeTheRegistryAndEnd()
    {
        string folder;
        using (ProgramRun run = new ProgramRun(arguments: "/RegServer"))
        {
            Assert.Equal(0, run.End());
            // Registration writes the same CLSID in upper case under HKEY_CLASSES_ROOT. The
            // missing "started" line shows that /RegServer ends without running the server.
            Assert.Contains("HKEY_CLASSES_ROOT\\CLSID\\{3A1C5E27-9F10-4B6D-927C-8E1E634B0A5D}", File.ReadAllText(run.Registry));
            Assert.Contains("Registered the OPC server", run.Log);
            Assert.DoesNotContain("started", run.Log);
            folder = run.Folder;
        }
        // Reusing the folder keeps the registry file from the first run. The lower-case,
        // dash-prefixed switch is also accepted and removes the CLSID.
        using (ProgramRun run = new ProgramRun(arguments: "-unregserver", folder: folder))
        {
            Assert.Equal(0, run.End());
            Assert.DoesNotContain("CLSID", File.ReadAllText(run.Registry));
        }
    }

    [Fact]
    public void SecondInstanceSaysSoAndEnds()
    {
        using (ProgramRun first = new ProgramRun())
        {
            Assert.True(first.SendUntil("show", "server: running"));
            using (ProgramRun second = new ProgramRun())
            {
                Assert.Equal(0, second.End());
                Assert.Contains("ImpactOPCServer is already running.", second.Output);
                Assert.DoesNotContain("started", second.Log);
            }
            // The first instance still answers after the second one has ended.
            Assert.True(first.SendUntil("show", "server: running"));
        }
    }

    [Fact]
    public void ToolkitMessagesReachTheLogFile()
    {
        using (ProgramRun run = new ProgramRun())
        {
            // Reading an unknown item is enough to connect an OPC client and put "Client
            // connected" into the log.
            Assert.True(run.SendUntil("opc read Nothing.Here", "opc: read"));
            run.End();
            Assert.Contains("Client connected", run.Log);
        }
    }
}
