/*
 * Shows a property value as greyed, non-wrapping text in a TextBlock, with no input or commit
 * path; the displayed text and the display model both come from the value's ToString.
 */
using MelveRel.AppFrame.Core;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using GARVELIO.MelveRel.Command;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Property.Editors;

public class MultilineTextReadonlyEditor : GridEditor
{
    #region private fields

    private TextBlock textBlock;

    #endregion

    #region implemented methods

    public override void InstantiatedEditor()
    {
        textBlock = new TextBlock();
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.TextWrapping = TextWrapping.NoWrap;
        textBlock.IsEnabled = false;//通过这个设置灰度

        editCtl = textBlock;
    }

    public override List<DisplayModel> GetDisplayValue(object val)
    {
        return new List<DisplayModel>() { new DisplayModel() { Text = val?.ToString() } };
    }

    public override void FillEditorContent(object val)
    {
        // A null value leaves the block with null text instead of throwing.
        textBlock.Text = val?.ToString();
    }
    #endregion
}
