/*
 * Handles table column visibility, column selection and the creation of relation rows. Column
 * choices are stored as ';'-joined properties ("hideColumn", "columnIds"), and each change reloads
 * the data source. A newly created relation element is added as a row and recorded in both
 * addItems and sortItems before a refresh command runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 表格列的显示/隐藏、选择列，以及元件流行的创建
    /// </summary>
    public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// 右键菜单中勾选/取消某列：勾选为显示，取消为隐藏，结果存入 hideColumn 后重新加载表格
        /// </summary>
        private void ExtendColClick(string colId, bool isChecked)
        {
            // Checking a column removes its id from hideCols. Unchecking adds the id only once, so
            // repeated unchecks keep a single entry. For example, hideCols [a] with b unchecked is
            // stored as "a;b".
            if (isChecked)
            {
                hideCols.Remove(colId);
            }
            else if (!hideCols.Contains(colId))
            {
                hideCols.Add(colId);
            }

            RefreshProperty("hideColumn", string.Join(";", hideCols));
            LoadDataSource();
        }

        /// <summary>
        /// 选择列：列出行元素类型的属性和表格可选的数据列，勾选结果存入 columnIds
        /// </summary>
        private async Task SelectCols()
        {
            // The dialog starts from the current element types, the table's selectable data ids
            // and the current columns. With no table, it gets an empty id list.
            var viewModel = new PropertySelectionViewModel
            {
                CurrentSchemas = ElementTypeDic.Keys.ToList(),
                TableDataItemIds = _BaseTable?.GetChooseDataIds() ?? new List<string>(),
                SelectedItems = colums.ToList()
            };
            viewModel.InitData();
            var window = new PropertySelectionView(viewModel);
            var owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            var result = await window.ShowDialog<List<string>>(owner);
            // A null result means the dialog was cancelled, and the stored columns stay unchanged.
            if (result != null)
            {
                RefreshProperty("columnIds", string.Join(";", result));
                LoadDataSource();
            }
        }

        /// <summary>
        /// 创建元件流行：关系元素以表格所属元素为所有者，源和目标在表格中再填写
        /// </summary>
        private void CreateItemFlowData(DataItem entity, CustomizationItem item)
        {
            if (this._BaseTable == null) return;

            // The transaction set is opened before creation and is closed even when CreateNew
            // returns null.
            WholeCommandService.Instance().BeginTransactionCommandSet("创建模型数据");
            // The table's owning entity becomes the new element's owner, and two empty strings are
            // passed for the remaining arguments.
            var dataItem = DataCreationService.GetService<IRelationalDataCreation>(item.Id)
                .CreateNew(entity.Id, "", "");
            if (dataItem != null)
            {
                _BaseTable.AddRow(dataItem);
                // The new id is appended to the end of the row order and recorded in the added
                // list, and both lists are written back as properties.
                this.sortItems.Add(dataItem.Id);
                this.addItems.Add(dataItem.Id);
                GetPropertyInfo("additionalElements", string.Join(";", this.addItems));
                GetPropertyInfo("rowOrder", string.Join(";", this.sortItems));
                BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
            }

            WholeCommandService.Instance().EndTransactionCommandSet("");
        }
    }
}
