/*
 * Topshelf service that, once started, launches an updater executable from a fixed path on a
 * timer, first after 20 ms and then every 30 seconds, until Stop disposes the timer.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Serilog;
using Topshelf;

namespace ELVIREN.InstallerDemo.WindowsService;

internal class UpdaterService : ServiceControl
{
    private Timer _timer;

    private void Update(object state)
    {
        var filename = @"C:\Program Files (x86)\Dummy\InstallerDemo\InstallerDemoUpdater.exe";
        Log.Debug("v4 Executing process normally. Filename: {0}", filename);
        try
        {
            // Disposing the Process object releases only its handle; the launched updater keeps
            // running and is not waited for.
            using (var process = new Process())
            {
                process.StartInfo.FileName = filename;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Arguments = "/silentall -nofreqcheck";
                process.Start();
            }
        }
        catch (Exception ex)
        {
            // Left on the timer's thread, it would end the whole service.
            Log.Error(ex, "Failed to start the updater. Filename: {0}", filename);
        }
    }

    public bool Start(HostControl hostControl)
    {
        _timer = new Timer(Update, null, 20, 30000); // check every 30s
        return true;
    }

    public bool Stop(HostControl hostControl)
    {
        // The null-conditional call means Stop before any Start does nothing.
        _timer?.Dispose();
        return true;
    }
}
