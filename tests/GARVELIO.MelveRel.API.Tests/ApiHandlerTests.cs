using System.Reflection;
using Avalonia.Threading;
using MediatR;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using GARVELIO.MelveRel.API.Auth;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Controllers;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend.Tests;
using GARVELIO.MelveRel.Interface;
using Xunit;

namespace GARVELIO.MelveRel.API.Tests;

/// <summary>
/// The openApi jobs sent through MediatR, registered from the API assembly as ApiBootstrap does,
/// against a small model loaded as the current project ("project").
/// </summary>
public class ApiHandlerTests
{
    private readonly IMediator _mediator;

    public ApiHandlerTests()
    {
        var services = new ServiceCollection();
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(ModelController).Assembly));
        _mediator = services.BuildServiceProvider().GetRequiredService<IMediator>();

        ModelFixture.Schemas(("api:Package", "Package", new string[0]), ("api:Class", "Class", new string[0]));
        var pkg = ModelFixture.Item("pkg", "api:Package", "Pkg");
        var a = ModelFixture.Item("a", "api:Class", "Engine", "pkg");
        var b = ModelFixture.Item("b", "api:Class", "Wheel", "pkg");
        ModelFixture.Load(pkg, a, b);
        var project = SingleApp.Instance().CurrentWork.ProjectMode;
        project.Key = "project";
        DataStorageService.Instance().SetProjectInstance(project);
    }

    [Fact]
    public async Task GetModelInfo_ReturnsTheElementWithItsMetaclass()
    {
        var result = await _mediator.Send(new GetModelInfo("project", "a"));
        Assert.Equal(1000, result.Code);
        Assert.Equal("Engine", result.Data.Name);
        Assert.Equal("pkg", result.Data.OwnerId);
        Assert.Equal("Class", result.Data.Type);
    }

    [Fact]
    public async Task SearchByName_FlagsAnOrdinaryElementAsNoRelation()
    {
        // The search walks the model from the package whose id is the project's key.
        SingleApp.Instance().CurrentWork.ProjectMode.Key = "business";
        var result = await _mediator.Send(new SearchByNameCommand("business", "Engine"));
        Assert.Equal(1000, result.Code);
        Assert.False(Assert.Single(result.Data).IsRelation);
    }

    [Fact]
    public async Task GetModelInfo_UnknownElement_IsModelIdError()
    {
        var result = await _mediator.Send(new GetModelInfo("project", "nope"));
        Assert.Equal(2000, result.Code);
    }

    [Fact]
    public async Task GetChildren_ListsTheOwnedElements()
    {
        var result = await _mediator.Send(new GetChildrenListCommand("project", "pkg"));
        Assert.Equal(1000, result.Code);
        Assert.Equal(new[] { "Engine", "Wheel" }, result.Data.DataModels.Select(m => m.Name).OrderBy(n => n));
    }

    [Fact]
    public async Task PropertyList_HoldsNameOwnerAndQualifiedName()
    {
        var result = await _mediator.Send(new GetModelPropertyListCommand("project", "a"));
        Assert.Equal(1000, result.Code);
        Assert.Equal("Engine", result.Data["名称"]);
        Assert.Equal("Pkg", result.Data["所属元素"]);
        Assert.True(result.Data.ContainsKey("全称"));
    }

    [Fact]
    public async Task Rename_ToTheSameName_SucceedsWithoutChange()
    {
        var result = await _mediator.Send(new UpdateModelNameCommand("project", "a", "Engine"));
        Assert.Equal(1000, result.Code);
    }

    [Fact]
    public async Task Rename_IsUndoneAsOneStep()
    {
        BusinessCommandService.Instance().DataCollectorBinding();
        GlobalInterfaceController.Instance().MainViewOperate = DispatchProxy.Create<IMainViewOperate, Absent>();
        GlobalInterfaceController.Instance().MenuViewOperate = DispatchProxy.Create<IMenuViewOperate, Absent>();
        var sent = _mediator.Send(new UpdateModelNameCommand("project", "a", "Motor"));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(1000, (await sent).Code);

        WholeCommandService.Instance().Undo();
        SingleApp.Instance().CurrentWork.TryGetDataItem("a", out DataItem a);
        Assert.Equal("Engine", a.Value);
    }

    [Fact]
    public async Task Delete_AnswersOnlyAfterTheUiThreadHasDeleted()
    {
        var sent = _mediator.Send(new DeleteModelCommand("project", new List<string> { "b" }));
        // The deletion runs on the UI thread; the answer (and any failure) waits for it.
        Assert.False(sent.IsCompleted);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(1000, (await sent).Code);
    }

    /// <summary>A studio service that is not shown: its calls do nothing.</summary>
    public class Absent : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) => null;
    }

    [Fact]
    public async Task ActiveProject_ReportsTheCurrentProject()
    {
        var result = await _mediator.Send(new ActiveCommand());
        Assert.Equal(1000, result.Code);
        Assert.Equal("project", result.Data.Id);
        Assert.False(result.Data.Online);
    }

    [Fact]
    public async Task Merge_IsNotOffered()
    {
        Assert.Equal(1008, (await _mediator.Send(new MergeCommand("project"))).Code);
    }

    [Fact]
    public async Task OpenDiagram_UnknownDiagram_IsOpenDiagramFail()
    {
        Assert.Equal(2004, (await _mediator.Send(new OpenDiagramCommand("project", "nope"))).Code);
    }

    [Fact]
    public async Task OpenProject_MissingFile_IsOpenProjectFail()
    {
        var result = await _mediator.Send(new OpenProjectCommand(Path.Combine(Path.GetTempPath(), "no-such.garvelio")));
        Assert.Equal(1007, result.Code);
    }

    [Fact]
    public async Task AnotherProjectId_IsRejectedBeforeAnyChange()
    {
        Assert.Equal(1001, (await _mediator.Send(new DeleteModelCommand("other", new List<string> { "a" }))).Code);
        Assert.Equal(1001, (await _mediator.Send(new SaveProjectCommand("other"))).Code);
        Assert.Equal(1001, (await _mediator.Send(new CreateModelCommand("other", "pkg", "Class", new List<string>()))).Code);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem("a", out DataItem _));
    }

    [Fact]
    public async Task ImportRequirement_IntoANonPackage_AsksForAPackage()
    {
        var result = await _mediator.Send(new ImportRequirementCommand("req.xlsx", "project", "a"));
        Assert.Equal((int)APIResponseCode.请打开包, result.Code);
    }

    [Fact]
    public async Task UpdateRequirementId_OnANonRequirement_IsRefused()
    {
        var result = await _mediator.Send(new UpdateRequirementIdCommand("project", "a", "R-1"));
        Assert.Equal((int)APIResponseCode.当前打开模型不是需求, result.Code);
    }

    [Fact]
    public async Task ExportXmi_IntoAMissingFolder_IsPathIsNotExist()
    {
        var filePath = Path.Combine(Path.GetTempPath(), "no-such-folder-" + Guid.NewGuid(), "model.xmi");
        var result = await _mediator.Send(new ExportXmiCommand(filePath, "project", new List<string> { "a" }, true));
        Assert.Equal(4002, result.Code);
        Assert.False(File.Exists(filePath));
    }

    [Fact]
    public async Task ExportExcel_OfANonTable_IsModelIsNotTable()
    {
        var result = await _mediator.Send(new ExportExcelCommand("project", "a", Path.Combine(Path.GetTempPath(), "a.xlsx")));
        Assert.Equal(4003, result.Code);
    }

    [Fact]
    public void OrmTree_GivesTheOpenProjectsModelAsJson()
    {
        // The model tree starts at the project node.
        SingleApp.Instance().CurrentWork.TryGetDataItem("pkg", out DataItem pkg);
        pkg.OwnerId = "project";
        var result = Assert.IsType<ContentResult>(new ForORMController().tree("project"));
        Assert.StartsWith("application/json", result.ContentType);
        var view = Newtonsoft.Json.JsonConvert.DeserializeObject<GARVELIO.MelveRel.CommonClass.ModelView>(result.Content);
        Assert.Contains(view.DataModels, m => m.Id == "a" && m.Name == "Engine" && m.OwnerId == "pkg");
    }

    [Fact]
    public void OrmTree_OfAnotherProject_Fails()
    {
        var result = Assert.IsType<ObjectResult>(new ForORMController().tree("other"));
        Assert.Equal(500, result.StatusCode);
    }

    [Fact]
    public async Task OrmEdit_OfAnUnknownElement_IsNotFoundAndKeepsNoSession()
    {
        var result = await new ForORMController().editPro("project", "nope", "token-1", "doc-1", "uuid-1");
        Assert.IsType<NotFoundObjectResult>(result);
        Assert.DoesNotContain("uuid-1", GARVELIO.MelveRel.ORM.ORMProxy.Instance()._uuids);
    }

    [Theory]
    [InlineData(null, 6001)]
    [InlineData("Token abc", 6002)]
    [InlineData("Bearer wrong-key", 6003)]
    public void ApiKeyFilter_RefusesMissingOrWrongKeys(string header, int code)
    {
        var context = FilterContext(header);
        new ApiKeyAuthFilter(NullLogger<ApiKeyAuthFilter>.Instance).OnAuthorization(context);
        var result = Assert.IsType<UnauthorizedObjectResult>(context.Result);
        Assert.Equal(code, ((ApiResponse<string>)result.Value).Code);
    }

    [Fact]
    public void ApiKeyFilter_LetsTheCurrentKeyThrough()
    {
        ApiBootstrap.SetCurrentApiKey("key-1");
        var context = FilterContext("Bearer key-1");
        new ApiKeyAuthFilter(NullLogger<ApiKeyAuthFilter>.Instance).OnAuthorization(context);
        Assert.Null(context.Result);
        Assert.Equal("key-1", context.HttpContext.Items["ApiKey"]);
    }

    private static AuthorizationFilterContext FilterContext(string header)
    {
        var http = new DefaultHttpContext();
        if (header != null)
        {
            http.Request.Headers["Authorization"] = header;
        }
        var action = new ActionContext(http, new RouteData(), new ActionDescriptor { EndpointMetadata = new List<object>() });
        return new AuthorizationFilterContext(action, new List<IFilterMetadata>());
    }
}
