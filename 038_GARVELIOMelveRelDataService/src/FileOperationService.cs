using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// Files of the open project: unpacking and packing the project archive, its working folder, the
/// files copied into it, and the locks that keep a second client from opening the same archive.
/// </summary>
public partial class FileOperationService
{
    private static FileOperationService _instance;
    /// <summary> Archives this client holds open, by full path. </summary>
    private readonly Dictionary<string, FileStream> locks = new Dictionary<string, FileStream>(StringComparer.OrdinalIgnoreCase);
    private readonly string tempRoot = Path.Combine(Global.LocalConfigPath, "TempData");

    public static FileOperationService Instance()
    {
        if (_instance == null)
        {
            _instance = new FileOperationService();
        }
        return _instance;
    }

    /// <summary> Working folder of the current project. </summary>
    public string UnzipPath { get; private set; } = string.Empty;

    public void SetUnzipPathByCreateNew(string prjPath)
    {
        UnzipPath = prjPath;
    }

    /// <summary>
    /// Unpacks a project archive into "TempData\~name" (a referenced project into
    /// "TempData\Reference\~name", leaving the current working folder alone); unzipProjectPath is
    /// the project's .bin file in it, or empty when there is none.
    /// </summary>
    public bool TryDecompressWrpzip(string path, out string unzipPath, out string unzipProjectPath, bool isReference)
    {
        unzipPath = string.Empty;
        unzipProjectPath = string.Empty;
        try
        {
            if (!File.Exists(path))
            {
                return false;
            }
            string name = "~" + Path.GetFileNameWithoutExtension(path);
            string target = isReference ? Path.Combine(tempRoot, "Reference", name) : Path.Combine(tempRoot, name);
            if (Directory.Exists(target))
            {
                DeleteDirectory(target);
            }
            Directory.CreateDirectory(target);
            ZipHelper.Decompress(path, target);
            unzipPath = target;
            unzipProjectPath = Directory.GetFiles(target, "*.bin").FirstOrDefault() ?? string.Empty;
            if (!isReference)
            {
                UnzipPath = target;
            }
            return true;
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "解压工程文件失败: {Path}", path);
            return false;
        }
    }

    /// <summary>
    /// Packs the working folder that holds the project's .bin file into the archive.
    /// </summary>
    public void CompressModzip(string binPath, string modzipPath)
    {
        string dir = new FileInfo(binPath).DirectoryName;
        if (Directory.Exists(dir) && !string.IsNullOrEmpty(modzipPath))
        {
            ZipHelper.CompressFileDirectory(dir, modzipPath);
        }
    }

    /// <summary>
    /// Holds the file open for reading only, so other clients can neither write nor open it for
    /// editing until UnLockFile.
    /// </summary>
    public void LockFile(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path) || locks.ContainsKey(path))
        {
            return;
        }
        try
        {
            locks[path] = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch (IOException ex)
        {
            Serilog.Log.Warning(ex, "锁定文件失败: {Path}", path);
        }
    }

    public void UnLockFile(string path)
    {
        if (!string.IsNullOrEmpty(path) && locks.TryGetValue(path, out var stream))
        {
            stream.Dispose();
            locks.Remove(path);
        }
    }

    /// <summary>
    /// True when the file exists and cannot be opened for writing, i.e. a client holds it.
    /// </summary>
    public bool FileIsLocked(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return false;
        }
        if (locks.ContainsKey(path))
        {
            return true;
        }
        try
        {
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                return false;
            }
        }
        catch (IOException)
        {
            return true;
        }
    }

    /// <summary>
    /// Moves the working folder to "~newName" beside it and returns the new folder.
    /// </summary>
    public string UpdateDirectoryName(string oldDir, string newName)
    {
        string parent = string.IsNullOrEmpty(oldDir) ? tempRoot : new DirectoryInfo(oldDir).Parent?.FullName ?? tempRoot;
        string newDir = Path.Combine(parent, "~" + newName);
        if (string.IsNullOrEmpty(oldDir) || !Directory.Exists(oldDir) || string.Equals(Path.GetFullPath(oldDir), Path.GetFullPath(newDir), StringComparison.OrdinalIgnoreCase))
        {
            return newDir;
        }
        if (Directory.Exists(newDir))
        {
            DeleteDirectory(newDir);
        }
        Directory.Move(oldDir, newDir);
        UnzipPath = newDir;
        return newDir;
    }

    /// <summary>
    /// The place of a file of the given kind belonging to the data item with this id.
    /// </summary>
    public string GetFilePathBy(FileType fileType, string id, string extension)
    {
        return Path.Combine(UnzipPath, fileType.ToString(), id + extension);
    }

    /// <summary>
    /// Copies a file into the working folder, under its kind and the owner's id, so that it is
    /// packed with the project.
    /// </summary>
    public string CopyFileToProject(FileType fileType, string filePath, string id)
    {
        string target = GetFilePathBy(fileType, id, Path.GetExtension(filePath));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(filePath, target, true);
        return target;
    }

    /// <summary>
    /// Deletes the files of the given kind that belong to the id; false when there were none.
    /// </summary>
    public bool TryRemoveRefFile(FileType fileType, string id)
    {
        string dir = Path.Combine(UnzipPath, fileType.ToString());
        if (!Directory.Exists(dir))
        {
            return false;
        }
        var files = Directory.GetFiles(dir, id + ".*");
        foreach (var file in files)
        {
            File.Delete(file);
        }
        return files.Length > 0;
    }

    /// <summary>
    /// Deletes a folder with everything in it, clearing read-only and hidden flags first.
    /// </summary>
    public static void DeleteDirectory(string path)
    {
        if (!Directory.Exists(path))
        {
            return;
        }
        var info = new DirectoryInfo(path);
        foreach (var entry in info.GetFileSystemInfos("*", SearchOption.AllDirectories))
        {
            entry.Attributes = FileAttributes.Normal;
        }
        info.Attributes = FileAttributes.Normal;
        info.Delete(true);
    }
}
