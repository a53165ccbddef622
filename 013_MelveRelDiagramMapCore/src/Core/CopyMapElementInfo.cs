/*
 * Defines records used when copying diagram elements. CopyMapElementInfo pairs an original element
 * ID with its copied element. CopyToTargetElement groups such pairs in a string-keyed map together
 * with a source diagram and a copy count. CopyOriRecord captures an element together with its
 * scene positions.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Core
{
    public class CopyMapElementInfo
    {
        /// <summary>
        /// Holds the same value as OriID; Clone reads this field to carry the original ID over.
        /// </summary>
        private string m_oriID;

        public CopyMapElementInfo(string oriID, IElement cpyElem)
        {
            m_oriID = oriID;
            OriID = m_oriID;
            CopiedElem = cpyElem;
        }
        public string OriID { get; private set; }
        public IElement CopiedElem { get; private set; }
        /// <summary>
        /// Returns null, not an empty string, when there is no copied element or it has no text.
        /// </summary>
        public override string ToString()
        {
            if (CopiedElem != null && CopiedElem.Text != null)
                return CopiedElem.Text;
            return null;
        }

        /// <summary>
        /// The new instance keeps the same original ID but wraps CopiedElem.Clone(); a null
        /// CopiedElem makes this throw NullReferenceException.
        /// </summary>
        public CopyMapElementInfo Clone()
        {
            CopyMapElementInfo cmp = new CopyMapElementInfo(m_oriID, CopiedElem.Clone());
            return cmp;
        }
    }
    public class CopyToTargetElement
    {
        public Diagram SrcDgm { get; private set; }
        public int CopyCount { get; set; }
        public Dictionary<string, CopyMapElementInfo> CpyMapElems { get; private set; } = new Dictionary<string, CopyMapElementInfo>();
        /// <summary>
        /// Counts only entries whose copied element is an IShape with a null or empty AttachID, so
        /// attached shapes and non-shape elements are ignored; for example, one free shape plus one
        /// attached shape gives a count of 1 and returns true.
        /// </summary>
        public bool IsSingleElem()
        {
            int cnt = CpyMapElems.Count(s =>
            {
                IShape shp = s.Value.CopiedElem as IShape;
                return shp != null && string.IsNullOrEmpty(shp.AttachID);
            });
            return cnt == 1;
        }
    }
    public class CopyOriRecord
    {
        public CopyOriRecord(IElement element)
        {
            Element = element;
            // Positions are read once here, when the record is constructed.
            Points = element.GetScenePos();
        } 
        public IElement Element { get; private set; }
        public Point[] Points { get; private set; }
    }
}
