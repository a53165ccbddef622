/*
 * Provides a searchable list of schema entries that have Meta origin and are not specialized,
 * sorted by name and placed under a single expanded group. Reading FilterGroups rebuilds that
 * group from the current work's schema data, then removes buttons whose names do not contain
 * SearchText, using a case-sensitive match. Setting SearchText instead filters the stored groups
 * case-insensitively into new group copies. It replaces the contents of the existing filterGroups
 * collection and drops any group left without buttons. FilterGroups must be read before SearchText
 * is set, because the setter's filter relies on toolBarGroups and filterGroups, which are built
 * there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using ReactiveUI;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;


namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class SelectMetaClassViewModel : ViewModelBase
    {
        private string title= "选中元类";

        public string SearchText
        {
            get { return searchText; }
            // Filtering runs synchronously on each set; the returned task is not awaited.
            set
            {
                searchText = value;
                ApplySearchFilter();
            }
        }



        public string Title
        {
            get => title;
            set => this.RaiseAndSetIfChanged(ref title, value);
        }


        /// <summary>
        /// Every read rebuilds the groups from schema data, so the results of an earlier SearchText
        /// filter are replaced.
        /// </summary>
        public ObservableCollection<ToolBarGroup> FilterGroups
        {
            get
            {
                InitToolBar();
                FilterToolBar();
                return filterGroups;
            }
        }




        public string SelectItemId { get; set; }

        private string searchText;


        private ObservableCollection<ToolBarGroup> toolBarGroups; // 存储所有工具栏组
        private ObservableCollection<ToolBarGroup> filterGroups; // 存储过滤后的工具栏组


        /// <summary>
        /// 初始化原来工具栏
        /// </summary>
        private void InitToolBar()
        {
            List<ToolBarGroup> metaFrameList = new List<ToolBarGroup>();
            ToolBarGroup metaFrameItem = new ToolBarGroup() { Name = "一般" };
            metaFrameItem.IsExpanded = true;
            var schemaDataItems = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas;
            // Sorts the work's own schema list in place by Name.
            schemaDataItems.Sort((a, b) => a.Name.CompareTo(b.Name));
            List<ToolBarButton> toolBarButtons = new List<ToolBarButton>();
            foreach (var schemaDataItem in schemaDataItems)
            {
                if(schemaDataItem !=null)
                {
                    var m = schemaDataItem;
                    if ((SchemaOrigin)m.Origin == SchemaOrigin.Meta && m.IsSpecialized == false)
                    {
                        // The image lookup result is discarded; every button gets the Meta schema
                        // id of "Class" as its icon.
                        _ = ImageProvider.Instance().GetImageBy(m.Id);
                        ToolBarButton toolBarButton = new ToolBarButton() { Name = m.Name, Id = m.Id };
                        toolBarButton.Icon = CustomizationExtend.ToSchemaId("Class", SchemaOrigin.Meta);
                        toolBarButtons.Add(toolBarButton);
                    }
                }
            }

            // With no matching entries, the group is still added, and its ToolBarButtons are left
            // as they were at construction.
            if (toolBarButtons.Count > 0)
            {
                var buttonList = metaFrameItem.ToolBarButtons == null
                    ? new List<ToolBarButton>()
                    : new List<ToolBarButton>(metaFrameItem.ToolBarButtons);
                buttonList.AddRange(toolBarButtons.ToArray());
                metaFrameItem.ToolBarButtons = buttonList;
            }
            metaFrameList.Add(metaFrameItem);

            if (metaFrameList != null)
            {
                toolBarGroups = new ObservableCollection<ToolBarGroup>(metaFrameList);
            }
        }

        private void FilterToolBar()
        {
            filterGroups = new ObservableCollection<ToolBarGroup>(new List<ToolBarGroup>(toolBarGroups));

            if (!string.IsNullOrEmpty(SearchText))
            {
                foreach (ToolBarGroup toolBarGroup in filterGroups)
                {
                    // This is an ordinal, case-sensitive Contains, whereas ApplySearchFilter
                    // ignores case, so the same text can match differently on the two paths.
                    toolBarGroup.ToolBarButtons.RemoveAll(a => !a.Name.Contains(SearchText));
                }
            }
        }



        /// <summary>
        /// 过滤菜单
        /// </summary>
        /// <returns></returns>
        private async Task ApplySearchFilter()
        {
            // Example: with search text "ab", a group with buttons "Abc" and "Xyz" yields a copy
            // holding only "Abc". A group with no matches is copied here but removed by the final
            // Where.
            var filteredElements = new List<ToolBarGroup>();
            foreach (var subElement in toolBarGroups)
            {
                if (!string.IsNullOrEmpty(searchText))
                {
                    ToolBarGroup node = new ToolBarGroup()
                    {
                        Name = subElement.Name,
                        Icon = subElement.Icon,
                        Id = subElement.Id,
                        IsExpanded = subElement.IsExpanded,
                        ToolBarButtons = new List<ToolBarButton>()
                    };
                    foreach (var subSubElement in subElement.ToolBarButtons)
                    {
                        if (subSubElement.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        {
                            node.ToolBarButtons.Add(subSubElement);
                        }
                    }

                    filteredElements.Add(node);
                }
                else
                {
                    // Empty text resets the result to all stored groups. It is assigned per group,
                    // so the outcome is the same regardless of the group count.
                    filteredElements = new List<ToolBarGroup>(toolBarGroups);
                }
            }

            // Clearing and refilling keeps the same collection instance that FilterGroups
            // returned.
            filterGroups.Clear();
            filterGroups.AddRange(filteredElements.Where(a => a.ToolBarButtons.Count > 0));
        }



    }
}
