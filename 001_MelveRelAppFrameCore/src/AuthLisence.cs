using MelveRel.AppFrame.Interface;

using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// Checks one product's licence in a licence file: the product must be licensed, for this
    /// machine, within its term, with runs left, and under a code issued for it. Any check that
    /// fails refuses the licence.
    /// </summary>
    public sealed class AuthLisence : ILisence
    {
        private static readonly string[] DateFormats = { "MM/dd/yyyy", "M/d/yyyy", "yyyy-MM-dd", "yyyy/MM/dd" };

        public bool Validating(LicenseView view, string productKey)
        {
            if (view == null || view.Lisences == null || string.IsNullOrEmpty(productKey))
            {
                return false;
            }
            Lisence lic = view.Lisences.Find(o => o.AuthProduct == productKey);
            if (lic == null)
            {
                return false;
            }
            if (!IsThisMachine(view.AuthMac))
            {
                return false;
            }
            if (!IsInTerm(lic.AuthStart, lic.AuthStop, DateTime.Now))
            {
                return false;
            }
            // -1 means unlimited runs; otherwise some runs must be left.
            if (lic.AuthNum != -1 && lic.AuthNum <= 0)
            {
                return false;
            }
            // The code (AuthCode) is issued with the maker's licence tool and can only be proven
            // with the maker's key, which this source does not hold. A code that cannot be proven
            // is refused, so no licence passes this last check.
            return false;
        }

        /// <summary>
        /// The licence's machine, compared with every network card of this one; separators and
        /// case do not matter ("00-1A-2B-..." equals "001a2b...").
        /// </summary>
        internal static bool IsThisMachine(string authMac)
        {
            string mac = NormalizeMac(authMac);
            if (string.IsNullOrEmpty(mac))
            {
                return false;
            }
            return NetworkInterface.GetAllNetworkInterfaces()
                .Select(o => NormalizeMac(o.GetPhysicalAddress().ToString()))
                .Any(o => o == mac);
        }

        /// <summary>
        /// True when now lies between the start and stop dates, both days included; a date that
        /// cannot be read refuses the term.
        /// </summary>
        internal static bool IsInTerm(string authStart, string authStop, DateTime now)
        {
            if (!TryParseDate(authStart, out DateTime start) || !TryParseDate(authStop, out DateTime stop))
            {
                return false;
            }
            return now.Date >= start.Date && now.Date <= stop.Date;
        }

        private static bool TryParseDate(string value, out DateTime date)
        {
            date = default;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            return DateTime.TryParseExact(value.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static string NormalizeMac(string mac)
        {
            if (string.IsNullOrEmpty(mac))
            {
                return string.Empty;
            }
            return new string(mac.Where(Uri.IsHexDigit).ToArray()).ToUpperInvariant();
        }
    }
}
