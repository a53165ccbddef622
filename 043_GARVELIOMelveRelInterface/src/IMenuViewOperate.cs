/*
 * Contract for menu state: button enablement, visibility and captions by name, undo or redo
 * tooltips, and hiding popups.
 */
namespace GARVELIO.MelveRel.Interface
{
    public interface IMenuViewOperate
    {
        void SetButtonState(string btnName, bool enabled = true, bool visible = true);
        void SetUndoRedoToolTip(string toolTip, bool isUndo);
        void ResetButtonCaption(string btnKey, string newCaption, bool visible = true);
        void HidePopup(string name);
    }
}
