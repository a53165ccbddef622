/*
 * Collapses a shape's connector links into summary lines for a semantic zoom-out, and handles
 * clicks on sidebar items. The checks read two sources: the canvas (lines and attached ports of an
 * element) and the model (relation items where an item is source or target, plus the Port-derived
 * children owned by the item named in its "type" property, followed recursively).
 * UnderlyingConnections decides whether the connectors hang off the shape itself or off its ports.
 * UnderlyingConnectors then removes the detailed elements from CurrentCanvas, and
 * GetUnderlyingConnector draws one "10696" line per remaining neighbour and records, in a
 * DataRelation, the connector ids that line stands for. ToolTipItemEvent either starts creating an
 * element from a toolbar button or opens a floating selection view for a data item, and then hides
 * the sidebar.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using MagicOnion;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Controls.Notifications;
using Avalonia.Input;
using Avalonia.VisualTree;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using GARVELIO.MelveRel.Word;
using Path = System.IO.Path;
using MelveRel.AppFrame.Core;
using System.Reflection.Metadata;
using System.Reflection.Emit;
using static System.Net.Mime.MediaTypeNames;
using GARVELIO.MelveRel.Doors;
using MelveRel.Collaboration.Interface;
using System.Reactive.Subjects;
using System.ComponentModel.Design;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel,IDiagramOperate
    {
        /// <summary>
        /// Reads only canvas state. Returns true when a line on the element has type "10696" (the
        /// summary line type GetUnderlyingConnector creates) or carries a Connector-derived data
        /// item. Failing that, it returns true if any attached port with a data item passes the
        /// same test, so ports nested in ports are reached at any depth.
        /// </summary>
        private bool IsDisplaySemanticZoomOut(DataItem dataItem, IElement ele)
        {
            foreach (var line in ele.GetLines())
            {
                if (line.TypeID == "10696")
                {
                    return true;
                }
                if (line.TryGetDataItem(out var lineItem) && lineItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                {
                    return true;
                }
            }
            if (ele is IShape shape)
            {
                var ports = shape.GetAttachElement<IPort>();
                foreach (var port in ports)
                {
                    if (port.TryGetDataItem(out var protItem) && IsDisplaySemanticZoomOut(protItem, port))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Model-level test that ignores the canvas, so it also finds connectors that are not
        /// drawn. Returns true if the item is the source or target of any Connector-derived item.
        /// Failing that, it returns true if any Port-derived child of the item's type schema item
        /// passes the same test, recursively.
        /// </summary>
        private bool IsExistConnector(DataItem dataItem)
        {
            if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, dataItem.Id, out var sources))
            {
                foreach (var source in sources)
                {
                    if (source.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                    {
                        return true;
                    }
                }
            }
            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, dataItem.Id, out var targets))
            {
                foreach (var target in targets)
                {
                    if (target.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                    {
                        return true;
                    }
                }
            }
            // The "type" property value is looked up as an item id, and that item's owned children
            // are searched; if any of the three lookups fails, this step adds nothing and the
            // result is false.
            if (dataItem.TryGetDataProperty("type", out var dataProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var schemaDataItem) && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, schemaDataItem.Id, out var dataItems))
            {
                foreach (var item in dataItems)
                {
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                    {
                        if (IsExistConnector(item))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses which model items to gather connectors from. If an attached port of the shape
        /// shows a connector line on the canvas, isSelf becomes false and the Port-derived children
        /// of the item's type schema item are used. Otherwise the item itself is the single entry.
        /// In the port case the list stays empty if the type lookup fails.
        /// </summary>
        private void UnderlyingConnections(DataItem dataItem, IElement ele)
        {
            var isSelf = true;
            List<DataItem> dataItems = new List<DataItem>();
            if (ele is IShape shape)
            {
                var ports = shape.GetAttachElement<IPort>();
                foreach (var port in ports)
                {
                    // port is typed as IPort, so this binds to the IElement overload and checks
                    // drawn lines, not model relations.
                    if (IsExistConnector(port))
                    {
                        isSelf = false;
                        break;
                    }
                }
            }

            if (!isSelf)
            {
                if (dataItem.TryGetDataProperty("type", out var dataProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var schemaDataItem) && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, schemaDataItem.Id, out var dataItemList))
                {
                    foreach (var item in dataItemList)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                        {
                            dataItems.Add(item);
                        }
                    }
                }
            }
            else
            {
                dataItems.Add(dataItem);
            }

            UnderlyingConnectors(dataItems, isSelf, ele);

        }

        /// <summary>
        /// Canvas counterpart of the DataItem overload. Returns true if any line on the element, or
        /// on any attached port at any depth, carries a Connector-derived data item; unlike
        /// IsDisplaySemanticZoomOut, it does not count "10696" summary lines.
        /// </summary>
        private bool IsExistConnector(IElement element)
        {
            foreach (var line in element.GetLines())
            {
                if (line.TryGetDataItem(out var dataItem) && dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                {
                    return true;
                }
            }
            if (element is IShape shape)
            {
                var ports = shape.GetAttachElement<IPort>();
                foreach (var port in ports)
                {
                    if (IsExistConnector(port))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// In the isSelf case, removes the shape and draws summary lines from its parent to each
        /// distinct element at the far end of its lines. Otherwise, removes the shape's ports and
        /// the far-end elements that only serve those links, then draws summary lines from the
        /// shape to whatever far ends remain.
        /// </summary>
        private void UnderlyingConnectors(List<DataItem> dataItems, bool isSelf, IElement ele)
        {
            if (isSelf)
            {
                List<DataItem> connectors = new List<DataItem>();
                // Only the first entry is read; in this branch UnderlyingConnections passes
                // exactly the shape's own item.
                GetAllConnectors(dataItems[0], connectors);
                List<IElement> targetEles = new List<IElement>();
                if (ele is IShape sourceEle)
                {
                    var lines = sourceEle.GetLines();
                    foreach (var line in lines)
                    {
                        var startElement = line.GetSourceElement();
                        var endElement = line.GetTargetElement();
                        // The end that is not the shape is the neighbour; the ID check keeps each
                        // neighbour once even when several lines reach it.
                        IElement endEle = startElement == ele ? endElement : startElement;
                        if (!targetEles.Exists(o => o.ID == endEle.ID))
                        {
                            targetEles.Add(endEle);
                        }
                    }
                    // The neighbours are collected from the shape's lines before the shape is
                    // removed; the new lines then start from sourceEle.Parent.
                    CurrentCanvas.RemoveElement(new IElement[] { ele });
                    foreach (var targetEle in targetEles)
                    {
                        GetUnderlyingConnector(targetEle, connectors,sourceEle,isSelf);
                    }
                }
            }
            else
            {
                List<DataItem> connectors = new List<DataItem>();
                foreach (var dataItem in dataItems)
                {
                    // Connectors from every port item are pooled so that each neighbour can be
                    // matched against the whole set.
                    GetAllConnectors(dataItem, connectors);
                }

                var targetEles = new List<IElement>();
                var lines = new List<ILine>();
                var deleteEles = new List<IElement>();
                var canDeleteEles = new List<IElement>();

                if (ele is IShape sourceEle)
                {
                    var ports = sourceEle.GetAttachElement<IPort>();
                    foreach (var port in ports)
                    {
                        deleteEles.Add(port);
                        // Fills lines with every line on this port and its nested ports, and
                        // targetEles with their distinct far ends.
                        GetDeleteElements(port, lines, targetEles);
                    }
                    foreach (var targetEle in targetEles)
                    {
                        // A far end is removed only if IsAllowDelete holds, meaning all of its
                        // lines are among the collected ones; every other far end is kept and
                        // later gets a summary line.
                        if (IsAllowDelete(targetEle, lines))
                        {
                            deleteEles.Add(targetEle);
                        }
                        else
                        {
                            canDeleteEles.Add(targetEle);
                        }
                    }
                    // If every far end is being removed, no summary line would have a target. The
                    // walk therefore climbs from the first far end to the first ancestor that is
                    // not itself a far end and uses it as the only target. Example: a port P on
                    // block B, where B is not a far end, makes B the target.
                    if (canDeleteEles.Count == 0)
                    {
                        var currentEle = targetEles[0];
                        while (currentEle != null)
                        {
                            if (currentEle is IShape shape)
                            {
                                var parent = shape.Parent;
                                if (parent != null && !targetEles.Exists(o => o.ID == parent.ID))
                                {
                                    canDeleteEles.Add(parent);
                                    break;
                                }
                                currentEle = parent;
                            }
                        }
                    }
                    // Removal is done in one call, after the decisions that read these elements'
                    // lines and parents.
                    CurrentCanvas.RemoveElement(deleteEles.ToArray());
                    // In this branch sourceEle stays on the canvas, so the summary lines start
                    // from it.
                    foreach (var targetEle in canDeleteEles)
                    {
                        GetUnderlyingConnector(targetEle, connectors, sourceEle,isSelf);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one summary line to element when element's data item shares connectors with
        /// dataItems. The count includes every match found through the element's relations and its
        /// type's ports, so a connector reached by two routes counts twice. No line is drawn when
        /// there is no match or element has no data item.
        /// </summary>
        private void GetUnderlyingConnector(IElement element, List<DataItem> dataItems, IShape sourceEle,bool isSelf)
        {
            List<DataItem> connectors = new List<DataItem>();
            if (element.TryGetDataItem(out var dataItem))
            {
                GetConnectors(dataItem, dataItems, connectors);
            }
            if (connectors.Count > 0)
            {
                var startEleId = sourceEle.ID;
                if (isSelf)
                {
                    // In the isSelf branch the shape is already removed, so its parent takes its
                    // place; Parent must not be null here.
                    startEleId = sourceEle.Parent!.ID;
                }
                // The caption and label are both the count in brackets followed by the text. For
                // example, 3 matches give "(3)连接器". IsDisplaySemanticZoomOut later detects these
                // lines by their type "10696".
                var lines = CurrentCanvas.CreateLineElement(
                    new LineCreatingParam(
                        Guid.NewGuid().ToString(), 
                        $"({connectors.Count})连接器", 
                        $"({connectors.Count})连接器",
                        "10696",
                        startEleId, element.ID)
                    );
                if (lines.Length != 0)
                {
                    foreach (var line in lines)
                    {
                        // A relation is recorded only if the created line has a TypeID and the
                        // package owner of the current mapset resolves to a business model.
                        if (string.IsNullOrEmpty(line.TypeID) == false && DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, CurrentMapsetModel.Id, out BusinessModel businessModel))
                        {
                            var sourceIds = connectors.Select(o => o.Id).ToList();
                            // With one connector id, a new GUID is placed first, so SourceId
                            // always has at least two ";"-separated parts. For example, ["c1"]
                            // becomes "<new guid>;c1", while ["c1","c2"] becomes "c1;c2".
                            if (sourceIds.Count == 1)
                            {
                                sourceIds.Insert(0, Guid.NewGuid().ToString());
                            }
                            var relation = new DataRelation { SourceId = string.Join(";", sourceIds), TargetId = line.ID };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, businessModel.Id, relation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as GetAllConnectors, but keeps only connectors whose Id appears in dataItems.
        /// The result is the connectors that the neighbour shares with the source shape.
        /// </summary>
        private void GetConnectors(DataItem dataItem, List<DataItem> dataItems, List<DataItem> connectors)
        {
            if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, dataItem.Id, out var sources))
            {
                foreach (var item in sources)
                {
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")) && dataItems.Exists(o => o.Id == item.Id))
                    {
                        connectors.Add(item);
                    }
                }
            }
            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, dataItem.Id, out var targets))
            {
                foreach (var item in targets)
                {
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")) && dataItems.Exists(o => o.Id == item.Id))
                    {
                        connectors.Add(item);
                    }
                }
            }
            if (dataItem.TryGetDataProperty("type", out var dataProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var schemaDataItem) && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, schemaDataItem.Id, out var dataItemList))
            {
                foreach (var item in dataItemList)
                {
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                    {
                        GetConnectors(item, dataItems, connectors);
                    }
                }
            }
        }

        /// <summary>
        /// Appends every Connector-derived item where dataItem is the source or target, then
        /// repeats for each Port-derived child of its type schema item, recursively. Nothing is
        /// de-duplicated across routes.
        /// </summary>
        private void GetAllConnectors(DataItem dataItem, List<DataItem> connectors)
        {
            if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, dataItem.Id, out var sources))
            {
                foreach (var item in sources)
                {
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                    {
                        connectors.Add(item);
                    }
                }
            }
            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, dataItem.Id, out var targets))
            {
                foreach (var item in targets)
                {
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")))
                    {
                        connectors.Add(item);
                    }
                }
            }
            if (dataItem.TryGetDataProperty("type", out var dataProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var schemaDataItem) && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, schemaDataItem.Id, out var dataItemList))
            {
                foreach (var item in dataItemList)
                {
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                    {
                        GetAllConnectors(item, connectors);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk over a port and the ports attached to it. Every line is appended to
        /// lines, and the far end of each line is added to elements once by ID.
        /// </summary>
        private void GetDeleteElements(IPort port, List<ILine> lines, List<IElement> elements)
        {
            foreach (var line in port.GetLines())
            {
                lines.Add(line);
                var startEle = line.GetSourceElement();
                var endEle = line.GetTargetElement();
                // The far end is found by reference comparison with the port being walked.
                IElement isEle = startEle == port ? endEle : startEle;
                if (!elements.Exists(o => o.ID == isEle.ID))
                {
                    elements.Add(isEle);
                }
            }
            if (port is IShape shape)
            {
                var ports = shape.GetAttachElement<IPort>();
                foreach (var p in ports)
                {
                    GetDeleteElements(p, lines, elements);
                }
            }
        }

        /// <summary>
        /// Holds only for a shape whose data item, if it has one, derives from Port, whose lines
        /// are all in lines (matched by ID), and whose attached elements pass the same test
        /// recursively. A non-shape returns false. A shape with no lines and no attachments returns
        /// true.
        /// </summary>
        private bool IsAllowDelete(IElement element, List<ILine> lines)
        {
            if (element.TryGetDataItem(out var dataItem) && !dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
            {
                return false;
            }
            foreach (var line in element.GetLines())
            {
                if (!lines.Exists(o => o.ID == line.ID))
                {
                    return false;
                }
            }
            if (element is IShape shape)
            {
                var subEles = shape.GetAttachElement(false);
                foreach (var subEle in subEles)
                {
                    if (!IsAllowDelete(subEle, lines))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a click on a sidebar item and returns Unit.Default, the reactive "no value"
        /// result.
        /// </summary>
        private Unit ToolTipItemEvent(SidebarItem item)
        {
            currentSidebarItem = item;
            if (item.Tag is ToolBarButton button)
            {
                // The canvas Tag holds the button id while the element is being created and is
                // cleared at the end of this branch.
                IsSideBarCreateElement = true;
                CurrentCanvas.Tag = button.Id;
                CustomizationItem customizationItem = null;
                if (button.Opposite)
                {
                    // For a button marked Opposite, the canvas swaps the start and end of the line
                    // about to be drawn.
                    CurrentCanvas.SetLineStartEndExchange(true);
                }
                if (!button.IsStandard)
                {
                    // A non-standard button resolves through its first stereotype that has a
                    // customization item; if none does, or the button is standard, MetaClass is
                    // used.
                    foreach (var item1 in button.Stereotypes)
                    {
                        if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, item1, out customizationItem))
                        {
                            break;
                        }
                    }
                }
                if (customizationItem == null)
                {
                    CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, button.MetaClass, out customizationItem);
                }
                if (customizationItem != null)
                {
                    // Relationship kinds and Message-derived meta classes are drawn by the user as
                    // a temporary line; all other kinds are created at once as a shape.
                    if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, customizationItem.Id) || button.MetaClass.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Message")))
                    {
                        CurrentCanvas.CreateTempLine(item.MapType);
                    }
                    else
                    {
                        // The shape creation is grouped in a command set named after the
                        // customization caption.
                        WholeCommandService.Instance().BeginTransactionCommandSet("创建图元:" + customizationItem.Caption);
                        // The shape is placed at the last mouse click, converted to scene
                        // coordinates, and attached to the current selection, which must not be
                        // null here.
                        var param = new ShapeCreatingParam(
                            Guid.NewGuid().ToString(),
                            "",
                            "",
                            item.MapType,
                            CurrentCanvas.GetScenePtByDiagramPt(CurrentCanvas.MouseClickPos))
                        {
                            AttachID = CurrentCanvas.Selection!.ID,
                            GenCreatingParam = true
                        };
                        CurrentCanvas.CreateShapeElement(param);
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    }
                }
                else
                {
                    // If no customization item resolves, a temporary line of the item's map type
                    // is still started.
                    CurrentCanvas.CreateTempLine(item.MapType);
                }
                CurrentCanvas.Tag = null;
            }
            else if (item.Tag is DataItem dataItem)
            {
                // Opens the view beside the selection, at its second diagram point, or at the
                // third for a shape with more than three points. A shape with 4 points uses
                // poses[2]; with fewer than 2 points, nothing is shown.
                var poses = CurrentCanvas.Selection?.GetDiagramPos();
                if (poses is { Length: > 1 })
                {
                    var startPos = poses[1];
                    if (CurrentCanvas.Selection is IShape && poses.Length > 3)
                    {
                        startPos = poses[2];
                    }
                    new FloatingSingleSelectionView().OnShow(dataItem, item.MapType, CurrentCanvas.PointToScreen(startPos));
                }
            }
            // The sidebar is hidden whatever the item's Tag holds.
            IsShowSidebar = false;
            return Unit.Default;
        }
    }
}
