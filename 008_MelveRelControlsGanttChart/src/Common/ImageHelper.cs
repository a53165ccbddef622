/*
 * Loads Avalonia asset bitmaps, either from a full URI or from a path relative to the avares
 * resources of the MelveRel.Controls.GanttChart assembly. Any failure, such as a malformed URI or
 * a missing asset, is written to the console and turned into a null result that callers must
 * handle.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;

namespace MelveRel.Controls.GanttChart.Common
{
    public class ImageHelper
    {
        public static Bitmap LoadBitmapFromResource(string resourcePath)
        {
            try
            {
                var uri = new Uri(resourcePath);
                var stream = AssetLoader.Open(uri);
                return new Bitmap(stream);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"加载资源失败: {ex.Message}");
                return null;
            }
        }
        public static Bitmap LoadAppResource(string relativePath)
        {
            try
            {
                // 获取当前应用程序集名称
                var assemblyName = "MelveRel.Controls.GanttChart";
                var uri = new Uri($"avares://{assemblyName}/{relativePath}");
                var stream = AssetLoader.Open(uri);
                return new Bitmap(stream);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"加载资源失败: {ex.Message}");
                return null;
            }
        }
    }
}
