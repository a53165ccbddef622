/*
 * Avalonia window that closes itself when its view model raises RequestClose, once the window is
 * activated.
 */
using Avalonia.Controls;
using MelveRel.Collaboration.Impl.ViewModels;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class CooperationConfigView : ReactiveWindow<CooperationConfigViewModel>
{
  public CooperationConfigView()
  {
    InitializeComponent();
    this.WhenActivated(disposables =>
            {
              ViewModel.RequestClose += (obj) =>
              {
                // Close hands obj back as the result awaited by ShowDialog.
                Close(obj);
              };
            });
  }
}
