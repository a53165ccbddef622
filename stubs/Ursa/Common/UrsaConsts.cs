// Stands in for Irihi.Ursa's Ursa.Common.UrsaConsts (not served here). The project imports it with
// `using static` and uses none of its members, so it holds none.
namespace Ursa.Common;

public static class UrsaConsts
{
}
