/*
 * Creates an association from a toolbar action and then builds the end elements its two sides
 * need, linking each end back to the association with a "createRef" relation whose Value is
 * "lineEnd" or "lineStart". CreateNewByToolbutton creates, names, places and stores the
 * association, then calls SpecialProcessingAfterCreation with tree focusing switched off. That
 * method resolves source and target, works out composite or aggregation from the customization's
 * target schema name, creates the target-side end, and then creates either a mirrored start-side
 * end or a fixed Property/ExtensionEnd owned by the association; RefreshMetaClass then tidies
 * Extension associations. SpecialProcessingAfterToolbuttonCreation later reads the createRef
 * relations back to label the diagram line. All steps share SingleApp.Instance().CurrentWork and
 * the ProductTreeServiceProxyer singleton.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;


namespace GARVELIO.MelveRel.DataCreation.Relational
{
    /// <summary>
    /// 关联创建
    /// </summary>
    public class AssociationCreation : RelationalDataCreation
    {
        #region Override

        /// <summary>
        /// 创建
        /// </summary>
        public override DataItem CreateNewByToolbutton(string ownerId, string sourceId, string targetId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            // The instance is created in the current work under ownerId with this creator's
            // SchemaId; its OwnerId may be replaced further down.
            DataItem dataItem = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, ownerId);
            // The name is computed while the item still has its provisional owner, before OwnerId
            // is reassigned below.
            dataItem.Value = this.GetIncrementName(dataItem);
            dataItem.SourceId = sourceId;
            dataItem.TargetId = targetId;
            // When the source's tree node is in the KNEW state, the owner becomes the package that
            // holds ownerId, or stays ownerId if there is none; in any other state
            // GetMountedOwnerId picks the owner.
            if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(sourceId) == DataItemState.KNEW)
            {
                string presetOwnerId = ownerId;
                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerId, out var package))
                {
                    presetOwnerId = package.Id;
                }
                dataItem.OwnerId = presetOwnerId;
            }
            else
            {
                dataItem.OwnerId = GetMountedOwnerId(dataItem);
            }

            // A normal call with no extra arguments yields an empty array, which still reaches
            // TryAttachExtraStereotypes; only an explicit null skips it.
            if (additionalSters != null)
            {
                DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, dataItem, additionalSters);
            }
            // Defaults are filled after owner and stereotypes are settled and before AddNewData
            // stores the item, so the stored item already carries them.
            FillDefaultPropertyBy(dataItem, toolBarButton);
            // The association must be stored and in the tree before the end elements are built,
            // because several of them use dataItem.Id as their owner.
            this.AddNewData(dataItem, dataItem.OwnerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(dataItem, TreeOperate.ADD_CHILD);

            // Focus is turned off only around the end-element creation, so the tree nodes added
            // there do not grab focus away from the new association.
            TreeViewState.IsAllowFocused = false;
            SpecialProcessingAfterCreation(dataItem);
            TreeViewState.IsAllowFocused = true;
            return dataItem;
        }

        /// <summary>
        /// 创建之后特殊处理
        /// </summary>
        public override void SpecialProcessingAfterCreation(DataItem dataItem)
        {
            //分为两段创建，第一段本体——关联的起始点对象；第二段目标——关联的终点对象（所谓的创建端与拓展端）
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out DataItem relationStart) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out DataItem relationEnd))
            {
                // If the source or target id cannot be resolved, or the customization service is
                // unavailable, no end element is created, but RefreshMetaClass at the end still
                // runs.
                if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess customizationAccess))
                {
                    //是否是复合
                    bool isComposite = false;
                    // associationKind stays empty unless a customization exists for this schema
                    // and its first CustomizationTarget resolves to a schema; that schema's Name
                    // decides the kind.
                    string associationKind = string.Empty;
                    if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var customization) &&
                        SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, customization.CustomizationTarget[0], out SchemaDataItem targetSchema))
                    {
                        associationKind = targetSchema.Name;
                    }
                    // Only these two names make isComposite true; for example a kind of
                    // "Aggregation" leaves it false and later gives aggregation "shared".
                    if (associationKind == "Composition" || associationKind == "Direct Composition")
                    {
                        isComposite = true;
                    }

                    string schemaId = string.Empty;
                    string ownerId = string.Empty;
                    // When the start is a UseCase or Actor, or the end is a UseCase, the
                    // target-side end is owned by the association and its schema is looked up from
                    // the association's schema. Otherwise it is owned by the start element, or by
                    // the association if the start's node is KNEW, and is looked up from the
                    // start's schema.
                    if (CustomizationExtend.IsGeneralizationFrom(relationStart.SchemaId, CustomizationExtend.ToSchemaId("UseCase")) ||
                        CustomizationExtend.IsGeneralizationFrom(relationStart.SchemaId, CustomizationExtend.ToSchemaId("Actor")) ||
                        CustomizationExtend.IsGeneralizationFrom(relationEnd.SchemaId, CustomizationExtend.ToSchemaId("UseCase"))
                        )
                    {
                        //终点所属元素
                        ownerId = dataItem.Id;
                        schemaId = customizationAccess.GetCreateEndElementByAssociation(dataItem.SchemaId, relationEnd.SchemaId, isComposite);
                    }
                    else
                    {
                        //起点所属对象
                        ownerId = relationStart.Id;
                        //如果起点是节点
                        if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(ownerId) == DataItemState.KNEW)
                        {
                            ownerId = dataItem.Id;
                        }
                        schemaId = customizationAccess.GetCreateEndElementByAssociation(relationStart.SchemaId, relationEnd.SchemaId, isComposite);
                    }
                    // An empty schemaId or a null instance means no target-side end is created,
                    // and so no lineEnd relation exists for this association.
                    if (!string.IsNullOrEmpty(schemaId))
                    {
                        DataItem newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, ownerId);
                        if (newData != null)
                        {
                            // The element is stored first, and its name and properties are set
                            // afterwards on the stored item.
                            this.AddNewData(newData, ownerId);

                            // The end takes an incremented name based on relationEnd.Value only
                            // when the end's schema is not in the ORIGIN category and neither side
                            // is an Actor or a UseCase; otherwise it keeps the name given at
                            // creation.
                            if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, relationEnd.SchemaId) != SchemaOrigin.ORIGIN &&
                                !CustomizationExtend.IsGeneralizationFrom(relationStart.SchemaId, CustomizationExtend.ToSchemaId("Actor")) &&
                                !CustomizationExtend.IsGeneralizationFrom(relationEnd.SchemaId, CustomizationExtend.ToSchemaId("Actor")) &&
                                !CustomizationExtend.IsGeneralizationFrom(relationStart.SchemaId, CustomizationExtend.ToSchemaId("UseCase")) &&
                                !CustomizationExtend.IsGeneralizationFrom(relationEnd.SchemaId, CustomizationExtend.ToSchemaId("UseCase"))
                                )
                            {
                                newData.Value = NameCheckService.Instance().GetIncrementName(newData, relationEnd.Value);

                            }

                            // Mapping: Composition or Direct Composition gives "composite",
                            // Aggregation or Direct Aggregation gives "shared", and any other
                            // kind, including an empty one, gives "none".
                            string aggregation = "none";
                            if (associationKind == "Composition" || associationKind == "Direct Composition")
                            {
                                aggregation = "composite";
                            }
                            else if (associationKind == "Aggregation" || associationKind == "Direct Aggregation")
                            {
                                aggregation = "shared";
                            }

                            //设置属性的数据规约
                            ExtendMethodService.TrySetDataPropertyValue(newData, "type", relationEnd.Id);
                            ExtendMethodService.TrySetDataPropertyValue(newData, "aggregation", aggregation);
                            // bool.ToString writes "True" or "False", so this end is always stored
                            // as navigable.
                            ExtendMethodService.TrySetDataPropertyValue(newData, "isNavigable", true.ToString());
                            ExtendMethodService.TrySetDataPropertyValue(newData, "isComposite", isComposite.ToString());

                            // The relation is stored only when the association has a package
                            // owner. Without one there is nothing for
                            // SpecialProcessingAfterToolbuttonCreation to find, and the line end
                            // gets no label.
                            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var package))
                            {
                                DataRelation dataRelation = new DataRelation
                                {
                                    SourceId = dataItem.Id,
                                    TargetId = newData.Id,
                                    RelationType = "createRef",
                                    Value = "lineEnd"
                                };
                                DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dataRelation);
                            }
                            // REFRESH_TREE_DATA is used here, while the association itself and the
                            // ExtensionEnd host are added with ADD_CHILD.
                            ProductTreeServiceProxyer.Instance().AddTreeNode(newData, TreeOperate.REFRESH_TREE_DATA);
                        }
                    }

                    // When IsNegative is false, the start-side end mirrors the target-side logic
                    // with the roles swapped; otherwise a fixed Property or ExtensionEnd owned by
                    // the association is created instead.
                    if (!ExtendMethodService.IsNegative(dataItem))
                    {
                        string schemaId_start = string.Empty;
                        string ownerId_start = string.Empty;
                        //方向：起点→终点，起点为create端，终点为extension端
                        //如果末端为元素  如果当前拓展是用况图，则创建过程与末端为节点相反
                        if (CustomizationExtend.IsGeneralizationFrom(relationEnd.SchemaId, CustomizationExtend.ToSchemaId("UseCase")) ||
                            CustomizationExtend.IsGeneralizationFrom(relationEnd.SchemaId, CustomizationExtend.ToSchemaId("Actor")) ||
                            CustomizationExtend.IsGeneralizationFrom(relationStart.SchemaId, CustomizationExtend.ToSchemaId("UseCase")))
                        {
                            //末端所属元素
                            ownerId_start = dataItem.Id;
                            // Here the owner is the association and the schema comes from pairing
                            // the association's schema with the start's schema.
                            schemaId_start = customizationAccess.GetCreateEndElementByAssociation(dataItem.SchemaId, relationStart.SchemaId, isComposite);
                        }
                        else//否则终点所属对象
                        {
                            // Otherwise the end element belongs to the target element, unless the
                            // target's node is KNEW, in which case the association owns it.
                            ownerId_start = relationEnd.Id;
                            //如果终点是节点
                            if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(ownerId_start) == DataItemState.KNEW)
                            {
                                ownerId_start = dataItem.Id;
                            }
                            schemaId_start = customizationAccess.GetCreateEndElementByAssociation(relationEnd.SchemaId, relationStart.SchemaId);
                        }
                        //起点的属性
                        if (!string.IsNullOrEmpty(schemaId_start))
                        {

                            DataItem data_start = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId_start, ownerId_start);
                            if (data_start != null)
                            {
                                // The naming rule matches the target side, but it tests the
                                // start's category and bases the name on relationStart.Value.
                                if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, relationStart.SchemaId) != SchemaOrigin.ORIGIN &&
                                   !CustomizationExtend.IsGeneralizationFrom(relationStart.SchemaId, CustomizationExtend.ToSchemaId("Actor")) &&
                                   !CustomizationExtend.IsGeneralizationFrom(relationEnd.SchemaId, CustomizationExtend.ToSchemaId("Actor")) &&
                                   !CustomizationExtend.IsGeneralizationFrom(relationStart.SchemaId, CustomizationExtend.ToSchemaId("UseCase")) &&
                                   !CustomizationExtend.IsGeneralizationFrom(relationEnd.SchemaId, CustomizationExtend.ToSchemaId("UseCase"))
                                   )
                                {
                                    data_start.Value = NameCheckService.Instance().GetIncrementName(data_start, relationStart.Value);
                                }

                                // Unlike the target-side end, aggregation here is always "none"
                                // whatever the association kind, and no isComposite value is
                                // written.
                                this.AddNewData(data_start, ownerId_start);
                                ExtendMethodService.TrySetDataPropertyValue(data_start, "type", relationStart.Id);
                                ExtendMethodService.TrySetDataPropertyValue(data_start, "aggregation", "none");
                                ExtendMethodService.TrySetDataPropertyValue(data_start, "isNavigable", true.ToString());

                                // This relation is tagged "lineStart";
                                // SpecialProcessingAfterToolbuttonCreation reads the first such
                                // relation to label the line start.
                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var package))
                                {
                                    DataRelation dataRelation = new DataRelation
                                    {
                                        SourceId = dataItem.Id,
                                        TargetId = data_start.Id,
                                        RelationType = "createRef",
                                        Value = "lineStart"
                                    };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dataRelation);
                                }
                                ProductTreeServiceProxyer.Instance().AddTreeNode(data_start, TreeOperate.REFRESH_TREE_DATA);
                            }
                        }
                    }
                    else//非强制影响
                    {
                        // The default end type is Property; any association that generalizes from
                        // Extension switches it to ExtensionEnd and sets isExtensionEnd.
                        string schemaId_start = CustomizationExtend.ToSchemaId("Property");
                        bool isExtensionEnd = false;
                        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Extension")))
                        {
                            schemaId_start = CustomizationExtend.ToSchemaId("ExtensionEnd");
                            isExtensionEnd = true;
                        }
                        if (!string.IsNullOrEmpty(schemaId_start))
                        {
                            //获得host
                            DataItem hostEle = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId_start, dataItem.Id);
                            // In this branch the host element is always owned by the association
                            // itself, whatever the source and target are.
                            if (hostEle != null)
                            {
                                this.AddNewData(hostEle, dataItem.Id);

                                // The host copies the start's name only when the start's schema is
                                // not in the ORIGIN category. It is typed by the start element,
                                // and in this branch it is stored as non-navigable with no
                                // aggregation.
                                if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, relationStart.SchemaId) != SchemaOrigin.ORIGIN)
                                {
                                    hostEle.Value = relationStart.Value;
                                }
                                ExtendMethodService.TrySetDataPropertyValue(hostEle, "type", relationStart.Id);
                                ExtendMethodService.TrySetDataPropertyValue(hostEle, "aggregation", "none");
                                ExtendMethodService.TrySetDataPropertyValue(hostEle, "isNavigable", false.ToString());

                                // For an ExtensionEnd these lines overwrite the name, navigability
                                // and aggregation set just above, so they must stay after those
                                // lines.
                                if (isExtensionEnd)
                                {
                                    hostEle.Value = "拓展端";
                                    ExtendMethodService.TrySetDataPropertyValue(hostEle, "multiplicity", "0..1");
                                    ExtendMethodService.TrySetDataPropertyValue(hostEle, "isNavigable", true.ToString());
                                    ExtendMethodService.TrySetDataPropertyValue(hostEle, "aggregation", "composite");
                                }

                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var package))
                                {
                                    DataRelation dataRelation = new DataRelation
                                    {
                                        SourceId = dataItem.Id,
                                        TargetId = hostEle.Id,
                                        RelationType = "createRef",
                                        Value = "lineStart"
                                    };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dataRelation);
                                }
                                // Unlike the other ends, the host is added with ADD_CHILD, and
                                // this happens before the multiplicity handling below.
                                ProductTreeServiceProxyer.Instance().AddTreeNode(hostEle, TreeOperate.ADD_CHILD);

                                if (isExtensionEnd)
                                {
                                    // After the multiplicity is applied, the source element's tree
                                    // label is refreshed, because the new ExtensionEnd can change
                                    // how that element is shown.
                                    this.SetPropertyByMultiplicity(hostEle, "0..1");
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out DataItem ownerData))
                                    {
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { ownerData });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // This runs for every association, including when the source or target could not be
            // resolved; RefreshMetaClass itself returns early for anything that is not an
            // Extension.
            RefreshMetaClass(dataItem);
        }


        /// <summary>
        /// 工具栏创建之后特殊处理
        /// </summary>
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement line, IElement source, IElement target)
        {
            // Extension associations get no line-end labels at all, so they return before any
            // relation lookup.
            if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("Extension")))
            {
                return;
            }
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                if (!ExtendMethodService.IsNegative(data))
                {
                    // Only the first lineStart relation counts, and its Value becomes the line
                    // start name. This label is refreshed only when IsNegative is false.
                    List<DataItem> lineStarts = dataItemAccess.GetAssociatedDataItemBySource(data.Id, "createRef", "lineStart");
                    if (lineStarts != null && lineStarts.Count > 0)
                    {
                        DataItem lineStart = lineStarts[0];
                        ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.LINE_START_NAME, MapRefreshSecondType.REFRESH_NAME, new PropertyItem[] { new PropertyItem("", lineStart.Value, lineStart.Value) });
                    }

                }
                 
                // The line end label is refreshed whatever IsNegative returns, provided a lineEnd
                // relation was stored at creation.
                List<DataItem> lineEnds= dataItemAccess.GetAssociatedDataItemBySource(data.Id, "createRef", "lineEnd");

                if (lineEnds != null && lineEnds.Count > 0)
                {
                    DataItem lineEnd = lineEnds[0];
                    ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.LINE_END_NAME, MapRefreshSecondType.REFRESH_NAME, new PropertyItem[] { new PropertyItem("", lineEnd.Value, lineEnd.Value) });
                }
            }

        }
        #endregion


        /// <summary>
        ///刷新构造型、元类，针对关联创建之后
        /// </summary>
        /// <param name="dataItem"></param>
        private void RefreshMetaClass(DataItem dataItem)
        {
            // A null item or one that does not generalize from Extension has no metaclass to
            // refresh.
            if (dataItem == null)
            {
                return;
            }
            if (!CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Extension")))
            {
                return;
            }
            //提取extension的起点与终点，查找起点与终点下的extension类型的要素，反向刷新
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out DataItem metaclass) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out DataItem extnededMetaclass))
            {
                // This list holds the other Extensions that start from the same source element;
                // the new association is excluded.
                List<DataItem> dataItems = this.FindExtension(metaclass, dataItem);
                if (dataItems.Count > 0)
                {
                    foreach (DataItem data in dataItems)
                    {
                        // An earlier Extension is removed from the tree when its target is the new
                        // target, or when IsExistGeneralization holds for the two targets in
                        // either argument order. For example, if A already extends T and a new A→T
                        // extension is made, the old one's node is deleted.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.TargetId, out DataItem dataMetaclass))
                        {
                            if (dataMetaclass.Id == extnededMetaclass.Id)
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.ADD_CHILD);
                            }
                            else if (CustomizationExtend.IsExistGeneralization(SingleApp.Instance().CurrentWork, dataMetaclass.Id, extnededMetaclass.Id))
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.ADD_CHILD);
                            }
                            else if (CustomizationExtend.IsExistGeneralization(SingleApp.Instance().CurrentWork, extnededMetaclass.Id, dataMetaclass.Id))
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.ADD_CHILD);
                            }
                        }
                    }
                }
                // The source's Metaclass property holds ids separated by ";". Each id that
                // resolves adds its Value, and ids that do not resolve are dropped; for example
                // "id1;id2" naming X and Y shows "[X,Y]" in the class compartment.
                if (ExtendMethodService.TryGetPropertyDataByDataSpecification(metaclass, "Metaclass", out string value))
                {
                    string[] LIs = GeneralExtensionClass.ToListBySplit(value, ";");
                    if (LIs != null && LIs.Length > 0)
                    {
                        List<string> names = new List<string>();
                        foreach (string id in LIs)
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem metaData))
                            {
                                names.Add(metaData.Value);
                            }
                        }
                        ExtendMethodService.RefreshMapElement(metaclass, MapRefreshFirstType.SINGGLE_CLASS_COMPARTMENT, MapRefreshSecondType.REFRESH_COMPARTMENT, new PropertyItem[] { new PropertyItem("", "", $"[{string.Join(",", names)}]") });
                    }
                }
            }
        }

        /// <summary>
        /// 查找extension类型关系
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private List<DataItem> FindExtension(DataItem dataItem, DataItem extension)
        {
            // If TryGetDataItemBySource finds nothing, an empty list is returned, so the caller's
            // Count check simply skips the loop.
            List<DataItem> result = new List<DataItem>();

            if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> dataItems))
            {
                foreach (var data in dataItems)
                {
                    // This is an exact schema id match, unlike the IsGeneralizationFrom checks
                    // elsewhere, so items whose schema only specializes Extension are not
                    // collected.
                    if (data.SchemaId == CustomizationExtend.ToSchemaId("Extension") && data.Id != extension.Id)
                    {
                        result.Add(data);
                    }
                }
            }
            return result;
        }

    }
}
