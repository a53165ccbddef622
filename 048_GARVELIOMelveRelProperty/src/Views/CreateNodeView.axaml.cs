/*
 * A dialog for writing a rich-text note and saving it through the collaboration service. The
 * constructor that takes a view model initializes its data and fills the font list; once the
 * window loads, the editor's selection event keeps the font size, family and italic controls in
 * step with the current selection. The toolbar handlers apply font family, size, colour, bold and
 * italic to the editor's current selection. Confirming saves the editor content as HTML, builds a
 * note tied to the current project and focused tree node, and closes with OK only when the service
 * returns a model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using AvRichTextBox;
using MelveRel.Collaboration.Model;
using ReactiveUI;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.ViewModels;
namespace GARVELIO.MelveRel.Property.Views
{
    public partial class CreateNodeView : ReactiveWindow<CreateNodeViewModel>
    {
        #region 成员变量

        /// <summary>
        /// Builds a new list of system font names on every read, so each call enumerates the
        /// platform font manager again.
        /// </summary>
        public static List<string> GetAllFonts
        {
            get
            {
                List<string> fonts = new List<string>();

                foreach (FontFamily font in FontManager.Current.SystemFonts)
                {
                    fonts.Add(font.Name);
                }

                return fonts;
            }
        }
        /// <summary>
        /// Starts true and is cleared in MainWindow_Loaded.
        /// </summary>
        private bool progChange = true;

        #endregion

        #region 构造函数，析构函数

        public CreateNodeView()
        {
            this.InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent and the Loaded
        /// subscription run before the view model's data is initialized and the font list is bound.
        /// </summary>
        public CreateNodeView(CreateNodeViewModel vm):this()
        {
            this.ViewModel = vm;
            vm.InitData();

            FontFamilyComboBox.ItemsSource = GetAllFonts;
        }

        #endregion

        #region 成员事件

        /// <summary>
        /// The size handler is detached while SelectedItem is set, so this display update does not
        /// raise FontSize_SelectionChanged and apply the size back to the selection.
        /// </summary>
        private void FlowDocument_Selection_Changed(TextRange selection)
        {
            // Show selection font size in font size combo box.
            FontSizeComboBox.SelectionChanged -= FontSize_SelectionChanged;
            // When GetFormatting returns null, 14 is shown; other sizes are rounded, so 13.6
            // displays as 14.
            FontSizeComboBox.SelectedItem = Math.Round((double)(selection.GetFormatting(TemplatedControl.FontSizeProperty) ?? 14d));
            FontSizeComboBox.SelectionChanged += FontSize_SelectionChanged;

            // Show selection font family in font combo box.
            object _gf_result = selection.GetFormatting(TemplatedControl.FontFamilyProperty);
            // On a null result the family combo keeps whatever it showed before.
            if (_gf_result != null)
            {
                FontFamily ff = (FontFamily)_gf_result;
                FontFamilyComboBox.SelectedItem = ff.ToString();
            }
            // Show selection italic formatting.
            _gf_result = selection.GetFormatting(TemplatedControl.FontStyleProperty);
            // A null style leaves the italic checkbox unchanged, while any non-italic style clears
            // it.
            if (_gf_result != null)
            {
                if ((FontStyle)_gf_result == FontStyle.Italic)
                {
                    FontItalics.IsChecked = true;
                }
                else
                {
                    FontItalics.IsChecked = false;
                }
            }
            _gf_result = selection.GetFormatting(TemplatedControl.FontWeightProperty);

            if (selection.GetStartPar() != null)
            {
                if (progChange == false)
                {
                    progChange = true;
                    progChange = false;
                }
            }
        }

      

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainRTB.FlowDocument.Selection_Changed += FlowDocument_Selection_Changed;

            progChange = false;
        }

        /// <summary>
        /// The font is applied only when the dropdown closes, using the selected item's string as
        /// the family name.
        /// </summary>
        private void FontsComboBox_DropDownClosed(object? sender, EventArgs e)
        {
            ComboBox? comboBox = sender as ComboBox;
            if (comboBox != null && comboBox.SelectedItem != null)
            {
                string? fontFamily = comboBox.SelectedItem.ToString();
                if (fontFamily != null)
                {
                    MainRTB.FlowDocument.Selection.ApplyFormatting(TemplatedControl.FontFamilyProperty, new FontFamily(fontFamily));
                }
            }
        }
        /// <summary>
        /// The selected item's text is parsed as a double, and entries that do not parse are
        /// ignored.
        /// </summary>
        private void FontSize_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (FontSizeComboBox.SelectedItem == null)
            {
                return;
            }
            if (MainRTB.FlowDocument.Selection.Length < 0)
            {
                return;
            }
            else if (double.TryParse(FontSizeComboBox.SelectedItem.ToString(), out double size))
            {
                MainRTB.FlowDocument.Selection.ApplyFormatting(TemplatedControl.FontSizeProperty, size);
            }
        }
        private void FontCP_ColorChanged(object? sender, ColorChangedEventArgs e)
        {
            // A new brush is created from the picker colour on every change.
            SolidColorBrush foreground = new SolidColorBrush(e.NewColor);
            MainRTB.FlowDocument.Selection.ApplyFormatting(TemplatedControl.ForegroundProperty, foreground);
        }
        /// <summary>
        /// An unchecked or indeterminate (null) state both fall to Regular.
        /// </summary>
        private void FontBold_Click(object sender, RoutedEventArgs e)
        {
            if (FontBold.IsChecked == true)
            {
                MainRTB.FlowDocument.Selection.ApplyFormatting(TemplatedControl.FontWeightProperty, FontWeight.Bold);
            }
            else
            {
                MainRTB.FlowDocument.Selection.ApplyFormatting(TemplatedControl.FontWeightProperty, FontWeight.Regular);
            }
        }

        /// <summary>
        /// The editor content is saved as HTML and sent as a new note, with a fresh GUID and the
        /// current local time.
        /// </summary>
        private async void Sure_Click(object sender, RoutedEventArgs e)
        {
            string _content = this.MainRTB.SaveHtml();//获取富文本富文本

            // With no focused tree node, DataId is set to an empty string.
            string? id = ProductTreeServiceProxyer.Instance().GetCurrentTreeFocusNode()?.Id;
            var note = new CooperationNoteModel()
            {
                Id = Guid.NewGuid().ToString(),
                ProjectId = DataStorageService.Instance().ProjectInstance.ProjectService.Key,
                DataId = id == null ? "" : id,
                Content = _content,
                CreateTime = DateTime.Now
            };

            var model = await CooperatingServiceProxyer.Instance().CreateNote(note);

            // A null result leaves the dialog open and the view model untouched.
            if (model is null)
            {
                return;
            }

            // NoteModel is set before closing, so the caller can read the created note after an OK
            // result.
            this.ViewModel.NoteModel = model;
            this.Close(DialogResult.OK);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes with no result and leaves NoteModel unchanged.
            this.Close();
        }

        private void FontItalics_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit true applies Italic; a null state falls to Normal, as with bold.
            if (FontItalics.IsChecked == true)
            {
                MainRTB.FlowDocument.Selection.ApplyFormatting(TemplatedControl.FontStyleProperty, FontStyle.Italic);
            }
            else
            {
                MainRTB.FlowDocument.Selection.ApplyFormatting(TemplatedControl.FontStyleProperty, FontStyle.Normal);
            }
        }

        private void FontUnderline_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
