/*
 * Shows a line-style picker window: choosing a style name in the combo box sets the preview line's
 * dash pattern and passes that name to the view model, and the window closes itself with whatever
 * value the view model sends through RequestClose.
 */
using System;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.Legend.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Legend.Views;

public partial class LineStyleView : ReactiveWindow<LineStyleViewModel>
{
    public LineStyleView()
    {
        InitializeComponent();
        this.WhenActivated((Action<IDisposable> disposables) =>
        {
            ViewModel.RequestClose += obj => Close(obj);
        });
    }

    #region 线条样式
    private void ComboxStyle_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var combox = sender as ComboBox;
        if(combox!=null)
        {
            var selectStr = combox.SelectedItem?.ToString();
            switch(selectStr)
            {
                //实线
                case "实线":
                    PreviewLine.StrokeDashArray = null;
                    break;
                //虚线
                case "虚线":
                    // Entries alternate dash and gap lengths, so 2, 2 draws equal dashes and gaps.
                    PreviewLine.StrokeDashArray = new AvaloniaList<double>(2, 2);
                    break;
                //点线
                case "点线":
                    PreviewLine.StrokeDashArray = new AvaloniaList<double>(2, 1);
                    break;
                //点划线
                case "点划线":
                    // The zero-length entries mark dot positions between the 2-unit gaps.
                    PreviewLine.StrokeDashArray = new AvaloniaList<double>(2, 2, 0, 2);
                    break;
                //点点划线
                case "点点划线":
                    PreviewLine.StrokeDashArray = new AvaloniaList<double>(2, 2, 0, 2, 0, 2);
                    break;
            }
            // An unlisted name keeps the previous preview pattern but is still forwarded, and
            // selectStr is null when nothing is selected.
            if (ViewModel != null)
            {
                ViewModel.LineStyleName = selectStr;
                ViewModel.SetLineDsahStyle(selectStr);
            }
        }
    }
    #endregion
}
