/*
 * Creates a data item from a schema id under an owner through the current work and names it. Only
 * when a package owning ownerId is found does it store the item in that package and add a tree
 * node. Callers reach it through a lazily built single instance.
 */
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 按SchemaId创建数据项：建实例、命名、存入归属包并加上树节点
/// </summary>
public class CreateDataService
{
    static CreateDataService _instance;

    CreateDataService()
    {
    }

    /// <summary>
    /// Built on the first call and returned on every later call.
    /// </summary>
    public static CreateDataService Instance()
    {
        if (_instance == null)
        {
            _instance = new CreateDataService();
        }

        return _instance;
    }

    /// <summary>
    /// schemaId 既不是定制项也不是自定义图表时返回 null。数据存入 ownerId 所在的包；
    /// 找不到包时数据不存储，但仍返回创建的实例。
    /// </summary>
    public DataItem CreateData(string schemaId, string ownerId, string name = "")
    {
        var work = SingleApp.Instance().CurrentWork;
        var dataItem = work.CreateInstance(schemaId, ownerId);
        if (dataItem == null)
        {
            return null;
        }
        // A null name becomes an empty string, so Value is never set to null here.
        dataItem.Value = name ?? "";
        if (DataExtends.TryGetPackageOwner(work, ownerId, out var package))
        {
            // Storage comes before the tree node, so only stored data gets a node.
            DataStorageService.Instance().AddNewData(dataItem, package.Id);
            ProductTreeServiceProxyer.Instance().AddTreeNode(dataItem, TreeOperate.AddNew);
        }
        return dataItem;
    }
}
