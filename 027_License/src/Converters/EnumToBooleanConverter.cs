using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace License.Converters;

/// <summary>
/// Binds a group of radio buttons to one enum property: a button is checked when the value equals
/// its ConverterParameter, and checking it sets the value to that parameter.
/// </summary>
public class EnumToBooleanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value != null && value.Equals(parameter);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Unchecking a button says nothing about which value is chosen: the checked one sets it.
        return value is true ? parameter : BindingOperations.DoNothing;
    }
}
