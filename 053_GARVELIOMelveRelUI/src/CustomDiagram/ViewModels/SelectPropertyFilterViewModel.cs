/*
 * Shows the schema properties of the given stereotypes as checkable rows with a text search, and
 * reports the checked ids as one ';'-joined string. InitData splits the stereotype ids, collects
 * each stereotype's properties from the current work while skipping names already seen, and
 * pre-checks rows whose Id appears in the selected list. SearchText narrows the visible rows by
 * name. SelectedPropertyItem rebuilds the id string from the full list on every read, so checked
 * rows hidden by the filter still count.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 选择关系附件过滤器属性
    /// </summary>
    public class SelectPropertyFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Full unfiltered row list; the grid is bound to a filtered copy holding the same objects.
        /// </summary>
        private List<MTreeNodeEntity> SourceListData;
        /// <summary>
        /// Checked ids; replaced in InitData and rebuilt on every read of SelectedPropertyItem.
        /// </summary>
        private List<string> SelectListdata;
        #region 属性
        /// <summary>
        /// 标题
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();

        private ObservableCollection<MTreeNodeEntity> _DataGridPropertyDataSource;
        private MTreeNodeEntity _SelectedPropertyDataEntity;
        private string _SearchText;

        /// <summary>
        /// Computed on each get instead of being stored.
        /// </summary>
        public string SelectedPropertyItem => GetSelectPropertyDataIds();
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }
        public ObservableCollection<MTreeNodeEntity> DataGridPropertyDataSource
        {
            get { return _DataGridPropertyDataSource; }
            set { this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value); }
        }
        public MTreeNodeEntity SelectedPropertyDataEntity
        {
            get { return _SelectedPropertyDataEntity; }
            set { this.RaiseAndSetIfChanged(ref _SelectedPropertyDataEntity, value); }
        }
        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SearchText, value);
                // Filtering runs after the change notice, so each edit rebuilds the grid source.
                FilterTextChanged();
            }
        }
        #endregion
        public SelectPropertyFilterViewModel()
        {
            InitTitle();
        }
        private void InitTitle()
        {
            try
            {
                TitleViewModel.Title = "选择应用属性";
                TitleViewModel.Description = "选择属性，这些属性应用于关系的附件过滤器，定义选定属性值。";
                TitleViewModel.Image = new Bitmap("Images/Assets/L_选择元素类型.png");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("InitTitle()异常:" + ex.Message);
            }
        }
        /// <summary>
        /// Example: Ids "S1;S2" with selectedItem "P1" lists S1's properties and then S2's, with
        /// the P1 row checked.
        /// </summary>
        public void InitData(string Ids, string selectedItem)
        {
            try
            {
                SourceListData = new List<MTreeNodeEntity>();
                SelectListdata = new List<string>();
                // Empty Ids leaves both lists empty and does not reassign the grid source, so it
                // keeps its previous contents.
                if (string.IsNullOrEmpty(Ids))
                {
                    return;
                }
                List<string> idList = Ids?.Split(';')?.ToList();
                SelectListdata = selectedItem?.Split(";")?.ToList() ?? new List<string>();
                foreach (var item in idList)
                {
                    List<SchemaPropertyItem> propertyItems;
                    if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyByStereotype(item, out propertyItems))
                    {
                        if (propertyItems?.Count > 0)
                        {
                            foreach (var propertyItem in propertyItems)
                            {
                                // Rows are deduplicated by display name, so a property from a
                                // later stereotype is dropped when its NameAs is already listed,
                                // even if its Id differs.
                                if (SourceListData.Find(o => o.Name == propertyItem.NameAs) == null)
                                {
                                    MTreeNodeEntity entity = CreateEntityNodeBySelectedIds(propertyItem, SelectListdata);
                                    SourceListData.Add(entity);
                                }
                            }
                        }
                    }
                }
                DataGridPropertyDataSource = new ObservableCollection<MTreeNodeEntity>(SourceListData);
            }
            catch (Exception ex)
            {
                // After an error the grid source is not refreshed, while SourceListData may be
                // partly filled.
                Console.WriteLine(ex.Message);
            }
        }
        private MTreeNodeEntity CreateEntityNodeBySelectedIds(SchemaPropertyItem propertyItem, List<string> selectedIds)
        {
            MTreeNodeEntity entity = new MTreeNodeEntity()
            {
                Id = propertyItem.Id,
                Name = propertyItem.NameAs,
                IsChecked = selectedIds.Contains(propertyItem.Id)
            };
            return entity;
        }
        private void FilterTextChanged()
        {
            // An empty search restores all rows. Otherwise the match is a case-sensitive
            // substring, e.g. "Na" matches "Name" but not "name".
            if (string.IsNullOrEmpty(_SearchText))
            {
                DataGridPropertyDataSource = new ObservableCollection<MTreeNodeEntity>(SourceListData);
            }
            else
            {
                // The filtered rows are the same objects, so checking a row in the filtered view
                // also updates SourceListData.
                List<MTreeNodeEntity> entities = SourceListData.FindAll(o => o.Name.Contains(_SearchText));
                DataGridPropertyDataSource = new ObservableCollection<MTreeNodeEntity>(entities);
            }
        }
        /// <summary>
        /// Example: checked rows P1 and P3 give "P1;P3"; with none checked the result is an empty
        /// string.
        /// </summary>
        private string GetSelectPropertyDataIds()
        {
            SelectListdata = new List<string>();
            if (SourceListData?.Count > 0)
            {
                foreach (var item in SourceListData)
                {
                    if (item.IsChecked && !SelectListdata.Contains(item.Id))
                    {
                        SelectListdata.Add(item.Id);
                    }
                }
            }
            return string.Join(";", SelectListdata);
        }
    }
}
