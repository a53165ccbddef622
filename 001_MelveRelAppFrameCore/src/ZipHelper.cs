/*
 * Static helpers over System.IO.Compression that pack one file or a whole directory into a zip,
 * replacing any existing archive, and extract an archive into a directory.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace MelveRel.AppFrame.Core
{
    public class ZipHelper
    {
        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="zipedFile"></param>
        public static void CompressFile(string filePath, string zipedFile)
        {
            // The old archive is removed first because FileMode.CreateNew fails when the target
            // exists.
            if (File.Exists(zipedFile))
            {
                File.Delete(zipedFile);
            }
            using (var fs = new FileStream(zipedFile, FileMode.CreateNew))
            using (var archive = new ZipArchive(fs, ZipArchiveMode.Update, true))
            {
                // The entry name is only the file name, so the archive holds no folder path.
                archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
            }
        }

        public static void CompressFileDirectory(string strDirectory, string zipedFile)
        {
            try
            {
                if (File.Exists(zipedFile))
                {
                    File.Delete(zipedFile);
                }
                ZipFile.CreateFromDirectory(strDirectory, zipedFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool Decompress(string zipFilePath, string unZipDir)
        {
            try
            {
                // Errors are rethrown, so the method either returns true or throws; it never
                // returns false.
                ZipFile.ExtractToDirectory(zipFilePath, unZipDir);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
