/*
 * MediatR handlers that let API requests change the diagram open in the editor: showing or hiding
 * a shape's ports, showing its relations, laying out a diagram automatically, and dropping a model
 * item onto a diagram. Each handler first compares the request's project id with the key of the
 * project held by DataStorageService. It then looks up the diagram item in SingleApp's current
 * work and gets the diagram view through CommFunc.GetCurrentDiagram, and most handlers also find
 * the target element by id. The visual change runs through Dispatcher.UIThread.Invoke, so editor
 * objects are touched only on the Avalonia UI thread. Expected failures return ApiResponse errors
 * carrying ErrorCode values, and exceptions are logged and returned with code 500.
 */
using System.Collections.Concurrent;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Threading;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using Avalonia;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.Extend;
using System.Windows.Input;
using System;
using MelveRel.DiagramMap.Core.Interface;

namespace GARVELIO.MelveRel.API.Handlers;
/// <summary>
/// Makes every port of one shape on a diagram visible.
/// </summary>
public class ShowAllPortsHandlers : IRequestHandler<ShowAllPortsCommand, ApiResponse<bool>>
{
   public async Task<ApiResponse<bool>> Handle(ShowAllPortsCommand request, CancellationToken cancellationToken)
   {
        try
        {
            // The Key is read with ?., so when no project is open it is null and a request naming
            // a project fails with PrjIDErr.
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PrjIDErr));
            }
            // An unknown diagram id returns ModelIDErr.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.diagramId, out DataItem item))
            {
                var diagram = CommFunc.GetCurrentDiagram(item);

                // Find takes the first element whose ID equals the requested shape id, or null if
                // none matches.
                var shape = diagram.GetAllElement(false).Find(a => request.shapeId == a.ID);
               
                if (shape != null)
                {
                    // The shape's attached data item is needed because its id is passed to
                    // DisplayAllPorts; a shape without one returns ShowPortFail.
                    if (shape.TryGetDataItem(out DataItem shapeData))
                    {
                        // Invoke blocks until the UI work has finished, so Success is returned
                        // only afterwards, and an exception raised there reaches the catch below.
                        Dispatcher.UIThread.Invoke(() =>
                        {
                            CommonShowHideService.Instance().DisplayAllPorts(shape as IShape, shapeData.Id);
                        });
                        return await Task.FromResult(ApiResponse<bool>.Success(true));
                    }
                    else
                    {
                        return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ShowPortFail));
                    }
                }
                else
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ShapeIDErr));
                }
            }
            else
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
            }
        }
        catch (Exception ex)
        {
            APISysLog.Output(APILogType.Error, $"ShowAllPorts 错误: {ex.Message}");
           // The exception text goes back to the caller in the message, paired with code 500.
           return await Task.FromResult(ApiResponse<bool>.Error($"显示端口异常:{ex.Message}", 500));
        }
    }
}
/// <summary>
/// Hides every port of one shape; unlike showing ports, no data item is required.
/// </summary>
public class HideAllPortsHandlers : IRequestHandler<HideAllPortsCommand, ApiResponse<bool>>
{
    public async Task<ApiResponse<bool>> Handle(HideAllPortsCommand request, CancellationToken cancellationToken)
    {
        try
        {
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PrjIDErr));
            }

            if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.diagramId, out DataItem item))
            {
                var diagram = CommFunc.GetCurrentDiagram(item);

                var shape = diagram.GetAllElement(false).Find(a => request.shapeId == a.ID);
           
                if (shape != null)
                {
                     Dispatcher.UIThread.Invoke(() =>
                    {
                        CommonShowHideService.Instance().HideAllPorts(shape as IShape);
                    });
                    return await Task.FromResult(ApiResponse<bool>.Success(true));
                }
                else
                {
                    // A missing shape is reported here with ModelIDErr.
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
                }
            }
            else
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
            }
        }
        catch (Exception ex)
        {
            APISysLog.Output(APILogType.Error, $"ShowAllPorts 错误: {ex.Message}");
           return await Task.FromResult(ApiResponse<bool>.Error($"显示端口异常:{ex.Message}", 500));
        }
    }
}
/// <summary>
/// Asks CommonShowHideService to display the relations of one shape on a diagram.
/// </summary>
public class ShowRelationEdgeHandlers : IRequestHandler<ShowRelationEdgeCommand, ApiResponse<bool>>
{
    public async Task<ApiResponse<bool>> Handle(ShowRelationEdgeCommand request, CancellationToken cancellationToken)
    {
        try
        {
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PrjIDErr));
            }

            if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.diagramId, out DataItem item))
            {
                var diagram = CommFunc.GetCurrentDiagram(item);

                // Same lookup as for ports: the first element with a matching ID, or null.
                var shape = diagram.GetAllElement(false).Find(a => request.shapeId == a.ID);
               
                if (shape != null)
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        CommonShowHideService.Instance().DisplayRelations(shape);
                    });
                    return await Task.FromResult(ApiResponse<bool>.Success(true));
                }
                else
                {
                    // A missing shape is reported as ModelIDErr, the same code as an unknown
                    // diagram.
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
                }
            }
            else
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
            }
        }
        catch (Exception ex)
        {
            APISysLog.Output(APILogType.Error, $"ShowAllPorts 错误: {ex.Message}");
           return await Task.FromResult(ApiResponse<bool>.Error($"显示端口异常:{ex.Message}", 500));
        }
    }
}
/// <summary>
/// Rearranges a whole diagram; no shape lookup is involved.
/// </summary>
public class AutoLayoutHandlers : IRequestHandler<AutoLayoutCommand, ApiResponse<bool>>
{
    public async Task<ApiResponse<bool>> Handle(AutoLayoutCommand request, CancellationToken cancellationToken)
    {
        try
        {
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PrjIDErr));
            }
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.diagramId, out DataItem item))
            {
                var diagram = CommFunc.GetCurrentDiagram(item);
                // layoutType is passed unchanged to OrganizationLayout, and the call blocks until
                // the layout has run on the UI thread.
                Dispatcher.UIThread.Invoke(() =>
                {
                    diagram.OrganizationLayout(request.layoutType);
                });

                return await Task.FromResult(ApiResponse<bool>.Success(true));
            }
            else
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
            }
        }
        catch (Exception ex)
        {
            APISysLog.Output(APILogType.Error, $"AutoLayout 错误: {ex.Message}");
           return await Task.FromResult(ApiResponse<bool>.Error($"自动排布异常:{ex.Message}", 500));
        }
    }
}
/// <summary>
/// Drops a model item onto a diagram at a point, optionally onto an existing shape.
/// </summary>
public class TreeDropHandlers : IRequestHandler<TreeDropCommand, ApiResponse<bool>>
{
    public async Task<ApiResponse<bool>> Handle(TreeDropCommand request, CancellationToken cancellationToken)
    {
        try
        {
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.PrjIDErr));
            }
            // The model item is resolved before the diagram, so an unknown model and an unknown
            // diagram both return ModelIDErr, with the model checked first.
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.modelId, out DataItem dataItem))
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
            }
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.diagramId, out DataItem item))
            {
                var diagram = CommFunc.GetCurrentDiagram(item);
                IElement shape = null;
                // The shape id is optional: if it is null or empty, shape stays null and DragDrop
                // receives null. A non-empty id that matches no element returns ShapeIDErr.
                if(!string.IsNullOrEmpty(request.shapeId))
                {
                    shape = diagram.GetAllElement(false).Find(a => request.shapeId == a.ID);
                    if(shape == null)
                    {
                        return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ShapeIDErr));
                    }
                }
                
                // Invoke returns the bool from DragDrop on the UI thread; true becomes Success and
                // false becomes DragDropFail.
                var flag = Dispatcher.UIThread.Invoke(() =>
                {
                    // The request's coordinates are copied into an Avalonia.Point, so a point of X
                    // 120 and Y 80 becomes new Point(120, 80).
                    return  GlobalInterfaceController.Instance().DiagramOperate.DragDrop(dataItem, shape, new Avalonia.Point(request.point.X, request.point.Y));
                });
                if(flag)
                {
                    return await Task.FromResult(ApiResponse<bool>.Success(true));

                }
                else
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.DragDropFail));
                }
                
            }
            else
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", ErrorCode.ModelIDErr));
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one thrown inside the UI-thread call, is logged and
            // returned with code 500.
            APISysLog.Output(APILogType.Error, $"TreeDrop 错误: {ex.Message}");
           return await Task.FromResult(ApiResponse<bool>.Error($"拖拽至画布异常:{ex.Message}", 500));
        }
    }
}
