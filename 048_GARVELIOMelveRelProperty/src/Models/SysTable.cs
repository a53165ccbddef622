using System.Collections.ObjectModel;
using ReactiveUI;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.Property.Models;

/// <summary>
/// Rows of a property table; a row may hold child rows for tree tables.
/// </summary>
public class SysDataTable
{
    public ObservableCollection<SysRow> SysRows { get; set; } = new ObservableCollection<SysRow>();
}

/// <summary>
/// One table row: the data item it shows (DataId), its parent row id (PID), its cells and child rows.
/// </summary>
public class SysRow : ReactiveObject
{
    private bool isExpanded;

    public string DataId { get; set; }

    public string PID { get; set; }

    public object Tag { get; set; }

    public ObservableCollection<SysCell> SysCells { get; set; } = new ObservableCollection<SysCell>();

    public ObservableCollection<SysRow> Children { get; set; } = new ObservableCollection<SysRow>();

    public bool IsExpanded
    {
        get => isExpanded;
        set => this.RaiseAndSetIfChanged(ref isExpanded, value);
    }
}

/// <summary>
/// One cell: the row and column it sits in and the editor that shows and edits its value.
/// </summary>
public class SysCell
{
    public string RowId { get; set; }

    public string ColumnId { get; set; }

    public string ColumnCaption { get; set; }

    private GridEditor editor;

    /// <summary>
    /// The editor learns its cell here, so a table editor can report the cell with its new value.
    /// </summary>
    public GridEditor Editor
    {
        get => editor;
        set
        {
            editor = value;
            if (editor != null)
            {
                editor.TableColumnCell = this;
            }
        }
    }
}

/// <summary>
/// One column: Key and Caption identify it; Tag and Tag2 carry the caller's data (Tag2 is the
/// column order key); Width is the saved width, 0 when reset.
/// </summary>
public class SysColumn : ReactiveObject
{
    private double width;

    public string Key { get; set; }

    public string Caption { get; set; }

    public object Tag { get; set; }

    public object Tag2 { get; set; }

    public double Width
    {
        get => width;
        set => this.RaiseAndSetIfChanged(ref width, value);
    }
}
