namespace GARVELIO.MelveRel.API.Commands;

/// <summary>
/// 显示元素的所有端口
/// </summary>
/// <param name="projectId">项目ID</param>
/// <param name="diagramId">图表ID</param>
/// <param name="shapeId">形状ID</param>
public record ShowAllPortsCommand(
    string projectId, 
    string diagramId, 
    string shapeId
) : MediatR.IRequest<ApiResponse<bool>> 
{
    /// <summary>项目ID</summary>
    public string projectId { get; init; } = projectId;
    
    /// <summary>图表ID</summary>
    public string diagramId { get; init; } = diagramId;
    
    /// <summary>形状ID</summary>
    public string shapeId { get; init; } = shapeId;
}
