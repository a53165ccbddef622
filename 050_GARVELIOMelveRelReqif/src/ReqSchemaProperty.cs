namespace GARVELIO.MelveRel.Reqif
{
    /// <summary>
    /// REQ对象类型结构
    /// </summary>
    public class ReqSchemaProperty
    {
        /// <summary>
        /// Parameterless constructor that sets nothing, so every property stays null until
        /// assigned; code reading a freshly built instance must handle null names, identifiers and
        /// bounds.
        /// </summary>
        public ReqSchemaProperty() 
        {
        }

        /// <summary>
        /// 属性名
        /// </summary>
        public string NameId { get; set; }

        /// <summary>
        /// 属性类型
        /// </summary>
        public string TextId { get; set; }

        /// <summary>
        /// 源UUID
        /// </summary>
        public string ELEMENT_IDId { get; set; }

        /// <summary>
        /// 目标UUID
        /// </summary>
        public string ForeignIDId { get; set; }

        /// <summary>
        /// _1Long名称
        /// </summary>
        public string LONG_Name { get; set; }

        /// <summary>
        /// Bounds
        /// </summary>
        public string BoundsId { get; set; }

    }
}
