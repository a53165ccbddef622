/*
 * Sets up the standards traceability table, which has two visible columns pairing a system
 * element's name with its conformsTo property. Its hidden column holds the element id.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.TableViewModels;

/// <summary>
/// 标准追溯表格
/// </summary>
public class StandardsTraceabilityTableViewModel : BaseTableViewModel
{
    /// <summary>
    /// 标准追溯表格
    /// </summary>
    public StandardsTraceabilityTableViewModel()
    {
    }

    protected override void InitData()
    {
        var Ids = GetCustomIds();
        // Unlike the connectivity table, the columns do not depend on the current schema id.
        fixedCols = new List<TableColumnEntity>()
        {
            new("系统元素", GetSchemaProperty(Ids, "name")?.Id, ""),
            new("标准/政策", GetSchemaProperty(Ids, "conformsTo")?.Id, "")
        };
        CustomHideColumns = new List<TableColumnEntity>()
        {
            new ("元素ID",GetSchemaProperty(Ids, "id")?.Id, "")
        };
    }
}
