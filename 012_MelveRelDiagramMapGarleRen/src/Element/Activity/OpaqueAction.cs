/*
 * Models an action box whose body is shown through a separate centered constraint text rather than
 * its main text. The main text is hidden and left out of sizing. The body text is tagged with
 * UpdateTypeID UPDATE_TEXT_CONTENT, and GetACTText finds it by that tag. It is created as a
 * cascade element together with the action, is added, edited or removed when a property update of
 * that same type arrives, and is tagged again after loading. GetOptimalSize grows the box to fit
 * it, and CalculateTextRectangle places it across the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class OpaqueAction : Rectangle
    {
        protected const int CORNER_RADIUS = 12;
        private string m_textElemId;

        public override IElement[] CreatCascadeElementWhenCreatingElement()
        {
            var txt = CreateTextElement(new PropertyItem(null, OperType.Delete));
            if (txt != null)
                return new IElement[] { txt };
            return Array.Empty<IElement>();
        }

        public override void CreatedElement(IDiagram diagram)
        {
            base.CreatedElement(diagram);
            // Once the element is on the diagram, the main text becomes read-only and the tagged
            // text's border points are reset.
            if (TextMeta != null)
                TextMeta.AllowToEdit = false;
            var actText = GetACTText();
            if (actText != null)
            {
                actText.ResetFormBorderPoints(true);
            }
        }

        public override Rect GetTextMetaRectangle(IDiagram diagram, ITextMeta textElem)
        {
            // The main text never takes space, and the tagged text gets its own layout. Other
            // texts with no content get the empty rectangle.
            if (textElem.IsMainText)
                return ExtendClass.EmptyRect;

            if (textElem.UpdateTypeID == UPDATE_TEXT_CONTENT)
                return CalculateTextRectangle(textElem);

            if (string.IsNullOrEmpty(textElem.Text))
                return ExtendClass.EmptyRect;
            return base.GetTextMetaRectangle(diagram, textElem);
        }

        protected virtual Rect CalculateTextRectangle(ITextMeta textElem)
        {
            var textSize = CalculateTextSize(textElem);
            // Spans the width less one unit on each side and starts one unit below the top, plus
            // any stereotype height and one more unit. A box at left 0, top 0, width 100 with a
            // 14-high stereotype gives (1, 16, 98, text height).
            if (!textSize.IsEmpty())
            {
                var rc = GetSceneRectangle();
                var y = rc.Top + 1;
                if (ExtendClass.IsNotEmpty(Stereotype.Names))
                {
                    var size = Stereotype.GetSize();
                    y += size.Height + 1;
                }

                return new Rect(rc.Left + 1, y, rc.Width - 2, textSize.Height);
            }
            return ExtendClass.EmptyRect;
        }

        protected virtual Size CalculateTextSize(ITextMeta textElem, int textWidth = 0)
        {
            var ps = this.GetScenePos();
            var rectWidth = ps[1].X - ps[0].X;
            double width;
            // A nonzero textWidth is used both as the wrap width and as the returned width; zero
            // wraps to the box width less 2. A null text yields the empty size.
            if (textWidth != 0)
                width = textWidth;
            else
                width = rectWidth - 2;

            var size = base.Size.Empty();

            if (textElem != null)
                size = textElem.CalculateTextSize(width);

            if (textWidth != 0)
                size = size.WithWidth(textWidth);
            return size;
        }

        /// <summary>
        /// Tags the body text through its UpdateTypeID and also selects the property updates that
        /// carry that text.
        /// </summary>
        protected const int UPDATE_TEXT_CONTENT = 524304;

        public override Point CorrectMovedDeltaPoint(IDiagram diagram, MovedElement movedElem, Point deltaPoint)
        {
            return base.CorrectMovedDeltaPoint(diagram, movedElem, deltaPoint);
        }

        protected override Size GetOptimalMainTextSize(OptimalSizeType type, double width = 0)
        {
            // The hidden main text adds nothing to the optimal size.
            return ExtendClass.EmptySize;
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Default, double cwidth = 0)
        {
            var size = base.GetOptimalSize(type, cwidth);
            var width = size.Width;
            var height = size.Height;

            // The tagged text widens the box to its own width plus 10 and adds its height. A base
            // of 120 by 40 with a 130 by 20 text gives 140 by 60.
            var text = GetACTText();
            if (text != null)
            {
                var textSize = text.CalculateTextSize(cwidth);
                width = Math.Max(width, textSize.Width + 10);
                height += textSize.Height;
            }

            return new Size(width, height);
        }

        protected override void UpdatePropertyValue(IDiagram diagram, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Only the first item of a body-text update is used, and it is ignored while no
            // diagram is attached. Other update types go to the base.
            if (UPDATE_TEXT_CONTENT == content.UpdateType)
            {
                var item = content.Items?.FirstOrDefault();
                if (item != null)
                {
                    if (Diagram != null)
                        UpdatePropertyTextWithDiagram(item);
                }
            }
            else
                base.UpdatePropertyValue(diagram, textMetas, content);
        }

        protected virtual void UpdatePropertyTextWithDiagram(PropertyItem item)
        {
            if (item != null)
                switch (item.OperType)
                {
                    case OperType.Add:
                    case OperType.New:
                    case OperType.Edit:
                        UpdateText(item);
                        break;
                    case OperType.Delete:
                        RemoveText();
                        break;
                }
        }

        protected virtual void UpdateText(PropertyItem item)
        {
            var textElem = GetACTText();
            // Creates the tagged text on first use; after that, only its name and text are changed
            // through the diagram.
            if (textElem == null)
            {
                CreateTextElement(item);
            }
            else
            {
                Diagram.SetElementText(textElem, item.Name, item.Text);
            }
        }

        protected virtual ITextMeta CreateTextElement(PropertyItem item)
        {
            // The new text is centered, fixed in place, freely extended and tagged so that
            // GetACTText can find it.
            var tempDic = new Dictionary<string, object>()
            {
                { "HorAlign", StringAlignment.Center },
                { "AllowMove", false },
                { "ExtensionType", TextExtensionType.Free },
                { "UpdateTypeID", UPDATE_TEXT_CONTENT },
            };

            return base.CreateTextElement(null, item.Name, item.Text, TextMetaType.Constraint, false, true, tempDic);
        }

        protected virtual void RemoveText()
        {
            var textElem = GetACTText();
            if (textElem != null)
                Diagram.RemoveElement(new IElement[] { textElem });
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            // The stored text id names the body text; LoadCompleted tags that text again.
            entities.ReadValueFrom("textId", (ed) => { m_textElemId = ed.Value; }, !isTemplate);
        }

        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            if (!string.IsNullOrEmpty(m_textElemId))
            {
                // If the id is empty or matches no text, nothing is tagged and GetACTText returns
                // null.
                var textElem = GetAllTextMeta().FirstOrDefault(s => s.ID == m_textElemId);
                if (textElem != null)
                {
                    Diagram.UpdateValue(textElem, "UpdateTypeID", UPDATE_TEXT_CONTENT);
                }
            }
        }

        private ITextMeta GetACTText()
        {
            return GetAllTextMeta().FirstOrDefault(s => s.UpdateTypeID == UPDATE_TEXT_CONTENT);
        }

        public void SetAlign(StringAlignment align)
        {
            // Groups the updates into one command set. Main, Merge and TagValue texts keep their
            // alignment.
            Diagram.BeginCommandSet();
            foreach (var text in GetAllTextMeta().Where(s =>
                         s.TextType != TextMetaType.Merge && s.TextType != TextMetaType.TagValue && !s.IsMainText))
            {
                Diagram.UpdateValue(text, "HorAlign", align);
            }

            Diagram.EndCommandSet();
        }
    }
}
