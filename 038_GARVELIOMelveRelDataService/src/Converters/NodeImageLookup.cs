using Avalonia.Media.Imaging;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.IO;

namespace GARVELIO.MelveRel.DataService.Converters
{
    /// <summary>
    /// Resolves a tree icon for a schema/diagram type id, or for an icon file name, from the
    /// resource manager's image service. Decoded bitmaps are cached by icon name. Returns null
    /// when the type has no icon or no work is open.
    /// </summary>
    internal static class NodeImageLookup
    {
        private static readonly Dictionary<string, Bitmap> cache = new Dictionary<string, Bitmap>();

        public static Bitmap GetByTypeId(string typeId)
        {
            if (string.IsNullOrEmpty(typeId))
                return null;

            var work = SingleApp.Instance().CurrentWork;
            if (work == null)
                return FromIconName(typeId);

            string icon = null;
            if (work.SchemaMode != null && work.TryGetSchemaDataBy(typeId, out var schemaItem) && schemaItem?.Icon != null)
            {
                icon = schemaItem.Icon;
            }
            else if (work.DiagramMode != null && work.TryGetCustomDiagram(typeId, out var diagram) && diagram?.Icon != null)
            {
                icon = diagram.Icon;
            }
            else if (work.SchemaMode != null && work.TryGetInherentMetaClassAndStereotype(typeId, out var metaClass, out _) && metaClass?.Icon != null)
            {
                icon = metaClass.Icon;
            }

            // A value that is not a known type id may itself be an icon file name (toolbar buttons).
            return FromIconName(icon ?? typeId);
        }

        /// <summary>
        /// Icon of the actual metaclass of a data item, used when its own type has no icon.
        /// </summary>
        public static Bitmap GetByDataId(string dataId)
        {
            if (string.IsNullOrEmpty(dataId))
                return null;

            var work = SingleApp.Instance().CurrentWork;
            if (work != null && work.TryGetActualMetaClassAndStereotype(dataId, out _, out var metaClassId, out _))
                return GetByTypeId(metaClassId);

            return null;
        }

        private static Bitmap FromIconName(string icon)
        {
            var ext = Path.GetExtension(icon);
            if (!string.Equals(ext, ".svg", StringComparison.OrdinalIgnoreCase) && !string.Equals(ext, ".png", StringComparison.OrdinalIgnoreCase))
                return null;

            var pngName = icon.Replace(".svg", ".png");
            lock (cache)
            {
                if (cache.TryGetValue(pngName, out var cached))
                    return cached;
            }

            if (SingleApp.Instance().ResourceManager is not _IResourceManagerService resourceManager || resourceManager.ImageService == null)
                return null;

            Bitmap bitmap = null;
            try
            {
                var bytes = resourceManager.ImageService[pngName];
                if (bytes != null && bytes.Length > 0)
                {
                    using var ms = new MemoryStream(bytes);
                    bitmap = new Bitmap(ms);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "加载图片失败:" + pngName);
            }

            lock (cache)
            {
                cache[pngName] = bitmap;
            }
            return bitmap;
        }
    }
}
