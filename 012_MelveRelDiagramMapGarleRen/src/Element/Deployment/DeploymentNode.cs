/*
 * Draws a deployment node as a box whose corners at scene points 0 and 2 are cut off by a
 * diagonal, with three edges from an inner corner giving it a cube-like look. The fill and border
 * methods convert the screen corners to scene points, build a six-point outline from the indent
 * length, and convert that outline back to screen points for drawing. The same indent length also
 * sets the text offsets, the stereotype icon position and the cube's width and height. Connector
 * end correction moves an endpoint that lands in a cut-off corner onto that corner's diagonal.
 */
using System;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.Deployment;

/// <summary>
/// 部署节点
/// </summary>
public class DeploymentNode : BaseMetaClass
{
	/// <summary>
	/// 顶立高度
	/// </summary>
	private int m_topSlopeHeight = 21;

	/// <summary>
	/// 弧度
	/// </summary>
	private double m_arcSlope = Math.PI / 4;

	/// <summary>
	/// 缺省宽
	/// </summary>
	public override int DefaultWidth { get; set; } = 106;

	/// <summary>
	/// 缺省高
	/// </summary>
	public override int DefaultHeight { get; set; } = 80;

	/// <summary>
	/// 拖动框笔样
	/// </summary>
	private Pen DragPen
	{
		// Built once on first use from the border colour at that moment; it is not rebuilt if
		// BorderPattern changes later.
		get
		{
			if(m_pen == null)
			{
				m_pen = new Pen(this.BorderPattern.LineColor.ToUInt32(), 2);
			}
			return m_pen;
		}
	}

	private Pen m_pen = null;

	public double CubeWidth
	{
		// Corner width less the indent: with the default 106 width and an indent of 15, this gives
		// 91.
		get { var no = GetIndentLen(); var pts = this.GetScenePos(false); return pts[1].X - pts[0].X - no; }
	}
	public double CubeHeight
	{
		get { var no = GetIndentLen(); var pts = this.GetScenePos(false); return pts[2].Y - pts[1].Y - no; }
	}

	public DeploymentNode()
	{
		// The node fills with the two-colour mode by default.
		this.FillPattern.FillMode = Core.Common.FillPattern.RegionFillMode.TwoColor;
	}

	protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
	{
		// The indent is in scene units, so the outline is built in scene space and then mapped
		// back to screen points.
		var scenePs = dgm.GetScenePtsByDiagramPts(screenPs);
		var outerBoderPoint = GetOuterBoderPoint(scenePs);
		Point[] screenPsNew = dgm.GetDiagramPtsByScenePts(outerBoderPoint);
		ExtendClass.DrawPolygon(context, this.FillPattern.FillBrush, null, screenPsNew);
	}

	protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
	{
		var scenePs = dgm.GetScenePtsByDiagramPts(screenPs);
		var outerBoderPoint = GetOuterBoderPoint(scenePs);
		Point[] screenPsNew = dgm.GetDiagramPtsByScenePts(outerBoderPoint);
		// Fills the outline again, so the border pass also covers the fill.
		ExtendClass.DrawPolygon(context, this.FillPattern.FillBrush,this.BorderPattern.Pen,screenPsNew);
		int indentLen = GetIndentLen();
		// Inner corner, moved one indent in from corner 1 along both axes; the three lines drawn
		// from it to outline points 5, 1 and 3 form the front face edges.
		Point leftTopPoint = dgm.GetDiagramPtByScenePt(new Point(scenePs[1].X - indentLen, scenePs[1].Y + indentLen));
		context.DrawLine(this.BorderPattern.Pen, leftTopPoint, dgm.GetDiagramPtByScenePt(outerBoderPoint[5]));
		context.DrawLine(this.BorderPattern.Pen, leftTopPoint, dgm.GetDiagramPtByScenePt(outerBoderPoint[1]));
		context.DrawLine(this.BorderPattern.Pen, leftTopPoint, dgm.GetDiagramPtByScenePt(outerBoderPoint[3]));
	}

	public override void DrawBorderFrameWhenIsDrag(DrawingContext graphics, IDiagram dgm, MovedElement mov, Point[] screenPs)
	{
		// Drag and target frames are plain rectangles around the corners, not the cut outline.
		graphics.DrawRectangle(DragPen, GeoToolkit.GetRect(screenPs), 0);
	}

	public override void DrawBorderFrameWhenIsTrg(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
	{
		graphics.DrawRectangle(DragPen, GeoToolkit.GetRect(screenPs), 0);
	}

	/// <summary>
	/// 获取内框
	/// </summary>
	private int GetIndentLen() => Convert.ToInt32(m_topSlopeHeight * Math.Sin(m_arcSlope));

	/// <summary>
	/// 根据场景点获取外边框的替身点
	/// </summary>
	private Point[] GetOuterBoderPoint(Point[] scenePs)
	{
		// Example: corner 0 at (0,0) and corner 2 at (106,80) with indent 15 give (15,0), corner
		// 1, (106,65), (91,80), corner 3, (0,15).
		int indentLen = GetIndentLen();
		var p1 = new Point(scenePs[0].X + indentLen, scenePs[0].Y);
		var p2 = scenePs[1];
		var p3 = new Point(scenePs[2].X, scenePs[2].Y - indentLen);
		var p4 = new Point(scenePs[2].X - indentLen, scenePs[2].Y);
		var p5 = scenePs[3];
		var p6 = new Point(scenePs[0].X, scenePs[0].Y + indentLen);
		return [p1, p2, p3, p4, p5, p6];
	}

	/// <summary>
	/// 获取 TextMeta矩形
	/// </summary>

	public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
	{
		return base.GetTextMetaRectangle(dgm, txtElem);
	}

	protected override int GetMainTextToTopDis()
	{
		// Text is kept one indent below the top so it clears the slanted band.
		return GetIndentLen();
	}

	protected override int GetMainTextToRightDis(int compartID)
	{
		return GetIndentLen();
	}

	protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
	{
		var rt = base.GetStereotypeIconRectangle(scenePs);
		// Moves the icon one indent left and one indent down so it sits inside the front face.
		rt = rt.WithX(rt.X - GetMainTextToRightDis(0));
		rt = rt.WithY(rt.Y + GetMainTextToTopDis());
		return rt;
	}

	public override Point GetPointCorrection(ILine line, IEndPoint ep, Point crossPt)
	{
		if(line.LineType == LineType.RECTANGULAR)
		{
			return this.GetCrossPointWhenIsRectangular(line, ep, crossPt);
		}
		else
		{
			return GetCrossPointWhenIsNoRectangular(line, ep, crossPt);
		}
	}

	private Point GetCrossPointWhenIsRectangular(ILine line, IEndPoint ep, Point crossPt)
	{
		Point[] pss = this.GetScenePos(false);
		Point p1 = ExtendClass.EmptyPoint, p2 = ExtendClass.EmptyPoint;
		int indent = GetIndentLen();
		// An edge point inside the cut region near corner 0, on either the left edge or the top
		// edge, is projected onto that corner's diagonal; the flag passed on says which coordinate
		// to keep.
		if((crossPt.X == pss[0].X && crossPt.Y < pss[0].Y + indent) || (crossPt.Y == pss[0].Y && crossPt.X < pss[0].X + indent))
		{
			p1 = new Point(pss[0].X + indent, pss[0].Y);
			p2 = new Point(pss[0].X, pss[0].Y + indent);
			if(crossPt.X == pss[0].X && crossPt.Y < pss[0].Y + indent)
				crossPt = CalcuCrossPt(p1, p2, crossPt, true);
			else
				crossPt = CalcuCrossPt(p1, p2, crossPt, false);
		}
		else if((crossPt.X == pss[1].X && crossPt.Y > pss[2].Y - indent) || (crossPt.Y == pss[2].Y && crossPt.X > pss[2].X - indent))
		{
			p1 = new Point(pss[2].X, pss[2].Y - indent);
			p2 = new Point(pss[2].X - indent, pss[2].Y);
			if(crossPt.X == pss[1].X && crossPt.Y > pss[2].Y - indent)
				crossPt = CalcuCrossPt(p1, p2, crossPt, true);
			else
				crossPt = CalcuCrossPt(p1, p2, crossPt, false);
		}
		return crossPt;
	}

	private Point CalcuCrossPt(Point p1, Point p2, Point crossPt, bool isHor)
	{
		// For corner 0 at (0,0) with indent 15: p1 (15,0), p2 (0,15), slope -1, b 15; (0,5) with
		// the flag true becomes (10,5), and (5,0) with it false becomes (5,10).
		double slope = (p1.Y - p2.Y) / (p1.X - p2.X);
		double b = p1.Y - slope * p1.X;
		if(isHor)
			return new Point(Convert.ToInt32((crossPt.Y - b) / slope), crossPt.Y);
		else
			return new Point(crossPt.X, Convert.ToInt32(slope * crossPt.X + b));
	}

	private Point GetCrossPointWhenIsNoRectangular(ILine line, IEndPoint ep, Point crossPt)
	{
		Point[] pss = this.GetScenePos(false);
		Point p1 = ExtendClass.EmptyPoint, p2 = ExtendClass.EmptyPoint;
		int indent = GetIndentLen();
		// Only a point exactly on corner 0 or corner 2 is corrected here; any other point is
		// returned unchanged.
		if(crossPt == pss[0])
		{
			p1 = new Point(pss[0].X + indent, pss[0].Y);
			p2 = new Point(pss[0].X, pss[0].Y + indent);
		}
		else if(crossPt == pss[2])
		{
			p1 = new Point(pss[2].X, pss[2].Y - indent);
			p2 = new Point(pss[2].X - indent, pss[2].Y);
		}
		if(p1 != ExtendClass.EmptyPoint && p2 != ExtendClass.EmptyPoint)
		{
			var other = ep.GetOtherEndPoint();
			if(other != null && other.AttachElem != null)
			{
				Point otherCenter = other.AttachElem.GetCenterPoint(ep.GetOtherEndPoint());
				// Cuts the diagonal with the segment from the corner to the centre of the element
				// at the other end; if they do not meet, the corner itself is kept.
				var ptTemp = GeoToolkit.LineSegmentIntersectsWithLineSegment(p1, p2, crossPt, otherCenter);
				if(ptTemp != ExtendClass.EmptyPoint)
				{
					return ptTemp;
				}
			}
		}
		return crossPt;
	}
}
