/*
 * Lists a schema's properties as flat nodes so the user can pick one. InitData gets the properties
 * through TryGetSchemaPropertyByStereotype and keeps those whose control visibility is not the
 * default. It wraps each kept property in a node with a fresh Guid as Id and the property id in
 * DataId. The view binds SelectPropertyData, and Selection returns that node's DataId. The title
 * panel is filled once in the constructor.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels
{
    /// <summary>
    /// 选择属性ViewModel
    /// </summary>
    public class SingleSelectSchemaPropertyViewModel : ViewModelBase
    {
        /// <summary>
        /// 树型属性数据源
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _TreePropertyDataSource;
        /// <summary>
        /// 选择属性
        /// </summary>
        private MTreeNodeEntity _SelectPropertyData;
        /// <summary>
        /// 标题
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();

        /// <summary>
        /// 构造函数
        /// </summary>
        public SingleSelectSchemaPropertyViewModel() {
            // Starts as an empty collection so a bound view has a non-null list before InitData
            // runs.
            this.TreePropertyDataSource = new ObservableCollection<MTreeNodeEntity>();
            InitTitleInfo();
        }

        /// <summary>
        /// 选择完成的属性ID
        /// </summary>
        public string Selection {
            get {
                // Returns an empty string, not null, when no node is selected; otherwise it
                // returns the property id held in DataId, not the node's generated Id.
                string propertyId = string.Empty;
                if (this._SelectPropertyData != null) {
                    propertyId = this._SelectPropertyData.DataId;
                }
                return propertyId;
            }
        }

        /// <summary>
        /// TitleViewModel
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => this.titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value, nameof(TitleViewModel));
        }

        /// <summary>
        /// 树型属性数据源
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreePropertyDataSource { 
            get => this._TreePropertyDataSource;
            set => this.RaiseAndSetIfChanged(ref this._TreePropertyDataSource, value, nameof(TreePropertyDataSource));
        }

        /// <summary>
        /// 选择属性
        /// </summary>
        public MTreeNodeEntity SelectPropertyData { 
            get => this._SelectPropertyData;
            set => this.RaiseAndSetIfChanged(ref this._SelectPropertyData, value, nameof(SelectPropertyData));
        }
    
        /// <summary>
        /// 获取schema属性
        /// </summary>
        /// <param name="schemaId"></param>
        public void InitData(string schemaId) {
            if (string.IsNullOrEmpty(schemaId)) {
                // An empty id clears the list but does not return: the lookup below still runs
                // with that id, and if it succeeds the list is replaced again.
                TreePropertyDataSource = new ObservableCollection<MTreeNodeEntity>();
            }
            // When the lookup fails, TreePropertyDataSource keeps its previous contents, apart
            // from the clearing above for an empty id.
            if (SchemaExtends.TryGetSchemaPropertyByStereotype(SingleApp.Instance().CurrentWork, schemaId,out List<SchemaPropertyItem> properties)) {
                var chileNodes = new List<MTreeNodeEntity>();
               
                foreach (var item in properties) {
                    // A property is listed only when its visibility differs from the default
                    // value 0.
                    if (item.Control.Visblity != default)
                    {
                        var node = this.CreateMtreeNodeEntity(item);
                        if (node != null) {
                            chileNodes.Add(node);
                        }
                    }
                }
                // Assigning through the setter raises a change notification so a bound view shows
                // the new list; SelectPropertyData is not reset and may still hold a node from the
                // old list.
                TreePropertyDataSource = new ObservableCollection<MTreeNodeEntity>(chileNodes);
            }
        }

        /// <summary>
        /// 属性对象 返回树结构对象
        /// </summary>
        /// <param name="property">属性</param>
        /// <returns></returns>
        private MTreeNodeEntity? CreateMtreeNodeEntity(SchemaPropertyItem property) {
            if (property != null) {
                // A new Guid is made on each call, so node Ids change every time InitData runs,
                // while DataId keeps the stable property id that Selection returns.
                return new MTreeNodeEntity
                {
                    Id = Guid.NewGuid().ToString(),
                    DataId = property.Id,
                    Name = property.NameAs,
                };
            }
            return null;
        }

        /// <summary>
        /// InitTitleInfo
        /// </summary>
        private void InitTitleInfo()
        {
            try
            {
                if (this.TitleViewModel == null)
                {
                    this.TitleViewModel = new TitleViewModel();
                }
                this.TitleViewModel.Title = "选择属性";
                this.TitleViewModel.Description = "选择属性使用，根据逻辑获取使用属性值。";
                // Image load failures are caught and logged; Title and Description are set before
                // this line, so they survive such a failure.
                this.titleViewModel.Image = new Bitmap("Images/Assets/选择元素类型.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTitleInfo()异常:" + ex.Message);
            }
        }
    }
}
