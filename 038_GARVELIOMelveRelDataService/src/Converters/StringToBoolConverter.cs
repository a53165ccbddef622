/*
 * Binds a radio-button group to one string: a button is checked when the value's text equals its
 * parameter.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// 单选按钮组绑定到一个字符串：值等于参数时选中；选中时把参数写回，取消选中不写回
    /// </summary>
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking returns DoNothing, so the source keeps the parameter written by the newly
            // checked button.
            return value is true ? parameter?.ToString() : BindingOperations.DoNothing;
        }
    }
}
