/*
 * Holds the settings of a custom table diagram as a MetaDiagram subclass, built the same way as
 * DiagramRelationMap. The constructor fills in identity, two fixed stereotypes and Version "3.0".
 * The row, column, filter and display settings follow as MessagePack members at keys 12 to 28.
 */
using System;
using MessagePack;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(DiagramTable))]
    public sealed class DiagramTable : MetaDiagram
    {
        public DiagramTable()
        { 
            // A new GUID is drawn per instance, so each table created here gets a distinct Id.
            Id = Guid.NewGuid().ToString();
            BaseType = UMLDiagramType.ClassDiagram;
            MetaType = "DiagramTable";
            Category = "定制表格";
            // The first identifier is shared with DiagramRelationMap; the second differs between
            // the two diagram kinds.
            Stereotypes = new string[] { "588a8c23-b572-b5bc-6133-e8f8e2faf29d", "7cdac6b8-3d4a-3a47-17d7-aba590199f77" };
            Version = "3.0";
        }


        #region 属性

        /// <summary>
        /// All arrays and Query start null. Nothing here keeps ColumnWidth the same length as
        /// Columns or checks that HideColumns names existing columns.
        /// </summary>
        [Key(12)]
        public string[] RowElementType { get; set; }
        [Key(13)]
        public string[] RowFilter { get; set; }
        [Key(14)]
        public string[] Columns { get; set; }
        [Key(15)]
        public int[] ColumnWidth { get; set; }
        [Key(16)]
        public string[] HideColumns { get; set; }
        [Key(17)]
        public string Query { get; set; }
        [Key(18)]
        public string DescriptionArea { get; set; }
        [Key(19)]
        public bool TypesIncludeSubtypes { get; set; }
        [Key(20)]
        public bool ShowColumnIcons { get; set; }
        [Key(21)]
        public bool ShowScopeAsRoot { get; set; }
        [Key(22)]
        public bool ShowElementNumber { get; set; }
        [Key(23)]
        public bool ShowDetailedColumnName { get; set; }
        [Key(24)]
        public bool ShowFullPath { get; set; }
        [Key(25)]
        public bool ShowFilter { get; set; }
        [Key(26)]
        public bool ShowElementType { get; set; }
        [Key(27)]
        public bool ShowScope { get; set; }
        [Key(28)]
        public bool WrapText { get; set; }
        #endregion



    }
}
