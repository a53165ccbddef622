/*
 * Contract for a grid view exposing a single refresh operation.
 */
namespace GARVELIO.MelveRel.Interface
{
    public interface IUAFViewGridOperate
    {
        /// <summary>
        /// 切换表格展示方式后刷新
        /// </summary>
        void Refresh();
    }
}
