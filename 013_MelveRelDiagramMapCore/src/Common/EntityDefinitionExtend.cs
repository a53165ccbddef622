namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// Reads typed values from a saved entity collection the same way ReadDouble does: the value is
    /// read only when the entry exists, and the last argument of CommonFun.ReadValueFrom passes the
    /// inverse of isTemplate.
    /// </summary>
    public static class EntityDefinitionExtend
    {
        /// <summary>
        /// A missing entry keeps defaultValue.
        /// </summary>
        public static string ReadString(this EntityDefinition.Collection entities, string name, bool isTemplate, string defaultValue = null)
        {
            var value = defaultValue;
            CommonFun.ReadValueFrom(entities, name, s => { value = s.Value; }, !isTemplate);
            return value;
        }

        /// <summary>
        /// A missing entry or a value that is not a boolean keeps defaultValue.
        /// </summary>
        public static bool ReadBool(this EntityDefinition.Collection entities, string name, bool isTemplate, bool defaultValue = false)
        {
            var value = defaultValue;
            CommonFun.ReadValueFrom(entities, name, s =>
            {
                if (bool.TryParse(s.Value, out var r)) value = r;
            }, !isTemplate);
            return value;
        }
    }
}
