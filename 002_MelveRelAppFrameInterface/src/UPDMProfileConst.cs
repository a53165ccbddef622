/*
 * Holds a single name constant whose value equals UAFProfileConst.ArchitecturalDescription.
 */
namespace MelveRel.AppFrame.Interface
{
    public sealed class UPDMProfileConst
    {
        public const string ArchitecturalDescription = "ArchitecturalDescription";
    }
}
