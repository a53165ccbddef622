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
        var contextMenu = new ContextMenu();
        var data = entity.TransfromDataItem();
        if (data == null)
        {
            return contextMenu;
        }

        if (IsOperateData(entity))
        {
            // Diagram nodes get no individual or class-diagram creation entries, and attached
            // files get no product entry.
            if (!data.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId()))
            {
                contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.ActualIndividual, data, point, InvokeSource.NodeCreation));
                contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.ClassDiagram, data, point, InvokeSource.NodeCreation));
            }
            if (!data.SchemaId.IsGeneralizationFrom("AttachedFile".ToSchemaId()))
            {
                contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.Product, data, point));
            }

            // The history menu only shows in model-history mode and never for a node already
            // marked deleted; its separator is added only when it has entries.
            if (DataStorageService.Instance().ProjectMode == ProjectMode.ModelHistory &&
                entity.State != ProductTreeNodeState.Deleted)
            {
                var historyMenu = MenuGenerator.Instance().GenerateMenu(MenuType.History, data);
                contextMenu.Items.Add(historyMenu);
                if (historyMenu.Items.Count > 0) contextMenu.Items.Add(new Separator());
            }

            if (!data.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId()) &&
                !data.SchemaId.IsGeneralizationFrom("AttachedFile".ToSchemaId()))
                contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.NewApplicationFile, data));
            var creates = MenuGenerator.Instance().GenerateMenu(MenuType.Create, data);
            if(creates.Items.Count > 0)
            {
                contextMenu.Items.Add(creates);
            }
            contextMenu.Items.Add(new Separator());
        }

        contextMenu.Items.Add(new MenuItem()
        {
            Header = "属性",
            Icon = new Image() { Source = new Bitmap("Images/Assets/属性.png") },
            Command = ReactiveCommand.Create(() =>
            {
                // System nodes open as system files and all others as cloud files.
                PropertyViewModel.EntityType = entity.NodeType == (int)DatabaseType.System ? ProductTreeEntityType.SystemFile : ProductTreeEntityType.CloudFile;
                PropertyViewModel.Data = data;
                // Any property load still running is cancelled before a new one starts, so an
                // older load cannot fill the panel over the new data.
                PropertyViewModel.CancellationTokenSource?.Cancel();
                PropertyViewModel.CancellationTokenSource = new CancellationTokenSource();
                PropertyViewModel.ReLoadProperty(PropertyViewModel.CancellationTokenSource.Token);
                PropertyViewModel.DataInfo = $"{data.Name} 属性列表";
                PropertyViewModel.IsEdit = false;
                DockViewModel.Instance().ToolViewContainerDoc.ActiveItem = PropertyViewModel;
            }),
            InputGesture = KeyBindingManager.GetKeyGesture("属性")
        });
        contextMenu.Items.Add(new Separator());

        contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.Undefined, data));

        contextMenu.Items.Add(new MenuItem
        {
            Header = "在工程模型中定位",
            Icon = new Image { Source = new Bitmap("Images/Assets/工程模型.png") },
            IsVisible = CurrentTreeKey == "Diagram" || CurrentTreeKey == "Structure",
            Command = ReactiveCommand.Create<bool>(() =>
            {
                // Locating in the other tree is enabled only when the node exists there; the check
                // is made once, when the menu is built.
                if (data?.Id != null) ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id, "Central");
                return true;
            }, Observable.Return(ProductTreeServiceProxyer.Instance().IsExistTreeNode(data?.Id, "Central")))
        });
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

        if (IsEnableBy(entity))
        {
            contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.SyncState, data));
        }
        contextMenu.Items.Add(new Separator());

        contextMenu.Items.Add(new MenuItem
        {
            IsEnabled = IsEnableBy(entity),
            Header = "构造型",
            Icon = new Image { Source = new Bitmap("Images/Assets/构造型.png") },
            Command = ReactiveCommand.Create(() =>
            {
                var menu = MenuGenerator.Instance().GenerateMenu(MenuType.StereoType, data);
                menu.Open();
            }),
        });

        contextMenu.Items.Add(new Separator());
        contextMenu.Items.Add(new MenuItem()
        {
            IsEnabled = IsEnableBy(entity),
            Header = "重命名",
            Icon = new Image() { Source = new Bitmap("Images/Assets/重命名.png") },
            Command = ReactiveCommand.Create(() =>
            {
                PropertyViewModel.Data = data;
                PropertyViewModel.Name = data.Name;
                var header = PropertyViewModel.Columns.First(c => c.Header() == "名称");
                PropertyViewModel.SelectedColumn = header;
                PropertyViewModel.IsEdit = true;
                // The rename is carried out through the property panel's name column; the panel
                // must already have a column headed "名称", or First throws.
                PropertyViewModel.PropertyValueEditor1Commit += (s, e) =>
                {
                    PropertyViewModel.IsEdit = false;
                    // The handler clears itself after the first commit, so a later edit does not
                    // rename this node again.
                    PropertyViewModel.PropertyValueEditor1Commit = null;
                    if (e is Row row)
                    {
                        // Only the first row of the property list is treated as the name; edits to
                        // other rows do not rename the node.
                        if (PropertyViewModel.DataList.IndexOf(row) == 0 && _currentTreeData != null)
                        {
                            var currTreeData = _currentTreeData;
                            if (!string.Equals(currTreeData.Name, row.Value as string))
                            {
                                currTreeData.Name = row.Value as string;
                                _ = ProductTreeServiceProxyer.Instance().ModefyDataNameAsync(currTreeData, default(CancellationToken));
                            }
                        }
                    }
                };

            }, Observable.Return(IsAllowRename(data))),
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
                // Paste is checked again when invoked, because the enabled state was fixed when
                // the menu was built.
                if (IsAllowPaste(data))
                {
                    await PasteTreeNode(data);
                }
                return false;
            }, Observable.Return(IsAllowPaste(data))),
            InputGesture = KeyBindingManager.GetKeyGesture("粘贴")
        });

        var delMenu = new MenuItem()
        {
            Header = "删除",
            IsEnabled = IsEnableBy(entity),
            Icon = new Image() { Source = new Bitmap("Images/Assets/删除.png") },
            Command = ReactiveCommand.CreateFromTask(async () =>
            {

                var parent = TreeViewModel.Instance().Root.GetParentNode(entity);
                MTreeNodeEntity? nextOrPreview = null;

                var id = data?.Id;
                var treeKey = entity.TreeKey;

                var opIndex = -1;

                if (parent != null)
                {
                    nextOrPreview = parent.Children.GetNextOrPreviewNode(entity);

                    // Finds the first history step that holds an operation on this id, so the
                    // deletion can be reconciled with the undo/redo record before the node goes.
                    var op = id == null ? null : DataOperateProxy.Instance().TransactionCaches.OperationHistory.FirstOrDefault(c => c.Any(d => d.ID == id));

                    if (op != null)
                    {
                        var undoOrRedo = op.FirstOrDefault(c => c.ID == id);
                        // opIndex stays -1 when the id is found in no history step, or when the
                        // node has no parent; OnEntityDel then always gets false for its last
                        // argument.
                        opIndex = DataOperateProxy.Instance().TransactionCaches.OperationHistory.IndexOf(op);
                        if (undoOrRedo?.State == PersistenceState.Deleted || undoOrRedo?.State == PersistenceState.Modified)
                        {

                            // Dropping the matching entry leaves that history step one item
                            // shorter; if it ends up empty, the count check passed to OnEntityDel
                            // is true.
                            op.Remove(undoOrRedo);
                        }
                    }
                }


                Dictionary<string, List<string>>? dependInfo = null;
                // A node whose data has no Id cannot be checked for dependents, so the delete
                // fails here instead of asking the user.
                if (id != null) dependInfo = CommandServiceProxy.Instance().GetDependentInfo(id, entity.TreeKey);
                else throw new Exception();

                // The user confirms against the list of objects that reference this one; only OK
                // goes on to delete.
                var result = delDependMsgBox((data?.Comment ?? "此对象") + "被其他对象引用", delDependHyperLink(dependInfo));

                if (result == MsgBoxResult.OK)
                {
                    // Cleared before the delete so the property panel does not keep showing the
                    // removed object.
                    CurrentDataProperties = null;

                    if (parent != null)
                    {
                        // The neighbour takes over the tree key and source of the removed node
                        // before it is selected, so the selection stays in the same tree.
                        if (nextOrPreview != null)
                        {
                            nextOrPreview.TreeKey = entity.TreeKey;
                            nextOrPreview.RootTree = entity.RootTree;
                            TreeViewModel.Instance().SelectTreeItem(nextOrPreview);
                        }

                        var selectedNodes = new List<MTreeNodeEntity>
                        {
                            entity
                        };

                        // Each tree source takes its own route: a UDP tree is saved before the
                        // delete, an MDM tree is only deleted, and the System tree is only
                        // refreshed.
                        if (entity.RootTree == TreeSource.UDP)
                        {
                            await GlobalContext.ProductTreeService.UdpTreeLoadService._save();
                            await CommandServiceProxy.Instance().DeleteObject(selectedNodes, false, default(CancellationToken));
                        }
                        else if (entity.RootTree == TreeSource.MDM)
                        {
                            await CommandServiceProxy.Instance().DeleteObject(selectedNodes, false, default(CancellationToken));
                        }
                        else if (entity.RootTree == TreeSource.System)
                        {
                            await GlobalContext.ProductTreeService.ModelTreeService?.refresh();
                        }

                        //操作实例删除日志
                        var packageId = data.OwnerId;
                        var packageItem = SingleApp.Instance().CurrentWork.DataOperate.QueryObject(packageId);
                        // A revision is recorded on the owning package only when it is a Package
                        // and has no pending changes, so a package that is already being edited is
                        // not committed halfway.
                        if (packageItem != null && packageItem.SchemaId.IsChildClass("Package") && packageItem.State == PersistenceState.Unchanged)
                        {
                            await SingleApp.Instance().CurrentWork.DataOperate.InvokeAddRevision(packageItem, default(CancellationToken));
                            await SingleApp.Instance().CurrentWork.DataOperate.Commit(default(CancellationToken));
                        }
                        //操作删除日志
                        if (DataStorageService.Instance().ProjectMode == ProjectMode.ModelHistory
                            && data is BaseNode node && node is IncrementalItem incrementalItem)
                        {
                            //删除自身
                            await SingleApp.Instance().CurrentWork.DataOperate.InvokeAddRevision(incrementalItem, default(CancellationToken));
                            await SingleApp.Instance().CurrentWork.DataOperate.Commit(default(CancellationToken));
                        }

                        // The last argument tells whether the matching history step became empty
                        // once this node's entry was taken out.
                        await CommandManager.Instance().OnEntityDel(treeKey, id ?? string.Empty,
                            opIndex != -1 && DataOperateProxy.Instance().TransactionCaches.OperationHistory[opIndex].Count == 0);
                    }
                }
            })
        };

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

        if (!IsAllowDelete(entity))
            delMenu.IsEnabled = false;

        // Submitting to the requirements server is offered only on the project root node, and only
        // once a token is held.
        if (data.Id == SingleApp.Instance().CurrentWork.ProjectMode.Key)
        {
            if (!string.IsNullOrEmpty(ORMProxy.Instance()._token) || !string.IsNullOrEmpty(ORMProxy.Instance().token))
            {
                contextMenu.Items.Add(submitToReqMenu);
                submitToReqMenu.IsEnabled = true;
            }
        }

        // Refresh is offered only for packages already linked to a server document through a
        // non-empty DocumentID.
        if (data.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) &&
            data.TryGetDataProperty("DocumentID", out var packageId) &&
            !string.IsNullOrEmpty(packageId.Value))
        {
            contextMenu.Items.Add(refreshMenu);
            refreshMenu.IsEnabled = true;
        }

        delMenu.InputGesture = KeyBindingManager.GetKeyGesture("删除");
        contextMenu.Items.Add(delMenu);


        // New packages are offered only under a live package that does not come from a snapshot,
        // whose owner is not the fixed project id, and that is editable.
        if ((entity.State & ProductTreeNodeState.Deleted) != ProductTreeNodeState.Deleted &&
            (entity.State & ProductTreeNodeState.FromSnapshot) != ProductTreeNodeState.FromSnapshot &&
            entity.KindID.IsGeneralizationFrom("Package".ToSchemaId()) &&
            data.OwnerId != "SYDEVIK-20150326-QUALERA30-PROJECT" && IsEnableBy(entity))
        {
            contextMenu.Items.Add(MenuGenerator.Instance().GenerateMenu(MenuType.NewPackage, data));
        }

        var menuSimulation = MenuGenerator.Instance().GenerateMenu(MenuType.Simulation, data);
        if (menuSimulation.Items?.Count > 0)
        {
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(menuSimulation);
        }

        // Posted to the UI thread so the current data is set after the menu has been built and
        // returned.
        Dispatcher.UIThread.Post(() =>
         {
             CurrentDataProperties = data;
         });
        return contextMenu;
    }

    /// <summary>
    /// 创建节点菜单
    /// </summary>
    public ContextMenu FillMenuItemForMultiNode(List<MTreeNodeEntity> entities,
        PixelPoint point = new PixelPoint())
    {
        var contextMenu = new ContextMenu();
        var copyMenu = new MenuItem()
        {
            Header = "复制",
            Icon = new Image() { Source = new Bitmap("Images/Assets/复制.png") },
            Command = ReactiveCommand.Create(CopyTreeNode),
            InputGesture = KeyBindingManager.GetKeyGesture("复制")
        };
        // Enabled from the first entity only; index 0 throws on an empty list, so callers must
        // pass at least one node.
        var disCutMenu = new MenuItem()
        {
            Header = "剪切",
            IsEnabled = IsEnableBy(entities[0]),
            Icon = new Image() { Source = new Bitmap("Images/Assets/剪切.png") },
            Command = ReactiveCommand.Create(CutTreeNode),
            InputGesture = KeyBindingManager.GetKeyGesture("剪切")
        };
        var delMenu = new MenuItem()
        {
            Header = "删除",
            IsEnabled = IsEnableBy(entities[0]),
            Icon = new Image() { Source = new Bitmap("Images/Assets/删除.png") },
            Command = ReactiveCommand.Create(async () =>
            {
                // This first pass only decides whether any node may be deleted; no work runs when
                // none may.
                var delList = new List<DataItem>();
                foreach (var i in entities)
                {
                    if(IsAllowDelete(i))
                    {
                        var item = i.TransfromDataItem();
                        if (item != null)
                        {
                            delList.Add(item);
                        }
                    }
                }
                if (delList.Count > 0)
                {
                    await ProgressService.Instance().RunWithLoadingAsync("正在删除数据，请稍等...", async () =>
                    {
                        foreach (var i in entities)
                        {
                            if (IsAllowDelete(i))
                            {
                                var del = i.TransfromDataItem();

                                var parent = TreeViewModel.Instance().Root.GetParentNode(i);
                                if (parent != null)
                                {
                                    var next = parent.Children.GetNextOrPreviewNode(i);
                                    if (next != null)
                                    {
                                        next.TreeKey = i.TreeKey;
                                        next.RootTree = i.RootTree;
                                        TreeViewModel.Instance().SelectTreeItem(next);
                                    }
                                }
                                if (i.RootTree == TreeSource.UDP)
                                {
                                    await GlobalContext.ProductTreeService.UdpTreeLoadService._save();
                                }
                                else if (i.RootTree == TreeSource.MDM)
                                {
                                }
                                else if (i.RootTree == TreeSource.System)
                                {
                                    await GlobalContext.ProductTreeService.ModelTreeService?.refresh();
                                }

                                //操作实例删除日志
                                if (del is IncrementalItem iItem)
                                {
                                    var packageId = iItem.OwnerId;
                                    var packageItem = SingleApp.Instance().CurrentWork.DataOperate.QueryObject(packageId);
                                    // Unlike the single-node delete, a revision is recorded here
                                    // only when the owner is a Coupling with no pending changes.
                                    if (packageItem is not null && packageItem.SchemaId.IsChildClass("Coupling") && packageItem.State == PersistenceState.Unchanged)
                                    {
                                        await SingleApp.Instance().CurrentWork.DataOperate.InvokeAddRevision(packageItem, default(CancellationToken));
                                        await SingleApp.Instance().CurrentWork.DataOperate.Commit(default(CancellationToken));
                                    }
                                }
                                //操作删除日志
                                if (DataStorageService.Instance().ProjectMode == ProjectMode.ModelHistory
                                    && del is BaseNode node && node is IncrementalItem incrementalItem)
                                {
                                    //删除自身
                                    await SingleApp.Instance().CurrentWork.DataOperate.InvokeAddRevision(incrementalItem, default(CancellationToken));
                                    await SingleApp.Instance().CurrentWork.DataOperate.Commit(default(CancellationToken));
                                }


                                // The whole selection is passed on every pass of the loop, not
                                // just the current node.
                                await CommandServiceProxy.Instance().DeleteObject(entities);
                            }
                        }
                    });
                }
            }),
            InputGesture = KeyBindingManager.GetKeyGesture("删除")
        };

        contextMenu.Items.Add(new MenuItem()
        {
            Header = "构造型",
            Icon = new Image() { Source = new Bitmap("Images/Assets/构造型.png") },
            Command = ReactiveCommand.Create(() =>
            {
                // All stereotype changes on the selection are grouped into one command set so they
                // undo together.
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

        // Copy, cut and delete start disabled and turn on as soon as any one selected node allows
        // them; cut follows copy.
        copyMenu.IsEnabled = false;
        disCutMenu.IsEnabled = false;
        delMenu.IsEnabled = false;
        foreach (var item in entities)
        {
            if (!copyMenu.IsEnabled && IsAllowCopy(item.TransfromDataItem()))
            {
                copyMenu.IsEnabled = true;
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
        // The shared menu entries are built from every selected node's data, which can include
        // nulls from TransfromDataItem.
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
