/*
 * Represents one permission entry with an ID, a display name and a numeric level, and converts
 * lists of entries to and from JSON text. ParseToString keeps only entries whose level is above
 * zero, so a round trip through ParseToRights drops every zero-level entry.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace MelveRel.Collaboration.Interface
{
    public class RightItem
    {
        public RightItem() { }

        public string ID { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 0 不能做任何操作
        /// 1 1：表示对这个菜单具有操作权限，与其他权限值取并集，无下限，用户可以配置是否显示该菜单自己选择切换
        /// 2，2：具备改权限及所有更低权限，用户不能配置是否显示该菜单，用户每次登录会根据其所在的组配置决定显示哪些菜单
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Throws if rights is null; a list whose levels are all zero serializes to an empty JSON
        /// array.
        /// </summary>
        public static string ParseToString(List<RightItem>rights)
        {
            return System.Text.Json.JsonSerializer.Serialize(rights.FindAll(a => a.Right > 0));
        }

        /// <summary>
        /// JSON property names must match ID, Name and Right exactly, because the default
        /// JsonSerializer options compare names case-sensitively.
        /// </summary>
        public static List<RightItem> ParseToRights(string rights)
        {
            return JsonSerializer.Deserialize<List<RightItem>>(rights);
        }

        /// <summary>
        /// Lists every known right with Right left at 0, so passing this list unchanged to
        /// ParseToString yields an empty array.
        /// </summary>
        public static List<RightItem> AllRights = new List<RightItem>()
        {
            new RightItem(){ID="ConfigServer",Name="服务端配置"},
            new RightItem(){ID="ApplyManagement",Name="审批管理"},
            new RightItem(){ID="Approval",Name="审批操作"},
            new RightItem(){ID="LogManagement",Name="日志管理"},
            new RightItem(){ID="TransferToTeamProject",Name="转为团队工程"},
            new RightItem(){ID="CreateTeamProject",Name="新建团队工程"},
            new RightItem(){ID="OpenTeamProject",Name="打开团队工程"},
             new RightItem(){ID="DeleteTeamProject",Name="删除团队工程"},
            new RightItem(){ID="SubmitTeamProject",Name="提交工程"},
            new RightItem(){ID="PackagePermission",Name="包权限"},
            new RightItem(){ID="ModelBrowse",Name="模型浏览"},
            new RightItem(){ID="AllocationProject",Name="任务分配"},
            new RightItem(){ID="CooperateProjectMerge",Name="项目整合"},
            new RightItem(){ID="ProjectBranch",Name="项目分支"},
            new RightItem(){ID="HistoricalTracing",Name="历史追溯"},
            new RightItem(){ID="BranchCompare",Name="版本对比"},
            new RightItem(){ID="BranchMerge",Name="版本合并"},
            new RightItem(){ID="DataAnalysis",Name="数据分析"}
    };

    }
}
