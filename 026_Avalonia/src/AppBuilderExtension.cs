/*
 * Registers an AppBuilder extension that makes one embedded font the default family and the only
 * fallback font.
 */
#nullable enable
using Avalonia.Media;

namespace Avalonia
{
    public static class AppBuilderExtension
    {
        public static AppBuilder WithFont_SourceHanSansCN(this AppBuilder appBuilder)
        {
            var fontUri = "avares://Quick.AvaloniaFonts.SourceHanSansCN/Assets/Fonts#Noto Sans CJK SC";
            // The same URI string serves as both the default family name and the fallback, so text
            // uses this one font either way.
            return appBuilder.With(new FontManagerOptions()
            {
                DefaultFamilyName = fontUri,
                FontFallbacks = new FontFallback[]
                    { new() { FontFamily = new FontFamily(fontUri) } }
            });
        }
    }
}
