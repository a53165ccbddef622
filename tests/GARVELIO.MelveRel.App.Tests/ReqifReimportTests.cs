using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.Reqif.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using D = GARVELIO.MelveRel.App.Tests.DependencyMatrixTests;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A ReqIF imported again finds its relations by their IDENTIFIER and makes none again.</summary>
public class ReqifReimportTests
{
    /// <summary>导入 > ReqIF of the file into the package, 确定 on the overwrite question.</summary>
    private static async Task Import(string file, DataItem package)
    {
        var import = ReqifService.ImportRequrimentFromReqif(file, package.Id);
        await SimulationMenusTests.Until(() => import.IsCompleted || T.window.OwnedWindows.Any(w => w.Title == "询问"));
        if (!import.IsCompleted) D.Click(T.window.OwnedWindows.First(w => w.Title == "询问"), "确定");
        Assert.True(await import);
    }

    /// <summary>
    /// 文件 > 导出 > 规范 of a package with requirements A, B and a 派生需求 A→B, imported back twice (A's text edited in the
    /// file): one relation A→B, A's text updated; the file with the relation's IDENTIFIER of another tool, imported twice,
    /// adds that relation once.
    /// </summary>
    [AvaloniaFact]
    public async Task A_specification_imported_back_twice_keeps_one_relation_per_identifier()
    {
        var root = await T.Start();
        var package = T.Create(root, "包");
        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryAttachExtraStereotypes(package, "Specification".ToStereotypeId(SchemaOrigin.ReqIF)));
        var a = T.Create(package, "需求");
        var b = T.Create(package, "需求");
        Assert.True(a.TrySetDataPropertyValue("text", "不少于5吨"));
        var derive = DataCreationService.GetService<IRelationalDataCreation>("c.DeriveReqt").CreateNew(package.Id, a.Id, b.Id);
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reqif");

        new MenuViewModel().ExportSpecfications.Execute().Subscribe();
        var pick = await D.Dialog<ProjectTreeMultiSelectionView>();
        var tree = pick.ViewModel!.SingleSelectionVM;
        await SimulationMenusTests.Until(() => tree.TreeDataSource.Any(n => n.DataId == root.Id));
        tree.SelectedEntity = tree.TreeDataSource.Single(n => n.DataId == root.Id).SubNodes.Single(n => n.DataId == package.Id);
        pick.ViewModel.AddCommand.Execute().Subscribe();
        D.Click(pick, "确定");
        var save = await D.Dialog<ExportReqIFFileView>();
        save.FindControl<TextBox>("TextBoxPart")!.Text = file;
        D.Click(save, "确定");
        await SimulationMenusTests.Until(() => File.Exists(file));
        File.WriteAllText(file, File.ReadAllText(file).Replace("不少于5吨", "不少于6吨"));

        int Relations() => work.ProjectMode.ProjectBusiness.Values.SelectMany(x => x.DataModels.Values).Count(o => o.SourceId == a.Id && o.TargetId == b.Id);
        await Import(file, package);
        await Import(file, package);
        Assert.Equal(1, Relations());
        Assert.True(a.TryGetDataProperty("text", out var text));
        Assert.Equal("不少于6吨", text.Value);

        File.WriteAllText(file, File.ReadAllText(file).Replace(derive.Id, "_other-tool-relation"));
        await Import(file, package);
        await Import(file, package);
        Assert.Equal(2, Relations());
        Assert.True(work.TryGetDataItem("_other-tool-relation", out var other));
        Assert.Equal(("Derive".ToSchemaId(), a.Id, b.Id), (other.SchemaId, other.SourceId, other.TargetId));
    }
}
