/*
 * Handles callbacks from the diagram canvas. It maps a line's data relation back to the canvas
 * elements at the line's ends, and builds context menus that create compartment children or show
 * and hide compartments. It also opens a linked diagram on double click and turns model-tree nodes
 * dropped on the canvas into lines, shapes, attachments or item flows on an existing line. All
 * lookups go through SingleApp.Instance().CurrentWork and the class's CurrentCanvas. Most edits
 * sit between a WholeCommandService BeginTransactionCommandSet/EndTransactionCommandSet pair or a
 * canvas BeginCommandSet/EndCommandSet pair, so each user action is recorded as one command set.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.Models;
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : global::MelveRel.AppFrame.UI.ViewModels.BaseChildViewModel, IDiagramOperate
{
    #region Canvas Event Methods
    /// <summary>
    /// 获取所有线段连接信息
    /// </summary>
    /// <returns>连接端在模型图中对应元素的ID数组</returns>
    private string[] Canvas_GetLineConnInfo(string lineID, bool both, bool isSrc)
    {
        // An empty array is the result for every failure case: empty line ID, no relation,
        // unresolved source item or an empty canvas.
        string[] resArr = [];
        if (string.IsNullOrEmpty(lineID))
        {
            return resArr;
        }
        //先从数据对象中找
        if (!DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, lineID, out List<DataRelation> connections))
        {
            return resArr;
        }
        // Only the first relation that targets the line is used. Its SourceId names the data item
        // behind the line, and that item's own SourceId and TargetId are the two ends looked up
        // below.
        DataRelation connection = connections[0];
        //再根据source、target找到对应的数据对象
        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, connection.SourceId, out DataItem dataSrcItem))
        {
            return resArr;
        }
        // Reaching this point does not guarantee a full result. Ends whose elements are not on
        // this canvas are skipped, so the array can hold zero, one or two IDs.
        List<IElement> allCanvasElements = CurrentCanvas.GetAllElement(false);
        if (allCanvasElements.Count==0)
        {
            return resArr;
        }
        List<string> result = new List<string>();
        // When both is true, isSrc is ignored and the source end is added before the target end.
        // For a line from A to B with both ends drawn, the result is [A's element ID, B's element
        // ID].
        if (both)
        {
            ProcessConnectionEnd(dataSrcItem.SourceId, allCanvasElements, result);
            ProcessConnectionEnd(dataSrcItem.TargetId, allCanvasElements, result);
        }
        else
        {
            string endPointId = isSrc ? dataSrcItem.SourceId : dataSrcItem.TargetId;
            ProcessConnectionEnd(endPointId, allCanvasElements, result);
        }

        return result.ToArray();
    }

    /// <summary>
    /// Stores the save-mark flag reported by the canvas in the isUpdateSaveMark field.
    /// </summary>
    private void Canvas_UpdateSaveMark(bool obj)
    {
        isUpdateSaveMark = obj;
    }

    /// <summary>
    /// Adds at most one ID per call: the first canvas element whose ID belongs to the end's element
    /// items. Any failed lookup returns without adding anything.
    /// </summary>
    private void ProcessConnectionEnd(string endPointId, List<IElement> allCanvasElements, List<string> result)
    {
        if (string.IsNullOrEmpty(endPointId))
        {
            return;
        }
        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, endPointId, out DataItem dataItem))
        {
            return;
        }
        if (!ExtendMethodService.TryGetAllElementItems(dataItem, out var elementItems))
        {
            return;
        }
        // The element item IDs go into a set so that each canvas element is checked against them
        // by a hash lookup.
        HashSet<string> endElementIds = elementItems.Select(x => x.Id).ToHashSet();
        IElement mapElement = allCanvasElements.FirstOrDefault(o => endElementIds.Contains(o.ID));
        if (mapElement != null)
        {
            result.Add(mapElement.ID);
        }
    }

    /// <summary>
    /// A legend item is created only when the legend's data item generalizes from the Legend
    /// schema. The new item is owned by that data item and is created inside one transaction.
    /// </summary>
    private void Canvas_AddSysLegendItem(Legend legend)
    {
        if (ExtendMethodService.TryGetDataItem(legend, out DataItem dataItem))
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Legend")))
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("创建图例项");
                DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("LegendItem")).CreateNew(dataItem.Id);
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }
    }

    /// <summary>
    /// 根据地图元素（模型图中）获得在数据层面元素
    /// </summary>
    private DataItem GetRealDataItemOfMapElement(IElement mapElement)
    {
        // Returns null both for a null element and for an element with no backing data item.
        if (mapElement == null)
        {
            return null;
        }
        if (ExtendMethodService.TryGetDataItem(mapElement, out DataItem dataItem))
        {
            return dataItem;
        }
        return null;
    }

    #endregion

    #region Canvas Event Methods of ShowContext
    /// <summary>
    /// Builds a menu of element types that can be created inside the compartments of this element's
    /// schema. The menu is empty when the element has no data item or the customization access
    /// service is unavailable.
    /// </summary>
    private ContextMenu CreateTypeMenu(IElement mapElement)
    {
        ContextMenu typeMenu = new ContextMenu();
        if (ExtendMethodService.TryGetDataItem(mapElement, out DataItem dataItem))
        {
            // Enumeration-stereotyped items are looked up under the Enumeration schema, so they
            // get that schema's compartments.
            string schemaId = ConvertToSchemaId(dataItem);
            var allIteratorByschemaId = CompartmentTypeDefinition.Instance().GetIteratorBy(schemaId);
            List<string> schemaIdList = new List<string>();
            foreach (var item in allIteratorByschemaId)
            {
                schemaIdList.Add(item.SchemaId);
            }
            if ((DataAccessService.GetProxy()).GetService<ICustomizationAccess>(out var proxyEx))
            {
                // The customization service filters the compartment schema IDs down to the types
                // that can be created, and each result becomes one menu item with its caption and
                // icon.
                var list = proxyEx.GetCreateElemnetsInCompartment(schemaId, schemaIdList.ToArray());
                foreach (var sAItem in list)
                {
                    MenuItem item = new MenuItem();
                    item.Header = sAItem.Caption;
                    item.Icon = new Image() { Source = ImageProvider.Instance().GetImageBySchemaId(sAItem.Id) };
                    // The compartment for the new type is made visible and the child is created
                    // under the element's data item, both in the same transaction.
                    item.Command = ReactiveCommand.Create(() =>
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("创建数据");
                        ExtendMethodService.SetCompartmentVisibility(mapElement, ExtendMethodService.ToMapRefreshSecondType(sAItem.Id), true);
                        DataCreationService.GetService<INonRelationalDataCreation>(sAItem.Id).CreateNew(dataItem.Id);
                        WholeCommandService.Instance().EndTransactionCommandSet();
                    });
                    typeMenu.Items.Add(item);
                }
            }
        }
        return typeMenu;
    }

    /// <summary>
    /// Returns the Enumeration schema ID when the item's actual stereotype is Enumeration.
    /// Otherwise it returns the item's own schema ID, including when the stereotype lookup fails.
    /// </summary>
    private string ConvertToSchemaId(DataItem dataItem)
    {
        //如果当前元素为枚举值，将类型转为Enumeration
        if (CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork, dataItem.Id, out _, out string actureStereotype, out _))
        {
            if (actureStereotype == CustomizationExtend.ToStereotypeId("Enumeration"))
            {
                return CustomizationExtend.ToSchemaId("Enumeration");
            }
        }
        return dataItem.SchemaId;
    }
    /// <summary>
    /// The types array lists the compartment types currently shown. Each entry is checked when its
    /// type is in the array, and a click sets visibility to the opposite of the checked state.
    /// Example: with types {3} and an entry of type 3, the entry is checked, and clicking it calls
    /// SetCompartmentVisibility with false.
    /// </summary>
    private ContextMenu CreateCompartmentList(IElement mapElement, int[] types)
    {
        ContextMenu menu = new ContextMenu();

        if (ExtendMethodService.TryGetDataItem(mapElement, out DataItem dataItem))
        {
            string schemaId = dataItem.SchemaId;
            //如果为属性类型引用类型，则使用类型进行过滤显示内容
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
            {
                if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty property))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out DataItem dataItemRef))
                    {
                        schemaId = dataItemRef.SchemaId;
                    }
                }
            }
            var compartmentTypes = CompartmentTypeDefinition.Instance().GetIteratorBy(schemaId);
            foreach (var item in compartmentTypes)
            {
                // On a BaseMetaClass, the NavigableEnds entry gets a check state and click handler
                // only under the ToggleWithDetail style. Otherwise it is added as a header with no
                // action.
                if (item.Type == (int)MapRefreshSecondType.NavigableEnds && mapElement is BaseMetaClass)
                {
                    var menuItem1 = new MenuItem
                    {
                        Header = item.Name
                    };
                    //关联跟随边设置为切换状态
                    if (ExtendMethodService.GetTaggedValueStyle(dataItem) == TaggedValueStyle.ToggleWithDetail)
                    {
                        menuItem1.IsChecked = types.Contains(item.Type);
                        // The check-mark bitmap is loaded from a relative file path each time a
                        // checked entry is built.
                        menuItem1.Icon = menuItem1.IsChecked ? new Image() { Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/打钩.png") } : null;
                        menuItem1.Click += (sender, e) =>
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("区段");
                            ExtendMethodService.SetCompartmentVisibility(mapElement, (MapRefreshSecondType)item.Type, !menuItem1.IsChecked);
                            WholeCommandService.Instance().EndTransactionCommandSet();
                        };
                    }
                    menu.Items.Add(menuItem1);
                    continue;
                }
                // This is the general case: every other compartment type becomes a toggle entry.
                var menuItem = new MenuItem
                {
                    Header = item.Name
                };
                menuItem.IsChecked = types.Contains(item.Type);
                menuItem.Icon = menuItem.IsChecked ? new Image() { Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/打钩.png") } : null;
                menuItem.Click += (sender, e) =>
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("区段");
                    ExtendMethodService.SetCompartmentVisibility(mapElement, (MapRefreshSecondType)item.Type, !menuItem.IsChecked);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                };

                menu.Items.Add(menuItem);
            }
            //添加结构显示到菜单
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"))
                || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"))
                || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Collaboration")))
            {
                var menuStructure = new MenuItem
                {
                    Header = "结构"
                };
                menuStructure.IsChecked = types.Contains((int)MapRefreshSecondType.Structure);
                menuStructure.Icon = menuStructure.IsChecked ? new Image() { Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/打钩.png") } : null;
                menuStructure.Click += (sender, e) =>
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("结构");
                    //之前，没有隐藏，点开的时
                    if (!menuStructure.IsChecked)
                    {

                        // If the element is not a BaseMetaClass, nothing changes, though the
                        // transaction is still opened and closed.
                        if (mapElement is BaseMetaClass metaClass)
                        {
                            //判断是否已有主动创建的Structure，有则切换，否侧添加
                            if (metaClass.IsExistStrtuctElement())
                            {
                                ExtendMethodService.SetCompartmentVisibility(mapElement, MapRefreshSecondType.Structure, !menuStructure.IsChecked);
                            }
                            else
                            {
                                // With no existing structure element, DisplayElements is called to
                                // build one instead of toggling visibility.
                                DisplayElements(mapElement);
                            }
                        }
                    }
                    else
                    {
                        // A checked Structure entry means the compartment is shown, so this call
                        // hides it.
                        ExtendMethodService.SetCompartmentVisibility(mapElement, MapRefreshSecondType.Structure, !menuStructure.IsChecked);
                    }
                    WholeCommandService.Instance().EndTransactionCommandSet();
                };

                menu.Items.Add(menuStructure);
            }
        }
        return menu;
    }

    #endregion

    #region Diagram Methods

    /// <summary>
    /// Returns true only when a diagram was opened. The named property's value is treated as an
    /// owner ID, and the first child of diagram type under it is the target.
    /// </summary>
    private bool OpenDiagramByDoubleClick(DataItem data, string schemaId, string propertyName)
    {
        if (data.SchemaId.IsGeneralizationFrom(schemaId))
        {
            if (ExtendMethodService.TryGetDataProperty(data, propertyName, out var dataProperty) && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataList))
            {
                var targetData = dataList.FirstOrDefault(o => ExtendMethodService.GetDataType(o) == EnumDataType.Diagram);
                if (targetData != null)
                {
                    // The current diagram is recorded in the back/forward history before the
                    // target is opened, so navigating back returns here.
                    TabBackForwardService.Instance().AddDiagramId(CurrentCanvas.DiagramID, targetData.Id);
                    GlobalInterfaceController.Instance().MainViewOperate.OpenForm(targetData, true);
                    TabBackForwardService.Instance().OpenTabType = OpenTabType.CommonTab;
                    return true;
                }
            }
        }
        return false;
    }
    #endregion

    #region Model Drag Method

    /// <summary>
    /// Returns Move as soon as one node resolves to a data item that may be created by drag. An
    /// empty list, or a list with only null or disallowed nodes, gives None.
    /// </summary>
    private Avalonia.Input.DragDropEffects GetDragDropEffects(List<MTreeNodeEntity> nodes)
    {
        bool isNull = false;
        foreach (var node in nodes)
        {
            if (node != null && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out var dataItem))
            {
                if (IsAllowCreateByDragOrCopy(dataItem))
                {
                    isNull = true;
                    break;
                }
            }
        }
        if (!isNull)
        {
            return Avalonia.Input.DragDropEffects.None;
        }
        return Avalonia.Input.DragDropEffects.Move;
    }

    /// <summary>
    /// Works through the drop cases in order: create-on-line mode, a drop onto an existing element
    /// (attach), relationship or association-class items (line), and anything else (shape). The
    /// index spaces several dropped nodes apart.
    /// </summary>
    private async void DragDropSingleNode(DragDragMsg obj, MTreeNodeEntity node, int index = 0)
    {
        string nodeId = node.DataId;
        if (!string.IsNullOrEmpty(nodeId))
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, nodeId, out DataItem dataItem))
            {
                //线上创建边
                if (dragOperate == DragOperate.CreateOnLine)
                {
                    if (obj.CurrMapElem == null)
                    {
                        return;
                    }
                    if (ExtendMethodService.TryGetDataItem(obj.CurrMapElem, out DataItem lineData)
                         && DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var proxyEx))
                    {
                        //创建DragToCreateRule
                        DragToCreateRule dragToCreateRule = proxyEx.GetCreateElementByDragToElement(dataItem.SchemaId, lineData.SchemaId);
                        if (dragToCreateRule != null && CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, dragToCreateRule.CreateSchemaId, out var custom))
                        {
                            // On diagrams whose name starts with "SysML", the element to create is
                            // switched to the ItemFlow customization.
                            if (DiagramObject.Name.StartsWith("SysML"))
                            {
                                CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("ItemFlow"), out custom);
                            }
                            // The dialog is prefilled with the line as attached data and the
                            // dragged item as the conveyed information. The conveyed item is
                            // locked so the user cannot change it.
                            var viewModel = new ItemFlowEditViewModel();
                            viewModel.AttachedData = lineData;
                            viewModel.ConveyedInformation = dataItem.Id;
                            viewModel.ConveyedText = dataItem.Value;
                            viewModel.IsEnableSelectedConveyedData = false;
                            viewModel.IsEnabledOK = true;
                            ItemFlowEditView itemFlowEditView = new ItemFlowEditView(viewModel);
                            itemFlowEditView.Title = "创建" + custom.Caption;
                            itemFlowEditView.Topmost = true;
                            // The dialog is modal to the main window under a classic desktop
                            // lifetime; otherwise it has no owner.
                            var dialogResult = await itemFlowEditView.ShowDialog<Ursa.Controls.DialogResult>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);
                            if (dialogResult == Ursa.Controls.DialogResult.OK)
                            {
                                string source = viewModel.SourceId;
                                string target = viewModel.TargetId;
                                // The "目标到源" direction swaps the chosen source and target before
                                // creation.
                                if (viewModel.FlowDirection == "目标到源")
                                {//反置了
                                    source = viewModel.TargetId;
                                    target = viewModel.SourceId;
                                }
                                WholeCommandService.Instance().BeginTransactionCommandSet("线上创建信息流");
                                // The new relational element is created with the line's data item
                                // as its owner, between the chosen source and target.
                                var result = DataCreationService.GetService<IRelationalDataCreation>(custom.Id).CreateNew(lineData.Id, source, target);
                                if (result != null)
                                {
                                    //再次设置属性值，因为前面身份的对话框中会有名称属性的填写
                                    result.TrySetDataPropertyValue("conveyed", viewModel.ConveyedInformation);
                                    //方便的，加个依赖
                                    DataRelation dataRelation = new DataRelation()
                                    {
                                        SourceId = lineData.Id,
                                        TargetId = result.Id,
                                        RelationType = "internalRef"
                                    };
                                    //用于删除时寻找父对象
                                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, lineData.Id, out var owner))
                                    {
                                        SingleApp.Instance().CurrentWork.AddNew(owner.Id, dataRelation);
                                    }

                                    // After the element items are refreshed, the canvas creation
                                    // parameters are cleared.
                                    result.ModifyElementItem();
                                    CurrentCanvas.CreatingParam = null;
                                }
                                WholeCommandService.Instance().EndTransactionCommandSet();
                            }
                        }
                    }
                }
                else if (obj.CurrMapElem != null)
                {
                    // The drop point is converted from diagram to scene coordinates before
                    // attaching.
                    var location = CurrentCanvas.GetScenePtByDiagramPt(obj.DgmPoint);
                    AttachToElementProcess(dataItem, obj.CurrMapElem, location);
                }
                else if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, dataItem.SchemaId) || DataExtends.IsGeneralizedFromAssociationClass(SingleApp.Instance().CurrentWork, dataItem)) // 添加线
                {
                    CurrentCanvas.BeginCommandSet();
                    CreateLineElementByDragNode(dataItem);
                    CurrentCanvas.EndCommandSet();
                }
                else  // 添加形
                {
                    IShape overlapElement = null;
                    Point point = CurrentCanvas.GetScenePtByDiagramPt(obj.DgmPoint);
                    // The hit test uses the drop point without the index offset, and the first
                    // shape hit is passed to creation as the overlapping element.
                    List<IShape> overlapElements = CurrentCanvas.GetHitTestAllShapeElement(point); //测试此位置已拥有的元素
                    if (overlapElements.Count > 0)
                    {
                        var tmpElement = overlapElements[0];
                        if (tmpElement != null)
                            overlapElement = tmpElement;
                    }
                    CurrentCanvas.BeginCommandSet();
                    // Each further node moves 150 units right in diagram coordinates before
                    // conversion. For example, index 2 places the shape at X + 300.
                    CreateShapeElementByDragNode(dataItem, CurrentCanvas.GetScenePtByDiagramPt(new Point(obj.DgmPoint.X + index * 150, obj.DgmPoint.Y)), CurrentCanvas, overlapElement);
                    CurrentCanvas.EndCommandSet();
                }
            }
        }
    }

    #endregion

    #region Method
    /// <summary>
    /// Returns true for Property, InstanceSpecification and Diagram schemas, or for any item that
    /// has a validation result.
    /// </summary>
    private bool IsAllowReloadTipItem(DataItem dataItem)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")) ||
            dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification")) ||
            dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram")))
        {
            return true;
        }
        if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(dataItem.Id, out _))
        {
            return true;
        }
        return false;
    }

    #endregion
}
