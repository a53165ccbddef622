/*
 * Handles a close-diagram request. It first checks that the request targets the loaded project,
 * then looks up the diagram item in the current work and closes its form on the UI thread. Every
 * outcome, including a caught exception, comes back as an ApiResponse rather than a thrown error.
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
    public class CloseDiagramHandlers : IRequestHandler<CloseDiagramCommand, ApiResponse<bool>>
    {
        public async Task<ApiResponse<bool>> Handle(CloseDiagramCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // With no project loaded the right side is null, so any non-null projectId is
                // rejected here with code 1001.
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
                }

                if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.diagramId, out var dataItem))
                {
                    // Invoke waits for the UI thread to run CloseForm, so success is returned only
                    // after the close call has run.
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        GlobalInterfaceController.Instance().MainViewOperate.CloseForm(dataItem);
                    });
                    return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                }

                // Reached when the diagram id is not found in the current work.
                return await Task.FromResult(ApiResponse<bool>.Error("", 2003));
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"OpenDiagram 错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<bool>.Error($"关闭建模图异常:{ex.Message}", 500)); ;
            }
        }
    }
}
