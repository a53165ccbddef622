/*
 * Runs a model merge. The source project and the current (target) project are each compared with
 * an ancestor, their difference trees are joined and shown in a merge window, and on OK the chosen
 * results are written into the current project. The parameterless entry collects the files through
 * a dialog, while the public overload takes projects that are already loaded. Both end in the
 * private three-project overload, which alone opens the merge window and calls ApplyMerge.
 * ApplyMerge works in a fixed order inside one command transaction: additions, deletions,
 * properties, then diagrams, with MergeShapes and ReopenDiagramCommand handling the diagram part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UI.ProjectMerge.Editor;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using GARVELIO.MelveRel.UI.ProjectMerge.Views;
using Ursa.Controls;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 模型合并：源工程与目标工程各自对祖先工程对比（两路合并时祖先即目标工程），在合并窗口中显示两边的差异，
/// 确定后把选定的合并结果写入当前打开的工程（目标工程）。
/// </summary>
public class MergeProjectService
{
    private static MergeProjectService instance;

    public static MergeProjectService Instance()
    {
        return instance ??= new MergeProjectService();
    }

    /// <summary>
    /// 选择源工程（和祖先工程）后与当前工程合并
    /// </summary>
    public async Task ProjectMergeAsync()
    {
        // Without an open project there is nothing to merge into, so the selection dialog is not
        // shown at all.
        var current = SingleApp.Instance().CurrentWork?.ProjectMode;
        if (current?.ProjectService == null)
        {
            return;
        }
        var vm = new ProjectMergeViewModel();
        vm.InitData();
        var view = new ProjectMergeView(vm);
        if (await view.ShowDialog<DialogResult>(MainWindow()) != DialogResult.OK)
        {
            return;
        }
        var source = DataStorageService.Instance().ExtractOnlyProjectInstance(vm.SourcePath);
        // A two-way merge, an empty ancestor path, or an ancestor that is the target file all fall
        // back to the open project as ancestor, so the target side is compared with itself.
        var ancestor = vm.IsTwoWay || string.IsNullOrEmpty(vm.AncestorPath) || vm.AncestorPath == vm.TargetPath
            ? current : DataStorageService.Instance().ExtractOnlyProjectInstance(vm.AncestorPath);
        if (source?.ProjectService == null || ancestor?.ProjectService == null)
        {
            await SysMessageBox.Show("无法打开所选工程。", "提示");
            return;
        }
        await ProjectMergeAsync(source, current, ancestor);
    }

    /// <summary>
    /// source 合并到 target；isThreeWay 为 false 时以 target 为祖先（两路合并）。isBranch 为 true 时源是协同服务器上的分支，
    /// target 是分支点的版本（祖先），合并到当前打开的工程
    /// </summary>
    public Task ProjectMergeAsync(ProjectInstance source, ProjectInstance target, bool isThreeWay, bool isBranch)
    {
        // In the branch case the open project becomes the target and the passed target becomes the
        // ancestor; otherwise the target also serves as ancestor, which gives a two-way merge.
        return isBranch ? ProjectMergeAsync(source, SingleApp.Instance().CurrentWork?.ProjectMode, target) : ProjectMergeAsync(source, target, target);
    }

    private async Task ProjectMergeAsync(ProjectInstance source, ProjectInstance target, ProjectInstance ancestor)
    {
        if (source?.ProjectService == null || target?.ProjectService == null)
        {
            return;
        }
        var compare = CompareProjectService.Instance();
        var sourceView = compare.Compare(ancestor, source, out var sourceProperties);
        var targetView = compare.Compare(ancestor, target, out var targetProperties);
        // The merge stops only when neither side differs from the ancestor; changes on one side
        // alone still open the window.
        if (sourceView.AddItems.Count + sourceView.DeleteItems.Count + sourceView.ModifyItems.Count == 0
            && targetView.AddItems.Count + targetView.DeleteItems.Count + targetView.ModifyItems.Count == 0)
        {
            await SysMessageBox.Show("两个工程没有差异。", "提示");
            return;
        }
        // The source difference tree is the base, and target-side changes are grafted onto it
        // below.
        var dataSource = compare.GenerateDifferenceNodes(ancestor, source, sourceView);
        // 目标工程自己的差异也进树：只在目标中新增的加节点，目标中删除、变更而源未变的标出
        foreach (var node in compare.GenerateDifferenceNodes(ancestor, target, targetView).Where(o => o.DifferentType != DifferentType.Normal))
        {
            var same = dataSource.Find(o => o.Id == node.Id);
            if (same == null)
            {
                // A target-only node that hangs directly under the target root is re-hung under
                // the first node of the source tree; any other parent is kept as it is.
                node.Pid = node.Pid == target.ProjectService.Key ? dataSource[0].Id : node.Pid;
                dataSource.Add(node);
            }
            else if (same.DifferentType == DifferentType.Normal)
            {
                // A node the source left Normal takes the target's type, so an element deleted
                // only in the target shows as Delete. A node the source itself changed keeps the
                // source's type.
                same.DifferentType = node.DifferentType;
            }
        }
        var viewModel = new ProjectMergeViewerViewModel
        {
            DataSource = dataSource,
            Entities = compare.GenerateTreeDataSource(dataSource.ToList()),
            SourceView = sourceView,
            TargetView = targetView,
            Properties = ToMergeProperties(sourceProperties, targetProperties),
            SourceService = ServiceOf(source),
            TargetService = ServiceOf(target),
            AncestorService = ServiceOf(ancestor)
        };
        // Only OK writes anything; any other result leaves the current project untouched.
        if (await new ProjectMergeViewerView(viewModel).ShowDialog<DialogResult>(MainWindow()) == DialogResult.OK)
        {
            ApplyMerge(viewModel, source.ProjectService.Key);
        }
    }

    /// <summary>
    /// 把合并窗口选定的结果写入当前工程，作为一步可撤销的操作：未拒绝的新增元素（先父后子）建在其归属下并加树节点，
    /// 未拒绝的删除元素连同树节点删除，每个属性的合并值与当前值不同时写入（名称、归属、类型和关系两端用修改它们的成员），
    /// 源工程改过的图取三方合并后的图元素；最后标记工程已修改。sourceKey 为源工程根的 Id，写入时换成当前工程根的 Id。
    /// </summary>
    private static void ApplyMerge(ProjectMergeViewerViewModel viewModel, string sourceKey)
    {
        var work = SingleApp.Instance().CurrentWork;
        string key = work.ProjectMode.ProjectService.Key;
        // Map folds both the source root id and the ancestor root id onto the current root id, so
        // items directly under either root land under the current root. Every other id passes
        // through unchanged.
        string Map(string id) => id == sourceKey || id == viewModel.AncestorService.ProjectMode.ProjectService.Key ? key : id;
        // Rejected nodes are dropped here, so none of the steps below ever sees them.
        var nodes = viewModel.TreeResult.Where(o => !o.IsReject).ToList();
        // Everything up to EndTransactionCommandSet is collected into the single 工程合并 undo step.
        WholeCommandService.Instance().BeginTransactionCommandSet("工程合并");
        // 新增：归属已在当前工程中的先建，直到没有可建的
        var added = nodes.Where(o => o.DifferentType == DifferentType.Add && !work.TryGetDataItem(o.DataId, out _)
            && viewModel.SourceService.TryGetDataItem(o.DataId, out _)).ToList();
        // Added elements are created in rounds: a node is ready once its owner maps to the current
        // root or already exists. Example: package P under the root and class C inside P are both
        // new; round one creates only P, and round two finds P and creates C. Each round removes
        // its nodes from added, so the loop ends, and nodes whose owner never appears stay
        // uncreated.
        List<DifferentNodeEntity> Ready() => added.Where(o => Map(o.OwnerId) == key || work.TryGetDataItem(o.OwnerId, out _)).ToList();
        for (var ready = Ready(); ready.Count > 0; ready = Ready())
        {
            foreach (var node in ready)
            {
                added.Remove(node);
                viewModel.SourceService.TryGetDataItem(node.DataId, out var item);
                // Diagrams are cloned as MapSetModel so that their diagram elements come along;
                // all other items are cloned as a plain DataItem.
                var copy = item is MapSetModel map ? map.Clone<MapSetModel>() : item.Clone<DataItem>();
                copy.OwnerId = Map(copy.OwnerId);
                // If no package owns the new owner id, the item is not created but is already
                // removed from added, so its children never become ready.
                if (work.TryGetPackageOwner(copy.OwnerId, out var package))
                {
                    DataStorageService.Instance().AddNonNewData(copy, package.Id);
                    if (viewModel.SourceService.TryGetDataRelationBySource(copy.Id, out var relations))
                    {
                        // Relations whose source is the new item are cloned into the same package.
                        relations.ForEach(o => DataStorageService.Instance().AddRelationData(o.Clone<DataRelation>(), package.Id));
                    }
                    ProductTreeServiceProxyer.Instance().AddTreeNode(copy, TreeOperate.Insert);
                }
            }
        }
        // 删除：父元素删除时子元素随之删除
        foreach (var node in nodes.Where(o => o.DifferentType == DifferentType.Delete))
        {
            // The existence check skips children that were already removed together with an
            // earlier-deleted parent, and items the current project never had.
            if (work.TryGetDataItem(node.DataId, out var item))
            {
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.TreeDelete);
            }
        }
        // 属性：先类型（决定元素有哪些属性），再归属、名称和关系两端，最后其他属性
        string[] fields = { nameof(DataItem.SchemaId), nameof(DataItem.OwnerId), CompareProjectService.NameProperty, nameof(DataItem.SourceId), nameof(DataItem.TargetId) };
        foreach (var data in viewModel.Properties)
        {
            if (!work.TryGetDataItem(data.Id, out var item))
            {
                continue;
            }
            work.TryGetActualSchemaProperty(item.Id, out List<SchemaPropertyItem> schemaProperties);
            // Properties are sorted by their position in fields. Any other property gets
            // fields.Length and, because OrderBy is stable, keeps its order after them: [Doc,
            // Name, SchemaId] runs as SchemaId, Name, Doc.
            foreach (var property in data.Properties.OrderBy(o => Array.IndexOf(fields, o.SchemaId) is var i && i < 0 ? fields.Length : i))
            {
                // A null merge value becomes empty. A merged value equal to the source or ancestor
                // root id, such as an owner set to the source root, becomes the current root id.
                string value = Map(property.MergeRealValue) ?? string.Empty;
                switch (property.SchemaId)
                {
                    // A case whose when guard is false falls through to default, where the fields
                    // check stops these built-in values from being written a second time.
                    case nameof(DataItem.SchemaId) when value != item.SchemaId:
                        work.ElementTypeConversion(item, value);
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);
                        // A new type brings a different set of properties, so the list is fetched
                        // again before later properties look up their definitions.
                        work.TryGetActualSchemaProperty(item.Id, out schemaProperties);
                        break;
                    case nameof(DataItem.OwnerId) when value != item.OwnerId:
                        work.SetDataItemOwnership(item.Id, value);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(item);
                        break;
                    // The name is held in item.Value; a missing name compares as empty, so a
                    // change between null and empty is not counted.
                    case CompareProjectService.NameProperty when value != (item.Value ?? string.Empty):
                        item.Value = value;
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);
                        break;
                    case nameof(DataItem.SourceId) when value != (item.SourceId ?? string.Empty):
                        item.SourceId = value;
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);
                        break;
                    case nameof(DataItem.TargetId) when value != (item.TargetId ?? string.Empty):
                        item.TargetId = value;
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);
                        break;
                    default:
                        // A property the (possibly converted) type does not define is skipped, and
                        // so is a value equal to the current one, with a missing data property
                        // counting as empty.
                        var schemaProperty = schemaProperties?.Find(o => o.Id == property.SchemaId);
                        if (!fields.Contains(property.SchemaId) && schemaProperty != null
                            && value != (item.DataProperties.Find(o => o.SchemaId == property.SchemaId)?.Value ?? string.Empty))
                        {
                            // Other values are written through the cached grid editor for the
                            // property's control type. The editor is initialised with the item,
                            // the definition and the merge entry, then given the merged text and
                            // asked to set it.
                            var editor = MergeGirdEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType);
                            editor.Init(item, schemaProperty, property);
                            editor.MergeRealValue = value;
                            editor.TrySetValue();
                        }
                        break;
                }
            }
        }
        // 图：源工程改过、当前工程仍有的图取三方合并的图元素；打开着的图重新打开，显示合并（及撤销、恢复合并）后的图元素
        foreach (var modify in viewModel.SourceView.ModifyItems.Where(o => (o.ModifyState & ModifyType.MapModify) == ModifyType.MapModify))
        {
            // A diagram is merged only if the current, source and ancestor projects all still have
            // it; a diagram deleted in the current project is left alone.
            if (work.TryGetMapSet(modify.Id, out var target) && viewModel.SourceService.TryGetMapSet(modify.Id, out var source)
                && viewModel.AncestorService.TryGetMapSet(modify.Id, out var ancestor))
            {
                MergeShapes(ancestor, source, target);
                // The refresh runs at once for the open view, and the command is also handed to
                // the business command service inside the transaction.
                var reopen = new ReopenDiagramCommand(target.Id);
                reopen.Execute();
                BusinessCommandService.Instance().ExecuteCommand(reopen);
            }
        }
        WholeCommandService.Instance().EndTransactionCommandSet();
        GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.Changed);
    }

    /// <summary>
    /// 图的三方合并（Diagram.MergeElement）：源工程的增删改并入目标图；目标图自己新增的图元素保留，自己删除的不再加回。
    /// 合并结果中目标图没有的图元素加入，合并后不在的删除（MergeElement 的第二步以目标图为底，两边都有的图元素取目标图的）。
    /// </summary>
    private static void MergeShapes(MapSetModel ancestor, MapSetModel source, MapSetModel target)
    {
        // items maps each transformed element back to the ElementItem it came from, so the merge
        // result can be turned back into stored items. It is filled as a side effect of Elements.
        var items = new Dictionary<IElement, ElementItem>();
        IElement[] Elements(MapSetModel map) => map.ElementModels.Values.Select(o =>
        {
            var element = o.Transform();
            items[element] = o;
            return element;
        }).ToArray();
        var ancestorIds = ancestor.ElementModels.Keys.ToHashSet();
        var diagram = new Diagram();
        // Both handlers judge ids against the ancestor: an element absent from the ancestor is
        // accepted as an addition, and only an element present in the ancestor is accepted for
        // deletion.
        diagram.AddElemWhenMerge += o => !ancestorIds.Contains(o.ID);
        diagram.DeletedElemWhenMerge += o => ancestorIds.Contains(o.ID);
        var merged = diagram.MergeElement(Elements(ancestor), Elements(source), Elements(target)).Select(o => items[o]).ToList();
        // An empty result leaves the target diagram as it is instead of clearing it.
        if (merged.Count == 0)
        {
            return;
        }
        var work = SingleApp.Instance().CurrentWork;
        // Target elements whose id is missing from the merge result are removed from the current
        // project.
        foreach (var id in target.ElementModels.Keys.Except(merged.Select(o => o.Id)).ToList())
        {
            work.TryRemoveElementItem(id, out _);
        }
        foreach (var item in merged.Where(o => !target.ElementModels.ContainsKey(o.Id)))
        {
            // Result elements the target lacks are cloned and re-owned to the target diagram
            // before they are added; elements present in both keep the target's stored copy.
            var copy = item.Clone<ElementItem>();
            copy.OwnerId = target.Id;
            work.AddNew(copy);
        }
    }

    /// <summary>
    /// 打开着的图关闭再打开（主界面的关闭、打开视图），显示数据中的图元素。作为逻辑命令记在合并这一步里，撤销、恢复时在数据命令之后执行。
    /// </summary>
    private class ReopenDiagramCommand : LogicCommand
    {
        private readonly string _id;

        public ReopenDiagramCommand(string id) : base("ReopenDiagram")
        {
            _id = id;
            description = "刷新合并的图";
        }

        public override void Execute()
        {
            var main = GlobalInterfaceController.Instance().MainViewOperate;
            // Only a diagram that is open and still exists is closed and reopened; otherwise the
            // command does nothing.
            if (main.FindCanvasFormBy(_id) != null && SingleApp.Instance().CurrentWork.TryGetMapSet(_id, out var diagram))
            {
                main.CloseForm(diagram);
                main.OpenForm(diagram);
            }
        }

        /// <summary>
        /// Undoing needs the same view refresh as doing, so Revert repeats Execute.
        /// </summary>
        public override void Revert() => Execute();
    }

    /// <summary>
    /// 每个数据项的变更属性：祖先值取对比的基线值，源/目标各自变更的值取对比值；合并值先取目标值，只有源变更时取源值
    /// </summary>
    private static List<DataMergeProperty> ToMergeProperties(List<DataDifferenceProperty> source, List<DataDifferenceProperty> target)
    {
        var result = new Dictionary<string, DataMergeProperty>();
        // On first sight, Get creates the entry for the item and the entry for the property, and
        // seeds every value pair with the ancestor value.
        MergeProperty Get(string id, DifferenceProperty p)
        {
            if (!result.TryGetValue(id, out var data))
            {
                result[id] = data = new DataMergeProperty(id);
            }
            var merge = data.Properties.Find(o => o.SchemaId == p.SchemaId);
            if (merge == null)
            {
                // 两侧先取祖先值，变更的一侧再覆盖（两方合并时目标即祖先，不变更也显示其值）
                var realValue = p.BaseValue?.ToString();
                merge = new MergeProperty
                {
                    SchemaId = p.SchemaId, AncestorValue = p.BaseValue, AncestorRealValue = realValue, SourceValue = p.BaseValue, SourceRealValue = realValue,
                    TargetValue = p.BaseValue, TargetRealValue = realValue, MergeValue = p.BaseValue, MergeRealValue = realValue
                };
                data.Properties.Add(merge);
            }
            return merge;
        }
        // Source changes are applied first and target changes second, so when both sides changed a
        // property the target value becomes the merge value. With ancestor A, source B and target
        // C the result is C; with only the source changed it is B; with only the target changed it
        // is C.
        foreach (var data in source)
        {
            foreach (var p in data.Properties)
            {
                var merge = Get(data.Id, p);
                merge.SourceValue = p.Value;
                merge.SourceRealValue = p.Value?.ToString();
                merge.IsSourceChange = true;
                merge.MergeValue = p.Value;
                merge.MergeRealValue = p.Value?.ToString();
            }
        }
        foreach (var data in target)
        {
            foreach (var p in data.Properties)
            {
                var merge = Get(data.Id, p);
                merge.TargetValue = p.Value;
                merge.TargetRealValue = p.Value?.ToString();
                merge.IsTargetChange = true;
                merge.MergeValue = p.Value;
                merge.MergeRealValue = p.Value?.ToString();
            }
        }
        return result.Values.ToList();
    }

    /// <summary>
    /// 读取工程数据的服务：当前工程即当前服务，其他工程放在一个独立的服务里，用当前服务的元模型（语义、元素类型）
    /// </summary>
    internal static ICurrentService ServiceOf(ProjectInstance project)
    {
        var work = SingleApp.Instance().CurrentWork;
        // The open project is read through the current service itself. Any other project gets a
        // fresh service that is loaded with the current schema and customisation before the
        // project.
        if (project == work?.ProjectMode)
        {
            return work;
        }
        var service = new CurrentService();
        service.ChangeSchema(work?.SchemaMode);
        service.ChangeCustomization(work?.CustomizationMode);
        service.ChangeProject(project);
        return service;
    }

    private static Avalonia.Controls.Window MainWindow()
    {
        // Returns null when the application is not running under a classic desktop lifetime.
        return (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
    }
}
