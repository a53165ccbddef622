using System;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Describes how a property value is sourced and shown in the editing UI.
    /// </summary>
    [Serializable]
    public sealed class StructuredExpress
    {
        /// <summary>
        /// ： DataSource, Expression
        /// </summary>
        public string DataSourceType { get; set; }

        /// <summary>
        /// 0 : all , 1:DIALOG , 2 : Grid
        /// </summary>
        public int Visibility { get; set; }

        /// <summary>
        /// readonly flag
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// ： DropDown , TextBox , ComboBox , CheckBox , MultiLineBox , ...
        /// </summary>
        public string ControlType { get; set; }

        /// <summary>
        /// ： Relationship.Target.Referer.Name , ...
        /// </summary>
        public string Specification { get; set; }

        /// <summary>
        /// ： Expression , DefaultValue , Restrained , ..
        /// </summary>
        public int SpecPurpose { get; set; }
    }
}
