/*
 * Enforces diagram editing rules in the modeling design view model and creates pins from
 * parameters. The checks decide whether a connecting line may join two data items, whether a shape
 * may be inserted on a line, and whether a pseudostate shape may attach where it is dropped.
 * TryChangeOwnerByAttach works out the new model owner of an element that is attached to a parent.
 * ConvertToPinsBy creates input and output pin data items from parameters, then passes them to
 * AddPin, which finds each pin's map type and side and adds them to the map element as subordinate
 * components. Most rules compare schema ids through CustomizationExtend.IsGeneralizationFrom
 * against base schema ids built with SchemaOrigin.BasedOn.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Svg;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using DocumentFormat.OpenXml.Bibliography;
using DocumentFormat.OpenXml.Wordprocessing;
using DynamicData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Serilog;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.Word;

using DataRelation = MelveRel.AppFrame.Interface.DataRelation;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// Only lines whose schema generalizes from Generalization are restricted here; every other
        /// line schema is allowed. A generalization line is allowed only if its two ends are
        /// different items whose inherent metaclasses resolve to the same schema Id.
        /// </summary>
        private bool IsAllowConnLine(string lineSchemaId, DataItem sourceData,DataItem targetData, ConnectingLineEventArgs args)
        {
            if (
                CustomizationExtend.IsGeneralizationFrom(
                    lineSchemaId,
                    CustomizationExtend.ToSchemaId(
                        "Generalization",
                        SchemaOrigin.BasedOn
                    ),
                    true
                )
            )
            {
                // Both ends are compared by data Id, so a line drawn from an item back to itself
                // is refused before any schema lookup.
                if (sourceData.Id == targetData.Id)
                {
                    //判断是否自组合
                    return false;
                }

                SchemaDataItem sourceDataSchema;
                SchemaDataItem[] sourceDataStereotypeSchema;
                SchemaDataItem targetDataSchema;
                SchemaDataItem[] targetDataStereotypeSchema;
                // Both lookups must succeed and the source metaclass must be non-null and match
                // the target's by Id. For example, two items whose metaclasses both resolve to Id
                // X pass, but a failed target lookup or a different Id gives false. The stereotype
                // arrays are filled but take no part in the comparison.
                if (
                    CustomizationExtend.TryGetInherentMetaClassAndStereotype(
                        SingleApp.Instance().CurrentWork,
                        sourceData.SchemaId,
                        out sourceDataSchema,
                        out sourceDataStereotypeSchema
                    )
                    && CustomizationExtend.TryGetInherentMetaClassAndStereotype(
                        SingleApp.Instance().CurrentWork,
                        targetData.SchemaId,
                        out targetDataSchema,
                        out targetDataStereotypeSchema
                    )
                    && sourceDataSchema != null && sourceDataSchema.Id == targetDataSchema?.Id
                )
                {
                    return true;
                }
                return false;
            }
            // Reached only when the line is not a generalization, so no further rule applies.
            return true;
        }

        /// <summary>
        /// Gives false only when a Transition-derived line meets a Pseudostate-derived item whose
        /// pseudostate kind is one of the four listed. Every other pairing returns true.
        /// </summary>
        private bool SpecialProcessIsAllowInserterShape(
            DataItem lineItem,
            DataItem dataItem,
            IElement element
        )
        {
            if (
                CustomizationExtend.IsGeneralizationFrom(
                    lineItem.SchemaId,
                    CustomizationExtend.ToSchemaId(
                        "Transition",
                        SchemaOrigin.BasedOn
                    )
                )
                && CustomizationExtend.IsGeneralizationFrom(
                    dataItem.SchemaId,
                    CustomizationExtend.ToSchemaId(
                        "Pseudostate",
                        SchemaOrigin.BasedOn
                    )
                )
            )
            {
                // The kind is read as a string and matched exactly, so any other kind, or an empty
                // value, falls through to true.
                string pseudostateType =
                    ExtendMethodService.GetPseudostateType(dataItem);
                if (pseudostateType == "ExitPoint" ||
                    pseudostateType == "EntryPoint" ||
                    pseudostateType == "ShallowHistory" ||
                    pseudostateType == "DeepHistory")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 元素重新Attach到父元素上时，处理元素的层结构关系
        /// </summary>
        private bool TryChangeOwnerByAttach(DataItem childData,DataItem parentData,out string newOwnerId)
        {
            // Every branch that sets no owner still returns true with this empty id. Examples are
            // a swimlane diagram with no Region child, or a Class parent with a non-UseCase child.
            newOwnerId = string.Empty;
            //泳道
            if (DiagramObject.BaseType == UMLDiagramType.Swimlane || DiagramObject.BaseType == UMLDiagramType.Timing)
            {
                // The diagram type is checked before the parent's schema, so on swimlane and
                // timing diagrams the parent is ignored. The first Region child of the current
                // mapset's owner becomes the new owner, if the data item service is available.
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service))
                {
                    var regions = service.GetChildDataBySchemaId(CurrentMapsetModel.OwnerId, CustomizationExtend.ToSchemaId("Region", SchemaOrigin.BasedOn));
                    if (regions != null && regions.Count > 0)
                    {
                        newOwnerId = regions[0].Id;
                    }
                }
            }
            //消息
            else if (CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Message", SchemaOrigin.BasedOn)))
            {
                // Attaching to a message makes the child a sibling of the message under the
                // message's owner.
                newOwnerId = parentData.OwnerId;
            }
            //泳道--状态机区块/活动区块
            else if(CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Region", SchemaOrigin.BasedOn)))
            {
                // For a Region parent the new owner is two levels up: the owner of the region's
                // owner. If the region's owner cannot be found, the id stays empty.
                if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, parentData.OwnerId, out DataItem regionOwner))
                {
                    newOwnerId= regionOwner.OwnerId;
                }
            }
            //活动分区不允许
            else if (CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("ActivityPartition", SchemaOrigin.BasedOn))
                || CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("InterruptibleActivityRegion", SchemaOrigin.BasedOn)))
            {
                // Returning false here leaves newOwnerId empty, which refuses the attach.
                return false;
            }
            //用例中对主题的引用
            else if (CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Class", SchemaOrigin.BasedOn)))
            {
                // Only UseCase children of a Class parent are re-owned. Their subject link is
                // cleared on both sides before the move.
                if (CustomizationExtend.IsGeneralizationFrom(childData.SchemaId, CustomizationExtend.ToSchemaId("UseCase", SchemaOrigin.BasedOn)))
                {
                    if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, childData, "subject", out var subjectProperty))
                    {
                        // The child's subject property is emptied, then the property row is
                        // refreshed so the visible property grid shows the cleared value.
                        childData.TrySetDataPropertyValueBy(subjectProperty.SchemaId, "");
                        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(subjectProperty.SchemaId, null);
                    }
                    if (ExtendMethodService.TryGetDataProperty(parentData, "useCase", out var parentUseCaseProperty))
                    {
                        // The parent's useCase property holds ids joined by ";". For example,
                        // "a;b;c" with child b becomes "a;c". Remove drops only the first matching
                        // id.
                        var useCases = parentUseCaseProperty.Value.ToListBySplit(";").ToList();
                        useCases.Remove(childData.Id);
                        ExtendMethodService.TrySetDataPropertyValue(parentData, "useCase", string.Join(";", useCases));
                    }
                    newOwnerId = CurrentMapsetModel.OwnerId;   //将Attach到主题线上的用例，移动到主题视图下
                }
            }
            else
            {
                // For any other parent, the element moves under the owner of the current mapset.
                newOwnerId = CurrentMapsetModel.OwnerId;
            }
            return true;
        }

        /// <summary>
        /// 核查元素是否可attach到有广义维度的原图上
        /// </summary>
        private bool IsAllowToAttach(IElement mapElement, string schemaId, IElement attachElement,DataItem attachData)
        {
            // Restricted only when the schema generalizes from Pseudostate and the map element's
            // TypeID is one of the three listed values. In that case, no other shape of the same
            // TypeID may share the same attach target. A map element that is not an IShape passes.
            if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("Pseudostate", SchemaOrigin.BasedOn)))
            {
                if (mapElement.TypeID == "10597" ||
                mapElement.TypeID == "10602" ||
                mapElement.TypeID == "10603")
                {
                    if (mapElement is IShape shape)
                    {
                        // Non-shape elements on the canvas are filtered out, so only shapes are
                        // compared.
                        var allelements = this.CurrentCanvas.GetAllElement(false);
                        List<IShape> allShapes = new List<IShape>();
                        if (allelements.Count > 0)
                        {
                            foreach (var item in allelements)
                            {
                                if (item is IShape sp)
                                {
                                    allShapes.Add(sp);
                                }
                            }
                        }
                        if (allShapes != null && allShapes.Count > 0)
                        {
                            if (attachElement == null)
                            {
                                // With no attach target, the shape is refused if another shape of
                                // the same type is also unattached (empty AttachID). The shape
                                // itself is excluded by ID. For example, two free shapes of the
                                // same type give false.
                                return allShapes.FirstOrDefault(o => o.TypeID == shape.TypeID && string.IsNullOrEmpty(o.AttachID) && o.ID != shape.ID) == null;
                            }
                            // With an attach target, the shape is refused if another shape of the
                            // same type is already attached to that target's ID.
                            return allShapes.FirstOrDefault(o => o.TypeID == shape.TypeID && o.AttachID == attachElement.ID && o.ID != shape.ID) == null;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 核查元素是否可attach到有广义维度的原图上
        /// </summary>
        private bool IsAllowToAttach(string schemaId,string eleId,string typeId, IElement attachElement, DataItem attachData)
        {
            // Applies the same rule as the overload above, but takes the element id and type id as
            // strings, so no IShape is needed.
            if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("Pseudostate", SchemaOrigin.BasedOn)))
            {
                if (typeId == "10597" ||
                typeId == "10602" ||
                typeId == "10603")
                {
                    var allelements = this.CurrentCanvas.GetAllElement(false);
                    List<IShape> allShapes = new List<IShape>();
                    if (allelements.Count > 0)
                    {
                        foreach (var item in allelements)
                        {
                            if (item is IShape sp)
                            {
                                allShapes.Add(sp);
                            }
                        }
                    }
                    if (allShapes != null && allShapes.Count > 0)
                    {
                        if (attachElement == null)
                        {
                            // An unattached shape of the same type, other than eleId, blocks the
                            // attach.
                            return allShapes.FirstOrDefault(o => o.TypeID == typeId && string.IsNullOrEmpty(o.AttachID) && o.ID != eleId) == null;
                        }
                        return allShapes.FirstOrDefault(o => o.TypeID == typeId && o.AttachID == attachElement.ID && o.ID != eleId) == null;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one PropertyItem per child and sends them all in one Add refresh of the element's
        /// subordinate components. A null or empty list does nothing. A child whose map type cannot
        /// be resolved is left out, and the refresh still runs even if every child was left out.
        /// </summary>
        private void AddPin(IElement element, List<DataItem> children)
        {
            if (children != null && children.Count > 0)
            {
                List<PropertyItem> items = new List<PropertyItem>();
                foreach (var child in children)
                {
                    string shape_stereotype_id = string.Empty;
                    string location = string.Empty;
                    if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, child.SchemaId, out CustomizationItem childCustomization))
                    {
                        // The template mapping cache is tried first. Otherwise the map type comes
                        // from the symbol style whose Id equals the child's first customization
                        // target. Both are attempted only when a customization item exists for the
                        // child's schema.
                        if (MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(child.SchemaId, out string shapeMapType))
                        {
                            shape_stereotype_id = shapeMapType;
                        }
                        else
                        {
                            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, child.SchemaId, out CustomizationItem custom))
                            {
                                SymbolStylesItem sym = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => { return o.Id == custom.CustomizationTarget[0]; });
                                if (sym != null)
                                    shape_stereotype_id = sym.MapTemplate.MapType;
                            }
                        }
                    }
                    // OutputPin-derived children get location "2" and every other child gets "1".
                    // This location is passed as the PropertyItem's second argument.
                    if (CustomizationExtend.IsGeneralizationFrom(child.SchemaId, CustomizationExtend.ToSchemaId("OutputPin", SchemaOrigin.BasedOn)))
                    {
                        location = "2";
                    }
                    else
                    {
                        location = "1";
                    }

                    if (!string.IsNullOrEmpty(shape_stereotype_id))
                    {
                        // The child's Id ties the subordinate component to the pin's data item,
                        // and its map caption is used as the label.
                        items.Add(new PropertyItem(child.Id, location, "", child.GetCaptionOfMapElement()) { TypeID = shape_stereotype_id });
                    }

                }
                element.RefreshMapElement(MapRefreshFirstType.SubordinateComponent, MapRefreshSecondType.Add, items.ToArray());
            }
        }

        /// <param name="element">端口承载的容器元素</param>
        /// <param name="paramters">端参数</param>
        /// <param name="ownerItem">属主元素</param>
        private void ConvertToPinsBy(IElement element, List<DataItem> paramters, DataItem ownerItem)
        {
            // For each parameter, reads its direction and type, then creates pins under ownerItem.
            // "inout" yields both an input and an output pin, "in" yields an input pin, and any
            // other direction value yields an output pin. Each pin is linked to its parameter and
            // registered before the pins are drawn on element.
            if (paramters == null || paramters.Count == 0)
            {
                return;
            }
            List<DataItem> activePins = new List<DataItem>();
            foreach (var para in paramters)
            {
                // The direction defaults to "in" when the property service or the direction
                // property is missing, so such parameters become input pins.
                string direction = "in";
                string type = string.Empty;
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var service))
                {
                    var directionProperty = service.GetDataPropertyBy(para, "direction");
                    if (directionProperty != null)
                    {
                        direction = directionProperty.Value;
                    }

                    var typeProperty = service.GetDataPropertyBy(para, "type");
                    if (typeProperty != null)
                    {
                        type = typeProperty.Value;
                    }
                }

                // A parameter with no package owner is skipped entirely. The equalRef relations
                // are stored in that package, not in ownerItem.
                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, para.OwnerId, out var package))
                {
                    if (direction == "inout")
                    {
                        DataItem input = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("InputPin", SchemaOrigin.BasedOn), ownerItem.Id);
                        if (input != null)
                        {
                            // The equalRef relation runs from the parameter (source) to the new
                            // pin (target). The pin also copies the parameter's value and type,
                            // then is added to the model and to the product tree.
                            DataRelation dataRelation = new DataRelation() { SourceId = para.Id, TargetId = input.Id, RelationType = "equalRef" };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dataRelation);
                            input.Value = para.Value;
                            input.TrySetDataPropertyValue("type",type);
                            AddNewData(input, ownerItem.Id);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(input,TreeOperate.Add);
                            activePins.Add(input);
                        }
                        // For "inout" the output pin is created independently, so a failed input
                        // creation does not stop the output pin.
                        DataItem output = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("OutputPin", SchemaOrigin.BasedOn), ownerItem.Id);
                        if (output != null)
                        {
                            DataRelation dataRelation = new DataRelation() { SourceId = para.Id, TargetId = output.Id, RelationType = "equalRef" };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dataRelation);
                            output.Value = para.Value;
                            output.TrySetDataPropertyValue("type", type);
                            AddNewData(output, ownerItem.Id);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(output, TreeOperate.Add);
                            activePins.Add(output);
                        }
                    }
                    else if (direction == "in")
                    {
                        DataItem input = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("InputPin", SchemaOrigin.BasedOn), ownerItem.Id);
                        if (input != null)
                        {
                            DataRelation dataRelation = new DataRelation() { SourceId = para.Id, TargetId = input.Id, RelationType = "equalRef" };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dataRelation);
                            input.Value = para.Value;
                            input.TrySetDataPropertyValue("type", type);
                            AddNewData(input, ownerItem.Id);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(input, TreeOperate.Add);
                            activePins.Add(input);
                        }
                    }
                    else
                    {
                        // This branch catches every direction other than "in" and "inout",
                        // including empty or unexpected values.
                        DataItem output = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("OutputPin", SchemaOrigin.BasedOn), ownerItem.Id);
                        if (output != null)
                        {
                            DataRelation dataRelation = new DataRelation() { SourceId = para.Id, TargetId = output.Id, RelationType = "equalRef" };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dataRelation);
                            output.Value = para.Value;
                            output.TrySetDataPropertyValue("type", type);
                            AddNewData(output, ownerItem.Id);
                            ProductTreeServiceProxyer.Instance().AddTreeNode(output, TreeOperate.Add);
                            activePins.Add(output);
                        }

                    }
                }
            }
            // AddPin runs once with all pins from every parameter, and only if at least one pin
            // was created.
            if (activePins.Count > 0)
            {
                AddPin(element, activePins);
            }
        }

    }
}
