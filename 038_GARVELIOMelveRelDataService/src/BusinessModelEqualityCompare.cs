/*
 * Equality comparers that treat two business models, or two data items, as the same when their Id
 * values are equal. All other fields are ignored.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataService {
    public class BusinessModelEqualityCompare : IEqualityComparer<BusinessModel> {
        public bool Equals(BusinessModel? x, BusinessModel? y) {
            // A null on either side, even when both are null, returns false.
            if (x == null || y == null) {
                return false;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(BusinessModel obj) {
            return obj?.Id.GetHashCode() ?? 0;
        }
    }

    public class DataItemEqualityCompare : IEqualityComparer<DataItem>
    {
        public bool Equals(DataItem? x, DataItem? y)
        {
            if (x == null || y == null)
            {
                return false;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(DataItem obj)
        {
            return obj?.Id.GetHashCode() ?? 0;
        }
    }
}
