/*
 * Builds a Gantt chart of people filling posts over time, and the context menus that add entries
 * to it. AddRow resolves each entry id; organisations are walked recursively through their child
 * organisations and slots down to posts, while other entries get their filling people directly as
 * child rows. Each created row gets a bar: a person's bar spans the start and end dates of a
 * FillsPost relation, and a post or organisation bar summarises the span of its direct child rows'
 * bars. Rows, bars and the plot window are collected in locals passed by ref and handed to the
 * control at the end. The add actions append ids to EntryData, store it as a ';'-joined
 * "entryData" property on MainData, then call RefreshDataSource.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.GanttChart.Common;
using Avalonia.Controls;
using Avalonia.Media;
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
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels
{
    public class PersonnelAvailabilityGanttChartViewModel : BaseGanttChartViewModel
    {
        public PersonnelAvailabilityGanttChartViewModel() : base() { }
        /// <summary>
        /// Rows and bars are gathered in local lists and given to the control only at the end. An
        /// exception thrown before that hand-off is printed to the console, and nothing from this
        /// pass reaches the chart.
        /// </summary>
        public override void AddRow()
        {
            List<GanttRow> rows = new List<GanttRow>();
            List<GanttBar> bars = new List<GanttBar>();

            // Both ends start at the current time, so the window always contains today. Only
            // CreateAssignmentBar moves them further out.
            DateTime startPolit = DateTime.Now;
            DateTime stopPolit = DateTime.Now;
            try
            {
                foreach (string entryDatum in EntryData)
                {
                    DataItem? item;
                    // Empty ids, and ids that the current work cannot resolve, are skipped without
                    // a row.
                    if (!string.IsNullOrEmpty(entryDatum) && SingleApp.Instance().CurrentWork.TryGetDataItem(entryDatum, out item))
                    {
                        var icon = ProductImageService.Instance().GetImageBySchemaId(item.SchemaId, 16);
                        GanttRow rowData = GanttPliotControl.CreateRow(entryDatum, null, icon);
                        rowData.AddValue(new object[] { item.Value });
                        rows.Add(rowData);

                        // Organisations are walked recursively with a null parent id. Any other
                        // entry is treated as a post whose filling people become its direct child
                        // rows.
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActualOrganization"), false, false))
                        {
                            CreateRowsAndBars(item,null,ref rows,ref bars,ref startPolit,ref stopPolit);
                        }
                        else
                        {
                            // The person rows and their bars must exist before CreateSummaryBar
                            // runs, because it derives the summary span from the rows whose PID
                            // equals this row's ID.
                            CreatePersonRowsAndBars(entryDatum, rowData.ID, ref rows, ref bars, ref startPolit, ref stopPolit);
                            CreateSummaryBar(item, rowData,null, ref rows, ref bars, ref startPolit, ref stopPolit);
                        }
                    }
                }

                // Bars are appended as they are finished, so a parent's summary bar lands after
                // its children's bars even though the parent's row comes first. For example, rows
                // [Post, Alice] with bars [AliceBar, PostSummary] become [PostSummary, AliceBar],
                // one bar per row in row order.
                List<GanttBar> newbars=new List<GanttBar>();
                foreach(var row in rows)
                {
                    // Find returns the first bar with the row's ID, so each row contributes
                    // exactly one entry to newbars.
                    var bar = bars.Find(a => a.ID==row.ID);
                    newbars.Add(bar);
                }

                GanttPliotControl.AddRow(rows.ToArray());
                GanttPliotControl.AddBars(newbars.ToArray());
                // Three days of padding are added on each side. If assignments run from day 10 to
                // day 20 of a month, the axis shows days 7 to 23.
                GanttPliotControl.SetStartStopTime(startPolit.AddDays(-3), stopPolit.AddDays(3));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Recursive walk of one organisation. pid is the parent id stored on this organisation's
        /// summary bar; it is null for a top-level entry.
        /// </summary>
        private void CreateRowsAndBars(DataItem data,string pid, ref List<GanttRow> gRows, ref List<GanttBar> gBars,ref DateTime startPolit,ref DateTime stopPolit)
        {
            List<DataItem> childData;
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActualOrganization"), false, false))
            {
                // If the owner lookup fails, the else branch below still gives the organisation a
                // summary bar, built from whatever rows already sit under it.
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.Id, out childData))
                {
                    foreach (var role in childData)
                    {
                        // A slot's "value" property lists ids separated by ';'. For example, "a;b"
                        // yields two ids, and each resolved item's "instance" property names the
                        // post to show.
                        if (role.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot"), false, false))
                        {
                            DataProperty? prop;
                            if (role.TryGetDataProperty("value", out prop))
                            {
                                var ids = prop.Value.Split(';');
                                foreach(var id in ids)
                                {
                                    DataItem person;
                                    DataProperty? prop1;
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out person) && person.TryGetDataProperty("instance", out prop1))
                                    {
                                        // The people filling the post are added before the post
                                        // row itself. The post row gets data.Id as parent, while
                                        // the people get the post as parent.
                                        CreatePersonRowsAndBars(prop1.Value, prop1.Value, ref gRows, ref gBars, ref startPolit, ref stopPolit);
                                        CreatePostRowAndBar(prop1.Value, data.Id, ref gRows, ref gBars, ref startPolit, ref stopPolit);
                                    }
                                }
                            }
                        }
                        else if (role.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActualOrganization"), false, false))
                        {
                            // The lookup by BusinessID keeps an organisation reached twice from
                            // getting a second row. The recursion below still runs in either case.
                            if (gRows.Find(r => r.BusinessID == role.Id) == null)
                            {
                                var orgIcon = ProductImageService.Instance().GetImageBySchemaId(role.SchemaId, 16);
                                GanttRow orgRow = GanttPliotControl.CreateRow(role.Id, data.Id, orgIcon);
                                orgRow.AddValue(new object[] { role.Value });
                                gRows.Add(orgRow);
                            }
                            // The child organisation's own children are added before the loop
                            // continues. This lets its summary bar see them.
                            CreateRowsAndBars(role, data.Id, ref gRows, ref gBars, ref startPolit, ref stopPolit);
                        }
                    }
                    // The row is looked up by BusinessID after the children are processed. A
                    // top-level organisation row was created in AddRow. A nested organisation's
                    // row was added just before it was walked.
                    var row = gRows.Find(r => r.BusinessID==data.Id);
                    CreateSummaryBar(data, row, pid,ref gRows, ref gBars, ref startPolit, ref stopPolit);
                }
                else
                {
                    var row1 = gRows.Find(r => r.BusinessID == data.Id);
                    CreateSummaryBar(data, row1, pid, ref gRows, ref gBars, ref startPolit, ref stopPolit);
                }
            }
            else if(data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActualPost"), false, false))
            {
                CreatePersonRowsAndBars(data.Id, pid, ref gRows, ref gBars, ref startPolit, ref stopPolit);
                CreatePostRowAndBar(data.Id, pid, ref gRows, ref gBars, ref startPolit, ref stopPolit);
            }
        }
        /// <summary>
        /// Adds one bar for the row, holding a single item that spans from the earliest start to
        /// the latest end among the bar items of the row's direct children. Grandchildren count
        /// only through their parent's summary bar, so children must be summarised first.
        /// </summary>
        private void CreateSummaryBar(DataItem dataItem,GanttRow row, string pid, ref List<GanttRow> gRows, ref List<GanttBar> gBars, ref DateTime startPolit, ref DateTime stopPolit)
        {
            GanttBar gBar = new GanttBar(row.ID, dataItem.Id, pid, dataItem.Value);

            var rows=gRows.FindAll(r => r.PID==row.ID);
            // These are sentinels. If no child bar has any item, the summary item keeps MaxValue
            // as its start and MinValue as its end.
            DateTime minDate = DateTime.MaxValue;
            DateTime maxDate = DateTime.MinValue;
            foreach (var r in rows)
            {
                var bar = gBars.Find(b => b.ID == r.ID);
                if (bar != null)
                {
                    foreach (var item in bar.Items)
                    {
                        if (item.StartTime < minDate)
                        {
                            minDate = item.StartTime;
                        }
                        if (item.EndTime > maxDate)
                        {
                            maxDate = item.EndTime;
                        }
                    }
                }
            }

            // The summary item gets an empty name, while the bar itself carries the item's Value.
            var summaryItem = new GanttBarItem(row.ID, dataItem.Id, string.Empty, minDate, maxDate);
            gBar.Items.Add(summaryItem);
            

            gBars.Add(gBar);
        }
        /// <summary>
        /// Adds a post row and its summary bar under pid, unless the post id does not resolve or
        /// the pair is hidden.
        /// </summary>
        private void CreatePostRowAndBar(string id,string pid, ref List<GanttRow> gRows, ref List<GanttBar> gBars, ref DateTime startPolit, ref DateTime stopPolit)
        {
            DataItem postItem;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out postItem))
            {
                // Hidden pairs are keyed as "parent/child". An empty or null parent skips the
                // check, so a top-level post cannot be hidden this way.
                if(!string.IsNullOrEmpty(pid) && HiddenEntryData.Contains(pid + "/" + id))
                {
                    return;
                }
                // The lookup by row ID keeps a post reached through several slots to a single row
                // and summary bar.
                var exsitRow = gRows.Find(r => r.ID == postItem.Id);
                if (exsitRow == null)
                {
                    var icon = ProductImageService.Instance().GetImageBySchemaId(postItem.SchemaId, 16);
                    GanttRow newRow = GanttPliotControl.CreateRow(postItem.Id,pid,icon);
                    newRow.AddValue(new object[] { postItem.Value });
                    gRows.Add(newRow);

                    CreateSummaryBar(postItem, newRow, pid, ref gRows, ref gBars, ref startPolit, ref stopPolit);
                }
            }
        }
        /// <summary>
        /// id is the post being filled, and pid becomes the parent of each person row. In the slot
        /// path both are the post id, and from AddRow pid is the entry's row ID.
        /// </summary>
        private void CreatePersonRowsAndBars(string id,string pid, ref List<GanttRow> gRows, ref List<GanttBar> gBars, ref DateTime startPolit, ref DateTime stopPolit)
        {
            List<DataItem> fills;
            // This fetches items whose target is the post. Only FillsPost relations whose source
            // resolves to a person are used.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(id, out fills))
            {
                foreach (var fill in fills)
                {
                    DataItem? person;
                    if (fill.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FillsPost"), false, false) && SingleApp.Instance().CurrentWork.TryGetDataItem(fill.SourceId, out person))
                    {
                        // The hidden key here is "postId/personId", built from id rather than pid.
                        if (HiddenEntryData.Contains(id+"/"+person.Id))
                        {
                            continue;
                        }
                        var icon = ProductImageService.Instance().GetImageBySchemaId(person.SchemaId, 16);
                        // No duplicate check is made, so each qualifying relation gets its own
                        // row. A person filling the same post twice appears twice.
                        GanttRow newRow = GanttPliotControl.CreateRow(person.Id,pid,icon);
                        newRow.AddValue(new object[] { person.Value });
                        gRows.Add(newRow);

                        CreateAssignmentBar(fill, person, newRow,pid,ref gRows, ref gBars, ref startPolit, ref stopPolit);
                    }
                }
            }
        }
        /// <summary>
        /// dataItem is the FillsPost relation; its dates become the bar's span. row and personItem
        /// identify the bar, and the plot window is widened in place.
        /// </summary>
        private void CreateAssignmentBar(DataItem dataItem,DataItem personItem,GanttRow row, string pid, ref List<GanttRow> gRows, ref List<GanttBar> gBars, ref DateTime startPolit, ref DateTime stopPolit)
        {
            // Missing or unparsable dates fall back to the current time.
            DateTime minDate = DateTime.Now;
            DateTime maxDate = DateTime.Now;

            DataProperty? startDateProp;
            DataItem? startDate;
            DataProperty? prop1;
            // The "startDate" property holds the id of another item, and that item's "value"
            // property holds the date text. All three lookups must succeed.
            if (dataItem.TryGetDataProperty("startDate", out startDateProp) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(startDateProp.Value, out startDate) &&
                startDate.TryGetDataProperty("value",out prop1))
            {
                DateTime sDate;
                // DateTime.TryParse uses the current culture. Text it cannot read leaves the
                // default in place.
                if (prop1 != null && DateTime.TryParse(prop1?.Value, out sDate))
                {
                    minDate = sDate;
                }
            }
            DataItem? endDate;
            DataProperty? endDateProp;
            DataProperty? prop2;
            if (dataItem.TryGetDataProperty("endDate", out endDateProp) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(endDateProp.Value, out endDate) &&
                endDate.TryGetDataProperty("value",out prop2))
            {
                DateTime eDate;
                if (prop2 != null && DateTime.TryParse(prop2?.Value, out eDate))
                {
                    maxDate = eDate;
                }
            }
            // The bar's label is "yyyy-MM-dd - yyyy-MM-dd", built from the two dates, and it is
            // shown even when no item is drawn.
            GanttBar gBar = new GanttBar(row.ID, personItem.Id, pid, minDate.ToString("yyyy-MM-dd") + " - " + maxDate.ToString("yyyy-MM-dd"));

            DataItem source;
            if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId,out source))
            {
                var icon = ProductImageService.Instance().GetImageBySchemaId(source.SchemaId, 16);

                // The dates are compared by calendar day. When both dates are missing, both are
                // today, so the bar gets no item and its label shows the same day twice.
                if (minDate.ToString("yyyy-MM-dd") != maxDate.ToString("yyyy-MM-dd"))
                {
                    var b = new GanttBarItem(row.ID, personItem.Id, gBar.Name, minDate, maxDate, DateTime.MinValue, icon);
                    gBar.Items.Add(b);
                }
                // The plot window is widened only when the relation's source item resolves. This
                // matches the condition for drawing the item.
                if (minDate < startPolit)
                {
                    startPolit = minDate;
                }
                if (maxDate > stopPolit)
                {
                    stopPolit = maxDate;
                }
            }
            gBars.Add(gBar);
        }
        /// <summary>
        /// Fills the "new" context menu. The three groups (organisation types, post types, person)
        /// are built inside the loop, so each allowed entry type adds them again.
        /// </summary>
        public override void AddNew(ContextMenu newContextMenu)
        {
            ICustomizationAccess? access;
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out access))
            {
                var lcs = access.GetAllowCreateTypeBy(EntryElementType);

                foreach (var lc in lcs)
                {
                    MenuItem nmu = new MenuItem()
                    {
                        Header = lc.Caption,
                        Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(lc.Id, 16) }
                    };
                    newContextMenu.Items.Add(nmu);

                    List<DataItem> actOrgs;
                    // Organization items act as classifiers. Picking one creates a new
                    // ActualOrganization that refers to it, through AddActualOrganization.
                    if(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new string[] { CustomizationExtend.ToSchemaId("Organization") },out actOrgs))
                    {
                        foreach (var actOrg in actOrgs)
                        {
                            var orgTypeMenu = new MenuItem
                            {
                                Header = actOrg.Value,
                                Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(actOrg.SchemaId, 16) }
                            };
                            orgTypeMenu.Command = ReactiveCommand.Create<DataItem>(AddActualOrganization);
                            orgTypeMenu.CommandParameter = actOrg;
                            nmu.Items.Add(orgTypeMenu);
                        }
                    }

                    var actPostMenu = new MenuItem
                    {
                        Header = "实际职位",
                        Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(CustomizationExtend.ToSchemaId("ActualPost"), 16) }
                    };
                    newContextMenu.Items.Add(actPostMenu);
                    List<DataItem>? roles;
                    // Post items act the same way for AddActualPost, which creates an ActualPost
                    // classified by the chosen post.
                    if(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new string[] { CustomizationExtend.ToSchemaId("Post") },out roles))
                    {
                        foreach (var role in roles)
                        {
                            var roleMenu = new MenuItem
                            {
                                Header = role.Value,
                                Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(role.SchemaId, 16) }
                            };
                            roleMenu.Command = ReactiveCommand.Create<DataItem>(AddActualPost);
                            roleMenu.CommandParameter = role;
                            actPostMenu.Items.Add(roleMenu);
                        }
                    }

                    var personMenu = new MenuItem
                    {
                        Header = "实际人员",
                        Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(CustomizationExtend.ToSchemaId("ActualPerson"), 16) }
                    };
                    // Adding a person works on SelectedId, so it makes sense only while a post row
                    // is selected.
                    personMenu.Command = ReactiveCommand.Create(AddPerson);
                    newContextMenu.Items.Add(personMenu);

                    // Enabling rules follow the selection. An organisation disables the person
                    // entry; a post disables the organisation and post entries; anything else
                    // disables all three. With no selection, or an unresolved one, everything
                    // stays enabled.
                    DataItem? curItem;
                    if (!string.IsNullOrEmpty(SelectedId) && SingleApp.Instance().CurrentWork.TryGetDataItem(SelectedId, out curItem))
                    {
                        if (curItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActualOrganization"), false, false))
                        {
                            personMenu.IsEnabled = false;
                        }
                        else if (curItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActualPost"), false, false))
                        {
                            nmu.IsEnabled = false;
                            actPostMenu.IsEnabled = false;
                        }
                        else
                        {
                            nmu.IsEnabled = false;
                            actPostMenu.IsEnabled = false;
                            personMenu.IsEnabled = false;
                        }
                    }
                }
            }
        }
        protected override void AddNewDataItem(string schemaId)
        {
            // The new item is owned by MainData.OwnerId. If creation returns null, nothing
            // changes.
            var item = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.OwnerId);
            if (item != null)
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(item.Id, "Central");
                EntryData.Add(item.Id);
                // The stored property is rebuilt from the whole list each time, so it always
                // mirrors EntryData after the add.
                MainData.TrySetDataPropertyValue("entryData", string.Join(";", EntryData));
                RefreshDataSource();
            }
        }
        /// <summary>
        /// Fills the "add existing" menu. Each allowed type opens AddExistData filtered by its
        /// schema, and an ActualPost entry is added once per allowed type.
        /// </summary>
        public override void AddExistDataItemWithMenu(ContextMenu addContextMenu)
        {
            ICustomizationAccess? access;
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out access))
            {
                var lcs = access.GetAllowCreateTypeBy(EntryElementType);

                foreach (var lc in lcs)
                {
                    MenuItem nmu = new MenuItem()
                    {
                        Header = lc.Caption,
                        Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(lc.Id, 16) }
                    };
                    nmu.Command = ReactiveCommand.Create<string>(AddExistData);
                    nmu.CommandParameter = lc.Id;
                    addContextMenu.Items.Add(nmu);

                    var actPostMenu = new MenuItem
                    {
                        Header = "实际职位",
                        Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(CustomizationExtend.ToSchemaId("ActualPost"), 16) }
                    };
                    actPostMenu.Command = ReactiveCommand.Create<string>(AddExistData);
                    actPostMenu.CommandParameter = CustomizationExtend.ToSchemaId("ActualPost");
                    addContextMenu.Items.Add(actPostMenu);
                }
            }
        }
        private void AddActualOrganization(DataItem organization)
        {
            var newItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ActualOrganization")).CreateNew(MainData.OwnerId);
            if (newItem != null)
            {
                // The "classifier" property links the new ActualOrganization to the Organization
                // chosen in the menu.
                newItem.TrySetDataPropertyValue("classifier", organization.Id);
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(newItem.Id, "Central");
                EntryData.Add(newItem.Id);
                MainData.TrySetDataPropertyValue("entryData", string.Join(";", EntryData));
                RefreshDataSource();
            }
        }
        private void AddPerson()
        {
            // The ids of rows already directly under the selected row are passed to the dialog as
            // exclusions.
            var exceptRows = GanttPliotControl.TableGrid.GetAllRows().Where(a => a.PID == SelectedId).Select(o => o.ID).ToList();
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(SelectedId, out var sourceItem) && CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("ActualPerson"), out var cusItem))
            {
                CreateNewGanttEleOfForm(sourceItem, exceptRows, cusItem);
            }
        }
        /// <summary>
        /// As an async void method, it returns to AddPerson at the first await, so the caller never
        /// waits for the dialog.
        /// </summary>
        private async void CreateNewGanttEleOfForm(DataItem selectItem, List<string> excepts, CustomizationItem cus)
        {// ActualPerson
            var vm = new CreateNewGanttEleViewModel(CustomizationExtend.ToSchemaId("ActualPerson"), selectItem.OwnerId, excepts, false, cus.Caption);
            var dia = new CreateNewGanttEleView(vm);

            // The dialog is owned by the desktop main window when the app runs with a classic
            // desktop lifetime. Otherwise no owner is passed.
            var re = await dia.ShowDialog<Ursa.Controls.DialogResult>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime ? (Avalonia.Application.Current.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime).MainWindow : null);
            if (re == Ursa.Controls.DialogResult.OK)
            {
                // Picking a person who is already a child of the selected row adds no second
                // relation.
                if (!excepts.Contains(vm.rtnDataItem.Id))
                {
                    // The relation goes from the person, as source, to the selected post, as
                    // target. This is the direction CreatePersonRowsAndBars reads through
                    // TryGetDataItemByTarget.
                    var linkData = DataCreationService.GetService<IRelationalDataCreation>(CustomizationExtend.ToSchemaId("FillsPost")).CreateNew(selectItem.OwnerId, vm.rtnDataItem.Id, SelectedId);
                    // The dates are stored as the dialog values' ToString text, and
                    // CreateAssignmentBar later reads them through the "startDate" and "endDate"
                    // properties.
                    linkData.TrySetDataPropertyValue("startDate", vm.StartDate.ToString());
                    linkData.TrySetDataPropertyValue("endDate", vm.EndDate.ToString());
                    RefreshDataSource();
                }
            }
        }
        private void AddActualPost(DataItem post)
        {
            var newItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ActualPost")).CreateNew(MainData.OwnerId);
            if (newItem != null)
            {
                newItem.TrySetDataPropertyValue("classifier", post.Id);
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(newItem.Id, "Central");
                EntryData.Add(newItem.Id);
                MainData.TrySetDataPropertyValue("entryData", string.Join(";", EntryData));
                RefreshDataSource();
            }
        }
        /// <summary>
        /// Syncs the entries of one schema with a multi-selection dialog. Current entries of that
        /// schema are preselected, and after a non-empty choice EntryData holds exactly the chosen
        /// ones for that schema.
        /// </summary>
        private async void AddExistData(string filterSchemaId)
        {
            List<string> rows = new List<string>();
            foreach (var entryDatum in EntryData)
            {
                DataItem? item;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(entryDatum, out item) && item.SchemaId.IsGeneralizationFrom(filterSchemaId, false, false))
                {
                    rows.Add(entryDatum);
                }
            }
            var selectionView = new ProjectTreeMultiSelectionView(new MultiSelectionViewModel() { FilterSchemaIds = new List<string>() { filterSchemaId }, SelectedDataIds = new List<string>(rows) }) { Title = "选择添加的数据" };
            var selectedIds = await selectionView.ShowDialog<List<string>?>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime ? (Avalonia.Application.Current.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime).MainWindow : null);

            // A null or empty result leaves EntryData unchanged, so this dialog cannot clear every
            // entry of the schema.
            if (selectedIds?.Count > 0)
            {
                var selected = new List<string>(selectedIds);
                foreach (var p in selected)
                {
                    if (!EntryData.Contains(p))
                    {
                        EntryData.Add(p);
                    }
                }
                // Entries of the filtered schema that were not chosen are removed, and entries of
                // other schemas stay. For example, [A(org), B(post)] with filter org and choice
                // [C] becomes [A, B, C], then [B, C].
                var removelist = new List<string>();

                foreach (var entryDatum in EntryData)
                {
                    DataItem? item;
                    if (!selected.Contains(entryDatum) && SingleApp.Instance().CurrentWork.TryGetDataItem(entryDatum, out item) && item.SchemaId.IsGeneralizationFrom(filterSchemaId, false, false))
                    {
                        removelist.Add(entryDatum);
                    }
                }
                // Removal runs on a separate list because EntryData cannot change while the loop
                // above is enumerating it.
                foreach (var remove in removelist)
                {
                    EntryData.Remove(remove);
                }
                MainData.TrySetDataPropertyValue("entryData", string.Join(";", EntryData));
                RefreshDataSource();
            }
        }
    }
}
