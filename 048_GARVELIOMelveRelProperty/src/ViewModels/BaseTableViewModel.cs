/*
 * Backs a property table view by building columns from requested, fixed and hidden column ids,
 * resolving each to a schema property, then turning data items into rows whose cells each hold an
 * editor made for that column. InitTable is the entry point and runs in a fixed order: it records
 * the main data item and the old column count, clears columns and rows, runs the InitData hook,
 * applies the classifier, phase and hide-column hooks, computes and sets the columns, then sorts
 * and adds the rows. Hidden columns, widths, column order and row order live in properties of the
 * main data item, so a later InitTable reads back what earlier calls stored. Row selection pushes
 * the matching data item to the property panel, and subclasses change behaviour through the
 * virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using Serilog;
using ReactiveUI;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class BaseTableViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolves the current work through the application singleton on every access instead of
        /// caching it, so it follows whatever work is current at the time of the call.
        /// </summary>
        protected ICurrentService CurrentWork => SingleApp.Instance().CurrentWork;

        public event Action<DataItem> SetBarItemEnabled;
        public event Action<SysCell> TableCellSelected;
        public event Func<SysRow> RowSelected;

        /// <summary>
        /// Columns that GetTableColumns puts ahead of all other columns unless they are hidden.
        /// Each one is keyed by its ColumnId, or by its Caption when the id is empty.
        /// </summary>
        public List<TableColumnEntity> fixedCols;
        private List<SchemaPropertyItem> propertyColums = new();

        /// <summary>
        /// Hidden-column keys (ColumnId, or Caption when the id is empty) rebuilt by
        /// ResetTableHideColumns. GetTableColumns uses this list when the caller passes no hidden
        /// list of its own.
        /// </summary>
        public System.Collections.Generic.List<string> CustomHideColData = new System.Collections.Generic.List<string>();
        public List<TableColumnEntity> CustomHideColumns;
        public string CurrentSelectedRowId = string.Empty;
        public string CreateTableDataPId = string.Empty;
        public bool ShowFullPath { get; set; }
        public bool ShowElementNumber { get; set; }
        public bool IsGroup { get; set; }
        public bool IsAutoCalcuColumnWidth { get; set; }
        public bool AllowDoubleClickedit { get; set; }
        public bool AllowWrapText { get; set; }
        public bool IsVisibleRowNo { get; set; }

        /// <summary>
        /// Only the keys are read here: GetChooseDataIds returns them as the ids handed to
        /// ModifyTableColumns during InitTable.
        /// </summary>
        public Dictionary<string, string> ClassifierDataDic = new Dictionary<string, string>();
        public List<string> NotIncludeClassifierDataIds = new List<string>();
        public Dictionary<string, string> RangeDataDic = new Dictionary<string, string>();
        public Dictionary<string, string> ElementTypeDataDic = new Dictionary<string, string>();
        /// <summary>
        /// Passed unchanged to ModifyTableActualPhaseColumns during InitTable.
        /// </summary>
        public List<string> SelectActualPhases = new List<string>();

        /// <summary>
        /// The data item the table describes. Its properties hold the table configuration
        /// (hideColumn, columnWidth, columnOrder, rowOrder, rowElementType), and the property panel
        /// shows it when no row item resolves. Many methods dereference it, so InitTable must set
        /// it before they run.
        /// </summary>
        protected DataItem MainData;
        public SysRow CurrentSelectedRow;
        public DataItem CurrentSeletedDataItem;
        public bool IsCreateChildRow = false;
        protected bool addState;
        private bool _isZoomChanged;
        /// <summary>
        /// The full item list from the last InitTable. FilterRowDataByText always filters from this
        /// list, so filters do not narrow each other cumulatively.
        /// </summary>
        private List<DataItem> TableDataItems = new();
        public bool IsShowFullPathOfCellValue;
        /// <summary>
        /// The grid that GetImage renders. When it is null, GetImage returns null.
        /// </summary>
        public Avalonia.Controls.TreeDataGrid CurrentTreeDataGrid;
        public float ZoomLevel { get; set; }
        public bool IsZoomChanged { set => _isZoomChanged = value; }
        public TableDisplayMode CurrentTableDisplayMode;
        /// <summary>
        /// InitTable stores the column count from before it clears Columns in TableOldColNum.
        /// SetIsTableColNumChangedFlag compares that count with the new one. While the flag is set,
        /// stored widths are reset and width changes are not saved. Example: 5 columns before and 6
        /// after sets the flag.
        /// </summary>
        private bool IsTableColNumChanged = false;
        private int TableOldColNum = 0;

        private bool isReadOnly;
        public bool IsReadOnly
        {
            get => isReadOnly;
            set => this.RaiseAndSetIfChanged(ref isReadOnly, value);
        }

        private ObservableCollection<SysColumn> columns;
        public ObservableCollection<SysColumn> Columns
        {
            get => columns;
            set => this.RaiseAndSetIfChanged(ref columns, value);
        }

        private SysDataTable dataTable;
        public SysDataTable DataTable
        {
            get => dataTable;
            set => this.RaiseAndSetIfChanged(ref dataTable, value);
        }

        private SysRow selectedRow;
        /// <summary>
        /// Setting the selection also updates CurrentSelectedRow and shows the row's data item in
        /// the property panel, keeping it as CurrentSeletedDataItem. MainData is used instead when
        /// the value is null or its DataId does not resolve in the current work. After that, the
        /// TableRowSelected hook receives the raw value, including null.
        /// </summary>
        public SysRow SelectedRow
        {
            get => selectedRow;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedRow, value);
                CurrentSelectedRow = value;
                if (value != null)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value.DataId, out DataItem dataItem))
                    {
                        GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                        CurrentSeletedDataItem = dataItem;
                    }
                    else
                    {
                        GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(MainData);
                        CurrentSeletedDataItem = MainData;
                    }
                }
                else
                {
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(MainData);
                    CurrentSeletedDataItem = MainData;
                }
                TableRowSelected(value);
            }
        }

        /// <summary>
        /// Columns and DataTable start as empty collections so InitTable and the row helpers can
        /// clear and add without null checks. Wrapping is off and automatic width calculation is on
        /// by default.
        /// </summary>
        public BaseTableViewModel()
        {
            Columns = new ObservableCollection<SysColumn>();
            DataTable = new SysDataTable();
            AllowWrapText =  false;
            IsAutoCalcuColumnWidth =  true;
        }

        /// <summary>
        /// cols are the requested column ids, hideCols is the caller's hidden list and result holds
        /// the items to show as rows. The order matters: the old column count must be read before
        /// Columns is cleared, and columns must be set before rows, because each row gets one cell
        /// per entry of Columns.
        /// </summary>
        public void InitTable(DataItem dataItem, List<string> cols, List<string> hideCols,
            List<DataItem> result)
        {
            MainData = dataItem;
            TableOldColNum = Columns.Count;
            Columns.Clear();
            DataTable.SysRows.Clear();
            TableDataItems = result;
            InitData();
            // When the main item has no columnIds property, the fixed columns that carry a
            // ColumnId are joined with ';' (ids a and b give "a;b") and passed to GetPropertyInfo.
            if (!ExtendMethodService.TryGetDataProperty(MainData, "columnIds", out DataProperty dp))
            {
                if (fixedCols != null)
                {
                    List<string> colIds = fixedCols.Where(o => !string.IsNullOrEmpty(o.ColumnId)).Select(o => o.ColumnId)
                        .ToList();
                    GetPropertyInfo("columnIds", string.Join(";", colIds));
                }
            }

            //过滤多分类配置数据
            ModifyTableColumns(GetChooseDataIds());

            //添加配置选择阶段列
            ModifyTableActualPhaseColumns(SelectActualPhases);

            //列头编辑过滤
            ResetTableHideColumns(hideCols);

            //获取需配置的列头
            List<TableColumnEntity> tableColumns = GetTableColumns(cols, hideCols);
            // SetColumns must finish before SetRows, because GetSysRowByData builds cells from the
            // current Columns collection.
            SetColumns(tableColumns);
            SetRows(result);
        }


        /// <summary>
        /// Drops the current rows, then sorts and re-adds the given items. The columns stay as they
        /// are.
        /// </summary>
        private void RefreshData(List<DataItem> result)
        {
            DataTable.SysRows.Clear();
            SetRows(result);
        }

        public SysRow GetSelectRow()
        {
            return SelectedRow;
        }

        /// <summary>
        /// Collects DataIds of top-level rows only. Rows nested under Children are not visited.
        /// </summary>
        public List<string> GetAllRows()
        {
            List<string> ids = new List<string>();
            List<SysRow> rows = DataTable.SysRows.ToList();
            if (rows != null)
            {
                ids.AddRange(rows.Select(o => o.DataId));
            }

            return ids;
        }

        public List<SysRow> GetAllTableRows()
        {
            return DataTable.SysRows.ToList();
        }

        public SysCell GetSingleSelectSysCell()
        {
            return null;
        }

        /// <summary>
        /// Searches top-level rows only. GetSysRowByDataId is the recursive search.
        /// </summary>
        public SysRow FindSysRowById(string id)
        {
            return DataTable.SysRows.FirstOrDefault(o => o.DataId == id);
        }

        public void DeleteRow(SysRow row)
        {
            DataTable.SysRows.Remove(row);
        }

        /// <summary>
        /// Removal is tried on the top-level collection only. The selected row is returned whether
        /// or not it was removed, or null when nothing is selected.
        /// </summary>
        public virtual SysRow DeleteSelectRow()
        {
            SysRow row = GetSelectRow();
            if (row != null)
            {
                DataTable.SysRows.Remove(row);
            }

            return row;
        }

        /// <summary>
        /// Looks up and removes the first top-level row with the id, then returns it, or null when
        /// no top-level row matches.
        /// </summary>
        public SysRow DeleteRowById(string id)
        {
            SysRow row = DataTable.SysRows.FirstOrDefault(o => o.DataId == id);
            if (row != null)
            {
                _ = DataTable.SysRows.Remove(row);
            }

            return row;
        }

        /// <summary>
        /// Appends the row as given, without setting a row number.
        /// </summary>
        public void AddRow(SysRow row)
        {
            DataTable.SysRows.Add(row);
        }

        /// <summary>
        /// Builds the row's cells from the current Columns, then fills its '#' cell with the next
        /// row number. The number is counted over the existing rows before this row is appended at
        /// top level.
        /// </summary>
        public virtual void AddRow(DataItem data)
        {
            SysRow row = GetSysRowByData(data);
            if (row != null)
            {
                DataTableSysRowAddRowNum(row);
                DataTable.SysRows.Add(row);
            }
        }

        /// <summary>
        /// Renders the attached grid to a 96-DPI bitmap the size of its current bounds. Returns
        /// null when no grid is attached or when any step throws; the exception is only written to
        /// the console.
        /// </summary>
        public IImage GetImage()
        {
            RenderTargetBitmap bitmap = null;
            if (CurrentTreeDataGrid is not null)
            {
                try
                {
                    //强制更新布局（关键！）
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        // Measuring with unbounded space and then arranging at the desired size
                        // forces a layout pass, so Bounds is current before the snapshot. The
                        // RunJobs call that follows flushes pending render-priority work.
                        CurrentTreeDataGrid.Measure(new(double.PositiveInfinity, double.PositiveInfinity));
                        CurrentTreeDataGrid.Arrange(new(CurrentTreeDataGrid.DesiredSize));
                    }, DispatcherPriority.Render);
                    //确保所有渲染操作完成
                    Dispatcher.UIThread.RunJobs(DispatcherPriority.Render);
                    //截取渲染库
                    var size = CurrentTreeDataGrid.Bounds.Size;
                    // The pixel size truncates the bounds: 640.7 x 300.2 gives a 640 x 300 bitmap.
                    bitmap = new RenderTargetBitmap(new((int)size.Width, (int)size.Height), new(96, 96));
                    bitmap.Render(CurrentTreeDataGrid);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Works on a copy of the top-level row list. A top-level row swaps with its neighbour in
        /// the copy. A row that is not at top level (IndexOf gives -1) is moved in place inside the
        /// nested Children collection that holds it. Afterwards DataTable is replaced by a new
        /// table built from the copy, so bindings see a whole new table. Example: [A,B,C] with C
        /// moved up becomes [A,C,B].
        /// </summary>
        public void MoveRow(SysRow row, bool isUp)
        {
            if (row != null)
            {
                if (DataTable.SysRows?.Count > 0)
                {
                    var rows = DataTable.SysRows.ToList();
                    if (isUp)
                    {
                        var index = rows.IndexOf(row);
                        if (index > 0)
                        {
                            var temp = rows[index];
                            rows[index] = rows[index - 1];
                            rows[index - 1] = temp;
                        }
                        else if (index < 0)
                        {
                            var subRows = FindParentCollection(DataTable.SysRows, row);
                            if (subRows.Count > 1)
                            {
                                MoveUp(subRows, row);
                            }
                        }
                    }
                    else
                    {
                        var index = rows.IndexOf(row);
                        // The index < Count - 1 test also lets -1 through, which is why the nested
                        // case is handled inside this branch. Moving the last top-level row down
                        // changes nothing, but the table is still rebuilt.
                        if (index < rows.Count - 1)
                        {
                            if (index < 0)
                            {
                                var subRows = FindParentCollection(DataTable.SysRows, row);
                                if (subRows.Count > 1)
                                {
                                    MoveDown(subRows, row);
                                }
                            }
                            else
                            {
                                var temp = rows[index];
                                rows[index] = rows[index + 1];
                                rows[index + 1] = temp;
                            }
                        }
                    }

                    DataTable = new SysDataTable { SysRows = new ObservableCollection<SysRow>(rows) };
                }
            }
        }

        /// <summary>
        /// Uses ObservableCollection.Move, so the nested collection raises a single move
        /// notification. Returns false for a null argument or when IndexOf gives 0 or -1, meaning
        /// the row is already first or absent.
        /// </summary>
        private bool MoveUp(ObservableCollection<SysRow> rows, SysRow rowToMove)
        {
            if (rows == null || rowToMove == null)
                return false;

            int index = rows.IndexOf(rowToMove);
            if (index <= 0) // 已经是第一个或不在集合中
                return false;

            // 移动到前一个位置
            rows.Move(index, index - 1);
            return true;
        }

        /// <summary>
        /// Moves the row one place later with a single move notification. Returns false for a null
        /// argument or when the row is already last.
        /// </summary>
        private bool MoveDown(ObservableCollection<SysRow> rows, SysRow rowToMove)
        {
            if (rows == null || rowToMove == null)
                return false;

            int index = rows.IndexOf(rowToMove);
            if (index >= rows.Count - 1) // 已经是最后一个
                return false;

            // 移动到下一个位置
            rows.Move(index, index + 1);
            return true;
        }

        /// <summary>
        /// Depth-first search that returns the first collection, starting with root itself, whose
        /// Contains finds the target. Children of earlier rows are searched before later siblings.
        /// Returns null when the target is nowhere in the tree.
        /// </summary>
        private ObservableCollection<SysRow> FindParentCollection(
            ObservableCollection<SysRow> root,
            SysRow target)
        {
            // 检查当前层级
            if (root.Contains(target))
            {
                return root;
            }

            // 递归检查子集合
            foreach (var row in root)
            {
                if (row.Children.Count > 0)
                {
                    var found = FindParentCollection(row.Children, target);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null; // 未找到
        }

        public SysRow MoveSelectRow(bool isUp)
        {
            SysRow row = SelectedRow;
            MoveRow(row, isUp);
            return row;
        }

        public SysRow MoveRowById(string id, bool isUp)
        {
            SysRow row = FindSysRowById(id);
            MoveRow(row, isUp);
            return row;
        }

        /// <summary>
        /// Pre-order search: each row is tested before its children, and an earlier row's whole
        /// subtree is searched before later siblings. Example: with [A(children B,C), D], a search
        /// for C checks A, B, C and never reaches D. Returns null when no row matches.
        /// </summary>
        public GARVELIO.MelveRel.Property.Models.SysRow GetSysRowByDataId(System.Collections.Generic.List<SysRow> AllRows,
            string dataId)
        {
            foreach (var row in AllRows)
            {
                if (row.DataId == dataId)
                {
                    return row;
                }
                else
                {
                    GARVELIO.MelveRel.Property.Models.SysRow tempRow =
                        this.GetSysRowByDataId(row.Children.ToList(), dataId);
                    if (tempRow != null)
                    {
                        return tempRow;
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            return null;
        }

        public void ClearRow()
        {
            DataTable.SysRows.Clear();
        }

        /// <summary>
        /// Matching is a case-sensitive substring test on each item's Value. Both branches produce
        /// a new list, so the sorting in SetRows cannot reorder the stored TableDataItems. An empty
        /// or null text shows every stored item again.
        /// </summary>
        public void FilterRowDataByText(string text)
        {
            List<DataItem> data;
            if (!string.IsNullOrEmpty(text))
            {
                data = TableDataItems?.FindAll(o => o.Value.Contains(text)) ?? new List<DataItem>();
            }
            else
            {
                data = new List<DataItem>(TableDataItems ?? Enumerable.Empty<DataItem>());
            }

            SetRows(data);
        }

        /// <summary>
        /// 将表格中的数据转换为该类对应的实际的转换结果
        /// 用于存储数据或转换数据用
        /// </summary>
        /// <returns></returns>
        public virtual System.Data.DataTable GetTableDataToDataTable()
        {
            // Adds one string column per SysColumn, named by its Caption. SetColumns drops
            // repeated captions, so the names do not collide. Any failure is logged, and the table
            // built so far is returned.
            System.Data.DataTable returnTable = new System.Data.DataTable();
            try
            {
                // 添加列
                if (Columns?.Count > 0)
                {
                    foreach (var column in Columns)
                    {
                        System.Data.DataColumn newColumn = new System.Data.DataColumn(column.Caption, typeof(string));
                        returnTable.Columns.Add(newColumn);
                    }
                }

                // 处理递归行数据
                if (DataTable?.SysRows?.Count > 0)
                {
                    ProcessRowsRecursive(DataTable.SysRows.ToList(), returnTable);
                }
            }
            catch (Exception e)
            {
                Log.Error("导出SimConductor失败:{EMessage}", e.Message);
            }

            return returnTable;
        }

        /// <summary>
        /// 递归迭代-将表格中的数据转换为该类对应的实际的转换结果
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private void ProcessRowsRecursive(List<SysRow> rows, System.Data.DataTable dataTable)
        {
            if (rows?.Count == 0)
            {
                return;
            }

            foreach (SysRow row in rows)
            {
                if (row.SysCells?.Count == 0)
                {
                    continue;
                }

                if (row.SysCells?.Count > 0)
                {
                    System.Data.DataRow dataRow = dataTable.NewRow();
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        System.Data.DataColumn column = dataTable.Columns[i];
                        try
                        {
                            // Columns beyond the row's cell count get DBNull. A null cell leaves
                            // the field at its new-row default.
                            if (i < row.SysCells.Count)
                            {
                                SysCell cell = row.SysCells[i];
                                if (cell == null)
                                {
                                    continue;
                                }

                                // Only editors whose Value is a string export text: their
                                // DisplayValue texts are joined with CRLF, so entries "A" and "B"
                                // give "A\r\nB". Missing editors, null values, empty display lists
                                // and non-string values such as booleans all export as DBNull.
                                if (cell.Editor == null || cell.Editor?.Value == null)
                                {
                                    dataRow[i] = DBNull.Value;
                                }
                                else if (cell.Editor?.Value is String)
                                {
                                    List<string> valueStr = cell.Editor?.DisplayValue?.Select(o => o.Text)
                                        .ToList();
                                    if (valueStr?.Count > 0)
                                    {
                                        dataRow[i] =
                                            string.Join(
                                                "\r\n", valueStr);
                                    }
                                    else
                                    {
                                        dataRow[i] = DBNull.Value;
                                    }
                                }
                                else //布尔型
                                {
                                    dataRow[i] = DBNull.Value;
                                }
                            }
                            else
                            {
                                dataRow[i] = DBNull.Value;
                            }
                        }
                        catch (Exception)
                        {
                            // When writing a field fails, the field falls back to DBNull if the
                            // column allows it, and to the column's DefaultValue otherwise.
                            dataRow[i] = column.AllowDBNull ? DBNull.Value : column.DefaultValue;
                        }
                    }

                    dataTable.Rows.Add(dataRow);
                }

                // 递归处理子文件夹的数据
                if (row.Children?.Count > 0)
                {
                    ProcessRowsRecursive(row.Children?.ToList(), dataTable);
                }
            }
        }

        protected virtual void InitData()
        {
        }

        /// <summary>
        /// Acts only when the configured hide list is null or empty. It then rebuilds
        /// CustomHideColData from CustomHideColumns (ColumnId, or Caption when the id is empty) and
        /// writes it ';'-joined to the main item's hideColumn property. When no custom columns are
        /// set, both become empty. A non-empty list leaves everything unchanged.
        /// </summary>
        public virtual void ResetTableHideColumns(List<string> ConfigHideClos)
        {
            if (ConfigHideClos == null || ConfigHideClos.Count == 0)
            {
                List<string> hideData = new List<string>();
                if (CustomHideColumns != null)
                {
                    CustomHideColumns?.ForEach(o =>
                    {
                        if (string.IsNullOrEmpty(o.ColumnId))
                        {
                            hideData.Add(o.Caption);
                        }
                        else
                        {
                            hideData.Add(o.ColumnId);
                        }
                    });
                }

                CustomHideColData = hideData;
                MainData.TrySetDataPropertyValue("hideColumn", string.Join(";", hideData));
            }
        }

        /// <summary>
        /// Returns the classifier dictionary's keys in its enumeration order. An empty dictionary
        /// gives an empty list.
        /// </summary>
        public virtual List<string> GetChooseDataIds()
        {
            var result = new List<string>();
            foreach (var item in ClassifierDataDic)
            {
                result.Add(item.Key);
            }

            return result;
        }

        public virtual void ModifyTableColumns(List<string> chooseDataIds)
        {
        }

        public virtual void ModifyTableActualPhaseColumns(List<string> selectActualPhases)
        {
        }

        /// <summary>
        /// The base returns an empty list regardless of its input.
        /// </summary>
        public virtual List<DataItem> GetConfigRowData(List<DataItem> ListData, DataItem mainData)
        {
            return new List<DataItem>();
        }

        /// <summary>
        /// With no fixed columns, the result is cols minus the hidden ones, in cols order. With
        /// fixed columns, the visible fixed columns come first, followed by every col that is
        /// neither a fixed id nor hidden.
        /// </summary>
        public virtual List<TableColumnEntity> GetTableColumns(List<string> cols, List<string> hideCols)
        {
            if (cols == null)
            {
                cols = new List<string>();
            }

            List<TableColumnEntity> model = new List<TableColumnEntity>();
            //检查是否需要获取界面配置的隐藏列数据
            if (hideCols == null || hideCols.Count == 0)
            {
                // With no explicit hidden list, the UI-configured hidden data is used and applied
                // below.
                hideCols = CustomHideColData;
            }
            else
            {
                // cols is the caller's list and is changed in place, so the caller sees the hidden
                // ids removed.
                cols.RemoveAll(o => hideCols.Contains(o));
            }

            if (fixedCols == null || fixedCols.Count == 0)
            {
                if (hideCols?.Count > 0)
                {
                    // This removal covers the case where hideCols was taken from CustomHideColData
                    // above, because the explicit-list branch has already filtered cols.
                    cols.RemoveAll(o => hideCols.Contains(o));
                }

                cols.ForEach(o => { model.Add(new TableColumnEntity("", o, "")); });
            }
            else
            {
                // Fixed columns are keyed the same way as hidden entries: by ColumnId, or by
                // Caption when the id is empty. codes holds the keys of the fixed columns that
                // stay visible.
                List<string> fixedColList =
                    fixedCols.Select(o => string.IsNullOrEmpty(o.ColumnId) ? o.Caption : o.ColumnId).ToList();
                List<string> fixedColIds = fixedCols.Where(o => !string.IsNullOrEmpty(o.ColumnId))
                    .Select(o => o.ColumnId)
                    .ToList();
                List<string>
                    codes = fixedColList.Except(hideCols).ToList();
                // addCols excludes the fixed ids and the hidden columns, whether hideCols was
                // passed in or taken from the custom hidden data.
                List<string> addCols = cols.Except(fixedColIds).Except(hideCols).ToList();
                // Keeps fixedCols order. Example: fixed [A with id a, B with caption only], hidden
                // [a], cols [a,c] gives codes [B] and addCols [c], so the result is [B, c]. Except
                // also drops repeated ids in cols.
                List<TableColumnEntity> fixedList = fixedCols.Where(o =>
                    string.IsNullOrEmpty(o.ColumnId) && codes.Contains(o.Caption) ||
                    (!string.IsNullOrEmpty(o.ColumnId) && codes.Contains(o.ColumnId))).ToList();
                if (fixedList != null && fixedList.Count > 0)
                {
                    model.AddRange(fixedList);
                }

                addCols.ForEach(o => { model.Add(new TableColumnEntity("", o, "")); });
            }

            return model;
        }

        /// <summary>
        /// 获取特殊属性列对象
        /// </summary>
        /// <returns></returns>
        public virtual SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            SysColumn col = new SysColumn
            {
                Caption = tableColumn.Caption,
                Key = tableColumn.Caption
            };
            return col;
        }

        /// <summary>
        /// 添加虚拟关系的元素
        /// </summary>
        /// <param name="ResultDataItems"></param>
        /// <param name="TableDataItem"></param>
        public virtual void AddAdditonItems(List<DataItem> ResultDataItems, DataItem TableDataItem)
        {
            if (TableDataItem.TryGetDataProperty("additionalElements", out DataProperty dp))
            {
                List<string> itemIds = dp.Value.ToListBySplit(';').ToList();
                if (itemIds != null)
                {
                    foreach (string item in itemIds)
                    {
                        if (!ResultDataItems.Exists(o => o.Id == item) &&
                            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem addData))
                        {
                            ResultDataItems.Add(addData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 过滤掉从表格中配置过滤的结果数据
        /// </summary>
        /// <param name="ResultDataItems"></param>
        /// <param name="TableDataItem"></param>
        public virtual void FilterTableRemoveData(List<DataItem> ResultDataItems, DataItem TableDataItem)
        {
            if (TableDataItem.TryGetDataProperty("excludeElement", out DataProperty dp))
            {
                List<string> removeItemIds = dp.Value.ToListBySplit(';').ToList();
                if (removeItemIds != null)
                {
                    _ = ResultDataItems.RemoveAll(o => removeItemIds.Contains(o.Id));
                }
            }
        }

        /// <summary>
        /// 对结果数据进行排序
        /// </summary>
        /// <param name="ResultDataItems"></param>
        /// <returns></returns>
        public virtual List<DataItem> SortResultDataItems(List<DataItem> ResultDataItems)
        {
            if (MainData.TryGetDataProperty("rowOrder", out DataProperty? rowOrderProp))
            {
                List<string> rowOrders = rowOrderProp.Value.ToListBySplit(';').ToList();
                if (rowOrders != null)
                {
                    if (rowOrders.Count > 0)
                    {
                        ResultDataItems = ResultDataItems.OrderBy(a =>
                        {
                            int result = 0;
                            result = Array.IndexOf(rowOrders.ToArray(), a.Id);
                            return result != -1 ? result : int.MaxValue;
                        }).ToList();
                    }
                    else
                    {
                        ResultDataItems.Sort(new DataItemCompare());
                    }
                }
            }

            return ResultDataItems;
        }

        /// <summary>
        /// 对任意列集合做排序
        /// </summary>
        /// <returns></returns>
        public virtual List<SysColumn> SortColumn(List<SysColumn> tableColumns)
        {


            if (MainData.TryGetDataProperty("columnOrder", out DataProperty columnOrderProp))
            {
                List<string> colOrders = columnOrderProp.Value.ToListBySplit(';').ToList();
                if (colOrders != null && colOrders.Count > 0)
                {
                    tableColumns = tableColumns.OrderBy(a =>
                    {
                        int result = 0;
                        result = Array.IndexOf(colOrders.ToArray(), a.Tag2);
                        return result != -1 ? result : int.MaxValue;
                    }).ToList();
                }
            }

            return tableColumns;
        }

        /// <summary>
        ///  设置列头宽度
        /// </summary>
        /// <param name="cols"></param>
        public virtual void SetColumnWidth(List<SysColumn> cols)
        {
            if (IsTableColNumChanged)
            {
                foreach (var col in cols)
                {
                    col.Width = 0;
                }

                MainData.TrySetDataPropertyValue("columnWidth", string.Empty);
                return;
            }

            if (MainData.TryGetDataProperty("columnWidth", out DataProperty lastWidthCols))
            {
                List<string> widths = lastWidthCols.Value.ToListBySplit(';').ToList();
                if (widths != null)
                {
                    foreach (var col in cols)
                    {
                        var colWidth = widths.Find(o => o.Contains(col.Caption));
                        if (colWidth != null && double.TryParse(colWidth.Split('_')[1], out double width))
                        {
                            col.Width = width;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据条件过滤行数据
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="ResultDataItems"></param>
        public virtual void FilterRowDataByCondition(string condition, List<DataItem> ResultDataItems)
        {
            if (!string.IsNullOrEmpty(condition))
            {
                _ = ResultDataItems.RemoveAll(o => !o.Value.Contains(condition));
            }
        }

        /// <summary>
        /// 添加表格行数据
        /// </summary>
        /// <param name="result"></param>
        public virtual void TableAddRows(List<DataItem> result)
        {
            if (result == null)
            {
                return;
            }


            List<SysRow> rows = new List<SysRow>();
            foreach (DataItem dataItem in result)
            {
                SysRow row = GetSysRowByData(dataItem);
                rows.Add(row);
            }

            DataTable = new SysDataTable { SysRows = new ObservableCollection<SysRow>(rows) };
        }

        /// <summary>
        /// 添加行号
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public virtual void DataTableSysRowAddRowNum(SysRow row)
        {
            List<SysRow> datas = DataTable?.SysRows?.ToList() ?? new List<SysRow>();
            if (Columns?.Count > 0)
            {
                if (row != null)
                {
                    if (row.SysCells?.Count > 0)
                    {
                        SysCell firstCell = row.SysCells.ToList().Find(o => o.ColumnId == "#");
                        if (firstCell != null)
                        {
                            SysColumn firstClo = Columns.ToList().Find(o => o.Key == firstCell.ColumnId);
                            if (firstClo != null && firstClo.Caption == "#")
                            {
                                TableStringEditor gridEditor = new TableStringEditor();
                                gridEditor.InstantiatedEditor();
                                gridEditor.SetDefaultValue(CountAllRows(datas) + 1);
                                firstCell.Editor = gridEditor;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Counts every row in the tree, parents and all descendants, by recursing into non-empty
        /// Children. A null list counts as 0.
        /// </summary>
        private int CountAllRows(List<SysRow> rows)
        {
            if (rows == null) return 0;

            int count = 0;
            foreach (var row in rows)
            {
                count++; // 当前行

                // 如果有子节点，递归计算子行数
                if (row.Children != null && row.Children.Count > 0)
                {
                    count += CountAllRows(row.Children.ToList());
                }
            }

            return count;
        }

        /// <summary>
        /// Creates one cell per column in Columns order and sets DataId from the item, so the cell
        /// positions match the column positions.
        /// </summary>
        public virtual SysRow GetSysRowByData(DataItem item, string pid = "")
        {
            SysRow result = new SysRow();
            result.DataId = item.Id;
            foreach (SysColumn column in Columns)
            {
                result.SysCells.Add(CreateSysCellBy(item, column));
            }

            return result;
        }

        /// <summary>
        /// Only columns tagged with a schema property get an editor, so '#' and special columns get
        /// cells without one. One specific schema property id gets a name-and-icon editor bound to
        /// the item and its Value. Every other property asks GridEditorManager for an editor by id
        /// and control type and initialises it with the item's matching property, which is null
        /// when the item has none. No editor is set when none is returned.
        /// </summary>
        public virtual SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            SysCell cell = new SysCell();
            cell.RowId = data.Id;
            cell.ColumnId = column.Key;
            if (column.Tag is SchemaPropertyItem schemaProperty)
            {
                if (schemaProperty.Id == "230275e5-7f36-2ebe-20a2-10747643f786")
                {
                    var dataNameAndIconEditor = new TableSingleElementNameAndIconEditor();
                    dataNameAndIconEditor.InstantiatedEditor();
                    dataNameAndIconEditor.MainData = data;
                    dataNameAndIconEditor.SetDefaultValue(data.Value);
                    cell.Editor = dataNameAndIconEditor;
                }
                else
                {
                    DataProperty? dataProperty =
                        data.DataProperties.Find(o => o.SchemaId == schemaProperty.Id);
                    GridEditor gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id,
                        schemaProperty.Control.ControlType, "");
                    if (gridEditor != null)
                    {
                        gridEditor.IsShowFullPath = IsShowFullPathOfCellValue;
                        gridEditor.Init(data, dataProperty, schemaProperty, null);
                        gridEditor.InitDefaultValue();
                        cell.Editor = gridEditor;
                    }
                }
            }

            return cell;
        }

        public virtual object GetCellValueBySysColumn(DataItem dataItem, SysColumn col)
        {
            return null;
        }

        /// <summary>
        /// Resolves the row's data item from the cell's RowId and forwards to CellValueChanged.
        /// Nothing happens for a null cell or an id that does not resolve.
        /// </summary>
        public virtual void TableCellValueChanged(SysCell cell, object oldValue, object newValue)
        {
            if (cell == null)
            {
                return;
            }

            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, cell.RowId, out DataItem dataItem))
            {
                CellValueChanged(dataItem, cell, oldValue, newValue);
            }
        }

        public virtual void TableRowSelected(SysRow sysRow)
        {
        }

        /// <summary>
        /// Ignored while the column count is marked as changed. Otherwise each column is stored as
        /// "Header_width" and the entries are joined with ';', for example "Name_120;Type_80.5";
        /// SetColumnWidth parses this format back. The write happens inside one transaction command
        /// set.
        /// </summary>
        public void PropertyTable_ColumnWidthChanged(Dictionary<IColumn, double> dicColWidth)
        {
            if (IsTableColNumChanged)
            {
                return;
            }

            List<string> colWidths = new List<string>();
            foreach (KeyValuePair<IColumn, double> kv in dicColWidth)
            {
                if (double.TryParse(kv.Value.ToString(), out double width))
                {
                    colWidths.Add($"{kv.Key.Header?.ToString()}_{width}");
                }
            }

            WholeCommandService.Instance().BeginTransactionCommandSet("设置列宽");
            GetPropertyInfo("columnWidth", string.Join(";", colWidths));
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }
        protected void CellValueChanged(DataItem dataItem, SysCell cell, object arg1, object arg2)
        {
        }

        /// <summary>
        /// Reads the main item's rowElementType through the data access service and splits it on
        /// ';'. Returns an empty list when the service or the property is unavailable, and null
        /// when the property value is null; callers guard with ?.Count.
        /// </summary>
        protected List<string> GetElementTypes()
        {
            List<string> elementTypes = new List<string>();
            if (DataAccessService.GetProxy()
                .GetService<IDataPropertyAccess>(out IDataPropertyAccess dataAccess))
            {
                DataProperty dp = dataAccess.GetDataPropertyBy(MainData, "rowElementType");
                if (dp != null)
                {
                    elementTypes = dp.Value?.ToListBySplit(';').ToList();
                }
            }

            return elementTypes;
        }

        /// <summary>
        /// Maps each row element type to the id of its customization item. Types that do not
        /// resolve are skipped, so the result can be shorter than the type list.
        /// </summary>
        protected List<string> GetCustomIds()
        {
            List<string> customIds = new List<string>();
            List<string> elementTypes = GetElementTypes();
            if (elementTypes?.Count > 0)
            {
                foreach (string item in elementTypes)
                {
                    if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, item, out CustomizationItem customItem))
                    {
                        customIds.Add(customItem.Id);
                    }
                }
            }

            return customIds;
        }

        /// <summary>
        /// Walks the schema ids in order and returns the first inherent schema property with the
        /// given Name. Returns null when the list is null or empty or no schema has a match.
        /// </summary>
        protected SchemaPropertyItem GetSchemaProperty(List<string> schemaIds, string name)
        {
            SchemaPropertyItem schemaProperty = null;
            if (schemaIds != null)
            {
                if (schemaIds.Count > 0)
                {
                    foreach (string item in schemaIds)
                    {
                        if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, item,
                                out List<SchemaPropertyItem> schemaItems))
                        {
                            if (schemaItems?.Count > 0)
                            {
                                SchemaPropertyItem findItem = schemaItems.Find(o => o.Name == name);
                                if (findItem != null)
                                {
                                    schemaProperty = findItem;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return schemaProperty;
        }

        /// <summary>
        /// Splits the value on ';' and maps each id to a display model. The ListyleSingleSelectEdit
        /// type uses the name-and-path variant. Ids that yield null are dropped, so "x;y" where
        /// only y resolves gives one entry.
        /// </summary>
        protected List<DisplayModel> GetDisplayModels(string value, string type = "")
        {
            List<DisplayModel> result = new List<DisplayModel>();
            if (!string.IsNullOrEmpty(value))
            {
                string[] vs = value.ToListBySplit(';');
                if (vs != null)
                {
                    if (vs.Length > 0)
                    {
                        for (int length = vs.Length, i = 0; i < length; i++)
                        {
                            string v = vs[i];
                            DisplayModel data = null;
                            if (type == "ListyleSingleSelectEdit")
                            {
                                data = GetDisplayModelName(v);
                            }
                            else
                            {
                                data = GetDisplayModel(v);
                            }

                            if (data != null)
                            {
                                result.Add(data);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Ids of 16 characters or fewer are not looked up and yield null, as do ids that do not
        /// resolve. With ShowFullPath set, the text includes the node's path; the icon field takes
        /// the item's SchemaId.
        /// </summary>
        protected DisplayModel GetDisplayModel(string id)
        {
            DisplayModel result = null;
            if (id != null)
            {
                if (id.Length > 16)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem data))
                    {
                        string showText = ShowFullPath ? CommonMethod.GetNodeCaptionAndPath(id) : data.GetCaptionOfNode();
                        result = new DisplayModel
                        {
                            Icon = data.SchemaId,
                            Text = showText,
                            DataId = data.Id
                        };
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same as GetDisplayModel, except that the full-path text comes from GetNameAndPath
        /// instead of the caption-and-path form.
        /// </summary>
        private DisplayModel GetDisplayModelName(string id)
        {
            DisplayModel result = null;
            if (id.Length > 16)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem data))
                {
                    string showText = ShowFullPath ? CommonMethod.GetNameAndPath(id) : data.GetCaptionOfNode();
                    result = new DisplayModel
                    {
                        Icon = data.SchemaId,
                        Text = showText,
                        DataId = data.Id
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Roots are rows with an empty PID. Each root is expanded, and its children are attached
        /// recursively by matching PID to the parent's DataId. Rows whose PID names no row
        /// reachable from a root are left out. Example: A (PID ""), B (PID A), C (PID B) gives [A],
        /// with B under A and C under B.
        /// </summary>
        protected List<SysRow> BuildHierarchy(
            List<SysRow> flatList)
        {
            List<SysRow> roots = flatList
                .Where(row => string.IsNullOrEmpty(row.PID))
                .ToList();

            foreach (var root in roots)
            {
                root.IsExpanded = true;
                BuildTree(root, flatList);
            }

            return roots;

            void BuildTree(SysRow parentNode, List<SysRow> allRows)
            {
                List<SysRow> children = allRows
                    .Where(row => row.PID == parentNode.DataId)
                    .ToList();

                foreach (var child in children)
                {
                    parentNode.Children.Add(child);
                    BuildTree(child, allRows);
                }
            }
        }

        /// <summary>
        /// For each entity with a ColumnId, the schema property is first looked up among the
        /// properties of each stereotype in rowElementType, then by id directly. The caption is the
        /// entity's Caption, or the property's NameAs when that is empty. A column whose caption
        /// repeats an earlier one is dropped. The list is then sorted, gets a '#' column, has
        /// widths applied and replaces Columns in a single assignment.
        /// </summary>
        private void SetColumns(List<TableColumnEntity> colums)
        {
            if (colums == null)
            {
                return;
            }

            List<SysColumn> tableColumns = new List<SysColumn>();
            List<SchemaPropertyItem> items = null;
            foreach (TableColumnEntity item in colums)
            {
                string head = item.Caption;
                SchemaPropertyItem schemaProperty = null;
                if (!string.IsNullOrEmpty(item.ColumnId))
                {
                    if (MainData.TryGetDataProperty("rowElementType", out DataProperty dp))
                    {
                        foreach (var rowElementType in dp.Value.ToListBySplit(';'))
                        {
                            if (SchemaExtends.TryGetSchemaPropertyByStereotype(SingleApp.Instance().CurrentWork,
                                    rowElementType, out items))
                            {
                                schemaProperty = items.Find(o => o.Id == item.ColumnId);
                                if (schemaProperty != null)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (schemaProperty == null && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork,
                            item.ColumnId, out SchemaPropertyItem outSchemaProp))
                    {
                        schemaProperty = outSchemaProp;
                    }
                }

                if (string.IsNullOrEmpty(head) && schemaProperty != null)
                {
                    head = schemaProperty.NameAs;
                }

                SysColumn col;
                if (schemaProperty == null)
                {
                    col = GetSpecialSysColumn(item);
                }
                else
                {
                    col = new SysColumn()
                    {
                        Caption = head,
                        Key = schemaProperty.Id,
                        Tag = schemaProperty
                    };
                }

                if (!tableColumns.Exists(o => o.Caption == col.Caption))
                {
                    // Tag2 keeps the entity's ColumnId, or its caption when the id is empty;
                    // SortColumn matches columnOrder entries against it.
                    col.Tag2 = string.IsNullOrEmpty(item.ColumnId) ? col.Caption : item.ColumnId;
                    tableColumns.Add(col);
                }
            }

            tableColumns = SortColumn(tableColumns);
            if (!tableColumns.Exists(o => o.Caption == "#"))
            {
                SysColumn col = new SysColumn()
                {
                    Caption = "#",
                    Key = "#",
                };
                // Inserted after sorting, so the row-number column always comes first and
                // columnOrder does not move it.
                tableColumns.Insert(0, col);
            }

            SetIsTableColNumChangedFlag(tableColumns);
            SetColumnWidth(tableColumns);
            Columns = new ObservableCollection<SysColumn>(tableColumns);
        }

        /// <summary>
        /// The count includes the '#' column. When the old count is 0, as on the first load, the
        /// flag keeps its previous value.
        /// </summary>
        private void SetIsTableColNumChangedFlag(List<SysColumn> cols)
        {
            if (TableOldColNum > 0)
            {
                IsTableColNumChanged = !(TableOldColNum == cols.Count);
            }
        }

        /// <summary>
        /// Sorts by rowOrder first, then replaces the table with freshly built rows.
        /// </summary>
        private void SetRows(List<DataItem> result)
        {
            result = SortResultDataItems(result);
            TableAddRows(result);
        }

        /// <summary>
        /// Clears the stored image for the item's property of that name, empties the property value
        /// and tells the refresh service the property changed. Nothing happens when the item lacks
        /// the property.
        /// </summary>
        private void RemoveImage(DataItem dataItem, SchemaPropertyItem property)
        {
            ExtendMethodService.TryGetDataProperty(dataItem, property.Name, out DataProperty dataProperty);
            if (dataProperty != null)
            {
                DataExtends.ModifyImage(SingleApp.Instance().CurrentWork, dataProperty.Id, null);
                DataProperty findProperty =
                    dataItem.DataProperties.Find(o => o.SchemaId == property.Id);
                _ = dataItem.TrySetDataPropertyValue(property.Name, string.Empty);
                PropertyRefreshService.Instance().PropertyValueChanged(dataItem, findProperty, null, null);
            }
        }

        /// <summary>
        /// Asks the data access service for the property's real value. Returns an empty string when
        /// the service is unavailable.
        /// </summary>
        private string GetDataBySpecification(DataItem dataItem, SchemaPropertyItem schemaProperty)
        {
            if (DataAccessService.GetProxy()
                .GetService<IDataPropertyAccess>(out IDataPropertyAccess dataAccess))
            {
                return dataAccess.GetRealValueOfProperty(dataItem, schemaProperty);
            }

            return string.Empty;
        }

        /// <summary>
        /// When the property's current value names an existing item, that item's value
        /// specification is updated with the text and nothing new is created. Otherwise, non-empty
        /// text creates a value item under MainData, and its id is stored in mainData's property.
        /// </summary>
        private void SetValue(DataProperty dataProperty, object value, DataItem mainData,
            SchemaPropertyItem schemaProperty)
        {
            if (value != null)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem dataItem))
                {
                    CommonMethodClass.TrySetValueSpecificationValue(dataItem, value.ToString(), false);
                    return;
                }

                if (string.IsNullOrEmpty(value.ToString()))
                {
                    return;
                }

                string schemaId = "LiteralString".ToSchemaId(SchemaOrigin.Origin);
                //场景：给"默认值"列赋值时，若输入整数/浮点数则赋值为LiteralInteger/LiteralReal，否则为LiteralString；其他列赋值为OpaqueExpression
                if (schemaProperty.Name == "defaultValue" || schemaProperty.Name == "default")
                {
                    // Integer parsing is tried before double, so "3" becomes LiteralInteger, a
                    // value like 2.5 that parses only as a double becomes LiteralReal, and "abc"
                    // stays LiteralString.
                    if (int.TryParse(value.ToString(), out int outInt))
                    {
                        schemaId = "LiteralInteger".ToSchemaId(SchemaOrigin.Origin);
                    }
                    else if (double.TryParse(value.ToString(), out double outDouble))
                    {
                        schemaId = "LiteralReal".ToSchemaId(SchemaOrigin.Origin);
                    }
                }
                else
                {
                    schemaId = "OpaqueExpression".ToSchemaId(SchemaOrigin.Origin);
                }


                DataItem opaqueData = DataCreationService
                    .GetService<INonRelationalDataCreation>(schemaId)
                    .CreateNew(MainData.Id);

                if (mainData != null)
                {
                    _ = mainData.TrySetDataPropertyValueBy(dataProperty.SchemaId, opaqueData?.Id);
                }

                // OpaqueExpression kinds take the text in body, and literal kinds take it in
                // value. The tree node is refreshed afterwards so the new item's display updates.
                if (opaqueData.SchemaId.IsGeneralizationFrom(
                        "OpaqueExpression".ToSchemaId(SchemaOrigin.Origin)))
                {
                    _ = opaqueData.TrySetDataPropertyValue("body",
                        value != null ? value.ToString() : null);
                }
                else //文字
                {
                    // 文字赋值
                    _ = opaqueData.TrySetDataPropertyValue("value", value != null ? value.ToString() : null);
                }

                ProductTreeServiceProxyer.Instance().ModifyTreeNode(opaqueData);
            }
        }

        /// <summary>
        /// For InstanceValue kinds, returns the instance property's value. For everything else,
        /// returns the item's default value.
        /// </summary>
        private string GetValueBy(DataItem data)
        {
            string value = string.Empty;
            if (data.SchemaId.IsGeneralizationFrom("InstanceValue".ToSchemaId(SchemaOrigin.Origin)))
            {
                if (data.TryGetDataProperty("instance", out DataProperty dp))
                {
                    value = dp?.Value;
                }
            }
            else
            {
                value = data.GetValueOfDefaultValue();
            }

            return value;
        }

        protected void AddNewDefault(DataItem dataItem, string schemaId, SysCell cell,
            SchemaPropertyItem schemaProperty)
        {
           
        }

        /// <summary>
        /// Writes newValue, through the property's schema id, only to a property MainData already
        /// has. When MainData has no property of that name, nothing is written.
        /// </summary>
        private void GetPropertyInfo(string propertyName, string newValue)
        {
            MainData.TryGetDataProperty(propertyName, out DataProperty columnIdsProperty);
            string oldValue = columnIdsProperty?.Value;
            if (columnIdsProperty != null)
            {
                MainData.TrySetDataPropertyValueBy(columnIdsProperty.SchemaId, newValue);
            }
        }
    }
}
