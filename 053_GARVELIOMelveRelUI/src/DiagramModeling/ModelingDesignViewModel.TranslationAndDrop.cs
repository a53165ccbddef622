/*
 * Handles canvas callbacks for the modeling view model: translating stereotype labels between
 * English and Chinese according to a local setting, resolving compartment captions, re-homing
 * links of state elements, and handling drops onto the canvas. Text translation also refreshes a
 * shape's secondary texts in the same call, so the returned labels and the redrawn texts stay in
 * step. Drops of model tree nodes are wrapped in a command transaction set that is opened first
 * and closed in a finally block, so all elements created by one drop form one unit. Template
 * library drops cache a zip by entity Id under the local config folder, download it only when it
 * is missing, read it, and create the map at the drop point converted to scene coordinates.
 */
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using global::MelveRel.AppFrame.Core;
using global::MelveRel.AppFrame.Core.Extends;
using global::MelveRel.AppFrame.Interface;
using global::MelveRel.AppFrame.UI.Interface;
using MagicOnion;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.ShortcutService.Events;
using GARVELIO.MelveRel.UI.DiagramModeling;
using DataItem = MelveRel.AppFrame.Interface.DataItem;

using MelveRel.Modelib.Common;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : IDiagramOperate
    {

        /// <summary>
        /// Builds the translated label list from oldTexts and, as a side effect, refreshes the
        /// shape's non-main texts. Each input text falls into one of three cases: English text
        /// under the Chinese setting is turned into Chinese; non-English text under the English
        /// setting is turned into English; anything else passes through unchanged. A null oldTexts
        /// gives an empty array, but the shape refresh still runs.
        /// </summary>
        private string[] Canvas_GetTranslateText(IElement element, string[] oldTexts)
        {
            List<string> texts = new List<string>();
            if (oldTexts != null)
            {
                foreach (var ster in oldTexts)
                {
                    // Lookup order here is: schema data matched by the text, then a term with that
                    // schema Id, then a term with that English text, then the schema's NameAs.
                    if (IsEnglish(ster) && LocalConfiger.Instance().IsStereotypeChinese)
                    {
                        if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, ster, out SchemaDataItem sdata))
                        {
                            var pTerm = TermViewCacheService.Instance().TermView.StereotypeTerms.Find(o => o.Id == sdata.Id);
                            if (pTerm != null)
                                texts.Add(pTerm.Chinese);
                            else
                            {
                                pTerm = TermViewCacheService.Instance().TermView.StereotypeTerms.Find(o => o.English == ster);
                                if (pTerm != null)
                                    texts.Add(pTerm.Chinese);
                                else texts.Add(sdata.NameAs);
                            }
                        }
                        else
                        {
                            // With no schema match, a term with the English text is used first,
                            // then a customization item whose Keyword equals the text. If the
                            // element has no data item or customization item, nothing is added, so
                            // the result can be shorter than oldTexts.
                            var pTerm = TermViewCacheService.Instance().TermView.StereotypeTerms.Find(o => o.English == ster);
                            if (pTerm != null)
                                texts.Add(pTerm.Chinese);
                            else if (element.TryGetDataItem(out var dItem)
                                && CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dItem.SchemaId, out var cItem))
                            {
                                if (cItem.Keyword == ster)
                                    texts.Add(cItem.Caption);
                                else
                                    texts.Add(ster);
                            }
                        }
                    }
                    else if (!IsEnglish(ster) && !LocalConfiger.Instance().IsStereotypeChinese)
                    {
                        // Reverse direction: a term with the Chinese text wins. Otherwise only a
                        // customization item whose Caption equals the text is used, giving its
                        // Keyword or, if that is empty, the Name of the first customization
                        // target's schema data. Texts matching neither are left out of the result.
                        var pTerm = TermViewCacheService.Instance().TermView.StereotypeTerms.Find(o => o.Chinese == ster);
                        if (pTerm != null)
                            texts.Add(pTerm.English);
                        else if (element.TryGetDataItem(out var dItem)
                                && CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dItem.SchemaId, out var cItem)
                                && cItem.Caption == ster)
                        {
                            if (!string.IsNullOrEmpty(cItem.Keyword))
                                texts.Add(cItem.Keyword);
                            else if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, cItem.CustomizationTarget[0], out var sdata))
                                texts.Add(sdata.Name);
                        }
                    }
                    else
                    {
                        // Texts already in the configured language are kept as they are.
                        texts.Add(ster);
                    }
                }
            }
           
            // The refresh needs both the element item and the data item; if either is missing,
            // only the translated texts are returned.
            if (element is ShapeMeta shapeMeta)
            {
                if (ExtendMethodService.TryGetElementItem(element, out var eItem)
                    && ExtendMethodService.TryGetDataItem(element, out var dataItem))
                {
                    //暂不修改状态的标签名
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                        CustomizationExtend.ToSchemaId("State", SchemaOrigin.Custom)))
                    {
                        // Elements that generalize from the custom State schema skip the per-text
                        // refresh and only call ModifyElementItem on their data item.
                        ExtendMethodService.ModifyElementItem(dataItem);
                    }
                    else
                    {
                        // Main texts are excluded, so only attached texts such as tagged values
                        // and property captions are rebuilt.
                        var txTexts = shapeMeta.GetAllTextMeta().Where(o => !o.IsMainText);
                        if (txTexts.Count() > 0)
                        {
                            // Property items are grouped by refresh second type so that each group
                            // is sent in one RefreshMapElement call instead of one call per text.
                            Dictionary<MapRefreshSecondType, List<PropertyItem>> pPropertyItems = new Dictionary<MapRefreshSecondType, List<PropertyItem>>();
                            foreach (var txt in txTexts)
                            {
                                if (txt.TextType == TextMetaType.TagValue)
                                {
                                    // Tagged value texts are refreshed by the element itself, once
                                    // for each such text found.
                                    element.RefreshTaggedValueLanguage();
                                }
                                else if (txt.TryGetDataItem(out var aItem))
                                {
                                    // A text bound to its own data item is grouped under the
                                    // second type derived from its schema Id, with its caption
                                    // recomputed against the element item.
                                    var pSecondType = ExtendMethodService.ToMapRefreshSecondType(aItem.SchemaId);
                                    if (pPropertyItems.TryGetValue(pSecondType, out var pList))
                                        pList.Add(new PropertyItem(aItem.Id, aItem.Value,
                                            ExtendMethodService.GetCaptionOfAttachText(aItem, "", eItem), OperType.Modify));
                                    else
                                        pPropertyItems[pSecondType] = new List<PropertyItem> { new PropertyItem(aItem.Id, aItem.Value,
                                            ExtendMethodService.GetCaptionOfAttachText(aItem, "", eItem), OperType.Modify) };
                                }
                                else if (!string.IsNullOrEmpty(txt.BusinessID))
                                {
                                    // A text that only carries a BusinessID is matched against the
                                    // owning data item's properties and grouped under TaggedValue;
                                    // if no property matches, the text is not refreshed.
                                    var tag = dataItem.DataProperties.Find(o => o.Id == txt.BusinessID);//通常都在標記值中
                                    if (tag != null)
                                    {
                                        if (pPropertyItems.TryGetValue(MapRefreshSecondType.TaggedValue, out var pList))
                                            pList.Add(new PropertyItem(tag.Id, tag.Value, ExtendMethodService.GetTextOfTaggedValue(tag), OperType.Modify));
                                        else pPropertyItems[MapRefreshSecondType.TaggedValue] = new List<PropertyItem> { new PropertyItem(tag.Id, tag.Value,
                                            ExtendMethodService.GetTextOfTaggedValue(tag), OperType.Modify) };
                                    }
                                }
                            }
                            foreach (var item in pPropertyItems)
                            {
                                // One refresh per group; for example, two tagged values and one
                                // attribute text produce two calls.
                                element.RefreshMapElement(MapRefreshFirstType.MapPropertyItem, item.Key, item.Value.ToArray());
                            }
                        }
                    }
                }
            }
            return texts.ToArray();
        }

        /// <summary>
        /// Returns the localized name of the compartment whose Type equals the given type, or an
        /// empty string when the element has no data item or no compartment matches. The first
        /// matching compartment wins.
        /// </summary>
        private string Canvas_GetTranslateCompartment(IElement element, int type)
        {
            if (element.TryGetDataItem(out var dataItem))
            {
                string sSchemaId = dataItem.SchemaId;
                // For items derived from Property whose "type" property resolves to an existing
                // data item, compartments are looked up by that type's schema, not the property's
                // own schema.
                if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                        CustomizationExtend.ToSchemaId("Property", SchemaOrigin.Custom))
                    && dataItem.TryGetDataProperty("type", out var typProp)
                    && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typProp.Value, out var typeItem))
                {
                    sSchemaId = typeItem.SchemaId;
                }
                foreach (var compartType in CompartmentTypeDefinition.Instance().GetIteratorBy(sSchemaId))
                {
                    if (compartType.Type == type)
                    {
                        // Requirement-derived items get no caption for the TaggedValue
                        // compartment, even when a matching compartment exists.
                        if (type == (int)MapRefreshSecondType.TaggedValue
                         && CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                            CustomizationExtend.ToSchemaId("Requirement", SchemaOrigin.Custom)))
                        {
                            return string.Empty;
                        }
                        return LanguageDic.ToCompartmentString(compartType.CompartName);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Only acts for State or Pseudostate items. Links whose source is this item and whose
        /// OwnerId equals the item's OwnerId at call time are moved to newOwnerId. If the item's
        /// own ownership has already changed, those links no longer match, so this must run before
        /// that change.
        /// </summary>
        private void MoveRelatedRelationLocation(DataItem data,string newOwnerId)
        {
            //如果该图元有重复关联的关联，则将重复关联的关联修改到同一个Ownership
            if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("State", SchemaOrigin.Custom))
                || CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("Pseudostate", SchemaOrigin.Custom)))
            {
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, data.Id, out var linkDatas))
                {
                    List<DataItem> sourceLinkDatas = new List<DataItem>();
                    foreach (var link in linkDatas)
                    {
                        if (link.OwnerId == data.OwnerId)//与状态图元转换前存在相同的连接关系
                        {
                            sourceLinkDatas.Add(link);
                        }
                    }
                    if (sourceLinkDatas.Count > 0)
                    {
                        foreach (var sourceLinkData in sourceLinkDatas)
                        {
                            DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, sourceLinkData.Id, newOwnerId);
                        }
                        // The tree is refreshed once for all moved links, and only when at least
                        // one was moved.
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(sourceLinkDatas.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// async void handler: the caller does not await it. The template branch continues after
        /// the download completes.
        /// </summary>
        private async void Canvas_DragDropData(DragDragMsg obj)
        {
            var dragType = GetDragInfo(obj.Data, out var dragData);//拖拽的数据类型
            if (dragType == DragNodeType.ModelTreeNode)
            {
                if (dragData is List<MTreeNodeEntity> nodeEntities && nodeEntities.Any())
                {
                    try
                    {
                        // Begin and End are paired through try/finally, so the command set is
                        // closed even when a drop throws.
                        WholeCommandService.Instance().BeginTransactionCommandSet("拖拽数据");//开启命令事务集
                        // Only the first node of the list is dropped, with index 0.
                        DragDropSingleNode(obj, nodeEntities[0], 0);
                    }
                    finally { WholeCommandService.Instance().EndTransactionCommandSet(""); }
                }
            }
            else if (dragType == DragNodeType.ModelTreeMultipleNode)
            {
                if (dragData is List<MTreeNodeEntity> convertModelTreeNodes)
                {
                    try
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("拖拽数据");//开启命令事务集
                        // The index starts at 1 and grows only for accepted nodes. For example, if
                        // three nodes are dragged and the second is rejected, the others get
                        // indexes 1 and 2.
                        var nodeIndex = 1;
                        foreach (var nodeData in convertModelTreeNodes)
                        {
                            var dataId = nodeData.DataId;
                            // Nodes without a DataId, with no matching data item, or refused by
                            // IsAllowCreateByDragOrCopy are skipped without creating anything.
                            if (!string.IsNullOrEmpty(dataId)
                                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out var data)
                                && IsAllowCreateByDragOrCopy(data))//暂时不允许外部元素创建图元
                            {
                                DragDropSingleNode(obj, nodeData, nodeIndex);
                                nodeIndex++;
                            }
                        }
                    }
                    finally { WholeCommandService.Instance().EndTransactionCommandSet(""); }
                }
            }
            else if (dragType == DragNodeType.TemplateModelib)
            {
                if (dragData is ModelibEntity entity)
                {
                    //1: 分析数据是否存在,如果不存在需要到服务器下载Zip文件
                    var saveDir = Path.Combine(Global.LocalConfigPath, "Modelibs");
                    // The cache folder is created on first use so that the download has a place to
                    // write.
                    if (!Directory.Exists(saveDir))
                        Directory.CreateDirectory(saveDir);
                    var saveFilePath = Path.Combine(saveDir, entity.Id + ".zip");
                    // A zip already present for this entity Id is reused as it is, with no check
                    // for a newer copy.
                    if (!File.Exists(saveFilePath))
                    {
                        // A failed download ends the drop without creating anything.
                        if (!await DownloadModelibFile(entity.Id, saveFilePath))
                            return;
                    }
                    //2: 解析文件生成本地模板类
                    var localModelib = ReadModelibDatas(saveFilePath);
                    //3: 按照本地类中的数据，生成存在新的id的model约定
                    CreateMapByDragModelib(entity, localModelib, CurrentCanvas.GetScenePtByDiagramPt(obj.DgmPoint));
                }
            }
        }
    }
}
