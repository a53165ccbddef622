/*
 * Avalonia window that, once activated, closes itself when its view model raises RequestClose.
 */
using MelveRel.Collaboration.Impl.ViewModels;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class ProjectSubmitRecordView : ReactiveWindow<ProjectSubmitRecordViewModel>
{
    public ProjectSubmitRecordView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += obj =>
            {
                // Passes the raised object on as the window's dialog result.
                Close(obj);
            };
        });
    }
}
