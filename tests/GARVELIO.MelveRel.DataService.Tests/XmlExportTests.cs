/*
 * Round-trips an IDE system model through the XML service's file writer and reader. It checks that
 * ids, names, parameters and subsystem references survive, and that reading a missing file, a
 * truncated file or an empty string gives null instead of an exception. Temp names use a GUID in
 * "N" form, 32 hex digits without dashes, so runs don't collide.
 */
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.Proxyer;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

public class XmlExportTests
{
    [Fact]
    public void An_IDE_system_model_written_to_xml_reads_back_with_its_parameters_and_subsystems()
    {
        var file = Path.Combine(Path.GetTempPath(), "ide-" + Guid.NewGuid().ToString("N") + ".xml");
        var model = new IDESystemModel();
        var system = new IDESystem { Id = "b1", Name = "Engine" };
        system.Parameters.Add(new IDEParameter { Id = "p1", Name = "mass", Type = "Real", Value = "12.5" });
        system.SubSystems.Add(new IDESubSystem { RefId = "b2" });
        model.Systems.Add(system);

        XmlService.Instance().SerializeToXml(file, model);
        var back = XmlService.Instance().DeserializeFromXml<IDESystemModel>(file);

        var s = Assert.Single(back.Systems);
        Assert.Equal(("b1", "Engine"), (s.Id, s.Name));
        var p = Assert.Single(s.Parameters);
        Assert.Equal(("p1", "mass", "Real", "12.5"), (p.Id, p.Name, p.Type, p.Value));
        Assert.Equal("b2", Assert.Single(s.SubSystems).RefId);
    }

    [Fact]
    public void Reading_a_missing_or_broken_xml_file_gives_nothing_instead_of_throwing()
    {
        var file = Path.Combine(Path.GetTempPath(), "bad-" + Guid.NewGuid().ToString("N") + ".xml");

        // The file has not been created yet at this point.
        Assert.Null(XmlService.Instance().DeserializeFromXml<IDESystemModel>(file));
        // Both elements are opened and never closed, so the XML is malformed.
        File.WriteAllText(file, "<IDESystemModel><Systems>");
        Assert.Null(XmlService.Instance().DeserializeFromXml<IDESystemModel>(file));
        // Deserialize reads from a string rather than a file.
        Assert.Null(XmlService.Instance().Deserialize<IDESystemModel>(""));
    }
}
