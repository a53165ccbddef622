/*
 * Data-holder types for a table column and a menu request: TableColumnEntity carries a caption, a
 * column id and a data id, and GetMenuEntity carries a table flag plus entity and table ids.
 */
using DynamicData;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
namespace GARVELIO.MelveRel.Property.ViewModels;
public class TableColumnEntity
{
    public string Caption { get; set; }
    public string ColumnId { get; set; }

    public string DataId { get; set; }

    /// <summary>
    /// Only Caption and ColumnId get empty strings here; DataId stays null until it is assigned.
    /// </summary>
    public TableColumnEntity()
    {
        Caption = string.Empty;
        ColumnId = string.Empty;
    }

    /// <summary>
    /// columnId and dataId are optional and default to an empty string.
    /// </summary>
    public TableColumnEntity(string caption, string columnId = "", string dataId = "")
    {
        Caption = caption;
        ColumnId = columnId;
        DataId = dataId;
    }
}
public class GetMenuEntity
{
    public bool IsTableSelf { get; set; }
    public string EntityId { get; set; }
    public string TableId { get; set; }
}
