/*
 * Adds no overrides, so creation works as the non-relational base does.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class ActivityParameterNodeCreation:NonRelationalDataCreation
{
}
