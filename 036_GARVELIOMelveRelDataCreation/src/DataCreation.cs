/*
 * Provides an abstract base for creating architecture data items in the current work of
 * `SingleApp`: it attaches new items under a package owner, proposes unique names among siblings,
 * fills default property values and diagram metadata, and records back/forward navigation between
 * diagrams. All helpers read the shared `SingleApp.Instance().CurrentWork` and singleton services,
 * so they assume a work is already open. `SchemaId` is set through `SetSchemaId` and is kept
 * separately from the schema id carried by each `DataItem` that the helpers receive.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataCreation
{
    /// <summary>
    /// 数据创建,创建架构数据
    /// </summary>
    public abstract class DataCreation : Interface.DataCreation.IDataCreation
    {
        /// <summary>
        /// UML元素的Schema Id
        /// </summary>
        public string SchemaId { get; private set; }
        /// <summary>
        /// 设置架构结构的Id
        /// </summary>
        public void SetSchemaId(string schemaId)
        {
            this.SchemaId = schemaId;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        protected void AddNewData(DataItem dataItem, string ownerId)
        {
            // If no package owner is found for `ownerId`, nothing is added and no error is raised.
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerId, out var ownerDataItem))
            {
                if (dataItem.GetDataType() == EnumDataType.Model)
                {
                    // The model branch converts the item to a business model and adds it without
                    // passing the owner id, unlike the other two branches.
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, dataItem.TransformBusinessModel());
                }
                else if (dataItem.GetDataType() == EnumDataType.Diagram)
                {
                    // Diagrams (kinds of the diagram folder) are stored as a MapSetModel under the
                    // resolved package owner.
                    MapSetModel mapSetModel = dataItem.Transform();
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerDataItem.Id, mapSetModel);
                }
                else
                {
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerDataItem.Id, dataItem);
                }
            }
        }

        /// <summary>
        /// 通过架构项获取特定规则递增之后的名称
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="specifiedName"></param>
        /// <returns></returns>
        protected string GetIncrementName(DataItem dataItem, string specifiedName = "")
        {
            // Schemas marked as having an empty initial name always get an empty string, before
            // any owner or sibling lookup.
            if (NameCheckService.Instance().IsEmptyInitialName(dataItem.SchemaId))
            {
                return string.Empty;
            }
            string strInitialName = specifiedName;
            if (string.IsNullOrEmpty(specifiedName))
            {
                // When no name is specified, a customization caption is tried first; for a custom
                // diagram, the owner item's value is preferred, and the diagram caption is used
                // only if the owner cannot be found.
                if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var itemSet))
                {
                    strInitialName = itemSet.Caption;
                }
                else if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var customDiagram))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out var dataitem))
                    {
                        strInitialName = dataitem.Value;
                    }
                    else
                    {
                        strInitialName = customDiagram.Caption;
                    }
                }
            }

            string ownerId = dataItem.OwnerId;
            // If the owner item cannot be resolved, the item's own current value is returned
            // unchanged.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out var sourceOwnerItem))
            {
                int index = 0;
                if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ownerId, out var childDataItems))
                {
                    // A null initial name is treated as empty, so the comparison never matches
                    // null sibling values.
                    var name = strInitialName ?? "";
                    // Only siblings with the same schema id count as clashes. For example, with
                    // initial name "Block" and siblings "Block" and "Block1" of that schema, the
                    // loop tries "Block1" and then returns "Block2".
                    while (childDataItems.Exists(o => o.Value == name && o.SchemaId == dataItem.SchemaId))
                    {
                        name = $"{strInitialName}{++index}";
                    }
                    if (index != 0)
                    {
                        return name;
                    }
                    // Reached only when no suffix was added, so the initial name is kept whole,
                    // e.g. "Part10" stays "Part10".
                    return name;
                }
                // If the children of the owner cannot be listed, the initial name is returned
                // without any uniqueness check.
                return strInitialName ?? "";
            }

            return dataItem.Value;
        }

        /// <summary>
        /// 把系统默认值输入为模型默认属性
        /// </summary>
        protected void FillDefaultPropertyBy(DataItem data, ToolBarButton toolBarButton = null)
        {
            // There are three sources for defaults: the project's default-properties table keyed
            // by inherent metaclass or stereotype (no button), the same table keyed by the
            // button's metaclass or stereotype, or the button's own default values.
            if (toolBarButton == null) //工程初始化的情形，工具按钮为空时候使用
            {
                if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork,
                        data.SchemaId,
                        out var inherentMetaClass, out var inherentStereotypes))
                {
                    // The first inherent stereotype takes precedence over the metaclass as the
                    // lookup key; unlike the button path, this one has no fallback to the
                    // metaclass.
                    string key = inherentMetaClass?.Id;
                    if (inherentStereotypes != null && inherentStereotypes.Length > 0)
                    {
                        key = inherentStereotypes[0].Id;
                    }
                    DefaultModelPropertiesItem defaultModelPropertiesItem = ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == key);
                    if (defaultModelPropertiesItem != null)
                    {
                        foreach (var toolBarDefaultValue in defaultModelPropertiesItem.ToolBarDefaultValue)
                        {
                            data.TrySetDataPropertyValueBy(toolBarDefaultValue.PropertyId, toolBarDefaultValue.DefaultValue);
                        }
                    }
                }
            }
            else if (toolBarButton.UseDefaultPropertyValue) //使用模型默认值
            {
                string key = toolBarButton.MetaClass;
                if (toolBarButton.Stereotypes != null && toolBarButton.Stereotypes.Length > 0)
                {
                    key = toolBarButton.Stereotypes[0];
                }
                var modelPropValue = ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == key);
                // If no entry is found for the stereotype key, the lookup is retried with the
                // metaclass alone.
                if (modelPropValue == null)
                {
                    modelPropValue = ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Find(o => o.Id == toolBarButton.MetaClass);
                }
                if (modelPropValue != null)
                {
                    foreach (var defaultValue in modelPropValue.ToolBarDefaultValue)
                    {
                        data.TrySetDataPropertyValueBy(defaultValue.PropertyId, defaultValue.DefaultValue);
                    }
                }
            }
            else
            {
                foreach (var defaultValue in toolBarButton.ToolBarDefaultValues)
                {
                    data.TrySetDataPropertyValueBy(defaultValue.PropertyId, defaultValue.DefaultValue);
                }
            }

            // This runs after every default source, so composite aggregation is forced on
            // generalizations of MeasurableElement even if a default set it otherwise.
            if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("MeasurableElement"), false))
            {
                data.TrySetDataPropertyValue("isComposite", "true");
                data.TrySetDataPropertyValue("aggregation", "composite");
            }
        }

        protected void FillDiagramInfo(DataItem data)
        {
            // Local time is formatted as, for example, "2000/01/31 14:05:09"; the two dates come
            // from separate `DateTime.Now` reads and can differ slightly.
            data.TrySetDataPropertyValue("Creation date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            data.TrySetDataPropertyValue("Author", Environment.UserName);
            data.TrySetDataPropertyValue("Modification date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            data.TrySetDataPropertyValue("Last modified by", Environment.UserName);
        }

        protected void AddBackForwardDiagramId(DataItem diagDataItem)
        {
            // History is recorded only when diagrams open in the current tab; a null item is
            // ignored.
            if (TabBackForwardService.Instance().OpenTabType == OpenTabType.InCurTab && diagDataItem != null)
            {
                string currentDiagramID = string.Empty;
                if (GlobalInterfaceController.Instance().DiagramOperate != null)
                {
                    var diagram = GlobalInterfaceController.Instance().DiagramOperate.GetCurrentDiagram();
                    if (diagram != null)
                    {
                        currentDiagramID = diagram.DiagramID;
                    }
                }
                // The pair records the diagram being left (empty if none is open or no diagram
                // operator exists) followed by the new diagram's id.
                TabBackForwardService.Instance().AddDiagramId(new string[] {
                        currentDiagramID , diagDataItem.Id });
            }
        }
    }
}
