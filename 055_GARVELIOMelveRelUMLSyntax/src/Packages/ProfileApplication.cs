/*
 * A directed relationship between an applied profile and the package applying it, with an isStrict
 * flag that defaults to false. Each setter assigns one field and checks nothing.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class ProfileApplication : DirectedRelationship
    {
        public Profile? appliedProfile;
        public Package? applyingPackage;
        public bool isStrict;

        public void setAppliedProfile(Profile profile)
        {
            this.appliedProfile = profile;
        }

        public void setApplyingPackage(Package package)
        {
            this.applyingPackage = package;
        }

        public void setIsStrict(bool Strict)
        {
            this.isStrict = Strict;
        }
    }
}
