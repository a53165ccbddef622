/*
 * Updates the model after one end of a diagram line is reattached, choosing the work by the line
 * element's schema generalization in an else-if chain, so only the first matching kind is handled.
 * For associations, the end properties reached through createRef links are re-named, re-typed,
 * re-stereotyped or re-owned to fit the new end element, and the diagram end label and product
 * tree are refreshed. For extends, a changed target use case with no extension point prompts the
 * user to create one. Connectors are delegated to ConnectorLineEndChanged, exception handlers
 * recompute handlerBody, and dependencies re-own themselves under a new CollaborationUse source.
 * isSourceChanged selects which end's rules apply within each kind.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.DiagramMap.GarleRen;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Svg;
using Ursa.Controls;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.ShortcutService;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, global::GARVELIO.MelveRel.Interface.IDiagramOperate
    {
        #region 用例建模后处理
        //线两端节点变更后处理（线连接）
        private async void SpecialProcessByLineEndPointChanged(DataItem dataItem, ILine line, bool isSourceChanged)
        {
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Association".ToSchemaId()))
            {
                // Both end elements must resolve in the current work; otherwise nothing at all is
                // changed.
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem sourceData) ||
                    !SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem targetData)) return;
                if (!DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess)) return;
                // The source-side end property is the first item linked from the association by
                // createRef with role lineStart; later matches are ignored.
                var s1 = dataItemAccess.GetAssociatedDataItemBySource(((DataProperty)dataItem).Id, "createRef", "lineStart");
                if (s1?.Count > 0)
                {
                    DataItem lineStart = s1[0];
                    if (isSourceChanged)
                    {
                        // startSchemaId is the end-element kind the source-side property should
                        // have after the change.
                        var startSchemaId = string.Empty;
                        // Negative items skip the customization lookup: they get Property, or
                        // ExtensionEnd when the association is an Extension subtype.
                        if (dataItem.IsNegative())
                        {
                            startSchemaId = "Property".ToSchemaId();
                            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Extension".ToSchemaId()))
                            {
                                startSchemaId = "ExtensionEnd".ToSchemaId();
                            }
                        }
                        else if (DataAccessService.GetProxy().GetService(out ICustomizationAccess customAccess))
                        {
                            // When the target is a UseCase or Actor, the association's own schema
                            // is passed as the first lookup argument instead of the target's.
                            if (((DataProperty)targetData).SchemaId.IsGeneralizationFrom("UseCase".ToSchemaId()) || ((DataProperty)targetData).SchemaId.IsGeneralizationFrom("Actor".ToSchemaId()))
                            {
                                startSchemaId = customAccess.GetCreateEndElementByAssociation(((DataProperty)dataItem).SchemaId, ((DataProperty)sourceData).SchemaId);
                            }
                            else
                            {
                                startSchemaId = customAccess.GetCreateEndElementByAssociation(((DataProperty)targetData).SchemaId, ((DataProperty)sourceData).SchemaId);
                            }
                        }

                        // The property takes the new source's name only when that source's schema
                        // has a known domain category; otherwise its current name is kept.
                        if (SingleApp.Instance().CurrentWork.GetDomainCategoryBy(((DataProperty)sourceData).SchemaId) != SchemaOrigin.Unknown)
                        {
                            ((DataProperty)lineStart).Value = ((DataProperty)sourceData).Value;
                        }

                        // type is always pointed at the new source element, whatever branch chose
                        // the schema.
                        lineStart.TrySetDataPropertyValue("type", ((DataProperty)sourceData).Id);

                        // A stereotype is applied only when the kind differs and a customization
                        // item exists for it; the first customization target is used and the tree
                        // icon refreshed to match.
                        if (((DataProperty)lineStart).SchemaId != startSchemaId &&
                            SingleApp.Instance().CurrentWork.TryGetCustomizationItem(startSchemaId, out CustomizationItem stgarleRenizationItem))
                        {
                            SingleApp.Instance().CurrentWork.TryApplyNewStereotype(lineStart, [stgarleRenizationItem.CustomizationTarget[0]]);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(lineStart);
                        }

                        //更新可视化视图
                        var tPrefix = string.Empty;
                        // The visibility sign is shown only for a named property, so an unnamed
                        // end gets no sign.
                        var tVisibility = string.IsNullOrEmpty(((DataProperty)lineStart).Value) ? string.Empty : lineStart.GetVisibilitySign();
                        // A derived prefix needs isDerived to exist and parse as true; a missing
                        // or unparsable value leaves the prefix empty.
                        if (lineStart.TryGetDataProperty("isDerived", out DataProperty isDerived) &&
                                bool.TryParse(isDerived.Value, out bool isD) && isD)
                        {
                            tPrefix = "/";
                        }

                        // The label text is sign, prefix, then name, so a sign such as "+" on a
                        // derived end named "items" shows "+/items" at the line start.
                        dataItem.RefreshMapElement(MapRefreshFirstType.UpdateStartLabelText,
                            MapRefreshSecondType.Refresh, new PropertyItem("",
                            ((DataProperty)lineStart).Value, $"{tVisibility}{tPrefix}{((DataProperty)lineStart).Value}"));

                        // The tree name is refreshed because Value may have been replaced above.
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName([lineStart]);
                    }
                    else
                    {
                        // When the target changes, the source-side property is owned by the target
                        // element by default.
                        var srcDataId = ((DataProperty)targetData).Id;
                        // Negative items, or targets that are a UseCase or Actor, keep the
                        // property under the association itself instead.
                        if (dataItem.IsNegative())
                        {
                            srcDataId = ((DataProperty)dataItem).Id;
                        }
                        else if (((DataProperty)targetData).SchemaId.IsGeneralizationFrom("UseCase".ToSchemaId()) || ((DataProperty)targetData).SchemaId.IsGeneralizationFrom("Actor".ToSchemaId()))
                        {
                            srcDataId = ((DataProperty)dataItem).Id;
                        }

                        // Ownership is moved, and the tree node relocated, only when the owner
                        // actually differs.
                        if (((DataProperty)lineStart).OwnerId != srcDataId)
                        {
                            SingleApp.Instance().CurrentWork.SetDataItemOwnership(((DataProperty)lineStart).Id, srcDataId);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation([lineStart]);
                        }
                    }
                }

                // The target-side property is handled independently, so it is still updated when
                // no lineStart link exists.
                var s2 = dataItemAccess.GetAssociatedDataItemBySource(((DataProperty)dataItem).Id, "createRef", "lineEnd");
                if (s2?.Count > 0)
                {
                    DataItem lineEnd = s2[0];
                    if (isSourceChanged)
                    {
                        // Despite the name this holds an owner id: the new source element, or the
                        // association itself when the source is a UseCase or Actor.
                        var veryNewSchemaId = ((DataProperty)sourceData).Id;
                        if (((DataProperty)sourceData).SchemaId.IsGeneralizationFrom("UseCase".ToSchemaId()) || ((DataProperty)sourceData).SchemaId.IsGeneralizationFrom("Actor".ToSchemaId()))
                        {
                            veryNewSchemaId = ((DataProperty)dataItem).Id;
                        }

                        if (((DataProperty)lineEnd).OwnerId != veryNewSchemaId)
                        {
                            SingleApp.Instance().CurrentWork.SetDataItemOwnership(((DataProperty)lineEnd).Id, veryNewSchemaId);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation([lineEnd]);
                        }
                    }
                    else
                    {
                        // isComposite stays false when the property is missing or unparsable; it
                        // is passed to the lookup so composite ends can map to a different kind.
                        var isComposite = false;
                        var endSchemaId = string.Empty;
                        if (lineEnd.TryGetDataProperty("isComposite", out DataProperty compositeProperty))
                        {
                            bool.TryParse(compositeProperty.Value, out isComposite);
                        }

                        if (DataAccessService.GetProxy().GetService(out ICustomizationAccess endCustomAccess))
                        {
                            // Mirrors the source-side rule with roles swapped: a UseCase or Actor
                            // source makes the association's schema the first lookup argument.
                            if (((DataProperty)sourceData).SchemaId.IsGeneralizationFrom("UseCase".ToSchemaId()) || ((DataProperty)sourceData).SchemaId.IsGeneralizationFrom("Actor".ToSchemaId()))
                            {
                                endSchemaId = endCustomAccess.GetCreateEndElementByAssociation(((DataProperty)dataItem).SchemaId, ((DataProperty)targetData).SchemaId, isComposite);
                            }
                            else
                            {
                                endSchemaId = endCustomAccess.GetCreateEndElementByAssociation(((DataProperty)sourceData).SchemaId, ((DataProperty)targetData).SchemaId, isComposite);
                            }
                        }

                        // As on the source side, the name follows the new target only when its
                        // schema has a known domain category.
                        if (SingleApp.Instance().CurrentWork.GetDomainCategoryBy(((DataProperty)targetData).SchemaId) != SchemaOrigin.Unknown)
                        {
                            ((DataProperty)lineEnd).Value = ((DataProperty)targetData).Value;
                        }

                        lineEnd.TrySetDataPropertyValue("type", ((DataProperty)targetData).Id);

                        // Same stereotype rule as the source side, using the end-element kind
                        // found for the target.
                        if (((DataProperty)lineEnd).SchemaId != endSchemaId &&
                            SingleApp.Instance().CurrentWork.TryGetCustomizationItem(endSchemaId, out CustomizationItem endCustomizationItem))
                        {
                            SingleApp.Instance().CurrentWork.TryApplyNewStereotype(lineEnd, [endCustomizationItem.CustomizationTarget[0]]);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(lineEnd);
                        }

                        //更新可视化视图
                        var tPrefix = string.Empty;
                        // Built exactly like the start label, but sent as the end label text
                        // below.
                        var tVisibility = string.IsNullOrEmpty(((DataProperty)lineEnd).Value) ? string.Empty : lineEnd.GetVisibilitySign();
                        if (lineEnd.TryGetDataProperty("isDerived", out DataProperty isDerived) &&
                                bool.TryParse(isDerived.Value, out bool isD) && isD)
                        {
                            tPrefix = "/";
                        }

                        dataItem.RefreshMapElement(MapRefreshFirstType.UpdateEndLabelText,
                            MapRefreshSecondType.Refresh, new PropertyItem("",
                            ((DataProperty)lineEnd).Value, $"{tVisibility}{tPrefix}{((DataProperty)lineEnd).Value}"));

                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName([lineEnd]);
                    }
                }
            }
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Extend".ToSchemaId()))
            {
                // Only a target change matters for an extend; moving its source changes nothing
                // here.
                if (!isSourceChanged)
                {
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem targetUseCase)) return;
                    if (!DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess)) return;
                    // Only children of the new target that generalize ExtensionPoint count.
                    var targetExtensionPoints = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.TargetId, "ExtensionPoint".ToSchemaId());
                    // When the target already has extension points, extensionLocation and the
                    // label are left as they were.
                    if (targetExtensionPoints == null || targetExtensionPoints.Count == 0)
                    {
                        // The data changes wait for the user's answer to this yes/no question.
                        var tMBResult = await MessageBox.ShowAsync("用例没有扩展点，您想添加新的吗?", "询问", MessageBoxIcon.Question, MessageBoxButton.YesNo);
                        if (MessageBoxResult.Yes == tMBResult)
                        {
                            // The new point is created under the target use case; its id is stored
                            // in extensionLocation and its name shown in parentheses, for example
                            // "(ep1)".
                            var newExtensionPoint = DataCreationService.GetService<INonRelationalDataCreation>("ExtensionPoint".ToSchemaId()).CreateNew(dataItem.TargetId);
                            SetDataProperty(dataItem, "extensionLocation", newExtensionPoint.Id);
                            dataItem.RefreshMapElement(MapRefreshFirstType.UpdateExtendLabelText,
                                MapRefreshSecondType.Update, new PropertyItem("", $"({newExtensionPoint.Value})", $"({newExtensionPoint.Value})"));
                        }
                        else
                        {
                            // Declining clears extensionLocation and deletes the extend label
                            // instead of leaving a stale one.
                            SetDataProperty(dataItem, "extensionLocation", "");
                            dataItem.RefreshMapElement(MapRefreshFirstType.UpdateExtendLabelText,
                                               MapRefreshSecondType.Update, new PropertyItem("", "", "", OperType.Delete));
                        }
                    }
                }
            }
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Connector".ToSchemaId()))
            {
                // Connector ends are handled entirely by ConnectorLineEndChanged, for either end.
                ConnectorLineEndChanged(dataItem, line, isSourceChanged);
            }
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ExceptionHandler".ToSchemaId()))
            {
                if (!isSourceChanged)
                {
                    // handlerBody is cleared first so it stays empty unless the new target's owner
                    // qualifies.
                    SetDataProperty(dataItem, "handlerBody", "");
                    // The new target's owner must resolve and generalize ExecutableNode for it to
                    // become the handler body.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out DataItem ehTarget) &&
                        SingleApp.Instance().CurrentWork.TryGetDataItem(((DataProperty)ehTarget).OwnerId, out DataItem parentData) &&
                        ((DataProperty)parentData).SchemaId.IsGeneralizationFrom("ExecutableNode".ToSchemaId()))
                    {
                        // For example, a target owned by an ExecutableNode with id N leaves
                        // handlerBody set to N.
                        dataItem.TrySetDataPropertyValue("handlerBody", ((DataProperty)parentData).Id);
                    }
                }
            }
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Dependency".ToSchemaId()))
            {
                // A dependency is re-owned only on a source change, and only when the new source
                // is a CollaborationUse; otherwise its owner is kept.
                if (isSourceChanged)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out DataItem sourceData) &&
                        ((DataProperty)sourceData).SchemaId.IsGeneralizationFrom("CollaborationUse".ToSchemaId()))
                    {
                        SingleApp.Instance().CurrentWork.SetDataItemOwnership(((DataProperty)dataItem).Id, dataItem.SourceId);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation([dataItem]);
                    }
                }
            }
        }
        #endregion
    }
}
