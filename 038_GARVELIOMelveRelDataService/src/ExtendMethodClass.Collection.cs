using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService
{
    public static partial class ExtendMethodClass
    {
        /// <summary>
        /// TryAdd for a node's SubNodes: the node goes where the List overload would put it.
        /// </summary>
        public static void TryAdd(this ObservableCollection<MTreeNodeEntity> dataSource, MTreeNodeEntity node)
        {
            var list = dataSource.ToList();
            list.TryAdd(node);
            dataSource.Insert(list.FindIndex(o => ReferenceEquals(o, node)), node);
        }

        /// <summary>
        /// TryAddProfile for the tree's root collection: the node goes where the List overload would put it.
        /// </summary>
        public static void TryAddProfile(this ObservableCollection<MTreeNodeEntity> dataSource, MTreeNodeEntity node)
        {
            var list = dataSource.ToList();
            list.TryAddProfile(node);
            dataSource.Insert(list.FindIndex(o => ReferenceEquals(o, node)), node);
        }
    }
}
