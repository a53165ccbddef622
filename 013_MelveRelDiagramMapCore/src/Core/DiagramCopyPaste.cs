/*
 * Keeps a process-wide clipboard of cloned diagram elements and pastes those clones into a
 * diagram. Copy gathers the selected shapes, the shapes attached beneath them, the lines among
 * them and their texts. It keeps only what each shape allows to be copied and stores one clone per
 * original ID in a shared static map. Paste swaps each stored entry for its Clone() and records
 * the clones' geometry. Inside one command set it then empties IDs, rewires attach and line-end
 * references to the clones, shifts coordinates toward the drop point and adds the clones through a
 * PasteElementCommand. Last, it rekeys the map by the pasted IDs so that a later Paste works from
 * them.
 */
using Avalonia;
using Newtonsoft.Json;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Core.Model;
using Avalonia.Controls;
namespace MelveRel.DiagramMap.Core.Core
{
    public class DiagramCopyPaste
    {
        /// <summary>
        /// Shared clipboard for every diagram, keyed by the ID of the element each clone was taken
        /// from; after a Paste the keys are the IDs of the pasted clones instead (see ResetKey).
        /// </summary>
        private static Dictionary<string, CopyMapElementInfo> m_cpyMapElems = new Dictionary<string, CopyMapElementInfo>();

        /// <summary>
        /// Diagram whose selection the last Copy read; the helper methods that fill the lists read
        /// it instead of taking a parameter.
        /// </summary>
        private static Diagram? m_cpyDgm = null;
        /// <summary>
        /// Diagram receiving the current Paste; set before any helper that reads it runs.
        /// </summary>
        private static Diagram? m_pstDgm = null;
        /// <summary>
        /// Drop point of the current Paste; ExtendClass.EmptyPoint here makes GetDeltaPoint fall
        /// back to a fixed offset.
        /// </summary>
        private static Point m_downPoint = new Point();
        /// <summary>
        /// One record per clone, taken before IDs and coordinates change, so ResetPointCoord can
        /// still see where a shape started.
        /// </summary>
        private static List<CopyOriRecord> m_recordOriElems = new List<CopyOriRecord>(); 
        /// <summary>
        /// Empties only the clipboard map; the source diagram reference is left as it was.
        /// </summary>
        public static void ClearCopy()
        {
            m_cpyMapElems?.Clear();
        }
        /// <summary>
        /// 复制，2024.10.13
        /// 1、所有孩子都拷贝，
        /// 2、连接线都要拷贝，只有起始连接点为空的不拷贝
        /// 3、单独存放文本
        /// 
        /// 1、复制孩子
        /// 2、复制连接线，（需要判断的是，只有起始连接点或者终止连接点存在才复制，否则不复制）
        /// 3、孩子为Port或者连接点为Port，不复制
        /// </summary>
        public static void Copy(Diagram? cpyDgm)
        {
            // A new Copy always replaces the whole clipboard, even when the checks below then
            // return with nothing collected.
            ClearCopy();
            m_cpyDgm = cpyDgm;
            if (m_cpyDgm.Selections.Length == 0) return;
            List<IShape> shapes = new List<IShape>();
            //所有选中形状
            FillSelecedShapeTextToList(shapes);
            //附带的子形状
            FillAttachedShapeToList(shapes, shapes.ToArray());

            //只有允许被复制的元素，才能真正被复制
            var copyableShapes = FilterCpyShapeMapElems(shapes);
            // When no shape passes FilterCpyShapeMapElems, the clipboard stays empty, and lines or
            // texts are not collected on their own.
            if (copyableShapes.Count == 0) return;

            List<LineMeta> lines = new List<LineMeta>();
            //获取形状附带的连接线
            FillLineTextToList(copyableShapes, lines);
            List<ITextMeta> texts = new List<ITextMeta>();
            //填充文本
            FillTextToList(copyableShapes.ToArray(), lines.ToArray(), texts);
            //添加到复制列表中
            AddToCopyMapElemList(copyableShapes);
            // Order matters: shapes are added first, then lines, then texts, and an ID already
            // present is skipped, so the first entry stored under an ID is kept.
            AddToCopyMapElemList(lines);
            AddToCopyMapElemList(texts);
        }

        /// <summary>
        /// 获取选中的形状与文本，主要是，把与形状相连通的文本都找出来
        /// </summary>
        /// <param name="list">图形存放的列表</param>
        private static void FillSelecedShapeTextToList(List<IShape> list)
        {
            if (m_cpyDgm == null) return;
            list.Clear();
            // Lazy query over the selection; the FirstOrDefault below runs it again to look for a
            // selected parent.
            var shapes= m_cpyDgm.Selections.Where(s => s is IShape);
            // A shape whose parent is also selected is left out here on purpose:
            // FillAttachedShapeToList adds it later while walking down from that parent, so each
            // shape is only listed once.
            foreach (IShape shape in shapes) {
                //单独的文本
                if (shape is AloneText aloneText)
                {
                    list.Add(shape);
                }
                else if (shape is IPort) continue;//端口不加入
                else if (string.IsNullOrEmpty(shape.AttachID))
                {
                    //不附属其他形状的直接加入
                    list.Add(shape);
                }
                else
                {
                    //否则判断所有选中部分是否包含shape的AttachID，不包含，也加入
                    var s = shapes.FirstOrDefault(s => s.ID == shape.AttachID);
                    // The parent is not selected, so the child stands as a top-level item of the
                    // copy.
                    if (s == null)
                    {
                        list.Add(shape);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// 如果有附属于目标形状的子形状，则添加进来
        /// </summary>
        /// <param name="list">已有列表</param>
        /// <param name="trghShapes">目标形状</param>
        private static void FillAttachedShapeToList(List<IShape> list, IShape[] trghShapes)
        {
            // Collects this level's children to walk the next level down; the recursion stops on
            // the first level that yields none.
            List<ShapeMeta> tmpList = new List<ShapeMeta>();
            foreach (IShape shape in trghShapes)
            {
                // Children are cast to ShapeMeta in the loop below, so every attached element
                // returned here is expected to be one.
                var childList=shape.GetAttachElement(false);
                //取得所有孩子节点，将形状添加到list中
                foreach (ShapeMeta shpMeta in childList)
                {
                    tmpList.Add(shpMeta);
                    // Children already in the list are not added twice, but they still go into
                    // tmpList, so their own children are still visited.
                    if (!list.Contains(shpMeta))
                    {
                        list.Add(shpMeta);
                    }
                }
            }
            //如果还有节点就递归调用
            if (tmpList.Count > 0)
            {
                // Example: A is selected with child B, and B has child C. The first call adds B,
                // the second adds C, and the third finds no children and stops.
                FillAttachedShapeToList(list, tmpList.ToArray());
            }
        }

        /// <summary>
        /// 只保留允许被复制的形状
        /// </summary>
        /// <param name="shapes"></param>
        /// <returns></returns>
        private static List<IShape> FilterCpyShapeMapElems(List<IShape> shapes)
        {
            var copyableShapes=new List<IShape>();
            foreach (IShape shape in shapes)
            {
                // Each shape decides for itself, given the whole candidate list, so a shape's
                // answer can depend on which others are copied with it.
                if (m_cpyDgm != null && shape.AllowCopyMapElement(m_cpyDgm, shapes.ToArray()))
                    copyableShapes.Add(shape);
            }
            return copyableShapes;
        }
        /// <summary>
        /// 获取形状附带的连线
        /// </summary>
        /// <param name="shapes">形状列表</param>
        /// <param name="list">对应的线列表</param>
        private static void FillLineTextToList(List<IShape> shapes, List<LineMeta> list)
        {
            //额外的孩子元素，一般是被箭头附属的形状，要复制过来
            List<IElement> childLEMeta = new List<IElement>();
            for (int i = 0; i < shapes.Count; i++)
            {
                // j starts at i, so lines that run from a shape back to the same shape are also
                // asked for, and each unordered pair is visited once.
                for (int j = i; j < shapes.Count; j++)
                {
                    //形状之间的线直接加入
                    foreach (LineMeta item in shapes[i].GetLines(shapes[j]))
                    {
                        if (!list.Contains(item))
                        {
                            list.Add(item);
                            //孩子节点也加进来
                            var childEles=item.GetCascadeElements(shapes.ToArray(), null, CascadeElemOperType.Copy);
                            // Cascade elements of a copied line, mostly shapes attached to it, are
                            // gathered and merged after the loops.
                            if (childEles != null && childEles.Count>0)
                            {
                                childLEMeta.AddRange(childEles);
                            }
                        }
                    }
                }
                //与形状相连且另一端为空的线，如果被选中也加入
                foreach (var item in shapes[i].GetLines().Where(s => (s.GetSourceElement() == shapes[i] && s.GetTargetElement()==null)
                            || (s.GetTargetElement() == shapes[i]&&s.GetSourceElement()==null)))
                {
                    // A line that hangs loose at one end is copied only if the user selected it;
                    // the other lines of the shape are not taken.
                    if (m_cpyDgm != null&& m_cpyDgm.Selections.Contains(item)) childLEMeta.Add(item);
                }
            }
            //最后，将收集到的线和形状加入
            foreach (IElement element in childLEMeta)
            {
                // Shapes merged here are appended to the caller's copyableShapes list, so they are
                // cloned too, but the loops above have ended and their own lines are not
                // collected.
                if (element is LineMeta line && !list.Contains(line))
                    list.Add(line);
                else if(element is ShapeMeta shape && !shapes.Contains(shape))
                    shapes.Add(shape);
            }
        }

        /// <summary>
        /// Gathers free-standing texts from the selection and the texts owned by the collected
        /// shapes and lines; duplicates that reach the list are later dropped by ID in
        /// AddToCopyMapElemList.
        /// </summary>
        private static void FillTextToList(IShape[] shapes, ILine[] lines, List<ITextMeta> list)
        {
            if (m_cpyDgm == null) return;
            //填充单独文本
            foreach(var ta in m_cpyDgm.Selections)
            {
                // Only AloneText and NoteText texts are taken straight from the selection; texts
                // owned by shapes or lines come from their owners below.
                if(ta is ITextMeta textMeta && (textMeta.MapType == MapType.AloneText||textMeta.MapType == MapType.NoteText) && !list.Contains(textMeta))
                {
                    list.Add(textMeta);
                }
            }
            //填充形状的文本
            foreach (IShape shape in shapes)
            {
                // Only ShapeMeta shapes expose their texts here; an AloneText was already added as
                // a shape.
                if (shape is ShapeMeta shpMeta)
                    list.AddRange(shpMeta.GetAllTextMeta());
               
            }
            //连接线文本
            foreach (LineMeta line in lines)
            {
                list.AddRange(line.GetAllTextMeta());
            }
        }

        /// <summary>
        /// Stores a clone of each shape under the shape's original ID; a null clone is skipped
        /// without error.
        /// </summary>
        private static void AddToCopyMapElemList(List<IShape> list)
        {
            foreach (IShape shape in list)
            {
                // ID is the dictionary key, so an element that was reached twice is cloned only
                // once.
                if(m_cpyMapElems != null&&!m_cpyMapElems.ContainsKey(shape.ID))
                {
                    IElement? clone = shape.Clone();
                    if (clone != null) m_cpyMapElems.Add(shape.ID, new CopyMapElementInfo(shape.ID, clone));
                }
            }
        }
        /// <summary>
        /// Same as the shape overload, for lines.
        /// </summary>
        private static void AddToCopyMapElemList(List<LineMeta> list)
        {
            foreach (ILine line in list)
            {
                if (m_cpyMapElems != null && !m_cpyMapElems.ContainsKey(line.ID))
                {
                    IElement? clone = line.Clone();
                    if (clone != null) m_cpyMapElems.Add(line.ID, new CopyMapElementInfo(line.ID, clone));
                }
            }
        }
        /// <summary>
        /// Same as the shape overload, for texts; a text already stored as a shape keeps its first
        /// entry.
        /// </summary>
        private static void AddToCopyMapElemList(List<ITextMeta> list)
        {
            foreach (ITextMeta text in list)
            {
                if (m_cpyMapElems != null && !m_cpyMapElems.ContainsKey(text.ID))
                {
                    IElement? clone = text.Clone();
                    if(clone!=null) m_cpyMapElems.Add(text.ID, new CopyMapElementInfo(text.ID, clone));
                }
            }
        }

        /// <summary>
        /// 粘贴形状
        /// </summary>
        /// <param name="dgm">目标视图</param>
        /// <param name="downPt">获取的新的坐标</param>
        public static void Paste(Diagram dgm, Point downPt)
        {
            // A Paste with nothing copied leaves the diagram untouched, because the map is empty
            // and every loop below does nothing.
            if (dgm == null) return;
            if (m_cpyMapElems == null) return;

            //为了避免下面删除对象与临时对象为同一个，这里先拷贝一份或多份
            Dictionary<string, CopyMapElementInfo> cpyElemInfos = new Dictionary<string, CopyMapElementInfo>();
            foreach (var item in m_cpyMapElems)
            {
                // After this swap the map holds the results of Clone() under the same keys, and
                // all steps below change those entries, not the ones stored by Copy.
                cpyElemInfos.Add(item.Key, item.Value.Clone());
            }
            //清理
            m_cpyMapElems.Clear();
            //赋值
            foreach (KeyValuePair<string, CopyMapElementInfo> item in cpyElemInfos)
            {
                m_cpyMapElems.Add(item.Key, item.Value);
            }

            // A clipboard of exactly two entries where one is a port is not pasted at all;
            // FirstOrDefault on a dictionary returns a pair with a null Key when nothing matches.
            if (m_cpyMapElems.Count == 2)
            {
                if (m_cpyMapElems.FirstOrDefault(s => s.Value.CopiedElem is IPort).Key != null)
                    return;
            }

            // StoreOriElement and the helpers below read the target diagram from this field, so it
            // has to be set first.
            m_pstDgm = dgm;
            //复制之前先记录
            StoreOriElement( );

            // GetDeltaPoint reads m_downPoint and the stored clones, so it runs after both are set
            // and before any coordinate is moved.
            m_downPoint = downPt;
            Point deltaPoint = GetDeltaPoint();

            // Opens the command set that EndCommandSet closes at the end of this method; every
            // step in between belongs to it.
            m_pstDgm.BeginCommandSet();

            //给复制元素重新赋值ID
            AssginMapElementIDToEmpty();

            //处理关系
            ReBuildIDRelation();

            //坐标的处理
            ResetPointCoord(deltaPoint);

            //id对应文件中的id
            Dictionary<string, string> idToOriIdDict = new Dictionary<string, string>();
            // Maps each clone's current ID to the ID it was copied from; Dictionary.Add throws on
            // a repeated key, so the clone IDs must be distinct here.
            foreach (KeyValuePair<string, CopyMapElementInfo> kvPair in m_cpyMapElems)
            {
                idToOriIdDict.Add(kvPair.Value.CopiedElem.ID, kvPair.Key);
            }

            // The clones themselves are added to the diagram, so later changes to these objects
            // reach the pasted elements.
            PasteElementCommand addElements = new PasteElementCommand(m_pstDgm, m_cpyMapElems.Select(s => s.Value.CopiedElem).ToArray(), idToOriIdDict);
            m_pstDgm.ExecuteCommand(addElements);
            //添加后就调用PastedElement，主要是子孩子的一些后续关系处理
            foreach (KeyValuePair<string, CopyMapElementInfo> cpyElem in m_cpyMapElems)
            {
                //修改增加到图纸上的状态标志字段
                var genElem = m_pstDgm.GetElement(cpyElem.Value.CopiedElem.ID);
                // A clone that the command did not place in the diagram is skipped, so its
                // PastedElement never runs.
                if (genElem == null)
                {
                    continue ;
                }
                 
                genElem.PastedElement(m_pstDgm);
            }
            // Line texts have their border points recomputed only after every element is in the
            // diagram, since a line's ends may sit on shapes pasted in the same step.
            foreach (LineMeta line in m_cpyMapElems.Select(s => s.Value.CopiedElem).Where(s => s is LineMeta).Cast<LineMeta>())
            {
                line.ResetAllTextMetasBorderPoints(m_pstDgm, true);
            }

            // Rekeying by the pasted IDs lets a second Paste treat these clones as the originals
            // and rewire references to them in the same way.
            ResetKey();
            m_pstDgm.ExpandDiagram();
            // Closes the command set opened before the ID changes.
            m_pstDgm.EndCommandSet();
        }

        /// <summary>
        /// Records every clone before its ID and coordinates change; ResetPointCoord looks a record
        /// up by object reference, not by ID.
        /// </summary>
        private static void StoreOriElement( )
        {
            m_recordOriElems.Clear();
            if(m_cpyMapElems != null)
            {
                foreach (var item in m_cpyMapElems)
                {
                    m_recordOriElems.Add(new CopyOriRecord(item.Value.CopiedElem));
                }
            }
        }
        /// <summary>
        /// 将复制的组件ID全部设置为空，然后创建新ID
        /// </summary>
        private static void AssginMapElementIDToEmpty()
        {
            // Both the clipboard and the target diagram are needed; without a target the clones
            // keep their old IDs.
            if (m_cpyMapElems == null || m_pstDgm == null) return;
            foreach (KeyValuePair<string, CopyMapElementInfo> kvPair in m_cpyMapElems)
            {
                // Every clone gets an empty ID and the target's DiagramID, so nothing it carries
                // still names the source element.
                kvPair.Value.CopiedElem.ID = string.Empty;
                kvPair.Value.CopiedElem.DiagramID = m_pstDgm.DiagramID;

                // Owner-to-text links are dropped here and rebuilt in ReBuildIDRelation, once both
                // the owner and its main text are known among the clones.
                if (kvPair.Value.CopiedElem is ITextOper textOper)
                {
                    textOper.TextMeta = null;
                }
            }

        }

        /// <summary>
        /// 重新构建id关系
        /// </summary>
        private static void ReBuildIDRelation()
        {
            if (m_cpyMapElems == null) return;
            // Points are read while attach IDs still name the originals, since GetCopyElemPonits
            // checks AttachID before it is rewritten below.
            Point[] srcPts = GetCopyElemPonits();

            foreach (var kvPair in m_cpyMapElems)
            {
                //处理形状
                if (kvPair.Value.CopiedElem is IShape shape)
                {
                    // References are looked up by dictionary key, which at this point is still the
                    // original ID, and rewritten to the matching clone's ID.
                    UpdateShapeAttachID(shape);
                }
                else if (kvPair.Value.CopiedElem is ILine line)
                {
                    UpdateLineSrcAndTrgID(line);
                }
            }

            //如果是单独复制关节且含有同步点
            if (srcPts.IsNotEmpty())  SetPointToCopyElem(srcPts);

            // Each mapping pairs a clone with the key it was stored under, the ID it replaces.
            List<ElementIDMapping> idMappings = new List<ElementIDMapping>();
            foreach (var kvPair in m_cpyMapElems)
            {
                idMappings.Add(new ElementIDMapping(kvPair.Value.CopiedElem, kvPair.Key));
            }
            foreach (var kvPair in m_cpyMapElems)
            {
                var ele = kvPair.Value.CopiedElem;
                // Only main texts are joined back to their owner, found among the clones as the
                // one whose current ID equals the text's AttachID.
                if (ele is ITextMeta textMeta && textMeta.TextType == TextMetaType.Main)
                {
                    var ownerKvPair = m_cpyMapElems.FirstOrDefault(s => s.Value.CopiedElem.ID == textMeta.AttachID);
                    if (ownerKvPair.Value != null && ownerKvPair.Value.CopiedElem is ITextOper textOper)
                    {
                        textOper.TextMeta = textMeta;
                    }
                }
            }

            // Every clone gets the full mapping, so it can update any other IDs it holds that the
            // steps above do not handle.
            foreach (var kvPair in m_cpyMapElems)
            {
                kvPair.Value.CopiedElem.IDChangedWhenCopyPaste(idMappings.ToArray());
            }
        }
        /// <summary>
        /// 获取第2个，所选复制元素的坐标点信息，如果返回数组为空，则代表选择了多个元素进行复制
        /// </summary>
        /// <returns></returns>

        private static Point[] GetCopyElemPonits()
        {
            // Returns points only when the clipboard holds exactly two entries and one is a
            // ShapeMeta attached to a parent; the points are those of the first IShape entry.
            if (m_cpyMapElems != null)
            {
                // Example: one attached shape plus its text gives two entries, so the shape's
                // scene points are returned; with three or more entries the result is empty.
                bool isXORShape = m_cpyMapElems.Count == 2 && m_cpyMapElems.Values.FirstOrDefault(s =>
                        s.CopiedElem is ShapeMeta shpMeta && !string.IsNullOrEmpty(shpMeta.AttachID)) != null;
                if (isXORShape)
                {
                    //只有一个图形的时候为2（包括文本）
                    CopyMapElementInfo copyMapElemInfo = m_cpyMapElems.Values.FirstOrDefault(s => s.CopiedElem is IShape);
                    if (copyMapElemInfo!=null)
                    {
                        //是单个图形复制，且AttachID不为空，要获取坐标用于添加关节点
                        Point[] ps = copyMapElemInfo.CopiedElem.GetScenePos(false);
                        return ps;
                    }
                }
            }
            return Array.Empty<Point>();
        }
        /// <summary>
        /// 有的组件命名bug，比如关节点，是个虚线的，名称不存在，因此补充一个方法设置其坐标。
        /// </summary>
        /// <param name="ps"></param>
        private static void SetPointToCopyElem(Point[] ps)
        {
            // Writes the saved points back as border points of the first IShape clone, the same
            // entry GetCopyElemPonits read them from.
            if (ps.IsNotEmpty() && m_cpyMapElems != null)
            {
                CopyMapElementInfo copyMapElemInfo = m_cpyMapElems.Values.FirstOrDefault(s => s.CopiedElem is IShape);
                if (copyMapElemInfo!=null)
                {
                    // An empty array never gets here, because both the caller and the check above
                    // skip it.
                    copyMapElemInfo.CopiedElem.AddBorderPoint(ps, false);
                }
            }
        }
        /// <summary>
        /// 更新形状的AttachID
        /// </summary>
        /// <param name="shape"></param>
        private static void UpdateShapeAttachID(IShape shape)
        {
            // Shapes with no parent are left as they are.
            if (!string.IsNullOrEmpty(shape.AttachID) && m_cpyMapElems != null)
            {
                KeyValuePair<string, CopyMapElementInfo> kv = m_cpyMapElems.FirstOrDefault(s => s.Key == shape.AttachID);
                // A parent that is in the copy map gives its clone's ID. A parent that was not
                // copied keeps its ID, and ResetPointCoord settles reattachment.
                if (kv.Key != null)
                {
                    shape.AttachID = kv.Value.CopiedElem.ID;
                }
                else
                {
                    //父对象未被复制，保留原附属ID，由ResetPointCoord处理
                }
            }
        }

        /// <summary>
        /// 更新连接对象的开始结束ID
        /// </summary>
        /// <param name="line"></param>
        private static void UpdateLineSrcAndTrgID(ILine line)
        {
            if (m_cpyMapElems == null) return;
            // Each end is handled on its own, so a line copied with only one attached shape keeps
            // the original attach ID at its other end.
            if (!string.IsNullOrEmpty(line.Start.AttachID))
            {
                KeyValuePair<string, CopyMapElementInfo> kv = m_cpyMapElems.FirstOrDefault(s => s.Key == line.Start.AttachID);
                //如果找到了，就把里面对应的ID改了，并加入对应节点的端点
                if (kv.Key != null)
                {
                    line.Start.AttachID = kv.Value.CopiedElem.ID;
                    // The clone's EndPoints gets this end added, so the clone knows the line ends
                    // on it.
                    kv.Value.CopiedElem.EndPoints.Add(line.Start);
                }
            }
            // Same as the start end, for the end point.
            if (!string.IsNullOrEmpty(line.End.AttachID))
            {
                KeyValuePair<string, CopyMapElementInfo> kv = m_cpyMapElems.FirstOrDefault(s => s.Key == line.End.AttachID);
                if (kv.Key != null)
                {
                    line.End.AttachID = kv.Value.CopiedElem.ID;
                    kv.Value.CopiedElem.EndPoints.Add(line.End);
                }
            }
        }
        /// <summary>
        /// 重新设置坐标位置
        /// </summary>
        /// <param name="deltaPoint"></param>
        private static void ResetPointCoord(Point deltaPoint)
        {
            if (m_cpyMapElems == null) return;
            // After ReBuildIDRelation, the parent ID of a shape whose parent was copied equals
            // that parent clone's ID, which is what the lookups below match against.
            IElement[] elements= m_cpyMapElems.Select(s => s.Value.CopiedElem).ToArray();
            // Lines are moved in a later loop, after every shape has been handled.
            IEnumerable<IElement> shapes = elements.Where(s => s is ShapeMeta || s is AloneText);
            //定义的一个位置，粘贴的时候，如果是父子关联的，那么如果复制元素的父亲没有复制进来
            //子元素要随着父元素移动
            foreach (IShape shape in shapes.Cast<IShape>())
            {
                string? cloneAttachID = null;
                // This loop moves a shape only when it has no parent or its parent is not among
                // the clones; a shape whose copied parent is present is not moved here.
                if (string.IsNullOrEmpty(shape.AttachID)||
                    elements.FirstOrDefault(s => s.ID == shape.AttachID) == null) //没有附属对象，或者没有拷贝附属父对象
                {
                    //取得附属的ID，然后将其附属id清空，运动完成之后再附属
                    if (elements.FirstOrDefault(s => s.ID == shape.AttachID) == null)
                    {
                        // The uncopied parent's ID is held aside and the link cut during the move;
                        // an empty AttachID also passes this check, but the check below then skips
                        // it.
                        cloneAttachID = shape.AttachID;
                        shape.AttachID = null;
                    }
                    // MoveElement may move the shape on both axes, on one, or not at all,
                    // depending on its copy point type.
                    MoveElement(elements, shape, deltaPoint);
                }
                // Only shapes whose parent was not copied get here; they must be re-attached in
                // the target diagram or left free.
                if (m_pstDgm != null && !string.IsNullOrEmpty(cloneAttachID))      //是被拷贝下来的
                {
                    Rect shapeRc;
                    // The recorded starting points, shifted by the delta, give the rectangle the
                    // shape is meant to take; without a record the shape's current scene rectangle
                    // is used.
                    CopyOriRecord record= m_recordOriElems.FirstOrDefault(s => s.Element == shape);
                    if (record != null)
                    {
                        shapeRc= record.Points.GetRect();
                        shapeRc = new Rect(new Point(shapeRc.X + deltaPoint.X, shapeRc.Y + deltaPoint.Y), shapeRc.Size);
                    }
                    else shapeRc= shape.GetSceneRectangle();
                    //规则就是，只要相交就附属，所以有缩小的情况，要重新附属
                    if (!(m_pstDgm.GetElement(cloneAttachID) is IShape aSh) || !aSh.GetSceneRectangle().Intersects(shapeRc)) {

                        // The old parent is gone from the target or no longer overlaps, so a new
                        // parent is looked for among shapes under the mouse whose rectangle fully
                        // contains the pasted shape.
                        Point getPoint = m_pstDgm.GetScenePtByDiagramPt(m_pstDgm.DgmMousePostion);
                        List<IShape> parentShapeElements = m_pstDgm.GetHitTestAllShapeElement(getPoint);
                        if (parentShapeElements.Count > 0)
                        {
                            List<IShape> sameShapes = new List<IShape>();
                            // Only ShapeMeta shapes that fully contain the pasted rectangle count;
                            // touching or overlapping is not enough for a new parent.
                            foreach (IShape element in parentShapeElements.Where(s => s is ShapeMeta meta && meta.GetSceneRectangle().Contains(shapeRc)))
                            {
                                sameShapes.Add(element);
                                sameShapes.Sort(new ElementAreaComparer(true));
                            }
                            // After the ElementAreaComparer(true) sort the last candidate is
                            // chosen; with no candidate the shape stays free.
                            if (sameShapes.Count > 0) shape.AttachID = sameShapes[sameShapes.Count - 1].ID;
                            else shape.AttachID = null;
                        }
                        else shape.AttachID = null;
                        // Writes the rectangle's corners back as the shape's border points, so it
                        // ends up at the computed place whichever parent it got.
                        var clicks = shapeRc.GetPoints();
                        shape.AddBorderPoint(clicks, false);
                    } else shape.AttachID = cloneAttachID;
                }
            }
            // Lines move after the shapes; GetCopyPointType lets each line judge, against all the
            // clones, which axes to shift.
            foreach (ILine line in elements.Where(s => s is ILine).Cast<ILine>())
            {
                MoveElement(elements, line, deltaPoint);
            }
        }
        /// <summary>
        /// 移动元素的时候，如果包含了起始点附属的对象，则起始点不更新坐标，否则更新坐标
        /// </summary>
        /// <param name="eles">被复制的图元列表</param>
        /// <param name="ele">要进行判断的图元</param>
        /// <param name="deltaPoint">变化的坐标点</param>
        private static void MoveElement(IElement[] eles, IElement ele, Point deltaPoint)
        {
            // The copy point type chooses both axes, only X, only Y, or for any other value no
            // move.
            CopyPointType copyPointType = ele.GetCopyPointType(eles);
            if (copyPointType == CopyPointType.XYp)
                ele.MoveElement(deltaPoint.X, deltaPoint.Y);
            else if (copyPointType == CopyPointType.Xp)
                ele.MoveElement(deltaPoint.X, 0);
            else if (copyPointType == CopyPointType.Yp)
                ele.MoveElement(0, deltaPoint.Y);
        }
        /// <summary>
        /// 获取差点坐标
        /// </summary>
        /// <returns>差点的绝对坐标</returns>
        private static Point GetDeltaPoint()
        {
            // With no target or no clipboard the empty point is returned, and the shifts that
            // follow use its coordinates.
            if (m_pstDgm == null||m_cpyMapElems==null) return ExtendClass.EmptyPoint;

            //要被复制的线、形状与单独文本
            IElement[] elements = m_cpyMapElems.Values.Where(s => s.CopiedElem is ILine || s.CopiedElem is ShapeMeta || s.CopiedElem is AloneText).Select(s => s.CopiedElem).ToArray();
            Rect rect = elements.GetRect();
            rect = m_pstDgm.GetDiagramRectangle(rect);

            Point rsp = ExtendClass.EmptyPoint;
            // With no drop point, the paste lands at a fixed offset of 20, 20 from where the
            // elements were.
            if (m_downPoint == ExtendClass.EmptyPoint)
            {
                rsp = new Point(20, 20);
            }
            else {
                // Shifts the box's top-left onto the drop point; example: box at (40, 30) in
                // diagram units and drop at (100, 80) gives a delta of (60, 50).
                rsp = new Point(m_downPoint.X - rect.X, m_downPoint.Y - rect.Y);
            }
            return rsp;
        }
        /// <summary>
        /// Rebuilds the map so each entry is keyed by, and records, the ID its clone now has in the
        /// target diagram.
        /// </summary>
        private static void ResetKey()
        {
            if (m_cpyMapElems == null) return;
            //复制一份，改键值ID
            List<CopyMapElementInfo> copyElems = new List<CopyMapElementInfo>();
            // Entries are first copied to a list, because the dictionary cannot be changed while
            // it is being enumerated.
            foreach (KeyValuePair<string, CopyMapElementInfo> kvPair in m_cpyMapElems)
            {
                IElement? cloneElem = kvPair.Value.CopiedElem;
                if (cloneElem != null)
                {
                    CopyMapElementInfo cpyMap = new CopyMapElementInfo(kvPair.Value.CopiedElem.ID, cloneElem);
                    copyElems.Add(cpyMap);
                }
            }
            m_cpyMapElems.Clear();
            foreach (CopyMapElementInfo info in copyElems)
            {
                // Add throws if two clones share an ID, so their IDs must be distinct after the
                // paste.
                m_cpyMapElems.Add(info.CopiedElem.ID, info);
            }
        }
    }
}
