/*
 * String extension helpers: one takes a GUID id from text that may carry an "@@" suffix, and the
 * other uppercases the first character.
 */
using System;

namespace MelveRel.Sim.UI.ExternalFunc
{
    public static class SimulationExecuteExt
    {
        public static bool TryGetAtAtId(this string str, out string id)
        {
            id = string.Empty;
            // Null or empty input fails, with id left as an empty string.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            else
            {
                int separatorIndex = str.IndexOf("@@", StringComparison.Ordinal);
                // Only the text before the first "@@" is parsed, so "<guid>@@x" yields the guid,
                // while text without "@@" must be a GUID as a whole.
                string candidate = separatorIndex > -1 ? str.Substring(0, separatorIndex) : str;
                if (!Guid.TryParse(candidate, out _))
                    return false;
                id = candidate;
                return true;
            }
        }

        public static string CapitalizeFirstLetter(this string input)
        {
            // Null and empty input come back unchanged.
            if (string.IsNullOrEmpty(input))
                return input;

            // 将第一个字母替换成大写
            return char.ToUpper(input[0]) + input.Substring(1);
        }
    }
}
