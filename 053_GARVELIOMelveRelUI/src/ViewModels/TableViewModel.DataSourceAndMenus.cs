/*
 * Gathers table rows from the scope elements in RangeDic, hands them to the table and stores their
 * ids on MainData, and builds the context menus for columns, classifier display and element
 * creation. RangeDic, filled by GetRangeDicData from a ';'-joined id list, must be set before
 * LoadDataSource runs, because the load reads no other scope source. LoadDataSource chooses a row
 * source per scope from MainData's schema and keeps the results in TableDataResult, with
 * TableDataResultAddRange dropping duplicate ids. The menus read shared state (ElementTypeDic,
 * ClassifierDic, hideCols, colums and _BaseTable) and route their clicks to the creation, column
 * and classifier handlers.
 */
using System;
using System.Reactive;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Data;
using System.Reactive.Concurrency;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.ConfigurationCache;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.DataAccess;
using Avalonia.Controls;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using Avalonia.Controls.Primitives;
using System.IO;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataAccess;
using Avalonia.Controls.Models.TreeDataGrid;
using System.Data.Common;
using MelveRel.Controls.Matrix;
using Avalonia.Media.Imaging;
using MelveRel.Controls.DiagramComparer;
using System.Collections.Concurrent;
using System.Threading.Tasks.Sources;
using Avalonia.Media;
using GARVELIO.MelveRel.DataService;
using System.Reactive.Subjects;
using System.Windows.Input;
using System.Xml.Linq;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using MagicOnion;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// The creation and dictionary paths call this after they change addItems or rowOrder, so a
        /// reload picks up the new ids through the table's additional-item handling.
        /// </summary>
        private void LoadDataSource()
        {
            // Collects the rows for every scope in RangeDic, adds config and additional rows,
            // applies the table filter, and hands the columns and rows to the table. The row ids
            // are then stored on MainData.
            List<DataItem> TableDatas = new List<DataItem>();
            // TableDataResult is created on first use and reused after that, so the per-scope
            // helpers below can append to it directly.
            if (TableDataResult == null)
            {
                TableDataResult = new List<DataItem>();
            }
            // The result list is reused and cleared here, so rows from a previous load never carry
            // over.
            TableDataResult.Clear();

            // Only the keys are used: type keys feed the schema and stereotype lookups, and
            // classifier keys feed the classifier-based lookups.
            List<string> typeList = ElementTypeDic.Select(o => o.Key).ToList();
            List<string> ClassifierList = ClassifierDic.Select(o => o.Key).ToList();

            //获取所有子element数据
            foreach (var item in RangeDic)
            {
                // The row source is picked per scope by MainData's schema id. Two schema ids use a
                // classifier-based lookup, two use the ICD lookup, and every other schema walks
                // the scope's descendants by type.
                if (MainData.SchemaId == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700" || MainData.SchemaId == "41c28c41-a8df-4bc6-af9e-934ea82c5413")
                {
                    if (MainData.SchemaId == "41c28c41-a8df-4bc6-af9e-934ea82c5413")
                    {
                        // Of the two classifier-based schemas, one reads metric rows and the other
                        // reads instance rows. Both take the same classifier key list.
                        GetMetricTableDatasByClassifier(item.Key, ClassifierList);
                    }
                    else
                    {
                        GetInstanceTableChildDatasByClassifier(item.Key, ClassifierList);
                    }
                }
                else if (MainData.SchemaId == "9a77043a-1e14-4435-80c5-e829dfc4c136" || MainData.SchemaId == "33bdf8c5-fe12-4352-8082-0c1f7f6b719f")
                {
                    GetICDTableDatas(item.Key, typeList);
                }
                else
                {
                    // The default source, for all other schemas, is the recursive type walk in
                    // GetChildDatasBySchemas.
                    GetChildDatasBySchemas(item.Key, typeList);
                }
            }

            // 添加配置行数据
            List<DataItem> configResult = BaseTable.GetConfigRowData(TableDataResult, MainData);
            // Config rows are computed from the scope rows gathered so far and appended after
            // them. A null or empty result adds nothing.
            if (configResult?.Count > 0)
            {
                TableDataResult.AddRange(configResult);
            }

            // TableDatas is the same list object as TableDataResult, not a copy. The
            // additional-item and filter calls below act on the list the class keeps.
            TableDatas = TableDataResult;
            // The additional-item call runs before the filter, and InitTable runs last, so the
            // table is built from the list as both calls leave it. colums and hideCols are passed
            // as fresh lists made by ToList.
            BaseTable.AddAdditonItems(TableDatas, MainData);
            BaseTable.FilterTableRemoveData(TableDatas, MainData);
            BaseTable.InitTable(MainData, colums.ToList(), hideCols.ToList(), TableDatas);

            if (TableDatas?.Count > 0)
            {
                // rawIds stays empty when MainData has no "rowElements" property, so any non-empty
                // id list then differs and is written.
                string rawIds = string.Empty;
                List<string> tempItemIds = TableDatas.Select(o => o.Id).ToList();
                if (ExtendMethodService.TryGetDataProperty(MainData, "rowElements", out DataProperty row))
                {
                    rawIds = row.Value;
                }
                // The row ids are stored ';'-joined in the "rowElements" property. For rows with
                // ids "a", "b", "c" the stored value is "a;b;c".
                string safeIds = string.Join(";", tempItemIds);
                // Writes back only when the joined list differs, so reloading an unchanged table
                // leaves the property untouched. When no rows are found this block is skipped and
                // the old value stays.
                if (!safeIds.Equals(rawIds))
                {
                    ExtendMethodService.TrySetDataPropertyValue(MainData, "rowElements", safeIds);
                }
            }

            //矩阵字段重置添加条件
            if (MainData.SchemaId == "41c28c41-a8df-4bc6-af9e-934ea82c5413" && TableDatas?.Count == 0)
            {
                // With no rows, the table is cleared and a new metric is computed, which adds one
                // row only when MainData's classifier holds GUIDs. If a row then exists, the first
                // one is selected, because the recalculation acts on the selected row.
                _BaseTable.ClearRow();
                btnCalculateNew_ItemClick();
                var rows = _BaseTable.GetAllTableRows();
                if (rows?.Count > 0)
                {
                    _BaseTable.CurrentSelectedRow = rows.First();
                    btnRecalculate_ItemClick();
                }
            }
        }

        //根据schemaId递归获取子节点数据
        private void GetChildDatasBySchemas(string rangeId, List<string> typeList)
        {
            // A scope id that does not resolve to a data item adds no rows.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rangeId, out DataItem rangeData))
            {
                bool isInList = false;
                foreach (var type in typeList)
                {
                    // The third argument is the inverse of isTypeIncludeSubtypes. The scope
                    // element itself becomes a row when its schema matches any listed type.
                    if (CustomizationExtend.IsGeneralizationFrom(rangeData.SchemaId,
                        type, !isTypeIncludeSubtypes))
                    {
                        isInList = true;
                        break;
                    }
                }
                if (isInList)
                {
                    // The scope element is added before its descendants, so when it also matches
                    // as a descendant the de-duplication keeps this earlier position.
                    TableDataResultAddRange(rangeData);
                }

                // If the data item access service cannot be obtained, only the scope element
                // itself, when it matched, becomes a row.
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                {
                    foreach (var type in typeList)
                    {
                        // A type with a customization item is matched by schema generalization.
                        // Any other type key is treated as an applied stereotype and matched by
                        // that instead.
                        if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork,
                            type, out CustomizationItem _))
                        {
                            // A type with a customization item also needs schema data here.
                            // Without it, that type contributes no descendants, and the stereotype
                            // path is not tried either.
                            if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, type, out SchemaDataItem schema))
                            {
                                // isTypeIncludeSubtypes is passed inverted, the same way as in the
                                // scope element check above, so both checks match subtypes alike.
                                List<DataItem> data = dataItemAccess.GetAllDataItemsByGeneralSchemaId(rangeId, type, !isTypeIncludeSubtypes);
                                foreach (var item in data)
                                {
                                    TableDataResultAddRange(item);
                                }
                            }
                        }
                        else
                        {
                            // A type key with no customization item is looked up as an applied
                            // stereotype among the scope's descendants.
                            List<DataItem> data = dataItemAccess.GetAllDataItemByAppliedStereotype(rangeId, type);
                            foreach (var item in data)
                            {
                                TableDataResultAddRange(item);
                            }
                        }
                    }
                }

            }
        }

        //去重
        private void TableDataResultAddRange(DataItem data)
        {
            // Rows are kept unique by Id; a row already present keeps its first position, so the
            // order rows were gathered in decides the table order.
            if (!TableDataResult.Exists(o => o.Id == data.Id))
            {
                // Exists scans the whole list for each add, so gathering n rows costs on the order
                // of n squared comparisons.
                TableDataResult.Add(data);
            }
        }

        /// <summary>
        /// Rebuilds RangeDic from a ';'-joined id list. For example, "a;b;a" adds a and b once
        /// each. Ids that do not resolve, or whose node caption is empty, are skipped. Any
        /// exception is swallowed, which leaves RangeDic holding the entries added before the
        /// failure.
        /// </summary>
        private void GetRangeDicData(string ids)
        {
            try
            {
                // Cleared before the split, so a null ids value throws inside the try and leaves
                // RangeDic empty rather than holding old scopes.
                RangeDic.Clear();
                foreach (var id in ids.Split(';'))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem data))
                    {
                        string name = data.GetCaptionOfNode();
                        if (!string.IsNullOrEmpty(name))
                        {
                            // The key check keeps a repeated id from throwing on Add, which would
                            // otherwise end the loop through the catch.
                            if (!RangeDic.Keys.Contains(id))
                            {
                                RangeDic.Add(id, name);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        //更改属性值，发送属性变更命令及执行监听
        private void RefreshProperty(string propertyName, string newValue)
        {
            // Unlike GetPropertyInfo in the creation code, this always writes and always wraps the
            // change in its own undoable transaction, and it does not compare the old and new
            // values first.
            string oldValue = null;
            DataProperty dataProperty;

            if (MainData.TryGetDataProperty(propertyName, out dataProperty))
            {
                oldValue = dataProperty.Value;
            }

            //发送命令集合开始标志
            WholeCommandService.Instance().BeginTransactionCommandSet("属性修改");
            // The old value is read before this write, so the change notice below gets both the
            // previous and the new value.
            MainData.TrySetDataPropertyValue(propertyName, newValue);
            // The change notice and property row refresh run only if the property already existed.
            // The matrix refresh command still runs, with a null schema id.
            if (dataProperty != null)
            {
                PropertyRefreshService.Instance().PropertyValueChanged(MainData, dataProperty, newValue, oldValue);
                GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(dataProperty.SchemaId, null);
            }
            // The condition refresh runs inside the same transaction, so undo reverts the property
            // write and this command together.
            BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshConditionCommand(MainData, dataProperty?.SchemaId));
            //执行命令集合结束标志
            WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
        }

        /// <summary>
        /// 右键列菜单项
        /// </summary>
        /// <returns></returns>
        public ContextMenu GetColContextMenu()
        {
            // The menu has one checkable entry per column, fixed columns first and then configured
            // extra columns. Toggling an entry calls ExtendColClick with the column's tag and its
            // new checked state.
            ContextMenu menu = new ContextMenu();


            // Without a table the fixed column list is empty, so only configured columns are
            // offered.
            List<TableColumnEntity> defaultCols = _BaseTable?.fixedCols ?? new List<TableColumnEntity>();
            // Fixed columns without an id are still listed in the menu, but they are not removed
            // from the extra columns.
            var fixedCodes = defaultCols.Where(o => !string.IsNullOrEmpty(o.ColumnId)).Select(o => o.ColumnId).ToList();

            // An empty hide list falls back to the table's custom hidden columns. The checkbox
            // states below depend on this.
            if (hideCols == null || hideCols.Count == 0)
            {
                hideCols = _BaseTable.CustomHideColData;
            }
            // Fixed columns come first. Extra columns are the configured columns that are not
            // fixed, and tables in WithoutSelectColumnTableIds get none.
            List<string> extendCols = colums.Except(fixedCodes).ToList();
            // For these table schemas the menu lists only the fixed columns and has no column
            // picker entry.
            if (WithoutSelectColumnTableIds.Contains(MainData?.SchemaId))
            {
                extendCols = new List<string>();
            }

            List<TableColumnEntity> AllCheckCols = new List<TableColumnEntity>();
            if (defaultCols?.Count > 0)
            {
                AllCheckCols.AddRange(defaultCols);
            }

            if (extendCols?.Count > 0)
            {
                foreach (var item in extendCols)
                {
                    // An extra column's caption comes from the schema property's NameAs, else from
                    // the data item with that id, else it stays empty and the header falls back to
                    // the id.
                    TableColumnEntity temp = new TableColumnEntity("", item, "");
                    if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, item, out SchemaPropertyItem schemaProperty))
                    {
                        temp.Caption = schemaProperty.NameAs;
                    }
                    else
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem data))
                        {
                            temp.Caption = data.Value;
                        }
                    }

                    // Duplicate ids in colums yield one entry. For example, colums ["p", "p"] with
                    // no fixed column gives a single entry "p".
                    if (AllCheckCols.Find(o => o.ColumnId == item) == null)
                    {
                        AllCheckCols.Add(temp);
                    }
                }
            }

            foreach (var item in AllCheckCols)
            {
                // An empty caption falls back to the column id and an empty id falls back to the
                // caption, so every item has both a header and a tag.
                string Name = string.IsNullOrEmpty(item.Caption) ? item.ColumnId : item.Caption;
                string Id = string.IsNullOrEmpty(item.ColumnId) ? item.Caption : item.ColumnId;
                MenuItem menuItem = new MenuItem
                {
                    Header = Name,
                    ToggleType = MenuItemToggleType.CheckBox,
                    IsChecked = false,
                    Tag = Id
                };

                // The handler reads menuItem through the closure, so each entry reports its own
                // tag.
                menuItem.Click += (s, e) =>
                {
                    // IsChecked has already toggled by the time Click runs, so this is the new
                    // state.
                    bool isChecked = menuItem.IsChecked;
                    ExtendColClick((menuItem.Tag).ToString(), isChecked);
                };
                // Checked means visible: a column is ticked unless its Id is in hideCols.
                if (!hideCols.Contains(Id))
                {
                    menuItem.IsChecked = true;
                }


                // Menu.Items.Add returns a value that is discarded here.
                _ = menu.Items.Add(menuItem);
            }

            if (!WithoutSelectColumnTableIds.Contains(MainData?.SchemaId))
            {
                // The separator and the "选择列" entry are added only when the schema is outside
                // WithoutSelectColumnTableIds, matching the empty extra column list above.
                _ = menu.Items.Add(new Separator());

                MenuItem AddMenuItem = new MenuItem
                {
                    Header = "选择列",
                    Command = ReactiveCommand.Create(async () => await SelectCols())
                };

                _ = menu.Items.Add(AddMenuItem);
            }

            return menu;
        }

        /// <summary>
        /// 获取所有表行的 DataId 列表
        /// </summary>
        private List<string> GetTableRowDataId()
        {
            // For example, row P with children C1 and C2, followed by row Q, gives P, C1, C2, Q.
            var result = new List<string>();

            // Walks the row tree depth first, so child row ids follow their parent's id. Rows with
            // an empty DataId are skipped, but their children are still visited.
            void CollectDataIds(IEnumerable<SysRow> rowList)
            {
                if (rowList == null) return;
                foreach (var row in rowList)
                {
                    if (!string.IsNullOrEmpty(row.DataId))
                    {
                        result.Add(row.DataId);
                    }
                    if (row.Children != null && row.Children.Any())
                    {
                        CollectDataIds(row.Children);
                    }
                }
            }

            // When BaseTable is null the count comparison is false, so an empty list is returned.
            if (BaseTable?.DataTable.SysRows.Count > 0)
            {
                CollectDataIds(BaseTable?.DataTable.SysRows);
            }
            return result;
        }

        /// <summary>
        /// 创建分类器显示上下文菜单
        /// </summary>
        /// <returns></returns>
        public ContextMenu GetDisplayClassiferContextMenu()
        {
            // Each entry is ticked unless its classifier id is in the table's
            // NotIncludeClassifierDataIds. Toggling it updates that list and refreshes the table's
            // data.
            ContextMenu menu = new ContextMenu();
            try
            {
                if (ExtendMethodService.TryGetDataProperty(MainData, "classifier", out DataProperty dataProperty))
                {
                    // Only a "classifier" value that parses as GUIDs yields menu items, and ids
                    // that do not resolve are skipped.
                    if (GeneralExtensionClass.IsGuids(dataProperty.Value, out List<string> ids))
                    {
                        // A property that is absent, or that does not parse, returns an empty
                        // menu.
                        if (ids?.Count > 0)
                        {
                            var baseTable = _BaseTable;
                            foreach (var id in ids)
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem classifierData))
                                {
                                    MenuItem itemMenu = new MenuItem
                                    {
                                        Header = classifierData.Value,
                                        ToggleType = MenuItemToggleType.CheckBox,
                                        Tag = classifierData.Id,
                                        IsChecked = !baseTable.NotIncludeClassifierDataIds.Contains(classifierData.Id)

                                    };

                                    // The click passes the classifier id from Tag and the
                                    // already-toggled checked state.
                                    itemMenu.Click += (s, e) =>
                                    {
                                        bool isChecked = itemMenu.IsChecked;
                                        ChangeTableColumnsBySelectedClassifier(itemMenu.Tag.ToString(), isChecked);
                                    };

                                    menu.Items.Add(itemMenu);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception, the entries built so far are returned.
                Console.WriteLine(ex);
            }
            return menu;
        }

        /// <summary>
        /// 改变选中单选后的表行列
        /// </summary>
        /// <param name="classifierId"></param>
        private void ChangeTableColumnsBySelectedClassifier(string classifierId, bool isChecked)
        {
            // NotIncludeClassifierDataIds holds the excluded classifiers. The Contains checks keep
            // each id in it at most once, and ticking an entry removes its id.
            var baseTable = _BaseTable;
            if (baseTable != null)
            {
                // 根据是否选择来加入或包含分类器ID
                if (isChecked)
                {
                    if (baseTable.NotIncludeClassifierDataIds.Contains(classifierId))
                        baseTable.NotIncludeClassifierDataIds.Remove(classifierId);
                }
                else
                {
                    if (!baseTable.NotIncludeClassifierDataIds.Contains(classifierId))
                        baseTable.NotIncludeClassifierDataIds.Add(classifierId);
                }
                // The refresh runs after every toggle, including one that leaves the list
                // unchanged.
                RefreshDatasAsync();
            }
        }

        /// <summary>
        /// 创建新建元素上下文菜单
        /// </summary>
        /// <returns></returns>
        public ContextMenu GetCreateContextMenu()
        {
            // Depending on MainData's schema this returns entries to pick from, or creates data at
            // once and returns an empty menu.
            ContextMenu menu = new ContextMenu();
            try
            {
                if (_BaseTable != null)
                {
                    // Reset on every menu build, so a child-row flag from an earlier action does
                    // not carry over.
                    _BaseTable.IsCreateChildRow = false;
                }
                if (MainData != null)
                {
                    switch (MainData?.SchemaId)
                    {
                        case "08d914e5-1bd4-4fe7-8849-bbdd91c6b700":
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.OwnerId,
                                    out DataItem relData))
                                {
                                    // With several classifiers the menu offers one item per
                                    // classifier. With exactly one, the instance is created at
                                    // once and the returned menu is empty.
                                    if (ClassifierDic.Count > 1)
                                    {
                                        foreach (var element in ClassifierDic)
                                        {
                                            // Classifiers that do not resolve get no entry. Each
                                            // entry's command captures that classifier's data item
                                            // together with the owner element relData.
                                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, element.Key, out DataItem elementData))
                                            {
                                                MenuItem mi = new MenuItem
                                                {
                                                    Header = element.Value,
                                                    Command = ReactiveCommand.Create(() =>
                                                    {
                                                        CreateInstance(relData, elementData);
                                                    })
                                                };
                                                menu.Items.Add(mi);
                                            }
                                        }
                                    }
                                    else if (ClassifierDic.Count == 1)
                                    {
                                        // With exactly one classifier, FirstOrDefault yields that
                                        // entry.
                                        var item = ClassifierDic.FirstOrDefault();
                                        string firstId = item.Key;

                                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, firstId,
                                            out DataItem elementData))
                                        {
                                            // The category is checked only in the
                                            // single-classifier case. In the multi-classifier case
                                            // stereotype entries still get menu items.
                                            DataCategory typeFlag = DataExtends.GetDataItemCategory(SingleApp.Instance().CurrentWork, firstId);
                                            // A single classifier that is an applied stereotype
                                            // creates nothing, and the empty menu is returned.
                                            if (typeFlag == DataCategory.AppliedStereotype)
                                            {
                                                return menu;
                                            }

                                            CreateInstance(relData, elementData);
                                        }
                                    }
                                }
                                break;
                            }
                        // The three headers are the literals CreateReqDataByMenuItem dispatches
                        // on. AddChildMenuItem copies each header into the command parameter of
                        // that entry's sub-items.
                        case "fbdd02bf-f672-4592-a8a5-d96039b04a29":
                            {
                                MenuItem siblingMenu = new MenuItem
                                {
                                    Header = "新建同级",
                                };
                                // All three entries get the same child items from
                                // AddChildMenuItem.
                                AddChildMenuItem(siblingMenu);
                                menu.Items.Add(siblingMenu);

                                MenuItem childMenu = new MenuItem
                                {
                                    Header = "新建子级",
                                };
                                AddChildMenuItem(childMenu);
                                menu.Items.Add(childMenu);

                                MenuItem lastMenu = new MenuItem
                                {
                                    Header = "末尾新建",
                                };
                                AddChildMenuItem(lastMenu);
                                menu.Items.Add(lastMenu);

                                break;
                            }
                        case "41c28c41-a8df-4bc6-af9e-934ea82c5413":
                            {
                                MenuItem itemMenu = new MenuItem
                                {
                                    Header = "计算新度量",
                                };
                                // The handler clears the selected row after the new metric is
                                // computed.
                                itemMenu.Click += (sender, e) =>
                                {
                                    btnCalculateNew_ItemClick();
                                    // The selection is cleared after the action, so the next menu
                                    // build has the actions disabled until a row is selected
                                    // again.
                                    _BaseTable.CurrentSelectedRow = null;
                                };

                                // Both entries are created before the enabled check, so they are
                                // listed even when they are disabled.
                                menu.Items.Add(itemMenu);

                                MenuItem itemMenu2 = new MenuItem
                                {
                                    Header = "重新计算",
                                };

                                itemMenu2.Click += (sender, e) =>
                                {
                                    btnRecalculate_ItemClick();
                                    _BaseTable.CurrentSelectedRow = null;
                                };

                                menu.Items.Add(itemMenu2);

                                // Both metric actions need a selected row and are disabled without
                                // one.
                                if (_BaseTable == null || _BaseTable.CurrentSelectedRow == null)
                                {
                                    itemMenu.IsEnabled = false;
                                    itemMenu2.IsEnabled = false;
                                }

                                break;
                            }
                        // These three schemas share the dictionary path. The picker dialog opens
                        // while the menu is being built.
                        case "49fc7e35-5c88-498e-9617-91e038c1e644":
                        case "ffd70590-a0ec-4dc1-909c-5345ba72a9e8":
                        case "6a287abd-89cb-0ff0-2900-d9482418ffdd":
                            {
                                // These table types create a dictionary row at once, and the
                                // returned menu stays empty.
                                CreateDictionaryRowData();
                                break;
                            }
                        default:
                            {
                                // Owner for new elements: MainData's owner by default, replaced by
                                // DefaultOwnerElementId below. If neither resolves to a data item,
                                // the menu stays empty.
                                string ownerId = MainData.OwnerId;
                                // For the table types in DefaultOwnerSetDataList,
                                // DefaultOwnerElementId, when set, replaces MainData's owner as
                                // the parent of new elements.
                                if (!string.IsNullOrEmpty(DefaultOwnerElementId)
                                    && DefaultOwnerSetDataList.Contains(MainData.SchemaId))
                                {
                                    ownerId = DefaultOwnerElementId;
                                }
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem parentData))
                                {
                                    // Types with no customization item get no entry. Each entry's
                                    // command captures the resolved parent and customization, and
                                    // each shows that schema's 16-pixel icon.
                                    if (ElementTypeDic.Count > 1)
                                    {
                                        foreach (var type in ElementTypeDic)
                                        {
                                            if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork,
                                                type.Key, out CustomizationItem customization))
                                            {
                                                MenuItem mi = new MenuItem
                                                {
                                                    Header = type.Value,
                                                    Command = ReactiveCommand.Create(() =>
                                                    {
                                                        // A relationship type creates a relation item, and
                                                        // any other type creates an element.
                                                        if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, customization.Id))
                                                        {
                                                            CreateRealtionDataItem(parentData, customization);
                                                        }
                                                        else
                                                        {
                                                            CreateElement(parentData, customization);
                                                        }
                                                    }),
                                                    Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(customization.Id, 16) }
                                                };
                                                menu.Items.Add(mi);
                                            }
                                        }
                                    }
                                    else if (ElementTypeDic.Count == 1)
                                    {
                                        // With one type, creation runs at once through the same
                                        // relationship test, and no menu entry is added.
                                        var firstType = ElementTypeDic.FirstOrDefault();
                                        if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork,
                                                firstType.Key, out CustomizationItem customization))
                                        {
                                            if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, customization.Id))
                                            {
                                                CreateRealtionDataItem(parentData, customization);
                                            }
                                            else
                                            {
                                                CreateElement(parentData, customization);
                                            }
                                        }
                                    }
                                    else if (ElementTypeDic.Count == 0)
                                    {
                                        // With no element types, only this one schema creates
                                        // anything, using the Term customization. Every other
                                        // schema returns an empty menu.
                                        if (MainData.SchemaId == "4863bb54-6701-4473-b7f6-62ff92d72a3a")   // 假如是专业术语词典, 添加术语
                                        {
                                            string dictionaryId = CustomizationExtend.ToSchemaId("Term");
                                            if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork,
                                                dictionaryId, out CustomizationItem customization))
                                            {
                                                if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, customization.Id))
                                                {
                                                    CreateRealtionDataItem(parentData, customization);
                                                }
                                                else
                                                {
                                                    CreateElement(parentData, customization);
                                                }
                                            }
                                        }
                                    }
                                }
                                // The default case ends here whether or not anything was created.
                                break;
                            }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure is written to the console, and the menu built up to that point is
                // returned.
                Console.WriteLine("GetCreateContextMenu()异常:" + ex.Message);
            }
            // The menu returned may be empty, for example when the single-type, single-classifier
            // or dictionary paths have already created data.
            return menu;
        }
    }


}
