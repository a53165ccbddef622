/*
 * Answers MediatR project requests by reading the shared singletons DataStorageService,
 * SwitchProjectsService and SingleApp, and wraps each result in ApiResponse. The active project
 * held by DataStorageService is the reference point. The view, merge and remove handlers compare
 * the request's projectId with its Key and return error 1001 on a mismatch. The list handler uses
 * its ModzipPath to pick which entry reads the live instance. Handlers work synchronously and
 * return completed tasks; an exception inside a handler's try block becomes a 500 response
 * carrying the message.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Threading;
using MediatR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// Builds a ProjectDto for the currently active project. It needs both the instance and its
    /// ProjectService; if either is null it returns error 1003.
    /// </summary>
    public class ActiveHandlers : IRequestHandler<ActiveCommand, ApiResponse<ProjectDto>>
    {
        public async Task<ApiResponse<ProjectDto>> Handle(ActiveCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var projectInstance = DataStorageService.Instance().ProjectInstance;
                if (projectInstance != null && projectInstance.ProjectService != null)
                {
                    // DirPath is derived from FilePath, e.g. /data/demo/model.file gives
                    // /data/demo. The two times are the ToString output of CreateTime and
                    // ModifyTime.
                    var project = new ProjectDto
                    {
                        Id = projectInstance.Key,
                        Name = projectInstance.ProjectService.ProjectName,
                        DirPath = Path.GetDirectoryName(projectInstance.ProjectService.FilePath),
                        FullPath = projectInstance.ProjectService.FilePath,
                        CreateTime = projectInstance.ProjectService.CreateTime.ToString(),
                        UpdateTime = projectInstance.ProjectService.ModifyTime.ToString()
                    };

                    // Description is filled only when the project's Key resolves to a DataItem in
                    // the current work and that item has a "To Do" property; otherwise it keeps
                    // its default.
                    DataProperty dataProperty = null;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, project.Id, out DataItem projectDataItem)
                        && ExtendMethodService.TryGetDataProperty(projectDataItem, "To Do", out dataProperty))
                    {
                        project.Description = dataProperty.Value;
                    }
                    // Online is set only in online mode; other modes leave the default value.
                    if (DataStorageService.Instance().ProjectMode == ProjectMode.Online)
                    {
                        project.Online = true;
                    }
                    return await Task.FromResult(ApiResponse<ProjectDto>.Success(project, "success"));
                }
                else
                {
                    return await Task.FromResult(ApiResponse<ProjectDto>.Error("", 1003));
                }
            }
            catch (Exception ex)
            {
                return await Task.FromResult(ApiResponse<ProjectDto>.Error($"获取当前激活工程数据异常:{ex.Message}", 500));
            }
        }
    }

    /// <summary>
    /// Lists every entry in SwitchProjectsService's dictionary, in its enumeration order, as one
    /// ProjectDto each. An empty dictionary yields an empty list with success.
    /// </summary>
    public class ListHandlers : IRequestHandler<ListCommand, ApiResponse<List<ProjectDto>>>
    {
        public async Task<ApiResponse<List<ProjectDto>>> Handle(ListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                List<ProjectDto> projects = new List<ProjectDto>();

                var Projects = SwitchProjectsService.Instance().DictionaryProjects;

                foreach (var item in Projects)
                {
                    // The entry whose key equals the active ModzipPath is described from
                    // DataStorageService's live ProjectInstance, but its Caption still comes from
                    // the dictionary entry.
                    if (item.Key == DataStorageService.Instance().ModzipPath)
                    {
                        var projectInstance = DataStorageService.Instance().ProjectInstance;
                        // With a null instance, the ?. chains make Id and both times null, and
                        // Path.GetDirectoryName(null) returns null, so the entry is still listed.
                        // A non-null instance whose ProjectService is null would throw and turn
                        // the whole list into a 500.
                        var project = new ProjectDto
                        {
                            Id = projectInstance?.Key,
                            Name = item.Value.Caption,
                            DirPath = Path.GetDirectoryName(projectInstance?.ProjectService.FilePath),
                            FullPath = DataStorageService.Instance().ModzipPath,
                            CreateTime = projectInstance?.ProjectService.CreateTime.ToString(),
                            UpdateTime = projectInstance?.ProjectService.ModifyTime.ToString()
                        };
                        projects.Add(project);
                    }
                    else
                    {
                        // Other entries use their own stored instance and modzipPath.
                        var projectInstance = item.Value.ProjectInstance;
                        var project = new ProjectDto
                        {
                            Id = projectInstance?.Key,
                            Name = item.Value.Caption,
                            DirPath = Path.GetDirectoryName(projectInstance?.ProjectService.FilePath),
                            FullPath = item.Value.modzipPath,
                            CreateTime = projectInstance?.ProjectService.CreateTime.ToString(),
                            UpdateTime = projectInstance?.ProjectService.ModifyTime.ToString()
                        };
                        projects.Add(project);
                    }
                }
                return await Task.FromResult(ApiResponse<List<ProjectDto>>.Success(projects, "success"));
            }
            catch (Exception ex)
            {
                return await Task.FromResult(ApiResponse<List<ProjectDto>>.Error($"获取工程列表异常:{ex.Message}", 500));
            }
        }
    }

    /// <summary>
    /// Exports the active project's model view through ImportExportService when the request names
    /// that project.
    /// </summary>
    public class GetProjectViewHandlers : IRequestHandler<GetProjectViewCommand, ApiResponse<ModelView>>
    {
        public async Task<ApiResponse<ModelView>> Handle(GetProjectViewCommand request, CancellationToken cancellationToken)
        {
            // The id check sits outside the try, so it returns 1001 before any export runs. With
            // no active instance the Key compares as null, so only a null projectId gets past this
            // check.
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<ModelView>.Error("", 1001));
            }

            try
            {
                var modelView = new ImportExportService().TryExportModelViewForORM();

                if (modelView != null)
                {
                    return await Task.FromResult(ApiResponse<ModelView>.Success(modelView, "success"));
                }
                else
                {
                    // A null export result is reported as error 1002 rather than as an empty
                    // success.
                    return await Task.FromResult(ApiResponse<ModelView>.Error("", 1002));
                }
            }
            catch (Exception ex)
            {
                return await Task.FromResult(ApiResponse<ModelView>.Error($"获取工程模型异常:{ex.Message}", 500));
            }
        }
    }

    public class MergeProjectHandlers : IRequestHandler<MergeCommand, ApiResponse<bool>>
    {
        public async Task<ApiResponse<bool>> Handle(MergeCommand request, CancellationToken cancellationToken)
        {
            // Same active-project check as the view handler, also done before the try.
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
            }

            try
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", 1008));
            }
            catch (Exception ex)
            {
                return await Task.FromResult(ApiResponse<bool>.Error($"合并工程异常:{ex.Message}", 500));
            }
        }
    }

    /// <summary>
    /// Removes the listed shapes from a diagram of the active project, after the same projectId
    /// check.
    /// </summary>
    public class RemoveHandlers : IRequestHandler<RemoveCommand, ApiResponse<bool>>
    {
        public async Task<ApiResponse<bool>> Handle(RemoveCommand request, CancellationToken cancellationToken)
        {
            try
            {
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
                }

                // An unknown diagramId gives error 2000.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, request.diagramId, out DataItem diagramItem))
                {
                    Diagram diagram = CommFunc.GetCurrentDiagram(diagramItem);
                    // Where is lazy, so the filter over request.shapeIds runs when ToArray is
                    // called inside the UI-thread delegate, not here. Ids not found in the diagram
                    // are skipped.
                    IEnumerable<IElement> shapes = diagram.GetAllElement(false).Where(a => request.shapeIds.Contains(a.ID));

                    // Dispatcher.UIThread.Invoke blocks this request until the delegate has run on
                    // the UI thread, so success is returned only after the removal call.
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        GlobalInterfaceController.Instance().DiagramOperate.GetCurrentDiagram().RemoveElement(shapes.ToArray());
                    });
                    return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                }
                return await Task.FromResult(ApiResponse<bool>.Error("", 2000));
            }
            catch (Exception ex)
            {
                // Failures are logged as well as returned; no other handler here logs.
                APISysLog.Output(APILogType.Error, $"OpenDiagram 错误: {ex.Message}", null);
                return await Task.FromResult(ApiResponse<bool>.Error($"关闭建模图异常:{ex.Message}", 500));
            }
        }
    }
}
