/*
 * Builds and edits a services roadmap Gantt chart. AddRow turns each id in EntryData into a chart
 * row and a bar. Each bar's span comes from the item's "type" target: its release milestone gives
 * the start and its withdrawal milestone gives the end. AddNew fills a context menu with creatable
 * types and a "服务" (Service) entry. Those commands lead to AddNewDataItem, which appends to
 * EntryData, or to the service dialog flow, which links the selected item to a type and writes or
 * creates its milestones. Both paths finish with RefreshDataSource so the chart is rebuilt from
 * the stored data.
 */
using System;
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.GanttChart.Common;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using MelveRel.Controls;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using static MelveRel.AppFrame.Core.Extends.CustomizationExtend;
using Image = Avalonia.Controls.Image;
using ReactiveUI;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels
{
    /// <summary>
    /// Gantt view model that draws one bar per entry item. A bar's span is read through the item's
    /// type and that type's release and withdrawal milestone items, each of which points to a date
    /// value item.
    /// </summary>
    public class ServicesRoadmapViewModel : BaseGanttChartViewModel
    {
        public ServicesRoadmapViewModel()
        {
        }

        #region 实现甘特图界面接口请求方法实现

        /// <summary>
        /// 添加行
        /// </summary>
        public override void AddRow()
        {
            // Rows and bars are gathered first and pushed to the chart together after the loop. If
            // an exception is thrown midway, none of them reach the chart.
            List<GanttRow> rows = new List<GanttRow>();
            List<GanttBar> bars = new List<GanttBar>();
            // The chart range starts as the current moment and only grows outward as bar dates are
            // found. With no dated bars, the visible range is now ± 3 days.
            DateTime startPolit = DateTime.Now;
            DateTime stopPolit = DateTime.Now;
            try
            {
                ///遍历出所有的能力与角色的数据区
                foreach (string id in EntryData)    //  CapabilityRole
                {
                    // Ids that do not resolve in the current work are skipped silently, producing
                    // neither a row nor a bar.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem dataItem))
                    {
                        string des = dataItem.Value;
                        IImage image = ProductImageService.Instance().GetImageBySchemaId(dataItem.SchemaId, 16);
                        // The row's display values hold the item's Value text, and its icon is the
                        // 16-pixel image for the item's schema.
                        GanttRow ganttRow = GanttPliotControl.CreateRow(id, null, image);
                        List<object> objects = new List<object>();
                        objects.Add(des);
                        ganttRow.AddValue(objects.ToArray());
                        rows.Add(ganttRow);
                        // The bar is keyed by the item's Id, so it pairs with the row created
                        // above for the same id.
                        GanttBar gbar = new GanttBar(dataItem.Id, dataItem.Id, null, des);

                        // A bar is only added when the item has a "type" property. If the type id
                        // does not resolve, the bar is still added but has no items.
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty typeData))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeData.Value!, out DataItem typeDataItem))
                            {
                                // Both ends default to the current time. If no usable milestone is
                                // found, start and end fall on the same day, and the day check
                                // below then adds no bar item.
                                DateTime startTime = DateTime.Now;//属性里面的里程碑时间
                                DateTime endTime = DateTime.Now;//属性里面的里程碑时间

                                if (ExtendMethodService.TryGetDataProperty(typeDataItem, "versionReleasedAtMilestone", out DataProperty versionReleasedAtMilestone))
                                {
                                    // The property holds semicolon-separated milestone ids. Only
                                    // the first resolvable one whose kind is "InService" and whose
                                    // startDate chain resolves is used.
                                    string[] versionReleasedAtMilestonel = versionReleasedAtMilestone.Value.Split(';');
                                    foreach (string s in versionReleasedAtMilestonel)
                                    {
                                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, s, out DataItem roadmapLinePlan)
                                            && ExtendMethodService.TryGetDataProperty(roadmapLinePlan, "kind", out DataProperty kind)
                                            && kind.Value == "InService")//ReleaseEvent
                                        {
                                            // startDate stores the id of another item. The actual
                                            // date text is that item's "value" property, so three
                                            // lookups must succeed before parsing. If any lookup
                                            // fails, the loop moves on to the next id.
                                            if (ExtendMethodService.TryGetDataProperty(roadmapLinePlan, "startDate", out DataProperty startDate)
                                                   && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, startDate.Value, out DataItem generalValue1)
                                                   && ExtendMethodService.TryGetDataProperty(generalValue1, "value", out DataProperty generalValueDataProperty1))
                                            {
                                                // Once a matching milestone is reached, the search
                                                // ends either way. An unparsable date leaves
                                                // startTime at its default instead of trying later
                                                // ids.
                                                if (!DateTime.TryParse(generalValueDataProperty1?.Value, out DateTime dataTime))
                                                    break;
                                                startTime = dataTime;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Mirrors the release search, but looks for an "OutOfService"
                                // milestone to set the bar's end.
                                if (ExtendMethodService.TryGetDataProperty(typeDataItem, "versionWithdrawnAtMilestone", out DataProperty versionWithdrawnAtMilestone))
                                {
                                    string[] versionReleasedAtMilestonel = versionWithdrawnAtMilestone.Value.Split(';');
                                    foreach (string s in versionReleasedAtMilestonel)
                                    {
                                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, s, out DataItem roadmapLinePlan)
                                           && ExtendMethodService.TryGetDataProperty(roadmapLinePlan, "kind", out DataProperty kind)
                                           && kind.Value == "OutOfService")
                                        {
                                            if (ExtendMethodService.TryGetDataProperty(roadmapLinePlan, "startDate", out DataProperty startDate)
                                                   && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, startDate.Value, out DataItem generalValue2)
                                                   && ExtendMethodService.TryGetDataProperty(generalValue2, "value", out DataProperty generalValueDataProperty2))
                                            {
                                                if (!DateTime.TryParse(generalValueDataProperty2?.Value, out DateTime dataTime))
                                                    break;
                                                endTime = dataTime;
                                                break;
                                            }
                                        }
                                    }
                                }
                                IImage image2 = ProductImageService.Instance().GetImageBySchemaId(typeDataItem.SchemaId, 16);

                                // A parsed DateTime.MinValue is treated as no date and replaced
                                // with the current time.
                                if (DateTime.MinValue.Equals(startTime)) startTime = DateTime.Now;
                                if (DateTime.MinValue.Equals(endTime)) endTime = DateTime.Now;

                                // Dates are compared by calendar day, not exact time. A span that
                                // starts and ends on the same day gets no bar item, even if the
                                // hours differ.
                                if (startTime.ToString("yyyy-MM-dd") != endTime.ToString("yyyy-MM-dd"))
                                {
                                    // The bar item's caption is the type item's Value, and its
                                    // icon is the type's schema image. DateTime.MinValue is passed
                                    // as the third date argument.
                                    GanttBarItem baritemChid = new GanttBarItem(gbar.ID, gbar.ID, typeDataItem.Value, startTime, endTime, DateTime.MinValue, image2);
                                    gbar.Items!.Add(baritemChid);
                                }
                                // The chart range widens to cover every resolved start and end.
                                // For example, a service released 10 days ago and withdrawn 20
                                // days ahead makes the range run from 13 days ago to 23 days ahead
                                // after padding.
                                if (startTime < startPolit) startPolit = startTime;
                                if (endTime > stopPolit) stopPolit = endTime;
                            }
                            bars.Add(gbar);
                        }
                    }
                }
                GanttPliotControl.AddRow(rows.ToArray());
                GanttPliotControl.AddBars(bars.ToArray());

                // Three days of padding on each side keep the outermost bar edges away from the
                // chart borders.
                GanttPliotControl.SetStartStopTime(startPolit.AddDays(-3), stopPolit.AddDays(3));
            }
            catch (Exception ex)
            {
                // Errors are only written to the console. The chart keeps whatever it held before
                // this call.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// 添加新元素
        /// </summary>
        /// <param name="newContextMenu"></param>
        public override void AddNew(ContextMenu newContextMenu)
        {
            //获取用户可创建的实体类型
            if (DataAccessService.GetProxy().GetService(out ICustomizationAccess? customAccess))
            {
                //添加用户可创建的实体类入口
                foreach (CustomizationItem allowCus in customAccess.GetAllowCreateTypeBy(EntryElementType))
                {
                    //Data代表数据实体需要直接创建并添加到Main数据区。
                    MenuItem cusItem = new MenuItem();
                    // Each allowed customization becomes a menu entry. Its schema Id is both the
                    // icon source and the command parameter passed to AddNewDataItem.
                    cusItem.Header = allowCus.Caption;
                    cusItem.Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(allowCus.Id, 16) };
                    cusItem.Command = ReactiveCommand.Create<string>(AddNewDataItem);
                    cusItem.CommandParameter = allowCus.Id;
                    newContextMenu.Items.Add(cusItem);

                }
                // The Service entry is always added when the access service is available, but it
                // works on the selected row rather than creating an entry item.
                MenuItem serviceItem = new MenuItem();
                serviceItem.Header = "服务";
                serviceItem.Icon = new Image { Source = ProductImageService.Instance().GetImageBySchemaId(CustomizationExtend.ToSchemaId("Service", SchemaOrigin.Artifact), 16) };
                serviceItem.Command = ReactiveCommand.Create(AddService);
                newContextMenu.Items.Add(serviceItem);
                // Without a selection, AddService would find no item to attach a type to, so the
                // entry is shown disabled.
                if (string.IsNullOrEmpty(SelectedId))
                    serviceItem.IsEnabled = false;
            }
        }
        /// <summary>
        /// Creates an item of the chosen schema under MainData's owner and registers it as a new
        /// chart entry.
        /// </summary>
        protected override void AddNewDataItem(string schemaId)
        {
            // If creation returns null, nothing is recorded and the chart is not refreshed.
            DataItem? dataItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData!.OwnerId, "", LogicalMark.NonidentificationOr);

            if (dataItem != null)
            {
                // Positions the new item's tree node in the "Central" area.
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(dataItem.Id, "Central");
                EntryData.Add(dataItem.Id);

                // EntryData is persisted on MainData as one semicolon-joined string. This must
                // happen before RefreshDataSource so the rebuilt chart includes the new id.
                ExtendMethodService.TrySetDataPropertyValue(MainData, "entryData", string.Join(";", EntryData));
                RefreshDataSource();
            }
        }

        private void AddService()
        {
            // Proceeds only when the selected id resolves and the Artifact "Service" customization
            // exists; otherwise the call does nothing.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, this.SelectedId, out DataItem selectItem)
                && CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork,
                    CustomizationExtend.ToSchemaId("Service", SchemaOrigin.Artifact), out CustomizationItem cus))
            {
                CreateNewGanttEleOfForm(selectItem, cus);
            }
        }
        /// <summary>
        /// async void, so the caller returns as soon as the dialog opens. The data changes happen
        /// after the user confirms.
        /// </summary>
        private async void CreateNewGanttEleOfForm(DataItem selectItem, CustomizationItem cus)
        {
            CreateNewGanttEleViewModel viewModel = new CreateNewGanttEleViewModel(CustomizationExtend.ToSchemaId("Service", SchemaOrigin.Artifact), caption: cus.Caption);
            CreateNewGanttEleView dialog = new CreateNewGanttEleView(viewModel);
            // The dialog is owned by the desktop main window when one exists. Any result other
            // than OK leaves the data unchanged.
            if (await dialog.ShowDialog<Ursa.Controls.DialogResult>((Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow) == Ursa.Controls.DialogResult.OK)
            {
                // Pointing the selected item's "type" at the dialog's result item is what lets
                // AddRow later reach this item's milestones.
                ExtendMethodService.TrySetDataPropertyValue(selectItem, "type", viewModel.rtnDataItem.Id);
                bool isKindType = false;
                // An empty or missing release list skips the search and goes straight to creating
                // a milestone.
                if (ExtendMethodService.TryGetDataProperty(viewModel.rtnDataItem, "versionReleasedAtMilestone", out DataProperty versionReleasedAtMilestone) && !string.IsNullOrEmpty(versionReleasedAtMilestone.Value))
                {
                    string[] versionReleasedAtMilestonel = versionReleasedAtMilestone.Value?.Split(';')!;
                    foreach (string s in versionReleasedAtMilestonel)
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, s, out DataItem roadmapLinePlan)
                            && ExtendMethodService.TryGetDataProperty(roadmapLinePlan, "kind", out DataProperty kind)
                            && kind.Value == "InService")//ReleaseEvent ：里程碑类型：发布
                        {
                            // Reuses the first referenced "InService" milestone by overwriting its
                            // startDate. It does not create a second one.
                            ExtendMethodService.TrySetDataPropertyValue(roadmapLinePlan, "startDate", viewModel.StartDate.ToString());
                            isKindType = true;
                            break;
                        }
                    }
                }
                if (!isKindType)
                {
                    // When no InService milestone was found, a new one is created and its id is
                    // written as the whole versionReleasedAtMilestone value. If creation failed,
                    // null is written.
                    DataItem? projDataItem = CreateActualProjectMilestone(MainData!.OwnerId, "InService", viewModel.StartDate.ToString());
                    ExtendMethodService.TrySetDataPropertyValue(viewModel.rtnDataItem, "versionReleasedAtMilestone", projDataItem?.Id);
                }

                // The flag is reset so the withdrawal search is decided on its own result.
                isKindType = false;
                if (ExtendMethodService.TryGetDataProperty(viewModel.rtnDataItem, "versionWithdrawnAtMilestone", out DataProperty versionWithdrawnAtMilestone) && !string.IsNullOrEmpty(versionWithdrawnAtMilestone.Value))
                {
                    string[] versionReleasedAtMilestonel = versionWithdrawnAtMilestone.Value?.Split(';')!;
                    foreach (string s in versionReleasedAtMilestonel)
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, s, out DataItem roadmapLinePlan)
                            && ExtendMethodService.TryGetDataProperty(roadmapLinePlan, "kind", out DataProperty kind)
                            && kind.Value == "OutOfService")
                        {
                            // The withdrawal milestone's date is also stored in "startDate",
                            // because AddRow reads the bar end from that property.
                            ExtendMethodService.TrySetDataPropertyValue(roadmapLinePlan, "startDate", viewModel.EndDate.ToString());
                            isKindType = true;
                            break;
                        }
                    }
                }
                if (!isKindType)
                {
                    DataItem? projDataItem = CreateActualProjectMilestone(MainData!.OwnerId, "OutOfService", viewModel.EndDate.ToString());
                    ExtendMethodService.TrySetDataPropertyValue(viewModel.rtnDataItem, "versionWithdrawnAtMilestone", projDataItem?.Id);
                }
                // Rebuilds the chart so the new type link and milestone dates appear as a bar.
                RefreshDataSource();
            }
        }
        /// <summary>
        /// Creates an ActualProjectMilestone under the given parent with its kind and date (the id
        /// of the dialog's date value item); returns null when creation fails and sets no
        /// properties in that case.
        /// </summary>
        private DataItem? CreateActualProjectMilestone(string pid, string kind, string date)
        {
            // Milestones use the "ActualProjectMilestone" schema id built without an explicit
            // origin. This differs from the Artifact origin used for "Service".
            DataItem? dataItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ActualProjectMilestone"))
               .CreateNew(pid, "", LogicalMark.NonidentificationOr);

            if (dataItem != null)
            {
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "kind", kind);
                // The dialog's StartDate and EndDate are ids of date value items, which is what
                // AddRow reads startDate as.
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "startDate", date);
            }
            // Callers use ?.Id on this result, so a failed creation stores null in the referencing
            // property.
            return dataItem;
        }

        #endregion


    }
}
