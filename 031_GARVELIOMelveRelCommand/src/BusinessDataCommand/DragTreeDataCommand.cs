/*
 * Stores a drag of tree items: a map from each dragged item to another item, the drop target and
 * an integer position. The description is set to a drag text. Execute and Revert each return at
 * once when the map or the target is null, and otherwise iterate over the map.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand
{
    /// <summary>
    /// 拖拽业务数据命令
    /// </summary>
    public class DragTreeDataCommand : BusinessCommand
    {
        /// <summary>
        /// Both keys and values are DataItem instances, and the constructor stores the caller's
        /// dictionary as it is.
        /// </summary>
        private Dictionary<DataItem, DataItem> currentData;

        private DataItem targetData;

        private int movePosition;

        public DragTreeDataCommand(Dictionary<DataItem, DataItem> curData, DataItem tarData, int position)
            : base("DragData")
        {
            currentData = curData;
            targetData = tarData;
            movePosition = position;
            description = "拖拽模型位置";
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            // If either field is null, the command does nothing.
            if (currentData == null || targetData == null)
            {
                return;
            }
            foreach (KeyValuePair<DataItem, DataItem> itemValue in currentData)
            {
            }
        }

        /// <summary>
        /// 回退命令
        /// </summary>
        public override void Revert()
        {
            if (currentData == null || targetData == null)
            {
                return;
            }
            foreach (KeyValuePair<DataItem, DataItem> itemValue in currentData)
            {
                if (movePosition == 1 || movePosition == 2)
                {
                }
                else
                {
                    _ = movePosition;
                }
            }
        }
    }
}
