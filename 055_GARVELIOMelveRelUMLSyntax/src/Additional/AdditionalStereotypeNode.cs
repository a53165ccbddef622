using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Additional
{
    /// <summary>
    /// StereotypeNode==>
    /// </summary>
    public class AdditionalStereotypeNode
    {
        /// <summary>
        /// The prefix name of Stereotype（prefer）
        /// </summary>
        public string Prefix { get; set; }
        /// <summary>
        /// Node Type,categoryprefer,generally omitted
        /// </summary>
        public string nodeType { get; set; }
        /// <summary>
        /// Stereotype node's IDprefer
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Profile's Definition<UML:Extension>node'sxmi.idof（base_*）
        /// </summary>
        public string base_Id { get; set; }
        /// <summary>
        /// Profile's Definition<UML:Extension>node's type:Generallyvalue equels"Package"、"Association"、"Class" 、"Generalization" 、"Dependency" 、"Activity"
        /// </summary>
        public string base_Type { get; set; }
        /// <summary>
        /// Bag for storing key-value pairs,Generallythe child node's IDof namespace+child node's name==>"xmi.id"
        /// </summary>
        public Dictionary<string, string> PropertyDic { get; set; }
        /// <summary>
        /// Bag for storing key-value pairs,Generallythe child node's IDof namespace+child node's name==>"xmi.id"
        /// </summary>
        public Dictionary<string, List<string>> ChildrenDic { get; set; }
        /// <summary>
        /// PropertyDic, ChildrenDic and Tag have no initializer and stay null until assigned, so
        /// callers must create the dictionaries before adding entries. ProfileName is plain text
        /// and is not validated.
        /// </summary>
        public string ProfileName { get; set; }
        /// <summary>
        /// Generally holds an associated object (the Tag of the same Stereotype should be the same)
        /// </summary>
        public Object Tag { get; set; }
    }
}
