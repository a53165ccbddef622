/*
 * Holds one named relation from a source ID to a target ID, with an optional type string and an
 * untyped Tag for caller data. Only the constructors set the identifying values. The nested
 * Collection is an ordered list of relations that adds no behavior of its own.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.Controls.Matrix.Common;

namespace MelveRel.Controls.Matrix.Models
{
    public class DataRelation
    {
        Color m_lineColor = Colors.Black;

        public string RelationName { get; private set; }

        public string ID { get; private set; }
        public string SrcID { get; private set; }
        public string TrgID { get; private set; }

        public object Tag { set; get; }

        /// <summary>
        /// Starts empty, so the four-argument constructor leaves an empty string here rather than
        /// null.
        /// </summary>
        public string RelationType { get; private set; } = string.Empty;

        public DataRelation(string id, string relationName, string srcID, string trgID)
        {
            ID = id;
            RelationName = relationName;
            SrcID = srcID;
            TrgID = trgID;
        }

        public DataRelation(string id, string relationName, string relationType, string srcID, string trgID)
        {
            ID = id;
            RelationName = relationName;            
            SrcID = srcID;
            TrgID = trgID;
            RelationType = relationType;
        }

        public class Collection : System.Collections.ObjectModel.Collection<DataRelation>
        {
        }
    }
}
