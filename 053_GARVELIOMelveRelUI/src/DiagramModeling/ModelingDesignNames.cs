/*
 * Extends the modeling design view model with access to the current project's data service,
 * schema-id helpers, and two diagram actions. The first action saves project data. The second
 * shows an element-selection dialog, preloaded with the elements of one type already on the
 * diagram, and then displays the picks inside one command transaction. The rest of the file
 * declares the string constants that the designer compares schema and property names against. It
 * ends with a data-item extension that reads one property value through ExtendMethodService.
 */
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel
    {
        /// <summary>当前工程的数据服务。</summary>
        private ICurrentService CurrentWork => SingleApp.Instance().CurrentWork;

        /// <summary>
        /// Forwards to CustomizationExtend so that callers can leave out the origin, which defaults
        /// to Standard here. The drag-drop checks, by contrast, pass SchemaOrigin.melverel
        /// explicitly.
        /// </summary>
        private static string ToSchemaId(string metaClassConst, SchemaOrigin origin = SchemaOrigin.Standard)
            => CustomizationExtend.ToSchemaId(metaClassConst, origin);

        /// <summary>
        /// Same forwarding and same Standard default as ToSchemaId, but this one returns a
        /// stereotype id.
        /// </summary>
        private static string ToStereotypeId(string metaClassConst, SchemaOrigin origin = SchemaOrigin.Standard)
            => CustomizationExtend.ToStereotypeId(metaClassConst, origin);

        /// <summary>当前图所对应的模型数据项(仿真、分析结果以它为对象)。</summary>
        private DataItem BelongAnalysisItem => CurrentWork.TryGetDataItem(CurrentMapsetModel.Id, out DataItem item) ? item : null;

        /// <summary>
        /// 需求分析图右键"保存分析结果"：把当前图上的分析结果存入工程。
        /// </summary>
        private void MenuRegistAnalysisResult_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The handler ignores its sender and the current diagram. It saves the project data
            // through the storage service singleton, always with the flag set to true.
            GARVELIO.MelveRel.DataService.DataStorageService.Instance().SaveProjectData(true);
        }

        /// <summary>
        /// 显示图的所属模型下某一模型类型的元素：选出的元素放到图上。
        /// </summary>
        private async Task ShowElementV1(MapSetModel mapset, string modelType)
        {
            // If the diagram's owner cannot be found as a data item, the method returns without
            // showing any dialog.
            if (!CurrentWork.TryGetDataItem(mapset.OwnerId, out DataItem owner)) return;
            var windowService = CommonServiceProvider.GetService<IWindowService>();
            var vm = new GARVELIO.MelveRel.PubControl.ViewModels.DisplayMapElementViewModel();
            // The dialog receives the elements of modelType that are already on the diagram before
            // InitData loads the owner. The selection therefore starts from what the diagram
            // already shows.
            vm.SetExistData(GetDisplayMaps(modelType).ToArray());
            vm.InitData(owner, false);
            // The dialog result is awaited. A null or empty list skips the display step, so no
            // empty transaction is opened.
            var selectResult = await windowService.ShowWindow<List<NestedStructureEntity>>(vm);
            if (selectResult?.Count > 0)
            {
                // Begin and End bracket DisplayElements, so all picked elements go into one
                // command set named "显示元素" instead of one set per element.
                GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().BeginTransactionCommandSet("显示元素");
                ((IDiagramOperate)this).DisplayElements(selectResult);
                GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }
    }

    /// <summary>
    /// 图元用到的元类名(传给 CustomizationExtend.ToSchemaId / ToStereotypeId)。
    /// </summary>
    public static class CustomizationName
    {
        /// <summary>
        /// Each constant's value equals its own name, except for Clazz. The identifier used in code
        /// is therefore also the metaclass string handed to the id converters.
        /// </summary>
        public const string Action = "Action";
        public const string ActivityParameterNode = "ActivityParameterNode";
        public const string Behavior = "Behavior";
        public const string Block = "Block";
        public const string Button = "Button";
        public const string CallBehaviorAction = "CallBehaviorAction";
        public const string CallOperationAction = "CallOperationAction";
        /// <summary>
        /// The identifier is spelled Clazz because class is a C# keyword, but the value stays
        /// "Class".
        /// </summary>
        public const string Clazz = "Class";
        public const string ConnectorProperty = "ConnectorProperty";
        public const string ConstraintProperty = "ConstraintProperty";
        public const string DataType = "DataType";
        public const string Diagram = "Diagram";
        public const string ExecutionEvent = "ExecutionEvent";
        public const string Extension = "Extension";
        public const string InputPin = "InputPin";
        public const string InstanceSpecification = "InstanceSpecification";
        public const string Legend = "Legend";
        public const string LegendItem = "LegendItem";
        public const string Lifeline = "Lifeline";
        public const string OutputPin = "OutputPin";
        public const string Parameter = "Parameter";
        public const string Pin = "Pin";
        public const string Port = "Port";
        public const string Property = "Property";
        public const string RadioButton = "RadioButton";
        public const string ReadStructuralFeatureAction = "ReadStructuralFeatureAction";
        public const string Region = "Region";
        public const string Requirement = "Requirement";
        public const string SendSignalAction = "SendSignalAction";
        public const string Signal = "Signal";
        public const string Slot = "Slot";
        public const string State = "State";
        public const string Stereotype = "Stereotype";
        public const string UseCase = "UseCase";
    }

    /// <summary>
    /// 传输对象(流)与其端点的元类名。
    /// </summary>
    public static class ItemCategory
    {
        /// <summary>
        /// Several of these names repeat strings found in CustomizationName. The two classes are
        /// separate lists, so changing a value in one does not change the other.
        /// </summary>
        public const string Activity = "Activity";
        public const string ActivityParameterNode = "ActivityParameterNode";
        public const string Class = "Class";
        public const string InstanceSpecification = "InstanceSpecification";
        public const string Interaction = "Interaction";
        public const string ItemFlow = "ItemFlow";
        public const string Lifeline = "Lifeline";
        public const string OperationalExchange = "OperationalExchange";
        public const string Parameter = "Parameter";
        public const string Port = "Port";
        public const string Property = "Property";
        public const string ResourceExchange = "ResourceExchange";
        public const string ServiceExchange = "ServiceExchange";
        public const string State = "State";
        public const string StateMachine = "StateMachine";
    }

    /// <summary>
    /// 数据属性名(与 PropertyConst 的写法相同)。
    /// </summary>
    public static class PropertyNames
    {
        public const string ActiveHyperlink = PropertyConst.ActiveHyperlink;
        public const string DeferrableTrigger = PropertyConst.DeferrableTrigger;
        public const string Direction = PropertyConst.Direction;
        public const string DoActivity = PropertyConst.DoActivity;
        public const string Element = PropertyConst.Element;
        /// <summary>
        /// The entries with literal strings, such as "entry", "exit", "id" and "isAbstract", are
        /// fixed here. The other entries take whatever value PropertyConst defines.
        /// </summary>
        public const string EntryBehavior = "entry";
        public const string ExitBehavior = "exit";
        public const string ID = "id";
        public const string IsConjugated = PropertyConst.IsConjugated;
        public const string PropertyAdornment = "adornment";
        public const string PropertyAggregation = "aggregation";
        public const string PropertyComposite = "isComposite";
        public const string PropertyType = "type";
        public const string Represents = PropertyConst.Represents;
        public const string Specification = PropertyConst.Specification;
        public const string StateInvariant = PropertyConst.StateInvariant;
        public const string StateSubmachine = "submachine";
        public const string Text = PropertyConst.Text;
        public const string Type = PropertyConst.Type;
        public const string TypeIsActive = "isActive";
        public const string UMLModelElement_Abstract = "isAbstract";
    }

    /// <summary>
    /// Type here holds "type", the same string as PropertyNames.PropertyType.
    /// </summary>
    public static class DataPropertyName
    {
        public const string Type = "type";
        public const string Parameter = "parameter";
    }

    /// <summary>
    /// 图(MapSet)信息字段名：写入 Mark 与修改命令的类型。
    /// </summary>
    public static class MapsetInfoFieldID
    {
        public const string ShowDiagramInfo = "ShowDiagramInfo";
    }

    /// <summary>
    /// 图元记录属性的名称。
    /// </summary>
    public static class GenealogyNameString
    {
        /// <summary>校验结果(严重级别)在图元上的记录名。</summary>
        public const string ValidateResultID = "ValidateResultID";
    }

    /// <summary>
    /// 右键菜单按元类区分的模型类型。
    /// </summary>
    public static class OperateControlSchemas
    {
        /// <summary>
        /// These are static readonly, not const, because each value is computed by calling
        /// ToSchemaId with only the name. That happens once, when the class is initialized.
        /// </summary>
        public static readonly string SchemaDataModel = CustomizationExtend.ToSchemaId("DataModel");
        public static readonly string SchemaRequirementAnalysisInformationExchange = CustomizationExtend.ToSchemaId("InformationExchange");
        public static readonly string SchemaScriptConfigure = CustomizationExtend.ToSchemaId("ScriptConfigure");
    }

    /// <summary>
    /// 右键菜单中可"编辑元素值"(编辑区段)的图元类型。
    /// </summary>
    public static class ElementScriptConfig
    {
        /// <summary>
        /// The set starts empty, and this one static set is shared by every user of the class.
        /// Adding a name that is already present leaves a single entry.
        /// </summary>
        public static readonly HashSet<string> ElementToEditCompartments = new HashSet<string>();
    }

    /// <summary>
    /// 元素属性的取值。
    /// </summary>
    public static class ElementValue
    {
        /// <summary>聚合方式"组合"(aggregation 属性的值)。</summary>
        public const string CompositeAggregationValue = "composite";
    }

    internal static class DataItemPropertyExtend
    {
        /// <summary>
        /// 按属性名取数据属性的值；没有该属性时返回 false。
        /// </summary>
        public static bool TryGetDataPropertyValue(this DataItem dataItem, string proNameAs, out string value)
        {
            // value is set first so that the out parameter is null on every false return.
            value = null;
            if (!ExtendMethodService.TryGetDataProperty(dataItem, proNameAs, out DataProperty dataProperty)) return false;
            // A found property may still hold a null or empty Value. A true result only means that
            // the property exists.
            value = dataProperty.Value;
            return true;
        }
    }
}
