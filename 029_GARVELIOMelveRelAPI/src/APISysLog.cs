/*
 * Writes the API's diagnostic messages to a daily rolling text file through Serilog. The static
 * constructor builds one shared logger under the ErrorLog folder of Global.LocalConfigPath. Output
 * builds each entry from a local timestamp, a level label, the message and optional exception
 * details, then passes it to that logger.
 */
using System;
using System.IO;
using Serilog;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.API
{
    internal sealed class APISysLog
    {
        private static readonly ILogger _logger;

        static APISysLog()
        {
            // Serilog puts the date into each file name, so every day gets its own log- file, and
            // at most 30 files are kept. Because rollOnFileSizeLimit is false, a file that reaches
            // the 1 GB limit does not roll over; later events for that file are dropped.
            _logger = new LoggerConfiguration()
                .WriteTo.File(
                    path: Path.Combine(Global.LocalConfigPath, "ErrorLog", "log-.txt"),
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: false,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824, // 1GB
                    retainedFileCountLimit: 30)
                .CreateLogger();
        }

        public static void Output(APILogType type, string message, Exception exception = null)
        {
            string strPrefix = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
            switch (type)
            {
                case APILogType.Info:
                    // The entry text is the timestamp, three spaces, the label, a CRLF and then
                    // the message.
                    strPrefix += "   Info\r\n" + message;
                    break;

                case APILogType.Warn:
                    strPrefix += "   Warn\r\n" + message;
                    break;

                case APILogType.Error:
                    strPrefix += "   Error\r\n" + message;
                    break;

                case APILogType.Fatal:
                    strPrefix += "   Fatal\r\n" + message;
                    break;
            }

            if (exception != null)
            {
                const string strTitle = "\r\n出现应用程序未处理的异常：\r\n";
                // If the exception carries no stack trace (it was created but never thrown), its
                // inner exception is used instead. If neither has a trace, only the outer message
                // is appended.
                var ex = exception.StackTrace != null ? exception : exception?.InnerException;
                if (ex != null)
                {
                    strPrefix += string.Format(strTitle + "异常类型：{0}\r\n异常来源：{1}\r\n异常消息：{2}\r\n异常信息：{3}\r\n", ex.GetType().Name, ex.Source, ex.Message, ex.StackTrace);
                }
                else
                {
                    strPrefix += string.Format("\r\n应用程序线程错误：{0}", exception?.Message);
                }
            }

            WriteErrorLog(strPrefix);
        }

        private static void WriteErrorLog(string str)
        {
            // Every entry is logged at Serilog's Error level, whatever APILogType was passed; the
            // level shows only as the label inside the text.
            _logger.Error(str);
        }
    }
}
