/*
 * Opens Avalonia storage pickers on the desktop main window to choose a folder, a save target or a
 * single file, and returns the choice as a local path string, or null when the picker returns
 * nothing. The window is captured once in the constructor and reused by every method. Filter
 * strings are read in three formats: SaveFileAsync takes one "name|patterns" pair, ParseFilter
 * takes alternating names and pattern lists, and the two-argument OpenFileAsync splits on ';'
 * first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using MelveRel.AppFrame.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.CommonService
{
    public class FileOperateService : IFileOperateService
    {
        private Window currentWindow;
        public FileOperateService()
        {
            // Requires a classic desktop lifetime with its main window already set; otherwise the
            // as-cast gives null and this line throws.
            currentWindow = (Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime).MainWindow;

        }

        async Task<string> IFileOperateService.OpenFolderDialogAsync()
        {
            var topLevel = currentWindow;
            var storageProvider = topLevel.StorageProvider;

            var folderOptions = new FolderPickerOpenOptions
            {
                Title = "请选择存储的路径",
                AllowMultiple = false
            };

            var result = await topLevel.StorageProvider.OpenFolderPickerAsync(folderOptions);
            if (result == null || !result.Any())
            {
                return null;
            }

            var folder = result?.First();
            string resultPath = string.Empty;
            if (folder != null)
            {
                resultPath = folder.TryGetLocalPath();

                // A folder with no local path, as TryGetLocalPath reports it, makes the user see a
                // message, and the method then returns that null or empty value rather than a
                // path.
                if (string.IsNullOrEmpty(resultPath))
                {
                    await SysMessageBox.Show("请选择具体的文件夹！", "提示");
                }
            }

            return resultPath;
        }

        /// <summary>
        /// Only a filter with exactly one '|' yields a file type, e.g. "Text|*.txt;*.log" gives
        /// type Text with patterns *.txt and *.log, while "A|*.a|B|*.b" gives no type choices at
        /// all.
        /// </summary>
        async Task<string> IFileOperateService.SaveFileAsync(string defaultFileName, string filter)
        {

            var filters = new List<FilePickerFileType>();


            var parts = filter.Split('|', StringSplitOptions.None);
            if (parts.Length == 2) // 确保每个过滤器条目都是完整的
            {
                var name = parts[0];
                string[] patterns = parts[1].Split(';', StringSplitOptions.RemoveEmptyEntries).ToArray();

                filters.Add(new FilePickerFileType(name)
                {
                    Patterns = patterns // 注意：这里直接使用模式数组，不需要额外处理
                });
            }
            var topLevel = currentWindow;
            var storageProvider = topLevel.StorageProvider;
            var options = new FilePickerSaveOptions
            {
                Title = "请选择存储的路径",
                SuggestedFileName = defaultFileName,
                FileTypeChoices = filters
            };
            var result = await topLevel.StorageProvider.SaveFilePickerAsync(options);

            // Null when the picker is cancelled; otherwise the URI path converted to a local file
            // system path.
            return result?.Path.LocalPath;
        }
        async Task<string> IFileOperateService.OpenFileAsync(string title, string filter, string startLocalPath)
        {
            var filters = ParseFilter(filter);

            // Resolves the start folder before building the options so the picker can open there.
            var suggestedLocation = await currentWindow.StorageProvider.TryGetFolderFromPathAsync(startLocalPath);

            var topLevel = currentWindow;
            var storageProvider = topLevel.StorageProvider;
            var options = new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = false,
                FileTypeFilter = filters,
                SuggestedStartLocation = suggestedLocation
            };
            // With AllowMultiple false at most one file comes back; an empty result becomes null
            // through FirstOrDefault.
            var result = (await topLevel.StorageProvider.OpenFilePickerAsync(options)).FirstOrDefault();

            return result?.Path.LocalPath;
        }
        async Task<string> IFileOperateService.OpenFileAsync(string title, string filter)
        {
            var filters = new List<FilePickerFileType>();

            // This overload splits on ';' before '|', so each item is read as "name|pattern", e.g.
            // "Text|*.txt;Xml|*.xml" gives two filters; an item with no '|' adds its pattern to the
            // filter before it, e.g. "Text|*.txt;*.log" gives one filter with two patterns.
            foreach (var item in filter.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!item.Contains('|'))
                {
                    if (filters.Count > 0 && !string.IsNullOrWhiteSpace(item))
                    {
                        var last = filters[filters.Count - 1];
                        last.Patterns = last.Patterns.Append(item.Trim()).ToArray();
                    }
                    continue;
                }

                var parts = item.Split('|', StringSplitOptions.RemoveEmptyEntries);
                var name = parts[0];

                // Because item was already split on ';', parts[1] holds a single pattern here;
                // further patterns arrive as the following items handled above.
                string[] patterns = parts[1].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();

                if (patterns.Length > 0)
                {
                    filters.Add(new FilePickerFileType(name)
                    {
                        Patterns = patterns
                    });
                }
            }
            var topLevel = currentWindow;
            var storageProvider = topLevel.StorageProvider;
            var options = new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = false,
                FileTypeFilter = filters,
            };
            var result = (await topLevel.StorageProvider.OpenFilePickerAsync(options)).FirstOrDefault();

            return result?.Path.LocalPath;
        }

        /// <summary>
        /// Pairs tokens after splitting on '|': "Text|*.txt|Xml|*.xml;*.xsd" gives [Text, *.txt,
        /// Xml, *.xml;*.xsd], so Text gets *.txt and Xml gets *.xml and *.xsd. Empty segments are
        /// dropped before pairing, which shifts names and patterns.
        /// </summary>
        private List<FilePickerFileType> ParseFilter(string filter)
        {
            var filters = new List<FilePickerFileType>();

            if (string.IsNullOrWhiteSpace(filter))
                return filters;

            // 示例： txt|*.txt|xml|*.xml;*.xmli|*.xml i ...
            var parts = filter.Split('|', StringSplitOptions.RemoveEmptyEntries);

            // Stopping at Length - 1 ignores a trailing name with no pattern list; a pair whose
            // patterns are all blank adds nothing.
            for (int i = 0; i < parts.Length - 1; i += 2)
            {
                var name = parts[i].Trim();
                string[] patterns = parts[i + 1]
                    .Split(';', StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Trim())
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .ToArray();

                if (patterns.Length > 0)
                {
                    filters.Add(new FilePickerFileType(name)
                    {
                        Patterns = patterns
                    });
                }
            }

            return filters;
        }
    }
}
