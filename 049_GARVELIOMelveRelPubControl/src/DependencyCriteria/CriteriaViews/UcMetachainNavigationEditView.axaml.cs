/*
 * Code-behind for a user control whose data grid edits metachain rows through its view model. When
 * a template column starts editing, the code builds a ComboBox that matches the column header. The
 * box is filled from the view model, preselected with the current value of the selected entity,
 * and installed as that column's editing template. Picking an item sends the column header and the
 * chosen text to the view model. A row commit is then posted to the UI thread.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ReactiveUI;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews
{
    public partial class UcMetachainNavigationEditView : UserControl
    {
        public UcMetachainNavigationEditView() { InitializeComponent(); }

        /// <summary>
        /// Sets the given view model as DataContext after the XAML loads, which the edit handlers
        /// need; with the parameterless constructor they return early until a view model is
        /// assigned.
        /// </summary>
        public UcMetachainNavigationEditView(UcMetachainNavigationEditViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private async void Button_Click(object? sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        ///     定制化DataGrid的comboBox
        ///     调用方法参考参考：https://github.com/AvaloniaUI/Avalonia/issues/9586
        ///                                                    ：https://github.com/AvaloniaUI/Avalonia/discussions/2652
        /// </summary> 
        private void DataGrid_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
        {
            // Only template columns get a custom box; other columns keep their normal editing.
            if (e.Column is not DataGridTemplateColumn) return;
            if (dg_Table.DataContext is not UcMetachainNavigationEditViewModel dataContext) return;
            var columnHeader = e.Column.Header;
            // The preselected value comes from the view model's selected entity, not from the row
            // carried in e.
            var metachainTableEntity = dataContext.SelectedPropertyDataEntity;
            Control newControl = null;
            switch (columnHeader)
            {
                case "元类或构造型":
                    var metaClassBox = new ComboBox()
                    {
                        Name = "box_MetaClass",
                        ItemsSource = dataContext.GetMetaClassOrStereotypes(),
                        SelectedItem = metachainTableEntity.MetaClassCaption,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                    };
                    // Both boxes share one handler, which tells them apart by their Name.
                    metaClassBox.SelectionChanged += CustomBox_SelectionChanged;
                    newControl = metaClassBox;
                    break;
                case "属性":
                    // The property list is offered only once the entity has a metaclass caption;
                    // otherwise newControl stays null.
                    if (!string.IsNullOrEmpty(metachainTableEntity?.MetaClassCaption))
                    {
                        var nameList = dataContext.GetPropertyNames();
                        var propertyBox = new ComboBox()
                        {
                            Name = "box_Property",
                            ItemsSource = nameList,
                            SelectedItem = metachainTableEntity.PropertyCaption,
                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                        };
                        propertyBox.SelectionChanged += CustomBox_SelectionChanged;
                        newControl = propertyBox;
                    }
                    break;
            }
            if (e.Column is DataGridTemplateColumn customColumn)
            {
                // The lambda hands back this one instance, so a fresh box is created on every
                // BeginningEdit.
                customColumn.CellEditingTemplate = new FuncDataTemplate<object>((_, _) => newControl);
            }
        }

        private void CustomBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (DataContext is not UcMetachainNavigationEditViewModel dataContext) return;
            if (e.Source is not ComboBox thisBox) return;
            // Any box not named box_Property is mapped to the 元类或构造型 header, and that header text
            // is what the view model receives.
            var customColumnName = ((Control)thisBox).Name == "box_Property" ? "属性" : "元类或构造型";
            var newValue = thisBox.SelectedItem?.ToString();
            // An empty or cleared selection leads to no update and no commit.
            if (string.IsNullOrEmpty(newValue) || string.IsNullOrEmpty(customColumnName)) return;
            dataContext.MetachainPropertyValueChanged(customColumnName, newValue);
            // The row's edit ends once a value is picked, so the next cell's edit builds its own box.
            Dispatcher.UIThread.Post(() => dg_Table.CommitEdit(DataGridEditingUnit.Row, true));
        }

        private void DataGrid_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
        {
            if (sender is not DataGrid dataGrid) return;
            if (dataGrid.DataContext is not UcMetachainNavigationEditViewModel dataContext) return;
        }
    }
}
