using Avalonia.Controls;
using Avalonia.Markup.Xaml;

using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace MelveRel.Collaboration.Impl;

public class ImportTeamProjectView : Window
{
    public ImportTeamProjectView()
    {
        InitializeComponent(true);
    }
    
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
