/*
 * Maintains a two-level diagram tree. A root node sits at DataSource[0], its children are virtual
 * category nodes, one per custom diagram, and each category holds nodes for data items. Single
 * add, undo-add, batch add and package import all follow the same steps. Each checks the item type
 * with IsAllowOperate, skips ids already in the tree, finds or creates the category with
 * GetAndCreateParentNode, and then appends the parsed node. Modify and undo-modify refresh a
 * node's name from the item's caption. Positioning focuses a node and expands its ancestors.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.Tree.ViewModels;

public class DiagramTreeViewModel : BaseTree
{
    /// <summary>
    /// Key passed to ActivatedTree when positioning, so this tree is the one brought forward.
    /// </summary>
    public override string CurrentTreeKey => "Diagram";

    /// <summary>
    ///     构造函数
    /// </summary>
    public DiagramTreeViewModel()
    {
        // Both lists start empty, but GetAndCreateParentNode reads DataSource[0], so a root node
        // must be put into DataSource before any add or import.
        DataSource = [];
        AllDataSource = [];
    }

    #region 新增

    /// <summary>
    ///     添加树节点(图表管理树只支持添加程序包级节点-是个虚拟父级节点，用对应框架类型管理图表分类管理，
    ///     每个程序包节点下维护程序包下图表信息列表)
    /// </summary>
    /// <param name="data">数据</param>
    /// <param name="operate">操作类型(Manual 手动操作doCommand调用;Auto 自动同步)</param>
    /// <returns>true:成功 false：失败</returns>
    public override bool AddTreeNode(DataItem data, TreeOperate operate)
    {
        // Null items and types other than Diagram, Form, Flow or Situation give false; an id
        // already in the tree counts as success, so repeating an add creates no duplicate.
        if (!IsAllowOperate(data)) return false;
        if (IsExistTreeNode(data.Id, "")) return true;

        // If the item's schema does not resolve to a custom diagram, nothing is added but the
        // method still returns true.
        if (GetAndCreateParentNode(data, out var virModelNode))
            virModelNode.SubNodes.Add(data.ParseToNode());

        return true;
    }

    /// <summary>
    ///     撤销添加树节点(图表管理树只支持添加程序包级节点-是个虚拟父级节点，用对应框架类型管理图表分类管理，
    ///     每个程序包节点下维护程序包下图表信息列表)
    /// </summary>
    /// <param name="data">数据</param>
    /// <returns></returns>
    public override bool RevokeAddTreeNode(DataItem data)
    {
        if (!IsAllowOperate(data)) return false;
        if (IsExistTreeNode(data.Id, "")) return true;

        if (GetAndCreateParentNode(data, out var virModelNode))
            virModelNode.SubNodes.Add(data.ParseToNode());

        return true;
    }

    /// <summary>
    ///     批量添加树节点
    ///     (图表管理树只支持添加程序包级节点-是个虚拟父级节点，用对应框架类型管理图表分类管理，
    ///     每个程序包节点下维护程序包下图表信息列表)
    /// </summary>
    /// <param name="models">数据列表</param>
    /// <param name="operate">操作类型(Manual 手动操作doCommand调用;Auto 自动同步)</param>
    /// <returns></returns>
    public override bool AddTreeNodes(List<DataItem> models, TreeOperate operate = TreeOperate.Manual)
    {
        // Items that fail the type check or are already present are skipped rather than failing
        // the batch; the result is true in every case.
        foreach (var model in models)
        {
            if (!IsAllowOperate(model)) continue;
            if (IsExistTreeNode(model.Id, "")) continue;

            if (GetAndCreateParentNode(model, out var virModelNode))
                virModelNode.SubNodes.Add(model.ParseToNode());
        }
        return true;
    }

    #endregion

    #region 修改

    /// <summary>
    ///     修改树节点
    /// </summary>
    /// <param name="data">数据</param>
    /// <returns>true:成功 false：失败</returns>
    public override bool ModifyTreeNode(DataItem data)
    {
        if (!IsAllowOperate(data)) return false;
        // A missing node is not treated as an error: nothing changes and the method returns true.
        var e = FindNodeBy(data.Id);
        if (e != null)
            e.Name = data.GetCaptionOfNode();
        return true;
    }

    /// <summary>
    ///     撤销修改树节点
    /// </summary>
    /// <param name="model">数据</param>
    /// <returns>true:成功 false：失败</returns>
    public override bool RevokeModifyTreeNode(DataItem model)
    {
        if (!IsAllowOperate(model)) return false;
        var e = FindNodeBy(model.Id);
        if (e != null)
            e.Name = model.GetCaptionOfNode();
        return true;
    }

    #endregion

    #region 删除

    /// <summary>
    ///     删除树节点
    /// </summary>
    /// <param name="data">数据</param>
    /// <param name="operate">操作类型(Manual 手动操作doCommand调用;Auto 自动同步)</param>
    /// <returns>true:成功 false：失败</returns>
    public override bool DeleteTreeNode(DataItem data, TreeOperate operate)
    {
        if (!IsAllowOperate(data)) return false;
        // The parent node handed back through virModelNode is not needed here.
        RemoveTreeNode(data.Id, out var virModelNode);
        return true;
    }

    /// <summary>
    ///     批量删除节点
    /// </summary>
    /// <param name="models">数据</param>
    /// <param name="treeOperate">操作类型(Manual 手动操作doCommand调用;Auto 自动同步)</param>
    /// <returns>true:成功 false：失败</returns>
    public override bool DeleteTreeNodes(List<DataItem> models, TreeOperate treeOperate = TreeOperate.Manual)
    {
        return true;
    }

    /// <summary>
    ///     清除树结构数据
    /// </summary>
    public override void ClearTreeNode()
    {
        // Only DataSource is emptied, which also removes the root at index 0; a new root must be
        // added before the next add or import.
        DataSource.Clear();
    }

    #endregion

    #region 其他功能

    /// <summary>
    ///     树结构定位到指定节点
    /// </summary>
    /// <param name="dataId">数据ID</param>
    /// <param name="treeKey">树的key</param>
    /// <returns></returns>
    public override bool FixPositionTreeNode(string dataId, string treeKey)
    {
        // This tree is activated whatever treeKey is passed.
        ActivatedTree(CurrentTreeKey); //激活指定树
        var e = FindNodeBy(dataId);

        if (e != null)
        {
            //设置选中信息项为当前项
            FocusedNodeEntity = e;
            // Walks upward from the node's parent, expanding each ancestor until FindParentNodeBy
            // returns null; for a diagram under a category under the root, the category and then
            // the root are expanded.
            var p = FindParentNodeBy(e.Id);
            while (p != null)
            {
                p.IsExpanded = true;
                p = FindParentNodeBy(p.Id);
            }
        }

        // True is returned even when dataId matches no node.
        return true;
    }

    /// <summary>
    ///     合并树节点
    /// </summary>
    /// <param name="dataSource"></param>
    /// <param name="ownerId"></param>
    public override void MergeTreeList(List<MTreeNodeEntity> dataSource, string ownerId)
    {
    }

    /// <summary>
    /// 导入新的程序包（父子级结构）
    /// </summary>
    /// <param name="nodes">新增导入节点</param>
    /// <param name="rootId"></param>
    public override void ImportNewPackages(List<MTreeNodeEntity> nodes, string rootId = "")
    {
        foreach (var tn in nodes)
        {
            // Each incoming node is resolved to its data item in the current work; ids that do not
            // resolve are skipped, and the incoming parent/child layout is not kept, since each
            // item goes under its diagram category.
            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, tn.DataId, out var model)) continue;
            if (!IsAllowOperate(model)) continue;
            if (IsExistTreeNode(model.Id, "")) continue;

            if (GetAndCreateParentNode(model, out var virModelNode))
                virModelNode.SubNodes.Add(model.ParseToNode());
        }
    }

    /// <summary>
    /// 树节点是否存在
    /// </summary>
    /// <param name="dataId"></param>
    /// <param name="treeKey">支持查找指定树</param>
    /// <returns></returns>
    public override bool IsExistTreeNode(string dataId, string treeKey)
    {
        // treeKey is not consulted; the lookup runs on this tree by id alone.
        return FindNodeBy(dataId) != null;
    }

    /// <summary>
    ///     获取树结构数据
    /// </summary>
    /// <returns></returns>
    public override List<MTreeNodeEntity> GetTreeListDataSource(string key)
    {
        // ToList makes a new list holding the same node objects, so callers may reorder or trim
        // the list, but edits to a node show up in the tree.
        return DataSource.ToList(); //拷贝当前数据引用
    }

    /// <summary>
    ///     下移树节点
    /// </summary>
    /// <param name="downNode">下节点</param>
    /// <param name="upNode">上节点</param>
    public override void MoveTreeNode(DataItem downNode, DataItem upNode)
    {
    }

    /// <summary>
    ///     拖动
    /// </summary>
    /// <param name="currentNode">拖动节点</param>
    /// <param name="targetNode">目标节点</param>
    /// <param name="position">拖动位置（0:上边 1:中间 2:下边）</param>
    public override void DragTreeNode(DataItem currentNode, DataItem targetNode, int position)
    {
    }

    #endregion

    #region 模型管理树添加节点方法

    /// <summary>
    ///     一层是图表分类 二层是图表
    /// </summary>
    /// <param name="model"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public bool GetAndCreateParentNode(DataItem model, out MTreeNodeEntity parent)
    {
        parent = null;
        // The item's SchemaId is resolved to a custom diagram; if none is found, parent stays null
        // and false is returned.
        if (!MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork,
                model.SchemaId, out var diagram))
            return false;

        // Categories are matched by name against the diagram caption among the root's virtual
        // children, so two items of the same diagram share one category.
        var modelCategory = DataSource[0].SubNodes.FirstOrDefault(o => o.Name == diagram.Caption && o.VirtualNode);
        if (modelCategory == null)
        {
            // A missing category is created from the item's model caption, with the root's id as
            // its parent id.
            modelCategory = TreeOperateService.CreateVirtualPackageNode(model.GetModelCaption(true), DataSource[0].Id);
            DataSource[0].SubNodes.TryAdd(modelCategory);
        }

        parent = modelCategory;

        return true;
    }

    #endregion

    #region 私有方法
    /// <summary>
    ///     判断数据类型是否允许在图表管理树中操作
    /// </summary>
    /// <param name="model">数据</param>
    /// <returns></returns>
    private bool IsAllowOperate(DataItem model)
    {
        // Only Diagram, Form, Flow and Situation items may enter this tree; null and every other
        // type are rejected.
        if (model == null) return false;

        if (model.GetDataType() == EnumDataType.Diagram)
            return true;
        if (model.GetDataType() == EnumDataType.Form)
            return true;
        if (model.GetDataType() == EnumDataType.Flow)
            return true;
        if (model.GetDataType() == EnumDataType.Situation)
            return true;

        return false;
    }

    #endregion
}
