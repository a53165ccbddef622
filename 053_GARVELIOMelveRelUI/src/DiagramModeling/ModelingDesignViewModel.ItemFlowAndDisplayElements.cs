/*
 * Creates item-flow elements from a sidebar item, picks the schema and owner package for them,
 * spreads a changed type value across equal-reference relations, and places data items as shapes
 * on the current diagram canvas. Creation runs through a modal dialog, then builds the element,
 * files it under a package, adds it to the product tree and links it back to the sidebar item.
 * Both layout routines use the same scheme: running values for the lowest bottom, the furthest
 * right edge and the latest top act as a cursor, and shapes go left to right in rows. A row wraps
 * once its right extent passes 1000, and ports are stacked down the left edge on a separate
 * vertical cursor. The IDiagramOperate members return the current map set, select elements by id
 * and start these layouts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using MelveRel.Controls.Matrix;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Modelib.Common;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using ColumnDefinition = Avalonia.Controls.ColumnDefinition;
using Avalonia;
using Avalonia.Markup.Xaml.Converters;
using ReactiveUI;
using Serilog.Debugging;
using Serilog.Events;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Automation;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.Word;

using DataRelation = MelveRel.AppFrame.Interface.DataRelation;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// Opens a modal editor for the DataItem carried in the sidebar item's Tag and builds the
        /// flow element only when the user confirms with OK; any other Tag type does nothing.
        /// Because the method is async void, an exception escaping it would never reach a caller,
        /// so the whole body is caught and only the message is written to the console.
        /// </summary>
        private async void CreateItemFlow(SidebarItem barItem)
        {
            try
            {
                var tag = barItem.Tag;
                if (tag is DataItem data)
                {
                    ItemFlowEditViewModel viewModel = new ItemFlowEditViewModel();
                    viewModel.AttachedData = data;
                    var dialog = new ItemFlowEditView(viewModel);
                    dialog.Topmost = true;
                    // The dialog is owned by the main window under a classic desktop lifetime;
                    // under any other lifetime the owner passed is null.
                    var result = await dialog.ShowDialog<Ursa.Controls.DialogResult>(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime d ? d.MainWindow : null);
                    if (result == Ursa.Controls.DialogResult.OK)
                    {
                        string sourceId = viewModel.SourceId, targetId = viewModel.TargetId;

                        // Choosing the target-to-source option swaps the two ends, so the stored
                        // SourceId and TargetId follow the chosen flow direction rather than the
                        // order in which the ends were picked in the dialog.
                        if (viewModel.FlowDirection == "目标到源")
                        {
                            sourceId = viewModel.TargetId;
                            targetId = viewModel.SourceId;
                        }
                        else
                        {
                            sourceId = viewModel.SourceId;
                            targetId = viewModel.TargetId;
                        }
                        // The schema depends on the diagram currently open, and the owner is set
                        // before filing so that the package lookup on the next lines uses it. If
                        // no package owns that id, the element is not added to a package, but the
                        // tree node is still added.
                        var schemaId = GetCreateInformationSchema();
                        var child = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, data.Id);
                        child.SourceId = sourceId;
                        child.TargetId = targetId;
                        child.OwnerId = GetOwerId(child);
                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, child.OwnerId, out var package))
                        {
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, child);
                        }
                        ProductTreeServiceProxyer.Instance().AddTreeNode(child, TreeOperate.Add);

                        // Property values are written after the tree node exists: 'realization'
                        // stores the sidebar item's id and 'conveyed' stores the conveyed
                        // information chosen in the dialog.
                        ExtendMethodService.TrySetDataPropertyValue(child, "realization", data.Id);
                        ExtendMethodService.TrySetDataPropertyValue(child, "conveyed", viewModel.ConveyedInformation);

                        // This InternalRef relation runs from the sidebar item to the new flow and
                        // is filed in the sidebar item's package. GetOwerId looks up relations of
                        // this kind by their target to find an owner package.
                        var dataRelation = new DataRelation()
                        {
                            SourceId = data.Id,
                            TargetId = child.Id,
                            RelationType = DataRelationType.InternalRef,
                        };


                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, data.Id, out var package2))
                        {
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package2.Id, dataRelation);
                        }

                        // Runs last, once the element, its properties and its relation are all in
                        // place.
                        ExtendMethodService.ModifyElementItem(child);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }


        /// <summary>
        /// Starts from the ItemFlow schema and switches to an operational, resource or service
        /// exchange schema when the current map set's data item has one of the listed schema ids.
        /// If that item cannot be found or its schema is not listed, ItemFlow is returned.
        /// </summary>
        string GetCreateInformationSchema()
        {
            var schemaId = CustomizationExtend.ToSchemaId(ItemCategory.ItemFlow);
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, CurrentMapsetModel.Id, out var item))
            {
                if (item.SchemaId == "153b9b58-284f-4e59-86cb-575ac0d3dbd6" || item.SchemaId == "153b9b95-284f-4e59-86cb-575ac0d3dbd6")
                {
                    schemaId = CustomizationExtend.ToSchemaId(ItemCategory.OperationalExchange);
                }
                else if (item.SchemaId == "2be3767d-ba24-4d51-94bb-4397b25ba984"
                    || item.SchemaId == "00f148d5-99c6-4d84-8bc1-0e919cf0491f"
                    || item.SchemaId == "b6d35f6a-34c5-4d3e-a5cd-52e622b65ef9"
                    || item.SchemaId == "f948a4be-e664-41fc-8c68-70fbe3bb09b2")
                {
                    schemaId = CustomizationExtend.ToSchemaId(ItemCategory.ResourceExchange);
                }
                else if (item.SchemaId == "2315c1cf-4a98-4a68-8c77-6a9ab9daa50d" || item.SchemaId == "93e47014-9466-4315-850f-9a4025feee0b")
                {
                    schemaId = CustomizationExtend.ToSchemaId(ItemCategory.ServiceExchange);
                }
            }
            return schemaId;
        }

        /// <summary>
        /// Resolves the owner package in priority order: first the package of the source of the
        /// first InternalRef relation that targets the item, then the package that owns the item's
        /// SourceId, and finally the item's own OwnerId unchanged. Only relations[0] is consulted,
        /// so when several such relations exist, the first one returned decides.
        /// </summary>
        string GetOwerId(DataItem data)
        {
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                var relations = dataItemAccess.GetAssociatedDataItemByTarget(data.Id, DataRelationType.InternalRef);
                if (relations.Count > 0)
                {
                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, relations[0].SourceId, out var package))
                    {
                        return package.Id;
                    }
                }
            }
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, data.SourceId, out var owner))
            {
                return owner.Id;
            }
            return data.OwnerId;
        }


        /// <summary>
        /// Writes newValue into the Type property of items that point at dataItem through EqualRef
        /// relations and refreshes their tree nodes. For parameter items among them, the value
        /// spreads further: to the other items reached from the parameter by EqualRef, and to
        /// dataItem plus the activity parameter nodes and lifelines found through the parameter as
        /// target. This last group also gets its stereotype refreshed.
        /// </summary>
        private void RefreshEqualRefDataTypeByTarget(DataItem dataItem, string newValue)
        {
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
            {
                var assEqual = dataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id, DataRelationType.EqualRef);

                if (assEqual?.Count > 0)
                {
                    foreach (var item in assEqual)
                    {
                        if (!ExtendMethodService.TryGetDataProperty(item, DataPropertyName.Type, out var itemType))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(item, DataPropertyName.Type, newValue);
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);

                            if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(ItemCategory.Parameter)))
                            {
                                var assSource = dataItemAccess.GetAssociatedDataItemBySource(item.Id, DataRelationType.EqualRef);

                                if (assSource?.Count > 0)
                                {
                                    foreach (var eItem in assSource)
                                    {
                                        // Skips the parameter itself if it appears among the items
                                        // its own relations lead to, so it is not updated twice in
                                        // this pass.
                                        if (eItem.Id != item.Id)
                                        {
                                            ExtendMethodService.TrySetDataPropertyValue(eItem, DataPropertyName.Type, newValue);
                                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(eItem);
                                        }
                                    }
                                }

                                // dataItem goes first so it gets the same treatment as the nodes
                                // and lifelines found below: type, stereotype and tree refresh
                                // together.
                                List<DataItem> needChanges = new List<DataItem>();

                                needChanges.Add(dataItem);

                                var assTarget = dataItemAccess.GetAssociatedDataItemByTarget(item.Id, "");

                                if (assTarget?.Count > 0)
                                {
                                    foreach (var eItem in assTarget)
                                    {
                                        if (eItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(ItemCategory.ActivityParameterNode))
                                            || eItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(ItemCategory.Lifeline)))
                                        {
                                            needChanges.Add(eItem);
                                        }
                                    }
                                }

                                foreach (var eItem in needChanges)
                                {
                                    ExtendMethodService.TrySetDataPropertyValue(eItem, DataPropertyName.Type, newValue);
                                    RefreshStereotype(eItem, newValue);
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(eItem);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns the schema ids that limit which items a property may reference. executionTarget
        /// yields the five fixed schemas whatever datasourceType holds. Otherwise datasourceType is
        /// returned as its GUIDs when IsGuids accepts it, or as a single-entry list.
        /// </summary>
        private List<string> GetFilterSchemaIds(string datasourceType, string propertyName)
        {

            if (propertyName == "executionTarget")
            {
                return new List<string>()
                {
                     CustomizationExtend.ToSchemaId(ItemCategory.Activity),
                    CustomizationExtend.ToSchemaId(ItemCategory.StateMachine),
                    CustomizationExtend.ToSchemaId(ItemCategory.Interaction),
                    CustomizationExtend.ToSchemaId(ItemCategory.Class),
                    CustomizationExtend.ToSchemaId(ItemCategory.InstanceSpecification)
                };
            }
            if (GeneralExtensionClass.IsGuids(datasourceType, out List<string> Guids))
            {
                return Guids;
            }
            else
            {
                return [datasourceType];
            }

        }

        /// <summary>
        /// Waits for the user's answer to a message box while the UI keeps running. On the UI
        /// thread it posts the Show call, then runs a nested dispatcher loop that ends when the
        /// continuation stores the answer and cancels the token. Called from another thread it
        /// shows nothing and returns None. The token source is disposed only after the loop has
        /// returned.
        /// </summary>
        private SysDialogResult SyncQuestion(string message, SysMessageBoxButtons sysMessageBox = SysMessageBoxButtons.YesNo)
        {
            SysDialogResult result = SysDialogResult.None;
            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        _ = SysMessageBox.Show(message, "询问", sysMessageBox, SysMessageBoxIcon.Query).ContinueWith(t =>
                          {
                              result = t.Result;
                              cancellationTokenSource.Cancel();
                          });
                    });
                    Avalonia.Threading.Dispatcher.UIThread.MainLoop(cancellationTokenSource.Token);
                }
            }

            return result;
        }

        #region 实现接口

        MapSetModel IDiagramOperate.GetCurrentMapSet()
        {
            return CurrentMapsetModel;
        }

        /// <summary>
        /// Does nothing without a canvas; otherwise each id is looked up and selected in array
        /// order.
        /// </summary>
        void IDiagramOperate.SetElementsSeleted(string[] elementIds)
        {
            if (CurrentCanvas != null)
            {
                foreach (var item in elementIds)
                {
                    var se = CurrentCanvas.GetElement(item);
                    CurrentCanvas.SetElementSelected(se);
                }
            }

        }


        /// <summary>
        /// 基于结构展示图形
        /// </summary>
        void IDiagramOperate.DisplayElements(List<NestedStructureEntity> structureEntities)
        {
            // Every cursor starts at 50, so on an empty canvas the first shapes are placed 50
            // units in. currentMaxHight and currentMaxWidth hold the lowest bottom and the
            // furthest right edge reached, currentBottom holds the lowest point of the port
            // column, and currentTop holds the top of the shape measured most recently.
            double currentMaxHight = 50;
            double currentMaxWidth = 50;

            double right = 50;

            double left = 50;

            double currentBottom = 50;

            double currentTop = 50;

            var elements = CurrentCanvas.GetAllElement();

            List<IShape> allShapes = new List<IShape>();

            if (elements.Count > 0)
            {
                foreach (var item in elements)
                {
                    if (item is IShape shape)
                    {
                        allShapes.Add(shape);
                    }
                }
            }
            // Top-level shapes are those with a type and either no attachment or an attachment to
            // the canvas itself. Only these can be reused for an entity, and they seed the row
            // extents, with point 2 of the scene position read as bottom and right and point 1 as
            // top.
            var outerShapes = allShapes.Where(o => o.TypeID != "" && (string.IsNullOrEmpty(o.AttachID) || o.AttachID == "Canvas")).ToList();

            foreach (var item in outerShapes)
            {
                var scenePos = item.GetScenePos(false);
                var nextBottom = scenePos[2].Y;
                var nextRight = scenePos[2].X;
                currentTop = scenePos[1].Y;

                if (currentMaxHight < nextBottom)
                {
                    currentMaxHight = nextBottom;
                }

                if (currentMaxWidth < nextRight)
                {
                    currentMaxWidth = nextRight;
                }
            }

            // Shapes attached to the canvas seed the port column cursor, so new ports start below
            // the ones already on the canvas.
            foreach (var item in allShapes.Where(o => o.TypeID != "" && o.AttachID == "Canvas").ToList())
            {
                var scenePos = item.GetScenePos(false);
                var nextBottom = scenePos[2].Y;
                currentTop = scenePos[1].Y;

                if (currentBottom < nextBottom)
                {
                    currentBottom = nextBottom;
                }
            }

            bool isHasShape = false;

            List<DisplayElementInfo> displayElements = new List<DisplayElementInfo>();

            int index = 0;
            // index counts entities from 1 and is used only to give the first newly created entity
            // the x position 100.
            foreach (var item in structureEntities)
            {
                index++;
                isHasShape = false;
                // An entity that is already drawn is recognised by a relation from it whose target
                // is a top-level shape's ID. That shape is reused and given the child maps, and it
                // can raise the height extent. The width grows only if the shape reaches further
                // right, and the search stops at the first match either way.
                if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, item.Entity, out var relations))
                {
                    foreach (var relation in relations)
                    {
                        var shape = outerShapes.Find(a => a.ID == relation.TargetId);
                        if (shape != null)
                        {
                            isHasShape = true;
                            AddChildMapsForShape(shape, item.SubEntities);
                            displayElements.Add(new DisplayElementInfo(shape, item.SubEntities, isHasShape));
                            var rect = shape.GetScenePos();
                            var nextbottom = rect[2].Y;
                            var nextRight = rect[2].X;
                            currentTop = rect[1].Y;

                            if (currentMaxHight < nextbottom)
                            {
                                currentMaxHight = nextbottom;
                            }

                            if (currentMaxWidth >= nextRight)
                            {
                                break;
                            }
                            currentMaxWidth = nextRight;
                            break;
                        }
                    }
                }

                if (!isHasShape)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.Entity, out var p))
                    {
                        double xPos;
                        double yPos;
                        bool isInOut = true;

                        // Ports go in a column at x 10, 25 below the lowest port so far, and
                        // advance currentBottom instead of the row cursor.
                        if (p.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(ItemCategory.Port)))
                        {
                            xPos = 10;

                            yPos = currentBottom + 25;
                            isInOut = false;
                        }
                        else if (p.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(ItemCategory.ActivityParameterNode)))
                        {
                            // Activity parameter nodes are placed by their parameter's direction.
                            // 'in' puts x at 1 and 'out' puts x one unit inside the canvas width,
                            // with y = 50 * i + 50, where i is the entity's zero-based position,
                            // so the third entity gets y 150. Any other direction uses the row
                            // rules. If the parameter or its direction cannot be read, the node
                            // stays at x 1, 25 below the port column.
                            xPos = 1;
                            yPos = currentBottom + 25;
                            if (ExtendMethodService.TryGetDataProperty(p, DataPropertyName.Parameter, out var pp)
                                                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, pp.Value, out var pDataItem)
                                                && ExtendMethodService.TryGetDataProperty(pDataItem, "direction", out var direction))
                            {
                                var i = structureEntities.IndexOf(item);
                                if (direction.Value == "in")
                                {
                                    xPos = 1;
                                    yPos = right * i + 50;
                                }
                                else if (direction.Value == "out")
                                {
                                    xPos = CurrentCanvas.DisplayWidth - 1;
                                    yPos = left * i + 50;
                                }
                                else
                                {
                                    // Wraps the row: past 1000 units the width cursor resets to 50
                                    // and the node starts a new row 50 below the lowest bottom so
                                    // far.
                                    if (currentMaxWidth > 1000)
                                    {
                                        currentMaxWidth = 50;
                                        xPos = 100;

                                        yPos = currentMaxHight + 50;
                                    }
                                    else
                                    {
                                        xPos = currentMaxWidth + 50;
                                        yPos = currentTop + 25;
                                    }
                                }
                            }
                        }
                        else if (currentMaxWidth > 1000 && DiagramObject.BaseType != UMLDiagramType.UseCaseDiagram)
                        {
                            // Reached only when the row extends past 1000 units and the diagram is
                            // not a use case diagram; use case diagrams keep extending one row.
                            // currentTop moves to the new row so the items after it line up with
                            // it.
                            currentMaxWidth = 50;
                            xPos = 100;

                            yPos = currentMaxHight + 50;
                            currentTop = yPos;
                        }
                        else
                        {
                            // The first entity starts at x 100, and later ones go 100 past the
                            // furthest right edge, level with the last measured top. For example,
                            // with currentMaxWidth at 400 the next shape is requested at x 500.
                            xPos = index - 1 == 0 ? 100 : currentMaxWidth + 100;
                            yPos = currentTop;
                        }
                        var element = CreateShapeElementByDragNode(p, new Avalonia.Point(xPos, yPos), CurrentCanvas);

                        AddChildMapsForShape(element as IShape, item.SubEntities);

                        displayElements.Add(new DisplayElementInfo(element as IShape, item.SubEntities, isHasShape));
                        var rect = element.GetScenePos(false);
                        var nextBottom = rect[2].Y;

                        var nextRight = rect[2].X;
                        // A created row shape can reach left of the cursor, so it is shifted right
                        // to leave a 50-unit gap. A left edge at 380 with the cursor at 400 gives
                        // a shift of 70, and nextRight grows by the same amount to keep the cursor
                        // correct. No shift happens while the cursor still holds its start value
                        // of 50.
                        if (isInOut)
                        {
                            if (currentMaxWidth > 50)
                            {
                                if (rect[0].X < currentMaxWidth)
                                {
                                    element.MoveElement(currentMaxWidth - rect[0].X + 50, 0);
                                    nextRight += currentMaxWidth - rect[0].X + 50;
                                }
                            }
                        }
                        else
                        {
                            if (currentBottom < nextBottom)
                            {
                                currentBottom = nextBottom;
                            }
                        }

                        // Extents are updated for every created shape, ports included, so a later
                        // row wrap also starts below the port column.
                        if (currentMaxHight < nextBottom)
                        {
                            currentMaxHight = nextBottom;
                        }

                        if (currentMaxWidth < nextRight)
                        {
                            currentMaxWidth = nextRight;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// 按照结构展示图形
        /// </summary>
        /// <param name="isLayout">是否按照布局展示：true是布局展示，false是结构展示</param>
        void IDiagramOperate.DisplayElements(List<DataItem> dataItems, List<DataItem> lines, bool isLayout = true)
        {
            // An empty list returns at once, so neither placement routine nor the canvas
            // organization step runs.
            if (dataItems.Count == 0)
            {
                return;
            }
            if (isLayout)
            {
                DisplayElement(dataItems, lines);
            }
            else
            {
                DisplayElementOfTop2Bottom(dataItems);
            }
            // Runs after either placement routine and applies a top-to-bottom organization to the
            // whole canvas.
            CurrentCanvas.OrganizationLayout(global::MelveRel.DiagramMap.Core.Common.LayoutDirectionType.TopToBottom);
        }


        /// <summary>
        /// 按布局展示图元
        /// </summary>
        private void DisplayElement(List<DataItem> dataItems, List<DataItem> lines)
        {
            // Places each item in turn with the same row cursor and port column as the
            // structure-based layout. The requested point is the cursor plus half of the template
            // element size for the item's map type. With nextStartX at 200 and a 100 by 60
            // template, the point is x 300 and y currentTop + 30.
            double currentMaxHight = 50;

            double nextStartX = 50;

            double currentBottom = 50;

            double currentTop = 50;

            // Cleared at the start of each layout pass.
            structrueDataIds = new List<string>();

            // Collects the internal structure returned for property and state items, keyed by
            // item, so that CreatePortAndRelationMap receives it after every item has a shape.
            // Items whose structure is empty are left out.
            Dictionary<DataItem, List<NestedStructureEntity>> closeDic = new Dictionary<DataItem, List<NestedStructureEntity>>();

            foreach (var item in dataItems)
            {
                var mapType = CustomizationCache.GetTemplateElementSize(GetMapTypeBySchemaId(item.SchemaId, item));

                double xPos;
                double yPos;
                bool isInOut = true;

                if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(ItemCategory.Port)))
                {
                    xPos = 10;

                    yPos = currentBottom + 25;
                    isInOut = false;
                }
                else if (nextStartX > 1000)
                {
                    // nextStartX is reset here, then raised to the new shape's right edge further
                    // down, so the next item follows it in the new row.
                    nextStartX = 50;
                    xPos = 100 + mapType.Width / 2;
                    yPos = currentMaxHight + 25 + mapType.Height / 2;
                }
                else
                {
                    xPos = nextStartX + 50 + mapType.Width / 2;
                    yPos = currentTop + mapType.Height / 2;
                }

                var element = CreateShapeElementByDragNode(item, new Avalonia.Point(xPos, yPos), CurrentCanvas);

                var scenePos = element.GetScenePos(false);
                double nextBottom = scenePos[2].Y;

                double nextRight = scenePos[2].X;

                if (isInOut)
                {
                    if (nextStartX > 50)
                    {
                        // Shifts a shape that reaches left of the cursor to 50 past it. With the
                        // cursor at 300 and a left edge at 290 the shift is 60, and nextRight is
                        // raised to match so the following item is not placed on top of it.
                        if (scenePos[0].X < nextStartX)
                        {
                            element.MoveElement(nextStartX - scenePos[0].X + 50, 0);
                            nextRight += nextStartX - scenePos[0].X + 50;
                        }
                    }
                }
                else
                {
                    if (currentBottom < nextBottom)
                    {
                        currentBottom = nextBottom;
                    }
                }

                // currentTop follows the latest shape, so after a wrap the next items align with
                // the top of the new row.
                currentTop = scenePos[1].Y;

                if (currentMaxHight < nextBottom)
                {
                    currentMaxHight = nextBottom;
                }

                if (nextStartX < nextRight)
                {
                    nextStartX = nextRight;
                }

                if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(ItemCategory.Property))
                    || item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(ItemCategory.State)))
                {
                    var structureE = GetDisplayInternStructure(item);

                    if (structureE.Any())
                    {
                        closeDic[item] = structureE;
                    }
                }
            }

            // Runs after all items have shapes, passing the full item list together with the
            // collected internal structures.
            CreatePortAndRelationMap(dataItems, closeDic);
        }

        #endregion
    }
}
