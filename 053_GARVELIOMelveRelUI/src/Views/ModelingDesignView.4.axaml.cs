/*
 * Builds, in code, an items-panel template that stacks entries vertically on white, and an item
 * template that renders each bound object as a small borderless icon button whose tooltip, command
 * and image come from the item's Title, ClickCommand and Icon properties.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Views;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using DocumentFormat.OpenXml;


namespace GARVELIO.MelveRel.UI.Views;

public partial class ModelingDesignView: BaseChildView
{
    private static ITemplate<Panel?> CreateToolItemsPanel()
    {
        // FuncTemplate runs its factory each time the template is applied, so every host control
        // gets its own StackPanel.
        return new FuncTemplate<Panel?>(() => new StackPanel
        {
            Background = new ImmutableSolidColorBrush(Colors.White),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Spacing = 2d
        });
    }

    /// <summary>
    /// Unlike the panel factory, this is an instance method because each button attaches this
    /// view's pointer handlers.
    /// </summary>
    private IDataTemplate CreateToolItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var button = new Button();
            button.AddHandler(InputElement.PointerEnteredEvent, Btn_OnPointerEntered, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            button.AddHandler(InputElement.PointerExitedEvent, Btn_OnPointerExited, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            button.Bind(ToolTip.TipProperty, new Binding("Title"));
            button.Classes.Add("Primary");
            button.Classes.Add("Small");
            button.BorderThickness = new Thickness(0d, 0d, 0d, 0d);
            button.Background = new ImmutableSolidColorBrush(Colors.White);
            button.Bind(Button.CommandProperty, new Binding("ClickCommand"));
            // An empty Binding targets the DataContext itself, so the command receives the whole
            // item.
            button.Bind(Button.CommandParameterProperty, new Binding());

            var image = new Image
            {
                Height = 16d,
                Width = 16d
            };
            // The image stays 16 by 16 whatever size the Icon source is.
            image.Bind(Image.SourceProperty, new Binding("Icon"));
            button.Content = image;

            return button;
        });
    }
}
