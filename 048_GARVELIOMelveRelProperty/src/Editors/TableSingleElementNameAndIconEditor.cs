/*
 * Edits the text value of the editor's own node, MainData. An inline multi-line TextBox commits
 * when it loses focus, and the "..." button opens a modal multi-line input dialog that commits on
 * OK. Both paths go through SetValueByInput, which sets the default value, writes MainData.Value,
 * updates the tree node and reshows the properties. GetDisplayValue pairs the text with MainData's
 * schema id and id so the cell can draw the node's icon.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Collections.Generic;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using MultiLineTextInputView = GARVELIO.MelveRel.PubControl.Views.MultiLineTextInputView;
using MultiLineTextInputViewModel = GARVELIO.MelveRel.PubControl.ViewModels.MultiLineTextInputViewModel;
namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 显示一个节点，带ICON和Name
    /// </summary>
    public class TableSingleElementNameAndIconEditor : GridEditor
    {
        private Grid grid;
        private Image image;
        private TextBox txtBox;
        private Button button;

        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // Three columns: a 20-pixel icon, the text taking the remaining width, and a 26-pixel
            // column for the "..." button.
            grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

            image = new Image() { Width = 20 };
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            txtBox = new TextBox();
            txtBox.TextWrapping = TextWrapping.Wrap;
            txtBox.AcceptsReturn = true;
            txtBox.AcceptsTab = true;
            txtBox.LostFocus += TxtBox_LostFocus;
            // Wrapping and accepted returns let the box grow, and this caps it at 150 pixels.
            txtBox.MaxHeight = 150;
            Grid.SetColumn(txtBox, 1);
            grid.Children.Add(txtBox);

            button = new Button() { Content = "...", Width = 26, Padding = new Avalonia.Thickness(0) };
            Grid.SetColumn(button, 2);
            grid.Children.Add(button);
            button.Click += Button_Click;
            editCtl = grid;
        }

        private void TxtBox_LostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            TextBox? txtBox = sender as TextBox;
            // Only null text is skipped; the text is not compared with the current value, so every
            // focus loss writes the node and refreshes the properties.
            if (txtBox != null
                && txtBox.Text != null)
            {
                SetValueByInput(txtBox.Text);
            }
        }

        private async void Button_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {   
            MultiLineTextInputViewModel vm = new MultiLineTextInputViewModel();
            vm.InputText = newValue?.ToString();
            MultiLineTextInputView txtView = new  MultiLineTextInputView(vm);
            // The dialog's owner is the main window, found only under a classic desktop lifetime.
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            Window? mainWindow = lifetime?.MainWindow;
            // The dialog starts with the current value, and only OK commits its text; any other
            // result discards it.
            var result = await txtView.ShowDialog<Ursa.Controls.DialogResult>(mainWindow);
            if (result == Ursa.Controls.DialogResult.OK)
            {
                SetValueByInput(vm.InputText);
            }
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // Without MainData the icon and id are empty strings, so only the text is meaningful.
            string icon = string.Empty;
            string id = string.Empty;
            if (MainData != null)
            {                
                icon = MainData.SchemaId;
                id = MainData.Id;
            }
            return new List<DisplayModel>() { new DisplayModel() { Icon = icon, Text = val?.ToString(),DataId=id } };
        }

        public override void FillEditorContent(object val)
        {
            // The icon column is hidden whenever the editor is filled, so only the text box and
            // button show while editing.
            image.IsVisible = false;
            txtBox.Text = val?.ToString();
            txtBox.Focus();
        }

        private void SetValueByInput(string inputTxt)
        {
            // The default value is set even when there is no MainData; with a node, its value is
            // written before the tree node is modified and the property view reshown.
            SetDefaultValue(inputTxt);
            if (MainData != null)
            {
                MainData.Value = inputTxt;
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(MainData);
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(MainData);
            }
        }
    }
}
