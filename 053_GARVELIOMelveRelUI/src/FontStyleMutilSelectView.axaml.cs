/*
 * A dialog window that lets the user pick font styles from its view model. Apply commits the picks
 * and then closes with OK, while Cancel closes without touching the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI;

public partial class FontStyleMutilSelectView : ReactiveWindow<FontStyleMutilSelectViewModel>
{
    
    public FontStyleMutilSelectView()
    {
        InitializeComponent();
    }
    
    public FontStyleMutilSelectView(FontStyleMutilSelectViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
    }
    
    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        // With no view model, nothing is applied, but the dialog still closes with OK.
        if (ViewModel != null)
        {
            ViewModel.ApplySelectItems();
        }

        // 设置对话框结果并关闭当前对话框
        this.Close(DialogResult.OK);
    }
    
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Nothing is committed here, so the view model's selections are left unapplied.
        this.Close(DialogResult.Cancel);
    }
    
}
