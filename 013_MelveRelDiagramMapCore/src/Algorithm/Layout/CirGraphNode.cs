/*
 * Pairs a shape ID, fixed at construction, with a bounding rectangle that layout code may
 * reassign.
 */
using Avalonia;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout
{
    /// <summary>
    /// 环形布局的节点：图形ID与其外接矩形
    /// </summary>
    public class CirGraphNode
    {
        public CirGraphNode(string id)
        {
            ID = id;
        }

        public string ID { get; }

        public Rect Bound { get; set; }
    }
}
