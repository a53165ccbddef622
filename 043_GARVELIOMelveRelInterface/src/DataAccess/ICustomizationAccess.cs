using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface.DataAccess
{
    /// <summary>
    /// Queries keyed by schema id; most results are lists or dictionaries of creatable items.
    /// </summary>
    public interface ICustomizationAccess
    {
        /// <summary>
        /// 当前模型树中的节点可以直接创建元素
        /// </summary>
        /// <param name="schemaId">当前元素schemaId</param>
        /// <returns>所有可以直接创建的元素</returns>
        Dictionary<string, List<CustomizationItem>> GetAllCreateElements(string schemaId);

        /// <summary>
        /// 当前模型树中的节点可以直接创建图
        /// </summary>
        /// <param name="schemaId">当前元素schemaId</param>
        /// <returns>所有可以直接创建的图</returns>
        Dictionary<string, List<MetaDiagram>> GetAllCreateDiagramings(string schemaId);

        /// <summary>
        /// 根据数据源类型获取可以直接创建的类型
        /// </summary>
        /// <param name="datasourceType">数据源类型</param>
        List<CustomizationItem> GetAllowCreateTypeBy(string datasourceType);

        /// <summary>
        /// 根据当前元素可以创建的，指向自己（目标端是自己）的关联关系
        /// </summary>
        /// <param name="schemaId">当前元素schemaId</param>
        /// <returns>当前元素的所有可以创建的，指向自己的关联关系</returns>
        Dictionary<string, List<CustomizationItem>> GetAllCreateIncomingRelations(string schemaId);

        /// <summary>
        /// 根据当前元素可以创建的，自己指向别人（源端是自己）的关联关系
        /// </summary>
        /// <param name="schemaId">当前元素schemaId</param>
        /// <returns>当前元素的所有可以创建的，自己指向别人的关联关系</returns>
        Dictionary<string, List<CustomizationItem>> GetAllCreateOutgoingRelations(string schemaId);

        /// <summary>
        /// 根据shcemaId获取所有可以创建的元素（泛化创建）
        /// </summary>
        /// <param name="schemaId">通过shcemaId获取当前元素和基类schemaId</param>
        /// <param name="baseSchemaIds">指定可以创建的schemaId集合</param>
        List<CustomizationItem> GetCreateElementsByGeneralized(string schemaId, params string[] baseSchemaIds);

        /// <summary>
        /// 根据当前元素设置的Compartment，可以创建元素
        /// </summary>
        /// <param name="schemaId">通过shcemaId获取当前元素和基类schemaId</param>
        /// <param name="baseSchemaIds">指定可以创建的schemaId集合</param>
        List<CustomizationItem> GetCreateElemnetsInCompartment(string schemaId, params string[] baseSchemaIds);

        /// <summary>
        /// 根据当前元素的属性区域，可以创建元素
        /// </summary>
        /// <param name="schemaId">通过shcemaId获取当前元素和基类schemaId</param>
        /// <param name="baseSchemaIds">指定可以创建的schemaId集合</param>
        List<CustomizationItem> GetCreateElemnetsInPropertyArea(string schemaId, params string[] baseSchemaIds);

        /// <summary>
        /// 获取基类（泛化）SchemaId
        /// </summary>
        /// <param name="baseSchemaId">基类schemaId</param>
        List<CustomizationItem> GetCustomizationItemByGeneralized(params string[] baseSchemaId);

        /// <summary>
        /// 获取classifiter对应的实例规格的SchemaId
        /// </summary>
        /// <param name="classifierSchemaId">定型器的SchemaId</param>
        CustomizationItem GetCreateInstanceSpecificationByClassifier(string classifierSchemaId);

        /// <summary>
        /// 获取通过关联关系可以创建的终点元素
        /// </summary>
        /// <param name="sourceSchemaId">源端schemaId</param>
        /// <param name="targetSchemaId">目标端schemaId</param>
        /// <param name="isComposite">是否为级联关系</param>
        string GetCreateEndElementByAssociation(string sourceSchemaId, string targetSchemaId, bool isComposite = false);

        /// <summary>
        /// 获取关键词
        /// </summary>
        /// <param name="schemaId">当前元素schemaId</param>
        string GetKeyword(string schemaId);

        /// <summary>
        /// 获取专家工具设置
        /// </summary>
        Dictionary<string, int> GetStandardAndExpertConfig(string schemaId);

        /// <summary>
        /// 获取UML配置
        /// </summary>
        Dictionary<string, bool> GetUMLUsedConfiguration(string schemaId);

        /// <summary>
        /// 根据schemaId获取属性分组
        /// </summary>
        /// <param name="schemaId">当前元素schemaId</param>
        List<PropertyGroup> GetPropertyGroups(string schemaId);

        /// <summary>
        /// 通过拖拽可以进行创建的元素的规则
        ///  1、拖拽到图上，获取可以直接创建的
        ///  2、拖拽到元素的主体区域
        ///  3、拖拽到元素的属性区域
        /// </summary>
        /// <param name="schemaId">元素schemaId</param>
        /// <param name="targetDigram">图的schemaId</param>
        DragToCreateRule GetCreateElementByDragToDiagram(string schemaId, DiagramObject targetDigram);

        /// <summary>
        /// 通过拖拽可以进行创建的元素的规则
        ///  3、拖拽到元素的属性区域
        /// </summary>
        /// <param name="schemaId">元素schemaId</param>
        /// <param name="targetElement">目标元素的schemaId</param>
        DragToCreateRule GetCreateElementByDragToElement(string schemaId, string targetElement);

        /// <summary>
        /// 获取节点的显示格式
        /// </summary>
        string GetNodeDisplayFormat(string schemaId);

        /// <summary>
        /// 获取地图类型的显示格式
        /// </summary>
        string GetMapDisplayFormat(string schemaId);

        /// <summary>
        /// 获取文字类型的显示格式
        /// </summary>
        string GetTextDisplayFormat(string schemaId);

        /// <summary>
        /// 根据当前schemaId获取可以进行绑定的元素类型
        /// </summary>
        List<CustomizationItem> GetBindingElementType(string schemaId);

        /// <summary>
        /// 通过当前元素的SchemaId获取固定隶属图的SchemaId
        /// </summary>
        /// <param name="schemaId">当前元素的SchemaId</param>
        /// <returns>固定隶属图的SchemaId</returns>
        string GetFixedBelongTypeOfDiagram(string schemaId);

        /// <summary>
        /// 根据当前元素和新的迁移元素，判读此次迁移操作是否允许
        /// </summary>
        /// <param name="sourceSchemaId">当前元素的SchemaId</param>
        /// <param name="targetSchemaId">新的迁移元素的SchemaId</param>
        /// <returns>是否允许</returns>
        bool IsAllowToBeCreated(string sourceSchemaId, string targetSchemaId);
    }
}
