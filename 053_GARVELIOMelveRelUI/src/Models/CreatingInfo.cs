/*
 * Holds the customization, extra stereotypes and toolbar button used to create an element;
 * ResetInfo nulls all three, while IsValid needs only the customization and button, so stereotypes
 * may stay null.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UI.Models;

/// <summary>
/// 新建项目和建模经常用到图元的属性信息。
/// </summary>
internal struct CreatingInfo
{
    public CustomizationItem Customization { get; set; }

    public string[] AdditionalStereotypes { get; set; }

    public ToolBarButton ToolBarButton { get; set; }

    public void ResetInfo()
    {
        Customization = null;
        AdditionalStereotypes = null;
        ToolBarButton = null;
    }

    public bool IsValid()
    {
        if (Customization == null || ToolBarButton == null)
        {
            return false;
        }
        return true;
    }
}
