/*
 * Uses the base non-relational creation behaviour unchanged.
 */
namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class NormalDataCreation : NonRelationalDataCreation
{

}
