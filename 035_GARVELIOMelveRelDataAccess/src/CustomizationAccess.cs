/*
 * Answers "what may be created or shown here" queries from the customization configuration of
 * SingleApp.Instance().CurrentWork, which every method reads afresh on each call; the class has no
 * fields and keeps no state between calls. The creation queries return creatable element, diagram
 * and relation customizations grouped by a category key, with an empty category replaced by a
 * fixed default name. The format, end-type and drag-rule lookups try the node's own customization
 * first, then its generalization ancestors level by level through SchemaMode.SchemaRelations, and
 * then the customization of its inherent metaclass. End types and drag rules are stored as JSON
 * text and parsed with Newtonsoft.Json, and the drag lookups share the two private
 * TryMatchingDragRule overloads.
 */
using System;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataAccess
{
    /// <summary>
    /// 定制模型数据接口
    /// </summary>
    public class CustomizationAccess : ICustomizationAccess
    {

        #region 图元进行创建
        /// <summary>
        /// 获取空间树当前指定节点下所有可创建的图元信息
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <returns>定制图元信息：key值为分类项名字</returns>
        Dictionary<string, List<CustomizationItem>> ICustomizationAccess.GetAllCreateElements(string schemaId)
        {
            // Keyed by category name. It stays empty when schemaId has no customization item or no
            // creatable list.
            Dictionary<string, List<CustomizationItem>> allowCreateElementDictionary = new Dictionary<string, List<CustomizationItem>>();

            string category = string.Empty;
            // The perspective selected by the project's current perspective setting. It is only
            // used to drop candidates whose first customization target is in its HiddenTypes, and
            // a null perspective hides nothing.
            var perspective = SingleApp.Instance().CurrentWork.PerspectiveMode[SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective];

            // Both lookups must succeed; if either fails, no filtering runs and the empty
            // dictionary is returned.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item)
                && SingleApp.Instance().CurrentWork.TryGetCreatableCustomizationItems(schemaId, out var allCustoms))
            {
                // Reset for each candidate inside the loop below; this declaration only gives it a
                // scope.
                bool isHide = false;
                // Collection expressions give empty lists, so the containment checks below work
                // even when nothing is configured.
                List<string> hiddenTypes = [];
                List<string> suggestedTypes = [];

                // Only a null SuggestedOwnedTypes triggers inheritance. An empty array counts as
                // configured and keeps the item's own lists. When inheritance applies, the item's
                // own HiddenOwnedTypes is ignored and the lists of every inherited item are
                // merged.
                if (item.SuggestedOwnedTypes == null) //如果没配置建议图元则使用从父类继承过来的建议图元列表，如果未配置建议图元则隐藏所有
                {
                    List<CustomizationItem> inheritItems;
                    if (SingleApp.Instance().CurrentWork.TryGetInheritCustomizationItems(item.Id, out inheritItems))
                    {
                        foreach (var userDefineItem in inheritItems)
                        {
                            // A null array on an inherited item contributes nothing, because it is
                            // replaced by an empty one.
                            hiddenTypes.AddRange(userDefineItem.HiddenOwnedTypes ?? []);
                            suggestedTypes.AddRange(userDefineItem.SuggestedOwnedTypes ?? []);
                        }
                    }
                }
                else
                {
                    // The node configures its own suggestions, so only its own hidden and
                    // suggested lists apply.
                    hiddenTypes.AddRange(item.HiddenOwnedTypes ?? []);
                    suggestedTypes.AddRange(item.SuggestedOwnedTypes ?? []);
                }


                // Each id from the creatable list is tested against the hidden rules, then against
                // abstractness and the perspective.
                foreach (string allCustomId in allCustoms)
                {
                    // Without this reset, one hidden candidate would hide every candidate after
                    // it.
                    isHide = false;
                    //过滤当前空间树节点的非建议创建类型
                    if (allCustomId != CustomizationExtend.ToStereotypeId("Comment")) //Comment允许创建并且允许创建任意一种图元
                    {
                        // A candidate is hidden when it equals a hidden type or
                        // IsExistGeneralization(candidate, hiddenType) holds, unless its exact id
                        // is in suggestedTypes. For example, with hidden ["A"] and suggested
                        // ["B"], where both B and C derive from A, B stays visible and C is
                        // hidden. The Comment stereotype skips this check.
                        foreach (var str in hiddenTypes)
                        {
                            if (((SingleApp.Instance().CurrentWork.IsExistGeneralization(allCustomId, str)) || (allCustomId == str))
                                && !suggestedTypes.Contains(allCustomId))
                            {
                                isHide = true;
                                break;
                            }
                        }
                    }

                    //处理显隐关系
                    if (!isHide && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(allCustomId, out var customization)
                        && !(SingleApp.Instance().CurrentWork.IsAbstract(customization.Id)))
                    {
                        // The perspective filters on CustomizationTarget[0], the targeted schema,
                        // not on the customization Id. Abstract items and ids without a
                        // customization item were already excluded by the condition above.
                        if (perspective != null && perspective.HiddenTypes != null && perspective.HiddenTypes.Contains(customization.CustomizationTarget[0]))
                        {
                            continue;
                        }
                        // An empty or null category is filed under "General".
                        category = customization.Category;
                        if (string.IsNullOrEmpty(customization.Category))
                        {
                            category = "General";
                        }
                        // The first item in a category creates its list; later items are appended
                        // in creatable order. Unlike the diagram lists, no check for duplicate ids
                        // is made.
                        if (!allowCreateElementDictionary.ContainsKey(category))
                        {
                            allowCreateElementDictionary[category] = new List<CustomizationItem> { customization };
                        }
                        else
                        {
                            allowCreateElementDictionary[category].Add(customization);
                        }
                    }
                }
                // The AttachedFile customization is appended for every node except AttachedFile
                // itself. It does not pass through the hidden-type, abstract or perspective
                // filters above.
                if (schemaId != CustomizationExtend.ToSchemaId("AttachedFile") && SingleApp.Instance().CurrentWork.TryGetCustomizationItem(CustomizationExtend.ToSchemaId("AttachedFile"), out var fileItem))
                {
                    //附属文件-特殊处理
                    category = fileItem.Category;
                    if (string.IsNullOrEmpty(fileItem.Category))
                    {
                        category = "General";
                    }
                    if (!allowCreateElementDictionary.ContainsKey(category))
                    {
                        allowCreateElementDictionary[category] = new List<CustomizationItem> { fileItem };
                    }
                    else
                    {
                        allowCreateElementDictionary[category].Add(fileItem);
                    }
                }
            }
            // Category order follows the order in which categories were first seen.
            return allowCreateElementDictionary;
        }

        /// <summary>
        /// 获取空间树当前指定节点下所有可创建的图节点
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <returns>定制图信息：key值为分类项名字</returns>
        Dictionary<string, List<MetaDiagram>> ICustomizationAccess.GetAllCreateDiagramings(string schemaId)
        {
            // Keyed by category name; diagrams without a category go under "定制图".
            Dictionary<string, List<MetaDiagram>> allowCreateDiagramDictionary = new Dictionary<string, List<MetaDiagram>>();

            string category = string.Empty;
            // isPackage decides between offering every diagram and offering only the suggested
            // ones. It is set only for user-origin nodes that generalize from Package.
            bool isPackage = false;
            // Set for every user-origin node. It enables the expansion to sibling diagrams that
            // share a BaseType.
            bool isNewVersion = false;
            //获取透视节点信息
            var perspective = SingleApp.Instance().CurrentWork.PerspectiveMode[SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective];

            // Needs both the customization item and the schema data of its first target; otherwise
            // both flags stay false and the non-package branch runs.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item)
                && SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, item.CustomizationTarget[0], out var dataItem))
            {
                if (dataItem != null)
                {
                    SchemaDataItem model = dataItem;
                    // Only SchemaOrigin.User schema data sets the flags; other origins leave both
                    // flags false.
                    if (model.Origin == (int)SchemaOrigin.User)
                    {
                        //用户建模场景
                        isNewVersion = true;
                        if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("Package")))
                        {
                            isPackage = true;
                        }
                    }
                }
            }
            // Package nodes ignore SuggestedOwnedDiagrams and offer every diagram in DiagramMode
            // except those hidden by the perspective.
            if (isPackage)
            {
                //当前节点类型为包节点
                foreach (var modelItem in SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems)
                {
                    // Only a non-null perspective's HiddenDiagrams can remove a diagram here.
                    if (perspective != null && perspective.HiddenDiagrams.Contains(modelItem.Id))
                    {
                        continue;
                    }
                    category = modelItem.Category;
                    if (string.IsNullOrEmpty(modelItem.Category))
                    {
                        category = "定制图";
                    }
                    // DiagramItems is walked once, so this branch adds no duplicate check.
                    if (!allowCreateDiagramDictionary.ContainsKey(category))
                    {
                        allowCreateDiagramDictionary[category] = new List<MetaDiagram> { modelItem };
                    }
                    else
                    {
                        allowCreateDiagramDictionary[category].Add(modelItem);
                    }
                }
            }
            else
            {
                //当前节点类型为其他节点
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var customItem))
                {
                    // Non-package nodes offer only the diagrams their customization suggests; a
                    // null list yields an empty result.
                    if (customItem.SuggestedOwnedDiagrams != null)
                    {
                        foreach (var customItemChildId in customItem.SuggestedOwnedDiagrams)
                        {
                            if (perspective != null && perspective.HiddenDiagrams.Contains(customItemChildId))
                            {
                                continue;
                            }
                            // Suggested ids without a custom diagram definition are skipped
                            // silently.
                            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(customItemChildId, out var customization))
                            {
                                category = customization.Category;
                                if (string.IsNullOrEmpty(customization.Category))
                                {
                                    category = "定制图";
                                }
                                // Duplicates are removed by Id within a category, because the same
                                // diagram can arrive both as a suggestion and through the BaseType
                                // expansion below.
                                if (!allowCreateDiagramDictionary.ContainsKey(category))
                                {
                                    allowCreateDiagramDictionary[category] = new List<MetaDiagram> { customization };
                                }
                                else if (!allowCreateDiagramDictionary[category].Exists(s => s.Id == customization.Id))
                                {
                                    allowCreateDiagramDictionary[category].Add(customization);
                                }
                                // For user-origin nodes, every non-static diagram that shares the
                                // suggested diagram's BaseType is also offered. For example, if
                                // suggested diagram X has BaseType "Block" and diagrams Y and Z
                                // also do, Y and Z are filed under their own categories.
                                if (isNewVersion)
                                {
                                    //子类型
                                    foreach (var modelItem in
                                        SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.FindAll(o => o.BaseType == customization.BaseType
                                        && o.MetaType != "StaticDiagram"))
                                    {
                                        // Siblings hidden by the perspective are skipped like
                                        // suggested ones.
                                        if (perspective != null && perspective.HiddenDiagrams.Contains(modelItem.Id))
                                        {
                                            continue;
                                        }
                                        // This reuses the shared category variable; each diagram
                                        // computes its own category before it is added.
                                        category = modelItem.Category;
                                        if (string.IsNullOrEmpty(modelItem.Category))
                                        {
                                            category = "定制图";
                                        }
                                        if (!allowCreateDiagramDictionary.ContainsKey(category))
                                        {
                                            allowCreateDiagramDictionary[category] = new List<MetaDiagram> { modelItem };
                                        }
                                        else if (!allowCreateDiagramDictionary[category].Exists(s => s.Id == modelItem.Id))
                                        {
                                            allowCreateDiagramDictionary[category].Add(modelItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Empty when the node has no customization item or suggests no diagrams.
            return allowCreateDiagramDictionary;
        }
        #endregion

        #region 图连线创建
        /// <summary>
        /// 获取空间树当前指定节点下所有可创建的入索引关系类型集合
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <returns>定制关系信息：key值为分类项名字</returns>
        Dictionary<string, List<CustomizationItem>> ICustomizationAccess.GetAllCreateIncomingRelations(string schemaId)
        {
            // Keyed by category name; relations without a category go under "基础".
            Dictionary<string, List<CustomizationItem>> allowCreateRelationDictionary = new Dictionary<string, List<CustomizationItem>>();

            string category = string.Empty;
            //获取透视节点信息
            var perspective = SingleApp.Instance().CurrentWork.PerspectiveMode[SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective];

            // Without an incoming relation list for schemaId, the result is empty.
            if (SingleApp.Instance().CurrentWork.TryGetIncomingRelationsBy(schemaId, out var incomingRelations))
            {
                // When the node has a customization item, its DisallowedRelationships removes
                // candidates; without one, every incoming relation is only checked against the
                // perspective.
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item))
                {
                    foreach (var incomingRelation in incomingRelations)
                    {
                        if (item.DisallowedRelationships != null)
                        {
                            // Set when the relation generalizes from any disallowed entry. One
                            // match is enough, so the inner loop breaks.
                            bool isExpel = false;
                            foreach (var disallowedRelationship in item.DisallowedRelationships)
                            {
                                if (incomingRelation.IsGeneralizationFrom(disallowedRelationship))
                                {
                                    isExpel = true;
                                    break;
                                }
                            }
                            if (isExpel)
                            {
                                continue;
                            }
                        }
                        // A null HiddenTypes is treated as nothing hidden, as in the outgoing
                        // method.
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(incomingRelation, out var relation) && (perspective.HiddenTypes == null || !perspective.HiddenTypes.Contains(relation.Id)))
                        {
                            // Relations with a null or empty category fall back to "基础".
                            category = relation.Category;
                            if (string.IsNullOrEmpty(relation.Category))
                            {
                                category = "基础";
                            }
                            // No duplicate check; each incoming relation id is added once per
                            // occurrence in the list.
                            if (!allowCreateRelationDictionary.ContainsKey(category))
                            {
                                allowCreateRelationDictionary[category] = new List<CustomizationItem> { relation };
                            }
                            else
                            {
                                allowCreateRelationDictionary[category].Add(relation);
                            }
                        }
                    }
                }
                else
                {
                    // Branch for a node without its own customization item: the same perspective
                    // filter, but no disallowed-relation filter.
                    foreach (var incomingRelation in incomingRelations)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(incomingRelation, out var relation) && (perspective.HiddenTypes == null || !perspective.HiddenTypes.Contains(relation.Id)))
                        {
                            category = relation.Category;
                            if (string.IsNullOrEmpty(relation.Category))
                            {
                                category = "基础";
                            }
                            if (!allowCreateRelationDictionary.ContainsKey(category))
                            {
                                allowCreateRelationDictionary[category] = new List<CustomizationItem> { relation };
                            }
                            else
                            {
                                allowCreateRelationDictionary[category].Add(relation);
                            }
                        }
                    }
                }
            }
            // The caller gets an empty dictionary in any case where nothing qualified.
            return allowCreateRelationDictionary;
        }

        /// <summary>
        /// 获取空间树当前指定节点下所有可创建的入出引关系类型集合
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <returns>定制关系信息：key值为分类项名字</returns>
        Dictionary<string, List<CustomizationItem>> ICustomizationAccess.GetAllCreateOutgoingRelations(string schemaId)
        {
            // Same shape as the incoming method, but built from the outgoing relation list.
            Dictionary<string, List<CustomizationItem>> allowCreateRelationDictionary = new Dictionary<string, List<CustomizationItem>>();

            string category = string.Empty;
            //获取透视节点信息
            var perspective = SingleApp.Instance().CurrentWork.PerspectiveMode[SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective];

            // Without an outgoing relation list, the result is empty.
            if (SingleApp.Instance().CurrentWork.TryGetOutgoingRelationsBy(schemaId, out var outgoingRelations))
            {
                // The disallowed filter applies only when the node has a customization item.
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item))
                {
                    foreach (var outgoingRelation in outgoingRelations)
                    {
                        if (item.DisallowedRelationships != null)
                        {
                            bool isExpel = false;
                            foreach (var disallowedRelationship in item.DisallowedRelationships)
                            {
                                // A relation that generalizes from any DisallowedRelationships
                                // entry is excluded, which also excludes its subtypes.
                                if (outgoingRelation.IsGeneralizationFrom(disallowedRelationship))
                                {
                                    isExpel = true;
                                    break;
                                }
                            }
                            if (isExpel)
                            {
                                continue;
                            }
                        }
                        // Relations without a customization item are skipped before the
                        // perspective check.
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(outgoingRelation, out var relation))
                        {
                            // A null HiddenTypes is treated as nothing hidden.
                            if (perspective.HiddenTypes == null || !perspective.HiddenTypes.Contains(relation.Id))
                            {
                                // An empty category falls back to "基础", as in the incoming method.
                                category = relation.Category;
                                if (string.IsNullOrEmpty(relation.Category))
                                {
                                    category = "基础";
                                }
                                if (!allowCreateRelationDictionary.ContainsKey(category))
                                {
                                    allowCreateRelationDictionary[category] = new List<CustomizationItem> { relation };
                                }
                                else
                                {
                                    allowCreateRelationDictionary[category].Add(relation);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No customization item for the node, so only the perspective filter applies.
                    foreach (var outgoingRelation in outgoingRelations)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(outgoingRelation, out var relation) && (perspective.HiddenTypes == null || !perspective.HiddenTypes.Contains(relation.Id)))
                        {
                            category = relation.Category;
                            if (string.IsNullOrEmpty(relation.Category))
                            {
                                category = "基础";
                            }
                            if (!allowCreateRelationDictionary.ContainsKey(category))
                            {
                                allowCreateRelationDictionary[category] = new List<CustomizationItem> { relation };
                            }
                            else
                            {
                                allowCreateRelationDictionary[category].Add(relation);
                            }
                        }
                    }
                }
            }
            // Returned empty when nothing passes the filters.
            return allowCreateRelationDictionary;
        }

        #endregion
        /// <summary>
        /// 获取xxx可创建类型集合
        /// 为了去掉新版中UserModel2Type和UserModel2Stereotype的重复类型，单独查询2类型的可以创建类型
        /// </summary>
        /// <param name="datasourceType">元类型型</param>
        /// <returns>可用的定制图元类型集</returns>
        List<CustomizationItem> ICustomizationAccess.GetAllowCreateTypeBy(string datasourceType)
        {
            // Despite the variable name, this is a flat list with no category grouping.
            List<CustomizationItem> allowCreateElementDictionary = new List<CustomizationItem>();

            // Every non-abstract schema derived from datasourceType that has a customization item
            // is included, in derived-list order.
            if (SingleApp.Instance().CurrentWork.TryGetDerivedSchemasByBaseSchema(datasourceType, out var derivedTypes))
            {
                foreach (var derivedType in derivedTypes)
                {
                    if (!SingleApp.Instance().CurrentWork.IsAbstract(derivedType)
                        && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(derivedType, out var customization))
                    {
                        allowCreateElementDictionary.Add(customization);
                    }
                }
                // For the Behavior stereotype, the TestCase customization is removed after
                // collection, whether or not it was present.
                if (datasourceType == CustomizationExtend.ToStereotypeId("Behavior"))
                {
                    allowCreateElementDictionary.RemoveAll(o => o.Id == CustomizationExtend.ToSchemaId("TestCase"));
                }
            }
            // Empty when datasourceType has no derived schemas.
            return allowCreateElementDictionary;
        }

        #region 功能区当前选中节点的元素创建规则定制
        /// <summary>
        /// 根据泛化关系，获取可创建元素
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <param name="filterSchemaIds">过滤实体schemaid集合</param>
        /// <returns>可创建图元的定制集合(类型为包时增加定制图对象的创建信息)</returns>
        List<CustomizationItem> ICustomizationAccess.GetCreateElementsByGeneralized(string schemaId, params string[] filterSchemaIds)
        {
            // Explicit interface members can only be called through an interface reference, so
            // this cast is needed to reuse the creatable-element query.
            var result = new List<CustomizationItem>();
            foreach (var customs in (this as ICustomizationAccess).GetAllCreateElements(schemaId).Values)
            {
                foreach (var custom in customs)
                {
                    // A creatable item is kept if it generalizes from any filter id. With no
                    // filter ids the result is empty. The duplicate check by Id covers an item
                    // that matches several filters or sits in several categories.
                    foreach (var filterSchemaId in filterSchemaIds)
                    {
                        if (custom.Id.IsGeneralizationFrom(filterSchemaId))
                        {
                            if (!result.Exists(o => o.Id == custom.Id))
                            {
                                result.Add(custom);
                            }
                        }
                    }
                }
            }
            // Order follows category order, then item order, then the first matching filter.
            return result;
        }

        /// <summary>
        /// 在包节点里可创建的图元
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <param name="baseSchemaIds">实体类型</param>
        /// <returns>定制类型集</returns>
        List<CustomizationItem> ICustomizationAccess.GetCreateElemnetsInCompartment(string schemaId, params string[] baseSchemaIds)
        {
            // Empty when schemaId has no customization item.
            List<CustomizationItem> res = new List<CustomizationItem>();
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var customization))
            {
                // Starts from the node's own suggested types. Hidden types play no part here,
                // unlike in the creatable-element query.
                var traverseRuleAndNodeTypes = customization.SuggestedOwnedTypes;
                // A null own list is replaced by the union of all inherited items' suggested
                // types; duplicates in the union are removed by the Id check below.
                if (traverseRuleAndNodeTypes == null && (SingleApp.Instance().CurrentWork.TryGetInheritCustomizationItems(customization.Id, out var customizations)))
                {
                    var userDefines = new List<string>();
                    foreach (var userDefineItem in customizations)
                    {
                        if (userDefineItem.SuggestedOwnedTypes != null)
                        {
                            userDefines.AddRange(userDefineItem.SuggestedOwnedTypes);
                        }
                    }
                    traverseRuleAndNodeTypes = userDefines.ToArray();
                }
                // An empty suggestion list, own or inherited, gives an empty result.
                if (traverseRuleAndNodeTypes != null && traverseRuleAndNodeTypes.Length > 0)
                {
                    foreach (var str in traverseRuleAndNodeTypes)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(str, out CustomizationItem custom))
                        {
                            foreach (string baseSchemaId in baseSchemaIds)
                            {
                                // Uses the IsGeneralizationFrom overload with the extra flags
                                // false and true, the same call as in the property-area query.
                                if (custom.Id.IsGeneralizationFrom(baseSchemaId, false, true))
                                {
                                    // Several base ids can match the same item, so it is added
                                    // only once.
                                    if (!res.Exists(o => o.Id == custom.Id))
                                    {
                                        res.Add(custom);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            return res;
        }

        /// <summary>
        /// 在属性区可创建的图元
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <param name="baseSchemaIds">实体类型</param>
        /// <returns>定制类型集</returns>
        List<CustomizationItem> ICustomizationAccess.GetCreateElemnetsInPropertyArea(string schemaId, params string[] baseSchemaIds)
        {
            // Filled first from suggestions, then from the derived-schema fallback if still empty.
            List<CustomizationItem> res = new List<CustomizationItem>();
            // Only the node's own SuggestedOwnedTypes is read here; there is no inheritance
            // fallback, unlike the compartment query.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var customization)
                && customization.SuggestedOwnedTypes != null)
            {
                foreach (var str in customization.SuggestedOwnedTypes)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(str, out CustomizationItem custom))
                    {
                        foreach (string baseSchemaId in baseSchemaIds)
                        {
                            if (custom.Id.IsGeneralizationFrom(baseSchemaId, false, true))
                            {
                                if (!res.Exists(o => o.Id == custom.Id))
                                {
                                    res.Add(custom);
                                }
                            }
                        }
                    }
                }
            }
            // The fallback runs when no suggestion matched, which includes a node without a
            // customization item.
            if (res.Count == 0)
            {
                foreach (string baseSchemaId in baseSchemaIds)
                {
                    // Candidates are all schemas derived from each base id that have a
                    // customization item.
                    if (SingleApp.Instance().CurrentWork.TryGetDerivedSchemasByBaseSchema(baseSchemaId, out var derivedSchemaIds))
                    {
                        foreach (var derivedSchemaId in derivedSchemaIds)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(derivedSchemaId, out var derivedCustomization))
                            {
                                // For the one fixed base id literal the domain check is skipped;
                                // for any other base id the candidate must be in the same domain
                                // model as schemaId.
                                if (baseSchemaId == "5345d44a-d1b2-f76c-e14a-3181d1720f73" || SingleApp.Instance().CurrentWork.IsSameDomainModel(schemaId, derivedCustomization.Id))
                                {
                                    // Duplicates across base ids are removed by customization Id.
                                    if (!res.Exists(o => o.Id == derivedCustomization.Id))
                                    {
                                        res.Add(derivedCustomization);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Empty when neither suggestions nor derived schemas produced a match.
            return res;
        }
        #endregion


        /// <summary>
        /// 根据schemaid获取定制配置的定制信息
        /// </summary>
        /// <param name="baseSchemaId">基类schemaid集</param>
        /// <returns></returns>
        List<CustomizationItem> ICustomizationAccess.GetCustomizationItemByGeneralized(params string[] baseSchemaId)
        {
            // Union of the customization items of all schemas derived from any given base id.
            List<CustomizationItem> res = new List<CustomizationItem>();
            // Order is by base id, then derived-list order; an empty params array yields an empty
            // list.
            foreach (string baseId in baseSchemaId)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDerivedSchemasByBaseSchema(baseId, out var derivedSchemaIds))
                {
                    foreach (var derivedSchemaId in derivedSchemaIds)
                    {
                        // The duplicate check keeps only the first occurrence of each
                        // customization Id.
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(derivedSchemaId, out var customization)
                            && !res.Exists(o => o.Id == customization.Id))
                        {
                            res.Add(customization);
                        }
                    }
                }
            }

            // Schemas without a customization item are left out.
            return res;
        }

        /// <summary>
        /// 获取schemaId对象定制配置的第一个实例规格说明的类型为classifierSchemaId
        /// </summary>
        /// <param name="classifierSchemaId">类型的schemaId</param>
        /// <returns>获取的随对象一起创建的第一个实例规格说明的定制对象</returns>
        CustomizationItem ICustomizationAccess.GetCreateInstanceSpecificationByClassifier(string classifierSchemaId)
        {
            // Only customizations that generalize from InstanceSpecification are considered.
            string typeId = CustomizationExtend.ToSchemaId("InstanceSpecification");
            // The first match in CustomizationMode.Customizations order wins, so that order
            // decides the result when several customizations qualify.
            foreach (var customization in SingleApp.Instance().CurrentWork.CustomizationMode.Customizations)
            {
                if (customization.Id.IsGeneralizationFrom(typeId) && customization.MetaProperties != null)
                {
                    // The meta property is found by an exact match on this fixed OriginProperty
                    // id; customizations without it are passed over.
                    var metaProperty = customization.MetaProperties.Find(o => o.OriginProperty == "078270ab-39bd-eb65-fbb3-079b239e3f56");
                    // A null or empty NewTypes cannot match any classifier.
                    if (metaProperty != null && metaProperty.NewTypes != null && metaProperty.NewTypes.Length > 0)
                    {
                        foreach (var newTypeId in metaProperty.NewTypes)
                        {
                            // The classifier qualifies when it generalizes from any listed type,
                            // so subtypes of a listed type also match.
                            if (classifierSchemaId.IsGeneralizationFrom(newTypeId))
                            {
                                return customization;
                            }
                        }
                    }
                }
            }
            // null when no customization qualifies.
            return null;
        }

        /// <summary>
        /// 获取预设配置关联的关联端类型
        /// </summary>
        /// <param name="sourceSchemaId">源对象模型实体ID</param>
        /// <param name="targetSchemaId">目标对象模型实体ID</param>
        /// <param name="isComposite">源到目标的配置关联端，isComposite:true，配置为部分端；isComposite:false，配置为引用端</param>
        /// <returns>定制集内容</returns>
        string ICustomizationAccess.GetCreateEndElementByAssociation(string sourceSchemaId, string targetSchemaId, bool isComposite)
        {
            // 实体预设关联的关联端类型，
            string mixinAssociationEnd = string.Empty;
            // 获取已定制的实体
            string end = "";
            // A source without a customization item leaves end empty, and the method returns the
            // Property default.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(sourceSchemaId, out var sourceCustomization))
            {
                // 获取源schemaId的伴随端
                if (isComposite)
                {
                    // isComposite selects the participant end; otherwise the reference end is
                    // read.
                    end = sourceCustomization.ParticipantEndType;
                }
                else
                {
                    end = sourceCustomization.ReferenceEndType;
                }
                // An empty own end type triggers a breadth-first walk over generalization parents.
                // Each pass checks one level and gathers the next level. For example, with chain A
                // → B → C, where A has no end, B has no customization and C has an end, the first
                // pass checks B and the second finds C.
                if (string.IsNullOrEmpty(end))
                {
                    //循环查找端类型
                    var targetElementId = sourceCustomization.CustomizationTarget[0];
                    var schemaRelationShip = SingleApp.Instance().CurrentWork.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == targetElementId && o.RelationType == "generalization");
                    do
                    {
                        // Parents of the current level, which become the next level to check.
                        List<SchemaRelationItem> relationItems = new List<SchemaRelationItem>();
                        foreach (var rel in schemaRelationShip)
                        {
                            relationItems.AddRange(SingleApp.Instance().CurrentWork.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == rel.TargetId && o.RelationType == "generalization"));
                            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(rel.TargetId, out var customization))
                            {
                                if (isComposite)
                                {
                                    end = customization.ParticipantEndType;
                                }
                                else
                                {
                                    end = customization.ReferenceEndType;
                                }
                                if (!string.IsNullOrEmpty(end))
                                {
                                    // This break leaves only the foreach; the do-while condition
                                    // then stops because end is no longer empty.
                                    break;
                                }
                            }
                        }
                        // Ends the walk when a level has no further parents.
                        schemaRelationShip = relationItems;
                    }
                    while (schemaRelationShip.Count > 0 && string.IsNullOrEmpty(end));
                }
            }
            // end is JSON text for an object that maps target schema ids to end schema ids.
            if (!string.IsNullOrEmpty(end))
            {
                try
                {
                    // Any failure here or below falls into the catch and yields the Property
                    // default.
                    Dictionary<string, string> dicEndNameAndId = JsonConvert.DeserializeObject<Dictionary<string, string>>(end);
                    //验证 目标schemaId
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(targetSchemaId, out var targetCustomization))
                    {
                        // An exact key match on the target's first customization target is tried
                        // first. If that key exists but its end id has no customization, there is
                        // no fallback to the generalization search.
                        if (dicEndNameAndId.TryGetValue(targetCustomization.CustomizationTarget[0], out var endId))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(endId, out var tempCustomization))
                            {
                                mixinAssociationEnd = tempCustomization.Id;
                            }
                        }
                        else
                        {
                            // Otherwise the first key, in dictionary enumeration order, that the
                            // target generalizes from and whose value has a customization item
                            // decides the end.
                            foreach (var kv in dicEndNameAndId)
                            {
                                if (targetSchemaId.IsGeneralizationFrom(kv.Key) && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(kv.Value, out var tempCustomization1))
                                {
                                    mixinAssociationEnd = tempCustomization1.Id;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with the source caption, and the default end type is
                    // returned.
                    Log.Error(sourceCustomization?.Caption + "关联端类型配置异常", ex);
                    return CustomizationExtend.ToSchemaId("Property");
                }
            }
            // The Property schema id is the default for every case that resolves nothing,
            // including a missing target customization.
            if (string.IsNullOrEmpty(mixinAssociationEnd))
            {
                return CustomizationExtend.ToSchemaId("Property");
            }
            return mixinAssociationEnd;
        }

        /// <summary>
        /// 根据schemaId，获取对象模型的自定义关键词
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        string ICustomizationAccess.GetKeyword(string schemaId)
        {
            // Returns the item's Keyword as stored; if there is no customization item, it returns
            // an empty string.
            return SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item) ? item.Keyword : string.Empty;
        }

        /// <summary>
        /// 获取schemaId的标准与专家配置的文本,并转换为结构体，返回结果为非空定制与非空专家。
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        Dictionary<string, int> ICustomizationAccess.GetStandardAndExpertConfig(string schemaId)
        {
            // Empty when schemaId has no customization item or no configuration text, own or
            // inherited.
            Dictionary<string, int> dicConfig = new Dictionary<string, int>();
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item))
            {
                // The node's own configuration takes precedence. When it is null, the first
                // inherited item with a non-null configuration supplies it.
                var config = item.StandardExpertConfiguration;
                if (config == null && SingleApp.Instance().CurrentWork.TryGetInheritCustomizationItems(item.Id, out var items))
                {
                    config = items.FirstOrDefault(o => o.StandardExpertConfiguration != null)?.StandardExpertConfiguration;
                }
                if (config != null)
                {
                    // The text format is "key:value" pairs separated by ';', so "A:1;B:0" gives
                    // {A:1, B:0}. Segments that don't split into exactly two non-empty parts, such
                    // as "A", "A:" or "A:1:2", are skipped, and a repeated key keeps its last
                    // value. Each value must be an integer string, since int.Parse is called
                    // without a catch.
                    foreach (var str in config.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] strArray = str.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (strArray.Length == 2)
                        {
                            dicConfig[strArray[0]] = int.Parse(strArray[1]);
                        }
                    }
                }
            }
            return dicConfig;
        }

        /// <summary>
        /// 获取schemaId的标准与专家配置的文本,并转换为结构体，返回结果为非空定制与非空专家。
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        Dictionary<string, bool> ICustomizationAccess.GetUMLUsedConfiguration(string schemaId)
        {
            // Every value in the result is false.
            Dictionary<string, bool> dicConfig = new Dictionary<string, bool>();
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item)
                && item.StandardExpertConfiguration != null)
            {
                // Reads the same StandardExpertConfiguration text, but splits only on ';' and uses
                // each whole segment as a key. "A:1;B:0" gives {"A:1": false, "B:0": false}.
                // Unlike the config query, it has no inheritance fallback.
                foreach (var str in item.StandardExpertConfiguration.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    dicConfig[str] = false;
                }
            }
            return dicConfig;
        }

        /// <summary>
        /// 获取Schemaid对象模型的属性分组
        /// 根据Json串解析，Json串中有属性分组名称、分组属性、设定属性分类顺序的预留参数，目前只解析属性分组名称
        /// 默认统计对象模型自身的属性分组，包含基类属性
        /// 通过Submodel标记定制对象模型属性分组解析
        /// </summary>
        /// <param name="schemaId">实体id</param>
        /// <returns>是否解析属性分组的定制</returns>
        List<PropertyGroup> ICustomizationAccess.GetPropertyGroups(string schemaId)
        {
            // Stays empty if neither the node nor its inherent metaclass configures groups.
            List<PropertyGroup> groups = [];
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item)
                && item.PropertyGroups != null)
            {
                // Only groups flagged both ShowGroupInElementSpecification and UseAsNode are kept.
                groups = [.. item.PropertyGroups.Where(o => o.ShowGroupInElementSpecification && o.UseAsNode)];
            }

            //取父类属性分组
            if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out var dataItem, out _) && dataItem != null)
            {
                // The inherent metaclass's customization is used only when it differs from
                // schemaId, which stops the node's groups from being added twice. It is fetched
                // again with TryGetCustomizationItem to read its PropertyGroups.
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(dataItem.Id, out var dataItemCustomization)
                    && schemaId != dataItemCustomization.Id && SingleApp.Instance().CurrentWork.TryGetCustomizationItem(dataItemCustomization.Id, out var dataItemCustomizationItem)
                    && dataItemCustomizationItem.PropertyGroups != null)
                {
                    // The same two flags filter the metaclass groups.
                    var dataItemCustomizationGroups = dataItemCustomizationItem.PropertyGroups.Where(o => o.ShowGroupInElementSpecification && o.UseAsNode).ToList();
                    if (dataItemCustomizationGroups?.Count > 0)
                    {
                        foreach (var group in dataItemCustomizationGroups)
                        {
                            // Own groups come first. A metaclass group is added only if no group
                            // with the same TitleBarName is already present, so own groups win on
                            // a clash.
                            if (groups.FirstOrDefault(o => o.TitleBarName == group.TitleBarName) == null)
                            {
                                groups.Add(group);
                            }
                        }
                    }
                }
            }

            // Own groups first, then the metaclass groups that don't clash.
            return groups;
        }

        #region 拖拽创建定制
        /// <summary>
        /// 根据图拖拽创建规则，获取拖动到图表可创建的图元
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <param name="targetDiagram">指定创建图</param>
        /// <returns>基础对象集</returns>
        DragToCreateRule ICustomizationAccess.GetCreateElementByDragToDiagram(string schemaId, DiagramObject targetDiagram)
        {
            // Stays null unless one of the three lookup stages matches a rule.
            DragToCreateRule result = null;

            // Schemas that generalize from Legend never get a drag rule.
            if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("Legend"), false))
            {
                return null;
            }
            // 查找规则
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item))
            {
                // Stage one uses the node's own rules.
                if (item.QuickCreateByDrag != null)
                {
                    // 1查找优先级规则，指向当前图的规则与父图的规则
                    TryMatchingDragRule(item.QuickCreateByDrag, targetDiagram, out result);
                }
                if (result == null)
                {
                    // Stage two walks generalization parents breadth-first from the first
                    // customization target, as the end-type lookup does.
                    string mainSchemaId = item.CustomizationTarget[0];
                    var parentSmartOidItems = SingleApp.Instance().CurrentWork.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == mainSchemaId && o.RelationType == "generalization");
                    do
                    {
                        // 2查找默认规则
                        List<SchemaRelationItem> relationItems = new List<SchemaRelationItem>();
                        foreach (var rel in parentSmartOidItems)
                        {
                            // Grandparents are gathered even when the current parent has no
                            // customization item, so the walk continues past gaps.
                            relationItems.AddRange(SingleApp.Instance().CurrentWork.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == rel.TargetId && o.RelationType == "generalization"));
                            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(rel.TargetId, out var customization))
                            {
                                if (customization.QuickCreateByDrag != null)
                                {
                                    TryMatchingDragRule(customization.QuickCreateByDrag, targetDiagram, out result);
                                    if (result != null)
                                    {
                                        // Leaves the foreach; the do-while then ends because
                                        // result is set.
                                        break;
                                    }
                                }
                            }
                        }
                        // An empty next level ends the walk with result still null.
                        parentSmartOidItems = relationItems;
                    }
                    while (parentSmartOidItems.Count > 0 && result == null);
                }
            }

            // 查找父类规则
            if (result == null && SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out var dataItem, out _)
                && dataItem != null && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(dataItem.Id, out var itemTarget) && itemTarget.QuickCreateByDrag != null)
            {
                // Stage three uses the inherent metaclass's customization. It runs even when the
                // schema has no customization item of its own.
                TryMatchingDragRule(itemTarget.QuickCreateByDrag, targetDiagram, out result);
            }

            // null means no rule in any stage matched the target diagram.
            return result;
        }

        /// <summary>
        /// 根据元素拖拽创建规则，获取拖动到元素可创建的图元
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <param name="targetElement">指定创建图形</param>
        /// <returns>基础对象集</returns>
        DragToCreateRule ICustomizationAccess.GetCreateElementByDragToElement(string schemaId, string targetElement)
        {
            // Same three-stage lookup as the diagram variant, but without the Legend exclusion,
            // and rules are matched against a target schema.
            DragToCreateRule result = null;

            // 查找规则
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item))
            {
                // Own rules come first.
                if (item.QuickCreateByDrag != null)
                {
                    // 1查找优先级规则，指向当前图的规则与父图的规则
                    TryMatchingDragRule(item.QuickCreateByDrag, targetElement, out result);
                }
                if (result == null)
                {
                    // Breadth-first over generalization parents, starting from the first
                    // customization target.
                    string mainSchemaId = item.CustomizationTarget[0];
                    var parentSmartOidItems = SingleApp.Instance().CurrentWork.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == mainSchemaId && o.RelationType == "generalization");
                    do
                    {
                        // 2查找默认规则
                        List<SchemaRelationItem> relationItems = new List<SchemaRelationItem>();
                        foreach (var rel in parentSmartOidItems)
                        {
                            relationItems.AddRange(SingleApp.Instance().CurrentWork.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == rel.TargetId && o.RelationType == "generalization"));
                            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(rel.TargetId, out var customization))
                            {
                                if (customization.QuickCreateByDrag != null)
                                {
                                    // The first matching ancestor rule ends the search.
                                    TryMatchingDragRule(customization.QuickCreateByDrag, targetElement, out result);
                                    if (result != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // Moves the search to the next generalization level.
                        parentSmartOidItems = relationItems;
                    }
                    while (parentSmartOidItems.Count > 0 && result == null);
                }
            }

            // 查找父类规则
            if (result == null && SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out var dataItem, out _)
                && dataItem != null && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(dataItem.Id, out var itemTarget) && itemTarget.QuickCreateByDrag != null)
            {
                // Last resort: the inherent metaclass's rules.
                TryMatchingDragRule(itemTarget.QuickCreateByDrag, targetElement, out result);
            }

            // null when no rule's TargetElement fits targetElement.
            return result;
        }
        #endregion

        #region 图形显示名称定制
        /// <summary>
        /// 获取节点名称显示的样式
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <returns>节点名称显示的样式，未定制为空字符串</returns>
        string ICustomizationAccess.GetNodeDisplayFormat(string schemaId)
        {
            // Returns an empty string when the schema has no customization item at all.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var customization))
            {
                // The node's own format takes precedence over any inherited one.
                if (!string.IsNullOrEmpty(customization.NodeDisplayFormat))
                {
                    return customization.NodeDisplayFormat;
                }
                //父类是否有定制
                string displayMsg = string.Empty;
                // Breadth-first over generalization parents of the first customization target; the
                // first non-empty NodeDisplayFormat ends the walk.
                var parentSmartOidItems = SingleApp.Instance().CurrentWork.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == customization.CustomizationTarget[0] && o.RelationType == "generalization");
                do
                {
                    // 2查找默认规则
                    List<SchemaRelationItem> relationItems = new List<SchemaRelationItem>();
                    foreach (var rel in parentSmartOidItems)
                    {
                        // The next level is gathered before the current parent is checked, so the
                        // walk continues past parents that lack a customization item.
                        relationItems.AddRange(SingleApp.Instance().CurrentWork.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == rel.TargetId && o.RelationType == "generalization"));
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(rel.TargetId, out var parentCustomization))
                        {
                            displayMsg = parentCustomization.NodeDisplayFormat;
                            if (!string.IsNullOrEmpty(displayMsg))
                            {
                                break;
                            }
                        }
                    }
                    parentSmartOidItems = relationItems;
                }
                while (parentSmartOidItems.Count > 0 && string.IsNullOrEmpty(displayMsg));
                // Only when the generalization walk found nothing is the inherent metaclass's
                // format used.
                if (string.IsNullOrEmpty(displayMsg) && SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out var dataItem, out _)
                    && dataItem != null && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(dataItem.Id, out var itemTarget) && !string.IsNullOrEmpty(itemTarget.NodeDisplayFormat))
                {
                    return itemTarget.NodeDisplayFormat;
                }
                // Holds the ancestor format found by the walk.
                return displayMsg;
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取构件图节点名称显示的样式
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <returns>构件图节点名称显示的样式，未定制为空字符串</returns>
        string ICustomizationAccess.GetMapDisplayFormat(string schemaId)
        {
            // Map formats are resolved in two steps only: the node's own, then the inherent
            // metaclass's. There is no generalization walk, unlike node formats.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var customization))
            {
                if (!string.IsNullOrEmpty(customization.MapDisplayFormat))
                {
                    return customization.MapDisplayFormat;
                }
                // The metaclass format is used only when it is non-empty.
                if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out var dataItem, out _)
                    && dataItem != null && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(dataItem.Id, out var inherentCustomization) && !string.IsNullOrEmpty(inherentCustomization.MapDisplayFormat))
                {
                    return inherentCustomization.MapDisplayFormat;
                }
            }
            // An empty string means not customized.
            return string.Empty;
        }

        /// <summary>
        /// 获取节点文字标签显示的样式
        /// </summary>
        /// <param name="schemaId">对象模型实体ID</param>
        /// <returns>节点文字标签显示的样式，未定制为空字符串</returns>
        string ICustomizationAccess.GetTextDisplayFormat(string schemaId)
        {
            // Same two-step resolution as the map format, applied to TextDisplayFormat.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var customization))
            {
                if (!string.IsNullOrEmpty(customization.TextDisplayFormat))
                {
                    return customization.TextDisplayFormat;
                }
                // Falls back to the inherent metaclass's text format.
                if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out var dataItem, out _)
                    && dataItem != null && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(dataItem.Id, out var inherentCustomization) && !string.IsNullOrEmpty(inherentCustomization.TextDisplayFormat))
                {
                    return inherentCustomization.TextDisplayFormat;
                }
            }
            // An empty string means neither level set a text format.
            return string.Empty;
        }
        #endregion

        #region 绑定图形
        /// <summary>
        /// 根据BindingElementType关联类型获取Schemaid对象
        /// </summary>
        /// <param name="schemaId">schemaId</param>
        /// <returns>返回的绑定图形类型</returns>
        List<CustomizationItem> ICustomizationAccess.GetBindingElementType(string schemaId)
        {
            // Empty when the node has no customization item or no binding types.
            List<CustomizationItem> customizations = [];
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var customization)
                && customization.BindingElementType != null && customization.BindingElementType.Length > 0)
            {
                // Binding ids without a customization item are skipped. Order is kept, and
                // duplicates are not removed.
                foreach (var str in customization.BindingElementType)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(str, out var custom))
                    {
                        customizations.Add(custom);
                    }
                }
            }
            // One entry for each configured binding id that resolves.
            return customizations;
        }

        #endregion

        #region 定制固有类型

        /// <summary>
        /// 获取元素的固有归属类型(FixedBelongType,为空时返回空字符串)
        /// </summary>
        /// <param name="schemaId">定制schemaId</param>
        /// <returns>返回schemaId的固有归属类型</returns>
        string ICustomizationAccess.GetFixedBelongTypeOfDiagram(string schemaId)
        {
            // Holds the configured fixed-belong schema id until it is validated below.
            string randomTypeId = string.Empty;

            //当前节点是否是图节点
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(schemaId, out var diagram))
            {
                // A DiagramObject uses its own FixedBelong. If that is empty and the diagram is
                // not a StaticDiagram, it borrows the FixedBelong of the StaticDiagram with the
                // same BaseType. DiagramGantt uses its own value, and other diagram types give
                // nothing.
                if (diagram is DiagramObject diagramObject)
                {
                    //图节点固有类型
                    if (!string.IsNullOrEmpty(diagramObject.FixedBelong))
                    {
                        randomTypeId = diagramObject.FixedBelong;
                    }
                    else if (diagramObject.MetaType != "StaticDiagram")
                    {
                        //降级去找 StaticDiagram 中对应的归属节点
                        var staticDiagram = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Find(o => o.BaseType == diagramObject.BaseType && o.MetaType == "StaticDiagram");
                        // The pattern match also excludes a null result from Find.
                        if (staticDiagram != null && staticDiagram is DiagramObject diagramObj)
                        {
                            randomTypeId = diagramObj.FixedBelong;
                        }
                    }
                }
                else if (diagram is DiagramGantt diagramGantt)
                {
                    //非图节点固有类型
                    randomTypeId = diagramGantt.FixedBelong;
                }
            }

            //验证定制对象是否存在
            if (!string.IsNullOrEmpty(randomTypeId) && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(randomTypeId, out var customization))
            {
                return customization.Id;
            }

            // Empty for non-diagrams, unconfigured diagrams or ids without a customization item.
            return string.Empty;
        }

        #endregion

        bool ICustomizationAccess.IsAllowToBeCreated(string schemaId, string targetSchemaId)
        {
            // Tests whether schemaId is among the visible creatable customizations of
            // targetSchemaId. The hidden rule is narrower than in the creatable-element query: it
            // uses only the target's own lists, has no Comment exemption and checks neither
            // abstractness nor the perspective.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(targetSchemaId, out var item)
                && SingleApp.Instance().CurrentWork.TryGetCreatableCustomizationItems(targetSchemaId, out var allCustoms))
            {
                // Reset for each candidate below.
                bool isHide = false;
                foreach (string allCustomId in allCustoms)
                {
                    isHide = false;
                    if (item.HiddenOwnedTypes != null)
                    {
                        foreach (var str in item.HiddenOwnedTypes)
                        {
                            // A candidate matching a hidden type is hidden only when
                            // SuggestedOwnedTypes is non-null and omits it. A null suggestion list
                            // therefore hides nothing here.
                            if (((SingleApp.Instance().CurrentWork.IsExistGeneralization(allCustomId, str)) || (allCustomId == str)))
                            {
                                if (item.SuggestedOwnedTypes != null && !item.SuggestedOwnedTypes.Contains(allCustomId))
                                {
                                    isHide = true;
                                    break;
                                }
                            }
                        }
                    }
                    // The first visible candidate whose customization Id equals schemaId ends the
                    // search with true.
                    if (!isHide && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(allCustomId, out var customization) && customization.Id == schemaId)
                    {
                        return true;
                    }
                }
            }
            // False when the target has no customization item or creatable list, or when schemaId
            // never appears as a visible candidate.
            return false;
        }




        /// <summary>
        /// 拖拽图元初始化创建模型的匹配规则
        /// </summary>
        /// <param name="ruleStrs">拖拽规则json序列化之后的存储值</param>
        /// <param name="diagramObject">拖拽到哪里图</param>
        /// <param name="rule">匹配到的主要规则信息</param>
        /// <returns>是否匹配到规则</returns>
        private bool TryMatchingDragRule(string[] ruleStrs, DiagramObject diagramObject, out DragToCreateRule rule)
        {
            // Set to an exact match, or else to the StaticDiagram fallback.
            rule = null;
            // The last rule that targets the StaticDiagram sharing the diagram's BaseType. It is
            // used only when no rule names the diagram itself.
            DragToCreateRule staticRule = null;

            // Each entry is a JSON-serialized DragToCreateRule; entries that fail to parse are
            // skipped by the catch.
            foreach (string dragRuleStr in ruleStrs)
            {
                try
                {
                    DragToCreateRule ruleTemp = JsonConvert.DeserializeObject<DragToCreateRule>(dragRuleStr);
                    if (ruleTemp != null)
                    {
                        // A rule whose TargetDiagram is exactly this diagram wins at once, even if
                        // a fallback was already recorded.
                        if (diagramObject.Id == ruleTemp.TargetDiagram)
                        {
                            rule = ruleTemp;
                            break;
                        }
                        else
                        {
                            // When the target is itself a StaticDiagram, only an exact match
                            // counts.
                            if (diagramObject.MetaType == "StaticDiagram")
                            {
                                continue;
                            }
                            // For other diagrams, a rule aimed at the StaticDiagram of the same
                            // BaseType is kept as a fallback. A later such rule replaces an
                            // earlier one.
                            var staticDiagram = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Find(o => o.BaseType == diagramObject.BaseType && o.MetaType == "StaticDiagram");
                            if (staticDiagram != null && ruleTemp.TargetDiagram == staticDiagram.Id)
                            {
                                staticRule = ruleTemp;
                            }
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }
            // The fallback applies only when no exact match exists.
            if (rule == null && staticRule != null)
            {
                rule = staticRule;
            }
            // The return value mirrors whether rule is non-null.
            return rule != null;
        }

        /// <summary>
        /// 拖拽图元初始化创建模型的匹配规则
        /// </summary>
        /// <param name="ruleStrs">拖拽规则json序列化之后的存储值</param>
        /// <param name="targetSchema">拖拽到什么schema图元上</param>
        /// <param name="rule">匹配到的主要规则信息</param>
        /// <returns>是否匹配到规则</returns>
        private bool TryMatchingDragRule(string[] ruleStrs, string targetSchema, out DragToCreateRule rule)
        {
            // Null until a rule matches.
            rule = null;

            // Rules are checked in array order, and the first match wins.
            foreach (string dragRuleStr in ruleStrs)
            {
                try
                {
                    DragToCreateRule ruleTemp = JsonConvert.DeserializeObject<DragToCreateRule>(dragRuleStr);
                    // A rule matches when targetSchema generalizes from its TargetElement; the
                    // extra false flag is passed as in the Legend check.
                    if (ruleTemp != null && CustomizationExtend.IsGeneralizationFrom(targetSchema, ruleTemp.TargetElement, false))
                    {
                        rule = ruleTemp;
                        break;
                    }
                }
                catch
                {
                    // Malformed JSON entries are ignored so that the remaining rules are still
                    // tried.
                    continue;
                }
            }
            // True exactly when rule was set.
            return rule != null;
        }
    }
}
