/*
 * A plain table model for the property grid. A table holds rows, a row holds cells, and each cell
 * carries the PropertyEditor for one row and column. Columns describe a key and a caption. The
 * collections are observable, so bound views follow additions and removals.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class PropertySysDataTable
    {
        public PropertySysDataTable()
        {
            SysRows = new ObservableCollection<PropertySysRow>();
        }
        public ObservableCollection<PropertySysRow> SysRows { get; set; }
    }

    public class PropertySysRow
    {
        public PropertySysRow()
        {
            SysCells = new ObservableCollection<PropertySysCell>();
        }
        public string DataId { get; set; }

        public object Tag { get; set; }

        public ObservableCollection<PropertySysCell> SysCells { get; set; }

        /// <summary>
        /// A linear search returns the first cell whose ColumnId equals the key, or null when there
        /// is none; with duplicate column ids, the first one wins.
        /// </summary>
        public PropertySysCell this[string key]
        {
            get
            {
                return SysCells.FirstOrDefault(o => o.ColumnId == key);
            }
        }
    }

    public class PropertySysCell
    {
        public string RowId { get; set; }
        public string ColumnId { get; set; }
        public PropertyEditor Editor { get; set; }
    }

    public class PropertySysColumn
    {
        public string Key { get; set; }
        public string Caption { get; set; }
        public object Tag { get; set; }

        public object Tag2 { get; set; }
    }
}
