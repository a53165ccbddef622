/*
 * Draws a rounded rectangle with corner radius 12 that can carry one attached read-only text,
 * found as the first text meta whose UpdateTypeID is 524304. Property updates of that type create,
 * edit or remove the text through the diagram, and all others go to the base. The text sits
 * horizontally centred just below the visible main text. GetOptimalSize grows the shape to contain
 * it. The id of the marked text is read from "idReadonlyText" so that LoadCompleted can mark it
 * again.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity;
public class SingleTextRectangle : Rectangle
{
    protected const int CORNER_RADIUS = 12;

    protected string? m_textElemId;

    public SingleTextRectangle()
    {
        CornerRadius = CORNER_RADIUS;
    }

    /// <inheritdoc />
    public override Rect GetTextMetaRectangle(IDiagram diagram, ITextMeta textElem)
    {
        // Only the marked text gets its own layout. Every other text keeps the base placement.
        if (textElem.UpdateTypeID == 524304) return GetTextRectangle(textElem);
        else return base.GetTextMetaRectangle(diagram, textElem);
    }

    protected virtual Rect GetTextRectangle(ITextMeta textElem)
    {
        var x = GetTextTop();
        var size = textElem.GetTextMetaSize(textElem.Diagram!, double.PositiveInfinity, true);
        var rect = GetSceneRectangle();
        // The text's own size is measured without a width limit and centred horizontally. For
        // example, a scene left of 10, a width of 120 and a text width of 60 give X = 10 + 30 =
        // 40.
        return new Rect(rect.Left + (rect.Width - size.Width) / 2, x, size.Width, size.Height);
    }

    protected virtual double GetTextTop()
    {
        // The text goes one pixel below the first visible main text. If there is none, it goes 10
        // pixels below the top edge.
        var mainText = GetAllTextMeta().FirstOrDefault(t => t.IsMainText && t.Visible);
        if (mainText != null)
        {
            return mainText.GetSceneRectangle().Bottom + 1;
        } else
        {
            var scenePs = this.GetScenePos();
            return scenePs[0].Y + 10;
        }
    }

    /// <inheritdoc />
    protected override void UpdatePropertyValue(IDiagram? dgm, ITextMeta[]? textMetas, BusinessUpdateContent content)
    {
        if (524304 == content.UpdateType)
        {
            // Only the first item is applied. The update is dropped when there is no item or no
            // diagram.
            var item = content.Items?.FirstOrDefault();
            if (item != null)
            {
                if (dgm != null) UpdatePropertyTextWithDiagram(item);
            }
        } else
        {
            base.UpdatePropertyValue(dgm, textMetas, content);
        }
    }

    protected virtual void UpdatePropertyTextWithDiagram(PropertyItem item)
    {
        if (item != null)
        {
            switch (item.OperType)
            {
                // Create and Edit both go to CreateText, which edits an existing marked text
                // instead of adding a second one.
                case OperType.Create:
                case OperType.Edit:
                    CreateText(item);
                    break;
                case OperType.Remove:
                    RemoveText(item);
                    break;
            }
        }
    }

    protected virtual void CreateText(PropertyItem item)
    {
        var txt = GetACTText();
        if (txt == null)
        {
            // The new text carries the marker ID and AllowToEdit=false, so later lookups and
            // layout can find it. It is created as a centred label detail.
            var extProps = new Dictionary<string, object?>();
            extProps.Add("UpdateTypeID", 524304);
            extProps.Add("AllowToEdit", false);
            txt = Diagram!.CreateAttachText(
                this
                , null
                , null
                , item.Text, TextMetaType.IsLabelDetail, StandardPointType.Center, item.IsFormatDescrible, true, extProps);
            if (txt != null)
            {
                txt.ResetFormBorderPoints();
                // A new text can need more room, so the shape is resized. Editing an existing text
                // only resets that text's border points.
                SetOptimalSize();
            }
        } else
        {
            if (item.IsFormatDescrible) Diagram!.SetElementFormatDescribe(txt, null, item.Text);
            else Diagram!.SetElementText(txt, null, item.Text);
            txt.ResetFormBorderPoints();
        }
    }

    protected virtual void RemoveText(PropertyItem item)
    {
        var txt = GetACTText();
        if (txt != null)
        {
            Diagram!.RemoveElement(txt);
        }
    }

    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);
        m_textElemId = entities.ReadString("idReadonlyText", isTemplate);
    }

    public override void LoadCompleted(IDiagram dgm)
    {
        base.LoadCompleted(dgm);
        // After loading, the marker ID is written again on the text whose id was saved.
        // This goes through the diagram's UpdateValue only when a saved "idReadonlyText" id
        // exists.
        if (!string.IsNullOrEmpty(m_textElemId))
        {
            var t = GetAllTextMeta().FirstOrDefault(s => s.ID == m_textElemId);
            if (t != null)
            {
                Diagram!.UpdateValue(t, nameof(ITextMeta.UpdateTypeID), 524304);
            }
        }
    }

    ITextMeta? GetACTText() => GetAllTextMeta().FirstOrDefault(s => s.UpdateTypeID == 524304);

    public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.ShowAll, double cwidth = 0)
    {
        var size = base.GetOptimalSize(type, cwidth);
        var t = GetACTText();
        if (t != null)
        {
            var scenePs = this.GetScenePos();
            // Starts from the base size placed at the top-left corner and grows it to reach the
            // attached text.
            return CalculateRectangle(t, new Rect(scenePs[0].X, scenePs[0].Y, size.Width, size.Height)).Size;
        }
        return size;
    }

    protected Rect CalculateRectangle(ITextMeta textElem, Rect rect)
    {
        if (textElem == null) return ExtendClass.EmptyRect;
        var top = GetTextTop();
        var txtSize = textElem.GetTextMetaSize(Diagram!, double.PositiveInfinity, true);
        // Width becomes at least the text width plus 2. Height reaches from rect.Top to one pixel
        // below the text. For example, a top of 0, a height of 40, a text top of 30 and a text
        // height of 14 give a height of 45.
        var measuredWidth = Math.Max(rect.Width, txtSize.Width + 2);
        var measuredHeight = Math.Max(rect.Height, top + txtSize.Height + 1 - rect.Top);
        return new Rect
            (rect.TopLeft
            , new Size(measuredWidth
            , measuredHeight));
    }
}
