/*
 * Records and replays an edit to one of a data item's built-in fields, named by a plain string
 * rather than a schema property. Execute writes the new value and Revert the old one through
 * TrySetValue. That method re-fetches the item by id, sets the field the name selects and
 * refreshes the product tree. A name change also runs UpdateElementName, which relabels the
 * relations that point at the item. The description is built once in the constructor.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     修改特殊属性的命令
/// </summary>
public class ModifySpecialPropertyCommand : BusinessCommand
{
    #region 私有字段

    /// <summary>
    ///     编辑的设计数据型对象
    /// </summary>
    private DataItem _dataItem;

    /// <summary>
    /// 让编辑对象不受命令存储队列移位影响（clone后的内存地址与被clone的内存地址不同）
    /// </summary>
    private string _id;

    /// <summary>
    ///     编辑属性名称
    /// </summary>
    private string _property;

    /// <summary>
    ///     属性值
    /// </summary>
    private string _newValue;

    /// <summary>
    ///     旧值
    /// </summary>
    private string _oldValue;

    #endregion

    #region 构造方法

    /// <summary>
    ///     修改模型属性
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="property"></param>
    /// <param name="newValue"></param>
    /// <param name="oldValue"></param>
    public ModifySpecialPropertyCommand(DataItem dataItem, string property, string newValue, string oldValue) : base("ModifyModelProperty")
    {
        _dataItem = dataItem;
        // The item must be a DataProperty at runtime; otherwise this cast throws
        // InvalidCastException.
        _id = ((DataProperty)dataItem).Id;
        _property = property;
        _newValue = newValue;
        _oldValue = oldValue;
        GetCommandDescription();
    }

    #endregion

    #region 撤销/重做

    /// <summary>
    ///     执行修改模型属性命令
    /// </summary>
    public override void Execute()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        TrySetValue(_newValue);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     撤销数据恢复
    /// </summary>
    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        TrySetValue(_oldValue);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    #endregion

    #region 获取命令描述

    /// <summary>
    ///     获取命令描述
    /// </summary>
    public void GetCommandDescription()
    {
        // The name shown is the item's Value at construction.
        description = $"编辑模型【{((DataProperty)_dataItem)?.Value}】属性【{_property}】";
    }

    #endregion

    #region 设置属性值

    /// <summary>
    ///     尝试设置属性值
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private bool TrySetValue(string value)
    {
        // Each call fetches the item afresh by _id; a missing id returns false with nothing
        // changed.
        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(_id, out _dataItem)) return false;

        switch (_property)
        {
            // Both spellings of a field share one branch, so "OwnerId" and "owner" both reassign
            // ownership.
            case "OwnerId":
            case "owner":
                SingleApp.Instance().CurrentWork.SetDataItemOwnership(_dataItem.Id, value);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(_dataItem);
                ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(_dataItem);
                break;
            case "Value":
            case "name":
                ((DataProperty)_dataItem).Value = value;
                UpdateElementName(_dataItem);
                break;
            case "SourceId":
                _dataItem.SourceId = value;
                ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(_dataItem);
                break;
            case "TargetId":
                _dataItem.TargetId = value;
                ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(_dataItem);
                break;
            // Convert.ToInt32 turns a null value into 0 and throws FormatException on non-numeric
            // text. "3" gives index 3, after which the node's tree location and name are
            // refreshed.
            case "SortIndex":
                ((DataProperty)_dataItem).SortIndex = Convert.ToInt32(value);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(_dataItem);
                ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(_dataItem);
                break;
            // Changing SchemaId converts the element's type through ElementTypeConversion, and
            // then only the icon is refreshed.
            case "SchemaId":
                SingleApp.Instance().CurrentWork.ElementTypeConversion(_dataItem, value);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(_dataItem);
                break;
        }

        // An unrecognised property name writes nothing and still returns true.
        return true;
    }

    /// <summary>
    ///     Updates the name of the element.
    /// </summary>
    /// <param name="dataItem">The data item.</param>
    protected void UpdateElementName(DataItem dataItem)
    {
        // The item's own node is updated first. The relation relabels below run only when an
        // IDataItemAccess service is available.
        ProductTreeServiceProxyer.Instance().RevokeModifyTreeNode(dataItem);
        if (DataAccessService.GetProxy().GetService(out IDataItemAccess access))
        {
            // Relations whose target is the item are relabeled, and so is every item whose target
            // is such a relation, two levels deep. For example, renaming block B relabels an
            // association R that targets B and anything that targets R.
            var relations = access.GetAssociatedDataItemByTarget(((DataProperty)dataItem).Id);
            if (relations != null && relations.Count > 0)
            {
                foreach (var relation in relations)
                {
                    ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(relation);
                    var items = access.GetAssociatedDataItemByTarget(((DataProperty)relation).Id);
                    foreach (var item in items)
                        ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(item);
                }
            }
            // Relations whose source is the item are relabeled one level deep only.
            var sourceRelations = access.GetAssociatedDataItemBySource(((DataProperty)dataItem).Id);
            if (sourceRelations != null && sourceRelations.Count > 0)
            {
                foreach (var relation in sourceRelations)
                    ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(relation);
            }
        }
    }

    #endregion
}
