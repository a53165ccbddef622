/*
 * Builds the row context menu of a matrix-style table and carries out its row edits: delete from
 * model, remove from view, and move up or down. It keeps three id lists (removeItems, addItems,
 * sortItems) in step with the table, and with MainData's "excludeElement", "additionalElements"
 * and "rowOrder" properties. Each edit opens a WholeCommandService transaction set, changes
 * _BaseTable, rewrites the lists, runs a command and closes the set. The refresh paths reload the
 * lists from MainData before LoadDataSource rebuilds the table. The ITableMatrixOperate members
 * route condition changes, moves, column setup, image and Excel export to _BaseTable or to the
 * condition setters.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Property.Models;
using Newtonsoft.Json;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.Interface;
using Avalonia.Threading;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Views;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
    {

        /// <summary>
        /// Fills the given context menu for the selected row; IsTableSelf decides between the
        /// row-editing items and the diagram-locate item.
        /// </summary>
        public void FillDataItemMenu(ContextMenu contextMenu, bool IsTableSelf)
        {
            // With nothing selected, MainData becomes the selection, so every command below and
            // the simulation check at the end have a non-null item to read.
            if (_BaseTable.CurrentSeletedDataItem == null)
            {
                _BaseTable.CurrentSeletedDataItem = MainData;
            }
            // Each command lambda reads _BaseTable.CurrentSeletedDataItem when it is invoked, not
            // when the menu is built, so it acts on whatever is selected at click time.
            var subMenu = new MenuItem
            {
                Header = "属性",
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/属性.png")
                },
                Command = ReactiveCommand.Create(() => { GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(_BaseTable.CurrentSeletedDataItem); })
            };
            var subMenu2 = new MenuItem
            {
                Header = "上移",
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/op_上移.png")
                },
                Command = ReactiveCommand.Create(() => MoveUp())
            };
            var subMenu3 = new MenuItem
            {
                Header = "下移",
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/op_下移.png")
                },
                Command = ReactiveCommand.Create(() => MoveDown())
            };
            var subMenu5 = new MenuItem
            {
                Header = "在工程模型中定位",
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/工程模型.png")
                },
                Command = ReactiveCommand.Create(() =>
                {
                    // Same call as the "在图表模型中定位" item below; only the target string differs
                    // ("Central" here, "Diagram" there).
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(_BaseTable.CurrentSeletedDataItem.Id, "Central");
                })
            };
            var subMenu4 = new MenuItem
            {
                Header = "在图表模型中定位",
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/图表模型.png")
                },
                Command = ReactiveCommand.Create(() =>
                {
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(_BaseTable.CurrentSeletedDataItem.Id, "Diagram");
                })
            };
                
                
            var subMenu6 = new MenuItem
            {
                Header = "从视图移除",
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/op_从视图删除.png")
                },
                Command = ReactiveCommand.Create(() => RemoveFromView())
            };
            var subMenu7 = new MenuItem
            {
                Header = "从模型删除",
                Icon = new Image
                {
                    Source = new Bitmap("Images/Assets/op_从模型删除.png")
                },
                Command = ReactiveCommand.Create(() => DeleteFromModel())
            };
            // These three stay null unless the SchemaId check below matches; subMenu9 later serves
            // as the sign that all three were built.
            MenuItem subMenu9 = null;
            MenuItem subMenu10 = null;
            MenuItem subMenu11 = null;

            if (MainData.SchemaId == "fbdd02bf-f672-4592-a8a5-d96039b04a29")
            {
                //子系统添加子菜单
                subMenu11 = new MenuItem
                {
                    Header = "新建同级",
                    Icon = new Image
                    {
                        Source = new Bitmap("Images/Assets/op_新建.png")
                    },
                };
                // The three "新建" items get no Command of their own; AddChildMenuItem is what gives
                // them content.
                AddChildMenuItem(subMenu11);
                subMenu10 = new MenuItem
                {
                    Header = "新建子级",
                    Icon = new Image
                    {
                        Source = new Bitmap("Images/Assets/op_新建.png")
                    },
                };
                AddChildMenuItem(subMenu10);
                subMenu9 = new MenuItem
                {
                    Header = "末尾新建",
                    Icon = new Image
                    {
                        Source = new Bitmap("Images/Assets/op_新建.png")
                    },
                };
                AddChildMenuItem(subMenu9);
            }
            

            // Every menu starts with "属性", a separator and "在工程模型中定位"; the rest depends on
            // IsTableSelf.
            contextMenu.Items.Add(subMenu);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(subMenu5);
            // A row menu gets move up and move down, the optional create group, and then
            // remove-from-view and delete-from-model after a separator.
            if (!IsTableSelf)
            {
                contextMenu.Items.Add(subMenu2);
                contextMenu.Items.Add(subMenu3);
                // subMenu9 is non-null only when the schema branch ran, and that branch sets
                // subMenu9, subMenu10 and subMenu11 together, so adding all three here is safe.
                if (subMenu9 != null)
                {
                    contextMenu.Items.Add(new Separator());
                    contextMenu.Items.Add(subMenu11);
                    contextMenu.Items.Add(subMenu10);
                    contextMenu.Items.Add(subMenu9);
                }

                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(subMenu6);
                contextMenu.Items.Add(subMenu7);
            }
            else
            {
                //工程自己的矩阵不显示从视图移除按钮
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(subMenu4);
            }

            // Tested against the selected item's SchemaId, not MainData's, so the simulation
            // submenu depends on the clicked row, or on MainData after the fallback above.
            if (_BaseTable.CurrentSeletedDataItem.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700")
            {
                MenuItem menu = new MenuItem()
                {
                    Header = "仿真",
                    Icon = new Image()
                    {
                        Source = new Bitmap("Images/Assets/编译仿真.png")
                    }
                };
                menu.Items.Add(new MenuItem()
                {
                    Header = "编译仿真",
                    Icon = new Image()
                    {
                        Source = new Bitmap("Images/Assets/编译仿真.png")
                    },
                    Command = ReactiveCommand.Create(() =>
                    {
                        GlobalInterfaceController.Instance().MainViewOperate.ShowOperateArea(OperateAreaType.Simulation);
                        // The simulation area is shown even when no handler is attached; the
                        // handler is called only if one is set.
                        if (SimulationDiagramService.Instance.SimulationInitHandel != null)
                        {
                            SimulationDiagramService.Instance.SimulationInitHandel(_BaseTable.CurrentSeletedDataItem, null);
                        }

                    })
                });
                contextMenu.Items.Add(menu);
            }
        }

        /// <summary>
        /// Resolves the selected row's DataId through the current work; if the item is not found,
        /// nothing is changed, not even the table row.
        /// </summary>
        void DeleteFromModel()
        {
            if (_BaseTable != null && _BaseTable.SelectedRow != null)
            {
                DataItem diter;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(_BaseTable.SelectedRow.DataId, out diter))
                {
                    // The transaction set is titled with the item's Value, and it holds the row
                    // deletion, the list updates and the tree node deletion.
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + diter.Value);

                    _BaseTable.DeleteSelectRow();

                    var propertyInfoList = new List<Command.PropertyInfo>();

                    if (addItems.Exists(o => o == diter.Id))
                    {
                        addItems.Remove(diter.Id);
                    }
                    // So are the items under it, which the delete takes with it.
                    if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(diter.Id, out List<DataItem> under))
                        addItems.RemoveAll(o => under.Exists(u => u.Id == o));
                    
                    // List.Remove is a no-op when the id is not in the row order.
                    sortItems.Remove(diter.Id);

                    // Lists are joined with ';', e.g. ["a","b"] gives "a;b", the same separator
                    // that ToListBySplit(';') splits on when the lists are reloaded; a null result
                    // from GetPropertyInfo is skipped.
                    var propertyInfo2 = GetPropertyInfo("additionalElements", string.Join(";", addItems));
                    if (propertyInfo2 != null)
                    {
                        propertyInfoList.Add(propertyInfo2);
                    }
                    var propertyInfo3 = GetPropertyInfo("rowOrder", string.Join(";", sortItems));
                    if (propertyInfo3 != null)
                    {
                        propertyInfoList.Add(propertyInfo3);
                    }

                    // The model node is deleted before EndTransactionCommandSet, so it falls
                    // inside the same set as the row removal.
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(diter);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                }

            }
        }

        /// <summary>
        /// 从矩阵列表移出
        /// </summary>
        void RemoveFromView()
        {
            // The transaction set opens whenever _BaseTable exists and is closed at the end even
            // if no row was removed, keeping Begin and End paired.
            if (_BaseTable != null)
            {

                WholeCommandService.Instance().BeginTransactionCommandSet("移除数据");
                // DeleteSelectRow returns the removed row or null; with no row removed, delDataId
                // stays empty and every list update is skipped.
                SysRow? delRow = _BaseTable.DeleteSelectRow();
                string delDataId = string.Empty;
                if (delRow != null)
                {
                    delDataId = delRow.DataId;
                }
                // An id already excluded is not processed again; because of this guard, the Exists
                // check below always adds the id.
                if (!string.IsNullOrEmpty(delDataId) && !removeItems.Contains(delDataId))
                {
                    var propertyInfoList = new List<Command.PropertyInfo>();

                    // Moves the id from the added list to the excluded list and drops it from the
                    // order: with addItems ["a","b"] and "b" removed, addItems becomes ["a"],
                    // removeItems gains "b" and "b" leaves sortItems.
                    if (addItems.Exists(o => o == delDataId))
                    {
                        addItems.Remove(delDataId);
                    }

                    if (!removeItems.Exists(o => o == delDataId))
                    {
                        removeItems.Add(delDataId);
                    }
                    sortItems.Remove(delDataId);

                    var propertyInfo = GetPropertyInfo("excludeElement", string.Join(";", removeItems));
                    if (propertyInfo != null)
                    {
                        propertyInfoList.Add(propertyInfo);
                    }

                    var propertyInfo2 = GetPropertyInfo("additionalElements", string.Join(";", addItems));
                    if (propertyInfo2 != null)
                    {
                        propertyInfoList.Add(propertyInfo2);
                    }

                    var propertyInfo3 = GetPropertyInfo("rowOrder", string.Join(";", sortItems));
                    if (propertyInfo3 != null)
                    {
                        propertyInfoList.Add(propertyInfo3);
                    }

                    // The matrix refresh command runs inside the transaction set only when the
                    // lists actually changed.
                    BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
                }

                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }

        /// <summary>
        /// 上移
        /// </summary>
        void MoveUp()
        {
            // The table row is moved first, so the order read back below already reflects the new
            // position.
            if (_BaseTable != null && _BaseTable.SelectedRow != null)
            {
                var selectRow= _BaseTable.SelectedRow;
                _BaseTable.MoveRow(selectRow, true);

                WholeCommandService.Instance().BeginTransactionCommandSet("数据移动");

                var rows = _BaseTable.DataTable.SysRows;
                var ids = new List<string>();
                // Flattens the row tree in depth-first pre-order: roots A (children A1, A2) and B
                // give A;A1;A2;B.
                GetAllRowsDataIds(rows?.ToList(),ids);
                // sortItems is replaced outright by the new list, not merged with the old order.
                sortItems =ids;
                var propertyInfo3 = GetPropertyInfo("rowOrder", string.Join(";", ids));

                

                // The direction flag matches the one given to MoveRow above; MoveDown passes false
                // in the same position.
                BusinessCommandService.Instance().ExecuteCommand(new MatrixMoveRowOrColumnCommand(MainData,selectRow.DataId, true,true));
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }

        /// <summary>
        /// 下移
        /// </summary>
        void MoveDown()
        {
            if (_BaseTable != null && _BaseTable.SelectedRow != null)
            {
                var selectRow = _BaseTable.SelectedRow;
                // Mirrors MoveUp with the direction flag false in both MoveRow and the move
                // command.
                _BaseTable.MoveRow(selectRow, false);

                WholeCommandService.Instance().BeginTransactionCommandSet("数据移动");

                var rows = _BaseTable.DataTable.SysRows;
                var ids = new List<string>();
                GetAllRowsDataIds(rows?.ToList(), ids);
                sortItems = ids;
                var propertyInfo3 = GetPropertyInfo("rowOrder", string.Join(";", ids));


                BusinessCommandService.Instance().ExecuteCommand(new MatrixMoveRowOrColumnCommand(MainData, selectRow.DataId, false, true));
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }
        
        /// <summary>
        /// 递归获取所有行的dataId
        /// </summary>
        /// <param name="ListRows"></param>
        /// <param name="ResultDataIds"></param>
        void GetAllRowsDataIds(List<SysRow>? ListRows, List<string> ResultDataIds)
        {
            // A null or empty list adds nothing, since a null ?.Count makes the comparison false;
            // recursion goes as deep as the row tree.
            if (ListRows?.Count > 0)
            {
                foreach (var row in ListRows)
                {
                    // The parent id is added before its children, which gives the pre-order.
                    ResultDataIds.Add(row.DataId);
                    if (row.Children?.Count > 0)
                    {
                        GetAllRowsDataIds(row.Children.ToList(), ResultDataIds);
                    }
                }
            }
        }


        /// <summary>
        /// 重新加载表格
        /// </summary>
        private async Task ReLoadTableDataAsync()
        {
             // Only delegates to RefreshDatasAsync, so it shows the same loading message.
             await RefreshDatasAsync();
        }

        private async Task RefreshDatasAsync()
        {
            // The lists are reset to empty first, so a property missing from MainData leaves its
            // list empty instead of keeping old ids.
            await  ProgressService.Instance().RunWithLoadingAsync("正在生成数据，请稍等...", async () =>
           {
               removeItems = new List<string>();
               addItems = new List<string>();
               sortItems = new List<string>();
               DataProperty dataProperty;
               if (MainData.TryGetDataProperty("excludeElement", out dataProperty))
               {
                   removeItems = dataProperty.Value.ToListBySplit(';').ToList();
               }

               DataProperty dataProperty2;
               if (MainData.TryGetDataProperty("additionalElements", out dataProperty2))
               {
                   addItems = dataProperty2.Value.ToListBySplit(';').ToList();
               }
               DataProperty dataProperty3;

               if (MainData.TryGetDataProperty("rowOrder", out dataProperty3))
               {
                   sortItems = dataProperty3.Value.ToListBySplit(';').ToList();
               }

               await  Task.Delay(300);

               // LoadDataSource goes through Dispatcher.UIThread, so the table rebuild runs on the
               // UI thread whatever thread the loading callback resumes on.
               await Dispatcher.UIThread.InvokeAsync((() =>
               {

                   LoadDataSource();
               }));

       });

        }

        /// <summary>
        /// 更新表格
        /// </summary>
        public void RefreshTableData()
        {
            // Rebuilds from the lists already in memory without rereading MainData's properties.
            LoadDataSource();
        }

        /// <summary>
        /// Maps a changed property name to the setter that refreshes that condition; the three
        /// show* names share SetShowCondition, and unknown names are ignored.
        /// </summary>
        void ITableMatrixOperate.RefreshCondition(string propertyName)
        {
            switch (propertyName)
            {
                case "rowElementType":
                    SetElementTypeData();
                    break;
                case "scope":
                    SetBtnRangeDataEx();
                    break;
                case "columnIds":
                    SetBtnColumnsData();
                    break;
                case "HideSetArea":
                    SetBtnHideSetAreaData();
                    break;
                case "showScope":
                case "showElementType":
                case "showFilter":
                    SetShowCondition();
                    break;
                //显示子类型
                case "typeIncludeSubtypes":
                    SetTypeIncludeSubtypes();
                    break;
                default:
                    break;
            }
        }

        void ITableMatrixOperate.RefreshDatas()
        {

            // Same list reload as RefreshDatasAsync, but synchronous and without the loading
            // message, and it also applies showFullPath.
            removeItems = new List<string>();
            addItems = new List<string>();
            sortItems = new List<string>();
            DataProperty dataProperty;
            if (MainData.TryGetDataProperty("excludeElement", out dataProperty))
            {
                removeItems = dataProperty.Value.ToListBySplit(';').ToList();
            }

            DataProperty dataProperty2;
            if (MainData.TryGetDataProperty("additionalElements", out dataProperty2))
            {
                addItems = dataProperty2.Value.ToListBySplit(';').ToList();
            }
            DataProperty dataProperty3;
            if (MainData.TryGetDataProperty("rowOrder", out dataProperty3))
            {
                sortItems = dataProperty3.Value.ToListBySplit(';').ToList();
            }
            
            DataProperty dataProperty4;
            bool IsShowFullPathOfCellValue;
            // showFullPath is applied only when a table exists and the value parses as a bool
            // (case-insensitive "true" or "false"); otherwise the table keeps its current setting.
            if (MainData.TryGetDataProperty("showFullPath", out dataProperty4)&&_BaseTable!=null)
            {
               if(bool.TryParse(dataProperty4.Value,out IsShowFullPathOfCellValue))
                {
                    _BaseTable.IsShowFullPathOfCellValue = IsShowFullPathOfCellValue;
                }
            }
            LoadDataSource();
        }

        void ITableMatrixOperate.RefreshDataByDisplayModel(TableDisplayMode mode)
        {
            if(_BaseTable!=null)
            {
                // The mode is set before LoadDataSource so that the rebuild uses it; without a
                // table, nothing happens.
                _BaseTable.CurrentTableDisplayMode = mode;
                LoadDataSource();
            }
        }
        void ITableMatrixOperate.RemoveFormView(List<DataItem> dataItems,bool isRow)
        {

        }
        void ITableMatrixOperate.AddExisting(List<DataItem> dataItems,  bool isRow)
        {
           
        }
        void ITableMatrixOperate.MoveData(string id, bool isUp, bool isRow)
        {
            if (_BaseTable!=null)
            {
                // Moves only the table row by id; isRow is not used, and neither sortItems nor any
                // command is updated here.
                _BaseTable.MoveRowById(id, isUp);
            }
        }
        void ITableMatrixOperate.ChangeAxes()
        {
            
        }
        void ITableMatrixOperate.NodeCollegeOrExpand(string id, bool isExpand, bool isRow)
        {
            
        }
        void ITableMatrixOperate.SetColumns()
        {
            // Both column lists are cleared first, so a missing "columnIds" or "hideColumn"
            // property leaves that list empty.
            colums.Clear();
            hideCols.Clear();
            DataProperty dataProperty;
            if (MainData.TryGetDataProperty("columnIds", out dataProperty))
            {
                string[] array = dataProperty.Value.ToListBySplit(';');
                colums.AddRange(array);
            }
            DataProperty dataProperty2;
            if (MainData.TryGetDataProperty("hideColumn", out dataProperty2))
            {
                string[] array2 = dataProperty2.Value.ToListBySplit(';');
                hideCols.AddRange(array2);
            }
        }

        void ITableMatrixOperate.RemoveFormView(List<string> ids,bool isRemove)
        {
            
        }
        DataItem ITableMatrixOperate.getCurrentDataItem()
        {
            // The matrix's own data item is returned, not the selected row's item.
            return MainData;
        }


        Diagram? ITableMatrixOperate.GetCurrentDiagram()
        {
            return null;
        }
        bool ITableMatrixOperate.IsPresentation { get; set; }
        void ITableMatrixOperate.OnGrid()
        {
            
        }

        void ITableMatrixOperate.OnExpand()
        {

        }

        void ITableMatrixOperate.OnScale(double value)
        {

        }
        bool ITableMatrixOperate.IsShowProgress { get; set; }

        object ITableMatrixOperate.GetAllData()
        {
            return null;
        }
        /// <summary>
        /// Returns the image only when a table exists, imgName is non-empty and the image is a
        /// RenderTargetBitmap; in that case it is saved to imgName first, otherwise null is
        /// returned.
        /// </summary>
        IImage? ITableMatrixOperate.SavePicture(string imgName)
        {
            if (_BaseTable == null)
                return null;
            var image = _BaseTable.GetImage();
            if (!string.IsNullOrEmpty(imgName)&& image!=null)
            {
                if(image is RenderTargetBitmap bitmap)
                {
                    bitmap.Save(imgName);
                    return bitmap;
                }
            }
            return null;
        }
        void ITableMatrixOperate.HistoryOperUndo(global::MelveRel.DiagramMap.Core.Interface.ICommand command) { }
        void ITableMatrixOperate.HistoryOperRedo(global::MelveRel.DiagramMap.Core.Interface.ICommand command) { }

        void ITableMatrixOperate.ResetBackForwardEnable()
        {
            // Delegates to InitBackForwardEnable.
            InitBackForwardEnable();
        }

        /// <summary>
        /// 导出Excel格式
        /// </summary>
        bool ITableMatrixOperate.ExportExcel(string path)
        {
            
            // Starts from an empty DataTable, so without a table the export is still called with
            // no rows; MainData.Value is passed as the third argument.
            DataTable dataTable = new DataTable();
            if (_BaseTable!=null)
            {
              dataTable = _BaseTable.GetTableDataToDataTable();
            }           
            return ExcelHelpService.Instance().ExportDataTableToExcel(dataTable, path, MainData.Value);
        }
        /// <summary>
        /// Runs every condition setter in a fixed order: element type, range, type display, display
        /// mode, columns, hidden area, removed, added and sort data, show conditions, full path,
        /// element number and subtypes.
        /// </summary>
        private void FillConditionData()
        {
            SetElementTypeData();
            SetBtnRangeDataEx();
            SetElementTypeDisplay();
            SetTableDisplayMode();
            SetBtnColumnsData();
            SetBtnHideSetAreaData();
            SetRemoveData();
            SetAddData();
            SetSortData();
            SetShowCondition();
            SetShowFullPath();
            SetShowElementNumber();
            //显示子类型
            SetTypeIncludeSubtypes();
        }
    }
}
