/*
 * Builds the child nodes that a relation map shows under one node by collecting related elements
 * from three kinds of criteria: direct links, property-based relations and multi-step metadata
 * chains. Every match becomes a RelationMapItem in one shared list, deduplicated by element id
 * plus relation line id. The matches are then turned into line patterns stored in
 * _actualRelationLinePatterns, grouped per element and converted into RelationItem children of the
 * given relationItem. The method also writes the MetaDataPropertyAccess field before the chain
 * criteria run.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using MelveRel.DiagramMap.GarleRen.Business;
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.UI.Views;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 关联图
    /// </summary>
    public partial class RelationMapViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// Returns one (element, created RelationItem) pair per related element found around
        /// preNode, limited to candidates in dataItems. When isAdd is false the RelationItems are
        /// created and returned but not attached to relationItem.Items. A null or empty criteria
        /// list simply skips that stage.
        /// </summary>
        private List<Tuple<DataItem, RelationItem>> GetRelationItems(RelationItem relationItem, DataItem preNode, List<DataItem> dataItems, bool isAdd,
            List<RelationLineItem> relations, List<RelationLineItem> properties, List<RelationLineItem> metaChain)
        {
            // Shared accumulator for all three criteria stages; the property stage receives it by
            // ref, so its results merge here.
            var relationMapItems = new List<RelationMapItem>();
            var multipleChildNodeAndRelationItems = new List<Tuple<DataItem, RelationItem>>();

            // Link lookups run once per call, before the loop over relation types, and each
            // entry in relations filters them by its kind.
            if (relations?.Count > 0)
            {
                // Start empty so the join below still runs on an empty list when a lookup finds
                // nothing.
                List<DataItem> allSu = new List<DataItem>();
                List<DataItem> allDe = new List<DataItem>();

                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, preNode.Id, out var savesu))
                    allSu.AddRange(savesu);//查询本节点以源的方式的关系

                if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, preNode.Id, out var savede))
                    allDe.AddRange(savede);//查询本节点以目标的方式的关系

                foreach (var rel in relations)
                {
                    // Each criterion takes only the links of its own relation kind.
                    var su = allSu.FindAll(line => line.SchemaId.IsGeneralizationFrom(rel.Id));
                    var de = allDe.FindAll(line => line.SchemaId.IsGeneralizationFrom(rel.Id));
                    // Only the three direction strings are handled; an entry with any other
                    // Direction contributes nothing.
                    switch (rel.Direction)
                    {
                        case "源到目标":
                            {
                                // Source-to-target: links where preNode is the source, matched to
                                // candidates by the link's TargetId. Candidates whose SchemaId
                                // appears within the MainData.SchemaId string are dropped, so
                                // elements of the main data's own schema are left out.
                                var sList = su.Join(dataItems,
                                    line => line.TargetId,
                                    data => data.Id,
                                    (line, data) => new { line, data })
                                    .Where(a => !MainData.SchemaId.Contains(a.data.SchemaId))
                                    .Select(a => new { a.line, a.data })
                                    .ToList();

                                if (sList?.Count > 0)
                                {
                                    foreach (var item in sList)
                                    {
                                        // The pair check keeps one entry per (element, line). For
                                        // example, if criteria A and B both generalize the schema
                                        // of link L to element X, only A's (X, L) entry is kept,
                                        // because A is seen first.
                                        if (!relationMapItems.Exists(o =>
                                        o.DataItem.Id == item.data.Id && o.RelationLineItem.Id == item.line.Id))
                                        {
                                            relationMapItems.Add(new RelationMapItem(item.data, item.line, rel));
                                        }
                                    }
                                }
                            }
                            break;
                        case "目标到源":
                            {
                                // Target-to-source mirrors the case above: links where preNode is
                                // the target, matched by the link's SourceId.
                                var tList = de.Join(dataItems,
                                    line => line.SourceId,
                                    data => data.Id,
                                    (line, data) => new { line, data })
                                    .Where(a => !MainData.SchemaId.Contains(a.data.SchemaId))
                                    .Select(a => new { a.line, a.data })
                                    .ToList();
                                if (tList?.Count > 0)
                                {
                                    foreach (var item in tList)
                                    {
                                        if (!relationMapItems.Exists(o =>
                                        o.DataItem.Id == item.data.Id && o.RelationLineItem.Id == item.line.Id))
                                        {
                                            relationMapItems.Add(new RelationMapItem(item.data, item.line, rel));
                                        }
                                    }
                                }
                            }
                            break;
                        case "双向":
                            {
                                // Bidirectional runs both joins in turn, adding outgoing matches
                                // first and then incoming ones, with the same pair check.
                                var sList = su.Join(dataItems,
                                    line => line.TargetId,
                                    data => data.Id,
                                    (line, data) => new { line, data })
                                    .Where(a => !MainData.SchemaId.Contains(a.data.SchemaId))
                                    .Select(a => new { a.line, a.data })
                                    .ToList();

                                if (sList?.Count > 0)
                                {
                                    foreach (var item in sList)
                                    {
                                        if (!relationMapItems.Exists(o =>
                                        o.DataItem.Id == item.data.Id && o.RelationLineItem.Id == item.line.Id))
                                        {
                                            relationMapItems.Add(new RelationMapItem(item.data, item.line, rel));
                                        }
                                    }
                                }

                                var tList = de.Join(dataItems,
                                    line => line.SourceId,
                                    data => data.Id,
                                    (line, data) => new { line, data })
                                    .Where(a => !MainData.SchemaId.Contains(a.data.SchemaId))
                                    .Select(a => new { a.line, a.data })
                                    .ToList();
                                if (tList?.Count > 0)
                                {
                                    foreach (var item in tList)
                                    {
                                        if (!relationMapItems.Exists(o =>
                                        o.DataItem.Id == item.data.Id && o.RelationLineItem.Id == item.line.Id))
                                        {
                                            relationMapItems.Add(new RelationMapItem(item.data, item.line, rel));
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            if (properties?.Count > 0)
            {
                foreach (var p in properties)
                {
                    switch (p.Direction)
                    {
                        case "源到目标":
                            {
                                // Outgoing property relation: preNode is passed as the sole source
                                // and the candidates as targets; the true flag marks this
                                // direction.
                                GetDataItemAndRelationItemByProperty(new List<DataItem>() { preNode }, dataItems, p, true, ref relationMapItems);
                            }
                            break;
                        case "目标到源":
                            {
                                // The argument order is swapped for the reverse direction, with
                                // candidates as sources and preNode as the target, and false as
                                // the flag.
                                GetDataItemAndRelationItemByProperty(dataItems, new List<DataItem>() { preNode }, p, false, ref relationMapItems);
                            }
                            break;
                        case "双向":
                            {
                                GetDataItemAndRelationItemByProperty(new List<DataItem>() { preNode }, dataItems, p, true, ref relationMapItems);
                                GetDataItemAndRelationItemByProperty(dataItems, new List<DataItem>() { preNode }, p, false, ref relationMapItems);
                            }
                            break;
                    }
                }
            }
            // The field is cleared first, so it is null unless the service lookup below fills it.
            MetaDataPropertyAccess = null;
            if (metaChain?.Count > 0 && DataAccessService.GetProxy().GetService(out MetaDataPropertyAccess))//属性关系
            {
                foreach (var p in metaChain)
                {
                    var LineItem = p;
                    var items = p.MetaChainItems;
                    List<DataItem> satData = new List<DataItem>();
                    // Walks the chain one step at a time. Step 0 starts from preNode, and each
                    // later step starts from every element found by the previous step. For
                    // example, if step 0 gives [A, B], A then gives [C] and B gives [C, D], the
                    // result is [C, D].
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (i == 0)
                        {
                            satData = GetMetaChainTargetOrSource(items[i], preNode, ref relationMapItems);
                        }
                        else
                        {
                            var inAtData = new List<DataItem>();
                            // If a step yields nothing, the later steps are skipped and satData
                            // stays empty.
                            if (satData?.Count != 0)
                            {
                                foreach (var item in satData)
                                {
                                    var indata = GetMetaChainTargetOrSource(items[i], item, ref relationMapItems);//用得到的子节点再找子节点
                                    if (indata?.Count > 0)
                                    {
                                        foreach (var satData1 in indata)
                                        {
                                            // Deduplicate by Id so an element reached from two
                                            // parents is expanded only once at the next step.
                                            if (!inAtData.Exists(o => o.Id == satData1.Id))
                                            {
                                                inAtData.Add(satData1);
                                            }
                                        }
                                    }
                                }
                                // Each step replaces the working set, so only the elements at the
                                // chain's final step remain.
                                satData = inAtData;
                            }
                        }
                    }

                    // Fallback used only when the chain found nothing, the main data has this
                    // specific schema id and preNode generalizes from Package. It then fetches
                    // InstanceSpecification items for preNode's id.
                    if (satData?.Count == 0 && MainData.SchemaId == "502aa804-b1ec-4808-b55a-32c8fd3e1156" && preNode.SchemaId.IsGeneralizationFrom("Package".ToSchemaId(), false) && DataAccessService.GetProxy().GetService(out IDataItemAccess itemAccess))
                    {
                        var instanceData = itemAccess.GetAllDataItemsByGeneralSchemaId(preNode.Id, "InstanceSpecification".ToSchemaId());
                        if (instanceData?.Count > 0)
                        {
                            satData.AddRange(instanceData);
                        }
                    }
                    if (satData?.Count != 0)
                    {

                        if (satData.Count > 0)
                        {
                            // Element type filter taken from the keys of ElementTypeDic.
                            List<string> elementSchemaIds = ElementTypeDic.Select(o => o.Key).ToList();
                            foreach (var itemData in satData)
                            {
                                // With no configured types every element passes; otherwise an
                                // element passes once its schema matches any configured type.
                                bool isHad = !(elementSchemaIds?.Count > 0);
                                foreach (var sid in elementSchemaIds)
                                {
                                    // The second argument is the negation of _isIncludeSubtypes,
                                    // so the subtype setting changes how strictly the match is
                                    // made.
                                    if (itemData.SchemaId.IsGeneralizationFrom(sid, !_isIncludeSubtypes, false))
                                    {
                                        isHad = true;

                                        break;
                                    }
                                }
                                if (isHad)
                                {
                                    // Chain results count only if they are also among the
                                    // candidate dataItems.
                                    if (dataItems.Exists(o => o.Id == itemData.Id))
                                    {
                                        if (!relationMapItems.Exists(o => o.DataItem.Id == itemData.Id && o.RelationLineItem.Id == LineItem.Id))
                                        {
                                            // Chain matches carry no concrete link, so the line
                                            // argument is null and the chain definition itself
                                            // acts as the relation line.
                                            relationMapItems.Add(new RelationMapItem(itemData, null, LineItem));
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

            }

            // With no matches the method returns an empty list and leaves relationItem unchanged.
            if (relationMapItems.Count > 0)
            {
                foreach (var item in relationMapItems)
                {
                    // Registers one line pattern per distinct relation line id. The list persists
                    // across calls, so patterns accumulate over the whole map.
                    if (!_actualRelationLinePatterns.Exists(o => o.PatternID == item.RelationLineItem.Id))
                    {
                        _actualRelationLinePatterns.Add(new RelationLinePattern(item.RelationLineItem.Caption, item.RelationLineItem.Id, item.RelationLineItem.LineColor,
                             item.RelationLineItem.LineWidth, item.RelationLineItem.LineDashStyle, LineCapType.None, LineCapType.None));
                    }
                }

                // Set even when isAdd is false, because the child nodes exist whether or not they
                // are attached here.
                relationItem.ExistChildNode = true;
                // Grouping by DataItem gives one child node per related element, however many
                // lines connect it.
                foreach (var cus in relationMapItems.GroupBy(o => o.DataItem).ToList())
                {
                    var diList = cus.ToList();
                    var dataLine = diList[0].LineItem;
                    var rel = diList[0].RelationLineItem;
                    // An element reached through two or more lines is drawn with the shared
                    // _multipleRelationLine instead of any single line. For example, X matched by
                    // both a link and a chain gets the multiple-relation style.
                    if (diList.Count > 1)
                    {
                        rel = _multipleRelationLine;
                        // This pattern is looked up by caption rather than by id, so it is
                        // registered once under its caption.
                        if (!_actualRelationLinePatterns.Exists(o => o.RelationName == rel.Caption))
                        {
                            _actualRelationLinePatterns.Add(new RelationLinePattern(rel.Caption, rel.Id, rel.LineColor,
                            rel.LineWidth, rel.LineDashStyle, LineCapType.None, LineCapType.None));
                        }
                    }
                    // The data line comes from the group's first entry, so for multi-line elements
                    // only that first entry's line is passed along.
                    var dic = CreateRelationItem(preNode.Id, cus.Key, dataLine, rel);
                    if (isAdd)
                        relationItem.Items.Add(dic);
                    multipleChildNodeAndRelationItems.Add(new Tuple<DataItem, RelationItem>(cus.Key, dic));
                }
            }
            // Returned even when isAdd is false, so the caller can attach or further expand these
            // child nodes itself.
            return multipleChildNodeAndRelationItems;
        }
    }
}
