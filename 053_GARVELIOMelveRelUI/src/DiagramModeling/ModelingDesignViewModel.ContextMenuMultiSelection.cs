/*
 * Builds right-click menus for the diagram designer: one for a selection of several elements, and
 * the display submenu for a single element. The multi-selection menu first turns the selected
 * shapes into model data items. It then offers properties and tree location for the first item, a
 * refactor submenu for all of them, removal from the view, deletion from the model and stereotype
 * application. Commands that change the model wrap their work between BeginTransactionCommandSet
 * and EndTransactionCommandSet on WholeCommandService, so each command forms one transaction. The
 * display submenu picks its entries by the schema the element's data item generalizes from, and
 * ends with a show-relations item unless the element is text.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

using GARVELIO.MelveRel.UI.MenuGenerator;
namespace GARVELIO.MelveRel.UI.DiagramModeling;

/// <summary>
/// DIA图设计器
/// </summary>
public partial class ModelingDesignViewModel : BaseChildViewModel , IDiagramOperate
{
    /// <summary>
    /// 对于多个图元的右键菜单
    /// </summary>
    /// <param name="elements"></param>
    /// <returns></returns>
    public ContextMenu? CreateMenuForMultiElements(IElement[] elements)
    {
        // True when every selected element has the same TypeID; for example, two elements with
        // empty TypeID give one distinct value and so true, while one empty and one non-empty give
        // false.
        var diff = elements.Select(x => x.TypeID).Distinct().Count() == 1;
        DataItem? firstDataItem = null;

        var dataItems = new List<DataItem>();
        foreach (var item in elements)
        {
            // Elements with an empty TypeID are never added to dataItems.
            if (item.TypeID == "")
            {
                // If such an element is not the target of any data relation in the current work
                // and the whole selection shares its empty TypeID, no menu is built and null is
                // returned; in a mixed selection the element is just skipped.
                if (!SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(item.ID, out _))
                {
                    if (diff)
                    {
                        return null;
                    }
                }
                continue;
            }
            // Each element with a non-empty TypeID is resolved to its data item, and dataItems
            // keeps the selection order.
            var data = GetRealDataItemOfMapElement(item);
            dataItems.Add(data);
        }

        if (dataItems.Count> 0)
        {
            // The first collected item is the one the properties and locate commands act on.
            firstDataItem = dataItems.First();
        }


        // When no first data item is found, for example when every element has an empty TypeID and
        // is the target of a data relation, an empty menu is returned rather than null.
        if (firstDataItem == null)
        {
            return new ContextMenu();
        }

        var contextMenu = new ContextMenu();
        // The handler is registered with the Tunnel strategy, so it runs on the menu before the
        // press reaches its items, and it records where the pointer was pressed.
        contextMenu.AddHandler(InputElement.PointerPressedEvent, (sender, e) =>
        {
            //鼠标想对于整个程序窗口的位置
            var pt = e.GetPosition(contextMenu);
            // The position relative to the menu is converted to screen coordinates, and the stored
            // MousePosition is that point moved 300 pixels up: a press at screen (800, 600) stores
            // (800, 300).
            var point = contextMenu.PointToScreen(pt);
            MousePosition = new PixelPoint(point.X, point.Y - 300);
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        // Properties opens the property form of the first data item only, even when several
        // elements are selected.
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "属性",
            Icon= new Image { Source = new Bitmap("Images/Assets/属性.png") },
            Command= ReactiveCommand.Create(() =>
            {
                //弹窗
                GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(firstDataItem);
            })
        });

        contextMenu.Items.Add(new Separator());

        contextMenu.Items.Add(new MenuItem()
        {
            Header = "在工程模型中定位",
            Icon = new Image { Source = new Bitmap("Images/Assets/工程模型.png") },
            Command = ReactiveCommand.Create(() =>
            {
                // As with properties, only the first data item's Id is located in the product
                // tree; the other selected items are ignored.
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(firstDataItem.Id, "Central");
            })
        });

        if (dataItems.Any())
        {
            // The refactor submenu is generated by MenuGenerator from the whole dataItems list,
            // not only the first item.
            contextMenu.Items.Add(MenuGenerator.MenuGenerator.Instance().GetMenuItemBy(MenuType.Refactor, dataItems));
        }

        contextMenu.Items.Add(new Separator());
        // Removing from the view passes the original elements array, so empty-TypeID elements
        // skipped above are removed too; CurrentCanvas is expected to be set when the command
        // runs.
        contextMenu.Items.Add(new MenuItem()
        {
            Header ="从视图移除",
            Icon=new Image { Source = new Bitmap("Images/Assets/op_从视图删除.png") },
            Command = ReactiveCommand.Create(() =>
            {
                //begin
                WholeCommandService.Instance().BeginTransactionCommandSet("删除图元");
                CurrentCanvas!.RemoveElement(elements);

                WholeCommandService.Instance().EndTransactionCommandSet("");
            })
        });


        // The enabled state is decided once, when the menu is built: a Reviewer permission on the
        // current canvas greys the item out.
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "从模型删除    Delete",
            Icon = new Image { Source = new Bitmap("Images/Assets/op_从模型删除.png") },
            IsEnabled = CurrentCanvas.PermissionType != PermissionType.Reviewer ? true : false,
            Command = ReactiveCommand.Create(() =>
            {
                // The outer transaction covers every element handled in the loop, so the whole
                // multi-deletion is one command set.
                WholeCommandService.Instance().BeginTransactionCommandSet("删除模型");
                    foreach(var item in elements)
                    {
                        // Elements whose data item lookup fails are skipped entirely.
                        if(ExtendMethodService.TryGetDataItem(item,out var dataItem))
                        {
                            if(dataItem!=null)
                            {
                                // Elements with a data item are deleted from the model through the
                                // product tree service, not removed from the canvas directly.
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.DeleteForWork);
                            }
                            else
                            {
                                // A lookup that succeeds with a null data item is only acted on
                                // for TypeID "10622"; other such elements are left as they are.
                                if(item.TypeID=="10622")
                                {
                                    // An inner transaction is opened for this element and closed
                                    // before the loop moves on, nested inside the outer one.
                                    WholeCommandService.Instance().BeginTransactionCommandSet("删除注释线");
                                    // The element is treated as a line; if the cast fails, the
                                    // property update is skipped but the element is still removed
                                    // from the canvas below.
                                    var line = item as ILine;

                                    if (line!=null)
                                    {
                                        var S = line.GetSourceElement();
                                        var T = line.GetTargetElement();

                                        DataItem sd, td;
                                        // Both ends must resolve to non-null data items before the
                                        // annotatedElement link can be edited.
                                        if (ExtendMethodService.TryGetDataItem(S, out sd) && ExtendMethodService.TryGetDataItem(T, out td) && sd != null && td != null)
                                        {
                                            //去掉链接关系
                                            if (sd.SchemaId.IsGeneralizationFrom("Comment".ToSchemaId()))
                                            {
                                                DataProperty property;
                                                // When the source is a Comment, the target's Id is
                                                // removed from the source's semicolon-separated
                                                // annotatedElement value: with "A;B;" and target B,
                                                // "B;" is removed giving "A;"; with "A;B" the bare
                                                // "B" is removed giving "A;".
                                                if (ExtendMethodService.TryGetDataProperty(sd, "annotatedElement", out property))
                                                {
                                                    ExtendMethodService.TrySetDataPropertyValue(sd, "annotatedElement", property.Value.Contains(td.Id + ";") ? property.Value.Replace(td.Id + ";", "") : property.Value.Replace(td.Id, ""));
                                                }
                                            }
                                            else if (td.SchemaId.IsGeneralizationFrom("Comment".ToSchemaId()))
                                            {
                                                DataProperty property;
                                                // Otherwise, when the target is the Comment, the
                                                // same removal runs the other way round; only one
                                                // branch runs even if both ends are Comments.
                                                if (ExtendMethodService.TryGetDataProperty(td, "annotatedElement", out property))
                                                {
                                                    ExtendMethodService.TrySetDataPropertyValue(td, "annotatedElement", property.Value.Contains(sd.Id + ";") ? property.Value.Replace(sd.Id + ";", "") : property.Value.Replace(sd.Id, ""));
                                                }
                                            }
                                        }
                                    }

                                    if (CurrentCanvas != null)
                                    {
                                        // The line itself is then removed from the canvas as a
                                        // one-element array, still inside the inner transaction.
                                        CurrentCanvas.RemoveElement([item]);
                                    }
                                    WholeCommandService.Instance().EndTransactionCommandSet("");
                                }
                            }
                        }
                    }
                // Closes the outer transaction opened before the loop.
                WholeCommandService.Instance().EndTransactionCommandSet("");
            })
        });
        // Stereotype application collects the non-null data items of all selected elements and
        // passes them to AppliedStereotype in one call.
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "构造型",
            Icon = new Image { Source = new Bitmap("Images/Assets/构造型.png") },
            Command = ReactiveCommand.Create(() =>
            {
                // Every change AppliedStereotype makes is grouped into this single transaction.
                WholeCommandService.Instance().BeginTransactionCommandSet("删除模型");
                List<DataItem> sources = new List<DataItem>();
                foreach (var item in elements)
                {
                    if (ExtendMethodService.TryGetDataItem(item, out var dataItem))
                    {
                        if (dataItem != null)
                        {
                            sources.Add(dataItem);
                        }
                    }
                }
                AppliedStereotype(sources);
                WholeCommandService.Instance().EndTransactionCommandSet("");
            })
        });
        return contextMenu;
    }

    /// <summary>
    /// 表示每个要素中的扩展菜单栏（显示端口、显示关系等）
    /// </summary>
    /// <param name="element"></param>
    /// <param name="menuDisplay"></param>
    private void FillDisplayMenu(IElement element, MenuItem menuDisplay)
    {
        // Text elements get no display entries at all, not even the show-relations item added at
        // the end.
        if (element is ITextMeta)
        {
            return;
        }

        // The schema checks below form an if-else chain, so only the first match in the order
        // Class, Property, Collaboration, Action adds entries.
        if (ExtendMethodService.TryGetDataItem(element, out var  dataItem) && dataItem != null)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()))
            {
                menuDisplay.Items.Add(new MenuItem()
                {
                    Header = "显示所有端口",
                    Icon = new Image { Source = new Bitmap("Images/Assets/显示所有端口.png") },
                    Command = ReactiveCommand.Create(() =>
                    {
                        // For a Class, ports are displayed using the data item's own Id.
                        DisplayAllPorts(element as IShape, dataItem.Id);
                    })
                });
                menuDisplay.Items.Add(new MenuItem()
                {
                    Header = "隐藏所有端口",
                    Icon = new Image { Source = new Bitmap("Images/Assets/隐藏所有端口.png") },
                    Command = ReactiveCommand.Create(() =>
                    {
                        HideAllPorts(element as IShape);
                    })
                });
                menuDisplay.Items.Add(new Separator());
                // IsAllowDiaplayElement returns a pair: Item1 decides whether the inner-structure
                // item is added at all, and Item2 whether it is enabled, so the item can appear
                // greyed out.
                var isAllow = IsAllowDiaplayElement(dataItem);
                if (isAllow.Item1)
                {
                    var innerMenu = new MenuItem()
                    {
                        Header = "显示内部结构",
                        Icon = new Image { Source = new Bitmap("Images/Assets/显示内部元素.png") },
                        Command = ReactiveCommand.Create(() =>
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("显示内部结构");
                            DisplayElements(element);
                            WholeCommandService.Instance().EndTransactionCommandSet("");
                        })
                    };
                    innerMenu.IsEnabled = isAllow.Item2;
                    menuDisplay.Items.Add(innerMenu);
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
            {
                menuDisplay.Items.Add(new MenuItem()
                {
                    Header = "显示所有端口",
                    Icon = new Image { Source = new Bitmap("Images/Assets/显示所有端口.png") },
                    Command = ReactiveCommand.Create(() =>
                    {
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "type",out var property))
                        {
                            // For a Property, ports come from the value of its type property
                            // instead of its own Id; if that property is not found, the click does
                            // nothing.
                            DisplayAllPorts(element as IShape, property.Value);
                        }                      
                    })
                });
                menuDisplay.Items.Add(new MenuItem()
                {
                    Header = "隐藏所有端口",
                    Icon = new Image { Source = new Bitmap("Images/Assets/隐藏所有端口.png") },
                    Command = ReactiveCommand.Create(() =>
                    {
                        HideAllPorts(element as IShape);
                    })
                });
                menuDisplay.Items.Add(new Separator());
                var isAllow = IsAllowDiaplayElement(dataItem);
                if (isAllow.Item1)
                {
                    var innerMenu = new MenuItem()
                    {
                        Header = "显示内部结构",
                        Icon = new Image { Source = new Bitmap("Images/Assets/显示内部元素.png") },
                        Command = ReactiveCommand.Create(() =>
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("显示内部结构");
                            DisplayElements(element);
                            WholeCommandService.Instance().EndTransactionCommandSet("");
                        })
                    };
                    innerMenu.IsEnabled = isAllow.Item2;
                    menuDisplay.Items.Add(innerMenu);
                }
                // Port entries are only reached for items that generalize from both Property and
                // Port, because this check sits inside the Property branch.
                if (dataItem.SchemaId.IsGeneralizationFrom("Port".ToSchemaId()))
                {
                    var displayReqMenu = new MenuItem() { Header = "显示请求接口" };
                    if (element is Port rp)
                    {
                        // The checked state comes from the Port shape's input-port visibility; for
                        // any other element it stays unchecked.
                        displayReqMenu.IsChecked = rp.VisibleInputPort;
                    }
                    displayReqMenu.Click += (_, _) =>
                    {
                        // A click flips the current state: vis is the opposite of IsChecked, and
                        // true as the side argument selects the requested interface for both the
                        // model update and the shape.
                        var vis = !displayReqMenu.IsChecked;
                        //begin
                        WholeCommandService.Instance().BeginTransactionCommandSet("显示提供/请求接口");
                        DisplayProvidedAndRequired(dataItem, element, true, vis);
                        if (element is Port port)
                        {
                            port.SetRequestOrOffsetPortVisible(true, vis);
                        }
                        //end
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    };
                    // The check-mark icon is chosen once from IsChecked when the menu is built;
                    // the click handler does not change it.
                    displayReqMenu.Icon = !displayReqMenu.IsChecked ? null : new Image { Source = new Bitmap("Images/Assets/打钩.png") };
                    menuDisplay.Items.Add(displayReqMenu);

                    var displayProvidedMenu = new MenuItem() { Header = "显示提供接口" };
                    if (element is Port provided)
                    {
                        // The provided-interface entry mirrors the requested one, reading
                        // VisibleOutputPort and passing false for the side.
                        displayProvidedMenu.IsChecked = provided.VisibleOutputPort;
                    }
                    displayProvidedMenu.Click += (_, _) =>
                    {
                        var vis = !displayProvidedMenu.IsChecked;
                        //begin
                        WholeCommandService.Instance().BeginTransactionCommandSet("显示提供/请求接口");

                        DisplayProvidedAndRequired(dataItem, element, false, vis);
                        if (element is Port port)
                        {
                            port.SetRequestOrOffsetPortVisible(false, vis);
                        }
                        //end
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    };
                    displayProvidedMenu.Icon = !displayProvidedMenu.IsChecked ? null : new Image { Source = new Bitmap("Images/Assets/打钩.png") };
                    menuDisplay.Items.Add(displayProvidedMenu);
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Collaboration".ToSchemaId()))
            {
                // A Collaboration only gets the inner-structure entry, under the same
                // IsAllowDiaplayElement rules.
                var isAllow = IsAllowDiaplayElement(dataItem);
                if (isAllow.Item1)
                {
                    var innerMenu = new MenuItem()
                    {
                        Header = "显示内部结构",
                        Icon = new Image { Source = new Bitmap("Images/Assets/显示内部元素.png") },
                        Command = ReactiveCommand.Create(() =>
                        {
                            WholeCommandService.Instance().BeginTransactionCommandSet("显示内部结构");
                            DisplayElements(element);
                            WholeCommandService.Instance().EndTransactionCommandSet("");
                        })
                    };
                    innerMenu.IsEnabled = isAllow.Item2;
                    menuDisplay.Items.Add(innerMenu);
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Action".ToSchemaId()))
            {
                    // An Action gets a single show-pins entry that reuses DisplayAllPorts with the
                    // data item's Id, without a transaction.
                    menuDisplay.Items.Add(new MenuItem()
                    {
                        Header = "显示所有引脚",
                        Command = ReactiveCommand.Create(() =>
                        {
                            DisplayAllPorts(element as IShape, dataItem.Id);
                        })
                    });
            }

        }

        // This check runs after the chain above, so a Block or Package item gets the
        // related-elements entry in addition to whatever its branch added.
        if(dataItem!=null)
        {
            //Block 类型于包图  ：显示相关元素
            if (dataItem.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()) || dataItem.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
            {
                // A separator is added only when earlier entries exist, so the submenu never
                // starts with one.
                if (menuDisplay.Items.Count > 0)
                {
                    menuDisplay.Items.Add(new Separator());
                }

                var innerMenu = new MenuItem()
                {
                    Header = "显示相关元素",
                    Icon = new Image { Source = new Bitmap("Images/Assets/显示内部元素.png") },
                    Command = ReactiveCommand.Create(() =>
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("显示相关元素");
                        DisplayRelateElement(element, dataItem);
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                    })
                };
                menuDisplay.Items.Add(innerMenu);
            }
        }
      

        // Show relations is added for every non-text element, including ones with no data item,
        // with a separator before it when earlier entries exist.
        if (menuDisplay.Items.Count > 0)
        {
            menuDisplay.Items.Add(new Separator());
        }
        menuDisplay.Items.Add(new MenuItem()
        {
            Header = "显示关系",
            Icon = new Image { Source = new Bitmap("Images/Assets/显示关系.png") },
            Command = ReactiveCommand.Create(() =>
            {          
                // Unlike show inner structure and show related elements, this call is not wrapped
                // in a transaction here.
                DisplayRelations(element);
            })
        });
    }
}
