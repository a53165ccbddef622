/*
 * Code-behind only loads the XAML markup, so layout and bindings live entirely there.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MelveRel.Sim.UserControls.Views;

/// <summary>
/// 仿真面板：表格的列由视图模型的 Source 给出
/// </summary>
public class UcBreakpointView : UserControl
{
    public UcBreakpointView()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
