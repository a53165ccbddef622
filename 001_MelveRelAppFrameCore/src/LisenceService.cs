using MagicOnion.Client;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

using Grpc.Core;

using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// The program's licence: a local licence file ("Key: Value" lines, as the licence tool
    /// writes them) checked with AuthLisence, or a licence server reached through
    /// IAuthorityCommunicateService. Every remote call starts with a handshake (TalkWith) whose
    /// message is the token of the calls that follow; an unreachable server gives an Error result.
    /// </summary>
    public sealed class LisenceService : ILisenceService
    {
        private readonly string licenseFile;

        /// <summary>
        /// An empty file name means license.lic in the program folder.
        /// </summary>
        public LisenceService(string licenseFile)
        {
            this.licenseFile = string.IsNullOrEmpty(licenseFile)
                ? Path.Combine(SydevikEnvironment.BaseDirectory, "license.lic")
                : licenseFile;
        }

        /// <summary>
        /// lic is the product's licence when it is valid, otherwise null.
        /// </summary>
        public bool TryLocalValiding(string productKey, out Lisence lic)
        {
            lic = null;
            if (TryReadLicenseView(licenseFile, out LicenseView view) && view.IsValidLicense(productKey))
            {
                lic = view.Lisences.Find(o => o.AuthProduct == productKey);
            }
            return lic != null;
        }

        /// <summary>
        /// The licence file must exist, name at least one product, and every product in it must be
        /// valid; message says why not.
        /// </summary>
        public bool ValidingLocalLicense(out string message)
        {
            message = string.Empty;
            if (!File.Exists(licenseFile))
            {
                message = "未找到授权文件：" + licenseFile;
                return false;
            }
            if (!TryReadLicenseView(licenseFile, out LicenseView view) || view.Lisences.Count == 0)
            {
                message = "授权文件无效";
                return false;
            }
            foreach (var item in view.Lisences)
            {
                if (!view.IsValidLicense(item.AuthProduct))
                {
                    message = "授权[" + item.AuthProduct + "]无效或已过期";
                    return false;
                }
            }
            return true;
        }

        public Task<AuthCooperationResult> TryRemotingValidating(string host, int port)
        {
            return CallAsync(host, port, (client, token, mac) => client.Validing(token, string.Empty, mac));
        }

        public Task<AuthCooperationResult> TryApplyAuthLink(string host, int port, string productKey)
        {
            return CallAsync(host, port, (client, token, mac) => client.ApplyAuth(token, productKey, mac));
        }

        public Task TryReleaseAuthLink(string host, int port, string productKey)
        {
            return CallAsync(host, port, (client, token, mac) => client.ReleaseAuth(token, productKey, mac));
        }

        public Task TryReleaseAuthLinks(string host, int port)
        {
            return CallAsync(host, port, (client, token, mac) => client.ReleaseAllAuth(token, mac));
        }

        private static async Task<AuthCooperationResult> CallAsync(string host, int port,
            Func<IAuthorityCommunicateService, string, string, MagicOnion.UnaryResult<AuthCooperationResult>> call)
        {
            Channel channel = null;
            try
            {
                channel = new Channel(host, port, ChannelCredentials.Insecure);
                var client = MagicOnionClient.Create<IAuthorityCommunicateService>(channel);
                string mac = GetMacAddress();
                AuthCooperationResult talk = await client.TalkWith(mac);
                if (talk == null || talk.Flag != AuthResultFlag.Success)
                {
                    return talk ?? new AuthCooperationResult { MsgValue = "许可证服务器无应答" };
                }
                return await call(client, talk.MsgValue, mac) ?? new AuthCooperationResult { MsgValue = "许可证服务器无应答" };
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "许可证服务器[" + host + ":" + port + "]访问异常");
                return new AuthCooperationResult { Flag = AuthResultFlag.Error, MsgValue = ex.Message };
            }
            finally
            {
                if (channel != null)
                {
                    await channel.ShutdownAsync();
                }
            }
        }

        /// <summary>
        /// The address of the first working network card that is not the loopback, as
        /// "XX-XX-XX-XX-XX-XX"; empty when there is none.
        /// </summary>
        internal static string GetMacAddress()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(o => o.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(o => o.OperationalStatus == OperationalStatus.Up)
                .FirstOrDefault(o => o.GetPhysicalAddress().GetAddressBytes().Length > 0);
            if (nic == null)
            {
                return string.Empty;
            }
            return string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Reads "Key: Value" lines: AuthFileID, AuthMac and ApplyValue describe the file; each
        /// AuthProduct starts a licence that the AuthStart, AuthStop, AuthNum and AuthCode lines
        /// after it fill. False when the file is missing or a licence line comes before any
        /// AuthProduct or holds a bad number.
        /// </summary>
        internal static bool TryReadLicenseView(string fileName, out LicenseView view)
        {
            view = null;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return false;
            }
            var result = new LicenseView();
            foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                int index = line.IndexOf(':');
                if (index < 0)
                {
                    continue;
                }
                string name = line.Substring(0, index).Trim();
                string value = line.Substring(index + 1).Trim();
                Lisence last = result.Lisences.Count > 0 ? result.Lisences[result.Lisences.Count - 1] : null;
                switch (name)
                {
                    case "AuthFileID":
                        result.AuthFileID = value;
                        break;
                    case "AuthMac":
                        result.AuthMac = value;
                        break;
                    case "ApplyValue":
                        result.ApplyValue = value;
                        break;
                    case "AuthProduct":
                        result.Lisences.Add(new Lisence() { AuthProduct = value });
                        break;
                    case "AuthStart":
                    case "AuthStop":
                    case "AuthNum":
                    case "AuthCode":
                        if (last == null)
                        {
                            return false;
                        }
                        if (name == "AuthStart") last.AuthStart = value;
                        else if (name == "AuthStop") last.AuthStop = value;
                        else if (name == "AuthCode") last.AuthCode = value;
                        else if (int.TryParse(value, out int num)) last.AuthNum = num;
                        else return false;
                        break;
                }
            }
            view = result;
            return true;
        }
    }
}
