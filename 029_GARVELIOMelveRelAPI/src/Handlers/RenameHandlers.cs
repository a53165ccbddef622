/*
 * Renames a model item. After the project check it finds the item and returns success at once if
 * the name is unchanged. It rejects the name with code 2002 when the item's schema disallows equal
 * names and another item already has it. Otherwise it applies the change inside one command
 * transaction. Items with one fixed owner id rename the project through the current work, while
 * other items have their value, tree node and open form text updated on the UI thread. An unknown
 * id returns code 2000.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Threading;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Command.WholeCommand;

namespace GARVELIO.MelveRel.API.Handlers
{
    public class RenameHandlers : IRequestHandler<UpdateModelNameCommand, ApiResponse<bool>>
    {
        public async Task<ApiResponse<bool>> Handle(UpdateModelNameCommand request, CancellationToken cancellationToken)
        {
            try
            {
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
                }

                if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.modelId, out var oldData))
                {
                    var oldName = oldData.Value;
                    var newName = request.newName;
                    // An unchanged name returns before any duplicate check, transaction or change
                    // mark.
                    if (oldName == newName)
                    {
                        return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                    }
                    // The duplicate lookup runs only for schemas that disallow equal names. For
                    // example, if another item already holds the new name under such a schema, the
                    // result is code 2002 and nothing is changed.
                    if (!NameCheckService.Instance().IsAllowWithSameName(oldData.SchemaId))
                    {
                        if (NameCheckService.Instance().IsExistSameName(oldData, newName))
                        {
                            return await Task.FromResult(ApiResponse<bool>.Error("", 2002));
                        }
                    }

                    // The transaction is opened before the branch so that the changes from either
                    // path fall inside the same command set, which is closed below.
                    WholeCommandService.Instance()
                                           .BeginTransactionCommandSet("修改名称");
                    // Items with this owner id take the project-name path only; their Value, tree
                    // node and form text are not changed here.
                    if (oldData.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                    {
                        SingleApp.Instance().CurrentWork.TrySetProjectName(request.newName);
                    }
                    else
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            // The value is assigned first so that ModifyTreeNode and
                            // ChangeFormText both read the new name from oldData.
                            oldData.Value = newName;
                            ProductTreeServiceProxyer.Instance()
                                                    .ModifyTreeNode(oldData);
                            GlobalInterfaceController.Instance().MainViewOperate.ChangeFormText(oldData);

                        });
                    }
                    WholeCommandService.Instance()
                                           .EndTransactionCommandSet("");
                    // The project is marked changed after the transaction closes, for every rename
                    // that was applied.
                    CommFunc.MarkProjectChanged();

                    return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                }
                return await Task.FromResult(ApiResponse<bool>.Error("", 2000));
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"模型重命名错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<bool>.Error($"模型重命名异常:{ex.Message}", 500)); ;
            }
        }
    }
}
