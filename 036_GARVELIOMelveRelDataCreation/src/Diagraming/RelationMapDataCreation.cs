/*
 * Creates relation map diagram data items and fills their default properties from the workspace's
 * custom relation map definition. CreateNew adds the item, copies the defaults, then calls the
 * base-class diagram setup and adds a product tree node. CreateXmiNew keeps the given name and id
 * and also copies the defaults, but it skips the diagram info and the tree node.
 * InitDefaultProperty copies settings only when the definition found is a DiagramRelationMap.
 */
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.Diagraming
{
    public class RelationMapDataCreation : DataCreation, IDiagramingDataCreation
    {
        /// <summary>
        /// The name argument is not used; the Value always comes from GetIncrementName.
        /// </summary>
        public DataItem CreateNew(string ownerId, string name = "")
        {
            //创建数据对象
            var newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,SchemaId, ownerId);
            //设置唯一名称
            newData.Value = GetIncrementName(newData);
            // Adds the item under the owner before defaults are set, so InitDefaultProperty writes
            // to an item that is already in the model.
            AddNewData(newData, ownerId);
            //设置默认值
            InitDefaultProperty(newData);
            // The base-class diagram info and back/forward id steps run after the defaults and
            // before the tree node is added.
            FillDiagramInfo(newData);
            AddBackForwardDiagramId(newData);
            ProductTreeServiceProxyer.Instance().AddTreeNode(newData, TreeOperate.NewNode);
            return newData;
        }
        public DataItem CreateXmiNew(string ownerId, string name = "", string dataId = "")
        {
            //创建数据对象
            var newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,SchemaId, ownerId, dataId);
            // The caller's name is kept as is, and the dataId passed to CreateInstance lets the
            // item take a given id.
            newData.Value = name;
            AddNewData(newData, ownerId);
            //设置默认值
            InitDefaultProperty(newData);
            return newData;
        }
        /// <summary>
        /// Does nothing when no custom diagram matches the item's SchemaId or when the match is not
        /// a DiagramRelationMap.
        /// </summary>
        public void InitDefaultProperty(DataItem dataItem)
        {
            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork,dataItem.SchemaId, out var d) 
                && d is DiagramRelationMap diagram)
            {
                dataItem.TrySetDataPropertyValue("cutElementNames", diagram.CutElementNames.ToString());
                dataItem.TrySetDataPropertyValue("includeSubtypes", diagram.IncludeSubtypes.ToString());
                dataItem.TrySetDataPropertyValue("showElementNumbers", diagram.ShowElementNumbers.ToString());
                dataItem.TrySetDataPropertyValue("showLegend", diagram.ShowLegend.ToString());
                dataItem.TrySetDataPropertyValue("showParameters", diagram.ShowParameters.ToString());
                dataItem.TrySetDataPropertyValue("showSingleNodePerElement",
                    diagram.ShowSingleNodePerElement.ToString());
                dataItem.TrySetDataPropertyValue("showAppliedStereotypes",
                    diagram.ShowAppliedStereotype.ToString());
                dataItem.TrySetDataPropertyValue("relationCriterion", diagram.RelationCriterion);
                if (diagram.ElementTypes != null)
                {
                    // Element types are stored joined with semicolons, for example "A;B"; when the
                    // list is null the property is not set.
                    dataItem.TrySetDataPropertyValue("elementTypes", string.Join(";", diagram.ElementTypes));
                }
                dataItem.TrySetDataPropertyValue("layout", diagram.Layout);
                // Depth is stored as text, so a depth of 2 becomes "2".
                dataItem.TrySetDataPropertyValue("depth", diagram.Depth.ToString());
                dataItem.TrySetDataPropertyValue("filterAreaExpanded", diagram.FilterAreaExpanded.ToString());
                dataItem.TrySetDataPropertyValue("showRelationStyles",diagram.ShowRelationStyle.ToString());
                // The null-conditional call passes null rather than throwing when DescriptionArea
                // is null.
                dataItem.TrySetDataPropertyValue("descriptionArea", diagram.DescriptionArea?.ToString());
                dataItem.TrySetDataPropertyValue("showScope", diagram.ShowScope.ToString());
                dataItem.TrySetDataPropertyValue("showElementType", diagram.ShowElementType.ToString());
                dataItem.TrySetDataPropertyValue("showContext", diagram.ShowContext.ToString());
                dataItem.TrySetDataPropertyValue("showRelationCriterion", diagram.ShowRelationCriterion.ToString());
            }

        }
    }
}
