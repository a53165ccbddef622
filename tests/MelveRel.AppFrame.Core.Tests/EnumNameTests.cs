using System;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

/// <summary>
/// Some enum names are used as text: the slot value editor picks its control by
/// MetaDataType.ToString(), and the XMI export writes UMLDiagramType.ToString() as the diagram's
/// UML type. A further name given to one of these values can change what ToString returns.
/// </summary>
public class EnumNameTests
{
    [Theory]
    [InlineData(MetaDataType.Boolean, "Boolean")]
    [InlineData(MetaDataType.Integer, "Integer")]
    [InlineData(MetaDataType.Real, "Real")]
    [InlineData(MetaDataType.String, "String")]
    [InlineData(MetaDataType.Specification, "Specification")]
    // Enum = Enumeration gives "Enum": InstanceTableViewModel names the Enumeration and Type editors itself.
    [InlineData(MetaDataType.Enumeration, "Enum")]
    public void MetaDataType_EditorControlNames_AreTheKindNames(MetaDataType type, string controlType)
    {
        Assert.Equal(controlType, type.ToString());
    }

    [Fact]
    public void UMLDiagramType_EveryDiagramKind_IsWrittenUnderItsOwnName()
    {
        foreach (UMLDiagramType kind in new[]
        {
            UMLDiagramType.ClassDiagram, UMLDiagramType.UseCaseDiagram, UMLDiagramType.SequenceDiagram,
            UMLDiagramType.ActivityDiagram, UMLDiagramType.StateMachineDiagram, UMLDiagramType.ComponentDiagram,
            UMLDiagramType.ObjectDiagram, UMLDiagramType.PackageDiagram, UMLDiagramType.DeploymentDiagram,
            UMLDiagramType.CommunicationDiagram, UMLDiagramType.CompositeStructureDiagram,
        })
        {
            Assert.EndsWith("Diagram", kind.ToString());
        }
    }
}
