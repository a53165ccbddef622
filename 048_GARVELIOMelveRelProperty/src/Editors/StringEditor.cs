/*
 * Edits a plain text property value in a grid cell through a single TextBox. InstantiatedEditor
 * builds that TextBox once and reuses it. FillEditorContent loads the value into it and places the
 * caret. Losing focus writes the text back to Value. GetDisplayValue picks what the cell shows:
 * for SpecPurpose 2 it asks the data-property service for the resolved value. For a GUID that
 * names an item in the current work it shows that item's "value" property. Otherwise it shows the
 * value's string.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;

using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl;
using ReactiveUI;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class StringEditor : GridEditor
    {
        private TextBox txtBox;

        public override void InstantiatedEditor ()
        {
            // The null check keeps one TextBox and one LostFocus subscription across repeated
            // instantiation, so the handler is never attached twice.
            if(txtBox == null)
            {
                txtBox = new TextBox();
                txtBox.LostFocus += TxtBox_LostFocus;
            }
            editCtl = txtBox;
        }

        private void TxtBox_LostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            // Value is written only when the text differs, so leaving an unchanged box sets
            // nothing and raises no change.
            if (txtBox.Text != Value)
            {
                // The text is copied now so the posted write uses the text as it was when focus
                // left, even if FillEditorContent refills this reused box before the post runs.
                string text = txtBox.Text;
                // While the grid commits the edit (Enter, another row) the focus is in the grid, and
                // the row triggers may rebuild its rows: the write is posted to run after the commit,
                // and the cell the commit has drawn is told to show it. Leaving the grid (a click on
                // the tree) writes at once, before the new selection shows another element.
                if ((TopLevel.GetTopLevel(txtBox)?.FocusManager?.GetFocusedElement() as Visual)?.FindAncestorOfType<DataGrid>(true) != null)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        Value = text;
                        this.RaisePropertyChanged(nameof(DisplayValue));
                    });
                }
                else
                {
                    Value = text;
                }
            }
        }

        private void TxtBox_TextChanged (object sender, TextChangedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            if (txtBox.Text != Value)
            {
                Value = txtBox.Text;
            }
        }

        public override List<DisplayModel> GetDisplayValue (object val)
        {
            // SpecPurpose 2 takes precedence over the stored value; if the data-property service
            // cannot be obtained, the method falls through to the normal paths below.
            if (this.SchemaProperty.Control.SpecPurpose == 2)
            {
                // 预留可变值
                IDataPropertyAccess property;
                bool suc =DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out property);
                if (suc)
                {
                    string value =  property.GetRealValueOfProperty(this.MainData, this.SchemaProperty);
                    return new List<DisplayModel>() { new DisplayModel() { Text = value } };
                }
            }
            // A value that is a GUID naming an item in the current work is shown as that item's
            // "value" property; if the item has no such property, the raw string is shown instead.
            if (val != null  && val.ToString().IsGuid() 
                && SingleApp.Instance().CurrentWork.TryGetDataItem(val.ToString(), out DataItem dataItem)
                )
            {
                if(dataItem.TryGetDataProperty("value", out DataProperty dataProperty))
                {
                    return new List<DisplayModel>() { new DisplayModel() { Text = dataProperty.Value } };
                }
            }
            // A null value still yields one model, with null Text, rather than an empty list.
            return new List<DisplayModel>() { new DisplayModel() { Text = val?.ToString() } };
        }

        public override void FillEditorContent (object val)
        {
            txtBox.Text = val?.ToString();

            // Focus is taken only when the box can receive it, and is posted so it runs after this
            // fill returns. Start and end are both set to the text length, so for "abc" the caret
            // sits at 3 with nothing selected; null text puts it at 0.
            if (txtBox.IsVisible && txtBox.IsEnabled)
            {
                Dispatcher.UIThread.Post(
                    () =>
                    {
                        txtBox.Focus();
                        txtBox.SelectionStart = txtBox.Text?.Length ?? 0;
                        txtBox.SelectionEnd = txtBox.SelectionStart;
                    }, DispatcherPriority.Render);
            }
        }
    }
}
