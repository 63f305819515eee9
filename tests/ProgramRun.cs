using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// Runs the program from its start in a folder of its own (so its log and registry file are the
/// test's), driven through the host's console.
/// </summary>
public sealed class ProgramRun : IDisposable
{
    public readonly string Folder;
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    public string Registry => Path.Combine(Folder, "registry.txt");
    public string Devices => Path.Combine(Folder, "devices.txt");
    public string Log => File.Exists(Path.Combine(Folder, "ImpactOPCServer.log")) ? File.ReadAllText(Path.Combine(Folder, "ImpactOPCServer.log")) : "";

    public ProgramRun(string devices = "", string arguments = "", string folder = null)
    {
        Folder = folder ?? Path.Combine(Path.GetTempPath(), "impactopc-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        string here = Path.GetDirectoryName(typeof(ProgramRun).Assembly.Location);
        foreach (string name in new[] { "ImpactOPCServer.exe", "ImpactOPCServer.exe.config", "VisionSDK.dll", "libImpactHost.so", "ImpactOPCServer.rc.txt" })
        {
            File.Copy(Path.Combine(here, name), Path.Combine(Folder, name), true);
        }
        File.WriteAllText(Devices, devices);
        ProcessStartInfo start = new ProcessStartInfo("mono", "ImpactOPCServer.exe " + arguments)
        {
            WorkingDirectory = Folder,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.EnvironmentVariables["IMPACT_DEVICES"] = Devices;
        start.EnvironmentVariables["IMPACTOPC_REGISTRY"] = Registry;
        process = Process.Start(start);
        process.OutputDataReceived += (sender, line) => { lock (output) { output.AppendLine(line.Data); } };
        process.BeginOutputReadLine();
    }

    public string Output { get { lock (output) { return output.ToString(); } } }

    public void Send(string line)
    {
        process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
    }

    /// <summary>
    /// Sends the command until its answer holds the text (the discovery thread fills the
    /// namespace a moment after the start).
    /// </summary>
    public bool SendUntil(string line, string text)
    {
        for (int i = 0; i < 40; i++)
        {
            int seen = Output.Length;
            Send(line);
            Thread.Sleep(250);
            if (Output.Substring(seen).Contains(text))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ends the input and waits for the program's end; returns its exit code.
    /// </summary>
    public int End()
    {
        process.StandardInput.Close();
        if (!process.WaitForExit(20000))
        {
            process.Kill();
            return -1;
        }
        process.WaitForExit();
        return process.ExitCode;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            End();
        }
    }
}
