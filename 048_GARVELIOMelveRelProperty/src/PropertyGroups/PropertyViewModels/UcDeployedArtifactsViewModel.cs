/*
 * Drives the deployed-artifacts property panel for one model element. Show records the element and
 * the read-only flag. ShowDeployedArtifacts then collects the items sourced from that element
 * whose schema generalizes from Deployment and passes them to the table view model. The create
 * command lets the user pick Artifacts in a dialog and adds a Deployment relationship and a row
 * for each new pick. The delete command removes the relationship named by the selected row's Tag.
 * Both commands are enabled only while IsReadOnly is false, and both rely on Show having set
 * MainData first.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcDeployedArtifactsViewModel : BasePropertyItemViewModel
    {
        #region 参数定义

        //当前编辑的元素数据
        DataItem MainData;
        #endregion 
        /// <summary>
        /// This view model shares its row Tag convention with this class: rows show the target
        /// element, and each Tag holds the relationship id.
        /// </summary>
        public UcDeployedArtifactsTableViewModel BaseTable { get; set; }

        ReactiveCommand<Unit, Unit> CreateRowCommand { get; set; }
        ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }
        public UcDeployedArtifactsViewModel()
        {
            BaseTable = new UcDeployedArtifactsTableViewModel();

            // The command's enabled state follows IsReadOnly inverted, so setting IsReadOnly in
            // Show turns both buttons on or off.
            CreateRowCommand = ReactiveCommand.CreateFromTask(CreateDataAsync, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            DeleteRowCommand = ReactiveCommand.Create(DeleteData, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        }
        public override string Key => "UcDeployedArtifacts";
        public override void Show(DataItem dataItem, bool readOnly)
        {
            // The flag is set on this view model and on the table, and MainData is stored before
            // the table is filled, because the commands read it later.
            IsReadOnly = readOnly;
            BaseTable.IsReadOnly = readOnly;
            MainData = dataItem;
            ShowDeployedArtifacts(dataItem, readOnly);
        }
        /// <summary>
        /// /显示部署制品
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="readOnly"></param>
        public void ShowDeployedArtifacts(DataItem dataItem, bool readOnly)
        {
            List<DataItem> list = new List<DataItem>();
            // Only items whose source is this element are looked at. Any whose schema is not
            // Deployment or a subtype of it is left out. If the lookup fails, the table is still
            // filled with an empty list.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(((DataProperty)dataItem).Id, out List<DataItem> items))
            {
                foreach (var item in items)
                {
                    if (((DataProperty)item).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Deployment"), false))
                        list.Add(item);
                }
            }
            // Filling the table this way passes the list on to the table view model, where
            // TableAddRows is the step that turns such items into rows.
            BaseTable.InitTable(dataItem,null, null, list );
        }

        private async Task CreateDataAsync()
        {
            //选择制品
            MultiSelectionViewModel viewModel = new MultiSelectionViewModel();
            viewModel.FilterSchemaIds = new List<string>() { "Artifact".ToSchemaId() };
            viewModel.MainData = MainData;


            ProjectTreeMultiSelectionView view = new ProjectTreeMultiSelectionView(viewModel);
            view.Title = "选择制品";
            // The dialog is owned by the desktop main window. With Avalonia, closing it without a
            // result gives null, and then nothing is created.
            var  ret = await view.ShowDialog<List<string>>((Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow!);
            if (ret != null)
            {

                // Every relationship created for one pick is grouped in a single transaction. The
                // finally block closes that transaction even if a creation throws.
                WholeCommandService.Instance().BeginTransactionCommandSet("创建元素");
                try
                {
                    //创建部署制品关系
                    if (ret?.Count > 0)
                    {
                        List<string> exists = BaseTable.GetAllRows();
                        // Picks already in the table are skipped, and Except also removes
                        // duplicates. With picks {A, B, C} and existing {B}, only A and C get new
                        // relationships.
                        List<string> newLists = ret.Except(exists).ToList();
                        foreach (string s in newLists)
                        {

                            DataItem depolyd = DataCreationService.GetService< IRelationalDataCreation>("Deployment".ToSchemaId()).
                                CreateNew(MainData.Id, MainData.Id, s);
                            // If the artifact id no longer resolves, the relationship has still
                            // been created, but no row is added for it.
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(s, out DataItem dataItem))
                            {
                                SysRow row = BaseTable.GetSysRowByData(dataItem);
                                // The Tag takes the new relationship id, matching TableAddRows, so
                                // DeleteData can later find it.
                                row.Tag = depolyd.Id;
                                BaseTable.AddRow(row);
                            }
                        }
                    }
                }
                finally
                {
                    WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
                }

            }
          
        }

        private void DeleteData()
        {
            SysRow sel = BaseTable.GetSelectRow();
            if (sel != null)
            {
                // Rows without a Tag carry no relationship id, so they cannot be deleted here.
                if (sel.Tag == null)
                {
                    return;
                }
                // The Tag is the relationship id. If it no longer resolves, neither the model nor
                // the table is changed.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(sel.Tag.ToString(), out DataItem dataItem))
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + ((DataProperty)dataItem).Value);
                    //删除构造树节点
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.Delete);
                    BaseTable.DeleteRow(sel);

                    WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
                }
            }
        }
    }
}
