/*
 * Builds the set of sidebar buttons shown for a selected diagram element and defines the actions
 * behind several of them. CreateSidebar is the entry point. For an element backed by a model data
 * item, it joins three groups in order: the items from AddExtraSidebarItemsBefore, the items from
 * the sidebar template that matches the item's customization target, and the items from
 * AddExtraSidebarItemsLater. For an element without a data item, it finds the template through the
 * first toolbar group's button for the element's TypeID. IsDisplayAllParamsOperate and
 * DisplayAllConstrainParams run the same filtering of constraint parameters that are not yet
 * attached as ports. The first uses it to decide whether to offer a button, and the second to
 * attach those parameters. Actions that change the model are wrapped in a
 * BeginTransactionCommandSet/EndTransactionCommandSet pair on WholeCommandService.
 */
using MelveRel.AppFrame.UI.ViewModels;

using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.ReactiveUI;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.DiagramMap.GarleRen;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Interface;
using System.IO;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// Rebuilds the sidebar for one element. The result is collected in a local list and
        /// published once at the end, so nothing is added to the bound collection item by item.
        /// </summary>
        private void CreateSidebar(IElement ele)
        {
            SidebarItems.Clear();

            List<SidebarItem> sidebarItems = new List<SidebarItem>();
            if (ele.TryGetDataItem(out var dataItem))
            {
                sidebarItems.AddRange(AddExtraSidebarItemsBefore(ele, dataItem));

                // Template items appear only when the data item's schema has a customization item.
                // Without one, only the before and later extras are shown.
                if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out var customizationDataItem))
                {
                    // Only the first entry of CustomizationTarget is used to find the template. If
                    // nothing matches, the code falls back to the first target of the first
                    // inherited customization item.
                    SidebarTemplate sidebarTemplate = DiagramObject.SidebarConfiguration.SidebarTemplates.Find(o => o.MapType == customizationDataItem.CustomizationTarget[0]);
                    if (sidebarTemplate == null)
                    {
                        if (CustomizationExtend.TryGetInheritCustomizationItems(SingleApp.Instance().CurrentWork, customizationDataItem.Id, out var customizationDataItems))
                        {
                            sidebarTemplate = DiagramObject.SidebarConfiguration.SidebarTemplates.Find(o => o.MapType == customizationDataItems[0].CustomizationTarget[0]);
                        }
                    }

                    if (sidebarTemplate != null)
                    {
                        foreach (var sidebarPath in sidebarTemplate.SidebarPathTargets)
                        {
                            // Separator entries are dropped, so this sidebar never shows
                            // separators.
                            if (sidebarPath.PathType == "separator")
                                continue;

                            // PathType holds a toolbar button id here. Ids that resolve to no
                            // button are skipped silently.
                            global::MelveRel.AppFrame.Interface.ToolBarButton toolBarButton = GetDiagramButtonById(sidebarPath.PathType);
                            if (toolBarButton == null)
                                continue;

                            // Special case for object-flow buttons (or their specializations) on
                            // an activity parameter node. The button is left out only when the
                            // node's "parameter" property resolves to a parameter whose
                            // "direction" is "out". For example, direction "in", a missing
                            // direction or an unresolved parameter all still add the button.
                            if (toolBarButton.MetaClass != null && toolBarButton.MetaClass.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")) && dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityParameterNode")))
                            {
                                if (dataItem.TryGetDataProperty("parameter", out var propParameter) &&
                                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propParameter.Value, out var dataItemPar) &&
                                    dataItemPar.TryGetDataProperty("direction", out var prop_Direction) &&
                                    prop_Direction.Value == "out")
                                {

                                }
                                else
                                {
                                    var sidebarItem = new SidebarItem(toolBarButton.Name, toolBarButton.MapType, ProductImageService.Instance().GetImageByUrl(toolBarButton.Icon), ClickSidebarItemCommand);
                                    sidebarItem.Tag = toolBarButton;
                                    sidebarItems.Add(sidebarItem);
                                }
                                
                                // Skips the general add below, so a button handled by the special
                                // case is never added twice.
                                continue;
                            }

                            // Tag keeps the toolbar button, so the shared ClickSidebarItemCommand
                            // handler can tell which button was clicked.
                            var sidebarItem_tmp = new SidebarItem(toolBarButton.Name, toolBarButton.MapType, ProductImageService.Instance().GetImageByUrl(toolBarButton.Icon), ClickSidebarItemCommand);
                            sidebarItem_tmp.Tag = toolBarButton;
                            sidebarItems.Add(sidebarItem_tmp);
                        }
                    }

                }
                // Later extras are appended whether or not a customization item or template was
                // found.
                sidebarItems.AddRange(AddExtraSidebarItemsLater(ele, dataItem));
            }
            else
            {
                // Without a data item, the element's TypeID is mapped to a button id by searching
                // only the first toolbar group. If no button matches, btnId stays empty.
                string mapType = ele.TypeID;
                string btnId = string.Empty;
                if (ToolBarGroups?.Count > 0)
                {
                    var btn = ToolBarGroups.First().ToolBarButtonExts.Find(o => o.Btn.MapType == mapType);
                    if (btn != null)
                    {
                        btnId = btn.Btn.Id;
                    }
                }

                if (!string.IsNullOrEmpty(mapType))
                {
                    // In this branch the template is keyed by the toolbar button's Id, not by a
                    // customization target.
                    SidebarTemplate sidebarTemplate = DiagramObject.SidebarConfiguration.SidebarTemplates.Find(o => o.MapType == btnId);
                    if (sidebarTemplate != null)
                    {
                        foreach (var sidebarPath in sidebarTemplate.SidebarPathTargets)
                        {
                            if (sidebarPath.PathType == "separator")
                                continue;

                            global::MelveRel.AppFrame.Interface.ToolBarButton toolBarButton = GetDiagramButtonById(sidebarPath.PathType);
                            if (toolBarButton == null)
                                continue;

                            var sidebarItem = new SidebarItem(toolBarButton.Name, toolBarButton.MapType, ProductImageService.Instance().GetImageByUrl(toolBarButton.Icon), ClickSidebarItemCommand);
                            sidebarItem.Tag = toolBarButton;
                            sidebarItems.Add(sidebarItem);
                        }
                    }
                }
            }

            // A new collection instance replaces the old one instead of being refilled.
            SidebarItems = new ObservableCollection<SidebarItem>(sidebarItems);
        }

        /// <summary>
        /// Produces the items that come before the template items. These are a validation "ignore"
        /// button, a show/hide toggle for diagram images, and a set/modify button for an element's
        /// typing property.
        /// </summary>
        List<SidebarItem> AddExtraSidebarItemsBefore(IElement ele, DataItem dataItem)
        {
            var sidebarItems = new List<SidebarItem>();
            // The reported severity chooses the icon. Error and Fatal share one image, Warning has
            // its own, and any other severity uses the third.
            if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(dataItem.Id, out var severityKind))
            {
                Bitmap bitmap = null;
                if (severityKind == SeverityKind.Error || severityKind == SeverityKind.Fatal)
                {
                    bitmap = new Bitmap(@"Images/Assets/错误.png");
                }
                else if (severityKind == SeverityKind.Warning)
                {
                    bitmap = new Bitmap(@"Images/Assets/警告.png");
                }
                else
                {
                    bitmap = new Bitmap(@"Images/Assets/信息.png");
                }
                // The click marks this data item's validation result as ignored. Unlike the other
                // actions here, this call is not wrapped in a transaction command set.
                var sidebarItem = new SidebarItem("忽略", "type", bitmap, ReactiveCommand.Create<SidebarItem>(item =>
                {
                    GlobalInterfaceController.Instance().ValidationResultOperate.IgnoreValidationResult(dataItem);
                }));
                sidebarItem.Tag = dataItem;
                sidebarItems.Add(sidebarItem);
            }

            // Diagram-derived items get only the show/hide toggle, and only when the element is an
            // ImageSummary. Because of the else below, they never get a type button.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram")))
            {
                if (ele is ImageSummary image)
                {
                    // The button always offers the opposite of the current state. Any ImageType
                    // other than Show gets the show button.
                    if (image.ImageType != ImageType.Show)
                    {
                        var sidebarItem = new SidebarItem("显示图", "type", new Bitmap(@"Images/Assets/显示图.png"), ReactiveCommand.Create<SidebarItem>(item =>
                        {
                            // Begin and End bracket the image type change so it is recorded as one
                            // command set.
                            WholeCommandService.Instance().BeginTransactionCommandSet("显示图");
                            image.SetImageType(ImageType.Show);

                            // The sidebar is emptied after the toggle, so the button that offers
                            // the state just applied is not left on screen.
                            SidebarItems?.Clear();
                            WholeCommandService.Instance().EndTransactionCommandSet("");
                        }));
                        sidebarItem.Tag = dataItem;
                        sidebarItems.Add(sidebarItem);
                    }
                    else
                    {
                        var sidebarItem = new SidebarItem("隐藏图", "type", new Bitmap(@"Images/Assets/隐藏图.png"), ReactiveCommand.Create<SidebarItem>(item =>
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("隐藏图");
                            image.SetImageType(ImageType.Hide);

                            SidebarItems?.Clear();
                            WholeCommandService.Instance().EndTransactionCommandSet("");
                        }));
                        sidebarItem.Tag = dataItem;
                        sidebarItems.Add(sidebarItem);
                    }
                }
                
            }
            else
            {
                // The schema checks run in order and the first match wins. Property and Pin map to
                // "type", InstanceSpecification to "classifier", and CallBehaviorAction to
                // "behavior". Other schemas get no type button.
                bool isTypeElement = false;
                string propName = string.Empty;
                string propCaption = string.Empty;
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                {
                    isTypeElement = true;
                    propName = "type";
                    propCaption = "类型";
                }
                else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification")))
                {
                    isTypeElement = true;
                    propName = "classifier";
                    propCaption = "分类器";
                }
                else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction")))
                {
                    isTypeElement = true;
                    propName = "behavior";
                    propCaption = "行为";
                }
                else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Pin")))
                {
                    isTypeElement = true;
                    propName = "type";
                    propCaption = "类型";
                }

                if (isTypeElement)
                {
                    // If the typing property already exists, the caption reads as modify;
                    // otherwise it reads as set. Both use ClickSidebarItemCommand with propName as
                    // the second argument, and Tag holds the data item instead of a toolbar
                    // button.
                    if (dataItem.TryGetDataProperty(propName, out var dataProperty))
                    {
                        var sidebarItem = new SidebarItem("修改" + propCaption, propName, new Bitmap(@"Images/Assets/修改类型.png"), ClickSidebarItemCommand);
                        sidebarItem.Tag = dataItem;
                        sidebarItems.Add(sidebarItem);
                    }
                    else
                    {
                        var sidebarItem = new SidebarItem("设置" + propCaption, propName, new Bitmap(@"Images/Assets/选择类型.png"), ClickSidebarItemCommand);
                        sidebarItem.Tag = dataItem;
                        sidebarItems.Add(sidebarItem);
                    }
                }
            }

            return sidebarItems;
        }

        /// <summary>
        /// Produces items appended after the template items. Its three top-level branches are
        /// mutually exclusive: constraint block, constraint property, or any non-requirement
        /// element.
        /// </summary>
        List<SidebarItem> AddExtraSidebarItemsLater(IElement ele, DataItem dataItem)
        {
            var sidebarItems = new List<SidebarItem>();
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintBlock")))
            {
                var sidebarItem = new SidebarItem("解析并创建参数", "type", new Bitmap(@"Images/Assets/ParseandCreate.png"), ReactiveCommand.Create<SidebarItem>(item =>
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("解析并创建参数");
                    // For a constraint block, the parse runs on the block itself.
                    ParameterParseService.Instance().ParseAndCreatePars(dataItem);
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                }));
                sidebarItem.Tag = dataItem;
                sidebarItems.Add(sidebarItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintProperty")))
            {
                // For a constraint property, the actions target its type. The "type" property
                // value is resolved as a data item id, and the actions are offered only when that
                // type derives from ConstraintBlock.
                if (dataItem.TryGetDataProperty("type", out var dataProperty))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var data))
                    {
                        if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConstraintBlock")))
                        {
                            // "Display all parameters" is offered only while at least one of the
                            // block's constraint parameters is not yet shown as a port on this
                            // element.
                            if (IsDisplayAllParamsOperate(ele, data))
                            {
                                var sidebarItem_params = new SidebarItem("显示全部参数", "type", new Bitmap(@"Images/Assets/DisplayAllParameters.png"), ReactiveCommand.Create<SidebarItem>(item =>
                                {
                                    // The shape check runs at click time. For a non-shape element
                                    // the click does nothing and opens no transaction.
                                    if (ele is IShape shape)
                                    {
                                        WholeCommandService.Instance().BeginTransactionCommandSet("显示全部参数");
                                        DisplayAllConstrainParams(shape, data);
                                        WholeCommandService.Instance().EndTransactionCommandSet("");
                                    }
                                }));
                                // Both items here are tagged with the resolved type block, not the
                                // constraint property being displayed.
                                sidebarItem_params.Tag = data;
                                sidebarItems.Add(sidebarItem_params);
                            }

                            var sidebarItem = new SidebarItem("解析并创建参数", "type", new Bitmap(@"Images/Assets/ParseandCreate.png"), ReactiveCommand.Create<SidebarItem>(item =>
                            {
                                WholeCommandService.Instance().BeginTransactionCommandSet("解析并创建参数");
                                ParameterParseService.Instance().ParseAndCreatePars(data);
                                WholeCommandService.Instance().EndTransactionCommandSet("");
                            }));
                            sidebarItem.Tag = data;
                            sidebarItems.Add(sidebarItem);
                        }
                    }
                }
            }
            else if (!dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Requirement")))
            {
                // Relationship-like elements get an item-flow creation button. Its icon comes from
                // the InformationFlow schema image at size 16.
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector")) ||
                    dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Association")) ||
                    dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityEdge")) ||
                    dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Message")) ||
                    dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Dependency")) ||
                    dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Generalization")))
                {
                    Bitmap bitmap = ProductImageService.Instance().GetImageBySchemaId(CustomizationExtend.ToSchemaId("InformationFlow"), 16);
                    var sidebarItem = new SidebarItem("创建信息流", "New Item Flow", bitmap, ReactiveCommand.Create<SidebarItem>(item =>
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("创建信息流");
                        // CreateItemFlow receives the clicked SidebarItem, whose Tag is the
                        // relationship's data item.
                        CreateItemFlow(item);
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    }));
                    sidebarItem.Tag = dataItem;
                    sidebarItems.Add(sidebarItem);
                }
                else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                {
                    // Ports get the semantic zoom action only when IsDisplaySemanticZoomOut allows
                    // it for this data item and element.
                    if (IsDisplaySemanticZoomOut(dataItem, ele))
                    {
                        var sidebarItem = new SidebarItem("语义缩放视图", "type", new Bitmap(@"Images/Assets/op_缩小.png"), ReactiveCommand.Create<SidebarItem>(item =>
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("语义缩放视图");
                            UnderlyingConnections(dataItem, ele);
                            WholeCommandService.Instance().EndTransactionCommandSet("");
                        }));
                        sidebarItem.Tag = dataItem;
                        sidebarItems.Add(sidebarItem);
                    }
                }
            }

            return sidebarItems;
        }

        /// <summary>
        /// Returns true when the type block has ConstraintParameter children not matched by any
        /// port attached to the shape. For example, 3 parameters with 2 attached as ports leave 1,
        /// so the result is true. If ele is not a shape, nothing is filtered and any parameter
        /// gives true. If the data access service is unavailable, the result is false.
        /// </summary>
        private bool IsDisplayAllParamsOperate(IElement ele, DataItem typeDataItem)
        {
            bool display = false;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                var list = dataItemAccess.GetChildDataBySchemaId(typeDataItem.Id, CustomizationExtend.ToSchemaId("ConstraintParameter"));
                if (list.Count > 0)
                {
                    if (ele is IShape shape)
                    {
                        foreach (IPort port in shape.GetAttachElement<IPort>())
                        {
                            if (port.TryGetDataItem(out var portData))
                            {
                                // Matching is by Id, and the port's data item is then passed to
                                // Remove. The remaining count decides the result.
                                if (list.Exists(p => p.Id == portData.Id))
                                {
                                    list.Remove(portData);
                                }
                            }
                        }
                    }
                }

                if (list.Count > 0)
                {
                    display = true;
                }
            }

            return display;
        }

        /// <summary>
        /// Repeats the filtering in IsDisplayAllParamsOperate. It then builds one AttachPort
        /// PropertyItem for each parameter still unattached and asks the shape to display them in a
        /// single refresh. A null shape or an unavailable data access service does nothing.
        /// </summary>
        private void DisplayAllConstrainParams(IShape shape, DataItem typeDataItem)
        {
            if (shape == null)
                return;

            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                var list = dataItemAccess.GetChildDataBySchemaId(typeDataItem.Id, CustomizationExtend.ToSchemaId("ConstraintParameter"));
                if (list.Count > 0)
                {
                    foreach (IPort port in shape.GetAttachElement<IPort>())
                    {
                        if (port.TryGetDataItem(out var portData))
                        {
                            if (list.Exists(o => o.Id == portData.Id))
                            {
                                list.Remove(portData);
                            }
                        }
                    }
                }

                if (list.Count > 0)
                {
                    List<PropertyItem> propertyItems = new List<PropertyItem>();
                    foreach (DataItem dataItem in list)
                    {
                        // TypeID carries the map type derived from the parameter's schema, so the
                        // shape can create the matching port kind.
                        string typeId = GetMapTypeBySchemaId(dataItem.SchemaId);
                        propertyItems.Add(new PropertyItem(dataItem.Id, dataItem.Value, dataItem.GetCaptionOfMapElement(null), OperType.AttachPort)
                        {
                            TypeID = typeId
                        });
                    }

                    if (propertyItems.Count > 0)
                    {
                        // All pending parameters are passed in one RefreshMapElement call with
                        // DisplayAllParams, rather than one call per port.
                        shape.RefreshMapElement(MapRefreshFirstType.DisplayAllParams, MapRefreshSecondType.Nothing, propertyItems.ToArray());
                    }
                }
            }
        }
    }
}
