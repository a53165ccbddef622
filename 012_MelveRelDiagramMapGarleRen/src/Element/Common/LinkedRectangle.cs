/*
 * Rectangle shapes that form a doubly linked chain of same-typed elements, where each node stores
 * only its neighbours' IDs and resolves them to elements lazily through the diagram's GetElement.
 * Head, Tail, Siblings and Count walk the resolved Next and Prev references, while the insert and
 * unlink methods change links only through the diagram's UpdateValue with the property names
 * NextId and PrevId. The border helpers number the sides 0 left, 1 top, 2 right, 3 bottom and move
 * the two corners of a side together. Copy-paste remaps links to the new IDs, and read and write
 * persist them under the "prev" and "next" keys.
 */
using System.Collections.Generic;
using Avalonia;
using System.Linq;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    /// <summary>
    /// T is the concrete node type itself, so Next, Prev, Head and Tail return that type; an
    /// element of another type found under a stored ID resolves to null through the as-cast.
    /// </summary>
    public class LinkedRectangle<T> : Rectangle
        where T : LinkedRectangle<T>,IElement
    {
        #region property
        /// <summary>
        /// Counts this node and the nodes after it by following Next, not the nodes before it, so
        /// only Head gives the chain's full length. Example: in A-B-C, B.Count is 2.
        /// </summary>
        public virtual int Count
        {
            get
            {
                LinkedRectangle<T> p = this;
                int c = 0;
                while (p is not null)
                {
                    c++;
                    p = p.Next;
                }
                return c;
            }
        }

        public virtual bool HasNext { get => Next is not null; }
        public virtual bool HasPrev { get => Prev is not null; }
        public virtual bool HasSiblings { get => Prev is not null || Next is not null; }
        /// <summary>
        /// Every node from Head to the end in order, this one included; a node with no links yields
        /// a list holding only itself.
        /// </summary>
        public virtual List<T> Siblings
        {
            get
            {
                List<T> list = new();
                T? p = this.Head;
                while(p is not null)
                {
                    list.Add(p);
                    p = p.Next;
                }
                return list;
            }
        }
        public virtual T Head 
        { 
            get
            {
                var head = this;
                // Stops when Prev is null or points back at the same node, so a node whose PrevId
                // names itself is its own head.
                while (head.Prev is not null &&
                       head.Prev!=head)
                    head = head.Prev;
                // C# has no direct conversion from the base generic type to T, hence the cast
                // through object; it throws if this instance is not a T.
                return (T)(object)head;
            }
        }
        public virtual T Tail
        {
            get
            {
                var tail = this;
                while (tail.Next is not null)
                    tail = tail.Next;
                return (T)(object)tail;
            }
        }
        /// <summary>
        /// Cached resolutions of NextId and PrevId; null means either not yet resolved or no link.
        /// </summary>
        private T? m_next = null;
        private T? m_prev = null;

        private string? m_nextID = null;
        public virtual string? NextId
        {
            get => m_nextID;
            // Changing the ID drops the cached neighbour, so the next read of Next looks the
            // element up again under the new ID.
            set
            {
                m_next = null;
                m_nextID = value;
            }
        }

        public virtual T? Next
        {
            get
            {
                // Null and empty string both mean no link (InsertNext writes string.Empty for a
                // missing successor). A failed lookup leaves the cache null, so it is repeated on
                // every read.
                if(m_next is null && 
                   !string.IsNullOrEmpty(NextId))
                {
                    // Diagram must implement IDiagramFun; the direct cast throws otherwise.
                    m_next = ((IDiagramFun)Diagram).GetElement(NextId) as T;
                }
                return m_next;
            }
        }

        private string? m_preID = null;
        public virtual string? PrevId
        {
            get => m_preID;
            set
            {
                m_prev = null;
                m_preID = value;
            }
        }

        public virtual T? Prev
        {
            get
            {
                if (m_prev is null && 
                    !string.IsNullOrEmpty(PrevId))
                {
                    m_prev = ((IDiagramFun)Diagram).GetElement(PrevId) as T;
                }
                return m_prev;
            }
        }
        #endregion

        #region method

        /// <summary>
        /// Puts next directly after this node and moves the old successor behind it. Example: with
        /// A-B, A.InsertNext(C) sets A.NextId=C, C.PrevId=A, C.NextId=B and B.PrevId=C, giving
        /// A-C-B. A null argument only clears this node's NextId.
        /// </summary>
        protected internal virtual void InsertNext(T? next)
        {
            if (next is not null)
            {
                // If next is already the successor, its own successor stays behind it, so
                // A.InsertNext(C) on A-C-B keeps A-C-B.
                var oldNext = this.Next == next ? next.Next : this.Next;
                if (NextId != next.ID)
                {
                    ((IDiagramFun)Diagram).UpdateValue(this, "NextId", next.ID);
                    // When next was this node's predecessor, the two would otherwise point at each
                    // other both ways, so the back link is dropped.
                    if (Prev == next)
                        ((IDiagramFun)Diagram).UpdateValue(this, "PrevId", null);
                }
                var oldNextID = oldNext is null?string.Empty:oldNext.ID;
               
                ((IDiagramFun)Diagram).UpdateValue(next, new string[] { "PrevId","NextId" }, new object[] { this.ID,oldNextID});
                if(oldNext is not null)
                {
                    ((IDiagramFun)Diagram).UpdateValue(oldNext, "PrevId", next.ID);
                }
            }
            else
            {
                ((IDiagramFun)Diagram).UpdateValue(this, "NextId", null);
            }
        }
        /// <summary>
        /// Mirror of InsertNext: with A-B, B.InsertPrev(C) sets B.PrevId=C, C.PrevId=A, C.NextId=B
        /// and A.NextId=C, giving A-C-B. A null argument only clears this node's PrevId.
        /// </summary>
        protected internal virtual void InsertPrev(T? prev)
        {
            if (prev is not null)
            {
                var oldPrev = this.Prev == prev ? prev.Prev : this.Prev;

                if (PrevId != prev.ID)
                {
                    ((IDiagramFun)Diagram).UpdateValue(this, "PrevId", prev.ID);
                    if (Next == prev)
                        ((IDiagramFun)Diagram).UpdateValue(this, "NextId", null);
                }

                var oldPrevID = oldPrev is null ? string.Empty : oldPrev.ID;
                ((IDiagramFun)Diagram).UpdateValue(prev, new string[] { "PrevId","NextId" }, new object[] { oldPrevID,this.ID });
                if (oldPrev is not null)
                {
                    ((IDiagramFun)Diagram).UpdateValue(oldPrev, "NextId", prev.ID);
                }
            }
            else
            {
                ((IDiagramFun)Diagram).UpdateValue(this, "PrevId", null);
            }
        }
        /// <summary>
        /// Joins the predecessor and successor so the chain skips this node; this node's own PrevId
        /// and NextId are left as they are. Example: A-B-C, B.BreakLink() sets A.NextId=C and
        /// C.PrevId=A; at an end the remaining neighbour gets null.
        /// </summary>
        protected internal virtual void BreakLink()
        {
            var prev = Prev;
            var next = Next;
            if (prev is not null)
            {
                ((IDiagramFun)Diagram).UpdateValue(prev, "NextId", next?.ID);
            }
            if (next is not null)
            {
                ((IDiagramFun)Diagram).UpdateValue(next, "PrevId",prev?.ID);
            }
        }

        /// <summary>
        /// Odd numbers are the horizontal sides (top, bottom), even numbers the vertical ones
        /// (left, right).
        /// </summary>
        protected virtual bool IsIndexOfBottomBorder(int borderIndex)
        {
            return 3 == borderIndex;
        }
        protected virtual bool IsIndexOfHorizontalBorder(int borderIndex)
        {
            return IsValidBorderIndex(borderIndex) && borderIndex % 2 != 0;
        }
        protected virtual bool IsIndexOfVerticalBorder(int borderIndex)
        {
            return IsValidBorderIndex(borderIndex) && borderIndex % 2 == 0;
        }
        protected virtual bool IsValidBorderIndex(int borderIndex)
        {
            return 0 <= borderIndex && 3 >= borderIndex;
        }
        protected virtual bool IsIndexOfLeftBorder(int borderIndex)
        {
            return 0 == borderIndex;
        }
        protected virtual bool IsIndexOfRightBorder(int borderIndex)
        {
            return 2 == borderIndex;
        }
        protected virtual bool IsIndexOfTopBorder(int borderIndex)
        {
            return 1 == borderIndex;
        }

        /// <summary>
        /// Moves one side to location, an X for left or right and a Y for top or bottom, by
        /// shifting both corners on that side; indices outside 0..3 do nothing, and nothing is sent
        /// when no corner changed.
        /// </summary>
        internal virtual void SetBorderLocation(int borderIndex,double location)
        {
            if(0<=borderIndex && 3>= borderIndex)
            { 
                bool change = false;
                Point[] scenePos = GetScenePos();
                if (borderIndex % 2 == 0)
                {
                    // Vertical side: corners pair 0 with 3 (left) and 2 with 1 (right). Example:
                    // borderIndex 2, location 150 sets X=150 on corners 1 and 2.
                    var triggeredBorderIndex = 3 - borderIndex;
                    if (scenePos[triggeredBorderIndex].X != location)
                    {
                        scenePos[triggeredBorderIndex] = scenePos[triggeredBorderIndex].WithX(location);
                        scenePos[borderIndex] = scenePos[borderIndex].WithX(location);
                        change = true;
                    }
                }
                else
                {
                    // Horizontal side: corners pair 1 with 0 (top) and 3 with 2 (bottom).
                    var triggeredBorderIndex = borderIndex - 1;
                    if (scenePos[triggeredBorderIndex].Y != location)
                    {
                        scenePos[triggeredBorderIndex] = scenePos[triggeredBorderIndex].WithY(location);
                        scenePos[borderIndex] = scenePos[borderIndex].WithY(location);
                        change = true;
                    }
                }
                if (change)
                {
                    ((IDiagramFun)Diagram).UpdateBorderPoints(this,scenePos);
                }

                
            }
        }
        #endregion
        #region override

        /// <summary>
        /// eleMaps pairs each source ID with its copy's new ID. Links to elements pasted together
        /// are redirected to their copies on both ends. Example: A(a1)-B(b1) pasted as a2, b2: on
        /// a2, NextId b1 maps to b2, so b2.PrevId=a2 and a2.NextId=b2.
        /// </summary>
        public override void IDChangedWhenCopyPaste(ElementIDMapping[] eleMaps)
        {
            var newElem = eleMaps.FirstOrDefault(s=>s.NewID == ID);
            // This element's ID is not a new ID of the paste, so it is not a pasted copy and its
            // links stay.
            if (newElem is null)
                return;
            if (!string.IsNullOrEmpty(NextId))
            {
                var newNext = eleMaps.FirstOrDefault(s=>s.OldID == NextId);
                if (newNext is not null)
                {
                    if (newNext.Element is LinkedRectangle<T> nodeNext)
                    {
                        nodeNext.PrevId = newElem.NewID;
                    }
                    if (newElem.Element is LinkedRectangle<T> node)
                    {
                        node.NextId = newNext.NewID;
                    }
                }
                else
                {
                    // The partner copy may already have rewritten this ID to its new one in its
                    // own pass; only an ID that is neither an old nor a new ID of the paste is
                    // cleared, so the result does not depend on processing order.
                    if (eleMaps.FirstOrDefault(s => s.NewID == NextId) == null)
                    {
                        NextId = null;
                    }
                }
            }
            if (!string.IsNullOrEmpty(PrevId))
            {
                var newPrev = eleMaps.FirstOrDefault(s=>s.OldID == PrevId);
                if (newPrev is not null)
                {
                    if (newPrev.Element is LinkedRectangle<T> prevNext)
                    {
                        prevNext.NextId = newElem.NewID;
                    }
                    if (newElem.Element is LinkedRectangle<T> node)
                    {
                        node.PrevId = newPrev.NewID;
                    }
                }
                else
                {
                    if (eleMaps.FirstOrDefault(s => s.NewID == PrevId) == null)
                    {
                        PrevId = null;
                    }
                }
            }
        }
        /// <summary>
        /// Loads the IDs straight into the backing fields; the neighbours are resolved on the first
        /// read of Next or Prev.
        /// </summary>
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities,isTemplate);
            m_preID = entities.ReadString("prev", isTemplate) ;
            m_nextID = entities.ReadString("next", isTemplate);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities,isTemplate);
            // Keys are omitted for missing links, so an unlinked end writes nothing.
            if(!string.IsNullOrEmpty(m_preID))
                entities.Write("prev", m_preID);
            if(!string.IsNullOrEmpty(m_nextID))
                entities.Write("next", m_nextID);
        }
        #endregion
    }
}
