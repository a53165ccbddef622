/*
 * Gives a data grid of relation rows custom cell editors and pushes edits back to its
 * UcSimpleNavigationEditViewModel. When an edit starts, DataGrid_BeginningEdit builds a combo box
 * or a style-name-plus-button control from the view model's SelectedRelationDataEntity and puts it
 * into the column's editing template. DataGrid_CellEditEnding reads the editor's value and calls
 * RelationItemValueChanged with the column header. The style button opens a modal line-style
 * dialog and, only on OK, copies the new style onto the selected row and its matching entry in
 * SelectRelationItem.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;

public partial class UcSimpleNavigationEditView : UserControl
{
    /// <summary>
    /// Leaves DataContext unset, so the host must assign a UcSimpleNavigationEditViewModel before
    /// the handlers do anything.
    /// </summary>
    public UcSimpleNavigationEditView()
    {
        InitializeComponent();
    }
    
    public UcSimpleNavigationEditView(UcSimpleNavigationEditViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }

    /// <summary>
    /// The editor for each column is rebuilt on every edit start rather than declared once, so it
    /// always shows the current values of the selected row.
    /// </summary>
    private void DataGrid_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        // 1. 检查是否是自定义的模板列
        if (dg_Table.DataContext is UcSimpleNavigationEditViewModel vm)
        {
            if (vm != null && e.Column is DataGridTemplateColumn templateColumn)
            {
                string headerText = e.Column.Header?.ToString();

                // The editor's values come from the view model's selected row, not from e.Row, so
                // they only match when the row being edited is also the selected one.
                var item = vm.SelectedRelationDataEntity;
                {
                    // For a header matching neither case, this stays null and the template below
                    // still gets replaced, yielding null.
                    Control newControl = null;

                    switch (headerText)
                    {
                        case "方向":
                            var newCb = new ComboBox();
                            var newItemSource = new List<string>();
                            newItemSource.Add("源到目标");
                            newItemSource.Add("目标到源");
                            newItemSource.Add("双向");
                            newCb.ItemsSource = newItemSource;
                            // Selecting by value works because Direction is compared against the
                            // same three strings placed in the list above.
                            newCb.SelectedItem = item.Direction;
                            newCb.VerticalAlignment= Avalonia.Layout.VerticalAlignment.Center;
                            newCb.HorizontalAlignment= Avalonia.Layout.HorizontalAlignment.Stretch;
                            newControl=newCb;
                            break;
                        case "样式":
                            var gridStyleName = new Grid();
                            // The star column gives the name text all remaining width; the fixed
                            // 40-pixel column holds the 40-wide edit button.
                            gridStyleName.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
                            gridStyleName.ColumnDefinitions.Add(new ColumnDefinition(40, GridUnitType.Pixel));
                            
                            var txtName = new TextBlock() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,Text = item.LineStyleName };
                            Grid.SetColumn(txtName, 0);
                            gridStyleName.Children.Add(txtName);
                            
                            var btnEditStyle = new Button() { Content = "...", Width = 40 };
                            btnEditStyle.Classes.Add("Primary Small");
                            Grid.SetColumn(btnEditStyle, 1);
                            gridStyleName.Children.Add(btnEditStyle);
                            
                            btnEditStyle.Click += Button_Click;
                            
                            newControl=gridStyleName;
                            break;
                    }
                    
                    // 在BeginningEdit事件中替换。
                    var templateColumnT = e.Column as DataGridTemplateColumn;
                    if (templateColumnT != null)
                    {
                        // The template hands back the one control built above each time it is
                        // asked, instead of creating a new one per call.
                        templateColumnT.CellEditingTemplate = new FuncDataTemplate<object>((_, _) =>
                            {
                                return newControl;
                            }
                        );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Values are read from whatever editor is in the cell, so this works for the combo box built
    /// above and for check boxes.
    /// </summary>
    private void DataGrid_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
    {
        if (sender is DataGrid theGrid)
        {
            if (theGrid.DataContext is UcSimpleNavigationEditViewModel vm)
            {
                if (vm != null)
                {
                    // On a nullable bool, a null IsChecked turns into an empty string, so an
                    // indeterminate check box is not reported.
                    var eControl = e.Column.GetCellContent(e.Row);
                    string headerText = e.Column.Header?.ToString();
                    string headerValue=string.Empty;
                    if (eControl != null)
                    {
                        if (eControl is ComboBox cb && cb.SelectedItem != null)
                        {
                            headerValue = cb.SelectedItem.ToString();
                        }
                        else if (eControl is CheckBox cb1)
                        {
                            headerValue = cb1.IsChecked.ToString();
                        }
                        
                        // Empty values or a missing header are dropped, so
                        // RelationItemValueChanged only gets a header name and a non-empty value.
                        if(!string.IsNullOrEmpty(headerValue) && !string.IsNullOrEmpty(headerText)) 
                            vm.RelationItemValueChanged(headerText,headerValue);
                    }
                }
            }
        }
    }
    
    async private void Button_Click(object sender, RoutedEventArgs e)
    {
        var thedc=this.DataContext;
        if (
            thedc is UcSimpleNavigationEditViewModel vm)
        {
            if (vm != null)
            {
                var selectedLineItem = vm.SelectedRelationDataEntity;
                if (selectedLineItem != null)
                {
                    // The dialog is given a separate DataStyleEntity built from the row's style
                    // fields, so the row itself changes only in the OK branch below.
                    var entity = new DataStyleEntity
                    {
                        Id = selectedLineItem.Id,
                        LineColor = selectedLineItem.LineColor,
                        LineWidth = selectedLineItem.LineWidth,
                        LineDashStyle = selectedLineItem.LineDashStyle,
                        LineStyleName = selectedLineItem.LineStyleName,
                    };
                    var lineVM = new LineStyleEditViewModel(entity);

                    var lineEdit = new LineStyleEditView(lineVM) { };
                    // The owner is null when the app is not running under a classic desktop
                    // lifetime.
                    var MainWindows = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    var dialogResult = await lineEdit.ShowDialog<Ursa.Controls.DialogResult>(MainWindows);

                    // Cancel or any result other than OK leaves both the selected row and the list
                    // untouched.
                    if (dialogResult is Ursa.Controls.DialogResult.OK)
                    {
                        selectedLineItem.LineColor = lineVM.LineColor;
                        selectedLineItem.LineWidth = lineVM.CurrentLineWidth;
                        selectedLineItem.LineStyleName = lineVM.LineStyleName;
                        selectedLineItem.LineDashStyle = lineVM.LineDashStyle;

                        // List.Find returns the first item with the same Id, so if Ids repeat,
                        // only that first item is updated.
                        var dgSelected = vm.SelectRelationItem.Find(o => o.Id == selectedLineItem.Id);
                        if (dgSelected != null)
                        {
                            dgSelected.LineColor = lineVM.LineColor;
                            dgSelected.LineWidth = lineVM.CurrentLineWidth;
                            dgSelected.LineStyleName = lineVM.LineStyleName;
                            dgSelected.LineDashStyle = lineVM.LineDashStyle;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clicking a row's check box doesn't select the row, so the box's own row is made the
    /// selection before the change is reported.
    /// </summary>
    private void ToggleButton_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is UcSimpleNavigationEditViewModel vm)
        {
            if (vm != null)
            {
                var cb = sender as CheckBox;
                if (cb != null)
                {
                    var dc  = cb.DataContext as RelationLineItem;
                    if (dc != null)
                    {
                        vm.SelectedRelationDataEntity = dc;
                        // The value is the text of IsChecked, for example "True" or "False", or an
                        // empty string when it is null.
                        vm.RelationItemValueChanged("应用",cb.IsChecked.ToString());
                    }
                }
            }
        }
    }
}
