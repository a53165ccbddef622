/*
 * Window that closes itself with its view model's result object when the view model raises
 * RequestClose.
 */
namespace MelveRel.Collaboration.Impl;

using ReactiveUI;
using Avalonia.ReactiveUI;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Collaboration.Impl.Converters;
using Collaboration.Impl.ViewModels;

/// <summary>
/// 描述：打开团队工程窗体
/// </summary>
public partial class OpenTeamProjectView : ReactiveWindow<OpenTeamProjectViewModel>
{
    public OpenTeamProjectView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            // ViewModel must be assigned before activation; obj becomes the value returned to a
            // ShowDialog caller.
            ViewModel.RequestClose += obj => Close(obj);
        });
    }
}
