/*
 * Sets up Serilog to write to both a daily rolling file under the machine-wide application data
 * folder and the console, then logs the start, the current Windows account name and the close,
 * flushing the log on every exit path.
 */
using Serilog;
using System.Security.Principal;

internal class Program
{
  private static void Main( string[] args )
  {
    var logFilePath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "InstallerDemo", "logs", "applogs.txt" );

    // Daily rolling puts the date into the file name before the extension, and at most 31 files
    // are kept. Rolling on size is off, so once a day's file reaches 1 GiB (1024×1024×1024 bytes),
    // further writes for that day are dropped.
    Log.Logger = new LoggerConfiguration()
      .MinimumLevel.Verbose()
      .WriteTo.File
      (
        path: logFilePath,
        formatProvider: null,
        fileSizeLimitBytes: 1073741824,
        levelSwitch: null,
        buffered: false,
        shared: false,
        flushToDiskInterval: null,
        rollingInterval: RollingInterval.Day,
        rollOnFileSizeLimit: false,
        retainedFileCountLimit: 31,
        encoding: null,
        hooks: null,
        restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"
      )
      .WriteTo.Console
      (
        outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
      )
      .CreateLogger();

    try
    {
      Log.Debug( "Starting app" );
      Console.WriteLine( "Hello, World!" );
      // Logs the account the process runs under, read from its Windows access token.
      Log.Debug( "v2 User: {User}", WindowsIdentity.GetCurrent().Name );
      Log.Debug( "Closing app" );
      // Returning here still runs the finally block, so the log is flushed before Main ends.
      return;
    }
    catch( Exception e )
    {
      Log.Fatal( e, "fatal error" );
    }
    finally
    {
      // Flushes and disposes the sinks so no pending events are lost when the process exits.
      Log.CloseAndFlush();
    }
  }
}
