/*
 * Turns a toolbar icon value into an image: a Bitmap passes through unchanged, a non-empty string
 * is fetched by URL through ProductImageService, and anything else gives null. Converting back
 * throws.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;

namespace GARVELIO.MelveRel.DataService.Converters;

/// <summary>
/// 工具栏分组/按钮的图标：图片对象原样返回，图标地址经 ProductImageService 取图。
/// </summary>
public class IconToImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        Bitmap bitmap => bitmap,
        string url when !string.IsNullOrEmpty(url) => ProductImageService.Instance().GetImageByUrl(url),
        _ => null,
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
