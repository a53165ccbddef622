/*
 * Builds a property editor from a grid holding a wrapping multiline text box and a fixed-width
 * "..." button that opens a modal dialog for longer text. Text is committed through Value and
 * SetDefaultValue either when the box loses focus or when the dialog closes with OK. The tunnelled
 * pointer press on the button sets _buttonPressed before the box's LostFocus runs, so clicking the
 * button does not also commit the half-edited text. For the "name" property, TrySetValue writes
 * straight to MainData unless its schema is an ElementGroup or Metadata generalization, and
 * Validate rejects duplicate names where the name check service forbids them.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using GARVELIO.MelveRel.DataService;
using System;
using System.Collections.Generic;
using Ursa.Controls;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using MultiLineTextInputView = GARVELIO.MelveRel.PubControl.Views.MultiLineTextInputView;
using MultiLineTextInputViewModel = GARVELIO.MelveRel.PubControl.ViewModels.MultiLineTextInputViewModel;

namespace GARVELIO.MelveRel.Property.Editors;

public class MultilineTextInputEditor : GridEditor
{
    #region private fields

    private Grid grid;
    private TextBox txtBox;
    private Button button;

    /// <summary>
    /// Set by the tunnelled press on the button and cleared when Button_Click finishes or the press
    /// is released outside the button. While
    /// it is true, LostFocus commits nothing.
    /// </summary>
    private bool _buttonPressed = false;

    #endregion

    #region implemented methods

    public override void InstantiatedEditor()
    {
        grid = new Grid();
        // The text box takes the remaining width; the second column is fixed at 26 pixels to match
        // the button's Width.
        grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

        txtBox = new TextBox();

        txtBox.TextWrapping = TextWrapping.Wrap;
        txtBox.AcceptsReturn = true;
        txtBox.AcceptsTab = true;

        txtBox.LostFocus += TxtBox_LostFocus;
        txtBox.MaxHeight = 150;

        Grid.SetColumn(txtBox, 0);
        grid.Children.Add(txtBox);

        button = new Button { Content = "..." };
        button.Width = 26;
        button.Padding = new Thickness(0);
        button.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(button, 1);
        grid.Children.Add(button);
        button.AddHandler(InputElement.PointerPressedEvent, Button_PointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel);//先tunnel得到button状态，再TxtBox_LostFocus

        // If the press is released outside the button, Click never fires, so the flag must be
        // cleared here or later LostFocus commits would keep being skipped.
        button.AddHandler(InputElement.PointerReleasedEvent, Button_PointerReleased, Avalonia.Interactivity.RoutingStrategies.Tunnel);

        button.Click += Button_Click;

        editCtl = grid;
    }

    private void Button_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _buttonPressed = true;
    }

    private void Button_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // The rectangle built from the button's size starts at (0,0), so it is the button's own
        // area in the same coordinates as the pointer position relative to the button.
        if (!new Rect(button.Bounds.Size).Contains(e.GetPosition(button)))
            _buttonPressed = false;
    }

    //打开大文本输入框
    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            MultiLineTextInputViewModel vm = new MultiLineTextInputViewModel();
            vm.InputText = txtBox.Text;
            MultiLineTextInputView window = new MultiLineTextInputView(vm);

            // Only a DialogResult.OK result commits the dialog's text; any other result leaves
            // Value untouched.
            var result = await window.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (result == DialogResult.OK)
            {
                Value = vm.InputText;
                SetValueByInput(vm.InputText);
            }
        }
        finally
        {
            // Clearing the flag in finally keeps it from staying set when the dialog is cancelled
            // or throws.
            _buttonPressed = false;
        }
    }

    public override bool TrySetValue()
    {
        if (name == "name")
        {
            // Names of ElementGroup and Metadata generalizations go through the base commit rather
            // than the direct write below.
            if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("ElementGroup", SchemaOrigin.GW)) ||
                CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("Metadata", SchemaOrigin.GW)))
                return base.TrySetValue();

            MainData.Value = newValue?.ToString();
            // When the owner id equals this fixed project id, the new name is also pushed to the
            // current project's name.
            if (MainData.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {
                SingleApp.Instance().CurrentWork.ProjectMode.ProjectService
                    .ProjectName = MainData.Value;
            }
            return true;
        }
        return base.TrySetValue();
    }

    public override bool Validate(object val)
    {
        if (name == "name")
        {
            // ElementGroup names skip the duplicate check and are always accepted; Metadata names
            // are still checked.
            if (CustomizationExtend.IsGeneralizationFrom(MainData.SchemaId, CustomizationExtend.ToSchemaId("ElementGroup", SchemaOrigin.GW)))
                return true;
            //如果定义为检查重名
            if (!NameCheckService.Instance().IsAllowWithSameName(MainData.SchemaId) &&
                NameCheckService.Instance().IsExistSameName(MainData, val.ToString()))
                return false;
        }
        return true;
    }

    #endregion

    #region private methods

    private void TxtBox_KeyDown(object? sender, KeyEventArgs e)
    {
    }

    //失去焦点后处理逻辑
    private void TxtBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        if (_buttonPressed)
        {
            /*
             * LostFocus会导致“三个点“按钮按下状态下编辑框中的内容直接修改ElementGroup，
             * 这是不合理的，需要屏蔽
             */
            return;
        }

        //此段代码的作用是：点击“...”按钮输入字符后，不立即生效，但在关闭组件时，该变量被已经修改
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // This runs later at Background priority, and Value is only written if focus has not
            // come back to the box meanwhile; SetValueByInput below runs at once.
            if (!txtBox.IsFocused)
            {
                Value = txtBox.Text;
            }
        }, Avalonia.Threading.DispatcherPriority.Background);

        SetValueByInput(txtBox.Text);
    }

    public override List<DisplayModel> GetDisplayValue(object val)
    {
        return new List<DisplayModel>() { new DisplayModel() { Text = val?.ToString() } };
    }

    public override void FillEditorContent(object val)
    {
        if (name == "name") txtBox.AcceptsReturn = false;//对PropertyName特殊处理，不允许换行
        // A 100-pixel height for "items" stays within the MaxHeight of 150 set when the editor was
        // built.
        if (name == "items") txtBox.Height = 100;

        txtBox.Text = val?.ToString();
        if (txtBox.IsVisible && txtBox.IsEnabled)
        {
            // Focusing and placing the caret are posted at Render priority so they run after the
            // current update rather than inside it.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                txtBox.Focus();
                // 移动光标到文本末尾
                txtBox.SelectionStart = txtBox.Text?.Length ?? 0;
                txtBox.SelectionEnd = txtBox.SelectionStart; // 确保没有选择文本
            }, Avalonia.Threading.DispatcherPriority.Render);
        }
    }

    /// <summary>
    /// Delegates to the base class's SetDefaultValue with no extra handling.
    /// </summary>
    private void SetValueByInput(string inputTxt)
    {
        SetDefaultValue(inputTxt);
    }

    #endregion
}
