/*
 * Builds a relation tree of limited depth around one data item for the relation map.
 * GetRelationItem walks the tree depth-first with an explicit stack. At each node it asks
 * GetRelationMapRelationItems for that node's children. That method picks a lookup routine from
 * the main data's schema id and from whether the relation, property and meta-chain lists are
 * empty. Each lookup gets the parent RelationItem and returns pairs of a child data item and a
 * child RelationItem, which the walk then expands.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Business;
using MelveRel.DiagramMap.Core.Model;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.UI.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels;
public partial class RelationMapViewModel : ITableMatrixOperate
{
 private RelationItem GetRelationItem(DataItem dataItem, List<DataItem> RangeDataItems, int iDepth, List<RelationLineItem> relations, List<RelationLineItem> properties, List<RelationLineItem> metaChain)
        {
            RelationItem relationItem = new RelationItem(dataItem.Id, dataItem.Value, dataItem.Value, dataItem.SchemaId);
            // A depth below 1 returns the bare root without any child lookup.
            if (iDepth < 1) return relationItem;

            Stack<Tuple<int, DataItem, RelationItem>> stack = new Stack<Tuple<int, DataItem, RelationItem>>();
            // The root sits at the bottom of the stack as a sentinel. Popping it empties the stack
            // and ends the loop, so the root is never expanded twice.
            stack.Push(new Tuple<int, DataItem, RelationItem>(0, dataItem, relationItem));

            // The walk starts with the root already current, so the first pass expands the root
            // rather than a popped entry.
            Tuple<int, DataItem, RelationItem> currentItem = new Tuple<int, DataItem, RelationItem>(0, dataItem, relationItem);

            while (stack.Count > 0)
            {
                var currentLevel = currentItem.Item1 + 1;
                // Nodes at level iDepth are still queried, but with isAdd false. With iDepth 1,
                // the root gives currentLevel 1 and isAdd true, so its children are pushed at
                // level 1. Each child then gives currentLevel 2 and isAdd false, and its results
                // are dropped.
                bool isAdd = currentLevel <= iDepth;

                var childItems = GetRelationMapRelationItems(currentItem.Item3, currentItem.Item2, RangeDataItems, isAdd, relations, properties, metaChain); 

                if (childItems.Count == 0)
                {
                    currentItem = stack.Pop();
                    continue;
                }

                if (currentLevel > iDepth)
                {
                    currentItem = stack.Pop();
                    continue;
                }

                foreach (var child in childItems)
                {
                    Tuple<int, DataItem, RelationItem> tp = new Tuple<int, DataItem, RelationItem>(currentLevel, child.Item1, child.Item2);
                    stack.Push(tp);
                }

                // The stack is last-in-first-out, so the last child returned is expanded first.
                currentItem = stack.Pop();
            }
            return relationItem;
        }
       private List<Tuple<DataItem, RelationItem>> GetRelationMapRelationItems(RelationItem relationItem, DataItem preNode, List<DataItem> dataItems, bool isAdd, List<RelationLineItem> relations, List<RelationLineItem> properties, List<RelationLineItem> metaChain)
        {
            List<Tuple<DataItem, RelationItem>> childRelations = new List<Tuple<DataItem, RelationItem>>();
            switch (MainData.SchemaId) 
            {
                // A null list makes `?.Count == 0` false, so this case and the one at 80 apply
                // only when all three lists exist and are empty. Otherwise control falls to the
                // default lookup.
                case "b3a1488d-297b-4994-84e9-2b717709a136" when relations?.Count == 0 && properties?.Count == 0 && metaChain?.Count == 0:
                    childRelations = GetActivityRelationItems(relationItem, preNode, dataItems, isAdd);
                    break;
                case "c9bca98c-af13-437c-bebb-c83cecc3047c":
                    // The structure lookup is used when the lists are empty or when the parent's
                    // schema generalizes from the "Block" schema. Otherwise the lists are passed
                    // to the general lookup.
                    childRelations = (relations?.Count == 0 && properties?.Count == 0 && metaChain?.Count == 0) || preNode.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Block"))
                        ? GetStructureDecRelationItems(relationItem, preNode, dataItems, isAdd)
                        : GetRelationItems(relationItem, preNode, dataItems, isAdd, relations, properties, metaChain);
                    break;
                case "502aa804-b1ec-4808-b55a-32c8fd3e1156" when relations?.Count == 0 && properties?.Count == 0 && metaChain?.Count == 0:
                    childRelations = GetInstanceRelationItems(relationItem, preNode, dataItems, isAdd);
                    break;
                default:
                    childRelations = GetRelationItems(relationItem, preNode, dataItems, isAdd, relations, properties, metaChain);
                    break;
            }
            return childRelations;
        }
}
