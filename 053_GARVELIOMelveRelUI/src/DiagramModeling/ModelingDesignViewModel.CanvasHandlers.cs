/*
 * Keeps the data model, product tree and undo history in step with what the user does on the
 * diagram canvas. Sequence elements get their "covered" property rebuilt from the lifelines they
 * touch. Moving a line end rewrites ownership, source and target ids and the symbols of related
 * lines. Operation start and end notifications open and close a named transaction in
 * WholeCommandService, so Canvas_OperStartNotfiy must come before Canvas_OperEndNotfiy. Sidebar
 * creation builds a shape and a connecting line as one undo step. The handlers share
 * CurrentCanvas, currentSidebarItem, creatDescription and InsertMapType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.UI.Models;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    /// <summary>
    /// 同步
    /// </summary>
    private void Canvas_ModifySeqElement(IElement[] elements)
    {
        // A null or empty batch is a no-op; null entries inside the batch are skipped one by one
        // below.
        if (elements == null || elements.Length == 0)
        {
            return;
        }

        foreach (var item in elements)
        {
            if (item == null)
            {
                continue;
            }
            // These three type ids are handled as one group, and only while
            // EnableExecutionSpecification is on; with it off they are skipped entirely, including
            // occurrence creation.
            if (item.TypeID == "2415" || item.TypeID == "2434" || item.TypeID == "2435")
            {
                if (!EnableExecutionSpecification)
                {
                    continue;
                }
                if (item.TryGetDataItem(out var data))
                {
                    // Among these types only Activation instances are processed; any other element
                    // with these ids is left untouched even when it has data.
                    if (item is Activation activation)
                    {
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var pro))
                        {
                            var pro123 = pro.GetDataPropertyBy(data, "covered");
                            // Only an existing but empty "covered" is filled, so a value the user
                            // already set is never overwritten; e.g. an empty covered on an
                            // activation whose lifeline data id is "L1" becomes "L1".
                            if (pro123 is not null && string.IsNullOrEmpty(pro123.Value))
                            {
                                var lifeline = activation.Lifeline;
                                if (lifeline is not null)
                                {
                                    if (lifeline.TryGetDataItem(out var item1))
                                    {
                                        data.TrySetDataPropertyValue("covered", item1.Id);
                                    }
                                }
                            }
                        }
                        // Runs for every Activation with data, even when the property service is
                        // unavailable or "covered" was already set.
                        CreateOccurrenceSpecification(data, item);
                    }
                }
            }
            else if (item is Fragment fragment)
            {
                if (item.TryGetDataItem(out var data))
                {
                    if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var pro))
                    {
                        var pro123 = pro.GetDataPropertyBy(data, "covered");
                        // For fragments the whole "covered" value is replaced each time, but only
                        // when the property exists on the data.
                        if (pro123 is not null)
                        {
                            var lifelines = fragment.Lifelines;
                            if (lifelines is null || lifelines.Count == 0)
                            {
                                // A fragment with no lifelines gets an empty "covered"; the
                                // property panel is not refreshed on this path.
                                data.TrySetDataPropertyValue("covered", "");
                            }
                            else
                            {
                                // Lifelines without a data item are silently left out; e.g.
                                // lifelines with data ids A and B plus one without data give
                                // "A;B".
                                var list = new List<string>();
                                foreach (var lifeline in lifelines)
                                {
                                    if (lifeline.TryGetDataItem(out var item1))
                                    {
                                        list.Add(item1.Id);
                                    }
                                }
                                data.TrySetDataPropertyValue("covered", string.Join(';', list));
                                // PropertyOperate may be null, in which case the panel is simply
                                // not refreshed.
                                GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(data);
                            }
                        }
                    }
                }
            }
        }
    }

    private async void Canvas_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        try
        {
            // The tooltip is closed after a short delay, in a continuation on the UI thread (the
            // pressed canvas's context); exceptions thrown inside it are not caught by this try block.
            Task.Delay(10).ContinueWith(t =>
            {
                // CurrentCanvas is read when the continuation runs, not at the moment of the
                // press; the tip control is taken off the parent canvas before the open flag and
                // ToolTipVisible are cleared.
                if (ToolTip.GetIsOpen(CurrentCanvas))
                {
                    (CurrentCanvas?.Parent as Avalonia.Controls.Canvas)?.Children.Remove(ToolTip.GetTip(CurrentCanvas) as Control);
                    ToolTip.SetIsOpen(CurrentCanvas, false);
                    CurrentCanvas.ToolTipVisible = false;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        catch (Exception exception)
        {
        }
    }




    /// <summary>
    /// Works in two phases: a phase only for lines of type id "10629" that moves ownership between
    /// the two ends, then a general phase for any line that updates its source or target and the
    /// related lines.
    /// </summary>
    private void Canvas_LineEndPointChanged(IEndPoint endPoint, IElement oldElement)
    {


        if (endPoint.Line.TypeID == "10629")
        {
            IElement sourceEle = null;
            IElement targetEle = null;
            // IsInput means the moved end sits on the source side, so the attached element is the
            // source and the other end supplies the target.
            if (endPoint.IsInput)
            {
                sourceEle = endPoint.AttachElem;
                targetEle = endPoint.Line.GetTargetElement();
            }
            else
            {
                sourceEle = endPoint.Line.GetSourceElement();
                targetEle = endPoint.AttachElem;
            }
            // If either end is unattached the handler returns here, so the general phase below is
            // skipped as well.
            if (sourceEle == null || targetEle == null)
            {
                return;
            }
            if (sourceEle.TryGetDataItem(out var leftData) && targetEle.TryGetDataItem(out var rightData))
            {
                // The source's data becomes owned by the target's data, and its tree node is moved
                // to match.
                SingleApp.Instance().CurrentWork.SetDataItemOwnership(leftData.Id, rightData.Id);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(leftData);
                // Items whose schema derives from AbstractRequirement get a fresh "id" numbered
                // under the new owner, and their tree node is updated to show it.
                if (CustomizationExtend.IsGeneralizationFrom(leftData.SchemaId,
                        CustomizationExtend.ToSchemaId("AbstractRequirement")))
                {
                    SetDataProperty(leftData, "id",
                        ElementNumberingService.Instance().GetUniqueNumber(rightData.Id));
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(leftData);
                }

                // Any other line of the same type id that starts at this source is removed, so a
                // source keeps only the line just attached.
                var lines = sourceEle.GetLines();
                foreach (var item in lines)
                {
                    if (item.ID == endPoint.Line.ID)
                    {
                        continue;
                    }
                    if (item.TypeID == "10629")
                    {
                        // Reference comparison with the source element: lines that merely end at
                        // it are kept.
                        if (item.GetSourceElement() == sourceEle)
                        {
                            CurrentCanvas.RemoveElement(item);
                        }
                    }
                }
            }
        }

        // Both the line and the attached element must carry data items; otherwise nothing further
        // is updated.
        if (!endPoint.Line.TryGetDataItem(out var data))
        {
            return;
        }
        if (!endPoint.AttachElem.TryGetDataItem(out var data1))
        {
            return;
        }
        // Lines whose schema derives from Message stop here, so this handler leaves their ids,
        // ownership and tree node unchanged.
        if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("Message")))
        {
            return;
        }
        //重新渲染线条
        if (DataAccessService.GetProxy().GetService<IElementAccess>(out var result))
        {
            // Each item returned for the line's data id is turned back into a canvas element; only
            // lines are refreshed, and non-transformable items are skipped.
            var elements = result.GetMainElementItems(data.Id);
            foreach (var item in elements)
            {
                var ele = ExtendMethodService.Transform(item);
                if (ele is null)
                {
                    continue;
                }
                if (ele is ILine line)
                {
                    if (item.Id == endPoint.Line.ID)//自己本身不需要渲染
                    {
                        continue;
                    }
                    // The refreshed end follows the moved end: the source symbol for an input end,
                    // the target symbol otherwise, both pointing at the newly attached element's
                    // id.
                    if (endPoint.IsInput)
                    {
                        line.RefreshMapElement(MapRefreshFirstType.SourceSymbol, MapRefreshSecondType.None, new PropertyItem(null, null, endPoint.AttachElem.ID));
                    }
                    else
                    {
                        line.RefreshMapElement(MapRefreshFirstType.TargetSymbol, MapRefreshSecondType.None, new PropertyItem(null, null, endPoint.AttachElem.ID));
                    }
                }
            }
        }

        //互变线
        if (!endPoint.IsInput)
        {
            // A changed target end only rewrites TargetId; ownership stays as it was.
            data.TargetId = data1.Id;
        }
        else
        {
            // A changed source end also moves the line's data under the owner reported by
            // GetMountedOwnerId and relocates its tree node.
            data.SourceId = data1.Id;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var result1))
            {
                string mountedOwnerId = result1.GetMountedOwnerId(data);
                SingleApp.Instance().CurrentWork.SetDataItemOwnership(data.Id, mountedOwnerId);
            }
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(data);
        }
        // Runs after the ids are rewritten, and the tree node is modified last so it reflects
        // every change above.
        SpecialProcessByLineEndPointChanged(data, endPoint.Line, endPoint.IsInput);
        ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
    }

    /// <summary>
    /// Blocks the caller until the user answers, by running a nested UI message loop; when called
    /// off the UI thread no question is asked and the last stored InsertMapType is returned.
    /// </summary>
    private InsertType Canvas_GetShapeInsertType(InsertInfo arg)
    {
        // Disposed only when the method returns, after the nested loop has ended.
        using var cts = new CancellationTokenSource();
        if (Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() =>
            {
                SysMessageBox.Show("请选择要插入图元的位置？", "询问", SysMessageBoxButtons.AtChildNode, SysMessageBoxIcon.Question)
                    .ContinueWith(t =>
                    {
                        // Any answer other than above or below, including the child choice and any
                        // other result, maps to InsertType.Child.
                        InsertMapType = t.Result switch
                        {
                            SysDialogResult.AboveChildNode => InsertType.Up,
                            SysDialogResult.BelowChildNode => InsertType.Down,
                            SysDialogResult.AtChildNode => InsertType.Child,
                            _ => InsertType.Child,
                        };
                        // Cancelling the token lets MainLoop below return, which releases the
                        // blocked caller.
                        cts.Cancel();
                    });
            });
            // Pumps UI messages until the token is cancelled, so the message box stays responsive
            // while this method waits.
            Dispatcher.UIThread.MainLoop(cts.Token);
        }
        return InsertMapType;
    }

    private void Canvas_StoreInsertInfoToBusiness(InsertInfo obj)
    {
        CurrentCanvas.InsertShape(obj);
    }

    /// <summary>
    /// Elements are freshly built from the map set's stored models; an unknown map set id yields an
    /// empty array.
    /// </summary>
    private IElement[] Canvas_GetAllElements(string arg)
    {
        var eles = new List<IElement>();
        if (SingleApp.Instance().CurrentWork.TryGetMapSet(arg, out var mapSet))
        {
            foreach (var item in mapSet.ElementModels.Values)
            {
                try
                {
                    var ele = CustomizationCache.CreateElement(item.ElementType, item.ElementInfo);
                    if (ele != null)
                    {
                        eles.Add(ele);
                    }
                }
                catch (Exception e)
                {
                    // A model that throws or produces null is dropped, so one bad model does not
                    // stop the rest from loading.
                    continue;
                }
            }
        }
        return eles.ToArray();
    }

    private void Canvas_CommandTrigger(ICommand obj)
    {
        // While IsDoing is true, canvas commands are not recorded into MapCommands.
        if (!WholeCommandService.Instance().IsDoing)
        {
            WholeCommandService.Instance().MapCommands.Add(obj);
        }
    }

    private void Canvas_OperStartNotfiy()
    {
        // Captures the label later used for the transaction name; if neither source is set, the
        // label from the previous operation is kept.
        if (CurrentCreatingInfo.Customization != null)
        {
            creatDescription = CurrentCreatingInfo.Customization.Caption;
        }
        else if (CurrentCreatingInfo.ToolBarButton != null)
        {
            creatDescription = CurrentCreatingInfo.ToolBarButton.Name;
        }
        WholeCommandService.Instance().CommandResetting();
        // The transaction opens unnamed; Canvas_OperEndNotfiy supplies the name when it closes it.
        WholeCommandService.Instance().BeginTransactionCommandSet("");
    }

    private void Canvas_OperEndNotfiy(TriggerBusinessOperType operType)
    {
        // For 新建图元 the name uses creatDescription, e.g. a caption "Block" gives "创建Block", with
        // "图元" used when it is empty; unlisted types fall back to "修改图元".
        string behaviorName = operType switch
        {
            TriggerBusinessOperType.新建图元 =>
                $"创建{(string.IsNullOrEmpty(creatDescription) ? "图元" : creatDescription)}",
            TriggerBusinessOperType.插入图元 => "插入图元",
            TriggerBusinessOperType.删除图元 => "删除图元",
            TriggerBusinessOperType.改变线头 => "线端改变",
            TriggerBusinessOperType.图元移动 => "图元移动",
            TriggerBusinessOperType.名称修改 => "名称修改",
            TriggerBusinessOperType.文本修改 => "文本修改",
            TriggerBusinessOperType.移动复制 => "图元复制",
            _ => "修改图元"
        };
        WholeCommandService.Instance().EndTransactionCommandSet(behaviorName);
    }

    /// <summary>
    /// Finds the sidebar path for the clicked source element; a left click creates the first target
    /// at once, any other click offers all targets in a context menu.
    /// </summary>
    private void Canvas_TempLineTargetClicked(IElement srcEle, ILine line, Point clickPoint, bool isLeft)
    {
        Point[] ps = line.TempPsWhenCreating; //临时线的point点
        try
        {
            SidebarPathTarget pathTarget = null;

            // For data-backed elements the template is matched on the first CustomizationTarget of
            // the element's customization item and the path on the current sidebar button's id.
            if (srcEle.TryGetDataItem(out var data))
            {
                if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, data.SchemaId, out var item))
                {
                    var tempItem = DiagramObject.SidebarConfiguration.SidebarTemplates.Find(o => o.MapType == item.CustomizationTarget[0]);
                    if (tempItem != null)
                    {
                        if (currentSidebarItem?.Tag is ToolBarButton btn)
                        {
                            pathTarget = tempItem.SidebarPathTargets.Find(o => o.PathType == btn.Id);
                        }
                    }
                }
            }
            else
            {
                // Without data, the element's TypeID is matched to a button in the first toolbar
                // group, and that button's id selects the template; with no match btnId stays
                // empty.
                var mapType = srcEle.TypeID;  //通过当前图元的类型查找
                string btnId = string.Empty;
                if (ToolBarGroups?.Count > 0)
                {
                    var toolBarGroup = ToolBarGroups.First();
                    var btnExt = toolBarGroup.ToolBarButtonExts.Find(o => o.Btn.MapType == mapType);
                    if (btnExt != null) btnId = btnExt.Btn.Id;
                }

                if (!string.IsNullOrEmpty(mapType))
                {
                    var tempItem = DiagramObject.SidebarConfiguration.SidebarTemplates.Find(o => o.MapType == btnId);
                    if (tempItem != null)
                    {
                        if (currentSidebarItem?.Tag is ToolBarButton btn)
                        {
                            pathTarget = tempItem.SidebarPathTargets.Find(o => o.PathType == btn.Id);
                        }
                    }
                }
            }

            if (pathTarget != null)
            {

                if (isLeft)
                {
                    // Separator entries are skipped; if no button is found for the id, nothing is
                    // created.
                    var id = pathTarget.Targets.FirstOrDefault(o => o != "separator");
                    var button = GetDiagramButtonById(id);
                    if (button != null)
                    {
                        CreateSidebarElement(srcEle, line, clickPoint, button, ps, currentSidebarItem);
                    }
                }
                else
                {
                    var menu = new ContextMenu();
                    // The menu is answered after the finally below has cleared the sidebar item.
                    var sidebarItem = currentSidebarItem;
                    if (pathTarget.Targets.Count > 0)
                    {
                        foreach (var item in pathTarget.Targets)
                        {
                            if (item == "separator")
                            {
                                continue;
                            }
                            var button = GetDiagramButtonById(item);
                            if (button != null)
                            {
                                var menuItem = new MenuItem()
                                {
                                    Header = button.Name,
                                    Icon = new Image { Source = ProductImageService.Instance().GetImageByUrl(button.Icon) },
                                    Tag = button,
                                };
                                menuItem.Click += (sender, e) =>
                                {
                                    if (sender is MenuItem item && item.Tag is ToolBarButton btn)
                                    {
                                        CreateSidebarElement(srcEle, line, clickPoint, btn, ps, sidebarItem);
                                    }

                                };
                                menu.Items.Add(menuItem);
                            }
                        }
                    }
                    // The menu is opened even when no items were added to it.
                    menu.Open(CurrentCanvas);
                }
            }
        }
        catch (Exception efe)
        {
            // The sidebar item is cleared on both the error and normal paths; the error is only
            // written to the console.
            currentSidebarItem = null;
            Console.WriteLine("Canvas_TempLineTargetClicked异常:" + efe.Message);
        }
        finally
        {
            currentSidebarItem = null;
        }
    }

    /// <summary>
    /// A global transaction and a canvas command set wrap both the shape and the line, so the pair
    /// undoes as one step; only the first created element is used.
    /// </summary>
    private void CreateSidebarElement(IElement srcEle, ILine line, Point clickPoint, ToolBarButton button, Point[] ps, SidebarItem sidebarItem)
    {
        //创建
        WholeCommandService.Instance().BeginTransactionCommandSet("边栏创建");
        CurrentCanvas.BeginCommandSet();
        var param = new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", button.MapType, clickPoint);
        var elements = CurrentCanvas.CreateShapeElement(param);
        if (elements is { Length: > 0 })
        {
            var ele = elements[0];
            //判断是否勾选反向创建
            if (sidebarItem?.Tag is ToolBarButton btn && btn.Opposite)
            {
                // The reverse-creation flag on the sidebar button switches the canvas to exchanged
                // ends before the line's StartEndExChange is read below.
                CurrentCanvas.SetLineStartEndExchange(true);
            }

            string srcEleId = srcEle.ID;
            string eleId = ele.ID;
            Point ispt;
            Point ipt;
            // With exchanged ends the new element becomes the source and the crossing is taken
            // from the first two temporary points; otherwise from the last two. ps must hold at
            // least two points.
            if (line.StartEndExChange)
            {
                srcEleId = ele.ID;
                eleId = srcEle.ID;
                ispt = ps[0];
                ipt = ps[1];
            }
            else
            {
                ispt = ps[^1];
                ipt = ps[^2];
            }
            var inter = GeoToolkit.GetCrossPoint(ele.GetScenePos(), ispt, ipt); //交点

            List<Point> listPath = new List<Point>();


            // Only interior temporary points become the path; e.g. ps = P0..P3 gives path P1, P2,
            // start P0 and an end at the crossing near P3 and P2.
            for (int i = 1; i < ps.Length - 1; i++)
            {
                listPath.Add(ps[i]);
            }
            //新建线
            Point sp;
            Point ep;
            if (line.StartEndExChange)
            {
                sp = inter;
                ep = ps[^1];
            }
            else
            {
                sp = ps[0];
                ep = inter;
            }
            var param1 = new LineCreatingParam(Guid.NewGuid().ToString(), "", "", line.TypeID, srcEleId, eleId, listPath.ToArray())
            {
                StartPoint = sp,
                EndPoint = ep
            };
            CurrentCanvas.CreateLineElement(param1);
        }
        // Runs even when no shape was created, so the begin and end calls stay paired.
        CurrentCanvas.EndCommandSet();
        WholeCommandService.Instance().EndTransactionCommandSet("");
    }
    private void SetEndPontParam(Point temPt, IElement ele, IEndPoint ep)
    {

        //设置端点
        var n1 = ele.GetBorderNo(temPt); ;
        // The end point is stored as the nearest border number plus a distance measured against
        // that border, written to the line in a single UpdateValue call.
        var d = ele.GetPointDistance(n1, temPt);
        CurrentCanvas.UpdateValue(ep.Line, ["BorderNo", "Distance"], [n1, d], false);
    }

    private void Canvas_OverviewImageTypeChanged(string dgmId, ImageSummary ele, bool isOverview)
    {
        if (SingleApp.Instance().CurrentWork.TryGetMapSet(dgmId, out var item))
        {
            // An overview image carries the diagram header info, while a plain image carries the
            // map set value; an unknown diagram id changes nothing.
            if (isOverview)
            {
                ele.RefreshMapElement(MapRefreshFirstType.OverviewImage, MapRefreshSecondType.None, new PropertyItem(item.Id, item.Value, GetDiagramHeaderInfo(item)));
            }
            else
            {
                ele.RefreshMapElement(MapRefreshFirstType.Image, MapRefreshSecondType.None, new PropertyItem(item.Id, item.Value, item.Value));
            }
        }
    }

    private Avalonia.Media.IImage Canvas_GetTableOrMatrix(string arg)
    {
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(arg, out var data))
        {
            if (ProductImageService.Instance().TryGetImageOfTableMatrix(data, out var img))
            {
                return img;
            }
        }
        // Null when the data item is missing or no table or matrix image exists for it.
        return null;
    }

    private bool Canvas_OnGeRepresentType(string diagramId)
    {
        bool is2d = false;
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(diagramId, out var item))
        {
            // True only when the item exists and its data type is 二维图; an unknown id gives false.
            is2d = item.GetDataType() == EnumDataType.二维图;
        }
        return is2d;
    }

    private void Canvas_ConvertElementComplete(IElement obj)
    {
        if (obj.TryGetDataItem(out var data))
        {
            // Elements without a data item keep their current icon.
            obj.IconID = data.SchemaId;
        }
    }
}
