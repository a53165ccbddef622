/*
 * Lets a SchemaOrigin come first in schema and stereotype id lookups: each method swaps its two
 * arguments and calls the string-first extension method of the same name, which does the actual
 * lookup.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataCreation
{
    /// <summary>
    /// The origin-first form of CustomizationExtend's lookups, e.g.
    /// SchemaOrigin.UML.ToSchemaId("Region") for "Region".ToSchemaId(SchemaOrigin.UML).
    /// </summary>
    internal static class SchemaOriginExtends
    {
        public static string ToSchemaId(this SchemaOrigin origin, string metaClassConst)
        {
            // The receiver here is a string, so this call binds to the string extension and not
            // back to this method.
            return metaClassConst.ToSchemaId(origin);
        }

        public static string ToStereotypeId(this SchemaOrigin origin, string stereotypeName)
        {
            return stereotypeName.ToStereotypeId(origin);
        }
    }
}
