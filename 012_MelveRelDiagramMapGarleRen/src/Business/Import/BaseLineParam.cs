/*
 * Turns imported line properties into a line element on a diagram. CreateElement hands off to
 * CreateLine, which first checks that both end elements exist unless a subclass allows them to be
 * missing. It then infers the line type from the point list and keeps only the inner points as
 * bends. Everything goes to the diagram's line factory, while the full point list is published on
 * the diagram under the key "points". A created element of type T then gets a fixed text font and,
 * if one was given, a text rectangle.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using Avalonia;
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public abstract class BaseLineParam<T> : AbstractLineElemParam<T>
    {
        public override T CreateElement(IDiagram dgm)
        {
            return CreateLine(dgm) ?? default;
        }

        protected virtual T CreateLine(IDiagram dgm)
        {
            // Subclasses that return true from AllowSrcAndTrgIsNull skip this check, so lines can
            // be created even when no source or target element exists.
            if (!AllowSrcAndTrgIsNull())
            {
                if (dgm.GetElement(SrcID) == null || dgm.GetElement(TrgID) == null)
                {
                    return default;
                }
            }

            // The full point list is put on the diagram before the line factory runs and removed
            // after it returns.
            dgm.AddKeyValue("points", Points);
            Point[] pts;
            if (Points.IsNotEmpty())
            {
                if (Points.Length >= 2)
                {
                    // The type is inferred only when the caller left it empty. If every
                    // consecutive pair of points is within 1 unit on X or on Y, each segment is
                    // horizontal or vertical and the line becomes verhor; otherwise it becomes
                    // straight. For example, (0,0) to (0,50) to (80,50.5) gives verhor.
                    bool isVerHor = true;
                    for (int i = 0; i < Points.Length - 1; i++)
                    {
                        if (System.Math.Abs(Points[i].X - Points[i + 1].X) > 1 && System.Math.Abs(Points[i].Y - Points[i + 1].Y) > 1)
                        {
                            isVerHor = false;
                            break;
                        }
                    }
                    if (LineType == LineType.empty)
                    {
                        LineType = isVerHor ? LineType.verhor : LineType.straight;            //只有确定线的类型
                    }
                }
            }
            // The first and last points become StartPoint and EndPoint, and only the inner points
            // are passed as bends, so four points give two bends and two give none. With fewer
            // than two points nothing is created.
            var ps = Points.ToList();
            if (ps.Count >= 2)
            {
                ps.RemoveAt(ps.Count - 1);
                ps.RemoveAt(0);
                pts = ps.ToArray();
            }
            else
            {
                return default;
            }
            var lineParam = new LineCreatingParam(ID, Name, Text, TypeID, SrcID, TrgID, pts)
            {
                StartPoint = Points[0],
                EndPoint = Points[^1],
                BusinessID = BusinessID,
                Tag = Tag,
            };
            // These entries are added to InitProperty only for arrowed text or verhor lines, so in
            // other cases the factory never sees them.
            if (ShowArrowInText)
            {
                lineParam.InitProperty.Add("ShowArrowInText", ShowArrowInText);
            }
            if (LineType == LineType.verhor)
            {
                lineParam.InitProperty.Add("LineType", LineType);
            }
            // Hook for subclasses to add their own initial properties before the factory call.
            AddElementProperty(lineParam.InitProperty);
            var elements = dgm.CreateLineElement(lineParam);
            dgm.DeleteKeyValue("points");

            // Only the first created element is used, and only if it is a T; otherwise the result
            // is default.
            if (elements.IsNotEmpty() && elements[0] is T t)
            {
                SetLineAppearance(t);
                return t;
            }

            return default;
        }

        protected virtual void AddElementProperty(Dictionary<string, object> dics)
        {
        }

        /// <summary>
        /// For verhor lines with at least two points, re-anchors the start end at the second point
        /// and the end at the last point.
        /// </summary>
        protected virtual void SetLineEndPoint(T line)
        {
            if (line is ILine tline && tline.LineType == LineType.verhor && Points.Length >= 2)
            {
                var pt = Points[1];
                SetLineEndPoint(tline.Start, pt);
                var pt1 = Points[^1];
                SetLineEndPoint(tline.End, pt1);
            }
        }

        /// <summary>
        /// Converts an absolute point into the attached element's border number and the distance
        /// along that border. It then stores the empty point as the end point's own position. An
        /// end with no attached element is left unchanged.
        /// </summary>
        protected virtual void SetLineEndPoint(IEndPoint ep, Point pt)
        {
            var elem = ep.AttachElem;
            if (elem != null)
            {
                var bno = elem.GetBorderNo(pt);
                var distance = elem.GetPointDistance(bno, pt);
                ep.BorderNo = bno;
                ep.Distance = distance;
                ep.SetPoint(ExtendClass.EmptyPoint, false);
            }
        }

        /// <summary>
        /// Only LineMeta instances are styled: their text gets Arial at size 10. When TextRect is
        /// not the empty rectangle, its points become the text border. The text is then stored
        /// through the diagram.
        /// </summary>
        private void SetLineAppearance(T tline)
        {
            if (tline is LineMeta line)
            {
                line.TextMeta.FontPattern.FontName = "Arial";
                line.TextMeta.FontPattern.FontSize = 10f;

                if (TextRect != ExtendClass.EmptyRect)
                {
                    var pts = GeoToolkit.GetPoints(TextRect);
                    line.TextMeta.AddBorderPoint(pts, false);
                }

                line.Diagram.TriggerBusinessStore(line.TextMeta);
            }
        }

        protected virtual bool AllowSrcAndTrgIsNull()
        {
            return false;
        }
    }
}
