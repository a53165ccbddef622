/*
 * Checks a product key against a license view and returns whether it passes.
 */
namespace MelveRel.AppFrame.Interface
{
    public interface ILisence
    {
        bool Validating(LicenseView view,string productKey);
    }
}
