/*
 * Converts an icon string to an image. Text that starts with "<" is parsed as SVG. Otherwise the
 * string is Base64-decoded, and the bytes are read as SVG if they decode to text starting with "<"
 * after any leading byte-order mark, spaces or line breaks; if not, they are read as a bitmap. Any
 * failure, including invalid Base64, gives null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Svg.Skia;

namespace GARVELIO.MelveRel.DataService.Converters;

/// <summary>
/// 定制项的图标串(SVG 文本，或其 Base64 编码；Base64 也可是位图)转为图片；空串或无法解析时为 null。
/// </summary>
public class SvgToImage64Conveter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string icon || string.IsNullOrWhiteSpace(icon)) return null;
        try
        {
            icon = icon.Trim();
            if (icon.StartsWith('<')) return FromSvg(icon);
            var bytes = System.Convert.FromBase64String(icon);
            var text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF', ' ', '\r', '\n');
            return text.StartsWith('<') ? FromSvg(text) : new Bitmap(new MemoryStream(bytes));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static SvgImage FromSvg(string svg) => new SvgImage { Source = SvgSource.LoadFromSvg(svg) };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
