/*
 * Maps model data to diagram elements and back for a modeling design view, working through the
 * shared CurrentWork model store, the diagram's toolbar configuration and the current canvas. Pins
 * can be converted into parameters or owned items that keep an equalRef relation to the original
 * pin. Several lookups resolve which diagram map type, and so which symbol, a schema or data item
 * gets. They try toolbar buttons first, then project symbol styles, then the map template mapping
 * cache. For sequence diagrams, each activation bar gets a BehaviorExecutionSpecification whose
 * start and finish point either at message events or at newly created
 * ExecutionOccurrenceSpecifications.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Modelib.Common;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.Word;
using static MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message;
using MelveRel.Collaboration.Model;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Avalonia.Input;
using static GARVELIO.MelveRel.Extend.ExtendMethodService;
using MelveRel.Controls.TreeMap;
using DynamicData.Alias;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 建模设计
    /// </summary>
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// 引脚转换为参数
        /// </summary>
        /// <param name="actionItem"></param>
        /// <param name="relevanceData"></param>
        /// <param name="children"></param>
        private void PinConvertToParameter(DataItem actionItem, DataItem relevanceData, List<DataItem> children)
        {
            // Returns silently when either item is null; children is iterated without a null
            // check, so it must be a non-null list.
            if (relevanceData == null || actionItem == null)
                return;

            // schemaId stays empty unless the action generalizes from CallBehaviorAction. In that
            // case every pin becomes a Parameter and the Parameter-only branch below runs.
            string schemaId = string.Empty;
            if (actionItem.SchemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId()))
                schemaId = "Parameter".ToSchemaId();

            foreach (var child in children)
            {
                // The package owner of relevanceData is looked up for each child; without one the
                // child is skipped entirely, because the owner is needed to store the equalRef
                // relation.
                if (!CurrentWork.TryGetPackageOwner(relevanceData.OwnerId, out BusinessModel owadl))
                    continue;

                // Direction defaults to "in", and only OutputPin-derived children become "out", so
                // an InputPin or any other pin kind yields "in".
                string direction = "in";
                if (child.SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId()))
                    direction = "out";

                // The new item is owned by relevanceData and takes the pin's Value as its value.
                // Direction is written after the defaults are filled, so it is the last value set.
                // The item is then stored and shown in the product tree.
                DataItem pinData = CurrentWork.CreateInstance(schemaId, relevanceData.Id);
                pinData.Value = child.Value;
                FillDefaultPropertyBy(pinData, null);
                ExtendMethodService.TrySetDataPropertyValue(pinData, "direction", direction);
                AddNewData(pinData, relevanceData.Id);
                ProductTreeServiceProxyer.Instance().AddTreeNode(pinData);

                if (schemaId == "Parameter".ToSchemaId())
                {
                    // When the owner is an Activity, an ActivityParameterNode with the pin's value
                    // is also created, and its parameter property is pointed at the new Parameter.
                    if (relevanceData.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
                    {
                        DataItem apn = DataCreationService.GetService<INonRelationalDataCreation>("ActivityParameterNode".ToSchemaId()).CreateNew(relevanceData.Id, child.Value);
                        if (apn is not null)
                            ExtendMethodService.TrySetDataPropertyValue(apn, "parameter", pinData.Id);
                    }
                    // Refreshes the original pin's tree node once it has a Parameter counterpart.
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(child);
                }

                //建立等效
                DataRelation equalRef = new DataRelation() { SourceId = pinData.Id, TargetId = child.Id, RelationType = "equalRef" };
                // The equalRef relation from the new item to the pin is stored under the owner
                // package, and the owner's tree node is refreshed after each child.
                CurrentWork.AddNew(owadl.Id, equalRef);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(relevanceData);
            }
        }

        /// <summary>
        /// 添加新数据
        /// </summary>
        /// <param name="dataItem"></param>
        private void AddNewData(DataItem dataItem, string ownerId)
        {
            // Without a package owner for ownerId, nothing is stored.
            if (!CurrentWork.TryGetPackageOwner(ownerId, out BusinessModel businessModel))
                return;

            // Routes by data type. 制品 is converted to a business model and added without an owner
            // id. _图 is transformed into a MapSetModel under the owner package. Anything else is
            // added directly under that package.
            if (dataItem.GetDataType() == EnumDataType.制品)
                CurrentWork.AddNew(dataItem.TransformBusinessModel());
            else if (dataItem.GetDataType() == EnumDataType._图)
            {
                MapSetModel mapSet = dataItem.Transform();
                CurrentWork.AddNew(businessModel.Id, mapSet);
            }
            else
                CurrentWork.AddNew(businessModel.Id, dataItem);
        }

        /// <summary>
        /// 根据模式名称获取元素类型
        /// </summary>
        /// <param name="schemaId"></param>
        /// <returns></returns>
        private string GetMapTypeBySchemaId(string schemaId, DataItem dataItem = null)
        {
            // Resolution order: customized schemas are matched against toolbar buttons and then
            // against the symbol style of the first customization target. After that comes the
            // mapping cache, and finally the symbol style of the inherent metaclass. An empty
            // string means nothing matched.
            if (CurrentWork.TryGetCustomizationItem(schemaId, out CustomizationItem custom))
            {
                foreach (var group in DiagramObject.ToolBarConfiguration.ToolBarGroups)
                {
                    foreach (var button in group.ToolBarButtons)
                    {
                        // Buttons without stereotypes match when their metaclass equals the first
                        // customization target. Buttons with stereotypes match when their list
                        // contains that target.
                        if (button.Stereotypes is null)
                        {
                            if (custom.CustomizationTarget[0] != button.MetaClass)
                                continue;

                            // Map type 10000 is returned only when dataItem's id resolves to
                            // schema data. Otherwise the scan moves on, which includes the case
                            // where dataItem is null.
                            if (button.MapType == "10000")
                            {
                                if (!CurrentWork.TryGetSchemaDataBy(dataItem?.Id, out SchemaDataItem childItem))
                                    continue;
                                return button.MapType;
                            }
                            // Map type 998 is always skipped here.
                            if (button.MapType == "998")
                                continue;
                            // Pseudostate buttons also require the button's default for the given
                            // property to equal the data item's current value of it. A button
                            // lacking that default, or an item lacking the property, is skipped,
                            // so Pseudostate buttons sharing one metaclass are told apart by this
                            // value.
                            if (button.MetaClass == "Pseudostate".ToStereotypeId())
                            {
                                var defaultValue = button.ToolBarDefaultValues.Find(o => o.PropertyId == "acbfe9c9-7f0d-4ec9-c306-4e58a7c52ceb");
                                if (defaultValue is not null && CurrentWork.TryGetDataProperty(dataItem, defaultValue.PropertyId, out DataProperty dp))
                                {
                                    if (defaultValue.DefaultValue != dp?.Value)
                                        continue;
                                    return button.MapType;
                                }
                                continue;
                            }
                            return button.MapType;
                        }
                        else
                        {
                            if (button.Stereotypes.Contains(custom.CustomizationTarget[0]))
                                return button.MapType;
                        }
                    }
                }

                // Reached only when no toolbar button matched the customization.
                SymbolStylesItem ssi = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == custom.CustomizationTarget[0]);
                if (ssi is not null)
                    return ssi.MapTemplate.MapType;
            }

            //UI基础支撑
            if (MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(schemaId, out string mapType))
            {
                return mapType;
            }
            else if (CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out SchemaDataItem metaClassItem, out SchemaDataItem[] stereotypeItems) && metaClassItem != null)
            {
                // Reached only when the mapping cache has no entry; the symbol style is keyed by
                // the inherent metaclass id.
                SymbolStylesItem ssi = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == metaClassItem.Id);
                if (ssi is not null)
                    return ssi.MapTemplate.MapType;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reports whether the schema has a dedicated style. Unlike GetMapTypeBySchemaId, plain
        /// metaclass buttons and the inherent-metaclass fallback do not count. Only stereotyped
        /// buttons, a symbol style for the customization target, or a mapping cache entry make it
        /// true.
        /// </summary>
        private bool IsExistSpecifiedStyle(string schemaId)
        {
            if (CurrentWork.TryGetCustomizationItem(schemaId, out CustomizationItem custom))
            {
                foreach (var group in DiagramObject.ToolBarConfiguration.ToolBarGroups)
                {
                    foreach (var button in group.ToolBarButtons)
                    {
                        if (button.Stereotypes is not null && button.Stereotypes.Contains(custom.CustomizationTarget[0]))
                            return true;
                    }
                }

                SymbolStylesItem ssi = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == custom.CustomizationTarget[0]);
                if (ssi is not null)
                    return true;
            }

            if (MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(schemaId, out string mapType))
                return true;
            return false;
        }

        private string GetMapTypeByDataItem(DataItem dataItem)
        {
            // Uses the item's actual metaclass and stereotype rather than its schema's
            // customization.
            if (CurrentWork.TryGetActualMetaClassAndStereotype(dataItem.Id, out _, out string metaclass, out string stereotypeId))
            {
                foreach (var group in DiagramObject.ToolBarConfiguration.ToolBarGroups)
                {
                    foreach (var button in group.ToolBarButtons)
                    {
                        // Unstereotyped buttons match on metaclass alone, while stereotyped ones
                        // need both metaclass and stereotype. Buttons are scanned in order, so an
                        // earlier unstereotyped button with the same metaclass wins over a later
                        // stereotyped one.
                        if (button.Stereotypes is null)
                        {
                            if (metaclass != button.MetaClass)
                                continue;
                            return button.MapType;
                        }
                        else
                        {
                            if (metaclass == button.MetaClass && button.Stereotypes.Contains(stereotypeId))
                                return button.MapType;
                        }
                    }
                }

                // The symbol style key prefers the stereotype: with metaclass "Class" and a
                // non-empty stereotypeId, the lookup uses stereotypeId.
                string key = metaclass;
                if (!string.IsNullOrEmpty(stereotypeId))
                    key = stereotypeId;
                SymbolStylesItem ssi = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == key);
                if (ssi is not null)
                    return ssi.MapTemplate.MapType;
            }

            // The cache is consulted by schema id even when the metaclass lookup fails.
            if (MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(dataItem.SchemaId, out string mapType))  //UI 基础支撑
                return mapType;
            return string.Empty;
        }

        /// <summary>
        /// 获取连线目标容器约束列表
        /// </summary>
        /// <param name="lineSchemaId"></param>
        /// <returns></returns>
        private List<string> GetConnectionConstraintsOfTargetEnd(string lineSchemaId)
        {
            // Returns null when the line schema has no customization or no TypesForTarget;
            // otherwise it returns a new list built from those types.
            if (CurrentWork.TryGetCustomizationItem(lineSchemaId, out CustomizationItem custom))
                return custom.TypesForTarget?.ToList();
            return null;
        }

        /// <summary>
        /// 自动创建行为规则
        /// </summary>
        private void AutoCreateExecutionSpecification()
        {
            EnableExecutionSpecification = true;
            // Activation elements are picked from all canvas elements by type ids 2415, 2434 and
            // 2435, and each one is cast to Activation below.
            var acitvationList = CurrentCanvas.GetAllElement(false).FindAll(o => o.TypeID == "2415" || o.TypeID == "2434" || o.TypeID == "2435");
            foreach (var acitvation in acitvationList)
            {
                // One BehaviorExecutionSpecification is created per activation, owned by the owner
                // of the current mapset model.
                var besData = DataCreationService.GetService<INonRelationalDataCreation>("BehaviorExecutionSpecification".ToSchemaId()).CreateNew((CurrentMapsetModel as DataProperty).OwnerId, "");

                //创建消息所需的BehaviorExecutionSpecification
                if (CurrentWork.TryGetPackageOwner(besData.Id, out BusinessModel bm))
                {
                    // The relation from the new specification to the activation element's id ties
                    // the model item to the drawn bar.
                    var relation = new DataRelation { SourceId = besData.Id, TargetId = acitvation.ID };
                    CurrentWork.AddNew(bm.Id, relation);
                }
                //所属生命线
                var lifeline = (acitvation as Activation).Lifeline;
                // covered is set only when the bar has a lifeline that resolves to a data item.
                if (lifeline is not null && ((IElement)lifeline).TryGetDataItem(out DataItem lifelineData))
                    besData.TrySetDataPropertyValue("covered", lifelineData.Id);
                // Fills the specification's start and finish from the bar's messages.
                CreateOccurrenceSpecification(besData, acitvation);
            }
        }

        /// <summary>
        /// 创建ExecutionOccurrenceSpecification
        /// </summary>
        /// <param name="besData"></param>
        /// <param name="bar"></param>
        private void CreateOccurrenceSpecification(DataItem besData, IElement bar)
        {
            // Any element that is not an Activation is ignored.
            if (!(bar is Activation activation))
                return;

            // messageHeadTail records the start case. 0 means no special message was found. 1
            // means a message ends on this bar. 2 means a self-message starts on it.
            int messageHeadTail = 0;
            Message message = null;
            var uppermosts = activation.GetUppermostMessages();
            if (uppermosts?.Count > 0)
            {
                foreach (var mess in uppermosts)
                {
                    // The first uppermost message whose end is attached to this bar wins and stops
                    // the scan.
                    if ((mess.End as IAttach).AttachElem == activation)
                    {
                        message = mess;
                        messageHeadTail = 1;
                        break;
                    }
                    else
                    {
                        // A message starting on this bar only counts when its source and target
                        // are the same element.
                        if ((mess.Start as IAttach).AttachElem == activation)
                        {
                            var sourceElement = mess.GetSourceElement();
                            var targetElement = mess.GetTargetElement();
                            if (sourceElement is not null && targetElement is not null && sourceElement.ID == targetElement.ID)
                            {
                                message = mess;
                                messageHeadTail = 2;
                                break;
                            }
                        }
                    }
                    // Without a match, message is overwritten on each pass, so after the loop it
                    // holds the last uppermost message while the code stays 0.
                    message = mess;
                }
            }

            // Cases 1 and 2 take the message's receiveEvent; case 0 creates a new
            // ExecutionOccurrenceSpecification. With no uppermost messages, start is left
            // unchanged. For example, if the bar's only top message is sent from it to another
            // lifeline, the code is 0 and a new occurrence is created.
            if (message is not null)
            {
                if (messageHeadTail == 2)
                    SetMessageOccurrenceSpecification(besData, "start", message, "receiveEvent");
                else if (messageHeadTail == 0)
                    CreateExecutionOccurrenceSpecification(besData, "start", activation.Lifeline);
                else if (messageHeadTail == 1)
                    SetMessageOccurrenceSpecification(besData, "start", message, "receiveEvent");
            }

            bool inActivationLast = true;
            Message lastMessage = null;
            if (activation.Messages?.Count > 0)
            {
                lastMessage = activation.Messages.LastOrDefault();
            }
            // Finish uses the message's sendEvent only when the bar's last message has type 10610
            // and starts from this bar; otherwise a new ExecutionOccurrenceSpecification is
            // created.
            if (lastMessage is not null && lastMessage.TypeID == "10610" && (lastMessage.Start as IAttach).AttachElem == activation)
            {
                inActivationLast = false;
            }

            if (inActivationLast)
            {
                CreateExecutionOccurrenceSpecification(besData, "finish", activation.Lifeline);
            }
            else
            {
                SetMessageOccurrenceSpecification(besData, "finish", lastMessage, "sendEvent");
            }
        }

        /// <summary>
        /// 创建OccurrenceSpecification
        /// </summary>
        private void CreateExecutionOccurrenceSpecification(DataItem besData, string propertyName, IElement lifeline)
        {
            // Does nothing when no property access service is available.
            if (!DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
                return;

            DataProperty propertyOf = propertyAccess.GetDataPropertyBy(besData, propertyName);
            // If the property already references an ExecutionOccurrenceSpecification, it is kept,
            // so repeated calls do not create duplicates.
            if (CurrentWork.TryGetDataItem(propertyOf?.Value, out DataItem dataItem))
            {
                if (dataItem.SchemaId.IsGeneralizationFrom("ExecutionOccurrenceSpecification".ToSchemaId()))
                    return;
            }

            // The new occurrence is owned by the specification, points back at it through
            // execution and covers the lifeline when one resolves. The specification's property
            // then references it.
            var controlNodeEO = DataCreationService.GetService<INonRelationalDataCreation>("ExecutionOccurrenceSpecification".ToSchemaId()).CreateNew(besData.Id, "");
            controlNodeEO.TrySetDataPropertyValue("execution", besData.Id);
            if (lifeline is not null && lifeline.TryGetDataItem(out DataItem lifelineData))
                controlNodeEO.TrySetDataPropertyValue("covered", lifelineData.Id);
            besData.TrySetDataPropertyValue(propertyName, controlNodeEO?.Id);
        }

        /// <summary>
        /// 特殊处理关联类
        /// </summary>
        /// <param name="element"></param>
        /// <param name="dataItem"></param>
        private void SpecialProcessForAssociationClass(IElement element, DataItem dataItem)
        {
            // Only shapes are refreshed. Each child owned by the data item becomes a PropertyItem
            // with its id, schema, value and caption, and all of them are pushed as one
            // property-change refresh.
            if (element is IShape shape)
            {
                if (CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> dataItems))
                {
                    List<PropertyItem> propertyItems = new();
                    foreach (var item in dataItems)
                    {
                        propertyItems.Add(new PropertyItem(item.Id, item.SchemaId, item.Value, item.GetCaptionOfAttachText()));
                    }
                    shape.RefreshMapElement(MapRefreshFirstType.Model, MapRefreshSecondType.PropertyChange, propertyItems.ToArray());
                }
            }
        }

        /// <summary>
        /// 设置消息的OccurrenceSpecification
        /// </summary>
        private void SetMessageOccurrenceSpecification(DataItem besData, string propertyName, IElement message, string messagePropertyName)
        {
            // Requires both the message's data item and the property access service.
            if (message.TryGetDataItem(out DataItem messageData) && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
            {
                DataProperty linkedQuestionItemProperty = propertyAccess.GetDataPropertyBy(besData, propertyName);
                // If the specification currently references an ExecutionOccurrenceSpecification,
                // such as one made by CreateExecutionOccurrenceSpecification, its tree node is
                // deleted before the reference is replaced.
                if (CurrentWork.TryGetDataItem(linkedQuestionItemProperty?.Value, out DataItem ownDataItem))
                {
                    if (ownDataItem.SchemaId.IsGeneralizationFrom("ExecutionOccurrenceSpecification".ToSchemaId()))
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(ownDataItem);
                }
                if (messageData.TryGetDataProperty(messagePropertyName, out DataProperty messagePropertya))
                {
                    // The specification's property is overwritten only when the message's event
                    // property has a non-empty value.
                    if (!string.IsNullOrEmpty(messagePropertya?.Value))
                        besData.TrySetDataPropertyValue(propertyName, messagePropertya?.Value);
                }
            }
        }

        /// <summary>
        /// 获取连接模型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private DataItem GetAssociationData(DataItem dataItem, string propertyName)
        {
            DataItem result = null;
            // Returns the item referenced by the property when its value is a GUID that resolves,
            // and null otherwise. For a Constraint, it follows the specification property instead:
            // a property pointing at a Constraint whose specification references item S returns S.
            if (dataItem.TryGetDataProperty(propertyName, out DataProperty elementProperty) && GeneralExtensionClass.IsGuid(elementProperty.Value) && CurrentWork.TryGetDataItem(elementProperty.Value, out DataItem data))
            {
                result = data;
                if (data.SchemaId.IsGeneralizationFrom("Constraint".ToSchemaId()) && data.TryGetDataProperty("specification", out DataProperty property) && CurrentWork.TryGetDataItem(property.Value, out DataItem apiData))
                    result = apiData;
            }
            return result;
        }
    }
}
