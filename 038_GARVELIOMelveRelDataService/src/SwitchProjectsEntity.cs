/*
 * Bundles the state of one project: its descriptive strings, its ProjectInstance, the cache keys
 * of its auxiliary resources and several MTreeNodeEntity lists that serve as tree data sources.
 * Only the constructor has behaviour, and it leaves the path and every list empty rather than
 * null.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// Every property has a public setter, so a holder can replace any list outright instead of filling
/// the one created here.
/// </summary>
public class SwitchProjectsEntity
{
    /// <summary> 标题 </summary>
    public string Caption { get; set; }

    /// <summary> mod文件路径 </summary>
    public string modzipPath { get; set; }

    /// <summary> mdl文件名 </summary>
    public string MDLFileName { get; set; }

    /// <summary> 项目实例 </summary>
    public ProjectInstance ProjectInstance { get; set; }

    /// <summary> 辅助资源字典缓存key </summary>
    public List<string> AuxiliaryResourceKeys { get; set; }

    /// <summary>(菜单）浏览器树列表所在数据源</summary>
    public List<MTreeNodeEntity> AllDataSource { get; set; }

    /// <summary>(菜单）浏览器树列表所在数据源</summary>
    public List<MTreeNodeEntity> FullTreeDataSource { get; set; }

    /// <summary>(菜单）浏览器树列表所在数据源</summary>
    public List<MTreeNodeEntity> DiagramTreeDataSource { get; set; }

    /// <summary>(菜单）浏览器树列表所在数据源 张图集合</summary>
    public List<MTreeNodeEntity> DiagramAllTreeDataSource { get; set; }

    /// <summary>(菜单）树列表所在数据源</summary>
    public List<MTreeNodeEntity> StructureTreeDataSource { get; set; }
    /// <summary>(菜单）树列表所在数据源 单张结构图集合</summary>
    public List<MTreeNodeEntity> StructureAllTreeDataSource { get; set; }

    /// <summary>
    /// Caption and MDLFileName are not set here and stay null until assigned.
    /// </summary>
    public SwitchProjectsEntity()
    {
        modzipPath = string.Empty;
        // No project is attached yet, so readers of ProjectInstance must allow for null.
        ProjectInstance = null;
        AllDataSource = new List<MTreeNodeEntity>();
        FullTreeDataSource = new List<MTreeNodeEntity>();
        DiagramTreeDataSource = new List<MTreeNodeEntity>();
        DiagramAllTreeDataSource = new List<MTreeNodeEntity>();
        StructureTreeDataSource = new List<MTreeNodeEntity>();
        StructureAllTreeDataSource = new List<MTreeNodeEntity>();
        AuxiliaryResourceKeys = new List<string>();
    }
}
