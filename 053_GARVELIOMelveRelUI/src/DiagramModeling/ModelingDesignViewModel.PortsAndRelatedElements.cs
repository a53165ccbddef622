/*
 * Shows and hides the port and pin children of a diagram shape, and expands the elements linked to
 * a diagram element through relations. DisplayAllPorts gathers a data item's children and the
 * items it inherits through generalization. It skips those already attached to the shape, adds the
 * rest as ports, and then gives each Port a direction, swapping in and out when the port is
 * conjugated. HideAllPorts removes every attached IPort. Both wrap their canvas changes in one
 * transaction command set. DisplayRelateElement shows a dialog and waits for it in a nested UI
 * loop. CreateRelateElement then expands outward in rounds: for incoming relations, each round
 * finds or creates the source shape and draws a line to the current element.
 */
using MelveRel.AppFrame.Core;
using System;
using System.Collections.Generic;
using System.Collections.Frozen;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using ReactiveUI;
using Panel = Avalonia.Controls.Panel;
using System.Reactive;
using MelveRel.AppFrame.UI.Views;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using DataGrid = Avalonia.Controls.DataGrid;
using DataGridColumn = Avalonia.Controls.DataGridColumn;
using DragEventArgs = Avalonia.Input.DragEventArgs;
using System.Linq;
using Point = Avalonia.Point;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    #region 端口相关
    /// <summary>
    /// 显示所有的端口
    /// </summary>
    private void DisplayAllPorts(IShape? shape,string dataId)
    {
        // A null shape returns before the transaction opens, so no empty Begin/End pair is
        // recorded.
        if (shape == null) return;

        // Every map change up to EndTransactionCommandSet is grouped under one command set named
        // for showing ports.
        GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().BeginTransactionCommandSet("显示端口");
        // Both lookups must succeed for anything to be added; if either fails, the transaction is
        // still closed below with no changes inside it.
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork,dataId , out var childDataItems) && ExtendMethodService.TryGetElementItem(shape,out ElementItem? elementItem))
        {
            //把“Interface”继承的端口
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                // Items inherited through generalization are appended to the same list, so they
                // pass through the same attachment and schema filters as the direct children.
                childDataItems.AddRange(dataItemAccess.GetInheritedDataItemsByGeneralization(dataId));
            }
            
          

            //直接继承的端口
            var attachMaps = shape.GetAttachElement(false);

            //收集端口属性
            var proList = new List<PropertyItem>();
            // Collects the Port items whose direction must be set once the ports exist on the
            // shape; Pin items never enter this list.
            var dataNeedConjugated = new List<DataItem>();
            foreach (var item in childDataItems)
            {
                // Relations are looked up only when the shape already has attached elements;
                // otherwise no child can already be shown and the lookup is skipped.
                if (attachMaps.Count > 0 && DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork,item.Id,
                        out var relations))
                {
                    //如果已经挂在端口已经由图元关系了，则不需要再显示
                    if (relations.Exists(o => attachMaps.Exists(a => a.ID == o.TargetId)))
                    {
                        // An item is skipped when any of its relations targets an attached
                        // element's ID. For example, a relation with TargetId "A" and an attached
                        // element with ID "A" means the port is already drawn.
                        continue;
                    }
                }

                // Only items whose schema generalizes from Port or Pin become port entries; any
                // other child is ignored.
                if (item.SchemaId.IsGeneralizationFrom(
                        CustomizationExtend.ToSchemaId("Port", SchemaOrigin.FrameSelf)) ||
                    item.SchemaId.IsGeneralizationFrom(
                        CustomizationExtend.ToSchemaId("Pin", SchemaOrigin.FrameSelf)))
                {
                    // The null-forgiving operator assumes every Port or Pin schema maps to a
                    // diagram type.
                    var mapType = GetMapTypeBySchemaId(item.SchemaId)!;
                    // The entry carries the item's Id, Value and caption for this element, with
                    // the map type in TypeID so the shape knows what kind of port to draw.
                    proList.Add(new PropertyItem(item.Id, item.Value, item.GetCaptionOfMapElement(elementItem), OperType.Update){TypeID = mapType});


                    //如果属性的类型是端口，则需要处理一下自己和共元算


                    if (item.SchemaId.IsGeneralizationFrom(
                            CustomizationExtend.ToSchemaId("Port", SchemaOrigin.FrameSelf)))
                    {
                        dataNeedConjugated.Add(item);
                    }

                }
            }
            
            // The shape is refreshed only when at least one new port survived the filters, so a
            // call with nothing to add sends no refresh.
            if (proList.Count > 0)
            {
                shape.RefreshMapElement(MapRefreshFirstType.AddPort,MapRefreshSecondType.DisplayAllPorts,proList.ToArray());
            }

            if (dataNeedConjugated.Count > 0)
            {
                // Runs after the AddPort refresh, so the direction refresh is issued after the
                // ports have been added.
                foreach (var dataProperty in dataNeedConjugated)
                {
                    //处理共元算
                    if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                    {

                        // A direct "direction" property takes priority; when it is null, the
                        // direction is taken from the port's Block type in the else branch.
                        var directionData = dataPropertyAccess.GetDataPropertyBy(dataProperty, "direction");

                        if (directionData != null)
                        {
                            //如果direction属性有效。则需要检查这个属性是否需要共轭化。
                            if (!string.IsNullOrEmpty(directionData.Value))
                            {
                                // Empty direction values were rejected just above, so only a
                                // non-empty value reaches the conjugation check.
                                string value = directionData.Value;
                                // Conjugation applies only when "isConjugated" parses as true;
                                // bool.TryParse accepts "True" or "true", and an unparsable value
                                // leaves the direction as is.
                                if (dataProperty.TryGetDataProperty("isConjugated", out var isconjugatedData)
                                    && bool.TryParse(isconjugatedData.Value, out var isconjugatedValue) && isconjugatedValue)
                                {
                                    // The swap is in to out and out to in; any other value passes
                                    // through unchanged. For example, "in" with isConjugated
                                    // "true" becomes "out".
                                    if (value == "in")
                                    {
                                        value = "out";
                                    }
                                    else if (value == "out")
                                    {
                                        value = "in";
                                    }
                                }

                                // The refresh is sent on the data item itself, and the direction
                                // travels as the third PropertyItem argument after
                                // ConvertToByDirection.
                                dataProperty.RefreshMapElement(MapRefreshFirstType.RefreshIntrface,
                                    MapRefreshSecondType.Change, new PropertyItem("", "", ConvertToByDirection(value).ToString()));
                            }

                        }
                        else
                        {
                            //如果属性的类型是Block，那么则需要使用当前属性的类型的Block端口的direction
                            if (dataProperty.TryGetDataProperty("type", out var typeData) &&
                                 DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,typeData.Value, out var dataItem) &&
                                dataItem.SchemaId.IsGeneralizationFrom(
                                    CustomizationExtend.ToSchemaId("Block", SchemaOrigin.FrameSelf)))
                            {
                                // The port takes its direction from the Block it is typed by, and
                                // is then conjugated the same way as a direct direction value.
                                var direction = dataPropertyAccess.GetPortDirectionByType(dataItem.Id);

                                // A copy is kept so the original Block direction stays available
                                // for the in/out comparison.
                                string direction1 = direction;
                                if (dataProperty.TryGetDataProperty("isConjugated", out var isconjugatedData)
                                    && bool.TryParse(isconjugatedData.Value, out var isconjugatedValue) && isconjugatedValue)
                                {
                                    if (direction == "in")
                                    {
                                        direction1 = "out";
                                    }
                                    else if (direction == "out")
                                    {
                                        direction1 = "in";
                                    }
                                }

                                // Unlike the direct branch, the empty check comes after the swap;
                                // an empty Block direction stays empty and sends no refresh.
                                if (!string.IsNullOrEmpty(direction1))
                                {
 
                                    dataProperty.RefreshMapElement(MapRefreshFirstType.RefreshIntrface,
                                        MapRefreshSecondType.Change, new PropertyItem("", "", ConvertToByDirection(direction1).ToString()));
                                    
                                }

                            }

                        }

                    }

                }
            }

        }
        // Closes the command set opened above on every path that does not throw.
        GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().EndTransactionCommandSet();
    }

    /// <summary>
    /// 隐藏所有的端口
    /// </summary>
    private void HideAllPorts(IShape? shape)
    {
        // A null shape returns before any transaction is started.
        if (shape == null) return;

         

        GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().BeginTransactionCommandSet("隐藏端口");
        
        //直接继承的端口
        var attachMaps = shape.GetAttachElement(false);
        // Only attached elements that are IPort instances are removed; other attachments stay on
        // the shape.
        var needDelList = new List<IElement>();
        foreach (var element in attachMaps)
        {
            if (element is IPort port)
            {
                needDelList.Add(element);
            }
        }
         
        // All ports are removed in one call inside the transaction, so the command set covers them
        // as a group.
        CurrentCanvas.RemoveElement(needDelList.ToArray());


        GARVELIO.MelveRel.Command.WholeCommand.WholeCommandService.Instance().EndTransactionCommandSet();
    }


    #endregion;

    #region 关联元素


    /// <summary>
    /// Returns a pair: Item1 says whether the schema kind may be displayed, and Item2 says whether
    /// this particular data item may be.
    /// </summary>
    private Tuple<bool, bool> IsAllowDiaplayElement(DataItem data)
    {
        //true：代表类型允许显示，false：代表类型不允许显示
        bool isSchemaAllow = false;
        // Both flags start false, so a schema outside every branch below yields (false, false).
        bool isDataAllow = false;

        if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interface", SchemaOrigin.FrameSelf))
            || data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class", SchemaOrigin.FrameSelf))
            || data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Collaboration", SchemaOrigin.FrameSelf))
            || data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification", SchemaOrigin.FrameSelf)))
        {
            // Interface, Class, Collaboration and InstanceSpecification items, including their
            // generalizations, are always displayable.
            isSchemaAllow = true;
            isDataAllow = true;
        }
        else
        {
            //属性有两种情况：1、属性类型是类型或Interface。2、属性类型是基本数据类型或自定义数据类型。
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.FrameSelf)))
            {
                // A Property is always allowed by schema, but its data is allowed only when its
                // type resolves.
                isSchemaAllow = true;


                // The "type" value must resolve in the current work to an item generalizing Class
                // or DataType. A property whose type is missing or unresolved yields (true,
                // false).
                if (data.TryGetDataProperty("type", out var type) && SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out var attrDataItem) &&
                    (
                        attrDataItem!.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class", SchemaOrigin.FrameSelf))
                        || attrDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DataType", SchemaOrigin.FrameSelf))
                    )
                    )
                {
                    isDataAllow = true;
                }

            }
            else
            {
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DataType", SchemaOrigin.FrameSelf)))
                {
                    // DataType items are allowed on both counts, the same as the first group.
                    isSchemaAllow = true;
                    isDataAllow = true;
                }
            }
        }

        return new Tuple<bool, bool>(isSchemaAllow, isDataAllow);
    }

    /// <summary>
    /// Gets the user's expansion settings from a dialog, then builds the related elements. Nothing
    /// is created unless the dialog is confirmed.
    /// </summary>
    private void DisplayRelateElement(IElement element, DataItem dataItem)
    {
        try
        {
            DisplayRelateElementViewModel vm = new DisplayRelateElementViewModel();
            DisplayRelateElementView frm = new DisplayRelateElementView(vm);

            //获取当前元素现有以图线的形式连接的关系元素
            var lines = element.GetLines();

            // The schema IDs of relations already drawn as lines are passed to the dialog's view
            // model.
            List<string> existSchemaIds = GetLineSchema(lines);

            vm.InitData(dataItem, existSchemaIds.ToArray());
            var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            
            // These defaults are overwritten only when the dialog returns OK.
            ExpandRelation relationType = ExpandRelation.Incoming;
            FindScope scope = FindScope.Package;
            FindDepth depth = FindDepth.Definite;
            int depthNum = 0;
            // Stays null unless the dialog returns OK, and a null value skips creation below.
            List<string>? selectedRelations = null;
            // The token ends the nested message loop; the using disposes the source once the
            // method returns.
            using var source = new System.Threading.CancellationTokenSource();
            // The dialog is shown only when called on the UI thread. From any other thread the
            // block is skipped, selectedRelations stays null and nothing is created.
            if (Dispatcher.UIThread.CheckAccess())
            {
                // Posting queues the dialog so it opens once the nested loop below starts pumping
                // messages.
                Dispatcher.UIThread.Post(() =>
                {
                    frm.ShowDialog<Ursa.Controls.DialogResult>(mainWindow!).ContinueWith(t =>
                    {
                        if (t.Result == Ursa.Controls.DialogResult.OK)
                        {
                            relationType = vm.ExpandRelationItem;
                            scope = vm.Scope;
                            depth = vm.Depth;
                            depthNum = vm.DepthNum;
                            selectedRelations = vm.SelectedRelations;
                        }
                    
                        // Cancel runs after either result, so closing the dialog any way ends the
                        // nested loop.
                        source.Cancel();
                        return;
                    });
                    
                });
                // Blocks here while still processing UI messages, which makes the dialog behave as
                // a synchronous call for the code that follows.
                Dispatcher.UIThread.MainLoop(source.Token);
            }

            // A null list means the dialog was not confirmed; a confirmed dialog passes on
            // whatever vm.SelectedRelations holds.
            if (selectedRelations != null)
            {
                CreateRelateElement(element, dataItem, relationType, scope, depth, depthNum, selectedRelations);
            }
           
        }
        catch (Exception e)
        {
            // Failures are only written to the console; the caller gets no sign that anything went
            // wrong.
            Console.WriteLine(e);
        }
    }

    /// <summary>
    /// Builds the distinct schema IDs of the data items that are sources of relations targeting
    /// each line. A null or empty list returns an empty result.
    /// </summary>
    private List<string> GetLineSchema(List<ILine> lines)
    {
        List<string> existSchemaIds = new List<string>();
        //将已以线的形式连接的元素的SchemaId添加进去
        if (lines?.Count > 0)
        {
            foreach (var line in lines)
            {
                try
                {
                    // The line's ID is used as a relation target to reach the data relation that
                    // the line represents.
                    if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork,line.ID, out var dataRelations))
                    {
                        foreach (var relation in dataRelations!)
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relation.SourceId, out var sourceData))
                            {
                                // Contains keeps each schema ID once, even when several lines
                                // share the same relation kind.
                                if (!existSchemaIds.Contains(sourceData!.SchemaId))
                                {
                                    existSchemaIds.Add(sourceData.SchemaId);
                                }
                            }
                        }
                       
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // Exceptions are caught per line, so one failing line does not stop the others from being
        // read.
        return existSchemaIds;
    }

    /// <summary>
    /// Runs the expansion chosen in the dialog under a progress indicator. An empty or null
    /// relation list does nothing beyond closing the progress indicator.
    /// </summary>
    private void CreateRelateElement(IElement element, DataItem dataItem, ExpandRelation expand, FindScope scope, FindDepth depth, int depthNum, List<string> selectedRelations)
    {
        try
        {
            if (selectedRelations?.Count > 0)
            {
                ProgressService.Instance().Show("正在组织显示的元素，请稍等...");
                // Set only while the expansion runs and cleared afterward.
                isCreatingByCommand = true;

                switch (expand)
                {
                    case ExpandRelation.Incoming:
                        CreateIncomingRelateElements(element, scope, depth, depthNum, selectedRelations);
                        break;
                    case ExpandRelation.Outgoing:
                        CreateOutgoingRelateElements(element, scope, depth, depthNum, selectedRelations);
                        break;
                    // Both runs the incoming expansion first and then the outgoing one, each
                    // starting again from the original element.
                    case ExpandRelation.Both:
                        CreateIncomingRelateElements(element, scope, depth, depthNum, selectedRelations);
                        CreateOutgoingRelateElements(element, scope, depth, depthNum, selectedRelations);
                        break;
                }

                isCreatingByCommand = false;
            }
        }
        catch (Exception ex)
        {
            ProgressService.Instance().Close();
            Console.WriteLine("CreateRelateElement异常:" + ex.Message);
        }
        finally
        {
            // The finally block closes the progress indicator on every exit path.
            ProgressService.Instance().Close();
        }
    }
    
    /// <summary>
    /// Expands in rounds: the frontier starts as this element and its data item, and each round
    /// replaces it with the elements found or created in that round.
    /// </summary>
    private void CreateIncomingRelateElements(IElement element, FindScope scope, FindDepth depth, int depthNum, List<string> selectedRelations)
    {
        try
        {
            var specifyDataList = new Dictionary<IElement, DataItem>();
            // An element without a data item leaves the frontier empty, so neither loop runs.
            if (ExtendMethodService.TryGetDataItem(element, out var dataItem))
            {
                specifyDataList[element] = dataItem!;
            }
            switch (depth)
            {
                case FindDepth.Indefinite:
                {
                    // Indefinite depth keeps going until a round returns no elements.
                    while (specifyDataList?.Count > 0)
                    {
                        var temp = new Dictionary<IElement, DataItem>();
                        foreach (var data in specifyDataList)
                        {
                            var list = CreateIncomingRelateElement(data.Key, data.Value, selectedRelations,
                                scope);
                            if (list?.Count > 0)
                            {
                                foreach (var item in list)
                                {
                                    // An element reached more than once in this round keeps a
                                    // single entry.
                                    temp[item.Key] = item.Value;
                                }
                            }
                        }

                        // Only elements from the latest round are expanded next.
                        specifyDataList = temp;
                    }

                    break;
                }
                case FindDepth.Definite:
                {
                    var depthInt = 1;
                    while (specifyDataList?.Count > 0)
                    {
                        var temp = new Dictionary<IElement, DataItem>();
                        // Definite depth runs rounds 1 to depthNum. For depthNum 2, round 1
                        // expands the element, round 2 expands its neighbors, and depthInt 3 stops
                        // the loop; depthNum 0 runs no round at all.
                        if (depthInt > depthNum)
                        {
                            break;
                        }
                        foreach (var data in specifyDataList)
                        {
                            var list = CreateIncomingRelateElement(data.Key, data.Value, selectedRelations,
                                scope);
                            if (list?.Count > 0)
                            {
                                foreach (var item in list)
                                {
                                    // A key reached from more than one frontier element keeps a
                                    // single entry, with the last data item written.
                                    temp[item.Key] = item.Value;
                                }
                            }
                        }

                        specifyDataList = temp;
                        depthInt += 1;
                    }

                    break;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Follows the same round structure as the incoming expansion, but each round calls
    /// CreateOutgoingRelateElement.
    /// </summary>
    private void CreateOutgoingRelateElements(IElement element, FindScope scope, FindDepth depth, int depthNum, List<string> selectedRelations)
    {
        try
        {
            var specifyDataList = new Dictionary<IElement, DataItem>();
            if (ExtendMethodService.TryGetDataItem(element, out var dataItem))
            {
                specifyDataList[element] = dataItem!;
            }
            switch (depth)
            {
                case FindDepth.Indefinite:
                {
                    while (specifyDataList?.Count > 0)
                    {
                        var temp = new Dictionary<IElement, DataItem>();
                        foreach (var data in specifyDataList)
                        {
                            var list = CreateOutgoingRelateElement(data.Key, data.Value, selectedRelations,
                                scope);
                            if (list?.Count > 0)
                            {
                                foreach (var item in list)
                                {
                                    temp[item.Key] = item.Value;
                                }
                            }
                        }

                        specifyDataList = temp;
                    }

                    break;
                }
                case FindDepth.Definite:
                {
                    var depthInt = 1;
                    while (specifyDataList?.Count > 0)
                    {
                        var temp = new Dictionary<IElement, DataItem>();
                        // The depth check comes before the round, so depthNum limits how many
                        // rounds run.
                        if (depthInt > depthNum)
                        {
                            break;
                        }
                        foreach (var data in specifyDataList)
                        {
                            var list = CreateOutgoingRelateElement(data.Key, data.Value, selectedRelations,
                                scope);
                            if (list?.Count > 0)
                            {
                                foreach (var item in list)
                                {
                                    temp[item.Key] = item.Value;
                                }
                            }
                        }

                        specifyDataList = temp;
                        depthInt += 1;
                    }

                    break;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// 创建关系为引入的元素
    /// </summary>
    private Dictionary<IElement, DataItem> CreateIncomingRelateElement(IElement element, DataItem eleData, List<string> selectedRelations, FindScope scope)
    {
        // Returns each shape found or created, mapped to its data item; these make up the next
        // round's frontier.
        var createdEle = new Dictionary<IElement, DataItem>();
        try
        {
            // Gets the relation items whose target is this element's data.
            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork,eleData.Id, out var sourceData))
            {
                //筛选数据
                var temp = FilterDataItemByScope(eleData, scope, sourceData!, false);
                // Returns an empty map when the scope filter leaves nothing, which ends the
                // expansion along this branch.
                if (temp?.Count == 0)
                {
                    return createdEle;
                }

                //获取树型当前数据元素已经以图线连接的元素，注意：只是图元之间的连接
                var lines = element.GetLines();

                foreach (var data in temp!)
                {
                    // Only relation kinds the user selected in the dialog are followed.
                    if (selectedRelations.Contains(data.SchemaId))
                    {
                        //排重，即如果data与当前元素是通过响应的引出关系关联的，则不显示，即树型只显示引入元素，不显示引出元素。
                        if (!IsCreatedRelationDataMap(lines, data))
                        {
                            // The relation's source item is the element to bring onto the canvas.
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.SourceId, out var sourceData1))
                            {
                                //判断找到的关系元素是否已经在当前画布中以非线的形式存在了
                                var elements = CurrentCanvas.GetAllElement();
                                //给定层，还要根据schema筛选subelement
                                FindShapeMapByBusData(elements, sourceData1!, out var findElement);

                                // No shape was found for the source data, so one is created at a
                                // random point.
                                if (findElement == null)
                                {
                                    //根据data的类型创建
                                    var mapType = GetMapTypeBySchemaId(sourceData1!.SchemaId);
                                    // A schema with no map type creates no shape, and that
                                    // relation is skipped.
                                    if (!string.IsNullOrEmpty(mapType))
                                    {
                                        var p = GetRandomPoint();
                                        var shapeCaption = sourceData1.GetCaptionOfNode();
                                        var shapeCreateParam = new ShapeCreatingParam(Guid.NewGuid().ToString(), sourceData1.Value, shapeCaption!, mapType!, p);
                                        var shape = CurrentCanvas.CreateShapeElement(shapeCreateParam);
                                        if (shape != null && shape.Length > 0)
                                        {
                                            findElement = shape[0];
                                            //创建关系
                                            CreateRelationDataByBusDataAndElement(sourceData1, findElement);
                                        }
                                    }
                                }

                                if (findElement != null)
                                {
                                    // Existing and new shapes are both returned, so the next round
                                    // expands from them either way.
                                    createdEle[findElement] = sourceData1!;

                                    //创建关系元素对当前元素的连接图线，无论存在还是创建，都需要处理
                                    var type2 =
                                        GetMapTypeBySchemaId(data.SchemaId);
                                    // The line runs from the source shape to the current element,
                                    // matching the incoming direction of the relation.
                                    var lineCreateParam = new LineCreatingParam(Guid.NewGuid().ToString(), "", "",
                                        type2!, findElement.ID, element.ID);
                                    var lineCreated = CurrentCanvas.CreateLineElement(lineCreateParam);
                                    if (lineCreated != null && lineCreated.Length > 0)
                                    {
                                        // The line is styled first and then linked to the relation
                                        // data it represents.
                                        SetLineProperty(lineCreated[0]);
                                        CreateRelationDataByBusDataAndElement(data, lineCreated[0]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // An exception is logged, and whatever was collected before it is still returned.
            Console.WriteLine("CreateIncomingRelateElement异常:" + e.Message);
        }

        return createdEle;
    }
    #endregion
}
