using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.Modelib.Views;

/// <summary>
/// 模型库页：分组树、所选分组的模型列表和搜索框（DataContext 为 ModelibViewModel）
/// </summary>
public partial class ModelibView : UserControl
{
    public ModelibView()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
