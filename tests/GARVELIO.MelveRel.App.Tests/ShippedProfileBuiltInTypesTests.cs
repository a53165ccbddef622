using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The shipped Profiles (UML_Standard_Profile, SysML_Profile) give a SysML project's 模块定义图 the built-in
/// Boolean, Integer, Real and String.
/// </summary>
public class ShippedProfileBuiltInTypesTests
{
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";

    /// <summary>A new SysML project with a 模块定义图, a 模块 with a 值属性 made in the tree; the 类型 row the panel shows for it.</summary>
    private static async Task<GridEditor> TypeRow()
    {
        var root = await T.Start();
        T.NewView(root, "8ae70f22-58f5-41b8-baa8-f21e09c39781");
        T.Create(T.Create(root, "模块"), "值属性");
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        return panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type");
    }

    [AvaloniaFact]
    public async Task The_type_picker_of_a_value_property_lists_the_uml_and_sysml_built_in_types()
    {
        var type = await TypeRow();

        // "…" on 类型 opens the picker as its editor does.
        var picker = new ListyleSingleSelectEditorViewModel();
        picker.InitData(type.MainData, type.Key, type.SchemaProperty.Control);
        var names = picker.ListDataSource.Select(n => n.Name).ToList();
        foreach (var name in new[] { "Boolean", "Integer", "Real", "String" })
        {
            Assert.Contains(name + "[UML_Standard_Profile::PrimitiveTypes]", names);
            Assert.Contains(name + "[SysML_Profile::Libraries::PrimitiveValueTypes]", names);
        }
        type.Value = SysmlReal;
        Assert.Equal("Real", Assert.Single(type.DisplayValue).Text);
    }

    [AvaloniaFact]
    public async Task A_value_property_typed_real_shows_real_after_save_and_open()
    {
        var type = await TypeRow();
        type.Value = SysmlReal;
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));

        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.Equal("Real", Assert.Single(type.GetDisplayValue(SysmlReal)).Text);
        DataStorageService.Instance().CloseProject();
    }
}
