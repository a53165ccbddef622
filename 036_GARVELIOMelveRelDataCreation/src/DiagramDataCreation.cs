/*
 * Builds new diagram data items in the current work and hooks them into the product tree.
 * CreateNew first loads any resource packages the diagram type requires and resolves a fixed
 * owner, which may mean creating a new relation item. It then creates and names the diagram and
 * adds it. After that it refreshes the tree, runs the subclass hook and may set the owner's
 * "Active Hyperlink". CreateXmiNew is a shorter path: it uses the given owner and data id as they
 * are and skips all tree, hook and hyperlink steps.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.IO;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation

{
    /// <summary>
    /// Subclasses must implement SpecialProcessingAfterCreation. CreateNew calls it after the tree
    /// node is added but before the hyperlink is set and the node status is reset.
    /// </summary>
    public abstract class DiagramDataCreation : DataCreation, IDiagramingDataCreation
    {
        public virtual DataItem CreateNew(string ownerId, string name = "")
        {
            // Runs before CreateInstance, so the diagram type's required packages are loaded
            // before the new item is created.
            JudgeAndLoadRequiredResources();
            
            // An empty result skips creation entirely and the method returns null; otherwise this
            // may be the id of a relation created just now rather than ownerId.
            var ownerOfDiagram = GetFixedBelongOfDiagram(ownerId);
            if (!string.IsNullOrEmpty(ownerOfDiagram))
            {
                var newDiagramItem = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerOfDiagram);
                newDiagramItem.Value = GetIncrementName(newDiagramItem, name);

                AddNewData(newDiagramItem, ownerOfDiagram);

                // FillDiagramInfo gets the item as looked up again from the current work after
                // AddNewData; if that lookup fails, filling is skipped.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(newDiagramItem.Id, out var lastData))
                {
                    FillDiagramInfo(lastData!);
                }

                AddBackForwardDiagramId(newDiagramItem);

                ProductTreeServiceProxyer.Instance()
                    .AddTreeNode(newDiagramItem,TreeOperate.IncrementNew);

                SpecialProcessingAfterCreation(newDiagramItem);
                // Uses the caller's ownerId, not the resolved owner, so the hyperlink lands on the
                // original item even when a relation was inserted between them.
                SetActiveHyperlink(ownerId, newDiagramItem);

                // The New status is set last, after the subclass hook and the hyperlink step.
                ProductTreeServiceProxyer.Instance()
                    .ResetTreeNodeStatus(newDiagramItem, TreeNodeStatus.New);
                return newDiagramItem;
            }

            return null;
        }
        /// <summary>
        /// Unlike CreateNew, ownerId is not resolved to a fixed owner, dataId is passed to
        /// CreateInstance, and the locally created item is filled directly without a second lookup.
        /// </summary>
        public virtual DataItem CreateXmiNew(string ownerId, string name = "", string dataId = "")
        {
            JudgeAndLoadRequiredResourcesXmi();

            if (!string.IsNullOrEmpty(ownerId))
            {
                var newDiagramItem = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId,dataId);
                newDiagramItem.Value = GetIncrementName(newDiagramItem, name);

                AddNewData(newDiagramItem, ownerId);

                FillDiagramInfo(newDiagramItem);
                return newDiagramItem;
            }

            return null;
        }
        /// <summary>
        /// 获取图的固定Owner：所谓固定Owner是指图的Owner必须为其节点类型所关联的关系，若图的Owner不满足此
        /// 要求时，其按需创建新的符合要求的数据型建模关系，关系的名称与其Owner名称相同；若图的Owner已经符合要求，
        /// 则其固定owner为图的Owner
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public virtual string GetFixedBelongOfDiagram(string owner)
        {
            // The input owner is returned unchanged if the customization service is missing, no
            // fixed type is defined, the owner is not found, or the owner already derives from the
            // fixed type.
            var ownerOfDiagram = owner;

            var dataAccess = DataAccessService.GetProxy();
            if (dataAccess.GetService<ICustomizationAccess>(out var customizationAccess))
            {
                //获取图的固定归属关系：
                var ownershipTypeOfDiagram = customizationAccess.GetFixedBelongTypeOfDiagram(SchemaId);

                //只对需要有固定归属关系的继承自非建模图形的图的归属关联关系进行处理：
                if (!string.IsNullOrEmpty(ownershipTypeOfDiagram)
                    && SingleApp.Instance().CurrentWork.TryGetDataItem(ownerOfDiagram, out var owenr)
                    && !owenr!.SchemaId.IsGeneralizationFrom(ownershipTypeOfDiagram))  //必须为非直接与非间接继承
                {
                    // The relation is created under the original owner and named after the owner's
                    // Value; if CreateNew returns null, the original owner is kept.
                    var relationDataCreation = DataCreationService.GetService<INonRelationalDataCreation>(ownershipTypeOfDiagram);
                    DataItem? dataRelation = relationDataCreation.CreateNew(owner, owenr.Value);
                    if (dataRelation != null)
                    {
                        ownerOfDiagram = dataRelation.Id;
                    }
                }
            }           
            return ownerOfDiagram;
        }
         public virtual void InitDefaultProperty(DataItem data)
        {
        }
       
        /// <summary>
        /// Applies only when the current work has a custom diagram for this SchemaId that lists
        /// required resources; each listed resource is checked on its own.
        /// </summary>
        private void JudgeAndLoadRequiredResources()
        {
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(SchemaId, out var diagram))
            {
                if (diagram!.RequiredResources is not null)
                {
                    foreach (var resource in diagram!.RequiredResources)
                    {
                        // The lookup swaps ".modzip" for ".garvelio" to test whether the package
                        // is already in the project, but the file is still loaded from Profiles
                        // under its original ".modzip" name.
                        if (!SingleApp.Instance().CurrentWork.ProjectMode.IsExistResource(resource.Replace(".modzip", ".garvelio")))
                        {
                            // Packages are looked up in a Profiles folder under the application
                            // base directory; a missing file is skipped silently.
                            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles", resource);
                            if (File.Exists(filePath))
                            {
                                TreeListDataCacheService.Instance().UseLocalProject(filePath, true);
                            }
                        }
                    }
                }
            }
        }
        private void SetActiveHyperlink(string ownerId,DataItem dataItem)
        {
            // Only owners whose schema derives from the universal "Class" schema are considered.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out var ownerItem) 
                && ownerItem!.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class", SchemaOrigin.Universal)))
            {
                var hasActiveHyperlink = false;
                // An existing hyperlink counts only if its value resolves to an item in the
                // current work, so a dangling id gets overwritten with the new diagram's id.
                if (ownerItem!.TryGetDataProperty("Active Hyperlink", out var targetDataProperty)
                    && SingleApp.Instance().CurrentWork.TryGetDataItem(targetDataProperty.Value, out var _))
                    hasActiveHyperlink = true;

                if (!hasActiveHyperlink)
                    ownerItem!.TrySetDataPropertyValue("Active Hyperlink", dataItem.Id);
            }
        }

        /// <summary>
        /// Same checks as JudgeAndLoadRequiredResources, but found packages are passed to
        /// UseLocalProjectEx instead of the tree-list cache service.
        /// </summary>
        private void JudgeAndLoadRequiredResourcesXmi()
        {
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(SchemaId, out var diagram))
            {
                if (diagram!.RequiredResources is not null)
                {
                    foreach (var resource in diagram!.RequiredResources)
                    {
                        if (!SingleApp.Instance().CurrentWork.ProjectMode.IsExistResource(resource.Replace(".modzip", ".garvelio")))
                        {
                            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles", resource);
                            if (File.Exists(filePath))
                            {
                                UseLocalProjectEx(filePath, true);
                            }
                        }
                    }
                }
            }
        }
        private void UseLocalProjectEx( string filePath, bool isPreset)
        {
        }
        /// <summary>
        /// Subclass hook that runs on each diagram created through CreateNew, but not on those made
        /// by CreateXmiNew.
        /// </summary>
        public abstract void SpecialProcessingAfterCreation(DataItem data);
    }
}
