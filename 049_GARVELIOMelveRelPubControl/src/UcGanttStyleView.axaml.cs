/*
 * Lets the user edit Gantt style properties in a DataGrid, choosing a different editor control for
 * each row from the selected entity's EditControlType. When editing begins in the template column,
 * GetPropertyEditorTypeByEntity builds a TextBox, ComboBox, CheckBox or colour-picker grid and
 * installs it as the cell editing template. On commit, the editor's state is written back into
 * PropertyValue as a string. The colour picker works differently: a tunnelled pointer press first
 * records a screen position in MousePosition, then its button opens a modal colour dialog there
 * and writes the chosen colour directly.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;

namespace GARVELIO.MelveRel.PubControl
{
    public partial class UcGanttStyleView : UserControl
    {
        /// <summary>
        /// Holds the colour-picker grid built most recently, which OnPointerPressed uses to convert
        /// pointer coordinates to the screen.
        /// </summary>
        private Grid grid;
        public UcGanttStyleView()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// The editing template is replaced each time editing starts, because the editor must match
        /// the selected row's EditControlType rather than being fixed for the column.
        /// </summary>
        private void DataGrid_Propertys_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Column is DataGridTemplateColumn)
            {
                if (this.dataGrid_Propertys.DataContext is UcGanttStyleViewModel model)
                {
                    if (model != null)
                    {
                        // Only the column with this header text gets a per-row editor; other
                        // template columns keep their own templates.
                        if (e.Column.Header == (object)"属性值")
                        {
                            var p = model.SelectedPropertyDataEntity;
                            if (p != null)
                            {
                                var editor = GetPropertyEditorTypeByEntity(p);
                                if (editor != null)
                                {
                                    if (e.Column is DataGridTemplateColumn column)
                                    {
                                        // The template ignores the item it is given and always
                                        // returns the single editor instance built above for this
                                        // edit.
                                        column.CellEditingTemplate = new FuncDataTemplate<object>((item, ns) =>
                                        {
                                            return editor;
                                        });
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
        private void DataGrid_Propertys_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                if (dg.DataContext is UcGanttStyleViewModel model)
                {
                    if (model != null)
                    {
                        var p = model.SelectedPropertyDataEntity;
                        if (p != null)
                        {
                            // A cancelled edit returns here and leaves PropertyValue unchanged.
                            if (e.EditAction != DataGridEditAction.Commit)
                                return;
                            // GetCellContent returns the editor installed at BeginningEdit, so its
                            // type shows which control kind the row uses.
                            var control = e.Column.GetCellContent(e.Row);
                            if (control is TextBox tbx)
                            {
                                // A null or empty Text is stored as an empty string, so
                                // PropertyValue never becomes null from this path.
                                p.PropertyValue = string.IsNullOrEmpty(tbx.Text) ? string.Empty : tbx.Text;
                                return;
                            }
                            if (control is ComboBox cmb)
                            {
                                if (cmb != null)
                                {
                                    if (cmb.SelectedItem == null)
                                    {
                                        p.PropertyValue = string.Empty;
                                    }
                                    else
                                    {
                                        // The items are the strings built in
                                        // GetPropertyEditorTypeByEntity, so ToString stores the
                                        // chosen option text itself.
                                        p.PropertyValue = cmb.SelectedItem.ToString();

                                    }

                                    return;
                                }
                            }
                            // The colour-picker grid matches none of these checks, so nothing is
                            // written for it here; Button_Click sets its value.
                            if (control is CheckBox chk)
                            {
                                if (chk != null)
                                {
                                    // IsChecked is a nullable bool, so this stores "True" or
                                    // "False", or an empty string when it is null; bool.TryParse
                                    // reads those two words back when the editor is next built.
                                    p.PropertyValue = chk.IsChecked.ToString();
                                }
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Starts from a TextBox showing the current value, and any EditControlType not listed
        /// below also ends in a TextBox.
        /// </summary>
        private Control GetPropertyEditorTypeByEntity(GanttStylePropertyData entity)
        {
            Control ctrl = new TextBox() { Text = entity.PropertyValue };
            if (entity != null)
            {

                switch (entity.EditControlType)
                {
                    case "ComboBox":
                        List<string> strs = new List<string>();
                        // The three fixed options are added only when the property-access service
                        // is found; if it is not, the ComboBox is shown with an empty list.
                        if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<GARVELIO.MelveRel.Interface.DataAccess.IDataPropertyAccess>(out GARVELIO.MelveRel.Interface.DataAccess.IDataPropertyAccess _IPropertyAccess))
                        {
                            var result = new List<string>();
                            result.Add("无");
                            result.Add("在条内带图标");
                            result.Add("在条内不带图标");
                            foreach (var item in result)
                            {
                                strs.Add(item);
                            }
                        }
                        var cmb = new ComboBox();
                        cmb.ItemsSource = strs;
                        cmb.SelectedItem = entity.PropertyValue;
                        cmb.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                        cmb.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
                        ctrl = cmb;
                        break;
                    case "CheckBox":
                        CheckBox chk = new CheckBox();
                        // A value that does not parse as a boolean leaves the CheckBox in its
                        // default state.
                        if (bool.TryParse(entity.PropertyValue, out bool value))
                        {
                            chk.IsChecked = value;
                        }
                        chk.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                        chk.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                        ctrl = chk;
                        break;
                    case "ColorPicker":
                        grid = new Grid();
                        // The star column takes all width left after the fixed 26-pixel column,
                        // which matches the button's width.
                        grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
                        grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
                        var tb = new TextBlock();
                        tb.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                        tb.Text = entity.PropertyValue;
                        Grid.SetColumn(tb, 0);
                        grid.Children.Add(tb);
                        var btn = new Button();
                        btn.Content = "...";
                        btn.Width = 26;
                        btn.Padding = new Avalonia.Thickness(0, 0, 0, 0);
                        Grid.SetColumn(btn, 1);
                        grid.Children.Add(btn);
                        btn.Click += Button_Click;
                        // Tunnel routing lets the grid see the press on its way down to the
                        // button, so the position is recorded before Click fires.
                        grid.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
                        ctrl = grid;
                        break;
                    default:
                        ctrl = new TextBox() { Text = entity.PropertyValue };
                        break;
                }
               
            }
            return ctrl;
        }
       
        /// <summary>
        /// Screen position used to place the colour dialog; it keeps its last value, or the default
        /// point, until a press on the grid updates it.
        /// </summary>
        private PixelPoint MousePosition;  // 记录鼠标位置
        private void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            var mousePoint = e.GetPosition(this.grid);
            var mousePointScreen = this.grid.PointToScreen(mousePoint);
            // The 420 and 500 arguments are close to the dialog's minimum size of 400 by 500 set
            // in Button_Click.
            MousePosition = PopupWindowClass.ClampPopupPosition(grid, mousePointScreen, 420, 500);
        }
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = new ColorSelectEditorViewModel();
                var color = Avalonia.Media.Colors.Black;
                if (this.dataGrid_Propertys.DataContext is UcGanttStyleViewModel ucVm)
                {
                    // The stored string is parsed into the dialog's starting colour.
                    Avalonia.Media.Color.TryParse(ucVm.SelectedPropertyDataEntity.PropertyValue, out color);
                    var frm = new ColorSelectEditorView(vm)
                    {
                        MinHeight = 500,
                        MinWidth = 400,
                        Title = "选择颜色",
                        Position = this.MousePosition
                    };
                    // The handler is subscribed before InitDefaultColor so the view receives the
                    // initial colour.
                    vm.DefaultColorChanged += frm.SetColorViewDefaultValue;
                    vm.InitDefaultColor(color);
                    var lifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    var mainWindow = lifetime?.MainWindow;

                    // The dialog is modal over the desktop main window, and the code waits here
                    // until it closes.
                    var result = await frm.ShowDialog<Ursa.Controls.DialogResult>(mainWindow);
                    if (result == Ursa.Controls.DialogResult.OK)
                    {
                        // Only an OK result writes back, storing the colour as text that
                        // Color.TryParse reads the next time the dialog opens.
                        ucVm.SelectedPropertyDataEntity.PropertyValue = vm.SelectedColor.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure while opening or using the dialog is written to the console, and the
                // property keeps its previous value.
                Console.WriteLine("图元样式颜色选择编辑器异常:" + ex.Message);
            }
        }
    }
}
