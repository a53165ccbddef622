using Microsoft.Win32;

using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// Passwords kept in the local configuration and sent to the team and model library servers
    /// (AES under a key made from the given key text; the same text and key always give the same
    /// result, so stored passwords can be compared), and this machine's network address.
    /// </summary>
    public static class StringUtils
    {
        public static string Encryting(string text, string key = "")
        {
            using Aes aes = CreateAes(key);
            using ICryptoTransform encryptor = aes.CreateEncryptor();
            byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }

        /// <summary>
        /// The text that Encryting gave cipherText under the same key; empty for an empty text.
        /// </summary>
        public static string Decrypting(string cipherText, string key = "")
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }
            using Aes aes = CreateAes(key);
            using ICryptoTransform decryptor = aes.CreateDecryptor();
            byte[] cipher = Convert.FromBase64String(cipherText);
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        }

        private static Aes CreateAes(string key)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
            Aes aes = Aes.Create();
            aes.Key = hash;
            aes.IV = MD5.HashData(hash);
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        /// <summary>
        /// The address of the first PCI Ethernet card (on Windows), else of the first network card
        /// that has one, as "XX-XX-XX-XX-XX-XX"; empty when no card has an address.
        /// </summary>
        public static string GetLocalMachineMac()
        {
            string result = string.Empty;
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                        {
                            continue;
                        }
                        string keyName = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + adapter.Id + "\\Connection";
                        using RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyName, false);
                        string deviceId = rk?.GetValue("PnpInstanceID", "")?.ToString() ?? string.Empty;
                        if (deviceId.StartsWith("PCI", StringComparison.Ordinal))
                        {
                            result = adapter.GetPhysicalAddress().ToString().Trim();
                            break;
                        }
                    }
                }
                catch
                {
                    result = string.Empty;
                }
            }

            if (string.IsNullOrEmpty(result))
            {
                try
                {
                    result = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(o => o.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .OrderByDescending(o => o.OperationalStatus == OperationalStatus.Up)
                        .Select(o => BitConverter.ToString(o.GetPhysicalAddress().GetAddressBytes()))
                        .FirstOrDefault(o => !string.IsNullOrEmpty(o)) ?? string.Empty;
                }
                catch
                {
                    result = string.Empty;
                }
            }

            // "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E".
            if (result.Length == 12)
            {
                result = Regex.Replace(result, "([a-fA-F0-9]{2})(?!$)", "$1-");
            }
            return result;
        }
    }
}
