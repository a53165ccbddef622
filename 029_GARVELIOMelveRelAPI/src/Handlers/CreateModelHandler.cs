/*
 * Handles a MediatR command that creates a non-relational data item under an existing parent in
 * the current work and returns a DataModel that describes it. The request's project id is checked
 * against the loaded project and the parent's existence is checked first. The item is then created
 * on the Avalonia UI thread by the creation service selected from the request's meta class. The
 * model's type, icon and diagram flag come from either the customization's target schema or a
 * custom diagram for the item's schema. Requested stereotypes are then attached and the project is
 * marked changed.
 */
using System.Diagnostics.Metrics;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using Avalonia.Threading;
using MediatR;
using Serilog;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 创建模型
    /// </summary>
    public class CreateModelHandler : IRequestHandler<CreateModelCommand, ApiResponse<DataModel>>
    {
        /// <summary>
        /// Checks run in a fixed order (project, parent, creation), and each failure returns at
        /// once with its own code, so nothing is created for a wrong project or a missing parent.
        /// </summary>
        public async Task<ApiResponse<DataModel>> Handle(CreateModelCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // With no project loaded, ProjectInstance?.Key is null, so any non-null projectId
                // fails this comparison and gets code 1001.
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<DataModel>.Error("", 1001));
                }
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.parentId, out DataItem parentItem))
                {
                    return await Task.FromResult(ApiResponse<DataModel>.Error("", 2000));
                }

                // Invoke blocks this thread until CreateNew has run on the UI thread and returns
                // its item, so dataItem is ready on the next line.
                var dataItem = Avalonia.Threading.Dispatcher.UIThread.Invoke(()=> {
                    return DataCreationService.GetService<INonRelationalDataCreation>(request.metaClass.ToSchemaId()).CreateNew(request.parentId, "", LogicalMark.NewMark);
                });

                if (dataItem != null)
                {
                    var model = new DataModel()
                    {
                        Id = dataItem.Id,
                        Name = dataItem.Value,
                        OwnerId = request.parentId,
                        ProjectId = request.projectId,
                    };
                    // A customization entry for the schema takes precedence, and the custom
                    // diagram lookup runs only when there is none. If the customization's target
                    // schema isn't found, Type and Icon stay unset.
                    if (SingleApp.Instance().CurrentWork!.TryGetCustomizationItem(dataItem.SchemaId, out var custom))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(custom.CustomizationTarget[0], out var target)
                            && target != null)
                        {
                            var schemaData = target as SchemaDataItem;
                            // An empty schema icon leaves model.Icon unchanged instead of blanking
                            // it.
                            if (!string.IsNullOrEmpty(schemaData.Icon))
                            {
                                model.Icon = schemaData.Icon;
                            }
                            model.Type = schemaData.NameAs;
                            model.IsDiagram = false;
                        }
                    }
                    else
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out MetaDiagram diagram))
                        {
                            model.IsDiagram = true;
                            model.Type = diagram.Caption;
                            model.Icon = diagram.Icon;
                        }
                    }
                    // The result of each attach is ignored, so a stereotype that fails to attach
                    // neither stops the rest nor changes the success response.
                    foreach (var stereo in request.applyStereotypes) { 
                        SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(dataItem, stereo.ToStereotypeId());
                    }
                    CommFunc.MarkProjectChanged();
                    return await Task.FromResult(ApiResponse<DataModel>.Success(model, "success"));
                }
                else
                {
                    return await Task.FromResult(ApiResponse<DataModel>.Error("", 2011));
                }

            }
            catch (Exception e)
            {
                // The exception message is both logged and returned to the caller with code 500.
                APISysLog.Output(APILogType.Error, "创建模型错误: " + e.Message);
                return await Task.FromResult(ApiResponse<DataModel>.Error("服务异常:" + e.Message, 500));
            }
        }
    }
}
