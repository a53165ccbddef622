using MelveRel.Engine.Scxml2.Model;

namespace MelveRel.Engine.Scxml2.Env
{
    /// <summary>
    /// Logging of the state machine engine and readable paths of model elements for messages.
    /// </summary>
    public class LogUtils
    {
        /// <summary>The engine's log, written to the application log.</summary>
        public static class AppLog
        {
            public static bool IsDebugEnabled => Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Debug);

            public static bool IsInfoEnabled => Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Information);

            public static bool IsWarnEnabled => Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Warning);

            public static bool IsErrorEnabled => Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Error);

            public static bool IsFatalEnabled => Serilog.Log.IsEnabled(Serilog.Events.LogEventLevel.Fatal);

            public static void Debug(string message, Exception exception = null) => Serilog.Log.Debug(exception, "{Message}", message);

            public static void Info(string message, Exception exception = null) => Serilog.Log.Information(exception, "{Message}", message);

            public static void Warn(string message, Exception exception = null) => Serilog.Log.Warning(exception, "{Message}", message);

            public static void Error(string message, Exception exception = null) => Serilog.Log.Error(exception, "{Message}", message);

            public static void Fatal(string message, Exception exception = null) => Serilog.Log.Fatal(exception, "{Message}", message);
        }

        /// <summary>The ids of the target and its ancestors, outermost first, joined by "/", e.g. "/a/b".</summary>
        public static string GetTTPath(TransitionTarget tt)
        {
            var sb = new System.Text.StringBuilder("/");
            for (int i = 0; i < tt.NumberOfAncestors; i++)
                sb.Append(tt.AncestorOf(i).Id).Append('/');
            sb.Append(tt.Id);
            return sb.ToString();
        }
    }
}
