/*
 * Exports chosen model instances to an XMI file for the API. It checks that the request names the
 * open project and that the target folder exists. Then it runs the export service on the UI thread
 * and awaits its result. There is no per-model lookup here, so the instance ids go to the export
 * service as given.
 */
using System.IO;
using Avalonia.Threading;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.DataInteraction.SelectedXmiExport;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 导出xmi（openApi/action/exportXmi）：把选中的模型（可含其关系）导出到 filePath
    /// </summary>
    public class ExportXmiHandler : IRequestHandler<ExportXmiCommand, ApiResponse<bool>>
    {
        public async Task<ApiResponse<bool>> Handle(ExportXmiCommand request, CancellationToken cancellationToken)
        {
            try
            {
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PrjIDErr));
                }

                //导出目录须存在
                string directory = Path.GetDirectoryName(Path.GetFullPath(request.filePath));
                // As with the Excel export, the folder is taken from the full path, so relative
                // paths resolve against the current directory.
                if (!Directory.Exists(directory))
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PathIsNotExist));
                }

                // InvokeAsync starts the asynchronous export on the UI thread, and awaiting it
                // gives the bool the export task returns. isExportRelation is passed on to decide
                // whether relations of the chosen instances are written too.
                bool isExported = await Dispatcher.UIThread.InvokeAsync(() =>
                    SelectedXmiExportService.Instance.ExportSelectedDataAndRelationModelToXmlAsync(request.instanceIds, request.isExportRelation, request.filePath));
                if (isExported)
                {
                    return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                }
                // A false result from the service maps to ErrorCode.ExportXmiFail; only a thrown
                // exception gives the 500 reply.
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ExportXmiFail));
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"导出xmi错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<bool>.Error($"导出xmi异常:{ex.Message}", 500));
            }
        }
    }
}
