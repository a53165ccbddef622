/*
 * Unpacks a ".garvelio" project package into a new folder under Profiles in the application base
 * directory, hides that folder, and reports it together with the first top-level ".bin" file as
 * the project path. It returns false, with both outputs empty, if the file is missing, the
 * extension is wrong, no .bin file is found, or any exception is thrown.
 */
using System;
using System.IO;
using System.Linq;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// 压缩解压文件
    /// </summary>
    internal class ZipOperationService
    {
        /// <summary>
        /// .zip文件存储文件夹
        /// </summary>
        private static readonly string UnzipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles");

        /// <summary>
        /// 工程数据解压
        /// </summary>
        /// <param name="zipPath"></param>
        /// <returns></returns>
        public static bool TryDecompressZip(string zipPath, out string zipFolderPath, out string prjPath)
        {
            try
            {
                // The outputs are set first, so every early return leaves them empty.
                zipFolderPath = string.Empty;
                prjPath = string.Empty;
                //是否为.wrp文件
                if (!File.Exists(zipPath))
                {
                    return false;
                }
                // The extension match is ordinal and case-sensitive, so a name ending in ".GARVELIO" is
                // rejected.
                if (!zipPath.EndsWith(".garvelio"))
                {
                    return false;
                }
                // A new GUID makes the folder unique, so the delete below is rarely reached.
                var tempFolderPath = Path.Combine(UnzipPath, Guid.NewGuid().ToString());
                //文件夹存在则先删除所有内容
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }
                //解压工程包
                ZipHelper.Decompress(zipPath, tempFolderPath); 
                // File.SetAttributes also accepts a directory path; it replaces the folder's
                // attributes with Hidden alone.
                File.SetAttributes(tempFolderPath, FileAttributes.Hidden);
                //查询bin文件
                DirectoryInfo dirInfo = new DirectoryInfo(tempFolderPath);
                // Only top-level files are listed, and the ".bin" match is case-sensitive, so a
                // .bin file inside a subfolder is not found.
                FileInfo[] files = dirInfo.GetFiles();
                var configFile = files.FirstOrDefault(o => o.Extension == ".bin");
                //判断配置方案是否为空
                if (configFile != null)
                {
                    // Because only top-level files are searched, zipFolderPath is always the new
                    // temporary folder itself.
                    zipFolderPath = configFile.DirectoryName;
                    prjPath = configFile.FullName;
                }
                //判断配置方案是否为空
                if (string.IsNullOrEmpty(zipFolderPath) || string.IsNullOrEmpty(prjPath))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                zipFolderPath = string.Empty;
                prjPath = string.Empty;
                Serilog.Log.Error("工程数据解压失败", ex);
                return false;
            }
        }
    }
}
