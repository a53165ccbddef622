using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// One exported model element (data item, diagram or relation) as sent to outside tools
    /// (the API and the ORM batch upload) in a ModelView / BatchView.
    /// </summary>
    [Serializable]
    public class DataModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string OwnerId { get; set; }
        public string ProjectId { get; set; }
        public string SourceId { get; set; }
        public string TargetId { get; set; }
        public bool IsRelation { get; set; }
        public bool IsDiagram { get; set; }
        public string Type { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Requirement id (the "reqID" property) of requirement elements.
        /// </summary>
        public string ReqId { get; set; }
        /// <summary>
        /// Id of the uploaded diagram image, set on diagrams once their upload succeeded.
        /// </summary>
        public string FileId { get; set; }
        /// <summary>
        /// Starts empty, so callers add to it directly.
        /// </summary>
        public List<PropertyModel> PropertyModels { get; set; } = new List<PropertyModel>();
    }

    /// <summary>
    /// One exported property of a DataModel: its name and value.
    /// </summary>
    [Serializable]
    public class PropertyModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
