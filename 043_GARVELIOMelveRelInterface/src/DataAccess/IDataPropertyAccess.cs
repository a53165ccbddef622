using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Interface.DataAccess
{
    public interface IDataPropertyAccess
    {
        /// <summary>
        /// Accepts either a property id or a property name.
        /// </summary>
        DataProperty GetDataPropertyBy(DataItem dataItem, string propertyIdOrName);
        /// <summary>
        /// 获取属性实际值，将对应引用/规格替换成ID
        /// </summary>
        /// <param name="dataItem">数据集合</param>
        /// <param name="propertyIdOrName">属性ID或者属性名称</param>
        /// <returns>属性实际值</returns>
        string GetRealValueOfProperty(DataItem dataItem, string propertyIdOrName);

        /// <summary>
        /// 获取属性实际值，将对应引用/规格替换成ID
        /// </summary>
        /// <param name="dataItem">数据集合</param>
        /// <param name="schemaProperty">属性定义</param>
        /// <returns>属性实际值</returns>
        string GetRealValueOfProperty(DataItem dataItem, SchemaPropertyItem schemaProperty);

        /// <summary>
        /// 获取资质化属性穿入的元素的集合
        /// 1、资质化属性的值是元素ID集合
        /// 2、比如消息能被多个结构化块的端口消费，但具有相同的消息类型的端口其他方向不同，进行资格化分离
        /// </summary>
        /// <param name="dataItem">原始创建的数据项</param>
        /// <param name="schemaControl">属性值关联的数据类型</param>
        /// <returns>数据项的集合</returns>
        List<DataItem> GetFillDataOfPropertyControl(DataItem dataItem, SchemaControl schemaControl);

        /// <summary>
        /// 获取属性显示值
        /// </summary>
        /// <param name="dataItem">数据集合</param>
        /// <param name="propertyIdOrName">属性ID或者属性名称</param>
        /// <returns>属性显示值</returns>
        string GetSimpleDisplayValueOfProperty(DataItem dataItem, string propertyIdOrName);

        /// <summary>
        /// 获取属性显示值
        /// </summary>
        /// <param name="dataItem">数据集合</param>
        /// <param name="propertyIdOrName">属性ID或者属性名称</param>
        /// <returns>属性显示值</returns>
        string GetFullDisplayValueOfProperty(DataItem dataItem, string propertyIdOrName);

        /// <summary>
        /// 获取当前数据下的活的属性值
        /// </summary>
        List<DataProperty> GetValidDataPropertyOfTags(DataItem dataItem);

        /// <summary>
        /// Maps a type string to a port direction string.
        /// </summary>
        string GetPortDirectionByType(string type);
    }
}
