/*
 * Exports a table model to Excel for the API through a chain of checks, each returning its own
 * error code. The chain checks that the request names the open project, that the model exists and
 * is a table, and that the target folder exists. Only then does it switch to the UI thread, open
 * the table's view and let that view write the file.
 */
using System.IO;
using Avalonia.Threading;
using MediatR;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 导出excel（openApi/action/exportExcel）：打开数据表，由其表格视图导出到 filePath
    /// </summary>
    public class ExportExcelHandler : IRequestHandler<ExportExcelCommand, ApiResponse<bool>>
    {
        public async Task<ApiResponse<bool>> Handle(ExportExcelCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The request is compared with the key of the project open in the studio, so it
                // can only act on the project currently loaded.
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PrjIDErr));
                }

                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.modelId, out DataItem dataItem))
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
                }

                //只有数据表可导出excel
                if (dataItem.GetDataType() != EnumDataType.Table)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIsNotTable));
                }

                //导出目录须存在
                string directory = Path.GetDirectoryName(Path.GetFullPath(request.filePath));
                // Path.GetFullPath resolves a relative path against the process's current
                // directory, so "out.xlsx" is checked in that folder. A null or empty path makes
                // it throw, and the catch below turns that into a 500 reply.
                if (!Directory.Exists(directory))
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PathIsNotExist));
                }

                // Invoke runs the block on the UI thread and blocks this handler until it returns.
                // The view must exist before it can export, so OpenForm(dataItem, false) creates
                // it, or finds an open one, without bringing it to the front.
                bool isExported = Dispatcher.UIThread.Invoke(() =>
                {
                    var mainViewOperate = GlobalInterfaceController.Instance().MainViewOperate;
                    mainViewOperate.OpenForm(dataItem, false);
                    // If no table or matrix view is found for the item, the null-conditional
                    // yields null, ?? turns it into false, and the reply is the 500 "export
                    // failed" below.
                    return mainViewOperate.FindTableMatrixFormBy(dataItem)?.ExportExcel(request.filePath) ?? false;
                });
                if (isExported)
                {
                    return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                }
                return await Task.FromResult(ApiResponse<bool>.Error("导出excel失败", 500));
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"导出excel错误: {ex.Message}");
                // The exception message is both logged and returned to the caller in the error
                // text.
                return await Task.FromResult(ApiResponse<bool>.Error($"导出excel异常:{ex.Message}", 500));
            }
        }
    }
}
