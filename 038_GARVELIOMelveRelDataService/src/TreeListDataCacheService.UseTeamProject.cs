using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARVELIO.MelveRel.DataService;

public partial class TreeListDataCacheService
{
    /// <summary>
    /// 使用团队工程：所选工程有共享包（它的业务下有模型内容）且当前工程未引用它的其它版本（同一工程Key）时，
    /// 记为当前工程的被引用工程，返回 true 和要在树上挂出的工程；否则返回 false。
    /// </summary>
    public Task<Tuple<bool, List<ProjectInstance>>> CollectUsedProjects(ProjectInstance instance)
    {
        var used = new List<ProjectInstance>();
        var current = SingleApp.Instance().CurrentWork?.ProjectMode;
        if (current == null || instance?.ProjectService == null
            || !instance.ProjectBusiness.Values.Any(o => o.DataModels.Count > 0)
            || current.ReferencedProject.Exists(o => o?.ProjectService?.Key == instance.ProjectService.Key))
        {
            return Task.FromResult(new Tuple<bool, List<ProjectInstance>>(false, used));
        }
        current.ReferencedProject.Add(instance);
        // Its model is offered by the pickers (类型) as a used profile's is (UseLocalProject).
        current.AuxiliaryResources[instance.ProjectService.Key] = new ResourceObject()
        {
            ResourceName = instance.ProjectService.ProjectName,
            ReferenceFiles = new List<ReferenceFile>(),
            BusinessModels = instance.ProjectBusiness.Values.ToList()
        };
        // The shipped profiles it references name its values' types, attached as the project's own are.
        AddRefer(instance.ProjectService.ReferFiles.FindAll(o => o.IsPreset), false);
        used.Add(instance);
        return Task.FromResult(new Tuple<bool, List<ProjectInstance>>(true, used));
    }
}
