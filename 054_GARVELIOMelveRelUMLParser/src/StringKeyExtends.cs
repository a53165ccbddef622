using System.Security.Cryptography;
using System.Text;

namespace GARVELIO.MelveRel.UMLParser
{
    internal static class StringKeyExtends
    {
        /// <summary>
        /// Turns an outside id into a stable GUID string: the same text always gives the same key,
        /// so every reference to one outside element gets one id. Built as the data service's
        /// GetKey builds its keys: MD5 of "Sydevik_" plus the text, read as a GUID.
        /// </summary>
        public static string GetKey(this string str)
        {
            Guid.TryParse(BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Sydevik_" + str))).Replace("-", ""), out Guid guid);
            return guid.ToString();
        }
    }
}
