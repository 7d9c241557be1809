/*
 * Builds Serilog loggers that write to the console and to several log files under a
 * per-application folder in local application data. The path helper also drives the copy helper,
 * which reads the SWTrans log from that default folder and copies it elsewhere.
 */
using System;
using System.IO;
using System.Reflection;
using Serilog;

namespace DalleTra
{
    public static class Logging
    {
        public static Serilog.ILogger GetLogger(string applicationName, string logPath = "")
        {
            if (string.IsNullOrWhiteSpace(applicationName))
            {
                // A blank name falls back to the assembly's simple name, while GetDefaultLogPath
                // falls back to its title attribute instead.
                applicationName = Assembly.GetExecutingAssembly().GetName().Name ?? "NotSpecified";
            }

            if (string.IsNullOrWhiteSpace(logPath))
            {
                logPath = GetDefaultLogPath(applicationName);
            }

            // Minimum level is Verbose so each sink filters for itself; the console shows
            // Information and above, and every file caps at 1073741824 bytes with shared set so
            // several processes can write to it.
            Serilog.Core.Logger log = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.Console(Serilog.Events.LogEventLevel.Information, "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File($"{logPath}\\log-verbose.log", Serilog.Events.LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 1073741824, shared: true)
                .WriteTo.File($"{logPath}\\log-debug.log", Serilog.Events.LogEventLevel.Debug, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1073741824, shared: true)
                .WriteTo.File($"{logPath}\\log-error.log", Serilog.Events.LogEventLevel.Warning, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 1073741824, shared: true)
                .WriteTo.File($"{logPath}\\SWTrans.log", Serilog.Events.LogEventLevel.Information, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 1073741824, shared: true)
                .WriteTo.File($"{logPath}\\SWTrans.log", Serilog.Events.LogEventLevel.Warning, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 1073741824, shared: true)
                .CreateLogger();
            // Three empty debug entries precede the setup message, leaving near-empty lines that
            // separate sessions in the verbose and debug files.
            log.Debug("");
            log.Debug("");
            log.Debug("");
            log.Debug("Setting up the logger for {@applicationName}", applicationName);

            return log;
        }

        public static string GetDefaultLogPath(string? applicationName = "")
        {
            if (string.IsNullOrWhiteSpace(applicationName))
            {
                applicationName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? "NotSpecified";
            }

            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Backslashes make this a Windows-style path under the Northwind Labs folder.
            return $"{localAppData}\\Northwind Labs\\{applicationName}";
        }

        public static void CopySwTransLogToDir(string directory)
        {
            try
            {
                // Reads from the default title-based folder, not from any logPath given to
                // GetLogger, and overwrites an existing file in the target.
                File.Copy($"{GetDefaultLogPath()}\\SWTrans.log", $"{directory}\\SWTrans.log", true);
            }
            catch (Exception ex)
            {
                // Uses the static Log.Logger, which GetLogger does not set, so this message may go
                // nowhere.
                Serilog.Log.Logger.Debug(ex.Message);
            }
        }
    }
}
