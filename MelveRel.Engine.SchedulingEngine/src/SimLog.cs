/*
 * Routes engine messages to Serilog's static Log at a level chosen by LogKind; the text is passed
 * as the value of a {Message} property, so braces inside it are not read as template placeholders.
 */
using Serilog;

namespace MelveRel.Engine.SchedulingEngine
{
    /// <summary>
    /// Log of the simulation engines.
    /// </summary>
    public static class SimLog
    {
        public static void Output(LogKind kind, string message, Exception exception = null)
        {
            switch (kind)
            {
                case LogKind.Error:
                    Log.Error(exception, "{Message}", message);
                    break;
                case LogKind.Warning:
                    Log.Warning(exception, "{Message}", message);
                    break;
                case LogKind.Normal:
                    Log.Debug(exception, "{Message}", message);
                    break;
                // Info, its alias INFO, and any undeclared kind value all land here at Information
                // level.
                default:
                    Log.Information(exception, "{Message}", message);
                    break;
            }
        }
    }

    public enum LogKind
    {
        Normal,
        Info,
        INFO = Info,
        Warning,
        Error
    }
}
