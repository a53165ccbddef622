/*
 * Collects property-name strings as constants, in several groups. The first group uses nameof, so
 * each value equals its identifier in PascalCase. The later groups are hand-written camelCase
 * literals, and their values need not follow the field names. Because these are const, each value
 * is copied into referencing assemblies at compile time.
 */
namespace MelveRel.AppFrame.Interface
{
    public sealed class CustomizationPropertyConst
    {
        /// <summary>
        /// Because of nameof, renaming this field to another identifier would also change the
        /// stored string, from "Abbreviation" to the new name.
        /// </summary>
        public const string Abbreviation = nameof(Abbreviation);
        public const string ApplyToSource = nameof(ApplyToSource);
        public const string ApplyToTarget = nameof(ApplyToTarget);
        public const string AllowedRelationships = nameof(AllowedRelationships);
        public const string DisallowedRelationships = nameof(DisallowedRelationships);
        public const string HiddenOwnedDiagrams = nameof(HiddenOwnedDiagrams);
        public const string HiddenOwnedTypes = nameof(HiddenOwnedTypes);
        public const string HideMetatype = nameof(HideMetatype);
        public const string SuggestedOwnedDiagrams = nameof(SuggestedOwnedDiagrams);
        public const string SuggestedOwnedTypes = nameof(SuggestedOwnedTypes);
        public const string TypesForSource = nameof(TypesForSource);
        public const string TypesForTarget = nameof(TypesForTarget);
        public const string PossibleOwners = nameof(PossibleOwners);
        public const string StandardExpertConfiguration = nameof(StandardExpertConfiguration);
        public const string NotUsedUMLProperties = nameof(NotUsedUMLProperties);
        public const string ParticipantEndType = nameof(ParticipantEndType);
        public const string ReferenceEndType = nameof(ReferenceEndType);
        public const string CustomizationTarget = nameof(CustomizationTarget);
        public const string Category = nameof(Category);
        public const string Caption = nameof(Caption);
        public const string Icon = nameof(Icon);
        public const string NodeDisplayFormat = nameof(NodeDisplayFormat);
        public const string MapDisplayFormat = nameof(MapDisplayFormat);
        public const string TextDisplayFormat = nameof(TextDisplayFormat);
        public const string QuickCreateByDrag = nameof(QuickCreateByDrag);
        public const string BindingElementType = nameof(BindingElementType);

        /// <summary>
        /// From here on the values are literal strings that start with a lowercase letter, so
        /// renaming a field leaves its value unchanged.
        /// </summary>
        public const string OriginProperty = "originProperty";
        public const string NewName = "newName";
        public const string NewTypes = "newTypes";

        public const string Name = "name";
        /// <summary>
        /// NewCaption holds "caption", not "newCaption". NewName and NewTypes above, by contrast,
        /// hold values that follow their names.
        /// </summary>
        public const string NewCaption = "caption";
        /// <summary>
        /// Holds lowercase "type", whereas MetaClassConst.Type holds "Type", so a case-sensitive
        /// comparison treats them as different keys.
        /// </summary>
        public const string Type = "type";
        public const string Multiplicity = "multiplicity";
        public const string Documentation = "documentation";
        public const string Express = "express";
        public const string ValueSetter = "valueSetter";
        public const string IsOrdered = "isOrdered";
        public const string IsUnique = "isUnique";
        public const string IsReadOnly = "isReadOnly";

        public const string Properties = "properties";
        public const string Columns = "columns";

        public const string UseAsNode = "useAsNode";
        public const string ShowGroupInElementSpecification = "showGroupInElementSpecification";
        public const string ShowGroupInQuickProperties = "showGroupInQuickProperties";

        public const string TitleBarName = "titleBarName";
        public const string TitleBarDescription = "titleBarDescription";
    }
}
