/*
 * Each radio button carries its level as the converter parameter. Convert checks the button when
 * Convert.ToInt32 of the bound value equals the parsed parameter; for example, value 2 with
 * parameter "2" is checked, and null is never checked.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// 属性可见级别（1 标准、2 专家、4 全部）与单选按钮：级别等于按钮参数时选中；
    /// 选中一个按钮时级别取该按钮的参数，取消选中不回写。
    /// </summary>
    public class IntToBoolStandExpertConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value != null && int.TryParse(parameter?.ToString(), out int level) && System.Convert.ToInt32(value) == level;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is true && int.TryParse(parameter?.ToString(), out int level))
            {
                return level;
            }
            // Unchecking, or a parameter that does not parse, leaves the source level untouched.
            return BindingOperations.DoNothing;
        }
    }
}
