/*
 * Declares MagicOnion unary calls for authorisation. TalkWith takes a key, ReleaseAllAuth takes a
 * token and mac, and the other three take a token, product key and mac; each returns an
 * AuthCooperationResult.
 */
using MelveRel.AppFrame.Interface;
using MagicOnion;

namespace MelveRel.AppFrame.Core
{
    public interface IAuthorityCommunicateService : IService<IAuthorityCommunicateService>
    {
        UnaryResult<AuthCooperationResult> TalkWith(string key);
        UnaryResult<AuthCooperationResult> Validing(string token, string productKey, string mac);
        UnaryResult<AuthCooperationResult> ApplyAuth(string token, string productKey, string mac);
        UnaryResult<AuthCooperationResult> ReleaseAuth(string token, string productKey, string mac);
        UnaryResult<AuthCooperationResult> ReleaseAllAuth(string token, string mac);
    }
}
