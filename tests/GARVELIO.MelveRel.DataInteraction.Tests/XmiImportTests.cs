/*
 * Tests GenerateXmiService.ImportMagicDrawXmiFile. An XMI string is written to its own temp
 * folder, imported, and the elements are looked up in the shared current work through
 * DataExtends.TryGetDataItem. A good file must become a new project named after the file, with
 * each element under its XMI owner and each relation's ends set. A file that is not XMI must
 * return false and leave the current project untouched. Schemas registers the metaclasses the
 * import maps XMI types onto, and each test deletes its temp folder at the end.
 */
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend.Tests;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataInteraction.Tests;

/// <summary>
/// A MagicDraw XMI file becomes a new project holding its model.
/// </summary>
public class XmiImportTests
{
    /// <summary>
    /// The model holds a package with two classes. Car owns a comment, an attribute and a
    /// generalization. There is also a dependency between the classes, and a usage whose supplier
    /// c9 does not appear in the file.
    /// </summary>
    private const string CarModel = """
        <?xml version="1.0" encoding="UTF-8"?>
        <xmi:XMI xmi:version="2.5" xmlns:xmi="http://www.omg.org/spec/XMI/20131001" xmlns:uml="http://www.omg.org/spec/UML/20131001">
          <uml:Model xmi:type="uml:Model" xmi:id="m1" name="Model">
            <packagedElement xmi:type="uml:Package" xmi:id="p1" name="Pkg">
              <packagedElement xmi:type="uml:Class" xmi:id="c1" name="Car">
                <ownedComment xmi:type="uml:Comment" xmi:id="k1" body="Four wheels"/>
                <ownedAttribute xmi:type="uml:Property" xmi:id="a1" name="wheels" type="c2"/>
                <generalization xmi:type="uml:Generalization" xmi:id="g1" general="c2"/>
              </packagedElement>
              <packagedElement xmi:type="uml:Class" xmi:id="c2" name="Vehicle"/>
              <packagedElement xmi:type="uml:Dependency" xmi:id="d1" name="uses" client="c1" supplier="c2"/>
              <packagedElement xmi:type="uml:Usage" xmi:id="u1" client="c1" supplier="c9"/>
            </packagedElement>
          </uml:Model>
        </xmi:XMI>
        """;

    /// <summary>
    /// A fresh temp subdirectory per call keeps the tests' files apart. The dot is removed from the
    /// random part so ".xmi" stays the only extension, and the project name comes from the file
    /// name without it.
    /// </summary>
    private static string WriteFile(string text)
    {
        var dir = Directory.CreateTempSubdirectory("xmi-import").FullName;
        var path = Path.Combine(dir, "car" + Path.GetRandomFileName().Replace(".", "") + ".xmi");
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// The third tuple element lists base schemas, so Usage is registered as a kind of Dependency.
    /// </summary>
    private static void Schemas() => ModelFixture.Schemas(
        ("xi-Model", "Model", new string[0]), ("xi-Package", "Package", new string[0]), ("xi-Class", "Class", new string[0]),
        ("xi-Property", "Property", new string[0]), ("xi-Comment", "Comment", new string[0]),
        ("xi-Generalization", "Generalization", new string[0]), ("xi-Dependency", "Dependency", new string[0]), ("xi-Usage", "Usage", new[] { "xi-Dependency" }));

    [Fact]
    public async Task An_xmi_file_becomes_a_new_project_with_its_elements_under_their_owners()
    {
        Schemas();
        var path = WriteFile(CarModel);

        Assert.True(await GenerateXmiService.Instance().ImportMagicDrawXmiFile(path));

        var work = SingleApp.Instance().CurrentWork;
        // The project's key is also the id of its root package, which Get looks up below.
        var key = work.ProjectMode.Key;
        Assert.Equal(Path.GetFileNameWithoutExtension(path), work.ProjectMode.ProjectService.ProjectName);
        DataItem Get(string id) => DataExtends.TryGetDataItem(work, id, out var item) ? item : throw new Xunit.Sdk.XunitException("missing " + id);
        // The new project's root package (named after the project) holds the XMI model's elements.
        Assert.Equal((AppConsts.ProjectKind, Path.GetFileNameWithoutExtension(path)), (Get(key).OwnerId, Get(key).Value));
        Assert.Equal((key, "Pkg"), (Get("p1").OwnerId, Get("p1").Value));
        Assert.Equal(("p1", "Car"), (Get("c1").OwnerId, Get("c1").Value));
        Assert.Equal(("c1", "wheels"), (Get("a1").OwnerId, Get("a1").Value));
        Assert.Equal(("c1", "Four wheels"), (Get("k1").OwnerId, Get("k1").Value));
        // The generalization's source is the owning class c1, and its target is the general class
        // c2.
        Assert.Equal(("c1", "c2"), (Get("g1").SourceId, Get("g1").TargetId));
        Assert.Equal(("c1", "c2", "uses"), (Get("d1").SourceId, Get("d1").TargetId, Get("d1").Value));
        // A relation to an element that is not in the file is left out.
        Assert.False(DataExtends.TryGetDataItem(work, "u1", out _));
        // The project archive at ModzipPath is unlocked before the temp folder is deleted.
        FileOperationService.Instance().UnLockFile(DataStorageService.Instance().ModzipPath);
        Directory.Delete(Path.GetDirectoryName(path)!, true);
    }

    [Fact]
    public async Task A_file_that_is_not_xmi_is_refused_and_no_project_is_made()
    {
        Schemas();
        ModelFixture.Load();
        // The current ProjectMode object is kept, so Assert.Same below can prove that no other
        // project replaced it.
        var before = SingleApp.Instance().CurrentWork.ProjectMode;

        var path = WriteFile("not a model");

        Assert.False(await GenerateXmiService.Instance().ImportMagicDrawXmiFile(path));

        Assert.Same(before, SingleApp.Instance().CurrentWork.ProjectMode);
        Directory.Delete(Path.GetDirectoryName(path)!, true);
    }
}
