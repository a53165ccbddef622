using MelveRel.DiagramMap.Core.Common;

namespace GARVELIO.MelveRel.API.Commands;

/// <summary>
/// 自动布局命令
/// </summary>
/// <param name="projectId">项目ID</param>
/// <param name="diagramId">图表ID</param>
/// <param name="layoutType">布局方向类型</param>
public record AutoLayoutCommand(
    string projectId, 
    string diagramId, 
    LayoutDirectionType layoutType
) : MediatR.IRequest<ApiResponse<bool>> 
{
    /// <summary>项目ID</summary>
    public string projectId { get; init; } = projectId;
    
    /// <summary>图表ID</summary>
    public string diagramId { get; init; } = diagramId;
    
    /// <summary>布局方向类型</summary>
    public LayoutDirectionType layoutType { get; init; } = layoutType;
}
