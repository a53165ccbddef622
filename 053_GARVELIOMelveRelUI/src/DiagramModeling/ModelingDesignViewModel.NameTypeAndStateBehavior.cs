/*
 * Links diagram elements to their types and behaviors, creating or renaming the target element
 * when needed, and builds the activity behind a state's entry, do or exit slot. Each routine first
 * writes a data property on the element, such as "type", "behavior" or a state slot, and then
 * pushes the change to the product tree, the property panel or the diagram shape through the
 * service singletons. SpecialNamingProcess parses "name:type" input and returns only the name, so
 * the caller keeps the plain name while the type link is made as a side effect.
 * CreateStateBehavior wraps its whole build in one command transaction.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Svg;
using MelveRel.Modelib.Common;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using ReactiveUI;
using System.Collections.Concurrent;
using System.Diagnostics;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.ShortcutService;
using MelveRel.Controls.TreeMap;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        #region PrivateMethod

        //管道：关联属性赋值
        private void CreatePropertyDataByAttachData(DataItem sourceData, DataItem targetData, string schemaId)
        {
            // Creates an element of the given schema under targetData, named after the source's
            // Value, and then points its "type" at the source itself. For example, a source whose
            // Value is "Engine" yields a child named "Engine" that is typed by that source.
            var targetNewData = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(targetData.Id, ((DataProperty)sourceData).Value, LogicalMark.LogicDelete);
            targetNewData.TrySetDataPropertyValue("type", sourceData.Id);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(targetNewData);
            // Called on the container, not on the new child, after the child has been created and
            // renamed in the tree.
            targetData.ModifyElementItem();
        }
        /// <summary>
        /// Types a diagram element by a constraint block taken from the tree. With
        /// isApplyStereotype false, the stereotype, tree image and format-description entry are
        /// skipped; only the type, tree name, property panel and constraint display are updated.
        /// </summary>
        private void SetDataInfoByConstraintBlock(DataItem mapData, DataItem treeData, bool isApplyStereotype = true)
        {
            if (isApplyStereotype)
            {
                // The stereotype is applied and the tree icon refreshed before the type is
                // written.
                var schemaId = "ConstraintProperty".ToStereotypeId();
                SingleApp.Instance().CurrentWork.TryApplyNewStereotype(mapData, [schemaId]);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(mapData);
            }
            
            // The tree name is refreshed after the type write, so the refresh reads the new value.
            mapData.TrySetDataPropertyValue("type", treeData.Id);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(mapData);
            mapData.ModifyElementItem();

            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(mapData);

            if (isApplyStereotype)
            {
                // Adds the type entry to the shape's format description, with its image type and
                // fixed text cleared.
                var showPropItem = new PropertyItem("", "", "10634");     //类型=>块
                showPropItem.ImgageTypeID = "";
                showPropItem.IsFormatDescrible = true;
                showPropItem.FixedText = "";
                mapData.RefreshMapElement(MapRefreshFirstType.格式描述, MapRefreshSecondType.Add, showPropItem);
            }
            
                                                                                          //只针对约束属性才显示
            if (((DataProperty)mapData).SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId(), false) && mapData.TryGetDataProperty("type", out var data))
            {
                // Reached only for elements whose schema generalizes from ConstraintProperty and
                // that hold a "type". When that type resolves to an item, its constraint is drawn
                // on the shape; the "constraint" title entry is added whether or not it resolves.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.Value, out var dataDescrible))
                {
                    mapData.ShowConstraint(dataDescrible);
                }
                var showTypePropItem = new PropertyItem("", "", "constraint");
                mapData.RefreshMapElement(MapRefreshFirstType.标题, MapRefreshSecondType.Add, showTypePropItem);
            }
            
        }
        //块：类型赋值
        private void SetDataInfoByClass(DataItem mapData, DataItem treeData)
        {
            // Unlike the constraint-block path, no stereotype, shape refresh or ModifyElementItem
            // call is made; only the type, tree name and property panel change.
            mapData.TrySetDataPropertyValue("type", treeData.Id);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(mapData);
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(mapData);
        }
        /// <summary>
        /// Handles a name typed as "name:type" or "name : type" (ASCII or full-width colon). It returns
        /// only the part before the first colon, its trailing spaces dropped, after linking or creating
        /// the type named by the trimmed text after the colon. If there is no colon,
        /// or the element is neither a Property nor a CallBehaviorAction, it returns the input
        /// unchanged.
        /// </summary>
        private string SpecialNamingProcess(DataItem dataItem, string inputName)
        {
            // Declared and then assigned as a local helper. It searches all items of the given
            // schemas and returns the Id of the first whose Value equals the name exactly, or an
            // empty string when none matches or the search fails.
            Func<string, List<string>, string> GetTargetSchemaIdByName = null;
            GetTargetSchemaIdByName = (name, schemaIds) =>
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(schemaIds.ToArray(), out var dataDescrible,false))
                {
                    var target = dataDescrible.FirstOrDefault(x => ((DataProperty)x).Value == name);
                    if (target == null)
                    {
                        return string.Empty;
                    }
                    return ((DataProperty)target).Id;
                }
                
                return string.Empty;
            };
            // Both the ASCII and the full-width colon split the input, and only the first one
            // counts, so "a:b:c" gives the name "a" and the type text "b:c".
            var index = inputName.IndexOfAny([':', '：']);
            if (index < 0)
            {
                return inputName;
            }
            // Example: for "wheel : Tire" the index is 6, so lastStr is "Tire" and the returned
            // name is "wheel".
            var lastStr = inputName.Substring(index + 1).Trim();
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false))
            {
                // Needs the owner element, whose OwnerId later hosts any new type, and the
                // element's schema properties. If either lookup fails, or no "type" schema
                // property exists, control falls to the end and the input is returned unchanged,
                // colon included.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(((DataProperty)dataItem).OwnerId, out var dataTypeItem) && SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(((DataProperty)dataItem).Id, out var typePropItems))
                {
                    var typeProp = typePropItems.Find(o => o.Name == "type");
                    if (typeProp != null)
                    {
                        // Only items of the schemas allowed for the "type" control are searched,
                        // so a same-named element of another kind is not picked.
                        var schemas = GetFilterSchemaIds(typeProp.Control.DataSourceType, typeProp.Name);
                        var targetId = GetTargetSchemaIdByName(lastStr, schemas);
                        if (string.IsNullOrEmpty(targetId))
                        {
                            var sid = string.Empty;
                            // When no match exists but the current type is a Structure-style tree
                            // node, that type is renamed to the typed text instead of a new one
                            // being created. The rename and tree update are skipped when the name
                            // already matches.
                            var isTypeHasValue = dataItem.TryGetDataProperty("type", out var classProp);
                            if (isTypeHasValue
                                && SingleApp.Instance().CurrentWork.TryGetDataItem(classProp.Value, out var classItem)
                                && DataService.ProductTreeServiceProxyer.Instance().GetTreeNodeStyleBy(classItem.Id) == TreeNodeStyle.Structure)
                            {
                                if (((DataProperty)classItem).Value != lastStr)
                                {
                                    ((DataProperty)classItem).Value = lastStr;
                                
                                    DataService.ProductTreeServiceProxyer.Instance().ModifyTreeNode(classItem);
                                }
                                return inputName.Substring(0,index).TrimEnd(); 
                            }
                            else
                            {
                                // Otherwise a new type is created, and its schema is chosen by the
                                // first matching branch below, defaulting to Class. For example, a
                                // PartProperty gets a Block and a ValueProperty gets a ValueType.
                                // The specific port kinds are tested before the generic Port.
                                sid = "Class".ToSchemaId();
                                if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("PartProperty".ToSchemaId(), false) 
                                    || ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ReferenceProperty".ToSchemaId(), false) 
                                    || ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ParticipantProperty".ToSchemaId(), false)
                                    || ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("BoundReference".ToSchemaId(), false)
                                    || ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ClassifierBehaviorProperty".ToSchemaId(), false)
                                    || ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId(), false)
                                    || ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("FullPort".ToSchemaId(), false))
                                {
                                    sid = "Block".ToSchemaId();
                                }
                                else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ValueProperty".ToSchemaId(), false)
                                         || ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ConstraintParameter".ToSchemaId(), false))
                                { 
                                    sid = "ValueType".ToSchemaId();
                                }
                                else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId(), false))
                                {
                                    sid = "ConstraintBlock".ToSchemaId();
                                }
                                else if(((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("FlowProperty".ToSchemaId(), false))
                                {
                                    sid = "Signal".ToSchemaId();
                                }
                                else if(((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ProxyPort".ToSchemaId(), false))
                                {
                                    sid = "InterfaceBlock".ToSchemaId();
                                }
                                else if(((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Port".ToSchemaId(), false) && SingleApp.Instance().CurrentWork.GetDomainCategoryBy(((DataProperty)dataTypeItem).SchemaId) != SchemaOrigin.SysML)
                                {
                                    sid = "Block".ToSchemaId();
                                }
                                // The new type is created beside the owner, under the owner's own
                                // parent, and is named with the text after the colon.
                                targetId=DataCreationService.GetService<INonRelationalDataCreation>(sid).CreateNew(dataTypeItem.OwnerId, lastStr,LogicalMark.LogicDelete).Id;
                            }
                        }
                        // Written also when an existing type was found by name, which replaces any
                        // earlier type link.
                        dataItem.TrySetDataPropertyValue("type", targetId);
                        return inputName.Substring(0,index).TrimEnd();
                    }
                }
            }
            else  if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId(), false))
            {
                // A call action needs an enclosing activity id; when GetActiveOfOwnerId returns
                // empty, nothing is linked and the input comes back unchanged.
                var activeId = GetActiveOfOwnerId(dataItem);
                if (!string.IsNullOrEmpty(activeId))
                {
                    // Only Activity items are searched by name here.
                    var targetId = GetTargetSchemaIdByName(lastStr, ["Activity".ToSchemaId()]);
                    
                    if (string.IsNullOrEmpty(targetId))
                    {
                        // Mirrors the property case: an existing Structure-style behavior is
                        // renamed in place, and the method returns without touching the link.
                        var isBehaviorHasValue = dataItem.TryGetDataProperty("behavior", out var behaviorProp);
                        if (isBehaviorHasValue
                            && SingleApp.Instance().CurrentWork.TryGetDataItem(behaviorProp.Value, out var behaviorItem)
                            && DataService.ProductTreeServiceProxyer.Instance().GetTreeNodeStyleBy(behaviorItem.Id) == TreeNodeStyle.Structure)
                        {
                            if (((DataProperty)behaviorItem).Value != lastStr)
                            {
                                ((DataProperty)behaviorItem).Value = lastStr;
                            
                                DataService.ProductTreeServiceProxyer.Instance().ModifyTreeNode(behaviorItem);
                            }
                            return inputName.Substring(0,index).TrimEnd();
                        }
                        // A new Activity is created under the enclosing activity id. The action's
                        // child elements of general schema Pin are then passed with it to
                        // PinConvertToParameter.
                        var behaviorAction = DataCreationService.GetService<INonRelationalDataCreation>("Activity".ToSchemaId()).CreateNew(activeId, lastStr,LogicalMark.LogicDelete);
                        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                        {
                            var pins = dataItemAccess.GetChildDataItemsByGeneralSchemaId((((DataProperty)dataItem).Id), "Pin".ToSchemaId());
                            PinConvertToParameter(dataItem, behaviorAction, pins);
                        }
                        targetId = ((DataProperty)behaviorAction).Id;
                    }
                    // When the action already points at the target, no write or trigger runs. If
                    // the action had no behavior value, typeProp may be null, so the schema lookup
                    // falls back to the name "behavior" and the trigger receives an empty old
                    // value.
                    if (dataItem.TryGetDataProperty("behavior", out var typeProp) && typeProp.Value == targetId)
                    {
                        return inputName.Substring(0,index).TrimEnd();
                    }
                    else if(SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(typeProp?.SchemaId ?? "behavior", out var schemaPropertyItem))
                    {
                        dataItem.TrySetDataPropertyValue("behavior", targetId);
                        DataService.ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                        // The trigger receives both the new and the previous behavior id.
                        PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(dataItem, schemaPropertyItem, targetId,typeProp?.Value ?? "");
                    }
                    return inputName.Substring(0,index).TrimEnd();
                }
            }
            // Reached for elements that are neither Property nor CallBehaviorAction, and whenever
            // a required lookup above fails.
            return inputName;
        }

        /// <summary>
        /// async void, so callers cannot await it; it runs synchronously up to the confirmation
        /// dialog. propertyName is matched against "entry", "doActivity" and "exit", and any other
        /// name keeps the Entry defaults.
        /// </summary>
        private async void CreateStateBehavior(DataItem stateItem, DataItem Behavior,string propertyName)
        {
            try
            {
                // The transaction opens before the confirmation dialog and closes only in finally.
                // It therefore stays open while the dialog waits, and it is still closed on a No
                // answer, on the null-creation return and on exceptions.
                WholeCommandService.Instance().BeginTransactionCommandSet("线上创建信息流");
                
                MapRefreshFirstType behaviorType = MapRefreshFirstType.Entry;
                string prefix = "入口行为"; 
                switch (propertyName)
                {
                    case "entry" :
                        behaviorType = MapRefreshFirstType.Entry;
                        prefix = "入口行为";
                        break;
                    case "doActivity" :
                        behaviorType = MapRefreshFirstType.DoActivity;
                        prefix = "运行活动";
                        break;
                    case "exit" :
                        behaviorType = MapRefreshFirstType.Exit;
                        prefix = "出口行为";
                        break;
                } 
                // An existing behavior in this slot is confirmed with the user and then deleted
                // from the tree before the replacement is built. Answering No leaves everything as
                // it was.
                if (stateItem.TryGetDataProperty(propertyName, out var classProp) && SingleApp.Instance().CurrentWork.TryGetDataItem(classProp.Value, out var dataActivity) )
                {
                    if (await SysMessageBox.Show(prefix + "已设定好，之后将予以更改。你想要继续吗？", "询问", SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question) == SysDialogResult.No)
                    {
                        return;
                    }
                    DataService.ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataActivity,TreeOperate.Delete);
                }
                
                // The new Activity is owned by the state and named after the chosen behavior; if
                // creation returns null, the method stops.
                var newActiveProp =
                    DataCreationService.GetService<INonRelationalDataCreation>("Activity".ToSchemaId()).CreateNew(stateItem.Id,
                        ((DataProperty)Behavior).Value,LogicalMark.LogicDelete);
                if(newActiveProp == null){return;}
                
                // The string passed to GetService selects the diagramming creation service for the
                // new activity's diagram, and the diagram's tree node is added next.
                var newActiveData = DataCreationService.GetService<IDiagramingDataCreation>("f63310fe-6e01-4095-8e30-d8af644ba312").CreateXmiNew(newActiveProp.Id, "", "");
                ProductTreeServiceProxyer.Instance().AddTreeNode(newActiveData,TreeOperate.CreateNew);   //创建默认绘图空间
                // The activity body is a fixed chain: an initial node, a call action that will
                // invoke the chosen behavior, and a final node, joined by two control flows in
                // that order.
                var initialNode =
                    DataCreationService.GetService<INonRelationalDataCreation>("InitialNode".ToSchemaId()).CreateNew(newActiveProp.Id, "",LogicalMark.LogicDelete);
                var actionOrCall = DataCreationService.GetService<INonRelationalDataCreation>("CallBehaviorAction".ToSchemaId()).CreateNew(newActiveProp.Id,"",LogicalMark.LogicDelete);
                var finalNode = DataCreationService.GetService<INonRelationalDataCreation>("ActivityFinalNode".ToSchemaId()).CreateNew(newActiveProp.Id, "",LogicalMark.LogicDelete);
                
                var flow1Data = DataCreationService.GetService<IRelationalDataCreation>("ControlFlow".ToSchemaId()).CreateNew(newActiveProp.Id, initialNode.Id, actionOrCall.Id);
                var flow2Data = DataCreationService.GetService<IRelationalDataCreation>("ControlFlow".ToSchemaId()).CreateNew(newActiveProp.Id, actionOrCall.Id, finalNode.Id);

                // Shapes are placed only when the new diagram's map set is found; otherwise the
                // model elements exist without drawn shapes. Flows are drawn between the returned
                // node shapes, and a missing shape passes a null end id.
                if (SingleApp.Instance().CurrentWork.TryGetMapSet(((DataProperty)newActiveData).Id, out var ms))
                {
                    var rank1 = DataService.StateBehaviorService.Instance().InitialNode(((DataProperty)initialNode).Id, ms);
                    var rank2 = DataService.StateBehaviorService.Instance().BehaviorAction(((DataProperty)actionOrCall).Id, ms);
                    var rank3 =  DataService.StateBehaviorService.Instance().FinalNode(((DataProperty)finalNode).Id, ms);
                    DataService.StateBehaviorService.Instance().FirstControlFlow(flow1Data, ms, rank1?.Id, rank2?.Id);
                    DataService.StateBehaviorService.Instance().LastControlFlow(flow2Data, ms, rank2?.Id, rank3?.Id);
                }
                                
                // The call action is linked to the chosen behavior, and the trigger is given an
                // empty old value because the action is new.
                actionOrCall.TrySetDataPropertyValue("behavior", ((DataProperty)Behavior).Id);
                if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy("behavior",
                        out var schemaPropertyItem))
                {
                    PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(actionOrCall,
                        schemaPropertyItem, ((DataProperty)Behavior).Id,"");
                }
                
                // Last, the state's slot points at the new activity, and its shape gets a line of
                // the form label/name. For a behavior named "Drive", the line is the slot label
                // followed by "/Drive".
                stateItem.TrySetDataPropertyValue(propertyName, ((DataProperty)newActiveProp).Id);
                stateItem.RefreshMapElement(behaviorType, MapRefreshSecondType.Add,
                    new PropertyItem(((DataProperty)newActiveProp).Id, ((DataProperty)newActiveProp).Value,
                        $"{prefix.ToLanguageString()}/{((DataProperty)newActiveProp).Value}"));
            }
            finally
            {
                WholeCommandService.Instance().EndTransactionCommandSet(); 
            }
        }
        #endregion

    }
}
