/*
 * Code-behind for a window that administers cooperation teams and users. It builds the item views
 * for its team trees and user lists in code, binding them through converters kept as window
 * resources, and it handles inline renaming of a tree node. A node's name shows as text until the
 * node's IsEditing flag is set. A text box then replaces it, takes focus and selects its text.
 * Enter, Escape or losing focus asks the view model to rename and clears IsEditing, and a
 * view-model flag stops the key path and the focus-loss path from both renaming.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using Sydevik.Qualera.Collaboration.Client.ViewModels;
using System.Reactive.Linq;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService.Converters;
using MelveRel.Collaboration.Impl.Converters;

namespace MelveRel.Collaboration.Impl
{
    public partial class CooperationAdminConfigView : ReactiveWindow<CooperationAdminConfigViewModel>
    {
        /// <summary>
        /// Holds the subscription from the most recent attach of an edit box; each attach replaces
        /// the stored value.
        /// </summary>
        private IDisposable _visibilitySubscription;

        public CooperationAdminConfigView()
        {
            InitializeComponent();
        }
        private async void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter and Escape both commit the rename; any other key is left to the text box.
                if (e.Key != Key.Enter && e.Key != Key.Escape) return;

                if (sender is TextBox tb && tb.DataContext is MTreeNodeEntity node)
                {
                    // Set before the await so the LostFocus raised when the box hides does not
                    // start a second rename; the finally block clears it even when the rename
                    // throws.
                    this.ViewModel.isRenameing = true;
                    var result = await this.ViewModel.RenameTreeNode();
                    node.IsEditing = false;
                    // The key is marked handled only when the rename reported success.
                    e.Handled = result;
                }
                else
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                this.ViewModel.isRenameing = false;
            }
        }
        private async void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skips the focus loss caused by the Enter/Escape path, which is already renaming.
            if (this.ViewModel.isRenameing) return;
            try
            {
                if (sender is TextBox tb && tb.DataContext is MTreeNodeEntity node)
                {
                    await this.ViewModel.RenameTreeNode();
                    node.IsEditing = false;
                    e.Handled = true;
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }
        private void TextBox_AttachedToVisualTree(object sender, VisualTreeAttachmentEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Reacts each time the box becomes visible, which happens when the node's
                // IsEditing turns true.
                _visibilitySubscription = textBox.GetObservable(Visual.IsVisibleProperty)
                    .Where(isVisible => isVisible)
                    .Subscribe(_ =>
                    {
                        // Posted so that focus and selection run after the current visibility
                        // change has been processed.
                        Dispatcher.UIThread.Post(() =>
                        {
                            textBox.Focus();
                            textBox.SelectAll();
                        });
                    });
            }
        }

        private void UserGrid_OnDoubleTapped(object? sender, TappedEventArgs e)
        {
            // Does nothing while no view model is set.
            ViewModel?.ModifyUser();
        }

        // The window is built in code (CooperationAdminConfigView.2.axaml.cs); these build the
        // converters it keeps as resources and the item views of its trees and lists.

        private static IValueConverter CreateNodeImageConverter() => new TeamNodeTypeToNodeImageConverter();

        private static IValueConverter CreateStateToNodeColorConverter() => new StateToNodeColorConverter();

        /// <summary>
        /// Returns the library's shared negation converter rather than a new instance.
        /// </summary>
        private static IValueConverter CreateBoolToNotConverter() => BoolConverters.Not;

        /// <summary>
        /// Looks up a converter already stored in Resources under this key, so the item views below
        /// need these keys registered before they are built.
        /// </summary>
        private IValueConverter Converter(string key) => (IValueConverter)Resources[key]!;

        /// <summary>
        /// 团队树节点：图标和名称；IsEditing 时名称换成文本框（回车、Esc 或失去焦点时重命名）
        /// </summary>
        private Control CreateTeamNodeView()
        {
            // The text and the box share one Grid cell, and their IsVisible bindings are opposite,
            // so exactly one of them shows for a given IsEditing value.
            var text = new TextBlock
            {
                Name = "DisplayText",
                TextTrimming = TextTrimming.CharacterEllipsis,
                [!TextBlock.TextProperty] = new Binding("Name"),
                [!TextBlock.ForegroundProperty] = new Binding("Style") { Converter = Converter("StateToNodeColorConverter") },
                [!Visual.IsVisibleProperty] = new Binding("IsEditing") { Converter = Converter("BoolToNotConverter") },
            };
            // The TwoWay binding writes typed text straight back into the node's Name.
            var box = new TextBox
            {
                Name = "EditTextBox",
                MinHeight = 19,
                Height = 19,
                BorderThickness = new Thickness(0),
                [!TextBox.TextProperty] = new Binding("Name") { Mode = BindingMode.TwoWay },
                [!Visual.IsVisibleProperty] = new Binding("IsEditing"),
            };
            // These three handlers give the box its commit on Enter, Escape or focus loss and its
            // automatic focus when shown.
            box.LostFocus += TextBox_LostFocus;
            box.KeyDown += TextBox_KeyDown;
            box.AttachedToVisualTree += TextBox_AttachedToVisualTree;
            return CreateNodeRow(new Grid { Children = { text, box } });
        }

        /// <summary>
        /// 工程管理页的团队树节点：图标和名称
        /// </summary>
        private Control CreateProjectTeamNodeView() => CreateNodeRow(new TextBlock { [!TextBlock.TextProperty] = new Binding("Name") });

        /// <summary>
        /// 选中团队人员列表项：姓名(账号)
        /// </summary>
        private Control CreateChosenUserItemView() => CreateUserItemView();

        /// <summary>
        /// 全部人员列表项：姓名(账号)
        /// </summary>
        private Control CreateAllUserItemView() => CreateUserItemView();

        private static Control CreateUserItemView()
        {
            // For Name "Li" and Account "li01", the format yields "Li(li01)".
            return new TextBlock
            {
                Margin = new Thickness(-4),
                [!TextBlock.TextProperty] = new MultiBinding
                {
                    StringFormat = "{0}({1})",
                    Bindings = { new Binding("Name"), new Binding("Account") },
                },
            };
        }

        private Control CreateNodeRow(Control name)
        {
            // KindID picks the node icon through the NodeImageConverter resource.
            var image = new Image
            {
                Width = 16,
                Height = 16,
                Margin = new Thickness(0, 0, 3, 0),
                [!Image.SourceProperty] = new Binding("KindID") { Converter = Converter("NodeImageConverter") },
            };
            RenderOptions.SetBitmapInterpolationMode(image, Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality);
            // A transparent background, unlike no background, lets pointer input hit the whole row
            // and not only the icon and text.
            return new Border
            {
                Background = Brushes.Transparent,
                Child = new StackPanel { Orientation = Orientation.Horizontal, Children = { image, name } },
            };
        }
    }
}
