namespace GARVELIO.MelveRel.API.Commands;

/// <summary>
/// 删除形状命令
/// </summary>
/// <param name="projectId">项目ID</param>
/// <param name="diagramId">图表ID</param>
/// <param name="shapeIds">要删除的形状ID列表</param>
public record RemoveCommand(
    string projectId, 
    string diagramId, 
    List<string> shapeIds
) : MediatR.IRequest<ApiResponse<bool>> 
{
    /// <summary>项目ID</summary>
    public string projectId { get; init; } = projectId;
    
    /// <summary>图表ID</summary>
    public string diagramId { get; init; } = diagramId;
    
    /// <summary>要删除的形状ID列表</summary>
    public List<string> shapeIds { get; init; } = shapeIds;
}
