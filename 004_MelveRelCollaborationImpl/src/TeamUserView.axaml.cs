/*
 * Avalonia window code-behind whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace MelveRel.Collaboration.Impl;

public partial class TeamUserView : Window
{
    public TeamUserView()
    {
        InitializeComponent();
    }
}
