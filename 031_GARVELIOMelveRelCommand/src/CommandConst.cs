/*
 * Defines string keys that name command kinds for data, maps, map sets, the canvas, tree nodes,
 * rows, matrices and elements. Each value is spelled exactly like its field name.
 */
namespace GARVELIO.MelveRel.Command
{
    public class CommandConst
    {
        /// <summary>
        /// Creation keys, grouped with the model and style property edits and the compound key.
        /// </summary>
        public const string CreateData = "CreateData";
        public const string ModifyModelProperty = "ModifyModelProperty";
        public const string ModifyStyleProperty = "ModifyStyleProperty";
        public const string CompoundCommand = "CompoundCommand";
        public const string CreateMap = "CreateMap";
        public const string CreateMapset = "CreateMapset";
        public const string CreateDataAndMap = "CreateDataAndMap";

        /// <summary>
        /// Edits of data and maps, and expanding a map.
        /// </summary>
        public const string ModifyData = "ModifyData";
        public const string ModifyMap = "ModifyMap";
        public const string ExpandMap = "ExpandMap";

        /// <summary>
        /// Deletion keys for one or many data items, maps and map sets, then the property image
        /// edit.
        /// </summary>
        public const string DeleteData = "DeleteData";
        public const string DeleteDatas = "DeleteDatas";
        public const string DeleteMap = "DeleteMap";
        public const string DeleteMapset = "DeleteMapset";
        public const string ModifyPropertyImage = "ModifyPropertyImage";

        /// <summary>
        /// Layout and view changes: moving or dragging data, line parts and rows, collapsing nodes,
        /// and editing the canvas or a relation diagram.
        /// </summary>
        public const string MoveData = "MoveData";
        public const string DragData = "DragData";
        public const string MoveLinePart = "MoveLinePart";
        public const string MoveRow = "MoveRow";
        public const string CollapsedNode = "CollapsedNode";
        public const string ModifyCanvas = "ModifyCanvas";
        public const string ModifyRelationDiagram = "ModifyRelationDiagram";

        /// <summary>
        /// Tree paste by cut or copy, map paste, and removing or adding row data.
        /// </summary>
        public const string CutPasteTreeNode = "CutPasteTreeNode";
        public const string CopyPasteTreeNode = "CopyPasteTreeNode";
        public const string CopyPasteMaps = "CopyPasteMaps";
        public const string RemoveRowData = "RemoveRowData";
        public const string AddRowData = "AddRowData";

        /// <summary>
        /// Element and relation display, tree view skipping, matrix edits, and adding, removing or
        /// modifying an element.
        /// </summary>
        public const string DisplayElement = "DisplayElement";
        public const string DisplayRelation = "DisplayRelation";
        public const string TreeViewSkip = "TreeViewSkip";
        public const string ModifyMatrix = "ModifyMatrix";
        public const string AddElement = "AddElement";
        public const string RemoveElement = "RemoveElement";
        public const string ModifyElement = "ModifyElement"; 

    }
}
