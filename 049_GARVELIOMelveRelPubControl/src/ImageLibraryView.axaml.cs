/*
 * A ReactiveWindow bound to an ImageLibraryViewModel whose two button handlers close it, handing
 * an Ursa DialogResult of OK or Cancel back to the caller.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Ursa.Controls;

namespace GARVELIO.MelveRel.PubControl;

/// <summary>
/// 图片素材库查看
/// </summary>
public partial class ImageLibraryView : ReactiveWindow<ImageLibraryViewModel>
{
    #region 构造函数
    /// <summary>
    /// Leaves ViewModel unset, so the caller must assign it.
    /// </summary>
    public ImageLibraryView()
    {
        InitializeComponent();
    }

    public ImageLibraryView(ImageLibraryViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
    }
    #endregion

    private void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        // The value passed to Close becomes the result of the awaiting ShowDialog call.
        this.Close(DialogResult.OK);
    }

    private void Button_Click_Canel(object? sender, RoutedEventArgs e)
    {
        this.Close(DialogResult.Cancel);
    }
}
