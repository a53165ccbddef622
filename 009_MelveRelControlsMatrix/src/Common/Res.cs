using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Globalization;

namespace MelveRel.Controls.Matrix.Common
{
    /// <summary>
    /// 控件资源：树的展开/折叠图标与文本测量
    /// </summary>
    public static class Res
    {
        private static IImage? m_expand;
        private static IImage? m_shrink;

        /// <summary>
        /// 展开状态的节点图标
        /// </summary>
        public static IImage Expand
        {
            get
            {
                if (m_expand == null)
                    m_expand = LoadImage("Assets/Expand.png");
                return m_expand;
            }
        }

        /// <summary>
        /// 折叠状态的节点图标
        /// </summary>
        public static IImage Shrink
        {
            get
            {
                if (m_shrink == null)
                    m_shrink = LoadImage("Assets/Shrink.png");
                return m_shrink;
            }
        }

        private static IImage LoadImage(string relativePath)
        {
            using var stream = AssetLoader.Open(new Uri($"avares://MelveRel.Controls.Matrix/{relativePath}"));
            return new Bitmap(stream);
        }

        /// <summary>
        /// 测量单行文本所占大小；maxWidth 为有限值时按该宽度换行
        /// </summary>
        public static Size MeasureString(string text, string fontName, double fontSize, double maxWidth, FontStyle fontStyle)
        {
            var ft = new FormattedText(text ?? string.Empty,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontName, fontStyle),
                fontSize,
                Brushes.Black);
            if (!double.IsInfinity(maxWidth) && maxWidth > 0)
                ft.MaxTextWidth = maxWidth;
            return new Size(ft.Width, ft.Height);
        }
    }
}
