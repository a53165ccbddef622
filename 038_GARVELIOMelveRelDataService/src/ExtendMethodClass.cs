/*
 * Inserts tree node entities into flat lists so that each new node sits after the sibling with the
 * same Pid that precedes it. TryAddNode instead appends only when no entry has the same DataId.
 */
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService
{
    public static partial class ExtendMethodClass
    {
        public static void TryAdd(this List<MTreeNodeEntity> dataSource, MTreeNodeEntity node)
        {
            var brothers = dataSource.FindAll(o => o.Pid == node.Pid && o.State != 1);
            // Virtual nodes not tagged "Package" skip sibling placement and go to the front of the
            // whole list.
            if (node.VirtualNode && node.Tag != "Package")
            {
                dataSource.Insert(0, node);
                return;
            }
            if (brothers.Count < 1)
            {
                dataSource.Add(node);
                return;
            }

            brothers.Add(node);
            brothers.Sort(new MTreeEntityCompare());
            // Example: sorted siblings [A, N, B] give index 1, so N is inserted right after A. If
            // N sorts first, index 0 picks N itself, and when no entry with its Id is in
            // dataSource, FindIndex returns -1, so N lands at position 0.
            int index = brothers.FindLastIndex(o => o.Id == node.Id) > 0 ? brothers.FindLastIndex(o => o.Id == node.Id) - 1 : 0;
            var preNode = brothers[index];
            dataSource.Insert(dataSource.FindIndex(o => o.Id == preNode.Id) + 1, node);
        }
        public static void TryAddProfile(this List<MTreeNodeEntity> dataSource, MTreeNodeEntity node)
        {
            var brothers =
                dataSource.FindAll(
                    o => o.Pid == node.Pid && o.State == 1
                );
            if (node.VirtualNode)
            {
                dataSource.Insert(0, node);
                return;
            }

            if (brothers.Count < 1)
            {
                dataSource.Insert(0, node);
                return;
            }

            brothers.Add(node);
            // There is no sort here, and N was appended last among at least two entries, so the
            // previous sibling with State 1 precedes it.
            int index = brothers.FindLastIndex(o => o.Id == node.Id) > 0 ? brothers.FindLastIndex(o => o.Id == node.Id) - 1 : 0;
            var preNode = brothers[index];

            dataSource.Insert(dataSource.FindIndex(o => o.Id == preNode.Id) + 1, node);
        }

        public static void TryAddNode(this List<MTreeNodeEntity> dataSource, MTreeNodeEntity node)
        {
            if (!dataSource.Exists(o => o.DataId == node.DataId))
            {
                dataSource.Add(node);
            }
        }

        public static void TryAdd(this List<DifferentNodeEntity> dataSource, DifferentNodeEntity node)
        {
            var brothers = dataSource.FindAll(o => o.Pid == node.Pid && o.State != 1);
            // Unlike the MTreeNodeEntity overload, every virtual node goes to the front, whatever
            // its Tag.
            if (node.VirtualNode)
            {
                dataSource.Insert(0, node);
                return;
            }
            if (brothers.Count < 1)
            {
                dataSource.Add(node);
                return;
            }

            brothers.Add(node);
            brothers.Sort(new DifferentNodeEntityCompare());
            int index = brothers.FindLastIndex(o => o.Id == node.Id) > 0 ? brothers.FindLastIndex(o => o.Id == node.Id) - 1 : 0;
            var preNode = brothers[index];
            dataSource.Insert(dataSource.FindIndex(o => o.Id == preNode.Id) + 1, node);
        }
    }
}
