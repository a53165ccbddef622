/*
 * Defines a log console that writes either plain text with a message type or a check-result
 * entity, each with an optional timestamp and link, and clears the log.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.Sim.Interfaces.Models;

namespace MelveRel.Sim.Interfaces
{
    public interface IConsoleService
    {
        void WriteLine(string text, MsgType type, bool isShowTime = true, string uri = "", string uriText ="");

        void WriteLine(LogMessageEntity msgEntity, bool isShowTime = true, string uri = "", string uriText = "");

        void ClearLog();
    }
}
