/*
 * Locates a model in the product tree. After confirming that the request targets the loaded
 * project, it asks the tree, on the UI thread, to position the node with the given id in Central
 * mode.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Threading;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API.Handlers
{
    public class LocateHandlers : IRequestHandler<LocateCommand, ApiResponse<bool>>
    {

        public async Task<ApiResponse<bool>> Handle(LocateCommand request, CancellationToken cancellationToken)
        {

            try
            {
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
                }

                // The id goes straight to the tree without an existence check. Invoke waits for
                // the call to finish, so success is reported whenever FixPositionTreeNode returns
                // without throwing.
                Dispatcher.UIThread.Invoke(() =>
                {
                    ProductTreeServiceProxyer.Instance()
                                             .FixPositionTreeNode(request.modelId, "Central");
                });
                return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"模型定位错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<bool>.Error($"模型定位异常:{ex.Message}", 500)); ;
            }
        }
    }
}
