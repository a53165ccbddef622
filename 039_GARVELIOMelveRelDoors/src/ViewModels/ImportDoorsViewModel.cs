/*
 * View model for importing DOORS requirements into the current project. On construction it reads
 * the DOORS tool settings and initialises the operator. It then builds a root, project and module
 * tree from the XML lists the operator returns. DoImport reads the selected module's objects and
 * creates a package named after the module under the project. It nests the requirements inside it
 * by object level, then adds every created item to the product tree and marks the project as
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ReactiveUI;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors.Base;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Doors.ViewModels
{
    /// <summary>
    /// 导入DOORS需求：按工具集成中DOORS的设置列出数据库中的项目与模块，
    /// 导入时把所选模块的对象作为需求建在工程下的同名包中（按对象层级嵌套）
    /// </summary>
    public class ImportDoorsViewModel : ViewModelBase
    {
        /// <summary>
        /// LoadTree initialises this instance and DoImport reuses it. DoImport reaches it only
        /// through a selected module node, and such nodes exist only after initialisation.
        /// </summary>
        private readonly IDoorsOperator doorsOperator = new DoorsOperator();
        private TreeNodeModel selectedEntity;

        public ImportDoorsViewModel()
        {
            LoadTree();
        }

        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel() { Title = "导入Doors需求", Description = "选择DOORS模块，将其中的对象作为需求导入。" };

        public List<TreeNodeModel> TreeDataSource { get; } = new List<TreeNodeModel>();

        public TreeNodeModel SelectedEntity
        {
            get => selectedEntity;
            set => this.RaiseAndSetIfChanged(ref selectedEntity, value);
        }

        /// <summary>
        /// 未集成DOORS（没有程序路径）时树为空
        /// </summary>
        private void LoadTree()
        {
            // The tool entry is matched by the exact name "DOORS".
            var config = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Find(o => o.ToolName == "DOORS");
            if (config == null || string.IsNullOrEmpty(config.Path))
            {
                return;
            }
            doorsOperator.Initial(config.Path, config.Account, config.Pwd);
            // Each helper returns the new node's id, and that id becomes the parent id of the
            // nodes added beneath it.
            string rootId = DoorsHelper.Instance().AddRootNode(TreeDataSource);
            foreach (var projectElement in ParseList(doorsOperator.GetProjects(), "Project"))
            {
                var project = new DoorsProject { ProjectID = Field(projectElement, "ProjectID"), ProjectName = Field(projectElement, "ProjectName") };
                string projectNodeId = DoorsHelper.Instance().AddProjectNode(TreeDataSource, rootId, project);
                foreach (var moduleElement in ParseList(doorsOperator.GetModulesInProject(project.ProjectID), "Module"))
                {
                    DoorsHelper.Instance().AddModuleNode(TreeDataSource, projectNodeId, new DoorsModule
                    {
                        ProjectID = project.ProjectID,
                        ProjectName = project.ProjectName,
                        ModuleID = Field(moduleElement, "ModuleID"),
                        ModuleName = Field(moduleElement, "ModuleName"),
                        ModuleType = Field(moduleElement, "ModuleType")
                    });
                }
            }
        }

        /// <summary>
        /// 导入所选模块；未选模块时提示并返回false
        /// </summary>
        public bool DoImport()
        {
            // Root and project nodes carry no DoorsModule tag, so selecting them counts as no
            // selection.
            if (SelectedEntity?.Tag is not DoorsModule module)
            {
                SysMessageBox.Show("请选择要导入的DOORS模块", "提示信息");
                return false;
            }
            // Objects keep the order of the returned XML. The level nesting below depends on that
            // order. An object with a missing or non-numeric level is treated as level 1.
            var requirements = ParseList(doorsOperator.GetObjectsInModule(module.ModuleID), "Object").Select(o => new DoorsRequirement
            {
                ProjectID = module.ProjectID,
                ProjectName = module.ProjectName,
                ModuleID = module.ModuleID,
                ModuleName = module.ModuleName,
                RequirementID = Field(o, "ObjectID"),
                RequirementLevel = int.TryParse(Field(o, "ObjectLevel"), out int level) ? level : 1,
                RequirementNumber = Field(o, "ObjectNumber"),
                RequirementName = Field(o, "ObjectName"),
                RequirementText = Field(o, "ObjectText")
            }).ToList();

            var work = SingleApp.Instance().CurrentWork;
            string projectKey = work.ProjectMode.ProjectService.Key;
            // If the package cannot be created, nothing has been stored yet, so the import stops
            // without side effects.
            var package = DataExtends.CreateInstance(work, "Package".ToSchemaId(), projectKey);
            if (package == null)
            {
                return false;
            }
            package.Value = module.ModuleName;
            package.OwnerId = projectKey;
            DataStorageService.Instance().AddNewData(package, projectKey);
            List<DataItem> created = new List<DataItem> { package };
            // 需求存入包所在的存储包
            string storageId = work.TryGetPackageOwner(package.Id, out BusinessModel storage) ? storage.Id : projectKey;

            // 每个层级最近的需求，下一层的需求建在它下面
            Dictionary<int, DataItem> lastOfLevel = new Dictionary<int, DataItem>();
            foreach (var requirement in requirements)
            {
                // The owner is the latest requirement at the nearest shallower level, or the
                // package. For levels 1,2,2,1,3: both 2s go under the first 1. The second 1 goes
                // under the package and clears the level-2 entry. The 3 then goes under the second
                // 1.
                var owner = lastOfLevel.Where(o => o.Key < requirement.RequirementLevel).OrderByDescending(o => o.Key).Select(o => o.Value).FirstOrDefault() ?? package;
                var item = DataExtends.CreateInstance(work, "Requirement".ToSchemaId(), owner.Id);
                if (item == null)
                {
                    // A failed object is not recorded as a level entry. Its deeper objects attach
                    // to the nearest shallower entry still recorded.
                    continue;
                }
                // When an object has no name, its number is used as the requirement's value.
                item.Value = string.IsNullOrEmpty(requirement.RequirementName) ? requirement.RequirementNumber : requirement.RequirementName;
                item.OwnerId = owner.Id;
                item.TrySetDataPropertyValue("id", requirement.RequirementID);
                item.TrySetDataPropertyValue("text", requirement.RequirementText);
                DataStorageService.Instance().AddNewData(item, storageId);
                created.Add(item);
                lastOfLevel[requirement.RequirementLevel] = item;
                // Deeper entries are dropped so that a later deep object cannot attach to a
                // requirement from an earlier branch.
                foreach (int deeper in lastOfLevel.Keys.Where(o => o > requirement.RequirementLevel).ToList())
                {
                    lastOfLevel.Remove(deeper);
                }
            }
            // Tree nodes are added only after all data exists, in creation order, so each parent
            // is added before its children.
            foreach (var item in created)
            {
                ProductTreeServiceProxyer.Instance().AddTreeNode(item);
            }
            GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
            return true;
        }

        private static IEnumerable<XElement> ParseList(string xml, string itemTag)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return Enumerable.Empty<XElement>();
            }
            // Only direct children of the root element with that tag are returned. Empty or
            // whitespace-only text returns none.
            return XElement.Parse(xml).Elements(itemTag);
        }

        private static string Field(XElement element, string tag)
        {
            // A missing child element reads as an empty string, not null.
            return element.Element(tag)?.Value ?? string.Empty;
        }
    }
}
