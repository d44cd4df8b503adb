// Stand-in for the Topshelf service host and its Serilog extension, which no registry here serves:
// only the members that 002_WindowsService calls. It hosts the service from the console until
// Control+C.
using System;
using System.Threading;
using Serilog;

namespace Topshelf;

public interface ServiceControl
{
    bool Start(HostControl hostControl);

    bool Stop(HostControl hostControl);
}

public class HostControl
{
}

public enum TopshelfExitCode
{
    Ok = 0,
    StartServiceFailed = 1,
}

public static class HostFactory
{
    /// <summary>
    /// Real Topshelf reads the command line for verbs such as install, uninstall and start, and
    /// runs as a Windows service when the service manager starts it; this stub reads no arguments
    /// at all.
    /// </summary>
    public static TopshelfExitCode Run(Action<HostConfigurator> configure)
    {
        var configurator = new HostConfigurator();
        configure(configurator);
        return configurator.Run();
    }
}

public class HostConfigurator
{
    private ServiceControl _service;
    private string _name, _displayName, _description, _account;
    private ILogger _log;

    public void Service<T>() where T : class, ServiceControl, new() => _service = new T();

    public void RunAsLocalSystem() => _account = "LocalSystem";

    public void SetServiceName(string name) => _name = name;

    public void SetDescription(string description) => _description = description;

    public void SetDisplayName(string displayName) => _displayName = displayName;

    public void UseSerilog() => _log = Log.Logger;

    internal TopshelfExitCode Run()
    {
        var hostControl = new HostControl();
        using var stopRequested = new ManualResetEvent(false);
        ConsoleCancelEventHandler onCancel = (sender, e) =>
        {
            // Cancelled so that the process lives on to stop the service.
            e.Cancel = true;
            stopRequested.Set();
        };
        Console.CancelKeyPress += onCancel;
        try
        {
            if (!_service.Start(hostControl))
            {
                return TopshelfExitCode.StartServiceFailed;
            }
            _log?.Information("The {Name} service ({DisplayName}: {Description}) is running as {Account}; press Control+C to stop", _name, _displayName, _description, _account);
            stopRequested.WaitOne();
            _service.Stop(hostControl);
        }
        finally
        {
            Console.CancelKeyPress -= onCancel;
        }
        _log?.Information("The {Name} service stopped", _name);
        return TopshelfExitCode.Ok;
    }
}
