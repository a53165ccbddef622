/*
 * Creates matrix diagram data items and fills their default properties from the workspace's custom
 * matrix diagram definition. CreateNew builds an item under the owner, adds it, copies the matrix
 * defaults, then calls the base-class diagram setup and adds a product tree node. CreateXmiNew
 * only builds and adds the item with the given name and id. It copies no defaults and adds no tree
 * node. All calls go through the current work of the SingleApp instance.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.Diagraming;

/// <summary>
/// Matrix diagram creator; its SchemaId selects both the schema of new items and the custom diagram
/// definition that InitDefaultProperty reads.
/// </summary>
public class MatrixDataCreation : DataCreation, IDiagramingDataCreation
{
    public DataItem CreateNew(string ownerId, string name = "")
    {
        // CreateInstance uses the current work, this creator's SchemaId and the owner id; the
        // Value is then set from GetIncrementName, so the name argument is not used here.
        var newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
            SchemaId, ownerId);
        newData.Value = GetIncrementName(newData);
        AddNewData(newData, ownerId);
        // Defaults are copied only after AddNewData, so they are set on an item already added
        // under its owner.
        InitDefaultProperty(newData);
        FillDiagramInfo(newData);
        AddBackForwardDiagramId(newData);
        // The tree node is added last, once the item has its value, its defaults and the diagram
        // information from the base-class calls.
        ProductTreeServiceProxyer.Instance().AddTreeNode(newData, TreeOperate.NewNode);
        return newData;
    }

    /// <summary>
    /// Unlike CreateNew, the given dataId goes to CreateInstance and the given name becomes the
    /// Value as is; no defaults, diagram info or tree node are added.
    /// </summary>
    public DataItem CreateXmiNew(string ownerId, string name = "", string dataId = "")
    {
        var newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
            SchemaId, ownerId,dataId);
        newData.Value = name;
        AddNewData(newData, ownerId);
        return newData;
    }
    /// <summary>
    /// Does nothing unless a custom diagram exists for the item's SchemaId and it is a
    /// DiagramMatrix; in that case each setting goes into a named data property.
    /// </summary>
    public void InitDefaultProperty(DataItem dataItem)
    {
        if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId,out var d)
            && d is DiagramMatrix matrix)
        {
            dataItem.TrySetDataPropertyValue("legendLocation", matrix.LegendLocation);
            // Values that are not passed directly are stored as their ToString text.
            dataItem.TrySetDataPropertyValue("takeWholeModelAsScope", matrix.TakeWholeModelAsScope.ToString());
            dataItem.TrySetDataPropertyValue("direction", matrix.Direction);
            if (matrix.DependencyCriteria != null)
            {
                // List settings are stored as one string joined with semicolons, so a list of "A"
                // and "B" becomes "A;B"; a null list skips the property entirely.
                dataItem.TrySetDataPropertyValue("dependencyCriteria", string.Join(";", matrix.DependencyCriteria));
            }
            dataItem.TrySetDataPropertyValue("showElement", matrix.ShowElement);
            dataItem.TrySetDataPropertyValue("showInnerDependencies", matrix.ShowInnerDependencies.ToString());
            dataItem.TrySetDataPropertyValue("suppressCriteriaArea", matrix.SuppressCriteriaArea.ToString());
            dataItem.TrySetDataPropertyValue("isReadOnly", matrix.IsReadOnly.ToString());
            dataItem.TrySetDataPropertyValue("descriptionArea", matrix.DescriptionArea);
            dataItem.TrySetDataPropertyValue("hideType", matrix.HideTypes.ToString());
            dataItem.TrySetDataPropertyValue("hideScope", matrix.HideScope.ToString());
            dataItem.TrySetDataPropertyValue("hideDependencyCriteria", matrix.HideDependencyCriteria.ToString());
            dataItem.TrySetDataPropertyValue("columnOwnerDisplayMode", matrix.ColumnOwnerDisplayMode);
            dataItem.TrySetDataPropertyValue("columnTextDirection", matrix.ColumnTextDirection);
            if (matrix.ColumnElementType != null)
            {
                dataItem.TrySetDataPropertyValue("columnElementType", string.Join(";", matrix.ColumnElementType));
            }
            dataItem.TrySetDataPropertyValue("columnQuery", matrix.ColumnQuery);
            dataItem.TrySetDataPropertyValue("columnPropertyFilter", matrix.ColumnPropertyFilter);
            dataItem.TrySetDataPropertyValue("columnSortingMode", matrix.ColumnSortingMode);
            // The header height is stored as text, so a height of 40 becomes "40".
            dataItem.TrySetDataPropertyValue("columnHeaderHeight", matrix.ColumnHeaderHeight.ToString());
            dataItem.TrySetDataPropertyValue("columnTypeIncludeSubtypes", matrix.ColumnTypesIncludeSubtypes.ToString());
            dataItem.TrySetDataPropertyValue("columnScopeDefined", matrix.ColumnScopeDefined.ToString());
            dataItem.TrySetDataPropertyValue("rowOwnerDisplayMode", matrix.RowOwnerDisplayMode);
            // Row element types are handled like column element types: joined with semicolons and
            // skipped when null.
            if (matrix.RowElementType != null)
            {
                dataItem.TrySetDataPropertyValue("rowElementType", string.Join(";", matrix.RowElementType));
            }
            dataItem.TrySetDataPropertyValue("rowQuery", matrix.RowQuery);
            dataItem.TrySetDataPropertyValue("rowPropertyFilter", matrix.RowPropertyFilter);
            dataItem.TrySetDataPropertyValue("rowSortingMode", matrix.RowSortingMode);
            dataItem.TrySetDataPropertyValue("rowHeaderWidth", matrix.RowHeaderWidth.ToString());
            dataItem.TrySetDataPropertyValue("rowTypeIncludeSubtypes", matrix.RowTypesIncludeSubtypes.ToString());
            dataItem.TrySetDataPropertyValue("rowScopeDefined", matrix.RowScopeDefined.ToString());
        }
    }
}
