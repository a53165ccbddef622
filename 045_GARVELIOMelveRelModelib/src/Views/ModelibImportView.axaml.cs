/*
 * Loads the window's XAML and, each time the window is activated, subscribes so that RequestClose
 * from the view model closes the window with the result it passes.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.Modelib.ViewModels;
using ReactiveUI;

namespace GARVELIO.MelveRel.Modelib.Views;

/// <summary>
/// 模型导入窗口：在工程树中选择要导入模型库的元素
/// </summary>
public partial class ModelibImportView : ReactiveWindow<ModelibImportViewModel>
{
    public ModelibImportView()
    {
        AvaloniaXamlLoader.Load(this);
        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += obj => Close(obj);
        });
    }
}
