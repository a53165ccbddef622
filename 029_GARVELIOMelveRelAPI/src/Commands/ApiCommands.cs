/*
 * Declares the MediatR request records behind the openApi endpoints, grouped into project, model
 * and action operations. Each record's type argument fixes the ApiResponse payload that its
 * handler must return, and a controller sends it through IMediator either as built from the query
 * or exactly as bound from the request body. Positional parameters become both the constructor
 * arguments and the property names, such as projectId, that request data binds to.
 */
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.API.Commands;

// 工程
public record ActiveCommand() : MediatR.IRequest<ApiResponse<ProjectDto>>;
/// <summary>
/// Takes no arguments, so sending it lists every project with no filter.
/// </summary>
public record ListCommand() : MediatR.IRequest<ApiResponse<List<ProjectDto>>>;
/// <summary>
/// Built from the projectId query value in ProjectController rather than read from a body.
/// </summary>
public record GetProjectViewCommand(string projectId) : MediatR.IRequest<ApiResponse<ModelView>>;
public record MergeCommand(string projectId) : MediatR.IRequest<ApiResponse<bool>>;
public record OpenProjectCommand(string path) : MediatR.IRequest<ApiResponse<string>>;
/// <summary>
/// projectType travels as a plain int here; nothing in this record limits its range.
/// </summary>
public record CreateProjectCommand(string name, string path, int projectType) : MediatR.IRequest<ApiResponse<bool>>;
public record SaveProjectCommand(string projectId) : MediatR.IRequest<ApiResponse<bool>>;
public record CloseProjectCommand(string projectId) : MediatR.IRequest<ApiResponse<bool>>;

// 模型
public record OpenDiagramCommand(string projectId, string diagramId) : MediatR.IRequest<ApiResponse<string>>;
public record CloseDiagramCommand(string projectId, string diagramId) : MediatR.IRequest<ApiResponse<bool>>;
/// <summary>
/// One path serves every id in diagramIds, so a single call exports several diagrams.
/// </summary>
public record ExportImageCommand(string projectId, List<string> diagramIds, string path) : MediatR.IRequest<ApiResponse<bool>>;
public record LocateCommand(string projectId, string modelId) : MediatR.IRequest<ApiResponse<bool>>;
/// <summary>
/// parentId places the new model in the tree; applyStereotypes may hold several names to apply at
/// creation.
/// </summary>
public record CreateModelCommand(string projectId, string parentId, string metaClass, List<string> applyStereotypes) : MediatR.IRequest<ApiResponse<DataModel>>;
public record DeleteModelCommand(string projectId, List<string> modelIds) : MediatR.IRequest<ApiResponse<bool>>;
public record UpdateModelNameCommand(string projectId, string modelId, string newName) : MediatR.IRequest<ApiResponse<bool>>;
public record GetModelPropertyListCommand(string projectId, string modelId) : MediatR.IRequest<ApiResponse<Dictionary<string, string>>>;
public record GetChildrenListCommand(string projectId, string modelId) : MediatR.IRequest<ApiResponse<ModelView>>;
/// <summary>
/// Used like the others despite lacking the Command suffix; it answers the model as a DataModel.
/// </summary>
public record GetModelInfo(string projectId, string modelId) : MediatR.IRequest<ApiResponse<DataModel>>;
public record CreateRelationCommand(string projectId, string sourceId, string targetId, string metaClass, List<string> stereotype, string value) : MediatR.IRequest<ApiResponse<DataModel>>;
public record GetConnectorBindingItemFlowsCommand(string projectId, string connectorId) : MediatR.IRequest<ApiResponse<List<DataModel>>>;
public record GetGenerationsCommand(string projectId, string modelId) : MediatR.IRequest<ApiResponse<DataRelationView>>;
/// <param name="direction">1 输入，2 输出，3 全部</param>
public record GetRelationshipModelCommand(string projectId, string modelId, int direction, List<string> relationType) : MediatR.IRequest<ApiResponse<DataRelationView>>;
/// <summary>
/// Answers a list, so several models with matching names can come back at once.
/// </summary>
public record SearchByNameCommand(string projectId, string name) : MediatR.IRequest<ApiResponse<List<DataModel>>>;
public record GetShapesByModelCommand(string projectId, string modelId) : MediatR.IRequest<ApiResponse<List<object>>>;
/// <summary>
/// filePath comes first here but last in ExportExcelCommand, so positional construction must follow
/// each record's own order.
/// </summary>
public record ImportRequirementCommand(string filePath, string projectId, string modelId) : MediatR.IRequest<ApiResponse<bool>>;
public record UpdateRequirementIdCommand(string projectId, string modelId, string newId) : MediatR.IRequest<ApiResponse<bool>>;
public record GetRootCommand(string projectId) : MediatR.IRequest<ApiResponse<DataModel>>;

// 动作
public record ExportXmiCommand(string filePath, string projectId, List<string> instanceIds, bool isExportRelation) : MediatR.IRequest<ApiResponse<bool>>;
/// <summary>
/// Exports a single model, named by modelId, to filePath; the bool reports the outcome.
/// </summary>
public record ExportExcelCommand(string projectId, string modelId, string filePath) : MediatR.IRequest<ApiResponse<bool>>;
