/*
 * Shows typed log messages, optionally timestamped and with a link whose clicks go to
 * HyperlinkClickAction. It returns all logs, and runs a stopwatch that gives elapsed milliseconds
 * and spans from a given start.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    public interface ISysLogService
    {
        void Show(string msg, MsgType msgType, bool showTime = false,string uri = "",string uriText="");


        string GetAllLogs();


        long GetCurrentElapsedMSeconds();

        long GetElapsedMSecondsSpan(long startElapsedMSeconds);


        void StartWatchstop();

        void ContinueWatchstop();

        void StopWatchstop();

        void ResetWatchstop();

        Action<string> HyperlinkClickAction { get; set; }
    }
}
