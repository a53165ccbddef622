/*
 * Code-behind for an Avalonia user control that shows a property grid bound to a
 * DefaultPropertyViewModel. When a cell in the template column headed "属性值" starts editing, the
 * handler builds an editor for the view model's selected entity from its schema control type: a
 * combo box filled through the data access proxy, a True/False combo box, or a text box. When that
 * edit is committed, the end handler reads the text or the selected item back into the entity's
 * PropertyValue. The same SelectedPropertyDataEntity links the two handlers, so it must still
 * point at the edited row when the edit ends. Two toggle buttons ask the view model to refresh the
 * grid with a sort flag of false or true.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Templates;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UI.Views
{
    public partial class UcDefaultPropertyView : UserControl
    {
        public UcDefaultPropertyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Swaps the column's editing template before the cell editor is created, so each edit
        /// start gets an editor built fresh for the currently selected entity.
        /// </summary>
        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Column is DataGridTemplateColumn)
            {
                if (this.dataGrid_Propertys.DataContext is DefaultPropertyViewModel dataContext)
                {
                    if (dataContext != null && e.Column.Header == "属性值")
                    {
                        PropertyDataEntity entity = dataContext.SelectedPropertyDataEntity;
                        if (entity != null)
                        {
                            Control controlEditor = GetPropertyEditorTypeByEntity(entity);
                            // The template returns this one captured control, which is replaced
                            // the next time editing begins.
                            if (controlEditor != null)
                            {
                                ((DataGridTemplateColumn)e.Column).CellEditingTemplate = new FuncDataTemplate<object>((_,__) => controlEditor);
                            }
                        }
                    }
                }
            }
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                if (dataGrid.DataContext is DefaultPropertyViewModel dataContext)
                {
                    if (dataContext != null)
                    {
                        PropertyDataEntity entity = dataContext.SelectedPropertyDataEntity;
                        if (entity != null)
                        {
                            // A cancelled edit returns here and leaves PropertyValue unchanged.
                            if (e.EditAction != DataGridEditAction.Commit)
                                return;
                            // Gets the editor created from the template; text boxes and combo
                            // boxes are read, and any other control leaves the value as it was.
                            var ctr = e.Column.GetCellContent(e.Row);
                            // Null or empty text is stored as string.Empty.
                            if (ctr is TextBox text_ctrl)
                                entity.PropertyValue = string.IsNullOrEmpty(text_ctrl.Text) ? string.Empty : text_ctrl.Text;
                            else if (ctr is ComboBox combox_ctrl)
                                entity.PropertyValue = combox_ctrl.SelectedItem == null ? string.Empty : combox_ctrl.SelectedItem.ToString();
                        }
                    }
                }
            }
        }

        private void ToggleButton_Click_Default(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid_Propertys.DataContext is DefaultPropertyViewModel dataContext)
            {
                if (dataContext != null)
                {
                    // Passes false, the opposite flag to the sort toggle's handler.
                    dataContext!.RefreshDataGridDatasBySortType(false);
                }
            }
        }

        private void ToggleButton_Click_Sort(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid_Propertys.DataContext is DefaultPropertyViewModel dataContext)
            {
                if (dataContext != null)
                {
                    // Passes true, the opposite flag to the default toggle's handler.
                    dataContext!.RefreshDataGridDatasBySortType(true);
                }
            }
        }

        /// <summary>
        /// Chooses the editor from SchemaProperty.Control.ControlType; unknown types fall through
        /// to a text box holding the current value.
        /// </summary>
        private Control GetPropertyEditorTypeByEntity(PropertyDataEntity entity)
        {
            Control? ctr = new TextBox() { Text = entity.PropertyValue };
            if (entity != null)
            {
                switch (entity.SchemaProperty.Control.ControlType)
                {
                    case "ComboBoxEdit":
                        List<string> datas = new List<string>();
                        // Options are loaded only when the service lookup succeeds; otherwise the
                        // combo box opens with an empty list.
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess access_property))
                        {
                            // Each returned DataProperty contributes its Value string as one
                            // option.
                            var target_dataitems = access_property.GetFillDataOfPropertyControl(null, entity.SchemaProperty.Control);
                            foreach (DataProperty dataitem in target_dataitems)
                            {
                                datas.Add(dataitem.Value);
                            }
                        }
                        ComboBox combox = new ComboBox();
                        combox.ItemsSource = datas;
                        // The current value shows as selected only if it equals one of the option
                        // strings.
                        combox.SelectedItem = entity.PropertyValue;
                        combox.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                        combox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
                        ctr = combox;
                        break;
                    case "BooleanCheckEdit":
                        // Options are strings, so a commit stores "True" or "False" through
                        // SelectedItem.ToString().
                        List<string> data = new List<string>() { "True", "False" };
                        ComboBox combox_check = new ComboBox();
                        combox_check.ItemsSource = data;
                        // A stored value such as "true" does not equal "True", so no option starts
                        // selected.
                        combox_check.SelectedItem = entity.PropertyValue;
                        combox_check.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                        combox_check.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
                        ctr = combox_check;
                        break;
                    default:
                        ctr = new TextBox() { Text = entity.PropertyValue };
                        break;
                }
            }

            return ctr;
        }
    }
}
