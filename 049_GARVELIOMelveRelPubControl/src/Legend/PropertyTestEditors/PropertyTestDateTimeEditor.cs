/*
 * Property test editor wrapping one reused CalendarDatePicker. Picking a date stores it as
 * yyyy-MM-dd text in Value, and FillEditorContent shows a stored value with isInit raised, so
 * showing it does not write back.
 */
using Avalonia.Controls;
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    /// <summary>
    /// 日期属性编辑器：用日期选择框选日期，值存为 "yyyy-MM-dd" 文本
    /// </summary>
    public class PropertyTestDateTimeEditor : PropertyTestEditor
    {
        CalendarDatePicker datePicker;
        bool isInit = false;

        public override void InstantiatedEditor()
        {
            if (datePicker == null)
            {
                datePicker = new CalendarDatePicker { SelectedDateFormat = CalendarDatePickerFormat.Custom, CustomDateFormatString = "yyyy-MM-dd" };
                datePicker.SelectedDateChanged += (sender, e) =>
                {
                    if (isInit) return;
                    // Clearing the date stores an empty string rather than null.
                    Value = datePicker.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                };
            }
            editCtl = datePicker;
        }

        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            return new List<AdornmentDisplayModel>() { new AdornmentDisplayModel() { Text = val?.ToString() } };
        }

        public override void FillEditorContent(object val)
        {
            isInit = true;
            // Any text DateTime.TryParse accepts is shown, not only yyyy-MM-dd; unparsable or null
            // text clears the picker.
            datePicker.SelectedDate = DateTime.TryParse(val?.ToString(), out var date) ? date : null;
            isInit = false;
        }
    }
}
