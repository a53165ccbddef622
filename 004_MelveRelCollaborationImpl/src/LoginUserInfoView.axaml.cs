/*
 * Window code-behind that closes itself when its view model raises RequestClose, and lets buttons
 * switch the view model's edit mode by their caption text.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using MelveRel.Collaboration.Impl.ViewModels;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class LoginUserInfoView : ReactiveWindow<LoginUserInfoViewModel>
{

    public LoginUserInfoView()
    {
        InitializeComponent();

        this.WhenActivated ( disposables =>
        {
            // The object sent with RequestClose is passed to Close, so it becomes the window's
            // result.
            this.ViewModel!.RequestClose += obj => { Close ( obj ); };
        } );
    }

    private void Button_OnClick ( object? sender, Avalonia.Interactivity.RoutedEventArgs e )
    {
        var btn = sender as Button;
        if ( btn != null )
        {
            var content = btn.Content;
            // Only this exact caption sets IsModifyPwd; any other button clears it, and either way
            // the caption becomes ModifyTitle.
            if ( content.ToString () == "修改密码" )
            {
                ViewModel.IsModifyPwd = true;
                ViewModel.ModifyTitle = content.ToString ();
            }
            else
            {
                ViewModel.IsModifyPwd = false;
                ViewModel.ModifyTitle = content.ToString ();
            }
        }
    }
}
