/*
 * Avalonia window whose only behavior is loading its AXAML-defined layout on construction.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace MelveRel.Collaboration.Impl;

public partial class PackagePermissionView : Window
{
    public PackagePermissionView()
    {
        InitializeComponent();
    }
}
