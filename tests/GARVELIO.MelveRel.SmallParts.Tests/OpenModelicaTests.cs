/*
 * Covers three parts of the OpenModelica support. The first reads model-instance JSON in which an
 * element's type is either a plain name or an object carrying the class name. The second exports a
 * block with a connector to a .mo file. The third checks how the controller reports a missing
 * compiler; it changes process-wide environment variables and restores them in finally, so the
 * change lasts only as long as the test.
 */
using System.Text.Json;
using GARVELIO.MelveRel.Extend.Tests;
using GARVELIO.MelveRel.OpenModelica;
using Xunit;

namespace GARVELIO.MelveRel.SmallParts.Tests;

public class OpenModelicaTests
{
    [Fact]
    public void ModelInstanceJson_ReadsPredefinedAndClassTypesByName()
    {
        const string json = """
            {"name":"M","restriction":"model","elements":[
              {"$kind":"component","name":"x","type":"Real","modifiers":{"start":"1"},"value":{"binding":2.5}},
              {"$kind":"component","name":"u","type":{"name":"Modelica.Blocks.Interfaces.RealInput","restriction":"connector"}}]}
            """;

        var model = JsonSerializer.Deserialize<ModelicaModel>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        // Both forms of type end up as one string: "Real" as given, and the object by its name
        // field.
        Assert.Equal(new[] { "Real", "Modelica.Blocks.Interfaces.RealInput" }, model!.Elements.Select(e => e.Type));
        // Modifiers and Value stay JsonElement values, read here with GetProperty, GetString and
        // GetDouble.
        Assert.Equal("1", model.Elements[0].Modifiers.GetProperty("start").GetString());
        Assert.Equal(2.5, model.Elements[0].Value.Binding.GetDouble());
    }

    [Fact]
    public void Export_OfABlockWithAnUntypedConstraintProperty_StillWritesItsConnections()
    {
        ModelFixture.Schemas(("mo:Block", "Block", new string[0]), ("mo:ConstraintProperty", "ConstraintProperty", new string[0]),
            ("mo:Connector", "Connector", new string[0]), ("mo:ConnectorEnd", "ConnectorEnd", new string[0]), ("mo:Class", "Class", new string[0]));
        var tank = ModelFixture.Item("tank", "mo:Block", "Tank");
        // The connector pipe has two ends whose role values name the classes inlet and outlet, and
        // the constraint property law is given no type.
        ModelFixture.Load(tank,
            ModelFixture.Item("law", "mo:ConstraintProperty", "law", "tank"),
            ModelFixture.Item("pipe", "mo:Connector", "", "tank"),
            ModelFixture.Item("end1", "mo:ConnectorEnd", "", "pipe", ("role", "inlet")),
            ModelFixture.Item("end2", "mo:ConnectorEnd", "", "pipe", ("role", "outlet")),
            ModelFixture.Item("inlet", "mo:Class", "inlet"),
            ModelFixture.Item("outlet", "mo:Class", "outlet"));
        var file = Path.Combine(Directory.CreateTempSubdirectory("mo-").FullName, "Tank.mo");

        ModelicaExportService.Instance.ExportModelica(tank, file, 0);

        // The connection is written from the two end roles even though law has no type.
        Assert.Contains("connect(inlet,outlet)", File.ReadAllText(file));
    }

    [Fact]
    public void Controller_WithoutOmcInstalled_InitFailsAndRequestsSayWhy()
    {
        var path = Environment.GetEnvironmentVariable("PATH");
        var home = Environment.GetEnvironmentVariable("OPENMODELICAHOME");
        var empty = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // With PATH and OPENMODELICAHOME both pointing at an empty folder, omc cannot be
            // found.
            Environment.SetEnvironmentVariable("PATH", empty);
            Environment.SetEnvironmentVariable("OPENMODELICAHOME", empty);
            var omc = OpenModelicaController.Instance;

            // Init returns 0 when it fails and keeps the reason for GetErrorString, and later
            // requests throw instead of running.
            Assert.Equal(0, omc.Init());
            Assert.Contains("not installed", omc.GetErrorString());
            Assert.Throws<InvalidOperationException>(() => omc.LoadModel("/tmp/M.mo"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("OPENMODELICAHOME", home);
            Directory.Delete(empty);
        }
    }
}
