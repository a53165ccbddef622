/*
 * Branch-editing window that closes itself when its view model raises RequestClose, handing the
 * event's argument back as the dialog result.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using MelveRel.Collaboration.Impl.BranchViewModels;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl
{
    /// <summary>
    /// 创建分支窗口
    /// </summary>
    public partial class EditBranchesView : ReactiveWindow<EditBranchesViewModel>
    {
        public EditBranchesView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                ViewModel.RequestClose += (obj) =>
                {
                    // The argument becomes the result returned to whoever awaited ShowDialog on
                    // this window.
                    this.Close(obj);
                };
            });
        }
    }
}
