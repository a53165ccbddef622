using MelveRel.AppFrame.Interface;

using System;
using System.Collections.Generic;
using System.IO;

namespace MelveRel.AppFrame.Core.ResourceService
{
    /// <summary>
    /// Holds the program's images by file name: the bytes of every bitmap and the path of every
    /// svg found under the resource directory. A key may also be a path; only its file name
    /// counts, case-insensitively.
    /// </summary>
    [Serializable]
    public sealed class ImageFileResourceService : FileResourceService, IImageFileResourceService
    {
        private readonly Dictionary<string, byte[]> images = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> svgPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="resourceDir"></param>
        public ImageFileResourceService(string resourceDir) : base(resourceDir)
        {
            SearchPatterns = new List<string>();

            Key = "ImageFileResourceService";
            Kind = "ImageFileResourceService";
        }

        public List<string> SearchPatterns { get; set; }

        /// <summary>
        /// The bytes of the bitmap with this file name, or null when there is none.
        /// </summary>
        public byte[] this[string key]
        {
            get
            {
                string name = ToName(key);
                if (name != null && images.TryGetValue(name, out byte[] bytes))
                {
                    return bytes;
                }
                return null;
            }
        }

        /// <summary>
        /// The path of the svg with this file name; a key with another extension looks for the svg
        /// of the same name. Empty when there is none.
        /// </summary>
        public string GetSvgPathBy(string key)
        {
            string name = ToName(key);
            if (name == null)
            {
                return string.Empty;
            }
            if (svgPaths.TryGetValue(name, out string path)
                || svgPaths.TryGetValue(Path.ChangeExtension(name, ".svg"), out path))
            {
                return path;
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds or replaces the image of the file at path, under its file name. False when the
        /// file does not exist or cannot be read.
        /// </summary>
        public bool TryAddImage(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            try
            {
                AddImage(path);
                return true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "图片[" + path + "]加载异常");
                return false;
            }
        }

        public void InitalizeService()
        {
            Initalizing?.Invoke(this, EventArgs.Empty);
            if (!string.IsNullOrEmpty(ResourceDir) && Directory.Exists(ResourceDir))
            {
                if (SearchPatterns == null)
                {
                    SearchPatterns = new List<string>();
                }
                if (SearchPatterns.Count == 0)
                {
                    SearchPatterns.AddRange(new string[] { "*.png", "*.svg", "*.jpg", "*.jpeg", "*.bmp", "*.gif", "*.ico" });
                }
                foreach (string searchPattern in SearchPatterns)
                {
                    // Files sharing a name replace each other, the later one winning.
                    foreach (string file in Directory.GetFiles(ResourceDir, searchPattern, SearchOption.AllDirectories))
                    {
                        TryAddImage(file);
                    }
                }
            }
            Initalized?.Invoke(this, EventArgs.Empty);
        }

        public void ReleaseService()
        {
            Releasing?.Invoke(this, EventArgs.Empty);
            images.Clear();
            svgPaths.Clear();
            Released?.Invoke(this, EventArgs.Empty);
        }

        private void AddImage(string path)
        {
            string name = Path.GetFileName(path);
            if (Path.GetExtension(name).Equals(".svg", StringComparison.OrdinalIgnoreCase))
            {
                svgPaths[name] = Path.GetFullPath(path);
            }
            else
            {
                images[name] = File.ReadAllBytes(path);
            }
        }

        private static string ToName(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            // Paths may use either separator, whatever the platform.
            string name = key.Replace('\\', '/');
            int index = name.LastIndexOf('/');
            return index >= 0 ? name.Substring(index + 1) : name;
        }
    }
}
