/*
 * Holds a single name constant whose value equals UPDMProfileConst.ArchitecturalDescription.
 */
namespace MelveRel.AppFrame.Interface
{
    public sealed class UAFProfileConst
    {
        public const string ArchitecturalDescription = "ArchitecturalDescription";

    }
}
