using Avalonia.Data.Converters;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using System;
using System.Globalization;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// A node Style with the Gray flag (or an int state of 1) greys the text; anything else is black.
    /// </summary>
    public class StateToNodeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TreeNodeStyle style)
                return style.HasFlag(TreeNodeStyle.Gray) ? Brushes.Gray : Brushes.Black;
            if (value is int state)
                return state == 1 ? Brushes.Gray : Brushes.Black;
            return Brushes.Black;
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
