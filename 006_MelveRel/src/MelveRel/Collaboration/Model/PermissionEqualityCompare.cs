/*
 * Compares permission rows by DataID, ProjectID and Account, so Distinct keeps the first row it
 * sees for each such triple.
 */
using System.Collections.Generic;

namespace MelveRel.Collaboration.Model
{
    public class PermissionEqualityCompare : IEqualityComparer<CooperationPermissionModel>
    {
        public bool Equals(CooperationPermissionModel x, CooperationPermissionModel y)
        {
            if (x == null || y == null)
            {
                return false;
            }

            return x.DataID == y.DataID && x.ProjectID == y.ProjectID && x.Account == y.Account;
        }

        public int GetHashCode(CooperationPermissionModel obj)
        {
            // The anonymous type combines the same three values that Equals checks, so equal rows
            // hash alike; null members are allowed here, unlike a direct string GetHashCode call.
            return obj == null
                ? 0
                : new
                    {
                        obj.ProjectID,
                        obj.DataID,
                        obj.Account
                    }
                    .GetHashCode();
        }
    }
}
