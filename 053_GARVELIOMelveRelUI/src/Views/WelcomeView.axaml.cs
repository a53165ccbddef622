/*
 * Code-behind for the welcome view that loads its XAML controls, passes UI setup on to a
 * WelcomeViewModel data context and keeps the scroll viewer's height equal to the view's height.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using DocumentFormat.OpenXml.Drawing.Charts;


using Avalonia.Markup.Xaml;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Primitives;

namespace GARVELIO.MelveRel.UI.Views;

public partial class WelcomeView : BaseChildView
{
    public WelcomeView()
    {
        InitializeComponent();
    }

    public override void InitUI()
    {
        // With no data context, or one of another type, setup does nothing.
        if (DataContext is WelcomeViewModel viewModel)
        {
            viewModel.InitUI();
        }
    }

    private void UserControl_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Only the height is copied on each resize; the width is left as it is.
        scrollView.Height = e.NewSize.Height;
    }
}
