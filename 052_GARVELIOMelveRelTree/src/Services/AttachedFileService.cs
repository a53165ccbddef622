/*
 * Opens an element's attached file with the system's default program. The path comes from the
 * element id and the extension of its file property, inside the permanent resource folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.Tree;

/// <summary>
/// 附件：附件元素的文件在创建时复制到工程目录（PermanentResource\元素Id.扩展名），双击时用系统默认程序打开
/// </summary>
public static class AttachedFileService
{
    /// <summary>
    /// 打开附件元素的文件；文件属性为空或文件不在工程目录中时返回 false
    /// </summary>
    public static bool TryOpenFile(DataItem data)
    {
        if (data == null || !data.TryGetDataProperty("file", out DataProperty file) || string.IsNullOrEmpty(file.Value))
        {
            return false;
        }
        // Only the extension of the stored value is used. For example, a file value of report.pdf
        // on element abc resolves to abc.pdf in that folder.
        string path = FileOperationService.Instance().GetFilePathBy(FileType.PermanentResource, data.Id, Path.GetExtension(file.Value));
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            // UseShellExecute lets the operating system choose the program; any failure is written
            // to the console and returned as false.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("打开附件异常:" + ex.Message);
            return false;
        }
    }
}
