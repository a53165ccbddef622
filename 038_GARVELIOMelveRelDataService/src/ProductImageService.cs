/*
 * Looks up icons and pictures for the model UI. A schema's icon comes first from the tree image
 * cache and then from the schema's own icon resource. A local file is read from disk and a local
 * SVG is rasterised. Any other value is treated as a resource key that falls back from SVG to PNG.
 * The class also copies image files into the image resource directory and overlays a mark on a
 * base bitmap. It renders diagrams, tables and matrices to "{Id}.png" in the local config path.
 * Every lookup goes through the current work or the image service held by SingleApp.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.IO;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 产品图片服务：按模型类型、资源名、元类取图标，SVG 转位图，图表/表格矩阵出图
    /// </summary>
    public class ProductImageService
    {
        /// <summary>
        /// Shared instance, created on the first call to Instance().
        /// </summary>
        private static ProductImageService _instance;

        public static ProductImageService Instance()
        {
            return _instance ??= new ProductImageService();
        }

        /// <summary>
        /// Read again on every access, so it reflects the resource manager SingleApp holds at that
        /// moment; it is null when there is no resource manager, and callers then return null or an
        /// empty string.
        /// </summary>
        private static IImageFileResourceService ImageService => SingleApp.Instance().ResourceManager?.ImageService;

        /// <summary>
        /// 按模型类型取图标：先取树图标缓存（含元类定制项回退），再按类型的 SVG 图标按尺寸生成
        /// </summary>
        public Bitmap GetImageBySchemaId(string schemaId, int size = 0)
        {
            if (string.IsNullOrEmpty(schemaId)) return null;
            // The cache is consulted only once the tree image list exists; a hit wins over the
            // schema icon and ignores size.
            if (ImageProvider.Instance().TreeImageList != null)
            {
                var image = ImageProvider.Instance().GetImageBySchemaId(schemaId);
                if (image != null) return image;
            }
            if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(schemaId, out SchemaDataItem schema) && !string.IsNullOrEmpty(schema.Icon))
            {
                // With size > 0 the SVG file behind the icon name is rasterised at size by size
                // (32 gives 32x32). If that fails, or size is 0, the icon name goes through
                // GetImageByUrl, which rasterises a local SVG file at 16 by 16.
                if (size > 0 && TrySvgConvertToBitMap(GetSvgPathBy(schema.Icon), size, out var svg)) return svg;
                return GetImageByUrl(schema.Icon);
            }
            return null;
        }

        /// <summary>
        /// 按图片地址取位图：本地文件直接读取（SVG 转位图），否则按资源名从图片资源取
        /// </summary>
        public Bitmap GetImageByUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            // A url naming an existing file is read from disk; anything else is treated as an
            // image resource key.
            if (File.Exists(url))
            {
                if (string.Equals(Path.GetExtension(url), ".svg", StringComparison.OrdinalIgnoreCase))
                {
                    // A failed conversion yields null here rather than falling through to the
                    // bitmap decoder.
                    return TrySvgConvertToBitMap(url, 16, out var svg) ? svg : null;
                }
                return new Bitmap(url);
            }
            var service = ImageService;
            if (service == null) return null;
            var image = service[url].ToImage();
            // SVG 资源名回退到同名 PNG
            if (image == null && url.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                // For example, a missing "block.svg" resource retries "block.png".
                image = service[Path.ChangeExtension(url, ".png")].ToImage();
            }
            return image;
        }

        /// <summary>
        /// 图标资源名对应的 SVG 文件路径
        /// </summary>
        public string GetSvgPathBy(string key)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;
            // Returns an empty string, not null, so the result can go straight to
            // TrySvgConvertToBitMap, which rejects it.
            return ImageService?.GetSvgPathBy(key) ?? string.Empty;
        }

        /// <summary>
        /// 取元类（或带元类的数据）的图标及其资源名
        /// </summary>
        public bool GetImageByMetaClass(string metaClassId, out Bitmap bitmap, out string url)
        {
            bitmap = null;
            url = string.Empty;
            if (string.IsNullOrEmpty(metaClassId)) return false;
            var work = SingleApp.Instance().CurrentWork;
            // metaClassId may be a schema id or a data item id; for a data item the icon comes
            // from that item's schema.
            if (!work.TryGetSchemaDataBy(metaClassId, out SchemaDataItem schema))
            {
                if (!work.TryGetDataItem(metaClassId, out DataItem data) || !work.TryGetSchemaDataBy(data.SchemaId, out schema))
                {
                    return false;
                }
            }
            // Returns true whenever a schema was found, even if its icon is empty or no bitmap
            // could be loaded, so callers must still check bitmap for null.
            url = schema.Icon ?? string.Empty;
            bitmap = GetImageByUrl(url);
            return true;
        }

        /// <summary>
        /// SVG 文件按给定边长转为位图
        /// </summary>
        public bool TrySvgConvertToBitMap(string path, int size, out Bitmap bitmap)
        {
            bitmap = null;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
            try
            {
                // The result is cast with as, so a non-Bitmap image counts as failure.
                bitmap = CommonFun.ConvertSvgToBitMap(path, new Size(size, size)) as Bitmap;
            }
            catch (Exception ex)
            {
                // Exceptions are logged to the console and reported as false instead of being
                // rethrown.
                Console.WriteLine("TrySvgConvertToBitMap异常:" + ex.Message);
            }
            return bitmap != null;
        }

        /// <summary>
        /// 把图片复制到图片资源目录，以 name 为文件名（空名时保留原名），返回新路径
        /// </summary>
        public bool CopyImageToLocal(string path, string name, out string newPath)
        {
            newPath = string.Empty;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
            try
            {
                var dir = ImageService?.ResourceDir;
                // Falls back to an Images folder under the local config path when the image
                // service gives no resource directory.
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Global.LocalConfigPath, "Images");
                Directory.CreateDirectory(dir);
                // A given name keeps the source extension: name "logo" with source "pic.png" gives
                // "logo.png".
                var fileName = string.IsNullOrWhiteSpace(name) ? Path.GetFileName(path) : name + Path.GetExtension(path);
                // Each character not allowed in file names becomes an underscore, so "a:b" turns
                // into "a_b".
                foreach (var c in Path.GetInvalidFileNameChars()) fileName = fileName.Replace(c, '_');
                newPath = Path.Combine(dir, fileName);
                // File.Copy onto the same file throws, so when the source already is the target
                // (full paths compared case-insensitively) the copy is skipped and true is
                // returned.
                if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(newPath), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(path, newPath, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("CopyImageToLocal异常:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 把标记图叠加到底图左上角 (x, y) 处，返回新位图
        /// </summary>
        public Bitmap MergeBitmaps(Bitmap baseImage, Bitmap markImage, int x, int y)
        {
            if (baseImage == null) return null;
            var size = baseImage.PixelSize;
            // The result has the base image's pixel size.
            var target = new RenderTargetBitmap(size);
            using (var ctx = target.CreateDrawingContext())
            {
                // The base is drawn first so that the mark ends up on top of it.
                ctx.DrawImage(baseImage, new Rect(0, 0, size.Width, size.Height));
                if (markImage != null)
                {
                    // The mark is drawn at its own pixel size with its top-left corner at (x, y),
                    // without scaling.
                    ctx.DrawImage(markImage, new Rect(x, y, markImage.PixelSize.Width, markImage.PixelSize.Height));
                }
            }
            return target;
        }

        /// <summary>
        /// 图表出图：取已打开（否则后台打开）的画布，图片存到本地配置目录下 "{Id}.png"
        /// </summary>
        public bool TryGetImageOfDiagram(string diagramId, out IImage image)
        {
            image = null;
            var mainView = GlobalInterfaceController.Instance().MainViewOperate;
            if (mainView == null || string.IsNullOrEmpty(diagramId)) return false;
            // An already open canvas is reused; otherwise the diagram's data item is opened
            // through OpenForm and the canvas is looked up again.
            var canvas = mainView.FindCanvasFormBy(diagramId);
            if (canvas == null && SingleApp.Instance().CurrentWork.TryGetDataItem(diagramId, out DataItem diagram))
            {
                mainView.OpenForm(diagram, false);
                canvas = mainView.FindCanvasFormBy(diagramId);
            }
            // If the diagram is neither open nor found as a data item, canvas stays null and the
            // method returns false.
            image = canvas?.SavePicture(Path.Combine(Global.LocalConfigPath, diagramId + ".png"));
            return image != null;
        }

        /// <summary>
        /// 表格/矩阵出图，图片存到本地配置目录下 "{Id}.png"
        /// </summary>
        public bool TryGetImageOfTableMatrix(DataItem dataItem, out IImage image)
        {
            image = null;
            var mainView = GlobalInterfaceController.Instance().MainViewOperate;
            if (mainView == null || dataItem == null) return false;
            // Uses the same "{Id}.png" pattern and directory as TryGetImageOfDiagram.
            image = mainView.GetImageOfTableMatrix(dataItem, Path.Combine(Global.LocalConfigPath, dataItem.Id + ".png"));
            return image != null;
        }
    }
}
