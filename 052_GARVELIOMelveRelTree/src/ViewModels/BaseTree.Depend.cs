/*
 * Builds the body of a delete confirmation. GetDependentInfo collects the diagram elements that
 * reference a data id and groups them by the owning map set's value. delDependHyperLink then joins
 * the groups into one line per diagram, followed by the question.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;
namespace GARVELIO.MelveRel.Tree.ViewModels;

public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
{
    /// <summary>
    /// 右键菜单所指的数据（删除前清空）
    /// </summary>
    public DataItem? CurrentDataProperties { get; set; }

    /// <summary>
    /// 引用数据的对象：图名 → 图中显示该数据的元素名
    /// </summary>
    private static Dictionary<string, List<string>> GetDependentInfo(string id)
    {
        var info = new Dictionary<string, List<string>>();
        var service = SingleApp.Instance().CurrentWork;
        if (service.TryGetReferenceElements(id, out ElementItem[] elements))
        {
            foreach (var element in elements)
            {
                // When no map set is found for the owner, the owner id itself becomes the grouping
                // key.
                var diagram = service.TryGetMapSet(element.OwnerId, out var mapSet) ? mapSet.Value : element.OwnerId;
                if (!info.TryGetValue(diagram, out var names))
                    info[diagram] = names = new List<string>();
                // An element with an empty name is listed by its id instead.
                names.Add(string.IsNullOrEmpty(element.Name) ? element.Id : element.Name);
            }
        }
        return info;
    }

    /// <summary>
    /// 删除确认框的正文：逐图列出引用的元素
    /// </summary>
    private static string delDependHyperLink(Dictionary<string, List<string>>? dependInfo)
    {
        if (dependInfo == null || dependInfo.Count == 0)
            return "是否删除？";
        // For example, {A: [x, y]} yields "A：x，y", a newline, then the question.
        return string.Join("\n", dependInfo.Select(d => $"{d.Key}：{string.Join("，", d.Value)}")) + "\n是否删除？";
    }
}
