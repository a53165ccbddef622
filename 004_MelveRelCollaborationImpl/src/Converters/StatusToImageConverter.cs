/*
 * Maps a bool to a blue icon for true or a gray one for false for a binding, and the converter
 * parameter chooses which action's icon is used.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.Globalization;

namespace MelveRel.Collaboration.Impl.Converters
{
    public class StatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool status = (bool)value;
                // A missing or non-string parameter falls back to the view icons, and ToLower
                // makes the match case-insensitive, so "Delete" with true yields the blue delete
                // icon.
                string action = parameter as string ?? "view"; // 默认为 'view'

                Bitmap bitmap = action.ToLower() switch
                {
                    "edit" => status ? new Bitmap("Images/Assets/编辑蓝.png") : new Bitmap("Images/Assets/编辑灰.png"),
                    "delete" => status ? new Bitmap("Images/Assets/删除蓝.png") : new Bitmap("Images/Assets/删除灰.png"),
                    "config" => status ? new Bitmap("Images/Assets/设置蓝.png") : new Bitmap("Images/Assets/设置灰.png"),
                    _ => status ? new Bitmap("Images/Assets/查看蓝.png") : new Bitmap("Images/Assets/查看灰.png"),
                };

                return bitmap;
            }
            // Any value that is not a bool, including null, gives null, so the bound image stays
            // empty. A new Bitmap is created on every call.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
