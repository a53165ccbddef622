// Part of the team server's stand-in: the licence server's calls (IAuthorityCommunicateService).
// There is no licence server here, so every call is refused; the licence stays in force.
using MelveRel.AppFrame.Interface;

namespace MelveRel.TeamServer;

public class LicenceHandler
{
    private static AuthCooperationResult Refuse() => new() { Flag = AuthResultFlag.Error, MsgValue = "No licence server: licences are not granted." };

    public AuthCooperationResult TalkWith(string key) => Refuse();
    public AuthCooperationResult Validing(string token, string productKey, string mac) => Refuse();
    public AuthCooperationResult ApplyAuth(string token, string productKey, string mac) => Refuse();
    public AuthCooperationResult ReleaseAuth(string token, string productKey, string mac) => Refuse();
    public AuthCooperationResult ReleaseAllAuth(string token, string mac) => Refuse();
}
