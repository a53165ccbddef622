/*
 * Opens a model item in the studio for the API. After the project key check, it looks up the
 * diagram id in the current work and asks the main view, on the UI thread, to open and show it. It
 * replies with the item's id on success and with numeric error codes otherwise.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Threading;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 打开建模图（openApi/model/openDiagram），与 CloseDiagramHandlers 对应；成功时返回图的 ID
    /// </summary>
    public class OpenDiagramHandlers : IRequestHandler<OpenDiagramCommand, ApiResponse<string>>
    {
        public async Task<ApiResponse<string>> Handle(OpenDiagramCommand request, CancellationToken cancellationToken)
        {
            try
            {
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<string>.Error("", 1001));
                }

                // No data type check is made here. MainViewModel.OpenForm picks the view by the
                // item's data type and opens none for kinds it has no view for, yet the reply
                // below carries the item's id either way.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.diagramId, out var dataItem))
                {
                    // Invoke blocks until the view is opened; isShow true brings an already open
                    // view to the front.
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        GlobalInterfaceController.Instance().MainViewOperate.OpenForm(dataItem, true);
                    });
                    return await Task.FromResult(ApiResponse<string>.Success(dataItem.Id, "success"));
                }

                return await Task.FromResult(ApiResponse<string>.Error("", 2004));
            }
            catch (Exception ex)
            {
                // Failures are logged and returned with the exception message under code 500.
                APISysLog.Output(APILogType.Error, $"OpenDiagram 错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<string>.Error($"打开建模图异常:{ex.Message}", 500));
            }
        }
    }
}
