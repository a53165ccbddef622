/*
 * Drives a dialog that maps the ports of a property's old type onto the ports of its new type.
 * InitData clears the TreeMapViewModel, fills the title and explanation, and builds a source tree
 * from the old DataItem and a target tree from the new one. Each tree is a root with its port
 * children, loaded through the data-access service. The user draws connections in the map control,
 * and MappingResult reads them back as a dictionary from old port id to new port id. TreeMap is
 * optional and receives column captions only when it is assigned before InitData.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.TreeMap.ViewModels;
using ReactiveUI;
using System.ComponentModel;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.Controls.TreeMap.Controls;
using MelveRel.Controls.TreeMap.Models;
using System.Collections.ObjectModel;
using GARVELIO.MelveRel.Interface;
using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class PortMappingViewModel : ViewModelBase
    {

        #region Fields
        private DataItem oldType;
        private DataItem newType;
        /// <summary>
        /// Assigned from outside; InitData skips setting the captions while it is null.
        /// </summary>
        public TreeMapControl TreeMap;

        #endregion

        #region Props
        // 一对一映射数据结果
        public Dictionary<string, string> MappingResult { get => GetMappingData(); }

        /// <summary>
        /// TitleViewModel
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();
        /// <summary>
        /// TitleViewModel
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        /// <summary>
        /// 映射视图模型
        /// </summary>
        private TreeMapViewModel treeMapViewModel = new TreeMapViewModel();
        /// <summary>
        /// 映射视图模型
        /// </summary>
        public TreeMapViewModel MapViewModel
        {
            get => treeMapViewModel;
            set => this.RaiseAndSetIfChanged(ref treeMapViewModel, value);
        }
        #endregion

        #region Methods
        public PortMappingViewModel()
        {
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitUIControl()
        {
            // Clears existing nodes and connections so that mappings from an earlier InitData call
            // cannot carry over. InitData then replaces the node collections, but Mappings stays
            // as this cleared instance.
            MapViewModel.SourceNodes.Clear();
            MapViewModel.TargetNodes.Clear();
            MapViewModel.Mappings.Clear();
        }

        /// <summary>
        /// oType and nType must be non-null, because the description reads their Value before
        /// GenerateTreeNode's null check is reached.
        /// </summary>
        public void InitData(string currentProperty, DataItem oType, DataItem nType)
        {
            InitUIControl();
            oldType = oType;
            newType = nType;
            TitleViewModel.Title = "端口映射";
            TitleViewModel.Description = $"“{currentProperty}”的属性类型从“{oldType.Value}”改为“{newType.Value}”。因为新类型与之前的类型不兼容，你应该手动将“{oldType.Value}”的端口映射到“{newType.Value}”的" +
                $"端口，端口映射指定了如何重连连接器和替换端口。即使单击“取消”跳过端口映射，属性类型也会更改。";
            // 载入数据
            MapViewModel.SourceNodes = GenerateTreeNode(oldType);
            MapViewModel.TargetNodes = GenerateTreeNode(newType);
            MapViewModel.ExpandTreeNode(true);
            MapViewModel.ExpandTreeNode(false);
            if (TreeMap != null)
                TreeMap.SetCaption(oldType.Value + "端口", "映射关系", newType.Value + "端口");
        }
        /// <summary>
        /// 通过树节点类型数据
        /// </summary>
        private ObservableCollection<TreeNode> GenerateTreeNode(DataItem dataItem)
        {
            // Returns a one-element collection: a root node for the DataItem whose children are
            // its port items. A null dataItem gives an empty collection. If the data-item service
            // is not available, the root is returned with no children. Each node keeps its
            // DataItem in Data, which GetMappingData reads back.
            ObservableCollection<TreeNode> result = new ObservableCollection<TreeNode>();
            if (dataItem != null)
            {

                var parent = new global::MelveRel.Controls.TreeMap.Models.TreeNode(dataItem.Value, dataItem);
                parent.IsExpanded = true;
                result.Add(parent);


                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                {
                    // Each returned child item of the inherent "Port" schema becomes a direct
                    // child of the root.
                    var children = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("Port", SchemaOrigin.Inherent), false, false);
                    foreach (var item in children)
                    {
                        global::MelveRel.Controls.TreeMap.Models.TreeNode children1 = new global::MelveRel.Controls.TreeMap.Models.TreeNode(item.Value, item);
                        parent.Children.Add(children1);
                    }
                }
               
            }
            return result;
        }

        /// <summary>
        /// 获取映射数据
        /// </summary>
        private Dictionary<string, string> GetMappingData()
        {
            // Built fresh on each read of MappingResult. A connection counts only when both of its
            // nodes carry a DataItem with a non-empty Id, so connected root nodes count as well. A
            // later connection from the same old port overwrites an earlier one: A→X then A→Y
            // gives {A: Y}.
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (MapViewModel.Mappings.Count > 0)
            {
                foreach (var conn in MapViewModel.Mappings)
                {
                    string oldPortId = string.Empty;
                    string newPortId = string.Empty;
                    if (conn.SourceNode.Data is DataItem sItem)
                    {
                        oldPortId = sItem.Id;
                    }
                    if (conn.TargetNode.Data is DataItem tItem)
                    {
                        newPortId = tItem.Id;
                    }
                    if (!string.IsNullOrEmpty(oldPortId) && !string.IsNullOrEmpty(newPortId))
                    {
                        result[oldPortId] = newPortId;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
