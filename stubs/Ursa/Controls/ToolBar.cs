// Stands in for Irihi.Ursa's Ursa.Controls.ToolBar and ToolBarSeparator (not served here): a row
// of tool items, and a thin vertical line between groups of them.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Ursa.Controls;

/// <summary>An items control that lays its items out in one horizontal row.</summary>
public class ToolBar : ItemsControl
{
    private static readonly FuncTemplate<Panel?> DefaultPanel =
        new(() => new StackPanel { Orientation = Orientation.Horizontal });

    static ToolBar()
    {
        ItemsPanelProperty.OverrideDefaultValue<ToolBar>(DefaultPanel);
    }

    protected override Type StyleKeyOverride => typeof(ItemsControl);
}

/// <summary>A vertical line separating groups of items in a ToolBar.</summary>
public class ToolBarSeparator : Control
{
    private static readonly IPen LinePen = new ImmutablePen(new ImmutableSolidColorBrush(Color.FromRgb(0xC6, 0xCA, 0xCD)), 1);

    public ToolBarSeparator()
    {
        VerticalAlignment = VerticalAlignment.Stretch;
        Margin = new Thickness(4, 4);
    }

    protected override Size MeasureOverride(Size availableSize) => new(1, 16);

    public override void Render(DrawingContext context)
    {
        var x = Math.Floor(Bounds.Width / 2) + 0.5;
        context.DrawLine(LinePen, new Point(x, 0), new Point(x, Bounds.Height));
    }
}
