using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Extend
{
    /// <summary>
    /// The compartments a shape can show: for each compartment type (a MapRefreshSecondType
    /// value) the kind of entry it lists and the kind of element that owns it. Built from the
    /// current work's schemas on first use, and built again when the current work holds another
    /// schema model (another project was opened).
    /// </summary>
    public class CompartmentTypeDefinition
    {
        private static CompartmentTypeDefinition _instance;

        private List<CompartmentType> _compartmentTypes = new List<CompartmentType>();
        private SchemaModelItem _builtFrom;

        private CompartmentTypeDefinition()
        {
        }

        public static CompartmentTypeDefinition Instance()
        {
            if (_instance == null)
            {
                _instance = new CompartmentTypeDefinition();
            }
            return _instance;
        }

        /// <summary>
        /// The compartment of the given type; a type with no compartment gives an empty one (Type
        /// 0, no name).
        /// </summary>
        public CompartmentType GetCompartmentType(int type)
        {
            return CompartmentTypes.FirstOrDefault(o => o.Type == type);
        }

        /// <summary>
        /// The compartments that an element of the given schema shows, i.e. those whose owner
        /// kind the schema generalizes from; an empty schema id gives every compartment.
        /// </summary>
        public List<CompartmentType> GetIteratorBy(string schemaId)
        {
            if (string.IsNullOrEmpty(schemaId))
            {
                return new List<CompartmentType>(CompartmentTypes);
            }
            return CompartmentTypes.FindAll(o => !string.IsNullOrEmpty(o.Belong) && schemaId.IsGeneralizationFrom(o.Belong));
        }

        /// <summary>
        /// The compartments whose entries are a special kind of the entries of the given
        /// compartment, e.g. the part, reference, value, flow and constraint property compartments
        /// under the property compartment.
        /// </summary>
        public List<CompartmentType> GetSecondLevelCompartmentBy(int type)
        {
            var first = GetCompartmentType(type);
            if (string.IsNullOrEmpty(first.SchemaId))
            {
                return new List<CompartmentType>();
            }
            return CompartmentTypes.FindAll(o => o.Type != type && !string.IsNullOrEmpty(o.SchemaId)
                && o.SchemaId != first.SchemaId && o.SchemaId.IsGeneralizationFrom(first.SchemaId));
        }

        private List<CompartmentType> CompartmentTypes
        {
            get
            {
                var schemaModel = SingleApp.Instance().CurrentWork.SchemaMode;
                if (_builtFrom != schemaModel)
                {
                    _compartmentTypes = Build();
                    _builtFrom = schemaModel;
                }
                return _compartmentTypes;
            }
        }

        private static List<CompartmentType> Build()
        {
            return new List<CompartmentType>
            {
                new CompartmentType((int)MapRefreshSecondType.Property, "属性", "Property", "Class"),
                new CompartmentType((int)MapRefreshSecondType.Port, "端口", "Port", "Class"),
                new CompartmentType((int)MapRefreshSecondType.Reception, "接收", "Reception", "Class"),
                new CompartmentType((int)MapRefreshSecondType.Operation, "操作", "Operation", "Class"),
                new CompartmentType((int)MapRefreshSecondType.EnumerationLiteral, "枚举文字", "EnumerationLiteral", "Enumeration"),
                new CompartmentType((int)MapRefreshSecondType.Constraints, "约束", "Constraint", "Class"),
                new CompartmentType((int)MapRefreshSecondType.TaggedValue, "标签值", "ElementTaggedValue", "Class"),
                new CompartmentType((int)MapRefreshSecondType.PartProeprty, "组成", "PartProperty", "Block"),
                new CompartmentType((int)MapRefreshSecondType.RefProperty, "引用", "ReferenceProperty", "Block"),
                new CompartmentType((int)MapRefreshSecondType.ConstraintProperty, "约束属性", "ConstraintProperty", "Block"),
                new CompartmentType((int)MapRefreshSecondType.FlowProperty, "流属性", "FlowProperty", "Block"),
                new CompartmentType((int)MapRefreshSecondType.ValueProperty, "值", "ValueProperty", "Block"),
                new CompartmentType((int)MapRefreshSecondType.FullPort, "完整端口", "FullPort", "Block"),
                new CompartmentType((int)MapRefreshSecondType.ProxyPort, "代理端口", "ProxyPort", "Block"),
                new CompartmentType((int)MapRefreshSecondType.ConstraintParam, "约束参数", "ConstraintParameter", "ConstraintBlock"),
                new CompartmentType((int)MapRefreshSecondType.Measurement, "测量", "Measurement", "MeasurementSet"),
                new CompartmentType((int)MapRefreshSecondType.FlowPort, "流端口", "FlowPort", "Block"),
                new CompartmentType((int)MapRefreshSecondType.Slot, "槽", "Slot", "InstanceSpecification"),
                new CompartmentType((int)MapRefreshSecondType.ExtensionPoint, "扩展点", "ExtensionPoint", "UseCase"),
                new CompartmentType((int)MapRefreshSecondType.Structure, "结构", "Property", "StructuredClassifier", "结构", false),
            };
        }
    }
}
