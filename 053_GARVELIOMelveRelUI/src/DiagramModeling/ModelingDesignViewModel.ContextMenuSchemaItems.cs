/*
 * Shows a stereotype-selection dialog and adds schema-specific entries to the context menus of
 * diagram elements in the modeling view model. AppliedStereotype opens a modal checkbox editor
 * over the main window. On OK, it writes a new "Applied Stereotype" value to one or several data
 * items inside a single named command set. AddSpecialMenuItemsBy reads the schema of the element's
 * data item. It then appends entries for states (regions), activity partitions (swimlanes),
 * conditional nodes (clauses), combined fragments and interaction uses (covered lifelines), or
 * ports and pins (name and type display). The region, swimlane, clause-deletion and lifeline
 * actions wrap their work in BeginTransactionCommandSet and EndTransactionCommandSet with
 * try/finally, so the set is closed even when the action throws or returns early.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Controls.DiagramComparer;
using MelveRel.Controls.TreeMap;
using MelveRel.DiagramMap.GarleRen.Element;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.StateMachine;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Newtonsoft.Json;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Xml.XPath;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Word;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;

using GARVELIO.MelveRel.Interface;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// Lets the user pick stereotypes for the given items and writes the result back. As an
        /// async void method it cannot be awaited, so any exception from the dialog or the property
        /// refresh is caught at the bottom and only written to the console.
        /// </summary>
        private async void AppliedStereotype(List<DataItem> dataItems)
        {
            try
            {
                MultipleCheckBoxSelectEditorViewModel vm = new MultipleCheckBoxSelectEditorViewModel();
                SchemaPropertyItem SchemaProperty;
                // Nothing happens unless the current work defines an "Applied Stereotype" schema
                // property. Its Name and Control set up the editor, and NameAs is used in the
                // window title.
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, "Applied Stereotype", out SchemaProperty))
                {
                    vm.InitData(SchemaProperty.Name, SchemaProperty.Control, dataItems);
                    vm.SchemaNameAs = SchemaProperty.NameAs;
                    MultipleCheckBoxSelectEditorView window = new MultipleCheckBoxSelectEditorView(vm);
                    window.Title = "选择" + SchemaProperty.NameAs;                  
                    // Places the dialog at the current mouse position on the canvas, passing the
                    // window's width and height so ClampPopupPosition can adjust the position for
                    // the window's size.
                    window.Position =MelveRel.CommonClass.PopupWindowClass. ClampPopupPosition(CurrentCanvas, MousePosition, (int)window.Width, (int)window.Height);
                    Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    // Shows the editor modally, owned by the desktop main window. The method
                    // resumes only after the dialog closes, and any result other than OK leaves
                    // the data untouched.
                    var res = await window.ShowDialog<DialogResult>(mainWindow!);
                    if (res == DialogResult.OK)
                    {
                        string SelectDataIds = vm.SelectDataIds;
                        // Opens one command set so that every property change below, for one item
                        // or many, is grouped under the same name. The finally block closes it
                        // even if a refresh throws.
                        WholeCommandService.Instance().BeginTransactionCommandSet("构造型");
                        try
                        {
                        string SelectValue = string.Join(";", SelectDataIds);
                        string OldValue = string.Empty;
                        // A single item simply receives the dialog's selection as its new value.
                        // The old value stays empty when the item has no "Applied Stereotype"
                        // property yet.
                        if (dataItems?.Count == 1)
                        {
                            DataItem dataItem = dataItems[0];
                            DataProperty ValueProperty;
                            if(dataItem.TryGetDataProperty("Applied Stereotype", out ValueProperty))
                            {
                                OldValue = ValueProperty.Value;
                            }
                            // Passes both the new and the old value so the trigger service can
                            // react to the change, then hands the item to the property operation
                            // for display.
                            PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(dataItem, SchemaProperty, SelectValue, OldValue);
                            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                        }
                        else if(dataItems?.Count > 1)
                        {
                            // With several items, each item's new value is merged from its own old
                            // value and the editor's id lists rather than replaced outright.
                            // AllDataIds and UnknownDataIds are the same for every item, so they
                            // are read once before the loop.
                            List<string> AllDataIds = vm.AllDataIds;
                            List<string> UnknownDataIds = vm.UnknownDataIds;

                            foreach (DataItem dataItem in dataItems)
                            {
                                // Both values are reset for each item so nothing from the previous
                                // item carries into this one.
                                OldValue = string.Empty;
                                SelectValue = string.Empty;
                                DataProperty ValueProperty;
                                if (dataItem.TryGetDataProperty("Applied Stereotype", out ValueProperty))
                                {
                                    OldValue = ValueProperty.Value;
                                }
                                List<string> OldDataIds = new List<string>();
                                List<string> UnKnowDataIds = new List<string>();
                                // An empty or missing old value gives no old ids, so the merge
                                // reduces to just the selected ids.
                                if (!string.IsNullOrEmpty(OldValue))
                                {
                                    OldDataIds = OldValue.ToListBySplit(";").ToList();                     
                                }
                                // Old ids absent from AllDataIds are carried over unchanged, and
                                // old ids listed in UnknownDataIds are kept. The selected ids are
                                // then appended after both groups.
                                List<string> DeleteDataIds = OldDataIds.Except(AllDataIds).ToList();
                                List<string> KeepDataIds = OldDataIds.Intersect(UnknownDataIds).ToList();
                                if (!string.IsNullOrEmpty(SelectDataIds))
                                {
                                    UnKnowDataIds = SelectDataIds.ToListBySplit(";").ToList();
                                }
                                // Example: old "A;B;C", AllDataIds [A,B,D], UnknownDataIds [B] and
                                // selection "D" give carried [C], kept [B] and selected [D]. The
                                // new value is therefore "C;B;D".
                                SelectValue = string.Join(";", DeleteDataIds.Concat(KeepDataIds).Concat(UnKnowDataIds));
                                PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(dataItem, SchemaProperty, SelectValue, OldValue);
                                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                            }
                        }
                        }
                        finally
                        {
                            WholeCommandService.Instance().EndTransactionCommandSet();
                        }

                        
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ShowMutilSelect异常:" + ex.Message);
            }
        }
        /// <summary>
        /// Appends schema-specific entries to an element's context menu. The first matching branch
        /// adds a separator and its items, then returns. An element without a data item, or with
        /// none of these schemas, leaves the menu unchanged.
        /// </summary>
        private void AddSpecialMenuItemsBy(IElement element, ContextMenu menu)
        {
          
            DataItem DataItem;
            if (element.TryGetDataItem(out DataItem))
            {
                //状态机预置操作
                if (((DataProperty)DataItem).SchemaId.IsGeneralizationFrom("State".ToSchemaId(), false, true))
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = "新增区域";
                    menuItem.Icon = new Image { Source = new Bitmap("Images/Assets/编辑区段.png") };
                    // Creates a Region data item under the state's data item, then notifies the
                    // map element of the addition with the new region's id.
                    menuItem.Command = ReactiveCommand.Create(() => {
                        try
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("新增区域");
                            var iChild = DataCreationService.GetService<INonRelationalDataCreation>("Region".ToSchemaId());
                            var region = iChild.CreateNew(DataItem.Id);
                            // The state's shape draws the regions it is sent (State.UpdateRegion).
                            element.RefreshMapElement(MapRefreshFirstType.ST_Region, MapRefreshSecondType.None, new PropertyItem(region.Id, OperType.Add));
                        }
                        finally
                        {
                            WholeCommandService.Instance().EndTransactionCommandSet();
                        }
                    });

                    MenuItem menuDelete = new MenuItem();
                    menuDelete.Header = "删除区域";
                    // The delete entry gets one submenu item per region on the State shape. With
                    // no regions, or an element that is not a State shape, the entry is shown
                    // disabled.
                    if (element is global::MelveRel.DiagramMap.GarleRen.Element.StateMachine.State State && State.Regions != null && State.Regions.Length > 0)
                    {
                        foreach (Region region in State.Regions)
                        {
                            MenuItem MenuItemRegion = new MenuItem();
                            // Example: an unnamed region with Index 0 is labelled "region1". A
                            // region named "Left" is labelled "regionLeft", since no separator is
                            // inserted.
                            MenuItemRegion.Header = "region" + (string.IsNullOrEmpty(region.Name) ? (region.Index + 1).ToString() : region.Name);
                            // Each foreach iteration has its own region variable, so each submenu
                            // command deletes the region it was built for.
                            MenuItemRegion.Command = ReactiveCommand.Create(() => {
                                try
                                {
                                    WholeCommandService.Instance().BeginTransactionCommandSet("删除区域");
                                    // Resolves the region shape to its data item. If none is
                                    // found, nothing is deleted, but the finally block still
                                    // closes the command set.
                                    DataItem dataItem = GetRealDataItemOfMapElement(region);
                                    if (dataItem != null)
                                    {
                                        // The tree node is deleted first, and the state shape is
                                        // then told to drop the region with that id.
                                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem);
                                        element.RefreshMapElement(MapRefreshFirstType.ST_Region, MapRefreshSecondType.None, new PropertyItem(dataItem.Id, OperType.Delete));
                                    }

                                }
                                finally
                                {
                                    WholeCommandService.Instance().EndTransactionCommandSet();
                                }
                            });
                            menuDelete.Items.Add(MenuItemRegion);
                        }
                    }
                    else
                    {
                        menuDelete.IsEnabled = false;
                    }

                    menu.Items.Add(new Separator());
                    menu.Items.Add(menuItem);
                    menu.Items.Add(menuDelete);

                    return;
                }
                //活动图预置操作
                else if (((DataProperty)DataItem).SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
                {
                    //增加泳道
                    MenuItem menuAdd = new MenuItem();
                    menuAdd.Header = "添加泳道";
                    //增加子泳道
                    MenuItem menuAddChild = new MenuItem();
                    menuAddChild.Header = "添加子泳道";
                    if (element is VerticalSwimlane VerticalSwimlane)
                    {
                        bool iV = true;
                        // A lane that already has sublanes hides the add-sublane entry.
                        if (VerticalSwimlane.Sublanes.Length > 0)
                        {
                            menuAddChild.IsVisible = false;
                        }
                        string tleft = "左侧垂直泳道";
                        string tright = "右侧垂直泳道";
                        // typeId is passed to both CreateSibling and CreateSublane. The horizontal
                        // check below switches the labels and typeId together.
                        string typeId = "10685";

                        // This check sits inside the VerticalSwimlane branch, so only an element
                        // that is both a VerticalSwimlane and a HorizontalSwimlane reaches it.
                        if (element is global::MelveRel.DiagramMap.GarleRen.Element.Activity.HorizontalSwimlane)
                        {
                            iV = false;
                            tleft = "上方水平泳道";
                            tright = "下方水平泳道";
                            typeId = "10686";
                        }
                        MenuItem menu2 = new MenuItem();
                        menu2.Header = tleft;
                        // The tleft entry calls CreateSibling with false and the tright entry
                        // calls it with true. Between orientations only the labels, typeId and
                        // listed order differ.
                        menu2.Command = ReactiveCommand.Create(() =>
                        {
                            try
                            {
                                WholeCommandService.Instance().BeginTransactionCommandSet(tleft);
                                ((VerticalSwimlane)element).CreateSibling(false, typeId);
                            }
                            finally
                            {
                                WholeCommandService.Instance().EndTransactionCommandSet();
                            }

                        });

                        MenuItem menu1 = new MenuItem();
                        menu1.Header = tright;
                        menu1.Command = ReactiveCommand.Create(() =>
                        {
                            try
                            {
                                WholeCommandService.Instance().BeginTransactionCommandSet(tright);
                                ((VerticalSwimlane)element).CreateSibling(true, typeId);
                            }
                            finally
                            {
                                WholeCommandService.Instance().EndTransactionCommandSet();
                            }

                        });
                        // Vertical lanes list the tleft entry first; horizontal lanes list the
                        // tright entry first.
                        if (iV)
                        {
                            menuAdd.Items.Add(menu2);
                            menuAdd.Items.Add(menu1);
                        }
                        else
                        {
                            menuAdd.Items.Add(menu1);
                            menuAdd.Items.Add(menu2);
                        }

                        menuAddChild.Command = ReactiveCommand.Create(() =>
                        {

                            try
                            {
                                WholeCommandService.Instance().BeginTransactionCommandSet("添加子泳道");
                                // The type check runs after the command set is opened, and the
                                // finally block still closes it when the element is not a lane.
                                if (element is not VerticalSwimlane swimlane) return;
                                swimlane.CreateSublane(typeId);
                            }
                            finally
                            {
                                WholeCommandService.Instance().EndTransactionCommandSet();
                            }
                        }
                           );

                    }
                    //删除泳道
                    MenuItem menuDelete = new MenuItem();
                    menuDelete.Header = "删除泳道";
                    menuDelete.Command = ReactiveCommand.Create(() => {
                        try
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("删除泳道");
                            // Deletes the partition's tree node. Unlike region deletion, no map
                            // refresh call is made here.
                            ProductTreeServiceProxyer.Instance().DeleteTreeNode(DataItem);
                        }
                        finally
                        {
                            WholeCommandService.Instance().EndTransactionCommandSet();
                        }

                    });
                    menu.Items.Add(new Separator());
                    menu.Items.Add(menuAdd);
                    menu.Items.Add(menuAddChild);
                    menu.Items.Add(menuDelete);
                    return;
                }
                //条件预置操作
                else if (((DataProperty)DataItem).SchemaId.IsGeneralizationFrom("ConditionalNode".ToSchemaId()))
                {
                    MenuItem menuAdd = new MenuItem();
                    menuAdd.Header = "新增条款";

                    MenuItem menuDelete = new MenuItem();
                    menuDelete.Header = "删除条款";
                    if (element is ConditionalNode ConditionalNode)
                    {
                        Clause[] Clauses = ConditionalNode.Clauses;
                        if (Clauses != null && Clauses.Length > 0)
                        {
                            // When the last clause is an else clause, clicking the add entry
                            // creates an ordinary clause directly. Otherwise the add entry offers
                            // a choice between an ordinary clause and an else clause.
                            if (Clauses.LastOrDefault().IsElseClause)
                            {
                                menuAdd.Click += (a, b) =>
                                {
                                    CreateClause(DataItem, false);
                                };
                            }
                            else
                            {


                                MenuItem newClause = new MenuItem();
                                newClause.Header = "条款";
                                newClause.Command = ReactiveCommand.Create(() =>
                                {
                                    CreateClause(DataItem, false);
                                });

                                MenuItem elseClause = new MenuItem();
                                elseClause.Header = "else clause";
                                elseClause.Command = ReactiveCommand.Create(() =>
                                {
                                    CreateClause(DataItem, true);
                                });

                                menuAdd.Items.Add(newClause);
                                menuAdd.Items.Add(elseClause);

                            }
                            // Delete entries are numbered from 1 in clause order. For example,
                            // three clauses give the labels 条款1, 条款2 and 条款3.
                            int iInde = 1;
                            foreach (Clause clause in Clauses)
                            {
                                MenuItem newClause = new MenuItem();
                                newClause.Header = "条款" + iInde.ToString();

                                // Each handler captures its own clause and looks up that clause's
                                // data item by BusinessId in the current work. If the lookup
                                // fails, the click does nothing and no command set is opened.
                                newClause.Click += (a, b) =>
                                {
                                    DataItem ClauseDataItem;
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(clause.BusinessId, out ClauseDataItem))
                                    {
                                        try
                                        {
                                            WholeCommandService.Instance().BeginTransactionCommandSet("删除条款");
                                            ProductTreeServiceProxyer.Instance().DeleteTreeNode(ClauseDataItem);
                                        }
                                        finally
                                        {
                                            WholeCommandService.Instance().EndTransactionCommandSet();
                                        }

                                    }
                                };
                                menuDelete.Items.Add(newClause);
                                iInde = iInde + 1;
                            }
                        }
                        else
                        {
                            // With no clauses, both add choices are offered and the delete entry
                            // is disabled.
                            MenuItem newClause = new MenuItem();
                            newClause.Header = "条款";
                            newClause.Command = ReactiveCommand.Create(() =>
                            {
                                CreateClause(DataItem, false);
                            });

                            MenuItem elseClause = new MenuItem();
                            elseClause.Header = "else clause";
                            elseClause.Command = ReactiveCommand.Create(() =>
                            {
                                CreateClause(DataItem, true);
                            });

                            menuAdd.Items.Add(newClause);
                            menuAdd.Items.Add(elseClause);
                            menuDelete.IsEnabled = false;
                        }
                    }
                    // If the element is not a ConditionalNode shape, both entries are still added,
                    // with no items and no handler.
                    menu.Items.Add(new Separator());
                    menu.Items.Add(menuAdd);
                    menu.Items.Add(menuDelete);
                    return;
                }
                //组合片段和交互使用预置操作
                else if (((DataProperty)DataItem).SchemaId.IsGeneralizationFrom("CombinedFragment".ToSchemaId()) || ((DataProperty)DataItem).SchemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId()))
                {
                    //覆盖的生命线
                    MenuItem CoveredLife = new MenuItem();
                    // Combined fragments and interaction uses get a single entry that runs
                    // CoveredLifeLines for the data item and its element inside its own command
                    // set.
                    CoveredLife.Header = "覆盖的生命线";
                    CoveredLife.Command = ReactiveCommand.Create(() => {
                        try
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("覆盖的生命线");
                            CoveredLifeLines(DataItem, element);
                        }
                        finally
                        {
                            WholeCommandService.Instance().EndTransactionCommandSet();
                        }
                    });
                    menu.Items.Add(new Separator());
                    menu.Items.Add(CoveredLife);

                    return;
                }
                else if (((DataProperty)DataItem).SchemaId.IsGeneralizationFrom("Port".ToSchemaId()) || ((DataProperty)DataItem).SchemaId.IsGeneralizationFrom("Pin".ToSchemaId()))
                {
                    ElementItem elementItem;
                    // Ports and pins need both a non-empty TypeID and an ElementItem for the
                    // shape. Without them, this last branch adds nothing, not even a separator.
                    if (element.TypeID != string.Empty && element.TryGetElementItem(out elementItem))
                    {
                        MenuItem menuShowName = new MenuItem();
                        menuShowName.Header = "显示名称";
                        // On a canvas with BaseReadable permission, the display entries are shown
                        // but disabled.
                        menuShowName.IsEnabled = CurrentCanvas.PermissionType != PermissionType.BaseReadable;
                        menuShowName.Click += (sender, e) =>
                        {
                            // Stores the inverse of the checked state set when the menu was built,
                            // as a bool string in the element's Mark. It then recomputes the
                            // caption so the canvas text changes.
                            elementItem.Mark["ShowName"] = (!menuShowName.IsChecked).ToString();
                            CurrentCanvas.TriggerTextChanged(element, DataItem.GetCaptionOfMapElement(elementItem));
                        };

                        MenuItem menuShowType = new MenuItem();
                        menuShowType.Header = "显示类型";
                        menuShowType.IsEnabled = CurrentCanvas.PermissionType != PermissionType.BaseReadable;
                        menuShowType.Click += (sender, e) =>
                        {
                            elementItem.Mark["ShowType"] = (!menuShowType.IsChecked).ToString();
                            CurrentCanvas.TriggerTextChanged(element, DataItem.GetCaptionOfMapElement(elementItem));
                        };

                        string ShowName;
                        // A missing ShowName mark means the name is shown, so the entry starts
                        // checked. A mark that does not parse as a bool leaves IsChecked at its
                        // default.
                        if (elementItem.Mark.TryGetValue("ShowName", out ShowName))
                        {
                            bool onn;
                            if (bool.TryParse(ShowName, out onn))
                            {
                                menuShowName.IsChecked = onn;
                            }
                        }
                        else
                        {
                            menuShowName.IsChecked = true;
                        }
                        // The checked state is also shown as a check-mark icon, which is null when
                        // the entry is unchecked.
                        menuShowName.Icon = !menuShowName.IsChecked ? null : new Image
                        {
                            Source = new Bitmap("Images/Assets/打钩.png")
                        };

                        string ShowType;
                        // ShowType follows the same default and parsing rules as ShowName, and its
                        // icon is chosen the same way below.
                        if (elementItem.Mark.TryGetValue("ShowType", out ShowType))
                        {
                            bool onn;
                            if (bool.TryParse(ShowType, out onn))
                            {
                                menuShowType.IsChecked = onn;
                            }
                        }
                        else
                        {
                            menuShowType.IsChecked = true;
                        }
                        menuShowType.Icon = !menuShowType.IsChecked ? null : new Image
                        {
                            Source = new Bitmap("Images/Assets/打钩.png")
                        };

                        menu.Items.Add(new Separator());
                        menu.Items.Add(menuShowName);
                        menu.Items.Add(menuShowType);
                    }

                }
            }
        }
    }
}
