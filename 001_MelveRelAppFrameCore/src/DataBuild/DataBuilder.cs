/*
 * Defines the common contract for builders that fill data items and schema property lists. It also
 * provides a helper that turns any string into a stable GUID-formatted id.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.Text;

namespace MelveRel.AppFrame.Core.DataBuild
{
    abstract class DataBuilder
    {
        public abstract void Assemble(ref DataItem dm);
        public abstract void Disassemble(ref DataItem dm);
        public abstract void AssembleSchemaProperty(string schemaId, ref List<SchemaPropertyItem> schemaProperties);
        public abstract string[] ConnectionConstraints(string schemaId, bool sourceOrTarget);

        /// <summary>
        /// Hashes the prefixed UTF-8 text with MD5 and regroups the 32 hex digits as a lowercase
        /// GUID string, so the same input always gives the same id.
        /// </summary>
        protected string GetInvariantID(string str) {
            MD5 md5 = MD5.Create();
            byte[] buffer = md5.ComputeHash(Encoding.UTF8.GetBytes("Sydevik_" + str));
            string retStr = BitConverter.ToString(buffer);
            Guid.TryParse(retStr.Replace("-", ""), out Guid result);
            return result.ToString();
        }
    }
}
