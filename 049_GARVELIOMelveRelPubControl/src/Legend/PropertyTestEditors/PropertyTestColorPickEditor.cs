/*
 * Property test editor backed by a ColorPicker that is created once and reused. User colour
 * changes write the colour's text into Value. FillEditorContent loads a stored value into the
 * picker with isInit raised, so loading it is not written back.
 */
using Avalonia.Controls;
using Avalonia.Media;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    /// <summary>
    /// 颜色属性编辑器：颜色选择框选色，值存为颜色文本（如 "#FFFF0000"）
    /// </summary>
    public class PropertyTestColorPickEditor : PropertyTestEditor
    {
        ColorPicker colorPicker;
        bool isInit = false;

        public override void InstantiatedEditor()
        {
            if (colorPicker == null)
            {
                colorPicker = new ColorPicker();
                colorPicker.ColorChanged += (sender, e) =>
                {
                    if (isInit) return;
                    Value = e.NewColor.ToString();
                };
            }
            editCtl = colorPicker;
        }

        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            return new List<AdornmentDisplayModel>() { new AdornmentDisplayModel() { Text = val?.ToString() } };
        }

        public override void FillEditorContent(object val)
        {
            isInit = true;
            // Text that does not parse as a colour leaves the picker on its previous colour.
            if (Color.TryParse(val?.ToString(), out var color))
            {
                colorPicker.Color = color;
            }
            isInit = false;
        }
    }
}
