/*
 * Builds the right-click context menu for one diagram element in the modeling design view. It
 * first resolves the model DataItem behind the element. If the element has no binding of its own,
 * it falls back to an activation's lifeline or to the parent of a text element. Each menu entry is
 * a ReactiveCommand that captures that resolved item and the element, and edits are wrapped in
 * WholeCommandService transaction sets. Entries are then enabled according to the canvas
 * permission and the item's tree-node state. Finally the menu is assembled in one of three
 * layouts: the full set when an item exists, a hidden-connector menu for type 10696, or only the
 * two delete entries.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ReactiveUI;
using System.Collections.Generic;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

using GARVELIO.MelveRel.UI.MenuGenerator;
namespace GARVELIO.MelveRel.UI.DiagramModeling;

/// <summary>
/// 建模设计空间
/// </summary>
public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    /// <summary>
    /// Returns a fresh ContextMenu on every call; the data item is resolved once here, so every
    /// command later acts on the item found at build time, not at click time.
    /// </summary>
    public ContextMenu CreateMenuForSingleElement(IElement element)
    {
        DataItem? item;
        element.TryGetDataItem(out item);
        // 如果没有直接绑定，且是激活框
        if (item == null && element is Activation activation && !EnableExecutionSpecification)
        {
            // Only when execution specifications are disabled does an unbound activation borrow
            // its lifeline's item, so the menu then acts on the lifeline's model element.
            item = GetRealDataItemOfMapElement(activation.Lifeline);
        }
        else if (item == null && element is ITextMeta textMeta && (textMeta.Parent is ILine && textMeta.IsMainText || textMeta.Parent is IShape))
        {
            // A text element takes its parent's item when the parent is a shape, or when the
            // parent is a line and the text is that line's main text; other text on a line stays
            // unresolved and gets the reduced menu.
            item = GetRealDataItemOfMapElement(textMeta.Parent);
        }
        var menu = new ContextMenu();
        // The handler uses tunnel routing, so it runs on the menu before any menu item sees the
        // press, and MousePosition is therefore stored before an item's command can read it.
        menu.AddHandler(InputElement.PointerPressedEvent, (sender, e) =>
        {
            var point = e.GetPosition(menu);
            var v = menu.PointToScreen(point);
            MousePosition = new PixelPoint(v.X, v.Y - 300);////果然菜单截图的时候是从菜单上部截取的，所以这里给它挪一下

        }, RoutingStrategies.Tunnel);

        var infoMenu = new MenuItem
        {
            Header = "属性",
            Icon = new Avalonia.Controls.Image
            {
                Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/属性.png")
            },
            Command = ReactiveCommand.Create(() =>
            {
                GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(item, PropertyTabType.Information);
            })
        };
        // The refactor submenu is generated up front so the tree-state check further down can
        // disable it before it is added.
        var reFactor = MenuGenerator.MenuGenerator.Instance().GenerateMenu(MenuType.Refactor, item, default, InvokeSource.None);
        var locate = new MenuItem
        {
            Header = "在工程模型中定位",
            Icon = new Avalonia.Controls.Image
            {
                Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/工程模型.png")
            },
            Command = ReactiveCommand.Create(() =>
            {
                var f = ProductTreeServiceProxyer.Instance().FixPositionTreeNode(item.Id, "Central");
            })
        };
        var accessByCentral = new MenuItem
        {
            Header = "在图表模型中定位",
            Icon = new Avalonia.Controls.Image
            {
                Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/图表模型.png")
            },
            Command = ReactiveCommand.Create(() =>
            {
                var f = ProductTreeServiceProxyer.Instance().FixPositionTreeNode(item.Id, "Diagram");
            })
        };
        var deleteFromDiagram = new MenuItem
        {
            Header = "从视图移除",
            Icon = new Avalonia.Controls.Image
            {
                Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/op_从视图删除.png")
            },
            IsEnabled = CurrentCanvas.PermissionType != PermissionType.Reviewer ? true : false,
            Command = ReactiveCommand.Create(() =>
            {
                // Begin and End bracket the removal so the whole removal forms one transaction set
                // named for the operation.
                WholeCommandService.Instance().BeginTransactionCommandSet("删除图元");
                //如果选择的是模型注释，则连同注释线一并删除
                if (element is ITextMeta textMeta1 && textMeta1.Parent is IShape e && e.TypeID == "10560")
                {
                    // For a text of type 10560 the parent shape is removed instead of the text, so
                    // the shape and anything removed with it go together.
                    CurrentCanvas.RemoveElement(e);
                }
                else
                {
                    CurrentCanvas.RemoveElement(element);
                }
                WholeCommandService.Instance().EndTransactionCommandSet();
            })
        };
        var deleteFromProduct = new MenuItem
        {
            Header = "从模型删除",
            Icon = new Avalonia.Controls.Image
            {
                Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/op_从模型删除.png")
            },
            IsEnabled = CurrentCanvas.PermissionType != PermissionType.Reviewer ? true : false,
            Command = ReactiveCommand.Create(() =>
            {
                // A bound item is deleted from the product tree; an unbound element is handled
                // only when its type is 10622, and otherwise the command does nothing.
                if (item != null)
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + item.Value);
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.Product);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                }
                else if (element.TypeID == "10622")
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除注释线");
                    if (element is ILine line)
                    {
                        var from = line.GetSourceElement();
                        var to = line.GetTargetElement();
                        // Both ends of the line must resolve to data items; otherwise the
                        // annotatedElement property is left alone and only the line is removed.
                        if (from.TryGetDataItem(out var fItem) && to.TryGetDataItem(out var tItem))
                        {
                            if (fItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Comment")))
                            {
                                //从from
                                if (fItem.TryGetDataProperty("annotatedElement", out var kpsi))
                                {
                                    // The id is removed together with its trailing separator when
                                    // that exists; for example, removing b from "a;b;c" gives
                                    // "a;c", and removing b from "a;b" gives "a;". If no "b;" is
                                    // present, every bare occurrence of b is removed.
                                    fItem.TrySetDataPropertyValue("annotatedElement",
                                        kpsi.Value.Contains(tItem.Id + ";") ? kpsi.Value.Replace(tItem.Id + ";", "") : kpsi.Value.Replace(tItem.Id, ""));
                                }
                            }
                            else
                            {
                                // Only the end whose schema derives from Comment is edited, and
                                // the source end is checked first, so the target is edited only
                                // when the source is not a comment.
                                if (tItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Comment")))
                                {
                                    //从to
                                    if (tItem.TryGetDataProperty("annotatedElement", out var kpsi))
                                    {
                                        tItem.TrySetDataPropertyValue("annotatedElement",
                                        kpsi.Value.Contains(fItem.Id + ";") ? kpsi.Value.Replace(fItem.Id + ";", "") : kpsi.Value.Replace(fItem.Id, ""));
                                    }
                                }
                            }
                        }
                    }
                    if (CurrentCanvas != null)
                    {
                        // The line is removed from the canvas even when neither end is a comment
                        // or the annotated list could not be updated.
                        CurrentCanvas.RemoveElement(element);
                    }
                    WholeCommandService.Instance().EndTransactionCommandSet();
                }
            })
        };
        var compartments = new MenuItem
        {
            Header = "编辑区段",
            Icon = new Avalonia.Controls.Image
            {
                Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/编辑区段.png")
            },
            Command = ReactiveCommand.Create(() =>
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("编辑区段");
                EditCompartments(element);
                WholeCommandService.Instance().EndTransactionCommandSet();
            })
        };

        var AppliedStereotypeM = new MenuItem
        {
            Header = "构造型",
            Icon = new Avalonia.Controls.Image
            {
                Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/构造型.png")
            },
            IsEnabled = CurrentCanvas.PermissionType != PermissionType.Reviewer ? true : false,
            Command = ReactiveCommand.Create(() =>
            {
                // The stereotype command wraps the single captured item in a list for the shared
                // AppliedStereotype routine.
                AppliedStereotype(new List<DataItem> { item });
            })
        };

        if (item != null)
        {
            // The two locate entries are enabled only if the item actually has a node in the
            // corresponding "Central" or "Diagram" tree.
            locate.IsEnabled = ProductTreeServiceProxyer.Instance().IsExistTreeNode(item.Id, "Central");
            accessByCentral.IsEnabled = ProductTreeServiceProxyer.Instance().IsExistTreeNode(item.Id, "Diagram");
            //节点状态不是正常时，不允许从模型删除和重构
            if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(item.Id) != DataItemState.Normal)
            {
                deleteFromProduct.IsEnabled = false;
                reFactor.IsEnabled = false;
            }
        }
        else
        {
            locate.IsEnabled = false;
            accessByCentral.IsEnabled = false;
            // Without an item, deleting from the model is possible only for type 10622, which the
            // delete command handles through the annotation-line path.
            if (element.TypeID != "10622")
            {
                deleteFromProduct.IsEnabled = false;
            }

            // These three types can never be removed from the view through this menu when they
            // have no item.
            if (element.TypeID == "2415" || element.TypeID == "2435" || element.TypeID == "10696")
            {
                deleteFromDiagram.IsEnabled = false;
            }
        }

        if (item != null)
        {
            menu.Items.Add(infoMenu);
            menu.Items.Add(new Separator());
            if (CurrentCanvas.PermissionType != PermissionType.Reviewer)
            {
                // The chosen diagram position anchors the new-view and relation menus: the second
                // position, or the third for a shape with more than three positions. It is
                // converted to screen coordinates once, here, not when the command runs.
                var points = element.GetDiagramPos();
                // With fewer than two positions there is no anchor, so the new-view and relation
                // entries and their separator are left out completely.
                if (points.Length > 1)
                {
                    var p2 = points[1];
                    if (element is IShape && points.Length > 3)
                    {
                        p2 = points[2];
                    }
                    var px = CurrentCanvas.PointToScreen(p2);

                    //是否启用新建视图
                    menu.Items.Add(new MenuItem
                    {
                        Header = "新建视图",
                        IsEnabled = CurrentCanvas.PermissionType == PermissionType.Reviewer ? false : true,
                        Command = ReactiveCommand.Create(() =>
                        {
                            // px is captured by the closure, so the new view is placed at the
                            // anchor computed while the menu was built.
                            GenerateMenu(item, px);
                        })
                    });
                    menu.Items.Add(MenuGenerator.MenuGenerator.Instance().GenerateMenu(MenuType.Relation, item, px, InvokeSource.None));
                    menu.Items.Add(new Separator());
                }
            }
            // The refactor submenu appears only if the generator returned one with at least one
            // child.
            if (reFactor != null && reFactor.Items.Count > 0)
            {
                menu.Items.Add(reFactor);
            }
            menu.Items.Add(locate);
            menu.Items.Add(accessByCentral);
            menu.Items.Add(MenuGenerator.MenuGenerator.Instance().GenerateMenu(MenuType.Goto, item, default, InvokeSource.None));
            menu.Items.Add(new Separator());
            menu.Items.Add(deleteFromDiagram);
            menu.Items.Add(deleteFromProduct);
        }
        else
        {
            menu.Items.Add(deleteFromDiagram);
            menu.Items.Add(deleteFromProduct);
        }
        if (item != null)
        {
            // Element-specific entries go in after the delete entries and before the display, tool
            // and compartment sections.
            AddSpecialMenuItemsBy(element, menu);

            //变更为显示的一级菜单，显示子级菜单内容不为空时，才显示
            if (CurrentCanvas.PermissionType != PermissionType.Reviewer)
            {
                var displayMenu = new MenuItem
                {
                    Header = "显示",
                };
                // FillDisplayMenu fills the "显示" submenu; it and its separator are added only if
                // it gained children, so no empty submenu is shown.
                FillDisplayMenu(element, displayMenu);
                if (displayMenu.Items.Count > 0)
                {
                    menu.Items.Add(new Separator());
                    menu.Items.Add(displayMenu);
                }
            }
            if (CurrentCanvas.PermissionType != PermissionType.Reviewer)
            {
                menu.Items.Add(MenuGenerator.MenuGenerator.Instance().GenerateMenu(MenuType.Tool, item, default, InvokeSource.None));
            }
            menu.Items.Add(new Separator());
            // The tuple's first value decides whether the compartment entry is shown at all, and
            // the second whether it is enabled; a reviewer always sees it disabled.
            var v = IsAllowDiaplayElement(item);
            if (v.Item1)
            {
                compartments.IsEnabled = v.Item2;
                if (CurrentCanvas.PermissionType == PermissionType.Reviewer)
                {
                    compartments.IsEnabled = false;
                }
                menu.Items.Add(compartments);
                menu.Items.Add(new Separator());
            }
            menu.Items.Add(AppliedStereotypeM);
            // The simulation submenu is offered only for items whose schema derives from Class or
            // InstanceSpecification, and only when it has children.
            if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")) ||
                item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification"), true))
            {
                var simu = MenuGenerator.MenuGenerator.Instance().GenerateMenu(MenuType.Simulation, item, default, InvokeSource.None);
                if (simu?.Items?.Count > 0)
                {
                    menu.Items.Add(new Separator());
                    menu.Items.Add(simu);
                }
            }
        }
        else if (element.TypeID == "10696")
        {
            var linkMenu = new MenuItem
            {
                Header = "隐藏的连接器",
            };
            List<DataItem> items = new List<DataItem>();
            // Only the first relation that targets this element is read. Its SourceId holds ids
            // separated by ";", and ids that no longer resolve to a data item are skipped.
            if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(element.ID, out var relations))
            {
                var idList = relations[0].SourceId.ToListBySplit(";");
                if (idList.Length > 0)
                {
                    foreach (var id in idList)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var mm))
                        {
                            items.Add(mm);
                        }
                    }
                }
            }
            foreach (var selectedItem in items)
            {
                var mi = new MenuItem
                {
                    Header = selectedItem.GetRelationNodeCaption(),
                    Command = ReactiveCommand.Create(() => ProductTreeServiceProxyer.Instance().FixPositionTreeNode(selectedItem.Id, "Central"))
                };
                linkMenu.Items.Add(mi);
            }
            // The hidden-connector submenu is added even when no ids resolved, in which case it
            // has no children.
            menu.Items.Add(linkMenu);
            var homeLinkShow = new MenuItem
            {
                Header = "显示隐藏的连接器",
                Command = ReactiveCommand.Create(() =>
                {
                    // Showing the underlying connectors runs as one transaction set, so the
                    // connectors it adds to the view form a single set.
                    WholeCommandService.Instance().BeginTransactionCommandSet("语义缩放视图");
                    DisplayUnderlyingConnectors(element);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                })
            };
            menu.Items.Add(new Separator());
            menu.Items.Add(homeLinkShow);
        }
        return menu;
    }

}
