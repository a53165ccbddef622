using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        /// <summary>
        /// Whether the item's schema is, or derives from, the named metaclass of the given origin,
        /// e.g. an item of a Block class for "Class". With includeSelf false only items of a
        /// derived schema count. An unknown name matches nothing.
        /// </summary>
        public static bool IsGeneralizationFrom(this DataItem dataItem, string metaClassName, SchemaOrigin schemaOrigin = SchemaOrigin.Standard, bool includeSelf = true)
        {
            if (dataItem == null || string.IsNullOrEmpty(dataItem.SchemaId))
            {
                return false;
            }
            string schemaId = metaClassName.ToSchemaId(schemaOrigin);
            if (string.IsNullOrEmpty(schemaId))
            {
                return false;
            }
            if (dataItem.SchemaId == schemaId)
            {
                return includeSelf;
            }
            return dataItem.SchemaId.IsGeneralizationFrom(schemaId);
        }

        /// <summary>
        /// The text followed by one space, so that non-empty parts joined one after another stay
        /// apart; empty text stays empty. Example: "«block»" gives "«block» ".
        /// </summary>
        public static string SpaceEnd(this string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : value + " ";
        }
    }

    /// <summary>
    /// Metaclass names that the captions look data items up by.
    /// </summary>
    public static class DIConsts
    {
        public const string Parameter = "Parameter";
    }

    /// <summary>
    /// Values of DataItem.State used while modeling.
    /// </summary>
    public static class ModelingState
    {
        /// <summary>
        /// The item is being deleted; the tree shows it struck through and hides it.
        /// </summary>
        public const int Deleting = 2;
    }
}
