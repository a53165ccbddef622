/*
 * Models a tree of relation entries. Each RelationItem holds display and business identifiers, an
 * optional LineDescribe and a child Collection that is created lazily. A child added through Items
 * gets its parent as Owner, so following Owner links walks back up the tree. Each instance also
 * gets a fresh GUID string as ID when it is constructed, independent of BusinessID.
 */
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using MelveRel.DiagramMap.Core.Model;
using Avalonia.Media.TextFormatting;
using System;
using System.Collections.ObjectModel;

namespace MelveRel.DiagramMap.GarleRen.Business
{
    public class RelationItem
    {
        public Collection Items
        {
            get
            {
                // The child collection is created on the first read of Items, so an item without
                // children reads as an empty collection, never null.
                if (m_items == null)
                    m_items = new Collection(this);
                return m_items;
            }
        }
        private Collection m_items = null;

        internal RelationItem Owner { get; private set; }
        internal string ID { get; set; }
        public string BusinessID { get; private set; }
        public string ImageID { get; private set; }
        public string Name { get; private set; }
        public string Text { get; private set; }
        public bool ExistChildNode { get; set; }
        public LineDescribe LineDescribe { get; private set; }
        internal RelationNode Node { get; set; }
        internal int Level { get; set; }

        public RelationItem(string businessID, string name, string caption)
            : this(businessID, name, caption, null) { }
        public RelationItem(string businessID, string name, string caption, string imageID)
            : this(businessID, name, caption, imageID, null) { }
        /// <summary>
        /// The shorter constructors chain here, passing null for imageID and lineDescribe. A null
        /// lineDescribe leaves LineDescribe unset.
        /// </summary>
        public RelationItem(string businessID, string name, string caption, string imageID, LineDescribe lineDescribe)
        {
            // ID is unique per instance, even when two items share the same BusinessID.
            ID = Guid.NewGuid().ToString();
            BusinessID = businessID;
            ImageID = imageID;
            Name = name;
            Text = caption;
            if (lineDescribe != null)
                AddLineInfo(lineDescribe);
        }
        public void AddLineInfo(LineDescribe lineDescribe)
        {
            this.LineDescribe = lineDescribe;
        }
        public override string ToString()
        {
            // A null Name yields an empty string, so display code always receives a non-null
            // value.
            return Name == null ? "" : Name;
        }

        #region class Collection
        public class Collection : Collection<RelationItem>
        {
            private RelationItem m_owner;
            public Collection(RelationItem owner) { m_owner = owner; }

            /// <summary>
            /// Collection&lt;T&gt;.Add and Insert both route through InsertItem, so a child added
            /// either way is stamped with this collection's owner before it is stored.
            /// </summary>
            protected override void InsertItem(int index, RelationItem item)
            {
                item.Owner = m_owner;
                base.InsertItem(index, item);
            }
        }
        #endregion class Collection
    }

    /// <summary>
    /// Line metadata with private setters: every value is fixed once in the constructor.
    /// </summary>
    public class LineDescribe
    {
        public string PBusinessID { get; private set; }
        public string LineBusinessID { get; private set; }
        public string LinePatternName { get; private set; }
        public string PatternID { get; private set; }
        public string Text { get; private set; }
        public string Name { get; private set; }

        public LineDescribe(string name, string text, string lineBusinessID, string patternID, string linePatternName, string pBusinessID)
        {
            Name = name;
            Text = text;
            LineBusinessID = lineBusinessID;
            PatternID = patternID;
            LinePatternName = linePatternName;
            PBusinessID = pBusinessID;
        }
    }
}
