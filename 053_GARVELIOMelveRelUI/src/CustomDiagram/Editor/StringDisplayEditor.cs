/*
 * A text editor whose display form resolves references. A value that is a GUID naming a data item
 * with a "value" property is displayed as that property's value. Any other value is displayed as
 * its own string. The text box writes its text back to Value when it loses focus.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class StringDisplayEditor : PropertyEditor
    {
        private TextBox txtBox;
        public override void InstantiatedEditor()
        {
            // The box is created once, so repeated calls do not attach a second LostFocus handler.
            if (txtBox == null)
            {
                txtBox = new TextBox();
                txtBox.LostFocus += TxtBox_LostFocus;
            }
            editCtl = txtBox;
        }
        private void TxtBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var box = sender as TextBox;
            if (box.Text != Value)
            {
                Value = box.Text;
            }
        }
        private void TxtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;
            Value = box.Text;
        }
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            DataItem work;
            // The chain stops at the first failing check: non-null, GUID form, found in the
            // current work, and carrying a "value" property.
            if (val != null && val.ToString().IsGuid() && SingleApp.Instance().CurrentWork.TryGetDataItem(val.ToString(), out work) && work.TryGetDataProperty("value", out DataProperty dProperty))
            {
                return new List<DisplayModel>()
                {
                    new DisplayModel{Text=dProperty.Value}
                };
            }
            else
            {
                // For example, "abc" is displayed as "abc", and a null value gives Text null.
                return new List<DisplayModel>()
                {
                    new DisplayModel{Text=val?.ToString()}
                };
            }
        }
        public override void FillEditorContent(object val)
        {
            txtBox.Text = val?.ToString();
        }
    }
}
