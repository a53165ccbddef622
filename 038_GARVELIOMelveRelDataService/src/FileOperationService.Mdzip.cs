using System;
using System.IO;
using System.Linq;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.DataService;

public partial class FileOperationService
{
    /// <summary>
    /// 解压 MagicDraw 工程（.mdzip）到 "TempData\~name.mdzip"，供导入读取；moduleName 为其中的模型文件（.model，
    /// 没有则 .mdxml）名，没有模型文件时返回 false。The current project's working folder is left alone: the
    /// import creates its own project, whose working folder is "TempData\~name", so the import can remove this one.
    /// isSaveProject is the import dialog's choice and does not change the unpacking.
    /// </summary>
    public bool TryDecompressMdzip(string path, out string unzipPath, out string moduleName, bool isSaveProject)
    {
        unzipPath = string.Empty;
        moduleName = string.Empty;
        try
        {
            if (!File.Exists(path))
            {
                return false;
            }
            string target = Path.Combine(tempRoot, "~" + Path.GetFileName(path));
            if (Directory.Exists(target))
            {
                DeleteDirectory(target);
            }
            Directory.CreateDirectory(target);
            if (!ZipHelper.Decompress(path, target))
            {
                return false;
            }
            var files = Directory.GetFiles(target);
            string model = files.FirstOrDefault(o => o.EndsWith(".model")) ?? files.FirstOrDefault(o => o.EndsWith(".mdxml"));
            if (model == null)
            {
                return false;
            }
            unzipPath = target;
            moduleName = Path.GetFileName(model);
            return true;
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "解压MagicDraw工程失败: {Path}", path);
            return false;
        }
    }
}
