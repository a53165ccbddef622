/*
 * A dialog window for choosing a color. Each color change in the picker is copied into the view
 * model's SelectedColor. The OK and Cancel buttons close the window with the matching
 * DialogResult, so the caller waiting on the dialog can tell whether to use that color.
 * SetColorViewDefaultValue sets the picker's starting color.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using DynamicData.Binding;
using ReactiveUI;
using Ursa.Controls;

namespace GARVELIO.MelveRel.PubControl
{
    public partial class ColorSelectEditorView : ReactiveWindow<ColorSelectEditorViewModel>
    {
        public ColorSelectEditorView()
        {
            InitializeComponent();
        }
        public ColorSelectEditorView(ColorSelectEditorViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
        }
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if(button!=null)
            {
                // The value passed to Close becomes the result of the awaited ShowDialog call.
                Close(DialogResult.OK);
            }
        }
        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                Close(DialogResult.Cancel);
            }
        }

        private void ColorViewControl_OnColorChanged(object sender, ColorChangedEventArgs e)
        {
            // After the parameterless constructor ViewModel can be null, and then color changes
            // are not recorded.
            if (ViewModel != null)
            {
                Color newColor = e.NewColor;
                int index = ColorViewControl.SelectedIndex;
                ViewModel.SelectedColor = newColor;
            }
        }
        public void SetColorViewDefaultValue(Color defaultColor)
        {
            ColorViewControl.Color = defaultColor;
        }
    }
}
