using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.Core.Views;

/// <summary>
/// The diagram's shortcut keys as the studio's key bindings send them (Key.json command names
/// such as 删除, 全选, 上移, 复制, 粘贴); Esc is HitESCKey beside the keyboard handling.
/// </summary>
public partial class Diagram
{
    /// <summary>
    /// Deletes the selected elements, as one undo step: the start and end notices bracket it, as the
    /// canvas's other gestures raise them, so the host records it as 删除图元.
    /// </summary>
    public void HitDelKey()
    {
        OnTriggerBusinessOperStart();
        RemoveElement(Selections);
        OnTriggerBusinessOperEnd(TriggerBusinessOperType.Delete);
    }

    public void HitSelectedAllKey() => SetSelectedAllElement();

    public void HitUpKey() => MoveElementByKey(KeyType.Up);

    public void HitDownKey() => MoveElementByKey(KeyType.Down);

    public void HitLeftKey() => MoveElementByKey(KeyType.Left);

    public void HitRightKey() => MoveElementByKey(KeyType.Right);

    public void HitCopyKey() => Copy();

    public void HitPasteKey() => Paste();
}
