/*
 * Builds a Gantt chart from a main data item and lets the user add rows to it. AddColumn and
 * AddRow fill the GanttPliotControl: one row and one bar per id in EntryData, with dates read from
 * linked data items. AddNew and AddExistDataItem open a dialog or create an item directly, append
 * the new id to EntryData and write the list back to MainData's "entryData" property as ids joined
 * by ';'. They then run a matrix command and raise ModifyedDataHandler so the owner can rebuild
 * the chart. ColumnIds holds the names of visible columns and is saved to "columnIds" the same
 * way.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.GanttChart;
using MelveRel.Controls.GanttChart.Common;
using Avalonia.Controls;
using Avalonia.Media;
using System.Reactive;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using ReactiveUI;
using GARVELIO.MelveRel.Interface.DataCreation;
using Avalonia.Controls.ApplicationLifetimes;
using Ursa.Controls;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Command.WholeCommand;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels;

/// <summary>
/// GanttPliotControl, MainData and EntryElementType must be set before the chart or menu methods
/// run, since they are used without null checks.
/// </summary>
public class BaseGanttChartViewModel : ViewModelBase
{
    public DataItem MainData;
    public GanttPliot GanttPliotControl;
    /// <summary>
    /// Ids of the data items shown as rows, in row order; it is kept in step with MainData's
    /// "entryData" property.
    /// </summary>
    public List<string> EntryData = new List<string>();
    public List<string> HiddenEntryData = new List<string>();
    public string EntryElementType;
    /// <summary>
    /// Header texts of the columns that are currently visible, as opposed to ids; AddColumn and
    /// LoadColSetData match them against column names.
    /// </summary>
    public List<string> ColumnIds = new List<string>();

    public bool ShowElementType;
    public string SelectedId;

    /// <summary>
    /// Raised by RefreshDataSource after EntryData has changed, so a listener can reload the chart.
    /// </summary>
    public event Action? ModifyedDataHandler;

    public virtual void SetState(string obj)
    {
    }

    /// <summary>
    /// Creates the name, start and end columns in that order, marks the name column as main, and
    /// shows only those listed in ColumnIds.
    /// </summary>
    public virtual void AddColumn()
    {
        var cols = new List<GanttColumn>();
        var nameKey = "名称";
        // The header for the name column depends on the concrete subclass, so ColumnIds must store
        // whichever header applies to that chart.
        if (this is PersonnelEvolutionViewModel || this is ServicesRoadmapViewModel)
        {
            nameKey = "配置版本";
        }
        var cols2 = new string[] { nameKey, "开始日期", "结束日期" };
        var visibleCount = 0;
        for (var i = 0; i < cols2.Length; i++)
        {
            var cwi = GanttPliotControl.CreateColumn(cols2[i], typeof(string));
            cols.Add(cwi);
            if (cols2[i] == nameKey)
            {
                cwi.IsMain = true;
            }
            if (ColumnIds.Contains(cols2[i]))
            {
                cwi.Visible = true;
                visibleCount++;
            }
            else
            {
                cwi.Visible = false;
            }
        }
        // cols[0] is always the name column, so it gets width 200 when any single column is
        // visible, even if that column is the start or end date.
        if (visibleCount == 1)
        {
            cols[0].Width = 200;
        }
        GanttPliotControl.AddColumn(cols.ToArray());
    }

    /// <summary>
    /// Builds rows and bars in lists and passes them to the control in one step after the loop,
    /// together with the time axis range.
    /// </summary>
    public virtual void AddRow()
    {
        try
        {
            var rows = new List<GanttRow>();
            var bars = new List<GanttBar>();
            // Both bounds start at the current time, so the axis always includes today even when
            // every row lies in the past or future.
            var minDate = DateTime.Now;
            var maxDate = DateTime.Now;
            foreach (var id in EntryData)
            {
                // Ids that no longer resolve to a data item are skipped without a row.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var diagFlow))
                {
                    var rowId = diagFlow.Id;
                    var rowCaption = diagFlow.Value;
                    var showRowCaption = diagFlow.Value;
                    var startText = string.Empty;
                    var endText = string.Empty;
                    //读取开始日期、结束日期
                    diagFlow.TryGetDataProperty("startDate", out var dpStart);
                    diagFlow.TryGetDataProperty("endDate", out var dpEnd);
                    // The start and end properties hold the id of another data item, and the date
                    // text is read from that item's "value" property; kinds without them (such as
                    // requirements) keep the default range below.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dpStart?.Value, out var diStart) && diStart.TryGetDataProperty("value", out var diStartValue))
                    {
                        startText = diStartValue.Value;
                    }

                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dpEnd?.Value, out var diEnd) && diEnd.TryGetDataProperty("value", out var diEndValue))
                    {
                        endText = diEndValue.Value;
                    }

                    //如果要显示元素类型，元素名称后加":(类型)"
                    if (ShowElementType && diagFlow.TryGetDataProperty("classifier", out var classifier) && SingleApp.Instance().CurrentWork.TryGetDataItem(classifier.Value, out var diClassifier))
                    {
                        showRowCaption += " : " + diClassifier.Value;
                    }

                    // The row icon comes from the custom diagram registered for the item's schema;
                    // if there is none, or it is not a DiagramGantt, the row has no icon.
                    DiagramGantt? diagramGantt = null;
                    IImage? rowIcon = null;

                    if(SingleApp.Instance().CurrentWork.TryGetCustomDiagram(diagFlow.SchemaId, out var gant))
                    {
                        diagramGantt = gant as DiagramGantt;
                    }
                    
                    if (diagramGantt != null)
                    {
                        rowIcon = ProductImageService.Instance().GetImageByUrl(diagramGantt.Icon);
                    }


                    var row = GanttPliotControl.CreateRow(rowId, null, rowIcon);

                    // A missing or unparsable date leaves the value at DateTime.MinValue, which is
                    // then replaced below. For example, a row with no dates runs from 20 years ago
                    // to now.
                    DateTime.TryParse(startText, out DateTime startTime);
                    DateTime.TryParse(endText, out DateTime stopTime);
                    //如果开始或者结束时间为空
                    if (DateTime.MinValue.Equals(startTime))
                    {
                        startTime = DateTime.Now.AddYears(-20);
                    }
                    if (DateTime.MinValue.Equals(stopTime))
                    {
                        stopTime = DateTime.Now;
                    }
                    //创建实体
                    List<object> tempLists = new List<object>();
                    tempLists.Add(showRowCaption);
                    tempLists.Add(startTime);
                    tempLists.Add(stopTime);
                    row.AddValue(tempLists.ToArray());

                    rows.Add(row);
                    //读取每行的条目
                    var bar = new GanttBar(rowId, rowId, null, rowCaption);
                    var barItem = new GanttBarItem(rowId, rowId, rowCaption, startTime, stopTime, DateTime.MinValue, rowIcon);
                    bar.Items.Add(barItem);
                    bars.Add(bar);
                    if (startTime < minDate)
                    {
                        minDate = startTime;
                    }
                    if (stopTime > maxDate)
                    {
                        maxDate = stopTime;
                    }
                }
            }
            // The axis is padded by three days on each side. For example, rows spanning 1 to 10
            // March give an axis of 26 February to 13 March, widened further if today falls
            // outside that span.
            GanttPliotControl.SetStartStopTime(minDate.AddDays(-3), maxDate.AddDays(3));
            GanttPliotControl.AddRow(rows.ToArray());
            GanttPliotControl.AddBars(bars.ToArray());
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Adds one menu entry per type that the customization service allows under EntryElementType.
    /// Each entry passes its type id to AddNewDataItem. If the service is not available, the menu
    /// is left unchanged.
    /// </summary>
    public virtual void AddNew(ContextMenu newContextMenu)
    {
        var done = DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var service);
        if (done)
        {
            var rtnItems = service.GetAllowCreateTypeBy(EntryElementType);
            foreach (var rtnItem in rtnItems)
            {
                var menuItem = new MenuItem();
                menuItem.Header = rtnItem.Caption;
                menuItem.Command = ReactiveCommand.Create<string>(AddNewDataItem);
                menuItem.CommandParameter = rtnItem.Id;
                newContextMenu.Items.Add(menuItem);
            }
        }
    }

    /// <summary>
    /// The ids already listed in MainData's "entryData" are passed as exclusions to the dialog.
    /// </summary>
    protected virtual async void AddNewDataItem(string schemaId)
    {
        List<string> excepts = null;
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out var di)
            && di.TryGetDataProperty("entryData", out var dpOtherPartIds))
        {
            excepts = dpOtherPartIds.Value?.Split(';').ToList();
        }

        // The dialog is awaited, so EndTransactionCommandSet runs once it has closed and the data
        // changes made after OK fall inside this transaction set.
        WholeCommandService.Instance().BeginTransactionCommandSet("新建数据");
        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(CustomizationExtend.ToSchemaId("ActualStrategicPhase"), out var cus))
        {
            await CreateNewGanttEleOfForm(schemaId, excepts, cus);
        }
        // Without strategic phases (a plain 甘特图) the picked kind is made at once under the chart's owner and
        // becomes a row, as ServicesRoadmapViewModel does.
        else if (DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.OwnerId, "", LogicalMark.NonidentificationOr) is { } dataItem)
        {
            EntryData.Add(dataItem.Id);
            SetMainDataPropertyInfo("entryData", string.Join(";", EntryData));
            BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
            RefreshDataSource();
        }
        WholeCommandService.Instance().EndTransactionCommandSet("");
    }

    /// <summary>
    /// Dialog variant for a new item of a given schema; the boolean passed as true differs from the
    /// add-existing variant below.
    /// </summary>
    private async Task CreateNewGanttEleOfForm(string? schemaId, List<string>? excepts, CustomizationItem cus)
    {
        var vm = new CreateNewGanttEleViewModel(schemaId, MainData.OwnerId,
            excepts, true, cus.Caption);
        var view = new CreateNewGanttEleView(vm);
        var application = Avalonia.Application.Current;
        var lifetime = application?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        var mainWindow = lifetime?.MainWindow;
        // The main window may be null if the application is not a classic desktop lifetime.
        var result = await view.ShowDialog<DialogResult>(mainWindow);
        if (result == DialogResult.OK)
        {
            // An id that is already in EntryData is ignored, so no duplicate row, property write
            // or command happens.
            if (!EntryData.Contains(vm.rtnDataItem.Id))
            {
                EntryData.Add(vm.rtnDataItem.Id);
                SetMainDataPropertyInfo("entryData", string.Join(";", EntryData));
                BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshDataCommand(MainData));
                RefreshDataSource();
            }
        }
    }

    /// <summary>
    /// Runs only when a "StrategicPhase" customization item exists; otherwise the call does
    /// nothing. The transaction set brackets the whole awaited dialog.
    /// </summary>
    public virtual async void AddExistDataItem()
    {
        if (SingleApp.Instance()
                .CurrentWork.TryGetCustomizationItem(
                    CustomizationExtend.ToSchemaId("StrategicPhase"), out var cus))
        {
            List<string>? excepts = null;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(MainData.Id, out var di)
                && di.TryGetDataProperty("entryData", out var dpOtherPartIds))
            {
                excepts = dpOtherPartIds.Value?.Split(';').ToList();
            }

            WholeCommandService.Instance().BeginTransactionCommandSet("添加数据");
            await CreateNewGanttEleOfForm(excepts, cus);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }
    }
    /// <summary>
    /// Same flow as the overload above, but typed by EntryElementType with the flag false. It also
    /// runs MatrixAddExistDataCommand with the picked item instead of a refresh command.
    /// </summary>
    private async Task CreateNewGanttEleOfForm(List<string>? excepts, CustomizationItem cus)
    {
        var vm = new CreateNewGanttEleViewModel(EntryElementType, MainData.OwnerId,
           excepts, false, cus.Caption);
        var view = new CreateNewGanttEleView(vm);
        var application = Avalonia.Application.Current;
        var lifetime = application?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        var mainWindow = lifetime?.MainWindow;
        var result = await view.ShowDialog<DialogResult>(mainWindow);
        if (result == DialogResult.OK)
        {
            if (!EntryData.Contains(vm.rtnDataItem.Id))
            {
                EntryData.Add(vm.rtnDataItem.Id);
                SetMainDataPropertyInfo("entryData", string.Join(";", EntryData));
                BusinessCommandService.Instance().ExecuteCommand(new MatrixAddExistDataCommand(MainData,
                              new List<DataItem>() { vm.rtnDataItem }));
                RefreshDataSource();
            }
        }
    }
    /// <summary>
    /// Empty by default, so a subclass can supply its own add menu.
    /// </summary>
    public virtual void AddExistDataItemWithMenu(ContextMenu addContextMenu)
    {

    }

    /// <summary>
    /// Fills the column menu with one checkable entry per column. Each entry updates ColumnIds,
    /// shows or hides the matching grid column and saves the list.
    /// </summary>
    public virtual void LoadColSetData(ContextMenu colContextMenu)
    {
        var nameKey = "名称";
        // The name header switches for two fixed schema ids; this must agree with the subclass
        // check in AddColumn, or the saved ColumnIds will not match the column names.
        if (MainData.SchemaId == "A837502A-D4B8-4FFC-AB82-687EF053B975" || MainData.SchemaId
            == "43b741a7-9be0-4bcb-9c05-7cbf391ee458")
        {
            nameKey = "配置版本";
        }

        foreach (var col in new List<string> { nameKey, "开始日期", "结束日期" })
        {
            var colItem = new MenuItem { Header = col, IsChecked = ColumnIds.Contains(col) };

            colItem.ToggleType = MenuItemToggleType.CheckBox;
            colItem.Click += (s, eve) =>
            {
                // The grid columns are looked up by name each time the entry is clicked, so the
                // handler works on whatever columns exist at that moment.
                var cols = GanttPliotControl.TableGrid.GetAllColumns();
                if (colItem.IsChecked)
                {
                    ColumnIds.Add(col);
                    foreach (var c in cols)
                    {
                        if (c.Name == col)
                        {
                            c.Visible = true;
                            break;
                        }
                    }
                }
                else
                {
                    ColumnIds.Remove(col);
                    foreach (var c in cols)
                    {
                        if (c.Name == col)
                        {
                            c.Visible = false;
                            break;
                        }
                    }
                }

                // The property is written directly here, without the unchanged-value check in
                // SetMainDataPropertyInfo.
                MainData.TrySetDataPropertyValue("columnIds", string.Join(";", ColumnIds));
            };
            if (ColumnIds.Contains(col))
            {
                colItem.IsChecked = true;
            }
            colContextMenu.Items.Add(colItem);
        }
    }

    /// <summary>
    /// Writes only when MainData has the property and the value differs. A missing property means
    /// nothing is stored, and the write goes through the property's own schema id.
    /// </summary>
    private void SetMainDataPropertyInfo(string propertyName, string newValue)
    {
        if (MainData != null)
        {
            string? oldValue = null;
            if (MainData.TryGetDataProperty(propertyName, out var dp)) oldValue = dp.Value;
            if (dp == null || oldValue == newValue) return;
            MainData.TrySetDataPropertyValueBy(dp.SchemaId, newValue);
        }
    }

    /// <summary>
    /// Any change to rows goes through here so that listeners can rebuild the chart.
    /// </summary>
    protected void RefreshDataSource()
    {
        if (ModifyedDataHandler != null) ModifyedDataHandler?.Invoke();
    }
}
