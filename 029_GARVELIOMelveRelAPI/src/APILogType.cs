/*
 * Severity levels for API log entries, each value a distinct bit.
 */
namespace GARVELIO.MelveRel.API
{
    internal enum APILogType
    {
        Info = 1,
        Warn = 2,
        Error = 4,
        Fatal = 8,
    }
}
