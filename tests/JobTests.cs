/*
 * Runs the built 001_part and 002_WindowsService programs under mono and checks both their console
 * output and the lines each run appended to the day's log file. ServiceTests share one 33-second
 * service run through the ServiceRun class fixture. The missing-updater test makes its own short
 * run, with the updater file renamed, and puts the file back afterwards.
 */
using System.Diagnostics;
using Xunit;

public record Result(int ExitCode, string[] Output, string[] Logged);

public static class Run
{
    // Runs a built program with mono in a terminal through script, for Control+C (exec: a shell left
    // between would end with 130), and reads only this run's lines of the day's log file.
    public static Result Mono(string part, string exe, string log, int controlCAfterMs = 0)
    {
        // The log path is CommonApplicationData/InstallerDemo/logs/, then the given prefix,
        // today's date as yyyyMMdd and .txt.
        log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "InstallerDemo", "logs", $"{log}{DateTime.Now:yyyyMMdd}.txt");
        // The current length is the offset where this run's lines will start; it is 0 when the
        // file does not exist yet.
        var before = File.Exists(log) ? new FileInfo(log).Length : 0;
        var bin = AppContext.BaseDirectory;
        // Four levels up from the test output folder is the folder that holds the parts. The name
        // of the folder above the test output folder is reused to find the part's own net48 build.
        exe = Path.GetFullPath(Path.Combine(bin, "../../../..", part, "bin", new DirectoryInfo(bin).Parent!.Name, "net48", exe));
        // -q keeps script quiet, -f flushes output as it comes, -e returns the child's exit code,
        // and the typescript is thrown into /dev/null.
        var info = new ProcessStartInfo("script", $"-qfec \"exec mono '{exe}'\" /dev/null") { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.Environment["NO_COLOR"] = "1";
        using var process = Process.Start(info)!;
        // Output is read while the program runs, so a full pipe cannot block it before
        // WaitForExit.
        var output = process.StandardOutput.ReadToEndAsync();
        if (controlCAfterMs > 0)
        {
            Thread.Sleep(controlCAfterMs);
            // The Control+C byte typed into the terminal makes it send SIGINT to the program.
            process.StandardInput.Write("\x03");
            process.StandardInput.Flush();
        }
        process.WaitForExit();
        // ReadWrite sharing lets the file be opened even if the logger still holds it.
        using var logged = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) { Position = before };
        return new Result(process.ExitCode, Lines(output.Result), Lines(new StreamReader(logged).ReadToEnd()));
    }

    /// <summary>
    /// Terminal output ends lines with CR LF, so the CRs are dropped; a trailing newline leaves a
    /// last empty entry.
    /// </summary>
    static string[] Lines(string text) => text.Replace("\r", "").Split('\n');
}

public class AppTests
{
    [Fact]
    public void App_PrintsAndLogsItsLinesWithTheAccount()
    {
        var run = Run.Mono("001_part", "part.exe", "applogs");
        Assert.Equal(0, run.ExitCode);
        Assert.Contains("Hello, World!", run.Output);
        foreach (var line in new[] { "Starting app", $"v2 User: {Environment.UserName}", "Closing app" })
        {
            // The console form is matched from "DBG] ", the file form with its opening bracket.
            Assert.Contains(run.Output, l => l.EndsWith(" DBG] " + line));
            Assert.Contains(run.Logged, l => l.EndsWith(" [DBG] " + line));
        }
    }
}

// One run of the service, stopped with Control+C after UpdaterService's second tick.
public class ServiceRun
{
    /// <summary>
    /// 33 s covers the first updater tick at start and the second one 30 s later, so two launches
    /// are expected.
    /// </summary>
    public readonly Result Result = Run.Mono("002_WindowsService", "WindowsService.exe", "servicelogs", 33000);
}

public class ServiceTests : IClassFixture<ServiceRun>
{
    readonly Result _run;

    public ServiceTests(ServiceRun run) => _run = run.Result;

    [Fact]
    public void Host_RunsTheNamedServiceUntilControlCThenExitsWithZero()
    {
        const string running = "INF] The InstallerDemo_Debug service (InstallerDemo Windows Service (Debug)";
        Assert.Equal(0, _run.ExitCode);
        Assert.Contains(_run.Output, l => l.Contains(running));
        Assert.Contains(_run.Logged, l => l.Contains(running));
        var stopped = Array.FindIndex(_run.Output, l => l.EndsWith("INF] The InstallerDemo_Debug service stopped"));
        // The host's "stopped" line must come after the service's own, because the host logs it
        // only after Stop returns.
        Assert.True(stopped > Array.FindIndex(_run.Output, l => l.EndsWith("DBG] Service stopped")));
    }

    [Fact]
    public void DummyService_LogsItsStartWithTheAccountAndItsStop()
    {
        foreach (var line in new[] { "Service started", "Service started v2", $"User: {Environment.UserName}", "Service stopped" })
        {
            Assert.Contains(_run.Output, l => l.EndsWith(" DBG] " + line));
            Assert.Contains(_run.Logged, l => l.EndsWith(" [DBG] " + line));
        }
    }

    [Fact]
    public void UpdaterService_LaunchesTheUpdaterAtStartAndAfterThirtySeconds()
    {
        const string executing = @"v4 Executing process normally. Filename: C:\Program Files (x86)\Dummy\InstallerDemo\InstallerDemoUpdater.exe";
        Assert.Equal(2, _run.Output.Count(l => l.EndsWith(executing)));
        Assert.Equal(2, _run.Logged.Count(l => l.EndsWith(executing)));
        Assert.Equal(2, _run.Output.Count(l => l.EndsWith("started with: /silentall -nofreqcheck")));
    }

    [Fact]
    public void UpdaterService_LogsAMissingUpdaterAndRunsOn()
    {
        var updater = "/Program Files (x86)/Dummy/InstallerDemo/InstallerDemoUpdater.exe";
        // Renaming the updater makes its launch fail; the finally block restores it even when an
        // assertion fails.
        File.Move(updater, updater + "~");
        try
        {
            // Three seconds is long enough for the launch at start only.
            var run = Run.Mono("002_WindowsService", "WindowsService.exe", "servicelogs", 3000);
            Assert.Equal(0, run.ExitCode);
            Assert.Contains(run.Logged, l => l.Contains(" [ERR] Failed to start the updater."));
        }
        finally
        {
            File.Move(updater + "~", updater);
        }
    }
}
