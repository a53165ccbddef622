/*
 * Loads the connectors attached to a given data item into a UcConnectorsTableViewModel and
 * provides a command that deletes the selected row's item. Show records the item and the read-only
 * flag, then calls ShowConnectors. ShowConnectors collects the items associated with the item's
 * id, keeps only ConnectorEnd items, and resolves each end's OwnerId to a distinct Connector.
 * Deletion runs through a transaction command set on the application's product tree.
 */
using System.Reactive;
using System.Reactive.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    /// <summary>
    /// 定义表述端口信息视图模型
    /// </summary>
    public class UcConnectorsViewModel : BasePropertyItemViewModel
    {
        //当前数据条目实例
        private DataItem? MainData;
        /// <summary>
        /// 端口表格
        /// </summary>
        public UcConnectorsTableViewModel BaseTable { get; set; }
        /// <summary>
        /// 删除表格行命令
        /// </summary>
        private ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }
        /// <summary>
        /// The table is created once and refilled by each Show call. The delete command's
        /// can-execute stream follows IsReadOnly, so the command becomes disabled as soon as the
        /// view switches to read-only.
        /// </summary>
        public UcConnectorsViewModel()
        {
            BaseTable = new UcConnectorsTableViewModel();
            //仅当“未处于只读状态”时允许删除
            DeleteRowCommand = ReactiveCommand.Create(DeleteData, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        }

        /// <summary>
        /// 用于识别具体是哪种属性规约(必须全局唯一）
        /// </summary>
        public override string Key => "UcConnectors";

        /// <summary>
        /// 加载编辑数据模型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="readOnly"></param>
        public override void Show(DataItem dataItem, bool readOnly)
        {
            // Both read-only flags are set before ShowConnectors, so the table is built and the
            // delete command is gated with the new state.
            this.IsReadOnly = readOnly;
            this.BaseTable.IsReadOnly = readOnly;
            this.MainData = dataItem;

            ShowConnectors(dataItem, readOnly);
        }

        /// <summary>
        /// 展示当前数据条目实例的所有连接端口信息表格
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="readOnly"></param>
        public void ShowConnectors(DataItem dataItem,bool readOnly)
        {
            List<DataItem> connectorList = new List<DataItem>();
            // If the item-access service cannot be obtained, connectorList stays empty. InitTable
            // below still runs, so the table is reset to show no rows.
            if (DataAccessService.GetProxy().GetService(out IDataItemAccess? _dataItemService))
            {
                if (_dataItemService != null)
                {
                    string id = dataItem.Id;
                    //join-process 若生命线需要转换为定义表述：represents
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Lifeline"), false, false))
                    {
                        if (ExtendMethodService.TryGetDataProperty(dataItem!, "represents", out DataProperty? representsProperty))
                        {
                            id = representsProperty!.Value;
                        }
                    }

                    //通过对端概念的数据条目标识，获取关联条目
                    List<DataItem> list = new List<DataItem>();
                    // The lookup uses the represents id for a Lifeline. This lets connectors
                    // attached to the element a Lifeline represents appear for that Lifeline.
                    List<DataItem>? relationList = _dataItemService.GetAssociatedDataItemByTarget(id);
                    // A null or empty result skips the loop; the ?. makes a null list compare as
                    // false.
                    if (relationList?.Count > 0)
                    {
                        foreach (DataItem relation in relationList)
                        {
                            //择取 connector-end 链接器端，通常泛化关系中 2 个，一个源端、一个目标端
                            if (CustomizationExtend.IsGeneralizationFrom(relation.SchemaId, CustomizationExtend.ToSchemaId("ConnectorEnd"), false, false))
                                list.Add(relation);
                        }
                    }

                    //根据关系必要属性 OwnerId 连接器Id，获取关系端 上一层 connector  连接器数据条目，若为一就纳入结果集
                    foreach (DataItem relation in list)
                    {
                        //关系端属性 ownerId 数据标识 所指的数据条目类型来自 connector（只确保配置的是连接器关系连接器是一即可）
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relation.OwnerId, out DataItem? connector) &&
                            CustomizationExtend.IsGeneralizationFrom(connector!.SchemaId, CustomizationExtend.ToSchemaId("Connector"), false, false) &&
                            !connectorList.Exists(o => o.Id == connector.Id))
                        {
                            connectorList.Add(connector);
                        }
                    }
                }
            }

            // The rows are the connectors themselves, so each table cell is built from a connector
            // item whose SourceId and TargetId are its ends.
            this.BaseTable.InitTable(dataItem!, null, null, connectorList);
        }


        /// <summary>
        /// 删除表格数据
        /// </summary>
        void DeleteData()
        {
            // DeleteSelectRow removes the selected row from the table first. If there is no
            // selection, or the row's DataId is not found in the current work, nothing else
            // happens, but the row has already left the table.
            var row = this.BaseTable.DeleteSelectRow();
            if (row != null && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, row.DataId, out DataItem? dataItem))
            {
                // The tree deletion is enclosed between Begin and End so that it is recorded as
                // one command set labelled with the deleted item's Value.
                WholeCommandService.Instance().BeginTransactionCommandSet($"删除模型：{dataItem!.Value}");
                DataService.ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem!, CommonClass.TreeOperate.Remove);
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }
    }
}
