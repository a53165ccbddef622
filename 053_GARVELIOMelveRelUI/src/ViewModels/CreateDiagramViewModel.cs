/*
 * Builds the searchable palette of diagram types that can be created under MainData and creates
 * the one chosen. Reading FilterGroups runs the whole pipeline. InitToolBar asks the customization
 * access service for diagram types grouped by category, orders the groups by diagramOrder and
 * turns each type into a ToolBarButton. FilterToolBar then copies those groups into filterGroups,
 * and ApplySearchFilter narrows them by SearchText. Writing SelectItemId with a button's id
 * creates that diagram in a command transaction and pins it in the product tree. MainData must be
 * set before FilterGroups is read, and FilterGroups must be read before SearchText is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Doors.Base;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.UI.Views;
using Avalonia.Media.Imaging;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 构建新图界面的ViewModel
    /// </summary>
    public class CreateDiagramViewModel : ViewModelBase
    {
        private string searchText;
        protected Dictionary<string, Bitmap> imageList = DataService.ImageProvider.Instance().TreeImageList;
        private List<Group> categorys = new List<Group>();
        /// <summary>
        /// Ranking for group names: a group sorts at its index here, and names not listed sort
        /// after all listed ones.
        /// </summary>
        public readonly string[] diagramOrder = { "UAF AV图", "UAF CV图", "UAF OV图", "UAF SV图", "UAF SvcV图", "UAF DIV图", "UAF PV图", "UAF StdV图", "UAF战略图", "UAF运行图", "UAF服务图", "UAF人员图", "UAF资源图", "UAF安防图", "UAF项目图", "UAF标准图", "UAF实际资源图", "UAF字典图", "UAF概要和概览图", "UAF架构管理图", "UAF信息图", "UAF参数图", "UAF分析图", "UAF其他图", "SysML图","UML图","分析图","其他图","概念建模图", "SysML关系图", "需求图" };
        private ObservableCollection<ToolBarGroup> toolBarGroups;
        private ObservableCollection<ToolBarGroup> filterGroups;

        public DataItem MainData { get; set; }

        /// <summary>
        /// Filters the groups built by the last FilterGroups read, so that getter must run first or
        /// both collections are still null. The returned Task is dropped, but the filter has no
        /// awaits and finishes before the setter returns.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                ApplySearchFilter();
            }
        }

        /// <summary>
        /// Write-only; the value is a diagram type id. An id with no matching custom diagram does
        /// nothing. Otherwise the creation is wrapped in a transaction named after the diagram's
        /// caption and the diagram is created under MainData. A non-null result is then pinned in
        /// the central product tree view.
        /// </summary>
        public string SelectItemId
        {
            set
            {

                //找到元类型
                if (global::MelveRel.AppFrame.Core.Extends.MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, value, out MetaDiagram metaDiagram))
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("创建"+metaDiagram.Caption);
                    DataItem dataItem = DataCreationService.GetService<IDiagramingDataCreation>(metaDiagram.Id)
                        .CreateNew(MainData.Id, "");
                    WholeCommandService.Instance().EndTransactionCommandSet("");

                    if (dataItem != null)
                    {
                        ProductTreeServiceProxyer.Instance().FixPositionTreeNode(dataItem.Id, ProductTreeViewLocation.Central.ToString());
                    }
                    
                }
            }
        }   

        /// <summary>
        /// Each read rebuilds the groups from the service and returns a new collection with the
        /// current SearchText applied. FilterToolBar is async void, but ApplySearchFilter never
        /// awaits, so filterGroups is filled before it is returned.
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

        public CreateDiagramViewModel()
        {
        }

        private void InitToolBar()
        {
            List<ToolBarGroup> allGroup = new List<ToolBarGroup>();
            // With no MainData or no customization access service, allGroup stays empty and the
            // palette is empty.
            if (MainData!=null && DataAccessService.GetProxy().GetService(out ICustomizationAccess ontologyAccess))
            {
                Dictionary<string, List<MetaDiagram>> customizationItemDic = new Dictionary<string, List<MetaDiagram>>();

                //迭代的数据id，有可能是Customization
                string dataId = MainData.SchemaId;

                //判断是不是用例，如果是用例对其特殊处理，用用户需求清单的类型获取对应的图。
                if (global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.IsGeneralizationFrom(dataId, global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.ToSchemaId("TestCase"), false, false))
                {
                    if (global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork, MainData.Id, out string metaClassId2, out string stereotypeId2, out string meta))
                    {
                        if (global::MelveRel.AppFrame.Core.Extends.CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, stereotypeId2, out CustomizationItem customizationItem))
                        {
                            dataId = customizationItem.Id;
                        }
                       
                    }
                }

                customizationItemDic = ontologyAccess.GetAllCreateDiagramings( dataId);

                // Example: keys "需求图", "Foo" and "SysML图" rank 30, Int32.MaxValue and 24, giving
                // the order SysML图, 需求图, Foo. OrderBy is stable, so unlisted keys keep the
                // dictionary's order.
                var sortedKeys = customizationItemDic.Keys.OrderBy(o =>
                {
                    int value = 0;

                    value = Array.IndexOf(diagramOrder, o);

                    if (value != -1)
                    {
                        return value;
                    }
                    else
                    {
                        return Int32.MaxValue;
                    }
                });

                int index = 0;
                if (customizationItemDic.Count > 0)
                {
                    foreach (var key in sortedKeys)
                    {
                        ToolBarGroup group = new ToolBarGroup()
                        {
                            Name = key.ToLanguageString()
                        };
                        // Only the first three groups added (index 0, 1 and 2) start expanded.
                        if (index <= 2)
                        {
                            group.IsExpanded = true;
                        }

                        if (customizationItemDic.TryGetValue(key, out List<MetaDiagram> customizationItems))
                        {

                            // Sort reorders the list taken from the dictionary in place before
                            // buttons are built, so buttons follow MetaDiagramCompare.
                            customizationItems.Sort(new DataService.MetaDiagramCompare());


                            List<ToolBarButton> toolBarButtons = new List<ToolBarButton>();
                            foreach (MetaDiagram customizationItem in customizationItems)
                            {
                                ToolBarButton toolBarButton = new ToolBarButton();
                                toolBarButton.Name = customizationItem.Caption;
                                toolBarButton.Id = customizationItem.Id;
                                toolBarButton.Icon = customizationItem.SVGIcon;
                                toolBarButtons.Add(toolBarButton);
                            }

                            if (toolBarButtons.Count > 0)
                            {
                                List<ToolBarButton> toolBarButtons1 = group.ToolBarButtons==null? new List<ToolBarButton>() : group.ToolBarButtons.ToList();
                                toolBarButtons1.AddRange(toolBarButtons.ToArray());
                                group.ToolBarButtons = toolBarButtons1;
                            }
                            allGroup.Add(group);
                            index++;
                        }
                    }
                }
            }

            if (allGroup != null)
            {
                toolBarGroups = new ObservableCollection<ToolBarGroup>(allGroup);
            }
        }




        private async void FilterToolBar()
        {

            filterGroups = new ObservableCollection<ToolBarGroup>(toolBarGroups.ToList());
            await ApplySearchFilter();
        }

        /// <summary>
        /// With SearchText set, each group is copied and expanded, keeping only buttons whose Name
        /// contains the text, ignoring case. With SearchText empty, temp becomes the unfiltered
        /// groups. Either way, groups left with no buttons are dropped; searching "需求" keeps only
        /// groups with a button whose name contains it.
        /// </summary>
        private async Task ApplySearchFilter()
        {
            List<ToolBarGroup> temp = new List<ToolBarGroup>();
            foreach (ToolBarGroup item in toolBarGroups)
            {
                if (!string.IsNullOrEmpty(searchText))
                {
                    ToolBarGroup group = new ToolBarGroup();
                    group.Name = item.Name;
                    group.Icon = item.Icon;
                    group.Id = item.Id;
                    group.IsExpanded = true;
                    group.ToolBarButtons=new List<ToolBarButton>();
                    foreach (ToolBarButton treeItem in item.ToolBarButtons)
                    {
                        if (treeItem.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        {
                            group.ToolBarButtons.Add(treeItem);
                        }
                    }

                    temp.Add(group);
                }
                else
                {
                    temp = new List<ToolBarGroup>(toolBarGroups);
                }
            }
            filterGroups.Clear();
            filterGroups.AddRange(temp.Where(a => a.ToolBarButtons.Count > 0));

        }
    }
}
