using System;
using System.Collections.Generic;
using MelveRel.AppFrame.Core.DevTools.Utils;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// String helpers for the id lists that data properties store as one string, e.g. "id1;id2".
    /// </summary>
    public static class GeneralExtensionClass
    {
        /// <summary>
        /// Whether the text is one GUID. Null or empty text is not.
        /// </summary>
        public static bool IsGuid(this string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// The whole number in the text (e.g. a geometry part "120"); a decimal ("12.5") is cut to its
        /// whole part. Null, empty or non-numeric text gives 0.
        /// </summary>
        public static int StringToInt(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            var text = value.Trim();
            if (int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var number))
            {
                return number;
            }

            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var real))
            {
                return (int)real;
            }

            return 0;
        }

        /// <summary>
        /// Whether the text is a ';'-separated list of GUIDs (empty parts dropped), with at least one.
        /// The list holds the ids when it is, and is empty otherwise.
        /// </summary>
        public static bool IsGuids(this string value, out List<string> guids)
        {
            guids = new List<string>();
            foreach (var item in value.ToListBySplit(SplitCharConst.SEMICOLON))
            {
                var part = item.Trim();
                if (!part.IsGuid())
                {
                    guids.Clear();
                    return false;
                }

                guids.Add(part);
            }

            return guids.Count > 0;
        }

        /// <summary>
        /// Splits the text on the separator, ';' unless given, dropping empty parts. Null or empty
        /// text gives no parts. Example: "a;;b;" gives ["a", "b"].
        /// </summary>
        public static string[] ToListBySplit(this string value, char separator = SplitCharConst.SEMICOLON)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Array.Empty<string>();
            }

            return value.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Splits the text on a separator string (e.g. "..", "\r\n"), as the char overload does.
        /// </summary>
        public static string[] ToListBySplit(this string value, string separator)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Array.Empty<string>();
            }

            return value.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Removes the suffix once from the end of the text, e.g. "A,\r\nB,\r\n" with ",\r\n" gives
        /// "A,\r\nB". Text that doesn't end with it (or a null/empty suffix) comes back unchanged.
        /// </summary>
        public static string TrimEndString(this string value, string suffix)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(suffix) || !value.EndsWith(suffix, StringComparison.Ordinal))
            {
                return value;
            }

            return value.Substring(0, value.Length - suffix.Length);
        }
    }
}
