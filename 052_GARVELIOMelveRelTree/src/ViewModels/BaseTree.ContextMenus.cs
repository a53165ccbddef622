/*
 * Builds the right-click context menus for tree nodes, with one builder for a single node and one
 * for a multi-selection. Each builder turns the tree entities into data items with
 * TransfromDataItem and asks MenuGenerator for submenus that depend on the schema. It then adds
 * fixed items whose enabled state comes from IsEnableBy and the IsAllow checks. Those checks run
 * once, when the menu is built, and Observable.Return wraps each result as a fixed can-execute
 * value. The single-node builder also posts CurrentDataProperties to the UI thread and finally
 * passes the finished menu to PreMessage.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using ReactiveUI;
using GARVELIO.MelveRel.Command;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.UI;
using static Ursa.Common.UrsaConsts;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.ORM;
using Ursa.Controls;
using System;
using DynamicData;
using DynamicData.Binding;
using Ursa.Controls.AggregatedDialog;

using GARVELIO.MelveRel.UI.MenuGenerator;
using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;
namespace GARVELIO.MelveRel.Tree.ViewModels;

public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
{
   /// <summary>
    /// 创建节点菜单
    /// </summary>
    public ContextMenu? CreateMenuForSingleNode(MTreeNodeEntity entity
        , PixelPoint point = new PixelPoint())
    {
        // When the entity converts to no data item, an empty menu is returned, not null, so
        // callers still get a menu object with no entries.
        var contextMenu = new ContextMenu();
        var data = entity.TransfromDataItem();
        if (data == null)
        {
            return contextMenu;
        }

        // The creation, history and application-file submenus are offered only when IsOperateData
        // allows it; the property, locate and edit items below are added either way.
        if (IsOperateData(entity))
        {
            // Items derived from Diagram get no individual or class-diagram creation menus; these
            // two pass the click point and mark the call as coming from node creation.
            if (!data.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId()))
            {
                contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.ActualIndividual, data, point, InvokeSource.NodeCreation));
                contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.ClassDiagram, data, point, InvokeSource.NodeCreation));
            }
            // Items derived from AttachedFile get no Product submenu.
            if (!data.SchemaId.IsGeneralizationFrom("AttachedFile".ToSchemaId()))
            {
                contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.Product, data, point));
            }

            // The history submenu is added only in ModelHistory project mode and when the node's
            // state is not Deleted.
            if (DataStorageService.Instance().ProjectMode == ProjectMode.ModelHistory &&
                entity.State != ProductTreeNodeState.Deleted)
            {
                var historyMenu = MenuGenerator.Instance().GenerateMenu(MenuType.History, data);
                contextMenu.Items.Add(historyMenu);
                // The history submenu is added even when it is empty, but the separator after it
                // appears only when it has entries.
                if (historyMenu.Items.Count > 0) contextMenu.Items.Add(new Separator());
            }

            // The new application file submenu needs the item to derive from neither Diagram nor
            // AttachedFile.
            if (!data.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId()) &&
                !data.SchemaId.IsGeneralizationFrom("AttachedFile".ToSchemaId()))
                contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.NewApplicationFile, data));
            // The Create submenu is added only when it has at least one entry, so an empty submenu
            // never shows.
            var creates = MenuGenerator.Instance().GenerateMenu(MenuType.Create, data);
            if(creates.Items.Count > 0)
            {
                contextMenu.Items.Add(creates);
            }
            contextMenu.Items.Add(new Separator());
        }

        // The property item is always present, whatever the node's kind or state.
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "属性",
            Icon = new Image() { Source = new Bitmap("Images/Assets/属性.png") },
            Command = ReactiveCommand.Create(() => OpenProperty(data)),
            InputGesture = KeyBindingManager.GetKeyGesture("属性")
        });
        contextMenu.Items.Add(new Separator());

        contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.Undefined, data));

        // Only one locate item is visible at a time, chosen by CurrentTreeKey. In the Diagram or
        // Structure tree, this item shows and is enabled only if the node also exists in the
        // Central tree.
        contextMenu.Items.Add(new MenuItem
        {
            Header = "在工程模型中定位",
            Icon = new Image { Source = new Bitmap("Images/Assets/工程模型.png") },
            IsVisible = CurrentTreeKey == "Diagram" || CurrentTreeKey == "Structure",
            Command = ReactiveCommand.Create<bool>(() =>
            {
                if (data?.Id != null) ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id, "Central");
                return true;
            }, Observable.Return(ProductTreeServiceProxyer.Instance().IsExistTreeNode(data?.Id, "Central")))
        });
        // The opposite direction: shown only in the Central tree, and enabled only when the same
        // id exists in the Diagram tree.
        contextMenu.Items.Add(new MenuItem
        {
            Header = "在图表模型中定位",
            Icon = new Image { Source = new Bitmap("Images/Assets/图表模型.png") },
            IsVisible = CurrentTreeKey == "Central",
            Command = ReactiveCommand.Create<bool>(() =>
            {
                if (data?.Id != null) ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id, "Diagram");
                return true;
            }, Observable.Return(ProductTreeServiceProxyer.Instance().IsExistTreeNode(data.Id, "Diagram")))
        });

        contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.Units, data));

        contextMenu.Items.Add(new Separator());
        // The move commands take no node argument, and IsAllowMoveUp and IsAllowMoveDown are read
        // once here, so they do not update while the menu is open.
        contextMenu.Items.Add(new MenuItem
        {
            Header = "上移",
            Icon = new Image { Source = new Bitmap("Images/Assets/上移.png") },
            Command = ReactiveCommand.Create(MoveUpNode, Observable.Return(IsAllowMoveUp())),
        });
        contextMenu.Items.Add(new MenuItem
        {
            Header = "下移",
            Icon = new Image { Source = new Bitmap("Images/Assets/下移.png") },
            Command = ReactiveCommand.Create(MoveDownNode, Observable.Return(IsAllowMoveDown())),
        });

        // The sync-state submenu appears only for nodes that IsEnableBy accepts.
        if (IsEnableBy(entity))
        {
            contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.SyncState, data));
        }
        contextMenu.Items.Add(new Separator());

        var stereotypeMenu = MenuGenerator.Instance().GenerateMenu(MenuType.StereoType, data);
        // The stereotype submenu is always shown, but it is greyed out unless the node is enabled
        // and the generator returned at least one stereotype.
        stereotypeMenu.IsEnabled = IsEnableBy(entity) && stereotypeMenu.Items.Count > 0;
        stereotypeMenu.Icon = new Image { Source = new Bitmap("Images/Assets/构造型.png") };
        contextMenu.Items.Add(stereotypeMenu);

        contextMenu.Items.Add(new Separator());
        // Rename needs two checks to pass: IsEnableBy sets the item's IsEnabled, and IsAllowRename
        // sets the command's can-execute value.
        contextMenu.Items.Add(new MenuItem()
        {
            IsEnabled = IsEnableBy(entity),
            Header = "重命名",
            Icon = new Image() { Source = new Bitmap("Images/Assets/重命名.png") },
            Command = ReactiveCommand.Create(() => Rename(data), Observable.Return(IsAllowRename(data))),
            InputGesture = KeyBindingManager.GetKeyGesture("重命名")
        });
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "复制",
            Icon = new Image() { Source = new Bitmap("Images/Assets/复制.png") },
            Command = ReactiveCommand.Create(CopyTreeNode, Observable.Return(IsAllowCopy(data))),
            InputGesture = KeyBindingManager.GetKeyGesture("复制")
        });
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "剪切",
            IsEnabled = IsEnableBy(entity),
            Icon = new Image() { Source = new Bitmap("Images/Assets/剪切.png") },
            Command = ReactiveCommand.Create(CutTreeNode, Observable.Return(IsAllowCut(data))),
            InputGesture = KeyBindingManager.GetKeyGesture("剪切")
        });
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "粘贴",
            IsEnabled = IsEnableBy(entity),
            Icon = new Image() { Source = new Bitmap("Images/Assets/粘贴.png") },
            Command = ReactiveCommand.Create(async () =>
            {
                // IsAllowPaste is checked again at execution, because the can-execute value was
                // fixed when the menu was built; the command's result is always false.
                if (IsAllowPaste(data))
                {
                    await PasteTreeNode(data);
                }
                return false;
            }, Observable.Return(IsAllowPaste(data))),
            InputGesture = KeyBindingManager.GetKeyGesture("粘贴")
        });

        // Delete first gathers the items that depend on this id and shows them in an OK/Cancel box
        // titled with the item's Value, or "此对象" when Value is null. The deletion runs only on OK.
        // A null id throws before any dialog opens.
        var delMenu = new MenuItem()
        {
            Header = "删除",
            IsEnabled = IsEnableBy(entity),
            Icon = new Image() { Source = new Bitmap("Images/Assets/删除.png") },
            Command = ReactiveCommand.CreateFromTask(async () =>
            {
                var id = data?.Id;

                Dictionary<string, List<string>>? dependInfo = null;
                if (id != null) dependInfo = GetDependentInfo(id);
                else throw new Exception();

                var result = await SysMessageBox.Show(delDependHyperLink(dependInfo), (data?.Value ?? "此对象") + "被其他对象引用", SysMessageBoxButtons.OkCancel);

                if (result == SysDialogResult.OK)
                {
                    // The shown properties are cleared before the node is unbound from its
                    // container.
                    CurrentDataProperties = null;

                    // The tree's delete selects the neighbour of the removed node, runs in one
                    // transaction command set and asks before removing a referenced project.
                    await disBindContaineredRelation(entity, data);
                }
            })
        };

        // The three ReqManager items are all built here, but each one is added to the menu only
        // under its own condition below.
        var exportToReqMenu = new MenuItem()
        {
            Header = "导出到ReqManager",
            IsEnabled = IsEnableBy(entity),
            Icon = new Image() { Source = new Bitmap("Images/Assets/导出Simulink.png") },
            Command = ReactiveCommand.Create(() =>
            {
                GlobalInterfaceController.Instance().MainViewOperate.ExportToORM();
            })
        };
        var refreshMenu = new MenuItem()
        {
            Header = "从ReqManager刷新",
            IsEnabled = IsEnableBy(entity),
            Icon = new Image() { Source = new Bitmap("Images/Assets/导出Simulink.png") },
            Command = ReactiveCommand.Create(() =>
            {
                GlobalInterfaceController.Instance().MainViewOperate.UpdateORMRequirement();
            })
        };
        var submitToReqMenu = new MenuItem()
        {
            Header = "提交到ReqManager",
            IsEnabled = IsEnableBy(entity),
            Icon = new Image() { Source = new Bitmap("Images/Assets/导出Simulink.png") },
            Command = ReactiveCommand.Create(() =>
            {
                GlobalInterfaceController.Instance().MainViewOperate.SubmitToORM();
            })
        };

        // Delete ends up enabled only when both IsEnableBy and IsAllowDelete hold; this can only
        // turn it off.
        if (!IsAllowDelete(entity))
            delMenu.IsEnabled = false;

        // Submit appears only on the node whose id equals the current work's project-mode key, and
        // only if either ORM token is non-empty. It is then forced enabled, overriding IsEnableBy.
        if (data.Id == SingleApp.Instance().CurrentWork.ProjectMode.Key)
        {
            if (!string.IsNullOrEmpty(ORMProxy.Instance()._token) || !string.IsNullOrEmpty(ORMProxy.Instance().token))
            {
                contextMenu.Items.Add(submitToReqMenu);
                submitToReqMenu.IsEnabled = true;
            }
        }

        // Exporting to the requirements server is offered on packages, once a token is held.
        if (data.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) &&
            (!string.IsNullOrEmpty(ORMProxy.Instance()._token) || !string.IsNullOrEmpty(ORMProxy.Instance().token)))
        {
            contextMenu.Items.Add(exportToReqMenu);
        }

        // Refresh needs a package with a non-empty DocumentID property and does not look at the
        // tokens; like submit, it is forced enabled once added.
        if (data.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) &&
            data.TryGetDataProperty("DocumentID", out var packageId) &&
            !string.IsNullOrEmpty(packageId.Value))
        {
            contextMenu.Items.Add(refreshMenu);
            refreshMenu.IsEnabled = true;
        }

        // Delete is added after the ReqManager items, so it follows them in the menu.
        delMenu.InputGesture = KeyBindingManager.GetKeyGesture("删除");
        contextMenu.Items.Add(delMenu);


        // State is tested as flags here, so a node carrying Deleted or FromSnapshot along with
        // other bits is excluded. The kind must derive from Package, the owner must not be that
        // fixed id, and the node must be enabled.
        if ((entity.State & ProductTreeNodeState.Deleted) != ProductTreeNodeState.Deleted &&
            (entity.State & ProductTreeNodeState.FromSnapshot) != ProductTreeNodeState.FromSnapshot &&
            entity.KindID.IsGeneralizationFrom("Package".ToSchemaId()) &&
            data.OwnerId != "SYDEVIK-20150326-QUALERA30-PROJECT" && IsEnableBy(entity))
        {
            contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.NewPackage, data));
        }

        // The simulation submenu and its leading separator are added only when the submenu has
        // entries; the null-conditional check treats missing items as empty.
        var menuSimulation = MenuGenerator.Instance().GenerateMenu(MenuType.Simulation, data);
        if (menuSimulation.Items?.Count > 0)
        {
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(menuSimulation);
        }

        // Posting queues the assignment on the UI thread, so CurrentDataProperties may change
        // after this method has already returned the menu.
        Dispatcher.UIThread.Post(() =>
         {
             CurrentDataProperties = data;
         });
        // PreMessage gets the menu only after every item is in place, along with the simulation
        // submenu, even when that submenu was not added.
        PreMessage(data, entity, contextMenu, menuSimulation);
        return contextMenu;
    }

    /// <summary>
    /// 创建节点菜单
    /// </summary>
    public ContextMenu FillMenuItemForMultiNode(List<MTreeNodeEntity> entities,
        PixelPoint point = new PixelPoint())
    {
        // The selection must be non-empty, because cut and delete read entities[0] while being
        // built.
        var contextMenu = new ContextMenu();
        var copyMenu = new MenuItem()
        {
            Header = "复制",
            Icon = new Image() { Source = new Bitmap("Images/Assets/复制.png") },
            Command = ReactiveCommand.Create(CopyTreeNode),
            InputGesture = KeyBindingManager.GetKeyGesture("复制")
        };
        // This IsEnabled value from the first node is overwritten below by the loop over the whole
        // selection.
        var disCutMenu = new MenuItem()
        {
            Header = "剪切",
            IsEnabled = IsEnableBy(entities[0]),
            Icon = new Image() { Source = new Bitmap("Images/Assets/剪切.png") },
            Command = ReactiveCommand.Create(CutTreeNode),
            InputGesture = KeyBindingManager.GetKeyGesture("剪切")
        };
        // The delete command captures the whole list and deletes it through BatchDelData, with no
        // dependency prompt.
        var delMenu = new MenuItem()
        {
            Header = "删除",
            IsEnabled = IsEnableBy(entities[0]),
            Icon = new Image() { Source = new Bitmap("Images/Assets/删除.png") },
            Command = ReactiveCommand.CreateFromTask(() => BatchDelData(entities)),
            InputGesture = KeyBindingManager.GetKeyGesture("删除")
        };

        contextMenu.Items.Add(new MenuItem()
        {
            Header = "构造型",
            Icon = new Image() { Source = new Bitmap("Images/Assets/构造型.png") },
            Command = ReactiveCommand.Create(() =>
            {
                // All selected items get stereotypes inside one transaction command set, so the
                // change forms a single command group; the click point is passed on to
                // AppliedStereotype.
                WholeCommandService.Instance().BeginTransactionCommandSet("构造型");
                var stereotypeTargets = new List<DataItem>();
                foreach (var node in entities)
                {
                    stereotypeTargets.Add(node.TransfromDataItem());
                }
                AppliedStereotype(point, stereotypeTargets);
                WholeCommandService.Instance().EndTransactionCommandSet("");
            })
        });

        // Copy copies the whole selection, so it is on only when every selected node allows it.
        // Cut and delete start disabled and turn on as soon as any one selected node allows them;
        // cut asks whether the node may be copied.
        copyMenu.IsEnabled = entities.All(o => IsAllowCopy(o.TransfromDataItem()));
        disCutMenu.IsEnabled = false;
        delMenu.IsEnabled = false;
        // The loop stops changing a flag once it is on. Example: with three nodes where only the
        // second passes IsAllowDelete, delete becomes enabled on the second pass and stays
        // enabled.
        foreach (var item in entities)
        {
            if (!disCutMenu.IsEnabled && IsAllowCopy(item.TransfromDataItem()))
            {
                disCutMenu.IsEnabled = true;
            }
            if (!delMenu.IsEnabled && IsAllowDelete(item))
            {
                delMenu.IsEnabled = true;
            }
        }
        contextMenu.Items.Add(copyMenu);
        contextMenu.Items.Add(disCutMenu);
        contextMenu.Items.Add(delMenu);
        // The generic submenu is built from the data items of every selected node through
        // GetMenuItemBy, not GenerateMenu.
        if (entities.Any())
        {
            var dataProperties = new List<DataItem>();
            foreach (var i in entities)
            {
                var data = i.TransfromDataItem();
                dataProperties.Add(data);
            }
            contextMenu.Items.Add(MenuGenerator.Instance().GetMenuItemBy(MenuType.Undefined, dataProperties));
        }
        return contextMenu;
    }


}
