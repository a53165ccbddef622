namespace GARVELIO.MelveRel.Tree;

/// <summary>
/// 图表数据（按图表或包的 Id 存放的图表记录）
/// </summary>
public class DiagramData
{
    public string Name { get; set; }
    public string DiagramId { get; set; }
    public string CreateId { get; set; }
    public string OwnerId { get; set; }
}

/// <summary>
/// 图表数据访问：经 DataAccessService 取得；粘贴包时用它把图表记录改到新 Id 下
/// </summary>
public interface IDiagramDataVisit
{
    bool TryGetData(string id, out DiagramData data);

    void AddData(string id, DiagramData data);
}
