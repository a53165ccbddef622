/*
 * Named constants for schema names, relation types and state codes, plus extensions that turn enum
 * member names into ids in the current work. ToSchemaId splits a name at its first underscore: the
 * part before it resolves as a meta class and the part after it is looked up as a property of that
 * class. A name without an underscore resolves directly as a meta class.
 */
using System;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Property
{
    /// <summary>
    /// 语义名称：元类名（如 Parameter）或 "元类_属性名"（如 Message_messageSort）。
    /// ToSchemaId 把它换成当前工程里的语义Id / 属性语义Id。
    /// </summary>
    public enum SchemaEnum
    {
        AcceptEventAction, ActivityParameterNode, Association, BehavioralFeature_member, CallOperationAction,
        Component, Connector, ConnectorEnd_role, Connector_end, Constraint, ElementValue, Inactive, Interaction,
        Interface, Lifeline, Message_messageSort, OpaqueExpression, Operation, Parameter, Port, Property,
        ProtocolStateMachine, ProtocolTransition, Refine, Satisfy, SendSignalAction, Signal, State, StateInvariant,
        Stereotype, Table_annotatedElement, TimeEvent, Trace, UseCase, ValueSpecification, Variable
    }

    /// <summary>
    /// This member name also goes through the underscore split, with NamedElement as the meta class
    /// and appliedStereotype as the property.
    /// </summary>
    public enum PackageableElementEnum
    {
        NamedElement_appliedStereotype
    }

    /// <summary>
    /// Meant for ToStereotypeId, which resolves the member name as a stereotype name rather than a
    /// schema name.
    /// </summary>
    public enum StereotypeEnum
    {
        NestedConnectorEnd
    }

    /// <summary>
    /// 消息类型（UML MessageSort 的字面量）
    /// </summary>
    public enum MessageSortEnum
    {
        synchCall, asynchCall, asynchSignal
    }

    public enum AggregationKindEnum
    {
        none
    }

    /// <summary>
    /// 内部关系类型（DataRelation.RelationType）
    /// </summary>
    public enum InternalRelationType
    {
        createRef
    }

    /// <summary>
    /// 连线端（createRef 关系的 Value）
    /// </summary>
    public enum ConnectorEndType
    {
        lineStart, lineEnd
    }

    /// <summary>
    /// DataRelation.RelationType 的取值
    /// </summary>
    public static class RelationalType
    {
        public const string equalRef = "equalRef";
        public const string createRef = "createRef";
        public const string internalRef = "internalRef";
    }

    /// <summary>
    /// DataProperty.State 的取值：0 为元类自身的属性，1 为构造型等追加的属性（StereotypeBuilder 写入）。
    /// </summary>
    public static class DataPropertyState
    {
        public const int Normal = 0;
        public const int Add = 1;
    }

    /// <summary>
    /// SchemaControl.Visblity 的取值：0 为不显示
    /// </summary>
    public static class DockType
    {
        public const int None = 0;
    }

    /// <summary>
    /// SchemaControl.SpecPurpose 的特殊取值：2 为标识符GUID，值经数据属性服务读写
    /// </summary>
    public enum eDataPropertySpecialPurpose
    {
        IdentifierGuid_2 = 2
    }

    public static class SchemaEnumExtends
    {
        /// <summary>
        /// 元类名取语义Id；"元类_属性名" 取该元类（含继承）上同名属性的语义Id，找不到时为空串。
        /// </summary>
        public static string ToSchemaId(this Enum schema)
        {
            string name = schema.ToString();
            // Only the first underscore splits, so a property name after it may itself contain
            // underscores.
            int index = name.IndexOf('_');
            if (index < 0)
            {
                // With no underscore, as in Parameter, the whole name goes to the string
                // ToSchemaId.
                return name.ToSchemaId();
            }
            // For example, Message_messageSort looks up messageSort on Message's schema id; no
            // matching property gives an empty string, never null.
            return SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, name.Substring(0, index).ToSchemaId(), name.Substring(index + 1), out var property) ? property.Id : string.Empty;
        }

        public static string ToStereotypeId(this Enum stereotype)
        {
            return stereotype.ToString().ToStereotypeId();
        }
    }
}
