using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.API
{
    /// <summary>
    /// 外部接口（ORM / openApi）对工程的操作：新建、打开工程
    /// </summary>
    public class DataAcquisitionService
    {
        private static DataAcquisitionService _instance;

        public static DataAcquisitionService Instance()
        {
            return _instance ??= new DataAcquisitionService();
        }

        /// <summary>
        /// 新建工程（ProjectType 为 ProjectPerspective 的值）
        /// </summary>
        public bool CreateProject(CreateProjectDto createProject)
        {
            return Dispatcher.UIThread.Invoke(() => DataStorageService.Instance().CreateNewProject(
                createProject.ProjectName, createProject.ProjectPath, (ProjectPerspective)createProject.ProjectType));
        }

        /// <summary>
        /// 在主界面打开工程，返回 OrmReqResult 的 json：成功时 code 200，data 为工程 ID
        /// </summary>
        public async Task<string> OpenProject(string openPath, string documentId, string token)
        {
            OrmReqResult result = new OrmReqResult();
            if (string.IsNullOrEmpty(openPath) || !File.Exists(openPath))
            {
                result.code = 404;
                result.message = "工程文件不存在";
                return JsonConvert.SerializeObject(result);
            }
            await Dispatcher.UIThread.InvokeAsync(() => GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(openPath));
            var projectInstance = DataStorageService.Instance().ProjectInstance;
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
            byte[] bytes = null;
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (ProductImageService.Instance().TryGetImageOfDiagram(diagramId, out var image) && image is Bitmap bitmap)
                {
                    using MemoryStream ms = new MemoryStream();
                    bitmap.Save(ms);
                    bytes = ms.ToArray();
                }
            });
            return bytes;
        }
    }
}
