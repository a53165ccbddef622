/*
 * Builds a checkable tree of the stereotypes that apply to the customization item named by
 * SchemaId, and reports which of them the user checked. InitData fills the header text first. It
 * then asks the current work for the customization item and its applicable stereotypes, and places
 * each stereotype under one virtual root that it hands to the tree model. SchemaId must be set
 * before InitData is called. SearchText forwards each value to the tree filter, SelectNodes reads
 * the checked nodes from the tree on every get, and ClearCheckCommand unchecks through the tree.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DynamicData;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using Avalonia.Platform;
using System.Reflection;
using Avalonia;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class StereotypeMultiSelectionViewModel : ViewModelBase
    {
        #region AttributeProperty
        private TitleViewModel titleViewModel;
        private UcCheckTreeViewModel ucCheckTreeViewModel;
        private string searchText;
        /// <summary>
        /// 构造型SchemaID---选择构造型必要下传属性
        /// </summary>
        public string SchemaId { get; set; }
        #endregion

        public StereotypeMultiSelectionViewModel()
        {
            // Both child models are created here, so SearchText, SelectNodes and ClearCheckCommand
            // can reach the tree model before InitData runs.
            TitleViewModel = new TitleViewModel();
            UcCheckTreeViewModel = new UcCheckTreeViewModel();
            ClearCheckCommand = ReactiveCommand.Create(ClearCheckNode);
        }

        public List<string> SelectedDataIds { get; set; }

        /// <summary>
        /// Recomputed on each read, not cached. The keys are node Ids, which equal stereotype Ids
        /// because of CreateTreeNodeBy, and the values are display names.
        /// </summary>
        public Dictionary<string, string> SelectNodes
        {
            get
            {
                return GetSelectAllNodes();
            }
        }


        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        public UcCheckTreeViewModel UcCheckTreeViewModel
        {
            get => ucCheckTreeViewModel;
            set => this.RaiseAndSetIfChanged(ref ucCheckTreeViewModel, value);
        }


        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                // Each assignment filters the tree at once, and a null or empty value restores the
                // full tree.
                this.ucCheckTreeViewModel.ApplySearchFilter(value);
            }
        }

        /// <summary>
        /// 清理选中数据
        /// </summary>
        public ReactiveCommand<Unit, Unit> ClearCheckCommand { get; set; }

        /// <summary>
        /// The tree part reads SchemaId, so SchemaId has to be assigned before this call.
        /// </summary>
        public void InitData()
        {
            InitTitleViewModel();
            InitUcCheckTreeViewModel();
        }

        /// <summary>
        /// 初始化界面头部显示控件参数
        /// </summary>
        void InitTitleViewModel()
        {
            TitleViewModel.Title = "选择、搜索构造型";
            TitleViewModel.Description = "使用树形视图查找构造型。在搜索框中输入关键字进行查找，可以快速过滤出要查找的数据内容。";
            // Any exception here is written to the console and swallowed, so header setup cannot
            // stop InitData.
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string resourceName = "Assets.文档生成94.png";
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"加载弹窗图标异常:{ex.Message}");
            }

        }

        /// <summary>
        /// 初始化树形图控件参数
        /// </summary>
        void InitUcCheckTreeViewModel()
        {
            List<MTreeNodeEntity> dataSource = GetDataSource();
            UcCheckTreeViewModel.InitData(dataSource);
        }

        /// <summary>
        /// 获取tree菜单数据
        /// </summary>
        /// <returns></returns>
        List<MTreeNodeEntity> GetDataSource()
        {
            List<MTreeNodeEntity> result = new List<MTreeNodeEntity>();
            // The root gets a fresh GUID Id and no DataId, so it never collides with a stereotype.
            // Being virtual, it is skipped when selections are read.
            var stereotypeNode = new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Name = "构造型",
                KindID = "Package".ToSchemaId(SchemaOrigin.IN_APP),
                VirtualNode = true
            };
            result.Add(stereotypeNode);

            // Gives callers a non-null list after InitData, even when none was supplied.
            if (SelectedDataIds == null)
            {
                SelectedDataIds = new List<string>();
            }

            // Both lookups must succeed. If SchemaId has no customization item or no applicable
            // stereotypes, the tree holds only the empty root.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(this.SchemaId, out var customizationItem) && SingleApp.Instance().CurrentWork.TryGetApplicableStereotypesBy(customizationItem.Id, out var standards))
            {
                foreach (var item in standards)
                {
                    // The second test skips stereotype Ids that are already under the root. For
                    // standards [A, B, A], the root gets children A and B.
                    if (!result.Exists(o => o.DataId == item.Id) && stereotypeNode.SubNodes.Where(o => o.DataId == item.Id).Count() == 0)
                    {
                        stereotypeNode.SubNodes.Add(this.CreateTreeNodeBy(item, stereotypeNode.Id));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Id and DataId are both the stereotype Id, Value becomes the shown name, and Pid links
        /// the node to its parent.
        /// </summary>
        MTreeNodeEntity CreateTreeNodeBy(DataItem property, string pid)
        {
            return new MTreeNodeEntity()
            {
                Id = property.Id,
                Name = property.Value,
                DataId = property.Id,
                Pid = pid,
            };
        }

        /// <summary>
        /// 获取选择的值
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetSelectAllNodes()
        {
            Dictionary<string, string> dictResult = new Dictionary<string, string>();
            var selectedDatas = this.ucCheckTreeViewModel.GetSelectModelDatas().ToList();
            foreach (var item in selectedDatas)
            {
                // The virtual root is dropped even when checked. GetSelectModelDatas already
                // returns only checked nodes, so the IsChecked test repeats that rule.
                if (item.VirtualNode || !item.IsChecked)
                {
                    continue;
                }
                else
                {
                    // Add would throw on a repeated key, but GetSelectModelDatas removes
                    // duplicates by Id before this loop.
                    dictResult.Add(item.Id, item.Name);
                }
            }
            return dictResult;
        }

        /// <summary>
        /// 清理已选择的标签
        /// </summary>
        void ClearCheckNode()
        {
            this.ucCheckTreeViewModel.ClearCheckNode();
        }
    }
}
