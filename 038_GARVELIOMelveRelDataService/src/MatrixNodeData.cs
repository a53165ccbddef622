/*
 * Plain data holder pairing a type text with a name for a matrix node.
 */
namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 矩阵行/列节点数据：按元素类型（SchemaId）和名称排序
    /// </summary>
    public class MatrixNodeData
    {
        public string Type { get; set; }

        public string Name { get; set; }
    }
}
