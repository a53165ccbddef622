/*
 * Turns an integer node state into a text brush: state 1 gives gray, while any other integer or
 * non-integer value gives black; converting back throws NotSupportedException.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace GARVELIO.MelveRel.Tree.ViewModels;

public class StateToNodeColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is int state)
            return state == 1 ? Brushes.Gray : Brushes.Black;
        return Brushes.Black;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
