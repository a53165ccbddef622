/*
 * Contract to build a property group UI for a data item, optionally read-only.
 */
namespace GARVELIO.MelveRel.Interface
{
    public interface IPropertyGroupOperate
    {
        void InitUI(global::MelveRel.AppFrame.Interface.DataItem dataItem, bool readOnly = false);
    }
}
