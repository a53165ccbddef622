/*
 * Groups stereotype names as compile-time string constants. ParaAssociation holds a non-ASCII
 * value, so matching it depends on the exact Unicode text.
 */
namespace GARVELIO.MelveRel.CommonClass;

public class MelveRelStereotypeConst
{
    public const string InvisibleStereotype = "InvisibleStereotype";

    public const string NumberOwner = "NumberOwner";

    public const string Modelica = "Modelica";

    public const string Modelbus = "ModelBus";

    public const string SyswareIDE = "SyswareIDE";

    public const string ParaAssociation = "参数关联";

    public const string Legend = "Legend";

    public const string LegendItem = "LegendItem";

    public const string AttachedFile = "AttachedFile";
}
