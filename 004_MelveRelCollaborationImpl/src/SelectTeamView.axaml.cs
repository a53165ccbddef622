/*
 * Window whose view model closes it by raising RequestClose with a result value.
 */
using MelveRel.Collaboration.Impl.ViewModels;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

/// <summary>
/// 选择团队视窗
/// </summary>
public partial class SelectTeamView : ReactiveWindow<SelectTeamViewModel>
{
    /// <summary>
    /// 构造函数
    /// </summary>
    public SelectTeamView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // Close(obj) hands obj back as the dialog result to the caller awaiting ShowDialog.
            ViewModel.RequestClose += ((obj) => this.Close(obj));
        });
    }
}
