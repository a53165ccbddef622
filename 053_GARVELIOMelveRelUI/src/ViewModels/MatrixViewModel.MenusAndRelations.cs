/*
 * Builds the right-click menus of a relation matrix view and carries out the create, delete,
 * navigate and move actions those menus trigger. The three menu builders share one contextMenu
 * field: each closes any menu still open, replaces it and fills it with items whose commands call
 * the handlers below. For a cell, GetBarButtonItem first sorts candidate items into four lists
 * (row-to-column create, column-to-row create, delete, navigate), and ShowRelationPopupMenu then
 * picks which lists to show. The create and delete handlers wrap matrix and model changes in one
 * WholeCommandService transaction and rebuild the legend colours from the relation types still
 * present.
 */
#pragma warning disable CS8601, CS8602, CS8600, CS8762, CS8604, CS8625
using System;
using Avalonia.Controls;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive;
using MelveRel.Controls.Matrix.Models;
using Avalonia.Controls.Primitives;
using ReactiveUI;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Command;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Interface;
using DataRelation = MelveRel.Controls.Matrix.Models.DataRelation;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class MatrixViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// Menu for the view as a whole: both items act on MainData, and "属性" also centres MainData
        /// in the product tree after opening its property form.
        /// </summary>
        private ContextMenu ShowPopupMenu()
        {
            // Only one popup is kept at a time; an open one is closed before the field is pointed
            // at the new menu.
            if (contextMenu != null && contextMenu.IsOpen)
            {
                contextMenu.Close();
            }
            contextMenu = new ContextMenu();
            MenuItem propertyButton = new MenuItem()
            {
                Header = "属性",
                Command = ReactiveCommand.Create(() =>
                {
                    GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(MainData, PropertyTabType.General);
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(MainData.Id, "Central");
                })
            };
            contextMenu.Items.Add(propertyButton);
            //动态创建菜单项
            MenuItem fixTreePositon = new MenuItem()
            {
                Header = "在工程模型中定位",
                Command = ReactiveCommand.Create(() =>
                {
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(MainData.Id, "Central");
                })
            };
            contextMenu.Items.Add(fixTreePositon);
            return contextMenu;
        }

        /// <summary>
        /// Header menu for selected row or column nodes; the move, order, remove and delete items
        /// delegate to handlers that read the matrix selection when clicked, not when the menu is
        /// built.
        /// </summary>
        private ContextMenu ShowHeaderPopupMenu()
        {
            if (contextMenu != null && contextMenu.IsOpen)
            {
                contextMenu.Close();
            }
            contextMenu = new ContextMenu();
            MenuItem menu1 = new MenuItem()
            {
                Header = "属性",
                Command = ReactiveCommand.Create(OnShowProperty)
            };
            contextMenu.Items.Add(menu1);
            MenuItem menu2 = new MenuItem()
            {
                Header = "在工程模型中定位",
                Command = ReactiveCommand.Create(OnFixTreePosition)
            };
            contextMenu.Items.Add(menu2);
            // A selected column node makes the move pair horizontal (left/right); otherwise, with
            // rows or nothing selected, the pair becomes up/down.
            if(MelveRelMatrix.GetSelectedColumnNodes()?.Count > 0)
            {
                MenuItem menu3_1 = new MenuItem()
                {
                    Header = "左移",
                    Command = ReactiveCommand.Create(() => OnMoveLeftRight(true))
                };
                contextMenu.Items.Add(menu3_1);
            }
            else
            {
                MenuItem menu3_1 = new MenuItem()
                {
                    Header = "上移",
                    Command = ReactiveCommand.Create(() => OnMoveUpDown(true))
                };
                contextMenu.Items.Add(menu3_1);
            }
            // Same test as above, repeated so the second move item matches the first: both are
            // horizontal or both vertical.
            if (MelveRelMatrix.GetSelectedColumnNodes()?.Count > 0)
            {
                MenuItem menu3_2 = new MenuItem()
                {
                    Header = "右移",
                    Command = ReactiveCommand.Create(() => OnMoveLeftRight(false))
                };
                contextMenu.Items.Add(menu3_2);
            }
            else
            {
                MenuItem menu3_2 = new MenuItem()
                {
                    Header = "下移",
                    Command = ReactiveCommand.Create(() => OnMoveUpDown(false))
                };
                contextMenu.Items.Add(menu3_2);
            }
            MenuItem menu4 = new MenuItem()
            {
                Header = "升序",
                Command = ReactiveCommand.Create(() => OnOrder(true))
            };
            contextMenu.Items.Add(menu4);
            MenuItem menu5 = new MenuItem()
            {
                Header = "降序",
                Command = ReactiveCommand.Create(() => OnOrder(false))
            };
            contextMenu.Items.Add(menu5);
            MenuItem menu6 = new MenuItem()
            {
                Header = "自定义",
                Command = ReactiveCommand.Create(OnCustom)
            };
            contextMenu.Items.Add(menu6);
            MenuItem menu7 = new MenuItem()
            {
                Header = "从视图移除",
                Command = ReactiveCommand.Create(()=> OnRemoveTreeNode())
            };
            contextMenu.Items.Add(menu7);
            MenuItem menu8 = new MenuItem()
            {
                Header = "从模型删除",
                Command = ReactiveCommand.Create(() => OnDeleteTreeNode())
            };
            contextMenu.Items.Add(menu8);
            return contextMenu;
        }

        /// <summary>
        /// popupType picks the sections: "0" shows create, delete and navigation, "1" only the two
        /// create lists, "2" only the delete list; any other value yields an empty menu.
        /// </summary>
        private ContextMenu ShowRelationPopupMenu(Tuple<List<MenuItem>, List<MenuItem>, List<MenuItem>, List<MenuItem>> tuple, string popupType = "0")
        {
            if (contextMenu != null && contextMenu.IsOpen)
            {
                contextMenu.Close();
            }
            contextMenu = new ContextMenu();
            // GetBarButtonItem returns null for unsupported cells, so a null tuple gives an empty
            // menu instead of failing.
            if (tuple == null)
            {
                return contextMenu;
            }
            // Tuple order is fixed by GetBarButtonItem: Item1 row-to-column create, Item2
            // column-to-row create, Item3 delete, Item4 navigation.
            if (popupType == "0" || popupType == "1")
            {
                AddLoadRelationContextMenu(tuple.Item1, "创建关系(从行到列)");
                AddLoadRelationContextMenu(tuple.Item2, "创建关系(从列到行)");
            }
            if (popupType == "0" || popupType == "2")
            {
                AddLoadRelationContextMenu(tuple.Item3, "删除关系");
            }
            if (popupType == "0")
            {
                AddLoadNavigationContextMenu(tuple.Item4);
            }
            return contextMenu;
        }

        /// <summary>
        /// Candidate menu items for one cell: returns null if either node's Tag is not a DataItem,
        /// if either item is a Construction, or if no relation line items are loaded; otherwise
        /// returns the four lists, which may be empty.
        /// </summary>
        private Tuple<List<MenuItem>, List<MenuItem>, List<MenuItem>, List<MenuItem>> GetBarButtonItem(MatrixTreeNode rowNode, MatrixTreeNode colNode)
        {
            List<MenuItem> lstCreateRToC = new List<MenuItem>();
            List<MenuItem> lstCreateCToR = new List<MenuItem>();
            List<MenuItem> lstDelete = new List<MenuItem>();
            List<MenuItem> lstNavigate = new List<MenuItem>();
            var rowDataItem = rowNode.Tag as DataItem;
            var colDataItem = colNode.Tag as DataItem;
            if (rowDataItem == null || colDataItem == null || rowDataItem.GetDataType() == EnumDataType.Construction || colDataItem.GetDataType() == EnumDataType.Construction)
            {
                return null;
            }
            if (_relationLineItems == null || _relationLineItems.Count == 0)
            {
                return null;
            }
            // Only line items that are classic "关系" relations or dynamic connections can be
            // offered; other line types never reach the create or delete lists.
            var relations = _relationLineItems.Where(o => o.ClassicName == "关系" || o.CriterItemExpType == CriteriaItemType.DynamicConnection).ToList();//只有关系和动态连接
            //创建关系按钮
            var selectedRelations = this.MelveRelMatrix.GetSelectedCellsRelations();
            // The direction field narrows that pool: 0 keeps relations whose target is the column
            // item, 1 keeps those whose source is the column item, and 2 leaves the pool
            // unfiltered.
            if (direction == 0)
            {
                selectedRelations = selectedRelations.Where(o => o.TrgID == colDataItem.Id).ToArray();
            }
            else if (direction == 1)
            {
                selectedRelations = selectedRelations.Where(o => o.SrcID == colDataItem.Id).ToArray();
            }
            // With no usable relation types the navigation items are skipped too, because
            // LoadNavigateMenuItem is only called inside this block.
            if (relations.Count > 0)
            {
                foreach (var relation in relations)
                {
                    // Direction 0 offers row-to-column creation, 1 column-to-row, and 2 both, so
                    // with 2 each relation type is tried twice.
                    if (direction == 0 || direction == 2)
                    {
                        LoadMenuItem(relation, true);
                    }
                    if (direction == 1 || direction == 2)
                    {
                        LoadMenuItem(relation, false);
                    }
                }
                //加载快速导航
                LoadNavigateMenuItem();

                // isInput true means row item as source and column item as target; false swaps
                // them. Both the create and the delete items come from this one call.
                void LoadMenuItem(GARVELIO.MelveRel.CommonClass.RelationLineItem relation, bool isInput)
                {
                    bool isAllowConnLine;
                    MenuItem createMenuItem;
                    if (isInput)
                    {
                        // A relation drawn only target-to-source cannot be created from row to
                        // column, so it returns early, and the delete check below is skipped for
                        // this pass as well.
                        if (relation.Direction == "目标到源")
                        {
                            return;
                        }
                        // The create item is built either way, but it is added to a list only when
                        // the schema constraints allow the pair.
                        isAllowConnLine = IsAllowConnLine(relation, rowDataItem, colDataItem);
                        createMenuItem = new MenuItem()
                        {
                            Header = "创建" + relation.Caption,
                            Tag = relation.Id,
                            Command = ReactiveCommand.Create(() => OnCreateRelation(relation, rowDataItem.Id, colDataItem.Id))
                        };
                    }
                    else
                    {
                        // Mirror of the guard above: a relation drawn only source-to-target is not
                        // offered from column to row.
                        if (relation.Direction == "源到目标")
                        {
                            return;
                        }
                        isAllowConnLine = IsAllowConnLine(relation, colDataItem, rowDataItem);
                        createMenuItem = new MenuItem()
                        {
                            Header = "创建" + relation.Caption,
                            Tag = relation.Id,
                            Command = ReactiveCommand.Create(() => OnCreateRelation(relation, colDataItem.Id, rowDataItem.Id))
                        };
                    }
                    if (isAllowConnLine)
                    {
                        if (isInput)
                        {
                            lstCreateRToC.Add(createMenuItem);
                        }
                        else
                        {
                            lstCreateCToR.Add(createMenuItem);
                        }
                    }
                    //删除关系按钮
                    var selectedRelation = selectedRelations.FirstOrDefault(o => o.RelationType == relation.Caption);
                    if (selectedRelation != null)
                    {
                        MenuItem deleteMenuItem = new MenuItem()
                        {
                            Header = "删除" + relation.Caption,
                            Command = ReactiveCommand.Create(() => OnDeleteRelation(selectedRelation))
                        };
                        lstDelete.Add(deleteMenuItem);
                    }
                }
                // Navigation needs both nodes to have a parent id; the items point to the parent
                // that is an EnumerableCollection and to the data item on the other axis.
                void LoadNavigateMenuItem()
                {
                    if (rowNode.PID == null)
                    {
                        return;
                    }
                    if (colNode.PID == null)
                    {
                        return;
                    }
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowNode.PID, out DataItem pRowDataItem);
                    DataItem pColDataItem;
                    // When both nodes share a parent, the parent item already found for the row is
                    // reused instead of being looked up again.
                    if (colNode.PID == rowNode.PID)
                    {
                        pColDataItem = pRowDataItem;
                    }
                    else
                    {
                        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, colNode.PID, out pColDataItem);
                    }
                    // The row's parent takes precedence: if it is a collection, the items go to
                    // that parent and the column item, and the column's parent is not checked.
                    if (pRowDataItem.GetDataType() == EnumDataType.EnumerableCollection)
                    {
                        MenuItem navigateMenuItem = new MenuItem()
                        {
                            Header = "导航至" + pRowDataItem.GetCaptionOfNode(),
                            Command = ReactiveCommand.Create(() =>
                            {
                                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(pRowDataItem.Id);
                                GlobalInterfaceController.Instance().MainViewOperate.OpenForm(pRowDataItem);
                            })
                        };
                        lstNavigate.Add(navigateMenuItem);
                        MenuItem navigateMenuItem1 = new MenuItem()
                        {
                            Header = "导航至" + colDataItem.GetCaptionOfNode(),
                            Command = ReactiveCommand.Create(() =>
                            {
                                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(colDataItem.Id);
                                GlobalInterfaceController.Instance().MainViewOperate.OpenForm(colDataItem);
                            })
                        };
                        lstNavigate.Add(navigateMenuItem1);
                    }
                    else
                    {
                        // Only when the row's parent is not a collection is the column's parent
                        // tested; if neither is a collection, no navigation items are added.
                        if (pColDataItem.GetDataType() == EnumDataType.EnumerableCollection)
                        {
                            MenuItem navigateMenuItem = new MenuItem()
                            {
                                Header = "导航至" + pColDataItem.GetCaptionOfNode(),
                                Command = ReactiveCommand.Create(() =>
                                {
                                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(pColDataItem.Id);
                                    GlobalInterfaceController.Instance().MainViewOperate.OpenForm(pColDataItem);
                                })
                            };
                            lstNavigate.Add(navigateMenuItem);
                            MenuItem navigateMenuItem1 = new MenuItem()
                            {
                                Header = "导航至" + rowDataItem.GetCaptionOfNode(),
                                Command = ReactiveCommand.Create(() =>
                                {
                                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(rowDataItem.Id);
                                    GlobalInterfaceController.Instance().MainViewOperate.OpenForm(rowDataItem);
                                })
                            };
                            lstNavigate.Add(navigateMenuItem1);
                        }
                    }
                }
            }
            return new Tuple<List<MenuItem>, List<MenuItem>, List<MenuItem>, List<MenuItem>>(lstCreateRToC, lstCreateCToR, lstDelete, lstNavigate);
        }

        /// <summary>
        /// True only when the source-end constraints of the relation schema accept the from side
        /// and the target-end constraints accept the to side; each test passes if the schema id
        /// generalizes from any listed id.
        /// </summary>
        private bool IsAllowConnLine(GARVELIO.MelveRel.CommonClass.RelationLineItem relationLine, DataItem fromData, DataItem toData)
        {
            string fromCId = fromData.SchemaId;
            string toCId = toData.SchemaId;
            // For a target-to-source relation the ends swap. Example: from schema A, to schema B
            // and direction "目标到源" gives A checked against the target-end list and B against the
            // source-end list.
            if (relationLine.Direction == "目标到源")
            {
                fromCId = toData.SchemaId;
                toCId = fromData.SchemaId;
            }
            bool isFromAllowed = false;//起始端
            if (SchemaExtends.TryGetConnectionConstraintsOfSourceEnd(SingleApp.Instance().CurrentWork, relationLine.SchemaId, out string[] outFromCIds))
            {
                foreach (var fromId in outFromCIds)
                {
                    if (fromCId.IsGeneralizationFrom(fromId))
                    {
                        isFromAllowed = true;
                        break;
                    }
                }
            }
            bool isToAllowed = false;//结束端
            // The target-end constraints are read only after the source end passes, so a failed
            // source end returns false without that lookup.
            if (isFromAllowed)
            {
                if (SchemaExtends.TryGetConnectionConstraintsOfTargetEnd(SingleApp.Instance().CurrentWork, relationLine.SchemaId, out string[] outToCIds))
                {
                    foreach (var toId in outToCIds)
                    {
                        if (toCId.IsGeneralizationFrom(toId))
                        {
                            isToAllowed = true;
                            break;
                        }
                    }
                }
            }
            return isFromAllowed && isToAllowed;
        }

        /// <summary>
        /// Creates the model data for a relation, mirrors it in the matrix and refreshes, all
        /// inside one transaction; it returns before the transaction starts when the relation is
        /// null or has no customization item.
        /// </summary>
        private void OnCreateRelation(GARVELIO.MelveRel.CommonClass.RelationLineItem relation, string fromId, string toId)
        {
            if (relation == null)
            {
                return;
            }
            CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, relation.Id, out CustomizationItem relationCustomization);
            if (relationCustomization == null)
            {
                return;
            }
            WholeCommandService.Instance().BeginTransactionCommandSet("创建关系");
            //查找图例中是否已有该关系
            var tempLegendItem = _legendItems.FirstOrDefault(o => o.Id == relation.Id);
            if (tempLegendItem == null)
            {
                _legendItems.Add(relation);
                this.MelveRelMatrix.AddRelationColor(relation.Caption, relation.LineColor, true);
            }
            //创建数据--各种类型的关系创建都一样，简单粗暴
            string sourceId = fromId;
            string targetId = toId;
            // Model data follows the relation's stored direction, so a target-to-source relation
            // swaps source and target here. The matrix entry below still uses fromId and toId as
            // clicked, so it sits in the cell the user chose.
            if (relation.Direction == "目标到源")
            {
                sourceId = toId;
                targetId = fromId;
            }
            var newRelationData = DataCreationService.GetService<IRelationalDataCreation>(relationCustomization.Id).CreateNew(sourceId, sourceId, targetId);
            // The matrix relation takes the new data item's id as its ID; OnDeleteRelation relies
            // on this to find the model data again.
            DataRelation newDataRelation = new DataRelation(newRelationData.Id, relation.Caption, relation.Caption,
                fromId, toId);
            newDataRelation.Tag = relationCustomization.Id;
            this.MelveRelMatrix.AddDataRelation(newDataRelation);
            // A two-way relation gets a second matrix entry with the ends reversed and the same
            // data id, so it shows in both mirrored cells while the model holds one data item.
            if (relation.Direction == "双向")
            {
                //而所选择的想==图类型如果是双向的，则再维护一个关系
                DataRelation newDataRelation1 = new DataRelation(newRelationData.Id, relation.Caption, relation.Caption,
                    toId, fromId);
                newDataRelation1.Tag = relationCustomization.Id;
                this.MelveRelMatrix.AddDataRelation(newDataRelation1);
            }
            BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));            
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// Removes one relation from the matrix and, if it maps to model data, from the model tree,
        /// then rebuilds the legend, all inside one transaction.
        /// </summary>
        private void OnDeleteRelation(DataRelation relation)
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("删除数据");
            this.MelveRelMatrix.DeleteDataRelation(relation.ID);
            // Matrix relation IDs are model data ids, so the same ID finds the data item to remove
            // from the tree; if none is found, only the matrix entry is removed.
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relation.ID, out DataItem relationData);
            if (relationData != null)
            {
                BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(relationData, TreeOperate.Remove);
            }
            DataRelation[] dataRelations = this.MelveRelMatrix.GetAllDataRelation();
            var relationType = dataRelations.Select(o => o.RelationType).Distinct();
            // The legend is rebuilt from the relation types still in the matrix. Example: deleting
            // the last relation of caption X drops X from the legend, while X stays if another
            // relation of that type remains.
            _legendItems = _relationLineItems.Where(o => relationType.Contains(o.Caption)).ToList(); //用这种方式不用管删除的关系了，根据存在的关系类型来确定图例项
            // The colour list is cleared first so that types no longer present do not keep their
            // colours when the remaining ones are added back.
            this.MelveRelMatrix.ClearRelationType();
            foreach (var lItem in _legendItems)
            {
                this.MelveRelMatrix.AddRelationColor(lItem.Caption, lItem.LineColor, true);
            }
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// Batch form of OnDeleteRelation: every matrix entry is removed, but the refresh and tree
        /// deletion run once, for the data items that could be found.
        /// </summary>
        private void OnDeleteAllRelation(List<DataRelation> dataRelations)
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("删除数据");
            List<DataItem> dataList = new List<DataItem>();
            foreach (var relation in dataRelations)
            {
                this.MelveRelMatrix.DeleteDataRelation(relation.ID);
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relation.ID, out DataItem relationData))
                {
                    dataList.Add(relationData);
                }
            }
            // With an empty list, or when no id maps to model data, there is no refresh or tree
            // change, though the matrix entries are already gone.
            if (dataList.Count > 0)
            {
                BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
                ProductTreeServiceProxyer.Instance().DeleteTreeNodes(dataList, TreeOperate.Remove);
            }
            WholeCommandService.Instance().EndTransactionCommandSet("");
            // Here the legend is rebuilt after the transaction has ended, using the same rule as
            // the single delete: keep only the types still present.
            DataRelation[] remainRelations = this.MelveRelMatrix.GetAllDataRelation(); //批量删除重刷图例
            var relationType = remainRelations.Select(o => o.RelationType).Distinct();
            _legendItems = _relationLineItems.Where(o => relationType.Contains(o.Caption)).ToList();
            this.MelveRelMatrix.ClearRelationType();
            foreach (var lItem in _legendItems)
            {
                this.MelveRelMatrix.AddRelationColor(lItem.Caption, lItem.LineColor, true);
            }
        }

        /// <summary>
        /// Centres the product tree on the most specific selection: a selected cell's first
        /// relation, otherwise the row, then the column, and MainData when nothing is selected.
        /// </summary>
        public void OnFixTreePosition()
        {
            MatrixTreeNode? col = null;
            MatrixTreeNode? row = null;
            DataRelation? relation = null;
            var columns = MelveRelMatrix.GetSelectedColumnNodes();
            var rows = MelveRelMatrix.GetSelectedRowNodes();
            var relation1 = MelveRelMatrix.GetSelectedCellsRelations();
            if (columns?.Count > 0)
            {
                col = columns[0];
            }
            if (rows?.Count > 0)
            {
                row = rows[0];
            }
            // With both a row and a column selected, the first relation of the selected cells
            // wins; if the cell has none, the row node is used, not the column.
            if (col != null && row != null)
            {
                if (relation1 != null && relation1 != null && relation1.Length > 0)
                {
                    relation = relation1[0];
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(relation.ID, "Central");
                    return;
                }
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(row.ID, "Central");
            }
            else if (col != null && row == null)
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(col.ID, "Central");
            }
            else if (row != null && col == null)
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(row.ID, "Central");
            }
            else
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(MainData.Id, "Central");
            }
        }

        /// <summary>
        /// Back and forward navigation are both keyed by MainData.Id, so each matrix view has its
        /// own history.
        /// </summary>
        private void btnDoBack_ItemClick()
        {
            GlobalInterfaceController.Instance().MainViewOperate.DoBackward(MainData.Id);
        }

        private void btnDoForward_ItemClick()
        {
            GlobalInterfaceController.Instance().MainViewOperate.DoForward(MainData.Id);
        }

        /// <summary>
        /// Moves the selected column node locally, records the new sibling order, and runs the move
        /// command inside one transaction.
        /// </summary>
        private void OnMoveLeftRight(bool isLeft)
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("数据移动");
            //先刷新本地数据
            MelveRelMatrix.MoveTreeNode(isLeft);
            //更改排序
            MatrixTreeNode? selectNode = null;
            // Only the first selected node sets the recorded order; if nothing is selected, only
            // the local move and the empty transaction remain.
            var selCol = MelveRelMatrix.GetSelectedNode();
            if(selCol?.Count>0)
            {
                selectNode = selCol[0];
            }
            if (selectNode != null)
            {
                // orderCol maps a parent id to the ordered ids of that parent's children and is
                // created on first use.
                if(orderCol == null)
                {
                    orderCol = new Dictionary<string, List<string>>();
                }
                if(!orderCol.ContainsKey(selectNode.PID))
                {
                    orderCol[selectNode.PID] = new List<string>();
                }
                // The list is cleared before it is refilled, so repeated moves under one parent
                // replace the order instead of appending to it.
                orderCol[selectNode.PID].Clear();
                // A node without a parent is top level, so its siblings are the tree's root nodes;
                // otherwise they are its parent's children, read after the local move so the list
                // matches the new order.
                if (selectNode.Parent == null)
                {
                    foreach (var colNode in selectNode.Tree.Nodes)
                    {
                        orderCol[selectNode.PID].Add(colNode.ID);
                    }
                }
                else
                {
                    foreach (var colNode in selectNode.Parent.Nodes)
                    {
                        orderCol[selectNode.PID].Add(colNode.ID);
                    }
                }
                List<PropertyInfo> propertyInfos = new List<PropertyInfo>();
                // The order map is stored as JSON in the columnCustomOrder property, and
                // columnSortingMode is set to "Custom" alongside it.
                var columnCustomOrderProp = GetPropertyInfo("columnCustomOrder", Newtonsoft.Json.JsonConvert.SerializeObject(orderCol));
                if (columnCustomOrderProp != null)
                {
                    propertyInfos.Add(columnCustomOrderProp);
                }
                var columnSortModeProp = GetPropertyInfo("columnSortingMode", "Custom");
                if (columnSortModeProp != null)
                {
                    propertyInfos.Add(columnSortModeProp);
                }
                // The command gets the moved node's id and the direction, so the persisted change
                // matches the local move made above.
                BusinessCommandService.Instance().ExecuteCommand(new MatrixMoveRowOrColumnCommand(MainData, selectNode.ID, isLeft, false));
                
            }
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }
    }
}
