/*
 * Defines three feature kinds; None is zero and is therefore the enum's default value.
 */
namespace MelveRel.AppFrame.Interface
{
    public enum AdditionalFeatureType
    {
        None = 0,
        ApplyTo = 1,
        SameAs = 2
    }
}
