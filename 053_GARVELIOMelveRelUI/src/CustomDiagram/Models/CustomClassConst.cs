/*
 * Defines CustomProperty, the row shape that describes one editable setting by label, group,
 * editor control type and value. It also holds fixed tables of such rows for the dependency
 * matrix, generic table, relation map and instance-creation wizard, plus the group labels those
 * tables use. The tables are keyed by plain setting names and carry no values, unlike the
 * GUID-keyed rows PropertyAttribute builds from attributes. ControlType strings reuse the Category
 * names of the property classes, such as BooleanCheckEdit and ComboBoxEdit. Adding a key that
 * already exists in the same table makes its collection initializer throw when the class is first
 * used.
 */
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Models
{
    /// <summary>
    /// Each table is a public static mutable field initialized once, and its CustomProperty objects
    /// are shared by every reader. Setting PropertyValue or DataItemId on an entry therefore
    /// changes it for all later users of that table. Keys such as DescriptionArea, ShowScope,
    /// RowElementType and ShowElementType appear in more than one table, but they are separate
    /// entries in separate dictionaries and do not collide. The matrix and relation map tables hold
    /// twenty entries each, the generic table nine and the wizard three. The wizard entries set no
    /// GroupName, so theirs stays null.
    /// </summary>
    public class CustomClassConst
    {

        /// <summary>
        /// 自定义依赖关系矩阵
        /// </summary>
        public static Dictionary<string, CustomProperty> CustomMatrixDic = new Dictionary<string, CustomProperty>()
        {
            {"TakeWholeModelAsScope",new CustomProperty(){PropertyNameAs="以整个模型为范围",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"Direction",new CustomProperty(){PropertyNameAs="方向",ControlType="ComboBoxEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"DependencyCriteria",new CustomProperty(){PropertyNameAs="依赖准则",ControlType="TablestyleDependencyCriteriaMultiSelectEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"ShowElement",new CustomProperty(){PropertyNameAs="显示元素",ControlType="ComboBoxEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"ShowInnerDependencies",new CustomProperty(){PropertyNameAs="显示内部依赖",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"SuppressCriteriaArea",new CustomProperty(){PropertyNameAs="抑制条件区域",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"IsReadOnly",new CustomProperty(){PropertyNameAs="只读",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"DescriptionArea",new CustomProperty(){PropertyNameAs="描述区域",ControlType="MultiRowInputEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"HideTypes",new CustomProperty(){PropertyNameAs="隐藏类型",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"HideScope",new CustomProperty(){PropertyNameAs="隐藏范围",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"HideDependencyCriteria",new CustomProperty(){PropertyNameAs="隐藏依赖准则",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.DependencyMatrix}},
            {"ColumnTypesIncludeSubtypes",new CustomProperty(){PropertyNameAs="列类型包含子类型",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.Cloumn}},
            {"ColumnOwnerDisplayMode",new CustomProperty(){PropertyNameAs="列所属显示模式",ControlType="ComboBoxEdit",GroupName=PropertyGroupName.Cloumn}},
            {"ColumnElementType",new CustomProperty(){PropertyNameAs="列元素类型",ControlType="TreestyleElementTypeMultiSelectEdit",GroupName=PropertyGroupName.Cloumn}},
            {"ColumnPropertyFilter",new CustomProperty(){PropertyNameAs="列属性过滤",ControlType="TablestylePropertySelectEdit",GroupName=PropertyGroupName.Cloumn}},
            {"RowTypesIncludeSubtypes",new CustomProperty(){PropertyNameAs="行类型包含子类型",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.Row}},
            {"RowOwnerDisplayMode",new CustomProperty(){PropertyNameAs="行所属显示模式",ControlType="ComboBoxEdit",GroupName=PropertyGroupName.Row}},
            {"RowElementType",new CustomProperty(){PropertyNameAs="行元素类型",ControlType="TreestyleElementTypeMultiSelectEdit",GroupName=PropertyGroupName.Row}},
            {"RowPropertyFilter",new CustomProperty(){PropertyNameAs="行属性过滤",ControlType="TablestylePropertySelectEdit",GroupName=PropertyGroupName.Row}},
            {"RowSortingMode",new CustomProperty(){PropertyNameAs="行排序模式",ControlType="ComboBoxEdit",GroupName=PropertyGroupName.Row}}
        };
        /// <summary>
        /// 自定义通用表格
        /// </summary>
        public static Dictionary<string, CustomProperty> CustomTableDic = new Dictionary<string, CustomProperty>()
        {
            {"ShowScopeAsRoot",new CustomProperty(){PropertyNameAs="根节点作为范围",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.GenericTable}},
            {"RowElementType",new CustomProperty(){PropertyNameAs="行元素类型",ControlType="TreestyleElementTypeMultiSelectEdit",GroupName=PropertyGroupName.GenericTable}},
            {"Columns",new CustomProperty(){PropertyNameAs="列",ControlType="TablestylePropertySelectEdit",GroupName=PropertyGroupName.GenericTable}},
            {"RowFilter",new CustomProperty(){PropertyNameAs="行过滤",ControlType="TablestylePropertySelectEdit",GroupName=PropertyGroupName.GenericTable}},
            {"HideColumns",new CustomProperty(){PropertyNameAs="隐藏列",ControlType="TablestylePropertySelectEdit",GroupName=PropertyGroupName.GenericTable}},
            {"ShowFilter",new CustomProperty(){PropertyNameAs="显示过滤",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.GenericTable}},
            {"ShowElementType",new CustomProperty(){PropertyNameAs="显示元素类型",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.GenericTable}},
            {"DescriptionArea",new CustomProperty(){PropertyNameAs="描述区域",ControlType="MultiRowInputEdit",GroupName=PropertyGroupName.GenericTable}},
            {"ShowScope",new CustomProperty(){PropertyNameAs="显示范围",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.GenericTable}}
        };

        /// <summary>
        /// 自定义关系图
        /// </summary>
        public static Dictionary<string, CustomProperty> CustomRelationMapDic = new Dictionary<string, CustomProperty>()
        {
            {"CutElementNames",new CustomProperty(){PropertyNameAs="裁剪元素名称",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowElementNumbers",new CustomProperty(){PropertyNameAs="显示元素编号",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"IncludeSubtypes",new CustomProperty(){PropertyNameAs="包含子类型",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowLegend",new CustomProperty(){PropertyNameAs="显示图例",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowParameters",new CustomProperty(){PropertyNameAs="显示参数",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowSingleNodePerElement",new CustomProperty(){PropertyNameAs="显示元素的前一个节点",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowAppliedStereotype",new CustomProperty(){PropertyNameAs="显示应用构造型",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ElementTypes",new CustomProperty(){PropertyNameAs="元素类型",ControlType="TreestyleElementTypeMultiSelectEdit",GroupName=PropertyGroupName.RelationMap}},
            {"RelationCriterion",new CustomProperty(){PropertyNameAs="关系准则",ControlType="TablestyleDependencyCriteriaMultiSelectEdit",GroupName=PropertyGroupName.RelationMap}},
            {"Layout",new CustomProperty(){PropertyNameAs="布局",ControlType="ComboBoxEdit",GroupName=PropertyGroupName.RelationMap}},
            {"Depth",new CustomProperty(){PropertyNameAs="深度",ControlType="IntegerEdit",GroupName=PropertyGroupName.RelationMap}},
            {"FilterAreaExpanded",new CustomProperty(){PropertyNameAs="展开过滤区域",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"MakeSelectAsContext",new CustomProperty(){PropertyNameAs="启用选中节点作为背景元素",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowFullTypes",new CustomProperty(){PropertyNameAs="显示完整类型",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowRelationStyle",new CustomProperty(){PropertyNameAs="显示关系样式",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"DescriptionArea",new CustomProperty(){PropertyNameAs="描述区域",ControlType="MultiRowInputEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowScope",new CustomProperty(){PropertyNameAs="显示范围",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowContext",new CustomProperty(){PropertyNameAs="显示背景元素",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowElementType",new CustomProperty(){PropertyNameAs="显示元素类型",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}},
            {"ShowRelationCriterion",new CustomProperty(){PropertyNameAs="显示关系准则",ControlType="BooleanCheckEdit",GroupName=PropertyGroupName.RelationMap}}
        };
        /// <summary>
        /// 自定义创建向导
        /// </summary>
        public static Dictionary<string, CustomProperty> CreateInstanceWizardDic = new Dictionary<string, CustomProperty>()
        {
             {"Type",new CustomProperty(){PropertyNameAs="类型",ControlType="SingleElementDisplay"}},
             {"Name",new CustomProperty(){PropertyNameAs="名称",ControlType="TextDisplay"}},
             {"Value",new CustomProperty(){PropertyNameAs="值",ControlType="TreestyleSingleSelectEdit"}}
        };
    }

    /// <summary>
    /// Rows are filled in two ways here. PropertyAttribute copies a property's DisplayName into
    /// PropertyNameAs, its Description into GroupName, its Category into ControlType and its
    /// current value into PropertyValue. The static tables in CustomClassConst set only the name,
    /// control type and group. Neither sets DataItemId, and nothing here checks that ControlType
    /// names a known editor.
    /// </summary>
    public class CustomProperty
    {
        /// <summary>
        /// 属性名称
        /// </summary>
        public string PropertyNameAs { get; set; }

        /// <summary>
        /// 属性分组
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 属性控件类型
        /// </summary>
        public string ControlType { get; set; }

        /// <summary>
        /// 属性值
        /// </summary>
        public object PropertyValue { get; set; }

        /// <summary>
        /// 带有属性项的id
        /// </summary>
        public string DataItemId { get; set; }
    }
    /// <summary>
    /// These labels are static but not readonly. The CustomClassConst initializers read them when
    /// that class is first used, so each table entry stores the label string current at that
    /// moment. Reassigning a field afterwards does not change GroupName on existing table rows,
    /// only on entries created later from the field.
    /// </summary>
    public class PropertyGroupName
    {

        /// <summary>
        /// 自定义依赖关系矩阵
        /// </summary>
        public static string DependencyMatrix = "依赖关系矩阵";
        /// <summary>
        /// Groups the dependency matrix's column settings, keeping them apart from its row
        /// settings.
        /// </summary>
        public static string Cloumn = "列";
        /// <summary>
        /// Groups the dependency matrix's row settings, including the row sorting mode.
        /// </summary>
        public static string Row = "行";

        /// <summary>
        /// 自定义通用表格
        /// </summary>
        public static string GenericTable = "通用表格";


        /// <summary>
        /// 自定义关系图
        /// </summary>
        public static string RelationMap = "关系图";
    }

}
