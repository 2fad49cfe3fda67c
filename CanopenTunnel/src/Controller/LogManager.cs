/*
 * Configures the global Serilog logger and formats the text of log messages used across the
 * program. GetLogLevel maps a command-line style string to a LogLevel. SetupLogging then prunes
 * old files in a Log folder beside the assembly, sets the minimum level and installs console and
 * daily rolling file sinks into Log.Logger. The BuildLogMessage overloads join optional pieces in
 * a fixed order: thread id, bracketed context, connection tag, message text and exception details.
 * CloseLogging is meant to run last so buffered events are written.
 */
using CanopenTunnel.Model.Enum;
using Serilog;
using Serilog.Sinks.File;
using Serilog.Sinks.SystemConsole.Themes;
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace CanopenTunnel.Controller
{
    public static class LogManager
    {
        /// <summary>
        /// Fixed switches read by every BuildLogMessage overload: thread ids are left out and
        /// exception stack traces are included.
        /// </summary>
        private const bool _logThreadId = false;
        private const bool _logExceptionStackTrace = true;

        private const string LogDirectory = "Log";

        /// <summary>
        /// Matching is exact and case-sensitive: "Debug" or " debug" does not match and falls
        /// through to None.
        /// </summary>
        public static LogLevel GetLogLevel(string arg)
        {
            if(arg == "verbose")
            {
                return LogLevel.Verbose;
            }
            if(arg == "debug")
            {
                return LogLevel.Debug;
            }
            if(arg == "info")
            {
                return LogLevel.Info;
            }
            if(arg == "warning")
            {
                return LogLevel.Warning;
            }
            if(arg == "error")
            {
                return LogLevel.Error;
            }
            if(arg == "fatal")
            {
                return LogLevel.Fatal;
            }

            // None, which is also returned for a null argument, makes SetupLogging skip the
            // minimum-level call.
            return LogLevel.None;
        }

        public static void SetupLogging(LogLevel logLevel)
        {
            try
            {
                string logDirectoryPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LogDirectory);
                // With RollingInterval.Day, Serilog puts a date stamp between "log_" and ".txt",
                // giving one file per day.
                string logFilePath = "log_.txt";
                // Create log directory if not exists
                if (!Directory.Exists(logDirectoryPath))
                {
                    Directory.CreateDirectory(logDirectoryPath);
                }
                // Delete old log files
                const int MaxDaysToStoreLog = 7;
                // Errors while pruning, such as a file locked by another process, are swallowed so
                // logging setup still continues.
                try
                {
                    foreach (string file in Directory.GetFiles(logDirectoryPath))
                    {
                        FileInfo fi = new FileInfo(file);
                        // A file is removed when its last write is more than seven days before
                        // now; for example, one written eight days ago is deleted and one written
                        // six days ago stays.
                        if (fi.LastWriteTime < DateTime.Now.AddDays(-MaxDaysToStoreLog))
                        {
                            fi.Delete();
                        }
                    }
                }
                catch
                {
                }
                
                string logFile = Path.Combine(logDirectoryPath, logFilePath);
                var loggerConfiguration = new LoggerConfiguration();

                // LogLevel.None matches no case, so no minimum is set and Serilog's default of
                // Information applies.
                switch (logLevel)
                {
                    case LogLevel.Fatal:
                        loggerConfiguration = loggerConfiguration.MinimumLevel.Fatal();
                        break;
                    case LogLevel.Error:
                        loggerConfiguration = loggerConfiguration.MinimumLevel.Error();
                        break;
                    case LogLevel.Warning:
                        loggerConfiguration = loggerConfiguration.MinimumLevel.Warning();
                        break;
                    case LogLevel.Info:
                        loggerConfiguration = loggerConfiguration.MinimumLevel.Information();
                        break;
                    case LogLevel.Debug:
                        loggerConfiguration = loggerConfiguration.MinimumLevel.Debug();
                        break;
                    case LogLevel.Verbose:
                        loggerConfiguration = loggerConfiguration.MinimumLevel.Verbose();
                        break;
                }

                // The console shows only the time, while the file template below adds the date and
                // milliseconds.
                loggerConfiguration = loggerConfiguration.WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");
                // 1024 * 1024 * 1024 is 1,073,741,824 bytes per file; Serilog keeps at most 31
                // rolled files, alongside the seven-day pruning above.
                loggerConfiguration = loggerConfiguration.WriteTo.File(logFile, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31, rollingInterval: RollingInterval.Day);
                // Assigning Log.Logger makes this configuration the one used by every static Log
                // call elsewhere, such as those in the settings controller.
                Log.Logger = loggerConfiguration.CreateLogger();
            }
            catch (UnauthorizedAccessException ex)
            {
                // The new exception carries only the original message text, not its stack trace or
                // inner exception, and it reaches the caller after being logged.
                string exceptionMsg = $"Couldn't create log file!" + Environment.NewLine
                    + $"Make sure this application is running with administrator permissions." + Environment.NewLine
                    + $"UnauthorizedAccessException: {ex.Message}";
                // If the failure happened before Log.Logger was assigned, this error goes to
                // whatever logger was installed before.
                Log.Error(BuildLogMessage("LogManager.SetupLogging", exceptionMsg));
                throw new UnauthorizedAccessException(exceptionMsg);
            }
            catch (Exception ex)
            {
                string exceptionMsg = $"Couldn't create log file!." + Environment.NewLine
                    + $"Exception: {ex.Message}";
                Log.Error(BuildLogMessage("LogManager.SetupLogging", exceptionMsg));
                throw new Exception(exceptionMsg);
            }
        }

        public static void CloseLogging()
        {
            // Flushes the file sink so buffered events reach disk, and resets the global logger.
            Log.CloseAndFlush();
        }

        private static string getThreadIdLog(bool logThreadId)
        {
            if (!logThreadId)
            {
                return string.Empty;
            }

            // With the switch on, a call from managed thread 7 would be prefixed with
            // "{ThreadId=7} ".
            return "{ThreadId=" + Thread.CurrentThread.ManagedThreadId.ToString() + "} ";
        }

        private static string getContextLog(string context)
        {
            return "[" + context + "] ";
        }

        private static string getConnectionLog(Connection connection)
        {
            // The enum is written as its numeric value rather than its name.
            return "<Connection=" + ((int)connection).ToString() + "> ";
        }

        /// <summary>
        /// Exception.ToString already includes the type, message and stack trace, so with stack
        /// traces on, the type and message appear twice.
        /// </summary>
        private static string getExceptionLog(Exception ex, bool logExceptionStackTrace)
        {
            string exceptionLog = string.Empty;
            exceptionLog += Environment.NewLine + $"Exception:";
            exceptionLog += Environment.NewLine + "\t" + ex.GetType().ToString();
            exceptionLog += Environment.NewLine + "\t" + ex.Message;
            if (logExceptionStackTrace)
            {
                exceptionLog += Environment.NewLine + $"Stack Trace:";
                exceptionLog += Environment.NewLine + ex.ToString();
            }
            // Only the first inner exception is listed on its own; deeper ones appear only inside
            // the ToString text.
            if (ex.InnerException != null)
            {
                exceptionLog += Environment.NewLine + $"InnerException:";
                exceptionLog += Environment.NewLine + "\t" + ex.InnerException.GetType().ToString();
                exceptionLog += Environment.NewLine + "\t" + ex.InnerException.Message;
                if (logExceptionStackTrace)
                {
                    exceptionLog += Environment.NewLine + $"InnerException Stack Trace:";
                    exceptionLog += Environment.NewLine + ex.InnerException.ToString();
                }
            }
            return exceptionLog;
        }

        public static string BuildLogMessage(string context, string message)
        {
            // For example, context "Main" and message "started" give "[Main] started", since the
            // thread id part is empty.
            return getThreadIdLog(_logThreadId) + getContextLog(context) + message;
        }

        public static string BuildLogMessage(string context, Connection connection, string message)
        {
            return getThreadIdLog(_logThreadId) + getContextLog(context) + getConnectionLog(connection) + message;
        }

        public static string BuildLogMessage(string context, Exception ex)
        {
            return getThreadIdLog(_logThreadId) + getContextLog(context) + getExceptionLog(ex, _logExceptionStackTrace);
        }

        public static string BuildLogMessage(string context, Connection connection, Exception ex)
        {
            return getThreadIdLog(_logThreadId) + getContextLog(context) + getConnectionLog(connection) + getExceptionLog(ex, _logExceptionStackTrace);
        }

        public static string BuildLogMessage(string context, string message, Exception ex)
        {
            return getThreadIdLog(_logThreadId) + getContextLog(context) + message + getExceptionLog(ex, _logExceptionStackTrace);
        }

        public static string BuildLogMessage(string context, Connection connection, string message, Exception ex)
        {
            return getThreadIdLog(_logThreadId) + getContextLog(context) + getConnectionLog(connection) + message + getExceptionLog(ex, _logExceptionStackTrace);
        }
    }
}
