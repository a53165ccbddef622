/*
 * Finishes a pending creation on the diagram canvas when the user clicks, choosing what to build
 * from the type ID in CurrentCanvas.CreatingParam. For "998" it opens a modal dialog on the
 * hovered connector, then creates an information-flow data item from the user's choices, sets what
 * it conveys and links it to the connector. For "10623" it creates a constraint beside the hovered
 * element's data and redraws that element with all of its constraints. For the six message type
 * IDs it adds a message map element to a hovered connector. Each branch that does work runs inside
 * one WholeCommandService transaction set, and it clears CreatingParam on success so the canvas
 * leaves creation mode.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Element.Communication;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using System.Collections.Generic;
using Ursa.Controls;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        private async void btn_CreateInformationFlow_ClickedAsync(DataList dataList, string addStereotypes)
        {
            // Nothing happens unless the creating info is valid and CreatingParam matches a
            // branch; a null CreatingParam makes every ?. comparison false, so the click is
            // ignored.
            if (CurrentCreatingInfo.IsValid())
            {
                // 如果是连线创建
                if (CurrentCanvas.CreatingParam?.TypeID == "998")
                {
                    // The target is whatever element is under the mouse; if nothing is there, the
                    // click does nothing and creation mode stays active.
                    IElement? _toTargetElem = CurrentCanvas.GetElementByMouseMove();
                    if (_toTargetElem != null)
                    {
                        DataItem? connectorDataItem;
                        // 判断元素数据类型是否为 连接器 类型及其派生类型
                        if (_toTargetElem.TryGetDataItem(out connectorDataItem) &&
                            (connectorDataItem.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId()) ||
                             connectorDataItem.SchemaId.IsGeneralizationFrom("Association".ToSchemaId()) ||
                             connectorDataItem.SchemaId.IsGeneralizationFrom("ActivityEdge".ToSchemaId()) ||
                             connectorDataItem.SchemaId.IsGeneralizationFrom("Message".ToSchemaId()) ||
                             connectorDataItem.SchemaId.IsGeneralizationFrom("Dependency".ToSchemaId()) ||
                             connectorDataItem.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId())))
                        {

                            // Connectors carrying these type IDs are refused, so no dialog opens
                            // and no flow is created. Returning here happens before any
                            // transaction begins, so none is left open.
                            if (_toTargetElem.TypeID == "10613" || _toTargetElem.TypeID == "10614" || _toTargetElem.TypeID == "10679" || _toTargetElem.TypeID == "10680" ||
                                _toTargetElem.TypeID == "10681" || _toTargetElem.TypeID == "10682" ||
                                _toTargetElem.TypeID == "10683" || _toTargetElem.TypeID == "10684")
                            {
                                return;
                            }

                            // The dialog edits against the connector's data item; its source,
                            // target, direction and conveyed information are read back only when
                            // the result is OK.
                            ItemFlowEditViewModel vm = new ItemFlowEditViewModel();
                            vm.AttachedData = connectorDataItem;
                            var view = new ItemFlowEditView(vm);
                            view.Topmost = true;
                            // The dialog is owned by the main window under a classic desktop
                            // lifetime and is awaited, so the rest of the handler runs after it
                            // closes.
                            var result = await view.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime
                                    as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                            if (result == DialogResult.OK)
                            {
                                string StartID = vm.SourceId;
                                string EndID = vm.TargetId;
                                //创建新的信息流需求之前，必须先确认流的方向，再传值
                                if (vm.FlowDirection == "目标到源")
                                {
                                    StartID = vm.TargetId;
                                    EndID = vm.SourceId;
                                }
                                else
                                {
                                    StartID = vm.SourceId;
                                    EndID = vm.TargetId;
                                }

                                // 开启命令化事物操作
                                WholeCommandService.Instance().BeginTransactionCommandSet("线上创建信息流");
                                // 创建信息流数据
                                DataItem? createDataItem = DataCreationService.GetService<IRelationalDataCreation>(CurrentCreatingInfo.Customization.Id).CreateNewByToolbutton(
                                    connectorDataItem.Id,
                                    StartID, 
                                    EndID, 
                                    CurrentCreatingInfo.ToolBarButton, 
                                    CurrentCreatingInfo.AdditionalStereotypes
                                );
                                // 信息流创建成功后
                                if (createDataItem != null)
                                {
                                    // The conveyed information chosen in the dialog is stored on
                                    // the new flow before it is linked and modified.
                                    createDataItem.TrySetDataPropertyValue("conveyed", vm.ConveyedInformation);
                                    // 指定连接器的永久关系
                                    var relation = new DataRelation()
                                    {
                                        SourceId = connectorDataItem.Id,
                                        TargetId = createDataItem.Id,
                                        RelationType = "internalRef"
                                    };
                                    // The internalRef relation from connector to flow is stored
                                    // only when the connector has a package owner; otherwise the
                                    // flow exists without that link.
                                    if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(connectorDataItem.Id, out var package))
                                    {
                                        SingleApp.Instance().CurrentWork.AddNew(package.Id, relation);
                                    }
                                    // This runs after the property and relation are set. If
                                    // creation returned null, CreatingParam is not cleared, so the
                                    // canvas keeps waiting, but the transaction set is still ended
                                    // below.
                                    createDataItem.ModifyElementItem();
                                    // 结束等待元素
                                    CurrentCanvas.CreatingParam = null;
                                }
                                // 提交命令化事物操作
                                WholeCommandService.Instance().EndTransactionCommandSet("");
                            }
                        }
                    }
                }
                // 如果是线上约束创建
                else if (CurrentCanvas.CreatingParam?.TypeID == "10623")
                {
                    IElement? _toTargetElem = CurrentCanvas.GetElementByMouseMove();
                    if (_toTargetElem != null)
                    {
                        // By default the constraint goes on the hovered element itself.
                        IElement? holderElem = _toTargetElem;
                        // 当是动作执行这用的图元时
                        if (_toTargetElem.TypeID == "2400")
                        {
                            // 如果附属于某个对象
                            if (_toTargetElem is IShape attachHolderElement && attachHolderElement.AttachElem != null)
                            {
                                // A hovered "2400" shape that is attached to another element hands
                                // the constraint to that element instead, so holderElem is the
                                // attached element from here on.
                                holderElem = attachHolderElement.AttachElem;
                            }
                        }

                        DataItem? connectorDataItem;
                        ElementItem? elementItem;
                        // Both the data item and the element item must resolve, or no transaction
                        // is opened and nothing is created. The name connectorDataItem here holds
                        // the holder's data, whatever its kind.
                        if (holderElem.TryGetDataItem(out connectorDataItem) && holderElem.TryGetElementItem(out elementItem))
                        {
                            // 开启命令化事物操作
                            WholeCommandService.Instance().BeginTransactionCommandSet("创建约束");
                            // 创建约束数据
                            DataItem? createDataItem = DataCreationService.GetService<INonRelationalDataCreation>(CurrentCreatingInfo.Customization.Id).CreateNewByToolbutton(
                                connectorDataItem.OwnerId, CurrentCreatingInfo.ToolBarButton, CurrentCreatingInfo.AdditionalStereotypes);
                            // 约束创建成功后
                            if (createDataItem != null)
                            {
                                // The service is given the holder element as well as the new item,
                                // after creation and before the redraw.
                                DataCreationService.GetService<INonRelationalDataCreation>(CurrentCreatingInfo.Customization.Id).SpecialProcessingAfterToolbuttonCreation(createDataItem, holderElem);
                                //这里只刷新包含约束数据的图元
                                List<DataItem> list = new List<DataItem>();
                                string? Ids = null;
                                string? Names = null;
                                // The holder reports its existing constraints as a ';'-separated
                                // ID string, with their names alongside.
                                holderElem.GetConstraintInfo(out Ids, out Names);
                                if (!string.IsNullOrEmpty(Ids))
                                {
                                    var constraintIds = Ids.ToListBySplit(';');
                                    DataItem? _dataItem;
                                    foreach (var item in constraintIds)
                                    {
                                        // IDs that no longer resolve in the current work are
                                        // skipped. For example, "a;b" where b is missing gives a
                                        // list of a plus the new item.
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(item, out _dataItem))
                                        {
                                            list.Add(_dataItem);
                                        }
                                    }
                                }
                                // The new constraint is appended last, so the holder is refreshed
                                // with the full set of its existing and new constraints in one Add
                                // call.
                                list.Add(createDataItem);
                                holderElem.RefreshConstraint(OperType.Add, list.ToArray());
                                // 结束等待约束
                                CurrentCanvas.CreatingParam = null;
                            }
                            // 提交命令化事物操作
                            WholeCommandService.Instance().EndTransactionCommandSet("");
                        }
                    }
                }
                //如果是创建消息操作
                else if (CurrentCanvas.CreatingParam?.TypeID == "10679" || CurrentCanvas.CreatingParam?.TypeID == "10680" || CurrentCanvas.CreatingParam?.TypeID == "10681" || CurrentCanvas.CreatingParam?.TypeID == "10682" ||
                    CurrentCanvas.CreatingParam?.TypeID == "10683" || CurrentCanvas.CreatingParam?.TypeID == "10684")
                {
                    // Unlike the "998" branch, only Connector and its derived schemas qualify
                    // here, and a missing element or data item silently ends the click.
                    IElement? _toTargetElem = CurrentCanvas.GetElementByMouseMove();
                    DataItem? connectorDataItem;
                    // 判断元素数据类型是否为 连接器 类型及其派生类型
                    if (_toTargetElem != null &&
                        _toTargetElem.TryGetDataItem(out connectorDataItem) &&
                        connectorDataItem.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId()))
                    {
                        // 开启命令化事物操作
                        WholeCommandService.Instance().BeginTransactionCommandSet("创建数据");
                        // The message type normally matches the pending creation type; it is
                        // changed only for self-messages below.
                        string? dataCreationId = CurrentCanvas.CreatingParam?.TypeID;
                        // For a self-message connector, the two type IDs named below are refused
                        // and replaced rather than cancelled.
                        if (_toTargetElem is CommunicationSelfMsg)
                        {
                            string elseCreationName = string.Empty;
                            if (CurrentCanvas.CreatingParam?.TypeID == "10683")
                            {
                                elseCreationName = "创建";
                            }
                            else if (CurrentCanvas.CreatingParam?.TypeID == "10684")
                            {
                                elseCreationName = "删除";
                            }

                            if (!string.IsNullOrEmpty(elseCreationName))
                            {
                                // The type falls back to "10679" before the warning is awaited, so
                                // after the box closes a "10679" message is still added. For
                                // example, pending "10684" on a self-message creates "10679". The
                                // transaction set stays open while the box is shown.
                                dataCreationId = "10679";
                                await SysMessageBox.Show("不允许带有" + elseCreationName + "操作的递归消息！");
                            }
                        }
                        // The new map element is described only by its TypeID; the three string
                        // fields are left empty.
                        _toTargetElem.RefreshMapElement(MapRefreshFirstType.Add, MapRefreshSecondType.Base,
                            new global::MelveRel.DiagramMap.Core.Common.PropertyItem("", "", "")
                            {
                                TypeID = dataCreationId
                            });
                        // 结束等待元素
                        CurrentCanvas.CreatingParam = null;
                        // 结束命令化事物操作
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    }
                }
            }

        }
    }
}
