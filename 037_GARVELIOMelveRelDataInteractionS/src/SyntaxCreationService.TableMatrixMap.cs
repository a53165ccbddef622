using System.Collections.Generic;
using GARVELIO.MelveRel.UMLParser.MDElement;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 表格、矩阵、关系地图导出时使用的属性名单。
    /// </summary>
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// The table, matrix and relation map diagrams exported so far; GenerateTableMatrixMapModel
        /// adds each item once.
        /// </summary>
        private readonly List<Diagram> ListExportTableMatrixRelationMaps = new();

        /// <summary>
        /// The xmi:id found by the last template stereotype search (TraverseItems).
        /// </summary>
        private string AdapterStereotypeId = string.Empty;

        /// <summary>
        /// 矩阵过滤（MatrixFilter）节点的属性：行列元素类型、范围及是否包含子类型。
        /// </summary>
        private static readonly List<string> MatrixFilterProperty = new() { "rowElementType", "columnElementType", "rowScope", "columnScope", "rowTypeIncludeSubtypes", "columnTypeIncludeSubtypes" };

        /// <summary>
        /// 依赖矩阵节点的属性：关系依据与显示设置。
        /// </summary>
        private static readonly List<string> MatrixListProperty = new() { "dependencyCriteria", "direction", "showElement", "showInnerDependencies", "suppressCriteriaArea", "readOnly" };

        /// <summary>
        /// 表格节点的属性。
        /// </summary>
        private static readonly List<string> TableListProperty = new() { "rowElementType", "rowElements", "columnIds", "hideColumn", "expandedRows", "sort" };

        /// <summary>
        /// 关系地图节点的属性。
        /// </summary>
        private static readonly List<string> RelationMapListProperty = new() { "relationCriterion", "elementTypes", "depth", "layout", "showLegend", "showRelationCriterion" };

        /// <summary>
        /// Schema property names exported under another name: the diagram information names with
        /// spaces take underscores, as SetDiagramInfo writes them.
        /// </summary>
        private static readonly Dictionary<string, string> SpecPropertyNameDic = new()
        {
            { "Creation date", "Creation_date" },
            { "Modification date", "Modification_date" },
            { "Last modified by", "Last_modified_by" },
        };
    }

    /// <summary>
    /// DataProperty.State 的取值。
    /// </summary>
    public static class StateFlags
    {
        /// <summary>
        /// The property has been set on the item (it is not a default property).
        /// </summary>
        public const int Active = 1;
    }

    /// <summary>
    /// 语法创建使用的常量。
    /// </summary>
    public static class SyntaxConstant
    {
        /// <summary>
        /// Relation mark of an item that stands for the same element as its target (a pin and
        /// the parameter it is synchronized with).
        /// </summary>
        public const string equalRef = "equalRef";
    }

    /// <summary>
    /// 依据条目 taggedValues 的键。
    /// </summary>
    public enum EnumCriteriaItemAttribute
    {
        name,
        color
    }

    /// <summary>
    /// 依据参数的符号名。
    /// </summary>
    public enum EnumNameItem
    {
        /// <summary>
        /// 当前上下文元素
        /// </summary>
        THIS
    }

    /// <summary>
    /// XMI 依据（StructuredExpression）的序列化约定。
    /// </summary>
    public static class XmiDependencyCriteriaService
    {
        /// <summary>
        /// XML name (key) → the attribute name that the criteria model serializes instead (value),
        /// because XmlSerializer cannot write a prefixed or xmlns attribute from a plain property.
        /// After serialization each value is turned back into its key.
        /// </summary>
        public static readonly Dictionary<string, string> ReplaceCharDic = new()
        {
            { "xsi:type", "xsitype" },
            { "xmlns:xsi", "xmlnsxsi" },
            { "xmlns", "xmlnames" },
        };
    }
}
