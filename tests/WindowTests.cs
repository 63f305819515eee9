/*
 * Drives the program's window and tray menu through console commands and checks what "show"
 * reports. Command 32771 shows the main window and 32772 opens the settings; cmd 1 and cmd 2 press
 * OK and Cancel.
 */
using System.IO;
using Xunit;

public class WindowTests
{
    /// <summary>
    /// Returns the output from the last echo of the given command, marked by "&gt; ", so windows
    /// that were open earlier don't count.
    /// </summary>
    static string Last(ProgramRun run, string line)
    {
        string output = run.Output;
        return output.Substring(output.LastIndexOf("> " + line));
    }

    [Fact]
    public void CloseHidesToTheTrayAndTheShowCommandRestores()
    {
        using (ProgramRun run = new ProgramRun())
        {
            Assert.True(run.SendUntil("show", "server: running"));
            // The server starts without showing its dialog.
            Assert.DoesNotContain("dialog 102", run.Output);
            run.Send("tray");
            run.Send("cmd 32771");
            Assert.True(run.SendUntil("show", "window \"ImpactOPCServer\" (dialog 102)"));
            // Closing hides the dialog while the server keeps running.
            run.Send("close");
            Assert.True(run.SendUntil("show", "server: running"));
            Assert.DoesNotContain("dialog 102", Last(run, "show"));
            run.Send("tray");
            Assert.True(run.SendUntil("show", "32771 &Show ImpactOPCServer (default)"));
            // System command 16 opens the About box, and cmd 1 closes it.
            run.Send("sys 16");
            Assert.True(run.SendUntil("show", "window \"About ImpactOPCServer\" (dialog 100)"));
            run.Send("cmd 1");
            Assert.True(run.SendUntil("show", "server: running"));
            Assert.DoesNotContain("dialog 100", Last(run, "show"));
        }
    }

    [Fact]
    public void SettingIsStoredOnOkLeftOnCancelAndReadAtNextStart()
    {
        string folder;
        using (ProgramRun run = new ProgramRun())
        {
            run.Send("tray");
            run.Send("cmd 32772");
            // Clicking 1023 and then pressing Cancel (cmd 2) leaves no Run value in the registry
            // file.
            run.Send("click 1023");
            run.Send("cmd 2");
            Assert.True(run.SendUntil("show", "server: running"));
            Assert.False(File.Exists(run.Registry) && File.ReadAllText(run.Registry).Contains("Run"));
            run.Send("tray");
            run.Send("cmd 32772");
            // The checkbox is still unchecked, so Cancel left the setting off.
            Assert.True(run.SendUntil("show", "checkbox 1023 [ ]"));
            run.Send("click 1023");
            run.Send("cmd 1");
            Assert.Equal(0, run.End());
            // OK writes a Run value naming the program's path in its folder.
            Assert.Contains("CurrentVersion\\Run\tImpactOPCServer\tREG_SZ\t" + run.Folder + "/ImpactOPCServer.exe", File.ReadAllText(run.Registry));
            folder = run.Folder;
        }
        // The same folder keeps the registry file, so the new run reads the stored setting.
        using (ProgramRun run = new ProgramRun(folder: folder))
        {
            run.Send("tray");
            run.Send("cmd 32772");
            Assert.True(run.SendUntil("show", "checkbox 1023 [x]"));
            run.Send("click 1023");
            run.Send("cmd 1");
            Assert.Equal(0, run.End());
            // Unchecking the box and pressing OK removes the Run value.
            Assert.DoesNotContain("Run", File.ReadAllText(run.Registry));
        }
    }

    [Fact]
    public void TrayExitRemovesTheIconAndEndsTheProgram()
    {
        using (ProgramRun run = new ProgramRun())
        {
            Assert.True(run.SendUntil("show", "tray: ImpactOPCServer"));
            run.Send("tray");
            // The exit command from the tray menu stops the server and ends the program.
            run.Send("cmd 57665");
            run.Send("show");
            Assert.Equal(0, run.End());
            Assert.Contains("OPC server stopped", run.Log);
            // The "show" sent after the exit was never echoed.
            Assert.DoesNotContain("> show", run.Output.Substring(run.Output.IndexOf("cmd 57665")));
        }
    }
}
