using System.Collections.Generic;

namespace GARVELIO.MelveRel.ORM
{
    /// <summary>
    /// The common reply of the ReqManager server and of this program's own API: a code, a success
    /// flag, a message and the payload as text (Base64 file content, "true"/"false", a code ...).
    /// </summary>
    public class OrmReqResult
    {
        public int code { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// The reply of the document list request: a success flag, a message and the documents.
    /// </summary>
    public class Root
    {
        public bool success { get; set; }
        public string message { get; set; }
        public List<ORMDocument> data { get; set; } = new List<ORMDocument>();
    }

    /// <summary>
    /// One requirement document of the server: its id (docId of the item requests) and name.
    /// </summary>
    public class ORMDocument
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// An OAuth error reply, e.g. {"error": "invalid_grant", "error_description": "..."}.
    /// </summary>
    public class ORMErrorResult
    {
        public string error_description { get; set; }
    }

    /// <summary>
    /// The OAuth token reply of a login.
    /// </summary>
    public class ORMLoginResult
    {
        public string access_token { get; set; }
    }

    /// <summary>
    /// The reply of the requirement items request of one document.
    /// </summary>
    public class ORMRequirements
    {
        public Requirements data { get; set; }
    }

    /// <summary>
    /// The items of a requirement document and the relations between them.
    /// </summary>
    public class Requirements
    {
        public List<ItemData> itemdata { get; set; } = new List<ItemData>();
        public List<Relation> relationGroup { get; set; } = new List<Relation>();
    }

    /// <summary>
    /// One item of a requirement document. parentId "0" marks a top item; nodeType "0"/"1" are
    /// chapters, "2"/"5" requirements; isNeed is "是" for the items marked as requirements.
    /// </summary>
    public class ItemData
    {
        public string id { get; set; }
        public string parentId { get; set; }
        public string nodeType { get; set; }
        public string content { get; set; }
        public string isNeed { get; set; }
        public string level { get; set; }
    }

    /// <summary>
    /// A relation between two items of a requirement document, from itemFrom to itemTo, of the
    /// kind linkType.
    /// </summary>
    public class Relation
    {
        public string id { get; set; }
        public string itemFrom { get; set; }
        public string itemTo { get; set; }
        public string linkType { get; set; }
    }
}
