using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// 设置 > 自定义图's button dialog: a button's own default values (指定自己的值) beside the project's in 工程选项.
/// </summary>
public class CustomButtonValuesTests
{
    [AvaloniaFact]
    public async Task A_buttons_own_values_stay_the_buttons_and_leave_the_project_options_defaults()
    {
        var root = await DiagramKindsTests.NewProject();
        ToolboxDefaultsTests.SetDefault("类", "是否抽象", "true");

        // 新建按钮: element type 类, 指定自己的值 with 是否抽象 false, read as 确定 reads it (CreateButtonData).
        var dialog = new AddOrEditButtonViewModel();
        dialog.BtnGeneralViewModel.SelectedButtonModelData = "Class";
        dialog.BtnElementPropertyViewModel.SetPropertyValue = true;
        dialog.BtnElementPropertyViewModel.DefaultPropertyViewModel.DataGridPropertyDataSource!.Cast<PropertyDataEntity>().Single(r => r.PropertyName == "是否抽象").PropertyValue = "false";
        Assert.Equal("false", dialog.BtnToolBarDefaultValues!.Single(v => v.PropertyId == "uml.Classifier.isAbstract").DefaultValue);

        // A 类 made in the model tree still takes the project's default.
        var made = DataCreationService.GetService<INonRelationalDataCreation>("c.Class").CreateNew(root.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(made, "isAbstract", out var value));
        Assert.Equal("true", value.Value);
    }
}
