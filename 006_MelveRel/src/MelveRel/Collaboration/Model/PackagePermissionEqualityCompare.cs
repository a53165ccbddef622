/*
 * Compares package permissions by ID alone, for use with sets, dictionaries or Distinct.
 */
using System.Collections.Generic;

namespace MelveRel.Collaboration.Model
{
    public class PackagePermissionEqualityCompare : IEqualityComparer<CooperationPackagePermissionModel>
    {
        public bool Equals(CooperationPackagePermissionModel x, CooperationPackagePermissionModel y)
        {
            // Null on either side gives false, so even two nulls count as different.
            if (x == null || y == null)
            {
                return false;
            }

            return x.ID == y.ID;
        }

        public int GetHashCode(CooperationPackagePermissionModel obj)
        {
            return obj == null ? 0 : obj.ID.GetHashCode();
        }
    }
}
