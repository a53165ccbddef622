using GARVELIO.MelveRel.API.Dto;

namespace GARVELIO.MelveRel.API.Commands;

/// <summary>
/// 树视图拖放操作命令（创建/移动形状）
/// </summary>
/// <param name="projectId">项目ID</param>
/// <param name="modelId">模型ID</param>
/// <param name="diagramId">图表ID</param>
/// <param name="shapeId">形状ID</param>
/// <param name="point">拖放位置坐标</param>
public record TreeDropCommand(
    string projectId, 
    string modelId, 
    string diagramId, 
    string shapeId, 
    PointDto point
) : MediatR.IRequest<ApiResponse<bool>> 
{
    /// <summary>项目ID</summary>
    public string projectId { get; init; } = projectId;
    
    /// <summary>模型ID</summary>
    public string modelId { get; init; } = modelId;
    
    /// <summary>图表ID</summary>
    public string diagramId { get; init; } = diagramId;
    
    /// <summary>形状ID</summary>
    public string shapeId { get; init; } = shapeId;
    
    /// <summary>拖放位置坐标</summary>
    public PointDto point { get; init; } = point;
}
