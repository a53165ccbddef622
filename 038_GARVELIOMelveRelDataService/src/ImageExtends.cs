/*
 * Converts image bytes into an Avalonia bitmap. Null, empty or undecodable data gives null instead
 * of an exception.
 */
using Avalonia.Media.Imaging;
using System.IO;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 图片字节扩展：资源服务返回的图片字节转为位图
    /// </summary>
    public static class ImageExtends
    {
        /// <summary>
        /// 字节转位图；空字节或无法解码时为 null
        /// </summary>
        public static Bitmap ToImage(this byte[] bytes)
        {
            // Null and zero-length input return null before any stream is created.
            if (bytes == null || bytes.Length == 0) return null;
            try
            {
                using var ms = new MemoryStream(bytes);
                return new Bitmap(ms);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
