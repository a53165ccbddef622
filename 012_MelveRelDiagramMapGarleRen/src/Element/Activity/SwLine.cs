/*
 * Tags each key point of one line with the first vertical swimlane whose scene rectangle contains
 * it, or with no lane; the list is built once, in the constructor.
 */
using Avalonia;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity;

public class SwLine
{
    private List<SWPoint> m_swPs;
    public List<SWPoint> SWPoints
    {
        get { return m_swPs; }
    }
    public ILine Line { get; }
    public SwLine(ILine line, List<VerticalSwimlane> sws)
    {
        Line = line;
        m_swPs = new List<SWPoint>();
        Point[] keyPoints = Line.GetKeyPoints();
        if (keyPoints.Length == 0)
            return;

        foreach (Point pt in keyPoints)
        {
            var founded = false;
            // Lanes are tried in list order, so where rectangles overlap, the earlier lane wins.
            foreach (VerticalSwimlane vs in sws)
            {
                if (vs.GetSceneRectangle().Contains(pt))
                {
                    SWPoints.Add(new SWPoint(pt, vs));
                    founded = true;
                    break;
                }
            }

            // A point outside every lane still gets an entry, which keeps one entry per key point,
            // in key-point order.
            if (!founded)
            {
                SWPoints.Add(new SWPoint(pt, null));
            }
        }
    }
}
