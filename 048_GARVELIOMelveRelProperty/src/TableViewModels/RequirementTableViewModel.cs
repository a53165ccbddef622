/*
 * Builds the requirement table for a work. InitData sets up the columns from the schema
 * properties. TableAddRows turns a batch of data items into rows, shown either as a flat list or
 * as a hierarchy, and AddRow inserts one more item afterwards. A row's PID is its owner's id, but
 * only when that owner is in the same batch. Top-level rows are sorted by the text of each item's
 * "id" property, which is looked up in the current work. Each load or insert replaces DataTable
 * with a new SysDataTable, and AddRow reads DataTable.SysRows, so a table must already exist
 * before it is called.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using System.Collections.ObjectModel;

namespace GARVELIO.MelveRel.Property.TableViewModels
{

        public class RequirementTableViewModel : BaseTableViewModel
        {

            public RequirementTableViewModel()
            {
            }

            protected override void InitData()
            {
                // Both column lists are resolved against these ids. When a schema key is not
                // found, the entry keeps its header but gets a null property id.
                var customids = this.GetCustomIds();
                this.fixedCols = new List<TableColumnEntity>()
                {
                    new TableColumnEntity("Id",this.GetSchemaProperty(customids,"id")?.Id,""),
                    new TableColumnEntity("名称",this.GetSchemaProperty(customids,"name")?.Id,""),
                    new TableColumnEntity("文本",this.GetSchemaProperty(customids,"text")?.Id,""),
                    new TableColumnEntity("被满足",this.GetSchemaProperty(customids,"satisfiedBy")?.Id,""),
                    new TableColumnEntity("被细化",this.GetSchemaProperty(customids,"refinedBy")?.Id,""),
                    new TableColumnEntity("所属元素",this.GetSchemaProperty(customids,"owner")?.Id,""),
                    new TableColumnEntity("追踪至",this.GetSchemaProperty(customids,"tracedTo")?.Id,""),
                    new TableColumnEntity("主体",this.GetSchemaProperty(customids,"master")?.Id,""),
                    new TableColumnEntity("派生出",this.GetSchemaProperty(customids,"derived")?.Id,""),
                    new TableColumnEntity("派生自",this.GetSchemaProperty(customids,"derivedFrom")?.Id,""),
                    new TableColumnEntity("验证方法",this.GetSchemaProperty(customids,"VerifyMethod")?.Id,""),
                    new TableColumnEntity("风险",this.GetSchemaProperty(customids,"risk")?.Id,""),
                    new TableColumnEntity("一般",this.GetSchemaProperty(customids,"general")?.Id,""),
                    new TableColumnEntity("文档",this.GetSchemaProperty(customids,"Documention")?.Id,""),
                    new TableColumnEntity("边界",this.GetSchemaProperty(customids,"Bounds")?.Id,""),
                };

                // Every column except Id, name and text, plus one extra entry keyed "datatype".
                this.CustomHideColumns = new List<TableColumnEntity>()
                {
                    new TableColumnEntity("被满足", this.GetSchemaProperty(customids,"satisfiedBy")?.Id, ""),
                    new TableColumnEntity("被细化", this.GetSchemaProperty(customids,"refinedBy")?.Id, ""),
                    new TableColumnEntity("所属元素", this.GetSchemaProperty(customids,"owner")?.Id, ""),
                    new TableColumnEntity("追踪至", this.GetSchemaProperty(customids,"tracedTo")?.Id, ""),
                    new TableColumnEntity("主体", this.GetSchemaProperty(customids,"master")?.Id, ""),
                    new TableColumnEntity("派生出", this.GetSchemaProperty(customids,"derived")?.Id, ""),
                    new TableColumnEntity("派生自", this.GetSchemaProperty(customids,"derivedFrom")?.Id, ""),
                    new TableColumnEntity("验证方法", this.GetSchemaProperty(customids,"VerifyMethod")?.Id, ""),
                    new TableColumnEntity("风险", this.GetSchemaProperty(customids,"risk")?.Id, ""),
                    new TableColumnEntity("一般", this.GetSchemaProperty(customids,"general")?.Id, ""),
                    new TableColumnEntity("文档", this.GetSchemaProperty(customids,"Documention")?.Id, ""),
                    new TableColumnEntity("边界", this.GetSchemaProperty(customids,"Bounds")?.Id, ""),
                    new TableColumnEntity("元素ID", this.GetSchemaProperty(customids,"datatype")?.Id, ""),
                };
            }

            public override void TableAddRows(List<DataItem> result)
            {
                var RootRows = new List<SysRow>();
                // A null or empty batch skips this block and still reaches the display step, which
                // leaves DataTable as an empty table.
                if (result?.Count > 0)
                {
                    try
                    {
                        // Each item in the batch is turned into a row. If an exception occurs
                        // partway, it is written to the console, and the rows built before it are
                        // still shown.
                        foreach (var data in result)
                        {
                            string pid = string.Empty;
                            // A parent is linked only when the owner is in this same batch. For
                            // example, if item B's OwnerId is item A's Id and A is in the batch, B
                            // gets PID A. If its owner is absent, B gets PID "".
                            var finddata = result.Find(o => o.Id == data.OwnerId);
                            pid = finddata == null ? "" : finddata.Id;
                            var newrow = this.GetSysRowByData(data, pid);
                            if (newrow != null)
                            {
                                RootRows.Add(newrow);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("需求表添加行数据异常:" + ex.Message);
                        Console.WriteLine("需求表添加行数据异常:" + ex.StackTrace);
                    }
                }
                // In Order mode the rows stay flat and PID is ignored. In any other mode the rows
                // are first nested by BuildHierarchy.
                if (this.CurrentTableDisplayMode == TableDisplayMode.Order)
                {
                    var orderedrows = OrderRowsById(RootRows);
                    this.DataTable = new SysDataTable()
                    {
                        SysRows = new ObservableCollection<SysRow>(orderedrows)
                    };
                }
                else
                {
                    //层级
                    var rootRows = RootRows.ToList();
                    List<SysRow> rows = this.BuildHierarchy(rootRows);
                    // Only the list BuildHierarchy returns is sorted here. OrderRowsById does not
                    // touch any row's Children.
                    var orderedrows = OrderRowsById(rows);

                    this.DataTable = new SysDataTable()
                    {
                        SysRows = new ObservableCollection<SysRow>(orderedrows)
                    };
                }
            }
            /// <summary>
            /// PID and Tag both hold the parent id. The row has one cell per entry in Columns, in
            /// the same order. If Columns is null or empty, the row has no cells.
            /// </summary>
            public override SysRow GetSysRowByData(DataItem item, string pid = "")
            {
                SysRow row = new SysRow();
                row.DataId = item.Id;
                row.PID = pid;
                row.Tag = pid;

                if (this.Columns?.Count > 0)
                {
                    foreach (var col in this.Columns)
                    {
                        row.SysCells.Add(this.CreateSysCellBy(item, col));
                    }
                }
                return row;
            }

            public override void AddRow(DataItem data)
            {
                if (data != null)
                {
                    string pid = string.Empty;
                    // The parent for a new item comes from CreateTableDataPId, not from the item's
                    // OwnerId.
                    pid = CreateTableDataPId;
                    var newRow = this.GetSysRowByData(data, pid);
                    if (newRow != null)
                    {
                        // With no parent id, the row is appended at the end of the top level and
                        // is not placed by id order.
                        if (string.IsNullOrEmpty(pid))
                        {
                            this.DataTable.SysRows.Add(newRow);
                        }
                        else
                        {
                            // If no row with the parent id is found, the new row is added nowhere,
                            // but DataTable is still rebuilt below.
                            var psysrow = this.GetSysRowByDataId(this.DataTable.SysRows.ToList(), pid);
                            if (psysrow != null)
                            {
                                psysrow.Children.Add(newRow);
                            }
                        }
                        // DataTable is replaced by a new instance built on a fresh collection of
                        // the same top-level rows, rather than keeping the existing collection.
                        var sysrows = this.DataTable.SysRows.ToList();
                        this.DataTable = new SysDataTable()
                        {
                            SysRows = new ObservableCollection<SysRow>(sysrows)
                        };
                    }
                }
            }

            /// <summary>
            /// Sorts rows by the "id" text of each row's data item. Comparison is textual with the
            /// default string comparer, so "REQ-10" sorts before "REQ-2". LINQ OrderBy is stable,
            /// so rows with equal ids keep their input order.
            /// </summary>
            private List<SysRow> OrderRowsById(List<SysRow> rows)
            {
                // 创建一个列表来保存排序后的SysRow
                List<SysRow> sortedList = new List<SysRow>();

                if (rows?.Count > 0)
                {
                    // 创建一个列表来保存按id排序的SysRow
                    List<KeyValuePair<string, SysRow>> sortedByIdDictionary
                        = new List<KeyValuePair<string, SysRow>>();

                    // 将SysRow添加到字典中, 暂时依据文本id排序
                    foreach (var row in rows)
                    {
                        DataItem? dataItem;
                        // The id is read from the current work's data item, not from the row's
                        // cells, so this order holds even when the Id column is hidden.
                        if (global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TryGetDataItem(row.DataId, out dataItem))
                        {
                            string id = string.Empty;
                            if (dataItem.TryGetDataProperty("id", out DataProperty? findprop))
                            {
                                id = findprop.Value;
                            }
                            // Requirements with the same "id" text, or without an id (keyed ""),
                            // are all kept; rows whose data item cannot be found are dropped from
                            // the result.
                            sortedByIdDictionary.Add(new KeyValuePair<string, SysRow>(id, row));
                        }

                    }


                    //排序
                    var sortedById = sortedByIdDictionary.OrderBy(o => o.Key);

                    // 将排序后的SysRow添加到列表中
                    sortedList = sortedById.Select(o => o.Value).ToList();
                }

                // 返回排序后的列表
                return sortedList;
            }
        }
}
