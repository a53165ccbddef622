using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.PubControl.Legend
{
    /// <summary>
    /// A property test of a legend condition: the property (name and display name), its group,
    /// the kind of element its value refers to, the value to test for, and whether it is applied.
    /// </summary>
    public class PropertyTestInfo
    {
        public string PropertyName { get; set; }

        public string PropertyNameAs { get; set; }

        public ElementClassType ElementClass { get; set; }

        public string GroupName { get; set; }

        public bool IsApply { get; set; }

        public object PropertyValue { get; set; }
    }

    /// <summary>
    /// An element-type test of a legend condition: the operation's tagged value (name), whether
    /// subtypes and custom types are included, and the ids of the element types.
    /// </summary>
    public class ElementTypeCondition
    {
        public TaggedValueEntry TaggedValue { get; set; } = new TaggedValueEntry();

        public bool IncludeSubtypes { get; set; }

        public bool IncludeCustomTypes { get; set; }

        public List<string> ElementIdList { get; set; } = new List<string>();
    }

    /// <summary>A key/value tagged value.</summary>
    public class TaggedValueEntry
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
