/*
 * Region of a conditional node that records whether it is a test, body or else part. It draws that
 * kind as a lowercase label near its top-left corner and persists it under "regionType" after the
 * base region data.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using System;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class ClauseRegion : Region
    {
        #region field
        /// <summary>
        /// Gap added to both X and Y of the label position so the text sits just inside the
        /// region's corner.
        /// </summary>
        private int m_toEdge = 2;
        private FormattedText m_formattedText = null;
        #endregion

        #region prop
        /// <summary>
        /// Kind of the region: test, body or else
        /// </summary>
        public virtual ClauseRegionType RegionType { get; set; }

        private FormattedText FormattedText
        {
            get
            {
                // Built once on first use from RegionType and the text font, then cached, so later
                // changes to RegionType or the font do not change the drawn label.
                if (m_formattedText == null)
                {
                    Typeface typeFace = new Typeface(TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontStyle, FontWeight.Normal, FontStretch.Normal);
                    m_formattedText = new FormattedText(RegionType.ToString().ToLower(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeFace, TextMeta.FontPattern.FontSize, TextMeta.FontPattern.FontBrush);
                }
                return m_formattedText;
            }
        }
        #endregion

        #region ctor
        public ClauseRegion()
        {
            MinSize = new Size(DefaultWidth, DefaultHeight);
        }
        #endregion

        protected override void DrawShape(DrawingContext graphics, IDiagram diagram, Point[] screenPoints)
        {
            base.DrawShape(graphics, diagram, screenPoints);
            if (FormattedText != null)
            {
                // The region's scene top-left is converted to diagram coordinates before the gap
                // is added.
                graphics.DrawText(FormattedText, new Point(diagram.GetDiagramXBySceneX(Left) + m_toEdge, diagram.GetDiagramYBySceneY(Top) + m_toEdge));
            }
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            RegionType = entities.ReadEnum<ClauseRegionType>("regionType", ClauseRegionType.None);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Write<ClauseRegionType>("regionType", RegionType);
        }
    }
}
