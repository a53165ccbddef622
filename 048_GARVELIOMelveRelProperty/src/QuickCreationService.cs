/*
 * Singleton that asks DataCreationService for the INonRelationalDataCreation service registered
 * for a schema id and has it create the new element under the given owner.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.Property
{
    /// <summary>
    /// 表格中的快速新建：按语义新建一个元素，挂在给定的所有者下。
    /// </summary>
    public class QuickCreationService
    {
        private static QuickCreationService _instance;

        public static QuickCreationService Instance()
        {
            if (_instance == null)
            {
                _instance = new QuickCreationService();
            }
            return _instance;
        }

        /// <summary>
        /// 新建成功返回 true；没有该语义的创建服务或创建失败时返回 false，message 给出原因
        /// </summary>
        public bool TryCreateAddDataItem(string schemaId, string ownerId, out DataItem dataItem, out string message)
        {
            message = string.Empty;
            // A missing service and a null result from CreateNew both leave dataItem null, and
            // both give the same message naming the schema id.
            dataItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId)?.CreateNew(ownerId);
            if (dataItem == null)
            {
                message = "新建失败：" + schemaId;
                return false;
            }
            return true;
        }
    }
}
