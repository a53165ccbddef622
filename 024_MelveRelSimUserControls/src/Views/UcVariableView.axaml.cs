/*
 * Code-behind does nothing beyond loading the XAML that defines the view.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MelveRel.Sim.UserControls.Views;

/// <summary>
/// 仿真面板：表格的列由视图模型的 Source 给出
/// </summary>
public class UcVariableView : UserControl
{
    public UcVariableView()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
