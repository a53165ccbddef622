using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using Sydevik.Qualera.Collaboration.Client.ViewModels;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;

namespace MelveRel.Collaboration.Impl
{
    public partial class CooperationAdminConfigView : ReactiveWindow<CooperationAdminConfigViewModel>
    {
        private IDisposable _visibilitySubscription;

        public CooperationAdminConfigView()
        {
            InitializeComponent();
        }
        private async void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter and Escape commit the edit; other keys pass through to the box.
                if (e.Key != Key.Enter && e.Key != Key.Escape) return;

                if (sender is TextBox tb && tb.DataContext is MTreeNodeEntity node)
                {
                    // The flag stays set while the rename is awaited, so the LostFocus raised when
                    // IsEditing hides the box returns early and the node is not renamed twice;
                    // finally clears it even on failure.
                    this.ViewModel.isRenameing = true;
                    var result = await this.ViewModel.RenameTreeNode();
                    node.IsEditing = false;
                    // The key press is marked handled only when the rename reports success.
                    e.Handled = result;
                }
                else
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                this.ViewModel.isRenameing = false;
            }
        }
        private async void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skips the save while a key-triggered rename is in progress.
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
                throw new Exception(ex.Message);
            }
        }
        private void TextBox_AttachedToVisualTree(object sender, VisualTreeAttachmentEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Each time the box becomes visible it is focused and its text selected; the field
                // keeps only the latest subscription.
                _visibilitySubscription = textBox.GetObservable(Visual.IsVisibleProperty)
                    .Where(isVisible => isVisible)
                    .Subscribe(_ =>
                    {
                        // Posting defers the focus until after the current layout pass.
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
            ViewModel?.ModifyUser();
        }
    }
}
