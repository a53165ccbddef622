/*
 * Avalonia ReactiveUI window that closes itself when its view model raises RequestClose.
 */
using MelveRel.Collaboration.Impl.ViewModels;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class ChangeSpecificationView : ReactiveWindow<ChangeSpecificationViewModel>
{
    public ChangeSpecificationView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            // Close receives the raised object, so it becomes the result of any ShowDialog call on
            // this window.
            ViewModel!.RequestClose += (obj) => { this.Close(obj); };
        });
    }
}
