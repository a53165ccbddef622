/*
 * Checks two CommonClass behaviours. A BatchView serialised with Newtonsoft.Json carries each
 * model's ReqId and property values under qualeraData.DataModels. Global.LocalConfigPath is an
 * existing edition folder inside the scratch home.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARVELIO.MelveRel.CommonClass.Tests;

public class CommonClassTests
{
    /// <summary>
    /// Runs before every test, so the home folder is redirected before any config path is computed.
    /// </summary>
    public CommonClassTests() => TestHome.Use();

    [Fact]
    public void BatchView_SerialisesItsExportedModelsWithTheirProperties()
    {
        var model = new DataModel { Id = "1", Name = "Req", IsDiagram = false, ReqId = "R-1" };
        model.PropertyModels.Add(new PropertyModel { Name = "text", Value = "shall" });
        var batch = new BatchView { documentId = "d1,d2", uuid = "u" };
        batch.qualeraData.DataModels.Add(model);

        var json = JObject.Parse(JsonConvert.SerializeObject(batch));

        var sent = json["qualeraData"]["DataModels"][0];
        Assert.Equal("R-1", (string)sent["ReqId"]);
        Assert.Equal("shall", (string)sent["PropertyModels"][0]["Value"]);
    }

    [Fact]
    public void LocalConfigPath_IsTheEditionFolderInDocuments_CreatedOnUse()
    {
        var path = Global.LocalConfigPath;

        Assert.True(System.IO.Directory.Exists(path));
        Assert.Equal("GARVELIO MelveRel", System.IO.Path.GetFileName(path));
        Assert.StartsWith(TestHome.Home, path);
    }
}
