/*
 * Picks a node icon for a team tree from the text of the bound value. DataBase gets the database
 * icon; Space, Team and AllTeam share one icon; Project and CacheProject share another.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace MelveRel.Collaboration.Impl.Converters
{
    public class TeamNodeTypeToNodeImageConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case "DataBase":
                    return new Bitmap("Images/Assets/数据库.png");
                case "Space":
                case "Team":
                case "AllTeam":
                    return new Bitmap("Images/Assets/空间.png");
                case "Project":
                case "CacheProject":
                    return new Bitmap("Images/Assets/型号.png");
                // Null or any other text yields a transparent brush rather than a bitmap, and the
                // matching is exact and case-sensitive.
                default:
                    return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
