/*
 * Writes each ColorPicker change into the UcStyleTabViewModel DataContext as a packed ARGB integer
 * for the font color, and ignores changes when the DataContext is any other type.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views;

public partial class UcStyleTabView : UserControl
{
    public UcStyleTabView()
    {
        InitializeComponent();
    }

    private void ColorPicker_ColorChanged(object sender, ColorChangedEventArgs e)
    {
        if (sender is ColorPicker colorPicker)
            if (DataContext is UcStyleTabViewModel viewModel)
            {
                Color oldColor = e.OldColor;
                Color newColor = e.NewColor;
                int Argb = ColorToArgb(newColor);
                viewModel.SelectedFontColor =Argb;
            }
    }
    /// <summary>
    /// Alpha fills the top byte, so opaque colors come out negative: A=255 with R=G=B=0 gives
    /// -16777216.
    /// </summary>
    private int ColorToArgb(Color color) => (int)((color.A << 24) | (color.R << 16) | (color.G << 8) | color.B);
}
