/*
 * Code-behind for the main window: loads its markup, then opens it centred on screen.
 */
using License.ViewModels;
using Avalonia.Controls;

namespace License.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }
}
