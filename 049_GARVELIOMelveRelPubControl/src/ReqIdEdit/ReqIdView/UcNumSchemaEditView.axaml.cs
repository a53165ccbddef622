/*
 * Code-behind for a DataGrid that edits the selected numbering-configuration entity, with columns
 * identified by their header text. When a template column starts editing, DataGrid_BeginningEdit
 * records the cell's starting value in cellOldValue. It then swaps in a ComboBox editor that
 * writes the chosen scheme straight onto the entity. When editing ends, a cancel restores the
 * numbering scheme from cellOldValue. A commit compares the entity's current value with
 * cellOldValue and notifies the view model only on a difference, so the begin-edit handler must
 * run before the end-edit handler for the comparison to mean anything.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using System.Collections.Generic;
using GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdView
{
    /// <summary>
    /// 编号规则方案-基础视图
    /// </summary>
    /// <remarks>
    /// Description    需求视图基础窗体<br/>
    /// CreateDateTime 2025-08-25 13:59:07
    /// </remarks>
    public partial class UcNumSchemaEditView : UserControl
    {
        public UcNumSchemaEditView()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Value of the cell when editing began, shared between the begin-edit and end-edit
        /// handlers; it is refreshed only when a template column begins editing with a selected
        /// entity.
        /// </summary>
        private string cellOldValue = string.Empty;

        /// <summary>
        /// 单元格值只发生改变时才触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_CellEditEnded(object? sender, DataGridCellEditEndedEventArgs e)
        {
            if (sender is not DataGrid dg) return;
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                // The ComboBox has already written NumberingScheme during selection, so cancelling
                // must put the starting value back by hand; other columns need no restore here.
                if (e.Column.Header?.ToString() == "编号方案" &&
                    (dg.DataContext as UcNumSchemaEditViewModel)?.SelectedNumConfigEntity is { } cancelledEntity)
                    cancelledEntity.NumberingScheme = cellOldValue;
                return;
            }
            var vm = dg.DataContext as UcNumSchemaEditViewModel;
            if (vm != null)
            {
                var prop = e.Column.Header;
                // The header text doubles as the property key, both for the change check and for
                // the view model's DataGridCellValueChanged call.
                if (prop != null &&
                vm is not null &&
                IsChangedCellValue(prop.ToString()))
                {
                    vm.DataGridCellValueChanged(prop.ToString());
                }
            }
        }
        /// <summary>
        /// 判断当前需要进行通信的单元格值是否改变
        /// </summary>
        /// <param name="colHeader"></param>
        /// <returns></returns>
        private bool IsChangedCellValue(string colHeader)
        {
            // Stays false when there is no view model, no selected entity, a null property value
            // or an unrecognised header. For example, a prefix of "A" at edit start edited to "B"
            // gives true, while one left at "A" gives false.
            bool isChanged = false;
            var vm = this.DataContext as UcNumSchemaEditViewModel;
            if (vm is not null)
            {
                var entity = vm.SelectedNumConfigEntity;
                if (entity is not null)
                {
                    switch (colHeader)
                    {
                        case "分隔符":
                            if (entity.Separator is not null)
                                isChanged = entity.Separator != cellOldValue;
                            break;
                        case "前缀":
                            if (entity.Prefix is not null)
                                isChanged = entity.Prefix != cellOldValue;
                            break;
                        case "编号方案":
                            if (entity.NumberingScheme is not null)
                                isChanged = entity.NumberingScheme != cellOldValue;
                            break;
                    }
                }
            }
            return isChanged;
        }

        /// <summary>
        /// 开始编辑时间，替换编辑模板，使用ComboBox作为编辑控件
        /// </summary>
        private void DataGrid_BeginningEdit(object? sender,DataGridBeginningEditEventArgs e)
        {
            // 只对模板列操作
            if(e.Column is DataGridTemplateColumn)
            {
                var vm = this.DataContext as UcNumSchemaEditViewModel;
                if (vm is not null)
                {
                    var entity = vm.SelectedNumConfigEntity;
                    if (entity is not null)
                    {
                        // Capture the starting value before the editor is replaced, so a later
                        // cancel or comparison has the original to work against.
                        SetBeginningEditCellValue(e.Column.Header.ToString()!);
                        #region 编号模式filterModeType 列编辑模板
                        Control? newControl = null;
                        // The editor offers only these two fixed choices and preselects the
                        // entity's current scheme.
                        List<string> comboBoxSouce = new List<string> { "多层级", "连续性" };
                        var comboBox = new ComboBox 
                        { 
                            ItemsSource = comboBoxSouce, 
                            SelectedItem = entity.NumberingScheme 
                        };
                        // Selection changes update the entity immediately, before the grid commits
                        // the edit, which is why the cancel path restores the old value.
                        comboBox.SelectionChanged += this.ComBox_SelectionChanged;
                        comboBox.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                        comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
                        newControl = comboBox;

                        if(e.Column is DataGridTemplateColumn templCol)
                        {
                            // The template is rebuilt on every edit start and hands back the
                            // ComboBox built above for this edit.
                            templCol.CellEditingTemplate = new FuncDataTemplate<object>((_, _) => newControl);
                        }
                        #endregion
                    }
                }
            }
        }
        /// <summary>
        /// 下拉框选择项改变时，更新当前选中项的编号方案
        /// </summary>
        private void ComBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as UcNumSchemaEditViewModel;
            if (vm is not null)
            {
                var entity = vm.SelectedNumConfigEntity;
                if (entity is not null)
                {
                    if (sender is ComboBox comboBox)
                    {
                        // Clearing the selection sets the scheme to null, which the change check
                        // then treats as unchanged.
                        entity.NumberingScheme = comboBox.SelectedItem?.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// 赋值单元格开始编辑时的值
        /// </summary>
        private void SetBeginningEditCellValue(string colHeader)
        {
            var vm = this.DataContext as UcNumSchemaEditViewModel;
            if (vm is not null)
            {
                var entity = vm.SelectedNumConfigEntity;
                if (entity is not null)
                {
                    switch (colHeader)
                    {
                        // Headers other than these three leave cellOldValue holding whatever it
                        // held before.
                        case "分隔符":cellOldValue = entity.Separator; break;
                        case "前缀":cellOldValue = entity.Prefix; break;
                        case "编号方案":cellOldValue = entity.NumberingScheme; break;
                    }
                }
            }
        }
    }
}
