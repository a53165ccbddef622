/*
 * Builds a hierarchical TreeDataGrid source from the bound rows and columns, and rebuilds it from
 * scratch whenever Columns, its contents, DataTable or IsReadOnly change. Each cell looks up its
 * GridEditor by row and column key: the display template shows the editor's text and the edit
 * template hosts the editor's own control. Column widths are captured on pointer press and
 * compared on release to detect a user resize, while the row selection is mirrored into
 * SelectedRow.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;

namespace GARVELIO.MelveRel.Property.Views
{
    /// <summary>
    /// 属性分组的表格控件：按 Columns 把 DataTable 的行（可带子行）显示在 TreeDataGrid 中，
    /// 单元格显示其编辑器的显示文本，编辑时换成编辑器自己的控件（只读时不进入编辑）。
    /// 选中行写回 SelectedRow 并发出 DataGridSelectedItemChanged；用户拖动改变列宽后发出
    /// DataGridColumnWidthChanged。
    /// </summary>
    public class SysTreeTableView : UserControl
    {
        public static readonly StyledProperty<bool> IsReadOnlyProperty =
            AvaloniaProperty.Register<SysTreeTableView, bool>(nameof(IsReadOnly));

        public static readonly StyledProperty<ObservableCollection<SysColumn>> ColumnsProperty =
            AvaloniaProperty.Register<SysTreeTableView, ObservableCollection<SysColumn>>(nameof(Columns));

        public static readonly StyledProperty<SysDataTable> DataTableProperty =
            AvaloniaProperty.Register<SysTreeTableView, SysDataTable>(nameof(DataTable));

        /// <summary>
        /// Two-way by default, so a bound view model property follows the grid's selection.
        /// </summary>
        public static readonly StyledProperty<SysRow> SelectedRowProperty =
            AvaloniaProperty.Register<SysTreeTableView, SysRow>(nameof(SelectedRow), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

        public bool IsReadOnly { get => GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public ObservableCollection<SysColumn> Columns { get => GetValue(ColumnsProperty); set => SetValue(ColumnsProperty, value); }

        public SysDataTable DataTable { get => GetValue(DataTableProperty); set => SetValue(DataTableProperty, value); }

        public SysRow SelectedRow { get => GetValue(SelectedRowProperty); set => SetValue(SelectedRowProperty, value); }

        public event System.Action<SysRow> DataGridSelectedItemChanged;

        public event System.Action<Dictionary<IColumn, double>> DataGridColumnWidthChanged;

        public readonly TreeDataGrid dataGrid;

        /// <summary>
        /// Replaced on every Rebuild; null until the first one runs.
        /// </summary>
        private HierarchicalTreeDataGridSource<SysRow> source;

        /// <summary>
        /// Widths captured at the last pointer press. Columns missing from it, such as those
        /// created by a later rebuild, never count as changed.
        /// </summary>
        private Dictionary<IColumn, double> lastWidths = new Dictionary<IColumn, double>();

        public SysTreeTableView()
        {
            dataGrid = new TreeDataGrid { CanUserResizeColumns = true };
            // Tunnel routing with handledEventsToo sees the press before a header or splitter can
            // handle it, so widths are recorded before any resize starts. With no source, an empty
            // dictionary is stored.
            dataGrid.AddHandler(PointerPressedEvent, (_, _) => lastWidths = ((IEnumerable<IColumn>)source?.Columns)?.ToDictionary(o => o, o => o.ActualWidth) ?? new Dictionary<IColumn, double>(), RoutingStrategies.Tunnel, true);
            dataGrid.AddHandler(PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel, true);
            Content = dataGrid;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ColumnsProperty)
            {
                // Unhooking the old collection stops a replaced Columns collection from still
                // triggering rebuilds.
                if (change.OldValue is ObservableCollection<SysColumn> oldCols)
                    oldCols.CollectionChanged -= Columns_CollectionChanged;
                if (change.NewValue is ObservableCollection<SysColumn> newCols)
                    newCols.CollectionChanged += Columns_CollectionChanged;
                Rebuild();
            }
            else if (change.Property == DataTableProperty || change.Property == IsReadOnlyProperty)
            {
                Rebuild();
            }
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            // The handler is detached before the source is replaced, so the discarded selection
            // model no longer calls into this control.
            if (source?.RowSelection != null)
                source.RowSelection.SelectionChanged -= RowSelection_SelectionChanged;
            // With no DataTable the source gets an empty row list.
            source = new HierarchicalTreeDataGridSource<SysRow>(DataTable?.SysRows ?? new ObservableCollection<SysRow>());
            bool first = true;
            foreach (SysColumn col in Columns?.ToList() ?? new List<SysColumn>())
            {
                string key = col.Key;
                var cellTemplate = new FuncDataTemplate<SysRow>((row, _) => CreateDisplayCell(FindEditor(row, key)));
                // A null edit template means cells never enter edit mode while the grid is
                // read-only.
                var editTemplate = IsReadOnly ? null : new FuncDataTemplate<SysRow>((row, _) => CreateEditCell(FindEditor(row, key)));
                // A positive width is fixed pixels; zero or a negative value fills the remaining
                // space as a star column.
                GridLength width = col.Width > 0 ? new GridLength(col.Width) : GridLength.Star;
                var column = new TemplateColumn<SysRow>(col.Caption, cellTemplate, editTemplate, width);
                // Only the first column is wrapped as the expander column. It reads each row's
                // Children, shows an expander when the row has any, and binds IsExpanded.
                if (first)
                {
                    source.Columns.Add(new HierarchicalExpanderColumn<SysRow>(column, o => o.Children, o => o.Children.Count > 0, o => o.IsExpanded));
                    first = false;
                }
                else
                {
                    source.Columns.Add(column);
                }
            }
            source.RowSelection!.SelectionChanged += RowSelection_SelectionChanged;
            // A source without columns throws when the grid reads its rows; InitTable clears the columns before it sets them.
            dataGrid.Source = source.Columns.Count > 0 ? source : null;
        }

        private static GridEditor FindEditor(SysRow row, string key)
        {
            // Null when the row is null or has no cell for the key.
            return row?.SysCells.FirstOrDefault(o => o.ColumnId == key)?.Editor;
        }

        private static Control CreateDisplayCell(GridEditor editor)
        {
            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 2), TextWrapping = Avalonia.Media.TextWrapping.Wrap };
            if (editor != null)
            {
                // Joins the non-empty text parts with single spaces, e.g. parts "a", "" and "b"
                // give "a b"; a null DisplayValue gives an empty string.
                text.Text = string.Join(" ", editor.DisplayValue?.Where(o => !string.IsNullOrEmpty(o.Text)).Select(o => o.Text) ?? Enumerable.Empty<string>());
                // An empty tip clears the tooltip instead of showing an empty one.
                ToolTip.SetTip(text, string.IsNullOrEmpty(editor.TipContent) ? null : editor.TipContent);
            }
            return text;
        }

        private static Control CreateEditCell(GridEditor editor)
        {
            // Editors without a control, and read-only editors, fall back to the display cell, so
            // editing shows plain text.
            if (editor?.EditControl == null || editor.ReadOnly)
                return CreateDisplayCell(editor);
            editor.FillEditorContent(editor.Value);
            // 编辑控件每次只能挂在一个单元格里
            if (editor.EditControl.Parent is ContentControl owner)
                owner.Content = null;
            return new ContentControl { Content = editor.EditControl };
        }

        private void RowSelection_SelectionChanged(object sender, Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs<SysRow> e)
        {
            // SelectedItem is null when nothing is selected, so SelectedRow is cleared and
            // subscribers receive null.
            SysRow row = source.RowSelection?.SelectedItem;
            SelectedRow = row;
            DataGridSelectedItemChanged?.Invoke(row);
        }

        private void OnPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            if (source == null)
                return;
            // The event fires only when some column present in both snapshots changed width, and
            // it carries every column's current width.
            var widths = ((IEnumerable<IColumn>)source.Columns).ToDictionary(o => o, o => o.ActualWidth);
            if (widths.Any(kv => lastWidths.TryGetValue(kv.Key, out double w) && w != kv.Value))
                DataGridColumnWidthChanged?.Invoke(widths);
        }
    }
}
