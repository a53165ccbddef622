/*
 * Tests for the UML parser service. It reads XMI text, single XMI files or unpacked .mdzip folders
 * into a UML syntax tree, and writes such a tree back into an XMI template. xUnit builds a new
 * instance for each test, so every test gets its own temporary directory and makes it the current
 * directory. Relative names such as "Template.xmi" then resolve there. Dispose restores the old
 * directory and deletes the temporary one. Several tests export and read the result back, checking
 * that links, flags and counts survive the round trip.
 */
using System.Xml;
using GARVELIO.MelveRel.UMLParser;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using Xunit;

namespace GARVELIO.MelveRel.UMLParser.Tests;

/// <summary>
/// The parser's jobs: XMI text or files (a single .xmi or an unpacked .mdzip folder) into the UML
/// syntax tree, and a syntax tree into an XMI file. One class, since the writer reads its
/// template from the current directory.
/// </summary>
public class ParseServiceTests : IDisposable
{
    /// <summary>
    /// The XMI root opening tag with its namespaces. Each model text appends its body and the
    /// closing tag.
    /// </summary>
    private const string XmiHead = """
        <?xml version="1.0" encoding="UTF-8"?>
        <xmi:XMI xmi:version="2.5" xmlns:xmi="http://www.omg.org/spec/XMI/20131001" xmlns:uml="http://www.omg.org/spec/UML/20131001" xmlns:sysml="http://www.omg.org/spec/SysML/20181001/SysML" xmlns:diagram="http://www.nomagic.com/ns/magicdraw/core/diagram/1.0">
        """;

    // The attribute's type is declared after it, so it is linked once the whole file is read.
    private const string CarModel = XmiHead + """
          <uml:Model xmi:type="uml:Model" xmi:id="m1" name="Model">
            <packagedElement xmi:type="uml:Package" xmi:id="p1" name="Pkg">
              <packagedElement xmi:type="uml:Class" xmi:id="c1" name="Car" isAbstract="true">
                <ownedAttribute xmi:type="uml:Property" xmi:id="a1" name="wheels" type="c2" visibility="private"/>
              </packagedElement>
              <packagedElement xmi:type="uml:Class" xmi:id="c2" name="Wheel"/>
            </packagedElement>
          </uml:Model>
          <sysml:Block xmi:id="s1" base_Class="c1"/>
        </xmi:XMI>
        """;

    /// <summary>
    /// Created per instance, so tests never see each other's files.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("umlparser").FullName;
    /// <summary>
    /// Captured when the field is initialised, before the constructor changes the current
    /// directory.
    /// </summary>
    private readonly string oldDirectory = Environment.CurrentDirectory;

    public ParseServiceTests()
    {
        Environment.CurrentDirectory = dir;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = oldDirectory;
        // Recursive delete, which also removes the copied template and any written files.
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Single throws when there is no package of that name or more than one.
    /// </summary>
    private static Package Pkg(Model model, string name) =>
        model.packagedElement.OfType<Package>().Single(p => p.name == name);

    [Fact]
    public void XmiText_becomes_the_syntax_tree_with_late_references_linked()
    {
        XmiDataView view = new ParseService().GetStructureByxmiString(CarModel, XMICategory.MagicDraw, XMIFileType.XmiFile);

        Assert.Equal("m1", view.ModelView.getXmiId());
        Package pkg = Pkg(view.ModelView, "Pkg");
        Class_ car = pkg.packagedElement.OfType<Class_>().Single(c => c.name == "Car");
        Assert.True(car.isAbstract);
        Property wheels = Assert.Single(car.ownedAttribute);
        Assert.Equal(VisibilityKind.private_, wheels.visibility);
        // Assert.Same checks that the attribute's type is the Wheel object of the tree itself,
        // linked after the whole text was read.
        Assert.Same(pkg.packagedElement.Single(c => c.name == "Wheel"), wheels.type);
        var block = Assert.Single(view.AdditionalStereotypeNodes);
        // The stereotype outside the Model element is kept as an additional node with its prefix,
        // node type and base id.
        Assert.Equal(("sysml", "Block", "c1"), (block.Prefix, block.nodeType, block.base_Id));
    }

    [Fact]
    public void Syntax_tree_is_written_into_the_template_and_reads_back()
    {
        // The shipped template, which the writer reads from the working directory.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Template.xmi"), "Template.xmi");
        XmiDataView view = new ParseService().GetStructureByxmiString(CarModel, XMICategory.MagicDraw, XMIFileType.XmiFile);
        string outFile = Path.Combine(dir, "out.xmi");

        // "2021x" is what appears below as the exporter version.
        new ParseService().GenerateXmiFile(view, outFile, XMICategory.MagicDraw, "2021x");

        XmlDocument written = new XmlDocument();
        written.Load(outFile);
        Assert.Equal("2021x", written.GetElementsByTagName("xmi:exporterVersion")[0].InnerText);
        XmlElement property = (XmlElement)written.GetElementsByTagName("ownedAttribute")[0];
        // Enum values lose the underscore that keeps them clear of C# keywords.
        Assert.Equal("private", property.GetAttribute("visibility"));
        // The type is written as the referenced id "c2", not as a name.
        Assert.Equal("c2", property.GetAttribute("type"));
        Assert.Single(written.GetElementsByTagName("sysml:Block"));

        // Reading the written file back must give the same model id and the Wheel link again.
        XmiDataView again = new ParseService().GetStructure(outFile, XMICategory.MagicDraw, XMIFileType.XmiFile);
        Assert.Equal("m1", again.ModelView.getXmiId());
        Class_ car = Pkg(again.ModelView, "Pkg").packagedElement.OfType<Class_>().Single(c => c.name == "Car");
        Assert.Equal("Wheel", car.ownedAttribute.Single().type.name);
    }

    [Fact]
    public void Unpacked_mdzip_reads_the_model_file_and_packages_kept_in_other_files()
    {
        string folder = Directory.CreateDirectory(Path.Combine(dir, "project")).FullName;
        // This file has the id "wrong". The assertion below shows that it is not used as the
        // model.
        File.WriteAllText(Path.Combine(folder, "old.mdxml"), XmiHead + """
              <uml:Model xmi:type="uml:Model" xmi:id="wrong" name="Old"/>
            </xmi:XMI>
            """);
        // The model refers to package lp1 through an href instead of holding it. lp1 is found in
        // the file lib_model.
        File.WriteAllText(Path.Combine(folder, "com.nomagic.magicdraw.uml_model.model"), XmiHead + """
              <uml:Model xmi:type="uml:Model" xmi:id="m1" name="Model">
                <packagedElement href="local:/PROJECT-1?resource=lib_umodel#lp1"/>
              </uml:Model>
            </xmi:XMI>
            """);
        File.WriteAllText(Path.Combine(folder, "lib_model"), XmiHead + """
              <uml:Package xmi:type="uml:Package" xmi:id="lp1" name="Library">
                <packagedElement xmi:type="uml:Class" xmi:id="e1" name="Engine"/>
              </uml:Package>
              <sysml:Block xmi:id="s1" base_Class="e1"/>
              <sysml:Block xmi:id="s2" base_Class="elsewhere"/>
            </xmi:XMI>
            """);

        // A folder path together with the Mdzip type reads the unpacked project.
        XmiDataView view = new ParseService().GetStructure(folder, XMICategory.MagicDraw, XMIFileType.Mdzip);

        // The .model file wins over the .mdxml one.
        Assert.Equal("m1", view.ModelView.getXmiId());
        Package library = Pkg(view.ModelView, "Library");
        // The library package comes with its own content, the single class Engine.
        Assert.Equal("Engine", Assert.Single(library.packagedElement).name);
        // Only the stereotypes of the elements taken from that file come along.
        Assert.Equal("e1", Assert.Single(view.AdditionalStereotypeNodes).base_Id);
    }

    [Fact]
    public void Unpacked_mdzip_takes_shared_elements_from_the_shared_model_files()
    {
        string folder = Directory.CreateDirectory(Path.Combine(dir, "shared")).FullName;
        // The href names sp2, which the two shared model files below may hold.
        File.WriteAllText(Path.Combine(folder, "project.model"), XmiHead + """
              <uml:Model xmi:type="uml:Model" xmi:id="m1" name="Model">
                <packagedElement href="Library.xml#sp2">
                  <xmi:Extension extender="MagicDraw UML 2021x">
                    <referenceExtension referentPath="Library::Units" referentType="Package" originalID="sp2"/>
                  </xmi:Extension>
                </packagedElement>
              </uml:Model>
            </xmi:XMI>
            """);
        // An unrelated shared package, there to check that the right file and element are chosen.
        File.WriteAllText(Path.Combine(folder, "a.shared_model"), XmiHead + """
              <uml:Package xmi:type="uml:Package" xmi:id="sp1" name="Other"/>
            </xmi:XMI>
            """);
        // sp2 sits nested inside Library here, not at the top level of the file.
        File.WriteAllText(Path.Combine(folder, "b.shared_model"), XmiHead + """
              <uml:Package xmi:type="uml:Package" xmi:id="sp0" name="Library">
                <packagedElement xmi:type="uml:Package" xmi:id="sp2" name="Units">
                  <packagedElement xmi:type="uml:DataType" xmi:id="t1" name="Meter"/>
                </packagedElement>
              </uml:Package>
            </xmi:XMI>
            """);

        XmiDataView view = new ParseService().GetStructure(folder, XMICategory.MagicDraw, XMIFileType.Mdzip);

        // The model's single element is Units itself (sp2), not its parent Library, together with
        // Units's own content.
        Package units = Assert.IsType<Package>(Assert.Single(view.ModelView.packagedElement));
        Assert.Equal(("sp2", "Units"), (units.getXmiId(), units.name));
        Assert.Equal("Meter", Assert.Single(units.packagedElement).name);
    }

    [Fact]
    public void Diagram_views_and_nested_symbol_styles_are_read_from_the_file_part()
    {
        // The diagram's binary object "BINARY-1" matches the filePart of the same name, which
        // holds the views and symbol styles that are read into the diagram.
        string xmi = XmiHead + """
              <uml:Model xmi:type="uml:Model" xmi:id="m1" name="Model">
                <xmi:Extension extender="MagicDraw UML 2021x">
                  <modelExtension>
                    <ownedDiagram xmi:type="uml:Diagram" xmi:id="d1" name="Overview">
                      <xmi:Extension extender="MagicDraw UML 2021x">
                        <diagramRepresentation>
                          <diagram:DiagramRepresentationObject type="Class Diagram">
                            <diagramContents>
                              <binaryObject streamContentID="BINARY-1"/>
                            </diagramContents>
                          </diagram:DiagramRepresentationObject>
                        </diagramRepresentation>
                      </xmi:Extension>
                    </ownedDiagram>
                  </modelExtension>
                </xmi:Extension>
              </uml:Model>
              <xmi:Extension extender="MagicDraw UML 2021x">
                <filePart name="BINARY-1" type="XML">
                  <mdOwnedViews>
                    <mdElement elementClass="Class" xmi:id="v1">
                      <elementID xmi:idref="c1"/>
                      <geometry>10, 20, 100, 60</geometry>
                    </mdElement>
                    <symbolStyles>
                      <mdElement elementClass="Style" xmi:id="st1">
                        <name>Class</name>
                        <stereotype href="SysML.xmi#SysML.Block"/>
                        <propertyManager elementClass="PropertyManager" xmi:id="pm1">
                          <propertyManagerID>_pm_1</propertyManagerID>
                          <fillColor xmi:value="#FFFFCC"/>
                        </propertyManager>
                      </mdElement>
                    </symbolStyles>
                  </mdOwnedViews>
                </filePart>
              </xmi:Extension>
            </xmi:XMI>
            """;
        string file = Path.Combine(dir, "diagram.xmi");
        File.WriteAllText(file, xmi);

        XmiDataView view = new ParseService().GetStructure(file, XMICategory.MagicDraw, XMIFileType.XmiFile);

        Diagram diagram = Assert.Single(view.OwnedDiagrams);
        Assert.Equal(("d1", "Class Diagram"), (diagram.getXmiId(), diagram.type));
        // The single view's elementID is the idref target "c1", and its geometry is the raw text.
        MDElement.MDElement shape = Assert.Single(diagram.mdOwnedViews.mdElement);
        Assert.Equal(("c1", "10, 20, 100, 60"), (shape.elementID, shape.geometry));
        StyleElement style = Assert.Single(diagram.mdOwnedViews.symbolStyles.StyleGroup);
        Assert.Equal(("Class", "SysML.Block"), (style.name, style.stereotype));
        // The property manager nested in the style becomes its single style property. Its
        // elementClass, id and managerID are kept.
        StyleElement manager = Assert.Single(style.StyleProperties);
        Assert.Equal(("PropertyManager", "pm1", "_pm_1"), (manager.elementClass, manager.id, manager.propertyManagerID));
        // Other child elements of the manager, such as fillColor, land in extProperties keyed by
        // element name with their xmi:value.
        Assert.Equal("#FFFFCC", manager.extProperties["fillColor"]);
    }

    /// <summary>Reads the XMI text, writes it into the shipped template and returns the file written.</summary>
    private string Export(string xmi)
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Template.xmi"), "Template.xmi");
        XmiDataView view = new ParseService().GetStructureByxmiString(xmi, XMICategory.MagicDraw, XMIFileType.XmiFile);
        string outFile = Path.Combine(dir, "out.xmi");
        new ParseService().GenerateXmiFile(view, outFile, XMICategory.MagicDraw, "2021x");
        return outFile;
    }

    [Fact]
    public void Multicast_object_flow_keeps_its_flag_through_export_and_reading()
    {
        // The object flow carries isMulticast="true", which must survive the export and the read
        // back.
        string outFile = Export(XmiHead + """
              <uml:Model xmi:type="uml:Model" xmi:id="m1" name="Model">
                <packagedElement xmi:type="uml:Activity" xmi:id="act" name="Act">
                  <node xmi:type="uml:CentralBufferNode" xmi:id="n1" name="A"/>
                  <node xmi:type="uml:CentralBufferNode" xmi:id="n2" name="B"/>
                  <edge xmi:type="uml:ObjectFlow" xmi:id="f1" source="n1" target="n2" isMulticast="true"/>
                </packagedElement>
              </uml:Model>
            </xmi:XMI>
            """);

        XmiDataView again = new ParseService().GetStructure(outFile, XMICategory.MagicDraw, XMIFileType.XmiFile);
        Activity act = Assert.Single(again.ModelView.packagedElement.OfType<Activity>());
        // The single edge must be read back as an ObjectFlow with the flag still set.
        Assert.True(Assert.IsType<ObjectFlow>(Assert.Single(act.edge)).isMulticast);
    }

    [Fact]
    public void Owned_rule_of_a_class_is_written_once()
    {
        string outFile = Export(XmiHead + """
              <uml:Model xmi:type="uml:Model" xmi:id="m1" name="Model">
                <packagedElement xmi:type="uml:Class" xmi:id="c1" name="Car">
                  <ownedRule xmi:type="uml:Constraint" xmi:id="r1" name="rule"/>
                </packagedElement>
              </uml:Model>
            </xmi:XMI>
            """);

        XmlDocument written = new XmlDocument();
        written.Load(outFile);
        // Exactly one ownedRule element may appear in the written file for the one rule of the
        // class.
        Assert.Single(written.GetElementsByTagName("ownedRule"));
    }
}
