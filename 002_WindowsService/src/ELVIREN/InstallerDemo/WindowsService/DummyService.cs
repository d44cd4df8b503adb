/*
 * Topshelf service whose start and stop only write debug log lines, one naming the Windows account
 * the process runs under, and always report success.
 */
using System.Security.Principal;
using Serilog;
using Topshelf;

namespace ELVIREN.InstallerDemo.WindowsService;

internal class DummyService : ServiceControl
{
    public bool Start(HostControl hostControl)
    {
        Log.Debug("Service started");
        Log.Debug("Service started v2");
        Log.Debug("User: {User}", WindowsIdentity.GetCurrent().Name);
        return true;
    }

    public bool Stop(HostControl hostControl)
    {
        Log.Debug("Service stopped");
        return true;
    }
}
