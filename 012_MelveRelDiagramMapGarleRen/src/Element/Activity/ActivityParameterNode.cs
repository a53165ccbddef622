/*
 * Draws an activity parameter node on top of PortTrace. It is filled, has a default size of 100x40
 * and its input and output ports are hidden. It can carry a parameter-state text, an AttachText
 * with Index 1, placed centred below the main text. The state comes from business update 0x80013.
 * With a diagram, the text is created or updated and the shape resized. Without a diagram, an
 * existing state text is edited, or else the value waits in m_paramState until CreatedElement or
 * LoadCompleted applies it. Every property update first forces AutoResize on. The optimal size
 * grows to fit the state text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Model.Line;
using static MelveRel.DiagramMap.Core.Common.EntityDefinition;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class ActivityParameterNode : PortTrace
    {
        /// <summary>
        /// Pending state text kept while no diagram is available; null means nothing is pending.
        /// </summary>
        private String m_paramState = null;

        public override Int32 DefaultWidth { get; set; } = 100;
        public override Int32 DefaultHeight { get; set; } = 40;

        public ActivityParameterNode()
        {
            FillPattern.IsFill = true;
            PortAttachType = PortAttachType.Reference;
            IsSimplePort = false;
            AllowChangeBorderByTextChanged = true;
            VisibleInputPort = false;
            VisibleOutputPort = false;
            IsSimplePort = false;
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (txtElem.IsMainText)
            {
                return base.GetTextMetaRectangle(dgm, txtElem);
            }
            else
            {
                if (txtElem.Index == 1)
                {
                    var rect = ExtendClass.EmptyRect;

                    rect = TextMeta.GetSceneRectangle();
                    // The state text starts below the main text plus the constraint and tag values
                    // shown under it.
                    double top = rect.Bottom;

                    var constraintAndTagValueSize = GetConstraintAndTagValueSize(dgm);
                    top += constraintAndTagValueSize.Height;


                    var size = txtElem.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
                    var tempPoints = this.GetScenePos();
                    // Centred horizontally between the first two corners. Example: x from 0 to 100
                    // with a text width of 40 gives x = 30.
                    return new Rect(tempPoints[0].X + (tempPoints[1].X - tempPoints[0].X - size.Width) / 2, top, size.Width, size.Height);
                }
                else return base.GetTextMetaRectangle(dgm, txtElem);
            }
        }

        private Size GetParamStateSize(IDiagram dgm)
        {
            // Measures the first non-main text with unbounded width; without one the result is an
            // empty size.
            var paramState = this.GetAllTextMeta().FirstOrDefault(s => !s.IsMainText);
            if (paramState != null)
            {
                return paramState.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
            }
            else
            {
                return ExtendClass.EmptySize;
            }
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // The main text is locked in place through the diagram when the node is created.
            dgm.UpdateValue(this.TextMeta, nameof(IShape.AllowMove), false, false);
            this.ApplyPendingParamState(dgm);
        }

        public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            // No correction is applied: the move delta is returned exactly as given.
            return deltaPoint;
        }

        public override void OnStereotypeNameChanged(String[] oldNames, String[] newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);
            // Reruns the attach-change handling with the unchanged AttachID after a stereotype
            // change.
            this.OnAttachIDChanged(this.AttachID, this.AttachID);

        }

        public override void OnStereotypeVisTypeChanged(StereotypeVisibleStyle style)
        {
            base.OnStereotypeVisTypeChanged(style);
            this.OnAttachIDChanged(this.AttachID, this.AttachID);
        }

        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            // After loading, the main text is locked directly on the text meta rather than through
            // the diagram.
            this.TextMeta.AllowMove = false;
            this.ApplyPendingParamState(dgm);
        }

        protected override void UpdatePropertyValue(IDiagram? dgm, ITextMeta?[] textMetas, BusinessUpdateContent content)
        {
            if (!this.AutoResize)
                dgm?.UpdateValue(this, nameof(AutoResize), true, false);
            switch (content.UpdateType)
            {
                case 0x80013:
                    UpdateParamState(dgm, textMetas, content);
                    break;

                default: base.UpdatePropertyValue(dgm, textMetas, content); break;
            }
        }

        private void UpdateParamState(IDiagram? dgm, ITextMeta?[] textMetas, BusinessUpdateContent content)
        {
            // No items or an empty first text becomes null.
            var stateText = content.Items.Count == 0 || String.IsNullOrEmpty(content.Items[0].Text) ? null : content.Items[0].Text;
            if (dgm == null)
            {
                this.UpdateParamStateWhenNoHaveDgm(textMetas, stateText);
                return;
            }
            this.UpdateParamStateWhenHaveDgm(dgm, stateText);
        }

        private void UpdateParamStateWhenHaveDgm(IDiagram dgm, String text)
        {
            var txtState = this.GetAllTextMeta().FirstOrDefault(s => s is AttachText && s.Index == 1);

            if (txtState == null)
            {
                Dictionary<String, Object> dicAddValue = new Dictionary<string, object>();
                dicAddValue.Add(nameof(txtState.Index), 1);
                dicAddValue.Add(nameof(txtState.AllowToEdit), false);
                // A new state text gets Index 1 and is not editable, so later updates find it by
                // that index.
                txtState = dgm.CreateAttachText(this, null, null, text, TextMetaType.CenterBottom, StandardPointType.Default, false, true, dicAddValue) as AttachText;
            }

            else
            {
                dgm.UpdateValue(txtState, nameof(txtState.Text), text, false);
            }

            // Resizes only when a state text exists, since GetOptimalSize adds its height.
            if (txtState != null)
                SetOptimalSize(SetSizeType.Default);
        }

        private void UpdateParamStateWhenNoHaveDgm(ITextMeta?[] textMetas, String text)
        {
            var txtState = textMetas.FirstOrDefault(s => s is AttachText && s.Index == 1);
            if (txtState == null)
            {
                // Without a diagram and without a state text, the value is kept in
                // m_paramState until a diagram is available.
                this.m_paramState = text;
            }
            else
            {
                // Without a diagram the existing text is set directly, with no resize.
                txtState.SetText(text);
            }
        }

        private void ApplyPendingParamState(IDiagram dgm)
        {
            if (this.m_paramState == null)
                return;
            var text = this.m_paramState;
            // The field is cleared before applying, so the pending value is used at most once
            // across CreatedElement and LoadCompleted.
            this.m_paramState = null;
            this.UpdateParamStateWhenHaveDgm(dgm, text);
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Default, Double cwidth = 0)
        {
            var defaultSize = base.GetOptimalSize(type, cwidth);
            var width = defaultSize.Width;
            var height = defaultSize.Height;
            var stateSize = this.GetParamStateSize(Diagram);
            if (stateSize != ExtendClass.EmptySize)
            {
                // Adds 1 plus the state height, and widens to state width plus 2. Example: base
                // 100x30 and state 120x14 give 122x45.
                height += 1 + stateSize.Height;
                width = Math.Max(width, stateSize.Width + 2);
            }
            if (height < 40)
                height = 40;
            return new Size(width, height);
        }

    }
}
