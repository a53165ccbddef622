/*
 * Contract for asynchronous file and folder dialogs, each task yielding a string, with an optional
 * start path when opening.
 */
using System.Threading.Tasks;

namespace GARVELIO.MelveRel.Interface
{
    public interface IFileOperateService
    {
        Task<string> SaveFileAsync(string defaultFileName, string filter);
        Task<string> OpenFileAsync(string title, string filter);
        Task<string> OpenFileAsync(string title, string filter, string startLocalPath);
        Task<string> OpenFolderDialogAsync();
    }
}
