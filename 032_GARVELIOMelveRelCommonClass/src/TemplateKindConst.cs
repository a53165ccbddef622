/*
 * Holds one integer constant, inlined into callers at compile time, that identifies a template
 * kind by its value.
 */
namespace GARVELIO.MelveRel.CommonClass;

public class TemplateKindConst
{
    public const int UAFTemplateWithProcessGuide = 1;
}
