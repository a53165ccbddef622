/*
 * Contracts for creating data items: the base interface exposes a schema id with a setter, and two
 * derived interfaces add creation for diagram elements and for non-relational elements. Both offer
 * a plain CreateNew and an XMI variant that also accepts a data id, with name and id defaulting to
 * empty strings.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Interface.DataCreation
{
    public interface IDataCreation
    {
        string SchemaId { get; }
        void  SetSchemaId(string schemaId);
    }

    /// <summary>
    /// 图形元素
    /// </summary>
    public interface IDiagramingDataCreation : IDataCreation
    {
        DataItem CreateNew(string ownerId, string name = "");

        DataItem CreateXmiNew(string ownerId, string name = "", string dataId = "");

        void InitDefaultProperty(DataItem data);
    }

    /// <summary>
    /// 非建模或基础建模元素
    /// </summary>
    public interface INonRelationalDataCreation : IDataCreation
    {
        DataItem CreateNew(string ownerId, string name = "", LogicalMark logicMark = LogicalMark.None);

        /// <summary>
        /// Unlike the diagram variant, dataId comes before name here, so positional calls must
        /// follow this order.
        /// </summary>
        DataItem CreateXmiNew(string ownerId, string dataId = "", string name = "");

        DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters);

        void SpecialProcessingAfterToolbuttonCreation(DataItem data, global::MelveRel.DiagramMap.Core.Interface.IElement element);

        void SpecialProcessingAfterGeneralCreation(DataItem data);
    }
}
