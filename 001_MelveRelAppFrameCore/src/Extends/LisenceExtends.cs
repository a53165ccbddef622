/*
 * Checks a LicenseView against a product key by handing both to a new AuthLisence's Validating
 * call and returning its result.
 */
namespace MelveRel.AppFrame.Core.Extends
{
    using MelveRel.AppFrame.Interface;
    public static class LisenceExtends
    {
        public static bool IsValidLicense(this LicenseView view, string productKey)
        {
            ILisence lisence = new AuthLisence();
            if (lisence != null)
            {
                return lisence.Validating(view, productKey);
            }
                
            return false;
        }
    }
}
