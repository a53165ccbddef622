/*
 * Backs the first page of the milestone wizard. It holds a name and a kind as bindable strings
 * that raise change notifications. A selected combo-box item is copied into Kind as text. The date
 * is read live from an embedded date-picker view model. Date has no storage or change notification
 * of its own, so readers must query it at the moment they need the value.
 */
using System;
using Avalonia.Controls;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels
{
    /// <summary>
    /// 里程碑向导第一步：名称、种类、日期
    /// </summary>
    public class UcMilestoneNameViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as an empty string rather than null, and the same holds for Kind.
        /// </summary>
        private string _chartName = string.Empty;
        /// <summary>
        /// 里程碑名称
        /// </summary>
        public string ChartName
        {
            get => _chartName;
            set => this.RaiseAndSetIfChanged(ref _chartName, value);
        }

        private string _kind = string.Empty;
        /// <summary>
        /// 里程碑种类
        /// </summary>
        public string Kind
        {
            get => _kind;
            set => this.RaiseAndSetIfChanged(ref _kind, value);
        }

        private object? _selectMilestoneTypeItem;
        /// <summary>
        /// 种类下拉框所选项，选中后写入 Kind
        /// </summary>
        public object? SelectMilestoneTypeItem
        {
            get => _selectMilestoneTypeItem;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectMilestoneTypeItem, value);
                // Only a ComboBoxItem with non-null content updates Kind. Any other value,
                // including null, leaves the previous Kind in place, so Kind can differ from the
                // current selection.
                if (value is ComboBoxItem item && item.Content != null)
                {
                    Kind = item.Content.ToString() ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// 日期选择
        /// </summary>
        public SelectDateTimeViewModel SelectDateViewModel { get; } = new SelectDateTimeViewModel();

        /// <summary>
        /// 里程碑日期
        /// </summary>
        public DateTime Date => SelectDateViewModel.CalendarSelectDate;
    }
}
