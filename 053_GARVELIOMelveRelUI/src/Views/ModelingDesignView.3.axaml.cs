/*
 * Builds the tool bar's item templates in code rather than markup, turning each group object into
 * an expandable section whose header shows the group's icon and name and whose body lists the
 * group's buttons. CreateToolBarGroupTemplate creates one icon converter and passes it to
 * BuildToolBarGroup, which passes it on to BuildToolBarButton for every button row. Each row is a
 * radio button with an icon, a caption and an optional drop-down arrow. Clicks, double taps and
 * arrow clicks go to the view's Button_Click, Button_DoubleTapped and Button_Click_1 handlers.
 */
using MelveRel.AppFrame.UI.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using GARVELIO.MelveRel.DataService.Converters;

using Avalonia.Input;
namespace GARVELIO.MelveRel.UI.Views
{
    public  partial class ModelingDesignView : BaseChildView
    {
        /// <summary>
        /// Returns the template for tool bar groups; every item it renders binds to IsExpanded,
        /// Icon, Name and ToolBarButtonExts on that group.
        /// </summary>
        private IDataTemplate CreateToolBarGroupTemplate()
        {
            // One converter instance serves every group header and button icon made by this
            // template.
            IValueConverter iconConverter = new IconToImageConverter();
            // The false argument turns off recycling, so each group item gets a newly built
            // expander.
            return new FuncDataTemplate<object>((item, nameScope) => BuildToolBarGroup(nameScope, iconConverter), false);
        }

        /// <summary>
        /// The name scope may be null; the converter turns each Icon value into an image source.
        /// </summary>
        private Control BuildToolBarGroup(INameScope nameScope, IValueConverter iconConverter)
        {
            var expander = new Expander
            {
                Margin = new Thickness(0, -7, 0, -6),
                Padding = new Thickness(0, -2, 0, -5)
            };
            // Expanding or collapsing follows the group's IsExpanded value.
            expander.Bind(Expander.IsExpandedProperty, new Binding("IsExpanded"));
            expander.Classes.Add("Primary");
            expander.Classes.Add("Small");

            var headerPanel = new StackPanel
            {
                Name = "PART_Header",
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Registration is skipped when no name scope is supplied, but the panel still carries
            // the name through its Name property.
            nameScope?.Register("PART_Header", headerPanel);

            var headerIcon = new Image
            {
                Width = 16,
                Margin = new Thickness(10, 0, 2, 0)
            };
            headerIcon.Bind(Image.SourceProperty, new Binding("Icon") { Converter = iconConverter });
            headerPanel.Children.Add(headerIcon);

            var headerText = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.Bold
            };
            headerText.Bind(TextBlock.TextProperty, new Binding("Name"));
            headerPanel.Children.Add(headerText);

            // The header is wrapped in a 30-pixel bordered box; its negative margins let the
            // border reach past the header's normal bounds.
            expander.Header = new Border
            {
                Height = 30,
                Margin = new Thickness(-6, -12, -32, -12),
                BorderBrush = new ImmutableSolidColorBrush(0xFF9E9E9E),
                BorderThickness = new Thickness(1),
                Child = headerPanel
            };

            // Each group's buttons stack vertically and stretch to the full width. Each entry is
            // built by BuildToolBarButton, also without recycling.
            var buttons = new ItemsControl
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch }),
                ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildToolBarButton(iconConverter), false)
            };
            buttons.Bind(ItemsControl.ItemsSourceProperty, new Binding("ToolBarButtonExts"));
            expander.Content = buttons;

            return expander;
        }

        /// <summary>
        /// Builds one button row. Its own bindings read IsVisible, IsSelected, Btn.Icon, Btn.Name
        /// and IsVisibleDropBtn from the button entry.
        /// </summary>
        private Control BuildToolBarButton(IValueConverter iconConverter)
        {
            var radioButton = new RadioButton
            {
                Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                Margin = new Thickness(0),
                BorderThickness = new Thickness(0),
                BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFF),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Height = 24,
                MinHeight = 24
            };
            radioButton.Bind(Visual.IsVisibleProperty, new Binding("IsVisible"));
            // Enabled state does not come from the button entry. It comes from IsEnabled on the
            // data context of the nearest UserControl ancestor, so all rows follow that one value.
            radioButton.Bind(InputElement.IsEnabledProperty, new Binding("DataContext.IsEnabled")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });
            radioButton.Click += Button_Click;
            radioButton.DoubleTapped += Button_DoubleTapped;
            // The theme is looked up by resource key at run time and updates if that resource
            // changes.
            radioButton.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("PureCardRadioButton"));
            radioButton.Bind(RadioButton.IsCheckedProperty, new Binding("IsSelected"));

            // "Auto,*,Auto" gives the icon and the arrow their natural widths and leaves the
            // caption all the remaining space. The transparent background (alpha 0x00) lets the
            // whole row take pointer input.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Background = new ImmutableSolidColorBrush(0x00FFFFFF)
            };

            var icon = new Image
            {
                Margin = new Thickness(0),
                Width = 16,
                Height = 16,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(icon, 0);
            icon.Bind(Image.SourceProperty, new Binding("Btn.Icon") { Converter = iconConverter });
            grid.Children.Add(icon);

            var name = new TextBlock
            {
                Margin = new Thickness(6, 0, 0, 0),
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                FontSize = 12,
                Height = 16,
                Foreground = new ImmutableSolidColorBrush(0xFF000000)
            };
            Grid.SetColumn(name, 1);
            name.Bind(TextBlock.TextProperty, new Binding("Btn.Name"));
            grid.Children.Add(name);

            // The arrow button sits inside the radio button. Its own Click handler is separate
            // from the row's, and it only shows when IsVisibleDropBtn is true.
            var dropButton = new Button
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                Width = 20,
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Padding = new Thickness(-2),
                Content = "▼",
                Height = 24,
                MinHeight = 24,
                Margin = new Thickness(-13, -13, -6, -13),
                Foreground = new ImmutableSolidColorBrush(0xFF727577),
                FontSize = 9
            };
            Grid.SetColumn(dropButton, 2);
            dropButton.Bind(Visual.IsVisibleProperty, new Binding("IsVisibleDropBtn"));
            dropButton.Click += Button_Click_1;
            grid.Children.Add(dropButton);

            // The grid becomes the radio button's content, so the icon, caption and arrow all sit
            // inside the clickable row.
            radioButton.Content = grid;
            return radioButton;
        }
    }
}
