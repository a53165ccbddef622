/*
 * Lets external callers, the ORM and openApi, act on the running desktop application. Project
 * state is read from the DataStorageService singleton, and UI work is run on Avalonia's UI thread
 * through Dispatcher, either blocking with Invoke or awaited with InvokeAsync. Most methods first
 * check that the given projectId is the Key of the currently open ProjectInstance and refuse
 * otherwise. Results go back as bools, ids or JSON strings, often of OrmReqResult, and EditData
 * also records ORM session data on the ORMProxy singleton for later use.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.API
{
    /// <summary>
    /// 外部接口（ORM / openApi）对工程的操作：新建、打开工程，取工程数据与图片，编辑、定位数据
    /// </summary>
    public class DataAcquisitionService
    {
        private static DataAcquisitionService _instance;

        public static DataAcquisitionService Instance()
        {
            // Created lazily on the first call and reused after that; there is no lock around the
            // creation.
            return _instance ??= new DataAcquisitionService();
        }

        /// <summary>
        /// 新建工程（ProjectType 为 ProjectPerspective 的值）
        /// </summary>
        public bool CreateProject(CreateProjectDto createProject)
        {
            // Invoke blocks the caller until CreateNewProject finishes on the UI thread and
            // returns its bool. ProjectType is cast as it is, so it must be a ProjectPerspective
            // value.
            return Dispatcher.UIThread.Invoke(() => DataStorageService.Instance().CreateNewProject(
                createProject.ProjectName, createProject.ProjectPath, (ProjectPerspective)createProject.ProjectType));
        }

        /// <summary>
        /// 在主界面打开工程，返回 OrmReqResult 的 json：成功时 code 200，data 为工程 ID
        /// </summary>
        public async Task<string> OpenProject(string openPath, string documentId, string token)
        {
            OrmReqResult result = new OrmReqResult();
            // A missing or nonexistent path returns 404 before the UI is touched.
            if (string.IsNullOrEmpty(openPath) || !File.Exists(openPath))
            {
                result.code = 404;
                result.message = "工程文件不存在";
                return JsonConvert.SerializeObject(result);
            }
            await Dispatcher.UIThread.InvokeAsync(() => GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(openPath));
            var projectInstance = DataStorageService.Instance().ProjectInstance;
            // Success requires both an open instance and an exact, case-sensitive string match
            // between ModzipPath and openPath.
            if (projectInstance != null && DataStorageService.Instance().ModzipPath == openPath)
            {
                result.code = 200;
                result.success = true;
                result.data = projectInstance.Key;
            }
            else
            {
                result.code = 500;
                result.message = "打开工程失败";
            }
            return JsonConvert.SerializeObject(result);
        }
        /// <summary>
        /// 当前工程文件（.garvelio）的路径
        /// </summary>
        public string GetProjectModel()
        {
            return DataStorageService.Instance().ModzipPath;
        }

        /// <summary>
        /// 图的图片（png），无图片时为 null
        /// </summary>
        public async Task<byte[]> GetImageOfDiagram(string diagramId)
        {
            // Assigned inside the UI-thread lambda and read only after the await completes, so the
            // caller sees the final value.
            byte[] bytes = null;
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Only images that are Bitmaps get encoded; any other image, or no image at all,
                // leaves bytes null.
                if (ProductImageService.Instance().TryGetImageOfDiagram(diagramId, out var image) && image is Bitmap bitmap)
                {
                    using MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms);
                    bytes = ms.ToArray();
                }
            });
            return bytes;
        }

        /// <summary>
        /// 多个图（ID 以逗号分隔）的图片：json 对象，键为图 ID，值为 png 的 Base64；无任何图片时为空
        /// </summary>
        public async Task<string> GetImageFiles(string diagramIds)
        {
            Dictionary<string, string> files = new Dictionary<string, string>();
            // Empty and blank entries are dropped and the rest trimmed, so " a, ,b " yields "a"
            // and "b"; a null argument yields no ids at all.
            foreach (var diagramId in (diagramIds ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // Each diagram is fetched in turn, with one UI-thread dispatch per id.
                var bytes = await GetImageOfDiagram(diagramId);
                if (bytes != null && bytes.Length > 0)
                {
                    // A repeated id overwrites its own key, so duplicates produce a single entry.
                    files[diagramId] = Convert.ToBase64String(bytes);
                }
            }
            // With no images the result is an empty string rather than "{}", so callers must check
            // for empty before parsing.
            return files.Count == 0 ? string.Empty : JsonConvert.SerializeObject(files);
        }

        /// <summary>
        /// 当前工程的模型数据（ModelView 的 json），projectId 须为当前打开的工程
        /// </summary>
        public string GetProjectModelForORM(string projectId)
        {
            if (projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                // Throws instead of returning an empty result, so the caller must catch this to
                // handle an unopened project.
                throw new InvalidOperationException($"工程 {projectId} 未打开");
            }
            return JsonConvert.SerializeObject(new ImportExportService().TryExportModelViewForORM());
        }

        /// <summary>
        /// ORM 编辑数据：记下 ORM 的令牌、文档与会话（提交到 ReqManager 时带回），并在模型树中定位数据；
        /// 成功时返回 OrmReqResult 的 json（data 为数据 ID），工程未打开或数据不存在时为空
        /// </summary>
        public async Task<string> EditData(string projectId, string dataId, string documentId, string uuid, string token)
        {
            if (projectId != DataStorageService.Instance().ProjectInstance?.Key
                || !SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out DataItem dataItem))
            {
                // A wrong project and an unknown dataId both give an empty string, so callers
                // cannot tell the two apart.
                return string.Empty;
            }
            var ormProxy = ORMProxy.Instance();
            if (!string.IsNullOrEmpty(token))
            {
                // An empty token keeps the previously stored one instead of clearing it.
                ormProxy._token = token;
            }
            // Document ids and session uuids accumulate across calls without duplicates and are
            // never removed here.
            if (!string.IsNullOrEmpty(documentId) && !ormProxy._documentIds.Contains(documentId))
            {
                ormProxy._documentIds.Add(documentId);
            }
            if (!string.IsNullOrEmpty(uuid) && !ormProxy._uuids.Contains(uuid))
            {
                ormProxy._uuids.Add(uuid);
            }
            // The tree is positioned on the UI thread before the success result is built.
            await Dispatcher.UIThread.InvokeAsync(() => ProductTreeServiceProxyer.Instance().FixPositionTreeNode(dataItem.Id, "Central"));
            OrmReqResult result = new OrmReqResult { code = 200, success = true, data = dataItem.Id };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// path 的工程是否就是当前打开的工程
        /// </summary>
        public bool IsStartProject(string path)
        {
            var modzipPath = DataStorageService.Instance().ModzipPath;
            if (DataStorageService.Instance().ProjectInstance == null || string.IsNullOrEmpty(path) || string.IsNullOrEmpty(modzipPath))
            {
                return false;
            }
            // Both paths are made absolute and compared ignoring case, so a relative path and
            // differently cased spellings of the same file still match.
            return string.Equals(Path.GetFullPath(path), Path.GetFullPath(modzipPath), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 定位图：在模型树中定位并打开，返回其 ID；工程未打开或图不存在时为 null
        /// </summary>
        public string LocateData(string projectId, string diagram)
        {
            // Any data item id passes this check; nothing here verifies that the item is a
            // diagram.
            if (projectId != DataStorageService.Instance().ProjectInstance?.Key
                || !SingleApp.Instance().CurrentWork.TryGetDataItem(diagram, out DataItem dataItem))
            {
                return null;
            }
            // Blocks until both steps finish: the tree is positioned first, then the item's form
            // is opened.
            Dispatcher.UIThread.Invoke(() =>
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(dataItem.Id, "Central");
                GlobalInterfaceController.Instance().MainViewOperate.OpenForm(dataItem, true);
            });
            return dataItem.Id;
        }
    }
}
