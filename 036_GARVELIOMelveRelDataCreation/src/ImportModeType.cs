/*
 * Enumerates three import modes: requirement, block and instance.
 */
namespace GARVELIO.MelveRel.DataCreation;
public enum ImportModeType
{
    Requirement,
    Block,
    Instance
}
