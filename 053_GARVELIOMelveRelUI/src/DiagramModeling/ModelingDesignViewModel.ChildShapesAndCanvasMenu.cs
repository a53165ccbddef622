/*
 * Builds child shapes on a diagram shape from a tree of nested model entities, and builds the
 * right-click menu for the blank canvas area. AddChildMapsForShape looks up each entity in the
 * current work. It adds a child shape when the parent does not already hold one, then recurses
 * into the matching child with that entity's sub-entities. IsInHeritForm follows Generalization
 * links to decide whether a new child's caption gets a "^" prefix. CreateMenuForCancans reads
 * CurrentCanvas and CurrentMapsetModel when the menu is built. Its state-changing items wrap their
 * edits between BeginTransactionCommandSet and EndTransactionCommandSet on WholeCommandService.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using ReactiveUI;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI;
using GARVELIO.MelveRel.UI.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Security.Cryptography;
using Avalonia.Media;
using System.Reactive.Disposables;

using GARVELIO.MelveRel.UI.Lang;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    /// <summary>
    /// Walks the entity tree depth-first, one level per call, setting IsValid on every entity it
    /// visits.
    /// </summary>
    private void AddChildMapsForShape(IShape mapElement, List<NestedStructureEntity> subEntities)
    {
        // A null shape returns at once, so the IsValid flags of these sub-entities are left
        // exactly as the caller passed them.
        if (mapElement == null)
        {
            return;
        }

        // Existing children are indexed by their data item id so entities already shown are not
        // added twice; children without a data item are skipped, and a repeated id keeps the last
        // child seen.
        var existingChildMaps = mapElement.GetAttachElement();
        var dictionary = new Dictionary<string, IShape>();
        foreach (var item in existingChildMaps)
        {
            if (item.TryGetDataItem(out var outDataItem))
            {
                dictionary[outDataItem.Id] = item;
            }
        }
        foreach (var subEntity in subEntities)
        {
            // IsValid ends up true only when a new child shape is actually added here; an entity
            // that is already shown, missing from the work, or has no map type stays false.
            subEntity.IsValid = false;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(subEntity.Entity, out var dataItem))
            {
                // Adding also needs the parent shape's own data item, because the inheritance
                // check below starts from it.
                if (!dictionary.ContainsKey(subEntity.Entity) && mapElement.TryGetDataItem(out var outDataItem))
                {
                    var maptype = GetMapTypeBySchemaId(dataItem.SchemaId);
                    // A schema with no map type gets no child shape, but the recursion further
                    // down still runs for it.
                    if (!string.IsNullOrEmpty(maptype))
                    {
                        var flag = string.Empty;
                        // The "^" prefix marks a child whose owner is reached from the parent
                        // through a chain of generalizations.
                        if (IsInHeritForm(outDataItem, dataItem.OwnerId)) { flag = "^"; }
                        PropertyItem newMapProp = new PropertyItem(dataItem.Id, dataItem.Value, $"{flag}{dataItem.GetCaptionOfMapElement()}") { TypeID = maptype };
                        // Ports are refreshed with PrependPort, and every other kind goes through
                        // the None refresh; only ports then get a direction applied.
                        if (dataItem.SchemaId.IsGeneralizationFrom(((string)"Port").ToSchemaId()))
                        {
                            mapElement.RefreshMapElement(MapRefreshFirstType.PrependPort, MapRefreshSecondType.None, new[] { newMapProp });
                            // If the property access service cannot be resolved, the port is added
                            // without any direction refresh.
                            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var instance))
                            {
                                var proDirection = instance.GetDataPropertyBy(dataItem, "direction");
                                // An explicit direction property takes priority; if it exists but
                                // is empty, no direction is applied and the type-based fallback
                                // below is not tried.
                                if (proDirection != null)
                                {
                                    if (!string.IsNullOrEmpty(proDirection.Value))
                                    {
                                        dataItem.RefreshMapElement(MapRefreshFirstType.ModifyDirection, MapRefreshSecondType.None, new[] { new PropertyItem("", "", ConvertToByDirection(proDirection.Value).ToString()) });
                                    }
                                }
                                else
                                {
                                    // Fallback used only when there is no direction property: the
                                    // port's "type" must point to an item in the work that
                                    // generalizes from Block, and the port direction is taken from
                                    // that block.
                                    if (dataItem.TryGetDataProperty("type", out var proType) && SingleApp.Instance().CurrentWork.TryGetDataItem(proType.Value, out var tyepdataItem) && tyepdataItem.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()))
                                    {
                                        var direction = instance.GetPortDirectionByType(tyepdataItem.Id);
                                        var dir = direction;
                                        // A conjugated port swaps in and out; for example, a block
                                        // direction "in" with isConjugated "true" gives "out". Any
                                        // other direction value passes through unchanged, and an
                                        // unparseable isConjugated counts as not conjugated.
                                        if (dataItem.TryGetDataProperty("isConjugated", out var proConjugated) && bool.TryParse(proConjugated.Value, out var isConjugated) && isConjugated)
                                        {
                                            if (direction == "in")
                                            {
                                                dir = "out";
                                            }
                                            else if (direction == "out")
                                            {
                                                dir = "in";
                                            }
                                        }
                                        // An empty direction from the block leaves the port's
                                        // direction untouched.
                                        if (!string.IsNullOrEmpty(dir))
                                        {
                                            dataItem.RefreshMapElement(MapRefreshFirstType.ModifyDirection, MapRefreshSecondType.None, new[] { new PropertyItem("", "", ConvertToByDirection(dir).ToString()) });
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            mapElement.RefreshMapElement(MapRefreshFirstType.None, MapRefreshSecondType.None, new[] { newMapProp });
                        }
                        subEntity.IsValid = true;
                    }
                }
                // The child list is read again here so a child added just above is found. The
                // recursion runs for every entity present in the work, whether it was newly added
                // or already shown, and stops at the first child whose id matches.
                foreach (var childMap in mapElement.GetAttachElement())
                {
                    if (childMap.TryGetDataItem(out var childMapDataItem) && childMapDataItem.Id == dataItem.Id)
                    {
                        AddChildMapsForShape(childMap, subEntity.SubEntities);
                        break;
                    }
                }
            }
        }
    }

    //判断是否在继承形式中
    private bool IsInHeritForm(DataItem dataItemA, string dataItemB)
    {
        // Returns true when dataItemB is the target of some Generalization reached from the start
        // id. For example, with A→B and B→C and dataItemB = C, action(A) sees B ≠ C, calls
        // action(B), and that finds C.
        Func<string, bool> action = null!;
        // The lambda is declared first and assigned afterwards so it can call itself recursively.
        // Each id is walked once, so a cycle of generalizations ends the walk.
        HashSet<string> visitedIds = new HashSet<string>();
        action = (sourceId) =>
        {
            // The visited set is shared by the whole walk, so an id reached along two paths is
            // expanded only once.
            if (!visitedIds.Add(sourceId))
                return false;
            // Only items whose source is the current id are examined, and of those only the ones
            // generalizing from Generalization are followed.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(sourceId, out List<DataItem> proGeneralization))
            {
                foreach (var item in proGeneralization)
                {
                    if (item.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId()))
                    {
                        // A direct match is checked before going deeper, so a match one link away
                        // never triggers a further walk.
                        if (item.TargetId == dataItemB)
                            return true;
                        if (action(item.TargetId))
                            return true;
                    }
                }
            }
            return false;
        };
        //参数
        if (dataItemA.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()) && dataItemA.TryGetDataProperty("type", out var proType))
        {
            // For a Property that carries a "type" property, the walk starts from the type id. Any
            // other item, including a Property without "type", starts from its own id at the next
            // return.
            return action(proType.Value);
        }
        else
        {
            return action(dataItemA.Id);
        }
    }

    /// <summary>
    /// 空白区域右键菜单
    /// </summary>
    public ContextMenu CreateMenuForCancans()
    {
        // Check marks, icons and enabled states are captured once here, so the menu must be
        // rebuilt to show later changes.
        ContextMenu menu = new ContextMenu();
        menu.Items.Add(new MenuItem()
        {
            Header = Strings.Properties,
            Icon = new Image()
            {
                Source = new Bitmap("Images/Assets/属性.png")
            },
            Command = ReactiveCommand.Create(() =>
            {
                // Opens the property form for the current diagram on its Map tab.
                GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(CurrentMapsetModel, PropertyTabType.Map);
            })
        }); menu.Items.Add(new Separator());
        var menuShowDGrid = new MenuItem()
        {
            Header = Strings.Show_Raster,
        };
        menuShowDGrid.IsChecked = CurrentCanvas.ShowGrid;
        // Canvases with Read permission show the option disabled.
        menuShowDGrid.IsEnabled = CurrentCanvas.PermissionType != PermissionType.Read;
        menuShowDGrid.Icon = menuShowDGrid.IsChecked ? new Image() { Source = new Bitmap("Images/Assets/打钩.png") } : null;
        menuShowDGrid.Click += (sender, e) =>
        {
            // The toggle sits between Begin and End so the grid change is recorded as one named
            // transaction command set.
            WholeCommandService.Instance().BeginTransactionCommandSet(MenuTextHelper.ModifyTxt(nameof(Strings.Show_Raster)));
            CurrentCanvas.ShowGrid = !CurrentCanvas.ShowGrid;
            WholeCommandService.Instance().EndTransactionCommandSet();
        };
        
        menu.Items.Add(menuShowDGrid);
        var menuShowBorder = new MenuItem()
        {
            Header = Strings.Show_the_diagram_frame,
        };
        menuShowBorder.IsChecked = CurrentCanvas.ShowBorder;
        menuShowBorder.IsEnabled = CurrentCanvas.PermissionType != PermissionType.Read;
        menuShowBorder.Icon = menuShowBorder.IsChecked ? new Image() { Source = new Bitmap("Images/Assets/打钩.png") } : null;
        menuShowBorder.Click += (sender, e) =>
        {
            // Same pattern as the grid toggle, applied to the diagram frame.
            WholeCommandService.Instance().BeginTransactionCommandSet(MenuTextHelper.ModifyTxt(nameof(Strings.Show_the_diagram_frame)));
            CurrentCanvas.ShowBorder = !CurrentCanvas.ShowBorder;
            WholeCommandService.Instance().EndTransactionCommandSet();
        };
        menu.Items.Add(menuShowBorder);
        var menuCanvasInfo = new MenuItem()
        {
            Header = Strings.Show_diagram_information,
        };
        // The diagram-information item reflects whether the info table is currently visible on the
        // canvas.
        menuCanvasInfo.IsChecked = CurrentCanvas.GetTableVisible();
        menuCanvasInfo.IsEnabled = CurrentCanvas.PermissionType != PermissionType.Read;
        menuCanvasInfo.Icon = menuCanvasInfo.IsChecked ? new Image() { Source = new Bitmap("Images/Assets/打钩.png") } : null;
        menuCanvasInfo.Click += (sender, e) =>
        {
            WholeCommandService.Instance().BeginTransactionCommandSet(MenuTextHelper.ModifyTxt(nameof(Strings.Show_diagram_information)));
            // The transaction is opened before the table is created, so creating the fields and
            // changing visibility fall into the same command set. The table is built only the
            // first time and reused afterwards.
            if (CurrentCanvas.TableIsExist() == false)
            {
                var authorString = string.Empty;
                var createDateString = string.Empty;
                var modifyDateString = string.Empty;
                // A missing Author, Creation date or Modification date property leaves the
                // matching field empty rather than failing.
                if (CurrentMapsetModel.TryGetDataProperty("Author", out var authorProp))
                {
                    authorString = authorProp.Value;
                }
                if (CurrentMapsetModel.TryGetDataProperty("Creation date", out var createDateProp))
                {
                    createDateString = createDateProp.Value;
                }
                if (CurrentMapsetModel.TryGetDataProperty("Modification date", out var modifyDateProp))
                {
                    modifyDateString = modifyDateProp.Value;
                }
                // Four fields are added; only DiagramName and ModifyDate are marked RealtimeValue,
                // while Author and CreationDate keep the value copied here.
                CurrentCanvas.AddTableField([
                    new TableField()
                    {
                        FriendName = "图名称",
                        Name = "DiagramName",
                        Value = CurrentMapsetModel.Value,
                        RealtimeValue = true,
                    },
                    new TableField()
                    {
                        FriendName = "作者",
                        Name = "Author",
                        Value = authorString,
                        RealtimeValue = false,
                    },
                    new TableField()
                    {
                        FriendName = "创建日期",
                        Name = "CreationDate",
                        Value = createDateString,
                        RealtimeValue = false,
                    },
                    new TableField()
                    {
                        FriendName = "修改日期",
                        Name = "ModifyDate",
                        Value = modifyDateString,
                        RealtimeValue = true,
                    }
                    ]);
            }

            // The check state captured at build time serves as the old value and its negation as
            // the new value. The same flip is recorded on the map set, on the diagram, on the
            // canvas, and then in Mark, in that order.
            BusinessCommandService.Instance().ExecuteCommand(new ModifyMapSetInfoCommand(CurrentMapsetModel, menuCanvasInfo.IsChecked.ToString(), (!menuCanvasInfo.IsChecked).ToString(), MapsetInfoFieldID.ShowDiagramInfo));
            BusinessCommandService.Instance().ExecuteCommand(new ModifyDiagramCommand(CurrentMapsetModel, MapsetInfoFieldID.ShowDiagramInfo, menuCanvasInfo.IsChecked.ToString(), (!menuCanvasInfo.IsChecked).ToString()));
            CurrentCanvas.SetTableVisible(!menuCanvasInfo.IsChecked);
            CurrentMapsetModel.Mark[MapsetInfoFieldID.ShowDiagramInfo] = (!menuCanvasInfo.IsChecked).ToString();
            WholeCommandService.Instance().EndTransactionCommandSet();
        };
        menu.Items.Add(menuCanvasInfo);
        // The display-elements option is offered only for use case, construction log book and
        // activity diagrams.
        if (DiagramObject.BaseType == UMLDiagramType.UseCaseDiagram || DiagramObject.BaseType == UMLDiagramType.ConstructionLogBookDiagram || DiagramObject.BaseType == UMLDiagramType.ActivityDiagram)
        {
            menu.Items.Add(new Separator());
            menu.Items.Add(new MenuItem()
            {
                Header = Strings.Displayed_elements,
                Icon = new Image()
                {
                    Source = new Bitmap("Images/Assets/显示元素.png")
                },
                IsEnabled = CurrentCanvas.PermissionType != PermissionType.Read,
                Command = ReactiveCommand.Create(async () =>
                {
                    // The diagram's owner must exist in the current work; otherwise the command
                    // does nothing.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(CurrentMapsetModel.OwnerId, out var dataItem))
                    {
                        var windowService = CommonServiceProvider.GetService<IWindowService>();
                        var vm = new DisplayMapElementViewModel();
                        List<NestedStructureEntity> displayEntity;
                        // Activity diagrams pass only ActivityParameterNode shapes as the
                        // already-displayed set, while other types pass the full set from
                        // GetDisplayMaps.
                        if (DiagramObject.BaseType == UMLDiagramType.ActivityDiagram)
                        {
                            var list = GetDisplayMaps("ActivityParameterNode".ToSchemaId());
                            vm.SetExistData(list.ToArray());
                        }
                        else
                        {
                            var list = GetDisplayMaps();
                            vm.SetExistData(list.ToArray());
                        }
                        vm.InitData(dataItem, false);
                       
                        // Waits for the dialog; a null or empty selection leaves the diagram
                        // unchanged and opens no transaction.
                        displayEntity = await windowService.ShowWindow<List<NestedStructureEntity>>(vm);
                        if (displayEntity?.Count > 0)
                        {
                            // Everything DisplayElements does for the chosen entities is grouped
                            // into one transaction command set.
                            WholeCommandService.Instance().BeginTransactionCommandSet(MenuTextHelper.ModifyTxt(Strings.Displayed_elements));
                            ((IDiagramOperate)this).DisplayElements(displayEntity);
                            WholeCommandService.Instance().EndTransactionCommandSet();
                        }
                    }

                })
            });;
        }

        menu.Items.Add(new Separator());
        menu.Items.Add(new MenuItem()
        {
            Header = Strings.Locate_the_project_model,
            Icon = new Image()
            {
                Source = new Bitmap("Images/Assets/工程模型.png")
            },
            Command = ReactiveCommand.Create(() =>
            {
                // Locates the current diagram in the central project tree view.
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(CurrentMapsetModel.Id,ProductTreeViewLocation.Central.ToString());
            })
        });
        menu.Items.Add(new MenuItem()
        {
            Header = Strings.Locate_in_the_chart_structure,
            Icon = new Image()
            {
                Source = new Bitmap("Images/Assets/图表模型.png")
            },
            Command = ReactiveCommand.Create(() =>
            {
                // Locates the same diagram id in the diagram structure tree view instead.
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(CurrentMapsetModel.Id,ProductTreeViewLocation.Diagram.ToString());
            })
        });
        // The simulation item appears only when the diagram is in the current work and the
        // quick-simulation check exists and returns true; a null check adds no item.
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(CurrentMapsetModel.Id,out var currentDiagram)&&SimulationDiagramService.Instance.IsAllowQuickSimulationHandel?.Invoke(currentDiagram) == true)
        {
            menu.Items.Add(new MenuItem()
            {
                Header = Strings.Simulation,
                Icon = new Image()
                {
                    Source = new Bitmap("Images/Assets/编译仿真.png")
                },
                Command = ReactiveCommand.Create(() =>
                {
                    GlobalInterfaceController.Instance().MainViewOperate.ShowOperateArea(OperateAreaType.Simulation);
                    // The simulation area is shown first, then the init handler runs for this
                    // diagram if one is set.
                    SimulationDiagramService.Instance.SimulationInitHandel?.Invoke(currentDiagram,null);
                })
            });
        }
        return menu;       
    }
}
