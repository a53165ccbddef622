using Avalonia.Controls;
using Avalonia.Markup.Xaml;

using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace MelveRel.Collaboration.Impl;

public partial class ImportTeamProjectView : Window
{
    public ImportTeamProjectView()
    {
        InitializeComponent(true);
    }
    
}
