// Stands in for Irihi.Ursa's Ursa.Controls.NavMenu (not served here): a selectable list of menu
// entries, each showing the icon and header that HeaderBinding / IconBinding read from its item.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;

namespace Ursa.Controls;

public class NavMenu : ListBox
{
    public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty =
        AvaloniaProperty.Register<NavMenu, IDataTemplate?>(nameof(IconTemplate));

    /// <summary>The binding, relative to an item, that gives the entry's header.</summary>
    [AssignBinding]
    public IBinding? HeaderBinding { get; set; }

    /// <summary>The binding, relative to an item, that gives the entry's icon (shown through IconTemplate).</summary>
    [AssignBinding]
    public IBinding? IconBinding { get; set; }

    public IDataTemplate? IconTemplate
    {
        get => GetValue(IconTemplateProperty);
        set => SetValue(IconTemplateProperty, value);
    }

    public NavMenu()
    {
        ItemTemplate = new FuncDataTemplate<object?>((_, _) => BuildEntry(), supportsRecycling: false);
    }

    protected override Type StyleKeyOverride => typeof(ListBox);

    protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new NavMenuItem();

    protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) =>
        NeedsContainer<NavMenuItem>(item, out recycleKey);

    private Control BuildEntry()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        if (IconBinding != null)
        {
            var icon = new ContentControl { VerticalAlignment = VerticalAlignment.Center };
            icon.Bind(ContentControl.ContentProperty, IconBinding);
            icon.Bind(ContentControl.ContentTemplateProperty, this.GetObservable(IconTemplateProperty));
            panel.Children.Add(icon);
        }
        var header = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        if (HeaderBinding != null)
            header.Bind(TextBlock.TextProperty, HeaderBinding);
        else
            header.Bind(TextBlock.TextProperty, new Binding());
        panel.Children.Add(header);
        return panel;
    }
}

/// <summary>An entry of a NavMenu: a list item that styles can select by this name.</summary>
public class NavMenuItem : ListBoxItem
{
    protected override Type StyleKeyOverride => typeof(ListBoxItem);
}
