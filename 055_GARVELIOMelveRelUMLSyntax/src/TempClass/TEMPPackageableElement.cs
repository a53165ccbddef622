/*
 * Adds a settable DataType string and an untyped Tag object to PackageableElement.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using PackageableElement = CommonStructure.PackageableElement;
public class TEMPPackageableElement : PackageableElement
{
    public string  DataType  { get ; set ; }
    public object  Tag       { get ; set ; }    
}
