/*
 * Records and replays one edit to a schema-typed property of a data item. The constructor takes
 * the value already on the item as the new value and the caller's oldValue as the old one. Execute
 * and Revert both go through TrySetValue, which re-fetches the item by id and writes the value
 * along the path the property name selects: name, owner, stereotype or a generic property. It then
 * refreshes the product tree labels, icons and matrix conditions that depend on that property.
 * Afterwards both refresh the property grid row for the schema property.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.BusinessDataCommand;

/// <summary>
///     修改属性的命令
/// </summary>
public class ModifyPropertyCommand : BusinessCommand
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
    ///     设计数据型属性对象
    /// </summary>
    private DataProperty _dataProperty;

    /// <summary>
    ///     方案类型属性对象
    /// </summary>
    private SchemaPropertyItem _schemaProperty;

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
    /// <param name="oldValue"></param>
    public ModifyPropertyCommand(DataItem dataItem, DataProperty property, string oldValue) : base("ModifyModelProperty")
    {
        _dataItem = dataItem;
        // Later lookups use this id; _dataItem is replaced by each fetch in TrySetValue.
        _id = dataItem.Id;
        _dataProperty = property;
        // An unknown schema id leaves _schemaProperty null.
        SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(property.SchemaId, out _schemaProperty);
        // The new value is read from where each kind of property lives: name from the item's
        // Value, owner from OwnerId, and everything else from the property's own Value. So the
        // command must be built after the edit is applied. For example, renaming "A" to "B" means
        // Value is already "B" and oldValue is "A".
        _newValue = _schemaProperty?.Name == "name" ? dataItem.Value :
            _schemaProperty?.Name == "owner" ? dataItem.OwnerId : property.Value;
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
        // The row is refreshed whether or not TrySetValue succeeded.
        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(_schemaProperty.Id);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    /// <summary>
    ///     撤销数据恢复
    /// </summary>
    public override void Revert()
    {
        BusinessCommandService.Instance().IsTriggerCommand = false;
        TrySetValue(_oldValue);
        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(_schemaProperty.Id);
        BusinessCommandService.Instance().IsTriggerCommand = true;
    }

    #endregion

    #region 获取命令描述

    /// <summary>
    ///     获取命令描述
    /// </summary>
    public void GetCommandDescription()
    {
        // This is built once in the constructor, so after a rename it shows the new name, since
        // Value already holds it at that point.
        description = $"编辑模型【{_dataItem?.Value}】属性【{_schemaProperty?.NameAs}】";
    }

    /// <summary>
    /// 设计数据Guid
    /// </summary>
    public string DataId => _id;

    #endregion

    #region 设置属性值

    /// <summary>
    ///     尝试设置属性值
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private bool TrySetValue(string value)
    {
        // Each call looks the item up by _id instead of keeping the constructor's reference, and
        // uses whatever object TryGetDataItem returns for that id now. A missing id ends here with
        // false and nothing refreshed.
        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(_id, out _dataItem)) return false;

        // When the control's SpecPurpose is 2, nothing is written, yet the method still returns
        // true.
        if (_schemaProperty.Control.SpecPurpose != 2)
        {
            switch (_schemaProperty.Name)
            {
                case "name":
                    _dataItem.Value = value;
                    ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(_dataItem);
                    break;
                // Ownership goes through SetDataItemOwnership with the new owner id, and then the
                // node's tree location is refreshed.
                case "owner":
                    SingleApp.Instance().CurrentWork.SetDataItemOwnership(_dataItem.Id, value);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(_dataItem);
                    break;
                case "Applied Stereotype":
                    // A null value clears the stereotypes through an empty array. Otherwise the
                    // string is split on ';', so "A;B" gives two names.
                    var list = value == null ? Array.Empty<string>() : value.ToListBySplit(';');
                    SingleApp.Instance().CurrentWork.TryApplyNewStereotype(_dataItem, list);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(_dataItem);
                    ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(_dataItem);
                    break;
                default:
                {
                    // Generic properties are matched on the item by schema id. If the item has no
                    // such property, the method returns false before any refresh.
                    var dataProperty =
                        _dataItem.DataProperties.Find(o => o.SchemaId == _dataProperty.SchemaId);
                    if (dataProperty == null) return false;

                    dataProperty.Value = value;
                    switch (_schemaProperty.Name)
                    {
                        // Only the listed names trigger a tree name refresh at this point; a name
                        // missing from the list leaves the label as it was.
                        case "type":
                        case "body":
                        case "file":
                        case "isID":
                        case "text":
                        case "messageKind":
                        case "messageSort":
                        case "concurrency":
                        case "classifier":
                        case "isReadOnly":
                        case "submachine":
                        case "visibility":
                        case "represents":
                        case "Applied Stereotype":
                        case "redefinedOperation":
                        case "alias":
                        case "event":
                        case "guard":
                        case "title":
                        case "value":
                        case "argument":
                        case "isStatic":
                        case "isUnique":
                        case "criterion":
                        case "isDerived":
                        case "isOrdered":
                        case "constrainingClassifier":
                        case "EventElement":
                        case "interactionOperator":
                        case "id":
                        case "isDerivedUnion":
                        case "isQuery":
                        case "trigger":
                        case "redefinedProperty":
                        case "subsettedProperty":
                        case "redefinedPort":
                            ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(_dataItem);
                            break;
                    }
                    // A value item's owner shows that value as its 默认值 in its own tree label.
                    if (_schemaProperty.Name == "value" && SingleApp.Instance().CurrentWork.TryGetDataItem(_dataItem.OwnerId, out var ownerItem))
                        ProductTreeServiceProxyer.Instance().RevokeRefreshTreeNodeName(ownerItem);

                    // Every generic property, listed above or not, then passes through the matrix
                    // condition check, a node modify call and the icon check, in that order.
                    MatrixRefreshCondition(_dataItem, _schemaProperty);
                    ProductTreeServiceProxyer.Instance().RevokeModifyTreeNode(_dataItem);
                    RefreshTreeNodeImage(_dataItem);
                    break;
                }
            }
        }

        return true;
    }

    /// <summary>
    ///     矩阵条件的刷新
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="schemaProperty"></param>
    private void MatrixRefreshCondition(DataItem dataItem, SchemaPropertyItem schemaProperty)
    {
        // The switch reads the _schemaProperty field rather than the parameter. The only call
        // passes that same field, so the two agree.
        switch (_schemaProperty.Name)
        {
            case "rowScope":
            case "hideType":
            case "readOnly":
            case "columnScope":
            case "showElement":
            case "HideSetArea":
            case "showContext":
            case "markingMode":
            case "isMarkToday":
            case "rowElementType":
            case "contextElement":
            case "showParameters":
            case "markingEndDate":
            case "columnElementType":
            case "relationCriterion":
            case "dependencyCriteria":
            case "filterAreaExpanded":
            case "showElementNumbers":
            case "suppressedElements":
            case "exhibitElementType":
            case "direction":
            case "hideScope":
            case "columnIds":
            case "showScope":
            case "suppressCriteriaArea":
            case "showInnerDependencies":
            case "showRelationCriterion":
            case "hideDependencyCriteria":
            case "rowTypeIncludeSubtypes":
            case "showAppliedStereotypes":
            case "columnTypeIncludeSubtypes":
            case "scope":
            case "depth":
            case "showElementType":
            case "cutElementNames":
            case "includeSubtypes":
            case "removedElements":
            case "showFilter":
            case "showLegend":
            case "typeIncludeSubtypes":
            case "elementTypes":
            case "layout":
            case "expandedElements":
            case "markingStartDate":
            case "showElementIcons":
            case "showHorizontalGridLines":
            {
                // The matrix form is looked up by the edited item itself, and the property name is
                // passed so the form can refresh that condition. An item with no open matrix form
                // is skipped.
                var service = GlobalInterfaceController.Instance().MainViewOperate.FindTableMatrixFormBy(dataItem);
                service?.RefreshCondition(schemaProperty.Name);
                break;
            }
        }
    }

    /// <summary>
    ///     生命周期属性
    /// </summary>
    /// <param name="dataItem"></param>
    private void RefreshTreeNodeImage(DataItem dataItem)
    {
        // Only these four names change the node's icon. submachine also appears in the
        // name-refresh list, so it refreshes both.
        switch (_schemaProperty.Name)
        {
            case "submachine":
            case "isSimple":
            case "isComposite":
            case "isOrthogonal":
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(dataItem);
                break;
        }
    }

    #endregion
}
