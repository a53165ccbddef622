/*
 * Provides a dialog for editing a line's dash style, width and colour, with a live PreviewLine and
 * a LineStyleEditViewModel. Each combo box handler restyles the preview at once and pushes the
 * chosen value into the view model. A tunnelling pointer handler on the colour button stores a
 * clamped screen position before the click handler uses it to place a colour dialog, which starts
 * from the current line colour. OK and Cancel close the window with a DialogResult for the
 * awaiting caller.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using MelveRel.AppFrame.Core;
using ReactiveUI;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;

namespace GARVELIO.MelveRel.PubControl;

public partial class LineStyleEditView : Avalonia.ReactiveUI.ReactiveWindow<LineStyleEditViewModel>
{
    /// <summary>
    /// Written by OnPointerPressed and read by Btn_SelectColor_OnClick; if the button is activated
    /// without a pointer press, the last or default value is used.
    /// </summary>
    private PixelPoint MousePosition;

    //默认线样式
    private ImmutableDashStyle DashStyle = new ImmutableDashStyle(new[] { 2.0, 2.0 }, 1.0);

    private ImmutableDashStyle DotStyle = new ImmutableDashStyle(new List<double> { 0.0f, 2.0f }, 0.0f);

    private ImmutableDashStyle DashDotStyle =
        new ImmutableDashStyle(new[] { 2.0, 2.0, 0.0, 2.0 }, 1.0);

    private ImmutableDashStyle DashDotDotStyle =
        new ImmutableDashStyle(new[] { 2.0, 2.0, 0.0, 2.0, 0.0, 2.0 }, 1.0);

    public LineStyleEditView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only this constructor fills the width list and sets ViewModel; the parameterless one leaves
    /// ViewModel null, which every handler checks.
    /// </summary>
    public LineStyleEditView(LineStyleEditViewModel vm)
    {
        InitializeComponent();

        ComboxLineWidth.ItemsSource = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8 };

        this.ViewModel = vm;

        // Tunnel routing lets this run before the button handles the press itself, so the position
        // is stored before Click fires.
        Btn_SelectColor.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed,
            RoutingStrategies.Tunnel);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var clickPosition = e.GetPosition(Btn_SelectColor);
        var screenPosition = Btn_SelectColor.PointToScreen(clickPosition);
        // The helper receives 420 by 500 as the popup size, slightly wider than the 400 by 500
        // minimum the dialog gets later.
        MousePosition = PopupWindowClass.ClampPopupPosition(Btn_SelectColor, screenPosition, 420, 500);
    }

    private void Button_OKClick(object? sender, RoutedEventArgs e)
    {
        // The DialogResult passed here becomes the value returned to whoever awaited ShowDialog.
        this.Close(DialogResult.OK);
    }

    private void Button_CanelClick(object? sender, RoutedEventArgs e)
    {
        this.Close(DialogResult.Cancel);
    }

    private void ComboxStyle_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var c = sender as ComboBox;
        if (c != null)
        {
            // The item's text picks the preview pattern; with no selection it is null, no case
            // matches and the preview keeps its old dashes.
            var val = c.SelectedItem?.ToString();
            switch (val)
            {
                case "实线":
                    PreviewLine.StrokeDashArray = null;
                    break;
                case "虚线":
                    // Dash lengths scale with stroke thickness, so at width 3 this draws 6-unit
                    // dashes with 6-unit gaps.
                    PreviewLine.StrokeDashArray = new AvaloniaList<double>(new[] { 2.0, 2.0 });
                    break;
                case "点线":
                    PreviewLine.StrokeDashArray = new AvaloniaList<double>(new[] { 2.0, 1.0 });
                    break;
                case "点划线":
                    PreviewLine.StrokeDashArray = new AvaloniaList<double>(new[] { 2.0, 2.0, 0.0, 2.0 });
                    break;
                case "点点划线":
                    PreviewLine.StrokeDashArray = new AvaloniaList<double>(new[] { 2.0, 2.0, 0.0, 2.0, 0.0, 2.0 });
                    break;
            }

            if (ViewModel != null)
            {
                // The text goes to the view model even when no case matched, and SetLineDsahStyle
                // maps it to the model's own dash style.
                ViewModel.LineStyleName = val!;
                ViewModel.SetLineDsahStyle(val);
            }
        }
    }

    private void ComboxLineWidth_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var c = sender as ComboBox;
        if (c != null)
        {
            var val = c.SelectedItem?.ToString();

            // Parsing fails on null, so clearing the selection leaves the thickness unchanged; "3"
            // sets both preview and model to 3.
            if (int.TryParse(val!, out int lineWidth))
            {
                PreviewLine.StrokeThickness = lineWidth;
                if (ViewModel != null)
                {
                    ViewModel.CurrentLineWidth = lineWidth;
                }
            }
        }
    }

    private async void Btn_SelectColor_OnClick(object? sender, RoutedEventArgs e)
    {
        ColorSelectEditorView winView;

        var colorSelectEditorViewModel = new ColorSelectEditorViewModel();
        Color defaultColor = Colors.Black;
        if (ViewModel?.LineColor != null)
        {
            defaultColor = ViewModel.LineColor;
        }

        winView = new ColorSelectEditorView(colorSelectEditorViewModel);
        winView.MinHeight = 500;
        winView.MinWidth = 400;
        winView.Title = "选择颜色";
        winView.Position = MousePosition;
        // The handler is attached before InitDefaultColor runs, so anything raised during
        // initialisation reaches the dialog view.
        colorSelectEditorViewModel.DefaultColorChanged += winView.SetColorViewDefaultValue;
        colorSelectEditorViewModel.InitDefaultColor(defaultColor);

        // Uses the desktop main window as owner; with any other lifetime the owner is null.
        var t = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        var window = t?.MainWindow;
        var diaResult = await winView.ShowDialog<DialogResult>(window);
        if (diaResult == DialogResult.OK)
        {
            var color = colorSelectEditorViewModel.SelectedColor;
            if (ViewModel != null)
            {
                ViewModel.LineColor = color;
                // Model and preview change only after OK, so Cancel keeps the previous colour.
                PreviewLine.Stroke = new SolidColorBrush(color);
            }
        }
    }
}
