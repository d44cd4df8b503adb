/*
 * Sets up a Serilog logger that writes to the console and to a file under the common application
 * data folder, then hands control to Topshelf to install or run the combined service as
 * LocalSystem. Topshelf's result becomes the process exit code, and the logger is flushed on every
 * exit path.
 */
using System;
using System.IO;
using ELVIREN.InstallerDemo.WindowsService;
using Serilog;
using Serilog.Events;
using Topshelf;

class Program
{
    static void Main(string[] args)
    {
        var logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "InstallerDemo", "logs");
        var logPath = Path.Combine(logDir, "servicelogs.txt");
        // The file sink starts a new file each day, limits each file to 1 GiB (1,073,741,824
        // bytes) and keeps 31 files.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Verbose()
            .WriteTo.File(logPath, LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1_073_741_824, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31)
            .WriteTo.Console(LogEventLevel.Verbose, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        try
        {
            var rc = HostFactory.Run(x =>
            {
                x.Service<InstallerDemoService>();
                x.RunAsLocalSystem();
                x.SetServiceName("InstallerDemo_Debug");
                x.SetDescription("Windows service for InstallerDemo App (Debug)");
                x.SetDisplayName("InstallerDemo Windows Service (Debug)");
                x.UseSerilog();
            });

            // rc is an enum, so converting it by its own type code yields its underlying integer
            // value.
            var exitCode = (int)Convert.ChangeType(rc, rc.GetTypeCode());
            Environment.ExitCode = exitCode;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to start service");
        }
        finally
        {
            // Without this, log events still buffered at exit may be lost.
            Log.CloseAndFlush();
        }
    }
}

// Topshelf hosts one service (a second x.Service<T>() replaces the first): this one runs both.
class InstallerDemoService : ServiceControl
{
    private readonly DummyService _dummy = new DummyService();
    private readonly UpdaterService _updater = new UpdaterService();

    /// <summary>
    /// &amp;&amp; stops at the first failure, so the updater starts only if the dummy service
    /// started.
    /// </summary>
    public bool Start(HostControl hostControl) => _dummy.Start(hostControl) && _updater.Start(hostControl);

    // &, so that both stop.
    public bool Stop(HostControl hostControl) => _updater.Stop(hostControl) & _dummy.Stop(hostControl);
}
