/*
 * Exports diagram, table and matrix images to a folder. For each requested id,
 * OpenDiagramAndGetImageAsync captures the item's image bytes on the UI thread, and the handler
 * writes them as <id>.jpg under request.path. Ids that are unknown, of another type or without an
 * image yield an empty array and are skipped without error. The first exception ends the loop, and
 * files already written stay in place.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Threading;
using MediatR;
using System.IO;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.API.Handlers
{
    public class ExportDiagramHandlers : IRequestHandler<ExportImageCommand, ApiResponse<bool>>
    {
        public async Task<ApiResponse<bool>> Handle(ExportImageCommand request, CancellationToken cancellationToken)
        {
            try
            {
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
                }

                //遍历diagram ids,保存图片到指定目录
                foreach (var id in request.diagramIds)
                {
                    // Ids are processed one at a time; each waits for a UI-thread round trip
                    // before its file is written.
                    byte[] imageBytes = await OpenDiagramAndGetImageAsync(id);
                    if (imageBytes.Length > 0)
                    {
                        //保存到path目录
                        string filePath = Path.Combine(request.path, $"{id}.jpg");
                        // The cancellation token is observed only by this write, not between ids
                        // or during the UI work.
                        await File.WriteAllBytesAsync(filePath, imageBytes, cancellationToken);
                    }
                }
                return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"OpenDiagram 错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<bool>.Error($"关闭建模图异常:{ex.Message}", 500)); ;
            }
        }

        /// <summary>
        /// Looks up the item and reads its image inside a UI-thread callback. The result is set
        /// from within the lambda and read only after the await has completed.
        /// </summary>
        static internal async Task<byte[]> OpenDiagramAndGetImageAsync(string diagramId)
        {
            byte[]? result = null;
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(diagramId, out var dataItem))
                {
                    var dataType = dataItem.GetDataType();
                    switch (dataType)
                    {
                        case EnumDataType.Diagram:
                            // Diagrams are looked up by their Id, while tables and matrices pass
                            // the whole item.
                            if (ProductImageService.Instance().TryGetImageOfDiagram(dataItem.Id, out var img))
                            {
                                // The image is cast to an Avalonia Bitmap and saved into memory;
                                // ToArray copies the buffer before the stream is disposed.
                                using (var memoryStream = new MemoryStream())
                                {
                                    (img as Avalonia.Media.Imaging.Bitmap)!.Save(memoryStream);
                                    result = memoryStream.ToArray();
                                }
                            }
                            break;
                        case EnumDataType.Table:
                        case EnumDataType.Matrix:
                            if (ProductImageService.Instance().TryGetImageOfTableMatrix(dataItem, out var img1))
                            {
                                using (var memoryStream = new MemoryStream())
                                {
                                    (img1 as Avalonia.Media.Imaging.Bitmap)!.Save(memoryStream);
                                    result = memoryStream.ToArray();
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            });
            // A null result means no image was produced, and it becomes an empty array, which the
            // caller tests with Length > 0.
            return result ?? Array.Empty<byte>();
        }
    }
}
