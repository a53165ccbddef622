/*
 * Checks licenses. It validates a product key locally, validates remotely against a host and port,
 * and applies for or releases authorization links there, either for one key or for all of them.
 */
using System.Threading.Tasks;

namespace MelveRel.AppFrame.Interface
{
    public interface ILisenceService
    {
        bool TryLocalValiding(string productKey,out Lisence lic);

        Task<AuthCooperationResult> TryRemotingValidating(string host, int port);

        Task<AuthCooperationResult> TryApplyAuthLink(string host, int port,string productKey);

        Task TryReleaseAuthLink(string host, int port, string productKey);

        Task TryReleaseAuthLinks(string host, int port);

        bool ValidingLocalLicense(out string message);

    }
}
