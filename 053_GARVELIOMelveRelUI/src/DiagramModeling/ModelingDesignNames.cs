using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel
    {
        /// <summary>当前工程的数据服务。</summary>
        private ICurrentService CurrentWork => SingleApp.Instance().CurrentWork;

        private static string ToSchemaId(string metaClassConst, SchemaOrigin origin = SchemaOrigin.Standard)
            => CustomizationExtend.ToSchemaId(metaClassConst, origin);

        private static string ToStereotypeId(string metaClassConst, SchemaOrigin origin = SchemaOrigin.Standard)
            => CustomizationExtend.ToStereotypeId(metaClassConst, origin);
    }

    /// <summary>
    /// 图元用到的元类名(传给 CustomizationExtend.ToSchemaId / ToStereotypeId)。
    /// </summary>
    public static class CustomizationName
    {
        public const string Action = "Action";
        public const string ActivityParameterNode = "ActivityParameterNode";
        public const string Behavior = "Behavior";
        public const string Block = "Block";
        public const string Button = "Button";
        public const string CallBehaviorAction = "CallBehaviorAction";
        public const string CallOperationAction = "CallOperationAction";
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

    public static class DataPropertyName
    {
        public const string Type = "type";
        public const string Parameter = "parameter";
    }
}
