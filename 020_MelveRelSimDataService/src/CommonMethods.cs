/*
 * Classifies a simulation property as a value property, a part-or-reference property, or none, by
 * reading the meta data type named by its data item's "type" property in the current work. Both
 * overloads apply the same rules, and both need SingleApp.Instance().CurrentWork to be set. The
 * SimulationParameter overload first looks up the data item by id.
 */
using MelveRel.Sim.Interfaces.Models;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;

namespace MelveRel.Sim.DataService
{
    public class CommonMethods
    {
        /// <summary>
        /// 获取属性的类型
        /// </summary>
        public static PropertyKind GetPropertyKind(SimulationParameter property)
        {

            DataItem? propertyData = null;
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.DataId, out propertyData);

            // 针对复合属性，经常在配置的时候，自动添加了_+property.Index的数据而存在寻找不到的情况，这个尝试对1进行处理
            if (propertyData == null)
            {
                // Composite properties can carry an "_Index" suffix that has no data item, so the
                // lookup is retried without it: DataId "Mass_2" with Index 2 retries "Mass".
                if (property.Index > 0 && property.DataId.EndsWith($"_{property.Index}"))
                {
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.DataId.Replace($"_{property.Index}", ""), out propertyData);
                }
            }

            // Without a "type" property the result is None.
            if (ExtendMethodService.TryGetDataProperty(propertyData, "type", out var typeProperty))
            {
                MetaDataType type = SingleApp.Instance().CurrentWork.GetMetaDataType(typeProperty.Value);
                // Any type other than Ref, Part or Value, and UserRef explicitly, counts as a
                // value property.
                if ((type != MetaDataType.Ref && type != MetaDataType.Part && type != MetaDataType.Value) ||
                    type == MetaDataType.UserRef)
                {
                    return PropertyKind.ValueProperty;
                }

                // Ref, Part and Value types reach here, and Value therefore becomes
                // PartOrRefProperty unless the schema derives from ConstraintProperty.
                if (CustomizationExtend.IsGeneralizationFrom(propertyData.SchemaId, "ConstraintProperty".ToSchemaId(SchemaOrigin.Map)))
                {
                    return PropertyKind.None;
                }

                return PropertyKind.PartOrRefProperty;

            }

            return PropertyKind.None;
        }

        /// <summary>
        /// Same rules for an already resolved data item, without the suffix retry.
        /// </summary>
        public static PropertyKind GetPropertyKind(DataItem propertyData)
        {
            if (ExtendMethodService.TryGetDataProperty(propertyData, "type", out var typeProperty))
            {
                MetaDataType type = SingleApp.Instance().CurrentWork.GetMetaDataType(typeProperty.Value);
                if ((type != MetaDataType.Ref && type != MetaDataType.Part && type != MetaDataType.Value) ||
                    type == MetaDataType.UserRef)
                {
                    return PropertyKind.ValueProperty;
                }

                if (CustomizationExtend.IsGeneralizationFrom(propertyData.SchemaId, "ConstraintProperty".ToSchemaId(SchemaOrigin.Map)))
                {
                    return PropertyKind.None;
                }

                return PropertyKind.PartOrRefProperty;

            }

            return PropertyKind.None;
        }
    }
}
