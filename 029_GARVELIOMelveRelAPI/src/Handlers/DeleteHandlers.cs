/*
 * Deletes a batch of model items named by id. After the project check, each id is resolved against
 * the current work and unknown ids are skipped silently. The items found are removed through the
 * product tree inside one command transaction on the UI thread, and the project is then marked
 * changed. The response is success even when no id matched, and in that case nothing is touched.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Threading;
using MediatR;
using System.Collections.Generic;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API.Handlers
{
    public class DeleteHandlers : IRequestHandler<DeleteModelCommand, ApiResponse<bool>>
    {
        public async Task<ApiResponse<bool>> Handle(DeleteModelCommand request, CancellationToken cancellationToken)
        {
            try
            {
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
                }

                // Items are collected first so that one tree call and one transaction cover the
                // whole batch; for example, ids [a, b, c] with b unknown deletes a and c.
                List<DataItem> delList = new List<DataItem>();
                foreach (var id in request.modelIds)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var desNode))
                    {
                        delList.Add(desNode);
                    }
                }

                if (delList.Count > 0)
                {
                    // Begin and End bracket the tree deletion so it is recorded as a single
                    // command set under the name passed to Begin. All three calls run in the same
                    // UI-thread callback.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        WholeCommandService.Instance()
                        .BeginTransactionCommandSet("删除数据");
                        ProductTreeServiceProxyer.Instance()
                                                 .DeleteTreeNodes(delList, TreeOperate.DELETE_DATA);
                        WholeCommandService.Instance()
                        .EndTransactionCommandSet("");
                    });
                    // Runs after the awaited UI work finishes, and only when at least one item was
                    // deleted.
                    CommFunc.MarkProjectChanged();
                }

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
