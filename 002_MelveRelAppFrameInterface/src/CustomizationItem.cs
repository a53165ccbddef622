using MessagePack;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 自定义项：为一个或多个目标语义（CustomizationTarget）定义显示、归属和连接规则。
    /// The list-valued settings are arrays of schema ids and have no defaults, so each can be null.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(CustomizationItem))]
    public sealed class CustomizationItem
    {
        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public string Caption { get; set; }
        [Key(3)]
        public string Abbreviation { get; set; }
        [Key(4)]
        public string Category { get; set; }
        [Key(5)]
        public string Keyword { get; set; }
        /// <summary>
        /// 目标语义；the first entry is the main target.
        /// </summary>
        [Key(6)]
        public string[] CustomizationTarget { get; set; }
        [Key(7)]
        public string[] ApplyToSource { get; set; }
        [Key(8)]
        public string[] ApplyToTarget { get; set; }
        [Key(9)]
        public string[] AllowedRelationships { get; set; }
        [Key(10)]
        public string[] DisallowedRelationships { get; set; }
        [Key(11)]
        public string[] HiddenOwnedDiagrams { get; set; }
        [Key(12)]
        public string[] HiddenOwnedTypes { get; set; }
        [Key(13)]
        public bool HideMetatype { get; set; }
        [Key(14)]
        public string[] SuggestedOwnedDiagrams { get; set; }
        [Key(15)]
        public string[] SuggestedOwnedTypes { get; set; }
        [Key(16)]
        public string[] TypesForSource { get; set; }
        [Key(17)]
        public string[] TypesForTarget { get; set; }
        [Key(18)]
        public string[] PossibleOwners { get; set; }
        [Key(19)]
        public string StandardExpertConfiguration { get; set; }
        [Key(20)]
        public string NotUsedUMLProperties { get; set; }
        [Key(21)]
        public string ParticipantEndType { get; set; }
        [Key(22)]
        public string ReferenceEndType { get; set; }
        [Key(23)]
        public string NodeDisplayFormat { get; set; }
        [Key(24)]
        public string MapDisplayFormat { get; set; }
        [Key(25)]
        public string TextDisplayFormat { get; set; }
        [Key(26)]
        public string[] QuickCreateByDrag { get; set; }
        [Key(27)]
        public string[] BindingElementType { get; set; }
        [Key(28)]
        public List<MetaProperty> MetaProperties { get; set; }
        [Key(29)]
        public List<PropertyGroup> PropertyGroups { get; set; }
        [Key(30)]
        public List<DerivedPropertySpecification> DerivedPropertySpecifications { get; set; }
        /// <summary>
        /// Package path of the customization, names joined by '-'.
        /// </summary>
        [Key(31)]
        public string MarkId { get; set; }
    }

    /// <summary>
    /// 元属性重定义：在自定义项中改写原属性（OriginProperty）的名称、类型或建议值。
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(MetaProperty))]
    public sealed class MetaProperty
    {
        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string OriginProperty { get; set; }
        [Key(2)]
        public string NewName { get; set; }
        [Key(3)]
        public string[] NewTypes { get; set; }
        [Key(4)]
        public string[] SuggestedValues { get; set; }
    }

    /// <summary>
    /// 属性分组：自定义项在规格窗口和快速属性中显示的一组属性。
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(PropertyGroup))]
    public sealed class PropertyGroup
    {
        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string[] Properties { get; set; }
        [Key(2)]
        public string[] Columns { get; set; }
        [Key(3)]
        public bool UseAsNode { get; set; }
        [Key(4)]
        public bool ShowGroupInElementSpecification { get; set; }
        [Key(5)]
        public bool ShowGroupInQuickProperties { get; set; }
        [Key(6)]
        public string TitleBarName { get; set; }
        [Key(7)]
        public string TitleBarDescription { get; set; }
    }

    /// <summary>
    /// 派生属性规格：由表达式或类型描述、在自定义项上追加的属性。
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(DerivedPropertySpecification))]
    public sealed class DerivedPropertySpecification
    {
        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public string Caption { get; set; }
        /// <summary>
        /// Type id of the value.
        /// </summary>
        [Key(3)]
        public string Type { get; set; }
        [Key(4)]
        public string Multiplicity { get; set; }
        [Key(5)]
        public string Documentation { get; set; }
        /// <summary>
        /// A StructuredExpress as JSON; when set it decides the property's control.
        /// </summary>
        [Key(6)]
        public string Expression { get; set; }
        [Key(7)]
        public string ValueSetter { get; set; }
        [Key(8)]
        public bool IsOrdered { get; set; }
        [Key(9)]
        public bool IsReadOnly { get; set; }
        [Key(10)]
        public bool IsUnique { get; set; }
    }
}
