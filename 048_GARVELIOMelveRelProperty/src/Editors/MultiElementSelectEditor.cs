/*
 * Implements a property-grid editor for multi-valued properties: a list of icon-and-caption rows
 * beside a "..." button that opens a selection dialog. GetDisplayValue turns the stored value into
 * DisplayModel entries in the shared result list, resolving ids, GUID lists or JSON through the
 * work's schema, customization and data lookups. FillEditorContent then renders that list, so it
 * shows whatever the last GetDisplayValue call produced. The button picks one of several modal
 * dialogs by the property's control type; each builds its view model from MainData and the
 * property settings and, on confirmation, writes the new selection back, mostly through Value. A
 * tunnel-routed pointer handler keeps the last press position, which two of the dialogs use for
 * placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Newtonsoft.Json;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Modelib;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.DataCreation;
using System.Linq.Expressions;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;


namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// Editor cell whose edit control is a two-column grid, with the selected items on the left and
    /// a fixed-width button on the right; name, newValue, MainData, SchemaProperty and Value come
    /// from GridEditor.
    /// </summary>
    public class MultiElementSelectEditor : GridEditor
    {
        #region 字段

        /// <summary>
        /// Root control, assigned to editCtl; holds the item list in column 0 and the button in
        /// column 1.
        /// </summary>
        Grid grid = null;
        /// <summary>
        /// Rebuilt by FillEditorContent with one horizontal row per DisplayModel.
        /// </summary>
        ItemsControl itemsControl = null;
        /// <summary>
        /// Opens the dialog chosen in Button_Click; FillEditorContent can disable it.
        /// </summary>
        Button button = null;

        /// <summary>
        /// Screen coordinates of the last pointer press anywhere in the editor, set by
        /// OnPointerPressed; it stays at the default (0,0) until the first press.
        /// </summary>
        PixelPoint MousePosition;

        #endregion

        #region 方法
        /// <summary>
        /// Builds the control tree and publishes it as editCtl; with only one star column its
        /// weight of 50 just means all remaining width, while the pixel column matches the button's
        /// 26 pixels.
        /// </summary>
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
            itemsControl = new ItemsControl
            {
                VerticalAlignment = VerticalAlignment.Bottom,
            };
            Grid.SetColumn(itemsControl, 0);
            grid.Children.Add(itemsControl);
            button = new Button()
            {
                Content = "...",
                Width = 26,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            // Clicks go to Button_Click, which chooses the dialog by control type.
            button.Click += Button_Click;
            // editCtl must be set before the handler below is attached to it. The handler uses the
            // tunnel phase, so the grid sees the press before it reaches the button, even if the
            // button then marks it handled.
            editCtl = grid;
            // 存储鼠标位置
            editCtl.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
        }

        // 捕获鼠标按下事件
        private void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // 获取相对于当前控件的鼠标位置
            var position = e.GetPosition(editCtl);

            // 转换为绝对坐标（屏幕坐标）
            var screenPosition = editCtl.PointToScreen(position);

            // Kept in screen coordinates because the dialogs' Position is set in screen pixels.
            MousePosition = screenPosition;
        }

        /// <summary>
        /// Rebuilds the shared result list from the editor's newValue and returns that same list
        /// instance, so the next call clears what an earlier caller received.
        /// </summary>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            #region 展示控件

            // Property names whose value is a GUID list or JSON rather than a ';'-separated id
            // list.
            List<string> lst = new List<string>()
            {
                "relationCriterion",
                "dependencyCriteria",
            };
            // Cleared first so entries from a previous value never remain; a null newValue takes
            // the id branch below, where only the trigger-port case can still produce entries.
            result.Clear();
            if (lst.Contains(name)&&newValue!=null)
            {
                try
                {
                    List<callExpressionSpecification> callSpecList=null;

                    List<string> guidLst= new List<string>();
                    // First shape: a list of GUIDs; each is looked up as a schema data item, then
                    // as a schema property, and GUIDs matching neither add nothing.
                    if (newValue.ToString().IsGuids(out guidLst))
                    {
                        foreach (string guid in guidLst)
                        {
                            if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, guid, out SchemaDataItem applyDateItem))
                            {
                                string icon = "";
                                string caption = applyDateItem.NameAs;
                                // A customization item with the same GUID overrides both the icon
                                // key (its Id) and the caption.
                                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, guid, out CustomizationItem customizationItem))
                                {
                                    icon = customizationItem.Id;
                                    caption = customizationItem.Caption;
                                }
                                result.Add(new DisplayModel
                                {
                                    Icon = icon,
                                    Text = caption
                                });
                            }
                            else if(SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, guid, out SchemaPropertyItem applyPropertyItem))
                            {
                                // Schema properties use their own Id as icon key and their NameAs
                                // as text.
                                result.Add(new DisplayModel
                                {
                                    Icon =applyPropertyItem.Id,
                                    Text = applyPropertyItem.NameAs
                                });
                            }
                        }
                    }
                    else
                    {
                        // Second shape: a JSON list of RelationLineItem; invalid JSON throws here
                        // and the catch below leaves the result empty.
                        List<RelationLineItem> relationLines = JsonConvert.DeserializeObject<List<RelationLineItem>>(newValue?.ToString());
                        // The Id test tells the JSON shapes apart: JSON of another shape whose
                        // items carry no Id still parses here, and such a list falls through to
                        // the next parser. Once any item has an Id, every item is shown, including
                        // those without one.
                        if (relationLines?.Count > 0 && relationLines!=null && relationLines.FindAll(o => !string.IsNullOrEmpty(o.Id))?.Count > 0)
                        {
                            foreach (var item in relationLines)
                            {
                                var caption = item.Caption;
                                // Caption comes from the customization matched by Id, else the one
                                // matched by SchemaId, else the stored Caption; a missing SchemaId
                                // is filled from the Id match so it can serve as the icon key.
                                // These changes touch only the deserialized copy, not newValue.
                                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, item.Id, out var cmzItem))
                                {
                                    caption = cmzItem.Caption;
                                    if (string.IsNullOrEmpty(item.SchemaId))
                                    {
                                        item.SchemaId = cmzItem.Id;
                                    }
                                }
                                else if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, item.SchemaId, out var cmzItemSchemaId))
                                {
                                    caption = cmzItemSchemaId.Caption;
                                }
                                item.Caption = caption;
                                result.Add(new DisplayModel
                                {
                                    Icon = item.SchemaId,
                                    Text = item.Caption
                                });
                            }
                        }
                        else
                        {
                            // Third shape: call expression specifications, shown by the names the
                            // data service derives from them, each with the native Class icon.
                            callSpecList = JsonConvert.DeserializeObject(newValue?.ToString(), typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                            if (callSpecList?.Count > 0)
                            {
                                List<string> callExps = CallExpressionSpecDataService.Instance().GetCallExpressionDataName(callSpecList, out List<string> ids);
                                if (callExps?.Count > 0)
                                {
                                    foreach (var item in callExps)
                                    {
                                        result.Add(new DisplayModel
                                        {
                                            Icon = CustomizationExtend.ToSchemaId("Class",SchemaOrigin.Native),
                                            Text = item
                                        });
                                    }
                                }

                            }
                        }
                    }

                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                // Default shape: ';'-separated data or diagram ids; vals is null when newValue is
                // null.
                var vals = newValue?.ToString().ToListBySplit(';');
                // AdditionalFeature 2 on a Transition or AcceptEventAction with a Port data source
                // means the ports live on the element's Trigger child, so that trigger's "port"
                // property replaces the editor value as the source of ids.
                if (SchemaProperty.AdditionalFeature == 2)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId,CustomizationExtend.ToSchemaId("Transition",SchemaOrigin.Native)) ||
                        CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("AcceptEventAction", SchemaOrigin.Native)))//转移/事件动作 操作
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(SchemaProperty.Control.DataSourceType, CustomizationExtend.ToSchemaId("Port", SchemaOrigin.Native)))
                        {
                            DataItem tirggerDataItem = null;
                            //获取触发点
                            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, MainData.Id, out List<DataItem> childDataItems))
                            {
                                // Only the first child whose schema generalizes from Trigger is
                                // used.
                                tirggerDataItem = childDataItems.FirstOrDefault(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, CustomizationExtend.ToSchemaId("Trigger", SchemaOrigin.Native)));
                            }
                            if (tirggerDataItem != null && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess))
                            {
                                DataProperty pro = dataPropertyAccess.GetDataPropertyBy(tirggerDataItem, "port");
                                if (pro != null)
                                {
                                    // If the trigger or its port property is missing, vals keeps
                                    // the split of newValue.
                                    vals = pro.Value?.ToListBySplit(";");
                                }
                            }
                        }
                    }
                }

                if (vals != null && vals.Length > 0)
                {
                    for (int i = 0, l = vals.Length; i < l; i++)
                    {
                        var id = vals[i];
                        // Entries of 16 characters or fewer are skipped, so an empty entry, such
                        // as one between two ';', never reaches the lookups.
                        if (id.Length > 16)
                        {

                            // Data items come first; IsShowFullPath switches the caption between
                            // the node caption and the caption with its path.
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem dataItem))
                            {
                                var caption=IsShowFullPath ? CommonMethod.GetNodeCaptionAndPath(dataItem.Id) : dataItem.GetCaptionOfNode();
                                result.Add(new DisplayModel
                                {
                                    Icon = dataItem.SchemaId,
                                    Text = caption,
                                    DataId = id
                                });
                            }
                            else
                            {
                                // Ids that are not data items are tried as custom diagrams; only
                                // diagrams are checked against existing DataIds, so a repeated
                                // diagram id shows once while a repeated data item id shows twice.
                                if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, id, out MetaDiagram diagram))
                                {
                                    if (result.Find(a => a.DataId == id) == null)
                                    {
                                        result.Add(new DisplayModel
                                        {
                                            Icon = diagram.Id,
                                            Text = diagram.Caption,
                                            DataId = id
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

            }
            #endregion
            return result;
        }

        /// <summary>
        /// Renders the rows from result as GetDisplayValue last left it, so that call must have run
        /// for the current value first; each call replaces all rows.
        /// </summary>
        public override void FillEditorContent(object val)
        {
            // For the Applied Stereotype property on an element with one fixed owner id, the
            // button is disabled so no dialog opens from it.
            if(name== "Applied Stereotype")
            {
                if(MainData.OwnerId== "SYDEVIK-20150326-QUALERA30-PROJECT")
                {
                    button.IsEnabled = false;
                }
            }
            // Cleared before rebuilding so rows from the previous value do not pile up.
            itemsControl.Items.Clear();
            foreach (var item in result)
            {
                StackPanel stackPanel = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Bottom,
                };
                // Each row keeps its DisplayModel as DataContext, making the entry reachable from
                // the control.
                stackPanel.DataContext = item;
                //图标
                var imageBitmap = ImageProvider.Instance().GetImageBySchemaId(item.Icon, item.DataId); 
                // The image is looked up by Icon and DataId and added only when one is returned,
                // so entries without a known icon show text only.
                if(imageBitmap!=null)
                {
                    Image image = new Image
                    {
                        Source = imageBitmap,
                        Margin = new Thickness(4, 3, 0, 2),
                    };
                    stackPanel.Children.Add(image);
                }
              
                //名称
                stackPanel.Children.Add(new TextBlock
                {
                    Text = item.Text,
                    Margin = new Thickness(4, 2, 0, 2),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    TextAlignment = TextAlignment.Left
                });

                itemsControl.Items.Add(stackPanel);
            }
        }
        /// <summary>
        /// Chooses the dialog from SchemaProperty.Control.ControlType; the two single-select types
        /// and any unlisted type do nothing. The checkbox, dependency-criteria and diagramming-type
        /// methods catch and log their own exceptions; the property-usability, visibility and tree
        /// methods do not.
        /// </summary>
        private async void Button_Click(object? sender, RoutedEventArgs e)
        {
            var position = (sender as Button).PointToScreen(new Point(0, 0));
            switch (SchemaProperty.Control.ControlType)
            {
                case "SingleSelectEdit":
                    break;
                case "CheckBoxSingleSelectEdit":
                    break;
                case "CheckBoxMultiSelectEdit":
                    // Only this dialog and the diagramming-type dialog use the stored pointer
                    // position; the others set no Position.
                    await ShowCheckBoxMultiSelectAsync(MousePosition); 
                    break;
                case "TreestyleMultiSelectEdit":
                    await ShowTreeMultiSelectAsync();
                    break;
                case "TablestyleDependencyCriteriaMultiSelectEdit":
                    await ShowDependencyCriteriaEditor();
                    break;
                case "TreestyleDiagramingTypeMultiSelectEdit":
                    await ShowDiagramingTypeTreeAsync();
                    break;
                case "TablestylePropertyUsabilityEdit":
                    await ShowPropertyTreeAsync();
                    break;
                case "TablestylePorpertyVisibilityEdit":
                    await ShowStandardExpertSetViewAsync();
                    break;
            }
        }
        /// <summary>
        /// Checkbox dialog: the view model gets the property name, its control settings and
        /// MainData; on OK the selected ids become Value and the property group is refreshed.
        /// </summary>
        private async Task ShowCheckBoxMultiSelectAsync(PixelPoint point)
        {
            try
            {
                var vm = new MultipleCheckBoxSelectEditorViewModel();
                vm.InitData(name, SchemaProperty.Control, new List<DataItem>() { this.MainData });
                vm.SchemaNameAs = SchemaProperty.NameAs;
                var view = new MultipleCheckBoxSelectEditorView(vm);
                view.Title = "选择" + SchemaProperty.NameAs;
                // Position comes from ClampPopupPosition, given the edit control, the pointer
                // point and the view's size in whole pixels.
                view.Position = PopupWindowClass.ClampPopupPosition(editCtl, point, (int)view.Width, (int)view.Height);
                // The owner is the desktop main window; any result other than OK leaves Value
                // unchanged.
                if (await view.ShowDialog<Ursa.Controls.DialogResult>(
                    (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == Ursa.Controls.DialogResult.OK)
                {
                    this.Value = vm.SelectDataIds;
                    // Refreshes PropertyGroupData when it is set, otherwise MainData itself.
                    GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(PropertyGroupData == null ? MainData : PropertyGroupData);
                };
            }
            catch (Exception e)
            {
                // Failures are only written to the console with their message.
                Console.WriteLine("ShowMutilSelect异常:" + e.Message);
            }
        }
        /// <summary>
        /// Project-tree dialog: may first re-evaluate a legend item's elements, then preselects the
        /// current ids, and on confirmation stores them either on a Trigger's port property or as
        /// the ';'-joined Value.
        /// </summary>
        private async Task ShowTreeMultiSelectAsync()
        {
            //图例
            if (CustomizationExtend.IsGeneralizationFrom(this.MainData.SchemaId, CustomizationExtend.ToSchemaId("LegendItem", SchemaOrigin.Native))
                && this._schemaProperty.Name == "specificElements"
                && ExtendMethodService.TryGetDataProperty(this.MainData, "specification", out DataProperty specification)
                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, specification.Value, out DataItem specificationItem))
            {
                // Legend item case: specificElements on a LegendItem whose specification points at
                // a data item. The condition is that item's default value; when it is non-empty,
                // the specification value is cleared and the legend service reapplies the
                // condition to the constrained elements before the dialog opens.
                var condition = ExtendMethodService.GetValueOfDefaultValue(specificationItem);
                if (!string.IsNullOrEmpty(condition))
                {
                    var constrainedElements = string.Empty;
                    if (ExtendMethodService.TryGetDataProperty(this.MainData, "constrainedElement", out DataProperty constrainedProperty))
                    {
                        constrainedElements = constrainedProperty.Value;
                    }
                    CommonMethodClass.TrySetValueSpecificationValue(specificationItem, "", false);
                    LegendService.Instance().LegendItemElementsByCondition(this.MainData, "", condition, constrainedElements, constrainedElements);
                }
            }

            // The bool result is not used; dataPropertyAccess is checked for null before its only
            // use after the dialog.
            DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess);

            var vm = new MultiSelectionViewModel();


            // The tree is filtered to the property's data source type.
            vm.FilterSchemaIds = new List<string>() { this.SchemaProperty.Control.DataSourceType };
          
            // Preselection: if AdditionalTarget names a schema property, a Transition or
            // AcceptEventAction with a Port data source preselects its Trigger's ports, other
            // Transition or AcceptEventAction cases preselect nothing, and any other element
            // preselects its own property. If AdditionalTarget resolves to nothing, the element's
            // property is used, falling back to Value.
            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, SchemaProperty.AdditionalTarget, out SchemaPropertyItem idsProperty))
            {
                if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("Transition", SchemaOrigin.Native)) ||
                        CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("AcceptEventAction", SchemaOrigin.Native)))//转移/事件动作 操作
                {
                    if (CustomizationExtend.IsGeneralizationFrom(SchemaProperty.Control.DataSourceType, CustomizationExtend.ToSchemaId("Port", SchemaOrigin.Native)))
                    {
                        DataItem tirggerDataItem = null;
                        //获取触发点
                        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, MainData.Id, out List<DataItem> childDataItems))
                        {
                            tirggerDataItem = childDataItems.FirstOrDefault(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, CustomizationExtend.ToSchemaId("Trigger", SchemaOrigin.Native)));
                        }
                        if(tirggerDataItem!=null && ExtendMethodService.TryGetDataProperty(tirggerDataItem, "port", out DataProperty portProperty))
                        {
                            // For "p1;p2" this gives the list [p1, p2].
                            var portArr = portProperty.Value.ToListBySplit(';');
                            vm.SelectedDataIds = portArr.ToList();
                        }
                    }
                }
                else
                {
                    if (ExtendMethodService.TryGetDataProperty(MainData, name, out DataProperty dataProperty))
                    {
                        var dataArr = dataProperty.Value.ToListBySplit(';');
                        vm.SelectedDataIds = dataArr.ToList();
                    }
                }
            }
            else
            {
                if (ExtendMethodService.TryGetDataProperty(MainData, name, out DataProperty dataProperty))
                {
                    var dataArr = dataProperty.Value.ToListBySplit(';');
                    vm.SelectedDataIds = dataArr.ToList();
                }
                else
                {
                    // The whole chain short-circuits on a null Value, leaving SelectedDataIds
                    // null.
                    vm.SelectedDataIds = Value?.ToString().ToListBySplit(';').ToList();
                }
            }
            
            
            // Filter rules and excluded data are looked up by element and property name before the
            // view is built.
            vm.FilterRules = OperationFilterService.Instance().GetFilterRules(this.MainData, this.SchemaProperty.Name);
            vm.ExceptDatas = OperationFilterService.Instance().GetExceptDatas(this.MainData, this.SchemaProperty.Name);
            vm.MainData = this.MainData;
            vm.PropertyKey = name;
            var main = new ProjectTreeMultiSelectionView(vm);
            main.Title = "选择" + SchemaProperty.NameAs;
            // A null list leaves everything unchanged, with no refresh.
            var selectedDataIds = await main.ShowDialog<List<string>>(
                (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (selectedDataIds != null)
            {
                // Writing mirrors the preselection: with a resolvable AdditionalTarget, only the
                // Transition or AcceptEventAction Port case stores anything, and other cases write
                // nothing but still refresh.
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, SchemaProperty.AdditionalTarget, out SchemaPropertyItem schemaProperty))
                {
                    if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("Transition", SchemaOrigin.Native)) ||
                        CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("AcceptEventAction", SchemaOrigin.Native)))//转移/事件动作 操作
                    {

                        if (CustomizationExtend.IsGeneralizationFrom(SchemaProperty.Control.DataSourceType, CustomizationExtend.ToSchemaId("Port", SchemaOrigin.Native)))
                        {

                            DataItem tirggerDataItem = null;
                            //获取触发点
                            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, MainData.Id, out List<DataItem> childDataItems))
                            {
                                tirggerDataItem = childDataItems.FirstOrDefault(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, CustomizationExtend.ToSchemaId("Trigger", SchemaOrigin.Native)));

                            }
                            // If no Trigger child exists yet, a new one is created under MainData,
                            // so the ports always have an owner to be stored on.
                            tirggerDataItem = tirggerDataItem ?? DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Trigger", SchemaOrigin.Native)).CreateNew(this.MainData.Id, "", LogicalMark.None);
                            
                            var newTargets = string.Empty;
                            // An empty selection stores an empty string; [p1, p2] becomes "p1;p2".
                            if(selectedDataIds?.Count > 0)
                            {
                                newTargets = string.Join(";", selectedDataIds);
                            }

                            ExtendMethodService.TrySetDataPropertyValue(tirggerDataItem, "port", newTargets);
                            // The change is announced through PropertyRefreshService only when the
                            // data property access service was found, with an empty string as the
                            // old value.
                            if(dataPropertyAccess != null)
                            {
                                DataProperty property = dataPropertyAccess.GetDataPropertyBy(tirggerDataItem, "port");
                                PropertyRefreshService.Instance().PropertyValueChanged(tirggerDataItem, property, newTargets, "");
                            }
                        }
                    }
                }
                else
                {
                    // Other properties store the joined ids as Value, e.g. [a, b] gives "a;b", and
                    // an empty list clears it.
                    this.Value = string.Join(";", selectedDataIds);
                }
                GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(PropertyGroupData == null ? MainData : PropertyGroupData);
            }
        }
        /// <summary>
        /// Dependency criteria dialog: converts the stored value, in any of the three shapes
        /// GetDisplayValue reads, into call expression specifications, shows the manager, and
        /// stores the edited list back as JSON.
        /// </summary>
        private async Task ShowDependencyCriteriaEditor()
        {
            try
            {

                var vm = new DependencyCriteriaManagerViewModel();

                List<callExpressionSpecification> callSpecs = null;
                // Element type ids from rowElementType, columnElementType and contextElement go to
                // each conversion and to the view model.
                var eleTypes = GetCustomIdsByElementType();
                if (ExtendMethodService.TryGetDataProperty(this.MainData, this.SchemaProperty.Name, out DataProperty dependencyCriteria))
                {
                    // With no property or an empty value, callSpecs stays null and the dialog
                    // starts from that.
                    if (!string.IsNullOrEmpty(dependencyCriteria.Value))
                    {

                        var applyChangeVal = dependencyCriteria.Value;
                        var guidIds = new List<string>();
                        // GUID list: each GUID becomes a RelationLineItem, schema data items as
                        // Class criteria marked applied and schema properties as Attribute
                        // criteria; GUIDs matching neither are dropped.
                        if (applyChangeVal.IsGuids(out guidIds))
                        {
                            var relationLines = new List<RelationLineItem>();
                            foreach (var guid in guidIds)
                            {
                                if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, guid, out SchemaDataItem applyDateItem))
                                {
                                    var id = "";
                                    // Unlike the display path, the fallback caption is Name rather
                                    // than NameAs, and SchemaId stays empty unless a customization
                                    // item exists.
                                    var caption = applyDateItem.Name;
                                    if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, guid, out CustomizationItem customizationItem))
                                    {
                                        id = customizationItem.Id;
                                        caption = customizationItem.Caption;
                                    }
                                    RelationLineItem item = new RelationLineItem
                                    {
                                        Id = applyDateItem.Id,
                                        SchemaId = id,
                                        Caption = caption,
                                        IsApply = true,
                                        Direction = "源到目标",
                                        LineColor = Color.Parse("#000000"),
                                        LineWidth = 1,
                                        CriterItemExpType = CriteriaItemType.Class
                                    };
                                    relationLines.Add(item);
                                }
                                else if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, guid, out SchemaPropertyItem applyPropertyItem))
                                {
                                    RelationLineItem item = new RelationLineItem
                                    {
                                        Id = applyPropertyItem.Id,
                                        SchemaId = applyPropertyItem.Id,
                                        Caption = applyPropertyItem.NameAs,
                                        Direction = "源到目标",
                                        LineColor = Avalonia.Media.Color.Parse("#000000"),
                                        LineWidth = 1,
                                        CriterItemExpType = CriteriaItemType.Attribute,
                                    };
                                    relationLines.Add(item);
                                }
                            }
                            callSpecs = CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(relationLines, eleTypes);
                        }
                        else
                        {

                            // Deserialization errors throw here and end in the catch below without
                            // opening the dialog.
                            var relationLines = JsonConvert.DeserializeObject(applyChangeVal, typeof(List<RelationLineItem>)) as List<RelationLineItem>;
                            if (relationLines?.Count > 0 && relationLines != null)
                            {
                                // As in GetDisplayValue, a list with no Id is reparsed as call
                                // specifications; if that yields none, callSpecs stays null.
                                if (relationLines.FindAll(o => !string.IsNullOrEmpty(o.Id))?.Count > 0)
                                {
                                    callSpecs = CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(relationLines, eleTypes);
                                }
                                else
                                {
                                    var callSpecDatas = JsonConvert.DeserializeObject(applyChangeVal, typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                                    if (callSpecDatas?.Count > 0)
                                    {
                                        callSpecs = callSpecDatas;
                                    }
                                }
                            }
                            else
                            {
                                // An empty or null RelationLineItem list starts the dialog with an
                                // empty, non-null list.
                                callSpecs = new List<callExpressionSpecification>();
                            }

                        }
                    }
                }
                var main = new DependencyCriteriaManagerView(vm);
                // The view's node-selection handler is attached before InitData, so any selection
                // request raised while the data loads reaches the view.
                vm.SetDefaultSelectNodeEntityHandle += main.SetTreeModelSelectedNode;
                vm.EleTypes = eleTypes;
                vm.CallExpressionDatas = callSpecs;
                vm.InitData(callSpecs);
                // The dialog returns a dictionary, and only its "data" entry is used.
                var result = await main.ShowDialog<Dictionary<string, object?>?>((Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                if (result!=null)
                {
                    var hasText = result.ContainsKey("text");
                    if(result.ContainsKey("data"))
                    {
                        // The entry is cast to a call specification list before serializing; an
                        // entry of another type serializes as JSON null.
                        var jsonStr = JsonConvert.SerializeObject(result["data"] as List<callExpressionSpecification>);
                        this.Value=jsonStr;
                    }
                    
                }


            }
            catch (Exception ex)
            {
                Console.WriteLine("ShowDependencyCriteriaEditor()异常:" + ex.Message);
            }
        }


        /// <summary>
        /// Diagramming type dialog: preselects the ids stored in the property, opens at the last
        /// pointer position, and stores the returned string as Value unchanged.
        /// </summary>
        private async Task ShowDiagramingTypeTreeAsync()
        {
            try
            {
                var vm = new DiagramingTypeSelectionViewModel();
                if (ExtendMethodService.TryGetDataProperty(this.MainData, this.SchemaProperty.Name, out DataProperty schemaProperty))
                {
                    var dataArr = schemaProperty.Value.ToListBySplit(";");
                    vm.SelectedDataIds = dataArr.ToList();
                }
                // InitData runs after SelectedDataIds is set, so the view model already has the
                // preselection when it initializes.
                vm.InitData();
                var main = new DiagramingTypeSelectionView(vm);
                main.Title = "选择" + SchemaProperty.NameAs;
                // Placed directly at the pointer position, without the clamping used by the
                // checkbox dialog.
                main.Position = MousePosition;
                var selectedDataIds = await main.ShowDialog<string>(
                    (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                // A null string means nothing is written and nothing refreshed.
                if (selectedDataIds != null)
                {
                    Value = selectedDataIds;
                    GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(PropertyGroupData == null ? MainData : PropertyGroupData);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("ShowDiagramingTypeTree异常:" + ex.Message);
            }
        }
        /// <summary>
        /// Property usability dialog: passes the element's schema id and the raw stored value to
        /// the view model, and on OK stores NotUsedUMLProperty as Value.
        /// </summary>
        private async Task ShowPropertyTreeAsync()
        {

            var vm = new UMLPropertyConfigViewModel();
            // A missing property leaves propertyConfig null, so InitData then receives a null
            // value.
            ExtendMethodService.TryGetDataProperty(this.MainData, this.SchemaProperty.Name, out DataProperty propertyConfig);
            vm.InitData(this.MainData.SchemaId, propertyConfig?.Value);

           var main = new UMLPropertyConfigView(vm);
            if (await main.ShowDialog<Ursa.Controls.DialogResult>(
                (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == Ursa.Controls.DialogResult.OK)
            {
                this.Value = vm.NotUsedUMLProperty;
                GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(PropertyGroupData == null ? MainData : PropertyGroupData);
            };
        }

        /// <summary>
        /// 保存扩展属性专家设置数据
        /// </summary>
        /// <returns></returns>
        private async Task ShowStandardExpertSetViewAsync()
        {

            // Same flow as ShowPropertyTreeAsync with the expert configuration view: the raw value
            // goes in, and on OK PorpertyDataConfigJson becomes Value.
            var vm = new StandardExpertConfigViewModel();
            ExtendMethodService.TryGetDataProperty(this.MainData, this.SchemaProperty.Name, out DataProperty configProperty);
            vm.InitData(this.MainData.SchemaId, configProperty?.Value);

            var main = new StandardExpertConfigView(vm);
            if (await main.ShowDialog<Ursa.Controls.DialogResult>(
                (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == Ursa.Controls.DialogResult.OK)
            {
                this.Value = vm.PorpertyDataConfigJson;
                GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(PropertyGroupData == null ? MainData : PropertyGroupData);
            };
        }

        /// <summary>
        /// Collects element types from rowElementType and columnElementType, maps each to its
        /// customization item Id when one exists, and appends the schema id of the contextElement
        /// item. For rows "A;B", columns "B;C" and a context item of schema D, with no
        /// customizations, the result is [A, B, C, D].
        /// </summary>
        private List<string> GetCustomIdsByElementType()
        {
            var customIds = new List<string>();
            var types = new List<string>();
            if (ExtendMethodService.TryGetDataProperty(this.MainData, "rowElementType", out DataProperty rowTypes))
            {
                // A property with a null value gives an empty list.
                types = rowTypes.Value?.ToListBySplit(";").ToList() ?? new List<string>();


            }
            if (ExtendMethodService.TryGetDataProperty(this.MainData, "columnElementType", out DataProperty columnTypes))
            {
                var types1 = columnTypes.Value?.ToListBySplit(";").ToList() ?? new List<string>();
                // Column types already present are skipped, so a type named for both rows and
                // columns appears once.
                types.AddRange(types1.Where(o => !types.Contains(o)));
            }
            var contextGuid = string.Empty;
            if (ExtendMethodService.TryGetDataProperty(this.MainData, "contextElement", out DataProperty contextProperty) && DataExtends.TryGetDataItem(
                        SingleApp.Instance().CurrentWork, contextProperty.Value, out DataItem contextItem))
            {
                // Only the context item's SchemaId is kept, and it bypasses the customization
                // mapping below.
                contextGuid = contextItem.SchemaId;
            }
            types.ForEach(o =>
            {
                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, o, out CustomizationItem cusItem))
                {
                    customIds.Add(cusItem.Id);

                }
                else
                {
                    // Types with no customization item are passed through as they are.
                    customIds.Add(o);

                }
            });
            // The context schema id is added last and only if not already present.
            if (!string.IsNullOrEmpty(contextGuid) && !customIds.Contains(contextGuid))
            {
                customIds.Add(contextGuid);
            }
            return customIds;
        }
        /// <summary>
        /// Shared between GetDisplayValue, which fills it, and FillEditorContent, which renders it;
        /// GetDisplayValue also returns this same instance.
        /// </summary>
        List<DisplayModel> result = new List<DisplayModel>();
        #endregion
    }
}
