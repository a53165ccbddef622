/*
 * Holds one record of the ReqIF data model as mutable string properties, with no constructor,
 * defaults or validation, so every property starts as null.
 */
namespace GARVELIO.MelveRel.Reqif
{

    public class ReqifDataModel
    {
        public string Name { set; get; }
        public string dataId { set; get; }
        public string ID { set; get; }
        public string Text { set; get; }
        public string SchemaId { set; get; }
        public string Type { set; get; }
        /// <summary>
        /// TargetId and SourceId are plain strings, and this class never checks that they match the
        /// ID of another record.
        /// </summary>
        public string TargetId { set; get; }
        public string SourceId { set; get; }
        public string PId { set; get; }    
        public string ORMId { set; get; }
        public string Identifier { set; get; }

        /// <summary>
        /// 层级ID
        /// </summary>
        public string HierarchyId { set; get; }
        public string Bounds { set; get; }

    }

}
