/*
 * Builds and edits a Gantt chart of the current work's entry items, where each bar spans from an
 * "InService" to an "OutOfService" milestone found through the item's "type" item. AddRow reads
 * EntryData, looks each id up in SingleApp.Instance().CurrentWork, and hands the finished rows,
 * bars and a padded time range to GanttPliotControl in one pass. AddNew fills a context menu whose
 * commands either create a new entry item (AddNewDataItem) or attach a resource to the selected
 * item through a dialog (AddResource, then CreateNewGanttEleOfForm). Both edit paths write to the
 * data items first and then call RefreshDataSource so the chart is rebuilt from the changed data.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.GanttChart.Common;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels
{
    public class PersonnelEvolutionViewModel: BaseGanttChartViewModel
    {

        public PersonnelEvolutionViewModel()
        {
        }

        /// <summary>
        /// Ids in EntryData that CurrentWork cannot resolve are skipped silently. Each resolved id
        /// gets a row, but a bar only when the item has a "type" property. Every collected row and
        /// bar goes to the control in one batch after the loop.
        /// </summary>
        public override void AddRow()
        {
            List<GanttRow> rows = new List<GanttRow>();
            List<GanttBar> bars = new List<GanttBar>();

            // Both ends of the visible range start at the current time and can only widen, so the
            // chart always includes today even when every bar lies in the past or the future.
            DateTime startPolit = DateTime.Now;
            DateTime stopPolit = DateTime.Now;

            try
            {
                foreach (string d in EntryData)
                {
                    DataItem dataItem;

                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(d, out dataItem))
                    {
                        string value = dataItem.Value;
                        IImage image = ProductImageService.Instance().GetImageBySchemaId(dataItem.SchemaId);

                        // The row's icon comes from the entry item's own schema, and its single
                        // cell shows the item's Value.
                        GanttRow gnattRow = GanttPliotControl.CreateRow(d, null, image);
                        gnattRow.ID = d;
                        gnattRow.AddValue(new List<object?>() { value }.ToArray());
                        rows.Add(gnattRow);
                        // The bar reuses the entry item's Id for both of the first two arguments,
                        // and its Items list is filled only when a full date span is found below.
                        GanttBar gantBar = new GanttBar(dataItem.Id, dataItem.Id, null, dataItem.Value);

                        DataProperty type;

                        if (dataItem.TryGetDataProperty("type", out type))
                        {
                            DataItem typeDataItem;
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out typeDataItem))
                            {
                                // If no matching milestone yields a date, both ends stay at now.
                                // The same-day check further down then drops the bar item, so the
                                // bar is added with no items.
                                DateTime startDT = DateTime.Now;    //发布时间
                                DateTime stopDT = DateTime.Now;     //退场时间

                                DataProperty versionReleasedAtMilestone;

                                //开始服役
                                if (typeDataItem.TryGetDataProperty("versionReleasedAtMilestone", out versionReleasedAtMilestone))
                                {
                                    // The property holds semicolon-separated item ids. Only the
                                    // first one whose "kind" is "InService" is used, and ids that
                                    // do not resolve or have another kind are passed over.
                                    string[] releases = versionReleasedAtMilestone.Value.Split(';');
                                    foreach (var release in releases)
                                    {
                                        DataItem release_dataItem;
                                        DataProperty kind;

                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(release, out release_dataItem) && release_dataItem.TryGetDataProperty("kind", out kind) && kind.Value == "InService")
                                        {
                                            DataProperty release_startDate;
                                            release_dataItem.TryGetDataProperty("startDate", out release_startDate);

                                            DataItem startDate_dataItem;
                                            // The milestone's "startDate" does not hold a date
                                            // here. It is read as the id of another item whose
                                            // "value" property holds the date text.
                                            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(release_startDate?.Value, out startDate_dataItem))
                                            {
                                                // A matching milestone whose date cannot be followed
                                                // or parsed ends the search at once, so later
                                                // InService milestones in the list are not tried and
                                                // startDT keeps its default.
                                                break;
                                            }

                                            DataProperty property;
                                            if (!startDate_dataItem.TryGetDataProperty("value", out property))
                                            {
                                                break;
                                            }

                                            DateTime temp;
                                            if (!DateTime.TryParse(property?.Value, out temp))
                                            {
                                                break;
                                            }

                                            startDT = temp;
                                            break;
                                        }
                                    }
                                }

                                DataProperty versionWithdrawnAtMilestone;

                                //结束服役
                                if (typeDataItem.TryGetDataProperty("versionWithdrawnAtMilestone", out versionWithdrawnAtMilestone))
                                {
                                    string[] releases = versionWithdrawnAtMilestone.Value.Split(';');
                                    foreach (var release in releases)
                                    {
                                        DataItem release_dataItem;
                                        DataProperty kind;

                                        // Mirrors the release search. The first "OutOfService"
                                        // milestone in the withdrawn list supplies stopDT through
                                        // the same indirection, and a failure at any step ends the
                                        // search.
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(release, out release_dataItem) && release_dataItem.TryGetDataProperty("kind", out kind) && kind.Value == "OutOfService")
                                        {
                                            DataProperty release_startDate;
                                            release_dataItem.TryGetDataProperty("startDate", out release_startDate);

                                            DataItem startDate_dataItem;
                                            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(release_startDate?.Value, out startDate_dataItem))
                                            {
                                                break;
                                            }

                                            DataProperty property;
                                            if (!startDate_dataItem.TryGetDataProperty("value", out property))
                                            {
                                                break;
                                            }

                                            DateTime temp;
                                            if (!DateTime.TryParse(property?.Value, out temp))
                                            {
                                                break;
                                            }

                                            stopDT = temp;
                                            break;
                                        }
                                    }
                                }

                                // From here on, the bar item shows the type item's schema icon
                                // rather than the entry item's icon.
                                image = ProductImageService.Instance().GetImageBySchemaId(typeDataItem.SchemaId);

                                // A parsed date equal to DateTime.MinValue counts as no date and
                                // falls back to now.
                                if (DateTime.MinValue.Equals(startDT))
                                {
                                    startDT = DateTime.Now;
                                }
                                if (DateTime.MinValue.Equals(stopDT))
                                {
                                    stopDT = DateTime.Now;
                                }

                                // Only the calendar day is compared, so a start and stop on the
                                // same day, including both defaulting to now, produce no bar item,
                                // whatever their times of day.
                                if (startDT.ToString("yyyy-MM-dd") != stopDT.ToString("yyyy-MM-dd"))
                                {
                                    GanttBarItem gantBarItem = new GanttBarItem(gantBar.ID, gantBar.ID, typeDataItem.Value, startDT, stopDT, DateTime.MinValue, image);

                                    gantBar.Items.Add(gantBarItem);
                                }
                                // The range still grows from dates that produced no bar item.
                                if (startDT < startPolit)
                                {
                                    startPolit = startDT;
                                }
                                if (stopDT > stopPolit)
                                {
                                    stopPolit = stopDT;
                                }
                            }
                            // The bar is added even when the type item could not be resolved, and
                            // such a bar has no items.
                            bars.Add(gantBar);
                        }
                    }
                }

                GanttPliotControl.AddRow(rows.ToArray());

                GanttPliotControl.AddBars(bars.ToArray());

                // Three days of padding go on each side. For example, a start ten days ago and a
                // stop five days ahead give a range from thirteen days ago to eight days ahead.
                GanttPliotControl.SetStartStopTime(startPolit.AddDays(-3), stopPolit.AddDays(3));
            }
            catch (Exception ex)
            {
                // Any exception during the build is only written to the console. Because rows and
                // bars are pushed after the loop, a failure inside the loop leaves the control
                // without any of this call's rows or bars.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Menu items are added only when the customization access service is available. For each
        /// type allowed under EntryElementType, the menu gets that type's create entry followed by
        /// a "资源" entry, so the resource entry appears once per type.
        /// </summary>
        public override void AddNew(ContextMenu newContextMenu)
        {
            if(DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess customizationAccess))
            {
                foreach (CustomizationItem customizationItem in customizationAccess.GetAllowCreateTypeBy(EntryElementType))
                {
                    MenuItem menuItem = new MenuItem();

                    menuItem.Header = customizationItem.Caption;
                    menuItem.Icon = new Image() { Source = ProductImageService.Instance().GetImageBySchemaId(customizationItem.Id) };
                    // The command parameter carries the type's schema id, and AddNewDataItem
                    // passes it to the data-creation service.
                    menuItem.Command = ReactiveCommand.Create<string>(AddNewDataItem);
                    menuItem.CommandParameter = customizationItem.Id;

                    newContextMenu.Items.Add(menuItem);

                    MenuItem sourceItem = new MenuItem();

                    sourceItem.Header = "资源";
                    sourceItem.Icon = new Image() { Source = ProductImageService.Instance().GetImageBySchemaId("Service@Diagram") };
                    sourceItem.Command = ReactiveCommand.Create(AddResource);

                    newContextMenu.Items.Add(sourceItem);

                    // The resource entry is disabled when nothing is selected, because AddResource
                    // looks up SelectedId.
                    if (string.IsNullOrEmpty(SelectedId))
                    {
                        sourceItem.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// The new item is owned by MainData.OwnerId. Its id is appended to EntryData, and the
        /// whole list is written back to MainData's "entryData" as a semicolon-joined string, so
        /// the next AddRow shows the new row. Nothing happens if creation returns null.
        /// </summary>
        protected override void AddNewDataItem(string schemaId)
        {
            DataItem newDataItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.OwnerId);

            if (newDataItem != null)
            {
                // The new item's tree node is fixed to the "Central" position right after
                // creation, before the chart refreshes.
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(newDataItem.Id, "Central");
                EntryData.Add(newDataItem.Id);
                MainData.TrySetDataPropertyValue("entryData", String.Join(";", EntryData));

                RefreshDataSource();
            }
        }

        /// <summary>
        /// Opens the resource dialog only when SelectedId resolves to an item in the current work.
        /// </summary>
        private void AddResource()
        {
            DataItem dataItem;

            if (SingleApp.Instance().CurrentWork.TryGetDataItem(SelectedId, out dataItem))
            {
                CreateNewGanttEleOfForm(dataItem);
            }
        }

        /// <summary>
        /// Being async void, this method's exceptions are not returned to the menu command. Only an
        /// OK result changes data: the selected item's "type" is pointed at the chosen resource,
        /// and that resource's two milestones get the dialog's start and end dates.
        /// </summary>
        private async void CreateNewGanttEleOfForm(DataItem selectItem)
        {
            var providers = $"{CustomizationExtend.ToSchemaId("Resource", SchemaOrigin.SYSTEM)}";

            CreateNewGanttEleViewModel vm = new CreateNewGanttEleViewModel(providers, caption: "资源");

            CreateNewGanttEleView createNewGanttEleView = new CreateNewGanttEleView(vm);

            // The dialog's owner is the desktop main window when the app uses the classic desktop
            // lifetime, and null otherwise.
            if (await createNewGanttEleView.ShowDialog<Ursa.Controls.DialogResult>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null) == Ursa.Controls.DialogResult.OK)
            {
                selectItem.TrySetDataPropertyValue("type", vm.rtnDataItem.Id);

                bool isFind = false;

                DataProperty versionReleasedAtMilestone;

                //开始服役
                if (vm.rtnDataItem.TryGetDataProperty("versionReleasedAtMilestone", out versionReleasedAtMilestone) && !string.IsNullOrEmpty(versionReleasedAtMilestone.Value))
                {
                    // The first existing InService milestone in the resource's list is updated in
                    // place with the dialog's start date. Its "startDate" receives the date's
                    // ToString text directly, not the id of another item.
                    string[] releases = versionReleasedAtMilestone.Value?.Split(';');
                    foreach (var release in releases)
                    {
                        DataItem dataItem;
                        DataProperty property;

                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(release, out dataItem) && dataItem.TryGetDataProperty("kind", out property) && property.Value == "InService")
                        {
                            dataItem.TrySetDataPropertyValue("startDate", vm.StartDate.ToString());
                            isFind = true;
                            break;
                        }
                    }
                }

                if (!isFind)
                {
                    // When no InService milestone was found, a new one is created under
                    // MainData.OwnerId. The resource's "versionReleasedAtMilestone" is then set to
                    // that single id, replacing the whole list, and set to null if creation
                    // failed.
                    DataItem milestone = CreateActualProjectMilestone(MainData.OwnerId, "InService", vm.StartDate.ToString());

                    vm.rtnDataItem.TrySetDataPropertyValue("versionReleasedAtMilestone", milestone?.Id);
                }

                // The flag is reset so the withdrawn search below is judged on its own result.
                isFind = false;

                DataProperty versionWithdrawnAtMilestone;

                //结束服役
                if (vm.rtnDataItem.TryGetDataProperty("versionWithdrawnAtMilestone", out versionWithdrawnAtMilestone) && !string.IsNullOrEmpty(versionWithdrawnAtMilestone.Value))
                {
                    string[] releases = versionWithdrawnAtMilestone.Value?.Split(';');
                    foreach (var release in releases)
                    {
                        DataItem dataItem;
                        DataProperty property;

                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(release, out dataItem) && dataItem.TryGetDataProperty("kind", out property) && property.Value == "OutOfService")
                        {
                            dataItem.TrySetDataPropertyValue("startDate", vm.EndDate.ToString());
                            isFind = true;
                            break;
                        }
                    }
                }

                // Same fallback for the end date: a new OutOfService milestone replaces the
                // withdrawn list.
                if (!isFind)
                {
                    DataItem milestone = CreateActualProjectMilestone(MainData.OwnerId, "OutOfService", vm.EndDate.ToString());

                    vm.rtnDataItem.TrySetDataPropertyValue("versionWithdrawnAtMilestone", milestone?.Id);
                }

                // The chart is rebuilt from the changed data only after both milestones have been
                // written.
                RefreshDataSource();
            }
        }

        /// <summary>
        /// Creates an "ActualProjectMilestone" item under the given parent id and sets its "kind"
        /// and "startDate" as plain strings. It returns null, with nothing set, when the creation
        /// service returns null.
        /// </summary>
        private DataItem CreateActualProjectMilestone(string pid, string kind, string date)
        {
            DataItem dataItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ActualProjectMilestone", SchemaOrigin.SYSTEM)).CreateNew(pid);

            if (dataItem != null)
            {
                dataItem.TrySetDataPropertyValue("kind", kind);
                dataItem.TrySetDataPropertyValue("startDate", date);
            }
            return dataItem;
        }
    }
}
