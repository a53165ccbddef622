/*
 * Defines the columns and cell editors of the project milestone summary table. InitData resolves
 * each column's schema property id from the custom id list into the fixed column set and into a
 * smaller set held in CustomHideColumns. GetSpecialSysColumn keys each column by its caption.
 * CreateSysCellBy then matches on that caption: it fills the two computed columns, 项目 and 项目状态,
 * with read-only multi-element editors and passes every other column to the base class.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// 项目里程碑汇总表 的表格视图模型
    /// </summary>
    public class ActualProjectMilestoneSummaryTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// 项目里程碑汇总表 的表格视图模型
        /// </summary>
        public ActualProjectMilestoneSummaryTableViewModel()
        {

        }

        /// <summary>
        /// The custom id list is fetched once and reused for every lookup. A name with no matching
        /// schema property leaves the column id null through ?.Id. 项目 and 项目状态 carry an empty id
        /// because CreateSysCellBy computes their values and does not read them from a schema
        /// property.
        /// </summary>
        protected override void InitData()
        {
            List<string> userIdList = GetCustomIds();

            //固定列
            this.fixedCols = new List<TableColumnEntity>()
            {
                new TableColumnEntity("名称", GetSchemaProperty(userIdList, "name")?.Id, ""),
                new TableColumnEntity("种类", GetSchemaProperty(userIdList, "kind")?.Id, ""),
                new TableColumnEntity("开始日期", GetSchemaProperty(userIdList, "startDate")?.Id, ""),
                new TableColumnEntity("项目", "", ""),
                new TableColumnEntity("项目状态", "", ""), 
                new TableColumnEntity("版本发布", GetSchemaProperty(userIdList, "versionReleased")?.Id, ""),
                new TableColumnEntity("撤销版本", GetSchemaProperty(userIdList, "versionWithdrawn")?.Id, ""),
                new TableColumnEntity("实际资源", GetSchemaProperty(userIdList, "actualResource")?.Id, ""),
                new TableColumnEntity("符合", GetSchemaProperty(userIdList, "conformsTo")?.Id, ""),
                new TableColumnEntity("所属元素", GetSchemaProperty(userIdList, "owner")?.Id, ""),
                new TableColumnEntity("槽", GetSchemaProperty(userIdList, "slot")?.Id, ""),
                new TableColumnEntity("描述", GetSchemaProperty(userIdList, "To Do")?.Id, ""),
                new TableColumnEntity("文档", GetSchemaProperty(userIdList, "Documention")?.Id, ""),
             };
            // The first five entries repeat the last five fixed columns with the same captions and
            // lookups. 元素ID is added here but does not appear among the fixed columns.
            this.CustomHideColumns = new List<TableColumnEntity>()
            {
                new TableColumnEntity("符合", GetSchemaProperty(userIdList, "conformsTo")?.Id, ""),
                new TableColumnEntity("所属元素", GetSchemaProperty(userIdList, "owner")?.Id, ""),
                new TableColumnEntity("槽", GetSchemaProperty(userIdList, "slot")?.Id, ""),
                new TableColumnEntity("描述", GetSchemaProperty(userIdList, "To Do")?.Id, ""),
                new TableColumnEntity("文档", GetSchemaProperty(userIdList, "Documention")?.Id, ""),
                new TableColumnEntity("元素ID", GetSchemaProperty(userIdList, "id")?.Id, ""),
             };
        }

        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            // Whichever branch runs, the column's Key equals its Caption, so a cell's ColumnId
            // carries the caption text.
            SysColumn sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
            switch (tableColumn.Caption)
            {
                case "项目":
                case "项目状态":
                    sysColumn = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                default:
                    break;
            }
            return sysColumn;
        }

        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            // Only the two computed branches keep the row id, key and caption set here. The
            // default branch replaces the whole cell with the base result.
            SysCell cell = new SysCell()
            {
                RowId = data.Id,
                ColumnId = column.Key,
                ColumnCaption = column.Caption
            };
            List<DisplayModel> displayModels = [];
            switch (column.Caption)
            {
                case "项目":
                    // displayModels has had nothing added at this point, so the project cell is
                    // initialised with an empty element list.
                    TableMultiElementReadonlyEditor editor = new TableMultiElementReadonlyEditor(true);
                    editor.InstantiatedEditor();
                    editor.InitDefaultValue(displayModels);
                    cell.Editor = editor;

                    break;

                case "项目状态":

                    // If the item access service is not returned, the loop is skipped. The status
                    // cell still receives an editor, built from an empty list.
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                    {
                        // Each item returned for the row id and the ProjectStatus schema id
                        // becomes one display entry, in the order returned. The entry uses the
                        // item's schema id as its icon, its node caption as its text and its own
                        // id as its DataId.
                        var iks = dataItemAccess.GetChildDataItemsByGeneralSchemaId(data.Id, "ProjectStatus".ToSchemaId(), false, false);
                        foreach (var item in iks)
                        {
                            var caption = item.GetCaptionOfNode();
                            DisplayModel displayModel = new DisplayModel()
                            {
                                Icon = item.SchemaId,
                                Text = caption,
                                DataId = item.Id,
                            };
                            displayModels.Add(displayModel);
                        }
                    }
                    var editor1 = new TableMultiElementReadonlyEditor(true);
                    editor1.InstantiatedEditor();
                    editor1.InitDefaultValue(displayModels);
                    cell.Editor = editor1;

                    break;
                default:
                    // Columns backed by a schema property get the base class's cell and editor
                    // unchanged.
                    cell = base.CreateSysCellBy(data, column);
                    break;
            }
            return cell;
        }

    }
}
